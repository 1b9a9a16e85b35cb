/*
 * Represents the ML1 acknowledgement that reports wrong data. Its InReportSize tells OpCodeList
 * how many bytes to cut from the stream, and ParseAck verifies it before raising
 * WrongDataOpCodeEvent.
 */
namespace MicroLabAPI.OpCodes.ML1
{
    public class WrongData : OpCode
    {
        public override int InReportSize { get { return OpCodes.PacketSizeAck.ErrorWrongData; } }

        private event ErrorOpCodeDelegate WrongDataOpCodeEvent;

        public WrongData(MicroLabAPI.Devices.MicroXDevice deviceInfo) : base(deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend() { }

        /// <summary>
        /// The ack opcode is kept in OpCodeSend so PopulateReport can write it at StartByte; no
        /// checksum follows.
        /// </summary>
        protected override void InitializeOpCodeAck() { OpCodeSend = OpCodes.Ack.ErrorWrongData; }

        public override bool ParseAck(ref byte[] data)
        {
            // The base result is returned even when VerifyAck fails.
            bool outcome = base.ParseAck(ref data);
            int CurrentIndex = OpCodes.StartByte;
            // Raised only when the ack verifies and a handler is attached.
            if (VerifyAck(ref CurrentIndex) && WrongDataOpCodeEvent != null) WrongDataOpCodeEvent();
            return outcome;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int CurrentIndex = OpCodes.StartByte;
            this.PopulateOpCodeSend(ref CurrentIndex);
        }
    }
}
