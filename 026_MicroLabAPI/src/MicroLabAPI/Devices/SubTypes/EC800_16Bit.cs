using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type EC800_16Bit: internal temperature and an external input (16-bit). Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class EC800_16Bit : MicroLog16BitDevice, ISerializable
    {
        public EC800_16Bit() : base() { }

        public EC800_16Bit(string UID) : base(UID) { }

        public EC800_16Bit(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public EC800_16Bit(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.EC800_16Bit;
        }

        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();

            lock (SetSensorLock)
            {
                try
                {
                    AddInternalDigitalTemperatureSensor();
                    AddExternalSensor();
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR EC800_16Bit SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
