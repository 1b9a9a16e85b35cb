using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type MicroLite2_NTC10k: an external NTC input. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class MicroLite2_NTC10k : MicroLiteIIDevice, ISerializable
    {
        public MicroLite2_NTC10k() : base() { }

        public MicroLite2_NTC10k(string UID) : base(UID) { }

        public MicroLite2_NTC10k(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLite2_NTC10k(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.MicroLite2_NTC10k;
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
                    WriteToLog("ERROR MicroLite2_NTC10k SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
