/*
 * On closing, hands focus back to the application's main window and removes every child element
 * from TempGrid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Servo.WPF
{
    /// <summary>
    /// TempWin.xaml 的交互逻辑
    /// </summary>
    public partial class TempWin : Window
    {
        public TempWin()
        {
            InitializeComponent();
            this.Closing += TempWin_Closing;
        }
        void TempWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();
            // Detaching the children frees them from this window's grid.
            TempGrid.Children.Clear();
        }
    }
}
