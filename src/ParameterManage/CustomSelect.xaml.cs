/*
 * Shows every parameter of the Parameter table with a checkbox, set for the numbers listed in
 * CUSTOMS, and on OK writes the checked numbers back as the whole content of CUSTOMS. The grid
 * edits the state property of the ParaTab rows in paras, which is all OK_Click reads; Cancel
 * leaves CUSTOMS unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Servo.WPF.ParameterManage
{
    /// <summary>
    /// CustomSelect.xaml 的交互逻辑: picks the parameters of the custom (F**) group, which are
    /// kept in the CUSTOMS table.
    /// </summary>
    public partial class CustomSelect : Window
    {
        private ObservableCollection<ParaTab> paras = new ObservableCollection<ParaTab>();

        public CustomSelect()
        {
            InitializeComponent();
            OnSetLanguage();
            load();
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("CustomSelect.CustomSelect");
            LanguageHelper.SetLanguage(gridCustom.Children, this.GetType().Name);
        }

        /// <summary>
        /// Every parameter sorted by number, checked when CUSTOMS holds it.
        /// </summary>
        private void load()
        {
            try
            {
                // A set of the stored numbers as strings, so each parameter row is checked with
                // one lookup instead of a scan of CUSTOMS.
                HashSet<string> customs = new HashSet<string>();
                foreach (DataRow row in ParaManageDB.GetTabData("CUSTOMS").Rows)
                {
                    customs.Add(row["NUM"].ToString());
                }
                // The empty filter selects all rows; the second argument sorts them by NUM.
                foreach (DataRow row in ParaManageDB.GetTabData("Parameter").Select("", "NUM"))
                {
                    string num = row["NUM"].ToString();
                    paras.Add(new ParaTab { state = customs.Contains(num), number = num, name = row[Common.Name_Lang].ToString() });
                }
                AttrCustom.DataContext = paras;
            }
            catch (Exception ex)
            {
                // On a database error the error is only logged and the window still opens, with
                // whatever rows were added before the failure.
                Ini.WriteLog("CustomSelect load: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Replaces the CUSTOMS rows with the checked numbers.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string[] numbers = paras.Where(p => p.state).Select(p => p.number).ToArray();
            // Clearing first makes CUSTOMS hold exactly the checked numbers, with none left over
            // from before and none stored twice.
            ParaManageDB.clear("CUSTOMS");
            ParaManageDB.add("CUSTOMS", "NUM", numbers);
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
