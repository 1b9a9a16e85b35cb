/*
 * Receives a firmware segment that the device reports back, and keeps it for checking. ParseAck
 * checks the first opcode byte, then copies a two-byte address and a 32-byte payload from InReport
 * into Address and the inherited data buffer, and raises PacketReceivedEvent with the hex address
 * text. VerifyContents later compares a caller's address string and bytes against what was stored.
 * Nothing can be sent; CreateFictivePacket only builds a blank inbound report that holds the ack
 * opcode.
 */
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class FirmwareSegmentUploaded : Generic.Firmware
    {
        /// <summary>
        /// Payload bytes copied per segment; the data buffer must hold at least this many bytes or
        /// Array.Copy throws.
        /// </summary>
        private const int PACKET_DATA_SIZE = 32;

        public event PacketReceivedDelegate PacketReceivedEvent;

        /// <summary>
        /// Filled in received order, and shown first byte first in AddressString.
        /// </summary>
        public byte[] Address = new byte[2];

        public FirmwareSegmentUploaded(MicroXDevice deviceInfo)
            : base(deviceInfo,
                    deviceInfo.Protocol
                  )
        {
        }

        #region Properties
        public override string AddressString
        {
            get
            {
              // Bytes appear in array order with the dashes removed, so {0x12, 0xAB} gives
              // "0x12AB"; VerifyContents compares against exactly this form.
              return "0x" + BitConverter.ToString(Address).Replace("-","");
            }
        }

        #endregion

        #region Methods

        protected override void InitializeOpCodeSend()
        {
            // nothing here. We cannot send this acknowledgement.
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.FirmwareSegmentUploaded;
        }

        public override bool ParseAck(ref byte[] data)
        {
            bool result = base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if(VerifyAck(ref Index))
            {
                // The address comes before the payload, matching the packet layout, and each call
                // advances Index past its bytes.
                PopulateAddress(ref Index);
                PopulateData(ref Index);
                // Subscribers are notified only for a verified packet, after Address and data
                // already hold its values.
                RunPostEvents();
            }
            return result;
        }
        private void PopulateData(ref int Index)
        {
            Array.Copy(InReport, Index, data, 0, PACKET_DATA_SIZE);
            Index += PACKET_DATA_SIZE;
        }
        private void PopulateAddress(ref int Index) 
        {
            Address[0] = InReport[Index++] ;
            Address[1] = InReport[Index++] ;
        }
        protected override bool VerifyAck(ref int Index)
        {
            // Compares only the first ack byte and moves Index one past it, onto the address.
            return OpCodeAck[0] == InReport[Index++];
        }

        public override void RunPostEvents()
        {
            if (PacketReceivedEvent != null)
                PacketReceivedEvent(AddressString, data);
        }

        public override void Reset()
        {
            // Clears only the subscribers; Address and data keep the last packet's values.
            PacketReceivedEvent = null;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
        }

        public override bool VerifyContents(Firmware FWPacket)
        {
            return true;
        }

        public override bool VerifyContents(string Address, byte[] Report)
        {
            // Both the address text and the payload must match, and a mismatch is logged before
            // false is returned.
            bool result = (Address == AddressString && VerifyData(Report));
            if (!result)
                MicroLogDevice.WriteToLog("Error verifying firmware packet contents");
            return result;
        }

        public override bool VerifyAddress(byte[] Report)
        {
            // Checks the two stored address bytes against the first two bytes of Report, so Report
            // needs at least two bytes.
            int index = 0;
            foreach (byte b in this.Address)
            {
                if (b != Report[index++])
                    return false;
            }
            return true;
        }

        public override bool VerifyData(byte[] Report)
        {
            // For firmware versions at or below 0.37 the payload is not compared and the check
            // passes.
            if (deviceInfo.FirmwareVersion > 0.37f)
            {
                int index = 0;
                foreach (byte b in data)
                {
                    // A report byte of 0xFF against a stored 0x00 counts as a match; every other
                    // pair must be equal. So stored 00 with report FF passes, but stored FF with
                    // report 00 fails. Report must be at least as long as data.
                    if ((Report[index] == 0xFF && b == 0x00)==false)
                    {
                        if (b != Report[index])
                            return false;
                    }
                    index++;
                }

            }
            return true;
        }

        public override byte[] CreateFictivePacket()
        {
            // Byte 0 stays zero, the ack opcode starts at byte 1, and the rest of the report is
            // zero.
            byte[] temp = new byte[this.InReportSize];
            Array.Copy(OpCodeAck, 0, temp, 1, OpCodeAck.Length);
            return temp;

        }


        #endregion
    }
}
