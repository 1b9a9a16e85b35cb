/*
 * Abstract opcode for the end of a firmware upload: subclasses implement RunPostEvents and Reset,
 * and the Successful flag records the outcome.
 */
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    [System.Serializable()]
    public abstract class FirmwareUploadDone : OpCode
    {
        private bool _Successful;
        public abstract void RunPostEvents();
        public abstract void Reset();
        public bool Successful { get => _Successful; set => _Successful = value; }
        public FirmwareUploadDone(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }

    }
}
