using System;

namespace MicroLabAPI.OpCodes.PicoLite
{
    /// <summary>
    /// PicoLite time: the EC8xx packed four bytes; a time stamp is the seconds since the start of
    /// the recording in four bytes (low first) whose second byte keeps its top two bits for the
    /// stamp type.
    /// </summary>
    [Serializable]
    public class Time : EC8xx.Time
    {
        public Time() { }
        public Time(MicroLabAPI.OpCodes.Time TimeObject) : base(TimeObject) { }
        public Time(DateTime TimeObject) : base(TimeObject) { }

        public override void ParseTimeStamp(byte[] Report, ref int Index, MicroLabAPI.OpCodes.Time StartingTime)
        {
            uint seconds = (uint)(Report[Index] | (Report[Index + 1] & 0x3F) << 8 | Report[Index + 2] << 14 | Report[Index + 3] << 22);
            Index += 4;
            Set(StartingTime.ToDateTime().AddSeconds(seconds));
        }

        public override object Clone()
        {
            return new Time(this);
        }
    }
}
