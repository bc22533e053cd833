/*
 * Shows the device's six most recent faults and the current alarm value, read over Modbus, and can
 * send a reset write. Reads and writes wait in the getCommand and sendCommand queues. A 0.3 s
 * DispatcherTimer tick sends the head command, and the result callbacks getResult and setingResult
 * restart the timer so the next tick moves on. Once both queues are empty, the 36-byte fault block
 * held in buffer is decoded into six rows bound to the grid. Result and error texts pass through
 * msg and are shown at the next tick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;

using Servo.WPF.Comnunication;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Reflection;

namespace Servo.WPF.WaveForms
{
    /// <summary>
    /// warning.xaml 的交互逻辑
    /// </summary>
    public partial class Warning : Window
    {
        public Warning()
        {
            InitializeComponent();
            // The timer stays stopped until loadData or a button starts it.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.3);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();
            loadData();
            OnSetLanguage();
            Closing += Warning_Closing;
        }

        /// <summary>
        /// The lists are cleared and nulled so a late tick or callback finds nothing to process.
        /// tick checks getCommand, sendCommand and showItem for null.
        /// </summary>
        private void Warning_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();

            getCommand.Clear();
            sendCommand.Clear();
            warningList.Clear();
            showItem.Clear();
            buffer = null;
            getCommand = null;
            sendCommand = null;
            warningList = null;
            showItem = null;
        }
        /// <summary>
        /// Sets the localized texts used as row names and result messages, then reloads the data so
        /// new rows carry the new names.
        /// </summary>
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("Warning.Warning");
            MsgTip.Last1stfault = LanguageHelper.GetText("Warning.Last1stfault");
            MsgTip.Last2ndfault = LanguageHelper.GetText("Warning.Last2ndfault");
            MsgTip.Last3thfault = LanguageHelper.GetText("Warning.Last3thfault");
            MsgTip.Last4thfault = LanguageHelper.GetText("Warning.Last4thfault");
            MsgTip.Last5thfault = LanguageHelper.GetText("Warning.Last5thfault");
            MsgTip.Last6thfault = LanguageHelper.GetText("Warning.Last6thfault");
            MsgTip.SettingSuccess = LanguageHelper.GetText("Warning.SettingSuccess");
            MsgTip.FailureGetPara = LanguageHelper.GetText("Warning.FailureGetPara");
            loadData();
            LanguageHelper.SetLanguage(this.gridWaring.Children, MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }
        /// <summary>
        /// Pending message; the next tick shows non-empty text before it runs any command.
        /// </summary>
        private String msg = "";
        /// <summary>
        /// Rows bound to the fault grid, rebuilt from each new fault block.
        /// </summary>
        private ObservableCollection<warningItem> showItem = new ObservableCollection<warningItem>();

        /// <summary>
        /// Pending reads, handled head first, one per step of the timer loop.
        /// </summary>
        List<Comnunication.GetCmd> getCommand = new List<Comnunication.GetCmd>();
        List<Comnunication.sendCmd> sendCommand = new List<Comnunication.sendCmd>();
        /// <summary>
        /// Entries for F1700 that turn a numeric fault code into its text.
        /// </summary>
        List<Servo.WPF.ParameterManage.selectItem> warningList = new List<Servo.WPF.ParameterManage.selectItem>();
        /// <summary>
        /// Clears the rows, reloads the fault-name entries, appends both reads to getCommand
        /// without clearing it, and starts polling. The grid stays empty until the new 36-byte
        /// block arrives.
        /// </summary>
        public void loadData()
        {
            showItem.Clear();
            warningList = WPF.ParameterManage.selectItem.Get("F1700");
            getCommand.Add(new Comnunication.GetCmd() { addr = 4352, size = 18 });//故障类型及详情,相应的时间戳
            getCommand.Add(new Comnunication.GetCmd() { addr = 2606, size = 1 });//当前报警类型

            Timer.Start();
        }

        /// <summary>
        /// Latest 36-byte fault block, kept until a tick turns it into rows.
        /// </summary>
        byte[] buffer = null;
        private DispatcherTimer Timer;
        /// <summary>
        /// Does at most one step per tick: show msg, send the head read, send the head write, or
        /// decode buffer. The timer is stopped on entry. Steps that get no callback restart it
        /// themselves, while a finished read or write leaves the restart to its callback. With
        /// nothing queued and no block waiting, the timer stays stopped.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();

            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }

            if (getCommand != null && getCommand.Count > 0)
            {
                Comnunication.GetCmd temp = getCommand[0];

                string getResultRet = Comnunication.ModbusCommand.read(getResult, (UInt16)temp.addr, (UInt16)temp.size);

                // A Wait result keeps the command at the head so the next tick tries it again.
                if (getResultRet == "Wait")
                {
                    Timer.Start();
                    return;
                }

                // Any other result removes the command and returns with the timer stopped;
                // Timer.Start in getResult resumes the loop.
                getCommand.RemoveAt(0);
                return;
            }

            if (sendCommand != null && sendCommand.Count > 0)
            {
                Comnunication.sendCmd temp = sendCommand[0];

                string setingResultRet = Comnunication.ModbusCommand.write(setingResult, temp.addr, temp.value);

                if (setingResultRet == "Wait")
                {
                    Timer.Start();
                    return;
                }

                // As with reads, setingResult's Timer.Start resumes the loop.
                sendCommand.RemoveAt(0);
                return;
            }

            // All queued commands must finish before the fault block is turned into rows, and
            // not after the window closed.
            if (buffer != null && showItem != null)
            {
                // The block is 18 big-endian 16-bit words. Bytes 0-11 hold six fault codes; bytes
                // 12-23 hold the first fault's speed, current, voltage, temp, DI and time; bytes
                // 24-35 hold the same for the second fault. For example, buffer[0] = 0x01 and
                // buffer[1] = 0x2C give code 300.
                if (buffer.Length == 36)
                {
                    showItem.Add
                        (
                        new warningItem
                        {
                            number = "F1700",
                            name = MsgTip.Last1stfault,//六个故障简述
                            waring = ParameterManage.selectItem.enumVal(warningList, buffer[0] << 8 | buffer[1]),
                            time = (buffer[22] << 8 | buffer[23]).ToString(),
                            speed = (buffer[12] << 8 | buffer[13]).ToString(),
                            current = (buffer[14] << 8 | buffer[15]).ToString(),
                            voltage = (buffer[16] << 8 | buffer[17]).ToString(),
                            temp = (buffer[18] << 8 | buffer[19]).ToString(),
                            DI = (buffer[20] << 8 | buffer[21]).ToString()
                        }
                        );

                    showItem.Add
                        (
                        new warningItem
                        {
                            number = "F1701",
                            name = MsgTip.Last2ndfault,
                            waring = ParameterManage.selectItem.enumVal(warningList, buffer[2] << 8 | buffer[3]),
                            time = (buffer[34] << 8 | buffer[35]).ToString(),
                            speed = (buffer[24] << 8 | buffer[25]).ToString(),
                            current = (buffer[26] << 8 | buffer[27]).ToString(),
                            voltage = (buffer[28] << 8 | buffer[29]).ToString(),
                            temp = (buffer[30] << 8 | buffer[31]).ToString(),
                            DI = (buffer[32] << 8 | buffer[33]).ToString()
                        }
                        );

                    // Faults three to six have only a code in the block, so their detail columns
                    // show --.
                    showItem.Add
                        (
                        new warningItem
                        {
                            number = "F1702",
                            name = MsgTip.Last3thfault,
                            waring = ParameterManage.selectItem.enumVal(warningList, buffer[4] << 8 | buffer[5]),
                            time = "--",
                            speed = "--",
                            current = "--",
                            voltage = "--",
                            temp = "--",
                            DI = "--"
                        }
                        );

                    showItem.Add
                        (
                        new warningItem
                        {
                            number = "F1703",
                            name = MsgTip.Last4thfault,
                            waring = ParameterManage.selectItem.enumVal(warningList, buffer[6] << 8 | buffer[7]),
                            time = "--",
                            speed = "--",
                            current = "--",
                            voltage = "--",
                            temp = "--",
                            DI = "--"
                        }
                        );

                    showItem.Add
                        (
                        new warningItem
                        {
                            number = "F1704",
                            name = MsgTip.Last5thfault,
                            waring = ParameterManage.selectItem.enumVal(warningList, buffer[8] << 8 | buffer[9]),
                            time = "--",
                            speed = "--",
                            current = "--",
                            voltage = "--",
                            temp = "--",
                            DI = "--"
                        }
                        );

                    showItem.Add
                        (
                         new warningItem
                         {
                             number = "F1705",
                             name = MsgTip.Last6thfault,
                             waring = ParameterManage.selectItem.enumVal(warningList, buffer[10] << 8 | buffer[11]),
                             time = "--",
                             speed = "--",
                             current = "--",
                             voltage = "--",
                             temp = "--",
                             DI = "--"
                         }
                        );

                    Attr_DI.DataContext = showItem;

                    // Clearing buffer means each block adds its rows only once.
                    buffer = null;
                }
            }
        }


        /// <summary>
        /// Read callback. It restarts the timer first, so the queue keeps moving even after an
        /// error. A nonzero ret becomes msg with the code appended. The reply length tells the two
        /// reads apart: 36 bytes is the fault block, 2 bytes is the single current-alarm register.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }

            if (buffer.Length == 36)
            {
                this.buffer = buffer;
            }
            else if (buffer.Length == 2)
            {
                byte[] buf = new byte[2];
                buf = buffer;
                // Dispatcher.Invoke runs the text update on the thread that owns tbCurFaultDetail.
                tbCurFaultDetail.Dispatcher.Invoke(new Action(() =>
                {
                    tbCurFaultDetail.Text = (buf[0] << 8 | buf[1]).ToString();
                }
                ));
            }
        }

        /// <summary>
        /// Write callback. It restarts the timer, then leaves either the success text or the
        /// failure text with the code in msg for the next tick to show.
        /// </summary>
        private void setingResult(int ret)
        {
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }

            msg = MsgTip.SettingSuccess;
        }

        /// <summary>
        /// Queues a write of value 2 to register 276 and starts the timer so the next tick sends
        /// it; the outcome comes back as a message.
        /// </summary>
        private void ResetWarning_Click(object sender, RoutedEventArgs e)
        {
            sendCommand.Add(new Comnunication.sendCmd { addr = 276, value = 2 });
            Timer.Start();
        }

        /// <summary>
        /// Queues both reads again; the grid stays empty until the new block arrives.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            loadData();
        }
    }
}
