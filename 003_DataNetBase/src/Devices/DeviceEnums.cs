using System;

namespace DataNetBase.Devices
{
    /// <summary>Result of a device command. Success is 0; the several names callers give one result (success, failure, offline, not ready) share its value.</summary>
    [Serializable]
    public enum APIResult
    {
        Success = 0, Succeeded = 0, SUCCESS = 0, Ok = 0, OK = 0, APIResultSuccess = 0, NoError = 0, Valid = 0,
        Failed = 1, Failure = 1, Error = 1, ERROR = 1,
        OffLine = 2, DeviceOffline = 2, OfflineError = 2, APIResultOffline = 2,
        NotReady = 3, DeviceNotReady = 3, APIResultNotReady = 3,
        BAD_PARAMETER_3 = 4,
        Busy,
        Error_CannotPerformRequest,
        Error_NeedCoordinatorConnection,
        Ignore,
        InvalidDeviceInformation,
        MaterialFailure,
        NoComputerDevice,
        NotApplicable,
        NotImplemented,
        NotPossible,
        NotSupported,
        OperationNotSupported,
        PermissionDenied,
    }

    /// <summary>Commands a device offers; the name is the Tag of its menu item (DeviceCapabilityList.SetCapabilities).</summary>
    [Serializable]
    public enum DeviceCapabilitiesEnum
    {
        AlarmSetup,
        AutoRun,
        Boomerang,
        BroadcastPanIdForCoolHublets,
        Calibration,
        CalibrationDefaults,
        CalibrationScreen,
        CalibrationSetupPage,
        CalibrateSensor,
        CallReceiver,
        CanActivateDevice,
        CanCalibrate,
        CanCancelDownload,
        CanDeactivateDevice,
        CanDownload,
        CanDownloadLast,
        CanProperties,
        CanRefresh,
        CanRemoveDevice,
        CanRun,
        CanSetup,
        CanStop,
        CancelDownload,
        CancelDownloadNewReadings,
        CancelFirmwareUpdate,
        CancelUpdate,
        ChangeNetworkIDName,
        ChangeSN,
        ClearRecoveryLogFile,
        DEVICE_COMM_SETUP,
        DEVICE_SETUP,
        DOWNLOAD,
        DeviceMap,
        DeviceRun,
        Download,
        DownloadBoomerangMeasurements,
        DownloadDevice,
        DownloadMaintenanceLog,
        DownloadNewReadings,
        Eclipse,
        FTPDownload,
        GSMProductionSetup,
        GSMSetup,
        GSMUpdateReceiversClock,
        GetInfo,
        GetReceiverLatitudeLongitude,
        IO,
        LIMIT_EDIT,
        LoadSetup,
        OpenLogDirectory,
        PauseLogger,
        PrintRecoveryLogFile,
        PushToRun,
        RUN,
        Remove,
        RemoveFromList,
        RequestLeave,
        ResendSetup,
        Reset,
        ResetAlarm,
        ResetCalibration,
        RestartDownload,
        Run,
        STOP,
        STP_CLEAR,
        STP_DEVICE_STATUS,
        STP_FIRMWARE_CANCEL,
        STP_FIRMWARE_UPGRADE,
        STP_GENERAL,
        STP_POWER_SAVING,
        STP_RESTART,
        SaveCalibrationAsFactoryDefault,
        SecretReset,
        SetDigitalInternalTemperatureSensorMode,
        SetNetworkId,
        SetNetworkName,
        SetReceiverLatitudeLongitude,
        Setup,
        ShowCalibrationSetupPageWithoutDevice,
        ShowDebugLevel,
        ShowMiniDataNetOutputFlags,
        ShowRawData,
        ShowRealTime,
        ShowRouteTable,
        ShowSerialNumberSetupPage,
        SignalTest,
        StartLogger,
        Stop,
        StopDownload,
        StopDownloading,
        StopLogger,
        ToggleLoggerRepeater,
        ToggleShowPath,
        TransmissionLevelTest,
        UntimedCalibration,
        UpdateFirmWare,
        UpdateFirmware,
        UploadFirmware,
        ViewProperties,
    }

    /// <summary>Working state of a device.</summary>
    [Serializable]
    public enum DeviceStateEnum
    {
        Idle = 0,
        BootLoading,
        CheckForUnsentDataBeforeFirmwareUpdate,
        DFU_Finish,
        DFU_Upload,
        Deleting,
        DeviceUpdating,
        DoubleWatchdog,
        DownloadDataBeforeSetup,
        DownloadDataBeforeUpdate,
        DownloadUnsentData,
        DownloadUnsentDataBeforeFirmwareUpdate,
        EnteringFirmwareUpdateMode,
        FailedToUpdateFirmware,
        FirmwareUpdatePending,
        InMaintenanceMode,
        NetworkManagement,
        Normal,
        ProcessingFirmwareUpdate,
        ProductionSerialMode,
        Ready,
        RegularState,
        UpdatesFirmwareAndResets,
        UpdatingFirmware,
        UploadsFirmwareFile,
        WaitingForStop,
        aboutToUpdate,
        airborne,
        delayUpdateDueToStatusRun,
        nothing,
        startUpdatingFirmware,
    }

    /// <summary>Update a device needs.</summary>
    [Serializable]
    public enum DeviceUpdateEnum
    {
        None = 0, NONE = 0, NoUpdate = 0, noUpdate = 0,
        EnableUpdateForce,
        NoSpecialNeededProcess,
        StackUpdate,
        UPDATE_SOFTWARE,
        UpdateFirmware,
        UserApp,
        updateWithoutAdr,
    }

    /// <summary>Command from a device menu (DeviceMenuEventArgs).</summary>
    [Serializable]
    public enum MenuCommandEnum
    {
        Calibrate,
        Download,
        RunAll,
        Status,
        StopAll,
    }

    /// <summary>Property a device search matches; the value indexes PropertyMatch.PropertyMatchStr.</summary>
    [Serializable]
    public enum PropertyMatchEnum
    {
        SerialNumber, Address, NetworkID, DeviceType, UID,
    }

    /// <summary>Kind of a device event in the event history.</summary>
    [Serializable]
    public enum EventTypeEnum
    {
        Button1TimeStamp,
        DeviceLeftNetwork,
        DeviceSetUp,
        DeviceStarted,
        DeviceStopped,
        EventCheckDeviceForUpdatesRDSW,
        EventLeaveNetworkSending,
        EventSetupAndRunDevice,
        EventSetupAndStopDevice,
        EventStartDevice,
        EventStopDevice,
        Offline,
        Online,
        SoftwareUpgrade,
        Start,
        UARTtimeStamp,
    }
}
