/*
 * Writes calibration gain and offset into the outgoing report through the Aux hooks that the base
 * Calibration class calls. Each value takes two big-endian bytes, the reverse of GetCalibration's
 * reading. This class sets only the opcode and these writers. Replies are not parsed, and the
 * float gain form is not supported.
 */
using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.EC8xx
{
  [Serializable]
  public class SetCalibration : Calibration
  {
    public SetCalibration(MicroXDevice deviceInfo)
      : base(
      deviceInfo)
    {
    }

    #region Initialize OpCodes

    protected override void InitializeOpCodeSend()
    {
      this.OpCodeSend = OpCodes.Send.SetCalibration;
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

    #region Auxiliary Methods

    protected override void PopulateGainAux(ref int Index, ref UInt16 Gain)
    {
      // The high byte is written first: 4660 (0x1234) becomes 0x12 then 0x34.
      OutReport[Index++] = Convert.ToByte((Gain & 0xFF00) >> 8);
      OutReport[Index++] = Convert.ToByte(Gain & 0x00FF);
    }

    protected override void PopulateOffsetAux(ref int Index, ref Int16 Offset)
    {
      // The offset is masked as an int: -2 gives 0xFF then 0xFE, which GetCalibration reads back
      // as -2.
      OutReport[Index++] = Convert.ToByte((Offset & 0xFF00) >> 8);
      OutReport[Index++] = Convert.ToByte(Offset & 0x00FF);
    }

    protected override void PopulateGainOffsetAux(ref int Index, ref float Gain)
    {
      throw new NotSupportedException();
    }

    #endregion Auxiliary Methods
  }
}
