using System;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using MicroLabAPI.Definitions.EC8xx;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    /// <summary>
    /// The setup/status record of a logger: what the setup report sends and what a status reply
    /// fills. Each protocol lays the fields out in its reports through the Populate steps.
    /// </summary>
    [Serializable]
    public abstract class Setup : OpCode
    {
        public enum LCDConfigurationEnum : byte
        {
            AlwaysOn = 0,
            OnFor30Sec = 1,
            OnFor60Sec = 2,
            OnFor120Sec = 3,
        }

        [Flags]
        public enum RedLEDConfigurationEnum : byte
        {
            None = 0x00,
            BlinkOnInternalTemperatureAlarm = 0x01,
            BlinkOnInternalHumidityAlarm = 0x02,
            BlinkOnExternalSensorAlarm = 0x04,
        }

        [Flags]
        public enum GreenLEDConfigurationEnum : byte
        {
            None = 0x00,
            BlinkOnNormal = 0x10,
        }

        [field: NonSerialized]
        public event OnStatusArrivedDelegate OnStatusArrivedEvent;

        public Alarm InternalTemperatureAlarm;
        public Alarm InternalHumidityAlarm;
        public Alarm DewPointAlarm;
        public Alarm ExternalSensorAlarm;
        public SystemSensorInformation ExternalSensorInfo;

        protected string _SN = string.Empty;
        protected string _Comment = string.Empty;

        public Setup(MicroXDevice deviceInfo, ProtocolTypeEnum ProtocolType)
            : base(deviceInfo, ProtocolType)
        {
        }

        #region Properties
        public virtual string SN
        {
            get { return _SN; }
            set { _SN = value; }
        }

        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        public bool RunMode { get; set; }
        public bool CyclicMode { get; set; }
        public bool PushRun { get; set; }
        public bool Fahrenheit { get; set; }
        public bool StopOnKeyPress { get; set; }
        public bool TestMode { get; set; }
        public bool StopOnDisconnect { get; set; }
        public bool BoomerangActive { get; set; }
        public bool DeepSleepMode { get; set; }
        public bool UnitRequiresSetup { get; set; }
        public bool MemoryFull { get; set; }
        public bool IncludeCalibration { get; set; }

        public bool InternalTemperatureSensorActive { get; set; }
        public bool InternalHumiditySensorActive { get; set; }
        public bool ExternalSensorActive { get; set; }
        public bool DisplayDewPoint { get; set; }
        public byte AveragePoints { get; set; }

        public ExternalSensorTypeEnum ExternalSensorType { get; set; }
        public ExternalSensorUnitEnum ExternalSensorUnitCode { get; set; }
        public bool UserDefined { get; set; }

        /// <summary>
        /// True when the external sensor measures a temperature (its alarms then follow °C/°F).
        /// </summary>
        public bool IsExternalSensorTemperature
        {
            get
            {
                switch ((ExternalSensorTypeEnum)((byte)ExternalSensorType & 0x0F))
                {
                    case ExternalSensorTypeEnum.NTC:
                    case ExternalSensorTypeEnum.PT100:
                    case ExternalSensorTypeEnum.ExternalTemperature:
                        return !UserDefined;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The external sensor as the sensor type of the base library, as the logger's family
        /// maps it.
        /// </summary>
        public SensorTypeEnum StandardizedExternalSensorType
        {
            get { return deviceInfo.ConvertFromLocalSensorTypeEnum(ExternalSensorType); }
        }

        public LCDConfigurationEnum LCDConfiguration { get; set; }
        public RedLEDConfigurationEnum RedLEDConfiguration { get; set; }
        public GreenLEDConfigurationEnum GreenLEDConfiguration { get; set; }
        public bool LEDBlinkOnInternalTemperatureAlarm { get; set; }
        public bool LEDBlinkOnInternalHumidityAlarm { get; set; }
        public bool LEDBlinkOnExternalSensorAlarm { get; set; }
        public bool RedLEDBlinkOnNormalized { get; set; }
        public bool EnableLEDOnAlarm { get; set; }
        public bool ShowMinMax { get; set; }
        public bool ShowPast24HMinMax { get; set; }

        public ushort Interval { get; set; }
        public ushort AlarmDelay { get; set; }
        public ushort AlarmDuration { get; set; }

        public Time CurrentTime { get; set; }
        public bool TimerRunEnabled { get; set; }
        public Time TimerRunTime { get; set; }

        /// <summary>
        /// Hours from UTC as one byte (negative offsets are kept in two's complement).
        /// </summary>
        public byte UTC { get; set; }

        public string UTCString
        {
            get
            {
                int hours = (sbyte)UTC;
                return "UTC" + (hours >= 0 ? "+" : "") + hours.ToString();
            }
        }

        public DeviceTypes.Enums DeviceType { get; set; }
        public float FirmwareVersion { get; set; }
        public byte FWRevision { get; set; }
        public byte PCBAssembly { get; set; }
        public byte PCBVersion { get; set; }
        public uint MinimumRequiredFWVersion { get; set; }
        public byte BatteryLevel { get; set; }

        public MemorySizeEnum MemorySize { get; set; }

        public virtual MemorySizeInfo MemorySizeObject
        {
            get { return new MemorySizeInfo(MemorySize); }
        }
        #endregion Properties

        protected void OnStatusArrived(Setup status)
        {
            OnStatusArrivedEvent?.Invoke();
        }

        /// <summary>
        /// Averaging is sent one lower to loggers that count it from zero.
        /// </summary>
        protected int getAverageOffset()
        {
            if (deviceInfo.IdentificationStage == IdentificationStages.Identified && !deviceInfo.SupportsMivaraV2)
                return 1;
            return 0;
        }

        #region Populate steps (each protocol lays out its own)
        protected virtual void PopulateStatus(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateSetup(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateTime(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateExternalSensorStatus(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateLCDnLEDConfiguration(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateInterval(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateAlarms(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateAlarmInfo(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateAlarmsAux(ref int Index, ref Alarm AlarmValue, int SensorIndex) { throw new NotSupportedException(); }
        protected virtual void PopulateFirmwareVersion(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateTimerStatus(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateBatteryLevel(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateGainOffset(ref int Index) { throw new NotSupportedException(); }
        protected virtual void PopulateDefinedSensor(ref int Index) { throw new NotSupportedException(); }
        #endregion
    }
}
