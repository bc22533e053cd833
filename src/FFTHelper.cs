/*
 * Static shared state for a chart with an X axis and four Y channels: raw value lists, display
 * lists, four XY data series, a SciChart surface reference, a freq value and a shared
 * DispatcherTimer. There are no methods, so code that uses this class reads and writes the fields
 * directly. Nothing here clears them or coordinates access between threads.
 */
using System.Collections.Generic;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using System.Windows.Threading;

namespace Servo.WPF
{
    public class FFTHelper
    {
        public static double freq;
        public static SciChartSurface sciChart;
        /// <summary>
        /// Created but neither configured nor started here.
        /// </summary>
        public static DispatcherTimer LongClickTimer = new DispatcherTimer();
        public static List<double> rawX = new List<double>();
        public static List<double> rawY1 = new List<double>();
        public static List<double> rawY2 = new List<double>();
        public static List<double> rawY3 = new List<double>();
        public static List<double> rawY4 = new List<double>();

        /// <summary>
        /// Created empty when the class is first used, and shared by every reader.
        /// </summary>
        public static IXyDataSeries<double, double> series1 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series2 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series3 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series4 = new XyDataSeries<double, double>();
        public static List<double> listX = new List<double>();
        public static List<double> listY1 = new List<double>();
        public static List<double> listY2 = new List<double>();
        public static List<double> listY3 = new List<double>();
        public static List<double> listY4 = new List<double>();
    }
}
