/*
 * Loads DI and DO pin rows from the parameter database and binds them to the Attr_DI and Attr_DO
 * grids. Each row's parameters come from the supplied delegate and its option lists from
 * selectGet. stateSys queues a read for every parameter, and a 0.1 s timer sends the reads one at
 * a time. getResult restarts the timer after each reply and copies decoded values into the
 * matching pins. A failure is held in msg, shown on the next tick, and ends polling.
 * Double-clicking a row opens a settings window on that same pin object.
 */
using Servo.WPF.Comnunication;
using Servo.WPF.ParameterManage;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System;
using System.Data;
using System.Windows.Input;

namespace Servo.WPF.TestRun
{
    public partial class DIDOConfig : Window
    {
        /// <summary>
        /// Maps a parameter key from the Funcation, Logic or Time column to its ParaTab, whose addr
        /// and valSize drive the reads.
        /// </summary>
        public delegate ParaTab ItemGet(string fun);

        DispatcherTimer Timer;
        ObservableCollection<DI> DITab = new ObservableCollection<DI>();
        ObservableCollection<DO> DOTab = new ObservableCollection<DO>();
        /// <summary>
        /// Error text from getResult; while non-empty, the next tick shows it instead of reading.
        /// </summary>
        string msg = "";
        List<GetCmd> command = new List<GetCmd>();

        public DIDOConfig(ItemGet get)
        {
            InitializeComponent();

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            // The timer stays idle until stateSys has built the read queue.
            Timer.Stop();

            DataLoad(get);
            OnSetLanguage();
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("DIDOConfig.DIDOConfig");
            LanguageHelper.SetLanguage(gridDIDOConfig.Children, this.GetType().Name);        
        }

        /// <summary>
        /// DI rows carry function, logic and time parameters, and DO rows carry only function and
        /// logic. A non-numeric Pin value makes int.Parse throw out of the constructor.
        /// </summary>
        private void DataLoad(ItemGet get)
        {
            DataTable dataTab = ParaManageDB.GetTabData("DI");
            foreach (DataRow tab_row in dataTab.Rows)
            {
                DI di = new DI()
                {
                    num = int.Parse(tab_row["Pin"].ToString()),
                    name = tab_row["Name"].ToString(),
                    funPara = get(tab_row["Funcation"].ToString()),
                    funSelect = selectGet(tab_row["Funcation"].ToString()),
                    logicPara = get(tab_row["Logic"].ToString()),
                    logicSelect = selectGet(tab_row["Logic"].ToString()),
                    timePara = get(tab_row["Time"].ToString())                   
                };
                DITab.Add(di);
            }
            dataTab.Clear();
            dataTab = null;

            dataTab = ParaManageDB.GetTabData("DO");
            foreach (DataRow tab_row in dataTab.Rows)
            {
                DO po = new DO()
                {
                    num = int.Parse(tab_row["Pin"].ToString()),
                    name = tab_row["Name"].ToString(),
                    funPara = get(tab_row["Funcation"].ToString()),
                    funSelect = selectGet(tab_row["Funcation"].ToString()),
                    logicPara = get(tab_row["Logic"].ToString()),
                    logicSelect = selectGet(tab_row["Logic"].ToString()),       
                };
                DOTab.Add(po);
            }
            dataTab.Clear();
            dataTab = null;

            Attr_DI.DataContext = DITab;
            Attr_DO.DataContext = DOTab;
            stateSys();
        }

        /// <summary>
        /// Each cmdManage call passes one parameter's address and register count into the shared
        /// command list. Clearing first keeps a repeated call from appending a second copy of the
        /// queue.
        /// </summary>
        private void stateSys()
        {        
            command.Clear();

            foreach (var di in DITab)
            {               
                Modbus.cmdManage(command, di.funPara.addr, di.funPara.valSize);
                Modbus.cmdManage(command, di.logicPara.addr, di.logicPara.valSize);
                Modbus.cmdManage(command, di.timePara.addr, di.timePara.valSize);
            }
            foreach (var po in DOTab)
            {
                Modbus.cmdManage(command, po.funPara.addr, po.funPara.valSize);
                Modbus.cmdManage(command, po.logicPara.addr, po.logicPara.valSize);
            }

            Timer.Start();
        }

