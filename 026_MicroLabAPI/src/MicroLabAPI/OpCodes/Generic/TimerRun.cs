/*
 * Abstract op code carrying a timer time and an enable flag; subclasses fill Timer from a DateTime
 * in Populate.
 */
using System;

namespace MicroLabAPI.OpCodes.Generic
{
    [Serializable]
    public abstract class TimerRun : OpCode
    {
        public Time Timer;

        public bool TimerRunEnabled;

        public TimerRun(MicroLabAPI.Devices.MicroXDevice deviceInfo, Settings.ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }
        public abstract void Populate(DateTime TimerTime);

        /// <summary>
        /// Archaic method inherited from OpCode class. Don't use it.
        /// </summary>
		public override bool ParseAck(ref byte[] data)
        {
            // Runs the base parse, then always throws.
            base.ParseAck(ref data);
            throw new Exception("Cannot parse acknowledgment packet.");
        }

        /// <summary>
        /// Zeroes every date and time field of Timer in place. Timer must already be assigned, or
        /// this throws.
        /// </summary>
        protected void InitializeTimerRun()
        {
            Timer.Year = 0;
            Timer.Month = 0;
            Timer.Day = 0;

            Timer.Hour = 0;
            Timer.Minute = 0;
            Timer.Second = 0;
        }
    }
}
