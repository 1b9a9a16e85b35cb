/*
 * Parses an online timestamp packet, alongside OnlineDataPacket. After the base parse and a
 * one-byte opcode check, the time is decoded by ParseDataPacketTime using the Download opcode's
 * StartTimeDate. The remaining bytes go to ParseDataAux marked as TimeStampAlone. Unlike
 * OnlineDataPacket it parses whatever the device state. Nothing can be sent: PopulateReport and
 * the other ParseAck overloads throw, and the result is always EndOfPackets.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class OnlineTimeStamp : Generic.DataPacket
    {
        #region Constructors
        public OnlineTimeStamp(MicroXDevice deviceInfo)
            : base(deviceInfo, 
                    deviceInfo.Protocol
                  )
        {
        }
        #endregion

        #region Methods
        protected override void InitializeOpCodeSend()
        {}

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.OnlineTimeStamp;
        }

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException("Not Implemented. Use ParseAck(data, Status) instead.");
        }

        protected sealed override bool VerifyAck(ref int Index)
        { 
            // Compares only the first ack byte and moves Index past it, onto the time field.
            return OpCodeAck[0] == InReport[Index++];
        }

        public override Result ParseAck(byte[] data, ref DateTime FirstPacketDateTime)
        {
            base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if(VerifyAck(ref Index))
            {
                ParseData(ref Index, ref FirstPacketDateTime);
            }
            // EndOfPackets is returned whether or not the opcode byte matched.
            return Result.EndOfPackets;
        }
        protected override Result ParseData(ref int Index, ref DateTime FirstPacketDateTime)
        {
            Time time = new Time();
            // The decoded time depends on the StartTimeDate held by deviceInfo.OpCodes.Download at
            // the moment this packet is parsed.
            time.ParseDataPacketTime(InReport, ref Index, deviceInfo.OpCodes.Download.StartTimeDate);
            ParseDataAux(ref Index, time, TimeStampStateEnum.TimeStampAlone);
            return Result.EndOfPackets;
        }
        protected override void PopulateReport()
        {
            throw new Exception("Illegal function call PopulateReport");
        }
        public override Result ParseAck(byte[] InReport)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
