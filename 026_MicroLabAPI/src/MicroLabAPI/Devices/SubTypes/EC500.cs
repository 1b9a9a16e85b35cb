using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices.SubTypes
{
    /// <summary>
    /// Logger of device type EC500: internal temperature (NTC). Created by CastToSubDeviceType from the type the
    /// logger reports.
    /// </summary>
    [Serializable]
    public class EC500 : MicroLogDevice, ISerializable
    {
        public EC500() : base() { }

        public EC500(string UID) : base(UID) { }

        public EC500(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public EC500(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public override DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return DeviceTypes.Enums.EC500;
        }

        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();

            lock (SetSensorLock)
            {
                try
                {
                    AddInternalNTCSensor();
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR EC500 SetDeviceSensors - " + e.Message);
                }
            }
        }
    }
}
