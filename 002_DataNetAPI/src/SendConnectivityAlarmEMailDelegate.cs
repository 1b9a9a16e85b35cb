using System.ComponentModel;

namespace DataNetAPI{
    /// <summary>
    /// Summary description for SendConnectivityAlarmEMailDelegate.
    /// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public delegate void SendConnectivityAlarmEMailDelegate (DataNetBase.Devices.GenericDevice DeviceInfo);
}
