/*
 * Reads calibration from the device. The sent report holds only the opcode. A reply with the
 * matching opcode is parsed by the base class's PopulateGainOffset, which reads through the Aux
 * hooks below: an unsigned gain and a signed offset, each two big-endian bytes. The float gain
 * form throws NotSupportedException.
 */
using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
  // TEMP CALIBRATION 3.06: Gain and offset
  [Serializable]
  public class GetCalibration : Calibration
  {
    public GetCalibration(MicroXDevice deviceInfo)
      : base(
      deviceInfo)
    {
    }

    #region Initialize OpCodes

    protected override void InitializeOpCodeSend()
    {
      this.OpCodeSend = OpCodes.Send.GetCalibration;
    }

    protected override void InitializeOpCodeAck()
    {
      this.OpCodeAck = OpCodes.Ack.Calibration;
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
        // PopulateGainOffset comes from the base class and reads its values through the Aux
        // overrides in this class.
        PopulateGainOffset(ref Index);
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
    }

    #endregion Populate Reports

    #region Auxiliary Methods

    protected override void PopulateGainAux(ref int Index, ref UInt16 Gain)
    {
      // The high byte comes first: 0x12 and 0x34 give 0x1234, which is 4660.
      Gain = Convert.ToUInt16(InReport[Index++] << 8);
      Gain += InReport[Index++];
    }

    protected override void PopulateOffsetAux(ref int Index, ref Int16 Offset)
    {
      // The high byte is cast to Int16 before the low byte is added, so the sign carries: 0xFF and
      // 0xFE give -256 + 254 = -2.
      Offset = (Int16)(InReport[Index++] << 8);
      Offset += InReport[Index++];
    }

    protected override void PopulateGainOffsetAux(ref int Index, ref float Gain)
    {
      throw new NotSupportedException();
    }

    #endregion Auxiliary Methods
  }
}
