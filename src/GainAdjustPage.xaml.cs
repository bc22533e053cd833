/*
 * Reads and writes servo gain, filter, load, feedback and run parameters over Modbus, and samples
 * three monitor values into a grid. The constructor draws a 31-segment rigidity bar and binds the
 * rows of the "GainAdjust" table to controls by position. It then queues reads for every row and
 * starts a DispatcherTimer. Each tick issues at most one request, in priority order: queued reads,
 * then queued writes, then cyclic monitor reads. The tick stops the timer and the reply callback
 * restarts it, so the next request waits for the previous reply. Callbacks leave messages in msg,
 * which the next tick shows before sending anything further.
 */
using D = System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Servo.WPF.Comnunication;
using Servo.WPF.ParameterManage;
using Forms = System.Windows.Forms;

namespace Servo.WPF
{
    public partial class GainAdjustPage : Window
    {
        /// <summary>
        /// Resolves a parameter function code to its ParaTab; used for the table rows and the three
        /// monitor items.
        /// </summary>
        public delegate ParaTab ItemGet(string fun);

        #region 模块变量

        /// <summary>
        /// Number of complete monitor samples taken since Start, shown in MonitorCount; sampling
        /// stops at 1000.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Index in getState of the next monitor read; wraps to 0 after the last entry.
        /// </summary>
        private int stageSysCount = 0;
        /// <summary>
        /// Set when a read reply carries F0801, so the next tick redraws the bar from tb_Rigidity.
        /// </summary>
        private bool rigidFlag = false;
        /// <summary>
        /// Rows in table ID order; the position matters because paraLoad wires controls by index
        /// and each Get/Set button works on a fixed index range.
        /// </summary>
        private List<GainItem> gainTab = new List<GainItem>();
        private List<ParaTab> monitorItem = new List<ParaTab>();
        /// <summary>
        /// Pending message; while it is non-empty, the next tick shows it and sends nothing.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Read queue; tick removes the head only after ModbusCommand.read accepts it.
        /// </summary>
        private List<GetCmd> getCommand = new List<GetCmd>();
        /// <summary>
        /// Write queue filled by paraCheck or the run buttons, drained one entry per accepted tick.
        /// </summary>
        private List<sendCmd> sendCommand = new List<sendCmd>();
        /// <summary>
        /// Monitor read commands; these are cycled, not removed, so monitoring repeats until
        /// cleared.
        /// </summary>
        private List<GetCmd> getState = new List<GetCmd>();
        /// <summary>
        /// Samples bound to MonitorGrid.
        /// </summary>
        private ObservableCollection<MonitorPara> monitorTab = new ObservableCollection<MonitorPara>();
        private List<Rectangle> recList = new List<Rectangle>();
        /// <summary>
        /// Paces all Modbus traffic; tick is its only handler.
        /// </summary>
        private DispatcherTimer Timer;
        #endregion
        #region GainAdjustPage
        /// <summary> 
        /// GainAdjustPage构造方法
        /// </summary>
        public GainAdjustPage(ItemGet get)
        {
            Timer = new DispatcherTimer();
            // A 20 ms spacing between requests; Start_Click replaces it and nothing sets it back.
            Timer.Interval = TimeSpan.FromSeconds(0.02);
            Timer.Tick += new System.EventHandler(tick);
            Timer.Stop();

            // Must run before GainAdjust_Show and paraLoad, which use the named controls and
            // GradRectBar.
            InitializeComponent();
            GainAdjustPage_Loaded();
            load(get);
            monitorTabLoad(get);

            // Queues a read of every row and starts the pump, so the controls fill after opening.
            paraGet();
            this.Closing += new System.ComponentModel.CancelEventHandler(GainAdjustPage_Closing);
            OnSetLanguage();
        }

        private void GainAdjustPage_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopped first so no tick touches the lists while they are cleared and nulled.
            Timer.Stop();
            gainTab.Clear();
            monitorItem.Clear();
            getCommand.Clear();
            sendCommand.Clear();
            monitorTab.Clear();
            recList.Clear();

            (Application.Current.MainWindow as MainWindow).Focus();

            // Callbacks that arrive after closing check these fields for null and do nothing.
            gainTab = null;
            monitorItem = null;
            getCommand = null;
            sendCommand = null;
            monitorTab = null;
            recList = null;
            getState = null;
            ModbusCommand.close();
            // Writes 0 to register 5124, the same value RunStop_Click queues there.
            ModbusCommand.write(null, 5124, 0);
        }
        #endregion

