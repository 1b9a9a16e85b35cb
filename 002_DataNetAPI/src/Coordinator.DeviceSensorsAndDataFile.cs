/*
 * Sets up the sensor slots of a device by its type and loads stored device data for queued
 * commands that ask for it. SetDeviceSensors switches on DeviceType and sets the SensorExists and
 * ActiveSensor flags, and in some cases the sensor type, on the first six entries of
 * SensorInfoList. GetNextCommandInfo keeps pulling commands from the queue and hands each
 * file-backed one to LoadDeviceDataFile. LoadDeviceDataFile applies any pending logger status to
 * the alarms, loads sensor history only when no sensor holds samples, then marks the device as
 * received and raises DataFileWasLoaded. The flags inGetNextCommandInfofunc and inLoadDataFileFunc
 * block re-entry, and every method logs its errors and swallows them.
 */
using System;
using IO = System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using DataNetBase.Sensors;
using CFR;
using static DataNetAPI.SettingsFile;

namespace DataNetAPI
{
    public partial class Coordinator
    {
        #region private_function
        /// <summary>
        /// Indexes 0 to 5 are hard-coded, so SensorInfoList must hold at least six entries; a
        /// shorter list throws, the exception is caught below, and the slots already written keep
        /// their new values. A DeviceType with no case here leaves the list untouched.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetDeviceSensors(DataNetDevice DataNetDeviceInfo)
        {
            try
            {
                // The device type is logged before any flag changes, so a failure later in the
                // switch can be traced back to the type being handled.
                WriteToLog("===== DeviceType = " + DataNetDeviceInfo.DeviceType.ToString() + "\n");
                switch (DataNetDeviceInfo.DeviceType)
                {
                    // No slot exists or is active for this type; all six slots get both flags set
                    // to false.
                    case DeviceTypeEnum.ZigBeeCoordinator:
                        {
                            bool enable = false;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;

                            DataNetDeviceInfo.SensorInfoList[0].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[2].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[3].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[4].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[5].ActiveSensor = enable;
                        }
                        break;
                    // Same result as the coordinator case: all six slots are turned off.
                    case DeviceTypeEnum.ZigBeeRouter:
                        {
                            bool enable = false;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;

                            DataNetDeviceInfo.SensorInfoList[0].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[2].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[3].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[4].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[5].ActiveSensor = enable;
                        }
                        break;
                    // Also turns all six slots off, both SensorExists and ActiveSensor.
                    case DeviceTypeEnum.DNR800:
                        {
                            bool enable = false;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;

                            DataNetDeviceInfo.SensorInfoList[0].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[2].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[3].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[4].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[5].ActiveSensor = enable;
                        }
                        break;
                    // All six slots are first marked as existing, then slot 1 is cleared again, so
                    // slots 0 and 2 to 5 exist. ActiveSensor is only written for slot 1, so the
                    // other slots keep their previous active state.
                    case DeviceTypeEnum.DNL910:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;

                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = false;
                        }
                        break;
                    // All six slots exist. ActiveSensor is not touched here, so each slot keeps
                    // whatever active state it already had.
                    case DeviceTypeEnum.DNL920:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;
                        }
                        break;
                    // Same pattern as DNL910: slots 0 and 2 to 5 exist, and slot 1 is neither
                    // existing nor active.
                    case DeviceTypeEnum.DNL910PA:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;

                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = false;
                        }
                        break;
                    // Same as DNL920: all six slots exist and no active flag changes.
                    case DeviceTypeEnum.DNL920PA:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;
                        }
                        break;
                    // Slot 1 is removed after all six are enabled, as in the DNL910 case.
                    case DeviceTypeEnum.USB910:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;

                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = false;
                        }
                        break;
                    // All six slots exist, with active flags left unchanged.
                    case DeviceTypeEnum.USB920:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = enable;
                        }
                        break;
                    // Only slots 0 and 1 exist and are active; slots 2 to 5 are turned off on both
                    // flags.
                    case DeviceTypeEnum.DNL810:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = false;

                            DataNetDeviceInfo.SensorInfoList[2].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[3].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[4].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[5].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[0].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = enable;
                        }
                        break;
                    // Only slot 2 is used. It is forced to relative humidity through both the
                    // SensorType property and SetSensorTypeInfo, so whatever type it held before
                    // is replaced.
                    case DeviceTypeEnum.DNL808:
                        {
                            bool enable = true;
                            DataNetDeviceInfo.SensorInfoList[2].ActiveSensor = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = enable;
                            DataNetDeviceInfo.SensorInfoList[2].SensorType = SensorTypeEnum.RelativeHumidity;
                            DataNetDeviceInfo.SensorInfoList[2].SetSensorTypeInfo(SensorTypeEnum.RelativeHumidity);

                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = false;

                            DataNetDeviceInfo.SensorInfoList[0].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[3].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[4].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[5].ActiveSensor = false;
                        }
                        break;
                    // Only slot 2 ends up existing and active. Slots 3 to 5 are cleared twice,
                    // once here and again below; the net result is the same as clearing them once.
                    case DeviceTypeEnum.DNL804:
                        {
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = false;

                            DataNetDeviceInfo.SensorInfoList[3].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[4].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[5].ActiveSensor = false;

                            DataNetDeviceInfo.SensorInfoList[2].ActiveSensor = true;
                            DataNetDeviceInfo.SensorInfoList[2].SensorExists = true;
                            // When the device is unknown, slot 2's type info is reset to Unknown.
                            // Otherwise slot 2 keeps the sensor type it already had, unlike the
                            // DNL808 case, which always forces one.
                            if (DataNetDeviceInfo.UnknownDevice)
                            {
                                DataNetDeviceInfo.SensorInfoList[2].SetSensorTypeInfo(SensorTypeEnum.Unknown);
                            }

                            // Clears slots 0, 1 and 3 to 5 so that slot 2 is the only remaining
                            // sensor.
                            DataNetDeviceInfo.SensorInfoList[0].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[1].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[3].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[4].SensorExists = false;
                            DataNetDeviceInfo.SensorInfoList[5].SensorExists = false;

                            DataNetDeviceInfo.SensorInfoList[0].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[1].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[3].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[4].ActiveSensor = false;
                            DataNetDeviceInfo.SensorInfoList[5].ActiveSensor = false;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // The error goes to the shared device log and to this coordinator's log. The
                // exception is not rethrown, so the caller carries on with the flags as far as
                // they were set.
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator SetDeviceSensors - " + e.Message);
                WriteToLog("ERROR SetDeviceSensors\n" + e.Message + "\n");
                // The message box appears only when the PrintDEBUGMessages setting is on, so a
                // normal run never blocks on a dialog here.
                if (BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR SetDeviceSensors\n" + e.Message, BaseSettings.ProductName);
                }
            }
        }
        /// <summary>
        /// Moves through the command queue, serving file-backed commands locally through
        /// LoadDeviceDataFile until it reaches a command that needs other handling or the queue
        /// yields none. Example: the queue holds two file-load commands and then a plain one. The
        /// first two pass through the loop with ret set to true, and the third exits with ret
        /// false, leaving that third command in CurrentCommand.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void GetNextCommandInfo()
        {
            // Re-entry guard: a nested call returns at once without dequeuing, so the outer loop
            // stays the only consumer of the queue.
            if (inGetNextCommandInfofunc) return;
            inGetNextCommandInfofunc = true;
            try
            {
                bool ret = false;
                do
                {
                    // CurrentCommand and QueueListState are filled by reference and shared with
                    // the rest of the class, so after the loop they describe the last command
                    // taken.
                    MyDeviceCommandQueueEntitiesList.GetNextCommandInfo(ref CurrentCommand, ref QueueListState);
                    // The checks run in order, so a null command or a null device info ends the
                    // loop without touching the device. A true return from the load keeps the loop
                    // going, while a false return leaves ret unchanged.
                    if (CurrentCommand != null && CurrentCommand.DataNetDeviceInfo != null && CurrentCommand.LoadDataFromFile)
                    {
                        if (LoadDeviceDataFile(CurrentCommand.DataNetDeviceInfo))
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                while (ret == true);
            }
            catch (Exception e)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator GetNextCommandInfo - " + e.Message);
                WriteToLog("ERROR GetNextCommandInfo\n" + e.Message + "\n");
                if (BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR GetNextCommandInfo\n" + e.Message, BaseSettings.ProductName);
                }
            }
            finally
            {
                // The guard is cleared in finally, so an exception inside the loop does not lock
                // out later calls.
                inGetNextCommandInfofunc = false;
            }
        }

        #endregion private_function
        #region protected_function
        /// <summary>
        /// Returns false only when a load is already in progress. Every other path returns true,
        /// including failures, after marking the device as received and raising DataFileWasLoaded.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected bool LoadDeviceDataFile(DataNetDevice DataNetDeviceInfo)
        {
            // While a load is running, a nested call returns false and does not touch
            // ReceivedStatus.
            if (inLoadDataFileFunc) return false;
            try
            {
                // The loading work runs only once per device: after ReceivedStatus is set to true,
                // later calls skip straight to the notification.
                if (DataNetDeviceInfo.ReceivedStatus == false)
                {
                    if (DataNetDeviceInfo.DataLoggerStatus != null)
                    {
                        // Pending logger status is applied to the alarms with the current time and
                        // is then set to null, so the same status is not applied twice on a later
                        // call.
                        UpdateAlarmStatus(DataNetDeviceInfo, DataNetDeviceInfo.DataLoggerStatus, ref DataNetDeviceInfo.AlarmIndex, DateTime.Now, 0);
                        DataNetDeviceInfo.DataLoggerStatus = null;
                    }
                    // The guard is set only on this loading path and is cleared again both after
                    // success and in the catch.
                    inLoadDataFileFunc = true;
                    WriteToLog("***LoadDeviceDataFile***\n");
                    bool loadHistoryValues = true;
                    // History is loaded only if every sensor's SampleTimeArray is empty. A single
                    // sensor with one or more samples stops the scan and skips the load, so the
                    // samples already in memory stay as they are.
                    foreach (SensorInformation sinfo in DataNetDeviceInfo.SensorInfoList)
                    {
                        if (sinfo.SampleTimeArray.Count > 0)
                        {
                            loadHistoryValues = false;
                            break;
                        }

                    }
                    if (loadHistoryValues)
                    {
                        // Sensor information is loaded with the current time passed in as the
                        // reference time.
                        DataNetDeviceInfo.LoadSensorInfo<DataNetDevice>(DateTime.Now);
                    }
                }
                // This runs whether or not the loading block ran, so a device that was already
                // received still gets the notification and the icon refresh on each call.
                DataNetDeviceInfo.ReceivedStatus = true;
                // The notification comes before the icon update, so any handler sees
                // ReceivedStatus already set to true.
                DataFileWasLoaded(DataNetDeviceInfo);
                WriteToLog("***ReceivedStatus = TRUE***\n");
                inLoadDataFileFunc = false;
                DataNetDeviceInfo.UpdateIconState();
                return true;
            }
            catch (Exception e)
            {
                DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator LoadDeviceDataFile - " + e.Message);
                WriteToLog("ERROR LoadDeviceDataFile\n" + e.Message + "\n");
                if (BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR LoadDeviceDataFile\n" + e.Message, BaseSettings.ProductName);
                }
                // A failed load is still marked as received and reported as loaded, with a true
                // return. As a result it is not retried, and GetNextCommandInfo moves on to the
                // next command.
                DataNetDeviceInfo.ReceivedStatus = true;
                DataFileWasLoaded(DataNetDeviceInfo);
                WriteToLog("***LoadDeviceDataFile = false***\n");
                inLoadDataFileFunc = false;
                return true;
            }
        }
        #endregion protected_function
    }

}
