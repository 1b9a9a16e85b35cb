/*
 * Abstract op code for stopping a device; it only passes the device and protocol type to OpCode.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    [Serializable]
    public abstract class Stop : OpCode
    {
        public Stop(MicroLabAPI.Devices.MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }
    }
}
