/*
 * Builds the command that switches a logger to test mode. The packet holds only the opcode, and no
 * reply is expected, so ack parsing and verification throw.
 */
using System;
using DataNetBase.Sensors;
using AuxiliaryLibrary.MathLib;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes;

namespace MicroLabAPI.OpCodes.EC8xx
{
    /// <summary>
    /// Switch to test mode command
    /// </summary>
    [Serializable]
    class SwitchToTestMode : OpCode
    {
        public SwitchToTestMode(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.SwitchToTestMode;
        }
		protected override void InitializeOpCodeAck()
		{
		}

		public override bool ParseAck(ref byte[] data)
		{
			// There is no ack layout for this command, so any attempt to parse a reply fails.
			throw new Exception("Cannot parse acknowledgment packet.");
		}

		protected override bool VerifyAck(ref int Index)
		{
			throw new NotSupportedException();
		}

		protected override void PopulateReport()
        {
            base.PopulateReport();
            int index = OpCodes.StartByte; 
			PopulateOpCodeSend ( ref index);
		}
    }

}
