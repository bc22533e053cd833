namespace Servo.WPF.WaveForms
{
    /// <summary>
    /// One row of the fault record grid; every value is shown as text.
    /// </summary>
    public class warningItem
    {
        public string number { get; set; }
        public string name { get; set; }
        public string waring { get; set; }
        public string time { get; set; }
        public string speed { get; set; }
        public string current { get; set; }
        public string voltage { get; set; }
        public string temp { get; set; }
        public string DI { get; set; }
    }
}
