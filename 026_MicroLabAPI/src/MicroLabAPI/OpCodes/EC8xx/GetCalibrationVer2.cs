/*
 * Requests a logger's calibration and reads the reply. The request carries only the send opcode,
 * and the reply is read as three coefficient groups in the order Temperature, External, Humidity,
 * each holding A, B and C.
 */
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class GetCalibrationVer2 : GetCalibration
    {
        public GetCalibrationVer2(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.GetCalibration;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.Calibration;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();

            Int32 Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
        }

        protected override void PopulateGainOffset(ref Int32 Index)
        {
            PopulateGainOffsetAux(ref Index, Temperature);
            PopulateGainOffsetAux(ref Index, External);
            PopulateGainOffsetAux(ref Index, Humidity);
        }

        protected override void PopulateGainOffsetAux(ref Int32 Index, ref Single value)
        {
            // Reads a 4-byte float in machine byte order and moves Index past it, so the nine
            // reads consume 36 bytes.
            value = System.BitConverter.ToSingle(InReport, Index);
            Index += 4;
        }
    }
}
