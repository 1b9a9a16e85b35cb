/*
 * Abstract opcode base that only forwards the device and protocol type to OpCode.
 */
namespace MicroLabAPI.OpCodes.Generic
{
    [System.Serializable()]
    public abstract class SetDFU : OpCode
    {

        public SetDFU(MicroLabAPI.Devices.MicroXDevice deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType)
        {
        }
    }
}