        // 修改语言
        public void OnSetLanguage()
        {
            // MessageBox
            MsgTip.ErrorParaInput = LanguageHelper.GetText("GainAdjustPage.ErrorParaInput");
            MsgTip.ValOutOfRange = LanguageHelper.GetText("GainAdjustPage.ValOutOfRange");
            MsgTip.ParaReadSuccess = LanguageHelper.GetText("GainAdjustPage.ParaReadSuccess");
            MsgTip.MotorInRunning = LanguageHelper.GetText("GainAdjustPage.MotorInRunning");
            Title = LanguageHelper.GetText("GainAdjustPage.GainAdjustPage"); 
            // Applies translated texts to the grid's children, keyed by the class name
            // "GainAdjustPage".
            LanguageHelper.SetLanguage(this.gridGainAdjustPage.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        /// <summary>
        /// Runs after paraLoad has bound each row to exactly one control.
        /// </summary>
        private void load(ItemGet get) 
        {
            paraLoad(get);
            foreach (GainItem item in gainTab)
            {
                // Rows with a text box start empty. Those whose auth lacks bit 0x2 are disabled;
                // paraCheck applies the same bit check before writing.
                if (null == item.select)
                {
                    item.input.Text = "";
                    if (2 != (item.item.auth & 0x2))
                    {
                        item.input.IsEnabled = false;
                    }
                }
                else
                {
                    // Combo rows list the names of the parameter's enumerated values; paraCheck
                    // maps the chosen name back to a number with getVlaue.
                    item.selectItem = selectItem.Get(item.item.number);
                    foreach (selectItem enumItem in item.selectItem)
                    {
                        item.select.Items.Add(enumItem.name);
                    }
                }
            }
        }

        private void paraLoad(ItemGet get)
        {
            DataTable dataTable = ParaManageDB.GetTabData("GainAdjust");
            // Sorting by ID fixes the row order that the positional wiring below depends on.
            dataTable.DefaultView.Sort = "ID";
            dataTable = dataTable.DefaultView.ToTable();

            foreach (DataRow data in dataTable.Rows)
            {
                // Each row's FUN column is resolved through the delegate; write flags start off.
                gainTab.Add( new GainItem() { writeFlag = false, item = get(data["FUN"].ToString()) });
            }
            // Needs at least 31 table rows, or these indexes throw. Each row gets either a combo
            // box or a text box and the other stays null; load, paraCheck and getResult choose the
            // path by which one is set.
            gainTab[0].select = cmb_ParaAutoTuneMode;
            gainTab[0].input = null;
            gainTab[1].select = null;
            gainTab[1].input = tb_Rigidity;
            gainTab[2].select = cmb_AdaptiveFilterMode;
            gainTab[2].input = null;
            gainTab[3].select = cmb_InhibitionMode;
            gainTab[3].input = null;
            gainTab[4].select = null;      gainTab[4].input = Frep;
            gainTab[5].select = null;      gainTab[5].input = Count;
            gainTab[6].select = null;      gainTab[6].input = Freq1;
            gainTab[7].select = null;      gainTab[7].input = Width1;
            gainTab[8].select = null;      gainTab[8].input = Lever1;
            gainTab[9].select = null;      gainTab[9].input = Freq2;
            gainTab[10].select = null;     gainTab[10].input = Width2;
            gainTab[11].select = null;     gainTab[11].input = Lever2;
            gainTab[12].select = null;     gainTab[12].input = Freq3;
            gainTab[13].select = null;     gainTab[13].input = Width3;
            gainTab[14].select = null;     gainTab[14].input = Lever3;
            gainTab[15].select = null;     gainTab[15].input = Freq4;
            gainTab[16].select = null;     gainTab[16].input = Width4;
            gainTab[17].select = null;     gainTab[17].input = Lever4;
            gainTab[18].select = null;     gainTab[18].input = Load;
            gainTab[19].select = null;     gainTab[19].input = GravityLoad;
            gainTab[20].select = FeedbackMode; gainTab[20].input = null;
            gainTab[21].select = null;     gainTab[21].input = FeedbackFilter;
            gainTab[22].select = null;     gainTab[22].input = FeedbackGain;
            gainTab[23].select = TorqueMode;   gainTab[23].input = null;
            gainTab[24].select = null;     gainTab[24].input = TorqueFilter;
            gainTab[25].select = null;     gainTab[25].input = TorqueGain;
            gainTab[26].select = RunMode;  gainTab[26].input = null;
            gainTab[27].select = null;     gainTab[27].input = RunNumber;
            gainTab[28].select = null;     gainTab[28].input = RunMaxSpeed;
            gainTab[29].select = null;     gainTab[29].input = RunAcceler;
            gainTab[30].select = null;     gainTab[30].input = RunSpace;

            dataTable.Clear();
            dataTable = null;
        }

        private void monitorTabLoad(ItemGet get)
        {
            // Order matters: tick stores entries 0, 1 and 2 as motionTimes, overshootPulseNo and
            // torque.
            monitorItem.Add(get("F1042"));
            monitorItem.Add(get("F1043"));
            monitorItem.Add(get("F1045"));
        }

        private void paraGet()
        {
            getCommand.Clear();
            foreach (GainItem item in gainTab)
            {
                // Each row's address and size go to Modbus.cmdManage, which fills the read queue.
                Modbus.cmdManage(getCommand, item.item.addr, item.item.valSize);
            }
            Timer.Start();
        }

        private void GainAdjustPage_Loaded()
        {
            // Segments are 13 px wide on a 15 px step, leaving 2 px gaps; the last one starts at
            // 450 px.
            for (int i = 0; i < 31; i++)
            {
                Rectangle rec = new Rectangle()
                {
                    Width = 13,Height = 22,Margin = new Thickness(i * 15, 0, 0, 0),
                    Stroke = Brushes.Black,
                };
                recList.Add(rec);
                GradRectBar.Children.Add(rec);
            }
            GainAdjust_Show(0);
        }

        private void GainAdjust_Show(int n)
        {
            // All segments are first reset to transparent with black outlines, so lowering n
            // clears the upper ones.
            for (int i = 0; i < 31; i++)
            {
                Brush fill = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                recList[i].Fill = fill;
                recList[i].Stroke = Brushes.Black;
            }
            // Fills the first n segments, capped at 31, and draws none for n ≤ 0.
            for (int i = 0; i < n && i < 31; i++)
            {
                // Red is i*8 and green is 255 - i*8, so the colour runs from (0,255,0) at i = 0 to
                // (240,15,0) at i = 30.
                Brush fill = new SolidColorBrush(Color.FromArgb(255, (byte)(i * 8), (byte)(255 - i * 8), 0));
                recList[i].Fill = fill;
                recList[i].Stroke = fill;
            }
            // Writes n back so the box and the bar agree.
            tb_Rigidity.Text = n.ToString();
        }

        private bool paraCheck()
        {
            // Stale writes from an earlier check are dropped.
            sendCommand.Clear();
            foreach (GainItem item in gainTab)
            {
                try
                {
                    if (item.writeFlag)
                    {
                        // The flag is cleared before validation, so a failed row needs its Set
                        // button pressed again. Rows after a failure keep their flag and are
                        // checked again on the next Set.
                        item.writeFlag = false;
                        // Rows without write permission are skipped silently.
                        if (2 == (item.item.auth & 0x02))
                        {
                            ushort value;
                            // ushort.Parse throws on empty, negative, non-numeric or over-65535
                            // text; the catch below turns that into ErrorParaInput.
                            if (null != item.select)
                                value = (ushort)selectItem.getVlaue(item.selectItem, item.select.Text);
                            else
                                value = ushort.Parse(item.input.Text);

                            // One out-of-range value cancels the whole batch, so no partial set is
                            // sent.
                            if (value < item.item.minVal || value > item.item.maxVal)
                            {
                                sendCommand.Clear();
                                MessageBox.Show(MsgTip.ValOutOfRange);
                                return false;
                            }
                            // Queued only after passing; the timer sends these in row order.
                            sendCommand.Add(new sendCmd() { addr = (ushort)item.item.addr, value = value });
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(MsgTip.ErrorParaInput);
                    // Logs the exception text with a timestamp before the batch is dropped.
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                    sendCommand.Clear();
                    return false;
                }
            }
            return true;
        }

        private void RigidityUpDown_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // An empty box counts as zero so the buttons still work before any read; text that is
            // not a number is passed over like a value out of range.
            tb_Rigidity.Text = tb_Rigidity.Text == "" ? "0" : tb_Rigidity.Text;
            int Rigidity;
            if (!int.TryParse(tb_Rigidity.Text, out Rigidity) || Rigidity < 0 || Rigidity > 31)
            { return; }
            // The sender decides the direction. The value stays within 0–31, e.g. Up on 31 does
            // nothing.
            if (btn == btn_RigidityUp)
            { 
                if (Rigidity < 31)
                { Rigidity++; GainAdjust_Show(Rigidity); }
            }
            else if (btn == btn_RigidityDown)
            { 
                if (Rigidity > 0)
                { Rigidity--; GainAdjust_Show(Rigidity); }
            }
        }

        private void tick(object sender, EventArgs e)
        {
            // Every branch restarts the timer only when the link answers "Wait". Otherwise the
            // reply callback restarts it. When all queues are empty the timer stays stopped.
            Timer.Stop();

            if (rigidFlag)
            {
                rigidFlag = false;
                // Redraws the bar on the timer's thread after a read has set the rigidity text.
                GainAdjust_Show(int.Parse(tb_Rigidity.Text));
            }

            // 设置和获取失败的消息提示
            if (msg != "")
            {
                // Shows the message before any further request is sent.
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }

            // Reads take priority over writes, and both take priority over monitoring.
            if (null != getCommand && getCommand.Count > 0)
            {
                GetCmd cmd = getCommand[0];
                string ret = ModbusCommand.read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
                // "Wait" leaves the command at the head of the queue, so it is retried on the next
                // tick.
                if ("Wait" == ret)
                {
                    Timer.Start();
                    return;
                }
                getCommand.RemoveAt(0);
            }
            else if (null != sendCommand && sendCommand.Count > 0)
            {
                sendCmd cmd = sendCommand[0];
                string ret = ModbusCommand.write(setingResult, cmd.addr, cmd.value);
                if ("Wait" == ret)
                {
                    Timer.Start();
                    return;
                }
                sendCommand.RemoveAt(0);
            }
            else if (null != getState && getState.Count > 0)
            {
                // Monitor reads go round getState by index; each accepted read moves the index on.
                string ret = ModbusCommand.read(state, (ushort)getState[stageSysCount].addr, (ushort)getState[stageSysCount].size);
                if ("Wait" == ret)
                {
                    Timer.Start();
                    return;
                }
                // After the last entry of a cycle, one sample is built from the currentVal fields
                // that the state callback fills.
                if ( ++stageSysCount >= getState.Count)
                {
                    stageSysCount = 0;
                    // 监控计数加1
                    count++;
                    MonitorCount.Content = count;
                    
                    monitorTab.Add(new MonitorPara()
                    {
                        ID = count,
                        motionTimes = monitorItem[0].currentVal,
                        overshootPulseNo = monitorItem[1].currentVal,
                        torque = monitorItem[2].currentVal
                    });
                    // The collection is reassigned as DataContext after each sample.
                    MonitorGrid.DataContext = monitorTab;

                    // At 1000 samples the monitor list is emptied, which ends sampling until Start
                    // is pressed again.
                    if (count >= 1000)
                    {
                        getState.Clear();
                        return;
                    }
                }
            }
        }

        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            // Restarted first so the pump keeps going even when the read failed.
            Timer.Start();
            if (ret != 0)
            {
                // A non-zero result code is appended to FailureGetPara, and the message is shown
                // on the next tick.
                msg = MsgTip.FailureGetPara + ret.ToString();
                return ;
            }
          
            if (null != gainTab)
            {
                foreach (GainItem item in gainTab)
                {
                    long val;
                    // Only rows whose value Modbus.addrValue finds in this reply's register block
                    // are updated.
                    if (Modbus.addrValue(item.item, regAddr, buffer, out val))
                    {
                        if (null != item.input)
                        {
                            // The control update goes through the control's Dispatcher.
                            item.input.Dispatcher.Invoke(new Action(() =>
                            { 
                                item.input.Text = val.ToString();
                            }));
                            if (item.item.number == "F0801")
                                rigidFlag = true;
                        }
                        else
                        {
                            item.select.Dispatcher.Invoke(new Action(() =>
                            {
                                // enumVal turns the numeric value back into the display name for
                                // the combo box.
                                item.select.Text = selectItem.enumVal(item.selectItem, (int)val);
                            }));
                        }
                    }
                }
            }
            // Success is reported only when the read queue is empty, i.e. after the last block of
            // a Get; a reply after the window closed finds the queue gone.
            if (null != getCommand && getCommand.Count == 0)
            {
                msg = MsgTip.ParaReadSuccess;
            }
        }

        private void state(int ret, int regAddr, byte[] buffer)
        {
            Timer.Start();
            // Failed monitor reads are ignored; the items keep their last values.
            if (0 == ret)
            {
                if (null != monitorItem && null != buffer)
                {
                    foreach (ParaTab tab in monitorItem)
                    {
                        long val;
                        if (Modbus.addrValue(tab, regAddr, buffer, out val))
                        {
                            tab.currentVal = val;
                        }
                    }
                }
            }
        }

        private void setingResult(int ret)
        {
            Timer.Start();

            if (ret != 0)
            {
                // A failed write drops the rest of the batch. The message uses the same
                // FailureGetPara text as reads.
                msg = MsgTip.FailureGetPara + ret.ToString();
                if (null != sendCommand)
                    sendCommand.Clear();
                return;
            }
            // Success is reported only after the last queued write is answered.
            if (null != sendCommand && sendCommand.Count == 0)
            {
                msg = MsgTip.SettingSuccess;
            }
        }
        
        // Set and Get
        private void RigidityGet_Click(object sender, RoutedEventArgs e)
        {
            // Rows 0–1: the auto-tune mode combo box and the rigidity box.
            for (int i = 0; i < 2; i++)
            {
                Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }

        private void RigiditySet_Click(object sender, RoutedEventArgs e)
        {
            // Marks the range, and paraCheck builds the write queue; the timer starts only if
            // every marked row passes.
            for (int i = 0; i < 2; i++)
                gainTab[i].writeFlag = true;

            if (paraCheck())
            {
                Timer.Start();
            }
        }

        private void FreqGet_Click(object sender, RoutedEventArgs e)
        {
            // Rows 2–17: adaptive filter, inhibition, Frep, Count and the four Freq/Width/Lever
            // groups.
            for (int i = 2; i < 18; i++)
            {
                Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }

        private void FreqSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 2; i < 18; i++)
                gainTab[i].writeFlag = true;

            if (paraCheck())
            {
                Timer.Start();
            }
        }

        private void LoadGet_Click(object sender, RoutedEventArgs e)
        {
            // Rows 18–19: Load and GravityLoad.
            for (int i = 18; i < 20; i++)
            {
                Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }

        private void LoadSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 18; i < 20; i++)
                gainTab[i].writeFlag = true;

            if (paraCheck())
            {
                Timer.Start();
            }
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Resets the count, the grid and the cycle index before a new monitoring run.
            count = 0;
            MonitorCount.Content = count;
            monitorTab.Clear();
            stageSysCount = 0;
            foreach (ParaTab item in monitorItem)
            {
                Modbus.cmdManage(getState, item.addr, item.valSize);
            }
            // Spreads one full cycle of monitor reads over about half a second; three commands
            // give about 0.167 s per tick. The new interval also paces later reads and writes.
            Timer.Interval = TimeSpan.FromSeconds(0.5 / getState.Count);
            Timer.Start();
        }

        private void FeedbackGet_Click(object sender, RoutedEventArgs e)
        {
            // Rows 20–25: the feedback and torque mode, filter and gain controls.
            for (int i = 20; i < 26; i++)
            {
                Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }

        private void FeedbackSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 20; i < 26; i++)
                gainTab[i].writeFlag = true;

            if (paraCheck())
            {
                Timer.Start();
            }
        }

