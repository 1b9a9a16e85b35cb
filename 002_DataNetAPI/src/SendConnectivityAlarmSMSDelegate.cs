using System.ComponentModel;

namespace DataNetAPI{
    /// <summary>
    /// Summary description for SendConnectivityAlarmSMSDelegate.
    /// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public delegate void SendConnectivityAlarmSMSDelegate (DataNetBase.Devices.GenericDevice DeviceInfo);
}
