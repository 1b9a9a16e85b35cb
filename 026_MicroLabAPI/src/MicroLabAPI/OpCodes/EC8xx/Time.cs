/*
 * Converts between date-times and the EC8xx packed 4-byte time, most significant bits first. The
 * fields are 6 bits of two-digit year, 4 of month, 5 of day, 5 of hour, 6 of minute and 6 of
 * second. ParseAux decodes the last three bytes and is shared with data-packet parsing, which
 * takes the year from the logging start time instead of the packet. That path also moves a 29
 * February to a leap year, rolls hour 24 into the next day and adds a year when the result falls
 * before the start.
 */
using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
    [Serializable]
    public class Time : MicroLabAPI.OpCodes.Time
    {
        public static Time Now
        {
            get
            {
                return (new Time(DateTime.Now));
            }

        }

        public Time() { }
        public Time(MicroLabAPI.OpCodes.Time TimeObject) : base(TimeObject) { }
        public Time(DateTime TimeObject) : base(TimeObject) { }


        public override void Parse(byte[] Report, ref long Index)
        {
            // Bits 7-2 of the first byte are the year. Bits 1-0 are the top two bits of the month,
            // which ParseAux completes.
            Year = (byte)((Report[Index] & 0xFC) >> 2);
            Month = (byte)((Report[Index++] & 0x03) << 2);

            ParseAux(Report, ref Index);
        }

        public void ParseAux(byte[] Report, ref long Index)
        {
            // Each post-increment moves Index one byte, three bytes in all.
            Month = (byte)(Month + ((Report[Index] & 0xC0) >> 6));
            Day = (byte)((Report[Index] & 0x3E) >> 1);
            Hour = (byte)((Report[Index++] & 0x01) << 4);
            Hour = (byte)(Hour + ((Report[Index] & 0xF0) >> 4));
            Minute = (byte)((Report[Index++] & 0x0F) << 2);
            Minute = (byte)(Minute + ((Report[Index] & 0xC0) >> 6));
            Second = (byte)(Report[Index++] & 0x3F);
        }

        public override void Set(DateTime dateTime)
        {
            // Only the last two digits of the year are kept.
            Year = Convert.ToByte(dateTime.Year % 100);
            Month = Convert.ToByte(dateTime.Month);
            Day = Convert.ToByte(dateTime.Day);
            Hour = Convert.ToByte(dateTime.Hour);
            Minute = Convert.ToByte(dateTime.Minute);
            Second = (byte)dateTime.Second;
        }

        public override bool ParseDataPacketTime(byte[] Report, ref long Index, MicroLabAPI.OpCodes.Time StartingTime)
        {
            // Bit 6 of the first byte flags a time stamp. The year bits of that byte are not used
            // on this path.
            byte IsTimeStamp = (byte)((Report[Index] & 0x40) >> 6);
            if (IsTimeStamp == 1)
            {
                MicroXDevice.WriteToLog("ParseDataPacketTime Found TIME STAMP");
                MicroXDevice.WriteToLogFile("ParseDataPacketTime Found TIME STAMP");
            }

            // The start year is used. A 29 February parsed below in a non-leap start year is
            // moved to the next leap year.
            this.Year = StartingTime.Year;

            Month = (byte)((Report[Index++] & 0x03) << 2);

            ParseAux(Report, ref Index);

            if ((this.Day == 29) && (this.Month == 2) && ((this.Year % 4) != 0))
            {
                MicroXDevice.WriteToLog("Fixing Found time stamp for leap year.");
                // Example: year 25 becomes 25 + 4 - 1 = 28.
                this.Year = (byte)(this.Year + 4 - (this.Year % 4));
            }

            // Automatically shift times if crossing the Hour 24 marker
            if (this.Hour == 24)
            {
                int hour = Hour;
                int day = Day;
                int month = Month;
                int year = Year;
                NormalizeHour24(ref hour, ref day, ref month, ref year);
                Hour = (byte)hour;
                Day = (byte)day;
                Month = (byte)month;
                Year = (byte)year;
            }

            // Start time will always 
            // be before the incoming time otherwise a rollover has occured.
            // Therefore add a year to make it correct.
            if (this < StartingTime)
            {
                MicroXDevice.WriteToLog("Time is before start time:" + StartingTime.ToString() + " this time: " + this.ToString());

                MicroXDevice.WriteToLogFile("Time is before start time:" + StartingTime.ToString() + " this time: " + this.ToString());

                // Only one year is added. The leap-day check repeats because the new year may
                // again not be a leap year.
                this.Year++;
                if ((this.Day == 29) && (this.Month == 2) && ((this.Year % 4) != 0))
                    this.Year = (byte)(this.Year + 4 - (this.Year % 4));
            }

            // The return value only reports the time-stamp flag; the fields are updated either
            // way.
            if (IsTimeStamp == 1)
                return true;

            return false;
        }

        public override void Populate(ref byte[] Report, ref long Index)
        {
            // Example: 24-03-15 10:30:45 packs to 60 DE A7 AD, and Parse reads those bytes back to
            // the same fields.
            Report[Index++] = (byte)((Year << 2) | ((Month & 0x0C) >> 2));
            Report[Index++] = (byte)(((Month & 0x03) << 6) | ((Day & 0x1F) << 1) | ((Hour & 0x10) >> 4));
            Report[Index++] = (byte)(((Hour & 0x0F) << 4) | ((Minute & 0x3C) >> 2));
            Report[Index++] = (byte)(((Minute & 0x03) << 6) | (Second & 0x3F));
        }


        #region Static and Public Methods

        /// <summary>
        /// Receives the days, month and year and computes if the 24 hour should
        /// rollover the day by 1 day.
        /// </summary>
        public static void NormalizeHour24(ref int hour, ref int day, ref int month, ref int year)
        {
            // Example: hour 24 on day 31, month 12, year 24 becomes hour 0, day 1, month 1, year
            // 25. Any other hour returns unchanged without logging.
            if (hour != 24) return;

            hour = 0;
            day += 1;
            int daysInMonth = DateTime.DaysInMonth(year, month);

            if (day > daysInMonth)
            {
                day = 1;
                month += 1;
                if (month > 12)
                {
                    month = 1;
                    year += 1;
                }
            }
            MicroXDevice.WriteToLog("NormalizeHour24");
            MicroXDevice.WriteToLogFile("NormalizeHour24");

        }

        #endregion

        public override object Clone()
        {
            // The copy is an EC8xx Time, so the overridden parsing and packing stay with the
            // clone.
            return (new Time(this));
        }

    }
}
