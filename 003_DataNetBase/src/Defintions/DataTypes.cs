using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using DataNetBase.Devices;

namespace DataNetBase.Defintions
{
    /// <summary>Kind of a PicoLite II time stamp (the two top bits of its flag byte).</summary>
    [Serializable]
    public enum PicoLite2TimeStampTypeEnum
    {
        NoTimeStamp = 0,
        Button1TimeStamp = 1,
        TimeStampFromEvent = 2,
    }

    [Serializable]
    public enum TimeStampTypeEnum
    {
        NoTimeStamp = 0,
    }

    /// <summary>A marked moment of a sensor: its time, the value then and a comment.</summary>
    [Serializable]
    public class AnnotatedTimeStamp
    {
        public DateTime Time { get; set; }
        public float Value { get; set; }
        public string Comment { get; set; }
        public PicoLite2TimeStampTypeEnum TimeStampType { get; set; }

        public AnnotatedTimeStamp(DateTime Time, float Value, string Comment)
        {
            this.Time = Time;
            this.Value = Value;
            this.Comment = Comment;
        }

        public AnnotatedTimeStamp(DateTime Time, float Value) : this(Time, Value, "") { }

        public AnnotatedTimeStamp(DateTime Time, float Value, PicoLite2TimeStampTypeEnum TimeStampType) : this(Time, Value, "")
        {
            this.TimeStampType = TimeStampType;
        }

        /// <summary>A copy moved by the given hours.</summary>
        public AnnotatedTimeStamp AddHours(int Hours)
        {
            AnnotatedTimeStamp Moved = (AnnotatedTimeStamp)MemberwiseClone();
            Moved.Time = Time.AddHours(Hours);
            return Moved;
        }
    }

    /// <summary>An image of the device tree with its key.</summary>
    public class ImageKey
    {
        public int Key { get; set; }
        public Image Image { get; set; }

        public ImageKey(int Key, Image Image)
        {
            this.Key = Key;
            this.Image = Image;
        }
    }

    [Serializable]
    public enum MemorySizeEnum
    {
        Unknown, MEM_UNKNOWN = Unknown,
        _8K, _32K, K8000, K32000, S8000, S32000, Kbytes_8000, Kbytes_32000, Kbytes_52000,
        Memory_8000, Memory_32000, MemorySize8000, _BLU_CF1_8000, _BLU_CF1_32000, BT06,
    }

    /// <summary>Memory of a logger: its kind, a name to show and the number of samples it holds.</summary>
    [Serializable]
    public class MemorySizeInfo
    {
        public MemorySizeEnum Type { get; set; }
        public string Name { get; set; }
        public int Size { get; set; }

        public MemorySizeInfo(MemorySizeEnum Type) : this(Type, Type.ToString().TrimStart('_'), 0) { }

        public MemorySizeInfo(MemorySizeEnum Type, string Name, int Size)
        {
            this.Type = Type;
            this.Name = Name;
            this.Size = Size;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Time of a sample read from a phone data file.</summary>
    [Serializable]
    public class LoggerTime
    {
        public int year, month, day, hour, minute, second;

        public LoggerTime(DateTime Time)
        {
            year = Time.Year; month = Time.Month; day = Time.Day;
            hour = Time.Hour; minute = Time.Minute; second = Time.Second;
        }
    }

    /// <summary>
    /// Readings of a logger brought in from a phone: the sample times (LoggerTime) and, per
    /// sensor that was active, one value (double) for each time.
    /// </summary>
    [Serializable]
    public class MobileDataFile
    {
        public ArrayList sampleTimeArray = new ArrayList();
        public ArrayList temperatureSamples = new ArrayList();
        public ArrayList humiditySamples = new ArrayList();
        public ArrayList externalSamples = new ArrayList();

        public bool TemperatureActive { get; set; }
        public bool HumidityActive { get; set; }
        public bool ExternalActive { get; set; }
    }
}

namespace DataNetBase.Devices
{
    /// <summary>
    /// The setup of a device at one moment. The device modules derive their own setup
    /// information from it (GenericDevice.CreateSetupInformationInstance).
    /// </summary>
    [Serializable]
    public abstract class GenericDeviceSetupInformation : BasicSetupInformation
    {
        public uint SerialNumber { get; set; }
        public string DeviceName { get; set; }

        protected GenericDeviceSetupInformation() { }

        protected GenericDeviceSetupInformation(GenericDevice DeviceInfo)
        {
            SerialNumber = DeviceInfo.SerialNumber;
            DeviceName = DeviceInfo.Comment;
        }

        protected GenericDeviceSetupInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            try
            {
                SerialNumber = (uint)info.GetValue("SerialNumber", typeof(uint));
                DeviceName = (string)info.GetValue("DeviceName", typeof(string));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR GenericDeviceSetupInformation - " + e.Message);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
            info.AddValue("SerialNumber", SerialNumber, typeof(uint));
            info.AddValue("DeviceName", DeviceName, typeof(string));
        }
    }

