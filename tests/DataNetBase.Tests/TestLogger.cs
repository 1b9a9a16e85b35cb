using System;
using System.Drawing;
using DataNetBase.Defintions;
using DataNetBase.Devices;

namespace DataNetBase.Tests
{
    /// <summary>The smallest concrete logger: GenericLogger's own code with the device-specific members left out.</summary>
    [Serializable]
    public class TestLogger : GenericLogger
    {
        public TestLogger() { }
        public TestLogger(uint SerialNumber) { this.SerialNumber = SerialNumber; }
        public TestLogger(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) : base(info, ctxt) { }

        static Exception No => new NotSupportedException();
        public override string DeviceTypeName => "TestLogger";
        public override string SerialNumberString => SerialNumber.ToString();
        public override Version FullFirmwareVersion => new Version(1, 0, 0);
        public override MemorySizeInfo MemorySize { get; protected set; }
        public override bool IsDeviceIconBoxLoadable { get; set; } = true;
        public override string QueueProgressString => "";
        public override string[] FirmwareUpdateCenterStringCollection => new string[0];
        public override string FirmwareDeviceName => DeviceTypeName;
        public override bool SupportsMultipleSetupInfos => false;
        public override int TreeViewImageIndex => 0;
        public override void Log(string str) { }
        public override void Log(Exception e) { }
        public override GenericDeviceSetupInformation CreateSetupInformationInstance() => new TestSetup(this);
        public override Size GetDeviceBoxSize() => new Size(48, 48);
        public override void UpdateImage() { }
        public override void UpdateIconState() { }
        public override string GetDeviceTypeName() => DeviceTypeName;

        public override APIResult Stop(bool DownloadUnsentData) => throw No;
        public override APIResult Run() => throw No;
        public override APIResult Reset() => throw No;
        public override APIResult TurnOff() => throw No;
        public override APIResult Reset(bool DoOnlyIfLogger) => throw No;
        public override APIResult TurnOff(bool DoOnlyIfLogger) => throw No;
        public override APIResult SetDFU() => throw No;
        public override APIResult EraseEprom() => throw No;
        public override void StartInitialSetupWizard() => throw No;
        public override void SaveDeviceConfiguration() => throw No;
        public override void LoadDeviceConfiguration() => throw No;
        public override APIResult CancelFirmwareUpdate() => throw No;
        public override APIResult UpdateFirmware() => throw No;
        public override APIResult ResetAlarm() => throw No;
        public override bool UploadFirmware(bool SilentMode) => throw No;
        public override void HandleSoftwareCrash() => throw No;
        public override string CreateStringInfoWithData(bool ForCalibration) => throw No;
        public override APIResult RequestLeave() => throw No;
        public override DeviceCapabilityList WhatCanDeviceDo() => throw No;
        public override DeviceCapabilityList WhatCanDeviceDo(bool multiDevice) => throw No;
        public override bool IsSetupEnabled() => throw No;
        public override bool IsAlarmNotificationEnabled() => throw No;
        public override bool CanDeviceSaveData() => throw No;
        public override void SetFirmwareAutoUpdateMode(bool EnableAutoUpdate) => throw No;
        public override APIResult CallDevice() => throw No;
        public override bool DebugCommand(byte DebugOpCodeByte, string DebugCommandParametersString) => throw No;
        public override APIResult Remove() => throw No;
        public override void OpenSetupDialog() => throw No;
        public override bool AddOrCancelUpdateFirmware(bool AddUpdate) => throw No;
        public override bool CanGenerateReport() => throw No;
        public override TimeSpan CalculateRecordingTime() => throw No;
        public override bool IsDownloading() => false;
        public override bool SaveCalibrationInformationAsFactoryDefault() => throw No;
        public override APIResult RestoreFactoryDefaultCalibrationData() => throw No;
        public override byte GetMaximumNumberOfSensors() => 6;
        public override bool LegalSetup() => throw No;
        public override bool LoadCalibration(CalibrationParameterList CalibrationParametersArray) => throw No;
        public override APIResult DownloadAll() => throw No;
        public override APIResult Download() => throw No;
        public override APIResult ResetCalibration() => throw No;
        public override GenericLogger LoadDataFromTo(DateTime StartDateTime, DateTime EndDateTime) => throw No;
        public override bool ShowFirmwareVersionInReport() => throw No;
        public override bool ShowBatteryLevelInReport() => throw No;
        public override bool ShowLeftNetworkInReport() => throw No;
        public override bool BatteryAlarmCapable() => throw No;
        public override bool ConnectivityAlarmCapable() => throw No;
        public override void PopulateSensorInfo() => throw No;
        public override bool ShowOnSensorView() => throw No;
        public override bool ShowOnReports() => throw No;
        public override void OpenCalibrationDialog() => throw No;
        public override bool Save(DateTime FileDate, string ErrorString, bool DataFile) => throw No;
        protected override APIResult AuxCancelDownload() => throw No;
    }

    [Serializable]
    public class TestSetup : GenericDeviceSetupInformation
    {
        public TestSetup(GenericDevice Device) : base(Device) { }
        protected TestSetup(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) : base(info, ctxt) { }
    }
}
