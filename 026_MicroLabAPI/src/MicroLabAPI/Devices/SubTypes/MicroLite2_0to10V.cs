using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type MicroLite2_0to10V: an external 0-10 V input. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class MicroLite2_0to10V : MicroLiteIIDevice, ISerializable
    {
        public MicroLite2_0to10V() : base() { }

        public MicroLite2_0to10V(string UID) : base(UID) { }

        public MicroLite2_0to10V(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLite2_0to10V(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.MicroLite2_0to10V;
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
                    WriteToLog("ERROR MicroLite2_0to10V SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
