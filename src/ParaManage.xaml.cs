/*
 * Loads parameter definitions from the database's Parameter table into a DataTable with an added
 * CurValue column, builds a tree whose root lists every row and whose children each filter rows by
 * GroupNO, and shows the chosen rows as ParaTab objects in the AttrG grid. Before each refill,
 * paraSync copies the displayed items' current values back into the DataTable, so values survive
 * switching groups. paraTreeLoad must run before paraTabAdd, because it creates the table that
 * paraTabAdd reads; Update calls them in that order. The toolbar buttons hand the displayed
 * collection, or its checked items, to read, write, compare and save actions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.Win32;
using Servo.WPF.Comnunication;
using Servo.WPF.ParameterManage;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Servo.WPF
{
    /// <summary>
    /// ParaManage.xaml 的交互逻辑
    /// </summary>
    public partial class ParaManage : UserControl
    {
        /// <summary>
        /// Created on the first paraTabAdd call and only cleared and refilled after that, so the
        /// same instance stays bound to AttrG and is the one passed to the child windows.
        /// </summary>
        public  ObservableCollection<ParaTab> paraTree;        //参数列表集合
        public TreeViewItem Item;                           //Tree根节点
        /// <summary>
        /// Holds every parameter row, including rows not currently displayed; its CurValue column
        /// keeps their values as strings, and paraTabAdd parses them back with long.Parse.
        /// </summary>
        private DataTable ParaTab;                          //参数列表
        private MainWindow win;                             //主界面
        /// <summary>
        /// Static, so the last ParameterWritting window opened by ParaWrite_Click can be reached
        /// without an instance of this control.
        /// </summary>
        public static ParameterWritting paraWrite;               //参数设置表
        /// <summary>
        /// Set by a double-click on the grid and read and cleared by SelectRow_Click, which then
        /// keeps the row checked instead of toggling it.
        /// </summary>
        private bool IsAttrGDoubleClicked = false;
        /// <summary>
        /// ParaManage.xaml 构造函数
        /// </summary>
        public ParaManage()
        {
            this.InitializeComponent();

            // Used only as Owner for the windows opened from this control; the cast yields null if
            // the application's main window is another type.
            win = Application.Current.MainWindow as MainWindow;
            // OnSetLanguage ends by calling Update, so constructing the control already loads the
            // database and fills the grid.
            OnSetLanguage();
        }

        //加载时，先加载参数树，并自动选中根节点加载参数表
        public void Update()
        {
            paraTreeLoad();
            // Null selects every row, matching what selecting the root node shows.
            paraTabAdd(null);
        }

        //使用方法：
        //1-使用paraTree集合批量参数读写操作
        //2-功能码：fun.ToUpper()
        //3-读取并返回某功能码下完整参数（备用）
        public ParaTab Get_ParaItem(string fun)
        {
            DataRow[] rows = null;
            ParaTab para = null;
            // Matches NUM exactly; the first match is used and any further matches are ignored.
            string sqlStr = "NUM = '" + fun + "'";
            rows = ParaTab.Select(sqlStr);
            if (rows != null)
            {
                try
                {
                    // When Select found nothing, this index throws, and the catch below reports
                    // the missing parameter.
                    var datarow = rows[0];
                    // addr takes characters 1-2 of NUM as the high byte and 3-4 as the low byte,
                    // read as decimal: "F0105" gives (1 << 8) | 5 = 261.
                    para = new ParaTab
                    {
                        number = datarow["NUM"].ToString(),
                        name = datarow[Common.Name_Lang].ToString(),
                        addr = ((Convert.ToInt32(datarow["NUM"].ToString().Substring(1, 2))) << 8) | (Convert.ToInt32(datarow["NUM"].ToString().Substring(3, 2))),
                        currentVal = long.Parse(datarow["CurValue"].ToString()),
                        defaultVal = long.Parse(datarow["DefaultValue"].ToString()),
                        maxVal = long.Parse(datarow["Max"].ToString()),
                        minVal = long.Parse(datarow["Min"].ToString()),
                        unit = datarow["Unit"].ToString(),
                        valSize = Int32.Parse(datarow["Width"].ToString()),
                        auth = Int32.Parse(datarow["RW"].ToString()),
                        userCnf = datarow["Input"].ToString(),
                        setCnf = datarow["Effect"].ToString(),
                        get = ValueConversion.get(long.Parse(datarow["Min"].ToString()), Int32.Parse(datarow["Width"].ToString()))
                    };
                }
                catch (Exception ex)
                {
                    // Select returns an empty array rather than null, so the null check above
                    // always passes; the "not in database" message is only shown here, after
                    // rows[0] has thrown, and a field that does not parse is shown as such.
                    if (rows.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    else
                    {
                        MessageBox.Show(fun + ": " + ex.Message);
                    }
                    // On any failure, para stays null, and that null is what the caller receives.
                    Ini.WriteLog("Get_ParaItem: " + fun + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            return para;
        }

        /// <summary>
        /// Refreshes the static MsgTip texts and the labels under panelParaManage for the current
        /// language. It then reloads through Update. The reload resets CurValue to "0", but
        /// paraTabAdd's paraSync copies the displayed items' values back, so only values of rows
        /// not on screen are lost.
        /// </summary>
        public void OnSetLanguage()
        {
            MsgTip.ParaSettingSuccess = LanguageHelper.GetText("ParaManage.ParaSettingSuccess");
            MsgTip.ParaReadSuccess = LanguageHelper.GetText("ParaManage.ParaReadSuccess");
            MsgTip.FailureGetPara = LanguageHelper.GetText("ParaManage.FailureGetPara");
            MsgTip.SettingSuccess = LanguageHelper.GetText("ParaManage.SettingSuccess");
            MsgTip.DBNoAdd = LanguageHelper.GetText("ParaManage.DBNoAdd");
            MsgTip.DBAddData = LanguageHelper.GetText("ParaManage.DBAddData");
            MsgTip.NoEquipment = LanguageHelper.GetText("ParaManage.NoEquipment");
            MsgTip.NoPort = LanguageHelper.GetText("ParaManage.NoPort");
            MsgTip.Disconnected = LanguageHelper.GetText("ParaManage.Disconnected");
            MsgTip.SyncCompleted = LanguageHelper.GetText("ParaManage.SyncCompleted");
            MsgTip.Start = LanguageHelper.GetText("ParaManage.Start");
            MsgTip.NonFactoryReset = LanguageHelper.GetText("ParaManage.NonFactoryReset");
            MsgTip.NonWritePara = LanguageHelper.GetText("ParaManage.NonWritePara");

            // The class name is passed to SetLanguage together with the panel's children.
            LanguageHelper.SetLanguage(this.panelParaManage.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            Update();
        }

        /// <summary>
        /// 缓存参数Tree
        /// </summary>
        private void paraTreeLoad()
        {
            try
            {
                // Each GROUPS row becomes one child node of the tree.
                DataTable dataTab = ParaManageDB.GetTabData("GROUPS");
                // The old table is dropped because a new one is loaded below and CurValue is
                // re-added to it.
                if (ParaTab != null)
                {
                    ParaTab.Clear();                    //清空数据
                    ParaTab = null;
                }
                
                ParaTab = ParaManageDB.GetTabData("Parameter");
                // The column is added without a type and filled with the string "0", so every row
                // starts at zero until a read or edit changes it.
                ParaTab.Columns.Add("CurValue");
                foreach (DataRow row in ParaTab.Rows)
                {
                    row["CurValue"] = "0";
                }

                // Clears the old nodes so a reload does not add a second root.
                if (Item != null)
                {
                    Item.Items.Clear();
                    Item = null;
                    AttrTree.Items.Clear();
                }
                
                Item = new TreeViewItem();
                // The root header is plain text; Item_Selected treats a header that yields a
                // single part on '-' as the root and lists all rows.
                Item.Header = LanguageHelper.GetText("ParaManage.ParaTable");
                Item.Selected += Item_Selected;
                foreach (DataRow row in dataTab.Rows)
                {
                    TreeViewItem subItem = new TreeViewItem();
                    // A GroupNO of F01 gives a header beginning "F01-"; Item_Selected cuts at '-'
                    // and passes "F01" to paraTabAdd as the group filter.
                    subItem.Header = row["GroupNO"].ToString() + "-" + row[Common.Name_Lang].ToString();
                    // TreeViewItem.Selected is a bubbling routed event, so the root's handler also
                    // runs when a child is selected; using e.Source makes both runs load the same
                    // group.
                    subItem.Selected += Item_Selected;
                    Item.Items.Add(subItem);
                }
                Item.ExpandSubtree();//根节点展开     
                AttrTree.Items.Add(Item);
                dataTab.Clear();
                dataTab = null;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("paraTreeLoad: " + ex.Message + "\t" + DateTime.Now.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        private void Item_Selected(object sender, RoutedEventArgs e)
        {
            // e.Source is the item actually selected, not the item whose handler is running.
            TreeViewItem ti = (TreeViewItem)e.Source;//转化
            string[] str = ti.Header.ToString().Split('-');
            if (str.Count() > 1)
            {
                paraTabAdd(str[0]);
                return;
            }
            else if (str.Count() == 1)
            {
                paraTabAdd(null);
            }
        }


        /// <summary>
        /// 参数表缓存,同步
        /// </summary>
        private void paraSync()
        {
            // Writes each displayed item's currentVal into every table row with the same NUM; it
            // must run before paraTree is cleared, or the values read or edited since the last
            // switch are lost.
            foreach (var ins in paraTree)
            {
                foreach (DataRow row in ParaTab.Rows)
                {
                    if (ins.number == row["NUM"].ToString())
                    {
                        row["CurValue"] = ins.currentVal;
                    }
                }
            }
        }

        //专门写选F0,F1，F00,F1
        private void SelectH0H1()
        {
            // Builds a list with the F00 rows first and the F01 rows after them. F01 is loaded
            // first and kept in tmp, because loading F00 clears paraTree; that clear also syncs
            // the F01 values into the table.
            ObservableCollection<ParaTab> tmp = new ObservableCollection<ParaTab>();
            paraTabAdd("F01");
            foreach (var item in paraTree)
            {
                tmp.Add(item);
            }
            paraTabAdd("F00");
            //合并表格
            foreach (var item in tmp)
            {
                paraTree.Add(item);
            }
            // Setting IsChecked in code does not raise Click, so the handler is called directly to
            // check every merged item.
            checkBox.IsChecked = true;
            CheckBox_Click(null, null);
            this.AttrG.DataContext = paraTree;
        }

        /// <summary>
        /// 参数表操作
        /// </summary>
        /// <param name="str"></param>
        private void paraTabAdd(string str)
        {
            try
            {
                //列出参数                
                DataRow[] rows = null;
                ParaTab.DefaultView.Sort = "NUM";       //按功能码排序
                if (str != null)
                {
                    // "F**" lists the rows whose NUM appears in the CUSTOMS table, in CUSTOMS
                    // order; a NUM that appears twice there is listed twice.
                    if (str == "F**")
                    {
                        List<DataRow> rowList = new List<DataRow>();
                        DataTable tmpTab = ParaManageDB.GetTabData("CUSTOMS");
                        foreach (DataRow item in tmpTab.Rows)
                        {
                            foreach (DataRow row in ParaTab.Rows)
                            {
                                if (row["NUM"].ToString() == item["NUM"].ToString())
                                {
                                    rowList.Add(row);
                                }
                            }
                        }
                        rows = new DataRow[rowList.Count];
                        rowList.CopyTo(rows);
                    }
                    else
                    {
                        // Any other value filters by group number, e.g. "F01" lists the rows whose
                        // GroupNO is F01.
                        string sqlStr = "GroupNO = '" + str + "'";
                        rows = ParaTab.Select(sqlStr);
                    }
                }
                else
                {
                    rows = ParaTab.Select();
                }
                // Later calls sync and then clear the existing collection rather than replacing
                // it, so windows and bindings holding it see the new rows.
                if (null != paraTree)
                {
                    paraSync();//参数表同步
                    paraTree.Clear();
                }
                else
                {
                    this.paraTree = new ObservableCollection<ParaTab>();
                    //创建集合，加载查询数据
                }
                // A value that fails to parse throws, and the catch below reports it; the rows
                // added before it stay in the list.
                foreach (DataRow row in rows)
                {
                    paraTree.Add(new ParaTab
                    {
                        number = row["NUM"].ToString(),
                        name = row[Common.Name_Lang].ToString(),
                        addr = ((Convert.ToInt32(row["NUM"].ToString().Substring(1, 2))) << 8) | (Convert.ToInt32(row["NUM"].ToString().Substring(3, 2))),
                        currentVal = long.Parse(row["CurValue"].ToString()),
                        defaultVal = long.Parse(row["DefaultValue"].ToString()),
                        maxVal = long.Parse(row["Max"].ToString()),
                        minVal = long.Parse(row["Min"].ToString()),
                        unit = row["Unit"].ToString(),
                        valSize = Int32.Parse(row["Width"].ToString()),
                        auth = Int32.Parse(row["RW"].ToString()),
                        userCnf = row["Input"].ToString(),
                        setCnf = row["Effect"].ToString(),
                        get = ValueConversion.get(long.Parse(row["Min"].ToString()), Int32.Parse(row["Width"].ToString()))
                    });
                }
                // The select-all box is reset because it no longer describes the newly listed
                // rows.
                checkBox.IsChecked = false; //全选checkBox,前台控着后台选择
                this.AttrG.DataContext = this.paraTree;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("paraTabAdd：" + ex.Message + "\t" + DateTime.Now.ToString());
                MessageBox.Show(ex.Message);
            }
        }
        #region 按钮操作




        //全选
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Copies the box's state onto every displayed item; rows of other groups are not
            // touched.
            if (this.checkBox.IsChecked == true)             //全选框处理
            {
                if (paraTree != null)
                {
                    foreach (var ins in paraTree)
                    {
                        ins.state = true;
                    }
                }
            }
            else
            {
                if (paraTree != null)
                {
                    foreach (var ins in paraTree)
                    {
                        ins.state = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the disconnected message when there is no connection, and returns whether the link
        /// is up, so callers open device windows only on true.
        /// </summary>
        public static bool connectCheck()
        {
            if (!Newsletter.state)
            {
                MessageBox.Show(MsgTip.Disconnected);
            }
            return Newsletter.state;
        }

        public void custom_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally; the tree is not reloaded here after the dialog closes.
            Window CustomSelectWin = new CustomSelect();
            CustomSelectWin.Owner = win;
            CustomSelectWin.ShowDialog();
        }
        private void OpenDbSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenDbSelect();
        }
        public void OpenDbSelect()
        {
            OpenFileDialog OpenFile = new OpenFileDialog();
            OpenFile.Filter = "DB Files(*.mdb)|*.mdb";
            OpenFile.InitialDirectory = MainWindow.StartupPath + @"\db\";
            // When the dialog is cancelled, DBRoute keeps its old path, but Update still runs and
            // reloads that database.
            if (OpenFile.ShowDialog() == true)
            {
                ParaManageDB.DBRoute = OpenFile.FileName;
            }
            Update();
        }

        private void GetSelect_Click(object sender, RoutedEventArgs e)
        {
            if (connectCheck())
            {
                // Passes the collection currently displayed, with the READ option, to a non-modal
                // window.
                ParaSynch ParaSynch = new ParaSynch(ref paraTree, ParaOpt.READ);
                ParaSynch.Owner = win;
                ParaSynch.Show();
            }
        }

        private void SetSelect_Click(object sender, RoutedEventArgs e)
        {
            if (connectCheck())
            {
                ParaSynch ParaSynch = new ParaSynch(ref paraTree, ParaOpt.WRITE);
                ParaSynch.Owner = win;
                ParaSynch.Show();
            }
        }

        private void GetH0H1_Click(object sender, RoutedEventArgs e)
        {
            if (connectCheck())
            {
                // SelectH0H1 runs first, so the window gets the merged F00 and F01 list with every
                // item checked.
                SelectH0H1();
                ParaSynch ParaSynch = new ParaSynch(ref paraTree, ParaOpt.READ);
                ParaSynch.Owner = win;
                ParaSynch.Show(); 
            }
        }

        private void SetH0H1_Click(object sender, RoutedEventArgs e)
        {
            if (connectCheck())
            {
                SelectH0H1();
                ParaSynch ParaSynch = new ParaSynch(ref paraTree, ParaOpt.WRITE);
                ParaSynch.Owner = win;
                ParaSynch.Show();
            }
        }

        public void ParaSave_Click(object sender, RoutedEventArgs e)
        {
            List<ParaSaveItem> paraList = new List<ParaSaveItem>();
            // Only checked items are saved; with none, a message is shown and no dialog opens.
            foreach (var ins in paraTree)
            {
                if (ins.state)
                {
                    paraList.Add(new ParaSaveItem { number = ins.number, name = ins.name, value = ins.currentVal.ToString() });                  
                }
            }
            if (paraList.Count == 0)
            {
                string str=LanguageHelper.GetText("ParaManage.checkedObject");
                MessageBox.Show(str);
                return ;
            }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "文本文件|*.txt";
            sfd.InitialDirectory = MainWindow.StartupPath + @"\WaveDatas";
            // The default name is a 14-digit timestamp from year to second, followed by .txt.
            sfd.FileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
            if (sfd.ShowDialog() == true)
            {
                string path = sfd.FileName;
                // The file's first line is the database file name; each further line is
                // "number,name,value" with CRLF endings.
                string resStr = Path.GetFileName(ParaManageDB.DBRoute) + "\r\n";
                foreach (var item in paraList)
                {
                    resStr += item.number + "," + item.name + "," + item.value + "\r\n";
                }
                File.WriteAllText(path, resStr);
            }
        }

        public void ParaCmp_Click(object sender, RoutedEventArgs e)
        {
            //将当前参数与数据库参数比较
            ParameterCompare paraCmp = new ParameterCompare(paraTree);
            paraCmp.Owner=win;
            paraCmp.Show();
        }

        public void ParaWrite_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new window and replaces the static reference.
            paraWrite = new ParameterWritting();
            paraWrite.Owner = win;
            paraWrite.Show();
        }

        private void AttrG_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Set before anything else, so the mouse handler that follows keeps this row checked
            // instead of unchecking it.
            this.IsAttrGDoubleClicked = true;
            ParaTab para = AttrG.CurrentCell.Item as ParaTab;
            if (para != null && !para.state)
            {
                para.state = true;
            }
            if (connectCheck()&&para!=null)
            {
                Window paraSet = new ParameterSeting(ref para);
                // Exceptions from showing the settings window are caught and ignored.
                try
                {
                    paraSet.Show();
                }
                catch (Exception)
                {

                }
            }
        }

        private void AttrG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParaTab para = AttrG.CurrentCell.Item as ParaTab;
            DataGrid dg = sender as DataGrid;
            // Clicks whose current cell is in the first displayed column do not toggle the row
            // here.
            if (para != null && dg.CurrentColumn.DisplayIndex != 0)
            {
                if (para.state)
                {                    
                    para.state = false;
                }
                else
                {                   
                    para.state = true;
                }
            }
        }

        private void SelectRow_Click(object sender, MouseButtonEventArgs e)
        {
            ParaTab para = AttrG.CurrentCell.Item as ParaTab;
            if (para != null)
            {
                // After a double-click the row stays checked, and clearing the flag lets the next
                // single click toggle again.
                if (IsAttrGDoubleClicked)    //双击处理
                {   
                    if (!para.state)
                    {
                        para.state = true;
                    }
                    IsAttrGDoubleClicked = false;
                    return;
                }

                if (para.state)
                {
                    para.state = false;
                }
                else
                {
                    para.state = true;
                }
            }
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            // Looks up template parts by name; if the template does not have them, FindName
            // returns null and that step is skipped.
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }

        #endregion

    }

    #region Parameter write and save datatype
    /// <summary>
    /// 参数保存
    /// </summary>
    public class ParaSaveItem
    {
        /// <summary>
        /// Function number
        /// </summary>
        public  string number { get; set; }
        /// <summary>
        /// Function Name
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Function value
        /// </summary>
        public string value { get; set; }
    }

    /// <summary>
    /// Para write
    /// </summary>
    public class ValueItem
    {
        /// <summary>
        /// para value
        /// </summary>
        public int value { get; set; }
        /// <summary>
        /// para decribe
        /// </summary>
        public string decribe { get; set; }
    }
    #endregion
}
