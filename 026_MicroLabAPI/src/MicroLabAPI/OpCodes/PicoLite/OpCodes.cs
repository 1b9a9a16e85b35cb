using System;

namespace MicroLabAPI.OpCodes.PicoLite
{
    /// <summary>
    /// PicoLite protocol: EC8xx reports (65 bytes, payload from byte 1) with these extra commands
    /// and replies. The values are the ones the PicoLite II tables (PicoLite2.OpCodes) use.
    /// </summary>
    public struct OpCodes
    {
        public static readonly int ReportSize = 65;
        public static readonly int StartByte = 1;

        public struct Send
        {
            public static readonly byte[] Status2 = { 0x1A };
            public static readonly byte[] DownloadTimeStamp = { 0x18 };
            public static readonly byte[] FirmwareUploadDone = { 0x33 };
            public static readonly byte[] TestHardware = { 0x42 };
            public static readonly byte[] SetDebugMode = { 0x90 };
            public static readonly byte[] GetDebugMode = { 0x91 };
        }

        public struct Ack
        {
            public static readonly byte[] Status2 = { 0x22 };
            public static readonly byte[] DownloadTimeStampInfo = { 0x20 };
            public static readonly byte[] TestHardware = { 0x41 };
            public static readonly byte[] GetDebugMode = { 0x91 };
        }
    }
}
