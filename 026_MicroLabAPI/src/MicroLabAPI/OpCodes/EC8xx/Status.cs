/*
 * Parses the logger's status reply into the setup fields it inherits from Setup, and sends the
 * status request itself, which is just the opcode. ParseAck walks one shared index through the
 * reply, and each Populate step consumes its bytes and advances that index, so the calls must stay
 * in the reply's byte order. Several steps also write outside this object: the device time goes to
 * the Download command, and alarm limits and firmware version go to the device. The serial number
 * is kept on the Status2 command, not here.
 */
using System;
using DataNetBase.Sensors;
using MicroLabAPI.Definitions.EC8xx;
using MicroLabAPI.Devices;
using DataNetBase.Defintions;
using AuxiliaryLibrary.MathLib;
using static MicroLabAPI.Devices.DeviceTypes;
using MicroLabAPI.OpCodes.Generic;

namespace MicroLabAPI.OpCodes.EC8xx
{
	/// <summary>
	/// Status Reply
	/// </summary>
	[Serializable]
	public class Status : Setup
	{
		/// <summary>
		/// Reads and writes go straight to Status2, so both commands always report the same serial
		/// number.
		/// </summary>
		public override string SN
		{
			set { deviceInfo.OpCodes.Status2.SN = value; }
			get { return deviceInfo.OpCodes.Status2.SN; }
		}
		public Status(MicroXDevice deviceInfo)
			: base(deviceInfo)
		{
			// The timer starts invalidated until a reply supplies one.
			TimerRunTime = new Time();
			TimerRunTime.Invalidate();
		}
		protected override void InitializeOpCodeSend()
		{
			OpCodeSend = OpCodes.Send.Status;
		}
		protected override void InitializeOpCodeAck()
		{
			OpCodeAck = OpCodes.Ack.Status;
		}
		public override bool ParseAck(ref byte[] data)
		{
			bool verified;
			verified = base.ParseAck(ref data);

			var index = OpCodes.StartByte;

			if (VerifyAck(ref index))
			{
				UnitRequiresSetup = false;
				PopulateStatus(ref index);
				PopulateTime(ref index);
				PopulateExternalSensorStatus(ref index);
				PopulateLCDnLEDConfiguration(ref index);
				PopulateInterval(ref index);
				PopulateAlarms(ref index);
				PopulateUTC(ref index);
				PopulateAlarmInfo(ref index);
				// The device-type byte sits between the alarm info and the firmware version in the
				// reply.
				DeviceType = (MicroLabAPI.Devices.DeviceTypes.Enums)InReport[index++];
				PopulateFirmwareVersion(ref index);


				PCBAssembly = InReport[index++];

				PopulateBatteryLevel(ref index);
				PopulateTimerStatus(ref index);
				
				// This runs after PopulateAlarms, so its flag bits replace the Active values that
				// PopulateAlarmsAux computed from the limits.
				PopulateSetup2(ref index);

				PopulateFirmwareVersion2(ref index);

				// On firmware 0.53 and below, the bit read as BoomerangActive selects the memory
				// size instead: set gives K32000, clear gives K8000. Boomerang is then reported as
				// off.
				if (FirmwareVersion <= 0.53)
				{
					MemorySize = BoomerangActive ? MemorySizeEnum.K32000 : MemorySizeEnum.K8000;
					BoomerangActive = false;
				}
			}
			return verified;
		}

		protected override void PopulateReport()
		{
			// A status request carries no payload, only the opcode.
			OpCode.InitializeArray(ref OutReport);
			var index = OpCodes.StartByte;
			PopulateOpCodeSend(ref index);
		}
		protected override void PopulateStatus(ref int Index)
		{
			RunMode = Convert.ToBoolean(InReport[Index] & 0x01);
			CyclicMode = Convert.ToBoolean(InReport[Index] & 0x02);
			PushRun = Convert.ToBoolean(InReport[Index] & 0x04);
			Fahrenheit = Convert.ToBoolean(InReport[Index] & 0x08);
			StopOnKeyPress = Convert.ToBoolean(InReport[Index] & 0x10);
			TestMode = Convert.ToBoolean(InReport[Index] & 0x20);
			StopOnDisconnect = Convert.ToBoolean(InReport[Index] & 0x40);
			BoomerangActive = Convert.ToBoolean(InReport[Index] & 0x80);
			Index++;
			
			InternalTemperatureSensorActive = Convert.ToBoolean(InReport[Index] & 0x01);
			InternalHumiditySensorActive = Convert.ToBoolean(InReport[Index] & 0x02);
			DisplayDewPoint = Convert.ToBoolean(InReport[Index] & 0x04);
			// Bits 3 to 5 hold the raw average count. For a byte of 0x18, (0x18 & 0x38) >> 3 = 3,
			// and the stored value is the absolute difference from getAverageOffset().
			byte Average_Points = Convert.ToByte((InReport[Index] & 0x38) >> 3);
			AveragePoints = Convert.ToByte(Math.Abs(Average_Points - getAverageOffset()));
			UnitRequiresSetup = Convert.ToBoolean(InReport[Index] & 0x80);
			Index++;
		}


