using DataNetBase.Devices;
using DataNetBase.Sensors;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.ComponentModel; 

namespace DataNetBase
{
    /// <summary>
    /// Holds information regarding device alarms.
    /// </summary>
    [Serializable][Browsable(false)][EditorBrowsable(EditorBrowsableState.Never)]
    public class DeviceAlarmInformation : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// The device address.
        /// </summary>
        public ulong DeviceAddress;

        /// <summary>
        /// Holds all the information regarding the alarms produced by the device.
        /// </summary>
        public SList<AlarmInformation> AlarmInfoArray = new SList<AlarmInformation>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAlarmInformation"/> class.
        /// </summary>
        public DeviceAlarmInformation() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAlarmInformation"/> class.
        /// </summary>
        /// <param name="DeviceAddress">The device address.</param>
        public DeviceAlarmInformation(ulong DeviceAddress) { this.DeviceAddress = DeviceAddress; }

        /// <summary>
        /// Adds the new alarm.
        /// </summary>
        /// <param name="NewAlarmInfo">The new alarm description.</param>
        /// <returns><c>true</c> if no other alarm of the same sensor has the same time stamp, <c>false</c> otherwise.</returns>
        public bool AddNewAlarm(AlarmInformation NewAlarmInfo) 
        {
            // A second alarm for the same sensor at the same instant is rejected even when its
            // status or value differ, so only the first one reported is kept and the caller gets
            // false.
            if ( AlarmInfoArray.Find(delegate(AlarmInformation AlarmInfo) { return (AlarmInfo.AlarmDateTime == NewAlarmInfo.AlarmDateTime && AlarmInfo.SensorIndex == NewAlarmInfo.SensorIndex); } ) != null ) return false; //Don't add alarms with the exact same DateTime and Sensor
            
            AlarmInfoArray.Add(NewAlarmInfo);
            return true;
        }

        /// <summary>
        /// Removes the alarm email message.
        /// </summary>
        /// <param name="EMailMessageInfo">The email message description.</param>
        public void RemoveAlarmEmailMessage(EMailMessageInformation EMailMessageInfo) 
        {
            // Only the most recent alarm holding this e-mail notice is cleared; earlier alarms
            // that hold the same notice keep it. Clearing it lets CleanOldAlarms drop that alarm
            // once it is old enough.
            AlarmInformation FoundAlarmInfo = AlarmInfoArray.FindLast(delegate(AlarmInformation tmpAlarmInfo) { return (tmpAlarmInfo.EMailMessageInfo == EMailMessageInfo); } );
            if ( FoundAlarmInfo != null) FoundAlarmInfo.EMailMessageInfo = null;
        }
        
        /// <summary>
        /// Removes the alarm sms message.
        /// </summary>
        /// <param name="SMSMessageInfo">The sms message description.</param>
        public void RemoveAlarmSMSMessage(SMSMessageInformation SMSMessageInfo)
        {
            // Only the most recent alarm holding this text notice is cleared. An alarm can be
            // removed by CleanOldAlarms only after both its e-mail and text notices are null.
            AlarmInformation FoundAlarmInfo = AlarmInfoArray.FindLast(delegate(AlarmInformation tmpAlarmInfo) { return (tmpAlarmInfo.SMSMessageInfo == SMSMessageInfo); } );
            if ( FoundAlarmInfo != null) FoundAlarmInfo.SMSMessageInfo = null;
        }

        /// <summary>
        /// Cleans the old alarms.
        /// </summary>
        /// <param name="OldestAllowedTime">The oldest allowed time.</param>
        public void CleanOldAlarms(DateTime OldestAllowedTime)
        {
            int i=0;
            // The starting count is captured so the error message can show it next to the count at
            // the moment of failure.
            int Count=AlarmInfoArray.Count;
            try
            { 
                // The loop walks backwards so that RemoveAt only shifts entries that have already
                // been checked.
                for( i = Count - 1; i >= 0; i--)
                {
                    // The comparison is strict, so an alarm stamped exactly at OldestAllowedTime
                    // is kept.
                    if ( AlarmInfoArray[i].AlarmDateTime < OldestAllowedTime )
                    {
                        // Old alarms that still hold a pending e-mail or text notice are kept,
                        // however old they are.
                        if( AlarmInfoArray[i].EMailMessageInfo == null && AlarmInfoArray[i].SMSMessageInfo == null ) AlarmInfoArray.RemoveAt(i); 
                    }
                }
            }
            catch(Exception ERR)
            {
                // A failure is not rethrown. Removals made before it stay in place, and the
                // message shows the failing index, the current count and the starting count.
                MessageBox.Show("ERROR CleanOldAlarms\n" + ERR.Message + "  index " + i.ToString() + " count " + AlarmInfoArray.Count.ToString() + " AC " + Count.ToString(),  Settings.SettingsFile.BaseSettings.ProductName );
            }         
        }

