namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// What a command did besides its answer, reported when its queue is done.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public enum CommandExecutedEnum : byte
    {
        NothingSpecial,
        DeviceAlarmWasReset,
        BootLoadWasInitiated
    }
}
