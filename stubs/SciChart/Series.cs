// Stand-in for SciChart WPF 3.x (commercial, not served here): a line series names its data
// series, its Y axis and its colour; nothing is drawn.
using System.Windows;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        string YAxisId { get; set; }
        Color SeriesColor { get; set; }
    }

    public class FastLineRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            "DataSeries", typeof(IDataSeries), typeof(FastLineRenderableSeries));

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public string YAxisId { get; set; }
        public Color SeriesColor { get; set; }
        public int StrokeThickness { get; set; }
    }
}
