/*
 * A dialog that edits one digital output's function and logic choices and writes them to the drive
 * over Modbus. The constructor keeps the given DO, fills both combo boxes from its selection lists
 * and prepares a stopped 100 ms timer. OK queues two register writes, and the timer sends them one
 * per tick. After each reply, setingResult restarts the timer and records any failure in msg. Once
 * the queue is empty, the chosen texts are copied back into the DO and success is shown.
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
    /// DOSeting.xaml 的交互逻辑: the DO twin of DISeting, without a filter time.
    /// </summary>
    public partial class DOSeting : Window
    {
        DO optDOPin;
        DispatcherTimer Timer;
        string msg = "";
        /// <summary>
        /// Pending writes; the head is sent first and is removed once it is not answered with
        /// "Wait".
        /// </summary>
        List<sendCmd> command = new List<sendCmd>();

        public DOSeting(ref DO po)
        {
            InitializeComponent();
            this.Title = po.name;

            optDOPin = po;

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            // The timer only starts when OK builds the writes.
            Timer.Stop();

            load();
            OnSetLanguage();

            this.Closing += DOSeting_Closing;
        }
        void DOSeting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();
        }
        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("DOSeting.DOSeting");
            LanguageHelper.SetLanguage(gridDOSetting.Children, this.GetType().Name);
        }

        private void load()
        {
            funcation.Items.Clear();
            logic.Items.Clear();
            foreach (var item in optDOPin.funSelect)
            {
                funcation.Items.Add(item.name);
            }
            foreach (var item in optDOPin.logicSelect)
            {
                logic.Items.Add(item.name);
            }

            // The current choices are set after the lists are filled, so each box shows the DO's
            // present setting.
            funcation.Text = optDOPin.fun;
            logic.Text = optDOPin.logic;
        }

        /// <summary>
        /// Builds two writes: function, logic.
        /// </summary>
        private bool paraCheck()
        {
            try
            {
                // Clearing drops writes left over from an earlier failed attempt, so a second OK
                // sends only the new pair.
                command.Clear();
                // The value is the code that getVlaue finds for the shown text. An exception
                // there, or in the cast, is logged, and OK then sends nothing.
                command.Add(new sendCmd()
                {
                    addr = (ushort)optDOPin.funPara.addr,
                    value = (ushort)selectItem.getVlaue(optDOPin.funSelect, funcation.Text)
                });
                command.Add(new sendCmd()
                {
                    addr = (ushort)optDOPin.logicPara.addr,
                    value = (ushort)selectItem.getVlaue(optDOPin.logicSelect, logic.Text)
                });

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
                Timer.Start();
            }
        }

        /// <summary>
        /// Write queue: "Wait" retries at the next tick. When the queue is empty on a tick, all
        /// writes went out, so the row is updated and success is shown.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();
            // A failure is shown once and the timer is left stopped. The remaining writes stay
            // unsent until the next OK, and the DO keeps its old values.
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
                // The same write is retried 0.1 s later.
                if (ret == "Wait")
                {
                    Timer.Start();
                    return;
                }
                // After a send, tick leaves the timer stopped until setingResult restarts it, so
                // each write waits for the reply to the one before.
                command.RemoveAt(0);
            }
            else
            {
                // This branch is only reached after every write has been answered without a
                // failure being recorded.
                optDOPin.fun = funcation.Text;
                optDOPin.logic = logic.Text;
                MessageBox.Show(MsgTip.SettingSuccess);
            }
        }

        private void setingResult(int ret)
        {
            // The timer restarts whatever the result. The next tick then shows the failure or
            // moves on.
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
