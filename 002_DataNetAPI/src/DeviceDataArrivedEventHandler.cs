/*
 * Signature for handlers that receive device data as DataNetDeviceDataEventArgs from a sender.
 */
namespace DataNetAPI
{
    public delegate void DeviceDataArrivedEventHandler	(object sender, DataNetDeviceDataEventArgs e);
}
