/*
 * Signature for queue progress handlers, which reuses DataNetDeviceEventArgs with a sender.
 */
namespace DataNetAPI
{
    public delegate void UpdateQueueProgressEventHandler(object sender, DataNetDeviceEventArgs e);
}
