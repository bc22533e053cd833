/*
 * Holds the message and label texts as public static fields that callers read when they show a
 * message, so a text replaced at run time is the one later messages show. Several are fragments
 * joined around a number, name or code, such as DBNoAdd + number + DBAddData.
 */
namespace Servo.WPF
{
    /// <summary>
    /// Message texts shown by the windows. Each starts with its English text; a window's
    /// OnSetLanguage replaces it with the text of the language file.
    /// </summary>
    public class MsgTip
    {
        public static string ParaSettingSuccess = "Parameters written.";
        public static string ParaReadSuccess = "Parameters read.";
        /// <summary>
        /// The code or text that a failed read or write returned follows this, as in FailureGetPara
        /// + ret in the parameter windows.
        /// </summary>
        public static string FailureGetPara = "Communication failed, code: ";
        public static string SettingSuccess = "Setting succeeded.";
        /// <summary>
        /// DBNoAdd and DBAddData frame a parameter number: with P0101 the message reads "Parameter
        /// P0101 is not in the database; add it to the parameter table."
        /// </summary>
        public static string DBNoAdd = "Parameter ";
        public static string DBAddData = " is not in the database; add it to the parameter table.";
        public static string NoEquipment = "No drive found.";
        public static string NoPort = "No serial port found.";
        public static string Disconnected = "The drive is not connected.";
        public static string SyncCompleted = "Synchronisation completed.";
        public static string Start = "Start";
        public static string NonFactoryReset = "Factory reset is not allowed now.";
        /// <summary>
        /// The number of the passed-over parameter follows the colon and space.
        /// </summary>
        public static string NonWritePara = "Read-only parameter, passed over: ";
        public static string TimeErrorInput = "Enter a time within the parameter's range.";
        public static string ParaCannotWrite = "This parameter cannot be written.";
        public static string InputValid = "Enter a whole number.";
        public static string ValueOutOfRange = "The value is out of range.";
        /// <summary>
        /// The leading space lets this follow another sentence directly; the language file keeps
        /// such spaces, since values are not trimmed when they are read.
        /// </summary>
        public static string RestartEffect = " It takes effect after the drive restarts.";
        public static string StopedSetting = "Stop the motor before setting this parameter.";
        /// <summary>
        /// ErrorParaInput and ValOutOfRange start with a colon, so the text they are joined to
        /// comes before them.
        /// </summary>
        public static string ErrorParaInput = ": invalid input.";
        public static string ValOutOfRange = ": value out of range.";
        public static string NonInertiaResult = "No inertia result to write.";
        public static string InertiaWriteSuccess = "Inertia value written.";
        public static string MotorInRunning = "The motor is running.";
        /// <summary>
        /// Six labels for the fault history, from the latest fault back to the sixth latest.
        /// </summary>
        public static string Last1stfault = "Last fault";
        public static string Last2ndfault = "2nd last fault";
        public static string Last3thfault = "3rd last fault";
        public static string Last4thfault = "4th last fault";
        public static string Last5thfault = "5th last fault";
        public static string Last6thfault = "6th last fault";
        public static string WaveCannotCompare = "These waves cannot be compared.";
        public static string NoDataToWave = "No data received from the drive.";
        public static string SingleSampleComplete = "Single capture complete.";
        public static string FreqRange = "Sample period range: ";
        public static string ContainCompareWave = "Cancel the comparison before saving.";
        public static string NonDisconnect = "Connect the drive first.";
        public static string NoPoints = "There are no points.";
        public static string SaveSuccess = "Saved.";
        public static string PortError = "Serial port error.";
        public static string ParaNotSame = "The channels differ.";
        public static string MoreThan4Series = "Cancel the comparison first.";
        /// <summary>
        /// Channel, WillEnter, Status and Enter are pieces that carry their own spaces and are
        /// joined with other text rather than shown alone.
        /// </summary>
        public static string Channel = "Channel ";
        public static string WillEnter = "will enter";
        public static string Status = " state";
        public static string Enter = "entered";
        public static string WaveWillEnterTrigger = "The wave will enter the trigger.";
        public static string WaveEnterTrigger = "The wave entered the trigger.";
        public static string Frequent = "Frequency (Hz)";
        public static string Amptitude = "Amplitude";
        public static string PositiveEven = "The grad count must be an even number of at least 2.";
    }
}
