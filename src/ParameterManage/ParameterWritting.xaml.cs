/*
 * Reads a text file whose first line names the database it was saved from and whose other lines
 * hold a number, name and value. Write turns each line into a ParaTab with its width and access
 * rights from the current Parameter table. A 0.1 s timer then sends the head of command on each
 * tick, and the write callback restarts the timer and leaves any error in msg for the next tick.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Servo.WPF.Comnunication;

namespace Servo.WPF.ParameterManage
{
    /// <summary>
    /// ParameterWritting.xaml 的交互逻辑: opens a file saved by the parameter page and writes its
    /// values to the drive.
    /// </summary>
    public partial class ParameterWritting : Window
    {
        private ObservableCollection<ParaSaveItem> fileItems = new ObservableCollection<ParaSaveItem>();
        private List<ParaTab> command = new List<ParaTab>();
        private DispatcherTimer Timer = null;
        private string msg = "";

        public ParameterWritting()
        {
            InitializeComponent();

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            AttrWrite.DataContext = fileItems;
            OnSetLanguage();
            this.Closing += ParameterWritting_Closing;
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("ParameterWritting.ParameterWritting");
            LanguageHelper.SetLanguage(gridWrite.Children, this.GetType().Name);
        }

        void ParameterWritting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A callback still on its way restarts a timer that no longer ticks.
            Timer.Stop();
            Timer.Tick -= tick;
            (Application.Current.MainWindow as MainWindow).Focus();
        }

        /// <summary>
        /// Lists the "number,name,value" lines of a saved file; a file whose first line names
        /// another database is refused.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Text files|*.txt";
            ofd.InitialDirectory = MainWindow.StartupPath + @"\WaveDatas";
            if (ofd.ShowDialog() != true)
            {
                return;
            }
            try
            {
                fileItems.Clear();
                string[] lines = File.ReadAllLines(ofd.FileName);
                string dbName = Path.GetFileName(ParaManageDB.DBRoute);
                // An empty file is refused too. For a key missing from the language file, GetText
                // gives "OtherDB", so the message reads "OtherDB" followed directly by the
                // database file name.
                if (lines.Length == 0 || lines[0].Trim() != dbName)
                {
                    MessageBox.Show(LanguageHelper.GetText("ParameterWritting.OtherDB") + dbName);
                    return;
                }
                for (int i = 1; i < lines.Length; i++)
                {
                    // For "P0101,Max speed, fwd,3000" this gives four fields: number P0101, name
                    // "Max speed, fwd" and value 3000.
                    string[] part = lines[i].Split(',');
                    if (part.Length < 3)
                    {
                        continue;
                    }
                    // The name may hold commas: the number is the first field, the value the last.
                    fileItems.Add(new ParaSaveItem
                    {
                        number = part[0],
                        name = string.Join(",", part, 1, part.Length - 2),
                        value = part[part.Length - 1]
                    });
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("Open_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds each listed parameter in the current database and queues its value; parameters
        /// that are not writable are passed over.
        /// </summary>
        private void Write_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is queued when the file list is empty or the connection check fails.
            if (fileItems.Count == 0 || !ParaManage.connectCheck())
            {
                return;
            }
            try
            {
                command.Clear();
                DataTable tab = ParaManageDB.GetTabData("Parameter");
                foreach (ParaSaveItem item in fileItems)
                {
                    // A single quote in the number is doubled, so the filter expression stays a
                    // valid string literal.
                    DataRow[] rows = tab.Select("NUM = '" + item.number.Replace("'", "''") + "'");
                    if (rows.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + item.number + MsgTip.DBAddData);
                        continue;
                    }
                    DataRow row = rows[0];
                    // The address comes from the number's digits: for P0512 it is 5 << 8 | 12 =
                    // 1292. A number shorter than five characters or with non-digits there, or a
                    // value that is not a whole number, throws, and the catch drops the whole
                    // queue.
                    ParaTab para = new ParaTab
                    {
                        number = item.number,
                        name = item.name,
                        addr = (Convert.ToInt32(item.number.Substring(1, 2)) << 8) | Convert.ToInt32(item.number.Substring(3, 2)),
                        currentVal = long.Parse(item.value),
                        valSize = Int32.Parse(row["Width"].ToString()),
                        auth = Int32.Parse(row["RW"].ToString()),
                        get = ValueConversion.get(long.Parse(row["Min"].ToString()), Int32.Parse(row["Width"].ToString()))
                    };
                    if ((para.auth & 0x02) != 0x02)
                    {
                        MessageBox.Show(MsgTip.NonWritePara + item.number);
                        continue;
                    }
                    command.Add(para);
                }
                // Cleared so that an error left over from an earlier run does not end this queue
                // at its first tick.
                msg = "";
                // When every line was passed over, the timer stays off and no success message is
                // shown.
                if (command.Count > 0)
                {
                    Timer.Start();
                }
            }
            catch (Exception ex)
            {
                command.Clear();
                Ini.WriteLog("Write_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Write queue: "Wait" retries at the next tick, the callback restarts the timer; an error
        /// stops the queue, an empty queue means every value was written.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            // Stopped at once so that no further tick sends while a request is in flight;
            // setResult or the Wait branch starts it again.
            Timer.Stop();
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                command.Clear();
                return;
            }
            // Reached at the tick after the last write's callback, so the success message comes
            // only after the drive has answered each write.
            if (command.Count == 0)
            {
                MessageBox.Show(MsgTip.ParaSettingSuccess);
                return;
            }
            ParaTab para = command[0];
            string ret = ModbusCommand.write(new ModbusCommand.SetResult(setResult), (ushort)para.addr, ParaSynch.valBytes(para.currentVal, para.valSize));
            if (ret == "Wait")
            {
                Timer.Start();
                return;
            }
            // A sent write leaves the queue now; a failure the drive reports later arrives through
            // setResult and msg.
            command.RemoveAt(0);
            if (ret != "")
            {
                // A send that fails ends the run, because the timer is not restarted.
                command.Clear();
                MessageBox.Show(MsgTip.FailureGetPara + ret);
            }
        }

        /// <summary>
        /// Write callback (serial thread): a non-zero code is shown at the next tick.
        /// </summary>
        private void setResult(int ret)
        {
            // Restarting here rather than on a fixed schedule makes the next write wait for the
            // drive's reply to this one.
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
