using System;
using System.Windows;

namespace Servo.WPF
{
    /// <summary>
    /// The cursor table of the oscilloscope: the SliceGrid rows, the choice of vertical or
    /// horizontal cursor lines and the fixed-spacing check.
    /// </summary>
    public partial class WaveCursorForm : Window
    {
        /// <summary>
        /// Raised when the line choice changes and after the form has closed (RunWave then finds
        /// it not visible and switches the cursor off).
        /// </summary>
        public event Action OnChangeSlice;

        public WaveCursorForm()
        {
            InitializeComponent();
            OnSetLanguage();

            // Fresh rows for this form; the channel rows are named after the chart's Y axes.
            SliceGrid.cursorTime = new SliceRow { name = LanguageHelper.GetText("WaveCursorForm.Time") };
            SliceGrid.cursorY1 = new SliceRow { name = WaveHelper.axisY1.AxisTitle };
            SliceGrid.cursorY2 = new SliceRow { name = WaveHelper.axisY2.AxisTitle };
            SliceGrid.cursorY3 = new SliceRow { name = WaveHelper.axisY3.AxisTitle };
            SliceGrid.cursorY4 = new SliceRow { name = WaveHelper.axisY4.AxisTitle };
            dataGrid.ItemsSource = new[] { SliceGrid.cursorTime, SliceGrid.cursorY1, SliceGrid.cursorY2, SliceGrid.cursorY3, SliceGrid.cursorY4 };

            // RunWave shows the vertical lines when it opens the form.
            SliceGrid.IsVerticalSelected = true;
            rbVertical.IsChecked = true;
            cbSpaceFixed.IsChecked = SliceGrid.IsSpaceFixed;
            rbVertical.Checked += Slice_Checked;
            rbHorizontal.Checked += Slice_Checked;
            cbSpaceFixed.Click += (s, e) => SliceGrid.IsSpaceFixed = cbSpaceFixed.IsChecked == true;

            Closing += (s, e) => (Application.Current.MainWindow as MainWindow).Focus();
            Closed += (s, e) => OnChangeSlice?.Invoke();
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("WaveCursorForm.WaveCursorForm");
            LanguageHelper.SetLanguage(gridWaveCursorForm.Children, GetType().Name);
        }

        private void Slice_Checked(object sender, RoutedEventArgs e)
        {
            SliceGrid.IsVerticalSelected = rbVertical.IsChecked == true;
            OnChangeSlice?.Invoke();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