        /// <summary>Initializes a new instance of the <see cref="DeviceAlarmInformation" /> class.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="ctxt">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        public DeviceAlarmInformation(SerializationInfo info, StreamingContext ctxt)
        {
            // The key names must match those written by GetObjectData, or existing stored data
            // will not read back. If a value is missing, the error is only logged. The list then
            // stays as the empty list from its field initializer, because initializers also run in
            // this constructor.
            try
            {
                DeviceAddress = (ulong)info.GetValue("DeviceAddress", typeof(ulong));
                AlarmInfoArray = (SList<AlarmInformation>)info.GetValue("AlarmInfoArray", typeof(SList<AlarmInformation>));
            }
            catch (Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR DeviceAlarmInformation DeviceAlarmInformation - " + ERR.Message);
            }
        }

        /// <summary>Runs when the entire object graph has been deserialized.</summary>
        /// <param name="sender">The object that initiated the callback. The functionality for this parameter is not currently implemented.</param>
        public void OnDeserialization(object sender) 
        {

        }

        /// <summary>Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="ctxt">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.</exception>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // A failure is logged and not rethrown, so only the values added before it are
            // written.
            try
            {
                info.AddValue("DeviceAddress", DeviceAddress, typeof(ulong));
                info.AddValue("AlarmInfoArray", AlarmInfoArray, typeof(SList<AlarmInformation>));
            }
            catch (Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR DeviceAlarmInformation GetObjectData - " + ERR.Message);
            }
        }
    }


    /// <summary>
    /// Contains information regarding a device alarm.
    /// </summary>
    [Serializable][Browsable(false)][EditorBrowsable(EditorBrowsableState.Never)]
    public class AlarmInformation : ISerializable
    {
        ///<summary>Holds the date&amp;time the alarm was reported.</summary>   
        public DateTime AlarmDateTime; 

        /// <summary> Holds the sensor that got the alarm.</summary>
        public SensorIndexEnum SensorIndex;

        /// <summary> Holds the alarm status.</summary>
        public AlarmStatusEnum AlarmStatus;

        /// <summary>Holds the value of the sensor when the alarm occured.</summary>
        public float AlarmValue;

        ///<summary> The SMS message if the alarm wasn't lifted right away.</summary>
        public SMSMessageInformation SMSMessageInfo = null;

        /// <summary> The email message if the alarm wasn't lifted right away.</summary>
        public EMailMessageInformation EMailMessageInfo = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmInformation"/> class.
        /// </summary>
        public AlarmInformation() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmInformation"/> class.
        /// </summary>
        /// <param name="AlarmDateTime">The alarm date time.</param>
        /// <param name="SensorIndex">The sensor index.</param>
        /// <param name="AlarmStatus">The alarm status.</param>
        /// <param name="AlarmValue">The alarm value.</param>
        public AlarmInformation(DateTime AlarmDateTime, SensorIndexEnum SensorIndex, AlarmStatusEnum AlarmStatus, float AlarmValue)
        {
            // A new alarm starts with no pending e-mail or text notice.
            this.AlarmDateTime = AlarmDateTime;
            this.SensorIndex = SensorIndex;
            this.AlarmStatus = AlarmStatus;
            this.AlarmValue = AlarmValue;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString() { return AlarmDateTime.ToString() + " - " + SensorIndex.ToString() + " - " + AlarmStatus.ToString() + " - " + AlarmValue.ToString() + "\n"; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmInformation"/> class from serialized data.
        /// </summary>
        /// <param name="info"> The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="ctxt"> The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public AlarmInformation(SerializationInfo info, StreamingContext ctxt) 
        { 
            // The fields are read in the same order they are written. If a key is missing, the
            // fields read before it keep their values and the rest keep their defaults, and the
            // error is only logged.
            try
            {
                AlarmDateTime = (DateTime)info.GetValue("AlarmDateTime",typeof(DateTime));
                SensorIndex = (SensorIndexEnum)info.GetValue("SensorIndex", typeof(SensorIndexEnum));
                AlarmStatus = (AlarmStatusEnum)info.GetValue("AlarmStatus", typeof(AlarmStatusEnum));
                AlarmValue = (float)info.GetValue("AlarmValue", typeof(float));
                SMSMessageInfo = (SMSMessageInformation)info.GetValue("SMSMessageInfo", typeof(SMSMessageInformation));
                EMailMessageInfo = (EMailMessageInformation)info.GetValue("EMailMessageInfo", typeof(EMailMessageInformation));
            }
            catch( Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR AlarmInformation DeviceAlarmInformation - " + ERR.Message);
            }
        }

        /// <summary> Runs after this instance has been deserialized.</summary>
        /// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {

        }

        /// <summary>
        /// Populates a System.Runtime.Serialization.SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("AlarmDateTime", AlarmDateTime, typeof(DateTime));
                info.AddValue("SensorIndex", SensorIndex, typeof(SensorIndexEnum));
                info.AddValue("AlarmStatus", AlarmStatus, typeof(AlarmStatusEnum));
                info.AddValue("AlarmValue", AlarmValue, typeof(float));
                // A null notice is written as null and reads back as no pending notice, which
                // makes the alarm eligible for cleaning.
                info.AddValue("SMSMessageInfo", SMSMessageInfo, typeof(SMSMessageInformation));
                info.AddValue("EMailMessageInfo", EMailMessageInfo, typeof(EMailMessageInformation));
            }
            catch( Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR DeviceAlarmInformation GetObjectData - " + ERR.Message );
            }
        }
    }
}
