// Stand-in for SciChart WPF 3.x (commercial, not served here): chart modifiers. They take no mouse
// input; the vertical slice modifier reports each series' value at each of its lines.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.ChartModifiers
{
    public abstract class ChartModifierBase : FrameworkElement
    {
        public virtual SciChartSurface ParentSurface { get; set; }
    }

    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();

        public override SciChartSurface ParentSurface
        {
            get => base.ParentSurface;
            set
            {
                base.ParentSurface = value;
                foreach (ChartModifierBase child in ChildModifiers)
                {
                    child.ParentSurface = value;
                }
            }
        }
    }

    public class RubberBandXyZoomModifier : ChartModifierBase { }

    public class ZoomPanModifier : ChartModifierBase { }

    public class ZoomExtentsModifier : ChartModifierBase { }

    public class MouseWheelZoomModifier : ChartModifierBase { }

    public class CursorModifier : ChartModifierBase { }

    public class RolloverModifier : ChartModifierBase { }

    public class SeriesInfo
    {
        public IComparable YValue { get; set; }
    }

    public class ChartDataObject
    {
        public ObservableCollection<SeriesInfo> SeriesInfo { get; set; }
    }

    public class VerticalSliceModifier : ChartModifierBase
    {
        public ObservableCollection<VerticalLineAnnotation> VerticalLines { get; } = new ObservableCollection<VerticalLineAnnotation>();

        /// <summary>
        /// For each vertical line in order and each series of the surface in order, the Y of the
        /// stored point nearest to the line's X.
        /// </summary>
        public ChartDataObject SeriesData
        {
            get
            {
                var info = new ObservableCollection<SeriesInfo>();
                if (ParentSurface != null)
                {
                    foreach (VerticalLineAnnotation line in VerticalLines)
                    {
                        double x = Convert.ToDouble(line.X1);
                        foreach (IRenderableSeries series in ParentSurface.RenderableSeries)
                        {
                            var data = series.DataSeries as IXyDataSeries<double, double>;
                            if (data != null && data.Count > 0)
                            {
                                int i = Nearest(data.XValues, x);
                                info.Add(new SeriesInfo { YValue = data.YValues[i] });
                            }
                        }
                    }
                }
                return new ChartDataObject { SeriesInfo = info };
            }
        }

        private static int Nearest(System.Collections.Generic.IList<double> xs, double x)
        {
            // X values are in ascending order: binary search, then the closer of the two
            // neighbours.
            int lo = 0, hi = xs.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (xs[mid] < x) lo = mid + 1; else hi = mid;
            }
            return lo > 0 && Math.Abs(xs[lo - 1] - x) <= Math.Abs(xs[lo] - x) ? lo - 1 : lo;
        }
    }
}
