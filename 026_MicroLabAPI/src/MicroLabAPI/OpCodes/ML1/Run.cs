using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Run command of the serial protocol: opcode and checksum; the next status reply confirms it.
    /// </summary>
    [Serializable]
    public class Run : Generic.Run
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.Run; } }

        public Run(MicroXDevice deviceInfo) : base(deviceInfo, ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.Run;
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
