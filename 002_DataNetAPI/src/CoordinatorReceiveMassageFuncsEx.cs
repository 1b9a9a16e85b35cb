/*
 * Handles three kinds of incoming data logger messages for Coordinator: a logger status report,
 * GSM contact phone numbers, and GSM DNS, port and APN settings. Each handler passes the raw
 * message to AnalyzeShortHeader, which resolves the device and the offset where the payload
 * starts. The handler then sends the acknowledgement and reads fields strictly in protocol order
 * by advancing one byte-sized CurrentIndex. Parsed values are written onto the shared
 * DataNetDevice or onto its TCPToComDevice entry in the settings, found by serial number. Each
 * handler ends by calling AnswerReceived when the device's current queued command has the matching
 * request opcode. GetStringFromDataMessage is the shared reader for length-prefixed strings.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using DataNetAPI;
using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Sensors;
using AuxiliaryLibrary;
using DataNetBase.Devices;

namespace DataNetAPI
{
    /// <summary>
    /// This class implements the TCP/IP server that is responsible for communicating with the data logger devices
    /// </summary>
    public partial class Coordinator
    {
        /// <summary>
        /// This function handles the reception of device infomration
        /// </summary>
        /// <param name="DataMessage">This is the data message that was received from the data logger</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void ZigBeeDataLoggerStatusFunc(byte[] DataMessage)
        {
            try
            {
                // CurrentIndex is a byte, so every offset into the message must stay below 256;
                // incrementing past 255 wraps to 0 silently instead of throwing.
                byte CurrentIndex;
                // Every read below depends on the offset returned here, which marks where the
                // status payload begins after the short header.
                DataNetDevice TheDataNetDevice = AnalyzeShortHeader(DataMessage, out CurrentIndex);
                // The acknowledgement is sent before the null check, so it is issued whether or
                // not a device was resolved.
                SendAckAndSetRouteTableCommand(TheDataNetDevice);

                if (TheDataNetDevice != null)
                {
                    WriteToLog(TheDataNetDevice.GetLogInfoStampStr() + " *** ZigBeeDataLoggerStatus" + "\n");

                    // Parse the device status data and update the relevant fields in the current device
                    Hex2DateTime(DataMessage[CurrentIndex++], DataMessage[CurrentIndex++], DataMessage[CurrentIndex++], DataMessage[CurrentIndex++], out DateTime DeviceTime);
                    // The four bytes before this were consumed for the device time. Arguments are
                    // evaluated left to right, so those bytes are read in message order.
                    TheDataNetDevice.LoggerMode = DataMessage[CurrentIndex++];
                    UpdateLoggerMode(TheDataNetDevice);
                    TheDataNetDevice.LoggerMode2 = DataMessage[CurrentIndex++];
                    // For firmware below version 2 the second mode byte is forced to 0 before
                    // UpdateLoggerMode2 sees it, although the byte was still consumed.
                    if (TheDataNetDevice.FirmwareVersion < 2)
                    {
                        TheDataNetDevice.LoggerMode2 = 0;
                    }
                    UpdateLoggerMode2(TheDataNetDevice);
                    // The signature byte is consumed for every firmware version and only stored
                    // from version 2 on, so all later offsets stay the same regardless of
                    // firmware.
                    if (TheDataNetDevice.FirmwareVersion >= 2)
                    {
                        TheDataNetDevice.SetupSignature = DataMessage[CurrentIndex++];
                    }
                    else
                    {
                        CurrentIndex++;
                    }
                    
                    // The helper takes CurrentIndex by reference and advances it itself.
                    TheDataNetDevice.TimeBetweenSamples = GetNextUShortValue(DataMessage, ref CurrentIndex);

                    TheDataNetDevice.NumberOfSamplesBetweenTransmissions = DataMessage[CurrentIndex++];
                    TheDataNetDevice.BatteryLevel = DataMessage[CurrentIndex++];
                    TheDataNetDevice.NumberOfSamplesToAverage = DataMessage[CurrentIndex++];

                    // SensorIndex picks the SensorInfoList entry that receives the primary
                    // sensor's alarm flags and thresholds: 0 for most types, 2 for DNL808.
                    int SensorIndex = 0;

                    if (TheDataNetDevice.DeviceType == DeviceTypeEnum.DNL804)
                    {
                        // For DNL804 the two bytes that other types read as InternalSensorsStatus
                        // and as the alarm flag byte are stepped over without being interpreted.
                        CurrentIndex += (byte)(1 + 1);
                    }
                    else // All other data loggers with SensorInfoList
                    {
                        TheDataNetDevice.InternalSensorsStatus = DataMessage[CurrentIndex++];

                        if (TheDataNetDevice.DeviceType != DeviceTypeEnum.DNL808)
                        {
                            // Mask 2 marks the first internal sensor active and mask 32 the
                            // humidity sensor; for example a status byte of 0x22 activates both.
                            TheDataNetDevice.SensorInfoList[0].ActiveSensor = ((TheDataNetDevice.InternalSensorsStatus & 2) == 2);
                            TheDataNetDevice.SensorInfoList[0].SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");

                            // The name and type of entry 0 follow
                            // DigitalInternalTemperatureExists, choosing between the digital
                            // internal and the PTC temperature definitions.
                            if (TheDataNetDevice.DigitalInternalTemperatureExists)
                            {
                                TheDataNetDevice.SensorInfoList[0].SensorName = SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalInternalTemperature].SensorName;
                                TheDataNetDevice.SensorInfoList[0].SensorType = SensorTypeEnum.DigitalInternalTemperature;
                            }
                            else
                            {
                                TheDataNetDevice.SensorInfoList[0].SensorName = SensorInformation.SystemSensorInfoList[SensorTypeEnum.PTCTemperature].SensorName;
                                TheDataNetDevice.SensorInfoList[0].SensorType = SensorTypeEnum.PTCTemperature;
                            }

                            TheDataNetDevice.SensorInfoList[1].ActiveSensor = ((TheDataNetDevice.InternalSensorsStatus & 32) == 32);
                            TheDataNetDevice.SensorInfoList[1].SensorName = "RH";
                            TheDataNetDevice.SensorInfoList[1].SensorUnit = "%";
                            TheDataNetDevice.SensorInfoList[1].SensorType = SensorTypeEnum.DigitalInternalHumidity;
                        }

                        // One flag byte covers two sensors. The low nibble (0x01 high alarm, 0x02
                        // high warning, 0x04 low warning, 0x08 low alarm) belongs to
                        // SensorInfoList[SensorIndex], and the high nibble belongs to the humidity
                        // entry at index 1. For example, 0x21 enables the primary high alarm and
                        // the humidity high warning.
                        byte TempByte = DataMessage[CurrentIndex++];

                        if (TheDataNetDevice.DeviceType == DeviceTypeEnum.DNL808)
                        {
                            // DNL808 has no humidity entry, so the high nibble is ignored and the
                            // primary sensor lives at index 2.
                            SensorIndex = 2;
                        }
                        else
                        {
                            TheDataNetDevice.SensorInfoList[1].UpdateSensorMinMax();

                            TheDataNetDevice.SensorInfoList[1].ActiveHighAlarm = ((TempByte & 0x10) != 0);
                            TheDataNetDevice.SensorInfoList[1].ActiveHighWarning = ((TempByte & 0x20) != 0);
                            TheDataNetDevice.SensorInfoList[1].ActiveLowWarning = ((TempByte & 0x40) != 0);
                            TheDataNetDevice.SensorInfoList[1].ActiveLowAlarm = ((TempByte & 0x80) != 0);
                        }

                        TheDataNetDevice.SensorInfoList[SensorIndex].UpdateSensorMinMax();
                        TheDataNetDevice.SensorInfoList[SensorIndex].ActiveHighAlarm = ((TempByte & 0x01) != 0);
                        TheDataNetDevice.SensorInfoList[SensorIndex].ActiveHighWarning = ((TempByte & 0x02) != 0);
                        TheDataNetDevice.SensorInfoList[SensorIndex].ActiveLowWarning = ((TempByte & 0x04) != 0);
                        TheDataNetDevice.SensorInfoList[SensorIndex].ActiveLowAlarm = ((TempByte & 0x08) != 0);
                    }

                    // Each delay is a big-endian 16-bit value because the first byte read is
                    // multiplied by 256; bytes 0x01 0x2C give 300.
                    TheDataNetDevice.AlarmDelay = (ushort)(DataMessage[CurrentIndex++] * 256 + DataMessage[CurrentIndex++]);
                    TheDataNetDevice.PreAlarmDelay = (ushort)(DataMessage[CurrentIndex++] * 256 + DataMessage[CurrentIndex++]);
                    TheDataNetDevice.AlarmDuration = (ushort)(DataMessage[CurrentIndex++] * 256 + DataMessage[CurrentIndex++]);

                    if (TheDataNetDevice.DeviceType == DeviceTypeEnum.DNL804)
                    {
                        // DNL804 carries the calibration factor and zero offset for its first
                        // channel here instead of thresholds, then skips a fixed 12 bytes before
                        // the comment field.
                        TheDataNetDevice.CalibrationParametersArray[0].FactorArray[0] = GetNextUShortValue(DataMessage, ref CurrentIndex);
                        TheDataNetDevice.CalibrationParametersArray[0].ZeroArray[0] = GetNextShortValue(DataMessage, ref CurrentIndex);

                        CurrentIndex += (byte)(12);
                    }
                    else
                    {
                        // Thresholds arrive as raw big-endian digital values in the order high
                        // alarm, high warning, low alarm, low warning. Each one is converted by
                        // the sensor entry before storing. These reads peek at CurrentIndex and
                        // CurrentIndex + 1, so the explicit += 2 after each one is what moves to
                        // the next value.
                        TheDataNetDevice.SensorInfoList[SensorIndex].HighAlarmValue = TheDataNetDevice.SensorInfoList[SensorIndex].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                        CurrentIndex += (byte)2;
                        TheDataNetDevice.SensorInfoList[SensorIndex].HighWarningValue = TheDataNetDevice.SensorInfoList[SensorIndex].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                        CurrentIndex += (byte)2;
                        TheDataNetDevice.SensorInfoList[SensorIndex].LowAlarmValue = TheDataNetDevice.SensorInfoList[SensorIndex].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                        CurrentIndex += (byte)2;
                        TheDataNetDevice.SensorInfoList[SensorIndex].LowWarningValue = TheDataNetDevice.SensorInfoList[SensorIndex].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                        CurrentIndex += (byte)2;

                        if (TheDataNetDevice.DeviceType == DeviceTypeEnum.DNL808)
                        {
                            // DNL808 reads its calibration factor and zero offset at the point
                            // where other types read the humidity thresholds.
                            TheDataNetDevice.CalibrationParametersArray[0].FactorArray[0] = GetNextUShortValue(DataMessage, ref CurrentIndex);
                            TheDataNetDevice.CalibrationParametersArray[0].ZeroArray[0] = GetNextShortValue(DataMessage, ref CurrentIndex);

                            // Skip for RH sensor that exists in the protocol but doesn't exist in the DNL808
                            CurrentIndex += (byte)(4);
                        }
                        else
                        {
                            // Humidity thresholds use the same order and 2-byte encoding as the
                            // primary sensor and are converted through entry 1.
                            TheDataNetDevice.SensorInfoList[1].HighAlarmValue = TheDataNetDevice.SensorInfoList[1].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                            CurrentIndex += (byte)2;
                            TheDataNetDevice.SensorInfoList[1].HighWarningValue = TheDataNetDevice.SensorInfoList[1].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                            CurrentIndex += (byte)2;
                            TheDataNetDevice.SensorInfoList[1].LowAlarmValue = TheDataNetDevice.SensorInfoList[1].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                            CurrentIndex += (byte)2;
                            TheDataNetDevice.SensorInfoList[1].LowWarningValue = TheDataNetDevice.SensorInfoList[1].GetSensorValueFromDigitalValue((ushort)(DataMessage[CurrentIndex] * 256 + DataMessage[CurrentIndex + 1]));
                            CurrentIndex += (byte)2;
                        }
                    }

                    string DeviceComment = "";

                    // The comment is a fixed 22-byte field. Zero bytes are dropped wherever they
                    // occur rather than ending the text, each other byte becomes one char, and
                    // exactly 22 bytes are always consumed.
                    for (byte i = 0; i < 22; i++)
                    {
                        if (DataMessage[CurrentIndex] != 0x00)
                        {
                            DeviceComment += Convert.ToChar(DataMessage[CurrentIndex]);
                        }
                        CurrentIndex++;
                    }

                    DeviceComment = DeviceComment.Trim();
                    // The icon label is rewritten only when the text changed and both the icon box
                    // and its label exist; Comment itself is always updated.
                    if ((TheDataNetDevice.Comment != DeviceComment) &&
                        (TheDataNetDevice.DeviceIconBox != null) &&
                        (TheDataNetDevice.DeviceIconBox.DeviceLabel != null))
                    {
                        TheDataNetDevice.DeviceIconBox.DeviceLabelText = DeviceComment;
                    }
                    TheDataNetDevice.Comment = DeviceComment;

                    // ReceivedStatus decides whether the trailing alarm bytes are processed now or
                    // kept on the device.
                    bool TheDataNetDeviceWasFound = TheDataNetDevice.ReceivedStatus;

                    if (TheDataNetDeviceWasFound)
                    {
                        // For a device already marked as received, alarm status is parsed
                        // immediately from the current offset, which UpdateAlarmStatus advances by
                        // reference.
                        UpdateAlarmStatus(TheDataNetDevice, DataMessage, ref CurrentIndex, DateTime.Now, 0);

                        if (TheDataNetDevice.WaitForDeviceFoundMessage)
                        {
                            // A device that was awaiting discovery and has a parent is counted
                            // among that parent's found children before the repeater icon is
                            // refreshed.
                            if (TheDataNetDevice.ParentDataNetDeviceInfo != null)
                            {
                                TheDataNetDevice.ParentDataNetDeviceInfo.NumberOfChildrenThatWereFound++;

                                // Updating the icon refresh proportion
                                UpdateCurrentRefreshRepeaterIcon();
                            }
                        }

                        // The waiting flag is cleared and the network ID is removed from the child
                        // list for every received device, whether it was waiting or not.
                        TheDataNetDevice.WaitForDeviceFoundMessage = false;

                        RemoveChildNetworkIDFromList(TheDataNetDevice.NetworkID);
                    }
                    else
                    {
                        // Otherwise the whole message and the offset of its alarm section are
                        // stored on the device, and the three bytes at that offset are stepped
                        // over here.
                        TheDataNetDevice.DataLoggerStatus = DataMessage;
                        TheDataNetDevice.AlarmIndex = CurrentIndex;

                        CurrentIndex += 1 + 1 + 1;
                    }

                    if (TheDataNetDevice.DeviceIconBox != null)
                    {
                        // The battery icon is refreshed from the BatteryLevel parsed above, only
                        // when the device has an icon box.
                        TheDataNetDevice.DeviceIconBox.UpdateBatteryState(TheDataNetDevice.BatteryLevel, true);
                    }

                    if (TheDataNetDevice.IsRepeater)
                    {
                        // Repeaters are marked as received here, so their next status message
                        // takes the immediate alarm-update branch above.
                        TheDataNetDevice.ReceivedStatus = true;
                    }

                    // Handling the response for enquiry commands
                    if (TheDataNetDevice.CommandQueue != null)
                    {
                        // Only the command at the head of the queue is checked. AnswerReceived
                        // runs only when that command is RequestZigBeeStatus, so an unsolicited
                        // status report does not complete some other pending command.
                        CommandParameters TheCommandParameters = TheDataNetDevice.CommandQueue.GetCurrentCommand();

                        if (TheCommandParameters != null)
                        {
                            if (TheCommandParameters.CommandOpCode == OpCodeEnum.RequestZigBeeStatus)
                            {
                                AnswerReceived(TheDataNetDevice);
                            }
                        }
                    }

                    // When subscribed, both battery alarm callbacks run on every status message,
                    // after BatteryLevel has been updated.
                    if (SendBatteryAlarmEMail != null)
                    {
                        SendBatteryAlarmEMail(TheDataNetDevice);
                    }

                    if (SendBatteryAlarmSMS != null)
                    {
                        SendBatteryAlarmSMS(TheDataNetDevice);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads StringLength bytes starting at CurrentIndex, drops zero bytes, and advances
        /// CurrentIndex past the field. When the length is zero or the message is not strictly
        /// longer than the field's end, it returns an empty string and leaves CurrentIndex
        /// unchanged. For a 10-byte message at index 3, length 6 reads bytes 3 to 8 and leaves the
        /// index at 9, while length 7 returns an empty string with the index still at 3.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        string GetStringFromDataMessage(byte[] DataMessage, ref byte CurrentIndex, byte StringLength)
        {
            string TempStr = "";

            // The sum is computed as int, so it cannot wrap even though both operands are bytes.
            if ((StringLength > 0) && (DataMessage.Length > (StringLength + CurrentIndex)))
            {
                for (byte i = 0; i < StringLength; i++)
                {
                    if (DataMessage[CurrentIndex] != 0x00)
                    {
                        TempStr += Convert.ToChar(DataMessage[CurrentIndex]);
                    }
                    CurrentIndex++;
                }
            }

            return TempStr;
        }

        /// <summary>
        /// Handles a GSM contact message: two length-prefixed phone numbers are read, logged, and
        /// passed to the TCPToComDevice whose entry matches the device's serial number.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void GSMContactInformationFunc(byte[] DataMessage)
        {
            try
            {
                byte CurrentIndex;
                DataNetDevice TheDataNetDevice = AnalyzeShortHeader(DataMessage, out CurrentIndex);
                SendAckAndSetRouteTableCommand(TheDataNetDevice);

                if (TheDataNetDevice != null)
                {
                    WriteToLog(TheDataNetDevice.GetLogInfoStampStr() + " *** GSMContactInformation" + "\n");

                    // Each number is preceded by its length byte. If GetStringFromDataMessage
                    // rejects a length, CurrentIndex does not move past that string, so the second
                    // length byte is then read from inside it.
                    byte StringLength = DataMessage[CurrentIndex++];
                    string TelephoneNumber1 = GetStringFromDataMessage(DataMessage, ref CurrentIndex, StringLength);

                    StringLength = DataMessage[CurrentIndex++];
                    string TelephoneNumber2 = GetStringFromDataMessage(DataMessage, ref CurrentIndex, StringLength);

                    WriteToLog("Tel1 = " + TelephoneNumber1 + ",  Tel2 = " + TelephoneNumber2 + "\n");

                    // The numbers are parsed and logged before this lookup, so a missing GSM entry
                    // only loses the update, and the miss is written to the log.
                    TCPToComDevice GSMDeviceInfo = SettingsFile.BaseSettings.TCPToComDeviceList.GetTCPToComDevice(TheDataNetDevice.SerialNumber);

                    if (GSMDeviceInfo != null)
                    {
                        GSMDeviceInfo.PopulatePhoneNumbers(new string[] { TelephoneNumber1, TelephoneNumber2 });
                    }
                    else
                    {
                        WriteToLog("ERROR GSMDeviceInfo == NULL");
                    }

                    // Handling the response for enquiry commands
                    if (TheDataNetDevice.CommandQueue != null)
                    {
                        CommandParameters TheCommandParameters = TheDataNetDevice.CommandQueue.GetCurrentCommand();

                        if (TheCommandParameters != null)
                        {
                            // Only a pending RequestGSMContactInformation at the head of the queue
                            // is completed by this message.
                            if (TheCommandParameters.CommandOpCode == OpCodeEnum.RequestGSMContactInformation)
                            {
                                AnswerReceived(TheDataNetDevice);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Handles a GSM network settings message: a big-endian port followed by length-prefixed
        /// DNS and APN strings, stored on the TCPToComDevice matched by serial number.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void GSMDNSAddressPortFunc(byte[] DataMessage)
        {
            try
            {
                byte CurrentIndex;
                DataNetDevice TheDataNetDevice = AnalyzeShortHeader(DataMessage, out CurrentIndex);
                SendAckAndSetRouteTableCommand(TheDataNetDevice);

                if (TheDataNetDevice != null)
                {
                    WriteToLog(TheDataNetDevice.GetLogInfoStampStr() + " *** GSMDNSAddressPortFunc" + "\n");

                    TCPToComDevice GSMDeviceInfo = SettingsFile.BaseSettings.TCPToComDeviceList.GetTCPToComDevice(TheDataNetDevice.SerialNumber);

                    // Unlike the contact handler, the payload is parsed only when a matching GSM
                    // entry exists; otherwise it is left unread and only an error is logged.
                    if (GSMDeviceInfo != null)
                    {
                        // The first byte read is the high byte, so bytes 0x1F 0x90 give port 8080.
                        GSMDeviceInfo.DevicePort = (uint)(DataMessage[CurrentIndex++] * 256 + DataMessage[CurrentIndex++]);

                        byte StringLength = DataMessage[CurrentIndex++];
                        GSMDeviceInfo.DeviceDNSAddress = GetStringFromDataMessage(DataMessage, ref CurrentIndex, StringLength);

                        StringLength = DataMessage[CurrentIndex++];
                        GSMDeviceInfo.DeviceAPNAddress = GetStringFromDataMessage(DataMessage, ref CurrentIndex, StringLength);
                    }
                    else
                    {
                        WriteToLog("ERROR GSMDeviceInfo == NULL");
                    }

                    // Handling the response for enquiry commands
                    if (TheDataNetDevice.CommandQueue != null)
                    {
                        CommandParameters TheCommandParameters = TheDataNetDevice.CommandQueue.GetCurrentCommand();

                        if (TheCommandParameters != null)
                        {
                            // Only a pending RequestDNSAddressPort at the head of the queue is
                            // completed, even when the GSM entry was missing and nothing was
                            // stored.
                            if (TheCommandParameters.CommandOpCode == OpCodeEnum.RequestDNSAddressPort)
                            {
                                AnswerReceived(TheDataNetDevice);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
