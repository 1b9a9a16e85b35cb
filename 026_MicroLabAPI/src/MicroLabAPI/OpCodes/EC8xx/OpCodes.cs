/*
 * Holds the protocol constants: the report size, the index where report content begins, and
 * one-byte opcodes for outgoing commands (Send) and device replies (Ack). The opcode classes write
 * a Send value at StartByte in their reports. VerifyAck compares the byte at StartByte with Ack
 * values. Some byte values appear in both groups, so a value alone does not show which direction
 * it belongs to.
 */
using System;

namespace MicroLabAPI.OpCodes.EC8xx
{
  public struct OpCodes
  {
    public const int OpCodeAcknowledgedIndex = 2;

    /// <summary>
    /// Parsing loops such as DataPacket's stop at this size, so it bounds the InReport indexes read
    /// there.
    /// </summary>
    public static readonly int ReportSize = 65;
    /// <summary>
    /// Each report's opcode sits at this index, and the fields follow it.
    /// </summary>
    public static readonly int StartByte = 1;

    public struct Send
    {
      /// <summary>
      /// Each opcode is a one-byte array. static readonly fixes the array reference, but its
      /// element can still be changed in place.
      /// </summary>
      public static readonly Byte[] Setup = { 0x11 };
      public static readonly Byte[] Status = { 0x12 };
      public static readonly Byte[] Run = { 0x13 };
      public static readonly Byte[] Stop = { 0x14 };
      public static readonly Byte[] Download = { 0x15 };
      public static readonly Byte[] SetSN = { 0x16 };
      public static readonly Byte[] TimerRun = { 0x19 };
      public static readonly Byte[] TimeStamp = { 0x1A };
      public static readonly Byte[] SetCalibration = { 0x17 };  // TEMP CALIBRATION 3.06: Gain and offset
      public static readonly Byte[] GetCalibration = { 0x18 };  // TEMP CALIBRATION 3.06: Gain and offset
      public static readonly Byte[] SetDefinedSensor = { 0x1B };  // SET DEFINED SENSOR
      public static readonly Byte[] SetMemorySize = { 0x42 };  // SET MEMORY SIZE
      public static readonly Byte[] GetBoomerang = { 0x43 };  // GET BOOMERANG SETTINGS
      public static readonly Byte[] SetBoomerang = { 0x44 };  // SET BOOMERANG SETTINGS
      public static readonly Byte[] FirmwareUpload = { 0x31 };
      public static readonly Byte[] FirmwareUploadDone = { 0x33 };
      public static readonly Byte[] SetDFU = { 0x34 };  // SET DFU
      public static readonly Byte[] SwitchToTestMode = { 0x41 };  // SET TEST MODE
      public static readonly Byte[] DefaultCalibration = { 0x1C };  // DEFAULT CALIBRATION
      public static readonly Byte[] EraseEprom = { 238 };
      public static readonly Byte[] MicroAirOpcode = { 0x45 };  // MicroAir OpCode
    }

    public struct Ack
    {
      public static readonly Byte[] Status = { 0x21 };
      public static readonly Byte[] Calibration = { 0x22 };   // TEMP CALIBRATION 3.06: Gain and offset
      public static readonly Byte[] DownloadInfo = { 0x23 };
      public static readonly Byte[] DataPacket = { 0x24 };
      /// <summary>
      /// DataPacket compares only element 0 of this array.
      /// </summary>
      public static readonly Byte[] TimeStamp = { 0x25 };
      public static readonly Byte[] OnlineDataPacket = { 0x26 };
      public static readonly Byte[] Status2 = { 0x27 };
      public static readonly Byte[] OpCodeAck = { 0x28 };
      public static readonly Byte[] OnlineTimeStamp = { 0x29 };
      public static readonly Byte[] DefaultCalibration = { 0x2A };  // DEFAULT CALIBRATION
      public static readonly Byte[] FirmwareSegmentUploaded = { 0x32 };
      public static readonly Byte[] GetBoomerang = { 0x43 };  // GET BOOMERANG SETTINGS
      public static readonly Byte[] SetDFU = { 0x34 };  // SET DFU
      public static readonly Byte[] EraseEprom = { 238 };
      public static readonly Byte[] MicroAirCommandsOpcode = { 0x45 };  // MicroAir Commands Opcode
      public static readonly Byte[] MicroAirSnapshotOpcode = { 0x46 };  // MicroAir Snapshot Opcode
    }
  }
}
