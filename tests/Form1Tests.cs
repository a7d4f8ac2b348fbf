/*
 * Tests Form1 by finding its controls by name, clicking its buttons and reading label text,
 * pumping the message loop by hand so the form's queued work runs on the test thread. Card
 * behaviour comes from stub processes that connect to the form's own port, read from its private
 * ServerPort field. WithTwoCards starts two stubs, waits until label1 counts both, runs the test,
 * then kills them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Reads Form1's private static port so stubs and test clients connect where the form
        /// listens; a renamed field makes this class fail when first used.
        /// </summary>
        private static readonly int ServerPort = (int)typeof(Form1).GetField("ServerPort", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static Form1 ShowForm()
        {
            Form1 form = new Form1();
            // Showing the form creates its window, so messages pumped later reach it.
            form.Show();
            return form;
        }

        private static string Text(Form form, string name)
        {
            // Only the form's top-level controls are searched; an unknown name yields null and a
            // NullReferenceException here.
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
            // Checked once more after the loop, so a condition met during the last sleep still
            // counts; false means the deadline passed.
            return done();
        }

        /// <summary>
        /// Shows Form1 with two stand-in card processes connected, runs test on it, then ends the cards.
        /// </summary>
        private static void WithTwoCards(Action<Form1> test)
        {
            // Climbs four folders from the test output directory to the stub card executable under
            // stubs.
            string card = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "daqcard");
            using (Form1 form = ShowForm())
            {
                Process[] cards = new Process[2];
                try
                {
                    // Each stub gets the loopback address and the form's port as its arguments.
                    for (int i = 0; i < cards.Length; i++)
                        cards[i] = Process.Start(new ProcessStartInfo(card, "127.0.0.1 " + ServerPort) { UseShellExecute = false });
                    // Label1's current text becomes the failure message if two cards never show.
                    Assert.True(PumpUntil(() => Text(form, "label1").StartsWith("已连接卡（2）")), Text(form, "label1"));
                    test(form);
                }
                finally
                {
                    foreach (Process started in cards)
                    {
                        // Each stub is killed and awaited so none stays connected into the next
                        // test.
                        started.Kill();
                        started.WaitForExit();
                    }
                }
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
            WithTwoCards(form =>
            {
                using (TcpClient client = new TcpClient("127.0.0.1", ServerPort))
                {
                    // Sends 1000 zero bytes over an extra client connection.
                    client.GetStream().Write(new byte[1000], 0, 1000);
                    Assert.True(PumpUntil(() => Text(form, "label1").EndsWith("传输速度：1000字节每秒")), Text(form, "label1"));
                }
            });
        }

        [Fact]
        public void InitializeSetsUpEveryCard()
        {
            WithTwoCards(form =>
            {
                Click(form, "button3");
                Assert.Equal("DQA[01] Initialize successfully!", Text(form, "label2"));
                Assert.Equal("DAQ1:0", Text(form, "DAQ1"));
                Assert.Equal("DAQ2:0", Text(form, "DAQ2"));
                // One more client raises the count to three, so the form counts any TCP client as
                // a card.
                using (new TcpClient("127.0.0.1", ServerPort))
                    Assert.True(PumpUntil(() => Text(form, "label1").StartsWith("已连接卡（3）")), Text(form, "label1"));
            });
        }

        [Fact]
        public void StartCountsEveryCardsSamples()
        {
            WithTwoCards(form =>
            {
                Click(form, "button3");
                Click(form, "button1");
                // Kept so the wait below can see the rate text change once sampling starts.
                string rate = Text(form, "label1");
                Assert.True(PumpUntil(() => Text(form, "DAQ1") != "DAQ1:0" && Text(form, "DAQ2") != "DAQ2:0"));
                // Substring(5) drops a prefix such as "DAQ1:" and leaves the sample count.
                Assert.True(int.Parse(Text(form, "DAQ1").Substring(5)) > 0);
                Assert.True(int.Parse(Text(form, "DAQ2").Substring(5)) > 0);
                Assert.True(PumpUntil(() => Text(form, "label1") != rate), Text(form, "label1"));
            });
        }

        [Fact]
        public void StopEndsSamplingOnEveryCard()
        {
            WithTwoCards(form =>
            {
                Click(form, "button1");
                Click(form, "button2");
                Assert.Equal("DQA[01] had been stop!", Text(form, "label2"));
                Assert.Equal("DAQ1 stop!", Text(form, "DAQ1"));
                Assert.Equal("DAQ2 stop!", Text(form, "DAQ2"));
            });
        }

        [Fact]
        public void ButtonsDoNothingWithNoCardConnected()
        {
            using (Form1 form = ShowForm())
            {
                // Pumps for 1.5 seconds with no stop condition, letting the form run with no card
                // before the clicks.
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
