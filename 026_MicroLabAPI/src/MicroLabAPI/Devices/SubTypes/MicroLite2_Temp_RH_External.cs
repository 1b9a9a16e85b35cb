using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type MicroLite2_Temp_RH_External: temperature, humidity, dew point and an external input. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class MicroLite2_Temp_RH_External : MicroLiteIIDevice, ISerializable
    {
        public MicroLite2_Temp_RH_External() : base() { }

        public MicroLite2_Temp_RH_External(string UID) : base(UID) { }

        public MicroLite2_Temp_RH_External(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLite2_Temp_RH_External(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.MicroLite2_Temp_RH_External;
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
                    WriteToLog("ERROR MicroLite2_Temp_RH_External SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
