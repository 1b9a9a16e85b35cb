using System;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Serial-protocol time: six bytes, year (2000 based), month, day, hour, minute, second.
    /// </summary>
    [Serializable]
    public class Time : MicroLabAPI.OpCodes.Time
    {
        public const int Size = 6;

        public Time() { }
        public Time(MicroLabAPI.OpCodes.Time TimeObject) : base(TimeObject) { }
        public Time(DateTime TimeObject) : base(TimeObject) { }

        public override void Parse(byte[] Report, ref long Index)
        {
            Year = Report[Index++];
            Month = Report[Index++];
            Day = Report[Index++];
            Hour = Report[Index++];
            Minute = Report[Index++];
            Second = Report[Index++];
        }

        public override void Populate(ref byte[] Report, ref long Index)
        {
            Report[Index++] = Year;
            Report[Index++] = Month;
            Report[Index++] = Day;
            Report[Index++] = Hour;
            Report[Index++] = Minute;
            Report[Index++] = Second;
        }

        /// <summary>
        /// Data packets carry full times, so the starting time is not needed; no time stamps.
        /// </summary>
        public override bool ParseDataPacketTime(byte[] Report, ref long Index, MicroLabAPI.OpCodes.Time StartingTime)
        {
            Parse(Report, ref Index);
            return false;
        }

        public override void Set(DateTime dateTime)
        {
            Year = Convert.ToByte(dateTime.Year % 100);
            Month = Convert.ToByte(dateTime.Month);
            Day = Convert.ToByte(dateTime.Day);
            Hour = Convert.ToByte(dateTime.Hour);
            Minute = Convert.ToByte(dateTime.Minute);
            Second = Convert.ToByte(dateTime.Second);
        }

        public override object Clone()
        {
            return new Time(this);
        }
    }
}
