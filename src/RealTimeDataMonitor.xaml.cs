/*
 * Shows three live parameter values chosen from the RealTime table and polls them over Modbus.
 * load resolves each table entry through the ItemGet delegate and fills the three combos. Each
 * SelectionChanged handler points one RealTimeDataItem at a parameter, and cmdLoad turns the three
 * choices into read commands. A 0.2 s DispatcherTimer sends one command per tick in turn, and
 * getResult restarts it after each reply, writing values into the labels or leaving an error in
 * msg. Closing stops polling and saves the combo indexes that InitSettings restores.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Servo.WPF.Comnunication;
using System.Windows.Threading;

namespace Servo.WPF
{
    /// <summary>
    /// Interaction logic for RealTimeDataMonitor.xaml
    /// </summary>
    public partial class RealTimeDataMonitor : Window
    {
        //委托的声明
        public delegate ParaTab ItemGet(string fun);

        private DispatcherTimer Timer = null;
        /// <summary>
        /// Index of the next command in getCommand; it advances only after a request is accepted.
        /// </summary>
        private int offset = 0;

        //三个监视的参数信息
        private List<ParaTab> itemTab = new List<ParaTab>();
        private RealTimeDataItem[] realTimeData = new RealTimeDataItem[3];
        /// <summary>
        /// Error from getResult waiting to be shown by the next tick; empty means none.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Read requests built by cmdLoad from the three monitored parameters; cleared on closing
        /// to end polling.
        /// </summary>
        private List<GetCmd> getCommand = new List<GetCmd>();
        /// <summary>
        /// The initializer runs inside the constructor, so this holds the class name used as the
        /// settings key prefix, as in RealTimeDataMonitor.cmbPara1.
        /// </summary>
        private string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        public RealTimeDataMonitor(ItemGet get)
        {
            InitializeComponent();

            OnSetLanguage();
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.2);
            Timer.Tick += new EventHandler(this.tick);
            Timer.Stop();
            // load needs at least three RealTime rows, because it indexes itemTab 0 to 2.
            load(get);
            cmdLoad();
            // Saved indexes are applied last, each firing SelectionChanged and rebuilding the
            // command list; not when load closed the window and left the items empty.
            if (realTimeData[2] != null)
                InitSettings();

            Closing += new System.ComponentModel.CancelEventHandler(RealTimeDataMonitor_Closing);
        }

        private void InitSettings()
        {
            // Restores the indexes that the closing handler saved under the same keys.
            cmbPara1.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara1.Name));
            cmbPara2.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara2.Name));
            cmbPara3.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara3.Name));
        }

        void RealTimeDataMonitor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Focus();

            //取消参数监视定时器
            getCommand.Clear();
            // With an empty command list, a later restart from getResult makes tick do nothing.
            Timer.Stop();

            //ini保存监视项选择
            Ini.Write(className + "." + cmbPara1.Name, cmbPara1.SelectedIndex.ToString());
            Ini.Write(className + "." + cmbPara2.Name, cmbPara2.SelectedIndex.ToString());
            Ini.Write(className + "." + cmbPara3.Name, cmbPara3.SelectedIndex.ToString());
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("RealTimeDataMonitor.WinRealTimeDataMonitor");
            // Sets the shared FailureGetPara text that getResult puts before error codes; the
            // settings dialog uses the same text.
            MsgTip.FailureGetPara = LanguageHelper.GetText("RealTimeDataMonitor.FailureGetPara");
            LanguageHelper.SetLanguage(GridDataMonitor.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        private void load(ItemGet get)
        {
            DataTable table = ParaManageDB.GetTabData("RealTime");
            ParaTab value;
            foreach (DataRow row in table.Rows)
            {
                // The first unknown FUN closes the window and leaves realTimeData empty, which the
                // constructor checks before InitSettings.
                value = get(row["FUN"].ToString());
                if (value == null)
                {
                    this.Close();
                    return;
                }
                this.itemTab.Add(value);
                cmbPara1.Items.Add(value.name);
                cmbPara2.Items.Add(value.name);
                cmbPara3.Items.Add(value.name);
            }
            // By default the first three table entries are monitored.
            realTimeData[0] = new RealTimeDataItem() { lab = labPara1, para = itemTab[0], unit = itemTab[0].unit };
            realTimeData[1] = new RealTimeDataItem() { lab = labPara2, para = itemTab[1], unit = itemTab[1].unit };
            realTimeData[2] = new RealTimeDataItem() { lab = labPara3, para = itemTab[2], unit = itemTab[2].unit };

            cmbPara1.Text = itemTab[0].name;
            cmbPara2.Text = itemTab[1].name;
            cmbPara3.Text = itemTab[2].name;

            // Direct calls set the unit labels and build the command list for the defaults; each
            // call restarts polling through cmdLoad.
            cmbPara1_SelectionChanged(null, null);
            cmbPara2_SelectionChanged(null, null);
            cmbPara3_SelectionChanged(null, null);
        }

        private void cmdLoad()
        {
            // Rebuilt from scratch on every change; Modbus.cmdManage is given the list with each
            // parameter's address and size.
            getCommand.Clear();
            foreach (RealTimeDataItem item in realTimeData)
            {
                if (item != null)
                {
                    Modbus.cmdManage(getCommand, item.para.addr, item.para.valSize);
                }
            }
            // Starting the timer here is what begins polling after load or a new selection.
            this.Timer.Start();
        }

        void tick(object sender, EventArgs e)
        {
            // Stopped on entry so that only one request is outstanding; the reply callback or the
            // branches below start it again.
            this.Timer.Stop();
            // A pending error is shown instead of reading, and polling resumes on the next tick.
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                this.Timer.Start();
                return;
            }

            if (getCommand.Count > 0)
            {
                // Wraps the index, also when the list has shrunk: with two commands offset runs 0,
                // 1, then 2 resets to 0.
                if (offset >= getCommand.Count)
                {
                    offset = 0;
                }

                GetCmd cmd = getCommand[offset];
                string ret = ModbusCommand.read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
                // Busy link: the same command is retried on the next tick without advancing
                // offset.
                if (ret == "Wait")
                {
                    this.Timer.Start();
                }
                else if (ret != "")
                {
                    // Any other error leaves the timer stopped, so polling ends until cmdLoad runs
                    // again.
                    this.Timer.Stop();
                }
                else
                {
                    // The request was accepted, so move to the next command; the timer restarts in
                    // getResult when the reply comes.
                    offset = offset + 1;
                }
            }
        }

        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            // Restarting first keeps polling going whatever the outcome.
            this.Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            Action act = null;
            long val;
            foreach (RealTimeDataItem point in this.realTimeData)
            {
                act = null;
                // addrValue decides whether this reply covers the point's parameter and puts its
                // value in val; points it does not cover keep their label.
                if(Modbus.addrValue(point.para,regAddr,buffer,out val))
                {
                    Dispatcher dis = point.lab.Dispatcher;
                    if (act == null)
                    {
                        // The lambda reads the shared val; Invoke below runs it synchronously, so
                        // it sees this point's value before the loop overwrites it.
                        act = () =>
                        {
                            // These two parameters show as bits, most significant first, with a
                            // line break after every 8: valSize 1 and val 0x0105 give 00000001 and
                            // 00000101 on two lines.
                            if (point.para.number == "F1005" || point.para.number == "F1006")
                            {
                                point.lab.Content = "";
                                for (int i = point.para.valSize * 16; i > 0; i--)
                                {
                                    point.lab.Content += ((val >> i - 1) & 0x01) == 0x01 ? "1" : "0";
                                    if ((i - 1) % 8 == 0)
                                    {
                                        point.lab.Content += "\r\n";
                                    }
                                }
                                return;
                            }
                            // Other parameters show the raw number; the unit sits in a separate
                            // label.
                            point.lab.Content = val.ToString();
                        };
                    }
                    dis.Invoke(act);
                }
            }
        }

        //获取点击的监视项
        private ParaTab getSelectItem(string text)
        {
            // Returns the first parameter with that name, or null when none matches.
            ParaTab para = null;
            foreach (ParaTab item in this.itemTab)
            {
                if (text == item.name)
                {
                    para = item;
                    break;
                }
            }
            return para;
        }

        //选择不同的监视项后设置单位
        private void cmbPara1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // There is no break, so with duplicate names the last match sets the unit.
            foreach (ParaTab item in this.itemTab)
            {
                if (item.name == cmbPara1.SelectedValue.ToString())
                {
                    labUnit1.Content = item.unit;
                }
            }
            // Repoints the first display slot, so getResult updates labPara1 for this parameter
            // from now on.
            realTimeData[0].para = getSelectItem(cmbPara1.SelectedValue.ToString());
            //更改监视项之后，重新读取参数
            cmdLoad();
        }

        //选择不同的监视项后设置单位
        private void cmbPara2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ParaTab item in this.itemTab)
            {
                if (item.name == cmbPara2.SelectedValue.ToString())
                {
                    labUnit2.Content = item.unit;
                }
            }
            realTimeData[1].para = getSelectItem(cmbPara2.SelectedValue.ToString());
            //更改监视项之后，重新读取参数
            cmdLoad();
        }

        //选择不同的监视项后设置单位
        private void cmbPara3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ParaTab item in this.itemTab)
            {
                if (item.name == cmbPara3.SelectedValue.ToString())
                {
                    labUnit3.Content = item.unit;
                }
            }
            // Repoints the third slot; the rebuilt commands cover it from the next tick.
            realTimeData[2].para = getSelectItem(cmbPara3.SelectedValue.ToString());
            //更改监视项之后，重新读取参数
            cmdLoad();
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

    /// <summary>
    /// 实时监视数据显示类，包括单位，以及实时监视的参数结构体
    /// </summary>
    public class RealTimeDataItem
    {
        /// <summary>
        /// Parameter read for this display slot; it is replaced when the matching combo changes.
        /// </summary>
        public ParaTab para { get; set; }           //参数
        public Label lab { get; set; }              //Lable控件
        public string unit { get; set; }            //单位
    }
}
