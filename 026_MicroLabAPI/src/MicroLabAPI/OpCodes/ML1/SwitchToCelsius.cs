/*
 * Two outgoing ML1 commands with no payload: one sets the logger to Celsius, the other switches it
 * to test mode. Each report holds only the opcode at StartByte followed by a checksum, and its
 * length comes from the matching PacketSizeSend entry. Neither command parses a reply, so ParseAck
 * always throws after the base call and VerifyAck is not supported.
 */
using System;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.ML1
{
    internal class SwitchToCelsius : OpCode
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.SetCelsius; } }

        public SwitchToCelsius(MicroLabAPI.Devices.MicroXDevice deviceInfo) : base(deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend() { OpCodeSend = OpCodes.Send.SetCelsius; }

        protected override void InitializeOpCodeAck() { }

        public override bool ParseAck(ref byte[] data)
        {
            base.ParseAck(ref data);
            throw new Exception("Cannot parse acknowledgment packet.");
        }

        protected override bool VerifyAck(ref int Index) { throw new System.NotSupportedException(); }

        /// <summary>
        /// The base call runs first; SignCheckSum then gets the index just after the opcode.
        /// </summary>
        protected override void PopulateReport()
        {
            base.PopulateReport();
            int CurrentIndex = OpCodes.StartByte;
            this.PopulateOpCodeSend(ref CurrentIndex);
            this.SignCheckSum(CurrentIndex);
        }
    }

    /// <summary>
    /// Same layout as SwitchToCelsius, sending the test-mode opcode instead.
    /// </summary>
    internal class SwitchToTestMode : OpCode
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.TestMode; } }

        public SwitchToTestMode(MicroXDevice deviceInfo) : base(deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend() { OpCodeSend = OpCodes.Send.SwitchToTestMode; }

        protected override void InitializeOpCodeAck() { }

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
