/*
 * Builds the setup report that configures the device. After the opcode, PopulateReport writes in a
 * fixed order: two flag bytes, the current time, the external sensor byte, the display and LED
 * byte, the interval, four alarms, UTC, the alarm delay, another flag byte, nine skipped bytes,
 * and the comment. Every Populate method advances the shared Index, so the call order fixes the
 * byte layout. Alarm limits for a user-defined external sensor are converted to raw units before
 * they are packed. Reply checking is left to the base class.
 */
using System;
using AuxiliaryLibrary;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.EC8xx
{
  [Serializable]
  public class Setup : Generic.Setup, ICloneableEx
  {
    public Setup(MicroXDevice deviceInfo)
      : base(
      deviceInfo, deviceInfo.Protocol)
    {
      // PopulateTime replaces this with the current time each time a report is built.
      CurrentTime = new Time();
    }

    #region Initialize OpCodes

    protected override void InitializeOpCodeSend()
    {
      this.OpCodeSend = OpCodes.Send.Setup;
    }

    protected override void InitializeOpCodeAck()
    {
    }

    #endregion

    #region Parse Reports

    public override bool ParseAck(ref byte[] data)
    {
      // check for error and fully parse OpCode info if no error 
      return base.ParseAck(ref data);
    }

    protected override bool VerifyAck(ref int Index)
    {
      return base.VerifyAck(ref Index);
    }
    #endregion Parse Reports

    #region Populate Reports

    protected override void PopulateReport()
    {
      base.PopulateReport();

      int Index = OpCodes.StartByte;
      PopulateOpCodeSend(ref Index);
      PopulateSetup(ref Index);
      PopulateTime(ref Index);
      PopulateExternalSensorStatus(ref Index);
      PopulateLCDnLEDConfiguration(ref Index);
      PopulateInterval(ref Index);
      PopulateAlarms(ref Index);
      OutReport[Index++] = UTC;

      PopulateAlarmInfo(ref Index);
      PopulateSetup2(ref Index);

      // The nine skipped bytes keep whatever value the base PopulateReport gave them.
      Index += 9; // consume reserved bytes
      // The comment comes last in the report, and its length is set by CommentLength.
      PopulateStringOut(ref Index, Comment, MicroLogDevice.CommentLength);
    }

    protected override void PopulateExternalSensorStatus(ref int Index)
    {
      if (ExternalSensorActive)
      {
        this.deviceInfo.Log("Setting up ExternalSensorType: " + this.ExternalSensorType);
        // The sensor type is ORed into the low bits, the unit code starts at bit 4, and
        // UserDefined is bit 7. For example, type 2, unit 3 and user defined give 0x02 | 0x30 |
        // 0x80 = 0xB2. A unit code above 15 pushes the value past 255, and Convert.ToByte throws.
        OutReport[Index++] = Convert.ToByte(
          (Byte) ExternalSensorType |
            (Byte) ExternalSensorUnitCode << 4 |
              Convert.ToByte(UserDefined) << 7);
      }
      else
      {
        // An inactive external sensor is sent as a zero byte.
        OutReport[Index++] = 0x00;
      }
    }

    protected override void PopulateStatus(ref int Index)
    {
      throw new NotSupportedException();
    }

    protected override void PopulateSetup(ref int Index)
    {
      // Bit 7 of the first byte comes from one of two places. For firmware 0.53 or lower it comes
      // from the SetMemorySize opcode; for later firmware it comes from BoomerangActive.
      bool MemorySize;

      // HISTORIC CODE FOR WHILE BOOMERANG IS NOT IN THE MAIN BRANCH
      if (this.deviceInfo.FirmwareVersion <= 0.53)
        MemorySize = (deviceInfo.OpCodes.SetMemorySize as SetMemorySize).MemorySizeBit;
      else
        MemorySize = deviceInfo.OpCodes.Setup.BoomerangActive;

      var i = 0;
      // Each bool takes one bit, from RunMode at bit 0 to MemorySize at bit 7.
      OutReport[Index++] = Convert.ToByte(
        Convert.ToByte(RunMode) << i |
          Convert.ToByte(CyclicMode) << i + 1 |
            Convert.ToByte(PushRun) << i + 2 |
              Convert.ToByte(Fahrenheit) << i + 3 |
                Convert.ToByte(StopOnKeyPress) << i + 4 |
                  Convert.ToByte(TestMode) << i + 5 |
                    Convert.ToByte(StopOnDisconnect) << i + 6 |
                      Convert.ToByte(MemorySize) << i + 7);

      i = 0;
      // Bits 0-2 are the internal sensor and dew point flags, and the averaging value starts at
      // bit 3. AveragePoints 2 with an offset of 1 gives 3 << 3 = 0x18. The (Byte) cast drops any
      // bits shifted past bit 7.
      OutReport[Index++] = (Byte)(
        Convert.ToByte(InternalTemperatureSensorActive) << i |
          Convert.ToByte(InternalHumiditySensorActive) << i + 1 |
            Convert.ToByte(DisplayDewPoint) << i + 2 |
              Convert.ToByte(AveragePoints + getAverageOffset()) << i + 3);
    }

    /// <summary>
    /// The averaging value is raised by one only for an identified device that does not support
    /// MivaraV2.
    /// </summary>
    protected int getAverageOffset()
    {
      if (
        deviceInfo.IdentificationStage == IdentificationStages.Identified && !deviceInfo.SupportsMivaraV2)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    protected override void PopulateTime(ref int Index)
    {
      // The time is taken from the local clock at the moment the report is built.
      CurrentTime = new Time(DateTime.Now);
      CurrentTime.Populate(ref OutReport, ref Index);
      MicroXDevice.WriteToLogFile("Setup start time: " + this.CurrentTime.ToString());
    }

    protected override void PopulateLCDnLEDConfiguration(ref int Index)
    {
      const int i = 4;
      OutReport[Index++] = Convert.ToByte(
        (Byte) LCDConfiguration |
          Convert.ToByte(LEDBlinkOnInternalTemperatureAlarm) << i |
            Convert.ToByte(LEDBlinkOnInternalHumidityAlarm) << i + 1 |
              Convert.ToByte(LEDBlinkOnExternalSensorAlarm) << i + 2 |
                Convert.ToByte(RedLEDBlinkOnNormalized) << i + 3);
    }

    protected override void PopulateInterval(ref int Index)
    {
      // The interval is written low byte first: 600 (0x0258) becomes 0x58 then 0x02.
      OutReport[Index++] = Convert.ToByte(Interval & 0x00FF);
      OutReport[Index++] = Convert.ToByte((Interval & 0xFF00) >> 8);
    }

    protected override void PopulateAlarms(ref int Index)
    {
      PopulateAlarmsAux(ref Index, ref InternalTemperatureAlarm, MicroLogDevice.IndexInternalTemperature);
      PopulateAlarmsAux(ref Index, ref InternalHumidityAlarm, MicroLogDevice.IndexInternalHumidity);
      // The dew point alarm uses the internal temperature index, so it never goes through the
      // user-defined conversion.
      PopulateAlarmsAux(ref Index, ref DewPointAlarm, MicroLogDevice.IndexInternalTemperature);
      PopulateAlarmsAux(ref Index, ref ExternalSensorAlarm, MicroLogDevice.IndexExternal);
    }

    protected override void PopulateAlarmInfo(ref int Index)
    {
      // The alarm delay is written high byte first, the opposite order from Interval.
      OutReport[Index++] = Convert.ToByte((AlarmDelay & 0xFF00) >> 8);
      OutReport[Index++] = Convert.ToByte(AlarmDelay & 0x00FF);
    }

    protected override void PopulateAlarmsAux(
      ref int Index,
      ref Alarm AlarmValue,
      int SensorIndex)
    {

      MicroXDevice.WriteToLogFile("Setup PopulateAlarm");

      // For a user defined external sensor, alarm limits are changed from user units to raw units
      // before they are packed. The caller's alarm keeps its user unit values.
      AuxiliaryLibrary.MathLib.IntegerFraction high = AlarmValue.High;
      AuxiliaryLibrary.MathLib.IntegerFraction low = AlarmValue.Low;
      // Only the external sensor in user-defined mode is converted. Local copies hold the
      // converted values, so the caller's alarm keeps its user-unit values.
      if (SensorIndex == MicroLogDevice.IndexExternal && this.UserDefined)
      {
        float temp = this.deviceInfo.OpCodes.SetDefinedSensor.ExternalSensorInfo.FromUserDefinedValue(AlarmValue.High.ToFloat(), this.deviceInfo.SupportsMivaraV1);
        high = new AuxiliaryLibrary.MathLib.IntegerFraction(temp);

        float temp1 = this.deviceInfo.OpCodes.SetDefinedSensor.ExternalSensorInfo.FromUserDefinedValue(AlarmValue.Low.ToFloat(), this.deviceInfo.SupportsMivaraV1);
        low = new AuxiliaryLibrary.MathLib.IntegerFraction(temp1);
      }

      // The fractional part must fit in one byte. Otherwise this throws before any byte of the
      // limit is written.
      if (high.FractionalPartBaseMinus2 > 255)
      {
        throw new Exception("Fractional part of AlarmValue exceeds expected value");
      }
      // Only the first two bytes of BitConverter's output are kept; on a little-endian host the
      // low byte comes first. Each limit takes three bytes, high limit then low limit, so each
      // alarm takes six.
      Byte[] AlarmBytes = BitConverter.GetBytes(high.IntegerPart);
      OutReport[Index++] = AlarmBytes[0];
      OutReport[Index++] = AlarmBytes[1];
      OutReport[Index++] = Convert.ToByte(high.FractionalPartBaseMinus2);

      if (low.FractionalPartBaseMinus2 > 255)
      {
        throw new Exception("Fractional part of AlarmValue exceeds expected value");
      }
      AlarmBytes = BitConverter.GetBytes(low.IntegerPart);
      OutReport[Index++] = AlarmBytes[0];
      OutReport[Index++] = AlarmBytes[1];
      OutReport[Index++] = Convert.ToByte(low.FractionalPartBaseMinus2);
    }

    protected virtual void PopulateSetup2(ref int Index)
    {
      int i = 0;
      // The display flags take bits 0-2, the four alarm Active flags bits 3-6, and
      // EnableLEDOnAlarm bit 7.
      OutReport[Index++] = Convert.ToByte(
        Convert.ToByte(ShowMinMax) << i |
          Convert.ToByte(ShowPast24HMinMax) << i + 1 | // for 24Hr Min/Max
            Convert.ToByte(DeepSleepMode) << i + 2 |
              Convert.ToByte(InternalTemperatureAlarm.Active) << i + 3 |
                Convert.ToByte(InternalHumidityAlarm.Active) << i + 4 |
                  Convert.ToByte(ExternalSensorAlarm.Active) << i + 5 |
                    Convert.ToByte(DewPointAlarm.Active) << i + 6 |
                      Convert.ToByte(EnableLEDOnAlarm) << i + 7);
    }
    #endregion Populate Reports

    #region Cloning

    public bool Cloning { get; set; }
    #endregion Cloning
  }
}
