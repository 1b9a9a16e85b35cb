/*
 * Abstract opcode for a device test; only subclasses can set the Passed result it exposes.
 */
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    [System.Serializable()]
    public abstract class Test : OpCode
    {
        public bool Passed { get; protected set; }
        public Test(MicroXDevice deviceInfo, ProtocolTypeEnum protocolType) : base(deviceInfo, protocolType) { }
    }
}
