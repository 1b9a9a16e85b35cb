namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// Bits of the logger mode bytes sent in a setup command. Mode byte: 0x01 run, 0x08 start/stop
    /// push button, 0x20 Fahrenheit, 0x40 alarm on pre-alarm; the DLR and min/max reset bits are
    /// always sent cleared. Second mode byte: 0x01 anti-tamper, 0x02 cyclic.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public enum Mask : byte
    {
        RunModeMask = 0x01,
        ResetTempHumMinMaxMask = 0x04,
        StartStopPushButtonEnabledMask = 0x08,
        UseDLRWirelessLoggerModeMask = 0x10,
        UsingFahrenheitDegreesMask = 0x20,
        SoundAlarmOnWarningDetectionMask = 0x40,
        DoNotUseDLRWirelessLoggerMask = 0x80,
        AntiTamperMode = 0x01,
        CyclicMask = 0x02
    }
}
