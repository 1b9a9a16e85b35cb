/*
 * Holds one logger sensor's configuration, alarm and warning limits, calibration links and
 * recorded samples, and works out the values other code reads from them. Both constructors fill
 * the fields, either from a SensorSetupInformation or as an empty, non-existing sensor on a given
 * input. Both then call Initialize, which attaches calibration info, resets the alarm-delay state
 * and looks up the system offset and gain. Create builds a new instance from an existing one, with
 * empty sample lists and optional alarm-delay workers. The user-defined range comes from
 * StartValue, StepValue and the two defined counts, and the displayed-value setters convert values
 * back into those counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.ComponentModel;

using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using DataNetBase.Settings;
using DataNetBase.Devices;
using DataNetBase.Defintions;
using SysInfo;

namespace DataNetBase.Sensors
{
    [Serializable()]
    public partial class SensorInformation : ISerializable, IDeserializationCallback, ICloneableEx
    {
        #region Variables

        /// <summary>
        /// Per-instance number taken from the shared counter _SensorInformationObjectIDBase in
        /// every constructor, so instances built in sequence get increasing values.
        /// </summary>
        public int _SensorInformationObjectID = 0;

        /// <summary>
        /// Offset between Celsius and kelvin, together with the activation energy and gas constant
        /// below, kept for mean kinetic temperature work; the activation energy divided by the gas
        /// constant comes to about 10000 K.
        /// </summary>
        public const double ZERO_KELVIN = 273.15;
        public const double MKT_ACTIVATION_ENERGY = 83.14472;
        public const double GAS_CONSTANT = 0.0083144621;
        private const int LOWEST_MINIMUM = 50;
        public const int SIX_SENSORS = 6;

        /// <summary>
        /// Not serialized; each constructor and Create builds a new one bound to this instance, the
        /// member name "SampleTimeArray" and the GetUTCOffsetTotalMinutes callback.
        /// </summary>
        [NonSerialized]
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public UTCProcessedList ProcessedSampleTimeArray; //Device SampleTimeArray processed for time zone

        /// <summary>
        /// Same source list as ProcessedSampleTimeArray, but built with
        /// GetReportUTCOffsetTotalMinutes, so report output can use a different offset from the
        /// display.
        /// </summary>
        [NonSerialized]
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public UTCProcessedList ProcessedSampleTimeArrayForReport;

        [NonSerialized]
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public UTCProcessedList ProcessedTimeStampArray;

        /// <summary>
        /// Sample times. Kept index-aligned with SampleValueArray; LastSampleTime and LastTimeValue
        /// read its last entry and throw ArgumentOutOfRangeException when it is empty.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public List<DateTime> SampleTimeArray;

        /// <summary>
        /// Sample values, parallel to SampleTimeArray; LastSampleValue returns 0 instead of
        /// throwing when this list is empty.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public List<float> SampleValueArray;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public List<float> CalibrationValueArray;

        /// <summary>
        /// Annotated time stamps; LastTimeStamp returns null when this is null or empty, and
        /// otherwise returns the last entry.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SList<AnnotatedTimeStamp> TimeStampArray;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _SensorExists;

        /// <summary>
        /// If we update an existing device and the sensor configuration is different, we can't keep the same 
        /// data for the sensor. As a result, we reset SampleTimeArray, SampleValueArray, CalibrationValueArray
        /// and TimeStampArray. USBRunnable is set to false here and the USB reading loop will check this flag.
        /// If USBRunnable is false, the backup copy will replace this value. Resets to true when it's read.
        /// </summary>
        public bool USBRunnable
        {
            // Backing field _USBRunnable starts true, and only this class can change it through
            // the private setter.
            get { return _USBRunnable; }
            private set { _USBRunnable = value; }
        }

        public bool SensorSupportsUnitType { get; set; }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte _SensorInput;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string _SensorName;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool SendsData;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string _SensorUnit;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte _Type;

        public string formatString;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float StartValue;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float stepValue;

        /// <summary>
        /// Public wrapper over the equally public stepValue field, so writing either one changes
        /// the same value.
        /// </summary>
        public float StepValue
        {
            get { return stepValue; }
            set { stepValue = value; }
        }

        /// <summary>
        /// Copied from the setup information in the first constructor and set to 0 for an empty
        /// sensor.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte DefinedSensorDecimalPointLocation = 0;

        //----------------------------------

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private ushort def;

        /// <summary>
        /// Upper count paired with DefinedFirstValue; UserDefinedMinimum and UserDefinedMaximum
        /// multiply these counts by StepValue.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public ushort DefinedSecondValue;

        /// <summary>
        /// Wraps the private field def. DisplayedLoggerFirstValue writes here after converting a
        /// displayed value to a digital one.
        /// </summary>
        public ushort DefinedFirstValue
        {
            get { return def; }
            set { def = value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string SensorText;

        //------------------------------------

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SensorTypeEnum _SensorType;

        /// <summary>
        /// Alarm and warning thresholds in sensor units. CheckAlarmConsistency tests only the alarm
        /// pair against the sensor range; the warning pair is not checked there.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float _HighAlarmValue;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float _LowAlarmValue;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float _HighWarningValue;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float _LowWarningValue;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _ActiveHighAlarm;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _ActiveLowAlarm;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _ActiveHighWarning;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _ActiveLowWarning;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _ActiveSensor;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _AlarmEnabled;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _UserDefinedSensor;

        #region Variables which are need updating on deserialization

        /// <summary>
        /// Delay threads for the high, low and none alarm states; the finalizer aborts any that are
        /// still alive.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Thread AlarmHighDelayWorker;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Thread AlarmLowDelayWorker;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Thread AlarmNoneDelayWorker;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public TreeNode SensorTreeNode;

        /// <summary>
        /// Stored range used by SensorMinimum and SensorMaximum for every sensor that does not take
        /// the user-defined path.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private float Minimum;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private float Maximum;

        /// <summary>
        /// Public backing field of USBRunnable, so code outside the class can change it without the
        /// private setter.
        /// </summary>
        public bool _USBRunnable = true;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SensorButtonControl SensorButton = null;


        /// <summary>
        /// Set to None by Initialize on every construction and in Create.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public AlarmDelayWorkerStateEnum AlarmDelayWorkerState;

        /// <summary>
        /// When true, Supports3PointCalibration returns true no matter what the device or sensor
        /// name is.
        /// </summary>
        public bool Use3PointCalibration = false;

        #endregion
        #region New variables: migration to DataNet (2008)

        /// <summary>
        /// Cached displayed user-defined bounds. Both at 0 means not yet set, and the displayed
        /// getters then fill both from the computed user-defined range.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private float _DisplayedUserDefinedMinimum;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private float _DisplayedUserDefinedMaximum;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float _DisplayedLoggerFirstValue;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float _DisplayedLoggerSecondValue;

        /// <summary>
        /// Static, so every instance shares one list. Initialize indexes it by SensorType to get
        /// SystemOffset and SystemGain.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static SensorList<SystemSensorInformation> SystemSensorInfoList;

        /// <summary>
        /// Starts at None for every instance; the setup constructor also sets it to None
        /// explicitly.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public AlarmStatusEnum _AlarmStatus = AlarmStatusEnum.None;

        #endregion
        #region Other variables

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private GenericLogger _deviceInfo;

        /// <summary>
        /// Created by Initialize only when still null, so an instance made by Create keeps the
        /// calibration info it got from the clone.
        /// </summary>
        public CalibrationInformation CalibrationInfo;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public object Tag = null;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public HistogramInformation HistogramInfo = null;
       
        /// <summary>
        /// When set, SensorUnit returns the stored unit even for temperature sensors, instead of
        /// switching to the Celsius or Fahrenheit setting.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SensorInformation FunctionFatherSensorInfo = null;
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Builds an existing sensor from setup data. Input is fixed at 2, the format string is
        /// left to the settings, and the sample lists start empty before Initialize runs.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SensorInformation(SensorSetupInformation SensorSetupInfo)
        { 
            _SensorInformationObjectID = _SensorInformationObjectIDBase++;
            SensorExists = true;
            SensorName = SensorSetupInfo.SensorName;
            SensorUnit = SensorSetupInfo.SensorUnit;
            SensorType = SensorSetupInfo.SensorType;
            SensorInput = 2;
            UserDefinedSensor = SensorSetupInfo.UserDefinedSensor;
            StartValue = SensorSetupInfo.StartValue;
            StepValue = SensorSetupInfo.StepValue;
            DefinedSensorDecimalPointLocation = SensorSetupInfo.DefinedSensorDecimalPointLocation;
            DefinedFirstValue = SensorSetupInfo.DefinedFirstValue;
            DefinedSecondValue = SensorSetupInfo.DefinedSecondValue;
            HighAlarmValue = SensorSetupInfo.HighAlarmValue;
            LowAlarmValue = SensorSetupInfo.LowAlarmValue;
            HighWarningValue = SensorSetupInfo.HighWarningValue;
            LowWarningValue = SensorSetupInfo.LowWarningValue;
            ActiveSensor = SensorSetupInfo.ActiveSensor;
            ActiveHighAlarm = SensorSetupInfo.ActiveHighAlarm;
            ActiveLowAlarm = SensorSetupInfo.ActiveLowAlarm;
            ActiveHighWarning = SensorSetupInfo.ActiveHighWarning;
            ActiveLowWarning = SensorSetupInfo.ActiveLowWarning;
            FormatString = "f2";
            // Both processed lists are built over SampleTimeArray and differ only in the offset
            // callback.
            ProcessedSampleTimeArray = new UTCProcessedList(this, "SampleTimeArray", GetUTCOffsetTotalMinutes);
            ProcessedSampleTimeArrayForReport = new UTCProcessedList(this, "SampleTimeArray", GetReportUTCOffsetTotalMinutes);
            SampleTimeArray = new List<DateTime>();
            SampleValueArray = new List<float>();
            CalibrationValueArray = new List<float>();
            TimeStampArray = new SList<AnnotatedTimeStamp>();
            SensorTreeNode = null;
            AlarmStatus = AlarmStatusEnum.None;
            Initialize();
        }

        /// <summary>
        /// Builds a placeholder for a sensor that is not present on the given input: it does not
        /// exist, is inactive, has empty name and unit, and every number is zero.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SensorInformation(byte Input)
        {
            _SensorInformationObjectID = _SensorInformationObjectIDBase++;
            SensorExists = false;
            SensorName = "";
            SensorUnit = "";
            SensorType = SensorTypeEnum.MiniDataNet1SensorOnly;
            SensorInput = Input;
            UserDefinedSensor = false;
            StartValue = 0;
            StepValue = 0;
            DefinedSensorDecimalPointLocation = 0;
            DefinedFirstValue = 0;
            DefinedSecondValue = 0;
            HighAlarmValue = 0;
            LowAlarmValue = 0;
            HighWarningValue = 0;
            LowWarningValue = 0;
            ActiveSensor = false;
            ProcessedSampleTimeArrayForReport = new UTCProcessedList(this, "SampleTimeArray", GetReportUTCOffsetTotalMinutes);
            ProcessedSampleTimeArray = new UTCProcessedList(this, "SampleTimeArray", GetUTCOffsetTotalMinutes);
            SampleTimeArray = new List<DateTime>();
            SampleValueArray = new List<float>();
            CalibrationValueArray = new List<float>();
            TimeStampArray = new SList<AnnotatedTimeStamp>();
            Initialize();
        }

        /// <summary>
        /// Chains to the input-0 constructor, which already took an ID; the line below replaces it
        /// with the next one, so each parameterless construction moves the shared counter on by
        /// two.
        /// </summary>
        public SensorInformation() : this(0)
        {
            _SensorInformationObjectID = _SensorInformationObjectIDBase++;
        }

        /// <summary>
        /// Final step of every constructor and of Create. It must run after SensorType is set,
        /// because the system offset and gain are looked up by that type.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        protected void Initialize()
        {
            // The null check lets a cloned instance keep its calibration info instead of getting a
            // new one.
            if (CalibrationInfo == null) CalibrationInfo = CalibrationInformation.Create(this);

            AlarmDelayWorkerState = AlarmDelayWorkerStateEnum.None;
            // float.MinValue marks "no calibration sample"; CalibrationValueExists compares
            // against this exact value.
            DummySampleValue = float.MinValue;

            // Any failure here, such as a null list or a type with no entry, sets both
            // SystemOffset and SystemGain to 0 instead of throwing.
            try
            {
                SystemOffset = SystemSensorInfoList[SensorType].SystemOffset;
                SystemGain = SystemSensorInfoList[SensorType].SystemGain;
            }
            catch (Exception)
            {
                SystemOffset = SystemGain = 0;
            }
        }
        #endregion Constructors

        /// <summary>
        /// Same as the two-argument Create with no alarm worker delegate, so no alarm-delay workers
        /// are set up and only the console message is written.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static SensorInformation Create(SensorInformation SensorInfo)
        {
            return Create(SensorInfo, null);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static SensorInformation Create(SensorInformation SensorInfo, WorkerDelegate AlarmWorkerDelegate)
        {
            // Starts from a clone of the source, then replaces its processed lists, time and value
            // lists, time stamps and tree node. The copy begins with no samples and no tree node,
            // and its processed lists point at the copy.
            SensorInformation sensorInformation = Transformation.Clone(SensorInfo);
            sensorInformation.ProcessedSampleTimeArray = new UTCProcessedList(sensorInformation, "SampleTimeArray", GetUTCOffsetTotalMinutes);
            sensorInformation.ProcessedSampleTimeArrayForReport = new UTCProcessedList(sensorInformation, "SampleTimeArray", GetReportUTCOffsetTotalMinutes);
            sensorInformation.SampleTimeArray = new List<DateTime>();
            sensorInformation.SampleValueArray = new List<float>();
            sensorInformation.TimeStampArray = new SList<AnnotatedTimeStamp>();
            sensorInformation.SensorTreeNode = null;
            // The copy gets the source's deviceInfo reference, so both instances refer to the same
            // logger object.
            sensorInformation.deviceInfo = SensorInfo.deviceInfo;
            // Runs Initialize again on the copy to reset the alarm-delay state, reread the system
            // offset and gain, and keep the cloned calibration info.
            sensorInformation.Initialize();

            // Alarm-delay workers are set up only when a delegate is given; otherwise a console
            // line notes the null delegate and the copy has no alarm-delay setup.
            if (AlarmWorkerDelegate != null)
            {
                sensorInformation.InitializeAlarmDelay(AlarmWorkerDelegate);
            }
            else 
                Console.WriteLine("-------------------> AlarmWorkerDelegate is null");

            return sensorInformation;
        }

        /// <summary>
        /// Checks each delay thread for null and IsAlive before calling Abort, so threads that were
        /// never created or have already ended are skipped.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        ~SensorInformation()
        {
            if (AlarmHighDelayWorker != null && AlarmHighDelayWorker.IsAlive)
                AlarmHighDelayWorker.Abort();
            if (AlarmLowDelayWorker != null && AlarmLowDelayWorker.IsAlive)
                AlarmLowDelayWorker.Abort();
            if (AlarmNoneDelayWorker != null && AlarmNoneDelayWorker.IsAlive)
                AlarmNoneDelayWorker.Abort();
        }

        /// <summary>
        /// True only when low is at or below high and both lie within SensorMinimum..SensorMaximum.
        /// For example, range 0..100 with low 10 and high 90 passes, while low 95 with high 90
        /// fails.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool CheckAlarmConsistency()
        {
            return (HighAlarmValue <= SensorMaximum)
                && (LowAlarmValue >= SensorMinimum)
                && (LowAlarmValue <= HighAlarmValue);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void SortOutMinMax()
        {
            // Calls the two-argument overload with fixed arguments 7 and false.
            SortOutMinMax(7, false);
        }

        #region Properties

        /// <summary>
        /// Static event, so subscribers get messages raised for any instance.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static event InfoMessageEventHandler InfoMessageEvent;

        public GenericLogger deviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; }
        }

        public bool Supports3PointCalibration
        {
            get
            {
                // True when the flag is set, or when deviceInfo is non-null, supports 3-point
                // calibration and the sensor name contains "NTC". String.Contains is
                // case-sensitive, so "ntc" does not match.
                return Use3PointCalibration || (deviceInfo != null && deviceInfo.Supports3PointCalibration && this.SensorName.Contains("NTC"));
            }
        }

        #region Calibration Settings

        /// <summary>
        /// Key-pair Hashcode used to retrieve or store User Calibration and Adjustment in Database.
        /// Each sensor is well identified using this hashcode, by relying on all variables that define
        /// a Logger (such type of thermometer, their name, unit, and sampling range...)
        /// </summary>
        public Int16 DefinedSensorHashCode
        { 
            // Only the voltage and current input types get a key, built by adding the hash codes
            // of name, logger and user-defined displayed values, unit and type. The int sum wraps
            // on overflow and the Int16 cast keeps its low 16 bits. Reading the user-defined
            // values may also fill their cache.
            get 
            {
                switch (SensorType)
                {
                    case (SensorTypeEnum.Voltage0_10V_EC8xx):
                    case (SensorTypeEnum.Current4_20mA_EC8xx):
                    case (SensorTypeEnum.Voltage0_10V_MicroLiteII):
                    case (SensorTypeEnum.Current4_20mA_MicroLiteII):
                    case (SensorTypeEnum.Voltage0_10V_EC8xx_16Bit):
                    case (SensorTypeEnum.Current4_20mA_EC8xx_16Bit):
                        return (Int16) (SensorName.GetHashCode()
                                      + DisplayedLoggerFirstValue.GetHashCode()
                                      + DisplayedLoggerSecondValue.GetHashCode()
                                      + DisplayedUserDefinedFirstValue.GetHashCode()
                                      + DisplayedUserDefinedSecondValue.GetHashCode()
                                      + SensorUnit.GetHashCode()
                                      + SensorType.GetHashCode());
                    // Every other sensor type gets 0, so all of them share one key.
                    default:
                        // Default probed sensor hashcode shouldn't be used.
                        return 0;
                }
            }
        }
        #endregion Calibration Settings

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string FormatString
        {
            // Ignores the stored field. It uses the DecimalPlaces of the first settings entry with
            // this SensorType, so 3 gives "f3", and falls back to "f2" when there is no entry or
            // the settings lookup throws.
            get
            {
                string tempformatString;

                try
                {
                    var sensorSetting = SettingsFile.BaseSettings.SensorSettingsArray.Find(s => s.SensorType == this.SensorType);

                    if (sensorSetting != null) tempformatString = "f" + sensorSetting.DecimalPlaces;
                    else tempformatString = "f2";
                }
                catch
                {
                    tempformatString = "f2";
                }
                return tempformatString;
            }
            // The setter throws the value away, so the "f2" set in the constructor has no effect
            // and the public formatString field is never touched.
            set
            {
                // Do nothing
            }
        }

        public AnnotatedTimeStamp LastTimeStamp
        {
            get
            {
                if (TimeStampArray == null || TimeStampArray.Count < 1)
                    return null;
                else
                    return TimeStampArray[TimeStampArray.Count - 1];
            }
        }

        public bool SensorExists
        {
            get { return _SensorExists; }
            set { _SensorExists = value; }
        }

        public byte SensorInput
        {
            get { return _SensorInput; }
            set { _SensorInput = value; }
        }
        public string SensorName
        {
            get { return _SensorName; }
            set { _SensorName = value; }
        }

        public AlarmStatusEnum AlarmStatus
        {
            get { return _AlarmStatus; }
            set { _AlarmStatus = value; }
        }

        public float SensorMaximum
        {
            // Enum values up to 0xF flagged as user-defined return UserDefinedMaximum, computed
            // from StartValue and StepValue. Everything else returns the stored field. The setter
            // always writes the stored field, so for user-defined sensors the value set is not the
            // one read back.
            get { return (int)SensorType <= 0xF && UserDefinedSensor ? UserDefinedMaximum : Maximum; }
            set { Maximum = value; }
        }
        public float SensorMinimum
        {
            // Mirrors SensorMaximum: user-defined sensors with enum values up to 0xF get
            // UserDefinedMinimum, the rest get the stored field.
            get { return (int)SensorType <= 0xF && UserDefinedSensor ? UserDefinedMinimum : Minimum; }
            set { Minimum = value; }
        }

        public float LowAlarmValue
        {
            get { return _LowAlarmValue; }
            set { _LowAlarmValue = value; }
        }
        public float HighAlarmValue
        {
            get { return _HighAlarmValue; }
            set { _HighAlarmValue = value; }
        }

        public float LowWarningValue
        {
            get { return _LowWarningValue; }
            set { _LowWarningValue = value; }
        }
        public float HighWarningValue
        {
            get { return _HighWarningValue; }
            set { _HighWarningValue = value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float UserDefinedMinimum
        {
            get
            {
                // A negative step swaps which count gives the lower bound. Start -40, step 0.5 and
                // counts 0 and 200 give minimum -40. Start 100, step -0.5 and the same counts give
                // 100 + 200 × -0.5 = 0.
                var temp = StartValue + (StepValue < 0 ? DefinedSecondValue : DefinedFirstValue) * StepValue;
                // Results smaller in size than a tenth of the step snap to zero. With step 0.5, a
                // float result of 0.03 is below 0.05 and becomes 0.
                if (Math.Abs(temp) < Math.Abs(StepValue) / 10) temp = 0;//Special condition to provide rounding
                return temp;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float UserDefinedMaximum
        {
            get
            {
                // The counterpart of UserDefinedMinimum. Start -40, step 0.5 and counts 0 and 200
                // give -40 + 200 × 0.5 = 60; with a negative step the first count is used instead.
                var temp = StartValue + (StepValue < 0 ? DefinedFirstValue : DefinedSecondValue) * StepValue;
                if (Math.Abs(temp) < Math.Abs(StepValue) / 10) temp = 0;//Special condition to provide rounding
                return temp;
            }
        }

        #region New Properties: migration to DataNet (2008)

        public float DisplayedLoggerFirstValue
        {
            get { return _DisplayedLoggerFirstValue; }
            set
            {
                // Single.CompareTo treats NaN as equal to NaN, so this is true only for a NaN
                // input, which is stored as 0.
                if (value.CompareTo(float.NaN) == 0) value = 0;
                // Clears UserDefinedSensor while converting the displayed value to a digital
                // count, then puts the earlier setting back, so the caller's flag is unchanged
                // afterwards.
                var temp = UserDefinedSensor; //Keep this to store Min
                UserDefinedSensor = false;
                DefinedFirstValue = GetDigitalValueFromSensorValue(value, false, true);
                UserDefinedSensor = temp; //Restore user defined option
                _DisplayedLoggerFirstValue = value;
            }
        }

        public float DisplayedLoggerSecondValue
        {
            get { return _DisplayedLoggerSecondValue; }
            set
            {
                // Same NaN-to-zero rule and temporary clearing of UserDefinedSensor as the
                // first-value setter, but the result goes to DefinedSecondValue.
                if (value.CompareTo(float.NaN) == 0) value = 0;
                var temp = UserDefinedSensor; //Keep this to store Min
                UserDefinedSensor = false;
                DefinedSecondValue = GetDigitalValueFromSensorValue(value, false, true);
                UserDefinedSensor = temp; //Restore user defined option
                _DisplayedLoggerSecondValue = value;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float DisplayedUserDefinedFirstValue
        {
            get
            {
                // Both cached bounds at exactly 0 count as unset, so a user who sets both to 0
                // sees them replaced by the computed range on the next read.
                if (_DisplayedUserDefinedMinimum == 0 && _DisplayedUserDefinedMaximum == 0)
                {
                    _DisplayedUserDefinedMinimum = UserDefinedMinimum;
                    _DisplayedUserDefinedMaximum = UserDefinedMaximum;
                }
                return _DisplayedUserDefinedMinimum;
            }
            set { _DisplayedUserDefinedMinimum = value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float DisplayedUserDefinedSecondValue
        {
            get
            {
                // Uses the same lazy fill as DisplayedUserDefinedFirstValue; whichever getter runs
                // first fills both cached bounds.
                if (_DisplayedUserDefinedMinimum == 0 && _DisplayedUserDefinedMaximum == 0)
                {
                    _DisplayedUserDefinedMinimum = UserDefinedMinimum;
                    _DisplayedUserDefinedMaximum = UserDefinedMaximum;
                }
                return _DisplayedUserDefinedMaximum;

            }
            set { _DisplayedUserDefinedMaximum = value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public byte Type 
        {
            // Turns SensorType into a small numeric group: voltage types 2, PT-100 4, current
            // types 1, external NTC types 3, and every other type, including unlisted ones, 0.
            get
            {
                switch (SensorType)
                {
                    case (SensorTypeEnum.Voltage0_10V_EC8xx):
                    case (SensorTypeEnum.Voltage0_10V_MicroLiteII):
                    case (SensorTypeEnum.Voltage0_10V_EC8xx_16Bit):
                        return 2;
                    case (SensorTypeEnum.TemperaturePT_100):
                        return 4;
                    case (SensorTypeEnum.Current4_20mA):
                    case (SensorTypeEnum.Current4_20mA_EC8xx):
                    case (SensorTypeEnum.Current4_20mA_MicroLiteII):
                    case (SensorTypeEnum.Current4_20mA_EC8xx_16Bit):
                        return 1;
                    case (SensorTypeEnum.ExternalNTC_EC8xx):
                    case (SensorTypeEnum.ExternalNTC_MicroLiteII):
                    case (SensorTypeEnum.ExternalNTC_EC8xx_16Bit):
                        return 3;
                    case (SensorTypeEnum.PicoLiteTemperature):
                    case (SensorTypeEnum.InternalNTC_MicroLiteII):
                    case (SensorTypeEnum.InternalNTC_MicroLiteI):
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Returns the stored unit as is, without the temperature-unit override that SensorUnit
        /// applies.
        /// </summary>
        public string RawSensorUnit { get { return _SensorUnit; } }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string SensorUnit
        {
            // Temperature sensors not derived from a function father always show the unit chosen
            // by the global Celsius setting, whatever unit is stored. The setter still stores the
            // value given.
            get
            {
                //Due to #23347 problem report, we are making a final check at the last minute to prevent a custom named temperature sensor not to have a proper unit (see EGM firmware for more details about the initial bug).
                if (IsTemperatureSensor() && FunctionFatherSensorInfo == null)
                    return SettingsFile.BaseSettings.CelsiusMode ? Celsius : Fahrenheit;
                else
                    return _SensorUnit;
            }
            set { _SensorUnit = value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float Range { get { return Math.Abs(SensorMaximum) + Math.Abs(SensorMinimum); } }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float SystemGain { get; set; }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float SystemOffset { get; set; }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool ContainsSamples
        { get { return SampleTimeArray.Count > 0; } }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime LastSampleTime
        { get { return SampleTimeArray[SampleTimeArray.Count - 1]; } }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float LastSampleValue
        { get { return SampleValueArray.Count > 0 ? SampleValueArray[SampleValueArray.Count - 1] : 0; } }

        #endregion New Properties: migration to DataNet (2008)

        #region New properties: migration to DataNet (2013)

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime DummySampleTime { get; set; }

        /// <summary>
        /// Set to float.MinValue by Initialize, which CalibrationValueExists treats as "no
        /// calibration value".
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float DummySampleValue { get; set; }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool CalibrationValueExists
        {
            get { return DummySampleValue != float.MinValue; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime LastTimeValue
        {
            // Same result as LastSampleTime, and it throws in the same way when the list is empty.
            get { return SampleTimeArray[SampleTimeArray.Count - 1]; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string Name
        {
            get { return SensorName; }
            set { SensorName = value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string Text
        {
            get { return SensorName; }
            set { SensorName = value; }
        }

        public bool ActiveHighAlarm
        {
            get { return _ActiveHighAlarm; }
            set { _ActiveHighAlarm = value; }
        }
        public bool ActiveLowAlarm
        {
            get { return _ActiveLowAlarm; }
            set { _ActiveLowAlarm = value; }
        }

        public bool ActiveHighWarning
        {
            get { return _ActiveHighWarning; }
            set { _ActiveHighWarning = value; }
        }
        public bool ActiveLowWarning
        {
            get { return _ActiveLowWarning; }
            set { _ActiveLowWarning = value; }
        }

        public bool ActiveSensor
        {
            get { return _ActiveSensor; }
            set { _ActiveSensor = value; }
        }

        public bool AlarmEnabled
        {
            get { return _AlarmEnabled; }
            set { _AlarmEnabled = value; }
        }

        public bool UserDefinedSensor
        {
            get { return _UserDefinedSensor; }
            set { _UserDefinedSensor = value; }
        }
        #endregion
        #endregion
    }
}
