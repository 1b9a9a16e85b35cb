using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type EC550: internal temperature (NTC) and an external input. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class EC550 : MicroLogDevice, ISerializable
    {
        public EC550() : base() { }

        public EC550(string UID) : base(UID) { }

        public EC550(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public EC550(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.EC550;
        }

        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();

            lock (SetSensorLock)
            {
                try
                {
                    AddInternalNTCSensor();
                    AddExternalSensor();
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR EC550 SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
