/*
 * Holds the PicoLite2 protocol constants: report layout, opcode bytes for commands and acks, and
 * special sample values in downloaded data. Opcodes are one-byte arrays written at, or compared
 * against, StartByte in a 65-byte report.
 */
using System;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    public struct OpCodes
    {
        #region Constants

        /// <summary>
        /// Byte 0 holds the report number, so 64 bytes of payload remain.
        /// </summary>
        public static readonly Int32 ReportSize = 65;
        public static readonly Int32 StartByte = 1; //0 report number
        public const float RefVoltage = 1.2f;
        public const float AtoDPrecision = 10.0f;
        public const float MaxVoltage = 3.0f;
        public const decimal VoltageScalar = 431.2M;
        public const decimal newBatteryScalar = 1424.38M;
        public const decimal newBatteryOffset = 233.33M;
        public const Int32 OpCodeAcknowledgedIndex = 2;

        #endregion

        #region Send

        /// <summary>
        /// Written at StartByte by PopulateOpCodeSend in each command's report.
        /// </summary>
        public struct Send
        {
            //Classic
            public static readonly Byte[] Reset = new Byte[] { 0x09 };
            public static readonly Byte[] Setup = new Byte[] { 0x11 };
            public static readonly Byte[] Status = new Byte[] { 0x12 };
            public static readonly Byte[] Run = new Byte[] { 0x13 };
            public static readonly Byte[] Stop = new Byte[] { 0x14 };
            public static readonly Byte[] Download = new Byte[] { 0x15 };
            public static readonly Byte[] DownloadTimeStamp = new Byte[] { 0x18 };
            public static readonly Byte[] SetSN = new Byte[] { 0x16 };
            public static readonly Byte[] Status2 = new Byte[] { 0x1A };
            public static readonly Byte[] SetCalibration = new Byte[] { 0x17 };

            // Firmware upload
            public static readonly Byte[] FirmwareUpload = new Byte[] { 0x31 };
            public static readonly Byte[] FirmwareUploadDone = new Byte[] { 0x33 };

            // Special Tasks
            public static readonly Byte[] TestHardware = new Byte[] { 0x42 };
            public static readonly Byte[] SetDebugMode = new Byte[] { 0x90 };
            public static readonly Byte[] GetDebugMode = new Byte[] { 0x91 };

            public static readonly Byte[] SetTimeDifference = new Byte[] { 0x19 };
            //MicroAir
            public static readonly Byte[] MicroAirCommand = new Byte[] { 0x45 };

        }

        #endregion

        #region Receive

        /// <summary>
        /// Compared against the received opcode byte to identify each incoming report.
        /// </summary>
        public struct Ack
        {
            //Classic
            public static readonly Byte[] Status = new Byte[] { 0x21 };
            public static readonly Byte[] Status2 = new Byte[] { 0x22 };
            public static readonly Byte[] DownloadInfo = new Byte[] { 0x23 };
            public static readonly Byte[] DownloadTimeStampInfo = new Byte[] { 0x20 };
            public static readonly Byte[] DataPacket = new Byte[] { 0x24 };
            public static readonly Byte[] TimeStampPacket = new Byte[] { 0x25 };
            public static readonly Byte[] OpCodeAck = new Byte[] { 0x28 };
            public static readonly Byte[] OnlineDataPacket = new Byte[] { 0x29 };
            public static readonly Byte[] OnlineTimeStamp = new Byte[] { 0x30 };
            public static readonly Byte[] FirmwareSegmentUploaded = new Byte[] { 0x32 };

            // Two Way Communication.
            public static readonly Byte[] TestHardware = new Byte[] { 0x41 };
            /// <summary>
            /// Uses the same byte as the GetDebugMode command.
            /// </summary>
            public static readonly Byte[] GetDebugMode = new Byte[] { 0x91 };

            /// <summary>
            /// Uses the same byte as the MicroAirCommand send opcode.
            /// </summary>
            public static readonly Byte[] MicroAirCommand = new Byte[] { 0x45 };
        }

        #endregion

        #region Readings

        /// <summary>
        /// Valid samples lie between 0 and 240. Higher bytes are markers: 253 and 254 are
        /// out-of-range readings, 248 is a flush byte and 249 a dummy sample.
        /// </summary>
        public struct Readings
        {
            public const Byte Maximum = 240;
            public const Byte Minimum = 0;

            public const Byte ExceedsMaximum = 254;
            public const Byte ExceedsMinimum = 253;

            public const Byte FlushByte = 248;
            public const Byte SAMPLE_DUMMY = 249;
        }

        #endregion
    }
}
