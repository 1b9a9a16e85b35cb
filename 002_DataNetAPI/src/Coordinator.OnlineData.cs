/*
 * Decodes incoming device radio messages for the coordinator: online and downloaded sensor
 * samples, and two kinds of calibration-parameter answers. Each handler resolves the sending
 * device from the message header, sends an acknowledgement, then reads fields in a fixed order
 * through a byte index that every read advances, so fields must be consumed in exactly the order
 * the message lays them out. Sample handling appends to each sensor's time and value lists on the
 * device object, may archive those lists when the timing no longer lines up, and raises
 * DeviceDataArrivedEvent with the samples that were accepted. Calibration handlers fill the
 * device's calibration parameter sets and call AnswerReceived when the queued command was waiting
 * for that reply.
 */
using System;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using SysInfo;

namespace DataNetAPI
{
    public partial class Coordinator
    {

        /// <summary>
        /// Handles online, download and finished-download sample messages. It returns null on an
        /// exception, when no device is resolved, on an unexpected opcode, or when a download
        /// message fails the command-queue checks; otherwise it returns the device, even when
        /// decoding stops early on a bad length or bad timestamp.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private DataNetDevice ZigBeeOnlineDataFunc(byte[] DataMessage)
        {
            try
            {
                byte idx;
                // idx comes back pointing just past the short header; the fields after it are read
                // in order, starting with the queue progress byte.
                DataNetDevice cdni = AnalyzeShortHeader(DataMessage, out idx);
                // The acknowledgement is sent before any validation, so the device is acknowledged
                // even if the message is later rejected.
                SendAckAndSetRouteTableCommand(cdni, DataMessage[10]);

                if (cdni != null)
                {
                    if (!cdni.ReceivedStatus)
                        WriteToLog("NO ReceivedStatus\n");
                    else
                    {
                        DataNetDeviceDataEventArgs ddArgs = new DataNetDeviceDataEventArgs(cdni);

                        // The device is marked online as soon as a message with a received status
                        // arrives, before the opcode or payload is checked.
                        cdni.Offline = false;

                        OpCodeEnum CurrentOpCode = (OpCodeEnum)DataMessage[1];
                        byte QueueProgress = DataMessage[idx++];
                        byte NumberOfFrames = DataMessage[idx++];
                        byte NumberOfSamplesForEachSensor = DataMessage[idx++];

                        UInt16 samplingTime = GetNextUShortValue(DataMessage, ref idx);

                        byte MessageSequence = 0;
                        // Only devices with firmware newer than 2.33 include a message sequence
                        // byte; for older firmware it stays 0 and the following fields start one
                        // byte earlier.
                        if (cdni.FirmwareVersion > 2.33)
                            MessageSequence = DataMessage[idx++];

                        switch (CurrentOpCode)
                        {
                            case OpCodeEnum.ZigBeeOnlineData:
                            case OpCodeEnum.ZigBeeDownloadData:
                            case OpCodeEnum.ZigBeeFinishedDownloading:
                                // Download messages are accepted only as replies to a queued
                                // command; online data skips these checks.
                                if (CurrentOpCode != OpCodeEnum.ZigBeeOnlineData)
                                {
                                    if (cdni.CommandQueue == null)
                                    {
                                        WriteToLog("------ 1 ------CurrentDataNetDeviceInfo.CommandQueue == null\n");
                                        cdni.UpdateIconState();
                                        return null;
                                    }
                                    CommandParameters curCmd = cdni.CommandQueue.GetCurrentCommand();
                                    if (curCmd == null)
                                    {
                                        WriteToLog("------ 2 ------CurrentCommand == null\n");
                                        cdni.UpdateIconState();
                                        return null;
                                    }
                                    // Rejects the message only when the command is not
                                    // DownloadUnsentData and the message is not
                                    // ZigBeeDownloadData. A ZigBeeDownloadData message passes
                                    // regardless of the command, while ZigBeeFinishedDownloading
                                    // needs a DownloadUnsentData command.
                                    if ((curCmd.CommandOpCode != OpCodeEnum.DownloadUnsentData) && (CurrentOpCode != OpCodeEnum.ZigBeeDownloadData))
                                    {
                                        WriteToLog("------ 3 ------CurrentCommand.CommandOpCode != CurrentOpCode\n");
                                        cdni.UpdateIconState();
                                        return null;
                                    }
                                    if (cdni.CommandQueue.GetCommandQueueStatus() != CommandQueueStatusEnum.WaitingForFullAnswer)
                                    {
                                        // If the queue is not already waiting for the full answer,
                                        // data is still accepted when the sequence byte echoes the
                                        // current command's sequence, which needs firmware above
                                        // 2.33. This return skips UpdateIconState.
                                        if (cdni.FirmwareVersion <= 2.33 || curCmd.MessageSequence != MessageSequence)
                                        {
                                            WriteToLog("NO MessageReceived before downloaded data arrived or wrong MessageSequence\n");
                                            return null;
                                        }
                                    }
                                }

                                WriteToLog(cdni.GetLogInfoStampStr() + " (" + QueueProgress.ToString() + ")\n");

                                byte i;
                                byte NumberOfActiveSensors = 0;
                                // Only the first six sensor slots are examined, and the same
                                // exists-and-active test decides later which slots take two bytes
                                // of sample data.
                                for (i = 0; i < 6; i++)
                                {
                                    if (cdni.SensorInfoList[i].SensorExists && cdni.SensorInfoList[i].ActiveSensor)
                                        NumberOfActiveSensors++;
                                }

                                // The length check counts only the two-byte samples. For example,
                                // 2 frames × 3 samples × 2 active sensors × 2 = 24 bytes must fit
                                // after idx. Zero samples per sensor is rejected outright.
                                if ((NumberOfSamplesForEachSensor == 0) || (idx + NumberOfFrames * NumberOfSamplesForEachSensor * NumberOfActiveSensors * 2 > DataMessage.Length))
                                {
                                    WriteToLog("Online Data Error in " + cdni.GetLogInfoStampStr() + "\n");
                                    if (NumberOfSamplesForEachSensor == 0)
                                        WriteToLog("NumberOfSamplesForEachSensor == 0");
                                    else
                                    {
                                        WriteToLog("Expected " + (NumberOfFrames * NumberOfSamplesForEachSensor * NumberOfActiveSensors * 2).ToString() + " Bytes.  Current index is" + idx.ToString() + ".  Message length is" + DataMessage.Length.ToString() + " Bytes");
                                        WriteToLog("NumberOfSamplesForEachSensor = " + NumberOfSamplesForEachSensor.ToString());
                                        WriteToLog("NumberOfFrames = " + NumberOfFrames.ToString());
                                        WriteToLog("NumberOfActiveSensors = " + NumberOfActiveSensors.ToString());
                                    }
                                    cdni.UpdateIconState();
                                    return cdni;
                                }

                                if ((CurrentOpCode == OpCodeEnum.ZigBeeDownloadData) || (CurrentOpCode == OpCodeEnum.ZigBeeFinishedDownloading))
                                {
                                    if (cdni.DeviceIconBox != null)
                                    {
                                        cdni.DeviceIconBox.UpdateQueueProgress(QueueProgress, true);
                                    }
                                    if (cdni.CommandQueue != null)
                                    {
                                        cdni.QueueProgress = QueueProgress;
                                    }
                                }
                                // float.MinValue marks that no temperature has been decoded yet in
                                // this message; it persists across samples and frames once set.
                                float SampleValueTemperature = float.MinValue;
                                // Frames stamped later than now plus the tolerance, or earlier
                                // than MinimumSampleTime, abort decoding of the rest of the
                                // message.
                                MaximumSampleTime = DateTime.Now + TolerableDeviationInSampleTime;
                                for (int frame = 0; frame < NumberOfFrames; frame++)
                                {
                                    bool firstSample = true;
                                    // Each frame starts with four bytes of time (hour, minute,
                                    // second, hundredths) for its first sample; later samples in
                                    // the frame are spaced samplingTime seconds apart.
                                    byte SampleHour = DataMessage[idx++];
                                    byte SampleMinute = DataMessage[idx++];
                                    byte SampleSecond = DataMessage[idx++];
                                    byte SampleCentiSecond = DataMessage[idx++];

                                    // A failed conversion returns the device with any frames
                                    // already decoded kept in the sensor lists, but the data event
                                    // below is not raised.
                                    if (!Hex2DateTime(SampleHour, SampleMinute, SampleSecond, SampleCentiSecond, out DateTime SampleDateTime))
                                    {
                                        cdni.UpdateIconState();
                                        return cdni;
                                    }
                                    if (SampleDateTime > MaximumSampleTime || SampleDateTime < MinimumSampleTime)
                                    {
                                        WriteToLog(cdni.GetLogInfoStampStr() + " - SampleDateTime ERROR!!! " + SampleDateTime.ToString() + "\n");
                                        cdni.UpdateIconState();
                                        return cdni;
                                    }

                                    TimeSpan samplingTimeTimeSpan = new TimeSpan(0, 0, samplingTime);
                                    // Within one sample, the bytes hold one two-byte value per
                                    // active sensor, in slot order 0 to 5.
                                    for (int sample = 0; sample < NumberOfSamplesForEachSensor; sample++)
                                    {
                                        WriteToLog(SampleDateTime.ToString() + "\n");

                                        for (i = 0; i < 6; i++)
                                        {
                                            if (cdni.SensorInfoList[i].SensorExists && cdni.SensorInfoList[i].ActiveSensor)
                                            {
                                                // The checks below run once per frame, on the first
                                                // active sensor only, and use that sensor's history
                                                // for all sensors.
                                                if (firstSample)
                                                {
                                                    firstSample = false;

                                                    if (cdni.DownloadStartTime == DateTime.MinValue)
                                                    {
                                                        if ((CurrentOpCode == OpCodeEnum.ZigBeeDownloadData) || (CurrentOpCode == OpCodeEnum.ZigBeeFinishedDownloading))
                                                        {
                                                            cdni.DownloadStartTime = SampleDateTime;
                                                        }
                                                    }

                                                    if (cdni.SensorInfoList[i].SampleTimeArray.Count > 0)
                                                    {
                                                        TimeSpan diff = SampleDateTime - cdni.SensorInfoList[i].SampleTimeArray[cdni.SensorInfoList[i].SampleTimeArray.Count - 1];
                                                        // If the gap from the last stored time is not a
                                                        // whole multiple of TimeBetweenSamples, the stored
                                                        // data is archived. For example, with 10 seconds
                                                        // between samples, a last time of 12:00:00 and a new
                                                        // time of 12:00:25 give 25 % 10 = 5, so it is
                                                        // archived.
                                                        if ((int)diff.TotalSeconds % cdni.TimeBetweenSamples != 0)
                                                            cdni.ArchiveOnlineData();
                                                        else
                                                        {
                                                            // With at least two stored times, the spacing
                                                            // between the last two is tested too; with only one,
                                                            // the same gap is tested again.
                                                            if (cdni.SensorInfoList[i].SampleTimeArray.Count > 1)
                                                                diff = cdni.SensorInfoList[i].SampleTimeArray[cdni.SensorInfoList[i].SampleTimeArray.Count - 1] - cdni.SensorInfoList[i].SampleTimeArray[cdni.SensorInfoList[i].SampleTimeArray.Count - 2];
                                                            if ((int)diff.TotalSeconds % cdni.TimeBetweenSamples != 0)
                                                                cdni.ArchiveOnlineData();
                                                        }
                                                    }
                                                }
                                                // Gap filling runs only at the frame's first sample
                                                // and only when the run started before the last
                                                // stored time.
                                                if (SettingsFile.DataNetAPISettings.FillMissingData && sample == 0 && cdni.SensorInfoList[i].SampleTimeArray.Count > 0)
                                                {
                                                    DateTime lastTime = cdni.SensorInfoList[i].SampleTimeArray[cdni.SensorInfoList[i].SampleTimeArray.Count - 1];
                                                    if (cdni.RunTime < lastTime)
                                                    {
                                                        // Repeats the last value at each step until the new
                                                        // time. For example, a last time of 12:00:00, a
                                                        // 10-second step and a new time of 12:00:35 add
                                                        // 12:00:10, 12:00:20 and 12:00:30. A zero step is
                                                        // skipped so the loop cannot run forever.
                                                        DateTime sampleTimeOld = lastTime + samplingTimeTimeSpan;
                                                        if (samplingTimeTimeSpan > TimeSpan.Zero && sampleTimeOld < SampleDateTime)
                                                        {
                                                            float lastSampleValue = cdni.SensorInfoList[i].SampleValueArray[cdni.SensorInfoList[i].SampleTimeArray.Count - 1];
                                                            WriteToLog("\nSAMPLE COMPLETION - " + cdni.GetLogInfoStampStr() + " From: " + cdni.SensorInfoList[i].SampleTimeArray[cdni.SensorInfoList[i].SampleTimeArray.Count - 1].ToString() + "  To: " + SampleDateTime.ToString() + "\n");
                                                            while (sampleTimeOld < SampleDateTime)
                                                            {
                                                                WriteToLog("- " + sampleTimeOld.ToString() + "\n");
                                                                cdni.SensorInfoList[i].SampleTimeArray.Add(sampleTimeOld);
                                                                cdni.SensorInfoList[i].SampleValueArray.Add(lastSampleValue);
                                                                sampleTimeOld += samplingTimeTimeSpan;
                                                            }
                                                        }
                                                    }
                                                }
                                                if ((CurrentOpCode == OpCodeEnum.ZigBeeDownloadData) || (CurrentOpCode == OpCodeEnum.ZigBeeFinishedDownloading))
                                                {
                                                    // The flag is cleared before archiving so a pending
                                                    // archive happens once, on the first sensor value of
                                                    // the first download message that sees it set.
                                                    if (cdni.MoveDataBeforeDownload)
                                                    {
                                                        cdni.MoveDataBeforeDownload = false;
                                                        cdni.ArchiveOnlineData();
                                                    }
                                                }
                                                // A value is stored only if its time is strictly
                                                // after the sensor's last stored time, so repeated
                                                // or older samples are dropped. idx still advances
                                                // past them, which keeps later fields aligned.
                                                if ((cdni.SensorInfoList[i].SampleTimeArray.Count == 0) || ((cdni.SensorInfoList[i].SampleTimeArray.Count > 0) && (cdni.SensorInfoList[i].SampleTimeArray[cdni.SensorInfoList[i].SampleTimeArray.Count - 1] < SampleDateTime)))
                                                {
                                                    // Sample values are 16-bit big-endian: the first
                                                    // byte is the high byte.
                                                    UInt16 digitalValue = (UInt16)((UInt16)(DataMessage[idx] << 8) + (UInt16)DataMessage[idx + 1]);
                                                    // in case of Mini2 Deep humidity is compensated
                                                    float sampleValue;
                                                    // Humidity is compensated only with a temperature
                                                    // already decoded in this message. Because slots are
                                                    // visited from 0 upward, a temperature sensor in a
                                                    // higher slot supplies its value from the previous
                                                    // sample, and the first sample is left
                                                    // uncompensated.
                                                    if ((SampleValueTemperature > float.MinValue) && (cdni.SensorInfoList[i].SensorType == SensorTypeEnum.HumidityMini2Deep) && (!cdni.CalibrationRunMode))
                                                    {
                                                        sampleValue = cdni.SensorInfoList[i].GetCompensatedHumidityValueFromDigitalAndTemperature(digitalValue, SampleValueTemperature);
                                                    }
                                                    else
                                                        sampleValue = cdni.SensorInfoList[i].GetSensorValueFromDigitalValue((uint)digitalValue, true, cdni.CalibrationRunMode);

                                                    WriteToLog(i.ToString() + " = (0x" + digitalValue.ToString("X4") + ") " +
                                                               sampleValue.ToString("f") + "\n");

                                                    if (cdni.SensorInfoList[i].SensorType == SensorTypeEnum.TempMini2Deep)
                                                        SampleValueTemperature = sampleValue;

                                                    int numberOfSamples = cdni.SensorInfoList[i].SampleValueArray.Count;
                                                    // The spike filter needs more than three stored
                                                    // values. It compares the new value with the mean of
                                                    // the last three; for example, with 20, 21 and 22
                                                    // (mean 21), a new 70 gives 3.33, which is above 3,
                                                    // so 22 is stored instead. A zero mean with a
                                                    // nonzero value gives infinity and is replaced; zero
                                                    // over zero gives NaN and is kept.
                                                    if (numberOfSamples > 3)
                                                    {
                                                        double averageValue = 0;
                                                        for (int j = 1; j <= 3; j++)
                                                        {
                                                            averageValue += cdni.SensorInfoList[i].SampleValueArray[numberOfSamples - j];
                                                        }
                                                        double ratio = averageValue / 3;
                                                        if ((Math.Abs(sampleValue / ratio) > 3) || (Math.Abs(sampleValue / ratio) < 0.33))
                                                        {
                                                            sampleValue = cdni.SensorInfoList[i].SampleValueArray[numberOfSamples - 1];
                                                        }
                                                    }
                                                    cdni.SensorInfoList[i].SampleTimeArray.Add(SampleDateTime);
                                                    cdni.SensorInfoList[i].SampleValueArray.Add(sampleValue);
                                                    // The event arguments collect only the values stored
                                                    // in this call, after gap filling and spike
                                                    // filtering; filled-in values are not included.
                                                    ddArgs.SensorsDataArray[i].Add(new SampleInfo(SampleDateTime, sampleValue));
                                                }
                                                idx += 2;
                                            }
                                        }
                                        // This is set after every sample, even if all of its
                                        // values were dropped as not newer.
                                        cdni.LastOnlineArrivalTime = SampleDateTime;
                                        // Advances to the next sample's time. After the last
                                        // sample this is one step past it, which is why the
                                        // RunTime assignment below subtracts a step.
                                        SampleDateTime += samplingTimeTimeSpan;
                                    }
                                    // The first decoded frame fixes RunTime at the time of that
                                    // frame's last sample, if it is still unset.
                                    if (cdni.RunTime == DateTime.MinValue)
                                        cdni.RunTime = SampleDateTime - samplingTimeTimeSpan;
                                }

                                if (NumberOfFrames > 0)
                                {
                                    cdni.NewDataWasAddedSinceLastSave = true;
                                    // The event is raised whenever the message had frames, even if
                                    // every value was dropped as not newer, in which case the
                                    // sample lists in ddArgs are empty.
                                    if (DeviceDataArrivedEvent != null)
                                        DeviceDataArrivedEvent(this, ddArgs);
                                }

                                if (CurrentOpCode == OpCodeEnum.ZigBeeOnlineData)
                                    TimeDriftTemporaryFix(cdni);
                                break;

                            default:
                                // Any other opcode logs and returns null; the device stays marked
                                // online.
                                WriteToLog("------ 0 ------if ((CurrentOpCode != OpCodeEnum.ZigBeeDownloadData) && (CurrentOpCode != OpCodeEnum.ZigBeeFinishedDownloading))\n");
                                cdni.UpdateIconState();
                                return null;
                        }
                        cdni.UpdateIconState();
                    }
                }
                return cdni;
            }
            catch (Exception ex)
            {
                // Any exception while parsing, including an index past the end of the message, is
                // logged in two places and turned into a null result.
                DataNetDevice.WriteToLog("ERROR DataNetAPI.Coordinator ZigBeeOnlineDataFunc - " + ex.Message);
                WriteToLog("ERROR ZigBeeOnlineDataFunc \n" + ex.Message + "\n");
                return null;
            }
        }

