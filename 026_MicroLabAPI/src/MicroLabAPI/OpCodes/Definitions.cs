using System;
using DataNetBase.Defintions;
using DataNetBase.Sensors;

namespace MicroLabAPI.OpCodes
{
    /// <summary>
    /// Protocol-independent names of the logger commands. The EC8xx send opcodes are mapped onto
    /// these by name (OpCodeAckArrivedFor), so every EC8xx.OpCodeSendEnum name is also here.
    /// </summary>
    public enum GenericOpCodeEnum
    {
        None,
        Setup,
        Status,
        Run,
        Stop,
        Download,
        DownloadNext,
        DownloadCancel,
        SetSN,
        SetCalibration,
        GetCalibration,
        TimerRun,
        MarkTimeStamp,
        SetDefinedSensor,
        DefaultCalibration,
        FirmwareUpload,
        FirmwareUploadDone,
        SetDFU,
        SetMemorySize,
        GetBoomerang,
        SetBoomerang,
        MicroAirCommands,
        EraseEprom,
        WakeUp,
        SwitchToTestMode,
    }

    /// <summary>
    /// What an incoming report turned out to be, as OpCodeList.Analyze reports it to the device.
    /// </summary>
    public enum AnalysisResultEnum
    {
        None,
        Error,
        Calibration,
        CalibrationMode,
        DownloadInfoReceived,
        DownloadNextPacket,
        DownloadPacketReceived,
        FinishedDownloading,
        OnlinePacketReceived,
        TimeStampDownloadInfoReceived,
        DownloadNextTimeStampPacket,
        FinishedDownloadingTimeStamps,
    }

    /// <summary>
    /// Detail of an Error result; the names are matched against exception messages.
    /// </summary>
    public enum ErrorCodeEnum
    {
        None,
        WrongTimeDate,
    }

    public delegate bool AddSensorReadingDelegate(SensorIndexEnum SensorIndex, float Value, DateTime Time);

    public delegate bool AddTimeStampDelegate(SensorIndexEnum SensorIndex, AnnotatedTimeStamp TimeStamp);

    public delegate void RemoveOpCodeRequestTimerDelegate(GenericOpCodeEnum OpCode);
}
