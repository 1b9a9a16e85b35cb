/*
 * Converts raw integer readings from a logger channel into engineering values, and maps sensor
 * values back to digital offsets for calibration. GetSensorValueFromDigitalValue chooses one of
 * three paths: a linear formula for user-defined sensors, a fixed-point decode when device
 * information is present, or a per-sensor-type switch using formulas, lookup tables and
 * gain/offset entries. A final clamp keeps results within the channel's minimum and maximum.
 * GetAlarmString and GetAlarmDelayString turn a reading or the alarm status into localized text.
 * GetDigitalOffsetValue uses the same lookup tables as the forward conversion to turn a
 * sensor-unit offset into digital counts.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using AuxiliaryLibrary;
using AuxiliaryLibrary.MathLib;
using DataNetBase.Devices;
using DataNetBase.Localization;
using DataNetBase.Settings;

namespace DataNetBase.Sensors
{
	/// <summary>
	/// Representation of a DataNet Sensor Channel Configuraion.
	/// </summary>
	public partial class SensorInformation : ISerializable, IDeserializationCallback, ICloneableEx
	{
		/// <summary>
		/// Gets the sensor value from the digital integer value, based on what type of sensor it is
		/// </summary>
		/// <returns>returns sensor value originated from a mini logger, </returns>	
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public float GetSensorValueFromDigitalValue(uint DigitalValue, bool WithSensorOffset, bool InCalibrationMode, bool usePreDefinedMinMax)
		{
			double SensorValue;
			int tempDigitalValue;
			float intPart;
			float fractionPart;
			decimal DecimalValue;

			// User-defined sensors are linear: StartValue plus StepValue per count. When
			// WithSensorOffset is set, the system offset for this SensorType is subtracted first.
			if (UserDefinedSensor)
			{
				// user defined sensors
				if (WithSensorOffset)
					SensorValue = StartValue + StepValue * ((float)DigitalValue - SystemSensorInfoList[SensorType].SystemOffset);
				else
					SensorValue = StartValue + StepValue * ((float)DigitalValue);

			}
			else
			{
				// predefined sensors
				if (SettingsFile.BaseSettings.VoltageIntoBatterySensor)
					return (float)DigitalValue;

				// With device information present, every predefined type takes this fixed-point
				// decode, and the switch below runs only when deviceInfo is null.
				if (deviceInfo != null)
				{
					SensorValue = IntegerFraction.ConvertFromFixedPoint(DigitalValue);
					if (IsTemperatureSensor())
					{
						// Temperature sensors are stored shifted up by 50, so a decoded 72.5
						// becomes 22.5.
						SensorValue -= 50.0;
					}
				}
				else
				{
					switch (SensorType)
					{
						case SensorTypeEnum.MiniDataNet1SensorOnly:
							// Clamping to the first and last table entries keeps the lookup inside
							// the table. Out-of-range readings return the end-of-table
							// temperature.
							if (DigitalValue > PT100Dig[PT100Dig.Length - 1])
								DigitalValue = System.Convert.ToUInt16(PT100Dig[PT100Dig.Length - 1]);
							if (DigitalValue < PT100Dig[0])
								DigitalValue = System.Convert.ToUInt16(PT100Dig[0]);

							tempDigitalValue = FindDigitalValuePositionInArray(PT100Dig, System.Convert.ToUInt16(DigitalValue));

							// Linear interpolation between table entries, where each entry is 100
							// units (10 after the divide below) and entry 20 is zero. For example,
							// at index 22 with DigitalValue equal to PT100Dig[22], the result is
							// 100*(22-20) = 200, which becomes 20.0 after the divide. Below the
							// zero point, the value counts down from the next entry instead.
							if (DigitalValue >= PT100ZERO)
								SensorValue = 100d * (tempDigitalValue - 20) + (DigitalValue - PT100Dig[tempDigitalValue]) * 1.0 * PT100Mul[tempDigitalValue] / PT100DIV;
							else
								SensorValue = 100d * (tempDigitalValue + 1 - 20) - (PT100Dig[tempDigitalValue + 1] - DigitalValue) * 1.0 * PT100Mul[tempDigitalValue] / PT100DIV;

							SensorValue = SensorValue / 10.0;

							break;


						case SensorTypeEnum.InternalDigitalTemperature:
							// Linear formula. For example, a reading of 6000 gives -39.63 + 60.00
							// = 20.37.
							SensorValue = -39.63 + 0.01 * DigitalValue;

							if (deviceInfo != null)
							{
								SensorValue = System.Convert.ToDouble(CalibrationInfo.Calibrate(System.Convert.ToDecimal(SensorValue)));
							}

							break;

						// Two linear segments split at 0x6B0. Readings at or below the split use
						// the first slope and the rest use the second.
						case SensorTypeEnum.InternalHumidity:
							// internal sensors in Pico type devices
							if (DigitalValue <= 0x6B0)
								SensorValue = (143 * DigitalValue - 8192) / 4096.0;
							else
								SensorValue = (111.0 * DigitalValue + 46288) / 4096;
							break;

						case SensorTypeEnum.InternalMicroXHumidity:
							// The quadratic coefficients are built as decimals. The constructor
							// flags make coeffA -2.0468. For example, a reading of 1000 gives
							// -2.0468 + 36.7 - 1.5955 = 33.0577.
							decimal coeffA = new decimal(20468, 0, 0, true, 4);
							decimal coeffB = new decimal(0.0367);
							decimal coeffC = System.Convert.ToDecimal(-1.5955E-6);
							DecimalValue = coeffA + coeffB * DigitalValue + coeffC * System.Convert.ToDecimal(Math.Pow(DigitalValue, 2));

							if (deviceInfo != null)
								SensorValue = System.Convert.ToDouble(CalibrationInfo.Calibrate(DecimalValue));
							else
								SensorValue = System.Convert.ToDouble(DecimalValue);
							break;

						case SensorTypeEnum.FirstExternalSensor:
							// The value scales by the gain stored in SystemSensorInfoList for this
							// type, after subtracting its offset when requested.
							if (WithSensorOffset)
								SensorValue = ((float)DigitalValue - SystemSensorInfoList[SensorTypeEnum.FirstExternalSensor].SystemOffset) * SystemSensorInfoList[SensorTypeEnum.FirstExternalSensor].SystemGain;
							else
								SensorValue = ((float)DigitalValue) * SystemSensorInfoList[SensorTypeEnum.FirstExternalSensor].SystemGain;
							break;

						case SensorTypeEnum.Voltage0_10V_MicroLiteII:
							if (deviceInfo != null && deviceInfo.FirmwareVersion >= 1.01f)
							{
								decimal bV = (((decimal)DigitalValue - 32768) / 32768 * (decimal)1.024) + (decimal)1.024;
								SensorValue = Convert.ToDouble(CalibrationInfo.Calibrate(bV * (decimal)5.02));

							}
							else
							{
								if (DigitalValue < 0)
								{
									intPart = 0f; fractionPart = 0f;
								}
								else
								{
									// DigitalValue is a uint, so these divisions truncate before
									// the float assignment. A fraction of 100 or more carries into
									// the integer part.
									intPart = DigitalValue / 6180;
									DigitalValue = DigitalValue % 6180;
									fractionPart = DigitalValue / 60;
									if (fractionPart >= 100)
									{
										intPart += 1;
										fractionPart -= 100;
									}
								}

								SensorValue = new IntegerFraction((int)intPart, (int)fractionPart).ToFloat();
							}

							break;
						case SensorTypeEnum.Voltage0_10V_EC8xx:

							// Readings under 4 count as zero. Otherwise the quotient gives the
							// integer part and the scaled remainder the fraction. For example,
							// 1000 gives 1000/323 = 3 and remainder 31, then 31*9/29 = 9, passed
							// as (3, 9) to IntegerFraction.
							if (DigitalValue < 4)
							{
								intPart = 0f; fractionPart = 0f;
							}
							else
							{
								intPart = DigitalValue / 323;
								DigitalValue = DigitalValue % 323;
								fractionPart = (DigitalValue * 9) / 29;
								if (fractionPart == 1) // Compensate the ROUNDING off error
									fractionPart = 0;
							}
							SensorValue = new IntegerFraction((int)intPart, (int)fractionPart).ToFloat();
							break;

						case SensorTypeEnum.Voltage0_10V_EC8xx_16Bit:
							// The 54-count base is removed before splitting into integer and
							// tenths-scaled fraction. Readings under 55 give zero.
							if (DigitalValue < 55)
							{
								intPart = 0f; fractionPart = 0f;
							}
							else
							{
								DigitalValue -= 54;
								intPart = DigitalValue / 5180;
								DigitalValue = DigitalValue % 5180;
								fractionPart = DigitalValue * 10 / 518;
							}
							SensorValue = new IntegerFraction((int)intPart, (int)fractionPart).ToFloat();

							if (deviceInfo != null)
							{
								SensorValue = System.Convert.ToDouble(CalibrationInfo.Calibrate(System.Convert.ToDecimal(SensorValue)));
							}
							break;

						case SensorTypeEnum.Voltage0_50mV:
							if (WithSensorOffset)
								SensorValue = ((float)DigitalValue - SystemSensorInfoList[SensorTypeEnum.Voltage0_50mV].SystemOffset) * SystemSensorInfoList[SensorTypeEnum.Voltage0_50mV].SystemGain;
							else
								SensorValue = ((float)DigitalValue) * SystemSensorInfoList[SensorTypeEnum.Voltage0_50mV].SystemGain;
							// Outside calibration mode the reading is capped at 55, so calibration
							// can still see raw overshoot.
							if (!InCalibrationMode && SensorValue > 55.0) SensorValue = 55.0;

							break;

						case SensorTypeEnum.PicoLiteTemperature:
						case SensorTypeEnum.PicoLite2Temperature:
							// Half-unit steps from -40. For example, a reading of 130 gives 25.0.
							SensorValue = DigitalValue * 0.5 - 40;
							break;

						case SensorTypeEnum.Current4_20mA_MicroLiteII:
							if (deviceInfo != null && deviceInfo.FirmwareVersion >= 1.01f)
							{

								decimal mA = (((decimal)DigitalValue - 32768) / 32768 * (decimal)1.024 + (decimal)1.024) / 0.0806M;
								SensorValue = Convert.ToDouble(CalibrationInfo.Calibrate(mA));
							}
							else
							{

								// Convert.ToUInt16 throws OverflowException for readings above
								// 65535.
								int DigitalValue2 = Convert.ToUInt16(DigitalValue);
								if (DigitalValue2 < 1)
								{
									intPart = 0f; fractionPart = 0f;
								}
								else
								{
									intPart = DigitalValue2 / 2572;
									DigitalValue2 = DigitalValue2 % 2572;
									fractionPart = DigitalValue2 * 20 / 514;
									if (fractionPart > 100) Console.Write("Fraction over 100");
								}

								SensorValue = new IntegerFraction((int)intPart, (int)fractionPart).ToFloat();
							}
							break;

						case SensorTypeEnum.Current4_20mA_EC8xx:

							// Readings under 187 give zero. For example, 1000 gives 1000/187 = 5
							// and remainder 65, then 6500/187 = 34, so the value is 5.34.
							if (DigitalValue < 187)
							{
								intPart = 0f; fractionPart = 0f;
							}
							else
							{
								intPart = DigitalValue / 187;
								DigitalValue = DigitalValue % 187;
								fractionPart = (DigitalValue * 100) / 187;
							}

							SensorValue = intPart + fractionPart / 100f;
							break;

						case SensorTypeEnum.Current4_20mA_EC8xx_16Bit:
							// After removing the 44-count base, the quotient and the remainder
							// fraction combine. For example, 3100 becomes 3056, then 3056/2996 = 1
							// and remainder 60, then 600/299 = 2, giving 1 + 2/100 = 1.02.
							if (DigitalValue < 45)
							{
								intPart = 0f; fractionPart = 0f;
							}
							else
							{
								DigitalValue -= 44;
								intPart = DigitalValue / 2996;
								DigitalValue = DigitalValue % 2996;
								fractionPart = DigitalValue * 10 / 299;
							}
							SensorValue = intPart + (fractionPart / 100f);
							if (deviceInfo != null)
							{
								SensorValue = System.Convert.ToDouble(CalibrationInfo.Calibrate(System.Convert.ToDecimal(SensorValue)));
							}
							break;

						case SensorTypeEnum.Current4_20mA:
							if (WithSensorOffset)
								SensorValue = ((float)DigitalValue - SystemSensorInfoList[SensorTypeEnum.Current4_20mA].SystemOffset) * SystemSensorInfoList[SensorTypeEnum.Current4_20mA].SystemGain;
							else
								SensorValue = (float)DigitalValue * SystemSensorInfoList[SensorTypeEnum.Current4_20mA].SystemGain;
							// Outside calibration mode the reading is capped at 24.
							if (!InCalibrationMode && SensorValue > 24.0) SensorValue = 24.0;
							break;

						case SensorTypeEnum.TemperaturePT_100:
							if (DigitalValue > PT100Dig[PT100Dig.Length - 1])
								DigitalValue = System.Convert.ToUInt16(PT100Dig[PT100Dig.Length - 1]);
							if (DigitalValue < PT100Dig[0])
								DigitalValue = System.Convert.ToUInt16(PT100Dig[0]);

							tempDigitalValue = FindDigitalValuePositionInArray(PT100Dig, System.Convert.ToUInt16(DigitalValue));

							if (DigitalValue >= PT100ZERO)
								SensorValue = 100d * (tempDigitalValue - 20) + (DigitalValue - PT100Dig[tempDigitalValue]) * 1.0 * PT100Mul[tempDigitalValue] / PT100DIV;
							else
								SensorValue = 100d * (tempDigitalValue + 1 - 20) - (PT100Dig[tempDigitalValue + 1] - DigitalValue) * 1.0 * PT100Mul[tempDigitalValue] / PT100DIV;

							SensorValue = SensorValue / 10.0;

							break;

						case SensorTypeEnum.TCJ:
							if (DigitalValue > TCJDig[TCJDig.Length - 1])
								DigitalValue = System.Convert.ToUInt16(TCJDig[TCJDig.Length - 1]);
							if (DigitalValue < TCJDig[0])
								DigitalValue = System.Convert.ToUInt16(TCJDig[0]);

							tempDigitalValue = FindDigitalValuePositionInArray(TCJDig, System.Convert.ToUInt16(DigitalValue));

							// The thermocouple tables use the same interpolation as PT100, but J
							// and K results are capped at 1010.
							if (DigitalValue >= TCJZERO)
								SensorValue = 100d * (tempDigitalValue - 20) + (DigitalValue - TCJDig[tempDigitalValue]) * 1.0 * TCJMul[tempDigitalValue] / TCJDIV;
							else
								SensorValue = 100d * (tempDigitalValue + 1 - 20) - (TCJDig[tempDigitalValue + 1] - DigitalValue) * 1.0 * TCJMul[tempDigitalValue] / TCJDIV;

							SensorValue = SensorValue / 10.0;
							if ((SensorValue > 1010)) SensorValue = 1010.0;
							break;

						case SensorTypeEnum.TCK:
							if (DigitalValue > TCKDig[TCKDig.Length - 1])
								DigitalValue = System.Convert.ToUInt16(TCKDig[TCKDig.Length - 1]);
							if (DigitalValue < TCKDig[0])
								DigitalValue = System.Convert.ToUInt16(TCKDig[0]);

							tempDigitalValue = FindDigitalValuePositionInArray(TCKDig, System.Convert.ToUInt16(DigitalValue));

							if (DigitalValue >= TCKZERO)
								SensorValue = 100d * (tempDigitalValue - 20) + (DigitalValue - TCKDig[tempDigitalValue]) * 1.0 * TCKMul[tempDigitalValue] / TCKDIV;
							else
								SensorValue = 100d * (tempDigitalValue + 1 - 20) - (TCKDig[tempDigitalValue + 1] - DigitalValue) * 1.0 * TCKMul[tempDigitalValue] / TCKDIV;

							SensorValue = SensorValue / 10.0;
							if ((SensorValue > 1010)) SensorValue = 1010.0;
							break;

						case SensorTypeEnum.TCT:
							if (DigitalValue > TCTDig[TCTDig.Length - 1])
								DigitalValue = System.Convert.ToUInt16(TCTDig[TCTDig.Length - 1]);
							if (DigitalValue < TCTDig[0])
								DigitalValue = System.Convert.ToUInt16(TCTDig[0]);

							tempDigitalValue = FindDigitalValuePositionInArray(TCTDig, System.Convert.ToUInt16(DigitalValue));

							if (DigitalValue >= TCTZERO)
								SensorValue = 100d * (tempDigitalValue - 20) + (DigitalValue - TCTDig[tempDigitalValue]) * 1.0 * TCTMul[tempDigitalValue] / TCTDIV;
							else
								SensorValue = 100d * (tempDigitalValue + 1 - 20) - (TCTDig[tempDigitalValue + 1] - DigitalValue) * 1.0 * TCTMul[tempDigitalValue] / TCTDIV;

							SensorValue = SensorValue / 10.0;
							break;

						case SensorTypeEnum.ExternalAlarmOutputNormallyOpen:
							// A reading of exactly 10 means the output is active: 1 for
							// normally-open, 0 for normally-close. Any other reading gives the
							// opposite.
							if (DigitalValue == 10)
								SensorValue = 1;
							else
								SensorValue = 0;
							break;
						case SensorTypeEnum.ExternalAlarmOutputNormallyClose:
							if (DigitalValue == 10)
								SensorValue = 0;
							else
								SensorValue = 1;
							break;

						// Frequency, pulse, contact and unknown types pass the count through
						// unchanged.
						case SensorTypeEnum.Frequency:

							SensorValue = DigitalValue;
							break;

						case SensorTypeEnum.Pulse:
							SensorValue = DigitalValue;
							break;

						case SensorTypeEnum.ExternalNTC10K:
							// NTC types defer to table-based helpers. The 10K path narrows the
							// reading to ushort and throws above 65535.
							SensorValue = GetNTCValueFromDigitalValue(System.Convert.ToUInt16(DigitalValue));
							break;
						case SensorTypeEnum.InternalNTC_EC8xx:
						case SensorTypeEnum.ExternalNTC_EC8xx:
						case SensorTypeEnum.ExternalNTC_MicroLiteII:
						case SensorTypeEnum.InternalNTC_MicroLiteII:
						case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
						case SensorTypeEnum.InternalNTC_EC800_16Bit:
							SensorValue = ConvertMicroXDigitalToTemperature(DigitalValue, SensorType);
							break;

						case SensorTypeEnum.Contact:
							SensorValue = DigitalValue;
							break;

						default:
							SensorValue = DigitalValue;
							break;
					}
				}
			}

			// Min and max are ordered so that swapped limits still clamp correctly. For example,
			// minimum 50 and maximum -40 clamp to the range -40 to 50.
			double sMin = Math.Min(SensorMinimum, SensorMaximum);
			double sMax = Math.Max(SensorMinimum, SensorMaximum);
			// Clamping is skipped in calibration mode, when predefined limits are requested, and
			// on the device-information path. A NaN result becomes the minimum.
			if (!InCalibrationMode && !usePreDefinedMinMax && (deviceInfo == null))
			{
				if ((SensorValue < sMin) || (double.IsNaN(SensorValue))) SensorValue = sMin;
				else if (SensorValue > sMax) SensorValue = sMax;
			}

			return Convert.ToSingle(SensorValue);
		}


		/// <summary>
		/// Get a string if in alarm.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string GetAlarmDelayString(float LastValue)
		{
			// The text comes from AlarmStatus: the high message for High, the low message for Low,
			// and an empty string otherwise.
			string alarmString = string.Empty;
			if (AlarmStatus == AlarmStatusEnum.High)
				alarmString = SettingsFile.BaseSettings.GetString("MSG364");
			else if (AlarmStatus == AlarmStatusEnum.Low)
				alarmString = SettingsFile.BaseSettings.GetString("MSG362");
			return alarmString;
		}

		/// <summary>
		/// Get a string if in alarm.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string GetAlarmString(float LastValue)
		{
			string alarmString = "";
			// An active high warning takes over the high branch. Inside the warning range the
			// alarm message wins if the alarm is also active and reached. With no warning, only
			// the alarm threshold is checked.
			if (ActiveHighWarning)
			{
				//if in high warning state
				if (LastValue >= HighWarningValue)
				{
					if (ActiveHighAlarm && LastValue >= HighAlarmValue)
					{
						alarmString = SettingsFile.BaseSettings.GetString("MSG364");
					}
					else
					{
						alarmString = SettingsFile.BaseSettings.GetString("MSG448");
					}
				}
			}
			else if (ActiveHighAlarm && LastValue >= HighAlarmValue)
			{
				alarmString = SettingsFile.BaseSettings.GetString("MSG364");
			}

			//if low warning
			if (ActiveLowWarning)
			{
				//if in low warning state
				if (LastValue <= LowWarningValue)
				{
					if (ActiveLowAlarm && LastValue <= LowAlarmValue)
					{
						alarmString = SettingsFile.BaseSettings.GetString("MSG362");
					}
					else
					{
						alarmString = SettingsFile.BaseSettings.GetString("MSG449");
					}
				}
			}
			else if (ActiveLowAlarm && LastValue <= LowAlarmValue)
			{
				alarmString = SettingsFile.BaseSettings.GetString("MSG362");
			}

			// The result is empty when no active threshold is crossed.
			return alarmString;
		}


		/// <summary>
		/// Pure fahrenheint sample value array
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public System.Collections.Generic.List<float> GetSmapleValueArrayInFahrenheit()
		{
			// Each sample is converted in order into a new list, leaving SampleValueArray as it
			// is.
			System.Collections.Generic.List<float> values = new System.Collections.Generic.List<float>();
			for (int i = 0; i < SampleValueArray.Count; i++)
			{
				values.Add(TemperatureConverter.CelsiusToFahrenheit(SampleValueArray[i]));
			}
			return values;
		}

		/// <summary>
		/// Used to get digital offset
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public short GetDigitalOffsetValue(float OffsetValue, float LastSampleValue)
		{
            // The debug trace fires only when debug messages are enabled and a handler is
            // attached.
            if (SettingsFile.BaseSettings.PrintDEBUGMessages && (InfoMessageEvent != null))
                InfoMessageEvent(this, new InfoMessageEventArgs("===== Calibrating - GetDigitalOffsetValue LastSampleValue = " + LastSampleValue.ToString(), false));

			int indexNo;
			uint tempUInt;
			uint MaxValue;
			int MinValue;
			int Distance;
			int Divider;
			int DigitalOffset;
			ushort[] tempArray;
			float inverseFactor = 1.0f;
			bool reverse;

			// The last reading is mapped back to digital counts so its position in the lookup
			// table can be found.
			tempUInt = GetDigitalValueFromSensorValue(LastSampleValue, true, false);

			// Each table-based type selects its table and a divider, where 10 matches the tenths
			// scale of the thermocouple and PT100 interpolation. The 16-bit external NTC also
			// scales the spacing by inverseFactor.
			switch (SensorType)
			{
				case SensorTypeEnum.MiniDataNet1SensorOnly:
					Divider = 10;
					tempArray = PT100Dig;
					reverse = false;
					break;

				case SensorTypeEnum.TemperaturePT_100:
					Divider = 10;
					tempArray = PT100Dig;
					reverse = false;
					break;

				case SensorTypeEnum.TCJ:
					Divider = 10;
					tempArray = TCJDig;
					reverse = false;
					break;

				case SensorTypeEnum.TCK:
					Divider = 10;
					tempArray = TCKDig;
					reverse = false;
					break;

				case SensorTypeEnum.TCT:
					Divider = 10;
					tempArray = TCTDig;
					reverse = false;
					break;

				case SensorTypeEnum.ExternalNTC10K:
					Divider = 1;
					tempArray = Table_ADC_Val_16BIT;
					reverse = false;
					break;

				case SensorTypeEnum.InternalNTC_MicroLiteII:
					Divider = 1;
					tempArray = Table_Int_NTC_MLII;
					reverse = false;
					break;

				case SensorTypeEnum.InternalNTC_EC8xx:
					Divider = 1;
					tempArray = Table_Int_NTC_EC8xx;
					reverse = false;
					break;

				case SensorTypeEnum.ExternalNTC_EC8xx:
					Divider = 1;
					tempArray = Table_Ext_NTC_EC8xx;
					reverse = false;
					break;
				case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
					Divider = 1;
					tempArray = Table_Ext_NTC_EC8xx_16Bit;
					reverse = false;
					inverseFactor = 1.6129032f;
					break;

				case SensorTypeEnum.ExternalNTC_MicroLiteII:
					Divider = 1;
					tempArray = Table_Ext_NTC_MLII;
					reverse = false;
					break;

				case SensorTypeEnum.InternalHumidity:
					// Humidity has no table. The offset is the difference between the digital
					// values for the shifted reading and for the unshifted one.
					return (short)(GetDigitalValueFromSensorValue(LastSampleValue + OffsetValue, true, false) - tempUInt);

				default:
					// Types not listed get a zero offset.
					return 0;
			}

			if (reverse)
				indexNo = ReverseFindDigitalValuePositionInArray(tempArray, tempUInt);
			else
				indexNo = FindDigitalValuePositionInArray(tempArray, tempUInt);

			// At the last table entry there is no following entry, so the spacing is measured to
			// the previous one instead.
			if (indexNo == tempArray.Length - 1)
			{
				MaxValue = tempArray[indexNo];
				MinValue = tempArray[indexNo - 1];
				Distance = Math.Abs(MinValue - System.Convert.ToInt32(MaxValue));
			}
			else
			{
				MaxValue = tempArray[indexNo];
				MinValue = tempArray[indexNo + 1];
				Distance = Math.Abs(MinValue - System.Convert.ToInt32(MaxValue));
			}
			// The offset scales the local count spacing per table step and truncates toward zero.
			// For example, a spacing of 40, an offset of 2.5 and a divider of 10 give 40*1*2.5/10
			// = 10 counts.
			DigitalOffset = (int)(Distance * inverseFactor * OffsetValue / Divider);
			return (short)(DigitalOffset);

		}

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public short GetDigitalOffsetValue(float OffsetValue) {

            // The offset is measured at the most recent sample returned by GetLastSample.
            return(GetDigitalOffsetValue(OffsetValue, GetLastSample()) );
        }


    }
}
