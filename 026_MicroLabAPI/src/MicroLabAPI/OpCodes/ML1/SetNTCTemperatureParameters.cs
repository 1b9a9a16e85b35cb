/*
 * Builds the outgoing ML1 command that writes Offset to the logger. It must be filled through
 * PopulateReport with a received status, which checks the logger state and then writes the opcode,
 * the offset and the checksum in that order. The parameterless PopulateReport always throws. No
 * reply is parsed: ParseAck always throws after the base call, and VerifyAck is not supported.
 */
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.ML1
{
    internal class SetNTCTemperatureParameters : OpCode
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.NTCOffset; } }
        private int _Offset;
        public int Offset { get { return _Offset; } set { _Offset = value; } }

        public SetNTCTemperatureParameters(MicroLabAPI.Devices.MicroXDevice deviceInfo) : base(deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend() { OpCodeSend = OpCodes.Send.SetNTCParameters; }

        protected override void InitializeOpCodeAck() { }

        public override bool ParseAck(ref byte[] data)
        {
            base.ParseAck(ref data);
            throw new System.Exception("Cannot parse acknowledgment packet.");
        }

        protected override bool VerifyAck(ref int Index) { throw new System.NotSupportedException(); }

        protected override void CheckPrerequisites(OpCode ReceivedStatus)
        {
            // Throws unless the received status reports RunMode as true; an argument of another
            // OpCode type fails the cast.
            if (!((Status)ReceivedStatus).RunMode) throw new System.Exception("Logger must be in stop mode in order to set serial number.");
        }

        protected override void PopulateReport()
        {
            throw new System.NotSupportedException("Please use PopulateReport(Status) instead");
        }

        protected override void PopulateReport(MicroLabAPI.OpCodes.Generic.Setup ReceivedStatus)
        {
            base.PopulateReport();
            CheckPrerequisites(ReceivedStatus);
            // Each Populate call writes at CurrentIndex, so SignCheckSum is given the index just
            // past the offset field.
            int CurrentIndex = OpCodes.StartByte;
            this.PopulateOpCodeSend(ref CurrentIndex);
            this.PopulateOffset(ref CurrentIndex); ;
            this.SignCheckSum(CurrentIndex);
        }

        protected void PopulateOffset(ref int Index)
        {
            // Index is passed by reference so the checksum step can use the position after the
            // encoded offset.
            ConvertTools.TemperatureToBytes(this.Offset, ref Index, ref OutReport);
        }
    }
}
