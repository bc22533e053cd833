using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Servo.WPF.Comnunication;

namespace Servo.WPF.ParameterManage
{
    /// <summary>
    /// Direction of a parameter synchronisation.
    /// </summary>
    public enum ParaOpt { READ, WRITE }

    /// <summary>
    /// ParaSynch.xaml 的交互逻辑: reads or writes every selected row of the parameter list,
    /// one request at a time, and shows the progress.
    /// </summary>
    public partial class ParaSynch : Window
    {
        private ParaOpt opt;
        /// <summary>
        /// Selected rows; these are the caller's own objects, so its grid shows the values read.
        /// </summary>
        private List<ParaTab> rows = new List<ParaTab>();
        private List<GetCmd> getCommand = new List<GetCmd>();
        private List<ParaTab> setCommand = new List<ParaTab>();
        private DispatcherTimer Timer = null;
        private string msg = "";
        private int total = 0;

        public ParaSynch(ref ObservableCollection<ParaTab> paras, ParaOpt opt)
        {
            InitializeComponent();
            this.opt = opt;

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            foreach (ParaTab para in paras)
            {
                if (para.state)
                {
                    rows.Add(para);
                    if (opt == ParaOpt.READ)
                    {
                        // Adjacent parameters are merged into one read.
                        Modbus.cmdManage(getCommand, para.addr, para.valSize);
                    }
                    else
                    {
                        setCommand.Add(para);
                    }
                }
            }
            total = opt == ParaOpt.READ ? getCommand.Count : setCommand.Count;
            progress.Maximum = Math.Max(total, 1);

            OnSetLanguage();
            this.Closing += ParaSynch_Closing;
            Timer.Start();
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("ParaSynch.ParaSynch");
            LanguageHelper.SetLanguage(gridSynch.Children, this.GetType().Name);
        }

        void ParaSynch_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A callback still on its way restarts a timer that no longer ticks.
            Timer.Stop();
            Timer.Tick -= tick;
            (Application.Current.MainWindow as MainWindow).Focus();
        }

        /// <summary>
        /// The bytes of a value as the drive takes them: one register {hi, lo}; two registers low
        /// word first, each word high byte first.
        /// </summary>
        public static byte[] valBytes(long val, int valSize)
        {
            if (valSize == 0x01)
            {
                return new byte[] { (byte)(val >> 8), (byte)val };
            }
            return new byte[] { (byte)(val >> 8), (byte)val, (byte)(val >> 24), (byte)(val >> 16) };
        }

        /// <summary>
        /// Sends the head of the queue; "Wait" retries at the next tick, the callback restarts the
        /// timer. An error stops the queue; an empty queue ends the synchronisation.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();
            if (msg != "")
            {
                windosClose(msg);
                return;
            }
            string ret;
            if (opt == ParaOpt.READ)
            {
                progress.Value = total - getCommand.Count;
                if (getCommand.Count == 0)
                {
                    windosClose(MsgTip.SyncCompleted);
                    return;
                }
                ret = ModbusCommand.read(new ModbusCommand.GetDate(getResult), (ushort)getCommand[0].addr, (ushort)getCommand[0].size);
                if (ret == "")
                {
                    getCommand.RemoveAt(0);
                }
            }
            else
            {
                progress.Value = total - setCommand.Count;
                if (setCommand.Count == 0)
                {
                    windosClose(MsgTip.SyncCompleted);
                    return;
                }
                ParaTab para = setCommand[0];
                // Read-only parameters are passed over.
                if ((para.auth & 0x02) != 0x02)
                {
                    setCommand.RemoveAt(0);
                    Timer.Start();
                    return;
                }
                ret = ModbusCommand.write(new ModbusCommand.SetResult(setResult), (ushort)para.addr, valBytes(para.currentVal, para.valSize));
                if (ret == "")
                {
                    setCommand.RemoveAt(0);
                }
            }
            if (ret == "Wait")
            {
                Timer.Start();
            }
            else if (ret != "")
            {
                windosClose(MsgTip.FailureGetPara + ret);
            }
        }

        /// <summary>
        /// Read callback (serial thread): every selected row the reply covers gets its value on
        /// the UI thread.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            foreach (ParaTab para in rows)
            {
                long val;
                if (Modbus.addrValue(para, regAddr, buffer, out val))
                {
                    ParaTab row = para;
                    Dispatcher.Invoke(new Action(() => { row.currentVal = val; }));
                }
            }
        }

        /// <summary>
        /// Write callback: a non-zero code is shown at the next tick, which stops the queue.
        /// </summary>
        private void setResult(int ret)
        {
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
        }

        private void windosClose(string text)
        {
            MessageBox.Show(text);
            msg = "";
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
