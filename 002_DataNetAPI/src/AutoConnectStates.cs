namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// Steps of the search for a receiver over the serial ports.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public enum AutoConnectStates : byte
    {
        ConnectToNextPort,
        WaitForReply,
        DeviceWasFound,
        DeviceWasNotFound
    }
}
