using System;

namespace MicroLabAPI.OpCodes
{
    /// <summary>
    /// Date and time as a logger keeps it: a two-digit year (2000 based) and one byte per field.
    /// Each protocol packs it into its reports in its own way (Parse/Populate); the int-index
    /// overloads hand on to the long ones.
    /// </summary>
    [Serializable]
    public abstract class Time : ICloneable
    {
        public byte Year { get; set; }
        public byte Month { get; set; }
        public byte Day { get; set; }
        public byte Hour { get; set; }
        public byte Minute { get; set; }
        public byte Second { get; set; }

        public Time() { }

        public Time(Time TimeObject)
        {
            Year = TimeObject.Year;
            Month = TimeObject.Month;
            Day = TimeObject.Day;
            Hour = TimeObject.Hour;
            Minute = TimeObject.Minute;
            Second = TimeObject.Second;
        }

        public Time(DateTime TimeObject)
        {
            Set(TimeObject);
        }

        public abstract void Parse(byte[] Report, ref long Index);
        public abstract void Populate(ref byte[] Report, ref long Index);
        public abstract bool ParseDataPacketTime(byte[] Report, ref long Index, Time StartingTime);
        public abstract void Set(DateTime dateTime);
        public abstract object Clone();

        public void Parse(byte[] Report, ref int Index)
        {
            long index = Index;
            Parse(Report, ref index);
            Index = (int)index;
        }

        public void Populate(ref byte[] Report, ref int Index)
        {
            long index = Index;
            Populate(ref Report, ref index);
            Index = (int)index;
        }

        public bool ParseDataPacketTime(byte[] Report, ref int Index, Time StartingTime)
        {
            long index = Index;
            bool timeStamp = ParseDataPacketTime(Report, ref index, StartingTime);
            Index = (int)index;
            return timeStamp;
        }

        /// <summary>
        /// A time stamp is stored as the seconds passed since StartingTime; protocols that store
        /// it otherwise override this.
        /// </summary>
        public virtual void ParseTimeStamp(byte[] Report, ref int Index, Time StartingTime)
        {
            uint seconds = BitConverter.ToUInt32(Report, Index);
            Index += sizeof(uint);
            Set(StartingTime.ToDateTime().AddSeconds(seconds));
        }

        /// <summary>
        /// DateTime.MinValue when the fields hold no valid date (e.g. after Invalidate).
        /// </summary>
        public DateTime ToDateTime()
        {
            try
            {
                return new DateTime(2000 + Year, Month, Day, Hour, Minute, Second);
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }

        public bool Valid
        {
            get { return ToDateTime() != DateTime.MinValue; }
        }

        public void Increase(int Seconds)
        {
            Set(ToDateTime().AddSeconds(Seconds));
        }

        public void Decrease(int Seconds)
        {
            Set(ToDateTime().AddSeconds(-Seconds));
        }

        public void Invalidate()
        {
            Year = Month = Day = Hour = Minute = Second = 0;
        }

        public override string ToString()
        {
            return string.Format("{0:00}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}", Day, Month, Year, Hour, Minute, Second);
        }

        public static bool operator <(Time t1, Time t2)
        {
            return t1.ToDateTime() < t2.ToDateTime();
        }

        public static bool operator >(Time t1, Time t2)
        {
            return t1.ToDateTime() > t2.ToDateTime();
        }
    }
}
