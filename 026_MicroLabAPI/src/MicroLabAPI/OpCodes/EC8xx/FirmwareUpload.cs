/*
 * Builds the outgoing firmware-upload request. Each PopulateReport writes the send opcode, then
 * has the FirmwarePacket in FWPacket write its next chunk into OutReport, and, unless uploading
 * has finished, copies the last 32 bytes written into data. Acknowledgements are never parsed
 * here: those members throw. CreateFictiveAckPacket fabricates an inbound report holding the
 * generic ack opcode followed by this send opcode. Reset, also run by the constructor, starts a
 * new FirmwarePacket for the device's firmware name.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class FirmwareUpload : Generic.Firmware
    {
        private const int PACKET_DATA_SIZE = 32;

        public FirmwareUpload(MicroXDevice deviceInfo)
            : base(deviceInfo, 
                    deviceInfo.Protocol
                  )
        {
            // Run here so that FWPacket exists before the first PopulateReport.
            Reset();
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.FirmwareUpload;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException();
        }

        protected override bool VerifyAck(ref int Index)
        {
            throw new NotSupportedException();
        }

        public override void Reset()
        {
            FWPacket = new FirmwarePacket(deviceInfo.FirmwareDeviceName);
        }

        public override void RunPostEvents()
        {
            throw new NotSupportedException();
        }
        private void PopulateFirmwareData(ref int Index)
        {
            // The copy takes the 32 bytes that end at the Index returned by UpdateFirmware; for
            // example, if Index ends at 40, bytes 8 to 39 go to data.
            FWPacket.UpdateFirmware(ref OutReport, ref Index);
            if (!FinishedUploading)
                Array.Copy(OutReport, Index - PACKET_DATA_SIZE, data, 0, PACKET_DATA_SIZE);
        }

        protected override void PopulateReport()
        {
            // The address is captured before the new chunk is written, so an unchanged
            // AddressString afterwards is logged as a repeated address.
            string lastAddress = AddressString;
            base.PopulateReport();
            int Index = OpCodes.StartByte;

            PopulateOpCodeSend(ref Index);
            PopulateFirmwareData(ref Index);
            if (lastAddress == AddressString)
            {
                deviceInfo.Log("Same address repeated: " + AddressString);
            }
        }

        public override bool VerifyAddress(byte[] Report)
        {
            throw new NotSupportedException();
        }

        public override bool VerifyData(byte[] Report)
        {
            throw new NotSupportedException();
        }

        public override bool VerifyContents(string Address, byte[] Report)
        {
            throw new NotSupportedException();
        }

        public override bool VerifyContents(Firmware FWPacket)
        {
            throw new NotSupportedException();
        }

        public override byte[] CreateFictiveAckPacket()
        {
            // Byte 0 stays zero, the generic ack opcode starts at byte 1, and this request's send
            // opcode follows it, so the report reads as an acknowledgement of this request.
            byte[] temp = new byte[this.InReportSize];
            Array.Copy(OpCodes.Ack.OpCodeAck, 0, temp, 1, OpCodes.Ack.OpCodeAck.Length);
            Array.Copy(this.OpCodeSend, 0, temp, 1 + OpCodes.Ack.OpCodeAck.Length, OpCodeSend.Length);
            return temp;
        }
    }
}
