/*
 * Signature for handlers told the network's new alarm status as a bool.
 */
namespace DataNetAPI{
    public delegate void NetworkAlarmStatusChangedEventHandler (bool AlarmStatus);
}
