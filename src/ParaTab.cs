using System;
using System.ComponentModel;

namespace Servo.WPF
{
    /// <summary>
    /// One parameter of the drive. The parameter grid makes its columns from the public
    /// properties in this order, column 0 (state) being the selection checkbox.
    /// </summary>
    public class ParaTab : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        bool _state;
        public bool state
        {
            get => _state;
            set { _state = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("state")); }
        }
        public string number { get; set; }
        public string name { get; set; }
        //寄存器地址 = 组号 * 256 + 组内序号
        public int addr { get; set; }
        long _currentVal;
        public long currentVal
        {
            get => _currentVal;
            set { _currentVal = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("currentVal")); }
        }
        public long defaultVal { get; set; }
        public long maxVal { get; set; }
        public long minVal { get; set; }
        public string unit { get; set; }
        //寄存器个数：1或2
        public int valSize { get; set; }
        //bit 0x02 = 可写
        public int auth { get; set; }
        //"1" = 运行中不可设置
        public string userCnf { get; set; }
        //"1" = 重启后生效
        public string setCnf { get; set; }
        /// <summary>
        /// Turns the raw register bits into the value; a field, so it is no grid column.
        /// </summary>
        public Func<long, long> get;
    }

    public class ValueConversion
    {
        /// <summary>
        /// The conversion from raw register bits to a value: 16 bits for one register, 32 for
        /// two, read as signed where the parameter's minimum is negative.
        /// </summary>
        public static Func<long, long> get(long min, int width)
        {
            if (width == 2)
            {
                if (min < 0) return raw => (int)(uint)raw;
                return raw => (uint)raw;
            }
            if (min < 0) return raw => (short)(ushort)raw;
            return raw => (ushort)raw;
        }
    }
}
