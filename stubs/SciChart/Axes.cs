// Stand-in for SciChart WPF 3.x (commercial, not served here): axes keep their visible range.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public enum AutoRange { Once, Always, Never }

    public enum AxisAlignment { Left, Right, Top, Bottom }

    public interface IAxis
    {
        string Id { get; set; }
        AutoRange AutoRange { get; set; }
        IRange VisibleRange { get; set; }
        string AxisTitle { get; set; }
        Visibility Visibility { get; set; }
    }

    public class AxisCollection : System.Collections.ObjectModel.ObservableCollection<IAxis>
    {
    }

    public class NumericAxis : Control, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            "VisibleRange", typeof(IRange), typeof(NumericAxis),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public NumericAxis()
        {
            VisibleRange = new DoubleRange(0, 10);
        }

        public string Id { get; set; }
        public AutoRange AutoRange { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public string AxisTitle { get; set; }
        public Brush TickTextBrush { get; set; }
        public Color AxisBandsFill { get; set; }

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        /// <summary>
        /// Spacing of the major ticks: the 1-2-5 step that cuts the visible range into about ten.
        /// </summary>
        public double MajorDelta
        {
            // This value is computed and read-only in this stub; in SciChart, MajorDelta is a
            // settable axis property.
            get
            {
                double diff = Math.Abs(Convert.ToDouble(VisibleRange.Diff));
                if (diff == 0 || double.IsNaN(diff) || double.IsInfinity(diff))
                {
                    return 1;
                }
                double step = Math.Pow(10, Math.Floor(Math.Log10(diff / 10)));
                double rest = diff / 10 / step;
                return rest < 1.5 ? step : rest < 3.5 ? step * 2 : rest < 7.5 ? step * 5 : step * 10;
            }
        }
    }
}
