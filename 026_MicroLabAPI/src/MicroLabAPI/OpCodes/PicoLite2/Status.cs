/*
 * Parses the PicoLite2 status acknowledgement into the Setup fields it inherits, and builds a
 * request that holds only the status send opcode. ParseAck reads a fixed layout, and each Populate
 * step consumes its bytes and advances a shared ParsePosition. The call order and the fixed skips
 * therefore define every byte offset, and moving one step shifts all later fields. Several steps
 * also write results onto deviceInfo, its sensor list and its calibration opcodes.
 * PopulateTimerStatus depends on CurrentTime having been parsed earlier in the same pass.
 */
using DataNetBase.Devices;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using static MicroLabAPI.Devices.DeviceTypes;
using MicroLabAPI.Definitions.EC8xx;
using MicroLabAPI.OpCodes.Generic;
using AuxiliaryLibrary.MathLib;
using System;

namespace MicroLabAPI.OpCodes.PicoLite2
{
    [Serializable]
    public class Status : Setup
    {
        public Status(MicroXDevice deviceInfo)
            : base(deviceInfo)
        {
            // The timer time stays invalid until a status reply carries a live timer.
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
            // The base result is returned either way; fields are only filled when VerifyAck
            // passes.
            bool success = base.ParseAck(ref data);

            int ParsePosition = deviceInfo.StartByte;

            if (VerifyAck(ref ParsePosition))
            {
                UnitRequiresSetup = false;                                      // At least a Status Op-Code was safely received
                PopulateStatus(ref ParsePosition);
                PopulateTime(ref ParsePosition);
                FWRevision = InReport[ParsePosition++];
                PopulateUTC(ref ParsePosition);
                PopulateInterval(ref ParsePosition);
                PopulateAlarms(ref ParsePosition);                              // Moves ParsePosition 2 spaces ...
                ParsePosition += 3;                                             // ... And 3 more
                PopulateBatteryLevel(ref ParsePosition);
                PopulateCycleCompleted(ref ParsePosition);
                PopulateTimerStatus(ref ParsePosition);
                PopulatePushRunDelay(ref ParsePosition);
                // Skips the three bytes between the push-run delay and the device type byte.
                ParsePosition += 3;
                DeviceType = (Enums)InReport[ParsePosition++];
                PopulateFirmwareVersion(ref ParsePosition);
                // The byte read above only advances the position; DeviceType ends as PicoLite2
                // whatever that byte held.
                DeviceType = Enums.PicoLite2;
                PCBVersion = InReport[ParsePosition++];
                PopulateSerialNumber(ref ParsePosition);
                PopulateGainOffset(ref ParsePosition);
                // The comment is the last field, CommentLength bytes long.
                PopulateStringIn(ref ParsePosition, MicroLogDevice.CommentLength, ref _Comment);
                InternalTemperatureSensorActive = true;                         // Only works on the Pico Lite2

                // Listeners are raised only after every field has been filled.
                OnStatusArrived(this);
            }

            return (success);
        }

        protected override void PopulateReport()
        {
            OpCode.InitializeArray(ref OutReport);
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
        }

        protected override void PopulateStatus(ref int Index)
        {
            // Bits 0 to 6 each set one flag, e.g. 0x05 sets RunMode and PushRun and clears the
            // other five.
            RunMode = Convert.ToBoolean((InReport[Index] & (0x01)) >> 0);
            CyclicMode = Convert.ToBoolean((InReport[Index] & (0x02)) >> 1);
            PushRun = Convert.ToBoolean((InReport[Index] & (0x04)) >> 2);
            Fahrenheit = Convert.ToBoolean((InReport[Index] & (0x08)) >> 3);
            BoomerangActive = Convert.ToBoolean((InReport[Index] & (0x10)) >> 4);
            StopOnKeyPress = Convert.ToBoolean((InReport[Index] & (0x20)) >> 5);
            TimeDifference = Convert.ToBoolean((InReport[Index] & (0x40)) >> 6);

            // TimerRunEnabled is decided later by PopulateTimerStatus, and StopOnDisconnect is not
            // carried in this reply, so both start cleared.
            TimerRunEnabled = false;
            StopOnDisconnect = false;

            Index++;
        }

