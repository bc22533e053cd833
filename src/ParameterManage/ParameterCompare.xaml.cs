/*
 * Filters the caller's rows once, when the window is built, and binds the result to the grid. The
 * list is fixed at that point, so a row whose value changes later is neither added nor removed,
 * though the listed objects are the caller's own.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Servo.WPF.ParameterManage
{
    /// <summary>
    /// ParameterCompare.xaml 的交互逻辑: lists the rows whose current value differs from the
    /// default value.
    /// </summary>
    public partial class ParameterCompare : Window
    {
        public ParameterCompare(ObservableCollection<ParaTab> paras)
        {
            InitializeComponent();
            OnSetLanguage();
            AttrCmp.DataContext = paras.Where(p => p.currentVal != p.defaultVal).ToList();
            this.Closing += ParameterCompare_Closing;
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("ParameterCompare.ParameterCompare");
            LanguageHelper.SetLanguage(gridCompare.Children, this.GetType().Name);
        }

        void ParameterCompare_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Focus();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
