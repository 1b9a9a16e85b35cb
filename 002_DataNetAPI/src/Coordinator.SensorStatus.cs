/*
 * Decodes sensor-related messages received by the coordinator. One method turns packed 4-bit alarm
 * states into per-sensor alarm statuses and events; the other fills one sensor's configuration
 * from a sensor status message. Both walk a byte array with a read position, ByteIndex, that moves
 * field by field, so each field's offset depends on the reads before it. UpdateAlarmStatus takes
 * that position by ref from its caller and leaves it past the status bytes it used, while
 * ZigBeeSensorStatusFunc gets it from AnalyzeShortHeader. Results reach the rest of the program
 * through the SensorInformation objects in the device's SensorInfoList,
 * SensorAlarmStatusChangedEvent, DeviceAlarmStatusChange, the defined-sensor list in settings and
 * the device's command queue.
 */
using DataNetAPI;
using DataNetBase.Sensors;
using System;
using Sensors = DataNetBase.Sensors;

namespace DataNetAPI
{
    public partial class Coordinator
    {
        #region Item 9, Private methods      
        
        /// <summary>
        /// Reads packed alarm states from DataMessage at ByteIndex, one 4-bit status per sensor,
        /// and stores each in the matching SensorInformation. It raises
        /// SensorAlarmStatusChangedEvent for each sensor whose status differs from the stored one.
        /// SamplesByteIndex points at the 16-bit samples that go with the statuses; 0 means there
        /// are none, and the event then carries Single.MinValue. ByteIndex moves by 3 for a skipped
        /// device, by 0 for DNL808, by 1 for DNL804 and the other models without external sensors,
        /// and by 3 for the models with two external sensors. Exceptions are logged and swallowed.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void UpdateAlarmStatus(DataNetDevice CurrentDataNetDeviceInfo, byte[] DataMessage, ref byte ByteIndex, DateTime AlarmTime, byte SamplesByteIndex)
        {
            // step records how far processing got and is written to the log if an exception
            // occurs: 0 before the temperature sensor, 1 once it starts, and 2 once the humidity
            // value has been derived.
            int step = 0;
            try
            {
                // Repeaters and stopped devices leave every sensor untouched, but ByteIndex still
                // jumps 3 bytes so the caller's position stays aligned with the message.
                if ((CurrentDataNetDeviceInfo.IsRepeater) || (CurrentDataNetDeviceInfo.StatusRun == false))
                {
                    ByteIndex += 3;
                    return;
                }
                // Records whether any sensor read in this call holds a non-zero status, changed or
                // not; the result later sets the device-level alarm flag.
                bool ThereIsAnyAlarmInTheDevice = false;
                UInt16 SampleValue;
                // Single.MinValue is the value passed with the event when there are no sample
                // bytes.
                float AlarmValue = Single.MinValue;
                Sensors.SensorInformation CurrenSensorInformation;
                SensorIndexEnum SensorIndexE;
                int i;
                // The DNL808 and DNL804 branch handles a single barometric pressure status; every
                // other model starts with temperature and humidity.
                if ((CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808) || (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804))
                {
                    SensorIndexE = SensorIndexEnum.BarometricPressure;
                    i = (int)SensorIndexE;
                    if (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
                    {
                        // For a DNL804 the pressure status is read one byte further on. A DNL808
                        // reads it at ByteIndex as given and leaves the position there.
                        ByteIndex += 1;
                    }
                    CurrenSensorInformation = CurrentDataNetDeviceInfo.SensorInfoList[i];
                    // The pressure status sits in the high nibble, because dividing by 16 drops
                    // the low four bits: 0x30 gives status 3. Nothing happens unless the status
                    // differs from the stored one, so repeated identical messages raise no event.
                    if (CurrenSensorInformation.AlarmStatus != (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16))
                    {
                        CurrenSensorInformation.AlarmStatus = (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16);
                        if (SamplesByteIndex != 0)
                        {
                            // Samples are big-endian 16-bit values: bytes 0x01 and 0x2C at
                            // SamplesByteIndex give 1*256 + 44 = 300, which
                            // GetSensorValueFromDigitalValue converts for the event.
                            SampleValue = (UInt16)((DataMessage[SamplesByteIndex] * 256) + DataMessage[SamplesByteIndex + 1]);
                            AlarmValue = CurrenSensorInformation.GetSensorValueFromDigitalValue((UInt32)SampleValue, true);
                        }
                        else
                        {
                            AlarmValue = Single.MinValue;
                        }
                        WriteToLog("UpdateAlarmStatus: ByteIndex = " + ByteIndex.ToString() + " | SensorIndexE = " + SensorIndexE.ToString() + " | SensorName = " + CurrenSensorInformation.SensorName + " | AlarmStatus = " + CurrenSensorInformation.AlarmStatus.ToString());
                        WriteToLog("UpdateAlarmStatus: AlarmValue = " + AlarmValue.ToString() + " | High:" + CurrenSensorInformation.HighAlarmValue.ToString() + " | PreHigh:" + CurrenSensorInformation.HighWarningValue.ToString() + " | PreLow:" + CurrenSensorInformation.LowWarningValue.ToString() + " | Low:" + CurrenSensorInformation.LowAlarmValue.ToString());
                        // The event is raised only for a changed status. It carries the device,
                        // the sensor index, the message time, the new status and either the
                        // converted sample or Single.MinValue.
                        if (SensorAlarmStatusChangedEvent != null)
                            SensorAlarmStatusChangedEvent(CurrentDataNetDeviceInfo, SensorIndexE, AlarmTime, CurrenSensorInformation.AlarmStatus, AlarmValue);
                    }
                    // Uses the stored status after any update, so a sensor that is still in alarm
                    // keeps the device flagged even when its status did not change.
                    ThereIsAnyAlarmInTheDevice = ThereIsAnyAlarmInTheDevice || (CurrenSensorInformation.AlarmStatus != 0);
                }
                else
                {
                    // Temperature and humidity share the first status byte, with temperature in
                    // the high nibble and humidity in the low nibble.
                    SensorIndexE = SensorIndexEnum.Temperature;
                    i = (int)SensorIndexE;
                    step = 1;
                    CurrenSensorInformation = CurrentDataNetDeviceInfo.SensorInfoList[i];
                    // For status byte 0x21, temperature gets 2 (0x21 / 16) and humidity gets 1
                    // (0x21 & 15).
                    if (CurrentDataNetDeviceInfo.SensorInfoList[i].AlarmStatus != (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16))
                    {
                        CurrentDataNetDeviceInfo.SensorInfoList[i].AlarmStatus = (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16);
                        if (SamplesByteIndex != 0)
                        {
                            // The temperature sample is the first byte pair at SamplesByteIndex.
                            SampleValue = (UInt16)((DataMessage[SamplesByteIndex] * 256) + DataMessage[SamplesByteIndex + 1]);
                            AlarmValue = CurrentDataNetDeviceInfo.SensorInfoList[i].GetSensorValueFromDigitalValue((UInt32)SampleValue, true);
                        }
                        else
                        {
                            AlarmValue = Single.MinValue;
                        }
                        WriteToLog("UpdateAlarmStatus: ByteIndex = " + ByteIndex.ToString() + " | SensorIndexE = " + SensorIndexE.ToString() + " | SensorName = " + CurrenSensorInformation.SensorName + " | AlarmStatus = " + CurrenSensorInformation.AlarmStatus.ToString());
                        WriteToLog("UpdateAlarmStatus: AlarmValue = " + AlarmValue.ToString() + " | High:" + CurrenSensorInformation.HighAlarmValue.ToString() + " | PreHigh:" + CurrenSensorInformation.HighWarningValue.ToString() + " | PreLow:" + CurrenSensorInformation.LowWarningValue.ToString() + " | Low:" + CurrenSensorInformation.LowAlarmValue.ToString());
                        if (SensorAlarmStatusChangedEvent != null)
                            SensorAlarmStatusChangedEvent(CurrentDataNetDeviceInfo, SensorIndexE, AlarmTime, CurrenSensorInformation.AlarmStatus, AlarmValue);
                    }
                    ThereIsAnyAlarmInTheDevice = ThereIsAnyAlarmInTheDevice || (CurrentDataNetDeviceInfo.SensorInfoList[i].AlarmStatus != 0);
                    SensorIndexE = SensorIndexEnum.Humidity;
                    i = (int)SensorIndexE;
                    CurrenSensorInformation = CurrentDataNetDeviceInfo.SensorInfoList[i];
                    // Humidity takes the low nibble of the same byte; ByteIndex is advanced only
                    // after both nibbles have been read.
                    if (CurrenSensorInformation.AlarmStatus != (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] & 15))
                    {
                        CurrenSensorInformation.AlarmStatus = (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] & 15);
                        if (SamplesByteIndex != 0)
                        {
                            UInt16 TemperatureSampleValue;

                            // The humidity sample is the second pair, at SamplesByteIndex + 2. The
                            // first pair is decoded again as a temperature, converted through the
                            // sensor at list position 0 and passed with the raw humidity sample to
                            // GetCompensatedHumidityValueFromDigitalAndTemperature.
                            SampleValue = (UInt16)((DataMessage[SamplesByteIndex + 2] * 256) + DataMessage[SamplesByteIndex + 3]);
                            TemperatureSampleValue = (UInt16)((DataMessage[SamplesByteIndex] * 256) + DataMessage[SamplesByteIndex + 1]);
                            float TemperatureValue = CurrentDataNetDeviceInfo.SensorInfoList[0].GetSensorValueFromDigitalValue((UInt32)TemperatureSampleValue, true);
                            AlarmValue = CurrenSensorInformation.GetCompensatedHumidityValueFromDigitalAndTemperature(SampleValue, TemperatureValue);
                        }
                        else
                        {
                            AlarmValue = Single.MinValue;
                        }
                        step = 2;
                        WriteToLog("UpdateAlarmStatus: ByteIndex = " + ByteIndex.ToString() + " | SensorIndexE = " + SensorIndexE.ToString() + " | SensorName = " + CurrenSensorInformation.SensorName + " | AlarmStatus = " + CurrenSensorInformation.AlarmStatus.ToString());
                        WriteToLog("UpdateAlarmStatus: AlarmValue = " + AlarmValue.ToString() + " | High:" + CurrenSensorInformation.HighAlarmValue.ToString() + " | PreHigh:" + CurrenSensorInformation.HighWarningValue.ToString() + " | PreLow:" + CurrenSensorInformation.LowWarningValue.ToString() + " | Low:" + CurrenSensorInformation.LowAlarmValue.ToString());
                        if (SensorAlarmStatusChangedEvent != null)
                            SensorAlarmStatusChangedEvent(CurrentDataNetDeviceInfo, SensorIndexE, AlarmTime, CurrenSensorInformation.AlarmStatus, AlarmValue);
                    }
                    ThereIsAnyAlarmInTheDevice = ThereIsAnyAlarmInTheDevice || (CurrenSensorInformation.AlarmStatus != 0);
                    // Moves past the shared temperature and humidity byte; models without external
                    // sensors stop here having used one byte.
                    ByteIndex++;
                    // These six models report two external sensor pairs. Each pair has its own
                    // following status byte laid out like the first: temperature in the high
                    // nibble, humidity in the low nibble.
                    if ((CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910) ||
                            (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920) ||
                            (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA) ||
                            (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA) ||
                            (CurrentDataNetDeviceInfo.DeviceType == (DeviceTypeEnum.USB910)) ||
                            (CurrentDataNetDeviceInfo.DeviceType == (DeviceTypeEnum.USB920)))
                    {
                        SensorIndexE = SensorIndexEnum.External1Temperature;
                        CurrenSensorInformation = CurrentDataNetDeviceInfo.SensorInfoList[(int)SensorIndexE];
                        if (CurrenSensorInformation.AlarmStatus != (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16))
                        {
                            CurrenSensorInformation.AlarmStatus = (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16);
                            if (SamplesByteIndex != 0)
                            {
                                // External samples follow the internal ones: external 1
                                // temperature at +4 and humidity at +6, external 2 temperature at
                                // +8 and humidity at +10. Samples for these models therefore span
                                // 12 bytes from SamplesByteIndex.
                                SampleValue = (UInt16)((DataMessage[SamplesByteIndex + 4] * 256) + DataMessage[SamplesByteIndex + 5]);
                                AlarmValue = CurrenSensorInformation.GetSensorValueFromDigitalValue((UInt32)SampleValue, true);
                            }
                            else
                            {
                                AlarmValue = Single.MinValue;
                            }
                            WriteToLog("UpdateAlarmStatus: ByteIndex = " + ByteIndex.ToString() + " | SensorIndexE = " + SensorIndexE.ToString() + " | SensorName = " + CurrenSensorInformation.SensorName + " | AlarmStatus = " + CurrenSensorInformation.AlarmStatus.ToString());
                            WriteToLog("UpdateAlarmStatus: AlarmValue = " + AlarmValue.ToString() + " | High:" + CurrenSensorInformation.HighAlarmValue.ToString() + " | PreHigh:" + CurrenSensorInformation.HighWarningValue.ToString() + " | PreLow:" + CurrenSensorInformation.LowWarningValue.ToString() + " | Low:" + CurrenSensorInformation.LowAlarmValue.ToString());
                            if (SensorAlarmStatusChangedEvent != null)
                                SensorAlarmStatusChangedEvent(CurrentDataNetDeviceInfo, SensorIndexE, AlarmTime, CurrenSensorInformation.AlarmStatus, AlarmValue);
                        }
                        ThereIsAnyAlarmInTheDevice = ThereIsAnyAlarmInTheDevice || (CurrenSensorInformation.AlarmStatus != 0);

                        SensorIndexE = SensorIndexEnum.External1Humidity;
                        CurrenSensorInformation = CurrentDataNetDeviceInfo.SensorInfoList[(int)SensorIndexE];
                        if (CurrenSensorInformation.AlarmStatus != (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] & 15))
                        {
                            CurrenSensorInformation.AlarmStatus = (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] & 15);
                            if (SamplesByteIndex != 0)
                            {
                                SampleValue = (UInt16)((DataMessage[SamplesByteIndex + 6] * 256) + DataMessage[SamplesByteIndex + 7]);
                                // External humidity is converted directly from its own sample,
                                // without the temperature-based call used for the internal
                                // humidity.
                                AlarmValue = CurrenSensorInformation.GetSensorValueFromDigitalValue((UInt32)SampleValue, true);
                            }
                            else
                            {
                                AlarmValue = Single.MinValue;
                            }
                            WriteToLog("UpdateAlarmStatus: ByteIndex = " + ByteIndex.ToString() + " | SensorIndexE = " + SensorIndexE.ToString() + " | SensorName = " + CurrenSensorInformation.SensorName + " | AlarmStatus = " + CurrenSensorInformation.AlarmStatus.ToString());
                            WriteToLog("UpdateAlarmStatus: AlarmValue = " + AlarmValue.ToString() + " | High:" + CurrenSensorInformation.HighAlarmValue.ToString() + " | PreHigh:" + CurrenSensorInformation.HighWarningValue.ToString() + " | PreLow:" + CurrenSensorInformation.LowWarningValue.ToString() + " | Low:" + CurrenSensorInformation.LowAlarmValue.ToString());
                            if (SensorAlarmStatusChangedEvent != null)
                                SensorAlarmStatusChangedEvent(CurrentDataNetDeviceInfo, SensorIndexE, AlarmTime, CurrenSensorInformation.AlarmStatus, AlarmValue);
                        }
                        ThereIsAnyAlarmInTheDevice = ThereIsAnyAlarmInTheDevice || (CurrenSensorInformation.AlarmStatus != 0);
                        // Advances to the second external status byte.
                        ByteIndex++;

                        SensorIndexE = SensorIndexEnum.External2Temperature;
                        CurrenSensorInformation = CurrentDataNetDeviceInfo.SensorInfoList[(int)SensorIndexE];
                        if (CurrenSensorInformation.AlarmStatus != (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16))
                        {
                            CurrenSensorInformation.AlarmStatus = (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] / 16);
                            if (SamplesByteIndex != 0)
                            {
                                SampleValue = (UInt16)((DataMessage[SamplesByteIndex + 8] * 256) + DataMessage[SamplesByteIndex + 9]);
                                AlarmValue = CurrenSensorInformation.GetSensorValueFromDigitalValue((UInt32)SampleValue, true);
                            }
                            else
                            {
                                AlarmValue = Single.MinValue;
                            }
                            WriteToLog("UpdateAlarmStatus: ByteIndex = " + ByteIndex.ToString() + " | SensorIndexE = " + SensorIndexE.ToString() + " | SensorName = " + CurrenSensorInformation.SensorName + " | AlarmStatus = " + CurrenSensorInformation.AlarmStatus.ToString());
                            WriteToLog("UpdateAlarmStatus: AlarmValue = " + AlarmValue.ToString() + " | High:" + CurrenSensorInformation.HighAlarmValue.ToString() + " | PreHigh:" + CurrenSensorInformation.HighWarningValue.ToString() + " | PreLow:" + CurrenSensorInformation.LowWarningValue.ToString() + " | Low:" + CurrenSensorInformation.LowAlarmValue.ToString());
                            if (SensorAlarmStatusChangedEvent != null)
                                SensorAlarmStatusChangedEvent(CurrentDataNetDeviceInfo, SensorIndexE, AlarmTime, CurrenSensorInformation.AlarmStatus, AlarmValue);
                        }
                        ThereIsAnyAlarmInTheDevice = ThereIsAnyAlarmInTheDevice || (CurrenSensorInformation.AlarmStatus != 0);