        /// <summary>
        /// Reads calibration factor and zero values from a full-header message. It has no exception
        /// handling, so an exception reaches the caller. The values are applied even when no
        /// calibration request is pending.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void ZigBeeMiniDataNetCalibrationDataFunc(byte[] DataMessage)
        {
            byte idx;
            DataNetDevice cdni = AnalyzeHeader(DataMessage, out idx);
            SendAckAndSetRouteTableCommand(cdni);
            if (cdni != null)
            {
                // DNL810 devices send factor and zero pairs for channels 1 and 2 of parameter set
                // 0; other devices send one pair for channel 0.
                if (cdni.DeviceType == DeviceTypeEnum.DNL810)
                {
                    // Each pair is an unsigned factor followed by a signed zero. Swapping the
                    // reads would misplace every value after them.
                    cdni.CalibrationParametersArray[0].FactorArray[1] = GetNextUShortValue(DataMessage, ref idx);
                    cdni.CalibrationParametersArray[0].ZeroArray[1] = GetNextShortValue(DataMessage, ref idx);

                    cdni.CalibrationParametersArray[0].FactorArray[2] = GetNextUShortValue(DataMessage, ref idx);
                    cdni.CalibrationParametersArray[0].ZeroArray[2] = GetNextShortValue(DataMessage, ref idx);
                }
                else
                {
                    cdni.CalibrationParametersArray[0].FactorArray[0] = GetNextUShortValue(DataMessage, ref idx);
                    WriteToLog(cdni.GetLogInfoStampStr() + " *** ZigBeeMiniDataNetCalibrationDataFunc Factor = " + cdni.CalibrationParametersArray[0].FactorArray[0].ToString() + "\n");
                    cdni.CalibrationParametersArray[0].ZeroArray[0] = GetNextShortValue(DataMessage, ref idx);
                    WriteToLog(cdni.GetLogInfoStampStr() + " *** ZigBeeMiniDataNetCalibrationDataFunc Zero = " + cdni.CalibrationParametersArray[0].ZeroArray[0].ToString() + "\n");
                }
                if (cdni.CommandQueue != null)
                {
                    CommandParameters cp = cdni.CommandQueue.GetCurrentCommand();
                    // Completes the queued command only if the current one is a calibration data
                    // request; otherwise the values are stored without confirming any command.
                    if ((cp != null) && (cp.CommandOpCode == OpCodeEnum.RequestCalibrationData))
                        AnswerReceived(cdni);
                }
            }
            // Returns with no log when the header resolved no device.
            if (cdni != null)
                WriteToLog(cdni.GetLogInfoStampStr() + " *** ZigBeeMiniDataNetCalibrationDataFunc\n");
        }

