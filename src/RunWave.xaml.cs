/*
 * Runs a four-channel waveform view. Timers pull samples from WaveData into the shared WaveHelper
 * history lists and the live chart series. Optional trigger logic watches each new batch and stops
 * sampling once enough data follows the trigger point. Stopping rebinds the chart to copy series
 * built from those lists. The constructor must bind series and compute TimeTick and FifoSize
 * before the settings that use them, and every start runs StartSample, getCh_Select,
 * WaveData.Config and WaveData.Control before the timer. The same lists feed cursor statistics, Y
 * scaling, CSV open, save and compare, and the FFT window.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Servo.WPF.Comnunication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Servo.WPF
{
    /// <summary>
    /// RunWave.xaml 的交互逻辑
    /// </summary>
    public partial class RunWave : UserControl
    {
        /// <summary>
        /// The application's main window, taken in the constructor. Its Closed event is where this
        /// control writes its settings back through Ini, and the cursor window is owned by it.
        /// </summary>
        private MainWindow win;
        /// <summary>
        /// Name of the declaring type, read once by reflection. It prefixes every Ini key and
        /// LanguageHelper text key used below, for example className + ".cmbPara", so saved
        /// settings and translations are looked up under this type's name.
        /// </summary>
        private string className = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        List<double> cmbLi = new List<double>();

        /// <summary>
        /// Sample source for the chart. Config and Control start or pause acquisition, SyncData
        /// hands back whatever samples are buffered, and ferpMinValue gives the lowest frequency
        /// value the four chosen channels allow.
        /// </summary>
        WaveData WaveData = new WaveData();

        /// <summary>
        /// Scratch lists for one timer tick: index 0 holds x values and 1 to 4 hold the four
        /// channels. OnRunWave clears and refills them from each batch, so all five always have the
        /// same length, and passes them to OnTrigger as the newest batch.
        /// </summary>
        List<List<double>> temp = new List<List<double>>() { new List<double>(), new List<double>(), new List<double>(), new List<double>(), new List<double>() };
        /// <summary>
        /// Holds references to the five WaveHelper history lists, not copies, so it sees every
        /// later append. The edge triggers read it by absolute index. It is built on the first
        /// untriggered tick after a start and released once a trigger run completes.
        /// </summary>
        List<List<double>> TempWave;
        /// <summary>
        /// Window buffer for the edge triggers, again with x at index 0 and channels 1 to 4. Each
        /// search pass refills it with GradCount consecutive history samples.
        /// </summary>
        List<List<double>> waveList = new List<List<double>>() { new List<double>(), new List<double>(), new List<double>(), new List<double>(), new List<double>() };
        /// <summary>
        /// Channel table loaded by SelectWaveChannel and sorted by NUM. getCh_Select looks up the
        /// row whose Name_Lang column matches a channel combo box text.
        /// </summary>
        DataTable dtSet;

        /// <summary>
        /// Counts consecutive ticks on which SyncData returned nothing. At the 15 ms tick interval,
        /// the 81st empty tick, roughly 1.2 seconds without data, ends sampling.
        /// </summary>
        int OnRunWaveCount = 0;

        private WaveCursorForm cursorform;
        private WaveFFT FFTForm;
        /// <summary>
        /// Start position in WaveHelper.listX of the next gradient window. RisingEdgeTrigger and
        /// FallingEdgeTrigger share it, and StartSample resets it to 0.
        /// </summary>
        private int startindex;
        /// <summary>
        /// edgeVal and edgeIndex hold the value and history index of the sample where the current
        /// rising or falling run began. They are kept between ticks, so an edge that spans two
        /// batches is still measured from its start.
        /// </summary>
        private double edgeVal;
        private double edgeIndex;
        /// <summary>
        /// Rise or fall measured from edgeVal to the sample being examined; it is compared against
        /// the pre-trigger and trigger levels.
        /// </summary>
        private double diff;
        /// <summary>
        /// True while a rising run is being followed. RisingEdgeTrigger clears it when a window's
        /// gradient is zero or negative, so the next positive window starts a new edge at its first
        /// sample. IsFallingEdge plays the same role for falling edges.
        /// </summary>
        private bool IsRisingEdge;
        private bool IsFallingEdge;

        #region RunWave
        /// <summary>
        /// Builds the control in a fixed order. Series and axes are bound and TimeTick and FifoSize
        /// computed first, because InitializeWaveSettings uses them to size the X axis; language
        /// texts and the channel table come after. The timers are static WaveHelper members, so
        /// each constructed instance adds its own handlers to them.
        /// </summary>
        public RunWave()
        {
            InitializeComponent();      //加载界面初始化

            CreateDataSetAndSeries();   //绑定图标系列
            InitializeWaveSettings();   //加载波形默认设置

            // Also loads dtSet through SelectWaveChannel. Every start and open path needs that
            // table before getCh_Select can find channel rows.
            OnSetLanguage();

            // The cursor window is later owned by this window, and its Closed event saves this
            // control's combo, color and visibility choices.
            win = Application.Current.MainWindow as MainWindow;
            win.Closed += win_Closed;

            // Sampling tick: OnRunWave runs every 15 ms from the moment a start button enables
            // this timer until a stop path disables it.
            WaveHelper.waveTimer.Interval = TimeSpan.FromMilliseconds(15);
            WaveHelper.waveTimer.Tick += OnRunWave;

            // Repeat tick for the Y-axis arrow images: while one is held down, LongClickTimer_Tick
            // shifts that axis every 20 ms.
            WaveHelper.LongClickTimer.Interval = TimeSpan.FromMilliseconds(20);
            WaveHelper.LongClickTimer.Tick += LongClickTimer_Tick;

            //界面Y坐标轴变化事件，用于更改坐标轴间隔
            WaveHelper.axisTimer.Interval = TimeSpan.FromMilliseconds(500);
            // Every 500 ms axisTimer_Changed rebuilds the Y scale lists from the current visible
            // ranges, and it rebuilds the X span list as well when sampling is stopped.
            WaveHelper.axisTimer.Tick += axisTimer_Changed;
        }

		/// <summary>
		/// Timer tick that moves samples from WaveData into the chart. Each batch is appended to
		/// the four live series and mirrored into the WaveHelper history lists, which are capped at
		/// maxFifoSize. The trigger logic then either searches the new batch or checks whether
		/// enough data has followed an earlier trigger. Any exception is logged, and the next tick
		/// tries again.
		/// </summary>
		void OnRunWave(object sender, EventArgs e)
		{
            try
            {
                //Read sample data
                Ch_Data[] chs = WaveData.SyncData();
                // An empty batch only counts toward the timeout. Nothing is appended and the
                // trigger logic is skipped for this tick.
                if (chs.Length == 0)  //缓存区无数据
                {
                    // Because of the pre-increment, the timeout fires on the 81st consecutive
                    // empty tick. The counter is then reset, so a later run starts counting from
                    // zero.
                    if (++OnRunWaveCount > 80)
                    {
                        // Continuous mode treats the timeout as missing data. Single mode treats
                        // it as the end of the shot and reports completion if any history was
                        // collected.
                        if (!WaveHelper.IsSingleSample)
                        {
                            StopSuccessionSample_Click(null, null);
                            MessageBox.Show(MsgTip.NoDataToWave);
                            OnRunWaveCount = 0;
                        }
                        else
                        {
                            StopSingleSample_Click(null, null);
                            if (WaveHelper.listX.Count == 0)
                            {
                                MessageBox.Show(MsgTip.NoDataToWave);
                            }
                            else
                            {
                                MessageBox.Show(MsgTip.SingleSampleComplete);
                            }
                            OnRunWaveCount = 0;
                        }
                    }
                    return;
                }
                // Any non-empty batch restarts the empty-tick count, so only an unbroken run of
                // empty ticks stops sampling.
                OnRunWaveCount = 0;
                // The same five list objects are reused on every tick, so anything holding temp
                // sees only this batch.
                for (int i = 0; i < temp.Count; i++)
                {
                    temp[i].Clear();
                }
                // A null entry is skipped as a whole sample. This keeps x and all four channel
                // lists the same length even when chs has gaps.
                for (int i = 0; i < chs.Length; i++)
                {
                    if (chs[i] != null)
                    {
                        temp[0].Add(chs[i].x);
                        temp[1].Add(chs[i].ch1);
                        temp[2].Add(chs[i].ch2);
                        temp[3].Add(chs[i].ch3);
                        temp[4].Add(chs[i].ch4);
                    }
                }
                // SuspendUpdates holds chart redraws until the block is disposed, so the four
                // appends and the history update show as one change.
                using (sciChart.SuspendUpdates())
                {
                    // All four series share the same x values. Their FifoCapacity, set from
                    // FifoSize or from the X span combo, drops the oldest points once a series is
                    // full.
                    WaveHelper.series1.Append(temp[0], temp[1]);
                    WaveHelper.series2.Append(temp[0], temp[2]);
                    WaveHelper.series3.Append(temp[0], temp[3]);
                    WaveHelper.series4.Append(temp[0], temp[4]);
                    // Trims the history lists so they never exceed maxFifoSize after this batch is
                    // added. Example: with maxFifoSize 1000, 950 stored samples and a batch of
                    // 100, count = 100 - (1000 - 950) = 50, so the 50 oldest samples go and the
                    // lists end at 1000. The same count is removed from all five lists to keep
                    // their indexes aligned.
                    if ((WaveHelper.listX.Count + temp[0].Count) > WaveHelper.maxFifoSize)
                    {
                        int count = temp[0].Count - (WaveHelper.maxFifoSize - WaveHelper.listX.Count);
                        WaveHelper.listX.RemoveRange(0, count);
                        WaveHelper.listY1.RemoveRange(0, count);
                        WaveHelper.listY2.RemoveRange(0, count);
                        WaveHelper.listY3.RemoveRange(0, count);
                        WaveHelper.listY4.RemoveRange(0, count);
                    }
                    WaveHelper.listX.AddRange(temp[0]);
                    WaveHelper.listY1.AddRange(temp[1]);
                    WaveHelper.listY2.AddRange(temp[2]);
                    WaveHelper.listY3.AddRange(temp[3]);
                    WaveHelper.listY4.AddRange(temp[4]);
                }

                // IsTriggeredCondSelect stays false until OnTrigger reports the configured
                // condition met. StartSample resets it for every run.
                if (!trSelect.IsTriggeredCondSelect)
                {
                    // Built once per trigger run from the live history lists themselves, so the
                    // edge triggers see later appends through it.
                    if (TempWave == null)
                    {
                        TempWave = new List<List<double>>();
                        TempWave.Add(WaveHelper.listX);
                        TempWave.Add(WaveHelper.listY1);
                        TempWave.Add(WaveHelper.listY2);
                        TempWave.Add(WaveHelper.listY3);
                        TempWave.Add(WaveHelper.listY4);
                    }
                    // Scans the new batch. It sets trSelect.currentTriggeredIndex and, once the
                    // condition is met, IsTriggeredCondSelect, which sends later ticks to the
                    // branch below.
                    OnTrigger(temp);                        //获取触发时间
                }
                else
                {
                    // After a trigger, sampling stops once more than 1000 samples follow the
                    // trigger index, or once the newest x reaches the trigger sample plus a third
                    // of the visible X span. Example: a trigger sample at x = 200 and a visible
                    // span of 300 stop the run when the newest x is 300 or more. The sample at
                    // currentTriggeredIndex - 1 is taken as the trigger point because the trigger
                    // search leaves the index one past the firing sample.
                    if (((WaveHelper.listX.Count - trSelect.currentTriggeredIndex) > 1000) || WaveHelper.listX[(int)trSelect.currentTriggeredIndex - 1] + Convert.ToDouble(axisX.VisibleRange.Diff) / 3 <= WaveHelper.listX[WaveHelper.listX.Count - 1])
                    {
                        // Marks the trigger point with slice2, stops continuous sampling, restores
                        // the single-shot button, and opens the save dialog so the triggered
                        // capture can be written to CSV.
                        slice2.Show();
                        slice2.X1 = WaveHelper.listX[(int)trSelect.currentTriggeredIndex - 1];
                        StopSuccessionSample_Click(null, null);//停止采样
                        StopSingleSample.Visibility = Visibility.Collapsed;
                        SingleSample.Visibility = Visibility.Visible;
                        btnSave_Click(null, null);

                        // Clear empties only this outer list of references; the history lists keep
                        // their data. Setting TempWave to null makes the next untriggered run
                        // rebuild it from the current lists.
                        TempWave.Clear();
                        TempWave = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The timer keeps running, and the next tick starts again
                // with a fresh batch.
                Ini.WriteLog("OnRunWave：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Refreshes the scale choices from what the chart currently shows. Each Y combo gets the
        /// fixed 1-2-5 sequence plus the four current Y spans rounded by Common.RoundToCmb, sorted
        /// with duplicates removed, and its text is set to its channel's span. When sampling is
        /// stopped, the X span combo is rebuilt too. Its change handler is detached first, so these
        /// updates do not rescale the X axis.
        /// </summary>
        void axisTimer_Changed(object sender, EventArgs e)
        {
            double visionRangeY1 = Common.RoundToCmb(Convert.ToDouble(axisY1.VisibleRange.Diff));
            double visionRangeY2 = Common.RoundToCmb(Convert.ToDouble(axisY2.VisibleRange.Diff));
            double visionRangeY3 = Common.RoundToCmb(Convert.ToDouble(axisY3.VisibleRange.Diff));
            double visionRangeY4 = Common.RoundToCmb(Convert.ToDouble(axisY4.VisibleRange.Diff));

            // Rebuilt from scratch on every tick, so spans added on earlier ticks do not pile up.
            // The fixed part runs from 0.01 to 1e10 in 1, 2, 5 steps.
            WaveHelper.cmbList = new List<double> { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000, 2000000, 5000000, 10000000, 20000000, 50000000, 100000000, 200000000, 500000000, 1000000000, 2000000000, 5000000000, 10000000000 };
            WaveHelper.cmbList.Add(visionRangeY1);
            WaveHelper.cmbList.Add(visionRangeY2);
            WaveHelper.cmbList.Add(visionRangeY3);
            WaveHelper.cmbList.Add(visionRangeY4);
            // Sorting before Distinct keeps the list ascending, because Distinct keeps the first
            // of each value in order. With an ascending list, the first item AutoAdjust_Click
            // accepts is the smallest one that fits.
            WaveHelper.cmbList.Sort();
            WaveHelper.cmbList = WaveHelper.cmbList.Distinct().ToList();

            // wiX follows the visible X span, which a zoom or pan may have changed since the last
            // tick.
            WaveHelper.wiX = Common.ToDouble(axisX.VisibleRange.Diff);
            // While sampling, the X span combo stays enabled and keeps its handler, so the span
            // can be changed live. The updates below run only once sampling has stopped.
            if (!WaveHelper.waveTimer.IsEnabled)
            {
                // Detached so that filling the list and setting Text below do not run
                // EachXCell_SelectionChanged. StartSample attaches it again.
                EachXCell.SelectionChanged -= EachXCell_SelectionChanged;
                EachXCell.IsEnabled = false;
                EachXCell_DropDownOpened(null, null);

                // The visible X span truncated to a whole number; for example, 2999.7 becomes
                // 2999.
                double timeTick = (int)Common.ToDouble(Convert.ToDouble(axisX.VisibleRange.Diff));  //X轴显示的点数
                if (timeTick < WaveHelper.TimeTick * 2)
                {
                    EachXCell.Text = (WaveHelper.TimeTick * 2).ToString();
                }
                // Adding the current span makes it selectable even when it is not one of the
                // computed steps.
                WaveHelper.cmbListX.Add(timeTick);
                WaveHelper.cmbListX.Sort();
                EachXCell.ItemsSource = WaveHelper.cmbListX;
                EachXCell.Text = timeTick.ToString();
            }

            // All four Y combos share one list instance, so they always offer the same choices.
            cmbCellY1.ItemsSource = WaveHelper.cmbList;
            cmbCellY2.ItemsSource = WaveHelper.cmbList;
            cmbCellY3.ItemsSource = WaveHelper.cmbList;
            cmbCellY4.ItemsSource = WaveHelper.cmbList;

            // Shows each channel's current span, which may be one of the added, rounded values
            // rather than a fixed step.
            cmbCellY1.Text = visionRangeY1.ToString();
            cmbCellY2.Text = visionRangeY2.ToString();
            cmbCellY3.Text = visionRangeY3.ToString();
            cmbCellY4.Text = visionRangeY4.ToString();
        }

        #endregion RunWave Constructor

        #region OnSetLanguage

        /// <summary>
        /// Loads every user-facing message text for this control into MsgTip and translates the
        /// controls under GridRunWave. It then reloads the channel table, from the path stored by
        /// the last SelectWaveChannel call when that file still exists, otherwise from the default
        /// Channel.mdb under the startup folder. Because dtSet is replaced, the channel combos are
        /// refilled on every call.
        /// </summary>
        public void OnSetLanguage()
        {
            //---------- MsgTip ----------
            MsgTip.WaveCannotCompare = LanguageHelper.GetText(className + ".WaveCannotCompare");
            MsgTip.NoDataToWave = LanguageHelper.GetText(className + ".NoDataToWave");
            MsgTip.SingleSampleComplete = LanguageHelper.GetText(className + ".SingleSampleComplete");
            MsgTip.FreqRange = LanguageHelper.GetText(className + ".FreqRange");
            MsgTip.ContainCompareWave = LanguageHelper.GetText(className + ".ContainCompareWave");
            MsgTip.NonDisconnect = LanguageHelper.GetText(className + ".NonDisconnect");
            MsgTip.NoPoints = LanguageHelper.GetText(className + ".NoPoints");
            MsgTip.SaveSuccess = LanguageHelper.GetText(className + ".SaveSuccess");
            MsgTip.PortError = LanguageHelper.GetText(className + ".PortError");
            MsgTip.ParaNotSame = LanguageHelper.GetText(className + ".ParaNotSame");
            MsgTip.MoreThan4Series = LanguageHelper.GetText(className + ".MoreThan4Series");
            MsgTip.Channel = LanguageHelper.GetText(className + ".Channel");
            MsgTip.WillEnter = LanguageHelper.GetText(className + ".WillEnter");
            MsgTip.Status = LanguageHelper.GetText(className + ".Status");
            MsgTip.Enter = LanguageHelper.GetText(className + ".Enter");
            MsgTip.WaveWillEnterTrigger = LanguageHelper.GetText(className + ".WaveWillEnterTrigger");
            MsgTip.WaveEnterTrigger = LanguageHelper.GetText(className + ".WaveEnterTrigger");
            // These two texts come from the WaveFFT keys rather than from this control's prefix.
            MsgTip.Frequent = LanguageHelper.GetText("WaveFFT.Frequent");
            MsgTip.Amptitude = LanguageHelper.GetText("WaveFFT.Amptitude");

            LanguageHelper.SetLanguage(GridRunWave.Children, className);

            // SelectWaveChannel writes this key after a successful load, so it names the last
            // channel file used.
            string filePath = Ini.Read(className + ".cmbPara");
            if (File.Exists(filePath))
            {
                SelectWaveChannel(filePath);
            }
            else
            {
                SelectWaveChannel(MainWindow.StartupPath + @"\Config\Channel.mdb");
            }
        }

        #endregion OnSetLanguage

        #region win_Closed

        /// <summary>
        /// On main window close, writes the frequency, the X span index, colors, hidden flags,
        /// channel choices and Y spans under className-prefixed keys, then empties the shared
        /// history lists. InitializeWaveSettings, cmbCellY_SelectionChanged and SelectWaveChannel
        /// read these keys back on the next start.
        /// </summary>
        void win_Closed(object sender, EventArgs e)
        {
            try
            {
                Ini.Write(className + "." + tbFreq.Name, tbFreq.Text);
                Ini.Write(className + "." + EachXCell.Name, EachXCell.SelectedIndex.ToString());

                // Color choices are stored as combo indexes, and InitializeWaveSettings restores
                // them through SelectedIndex.
                Ini.Write(className + "." + cmbColor1.Name, cmbColor1.SelectedIndex.ToString());
                Ini.Write(className + "." + cmbColor2.Name, cmbColor2.SelectedIndex.ToString());
                Ini.Write(className + "." + cmbColor3.Name, cmbColor3.SelectedIndex.ToString());
                Ini.Write(className + "." + cmbColor4.Name, cmbColor4.SelectedIndex.ToString());

                Ini.Write(className + "." + Hide1.Name, Hide1.IsChecked == true ? "0" : "1"); //此逻辑，是程序第一次执行，区分触发通道是否选中
                // Hide flags are stored inverted: checked is written as "0" and unchecked as "1".
                // InitializeWaveSettings treats only "0" as checked, so an empty or missing value
                // leaves the channel shown.
                Ini.Write(className + "." + Hide2.Name, Hide2.IsChecked == true ? "0" : "1");
                Ini.Write(className + "." + Hide3.Name, Hide3.IsChecked == true ? "0" : "1");
                Ini.Write(className + "." + Hide4.Name, Hide4.IsChecked == true ? "0" : "1");

                // Channel choices are stored as indexes into the current channel table order. If a
                // table with another order is loaded, they point at different channels.
                Ini.Write(className + "." + cmbPara1.Name, cmbPara1.SelectedIndex.ToString());
                Ini.Write(className + "." + cmbPara2.Name, cmbPara2.SelectedIndex.ToString());
                Ini.Write(className + "." + cmbPara3.Name, cmbPara3.SelectedIndex.ToString());
                Ini.Write(className + "." + cmbPara4.Name, cmbPara4.SelectedIndex.ToString());

                // Y spans are stored as text. cmbCellY_SelectionChanged reads them back when
                // called with a null event and uses "10" when the value is empty.
                Ini.Write(className + "." + cmbCellY1.Name, cmbCellY1.Text);
                Ini.Write(className + "." + cmbCellY2.Name, cmbCellY2.Text);
                Ini.Write(className + "." + cmbCellY3.Name, cmbCellY3.Text);
                Ini.Write(className + "." + cmbCellY4.Name, cmbCellY4.Text);


                // Clears the shared lists so this session's samples are not left behind in
                // WaveHelper.
                WaveHelper.listX.Clear();
                WaveHelper.listY1.Clear();
                WaveHelper.listY2.Clear();
                WaveHelper.listY3.Clear();
                WaveHelper.listY4.Clear();
            }
            catch (Exception ex)
            {
                Ini.WriteLog("win_Closed: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion win_Closed

        #region InitializeWaveSettings

        /// <summary>
        /// Restores saved UI state after CreateDataSetAndSeries has computed TimeTick and FifoSize.
        /// Colors and channel indexes come back as combo indexes, hidden flags as "0" for checked,
        /// and the save folder as WaveHelper.DirPath. The X axis is fixed to 0 .. TimeTick *
        /// FifoSize. A failure is logged, and the remaining settings keep their defaults.
        /// </summary>
        private void InitializeWaveSettings()
        {
            try
            {
                StartSuccessionSample.Visibility = Visibility.Visible;
                StopSuccessionSample.Visibility = Visibility.Collapsed;

                // Common.ToInt converts the stored text; what a missing key yields is decided
                // there.
                cmbColor1.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbColor1.Name));
                cmbColor2.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbColor2.Name));
                cmbColor3.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbColor3.Name));
                cmbColor4.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbColor4.Name));

                // Set before the channel table is loaded. SelectWaveChannel keeps these indexes
                // when it refills the item lists.
                cmbPara1.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara1.Name));
                cmbPara2.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara2.Name));
                cmbPara3.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara3.Name));
                cmbPara4.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara4.Name));

                WaveHelper.DirPath = Ini.Read(className + ".tbDirPath");

                // All four cursor annotations start hidden. The cursor, FFT and trigger paths show
                // them as needed.
                slice1.Hide();
                slice2.Hide();
                slice3.Hide();
                slice4.Hide();

                // Only the exact text "0" checks a box. Anything else, including a missing key,
                // leaves the channel visible.
                Hide1.IsChecked = Ini.Read(className + "." + Hide1.Name) == "0" ? true : false;
                Hide2.IsChecked = Ini.Read(className + "." + Hide2.Name) == "0" ? true : false;
                Hide3.IsChecked = Ini.Read(className + "." + Hide3.Name) == "0" ? true : false;
                Hide4.IsChecked = Ini.Read(className + "." + Hide4.Name) == "0" ? true : false;

                // Manual X range of one full FIFO. Example: TimeTick 1 and FifoSize 3000 give 0 to
                // 3000. StartSample later switches the axis to automatic ranging.
                axisX.AutoRange = AutoRange.Never;
                axisX.VisibleRange.SetMinMax(0, WaveHelper.TimeTick * WaveHelper.FifoSize);
                #region 默认波形区间可选项
                WaveHelper.wiX = Convert.ToDouble(axisX.VisibleRange.Diff);

                // Initial Y scale choices. axisTimer_Changed replaces this list with a longer one
                // that also includes the current spans.
                WaveHelper.cmbList = new List<double> { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000, 2000000, 5000000, 10000000, 20000000, 50000000, 100000000, 200000000 };
                #endregion
            }
            catch (Exception ex)
            {
                Ini.WriteLog("InitializeWaveSettings: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion InitializeWaveSettings

        #region CreateDataSetAndSeries   Create a DataSet and bind it to the series

        /// <summary>
        /// Wires the chart to the shared WaveHelper objects. The four line series get the live data
        /// series, and the slices, axes and slice modifier are published into WaveHelper for other
        /// code. It then restores each Y span, builds the default X span list, and derives TimeTick
        /// and FifoSize from tbFreq and wiX, giving each live series that FIFO capacity. An
        /// exception stops the remaining steps and is only logged.
        /// </summary>
        private void CreateDataSetAndSeries()
        {
            try
            {
                RenderableSeries1.StrokeThickness = 1;
                RenderableSeries2.StrokeThickness = 1;
                RenderableSeries3.StrokeThickness = 1;
                RenderableSeries4.StrokeThickness = 1;

                // Y ranges never follow the data on their own. Only the span combos, the automatic
                // adjust buttons and the arrow images move them.
                axisY1.AutoRange = AutoRange.Never;
                axisY2.AutoRange = AutoRange.Never;
                axisY3.AutoRange = AutoRange.Never;
                axisY4.AutoRange = AutoRange.Never;

                RenderableSeries1.DataSeries = WaveHelper.series1;
                RenderableSeries2.DataSeries = WaveHelper.series2;
                RenderableSeries3.DataSeries = WaveHelper.series3;
                RenderableSeries4.DataSeries = WaveHelper.series4;
                // Stored in WaveHelper so that code outside this control can reach the cursors and
                // axes.
                WaveHelper.slice1 = slice1;
                WaveHelper.slice2 = slice2;
                WaveHelper.slice3 = slice3;
                WaveHelper.slice4 = slice4;

                WaveHelper.axisY1 = axisY1;
                WaveHelper.axisY2 = axisY2;
                WaveHelper.axisY3 = axisY3;
                WaveHelper.axisY4 = axisY4;
                WaveHelper.axisX = axisX;
                WaveHelper.verticalSliceModifier = this.SliceModifier;

                // A null event tells cmbCellY_SelectionChanged this is the initial load, so it
                // reads the saved span and builds each combo's item list first.
                cmbCellY_SelectionChanged(cmbCellY1, null);
                cmbCellY_SelectionChanged(cmbCellY2, null);
                cmbCellY_SelectionChanged(cmbCellY3, null);
                cmbCellY_SelectionChanged(cmbCellY4, null);

                //默认波形间隔：
                EachXCell_SelectionChanged(EachXCell, null);

                // Selects the middle entry of the default X span list built just above; with 7
                // items, that is index 3.
                EachXCell.SelectedIndex = EachXCell.Items.Count / 2;
                // TimeTick is the tbFreq value times 0.125, so "8" gives 8 * 125 / 1000 = 1.0.
                // Non-numeric text throws here, and the catch then skips the FIFO setup that
                // follows.
                WaveHelper.TimeTick = Convert.ToDouble(tbFreq.Text) * 125 / 1000.0;
                // Number of samples that fit in the X span, rounded down. Example: wiX 3000 gives
                // 3000 with TimeTick 1 and 24000 with TimeTick 0.125.
                WaveHelper.FifoSize = (int)(Math.Floor((WaveHelper.wiX) / WaveHelper.TimeTick));
                WaveHelper.series1.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series2.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series3.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series4.FifoCapacity = WaveHelper.FifoSize;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("CreateDataSetAndSeries: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion CreateDataSetAndSeries

        #region getCh_Select
        /// <summary>
        /// Builds the channel descriptor sent to WaveData.Config from the first dtSet row whose
        /// Name_Lang column equals the combo text. If the row is missing or a column fails to
        /// parse, the error is logged and the descriptor is returned with whatever fields were
        /// filled before the failure. Either way, the matching axis title is set to the channel
        /// name followed by its unit.
        /// </summary>
        private CH_Select getCh_Select(DataTable dtSet, ComboBox cmbPara, bool waveIsHide)
        {
            CH_Select ch_Select = new CH_Select();
            try
            {
                ch_Select.name = cmbPara.Text;
                // Single quotes are doubled because DataTable.Select uses quoted string literals;
                // a name like a'b becomes 'a''b'. If nothing matches, the [0] index throws, which
                // the catch logs.
                DataRow dr = dtSet.Select(Common.Name_Lang + "='" + cmbPara.Text.Replace("'", "''") + "'")[0];
                ch_Select.sign = dr["sign"].ToString();
                ch_Select.coefficient = Convert.ToDouble(dr["coefficient"].ToString());
                ch_Select.scale = Convert.ToInt32(dr["scale"].ToString());
                // The first two characters of the num column are skipped, and the rest must parse
                // as an integer.
                ch_Select.number = Convert.ToInt32(dr["num"].ToString().Substring(2));
                ch_Select.min = Convert.ToInt64(dr["min"].ToString());
                ch_Select.max = Convert.ToInt64(dr["max"].ToString());
                ch_Select.size = Convert.ToInt32(dr["width"].ToString());
                ch_Select.unit = dr["unit"].ToString();
                // Callers pass true when the matching Hide box is not checked, so this flag is
                // true for the channels on display.
                ch_Select.user = waveIsHide;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("getCh_Select：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
            // Runs after the catch, so the title is updated even after a failed lookup. In that
            // case the unit part holds whatever a new CH_Select starts with.
            if (cmbPara == this.cmbPara1)
            {
                axisY1.AxisTitle = cmbPara1.Text + "   (" + ch_Select.unit + ")";
            }
            if (cmbPara == this.cmbPara2)
            {
                axisY2.AxisTitle = cmbPara2.Text + "   (" + ch_Select.unit + ")";
            }
            if (cmbPara == this.cmbPara3)
            {
                axisY3.AxisTitle = cmbPara3.Text + "   (" + ch_Select.unit + ")";
            }
            if (cmbPara == this.cmbPara4)
            {
                axisY4.AxisTitle = cmbPara4.Text + "   (" + ch_Select.unit + ")";
            }
            return ch_Select;
        }
        #endregion

        #region InitializeSeriesPoints    Initialize the series path x

        /// <summary>
        /// Resets the X span and FIFO size from the span combo and tbFreq. It then seeds each live
        /// series with zero-valued points on negative x up to 0, so the chart shows a flat line of
        /// the full span before real samples arrive. Example: wiX 3000 and TimeTick 1 give 3000
        /// points at x = -3000, -2999, ... -1.
        /// </summary>
        public void InitializeSeriesPoints()
        {
            try
            {
                // An empty span box falls back to 3000, which is also written back to the box.
                EachXCell.Text = EachXCell.Text == "" ? "3000" : EachXCell.Text;
                WaveHelper.wiX = Convert.ToDouble(EachXCell.Text);
                WaveHelper.TimeTick = Convert.ToDouble(tbFreq.Text) * 125 / 1000.0;
                // When the visible X span is shorter than two sample steps, wiX is raised to two
                // steps, which makes FifoSize below equal 2.
                if (Convert.ToDouble(axisX.VisibleRange.Diff) < WaveHelper.TimeTick * 2)
                {
                    WaveHelper.wiX = WaveHelper.TimeTick * 2;
                }
                WaveHelper.FifoSize = (int)(Math.Floor((WaveHelper.wiX) / WaveHelper.TimeTick));
                WaveHelper.series1.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series2.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series3.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series4.FifoCapacity = WaveHelper.FifoSize;

                List<double> doubles = new List<double>();
                List<double> doubles2 = new List<double>();
                // Steps from -wiX toward 0 by TimeTick and stops before reaching 0.
                for (double d = 0 - WaveHelper.wiX; d < 0;)
                {
                    doubles.Add(d);
                    doubles2.Add(0);
                    d += WaveHelper.TimeTick;
                }
                // If the span yields fewer than three points, two more zero points are added at
                // the current axis minimum and maximum, so the seeded line still crosses the view.
                if (doubles.Count < 3)
                {
                    doubles.Add(Convert.ToDouble(axisX.VisibleRange.Min));
                    doubles2.Add(0);
                    doubles.Add(Convert.ToDouble(axisX.VisibleRange.Max));
                    doubles2.Add(0);
                }
                // All four series share the same x list and zero list.
                WaveHelper.series1.Append(doubles, doubles2);
                WaveHelper.series2.Append(doubles, doubles2);
                WaveHelper.series3.Append(doubles, doubles2);
                WaveHelper.series4.Append(doubles, doubles2);
            }
            catch (Exception ex)
            {
                Ini.WriteLog("InitializeSeriesPoints: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion InitializeSeriesPoints

        #region StartSample  Initialize plot collection and start sampling

        /// <summary>
        /// Clears every trace of the previous run before a start: trigger state, comparison
        /// overlays, history lists, copy series and live series. It rebinds the four line series to
        /// the live data series, which StopSample and btnOpen_Click point elsewhere, and seeds the
        /// baseline through InitializeSeriesPoints. Both start buttons call it before the channel
        /// setup and the device commands.
        /// </summary>
        private void StartSample()
        {
            // The X axis follows new data while sampling; StopSample sets it back to manual.
            axisX.AutoRange = AutoRange.Always;
            
            // wiX becomes the span one FIFO covers; for example, FifoSize 3000 times TimeTick 0.5
            // gives 1500.
            WaveHelper.wiX = WaveHelper.FifoSize * WaveHelper.TimeTick;

            // Resetting these flags sends OnRunWave back into the trigger search for the new run.
            trSelect.tooltiped = false;
            trSelect.IsTriggeredCondSelect = false;
            startindex = 0;
            // The trigger search takes the history lists afresh: this start replaces them.
            TempWave = null;
            trSelect.triggerA.Triggered = false;
            trSelect.triggerB.Triggered = false;
            trSelect.triggerA.triggeredIndex = 0;
            trSelect.triggerB.triggeredIndex = 0;
            lblTrTip.Content = "";
            slice1.Hide();
            slice2.Hide();
            // Pairs with the detach in axisTimer_Changed, so span changes act on the axis again
            // while sampling.
            EachXCell.SelectionChanged += EachXCell_SelectionChanged;

            // Runs the clearing on the control's dispatcher and waits for it, so the start buttons
            // configure the device only once the chart is empty.
            Dispatcher.Invoke(new Action(() =>
            {
                // Walks from the last series down. Indexes above 4 are comparison overlays and are
                // removed; the first four keep their line series but lose their data. Example:
                // with 8 series, passes 8 to 5 remove overlays and passes 4 to 1 clear data.
                for (int i = sciChart.RenderableSeries.Count; i > 0; i--)
                {
                    if (i > 4) 
                    {
                        sciChart.RenderableSeries.RemoveAt(sciChart.RenderableSeries.Count - 1);
                    }
                    else  
                    {    
                        sciChart.RenderableSeries[i - 1].DataSeries.Clear();                    
                    }
                }
                // With the overlays already gone, this clears the comparison data and reloads the
                // history lists from the copy series. Those lists are cleared right after.
                waveCompareCancel_Click(null, null);

                WaveHelper.listX.Clear();
                WaveHelper.listY1.Clear();
                WaveHelper.listY2.Clear();
                WaveHelper.listY3.Clear();
                WaveHelper.listY4.Clear();
                WaveHelper.series1Copy.Clear();
                WaveHelper.series2Copy.Clear();
                WaveHelper.series3Copy.Clear();
                WaveHelper.series4Copy.Clear();
                WaveHelper.series1.Clear();
                WaveHelper.series2.Clear();
                WaveHelper.series3.Clear();
                WaveHelper.series4.Clear();
                // Rebinding is needed because after a stop or a file open the line series show the
                // copy series.
                RenderableSeries1.DataSeries = WaveHelper.series1;
                RenderableSeries2.DataSeries = WaveHelper.series2;
                RenderableSeries3.DataSeries = WaveHelper.series3;
                RenderableSeries4.DataSeries = WaveHelper.series4;
                InitializeSeriesPoints();   //初始化采数据

            }));
        }

        #endregion StartSample

        #region StartSuccessionSample_Click  Start succesion sampling, and timed reading   kurseplott
        /// <summary>
        /// Starts continuous sampling. It needs a device connection, clears the chart through
        /// StartSample, reads the four channel descriptors, and checks tbFreq against the lowest
        /// value ferpMinValue allows for them. Only then is WaveData configured and switched to
        /// continuous mode, and the 15 ms timer enabled. Because StartSample runs first, a rejected
        /// frequency still leaves the chart cleared.
        /// </summary>
        private void StartSuccessionSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MainWindow.DeviceConnextState)
                {
                    MessageBox.Show(MsgTip.NonDisconnect);
                    return;
                }
                StartSample();

                // Each descriptor's user flag is true when its Hide box is unchecked.
                CH_Select ch_Select1 = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == true ? false : true);
                CH_Select ch_Select2 = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == true ? false : true);
                CH_Select ch_Select3 = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == true ? false : true);
                CH_Select ch_Select4 = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == true ? false : true);

                byte frequent = 0;
                // Text that is not a whole number from 0 to 255 fails TryParse, which leaves
                // frequent at 0 and result false.
                bool result = byte.TryParse(tbFreq.Text.Trim(), out frequent);
                byte min = WaveData.ferpMinValue(ch_Select1, ch_Select2, ch_Select3, ch_Select4);
                // Example: if ferpMinValue returns 4 and the box holds "2", the box is set to "4",
                // TimeTick to 4 * 125 / 1000 = 0.5, and a message shows the allowed range 4 ~ 255.
                // Sampling does not start, and the user must press start again.
                if (frequent < min || frequent > 255 || result==false)
                {
                    this.tbFreq.Text = min.ToString();
                    WaveHelper.TimeTick = min * 125 / 1000.0;
                    MessageBox.Show(MsgTip.FreqRange + min + " ~ " + 255 + " ;");
                    return;
                }

                // IsSingleSample decides how OnRunWave reports its empty-data timeout, and
                // OnRunWaveCount starts fresh.
                WaveHelper.IsSingleSample = false;
                OnRunWaveCount = 0;
                waveUIElemEnable(1);
                StartSuccessionSample.Visibility = Visibility.Collapsed;
                StopSuccessionSample.Visibility = Visibility.Visible;

                // tbFreq passed the checks above, so this parse sees a value from min to 255.
                WaveData.Config(int.Parse(tbFreq.Text), ch_Select1, ch_Select2, ch_Select3, ch_Select4);
                WaveData.Control(1);//0：暂停；1：连续；2：单次；3：通道1触发启动；4：通道2触发启动；5：外触发启动
                // From here OnRunWave runs every 15 ms until a stop path disables the timer.
                WaveHelper.waveTimer.IsEnabled = true;
                
            }
            catch (Exception ex)
            {
                Ini.WriteLog("StartSuccessionSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion StartSuccessionSample_Click

        #region SingleSample_Click  Single-shot sampling

        /// <summary>
        /// Starts a single-shot capture with the same clearing and channel setup as continuous
        /// sampling, but without the frequency range check. IsSingleSample makes OnRunWave treat
        /// the empty-data timeout as the end of the shot and report completion when history was
        /// collected.
        /// </summary>
        private void SingleSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MainWindow.DeviceConnextState)
                {
                    MessageBox.Show(MsgTip.NonDisconnect);
                    return;
                }
                StartSample();

                CH_Select ch_Select1 = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == true ? false : true);
                CH_Select ch_Select2 = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == true ? false : true);
                CH_Select ch_Select3 = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == true ? false : true);
                CH_Select ch_Select4 = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == true ? false : true);

                WaveHelper.IsSingleSample = true;
                OnRunWaveCount = 0;
                // State 2 disables the continuous start button, so the two modes cannot run
                // together.
                waveUIElemEnable(2);
                SingleSample.Visibility = Visibility.Collapsed;
                StopSingleSample.Visibility = Visibility.Visible;

                WaveData.Config(int.Parse(tbFreq.Text), ch_Select1, ch_Select2, ch_Select3, ch_Select4);
                WaveData.Control(2);//0：暂停；1：连续；2：单次；3：通道1触发启动；4：通道2触发启动；5：外触发启动
                WaveHelper.waveTimer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("SingleSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion SingleSample_Click

        #region StopSuccessionSample_Click  End sampling  连续采样停止按钮
        /// <summary>
        /// Stops continuous sampling. The timer is disabled before the device is paused, StopSample
        /// freezes the display onto the copy series, and the toolbar is re-enabled. OnRunWave calls
        /// this with null arguments after the empty-data timeout and after a trigger capture
        /// completes.
        /// </summary>
        private void StopSuccessionSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WaveHelper.waveTimer.IsEnabled = false;             //关闭计时器 
                WaveData.Control(0);//0：暂停；1：连续；2：单次；3：通道1触发启动；4：通道2触发启动；5：外触发启动
                StopSample();
                waveUIElemEnable(3);
                StopSuccessionSample.Visibility = Visibility.Collapsed;
                StartSuccessionSample.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("StopSuccessionSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion StopSuccessionSample_Click

        #region StopSingleSample_Click  End sampling  单次采样停止按钮
        /// <summary>
        /// Same stop sequence for single-shot mode, ending in UI state 4. OnRunWave calls it when a
        /// single shot runs out of data.
        /// </summary>
        private void StopSingleSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WaveHelper.waveTimer.IsEnabled = false;             //关闭单次采样计时器 
                WaveData.Control(0);//0：暂停；1：连续；2：单次；3：通道1触发启动；4：通道2触发启动；5：外触发启动
                StopSample();
                waveUIElemEnable(4);
                StopSingleSample.Visibility = Visibility.Collapsed;
                SingleSample.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("StopSingleSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion StopSingleSample_Click

        #region StopSample  Shut down the Sampling and re-draw the display plot collection

        /// <summary>
        /// Freezes the display after sampling. The X axis becomes manual, the history lists are
        /// appended to the copy series, and the four line series are rebound to them. The history
        /// lists can hold up to maxFifoSize samples while each live series keeps only its FIFO
        /// capacity, so the copy can show more than the live view did. Cursors, FFT and saving then
        /// work on this frozen data.
        /// </summary>
        private void StopSample()
        {
            axisX.AutoRange = AutoRange.Never;
            WaveHelper.waveTimer.IsEnabled = false;             //关闭采样计时器 

            // Appending is skipped when there is no history, which leaves the copy series empty.
            if (WaveHelper.listX.Count > 0)
            {
                WaveHelper.series1Copy.Append(WaveHelper.listX, WaveHelper.listY1);
                WaveHelper.series2Copy.Append(WaveHelper.listX, WaveHelper.listY2);
                WaveHelper.series3Copy.Append(WaveHelper.listX, WaveHelper.listY3);
                WaveHelper.series4Copy.Append(WaveHelper.listX, WaveHelper.listY4);
            }

            RenderableSeries1.DataSeries = WaveHelper.series1Copy;
            RenderableSeries2.DataSeries = WaveHelper.series2Copy;
            RenderableSeries3.DataSeries = WaveHelper.series3Copy;
            RenderableSeries4.DataSeries = WaveHelper.series4Copy;

            // After a triggered run, wiX takes the span the axis shows at the moment of stopping.
            if ((WaveHelper.listX.Count > 0) && trSelect.IsTriggeredCondSelect)
            {
                WaveHelper.wiX = Convert.ToDouble(axisX.VisibleRange.Diff);
            }
        }

        #endregion StopSample

        #region waveUIElemEnable
        /// <summary>
        /// 波形界面按钮状态控制
        /// </summary>
        /// <param name="state">1：开始连续采样 2：开始单次采样 3：停止连续采样 4：停止单次采样</param>
        public void waveUIElemEnable(int state)
        {
            // States 1 and 2 lock the controls that must not change during sampling and disable
            // the other mode's start button. States 3 and 4 unlock everything and disable only the
            // X span combo. Any other value changes nothing.
            if (state == 1 || state == 2)
            {
                if (state == 1)
                {
                    SingleSample.IsEnabled = false;
                }
                if (state == 2)
                {
                    StartSuccessionSample.IsEnabled = false;
                }
                btnOpen.IsEnabled = false;
                btnSave.IsEnabled = false;
                waveCompare.IsEnabled = false;
                waveCompareCancel.IsEnabled = false;
                waveCursor.IsEnabled = false;
                waveFFT.IsEnabled = false;
                SelectChanel.IsEnabled = false;
                TriggerSet.IsEnabled = false;
                cmbPara1.IsEnabled = false;
                cmbPara2.IsEnabled = false;
                cmbPara3.IsEnabled = false;
                cmbPara4.IsEnabled = false;
                tbFreq.IsEnabled = false;
                btnTriggerCondition.IsEnabled = false;
                // The X span combo is the one setting left enabled while sampling, so the span can
                // be changed live.
                EachXCell.IsEnabled = true;
                // Each disabled toolbar button gets a light grey fill, ARGB 238, 238, 238, 238, on
                // the Border it holds as content.
                foreach (UIElement uiElem in toolbar.Items)
                {
                    if (uiElem is Button && !(uiElem as Button).IsEnabled)
                    {
                        ((uiElem as Button).Content as Border).Background = new SolidColorBrush(Color.FromArgb(238, 238, 238, 238));
                    }
                }
                cmbPara1.IsEnabled = false;
                cmbPara2.IsEnabled = false;
                cmbPara3.IsEnabled = false;
                cmbPara4.IsEnabled = false;
            }
            else if (state == 3 || state == 4)
            {
                btnOpen.IsEnabled = true;
                btnSave.IsEnabled = true;
                waveCompare.IsEnabled = true;
                waveCompareCancel.IsEnabled = true;
                waveCursor.IsEnabled = true;
                waveFFT.IsEnabled = true;
                SelectChanel.IsEnabled = true;
                TriggerSet.IsEnabled = true;
                cmbPara1.IsEnabled = true;
                cmbPara2.IsEnabled = true;
                cmbPara3.IsEnabled = true;
                cmbPara4.IsEnabled = true;
                SingleSample.IsEnabled = true;
                StartSuccessionSample.IsEnabled = true;
                tbFreq.IsEnabled = true;
                btnTriggerCondition.IsEnabled = true;
                EachXCell.IsEnabled = false;
                // Enabled buttons get their transparent fill back, undoing the grey set when
                // sampling started.
                foreach (UIElement uiElem in toolbar.Items)
                {
                    if (uiElem is Button && (uiElem as Button).IsEnabled == true)
                    {
                        ((uiElem as Button).Content as Border).Background = Brushes.Transparent;
                    }
                }
                cmbPara1.IsEnabled = true;
                cmbPara2.IsEnabled = true;
                cmbPara3.IsEnabled = true;
                cmbPara4.IsEnabled = true;
            }
        }
        #endregion

        #region btnOpen_Click

        /// <summary>
        /// Loads a saved CSV capture as the current data. The four channel descriptors are read
        /// first, which also refreshes the axis titles with units. After a file is chosen,
        /// comparison overlays are dropped, the history lists and copy series are emptied and bound
        /// to the chart, and Excel.OpenWaveCSV reads the file. The copy series are then filled from
        /// the history lists. A cancelled dialog leaves everything as it was.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                CH_Select ch_Select1 = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == true ? false : true);
                CH_Select ch_Select2 = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == true ? false : true);
                CH_Select ch_Select3 = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == true ? false : true);
                CH_Select ch_Select4 = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == true ? false : true);

                string filepath = "";
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = "*.csv|*.csv";
                dlg.InitialDirectory = MainWindow.StartupPath + "\\WaveDatas\\";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filepath = dlg.FileName;
                }

                // A cancelled dialog leaves filepath empty, and File.Exists returns false for it.
                if (File.Exists(filepath))
                {
                    waveCompareCancel_Click(null, null);
                    WaveHelper.listX.Clear();
                    WaveHelper.listY1.Clear();
                    WaveHelper.listY2.Clear();
                    WaveHelper.listY3.Clear();
                    WaveHelper.listY4.Clear();

                    WaveHelper.series1Copy.Clear();
                    WaveHelper.series2Copy.Clear();
                    WaveHelper.series3Copy.Clear();
                    WaveHelper.series4Copy.Clear();

                    RenderableSeries1.DataSeries = WaveHelper.series1Copy;
                    RenderableSeries2.DataSeries = WaveHelper.series2Copy;
                    RenderableSeries3.DataSeries = WaveHelper.series3Copy;
                    RenderableSeries4.DataSeries = WaveHelper.series4Copy;

                    // The appends below read whatever this call left in the WaveHelper history
                    // lists.
                    Excel.OpenWaveCSV(sciChart, filepath);

                    WaveHelper.series1Copy.Append(WaveHelper.listX, WaveHelper.listY1);
                    WaveHelper.series2Copy.Append(WaveHelper.listX, WaveHelper.listY2);
                    WaveHelper.series3Copy.Append(WaveHelper.listX, WaveHelper.listY3);
                    WaveHelper.series4Copy.Append(WaveHelper.listX, WaveHelper.listY4);
                    // When the file's last x lies strictly inside the visible range, the right
                    // edge is pulled in to it. Example: a visible range of 0 to 3000 and a last x
                    // of 1200 give 0 to 1200 and wiX 1200. With no points loaded, the index lookup
                    // throws and the catch logs it.
                    if ((WaveHelper.listX[WaveHelper.listX.Count - 1] < Convert.ToDouble(axisX.VisibleRange.Max)) && (WaveHelper.listX[WaveHelper.listX.Count - 1] > Convert.ToDouble(axisX.VisibleRange.Min)))
                    {
                        axisX.VisibleRange.SetMinMax(Convert.ToDouble(axisX.VisibleRange.Min), WaveHelper.listX[WaveHelper.listX.Count - 1]);
                        WaveHelper.wiX = Convert.ToDouble(axisX.VisibleRange.Diff); ;
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("btnOpen_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion btnOpen_Click

        #region btnSave_Click  Save the data to the database

        /// <summary>
        /// Writes the chart's data to a CSV file chosen in a save dialog, named by default Wave_
        /// followed by the current date and time. It refuses while comparison overlays are present,
        /// meaning more than four series, and shows ContainCompareWave instead. OnRunWave also
        /// calls it with null arguments to offer saving a triggered capture.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string filePath = "";
            if (sciChart.RenderableSeries.Count <= 4)
            {
                try
                {
                    System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                    // The filter pairs the localized description with *.csv and adds an all-files
                    // entry.
                    dlg.Filter = LanguageHelper.GetText(className + ".Filter") + "|*.csv|(*.*)|*.*";
                    dlg.FileName = "Wave_" + string.Format("{0:yyyy_MM_dd HH-mm-ss}", DateTime.Now) + ".csv";
                    dlg.InitialDirectory = MainWindow.StartupPath + "\\WaveDatas\\";
                    // Cancel returns without writing; any failure while writing is logged.
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                    filePath = dlg.FileName;
                    Excel.SaveWaveCSV(sciChart, filePath);
                }
                catch (Exception ex)
                {
                    Ini.WriteLog("btnSave_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            else
            {
                MessageBox.Show(MsgTip.ContainCompareWave);
            }

        }

        #endregion btnSave_Click

        #region WaveCompare_Click  Read the data

		/// <summary>
		/// Overlays a saved CSV on the current traces. The first call adds four extra line series
		/// bound to the comparison data series, each on its channel's Y axis; later calls reuse
		/// them and clear their data. The chosen file is read into the WaveHelper history lists,
		/// which are then appended to the comparison series. From then on the history lists hold
		/// the comparison file rather than the displayed capture, until waveCompareCancel_Click
		/// restores them.
		/// </summary>
		private void WaveCompare_Click(object sender, RoutedEventArgs e)
		{
			try
            {
                // Eight series means the overlays from an earlier call are still there.
                if (sciChart.RenderableSeries.Count < 8)
                {
                    FastLineRenderableSeries fastLineSeriesCmp1 = new FastLineRenderableSeries();
                    FastLineRenderableSeries fastLineSeriesCmp2 = new FastLineRenderableSeries();
                    FastLineRenderableSeries fastLineSeriesCmp3 = new FastLineRenderableSeries();
                    FastLineRenderableSeries fastLineSeriesCmp4 = new FastLineRenderableSeries();

                    fastLineSeriesCmp1.YAxisId = axisY1.Id;
                    fastLineSeriesCmp2.YAxisId = axisY2.Id;
                    fastLineSeriesCmp3.YAxisId = axisY3.Id;
                    fastLineSeriesCmp4.YAxisId = axisY4.Id;

                    // Added in channel order, so the overlay for channel k ends up at index 3 + k.
                    // Hide_Checked relies on indexes 4 to 7.
                    sciChart.RenderableSeries.Add(fastLineSeriesCmp1);
                    sciChart.RenderableSeries.Add(fastLineSeriesCmp2);
                    sciChart.RenderableSeries.Add(fastLineSeriesCmp3);
                    sciChart.RenderableSeries.Add(fastLineSeriesCmp4);

                    fastLineSeriesCmp1.DataSeries = WaveHelper.series1Cmp;
                    fastLineSeriesCmp2.DataSeries = WaveHelper.series2Cmp;
                    fastLineSeriesCmp3.DataSeries = WaveHelper.series3Cmp;
                    fastLineSeriesCmp4.DataSeries = WaveHelper.series4Cmp;
                }
                else
                {
                    WaveHelper.series1Cmp.Clear();
                    WaveHelper.series2Cmp.Clear();
                    WaveHelper.series3Cmp.Clear();
                    WaveHelper.series4Cmp.Clear();
                }

                string filepath = "";
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = "*.csv|*.csv";
                dlg.InitialDirectory = MainWindow.StartupPath + "\\WaveDatas\\";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filepath = dlg.FileName;
                    // The history lists are cleared only when a file was chosen. After a cancel
                    // they keep their data, and the check below appends that data to the
                    // comparison series.
                    WaveHelper.listX.Clear();
                    WaveHelper.listY1.Clear();
                    WaveHelper.listY2.Clear();
                    WaveHelper.listY3.Clear();
                    WaveHelper.listY4.Clear();
                }
                if (File.Exists(filepath))
                {
                    Excel.OpenWaveCSV(sciChart, filepath);
                }
                // Empty lists, for example after a file that yielded no points, leave the
                // comparison series empty.
                if (WaveHelper.listX.Count > 0)
                {
                    WaveHelper.series1Cmp.Append(WaveHelper.listX, WaveHelper.listY1);
                    WaveHelper.series2Cmp.Append(WaveHelper.listX, WaveHelper.listY2);
                    WaveHelper.series3Cmp.Append(WaveHelper.listX, WaveHelper.listY3);
                    WaveHelper.series4Cmp.Append(WaveHelper.listX, WaveHelper.listY4);
                }

            }
            catch (Exception ex)
            {
                Ini.WriteLog("WaveCompare_Click" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion

        #region waveCompareCancel_Click

        /// <summary>
        /// Removes comparison overlays and puts the displayed capture back into the history lists.
        /// Series beyond the first four are removed from the end and the comparison data is
        /// cleared. The five history lists are then rebuilt as new lists from the copy series, with
        /// x taken from series1Copy. With fewer than four series nothing happens.
        /// </summary>
        private void waveCompareCancel_Click(object sender, RoutedEventArgs e)
        {
            //取消比较
            try
            {
                if (sciChart.RenderableSeries.Count >= 4)
                {
                    // Example: 8 series remove indexes 7, 6, 5 and 4 in that order. With exactly 4
                    // series the loop body never runs, but the lists are still reloaded.
                    for (int i = sciChart.RenderableSeries.Count; i > 4; i--)
                    {
                        sciChart.RenderableSeries.RemoveAt(sciChart.RenderableSeries.Count - 1);
                    }
                    WaveHelper.series1Cmp.Clear();
                    WaveHelper.series2Cmp.Clear();
                    WaveHelper.series3Cmp.Clear();
                    WaveHelper.series4Cmp.Clear();

                    // New list objects replace the old ones, so later code reading
                    // WaveHelper.listX sees the copy data.
                    WaveHelper.listX = WaveHelper.series1Copy.XValues.ToList();
                    WaveHelper.listY1 = WaveHelper.series1Copy.YValues.ToList();
                    WaveHelper.listY2 = WaveHelper.series2Copy.YValues.ToList();
                    WaveHelper.listY3 = WaveHelper.series3Copy.YValues.ToList();
                    WaveHelper.listY4 = WaveHelper.series4Copy.YValues.ToList();
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("waveCompareCancel_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion waveCompareCancel_Click

        #region waveCursor_Click
        /// <summary>
        /// Toggles the measurement cursors, using the button's BorderBrush as the toggle state:
        /// transparent white means off. Turning on hooks SciChart_MouseMove, opens the cursor
        /// window, places slice1 and slice2 inside the visible X range if they lie outside it, and
        /// disables file open and compare. Turning off undoes each step. With no history data it
        /// only shows NoPoints.
        /// </summary>
        private void waveCursor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (WaveHelper.listX.Count == 0)
                {
                    MessageBox.Show(MsgTip.NoPoints);
                    return;
                }
                // Each activation starts with free cursor spacing.
                SliceGrid.IsSpaceFixed = false;

                // Brushes are compared by their text form, which for a solid brush is its color,
                // for example #00FFFFFF for transparent white. Any other border counts as on.
                if (waveCursor.BorderBrush.ToString() == new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255)).ToString())
                {
                    sciChart.MouseMove += SciChart_MouseMove;

                    cursorform = new WaveCursorForm();
                    cursorform.Owner = win;
                    cursorform.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The cursor window reports its changes through this event, and
                    // waveCursorChange handles them.
                    cursorform.OnChangeSlice += waveCursorChange;
                    cursorform.Show();

                    waveCursor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 224, 255));
                    waveCursor.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 153, 255));

                    // A cursor outside the view moves to a third of the visible range for slice1,
                    // or two thirds for slice2. Example: a visible range of 0 to 3000 puts slice1
                    // at 1000 and slice2 at 2000.
                    if (Convert.ToDouble(slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                    {
                        slice1.X1 = (Convert.ToDouble(axisX.VisibleRange.Min) + (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3);
                    }
                    if (Convert.ToDouble(slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                    {
                        slice2.X1 = (Convert.ToDouble(axisX.VisibleRange.Max) - (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3);
                    }
                    slice1.Show();
                    slice2.Show();

                    btnOpen.IsEnabled = false;          //读取文件
                    waveCompare.IsEnabled = false;      //比较文件
                }
                else
                {
                    // Unhooking stops the readout. Hiding rather than closing keeps the cursor
                    // window object for waveCursorChange to check.
                    sciChart.MouseMove -= SciChart_MouseMove;
                    cursorform.Hide();
                    waveCursor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                    waveCursor.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                    slice1.Hide();
                    slice2.Hide();
                    slice3.Hide();
                    slice4.Hide();
                    btnOpen.IsEnabled = true;
                    waveCompare.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("waveCursor_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion waveCursor_Click

        #region waveCursorChange

        /// <summary>
        /// Handles changes reported by the cursor window. If the window is gone or hidden, cursor
        /// mode is switched off in the same way as the off branch of waveCursor_Click. Otherwise
        /// SliceGrid.IsVerticalSelected picks the pair: vertical shows the two X cursors, and
        /// anything else shows the two Y cursors at one and two thirds of the Y1 range.
        /// </summary>
        public void waveCursorChange()
        {
            try
            {
                if(cursorform == null || !cursorform.IsVisible)
                {
                    waveCursor.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                    waveCursor.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                    slice1.Hide();
                    slice2.Hide();
                    slice3.Hide();
                    slice4.Hide();
                    sciChart.MouseMove -= SciChart_MouseMove;
                    btnOpen.IsEnabled = true;          //读取文件
                    waveCompare.IsEnabled = true;      //比较文件
                    return;
                }
                if (SliceGrid.IsVerticalSelected != true)
                {
                    // Example: a Y1 range of -10 to 10 puts slice3 at about -3.33 and slice4 at
                    // about 3.33. These positions are reset on every call.
                    slice3.Y1 = Convert.ToDouble(axisY1.VisibleRange.Min) + (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 3;
                    slice4.Y1 = Convert.ToDouble(axisY1.VisibleRange.Max) - (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 3;
                    slice3.Width = 2000;
                    slice4.Width = 2000;
                    slice3.Show();
                    slice4.Show();
                    slice1.Hide();
                    slice2.Hide();
                }
                else
                {
                    // X cursors outside the view go to one and two thirds of the visible X range,
                    // as in waveCursor_Click.
                    if (Convert.ToDouble(slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                    {
                        slice1.X1 = (Convert.ToDouble(axisX.VisibleRange.Min) + (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3);
                    }
                    if (Convert.ToDouble(slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                    {
                        slice2.X1 = (Convert.ToDouble(axisX.VisibleRange.Max) - (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3);
                    }
                    slice1.Show();
                    slice2.Show();
                    slice3.Hide();
                    slice4.Hide();
                }

            }
            catch (Exception ex)
            {
                Ini.WriteLog("waveCursorChange: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion waveCursorChange

        #region SciChart_MouseMove
        /// <summary>
        /// Updates the cursor readout on each mouse move while cursors are on. In vertical mode it
        /// first pulls a cursor that has left the data or the visible range back inside and
        /// returns, so each move fixes at most one cursor. With fixed spacing it then moves one
        /// cursor to keep the stored gap, and it fills time, value, difference, RMS, max and min
        /// for each channel. In horizontal mode it reads Y1 from the two Y cursors and maps those
        /// heights onto the other three axes.
        /// </summary>
        private void SciChart_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (SliceGrid.cursorTime != null && WaveHelper.listX.Count != 0)
                {
                    if (SliceGrid.IsVerticalSelected)
                    {
                        // Clamp order: slice1 against the data end, data start, view right edge
                        // and view left edge, then slice2 the same way. Example: slice1 dragged to
                        // 5000 with the last sample at 3000 is set to 3000, and this move updates
                        // nothing else.
                        if (Convert.ToDouble(WaveHelper.slice1.X1) > WaveHelper.listX[WaveHelper.listX.Count - 1])
                        {
                            WaveHelper.slice1.X1 = WaveHelper.listX[WaveHelper.listX.Count - 1];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice1.X1) < WaveHelper.listX[0])
                        {
                            WaveHelper.slice1.X1 = WaveHelper.listX[0];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                        {
                            WaveHelper.slice1.X1 = Convert.ToDouble(axisX.VisibleRange.Max);
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min))
                        {
                            WaveHelper.slice1.X1 = Convert.ToDouble(axisX.VisibleRange.Min);
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice2.X1) > WaveHelper.listX[WaveHelper.listX.Count - 1])
                        {
                            WaveHelper.slice2.X1 = WaveHelper.listX[WaveHelper.listX.Count - 1];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice2.X1) < WaveHelper.listX[0])
                        {
                            WaveHelper.slice2.X1 = WaveHelper.listX[0];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                        {
                            WaveHelper.slice2.X1 = Convert.ToDouble(axisX.VisibleRange.Max);
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min))
                        {
                            WaveHelper.slice2.X1 = Convert.ToDouble(axisX.VisibleRange.Min);
                            return;
                        }
                        ObservableCollection<SeriesInfo> seriesInfo = WaveHelper.verticalSliceModifier.SeriesData.SeriesInfo;
                        // The readout below takes entries 0 to 3 as the values under slice1 and
                        // entries 4 to 7 as those under slice2, so it needs eight.
                        if (seriesInfo.Count < 8)
                        {
                            return;
                        }
                        // Fixed spacing keeps the stored gap b_a. If slice1 moved, slice2 follows;
                        // otherwise, if slice2 moved, slice1 follows. Example: with a = 100 and
                        // b_a = 50, dragging slice1 to 120 puts slice2 at 170.
                        if (SliceGrid.IsSpaceFixed)
                        {
                            if (SliceGrid.cursorTime.a != Common.Round(WaveHelper.slice1.X1))
                            {
                                WaveHelper.slice2.X1 = Convert.ToDouble(WaveHelper.slice1.X1) + SliceGrid.cursorTime.b_a;
                            }
                            if (SliceGrid.cursorTime.b != Common.Round(WaveHelper.slice2.X1))
                            {
                                WaveHelper.slice1.X1 = Convert.ToDouble(WaveHelper.slice2.X1) - SliceGrid.cursorTime.b_a;
                            }
                        }
                        // The stored positions are rounded, so the change checks above compare
                        // rounded values.
                        SliceGrid.cursorTime.a = Common.Round(WaveHelper.slice1.X1);
                        SliceGrid.cursorTime.b = Common.Round(WaveHelper.slice2.X1);
                        SliceGrid.cursorTime.b_a = Common.Round(SliceGrid.cursorTime.b - SliceGrid.cursorTime.a);

                        // GetMinMaxVisible swaps the bounds when slice1 is right of slice2, so the
                        // statistics cover the span between the cursors either way.
                        MinMaxVisible mpv = GetMinMaxVisible(Convert.ToDouble(WaveHelper.slice1.X1.ToString()), Convert.ToDouble(WaveHelper.slice2.X1.ToString()));

                        // Channel k reads entry k - 1 at slice1 and entry k + 3 at slice2.
                        SliceGrid.cursorY1.a = Common.Round(seriesInfo[0].YValue);
                        SliceGrid.cursorY1.b = Common.Round(seriesInfo[4].YValue);
                        SliceGrid.cursorY1.b_a = Common.Round(SliceGrid.cursorY1.b - SliceGrid.cursorY1.a);
                        SliceGrid.cursorY1.rms = Common.Round(mpv.rmsY1);
                        SliceGrid.cursorY1.max = Common.Round(mpv.maxY1);
                        SliceGrid.cursorY1.min = Common.Round(mpv.minY1);

                        SliceGrid.cursorY2.a = Common.Round(seriesInfo[1].YValue);
                        SliceGrid.cursorY2.b = Common.Round(seriesInfo[5].YValue);
                        SliceGrid.cursorY2.b_a = Common.Round(SliceGrid.cursorY2.b - SliceGrid.cursorY2.a);
                        SliceGrid.cursorY2.rms = Common.Round(mpv.rmsY2);
                        SliceGrid.cursorY2.max = Common.Round(mpv.maxY2);
                        SliceGrid.cursorY2.min = Common.Round(mpv.minY2);

                        SliceGrid.cursorY3.a = Common.Round(seriesInfo[2].YValue);
                        SliceGrid.cursorY3.b = Common.Round(seriesInfo[6].YValue);
                        SliceGrid.cursorY3.b_a = Common.Round(SliceGrid.cursorY3.b - SliceGrid.cursorY3.a);
                        SliceGrid.cursorY3.rms = Common.Round(mpv.rmsY3);
                        SliceGrid.cursorY3.max = Common.Round(mpv.maxY3);
                        SliceGrid.cursorY3.min = Common.Round(mpv.minY3);

                        SliceGrid.cursorY4.a = Common.Round(seriesInfo[3].YValue);
                        SliceGrid.cursorY4.b = Common.Round(seriesInfo[7].YValue);
                        SliceGrid.cursorY4.b_a = Common.Round(SliceGrid.cursorY4.b - SliceGrid.cursorY4.a);
                        SliceGrid.cursorY4.rms = Common.Round(mpv.rmsY4);
                        SliceGrid.cursorY4.max = Common.Round(mpv.maxY4);
                        SliceGrid.cursorY4.min = Common.Round(mpv.minY4);
                    }
                    else
                    {
                        // Horizontal mode: fixed spacing keeps the Y1 gap between slice3 and
                        // slice4, just as it does for the X cursors.
                        if (SliceGrid.IsSpaceFixed)
                        {
                            if (SliceGrid.cursorY1.a != Common.Round(WaveHelper.slice3.Y1))
                            {
                                WaveHelper.slice4.Y1 = Convert.ToDouble(WaveHelper.slice3.Y1) + SliceGrid.cursorY1.b_a;
                            }
                            if (SliceGrid.cursorY1.b != Common.Round(WaveHelper.slice4.Y1))
                            {
                                WaveHelper.slice3.Y1 = Convert.ToDouble(WaveHelper.slice4.Y1) - SliceGrid.cursorY1.b_a;
                            }
                        }
                        // Time readouts are zeroed because no X cursor is in use.
                        SliceGrid.cursorTime.a = 0;
                        SliceGrid.cursorTime.b = 0;
                        SliceGrid.cursorTime.b_a = 0;

                        SliceGrid.cursorY1.a = Convert.ToDouble(WaveHelper.slice3.Y1);
                        SliceGrid.cursorY1.b = Convert.ToDouble(WaveHelper.slice4.Y1);
                        double y1_range_diff = Convert.ToDouble(axisY1.VisibleRange.Diff);
                        double y1_range_max = Convert.ToDouble(axisY1.VisibleRange.Max);
                        double y2_range_diff = Convert.ToDouble(axisY2.VisibleRange.Diff);
                        double y2_range_max = Convert.ToDouble(axisY2.VisibleRange.Max);
                        // Maps a Y1 value to the same height on Y2: y2 = max2 - span2 * (max1 -
                        // y1) / span1. Example: with Y1 showing 0 to 10, a cursor at 7.5 sits a
                        // quarter below the top. With Y2 showing -100 to 100, that gives 100 - 200
                        // * 0.25 = 50.
                        SliceGrid.cursorY2.a = y2_range_max - y2_range_diff * (y1_range_max - SliceGrid.cursorY1.a) / y1_range_diff;

                        double y2_range_diff1 = Convert.ToDouble(axisY2.VisibleRange.Diff);
                        double y2_range_max1 = Convert.ToDouble(axisY2.VisibleRange.Max);
                        SliceGrid.cursorY2.b = y2_range_max1 - y2_range_diff1 * (y1_range_max - SliceGrid.cursorY1.b) / y1_range_diff;

                        double y3_range_diff = Convert.ToDouble(axisY3.VisibleRange.Diff);
                        double y3_range_max = Convert.ToDouble(axisY3.VisibleRange.Max);
                        SliceGrid.cursorY3.a = y3_range_max - y3_range_diff * (y1_range_max - SliceGrid.cursorY1.a) / y1_range_diff;

                        double y3_range_diff1 = Convert.ToDouble(axisY3.VisibleRange.Diff);
                        double y3_range_max1 = Convert.ToDouble(axisY3.VisibleRange.Max);
                        SliceGrid.cursorY3.b = y3_range_max1 - y3_range_diff1 * (y1_range_max - SliceGrid.cursorY1.b) / y1_range_diff;

                        double y4_range_diff = Convert.ToDouble(axisY4.VisibleRange.Diff);
                        double y4_range_max = Convert.ToDouble(axisY4.VisibleRange.Max);
                        SliceGrid.cursorY4.a = y4_range_max - y4_range_diff * (y1_range_max - SliceGrid.cursorY1.a) / y1_range_diff;

                        double y4_range_diff1 = Convert.ToDouble(axisY4.VisibleRange.Diff);
                        double y4_range_max1 = Convert.ToDouble(axisY4.VisibleRange.Max);
                        SliceGrid.cursorY4.b = y4_range_max1 - y4_range_diff1 * (y1_range_max - SliceGrid.cursorY1.b) / y1_range_diff;

                        // Rounding comes after the mapping, so the other channels are computed
                        // from the unrounded Y1 positions.
                        SliceGrid.cursorY1.a = Common.Round(SliceGrid.cursorY1.a);
                        SliceGrid.cursorY1.b = Common.Round(SliceGrid.cursorY1.b);
                        SliceGrid.cursorY2.a = Common.Round(SliceGrid.cursorY2.a);
                        SliceGrid.cursorY2.b = Common.Round(SliceGrid.cursorY2.b);
                        SliceGrid.cursorY3.a = Common.Round(SliceGrid.cursorY3.a);
                        SliceGrid.cursorY3.b = Common.Round(SliceGrid.cursorY3.b);
                        SliceGrid.cursorY4.a = Common.Round(SliceGrid.cursorY4.a);
                        SliceGrid.cursorY4.b = Common.Round(SliceGrid.cursorY4.b);
                        SliceGrid.cursorY1.b_a = Common.Round(SliceGrid.cursorY1.b - SliceGrid.cursorY1.a);
                        SliceGrid.cursorY2.b_a = Common.Round(SliceGrid.cursorY2.b - SliceGrid.cursorY2.a);
                        SliceGrid.cursorY3.b_a = Common.Round(SliceGrid.cursorY3.b - SliceGrid.cursorY3.a);
                        SliceGrid.cursorY4.b_a = Common.Round(SliceGrid.cursorY4.b - SliceGrid.cursorY4.a);
                     }
                 }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("SciChart_MouseMove: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion SciChart_MouseMove

        #region waveFFT_Click
        /// <summary>
        /// Toggles the FFT view and refuses while comparison overlays are present. When the
        /// button's border shows the view active, the view is turned off and the FFT window hidden.
        /// When it is idle, a first click shows the two X cursors if they are hidden; a click with
        /// the cursors visible sets FFTHelper.freq, opens the FFT window and highlights the button.
        /// A right click on the button also closes the view.
        /// </summary>
        public void waveFFT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sciChart.RenderableSeries.Count > 4)
                {
                    MessageBox.Show(MsgTip.MoreThan4Series);
                    return;
                }
                // True when the border is not transparent white, which is the active state set
                // further below.
                if (!(waveFFT.BorderBrush.ToString() == new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255)).ToString() && waveFFT.BorderBrush.ToString() == new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255)).ToString()))
                {
                    waveFFT.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                    waveFFT.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                    slice1.Hide();
                    slice2.Hide();
                    FFTForm.Hide();
                    FFTForm = null;
                }
                else
                {
                    // The cursors must be visible before the FFT window opens, so this click only
                    // places and shows them.
                    if (slice1.Visibility == Visibility.Collapsed)
                    {
                        if ((Convert.ToDouble(slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min)) || (Convert.ToDouble(slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max)))
                        {
                            slice1.X1 = (Convert.ToDouble(axisX.VisibleRange.Min) + (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3);
                        }
                        if ((Convert.ToDouble(slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min)) || (Convert.ToDouble(slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max)))
                        {
                            slice2.X1 = (Convert.ToDouble(axisX.VisibleRange.Max) - (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3);
                        }
                        slice1.Show();
                        slice2.Show();
                    }
                    else
                    {
                        // FFTHelper.freq is the reciprocal of tbFreq times 0.000125; for example,
                        // "8" gives 1 / 0.001 = 1000. A non-numeric box throws here, and the catch
                        // logs it before any window opens.
                        FFTHelper.freq = 1 / (int.Parse(tbFreq.Text) * 0.000125);
                        FFTForm = new WaveFFT();
                        FFTForm.Owner = Application.Current.MainWindow;
                        // fftClose lets the FFT window reset the button through FFTForm_fftClose.
                        FFTForm.fftClose += FFTForm_fftClose;
                        waveFFT.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 224, 255));
                        waveFFT.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 153, 255));
                        FFTForm.Show();
                        waveFFT.MouseRightButtonDown += WaveFFT_MouseRightButtonDown;
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("waveFFT_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// A right click on the FFT button turns the view off. The null check covers a click when
        /// no FFT window is open.
        /// </summary>
        private void WaveFFT_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            waveFFT.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
            waveFFT.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
            slice1.Hide();
            slice2.Hide();
            if (FFTForm != null)
            {
                FFTForm.Hide();
                FFTForm = null;
            }
        }
        #endregion waveFFT_Click

        #region FFTForm_fftClose
        /// <summary>
        /// Called through the FFT window's fftClose event. It resets the button to idle and drops
        /// the window reference, so the next click opens a fresh window.
        /// </summary>
        private void FFTForm_fftClose()
        {
            waveFFT.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
            waveFFT.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));

            FFTForm.Hide();
            FFTForm = null;
        }
        #endregion FFTForm_fftClose

        #region SelectChannel_Click  Select La  通道选择
        /// <summary>
        /// Lets the user pick a channel table file from the config folder. A cancelled dialog
        /// passes an empty path, which SelectWaveChannel ignores because File.Exists is false for
        /// it.
        /// </summary>
        private void SelectChannel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = "";
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.InitialDirectory = MainWindow.StartupPath + @"\config";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filePath = dlg.FileName;
                }

                SelectWaveChannel(filePath);    //选择通道方法
            }
            catch (Exception ex)
            {
                Ini.WriteLog("SelectChannel_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion SelectChannel_Click

        #region SelectWaveChannel   选择通道方法
        /// <summary>
        /// Loads the Channel table from a database file and refills the four channel combos with
        /// its Name_Lang column, in NUM order. Current selections are kept by index, and a combo
        /// with no selection yet takes its saved index. On success the path is saved, so
        /// OnSetLanguage loads the same file next time. A missing file changes nothing, and any
        /// failure is logged.
        /// </summary>
        public void SelectWaveChannel(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    // The connection string is DatabaseOpt.DBStr followed by the file path.
                    dtSet = DatabaseOpt.GetDataTable(DatabaseOpt.DBStr + filePath, "select * from Channel");
                    // Sorting through DefaultView and copying with ToTable gives dtSet the NUM
                    // order, which is also the order of the combo items and of the saved indexes.
                    dtSet.DefaultView.Sort = "NUM";
                    dtSet = dtSet.DefaultView.ToTable();

                    // The indexes are read before ItemsSource is replaced, so the same positions
                    // can be selected in the new lists.
                    short index1 = (short)cmbPara1.SelectedIndex;
                    short index2 = (short)cmbPara2.SelectedIndex;
                    short index3 = (short)cmbPara3.SelectedIndex;
                    short index4 = (short)cmbPara4.SelectedIndex;
                    cmbPara1.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList<string>();
                    cmbPara2.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList<string>();
                    cmbPara3.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList<string>();
                    cmbPara4.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList<string>();

                    if (index1 == -1)
                    {
                        // short.TryParse sets index1 to 0 when the saved text is missing or not a
                        // number, so the first channel is chosen.
                        short.TryParse(Ini.Read(className + "." + cmbPara1.Name), out index1);
                    }
                    if (index2 == -1)
                    {
                        short.TryParse(Ini.Read(className + "." + cmbPara2.Name), out index2);
                    }
                    if (index3 == -1)
                    {
                        short.TryParse(Ini.Read(className + "." + cmbPara3.Name), out index3);
                    }
                    if (index4 == -1)
                    {
                        short.TryParse(Ini.Read(className + "." + cmbPara4.Name), out index4);
                    }
                    cmbPara1.SelectedIndex = index1;
                    cmbPara2.SelectedIndex = index2;
                    cmbPara3.SelectedIndex = index3;
                    cmbPara4.SelectedIndex = index4;
                    Ini.Write(className + ".cmbPara", filePath);
                    // Titles show names only; getCh_Select adds the unit when a start or a file
                    // open reads the descriptors.
                    axisY1.AxisTitle = cmbPara1.Text;
                    axisY2.AxisTitle = cmbPara2.Text;
                    axisY3.AxisTitle = cmbPara3.Text;
                    axisY4.AxisTitle = cmbPara4.Text;
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("SelectWaveChannel: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion

        #region TriggerCondition_Click  Trigger setting
        /// <summary>
        /// Opens the trigger settings window with the four current channel descriptors. The window
        /// is shown without blocking, so this handler returns at once.
        /// </summary>
        private void TriggerCondition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CH_Select ch_Select1 = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == true ? false : true);
                CH_Select ch_Select2 = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == true ? false : true);
                CH_Select ch_Select3 = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == true ? false : true);
                CH_Select ch_Select4 = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == true ? false : true);

                TriggerSetting frm = new TriggerSetting(ch_Select1, ch_Select2, ch_Select3, ch_Select4);
                frm.Owner = Application.Current.MainWindow;
                frm.ResizeMode = ResizeMode.NoResize;
                frm.Show();
            }
            catch (Exception ex)
            {
                Ini.WriteLog("TriggerCondition_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
            //选择触发条件
        }
        #endregion TriggerCondition_Click

        #region OnTrigger
        /// <summary>
        /// Checks the newest batch against the trigger mode in trSelect.trCondSelect: 1 uses
        /// trigger A alone, 2 uses trigger B alone, 3 needs both, and 4 accepts either. It sets
        /// IsTriggeredCondSelect once the mode is satisfied and leaves the chosen index in
        /// currentTriggeredIndex, which it also returns. Any other mode leaves the index at 0 and
        /// never completes a trigger.
        /// </summary>
        double OnTrigger(List<List<double>> Li)
        {
            trSelect.currentTriggeredIndex = 0;
            switch (trSelect.trCondSelect)
            {
                case 1:
                    Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                    trSelect.currentTriggeredIndex = trSelect.triggerA.triggeredIndex;
                    if (trSelect.triggerA.Triggered == true)
                    {
                        trSelect.IsTriggeredCondSelect = true;
                    }
                    break;
                case 2:
                    Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                    trSelect.currentTriggeredIndex = trSelect.triggerB.triggeredIndex;
                    if (trSelect.triggerB.Triggered == true)
                    {
                        trSelect.IsTriggeredCondSelect = true;
                    }
                    break;
                // Both-triggers mode: each trigger keeps scanning until it fires and is then left
                // alone. Once both have fired, the later index wins, and that trigger is scanned
                // once more with IsTriggeredCondSelect set, so its index no longer advances.
                // Example: A at 120 and B at 150 give 150.
                case 3:
                    if (!trSelect.triggerA.Triggered)
                        Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                    else
                        trSelect.tooltiped = false;
                    if (!trSelect.triggerB.Triggered)
                        Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                    else
                        trSelect.tooltiped = false;

                    if (trSelect.triggerA.Triggered && trSelect.triggerB.Triggered)
                    {
                        trSelect.IsTriggeredCondSelect = true;
                        if (trSelect.triggerA.triggeredIndex <= trSelect.triggerB.triggeredIndex)
                        {
                            trSelect.currentTriggeredIndex = trSelect.triggerB.triggeredIndex;
                            Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                        }
                        else
                        {
                            trSelect.currentTriggeredIndex = trSelect.triggerA.triggeredIndex;
                            Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                        }
                    }
                    break;
                // Either-trigger mode: when both have fired, the earlier one wins, with ties going
                // to B; otherwise the one that fired wins. Example: A at 200 and B at 150 give
                // 150.
                case 4:
                    if (!trSelect.triggerA.Triggered)
                        Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                    if (!trSelect.triggerB.Triggered)
                        Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);

                    if (trSelect.triggerA.Triggered || trSelect.triggerB.Triggered)
                    {
                        trSelect.IsTriggeredCondSelect = true;
                        if (!trSelect.triggerA.Triggered || (trSelect.triggerB.Triggered && trSelect.triggerA.triggeredIndex >= trSelect.triggerB.triggeredIndex))
                        {
                            trSelect.currentTriggeredIndex = trSelect.triggerB.triggeredIndex;
                            Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                        }
                        else
                        {
                            trSelect.currentTriggeredIndex = trSelect.triggerA.triggeredIndex;
                            Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                        }
                    }
                    break;
                default:
                    break;
            }
            return trSelect.currentTriggeredIndex;
        }

        /// <summary>
        /// Runs one trigger against the batch. indexTrObject 1 to 4 names the channel, which is
        /// also its list index in Li and in the history lists, since index 0 holds x. trCondition 0
        /// and 1 hand over to the rising and falling edge searches; 2 fires on the first value
        /// above trLevel and 3 on the first value below it. Any other channel or condition leaves
        /// the trigger untouched.
        /// </summary>
        double Trigger(triggerPara trigger, int trCondSelect, List<List<double>> Li)
        {
            try
            {
                switch (trigger.indexTrObject)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        switch (trigger.trCondition)
                        {
                            case 0:
                                RisingEdgeTrigger(trigger, trCondSelect, Li, trigger.indexTrObject);
                                break;
                            case 1:
                                FallingEdgeTrigger(trigger, trCondSelect, Li, trigger.indexTrObject);
                                break;
                            case 2:
                                // Above-level mode: until the condition is met, triggeredIndex
                                // advances one per sample, including the firing sample, so it ends
                                // one past it. Across ticks the steps add up, which lets OnRunWave
                                // read the firing sample at currentTriggeredIndex - 1. Example: a
                                // batch of 1, 4.5, 6 with trLevel 5 and a starting index of 0
                                // fires on 6 and returns 3.
                                foreach (double val in Li[trigger.indexTrObject])
                                {
                                    double headVal = (double)val;
                                    // Crossing the pre-trigger level, (1 - preTrVal / 100) *
                                    // trLevel, sets tooltiped, but only in the single-trigger
                                    // modes 1 and 2.
                                    if (headVal > ((1 - trSelect.preTrVal / 100) * trigger.trLevel))
                                    {
                                        if (trCondSelect != 3 && trCondSelect != 4)
                                        {
                                            trSelect.tooltiped = true;
                                        }
                                    }
                                    if (headVal > trigger.trLevel)
                                    {
                                        trigger.Triggered = true;
                                        // The status label shows the channel number and the
                                        // condition name from TriggerSetting.ListTrCondition.
                                        lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                                        if (!trSelect.IsTriggeredCondSelect)
                                        {
                                            trigger.triggeredIndex += 1;
                                        }
                                        return trigger.triggeredIndex;
                                    }
                                    else if (!trSelect.IsTriggeredCondSelect)
                                    {
                                        trigger.triggeredIndex += 1;
                                    }
                                }
                                break;
                            case 3:
                                // Below-level mode mirrors the branch above, with both comparisons
                                // reversed.
                                foreach (double val in Li[trigger.indexTrObject])
                                {
                                    double headVal = (double)val;
                                    if (headVal < ((1 - trSelect.preTrVal / 100) * trigger.trLevel))
                                    {
                                        if (trCondSelect != 3 && trCondSelect != 4)
                                        {
                                            trSelect.tooltiped = true;
                                        }
                                    }
                                    if (headVal < trigger.trLevel)
                                    {
                                        trigger.Triggered = true;
                                        lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                                        if (!trSelect.IsTriggeredCondSelect)
                                        {
                                            trigger.triggeredIndex += 1;
                                        }
                                        return trigger.triggeredIndex;
                                    }
                                    else if (!trSelect.IsTriggeredCondSelect)
                                    {
                                        trigger.triggeredIndex += 1;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("Trigger: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
            return trigger.triggeredIndex;
        }

        /// <summary>
        /// Searches the history for a rising edge whose rise reaches trLevel. Windows of GradCount
        /// samples are taken from WaveHelper.listX onward from startindex. A window with a positive
        /// gradient from Common.GetWaveGradient is walked sample by sample and measured against the
        /// value where the rise began, while other windows only advance the index. The search
        /// starts count + 1 samples before the new batch, so a rise crossing the batch boundary is
        /// still seen, and it ends with a window aligned to the end of the history.
        /// </summary>
        public double RisingEdgeTrigger(triggerPara trigger, int trCondSelect, List<List<double>> Li, int indexTrObject)
        {
            int waveListXLength = WaveHelper.listX.Count;
            int liYLength = Li[0].Count;
            int count = trigger.GradCount;

            // With less history than one window, the window shrinks to what is left after
            // startindex.
            if ((waveListXLength - count) < 0)
            {
                count = waveListXLength - startindex;
            }

            // Rewinds to count + 1 samples before the new batch and moves triggeredIndex back by
            // the same amount, keeping the two in step. Example: GradCount 10, 100 history samples
            // and a batch of 20 start at 100 - 20 - 10 - 1 = 69. With too little history, both
            // restart at 0.
            if ((waveListXLength - liYLength - count - 1) >= 0)
            {
                startindex = waveListXLength - liYLength - count - 1;
                trigger.triggeredIndex = trigger.triggeredIndex - count - 1;
            }
            else
            {
                startindex = 0;
                trigger.triggeredIndex = 0;
            }
            bool isJumpOver = false;
            // Continuing that example, windows start at 69, 79 and 89. The one at 89 satisfies 89
            // + 10 + 1 = 100, which marks it as the last.
            while ((startindex <= waveListXLength) && count > 0 && !isJumpOver)
            {
                if (startindex + count + 1 == waveListXLength)
                {
                    isJumpOver = true;
                }
                foreach (List<double> li in this.waveList)
                {
                    li.Clear();
                }
                for (int i = startindex; i < startindex + count; i++)
                {
                    if (i < WaveHelper.listX.Count)
                    {
                        this.waveList[0].Add(WaveHelper.listX[i]);
                        this.waveList[1].Add(WaveHelper.listY1[i]);
                        this.waveList[2].Add(WaveHelper.listY2[i]);
                        this.waveList[3].Add(WaveHelper.listY3[i]);
                        this.waveList[4].Add(WaveHelper.listY4[i]);
                    }
                    else
                    {
                        // A window that would run past the history ends the search with the index
                        // as it stands.
                        return trigger.triggeredIndex;
                    }                  
                }
                double val = Common.GetWaveGradient(this.waveList[0], this.waveList[trigger.indexTrObject]);
                // Before the condition is met, a whole window advances the index by count. A
                // rising window takes that back and re-advances one sample at a time below.
                if (!trSelect.IsTriggeredCondSelect)
                {
                    trigger.triggeredIndex += count;
                }
                // A flat or falling window ends any rise in progress, so the next rising window
                // measures from its own first sample.
                if (val <= 0)
                {
                    IsRisingEdge = false;
                }
                else
                {
                    trigger.triggeredIndex -= count;
                    bool isCondition = false;
                    for (int i = 0; i < waveList[0].Count; i++)
                    {
                        // The first sample of a new rise fixes edgeVal and edgeIndex, and
                        // isCondition records that the rise began in this window.
                        if (!IsRisingEdge)
                        {
                            IsRisingEdge = true;
                            isCondition = true;
                            edgeVal = this.waveList[indexTrObject][i];
                            edgeIndex = trigger.triggeredIndex;
                        }
                        // While samples repeat the starting value inside this window, the start
                        // moves forward to the latest of them, so a flat run before the rise does
                        // not count as part of it.
                        if (edgeVal == this.waveList[trigger.indexTrObject][i])
                        {
                            if (isCondition)
                            {
                                edgeVal = this.waveList[indexTrObject][i];
                                edgeIndex = trigger.triggeredIndex;
                            }
                        }
                        // Rise so far. Reaching the pre-trigger level sets tooltiped in modes 1
                        // and 2; reaching trLevel fires the trigger.
                        diff = this.waveList[indexTrObject][i] - edgeVal;
                        if (diff >= ((1 - trSelect.preTrVal / 100) * trigger.trLevel))
                        {
                            if (trCondSelect != 3 && trCondSelect != 4)
                            {
                                trSelect.tooltiped = true;
                            }
                        }
                        if (diff >= trigger.trLevel)
                        {
                            trigger.Triggered = true;
                            lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                            if (!trSelect.IsTriggeredCondSelect)
                            {
                                trigger.triggeredIndex += 1;
                            }
                            // TempWave shares the history lists, so these reads use the same
                            // absolute indexes as edgeIndex and triggeredIndex.
                            double triggeredIndexNext = this.TempWave[indexTrObject][(int)edgeIndex];
                            double triggeredIndexPrev = this.TempWave[indexTrObject][(int)edgeIndex - 1];
                            double triggeredIndexXNext = this.TempWave[indexTrObject][(int)trigger.triggeredIndex];
                            double triggeredIndexXPrev = this.TempWave[indexTrObject][(int)trigger.triggeredIndex - 1];
                            // slice1 marks where the rise began, not where it reached trLevel.
                            slice1.Show();
                            slice1.X1 = WaveHelper.listX[(int)edgeIndex];
                            // When the value at the rise start and the value just before the
                            // trigger index differ by at least trLevel in either direction, the
                            // index stays; otherwise it moves one further. The method returns in
                            // both cases.
                            if ((triggeredIndexNext - triggeredIndexXPrev >= trigger.trLevel) || (triggeredIndexXPrev - triggeredIndexNext >= trigger.trLevel))
                            {
                                return trigger.triggeredIndex;
                            }
                            else
                            {
                                trigger.triggeredIndex += 1;
                            }
                            return trigger.triggeredIndex;
                        }
                        else if (!trSelect.IsTriggeredCondSelect)
                        {
                            trigger.triggeredIndex += 1;
                        }
                    }
                }
                // Moves on to the next window. When fewer than count + 1 samples remain, the
                // window snaps back to end just before the last sample. Example: with 100 samples,
                // count 10 and a start of 94, only 6 remain, so the window and the index both move
                // to 89, and that window is then the last.
                startindex += count;
                count = trigger.GradCount;
                if (waveListXLength - startindex < (count + 1))
                {
                    if (waveListXLength - count > 0)
                    {
                        startindex = waveListXLength - count - 1;
                        trigger.triggeredIndex = waveListXLength - count - 1;
                    }
                }
            }
            // Moves the index past the final window. Example: after the window at 89 the snap sets
            // the index to 89, and this step brings it to 99.
            trigger.triggeredIndex += count;
            return trigger.triggeredIndex;
        }

        /// <summary>
        /// Falling counterpart of RisingEdgeTrigger. Windows with a negative gradient are walked,
        /// and the drop is measured as edgeVal minus the current sample. The closing check accepts
        /// only a drop from the edge start to the sample before the trigger index.
        /// </summary>
        public double FallingEdgeTrigger(triggerPara trigger, int trCondSelect, List<List<double>> Li, int indexTrObject)
        {
            int waveListXLength = WaveHelper.listX.Count;
            int liYLength = Li[0].Count;
            int count = trigger.GradCount;

            if ((waveListXLength - count) < 0)
            {
                count = waveListXLength - startindex;
            }

            // Same rewind as the rising search: count + 1 samples before the new batch, or back to
            // 0 when there is too little history.
            if ((waveListXLength - liYLength - count - 1) >= 0)
            {
                startindex = waveListXLength - liYLength - count - 1;
                trigger.triggeredIndex = trigger.triggeredIndex - count - 1;
            }
            else
            {
                startindex = 0;
                trigger.triggeredIndex = 0;
            }
            bool isJumpOver = false;
            while ((startindex <= waveListXLength) && count > 0 && !isJumpOver)  
            {
                if (startindex + count + 1 == waveListXLength)
                {
                    isJumpOver = true;
                }
                foreach (List<double> li in this.waveList)
                {
                    li.Clear();
                }
                for (int i = startindex; i < startindex + count; i++)
                {
                    if (i < WaveHelper.listX.Count)
                    {
                        this.waveList[0].Add(WaveHelper.listX[i]);
                        this.waveList[1].Add(WaveHelper.listY1[i]);
                        this.waveList[2].Add(WaveHelper.listY2[i]);
                        this.waveList[3].Add(WaveHelper.listY3[i]);
                        this.waveList[4].Add(WaveHelper.listY4[i]);
                    }
                    else
                    {
                        return trigger.triggeredIndex;
                    }
                }
                double val = Common.GetWaveGradient(this.waveList[0], this.waveList[trigger.indexTrObject]);
                if (!trSelect.IsTriggeredCondSelect)
                {
                    trigger.triggeredIndex += count;
                }
                // A flat or rising window ends any fall in progress.
                if (val >= 0)
                {
                    IsFallingEdge = false;
                }
                else
                {
                    trigger.triggeredIndex -= count;
                    bool isCondition = false;
                    for (int i = 0; i < waveList[0].Count; i++)
                    {
                        if (!IsFallingEdge)
                        {
                            IsFallingEdge = true;
                            isCondition = true;
                            edgeVal = this.waveList[indexTrObject][i];
                            edgeIndex = trigger.triggeredIndex;
                        }
                        if (edgeVal == this.waveList[trigger.indexTrObject][i])
                        {
                            if (isCondition)
                            {
                                edgeVal = this.waveList[indexTrObject][i];
                                edgeIndex = trigger.triggeredIndex;
                            }
                        }
                        // Drop so far, which is positive while values fall below edgeVal.
                        diff = edgeVal - this.waveList[indexTrObject][i];
                        if (diff >= ((1 - trSelect.preTrVal / 100) * trigger.trLevel))
                        {
                            if (trCondSelect != 3 && trCondSelect != 4)
                            {
                                trSelect.tooltiped = true;
                            }
                        }
                        if (diff >= trigger.trLevel)
                        {
                            trigger.Triggered = true;
                            lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                            if (!trSelect.IsTriggeredCondSelect)
                            {
                                trigger.triggeredIndex += 1;
                            }
                            double triggeredIndexNext = this.TempWave[indexTrObject][(int)edgeIndex];
                            double triggeredIndexPrev = this.TempWave[indexTrObject][(int)edgeIndex - 1];
                            double triggeredIndexXNext = this.TempWave[indexTrObject][(int)trigger.triggeredIndex];
                            double triggeredIndexXPrev = this.TempWave[indexTrObject][(int)trigger.triggeredIndex - 1];
                            slice1.Show();
                            slice1.X1 = WaveHelper.listX[(int)edgeIndex];
                            // Keeps the index when the drop from the edge start to the sample
                            // before the trigger index reaches trLevel; otherwise the index
                            // advances by one. The method returns either way.
                            if (triggeredIndexNext - triggeredIndexXPrev >= trigger.trLevel)
                            {
                                return trigger.triggeredIndex;
                            }
                            else
                            {
                                trigger.triggeredIndex += 1;
                            }
                            return trigger.triggeredIndex;
                        }
                        else if (!trSelect.IsTriggeredCondSelect)
                        {
                            trigger.triggeredIndex += 1;
                        }
                    }
                }
                // Window stepping and the snap near the end work as in RisingEdgeTrigger.
                startindex += count;
                count = trigger.GradCount;
                if (waveListXLength - startindex < (count + 1))                   //防错判断
                {
                    if (waveListXLength - count > 0)
                    {
                        startindex = waveListXLength - count - 1;
                        trigger.triggeredIndex = waveListXLength - count - 1;                      
                    }
                }
            }
            // Moves the index past the final window.
            trigger.triggeredIndex += count; 
            return trigger.triggeredIndex;
        }
        #endregion OnTrigger

        #region Hide_Checked

        /// <summary>
        /// Hides the channel whose box was just checked. Its Y axis collapses, and its trace, any
        /// comparison overlay at index 3 + channel, and its trace and axis in an open FFT chart
        /// take WaveHelper.hideColor. Only the sender's channel changes, and the method returns
        /// after it.
        /// </summary>
        private void Hide_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox.IsChecked == true && checkBox == this.Hide1)
                {
                    axisY1.Visibility = Visibility.Collapsed;
                    RenderableSeries1.SeriesColor = WaveHelper.hideColor;
                    // More than four series means WaveCompare_Click added overlays, at indexes 4
                    // to 7 in channel order.
                    if (sciChart.RenderableSeries.Count > 4)
                    {
                        sciChart.RenderableSeries[4].SeriesColor = WaveHelper.hideColor;
                    }
                    // When FFTHelper.sciChart is not null, its axes and series 0 to 3 are updated
                    // in the same channel order.
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[0].Visibility = axisY1.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[0].SeriesColor = WaveHelper.hideColor;
                    }
                    return;
                }
                else if (checkBox.IsChecked == true && checkBox == this.Hide2)
                {
                    axisY2.Visibility = Visibility.Collapsed;
                    RenderableSeries2.SeriesColor = WaveHelper.hideColor;
                    if (sciChart.RenderableSeries.Count > 4)
                    {
                        sciChart.RenderableSeries[5].SeriesColor = WaveHelper.hideColor;
                    }
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[1].Visibility = axisY2.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[1].SeriesColor = WaveHelper.hideColor;
                    }
                    return;
                }
                else if (checkBox.IsChecked == true && checkBox == this.Hide3)
                {
                    axisY3.Visibility = Visibility.Collapsed;
                    RenderableSeries3.SeriesColor = WaveHelper.hideColor;
                    if (sciChart.RenderableSeries.Count > 4)
                    {
                        sciChart.RenderableSeries[6].SeriesColor = WaveHelper.hideColor;
                    }
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[2].Visibility = axisY3.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[2].SeriesColor = WaveHelper.hideColor;
                    }
                    return;
                }
                else if (checkBox.IsChecked == true && checkBox == this.Hide4)
                {
                    axisY4.Visibility = Visibility.Collapsed;
                    RenderableSeries4.SeriesColor = WaveHelper.hideColor;
                    if (sciChart.RenderableSeries.Count > 4)
                    {
                        sciChart.RenderableSeries[7].SeriesColor = WaveHelper.hideColor;
                    }
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[3].Visibility = axisY4.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[3].SeriesColor = WaveHelper.hideColor;
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("Hide_Checked: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion Hide_Checked

        #region Hide_Unchecked

        /// <summary>
        /// Restores every channel whose box is unchecked, not only the sender's. Its axis becomes
        /// visible and its trace takes the color stored by cmbColor_SelectionChanged, both in this
        /// chart and in an open FFT chart.
        /// </summary>
        private void Hide_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Hide1.IsChecked != true)
                {
                    axisY1.Visibility = Visibility.Visible;
                    RenderableSeries1.SeriesColor = WaveHelper.colorY1;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[0].Visibility = axisY1.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[0].SeriesColor = WaveHelper.colorY1;
                    }
                }
                if (this.Hide2.IsChecked != true)
                {
                    axisY2.Visibility = Visibility.Visible;
                    RenderableSeries2.SeriesColor = WaveHelper.colorY2;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[1].Visibility = axisY2.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[1].SeriesColor = WaveHelper.colorY2;
                    }
                }
                if (this.Hide3.IsChecked != true)
                {
                    axisY3.Visibility = Visibility.Visible;
                    RenderableSeries3.SeriesColor = WaveHelper.colorY3;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[2].Visibility = axisY3.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[2].SeriesColor = WaveHelper.colorY3;
                    }
                }
                if (this.Hide4.IsChecked != true)
                {
                    axisY4.Visibility = Visibility.Visible;
                    RenderableSeries4.SeriesColor = WaveHelper.colorY4;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[3].Visibility = axisY4.Visibility;//快速变换波形   
                        FFTHelper.sciChart.RenderableSeries[3].SeriesColor = WaveHelper.colorY4;
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("Hide_Unchecked: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion Hide_Unchecked

        #region GetMinMaxVisible
        /// <summary>
        /// Computes per-channel min, max, mean and RMS over the history samples with x between x1
        /// and x2 inclusive. The scan stops at the first x beyond the upper bound, so it depends on
        /// listX being ascending. With no history, the result keeps the values new MinMaxVisible()
        /// starts with.
        /// </summary>
        public MinMaxVisible GetMinMaxVisible(double x1, double x2)
        {
            double t;
            // The swap lets callers pass the two bounds in either order.
            if (x1 > x2)
            {
                t = x1;
                x1 = x2;
                x2 = t;
            }
            MinMaxVisible mpv = new MinMaxVisible();
            try
            {
                if (WaveHelper.listX.Count > 0)
                {
                    for (int i = 0; i < WaveHelper.listX.Count; i++)
                    {
                        // Early exit: every later sample has a larger x.
                        if (WaveHelper.listX[i] > x2)
                        {
                            break;
                        }
                        if (WaveHelper.listX[i] >= x1 && WaveHelper.listX[i] <= x2)
                        {
                            // The first sample in range seeds min and max, so neither starts from
                            // a default value.
                            if (mpv.count == 0)
                            {
                                mpv.minY1 = WaveHelper.listY1[i];
                                mpv.maxY1 = WaveHelper.listY1[i];
                                mpv.minY2 = WaveHelper.listY2[i];
                                mpv.maxY2 = WaveHelper.listY2[i];
                                mpv.minY3 = WaveHelper.listY3[i];
                                mpv.maxY3 = WaveHelper.listY3[i];
                                mpv.minY4 = WaveHelper.listY4[i];
                                mpv.maxY4 = WaveHelper.listY4[i];
                            }
                            if (mpv.minY1 > WaveHelper.listY1[i])
                            {
                                mpv.minY1 = WaveHelper.listY1[i];
                            }
                            if (mpv.maxY1 < WaveHelper.listY1[i])
                            {
                                mpv.maxY1 = WaveHelper.listY1[i];
                            }
                            if (mpv.minY2 > WaveHelper.listY2[i])
                            {
                                mpv.minY2 = WaveHelper.listY2[i];
                            }
                            if (mpv.maxY2 < WaveHelper.listY2[i])
                            {
                                mpv.maxY2 = WaveHelper.listY2[i];
                            }
                            if (mpv.minY3 > WaveHelper.listY3[i])
                            {
                                mpv.minY3 = WaveHelper.listY3[i];
                            }
                            if (mpv.maxY3 < WaveHelper.listY3[i])
                            {
                                mpv.maxY3 = WaveHelper.listY3[i];
                            }
                            if (mpv.minY4 > WaveHelper.listY4[i])
                            {
                                mpv.minY4 = WaveHelper.listY4[i];
                            }
                            if (mpv.maxY4 < WaveHelper.listY4[i])
                            {
                                mpv.maxY4 = WaveHelper.listY4[i];
                            }
                            mpv.sumY1 += WaveHelper.listY1[i];
                            mpv.sumY2 += WaveHelper.listY2[i];
                            mpv.sumY3 += WaveHelper.listY3[i];
                            mpv.sumY4 += WaveHelper.listY4[i];
                            // Sums of squares feed the RMS. Example: samples 3 and -4 give a mean
                            // of -0.5 and an RMS of sqrt((9 + 16) / 2), about 3.54.
                            mpv.fsumY1 += WaveHelper.listY1[i] * WaveHelper.listY1[i];
                            mpv.fsumY2 += WaveHelper.listY2[i] * WaveHelper.listY2[i];
                            mpv.fsumY3 += WaveHelper.listY3[i] * WaveHelper.listY3[i];
                            mpv.fsumY4 += WaveHelper.listY4[i] * WaveHelper.listY4[i];
                            mpv.count += 1;
                        }
                    }
                    // The count guard gives an average and RMS of 0 when no point is in range.
                    mpv.avgY1 = mpv.sumY1 / (mpv.count == 0 ? 1 : mpv.count);
                    mpv.avgY2 = mpv.sumY2 / (mpv.count == 0 ? 1 : mpv.count);
                    mpv.avgY3 = mpv.sumY3 / (mpv.count == 0 ? 1 : mpv.count);
                    mpv.avgY4 = mpv.sumY4 / (mpv.count == 0 ? 1 : mpv.count);
                    mpv.rmsY1 = Math.Sqrt(mpv.fsumY1 / (mpv.count == 0 ? 1 : mpv.count));
                    mpv.rmsY2 = Math.Sqrt(mpv.fsumY2 / (mpv.count == 0 ? 1 : mpv.count));
                    mpv.rmsY3 = Math.Sqrt(mpv.fsumY3 / (mpv.count == 0 ? 1 : mpv.count));
                    mpv.rmsY4 = Math.Sqrt(mpv.fsumY4 / (mpv.count == 0 ? 1 : mpv.count));
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("GetMinMaxVisible: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
            return mpv;
        }

        #endregion GetMinMaxVisible

        #region IsExistsPointsInDiagramVisible  
        /// <summary>
        /// Reports whether any history sample inside the visible X range has a channel value
        /// strictly between the axis minimum and maximum. The scan returns false at the first x
        /// past the right edge, so it relies on ascending x. Values lying exactly on an axis bound
        /// do not count.
        /// </summary>
        public bool IsExistsPointsInDiagramVisible(List<double> listY, NumericAxis axisY)
        {
            try
            {
                double lastX = Convert.ToDouble(axisX.VisibleRange.Max);
                double fistX = Convert.ToDouble(axisX.VisibleRange.Min);
                double maxY = Convert.ToDouble(axisY.VisibleRange.Max);
                double minY = Convert.ToDouble(axisY.VisibleRange.Min);

                for (int i = 0; i < WaveHelper.listX.Count; i++)
                {
                    if (WaveHelper.listX[i] > lastX)
                    {
                        return false;
                    }
                    // listY is indexed with the same i as listX, so it must be one of the history
                    // lists aligned with it.
                    if ((WaveHelper.listX[i] >= fistX && WaveHelper.listX[i] <= lastX) && (listY[i] > minY && listY[i] < maxY))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("IsExistsPointsInDiagramVisible: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
            return false;
        }

        #endregion IsExistsPointsInDiagramVisible

        #region AutoAdjust_Click
        /// <summary>
        /// Rescales one channel's Y axis, picked by which automatic adjust button sent the click,
        /// to fit the samples in the visible X range. If the data span is smaller than the axis
        /// span, the axis keeps its span and is centered on the middle of the data. Otherwise the
        /// first combo item larger than twice the data span becomes the new span. A channel with no
        /// history is left alone, and so is an axis when no item is large enough.
        /// </summary>
        private void AutoAdjust_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                MinMaxVisible mpv = GetMinMaxVisible(Convert.ToDouble(axisX.VisibleRange.Min), Convert.ToDouble(axisX.VisibleRange.Max));
                // avg is redefined here as the midpoint between min and max, so centering follows
                // the extremes rather than the mean. Example: min 2 and max 8 give 5.
                mpv.avgY1 = mpv.minY1 + (mpv.maxY1 - mpv.minY1) / 2;
                mpv.avgY2 = mpv.minY2 + (mpv.maxY2 - mpv.minY2) / 2;
                mpv.avgY3 = mpv.minY3 + (mpv.maxY3 - mpv.minY3) / 2;
                mpv.avgY4 = mpv.minY4 + (mpv.maxY4 - mpv.minY4) / 2;
                if (button == autoAdjust1)
                {
                    if (WaveHelper.listY1.Count > 0)
                    {
                        // Both spans are rounded to 15 decimals, so tiny floating-point
                        // differences do not decide which branch runs.
                        if (Math.Round(mpv.maxY1 - mpv.minY1, 15) < Math.Round(Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min), 15))
                        {
                            axisY1.VisibleRange.SetMinMax((mpv.avgY1 - (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 2), (mpv.avgY1 + (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 2));
                        }
                        else
                        {
                            foreach (object item in cmbCellY1.Items)
                            {
                                // Example: data from 2 to 8 on an axis with a span of 4 skips the
                                // first branch. Twice the data span is 12, so with 1-2-5 items the
                                // first larger one is 20, and the axis becomes -5 to 15.
                                if ((Convert.ToDouble(item) > ((mpv.maxY1 - mpv.minY1) * 2)))
                                {
                                    axisY1.VisibleRange.SetMinMax((mpv.avgY1 - (Convert.ToDouble(item) / 2)), (mpv.avgY1 + (Convert.ToDouble(item) / 2)));
                                    Convert.ToDouble(axisY1.VisibleRange.Max);
                                    Convert.ToDouble(axisY1.VisibleRange.Min);
                                    // The combo text follows the new span, so the Y scale box
                                    // shows it.
                                    cmbCellY1.Text = Convert.ToDouble(item).ToString();
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (button == autoAdjust2)
                {
                    if (WaveHelper.listY2.Count > 0)
                    {
                        if (Math.Round(mpv.maxY2 - mpv.minY2, 15) < Math.Round(Convert.ToDouble(axisY2.VisibleRange.Max) - Convert.ToDouble(axisY2.VisibleRange.Min), 15))
                        {
                            axisY2.VisibleRange.SetMinMax((mpv.avgY2 - (Convert.ToDouble(axisY2.VisibleRange.Max) - Convert.ToDouble(axisY2.VisibleRange.Min)) / 2), (mpv.avgY2 + (Convert.ToDouble(axisY2.VisibleRange.Max) - Convert.ToDouble(axisY2.VisibleRange.Min)) / 2));
                        }
                        else
                        {
                            foreach (object item in cmbCellY2.Items)
                            {
                                if ((Convert.ToDouble(item) > ((mpv.maxY2 - mpv.minY2) * 2)))
                                {
                                    axisY2.VisibleRange.SetMinMax((mpv.avgY2 - (Convert.ToDouble(item) / 2)), (mpv.avgY2 + (Convert.ToDouble(item) / 2)));
                                    Convert.ToDouble(axisY2.VisibleRange.Max);
                                    Convert.ToDouble(axisY2.VisibleRange.Min);
                                    cmbCellY2.Text = Convert.ToDouble(item).ToString();
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (button == autoAdjust3)
                {
                    if (WaveHelper.listY3.Count > 0)
                    {
                        if (Math.Round(mpv.maxY3 - mpv.minY3, 15) < Math.Round(Convert.ToDouble(axisY3.VisibleRange.Max) - Convert.ToDouble(axisY3.VisibleRange.Min), 15))
                        {
                            axisY3.VisibleRange.SetMinMax((mpv.avgY3 - (Convert.ToDouble(axisY3.VisibleRange.Max) - Convert.ToDouble(axisY3.VisibleRange.Min)) / 2), (mpv.avgY3 + (Convert.ToDouble(axisY3.VisibleRange.Max) - Convert.ToDouble(axisY3.VisibleRange.Min)) / 2));
                        }
                        else
                        {
                            foreach (object item in cmbCellY3.Items)
                            {
                                if ((Convert.ToDouble(item) > ((mpv.maxY3 - mpv.minY3) * 2)))
                                {
                                    axisY3.VisibleRange.SetMinMax((mpv.avgY3 - (Convert.ToDouble(item) / 2)), (mpv.avgY3 + (Convert.ToDouble(item) / 2)));
                                    Convert.ToDouble(axisY3.VisibleRange.Max);
                                    Convert.ToDouble(axisY3.VisibleRange.Min);
                                    cmbCellY3.Text = Convert.ToDouble(item).ToString();
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (button == autoAdjust4)
                {
                    if (WaveHelper.listY4.Count > 0)
                    {
                        if (Math.Round(mpv.maxY4 - mpv.minY4, 15) < Math.Round(Convert.ToDouble(axisY4.VisibleRange.Max) - Convert.ToDouble(axisY4.VisibleRange.Min), 15))
                        {
                            axisY4.VisibleRange.SetMinMax((mpv.avgY4 - (Convert.ToDouble(axisY4.VisibleRange.Max) - Convert.ToDouble(axisY4.VisibleRange.Min)) / 2), (mpv.avgY4 + (Convert.ToDouble(axisY4.VisibleRange.Max) - Convert.ToDouble(axisY4.VisibleRange.Min)) / 2));
                        }
                        else
                        {
                            foreach (object item in cmbCellY4.Items)
                            {
                                if ((Convert.ToDouble(item) > ((mpv.maxY4 - mpv.minY4) * 2)))
                                {
                                    axisY4.VisibleRange.SetMinMax((mpv.avgY4 - (Convert.ToDouble(item) / 2)), (mpv.avgY4 + (Convert.ToDouble(item) / 2)));
                                    Convert.ToDouble(axisY4.VisibleRange.Max);
                                    Convert.ToDouble(axisY4.VisibleRange.Min);
                                    cmbCellY4.Text = Convert.ToDouble(item).ToString();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("AutoAdjust_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion AutoAdjust_Click

        #region cmbCellY_SelectionChanged

        /// <summary>
        /// Centers a channel's Y axis on the mean of the visible samples, using the span selected
        /// in its combo. A null event marks the initial call from CreateDataSetAndSeries: the saved
        /// span is read, with empty becoming "10", Common.GetNumList builds the item list around
        /// it, and the middle item is selected.
        /// </summary>
        private void cmbCellY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cmbCellY = sender as ComboBox;
				if (e == null)
				{
					double cellyValue = 0;
					string text = "";
					text = Ini.Read(className + "." + cmbCellY.Name);
					text = (text == "" ? "10" : text);
					if (double.TryParse(text, out cellyValue))
					{
						List<double> nums = Common.GetNumList(cellyValue, cellyValue);
						cmbCellY.ItemsSource = nums;
						cmbCellY.SelectedIndex = nums.Count / 2;
					}
				}

                // With no selected item the span is 0, which collapses the axis onto the mean.
                string textNow = cmbCellY.SelectedItem == null ? "0" : cmbCellY.SelectedItem.ToString();
                double value = Convert.ToDouble(textNow);
                // Uses the true mean from GetMinMaxVisible, unlike AutoAdjust_Click, which centers
                // on the midpoint. Example: a mean of 3 and a span of 10 give -2 to 8. With no
                // data, the mean stays at its starting value.
                MinMaxVisible mpv = GetMinMaxVisible(Convert.ToDouble(axisX.VisibleRange.Min), Convert.ToDouble(axisX.VisibleRange.Max));
                if (cmbCellY == cmbCellY1)
                {
                    axisY1.VisibleRange.SetMinMax((mpv.avgY1 - value / 2), (mpv.avgY1 + value / 2));
                    return;
                }else if (cmbCellY == cmbCellY2)
                {
                    axisY2.VisibleRange.SetMinMax((mpv.avgY2 - value / 2), (mpv.avgY2 + value / 2));
                    return;
                }else if (cmbCellY == cmbCellY3)
                {
                    axisY3.VisibleRange.SetMinMax((mpv.avgY3 - value / 2), (mpv.avgY3 + value / 2));
                    return;
                }else if (cmbCellY == cmbCellY4)
                {
                    axisY4.VisibleRange.SetMinMax((mpv.avgY4 - value / 2), (mpv.avgY4 + value / 2));
                    return;
                }

            }
            catch (Exception ex)
            {
                Ini.WriteLog("cmbCellY_SelectionChanged: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion cmbCellY_SelectionChanged

        #region LongClickTimer_Tick

        /// <summary>
        /// While an arrow image is held, shifts the matching Y axis by a 25th of its major tick
        /// spacing on each tick. Up images subtract, moving the range down so the trace rises on
        /// screen; down images add. Example: a MajorDelta of 2 moves the range 0.08 per 20 ms tick,
        /// which is 4 units per second.
        /// </summary>
        private void LongClickTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (WaveHelper.image == btnDataUp1)
                {
                    axisY1.VisibleRange.SetMinMax(Convert.ToDouble(axisY1.VisibleRange.Min) - axisY1.MajorDelta / 25, Convert.ToDouble(axisY1.VisibleRange.Max) - axisY1.MajorDelta / 25);
                }
                if (WaveHelper.image == btnDataDown1)
                {
                    axisY1.VisibleRange.SetMinMax(Convert.ToDouble(axisY1.VisibleRange.Min) + axisY1.MajorDelta / 25, Convert.ToDouble(axisY1.VisibleRange.Max) + axisY1.MajorDelta / 25);
                }
                if (WaveHelper.image == btnDataUp2)
                {
                    axisY2.VisibleRange.SetMinMax(Convert.ToDouble(axisY2.VisibleRange.Min) - axisY2.MajorDelta / 25, Convert.ToDouble(axisY2.VisibleRange.Max) - axisY2.MajorDelta / 25);
                }
                if (WaveHelper.image == btnDataDown2)
                {
                    axisY2.VisibleRange.SetMinMax(Convert.ToDouble(axisY2.VisibleRange.Min) + axisY2.MajorDelta / 25, Convert.ToDouble(axisY2.VisibleRange.Max) + axisY2.MajorDelta / 25);
                }
                if (WaveHelper.image == btnDataUp3)
                {
                    axisY3.VisibleRange.SetMinMax(Convert.ToDouble(axisY3.VisibleRange.Min) - axisY3.MajorDelta / 25, Convert.ToDouble(axisY3.VisibleRange.Max) - axisY3.MajorDelta / 25);
                }
                if (WaveHelper.image == btnDataDown3)
                {
                    axisY3.VisibleRange.SetMinMax(Convert.ToDouble(axisY3.VisibleRange.Min) + axisY3.MajorDelta / 25, Convert.ToDouble(axisY3.VisibleRange.Max) + axisY3.MajorDelta / 25);
                }
                if (WaveHelper.image == btnDataUp4)
                {
                    axisY4.VisibleRange.SetMinMax(Convert.ToDouble(axisY4.VisibleRange.Min) - axisY4.MajorDelta / 25, Convert.ToDouble(axisY4.VisibleRange.Max) - axisY4.MajorDelta / 25);
                }
                if (WaveHelper.image == btnDataDown4)
                {
                    axisY4.VisibleRange.SetMinMax(Convert.ToDouble(axisY4.VisibleRange.Min) + axisY4.MajorDelta / 25, Convert.ToDouble(axisY4.VisibleRange.Max) + axisY4.MajorDelta / 25);
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("LongClickTimer_Tick: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion LongClickTimer_Tick

        #region btnDataUpDownChange_MouseDown

        /// <summary>
        /// Starts the repeat on mouse down. The pressed image is stored in WaveHelper.image for
        /// LongClickTimer_Tick, the repeat timer starts, and MouseLeave is hooked, so dragging off
        /// the image stops the repeat just as a release does.
        /// </summary>
        private void btnDataUpDownChange_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WaveHelper.image = sender as System.Windows.Controls.Image;
            WaveHelper.LongClickTimer.IsEnabled = true;
            WaveHelper.image.MouseLeave += btnDataUpDownChange_MouseLeave;
        }

        /// <summary>
        /// Leaving the image ends the repeat through the release handler, which also removes this
        /// hook.
        /// </summary>
        private void btnDataUpDownChange_MouseLeave(object sender, MouseEventArgs e)
        {
            btnDataUpDownChange_MouseUp(null, null);
        }

        #endregion btnDataUpDownChange_MouseDown

        #region btnDataUpDownChange_MouseUp

        private void btnDataUpDownChange_MouseUp(object sender, MouseButtonEventArgs e)
        {
            WaveHelper.LongClickTimer.IsEnabled = false;
            // The unhook pairs with the hook in MouseDown; WaveHelper.image is the pressed image,
            // or null when no arrow was pressed yet.
            if (WaveHelper.image != null)
                WaveHelper.image.MouseLeave -= btnDataUpDownChange_MouseLeave;
        }

        #endregion btnDataUpDownChange_MouseUp

        #region cmbColor_SelectionChanged

        /// <summary>
        /// Applies a color picked in one of the color combos. Items are PropertyInfo entries whose
        /// Name is a color name that BrushConverter and ColorConverter accept. For a channel, the
        /// color is stored in WaveHelper for Hide_Unchecked, put on the trace only when the channel
        /// is not hidden, and always put on the axis line and tick labels. The background combo
        /// colors the chart and the Y1 axis bands. With no selection, the Items lookup throws and
        /// the error is logged.
        /// </summary>
        private void cmbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cmbColor = sender as ComboBox;
                object item = cmbColor.Items[cmbColor.SelectedIndex];
                string colorName = (item as PropertyInfo).Name;
                Brush brush = (Brush)new BrushConverter().ConvertFromString(colorName);
                if (cmbColor == cmbColor1)
                {
                    WaveHelper.colorY1 = (System.Windows.Media.Color)ColorConverter.ConvertFromString(colorName);
                    if (Hide1.IsChecked != true)
                    {
                        RenderableSeries1.SeriesColor = WaveHelper.colorY1;
                    }

                    axisY1.BorderBrush = brush;    //Y1的Y轴线颜色
                    axisY1.TickTextBrush = brush;
                }
                else if (cmbColor == cmbColor2)
                {
                    WaveHelper.colorY2 = (System.Windows.Media.Color)ColorConverter.ConvertFromString(colorName);
                    if (Hide2.IsChecked != true)
                    {
                        RenderableSeries2.SeriesColor = WaveHelper.colorY2;
                    }
                    axisY2.BorderBrush = brush;
                    axisY2.TickTextBrush = brush;
                }
                else if (cmbColor == cmbColor3)
                {
                    WaveHelper.colorY3 = (System.Windows.Media.Color)ColorConverter.ConvertFromString(colorName);
                    if (Hide3.IsChecked != true)
                    {
                        RenderableSeries3.SeriesColor = WaveHelper.colorY3;
                    }
                    axisY3.BorderBrush = brush;
                    axisY3.TickTextBrush = brush;
                }
                else if (cmbColor == cmbColor4)
                {
                    WaveHelper.colorY4 = (System.Windows.Media.Color)ColorConverter.ConvertFromString(colorName);
                    if (Hide4.IsChecked != true)
                    {
                        RenderableSeries4.SeriesColor = WaveHelper.colorY4;
                    }
                    axisY4.BorderBrush = brush;
                    axisY4.TickTextBrush = brush;
                }
                else if (cmbColor == cmbWaveBgColor)
                {
                    sciChart.Background = brush;//sciChart背景
                    // The band fill needs a Color, which is taken from the solid brush built
                    // above.
                    axisY1.AxisBandsFill = ((SolidColorBrush)brush).Color;

                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("cmbColor_SelectionChanged: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion cmbColor_SelectionChanged

        #region EachXCell_DropDownOpened
        /// <summary>
        /// Rebuilds the X span choices. Starting from WaveHelper.freq scaled by a power of ten from
        /// Common.len, it steps upward and keeps values that are round at their own magnitude and
        /// multiples of the current base. The first kept value becomes the step, and the base is
        /// rescaled whenever Common.len changes. The current text and the last history x are then
        /// added, zeros dropped, and the list sorted and deduplicated before the text is restored.
        /// </summary>
        private void EachXCell_DropDownOpened(object sender, EventArgs e)		// 下拉选项的方法
		{
            try
            {
                double val = Common.ToDouble(EachXCell.Text);//保留下拉选项当前选中的值
                WaveHelper.cmbListX.Clear();
                double lastXCurrent;
                double FreqXValTick = WaveHelper.freq;
                // Compares a sample count with a span. While there are fewer history samples than
                // wiX, the limit is wiX; otherwise it is the last history x.
                if (WaveHelper.listX.Count < WaveHelper.wiX)
                {
                    lastXCurrent = WaveHelper.wiX;
                }
                else
                {
                    lastXCurrent = WaveHelper.listX.Last();
                }

                double msFrequent = WaveHelper.freq;
                // freq is tbFreq times 0.125, the same value as TimeTick;
                // EachXCell_SelectionChanged sets it.
                double currentX = WaveHelper.freq * Math.Ceiling(Math.Pow(10.0, Common.len(WaveHelper.freq) - 1.0));
                int len = Common.len(WaveHelper.freq);//频率的位数

                for (; currentX <= lastXCurrent;)   // 当前频率 小于或等于 过往X轴频率 进行if判断后相加       
                {
                    #region 通过比较值，数据小于一千取十的倍数，大于一千取一百的倍数，最大值及数据长度为显示刻度值
                    // An entry is kept when it divides evenly both by 10 to the power
                    // Common.len(currentX) - 2 and by the current base FreqXValTick.
                    if ((currentX % Math.Pow(10.0, Common.len(currentX) - 2) == 0.0) && (currentX % FreqXValTick == 0))
                    {
                        WaveHelper.cmbListX.Add(currentX);

                        // The first kept value becomes the step for the rest of the loop, so every
                        // later candidate is a multiple of it.
                        if (WaveHelper.cmbListX.Count == 1)
                        {
                            msFrequent = currentX;
                        }
                        if (len != Common.len(currentX))
                        {
                            FreqXValTick = msFrequent * Math.Pow(10.0, Common.len(currentX) - 2);
                            len = Common.len(currentX);
                        }
                    }
                    #endregion

                    currentX += msFrequent;
                }
                WaveHelper.cmbListX.Add(val);
                if (WaveHelper.listX.Count > 0)
                {
                    // The last history x, truncated to an integer, is offered so the span can
                    // cover all captured data.
                    WaveHelper.cmbListX.Add((int)WaveHelper.listX.Last());
                }
                // Zero entries are removed, including a current text that converts to 0.
                WaveHelper.cmbListX.RemoveAll(
                    new Predicate<double>(
                        (double x) =>
                        {
                            return x == 0;
                        }
                    )
                );
                WaveHelper.cmbListX.Sort();
                // A new deduplicated list is bound, so WaveHelper.cmbListX itself may still hold
                // repeated values.
                EachXCell.ItemsSource = WaveHelper.cmbListX.Distinct().ToList();          // 去掉重复   
                EachXCell.Text = val.ToString();        // 下拉选项 加载下拉菜单时设置当前的item
            }
            catch (Exception ex)
            {
                Ini.WriteLog("EachXCell_DropDownOpened: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
		}

        #endregion

        #region EachXCell_SelectionChanged

        /// <summary>
        /// Applies the chosen X span. WaveHelper.freq is refreshed from tbFreq, the axis is made
        /// manual, and the span is laid out keeping the right edge when the current maximum exceeds
        /// it, otherwise keeping the left edge. For a user change, the live series get a FIFO
        /// capacity of span / TimeTick capped at maxFifoSize and are refilled from the history, and
        /// AutoAdjust_Click rescales any channel with nothing visible. While sampling, automatic X
        /// ranging is turned back on.
        /// </summary>
        private void EachXCell_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            try
            {
                WaveHelper.freq = Common.ToDouble(tbFreq.Text) * 0.125;
                ComboBox cmb = sender as ComboBox;
                axisX.AutoRange = AutoRange.Never;
                if (e == null)    //e==null 表示加载时e就是null
                {
                    double defaultCell = WaveHelper.freq * 1000;
                    List<double> nums = Common.GetNumList(defaultCell, defaultCell);
                    cmb.ItemsSource = nums;
                    WaveHelper.wiX = Convert.ToDouble(cmb.SelectedValue);     //默认控件值（double x轴的刻度值）
                }
                WaveHelper.wiX = EachXCell.SelectedItem == null ? WaveHelper.wiX : Convert.ToDouble(EachXCell.SelectedItem.ToString());
                if (Convert.ToDouble(axisX.VisibleRange.Max) > WaveHelper.wiX)
                {
                    // Example: an axis of 0 to 3000 and a chosen span of 1000 give 2000 to 3000,
                    // while an axis of 0 to 500 with the same span gives 0 to 1000.
                    axisX.VisibleRange.SetMinMax(Convert.ToDouble(axisX.VisibleRange.Max) - WaveHelper.wiX, Convert.ToDouble(axisX.VisibleRange.Max));
                }
                else
                {
                    axisX.VisibleRange.SetMinMax(Convert.ToDouble(axisX.VisibleRange.Min), Convert.ToDouble(axisX.VisibleRange.Min) + WaveHelper.wiX);
                }
                // wiX takes the span the axis actually applied.
                WaveHelper.wiX = Common.ToDouble(axisX.VisibleRange.Diff);
                if (e != null)    //显示更新过程
                {
                    // Example: a span of 1000 and TimeTick 0.5 give a capacity of 2000, as long as
                    // that does not exceed maxFifoSize.
                    if (WaveHelper.wiX / WaveHelper.TimeTick <= WaveHelper.maxFifoSize)
                    {
                        WaveHelper.series1.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                        WaveHelper.series2.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                        WaveHelper.series3.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                        WaveHelper.series4.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                    }
                    else
                    {
                        WaveHelper.series1.FifoCapacity = WaveHelper.maxFifoSize;
                        WaveHelper.series2.FifoCapacity = WaveHelper.maxFifoSize;
                        WaveHelper.series3.FifoCapacity = WaveHelper.maxFifoSize;
                        WaveHelper.series4.FifoCapacity = WaveHelper.maxFifoSize;
                    }
                    if (WaveHelper.listX.Count > 0)
                    {
                        // Refilling from the history lists lets a wider span show older samples
                        // that the smaller FIFO had dropped.
                        WaveHelper.series1.Append(WaveHelper.listX, WaveHelper.listY1);
                        WaveHelper.series2.Append(WaveHelper.listX, WaveHelper.listY2);
                        WaveHelper.series3.Append(WaveHelper.listX, WaveHelper.listY3);
                        WaveHelper.series4.Append(WaveHelper.listX, WaveHelper.listY4);
                    }
                    // Channels left with no point inside their Y range are rescaled automatically.
                    if (!IsExistsPointsInDiagramVisible(WaveHelper.listY1, axisY1))
                    {
                        AutoAdjust_Click(autoAdjust1, null);
                    }
                    if (!IsExistsPointsInDiagramVisible(WaveHelper.listY2, axisY2))
                    {
                        AutoAdjust_Click(autoAdjust2, null);
                    }
                    if (!IsExistsPointsInDiagramVisible(WaveHelper.listY3, axisY3))
                    {
                        AutoAdjust_Click(autoAdjust3, null);
                    }
                    if (!IsExistsPointsInDiagramVisible(WaveHelper.listY4, axisY4))
                    {
                        AutoAdjust_Click(autoAdjust4, null);
                    }
                }
                if (WaveHelper.waveTimer.IsEnabled)  //开始采样能自动更新 
                {
                    axisX.AutoRange = AutoRange.Always;
                }


            }
            catch (Exception ex)
            {
                Ini.WriteLog("EachXCell_SelectionChanged：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion EachXCell_SelectionChanged

        #region cmbPara_SelectionChanged
        /// <summary>
        /// Keeps a channel combo's text, its axis title and its saved index in step with the
        /// selection, falling back to the first item when nothing is selected. The index is written
        /// to Ini at once rather than only on window close. Errors are logged and also shown in a
        /// message box.
        /// </summary>
        private void cmbPara_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cmbPara = sender as ComboBox;

                // With no items at all, Items[0] throws, and the catch reports it.
                cmbPara.Text = cmbPara.SelectedItem == null ? cmbPara.Items[0].ToString() : cmbPara.SelectedItem.ToString();

                if (cmbPara == cmbPara1)
                {
                    axisY1.AxisTitle = cmbPara.Text;      
                }
                if (cmbPara == cmbPara2)
                {
                    axisY2.AxisTitle = cmbPara.Text;      
                }
                if (cmbPara == cmbPara3)
                {
                    axisY3.AxisTitle = cmbPara.Text;      
                }
                if (cmbPara == cmbPara4)
                {
                    axisY4.AxisTitle = cmbPara.Text;        
                }

                Ini.Write(className + "." + cmbPara.Name, cmbPara.SelectedIndex.ToString());    //切换通道动态写入波形界面

            }
            catch (Exception ex)
            {
                Ini.WriteLog("cmbPara_SelectionChanged: " + ex.Message + "\t" + DateTime.Now.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        #endregion cmbPara_SelectionChanged

        #region EnableZoom_Click  Enable the mouse zoom

        /// <summary>
        /// Toggles rubber-band zoom, and turning it on turns pan off, so at most one of the two
        /// mouse modes is active. A blue fill and border mark the active button; transparent white
        /// marks the inactive one.
        /// </summary>
        private void EnableZoom_Click(object sender, RoutedEventArgs e)
        {
            if (RubberBandModifier.IsEnabled)
            {
                EnableZoom.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                EnableZoom.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                RubberBandModifier.IsEnabled = false;
            }
            else
            {
                EnableZoom.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 224, 255));
                EnableZoom.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 153, 255));
                RubberBandModifier.IsEnabled = true;
                EnablePan.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                EnablePan.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                zoomPanModifier.IsEnabled = false;
            }
        }

        #endregion

        #region EnablePan_Click  Enable the mouse pan

        /// <summary>
        /// Pan counterpart of EnableZoom_Click: turning pan on turns rubber-band zoom off.
        /// </summary>
        private void EnablePan_Click(object sender, RoutedEventArgs e)
        {
            if (zoomPanModifier.IsEnabled)
            {
                EnablePan.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                EnablePan.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                zoomPanModifier.IsEnabled = false;
            }
            else
            {
                EnablePan.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 224, 255));
                EnablePan.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 153, 255));
                zoomPanModifier.IsEnabled = true;
                EnableZoom.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                EnableZoom.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                RubberBandModifier.IsEnabled = false;
            }
        }

        #endregion
        #region AxisCrossHair_Click  Enable the axis cross hair

        /// <summary>
        /// Crosshair and rollover exclude each other in the same way: turning the crosshair on
        /// turns rollover off, while turning it off leaves rollover unchanged.
        /// </summary>
        private void AxisCrossHair_Click(object sender, RoutedEventArgs e)
        {
            if (!CrossHairModifier.IsEnabled)
            {
                AxisCrossHair.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 224, 255));
                AxisCrossHair.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 153, 255));
                CrossHairModifier.IsEnabled = true;
                Rollover.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                Rollover.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                rolloverModifier.IsEnabled = false;
            }
            else
            {
                AxisCrossHair.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                AxisCrossHair.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                CrossHairModifier.IsEnabled = false;
            }
        }
        #endregion

        #region Rollover_Click  Enable the line rollover
        /// <summary>
        /// Turning rollover on turns the crosshair off; turning it off leaves the crosshair
        /// unchanged.
        /// </summary>
        private void Rollover_Click(object sender, RoutedEventArgs e)
        {
            if (!rolloverModifier.IsEnabled)
            {
                Rollover.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 194, 224, 255));
                Rollover.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 153, 255));
                rolloverModifier.IsEnabled = true;
                AxisCrossHair.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                AxisCrossHair.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                CrossHairModifier.IsEnabled = false;
            }
            else
            {
                Rollover.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                Rollover.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 255, 255, 255));
                rolloverModifier.IsEnabled = false;
            }
        }

        #endregion

        #region ZoomToExtents_Click  Ensure that all waves are displayed scaled to the diagram
        /// <summary>
        /// Zooms all axes to fit every series, animated over 500 ms.
        /// </summary>
        private void ZoomToExtents_Click(object sender, RoutedEventArgs e)
        {
            sciChart.AnimateZoomExtents(TimeSpan.FromMilliseconds(500));
        }
        #endregion
        #region ToolBar_Loaded  Set toolbar

        /// <summary>
        /// Hides the toolbar's overflow area and removes the margin of the main panel border by
        /// looking up those named parts in the ToolBar template. If the template lacks a part, that
        /// step is skipped.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;  //最右侧隐藏的部分设置为不可见

            FrameworkElement element1 = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (element1 != null)
            {
                element1.Visibility = Visibility.Collapsed;
            }

            FrameworkElement element2 = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (element2 != null)
            {
                element2.Margin = new Thickness(0, 0, 0, 0);
            }
        }
        #endregion
    }
}
