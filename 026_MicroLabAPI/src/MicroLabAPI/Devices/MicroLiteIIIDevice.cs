/*
 * Models a USB HID data logger, recognized by a fixed vendor/product pair, on top of
 * MicroLogDevice. It adds firmware-version gates, a choice of memory size and the set of external
 * sensor types this model offers. The static constructor builds shared sensor descriptors once,
 * and every instance hands them out. When status arrives, the memory size reported by the status
 * opcode is copied into MemorySize. DefaultSetup then writes that size into the SetMemorySize
 * opcode, and Setup requests the set-memory-size operation before the base setup runs.
 */
using DataNetBase.Sensors;
using MicroLabAPI.Forms;
using MicroLabAPI;
using MicroLabAPI.Forms.ML2;
using MicroLabAPI.OpCodes;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using UsbLibrary;
using DataNetBase.Devices;
using DataNetBase.Defintions;
using System.Drawing;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.Settings;

namespace MicroLabAPI.Devices
{
    [Serializable()]
    public class MicroLiteIIIDevice : MicroLogDevice, ISerializable
    {
        #region private Members

        /// <summary>
        /// Built once in the static constructor. PT100 can be reached through GetBySensorType but
        /// is left out of the Sensors array.
        /// </summary>
        protected static readonly SensorInformation Current4_20mA, Voltage0_10V, NTC, PT100;
        protected static readonly SensorInformation[] Sensors;

        #endregion private Members

        #region Public Constants

        /// <summary>
        /// Vendor and product ids checked by GetDeviceType, with the HID interface class GUID.
        /// </summary>
        protected static readonly DeviceDescription _DeviceID = new DeviceDescription
             (0x10C4, 0xEA70, Win32Usb.HIDGuid);

        public static uint SerialNumberProductionIndex;

        #endregion Public Constants

        #region ShareMethods

        /// <summary>
        /// Gives the concrete class type without needing an instance.
        /// </summary>
        public static Type Type
        {
            get { return typeof(MicroLiteIIIDevice); }
        }

        #endregion

        #region Protected/Private Properties

        /// <summary>
        /// True only when the connected device runs firmware below 1.0 and the image held by the
        /// FirmwareUpload opcode is above 1.0. For example, device 0.86 with image 1.01 gives true.
        /// An exception while reading either version gives false, so no notification is raised.
        /// </summary>
        protected override bool requiresFWUpdateNotification
        {
            get
            {
                try
                {
                    return FirmwareVersion < 1f && OpCodes.FirmwareUpload.FirmwareVersion > 1f;
                }
                catch
                {
                    return false;
                }
            }
        }

        public override bool SupportsYuvalV1
        {
            get { return FirmwareVersion >= 1f; }
        }

        /// <summary>
        /// Firmware 1.01 or later reports 1.0 as the oldest threshold, anything earlier reports
        /// 0.0.
        /// </summary>
        public override Version ThresholdOldestFW => FirmwareVersion >= 1.01f ? new Version(1, 0) : new Version(0, 0);

        /// <summary>
        /// The 1.01 threshold also gates ShowMinMax and LEDOnAlarmMode in UnitFunctionalities.
        /// </summary>
        public override bool SupportsYuvalV2
        {
            get { return FirmwareVersion >= 1.01f; }
        }

        #endregion

        #region Public properties

        public static string staticFirmwareDeviceName => "MicroLite III";

        public override float SupportedFirmwareVersion => 0.86f;

        /// <summary>
        /// Compares the full version object, so 0.0.79 gives false and 0.0.80 or later gives true.
        /// </summary>
        public override bool SupportsAveraging => FullFirmwareVersion >= new Version("0.0.80");

        public override bool DeviceSupportsBoomerang => true;

        protected override bool HasFirmwareBuild => FirmwareVersion >= 1f;

        public override Version MinimumFirmwareForBoomerang => new Version(0, 0, 67);

        /// <summary>
        /// Only production or support mode makes external sensors selectable, which changes what
        /// LegitExternalSensorType accepts.
        /// </summary>
        public override bool ExternalSensorSelectable => SettingsFile.BaseSettings.ProductionMode || SettingsFile.BaseSettings.SupportMode;

        public override Image DeviceOfflineImage => MicroLabAPI.Properties.Resources.MicroLite_map_new_dis;

        public override Image DeviceOnlineImage => MicroLabAPI.Properties.Resources.MicroLite_map_new;

        public override bool TimeStampEnabled => true;

        public override int TreeViewImageIndex => TreeViewImageKey.Key;

