/*
 * PicoLite2 time type that reuses the PicoLite time behaviour and adds a Now factory. Its Clone
 * copies through the base Time constructor, so a clone keeps the PicoLite2 type.
 */
using System;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    [Serializable]
    public class Time : MicroLabAPI.OpCodes.PicoLite.Time
    {
        public static Time Now { get { return new Time(DateTime.Now); } }

        public Time() : base() { }
        public Time(MicroLabAPI.OpCodes.Time TimeObject) : base(TimeObject) { }
        public Time(DateTime TimeObject) : base(TimeObject) { }

        public override Object Clone()
        {
            MicroLabAPI.OpCodes.PicoLite2.Time newObj = new MicroLabAPI.OpCodes.PicoLite2.Time((MicroLabAPI.OpCodes.Time)this);
            return (newObj);
        }
    }
}
