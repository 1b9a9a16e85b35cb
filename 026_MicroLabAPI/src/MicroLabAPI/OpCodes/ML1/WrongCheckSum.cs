/*
 * Represents the ML1 acknowledgement that reports a checksum mismatch. OpCodeList uses
 * InReportSize to cut it out of the incoming stream, and ParseAck verifies it before raising
 * WrongChecksumOpCodeEvent.
 */
namespace MicroLabAPI.OpCodes.ML1
{
    public class WrongCheckSum : OpCode
    {
        public override int InReportSize { get { return OpCodes.PacketSizeAck.ErrorWrongCheckSum; } }

        private event ErrorOpCodeDelegate WrongChecksumOpCodeEvent;

        public WrongCheckSum(MicroLabAPI.Devices.MicroXDevice deviceInfo) : base(deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend() { }

        /// <summary>
        /// The ack opcode is stored in OpCodeSend, which PopulateReport writes at StartByte with no
        /// checksum.
        /// </summary>
        protected override void InitializeOpCodeAck() { OpCodeSend = OpCodes.Ack.ErrorWrongCheckSum; }

        public override bool ParseAck(ref byte[] data)
        {
            // The base result is returned whatever VerifyAck says.
            bool outcome = base.ParseAck(ref data);
            int CurrentIndex = OpCodes.StartByte;
            // Raised only when the ack verifies and a handler is attached.
            if (VerifyAck(ref CurrentIndex) && WrongChecksumOpCodeEvent != null) WrongChecksumOpCodeEvent();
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