                        SensorIndexE = SensorIndexEnum.External2Humidity;
                        CurrenSensorInformation = CurrentDataNetDeviceInfo.SensorInfoList[(int)SensorIndexE];
                        if (CurrenSensorInformation.AlarmStatus != (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] & 15))
                        {
                            CurrenSensorInformation.AlarmStatus = (Sensors.AlarmStatusEnum)(DataMessage[ByteIndex] & 15);
                            if (SamplesByteIndex != 0)
                            {
                                SampleValue = (UInt16)((DataMessage[SamplesByteIndex + 10] * 256) + DataMessage[SamplesByteIndex + 11]);
                                AlarmValue = CurrenSensorInformation.GetSensorValueFromDigitalValue((UInt32)SampleValue, true);
                            }
                            else
                            {
                                AlarmValue = Single.MinValue;
                            }
                            WriteToLog("UpdateAlarmStatus: ByteIndex = " + ByteIndex.ToString() + " | SensorIndexE = " + SensorIndexE.ToString() + " | SensorName = " + CurrenSensorInformation.SensorName + " | AlarmStatus = " + CurrenSensorInformation.AlarmStatus.ToString());
                            WriteToLog("UpdateAlarmStatus: AlarmValue = " + AlarmValue.ToString() + " | High:" + CurrenSensorInformation.HighAlarmValue.ToString() + " | PreHigh:" + CurrenSensorInformation.HighWarningValue.ToString() + " | PreLow:" + CurrenSensorInformation.LowWarningValue.ToString() + " | Low:" + CurrenSensorInformation.LowAlarmValue.ToString());
                            if (SensorAlarmStatusChangedEvent != null)
                                SensorAlarmStatusChangedEvent(CurrentDataNetDeviceInfo, SensorIndexE, AlarmTime, CurrenSensorInformation.AlarmStatus, AlarmValue);
                        }
                        ThereIsAnyAlarmInTheDevice = ThereIsAnyAlarmInTheDevice || (CurrenSensorInformation.AlarmStatus != 0);
                        // Leaves ByteIndex just past the third status byte, three bytes in total
                        // for these models.
                        ByteIndex++;
                    }
                }
                // The device flag changes, and DeviceAlarmStatusChange is called, only when the
                // combined result differs from the stored flag. For DNL808 and DNL804 the result
                // depends on the pressure sensor alone; for the external models it depends on all
                // six sensors.
                if (CurrentDataNetDeviceInfo.AlarmStatus != ThereIsAnyAlarmInTheDevice)
                {
                    CurrentDataNetDeviceInfo.AlarmStatus = ThereIsAnyAlarmInTheDevice;
                    DeviceAlarmStatusChange(CurrentDataNetDeviceInfo, ThereIsAnyAlarmInTheDevice);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the exception text and the step reached, then swallowed
                // so the caller continues. ByteIndex may be left partway through the status bytes,
                // and any sensor updated before the failure keeps its new status.
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator UpdateAlarmStatus - " + ex.Message);
                WriteToLog("ERROR UpdateAlarmStatus " + step.ToString() + "\n");
            }
        }

        /// <summary>
        /// Decodes a sensor status message for one sensor of a device and rewrites that sensor's
        /// settings: type, active flag, name, unit, scaling, defined values, enabled alarm levels
        /// and thresholds. An ack and route-table command is sent before the device is checked. The
        /// decoded sensor is then added to the defined-sensor list, and a pending
        /// RequestZigBeeSensorStatus for the same sensor is answered. While the device has not
        /// received its status, a setup snapshot is offered to the sensor's setup list. Exceptions
        /// go back to the caller.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void ZigBeeSensorStatusFunc(byte[] DataMessage)
        {
            try
            {
                byte ByteIndex;
                // AnalyzeShortHeader returns the device for this message and sets ByteIndex to the
                // point where the sensor fields are read; a null device skips all decoding.
                DataNetDevice CurrentDataNetDeviceInfo = AnalyzeShortHeader(DataMessage, out ByteIndex);
                SendAckAndSetRouteTableCommand(CurrentDataNetDeviceInfo);

                if (CurrentDataNetDeviceInfo != null)
                {
                    // Bits 4-6 of the first byte give the message's sensor number, 0-7: for 0x93,
                    // 0x93 & 0x70 = 0x10 and 0x10 / 16 = 1. Bit 7 and the low nibble of the same
                    // byte are read below as the active flag and the sensor type.
                    byte SensorIndex = (byte)((DataMessage[ByteIndex] & 0x70) / 16);
                    WriteToLog(CurrentDataNetDeviceInfo.GetLogInfoStampStr() + " *** ZigBeeDataLoggerSensorStatus Received SensorIndex = " + SensorIndex.ToString("f") + "\n");
                    // Only numbers 0 to 3 are handled; 4 to 7 end processing without changing the
                    // device.
                    if (SensorIndex < 0 || SensorIndex > 3)
                    {
                        return;
                    }
                    // Message sensor numbers map to SensorInfoList positions 2-5, so number 1
                    // becomes position 3. The same offset is undone when the pending command is
                    // matched below.
                    SensorIndex = (byte)(SensorIndex + 2);

                    Sensors.SensorInformation CurrentSensorInfo = CurrentDataNetDeviceInfo.SensorInfoList[SensorIndex];

                    # region Sets Sensor Type, Name, Unit and Alarm Field
                    // The sensor type is the low nibble plus 3, so 0x93 gives 3 + 3 = 6 as
                    // SensorTypeEnum. Bit 7 sets ActiveSensor, except that a DNL804 sensor is
                    // always marked active.
                    CurrentSensorInfo.SensorType = (SensorTypeEnum)((DataMessage[ByteIndex] & 0x0F) + 3);
                    CurrentSensorInfo.ActiveSensor = ((DataMessage[ByteIndex] & 0x80) != 0);
                    if (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
                        CurrentSensorInfo.ActiveSensor = true;
                    ByteIndex++;

                    // Name and unit are fixed-width fields of SENSOR_NAME_SIZE and
                    // SENSOR_UNIT_SIZE bytes. Every byte is read; zero bytes are dropped wherever
                    // they appear, and every other byte becomes one character, so a zero-padded
                    // name comes out trimmed.
                    CurrentSensorInfo.SensorName = "";
                    for (byte NameIndex = 0; NameIndex < Sensors.SensorInformation.SENSOR_NAME_SIZE; NameIndex++)
                    {
                        if (DataMessage[ByteIndex] != 0)
                        {
                            CurrentSensorInfo.SensorName += Convert.ToChar(DataMessage[ByteIndex]).ToString();
                        }
                        ByteIndex++;
                    }

                    CurrentSensorInfo.SensorUnit = "";
                    for (byte UnitIndex = 0; UnitIndex < Sensors.SensorInformation.SENSOR_UNIT_SIZE; UnitIndex++)
                    {
                        if (DataMessage[ByteIndex] != 0)
                            CurrentSensorInfo.SensorUnit += Convert.ToChar(DataMessage[ByteIndex]).ToString();
                        ByteIndex++;
                    }
                    #endregion            
                                        
                    // StartValue is a big-endian sign-and-magnitude integer: bit 7 of the first
                    // byte is the sign and the other 31 bits are the magnitude. For example, 0x80
                    // 00 01 F4 gives -500.
                    CurrentSensorInfo.StartValue  = ((DataMessage[ByteIndex] & 0x7F) * 256 * 256 * 256) + (DataMessage[ByteIndex+1] * 256 * 256) + (DataMessage[ByteIndex+2] * 256) + DataMessage[ByteIndex+3];
                    if ((DataMessage[ByteIndex] & 0x80) != 0) CurrentSensorInfo.StartValue *= -1;
                    ByteIndex += 4;

                    # region DefinedSensorDecimalPointLocation, StepValue and UserDefinedSensor
                    // The next 4 bytes pack the decimal-point position in the high nibble of the
                    // first byte, the StepValue sign in bit 3, and a 27-bit magnitude in bits 0-2
                    // plus the three following bytes. For example, a first byte of 0x2A gives 2
                    // decimals, a negative sign and top bits of 2.
                    CurrentSensorInfo.DefinedSensorDecimalPointLocation = (byte)(DataMessage[ByteIndex] / 16);                    
                    CurrentSensorInfo.StepValue = ((DataMessage[ByteIndex] & 0x07) * 256 * 256 * 256) + (DataMessage[ByteIndex + 1] * 256 * 256) + (DataMessage[ByteIndex + 2] * 256) + DataMessage[ByteIndex + 3];
                    if ((DataMessage[ByteIndex] & 0x08) != 0) CurrentSensorInfo.StepValue *= -1;
                    ByteIndex += 4;

                    // Both values are divided by 10 to the power of the decimal position, so -500
                    // with 2 decimals becomes -5.0. Both are overwritten further down by float
                    // fields read from the message.
                    CurrentSensorInfo.StartValue = (float)(CurrentSensorInfo.StartValue / (Math.Pow(10, CurrentSensorInfo.DefinedSensorDecimalPointLocation)));
                    CurrentSensorInfo.StepValue = (float)(CurrentSensorInfo.StepValue / (Math.Pow(10, CurrentSensorInfo.DefinedSensorDecimalPointLocation)));
                    // Bit 7 of the next byte flags a user-defined sensor; the post-increment moves
                    // past that byte before the two 16-bit defined values are read.
                    CurrentSensorInfo.UserDefinedSensor = ((DataMessage[ByteIndex++] & 0x80) != 0);
                    CurrentSensorInfo.DefinedFirstValue = GetNextUShortValue(DataMessage, ref ByteIndex);
                    CurrentSensorInfo.DefinedSecondValue = GetNextUShortValue(DataMessage, ref ByteIndex);
                    // Bits 0-3 of the alarm configuration byte enable, in order, high alarm, high
                    // warning, low warning and low alarm; 0x05 enables high alarm and low warning.
                    // Bits 4-7 are not read here.
                    byte AlarmConfiguration = DataMessage[ByteIndex++];
                    CurrentSensorInfo.ActiveHighAlarm = ((AlarmConfiguration & 0x01) != 0);
                    CurrentSensorInfo.ActiveHighWarning = ((AlarmConfiguration & 0x02) != 0);
                    CurrentSensorInfo.ActiveLowWarning = ((AlarmConfiguration & 0x04) != 0);
                    CurrentSensorInfo.ActiveLowAlarm = ((AlarmConfiguration & 0x08) != 0);

                    // Builds a readable list of the enabled levels, used only for the log line.
                    string AlarmInformation = "";
                    if (CurrentSensorInfo.ActiveHighAlarm) { AlarmInformation += " ActiveHighAlarm "; }
                    if (CurrentSensorInfo.ActiveHighWarning) { AlarmInformation += " ActiveHighWarning "; }
                    if (CurrentSensorInfo.ActiveLowWarning) { AlarmInformation += " ActiveLowWarning "; }
                    if (CurrentSensorInfo.ActiveLowAlarm) { AlarmInformation += " ActiveLowAlarm "; }
                    WriteToLog("**STATUS** AlarmConfiguration" + AlarmConfiguration.ToString("X2") + " --- " + AlarmInformation + "\n");
                    #endregion

                    #region HighAlarmValue, HighWarningValue, LowAlarmValue, LowWarningValue, StartValue and StepValue
                    // Thresholds are read as raw digital values in the order high alarm, high
                    // warning, low alarm, low warning, which differs from the order of the
                    // configuration bits. They stay unconverted until the sensor's scaling and
                    // limits are set.
                    UInt16 HighAlarmValue = GetNextUShortValue(DataMessage, ref ByteIndex);
                    UInt16 HighWarningValue = GetNextUShortValue(DataMessage, ref ByteIndex);
                    UInt16 LowAlarmValue = GetNextUShortValue(DataMessage, ref ByteIndex);
                    UInt16 LowWarningValue = GetNextUShortValue(DataMessage, ref ByteIndex);

                    // StartValue and StepValue are read again as 4-byte floats in BitConverter's
                    // machine byte order, replacing the scaled integers above. The floats are the
                    // values stored when the sensor is added to the defined-sensor list.
                    CurrentSensorInfo.StartValue = BitConverter.ToSingle(DataMessage, ByteIndex);
                    ByteIndex += 4;
                    CurrentSensorInfo.StepValue = BitConverter.ToSingle(DataMessage, ByteIndex);
                    ByteIndex += 4;
                    SettingsFile.BaseSettings.DefinedSensorList.AddDefinedSensor(CurrentSensorInfo);  // Add Defined Sensor
                    #endregion

                    // A failure from UpdateSensorMinMax is only logged; decoding goes on and the
                    // thresholds are still converted.
                    if (!CurrentSensorInfo.UpdateSensorMinMax())
                        WriteToLog("ERROR - ZigBeeSensorStatusFunc (UpdateSensorMinMax)\nCurrentSensorInfo.SensorType = " + CurrentSensorInfo.SensorType.ToString() + "\n");

                    // The raw thresholds are converted only now, after the type, start, step and
                    // min/max have been applied to CurrentSensorInfo.
                    CurrentSensorInfo.HighAlarmValue = CurrentSensorInfo.GetSensorValueFromDigitalValue(HighAlarmValue, true);
                    CurrentSensorInfo.HighWarningValue = CurrentSensorInfo.GetSensorValueFromDigitalValue(HighWarningValue, true);
                    CurrentSensorInfo.LowAlarmValue = CurrentSensorInfo.GetSensorValueFromDigitalValue(LowAlarmValue, true);
                    CurrentSensorInfo.LowWarningValue = CurrentSensorInfo.GetSensorValueFromDigitalValue(LowWarningValue, true);

                    // Each log line shows a converted threshold next to its raw value in hex.
                    WriteToLog("**STATUS** HighAlarmValue" + CurrentSensorInfo.HighAlarmValue.ToString() + " --- " + HighAlarmValue.ToString("X4") + "\n");
                    WriteToLog("**STATUS** HighWarningValue" + CurrentSensorInfo.HighWarningValue.ToString() + " --- " + HighWarningValue.ToString("X4") + "\n");
                    WriteToLog("**STATUS** LowAlarmValue" + CurrentSensorInfo.LowAlarmValue.ToString() + " --- " + LowAlarmValue.ToString("X4") + "\n");
                    WriteToLog("**STATUS** LowWarningValue" + CurrentSensorInfo.LowWarningValue.ToString() + " --- " + LowWarningValue.ToString("X4") + "\n");

                    // If the device's current command is a RequestZigBeeSensorStatus for this same
                    // sensor, this message counts as its answer. The match subtracts the 2 added
                    // above to compare against the message number, 0-3.
                    if (CurrentDataNetDeviceInfo.CommandQueue != null)
                    {
                        CommandParameters CCP = (CommandParameters)CurrentDataNetDeviceInfo.CommandQueue.GetCurrentCommand();
                        if ((CCP != null) && (CCP.CommandOpCode == OpCodeEnum.RequestZigBeeSensorStatus) && (CCP.ExternalSensorIndex == (SensorIndex - 2)))
                        {
                            AnswerReceived(CurrentDataNetDeviceInfo);
                        }
                    }
                    // While the device has not received its status, a setup object built from the
                    // updated sensor is passed to AddSensorSetupInfoIfSetupWasChanged on that
                    // position's setup entry. Positions with no entry are skipped.
                    if ((!CurrentDataNetDeviceInfo.ReceivedStatus) && (CurrentDataNetDeviceInfo.SensorsSetupInfoList[SensorIndex] != null))
                        CurrentDataNetDeviceInfo.SensorsSetupInfoList[SensorIndex].AddSensorSetupInfoIfSetupWasChanged(new DataNetSensorSetupInformation(CurrentSensorInfo));
                }
            }
            catch (Exception ex)
            {
                // Unlike UpdateAlarmStatus, errors here are not logged but passed on to the
                // caller.
                throw ex;
            }
        }

        #endregion
    }
}
