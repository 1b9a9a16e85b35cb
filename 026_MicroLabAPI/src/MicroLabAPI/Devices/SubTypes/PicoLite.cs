using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type PicoLite: internal temperature. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class PicoLite : PicoLiteDevice, ISerializable
    {
        public PicoLite() : base() { }

        public PicoLite(string UID) : base(UID) { }

        public PicoLite(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public PicoLite(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.PicoLite;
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
                    WriteToLog("ERROR PicoLite SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
