/*
 * Records one alarm event: which sensor raised it, the reading it reported and when.
 */
using System;

namespace MicroLabAPI.Sensors
{
    public class AlarmData
    {

        public int SensorIndex
        {
            get;
            set;
        }

        public float Reading { get; set; }
        public DateTime TimeStamp { get; set; }

        public AlarmData(int SensorIndex,float Reading,DateTime TimeStamp)
        {
            this.SensorIndex = SensorIndex;
            this.Reading = Reading;
            this.TimeStamp = TimeStamp;
        }
    }

}
