/*
 * Base for EC8xx calibration opcodes that write calibration values into a report after the send
 * opcode. PopulateReport starts Index at OpCodes.StartByte, and each helper advances that shared
 * Index, so values land back to back in call order. Subclasses supply the single-value step
 * through the abstract PopulateGainOffsetAux. The coefficient overload applies that step to A, B
 * and C in that order.
 */
using System;

using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes;

using DataNetBase.Sensors;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public abstract class Calibration : MicroLabAPI.OpCodes.Generic.Calibration
    {
        public Calibration(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        {
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();

            Int32 Index = OpCodes.StartByte;

            PopulateOpCodeSend(ref Index);
            PopulateGainOffset(ref Index);
        }

        /// <summary>
        /// Writes six values in a fixed order: temperature gain then offset, then humidity, then
        /// the external sensor. Whatever reads them back must use the same order.
        /// </summary>
        protected override void PopulateGainOffset(ref Int32 Index)
        {
            PopulateGainAux(ref Index, ref _InternalTemperatureGain);
            PopulateOffsetAux(ref Index, ref _InternalTemperatureOffset);
            PopulateGainAux(ref Index, ref _InternalHumidityGain);
            PopulateOffsetAux(ref Index, ref _InternalHumidityOffset);
            PopulateGainAux(ref Index, ref _ExternalSensorGain);
            PopulateOffsetAux(ref Index, ref _ExternalSensorOffset);
        }

        protected abstract void PopulateGainOffsetAux(ref Int32 Index, ref Single Gain);

        protected void PopulateGainOffsetAux(ref Int32 Index, CalibrationCoefficient coefficients)
        {
            PopulateGainOffsetAux(ref Index, ref coefficients.A);
            PopulateGainOffsetAux(ref Index, ref coefficients.B);
            PopulateGainOffsetAux(ref Index, ref coefficients.C);
        }
    }
}
