using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type MicroLite2_Temp_RH: temperature, humidity and dew point. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class MicroLite2_Temp_RH : MicroLiteIIDevice, ISerializable
    {
        public MicroLite2_Temp_RH() : base() { }

        public MicroLite2_Temp_RH(string UID) : base(UID) { }

        public MicroLite2_Temp_RH(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLite2_Temp_RH(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.MicroLite2_Temp_RH;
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
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR MicroLite2_Temp_RH SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
