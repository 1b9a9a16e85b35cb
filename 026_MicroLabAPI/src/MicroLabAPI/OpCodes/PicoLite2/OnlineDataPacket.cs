/*
 * Parses a single live reading sent while the device runs. The report holds a timestamp, corrected
 * by the device's time difference, followed by one sample byte. It reuses DataPacket's clamping
 * constant, GetDigitalReading and AddReading, but not its running clock or address. The ack always
 * returns EndOfPackets.
 */
#define CRC

using System;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.OpCodes.Generic;
using DataNetBase.Sensors;
using DataNetBase.Devices;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    #region DataPacket

    [Serializable]
    public class OnlineDataPacket : DataPacket
    {
        #region Constructors

        public OnlineDataPacket(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {

        }

        #endregion

        #region Transmit Methods

        protected override void InitializeOpCodeSend()
        {
        }

        protected override void InitializeOpCodeAck()
        {
            // VerifyAck compares the received byte against this opcode.
            OpCodeAck = OpCodes.Ack.OnlineDataPacket;
        }

        public override bool ParseAck(ref byte[] data)
        {
            return base.ParseAck(ref data);

        }

        protected override bool VerifyAck(ref int Index)
        {
            // Compares only the first opcode byte and consumes it, leaving Index on the timestamp.
            return OpCodeAck[0] == InReport[Index++];
        }


        public override Result ParseAck(byte[] data, ref DateTime FirstPacketDateTime)
        {
            ParseAck(ref data); int Index = OpCodes.StartByte;
            if (VerifyAck(ref Index))
            {
                // IncludeTimeStamp is false because the time correction is already applied in
                // ParseData, and AddReading would otherwise apply it again.
                ParseData(ref Index, ref FirstPacketDateTime, false);
            }
            // Each online packet stands alone, so the result never asks for more.
            return Result.EndOfPackets;
        }

        protected Result ParseData(ref int Index, ref DateTime FirstPacketDateTime, Boolean IncludeTimeStamp)
        {
            Time StampTime = new Time();
            // Parse moves Index past the timestamp bytes to the sample byte.
            StampTime.Parse(InReport, ref Index);
            deviceInfo.Log(">> OnlineDataPacket StampTime: " + StampTime.ToDateTime().ToString());
            StampTime.Increase(((PicoLiteIIDevice)deviceInfo).TimeDifferenceInSeconds);
            deviceInfo.Log(">> OnlineDataPacket StampTime: " + StampTime.ToDateTime().ToString() + " - Corrected!");


            // Markers are clamped to 240 and 0. Any other value above 240, such as the flush or
            // dummy byte, drops the reading.
            if (InReport[Index] == (byte)OpCodes.Readings.ExceedsMaximum)
                InReport[Index] = MAXIMUM_DIGITAL_VALUE;
            else if (InReport[Index] == (byte)OpCodes.Readings.ExceedsMinimum)
                InReport[Index] = (byte)OpCodes.Readings.Minimum;
            else if (InReport[Index] > MAXIMUM_DIGITAL_VALUE)
                return Result.EndOfPackets;

            AddReading(ref Index, GetDigitalReading(ref Index), StampTime, IncludeTimeStamp, DataNetBase.Defintions.PicoLite2TimeStampTypeEnum.NoTimeStamp);

            return Result.EndOfPackets;
        }


        #endregion

        /// <summary>
        /// Online packets are only received, so building an outgoing report is rejected.
        /// </summary>
        protected override void PopulateReport()
        {
            throw new Exception("Illegal function call PopulateReport");

        }

    }
    #endregion 
}
