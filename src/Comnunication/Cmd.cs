namespace Servo.WPF.Comnunication
{
    /// <summary>
    /// One queued read: size registers from addr (one Modbus 0x03 request).
    /// </summary>
    public class GetCmd
    {
        public int addr { get; set; }
        public int size { get; set; }
    }

    /// <summary>
    /// One queued write: value to the register addr (one Modbus 0x06 request).
    /// </summary>
    public class sendCmd
    {
        public ushort addr { get; set; }
        public ushort value { get; set; }
    }
}
