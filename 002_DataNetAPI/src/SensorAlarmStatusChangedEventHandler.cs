/*
 * Signature that reports a sensor's alarm change: device, sensor index, time, status and value.
 */
using System;

namespace DataNetAPI
{
    using DataNetBase.Sensors;

    public delegate void SensorAlarmStatusChangedEventHandler(DataNetDevice DataNetDeviceInfo, SensorIndexEnum SensorIndexE, DateTime AlarmTime, AlarmStatusEnum AlarmStatus, float AlarmValue);
}
