/*
 * Abstract op code for starting a device run; it only passes the device and protocol type to
 * OpCode.
 */
using System;

using MicroLabAPI.Settings;
using MicroLabAPI.Devices;
using static MicroLabAPI.Devices.DeviceTypes;

namespace MicroLabAPI.OpCodes.Generic
{
    [Serializable]
    public abstract class Run : OpCode
    {
        public Run(MicroLabAPI.Devices.MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }
    }
}
