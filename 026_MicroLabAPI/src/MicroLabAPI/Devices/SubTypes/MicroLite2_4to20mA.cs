using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type MicroLite2_4to20mA: an external 4-20 mA input. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class MicroLite2_4to20mA : MicroLiteIIDevice, ISerializable
    {
        public MicroLite2_4to20mA() : base() { }

        public MicroLite2_4to20mA(string UID) : base(UID) { }

        public MicroLite2_4to20mA(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLite2_4to20mA(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.MicroLite2_4to20mA;
        }

        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();

            lock (SetSensorLock)
            {
                try
                {
                    AddExternalSensor();
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR MicroLite2_4to20mA SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
