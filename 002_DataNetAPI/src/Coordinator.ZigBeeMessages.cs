/*
 * Handlers for incoming ZigBee messages from devices. Each one decodes a message header with
 * AnalyzeHeader, AnalyzeShortHeader or AnalyzeIncomingRouteTableHeader, which returns the sending
 * DataNetDevice and, through the out byte, the index of the first payload byte. The handler then
 * reads the payload forward by advancing that index. Most handlers first call
 * SendAckAndSetRouteTableCommand with the device, even when it is null, and only then check the
 * device and the message length. The decoded values update device state such as Offline, alarms,
 * battery, calibration and route parents, raise the matching Coordinator event, and in some cases
 * complete the device's current queued command through AnswerReceived or
 * FirmwarePacketWasReceived.
 */
#region USING_DIRECTIVES
using DataNetBase;
using SysInfo;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CFR;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
#endregion

namespace DataNetAPI
{
    //DataNetAPI Class
    public partial class Coordinator
    {
        #region ZigBee Functions

        #region PRIVATE FUNCTIONS
        /// <summary>
        /// Stores one calibration message into the four calibration parameter sets of the device.
        /// For each of the slots 4, 7, 8 and 9 there is one shared factor value and four per-set
        /// zero values.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeCalibrationData2Func(byte[] DataMessage)
        {
            byte i;
            DataNetDevice D = AnalyzeHeader(DataMessage, out i);

            SendAckAndSetRouteTableCommand(D);
            // The payload holds one unsigned 16-bit factor and sixteen signed 16-bit zeros, so it
            // is 2 + 16 * 2 = 34 bytes. A shorter message updates nothing, and no pending command
            // is completed.
            if (D != null && i + 34 <= DataMessage.Length)
            {
                // Only one factor is read from the message. The chained assignment writes that
                // same value to slot 4 of all four parameter sets.
                D.CalibrationParametersArray[0].FactorArray[4] = D.CalibrationParametersArray[3].FactorArray[4] = D.CalibrationParametersArray[2].FactorArray[4] = D.CalibrationParametersArray[1].FactorArray[4] = GetNextUShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[0].ZeroArray[4] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[1].ZeroArray[4] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[2].ZeroArray[4] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[3].ZeroArray[4] = GetNextShortValue(DataMessage, ref i);

                // Slots 7, 8 and 9 carry no factor of their own in this message. They reuse the
                // factor just stored in slot 4, and only their zero values come from the payload.
                D.CalibrationParametersArray[0].FactorArray[7] = D.CalibrationParametersArray[3].FactorArray[7] = D.CalibrationParametersArray[2].FactorArray[7] = D.CalibrationParametersArray[1].FactorArray[7] = D.CalibrationParametersArray[0].FactorArray[4];
                D.CalibrationParametersArray[0].ZeroArray[7] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[1].ZeroArray[7] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[2].ZeroArray[7] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[3].ZeroArray[7] = GetNextShortValue(DataMessage, ref i);

                D.CalibrationParametersArray[0].FactorArray[8] = D.CalibrationParametersArray[3].FactorArray[8] = D.CalibrationParametersArray[2].FactorArray[8] = D.CalibrationParametersArray[1].FactorArray[8] = D.CalibrationParametersArray[0].FactorArray[4];
                D.CalibrationParametersArray[0].ZeroArray[8] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[1].ZeroArray[8] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[2].ZeroArray[8] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[3].ZeroArray[8] = GetNextShortValue(DataMessage, ref i);

                D.CalibrationParametersArray[0].FactorArray[9] = D.CalibrationParametersArray[3].FactorArray[9] = D.CalibrationParametersArray[2].FactorArray[9] = D.CalibrationParametersArray[1].FactorArray[9] = D.CalibrationParametersArray[0].FactorArray[4];
                D.CalibrationParametersArray[0].ZeroArray[9] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[1].ZeroArray[9] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[2].ZeroArray[9] = GetNextShortValue(DataMessage, ref i);
                D.CalibrationParametersArray[3].ZeroArray[9] = GetNextShortValue(DataMessage, ref i);

                // The queued command is completed only when it is a calibration data request
                // waiting for message index 2. Any other current command is left pending even
                // though the data above has already been stored.
                if (D.CommandQueue != null)
                {
                    CommandParameters e = D.CommandQueue.GetCurrentCommand();
                    if (e != null)
                        if (e.CommandOpCode == OpCodeEnum.RequestCalibrationData)
                            if (e.CalibrationMessageIndex == 2)
                                AnswerReceived(D);
                }
            }
        }