        /// <summary>
        /// Reads the first calibration answer message, a fixed sequence of factors and zero offsets
        /// spread across four parameter sets. It has no exception handling.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void ZigBeeCalibrationData1Func(byte[] DataMessage)
        {
            byte idx;
            DataNetDevice cdni = AnalyzeHeader(DataMessage, out idx);
            SendAckAndSetRouteTableCommand(cdni);
            if (cdni != null)
            {
                // Channels 0 and 1 receive only zero offsets here; channel 2 receives a factor and
                // a zero, for set 0 only.
                cdni.CalibrationParametersArray[0].ZeroArray[0] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[0].ZeroArray[1] = GetNextShortValue(DataMessage, ref idx);

                cdni.CalibrationParametersArray[0].FactorArray[2] = GetNextUShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[0].ZeroArray[2] = GetNextShortValue(DataMessage, ref idx);

                // One factor is shared by all four parameter sets for channel 3, followed by a
                // separate zero for each set in order 0 to 3. Channel 5 below uses the same
                // layout.
                cdni.CalibrationParametersArray[0].FactorArray[3] = cdni.CalibrationParametersArray[1].FactorArray[3] = cdni.CalibrationParametersArray[2].FactorArray[3] = cdni.CalibrationParametersArray[3].FactorArray[3] = GetNextUShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[0].ZeroArray[3] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[1].ZeroArray[3] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[2].ZeroArray[3] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[3].ZeroArray[3] = GetNextShortValue(DataMessage, ref idx);

                cdni.CalibrationParametersArray[0].FactorArray[5] = cdni.CalibrationParametersArray[1].FactorArray[5] = cdni.CalibrationParametersArray[2].FactorArray[5] = cdni.CalibrationParametersArray[3].FactorArray[5] = GetNextUShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[0].ZeroArray[5] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[1].ZeroArray[5] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[2].ZeroArray[5] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[3].ZeroArray[5] = GetNextShortValue(DataMessage, ref idx);

                // Channel 6 sends all four factors first and then all four zeros, not interleaved
                // pairs.
                cdni.CalibrationParametersArray[0].FactorArray[6] = GetNextUShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[1].FactorArray[6] = GetNextUShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[2].FactorArray[6] = GetNextUShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[3].FactorArray[6] = GetNextUShortValue(DataMessage, ref idx);

                cdni.CalibrationParametersArray[0].ZeroArray[6] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[1].ZeroArray[6] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[2].ZeroArray[6] = GetNextShortValue(DataMessage, ref idx);
                cdni.CalibrationParametersArray[3].ZeroArray[6] = GetNextShortValue(DataMessage, ref idx);

                // Firmware 1.18 or later appends a channel-0 factor for set 0; older firmware ends
                // the message before it.
                if (cdni.FirmwareVersion >= 1.18f)
                    cdni.CalibrationParametersArray[0].FactorArray[0] = GetNextUShortValue(DataMessage, ref idx);

                if (cdni.CommandQueue != null)
                {
                    var commandParam = cdni.CommandQueue.GetCurrentCommand();
                    // Completes the command only when it is a calibration request for message
                    // index 1, so answers for other calibration messages are not confirmed here.
                    if ((commandParam != null) && (commandParam.CommandOpCode == OpCodeEnum.RequestCalibrationData) && (commandParam.CalibrationMessageIndex == 1))
                        AnswerReceived(cdni);
                }
                WriteToLog(cdni.GetLogInfoStampStr() + " *** ZigBeeCalibrationData1Func\n");
            }
        }
    }
}
