/*
 * Drives one USB HID data logger. Received reports go from the USB device's event through
 * OnDataReceived and OpCodes.Analyze, and Analyze then routes them to download, calibration,
 * online-data and error handling. A status packet arrives through OnStatusArrived, which copies
 * the device state, rebuilds the sensor list, requests calibration and boomerang data, and may
 * start a run. Outgoing commands go through InvokeOpCode; InvokeOpCodeAux pairs each one with a
 * send delegate and, where needed, an acknowledgement delegate, and OpCodeAckArrivedFor ends them.
 * Firmware upload, download and the boomerang email report share flags such as Downloading,
 * FinishedDownloading, StartFirmwareUpdateAfterDownload and SendBoomerang, plus getCalibrationMRE,
 * which makes a fresh download wait for calibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using AuxiliaryLibrary.Tools;
using UsbLibrary;
using DataNetBase;
using System.Windows.Forms;
using MicroLabAPI.OpCodes;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Settings;
using DataNetBase.Defintions;
using DataNetBase.Report;
using DataNetBase.Communication;
using System.IO;
using DataNetBase.Forms;
using DataNetBase.Sensors;
using System.Runtime.Serialization;
using DataNetBase.Devices;
using System.Reflection;
using MicroLabAPI.Forms.Common.Firmware;
using MicroLabAPI.Forms.Common;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using AuxiliaryLibrary;

namespace MicroLabAPI.Devices
{
    [Serializable]
    public partial class MicroLogDevice : MicroXDevice, ISerializable, IDisposable
    {
        /// <summary>
        /// Static handle to the class's own Type, so it can be read without an instance.
        /// </summary>
        public static Type Type
        {
            get { return typeof(MicroLogDevice); }
        }

        public static readonly int CommentLength = 15;
        /// <summary>
        /// Width that SerialNumberString left-pads to with zeros.
        /// </summary>
        public static readonly int SNLength = 8;
        public static uint SerialNumberProductionIndex;
        #region red

        /// <summary>
        /// True only when the device's current firmware is below 2.0 and the image loaded for
        /// upload is 2.0 or higher. For example, 1.9 to 2.1 gives true, and 2.0 to 2.1 gives false.
        /// If FirmwareUpload cannot be read, the exception gives false, so DoBeforeFWUpdate shows
        /// no confirmation.
        /// </summary>
        protected override bool requiresFWUpdateNotification
        {
            get
            {
                try
                {
                    return (FirmwareVersion < 2.0f) && (OpCodes.FirmwareUpload.FirmwareVersion >= 2.0f);
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion red

        #region V2

        /// <summary>
        /// Uses the same 2.0 threshold as SupportsYuvalV2. When this is false,
        /// CheckForFWRequirements passes without comparing versions.
        /// </summary>
        public override bool SupportsYuvalV1
        {
            get
            {
                return FirmwareVersion >= 2.0;
            }
        }

        /// <summary>
        /// Firmware 2.0 or newer reports 2.0 as its oldest threshold, and anything older reports
        /// 0.0. For example, 1.35 gives 0.0 and 2.3 gives 2.0.
        /// </summary>
        public override Version ThresholdOldestFW
        {
            get
            {
                if (FirmwareVersion >= 2.0)
                    return new Version(2, 0);
                return new Version(0, 0);
            }
        }

        public override bool SupportsYuvalV2
        {
            get
            {
                return FirmwareVersion >= 2.0;
            }
        }

        /// <summary>
        /// Static so the name is available before an instance exists; the instance
        /// FirmwareDeviceName returns the same text.
        /// </summary>
        public static string staticFirmwareDeviceName
        {
            get { return "MicroLogPRO II Rev. A"; }
        }

        /// <summary>
        /// The EC8xx opcode list type, the same class that Initialize instantiates and that
        /// LoadSetupFile deserializes into.
        /// </summary>
        public override Type GetOpCodeListClass
        {
            get
            {
                return typeof(MicroLabAPI.OpCodes.EC8xx.OpCodeList);
            }
        }


        #endregion V2

        /// <summary>
        /// True while the DefaultCalibration opcode is not in save-default mode. The cast to
        /// IDefaultCalibration throws if that opcode does not implement the interface.
        /// </summary>
        public override bool HasDefaultCalibration
        {
            get
            {
                return ((IDefaultCalibration)OpCodes.DefaultCalibration).SaveDefaultCalibrationMode == false;
            }
        }

        #region PCBAssembly

        /// <summary>
        /// Backing value for PCBAssembly, filled from each status packet.
        /// </summary>
        protected byte _PCBAssembly;
        public byte PCBAssembly
        {
            get
            {
                return _PCBAssembly;
            }
            // Stores the assembly number first. Then, if DeviceType is already known (non-zero)
            // and the assembly is 2 or higher, it converts DeviceType to its 16-bit form.
            // OnStatusArrived assigns DeviceType before PCBAssembly so that this check sees the
            // new type.
            set
            {
                _PCBAssembly = value;
                //Setting the device to its V2 type
                if (DeviceType != 0 && value >= 2)
                {
                    DeviceType = DeviceTypes.ConvertTo16Bit(DeviceType);
                }
            }
        }
        #endregion PCBAssembly

        #region SaveDefaultCalibrationAsFactoryDefault
        /// <summary>
        /// Outside production mode it appends a new line and the localized MSG1918 text to the
        /// save-calibration prompt. In production mode it keeps the base text unchanged.
        /// </summary>
        protected override string AdditionalTextOnSaveCalibrationDefault
        {
            get
            {
                if (SettingsFile.BaseSettings.ProductionMode == false)
                    return Environment.NewLine + SettingsFile.BaseSettings.GetString("MSG1918");

                return base.AdditionalTextOnSaveCalibrationDefault;
            }
        }
        #endregion SaveDefaultCalibrationAsFactoryDefault

        #region BatteryLevel
        /// <summary>
        /// Levels from 0 to 100 display as a percentage, for example 73 becomes "73%". Any value
        /// above 100 displays the localized MSG397 text instead of a number.
        /// </summary>
        public override string BatteryLevelPercentageString
        {
            get
            {
                if (BatteryLevel <= 100)
                    return BatteryLevel.ToString() + "%";

                return (SettingsFile.BaseSettings.GetString("MSG397"));
            }
        }
        #endregion

        #region Averaging
        /// <summary>
        /// Firmware must be strictly above 0.6; a device reporting exactly 0.6 does not offer
        /// averaging.
        /// </summary>
        public override bool SupportsAveraging
        {
            get
            {
                return FirmwareVersion > 0.6f;
            }
        }
        #endregion Averaging

        #region Boomerang
        /// <summary>
        /// Minimum firmware for the boomerang feature is 0.1.20. It is compared against the
        /// device's full firmware version elsewhere.
        /// </summary>
        public override Version MinimumFirmwareForBoomerang
        {
            get
            {
                return new Version(0, 1, 20);
            }
        }
        #endregion

        #region memorySize
        /// <summary>
        /// Maps the reported memory size to a capacity enum: 8000 gives K8, 32000 gives K32, and
        /// any other size gives the enum's default value. The setter throws because capacity is
        /// only ever derived from MemorySize.
        /// </summary>
        public override MicroXDevice.SampleCapacityKEnum SampleCapacityK
        {
            get
            {
                switch (MemorySize.Type)
                {
                    case MemorySizeEnum.Kbytes_8000:
                        return SampleCapacityKEnum.K8;
                    case MemorySizeEnum.Kbytes_32000:
                        return SampleCapacityKEnum.K32;
                }

                return default(MicroXDevice.SampleCapacityKEnum);
            }
            protected set
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region TimeStamp
        /// <summary>
        /// Time stamps are reported as enabled whatever the firmware, while DownloadTimeStamps
        /// itself throws NotSupportedException.
        /// </summary>
        public override bool TimeStampEnabled
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region FWRevision
        /// <summary>
        /// Firmware strictly above 1.35 carries a build revision. GetVersionString uses this to
        /// decide whether to append assembly and revision details.
        /// </summary>
        protected virtual bool HasFirmwareBuild
        {
            get
            {
                return FirmwareVersion > 1.35f;
            }
        }
        #endregion FWRevision

        #region TargetVersion - Upgrade

        /// <summary>
        /// Reports the firmware version of the image held by the FirmwareUpload opcode once that
        /// opcode is initialized, and 0.0 while opcodes are not ready. An exception while reading
        /// falls back to the base value. A value assigned through the setter is therefore only
        /// visible through that fallback.
        /// </summary>
        public override float TargetVersion
        {
            get
            {
                try
                {
                    if (OpCodes != null && OpCodes.FirmwareUpload != null && OpCodes.FirmwareUpload.Initialized)
                        return OpCodes.FirmwareUpload.FirmwareVersion;

                    return 0.0f;
                }
                catch (Exception)
                {
                    return base.TargetVersion;
                }
            }
            set
            {
                base.TargetVersion = value;
            }
        }

        /// <summary>
        /// Set by SetFirmwareAutoUpdateMode when the device is busy, and consumed once by
        /// DownloadFinished. OnStatusArrived clears it when the target version is no longer newer
        /// than the reported firmware.
        /// </summary>
        protected bool StartFirmwareUpdateAfterDownload
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Returns null while the serial number is 0, which is what SetSerialNumber stores when
        /// parsing fails. Otherwise it returns five entries: the literal "false", the comment, the
        /// serial number, the firmware version string and an empty string.
        /// </summary>
        public override string[] FirmwareUpdateCenterStringCollection
        {
            get
            {
                if (SerialNumber == 0u)
                    return null;

                return new string[] { "false", Comment, SerialNumber.ToString(), FirmawareVersionString, "" };
            }
        }

        #region Protocol
        /// <summary>
        /// One protocol value shared by the static ProtocolType and the instance Protocol override.
        /// </summary>
        protected static readonly ProtocolTypeEnum _ProtocolType = ProtocolTypeEnum.EC8xx;
        public static ProtocolTypeEnum ProtocolType
        {
            get
            {
                return _ProtocolType;
            }
        }
        public override ProtocolTypeEnum Protocol
        {
            get
            {
                return _ProtocolType;
            }
        }
        #endregion Protocol
        /// <summary>
        /// Read straight from the last status packet, so it only changes when a new status arrives.
        /// </summary>
        public SensorTypeEnum ExternalSensorType
        {
            get
            {
                return OpCodes.Status.StandardizedExternalSensorType;
            }
        }

        /// <summary>
        /// Shared sensor templates, created once per process from the system sensor list. The
        /// Sensors array returned by GetStaticSensors holds three of them: current, voltage and
        /// NTC.
        /// </summary>
        protected static readonly SensorInformation Current4_20mA = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Current4_20mA]);
        protected static readonly SensorInformation Voltage0_10V = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Voltage0_10V]);
        protected static readonly SensorInformation NTC = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.NTC]);
        protected static readonly SensorInformation PT100;
        protected static readonly SensorInformation[] Sensors = new SensorInformation[] { Current4_20mA, Voltage0_10V, NTC };

        /// <summary>
        /// USB device wrapper. Its setter wires the received and sent events, and Dispose removes
        /// them.
        /// </summary>
        protected SpecifiedDevice _Device;
        public virtual SpecifiedDevice Device
        {
            get
            {
                return _Device;
            }
            // Subscribes to the device's data events only when the value is non-null. Assigning
            // null, as Dispose does, subscribes nothing.
            set
            {
                _Device = value;

                if (value != null)
                {
                    _Device.AppDataRecieved += new DataRecievedEventHandler(Device_DataRecieved);
                    _Device.AppDataSent += new DataSendEventHandler(Device_DataSent);
                }
            }
        }

        public override Image DeviceOfflineImage
        {
            get
            {
                return Properties.Resources.Microlog_map_new_dis;
            }
        }

        public override Image DeviceOnlineImage
        {
            get
            {
                return Properties.Resources.Microlog_map_new;
            }
        }

        public override string FirmwareDeviceName
        {
            get
            {
                return staticFirmwareDeviceName;
            }
        }

        #region HoleHandling

        /// <summary>
        /// Checked only while the device is running. It returns true as soon as any active sensor
        /// reports a gap relative to TimeBetweenSamples. Analyze uses it on online packets to
        /// decide whether to restart the download from the beginning.
        /// </summary>
        public bool HolesFound
        {
            get
            {
                if (Running)
                {
                    foreach (SensorInformation sensorInfo in SensorInfoList)
                    {
                        if ((sensorInfo.ActiveSensor) && sensorInfo.HoleFound(TimeBetweenSamples))
                            return true;
                    }
                }

                return false;
            }
        }

        #endregion HoleHandling

        /// <summary>
        /// GSM is not available on this device; assigning the property throws.
        /// </summary>
        public override bool GSMSupported
        {
            set { throw new NotSupportedException(); }
            get { return false; }
        }

        /// <summary>
        /// Pads to SNLength digits; for example, serial 1234 becomes "00001234".
        /// </summary>
        public override string SerialNumberString
        {
            get
            {
                return SerialNumber.ToString().PadLeft(SNLength, '0');
            }
        }

        #region device specific
        /// <summary>
        /// Offline devices and levels above 50 show no battery icon. Every level from 0 through 50
        /// maps to the same low-battery image.
        /// </summary>
        public override Image BatteryImage
        {
            get
            {
                if (Offline) return null;
                if (BatteryLevel <= 25) return Properties.Resources.status_battery_1_map;
                if (BatteryLevel <= 50) return Properties.Resources.status_battery_1_map;
                return null;
            }
        }
        #endregion device specific
        #region Static
        /// <summary>
        /// The USB vendor and product pair plus the HID class GUID that identify this device type.
        /// GetDeviceType matches incoming VID/PID values against it.
        /// </summary>
        protected static readonly DeviceDescription _DeviceID = new DeviceDescription(4292u, 7948u, Win32Usb.HIDGuid);
        public static DeviceDescription DeviceID
        {
            get
            {
                return _DeviceID;
            }
        }
        #endregion Static

        public override int TreeViewImageIndex
        {
            get { return TreeViewImageKey.Key; }
        }

        /// <summary>
        /// Builds a new ImageKey on every read. TreeViewImageIndex uses only its Key, which is 13.
        /// </summary>
        public static ImageKey TreeViewImageKey
        {
            get { return new ImageKey(13, Properties.Resources.MicrologTree); }
        }

        /// <summary>
        /// This device type offers exactly one memory size, 52000.
        /// </summary>
        public override MemorySizeInfo[] AvailableMemorySizes
        {
            get
            {
                return new List<MemorySizeInfo>
                {
                    new MemorySizeInfo(MemorySizeEnum.Kbytes_52000, MemorySizeEnum.Kbytes_52000.ToString(), 52000)
                }.ToArray();
            }
        }

        /// <summary>
        /// Every unit gets cyclic run, push-to-run, stop-on-key-press and timer run. DeepSleep is
        /// added only when SupportsYuvalV2 holds, which means firmware 2.0 or newer.
        /// </summary>
        public override UnitFunctionalityEnum[] UnitFunctionalities
        {
            get
            {
                var functionalities = new List<UnitFunctionalityEnum>()
                {
                    UnitFunctionalityEnum.CyclicRun,
                    UnitFunctionalityEnum.PushToRun,
                    UnitFunctionalityEnum.StopOnKeyPress,
                    UnitFunctionalityEnum.TimerRun,
                };

                if (SupportsYuvalV2)
                {
                    functionalities.AddRange(new UnitFunctionalityEnum[] 
                    {
                        UnitFunctionalityEnum.DeepSleep,
                    });
                }

                return functionalities.ToArray();
            }
        }
    
        private System.Windows.Forms.Timer CheckDeviceIsRunningTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// The parameterless constructor leaves the object uninitialized; no USB device or opcode
        /// list is set.
        /// </summary>
        public MicroLogDevice()
            : base()
        {
        }

        /// <summary>
        /// Stores only the UID. Initialize(SetDeviceDelegate, Coordinator) must be called
        /// afterwards, and it throws if UID is still null.
        /// </summary>
        public MicroLogDevice(string UID)
        {
            this.UID = UID;
        }

        /// <summary>
        /// Fully wires the object: it obtains the USB device, builds the opcode list and hooks the
        /// status event through Initialize.
        /// </summary>
        public MicroLogDevice(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {
            Initialize(UID, SetDeviceMethod, ParentCoordinator);
        }

        /// <summary>
        /// Closes the generic loader over this type so that the loaded logger is a MicroLogDevice.
        /// </summary>
        public override GenericLogger LoadDataFromTo(DateTime StartDateTime, DateTime EndDateTime)
        {
            return LoadDataFromTo<MicroLogDevice>(StartDateTime, EndDateTime);
        }

        /// <summary>
        /// Does nothing until identification has left the Undefined stage. Under SetSensorLock it
        /// fills internal temperature, internal humidity, the external sensor and dew point, in
        /// that order. An exception is logged and swallowed, which skips the populate steps that
        /// follow it.
        /// </summary>
        public override void PopulateSensorInfo()
        {
            if (IdentificationStage != IdentificationStages.Undefined)
            {
                lock (SetSensorLock)
                {
                    try
                    {
                        PopulateInternalTemperature();
                        PopulateInternalHumidity();
                        PopulateExternalSensor();
                        PopulateDewPoint();
                    }
                    catch (Exception e)
                    {
                        WriteToLog("MicroLogDevice PopulateSensorInfo exception + " + e.Message);
                    }
                }
            }
        }

        #region SaveCalibrationInformationAsFactoryDefault

        /// <summary>
        /// Switches the DefaultCalibration opcode to Save and invokes it. It returns true only when
        /// the invoke result is Success.
        /// </summary>
        public override bool SaveCalibrationInformationAsFactoryDefault()
        {
            OpCodes.DefaultCalibration.Method = MicroLabAPI.OpCodes.Generic.Calibration.DefaultCalibrationMethodEnum.Save;
            if (InvokeOpCode(GenericOpCodeEnum.DefaultCalibration) == APIResult.Success)
                return true;
            else
                return false;
        }
        #endregion SaveCalibrationInformationAsFactoryDefault

        #region RestoreFactoryDefaultCalibrationData

        /// <summary>
        /// If the device is already in save-default mode, it shows a localized error box and
        /// returns NotSupported without sending anything. Otherwise it switches the opcode to
        /// Restore and invokes it.
        /// </summary>
        public override APIResult RestoreFactoryDefaultCalibrationData()
        {
            if (((IDefaultCalibration)OpCodes.DefaultCalibration).SaveDefaultCalibrationMode)
            {
                MessageBox.Show(ParentCoordinator.Parent, SettingsFile.BaseSettings.GetString("MSG1919")
                + Environment.NewLine
                + SettingsFile.BaseSettings.GetString("MSG1920"), SettingsFile.BaseSettings.GetString
                ("MSG1921"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return APIResult.NotSupported;
            }

            OpCodes.DefaultCalibration.Method = MicroLabAPI.OpCodes.Generic.Calibration.DefaultCalibrationMethodEnum.Restore;
            return InvokeOpCode(GenericOpCodeEnum.DefaultCalibration);
        }

        #endregion RestoreFactoryDefaultCalibrationData

        /// <summary>
        /// Asks the device for its current default-calibration mode. GetDefaultCalibrationAcked
        /// handles the reply.
        /// </summary>
        public override APIResult GetDefaultCalibrationMode()
        {
            OpCodes.DefaultCalibration.Method = MicroLabAPI.OpCodes.Generic.Calibration.DefaultCalibrationMethodEnum.Get;
            return InvokeOpCode(GenericOpCodeEnum.DefaultCalibration);
        }

        /// <summary>
        /// Stores the requested save mode on the opcode before invoking it, so the outgoing command
        /// carries the new mode.
        /// </summary>
        public override APIResult SetDefaultCalibrationMode(bool enabled)
        {
            ((IDefaultCalibration)OpCodes.DefaultCalibration).SetSaveDefaultCalibrationMode(enabled);
            return InvokeOpCode(GenericOpCodeEnum.DefaultCalibration);
        }

        /// <summary>
        /// The two single-input MicroLite2 types report 3, and the four combined types report 4.
        /// Any other DeviceType also reports 3, so an unknown type never reports more than 3.
        /// </summary>
        public override byte GetMaximumNumberOfSensors()
        {
            switch (this.DeviceType)
            {
                case DeviceTypes.Enums.MicroLite2_Temp:
                case DeviceTypes.Enums.MicroLite2_External:
                    {
                        return 3;
                    }
                case DeviceTypes.Enums.MicroLite2_Temp_RH:
                case DeviceTypes.Enums.MicroLite2_Temp_External:
                case DeviceTypes.Enums.MicroLite2_RH_External:
                case DeviceTypes.Enums.MicroLite2_Temp_RH_External:
                    {
                        return 4;
                    }
                default:
                    {
                        return 3;
                    }
            }
        }

        #region Save

        /// <summary>
        /// Closes the generic save over this type so that the written file deserializes back as a
        /// MicroLogDevice.
        /// </summary>
        public override bool Save(DateTime FileDate, string ErrorString, bool DataFile)
        {
            return Save<MicroLogDevice>(FileDate, ErrorString, DataFile);
        }

        #endregion Save

        #region Versions

        /// <summary>
        /// The firmware version is formatted with two decimals, for example 1.4 becomes "1.40".
        /// Only in production mode, and only when firmware is above 1.35, are the assembly version
        /// and firmware revision appended.
        /// </summary>
        public override string GetVersionString()
        {
            if (HasFirmwareBuild && SettingsFile.BaseSettings.ProductionMode)
            {
                return FirmwareVersion.ToString("f2")
                    + " AssemblyVersion:" + AssemblyVersion.ToString()
                    + " FW Revision:" + FWRevision.ToString();
            }

            return FirmwareVersion.ToString("f2");
        }


        #endregion Versions

        /// <summary>
        /// Acts only when auto-update is enabled and the loaded image is newer than the device
        /// firmware. A ready, idle device starts uploading at once without a password or stop-mode
        /// check. A busy or downloading device gets StartFirmwareUpdateAfterDownload set so that
        /// DownloadFinished starts the upload later. Errors are logged and not rethrown.
        /// </summary>
        public override void SetFirmwareAutoUpdateMode(bool EnableAutoUpdate)
        {
            try
            {
                if (EnableAutoUpdate && (TargetVersion > FirmwareVersion))
                {
                    if (Ready && !Downloading)
                    {
                        StartAutoFirmwareUpload(false, false);

                    }
                    else
                    {
                        StartFirmwareUpdateAfterDownload = true;
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog("ERROR SetFirmwareAutoUpdateMode - " + e.Message);
            }
        }

        /// <summary>
        /// For an online device outside production mode, the SaveCalibrationAsFactoryDefault entry
        /// from the base list is removed and added back with its state taken from the opcode's
        /// current save mode. The removal keeps the list from holding the capability twice.
        /// </summary>
        public override DeviceCapabilityList WhatCanDeviceDo()
        {
            var capabilities = base.WhatCanDeviceDo();
            if ((this.Offline == false) && (SettingsFile.BaseSettings.ProductionMode == false))
            {
                var defaultCalibration = (this.OpCodes.DefaultCalibration as IDefaultCalibration);
                capabilities.Remove(DeviceCapabilitiesEnum.SaveCalibrationAsFactoryDefault);
                capabilities.Add(DeviceCapabilitiesEnum.SaveCalibrationAsFactoryDefault, defaultCalibration.SaveDefaultCalibrationMode, true);
            }

            return capabilities;
        }

        /// <summary>
        /// Loads a setup file as the EC8xx opcode list, the same type that Initialize creates.
        /// </summary>
        public override MicroLabAPI.OpCodes.OpCodeList LoadSetupFile(string FileName)
        {
            return LoadSetupFile<MicroLabAPI.OpCodes.EC8xx.OpCodeList>(FileName);
        }

        /// <summary>
        /// Throws when there is no USB device or the device is offline. Otherwise it logs the
        /// report and then hands it to the USB layer.
        /// </summary>
        public override void Send(byte[] report)
        {
            if (Device == null || Offline)
                throw new Exception("Device interface not set");

            LogOutgoing(report);
            Device.SendData(report);
        }

        #region Serial number
        /// <summary>
        /// Trims the comment from the status packet so that padding does not reach captions or
        /// reports.
        /// </summary>
        protected virtual void SetComment()
        {
            Comment = OpCodes.Status.Comment.Trim();
        }

        protected virtual void SetSerialNumber()
        {
            SetSerialNumber(OpCodes.Status.SN);
        }

        /// <summary>
        /// Parses the status serial string, for example "00012345" becomes 12345. Text that is not
        /// numeric or overflows a uint throws and is stored as 0, which
        /// FirmwareUpdateCenterStringCollection treats as having no serial.
        /// </summary>
        protected void SetSerialNumber(string sn)
        {
            try
            {
                SerialNumber = Convert.ToUInt32(sn);
            }
            catch (Exception)
            {
                SerialNumber = 0u;
            }
        }
        #endregion

        /// <summary>
        /// Runs under StatusReceivedLock, so two status packets never interleave their updates of
        /// device state.
        /// </summary>
        protected override void OnStatusArrived()
        {
            lock (StatusReceivedLock)
            {
                // On the very first status, a device whose firmware requires a newer application
                // gets the update dialog and is removed. None of the state below is applied to it.
                if (IdentificationStage == IdentificationStages.Undefined && CheckForFWRequirements() == false)
                {
                    OpenRequiresSWUpdateDialog();
                    Remove();

                    return;
                }

                // Ends the pending Status invocation so that the opcode queue can continue with
                // the requests queued below.
                EndInvokeOpCode(GenericOpCodeEnum.Status);

                Ready = true;
                SetComment();
                // DeviceType must be set before PCBAssembly further down, because the PCBAssembly
                // setter converts a known type to its 16-bit form.
                DeviceType = OpCodes.Status.DeviceType;
                SetSerialNumber();
                AlarmDelay = OpCodes.Status.AlarmDelay;
                AlarmStatus = false;
                ShowTemperatureInCelsius = !OpCodes.Status.Fahrenheit;
                CyclicMode = OpCodes.Status.CyclicMode;
                BoomerangActive = OpCodes.Status.BoomerangActive;
                NumberOfSamplesToAverage = OpCodes.Status.AveragePoints;
                FirmwareVersion = OpCodes.Status.FirmwareVersion;
                // A deferred auto-update stays pending only while the target image is still newer
                // than the firmware this status reports.
                StartFirmwareUpdateAfterDownload &= (TargetVersion > FirmwareVersion);

                PCBAssembly = OpCodes.Status.PCBAssembly;
                FWRevision = OpCodes.Status.FWRevision;
                AssemblyVersion = OpCodes.Status.PCBVersion;

                this.PCBVersion = this.OpCodes.Status.PCBVersion;

                StatusRun = OpCodes.Status.RunMode;
                UTC = OpCodes.Status.UTC;
                BatteryLevel = OpCodes.Status.BatteryLevel;
                // The missing-battery warning is shown once per instance, and only in production
                // mode, when the reported level is exactly 0.
                if (BatteryLevel == 0 && SettingsFile.BaseSettings.ProductionMode && !batteryWarningShown)
                {
                    batteryWarningShown = true;
                    MessageBox.Show("BATTERY IS MISSING OR DEFECTIVE", "DataSuite", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                Running = OpCodes.Status.RunMode;
                TimeBetweenSamples = OpCodes.Status.Interval;

                // Updates the caption only when both the icon box and its label exist, as the
                // inline note explains.
                if (DeviceIconBox != null && DeviceIconBox.DeviceLabel != null)      // In case of auto setup right after unselecting VID PID DeviceIconBox and it's label are null.
                    DeviceIconBox.Caption = Comment;

                // Sensor info is rebuilt only after the type and active flags from this status
                // have been stored, because the populate methods read them.
                PopulateSensorInfo();

                // During a download-stage identification, a unit that needs setup and that the
                // coordinator flags for calibration reset gets save-default mode enabled and its
                // calibration reset before calibration is read back.
                if ((IdentificationStage == IdentificationStages.PerformDownload) && OpCodes.Status.UnitRequiresSetup && ParentCoordinator.RequiresCalibrationReset(this))
                {
                    SetDefaultCalibrationMode(true);
                    ResetCalibration();
                }

                // calibration offsets/gains
                GetCalibration();
                // Reads calibration and then the default-calibration mode. UpdateCalibration later
                // sets getCalibrationMRE, which a fresh download waits for.
                GetDefaultCalibrationMode();
                UpdateImage();
                // Boomerang settings are read only when both device and firmware support the
                // feature, it is active, and a SetBoomerang sequence is not in progress. Resetting
                // the reader first makes GetBoomerangInfo start from its first step.
                if (DeviceSupportsBoomerang && FWSupportsBoomerang && BoomerangActive && (SettingBoomerang == false))
                {
                    OpCodes.GetBoomerang.Reset();

                    // boomerang setup
                    GetBoomerangInfo();
                }

                base.OnStatusArrived();

                // When boomerang is active the run is left to GetBoomerangFinish, which calls
                // base.Run itself when RunAfterSetup is set.
                if (RunAfterSetup && (BoomerangActive == false))                    // Do not start logging when boomerang was in effect.
                    base.Run();

                // A first status hands the device to SortOutNewDevice. Later statuses only raise
                // the data-arrived event.
                if (IdentificationStage == IdentificationStages.Undefined)
                {
                    SortOutNewDevice(this);
                }
                else
                {
                    InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));
                }


                SetupInfoList.AddDeviceSetupInfoIfSetupWasChanged(this);
            }
        }

        /// <summary>
        /// Shows the update dialog with the device's serial and the required version, converted by
        /// Transformation into the application's version form.
        /// </summary>
        private void OpenRequiresSWUpdateDialog()
        {
            SettingsFile.BaseSettings.OpenRequiresSWUpdateDialog(this.OpCodes.Status.SN, Transformation.GetDataSuiteVersion(this.OpCodes.Status.MinimumRequiredFWVersion));
        }

        /// <summary>
        /// Passes when SupportsYuvalV1 is false, that is firmware below 2.0. Otherwise it passes
        /// only when the application's version code is not below the firmware's
        /// MinimumRequiredFWVersion. The string produced by the out parameter is not used.
        /// </summary>
        protected bool CheckForFWRequirements()
        {
            string num;
            return ((this.SupportsYuvalV1 == false) || !(Transformation.GetDataSuiteVersionCode(SettingsFile.BaseSettings.AssemblyVersion, out num) < OpCodes.Status.MinimumRequiredFWVersion));
        }

        /// <summary>
        /// Open Dialog Form for all devices of this unit type
        /// Used when double clicking on a device under the PC in the unit tree
        /// </summary>
        /// <param name="deviceInfoList"></param>
        /// <param name="clickedDevice"></param>
        protected override void OpenMultiSetupDialog(DeviceList<GenericDevice> deviceInfoList, GenericDevice clickedDevice)
        {
            // Collects the setup forms of every MicroLog device in the tree so that they open
            // together in one dialog.
            List<GenericSetup> listOfDeviceFormWrapperForm = new List<GenericSetup>();

            MicroLogDevice currentMicrologDevice = clickedDevice as MicroLogDevice;

            // The type test short-circuits before currentMicrologDevice is dereferenced, so
            // clicking any other device type returns quietly. The dialog also opens only from the
            // instance whose serial matches the clicked device.
            if (!(clickedDevice is MicroLogDevice) || (this.SerialNumber != currentMicrologDevice.SerialNumber))
                return;

            var filteredDeviceInfoList = deviceInfoList.Get<MicroLogDevice>();

            // The group dialog opens only when every MicroLog device reports the same full
            // firmware version, so one form set applies to all of them.
            if ((filteredDeviceInfoList != null) && VerifySameFWVersion(filteredDeviceInfoList) && (currentMicrologDevice != null))
            {
                foreach (MicroLogDevice device in filteredDeviceInfoList)
                {
                    listOfDeviceFormWrapperForm.Add(device.SetupForm);
                }

                OpenSetupDialog(listOfDeviceFormWrapperForm.ToArray(), false, false);
            }
        }

        /// <summary>
        /// Compares each device's FullFirmwareVersion with the first device's. It returns false at
        /// the first mismatch, and a single-device list always passes.
        /// </summary>
        private bool VerifySameFWVersion(DeviceList<MicroLogDevice> devices)
        {
            Version referenceFWVersion = devices[0].FullFirmwareVersion;

            foreach (MicroLogDevice device in devices)
            {
                if (referenceFWVersion != device.FullFirmwareVersion)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// create a device of the proper sub-type and return it
        /// </summary>
        /// <returns></returns>
        public override MicroXDevice CastToSubDeviceType()
        {
            // Builds a type name from the enum member name, for example MicroLite2_Temp_RH gives
            // "MicroLabAPI.Devices.SubTypes.MicroLite2_Temp_RH". It creates that type from the
            // executing assembly and passes UID to its constructor. A result that is not a
            // MicroXDevice falls back to the base cast. A missing type or a failing constructor is
            // logged and returns null.
            try
            {
                //here we get the sub-device according to the device type
                MicroXDevice device = (Activator.CreateInstance(null,
                                    "MicroLabAPI.Devices.SubTypes." + Enum.GetName(DeviceType.GetType(), DeviceType), false,
                                    BindingFlags.CreateInstance, null,
                                    new object[] { UID }, null, null, null).Unwrap()) as MicroXDevice;

                if (device != null)
                {
                    return device;
                }

                return base.CastToSubDeviceType();
            }
            catch (Exception e)
            {
                WriteToLog("ERROR CastToSubDeviceType - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Prefixes every message with the class tag before handing it to the shared logger.
        /// </summary>
        public static void WriteToLog(string str)
        {
            MicroXDevice.WriteToLog("MicroLog [static]: " + str);
        }

        /// <summary>
        /// With the UTC0 setting on and a non-zero UTCInt, the timestamp is shifted by ResetUTC
        /// before the reading is stored. Otherwise the device's local timestamp is kept.
        /// </summary>
        protected override bool AddSensorReading(SensorIndexEnum SensorIndex, float Reading, DateTime TimeStamp)
        {
            if (SettingsFile.BaseSettings.UTC0 && UTCInt != 0)
                ResetUTC(ref TimeStamp);

            return base.AddSensorReading(SensorIndex, Reading, TimeStamp);
        }

        /// <summary>
        /// Returns MicroLogDevice's own Type, found through reflection on this static method, when
        /// the VID/PID pair matches DeviceID, and null otherwise.
        /// </summary>
        public static Type GetDeviceType(uint VID, uint PID)
        {
            if (DeviceID.Matches(VID, PID))
                return MethodInfo.GetCurrentMethod().DeclaringType;
            return null;
        }

        /// <summary>
        /// Order matters here. Alarm setup times and alarm checks run first. The boomerang is armed
        /// only if there is data and the download succeeded. FinishedDownloading is set next, which
        /// releases the boomerang worker's wait loop. Last, a deferred firmware update starts; its
        /// flag is cleared first so that it starts only once.
        /// </summary>
        protected virtual void DownloadFinished(bool Success)
        {
            AddAlarmReport();
            CheckDownloadedDataForAlarm(null, new GenericLoggerEventArgs(this));
            CheckForDownloadAlarm();

            SendBoomerang = hasData & Success; // Sending boomerang data only if there is data and the download process succeeded.

            FinishedDownloading = true;
            Downloading = false;

            if (StartFirmwareUpdateAfterDownload)
            {
                StartFirmwareUpdateAfterDownload = false;
                StartAutoFirmwareUpload(false, false);
            }
        }

        /// <summary>
        /// Moves each sensor's setup time back to its first downloaded sample whenever that sample
        /// is earlier. For example, a setup at 10:00 with a first sample at 09:55 becomes 09:55.
        /// Sensors with no samples are left unchanged.
        /// </summary>
        private void AddAlarmReport()
        {
            foreach (SensorSetupInformationListWrapper setupInfoWrapper in SensorsSetupInfoList)
            {
                foreach (SensorSetupInformation setupInfo in setupInfoWrapper)
                {
                    if (SensorInfoList[setupInfo.SensorInput].SampleTimeArray.Count > 0)
                        if (setupInfo.SetupTime > SensorInfoList[setupInfo.SensorInput].SampleTimeArray[0])
                            setupInfo.SetupTime = SensorInfoList[setupInfo.SensorInput].SampleTimeArray[0];
                }
            }
        }

        #region missing in red
        /// <summary>
        /// Lets a firmware form follow the upload: the form's handlers subscribe to per-packet
        /// acknowledgements and to upload completion on the EC8xx opcode types.
        /// </summary>
        protected override void RegisterFirmwareForm(FirmwareForm FWForm)
        {
            (OpCodes.FirmwareSegmentUploaded as FirmwareSegmentUploaded).PacketReceivedEvent += new PacketReceivedDelegate(FWForm.PacketReceivedByDevice);
            (OpCodes.FirmwareUploadDone as MicroLabAPI.OpCodes.EC8xx.FirmwareUploadDone).FinishedUploadingFileEvent += new FinishedUploadingFileDelegate(FWForm.FirmwareUploadComplete);

        }

        /// <summary>
        /// When requireStopMode is set, the upload is refused while the device is running or
        /// downloading. The user may also cancel through DoBeforeFWUpdate. Before sending, the
        /// cancellation flag is cleared, the state moves to EnteringFirmwareUpdateMode, and the
        /// coordinator logs the update.
        /// </summary>
        protected override void StartAutoFirmwareUpload(bool checkPassword, bool requireStopMode)
        {
            if (requireStopMode)
            {
                // Firmware upgrade should be allowed only when the unit is not in the middle of logging
                if (Running || Downloading)
                    return;
            }

            if (DoBeforeFWUpdate() == false)
                return;
            try
            {
                FirmwareUpdatePendingCancellation = false;
                DeviceState = DeviceStateEnum.EnteringFirmwareUpdateMode;
                ParentCoordinator.LogFirmwareUpdate(this);

                // The next reset actions are valid only for V2 devices that support only a single upgrade cycle, therefor they will perform a restart on the device.
                OpCodes.FirmwareUpload.Reset();
                // All three firmware opcodes are reset so that the upload starts from its first
                // segment.
                OpCodes.FirmwareUploadDone.Reset();
                OpCodes.FirmwareSegmentUploaded.Reset();

                // Setting FirmwareSegmentUploadedPacket Event
                (OpCodes.FirmwareSegmentUploaded as FirmwareSegmentUploaded).PacketReceivedEvent += new PacketReceivedDelegate(UploadNextFirmwarePacket);
                (OpCodes.FirmwareUploadDone as MicroLabAPI.OpCodes.EC8xx.FirmwareUploadDone).FinishedUploadingFileEvent += new FinishedUploadingFileDelegate(FirmwareUploadComplete);

                // Each acknowledged segment now calls UploadNextFirmwarePacket, and completion
                // calls FirmwareUploadComplete. This line sends the first packet. If anything
                // above throws, the state returns to Ready and the error is logged.
                AutoFirmwareUpload();

            }
            catch (Exception e)
            {
                DeviceState = DeviceStateEnum.Ready;
                WriteToLog("ERROR StartAutoFirmwareUpload - " + e.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation only when the update crosses the 2.0 boundary that
        /// requiresFWUpdateNotification detects. No is the default button, and only Yes lets the
        /// upload continue.
        /// </summary>
        private bool DoBeforeFWUpdate()
        {
            if (requiresFWUpdateNotification)
            {
                return (MessageBox.Show(ParentCoordinator.Parent, SettingsFile.BaseSettings.GetString("MSG474") + " "
                              + OpCodes.FirmwareUpload.FirmwareVersion.ToString() + " "
                              + SettingsFile.BaseSettings.GetString("MSG1922") + Environment.NewLine
                              + SettingsFile.BaseSettings.GetString("MSG1923"), SettingsFile.BaseSettings.GetString("MSG1924"),
                              MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes);
            }
            return true;
        }
        /// <summary>
        /// Sends the first firmware packet; later packets are driven by acknowledgements.
        /// </summary>
        protected virtual void AutoFirmwareUpload()
        {
            FirmwareUploadNext();
        }

        /// <summary>
        /// Publishes the upload progress as a byte and then queues the next FirmwareUpload command.
        /// </summary>
        protected virtual void FirmwareUploadNext()
        {
            QueueProgress = Convert.ToByte(OpCodes.FirmwareUpload.ProgressPercent);
            FirmwareUpload();

        }

        /// <summary>
        /// Runs under FirmwareUploadLock for each acknowledged segment. A pending cancellation ends
        /// the upload as unsuccessful. A segment that matches what was sent is followed by the next
        /// packet, or by the done command once everything is sent. A mismatch shows a localized
        /// message and ends the upload. Exceptions are shown to the user in a message box.
        /// </summary>
        protected void UploadNextFirmwarePacket(string Address, byte[] data)
        {
            lock (FirmwareUploadLock)
            {
                try
                {
                    if (FirmwareUpdatePendingCancellation)
                    {
                        FirmwareUploadComplete(false);
                        return;
                    }

                    if (OpCodes.FirmwareSegmentUploaded.VerifyContents(OpCodes.FirmwareUpload))
                    {
                        if (OpCodes.FirmwareUpload.FinishedUploading)
                        {
                            FinishFirmwareUpload();
                        }
                        else
                        {
                            FirmwareUploadNext();
                        }
                    }
                    else
                    {
                        MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG1439") + this.ToString());
                        FirmwareUploadComplete(false);
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Logs the outcome and clears UpdatingFirmware and the progress value. Any unsuccessful
        /// end is logged with the cancellation text.
        /// </summary>
        protected void FirmwareUploadComplete(bool Successful)
        {
            if (Successful == false)
                Log("Firmware Upload canceled by user");
            else
                Log("Firmware Upload completed successfully");

            UpdatingFirmware = false;
            QueueProgress = 0;
        }
        #endregion missing in red

        /// <summary>
        /// Delegates unchanged to the base offset conversion.
        /// </summary>
        protected override short GetDigitalOffsetValue(SensorTypeEnum SensorType, byte InputIndex, float Offset)
        {
            return (base.GetDigitalOffsetValue(SensorType, InputIndex, Offset));
        }

    #region Calibration
    /// <summary>
    /// Slots 0, 1 and 2 of SensorInfoList are used as internal temperature, humidity and external
    /// sensor.
    /// </summary>
    protected override APIResult CreateCalibrationCommands(CalibrationParameters calibrationParameterInfo, bool run, Form parent, ProcessingRequestMessages msgs)
        {
            #region V2
            SensorInformation SensorInfoTemp = SensorInfoList[0];
            SensorInformation SensorInfoRH = SensorInfoList[1];
            SensorInformation SensorInfoExternal = SensorInfoList[2];
            #endregion V2
            try
            {
                // On 2.0 firmware, the A, B and C coefficients come from each sensor's
                // CalibrationInfo; humidity sends only A and B. Older firmware instead takes gain
                // and offset from the parameter arrays, indexed by each sensor's type. After
                // either branch SetCalibration sends the command, and exceptions are rethrown to
                // the caller.
                if (SupportsYuvalV2)
                {
                    OpCodes.SetCalibration.Temperature.A = SensorInfoTemp.CalibrationInfo.Af;
                    OpCodes.SetCalibration.Temperature.B = SensorInfoTemp.CalibrationInfo.Bf;
                    OpCodes.SetCalibration.Temperature.C = SensorInfoTemp.CalibrationInfo.Cf;

                    OpCodes.SetCalibration.External.A = SensorInfoExternal.CalibrationInfo.Af;
                    OpCodes.SetCalibration.External.B = SensorInfoExternal.CalibrationInfo.Bf;
                    OpCodes.SetCalibration.External.C = SensorInfoExternal.CalibrationInfo.Cf;

                    OpCodes.SetCalibration.Humidity.A = SensorInfoRH.CalibrationInfo.Af;
                    OpCodes.SetCalibration.Humidity.B = SensorInfoRH.CalibrationInfo.Bf;
                }
                else
                {
                    OpCodes.SetCalibration.InternalTemperatureGain = calibrationParameterInfo.FactorArray[(int)SensorInfoTemp.SensorType];
                    OpCodes.SetCalibration.InternalHumidityGain = calibrationParameterInfo.FactorArray[(int)SensorInfoRH.SensorType];
                    OpCodes.SetCalibration.ExternalSensorGain = calibrationParameterInfo.FactorArray[(int)SensorInfoExternal.SensorType];

                    OpCodes.SetCalibration.InternalTemperatureOffset = calibrationParameterInfo.ZeroArray[(int)SensorInfoTemp.SensorType];
                    OpCodes.SetCalibration.InternalHumidityOffset = calibrationParameterInfo.ZeroArray[(int)SensorInfoRH.SensorType];
                    OpCodes.SetCalibration.ExternalSensorOffset = calibrationParameterInfo.ZeroArray[(int)SensorInfoExternal.SensorType];
                }
                SetCalibration(parent, msgs);
                return APIResult.Success;
            }
            catch (Exception ex)
            { throw ex; }
        }


        /// <summary>
        /// Copies the device's GetCalibration reply back into local calibration data, using the
        /// same slot layout as CreateCalibrationCommands.
        /// </summary>
        protected override APIResult UpdateCalibration()
        {
            #region V2

            SensorInformation SensorInfoTemp = SensorInfoList[0];
            SensorInformation SensorInfoRH = SensorInfoList[1];
            SensorInformation SensorInfoExternal = SensorInfoList[2];
            #endregion V2
            try
            {
                // For firmware before 2.0, gains are converted to UInt16 and offsets to Int16, so
                // an out-of-range value throws. The external entries are skipped when no external
                // sensor type is defined. A failed temperature offset becomes 0, while any other
                // failure logs the unit and returns Error.
                if (SupportsYuvalV2 == false)
                {
                    #region V0,V1
                    try
                    {
                        CalibrationParametersArray[0].FactorArray[(int)SensorInfoTemp.SensorType] = Convert.ToUInt16(OpCodes.GetCalibration.InternalTemperatureGain);
                        CalibrationParametersArray[0].FactorArray[(int)SensorInfoRH.SensorType] = Convert.ToUInt16(OpCodes.GetCalibration.InternalHumidityGain);

                        if (ExternalSensorType != SensorTypeEnum.NotDefined)
                        {
                            CalibrationParametersArray[0].FactorArray[(int)SensorInfoExternal.SensorType] = Convert.ToUInt16(OpCodes.GetCalibration.ExternalSensorGain);
                        }

                        try
                        {
                            CalibrationParametersArray[0].ZeroArray[(int)SensorInfoTemp.SensorType] = Convert.ToInt16(OpCodes.GetCalibration.InternalTemperatureOffset);
                        }
                        catch (Exception)
                        {
                            CalibrationParametersArray[0].ZeroArray[(int)SensorInfoTemp.SensorType] = 0;
                        }

                        CalibrationParametersArray[0].ZeroArray[(int)SensorInfoRH.SensorType] = Convert.ToInt16(OpCodes.GetCalibration.InternalHumidityOffset);

                        if (ExternalSensorType != SensorTypeEnum.NotDefined)
                            CalibrationParametersArray[0].ZeroArray[(int)SensorInfoExternal.SensorType] = Convert.ToInt16(OpCodes.GetCalibration.ExternalSensorOffset);

                        return APIResult.Success;
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Calibration error with unit " + this.ToString() + "\r\n\t" + ex.Message);
                        return APIResult.Error;
                    }
                    #endregion V0,V1
                }
                else
                {
                    #region V2

                    // On 2.0 firmware, the A, B and C values measured by the device are copied
                    // into each sensor's CalibrationInfo through the static overload.
                    try
                    {
                        UpdateCalibration(SensorInfoTemp.CalibrationInfo, OpCodes.GetCalibration.Temperature);
                        UpdateCalibration(SensorInfoExternal.CalibrationInfo, OpCodes.GetCalibration.External);
                        UpdateCalibration(SensorInfoRH.CalibrationInfo, OpCodes.GetCalibration.Humidity);

                        return APIResult.Success;
                    }
                    catch
                    {
                        return APIResult.Error;
                    }

                    #endregion V2
                }
            }
            catch
            {
                return APIResult.Error;
            }
            finally
            {
                // This finally block runs after every path, including the early returns. It
                // releases getCalibrationMRE, which a fresh download waits for, and reports
                // whether the read-back calibration equals the one last sent. On 2.0 firmware an
                // invalid calibration is reset. Otherwise a device flagged by the coordinator has
                // its firmware-update entry removed.
                getCalibrationMRE.Set();

                this.OnDeviceCalibrated(this.OpCodes.GetCalibration.Equals(OpCodes.SetCalibration));

                if (SupportsYuvalV2 && (ValidateCalibration() == false))
                {
                    ResetCalibration();
                }
                else if(ParentCoordinator.RequiresCalibrationReset(this) == true)
                {
                    //Will remove the device only if its a V2 device following the last FW upgrade is completed.
                    ParentCoordinator.RemoveFirmwareUpdateEntry(this);
                }
            }
        }

        /// <summary>
        /// Copies the device's measured coefficients (Am, Bm, Cm) into the stored A, B and C.
        /// </summary>
        public static void UpdateCalibration(CalibrationInformation calibration, CalibrationCoefficient calibrationCoeffs)
        {
            #region V2
            calibration.A = calibrationCoeffs.Am;
            calibration.B = calibrationCoeffs.Bm;
            calibration.C = calibrationCoeffs.Cm;
            #endregion V2
        }
        #endregion Calibration

        /// <summary>
        /// Creates the setup form wrapper for this device's UID.
        /// </summary>
        protected override void CustomInitialization()
        {
            SetupForm = new SetupWrapper(UID, this);
        }

        /// <summary>
        /// Order matters. SetDevice must be stored before InitializeDevice calls it to obtain the
        /// USB device. The opcode list must exist before its Status2 event can be hooked to
        /// OnStatusArrived. Only then do the base initializers run with the Send delegate and the
        /// EC8xx protocol.
        /// </summary>
        protected override void Initialize(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {

            SetDevice = SetDeviceMethod;
            InitializeDevice(UID);

            OpCodes = new MicroLabAPI.OpCodes.EC8xx.OpCodeList(this);
            OpCodes.Status2.OnStatusArrivedEvent += new OnStatusArrivedDelegate(OnStatusArrived);

            Initialize(UID, new SendDelegate(Send), ParentCoordinator, MicroLogDevice.ProtocolType);
            Initialize();
        }

        /// <summary>
        /// Throws when UID is null, for example after the parameterless constructor, because the
        /// USB device is looked up by UID.
        /// </summary>
        public override void Initialize(SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {
            if (UID == null)
                throw new InvalidOperationException("Unable to initialize empty object");

            Initialize(UID, SetDeviceMethod, ParentCoordinator);
        }

        /// <summary>
        /// Gets the USB wrapper through SetDevice; assigning Device also subscribes its data
        /// events.
        /// </summary>
        protected override void InitializeDevice(string UID)
        {
            Device = (SpecifiedDevice)SetDevice(UID);
        }

        /// <summary>
        /// Clears the base data and then the online packet buffer, if the opcode list exists yet.
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();

            if ((OpCodes != null) && (OpCodes.OnlineDataPacket != null))
                OpCodes.OnlineDataPacket.InitializeData();
        }

        /// <summary>
        /// Forwards the USB event to the overridable handler.
        /// </summary>
        protected virtual void Device_DataRecieved(object sender, USBDataReceivedEventArgs args)
        {
            OnDataReceived(sender, args);
        }

        /// <summary>
        /// Ignores data until the opcode list exists. A report whose second byte is 0x20 is dropped
        /// before it is logged. The report must hold at least two bytes, because index 1 is read.
        /// </summary>
        protected virtual void OnDataReceived(object sender, USBDataReceivedEventArgs args)
        {
            if (OpCodes == null)
                return;

            if (args.data[1] == 0x20)
            {
                return;
            }

            #region Log It

            LogIncoming(args.data);

            // A second byte of 0xFF is logged as an unknown opcode, and the download moves on to
            // its next packet instead of analyzing the report.
            if (args.data[1] == 0xFF)
            {
                Log(">> ERROR: OPCODE 0xFF [UNKNOWN]");

                // Extra Debug
                WriteToLogFile(">> ERROR: OPCODE 0xFF [UNKNOWN]");
                DownloadNext();
                return;
            }
            #endregion    Log It

            #region legacy
            ErrorCodeEnum errorCodeEnum;
            // BitConverter renders the report as dash-separated hex pairs for the console and the
            // log file.
            string logInfo = BitConverter.ToString(args.data);
            
            Log("[" + SerialNumberString + "] USB---> " + args.data.Length + ": " + logInfo);
            WriteToLogFile("[" + SerialNumberString + "]USB---> " + args.data.Length + ": " + logInfo);
            
            // The opcode list decodes the report and reports an error code through the out
            // parameter. Analyze then acts on the result.
            AnalysisResultEnum analysisResultEnum = OpCodes.Analyze(args.data, out errorCodeEnum);

            Analyze(analysisResultEnum, errorCodeEnum);
            #endregion legacy
        }

        /// <summary>
        /// The Info object is created on each call and used only by the CalibrationMode case.
        /// </summary>
        protected virtual void Analyze(AnalysisResultEnum analysisResultEnum, ErrorCodeEnum errorCode)
        {
            MicroLogDevice.Info dummyInfo = null;

            if (dummyInfo == null)
                dummyInfo = new MicroLogDevice.Info();

            switch (analysisResultEnum)
            {
                // The first online packet only arms hole checking. From then on, a packet that
                // reveals holes while no download is running restarts the download from the
                // beginning and is not reported as new data.
                case AnalysisResultEnum.OnlinePacketReceived:
                    {
                        if (StartLookingForHolesInData && HolesFound && !Downloading)
                        {
                            DownloadAnew();
                            return;
                        }

                        StartLookingForHolesInData = true;
                        if (!Running)
                        {
                            Running = true;
                        }
                        NewDataWasAddedSinceLastSave = true;
                        saveDataFilesCounter = 0;
                        InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));

                        break;
                    }
                case AnalysisResultEnum.DownloadPacketReceived:
                    {
                        NewDataWasAddedSinceLastSave = true;
                        saveDataFilesCounter = 0;
                        InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));
                        break;
                    }
                // Switches the UI culture to the configured language number, used as a culture
                // identifier, when that number is above 0. The console lines from Info before and
                // after print the current culture. It then sends the formatted readings to an open
                // calibration dialog.
                case AnalysisResultEnum.CalibrationMode:
                    {
                        dummyInfo.ShowCurrentCulture();

                        if (DataNetBase.Properties.Settings.Default.Language > 0)
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(DataNetBase.Properties.Settings.Default.Language);

                        dummyInfo.ShowCurrentCulture();

                        String valuesString = CreateStringInfoWithData(true);

                        if (CalibrationDialog != null)
                            CalibrationDialog.UpdateOnlineData(valuesString);

                        break;
                    }
                // The download header sets how many packets to expect. A count above 0 requests
                // the first packet. A count of 0 finishes as unsuccessful, so SendBoomerang stays
                // false.
                case AnalysisResultEnum.DownloadInfoReceived:
                    {
                        switch (OpCodes.Download.MessageType)
                        {
                            case MicroLabAPI.OpCodes.Generic.Download.MessageTypeEnum.NumberOfPackets:
                            case MicroLabAPI.OpCodes.Generic.Download.MessageTypeEnum.MemoryFull:
                                {
                                    OpCodes.DataPacket.ExpectedNumberOfPackets = OpCodes.Download.NumberOfPackets;
                                    Log(OpCodes.Download.MessageType.ToString() + " received with " + OpCodes.Download.NumberOfPackets + " packets");
                                    QueueProgress = 0;
                                    if (OpCodes.DataPacket.ExpectedNumberOfPackets > 0)
                                    {
                                        DownloadNext();
                                    }
                                    else
                                    {
                                        DownloadFinished(false);
                                    }
                                    break;
                                }
                            // End of packets finishes the download successfully. Any other message
                            // type throws out of Analyze.
                            case MicroLabAPI.OpCodes.Generic.Download.MessageTypeEnum.EndOfPackets:
                                {
                                    Log(OpCodes.Download.MessageType.ToString() + " received. No more packets available");
                                    DownloadFinished(true);
                                    break;
                                }
                            default:
                                throw new Exception("Illegal MessageType in DownloadInfo");

                        }
                        break;
                    }
                // Each stored packet raises data-arrived and then requests the next one, so
                // packets are pulled one at a time.
                case AnalysisResultEnum.DownloadNextPacket:
                    {
                        NewDataWasAddedSinceLastSave = true;
                        saveDataFilesCounter = 0;
                        InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));
                        Downloaded = true;
                        DownloadNext();
                        break;
                    }
                case AnalysisResultEnum.FinishedDownloading:
                    {
                        DownloadFinished(true);
                        break;
                    }
                case AnalysisResultEnum.Calibration:
                    {
                        UpdateCalibration();
                        break;
                    }
                // During a download, an error shows one of two localized messages depending on
                // whether the error code is WrongTimeDate. The download is then cancelled and
                // finished as unsuccessful. During a firmware update only a message is shown.
                case AnalysisResultEnum.Error:
                    {
                        Log(">> MicrologDevice Analyze Encountered Error ");
                        if (Downloading == true)
                        {
                            if (errorCode == ErrorCodeEnum.WrongTimeDate)
                            {
                                ShowMessage(SettingsFile.BaseSettings.GetString("MSG1446"));
                            }
                            else
                            {
                                ShowMessage(SettingsFile.BaseSettings.GetString("MSG1447"));
                            }
                            CancelDownload(false);
                            DownloadFinished(false);
                        }
                        if (UpdatingFirmware == true)
                        {
                            ShowMessage(SettingsFile.BaseSettings.GetString("MSG1448"));
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Echoes each sent report, as hex, to the setup form's console when a form exists.
        /// </summary>
        protected void Device_DataSent(object sender, DataSendEventArgs args)
        {
            if (SetupForm != null)
            {
                String data = BitConverter.ToString(args.data);
                SetupForm.WriteToConsole(SettingsFile.BaseSettings.GetString("MSG1299"), data);
            }
        }
        
        #region SerializationInformation

        /// <summary>
        /// DeviceType is read as a byte and cast to the enum. A missing or unconvertible entry is
        /// ignored, leaving whatever the base constructor set.
        /// </summary>
        public MicroLogDevice(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {

            try
            {
                DeviceType = (DeviceTypes.Enums)(byte)info.GetValue("DeviceType", typeof(byte));

            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// Deserialization callback; it has no body, so nothing is restored here.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialization(StreamingContext ctxt)
        {
        }


        /// <summary>
        /// Writes DeviceType after the base data. A failure only prints to the console and does not
        /// stop serialization.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {

            base.GetObjectData(info, ctxt);

            try
            {
                info.AddValue("DeviceType", DeviceType, typeof(DeviceTypes.Enums));
            }
            catch (Exception)
            {
                Console.WriteLine("DeviceType doesn't exist");
            }
        }


        #endregion


        /// <summary>
        /// Marks the device uninitialized first. It cancels and drops the boomerang worker, whose
        /// wait loop exits once the field is null, and resets FinishedDownloading. The USB handlers
        /// are removed with new delegate instances, which works because delegates compare by target
        /// and method.
        /// </summary>
        public override void Dispose()
        {
            Initialized = false;

            if (StartPDFEMailAutoGenerationWorker != null)
            {
                StartPDFEMailAutoGenerationWorker.CancelAsync();
                StartPDFEMailAutoGenerationWorker = null;
                FinishedDownloading = false;
            }
            if (Device != null)
            {

                _Device.AppDataRecieved -= new DataRecievedEventHandler(Device_DataRecieved);
                _Device.AppDataSent -= new DataSendEventHandler(Device_DataSent);
            }

            Device = null;
            base.Dispose();
        }


        #region Missing in red

        /// <summary>
        /// Refused while identification is still Undefined; otherwise GetCalibration is queued.
        /// </summary>
        public override APIResult GetCalibration()
        {
            if (IdentificationStage == IdentificationStages.Undefined)
            {
                return APIResult.Error;
            }
            return InvokeOpCode(GenericOpCodeEnum.GetCalibration);
        }

        /// <summary>
        /// Uses the coordinator's window when no parent form is given, then queues SetCalibration.
        /// </summary>
        public override APIResult SetCalibration(Form parent, ProcessingRequestMessages msgs)
        {
            ProcessCalibrationRequest(parent == null ? ParentCoordinator.Parent : parent, msgs);
            return InvokeOpCode(GenericOpCodeEnum.SetCalibration);
        }


        public override APIResult FirmwareUpload()
        {
            return InvokeOpCode(GenericOpCodeEnum.FirmwareUpload);
        }
        /// <summary>
        /// Virtual hook around sending the done command, so subtypes can add steps.
        /// </summary>
        public virtual APIResult FinishFirmwareUpload()
        {
            return FirmwareUploadDone();
        }

        public override APIResult FirmwareUploadDone()
        {
            return InvokeOpCode(GenericOpCodeEnum.FirmwareUploadDone);
        }

        /// <summary>
        /// Send step of GetCalibration. It resets getCalibrationMRE before sending, so a fresh
        /// download blocks until UpdateCalibration sets it again.
        /// </summary>
        public APIResult GetCalibration(OpCodeInvokerArgs args)
        {
            getCalibrationMRE.Reset();
            OpCodes.GetCalibration.Run();

            return APIResult.Success;
        }

        /// <summary>
        /// Send steps paired with their opcodes in InvokeOpCodeAux; each runs the opcode and
        /// reports Success.
        /// </summary>
        public APIResult SetCalibration(OpCodeInvokerArgs args)
        {
            OpCodes.SetCalibration.Run();
            return APIResult.Success;
        }

        public APIResult SetDefinedSensor(OpCodeInvokerArgs args)
        {
            OpCodes.SetDefinedSensor.Run();
            return APIResult.Success;
        }

        public APIResult SetGetDefaultCalibration(OpCodeInvokerArgs args)
        {
            OpCodes.DefaultCalibration.Run();
            return APIResult.Success;
        }

        /// <summary>
        /// Acknowledgement for DefaultCalibration. In save mode it turns save mode off again. In
        /// set mode it reads the mode back. In every case it ends by requesting calibration.
        /// </summary>
        public APIResult GetDefaultCalibrationAcked(OpCodeInvokerArgs args)
        {
            if (OpCodes.DefaultCalibration.SaveMode)
            {
                SetDefaultCalibrationMode(false);
            }
            else if (OpCodes.DefaultCalibration.SetMode)
            {
                GetDefaultCalibrationMode();
            }

            return GetCalibration();
        }

        public virtual APIResult FirmwareUpload(OpCodeInvokerArgs args)
        {
            OpCodes.FirmwareUpload.Run();
            return APIResult.Success;
        }

        /// <summary>
        /// Moves the upload index past the acknowledged segment. It switches the state to
        /// UpdatingFirmware unless a cancellation is pending.
        /// </summary>
        public virtual APIResult FirmwareUploadAcked(OpCodeInvokerArgs args)
        {
            OpCodes.FirmwareUpload.ShiftIndex();
            FirmwareUploadAckReceived = true;

            if (FirmwareUpdatePendingCancellation == false)
                DeviceState = DeviceStateEnum.UpdatingFirmware;

            return APIResult.Success;
        }

        public APIResult FirmwareUploadDone(OpCodeInvokerArgs args)
        {
            OpCodes.FirmwareUploadDone.Run();
            return APIResult.Success;
        }

        /// <summary>
        /// Records an upgrade event in the form old -&gt; target, for example "1.9 -&gt; 2.1".
        /// Unless cancellation is pending, it returns the state to Ready and runs the done opcode's
        /// post events.
        /// </summary>
        public virtual APIResult FirmwareUploadDoneAcked(OpCodeInvokerArgs args)
        {
            base.EventList.Add(new EventInformation(EventTypeEnum.SoftwareUpgrade, FirmwareVersion.ToString() + " -> " + TargetVersion.ToString()));
            if (FirmwareUpdatePendingCancellation == false)
            {
                DeviceState = DeviceStateEnum.Ready;
                OpCodes.FirmwareUploadDone.RunPostEvents();
            }

            return APIResult.Success;
        }

        /// <summary>
        /// Asks the download opcode to restart from the beginning; Download(args) handles the Anew
        /// command.
        /// </summary>
        public override APIResult DownloadAnew()
        {
            OpCodes.Download.Anew();
            return APIResult.Success;
        }

        /// <summary>
        /// Refused while firmware is updating. The pending command selects the opcode: Next,
        /// Cancel, or a full Download for anything else.
        /// </summary>
        public override APIResult Download()
        {
            if (UpdatingFirmware)
                return APIResult.Error;

            switch (OpCodes.Download.Command)
            {
                case MicroLabAPI.OpCodes.Generic.Download.DownloadCommandEnum.Next:
                    {
                        return InvokeOpCode(GenericOpCodeEnum.DownloadNext);
                    }
                case MicroLabAPI.OpCodes.Generic.Download.DownloadCommandEnum.Cancel:
                    {
                        return InvokeOpCode(GenericOpCodeEnum.DownloadCancel);
                    }
                default:
                    return InvokeOpCode(GenericOpCodeEnum.Download);
            }
        }

        /// <summary>
        /// Skips the request when a DownloadNext is already queued, so repeated triggers do not
        /// pile up duplicates.
        /// </summary>
        public override APIResult DownloadNext()
        {
            if (OpCodes.OpCodeQueue.Contains(GenericOpCodeEnum.DownloadNext))
            {
                Log("GenericOpCodeEnum.DownloadNext ALREADY EXISTS");
            }
            else
            {
                Log("DownloadNext");
                WriteToLogFile("DownloadNext");

                OpCodes.Download.Next();
            }

            return APIResult.Success;
        }

        /// <summary>
        /// A fresh download waits without a timeout until calibration has been read, and only then
        /// clears the stored data. A pending cancellation finishes the download as unsuccessful but
        /// still falls through to the base download. Any exception returns Error.
        /// </summary>
        protected override APIResult Download(OpCodeInvokerArgs args)
        {
            try
            {
                if (OpCodes.Download.Command == MicroLabAPI.OpCodes.Generic.Download.DownloadCommandEnum.Anew)
                {
                    if (!getCalibrationMRE.WaitOne())
                        return APIResult.Error;

                    InitializeData();
                }

                if (DownloadPendingCancellation)
                {
                    DownloadFinished(false);
                }

                return base.Download(args);
            }
            catch (Exception)
            {
                return APIResult.Error;
            }
        }

        /// <summary>
        /// A full download is always a restart from the beginning.
        /// </summary>
        public override APIResult DownloadAll()
        {
            return DownloadAnew();
        }

        /// <summary>
        /// runIsMainCFRAction is set even when the run is refused. Offline gives
        /// OperationNotSupported, and not ready or not runnable gives NotSupported. A unit that
        /// needs setup has the flag cleared and goes through AutoSetup with autorun and
        /// run-after-setup instead of starting directly.
        /// </summary>
        public override APIResult Run()
        {
            runIsMainCFRAction = true;

            if (Offline)
                return APIResult.OperationNotSupported;

            if (Ready == false || Runnable == false)
                return APIResult.NotSupported;

            if (OpCodes.Status.UnitRequiresSetup == true)
            {
                OpCodes.Status.UnitRequiresSetup = false;

                Log(">> Unit seems to be fresh out of FW update");
                return AutoSetup(true, true);
            }

            return base.Run();
        }

        /// <summary>
        /// Marks the device running and logs a start event when the run acknowledgement arrives.
        /// </summary>
        protected override APIResult RunStarted(OpCodeInvokerArgs args)
        {
            Running = true;
            base.EventList.Add(new EventInformation(EventTypeEnum.DeviceStarted));

            return APIResult.Success;
        }


        /// <summary>
        /// When an external sensor definition is pending, SetDefinedSensor is queued ahead of the
        /// setup itself.
        /// </summary>
        public override APIResult Setup()
        {
            if (OpCodes.SetDefinedSensor.ExternalSensorInfo != null)
                InvokeOpCode(GenericOpCodeEnum.SetDefinedSensor);

            return base.Setup();
        }

        /// <summary>
        /// Sends the current setup without starting a run afterwards.
        /// </summary>
        public APIResult SendStatusSetup()
        {
            return SendStatusSetup(false);
        }

        /// <summary>
        /// Only opens the setup dialog. The result is Success whatever the user does there.
        /// </summary>
        public override APIResult AutoSetup(bool Autorun, bool RunAfterSetup, SensorInformation sensorInformation)
        {
            OpenSetupDialog(Autorun, RunAfterSetup, sensorInformation);
            return APIResult.Success;
        }

        /// <summary>
        /// RunAfterSetup is stored for OnStatusArrived to act on. ConstructSetup fills the setup
        /// opcode in place before it is sent.
        /// </summary>
        public APIResult SendStatusSetup(bool Run)
        {
            this.RunAfterSetup = Run;
            ConstructSetup(ref OpCodes.Setup);
            return Setup();
        }

        protected override APIResult DefaultSetup()
        {
            return DefaultSetup(null);
        }

        /// <summary>
        /// Default setup: alarms inactive, no averaging, cyclic mode and LED options off, the LCD
        /// always on, the minimum interval, and the current time with the local UTC offset hours.
        /// All internal and external sensors start inactive before the switch enables some of them.
        /// </summary>
        protected override APIResult DefaultSetup(SensorInformation SensorInfo)
        {
            #region Initializing default setup info
            OpCodes.Setup.AlarmDelay = 00;
            OpCodes.Setup.AlarmDuration = 10;
            OpCodes.Setup.AveragePoints = 1;
            OpCodes.Setup.CurrentTime =  MicroLabAPI.OpCodes.EC8xx.Time.Now;
            OpCodes.Setup.CyclicMode = false;
            OpCodes.Setup.DisplayDewPoint = false;
            OpCodes.Setup.TestMode = false;
            OpCodes.Setup.UTC = (byte)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;

            OpCodes.Setup.Interval = (MinimumInterval);
            OpCodes.Setup.LCDConfiguration = MicroLabAPI.OpCodes.Generic.Setup.LCDConfigurationEnum.AlwaysOn;
            OpCodes.Setup.LEDBlinkOnExternalSensorAlarm = false;
            OpCodes.Setup.LEDBlinkOnInternalHumidityAlarm = false;
            OpCodes.Setup.LEDBlinkOnInternalTemperatureAlarm = false;
            OpCodes.Setup.PushRun = false;
            OpCodes.Setup.RedLEDBlinkOnNormalized = false;
            OpCodes.Setup.StopOnKeyPress = false;
            OpCodes.Setup.TimerRunEnabled = false;

            OpCodes.Setup.InternalTemperatureSensorActive = false;
            OpCodes.Setup.InternalHumiditySensorActive = false;
            OpCodes.Setup.ExternalSensorActive = false;

            if (SensorInfo == null)
            {
                OpCodes.Setup.ExternalSensorActive = false;
            }
            else
            {
                // The default label shares the external block, so any type not listed in the two
                // internal groups, including unknown ones, configures the external input. Its
                // alarm limits are taken from the sensor's minimum and maximum as strings.
                switch (SensorInfo.SensorType)
                {
                    case SensorTypeEnum.NTC:
                    case SensorTypeEnum.Voltage0_10V:
                    case SensorTypeEnum.Current4_20mA:
                    case SensorTypeEnum.PT100:
                    default:
                        {
                            OpCodes.Setup.ExternalSensorActive = true;
                            OpCodes.Setup.UserDefined = false;

                            OpCodes.Setup.ExternalSensorType = GetExternalSensorType(SensorInfo.SensorType);

                            OpCodes.Setup.ExternalSensorAlarm.Active = false;
                            OpCodes.Setup.ExternalSensorAlarm.High = SensorInfo.SensorMaximum.ToString();
                            OpCodes.Setup.ExternalSensorAlarm.Low = SensorInfo.SensorMinimum.ToString();
                            break;
                        }
                    // System temperature types enable only the internal temperature input. Its
                    // alarm follows the setup's Fahrenheit flag.
                    case SensorTypeEnum.SystemTemperature:
                    case SensorTypeEnum.NTCSystem:
                    case SensorTypeEnum.DigitalTemperatureSystem:
                        {
                            OpCodes.Setup.InternalTemperatureSensorActive = true;

                            OpCodes.Setup.InternalTemperatureAlarm.Active = false;
                            OpCodes.Setup.InternalTemperatureAlarm.TemperatureSensor = true;
                            OpCodes.Setup.InternalTemperatureAlarm.Fahrenheit = OpCodes.Setup.Fahrenheit;
                            OpCodes.Setup.InternalTemperatureAlarm.High = SensorInfo.SensorMaximum.ToString();
                            OpCodes.Setup.InternalTemperatureAlarm.Low = SensorInfo.SensorMinimum.ToString();
                            break;
                        }
                    // Humidity types enable both humidity and temperature. Both alarms take their
                    // limits from the same SensorInfo minimum and maximum.
                    case SensorTypeEnum.SystemRelativeHumidity:
                    case SensorTypeEnum.AnalogHumiditySystem:
                    case SensorTypeEnum.DigitalRelativeHumiditySystem:
                        {
                            OpCodes.Setup.InternalHumiditySensorActive = true;

                            OpCodes.Setup.InternalHumidityAlarm.Active = false;

                            OpCodes.Setup.InternalHumidityAlarm.High = SensorInfo.SensorMaximum.ToString();
                            OpCodes.Setup.InternalHumidityAlarm.Low = SensorInfo.SensorMinimum.ToString();

                            OpCodes.Setup.InternalTemperatureSensorActive = true;

                            OpCodes.Setup.InternalTemperatureAlarm.Active = false;
                            OpCodes.Setup.InternalTemperatureAlarm.TemperatureSensor = true;
                            OpCodes.Setup.InternalTemperatureAlarm.Fahrenheit = OpCodes.Setup.Fahrenheit;
                            OpCodes.Setup.InternalTemperatureAlarm.High = SensorInfo.SensorMaximum.ToString();
                            OpCodes.Setup.InternalTemperatureAlarm.Low = SensorInfo.SensorMinimum.ToString();
                            break;
                        }
                }
            }


            #endregion

            // The default setup is always sent and followed by a run request, and Success is
            // returned without checking either result.
            RunAfterSetup = true;
            Setup();
            Run();
            return APIResult.Success;

        }

        /// <summary>
        /// Logs a set-up event before the base acknowledgement handling.
        /// </summary>
        protected override APIResult SetUp(OpCodeInvokerArgs args)
        {
            base.EventList.Add(new EventInformation(EventTypeEnum.DeviceSetUp));

            return base.SetUp(args);
        }

        /// <summary>
        /// Queues the boomerang read; the queued step loops through every part of it.
        /// </summary>
        public override APIResult GetBoomerangInfo()
        {
            return InvokeOpCode(GenericOpCodeEnum.GetBoomerang);
        }

        /// <summary>
        /// Sends one part, waits 20 ms and advances. The loop stops at the first result other than
        /// Success. ResetActionType runs in every case, including after an exception, which is
        /// logged and returns Error.
        /// </summary>
        protected override APIResult GetBoomerangInfo(OpCodeInvokerArgs args)
        {
            try
            {
                while (true)
                {
                    this.OpCodes.GetBoomerang.Run();
                    Thread.Sleep(20);
                    APIResult apiResult = OpCodes.GetBoomerang.Next();
                    if (apiResult != APIResult.Success)
                        break;

                }
            }
            catch (Exception ex)
            {
                this.Log("Boomerang returned ERROR: " + ex.Message);
                return APIResult.Error;
            }
            finally
            {
                OpCodes.GetBoomerang.ResetActionType();
                
            }

            return APIResult.Success;
        }

        /// <summary>
        /// Once all parts are read, a requested run is started and the automatic email report may
        /// begin.
        /// </summary>
        public override APIResult GetBoomerangFinish()  // should have been protected but devices should be net 3.5 compliant so they can't override it 
        {                                               //  even thought in 4.0 they could therefore dropping support in win XP.
            if (OpCodes.GetBoomerang.Finished)
            {
                if (RunAfterSetup)
                    base.Run();

                // Boomerang should be initialized only if we're dealing with a unit that supports it, PDFGeneratedOnConnection=false and the unit has data
                StartPDFEMailAutoGeneration();

            }

            return APIResult.Success;
        }

        /// <summary>
        /// Only when the report was not already produced on connection and boomerang is active does
        /// this start a worker that waits for the download to finish. Nothing happens otherwise.
        /// </summary>
        private void StartPDFEMailAutoGeneration()
        {
            Log(">> In StartPDFEMailAutoGeneration"); 
            UInt32 downloadPackets = OpCodes.Download.NumberOfPackets;

            if ((PDFGeneratedOnConnection == false) && BoomerangActive)
            {
                Application.DoEvents(); // Stopping the HID removal event will let proceeding with the Boomerang action.

                StartPDFEMailAutoGenerationWorker = new BackgroundWorker();
                StartPDFEMailAutoGenerationWorker.WorkerSupportsCancellation = true;
                StartPDFEMailAutoGenerationWorker.WorkerReportsProgress = true;
                StartPDFEMailAutoGenerationWorker.DoWork += new DoWorkEventHandler(StartPDFEMailAutoGenerationWorker_DoWork);
                StartPDFEMailAutoGenerationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StartPDFEMailAutoGenerationWorker_RunWorkerCompleted);
                StartPDFEMailAutoGenerationWorker.ProgressChanged += new ProgressChangedEventHandler(StartPDFEMailAutoGenerationWorker_ProgressChanged);

                StartPDFEMailAutoGenerationWorker.RunWorkerAsync();

                Log("Starting Boomerang Worker");
            }
        }

        private void StartPDFEMailAutoGenerationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Log("Boomerang report progress: " + e.ProgressPercentage.ToString() + "%");
        }

        /// <summary>
        /// Polls every 250 ms until the download has finished, the worker is cancelled, or Dispose
        /// has cleared the field. Progress 0 and 100 mark the start and end of the wait.
        /// </summary>
        private void StartPDFEMailAutoGenerationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Log(">> In Boomerang Worker");
            StartPDFEMailAutoGenerationWorker.ReportProgress(0);

            while ((this.FinishedDownloading == false) && (StartPDFEMailAutoGenerationWorker != null) && (StartPDFEMailAutoGenerationWorker.CancellationPending == false))
            {
                Thread.Sleep(250);

                if (StartPDFEMailAutoGenerationWorker == null)
                    return;
            }
            StartPDFEMailAutoGenerationWorker.ReportProgress(100);

            Log(">> Exiting Boomerang Sleep Worker... \r\nWorker state: " + (StartPDFEMailAutoGenerationWorker != null).ToString());
        }
        //
        // Summary:
        //     When the background operation has completed, RunWorkerCompleted is signaled.
        private void StartPDFEMailAutoGenerationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled worker sends nothing. The report goes out only when the device is online
            // and SendBoomerang was set, which DownloadFinished does only after a successful
            // download with data.
            Log("Starting Boomerang Process {");

            try
            {
                if (e.Cancelled)
                    return;

                if (!Offline && SendBoomerang)
                {
                    // With no email contacts it returns silently. With boomerang disabled in
                    // settings it shows a localized message instead.
                    if (OpCodes.GetBoomerang.GetEmailContacts().Count == 0) // Check in advance if there are any recipients...
                        return;

                    if (SettingsFile.BaseSettings.BoomerangEnabled == false)
                    {
                        ShowMessage(SettingsFile.BaseSettings.GetString("MSG1450"));
                        return;
                    }

                    if (OpCodes.GetBoomerang.PredefinedTimeZone) //User made some changes in the general tab
                    {
                        MoveTimeZoneTo(OpCodes.GetBoomerang.UTC);
                    }

                    #region BoomerangReportInformation
                    // The report takes units, comment, author, alarm display and contacts from the
                    // boomerang settings read from the device. Its range, from DateTime.MinValue
                    // to one day ahead, covers every stored sample.
                    BaseReportProfileInformation boomerangReportInfo = new BaseReportProfileInformation(this);
                    boomerangReportInfo.Celsius = OpCodes.GetBoomerang.ShowTemperatureInCelsius;

                    boomerangReportInfo.Comment = OpCodes.GetBoomerang.Comment;
                    boomerangReportInfo.GeneratedBy = OpCodes.GetBoomerang.Author;

                    boomerangReportInfo.DisplayAlarmLevelsOnReport = OpCodes.GetBoomerang.DisplayAlarmLevels;

                    boomerangReportInfo.ManualFromDateTime = DateTime.MinValue;
                    boomerangReportInfo.ManualToDateTime = DateTime.Now.AddDays(1);

                    boomerangReportInfo.ContactList.AddRange(OpCodes.GetBoomerang.GetEmailContacts().ToArray());

                    if (this is PicoLiteIIDevice)
                        boomerangReportInfo.DisplayMKT = true;

                    #endregion
                    Log("Finished initializing Boomerang Report object");
                    // Registers the completion callback before sending; OnBoomerangReportSent
                    // unregisters it. A failed send shows the returned response. Any exception is
                    // logged with its stack trace.
                    SettingsFile.BaseSettings.EmailSettings.RegisterDevice(OnBoomerangReportSent);
                    Log("Finished registering device");

                    string response;
                    if (SendReportByEMail(boomerangReportInfo, out response) == false)
                    {
                        ShowMessage(response);
                    }

                    Log("}");

                    Log("Finished processing boomerang");
                }
            }
            catch (Exception ex)
            {
                this.Log(ex + " @@ " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the configured UI language to this thread when one is set. It then unregisters
        /// itself, so each registration produces a single callback.
        /// </summary>
        public void OnBoomerangReportSent()
        {
            if (DataNetBase.Properties.Settings.Default.Language > 0)
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(DataNetBase.Properties.Settings.Default.Language);

            Log("Finished Boomerang Process...");
            SettingsFile.BaseSettings.EmailSettings.UnregisterDevice(OnBoomerangReportSent);
        }

        /// <summary>
        /// SettingBoomerang stops OnStatusArrived from reading boomerang data while a write
        /// sequence is in progress.
        /// </summary>
        public override APIResult SetBoomerangInfo()
        {
            SettingBoomerang = true;
            return InvokeOpCode(GenericOpCodeEnum.SetBoomerang);
        }

        protected override APIResult SetBoomerangInfo(OpCodeInvokerArgs args)
        {
            OpCodes.SetBoomerang.Run();
            return APIResult.Success;
        }

        /// <summary>
        /// Runs after each SetBoomerang acknowledgement. While Next succeeds, the next part is
        /// written. When the parts are done, the report is marked as produced on connection, the
        /// flag is cleared and the settings are read back from the first step.
        /// </summary>
        protected override APIResult SetBoomerangNextStep(OpCodeInvokerArgs args)
        {
            WriteToLogFile("SetBoomerangNextStep");
            if (OpCodes.SetBoomerang.Next() == APIResult.Success)
            {
                SetBoomerangInfo();

            }
            else
            {
                PDFGeneratedOnConnection = true;
                SettingBoomerang = false;
                OpCodes.GetBoomerang.Reset();

                GetBoomerangInfo();
            }
            return APIResult.Success;
        }

        /// <summary>
        /// Offline gives OperationNotSupported, a device that is not ready gives DeviceNotReady,
        /// and otherwise Stop is queued. SetDFU and EraseEprom below follow the same pattern.
        /// </summary>
        public override APIResult Stop()
        {
            if (Offline)
            {
                return APIResult.OperationNotSupported;
            }

            if (Ready)
            {
                return InvokeOpCode(GenericOpCodeEnum.Stop);
            }
            else
            {
                return APIResult.DeviceNotReady;
            }
        }

        protected override APIResult Stop(OpCodeInvokerArgs args)
        {
            try
            {
                OpCodes.Stop.Run();
                return APIResult.Success;
            }
            catch (Exception ex)
            {
                WriteToLog("ERROR Stop - " + ex.Message);
                return APIResult.Error;
            }

        }

        public override APIResult SetDFU()
        {
            if (Offline)
            {
                return APIResult.OperationNotSupported;
            }

            if (Ready)
            {
                return InvokeOpCode(GenericOpCodeEnum.SetDFU);
            }
            else
            {
                return APIResult.DeviceNotReady;
            }
        }

        public override APIResult EraseEprom()
        {
            if (Offline)
            {
                return APIResult.OperationNotSupported;
            }

            if (Ready)
            {
                return InvokeOpCode(GenericOpCodeEnum.EraseEprom);
            }
            else
            {
                return APIResult.DeviceNotReady;
            }
        }

        /// <summary>
        /// Logs a stop event and requests a fresh status, so Running and the other fields are
        /// refreshed from the device.
        /// </summary>
        protected override APIResult Stopped(OpCodeInvokerArgs args)
        {
            base.EventList.Add(new EventInformation(EventTypeEnum.DeviceStopped));

            GetStatus();
            return base.Stopped(args);
        }

        protected override APIResult SetDFUAcked(OpCodeInvokerArgs args)
        {
            return base.SetDFUAcked(args);
        }

        protected override APIResult EraseEpromAcked(OpCodeInvokerArgs args)
        {
            return base.EraseEpromAcked(args);
        }

        /// <summary>
        /// Acknowledgement for GetCalibration needs no work here; the values are applied in
        /// Analyze's Calibration case.
        /// </summary>
        public APIResult OnCalibrationReceived(OpCodeInvokerArgs args)
        {
            return APIResult.Success;
        }

        /// <summary>
        /// After a calibration write, the values are read back so UpdateCalibration can compare
        /// them with what was sent.
        /// </summary>
        public APIResult OnCalibrated(OpCodeInvokerArgs args)
        {
            GetCalibration();
            return APIResult.Success;
        }

        public override APIResult DownloadTimeStamps()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// The acknowledged code is mapped by name from OpCodeSendEnum to GenericOpCodeEnum, so the
        /// two enums must share member names. An unmatched name throws, and the error is logged.
        /// Status acknowledgements return without ending anything.
        /// </summary>
        public override void OpCodeAckArrivedFor(byte[] data, params byte[] OpCodeAcknowledged)
        {
            try
            {
                OpCodeSendEnum opcodeAcknowledged = (OpCodeSendEnum)OpCodeAcknowledged[0];
                string opCodeName = Enum.GetName(opcodeAcknowledged.GetType(), opcodeAcknowledged);
                GenericOpCodeEnum opcode = (GenericOpCodeEnum)Enum.Parse(typeof(GenericOpCodeEnum), opCodeName, false);
                bool OpCodeEnded;

                switch (opcodeAcknowledged)
                {
                    case OpCodeSendEnum.Status:
                        return;
                    // A Next acknowledgement ends DownloadNext. A Cancel acknowledgement clears
                    // Downloading and ends both DownloadNext and DownloadCancel.
                    case OpCodeSendEnum.Download:
                        {
                            switch (OpCodes.Download.Command)
                            {
                                case MicroLabAPI.OpCodes.Generic.Download.DownloadCommandEnum.Next:
                                    EndInvokeOpCode(GenericOpCodeEnum.DownloadNext);
                                    break;

                                case MicroLabAPI.OpCodes.Generic.Download.DownloadCommandEnum.Cancel:
                                    Downloading = false;
                                    EndInvokeOpCode(GenericOpCodeEnum.DownloadNext);
                                    EndInvokeOpCode(GenericOpCodeEnum.DownloadCancel);
                                    break;
                            }

                            break;
                        } 
                    case OpCodeSendEnum.MicroAirCommands:
                        {
                            OpCodes.MicroAirCommands.ParseAck(ref data);
                            EndInvokeOpCode(GenericOpCodeEnum.MicroAirCommands);
                            break;
                        }
                }

                // After any opcode-specific step, the generic opcode with the same name is ended
                // too.
                OpCodeEnded = EndInvokeOpCode(opcode);

                //  After receiving set boomerang ack informing setbooomerang receipt
                // If result is Failed it means that another entry of setboomerang already exists therefore it was was already removed by the OpCodeInvoker itself. Therefore in this
                // scenario or Failed se should not run SetBoomerangNextStpe...
                if ((opcode == GenericOpCodeEnum.SetBoomerang) && (OpCodeEnded != true))
                {
                    // The acknowledgement is passed to SetBoomerangNextStep with an
                    // OpCodeInvokerArgs built from false.
                    SetBoomerangNextStep(new OpCodeInvokerArgs(false));
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Ack error for [ " + this.ToString() + " ]: " + ex.Message);
            }
        }

        /// <summary>
        /// Pairs each device-specific opcode with its send delegate and, where a reply is expected,
        /// its acknowledgement handler. Every other opcode is left to the base class.
        /// </summary>
        public override APIResult InvokeOpCodeAux(GenericOpCodeEnum GenericOpCode)
        {
            switch (GenericOpCode)
            {
                case GenericOpCodeEnum.GetCalibration:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(GetCalibration), new APICommandDelegate(OnCalibrationReceived));
                case GenericOpCodeEnum.SetCalibration:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(SetCalibration), new APICommandDelegate(OnCalibrated));
                case GenericOpCodeEnum.MarkTimeStamp:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(MarkTimeStamp));
                case GenericOpCodeEnum.FirmwareUpload:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(FirmwareUpload), new APICommandDelegate(FirmwareUploadAcked));
                case GenericOpCodeEnum.FirmwareUploadDone:
                    {
                        return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(FirmwareUploadDone), new APICommandDelegate(FirmwareUploadDoneAcked));
                    }
                case GenericOpCodeEnum.SetDefinedSensor:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(SetDefinedSensor));
                case GenericOpCodeEnum.DefaultCalibration:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(SetGetDefaultCalibration), new APICommandDelegate(GetDefaultCalibrationAcked));
                case GenericOpCodeEnum.GetBoomerang:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(GetBoomerangInfo));
                case GenericOpCodeEnum.SetBoomerang:
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(SetBoomerangInfo), new APICommandDelegate(SetBoomerangNextStep));
                default:
                    return base.InvokeOpCodeAux(GenericOpCode);
            }


        }


        /// <summary>
        /// Maps the four external sensor kinds one to one; any other value becomes NotDefined.
        /// </summary>
        public override SensorTypeEnum ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum SensorType)
        {
            switch (SensorType)
            {
                case ExternalSensorTypeEnum.Current4_20mA:
                    return SensorTypeEnum.Current4_20mA;
                case ExternalSensorTypeEnum.NTC:
                    return SensorTypeEnum.NTC;
                case ExternalSensorTypeEnum.PT100:
                    return SensorTypeEnum.PT100;
                case ExternalSensorTypeEnum.Voltage0_10V:
                    return SensorTypeEnum.Voltage0_10V;
                default:
                    return SensorTypeEnum.NotDefined;
            }
        }

        /// <summary>
        /// Returns the shared static template for the type, with Current4_20mA as the fallback for
        /// unknown values.
        /// </summary>
        public override SensorInformation GetBySensorType(ExternalSensorTypeEnum value)
        {

            switch (value)
            {
                case ExternalSensorTypeEnum.Current4_20mA:
                    {
                        return MicroLogDevice.Current4_20mA;

                    }
                case ExternalSensorTypeEnum.Voltage0_10V:
                    {
                        return MicroLogDevice.Voltage0_10V;

                    }
                case ExternalSensorTypeEnum.NTC:
                    {
                        return MicroLogDevice.NTC;

                    }
                case ExternalSensorTypeEnum.PT100:
                    {
                        return MicroLogDevice.PT100;

                    }
                default:
                    {
                        return MicroLogDevice.Current4_20mA;
                    }
            }
        }



        /// <summary>
        /// Folds many sensor types onto the four external kinds. For example, Pressure maps to NTC
        /// and door-opening types map to Current4_20mA. Unlisted types default to Current4_20mA.
        /// </summary>
        public override ExternalSensorTypeEnum GetExternalSensorType(SensorTypeEnum value)
        {
            switch (value)
            {
                case SensorTypeEnum.SystemVoltage:
                case SensorTypeEnum.Voltage0_10V:
                case SensorTypeEnum.Voltage0_10V_Motion_Detector:
                    return ExternalSensorTypeEnum.Voltage0_10V;

                case SensorTypeEnum.SystemPressure:
                case SensorTypeEnum.Pressure:
                case SensorTypeEnum.NTC:
                    return ExternalSensorTypeEnum.NTC;

                case SensorTypeEnum.Current4_20mA:
                case SensorTypeEnum.SystemDoorOpening:
                case SensorTypeEnum.Voltage_DoorOpening:
                case SensorTypeEnum.Voltage_Pulsed12:
                    return ExternalSensorTypeEnum.Current4_20mA;

                case SensorTypeEnum.PT100:
                    return ExternalSensorTypeEnum.PT100;

                default:
                    return ExternalSensorTypeEnum.Current4_20mA;
            }
        }

        /// <summary>
        /// Slot 0 becomes a system NTC temperature sensor. It is linked back to this device only on
        /// 2.0 firmware. It is active only when opcodes exist and the last status marked internal
        /// temperature active. Its alarms are then initialized.
        /// </summary>
        protected override void AddInternalNTCSensor()
        {
            SensorInfoList[0] = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.SystemNTC], this.AlarmDelayWorker_DoWork);
            SensorInfoList[0].SensorInput = 0;
            SensorInfoList[0].SensorType = SensorTypeEnum.SystemNTC;
            SensorInfoList[0].SensorExists = true;
            SensorInfoList[0].deviceInfo = this.SupportsYuvalV2 ? this : null;
            SensorInfoList[0].ActiveSensor = ((this.OpCodes != null) && this.OpCodes.Status.InternalTemperatureSensorActive);
            InitializeAlarms(0);
        }

        /// <summary>
        /// Uses the external-active flag from the last status and this device's alarm-delay worker.
        /// </summary>
        public override void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo)
        {
            AddExternalVoltage0_10VSensor(out SensorInfo, OpCodes.Status.ExternalSensorActive, AlarmDelayWorker_DoWork);
        }

        /// <summary>
        /// Creates the sensor from the system template and fills in the external-sensor fields; the
        /// same pattern is used for the current and NTC variants below.
        /// </summary>
        public override void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
        {
            SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Voltage0_10V], AlarmDelayWorker_DoWork);
            FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
        }

        public override void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo)
        {
            AddExternalCurrent4_20mASensor(out SensorInfo, OpCodes.Status.ExternalSensorActive, AlarmDelayWorker_DoWork);
        }

        public override void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
        {
            SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Current4_20mA], AlarmDelayWorker_DoWork);
            FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
        }

        public override void AddExternalNTCSensor(out SensorInformation SensorInfo)
        {
            AddExternalNTCSensor(out SensorInfo, OpCodes.Status.ExternalSensorActive, AlarmDelayWorker_DoWork);
        }

        public override void AddExternalNTCSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
        {
            SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.NTC], AlarmDelayWorker_DoWork);
            FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
        }

        /// <summary>
        /// Same as AddInternalNTCSensor, but slot 0 becomes a digital temperature sensor.
        /// </summary>
        protected override void AddInternalDigitalTemperatureSensor()
        {
            SensorInfoList[0] = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalTemperatureSystem], this.AlarmDelayWorker_DoWork);
            SensorInfoList[0].SensorInput = 0;
            SensorInfoList[0].SensorType = SensorTypeEnum.DigitalTemperatureSystem;
            SensorInfoList[0].SensorExists = true;
            SensorInfoList[0].deviceInfo = this.SupportsYuvalV2 ? this : null;
            SensorInfoList[0].ActiveSensor = ((this.OpCodes != null) && this.OpCodes.Status.InternalTemperatureSensorActive);
            InitializeAlarms(0);
        }

        /// <summary>
        /// Returns the shared static array, not a copy.
        /// </summary>
        public override SensorInformation[] GetStaticSensors()
        {
            return Sensors;
        }

        /// <summary>
        /// Only current and voltage count as valid external types here, although NTC and PT100 are
        /// mapped by the converters above.
        /// </summary>
        public override bool LegitExternalSensorType(SensorTypeEnum sensorTypeEnum)
        {
            return (sensorTypeEnum == SensorTypeEnum.Current4_20mA) || (sensorTypeEnum == SensorTypeEnum.Voltage0_10V);
        }
        #endregion Missing in red

        /// <summary>
        /// Console helper used around the culture switch in Analyze. It prints the thread name, the
        /// application domain name and CurrentCulture; the switch itself changes CurrentUICulture.
        /// </summary>
        public class Info : MarshalByRefObject
        {
            public void ShowCurrentCulture()
            {
                Console.WriteLine("Culture of {0} in application domain {1}: {2}", Thread.CurrentThread.Name,
                                                                                   AppDomain.CurrentDomain.FriendlyName,
                                                                                   CultureInfo.CurrentCulture.Name);
            }
        }

    }
}
