/*
 * Edits one drive parameter in a small dialog and writes it over Modbus. The constructor keeps the
 * caller's ParaTab, and widosInit uses the SELECTS table to pick one of four layouts: a numeric
 * box, a dropdown of named values, a read-only note, or an immediate close when the parameter
 * cannot be written. OK_Click, also reached by Enter, checks and packs the value, and write sends
 * it. The setingResult callback records the outcome in result and msg. The timer is created
 * stopped and is started either by a busy link or by the callback, after which tick resends,
 * closes on success or shows the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Windows.Threading;
using Servo.WPF.Comnunication;

namespace Servo.WPF.ParameterManage
{
    /// <summary>
    /// ParameterSeting.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterSeting : Window
    {
        /// <summary>
        /// Same object the caller passed in; setingResult stores the written value in its
        /// currentVal, so the caller sees the change through the shared reference.
        /// </summary>
        private ParaTab optPara = null;
        /// <summary>
        /// Built only when the parameter has SELECTS rows and is writable; OK_Click uses its
        /// non-null state to choose a dropdown lookup over parsing the text box.
        /// </summary>
        private List<selectItem> item = null;
        private DispatcherTimer Timer = null;
        /// <summary>
        /// Set by setingResult; tick closes the window when it is true and shows msg when it is
        /// false.
        /// </summary>
        private bool result = false;
        /// <summary>
        /// Value checked and packed in OK_Click; setingResult copies it into optPara.currentVal on
        /// success, so it is the value recorded for the reply that follows.
        /// </summary>
        private long val = 0;
        /// <summary>
        /// Pending message, where empty means none; it is filled by the checks or by the result
        /// callback and cleared once shown.
        /// </summary>
        private string msg = "";
        private byte[] waiting = null;    // a write that found the link busy; the tick sends it again

        public ParameterSeting(ref ParaTab para)
        {
            InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(ParameterSeting_PreviewKeyDown);
            
            Title = para.name;
            optPara = para;
            
            // Created stopped; only write (on a busy link) and setingResult start it, so result
            // handling runs on the window's dispatcher thread.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            // widosInit may show a message and close the window right here when the parameter is
            // not writable.
            widosInit();
            OnSetLanguage();
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        public void OnSetLanguage()
        {
            MsgTip.TimeErrorInput = LanguageHelper.GetText("ParameterSeting.TimeErrorInput");
            MsgTip.ParaCannotWrite = LanguageHelper.GetText("ParameterSeting.ParaCannotWrite");
            MsgTip.InputValid = LanguageHelper.GetText("ParameterSeting.InputValid");
            MsgTip.ValueOutOfRange = LanguageHelper.GetText("ParameterSeting.ValueOutOfRange");
            MsgTip.RestartEffect = LanguageHelper.GetText("ParameterSeting.RestartEffect");
            MsgTip.StopedSetting = LanguageHelper.GetText("ParameterSeting.StopedSetting");

            // Replaces the plain name set in the constructor with the translated prefix, giving
            // prefix + ": " + name.
            Title = LanguageHelper.GetText("ParameterSeting.ParameterSeting") + ": " + optPara.name;
            
            LanguageHelper.SetLanguage(gridTab.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        private void ParameterSeting_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same checks and send as the OK button; OK_Click does not use its
            // sender or e.
            if (e.Key == Key.Enter)
            {
                this.OK_Click(null, null);
            }
        }

        /// <summary>
        /// 参数设置界面初始化
        /// </summary>
        private void widosInit()
        {
            try
            {
                // Rows whose NUM equals the parameter number are its named choices; when there are
                // none, the parameter takes plain numeric entry.
                DataTable table = ParaManageDB.GetTabData("SELECTS");
                DataRow[] rows = null;
                string strWhere = "NUM = '" + optPara.number + "'";
                rows = table.Select(strWhere);
                if (rows.Count() == 0)
                {//数值输入
                    // Bit 0x02 of auth gates writing; without it the window reports
                    // ParaCannotWrite and closes.
                    if ((optPara.auth & 0x02) == 0x02)
                    {
                        rang.Content = optPara.minVal + " ~ " + optPara.maxVal + " (" + optPara.unit + ")";
                        SetingValue.Text = optPara.currentVal.ToString();
                        selectItem.Visibility = Visibility.Hidden;
                        select_label.Visibility = Visibility.Hidden;
                        Note.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        msg = MsgTip.ParaCannotWrite;
                        windosClose();
                    }
                }
                else
                {
                    // An auth of 0 with choices only shows the first choice's name as a note and
                    // hides OK.
                    if (optPara.auth == 0)
                    {//选择显示
                        rang.Visibility = Visibility.Hidden;
                        SetingValue.Visibility = Visibility.Hidden;
                        input_label.Visibility = Visibility.Hidden;
                        rangName.Visibility = Visibility.Hidden;
                        selectItem.Visibility = Visibility.Hidden;
                        select_label.Visibility = Visibility.Hidden;
                        Note.Text = rows[0][Common.Name_Lang] + "!!!";
                        OK.Visibility = Visibility.Hidden;
                    }
                    else if ((optPara.auth & 0x02) == 0x02)
                    {//选择设置
                        rang.Visibility = Visibility.Hidden;
                        SetingValue.Visibility = Visibility.Hidden;
                        input_label.Visibility = Visibility.Hidden;
                        rangName.Visibility = Visibility.Hidden;
                        Note.Visibility = Visibility.Hidden;
                        item = new List<selectItem>();
                        // Starts the box text at the first row's name; the loop below changes the
                        // selection when a row's VALUE equals currentVal.
                        selectItem.Text = rows[0][Common.Name_Lang].ToString();
                        selectItem tmpItem;

                        foreach (DataRow row in rows)
                        {
                            tmpItem = new selectItem();
                            tmpItem.name = row[Common.Name_Lang].ToString();
                            // VALUE must parse as an int; a bad row throws into the catch and
                            // leaves the list partly filled.
                            tmpItem.value = int.Parse(row["VALUE"].ToString());
                            selectItem.Items.Add(tmpItem.name);
                            // With duplicate values each match reassigns SelectedValue, so the
                            // last matching row stays selected.
                            if (tmpItem.value == optPara.currentVal)
                            {
                                selectItem.SelectedValue = tmpItem.name;
                            }
                            item.Add(tmpItem);
                        }
                    }
                    else
                    {
                        msg = MsgTip.ParaCannotWrite;
                        windosClose();
                    }
                }

                table.Clear();
                table = null;
            }
            catch (System.Exception ex)
            {
                // Errors are only logged; the window stays open with whatever controls were set up
                // before the failure.
                Ini.WriteLog("widosInit：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// 设置窗口关闭
        /// </summary>
        private void windosClose()
        {
            // Shows a pending message, such as ParaCannotWrite or the success text, before
            // closing.
            if (msg != null && msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
            }
            Timer = null;
            this.Close();
        }

        /// <summary>
        /// 设置确定按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Parameters whose userCnf is "1" are refused while MainWindow.MotorState is true.
            if (optPara.userCnf == "1" && MainWindow.MotorState == true)
            {
                msg = MsgTip.StopedSetting;
            }
            else
            {
                if (item != null)
                {
                    val = selectItemValue();
                }
                else if (!long.TryParse(SetingValue.Text, out val))
                {
                    msg = MsgTip.InputValid;
                }

                // Bounds are inclusive: a range of 0 ~ 100 accepts 100 and rejects 101.
                if (val > optPara.maxVal || val < optPara.minVal)
                {
                    msg = MsgTip.ValueOutOfRange;
                }
            }

            if (msg != null && msg != "")
            {
                // Clears the input after any rejected value, also in dropdown mode where the box
                // is hidden.
                SetingValue.Text = "";
                MessageBox.Show(msg);
                msg = "";
                return;
            }

            byte[] val_buf = null;

            // valSize 1 means one 16-bit register sent high byte first, so 300 gives 0x01, 0x2C.
            if (optPara.valSize == 0x01)
            {
                val_buf = new byte[2];
                val_buf[0] = (byte)(val >> 8);
                val_buf[1] = (byte)(val);
            }
            else
            {
                // Otherwise two registers are sent, low word first, each word high byte first:
                // 0x12345678 gives 0x56, 0x78, 0x12, 0x34. Negative values go out as two's
                // complement, so -1 becomes all 0xFF.
                val_buf = new byte[4];
                val_buf[0] = (byte)(val >> 8);
                val_buf[1] = (byte)(val);
                val_buf[2] = (byte)(val >> 24);
                val_buf[3] = (byte)(val >> 16);
            }

            write(val_buf);
        }

        /// <summary>
        /// Sends the value; while another request is in flight ("Wait") the tick tries again.
        /// </summary>
        private void write(byte[] val_buf)
        {
            // ModbusCommand.write returns "Wait" when the link is busy, another non-empty string
            // as an error, or empty once sent; the reply arrives later through setingResult.
            string ret = ModbusCommand.write(setingResult, (ushort)optPara.addr, val_buf);
            // Keeping the buffer lets tick resend the same bytes; clearing it makes a later tick
            // act on the result instead.
            waiting = ret == "Wait" ? val_buf : null;
            if (waiting != null)
            {
                Timer.Start();
            }
            else if (ret != "")
            {
                MessageBox.Show(ret);
            }
        }

        /// <summary>
        /// 设置结果处理
        /// </summary>
        /// <param name="ret"></param>
        void setingResult(int ret)
        {
            // Starting the timer hands the outcome to tick, which shows it on the dispatcher
            // thread; this callback only records it.
            Timer.Start();
            if (ret == 0)
            {
                this.result = true;
                optPara.currentVal = val;

                // windosClose shows this text when tick closes the window, with RestartEffect
                // appended when setCnf is "1".
                msg = MsgTip.SettingSuccess;

                if (optPara.setCnf == "1")
                {
                    msg += MsgTip.RestartEffect;
                }
            }
            else
            {
                this.result = false;
                // tick shows the failure text followed by the numeric code, and the window stays
                // open.
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
        }

        /// <summary>
        /// 取消按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without sending, so optPara keeps its value.
            Close();
        }

        /// <summary>
        /// 根据选择项获取值
        /// </summary>
        /// <returns></returns>
        private long selectItemValue()
        {
            // Matches the combo text against the item names; when nothing matches it returns 0,
            // which OK_Click then range-checks like any other value.
            long val = 0;
            foreach (selectItem tmp in item)
            {
                if (tmp.name == selectItem.Text)
                {
                    val = tmp.value;
                    break;
                }
            }
            return val;
        }

        /// <summary>
        /// 显示设置结果，设置成功时关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void tick(object sender, EventArgs e)
        {
            // Stopped first so one callback gives one message; a write that waits is sent again; on
            // success the window closes, on failure it stays open for another try.
            Timer.Stop();
            // A busy retry comes first: resending may set waiting again and restart the timer, so
            // retries repeat every 0.1 s until the link accepts.
            if (waiting != null)
            {
                write(waiting);
            }
            else if (this.result)
            {
                windosClose();
            }
            else
            {
                MessageBox.Show(msg);
                msg = "";
            }
        }

        /// <summary>
        /// 设置或者监视数据时隐藏窗口的图标
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the native window exists, which is when the icon can be removed.
            IconHelper.RemoveIcon(this);
        }
    }
}
