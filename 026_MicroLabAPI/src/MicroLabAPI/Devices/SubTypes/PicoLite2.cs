using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type PicoLite2: internal temperature. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class PicoLite2 : PicoLiteIIDevice, ISerializable
    {
        public PicoLite2() : base() { }

        public PicoLite2(string UID) : base(UID) { }

        public PicoLite2(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public PicoLite2(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.PicoLite2;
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
                    WriteToLog("ERROR PicoLite2 SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
