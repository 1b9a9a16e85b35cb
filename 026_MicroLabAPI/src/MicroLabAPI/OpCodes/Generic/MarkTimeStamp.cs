/*
 * Abstract opcode base with no members of its own beyond forwarding the device and protocol to
 * OpCode.
 */
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    [System.Serializable()]
    public abstract class MarkTimeStamp : OpCode
    {
        public MarkTimeStamp(MicroXDevice deviceInfo, ProtocolTypeEnum protocolTypeEnum) : base(deviceInfo, protocolTypeEnum) { }
    }
}
