/*
 * Builds the EC8xx stop command. After base population, its report carries just the Send.Stop
 * opcode from StartByte, and no acknowledgment opcode is set.
 */
using System;

using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class Stop : Generic.Stop
    {
        public Stop(MicroXDevice deviceInfo) : base(deviceInfo, deviceInfo.Protocol) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.Stop;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        public override bool ParseAck(ref byte[] data)
        {
            // Base parsing runs first and then an exception is always thrown, so no reply to this
            // command is decoded.
            base.ParseAck(ref data);
            throw new Exception("Cannot parse acknowledgment packet.");
        }

        protected override bool VerifyAck(ref int Index)
        {
            throw new NotSupportedException();
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();

            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
        }

    }
}
