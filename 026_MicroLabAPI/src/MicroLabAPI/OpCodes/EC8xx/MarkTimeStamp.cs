using System;

using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
    /// <summary>
    /// Sends the time-stamp opcode and the checksum; the logger answers with an OpCodeAck.
    /// </summary>
    [Serializable]
    public class MarkTimeStamp : Generic.MarkTimeStamp
    {
        public MarkTimeStamp(MicroXDevice deviceInfo) : base(deviceInfo, deviceInfo.Protocol) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.TimeStamp;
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
