using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class Form1Tests
    {
        private static readonly int ServerPort = (int)typeof(Form1).GetField("ServerPort", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static Form1 ShowForm()
        {
            Form1 form = new Form1();
            form.Show();
            return form;
        }

        private static string Text(Form form, string name)
        {
            return form.Controls[name].Text;
        }

        private static void Click(Form form, string name)
        {
            ((Button)form.Controls[name]).PerformClick();
        }

        /// <summary>
        /// Pumps the form's messages until done holds or the deadline passes.
        /// </summary>
        private static bool PumpUntil(Func<bool> done, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        private static Process[] StartCards(Form form, int count)
        {
            string card = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "daqcard");
            Process[] cards = new Process[count];
            for (int i = 0; i < count; i++)
                cards[i] = Process.Start(new ProcessStartInfo(card, "127.0.0.1 " + ServerPort) { UseShellExecute = false });
            if (!PumpUntil(() => Text(form, "label1").StartsWith("已连接卡（" + count + "）")))
            {
                EndCards(cards);
                Assert.Fail(Text(form, "label1"));
            }
            return cards;
        }

        private static void EndCards(Process[] cards)
        {
            foreach (Process card in cards)
            {
                card.Kill();
                card.WaitForExit();
            }
        }

        [Fact]
        public void OpensWithEveryCardDisconnected()
        {
            using (Form1 form = ShowForm())
            {
                for (int i = 1; i <= 5; i++)
                    Assert.Equal("DAQ" + i + " disconnected!", Text(form, "DAQ" + i));
                Assert.Equal("", Text(form, "label2"));
            }
        }

        [Fact]
        public void Timer1ShowsConnectedCardsAndReceivedBytes()
        {
            using (Form1 form = ShowForm())
            {
                Process[] cards = StartCards(form, 2);
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", ServerPort))
                    {
                        client.GetStream().Write(new byte[1000], 0, 1000);
                        Assert.True(PumpUntil(() => Text(form, "label1").EndsWith("传输速度：1000字节每秒")), Text(form, "label1"));
                    }
                }
                finally
                {
                    EndCards(cards);
                }
            }
        }

        [Fact]
        public void InitializeSetsUpEveryCard()
        {
            using (Form1 form = ShowForm())
            {
                Process[] cards = StartCards(form, 2);
                try
                {
                    Click(form, "button3");
                    Assert.Equal("DQA[01] Initialize successfully!", Text(form, "label2"));
                    Assert.Equal("DAQ1:0", Text(form, "DAQ1"));
                    Assert.Equal("DAQ2:0", Text(form, "DAQ2"));
                }
                finally
                {
                    EndCards(cards);
                }
            }
        }

        [Fact]
        public void StartCountsEveryCardsSamples()
        {
            using (Form1 form = ShowForm())
            {
                Process[] cards = StartCards(form, 2);
                try
                {
                    Click(form, "button3");
                    Click(form, "button1");
                    Assert.True(PumpUntil(() => Text(form, "DAQ1") != "DAQ1:0" && Text(form, "DAQ2") != "DAQ2:0"));
                    Assert.True(int.Parse(Text(form, "DAQ1").Substring(5)) > 0);
                    Assert.True(int.Parse(Text(form, "DAQ2").Substring(5)) > 0);
                }
                finally
                {
                    EndCards(cards);
                }
            }
        }

        [Fact]
        public void StopEndsSamplingOnEveryCard()
        {
            using (Form1 form = ShowForm())
            {
                Process[] cards = StartCards(form, 2);
                try
                {
                    Click(form, "button1");
                    Click(form, "button2");
                    Assert.Equal("DQA[01] had been stop!", Text(form, "label2"));
                    Assert.Equal("DAQ1 stop!", Text(form, "DAQ1"));
                    Assert.Equal("DAQ2 stop!", Text(form, "DAQ2"));
                }
                finally
                {
                    EndCards(cards);
                }
            }
        }

        [Fact]
        public void ButtonsDoNothingWithNoCardConnected()
        {
            using (Form1 form = ShowForm())
            {
                PumpUntil(() => false, 1500);
                Click(form, "button3");
                Click(form, "button1");
                Click(form, "button2");
                Assert.Equal("", Text(form, "label2"));
                for (int i = 1; i <= 5; i++)
                    Assert.Equal("DAQ" + i + " disconnected!", Text(form, "DAQ" + i));
            }
        }
    }
}
