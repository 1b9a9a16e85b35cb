/*
 * Outgoing ML1 command that sets the logger to Fahrenheit; the report is the opcode at StartByte
 * plus a checksum, sized by PacketSizeSend.SetFahrenheit.
 */
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.ML1
{
    internal class SwitchToFahrenheit : OpCode
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.SetFahrenheit; } }

        public SwitchToFahrenheit(MicroLabAPI.Devices.MicroXDevice deviceInfo) : base(deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend() { OpCodeSend = OpCodes.Send.SetFahrenheit; }

        protected override void InitializeOpCodeAck() { }

        /// <summary>
        /// No reply is parsed for this command: the base ParseAck runs and then an exception is
        /// always thrown.
        /// </summary>
        public override bool ParseAck(ref byte[] data)
        {
            base.ParseAck(ref data);
            throw new System.Exception("Cannot parse acknowledgment packet.");
        }

        protected override bool VerifyAck(ref int Index) { throw new System.NotSupportedException(); }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int CurrentIndex = OpCodes.StartByte;
            this.PopulateOpCodeSend(ref CurrentIndex);
            this.SignCheckSum(CurrentIndex);
        }

    }
}
