// Stand-in for SciChart WPF 3.x (commercial, not served here): the chart surface and its overview
// hold series, axes, modifiers and annotations; they do not draw.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.Visuals
{
    public class SciChartSurface : Control
    {
        private ChartModifierBase chartModifier;

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();
        public IAxis XAxis { get; set; }
        public AxisCollection YAxes { get; } = new AxisCollection();
        public ObservableCollection<AnnotationBase> Annotations { get; } = new ObservableCollection<AnnotationBase>();

        public ChartModifierBase ChartModifier
        {
            get => chartModifier;
            set
            {
                chartModifier = value;
                if (value != null)
                {
                    value.ParentSurface = this;
                }
            }
        }

        /// <summary>Updates are not drawn here, so the returned scope has nothing to release.</summary>
        public IDisposable SuspendUpdates()
        {
            return new UpdateSuspender();
        }

        /// <summary>
        /// Sets the X axis to the X extent of all points and each Y axis to the Y extent of the
        /// series drawn on it.
        /// </summary>
        public void AnimateZoomExtents(TimeSpan duration)
        {
            // The duration argument is not used in this stub: the axis ranges change at once,
            // whereas SciChart animates the zoom to the data extents over that time.
            var series = RenderableSeries.Where(s => s.DataSeries is IXyDataSeries<double, double>
                && s.DataSeries.Count > 0).ToList();
            if (series.Count == 0)
            {
                return;
            }
            if (XAxis != null)
            {
                var x = series.SelectMany(s => ((IXyDataSeries<double, double>)s.DataSeries).XValues).ToList();
                XAxis.VisibleRange.SetMinMax(x.Min(), x.Max());
            }
            foreach (IAxis axis in YAxes)
            {
                var y = series.Where(s => s.YAxisId == axis.Id)
                    .SelectMany(s => ((IXyDataSeries<double, double>)s.DataSeries).YValues).ToList();
                if (y.Count > 0)
                {
                    axis.VisibleRange.SetMinMax(y.Min(), y.Max());
                }
            }
        }

        private class UpdateSuspender : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// This overview only stores its three properties and draws nothing, while SciChart's overview
    /// draws a small copy of the series and lets the user drag the selected range.
    /// </summary>
    public class SciChartOverview : Control
    {
        public static readonly DependencyProperty ParentSurfaceProperty = DependencyProperty.Register(
            "ParentSurface", typeof(SciChartSurface), typeof(SciChartOverview));
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            "DataSeries", typeof(IDataSeries), typeof(SciChartOverview));
        public static readonly DependencyProperty SelectedRangeProperty = DependencyProperty.Register(
            "SelectedRange", typeof(IRange), typeof(SciChartOverview),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SciChartSurface ParentSurface
        {
            get => (SciChartSurface)GetValue(ParentSurfaceProperty);
            set => SetValue(ParentSurfaceProperty, value);
        }

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public IRange SelectedRange
        {
            get => (IRange)GetValue(SelectedRangeProperty);
            set => SetValue(SelectedRangeProperty, value);
        }
    }
}
