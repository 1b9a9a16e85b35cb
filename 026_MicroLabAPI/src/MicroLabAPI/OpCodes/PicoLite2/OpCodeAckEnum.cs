namespace MicroLabAPI.OpCodes.PicoLite2
{
    /// <summary>
    /// Replies of the PicoLite II that the EC8xx list does not handle (byte at StartByte); the
    /// values are those of PicoLite2.OpCodes.Ack.
    /// </summary>
    public enum OpCodeAckEnum : byte
    {
        SetTimeDifference = 0x19,
        DownloadTimeStampInfo = 0x20,
        Status2 = 0x22,
        TimeStampPacket = 0x25,
        OnlineDataPacket = 0x29,
        OnlineTimeStamp = 0x30,
        FirmwareSegmentUploaded = 0x32,
        TestHardware = 0x41,
        MicroAirCommand = 0x45,
        GetDebugMode = 0x91,
    }

    /// <summary>
    /// Signals a PicoLite II sends at byte 1, outside the reply opcodes.
    /// </summary>
    public enum PicoLite2OpCodeAckEnum : byte
    {
        /// <summary>
        /// A data packet follows only after the next download command.
        /// </summary>
        DownloadPacketAndWaitForNextCommandSignal = 0x2F,
    }
}
