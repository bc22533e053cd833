using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Servo.WPF.Comnunication;
using Servo.WPF.TestRun;
using Servo.WPF.WaveForms;

namespace Servo.WPF
{
    /// <summary>
    /// The start: the parameter table, and the commands that open every other screen.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Folder of the exe without a trailing separator; callers append "\\db\\..." and the like.
        /// </summary>
        public static string StartupPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        public static bool DeviceConnextState = false;
        public static bool MotorState = false;
        //F1001 运行状态寄存器：0 停止，非0 运行
        private const ushort RunStateAddr = 2561;
        private RunWave runWave;
        private DispatcherTimer motorTimer;

        public MainWindow()
        {
            // DeviceConnect tries these baud rates in turn, after the one used last.
            PortSeting.bandrate = new List<int> { 115200, 57600, 38400, 19200, 9600 };
            InitializeComponent();

            motorTimer = new DispatcherTimer();
            motorTimer.Interval = TimeSpan.FromSeconds(1);
            motorTimer.Tick += motorTimer_Tick;
            motorTimer.Start();
            Closed += MainWindow_Closed;
        }

        /// <summary>
        /// Once a second while connected, reads the run state; a round is passed over while
        /// another request is in flight.
        /// </summary>
        private void motorTimer_Tick(object sender, EventArgs e)
        {
            if (DeviceConnextState)
            {
                ModbusCommand.read(runStateResult, RunStateAddr, 1);
            }
        }

        private void runStateResult(int state, int regAddr, byte[] data)
        {
            if (state == 0 && data != null && data.Length >= 2)
            {
                MotorState = ((data[0] << 8) | data[1]) != 0;
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            motorTimer.Stop();
            ModbusCommand.close();
            Newsletter.close();
        }

        /// <summary>
        /// A window that closed itself while loading (a parameter not in the database) cannot be
        /// shown; it has told the user why.
        /// </summary>
        private void show(Window win)
        {
            try
            {
                win.Owner = this;
                win.Show();
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            new DeviceConnect() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// One oscilloscope for the program's life, shown in a TempWin; closing the TempWin
        /// empties it, so the same RunWave can be shown again.
        /// </summary>
        private void Wave_Click(object sender, RoutedEventArgs e)
        {
            if (runWave == null)
            {
                runWave = new RunWave();
            }
            if (runWave.Parent != null)
            {
                Window.GetWindow(runWave).Activate();
                return;
            }
            TempWin temp = new TempWin();
            temp.Title = menuWave.Header.ToString();
            temp.TempGrid.Children.Add(runWave);
            show(temp);
        }

        private void Monitor_Click(object sender, RoutedEventArgs e)
        {
            if (ParaManage.connectCheck())
            {
                show(new RealTimeDataMonitor(paraManage.Get_ParaItem));
            }
        }

        private void Inertia_Click(object sender, RoutedEventArgs e)
        {
            if (ParaManage.connectCheck())
            {
                show(new InertiaIdentify(paraManage.Get_ParaItem));
            }
        }

        private void Gain_Click(object sender, RoutedEventArgs e)
        {
            if (ParaManage.connectCheck())
            {
                show(new GainAdjustPage(paraManage.Get_ParaItem));
            }
        }

        private void DIDO_Click(object sender, RoutedEventArgs e)
        {
            if (ParaManage.connectCheck())
            {
                show(new DIDOConfig(paraManage.Get_ParaItem));
            }
        }

        private void Warning_Click(object sender, RoutedEventArgs e)
        {
            if (ParaManage.connectCheck())
            {
                show(new Warning());
            }
        }
    }
}
