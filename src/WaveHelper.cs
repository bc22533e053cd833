/*
 * Holds process-wide static state for waveform charting: timers, sampling settings, raw value
 * lists, three groups of four SciChart XY series, line colors, slice annotations and axes.
 * CH_Select describes one selectable channel, and MinMaxVisible carries X bounds and per-channel Y
 * statistics. None of these types contains logic; every value is read and written by its users.
 */
using System;
using System.Collections.Generic;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.Annotations;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.ChartModifiers;
using System.Windows.Media;
using System.Windows.Threading;
using Abt.Controls.SciChart.Visuals;

namespace Servo.WPF
{
    /// <summary>
    /// All members are static and initialized once, when the type is first used, so every user
    /// shares the same series, axes, annotations and timers.
    /// </summary>
    public class WaveHelper
    {
        public static double wiX = 0;
        /// <summary>
        /// The timers are created here with no interval or Tick handler attached.
        /// </summary>
        public static DispatcherTimer waveTimer = new DispatcherTimer();
        public static DispatcherTimer LongClickTimer = new DispatcherTimer();
        public static double TimeTick;
        public static bool IsSingleSample = false;
        public static bool IsMouseUp = false;
        /// <summary>
        /// maxFifoSize and FifoSize are independent fields, and nothing here keeps FifoSize at or
        /// below maxFifoSize.
        /// </summary>
        public static int maxFifoSize = 3000000;
        public static int FifoSize = 1000;
        public static DispatcherTimer axisTimer = new DispatcherTimer();
        public static double freq = 0;
        public static Image image;
        public static List<double> cmbList = new List<double>();
        public static List<double> cmbListX = new List<double>();
        public static string DirPath = "";
        /// <summary>
        /// Each group of four (plain, Copy, Cmp) holds separate XyDataSeries instances with double
        /// X and Y values.
        /// </summary>
        public static IXyDataSeries<double, double> series1 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series2 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series3 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series4 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series1Copy = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series2Copy = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series3Copy = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series4Copy = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series1Cmp = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series2Cmp = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series3Cmp = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series4Cmp = new XyDataSeries<double, double>();
        /// <summary>
        /// Plain lists of doubles kept apart from the chart series; nothing here keeps them the
        /// same length.
        /// </summary>
        public static List<double> listX = new List<double>();
        public static List<double> listY1 = new List<double>();
        public static List<double> listY2 = new List<double>();
        public static List<double> listY3 = new List<double>();
        public static List<double> listY4 = new List<double>();

        /// <summary>
        /// Alpha 0 makes this color fully transparent, whatever its RGB.
        /// </summary>
        public static System.Windows.Media.Color hideColor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
        /// <summary>
        /// Left at default(Color) until assigned, which is also transparent black.
        /// </summary>
        public static System.Windows.Media.Color colorY1;
        public static System.Windows.Media.Color colorY2;
        public static System.Windows.Media.Color colorY3;
        public static System.Windows.Media.Color colorY4;

        /// <summary>
        /// One vertical slice modifier plus two vertical and two horizontal line annotations.
        /// </summary>
        public static VerticalSliceModifier verticalSliceModifier = new VerticalSliceModifier();
        public static VerticalLineAnnotation slice1 = new VerticalLineAnnotation();
        public static VerticalLineAnnotation slice2 = new VerticalLineAnnotation();
        public static HorizontalLineAnnotation slice3 = new HorizontalLineAnnotation();
        public static HorizontalLineAnnotation slice4 = new HorizontalLineAnnotation();
        /// <summary>
        /// One shared X axis and four Y axes.
        /// </summary>
        public static NumericAxis axisX = new NumericAxis();
        public static NumericAxis axisY1 = new NumericAxis();
        public static NumericAxis axisY2 = new NumericAxis();
        public static NumericAxis axisY3 = new NumericAxis();
        public static NumericAxis axisY4 = new NumericAxis();
    }
    /// <summary>
    /// Plain settable record for one channel choice. min and max are long while coefficient is
    /// double, and no check keeps min below max or ties size to anything.
    /// </summary>
    public class CH_Select
    {
        public int number { get; set; }
        public String name { get; set; }
        public String sign { get; set; }
        public double coefficient { get; set; }
        public int scale { get; set; }
        public long max { get; set; }
        public long min { get; set; }
        public int size { get; set; }
        public bool user { get; set; }
        public string unit { get; set; }
    }
    /// <summary>
    /// Holds X bounds and, for each of four Y channels, min, max, average, sum, fsum and rms, plus
    /// a single count. The values are only stored, so their consistency rests on whoever fills
    /// them.
    /// </summary>
    public class MinMaxVisible
    {
        public double minX { get; set; }
        public double maxX { get; set; }
        public double minY1 { get; set; }
        public double maxY1 { get; set; }
        public double minY2 { get; set; }
        public double maxY2 { get; set; }
        public double minY3 { get; set; }
        public double maxY3 { get; set; }
        public double minY4 { get; set; }
        public double maxY4 { get; set; }
        public double avgY1 { get; set; }
        public double avgY2 { get; set; }
        public double avgY3 { get; set; }
        public double avgY4 { get; set; }
        public double sumY1 { get; set; }
        public double sumY2 { get; set; }
        public double sumY3 { get; set; }
        public double sumY4 { get; set; }
        public double fsumY1 { get; set; }
        public double fsumY2 { get; set; }
        public double fsumY3 { get; set; }
        public double fsumY4 { get; set; }
        public double rmsY1 { get; set; }
        public double rmsY2 { get; set; }
        public double rmsY3 { get; set; }
        public double rmsY4 { get; set; }
        public int count { get; set; }
    }
}
