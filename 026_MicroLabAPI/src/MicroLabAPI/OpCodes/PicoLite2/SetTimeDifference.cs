/*
 * Send-only command that writes its opcode and then TimeDifference as four bytes into OutReport.
 * No ack is expected: InitializeOpCodeAck sets nothing, and ParseAck and VerifyAck throw.
 * OpCodeList supplies its send delegate in Initialize.
 */
using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    
    [Serializable]
    public class SetTimeDifference : OpCode
    {
        #region Properties

        /// <summary>
        /// Signed 32-bit value sent as-is; no range check is applied.
        /// </summary>
        public int TimeDifference
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public SetTimeDifference(MicroXDevice deviceInfo)
            : base(deviceInfo, MicroLabAPI.Settings.ProtocolTypeEnum.PicoLite)
        {
        }

        #endregion

        #region Transmit
        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.SetTimeDifference;
        }

        protected override void InitializeOpCodeAck()
        {
            
        }

        #endregion

        #region Receive

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException();
        }

        protected override bool VerifyAck(ref int Index)
        {
            throw new NotSupportedException();
        }


        #endregion

        #region Methods

        protected override void PopulateReport()
        {
            // The base call runs first, then the opcode goes at StartByte, followed by the value.
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            PopulateTimeDifference(ref Index);
        }

        private void PopulateTimeDifference(ref int Index)
        {
            // Copied in BitConverter's machine byte order. For example, 3600 (0x0E10) becomes 10
            // 0E 00 00 on a little-endian host.
            Array.Copy(BitConverter.GetBytes(TimeDifference), 0, OutReport, Index, 4);
            Index += 4;
        }


        #endregion
    }
}