		protected override void PopulateTime(ref int Index)
		{
			// CurrentTime is the host clock. The device clock read next becomes the Download
			// command's start time.
			CurrentTime = Time.Now;

			var time = new Time();
			time.Parse(InReport, ref Index);
			try
			{
				deviceInfo.Log("Status Time:" + time);
				MicroXDevice.WriteToLogFile("Status Time:" + time);
			}
			catch (Exception)
			{
			}
			deviceInfo.OpCodes.Download.StartTimeDate = time;
		}


		protected override void PopulateLCDnLEDConfiguration(ref int Index)
		{
			const byte startBit = 4;
			//LCD configuration mode
			LCDConfiguration = (LCDConfigurationEnum)(InReport[Index] & 0x0F);

			//Led blink on internalTemperatureAlarm alarm
			LEDBlinkOnInternalTemperatureAlarm = Convert.ToBoolean((InReport[Index] & 0x10) >> startBit);

			//Led blink on internal humidity alarm
			LEDBlinkOnInternalHumidityAlarm = Convert.ToBoolean((InReport[Index] & 0x20) >> startBit + 1);

			 //Led blink on external probe alarm
			LEDBlinkOnExternalSensorAlarm = Convert.ToBoolean((InReport[Index] & 0x40) >> startBit + 2);

			//Red Led blink on Normalized
			RedLEDBlinkOnNormalized = Convert.ToBoolean((InReport[Index] & 0x80) >> startBit + 3);
			Index++;
		}
		protected override void PopulateExternalSensorStatus(ref int Index)
		{
			//External probe configuration

			ExternalSensorType = (ExternalSensorTypeEnum)(InReport[Index] & 0x0F);
			// The unit code is bits 4 to 6, as Setup writes it.
			ExternalSensorUnitCode = (ExternalSensorUnitEnum)((InReport[Index] & 0b01110000) >> 4);
			UserDefined = Convert.ToBoolean(InReport[Index] & 0x80);
			ExternalSensorActive=ExternalSensorType != ExternalSensorTypeEnum.None;
			

			Index++;
		}
		protected override void PopulateInterval(ref int Index)
		{
			// Little-endian: bytes 0x3C 0x00 give an interval of 60.
			Interval = InReport[Index++];
			Interval += (ushort)(InReport[Index++] << 8);
		}

		protected void PopulateUTC(ref int Index)
		{
			UTC = InReport[Index++];
		}

		protected override void PopulateAlarms(ref int Index)
		{
			// Each alarm takes six bytes: high limit, then low limit, each a 16-bit integer part
			// followed by one fraction byte. Dew point shares sensor index 0 with internal
			// temperature.
			PopulateAlarmsAux(ref Index, ref InternalTemperatureAlarm, 0,true);
			PopulateAlarmsAux(ref Index, ref InternalHumidityAlarm, 1);
			PopulateAlarmsAux(ref Index, ref DewPointAlarm, 0, true);
			PopulateAlarmsAux(ref Index, ref ExternalSensorAlarm, 2, IsExternalSensorTemperature);
		}

		protected override void PopulateAlarmsAux(ref int index, ref Alarm alarmValue, int sensorIndex)
		{
			PopulateAlarmsAux(ref index, ref alarmValue, sensorIndex, false);
		}

		protected void PopulateAlarmsAux(ref int index, ref Alarm alarmValue, int sensorIndex, bool isTemperatureSensor)
		{
			alarmValue.Fahrenheit = Fahrenheit;
			alarmValue.TemperatureSensor = isTemperatureSensor;
			// BitConverter reads the two bytes in host byte order. A pair that IntegerFraction
			// rejects falls back to a default value.
			var integerPart = BitConverter.ToInt16(InReport, index);
			index += 2;
			var fractionPart = Convert.ToUInt16(InReport[index++]);
			try
			{
				alarmValue.High = new IntegerFraction(integerPart, fractionPart);
			}
			catch (Exception)
			{
				alarmValue.High = new IntegerFraction();
			}

			integerPart = BitConverter.ToInt16(InReport, index);
			index += 2;
			fractionPart = Convert.ToUInt16(InReport[index++]);
			try
			{
				alarmValue.Low = new IntegerFraction(integerPart, fractionPart);
			}
			catch (Exception)
			{
				alarmValue.Low = new IntegerFraction();
			}
			if (deviceInfo.Ready)
			{
				// Only when the device is Ready: the alarm counts as active if the corrected
				// limits lie within the sensor's range and low is below high.
				alarmValue.Active = alarmValue.CorrectedLow.ToFloat() >= deviceInfo.SensorInfoList[sensorIndex].SensorMinimum &&
					alarmValue.CorrectedHigh.ToFloat() <= deviceInfo.SensorInfoList[sensorIndex].SensorMaximum &&
					alarmValue.CorrectedLow.ToFloat() < alarmValue.CorrectedHigh.ToFloat();
			}
			deviceInfo.SensorInfoList[sensorIndex].HighAlarmValue = alarmValue.High.ToFloat();
			deviceInfo.SensorInfoList[sensorIndex].LowAlarmValue = alarmValue.Low.ToFloat();
		}


