using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;

namespace Servo.WPF
{
    /// <summary>
    /// Amplitude spectrum of the four channels between the cursor lines slice1 and slice2, on its
    /// own chart (FFTHelper.sciChart) whose Y axes and series 0..3 follow channels 1..4.
    /// </summary>
    public partial class WaveFFT : Window
    {
        /// <summary>Raised when the form has closed while it was shown.</summary>
        public event Action fftClose;
        bool closedShown;

        public WaveFFT()
        {
            InitializeComponent();
            OnSetLanguage();
            FFTHelper.sciChart = sciChart;
            axisX.AxisTitle = MsgTip.Frequent;
            axisY1.AxisTitle = axisY2.AxisTitle = axisY3.AxisTitle = axisY4.AxisTitle = MsgTip.Amptitude;
            RenderableSeries1.DataSeries = FFTHelper.series1;
            RenderableSeries2.DataSeries = FFTHelper.series2;
            RenderableSeries3.DataSeries = FFTHelper.series3;
            RenderableSeries4.DataSeries = FFTHelper.series4;
            // The channel colours of the wave chart, once RunWave has chosen them.
            Color[] colors = { WaveHelper.colorY1, WaveHelper.colorY2, WaveHelper.colorY3, WaveHelper.colorY4 };
            for (int c = 0; c < 4; c++)
            {
                if (colors[c].A != 0) sciChart.RenderableSeries[c].SeriesColor = colors[c];
            }
            ShowSpectrum();

            // A form that RunWave has hidden and that closes only with the program stays silent.
            Closing += (s, e) =>
            {
                closedShown = IsVisible;
                (Application.Current.MainWindow as MainWindow).Focus();
            };
            Closed += (s, e) =>
            {
                if (FFTHelper.sciChart == sciChart) FFTHelper.sciChart = null;
                if (closedShown) fftClose?.Invoke();
            };
        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText("WaveFFT.WaveFFT");
        }

        /// <summary>
        /// Fills FFTHelper.series1..4 with the spectra of the samples whose X lies between the
        /// two lines (either order), at FFTHelper.freq Hz.
        /// </summary>
        private void ShowSpectrum()
        {
            try
            {
                double x1 = Convert.ToDouble(WaveHelper.slice1.X1);
                double x2 = Convert.ToDouble(WaveHelper.slice2.X1);
                List<int> index = Enumerable.Range(0, WaveHelper.listX.Count)
                    .Where(i => WaveHelper.listX[i] >= Math.Min(x1, x2) && WaveHelper.listX[i] <= Math.Max(x1, x2)).ToList();
                List<double>[] lists = { WaveHelper.listY1, WaveHelper.listY2, WaveHelper.listY3, WaveHelper.listY4 };
                IXyDataSeries<double, double>[] series = { FFTHelper.series1, FFTHelper.series2, FFTHelper.series3, FFTHelper.series4 };
                for (int c = 0; c < 4; c++)
                {
                    double[] amp = Spectrum.AmplitudeSpectrum(index.Select(i => lists[c][i]).ToList());
                    series[c].Clear();
                    series[c].Append(Enumerable.Range(0, amp.Length).Select(k => Spectrum.Frequency(k, amp.Length, FFTHelper.freq)), amp);
                }
                sciChart.AnimateZoomExtents(TimeSpan.Zero);
            }
            catch (Exception ex)
            {
                Ini.WriteLog("ShowSpectrum: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
