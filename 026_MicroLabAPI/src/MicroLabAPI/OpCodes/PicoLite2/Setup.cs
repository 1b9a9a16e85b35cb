/*
 * Builds the PicoLite2 setup report in a fixed layout from StartByte. The order is: opcode, a flag
 * byte, time, one skipped byte, UTC, interval, alarms, timer status, two-byte PushRunDelay, three
 * skipped bytes, gain/offset, twenty skipped bytes, then the comment. Each field's position
 * depends on everything written before it, so adding or resizing a field moves all later ones.
 * PushRunDelay is kept in minutes below 24 hours, and PushRunDelayTime offers it as a Time.
 */
using System;
using AuxiliaryLibrary;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    #region Setup

    [Serializable]
    public class Setup : PicoLite.Setup, ICloneableEx
    {
        #region Properties

        //post v1.0.0.66 -------------------------------------------PushRunDelay --------------------------------------
        public UInt16 _PushRunDelay = 0;

        /// <summary>
        /// Minutes, clamped to at most 1439. For example, 1500 is stored as 1439.
        /// </summary>
        public UInt16 PushRunDelay
        {
            get
            {
                return _PushRunDelay;
            }
            set
            {
                if(value<0)
                {
                    _PushRunDelay = 0;
                }
                else if(value>=24*60)
                {
                    _PushRunDelay = 23 * 60 + 59; //1439
                }
                else
                {
                    _PushRunDelay = value;
                }
            }
        }

        public Time PushRunDelayTime
        {
            get
            {
                try
                {
                    // Splits the minutes into hour and minute of a Time on a fixed day; for
                    // example, 90 gives 01:30. Clamping keeps the hour at 23 or below.
                    return new Time(new DateTime(2014, 1, 15, PushRunDelay / 60, PushRunDelay % 60, 0));
                }
                catch (Exception)
                {
                    return new Time(new DateTime(2014, 1, 15, 0, 15, 0));
                }
            }
            set
            {
                try
                {
                    // Only hour and minute are taken, so seconds are dropped. For example, 02:05
                    // gives 125.
                    PushRunDelay = (UInt16)(value.Hour * 60 + value.Minute);
                }
                catch (Exception)
                {
                    PushRunDelay = 0;
                }
            }
        }
        //post v1.0.0.66 -------------------------------------------PushRunDelay --------------------------------------
        
  
        public MicroLabAPI.OpCodes.PicoLite.Time SetupTime { get; set; }

        public MicroLabAPI.OpCodes.PicoLite.Time RunTime { get; set; }

        public Boolean TimeDifference { get; set;  }

        public Int32 TimeDifferenceSeconds { get; set; }

        #endregion

        #region Constructor

        public Setup(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
            // Both times are created here, so they are never null after construction.
            SetupTime = new MicroLabAPI.OpCodes.PicoLite.Time();
            RunTime = new MicroLabAPI.OpCodes.PicoLite.Time();
        }

        #endregion

        #region Methods

        protected override void PopulateReport()
        {
            base.PopulateReport();

            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            PopulateSetup(ref Index);
            PopulateTime(ref Index);

            ++Index;// 0x00 0xff
            OutReport[Index++] = UTC;
            PopulateInterval(ref Index);
            PopulateAlarms(ref Index);
            PopulateTimerStatus(ref Index);
            PopulatePushRunDelay(ref Index);// post v1.0.0.66 -------------------------------------------PushRunDelay --------------------------------------

            Index += 3; //1st sensor gain and do, battery related
            PopulateGainOffset(ref Index);
            // These twenty bytes are left as they are before the comment is written.
            Index += 20;
            PopulateStringOut(ref Index, Comment, MicroLogDevice.CommentLength);

        }
        protected virtual void PopulatePushRunDelay( ref Int32 Index)
        {
            // Low byte first. For example, 1439 (0x059F) is written as 9F 05.
            OutReport[Index++] = (Byte)((PushRunDelay) & 0x00FF);
            OutReport[Index++] = (Byte)((PushRunDelay & 0xFF00) >> 8);
        }
        protected override void PopulateSetup(ref Int32 Index)
        {
            // Packs six settings into one byte, from bit 0 to bit 5: RunMode, CyclicMode, PushRun,
            // Fahrenheit, BoomerangActive and StopOnKeyPress. For example, RunMode converting to 1
            // and PushRun true, with the rest false, give 0x05.
            Int32 sByte = 0; //time date is in different order
            OutReport[Index++] = Convert.ToByte((Convert.ToByte(RunMode) << sByte) |
                                                (Convert.ToByte(CyclicMode) << (sByte + 1)) |
                                                (Convert.ToByte(PushRun) << (sByte + 2)) |
                                                (Convert.ToByte(Fahrenheit) << (sByte + 3)) |
                                                (Convert.ToByte(BoomerangActive) << (sByte + 4)) |
                                                (Convert.ToByte(StopOnKeyPress) << (sByte + 5)));
        }

        #endregion

    }

    #endregion
}
