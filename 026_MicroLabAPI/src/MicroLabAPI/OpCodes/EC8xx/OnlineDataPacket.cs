/*
 * Parses an online data packet that the device sends on its own. ParseAck with a time argument
 * runs the base parse, checks the first opcode byte, reads a time from the report with its year
 * replaced by the current year, and passes the remaining bytes to ParseDataAux with no timestamp
 * state. Nothing is parsed unless the device is runnable while connected. The class only receives:
 * the other ParseAck overloads throw, PopulateReport refuses to build a request, and every path
 * returns EndOfPackets.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class OnlineDataPacket : Generic.DataPacket
    {
        #region Constructors
        public OnlineDataPacket(MicroXDevice deviceInfo)
            : base(deviceInfo,deviceInfo.Protocol)
        {
        }
        #endregion

        #region Methods
        protected override void InitializeOpCodeSend()
        {}

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.OnlineDataPacket;
        }

        public override bool ParseAck(ref byte[] data)
        {
            throw new NotSupportedException("Not Implemented. Use ParseAck(data, Status) instead.");
        }

        protected sealed override bool VerifyAck(ref int Index)
        { 
            // Compares only the first ack byte and moves Index one past it, onto the time field.
            return OpCodeAck[0] == InReport[Index++];
        }

        public override Result ParseAck(byte[] data, ref DateTime FirstPacketDateTime)
        {
            // Returns before InReport is read, so nothing from this packet is used.
            if (!deviceInfo.RunnableWhileConnected)
                return Result.EndOfPackets;
            base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if(VerifyAck(ref Index))
            {
                ParseData(ref Index, ref FirstPacketDateTime);
            }
            return Result.EndOfPackets;
        }
        protected override Result ParseData(ref int Index, ref DateTime FirstPacketDateTime)
        {
            Time time = new Time();
            time.Parse(InReport, ref Index);
            // The year does not come from the packet; the current year is used.
            time.Year = Time.Now.Year;
            ParseDataAux(ref Index, time, TimeStampStateEnum.NoTimeStamp);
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
