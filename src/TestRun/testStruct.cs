/*
 * Holds one test item's editable state for data binding: DI and DO each carry a number, a name,
 * function and logic text with their option lists, and popup parameter tables, and DI adds a
 * duration. Only the setters of fun, logic and time raise PropertyChanged, so a bound view
 * refreshes just those values; replacing num, name, the lists or the tables sends no notice.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Servo.WPF.TestRun
{
    public class DI : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the property name as a literal string, which must match the property for
        /// bindings to react.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //测试项编号
        public int num { get; set; }

        //name
        public string name { get; set; }
        //功能类型参数(弹窗)
        public ParaTab funPara { get; set; } = null;
        //功能
        string _fun = "";
        public string fun
        {
            get => _fun;
            set
            {
                _fun = value;
                // Fires on every assignment, even when the new value equals the old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("fun"));
            }
        }
        //功能选择项
        public List<ParameterManage.selectItem> funSelect { get; set; } = null;
        //逻辑类型参数(弹窗)
        public ParaTab logicPara { get; set; } = null;
        //逻辑
        string _logic = "";
        public string logic
        {
            get => _logic;
            set
            {
                _logic = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("logic"));
            }
        }
        //逻辑选择项
        public List<ParameterManage.selectItem> logicSelect { get; set; } = null;
        //持续时间参数(弹窗)
        public ParaTab timePara { get; set; } = null;
        //持续时间
        int _time;
        /// <summary>
        /// Starts at 0 until assigned, and notifies under the name "time".
        /// </summary>
        public int time { get => _time; set { _time = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("time")); } }
    }
    /// <summary>
    /// Same shape as DI without the duration, so it has no time or timePara.
    /// </summary>
    public class DO : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        //测试项编号
        public int num { get; set; }

        //name
        public string name { get; set; }
        //功能类型参数(弹窗)
        public ParaTab funPara { get; set; } = null;
        //功能
        string _fun = "";
        public string fun
        {
            get => _fun;
            set
            {
                _fun = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("fun"));
            }
        }
        //功能选择项
        public List<ParameterManage.selectItem> funSelect { get; set; } = null;
        //逻辑类型参数(弹窗)
        public ParaTab logicPara { get; set; } = null;
        //逻辑
        string _logic = "";
        public string logic
        {
            get => _logic;
            set
            {
                _logic = value;
                // Like fun, this notifies on every set, including unchanged values.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("logic"));
            }
        }
        //逻辑选择项
        public List<ParameterManage.selectItem> logicSelect { get; set; } = null;
    }
}
