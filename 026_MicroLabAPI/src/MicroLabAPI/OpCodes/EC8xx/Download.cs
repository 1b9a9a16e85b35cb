/*
 * Builds the download command report and parses the download-info reply. Anew, Next and Cancel
 * each set Command and then call deviceInfo.Download. PopulateReport writes the opcode followed by
 * that command byte. ParseAck reads a message type, turning unknown values into EndOfPackets. Only
 * for EndOfCycleReached or MemoryFull does it read a 16-bit packet count, which DataPacket uses
 * for progress.
 */
using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
  [Serializable]
  public class Download : Generic.Download
  {
    public Download(MicroXDevice deviceInfo)
      : base(
      deviceInfo, deviceInfo.Protocol)
    {
      // Anew is the default, so a report built before any command method is called asks for a
      // fresh download.
      this.Command = DownloadCommandEnum.Anew;
    }

    #region Initialize OpCodes

    protected override void InitializeOpCodeSend()
    {
      this.OpCodeSend = OpCodes.Send.Download;
    }

    protected override void InitializeOpCodeAck()
    {
      this.OpCodeAck = OpCodes.Ack.DownloadInfo;
    }

    #endregion

    #region Parse Reports

    public override bool ParseAck(ref byte[] data)
    {
      // check for error and fully parse OpCode info if no error 
      bool ReturnValue = base.ParseAck(ref data);

      int Index = OpCodes.StartByte;
      if (VerifyAck(ref Index))
      {
        PopulateMessageType(ref Index);
        // Only these two message types are followed by a packet count in the reply.
        if (MessageType == MessageTypeEnum.EndOfCycleReached ||
          MessageType == MessageTypeEnum.MemoryFull)
        {
          PopulateDownloadInfo(ref Index);
        }
      }

      return ReturnValue;
    }
    #endregion Parse Reports

    #region Populate Reports

    protected override void PopulateReport()
    {
      base.PopulateReport();

      int Index = OpCodes.StartByte;
      PopulateOpCodeSend(ref Index);

      // The command is written as one byte after the opcode. Convert.ToByte throws if its value is
      // above 255.
      OutReport[Index++] = Convert.ToByte(this.Command);
    }
    #endregion Populate Reports

    #region Auxiliary Methods

    protected override void PopulateMessageType(ref int Index)
    {
      // Any byte outside the four accepted types becomes EndOfPackets, so an unknown reply ends
      // the download.
      MessageType = (MessageTypeEnum) InReport[Index++];
      switch (MessageType)
      {
        case MessageTypeEnum.EndOfCycleReached:
        case MessageTypeEnum.MemoryFull:
        case MessageTypeEnum.EndOfPackets:
        case MessageTypeEnum.EndOfPacketsExtended:
          break;
        default:
          this.MessageType = MessageTypeEnum.EndOfPackets;
          break;
      }
    }

    protected override void PopulateDownloadInfo(ref int Index)
    {
      // The count is big-endian: the bytes 0x01 and 0x2C give 256 + 44 = 300.
      NumberOfPackets = Convert.ToUInt16(InReport[Index++] << 8);
      NumberOfPackets += InReport[Index++];

      MicroXDevice.WriteToLog("DownloadInfo #packets:" + NumberOfPackets);
      MicroXDevice.WriteToLogFile("DownloadInfo #packets:" + NumberOfPackets);

      // Downloading is set only when the device is a MicroAir.
      if (deviceInfo is MicroAir)
        deviceInfo.Downloading = true;
    }
    #endregion Auxiliary Methods

    #region Available Commands

    public override void Anew()
    {
      this.Command = DownloadCommandEnum.Anew;
      // Each command method stores its command before calling Download, so the report built during
      // that call carries the command.
      deviceInfo.Download();
    }

    public override void Next()
    {
      this.Command = DownloadCommandEnum.Next;
      deviceInfo.Download();
    }

    public override void Cancel()
    {
      this.Command = DownloadCommandEnum.Cancel;
      deviceInfo.Download();
    }

    #endregion Available Commands
  }
}
