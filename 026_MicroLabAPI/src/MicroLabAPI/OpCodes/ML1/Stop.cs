using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Stop command of the serial protocol: opcode and checksum; the next status reply confirms it.
    /// </summary>
    [Serializable]
    public class Stop : Generic.Stop
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.Stop; } }

        public Stop(MicroXDevice deviceInfo) : base(deviceInfo, ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.Stop;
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
