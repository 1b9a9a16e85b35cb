/*
 * Turns a physical sensor reading into the 16-bit code the hardware works with, choosing the
 * method by sensor type: clamping to limits, then a gain-and-offset linear scale, a fixed formula,
 * a firmware-dependent formula, or piecewise interpolation in lookup tables whose slots step by
 * ten degrees or by one degree. Per-type limits, gains and offsets come from the shared
 * SystemSensorInfoList keyed by SensorTypeEnum. User-defined sensors and PicoLiteTemperature
 * instead read the instance's own SensorMinimum and SensorMaximum, which SetSensorTypeInfo can
 * refresh from that list. After the per-type step, the candidate code is compared with its two
 * neighbours by converting each back through GetSensorValueFromDigitalValue, and the one whose
 * reading lies closest is kept. Any exception along the way makes the conversion return 0.
 */
using System;
using System.Windows.Forms;
using AuxiliaryLibrary;
using AuxiliaryLibrary.MathLib;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace DataNetBase.Sensors
{
    public partial class SensorInformation : ISerializable, IDeserializationCallback, ICloneableEx
    {
        #region Public Methods

        /// <summary>
        /// Convert SensorValue to the corresponding digital value. If WithSystemOffset is true,
        /// the system offset is included in the returned value.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public ushort GetDigitalValueFromSensorValue(float SensorValue, bool WithSystemOffset, bool InCalibrationMode)
        {
            // Starts at 0, and stays 0 for the two alarm-output types, whose cases assign nothing;
            // even that value still goes through the neighbour check below.
            ushort DigitalValue = 0;
            // Any exception raised inside this block ends in the catch at the bottom, which
            // returns 0. That covers a missing SystemSensorInfoList entry, a table index out of
            // range, and any Convert.ToUInt16 argument outside 0..65535, so callers cannot tell a
            // failure from a genuine code 0.
            try
            {
                // User-defined sensors clamp against the instance limits and scale with the
                // instance's StartValue and StepValue rather than the per-type entry, so those
                // members must be set before converting.
                if (UserDefinedSensor)
                {
                    // The clamp overwrites the parameter itself, so the neighbour comparison at
                    // the end measures against the clamped reading, not the value the caller
                    // passed.
                    if (SensorValue < SensorMinimum)
                        SensorValue = SensorMinimum;
                    else if (SensorValue > SensorMaximum)
                        SensorValue = SensorMaximum;
                    // Counts whole steps from StartValue, then Convert.ToUInt16 rounds to nearest
                    // with halves to even. Example: StartValue 0, StepValue 0.1, reading 2.34
                    // gives 23.4 + 0.5 = 23.9, which becomes 24. A StepValue of 0 yields an
                    // infinite or NaN quotient, which Convert.ToUInt16 rejects, so the method
                    // returns 0.
                    DigitalValue = Convert.ToUInt16((SensorValue - StartValue) / StepValue + 0.5);
                    if (WithSystemOffset)
                    {
                        // Even for a user-defined sensor, the offset comes from the shared entry
                        // for the current SensorType. It is added after rounding, so the sum must
                        // still fit a ushort.
                        DigitalValue += Convert.ToUInt16(SystemSensorInfoList[SensorType].SystemOffset);
                    }
                }
                else
                    switch (SensorType)
                    {
                        // Uses the same PT100Dig/PT100Mul lookup and interpolation as the
                        // TemperaturePT_100 case further down.
                        case SensorTypeEnum.MiniDataNet1SensorOnly:
                            {
                                int SensorIndex = 0;
                                double MulVal;
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                // Each table slot covers ten degrees, and index 0 stands for -200.
                                // Examples: 25 gives (225/10) = 22, and -25 gives 175/10 = 17.5,
                                // which the int cast truncates to 17.
                                SensorIndex = (Int32)((SensorValue + 200) / 10);
                                // A reading of exactly zero bypasses interpolation and takes the
                                // dedicated PT100ZERO constant.
                                if (SensorValue == (float)0)
                                    DigitalValue = Convert.ToUInt16(PT100ZERO);
                                else
                                    if (SensorValue < 0)
                                {
                                    // For negatives the (Int32) cast truncates toward zero, so the
                                    // remainder is negative. For -25 it is -25 - (-20) = -5, so
                                    // MulVal is negative and is added to the next slot up,
                                    // PT100Dig[18]. A multiple of ten such as -30 has remainder 0
                                    // and takes PT100Dig[17] directly.
                                    MulVal = ((SensorValue - (Int32)(SensorValue / 10) * 10) * PT100DIV / PT100Mul[SensorIndex] * 10);
                                    if (MulVal == 0)
                                        DigitalValue = Convert.ToUInt16(PT100Dig[SensorIndex]);
                                    else
                                        DigitalValue = Convert.ToUInt16(PT100Dig[SensorIndex + 1] + MulVal);
                                }
                                else
                                {
                                    // Positive example: 25 leaves remainder 5, giving PT100Dig[22]
                                    // + 5 * PT100DIV / PT100Mul[22] * 10.
                                    MulVal = ((SensorValue - (Int32)(SensorValue / 10) * 10) * PT100DIV / PT100Mul[SensorIndex] * 10);
                                    DigitalValue = Convert.ToUInt16(PT100Dig[SensorIndex] + MulVal);
                                }
                                break;
                            }
                        case SensorTypeEnum.InternalDigitalTemperature:
                            {
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                // A fixed linear formula with 100 counts per unit, with or without
                                // the 39.63 shift. For 25 the shifted form gives 6463 and the
                                // plain form 2500. In the plain form a negative reading gives a
                                // negative quotient, which Convert.ToUInt16 rejects, so the method
                                // returns 0.
                                if (WithSystemOffset)
                                    DigitalValue = Convert.ToUInt16((SensorValue + 39.63) / 0.01);
                                else
                                    DigitalValue = Convert.ToUInt16(SensorValue / 0.01);
                                break;
                            }
                        case SensorTypeEnum.InternalHumidity:
                            {
                                // In calibration mode the reading is not clamped, so values beyond
                                // the table limits reach the formula.
                                if (InCalibrationMode == false)
                                {
                                    if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                    else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                }
                                // Two linear segments meet at 57.76953. For 50: (204800 + 8192) /
                                // 143 ≈ 1489.45, giving 1489. For 70: (286720 - 46288) / 111 ≈
                                // 2166.05, giving 2166.
                                if (SensorValue < 57.76953f)
                                    DigitalValue = Convert.ToUInt16((SensorValue * 4096 + 8192) / 143);
                                else
                                    DigitalValue = Convert.ToUInt16((SensorValue * 4096 - 46288) / 111);
                                break;
                            }
                        case SensorTypeEnum.FirstExternalSensor:
                            {
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                // Divides by the per-type gain and adds 0.5 before Convert rounds.
                                // The offset is added in a second conversion, so the sum has to
                                // stay within 0..65535.
                                DigitalValue = Convert.ToUInt16((SensorValue / SystemSensorInfoList[SensorTypeEnum.FirstExternalSensor].SystemGain) + 0.5);
                                if (WithSystemOffset == true)
                                    DigitalValue = Convert.ToUInt16((DigitalValue + SystemSensorInfoList[SensorTypeEnum.FirstExternalSensor].SystemOffset));
                                break;
                            }


                        // Zero maps straight to the base code 4 without building an
                        // IntegerFraction.
                        case SensorTypeEnum.Voltage0_10V_EC8xx:
                            {
                                if (InCalibrationMode == false)
                                {
                                    if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                    else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                }
                                if (SensorValue == 0f)
                                    DigitalValue = 4;
                                else
                                {
                                    // This inner try replaces any failure, whether building the
                                    // IntegerFraction or an out-of-range conversion, with the base
                                    // code 4 instead of letting the outer catch return 0.
                                    try
                                    {
                                        var ModifiedSensorValue = new AuxiliaryLibrary.MathLib.IntegerFraction(SensorValue);
                                        // Each unit of IntegerPart is worth 323 counts and
                                        // FractionalPartBaseMinus2 is weighted by 29/9. The base 4
                                        // is added afterwards, so 0 and a failure both give 4.
                                        DigitalValue = Convert.ToUInt16(ModifiedSensorValue.IntegerPart * 323 + ModifiedSensorValue.FractionalPartBaseMinus2 * 29 / 9);
                                        DigitalValue += 4;
                                    }
                                    catch (Exception Exc)
                                    {
                                        DigitalValue = 4;
                                    }
                                }
                                break;
                            }
                        // Same shape as the preceding case, but with 5180 counts per unit of
                        // IntegerPart, a weight of 518/10 on FractionalPartBaseMinus2, and 54 as
                        // the base and fallback code.
                        case SensorTypeEnum.Voltage0_10V_EC8xx_16Bit:
                            {
                                if (InCalibrationMode == false)
                                {
                                    if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                    else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                }
                                if (SensorValue == 0f)
                                    DigitalValue = 54;
                                else
                                {
                                    try
                                    {
                                        var ModifiedSensorValue = new AuxiliaryLibrary.MathLib.IntegerFraction(SensorValue);
                                        DigitalValue = Convert.ToUInt16(ModifiedSensorValue.IntegerPart * 5180 + ModifiedSensorValue.FractionalPartBaseMinus2 * 518 / 10);
                                        DigitalValue += 54;
                                    }
                                    catch (Exception Exc)
                                    {
                                        DigitalValue = 54;
                                    }
                                }
                                break;
                            }
                        // The clamp runs before the firmware test, so both conversion paths below
                        // see the clamped reading.
                        case SensorTypeEnum.Voltage0_10V_MicroLiteII:
                            {
                                // Firmware incompatibility
                                if (InCalibrationMode == false)
                                {
                                    if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                    else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                }
                                // With no deviceInfo, or firmware below 1.01, the code falls
                                // through to the gain-and-offset path.
                                if (deviceInfo != null && deviceInfo.FirmwareVersion >= 1.01f)
                                {
                                    // A fixed divisor with no gain, no 0.5 and no offset;
                                    // WithSystemOffset is ignored here. Example: 1 gives about
                                    // 6374.502, which rounds to 6375.
                                    DigitalValue = Convert.ToUInt16((SensorValue / 0.000156875));
                                }
                                else
                                {
                                    // Here Convert.ToUInt16 rounds the quotient directly; no 0.5
                                    // is added, unlike the FirstExternalSensor path.
                                    DigitalValue = Convert.ToUInt16(SensorValue / SystemSensorInfoList[SensorTypeEnum.Voltage0_10V_MicroLiteII].SystemGain);
                                    if (WithSystemOffset == true)
                                        DigitalValue = Convert.ToUInt16((DigitalValue + SystemSensorInfoList[SensorTypeEnum.Voltage0_10V_MicroLiteII].SystemOffset));
                                }
                                break;
                            }

                        // The lower limit comes from the table, but the upper limit is the fixed
                        // 55 and applies only outside calibration mode; the table maximum is not
                        // consulted.
                        case SensorTypeEnum.Voltage0_50mV:
                            {
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (InCalibrationMode == false && SensorValue > 55)
                                    SensorValue = 55;
                                DigitalValue = Convert.ToUInt16((SensorValue / SystemSensorInfoList[SensorTypeEnum.Voltage0_50mV].SystemGain) + 0.5);
                                if (WithSystemOffset == true)
                                    DigitalValue = Convert.ToUInt16((DigitalValue + SystemSensorInfoList[SensorTypeEnum.Voltage0_50mV].SystemOffset));
                                break;
                            }
                        // Checks against the instance limits, not the table. Readings above the
                        // maximum give the fixed code 161 and readings below the minimum give 0,
                        // without any conversion.
                        case SensorTypeEnum.PicoLiteTemperature:
                            {
                                if (SensorValue > SensorMaximum)
                                    DigitalValue = 161;
                                else if (SensorValue < SensorMinimum)
                                    DigitalValue = 0;
                                else
                                {
                                    // Snaps the reading to a multiple of 0.5 before scaling.
                                    // Tracing 21.3: floor 21, Difference1 -0.3, Difference2 0.2,
                                    // so 21 is chosen. For 21.7: -0.7 against -0.2, so 21 again.
                                    decimal Difference1 = 0;
                                    decimal Difference2 = 0;
                                    decimal ModifiedSensorValue;
                                    decimal NetSensorValue = (decimal)SensorValue;
                                    decimal FloorValue = Math.Floor(NetSensorValue);
                                    Difference1 = FloorValue - NetSensorValue;
                                    Difference2 = FloorValue + (decimal)0.5 - NetSensorValue;
                                    if (Difference1 < Difference2)
                                        ModifiedSensorValue = FloorValue;
                                    else
                                        ModifiedSensorValue = FloorValue + (decimal)0.5;
                                    // Two codes per degree, counted from -40. Example: 21 gives
                                    // (21 + 40) / 0.5 = 122, and -40 gives 0.
                                    DigitalValue = Convert.ToUInt16((ModifiedSensorValue + (decimal)40) / (decimal)0.5);
                                }
                                break;
                            }
                        // Same half-step mapping as PicoLiteTemperature, but the limits come from
                        // the table and the code above the maximum is 241.
                        case SensorTypeEnum.PicoLite2Temperature:
                            {
                                if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    DigitalValue = 241;
                                else if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    DigitalValue = 0;
                                else
                                {
                                    decimal Difference1 = 0;
                                    decimal Difference2 = 0;
                                    decimal ModifiedSensorValue;
                                    decimal NetSensorValue = (decimal)SensorValue;
                                    decimal FloorValue = Math.Floor(NetSensorValue);
                                    Difference1 = FloorValue - NetSensorValue;
                                    Difference2 = FloorValue + (decimal)0.5 - NetSensorValue;
                                    if (Difference1 < Difference2)
                                        ModifiedSensorValue = FloorValue;
                                    else
                                        ModifiedSensorValue = FloorValue + (decimal)0.5;
                                    DigitalValue = Convert.ToUInt16((ModifiedSensorValue + (decimal)40) / (decimal)0.5);
                                }
                                break;
                            }
                        // Examples for the newer-firmware formula: 20 gives 0.588 * 31999.998 +
                        // 32768 ≈ 51584, and 4 gives -0.7016 * 31999.998 + 32768 ≈ 10317. Readings
                        // far enough outside the range give results beyond 0..65535, so the method
                        // returns 0.
                        case SensorTypeEnum.Current4_20mA_MicroLiteII:
                            {
                                // With newer firmware there is no clamping and no gain or offset.
                                // The reading is scaled by 80.6/1000, reduced by 1.024, multiplied
                                // by about 32000 and centred on 32768.
                                if (deviceInfo != null && deviceInfo.FirmwareVersion >= 1.01f)
                                    DigitalValue = Convert.ToUInt16((SensorValue * 80.6f / 1000f - 1.024f) * 31999.998f + 32768);
                                else
                                {
                                    // Older firmware, or no deviceInfo, clamps unless calibrating
                                    // and then uses gain and offset without the 0.5, the same as
                                    // the voltage case for this device.
                                    if (InCalibrationMode == false)
                                    {
                                        if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                            SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                        else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                            SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                    }
                                    DigitalValue = Convert.ToUInt16(SensorValue / SystemSensorInfoList[SensorTypeEnum.Current4_20mA_MicroLiteII].SystemGain);
                                    if (WithSystemOffset == true)
                                        DigitalValue = Convert.ToUInt16((DigitalValue + SystemSensorInfoList[SensorTypeEnum.Current4_20mA_MicroLiteII].SystemOffset));
                                }
                                break;
                            }
                        // There is no clamping here. The integer part and the hundredths are
                        // weighted separately. Example: 12.5 gives 12 * 2996 + 50 * 299 / 10 =
                        // 35952 + 1495 = 37447.
                        case SensorTypeEnum.Current4_20mA_EC8xx_16Bit:
                            {
                                // Be discretized in hundredths
                                decimal ModifiedSensorValue = Math.Truncate((decimal)SensorValue);

                                // Determine the fractional part in hundredths
                                decimal ModifiedFractionalSensorValue = ((decimal)SensorValue - ModifiedSensorValue) * 100;

                                // Determine zero value
                                if (ModifiedSensorValue == 0 && ModifiedFractionalSensorValue == 0)
                                    DigitalValue = 0;
                                else
                                {
                                    // Each hundredth is worth 29.9 counts. The result stays
                                    // decimal, and Convert.ToUInt16 on decimal rounds halves to
                                    // even.
                                    ModifiedFractionalSensorValue = ModifiedFractionalSensorValue * 299 / (decimal)10;
                                    DigitalValue = Convert.ToUInt16(ModifiedSensorValue * 2996 + ModifiedFractionalSensorValue);
                                }
                                break;
                            }
                        // Weights 187 counts per unit and 1.87 per hundredth, with no clamping.
                        // Example: 12.5 gives 2244 + 93.5 = 2337.5, rounded to 2338. A reading
                        // such as -0.5 truncates to 0 with a fractional part of -50, so the sum is
                        // negative and the method returns 0.
                        case SensorTypeEnum.Current4_20mA_EC8xx:
                            {
                                // Be discretized in hundredths
                                decimal ModifiedSensorValue = Math.Truncate((decimal)SensorValue);

                                // Determine the fractional part in hundredths
                                decimal ModifiedFractionalSensorValue = ((decimal)SensorValue - ModifiedSensorValue) * 100;

                                // Determine zero value
                                if (ModifiedSensorValue == 0 && ModifiedFractionalSensorValue == 0)
                                    DigitalValue = 0;
                                else
                                {
                                    ModifiedFractionalSensorValue = ModifiedFractionalSensorValue * 187 / (decimal)100;
                                    DigitalValue = Convert.ToUInt16(ModifiedSensorValue * 187 + ModifiedFractionalSensorValue);
                                }
                                break;
                            }
                        // The limits are fixed at 0 and 24 rather than taken from the table, and
                        // the upper one applies only outside calibration mode.
                        case SensorTypeEnum.Current4_20mA:
                            {
                                if (SensorValue < (float)0)
                                    SensorValue = 0;
                                else if (InCalibrationMode == false && SensorValue > (float)24)
                                    SensorValue = 24;

                                // Gain, 0.5 and rounding, then an optional offset added in a
                                // second conversion, as in the other gain-based cases.
                                DigitalValue = Convert.ToUInt16((SensorValue / SystemSensorInfoList[SensorTypeEnum.Current4_20mA].SystemGain) + 0.5);
                                if (WithSystemOffset == true)
                                    DigitalValue = Convert.ToUInt16((DigitalValue + SystemSensorInfoList[SensorTypeEnum.Current4_20mA].SystemOffset));
                                break;
                            }

                        // Same steps and tables as the MiniDataNet1SensorOnly case.
                        case SensorTypeEnum.TemperaturePT_100:
                            {
                                int SensorIndex = 0;
                                double MulVal;

                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                SensorIndex = (Int32)((SensorValue + 200) / 10);
                                if (SensorValue == (float)0)
                                    DigitalValue = Convert.ToUInt16(PT100ZERO);
                                else
                                    if (SensorValue < 0)
                                {
                                    MulVal = ((SensorValue - (Int32)(SensorValue / 10) * 10) * PT100DIV / PT100Mul[SensorIndex] * 10);
                                    if (MulVal == 0)
                                        DigitalValue = Convert.ToUInt16(PT100Dig[SensorIndex]);
                                    else
                                        DigitalValue = Convert.ToUInt16(PT100Dig[SensorIndex + 1] + MulVal);
                                }
                                else
                                {
                                    MulVal = ((SensorValue - (Int32)(SensorValue / 10) * 10) * PT100DIV / PT100Mul[SensorIndex] * 10);
                                    DigitalValue = Convert.ToUInt16(PT100Dig[SensorIndex] + MulVal);
                                }
                                break;
                            }
                        // Uses the PT100-style interpolation with the TCJ tables: ten-degree slots
                        // starting at -200, TCJZERO for exactly zero, and negatives interpolated
                        // downward from slot setval + 1.
                        case SensorTypeEnum.TCJ:
                            {
                                int setval;
                                double mulval;
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                setval = (Int32)((SensorValue + 200) / 10);
                                if (SensorValue == (float)0)
                                    DigitalValue = Convert.ToUInt16(TCJZERO);
                                else if (SensorValue < 0)
                                {
                                    mulval = ((SensorValue - (Int32)(SensorValue / 10) * 10) * TCJDIV / TCJMul[setval] * 10);
                                    if (mulval == 0)
                                        DigitalValue = Convert.ToUInt16(TCJDig[setval]);
                                    else
                                        DigitalValue = Convert.ToUInt16(TCJDig[setval + 1] + mulval);
                                }
                                else
                                {
                                    mulval = ((SensorValue - (Int32)(SensorValue / 10) * 10) * TCJDIV / TCJMul[setval] * 10);
                                    DigitalValue = Convert.ToUInt16(TCJDig[setval] + mulval);
                                }
                                break;
                            }
                        // Same interpolation as TCJ, using the TCK tables and TCKZERO.
                        case SensorTypeEnum.TCK:
                            {
                                int setval;
                                double mulval;
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;

                                setval = (Int32)((SensorValue + 200) / 10);

                                if (SensorValue == (float)0)
                                    DigitalValue = Convert.ToUInt16(TCKZERO);
                                else if (SensorValue < 0)
                                {
                                    mulval = ((SensorValue - (Int32)(SensorValue / 10) * 10) * TCKDIV / TCKMul[setval] * 10);
                                    if (mulval == 0)
                                        DigitalValue = Convert.ToUInt16(TCKDig[setval]);
                                    else
                                        DigitalValue = Convert.ToUInt16(TCKDig[setval + 1] + mulval);
                                }
                                else
                                {
                                    mulval = ((SensorValue - (Int32)(SensorValue / 10) * 10) * TCKDIV / TCKMul[setval] * 10);
                                    DigitalValue = Convert.ToUInt16(TCKDig[setval] + mulval);
                                }
                                break;
                            }
                        // Same interpolation as TCJ, using the TCT tables and TCTZERO.
                        case SensorTypeEnum.TCT:
                            {
                                int setval;
                                double mulval;
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                setval = (Int32)((SensorValue + 200) / 10);
                                if (SensorValue == (float)0)
                                    DigitalValue = Convert.ToUInt16(TCTZERO);
                                else if (SensorValue < 0)
                                {
                                    mulval = ((SensorValue - (Int32)(SensorValue / 10) * 10) * TCTDIV / TCTMul[setval] * 10);
                                    if (mulval == 0)
                                        DigitalValue = Convert.ToUInt16(TCTDig[setval]);
                                    else
                                        DigitalValue = Convert.ToUInt16(TCTDig[setval + 1] + mulval);
                                }
                                else
                                {
                                    mulval = ((SensorValue - (Int32)(SensorValue / 10) * 10) * TCTDIV / TCTMul[setval] * 10);
                                    DigitalValue = Convert.ToUInt16(TCTDig[setval] + mulval);
                                }
                                break;
                            }
                        // Alarm outputs have no conversion; DigitalValue stays 0 and only the
                        // neighbour check can change it.
                        case SensorTypeEnum.ExternalAlarmOutputNormallyOpen:
                            {
                                break;
                            }
                        case SensorTypeEnum.ExternalAlarmOutputNormallyClose:
                            {
                                break;
                            }
                        // The reading is rounded straight to a code. Negative values and values
                        // above 65535 make the method return 0.
                        case SensorTypeEnum.Frequency:
                            {
                                DigitalValue = Convert.ToUInt16(SensorValue);
                                break;
                            }
                        // Same direct rounding as Frequency.
                        case SensorTypeEnum.Pulse:
                            {
                                DigitalValue = Convert.ToUInt16(SensorValue);
                                break;
                            }
                        // Works in hundredths, with one table slot per degree and index 0 standing
                        // for -60. Example: 25.5 gives 2550, index 85 and remainder 50, so the
                        // result is Table_ADC_Val_16BIT[85] + 50 * 100 / NTC10KMUL[85].
                        case SensorTypeEnum.ExternalNTC10K:
                            {
                                int SensorIndex = 0;
                                double MulVal;
                                float ModifiedSensorValue;
                                if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                    SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                ModifiedSensorValue = SensorValue * 100;
                                SensorIndex = (Int32)((ModifiedSensorValue + 6000) / 100);
                                if (ModifiedSensorValue == (float)0)
                                    DigitalValue = Convert.ToUInt16(NTC10KZERO);
                                else if (ModifiedSensorValue < 0)
                                {
                                    // Negatives use the positive magnitude of the remainder and
                                    // subtract it from the next slot. Example: -12.5 gives -1250,
                                    // index 47, remainder 50, so 50 * 100 / NTC10KMUL[47] is taken
                                    // from Table_ADC_Val_16BIT[48]. A whole degree such as -13 has
                                    // MulVal 0 and reads slot 47 itself.
                                    MulVal = ((-ModifiedSensorValue % 100) * 100 / NTC10KMUL[SensorIndex]);
                                    if (MulVal == 0)
                                        DigitalValue = Convert.ToUInt16(Table_ADC_Val_16BIT[SensorIndex]);
                                    else
                                        DigitalValue = Convert.ToUInt16(Table_ADC_Val_16BIT[SensorIndex + 1] - MulVal);
                                }
                                else
                                {
                                    MulVal = (ModifiedSensorValue % 100);
                                    MulVal = MulVal * 100 / NTC10KMUL[SensorIndex];
                                    DigitalValue = Convert.ToUInt16(Table_ADC_Val_16BIT[SensorIndex] + MulVal);
                                }
                                break;
                            }
                        // Both internal NTC types share this code and differ only in the tables
                        // and zero code chosen just below. Index 0 stands for -40 degrees.
                        case SensorTypeEnum.InternalNTC_EC8xx:
                        case SensorTypeEnum.InternalNTC_MicroLiteII:
                            {
                                int SensorIndex = 0;
                                double MulVal;
                                double[] Table_NTC_Mul;
                                ushort[] Table_NTC;
                                ushort Table_Int_Zero;
                                // InternalNTC_EC8xx picks its own tables; the only other type
                                // reaching this case, InternalNTC_MicroLiteII, takes the else
                                // branch.
                                if (SensorType == SensorTypeEnum.InternalNTC_EC8xx)
                                {
                                    Table_NTC_Mul = Table_Int_NTC_Mul_EC8xx;
                                    Table_NTC = Table_Int_NTC_EC8xx;
                                    Table_Int_Zero = InternalNTC_EC8xx_ZERO;
                                }
                                else
                                {
                                    Table_NTC_Mul = Table_Int_NTC_MLII_Mul;
                                    Table_NTC = Table_Int_NTC_MLII;
                                    Table_Int_Zero = InternalNTC_MicroLiteII_ZERO;
                                }
                                // Calibration mode skips the clamp, so a reading outside the table
                                // range gives an index outside the tables, and the method returns
                                // 0.
                                if (InCalibrationMode == false)
                                {
                                    if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                    else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                }
                                // Hundredths again, with slots counted from -40. Example: 20.25
                                // gives 2025, index 60 and remainder 25.
                                var ModifiedSensorValue = SensorValue * 100;
                                SensorIndex = (Int32)((ModifiedSensorValue + 4000) / 100);
                                // The zero code is already a ushort and is assigned without
                                // conversion.
                                if (ModifiedSensorValue == (float)0)
                                    DigitalValue = Table_Int_Zero;
                                else if (ModifiedSensorValue < 0)
                                {
                                    // Same downward interpolation from the next slot as the NTC10K
                                    // case, but using the selected tables.
                                    MulVal = ((-ModifiedSensorValue % 100) * 100 / Table_NTC_Mul[SensorIndex]);
                                    if (MulVal == 0)
                                        DigitalValue = Convert.ToUInt16(Table_NTC[SensorIndex]);
                                    else
                                        DigitalValue = Convert.ToUInt16(Table_NTC[SensorIndex + 1] - MulVal);
                                }
                                else
                                {
                                    MulVal = (ModifiedSensorValue % 100);
                                    // Multiplying by 100d / Table_NTC_Mul[SensorIndex] scales the
                                    // remainder as in the NTC10K case. Example: remainder 25
                                    // becomes 2500 / Table_NTC_Mul[60].
                                    MulVal *= 100d / Table_NTC_Mul[SensorIndex];
                                    DigitalValue = Convert.ToUInt16(Table_NTC[SensorIndex] + MulVal);
                                }
                                break;
                            }
                        // The three external NTC types share this code. Index 0 stands for -50
                        // degrees.
                        case SensorTypeEnum.ExternalNTC_EC8xx:
                        case SensorTypeEnum.ExternalNTC_MicroLiteII:
                        case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
                            {

                                int SensorIndex = 0;
                                double MulVal;
                                double[] Table_NTC_Mul;
                                ushort[] Table_NTC;
                                ushort Table_Int_Zero;
                                float ModifiedSensorValue;
                                double NTC_Mul_Value;
                                // The final else covers ExternalNTC_MicroLiteII, the only
                                // remaining type that reaches this case.
                                if (SensorType == SensorTypeEnum.ExternalNTC_EC8xx)
                                {
                                    Table_NTC_Mul = Table_Ext_NTC_Mul_EC8xx;
                                    Table_NTC = Table_Ext_NTC_EC8xx;
                                    Table_Int_Zero = ExternalNTC_EC8xx_ZERO;
                                }

                                else if (SensorType == SensorTypeEnum.ExternalNTC_EC8xx_16Bit)
                                {
                                    Table_NTC_Mul = Table_Ext_NTC_Mul_EC8xx_16Bit;
                                    Table_NTC = Table_Ext_NTC_EC8xx_16Bit;
                                    Table_Int_Zero = ExternalNTC_EC8xx_16Bit_ZERO;
                                }
                                else
                                {

                                    Table_NTC_Mul = Table_Ext_NTC_MLII_Mul;
                                    Table_NTC = Table_Ext_NTC_MLII;
                                    Table_Int_Zero = ExternalNTC_MicroLiteII_ZERO;
                                }
                                // As in the internal NTC case, skipping the clamp in calibration
                                // mode lets out-of-range readings index past the tables, and the
                                // method returns 0.
                                if (InCalibrationMode == false)
                                {
                                    if (SensorValue < SystemSensorInfoList[SensorType].SensorMinimum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMinimum;
                                    else if (SensorValue > SystemSensorInfoList[SensorType].SensorMaximum)
                                        SensorValue = SystemSensorInfoList[SensorType].SensorMaximum;
                                }
                                ModifiedSensorValue = SensorValue * 100;
                                SensorIndex = (Int32)((ModifiedSensorValue + 5000) / 100);
                                // The multiplier is read before the zero and sign tests, so the
                                // index must be valid for every reading, including zero, which
                                // maps to index 50.
                                NTC_Mul_Value = Table_NTC_Mul[SensorIndex];
                                if (ModifiedSensorValue == (float)0)
                                    DigitalValue = Table_Int_Zero;

                                else if (ModifiedSensorValue < 0)
                                {
                                    MulVal = ((-ModifiedSensorValue % 100) * 100 / NTC_Mul_Value);
                                    if (MulVal == 0)
                                        DigitalValue = Convert.ToUInt16(Table_NTC[SensorIndex]);
                                    else
                                        DigitalValue = Convert.ToUInt16(Table_NTC[SensorIndex + 1] - MulVal);
                                }
                                else
                                {
                                    MulVal = (ModifiedSensorValue % 100);
                                    MulVal *= 100d / NTC_Mul_Value;
                                    DigitalValue = Convert.ToUInt16(Table_NTC[SensorIndex] + MulVal);
                                }
                                break;
                            }
                        // Contacts are rounded straight to a code, the same as the default.
                        case SensorTypeEnum.Contact:
                            DigitalValue = Convert.ToUInt16(SensorValue);
                            break;
                        // Any SensorTypeEnum value without its own case, including undefined
                        // values, is rounded directly. Negative or oversized readings make the
                        // method return 0.
                        default:
                            DigitalValue = Convert.ToUInt16(SensorValue);
                            break;
                    }

                #region Comparing Absolute value of sensor values

                // Round-trip check: each candidate code is converted back with the same offset
                // flag and calibration off. Its distance is measured between absolute values,
                // using the reading after clamping.
                var ActualValueDif = Math.Abs(Math.Abs(SensorValue) - Math.Abs(GetSensorValueFromDigitalValue(DigitalValue, WithSystemOffset, false)));
                // When DigitalValue is 65535, adding 1 overflows Convert.ToUInt16 and the method
                // returns 0.
                var DigitalPlusValueDif = Math.Abs(Math.Abs(SensorValue) - Math.Abs(GetSensorValueFromDigitalValue(Convert.ToUInt16(DigitalValue + 1), WithSystemOffset, false)));
                // For code 0 there is no lower neighbour, so this distance is set equal to the
                // current one. That lets only the +1 neighbour displace the current code.
                double DigitalMinusValueDif;

                // For situations that the digital value is 0
                // (which has no lower neighbour)
                if (DigitalValue == 0)
                {
                    // Assign it to avoid compiling error;
                    DigitalMinusValueDif = ActualValueDif;

                }
                else
                {
                    // Readback distance for the code one below the candidate.
                    DigitalMinusValueDif = Math.Abs(Math.Abs(SensorValue) - Math.Abs(GetSensorValueFromDigitalValue(Convert.ToUInt16(DigitalValue - 1), WithSystemOffset, false)));
                }

                // Case 1
                if (ActualValueDif <= DigitalPlusValueDif)
                {
                    // Case 1.1
                    if (ActualValueDif <= DigitalMinusValueDif)
                    {
                    }

                    // Case 1.2
                    else
                        DigitalValue -= 1;
                }
                else
                {
                    // Case 1.2
                    if (DigitalPlusValueDif <= DigitalMinusValueDif)
                        DigitalValue += 1;

                    // Case 1.3
                    else
                        DigitalValue -= 1;
                }

                #endregion

                // The candidate is kept unless a neighbour reads back strictly closer. Ties keep
                // the current code, and between the two neighbours +1 wins a tie. Example: for a
                // target of 2.31 where codes 99, 100 and 101 read back 2.42, 2.36 and 2.30, the
                // distances are 0.11, 0.05 and 0.01, so 101 is returned.
                return DigitalValue;
            }
            catch (Exception exc)
            {
                // Every failure inside the conversion ends here as code 0.
                return 0;
            }
        }

        /// <summary>
        /// Set sensor type information, including sensor name, maximum value, minimum value and unit.
        /// All of information are according to SensorType.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void SetSensorTypeInfo(SensorTypeEnum NewSensorType)
        {
            // The type is copied from the entry's own SensorType field rather than from the
            // argument. An unknown key fails at this first read, before any member is changed.
            SensorType = SystemSensorInfoList[NewSensorType].SensorType;
            SensorName = SystemSensorInfoList[NewSensorType].SensorName;
            SensorUnit = SystemSensorInfoList[NewSensorType].SensorUnit;
            // These limits are the ones the user-defined and PicoLiteTemperature branches clamp or
            // test against. StartValue and StepValue are not touched here.
            SensorMinimum = SystemSensorInfoList[NewSensorType].SensorMinimum;
            SensorMaximum = SystemSensorInfoList[NewSensorType].SensorMaximum;
        }

        #endregion
    }
}
