/*
 * Abstract base for a family of data loggers that turns UI actions into device commands and device
 * replies into sensor data. Public methods such as Run, Stop, Setup and Download go through
 * InvokeOpCode, and InvokeOpCodeAux pairs each generic opcode with a send method and an ack method
 * on the shared OpCodes list. Status arrivals feed OnStatusArrived and the Populate methods, and
 * readings pass through AddSensorReading and the alarm-delay worker. Calibration gain and offset
 * are computed before CreateCalibrationCommands sends them. A static thread drains the autosetup
 * queue, and firmware updates run external command-line tools and parse their output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AuxiliaryLibrary.MathLib;
using DataNetBase;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Forms;
using DataNetBase.OpCodes;
using DataNetBase.Report;
using DataNetBase.Sensors;
using MicroLabAPI.Communication;
using MicroLabAPI.Devices;
using MicroLabAPI.Forms;
using MicroLabAPI.Forms.Common;
using MicroLabAPI.Forms.Common.Calibration;
using MicroLabAPI.Forms.Common.Firmware;
using MicroLabAPI.OpCodes;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Properties;
using MicroLabAPI.Sensors;
using MicroLabAPI.Settings;
using MicroLabAPI.SetupInformation;

namespace MicroLabAPI.Devices
{
    [Serializable]
    public abstract partial class MicroXDevice : GenericLogger, ISerializable, IDisposable

    {
        /// <summary>
        /// Devices waiting for an automatic setup. The background thread started in the static
        /// constructor polls this queue in processAutosetupQueue and dequeues one device at a time.
        /// The queue is static, so it is shared by every device object.
        /// </summary>
        private static Queue<MicroXDevice> autosetupQueue = new Queue<MicroXDevice>();
        /// <summary>
        /// Static, so only one device at a time is marked here. SetDFUAcked sets it to the device
        /// whose DFU command was acknowledged, and each DFU update method clears it to null at its
        /// start.
        /// </summary>
        public static MicroXDevice activeUpdateDevice = null;

        private System.Windows.Forms.Timer firmwareUpdateTimer = null;
        /// <summary>
        /// Static flag shared by all devices. It is raised at the start of each DFU update method
        /// and lowered by the matching Finish method on every exit path, whether the update
        /// succeeds or fails.
        /// </summary>
        public static bool inDfuFwUpdate = false;
        public int DeviceObjectID = 0;
        public static int gDesviceObjectID = 0;
        #region Enums

        /// <summary>
        /// Explicit values start at 1. CurrentConnectionType decides whether LogOutgoing also
        /// copies outgoing bytes into the persistent log file, which it does only for USB.
        /// </summary>
        public enum ConnectionTypeEnum
        {
            USB = 1,
            BLE = 2,
            WiFi = 3,
        }

        /// <summary>
        /// Members are tested with UnitHasFunctionality, which looks them up in the
        /// UnitFunctionalities array that each concrete device supplies.
        /// </summary>
        public enum UnitFunctionalityEnum
        {
            CyclicRun,
            PushToRun,
            StopOnKeyPress,
            StopOnDisconnect,
            TimerRun,
            TestMode,
            MemorySize,
            ShowMinMax,
            DeepSleep,
            LEDOnAlarmMode,
            PushToRunDelay,
        };

        #endregion

        #region Constants
        public const int WAIT_FOR_EMPTY_QUEUE = 100;

        public const int LOW_BATTERY_LEVEL = 25;
        public const int MED_BATTERY_LEVEL = 50;
        public const int HIGH_BATTERY_LEVEL = 100;
        public const int NAN_BATTERY_LEVEL = 255;
        #endregion

        #region Strings
        /// <summary>
        /// Static readonly strings are read from settings once, when the type is first initialized.
        /// A language change made after that point is not reflected in these values.
        /// </summary>
        public static readonly string LOW_BATTERY_LEVEL_STRING = MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG362");
        public static readonly string HIGH_BATTERY_LEVEL_STRING = MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG364");

        /// <summary>
        /// Five localized strings, the same count as the members of SetupStatusEnum. They are read
        /// once at type initialization, like the battery strings above.
        /// </summary>
        public static string[] SetupStatuses = { MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1374"), MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1375"), MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1376"), MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1377"), MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1378") };
        #endregion
        
        public bool _IgnoreDownload;
        public bool _SupportsPushToRunDelay;

        /// <summary>
        /// Progress dialog shown by ProcessCalibrationRequest. The calibration callback
        /// waitForCalibrationToComplete later marks it as succeeded or failed.
        /// </summary>
        ProcessingRequest processingRequest;

        #region Properties

        #region Protected

        #region Fields

        /// <summary>
        /// Guards the one-time creation of OpenMultiSetupDialogHandler in Initialize(), so the same
        /// delegate instance is used for both subscribing and unsubscribing.
        /// </summary>
        protected bool Initialized = false;
        /// <summary>
        /// Null means no size was set; the MemorySize property then falls back to the first entry
        /// of AvailableMemorySizes.
        /// </summary>
        protected MemorySizeInfo memorySize;
        /// <summary>
        /// Cleared by Dispose, so a device object that is later reused starts again as not
        /// initialized.
        /// </summary>
        protected bool onDeviceInitializedRan = false;

        /// <summary> Set to true if logger has been downloaded with current setup; </summary>
        protected bool Downloaded = false;

        protected readonly System.Threading.ManualResetEvent getCalibrationMRE = new ManualResetEvent(false);

        public bool FirmwareUploadAckReceived = false;

        /// <summary>
        /// The device's command list and status cache. Most members dereference it without a null
        /// check, Initialize(UID, SendDelegate, ...) throws when it is null, and Setup(OpCodeList,
        /// bool) swaps it for a freshly loaded list.
        /// </summary>
        public MicroLabAPI.OpCodes.OpCodeList OpCodes;
        /// <summary>
        /// The Disposed property reports true exactly when this is null, and Dispose sets it to
        /// null.
        /// </summary>
        protected GenericSetup SetupForm;
        protected Forms.Common.Calibration.CalibrationForm CalibrationDialog;
        #endregion

        #region Methods
        #region Abstract

        /// <summary>
        /// Setup(serialNumber, setupPath, runAfterSetup) creates this type with
        /// Activator.CreateInstance, passing the device as the single argument, so the type needs a
        /// constructor that accepts it.
        /// </summary>
        public abstract Type GetOpCodeListClass { get; }
        public abstract System.Version ThresholdOldestFW { get; }
        public abstract bool SupportsAveraging { get; }
        /// <summary>
        /// Compared with FullFirmwareVersion in FWSupportsBoomerang; firmware at or above this
        /// version counts as supporting the feature.
        /// </summary>
        public abstract Version MinimumFirmwareForBoomerang { get; }
        public abstract ProtocolTypeEnum Protocol { get; }

        /// <summary>
        /// Passed as the send delegate to OpCodes.Initialize when a new opcode list is installed,
        /// so every outgoing command report ends up here.
        /// </summary>
        public abstract void Send(byte[] report);

        /// <summary>Called by "OnStatusArrived" when device is in "processing calibration request" state, or if ResetCalibration() has been called. 
        /// This call will make the device begin the calibration sensor process. </summary>    
        protected abstract APIResult UpdateCalibration();

        /// <summary> when this function is called, it creates and sends an array of OpCodes using an optional NewCalibrationParameter </summary>
        /// <param name="calibrationParameterInfo"></param>    
        /// <param name="run">Parameter to run or not run the device</param>    
        /// <param name="parent">The form itself.</param>        
        /// <param name="msgs">Informative messages for the calibration progress bar.</param>        
        protected abstract APIResult CreateCalibrationCommands(CalibrationParameters calibrationParameterInfo, bool run, System.Windows.Forms.Form parent, ProcessingRequestMessages msgs);

        public abstract bool LegitExternalSensorType(SensorTypeEnum sensorTypeEnum);

        /// <summary>
        /// The overloads without extra arguments are used by PopulateExternalSensor when status
        /// arrives. The overloads taking an active flag and a worker are used by
        /// PopulateExternalSensorsForCalibration, which passes true and a null worker.
        /// </summary>
        public abstract void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo);

        public abstract void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork);

        public abstract void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo);

        public abstract void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork);

        public abstract void AddExternalNTCSensor(out SensorInformation SensorInfo);

        public abstract void AddExternalNTCSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork);

        protected abstract void AddInternalNTCSensor();

        protected abstract void AddInternalDigitalTemperatureSensor();

        public abstract SensorTypeEnum ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum sensorType);

        public abstract SensorInformation GetBySensorType(ExternalSensorTypeEnum value);

        public abstract ExternalSensorTypeEnum GetExternalSensorType(SensorTypeEnum value);

        public abstract SensorInformation[] GetStaticSensors();

        /// <summary>
        /// Called with (false, false) from UploadFirmware and from the production-mode firmware
        /// prompt, and with (false, true) from AddOrCancelUpdateFirmware.
        /// </summary>
        protected abstract void StartAutoFirmwareUpload(bool checkPassword, bool requireStopMode);

        /// <summary>
        /// Runs at the end of Initialize(), after the multi-setup handler has been subscribed, so
        /// subclass setup can rely on that subscription.
        /// </summary>
        protected abstract void CustomInitialization();

        /// <summary>
        /// Assimilate calls this with the UID of the replaced device object after copying its
        /// sensors, so implementations see the reconnected logger's identity.
        /// </summary>
        protected abstract void Initialize(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator);

        /// <summary>  Called by the Coordinator to initialize the device objects. This includes adding a sensor list to the device object as well as adding this object to the list. </summary>
        /// <param name="setDeviceMethod"></param>
        /// <param name="ParentCoordinator"></param>
        public abstract void Initialize(SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator);

        protected abstract void InitializeDevice(string UID);

        protected abstract void OpenMultiSetupDialog(DeviceList<GenericDevice> deviceInfoList, GenericDevice clickedDevice);


        /// <summary> Retrieves the latest calibration settings from the device firmware. </summary>          
        public abstract APIResult GetDefaultCalibrationMode();

        /// <summary> Sets the calibration setting on the device. </summary>          
        /// <param name="enabled"> A boolean value that is true if the default calibration is to be enabled. </param>          
        public abstract APIResult SetDefaultCalibrationMode(bool enabled);

        protected abstract APIResult DefaultSetup();

        protected abstract APIResult DefaultSetup(SensorInformation SensorInfo);

        protected abstract void RegisterFirmwareForm(FirmwareForm FWForm);

        #endregion

        #region Virtual

        /// <summary>
        /// The shorter AutoSetup overloads pass a null sensor. ResendSetupAndRun calls (true,
        /// true), and Reset calls (true, false) after forcing the interval to 60.
        /// </summary>
        public abstract APIResult AutoSetup(bool Autorun, bool RunAfterSetup, SensorInformation sensorInformation);

        /// <summary> Retrieves the latest calibration settings from the device firmware. </summary>          
        public abstract APIResult GetCalibration();

        /// <summary> Calls CreateCalibrationCommands before updating to firmware with calibration information obtained from the user interface. </summary>         
        public abstract APIResult SetCalibration(
            [System.ComponentModel.Description("Parent form, for data collection messages and progress bar")] System.Windows.Forms.Form parent,
            [System.ComponentModel.Description("State messages displayed during form validation and interfacing with device")] ProcessingRequestMessages msgs);

        public abstract APIResult FirmwareUpload();

        public abstract APIResult FirmwareUploadDone();
        #endregion
        #endregion

        #region Private

        #region Fields

        /// <summary>
        /// Setting this to false also resets QueueProgress to 0, which clears the icon box progress
        /// and refreshes the tooltip. Setting it to true leaves the progress alone.
        /// </summary>
        public bool Downloading
        {
            get { return _Downloading; }
            set { _Downloading = value; if (!value) QueueProgress = 0; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Checks only indexes 0 to 2 of SensorInfoList, so the list must hold at least three
        /// entries. Sensors that do not exist are skipped, and the first existing sensor with
        /// invalid calibration makes the result false.
        /// </summary>
        protected bool ValidateCalibration()
        {
            for (int i = 0; i < 3; i++)
            {
                SensorInformation SensorInfo = SensorInfoList[i];
                if (!SensorInfo.SensorExists) continue;

                if (!SensorInfo.CalibrationInfo.Valid)
                    return false;
            }
            return true;
        }

        protected abstract APIResult RunStarted(OpCodeInvokerArgs args);

        public abstract APIResult GetBoomerangInfo();

        protected abstract APIResult GetBoomerangInfo(OpCodeInvokerArgs args);

        public abstract APIResult GetBoomerangFinish();

        public abstract APIResult SetBoomerangInfo();

        protected abstract APIResult SetBoomerangInfo(OpCodeInvokerArgs args);

        protected abstract APIResult SetBoomerangNextStep(OpCodeInvokerArgs args);

        public abstract APIResult DownloadTimeStamps();


        /// <summary> Reads a hardware setup file from disk. Override this method with the
        /// path to the class you made for your firmware.
        /// example: return Setup.LoadSetupFile<StandardCoolSetup>( FileName );  </summary>
        public abstract OpCodeList LoadSetupFile(string FileName);

        #endregion
        #endregion
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Raised from OnStatusArrived after any pending download and the firmware-compatibility
        /// check, so handlers see the updated identification stage.
        /// </summary>
        public event StatusReceivedDelegate StatusReceivedEvent;
        public static event OnChangedReferenceDeviceStateDelegate OnChangedReferenceDeviceStateEvent;
        public event BoolParameterDelegate HardwareTestCompleteEvent;

        #endregion

        #region Protected
        #region Fields

        /// <summary>
        /// Starts at a fixed early time. The Offline setter writes the same value back whenever the
        /// device goes offline.
        /// </summary>
        public DateTime _LastCommunicationTime = new DateTime(2000, 1, 1);

        /// <summary>
        /// Each device gets its own thread, created and started by processAutosetupQueue; it runs
        /// PerformAutoSetupAfterInitialization.
        /// </summary>
        public System.Threading.Thread AutosetupThread = null;

        public SetDeviceDelegate SetDevice;
        protected DeviceTypes.Enums _DeviceType;
        public SortOutNewDeviceDelegate SortOutNewDevice;
        /// <summary>
        /// Set in Initialize(UID, SendDelegate, ...) to the coordinator's RemoveOfflineDevice, or
        /// set through InitializeApoptosis. Remove calls it without a null check, so it must be
        /// assigned before Remove is used.
        /// </summary>
        public ApoptoseDelegate Apoptose;

        public event OnDeviceReconnectedDelegate OnDeviceDisconnectedEvent;
        public event OnDeviceCalibratedDelegate OnDeviceCalibratedEvent;

        public CheckDownloadedDataForAlarmEventHandler CheckDownloadedDataForAlarm;
        public SensorAlarmStatusChangedEventHandler SensorAlarmStatusChanged;
        public DeviceAlarmStatusChangedEventHandler DeviceAlarmStatusChanged;
        /// <summary>
        /// Static hook that Initialize() and Dispose call without a null check to add or remove the
        /// multi-setup handler, so it must be assigned before any device is initialized or
        /// disposed.
        /// </summary>
        public static SubscribeToEventDelegate SubscribeToEvent;
        public static uint SerialNumberProductionIndex;
        #endregion
        #region Properties
        /// <summary>
        /// Reaching Identified can start the initial setup wizard in the background. This happens
        /// when autosetup is active for this device, or in production mode when the serial number
        /// is still 0.
        /// </summary>
        public virtual IdentificationStages IdentificationStage
        {
            get { return _IdentificationStage; }
            set
            {
                _IdentificationStage = value;

                if (value == IdentificationStages.Identified)
                {
                    if (SettingsFile.BaseSettings.AutosetupCheck.IsActive(this) ||
                        (SettingsFile.BaseSettings.ProductionMode && SerialNumber == 0))
                    {
                        // RunWorkerAsync throws on a worker that is already busy, so this check
                        // stops a second Identified transition from failing while the wizard is
                        // still running. The worker is created in Initialize(UID, SendDelegate,
                        // ...), which must have run first.
                        if (!StartInitalSetupWizardWorker.IsBusy)
                        {
                            StartInitalSetupWizardWorker.RunWorkerAsync();
                        }
                    }
                }
            }
        }

        protected IdentificationStages _IdentificationStage;
        protected BackgroundWorker StartInitalSetupWizardWorker;
        protected BackgroundWorker StartPDFEMailAutoGenerationWorker;

        /// <summary>
        /// Reports true while a PDF worker exists. Any assignment, true or false, creates a new
        /// cancellable worker; the Offline setter cancels it and sets it back to null.
        /// </summary>
        protected bool PDFGeneratedOnConnection
        {
            get { return StartPDFEMailAutoGenerationWorker != null; }
            set
            {
                StartPDFEMailAutoGenerationWorker = new BackgroundWorker();
                StartPDFEMailAutoGenerationWorker.WorkerSupportsCancellation = true;
            }
        }

        public bool microliteIII { get { return _microliteIII; } set { _microliteIII = value; } }

        public bool IgnoreDownload { get { return _IgnoreDownload; } set { _IgnoreDownload = value; } }
        public bool SupportsPushToRunDelay { get { return _SupportsPushToRunDelay; } set { _SupportsPushToRunDelay = value; } }
        public DateTime LastCommunicationTime
        {
            get { return _LastCommunicationTime; }
            set { _LastCommunicationTime = value; }
        }

        protected bool _Ready;

        /// <summary>
        /// A one-way latch: once the flag is true, the setter cannot clear it again. Running, Stop,
        /// Run and AlarmStatus all behave differently before the device becomes ready.
        /// </summary>
        public virtual bool Ready
        {
            get { return _Ready; }
            set
            {
                if (!_Ready)
                    _Ready = value;
            }
        }

        #endregion
        #endregion

        #region Private
        #region Fields

        public MicroLabAPI.Communication.WirelessComParams ComParams = new MicroLabAPI.Communication.WirelessComParams();
        /// <summary>
        /// The settings connection type defaults to WiFi while the current connection defaults to
        /// USB. Assimilate copies only CurrentConnectionType from the replaced object.
        /// </summary>
        public MicroXDevice.ConnectionTypeEnum SettingsConnectionType = MicroXDevice.ConnectionTypeEnum.WiFi;
        public MicroXDevice.ConnectionTypeEnum CurrentConnectionType = MicroXDevice.ConnectionTypeEnum.USB;

        protected object StatusReceivedLock = new object();
        protected object SetSensorLock = new object();
        protected object FirmwareUploadLock = new object();
        /// <summary>
        /// Taken with Monitor.TryEnter in AlarmDelayWorker_DoWork, so only one alarm-delay worker
        /// per device evaluates at a time. A worker that cannot get the lock returns at once and
        /// does nothing.
        /// </summary>
        protected object AlarmDelayLock = new object();
        protected Queue<AlarmData> AlarmDataQueue = new Queue<MicroLabAPI.Sensors.AlarmData>();

        public bool _microliteIII;

        private bool _Downloading;
        private bool _StartLookingForHolesInData;

        protected bool _IsDeviceIconBoxLoadable;
        bool _SetupInProcess;

        protected OpenMultiSetupDialogDelegate OpenMultiSetupDialogHandler;

        private FirmwareProgressForm firmwareProgressForm;

        #endregion
        public int CurrentDownloadPacketNumber;
        public int NumberOfDownloadPackets;

        #region Properties

        /// <summary>
        /// PreRun asks for confirmation while this is true and then clears it. Run(args) sets it
        /// back to true after the run command has been sent, so the next run asks again.
        /// </summary>
        public bool ShouldPromptRun = true;

        protected bool SettingBoomerang { get; set; }
        public virtual bool FWSupportsBoomerang
        {
            get
            {
                return (MinimumFirmwareForBoomerang <= FullFirmwareVersion);
            }
        }

        public virtual bool DeviceSupportsBoomerang
        {
            get { return false; }
        }

        protected virtual bool requiresFWUpdateNotification
        {
            get { return false; }
        }

        /// <summary>
        /// For example, if the base counts 3 active sensors and the dew point sensor is one of
        /// them, the result is 2. This count feeds CalculateRecordingTime and
        /// CheckForDownloadAlarm.
        /// </summary>
        public override byte ActiveSensorCount
        {
            //If the dew point sensor is active, do not count it
            get { return (byte)(base.ActiveSensorCount - (SensorInfoList[(int)SensorIndexEnum.SENSOR_TD].ActiveSensor ? 1 : 0)); }
        }

        public virtual bool SupportsMivaraV1 { get { return false; } }
        public virtual bool SupportsMivaraV2 { get { return false; } }

        public bool AckAutosetupOnStatus { get; set; }

        /// <summary>
        /// If the type name lookup or the OEM adjustment throws for any reason, the catch returns a
        /// generic localized name instead of failing.
        /// </summary>
        public override string DeviceTypeName
        {
            get
            {
                try
                {
                    string name = DeviceTypes.Names[DeviceType];
                    MicroLabAPI.Settings.SettingsFile.BaseSettings.SoftwareInfo.OEMizeString(ref name);
                    return name;
                }
                catch
                {
                    return MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1715");
                }
            }
        }

        /// <summary>
        /// On boards whose PCB version equals the MicroLite III version, every "II" in the name is
        /// replaced by "III". Otherwise the result is the same as DeviceTypeName.
        /// </summary>
        public virtual string DeviceTypeNameStripped
        {
            get
            {
                try
                {
                    string name = DeviceTypes.Names[DeviceType];
                    MicroLabAPI.Settings.SettingsFile.BaseSettings.SoftwareInfo.OEMizeString(ref name);
                    if (this.PCBVersion == base.MicroLiteIIIPCBVersion)
                        name = name.Replace("II", "III");
                    return name;
                }
                catch
                {
                    return MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1715");
                }
            }
        }

        public virtual bool DevicehasCommSetup { get { return false; } }
        public bool RunAfterSetup { get; set; }
        public bool DoNotDispose { get; set; }
        /// <summary>
        /// Depends only on SetupForm being null, which Dispose sets. Any other code that clears
        /// SetupForm also makes the device report as disposed.
        /// </summary>
        public bool Disposed { get { return this.SetupForm == null; } }
        public virtual int StartByte { get { return MicroLabAPI.OpCodes.EC8xx.OpCodes.StartByte; } }
        public bool WaitingForNextPacket { get; set; }
        protected bool SendBoomerang { get; set; }
        public bool FinishedDownloading { get; set; }
        /// <summary>
        /// Always reports false, and assignments are ignored, so a device of this kind is never
        /// treated as having left a network.
        /// </summary>
        public override bool LeftNetwork { get { return false; } set { } }

        /// <summary>
        /// A device with timer-run or push-to-run enabled is not runnable from the software even
        /// when it is stopped. Run and SetUp both check this.
        /// </summary>
        public virtual bool Runnable
        {
            get { return (!Running && !this.OpCodes.Status.TimerRunEnabled && !this.OpCodes.Status.PushRun); }
        }

        public virtual bool ExternalSensorSelectable { get { return true; } }

        public bool AlarmDelayWorkPendingCancellation { get; set; }

        public bool CalibrationMode { get; protected set; }

        /// <summary>
        /// Caps loops at the smaller of the hardware maximum and the list length, so indexing
        /// SensorInfoList with values below this bound cannot run past the list.
        /// </summary>
        protected int NumberOfBasicSensors
        {
            get { return Math.Min(GetMaximumNumberOfSensors(), SensorInfoList.Count); }
        }

        /// <summary>
        /// Two devices match only if the type, the memory size and the full firmware version
        /// (including the revision) are all equal. A non-MicroXDevice never matches.
        /// </summary>
        public override bool IsSameType(GenericDevice other) //USE this when checking if 2 devices are the same type
        {
            if (!(other is MicroXDevice))
                return false;
            return this.DeviceType == ((MicroXDevice)other).DeviceType &&
                this.MemorySize.Equals(((MicroXDevice)other).MemorySize) &&
                this.FullFirmwareVersion == other.FullFirmwareVersion;
        }

        public Coordinator ParentCoordinator { get; protected set; }
        protected bool DownloadPendingCancellation { get; set; }
        protected bool FirmwareUpdatePendingCancellation { get; set; }

        /// <summary>
        /// Compares the float version in the loaded firmware upload against the device's version.
        /// For example, 4.02 against 4.01 gives UpdateFirmware, while equal versions or an offline
        /// device give NoUpdate. The setter always throws.
        /// </summary>
        public override DeviceUpdateEnum UpdateDevice
        {
            get
            {
                if (Offline)
                    return DeviceUpdateEnum.NoUpdate;
                float NewFWVersion = OpCodes.FirmwareUpload.FirmwareVersion;    //Because for every unique FirmwareVersion (i.e. v4.01) there's a unique revision number (i.e. 79)
                float CurFWVersion = FirmwareVersion;
                if (NewFWVersion > CurFWVersion)
                    return DeviceUpdateEnum.UpdateFirmware;
                else
                    return DeviceUpdateEnum.NoUpdate;
            }
            set
            {
                throw new Exception("Trying to set readonly property UpdateDevice");
            }
        }

        #region Definition

        /// <summary>
        /// For example, a progress value of 42 gives "42%".
        /// </summary>
        public override string QueueProgressString { get { return QueueProgress.ToString() + "%"; } }

        /// <summary>
        /// The value lives in the device icon box. With no icon box, reads return 0 and writes are
        /// dropped, including the tooltip refresh.
        /// </summary>
        public byte QueueProgress
        {
            get
            {
                if (this.DeviceIconBox != null) return this.DeviceIconBox.QueueProgress;
                else return 0;
            }
            set
            {
                if (DeviceIconBox != null)
                {
                    DeviceIconBox.UpdateQueueProgress(value, Downloading);
                    UpdateToolTip();
                }
            }
        }

        public virtual DeviceTypes.Enums DeviceType { get { return _DeviceType; } set { _DeviceType = value; } }


        /// <summary>
        /// Backed by the base StatusRun flag. The icon is redrawn only after the device is Ready,
        /// so early status updates do not touch the UI.
        /// </summary>
        public virtual bool Running
        {
            get
            {
                return base.StatusRun;
            }
            set { base.StatusRun = value; if (Ready) UpdateImage(); }
        }

        public virtual int DefaultOpCodeRetries { get { return 3; } }

        #endregion

        /// <summary>
        /// True in any of the three firmware-related states. Assigning false returns DeviceState to
        /// RegularState, and assigning true has no effect.
        /// </summary>
        public bool UpdatingFirmware
        {
            get { return DeviceState == DeviceStateEnum.UpdatingFirmware || DeviceState == DeviceStateEnum.ProcessingFirmwareUpdate || DeviceState == DeviceStateEnum.FirmwareUpdatePending; }
            protected set { if (!value) DeviceState = DeviceStateEnum.RegularState; }
        }

        public bool StartLookingForHolesInData
        {
            get { return _StartLookingForHolesInData; }
            set { _StartLookingForHolesInData = value; }
        }


        /// <summary>
        /// Passed as the failure-handler array in every InvokeOpCode call in InvokeOpCodeAux.
        /// Subclasses override it to supply failure handling.
        /// </summary>
        protected virtual APICommandDelegate[] DefaultOnFailedMethodArray { get { return null; } }

        /// <summary>
        /// Set to true by the public Run once PreRun has passed, and back to false by Run(args)
        /// when the run command is actually sent.
        /// </summary>
        public bool runIsMainCFRAction
        {
            get;
            set;
        }

        /// <summary>
        /// The base class always reports K16, and the setter throws, so only a subclass override
        /// can change the capacity.
        /// </summary>
        public virtual SampleCapacityKEnum SampleCapacityK
        {
            get { return SampleCapacityKEnum.K16; }
            protected set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The enum's numeric value times 1000. A member whose value is 16 gives 16000 samples. The
        /// byte cast keeps only the low 8 bits of the value.
        /// </summary>
        public int SampleCapacity
        {
            get { return (byte)SampleCapacityK * 1000; }
        }

        public override bool Offline
        {
            get
            {
                // The device also counts as offline once its parent form has been disposed, even
                // if the base flag is still false.
                return base.Offline || (base.ParentForm != null && base.ParentForm.IsDisposed);
            }
            set
            {
                if (base.Offline != value)
                {
                    base.Offline = value;
                    if (base.Offline)
                    {
                        Log("->Offline");
                        StackTrace stackTrace = new StackTrace();
                        // Skip(1) drops the setter's own frame and Take(3) keeps the next three
                        // callers, giving a short chain such as "Dispose <- Close <- Assimilate"
                        // for the log.
                        string callers = string.Join(" <- ", stackTrace.GetFrames().Skip(1).Take(3).Select(f => f.GetMethod().Name));
                        Log("Offline stack: " + callers);
                    }
                    EventInformation eventInfo = new EventInformation(value ? EventTypeEnum.Offline : EventTypeEnum.Online);
                    // Online events are always recorded. An Offline event is recorded only when
                    // the list is not empty and the last entry is not already Offline, so an
                    // Offline entry never opens the list and never repeats.
                    if (eventInfo.EventType == EventTypeEnum.Online ||
                        (EventList.Count > 0 && EventList[EventList.Count - 1].EventType != eventInfo.EventType))
                        EventList.Add(eventInfo);
                    if (value)
                        this.HandleDeviceOffline();
                }
                // This block runs on every assignment of true, even when the device was already
                // offline, so repeated offline reports clear the state again.
                if (value)
                {
                    // Chained assignment: UpdatingFirmware = false resets DeviceState to
                    // RegularState, and Downloading = false zeroes the queue progress.
                    Running = Downloading = UpdatingFirmware = false;
                    LastCommunicationTime = new DateTime(2000, 1, 1);
                    if (StartPDFEMailAutoGenerationWorker != null)
                    {
                        StartPDFEMailAutoGenerationWorker.CancelAsync();
                        StartPDFEMailAutoGenerationWorker = null;
                    }
                }
            }
        }

        public override bool SupportsMultipleSetupInfos { get { return false; } }
        #endregion

        public bool Testing
        {
            get
            {
                // For example, serial number 1234 gives the form name "AutoSetupAndTest1234". Any
                // open form with that exact name makes Testing true.
                string FormName = "AutoSetupAndTest" + this.SerialNumber.ToString();
                foreach (Form OpenForm in System.Windows.Forms.Application.OpenForms)
                    if (OpenForm.Name == FormName)
                        return true;
                return false;
            }
        }

        public bool SetupInProcess { get { return this._SetupInProcess; } set { this._SetupInProcess = value; } }

        #region Virtual
        public virtual float SupportedFirmwareVersion
        {
            get { return FirmwareVersion; }
        }
        public virtual ushort MinimumInterval { get { return 1; } }

        public override MemorySizeInfo MemorySize
        {
            get { return this.memorySize ?? AvailableMemorySizes[0]; }
            protected set { this.memorySize = value; }
        }

        #endregion


        /// <summary>
        /// The 0.001 added to the fraction absorbs float error before truncation. FirmwareVersion
        /// 4.01 has a fraction of about 0.00999; adding 0.001 gives 0.01099, times 100 is 1.099,
        /// and truncation gives 1. The result is Version(assembly, 4, 1, revision), and 4.5 gives a
        /// minor part of 50.
        /// </summary>
        public override System.Version FullFirmwareVersion
        {
            get
            {
                float fw_minor = this.FirmwareVersion - ((int)this.FirmwareVersion) + 0.001f;
                return new System.Version((int)this.AssemblyVersion, (int)this.FirmwareVersion, (int)(fw_minor * 100), (int)this.FWRevision);
            }
        }

        #endregion

        #region Abstract Properties
        public abstract Image BatteryImage { get; }

        public abstract Image DeviceOfflineImage { get; }

        public abstract Image DeviceOnlineImage { get; }

        public abstract MemorySizeInfo[] AvailableMemorySizes { get; }
        public abstract MicroXDevice.UnitFunctionalityEnum[] UnitFunctionalities { get; }
        #endregion
        
        #region Constructors
        static MicroXDevice()
        {
            // Starts the autosetup queue thread once, when the type is first used. IsBackground
            // lets the process exit while the thread is still polling.
            new Thread(() => processAutosetupQueue()) { IsBackground = true }.Start();
        }

        public MicroXDevice() { }

        #endregion
        public virtual bool RunnableWhileConnected { get { return true; } }

        public override bool IsDownloading()
        {
            return Downloading;
        }

        #region Overrides

        #region Public


        /// <summary>
        /// Treats a leave request as a local removal, because the device object itself is removed
        /// through Apoptose.
        /// </summary>
        public override APIResult RequestLeave()
        {
            return Remove();
        }

        /// <summary>
        /// Double-clicking the icon asks the menu handler for the Calibrate command, if a handler
        /// is attached.
        /// </summary>
        public override void DeviceIconDoubleClick()
        {
            if (DeviceManagerClient.DeviceMenuEvent != null)
                DeviceManagerClient.DeviceMenuEvent(this, new DeviceMenuEventArgs(this, MenuCommandEnum.Calibrate));
        }

        public override bool LegalSetup()
        {
            //should be overridden by device class
            throw new NotSupportedException();
        }

        public override bool LoadCalibration(CalibrationParameterList CalibrationParametersArray)
        {
            //should be overridden by device class
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the flags before cancelling the download opcode. Download(args) sees
        /// DownloadPendingCancellation, skips one Download.Run and clears the flag.
        /// </summary>
        protected override APIResult AuxCancelDownload()
        {
            IgnoreDownload = true;
            DownloadPendingCancellation = true;
            this.OpCodes.Download.Cancel();
            return APIResult.Valid;
        }

        public override string GetDeviceTypeName()
        {
            return this.DeviceTypeName;
        }

        public override bool CanGenerateReport()
        {
            return true;
        }
        public override bool BatteryAlarmCapable()
        {
            return false;
        }
        public override bool ConnectivityAlarmCapable()
        {
            return false;
        }
        public override bool ShowBatteryLevelInReport()
        {
            return true;
        }
        public override bool ShowFirmwareVersionInReport()
        {
            return true;
        }
        public override bool ShowLeftNetworkInReport()
        {
            return false;
        }
        public override bool ShowOnSensorView()
        {
            return true;
        }
        public override bool ShowOnReports()
        {
            return true;
        }
        #endregion

        #region Protected

        /// <summary>
        /// Takes effect only once the device is Ready and the value actually changes. Clearing the
        /// alarm resets every sensor's status to AlarmOK before the icon is redrawn and listeners
        /// are told.
        /// </summary>
        public override bool AlarmStatus
        {
            get
            {
                return base.AlarmStatus;
            }
            set
            {
                if (Ready && base.AlarmStatus != value)
                {
                    base.AlarmStatus = value;

                    if (!value)
                        foreach (SensorInformation SensorInfo in SensorInfoList)
                            SensorInfo.AlarmStatus = AlarmStatusEnum.AlarmOK;
                    UpdateImage();

                    if (DeviceAlarmStatusChanged != null)
                        DeviceAlarmStatusChanged(this, value);
                }
            }
        }

        /// <summary>
        /// Handlers are added through WaitForCalibrationToComplete; the callback from
        /// ProcessCalibrationRequest is one of them.
        /// </summary>
        protected void OnDeviceCalibrated(bool success)
        {
            if (this.OnDeviceCalibratedEvent != null)
                OnDeviceCalibratedEvent(this, success);
        }

        public override void OpenCalibrationDialog()
        {
            // PreRun may ask the user for confirmation; a refusal cancels the dialog before any
            // setup backup is built.
            if (!PreRun())
                return;

            // Creates an empty Setup of the same concrete type, passing the device to its
            // constructor. The backup is then filled from the current status so it can be restored
            // after calibration.
            MicroLabAPI.OpCodes.Generic.Setup SetupBackup = (MicroLabAPI.OpCodes.Generic.Setup)Activator.CreateInstance(this.OpCodes.Setup.GetType(), this);
            if (!Offline)
            {
                try
                {
                    ConstructSetup(ref SetupBackup);
                    // While this flag is set, AddSensorReading stores readings through
                    // AddInCalibrationMode instead of the normal sample path and skips alarm
                    // checks.
                    this.CalibrationMode = true;
                    this.CalibrationDialog = new CalibrationForm(this);
                    this.CalibrationDialog.ShowDialog();
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR OpenCalibrationDialog - " + e.Message);
                }
                finally
                {
                    // Runs even if the dialog throws: it leaves calibration mode, stops the
                    // logger, installs the backed-up setup and sends it, so the device returns to
                    // its pre-calibration configuration.
                    this.CalibrationDialog = null;
                    this.CalibrationMode = false;
                    Stop();
                    ReconstructSetup(SetupBackup);
                    Setup();
                }
            }
        }

        /// <summary>
        /// Copies the current status into the given setup with Transformation.Merge, reinitializes
        /// its opcodes, and copies the comment and serial number. Called with ref OpCodes.Setup
        /// from SaveDeviceConfiguration to refresh the live setup before saving.
        /// </summary>
        protected void ConstructSetup<T>(ref T SetupBackup) where T : MicroLabAPI.OpCodes.Generic.Setup
        {
            AuxiliaryLibrary.Tools.Transformation.Merge<T>(this.OpCodes.Status, SetupBackup);
            SetupBackup.ReinitializeOpCodes();
            SetupBackup.Comment = this.OpCodes.Status.Comment;
            SetupBackup.SN = this.OpCodes.Status.SN;
            SetupBackup.Initialize((MicroLabAPI.OpCodes.OpCode)this.OpCodes.Setup);
        }

        private void ReconstructSetup(MicroLabAPI.OpCodes.Generic.Setup setupBackup)
        {
            // Installs the backup as the live setup and initializes it from itself. It then tries
            // to copy the current memory size into SetMemorySize; opcode lists whose SetMemorySize
            // is not the EC8xx type make the cast throw, and that is ignored.
            this.OpCodes.Setup = setupBackup;
            this.OpCodes.Setup.Initialize((MicroLabAPI.OpCodes.OpCode)setupBackup);
            try
            {
                ((MicroLabAPI.OpCodes.EC8xx.SetMemorySize)this.OpCodes.SetMemorySize).MemorySize = this.MemorySize.Type;
            }
            catch { }
        }


        /// <summary> This method is for updating the calibrationparameters of a certain sensor by given values of 2 physical attributes and the 2 sensor output readings that represent those attributes </summary>
        /// <param name="sensorType"> The type of sensor to be calculated  </param>
        /// <param name="Ref1">physical attribute of the first point</param>
        /// <param name="Ref2">physical attribute of the second point</param>
        /// <param name="Measured1">sensor output reading of the first point (expressed as decimal of voltage/current)</param>
        /// <param name="Measured2">sensor output reading of the second point (expressed as decimal of voltage/current)</param>
        /// <returns> True if the gain and offset were calculated </returns>
        public bool CalculateGainOffset(SensorTypeEnum sensorType, double Ref1, double Ref2, double Measured1, double Measured2, out float newGain, out float newOffset)
        {
            // Gain 1 and offset 0 are what callers receive on every path that returns false.
            newGain = 1;
            newOffset = 0;

            switch (sensorType)
            {
                // Refuses to calibrate unless the stored thermocouple factor is still the unity
                // multiplier and the zero is 0. The fit is then the line through both points: refs
                // 0 and 100 with measurements 2 and 98 give gain 100/96 = 1.0417 and offset 100 -
                // 98 x 1.0417 = -2.08.
                case SensorTypeEnum.ExternalTC:
                    {
                        if (this.CalibrationParametersArray[0].FactorArray[(int)SensorTypeEnum.ExternalTC] != CalibrationParameters.FactorMultiplier ||
                            this.CalibrationParametersArray[0].ZeroArray[(int)SensorTypeEnum.ExternalTC] != 0)
                            return false;
                        // Equal measurements would make the gain a division by zero, so this case
                        // returns false.
                        if (Measured2 - Measured1 == 0)
                            return false;
                        newGain = (float)((Ref2 - Ref1) / (Measured2 - Measured1));
                        newOffset = (float)(Ref2 - Measured2 * newGain);
                        break;
                    }
                // The same two-point line, anchored on the first point. Refs 10 and 30 with
                // measurements 12 and 28 give gain 20/16 = 1.25 and offset 10 - 1.25 x 12 = -5.
                case SensorTypeEnum.S_10:
                case SensorTypeEnum.S_BT06:
                    {
                        newGain = (float)((Ref1 - Ref2) / (Measured1 - Measured2));
                        newOffset = (float)(Ref1 - (newGain * Measured1));
                        break;
                    }
                default:
                    {
                        // Convert.ToInt32 rounds to the nearest integer and sends halves to the
                        // even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
                        int ref1 = Convert.ToInt32(Ref1);
                        int ref2 = Convert.ToInt32(Ref2);
                        int measured1 = Convert.ToInt32(Measured1);
                        int measured2 = Convert.ToInt32(Measured2);
                        // For these sensor types all four values are first turned into digital
                        // units by the system sensor definition, so the gain and offset come out
                        // in the device's raw scale.
                        if (sensorType == SensorTypeEnum.S_Pt100 || sensorType == SensorTypeEnum.ExternalTemperature ||
                            sensorType == SensorTypeEnum.S_626 || sensorType == SensorTypeEnum.S_106 ||
                            sensorType == SensorTypeEnum.S_766 || sensorType == SensorTypeEnum.S_207 || sensorType == SensorTypeEnum.S_307)
                        {
                            SensorInformation SensorInfo = (SensorInformation)SensorInformation.GetSystemSensorInfo(sensorType);
                            ref1 = SensorInfo.GetDigitalValueFromSensorValue((float)Ref1, true, true);
                            ref2 = SensorInfo.GetDigitalValueFromSensorValue((float)Ref2, true, true);
                            measured1 = SensorInfo.GetDigitalValueFromSensorValue((float)Measured1, true, true);
                            measured2 = SensorInfo.GetDigitalValueFromSensorValue((float)Measured2, true, true);
                        }
                        // Tests the original double inputs rather than the rounded or converted
                        // integers.
                        if (Measured1 - Measured2 == 0)
                            return false;
                        // Integer refs 0 and 1000 with measurements 10 and 990 give gain 1000/980
                        // = 1.0204 and offset 0 - 1.0204 x 10 = -10.2.
                        newGain = (float)(ref1 - ref2) / (float)(measured1 - measured2);
                        newOffset = ref1 - (float)(newGain * measured1);
                        break;
                    }
            }
            return true;
        }

        /// <summary>
        /// Differs between dlls. ONLY FOR NON ABS SENSORS such as ext volt and normal thermocouple.
        /// </summary>
        protected virtual int GetAbsDigitalValue(double val)
        {
            // The base class has no conversion. Device classes that calibrate S_10 or S_BT06
            // sensors must override this, because CreateNewCalibrationParameters calls it for
            // those types.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Creates a copy of the current calibration parameters with the given gain and offset applied.
        /// </summary>
        /// <param name="sensorType">Sensor type that is going to be updated</param>       
        /// <param name="onePointsCalibration"></param>
        /// <param name="newGain">The new gain(Digital value or voltage/current)</param>
        /// <param name="newOffset">The new offset(Digital Value or sensor value)</param>
        /// <returns></returns>
        public virtual CalibrationParameters CreateNewCalibrationParameters(SensorTypeEnum sensorType, byte sensorIndex, bool onePointsCalibration, float newGain, float newOffset)
        {
            // Any exception, such as an OverflowException from Convert.ToInt16 or Convert.ToUInt16
            // on an out-of-range value, is logged and turned into a null return.
            try
            {
                ushort uGain;
                short digitalOffset;

                SystemSensorInformation SensorInfo = SensorInformation.GetSystemSensorInfo(sensorType);

                // Works on a copy of the first calibration set, so the live parameters change only
                // after CreateCalibrationCommands sends the copy. The factor and zero arrays are
                // indexed by the sensor type's enum value.
                CalibrationParameters NewCalibrationParameterInfo = this.CalibrationParametersArray[0].GetCopy();
                switch (sensorType)
                {
                    // A one-point calibration shifts only the zero by the digital offset. A
                    // two-point calibration scales the stored factor by the gain and replaces the
                    // zero with the converted offset.
                    case SensorTypeEnum.S_10:
                    case SensorTypeEnum.S_BT06:
                        if (onePointsCalibration)
                        {
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= System.Convert.ToInt16(this.GetAbsDigitalValue(newOffset));
                        }
                        else
                        {
                            // Convert.ToUInt16 rounds and throws when the value is outside 0 to
                            // 65535. For example, a stored factor of 1000 times a gain of 1.25
                            // gives 1250.
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = System.Convert.ToUInt16(NewCalibrationParameterInfo.FactorArray[(int)sensorType] * newGain);
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] = (System.Convert.ToInt16(this.GetAbsDigitalValue(System.Convert.ToDouble(newOffset))));
                        }
                        break;
                    case SensorTypeEnum.S_207:
                    case SensorTypeEnum.S_307:
                        if (onePointsCalibration)
                        {
                            digitalOffset = this.GetDigitalOffsetValue(sensorType, sensorIndex, newOffset);
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= digitalOffset;
                        }
                        else
                        {
                            // Chains the new gain onto the stored factor, normalized by the
                            // multiplier. If the multiplier and the stored factor were both 1000,
                            // a gain of 1.02 would give 1.02 x 1000 + 0.5 = 1020.5, truncated to
                            // 1020.
                            newGain *= NewCalibrationParameterInfo.FactorArray[(int)sensorType] * 1.0f / CalibrationParameters.FactorMultiplier;
                            uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier + 0.5);
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = uGain;
                            // The cast truncates toward zero, so an offset of -3.7 is stored as
                            // -3.
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] = (short)newOffset;
                        }
                        break;
                    // Same arithmetic as the S_207 and S_307 group above.
                    case SensorTypeEnum.S_106:
                    case SensorTypeEnum.S_626:
                    case SensorTypeEnum.S_766:
                        if (onePointsCalibration)
                        {
                            digitalOffset = this.GetDigitalOffsetValue(sensorType, sensorIndex, newOffset);
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= digitalOffset;
                        }
                        else
                        {
                            newGain *= NewCalibrationParameterInfo.FactorArray[(int)sensorType] * 1.0f / CalibrationParameters.FactorMultiplier;
                            uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier + 0.5);
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = uGain;
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] = (short)newOffset;
                        }
                        break;
                    case SensorTypeEnum.ExternalTemperature:
                        if (onePointsCalibration)
                        {
                            // Unlike the groups above, the one-point offset is added to the zero
                            // rather than subtracted from it.
                            digitalOffset = this.GetDigitalOffsetValue(sensorType, sensorIndex, newOffset);
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] += digitalOffset;
                        }
                        else
                        {
                            newGain *= NewCalibrationParameterInfo.FactorArray[(int)sensorType] * 1.0f / CalibrationParameters.FactorMultiplier;
                            uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier + 0.5);
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = uGain;
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] = (short)newOffset;
                        }
                        break;
                    case SensorTypeEnum.S_4_20:
                        // This case ignores onePointsCalibration and the gain. The offset's
                        // magnitude is converted to digital units and its sign is restored, and
                        // the result is always subtracted from the zero.
                        digitalOffset = (short)((SensorInformation)SensorInfo).GetDigitalValueFromSensorValue((System.Math.Abs(newOffset)), false, true);
                        if (newOffset < 0)
                            digitalOffset *= -1;
                        NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= digitalOffset;
                        break;
                    case SensorTypeEnum.ExternalTC:
                        if (onePointsCalibration)
                        {
                            digitalOffset = this.GetDigitalOffsetValue(sensorType, sensorIndex, newOffset);
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= digitalOffset;
                        }
                        else
                        {
                            // The two-point branch rounds half away from zero, so 2.5 becomes 3
                            // and -2.5 becomes -3.
                            if (newOffset < 0)
                                digitalOffset = (short)(newOffset - 0.5);
                            else
                                digitalOffset = (short)(newOffset + 0.5);
                            if (newGain < 0)
                                uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier - 0.5);
                            else
                                uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier + 0.5);
                            // The rounded gain replaces the stored factor. The zero is then moved
                            // by the offset converted through GetDigitalOffsetValue, added to the
                            // existing zero.
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = uGain;
                            digitalOffset = this.GetDigitalOffsetValue(sensorType, sensorIndex, newOffset);
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] += digitalOffset;
                        }
                        break;
                    case SensorTypeEnum.ExternalTemperatureDigital:
                    case SensorTypeEnum.S_TC_TEMP:
                    case SensorTypeEnum.S_626_TEMP:
                        if (onePointsCalibration)
                        {
                            // The conversion works on the magnitude and the sign is put back
                            // afterwards, so an offset of -2 becomes minus the digital value of 2.
                            digitalOffset = (short)((SensorInformation)SensorInfo).GetDigitalValueFromSensorValue((System.Math.Abs(newOffset)), false, true);
                            if (newOffset < 0)
                                digitalOffset *= -1;
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= digitalOffset;
                        }
                        else
                        {
                            newGain *= NewCalibrationParameterInfo.FactorArray[(int)sensorType] * 1.0f / CalibrationParameters.FactorMultiplier;
                            uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier + 0.5);
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = uGain;
                            // The zero is the converted value of offset divided by the already
                            // chained gain, with its sign restored below. An offset of -2 with a
                            // gain of 1.0 stores minus the digital value of 2.
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] = (short)((SensorInformation)SensorInfo).GetDigitalValueFromSensorValue((System.Math.Abs(newOffset / newGain)), false, true);
                            if ((newOffset / newGain < 0))
                                NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] *= -1;
                        }
                        break;
                    case SensorTypeEnum.S_316:
                    case SensorTypeEnum.S_614:
                    case SensorTypeEnum.S_764:
                        if (onePointsCalibration)
                        {
                            // Same one-point and two-point handling as the digital temperature
                            // group above.
                            digitalOffset = (short)((SensorInformation)SensorInfo).GetDigitalValueFromSensorValue((System.Math.Abs(newOffset)), false, true);
                            if (newOffset < 0)
                                digitalOffset *= -1;
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= digitalOffset;
                        }
                        else
                        {
                            newGain *= NewCalibrationParameterInfo.FactorArray[(int)sensorType] * 1.0f / CalibrationParameters.FactorMultiplier;
                            uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier + 0.5);
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = uGain;
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] = (short)((SensorInformation)SensorInfo).GetDigitalValueFromSensorValue((System.Math.Abs(newOffset/newGain)), false, true);
                            if ((newOffset / newGain < 0))
                                NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] *= -1;
                        }
                        break;
                    case SensorTypeEnum.S_Pt100:
                        if (onePointsCalibration)
                        {
                            digitalOffset = this.GetDigitalOffsetValue(sensorType, sensorIndex, newOffset);
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] -= digitalOffset;
                        }
                        else
                        {
                            // Same two-point arithmetic as the S_207 and S_307 group: chained gain
                            // rounded into the factor, and the zero truncated from the offset.
                            newGain *= NewCalibrationParameterInfo.FactorArray[(int)sensorType] * 1.0f / CalibrationParameters.FactorMultiplier;
                            uGain = (ushort)(newGain * CalibrationParameters.FactorMultiplier + 0.5);
                            NewCalibrationParameterInfo.FactorArray[(int)(sensorType)] = uGain;
                            NewCalibrationParameterInfo.ZeroArray[(int)(sensorType)] = (short)newOffset;
                        }
                        break;
                }
                // Sensor types without a case fall through the switch and return an unchanged
                // copy.
                return NewCalibrationParameterInfo;
            }
            catch (Exception e)
            {
                this.Log("ERROR!!! " + e.Message);
                return null;
            }
        }


        /// <summary>
        /// For 2 points calibration
        /// </summary>
        public APIResult CalibrateSensor2Points(SensorTypeEnum sensorType, byte sensorIndex, decimal[] refs, decimal[] values, System.Windows.Forms.Form parent, ProcessingRequestMessages msgs)
        {
            // An offline device cannot receive calibration commands, so nothing is computed.
            if (this.Offline)
                return APIResult.Failed;

            if (this.SupportsMivaraV2)
            {
                // Under the newer scheme the sensor's own calibration object computes its result
                // from the refs and values, and CreateCalibrationCommands receives no parameter
                // object.
                this.SensorInfoList[sensorIndex].CalibrationInfo.Calculate(refs, values);
                return CreateCalibrationCommands(null, true, parent, msgs);
            }

            float newGain = 0;
            float newOffset = 0;

            // The decimal inputs are converted to double for CalculateGainOffset; both arrays need
            // at least two entries.
            double[] refsArr = refs.Select<decimal, double>(i => (double)i).ToArray();
            double[] valuesArr = values.Select<decimal, double>(i => (double)i).ToArray();
            try
            {
                // Humidity sensors are calibrated with the thermocouple arithmetic. The sensor is
                // relabelled here and relabelled back in the finally block, which also runs when
                // an exception escapes.
                if (sensorType == SensorTypeEnum.HumidityPercent)
                {
                    this.SensorInfoList[sensorIndex].SensorType = SensorTypeEnum.ExternalTC;
                    sensorType = SensorTypeEnum.ExternalTC;
                }
                // If CalculateGainOffset refuses, the try is left without a return and the method
                // reports Failed after the finally block.
                if (CalculateGainOffset(sensorType, refsArr[0], refsArr[1], valuesArr[0], valuesArr[1], out newGain, out newOffset))
                {
                    CalibrationParameters calibrationParameterInfo = CreateNewCalibrationParameters(sensorType, sensorIndex, false, newGain, newOffset);
                    return CreateCalibrationCommands(calibrationParameterInfo, true, parent, msgs);
                }
            }
            finally
            {
                if (sensorType == SensorTypeEnum.ExternalTC)
                {
                    this.SensorInfoList[sensorIndex].SensorType = SensorTypeEnum.HumidityPercent;
                    sensorType = SensorTypeEnum.HumidityPercent;
                }
            }
            return APIResult.Failed;
        }

        /// <summary>
        /// For 3 points calibration
        /// </summary>
        public APIResult CalibrateBT06_3Points(SensorTypeEnum sensorType, byte sensorIndex, decimal[] refs, decimal[] values, System.Windows.Forms.Form parent, ProcessingRequestMessages msgs)
        {
            if (this.Offline)
                return APIResult.Failed;
            // Starts from an identity gain of 1 and offset of 0, so the copied parameters stay
            // close to the stored ones while the sensor's calibration object computes the
            // three-point result.
            CalibrationParameters calibrationParameterInfo = CreateNewCalibrationParameters(sensorType, sensorIndex, false, 1, 0);
            calibrationParameterInfo.SensorType = sensorType;
            this.SensorInfoList[sensorIndex].CalibrationInfo.CalculateBT06_3Point(refs, values, sensorType);
            return CreateCalibrationCommands(calibrationParameterInfo, true, parent, msgs);
        }

        #endregion

        #region Virtual
        public virtual APIResult ResetCalibration(SensorTypeEnum sensorType, bool allInputs, bool run, System.Windows.Forms.Form parent)
        {
            if (!Offline)
            {
                // Calibration commands are sent only after a running logger has been stopped. The
                // result of Stop is not checked.
                if (Running)
                    Stop(false);
                if (this.SupportsMivaraV2)
                {
                    foreach (SensorInformation info in this.SensorInfoList)
                    {
                        // The loop stops at the first sensor whose input is Probe3 or higher, so
                        // that sensor and every sensor after it in the list keep their
                        // calibration.
                        if ((info as SensorInformation).SensorInput >= (byte)SensorIndexEnum.Probe3)
                            break;
                        info.CalibrationInfo.Reset();
                    }
                    return CreateCalibrationCommands(null, true, parent, MicroLabAPI.Messages.Calibration.ResetMsgs);
                }
                // Builds unity parameters, for one input or for all of them, and sends them with
                // the reset progress messages.
                CalibrationParameters calibrationParameterInfo = this.CreateResetedCalibrationParameters(sensorType, allInputs);
                return CreateCalibrationCommands(calibrationParameterInfo, run, parent, MicroLabAPI.Messages.Calibration.ResetMsgs);
            }
            return APIResult.Failed;
        }

        public virtual CalibrationParameters CreateResetedCalibrationParameters(SensorTypeEnum sensorType, bool allInputs)
        {
            CalibrationParameters calibrationParameterInfo = this.CalibrationParametersArray[0].GetCopy();
            // Every channel gets factor FactorMultiplier and zero 0, which is the identity
            // calibration. Otherwise only the channel indexed by the sensor type's enum value is
            // reset.
            if (allInputs)
                for (int ch = 0; ch < calibrationParameterInfo.FactorArray.Count; ch++)
                {
                    calibrationParameterInfo.FactorArray[ch] = CalibrationParameters.FactorMultiplier;
                    calibrationParameterInfo.ZeroArray[ch] = 0;
                }
            else
            {
                calibrationParameterInfo.FactorArray[(int)sensorType] = CalibrationParameters.FactorMultiplier;  //This is a multiplier
                calibrationParameterInfo.ZeroArray[(int)sensorType] = 0;
            }
            return calibrationParameterInfo;
        }

        public void Calibrate(System.Windows.Forms.Form parent, ProcessingRequestMessages msgs)
        {
            // The result of CreateCalibrationCommands is dropped; callers learn the outcome
            // through OnDeviceCalibratedEvent.
            CreateCalibrationCommands(null, true, parent, msgs);
        }

        #region Populate

        protected virtual void PopulateInternalTemperature()
        {
            SensorInformation SensorInfo = SensorInfoList[(int)SensorIndexEnum.SENSOR_TI];
            // Without a status there is nothing to copy, so the sensor is just marked inactive.
            if (this.OpCodes.Status == null)
            {
                SensorInfoList[(int)SensorIndexEnum.SENSOR_TI].ActiveSensor = false;
                return;
            }
            SensorInfo.ActiveSensor = this.OpCodes.Status.InternalTemperatureSensorActive;
            SensorInfo.HighAlarmValue = this.OpCodes.Status.InternalTemperatureAlarm.CorrectedHigh.ToFloat();
            SensorInfo.LowAlarmValue = this.OpCodes.Status.InternalTemperatureAlarm.CorrectedLow.ToFloat();
            // Under the newer scheme the firmware's own alarm-active flag is used; otherwise the
            // sensor works out from its limits whether its alarm settings are consistent. The same
            // value is written to all three alarm flags.
            SensorInfo.ActiveHighAlarm = SensorInfo.ActiveLowAlarm = SensorInfo.AlarmEnabled =
                this.SupportsMivaraV2 ? this.OpCodes.Status.InternalTemperatureAlarm.Active : SensorInfo.CheckAlarmConsistency();

            // Creates the six per-sensor history slots on first use. The other Populate methods
            // index this list without such a check, so on an empty list they depend on this method
            // having run first.
            if (SensorsSetupInfoList.Count == 0)
            {
                for (byte i = 0; i < 6; i++)
                    SensorsSetupInfoList.Add(new SensorSetupInformationListWrapper());
            }

            // Records a new setup snapshot for the sensor history only when the setup differs from
            // the last one stored.
            if (SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_TI] != null)
                SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_TI].AddSensorSetupInfoIfSetupWasChanged(new MicroXSensorSetupInformation(SensorInfo));
        }

        protected void PopulateInternalHumidity()
        {
            SensorInformation SensorInfo = SensorInfoList[(int)SensorIndexEnum.SENSOR_IL];

            // Same pattern as PopulateInternalTemperature, using the humidity fields of the
            // status.
            if (this.OpCodes.Status == null)
            {
                SensorInfoList[(int)SensorIndexEnum.SENSOR_IL].ActiveSensor = false;
                return;
            }
            SensorInfo.ActiveSensor = this.OpCodes.Status.InternalHumiditySensorActive;
            SensorInfo.HighAlarmValue = this.OpCodes.Status.InternalHumidityAlarm.CorrectedHigh.ToFloat();
            SensorInfo.LowAlarmValue = this.OpCodes.Status.InternalHumidityAlarm.CorrectedLow.ToFloat();
            SensorInfo.ActiveHighAlarm = SensorInfo.ActiveLowAlarm = SensorInfo.AlarmEnabled =
                this.SupportsMivaraV2 ? this.OpCodes.Status.InternalHumidityAlarm.Active : SensorInfo.CheckAlarmConsistency();

            if (SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_IL] != null)
                SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_IL].AddSensorSetupInfoIfSetupWasChanged(new MicroXSensorSetupInformation(SensorInfo));
        }

        protected void PopulateDewPoint()
        {
            SensorInformation SensorInfo = SensorInfoList[(int)SensorIndexEnum.SENSOR_TD];

            if (this.OpCodes.Status == null)
            {
                SensorInfo.ActiveSensor = false;
                return;
            }
            // The dew point sensor is active whenever the status asks for the dew point to be
            // displayed.
            SensorInfo.ActiveSensor = this.OpCodes.Status.DisplayDewPoint;
            SensorInfo.HighAlarmValue = this.OpCodes.Status.DewPointAlarm.CorrectedHigh.ToFloat();
            SensorInfo.LowAlarmValue = this.OpCodes.Status.DewPointAlarm.CorrectedLow.ToFloat();
            SensorInfo.ActiveHighAlarm = SensorInfo.ActiveLowAlarm = SensorInfo.AlarmEnabled =
                this.SupportsMivaraV2 ? this.OpCodes.Status.DewPointAlarm.Active : SensorInfo.CheckAlarmConsistency();
            if (SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_TD] != null)
                SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_TD].AddSensorSetupInfoIfSetupWasChanged(new MicroXSensorSetupInformation(SensorInfo));
        }

        public void PopulateExternalSensor()
        {
            try
            {
                SensorInformation SensorInfo;
                // Without a status the external sensor is marked inactive and left otherwise
                // unchanged.
                if (this.OpCodes.Status == null)
                {
                    SensorInfoList[(int)SensorIndexEnum.SENSOR_AN].ActiveSensor = false;
                    return;
                }
                else
                {
                    SensorInfo = SensorInfoList[(int)SensorIndexEnum.SENSOR_AN];
                }
                // A 4-20 mA or 0-10 V input with the user-defined flag takes its definition from
                // Status2 instead of a built-in sensor template.
                if ((this.OpCodes.Status.ExternalSensorType == ExternalSensorTypeEnum.Current4_20mA ||
                    this.OpCodes.Status.ExternalSensorType == ExternalSensorTypeEnum.Voltage0_10V) &&
                    this.OpCodes.Status.UserDefined)
                {
                    AddExternalUserDefinedSensor(out SensorInfo);
                }
                else
                {
                    switch (this.OpCodes.Status.ExternalSensorType)
                    {
                        case ExternalSensorTypeEnum.Current4_20mA:
                            {
                                AddExternalCurrent4_20mASensor(out SensorInfo);
                                break;
                            }
                        case ExternalSensorTypeEnum.NTC:
                            {
                                AddExternalNTCSensor(out SensorInfo);
                                break;
                            }
                        case ExternalSensorTypeEnum.Voltage0_10V:
                            {
                                AddExternalVoltage0_10VSensor(out SensorInfo);
                                break;
                            }
                        case ExternalSensorTypeEnum.PT100:
                            {
                                AddExternalPT100Sensor(out SensorInfo);
                                break;
                            }
                        default:
                            // Any other external sensor type leaves the list and the setup history
                            // untouched.
                            return;
                    }
                }
                // Replaces the list entry only while it holds no samples, so an entry with
                // recorded samples is kept.
                if (SensorInfoList[(int)SensorIndexEnum.SENSOR_AN].SampleTimeArray.Count == 0)
                    SensorInfoList[(int)SensorIndexEnum.SENSOR_AN] = SensorInfo;
                SensorInfo.ActiveSensor = this.OpCodes.Status.ExternalSensorActive;
                SensorInfo.HighAlarmValue = this.OpCodes.Status.ExternalSensorAlarm.CorrectedHigh.ToFloat();
                SensorInfo.LowAlarmValue = this.OpCodes.Status.ExternalSensorAlarm.CorrectedLow.ToFloat();

                // User-defined sensors first work out their min and max from the configured
                // decimal places. The raw alarm limits are then converted into the user's scale.
                if (SensorInfo.UserDefinedSensor)
                {
                    SensorInfo.SortOutMinMax((int)this.OpCodes.Status2.ExternalSensorInfo.NumberOfDecimalPlaces, this.SupportsMivaraV1);
                    SensorInfo.HighAlarmValue = SensorInfo.GetUserDefinedValue(SensorInfo.HighAlarmValue, this.SupportsMivaraV1);
                    SensorInfo.LowAlarmValue = SensorInfo.GetUserDefinedValue(SensorInfo.LowAlarmValue, this.SupportsMivaraV1);
                }
                SensorInfo.ActiveHighAlarm = SensorInfo.ActiveLowAlarm = SensorInfo.AlarmEnabled =
                    this.SupportsMivaraV2 ? this.OpCodes.Status.ExternalSensorAlarm.Active : SensorInfo.CheckAlarmConsistency();

                if (SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_AN] != null)
                    SensorsSetupInfoList[(int)SensorIndexEnum.SENSOR_AN].AddSensorSetupInfoIfSetupWasChanged(new MicroXSensorSetupInformation(SensorInfo));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void AddExternalUserDefinedSensor(out SensorInformation SensorInfo)
        {
            // The definition is taken from Status2 and then given the standard external-input
            // fields through FillInExternalSensor.
            SensorInfo = this.OpCodes.Status2.ExternalSensorInfo;
            FillInExternalSensor(this, ref SensorInfo, this.OpCodes.Status.ExternalSensorActive);
        }

        public void AddExternalPT100Sensor(out SensorInformation SensorInfo)
        {
            AddExternalPT100Sensor(this, out SensorInfo, this.OpCodes.Status.ExternalSensorActive, new WorkerDelegate(AlarmDelayWorker_DoWork));
        }
        /// <summary>
        /// Static so other code can build a PT100 entry for any device. The system PT100 template
        /// is combined with the given alarm worker, and the common external fields are then filled
        /// in.
        /// </summary>
        public static void AddExternalPT100Sensor(MicroXDevice deviceInfo, out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
        {
            SensorInfo = DataNetBase.Sensors.SensorInformation.Create((SensorInformation)DataNetBase.Sensors.SensorInformation.SystemSensorInfoList[SensorTypeEnum.S_Pt100], AlarmDelayWorker_DoWork);
            FillInExternalSensor(deviceInfo, ref SensorInfo, ExternalSensorActive);
        }

        protected void AddInternalHumiditySensor()
        {
            SensorInfoList[(int)SensorIndexEnum.SENSOR_IL] = SensorInformation.Create((SensorInformation)SensorInformation.SystemSensorInfoList[SensorTypeEnum.HumidityPercent], new WorkerDelegate(AlarmDelayWorker_DoWork));
            SensorInfoList[(int)SensorIndexEnum.SENSOR_IL].SensorInput = (byte)SensorIndexEnum.SENSOR_IL;
            SensorInfoList[(int)SensorIndexEnum.SENSOR_IL].SensorExists = true;
            // The back-reference to the device is set only under the newer calibration scheme;
            // otherwise it stays null.
            SensorInfoList[(int)SensorIndexEnum.SENSOR_IL].deviceInfo = SupportsMivaraV2 ? this : null;
            // The && test keeps a device without an opcode list from dereferencing null; the
            // Status object itself is still assumed to exist.
            SensorInfoList[(int)SensorIndexEnum.SENSOR_IL].ActiveSensor = this.OpCodes != null && this.OpCodes.Status.InternalHumiditySensorActive;
            InitializeAlarms((int)(SensorIndexEnum.SENSOR_IL));
        }

        protected void AddDewPointSensor()
        {
            SensorInfoList[(int)SensorIndexEnum.SENSOR_TD] = SensorInformation.Create((SensorInformation)SensorInformation.SystemSensorInfoList[SensorTypeEnum.DewPoint], new WorkerDelegate(AlarmDelayWorker_DoWork));
            SensorInfoList[(int)SensorIndexEnum.SENSOR_TD].SensorInput = (byte)SensorIndexEnum.SENSOR_TD;
            SensorInfoList[(int)SensorIndexEnum.SENSOR_TD].SensorExists = true;
            SensorInfoList[(int)SensorIndexEnum.SENSOR_TD].deviceInfo = SupportsMivaraV2 ? this : null;
            SensorInfoList[(int)SensorIndexEnum.SENSOR_TD].ActiveSensor = this.OpCodes != null && this.OpCodes.Status.DisplayDewPoint;
            InitializeAlarms((int)(SensorIndexEnum.SENSOR_TD));
        }

        protected void AddExternalSensor()
        {
            // The external slot always starts out as an NTC sensor. PopulateExternalSensor later
            // replaces it according to the reported external type.
            SensorInfoList[(int)SensorIndexEnum.SENSOR_AN] = SensorInformation.Create((SensorInformation)SensorInformation.SystemSensorInfoList[SensorTypeEnum.S_NTC], new WorkerDelegate(AlarmDelayWorker_DoWork));
            SensorInformation SensorInfo = SensorInfoList[(int)SensorIndexEnum.SENSOR_AN];
            FillInExternalSensor(this, ref SensorInfo, this.OpCodes != null && this.OpCodes.Status.ExternalSensorActive);
        }

        protected static void FillInExternalSensor(MicroXDevice device, ref SensorInformation SensorInfo, bool ExternalSensorActive)
        {
            // Every external sensor uses the SENSOR_AN input, starts with both alarm directions
            // off and status OK, and has its delay worker in the Stable state.
            SensorInfo.deviceInfo = device.SupportsMivaraV2 ? device : null;
            SensorInfo.SensorInput = (byte)SensorIndexEnum.SENSOR_AN;
            SensorInfo.SensorExists = true;
            SensorInfo.ActiveSensor = ExternalSensorActive;
            SensorInfo.ActiveHighAlarm = SensorInfo.ActiveLowAlarm = false;
            SensorInfo.AlarmStatus = AlarmStatusEnum.AlarmOK;
            SensorInfo.AlarmDelayWorkerState = SensorInformation.AlarmDelayWorkerStateEnum.Stable;
        }

        protected void PopulateExternalSensorsForCalibration(ref System.Collections.ArrayList SensorList)
        {
            SensorInformation SensorInfo;
            // Adds the three selectable external types in a fixed order (voltage, current, NTC),
            // all marked active and without alarm workers.
            AddExternalVoltage0_10VSensor(out SensorInfo, true, null);
            SensorList.Add(SensorInfo);

            AddExternalCurrent4_20mASensor(out SensorInfo, true, null);
            SensorList.Add(SensorInfo);

            AddExternalNTCSensor(out SensorInfo, true, null);
            SensorList.Add(SensorInfo);
        }

        protected void InitializeAlarms(int SensorIndex)
        {
            // Returns a sensor to a neutral alarm state: no high or low alarm, status OK, and
            // delay worker Stable.
            SensorInfoList[SensorIndex].ActiveHighAlarm = SensorInfoList[SensorIndex].ActiveLowAlarm = false;
            SensorInfoList[SensorIndex].AlarmStatus = AlarmStatusEnum.AlarmOK;
            SensorInfoList[SensorIndex].AlarmDelayWorkerState = SensorInformation.AlarmDelayWorkerStateEnum.Stable;
        }

        #endregion

        public float GetDefinedSensorValue(ushort digitalValue)
        {
            // Converts a raw external reading into the user-defined scale of the current external
            // sensor.
            return SensorInfoList[(int)SensorIndexEnum.SENSOR_AN].GetUserDefinedValue(digitalValue, SupportsMivaraV1);
        }

        #region Set / Get
        public override void UpdateIconState()
        {
            UpdateImage();
        }

        public override void UpdateImage()
        {
            // The icon shows the offline image whenever the Offline getter is true, which includes
            // a disposed parent form.
            if (Offline)
                UpdateImage(DeviceOfflineImage);
            else
                UpdateImage(DeviceOnlineImage);
        }
        #endregion

        #region Methods
        #region Public
        public override APIResult Stop(bool DownloadUnsentData)
        {
            // The DownloadUnsentData argument is ignored.
            return this.Stop();
        }

        public override APIResult ResendSetupAndRun()
        {
            return AutoSetup(true, true);
        }

        public override APIResult Reset(bool doOnlyIfLogger)
        {
            // Sets the interval to 60 in the status cache before AutoSetup, so the default setup
            // is built with that interval and the logger is not started.
            this.OpCodes.Status.Interval = 60;
            return AutoSetup(true, false);
        }

        public override APIResult TurnOff(bool DoOnlyIfLogger)
        {
            // The device is removed only if the stop command was accepted; otherwise the result is
            // Failed and the device stays in place.
            return this.Stop(false) == APIResult.Valid ? this.Remove() : APIResult.Failed;
        }

        public override APIResult ResetCalibration()
        {
            return ResetCalibration(null);
        }

        public APIResult ResetCalibration(System.Windows.Forms.Form parent)
        {
            // Rebuilds the live setup from the current status before the reset, the same way
            // OpenCalibrationDialog backs it up.
            MicroLabAPI.OpCodes.Generic.Setup SetupBackup = (MicroLabAPI.OpCodes.Generic.Setup)Activator.CreateInstance(this.OpCodes.Setup.GetType(), this);
            this.ConstructSetup(ref SetupBackup);
            ReconstructSetup(SetupBackup);
            // With allInputs true the sensor type is not used, so Undefined is passed. The run
            // argument is false, so the logger is not restarted.
            return ResetCalibration(SensorTypeEnum.Undefined, true, false, parent);
        }

        public void ProcessCalibrationRequest(System.Windows.Forms.Form parent, DataNetBase.Forms.ProcessingRequestMessages msgs)
        {
            // Dialog work has to happen on the parent's UI thread, so calls from other threads
            // re-enter through Invoke and return.
            if (parent.InvokeRequired)
            {
                parent.Invoke(new MethodInvoker(delegate
                { ProcessCalibrationRequest(parent, msgs); }));
                return;
            }
            // Each call adds another subscription of the same callback, so repeated requests raise
            // it more than once per calibration.
            WaitForCalibrationToComplete(waitForCalibrationToComplete);
            processingRequest = new ProcessingRequest(msgs);
            processingRequest.StartPosition = FormStartPosition.Manual;
            processingRequest.Show(parent);
        }
        private void waitForCalibrationToComplete(GenericDevice device, bool success)
        {
            // The event can be raised with any device, so results for other devices are ignored.
            if (device.Equals(this))
            {
                if (success)
                {
                    processingRequest.Succeeded();
                }
                else
                    processingRequest.Failed();
            }
        }

        public override APIResult UpdateFirmware()
        {
            // The base class always reports Failed here; firmware upload starts through
            // UploadFirmware or AddOrCancelUpdateFirmware.
            return APIResult.Failed;
        }

        public override APIResult CancelFirmwareUpdate()
        {
            // Only raises the flag; the upload code reads it and stops there.
            FirmwareUpdatePendingCancellation = true;
            return APIResult.Valid;
        }

        public override bool UploadFirmware(bool SilentMode)
        {
            // With no firmware wrapper loaded, an error box is shown and false is returned.
            if (SettingsFile.BaseSettings.FirmwareWrapper == null)
            {
                ErrorMessageBox(MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1457"),
                            MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1458"));
            }
            else
            {
                try
                {
                    // The upload starts only from the regular state. The method still returns true
                    // when no exception occurs, even if the state check skipped the upload.
                    if (base.DeviceState == DeviceStateEnum.RegularState)
                        StartAutoFirmwareUpload(false, false);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        public override APIResult ResetAlarm()
        {
            return APIResult.Failed;
        }
        public override void HandleSoftwareCrash()
        {
        }

        /// <summary>
        /// Builds the multi-line tooltip text. Firmware progress takes priority over download
        /// progress, which takes priority over the latest readings. The ForCalibration argument is
        /// not used.
        /// </summary>
        public override string CreateStringInfoWithData(bool ForCalibration)
        {
            string InfoString = "";

            InfoString = InfoString + GetDeviceTypeName() + "\r\n";
            InfoString += GetSerialNumberFullString();
            InfoString = InfoString + Comment + "\r\n";
            if (Offline)
            {
                InfoString = InfoString + MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG406") + "\r\n";    //offline
            }
            else
            {
                InfoString += this.GetBatteryString();
                InfoString += this.GetFullVersionString();
            }

            // UpdatingFirmware is also true in ProcessingFirmwareUpdate, which has no case here
            // and so adds no extra line.
            if (UpdatingFirmware)
            {
                switch (DeviceState)
                {
                    case DeviceStateEnum.UpdatingFirmware:
                        InfoString = InfoString + MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1460") + this.OpCodes.FirmwareUpload.ProgressPercent.ToString() + "%";//Uploading firmware progress:
                        break;
                    case DeviceStateEnum.FirmwareUpdatePending:
                        InfoString = InfoString + MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1459") + this.OpCodes.FirmwareUpload.FirmwareVersion.ToString();//firmware upload pending for version						
                        break;
                }
            }
            else
                if (Downloading)
            {
                InfoString = InfoString + MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1461") + QueueProgress.ToString() + "%";//Downloading Progress:
            }
            else
                    if (Running)
            {
                DateTime LatestSampleTime;
                LatestSampleTime = DateTime.MinValue;
                // The first pass finds the newest last-sample time among the basic sensors. The
                // second pass lists each sensor whose last sample has exactly that time. With
                // temperature and humidity at 10:00:05 and the external sensor at 10:00:00, only
                // the first two are shown.
                for (int i = 0; i < NumberOfBasicSensors; i++)
                {
                    SensorInformation SensorInfo = SensorInfoList[i];
                    if (SensorInfo == null)
                        continue;
                    if (SensorInfo.ContainsSamples || this.CalibrationMode)
                        if (SensorInfo.GetLastSampleTime(this.CalibrationMode) > LatestSampleTime)
                            LatestSampleTime = SensorInfo.GetLastSampleTime(this.CalibrationMode);
                }

                if (LatestSampleTime > DateTime.MinValue)
                {
                    string LastReadingString = "";
                    for (int i = 0; i < NumberOfBasicSensors; i++)
                    {
                        SensorInformation SensorInfo = SensorInfoList[i];
                        if (SensorInfo == null)
                            continue;
                        if (SensorInfo.ContainsSamples || this.CalibrationMode)
                            if (SensorInfo.GetLastSampleTime(this.CalibrationMode) == LatestSampleTime)
                            {
                                LastReadingString = LastReadingString + SensorInfo.SensorName + ": ";
                                LastReadingString = LastReadingString + SensorInfo.GetLastSampleValue(this.CalibrationMode).ToString(SensorInfo.FormatString) + SensorInfo.SensorUnit;
                                LastReadingString = LastReadingString + " " + SensorInfo.GetAlarmDelayString(SensorInfo.GetLastSampleValue(this.CalibrationMode));

                                LastReadingString += "\r\n";
                            }
                    }

                    if (LastReadingString != "")
                    {
                        InfoString = InfoString + MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG531") + MicroLabAPI.Settings.SettingsFile.BaseSettings.SPACE + LatestSampleTime.ToString(MicroLabAPI.Settings.SettingsFile.BaseSettings.DateTimeFormat) + "\r\n";
                        InfoString += LastReadingString;
                    }
                    // In production mode, the alarm status of each active sensor among indexes 0
                    // to 5 is added; those six entries must exist.
                    if (MicroLabAPI.Settings.SettingsFile.BaseSettings.ProductionMode)
                    {
                        InfoString += "\r\n******* DEBUG ********\r\n";
                        for (int i = 0; i < 6; i++)
                        {
                            SensorInformation SensorInfo = SensorInfoList[i];
                            if (SensorInfo.ActiveSensor)
                                InfoString = InfoString + SensorInfo.SensorName + MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG530") + SensorInfo.AlarmStatus.ToString() + "\r\n";
                        }
                    }
                }
            }

            return InfoString;
        }

        public override Size GetDeviceBoxSize()
        {
            return new Size(GenericDevice.IconBoxSize, GenericDevice.IconBoxSize);
        }

        public override DeviceCapabilityList WhatCanDeviceDo()
        {
            DeviceCapabilityList DeviceCapabilities = new DeviceCapabilityList();
            // An offline device offers only removal. An online device offers the rest, each with
            // two flags worked out from the current settings and state.
            if (Offline)
            {
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.Remove);
                DeviceCapabilities.Remove(DeviceCapabilitiesEnum.RequestLeave); //Regardless, do not let this state disrupt hardware
            }
            else
            {
                DeviceCapabilities.Remove(DeviceCapabilitiesEnum.RequestLeave);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.CancelUpdate, SettingsFile.BaseSettings.ProductionMode, true);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.GetInfo);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.RestartDownload, true, !Downloading && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.StopDownload, true, Downloading);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.CalibrateSensor, true, !Downloading && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.ResetCalibration, true, !Downloading && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.ResendSetup, SettingsFile.BaseSettings.ProductionMode, !Downloading && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.Stop, true, Running && !Downloading);
                // Run is enabled only when nothing else is in progress and neither push-to-run nor
                // timer-run is set, which matches the Runnable property plus the download and
                // firmware checks.
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.Run, true, !Downloading && !UpdatingFirmware && !Running && !this.OpCodes.Status.PushRun && !this.OpCodes.Status.TimerRunEnabled);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.Reset, true, !Downloading && !Running && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.Setup, true, !Running && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.LoadSetup, true, !Running && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.SecretReset, SettingsFile.BaseSettings.ProductionMode, !Running && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.UpdateFirmware, true, !Downloading && !Running && !UpdatingFirmware);
                DeviceCapabilities.Add(DeviceCapabilitiesEnum.CancelFirmwareUpdate, true, UpdatingFirmware);
            }

            return DeviceCapabilities;
        }

        public override DeviceCapabilityList WhatCanDeviceDo(bool multiDevice)
        {
            DeviceCapabilityList DeviceCapabilities = this.WhatCanDeviceDo();
            // In a multi-device selection, Run and Stop are forced on, because each device checks
            // its own state again when the command arrives.
            if (multiDevice)
            {
                if (DeviceCapabilities.Contains(DeviceCapabilitiesEnum.Run))
                    DeviceCapabilities[DeviceCapabilitiesEnum.Run].Enabled = true;

                if (DeviceCapabilities.Contains(DeviceCapabilitiesEnum.Stop))
                    DeviceCapabilities[DeviceCapabilitiesEnum.Stop].Enabled = true;
            }
            return DeviceCapabilities;
        }

        public override bool IsSetupEnabled()
        {
            return true;
        }

        public override bool IsAlarmNotificationEnabled()
        {
            // This single settings flag together with the MicroLite1 type turns alarm
            // notifications off; every other combination leaves them on.
            if (MicroLabAPI.Settings.SettingsFile.BaseSettings.JalneriaVersion && DeviceType == DeviceTypes.Enums.MicroLite1)
                return false;

            return true;
        }
        public override bool CanDeviceSaveData()
        {
            return true;
        }

        public override APIResult CallDevice()
        {
            throw new NotSupportedException();
        }

        public override bool DebugCommand(byte DebugOpCodeByte, string DebugCommandParametersString)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Protected

        public override bool IsDeviceIconBoxLoadable
        {
            get
            {
                // The icon box can be loaded while the device is online, or while the flag set by
                // Dispose is true.
                return (this._IsDeviceIconBoxLoadable || (!Offline));
            }
            set
            {
                this._IsDeviceIconBoxLoadable = value;
            }
        }


        public override bool IsSelectable()
        {
            if (!base.IsSelectable())
                return false;

            //Offline devices cannot control the hardware, ie. Setup
            if (Offline) return false;

            return true;
        }


        public override APIResult Reset()
        {
            throw new NotSupportedException();
        }

        public override APIResult SetDebugMode()
        {
            throw new NotSupportedException();
        }

        public override APIResult TurnOff()
        {
            return TurnOff(false);
        }

        public override void OpenSetupDialog()
        {
            OpenSetupDialog(false, false);
        }

        public void OpenSetupDialog(bool Autorun, bool RunAfterSetup)
        {
            OpenSetupDialog(null, Autorun, RunAfterSetup, null);
        }

        public void OpenSetupDialog(bool Autorun, bool RunAfterSetup, SensorInformation SensorInfo)
        {
            OpenSetupDialog(null, Autorun, RunAfterSetup, SensorInfo);
        }

        public void OpenSetupDialog(GenericSetup[] GenericSetups, bool Autorun, bool RunAfterSetup)
        {
            OpenSetupDialog(GenericSetups, Autorun, RunAfterSetup, null);
        }

        public void OpenSetupDialog(GenericSetup[] GenericSetups, bool Autorun, bool RunAfterSetup, SensorInformation SensorInfo)
        {
            if (!Offline)
            {
                // An offline device gets no dialog. Exceptions from the form, including a null
                // SetupForm after Dispose, are logged and swallowed.
                try
                {
                    SetupForm.ShowDialog(GenericSetups, Autorun, RunAfterSetup, SensorInfo);
                }
                catch (Exception e)
                {
                    WriteToLog("ERROR OpenSetupDialog - " + e.Message);
                }
            }
        }

        public void UpdateImage(Image LoggerImage)
        {
            // Without an icon box there is nothing to draw. Both branches below pass the same
            // images.
            if (DeviceIconBox == null)
                return;

            if (this.Running)
                DeviceIconBox.UpdateStateImage(this, Properties.Resources.empty_device_back, this.BatteryImage, null, LoggerImage);
            else
                DeviceIconBox.UpdateStateImage(this, Properties.Resources.empty_device_back, this.BatteryImage, null, LoggerImage);
        }


        public override APIResult Remove()
        {
            // Marks the icon box as no longer loadable, then lets the coordinator remove the
            // device through Apoptose before the Removed flag is set.
            IsDeviceIconBoxLoadable = false;
            Apoptose(this);
            Removed = true;
            return APIResult.Valid;
        }

        public override GenericDeviceSetupInformation CreateSetupInformationInstance()
        {
            return new MicroXDeviceSetupInformation(this);
        }
        #endregion
        #endregion

        #region Methods
        #region Public
        public void LogIncoming(byte[] bytes)
        {
            LogRaw("INCOMING", bytes);
        }

        public void LogOutgoing(byte[] bytes)
        {
            LogRaw("OUTGOING", bytes);
            // Only USB traffic is copied into the persistent log file, prefixed with the serial
            // number.
            if (CurrentConnectionType == ConnectionTypeEnum.USB)
            {
                WriteToLogFile("[" + SerialNumberString + "]USB <-- " + BitConverter.ToString(bytes) + Environment.NewLine);
            }
        }

        public void LogRaw(string caption, byte[] bytes)
        {
            // BitConverter.ToString writes each byte as two hex digits joined by dashes; for
            // example, the bytes 0x01 and 0xAB become "01-AB".
            string s = BitConverter.ToString(bytes);
            WriteRawData(DateTime.Now.ToString() + " > " + caption + ": " + DeviceTypeName + " [" + base.SerialNumber.ToString() + "]: " + s + Environment.NewLine);
        }

        public static void WriteRawData(string str)
        {
            MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.WriteRaw(str);
        }

        /// <summary>
        /// Log function for debug logs - uses consoles or viewports
        /// </summary>
        public static void WriteToLog(string str)
        {
            try
            {
                // Debug lines are written only while PrintDEBUGMessages is on. Any exception from
                // the settings object is swallowed, so logging can never break the caller.
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.WriteLine(str);
            }
            catch (Exception)
            {                
            }
        }

        public static void WriteSameLine(string str)
        {
            MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.WriteSameLine(str);
        }

        public static void WriteToLog(string str, GenericDevice deviceInfo)
        {
            MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.WriteLine(str, deviceInfo);
        }

        public override void Log(string str)
        {
            // Every line is prefixed with the device type name and serial number, such as "Type
            // [1234]: text".
            WriteToLog(this.DeviceTypeName + " [" + this.SerialNumber.ToString() + "]: " + str);
        }

        public void LogFile(string str)
        {
            WriteToLogFile(this.DeviceTypeName + " [" + this.SerialNumber.ToString() + "]: " + str);
        }


        public override void Log(Exception e)
        {
            this.Log(e.Message);
        }

        public override bool AddOrCancelUpdateFirmware(bool AddUpdate)
        {
            // Firmware updates can be queued or cancelled only after the device is Ready. The true
            // result means the request was passed on, not that it succeeded.
            if (!Ready)
                return false;

            if (AddUpdate)
                StartAutoFirmwareUpload(false, true);
            else
                CancelFirmwareUpdate();
            return true;
        }
        /// <summary>
        /// Calculates the time that this device can record, according to its settings.
        /// </summary>
        public override System.TimeSpan CalculateRecordingTime()
        {
            // Uses ActiveSensorCount, which leaves out the dew point sensor, so a derived channel
            // does not shorten the estimate.
            return GetLoggingDuration(TimeBetweenSamples, ActiveSensorCount, SampleCapacity);
        }

        //gets msg that a cup connected is true or false
        public void CupConnected(bool connected)
        {
            try
            {
                // Adds an annotated time stamp to the external sensor's last sample, with a
                // localized connected or disconnected comment. Any failure, such as a missing
                // sensor, is ignored.
                string comment = connected ? MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1927") : MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1928");
                SensorInformation SensorInfo = SensorInfoList[(int)SensorIndexEnum.SENSOR_AN];
                AddTimeStamp(SensorIndexEnum.SENSOR_AN, new AnnotatedTimeStamp(SensorInfo.LastSampleTime, SensorInfo.LastSampleValue, comment));
            }
            catch { }
        }

        protected void InvokeHardwareTestComplete(bool passed)
        {
            if (HardwareTestCompleteEvent != null)
                HardwareTestCompleteEvent(passed);
        }

        public void SubscribeToTimeStampReceivedEvent(OnItemAddedToListDelegate callback, bool subscribe)
        {
            // Subscribes the callback to, or removes it from, the time-stamp list of every basic
            // sensor; subscribing twice adds it twice.
            for (int i = 0; i < NumberOfBasicSensors; i++)
            {
                if (subscribe)
                    SensorInfoList[i].TimeStampArray.OnItemAddedToListEvent += callback;
                else
                    SensorInfoList[i].TimeStampArray.OnItemAddedToListEvent -= callback;
            }
        }
        public float GetLastSampleValue(SensorIndexEnum sensorIndexEnum)
        {
            int sensorIndex = (int)sensorIndexEnum;
            // Returns NaN when the list is missing, the sensor is inactive, or it has no samples
            // yet, so callers can tell "no value" apart from a real zero.
            if (this.SensorInfoList != null && this.SensorInfoList[sensorIndex].ActiveSensor && this.SensorInfoList[sensorIndex].SampleValueArray != null && this.SensorInfoList[sensorIndex].SampleValueArray.Count > 0)
                return this.SensorInfoList[sensorIndex].GetLastSample();
            return float.NaN;
        }

        public float GetLastTimeStampValue(SensorIndexEnum sensorIndexEnum)
        {
            int sensorIndex = (int)sensorIndexEnum;
            // An inactive sensor gives NaN; otherwise the value of its last time stamp is
            // returned.
            if (this.SensorInfoList != null && this.SensorInfoList[sensorIndex].ActiveSensor && this.SensorInfoList[sensorIndex] != null)
                return this.SensorInfoList[sensorIndex].LastTimeStamp.Value;
            return float.NaN;
        }

        public bool CompareClockAndSample(MicroXDevice deviceInfo, float resolution, bool timeStamp)
        {
            // The other device's sensors are compared against this one's, index by index, up to
            // this device's basic sensor count. The first mismatch ends the loop with false.
            for (int i = 0; i < this.NumberOfBasicSensors; i++)
                if (!deviceInfo.SensorInfoList[i].CompareClockAndSample(this.SensorInfoList[i], resolution, timeStamp))
                    return false;
            return true;
        }
        #endregion

        #region Protected
        public override void SaveDeviceConfiguration()
        {
            SaveFileDialog saveConfigurationFileDialog = new SaveFileDialog();
            saveConfigurationFileDialog.Filter = SettingsFile.SetupFileExtensionFullString;
            saveConfigurationFileDialog.DefaultExt = SettingsFile.SetupFileExtensionFullString;
            // Slashes and backslashes in the type name would break the default file name, so both
            // become underscores; for example, "A/B" becomes "A_B" plus the setup extension.
            saveConfigurationFileDialog.FileName = this.OpCodes.ID.DeviceTypeName.Replace("/", "_").Replace("\\", "_") + SettingsFile.SetupFileExtension;

            if (saveConfigurationFileDialog.ShowDialog(base.ParentForm) == DialogResult.OK)
            {
                try
                {
                    // The live setup is refreshed from the current status before the whole opcode
                    // list is saved. The cast to the EC8xx list type throws for any other list
                    // type, and the catch turns that into the error message.
                    this.ConstructSetup(ref this.OpCodes.Setup);
                    using (AuxiliaryLibrary.Tools.IO IO = new AuxiliaryLibrary.Tools.IO(saveConfigurationFileDialog.FileName, false))
                    {
                        IO.EncryptAndSerialize<MicroLabAPI.OpCodes.EC8xx.OpCodeList>((MicroLabAPI.OpCodes.EC8xx.OpCodeList)this.OpCodes);
                    }
                }
                catch (Exception e)
                {
                    System.Console.Write(e.Message);
                    MessageBox.Show(base.ParentForm, MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1463"));
                }
            }

        }

        public override void LoadDeviceConfiguration()
        {
            OpenFileDialog openConfigurationFileDialog = new OpenFileDialog();
            openConfigurationFileDialog.Filter = SettingsFile.SetupFileExtensionFullString;
            openConfigurationFileDialog.DefaultExt = SettingsFile.SetupFileExtensionFullString;

            if (openConfigurationFileDialog.ShowDialog(base.ParentForm) == DialogResult.OK)
            {
                try
                {
                    // Loading uses the device's own serial number. A false result and an exception
                    // both show the same localized failure message.
                    if (!this.Setup(base.SerialNumber.ToString(), openConfigurationFileDialog.FileName))
                        MessageBox.Show(base.ParentForm, MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1929"));
                }
                catch (Exception)
                {
                    MessageBox.Show(base.ParentForm, MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1929"));
                }
            }
        }

        public override void StartInitialSetupWizard()
        {
            string setupPath = null;
            StartInitialSetupWizard(ref setupPath);
        }

        /// <summary>
        /// The autosetup queue thread-function that starts the autosetup of queued devices.
        /// </summary>
        private static void processAutosetupQueue()
        {
            // Polls every 500 ms until the application reports it is closing. A device that fails
            // RunCheck for its coordinator's parent is dropped from the queue without being set
            // up.
            while (!SettingsFile.BaseSettings.DataSuiteClosing)
            {
                if (autosetupQueue.Count < 1)
                {
                    Thread.Sleep(500);
                    continue;
                }
                MicroXDevice DeviceInfo = autosetupQueue.Dequeue();
                if (SettingsFile.BaseSettings.AutosetupCheck.RunCheck(DeviceInfo.ParentCoordinator.Parent))
                {
                    SettingsFile.BaseSettings.AutosetupCheck.ReportProgress(DeviceInfo, DataNetBase.Settings.Autosetup.StatusEnum.InProcess);
                    // Each device's setup runs on its own thread, so a slow logger does not hold
                    // up the rest of the queue.
                    DeviceInfo.AutosetupThread = new Thread(new ThreadStart(DeviceInfo.PerformAutoSetupAfterInitialization));
                    DeviceInfo.AutosetupThread.Name = "Autosetup Thread";
                    DeviceInfo.AutosetupThread.Start();
                }
            }
        }

        /// <summary>
        /// Automatically setups and/or run a logger (staring the minute the logger inializes or becomes identified) 
        /// with the instructions given in the Autosetup Setting.
        /// </summary>
        public void PerformAutoSetupAfterInitialization()
        {
            // Waits, polling every 100 ms, until the opcode queue is idle, so the setup does not
            // interleave with pending commands. A running logger is stopped first.
            while (this.OpCodes.QueueIsBusy)
                Thread.Sleep(100);
            if (this.Running)
                this.Stop();

            this.Setup(SettingsFile.BaseSettings.AutosetupCheck.File, SettingsFile.BaseSettings.AutosetupCheck.RunAfterSetup);
            // The next OnStatusArrived sees this flag, shows the completion message and reports
            // the autosetup as succeeded.
            AckAutosetupOnStatus = true;
        }
        #endregion

        #region Private

        /// <summary>
        /// Called by devices, informing DeviceControl about what is happening.
        /// </summary>
        public void UpdateToolTip()
        {
            // Forwards only when a coordinator and its tooltip handler exist; otherwise the call
            // does nothing.
            if (this.ParentCoordinator != null && ParentCoordinator.UpdateToolTip != null)
            {
                ParentCoordinator.UpdateToolTip(this);
            }
        }

        public bool SendReportByEMail(BaseReportProfileInformation BoomerangReport, out string ErrorSuccess)
        {
            // Throws when no e-mail handler is available rather than reporting failure through
            // ErrorSuccess.
            if (this.ParentCoordinator != null && ParentCoordinator.SendReportByEMail != null)
            {
                return ParentCoordinator.SendReportByEMail(BoomerangReport, this, out ErrorSuccess);
            }
            else
            {
                throw new Exception("Boomerang delegate is null");
            }
        }

        public virtual void Close()
        {
            // Data is archived and cleared first, then the setup form is closed, and Dispose takes
            // the device offline and releases the opcode list.
            InitializeData();
            if (this.SetupForm != null)
                this.SetupForm.Close();
            this.Dispose();
        }

        protected virtual void Initialize(string UID, SendDelegate SendMethod, Coordinator ParentCoordinator, ProtocolTypeEnum ProtocolType)
        {
            // The concrete class must create OpCodes before calling this; the check turns a
            // missing list into an immediate exception.
            if (this.OpCodes == null)
                throw new NullReferenceException();
            StartInitalSetupWizardWorker = new System.ComponentModel.BackgroundWorker();
            StartInitalSetupWizardWorker.DoWork += new DoWorkEventHandler(StartInitalSetupWizardWorker_DoWork);
            this.ParentCoordinator = ParentCoordinator;

            // Connects the opcode list to the transport and to this device's reading and
            // time-stamp handlers, so incoming data reaches AddSensorReading and AddTimeStamp.
            this.OpCodes.Initialize(SendMethod, this.AddSensorReading, this.AddTimeStamp);
            this.UID = UID;
            this.DownloadPendingCancellation = false;
            // Removal goes back to the coordinator, which lets Remove take an offline device out
            // of the device list.
            this.Apoptose = this.ParentCoordinator.RemoveOfflineDevice;
            this.Comment = null;
        }
        public virtual void OnDeviceReconnect()
        {
            throw new NotSupportedException();
        }

        void StartInitalSetupWizardWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The wizard needs the device icon box, so the worker waits, polling every 100 ms,
            // until one exists.
            while (this.DeviceIconBox == null)
                Thread.Sleep(100);
            StartInitialSetupWizard();
        }

        protected virtual void Initialize()
        {
            if (!Initialized)
            {
                // Creates the delegate once so the instance subscribed here is the same one
                // Dispose later unsubscribes. The subscription itself is repeated on every call.
                OpenMultiSetupDialogHandler = new OpenMultiSetupDialogDelegate(OpenMultiSetupDialog);
                Initialized = true;
            }
            SubscribeToEvent(OpenMultiSetupDialogHandler, true);
            CustomInitialization();
        }

        public void InitializeApoptosis(ApoptoseDelegate ApoptosisMethod)
        {
            Apoptose = ApoptosisMethod;
        }

        public virtual void SetDeviceSensors()
        {
            //Cut Running Alarm Wait Threads
            ArchiveOnlineData(AlarmDelayWorker_DoWork);

            //Create new sensor info list
            for (int i = 0; i < SensorInfoList.Count; i++)
                SensorInfoList[i] = new SensorInformation();
        }

        protected virtual bool AddSensorReading(SensorIndexEnum SensorIndex, float Reading, DateTime TimeStamp)
        {
            try
            {
                // During calibration, readings go to the calibration buffer and skip both the
                // outlier filter and the alarm check.
                if (CalibrationMode)
                {
                    SensorInfoList[(int)SensorIndex].AddInCalibrationMode(TimeStamp, Reading);
                }
                else
                {
                    NewDataWasAddedSinceLastSave = true;

                    int oldSampleValueCount = SensorInfoList[(int)SensorIndex].SampleValueArray.Count;
                    // Needs more than three stored samples and uses the last three. With the last
                    // three at 20, 21 and 22 (average 21), a reading of 70 gives a ratio of 3.33
                    // and a reading of 6 gives 0.29; both are replaced by the previous sample, 22.
                    if (oldSampleValueCount > 3)
                    {
                        double NumOneBefore = SensorInfoList[(int)SensorIndex].SampleValueArray[oldSampleValueCount - 3],
                               NumTwoBefore = SensorInfoList[(int)SensorIndex].SampleValueArray[oldSampleValueCount - 2],
                               NumThreeBefore = SensorInfoList[(int)SensorIndex].SampleValueArray[oldSampleValueCount - 1];
                        double sum = NumOneBefore + NumTwoBefore + NumThreeBefore;
                        double average = sum / 3;

                        // The ratio uses absolute values, so with an average of -10 a reading of
                        // -2 gives 0.2 and is replaced. With an average of 0 the ratio is infinite
                        // and the reading is replaced, except for a reading of 0, which gives NaN
                        // and is kept.
                        if (Math.Abs(Reading / average) > 3 ||
                            Math.Abs(Reading / average) < 0.33)
                        {
                            Reading = SensorInfoList[(int)SensorIndex].SampleValueArray[oldSampleValueCount - 1];
                        }
                    }

                    SensorInfoList[(int)SensorIndex].Add(TimeStamp, Reading);
                    // Alarms are not checked while downloading; CheckForDownloadAlarm checks the
                    // last values afterwards.
                    if (SensorInfoList[(int)SensorIndex].AlarmEnabled && !Downloading)
                        CheckForAlarm(SensorIndex, Reading);
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        protected virtual void CheckForDownloadAlarm()
        {
            // Covers indexes 0 to ActiveSensorCount-1 and skips inactive sensors in that range.
            // Exceptions are ignored because the sensors can disappear while this runs.
            for (int i = 0; i < ActiveSensorCount; i++)
            {
                if (SensorInfoList[i].ActiveSensor)
                {
                    try
                    {
                        CheckForAlarm((SensorIndexEnum)i, SensorInfoList[i].LastSampleValue);
                    }
                    catch (Exception)
                    {
                        //When the logger disappears, the objects checked here may already be deleted.
                    }
                }
            }
        }

        protected virtual void CheckForAlarm(SensorIndexEnum SensorIndex, float Reading)
        {
            // The limits are strict, so a reading equal to a limit counts as in range; with a high
            // limit of 30, a reading of 30 is OK. Each branch starts a delay worker only when the
            // status would change, and the worker decides after the delay.
            if (Reading > SensorInfoList[(int)SensorIndex].HighAlarmValue)
            {
                if (SensorInfoList[(int)SensorIndex].AlarmStatus != AlarmStatusEnum.AlarmHigh)  //Changed from !=AlarmStatusEnum.AlarmOK because alarms are replaced, not only set ok
                {
                    SensorInfoList[(int)SensorIndex].AlarmDelayWorkerState = SensorInformation.AlarmDelayWorkerStateEnum.Ascending;
                    SensorInfoList[(int)SensorIndex].StartAlarmDelay(SensorInfoList[(int)SensorIndex], SensorInformation.AlarmDelayWorkerStateEnum.Ascending, new WorkerDelegate(AlarmDelayWorker_DoWork));
                }
            }
            else if (Reading < SensorInfoList[(int)SensorIndex].LowAlarmValue)
            {
                if (SensorInfoList[(int)SensorIndex].AlarmStatus != AlarmStatusEnum.AlarmLow)
                {
                    SensorInfoList[(int)SensorIndex].AlarmDelayWorkerState = SensorInformation.AlarmDelayWorkerStateEnum.Descending;
                    SensorInfoList[(int)SensorIndex].StartAlarmDelay(SensorInfoList[(int)SensorIndex], SensorInformation.AlarmDelayWorkerStateEnum.Descending, new WorkerDelegate(AlarmDelayWorker_DoWork));
                }
            }
            else if (SensorInfoList[(int)SensorIndex].AlarmStatus != AlarmStatusEnum.AlarmOK)
            {
                SensorInfoList[(int)SensorIndex].AlarmDelayWorkerState = SensorInformation.AlarmDelayWorkerStateEnum.Stable;
                SensorInfoList[(int)SensorIndex].StartAlarmDelay(SensorInfoList[(int)SensorIndex], SensorInformation.AlarmDelayWorkerStateEnum.Stable, new WorkerDelegate(AlarmDelayWorker_DoWork));
            }
        }

        protected virtual bool AddTimeStamp(SensorIndexEnum SensorIndex, AnnotatedTimeStamp annotatedTimeStamp)
        {
            AnnotatedTimeStamp ats = null;
            // Searches every sensor for a time stamp at exactly the same time. If one is found,
            // that object is reused, so sensors share one annotated stamp instead of holding
            // duplicates.
            SensorInfoList.Find(x => { return (ats = x.TimeStampArray.Find(y => { return y.Time == annotatedTimeStamp.Time; })) != null; });
            if (ats == null)
                ats = annotatedTimeStamp;
            SensorInfoList[(int)SensorIndex].TimeStampArray.Add(ats);
            Log("Timestamp registered at (T,V,C): " + ats.Time.ToString() + ", " + ats.Value.ToString() + ", " + ats.Comment);
            return true;
        }

        public override void ArchiveOnlineData()
        {
            ArchiveOnlineData(AlarmDelayWorker_DoWork);
        }

        public virtual void InitializeData()
        {
            // Archives the current samples and stops the alarm workers before the download state
            // and data packets are reset.
            ArchiveOnlineData(AlarmDelayWorker_DoWork);
            StartLookingForHolesInData = false;
            DownloadStartTime = DateTime.MinValue;

            if (this.OpCodes != null)
                this.OpCodes.DataPacket.InitializeData();

            InitializeTimeStampArray();
        }

        private void InitializeTimeStampArray()
        {
            // Clears the time stamps of at most the first six sensors.
            for (int i = 0; i < 6 && i < SensorInfoList.Count; i++)
            {
                SensorInfoList[i].TimeStampArray.Clear();
            }
        }

        public virtual void Assimilate(MicroXDevice deviceInfo, SetDeviceDelegate setDeviceMethod, Coordinator coordinator)
        {
            // Takes over the state of another object that represents the same logger, then closes
            // that object.
            this.Log("Assimilate: " + deviceInfo.SerialNumber.ToString() + " " + deviceInfo.Comment);
            this.Offline = false;
            // PerformDownload makes the next status arrival start DownloadAll and then move to
            // Identified.
            this.IdentificationStage = IdentificationStages.PerformDownload;
            this.FirmwareVersion = deviceInfo.FirmwareVersion;
            // A list with the full six slots is reset in place; a shorter list is replaced by the
            // other object's list.
            if (this.SensorInfoList.Count >= 6)
                this.SetDeviceSensors();
            else
                this.SensorInfoList = deviceInfo.SensorInfoList;
            this.Initialize(deviceInfo.UID, setDeviceMethod, coordinator);
            this.CheckDownloadedDataForAlarm = deviceInfo.CheckDownloadedDataForAlarm;
            this.SensorAlarmStatusChanged = deviceInfo.SensorAlarmStatusChanged;
            this.DeviceAlarmStatusChanged = deviceInfo.DeviceAlarmStatusChanged;
            this.ParentForm = deviceInfo.ParentForm;
            this.SerialNumber = deviceInfo.SerialNumber;
            this.CurrentConnectionType = deviceInfo.CurrentConnectionType;
            // Closing the other object disposes it, which also raises its disconnect event.
            // GetStatus then asks the device for a fresh status so OnStatusArrived runs for this
            // object.
            deviceInfo.Close();
            GetStatus();
        }

        public virtual MicroXDevice CastToSubDeviceType()
        {
            return this;
        }

        #region OpCodes

        /// <summary> Fills the serial number and comment into the setup form. </summary>
        public void PopulateSetupDetails(string SerialNumber, string Comment)
        {
            this.SetupForm.PopulateDetails(SerialNumber, Comment);
        }

        /// <summary> Calculates the loggingtime based on sample interval, sample capacity and number of active sensors.</summary>
        public System.TimeSpan GetLoggingDuration(uint SamplingInterval, int ActiveSensors, int SampleCapacity)
        {
            // A count of 0 falls back to counting the active sensors, which also keeps the
            // division below from being by zero.
            if (ActiveSensors == 0)
                ActiveSensors = GetNumberOfActiveSensors();
            return GetLoggingDurationAux(SamplingInterval, ActiveSensors, SampleCapacity);
        }

        public System.TimeSpan GetLoggingDurationAux(uint SamplingInterval, int ActiveSensors, int SampleCapacity)
        {
            // One second is 10^7 ticks, so the interval is taken in seconds. With an interval of
            // 60, a capacity of 16000 and 2 active sensors, 60 x 16000 / 2 = 480000 seconds, about
            // 5.6 days.
            return new System.TimeSpan(Convert.ToInt64(Math.Pow(10, 7)) * (long)((float)((long)SamplingInterval * SampleCapacity) / (float)ActiveSensors));
        }

        protected void UpdateDeviceAlarmStatus()
        {
            // Any sensor not at AlarmOK makes the device alarm true; only when every sensor up to
            // the hardware maximum is OK is it cleared.
            for (int i = 0; i < GetMaximumNumberOfSensors(); i++)
            {
                if (SensorInfoList[i].AlarmStatus != AlarmStatusEnum.AlarmOK)
                {
                    this.AlarmStatus = true;
                    return;
                }
            }
            this.AlarmStatus = false;
        }

        public virtual DeviceTypes.Enums ClassTypeToDeviceType()
        {
            return this.DeviceType;
        }

        protected virtual void OnStatusArrived()
        {
            ReceivedStatus = true;
            Removed = false;

            // The order matters: the download starts before the stage becomes Identified, and that
            // setter may then start the setup wizard.
            if (IdentificationStage == IdentificationStages.PerformDownload)
            {
                DownloadAll();
                IdentificationStage = IdentificationStages.Identified;
            }

            if (IdentificationStage == IdentificationStages.Identified)
                CheckFirmwareVersionCompatibility();

            if (StatusReceivedEvent != null)
                StatusReceivedEvent();

            // Set by PerformAutoSetupAfterInitialization; cleared here so success is reported only
            // once per autosetup.
            if (AckAutosetupOnStatus)
            {
                AckAutosetupOnStatus = false;
                ShowMessage(MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1930"));
                SettingsFile.BaseSettings.AutosetupCheck.ReportProgress(this, DataNetBase.Settings.Autosetup.StatusEnum.Succeeded);
            }

            // Refreshes the ID information at the end of every status arrival.
            this.OpCodes.UpdateID();
        }

        private void CheckFirmwareVersionCompatibility()
        {
            // The check runs only in production mode, for firmware older than the supported
            // version. The message box needs the UI thread, so other threads re-enter through
            // Invoke.
            if (SettingsFile.BaseSettings.ProductionMode && this.FirmwareVersion < SupportedFirmwareVersion)
            {
                if (ParentForm.InvokeRequired)
                {
                    ParentForm.Invoke(new MethodInvoker(CheckFirmwareVersionCompatibility));
                    return;
                }
                if (DialogResult.Yes == MessageBox.Show(ParentForm, MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1465"), MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1466") + this.SerialNumber.ToString() + MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG1467"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                { //User chose yes
                    StartAutoFirmwareUpload(false, false);
                }
            }
        }

        public virtual void ShutDownDevice()
        { }

        /// <summary>
        /// a function to register a method to the OnDeviceCalibratedEvent
        /// </summary>
        /// <param name="onDeviceCalibrated"></param>
        public void WaitForCalibrationToComplete(OnDeviceCalibratedDelegate onDeviceCalibrated)
        {
            // Adds the handler to OnDeviceCalibratedEvent; OnDeviceCalibrated raises it with the
            // outcome.
            this.OnDeviceCalibratedEvent += onDeviceCalibrated;
        }

        public void WaitForDeviceToDisconnect(OnDeviceReconnectedDelegate onDeviceDisconnected)
        {
            this.OnDeviceDisconnectedEvent += onDeviceDisconnected;
        }

        public void WaitForDeviceToReconnect(OnDeviceReconnectedDelegate onDeviceReconnected)
        {
            // Reconnect events come from the coordinator rather than from the device, because a
            // reconnected logger can arrive as a new object.
            this.ParentCoordinator.OnDeviceReconnectedEvent += onDeviceReconnected;
        }

        public void RemoveWaitForDeviceToReconnect(OnDeviceReconnectedDelegate onDeviceReconnected)
        {
            this.ParentCoordinator.OnDeviceReconnectedEvent -= onDeviceReconnected;
        }

        protected void InvokeOnChangedReferenceDeviceStateEvent(ReferenceDeviceState state)
        {
            if (OnChangedReferenceDeviceStateEvent != null)
                OnChangedReferenceDeviceStateEvent(state);
        }

        protected virtual void OnDeviceInitialized() { }
        #endregion

        public string[] GetFirmwareFileContents()
        {
            // Reads the hex file next to the executable line by line. Any failure shows the
            // exception message and returns null.
            var path = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\EC800.hex";

            List<string> contents = new List<string>();

            try
            {
                using (TextReader reader = new StreamReader(path))
                {
                    string line = null;

                    while ((line = reader.ReadLine()) != null)
                    {
                        contents.Add(line);
                    }

                    reader.Close();
                }
                return contents.ToArray();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        public void AlarmDelayWorker_DoWork(object Parameters)
        {
            // TryEnter means that when another worker already holds the lock, this call returns at
            // once without evaluating.
            if (Monitor.TryEnter(AlarmDelayLock))
            {
                try
                {
                    // Sleeps AlarmDelay seconds in one-second steps and gives up as soon as the
                    // coordinator's parent form is disposed.
                    for (int i = 0; i < AlarmDelay; i++)
                    {
                        Thread.Sleep(1000);
                        if (ParentCoordinator.Parent.IsDisposed)
                        {
                            return;
                        }
                    }

                    // A stopped logger has no alarm to evaluate, so a delay that ends after Stop
                    // has no effect.
                    if (!Running)
                    {
                        return;
                    }

                    // The parameter must be an object array holding the sensor first and its delay
                    // state second.
                    SensorInformation sensor = (Parameters as object[])[0] as SensorInformation;
                    SensorInformation.AlarmDelayWorkerStateEnum stateWhichChangeToWait = (SensorInformation.AlarmDelayWorkerStateEnum)(Parameters as object[])[1];

                    if (AlarmDelayWorkPendingCancellation)
                    {
                        return;
                    }

                    //Alarm looks at the last alarm sample which is monitored by EC logger - last sample that EC measure. not the event time that comes from the dlg file
                    AlarmStatusEnum str = sensor.AlarmStatus;
                    // The decision uses the sensor's latest value at the end of the delay, not the
                    // value that started the worker. With a high limit of 30 and a latest value of
                    // 31, the status becomes AlarmHigh.
                    float floValue = sensor.LastSampleValue;
                    DateTime eventTime = sensor.LastTimeValue;

                    if (sensor.AlarmEnabled)
                    {
                        if (floValue > sensor.HighAlarmValue)
                        {
                            sensor.AlarmStatus = AlarmStatusEnum.AlarmHigh;
                        }
                        else if (floValue < sensor.LowAlarmValue)
                        {
                            sensor.AlarmStatus = AlarmStatusEnum.AlarmLow;
                        }
                        else
                        {
                            sensor.AlarmStatus = AlarmStatusEnum.AlarmOK;
                        }
                    }
                    else
                    {
                        sensor.AlarmStatus = AlarmStatusEnum.AlarmOK;
                    }

                    // Listeners and the device alarm are updated only when the status changed
                    // during this evaluation.
                    if (str != sensor.AlarmStatus)
                    {
                        SensorAlarmStatusChanged(this, (SensorIndexEnum)sensor.SensorInput, eventTime, sensor.AlarmStatus, floValue);
                        UpdateDeviceAlarmStatus();
                    }
                }
                catch (Exception ex)
                {
                    Log("Error in AlarmDelay: " + ex.Message);
                }
                finally
                {
                    Monitor.Exit(AlarmDelayLock);
                }
            }
        }

        public virtual APIResult GetStatus()
        {
            return InvokeOpCode(GenericOpCodeEnum.Status);
        }

        public APIResult AutoSetup()
        {
            return AutoSetup(false, false, null);
        }

        public APIResult AutoSetup(bool Autorun, bool RunAfterSetup)
        {
            return AutoSetup(Autorun, RunAfterSetup, null);
        }

        public void AutoSetup(SensorInformation sensorInformation)
        {
            DefaultSetup(sensorInformation);
        }

        public override APIResult Download()
        {
            // Clears the ignore flag set by a previous cancel, so the new download's data is
            // accepted.
            this.IgnoreDownload = false;
            return this.InvokeOpCode(this.OpCodes.Download.GenericCommand);
        }

        public APIResult OnFailedDownloadRequest(OpCodeInvokerArgs args)
        {
            // Used when a download request fails; it only clears the downloading state, which also
            // resets the progress.
            Downloading = false;
            return APIResult.Valid;
        }

        public virtual APIResult DownloadNext()
        {
            return InvokeOpCode(GenericOpCodeEnum.DownloadNext);
        }

        public virtual APIResult DownloadAnew()
        {
            // Clears the finished flag so the new full download is tracked from the start.
            this.FinishedDownloading = false;
            this.Log("Call DownloadAll");
            return this.InvokeOpCode(GenericOpCodeEnum.Download);
        }


        protected virtual APIResult Download(OpCodeInvokerArgs args)
        {
            try
            {
                // A pending cancellation is consumed here: this one run is skipped and the flag is
                // cleared.
                if (!DownloadPendingCancellation)
                {
                    this.OpCodes.Download.Run();
                }
                else
                {
                    DownloadPendingCancellation = false;
                    return APIResult.Valid;
                }
                return APIResult.Valid;
            }
            catch (Exception)
            {
                return APIResult.Failed;
            }
        }

        protected virtual APIResult DownloadAcked(OpCodeInvokerArgs args)
        {
            return APIResult.Valid;
        }

        public override APIResult DownloadAll()
        {
            // A unit that reports it needs setup is not downloaded.
            if (this.OpCodes.Status.UnitRequiresSetup)
                return APIResult.Failed;
            return DownloadAnew();
        }

        public override APIResult Run()
        {
            // PreRun can cancel before anything is sent. Afterwards, offline devices return
            // OfflineError and devices that are not ready or not runnable return Ignore.
            if (PreRun())
            {
                runIsMainCFRAction = true;
                if (Offline)
                    return APIResult.OfflineError;
                RunAfterSetup = false;
                if (Ready && Runnable)
                    return InvokeOpCode(GenericOpCodeEnum.Run);
            }
            return APIResult.Ignore;
        }

        public bool PreRun()
        {
            // Applies the configured UI language to this thread, so the confirmation text appears
            // in that language.
            if (DataNetBase.Properties.Settings.Default.Language > 0)
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(DataNetBase.Properties.Settings.Default.Language);

            // The context-menu flag is kept only for BT06 devices; for every other type the prompt
            // depends on ShouldPromptRun alone.
            if (this.DeviceType != DeviceTypes.Enums.BT06)
                this.RunFromContextMenu = false;

            if ((this.RunFromContextMenu || this.ShouldPromptRun) && !this.CalibrationMode)
            {
                // A new top-most form is used as the owner, so the confirmation appears above
                // other windows. Any answer other than Yes cancels.
                if (MessageBox.Show(new Form() { TopMost = true }, MicroLabAPI.Settings.SettingsFile.BaseSettings.GetString("MSG428"), MicroLabAPI.Settings.SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return false;
                this.ShouldPromptRun = false;
            }
            return true;
        }

        protected virtual APIResult Run(OpCodeInvokerArgs args)
        {
            try
            {
                runIsMainCFRAction = false;
                // Clears the previous samples and time stamps before the run command is sent, so
                // the new run starts with empty data.
                InitializeData();
                this.OpCodes.Run.Run();
                ShouldPromptRun = true;
                return APIResult.Valid;
            }
            catch (Exception)
            {
                return APIResult.Failed;
            }
        }

        protected APIResult GetStatus(OpCodeInvokerArgs args)
        {
            this.OpCodes.Status.Run();
            return APIResult.Valid;
        }
        protected APIResult MicroLiteIWakeUp(OpCodeInvokerArgs args)
        {
            this.OpCodes.Status.WakeUp();
            return APIResult.Valid;
        }
        public virtual APIResult Stop()
        {
            if (Offline)
                return APIResult.OfflineError;
            // A download in progress blocks Stop. A device that is not ready gets NotReady instead
            // of a command.
            if (Ready && Downloading)
                return APIResult.Failed;
            if (Ready)
                return InvokeOpCode(GenericOpCodeEnum.Stop);
            return APIResult.NotReady;
        }

        protected virtual APIResult Stop(OpCodeInvokerArgs args)
        {
            try
            {
                this.OpCodes.Stop.Run();
                return APIResult.Valid;
            }
            catch (Exception e)
            {
                WriteToLog("ERROR Stop - " + e.Message);
                return APIResult.Failed;
            }
        }

        protected virtual APIResult Stopped(OpCodeInvokerArgs args)
        {
            // The stop acknowledgement clears the device alarm (when Ready) and removes the sensor
            // view buttons.
            AlarmStatus = false;
            RemoveAllSensorViewButtons();
            return APIResult.Valid;
        }

        public virtual APIResult TimerRun()
        {
            return InvokeOpCode(GenericOpCodeEnum.TimerRun);
        }

        public virtual APIResult TimerRun(OpCodeInvokerArgs args)
        {
            this.OpCodes.TimerRun.Run();
            return APIResult.Valid;
        }

        public virtual APIResult Setup()
        {
            return InvokeOpCode(GenericOpCodeEnum.Setup);
        }

        protected virtual APIResult Setup(OpCodeInvokerArgs args)
        {
            this.OpCodes.Setup.Run();
            return APIResult.Valid;
        }

        protected virtual APIResult SetUp(OpCodeInvokerArgs args)
        {
            // After the setup ack, data is cleared only if the logger can still be run, and a
            // fresh status is requested.
            if (Runnable)
                InitializeData();
            GetStatus();
            return APIResult.Valid;
        }

        protected virtual APIResult SNSet(OpCodeInvokerArgs args)
        {
            GetStatus();
            return APIResult.Valid;
        }

        public virtual APIResult SetSN()
        {
            // An empty serial in the SetSN opcode is filled with the device's current serial
            // number, so the command never sends a blank number.
            if (this.OpCodes.SetSN.SerialNumber == null || this.OpCodes.SetSN.SerialNumber == string.Empty)
                this.OpCodes.SetSN.SerialNumber = this.SerialNumber.ToString();
            return InvokeOpCode(GenericOpCodeEnum.SetSN);
        }

        protected virtual APIResult SetSN(OpCodeInvokerArgs args)
        {
            this.OpCodes.SetSN.Run();
            return APIResult.Valid;
        }

        protected virtual APIResult EraseEprom(OpCodeInvokerArgs args)
        {
            try
            {
                this.OpCodes.EraseEprom.Run();
                return APIResult.Valid;
            }
            catch (Exception e)
            {
                WriteToLog("ERROR EraseEprom - " + e.Message);
                return APIResult.Failed;
            }
        }

        protected virtual APIResult EraseEpromAcked(OpCodeInvokerArgs args)
        {
            WriteToLog("Erase Eprom ack");
            return APIResult.Valid;
        }

        /// <summary>
        /// Sets communication setup parameters of device
        /// </summary>
        public virtual APIResult CommSetup()
        {
            return APIResult.Ignore;
        }

        /// <summary>
        /// Sends the pending MicroAir commands to the device
        /// </summary>
        protected virtual APIResult MicroAirCommands(OpCodeInvokerArgs args)
        {
            try
            {
                this.OpCodes.MicroAirCommands.Run();
                return APIResult.Valid;
            }
            catch (Exception e)
            {
                WriteToLog("ERROR MicroAirCommands - " + e.Message);
                return APIResult.Failed;
            }
        }

        protected virtual APIResult MicroAirCommandsAcked(OpCodeInvokerArgs args)
        {
            WriteToLog("MicroAirCommandsAcked ack");
            return APIResult.Valid;
        }

        protected virtual APIResult SetDFU(OpCodeInvokerArgs args)
        {
            try
            {
                // A missing driver is only logged; the DFU command is sent anyway.
                if (!isDFUDriverInstalled())
                {
                    WriteToLog("STM BOOTLOADER (WinUSB) driver isn't installed.  " );
                }

                WriteToLog("Send SetDFU...  ");
                WriteToLogFile("Send SetDFU...  ");
                this.OpCodes.SetDFU.Run();
                return APIResult.Valid;
            }
            catch (Exception e)
            {
                WriteToLog("ERROR SetDFU - " + e.Message);
                return APIResult.Failed;
            }
        }

        protected virtual APIResult SetDFUAcked(OpCodeInvokerArgs args)
        {
            // Records which device has switched to DFU, so the update code can find it.
            activeUpdateDevice = this;
            return APIResult.Valid;
        }

        public bool isDFUDriverInstalled()
        {
            bool drvInstalled = false;
            // Queries the system driver list for a driver with the given name; any match counts as
            // installed.
            ManagementObjectSearcher wmiFourQuery = new ManagementObjectSearcher(new SelectQuery("Win32_SystemDriver") { Condition = "Name = 'WinUSB'" });
            if (wmiFourQuery.Get().Count > 0)
            {
                drvInstalled = true;
            }
            return drvInstalled;
        }

        public bool UpdateML3Firmware(bool recoveryMode)
        {
            long timeout = 10;//secs
            activeUpdateDevice = null;

            // Firmware below 4.01 first needs the bank-2 image; if that step fails the update
            // stops here.
            if (base.FirmwareVersion < 4.01 && this.BurnBANK2Firmware() == false)
            {
                return false;
            }

            inDfuFwUpdate = true;
            Log("UpdateML3Firmware recovery" + recoveryMode);
            LogFile("UpdateML3Firmware recovery" + recoveryMode);

            if (recoveryMode)
            {
                // Recovery mode has no device icon to show progress on, so a separate progress
                // window is opened.
                ShowFirmwareProgress();
            }

            string dfuPath = System.Windows.Forms.Application.StartupPath + "\\dfu-util-static.exe";

            string fwPath = DataNetBase.Settings.SettingsFile.AllUsersPath + "\\Microlite_fw.bin";

            // Both the DFU utility and the firmware image must exist. A missing file ends the
            // update through the Finish method, which resets the shared flags.
            if (!File.Exists(dfuPath))
            {
                WriteToLog("[DFU file can't be found (" + dfuPath + ")");
                FinishUpdateML3Firmware();
                return false;
            }
            if (!File.Exists(fwPath))
            {
                WriteToLog("[DFU Firmware file can't be found (" + fwPath + ")");
                FinishUpdateML3Firmware();
                return false;
            }

            bool dfuFound = false;
            bool timehitout = false;

            DateTime updateStartTime = DateTime.Now;

            WriteToLog("[Waiting for Logger to get into DFU]");
            LogFile("[Waiting for Logger to get into DFU]");
            while (!dfuFound && !timehitout)
            {
                // Each pass runs the utility's list command and reads its output to the end,
                // watching for a fixed identifier line that means the logger is in DFU mode.
                System.Diagnostics.Process dfuproc = new System.Diagnostics.Process() { 
                    StartInfo = new System.Diagnostics.ProcessStartInfo() { FileName = dfuPath, Arguments = "-l", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true } };
                WriteToLog("[Start wait DFU proc]");
                try
                {
                    if (dfuproc.Start())
                    {
                        while (!dfuproc.StandardOutput.EndOfStream)
                        {
                            string output = dfuproc.StandardOutput.ReadLine();
                            WriteToLog("UpdateML3: " + output);
                            LogFile("UpdateML3: " + output);
                            if (output.Contains("Found DFU: [0483:df11]"))
                            {
                                WriteToLog(output);
                                WriteToLog("[Found DFU]");
                                dfuFound = true;
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    WriteToLog("checkDFUproc error for [ " + this.ToString() + " ]: " + e.Message);
                    ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1000)", "");
                    FinishUpdateML3Firmware();
                    return false;
                }

                // Elapsed time is checked only after each full listing run and truncated to whole
                // seconds, so the wait ends once at least 11 seconds have passed.
                if ((long)(DateTime.Now - updateStartTime).TotalSeconds > timeout)
                {
                    timehitout = true;
                    WriteToLog("[Wait for DFU timeout]");
                }
            }

            if(!dfuFound)
            {
                WriteToLog("[*DFU device not found]");
                LogFile("[*DFU device not found]");
                ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1001)", "");
                FinishUpdateML3Firmware();
                return false;
            }

            // The image is written with the programmer command-line tool, and the update succeeds
            // only if that tool reports the verified stage.
            APIResult burnResult = BurnFirmware_ST_CLI(fwPath);

            FinishUpdateML3Firmware();
            return burnResult == APIResult.Valid;
        }

        private void FinishUpdateML3Firmware()
        {
            // Closes the recovery progress window, clears the static DFU flag and resets the
            // settings record of the updated DFU device. All exit paths of the update call this.
            HideFirmwareProgress();
            inDfuFwUpdate = false;
            MicroLabAPI.Settings.SettingsFile.BaseSettings.updatedDFUDevice = SettingsFile.BaseSettings.DFU_DEVICE_NONE;
        }


        //could be cal or normal BT06     
        public bool BurnBANK2Firmware()
        {
            WriteToLog("[Burn BANK 2 Firmware]");
            LogFile("[Burn BANK 2 Firmware]");

            long timeout = 10;//secs
            activeUpdateDevice = null;

            inDfuFwUpdate = true;

            string startupPath = System.Windows.Forms.Application.StartupPath;
            string dfuPath = startupPath + "\\dfu-util-static.exe";

            // The bank-2 image is read from the startup folder, not from the shared user data
            // folder used for the main image.
            string fwPath = startupPath + "\\ML3_Bank2.bin";

            if (!File.Exists(dfuPath))
            {
                WriteToLog("[DFU file can't be found (" + dfuPath + ")");
                FinishUpdateML3Firmware();
                return false;
            }
            if (!File.Exists(fwPath))
            {
                WriteToLog("[DFU Firmware file can't be found (" + fwPath + ")");
                FinishUpdateML3Firmware();
                return false;
            }

            bool dfuFound = false;
            bool timehitout = false;

            DateTime updateStartTime = DateTime.Now;

            WriteToLog("[Waiting for Logger to get into DFU(BANK2)]");

            while (!dfuFound && !timehitout)
            {
                System.Diagnostics.Process dfuproc = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo() { FileName = dfuPath, Arguments = "-l", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true }
                };
                WriteToLog("[Start wait DFU proc(BANK2)]");
                try
                {
                    if (dfuproc.Start())
                    {
                        while (!dfuproc.StandardOutput.EndOfStream)
                        {
                            string output = dfuproc.StandardOutput.ReadLine();

                            WriteToLog(output);
                            if (output.Contains("Found DFU: [0483:df11]"))
                            {
                                WriteToLog(output);
                                WriteToLog("[Found DFU]");
                                dfuFound = true;
                            }
                        }
                        dfuproc.Dispose();
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("(BANK2) checkDFUproc error for [ " + this.ToString() + " ]: " + e.Message);
                    ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1000)", "");
                    FinishUpdateML3Firmware();
                    dfuproc.Dispose();
                    return false;
                }

                if ((long)(DateTime.Now - updateStartTime).TotalSeconds > timeout)
                {
                    timehitout = true;
                    WriteToLog("[Wait for DFU timeout]");
                }
            }

            if (!dfuFound)
            {
                WriteToLog("[*DFU device not found]");
                ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1001)", "");
                FinishUpdateML3Firmware();
                return false;
            }
            // Method 1 is tried twice, then method 2 once. The error shown after the last failure
            // includes the method number, which is 2 at that point.
            int method = 1;
            if (BurnFirmware(dfuPath, fwPath, method, false, true) == APIResult.Failed)
            {
                if (BurnFirmware(dfuPath, fwPath, method, false, true) == APIResult.Failed)
                {
                    method = 2;
                    if (BurnFirmware(dfuPath, fwPath, method, false, true) == APIResult.Failed)
                    {
                        ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1003) m" + method.ToString(), "");
                        FinishUpdateML3Firmware();


                        return false;
                    }
                }
            }

            FinishUpdateML3Firmware();

            return true;
        }



        /// <summary>
        /// Burn external burner firmware
        /// </summary>
        /// <param name="command"></param>
        /// <param name="firmware"></param>
        /// <param name="method">0 for Old firmware without start address support , 1 for  start address support new firmware file, 2 for for start address support uses Internal Flash address</param>
        /// <param name="shell"></param>
        /// <param name="bank2"></param>
        /// <returns></returns>
        protected APIResult BurnFirmware(string command, string firmware, int method, bool shell, bool bank2)
        {
            // Waits two seconds before starting the burn; the method can log and parse output only
            // once the tool is running.
            System.Threading.Thread.Sleep(2000);
            byte curPercent = 0;

            WriteToLog("[Start Burn DFU] m" + method.ToString() + "shell " + shell.ToString());
            WriteToLog("Start Burn DFU" + command + " " + firmware);
            string param2;
            // The main image uses the first start address and adds ":leave"; the bank-2 image uses
            // a different address without it. Method 2 selects the alternate setting by its flash
            // description string, while methods 0 and 1 both use alternate 0 and give identical
            // arguments.
            if (!bank2)
            {
                if (method == 2)//2
                {
                    param2 = "-d 0483:df11 -a \"@Internal Flash  /0x08000000/1536*128g\" -s 0x08000000:leave -D \"" + firmware + "\"";
                }
                else//0,1
                {
                    param2 = "-d 0483:df11 -a 0 -s 0x08000000:leave -D \"" + firmware + "\"";
                }
            }
            else
            if (method == 2)//2
            {
                param2 = "-d 0483:df11 -a \"@Internal Flash  /0x08018000/1536*128g\" -s 0x08018000 -D \"" + firmware + "\"";
            }
            else//0,1
            {
                param2 = "-d 0483:df11 -a 0 -s 0x08018000 -D \"" + firmware + "\"";
            }
            WriteToLog(command + " " + param2);

            System.Diagnostics.Process dfuproc = new System.Diagnostics.Process() {
                StartInfo = new System.Diagnostics.ProcessStartInfo() { FileName = command, Arguments = param2, UseShellExecute = shell, RedirectStandardOutput = true, CreateNoWindow = true } };

            try
            {
                if (dfuproc.Start())
                {
                    WriteToLog("[Burn DFU PRoc] method" + method.ToString());
                    bool foundProc = false;
                    while (!dfuproc.StandardOutput.EndOfStream)
                    {
                        // Output is read on the calling thread, so DoEvents keeps the UI
                        // responsive between lines.
                        System.Windows.Forms.Application.DoEvents();
                        string output = dfuproc.StandardOutput.ReadLine();
                        WriteToLog(output);
                        if (DeviceIconBox != null)
                        {
                            DeviceIconBox.Downloading = true;
                            DeviceIconBox.UpdateQueueProgress(0, true);
                        }
                        // Progress lines contain "[=". The four characters after the last "]" are
                        // parsed, and Int32.Parse accepts surrounding spaces, so " 100%" yields "
                        // 100" and then 100. A line with fewer than four characters after "]"
                        // throws, and the catch returns Failed.
                        if (output.Contains("[="))
                        {
                            int prog = output.LastIndexOf("]");
                            if (prog > 0)
                            {
                                foundProc = true;
                                string n = output.Substring(prog + 1, 4);
                                WriteToLog("[Burn DFU " + n + "% ]");
                                curPercent = (byte)Int32.Parse(n);

                                if (DeviceIconBox != null)
                                    DeviceIconBox.UpdateQueueProgress(curPercent, true);

                                UpdateFirmwareProgress(curPercent);
                            }
                        }
                    }
                    dfuproc.Dispose();
                    // A run with no progress line at all counts as failed.
                    if (foundProc == false)
                        return APIResult.Failed;

                    WriteToLog("[End Burn DFU]");
                }
            }
            catch (Exception e)
            {
                WriteToLog("updateDFUproc error for [ " + this.ToString() + " ]: " + e.Message);
                dfuproc.Dispose();
                return APIResult.Failed;
            }

            // Only a last parsed progress of exactly 100 counts as success.
            if (curPercent != 100)
            {
                return APIResult.Failed;
            }
            return APIResult.Valid;

        }

        /// <summary>
        /// Burn firmware using the ST programmer command line tool.
        /// </summary>
        /// <param name="firmware">Path of the firmware file</param>
        /// <returns></returns>
        protected APIResult BurnFirmware_ST_CLI(string firmware)
        {
            System.Threading.Thread.Sleep(2000);
            byte curPercent = 0;

            string startupPath = System.Windows.Forms.Application.StartupPath;

            var command = startupPath + "\\STM_CLI\\bin\\STM32_Programmer_CLI.exe";
            WriteToLog("Start Burn DFU" + command + " " + firmware);
            // The tool is given the USB port, the image path in quotes and a fixed start address,
            // followed by its other fixed options.
            var param2 = "-c port=USB1 -d \"" + firmware + "\" 0x08000000 -v -s";
            bool shell = false;
            WriteToLog(command + " " + param2);

            System.Diagnostics.Process dfuproc = new System.Diagnostics.Process()
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = command, Arguments = param2, UseShellExecute = shell, 
                    RedirectStandardOutput = true, CreateNoWindow = true
                }
            };

            try
            {
                if (dfuproc.Start())
                {
                    bool foundProc = false;
                    int progression = 0;
                    while (!dfuproc.StandardOutput.EndOfStream)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        string output = dfuproc.StandardOutput.ReadLine();
                        Log("Firmware burn: " + output);
                        LogFile("Firmware burn: " + output);
                        if (DeviceIconBox != null)
                        {
                            DeviceIconBox.Downloading = true;
                            DeviceIconBox.UpdateQueueProgress(0, true);
                        }

                        // Known output phrases map to fixed percentages; for example, a line
                        // containing "Erasing" sets 30. Lines without a known phrase keep the last
                        // value.
                        if (output.Contains("STM32CubeProgrammer"))
                            progression = 5;

                        if (output.Contains("DFU protocol"))
                            progression = 10;

                        if (output.Contains("Opening and parsing"))
                            progression = 20;

                        if (output.Contains("Erasing"))
                            progression = 30;

                        if (output.Contains("Download in Progress"))
                            progression = 40;
                        if (output.Contains("download complete"))
                            progression = 70;

                        if (output.Contains("Verifying..."))
                            progression = 85;

                        if (output.Contains("Download verified successfully"))
                            progression = 100;

                        // Any output line counts as proof the tool ran. Success still needs the
                        // last stage reached to be the verified one, which gives 100.
                        foundProc = true;
                        curPercent = (byte)progression;

                        string n = progression.ToString();
                        Log("[Burn DFU***** " + n + "% ]");
                        LogFile("[Burn DFU *****" + n + "% ]");
                        if (DeviceIconBox != null)
                            DeviceIconBox.UpdateQueueProgress((byte)progression, true);

                        UpdateFirmwareProgress(progression);
                    }

                    dfuproc.Dispose();
                    if (foundProc == false)
                        return APIResult.Failed;

                    WriteToLog("[End Burn DFU]");
                }
            }
            catch (Exception e)
            {
                WriteToLog("updateDFUproc error for [ " + this.ToString() + " ]: " + e.Message);
                dfuproc.Dispose();
                return APIResult.Failed;
            }

            if (curPercent != 100)
            {
                return APIResult.Failed;
            }
            return APIResult.Valid;

        }

        private void ShowFirmwareProgress()
        {
            // The window is created only once; later calls while it exists do nothing.
            if (firmwareProgressForm == null)
            {
                firmwareProgressForm = new FirmwareProgressForm();
                firmwareProgressForm.Show();
                firmwareProgressForm.Refresh();
            }
        }

        private void HideFirmwareProgress()
        {
            // Hides and disposes the window and clears the field, so a later recovery update can
            // open a new one.
            if (firmwareProgressForm != null)
            {
                firmwareProgressForm.Hide();
                firmwareProgressForm.Dispose();
                firmwareProgressForm = null;
            }
        }

        private void UpdateFirmwareProgress(int progress)
        {
            // Progress updates are dropped when no recovery window is open.
            if (firmwareProgressForm != null)
            {
                firmwareProgressForm.UppdateProgress(progress);
            }
        }

        /// <summary>
        /// Same flow as UpdateML3Firmware with a different firmware file, and without the bank-2
        /// step.
        /// </summary>
        public bool UpdateMicrologPRO3Firmware(bool recoveryMode)
        {
            long timeout = 10;//secs
            activeUpdateDevice = null;

            inDfuFwUpdate = true;
            WriteToLog("[DFU Ack] \n");

            if (recoveryMode)
            {
                ShowFirmwareProgress();
            }
            string dfuPath = System.Windows.Forms.Application.StartupPath + "\\dfu-util-static.exe";
            string fwPath = DataNetBase.Settings.SettingsFile.AllUsersPath + "\\Microlog_fw.bin";

            
            if (!File.Exists(dfuPath))
            {
                WriteToLog("[DFU file can't be found (" + dfuPath + ")");
                FinishUpdateMicrologPRO3Firmware();
                return false;
            }
            if (!File.Exists(fwPath))
            {
                WriteToLog("[DFU Firmware file can't be found (" + fwPath + ")");
                FinishUpdateMicrologPRO3Firmware();
                return false;
            }

            bool dfuFound = false;
            bool timehitout = false;

            DateTime updateStartTime = DateTime.Now;

            WriteToLog("[Waiting for Logger to get into DFU]");
            LogFile("[Waiting for Logger to get into DFU]");
            while (!dfuFound && !timehitout)
            {
                System.Diagnostics.Process dfuproc = new System.Diagnostics.Process() {
                    StartInfo = new System.Diagnostics.ProcessStartInfo() { FileName = dfuPath, Arguments = "-l", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true } };
                WriteToLog("[Start wait DFU proc]");
                LogFile("[Start wait DFU proc]");
                try
                {
                    if (dfuproc.Start())
                    {
                        while (!dfuproc.StandardOutput.EndOfStream)
                        {
                            string output = dfuproc.StandardOutput.ReadLine();
                            WriteToLog(output);
                            LogFile(output);
                            if (output.Contains("Found DFU: [0483:df11]"))
                            {
                                WriteToLog(output);
                                WriteToLog("[Found DFU]");
                                dfuFound = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("checkDFUproc error for [ " + this.ToString() + " ]: " + e.Message);
                    ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1000)", "");
                    // This path calls FinishUpdateML3Firmware, which performs the same three reset
                    // steps as FinishUpdateMicrologPRO3Firmware.
                    FinishUpdateML3Firmware();
                    return false;
                }


                // The same 10-second wait as in UpdateML3Firmware, checked after each listing run.
                if ((long)(DateTime.Now - updateStartTime).TotalSeconds > timeout)
                {
                    timehitout = true;
                    WriteToLog("[Wait for DFU timeout]");
                }
            }

            if (!dfuFound)
            {
                WriteToLog("[*DFU device not found]");
                LogFile("*DFU device not found]");
                ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1001)", "");
                FinishUpdateMicrologPRO3Firmware();
                return false;
            }

            APIResult burnResult = BurnFirmware_ST_CLI(fwPath);

            FinishUpdateMicrologPRO3Firmware();
            return burnResult == APIResult.Valid;
        }

        private void FinishUpdateMicrologPRO3Firmware()
        {
            HideFirmwareProgress();
            inDfuFwUpdate = false;
            MicroLabAPI.Settings.SettingsFile.BaseSettings.updatedDFUDevice = SettingsFile.BaseSettings.DFU_DEVICE_NONE;
        }

        /// <summary>
        /// Same flow with its own firmware file; its exit paths use the same reset steps as the
        /// PRO3 update.
        /// </summary>
        public bool UpdateMicroAirFirmware(bool recoveryMode)
        {
            long timeout = 10;//secs
            activeUpdateDevice = null;

            inDfuFwUpdate = true;
            WriteToLog("[DFU Ack] \n");
            if (recoveryMode)
            {
                ShowFirmwareProgress();
            }
            string dfuPath = System.Windows.Forms.Application.StartupPath + "\\dfu-util-static.exe";

            string fwPath = DataNetBase.Settings.SettingsFile.AllUsersPath + "\\MicroAirWifi_fw.bin";

            if (!File.Exists(dfuPath))
            {
                WriteToLog("[DFU file can't be found (" + dfuPath + ")");
                FinishUpdateMicrologPRO3Firmware();
                return false;
            }
            if (!File.Exists(fwPath))
            {
                WriteToLog("[DFU Firmware file can't be found (" + fwPath + ")");
                FinishUpdateMicrologPRO3Firmware();
                return false;
            }

            bool dfuFound = false;
            bool timehitout = false;

            DateTime updateStartTime = DateTime.Now;

            WriteToLog("[Waiting for Logger to get into DFU]");
            while (!dfuFound && !timehitout)
            {
                System.Diagnostics.Process dfuproc = new System.Diagnostics.Process() { 
                    StartInfo = new System.Diagnostics.ProcessStartInfo() { FileName = dfuPath, Arguments = "-l", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true } };
                WriteToLog("[Start wait DFU proc]");
                try
                {
                    if (dfuproc.Start())
                    {
                        while (!dfuproc.StandardOutput.EndOfStream)
                        {
                            string output = dfuproc.StandardOutput.ReadLine();
                            WriteToLog(output);
                            if (output.Contains("Found DFU: [0483:df11]"))
                            {
                                WriteToLog(output);
                                WriteToLog("[Found DFU]");
                                dfuFound = true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    WriteToLog("checkDFUproc error for [ " + this.ToString() + " ]: " + e.Message);
                    ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1000)", "");
                    FinishUpdateML3Firmware();
                    return false;
                }

                if ((long)(DateTime.Now - updateStartTime).TotalSeconds > timeout)
                {
                    timehitout = true;
                    WriteToLog("[Wait for DFU timeout]");
                }
            }

            if (!dfuFound)
            {
                WriteToLog("[*DFU device not found]");
                ErrorMessageBox(SettingsFile.BaseSettings.GetString("MSG1448") + " (e1001)", "");
                FinishUpdateMicrologPRO3Firmware();
                return false;
            }

            APIResult burnResult = BurnFirmware_ST_CLI(fwPath);

            FinishUpdateMicrologPRO3Firmware();
            return burnResult == APIResult.Valid;
        }

        private void FinishUpdateMicroAirFirmware()
        {
            HideFirmwareProgress();
            inDfuFwUpdate = false;
            MicroLabAPI.Settings.SettingsFile.BaseSettings.updatedDFUDevice = SettingsFile.BaseSettings.DFU_DEVICE_NONE;
        }

        public virtual bool EndInvokeOpCode(GenericOpCodeEnum GenericOpCode)
        {
            // Marks the pending opcode as completed in the opcode list, which runs the ack method
            // registered for it.
            return OpCodes.EndInvokeOpCode(GenericOpCode);
        }

        public virtual APIResult InvokeOpCode(GenericOpCodeEnum GenericOpCode)
        {
            return OpCodes.InvokeOpCode(GenericOpCode);
        }

        public virtual APIResult InvokeOpCodeAux(GenericOpCodeEnum GenericOpCode)
        {
            // Each generic opcode is paired with the method that sends it and, for most opcodes, a
            // method run when the device acknowledges it. Opcodes without a case here return
            // Failed.
            switch (GenericOpCode)
            {
                case GenericOpCodeEnum.Status:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(GetStatus), null, this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.Run:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(Run), new APICommandDelegate(RunStarted), this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.Download:
                case GenericOpCodeEnum.DownloadNext:
                case GenericOpCodeEnum.DownloadCancel:

                    return OpCodes.InvokeOpCode(
                            GenericOpCode,
                            new APICommandDelegate(Download),
                            new APICommandDelegate(DownloadAcked),
                            this.DefaultOnFailedMethodArray
                            );
                case GenericOpCodeEnum.SetSN:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(SetSN), new APICommandDelegate(SNSet), this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.Setup:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(Setup), new APICommandDelegate(SetUp), this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.Stop:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(Stop), new APICommandDelegate(Stopped), this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.TimerRun:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(TimerRun), null, this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.SetMemorySize:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(SetMemorySize), null, this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.SetDFU:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(SetDFU), new APICommandDelegate(SetDFUAcked), this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.EraseEprom:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(EraseEprom), new APICommandDelegate(EraseEpromAcked), this.DefaultOnFailedMethodArray);
                case GenericOpCodeEnum.MicroAirCommands:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(MicroAirCommands), new APICommandDelegate(MicroAirCommandsAcked), this.DefaultOnFailedMethodArray);
            }
            return APIResult.Failed;
        }

        public virtual void OpCodeAckArrivedFor(byte[] data, params byte[] OpCodeAcknowledged)
        {
            try
            {
                //translate from opcodes.ec8xx
                MicroLabAPI.OpCodes.EC8xx.OpCodeSendEnum OpCodeSend = (MicroLabAPI.OpCodes.EC8xx.OpCodeSendEnum)OpCodeAcknowledged[0];

                // The ack byte is cast to the EC8xx send enum and its name is parsed into
                // GenericOpCodeEnum, so both enums must use the same member names. A byte with no
                // name gives a null name, Enum.Parse throws, and the catch logs the error and
                // clears Downloading.
                string GenericOpCodeString = System.Enum.GetName(OpCodeSend.GetType(), OpCodeSend);
                GenericOpCodeEnum GenericOpCode = (GenericOpCodeEnum)Enum.Parse(typeof(GenericOpCodeEnum), GenericOpCodeString);
                EndInvokeOpCode(GenericOpCode);
            }
            catch (Exception e)
            {
                WriteToLog("Ack error for [ " + this.ToString() + " ]: " + e.Message);
                Downloading = false;
            }
        }
        #endregion

        #region Ctor


        #region Serialization

        public MicroXDevice(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt) { }

        [System.Runtime.Serialization.OnDeserializedAttribute()]
        public void OnDeserialization(StreamingContext ctxt) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                // Serialization errors are logged and swallowed, so a failing base serializer
                // gives incomplete data instead of an exception.
                base.GetObjectData(info, ctxt);
            }
            catch (Exception e)
            {
                WriteToLog("ERROR GetObjectData - " + e.Message);
            }
        }

        #endregion

        #endregion


        #region IDispose
        public virtual void Dispose()
        {
            // The order matters: the alarm is cleared while the device may still be Ready,
            // SetupForm is cleared so Disposed reads true, and setting Offline clears the running,
            // download and firmware flags.
            IsDeviceIconBoxLoadable = true;
            this.onDeviceInitializedRan = false;
            if (StartInitalSetupWizardWorker != null)
                this.StartInitalSetupWizardWorker.Dispose();
            AlarmStatus = false;
            this.SetupForm = null;
            Offline = true;
            try
            {
                // Errors while disposing the opcode list are ignored so the rest of the teardown
                // still runs.
                this.OpCodes.Dispose();
            }
            catch { }
            // The disconnect event is raised once and then cleared, so handlers are not called by
            // a later Dispose.
            if (this.OnDeviceDisconnectedEvent != null)
                OnDeviceDisconnectedEvent(this);
            this.OnDeviceDisconnectedEvent = null;
            SubscribeToEvent(OpenMultiSetupDialogHandler, false);
        }
        #endregion

        #region Static Methods
        public bool Setup(string setupPath, bool runAfterSetup)
        {
            // Uses the device's own serial number for the loaded setup.
            return (Setup(base.SerialNumber.ToString(), setupPath, runAfterSetup));
        }

        public bool Setup(string serialNumber, string setupPath)
        {
            return Setup(serialNumber, setupPath, false);
        }

        public bool Setup(string serialNumber, string setupPath, bool runAfterSetup)
        {
            MicroLabAPI.OpCodes.OpCodeList newOpCodes = (MicroLabAPI.OpCodes.OpCodeList)Activator.CreateInstance(this.GetOpCodeListClass, this);
            // LoadSetup replaces the list through its out parameter; anything other than Valid
            // means the device is left unchanged and false is returned.
            MicroXDevice.SetupStatusEnum status = MicroXDevice.LoadSetup(setupPath, this, out newOpCodes);
            if (status != SetupStatusEnum.Valid)
                return false;
            newOpCodes.SetSN.SerialNumber = serialNumber;
            // Device type names containing "65535K" take the memory size from the file's Status2;
            // all other types keep the device's current memory size.
            if (this.DeviceTypeName.Contains("65535K"))
                ((MicroLabAPI.OpCodes.EC8xx.SetMemorySize)newOpCodes.SetMemorySize).MemorySize = newOpCodes.Status2.MemorySize;
            else
                ((MicroLabAPI.OpCodes.EC8xx.SetMemorySize)newOpCodes.SetMemorySize).MemorySize = this.MemorySize.Type;
            if (status == SetupStatusEnum.Valid)
            {
                this.Setup(newOpCodes, runAfterSetup);
                return true;
            }
            return false;
        }

        public static MicroLabAPI.OpCodes.OpCodeList LoadSetupFile<T>(string FileName) where T : MicroLabAPI.OpCodes.OpCodeList
        {
            try
            {
                // Decrypts and deserializes the file into the given list type. Failures are logged
                // with the stack trace and thrown again to the caller.
                using (AuxiliaryLibrary.Tools.IO IO = new AuxiliaryLibrary.Tools.IO(FileName, false))
                {
                    return (MicroLabAPI.OpCodes.OpCodeList)IO.DecryptAndDeserialize<T>();
                }
            }
            catch (Exception e)
            {
                MicroXDevice.WriteToLog("Loading Step failed return null: " + e.Message + "@@@" + e.StackTrace);
                throw e;
            }
        }


        public void Setup(MicroLabAPI.OpCodes.OpCodeList newOpCodes, bool runAfterSetup)
        {

            // A running logger is stopped first. The new list is installed and initialized before
            // the old one is disposed, so the commands sent below go through the new list.
            if (this.Running)
                this.Stop();
            MicroLabAPI.OpCodes.OpCodeList oldOpCodes = this.OpCodes;
            this.OpCodes = newOpCodes;
            this.OpCodes.SetBoomerang.ResetActionType();
            this.OpCodes.Initialize(this, this.Send, this.AddSensorReading, this.AddTimeStamp);
            // Status2 and Status arrivals both lead to OnStatusArrived.
            this.OpCodes.Status2.OnStatusArrivedEvent += OnStatusArrived;
            this.OpCodes.Status.OnStatusArrivedEvent += OnStatusArrived;
            oldOpCodes.Dispose();
            this.RunAfterSetup = runAfterSetup;

            // The setup is sent first and the serial number second; each reply is handled by its
            // ack method.
            Setup();
            SetSN();
        }

        public static DataNetBase.Production.SetupFileID LoadSetup(string path, out MicroLabAPI.OpCodes.OpCodeList opCodes)
        {
            // Always loads as the EC8xx list type and returns the file's ID. Exceptions from
            // loading reach the caller.
            opCodes = LoadSetupFile<MicroLabAPI.OpCodes.EC8xx.OpCodeList>(path);
            return opCodes.ID;
        }

        /// <summary>
        /// Loads the given setup file, according to its type, into the given device.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        public static SetupStatusEnum LoadSetup(string path, MicroXDevice deviceInfo, out MicroLabAPI.OpCodes.OpCodeList opCodes)
        {
            // A missing file gives Missing, a null result gives Corrupt, and a list the device is
            // not compatible with gives Incompatible. Any exception also gives Corrupt, and only a
            // Valid file is remembered as the last template.
            FileInfo Tfile = new FileInfo(path);
            SetupStatusEnum status = SetupStatusEnum.Idle;
            opCodes = null;
            try
            {
                if (Tfile.Exists)
                {
                    deviceInfo.Log("Loading setup file: " + path);
                    opCodes = deviceInfo.LoadSetupFile(path);
                    deviceInfo.Log("Setup file loaded successfully. Parsing...");

                    if (opCodes == null)
                    {
                        status = SetupStatusEnum.Corrupt;
                    }
                    else
                        if (deviceInfo.CompatibleWith(opCodes))
                    {
                        status = SetupStatusEnum.Valid;
                        MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.LastTemplateSetupFile = path;
                    }
                    else
                        status = SetupStatusEnum.Incompatible;
                    deviceInfo.Log("Done parsing " + path);
                }
                else
                    status = SetupStatusEnum.Missing;
            }
            catch (Exception)
            {
                status = SetupStatusEnum.Corrupt;
            }
            return status;
        }

        /// <summary>
        /// The result of LoadSetup: Idle only before a check has run, and Valid is the only status
        /// that lets Setup go ahead.
        /// </summary>
        public enum SetupStatusEnum
        {
            Idle,
            Valid,
            Corrupt,
            Missing,
            Incompatible,
        }

        #endregion
        #region Functionality
        public bool UnitHasFunctionality(UnitFunctionalityEnum functionality)
        {
            // A linear search of the subclass's functionality array.
            return this.UnitFunctionalities.Contains(functionality);
        }

        public virtual string IntervalCustomFormat { get { return "HH:mm:ss"; } }

        private void ErrorMessageBox(string error, string title)
        {
            // A new top-most form is used as the owner, so the error box appears above other
            // windows.
            MessageBox.Show(new Form() { TopMost = true }, error, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion
        public static void WriteToLogFile(string str)
        {
            // The lock serializes all writers, because the file name and the writer are shared
            // static state.
            lock (WriteLogFileLock)
            {
                string fileName = "";
                try
                {
                    if (MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.LogFileName == null)
                    {
                        // The file name is built once per run, using the run number padded to four
                        // digits (7 becomes "0007") and the current time.
                        MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.LogFileName = DataNetBase.Settings.SettingsFile.AllUsersPath + "\\DataSuite " + MicroLabAPI.Settings.SettingsFile.BaseSettings.RunNumber.ToString("0000") + " " +
                            System.DateTime.Now.ToString("dd.MM.yy HH.mm.ss") + " - MicroX Log# .txt";
                    }
                    fileName = MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.LogFileName;
                    str = DateTime.Now.ToString() + " " + str;

                    // The writer opens the file in append mode on first use and writes a version
                    // header. Every later line is prefixed with the time and flushed immediately.
                    if (LogFileWriter == null)
                    {
                        LogFileWriter = new StreamWriter(fileName, true);
                        string toWrite = "DataSuite Version: " + MicroLabAPI.Settings.SettingsFile.BaseSettings.AssemblyVersion + "\r\n";
                        LogFileWriter.WriteLine(toWrite);
                    }
                    LogFileWriter.WriteLine(str);
                    LogFileWriter.Flush();

                }
                catch (Exception e)
                {
                    // A failure to write the file is sent to the debug log instead of being
                    // thrown.
                    WriteToLog("LogFile Exception: " + fileName + " " + e.Message);
                }
            }
        }

        private static readonly object WriteLogFileLock = new object();//used for thread safty
        /// <summary>
        /// Created on the first write and kept open for all later writes in this process.
        /// </summary>
        private static StreamWriter LogFileWriter = null;
        #endregion
        #endregion
        #endregion

    }
}
