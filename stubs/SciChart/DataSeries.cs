// Stand-in for SciChart WPF 3.x (commercial, not served here): data series that keep their points.
using System;
using System.Collections.Generic;

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public interface IDataSeries
    {
        int Count { get; }
        void Clear();
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        int? FifoCapacity { get; set; }
        IList<TX> XValues { get; }
        IList<TY> YValues { get; }
        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
    }

    /// <summary>
    /// X and Y values in step. With FifoCapacity set, an append beyond it drops the oldest points.
    /// </summary>
    public class XyDataSeries<TX, TY> : IXyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        public int? FifoCapacity { get; set; }
        public IList<TX> XValues => xValues;
        public IList<TY> YValues => yValues;
        public int Count => xValues.Count;

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            xValues.AddRange(x);
            yValues.AddRange(y);
            if (FifoCapacity.HasValue && xValues.Count > FifoCapacity.Value)
            {
                int drop = xValues.Count - Math.Max(FifoCapacity.Value, 0);
                xValues.RemoveRange(0, drop);
                yValues.RemoveRange(0, drop);
            }
        }

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
        }
    }
}
