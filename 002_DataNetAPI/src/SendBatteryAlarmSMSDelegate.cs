using System.ComponentModel;

namespace DataNetAPI{
    /// <summary>
    /// Summary description for SendBatteryAlarmSMSDelegate.
    /// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public delegate void SendBatteryAlarmSMSDelegate (DataNetBase.Devices.GenericDevice DeviceInfo);
}
