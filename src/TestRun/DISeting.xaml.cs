/*
 * Edits one DI pin's function, logic and filter time. load fills the combo boxes from the pin's
 * option lists. OK validates the time and queues three writes, which a 0.1 s timer sends one at a
 * time, with setingResult restarting the timer after each reply. When the queue drains, the pin
 * object shared with the opening window takes the new values. A failed write is shown on the next
 * tick and stops the sequence.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Servo.WPF.Comnunication;
using Servo.WPF.ParameterManage;

namespace Servo.WPF.TestRun
{
    /// <summary>
    /// DISeting.xaml 的交互逻辑
    /// </summary>
    public partial class DISeting : Window
    {
        DI optDIPin;
        DispatcherTimer Timer;
        string msg = "";
        /// <summary>
        /// Writes still to send, in the order function, logic, time; index 0 is the current one.
        /// </summary>
        List<sendCmd> command = new List<sendCmd>();
        ushort time;    // the filter time that paraCheck passed and queued

        public DISeting(ref DI di)
        {
            InitializeComponent();
            this.Title = di.name;

            // This is the caller's own object, so changes made here show up in the caller's row.
            optDIPin = di;

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            load();
            OnSetLanguage();

            this.Closing += DISeting_Closing;
        }
        void DISeting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();
        }
        public void OnSetLanguage()
        {
            // Sets the shared MsgTip text that paraCheck shows for a rejected time.
            MsgTip.TimeErrorInput = LanguageHelper.GetText("DISeting.TimeErrorInput");
            Title = LanguageHelper.GetText("DISeting.DISeting");
            LanguageHelper.SetLanguage(gridDISetting.Children, this.GetType().Name);
        }

        private void load()
        {
            funcation.Items.Clear();
            logic.Items.Clear();
            foreach (var item in optDIPin.funSelect)
            {
                funcation.Items.Add(item.name);
            }
            foreach (var item in optDIPin.logicSelect)
            {
                logic.Items.Add(item.name);
            }

            funcation.Text = optDIPin.fun;
            logic.Text = optDIPin.logic;
            timer.Text = optDIPin.time.ToString();
        }      

        /// <summary>
        /// Rebuilds the write queue from scratch and returns true only when the time parses and
        /// fits the parameter's range. Any exception is logged and yields false.
        /// </summary>
        private bool paraCheck()
        {
            try
            {
                command.Clear();
                ushort val;
                // ushort.TryParse already rejects negatives, fractions and values above 65535.
                // With minVal 0 and maxVal 10000, 20000 parses but fails the range test, and the
                // box is blanked.
                if (!ushort.TryParse(timer.Text, out val) || val > optDIPin.timePara.maxVal || val < optDIPin.timePara.minVal)
                {
                    MessageBox.Show(MsgTip.TimeErrorInput);
                    timer.Text = "";
                    return false;
                }

                // Option names chosen in the boxes are mapped back to their numeric codes by
                // selectItem.getVlaue.
                command.Add(new sendCmd()
                {
                    addr = (ushort)optDIPin.funPara.addr,
                    value = (ushort)selectItem.getVlaue(optDIPin.funSelect, funcation.Text)
                });
                command.Add(new sendCmd()
                {
                    addr = (ushort)optDIPin.logicPara.addr,
                    value = (ushort)selectItem.getVlaue(optDIPin.logicSelect, logic.Text)
                });
                command.Add(new sendCmd()
                {
                    addr = (ushort)optDIPin.timePara.addr,
                    value = val
                });
                time = val;

                return true;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                return false;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (paraCheck())
            {
                // Starting the timer begins the write sequence on the next tick.
                Timer.Start();
            }
        }

        private void tick(object sender, EventArgs e)
        {
            // Each tick sends at most one write, and Wait retries it one interval later. Otherwise
            // the next tick waits for setingResult to restart the timer.
            Timer.Stop();
            // A pending error is shown and the timer left stopped, so the unsent writes stay idle
            // until OK rebuilds the queue.
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                return;
            }
            if (command.Count > 0)
            {
                sendCmd cmd = command[0];
                string ret = ModbusCommand.write(new ModbusCommand.SetResult(setingResult),
                    cmd.addr, cmd.value);
                if (ret == "Wait")
                {
                    Timer.Start();
                    return;
                }
                command.RemoveAt(0);
            }
            else
            {
                // Reached on the tick after the last reply, so the pin is updated only once every
                // write has returned without error.
                optDIPin.fun = funcation.Text;
                optDIPin.logic = logic.Text;
                // The time paraCheck passed, not the box, which may have been edited since OK.
                optDIPin.time = time;
                MessageBox.Show(MsgTip.SettingSuccess);
            }
        }

        private void setingResult(int ret)
        {
            // Restarting first lets the next tick report a failure or send the next write.
            Timer.Start();

            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
