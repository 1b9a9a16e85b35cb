using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type EC850_16Bit: temperature, humidity, dew point and an external input (16-bit). Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class EC850_16Bit : MicroLog16BitDevice, ISerializable
    {
        public EC850_16Bit() : base() { }

        public EC850_16Bit(string UID) : base(UID) { }

        public EC850_16Bit(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public EC850_16Bit(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.EC850_16Bit;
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
                    WriteToLog("ERROR EC850_16Bit SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
