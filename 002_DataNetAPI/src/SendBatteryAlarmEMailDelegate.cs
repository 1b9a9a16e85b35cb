using System.ComponentModel;

namespace DataNetAPI{
    /// <summary>
    /// Summary description for SendBatteryAlarmEMailDelegate.
    /// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public delegate void SendBatteryAlarmEMailDelegate (DataNetBase.Devices.GenericDevice DeviceInfo);
}
