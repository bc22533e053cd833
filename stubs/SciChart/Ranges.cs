// Stand-in for SciChart WPF 3.x (commercial, not served here): ranges and the viewport manager.
using System;
using System.Windows.Markup;
using Abt.Controls.SciChart.Visuals.Axes;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.ChartModifiers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Model.DataSeries")]

namespace Abt.Controls.SciChart
{
    public interface IRange
    {
        IComparable Min { get; }
        IComparable Max { get; }
        IComparable Diff { get; }
        void SetMinMax(double min, double max);
    }

    /// <summary>A range of doubles; SetMinMax changes it in place.</summary>
    public class DoubleRange : IRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
        IComparable IRange.Min => Min;
        IComparable IRange.Max => Max;
        public IComparable Diff => Max - Min;

        public void SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    public class RenderPassInfo
    {
    }

    /// <summary>Gives each axis its current visible range; derived managers adjust it.</summary>
    public class DefaultViewportManager
    {
        protected virtual IRange OnCalculateNewXRange(IAxis xAxis)
        {
            return xAxis.VisibleRange;
        }

        /// <summary>
        /// The range comes back unchanged whatever AutoRange says, unlike SciChart's manager, which
        /// auto-ranges an axis set to do so.
        /// </summary>
        protected virtual IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            return yAxis.VisibleRange;
        }
    }
}