        protected override void PopulateTime(ref int Index)
        {
            // Parse advances Index past the time field.
            CurrentTime.Parse(InReport, ref Index);

            try
            {
                // The converted value is discarded. A time that cannot be converted is only
                // written to the console, and parsing carries on.
                CurrentTime.ToDateTime();
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        protected override void PopulateLCDnLEDConfiguration(ref int Index)
        {
            byte BitShift = 3;
            // Bits 0 to 2 give the red configuration and bit 3 the blink flag. Bit 4 is kept
            // unshifted, so the green value is 0x00 or 0x10.
            RedLEDConfiguration = (Setup.RedLEDConfigurationEnum)((byte)(InReport[Index] & (0x07)));
            RedLEDBlinkOnNormalized = Convert.ToBoolean((byte)((InReport[Index] & (0x08)) >> BitShift));
            GreenLEDConfiguration = (Setup.GreenLEDConfigurationEnum)((byte)(InReport[Index] & (0x10)));
            Index++;
        }

        protected override void PopulateExternalSensorStatus(ref int Index)
        {
            // The low nibble is the type. The high nibble is masked but not shifted, so 0x32 gives
            // type 2, unit 0x30, and an active sensor; type 0 leaves the sensor inactive.
            ExternalSensorType = (ExternalSensorTypeEnum)((InReport[Index] & (0x0F)) >> 0);
            ExternalSensorUnitCode = (ExternalSensorUnitEnum)((InReport[Index] & (0xF0)) >> 0);
            ExternalSensorActive = (uint)ExternalSensorType > 0;
            Index++;
        }

        protected override void PopulateInterval(ref int Index)
        {
            // Little-endian count scaled by IntervalUnits, e.g. bytes 0x3C 0x00 give 60 units.
            Interval = InReport[Index++];
            Interval += (ushort)(InReport[Index++] << 8);
            Interval *= ((PicoLiteDevice)deviceInfo).IntervalUnits;
        }

        protected void PopulateUTC(ref int Index)
        {
            // Also copied onto deviceInfo.
            UTC = InReport[Index++];
            deviceInfo.UTC = UTC;
        }

        protected override void PopulateAlarms(ref int Index)
        {
            // The internal temperature sensor sits at sensor index 0.
            PopulateAlarmsAux(ref Index, ref InternalTemperatureAlarm, 0, true);
        }

        protected void PopulateAlarmsAux(ref int index, ref Alarm alarmValue, int sensorIndex, bool isTemperatureSensor)
        {
            alarmValue.Fahrenheit = false;
            alarmValue.TemperatureSensor = isTemperatureSensor;

            // High limit byte first, then low. Each raw byte is turned into a sensor value by that
            // sensor's info.
            alarmValue.High = (IntegerFraction)deviceInfo.SensorInfoList[sensorIndex].GetSensorValueFromDigitalValue((uint)InReport[index++], true, false);
            alarmValue.Low = (IntegerFraction)deviceInfo.SensorInfoList[sensorIndex].GetSensorValueFromDigitalValue((uint)InReport[index++], true, false);

            var sensorMinimum = deviceInfo.SensorInfoList[sensorIndex].SensorMinimum;
            var sensorMaximum = deviceInfo.SensorInfoList[sensorIndex].SensorMaximum;
            float correctedLow = alarmValue.CorrectedLow.ToFloat();
            float correctedHigh = alarmValue.CorrectedHigh.ToFloat();

            // The alarm is on only when the corrected limits lie inside the sensor range, low is
            // below high, and they do not cover the whole range. With a -40 to 85 range, limits
            // -40 and 85 leave it off, while 0 and 30 turn it on.
            alarmValue.Active = correctedLow >= sensorMinimum &&
                                    correctedHigh <= sensorMaximum &&
                                    correctedHigh - correctedLow != sensorMaximum - sensorMinimum &&
                                    correctedLow < correctedHigh;

            // The uncorrected High and Low are written back to the sensor list.
            deviceInfo.SensorInfoList[sensorIndex].HighAlarmValue = alarmValue.High.ToFloat();
            deviceInfo.SensorInfoList[sensorIndex].LowAlarmValue = alarmValue.Low.ToFloat();
        }

        protected void PopulateSerialNumber(ref int Index)
        {
            PopulateStringIn(ref Index, MicroLogDevice.SNLength, ref _SN);
            // An all-question-mark serial marks the flash as erased. This runs before the numeric
            // test below replaces that value.
            if (_SN.Equals("????????"))
            {
                ((PicoLiteIIDevice)deviceInfo).IsFlashErased = true;
            }
            else
            {
                ((PicoLiteIIDevice)deviceInfo).IsFlashErased = false;
            }
            try
            {
                // Any serial that is not a valid unsigned 32-bit number, the erased marker
                // included, becomes "0".
                Convert.ToUInt32(_SN);
            }
            catch
            {
                _SN = "0";
            }
        }

        protected override void PopulateFirmwareVersion(ref int Index)
        {
            IntegerFraction FWVersion = new IntegerFraction();
            // One byte for the integer part and one for the fractional part, combined by
            // IntegerFraction. The result is stored here and on deviceInfo.
            FWVersion.IntegerPart = Convert.ToInt16(InReport[Index++]);
            FWVersion.FractionalPartBaseMinus2 = Convert.ToUInt16(InReport[Index++]);
            FirmwareVersion = FWVersion.ToFloat();
            deviceInfo.FirmwareVersion = FirmwareVersion;
        }

        protected override void PopulatePushRunDelay(ref int Index)
        {
            PushRunDelay = InReport[Index++];
            // Little-endian 16-bit value.
            PushRunDelay += (ushort)(InReport[Index++] << 8);
        }

        protected override void PopulateTimerStatus(ref int Index)
        {
            // Layout is four bytes of seconds, then an enable byte at offset 4 that must equal
            // 0x01.
            TimerRunEnabled = InReport[Index + 4] == 0x01;
            try
            {
                if (TimerRunEnabled)
                {
                    // BitConverter reads in machine byte order, which is little-endian on common
                    // platforms.
                    Int32 TimerRunSeconds = BitConverter.ToInt32(InReport, Index);
                    deviceInfo.Log("[Status] Timer run set for: " + TimerRunSeconds.ToString() + " seconds [" + InReport[Index].ToString("X") + ", " + InReport[Index + 1].ToString("X") + ", " + InReport[Index + 2].ToString("X") + ", " + InReport[Index + 3].ToString("X") + "]");
                    TimeSpan t = TimeSpan.FromSeconds(TimerRunSeconds);
                    // The timer end is CurrentTime plus the seconds, e.g. 3600 gives one hour
                    // after the device time. An end already before the local clock counts as
                    // expired.
                    TimerRunTime = new Time(CurrentTime.ToDateTime().AddSeconds(t.TotalSeconds));
                    if (TimerRunTime.ToDateTime() < DateTime.Now)   // Timer expired
                    {
                        throw new Exception("Timer expired");
                    }
                }
                else
                {
                    // The disabled case, the expired case and any conversion failure all land in
                    // the catch, which clears the timer and disables it.
                    throw new Exception("Timer run disabled");
                }
            }
            catch (Exception)
            {
                TimerRunTime = new Time();
                TimerRunEnabled = false;
            }
            // Always advances 5 bytes, whichever branch ran.
            Index = Index + 5;
        }

        protected override void PopulateBatteryLevel(ref int Index)
        {
            // Two big-endian 16-bit values: a reference low voltage, then the measured voltage.
            decimal lowVoltage = ((InReport[Index] << 8) + InReport[Index + 1]);
            Index = Index + 2;
            decimal voltage = ((InReport[Index] << 8) + InReport[Index + 1]);
            Index = Index + 2;
            // Linear map of the ratio, e.g. a voltage/lowVoltage of 0.2 gives 284.876 - 233.33 =
            // 51.546, stored as 51.
            decimal batteryLevel = ((voltage / lowVoltage) * (decimal)1424.38) - (decimal)233.33;

            // Devices whose serial number is in this list get a 5% increase before clamping.
            if (Array.IndexOf(new uint[]
                                {
                                    24051151,
                                    24051152,
                                    24051166,
                                    24051171,
                                    24051174,
                                    24051177,
                                    24051179,
                                    24051180,
                                    24051182,
                                    24051191,
                                    24051196,
                                    24051197,
                                    24051198,
                                    24051199,
                                    24051211,
                                    24051224,
                                    24051227,
                                    24051229,
                                    24051230,
                                    24051231,
                                    24051252,
                                    24051263,
                                    24051266,
                                    24051271,
                                    24051277,
                                    24051280,
                                    24051283,
                                    24051287,
                                    24051293,
                                    24051299,
                                    24051210
                                }, deviceInfo.SerialNumber) >= 0)
            {
                batteryLevel *= (decimal)1.05;
            }

            // Clamped to 0..100, then the fraction is dropped by the byte cast.
            if (batteryLevel > 100)
            {
                batteryLevel = 100;
            }
            else if (batteryLevel < 0)
            {
                batteryLevel = 0;
            }

            BatteryLevel = (byte)(batteryLevel);
        }

        protected override void PopulateGainOffset(ref int Index)
        {
            //No Internal Calibration available on this device
            deviceInfo.OpCodes.Setup.IncludeCalibration = false;
            // Gain is big-endian unsigned, e.g. 0x01 0x2C gives 300. The offset is built the same
            // way into a signed short, with its low byte added unsigned.
            deviceInfo.OpCodes.GetCalibration.InternalTemperatureGain = (ushort)(InReport[Index++] << 8);
            deviceInfo.OpCodes.GetCalibration.InternalTemperatureGain += InReport[Index++];
            deviceInfo.OpCodes.GetCalibration.InternalTemperatureOffset = (short)(InReport[Index++] << 8);
            deviceInfo.OpCodes.GetCalibration.InternalTemperatureOffset += InReport[Index++];
        }

        private void PopulateCycleCompleted(ref int Index)
        {
            // Only the marker 0xAA sets MemoryFull; any other value clears it.
            MemoryFull = InReport[Index++] == 0xAA;
        }
    }
}
