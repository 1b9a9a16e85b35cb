/*
 * Sends a serial number to the device. The report holds the opcode and then SerialNumber, written
 * by PopulateStringOut over SNLength bytes. Reply parsing and building the report from a received
 * Setup are not supported.
 */
using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
  [Serializable]
  public class SetSN : Generic.SetSN
  {
    public SetSN(MicroXDevice deviceInfo)
      : base(
      deviceInfo, deviceInfo.Protocol)
    {
    }

    #region Initialize OpCodes

    protected override void InitializeOpCodeSend()
    {
      this.OpCodeSend = OpCodes.Send.SetSN;
    }

    protected override void InitializeOpCodeAck()
    {
    }

    #endregion

    #region Parse Reports

    public override bool ParseAck(ref byte[] data)
    {
      // check for error and fully parse OpCode info if no error 
      base.ParseAck(ref data);

      throw new Exception("Cannot parse acknowledgment packet.");
    }

    protected override bool VerifyAck(ref int Index)
    {
      throw new NotSupportedException();
    }
    #endregion Parse Reports

    #region Populate Reports

    protected override void PopulateReport()
    {
      base.PopulateReport();

      int Index = OpCodes.StartByte;
      PopulateOpCodeSend(ref Index);
      // The serial number field starts right after the opcode, and its length comes from SNLength.
      PopulateStringOut(ref Index, SerialNumber, MicroLogDevice.SNLength);
    }

    protected override void PopulateReport(Generic.Setup ReceivedStatus)
    {
      throw new NotSupportedException();
    }
    #endregion Populate Reports
  }
}
