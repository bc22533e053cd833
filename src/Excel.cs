using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Abt.Controls.SciChart.Visuals;

namespace Servo.WPF
{
    /// <summary>
    /// The wave as CSV text: a header of the time column and the four Y axis titles, then one row
    /// per point of WaveHelper.listX and listY1..4 (invariant culture).
    /// </summary>
    public class Excel
    {
        const string TimeTitle = "Time(ms)";

        /// <summary>
        /// Writes the wave held in the WaveHelper lists under the chart's Y axis titles.
        /// </summary>
        public static void SaveWaveCSV(SciChartSurface sciChart, string path)
        {
            StringBuilder text = new StringBuilder(TimeTitle);
            for (int i = 0; i < 4; i++)
            {
                // A comma inside a title would split the column.
                text.Append(",").Append((sciChart.YAxes[i].AxisTitle ?? "").Replace(",", " "));
            }
            text.AppendLine();
            for (int i = 0; i < WaveHelper.listX.Count; i++)
            {
                text.AppendLine(string.Join(",", new double[] { WaveHelper.listX[i], WaveHelper.listY1[i],
                    WaveHelper.listY2[i], WaveHelper.listY3[i], WaveHelper.listY4[i] }
                    .Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
            }
            File.WriteAllText(path, text.ToString(), Encoding.UTF8);
            MessageBox.Show(MsgTip.SaveSuccess);
        }

        /// <summary>
        /// Appends the file's rows to WaveHelper.listX and listY1..4 and sets the chart's Y axis
        /// titles from its header. Rows that are not five numbers are passed over. For a compare
        /// (the chart holds the four compare series too) the wave is laid on the same Y axes: their
        /// titles stay, a file of other channels adds no row, and one with no row is refused.
        /// </summary>
        public static void OpenWaveCSV(SciChartSurface sciChart, string path)
        {
            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            bool compare = sciChart.RenderableSeries.Count > 4;
            string[] titles = lines.Length == 0 ? new string[0] : lines[0].Split(',');
            if (compare && lines.Length > 0 && (titles.Length != 5
                || Enumerable.Range(0, 4).Any(i => titles[i + 1] != (sciChart.YAxes[i].AxisTitle ?? "").Replace(",", " "))))
            {
                MessageBox.Show(MsgTip.ParaNotSame);
                return;
            }
            for (int i = 0; !compare && i < 4 && i + 1 < titles.Length; i++)
            {
                sciChart.YAxes[i].AxisTitle = titles[i + 1];
            }
            List<double>[] lists = { WaveHelper.listX, WaveHelper.listY1, WaveHelper.listY2, WaveHelper.listY3, WaveHelper.listY4 };
            int count = WaveHelper.listX.Count;
            double[] row = new double[5];
            for (int l = 1; l < lines.Length; l++)
            {
                string[] cells = lines[l].Split(',');
                bool ok = cells.Length == 5;
                for (int i = 0; ok && i < 5; i++)
                {
                    ok = double.TryParse(cells[i], NumberStyles.Float, CultureInfo.InvariantCulture, out row[i]);
                }
                for (int i = 0; ok && i < 5; i++)
                {
                    lists[i].Add(row[i]);
                }
            }
            if (compare && WaveHelper.listX.Count == count)
            {
                MessageBox.Show(MsgTip.WaveCannotCompare);
            }
        }
    }
}