    /// <summary>Shared behaviour of the setup-history lists (device and sensors): kept in SetupTime order.</summary>
    static class SetupList
    {
        /// <summary>
        /// Merges the setups of Source into Target: all of them for DateTime.MinValue, otherwise only
        /// those of that calendar day. A setup already there (same SetupTime) is not added twice.
        /// </summary>
        public static void Update<T>(List<T> Target, List<T> Source, DateTime FilterForDay) where T : BasicSetupInformation
        {
            if (Source == null)
                return;
            foreach (T SetupInfo in Source)
            {
                if (SetupInfo == null || (FilterForDay != DateTime.MinValue && SetupInfo.SetupTime.Date != FilterForDay.Date))
                    continue;
                if (Target.Exists(x => x.SetupTime == SetupInfo.SetupTime))
                    continue;
                int Index = Target.FindLastIndex(x => x.SetupTime < SetupInfo.SetupTime);
                Target.Insert(Index + 1, SetupInfo);
            }
        }

        /// <summary>
        /// Two setups are the same when every value they serialize, except SetupTime, is equal.
        /// </summary>
        public static bool Same(BasicSetupInformation First, BasicSetupInformation Second)
        {
            if (First == null || Second == null || First.GetType() != Second.GetType())
                return false;
            Dictionary<string, object> FirstValues = Values(First);
            Dictionary<string, object> SecondValues = Values(Second);
            return FirstValues.Count == SecondValues.Count &&
                FirstValues.All(v => SecondValues.ContainsKey(v.Key) && Equals(v.Value, SecondValues[v.Key]));
        }

        private static Dictionary<string, object> Values(BasicSetupInformation SetupInfo)
        {
            SerializationInfo info = new SerializationInfo(SetupInfo.GetType(), new FormatterConverter());
            SetupInfo.GetObjectData(info, new StreamingContext(StreamingContextStates.All));
            Dictionary<string, object> Result = new Dictionary<string, object>();
            foreach (SerializationEntry Entry in info)
                if (Entry.Name != "SetupTime")
                    Result[Entry.Name] = Entry.Value;
            return Result;
        }
    }

    /// <summary>Setup history of a device.</summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GenericDeviceSetupInformationListWrapper
    {
        public List<GenericDeviceSetupInformation> DeviceSetupInfoList { get; set; }

        public GenericDeviceSetupInformationListWrapper()
        {
            DeviceSetupInfoList = new List<GenericDeviceSetupInformation>();
        }

        public void UpdateSetupList(List<GenericDeviceSetupInformation> SourceList, DateTime FilterForDay)
        {
            SetupList.Update(DeviceSetupInfoList, SourceList, FilterForDay);
        }

        /// <summary>Adds the logger's current setup unless it equals the last one kept.</summary>
        public bool AddDeviceSetupInfoIfSetupWasChanged(GenericLogger LoggerInfo)
        {
            GenericDeviceSetupInformation SetupInfo = LoggerInfo.CreateSetupInformationInstance();
            if (DeviceSetupInfoList.Count > 0 && SetupList.Same(DeviceSetupInfoList[DeviceSetupInfoList.Count - 1], SetupInfo))
                return false;
            DeviceSetupInfoList.Add(SetupInfo);
            return true;
        }

        public void AddDeviceSetupInfoAnyway(GenericLogger LoggerInfo)
        {
            DeviceSetupInfoList.Add(LoggerInfo.CreateSetupInformationInstance());
        }
    }

    /// <summary>Setup history of one sensor.</summary>
    [Serializable]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SensorSetupInformationListWrapper : IEnumerable<SensorSetupInformation>
    {
        public List<SensorSetupInformation> SensorSetupInfoList { get; set; }

        public SensorSetupInformationListWrapper()
        {
            SensorSetupInfoList = new List<SensorSetupInformation>();
        }

        public void UpdateSetupList(List<SensorSetupInformation> SourceList, DateTime FilterForDay)
        {
            SetupList.Update(SensorSetupInfoList, SourceList, FilterForDay);
        }

        /// <summary>Adds the sensor setup unless it equals the last one kept (SensorSetupInformation.SameSetupInfo).</summary>
        public bool AddSensorSetupInfoIfSetupWasChanged(SensorSetupInformation SensorSetupInfo)
        {
            if (SensorSetupInfoList.Count > 0 && SensorSetupInfoList[SensorSetupInfoList.Count - 1].SameSetupInfo(SensorSetupInfo))
                return false;
            SensorSetupInfoList.Add(SensorSetupInfo);
            return true;
        }

        public IEnumerator<SensorSetupInformation> GetEnumerator()
        {
            return SensorSetupInfoList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
