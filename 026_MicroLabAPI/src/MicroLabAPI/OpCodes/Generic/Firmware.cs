/*
 * Abstract firmware-upload opcode. It reads progress, version, completion and address state
 * straight from the FirmwarePacket in FWPacket, and leaves content verification, post events and
 * reset to derived types.
 */
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;
using System;

namespace MicroLabAPI.OpCodes.Generic
{
    [Serializable]
    public abstract class Firmware : OpCode
    {
        /// <summary>
        /// Nothing in this class assigns this field, so a derived type must set it before any
        /// read-through property or ShiftIndex is used.
        /// </summary>
        protected FirmwarePacket FWPacket;

        /// <summary>
        /// Matches the 32 data bytes FirmwarePacket copies into each report.
        /// </summary>
        public const byte DataLength = 32;

        public int ProgressPercent
        {
            get
            {
                return FWPacket.ProgressPercent;
            }
        }

        public float FirmwareVersion
        {
            get
            {
                return FWPacket.FirmwareVersion;
            }
        }

        public bool FinishedUploading { get { return FWPacket.FinishedUploading; } }
        public bool Initialized { get { return FWPacket.FirmwareWrapperInitialized; } }

        public Firmware(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }

        public byte[] data = new byte[DataLength];

        public virtual string AddressString
        {
            get
            {
                // Gives the two address bytes in hex with the dashes removed, e.g. {0x10, 0x40}
                // becomes "0x1040".
                return "0x" + BitConverter.ToString(FWPacket.Address).Replace("-", "");
            }
        }

        public abstract bool VerifyContents(Firmware FWPacket);
        public abstract bool VerifyContents(string Address, byte[] Report);
        public abstract bool VerifyAddress(byte[] Report);
        public abstract bool VerifyData(byte[] Report);
        public abstract void RunPostEvents();
        public void ShiftIndex()
        {
            FWPacket.ShiftIndex();
        }

        public abstract void Reset();

        /// <summary>
        /// Both base versions throw NotSupportedException, so only derived types that override them
        /// can produce these packets.
        /// </summary>
        public virtual byte[] CreateFictivePacket()
        {
            throw new NotSupportedException();
        }

        public virtual byte[] CreateFictiveAckPacket()
        {
            throw new NotSupportedException();
        }
    }
}
