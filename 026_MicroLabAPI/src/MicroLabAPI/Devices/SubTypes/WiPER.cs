using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type WiPER: internal temperature. Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class WiPER : PicoLiteDevice, ISerializable
    {
        public WiPER() : base() { }

        public WiPER(string UID) : base(UID) { }

        public WiPER(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public WiPER(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.WiPER;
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
                    WriteToLog("ERROR WiPER SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
