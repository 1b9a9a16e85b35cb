/*
 * Sends the run command. The report holds only the opcode at StartByte. No reply is parsed:
 * ParseAck runs the base check and then throws, and VerifyAck throws NotSupportedException.
 */
using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
  [Serializable]
  public class Run : Generic.Run
  {
    public Run(MicroXDevice deviceInfo)
      : base(
      deviceInfo, deviceInfo.Protocol)
    {
    }

    #region Initialize OpCodes

    protected override void InitializeOpCodeSend()
    {
      this.OpCodeSend = OpCodes.Send.Run;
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

      // Every call that gets past the base check ends here with an exception.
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
      // The base PopulateReport runs first, and then the opcode is written at StartByte.
      PopulateOpCodeSend(ref Index);
    }
    #endregion Populate Reports
  }
}
