using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type MicroLite2_Temp: internal temperature. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class MicroLite2_Temp : MicroLiteIIDevice, ISerializable
    {
        public MicroLite2_Temp() : base() { }

        public MicroLite2_Temp(string UID) : base(UID) { }

        public MicroLite2_Temp(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLite2_Temp(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.MicroLite2_Temp;
        }

        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();

            lock (SetSensorLock)
            {
                try
                {
                    AddInternalDigitalTemperatureSensor();
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR MicroLite2_Temp SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
