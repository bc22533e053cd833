using System;
using System.Collections.Generic;
using System.Globalization;

namespace Servo.WPF
{
    /// <summary>
    /// Number helpers shared by the windows: lenient parsing, rounding for the cursor table and
    /// the scale lists, and the slope the edge triggers test.
    /// </summary>
    public static class Common
    {
        /// <summary>The database column that holds the names.</summary>
        public const string Name_Lang = "Name";

        /// <summary>The whole number in x's text; 0 for null, "" or text that is not one.</summary>
        public static int ToInt(object x)
        {
            int val;
            return x != null && int.TryParse(x.ToString(), out val) ? val : 0;
        }

        /// <summary>
        /// x as a double: numbers are converted, text is parsed; 0 for null, "" or text that is not
        /// a number.
        /// </summary>
        public static double ToDouble(object x)
        {
            double val;
            if (x is IConvertible && !(x is string))
            {
                return Convert.ToDouble(x);
            }
            return x != null && double.TryParse(x.ToString(), out val) ? val : 0;
        }

        /// <summary>A cursor table reading: 3 decimals.</summary>
        public static double Round(double x)
        {
            return Math.Round(x, 3);
        }

        /// <summary>A chart value (IComparable) as a cursor table reading.</summary>
        public static double Round(IComparable x)
        {
            return Round(ToDouble(x));
        }

        /// <summary>
        /// x to 3 significant digits, so a visible span can stand in the scale lists. Example:
        /// 1234.5 gives 1230, 0.012345 gives 0.0123.
        /// </summary>
        public static double RoundToCmb(double x)
        {
            if (x == 0 || double.IsNaN(x) || double.IsInfinity(x))
            {
                return x;
            }
            int digits = 2 - (int)Math.Floor(Math.Log10(Math.Abs(x)));
            if (digits >= 0)
            {
                return Math.Round(x, Math.Min(digits, 15));
            }
            double scale = Math.Pow(10, -digits);
            return Math.Round(x / scale) * scale;
        }

        /// <summary>The digit count of x's integer part. Example: 0.125 gives 1, 2500 gives 4.</summary>
        public static int len(double x)
        {
            return Math.Truncate(Math.Abs(x)).ToString("0", CultureInfo.InvariantCulture).Length;
        }

        /// <summary>
        /// The 1-2-5 scale steps around a value: the 6 steps below a, a and b (once when equal),
        /// and the 6 steps above b. With a == b the value is entry Count / 2. Example: 10 gives
        /// 0.1 0.2 0.5 1 2 5 10 20 50 100 200 500 1000. A value that is not above 0 gives only
        /// itself.
        /// </summary>
        public static List<double> GetNumList(double a, double b)
        {
            List<double> list = new List<double>();
            if (a <= 0 || b <= 0)
            {
                list.Add(a);
                return list;
            }
            List<double> below = new List<double>();
            List<double> above = new List<double>();
            int low = (int)Math.Floor(Math.Log10(a)) - 3;
            int high = (int)Math.Floor(Math.Log10(b)) + 3;
            for (int power = low; power <= high; power++)
            {
                foreach (int mantissa in new int[] { 1, 2, 5 })
                {
                    // Parsed from text so that 0.2 and 0.05 are the nearest doubles, not products.
                    double step = double.Parse(mantissa + "E" + power, CultureInfo.InvariantCulture);
                    if (step < a)
                    {
                        below.Add(step);
                    }
                    else if (step > b)
                    {
                        above.Add(step);
                    }
                }
            }
            list.AddRange(below.GetRange(below.Count - 6, 6));
            list.Add(a);
            if (b != a)
            {
                list.Add(b);
            }
            list.AddRange(above.GetRange(0, 6));
            return list;
        }

        /// <summary>
        /// The least-squares slope of y over x (pairs up to the shorter list); 0 for fewer than 2
        /// points or when all x are equal.
        /// </summary>
        public static double GetWaveGradient(List<double> x, List<double> y)
        {
            int n = Math.Min(x.Count, y.Count);
            if (n < 2)
            {
                return 0;
            }
            double meanX = 0, meanY = 0;
            for (int i = 0; i < n; i++)
            {
                meanX += x[i] / n;
                meanY += y[i] / n;
            }
            double sxy = 0, sxx = 0;
            for (int i = 0; i < n; i++)
            {
                sxy += (x[i] - meanX) * (y[i] - meanY);
                sxx += (x[i] - meanX) * (x[i] - meanX);
            }
            return sxx == 0 ? 0 : sxy / sxx;
        }
    }
}
