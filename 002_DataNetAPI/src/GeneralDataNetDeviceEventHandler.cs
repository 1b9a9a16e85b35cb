/*
 * General signature for device events that carry DataNetDeviceEventArgs from a sender.
 */
namespace DataNetAPI
{
	public delegate void GeneralDataNetDeviceEventHandler	(object sender, DataNetDeviceEventArgs e);
}
