/*
 * Abstract opcode base that only passes the device and protocol to OpCode; subclasses supply all
 * behaviour.
 */
namespace MicroLabAPI.OpCodes.Generic
{
    [System.Serializable()]
    public abstract class EraseEprom : OpCode
    {
        public EraseEprom(MicroLabAPI.Devices.MicroXDevice deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType)
        {
        }
    }
}
