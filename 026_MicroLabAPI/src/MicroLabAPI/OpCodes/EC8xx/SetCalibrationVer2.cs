/*
 * Writes calibration coefficients to a logger as floats after the send opcode. The order is
 * Temperature, External, Humidity, with A, B and C in each, the same order GetCalibrationVer2
 * reads back.
 */
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes;
using AuxiliaryLibrary.Tools;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class SetCalibrationVer2 : SetCalibration
    {
        public SetCalibrationVer2(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.SetCalibration;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        public override Boolean ParseAck(ref byte[] data)
        {
            base.ParseAck(ref data);

            // Once base acknowledgment handling has run, parsing always ends in this exception;
            // InitializeOpCodeAck sets no acknowledgment opcode.
            throw new Exception("Cannot parse acknowledgment packet.");
        }

        protected override Boolean VerifyAck(ref Int32 Index)
        {
            throw new NotSupportedException();
        }

        protected override void PopulateGainOffset(ref Int32 Index)
        {
            PopulateGainOffsetAux(ref Index, Temperature);
            PopulateGainOffsetAux(ref Index, External);
            PopulateGainOffsetAux(ref Index, Humidity);
        }

        protected override void PopulateGainOffsetAux(ref Int32 Index, ref Single value)
        {
            Transformation.ConvertSingleToBytes(ref OutReport, ref Index, value);
        }
    }
}
