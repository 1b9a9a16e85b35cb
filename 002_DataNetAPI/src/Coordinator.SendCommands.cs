/*
 * Builds command frames for end devices and writes them to the serial port. Most senders start
 * from the header list returned by CreateEndDeviceBasicCommandByteList and return without sending
 * when it is null. They then append payload fields, with 16-bit values sent high byte first, and
 * finish with AddLengthAndCRC followed by SerialPortM.WriteData, so length and CRC always cover
 * the completed payload. Requests that carry no payload are passed whole to
 * SendBasicCommandByteList, while the direct upload and bootload senders write their own opcode
 * and message sequence header. The API protocol version and the device firmware version decide
 * which optional fields appear and how wide some fields are.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO.Ports;
using DataNetBase.Sensors;
using DataNetBase.Devices;

namespace DataNetAPI
{
    // Summary:
    //     Defines a Coordinator object.
    public partial class Coordinator
    {
        /// <summary>
        /// Builds the logger setup frame in this order: header, current time, mode and timing
        /// bytes, sensor states, alarm flag byte, delays, temperature thresholds, humidity
        /// thresholds, comment text padded with spaces, second mode byte and setup signature. For
        /// RunLogger the alarm flags and threshold values in CommandP are first overwritten from
        /// the device's SensorInfoList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendDataLoggerSetupCommand(CommandParameters CommandP)
        {
            try
            {
                List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
                // A null header means there is nothing to send, so the method returns quietly
                // without throwing.
                if (Lb == null)
                {
                    return;
                }
                UInt16 us;
                int i;
                // i selects the SensorInfoList entry used for temperature: DNL808 uses entry 2,
                // every other type uses entry 0. Humidity always comes from entry 1.
                if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                {
                    i = 2;
                }
                else
                {
                    i = 0;
                }
                // The time is taken from the local clock at the moment the frame is built and is
                // handed to DateTime2Hex together with Lb, before any setup field is appended.
                DateTime2Hex(Lb, System.DateTime.Now);
                // Only RunLogger replaces the first header byte with a value chosen by device
                // type. Device types outside the three branches keep the byte as the header
                // builder set it.
                if (CommandP.CommandOpCode == OpCodeEnum.RunLogger)
                {
                    if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
                        CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
                        CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
                        CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
                        CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910 ||
                        CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
                    {
                        Lb[0] = 0x41;
                    }
                    else if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810)
                    {
                        Lb[0] = 0xC1;
                    }
                    else if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                    {
                        Lb[0] = 0xB2;
                    }                    
                    // These copies replace whatever the caller put in CommandP, so RunLogger sends
                    // the alarm settings currently stored for the device. SensorInfoList needs at
                    // least 3 entries for DNL808 and at least 2 for the other types.
                    CommandP.InternalTemperatureActiveHighAlarm = CommandP.DataNetDeviceInfo.SensorInfoList[i].ActiveHighAlarm;
                    CommandP.InternalTemperatureActiveHighWarning = CommandP.DataNetDeviceInfo.SensorInfoList[i].ActiveHighWarning;
                    CommandP.InternalTemperatureActiveLowWarning = CommandP.DataNetDeviceInfo.SensorInfoList[i].ActiveLowWarning;
                    CommandP.InternalTemperatureActiveLowAlarm = CommandP.DataNetDeviceInfo.SensorInfoList[i].ActiveLowAlarm;

                    // Humidity settings are copied for DNL808 too, but later its humidity flag
                    // bits stay clear and its humidity thresholds are sent as zeros.
                    CommandP.InternalHumidityActiveHighAlarm = CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveHighAlarm;
                    CommandP.InternalHumidityActiveHighWarning = CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveHighWarning;
                    CommandP.InternalHumidityActiveLowWarning = CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveLowWarning;
                    CommandP.InternalHumidityActiveLowAlarm = CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveLowAlarm;

                    CommandP.InternalTemperatureHighAlarmValue = CommandP.DataNetDeviceInfo.SensorInfoList[i].HighAlarmValue;
                    CommandP.InternalTemperatureHighWarningValue = CommandP.DataNetDeviceInfo.SensorInfoList[i].HighWarningValue;
                    CommandP.InternalTemperatureLowWarningValue = CommandP.DataNetDeviceInfo.SensorInfoList[i].LowWarningValue;
                    CommandP.InternalTemperatureLowAlarmValue = CommandP.DataNetDeviceInfo.SensorInfoList[i].LowAlarmValue;

                    CommandP.InternalHumidityHighAlarmValue = CommandP.DataNetDeviceInfo.SensorInfoList[1].HighAlarmValue;
                    CommandP.InternalHumidityHighWarningValue = CommandP.DataNetDeviceInfo.SensorInfoList[1].HighWarningValue;
                    CommandP.InternalHumidityLowWarningValue = CommandP.DataNetDeviceInfo.SensorInfoList[1].LowWarningValue;
                    CommandP.InternalHumidityLowAlarmValue = CommandP.DataNetDeviceInfo.SensorInfoList[1].LowAlarmValue;



                }

                Lb.Add(CommandP.DataLoggerMode);
                // Splits the value into a high byte and a low byte. For example, 600 gives 600/256
                // = 2 and 600%256 = 88. Only the low 16 bits survive the byte casts.
                Lb.Add((byte)((int)CommandP.TimeBetweenSamples / 256));
                Lb.Add((byte)((int)CommandP.TimeBetweenSamples % 256));
                Lb.Add((byte)CommandP.NumberOfSamplesBetweenTransmissions);
                Lb.Add((byte)CommandP.NumberOfSamplesToAverage);
                // The temperature and humidity states are added together as integers and sent as a
                // single byte.
                Lb.Add((byte)((int)CommandP.InternalTemperatureState + (int)CommandP.InternalHumidityState));              
                // Flag layout: bits 0 to 3 are temperature high alarm, high warning, low warning
                // and low alarm, and bits 4 to 7 are the same four flags for humidity. For
                // example, a temperature high alarm together with a humidity low alarm gives 0x01
                // + 0x80 = 0x81.
                byte b = 0;               
                if (CommandP.InternalTemperatureActiveHighAlarm == true)
                    b += 0x01;
                if (CommandP.InternalTemperatureActiveHighWarning == true)
                    b += 0x02;
                if (CommandP.InternalTemperatureActiveLowWarning == true)
                    b += 0x04;
                if (CommandP.InternalTemperatureActiveLowAlarm == true)
                    b += 0x08;
                // DNL808 sends no humidity flags, so the high nibble stays zero.
                if (CommandP.DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL808)               
                {
                    if (CommandP.InternalHumidityActiveHighAlarm == true)
                        b += 0x10;
                    if (CommandP.InternalHumidityActiveHighWarning == true)
                        b += 0x20;
                    if (CommandP.InternalHumidityActiveLowWarning == true)
                        b += 0x40;
                    if (CommandP.InternalHumidityActiveLowAlarm == true)
                        b += 0x80;
                }                
                Lb.Add(b);
                Lb.Add((byte)((int)CommandP.AlarmDelay / 256));
                Lb.Add((byte)((int)CommandP.AlarmDelay % 256));

                // From protocol 1.38 on, two pre-alarm delay bytes come after the alarm delay. The
                // comment field then shrinks from 25 to 22 bytes, so every field after this point
                // moves and the frame ends one byte shorter.
                if (SettingsFile.DataNetAPISettings.ProtocolVersion >= 1.38)
                {
                    Lb.Add((byte)((int)CommandP.PreAlarmDelay / 256));
                    Lb.Add((byte)((int)CommandP.PreAlarmDelay % 256));
                }
                
                Lb.Add((byte)((int)CommandP.AlarmDuration / 256));
                Lb.Add((byte)((int)CommandP.AlarmDuration % 256));
                // Thresholds are converted to raw sensor values by the temperature sensor entry.
                // They are sent in the order high alarm, high warning, low alarm, low warning,
                // which differs from the bit order of the flag byte.
                us = CommandP.DataNetDeviceInfo.SensorInfoList[i].GetDigitalValueFromSensorValue((float)CommandP.InternalTemperatureHighAlarmValue, true, false);
                Lb.Add((byte)((int)us / 256));
                Lb.Add((byte)((int)us % 256));
                us = CommandP.DataNetDeviceInfo.SensorInfoList[i].GetDigitalValueFromSensorValue((float)CommandP.InternalTemperatureHighWarningValue, true, false);
                Lb.Add((byte)((int)us / 256));
                Lb.Add((byte)((int)us % 256));
                us = CommandP.DataNetDeviceInfo.SensorInfoList[i].GetDigitalValueFromSensorValue((float)CommandP.InternalTemperatureLowAlarmValue, true, false);
                Lb.Add((byte)((int)us / 256));
                Lb.Add((byte)((int)us % 256));
                us = CommandP.DataNetDeviceInfo.SensorInfoList[i].GetDigitalValueFromSensorValue((float)CommandP.InternalTemperatureLowWarningValue, true, false);
                Lb.Add((byte)((int)us / 256));
                Lb.Add((byte)((int)us % 256));
                                               
                // Eight zero bytes stand in for the four humidity thresholds on DNL808, so the
                // comment field starts at the same offset for every device type.
                if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                {
                    Lb.Add((byte)(0)); Lb.Add((byte)(0)); Lb.Add((byte)(0)); Lb.Add((byte)(0));
                    Lb.Add((byte)(0)); Lb.Add((byte)(0)); Lb.Add((byte)(0)); Lb.Add((byte)(0));
                }
                else
                { 
                    us = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue((float)CommandP.InternalHumidityHighAlarmValue, true, false);
                    Lb.Add((byte)((int)us / 256));
                    Lb.Add((byte)((int)us % 256));
                    us = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue((float)CommandP.InternalHumidityHighWarningValue, true, false);
                    Lb.Add((byte)((int)us / 256));
                    Lb.Add((byte)((int)us % 256));
                    us = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue((float)CommandP.InternalHumidityLowAlarmValue, true, false);
                    Lb.Add((byte)((int)us / 256));
                    Lb.Add((byte)((int)us % 256));
                    us = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue((float)CommandP.InternalHumidityLowWarningValue, true, false);
                    Lb.Add((byte)((int)us / 256));
                    Lb.Add((byte)((int)us % 256));
                }

                // i16 counts the comment characters already written and is reused by the padding
                // loops so that padding continues from there.
                short i16 = 0;

                // With a null comment, the whole comment field is filled with spaces.
                if (CommandP.Comment != null)
                {
                    // Each character becomes one byte. Characters whose code is above 255 are
                    // replaced by the byte value 20.
                    for (i16 = 0; i16 < CommandP.Comment.Length; i16++)
                    {
                        if (((ushort)CommandP.Comment[i16]) > 255)
                        {
                            Lb.Add(20);
                        }
                        else
                        {
                            Lb.Add(Convert.ToByte(CommandP.Comment[i16]));
                        }
                    }
                }

                // The loops only pad, they never cut. A comment longer than 22 or 25 characters is
                // sent in full and lengthens the frame, which moves DataLoggerMode2 and
                // SetupSignature.
                if (SettingsFile.DataNetAPISettings.ProtocolVersion >= 1.38)
                {                   
                    for (; i16 < 22; i16++)
                    {
                        Lb.Add((byte)(' '));
                    }
                }
                else
                {
                    for (; i16 < 25; i16++)
                    {
                        Lb.Add((byte)(' '));
                    }
                }
                                              
                Lb.Add(CommandP.DataLoggerMode2);
                Lb.Add(CommandP.SetupSignature);
                // Length and CRC are added only after the last payload byte, because appending
                // anything afterwards would not be covered by them.
                AddLengthAndCRC(Lb);
                WriteToLog("SendDataLoggerSetupCommand\n");
                SerialPortM.WriteData(Lb);           
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Builds the external sensor setup frame: a type, index and active byte, the name and unit
        /// fields, start and step values as scaled 32-bit numbers, the user-defined flag, two
        /// defined values, alarm flags and four thresholds. It ends with the raw BitConverter bytes
        /// of the start and step values.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendSensorSetupCommand(CommandParameters CommandP)
        {
            try
            {
                List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
                if (Lb == null)
                {
                    return;
                }
                WriteToLog("++++++++++ SendSensorSetupCommand - SensorType = " + CommandP.SensorInfo.SensorType.ToString() + "\n");
                UInt16 us;
                Byte b;
                // The low nibble holds SensorType minus 3 and the high nibble holds
                // ExternalSensorIndex, and bit 7 is then set for an active sensor. For example, a
                // type value of 5 with index 2 gives 2 + 32 = 0x22, which becomes 0xA2 when
                // active. An index of 8 or more reaches bit 7 itself.
                b = (byte)(((int)CommandP.SensorInfo.SensorType - 3) + CommandP.ExternalSensorIndex * 16);
                if (CommandP.SensorInfo.ActiveSensor == true)
                    b |= 0x80;
                Lb.Add(b);
                us = 0;
                // Each name character is converted with Convert.ToByte, which throws
                // OverflowException for codes above 255. Zero bytes then pad the field up to
                // SENSOR_NAME_SIZE. A longer name is not cut and adds bytes to the frame.
                if (CommandP.SensorInfo.SensorName != null)
                    for (; us < CommandP.SensorInfo.SensorName.Length; us++)
                        Lb.Add(Convert.ToByte(CommandP.SensorInfo.SensorName[us]));
                for (; us < SensorInformation.SENSOR_NAME_SIZE; us++)
                    Lb.Add(0);
                us = 0;
                if (CommandP.SensorInfo.SensorUnit != null)
                    for (; us < CommandP.SensorInfo.SensorUnit.Length; us++)
                        Lb.Add(Convert.ToByte(CommandP.SensorInfo.SensorUnit[us]));
                // The unit field is 5 bytes, padded with zeros, and follows the same rules as the
                // name.
                for (; us < 5; us++)
                    Lb.Add(0);

                // Sign and magnitude: the absolute value is scaled by 10 to the power of the
                // decimal places, rounded by adding 0.5 and truncating, and sent high byte first,
                // with bit 7 of the first byte marking a negative value. For example, -12.34 with
                // 2 places gives 1234 = 0x04D2, so the bytes are 0x80, 0x00, 0x04, 0xD2.
                Int64 i64 = (Int64)(Math.Abs(CommandP.SensorInfo.StartValue * Math.Pow(10.0, CommandP.SensorInfo.DefinedSensorDecimalPointLocation)) + 0.5);                
                b = (byte)((i64 / (256 * 256 * 256) % 256));
                if (CommandP.SensorInfo.StartValue < 0)
                    b += 0x80;
                Lb.Add(b);
                b = (byte)((i64 / (256 * 256) % 256));
                Lb.Add(b);
                b = (byte)((i64 / 256 % 256));
                Lb.Add(b);
                b = (byte)(i64 % 256);
                Lb.Add(b);

                // The step value uses the same scaling, but its sign is 0x08 in the first byte and
                // the decimal point location is added in bits 4 to 7. For example, a step of 0.5
                // with 1 place gives 5, so the bytes are 0x10, 0x00, 0x00, 0x05.
                i64 = (Int64)(Math.Abs(CommandP.SensorInfo.StepValue * Math.Pow(10.0, CommandP.SensorInfo.DefinedSensorDecimalPointLocation)) + 0.5);               
                b = (byte)((i64 / (256 * 256 * 256) % 256));
                if (CommandP.SensorInfo.StepValue < 0)
                    b += 0x08;
                b += (byte)(CommandP.SensorInfo.DefinedSensorDecimalPointLocation << 4);
                Lb.Add(b);
                b = (byte)((i64 / (256 * 256) % 256));
                Lb.Add(b);
                b = (byte)((i64 / 256 % 256));
                Lb.Add(b);
                b = (byte)(i64 % 256);
                Lb.Add(b);

                // Bit 7 of this byte marks a user-defined sensor, and the other bits are zero.
                if (CommandP.SensorInfo.UserDefinedSensor)
                {
                    b = 0x80;
                }
                else
                {
                    b = 0;
                }
                Lb.Add(b);
                // Both defined values are sent as 16-bit integers, high byte first.
                Lb.Add((byte)((int)CommandP.SensorInfo.DefinedFirstValue / 256));
                Lb.Add((byte)((int)CommandP.SensorInfo.DefinedFirstValue % 256));
                Lb.Add((byte)((int)CommandP.SensorInfo.DefinedSecondValue / 256));
                Lb.Add((byte)((int)CommandP.SensorInfo.DefinedSecondValue % 256));

                // Same low-nibble layout as the temperature flags in the logger setup: bit 0 is
                // high alarm, bit 1 high warning, bit 2 low warning and bit 3 low alarm.
                b = 0;
                if (CommandP.SensorInfo.ActiveHighAlarm == true)
                    b += 0x01;
                if (CommandP.SensorInfo.ActiveHighWarning == true)
                    b += 0x02;
                if (CommandP.SensorInfo.ActiveLowWarning == true)
                    b += 0x04;
                if (CommandP.SensorInfo.ActiveLowAlarm == true)
                    b += 0x08;
                Lb.Add(b);
                // Thresholds go out in the order high alarm, high warning, low alarm, low warning,
                // each converted by this sensor's own GetDigitalValueFromSensorValue.
                us = CommandP.SensorInfo.GetDigitalValueFromSensorValue(CommandP.SensorInfo.HighAlarmValue, true, false);
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
                us = CommandP.SensorInfo.GetDigitalValueFromSensorValue(CommandP.SensorInfo.HighWarningValue, true, false);
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
                us = CommandP.SensorInfo.GetDigitalValueFromSensorValue(CommandP.SensorInfo.LowAlarmValue, true, false);
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
                us = CommandP.SensorInfo.GetDigitalValueFromSensorValue(CommandP.SensorInfo.LowWarningValue, true, false);
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
               
                // BitConverter writes in the machine's native byte order, unlike the
                // high-byte-first fields above, and the number of bytes depends on the declared
                // type of StartValue and StepValue.
                byte[] BArr1 = BitConverter.GetBytes(CommandP.SensorInfo.StartValue);
                byte[] BArr2 = BitConverter.GetBytes(CommandP.SensorInfo.StepValue);
                Lb.AddRange(BArr1);
                Lb.AddRange(BArr2);
               
                AddLengthAndCRC(Lb);
                
               WriteToLog("++++++++++ SendSensorSetupCommand " + CommandP.ExternalSensorIndex.ToString() + "\n");
                SerialPortM.WriteData(Lb);
              
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The status request has no payload, so SendBasicCommandByteList builds and sends the
        /// whole frame.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendDataLoggerStatusRequestCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// Header-only request, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendRequestGSMContactInformationCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// Header-only request, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendRequestDNSAddressPortCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// Asks for the status of one external sensor, whose index is the only payload byte.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendSensorStatusRequestCommand(CommandParameters CommandP)
        {
            List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
            if (Lb == null)
            {
                return;
            }
            Lb.Add(CommandP.ExternalSensorIndex);
            AddLengthAndCRC(Lb);
            // The "f" format prints the byte index with decimals, so index 3 appears in the log as
            // 3.00 under common cultures.
            WriteToLog(CommandP.DataNetDeviceInfo.GetLogInfoStampStr() + " *** Request Sensor Index = " + String.Format("{0:f}", CommandP.ExternalSensorIndex) + "\n");
            SerialPortM.WriteData(Lb);            
        }

        /// <summary>
        /// The only payload byte, CalibrationMessageIndex, picks which calibration block the device
        /// should return.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendCalibrationDataRequestCommand(CommandParameters CommandP)
        {
            List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
            if (Lb == null)
            {
                return;
            }
            Lb.Add(CommandP.CalibrationMessageIndex);
            AddLengthAndCRC(Lb);           
            SerialPortM.WriteData(Lb);
        }

        /// <summary>
        /// Header-only command, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendZigBeeBeepCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// The payload is always 8 bytes. DNL810 sends a factor and zero pair for channels 1 and 2,
        /// and other types send the channel 0 pair followed by four zero bytes.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendMiniDataNetCalibrationSetupCommand(CommandParameters CommandP)
        {
            List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
            if (Lb == null)
            {
                return;
            }
            UInt16 us;
            if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810)
            {
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[1] / 256)));
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[1] % 256)));
                // The zero is cast to ushort before splitting. If ZeroArray holds signed integers,
                // -5 becomes 65531 and is sent as 0xFF, 0xFB.
                us = (ushort)CommandP.NewCalibrationParameters[0].ZeroArray[1];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[2] / 256)));
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[2] % 256)));
                us = (ushort)CommandP.NewCalibrationParameters[0].ZeroArray[2];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }
            else
            {
                WriteToLog(" *** SendMiniDataNetCalibrationSetupCommand Factor = " + CommandP.NewCalibrationParameters[0].FactorArray[0].ToString() + "\n");
                WriteToLog(" *** SendMiniDataNetCalibrationSetupCommand Zero = " + CommandP.NewCalibrationParameters[0].ZeroArray[0].ToString() + "\n");
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[0] / 256)));
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[0] % 256)));
                us = (ushort)CommandP.NewCalibrationParameters[0].ZeroArray[0];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
                Lb.Add((byte)0);
                Lb.Add((byte)0);
                Lb.Add((byte)0);
                Lb.Add((byte)0);
            }

            AddLengthAndCRC(Lb);
            WriteToLog("SendMiniDataNetCalibrationSetupCommand\n");
            SerialPortM.WriteData(Lb);
        }

        /// <summary>
        /// Sends calibration block 1 in this order: zeros 0 and 1, factor and zero 2 of set 0, then
        /// factor 3 of set 0 with zero 3 of sets 0 to 3, and the same for index 5. After that come
        /// factor 6 and zero 6 of sets 0 to 3. NewCalibrationParameters needs at least four sets.
        /// This gives 44 payload bytes, plus 2 when firmware is at least 1.18.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendCalibrationData1SetupCommand(CommandParameters CommandP)
        {
            List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
            if (Lb == null)
            {
                return;
            }
            UInt16 us = (ushort)CommandP.NewCalibrationParameters[0].ZeroArray[0];
            Lb.Add((byte)(us / 256));
            Lb.Add((byte)(us % 256));
            us = (ushort)CommandP.NewCalibrationParameters[0].ZeroArray[1];
            Lb.Add((byte)(us / 256));
            Lb.Add((byte)(us % 256));

            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[2] / 256)));
            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[2] % 256)));
            us = (ushort)CommandP.NewCalibrationParameters[0].ZeroArray[2];
            Lb.Add((byte)(us / 256));
            Lb.Add((byte)(us % 256));

            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[3] / 256)));
            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[3] % 256)));
            for (int i = 0; i < 4; i++)
            {
                us = (ushort)CommandP.NewCalibrationParameters[i].ZeroArray[3];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }

            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[5] / 256)));
            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[5] % 256)));
            for (int i = 0; i < 4; i++)
            {
                us = (ushort)CommandP.NewCalibrationParameters[i].ZeroArray[5];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }

            for (int i = 0; i < 4; i++)
            {
                Lb.Add((byte)((CommandP.NewCalibrationParameters[i].FactorArray[6] / 256)));
                Lb.Add((byte)((CommandP.NewCalibrationParameters[i].FactorArray[6] % 256)));
            }
            for (int i = 0; i < 4; i++)
            {
                us = (ushort)CommandP.NewCalibrationParameters[i].ZeroArray[6];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }
            // Only firmware 1.18 and later receives factor 0, appended at the end so the earlier
            // offsets stay the same.
            if (CommandP.DataNetDeviceInfo.FirmwareVersion >= 1.18f)
            {
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[0] / 256)));
                Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[0] % 256)));
            }
            AddLengthAndCRC(Lb);
            WriteToLog("SendCalibrationData1SetupCommand\n");
            SerialPortM.WriteData(Lb);
        }

        /// <summary>
        /// Sends calibration block 2: factor 4 of set 0, then the zeros at indexes 4, 7, 8 and 9
        /// for sets 0 to 3, which is 34 payload bytes. Indexes 0 to 3, 5 and 6 belong to block 1.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendCalibrationData2SetupCommand(CommandParameters CommandP)
        {
            List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
            if (Lb == null)
            {
                return;
            }

            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[4] / 256)));
            Lb.Add((byte)((CommandP.NewCalibrationParameters[0].FactorArray[4] % 256)));
            UInt16 us;
            for (int i = 0; i < 4; i++)
            {
                us = (ushort)CommandP.NewCalibrationParameters[i].ZeroArray[4];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }
            for (int i = 0; i < 4; i++)
            {
                us = (ushort)CommandP.NewCalibrationParameters[i].ZeroArray[7];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }
            for (int i = 0; i < 4; i++)
            {
                us = (ushort)CommandP.NewCalibrationParameters[i].ZeroArray[8];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }
            for (int i = 0; i < 4; i++)
            {
                us = (ushort)CommandP.NewCalibrationParameters[i].ZeroArray[9];
                Lb.Add((byte)(us / 256));
                Lb.Add((byte)(us % 256));
            }

            AddLengthAndCRC(Lb);
            WriteToLog("SendCalibrationData2SetupCommand\n");
            SerialPortM.WriteData(Lb);
        }

        /// <summary>
        /// Header-only command, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendDownloadAllDataCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);                          
        }

        /// <summary>
        /// The message sequence is the only payload byte and is handed to SendBasicCommandByteList
        /// to be appended to the frame.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendDownloadUnsentDataCommand(CommandParameters CommandP)
        {
            List<byte> Lb = new List<byte>();
            Lb.Add(CommandP.MessageSequence);
            SendBasicCommandByteList(CommandP, Lb);            
        }

        /// <summary>
        /// Header-only command, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendCancelDownloadCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// Packs the serial number as 8 decimal digits into 4 BCD bytes, most significant pair
        /// first. For example, 12345678 gives 12, 34, 56 and 78, sent as 0x12, 0x34, 0x56, 0x78.
        /// Above 99999999 the first quotient exceeds 99, so the first byte no longer holds two
        /// decimal digits.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void EncodeSerialNumber(uint SerialNumber, List<byte> CommandByteList)
        {
            int divider = 1000000;
            long Base10Number;
            long temp = SerialNumber;
            for (int i = 0; i < 4; i++)
            {
                Base10Number = temp / divider;
                CommandByteList.Add((byte)(Base10Number / 10 * 16 + Base10Number % 10));
                temp = temp % divider;
                divider /= 100;
            }
        }

        /// <summary>
        /// The payload is the 4 BCD bytes produced by EncodeSerialNumber.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendSetSerialNumberCommand(CommandParameters CommandP)
        {
            List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
            if (Lb == null)
            {
                return;
            }
            
            EncodeSerialNumber(CommandP.SerialNumber, Lb);            
            AddLengthAndCRC(Lb);
            // The frame is printed after AddLengthAndCRC, so the printed bytes include the length
            // and CRC.
            PrintSentCommandToBuffer(Lb, "SendSetSerialNumberCommand");
            SerialPortM.WriteData(Lb);
        }

        /// <summary>
        /// Header-only command, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendResetAlarmCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// Header-only command, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendSaveCalibrationDataAsFactoryDefaultCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// Header-only command, sent by SendBasicCommandByteList.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendRestoreFactoryDefaultCalibrationDataCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        /// <summary>
        /// Sends one firmware chunk of at most 64 bytes starting at StartPacketIndex, preceded by a
        /// byte count and the target address. StartPacketIndex is only read here.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendFileUploadPacketCommand(CommandParameters CommandP)
        {
            List<byte> Lb = CreateEndDeviceBasicCommandByteList(CommandP);
            if (Lb == null)
            {
                return;
            }
            // The chunk is cut at the end of the array. For example, with 1000 bytes and a start
            // of 960, the end is 1000 and the count byte is 40.
            int EndPacketIndex = Math.Min(CommandP.StartPacketIndex + 64, CommandP.FirmwareDataArray.Length);
            Lb.Add((byte)(EndPacketIndex - CommandP.StartPacketIndex));
            // Firmware newer than 1.30 takes a 3-byte address and older firmware a 2-byte one. For
            // example, 0x012345 is sent as 0x01, 0x23, 0x45, or as 0x23, 0x45 on older firmware.
            if (CommandP.DataNetDeviceInfo.FirmwareVersion > 1.30)
            {
                Lb.Add((byte)(CommandP.MemoryAddress / (256 * 256)));
            }
            Lb.Add((byte)(CommandP.MemoryAddress / 256));
            Lb.Add((byte)(CommandP.MemoryAddress % 256));
            for (int i = CommandP.StartPacketIndex; i < EndPacketIndex; i++)
            {
                Lb.Add(CommandP.FirmwareDataArray[i]);
            }

            AddLengthAndCRC(Lb);            
            SerialPortM.WriteData(Lb);
        }

        /// <summary>
        /// Same chunking and address rules as SendFileUploadPacketCommand, but the header is only
        /// the opcode and message sequence, with no end-device header and no count byte.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendDirectFileUploadPacketCommand(CommandParameters CommandP)
        {
            List<byte> Lb = new List<byte>();
            int EndPacketIndex = Math.Min(CommandP.StartPacketIndex + 64, CommandP.FirmwareDataArray.Length);            
            Lb.Add((byte)CommandP.CommandOpCode);
            Lb.Add(CommandP.MessageSequence);
            if (CommandP.DataNetDeviceInfo.FirmwareVersion > 1.30)
            {
                Lb.Add((byte)(CommandP.MemoryAddress / (256 * 256)));
            }
            Lb.Add((byte)(CommandP.MemoryAddress / 256));
            Lb.Add((byte)(CommandP.MemoryAddress % 256));
            for (int i = CommandP.StartPacketIndex; i < EndPacketIndex; i++)
            {
                Lb.Add(CommandP.FirmwareDataArray[i]);
            }

            AddLengthAndCRC(Lb);
            SerialPortM.WriteData(Lb);
        }

        /// <summary>
        /// The frame is only the opcode and message sequence, followed by length and CRC.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void SendDirectStartBootloadProcessCommand(CommandParameters CommandP)
        {
            List<byte> Lb = new List<byte>();
            Lb.Add((byte)CommandP.CommandOpCode);
            Lb.Add(CommandP.MessageSequence);
            AddLengthAndCRC(Lb);
            SerialPortM.WriteData(Lb);
        }

    }
}
