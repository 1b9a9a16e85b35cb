/*
 * Parses the device's replies to a data download. ParseAck checks the reply opcode, then calls
 * ParseData again and again to read blocks from InReport until it reaches the report size or the
 * rest of the report is 0xFF bytes. Each block is either a time-stamp item or a count followed by
 * that many sample entries. Samples get their times from a running Time that starts at the block's
 * stamp and moves forward by TimeBetweenSamples for each entry. ExpectedPacketTime carries the
 * time after the last sample from one packet to the next, so the next stamp can be checked against
 * it; any parse error clears it. Building a report to send is not supported.
 */
using System;
using System.Linq;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.EC8xx
{
  [Serializable]
  public class DataPacket : Generic.DataPacket
  {
    public DataPacket(MicroXDevice deviceInfo)
      : base(
      deviceInfo, deviceInfo.Protocol)
    {
      // A null ExpectedPacketTime means no block has been parsed yet, so the first stamp is taken
      // as it is and is not compared with anything.
      this.ExpectedPacketTime = null;
    }

    #region Initialize OpCodes

    protected override void InitializeOpCodeSend()
    {
    }

    protected override void InitializeOpCodeAck()
    {
      this.OpCodeAck = OpCodes.Ack.DataPacket;
      // VerifyAck accepts either the data-packet opcode or element 0 of the time-stamp opcode.
      this.OpCodeAckTimeStamp = OpCodes.Ack.TimeStamp[0];
    }

    #endregion

    #region Parse Reports

    public override bool ParseAck(ref byte[] data)
    {
      throw new NotSupportedException("Not Implemented. Use ParseAck(data, Status) instead.");
    }

    protected sealed override bool VerifyAck(ref int Index)
    {
      // Index is advanced past the opcode byte whether or not it matches.
      Byte b = this.InReport[Index++];
      return b == this.OpCodeAck[0] || b == this.OpCodeAckTimeStamp;
    }

    public override Result ParseAck(
      byte[] data, ref DateTime FirstPacketDateTime)
    {
      // check for error and fully parse OpCode info if no error 
      base.ParseAck(ref data);

      int Index = OpCodes.StartByte;
      if (VerifyAck(ref Index))
      {
        // The loop stops at ReportSize, or when every byte from Index to the end is 0xFF, which
        // ends the data in this report.
        while (Index < OpCodes.ReportSize && !IsReportFilledWith0xFFs(Index))
        {
          // If ParseData returns EndOfPackets, the rest of the report is not read.
          if (ParseData(ref Index, ref FirstPacketDateTime) == Result.EndOfPackets)
          {
            return Result.EndOfPackets;
          }
        }
        return Result.NextPacketAvailable;
      }

      return Result.NextPacketAvailable;
    }

    /// <summary>
    /// Returns true when the range is empty, for example Index equal to ReportSize.
    /// </summary>
    private bool IsReportFilledWith0xFFs(int Index)
    {
      for (int i = Index; i < OpCodes.ReportSize; i++)
      {
        if (InReport[i] != 0xFF) return false;
      }
      return true;
    }

    protected override Result ParseData(ref int Index, ref DateTime FirstPacketDateTime)
    {
      // A time-stamp item reads no count byte, so it keeps this default of one entry.
      int EntriesThisPacket = 1;
      Time PacketStampTime = null;

      try
      {
        bool TimeStampItem = false;
        // The running time starts from the time expected after the previous block. If the stamp
        // below is absent (MSB set), this starting value is used unchanged.
        if (ExpectedPacketTime != null) { PacketStampTime = new EC8xx.Time(ExpectedPacketTime); }
        else { PacketStampTime = new EC8xx.Time(); }
        // if MSB is off then there is a stamp for the main sensors only
        if ((InReport[Index] & 0x80) == 0)
        {
          try
          {
            /***** TEMP DEBUGGING *****/
            byte[] w = new byte[4];
            Array.Copy(InReport, Index, w, 0, 4);
            string x = BitConverter.ToString(w);
            deviceInfo.Log("ParseData TIME DATE: @index " + Index + "   " + x);
            /**************************/
            TimeStampItem = PacketStampTime.ParseDataPacketTime(
              InReport, ref Index, deviceInfo.OpCodes.Download.StartTimeDate);
          }
          catch (Exception ex)
          {
            // The failure is wrapped with the current index. The outer catch then clears
            // ExpectedPacketTime and rethrows.
            throw new Exception("** ERROR with datetime format: @index " + Index + " " + ex.Message);
          }

          deviceInfo.Log("DataPacket Time Date: " + PacketStampTime.ToString());
          if (ExpectedPacketTime == null)
          {
            deviceInfo.Log("Start time: " + PacketStampTime.ToString());
          }
        }

        if (!TimeStampItem)
        {
          // The count is the low 7 bits of the next byte. For example, 0x83 has its MSB set, so no
          // stamp is parsed, and it gives 3 entries.
          EntriesThisPacket = InReport[Index++] & 0x7F;
          deviceInfo.Log("Number of entries in this packet: " + EntriesThisPacket + " @index:" + (Index - 1) + " " + InReport[Index - 1]);
          // A zero count ends this block without counting it as a packet. ParseAck's loop then
          // continues at the next byte.
          if (EntriesThisPacket == 0) { return Result.NextPacketAvailable; }
          // The remaining-packets count drops once per counted block and never goes below zero.
          if (ExpectedNumberOfPackets > 0) { ExpectedNumberOfPackets--; }
        }
        else
        {
          deviceInfo.Log("** TIME STAMP ENTRY **");
        }

        // The stamp is compared only for sample blocks that follow an earlier block. If the
        // download reported MemoryFull, a mismatch changes the message type to EndOfCycleReached.
        // Otherwise the mismatch is logged, and the stamp may be replaced by the expected time.
        if (!TimeStampItem && ExpectedPacketTime != null && PacketStampTime.ToDateTime() != ExpectedPacketTime.ToDateTime())
        {
          if (deviceInfo.OpCodes.Download.MessageType == Download.MessageTypeEnum.MemoryFull)
          {
            deviceInfo.OpCodes.Download.MessageType = Download.MessageTypeEnum.EndOfCycleReached;
          }
          else
          {
            deviceInfo.Log(
              ErrorCodeEnum.WrongTimeDate + ": Expected packet time differs from actual stamp time" +
              Environment.NewLine +
              "Expected: " +
              ExpectedPacketTime +
              Environment.NewLine +
              "Received: " +
              PacketStampTime);

            // If we have configured MicroLab_XT to always auto correct time stamp errors, that is what will happen
            if (SettingsFile.MicroLabAPISettings.AutocorrectSampleTime)
            {
              PacketStampTime = new Time(ExpectedPacketTime);
            }
          }
        }

        // get the initial data point and take 1 second off it
        if (FirstPacketDateTime == DateTime.MinValue)
        {
          // This is set only while the caller's value is still DateTime.MinValue, so only the
          // first block counts. A stamp of 10:00:00 gives 09:59:59.
          FirstPacketDateTime = PacketStampTime.ToDateTime().AddSeconds(-1);
        }

        deviceInfo.Log("Packet left: " + ExpectedNumberOfPackets);

        for (
          int i = 0;
          i < EntriesThisPacket;
          i++)
        {
          if (Index + 2 * (deviceInfo.ActiveSensorCount) >= OpCodes.ReportSize)
          {
            deviceInfo.Log("Number of entries reported by device exceeds maximum allowed: " +
              "index" + Index +
              " Sensors:" + deviceInfo.ActiveSensorCount +
              " ReportSize:" + OpCodes.ReportSize +
              "NumberOfEntries:" + EntriesThisPacket);
          }

          // The result is a percentage computed with integer division. With NumberOfPackets 10,
          // ExpectedNumberOfPackets 4 after the decrement, 5 entries and i 0: 100 - 100*(20+5)/50
          // = 50. At i 4 it is 100 - 42 = 58. Convert.ToByte throws if the result falls outside
          // 0..255.
          deviceInfo.QueueProgress = Convert.ToByte(
            100 -
              (100 * (ExpectedNumberOfPackets * EntriesThisPacket + EntriesThisPacket - i)) /
                (deviceInfo.OpCodes.Download.NumberOfPackets * EntriesThisPacket));

          // ParseDataAux reads one entry and moves Index past it. Time-stamp items are tagged
          // TimeInTime so the base parser can tell them apart.
          ParseDataAux(
            ref Index,
            PacketStampTime,
            TimeStampItem ? TimeStampStateEnum.TimeInTime : TimeStampStateEnum.None);

          if (!TimeStampItem)
          {
            // Only sample entries move the clock forward, one interval per entry, so each sample
            // gets its own time.
            PacketStampTime.Increase(deviceInfo.TimeBetweenSamples);
          }
        }

        // A time-stamp item leaves ExpectedPacketTime as it was.
        if (TimeStampItem) return Result.NextPacketAvailable;

        // The time after the last sample becomes the stamp the next block is expected to carry.
        ExpectedPacketTime = new EC8xx.Time(PacketStampTime);
        return Result.NextPacketAvailable;
      }
      catch (Exception ex)
      {
        // Clearing the expected time means the next block is not compared against a time from a
        // failed parse.
        ExpectedPacketTime = null;
        deviceInfo.Log(ex.Message);
        throw;
      }
    }

    protected override void PopulateReport()
    {
      throw new Exception("Illegal function call PopulateReport");
    }

    protected virtual void ParseDataAux(
      ref int Index,
      Time StampTime,
      TimeStampStateEnum TimeStampState)
    {
      // IgnoreMode is decided from the external sensor's information.
      var sensorInformation = deviceInfo.SensorInfoList[MicroLogDevice.IndexExternal];
      bool PrevIgnoreMode = IgnoreMode;
      // This check applies only to a sensor that is not USB-runnable. Two 0xFF bytes at the start
      // of an entry turn IgnoreMode on, and any other pair turns it off. The bound check keeps
      // Index + 1 inside InReport.
      if (!sensorInformation.USBRunnable &&
        Index < InReport.Count() - 1)
      {
        //it is running from a probe model and it is not the last item in the list
        IgnoreMode = InReport[Index] == 255 && InReport[Index + 1] == 255;
      }

      base.ParseDataAux(ref Index, StampTime, TimeStampState);

      // The XOR is true only when IgnoreMode changed during this entry. CupConnected receives true
      // when ignore mode ends and false when it starts.
      if (PrevIgnoreMode ^ IgnoreMode)
      {
        // There was a change
        deviceInfo.CupConnected(!IgnoreMode);
      }
    }

    #endregion Parse Reports
    #region Populate Reports

    public override Result ParseAck(Byte[] InReport)
    {
      throw new NotSupportedException();
    }

    #endregion Populate Reports
  }
}
