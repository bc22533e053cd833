/*
 * Lets the user pick a serial port, baud rate, data bits, stop bits and parity, then opens a
 * DeviceConnect window with them. The constructor first fills the combo boxes with defaults and
 * the current port list, then OnSetLanguage replaces the selections with those saved in the ini
 * file. Closing the window writes the selections back and sets the static baudrate. The static
 * bandrate list must be assigned before construction, because it is used as a source and searched
 * by value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using Servo.WPF.Comnunication;

namespace Servo.WPF
{
    /// <summary>
    /// 串口配置窗口
    /// </summary>
    public partial class PortSeting : Window
    {
        /// <summary>
        /// The first entry, 8, is what index 0 selects by default.
        /// </summary>
        private List<int> dataBit = new List<int>() { 8, 7, 6, 5 };        //数据位                                              
        private List<int> sotpBit = new List<int> { 1, 2 };                //停止位...
        private List<string> check = new List<string> { "NONE", "ODD", "EVEN" };        //校验位
        private string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        public static List<int> bandrate;
        //串口初始化
        public PortSeting()
        {
            InitializeComponent();
            this.Closed += PortSeting_Closed;
            port_paraInit();
            OnSetLanguage();
        }


        //保存Port参数到ini文件
        private void PortSeting_Closed(object sender, EventArgs e)
        {
            // Keys have the form "PortSeting.<control name>"; the port and the baud rate are saved
            // both by index and by text.
            Ini.Write(this.className + "." + COM_PortCom.Name, COM_PortCom.SelectedIndex.ToString());
            Ini.Write(this.className + "." + "COM_PortComText", COM_PortCom.Text);
            Ini.Write(this.className + "." + "COM_BandrateComText", COM_BandrateCom.Text);
            Ini.Write(this.className + "." + COM_BandrateCom.Name, COM_BandrateCom.SelectedIndex.ToString());
            Ini.Write(this.className + "." + COM_DataCom.Name, COM_DataCom.SelectedIndex.ToString());
            Ini.Write(this.className + "." + COM_StopCom.Name, COM_StopCom.SelectedIndex.ToString());
            Ini.Write(this.className + "." + COM_CheckCom.Name, COM_CheckCom.SelectedIndex.ToString());
            // Runs on every close, including the close done by the connect button, so baudrate
            // holds the last shown rate.
            baudrate = Common.ToInt(COM_BandrateCom.Text);
        }
        public static int baudrate;
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("PortSeting.PortSeting");
            LanguageHelper.SetLanguage(this.GridPortSetting.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            //如果ini文件有保存串口选择，则读取ini文件数值，按原设置使用
            COM_PortCom.SelectedIndex = Common.ToInt(Ini.Read(this.className + "." + COM_PortCom.Name));
            // The baud rate by its saved text: DeviceConnect moves the last used rate to the front.
            int rate = bandrate.IndexOf(Common.ToInt(Ini.Read(this.className + ".COM_BandrateComText")));
            // IndexOf returns -1 when the saved rate is no longer in the list; the saved index is
            // then used instead.
            COM_BandrateCom.SelectedIndex = rate >= 0 ? rate : Common.ToInt(Ini.Read(this.className + "." + COM_BandrateCom.Name));
            COM_DataCom.SelectedIndex = Common.ToInt(Ini.Read(this.className + "." + COM_DataCom.Name));
            COM_StopCom.SelectedIndex = Common.ToInt(Ini.Read(this.className + "." + COM_StopCom.Name));
            COM_CheckCom.SelectedIndex = Common.ToInt(Ini.Read(this.className + "." + COM_CheckCom.Name));
        }

        /// <summary>
        /// 串口初始化
        /// </summary>
        private void port_paraInit()
        {
            COM_BandrateCom.ItemsSource = bandrate;
            COM_DataCom.ItemsSource = dataBit;
            COM_StopCom.ItemsSource = sotpBit;
            COM_CheckCom.ItemsSource = check;

            // Defaults for a missing or unreadable ini file; OnSetLanguage overrides them
            // afterwards.
            COM_BandrateCom.SelectedIndex = 0;
            COM_DataCom.SelectedIndex = 0;
            COM_StopCom.SelectedIndex = 0;
            COM_CheckCom.SelectedIndex = 0;
            //搜索
            this.COM_PortCom.DropDownOpened += COM_PortCom_DropDownOpened;
            // Called once directly so the list is filled before the user opens it; it is filled
            // again on every drop-down.
            COM_PortCom_DropDownOpened(null, null);
        }

        //当前Port状态(列举)
        private void COM_PortCom_DropDownOpened(object sender, EventArgs e)
        {
            // The names are sorted as strings, so "COM10" comes before "COM2".
            string[] PortArray = SerialPort.GetPortNames();
            Array.Sort(PortArray);
            COM_PortCom.ItemsSource = PortArray;
            // With no ports, a message is shown and the selection is left unchanged.
            if (COM_PortCom.Items.Count == 0)
            {
                string str = LanguageHelper.GetText("PortSeting.NoPort");
                MessageBox.Show(str);
                return;
            }
            // Each refresh selects the first port, so a choice made before reopening the list is
            // reset.
            COM_PortCom.SelectedIndex = 0;//选择
        }

        //打开Port串口
        private void COM_Button_Click(object sender, RoutedEventArgs e)
        {
            PortPara paraPort = new PortPara();
            paraPort.port = this.COM_PortCom.Text;//串口号
            // int.Parse throws if the box text is empty or not a number.
            paraPort.bandrate = int.Parse(COM_BandrateCom.Text);//波特率
            paraPort.dataBit = int.Parse(COM_DataCom.Text);//数据位

            // Remove and then Insert move the port to the front without a duplicate: [COM1, COM3]
            // with COM3 chosen becomes [COM3, COM1].
            DeviceConnect.ListPort.Remove(paraPort.port);
            DeviceConnect.ListPort.Insert(0, paraPort.port);

            string s = COM_StopCom.Text;
            // Any stop-bit text other than "2" gives one stop bit.
            switch (s)//停止位
            {
                case "2":
                    paraPort.stopBit = StopBits.Two;                    
                    break;
                default:
                    paraPort.stopBit = StopBits.One;
                    break;
            }

            // Any text other than ODD or EVEN gives no parity.
            switch (COM_CheckCom.Text)//校验位
            {                
                case "ODD":
                    paraPort.parity = Parity.Odd;
                    break;
                case "EVEN":
                    paraPort.parity = Parity.Even;
                    break;
                default:
                    paraPort.parity = Parity.None;
                    break;
            }

            Window devConnect = new DeviceConnect(paraPort);
            // Close raises Closed, so the ini values and baudrate are written after DeviceConnect
            // is constructed but before it is shown.
            Close();//关闭当前串口界面
            devConnect.Show();//显示联机界面
        }

        protected override void OnSourceInitialized(EventArgs e)
        {            
               // Runs once the window's native handle exists and removes the window's icon.
               IconHelper.RemoveIcon(this);            
        }
    }
}
