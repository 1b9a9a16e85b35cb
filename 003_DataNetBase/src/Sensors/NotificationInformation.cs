/*
 * Holds a contact list, flags for high and low alarms and warnings, and a Normalized flag. They
 * are serialized manually under fixed keys that the reading constructor and GetObjectData share.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using DataNetBase.Devices;
using DataNetBase.Settings;
using DataNetBase.Network;

namespace DataNetBase.Sensors
{
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class NotificationInformation : ISerializable, IDeserializationCallback
    {
        public SList<BaseContactInformation> ContactList;
        public Boolean HighAlarm;
        public Boolean LowAlarm;
        public Boolean HighWarning;
        public Boolean LowWarning;
        public Boolean Normalized;

        /// <summary>
        /// Normalized is not assigned here, so it starts false.
        /// </summary>
        public NotificationInformation()
        {
            ContactList = new SList<BaseContactInformation>();
            HighAlarm = false;
            LowAlarm = false;
            HighWarning = false;
            LowWarning = false;
            LowWarning = false;
        }

        /// <summary>
        /// Reading stops at the first failing key and the error is logged. The remaining flags stay
        /// false, and ContactList stays null if its own read failed.
        /// </summary>
        public NotificationInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                ContactList = (SList<BaseContactInformation>)info.GetValue("ContactList", typeof(SList<BaseContactInformation>));
                HighAlarm = (Boolean)info.GetValue("HighAlarm", typeof(Boolean));
                LowAlarm = (Boolean)info.GetValue("LowAlarm", typeof(Boolean));
                HighWarning = (Boolean)info.GetValue("HighWarning", typeof(Boolean));
                LowWarning = (Boolean)info.GetValue("LowWarning", typeof(Boolean));
                Normalized = (Boolean)info.GetValue("Normalized", typeof(Boolean));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog("ERROR NotificationInformation GetObjectData\n" + exc.Message);
            }
        }

        /// <summary>
        /// IDeserializationCallback hook that the formatter calls once the whole graph is
        /// deserialized; it does nothing.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
        }

        /// <summary>
        /// Key names and types must match the reading constructor. Errors are logged rather than
        /// thrown.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("ContactList", ContactList, typeof(SList<BaseContactInformation>));
                info.AddValue("HighAlarm", HighAlarm, typeof(Boolean));
                info.AddValue("LowAlarm", LowAlarm, typeof(Boolean));
                info.AddValue("HighWarning", HighWarning, typeof(Boolean));
                info.AddValue("LowWarning", LowWarning, typeof(Boolean));
                info.AddValue("Normalized", Normalized, typeof(Boolean));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog("ERROR NotificationInformation GetObjectData\n" + exc.Message);
            }
        }
    }
}
