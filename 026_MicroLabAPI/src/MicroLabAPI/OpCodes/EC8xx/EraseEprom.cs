using System;

using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
    /// <summary>
    /// Sends only its opcode and the checksum; the logger answers with an OpCodeAck.
    /// </summary>
    [Serializable]
    public class EraseEprom : Generic.EraseEprom
    {
        public EraseEprom(MicroXDevice deviceInfo) : base(deviceInfo, deviceInfo.Protocol) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.EraseEprom;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();

            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            SignCheckSum(Index);
        }
    }
}
