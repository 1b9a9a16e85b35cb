/*
 * Sends a request that sets the device's memory size. PopulateReport writes the send opcode and
 * then the MemorySize enum value as a 16-bit number. The request has no acknowledgement, so
 * ParseAck and VerifyAck both throw. MemorySizeBit reports whether the chosen size has the numeric
 * value 32000.
 */
using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class SetMemorySize : OpCode
    {
        #region Attributes
        private DataNetBase.Defintions.MemorySizeEnum _MemorySize;
        #endregion

        #region Properties
        public bool MemorySizeBit
        {
            get
            {
                // Compares the enum's underlying number, so only a member whose value is 32000
                // gives true.
                return ((int)MemorySize) == 32000;
            }
        }

        public DataNetBase.Defintions.MemorySizeEnum MemorySize
        {
            get
            {
                return _MemorySize;
            }

            set
            {
                _MemorySize = value;
            }
        }
        #endregion
        /// -----------------------------------------------------------
        /// <summary>
        /// Instantiates a new SetMemorySize object.
        /// </summary>
        /// <param name="deviceInfo">Device Information</param>
        /// -----------------------------------------------------------
        public SetMemorySize(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        {}

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.SetMemorySize;
        }

        protected override void InitializeOpCodeAck()
        {}

        public override bool ParseAck(ref byte[] data)
        {
            throw new Exception("Cannot parse acknowledgment packet.");
        }

        /// -----------------------------------------------------------
        /// <summary>
        /// Not supported for this opcode.
        /// </summary>
        /// <param name="Index">Index to start verification</param>
        /// -----------------------------------------------------------
        protected override bool VerifyAck(ref int Index)
        {
            throw new NotSupportedException();
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();

            int Index = OpCodes.StartByte;

            // The opcode comes first and the two size bytes follow it directly.
            PopulateOpCodeSend(ref Index);
            PopulateMemorySize(ref Index);
        }
        private void PopulateMemorySize(ref int Index)
        {
            if (MemorySize == DataNetBase.Defintions.MemorySizeEnum.MEM_UNKNOWN)
            {
                Console.Write(MemorySize);
            }
            // BitConverter follows the machine's byte order, which is little-endian on common
            // platforms, so 32000 (0x7D00) goes out as 00 7D. The UInt16 cast keeps only the low
            // 16 bits of the enum value.
            byte[] temp = BitConverter.GetBytes((UInt16)MemorySize);
            Array.Copy(temp, 0, OutReport, Index, temp.Length);
            Index += temp.Length;
        }
    }
}
