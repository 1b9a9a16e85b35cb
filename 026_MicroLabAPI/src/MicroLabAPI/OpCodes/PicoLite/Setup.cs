using System;
using AuxiliaryLibrary.MathLib;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.PicoLite
{
    /// <summary>
    /// Setup/status record of the PicoLite family: the EC8xx record with the timer, gain/offset
    /// and cycle fields this family lays out.
    /// </summary>
    [Serializable]
    public abstract class Setup : EC8xx.Setup
    {
        public IntegerFraction FWVersion = new IntegerFraction();

        public Setup(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
            CurrentTime = new Time();
            TimerRunTime = new Time();
        }

        /// <summary>
        /// Timer run time, four zero bytes when no timer is set.
        /// </summary>
        protected override void PopulateTimerStatus(ref int Index)
        {
            if (TimerRunEnabled && TimerRunTime != null)
                TimerRunTime.Populate(ref OutReport, ref Index);
            else
                Index += 4;
        }

        /// <summary>
        /// Gain (16 bits) and offset (16 bits) of the temperature sensor, high bytes first.
        /// </summary>
        protected override void PopulateGainOffset(ref int Index)
        {
            Generic.Calibration calibration = deviceInfo.OpCodes.GetCalibration;
            ushort gain = calibration == null ? (ushort)0 : calibration.InternalTemperatureGain;
            short offset = calibration == null ? (short)0 : calibration.InternalTemperatureOffset;
            OutReport[Index++] = (byte)(gain >> 8);
            OutReport[Index++] = (byte)(gain & 0xFF);
            OutReport[Index++] = (byte)((offset >> 8) & 0xFF);
            OutReport[Index++] = (byte)(offset & 0xFF);
        }

        /// <summary>
        /// Non-zero when the memory has wrapped (cyclic recording completed a round).
        /// </summary>
        protected virtual void PopulateCycleCompleted(ref int Index)
        {
            MemoryFull = InReport[Index++] != 0;
        }
    }
}