        private void RunGet_Click(object sender, RoutedEventArgs e)
        {
            // Rows 26–30: RunMode, RunNumber, RunMaxSpeed, RunAcceler and RunSpace.
            for (int i = 26; i < 31; i++)
            {
                Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }

        private void RunSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 26; i < 31; i++)
                gainTab[i].writeFlag = true;

            if (paraCheck())
            {
                Timer.Start();
            }
        }

        private void RunStart_Click(object sender, RoutedEventArgs e)
        {
            // Queues 6 to register 5124 only while MainWindow.MotorState is false; otherwise it
            // shows MotorInRunning.
            if (!MainWindow.MotorState)
            {
                sendCommand.Add(new sendCmd() { addr = 5124, value = 6 });
                Timer.Start();
            }
            else
            {
                MessageBox.Show(MsgTip.MotorInRunning);
            }
            return;
        }

        private void RunStop_Click(object sender, RoutedEventArgs e)
        {
            // Stops monitoring and queues 0 to register 5124, whatever the motor state.
            getState.Clear();
            sendCommand.Add(new sendCmd() { addr = 5124, value = 0 });
            Timer.Start();
        }
    
        protected override void OnSourceInitialized(EventArgs e)
        { //去掉左上角的小图标
            IconHelper.RemoveIcon(this);
        }
    }
}