        public static ImageKey TreeViewImageKey => new ImageKey(14, Properties.Resources.MicroLiteTree);

        #endregion Public properties

        #region Properties

        public static UsbLibrary.DeviceDescription DeviceID => _DeviceID;

        public override string FirmwareDeviceName => staticFirmwareDeviceName;

        /// <summary>
        /// Joins the name found for DeviceType with the memory size name. Any exception, such as a
        /// failed lookup or an unset MemorySize, returns the localized MSG1715 string instead.
        /// </summary>
        public override string DeviceTypeName
        {
            get
            {
                try
                {
                    return DeviceTypes.Names[DeviceType] + " " + MemorySize.Name;
                }
                catch
                {
                    return SettingsFile.BaseSettings.GetString("MSG1715");
                }
            }
        }

        /// <summary>
        /// Starts from the base list and adds TestMode only in production mode. StopOnKeyPress and
        /// MemorySize are always added, and the min/max and LED alarm options only on firmware 1.01
        /// or later. DeepSleep is removed last, so this model never offers it even if base lists
        /// it; List.Remove does nothing when it is absent.
        /// </summary>
        public override MicroXDevice.UnitFunctionalityEnum[] UnitFunctionalities
        {
            get
            {
                List<MicroXDevice.UnitFunctionalityEnum> functionalities = new List<MicroXDevice.UnitFunctionalityEnum>();
                functionalities.AddRange(base.UnitFunctionalities);

                if (SettingsFile.BaseSettings.ProductionMode == true)
                {
                    functionalities.Add(MicroXDevice.UnitFunctionalityEnum.TestMode);
                }

                functionalities.Add(MicroXDevice.UnitFunctionalityEnum.StopOnKeyPress);
                functionalities.Add(MicroXDevice.UnitFunctionalityEnum.MemorySize);
                if(SupportsYuvalV2)
                {
                    functionalities.Add(MicroXDevice.UnitFunctionalityEnum.ShowMinMax);
                    functionalities.Add(MicroXDevice.UnitFunctionalityEnum.LEDOnAlarmMode);
                }
                functionalities.Remove(MicroXDevice.UnitFunctionalityEnum.DeepSleep);


                return functionalities.ToArray();
            }
        }
        /// <summary>
        /// Offers exactly two capacities, 8000 and 32000 samples, as a new array on each read.
        /// </summary>
        public override MemorySizeInfo[] AvailableMemorySizes => new List<MemorySizeInfo> {
            new MemorySizeInfo(MemorySizeEnum.Memory_8000, MemorySizeEnum.Memory_8000.ToString(), 8000),
            new MemorySizeInfo(MemorySizeEnum.Memory_32000, MemorySizeEnum.Memory_32000.ToString(), 32000)
        }.ToArray(); 

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, before the class is first used. It creates each descriptor from the system
        /// sensor list, so all instances share the same objects.
        /// </summary>
        static MicroLiteIIIDevice()
        {
            Current4_20mA = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Current_4_20mA_Sensor]);
            Voltage0_10V = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Voltage_0_10V_Sensor]);
            NTC = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.NTC_Sensor]);
            PT100 = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.PT100]);

            Sensors = new SensorInformation[]{
                Current4_20mA,
                Voltage0_10V,
                NTC
            };
        }

        public MicroLiteIIIDevice() : base() { }

        public MicroLiteIIIDevice(string UID)
             : base(UID)
        {
        }

        /// <summary>
        /// Binds the setup form wrapper to this device and its UID.
        /// </summary>
        protected override void CustomInitialization()
        {
            SetupForm = new SetupWrapper(UID, this);
        }

        public MicroLiteIIIDevice(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator)
        {
        }

        #endregion

        #region Private Methods

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns this class when the pair matches and null otherwise, meaning the ids belong to
        /// another model.
        /// </summary>
        public static Type GetDeviceType(uint VID, uint PID)
        {
            if (DeviceID.Matches(VID, PID))
            {
                return MethodInfo.GetCurrentMethod().DeclaringType;
            }
            else
            {
                return null;
            }
        }

        protected override void OnStatusArrived()
        {
            // Taken from the status reply before base handling, so base code and any later setup
            // see the size the device reported.
            MemorySize = OpCodes.Status2.MemorySizeObject;

            base.OnStatusArrived();
        }

        protected override APIResult DefaultSetup(SensorInformation SensorInfo)
        {
            // Memory Size
            (OpCodes.SetMemorySize as MicroLabAPI.OpCodes.EC8xx.SetMemorySize).MemorySize = MemorySize.Type;

            // The comment is loaded into the setup opcode here, before base setup runs with it.
            OpCodes.Setup.Comment = Comment;

            return base.DefaultSetup(SensorInfo);
        }

        public override APIResult Setup()
        {
            // Memory size is requested first, then the base setup sequence follows.
            InvokeOpCode(GenericOpCodeEnum.SetMemorySize);
            return base.Setup();
        }

        public override APIResult SetMemorySize(OpCodeInvokerArgs args)
        {
            // Returns OK without checking what Run produced.
            OpCodes.SetMemorySize.Run();

            return APIResult.OK;
        }

        /// <summary>
        /// Maps each external type to the system type of the same name. Anything else becomes None.
        /// </summary>
        public override SensorTypeEnum ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum SensorType)
        {
            switch (SensorType)
            {
                case ExternalSensorTypeEnum.Current_4_20mA_Sensor: return SensorTypeEnum.Current_4_20mA_Sensor;
                case ExternalSensorTypeEnum.NTC_Sensor: return SensorTypeEnum.NTC_Sensor;
                case ExternalSensorTypeEnum.PT100: return SensorTypeEnum.PT100;
                case ExternalSensorTypeEnum.Voltage_0_10V_Sensor: return SensorTypeEnum.Voltage_0_10V_Sensor;
                default: return SensorTypeEnum.None;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Unlike ConvertFromLocalSensorTypeEnum, an unrecognized value does not yield none. It
        /// falls back to the 4-20 mA descriptor.
        /// </summary>
        public override SensorInformation GetBySensorType(ExternalSensorTypeEnum value)
        {
            switch (value)
            {
                case ExternalSensorTypeEnum.Current_4_20mA_Sensor:
                    return Current4_20mA;
                case ExternalSensorTypeEnum.NTC_Sensor:
                    return NTC;
                case ExternalSensorTypeEnum.Voltage_0_10V_Sensor:
                    return Voltage0_10V;
                case ExternalSensorTypeEnum.PT100:
                    return PT100;
            }
            return Current4_20mA;
        }

        public override void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo
                           , bool ExternalSensorActive
                           , WorkerDelegate AlarmDelayWorker_DoWork)
        {
            // A fresh descriptor is made per call, wired to the given alarm-delay worker.
            // FillInExternalSensor then applies this device's state and the active flag.
            SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Voltage_0_10V_Sensor], AlarmDelayWorker_DoWork);
            MicroXDevice.FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
        }

        public override void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo
                               , bool ExternalSensorActive
                               , WorkerDelegate AlarmDelayWorker_DoWork)
        {
            SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Current_4_20mA_Sensor], AlarmDelayWorker_DoWork);
            MicroXDevice.FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
        }

        public override void AddExternalNTCSensor(out SensorInformation SensorInfo)
        {
            // Takes the active flag from the last status opcode and uses this instance's own
            // alarm-delay worker.
            AddExternalNTCSensor(out SensorInfo, OpCodes.Status.ExternalSensorActive, new WorkerDelegate(AlarmDelayWorker_DoWork));
        }

        public override void AddExternalNTCSensor(out SensorInformation SensorInfo,
                                        bool ExternalSensorActive,
                                        WorkerDelegate AlarmDelayWorker_DoWork)
        {
            SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.NTC_Sensor], AlarmDelayWorker_DoWork);
            MicroXDevice.FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
        }

        public override SensorInformation[] GetStaticSensors()
        {
            // Hands out the shared static array itself, so a change made by one caller is seen by
            // every device of this class.
            return Sensors;
        }

        /// <summary>
        /// In production or support mode, only 4-20 mA and 0-10 V are accepted. Otherwise the only
        /// accepted type is that of SensorInfoList entry 2, which needs at least three entries in
        /// that list.
        /// </summary>
        public override bool LegitExternalSensorType(SensorTypeEnum sensorTypeEnum)
        {
            if (ExternalSensorSelectable)
            {
                return sensorTypeEnum == SensorTypeEnum.Current_4_20mA_Sensor
                 || sensorTypeEnum == SensorTypeEnum.Voltage_0_10V_Sensor;
            }
            
            return sensorTypeEnum == SensorInfoList[2].SensorType;
        }        
        #endregion Public Methods

        /// <summary>
        /// Deserialization constructor; all restored state is read by the base class.
        /// </summary>
        public MicroLiteIIIDevice(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }
    }
}
