/*
 * Runs a servo inertia-identification window that talks to the drive over Modbus through one
 * 0.1-second DispatcherTimer. Parameter rows from the "InertiaIdentify" table are bound to ten
 * on-screen rows, read from the drive, and can be validated and written back. Start writes 5 to
 * register 5124 and then keeps polling register 5129, showing the result divided by 100; Write
 * sends that result times 100 to register 1806. Every drive action is queued in fields that tick
 * drains one step at a time, and the read/write callbacks restart the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Threading;
using Servo.WPF.Comnunication;
using Servo.WPF.ParameterManage;

namespace Servo.WPF
{
    /// <summary>
    /// One form row: the label, the parameter it shows, either a TextBox or a ComboBox (the other
    /// stays null), the unit label, and the option list used when a ComboBox is present.
    /// </summary>
    public class funItem
    {
        public Label name { get; set; }
        public ParaTab item { get; set; }
        public TextBox input { get; set; }
        public ComboBox select { get; set; }
        public Label unit { get; set; }
        public List<selectItem> selectItem { get; set; }
    }

    /// <summary>
    /// InertiaIdentify.xaml 的交互逻辑
    /// </summary>
    public partial class InertiaIdentify : Window
    {
        /// <summary>
        /// Looks up the parameter description for a FUN key taken from the table.
        /// </summary>
        public delegate ParaTab ItemGet(string fun);
        private List<funItem> funTab = new List<funItem>();
        /// <summary>
        /// Message queued by a callback and shown by the next tick; an empty string means nothing
        /// is pending.
        /// </summary>
        private string msg = "";
        private List<GetCmd> getCommand = new List<GetCmd>();
        private List<sendCmd> sendCommand = new List<sendCmd>();
        /// <summary>
        /// 设置状态信息
        /// </summary>
        GetCmd getState = null;
        sendCmd setState = null;
        sendCmd setValue = null;
        System.Windows.Threading.DispatcherTimer Timer;

        /// <summary>
        /// The timer is created before load and paraGet because paraGet starts it, and
        /// InitializeComponent must come before paraLoad because paraLoad references the named
        /// controls.
        /// </summary>
        public InertiaIdentify(ItemGet get)
        {
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();
            InitializeComponent();
            OnSetLanguage();
            load(get);
            paraGet();
            Closing += InertiaIdentify_Closing;
        }
        /// <summary>
        /// Drops all queued work so the timer cannot touch the drive after the window goes away,
        /// then clears register 5124 to 0 as Stop does.
        /// </summary>
        private void InertiaIdentify_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Timer.Stop();
            getCommand.Clear();
            sendCommand.Clear();
            getState = null;
            setState = null;
            setValue = null;
            (Application.Current.MainWindow as MainWindow).Focus();
            ModbusCommand.close();
            ModbusCommand.write(null, 5124, 0);
        }
        public void OnSetLanguage()
        {
            MsgTip.ErrorParaInput = LanguageHelper.GetText("InertiaIdentify.ErrorParaInput");
            MsgTip.ValOutOfRange = LanguageHelper.GetText("InertiaIdentify.ValOutOfRange");
            MsgTip.NonInertiaResult = LanguageHelper.GetText("InertiaIdentify.NonInertiaResult");
            MsgTip.InertiaWriteSuccess = LanguageHelper.GetText("InertiaIdentify.InertiaWriteSuccess");
            MsgTip.MotorInRunning = LanguageHelper.GetText("GainAdjustPage.MotorInRunning");
            this.Title = LanguageHelper.GetText("InertiaIdentify.InertiaIdentify");
            LanguageHelper.SetLanguage(this.gridInertiaIdentify.Children, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }
        /// <summary>
        /// For a parameter number such as "01005", the label becomes "010.05" followed by the name,
        /// so the number needs at least five characters.
        /// </summary>
        private void load(ItemGet get)
        {
            paraLoad(get);

            foreach (var i in funTab)
            {
                i.name.Content = i.item.number.Substring(0, 3) + "." + i.item.number.Substring(3, 2) + i.item.name;
                if (i.select == null)
                {
                    i.name.Content += "(" + i.item.minVal.ToString() + "~" + i.item.maxVal.ToString() + ")";
                    i.input.Text = "";
                    // Text inputs whose auth value lacks the 2 bit are disabled, and paraCheck
                    // never sends them.
                    if ((i.item.auth & 2) != 2) i.input.IsEnabled = false;
                }
                else
                {
                    i.selectItem = selectItem.Get(i.item.number);
                    foreach (var j in i.selectItem)
                    {
                        i.select.Items.Add(j.name);
                    }
                }
            }
        }
        /// <summary>
        /// Expects exactly ten rows in this order. Fewer rows throw on the index, and extra rows
        /// keep null controls and throw in the unit loop below. Rows 0 and 5 use ComboBoxes and the
        /// rest use TextBoxes.
        /// </summary>
        private void paraLoad(ItemGet get)
        {
            var table = ParaManageDB.GetTabData("InertiaIdentify");
            foreach (DataRow i in table.Rows)
            {
                funTab.Add(new funItem() { item = get(i["FUN"].ToString()) });
            }
            funTab[0].name = this.Para1;
            funTab[0].select = this.Para1Val;
            funTab[0].input = null;
            funTab[0].unit = this.Unit1;

            funTab[1].name = this.Para2;
            funTab[1].select = null;
            funTab[1].input = this.Para2Val;
            funTab[1].unit = this.Unit2;

            funTab[2].name = this.Para3;
            funTab[2].select = null;
            funTab[2].input = this.Para3Val;
            funTab[2].unit = this.Unit3;

            funTab[3].name = this.Para4;
            funTab[3].select = null;
            funTab[3].input = this.Para4Val;
            funTab[3].unit = this.Unit4;

            funTab[4].name = this.Para5;
            funTab[4].select = null;
            funTab[4].input = this.Para5Val;
            funTab[4].unit = this.Unit5;

            funTab[5].name = this.Para6;
            funTab[5].select = this.Para6Val;
            funTab[5].input = null;
            funTab[5].unit = this.Unit6;

            funTab[6].name = this.Para7;
            funTab[6].select = null;
            funTab[6].input = this.Para7Val;
            funTab[6].unit = this.Unit7;

            funTab[7].name = this.Para8;
            funTab[7].select = null;
            funTab[7].input = this.Para8Val;
            funTab[7].unit = this.Unit8;

            funTab[8].name = this.Para9;
            funTab[8].select = null;
            funTab[8].input = this.Para9Val;
            funTab[8].unit = this.Unit9;

            funTab[9].name = this.Para10;
            funTab[9].select = null;
            funTab[9].input = this.Para10Val;
            funTab[9].unit = this.Unit10;

            table.Clear();
            table = null;

            foreach (var i in funTab)
            {
                // An empty unit leaves the label's XAML text in place.
                if (i.item.unit != "")
                {
                    i.unit.Content = i.item.unit;
                }
            }
        }
        /// <summary>
        /// Queues a read for every parameter. Modbus.cmdManage receives each address and size, and
        /// tick drains the list in order.
        /// </summary>
        private void paraGet()
        {
            getCommand.Clear();
            foreach (var i in funTab)
            {
                Modbus.cmdManage(getCommand, i.item.addr, i.item.valSize);
            }
            Timer.Start();
        }
        /// <summary>
        /// Builds the whole write batch before anything is sent. If any entry fails to parse or is
        /// outside minVal to maxVal, the batch is cleared and false is returned, so no partial set
        /// goes out.
        /// </summary>
        private bool paraCheck()
        {
            sendCommand.Clear();
            ushort val;
            foreach (var i in funTab)
            {
                try
                {
                    if ((i.item.auth & 2) == 2)
                    {
                        if (i.select != null)
                            val = (ushort)selectItem.getVlaue(i.selectItem, i.select.Text);
                        else
                            val = ushort.Parse(i.input.Text);

                        if (val < i.item.minVal || val > i.item.maxVal)
                        {
                            sendCommand.Clear();
                            MessageBox.Show(i.name.Content + MsgTip.ValOutOfRange);
                            return false;
                        }
                        sendCommand.Add(new sendCmd() { addr = (ushort)i.item.addr, value = val });
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(i.name.Content + MsgTip.ErrorParaInput);
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                    sendCommand.Clear();
                    return false;
                }
            }
            return true;
        }

        private void ParaSet_Click(object sender, RoutedEventArgs e)
        {
            // Only a fully validated batch starts the timer, which then writes sendCommand one
            // entry per tick.
            if (paraCheck())
            {
                Timer.Start();
            }
        }
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Identification is refused while MainWindow reports the motor as running.
            if (!MainWindow.MotorState)
            {
                // Queues the write of 5 to 5124 and then the polling of 5129. tick handles
                // setState before getState, so polling begins only after the start write.
                setState = new sendCmd() { addr = 5124, value = 5 };
                getState = new GetCmd() { addr = 5129, size = 1 };
                Timer.Start();
            }
            else
            {
                MessageBox.Show(MsgTip.MotorInRunning);
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // Setting getState to null ends the result polling, and the queued write returns 5124
            // to 0.
            ModbusCommand.close();
            getState = null;
            setState = new sendCmd() { addr = 5124, value = 0 };
            Timer.Start();
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            double value;
            if (double.TryParse(InertialValue.Content.ToString(), out value))
            {
                // The drive stores inertia times 100, so 3.25 becomes 325, rounded to the nearest;
                // values above 655.35 wrap around in ushort.
                ushort writeValue = (ushort)Math.Round(value * 100);//存入控制器值需要*100
                // Polling stops so a later read cannot replace the value shown while it is being
                // written.
                getState = null;
                setValue = new sendCmd() { addr = 1806, value = writeValue };
                Timer.Start();
            }
            else
            {
                MessageBox.Show(MsgTip.NonInertiaResult);
            }
        }

        /// <summary>
        /// Stops the timer and runs at most one step per tick, in this priority: pending message,
        /// reads, parameter writes, state write, value write, result poll. A "Wait" reply restarts
        /// the timer and retries the same step later. Otherwise the callback restarts it, and when
        /// nothing is pending the timer simply stays stopped.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();

            if (msg != "")
            {
                // MessageBox.Show blocks here, so no Modbus step runs until the user dismisses it.
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }

            if (getCommand.Count > 0)
            {
                GetCmd cmd = getCommand[0];
                string result = ModbusCommand.read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
                if (result == "Wait")
                {
                    Timer.Start();
                    return;
                }
                getCommand.RemoveAt(0);
            }
            else if (sendCommand.Count > 0)
            {
                sendCmd setting = sendCommand[0];
                string result = ModbusCommand.write(setingResult, setting.addr, setting.value);
                if (result == "Wait")
                {
                    Timer.Start();
                    return;
                }
                sendCommand.RemoveAt(0);
            }
            else if (setState != null)
            {
                string result = ModbusCommand.write(setingResult, setState.addr, setState.value);
                if (result == "Wait")
                {
                    Timer.Start();
                    return;
                }
                setState = null;
            }
            else if (setValue != null)
            {
                string result = ModbusCommand.write(valueResult, setValue.addr, setValue.value);
                if (result == "Wait")
                {
                    Timer.Start();
                    return;
                }
                setValue = null;
            }
            else if (getState != null)
            {
                string result = ModbusCommand.read(state, (ushort)getState.addr, (ushort)getState.size);
                if (result == "Wait")
                {
                    Timer.Start();
                    return;
                }
            }
        }

        /// <summary>
        /// Matches the returned block against every parameter through Modbus.addrValue and writes
        /// each hit into its TextBox, or into its ComboBox as the option text for that value.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            Timer.Start();
            // A nonzero ret becomes an error message, and the remaining queued reads keep going.
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            foreach (var i in funTab)
            {
                long val;
                if (Modbus.addrValue(i.item, regAddr, buffer, out val))
                {
                    if (i.input != null)
                        i.input.Dispatcher.Invoke(new Action(() =>
                        {
                            i.input.Text = val.ToString();
                        }));
                    else
                        i.select.Dispatcher.Invoke(new Action(() =>
                        {
                            i.select.Text = selectItem.enumVal(i.selectItem, (int)val);
                        }));

                }
            }
            // Once the read queue is empty, the success message is queued.
            if (getCommand.Count == 0)
            {
                msg = MsgTip.ParaReadSuccess;
            }
        }
        /// <summary>
        /// Decodes the first two bytes big-endian and divides by 100. For example, 0x01 0x45 is
        /// 325, which shows as "3.25"; Write_Click then parses this text back.
        /// </summary>
        private void state(int ret, int regAddr, byte[] buffer)
        {
            Timer.Start();
            if ((ret == 0) && (buffer != null))
            {
                InertialValue.Dispatcher.Invoke(new Action(() =>
                {
                    InertialValue.Content = (((buffer[0] << 8) | buffer[1]) * 0.01).ToString();
                }));
            }
        }
        /// <summary>
        /// Shared by the parameter writes and the start and stop state writes. A success message is
        /// queued only when no parameter writes remain, which also holds for each state write.
        /// </summary>
        private void setingResult(int ret)
        {
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            if (sendCommand.Count == 0)
            {
                msg = MsgTip.ParaSettingSuccess;
            }
        }
        /// <summary>
        /// Called only for the inertia write to 1806.
        /// </summary>
        private void valueResult(int ret)
        {
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            msg = MsgTip.InertiaWriteSuccess;
        }

        /// <summary>
        /// Re-reading replaces the read queue. Values not yet read from an earlier request are
        /// dropped.
        /// </summary>
        private void ParaRead_Click(object sender, RoutedEventArgs e)
        {
            paraGet();
        }
    }
}
