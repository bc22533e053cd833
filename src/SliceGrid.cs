using System.ComponentModel;

namespace Servo.WPF
{
    /// <summary>
    /// The cursor readings: one row for the time and one per channel. RunWave writes them on
    /// mouse moves; WaveCursorForm shows them and sets the two choices.
    /// </summary>
    public class SliceGrid
    {
        /// <summary>Keep b - a when one cursor line moves.</summary>
        public static bool IsSpaceFixed = false;
        /// <summary>True: vertical time lines (slice1, slice2); false: horizontal level lines.</summary>
        public static bool IsVerticalSelected = true;
        /// <summary>Null until a WaveCursorForm makes the rows.</summary>
        public static SliceRow cursorTime;
        public static SliceRow cursorY1;
        public static SliceRow cursorY2;
        public static SliceRow cursorY3;
        public static SliceRow cursorY4;
    }

    /// <summary>
    /// One row of the cursor table: the values at line a and line b, their difference, and the
    /// rms, max and min between the lines. Each value raises PropertyChanged.
    /// </summary>
    public class SliceRow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        double _a, _b, _b_a, _rms, _max, _min;
        public string name { get; set; }
        public double a { get => _a; set { _a = value; Changed("a"); } }
        public double b { get => _b; set { _b = value; Changed("b"); } }
        public double b_a { get => _b_a; set { _b_a = value; Changed("b_a"); } }
        public double rms { get => _rms; set { _rms = value; Changed("rms"); } }
        public double max { get => _max; set { _max = value; Changed("max"); } }
        public double min { get => _min; set { _min = value; Changed("min"); } }

        void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
