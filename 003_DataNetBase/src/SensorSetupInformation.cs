/*
 * Holds one sensor channel's setup as a serializable record stamped with the time it was taken:
 * its name, unit and type, four alarm and warning thresholds with on/off flags, and scaling values
 * for user-defined sensors. A record is filled either from a Sensors.SensorInformation or from a
 * serialization stream. GetObjectData writes the same keys that the deserialization constructor
 * reads back. GetAsString turns a record into one separator-delimited row of text. SameSetupInfo
 * decides whether two records describe the same configuration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.ComponentModel;
using DataNetBase.Devices;

namespace DataNetBase
{
    /// <summary>
    /// Hidden from the designer and from IntelliSense; the Serializable attribute works with the
    /// SerializationInfo constructor and the GetObjectData override to give custom serialization.
    /// </summary>
    [Serializable, EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class SensorSetupInformation : BasicSetupInformation
    {
        #region Serialized properties
        /// <summary>
        /// Physical input index: inputs 0 and 1 share one label in GetAsString, and higher inputs
        /// are numbered from one, so input 2 shows as 1.
        /// </summary>
        public byte SensorInput { get; set; }
        /// <summary>
        /// This field, StartValue, StepValue, DefinedFirstValue and DefinedSecondValue are only
        /// checked by SameSetupInfo when UserDefinedSensor is true.
        /// </summary>
        public byte DefinedSensorDecimalPointLocation { get; set; }
        public string SensorName { get; set; }
        public string SensorUnit { get; set; }
        public Sensors.SensorTypeEnum SensorType { get; set; }
        /// <summary>
        /// Threshold values are kept even when their Active flag is off, but GetAsString prints "-"
        /// for them and SameSetupInfo skips comparing them.
        /// </summary>
        public float HighAlarmValue { get; set; }
        public float LowAlarmValue { get; set; }
        public float HighWarningValue { get; set; }
        public float LowWarningValue { get; set; }
        public float StartValue { get; set; }
        public float StepValue { get; set; }
        public bool UserDefinedSensor { get; set; }
        public bool ActiveSensor { get; set; }
        public bool ActiveHighAlarm { get; set; }
        public bool ActiveLowAlarm { get; set; }
        public bool ActiveHighWarning { get; set; }
        public bool ActiveLowWarning { get; set; }
        public UInt16 DefinedFirstValue { get; set; }
        public UInt16 DefinedSecondValue { get; set; }
        #endregion

        #region Virtual functions
        /// <summary>
        /// Both virtual methods return an empty list in this class, so a caller gets no columns
        /// unless the runtime type overrides them.
        /// </summary>
        public virtual List<string> GetSensorSetupColumnHeaders()
        {
            return new List<string>();
        }
        public virtual List<string> GetSensorSetupColumnStrings(string TimeZoneId, bool CelsiusMode)
        {
            return new List<string>();
        }
        #endregion

        /// <summary>
        /// Leaves every sensor field at its default and only stamps SetupTime with the local time.
        /// </summary>
        public SensorSetupInformation()
        {
            SetupTime = DateTime.Now;
        }

        /// <summary>
        /// Copies each setup field from the given sensor description and stamps the local time; a
        /// null argument throws NullReferenceException at the first field read.
        /// </summary>
        public SensorSetupInformation(Sensors.SensorInformation CommandSensorInfoParameters)
        {
            SetupTime = DateTime.Now;

            ActiveSensor = CommandSensorInfoParameters.ActiveSensor;
            SensorInput = CommandSensorInfoParameters.SensorInput;
            SensorName = CommandSensorInfoParameters.SensorName;
            SensorUnit = CommandSensorInfoParameters.SensorUnit;
            SensorType = CommandSensorInfoParameters.SensorType;
            HighAlarmValue = CommandSensorInfoParameters.HighAlarmValue;
            LowAlarmValue = CommandSensorInfoParameters.LowAlarmValue;
            HighWarningValue = CommandSensorInfoParameters.HighWarningValue;
            LowWarningValue = CommandSensorInfoParameters.LowWarningValue;
            ActiveHighAlarm = CommandSensorInfoParameters.ActiveHighAlarm;
            ActiveLowAlarm = CommandSensorInfoParameters.ActiveLowAlarm;
            ActiveHighWarning = CommandSensorInfoParameters.ActiveHighWarning;
            ActiveLowWarning = CommandSensorInfoParameters.ActiveLowWarning;
            UserDefinedSensor = CommandSensorInfoParameters.UserDefinedSensor;
            StartValue = CommandSensorInfoParameters.StartValue;
            StepValue = CommandSensorInfoParameters.StepValue;
            DefinedSensorDecimalPointLocation = CommandSensorInfoParameters.DefinedSensorDecimalPointLocation;
            DefinedFirstValue = CommandSensorInfoParameters.DefinedFirstValue;
            DefinedSecondValue = CommandSensorInfoParameters.DefinedSecondValue;
        }

        /// <summary>
        /// Builds one row: setup time in the configured format, an input label, and for an active
        /// sensor the system sensor name, the user's sensor name and four threshold cells in the
        /// order low alarm, low warning, high warning, high alarm. Every field, including the last,
        /// is followed by ListSeparator.
        /// </summary>
        public string GetAsString(String ListSeparator, bool CelsiusMode)
        {
            string SensorSetupInfo = SetupTime.ToString(Settings.SettingsFile.BaseSettings.DateTimeFormat) + ListSeparator;
            // Inputs 0 and 1 get the MSG424 text, while input 3 gets the MSG423 text followed by
            // "2".
            if (SensorInput < 2)
                SensorSetupInfo += Settings.SettingsFile.BaseSettings.GetString("MSG424") + ListSeparator;
            else
                SensorSetupInfo += Settings.SettingsFile.BaseSettings.GetString("MSG423") + (SensorInput - 1).ToString() + ListSeparator;

            if (ActiveSensor)
            {
                Sensors.SystemSensorInformation currentSystemSensor = null;
                // A user-defined sensor is looked up in the defined-sensor list using a
                // SensorInformation built from this record. If that list is null, or the sensor is
                // not user-defined, the built-in description for SensorType is used instead.
                if (UserDefinedSensor && Settings.SettingsFile.BaseSettings.DefinedSensorList != null)
                    currentSystemSensor = Settings.SettingsFile.BaseSettings.DefinedSensorList.GetDefinedSensorInfo(new Sensors.SensorInformation(this));
                else
                    currentSystemSensor = Sensors.SensorInformation.GetSystemSensorInfo(SensorType);

                // If no description is found, the row ends after the input label with no name or
                // threshold cells, so such rows have fewer columns than others.
                if (currentSystemSensor != null)
                {
                    SensorSetupInfo += currentSystemSensor.SensorName + ListSeparator;
                    SensorSetupInfo += SensorName + ListSeparator;
                    // Each enabled threshold is formatted by the sensor description, which is
                    // passed CelsiusMode. A disabled threshold becomes "-", so the number of cells
                    // stays fixed.
                    if (ActiveLowAlarm)
                        SensorSetupInfo += currentSystemSensor.GetSampleString(this.LowAlarmValue, CelsiusMode) + ListSeparator;
                    else
                        SensorSetupInfo += "-" + ListSeparator;
                    if (ActiveLowWarning)
                        SensorSetupInfo += currentSystemSensor.GetSampleString(this.LowWarningValue, CelsiusMode) + ListSeparator;
                    else
                        SensorSetupInfo += "-" +ListSeparator;
                    if (ActiveHighWarning)
                        SensorSetupInfo += currentSystemSensor.GetSampleString(this.HighWarningValue, CelsiusMode) + ListSeparator;
                    else
                        SensorSetupInfo += "-" + ListSeparator;
                    if (ActiveHighAlarm)
                        SensorSetupInfo += currentSystemSensor.GetSampleString(this.HighAlarmValue, CelsiusMode) + ListSeparator;
                    else
                        SensorSetupInfo += "-" + ListSeparator;
                }
            }
            else
                SensorSetupInfo += DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG422") + ListSeparator;
            return SensorSetupInfo;
        }

        /// <summary>
        /// SensorInput and SetupTime are not compared, so the same setup on another input or at
        /// another time counts as equal. Floats are compared exactly, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public bool SameSetupInfo(SensorSetupInformation SensorSetupInfo)
        {
            if (this.ActiveSensor != SensorSetupInfo.ActiveSensor) return false;
            if (this.SensorName != SensorSetupInfo.SensorName) return false;
            if (this.SensorUnit != SensorSetupInfo.SensorUnit) return false;
            if (this.SensorType != SensorSetupInfo.SensorType) return false;
            if (this.ActiveHighAlarm != SensorSetupInfo.ActiveHighAlarm) return false;
            if (this.ActiveLowAlarm != SensorSetupInfo.ActiveLowAlarm) return false;
            if (this.ActiveHighWarning != SensorSetupInfo.ActiveHighWarning) return false;
            if (this.ActiveLowWarning != SensorSetupInfo.ActiveLowWarning) return false;
            // The four flags have already matched, so a value is compared only when both records
            // have that threshold enabled. For example, two records with ActiveHighAlarm false and
            // HighAlarmValue 30 and 40 are still equal.
            if (this.ActiveHighAlarm && this.HighAlarmValue != SensorSetupInfo.HighAlarmValue) return false;
            if (this.ActiveLowAlarm && this.LowAlarmValue != SensorSetupInfo.LowAlarmValue) return false;
            if (this.ActiveHighWarning && this.HighWarningValue != SensorSetupInfo.HighWarningValue) return false;
            if (this.ActiveLowWarning && this.LowWarningValue != SensorSetupInfo.LowWarningValue) return false;
            if (this.UserDefinedSensor != SensorSetupInfo.UserDefinedSensor) return false;
            // For a sensor that is not user-defined, the comparison ends here and the five scaling
            // fields below are ignored.
            if(!this.UserDefinedSensor) return true;
            if (this.StartValue != SensorSetupInfo.StartValue) return false;
            if (this.StepValue != SensorSetupInfo.StepValue) return false;
            if (this.DefinedSensorDecimalPointLocation != SensorSetupInfo.DefinedSensorDecimalPointLocation) return false;
            if (this.DefinedFirstValue != SensorSetupInfo.DefinedFirstValue) return false;
            if (this.DefinedSecondValue != SensorSetupInfo.DefinedSecondValue) return false;
            return true;
        }

        #region Serialize, deserialize
        /// <summary>
        /// The base constructor reads the base fields first, and each key here must match a name
        /// written in GetObjectData. If any read throws, the exception is logged, the fields not
        /// yet read keep their defaults, and the object is still created.
        /// </summary>
        public SensorSetupInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            try
            {
                this.SensorInput = (byte)info.GetValue("SensorInput", typeof(byte));
                this.DefinedSensorDecimalPointLocation = (byte)info.GetValue("DefinedSensorDecimalPointLocation", typeof(byte));
                this.SensorName = (string)info.GetValue("SensorName", typeof(string));
                this.SensorUnit = (string)info.GetValue("SensorUnit", typeof(string));
                this.SensorType = (Sensors.SensorTypeEnum)info.GetValue("SensorType", typeof(Sensors.SensorTypeEnum));
                this.HighAlarmValue = (float)info.GetValue("HighAlarmValue", typeof(float));
                this.LowAlarmValue = (float)info.GetValue("LowAlarmValue", typeof(float));
                this.HighWarningValue = (float)info.GetValue("HighWarningValue", typeof(float));
                this.LowWarningValue = (float)info.GetValue("LowWarningValue", typeof(float));
                this.StartValue = (float)info.GetValue("StartValue", typeof(float));
                this.StepValue = (float)info.GetValue("StepValue", typeof(float));
                this.UserDefinedSensor = (bool)info.GetValue("UserDefinedSensor", typeof(bool));
                this.ActiveSensor = (bool)info.GetValue("ActiveSensor", typeof(bool));
                this.ActiveHighAlarm = (bool)info.GetValue("ActiveHighAlarm", typeof(bool));
                this.ActiveLowAlarm = (bool)info.GetValue("ActiveLowAlarm", typeof(bool));
                this.ActiveHighWarning = (bool)info.GetValue("ActiveHighWarning", typeof(bool));
                this.ActiveLowWarning = (bool)info.GetValue("ActiveLowWarning", typeof(bool));
                this.DefinedFirstValue = (UInt16)info.GetValue("DefinedFirstValue", typeof(UInt16));
                this.DefinedSecondValue = (UInt16)info.GetValue("DefinedSecondValue", typeof(UInt16));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR SensorSetupInformation Deserialization constructor SensorSetupInformation\n" + e.Message);
            }
        }

        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {
            return;
        }

        /// <summary>
        /// Base data is written first, then each field under the key the deserialization
        /// constructor reads; renaming a key on only one side stops existing streams from being
        /// read back. An exception is logged, not rethrown.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                base.GetObjectData(info, ctxt);
                info.AddValue("SensorInput", this.SensorInput, typeof(byte));
                info.AddValue("DefinedSensorDecimalPointLocation", this.DefinedSensorDecimalPointLocation, typeof(byte));
                info.AddValue("SensorName", this.SensorName, typeof(string));
                info.AddValue("SensorUnit", this.SensorUnit, typeof(string));
                info.AddValue("SensorType", this.SensorType, typeof(Sensors.SensorTypeEnum));
                info.AddValue("HighAlarmValue", this.HighAlarmValue, typeof(float));
                info.AddValue("LowAlarmValue", this.LowAlarmValue, typeof(float));
                info.AddValue("HighWarningValue", this.HighWarningValue, typeof(float));
                info.AddValue("LowWarningValue", this.LowWarningValue, typeof(float));
                info.AddValue("StartValue", this.StartValue, typeof(float));
                info.AddValue("StepValue", this.StepValue, typeof(float));
                info.AddValue("UserDefinedSensor", this.UserDefinedSensor, typeof(bool));
                info.AddValue("ActiveSensor", this.ActiveSensor, typeof(bool));
                info.AddValue("ActiveHighAlarm", this.ActiveHighAlarm, typeof(bool));
                info.AddValue("ActiveLowAlarm", this.ActiveLowAlarm, typeof(bool));
                info.AddValue("ActiveHighWarning", this.ActiveHighWarning, typeof(bool));
                info.AddValue("ActiveLowWarning", this.ActiveLowWarning, typeof(bool));
                info.AddValue("DefinedFirstValue", this.DefinedFirstValue, typeof(UInt16));
                info.AddValue("DefinedSecondValue", this.DefinedSecondValue, typeof(UInt16));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR SensorSetupInformation GetObjectData\n" + e.Message);
            }
        }

        #endregion
    }
}
