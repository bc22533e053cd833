/*
 * A connection window that searches serial ports for a drive by polling on a 0.2 s
 * DispatcherTimer. Construction builds portCfg, a queue of port and baud-rate candidates, with the
 * last-used port and rate moved to the front. Each Timer tick advances a progress bar and then
 * either opens the next candidate (portOpen) or, once one is open (connectFlag), sends Modbus read
 * probes (deviceConnect). A successful reply arrives in ackState, which stops Timer and marks
 * MainWindow.DeviceConnextState. The window then closes directly or through winTimer, so it stays
 * up at least 1.5 s from creation. Closing without a found drive closes the Modbus and serial
 * links again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.IO.Ports;
using Servo.WPF.Comnunication;
using System.Threading;
using System.Diagnostics;
using System.Windows.Interop;
using MessageBox = System.Windows.MessageBox;

namespace Servo.WPF
{
    /// <summary>
    /// DeviceConnect.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceConnect : Window
    {
        /// <summary>
        /// Static, so ports gathered by one window carry over to the next instance. Duplicates are
        /// removed with Distinct after each AddRange.
        /// </summary>
        public static List<String> ListPort = new List<String>();
        /// <summary>
        /// Candidates are taken from index 0, and each one is removed after its single open
        /// attempt.
        /// </summary>
        List<PortPara> portCfg;
        /// <summary>
        /// Probe step counter for the current open port. It is reset to 0 each time a port opens.
        /// </summary>
        int count = 0;
        DispatcherTimer Timer;
        DispatcherTimer winTimer;
        Stopwatch watch;
        private double _barValue = 0;
        /// <summary>
        /// false while candidates are still being opened; true once a port is open and probing has
        /// begun.
        /// </summary>
        bool connectFlag = false;

        /// <summary>
        /// windosInit must run first because it creates the controls and timers. getPortTab then
        /// fills portCfg from the port and rate lists that windosInit ordered.
        /// </summary>
        public DeviceConnect()
        {
            windosInit();
            OnSetLanguage();
            getPortTab();
        }

        private void windosInit()
        {
            // Must come first: GridDeviceConnect, proBar and the other named controls exist only
            // after InitializeComponent.
            InitializeComponent();
            LanguageHelper.SetLanguage(GridDeviceConnect.Children, this.GetType().Name);
            this.Closing += new System.ComponentModel.CancelEventHandler(DeviceConnect_Closing);
            // A new DispatcherTimer is disabled, and only ackState enables it.
            winTimer = new DispatcherTimer();
            winTimer.Interval = TimeSpan.FromSeconds(0.2);
            winTimer.Tick += new EventHandler(winTimer_tick);
            watch = new Stopwatch();
            // Both the 1.5 s minimum display time and the 5 s check in ackState are measured from
            // this point.
            watch.Start();

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.2);
            Timer.Tick += new EventHandler(tick);
            Timer.IsEnabled = true;
            // Reset so the window counts as failed unless ackState later sets it to true.
            MainWindow.DeviceConnextState = false;

            //检索出串口
            string portStr = Ini.Read("PortSeting.COM_PortComText");
            string[] port = SerialPort.GetPortNames();
            ListPort.AddRange(port);

            // Inserting the saved port at index 0 and then taking Distinct keeps only its first
            // occurrence. For example, ports [COM1, COM3] with COM3 saved give [COM3, COM1, COM3],
            // then [COM3, COM1]. A saved port that is not present is not added.
            if (ListPort.Contains(portStr))
            {
                ListPort.Insert(0, portStr);
            }//把之前选中的com口放第一位置
            ListPort = ListPort.Distinct().ToList();

            int bandrate = Common.ToInt(Ini.Read("PortSeting.COM_BandrateComText"));//在配置文件读取上次使用的波特率
            // A missing or zero setting falls back to 115200, which is then moved to the front of
            // the rate list the same way.
            bandrate = (bandrate == 0 ? 115200 : bandrate);//如果配置文件可读取的波特率为空或为0，则使用115200
            PortSeting.bandrate.Insert(0, bandrate);//把之前选中的波特率放第一位置
            PortSeting.bandrate = PortSeting.bandrate.Distinct().ToList();
        }

        /// <summary>
        /// Once the watch passes 1500 ms, the drive counts as found and the window closes. Until
        /// then, each 0.2 s tick steps the bar by one and wraps from 100 back to 0.
        /// </summary>
        private void winTimer_tick(object sender, EventArgs e)
        {
            if (watch.ElapsedMilliseconds > 1500)
            {
                MainWindow.DeviceConnextState = true;
                watch.Stop();
                winTimer.IsEnabled = false;
                Close();
            }
            proBar.Dispatcher.Invoke(new Action(() =>
            {
                if (proBar.Value < 100)
                    proBar.Value++;
                else proBar.Value = 0;
            }));
        }

        /// <summary>
        /// 自动搜索动画--关闭连接
        /// </summary>
        public void ConnectClose()
        {
            // Closes the Modbus and serial links first, then the window. The Closing handler runs
            // after this as well.
            COM_Seting.Visibility = Visibility.Visible;
            Search_Cancel.Margin = new Thickness(31, 122, 0, 0);

            ModbusCommand.close();
            Newsletter.close();
            this.Close();
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("DeviceConnect.DeviceConnect");
            LanguageHelper.SetLanguage(GridDeviceConnect.Children, this.GetType().Name);
        }

        /// <summary>
        /// Searches only the supplied configuration and skips getPortTab. OnSetLanguage is not
        /// called, so Title is not set from LanguageHelper.
        /// </summary>
        public DeviceConnect(PortPara cfg)
        {
            windosInit();
            portCfg = new List<PortPara>();
            portCfg.Add(cfg);
        }

        /// <summary>
        /// 获取串口参数列表
        /// </summary>
        private void getPortTab()
        {
            // Builds the cross product of ports and rates, with ports in the outer loop, so every
            // rate is tried on one port before the next port. For example, 2 ports and 3 rates
            // give 6 candidates, one opened per tick. Data bits, stop bits and parity are always
            // 8, One and None.
            portCfg = null;
            portCfg = new List<PortPara>();

            //检索出串口
            ListPort.AddRange(SerialPort.GetPortNames());
            ListPort = ListPort.Distinct().ToList();

            // Inserted at index 0 after windosInit's insert, so PortSeting.baudrate (or 115200
            // when it is 0) ends up ahead of the rate windosInit placed first.
            PortSeting.baudrate = (PortSeting.baudrate == 0 ? 115200 : PortSeting.baudrate);
            PortSeting.bandrate.Insert(0, PortSeting.baudrate);
            PortSeting.bandrate = PortSeting.bandrate.Distinct().ToList();
            try
            {
                foreach (string p in ListPort)
                {
                    foreach (int b in PortSeting.bandrate)
                    {
                        portCfg.Add(new PortPara()
                        {
                            port = p,
                            bandrate = b,
                            dataBit = 8,
                            stopBit = StopBits.One,
                            parity = Parity.None
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                abnormal(MsgTip.NoPort);
                Ini.WriteLog("getPortTab: " + ex.Message);
            }
        }

        public double BarValue
        {
            get
            {
                return _barValue;
            }
            set
            {
                // A value of 0 leaves the stored value unchanged, and anything above 100 is
                // clamped. For example, setting 150 stores 100; negative values are stored as
                // given.
                if (value == 0)
                {
                    return;
                }
                if (value > 100)
                {
                    _barValue = 100;
                    return;
                }
                _barValue = value;
            }
        }

        private void ProgressBarGetValue()
        {
            // Runs the same progress and search step as tick, but on a worker thread every 50 ms.
            BackgroundWorker Bgw = new BackgroundWorker();
            Bgw.DoWork += Bgw_DoWork;
            Bgw.RunWorkerAsync();
        }

        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop has no exit condition. Only the proBar update is marshalled to the UI
            // thread, while portOpen and deviceConnect run on the worker.
            while (true)
            {
                Thread.Sleep(50);
                proBar.Dispatcher.Invoke(new Action(() =>
                {
                    if (proBar.Value < 100)
                        proBar.Value++;
                    else proBar.Value = 0;
                }));

                if (!connectFlag)
                {
                    portOpen();
                }
                else
                {
                    deviceConnect();
                }
            }
        }

        /// <summary>
        /// Each tick performs one search step, so n candidates take at least n × 0.2 s to try.
        /// </summary>
        void tick(object sender, EventArgs e)
        {
            proBar.Dispatcher.Invoke(new Action(() =>
            {
                if (proBar.Value < 100)
                    proBar.Value++;
                else proBar.Value = 0;
            }));
            if (!connectFlag)
            {
                portOpen();
            }
            else
            {
                deviceConnect();
            }
        }

        /// <summary>
        /// 设置串口并打开
        /// </summary>
        private void portOpen()
        {
            // An empty queue means every candidate was tried or none existed. abnormal then shows
            // NoEquipment and closes the window.
            if ((portCfg == null) || (portCfg.Count == 0))
            {
                abnormal(MsgTip.NoEquipment);
                return;
            }

            // An empty string from Newsletter.open is treated as a successful open.
            string iRet = Newsletter.open(portCfg[0]);           //设置串口并打开
            this.COM_Port.Content = portCfg[0].port;
            this.COM_Bandrate.Content = portCfg[0].bandrate.ToString();
            if (iRet == "") //打开串口
            {
                count = 0;
                connectFlag = true;     //串口测试是否连接成功,若连接成功尝试读取状态
            }
            // Removed whether or not the open succeeded, so each candidate is tried once. If
            // probing later times out, the next tick moves on to the next entry.
            portCfg.RemoveAt(0);
        }

        private void deviceConnect()
        {
            // Probes go out on counts 0, 2, 4 and 6. At count 7 the port is closed and connectFlag
            // is cleared, so the next tick opens the next candidate. That gives about 8 ticks (1.6
            // s) per port.
            if (count > 6) //计时器
            {
                connectFlag = false;
                ModbusCommand.close();
                Newsletter.close();
            }
            //是否连接设备  读（无）命令测试
            else if (count % 2 == 0)//2次
            {
                // Probes are always sent to device address 1. Replies are delivered to ackState.
                ModbusCommand.addr = 1;
                string iRet = ModbusCommand.read(ackState, 1, 1);
                if (iRet == "Wait")
                {
                    // Cancels the increment below, so the next tick repeats the same even count
                    // and resends the probe.
                    count--;
                }
                else if (iRet != "")
                {
                    // Any other non-empty result is treated as an error message, which is shown
                    // before the window closes.
                    abnormal(iRet);
                }
            }
            count++;
        }

        /// <summary>
        /// 响应
        /// </summary>
        /// <param name="state">返回状态</param>
        /// <param name="regAddr">寄存器地址</param>
        /// <param name="data">数据</param>
        private void ackState(int state, int regAddr, byte[] data)
        {
            // State 0 means the device answered; any other state is ignored and polling goes on
            // until the timeout. A reply after the window closed (Timer null) is passed over.
            if (state == 0 && Timer != null)
            {
                // Stops further search ticks so that no new port is opened after a reply arrives.
                Timer.IsEnabled = false;
                // Before 5 s, closing is left to winTimer, which closes the window once 1.5 s have
                // passed since creation.
                if (watch.ElapsedMilliseconds < 5000)
                {
                    winTimer.IsEnabled = true;
                    return;
                }
                MainWindow.DeviceConnextState = true;
                // Close goes through the window's Dispatcher so that it runs on the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));
            }
        }

        /// <summary>
        /// 按钮监听事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Search_Cancel_Click(object sender, RoutedEventArgs e) //取消
        {
            ConnectClose();
        }
        private void COM_Seting_Click(object sender, RoutedEventArgs e) //手动设置
        {
            // The local variable named PortSeting hides the class of the same name. The
            // manual-settings window is owned by the main window, and the links are closed before
            // this window closes and the new one is shown.
            Window PortSeting = new PortSeting();
            PortSeting.Owner = Application.Current.MainWindow as MainWindow; // 设置主窗体为PortSeting的父窗体
            Servo.WPF.Comnunication.ModbusCommand.close();
            Servo.WPF.Comnunication.Newsletter.close();
            this.Close();


            PortSeting.Show();
        }

        private void abnormal(string str)
        {
            try
            {
                // Timer is stopped before the modal MessageBox so that ticks don't keep opening
                // ports while it is up. Topmost is cleared so the box isn't covered. If Timer is
                // already null after closing, the exception is caught and logged.
                Topmost = false;
                Timer.IsEnabled = false;
                MessageBox.Show(str);
                Close();
            }
            catch (Exception e)
            {
                Ini.WriteLog("GetTabData: " + e.Message);
            }
        }

        void DeviceConnect_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Timer is nulled here, so nothing may touch Timer after the window closes. Closed
            // without a drive found, the window also drops the link it opened.
            Timer.IsEnabled = false;
            // Nulling Timer is what makes ackState ignore replies that arrive after the window has
            // closed.
            Timer = null;
            if (!MainWindow.DeviceConnextState)
            {
                ModbusCommand.close();
                Newsletter.close();
            }
            (Application.Current.MainWindow as MainWindow).Focus();
        }

        /// <summary>
        /// Runs once the window's native handle exists, which is the point where IconHelper can
        /// strip the icon.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

    }

    /// <summary>
    /// One serial configuration tried by the search. The values are passed to Newsletter.open and
    /// shown in the COM_Port and COM_Bandrate labels.
    /// </summary>
    public class PortPara
    {
        public string port { set; get; }
        public int bandrate { set; get; }
        public int dataBit { set; get; }
        public StopBits stopBit { set; get; }
        public Parity parity { set; get; }
    }

}
