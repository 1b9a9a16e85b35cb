using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using DataNetBase.Devices;

namespace DataNetBase
{
    /// <summary>
    /// One entry of a device's event history: when it happened, its kind and a description.
    /// </summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class EventInformation : ISerializable
    {
        public DateTime EventTime { get; set; }
        public EventTypeEnum EventType { get; set; }
        public string EventDescription { get; set; }

        public EventInformation(DateTime EventTime, EventTypeEnum EventType, string EventDescription)
        {
            this.EventTime = EventTime;
            this.EventType = EventType;
            this.EventDescription = EventDescription;
        }

        public EventInformation(EventTypeEnum EventType, string EventDescription) : this(DateTime.Now, EventType, EventDescription) { }

        public EventInformation(EventTypeEnum EventType) : this(DateTime.Now, EventType, "") { }

        public EventInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                EventTime = (DateTime)info.GetValue("EventTime", typeof(DateTime));
                EventType = (EventTypeEnum)info.GetValue("EventType", typeof(EventTypeEnum));
                EventDescription = (string)info.GetValue("EventDescription", typeof(string));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR EventInformation EventInformation\n" + e.Message);
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("EventTime", EventTime, typeof(DateTime));
            info.AddValue("EventType", EventType, typeof(EventTypeEnum));
            info.AddValue("EventDescription", EventDescription, typeof(string));
        }

        public override string ToString()
        {
            return EventTime.ToString() + " " + EventType.ToString() + " " + EventDescription;
        }
    }
}
