/*
 * Controls networked acquisition cards from a Windows form through a native library loaded by
 * P/Invoke, and shows per-card progress in the labels DAQ1 to DAQ5. On load the form opens a TCP
 * server. timer1 polls once a second for the number of connected cards and the received byte
 * total, and that number sets how many cards every per-card loop visits. The initialize button
 * sets up each card, Start begins sampling and enables timer2, and timer2 then reads four-channel
 * data every 10 ms and adds what each read returns to a running total. Stop halts sampling and
 * timer2. All the state lives in form fields, which only the Windows Forms timers and click
 * handlers change, all on the UI thread.
 */
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices; //使用interopservice名稱空間
using System.Threading;


namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {

        #region DAQ NMC 通用動態鏈接函式庫設定函式
        /// <summary>
        /// Every entry point below comes from the same native library and uses the cdecl
        /// convention. The handlers in this form treat a negative int return as failure.
        /// GetFourChannel is the exception: only a positive return counts there, and it is taken as
        /// the number of samples read.
        /// </summary>
        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_Set_SystemMode(int mci, int modelval, int samplemethod, int sdfilefmt);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_Initialize(int mci, double refvol, int bitmode, int sr, int volrg15, int volrg26, int volrg37, int volrg48);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_Initialize_2(int mci, double refvol, int bitmode, int sr, int npoints, int timeinval, int[] volrg);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_StartSampling(int mci);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_StartSampling_NPoints(int mci, int Npointsnums);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_StopSampling(int mci);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetOneChannel(int mci, int CHNum, double[] adcbuffer, int rsamplenum);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetFourChannel(int mci, double[] adcbuffer, int rsamplenum);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetAllChannel(int mci, double[] adcbuffer, int rsamplenum);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetOneChannel_WithIOStatus(int mci, int CHNum, double[] adcbuffer, int rsamplenum, int ioenable);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetFourChannel_WithIOStatus(int mci, double[] adcbuffer, int rsamplenum, int ioenable);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetAllChannel_WithIOStatus(int mci, double[] adcbuffer, int rsamplenum, int ioenable);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetFixedFourChannel_CH1CH2_IO2IO3(int mci, double[] adcbuffer, int rsamplenum);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetFixedFourChannel_CH3CH4_IO2IO3(int mci, double[] adcbuffer, int rsamplenum);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int VK70xNMC_GetIOStatus(int mci, int[] iostatus);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Server_TCPClose(int portnumber);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Server_TCPOpen(int portnumber);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Server_Get_ServerPort(ref int iport);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Server_Bind_ConnectedClient(int tflag);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Server_Get_ConnectedClientNumbers(ref int cnum);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Server_Get_ConnectedClientHandle(int mci, ref int ihandle, byte[] ipadr);

        [DllImport("VK70xNMC_DAQ2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Server_Get_RxTotoalBytes(ref int totalbytesnum, int clrflag);

        #endregion

        /// <summary>
        /// The TCP port on which the card server listens for the cards.
        /// </summary>
        private const int ServerPort = 8234;

        /// <summary>
        /// Holds the card count from the last successful timer1 poll. It stays 0 until then, so the
        /// three buttons do nothing before the first successful tick. Loop index i, from 0 to this
        /// count minus one, is passed as the card index mci.
        /// </summary>
        private int ConnectedCardNum;

        /// <summary>
        /// Running sample totals for card indexes 0 to 4. Initialize and Start reset them to 0, and
        /// timer2 adds to them. Cards at index 5 or above are sampled but have no counter or label.
        /// </summary>
        private int DAQ1SampleNum, DAQ2SampleNum, DAQ3SampleNum, DAQ4SampleNum, DAQ5SampleNum;

        public Form1()
        {
            InitializeComponent();
            // These values override the designer: timer1 keeps 1000 ms, and timer2, which the
            // designer leaves at its default interval, is set to 10 ms. timer2 stays off until
            // Start succeeds in setting up the cards.
            timer1.Interval = 1000;
            timer1.Enabled = true;
            timer2.Interval = 10;
            timer2.Enabled = false;

            ConnectedCardNum = 0;
            DAQ1SampleNum = 0;
            DAQ2SampleNum = 0;
            DAQ3SampleNum = 0;
            DAQ4SampleNum = 0;
            DAQ5SampleNum = 0;
            // label1 reports the connected card count and a byte count. timer1 rewrites it on each
            // successful poll.
            label1.Text = "已连接卡（0）传输速度：0字节每秒";

            DAQ1.Text = "DAQ1 disconnected!";
            DAQ2.Text = "DAQ2 disconnected!";
            DAQ3.Text = "DAQ3 disconnected!";
            DAQ4.Text = "DAQ4 disconnected!";
            DAQ5.Text = "DAQ5 disconnected!";
            label2.Text = "";
        }

        /// <summary>
        /// Initializes each connected card in index order. The arguments go in as refvol 4.0,
        /// bitmode 24, sr 1000, and all four volrg values 0.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            int i, doret;
            if (ConnectedCardNum > 0)
            {
                label2.Text = "Start to Setup!";
                // Both polling timers are switched off while the cards are configured. Only timer1
                // is turned back on afterwards.
                timer1.Enabled = false;
                timer2.Enabled = false;
                for (i = 0; i < ConnectedCardNum; i++)
                {
                    doret = VK70xNMC_Initialize(i, 4.0, 24, 1000, 0, 0, 0, 0);
                    // The first failure stops the loop, so later cards are not initialized. label2
                    // keeps the failure message, and its index is zero-padded by "{0:00}" (card 3
                    // shows as "DQA[03]").
                    if (doret >= 0)
                        label2.Text = "DQA[" + String.Format("{0:00}", i) + "] Initialize successfully!";
                    else
                    {
                        label2.Text = "DQA[" + String.Format("{0:00}", i) + "] Initialize Failed!";
                        break;
                    }
                    // Card indexes 0 to 4 map to labels DAQ1 to DAQ5. Each of these cards gets a
                    // zeroed counter once it initializes.
                    if (i == 0)
                    {
                        DAQ1SampleNum = 0;
                        DAQ1.Text = "DAQ1:" + String.Format("{0}", DAQ1SampleNum);
                    }
                    else if (i == 1)
                    {
                        DAQ2SampleNum = 0;
                        DAQ2.Text = "DAQ2:" + String.Format("{0}", DAQ2SampleNum);
                    }
                    else if (i == 2)
                    {
                        DAQ3SampleNum = 0;
                        DAQ3.Text = "DAQ3:" + String.Format("{0}", DAQ3SampleNum);
                    }
                    else if (i == 3)
                    {
                        DAQ4SampleNum = 0;
                        DAQ4.Text = "DAQ4:" + String.Format("{0}", DAQ4SampleNum);
                    }
                    else if (i == 4)
                    {
                        DAQ5SampleNum = 0;
                        DAQ5.Text = "DAQ5:" + String.Format("{0}", DAQ5SampleNum);
                    }
                    // Pauses about 1 ms on the UI thread before the next card is handled.
                    System.Threading.Thread.Sleep(1);
                }
                // timer1 is re-enabled even after a failed card, because break only leaves the
                // loop.
                timer1.Enabled = true;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Opens the server on ServerPort when the form loads. ConnectedCardNum becomes nonzero
            // only once timer1 sees clients on it.
            Server_TCPOpen(ServerPort);
        }

        /// <summary>
        /// Starts sampling on each connected card in index order. The first failure ends the loop
        /// and leaves the error text in label2.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            int i, doret;
            if (ConnectedCardNum > 0)
            {
                label2.Text = "Start to Setup!";
                // Both timers are paused while sampling starts, so neither tick handler runs in
                // the middle of this loop.
                timer1.Enabled = false;
                timer2.Enabled = false;
                for (i = 0; i < ConnectedCardNum; i++)
                {
                    doret = VK70xNMC_StartSampling(i);
                    if (doret >= 0)
                        label2.Text = "DQA[" + String.Format("{0:00}", i) + "] Start to sampling!!";
                    else
                    {
                        label2.Text = "DQA[" + String.Format("{0:00}", i) + "] Open sampling failed!";
                        break;
                    }
                    // Resets the counter of each card that starts, so timer2's totals count only
                    // samples read since this Start.
                    if (i == 0)
                    {
                        DAQ1SampleNum = 0;
                        DAQ1.Text = "DAQ1:" + String.Format("{0}", DAQ1SampleNum);
                    }
                    else if (i == 1)
                    {
                        DAQ2SampleNum = 0;
                        DAQ2.Text = "DAQ2:" + String.Format("{0}", DAQ2SampleNum);
                    }
                    else if (i == 2)
                    {
                        DAQ3SampleNum = 0;
                        DAQ3.Text = "DAQ3:" + String.Format("{0}", DAQ3SampleNum);
                    }
                    else if (i == 3)
                    {
                        DAQ4SampleNum = 0;
                        DAQ4.Text = "DAQ4:" + String.Format("{0}", DAQ4SampleNum);
                    }
                    else if (i == 4)
                    {
                        DAQ5SampleNum = 0;
                        DAQ5.Text = "DAQ5:" + String.Format("{0}", DAQ5SampleNum);
                    }
                    System.Threading.Thread.Sleep(1);
                }
                // timer2 is enabled even if a card failed to start. It then polls every index
                // below ConnectedCardNum, including any card that did not start.
                timer2.Enabled = true;
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Stops sampling on every connected card. Unlike Initialize and Start, a failure does not
        /// stop the loop. The label reads "stop!" whether or not the call succeeded, and label2
        /// shows the result for the last card only.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            int i, doret;
            if (ConnectedCardNum > 0)
            {
                for (i = 0; i < ConnectedCardNum; i++)
                {
                    doret = VK70xNMC_StopSampling(i);
                    if (doret >= 0)
                        label2.Text = "DQA[" + String.Format("{0:00}", i) + "] had been stop!";
                    else
                        label2.Text = "DQA[" + String.Format("{0:00}", i) + "] stop sampling failed!";
                    if (i == 0)
                        DAQ1.Text = "DAQ1 stop!";
                    else if (i == 1)
                        DAQ2.Text = "DAQ2 stop!";
                    else if (i == 2)
                        DAQ3.Text = "DAQ3 stop!";
                    else if (i == 3)
                        DAQ4.Text = "DAQ4 stop!";
                    else if (i == 4)
                        DAQ5.Text = "DAQ5 stop!";
                }
                // Turning timer2 off ends the reads. The DAQ counters keep their values until the
                // next Initialize or Start.
                timer2.Enabled = false;
            }
        }

        /// <summary>
        /// Runs every 1000 ms. It refreshes the card count and the byte figure only when the
        /// client-count query does not fail; after a failure the previous ConnectedCardNum stays in
        /// place.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            int doret;
            int cardnum = 0, tbcounts = 0;
            doret = Server_Get_ConnectedClientNumbers(ref cardnum);
            if (doret >= 0)
            {
                ConnectedCardNum = cardnum;
                // The byte total is read with clrflag passed as 1 on every tick. The label
                // presents tbcounts as a per-second rate, which matches timer1's one-second
                // interval. This call's return value is not checked before the label is updated.
                doret = Server_Get_RxTotoalBytes(ref tbcounts, 1);
                label1.Text = "已连接卡（" + String.Format("{0}", cardnum) + "）传输速度：" + String.Format("{0}", tbcounts) + "字节每秒";
            }
        }

        /// <summary>
        /// Runs every 10 ms while sampling. Each tick reads up to 1000 samples per card through
        /// GetFourChannel into a buffer of 12000 doubles, which is allocated fresh on each tick.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            int doret;
            double[] rbuffer = new double[4 * 3000];
            if (ConnectedCardNum > 0)
            {
                for (int i = 0; i < ConnectedCardNum; i++)
                {
                    doret = VK70xNMC_GetFourChannel(i, rbuffer, 1000);
                    // A return of 0 or less leaves the counter unchanged. For example, reads
                    // returning 1000, then 0, then 250 move DAQ1 from 0 to 1000, stay there, and
                    // then reach 1250.
                    if (doret > 0)
                    {
                        if (i == 0)
                        {
                            DAQ1SampleNum += doret;
                            DAQ1.Text = "DAQ1:" + String.Format("{0}", DAQ1SampleNum);
                        }
                        else if (i == 1)
                        {
                            DAQ2SampleNum += doret;
                            DAQ2.Text = "DAQ2:" + String.Format("{0}", DAQ2SampleNum);
                        }
                        else if (i == 2)
                        {
                            DAQ3SampleNum += doret;
                            DAQ3.Text = "DAQ3:" + String.Format("{0}", DAQ3SampleNum);
                        }
                        else if (i == 3)
                        {
                            DAQ4SampleNum += doret;
                            DAQ4.Text = "DAQ4:" + String.Format("{0}", DAQ4SampleNum);
                        }
                        else if (i == 4)
                        {
                            DAQ5SampleNum += doret;
                            DAQ5.Text = "DAQ5:" + String.Format("{0}", DAQ5SampleNum);
                        }
                    }
                }
            }
        }
    }
}
