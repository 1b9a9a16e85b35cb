using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Linq;

using AuxiliaryLibrary.MathLib;

using DataNetBase;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Forms;
using DataNetBase.Sensors;

using MicroLabAPI.Settings;
using MicroLabAPI.OpCodes;


namespace MicroLabAPI.Devices
{
    /// <summary>
    /// Class representing a Bluetooth logger device
    /// </summary>
    public class BluetoothLogger : SubTypes.EC850_16Bit
    {

        private bool _Downloading = false;

        public string btAddress;

        private bool _btConnected;
        public bool BluetoothConnected
        {
            get
            {
                return _btConnected;
            }
            set
            {
                _btConnected = value;
            }
        }


        #region << Virtual Properties >>

        /// <summary>
        /// Gets a boolean indicating whether the device supports averaging
        /// </summary>
        public override bool SupportsAveraging
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a <see cref="System.Version"/> representing the minimum firmware required for boomerang
        /// </summary>
        public override System.Version MinimumFirmwareForBoomerang
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        #endregion // << Virtual Propertires >>

        #region << GenericLogger Overloads >>

        public override void Initialize(SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {
            // The protected overload needs a UID, which the address constructor supplies.
            if (UID == null)
            {
                throw new InvalidOperationException("Unable to initialize empty object");
            }
            Initialize(UID, SetDeviceMethod, ParentCoordinator);
        }

        /// <summary>
        /// Gets a <see cref="ProtocolTypeEnum"/> representing the target listener interface type for the device
        /// </summary>
        public override ProtocolTypeEnum Protocol
        {
            // No listener interface type is reported for this device.
            get { return ProtocolTypeEnum.None; }
        }

        /// <summary>
        /// Gets a <see cref="Version"/> indicating the oldest firmware version to support editable threshold
        /// </summary>
        public override Version ThresholdOldestFW
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the <see cref="Type"/> of the op-code list collection requested by the logger
        /// </summary>
        public override Type GetOpCodeListClass
        {
            get 
            {
                return typeof(MicroLabAPI.OpCodes.ML1.OpCodeList);
            }
        }

        /// <summary>
        /// Gets the recording memory sizes supported by the device
        /// </summary>
        public override MemorySizeInfo[] AvailableMemorySizes
        {
            get
            {
                // There are two memory options, 8000 and 32000 points, each named after its enum
                // value. A new array is built on every read.
                return new List<MemorySizeInfo>()
                {
                    new MemorySizeInfo(MemorySizeEnum._BLU_CF1_8000, MemorySizeEnum._BLU_CF1_8000.ToString(), 8000),
                    new MemorySizeInfo(MemorySizeEnum._BLU_CF1_32000, MemorySizeEnum._BLU_CF1_32000.ToString(), 32000)
                }.ToArray();
            }
        }

        #endregion // << GenericLogger Overloads >>


        /// <summary>
        /// BluetoothLogger constructor
        /// </summary>
        public BluetoothLogger()
        {
            // A device cannot exist without an address. Deserialization goes through the
            // SerializationInfo constructor instead.
            throw new NotSupportedException();
        }
        public BluetoothLogger(string abtAddress)
        {
            btAddress = abtAddress;
            // The Bluetooth address doubles as the device UID; every initialisation path keeps the
            // two equal.
            this.UID = btAddress;
            IsDeviceIconBoxLoadable = true;
        }

        protected override void InitializeDevice(string UID)
        {
            IsDeviceIconBoxLoadable = true;
            btAddress = UID;
            if (this.SensorAlarmStatusChanged == null && ParentCoordinator != null) this.SensorAlarmStatusChanged = ParentCoordinator.SensorAlarmStatusChanged;
            if (DeviceAlarmStatusChanged == null && ParentCoordinator != null) DeviceAlarmStatusChanged = ParentCoordinator.DeviceAlarmStatusChanged;
        }

        protected override void Initialize(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {
            if (this.SensorAlarmStatusChanged == null && ParentCoordinator != null) this.SensorAlarmStatusChanged = ParentCoordinator.SensorAlarmStatusChanged;
            if (DeviceAlarmStatusChanged == null && ParentCoordinator != null) DeviceAlarmStatusChanged = ParentCoordinator.DeviceAlarmStatusChanged;
            this.UID = UID;
            btAddress = UID;
        }

        /// <summary>
        /// SendMethod and ProtocolType are ignored; only the identity is set.
        /// </summary>
        protected override void Initialize(string UID, SendDelegate SendMethod, Coordinator ParentCoordinator, ProtocolTypeEnum ProtocolType)
        {
            this.UID = UID;
            btAddress = UID;
        }

        /// <summary>
        /// BluetoothLogger deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public BluetoothLogger(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }

        /// <summary>
        /// BluetoothLogger serialization method
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctxt"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // btAddress is not written here. OnDeserialization rebuilds it from UID, so the
            // address and UID must stay equal.
            base.GetObjectData(info, ctxt);
        }

        /// <summary>
        /// Event handler for completion of binary deserialization
        /// </summary>
        [OnDeserialized]
        public void OnDeserialization(StreamingContext ctxt)
        {
            // Restore the address from the known UID
            btAddress = base.UID;
        }

        /// <summary>
        /// Activates the multiple device setup dialog
        /// </summary>
        protected override void OpenMultiSetupDialog(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice)
        {
            
        }

        /// <summary>
        /// This method performs all the neccesery steps for the device to associated with at least one sensors<br />
        /// usually it should appear in the constructor
        /// </summary>>
        protected override void CustomInitialization()
        {
            
        }

        /// <summary>
        /// This method setup the logger with supllied data or default values<br />
        /// IT IS FORBIDDEN TO CALL THIS METHOD FROM WITHIN THE API! This is a layout specific method for initial setup wizard only<br />
        /// This method will succeed only once for every device<br />
        /// UI Note: do not cahnge settings is the returned value is success !!
        /// </summary>
        /// <param name="Autorun"></param>
        /// <param name="RunAfterSetup"></param>
        /// <param name="sensorInformation"></param>
        /// <returns>A result represents the method call outcome</returns>
        public override APIResult AutoSetup(bool Autorun, bool RunAfterSetup, SensorInformation sensorInformation)

        {
            // The outcome is always Success, whatever the op-code does. Autorun, RunAfterSetup and
            // sensorInformation are not used.
            OpCodes.Setup.Run();
            return APIResult.Success;
        }

        /// <summary>
        /// Indicated whther the device is in download mode but not if downloading 
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool IsDownloading()
        {
            return false;
        }

        /// <summary>
        /// Informs the device that the device is leaving the coordinator<br />
        /// <b>UI: remove any method calling on this device after call has returned Success</b>
        /// </summary>
        /// <returns>An <see cref="APIResult"/> value representing whether call has succeeded</returns>
        public override APIResult RequestLeave()
        {
            // Leaving the coordinator is the same as removing the device.
            return Remove();
        }

        public override void DeviceIconDoubleClick()
        {
            // DataNetBase Method:
            // Let the DeviceManagerClient decide what do do
            if (DeviceManagerClient.DeviceMenuEvent != null)
            {
                // A double-click always requests the Status menu command.
                DeviceManagerClient.DeviceMenuEvent(this, new DataNetBase.Devices.DeviceMenuEventArgs((GenericDevice)this, DataNetBase.Devices.MenuCommandEnum.Status));
            }
        }

        public override bool LegalSetup()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///  This method is not supported by this device
        /// </summary>
        /// <param name="CalibrationParametersArray"></param>
        /// <returns>Result</returns>
        public override bool LoadCalibration(CalibrationParameterList CalibrationParametersArray)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This method aborts any multi stage task
        /// </summary>
        /// <returns></returns>
        protected override APIResult AuxCancelDownload()
        {
            return APIResult.Success;
        }
        public override string GetDeviceTypeName()
        {
            return DeviceTypeName;
        }

        /// <summary>
        /// Returns a bool indicating whether device can generates its own reports (pdf), otherwise PDF.exe would be ran to generate reports from layouts
        /// </summary>
        /// <returns></returns>
        public override bool CanGenerateReport()
        {
            return true;
        }

        public override bool BatteryAlarmCapable()
        {
            return false;
        }

        /// <summary>
        /// Gets a bool indicating whether the device can generate an alarm condition for connectivity
        /// </summary>
        /// <returns>a bool indicating whether the device can generate an alarm condition for connectivity</returns>
        public override bool ConnectivityAlarmCapable()
        {
            return false;
        }

        /// <summary>
        /// Gets a bool indicationg whether device can show battery level (go offline after recording ended)
        /// </summary>
        ///<returns></returns>
        public override bool ShowBatteryLevelInReport()
        {
            return true;

        }
        /// <summary>
        /// Gets a bool indicating whether the device's firmware version is shown in reports
        /// </summary>
        /// <returns>The device does show its firmware version in reports</returns>     
        public override bool ShowFirmwareVersionInReport()
        {
            return true;
        }
        /// <summary>
        /// Gets a bool indicationg whether device can show out of network statistics 
        /// </summary>
        /// <returns>The device does not show out of network statistics</returns>
        public override bool ShowLeftNetworkInReport()
        {
            return false;
        }

        /// <summary>
        /// Gets a bool indicating whether device can be viewed in sensor view, other devices would not be shown at sensor-view
        /// </summary>
        /// <returns>The device does show in sensor view</returns>
        public override bool ShowOnSensorView()
        {
            return true;
        }
        /// <summary>
        /// Gets a bool indicating whether device can be viewed in generic report module
        /// </summary>
        /// <returns>The device does show at reports</returns>
        public override bool ShowOnReports()
        {
            return true;
        }
        /// <summary>
        /// Downloads the device from the time of last knows data-point. This method may be used for newly created devices
        /// </summary>
        /// <returns></returns>
        public override APIResult DownloadAll()
        {
            return APIResult.Success;
        }
        /// <summary>
        /// Loads a single point parameter set from the device
        /// </summary>
        public override void LoadDeviceConfiguration()
        {
        }
        /// <summary>
        /// Returns a list with all the possible operations on the device list
        /// </summary>
        /// <returns></returns>
        public override DeviceCapabilityList WhatCanDeviceDo()
        {
            DeviceCapabilityList DeviceCapabilitiesList = new DeviceCapabilityList();
            // An offline device may only be viewed or removed from the list. Every other command
            // appears only while online.
            if (base.Offline)
            {
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.ViewProperties);
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.RemoveFromList, true, true);
            }
            else
            {
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.Setup);
                // Firmware upload and calibration are blocked while downloading or while a
                // firmware update is in progress.
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.UploadFirmware, true, (!Downloading && !UpdatingFirmware));
                // Stop is enabled exactly while a download is running.
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.StopDownloading, true, Downloading);
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.UntimedCalibration, true, (!Downloading && !UpdatingFirmware));
                // Pause needs a running logger that is not downloading; Start needs the opposite,
                // and also no firmware update.
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.PauseLogger, true, (Running && !Downloading));
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.StartLogger, true, (!Downloading && !UpdatingFirmware && !Running));
                // Download needs the logger stopped, idle and not updating firmware. Boomerang
                // download does not check Downloading.
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.DownloadDevice, true, (!Downloading && !Running && !UpdatingFirmware));
                DeviceCapabilitiesList.Add(DeviceCapabilitiesEnum.DownloadBoomerangMeasurements, true, (!Running && !UpdatingFirmware));

            }
            return DeviceCapabilitiesList;
        }

        public override void Log(string str)
        {
            // Each entry is prefixed with type and serial, for example "TypeName [1234]: message".
            MicroXDevice.WriteToLog(DeviceTypeName + " [" + SerialNumber.ToString() + "]: " + str);
        }

        public override void Log(Exception e)
        {
            // Only the message is logged; the stack trace and inner exceptions are dropped.
            Log(e.Message);
        }

        /// <summary>
        /// MicroUSB device alarm status
        /// </summary>
        public override bool AlarmStatus
        {
            get
            {
                return base.AlarmStatus;
            }
            set
            {
                // The setter acts only when the device is Ready and the value actually changes, so
                // setting the same value twice raises no second event.
                if (Ready && base.AlarmStatus != value)
                {
                    // The base state is stored before the sensors are cleared and before the event
                    // fires, so handlers see the final state.
                    base.AlarmStatus = value;
                    if (!value)
                    {
                        // This cast needs SensorInfoList to be a List<SensorInformation>; any
                        // other collection type throws InvalidCastException here.
                        foreach (SensorInformation Sensor in (List<SensorInformation>)SensorInfoList)
                        {
                            Sensor.AlarmStatus = AlarmStatusEnum.None;
                        }
                    }
                    UpdateImage();
                    // Handlers receive the new value; nothing is raised while the device is not
                    // Ready.
                    if (DeviceAlarmStatusChanged != null) DeviceAlarmStatusChanged(this, value);
                }
            }
        }

        /// <summary>
        /// Sets the device's flag to MUST INFORM SERVER and sends the appropriate Op-Code
        /// </summary>
        /// <param name="DoOnlyIfLogger"></param>
        /// <returns></returns>
        public override APIResult Reset(bool DoOnlyIfLogger)
        {
            // This is a modal prompt, so it must run on the UI thread. Declining reports Success
            // without any action; a confirmed reset is the logger's reset of the base class.
            if (MessageBox.Show("Are you sure you wish to reset unit?", "Unit Reset", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                return base.Reset(DoOnlyIfLogger);
            }
            return APIResult.Success;
        }

        /// <summary>
        /// Gets the full firwmare version
        /// </summary>
        public override System.Version FullFirmwareVersion
        {
            get
            {
                IntegerFraction Fraction = new IntegerFraction(FirmwareVersion);
                // The fractional part of a float such as 1.23f is stored as slightly less than
                // 0.23, so the 0.001 offset keeps the truncation below from dropping a digit. For
                // example, 0.2299999 + 0.001 = 0.231, times 100 gives 23.1, which truncates to 23
                // instead of 22. Only two decimal digits survive: 1.235 also yields 23.
                float Rev = FirmwareVersion - (int)FirmwareVersion + 0.001f;
                // The components are AssemblyVersion, the integer part of FirmwareVersion, the
                // two-digit revision and FWRevision. With AssemblyVersion 2, FirmwareVersion 1.23
                // and FWRevision 5, the result is 2.1.23.5.
                return new System.Version((int)AssemblyVersion, (int)FirmwareVersion, (int)(Rev * 100), (int)FWRevision);
            }
        }

        /// <summary>
        /// Gets the image to be used as a key in the device list tree view
        /// </summary>
        public override int TreeViewImageIndex
        {
            get
            {
                // The index comes from the same static key as the tree-view image, so both agree.
                return TreeViewImageKey.Key;
            }
        }

        /// <summary>
        /// Gets the image to be used as a key in the device list tree view
        /// </summary>
        public static ImageKey TreeViewImageKey
        {
            get
            {
                // Each read builds a new ImageKey and converts the icon resource again. The key is
                // always 15.
                return new ImageKey(15, MicroLabAPI.Properties.Resources.BluLiteTreeView.ToBitmap());
            }
        }

        public override void HandleSoftwareCrash()
        {
            return;
        }

        /// <summary>
        /// used for serializations and for device meun statistics
        /// </summary>
        public virtual DeviceTypes.Enums DeviceType
        {
            get
            { return _DeviceType; }
            set { _DeviceType = value; }


        }

        public override DataNetBase.Devices.APIResult CallDevice()
        {
            throw new NotSupportedException();
        }

        public override string QueueProgressString
        {
            get
            {
                // For example, a QueueProgress of 40 gives "40%".
                return QueueProgress.ToString() + "%";
            }
        }

        public override bool IsDeviceIconBoxLoadable
        {
            get
            {
                // An online device always reports true. The stored flag only decides the offline
                // case.
                return _IsDeviceIconBoxLoadable || !Offline;
            }
            set
            {
                _IsDeviceIconBoxLoadable = value;
            }
        }
        /// <summary>
        /// This boomerang specific api command does not apply here
        /// </summary>
        /// <returns></returns>
        public override byte GetMaximumNumberOfSensors()
        {
            // No sensor count applies, so 0 is returned.
            return 0;
        }

        public override bool DebugCommand(byte DebugOpCodeByte, string DebugCommandParametersString)
        {
            throw new NotSupportedException();

        }
        /// <summary>
        /// HW-specific method, not applicable to this device
        /// </summary>
        public override DataNetBase.Devices.APIResult EraseEprom()
        {
            // Failed is returned so that callers do not treat the erase as done.
            return APIResult.Failed;
        }
        /// <summary>
        /// HW-specific method, not applicable to this device
        /// </summary>
        public override DataNetBase.Devices.APIResult ResetCalibration()
        {
            return APIResult.Failed;
        }

        public override DataNetBase.Devices.APIResult SetDFU()
        {
            return APIResult.Failed;
        }
        /// <summary>
        /// Determines what can be done to a particular device pinned for multi-device operation
        /// </summary>
        /// <param name="multiDevice">indicates whether the device is part of a several selected devices</param>
        /// <returns>an object indicating what can be done to the device under indicated circumstances</returns>
        public override DeviceCapabilityList WhatCanDeviceDo(bool multiDevice)
        {
            // The multi-device list starts from the single-device rules and then overrides some
            // entries.
            DeviceCapabilityList DeviceCapabilitiesList = WhatCanDeviceDo();
            if (multiDevice)
            {
                // Contains is checked before the indexer because the offline list has no Start or
                // Pause entries. Those entries stay absent rather than being added. When present,
                // they are enabled even if the single-device rules disabled them, such as Start
                // while Running.
                if (DeviceCapabilitiesList.Contains(DeviceCapabilitiesEnum.StartLogger)) DeviceCapabilitiesList[DeviceCapabilitiesEnum.StartLogger].Enabled = true;
                if (DeviceCapabilitiesList.Contains(DeviceCapabilitiesEnum.PauseLogger)) DeviceCapabilitiesList[DeviceCapabilitiesEnum.PauseLogger].Enabled = true;
            }
            return DeviceCapabilitiesList;
        }
        /// <summary>
        /// Evaluate if alarms should take place by analyzing the machine's and host's settings
        /// </summary>
        /// <returns>Indicates whether alarms should generate notifications</returns>
        public override bool IsAlarmNotificationEnabled()
        {
            // Notifications are suppressed only for the JalneriaVersion setting combined with a
            // MicroLite1 device type; every other combination allows them.
            if (SettingsFile.BaseSettings.JalneriaVersion && this.DeviceType == DeviceTypes.Enums.MicroLite1) return false;
            return true;
        }
        /// <summary>
        /// TO BE DEPRECATED
        /// </summary>
        /// <returns></returns>
        public override DataNetBase.Devices.APIResult TurnOff()
        {
            // This is equivalent to TurnOff(false).
            return TurnOff(false);
        }

        public override string SerialNumberString
        {
            get
            {
                // The serial number is padded to eight digits: 1234 becomes "00001234". Longer
                // numbers are not truncated.
                return SerialNumber.ToString().PadLeft(8, '0');
            }
        }

        /// <summary>
        /// Used by UI to determine wether the layout used complete set of multiple setup info dialogs
        /// </summary>
        public override bool SupportsMultipleSetupInfos
        {
            get { return false; }
        }

        /// <summary>
        /// This device has no non standard values to save
        /// </summary>
        public override void SaveDeviceConfiguration()
        {
        }

        /// <summary>
        /// Shows a calibration dialog if such exists
        /// </summary>
        public override void OpenCalibrationDialog()
        {

        }
        /// <summary>
        /// Writes the instance to disk
        /// </summary>
        /// <param name="FileDate">Indicates the time stamp of the file's name</param>
        /// <param name="ErrorString">A string representing the device's pechiliar error, empty string if no errors are registered on device</param>
        /// <param name="DataFile">Indicates to save the file in the device's sepcific location</param>
        /// <returns></returns>
        public override bool Save(DateTime FileDate, string ErrorString, bool DataFile)
        {
            // The concrete type argument lets the base class save this device as a
            // BluetoothLogger.
            return base.Save<BluetoothLogger>(FileDate, ErrorString, DataFile);
        }

        public override TimeSpan CalculateRecordingTime()
        {
            // No recording limit is computed. MaxValue stands for an unbounded recording time.
            return TimeSpan.MaxValue;
        }

        /// <summary>
        /// Not supported by this device
        /// </summary>
        /// <returns></returns>
        public override bool SaveCalibrationInformationAsFactoryDefault()
        {
            return false;
        }

        /// <summary>
        /// NOT TO BE USED by this device
        /// </summary>
        public override void UpdateImage()
        {
            return;
        }

        public override GenericDeviceSetupInformation CreateSetupInformationInstance()
        {
            return new MicroLabAPI.SetupInformation.BluetoothSetupInformation(this);
        }
        /// <summary>
        /// indicated that an alarm has been reset and the device is silent
        /// </summary>
        /// <returns></returns>
        public override APIResult ResetAlarm()
        {
            // Resetting alarms is reported as not applicable rather than as failed.
            return DataNetBase.Devices.APIResult.NotApplicable;
        }

        /// <summary>
        /// The initial setup wizard is not used by this device
        /// </summary>
        public override void StartInitialSetupWizard()
        {
        }

        /// <summary>
        /// Resumes the device in full mode
        /// </summary>
        /// <returns></returns>
        public override APIResult Run()
        {
            return APIResult.Success;
        }

        /// <summary>
        /// Stops the device in full mode
        /// </summary>
        /// <returns></returns>
        public override APIResult Stop()
        {
            return APIResult.Success;
        }


        /// <summary>
        /// Stops the device in full mode
        /// </summary>
        /// <returns></returns>
        public override APIResult Stop(bool DownloadUnsentData)
        {
            return APIResult.Success;
        }


        /// <summary>
        /// Downloads the device in full mode
        /// </summary>
        /// <returns></returns>
        public override APIResult Download()
        {
            return APIResult.Success;
        }

        /// <summary>
        /// Gets or sets the recording memory size
        /// </summary>
        public override DataNetBase.Defintions.MemorySizeInfo MemorySize
        {
            get
            {
                return memorySize;
            }
            protected set
            {
                memorySize = value;
            }
        }

        /// <summary>
        /// Sends the appropriate reset Op-Code and changes the device's flag to MUST INFORM SERVER
        /// </summary>
        /// <returns>An <see cref="APIResult"/> value representing whether the call has succeeded</returns>
        public override APIResult Reset()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Firmware auto update is not applicable to this device
        /// </summary>
        /// <param name="EnableAutoUpdate">indicates whether firmware auto update is to be enabled or disabled</param>
        public override void SetFirmwareAutoUpdateMode(bool EnableAutoUpdate)
        {
        }

        /// <summary>
        /// Sends the appropriate turn off Op-Code and changes the device's flag to MUST INFORM SERVER
        /// </summary>
        /// <param name="DoOnlyIfLogger">Indicates to turn off the device only if logger module is launched</param>
        /// <returns>An <see cref="DataNetBase.Devices.APIResult"/> representing whether the call has succeeded</returns>
        public override APIResult TurnOff(bool DoOnlyIfLogger)
        {
            // Removal happens only after a successful stop. Otherwise PermissionDenied is returned
            // and the device stays in the list. DoOnlyIfLogger is not consulted.
            if (Stop(false) == APIResult.Success)
            {
                return Remove();
            }
            else return APIResult.PermissionDenied;
        }

        /// <summary>
        /// Updates the device icon according to stsus
        /// </summary>
        public override void UpdateIconState()
        {
            UpdateImage();
        }

        /// <summary>
        /// Schedules or reverts a HSP upgrade
        /// </summary>
        /// <param name="AddUpdate">indicates whether the method is to add or cancel an existing update</param>
        /// <returns>indicates wether the scheduling had been made</returns>
        public override bool AddOrCancelUpdateFirmware(bool AddUpdate)
        {
            // The request is always reported as scheduled.
            return true;
        }

        /// <summary>
        /// Calls the method to upload a HSP file.<br />
        /// By default the method is silent, however if called from the UI (click event) a prompt will appear if the device is not at factory state (has recorded date).
        /// </summary>
        /// <returns>Indicates wether the HSP had been uploaded</returns>
        public override bool UploadFirmware(bool SilentMode)
        {
            // Nothing is uploaded; false is returned whatever SilentMode is.
            return false;
        }

        public override void OpenSetupDialog()
        {
            // The two flags are passed as false for the default setup dialog.
            OpenSetupDialog(false, false);
        }

        public override GenericLogger LoadDataFromTo(DateTime StartDateTime, DateTime EndDateTime)
        {
            // The concrete type argument makes the returned instance a BluetoothLogger.
            return LoadDataFromTo<BluetoothLogger>(StartDateTime, EndDateTime);
        }
        public override APIResult DownloadTimeStamps()
        {
            throw new NotSupportedException();
        }
        public override SensorTypeEnum ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum SensorType)
        {
            throw new NotSupportedException();
        }

        protected override DataNetBase.Devices.APIResult UpdateCalibration()
        {
            return APIResult.Success;
        }
        public override DataNetBase.Devices.APIResult RestoreFactoryDefaultCalibrationData()
        {
            return APIResult.Success;
        }
        public override DataNetBase.Devices.APIResult GetCalibration()
        {
            // Success is returned regardless of the op-code outcome.
            OpCodes.GetCalibration.Run();
            return APIResult.Success;
        }
        public override APIResult SetCalibration(Form parent, ProcessingRequestMessages msgs)
        {
            return APIResult.Success;
        }

        /// <summary>
        /// Gets a collection of strings representing the firmware tasks available in the firmware update center
        /// </summary>
        public override string[] FirmwareUpdateCenterStringCollection
        {
            get
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Initiates a firmware upgrade ref MicroLabAPI.OpCodes.OpCodeList.FirmwareUploadOpCode
        /// </summary>
        /// <returns></returns>
        public override APIResult FirmwareUpload()
        {
            // Success is returned regardless of the op-code outcome.
            OpCodes.FirmwareUpload.Run();
            return APIResult.Success;
        }
        public override string FirmwareDeviceName
        {
            get
            {
                return "";
            }
        }
        public override bool CanDeviceSaveData()
        {
            return true;
        }
        public override Size GetDeviceBoxSize()
        {
            // The icon box is always square, using the shared IconBoxSize.
            return new Size(GenericDevice.IconBoxSize, GenericDevice.IconBoxSize);
        }

        public override bool IsSetupEnabled()
        { return true; }

        public override string CreateStringInfoWithData(bool ForCalibration)
        {
            // The same text is returned whether or not ForCalibration is set.
            return "Bluetooth device " + btAddress;
        }

        public override MicroXDevice.UnitFunctionalityEnum[] UnitFunctionalities
        {
            get
            {
                List<MicroXDevice.UnitFunctionalityEnum> Result = new List<MicroXDevice.UnitFunctionalityEnum>();
                // The order is CyclicRun, then TestMode in production mode only, then PushToRun
                // and TimerRun.
                Result.Add(MicroXDevice.UnitFunctionalityEnum.CyclicRun);

                if (SettingsFile.BaseSettings.ProductionMode)
                {
                    Result.Add(MicroXDevice.UnitFunctionalityEnum.TestMode);
                }

                Result.Add(MicroXDevice.UnitFunctionalityEnum.PushToRun);
                Result.Add(MicroXDevice.UnitFunctionalityEnum.TimerRun);
                return Result.ToArray();
            }
        }

        protected override APIResult RunStarted(MicroLabAPI.OpCodes.OpCodeInvokerArgs args)
        {
            return APIResult.Success;
        }

        public override APIResult FirmwareUploadDone()
        {
            // Completion of a firmware upload is always reported as Failed.
            return APIResult.Failed;
        }

        #region << GenericDevice Overloads >>

        /// <summary>
        /// Gets an image representing the device battery status
        /// </summary>
        public override System.Drawing.Image BatteryImage
        {
            get
            {
                // An offline device shows no battery image, whatever its last level was.
                if (Offline)
                {
                    return null;
                }
                else
                {
                    // The bounds are inclusive: 25 or below shows the level 1 image, 26 to 50 the
                    // level 2 image, and above 50 no battery image at all.
                    if (this.BatteryLevel <= 25)
                    {
                        return MicroLabAPI.Properties.Resources.status_battery_1_map;
                    }
                    else if (this.BatteryLevel <= 50)
                    {
                        return MicroLabAPI.Properties.Resources.status_battery_2_map;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets an image depicting the device offline
        /// </summary>
        public override System.Drawing.Image DeviceOfflineImage
        {
            get
            {
                // There is only a default branch, so every DeviceType gets the same offline image.
                switch (this.DeviceType)
                {
                    default:
                        return MicroLabAPI.Properties.Resources.EC6xxOffline;
                }
            }
        }

        /// <summary>
        /// Gets an image depicting the device online
        /// </summary>
        public override System.Drawing.Image DeviceOnlineImage
        {
            get
            {
                // There is only a default branch, so every DeviceType gets the same online image.
                switch (this.DeviceType)
                {
                        
                    default:
                        return MicroLabAPI.Properties.Resources.EC6xxOnline;
                }
            }
        }

        public override void Send(byte[] Report)
        {
        }

        public virtual void ConnectLogger()
        {
        }
        #endregion // << GenericDevice Overloads >>

        #region << GenericLogger Overloads >>

        #region << Sensors >>
        protected override void AddInternalDigitalTemperatureSensor()
        {
            // Slot 0 is replaced rather than appended, so SensorInfoList must be a List that
            // already holds at least one entry. Otherwise the cast or the index throws.
            List<SensorInformation> Sensors = (List<SensorInformation>)SensorInfoList;
            Sensors[0] = SensorInformation.Create((SensorInformation)SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalTemperatureSensor], AlarmDelayWorker_DoWork);
            Sensors[0].SensorInput = 0;
            Sensors[0].SensorType = SensorTypeEnum.DigitalTemperatureSensor;
            Sensors[0].SensorExists = true;
            // A device reference is attached only when SupportsMivaraV2 is true; otherwise
            // deviceInfo is null.
            Sensors[0].deviceInfo = (this as MicroXDevice)?.SupportsMivaraV2 == true ? this : null;
            // The null check comes first so that a logger without op-codes gets an inactive sensor
            // instead of a NullReferenceException.
            Sensors[0].ActiveSensor = this.OpCodes != null && this.OpCodes.Status.InternalTemperatureAlarm.Active;
            Sensors[0].Name = "Temperature";
            // The valid range is -20 to 60 for this sensor.
            Sensors[0].SensorMinimum = -20f;
            Sensors[0].SensorMaximum = 60f;
            // Alarms are initialised last, after type, range and active state are set on slot 0.
            InitializeAlarms(0);
        }

        #endregion // << Sensors >>
        public override SensorInformation[] GetStaticSensors()
        {
            throw new NotSupportedException();
        }

        #endregion // << GenericLogger Overloads >>

        #region << EC850_x6Bit Overloads >>

        /// <summary>
        /// Delegate used for the logger's decayion
        /// </summary>
        /// <param name="Device">The device being decayed</param>
        public delegate void ApoptoseDelegate(BluetoothLogger Device);

        #endregion << EC850_x6Bit Overloads >>
    }
}
