using System;

namespace MicroLabAPI.OpCodes.EC8xx
{
    /// <summary>
    /// Reply opcodes of the EC8xx protocol (byte at OpCodes.StartByte), as OpCodes.Ack lists them.
    /// </summary>
    public enum OpCodeAckEnum : byte
    {
        Status = 0x21,
        Calibration = 0x22,
        DownloadInfo = 0x23,
        DataPacket = 0x24,
        TimeStamp = 0x25,
        OnlineDataPacket = 0x26,
        Status2 = 0x27,
        OpCodeAck = 0x28,
        OnlineTimeStamp = 0x29,
        DefaultCalibration = 0x2A,
        FirmwareSegmentUploaded = 0x32,
        GetBoomerang = 0x43,
        MicroAirCommands = 0x45,
        GetSnapshot = 0x46,
        MicroAirErrorMessage = 0x47,
    }

    /// <summary>
    /// Command opcodes of the EC8xx protocol, as OpCodes.Send lists them. An OpCodeAck reply names
    /// the command it acknowledges by this byte; the names are those of GenericOpCodeEnum.
    /// </summary>
    public enum OpCodeSendEnum : byte
    {
        Setup = 0x11,
        Status = 0x12,
        Run = 0x13,
        Stop = 0x14,
        Download = 0x15,
        SetSN = 0x16,
        SetCalibration = 0x17,
        GetCalibration = 0x18,
        TimerRun = 0x19,
        MarkTimeStamp = 0x1A,
        SetDefinedSensor = 0x1B,
        DefaultCalibration = 0x1C,
        FirmwareUpload = 0x31,
        FirmwareUploadDone = 0x33,
        SetDFU = 0x34,
        SwitchToTestMode = 0x41,
        SetMemorySize = 0x42,
        GetBoomerang = 0x43,
        SetBoomerang = 0x44,
        MicroAirCommands = 0x45,
        EraseEprom = 238,
    }

    /// <summary>
    /// Sub-commands of the MicroAir (Wi-Fi) opcode 0x45; the byte after the opcode.
    /// </summary>
    public enum MicroAirCommandsEnum : byte
    {
        SetWifiParams = 0x10,
        GetWifiParams = 0x11,
        GetSnapshot = 0x12,
        NextDownload = 0x13,
        SetPowerSavingMode = 0x16,
        GetPowerSavingMode = 0x17,
        SetEnterSleep = 0x20,
        AskEnterSleep = 0x21,
        ResestPass = 0x24,
        SetSignedCommand = 0x30,
    }

    /// <summary>
    /// Opcodes that read and set the logger's "save calibration as factory default" mode.
    /// </summary>
    public interface IDefaultCalibration
    {
        bool SaveDefaultCalibrationMode { get; }
        void SetSaveDefaultCalibrationMode(bool enabled);
    }

    public delegate void PacketReceivedDelegate(string Address, byte[] data);

    public delegate void FinishedUploadingFileDelegate(bool Successful);
}
