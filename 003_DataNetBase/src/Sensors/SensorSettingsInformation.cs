/*
 * Groups the SMS and email notification settings with the two button positions for the full and
 * slim layouts, serialized manually under fixed keys.
 */
using System;
using System.ComponentModel;
using System.Drawing;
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
    public class SensorSettingsInformation : ISerializable, IDeserializationCallback
    {
        public NotificationInformation SMSNotificationInfo;
        public NotificationInformation EMailNotificationInfo;
        public Point SensorButtonFullLocation;
        public Point SensorButtonSlimLocation;

        /// <summary>
        /// Both notification objects start empty rather than null, and both points start at 0,0.
        /// </summary>
        public SensorSettingsInformation()
        {
            SMSNotificationInfo = new NotificationInformation();
            EMailNotificationInfo = new NotificationInformation();
        }

        /// <summary>
        /// Each nested NotificationInformation is rebuilt through its own serialization
        /// constructor. If a read fails, the error is logged, later fields keep their defaults, and
        /// the notification fields may stay null.
        /// </summary>
        public SensorSettingsInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                SMSNotificationInfo = (NotificationInformation)info.GetValue("SMSNotificationInfo", typeof(NotificationInformation));
                EMailNotificationInfo = (NotificationInformation)info.GetValue("EMailNotificationInfo", typeof(NotificationInformation));
                SensorButtonFullLocation = (Point)info.GetValue("SensorButtonFullLocation", typeof(Point));
                SensorButtonSlimLocation = (Point)info.GetValue("SensorButtonSlimLocation", typeof(Point));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog("ERROR SensorSettingsInformation GetObjectData\n" + exc.Message);
            }
        }

        /// <summary>
        /// Empty callback, run after the object graph is deserialized.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
        }

        /// <summary>
        /// Keys must stay in step with the reading constructor. Errors are logged and not rethrown.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("SMSNotificationInfo", SMSNotificationInfo, typeof(NotificationInformation));
                info.AddValue("EMailNotificationInfo", EMailNotificationInfo, typeof(NotificationInformation));
                info.AddValue("SensorButtonFullLocation", SensorButtonFullLocation, typeof(Point));
                info.AddValue("SensorButtonSlimLocation", SensorButtonSlimLocation, typeof(Point));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog("ERROR SensorSettingsInformation GetObjectData\n" + exc.Message);
            }
        }
    }
}