		protected override void PopulateSetup2(ref int Index)
		{
			ShowMinMax = Convert.ToBoolean(InReport[Index] & 0x01);
			ShowPast24HMinMax = Convert.ToBoolean(InReport[Index] & 0x02);
			DeepSleepMode = Convert.ToBoolean(InReport[Index] & 0x04);
			InternalTemperatureAlarm.Active = Convert.ToBoolean(InReport[Index] & 0x08);
			InternalHumidityAlarm.Active = Convert.ToBoolean(InReport[Index] & 0x10);
			ExternalSensorAlarm.Active = Convert.ToBoolean(InReport[Index] & 0x20);
			DewPointAlarm.Active = Convert.ToBoolean(InReport[Index] & 0x40);
			EnableLEDOnAlarm = Convert.ToBoolean(InReport[Index] & 0x80);
			Index++;
		}
		protected void PopulateFirmwareVersion2(ref int Index)
		{
			// These fields exist only from firmware 1.0 on. Three bytes fill a zeroed four-byte
			// buffer, so 01 02 03 gives 0x030201. The index still skips four bytes.
			if (FirmwareVersion >= 1)
			{
				PCBVersion = InReport[Index++];
				FWRevision = InReport[Index++];

				var buffer = new byte[4];
				Array.Copy(InReport, Index, buffer, 0, 3);
				MinimumRequiredFWVersion = BitConverter.ToUInt32(buffer, 0);

				Index += 4;
			}
		}

		protected void PopulateSerialNumber(ref int Index)
		{
			PopulateStringIn(ref Index, MicroLogDevice.SNLength, ref _SN);

			try
			{
				// A serial number that does not parse as a UInt32, including one that overflows,
				// is replaced by "0".
				Convert.ToUInt32(_SN);
			}
			catch
			{
				_SN = "0";
			}
		}
		protected override void PopulateFirmwareVersion(ref int Index)
		{
			var v = new IntegerFraction();
			v.IntegerPart = Convert.ToInt16(InReport[Index++]);
			v.FractionalPartBaseMinus2 = Convert.ToUInt16(InReport[Index++]);
			FirmwareVersion = v.ToFloat();
			deviceInfo.FirmwareVersion = FirmwareVersion;
		}

		protected override void PopulateAlarmInfo(ref int Index)
		{
			// 0xFFFF means no delay and becomes 0. Otherwise the value is big-endian, unlike
			// Interval: 0x01 0x2C gives 300.
			if (InReport[Index] == 0xff && InReport[Index + 1] == 0xff)
			{
				AlarmDelay = 0;
				Index += 2;
				return ;
			}
			AlarmDelay = (ushort)(InReport[Index++] << 8);
			AlarmDelay += InReport[Index++];
		}
		protected override void PopulateTimerStatus(ref int Index)
		{
			var bStatusFilled = true;

			int index = Index;
			// Four zero bytes mean no timer. A timer already in the past is cleared. A timer that
			// fails to parse restores the index, and then, like the no-timer case, skips four
			// bytes.
			if (InReport[Index] != 0 || InReport[Index + 1] != 0 || InReport[Index + 2] != 0 || InReport[Index + 3] != 0)
			{
				try{
					TimerRunEnabled=true;
					TimerRunTime.Parse(InReport, ref Index);
					if (TimerRunTime.ToDateTime() < DateTime.Now)
					{
						TimerRunTime = new Time();
						TimerRunEnabled=false;
					}
					bStatusFilled = false;
				}
				catch(Exception)
				{
					Index = index;
				}
			}
			if (bStatusFilled)
			{
				TimerRunTime = new Time();
				TimerRunEnabled=false;
				Index += 4;
			}
		}

		protected override void PopulateBatteryLevel(ref int Index)
		{
			BatteryLevel = InReport[Index++];
		}

	}
}