        /// <summary>
        /// Handles a device asking to be shown on screen. It marks the device online, refreshes its
        /// icon, and notifies MarkOnScreenEvent subscribers.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeMarkDeviceOnScreenFunc(byte[] DataMessage)
        {
            byte j;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out j);

            SendAckAndSetRouteTableCommand(D);
            if (D != null)
            {
                D.Offline = false;
                D.UpdateIconState();
                //Check if the MarkOnScreenEvent != null in case someone forgot..
                if(MarkOnScreenEvent != null)
                MarkOnScreenEvent(this, new DataNetDeviceEventArgs(D));
            }
            // The log line is written for every known device, including those that took the branch
            // above.
            if (D != null)
                WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeeMarkDeviceOnScreenFunc\n");
        }

        //This function will respond to an ACK request message from a device
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeePrintErrorDebugMessage(byte[] DataMessage, string str)
        {
            // Parses the short header only to find the sender so that it can be acknowledged. The
            // whole raw message, together with the caller's label, is then passed to
            // PrintSentCommandToBuffer.
            byte j;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out j);
            SendAckAndSetRouteTableCommand(D);
            PrintSentCommandToBuffer(DataMessage, str); 
        }

        /// <summary>
        /// Turns a firmware event log message into readable text and hands it to
        /// SaveMaintenanceLog. When the device is known, the text starts with a line identifying
        /// it. After that comes one line per 6-byte entry: four timestamp bytes, an event code
        /// byte, and a detail byte.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeePrintFWEventLog(byte[] DataMessage, string str)
        {
            try
            {
                byte i;
                DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

                SendAckAndSetRouteTableCommand(D);

                // The report is built even when the device is unknown. In that case it holds only
                // the entry lines.
                string ResultStr = "\r\n";
                Int16 headerSize;

                if (D != null)
                    ResultStr += D.Comment + " - SN: " + D.SerialNumber.ToString() + " - " + D.DeviceType.ToString() + " - Battery: " + D.GetBatteryStringForReport() + " - 0x" + D.NetworkID.ToString("X4") + "\r\n";

                // The message type byte selects how many entries are parsed: type 251 gives 11
                // entries, 252 gives 10, and 254 gives 1. Any other type gives 0, so the report
                // has no entry lines. The variable named headerSize is this remaining entry count.
                if (DataMessage[1] == 251) headerSize = 11;
                else if (DataMessage[1] == 252) headerSize = 10;
                else if (DataMessage[1] == 254) headerSize = 1;
                else headerSize = 0;

                // Parsing stops when the entry count runs out or fewer than seven bytes remain
                // after i. For example, with type 252, i = 10 and a 60-byte message, entries start
                // at 10, 16, ... 52, and the loop ends at i = 58 even though it has done only 9 of
                // the 10 entries.
                while ((i + 6 < DataMessage.Length) && (headerSize > 0))
                {
                    headerSize--;

                    str = "";
                    // The six raw bytes of the entry are shown in hex before its decoded text.
                    for (Int16 ii = i; ii < i + 6; ii++)
                        str += DataMessage[ii].ToString("X2") + " ";
                    str += " - ";

                    // An entry whose timestamp bytes are all 0xFF is reported as empty. The whole
                    // 6 bytes are skipped without reading the event code.
                    if ((DataMessage[i] == 255) && (DataMessage[i + 1] == 255) && (DataMessage[i + 2] == 255) && (DataMessage[i + 3] == 255))
                    {
                        str += "No Log\r\n";
                        i += 6;
                        ResultStr += str;
                        continue;
                    }

                    DateTime D_T;

                    // An all-zero timestamp prints a placeholder. Otherwise the four bytes are
                    // passed to Hex2DateTime in message order, because C# evaluates arguments left
                    // to right. In both cases, and also when the conversion fails, exactly four
                    // bytes are consumed.
                    if ((DataMessage[i] == 0) && (DataMessage[i + 1] == 0) && (DataMessage[i + 2] == 0) && (DataMessage[i + 3] == 0))
                    {
                        str += "--.--.--. --:--:-- ";
                        i += 4;
                    }
                    else if (Hex2DateTime(DataMessage[i++], DataMessage[i++], DataMessage[i++], DataMessage[i++], out D_T)) str += D_T.ToString("dd.MM.yy HH:mm:ss") + " ";
                    else str += "Date Time Error    ";

                    // Every branch below consumes the event code and the detail byte, so each
                    // entry takes 6 bytes in total. Codes 3, 8 and unknown codes skip the detail
                    // byte without decoding it, while codes 4 to 7 map it to a reason string.
                    if (DataMessage[i] == 3)
                    {
                        str += " - Reset Pic register\r\n";
                        i += 2;
                    }
                    else if (DataMessage[i] == 4)
                    {
                        str += " - Reset - ";
                        i++;
                        if (DataMessage[i] == 1) str += "Repeater change to Substitute receiver\r\n";
                        else if (DataMessage[i] == 2) str += "Repeater change to receiver\r\n";
                        else if (DataMessage[i] == 3) str += "Reset via keyboard\r\n";
                        else if (DataMessage[i] == 4) str += "On debug command 0xEA\r\n";
                        else if (DataMessage[i] == 5) str += "On Reset command\r\n";
                        else if (DataMessage[i] == 6) str += "On Leave_Network command\r\n";
                        else if (DataMessage[i] == 7) str += "Reset after New Firmware updated to run Bootloader\r\n";
                        else if (DataMessage[i] == 255) str += "Coordinator Reset (not relevant)\r\n";
                        else str += "Unknown\r\n";
                        i++;
                    }
                    else if (DataMessage[i] == 5)
                    {
                        str += " - Stop - ";
                        i++;
                        if (DataMessage[i] == 1) str += "At startup, if the logger was running and the time-date is bad\r\n";
                        else if (DataMessage[i] == 2) str += "Analoge_Measure: if batt level is to low\r\n";
                        else if (DataMessage[i] == 3) str += "Before leaving the network via keyboard\r\n";
                        else if (DataMessage[i] == 4) str += "Before turn off via keyboard\r\n";
                        else if (DataMessage[i] == 5) str += "After Setup with logger stop bit set\r\n";
                        else if (DataMessage[i] == 6) str += "On Stop command\r\n";
                        else if (DataMessage[i] == 7) str += "On Leave_Network command via ZigBee\r\n";
                        else if (DataMessage[i] == 8) str += "At Turn_Off_Device routine\r\n";
                        else if (DataMessage[i] == 9) str += "DaqLink only: cyclic mode off and full memory\r\n";
                        else str += "Unknown\r\n";
                        i++;
                    }
                    else if (DataMessage[i] == 6)
                    {
                        str += " - Run - ";
                        i++;
                        if (DataMessage[i] == 1) str += "After Setup and RUN command\r\n";
                        else if (DataMessage[i] == 2) str += "On Run Logger command\r\n";
                        else if (DataMessage[i] == 3) str += "At startup, if the logger was running and the time/date is GOOD\r\n";
                        else if (DataMessage[i] == 255) str += "DaqLink only: NA\r\n";
                        else str += "Unknown\r\n";
                        i++;
                    }
                    else if (DataMessage[i] == 7)
                    {
                        str += " - General Event - ";
                        i++;
                        if (DataMessage[i] == 1) str += "New Time Date Updated\r\n";
                        else if (DataMessage[i] == 2) str += "Found Parent\r\n";
                        else if (DataMessage[i] == 3) str += "Lost Parent signal\r\n";
                        else str += "Unknown\r\n";
                        i++;
                    }
                    else if (DataMessage[i] == 8)
                    {
                        str += " - Low Battery\r\n";
                        i += 2;
                    }
                    else
                    {
                        str += " - Unknown\r\n";
                        i += 2;
                    }
                    ResultStr += str;
                }

                // Any exception during parsing, such as reading past the end of the message, skips
                // this save and is logged instead.
                SaveMaintenanceLog(ResultStr);
            }
            catch (Exception ex) { GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator ZigBeePrintFWEventLog - " + ex.Message); }
        }

        /// <summary>
        /// Applies a battery level report. It is accepted only from a known device whose status has
        /// already been received and only if the payload has at least one byte.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeBatteryLevelChangedFunc(byte[] DataMessage)
        {
            byte i;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

            SendAckAndSetRouteTableCommand(D);
            if (D != null && D.ReceivedStatus && i < DataMessage.Length)
            {
                D.Offline = false;

                // The icon is refreshed here with the stored level, before the new byte is read,
                // and then refreshed again below with the new level.
                if (D.DeviceIconBox != null)
                    D.DeviceIconBox.UpdateBatteryState(D.BatteryLevel, true);

                // The level is the single payload byte, logged as a percentage.
                D.BatteryLevel = DataMessage[i++];

                if (BatteryLevelChangedEvent != null)
                    BatteryLevelChangedEvent(this, new DataNetDeviceEventArgs(D));

                if (D.DeviceIconBox != null)
                    D.DeviceIconBox.UpdateBatteryState(D.BatteryLevel, true);

                WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeeBatteryLevelChangedFunc " + D.BatteryLevel.ToString() + "%\n");

                // The e-mail and SMS alarm delegates are invoked on every accepted battery report,
                // if they are set.
                if (SendBatteryAlarmEMail != null) SendBatteryAlarmEMail(D);
                if (SendBatteryAlarmSMS != null) SendBatteryAlarmSMS(D);
            }
        }

        //This reply is where we currently test whether the unit passes or fails the test.
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeRepeaterTransmissionLevelTestReplyFunc(byte[] DataMessage)
        {
            // Records the result of a repeater transmission level test in the device tooltip text.
            // It then completes the current command, but only if that command is this test and the
            // reply's mode matches the mode that was requested.
            byte i;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

            SendAckAndSetRouteTableCommand(D);
            if (D != null)
            {
                if (D.CommandQueue != null)
                {
                    CommandParameters c = D.CommandQueue.GetCurrentCommand();
                    if (c != null)
                    {
                        Int16 headerSize = 6;
                        // The check requires the mode byte, six result bytes and at least one
                        // further byte after i. Shorter replies are ignored, and the command stays
                        // pending.
                        if (i + headerSize + 1 < DataMessage.Length)
                        {
                            byte TestMode = DataMessage[i++];
                            if ((c.CommandOpCode == OpCodeEnum.RequestRepeaterTransmissionLevelTest) && (c.RepeaterTransmissionLevelTestMode == TestMode))
                            {
                                string s = "";

                                if (TestMode == 3) s = "3. Unit exited test mode successfully";
                                else
                                {
                                    int TotalResult = 0;
                                    // The six result bytes are summed and integer-divided by 6.
                                    // For example, 40, 50, 60, 70, 80 and 90 sum to 390, giving
                                    // 65, which is reported as Pass. Any average of 50 or more
                                    // passes.
                                    for (int j = 0; j < headerSize; j++)
                                        TotalResult += DataMessage[i++];
                                    //Average Result
                                    TotalResult /= headerSize;   //6
                                    if (TestMode == 1) s += "1. Non PA channel:  " + TotalResult.ToString() + "%";
                                    else if (TestMode == 2) s += "2. PA channel:  " + TotalResult.ToString() + "%";

                                    if (TotalResult >= 50)
                                        s += ": Pass";
                                    else
                                        s += ": Fail";
                                }

                                // The line is appended only if the same text is not already
                                // present, so identical results from repeated replies appear once.
                                if (!D.ExtraToolTipInfoString.Contains(s))
                                    D.ExtraToolTipInfoString = D.ExtraToolTipInfoString + s + "\r\n";

                                // Mode 3 carries no result bytes. It only records the exit message
                                // before completing the command.
                                AnswerReceived(D);
                            }
                        }
                    }
                }
            }
        }

        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeOutputStatusChangedFunc(byte[] DataMessage)
        {
            // Applies an output status report from the single payload byte.
            byte i;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

            SendAckAndSetRouteTableCommand(D);
            if (D != null && i < DataMessage.Length)
            {
                D.Offline = false;
                D.UpdateIconState();
                // Only a value of 1 means closed. Any other byte value is treated as open.
                D.OutputStatusClosed = DataMessage[i++] == 1 ? true : false;

                if (OutputStatusChangedEvent != null)
                    OutputStatusChangedEvent(this, new DataNetDeviceEventArgs(D));
            }
            if (D != null)
                WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeeOutputStatusChangedFunc\n");
        }

        /// <summary>
        /// Clears the device's alarm flag and resets every active sensor that is not in the Normal
        /// state.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeResetAlarmFunc(byte[] DataMessage)
        {
            byte i;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

            SendAckAndSetRouteTableCommand(D);
            if (D != null)
            {
                D.Offline = false;

                D.AlarmStatus = false;
                // The loop runs up to the device's maximum sensor count and indexes SensorInfoList
                // directly, so the list is expected to have at least that many entries.
                for (int j = 0; j < D.GetMaximumNumberOfSensors(); j++)
                    if (D.SensorInfoList[j].ActiveSensor && (D.SensorInfoList[j].AlarmStatus != AlarmStatusEnum.Normal))
                    {
                        D.SensorInfoList[j].AlarmStatus = AlarmStatusEnum.Normal;

                        // In CFR mode, each sensor that was actually reset gets its own audit
                        // record. Sensors already Normal are not recorded.
                        if (SettingsFile.BaseSettings.CFRMode)
                            SettingsFile.CFRDB.AddActionToDataBase(DataBaseActions.ActionResetAlarm, "", (Int64)D.SerialNumber, "", D.SensorInfoList[j].SensorName + " Reset Alarm");
                    }

                D.UpdateIconState();
            }
            if (D != null)
                WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeeResetAlarmFunc\n");
        }

        /// <summary>
        /// Applies an alarm status change. The payload layout depends on the device's firmware
        /// version.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeAlarmStatusChangeFunc(byte[] DataMessage)
        {
            // This counter records how far processing got. It is written to the log on an
            // exception so the failing step can be located.
            Int16 CatchFromVersionInfo = 0;
            try
            {
                byte i;
                DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

                CatchFromVersionInfo = 1;

                SendAckAndSetRouteTableCommand(D);

                if (D != null)
                {
                    CatchFromVersionInfo = 2;
                    D.Offline = false;
                    CatchFromVersionInfo = 3;
                    // Firmware below 1.2 sends three bytes: the device alarm flag, a sensor number
                    // counting from 1, and that sensor's new alarm status.
                    if (D.FirmwareVersion < 1.2f)
                    {
                        D.AlarmStatus = DataMessage[i++] == 1 ? true : false;
                        // A sensor number of 0 becomes -1 and fails the range check below. In that
                        // case only the device flag is applied.
                        int SensorIndex = DataMessage[i++] - 1;
                        if ((SensorIndex >= 0) && (SensorIndex < SensorInformation.MaxSensors) && (SensorIndex < D.SensorInfoList.Count))
                        {
                            D.SensorInfoList[SensorIndex].AlarmStatus = (AlarmStatusEnum)DataMessage[i++];
                            if (SensorAlarmStatusChangedEvent != null)
                                SensorAlarmStatusChangedEvent(D, (SensorIndexEnum)(byte)SensorIndex, DateTime.Now, D.SensorInfoList[SensorIndex].AlarmStatus, D.SensorInfoList[SensorIndex].GetLastSample());
                            WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeeAlarmStatusChangeFunc ***   SensorName: " + D.SensorInfoList[SensorIndex].SensorName+" - "+ D.SensorInfoList[SensorIndex].AlarmStatus.ToString() + "\n");
                        }
                        // The device-level change is reported even when the sensor index was out
                        // of range.
                        DeviceAlarmStatusChange(D, D.AlarmStatus);
                    }
                    else
                    {
                        DateTime Date = DateTime.Now;
                        byte j = 0;
                        CatchFromVersionInfo = 4;
                        //From Firmware 1.37, we have information about the sample time
                        //so the alarm time could be re calculated
                        if (D.FirmwareVersion > 1.37f)
                        {
                            // For firmware above 1.37, the sample timestamp starts three bytes
                            // past i, followed by a sample interval count byte. The alarm time is
                            // then moved forward from that timestamp instead of using the receive
                            // time.
                            j = (byte)(i + 3);

                            if (Hex2DateTime(DataMessage[j++], DataMessage[j++], DataMessage[j++], DataMessage[j++], out Date))
                            {
                                byte TimeInterval = DataMessage[j++];
                                // The interval count is reduced by one before use. For example,
                                // with 60 seconds between samples and a byte value of 3, the alarm
                                // time becomes the timestamp plus 2 * 60 = 120 seconds. A value of
                                // 0 or 1 leaves the timestamp unchanged.
                                if (TimeInterval > 0)
                                    TimeInterval--;

                                // If Hex2DateTime fails, this adjustment is skipped. Date then
                                // holds whatever the out parameter received rather than the
                                // receive time.
                                TimeSpan t = new TimeSpan(0, 0, (D.TimeBetweenSamples * TimeInterval));
                                Date = Date + t;
                            }
                        }

                        CatchFromVersionInfo = 5;
                        // For firmware 1.37 and below, j is still 0 here, so a DNL804 passes 4 and
                        // other devices pass 0.
                        if (D.DeviceType == DeviceTypeEnum.DNL804)
                            j += 4;     //On new 4 sensors version, move 4 positions, lets the byte 6 be in place 

                        // UpdateAlarmStatus receives the payload index by reference, together with
                        // the computed alarm time and the offset j. The rest of the parsing for
                        // newer firmware happens there.
                        UpdateAlarmStatus(D, DataMessage, ref i, Date, j);

                        CatchFromVersionInfo = 6;
                    }
                    CatchFromVersionInfo = 7;
                }
                WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeeAlarmStatusChangeFunc\n");
            }
            catch (Exception ex) { GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator ZigBeeAlarmStatusChangeFunc - " + ex.Message); WriteToLog("ERROR ZigBeeAlarmStatusChangeFunc " + CatchFromVersionInfo.ToString() + "\n"); }
        }

        /// <summary>
        /// Handles a device turning itself off by passing it to DataNetDeviceIsOffline. Any
        /// exception is logged, not propagated.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeTurnOffFunc(byte[] DataMessage)
        {
            try
            {
                byte i;
                DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

                SendAckAndSetRouteTableCommand(D);
                if (D != null)
                {
                    DataNetDeviceIsOffline(D);
                }

                WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeeTurnOffFunc\n");
            }
            catch (Exception ex) { GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator ZigBeeTurnOffFunc - " + ex.Message); WriteToLog("ERROR ZigBeeTurnOffFunc\n"); }
        }

        /// <summary>
        /// Passes the children table payload to AnalyzeChildrenTable, which continues from the
        /// payload index. No acknowledgement is sent from this handler.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeIncomingChildrenTableFunc(byte[] DataMessage)
        {
            byte i;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);
            if (D != null)
                AnalyzeChildrenTable(D, DataMessage, ref i);
        }

        /// <summary>
        /// Rebuilds the chain of parent links for a device from the list of network IDs in its
        /// route, and stores the raw route bytes on the device.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeIncomingRouteTable(byte[] DataMessage)
        {
            byte i;
            DataNetDevice D = AnalyzeIncomingRouteTableHeader(DataMessage, out i);
            if (D != null && i < DataMessage.Length)
            {
                // The first payload byte counts route entries. Each entry is a 2-byte network ID,
                // so a count of 3 gives 6 bytes.
                byte ParentRouteTableSize = (byte)(DataMessage[i++] * 2);
                // Routes longer than 20 bytes (10 hops) or extending past the message end are
                // dropped, and nothing is changed.
                if (ParentRouteTableSize > 20 || (ParentRouteTableSize + i) > DataMessage.Length)
                    return;

                // A count of 0 means the device is parented directly to the device connected over
                // USB.
                if (ParentRouteTableSize < 2)
                    D.ParentDataNetDeviceInfo = this.USBConnectedDeviceInfo;
                else
                {
                    byte[] DeviceRouteTable = new byte[ParentRouteTableSize];

                    UInt16 NetworkID;
                    DataNetDevice ParentDevice = null;
                    DataNetDevice DNDevice = D;
                    for (byte j = 0; j < ParentRouteTableSize; j += 2)
                    {
                        // Network IDs are little-endian: for example, bytes 0x34 and 0x12 give
                        // 0x1234. The same two bytes are copied into the route array in their
                        // original order.
                        NetworkID = (UInt16)(DataMessage[i + 1] * 256 + DataMessage[i]);
                        DeviceRouteTable[j] = DataMessage[i++];
                        DeviceRouteTable[j + 1] = DataMessage[i++];
                        ParentDevice = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(NetworkID);
                        //Some Devices know about parents that are not part of the devicelist yet.
                        if (ParentDevice == null)
                            return;
                        // Each listed device becomes the parent of the previous one. For example,
                        // IDs 0x1234 and 0x5678 make 0x1234 the parent of the device, 0x5678 the
                        // parent of 0x1234, and the USB-connected device the parent of 0x5678.
                        DNDevice.ParentDataNetDeviceInfo = ParentDevice;
                        DNDevice = ParentDevice;
                    }
                    if (DNDevice != null)
                        DNDevice.ParentDataNetDeviceInfo = this.USBConnectedDeviceInfo;

                    // The route array is stored only when every ID in the route was found.
                    D.RouteTable = DeviceRouteTable;
                }

                WriteToLog("*** ZigBeeIncomingRouteTable " + D.GetLogInfoStampStr());
                PrintTableRoute(D);

            }
        }

        /// <summary>
        /// Forwards a firmware upload packet acknowledgement to FirmwarePacketWasReceived, but only
        /// while the device's current command is a file upload packet.
        /// </summary>
        [BrowsableAttribute(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeePacketWasProcessedFunc(byte[] DataMessage)
        {
            byte i;
            DataNetDevice D = AnalyzeShortHeader(DataMessage, out i);

            SendAckAndSetRouteTableCommand(D);
            if (D != null)
            {
                // Firmware above 1.3 sends a 3-byte packet number, and older firmware sends 2
                // bytes. A message too short for that size is ignored.
                int packetNumberSize = D.FirmwareVersion > 1.3 ? 3 : 2;
                if (i + packetNumberSize > DataMessage.Length)
                    return;

                int prmPacketNumber = 0;
                // The packet number is big-endian: for example, bytes 0x01, 0x02 and 0x03 give
                // 0x010203, which is 66051. The bytes are read in order because each i++ is
                // evaluated left to right.
                if (D.FirmwareVersion > 1.3)
                    prmPacketNumber = DataMessage[i++] * 256 * 256 + DataMessage[i++] * 256 + DataMessage[i++];
                else prmPacketNumber = DataMessage[i++] * 256 + DataMessage[i++];

                // The number is logged with at least four hex digits, so 3-byte values show as
                // five or six digits.
                WriteToLog(D.GetLogInfoStampStr() + " *** ZigBeePacketWasProcessedFunc 0x" + prmPacketNumber.ToString("X4") + "\n");

                if (D.CommandQueue != null)
                {
                    CommandParameters c = D.CommandQueue.GetCurrentCommand();
                    if (c != null)
                        if (c.CommandOpCode == OpCodeEnum.FileUploadPacket)
                            FirmwarePacketWasReceived(D, prmPacketNumber);  //PACKET #
                }
            }
        }
        #endregion

        #endregion
    }


}
