/*
 * Keeps sensor information objects and lets callers read or replace the entry for a sensor type
 * through an indexer; the constructors only forward to SList<T>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DataNetBase.Sensors;
using System.ComponentModel;

namespace DataNetBase.Devices
{
    [Serializable()]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SensorList<T> : SList<T> 
    where T : SensorInformation
    {
        public T this[SensorTypeEnum type]
        {
            get
            {
                // Matches by enum member name and returns the first match. It throws when no
                // sensor of that type exists.
                return this.Cast<T>().Where(sensorinfo => sensorinfo.SensorType.ToString() == type.ToString()).ToArray<T>()[0];
            }
            set
            {
                // Replaces only the first entry of that type, in place, and never appends; with no
                // such entry it throws instead.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].SensorType == type)
                    {
                        this[i] = value;
                        return;
                    }
                }
                throw new Exception("SensorType not found");
            }
        }

        public SensorList() : base() { }
        public SensorList(System.Collections.ArrayList collection) : base(collection) { }
        public SensorList(SensorList<T> collection) : base(collection) { }
        public SensorList(List<T> collection) : base(collection) { }
        public SensorList(SList<T> collection) : base(collection) { }
        public SensorList(IEnumerable<T> collection) : base(collection) { }
        public SensorList(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }
}