        /// <summary>
        /// Loads the whole SELECTS table and keeps the rows whose NUM equals fun. The label comes
        /// from the column named by Common.Name_Lang and the integer from VALUE.
        /// </summary>
        private List<selectItem> selectGet(string fun)
        {
            List<selectItem> list = new List<selectItem>();
            try
            {
                DataTable dataTab = ParaManageDB.GetTabData("SELECTS");
                DataRow[] rows = null;
                // Single quotes are doubled so the key stays a literal in the DataTable filter:
                // fun a'b gives NUM = 'a''b'.
                string id = "NUM = '" + fun.Replace("'", "''") + "'";
                rows = dataTab.Select(id);
                foreach (DataRow tab_row in rows)
                {
                    list.Add(new selectItem()
                    {
                        name = tab_row[Common.Name_Lang].ToString(),
                        value = int.Parse(tab_row["VALUE"].ToString())
                    });
                }
                dataTab.Clear();
                dataTab = null;
            }
            catch (Exception e)
            {
                // Any failure, such as a non-integer VALUE, is logged, and the rows parsed so far
                // are still returned, so the list may be empty or partial.
                Ini.WriteLog("selectGet：" + e.Message + "\t" + DateTime.Now.ToString());
            }
            return list;
        }

        /// <summary>
        /// Stopping first keeps ticks from piling up while a read is outstanding. When the queue is
        /// empty, the timer simply stays stopped.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();
            // Showing a pending error returns without restarting the timer, so polling halts with
            // the remaining reads still queued.
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                return;
            }
            if (command.Count > 0)
            {
                GetCmd cmd = command[0];
                string ret = ModbusCommand.read(new ModbusCommand.GetDate(getResult), (ushort)cmd.addr, (ushort)cmd.size);
                // Wait leaves the head read in place and retries it one interval later. On any
                // other return the head is dropped, and the next tick comes from getResult
                // restarting the timer.
                if (ret == "Wait")
                {
                    Timer.Start();
                    return;
                }
                command.RemoveAt(0);
            }
        }

        /// <summary>
        /// Restarting the timer first means the next tick either reports this call's error or sends
        /// the next read. Every DI and DO parameter is offered the same buffer, so one reply can
        /// fill several parameters. Codes become option names through selectItem.enumVal.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            Timer.Start();

            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }

            long val;
            foreach (var di in DITab)
            {
                if (Modbus.addrValue(di.funPara, regAddr, buffer, out val))
                {
                    di.fun = selectItem.enumVal(di.funSelect, val);
                }
                if (Modbus.addrValue(di.logicPara, regAddr, buffer, out val))
                {
                    di.logic = selectItem.enumVal(di.logicSelect, val);
                }
                if (Modbus.addrValue(di.timePara, regAddr, buffer, out val))
                {
                    di.time = (int)val;
                }              
            }

            foreach (var po in DOTab)
            {
                if (Modbus.addrValue(po.funPara, regAddr, buffer, out val))
                {
                    po.fun = selectItem.enumVal(po.funSelect, val);
                }
                if (Modbus.addrValue(po.logicPara, regAddr, buffer, out val))
                {
                    po.logic = selectItem.enumVal(po.logicSelect, val);
                }             
            }
        }

        private void Attr_DI_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // DI is a class, so the settings window receives this very row object and changes it
            // in place.
            DI eMu = Attr_DI.CurrentCell.Item as DI;
            if (eMu != null)
            {
                Window win = new DISeting(ref eMu);
                try
                {
                    win.Owner = this;
                    // Show is non-modal, so this window and its polling keep running during the
                    // edit, and Owner keeps the new window above this one.
                    win.Show();
                }
                catch (Exception ex)
                {
                    Ini.WriteLog("Attr_DI_MouseDoubleClick: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }

        private void Attr_DO_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DO eMu = Attr_DO.CurrentCell.Item as DO;
            if (eMu != null)
            {
                Window win = new DOSeting(ref eMu);
                try
                {
                    win.Owner = this;
                    win.Show();
                }
                catch (Exception ex)
                {
                    Ini.WriteLog("Attr_DO_MouseDoubleClick: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Strips the window icon once the native window exists.
            IconHelper.RemoveIcon(this);
        }
    }
}
