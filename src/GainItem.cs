namespace Servo.WPF
{
    /// <summary>
    /// One tuning parameter of the gain page and the control that shows it (a list parameter has
    /// select set and input null, a number parameter the other way round), as funItem is for the
    /// inertia page.
    /// </summary>
    public class GainItem : funItem
    {
        /// <summary>
        /// Set when the value is to be written with the next write pass.
        /// </summary>
        public bool writeFlag { get; set; }
    }

    /// <summary>
    /// One sample row of the gain page's monitor grid.
    /// </summary>
    public class MonitorPara
    {
        public int ID { get; set; }
        public long motionTimes { get; set; }
        public long overshootPulseNo { get; set; }
        public long torque { get; set; }
    }
}
