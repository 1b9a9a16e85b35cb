/*
 * Lists the one-byte operation codes that tag messages, so a received byte can be cast straight to
 * a member and a member cast back to a byte. Codes are grouped by their high nibble, and each
 * group holds related names. Two names share 0xFF, so that byte alone cannot tell them apart.
 */
using System.ComponentModel;

namespace DataNetAPI{
	/// <summary>
	/// Operation codes
	/// </summary>
    [Browsable (false), 
    EditorBrowsable (EditorBrowsableState.Never)]
    public enum OpCodeEnum : byte
    {
        /// <summary>
        /// 0x1_ codes cover hello and shutdown messages, forming a network, the clock, external
        /// alarm status and DNS address settings.
        /// </summary>
        PCHelloMSG = 0x11,
        FormNewNetwork = 0x14,
        PCShutDownMSG = 0x15,
        AckAndSetRouteTable = 0x16,
        SetCoordinatorSerialNumber = 0x17,
        ClockMessage = 0x18,
        ExternalAlarmStatus = 0x19,
        SetDNSAddressPort = 0x1a,
        RequestDNSAddressPort = 0x1b,
        /// <summary>
        /// 0x2_ codes cover coordinator and device hello messages and network up, down and failure
        /// reports.
        /// </summary>
        CoordinatorHelloMSG = 0x21,
        ZigBeeDeviceFound = 0x22,
        ZigBeeReceivedMSG = 0x24,
        ZigBeeNetworkUp = 0x25,
        ZigBeeNetworkDown = 0x26,
        ZigBeeNetworkFailed = 0x27,
        LoggerRepeaterGoodMorning = 0x28,
        CoordinatorOnStrikeMSG = 0x29,
        CoordinatorAsksForClock = 0x2a,
        DeviceHelloMSG = 0x2b,
        DeviceTurnsOffMSG = 0x2c,
        /// <summary>
        /// 0x3_ codes acknowledge a message or reject it for a checksum or op code error.
        /// </summary>
        AckMSG = 0x31,
        NackMSGCheckSumError = 0x32,
        NackMSGOpCodeError = 0x33,
        /// <summary>
        /// 0x4_ codes set up, query, run, stop, reset or turn off a device, and handle GSM contact
        /// details.
        /// </summary>
        SetupZigBeeDataLogger = 0x41,
        SetupZigBeeDataLoggerSensor = 0x42,
        RequestZigBeeStatus = 0x43,
        RequestZigBeeSensorStatus = 0x44,
        RequestZigBeeBeep = 0x45,
        SetSerialNumber = 0x46,
        PCResetAlarm = 0x47,
        StopLogger = 0x48,
        RunLogger = 0x49,
        ResetDevice = 0x4A,
        TurnOffDevice = 0x4B,
        ChangeDeviceType = 0x4C,
        KeepGSMConnectionAlive = 0x4D,
        SetGSMContactInformation = 0x4E,
        RequestGSMContactInformation = 0x4F,
        /// <summary>
        /// 0x5_ codes report logger and sensor status, battery, output and alarm changes, and GSM
        /// replies.
        /// </summary>
        ZigBeeDataLoggerStatus = 0x51,
        ZigBeeDataLoggerSensorStatus = 0x52,
        ZigBeeMarkDeviceOnScreen = 0x53,
        ZigBeeBatteryLevelChanged = 0x54,
        ZigBeeOutputStatusChanged = 0x55,
        ZigBeeAlarmStatusChange = 0x56,
        ZigBeeResetAlarm = 0x57,
        ZigBeeTurnOff = 0x58,
        GSMKeepAliveStatus = 0x5A,
        GSMContactInformation = 0x5B,
        GSMDNSAddressPort = 0x5C,
        /// <summary>
        /// 0x6_ codes start, stream, finish and cancel data downloads.
        /// </summary>
        DownloadAll = 0x61,
        DownloadUnsentData = 0x62,
        ZigBeeOnlineData = 0x63,
        ZigBeeDownloadData = 0x64,
        ZigBeeFinishedDownloading = 0x65,
        CancelDownload = 0x66,
        ZigBeeDeviceAskForDataDownload = 0x67,
        /// <summary>
        /// 0x7_ codes write, request, save and restore calibration data, sent in separate 1 and 2
        /// parts.
        /// </summary>
        SetCalibrationData1 = 0x71,
        SetCalibrationData2 = 0x72,
        RequestCalibrationData = 0x73,
        SaveCalibrationDataAsFactoryDefault = 0x74,
        RestoreFactoryDefaultCalibrationData = 0x75,
        ZigBeeCalibrationData1 = 0x76,
        ZigBeeCalibrationData2 = 0x77,
        /// <summary>
        /// 0x8_ codes carry file upload packets and start bootloading, and each of these has a
        /// Direct counterpart.
        /// </summary>
        FileUploadPacket = 0x81,
        PacketWasProcessed = 0x82,
        StartBootloadProcess = 0x83,
        DirectFileUploadPacket = 0x84,
        DirectPacketWasProcessed = 0x85,
        DirectStartBootloadProcess = 0x86,
        StartStackBootloadProcess = 0x87,
        DirectStartStackBootloadProcess = 0x88,
        /// <summary>
        /// 0x9_ codes manage network parameters, locking, leaving, routing tables, children tables
        /// and counters.
        /// </summary>
        NetworkParameters = 0x91,
        LockUnlockNetwork = 0x92,
        RequestLeaveNetwork = 0x93,
        NotifyLeaveNetwork = 0x94,
        RefreshNetworkRoutingTables = 0x95,
        IncomingRouteTable = 0x96,
        EnableDisableLoggerRouterMode = 0x97,
        AskChildrenForDeviceFound = 0x98,
        AskRepeaterForChildrenTable = 0x99,
        IncomingChildrenTable = 0x9A,
        NetworkCounters = 0x9B,
        /// <summary>
        /// 0xA_ codes are debug and error reports.
        /// </summary>
        DebugMSG1 = 0xA1,
        DebugMSG2 = 0xA2,
        DebugMSG3 = 0xA3,
        DebugMSG4 = 0xA4,
        DebugMSG5 = 0xA5,
        DebugByteOverloadMSG = 0xA6,
        DebugUnexpectedACKMSG = 0xA7,
        CoordinatorEcho = 0xA8,
        CoordinatorSendsTheMessageThatDidntReceivedAck = 0xA9,
        LoggerClockError = 0xAA,
        LoggerWriteToMemoryError = 0xAB,
        ReceiverInitiatesReset = 0xAC,
        /// <summary>
        /// The 0xB_ codes, together with 0xC1, set up, report and calibrate MiniDataNet sensors and
        /// start their signal test.
        /// </summary>
        MiniDataNetTemperatureHumiditySensorSetup = 0xc1,
        MiniDataNetTemperatureSensorSetup = 0xb2,
        MiniDataNetExternalSensorLoggerSetup = 0xb3,
        MiniDataNetExternalSensorSensorSetup = 0xb4,
        MiniDataNetTemperatureHumiditySensorStatus = 0xb5,
        MiniDataNetTemperatureSensorStatus = 0xb6,
        MiniDataNetExternalSensorLoggerStatus = 0xb7,
        MiniDataNetExternalSensorSensorStatus = 0xb8,
        SetMiniDataNetCalibration = 0xb9,
        MiniDataNetCalibration = 0xba,
        MiniDataNetStartSignalTest = 0xbb,
        ExtraDeveloppingActions = 0xEA,
        /// <summary>
        /// 0xF_ codes request signal and transmission level tests and carry error debug messages.
        /// </summary>
        SignalLevelRequest = 0xf0,
        RequestRepeaterTransmissionLevelTest = 0xF2,
        RepeaterTransmissionLevelTestReply = 0xF5,
        SendErrorDebugMessageFA = 0xfa,
        SendErrorDebugMessageFB = 0xfb,
        SendErrorDebugMessageFC = 0xfc,
        SendErrorDebugMessageFD = 0xfd,
        SendErrorDebugMessageFE = 0xfe,
        SendErrorDebugMessageFF = 0xff,
        /// <summary>
        /// Shares 0xFF with SendErrorDebugMessageFF, so converting that byte to a name may give
        /// either member.
        /// </summary>
        DebugCommand = 0xff
    }
}
