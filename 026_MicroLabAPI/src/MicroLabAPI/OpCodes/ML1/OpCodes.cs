using System;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Serial (ML1) protocol tables. Every packet starts at byte 0 with its opcode and ends with
    /// a checksum byte, the sum of all bytes before it modulo 256. Replies start with 0xE5 and
    /// the two bytes that tell status from download packets (MicroLiteIDevice reads them).
    /// </summary>
    public struct OpCodes
    {
        public static readonly int ReportSize = PacketSizeAck.Status;
        public static readonly int StartByte = 0;

        public struct Send
        {
            public static readonly byte[] Setup = { 0xE5, 0x11 };
            public static readonly byte[] Status = { 0xE5, 0x12 };
            public static readonly byte[] Run = { 0xE5, 0x13 };
            public static readonly byte[] Stop = { 0xE5, 0x14 };
            public static readonly byte[] Download = { 0xE5, 0x15 };
            public static readonly byte[] SetSN = { 0xE5, 0x16 };
            public static readonly byte[] SetNTCParameters = { 0xE5, 0x17 };
            public static readonly byte[] SetCelsius = { 0xE5, 0x18 };
            public static readonly byte[] SetFahrenheit = { 0xE5, 0x19 };
            public static readonly byte[] SwitchToTestMode = { 0xE5, 0x41 };
        }

        public struct Ack
        {
            public static readonly byte[] Status = { 0xE5, 0xA5, 0x5A };
            public static readonly byte[] DataPacket = { 0xE5, 0x04, 0x6B };
            public static readonly byte[] ErrorWrongData = { 0xE5, 0xEE, 0x01 };
            public static readonly byte[] ErrorWrongCheckSum = { 0xE5, 0xEE, 0x02 };

            public static byte[] GetOpCodeByteArray(OpCodeAckEnum OpCodeAck)
            {
                switch (OpCodeAck)
                {
                    case OpCodeAckEnum.Status: return Status;
                    case OpCodeAckEnum.DataPacket: return DataPacket;
                    case OpCodeAckEnum.ErrorWrongData: return ErrorWrongData;
                    case OpCodeAckEnum.ErrorWrongCheckSum: return ErrorWrongCheckSum;
                    default: return new byte[0];
                }
            }
        }

        /// <summary>
        /// Whole packet sizes (opcode, payload, checksum) of the commands.
        /// </summary>
        public struct PacketSizeSend
        {
            public const int Setup = 53;
            public const int Status = 3;
            public const int Run = 3;
            public const int Stop = 3;
            public const int Download = 5;
            public const int SetSN = 7;
            public const int NTCOffset = 5;
            public const int SetCelsius = 3;
            public const int SetFahrenheit = 3;
            public const int TestMode = 3;
        }

        /// <summary>
        /// Whole packet sizes of the replies.
        /// </summary>
        public struct PacketSizeAck
        {
            public const int Status = 67;
            public const int DataPacket = 245;
            public const int ErrorWrongData = 4;
            public const int ErrorWrongCheckSum = 4;
        }

        public struct OpCodeRequestRetries
        {
            public const int Default = 3;
            public const int WakeUp = 5;
        }
    }

    /// <summary>
    /// Replies of the serial protocol. Bytes that hold no known reply are OpCodeNotFound, the
    /// same as None: the stream parser adds them to a reply still being received.
    /// </summary>
    public enum OpCodeAckEnum
    {
        None,
        OpCodeNotFound = None,
        Status,
        DataPacket,
        ErrorWrongCheckSum,
        ErrorWrongData,
    }

    public delegate void ErrorOpCodeDelegate();

    /// <summary>
    /// Temperatures travel as signed 16-bit tenths of a degree, low byte first.
    /// </summary>
    public static class ConvertTools
    {
        public static void TemperatureToBytes(int Temperature, ref int Index, ref byte[] Report)
        {
            short value = (short)Temperature;
            Report[Index++] = (byte)(value & 0xFF);
            Report[Index++] = (byte)((value >> 8) & 0xFF);
        }

        public static float BytesToTemperature(byte[] Report, ref int Index)
        {
            short value = BitConverter.ToInt16(Report, Index);
            Index += 2;
            return value / 10f;
        }
    }
}
