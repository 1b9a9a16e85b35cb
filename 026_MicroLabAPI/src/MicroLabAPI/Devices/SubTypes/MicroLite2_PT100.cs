using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type MicroLite2_PT100: an external PT100 input. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class MicroLite2_PT100 : MicroLiteIIDevice, ISerializable
    {
        public MicroLite2_PT100() : base() { }

        public MicroLite2_PT100(string UID) : base(UID) { }

        public MicroLite2_PT100(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLite2_PT100(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.MicroLite2_PT100;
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
                    WriteToLog("ERROR MicroLite2_PT100 SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
