using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type EC850: temperature, humidity, dew point and an external input. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class EC850 : MicroLogDevice, ISerializable
    {
        public EC850() : base() { }

        public EC850(string UID) : base(UID) { }

        public EC850(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public EC850(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.EC850;
        }

        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();

            lock (SetSensorLock)
            {
                try
                {
                    AddInternalDigitalTemperatureSensor();
                    AddInternalHumiditySensor();
                    AddDewPointSensor();
                    AddExternalSensor();
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR EC850 SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
