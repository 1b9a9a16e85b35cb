namespace DataNetAPI
{
    using System.ComponentModel;
    
    /// <summary>
    /// Summary description for DataLoggerModeEnum.
    /// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public enum DataLoggerModeEnum : byte
    {
	    /// <summary>
	    /// Single-bit flags meant to be combined in one byte, so each new member needs its own
	    /// unused bit.
	    /// </summary>
	    Run								= 0x01,
	    Input1AsNTCForCalibration			= 0x02,
	    /// <summary>
	    /// Shares bit 0x02 with Input1AsNTCForCalibration, so testing either name reports the other
	    /// as set too.
	    /// </summary>
	    EnableLoggerRepeater				= 0x02,
	    CalibrationRunMode				= 0x04,
	    TCCompensationOn					= 0x08,
        InternalTemperatureNTCTypeOnCalibrationRunMode = 0x10,
        Fahrenheit = 0x20,
        //This bit is set when the system hi-lights RED the alarm label, indicating
        //that the alarm status changed to connectivity pre-alarm
        IndicateAlarmOnPreAlarm = 0x40,
        DeviceHasUnsentDataInMemory = 0x80,
    }
}
