/*
 * Serves as the base for data loggers and keeps each sensor's sample times, values and time stamps
 * in SensorInfoList. Its first six slots are the live sensors, and later entries hold sensors that
 * ArchiveOnlineData moved aside. New data from downloads or mobile files is written by
 * SaveDataFile as one encrypted .dat file per calendar day. Save<T> does this by loading the
 * existing day file into the Serialized* lists, merging that day's data into them with
 * BeginSerialization and SetSensorData, and serializing through GetObjectData. Reading runs the
 * other way: Load<T> deserializes one day file, and LoadDataFromTo<T> joins consecutive days with
 * TrimDataArrays and AppendLogger. The SerializableDataFile flag, set by Save<T> and cleared after
 * use, decides whether GetObjectData writes the day-file lists or the first six live lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using System.Drawing.Imaging;
using System.ComponentModel;
using DataNetBase.Settings;
using DataNetBase.Forms;
using DataNetBase.Sensors;
using DataNetBase.Defintions;

namespace DataNetBase.Devices
{
    /// <summary>
    /// GenericLogger is a parent class to the different supported data loggers<br />
    /// as well as using devices.<br />
    /// It may have data sensors or some other custom entries.
    /// </summary>
    [Serializable()]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class GenericLogger : GenericDevice, ISerializable, IDeserializationCallback
    {
        #region Data Sensors array
        /// <summary>
        /// List of the device sensors, each holding its own sample data.
        /// </summary>
        public SList<SensorInformation> SensorInfoList = new SList<SensorInformation>();
        /// <summary>
        /// Serialized list of sn arrays.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SerializableList<SensorInformation> SerializedSensorInfoList = new SerializableList<SensorInformation>();
        #endregion Data Sensors array

        #region Load Old LoggerInfo Copy Delegate
        /// <summary>
        /// Shared by every logger type. It is set through SubscribeToLoadOldDataFile and read only
        /// in Load&lt;T&gt;, after normal deserialization of a file has thrown, to try reading the
        /// file in the older format. While it is null, that fallback is skipped and Load&lt;T&gt;
        /// returns whatever it had assigned before the failure, normally null.
        /// </summary>
        private static LoadDataDelegate LoadData;
        #endregion Load Old LoggerInfo Copy Delegate

        #region Variables
        /// <summary>
        /// Holds the sample interval in seconds. GetRateAsTimeSpan and GetRateAsDateTime split it
        /// into hours, minutes and seconds, so the ushort range caps it at 65535 seconds, which is
        /// 18:12:15.
        /// </summary>
        protected ushort _TimeBetweenSamples;
        /// <summary>
        /// AlarmDelay and PreAlarmDelay also hold seconds; GetAlarmDelayAsDateTime and
        /// GetPreAlarmDelayAsDateTime break them down in the same way as the sample interval.
        /// </summary>
        protected ushort _AlarmDelay;
        protected ushort _PreAlarmDelay;
        protected ushort _AlarmDuration;
        protected bool _IndicateAlarmOnPreAlarm;
        protected bool _DeviceHasUnsentDataInMemory;
        /// <summary>
        /// GetObjectData does not write _AlarmStatus or _StatusRun. After a load, OnDeserialization
        /// forces AlarmStatus to false, and the deserialization constructor leaves StatusRun at the
        /// field default of false.
        /// </summary>
        protected bool _AlarmStatus;
        protected bool _StatusRun;
        protected bool _CyclicMode;
        protected bool _AntiTamperMode;
        protected bool _TCCompensationOn;
        protected bool _ShowTemperatureInCelsius;
        /// <summary>
        /// LastOnlineArrivalTime is one of the scalar settings that GetObjectData writes and the
        /// deserialization constructor reads back under the same key name.
        /// </summary>
        protected DateTime _LastOnlineArrivalTime;

        /// <summary>
        /// Number of samples averaged into a single reading.
        /// </summary>
        protected byte _NumberOfSamplesToAverage = 0;

        /// <summary>
        /// UTC reset flag
        /// </summary>
        protected bool _UTCReset = false;

        /// <summary>
        /// Held for the whole of Save&lt;T&gt;. That method rebuilds the shared Serialized* lists
        /// and toggles SerializableDataFile, so two saves on the same instance must not overlap, or
        /// one day's lists could be serialized with another day's data.
        /// </summary>
        private object SaveLock = new object();
        /// <summary>
        /// Taken only by GetObjectData. It is a separate object from SaveLock, so holding one does
        /// not block code waiting on the other.
        /// </summary>
        private object GenericLoggerLock = new object();

        public bool RunFromContextMenu = false;

        /// <summary>
        /// Holds one settings entry per sensor slot; the default constructor creates six.
        /// GetObjectData writes it as a whole, and OnDeserialization passes each entry's SMS and
        /// e-mail contact lists through GetRealContactList after a load.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SList<SensorSettingsInformation> SensorSettingsList = new SList<SensorSettingsInformation>();

        /// <summary>
        /// Holds the live setup history per sensor slot. GetObjectData writes only the first six
        /// entries when it is not writing a day file, and AppendLogger and both BeginSerialization
        /// overloads pad the list up to six before they merge into it.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SList<SensorSetupInformationListWrapper> SensorsSetupInfoList = new SList<SensorSetupInformationListWrapper>();

        /// <summary>
        /// Staging copy of the per-slot setup history for one day file. LoadSerialized fills it
        /// from the file already on disk, BeginSerialization(DateTime) merges the day's setups into
        /// it, and GetObjectData writes it in day-file mode. OnDeserialization copies it into
        /// SensorsSetupInfoList when the live list came back empty.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SList<SensorSetupInformationListWrapper> SerializedSensorsSetupInfoList = new SList<SensorSetupInformationListWrapper>();

        /// <summary>
        /// The default constructor creates four entries. GetObjectData writes the list and the
        /// deserialization constructor reads it back under the same name.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CalibrationParameterList CalibrationParametersArray = new CalibrationParameterList();

        /// <summary>
        /// Bound once, when the object is constructed, to the device manager's
        /// InvokeDeviceDataArrived. Replacing SettingsFile.DeviceManager later does not rebind
        /// existing loggers, and the field is readonly, so it cannot be reassigned.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public readonly DeviceDataArrivedEventHandler InvokeDataArrivedEvent = new DeviceDataArrivedEventHandler(SettingsFile.DeviceManager.InvokeDeviceDataArrived);
        #endregion Variables

        #region Properties
        public abstract bool SupportsMultipleSetupInfos { get; }

        /// <summary>
        /// Description: TreeNode container.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public TreeNode DeviceTreeNode;

        /// <summary>
        /// Date when download started (if it has)
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime DownloadStartTime = DateTime.MinValue;

        /// <summary>
        /// Calculates the starting date of the data, as the smallest first sample, of all sensors.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime DataStartDateTime
        {
            // Takes the earliest first sample across all sensors, including archived entries past
            // slot six. For example, first samples at 10:00 and 09:30 give 09:30. When no sensor
            // has samples, MaxValue is never replaced and the getter returns the current time
            // instead.
            get
            {
                DateTime StartDate = DateTime.MaxValue;

                foreach (SensorInformation SensorInfo
                    in SensorInfoList)
                    if (
                        SensorInfo.SampleTimeArray.Count > 0 &&
                        SensorInfo.SampleTimeArray[0] < StartDate
                        )
                        StartDate = SensorInfo.SampleTimeArray[0];

                if (StartDate == DateTime.MaxValue)
                    StartDate = DateTime.Now;

                return StartDate;
            }
        }

        /// <summary>
        /// Has sample data, or if it is a device that does not return samples, has any SensorInformation present.
        /// The reason is that for some devices which do not send data samples, but do send events instead,
        /// SensorInformation contains the device serial number and sensor information that is required for displaying.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        protected bool hasData
        {
            get
            {
                // Counts only sensors that have at least one sample time. A sensor entry with no
                // samples adds nothing, so a logger whose entries are all empty reports false.
                return SensorInfoList.Where(sensor => sensor.SampleTimeArray.Count > 0).Count() > 0;
            }
        }

        /// <summary>
        /// Описание: TreeViewImageIndex property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract int TreeViewImageIndex { get; }

        /// <summary>
        /// HasDefaultCalibration - always true for loggers, always false for using devices.
        /// </summary>
        public virtual bool HasDefaultCalibration { get { return true; } }

        /// <summary>
        /// Returns whether a report can be generated for the device.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool CanGenerateReport();

        /// <summary>
        /// Description: DataEndDateTime property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime DataEndDateTime
        {
            // Mirrors DataStartDateTime but uses each sensor's LastSampleTime. That value is read
            // only when the sensor has samples, and the getter returns DateTime.Now when none do.
            get
            {
                DateTime EndDate = DateTime.MinValue;

                foreach (SensorInformation SensorInfo
                    in SensorInfoList)
                    if (SensorInfo.SampleTimeArray.Count > 0 &&
                        SensorInfo.LastSampleTime > EndDate)
                        EndDate = SensorInfo.LastSampleTime;

                if (EndDate == DateTime.MinValue)
                    EndDate = DateTime.Now;

                return EndDate;
            }
        }

        /// <summary>
        /// Description: CalculateRecordingTime method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract TimeSpan CalculateRecordingTime();

        /// <summary>
        /// Description: Rate property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public ushort TimeBetweenSamples { get { return _TimeBetweenSamples; } set { _TimeBetweenSamples = value; } }
        /// <summary>
        /// Description: AlarmDelay property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public ushort AlarmDelay { get { return _AlarmDelay; } set { _AlarmDelay = value; } }
        /// <summary>
        /// Description: PreAlarmDelay property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public ushort PreAlarmDelay { get { return _PreAlarmDelay; } set { _PreAlarmDelay = value; } }
        /// <summary>
        /// Description: AlarmDuration property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public ushort AlarmDuration { get { return _AlarmDuration; } set { _AlarmDuration = value; } }
        /// <summary>
        /// Description: IndicateAlarmOnPreAlarm property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public bool IndicateAlarmOnPreAlarm { get { return _IndicateAlarmOnPreAlarm; } set { _IndicateAlarmOnPreAlarm = value; } }

        /// <summary>
        /// Description: IsDownloading method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool IsDownloading();

        /// <summary>
        /// Description: SaveCalibrationInformationAsFactoryDefault method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool SaveCalibrationInformationAsFactoryDefault();

        /// <summary>
        /// Description: RestoreFactoryDefaultCalibrationData method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public abstract APIResult RestoreFactoryDefaultCalibrationData();

        /// <summary>
        /// The value returned here caps the loops in GetNumberOfActiveSensors and
        /// GetNumberOfActiveExternalSensors, together with the actual list length.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract byte GetMaximumNumberOfSensors();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool LegalSetup();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool LoadCalibration(CalibrationParameterList CalibrationParametersArray);

        public abstract APIResult DownloadAll();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract APIResult Download();

        public abstract APIResult ResetCalibration();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract GenericLogger LoadDataFromTo(DateTime StartDateTime, DateTime EndDateTime);

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool ShowFirmwareVersionInReport();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool ShowBatteryLevelInReport();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool ShowLeftNetworkInReport();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool BatteryAlarmCapable();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool ConnectivityAlarmCapable();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void PopulateSensorInfo();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool ShowOnSensorView();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool ShowOnReports();

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void OpenCalibrationDialog();

        /// <summary>
        /// SaveDataFile calls this once per calendar day in the range it covers, passing DataFile
        /// as true and an empty error string.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool Save(DateTime FileDate, String ErrorString, bool DataFile);

        /// <summary>
        /// Description: DeviceHasUnsentDataInMemory property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool DeviceHasUnsentDataInMemory { get { return _DeviceHasUnsentDataInMemory; } set { _DeviceHasUnsentDataInMemory = value; } }

        /// <summary>
        /// Description: AlarmStatus property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public virtual bool AlarmStatus { get { return _AlarmStatus; } set { _AlarmStatus = value; } }

        /// <summary>
        /// Description: StatusRun property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public bool StatusRun { get { return _StatusRun; } set { _StatusRun = value; } }

        /// <summary>
        /// Description: CyclicMode property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public bool CyclicMode { get { return _CyclicMode; } set { _CyclicMode = value; } }

        /// <summary>
        /// Description: AntiTamperMode property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool AntiTamperMode { get { return _AntiTamperMode; } set { _AntiTamperMode = value; } }

        /// <summary>
        /// Description: TCCompensationOn property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public bool TCCompensationOn { get { return _TCCompensationOn; } set { _TCCompensationOn = value; } }
        /// <summary>
        /// Description: ShowTemperatureInCelsius property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShowTemperatureInCelsius { get { return _ShowTemperatureInCelsius; } set { _ShowTemperatureInCelsius = value; } }

        /// <summary>
        /// Description: LastOnlineArrivalTime property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime LastOnlineArrivalTime { get { return _LastOnlineArrivalTime; } set { _LastOnlineArrivalTime = value; } }

        /// <summary>
        /// Description: NumberOfSamplesToAverage property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        public byte NumberOfSamplesToAverage { get { return _NumberOfSamplesToAverage; } set { _NumberOfSamplesToAverage = value; } }

        /// <summary>
        /// Description: ActiveSensorCount property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual byte ActiveSensorCount
        {
            get
            {
                // Counts every entry in SensorInfoList, including archived ones past slot six.
                // GetNumberOfActiveSensors, by contrast, stops at GetMaximumNumberOfSensors.
                byte ActiveCount = 0;

                foreach (SensorInformation SensorInfo in SensorInfoList)
                    if (SensorInfo.ActiveSensor)
                        ActiveCount++;

                return ActiveCount;
            }
        }

        /// <summary>
        /// Description: HasTemperatureSensor property.<br />
        /// Determines whether the device has a temperature sensor or not.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool HasTemperatureSensor
        {
            get
            {
                // A sensor counts only when it both exists and reports itself as a temperature
                // sensor. The loop returns at the first such entry.
                foreach (SensorInformation sensor in SensorInfoList)
                {
                    if (sensor.SensorExists && sensor.IsTemperatureSensor())
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Description: UTC property.<br />
        /// Support long term time set overlap - prevent moving to previous UTCs.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool UTCReset
        {
            get { return _UTCReset; }
            // Acts as a one-way latch: assigning false is ignored, so once the times have been
            // shifted to UTC 0 they are never flagged for shifting again. Only the deserialization
            // constructor writes _UTCReset directly and can restore false.
            set { if (value) _UTCReset = value; }
        }

        /// <summary>
        /// GetObjectData in this class does not write UTC0, so its value is not carried through a
        /// save and load here.
        /// </summary>
        public bool UTC0 { get; set; }

        /// <summary>
        /// Specifies whether the device supports 3-point calibration or not.
        /// </summary>
        public virtual bool Supports3PointCalibration { get { return false; } }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// GenericLogger Constructor
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public GenericLogger()
            : base()
        {
            // Sets the defaults that a newly created logger starts with before any device data
            // arrives: no sample interval, not running, TC compensation on and Celsius display.
            TimeBetweenSamples = 0;
            StatusRun = false;
            TCCompensationOn = true;
            ShowTemperatureInCelsius = true;
            DeviceTreeNode = null;

            // Creates four calibration parameter slots, which LoadCalibration and the calibration
            // dialogs of derived types are given through CalibrationParametersArray.
            for (short i = 0; i < 4; i++)
            {
                this.CalibrationParametersArray.Add(new CalibrationParameters());
            }

            // Creates the six sensor slots, numbered 0 to 5, each with matching settings and setup
            // entries. Several methods rely on at least six entries existing, for example
            // GetRange(0, 6) in GetObjectData and the fixed loops to 6 in AppendLogger and
            // BeginSerialization.
            for (byte i = 0; i < 6; i++)
            {
                SensorInfoList.Add(new SensorInformation(i));
                this.SensorSettingsList.Add(new SensorSettingsInformation());
                SensorsSetupInfoList.Add(new SensorSetupInformationListWrapper());
            }
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Установка делегата для загрузки старого файла информации устройства
        /// </summary>
        /// <param name="DelegateFunction"></param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static void SubscribeToLoadOldDataFile(Delegate DelegateFunction)
        {
            // Locks on the SettingsFile type object, so this assignment to the static LoadData
            // field is serialized with any other code that locks on that same type.
            lock (typeof(SettingsFile))
            {
                try
                {
                    // The argument must really be a LoadDataDelegate. Any other delegate type
                    // fails the cast, and the catch rethrows the failure as a plain Exception
                    // carrying the original message.
                    LoadData = new LoadDataDelegate(((LoadDataDelegate)DelegateFunction).Invoke);
                }
                catch (Exception E)
                {
                    throw new Exception("Error in Subscription: " + E.Message);
                }
            }
        }

        #region GetDigitalOffsetValue
        /// <summary>
        /// Возвращает смещение цифрового датчика типа <paramref name="SensorType"/> на входе <paramref name="InputIndex"/>
        /// с учетом коэффициента смещения <paramref name="Offset"/>
        /// </summary>
        /// <param name="SensorType">Тип датчика</param>
        /// <param name="InputIndex">Индекс входа</param>
        /// <param name="Offset">Коэффициент смещения</param>
        /// <returns>Коэффициент смещения цифрового датчика</returns>
        protected virtual Int16 GetDigitalOffsetValue(SensorTypeEnum SensorType, Byte InputIndex, float Offset)
        {
            // Maps the sensor type to a slot in SensorInfoList. Internal temperature types go to
            // slot 0, internal humidity to 1, and the external NTC types to 2. Any other type
            // takes the caller's input index plus 2, so input 1 of such a type lands in slot 3.
            if (SensorType == SensorTypeEnum.InternalDigitalTemperature ||
                SensorType == SensorTypeEnum.MiniDataNet1SensorOnly ||
                SensorType == SensorTypeEnum.InternalNTC_EC8xx ||
                SensorType == SensorTypeEnum.InternalNTC_EC800_16Bit ||
                SensorType == SensorTypeEnum.InternalNTC_MicroLiteII)
                InputIndex = 0;
            else if(SensorType == SensorTypeEnum.InternalHumidity)
                InputIndex = 1;
            else if (SensorType == SensorTypeEnum.ExternalNTC10K ||
                    SensorType == SensorTypeEnum.ExternalNTC_EC8xx ||
                    SensorType == SensorTypeEnum.ExternalNTC_MicroLiteII ||
                    SensorType == SensorTypeEnum.ExternalNTC_EC8xx_16Bit)
                InputIndex = 2;
            else
                InputIndex += 2;

            // The corresponding SensorInfo in SensorInfoList must be ActiveSensor,
            // the same SensorType and has calibration information
            if (SensorInfoList != null &&
                SensorInfoList.Count > InputIndex &&
                SensorInfoList[InputIndex].ActiveSensor &&
                SensorInfoList[InputIndex].SensorType == SensorType &&
                ((!SensorInfoList[InputIndex].USBRunnable || (SensorInfoList[InputIndex].SampleValueArray != null && SensorInfoList[InputIndex].SampleValueArray.Count > 0)) ||
                    SensorInfoList[InputIndex].CalibrationValueExists))
            {
                // Uses the offset only when the slot exists, is active and holds the same sensor
                // type. The sensor must also either not be USB-runnable, already have samples, or
                // carry a calibration value. Otherwise the method falls through to 0.
                return SensorInfoList[InputIndex].GetDigitalOffsetValue(Offset);
            }
            return 0;
        }
        #endregion GetDigitalOffsetValue

        #region Keep24hData
        /// <summary>
        /// Оставляет в памяти только данные датчиков за последние 24 часа.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void Keep24hOnlineData()
        {
            // Only the six live slots are trimmed; archived entries appended after slot six keep
            // all their data.
            int MaximumNumberOfSensors = Math.Min((int)6, SensorInfoList.Count);
            // The cutoff is one day and one second before now; at 12:00:00 it is 11:59:59 on the
            // previous day.
            DateTime MinimumSampleDateTime = DateTime.Now - new TimeSpan(1, 0, 0, 1);

            // Для всех датчиков обновляются данные в памяти,
            // так что остаются только данные за последние 24 часа.
            for (int i = 0; i < MaximumNumberOfSensors; i++)
            {
                SensorInformation SensorInfo = SensorInfoList[i];

                // Пропустить, если SensorInformation не содержит необходимую информацию об образцах
                if (!(SensorInfo.SampleTimeArray != null &&
                    SensorInfo.SampleValueArray != null &&
                    SensorInfo.SampleTimeArray.Count >= 1))
                    continue;
                // When the oldest sample is newer than the cutoff, nothing is old enough to drop,
                // so the sensor is left as it is.
                if (SensorInfo.SampleTimeArray[0] > MinimumSampleDateTime)
                    continue;

                int IndexToStart =
                    SensorInfo.SampleTimeArray.FindIndex(
                    delegate(DateTime CurrentSampleDateTime)
                    {
                        return CurrentSampleDateTime >= MinimumSampleDateTime;
                    }
                    );

                // (IndexToStart == -1), если MinimumSampleDateTime больше, чем доступные данные
                if (IndexToStart < 0)
                    continue;

                // Sample values are removed with exactly the same range as sample times, so the
                // two lists stay aligned index for index.
                SensorInfo.SampleTimeArray.RemoveRange(0, IndexToStart + 1);
                SensorInfo.SampleValueArray.RemoveRange(0, IndexToStart + 1);
                IndexToStart =
                    SensorInfo.TimeStampArray.FindIndex(
                    delegate(AnnotatedTimeStamp CurrentAnnotatedTimeStamp)
                    {
                        return CurrentAnnotatedTimeStamp.Time >= MinimumSampleDateTime;
                    }
                    );

                // Time stamps are left untouched when none reaches the cutoff, or when the very
                // first one is already inside the window; otherwise the leading range up to the
                // found index is removed.
                if (IndexToStart < 0 || (IndexToStart == 0 && SensorInfo.TimeStampArray[0].Time >= MinimumSampleDateTime))
                    continue;

                SensorInfo.TimeStampArray.RemoveRange(0, IndexToStart + 1);
            }
        }

        /// <summary>
        /// Описание: Метод ContainsSampledData.<br />
        /// Перенято из GenericDevice.<br />
        /// Примечание: Верните true, если журнал данных содержит один или несколько образцов сбора данных. <br />
        /// В противном случае верните false. <br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool ContainsSampledData()
        {
            // Returns at the first sensor with a sample time, whether it is a live or an archived
            // entry.
            foreach (SensorInformation m_SensorInformation in SensorInfoList)
            {
                if (m_SensorInformation.SampleTimeArray.Count > 0)
                    return true;
            }

            return false;
        }
        #endregion Keep24hData

        #region GetSerialNumberFullString
        /// <summary>
        /// Описание: Метод GetSerialNumberFullString.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string GetSerialNumberFullString()
        {
            // The trailing CRLF lets callers such as the sensor view tool tip append further text
            // on a new line.
            return SettingsFile.BaseSettings.GetString("MSG543") + " " + SerialNumber.ToString() + "\r\n";
        }
        #endregion GetSerialNumberFullString

        #region SaveMobileToDataFile
        /// <summary>
        /// Добавляет загруженные мобильные данные к данным датчиков устройства.<br />
        /// Описание: Метод SaveMobileToDataFile.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <param name="mobileData">Загруженные данные</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override void SaveMobileToDataFile(MobileDataFile mobileData)
        {
            // The outer loop walks the mobile samples and the inner loop walks the sensors, and
            // both read index i from the mobile arrays. Those arrays therefore have to be parallel
            // to sampleTimeArray.
            for (int i = 0; i < mobileData.sampleTimeArray.Count; i++)
            {
                for (int j = 0; j < SensorInfoList.Count; j++)
                {
                    LoggerTime MobileLoggerTime = (LoggerTime)mobileData.sampleTimeArray[i];
                    // Builds the sample time from the LoggerTime fields. A field outside
                    // DateTime's ranges makes this constructor throw, and nothing in this method
                    // catches it.
                    DateTime MobileSampleTime = new DateTime(MobileLoggerTime.year, MobileLoggerTime.month, MobileLoggerTime.day, MobileLoggerTime.hour, MobileLoggerTime.minute, MobileLoggerTime.second);

                    // Setup Serialization for lists of the specific FileDate:
                    BeginSerialization(MobileSampleTime);

                    // Every temperature sensor receives the mobile temperature value whenever the
                    // mobile file marks temperature as active; the double is narrowed to float for
                    // storage.
                    if (SensorInfoList[j].IsTemperatureSensor() && mobileData.TemperatureActive)
                    {
                        double dTemp = (double)mobileData.temperatureSamples[i];
                        SensorInfoList[j].Add(MobileSampleTime, (float)dTemp);
                    }
                    // Humidity values go to both internal humidity sensor types, and only when the
                    // mobile file marks humidity as active.
                    if ((SensorInfoList[j].SensorType == SensorTypeEnum.InternalHumidity ||
                        SensorInfoList[j].SensorType == SensorTypeEnum.InternalMicroXHumidity) &&
                        mobileData.HumidityActive)
                        {
                            if ((SensorInfoList[j].SensorType == SensorTypeEnum.InternalHumidity ||
                                SensorInfoList[j].SensorType == SensorTypeEnum.InternalMicroXHumidity) &&
                                mobileData.HumidityActive)
                                {
                                    double dHum = (double)mobileData.humiditySamples[i];
                                    SensorInfoList[j].Add(MobileSampleTime, (float)dHum);
                                }
                        }
                    // External values are stored only on an ExternalNTC_EC8xx_16Bit sensor; other
                    // external types get nothing from the mobile file.
                    if (SensorInfoList[j].SensorType == SensorTypeEnum.ExternalNTC_EC8xx_16Bit&& mobileData.ExternalActive)
                    {
                        double dExt = (double)mobileData.externalSamples[i];
                        SensorInfoList[j].Add(MobileSampleTime, (float)dExt);
                    }
                }
            }

            // Marks the data as dirty so that the next SaveDataFile call writes it; SaveDataFile
            // returns at once while this flag is false.
            NewDataWasAddedSinceLastSave = true;
        }
        #endregion SaveMobileToDataFile

        #region SaveDataFile
        /// <summary>
        /// Сохраняет новые данные устройства в файлы данных, по одному файлу на каждый день.
        /// </summary>
        public override void SaveDataFile()
        {
            try
            {
                // Returns straight away when nothing has been added since the last save, so
                // repeated calls do no file work.
                if (!NewDataWasAddedSinceLastSave)
                    return;

                DateTime StartFileDate = DateTime.MaxValue;
                DateTime EndFileDate = DateTime.MinValue;

                int cI = 0;
                // Finds the earliest first sample and the latest last sample across every entry,
                // archived ones included. These two times bound the days that get a file.
                for (int i = 0; i < SensorInfoList.Count; i++)
                {
                    if (SensorInfoList[i].SampleTimeArray != null &&
                        SensorInfoList[i].SampleTimeArray.Count > 0)
                        if (StartFileDate > SensorInfoList[i].SampleTimeArray[0])
                            StartFileDate = SensorInfoList[i].SampleTimeArray[0];

                    cI = SensorInfoList[i].SampleTimeArray.Count;
                    if (cI > 0 && EndFileDate < SensorInfoList[i].SampleTimeArray[cI - 1])
                        EndFileDate = SensorInfoList[i].SampleTimeArray[cI - 1];
                }
                // With no samples at all, the range falls back to one DayTimeSpan before today's
                // midnight through today's midnight, so the previous day and today are written.
                if (StartFileDate == DateTime.MaxValue)
                    StartFileDate = DateTime.Now.Date - DayTimeSpan;

                if (EndFileDate == DateTime.MinValue)
                    EndFileDate = DateTime.Now.Date;
                string ErrorStr = "";
                // Steps one day at a time and also stops once the day is after now, so future
                // sample times do not create files. For example, 10:15 on day D through 08:00 on
                // day D+2 saves D, D+1 and D+2, because each step compares the day's midnight with
                // the end time.
                while (StartFileDate.Date <= EndFileDate && StartFileDate.Date <= DateTime.Now)
                {
                    Save(StartFileDate, ErrorStr, true);
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages && ErrorStr != "")
                        WriteToLog("ERROR GenericLogger SaveDataFile1 - " + ErrorStr);
                    StartFileDate = StartFileDate + DayTimeSpan;
                }
                // The flag is cleared only after every day has been saved. An exception jumps to
                // the catch and leaves it set, so the next call tries again.
                NewDataWasAddedSinceLastSave = false;
                // Pumps pending UI messages after what may have been many file writes on the UI
                // thread.
                Application.DoEvents();
            }
            catch (Exception E)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    WriteToLog("ERROR GenericLogger SaveDataFile2 - " + E.Message + "\n");
            }
        }
        #endregion SaveDataFile

        #region CreateDeviceInfoExcelReportStrings
        /// <summary>
        /// Создает строки заголовка и данных с информацией об устройстве для отчета Excel.
        /// </summary>
        /// <param name="StartDateTime"></param>
        /// <param name="ListSeparator"></param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual List<string> CreateDeviceInfoExcelReportStrings(DateTime StartDateTime, String ListSeparator)
        {
            // Finds the latest sample time across all sensors, which is shown as the last-sample
            // column for data loggers.
            DateTime dtEndDateTime = DateTime.MinValue;

            foreach (SensorInformation SensorInfo
                in SensorInfoList)
            {
                if (SensorInfo.SampleTimeArray != null &&
                    SensorInfo.SampleTimeArray.Count > 0)
                    if (dtEndDateTime < SensorInfo.SampleTimeArray[SensorInfo.SampleTimeArray.Count - 1])
                        dtEndDateTime = SensorInfo.SampleTimeArray[SensorInfo.SampleTimeArray.Count - 1];
            }

            // A last sample earlier than the report start is treated as no data, and the value row
            // then shows the MSG1239 text in place of a date.
            if (dtEndDateTime < StartDateTime)
                dtEndDateTime = DateTime.MinValue;

            List<string> ListStr = new List<string>();

            // The header row is assembled from localized labels, with the firmware, battery,
            // left-network and last-sample columns included only when their checks pass.
            string SingleStr = "";
            SingleStr += SettingsFile.BaseSettings.GetString("MSG1897") + ListSeparator;
            SingleStr += SettingsFile.BaseSettings.GetString("MSG716") + ListSeparator;
            if (ShowFirmwareVersionInReport())
                SingleStr += SettingsFile.BaseSettings.GetString("MSG474") + ListSeparator;
            if (ShowBatteryLevelInReport())
                SingleStr += SettingsFile.BaseSettings.GetString("MSG1010") + ListSeparator;
            SingleStr += SettingsFile.BaseSettings.GetString("MSG1011") + ListSeparator;
            if (ShowLeftNetworkInReport())
                SingleStr += SettingsFile.BaseSettings.GetString("MSG1898") + ListSeparator;
            if (IsDataLogger)
                SingleStr += SettingsFile.BaseSettings.GetString("MSG1012") + ListSeparator;

            ListStr.Add(SingleStr);

            // The value row must carry the same optional columns, in the same order, as the header
            // built above. The left-network column is present but left empty here.
            SingleStr = "";
            SingleStr += Comment + ListSeparator;
            SingleStr += SerialNumber.ToString() + ListSeparator;
            if (ShowFirmwareVersionInReport())
                SingleStr += FirmwareVersion.ToString("f2") + ListSeparator;
            if (ShowBatteryLevelInReport())
                SingleStr += GetBatteryStringForReport() + ListSeparator;
            SingleStr += GetDeviceTypeName() + ListSeparator;
            if (ShowLeftNetworkInReport())
                SingleStr += ListSeparator;
            if (IsDataLogger)
            {
                if (dtEndDateTime == DateTime.MinValue)
                    SingleStr += SettingsFile.BaseSettings.GetString("MSG1239") + ListSeparator;
                else
                    SingleStr += dtEndDateTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + ListSeparator;
            }
            ListStr.Add(SingleStr);

            return ListStr;
        }
        #endregion CreateDeviceInfoExcelReportStrings

        #region CreateDeviceInfoPDFReportStrings
        /// <summary>
        /// Создает строки с информацией об устройстве для отчета PDF.
        /// </summary>
        /// <param name="StartDateTime"></param>
        /// <param name="ListSeparator"></param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual List<string> CreateDeviceInfoPDFReportStrings(DateTime StartDateTime, String ListSeparator)
        {
            // Uses the same end-date rule as the Excel version but returns one labelled line per
            // item instead of separated columns.
            DateTime dtEndDateTime = DateTime.MinValue;

            foreach (SensorInformation SensorInfo
                in SensorInfoList)
            {
                if (SensorInfo.SampleTimeArray != null &&
                    SensorInfo.SampleTimeArray.Count > 0)
                    if (dtEndDateTime < SensorInfo.SampleTimeArray[SensorInfo.SampleTimeArray.Count - 1])
                        dtEndDateTime = SensorInfo.SampleTimeArray[SensorInfo.SampleTimeArray.Count - 1];
            }

            if (dtEndDateTime < StartDateTime)
                dtEndDateTime = DateTime.MinValue;

            List<string> ListStr = new List<string>();

            // Every line except the last-sample line ends with "\n"; the last-sample line is added
            // only for data loggers.
            ListStr.Add(SettingsFile.BaseSettings.GetString("MSG1899") + Comment + "\n");
            ListStr.Add(SettingsFile.BaseSettings.GetString("MSG529") + SerialNumber.ToString() + "\n");
            if (ShowFirmwareVersionInReport())
                ListStr.Add(SettingsFile.BaseSettings.GetString("MSG106") + FirmwareVersion.ToString("f2") + "\n");
            if (ShowBatteryLevelInReport())
                ListStr.Add(SettingsFile.BaseSettings.GetString("MSG1014") + " " + GetBatteryStringForReport() + "\n");
            ListStr.Add(GetDeviceTypeName() + "\n");
            if (ShowLeftNetworkInReport())
                ListStr.Add(SettingsFile.BaseSettings.GetString("MSG1898") + "\n");
            if (IsDataLogger)
            {
                if (dtEndDateTime == DateTime.MinValue)
                    ListStr.Add(SettingsFile.BaseSettings.GetString("MSG1012") + ": " + SettingsFile.BaseSettings.GetString("MSG1239"));
                else
                    ListStr.Add(SettingsFile.BaseSettings.GetString("MSG1012") + ": " + dtEndDateTime.ToString(SettingsFile.BaseSettings.DateTimeFormat));
            }

            return ListStr;
        }
        #endregion CreateDeviceInfoPDFReportStrings

        #region MoveTimeZoneTo
        protected void MoveTimeZoneTo(int UTC)
        {
            // Shifts every time by the whole-hour gap between the target zone and the current one.
            // For example, this.UTC of 2 and a target of 5 move each sample three hours later. A
            // gap of 0 leaves the lists untouched.
            int UTCDiff = UTC - this.UTC;
            if (UTCDiff != 0)
            {
                foreach (SensorInformation LoggerInfoSensorInfo in SensorInfoList)
                {
                    // The sample time list is replaced with a new list, so code still holding the
                    // old list keeps the unshifted times.
                    LoggerInfoSensorInfo.SampleTimeArray = LoggerInfoSensorInfo.SampleTimeArray.Select(dt => dt.AddHours(UTCDiff)).ToList();
                    // The time stamps are shifted into an array, then the existing list is cleared
                    // and refilled, which keeps the same list instance.
                    AnnotatedTimeStamp[] TempTSA = LoggerInfoSensorInfo.TimeStampArray.Select(AnnotedTS => AnnotedTS.AddHours(UTCDiff)).ToArray();
                    LoggerInfoSensorInfo.TimeStampArray.Clear();
                    LoggerInfoSensorInfo.TimeStampArray.AddRange(TempTSA);
                }
            }
        }
        #endregion MoveTimeZoneTo

        #region ExtraDataExporterInfo
        /// <summary>
        /// Additional data for the data exporter; none by default.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual object[][] ExtraDataExporterInfo(int NumberOfColumns) { return null; }
        /// <summary>
        /// Возвращает, является ли датчик с указанным индексом внешним. По умолчанию false.<br />
        /// Описание: Метод IsExternalSensor.<br />
        /// Перенято из: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool IsExternalSensor(int SensorIndex) { return false; }
        #endregion ExtraDataExporterInfo

        #region GetCommentSerialNumberString
        /// <summary>
        /// Описание: Метод GetCommentSerialNumberString.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string GetCommentSerialNumberString()
        {
            // Combines the localized comment label, the comment, seven spaces, the serial-number
            // label and the serial number into a single line.
            return SettingsFile.BaseSettings.GetString("MSG103") + Comment + "       " + SettingsFile.BaseSettings.GetString("MSG529") + SerialNumber.ToString();
        }
        #endregion GetCommentSerialNumberString

        #region ArchiveOnlineData
        /// <summary>
        /// Архивирует текущие данные реального времени, загруженные с устройства.<br />
        /// Описание: Метод ArchiveOnlineData.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void ArchiveOnlineData()
        {
            // Archives with no alarm-delay worker, handing null on to SensorInformation.Create.
            ArchiveOnlineData(null);
        }

        /// <summary>
        /// Архивирует текущие данные реального времени, загруженные с устройства.<br />
        /// Описание: Метод ArchiveOnlineData.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <param name="AlarmDelayWorkerMethod"></param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void ArchiveOnlineData(WorkerDelegate AlarmDelayWorkerMethod)
        {
            try
            {
                SensorInformation SensorInfo;
                // Only the six live slots are visited. The originals appended at the end during
                // the loop lie beyond this bound, so they are never archived twice within one
                // call.
                int MaximumNumberOfSensors = Math.Min((int)6, SensorInfoList.Count);

                // Archive only the first 6 sensors
                for (int i = 0; i < MaximumNumberOfSensors; i++)
                {
                    SensorInfo = SensorInfoList[i];
                    // Clears the sensor's alarm state and alarm-delay worker state before the copy
                    // is made from it.
                    SensorInfo.AlarmStatus = AlarmStatusEnum.None;
                    SensorInfo.AlarmDelayWorkerState = SensorInformation.AlarmDelayWorkerStateEnum.None;

                    // Only sensors that already have samples are archived; empty slots stay in
                    // place with their alarm state cleared.
                    if (SensorInfo != null &&
                        SensorInfo.SampleTimeArray.Count > 0)
                    {
                        // It is important to "clone" SensorInformation
                        // otherwise original values would be affected
                        SensorInformation SensorInfoAlarmCopy = SensorInformation.Create(SensorInfo, AlarmDelayWorkerMethod);

                        // The original is deactivated, removed from slot i and replaced there by
                        // the fresh copy, and then appended after the live slots. For example,
                        // with six entries and samples in slot 1, slot 1 ends up holding the copy
                        // and index 6 holds the original. Each call grows the list by one entry
                        // per sensor that had samples.
                        SensorInfo.ActiveSensor = false;
                        SensorInfoList.RemoveAt(i);
                        SensorInfoList.Insert(i,
                            SensorInfoAlarmCopy);
                        SensorInfoList.Add(SensorInfo);

                        SensorInfo.ActiveSensor = false;

                        // The archived original loses its sensor view button, so only the copy in
                        // the live slot can be shown.
                        if (SensorInfo.SensorButton != null)
                        {
                            SensorInfo.SensorButton.Remove();
                            SensorInfo.SensorButton = null;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Any exception stops the loop where it occurred and is only logged, so sensors
                // after that point are not archived in this call.
                WriteToLog("ERROR GenericLogger ArchiveOnlineData - " + E.Message);
            }
        }
        #endregion ArchiveOnlineData

        #region GetAlarmDelayAsDateTime
        /// <summary>
        /// Описание: Метод GetAlarmDelayAsDateTime.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual DateTime GetAlarmDelayAsDateTime()
        {
            // Splits the delay in seconds into hours, minutes and seconds on a fixed date. For
            // example, 3725 gives 01:02:05. The ushort maximum of 65535 gives 18:12:15, so the
            // hour argument always stays valid.
            return new DateTime(2007, 1, 1, AlarmDelay / 60 / 60, (AlarmDelay % (60 * 60)) / 60, AlarmDelay % 60);
        }
        #endregion GetAlarmDelayAsDateTime

        #region GetNumberOfActiveSensors
        /// <summary>
        /// Описание: Метод GetNumberOfActiveSensors.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int GetNumberOfActiveSensors()
        {
            int ActiveCount = 0;
            int MaxNumberOfSensors = (int)GetMaximumNumberOfSensors();
            // Stops at the smaller of the device's maximum sensor count and the list length, so
            // archived entries past that point are never counted.
            for (int i = 0; i < Math.Min(MaxNumberOfSensors, (int)SensorInfoList.Count); i++)
            {
                if (SensorInfoList[i].ActiveSensor)
                    ActiveCount++;
            }
            return ActiveCount;
        }
        #endregion GetNumberOfActiveSensors

        #region GetNumberOfActiveExternalSensors
        /// <summary>
        /// Описание: Метод GetNumberOfActiveExternalSensors.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int GetNumberOfActiveExternalSensors()
        {
            int ActiveCount = 0;
            int MaxNumberOfSensors = (int)GetMaximumNumberOfSensors();
            // Starts at slot 2 because slots 0 and 1 hold the internal temperature and humidity
            // sensors in the mapping GetDigitalOffsetValue uses, so only slots 2 and above count
            // as external.
            for (int i = 2; i < Math.Min((int)MaxNumberOfSensors, (int)SensorInfoList.Count); i++)
            {
                if (SensorInfoList[i].ActiveSensor)
                    ActiveCount++;
            }
            return ActiveCount;
        }
        #endregion GetNumberOfActiveExternalSensors

        #region GetRateAsDateTime
        /// <summary>
        /// Описание: Метод GetRateAsDateTime.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual DateTime GetRateAsDateTime()
        {
            // Same split as GetAlarmDelayAsDateTime; a 90-second interval becomes 00:01:30 on the
            // fixed date.
            return new DateTime(2007, 1, 1, TimeBetweenSamples / 60 / 60, (TimeBetweenSamples % (60 * 60)) / 60, TimeBetweenSamples % 60);
        }
        #endregion GetRateAsDateTime

        #region GetRateAsTimeSpan
        /// <summary>
        /// Описание: Метод GetRateAsTimeSpan.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual TimeSpan GetRateAsTimeSpan()
        {
            // Same split as the DateTime form but as a TimeSpan; 90 seconds gives 00:01:30.
            return new TimeSpan(TimeBetweenSamples / 60 / 60, (TimeBetweenSamples % (60 * 60)) / 60, TimeBetweenSamples % 60);
        }
        #endregion GetRateAsTimeSpan

        #region GetPreAlarmDelayAsDateTime
        /// <summary>
        /// Описание: Метод GetPreAlarmDelayAsDateTime.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual DateTime GetPreAlarmDelayAsDateTime()
        {
            // Same split for the pre-alarm delay; 600 seconds gives 00:10:00 on the fixed date.
            return new DateTime(2007, 1, 1, PreAlarmDelay / 60 / 60, (PreAlarmDelay % (60 * 60)) / 60, PreAlarmDelay % 60);
        }
        #endregion GetPreAlarmDelayAsDateTime

        #region RemoveAllSensorViewButtons
        /// <summary>
        /// Описание: Метод RemoveAllSensorViewButtons.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void RemoveAllSensorViewButtons()
        {
            // Removes every button, archived entries included, and clears the reference so a later
            // view can create a new one.
            foreach (SensorInformation SensorInfo in SensorInfoList)
                if (SensorInfo != null && SensorInfo.SensorButton != null)
                {
                    SensorInfo.SensorButton.Remove();
                    SensorInfo.SensorButton = null;
                }
        }
        #endregion RemoveAllSensorViewButtons

        #region ResetAlarmStatus
        /// <summary>
        /// Описание: Метод ResetAlarmStatus.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void ResetAlarmStatus()
        {
            // Sensor alarm states are cleared only when the device-level flag is set; with the
            // flag false the method changes nothing.
            if (AlarmStatus)
            {
                AlarmStatus = false;

                foreach (SensorInformation SensorInfo in SensorInfoList)
                    SensorInfo.AlarmStatus = AlarmStatusEnum.None;
            }

        }
        #endregion ResetAlarmStatus

        #region SaveCalibrationDataAsFactoryDefault
        /// <summary>
        /// Description: SaveCalibrationDataAsFactoryDefault method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool SaveCalibrationDataAsFactoryDefault()
        {
            // The confirmation defaults to the second button, No. Only an explicit Yes calls the
            // subclass's SaveCalibrationInformationAsFactoryDefault; anything else returns false.
            if (MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG591") + AdditionalTextOnSaveCalibrationDefault, SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                return SaveCalibrationInformationAsFactoryDefault();
            }
            return false;
        }

        /// <summary>
        /// Описание: AdditionalTextOnSaveCalibrationDefault property.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        protected virtual string AdditionalTextOnSaveCalibrationDefault { get { return String.Empty; } }
        #endregion SaveCalibrationDataAsFactoryDefault

        #region CreateLoggerDataFolderAux
        protected virtual string CreateLoggerDataFolderAux(bool DataNetDataFilesFolder, bool TryAlternative)
        {
            // With folder prompting disabled in settings, no folder is created and the empty path
            // tells callers to skip writing.
            if (!SettingsFile.BaseSettings.PromptLocateFolder)
                return String.Empty;

            string SubPath;
            // Data files and text files follow the same steps but use separate settings, separate
            // alternative subfolders and separate shown-once flags.
            if (DataNetDataFilesFolder)
            {
                if (TryAlternative)
                {
                    // When the data folder already equals the alternative path checked here, there
                    // is nothing left to fall back to, so an empty path is returned.
                    if (SettingsFile.BaseSettings.DataFilesFolderPath == SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "DataNet Data Files\\")
                        return "";
                    if (!SettingsFile.BaseSettings.DisplayedErrorRegardingDataFilesPath)
                    {
                        SettingsFile.BaseSettings.DisplayedErrorRegardingDataFilesPath = true;
                        FloatingMessageForm.ShowMessage(
                            SettingsFile.BaseSettings.GetString("MSG1154") + " " + SettingsFile.BaseSettings.DataFilesFolderPath + " " +
                            SettingsFile.BaseSettings.GetString("MSG1155") + " " + DateTime.Now.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " " +
                            SettingsFile.BaseSettings.GetString("MSG1156"),
                        0);
                    }

                    // Switches the data-files folder to the alternative location and saves the
                    // settings, so later saves go there too.
                    SettingsFile.BaseSettings.DataFilesFolderPath =
                        SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "Data Files\\";
                    SettingsFile.BaseSettings.SaveSettings();
                }

                // Each logger gets its own subfolder named after its serial number.
                SubPath = SettingsFile.BaseSettings.DataFilesFolderPath + SerialNumber.ToString() + "\\";
            }
            else
            {
                if (TryAlternative)
                {
                    if (SettingsFile.BaseSettings.TextDataFilesFolderPath == SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "Text Files\\")
                        return "";
                    if (!SettingsFile.BaseSettings.DisplayedErrorRegardingTextFilesPath)
                    {
                        SettingsFile.BaseSettings.DisplayedErrorRegardingTextFilesPath = true;
                        FloatingMessageForm.ShowMessage(
                            SettingsFile.BaseSettings.GetString("MSG1154") + " " + SettingsFile.BaseSettings.TextDataFilesFolderPath + " " +
                            SettingsFile.BaseSettings.GetString("MSG1155") + " " + DateTime.Now.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " " +
                            SettingsFile.BaseSettings.GetString("MSG1156"),
                            0);
                    }

                    SettingsFile.BaseSettings.TextDataFilesFolderPath =
                        SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "Text Files\\";
                    SettingsFile.BaseSettings.SaveSettings();
                }

                SubPath = SettingsFile.BaseSettings.TextDataFilesFolderPath + SerialNumber.ToString() + "\\";
            }

            // If the Folder doesn't exist we create it
            DirectoryInfo DInfo = new DirectoryInfo(SubPath);

            // Creating an existing folder is skipped. A failure on the first attempt retries once
            // with TryAlternative set, and a failure on that second attempt returns an empty path,
            // so the recursion is at most one level deep.
            try
            {
                if (!DInfo.Exists)
                    DInfo.Create();
            }
            catch (Exception)
            {
                if (TryAlternative)
                    return "";

                return CreateLoggerDataFolderAux(DataNetDataFilesFolder, true);
            }
            return SubPath;
        }
        #endregion CreateLoggerDataFolderAux

        #region CancelDownloadRelated
        /// <summary>
        /// Отменяет загрузку в потоке пользовательского интерфейса.<br />
        /// Описание: Метод CancelDownload.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <returns></returns>
        public virtual APIResult CancelDownload()
        {
            // Cancels with the confirmation prompt shown.
            return CancelDownload(true);
        }

        /// <summary>
        /// Matches the signature of CancelDownload(bool) so that the call can be marshalled to the
        /// UI thread through Control.Invoke.
        /// </summary>
        protected delegate APIResult InvokeMethodDelegate(bool Bool);
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Отменяет загрузку в потоке пользовательского интерфейса.<br />
        /// Описание: Метод CancelDownload.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        public virtual APIResult CancelDownload(bool Prompt)
        {
            // Called off the UI thread, the method re-invokes itself on the thread that owns
            // ParentForm and blocks until it returns, then casts the boxed result back to
            // APIResult.
            if (ParentForm != null && ParentForm.InvokeRequired)
            {
                InvokeMethodDelegate MethodCaller = new InvokeMethodDelegate(CancelDownload);
                return (APIResult)ParentForm.Invoke(MethodCaller, new object[] { Prompt });
            }

            // Answering No leaves the download running and returns ERROR without calling
            // AuxCancelDownload.
            if (Prompt &&
                MessageBox.Show(ParentForm, SettingsFile.BaseSettings.GetString("MSG1279"),
                SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) == DialogResult.No)
                return APIResult.ERROR;
            return AuxCancelDownload();
        }

        /// <summary>
        /// Выполняет отмену загрузки для конкретного устройства.
        /// </summary>
        /// <returns></returns>
        protected abstract APIResult AuxCancelDownload();
        #endregion CancelDownloadRelated

        #region CreateDeviceInfoStringForSensorViewToolTip
        /// <summary>
        /// Описание: CreateDeviceInfoStringForSensorViewToolTip method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        /// <param name="SensorInfo"></param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string CreateDeviceInfoStringForSensorViewToolTip(SensorInformation SensorInfo)
        {
            // Starts from the serial-number line, the comment and the battery text, then adds
            // either the downloading message or the latest sample of this sensor.
            string Info = GetSerialNumberFullString() + Comment + "\r\n" + GetBatteryString();
            if (IsDownloading())
            {
                Info += SettingsFile.BaseSettings.GetString("MSG396");
            }
            else
            {
                // A sensor with no samples gets no last-sample lines, so the tool tip shows only
                // the device part.
                if (SensorInfo.SampleTimeArray != null && SensorInfo.SampleTimeArray.Count > 0)
                {
                    DateTime CurSample = SensorInfo.SampleTimeArray[SensorInfo.SampleTimeArray.Count - 1];
                    Info += SettingsFile.BaseSettings.GetString("MSG446") + " " + CurSample.ToString(SettingsFile.BaseSettings.DateTimeFormat) + "\r\n";
                    Info += SensorInfo.SensorName + ": ";
                    Info += SensorInfo.GetLastSampleString(false);
                }
            }
            return Info;
        }
        #endregion CreateDeviceInfoStringForSensorViewToolTip

        #region IsDataLogger
        /// <summary>
        /// Является ли устройство регистратором данных? — Тогда это правда.<br />
        /// Является ли устройство USB-устройством? — Затем верните false.<br />
        /// Описание: Метод IsDataLogger.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool IsDataLogger
        {
            get
            {
                // Data loggers return true, which adds the last-sample column and line in both
                // report string builders.
                return true;
            }
        }
        #endregion IsDataLogger

        #region Serialization Methods
        /// <summary>
        /// Конструктор десериализации
        /// </summary>
        /// <param name="info">Объект SerializationInfo</param>
        /// <param name="ctxt">Объект StreamingContext</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public GenericLogger(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            try
            {
                // SerializationInfo values are looked up by name, so the order of these reads does
                // not matter. A missing required key throws, and the outer catch shows the message
                // and leaves all later fields at their defaults.
                TimeBetweenSamples = (ushort)info.GetValue("TimeBetweenSamples", typeof(ushort));

                AlarmDelay = (ushort)info.GetValue("AlarmDelay", typeof(ushort));

                PreAlarmDelay = (ushort)info.GetValue("PreAlarmDelay", typeof(ushort));

                AlarmDuration = (ushort)info.GetValue("AlarmDuration", typeof(ushort));

                IndicateAlarmOnPreAlarm = (bool)info.GetValue("IndicateAlarmOnPreAlarm", typeof(bool));

                DeviceHasUnsentDataInMemory = (bool)info.GetValue("DeviceHasUnsentDataInMemory", typeof(bool));

                CyclicMode = (bool)info.GetValue("CyclicMode", typeof(bool));

                AntiTamperMode = (bool)info.GetValue("AntiTamperMode", typeof(bool));

                TCCompensationOn = (bool)info.GetValue("TCCompensationOn", typeof(bool));

                ShowTemperatureInCelsius = (bool)info.GetValue("ShowTemperatureInCelsius", typeof(bool));

                LastOnlineArrivalTime = (DateTime)info.GetValue("LastOnlineArrivalTime", typeof(DateTime));

                SensorSettingsList = (SList<SensorSettingsInformation>)info.GetValue("SensorSettingsList", typeof(SList<SensorSettingsInformation>));

                CalibrationParametersArray = (CalibrationParameterList)info.GetValue("CalibrationParametersArray", typeof(CalibrationParameterList));

                // Reads the day-file list names first. If they are absent, GetValue throws and the
                // older live-list key names are tried instead, which matches the two modes
                // GetObjectData can write.
                try
                {
                    this.SerializedSensorInfoList = (SerializableList<SensorInformation>)info.GetValue("SerializedSensorInfoList", typeof(SerializableList<SensorInformation>));
                    SerializedSensorsSetupInfoList = (SList<SensorSetupInformationListWrapper>)info.GetValue("SerializedSensorsSetupInfoList", typeof(SList<SensorSetupInformationListWrapper>));
                }
                catch (Exception)
                {
                    try
                    {
                        SensorInfoList = (SList<SensorInformation>)info.GetValue("SensorInfoList", typeof(SList<SensorInformation>));
                        SensorsSetupInfoList = (SList<SensorSetupInformationListWrapper>)info.GetValue("SensorsSetupInfoList", typeof(SList<SensorSetupInformationListWrapper>));
                    }
                    catch (Exception E)
                    {
                        MessageBox.Show(E.Message);
                    }
                }
                // UTCReset is optional; files without it leave the flag false, so Load<T> may
                // shift their times to UTC 0.
                try
                {
                    _UTCReset = (bool)info.GetValue("UTCReset", typeof(bool));
                }
                catch (Exception) { }
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
            }
        }

        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialization(StreamingContext ctxt)
        { }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void OnDeserialization(Object sender)
        {
            // The base class finishes its own deserialization before this class rebuilds its
            // lists.
            base.OnDeserialization(sender);

            // This constructor path does not run the parameterless constructor's six-slot fill, so
            // SensorInfoList starts empty unless the older SensorInfoList key was read. Only in
            // that empty case is it filled from the day-file list.
            if (this.SensorInfoList.Count == 0 && this.SerializedSensorInfoList != null && this.SerializedSensorInfoList.Count > 0)
                this.SensorInfoList.AddRange(this.SerializedSensorInfoList.ToList().ToArray());

            // The setup lists are filled the same way, only when the live list is empty and the
            // day-file list has entries.
            if (this.SensorsSetupInfoList.Count == 0 && this.SerializedSensorsSetupInfoList != null && this.SerializedSensorsSetupInfoList.Count > 0)
                this.SensorsSetupInfoList.AddRange(this.SerializedSensorsSetupInfoList.ToArray());

            // Состояние сигнала тревоги сбрасывается после загрузки.
            AlarmStatus = false;

            try
            {
                // Each sensor's SMS and e-mail contact lists are passed through
                // GetRealContactList. A failure is logged and stops the remaining entries.
                foreach (SensorSettingsInformation SingleSensorSettingsInfo in SensorSettingsList)
                {
                    SingleSensorSettingsInfo.SMSNotificationInfo.ContactList = SettingsFile.BaseSettings.GetRealContactList(SingleSensorSettingsInfo.SMSNotificationInfo.ContactList);
                    SingleSensorSettingsInfo.EMailNotificationInfo.ContactList = SettingsFile.BaseSettings.GetRealContactList(SingleSensorSettingsInfo.EMailNotificationInfo.ContactList);
                }
            }
            catch (Exception E)
            {
                WriteToLog("ERROR GenericLogger OnDeserialization - " + E.Message);
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // Holds GenericLoggerLock while writing, so two concurrent serializations of this
            // logger do not interleave.
            lock (GenericLoggerLock)
            {
                try
                {
                    base.GetObjectData(info, ctxt);

                    info.AddValue("TimeBetweenSamples", TimeBetweenSamples, typeof(ushort));

                    info.AddValue("AlarmDelay", AlarmDelay, typeof(ushort));

                    info.AddValue("PreAlarmDelay", PreAlarmDelay, typeof(ushort));

                    info.AddValue("AlarmDuration", AlarmDuration, typeof(ushort));

                    info.AddValue("IndicateAlarmOnPreAlarm", IndicateAlarmOnPreAlarm, typeof(bool));

                    info.AddValue("DeviceHasUnsentDataInMemory", DeviceHasUnsentDataInMemory, typeof(bool));

                    info.AddValue("CyclicMode", CyclicMode, typeof(bool));

                    info.AddValue("AntiTamperMode", AntiTamperMode, typeof(bool));

                    info.AddValue("TCCompensationOn", TCCompensationOn, typeof(bool));

                    info.AddValue("ShowTemperatureInCelsius", ShowTemperatureInCelsius, typeof(bool));

                    info.AddValue("LastOnlineArrivalTime", LastOnlineArrivalTime, typeof(DateTime));

                    info.AddValue("SensorSettingsList", SensorSettingsList, typeof(SList<SensorSettingsInformation>));

                    info.AddValue("CalibrationParametersArray", CalibrationParametersArray, typeof(CalibrationParameterList));

                    // In day-file mode only the Serialized* lists prepared by BeginSerialization
                    // are written, and the flag is cleared at once so the next serialization uses
                    // live mode unless Save<T> sets it again.
                    if (SerializableDataFile)
                    {
                        info.AddValue("SerializedSensorInfoList", SerializedSensorInfoList, typeof(SerializableList<SensorInformation>));
                        info.AddValue("SerializedSensorsSetupInfoList", SerializedSensorsSetupInfoList, typeof(SList<SensorSetupInformationListWrapper>));

                        SerializableDataFile = false;
                    }
                    else
                    {
                        // Live mode writes only the first six sensor and setup entries, so
                        // archived entries are not saved. Fewer than six entries makes GetRange
                        // throw, which the catch below logs.
                        info.AddValue("SensorInfoList", SensorInfoList.GetRange(0, 6), typeof(SList<SensorInformation>));
                        info.AddValue("SensorsSetupInfoList", SensorsSetupInfoList.GetRange(0, 6), typeof(SList<SensorSetupInformationListWrapper>));
                    }

                    // UTCReset is written last in both modes and read back optionally by the
                    // deserialization constructor.
                    info.AddValue("UTCReset", UTCReset, typeof(bool));
                }
                catch (Exception E)
                {
                    WriteToLog("ERROR GenericLogger GetObjectData - " + E.Message);
                }
            }
        }
        #endregion Serialization Methods

        #region Append Logger

        /// <summary>
        /// Keeps only samples and time stamps whose times lie within StartTime and EndTime,
        /// inclusive at both ends. For example, a 08:00 to 12:00 window keeps 08:00 and 12:00 and
        /// drops 07:59. The index advances only when nothing was removed, because RemoveAt shifts
        /// later items down.
        /// </summary>
        private void TrimDataArrays(ref GenericLogger LoggerInfo, DateTime StartTime, DateTime EndTime)
        {
            // trim if there are more data before start time and after end time
            int n = 0;
            SensorInformation LoggerInfoSensorInfo;
            for (int i = 0; i < LoggerInfo.SensorInfoList.Count; i++)
            {
                LoggerInfoSensorInfo = LoggerInfo.SensorInfoList[i];

                //for samples
                n = 0;
                while (n < LoggerInfoSensorInfo.SampleTimeArray.Count)
                {
                    if (LoggerInfoSensorInfo.SampleTimeArray[n] < StartTime || LoggerInfoSensorInfo.SampleTimeArray[n] > EndTime)
                    {
                        // Times and values are removed at the same index so the two lists stay
                        // parallel.
                        LoggerInfoSensorInfo.SampleTimeArray.RemoveAt(n);
                        LoggerInfoSensorInfo.SampleValueArray.RemoveAt(n);
                    }
                    else
                        n++;
                }

                //for timestamps
                if (LoggerInfoSensorInfo.TimeStampArray != null)
                {
                    n = 0;
                    while (n < LoggerInfoSensorInfo.TimeStampArray.Count)
                    {
                        if (LoggerInfoSensorInfo.TimeStampArray[n].Time < StartTime || LoggerInfoSensorInfo.TimeStampArray[n].Time > EndTime)
                            LoggerInfoSensorInfo.TimeStampArray.RemoveAt(n);
                        else
                            n++;
                    }
                }
            }
        }

        /// <summary>
        /// Объединить два журнала. Это необходимо сделать, когда оператор выбирает данные журнала между 2 датами, которые охватывают 2 файла данных. Тогда
        /// объединять оба журнала, и выбирать только один раздел даты и времени из каждого файла данных.
        /// Описание: Метод AppendLogger.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <param name="LoggerInfo">Журнал, данные которого добавляются в этот журнал</param>
        /// <param name="StartTime">Начальное время источника</param>
        /// <param name="EndTime">Конечное время источника</param>
        /// <param name="TransferSensorListAsIs">Признак копирования списка датчиков как есть</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void AppendLogger(ref GenericLogger LoggerInfo, DateTime StartTime, DateTime EndTime, bool TransferSensorListAsIs)
        {
            try
            {
                // A null source leaves this logger unchanged.
                if (LoggerInfo == null)
                    return;

                // The identity and display fields take the source's values, so the most recently
                // appended file wins.
                this.Comment = LoggerInfo.Comment;
                this.SerialNumber = LoggerInfo.SerialNumber;
                this.TimeBetweenSamples = LoggerInfo.TimeBetweenSamples;
                this.BatteryLevel = LoggerInfo.BatteryLevel;
                this.FirmwareVersion = LoggerInfo.FirmwareVersion;
                // Update display temperature unit
                this.ShowTemperatureInCelsius = LoggerInfo.ShowTemperatureInCelsius;

                //copy only data which is in time interval <StartTime,EndTime>
                SensorInformation LoggerInfoSensorInfo, m_SensorInformation;
                int Index;
                for (int i = 0; i < LoggerInfo.SensorInfoList.Count; i++)
                {
                    LoggerInfoSensorInfo = LoggerInfo.SensorInfoList[i];
                    // A matching sensor is located through SensorInformation.Equals, not by slot
                    // position.
                    int SensorIndex = SensorInfoList.FindIndex(delegate(SensorInformation CurrentSensorInfo)
                    {
                        return CurrentSensorInfo.Equals(LoggerInfoSensorInfo);
                    });
                    // A sensor this logger does not yet have is trimmed in place to the window and
                    // then added as the same object, so the source logger and this one end up
                    // sharing that entry.
                    if (SensorIndex < 0)
                    {
                        int n = 0;
                        while (n < LoggerInfoSensorInfo.SampleTimeArray.Count)
                        {
                            if (LoggerInfoSensorInfo.SampleTimeArray[n] < StartTime || LoggerInfoSensorInfo.SampleTimeArray[n] > EndTime)
                            {
                                LoggerInfoSensorInfo.SampleTimeArray.RemoveAt(n);
                                LoggerInfoSensorInfo.SampleValueArray.RemoveAt(n);
                            }
                            else
                                n++;
                        }
                        n = 0;
                        while (n < LoggerInfoSensorInfo.TimeStampArray.Count)
                        {
                            if (LoggerInfoSensorInfo.TimeStampArray[n].Time < StartTime || LoggerInfoSensorInfo.TimeStampArray[n].Time > EndTime)
                                LoggerInfoSensorInfo.TimeStampArray.RemoveAt(n);
                            else
                                n++;
                        }
                        SensorInfoList.Add(LoggerInfoSensorInfo);
                    }
                    else
                    {
                        m_SensorInformation = SensorInfoList[SensorIndex];
                        // For a known sensor, the window is matched on time of day only, so the
                        // source is expected to hold a single day's data. Samples from the first
                        // one at or after StartTime's time of day are copied.
                        Index = LoggerInfoSensorInfo.SampleTimeArray.FindIndex(delegate(DateTime CurrentSampleTime)
                        {
                            return CurrentSampleTime.TimeOfDay >= StartTime.TimeOfDay;
                        });
                        if (Index >= 0)
                        {
                            int second;
                            // An end of 23:59:59 means "to the end of the day", so every sample
                            // from Index onward is taken. Otherwise copying stops before the first
                            // sample later than EndTime's time of day, or runs to the end when
                            // there is none.
                            if (EndTime.TimeOfDay == new TimeSpan(23, 59, 59))
                                second = LoggerInfoSensorInfo.SampleTimeArray.Count;
                            else
                            {
                                second = LoggerInfoSensorInfo.SampleTimeArray.FindIndex(delegate(DateTime CurrentSampleTime)
                                {
                                    return CurrentSampleTime.TimeOfDay > EndTime.TimeOfDay;
                                });
                                if (second == -1)
                                    second = LoggerInfoSensorInfo.SampleTimeArray.Count;
                            }
                            // For example, source times 09:00, 10:00, 11:00 and 12:00 with a 10:00
                            // to 11:00 window give Index 1 and second 3, so 10:00 and 11:00 are
                            // appended.
                            for (int n = Index; n < second; n++)
                            {
                                m_SensorInformation.SampleTimeArray.Add(LoggerInfoSensorInfo.SampleTimeArray[n]);
                                m_SensorInformation.SampleValueArray.Add(LoggerInfoSensorInfo.SampleValueArray[n]);
                            }
                        }
                        // Time stamps are appended with the same time-of-day window rules as
                        // samples.
                        Index = LoggerInfoSensorInfo.TimeStampArray.FindIndex(delegate(AnnotatedTimeStamp TimeStamp)
                        {
                            return TimeStamp.Time.TimeOfDay >= StartTime.TimeOfDay;
                        });
                        if (Index >= 0)
                        {
                            int second;
                            if (EndTime.TimeOfDay == new TimeSpan(23, 59, 59))
                                second = LoggerInfoSensorInfo.TimeStampArray.Count;
                            else
                            {
                                second = LoggerInfoSensorInfo.TimeStampArray.FindIndex(delegate(AnnotatedTimeStamp TimeStamp)
                                {
                                    return TimeStamp.Time.TimeOfDay > EndTime.TimeOfDay;
                                });
                                if (second == -1)
                                {
                                    second = LoggerInfoSensorInfo.TimeStampArray.Count;
                                }
                            }
                            for (int n = Index; n < second; n++)
                            {
                                m_SensorInformation.TimeStampArray.Add(LoggerInfoSensorInfo.TimeStampArray[n]);
                                System.Diagnostics.Debug.WriteLine("GenericLogger ##add data:" + LoggerInfoSensorInfo.TimeStampArray[n]?.ToString());
                            }
                        }
                    }
                }

                // Copy SetupInfo lists
                SetupInfoList.UpdateSetupList(LoggerInfo.SetupInfoList.DeviceSetupInfoList, DateTime.MinValue);

                // Pads this logger to six setup slots, then merges each source slot's setup
                // history that exists. DateTime.MinValue is passed as the date argument to
                // UpdateSetupList.
                for (int i = 0; i < 6; i++)
                {
                    if (SensorsSetupInfoList.Count <= i)
                        SensorsSetupInfoList.Add(new SensorSetupInformationListWrapper());

                    if (LoggerInfo.SensorsSetupInfoList != null &&
                        LoggerInfo.SensorsSetupInfoList.Count > i)
                        SensorsSetupInfoList[i].UpdateSetupList(LoggerInfo.SensorsSetupInfoList[i].SensorSetupInfoList, DateTime.MinValue);
                }

                // The event list is created if it is missing, then merged from the source, again
                // passing DateTime.MinValue as the date.
                if (EventList == null)
                    EventList = new EventInformationList();
                EventList.UpdateEventInfoList(LoggerInfo.EventList, DateTime.MinValue);
            }
            catch (Exception E)
            {
                // Errors go only to debug output; whatever was appended before the exception stays
                // in place.
                String S = "ERROR TransferDataToDevice\n" + E.Message + "\n";
                System.Diagnostics.Debug.WriteLine(S);
            }
        }
        #endregion Append_Logger

        #region Load From File Methods

        private void LoadSerialized<T>(string FileName)
            where T : GenericLogger, new()
        {
            try
            {
                // Reads the day file that is about to be overwritten, so that its stored data can
                // be merged with the new data instead of lost.
                T GenericLoggerCopy = GenericLogger.Load<T>(FileName);
                if (GenericLoggerCopy == null)
                    return;

                // Fill serialization lists from the existing file:
                ((List<SensorSetupInformationListWrapper>)SerializedSensorsSetupInfoList).AddRange(GenericLoggerCopy.SensorsSetupInfoList);
                // Seeds the staging lists with the file's setup and event lists and its day-file
                // sensor list, which BeginSerialization(DateTime) and SetSensorData then merge
                // into.
                this.SerializedSetupInfoList = GenericLoggerCopy.SetupInfoList;
                this.SerializedEventList = GenericLoggerCopy.EventList;
                this.SerializedSensorInfoList = GenericLoggerCopy.SerializedSensorInfoList;
            }
            catch (Exception E)
            {
                System.Windows.Forms.MessageBox.Show(E.Message);
            }
        }

        private void ResetUTC()
        {
            // Uses the negative of the local offset in force now. At UTC+3 this is -180 minutes,
            // so a 12:00 sample becomes 09:00, and the same offset is applied to every sample
            // whatever its own date.
            double m_TimeZoneMinusUTCMinutes = -1d * System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes; //-1 for reverse compensation from original LoggerInfo, cause original *minus* UTC
            for (int j = 0; j < this.SensorInfoList.Count; j++)
            {
                for (int i = 0; i < SensorInfoList[j].SampleTimeArray.Count; i++)
                    SensorInfoList[j].SampleTimeArray[i] = SensorInfoList[j].SampleTimeArray[i].AddMinutes(m_TimeZoneMinusUTCMinutes);

                for (int i = 0; i < SensorInfoList[j].TimeStampArray.Count; i++)
                    SensorInfoList[j].TimeStampArray[i].Time = SensorInfoList[j].TimeStampArray[i].Time.AddMinutes(m_TimeZoneMinusUTCMinutes);
            }

            // The day-file arrays are shifted too, because after deserialization they may hold
            // times that the live lists have not yet taken over.
            for (int j = 0; j < this.SerializedSensorInfoList.Count; j++)
            {
                for (int i = 0; i < SerializedSensorInfoList[j].SerializedTimeArray.Count; i++)
                    SerializedSensorInfoList[j].SerializedTimeArray[i] = SerializedSensorInfoList[j].SerializedTimeArray[i].AddMinutes(m_TimeZoneMinusUTCMinutes);

                for (int i = 0; i < SerializedSensorInfoList[j].SerializedTimeStampArray.Count; i++)
                    SerializedSensorInfoList[j].SerializedTimeStampArray[i].Time = SerializedSensorInfoList[j].SerializedTimeStampArray[i].Time.AddMinutes(m_TimeZoneMinusUTCMinutes);
            }

            // Latches the flag so the shift is not applied again on the next load.
            this.UTCReset = true;
        }

        /// <summary>
        /// Сдвигает отметку времени на значение UTCInt в обратную сторону.
        /// </summary>
        /// <param name="TimeStamp"></param>
        protected void ResetUTC(ref DateTime TimeStamp)
        {
            // Moves one time back by UTCInt whole hours; with UTCInt of 2, 14:00 becomes 12:00.
            double m_TimeZoneMinusUTCHours = -1 * UTCInt; //-1 for reverse compensation from original LoggerInfo, cause original *minus* UTC
            TimeStamp = TimeStamp.AddHours(m_TimeZoneMinusUTCHours);
        }

        /// <summary>
        /// Преобразует объект старого формата в требуемый тип
        /// </summary>
        /// <typeparam name="T">Требуемый тип</typeparam>
        /// <param name="Source">Исходный экземпляр</param>
        /// <returns>Полученный экземпляр</returns>
        private static T ConvertFrom<T>(object Source)
            where T : GenericLogger, new()
        {
            // Used only by Load<T>, to turn an object returned by the old-format loader into the
            // requested logger type.
            Conversion GC = new Conversion();
            return GC.From<T>(Source);
        }

        /// <summary>
        /// Загружает тип <typeparamref name="T" /> из файла по пути <paramref name="FileName" />
        /// <br />
        /// Описание: Метод Load.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <typeparam name="T">Тип, производный от GenericDevice</typeparam>
        /// <param name="FileName">Имя файла</param>
        /// <returns>Загруженный объект</returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static T Load<T>(string FileName)
            where T : GenericLogger, new()
        {
            Object _GenericLogger = null;
            T _Info = null;

            // A missing file returns null without trying the old-format loader.
            if (!File.Exists(FileName))
                return null;

            try
            {
                // An IO object that reports itself invalid also returns null, without raising an
                // exception.
                using (IO IO = new IO(FileName, false))
                {
                    if (!IO.Valid)
                        return null;

                    _GenericLogger = IO.DecryptAndDeserialize<Object>();

                    // A file holding another logger type yields null rather than a cast exception.
                    if (_GenericLogger is T)
                    {
                        _Info = (T)_GenericLogger;
                        // When settings ask for UTC 0 and the file's times have not been shifted
                        // yet, the times are moved once and the latch is set.
                        if (SettingsFile.BaseSettings.UTC0)
                        {
                            if (!_Info.UTCReset) _Info.ResetUTC();
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Any failure while reading tries the old-format loader, if one has been
                // subscribed, and converts its result to T.
                if (LoadData != null)
                {
                    // Load Old Data File
                    try
                    {
                        if ((_GenericLogger = LoadData(new FileInfo(FileName))) != null)
                            _Info = ConvertFrom<T>(_GenericLogger);
                    }
                    catch (Exception)
                    {
                        WriteToLog("Invalid file: " + E.Message);
                    }
                }
                WriteToLog("Invalid file: " + E.Message);
            }

            return _Info;
        }
        /// <summary>
        /// Description: Load method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="SerialNumber"></param>
        /// <param name="FileDate"></param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static T Load<T>(uint SerialNumber, DateTime FileDate)
            where T : GenericLogger, new()
        {
            // Builds the standard day-file path. With folder prompting disabled that path is
            // empty, File.Exists fails, and null is returned.
            return Load<T>(GetFileNameAux(SerialNumber, FileDate));
        }

        /// <summary>
        /// Загрузка информации о датчиках из файла устройства.<br />
        /// Используется для объединения файлов данных в случае, если оператор выбирает данные между двумя датами, которые охватывают два файла данных.
        /// Описание: Метод LoadSensorInfo.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <typeparam name="T">Тип, производный от GenericDevice</typeparam>
        /// <param name="FileDate">Дата загрузки данных</param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public T LoadSensorInfo<T>(DateTime FileDate)
            where T : GenericLogger, new()
        {
            T LoadedInformation = null;
            string FileName = GetFileNameAux(SerialNumber, FileDate);
            // An empty name means folder prompting is disabled, so nothing is loaded and null is
            // returned.
            if (FileName != String.Empty && FileName != "")
            {
                LoadedInformation = Load<T>(FileName);
                if (LoadedInformation != null)
                {
                    int m_SensorIndex;
                    // A sensor missing from this logger is added as the loaded object. A known
                    // sensor has its sample time and value lists replaced, not merged, by the
                    // file's lists, and its time stamps are left as they were.
                    foreach (SensorInformation FileSensorInfo in LoadedInformation.SensorInfoList)
                    {
                        m_SensorIndex = SensorInfoList.FindIndex(delegate(SensorInformation CurrentSensorInfo)
                        {
                            return CurrentSensorInfo.Equals(FileSensorInfo);
                        });
                        if (m_SensorIndex < 0)
                            SensorInfoList.Add(FileSensorInfo);
                        else
                        {
                            SensorInfoList[m_SensorIndex].SampleTimeArray = FileSensorInfo.SampleTimeArray;
                            SensorInfoList[m_SensorIndex].SampleValueArray = FileSensorInfo.SampleValueArray;
                        }
                    }
                }
            }
            return LoadedInformation;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static string GetFileNameAux(uint SerialNumber, DateTime FileDate)
        {
            // Returns an empty name when folder prompting is disabled.
            if (!SettingsFile.BaseSettings.PromptLocateFolder)
                return String.Empty;

            // The date parts are not zero-padded: month 3 and day 7 produce "-3-7", so a file is
            // found only by this exact name format.
            string CurrentDate = FileDate.Year.ToString() + "-" + FileDate.Month.ToString() + "-" + FileDate.Day.ToString();
            string SubPath = SettingsFile.BaseSettings.DataFilesFolderPath + SerialNumber.ToString() + "\\";

            return SubPath + CurrentDate + ".dat";
        }

        /// <summary>
        /// Объединяет файлы данных за несколько дней, необходимые для получения истории устройства за заданный период.
        /// Описание: Метод LoadDataFromTo.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <typeparam name="T">Тип, производный от GenericDevice</typeparam>
        /// <param name="StartDateTime">Начальная дата</param>
        /// <param name="EndDateTime">Конечная дата</param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public T LoadDataFromTo<T>(DateTime StartDateTime, DateTime EndDateTime)
            where T : GenericLogger, new()
        {
            // With folder prompting disabled nothing can be read, and default(T) is null for these
            // class types.
            if (!SettingsFile.BaseSettings.PromptLocateFolder)
                return default(T);

            string FileName = "";
            string CurrentDate = "";
            string SubPath = "";
            DirectoryInfo DInfo = null;

            GenericLogger LoggerInfoCopy = null;
            GenericLogger LoggerInformation = null;
            TimeSpan Increment = new TimeSpan(1, 0, 0, 0);

            DateTime TrueStartDateTime = StartDateTime;
            DateTime TrueEndDateTime = EndDateTime;

            // Unsaved data is written to the day files first, so the files read back below include
            // what is held in memory.
            if (NewDataWasAddedSinceLastSave)
                SaveDataFile();

            TrueStartDateTime = StartDateTime;
            do
            {
                Application.DoEvents();
                #region Load All logger data
                SubPath = SettingsFile.BaseSettings.DataFilesFolderPath + SerialNumber.ToString() + "\\";
                DInfo = new DirectoryInfo(SubPath);
                // When the serial-number folder does not exist, the current day jumps to the end
                // day, so the loop finishes after this pass and returns null.
                if (!DInfo.Exists)
                    TrueStartDateTime = TrueEndDateTime;

                else
                {
                    CurrentDate = TrueStartDateTime.Year.ToString() + "-" + TrueStartDateTime.Month.ToString() + "-" + TrueStartDateTime.Day.ToString();
                    FileName = SubPath + CurrentDate + ".dat";

                    System.Diagnostics.Debug.WriteLine("Load data file:" + FileName);
                    Application.DoEvents();
                    LoggerInformation = null;
                    if (File.Exists(FileName))
                        LoggerInformation = GenericLogger.Load<T>(FileName);
                    if (LoggerInformation != null)
                    {
                        // The first day file found becomes the result and is trimmed to the whole
                        // requested range. Later files are merged into it.
                        if (LoggerInfoCopy == null)
                        {
                            LoggerInfoCopy = LoggerInformation;
                            TrimDataArrays(ref LoggerInfoCopy, TrueStartDateTime, TrueEndDateTime);
                        }
                        else
                        {
                            // Picks the window for each later file: the full range when the start
                            // and end fall on one day, start to 23:59:59 for the first day,
                            // midnight to the end time for the last day, and the whole day for
                            // days in between.
                            Application.DoEvents();
                            //both dates:
                            if (StartDateTime.Date == TrueStartDateTime.Date && TrueStartDateTime.Date == TrueEndDateTime.Date)
                                LoggerInfoCopy.AppendLogger(ref LoggerInformation, TrueStartDateTime, TrueEndDateTime, true);
                            else if (StartDateTime.Date == TrueStartDateTime.Date) //first date:
                            {
                                DateTime logTime = new DateTime(StartDateTime.Year, StartDateTime.Month, StartDateTime.Day, 23, 59, 59);
                                LoggerInfoCopy.AppendLogger(ref LoggerInformation, StartDateTime, logTime, true);
                            }
                            else if (TrueStartDateTime.Date == TrueEndDateTime.Date) //second date:
                            {
                                DateTime logTime = new DateTime(TrueEndDateTime.Year, TrueEndDateTime.Month, TrueEndDateTime.Day, 0, 0, 0);
                                LoggerInfoCopy.AppendLogger(ref LoggerInformation, logTime, TrueEndDateTime, false);

                            }
                            else
                            {
                                //whole day:
                                DateTime fileTime = new DateTime(TrueStartDateTime.Year, TrueStartDateTime.Month, TrueStartDateTime.Day, 0, 0, 0);
                                DateTime logTime = new DateTime(TrueStartDateTime.Year, TrueStartDateTime.Month, TrueStartDateTime.Day, 23, 59, 59);
                                LoggerInfoCopy.AppendLogger(ref LoggerInformation, fileTime, logTime, false);
                            }
                        }
                    }
                }
                #endregion Load All logger data

                // Moves to the next midnight, so every day after the first is read from its start.
                TrueStartDateTime = new DateTime(TrueStartDateTime.Year, TrueStartDateTime.Month, TrueStartDateTime.Day, 0, 0, 0) + Increment;

            } while (TrueStartDateTime.Date <= TrueEndDateTime.Date);

            if (LoggerInfoCopy != null)
            {
                // Runtime status is taken from this live logger rather than from the files, which
                // hold only the state at save time.
                LoggerInfoCopy.UnknownDevice = this.UnknownDevice;
                LoggerInfoCopy.ReceivedStatus = this.ReceivedStatus;
                LoggerInfoCopy.BatteryLevel = this.BatteryLevel;
                LoggerInfoCopy.FirmwareVersion = this.FirmwareVersion;
            }
            Application.DoEvents();
            // The result is null when no day file in the range could be loaded.
            return (T)LoggerInfoCopy;
        }

        /// <summary>
        /// Создает новые пустые списки для сериализации файлов данных
        /// <br />
        /// Описание: Метод InitializeSerializedLists.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void InitializeSerializedLists()
        {
            // Empties the staging lists before Save<T> reloads them from the existing day file.
            SerializedSetupInfoList = new GenericDeviceSetupInformationListWrapper();
            SerializedSensorsSetupInfoList.Clear();
            SerializedEventList.Clear();
            SerializedSensorInfoList.Clear();
        }


        #endregion Load From File Methods

        /// <summary>
        /// Описание: BeginSerialization method.<br />
        /// Derived from: GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool BeginSerialization()
        {
            // Rebuilds the day-file sensor list from every live and archived sensor through
            // GetSerializedArraysItem.
            SerializedSensorInfoList.Clear();
            foreach (SensorInformation SensorInfo in this.SensorInfoList)
                SerializedSensorInfoList.Add(SensorInfo.GetSerializedArraysItem());

            // Assigns the live device setup list itself, so the staging wrapper refers to the same
            // list instead of a copy.
            SerializedSetupInfoList.DeviceSetupInfoList = SetupInfoList.DeviceSetupInfoList;
            // Pads the staging setup list to six slots and points each slot at the live slot's
            // setup list.
            for (int i = 0; i < 6; i++)
            {
                if (SerializedSensorsSetupInfoList.Count <= i)
                    SerializedSensorsSetupInfoList.Add(new SensorSetupInformationListWrapper());
                if (this.SensorsSetupInfoList != null && this.SensorsSetupInfoList.Count > i)
                {
                    SerializedSensorsSetupInfoList[i].SensorSetupInfoList = SensorsSetupInfoList[i].SensorSetupInfoList;
                }
            }

            // Replaces the staged events with the full live event list.
            SerializedEventList.Clear();
            ((List<EventInformation>)SerializedEventList).AddRange(EventList);

            return true;
        }

        /// <summary>
        /// Serialize only what is in the specified date.
        /// Описание: Метод BeginSerialization.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool BeginSerialization(DateTime DataOfTheDay)
        {
            // Archived entries after slot six are staged before the live slots, then the live
            // slots follow.
            for (int j = 6; j < this.SensorInfoList.Count; j++)
                SetSensorData(this.SensorInfoList[j], DataOfTheDay);

            for (int j = 0; j < Math.Min(this.SensorInfoList.Count, 6); j++)
            {
                SetSensorData(this.SensorInfoList[j], DataOfTheDay);
            }

            // Update setup and event lists of the day:
            SerializedSetupInfoList.UpdateSetupList(SetupInfoList.DeviceSetupInfoList, DataOfTheDay);
            // Merges each of the six setup slots for the given day, pumping UI messages between
            // slots.
            for (int i = 0; i < 6; i++)
            {
                Application.DoEvents();
                if (SerializedSensorsSetupInfoList.Count <= i)
                    SerializedSensorsSetupInfoList.Add(new SensorSetupInformationListWrapper());
                if (this.SensorsSetupInfoList != null && this.SensorsSetupInfoList.Count > i)
                    SerializedSensorsSetupInfoList[i].UpdateSetupList(SensorsSetupInfoList[i].SensorSetupInfoList, DataOfTheDay);
            }

            // Merges only the day's events into the staged event list.
            SerializedEventList.UpdateEventInfoList(EventList, DataOfTheDay);
            return true;
        }

        /// <summary>
        /// Переносит данные датчика за указанный день в списки сериализации.
        /// </summary>
        /// <param name="SensorInfo"></param>
        /// <param name="DataOfTheDay"></param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetSensorData(SensorInformation SensorInfo, DateTime DataOfTheDay)
        {
            //Time and Value:
            SerializableDataItem<SensorInformation> SerializedSensorInformation =
                SerializedSensorInfoList.Find(delegate(SerializableDataItem<SensorInformation> CurrentSensorInfo)
                {
                    // The staged item for this sensor is found by comparing its Instance with the
                    // sensor through Equals.
                    return CurrentSensorInfo.Instance.Equals(SensorInfo);
                });

            // Takes the first and last index whose date matches the day. The range between them is
            // copied as a block, which covers that day's samples when the sample times are in
            // ascending order.
            int FirstIndexOfTheDay =
                SensorInfo.SampleTimeArray.FindIndex(delegate(DateTime SampleTime)
                {
                    return SampleTime.Date == DataOfTheDay.Date;
                });
            int LastIndexOfTheDay =
                SensorInfo.SampleTimeArray.FindLastIndex(delegate(DateTime SampleTime)
                {
                    return SampleTime.Date == DataOfTheDay.Date;
                });
            if (FirstIndexOfTheDay >= 0 && FirstIndexOfTheDay <= LastIndexOfTheDay)
            {
                // A sensor not staged yet gets a new item that refers to it and holds copies of
                // that day's times and values.
                if (SerializedSensorInformation == null)
                {
                    SerializedSensorInformation = new SerializableDataItem<SensorInformation>();
                    SerializedSensorInformation.Instance = SensorInfo; // keep reference to original object in memory
                    for (int i = FirstIndexOfTheDay; i <= LastIndexOfTheDay; i++)
                    {
                        SerializedSensorInformation.SerializedTimeArray.Add(SensorInfo.SampleTimeArray[i]);
                        SerializedSensorInformation.SerializedValueArray.Add(SensorInfo.SampleValueArray[i]);
                    }
                    SerializedSensorInfoList.Add(SerializedSensorInformation);
                }
                else
                {
                    // A staged item without times, for example one created on a day with no
                    // samples, just takes the day's block.
                    if (SerializedSensorInformation.SerializedTimeArray.Count == 0)
                    {
                        for (int i = FirstIndexOfTheDay; i <= LastIndexOfTheDay; i++)
                        {
                            SerializedSensorInformation.SerializedTimeArray.Add(SensorInfo.SampleTimeArray[i]);
                            SerializedSensorInformation.SerializedValueArray.Add(SensorInfo.SampleValueArray[i]);
                        }
                    }
                    else
                    {
                        // Merges this day's samples into the samples already loaded from the day's
                        // file, with the same kind of cursor walk as a sorted merge. An earlier
                        // time is inserted, an equal time keeps the stored time and takes the new
                        // value, and a later time moves the cursor on and is compared again.
                        int FirstIndexToUpdate =
                            SerializedSensorInformation.SerializedTimeArray.FindIndex(delegate(DateTime SampleTime)
                            {
                                return SampleTime >= SensorInfo.SampleTimeArray[FirstIndexOfTheDay];
                            });
                        // When every stored time is earlier than the day's first new sample, the
                        // new block is simply appended.
                        if (FirstIndexToUpdate < 0)
                        {
                            for (int i = FirstIndexOfTheDay; i <= LastIndexOfTheDay; i++)
                            {
                                SerializedSensorInformation.SerializedTimeArray.Add(SensorInfo.SampleTimeArray[i]);
                                SerializedSensorInformation.SerializedValueArray.Add(SensorInfo.SampleValueArray[i]);
                            }
                        }
                        else
                        {
                            // For example, stored 10:00 and 10:20 with new 10:00, 10:10, 10:20 and
                            // 10:30 start at cursor 0. 10:00 updates in place, 10:10 is inserted,
                            // 10:20 updates, and 10:30 is appended once the cursor passes the end,
                            // giving 10:00, 10:10, 10:20, 10:30.
                            for (int i = FirstIndexOfTheDay; i <= LastIndexOfTheDay; i++)
                            {
                                if (FirstIndexToUpdate >= SerializedSensorInformation.SerializedTimeArray.Count)
                                {
                                    SerializedSensorInformation.SerializedTimeArray.Add(SensorInfo.SampleTimeArray[i]);
                                    SerializedSensorInformation.SerializedValueArray.Add(SensorInfo.SampleValueArray[i]);
                                    FirstIndexToUpdate++;
                                }
                                else
                                {
                                    if (SerializedSensorInformation.SerializedTimeArray[FirstIndexToUpdate] > SensorInfo.SampleTimeArray[i])
                                    {

                                        SerializedSensorInformation.SerializedTimeArray.Insert
                                            (FirstIndexToUpdate, SensorInfo.SampleTimeArray[i]);
                                        SerializedSensorInformation.SerializedValueArray.Insert
                                            (FirstIndexToUpdate, SensorInfo.SampleValueArray[i]);

                                        FirstIndexToUpdate++;
                                    }
                                    else if (SerializedSensorInformation.SerializedTimeArray[FirstIndexToUpdate] == SensorInfo.SampleTimeArray[i])
                                    {
                                        // Update values, keep times:
                                        SerializedSensorInformation.SerializedValueArray[FirstIndexToUpdate] =
                                            SensorInfo.SampleValueArray[i];
                                        FirstIndexToUpdate++;
                                    }
                                    else
                                    {
                                        FirstIndexToUpdate++;
                                        // Decrementing i means the same new sample is compared
                                        // again with the next stored time.
                                        i--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // On a day with no samples, the sensor still gets a staged item with empty
                    // arrays, so it appears in the day file. Any exception here is swallowed.
                    if (SerializedSensorInformation == null)
                    {
                        SerializedSensorInformation = new SerializableDataItem<SensorInformation>();
                        SerializedSensorInformation.Instance = SensorInfo; // keep reference to original object in memory
                        // The empty item is inserted at the sensor's input number when that index
                        // is in range, which keeps staged entries close to input order. Otherwise
                        // it is appended.
                        if (SerializedSensorInfoList.Count == 0)
                            SerializedSensorInfoList.Add(SerializedSensorInformation);
                        else if (SensorInfo.SensorInput >= 0 && SensorInfo.SensorInput < SerializedSensorInfoList.Count)
                            SerializedSensorInfoList.Insert((int)SensorInfo.SensorInput, SerializedSensorInformation);
                        else
                            SerializedSensorInfoList.Add(SerializedSensorInformation);
                    }
                }
                catch (Exception) { }
            }

            //ExtraTags:
            SerializedSensorInformation =
                SerializedSensorInfoList.Find(delegate(SerializableDataItem<SensorInformation> CurrentSensorInfo)
                {
                    return CurrentSensorInfo.Instance.Equals(SensorInfo);
                });
            // Time stamps are staged with the same day-range search, after looking the staged item
            // up again because it may just have been created.
            FirstIndexOfTheDay =
                SensorInfo.TimeStampArray.FindIndex(delegate(AnnotatedTimeStamp TimeStamp)
                {
                    return TimeStamp.Time.Date == DataOfTheDay.Date;
                });
            LastIndexOfTheDay =
                SensorInfo.TimeStampArray.FindLastIndex(delegate(AnnotatedTimeStamp TimeStamp)
                {
                    return TimeStamp.Time.Date == DataOfTheDay.Date;
                });
            if (FirstIndexOfTheDay >= 0 && FirstIndexOfTheDay <= LastIndexOfTheDay)
            {
                // An item with no staged time stamps simply takes the day's block.
                if (SerializedSensorInformation.SerializedTimeStampArray.Count == 0)
                {
                    for (int i = FirstIndexOfTheDay; i <= LastIndexOfTheDay; i++)
                        SerializedSensorInformation.SerializedTimeStampArray.Add(SensorInfo.TimeStampArray[i]);
                }
                else
                {
                    // Time stamps earlier than one already stored are inserted. A time stamp equal
                    // to the stored one only moves the cursor on, so duplicates are not written
                    // twice; a later one moves the cursor on and is compared again.
                    int FirstIndexToUpdate = SerializedSensorInformation.SerializedTimeStampArray.FindIndex(delegate(AnnotatedTimeStamp TimeStamp)
                    {
                        return TimeStamp.Time >= SensorInfo.TimeStampArray[FirstIndexOfTheDay].Time;
                    });
                    if (FirstIndexToUpdate < 0)
                    {
                        for (int i = FirstIndexOfTheDay; i <= LastIndexOfTheDay; i++)
                        {
                            SerializedSensorInformation.SerializedTimeStampArray.Add(SensorInfo.TimeStampArray[i]);
                        }
                    }
                    else
                    {
                        for (int i = FirstIndexOfTheDay; i <= LastIndexOfTheDay; i++)
                        {
                            if (FirstIndexToUpdate >= SerializedSensorInformation.SerializedTimeStampArray.Count)
                            {
                                SerializedSensorInformation.SerializedTimeStampArray.Add(SensorInfo.TimeStampArray[i]);
                                FirstIndexToUpdate++;
                            }
                            else
                            {
                                if (SerializedSensorInformation.SerializedTimeStampArray[FirstIndexToUpdate].Time > SensorInfo.TimeStampArray[i].Time)
                                {
                                    SerializedSensorInformation.SerializedTimeStampArray.Insert
                                        (FirstIndexToUpdate, SensorInfo.TimeStampArray[i]);

                                    FirstIndexToUpdate++;
                                }
                                else if (SerializedSensorInformation.SerializedTimeStampArray[FirstIndexToUpdate].Time == SensorInfo.TimeStampArray[i].Time)
                                    FirstIndexToUpdate++;
                                else
                                {
                                    FirstIndexToUpdate++;
                                    i--;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Возвращает путь к папке, в которой хранятся данные устройства (файлы данных или текстовые файлы),
        /// при необходимости создавая её. Если создать папку не удалось, используется альтернативный путь.
        /// </summary>
        /// <param name="DataNetDataFilesFolder"></param>
        /// <param name="TryAlternative"></param>
        /// <returns></returns>
        protected String CreateDeviceDataFolder(bool DataNetDataFilesFolder, bool TryAlternative)
        {
            // Same folder resolution as CreateLoggerDataFolderAux, including the single retry with
            // the alternative path; Save<T> and the stream helpers call this method.
            if (!SettingsFile.BaseSettings.PromptLocateFolder)
                return String.Empty;

            string SubPath;
            if (DataNetDataFilesFolder)
            {
                if (TryAlternative)
                {
                    if (SettingsFile.BaseSettings.DataFilesFolderPath == SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "DataNet Data Files\\")
                        return "";
                    if (!SettingsFile.BaseSettings.DisplayedErrorRegardingDataFilesPath)
                    {
                        SettingsFile.BaseSettings.DisplayedErrorRegardingDataFilesPath = true;
                        FloatingMessageForm.ShowMessage(
                            SettingsFile.BaseSettings.GetString("MSG1154") + " " + SettingsFile.BaseSettings.DataFilesFolderPath + " " +
                            SettingsFile.BaseSettings.GetString("MSG1155") + " " + DateTime.Now.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " " +
                            SettingsFile.BaseSettings.GetString("MSG1156"),
                        0);
                    }

                    SettingsFile.BaseSettings.DataFilesFolderPath =
                        SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "Data Files\\";
                    SettingsFile.BaseSettings.SaveSettings();
                }

                SubPath = SettingsFile.BaseSettings.DataFilesFolderPath + SerialNumber.ToString() + "\\";
            }
            else
            {
                if (TryAlternative)
                {
                    if (SettingsFile.BaseSettings.TextDataFilesFolderPath == SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "Text Files\\")
                        return "";
                    if (!SettingsFile.BaseSettings.DisplayedErrorRegardingTextFilesPath)
                    {
                        SettingsFile.BaseSettings.DisplayedErrorRegardingTextFilesPath = true;
                        FloatingMessageForm.ShowMessage(
                            SettingsFile.BaseSettings.GetString("MSG1154") + " " + SettingsFile.BaseSettings.TextDataFilesFolderPath + " " +
                            SettingsFile.BaseSettings.GetString("MSG1155") + " " + DateTime.Now.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " " +
                            SettingsFile.BaseSettings.GetString("MSG1156"),
                            0);
                    }

                    SettingsFile.BaseSettings.TextDataFilesFolderPath =
                        SettingsFile.BaseSettings.AlternativDataFilesFolderPath + "Text Files\\";
                    SettingsFile.BaseSettings.SaveSettings();
                }

                SubPath = SettingsFile.BaseSettings.TextDataFilesFolderPath + SerialNumber.ToString() + "\\";
            }

            // If the Folder doesn't exist we create it
            DirectoryInfo DInfo = new DirectoryInfo(SubPath);

            try
            {
                if (!DInfo.Exists)
                    DInfo.Create();
            }
            catch (Exception)
            {
                if (TryAlternative)
                    return "";

                return CreateDeviceDataFolder(DataNetDataFilesFolder, true);
            }
            return SubPath;
        }

        /// <summary>
        /// Сохраняет данные за указанный день в файл данных и, если это включено в настройках, в текстовый файл.
        /// Описание: Метод Save.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <typeparam name="T">Тип, производный от GenericDevice</typeparam>
        /// <param name="FileDate"></param>
        /// <param name="ErrorString"></param>
        /// <param name="DataFile">Признак сохранения в виде файла данных</param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool Save<T>(DateTime FileDate, String ErrorString, bool DataFile)
            where T : GenericLogger, new()
        {
            // The whole save runs under SaveLock so the staging lists and the SerializableDataFile
            // flag belong to one save at a time.
            lock (this.SaveLock)
            {
                try
                {
                    // Tells GetObjectData to write the day-file lists when DataFile is true, or
                    // the first six live lists otherwise.
                    this.SerializableDataFile = DataFile;

                    ErrorString = "";
                    String CurrentDate = FileDate.Year.ToString() + "-" + FileDate.Month.ToString() + "-" + FileDate.Day.ToString();
                    // An empty folder path, as with prompting disabled, skips both the reload and
                    // the .dat write below but still stages the day.
                    String FolderPath = this.CreateDeviceDataFolder(true, false);
                    String FileName = CurrentDate + ".dat";
                    String OutputFilePath = FolderPath + FileName;

                    if (FolderPath != "")
                    {

                        try
                        {
                            // Clears the staging lists and reloads them from the existing day
                            // file. A failure is only logged, and the day is then written from
                            // scratch.
                            this.InitializeSerializedLists();
                            this.LoadSerialized<T>(OutputFilePath);
                        }
                        catch (Exception E)
                        {
                            GenericDevice.WriteToLog("ERROR GenericLogger Save<T> - " + E.Message);
                        }

                    }

                    // Merges the day's live data into the staging lists before writing.
                    if (this.BeginSerialization(FileDate))
                    {
                        // Always save with UTC 0, to be able to import it after move to new country
                        this.UTCReset = true;

                        if (FolderPath != "")
                        {
                            // Writes the whole logger encrypted to the day file; the flag set
                            // above makes GetObjectData emit the staged day lists.
                            using (IO IO = new IO(OutputFilePath, false))
                            {
                                IO.EncryptAndSerialize<T>((T)this);
                            }
                        }

                        // Text export is optional and uses the staged sensor list, so the text
                        // file holds the same day's rows as the .dat file.
                        if (SettingsFile.BaseSettings.SaveTextDataFiles)
                        {
                            //Save text files:
                            String TextFolderPath = CreateDeviceDataFolder(false, false);

                            if (TextFolderPath != "")
                            {
                                FileName = CurrentDate + ".txt";
                                // The text file is written only when the exporter has at least one
                                // row.
                                DataExporter DataExporterInfo = new DataExporter(this, this.SerializedSensorInfoList, true);
                                if (DataExporterInfo.hasRows())
                                    DataExporterInfo.ExportDataArraysToFile(GetTextFileStreamWriter(FileName));
                            }
                        }

                        // Records the day as having a data file; a day already listed is not added
                        // twice.
                        AddDateToDeviceDataDateArray(FileDate);

                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception E)
                {
                    // Logs the message and stack trace of the exception and of its inner
                    // exception, then returns false.
                    GenericDevice.WriteToLog("Error on saving data file" + GetExceptionDetailedInformationString(E) + "\nInnerException: " + GetExceptionDetailedInformationString(E.InnerException));
                    ErrorString = "ERROR SaveDataFile\n" + E.Message + "\n";
                    return false;
                }
                finally
                {
                    // The flag is cleared even after an exception, so a later serialization
                    // outside Save<T> uses live mode.
                    SerializableDataFile = false;
                }
            }
        }

        private static string GetExceptionDetailedInformationString(Exception e)
        {
            // Returns an empty string for null, so a missing inner exception adds nothing to the
            // log line.
            return (e == null ? "" : "\nMessage = " + e.Message + "\nStackTrace = " + e.StackTrace);
        }

        /// <summary>
        /// Описание: Метод GetDataFileStream.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public Stream GetDataFileStream(String FileName)
        {
            Stream S = null;
            // Tries the normal data folder first and, if opening the file there throws, the
            // alternative folder. The method returns null when both fail.
            String FolderPath = CreateDeviceDataFolder(true, false);
            String FolderPath2 = "";
            if (FolderPath != "")
            {
                try
                {
                    // FileMode.Create truncates an existing file, and FileShare.Read lets other
                    // readers open it while it is being written.
                    S = new FileStream(FolderPath + FileName, FileMode.Create,
                        FileAccess.Write, FileShare.Read);
                }
                catch (Exception)
                {
                    FolderPath2 = CreateDeviceDataFolder(true, true);
                    if (FolderPath2 != "")
                    {
                        try
                        {
                            S = new FileStream(FolderPath2 + FileName, FileMode.Create,
                                FileAccess.Write, FileShare.Read);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // The folder-change message appears once, and only when the alternative folder was
            // actually resolved.
            if (FolderPath2 != "" && !SettingsFile.BaseSettings.DisplayedErrorRegardingDataFilesPath)
            {
                SettingsFile.BaseSettings.DisplayedErrorRegardingDataFilesPath = true;
                FloatingMessageForm.ShowMessage(
                    SettingsFile.BaseSettings.GetString("MSG1154") + " " +
                    FolderPath + " " + SettingsFile.BaseSettings.GetString("MSG1155") + " " +
                    DateTime.Now.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " " +
                    SettingsFile.BaseSettings.GetString("MSG1156"),
                0);
            }

            return S;
        }

        /// <summary>
        /// Описание: Метод GetTextFileStreamWriter.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public StreamWriter GetTextFileStreamWriter(String FileName)
        {
            StreamWriter S = null;
            String FolderPath = CreateDeviceDataFolder(false, false);
            String FolderPath2 = "";
            if (FolderPath != "")
            {
                try
                {
                    // This StreamWriter constructor overwrites an existing file. A failure in the
                    // alternative folder is thrown to the caller, unlike GetDataFileStream, which
                    // returns null.
                    S = new StreamWriter(FolderPath + FileName);
                }
                catch (Exception)
                {
                    FolderPath2 = CreateDeviceDataFolder(false, true);
                    if (FolderPath2 != "")
                    {
                        try
                        {
                            S = new StreamWriter(FolderPath2 + FileName);
                        }
                        catch (Exception E)
                        {
                            throw E;
                        }
                    }
                }
            }
            if (FolderPath2 != "" && !SettingsFile.BaseSettings.DisplayedErrorRegardingTextFilesPath)
            {
                SettingsFile.BaseSettings.DisplayedErrorRegardingTextFilesPath = true;
                FloatingMessageForm.ShowMessage(
                    SettingsFile.BaseSettings.GetString("MSG1154") + " " +
                    FolderPath + " " + SettingsFile.BaseSettings.GetString("MSG1155") + " " +
                    DateTime.Now.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " " +
                    SettingsFile.BaseSettings.GetString("MSG1156"),
                0);
            }

            return S;
        }

        /// <summary>
        /// Добавляет новую дату в DataFilesDatesArray, при условии, что даты еще нет в списке.<br />
        /// Этот метод сравнивает только даты, но не время, т.е. 2009-05-11 16:00 и 2009-05-11 15:00 — это та же самая дата.
        /// Описание: Метод AddDateToDeviceDataDateArray.<br />
        /// Перенято из GenericDevice.<br />
        /// </summary>
        /// <param name="DataDate"></param>
        /// <returns></returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool AddDateToDeviceDataDateArray(DateTime DataDate)
        {
            // Compares by date only, but stores the full DateTime value that was passed in, time
            // of day included.
            if (this.DataFilesDatesArray.Count == 0)
            {
                this.DataFilesDatesArray.Add(DataDate);
                return true;
            }
            else
            {
                if (this.DataFilesDatesArray.Exists(delegate(DateTime CurrentDataDate)
                {
                    return CurrentDataDate.Date == DataDate.Date;
                })) return false;
                else
                {
                    this.DataFilesDatesArray.Add(DataDate);
                    return true;
                }
            }
        }
        #endregion Methods
    }
}
