/*
 * Reacts to events from the coordinator's command queue, its serial port and its timers, and
 * decides for each device which commands to queue next. When a device's queue has been sent, the
 * queue-sent handler moves the device through DeviceState values: download before setup or before
 * update, stop before update, then firmware update. Devices that match none of those states get
 * the clock-drift check instead. Connection changes from SerialPortM go to the detection or
 * disconnection handler, which mark devices offline and raise the alarm delegates and events. Two
 * timer callbacks, each under its own lock, step through repeater child discovery and poll devices
 * for status, GSM keep-alive and delayed connectivity alarms, and every command goes through
 * AddCommandToQueue into MyDeviceCommandQueueEntitiesList.
 */
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Settings;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace DataNetAPI
{
    public partial class Coordinator
    {
        #region "Manage DeviceCommandQueueEntitiesList"
        /// <summary>
        /// Runs after a device's queued commands have been sent. Only the first matching branch
        /// runs, so a device that fits several branches gets just the first. Each branch sets
        /// DeviceState and queues commands, so the next call for the same device finds the new
        /// state and takes the next step.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void MyDeviceCommandQueueEntitiesList_QueueWasSentEvent(object sender, DataNetDeviceEventArgs e)
        {
            // With no device attached to the event there is nothing to decide, so the call is
            // ignored.
            if (e.DataNetDeviceInfo is null)
                return;
            // The online data is archived before the all-data and unsent-data downloads are
            // queued, in that order.
            if (e.DataNetDeviceInfo.DownloadAllDataUponDiscovery && !e.DataNetDeviceInfo.IsRepeater) // Must be initialized right after being found for the first time
            {
                e.DataNetDeviceInfo.ArchiveOnlineData();
                AddCommandToQueue(CreateDownloadAllDataCommand(e.DataNetDeviceInfo));
                AddCommandToQueue(CreateDownloadUnsentDataCommand(e.DataNetDeviceInfo));
            }
            else if (e.DataNetDeviceInfo.ReceivedStatus && e.DataNetDeviceInfo.DeviceState == DeviceStateEnum.nothing && e.DataNetDeviceInfo.TargetVersion > e.DataNetDeviceInfo.FirmwareVersion)
            {
                // Device with old firmware that was just found
                e.DataNetDeviceInfo.DeviceState = DeviceStateEnum.aboutToUpdate;
                // Trace of the next call: DeviceState is now aboutToUpdate, so this branch no
                // longer matches. A fifth-generation logger then enters the update part of the
                // next branch, and any other device enters the aboutToUpdate branch further down.
                e.DataNetDeviceInfo.UpdateDevice = DeviceUpdateEnum.updateWithoutAdr;
                // The second argument is false here. The next step happens when this handler runs
                // again for the device and finds aboutToUpdate.
                AddCommandToQueue(CreateDataLoggerStatusRequestCommand(e.DataNetDeviceInfo, false));
            }
            else if ((e.DataNetDeviceInfo.LoggerMode & 0x80) != 0 && !e.DataNetDeviceInfo.IsRepeaterOrCoordinator()) // Fifth generation logger that was just found  // Also dongles have the fifth generation bits on
            {
                // An update is pending when either test holds: the aboutToUpdate state or any
                // UpdateDevice value other than noUpdate.
                if (e.DataNetDeviceInfo.DeviceState == DeviceStateEnum.aboutToUpdate || e.DataNetDeviceInfo.UpdateDevice != DeviceUpdateEnum.noUpdate)
                {
                    // Have to install new firmware
                    if (e.DataNetDeviceInfo.StatusRun)
                    {
                        // A running logger is stopped and its status requested again before any
                        // firmware is installed. RunDeviceAfterDeviceIsFound records that the
                        // logger is to run again afterwards.
                        e.DataNetDeviceInfo.RunDeviceAfterDeviceIsFound = true; // The only way to get here must be via a switch that initiates DataNetDeviceInfo.RunDevice(), which requests RunDeviceAfterDeviceIsFound
                        e.DataNetDeviceInfo.DeviceState = DeviceStateEnum.delayUpdateDueToStatusRun; // Will go to DeviceState.aboutToUpdate when logger is stopped
                        AddCommandToQueue(CreateStopLoggerCommand(e.DataNetDeviceInfo));
                        AddCommandToQueue(CreateDataLoggerStatusRequestCommand(e.DataNetDeviceInfo, false));
                    }
                    else
                    {
                        // A logger that is not running gets its downloads queued before
                        // UpdateFirmware is called. The all-data download is queued only for
                        // DaqLink devices. When this queue comes back in this state, the
                        // DownloadDataBeforeUpdate branch below stops the logger.
                        e.DataNetDeviceInfo.DeviceState = DeviceStateEnum.DownloadDataBeforeUpdate; // Beofre update download everything to make sure data is not lost
                        if (e.DataNetDeviceInfo.IsDaqLink)
                            AddCommandToQueue(CreateDownloadAllDataCommand(e.DataNetDeviceInfo));
                        AddCommandToQueue(CreateDownloadUnsentDataCommand(e.DataNetDeviceInfo));
                        UpdateFirmware(e.DataNetDeviceInfo); // Starts by downloading data
                    }
                }
                else
                {
                    // With no update pending, the logger's data is downloaded first. When that
                    // queue has been sent, the DownloadDataBeforeSetup branch below returns the
                    // device to nothing.
                    e.DataNetDeviceInfo.DeviceState = DeviceStateEnum.DownloadDataBeforeSetup;
                    if (e.DataNetDeviceInfo.IsDaqLink)
                        AddCommandToQueue(CreateDownloadAllDataCommand(e.DataNetDeviceInfo));
                    AddCommandToQueue(CreateDownloadUnsentDataCommand(e.DataNetDeviceInfo));
                }
            }
            else if (e.DataNetDeviceInfo.DeviceState == DeviceStateEnum.aboutToUpdate || e.DataNetDeviceInfo.UpdateDevice != DeviceUpdateEnum.noUpdate)
            {
                // Devices outside the fifth-generation test reach this point, namely those without
                // bit 0x80 in LoggerMode or those that are repeaters or coordinators. They skip
                // the pre-update download and go straight to startUpdatingFirmware.
                e.DataNetDeviceInfo.DeviceState = DeviceStateEnum.startUpdatingFirmware;
                UpdateFirmware(e.DataNetDeviceInfo); // Starts by downloading data
            }
            else if (e.DataNetDeviceInfo.DeviceState == DeviceStateEnum.DownloadDataBeforeUpdate)
            {
                // This follows the pre-update downloads. The device is stopped and moved to
                // delayUpdateDueToStatusRun even when it is not running.
                // RunDeviceAfterDeviceIsFound is set only for a running device, so only that one
                // is restarted later.
                if (e.DataNetDeviceInfo.StatusRun)
                    e.DataNetDeviceInfo.RunDeviceAfterDeviceIsFound = true;
                e.DataNetDeviceInfo.DeviceState = DeviceStateEnum.delayUpdateDueToStatusRun;
                AddCommandToQueue(CreateStopLoggerCommand(e.DataNetDeviceInfo));
                AddCommandToQueue(CreateDataLoggerStatusRequestCommand(e.DataNetDeviceInfo, false));
            }
            else if (e.DataNetDeviceInfo.DeviceState == DeviceStateEnum.DownloadDataBeforeSetup)
            {
                // The setup downloads are done, and the device returns to the idle state nothing.
                e.DataNetDeviceInfo.DeviceState = DeviceStateEnum.nothing;
            }
            else
            {
                // Only devices that no branch above claims reach this point, and here only the
                // clock-drift check may queue commands.
                TimeDriftTemporaryFix(e.DataNetDeviceInfo);
            }
        }

        /// <summary>
        /// Restarts a running data logger so its clock is set again, but only when the setting is
        /// on and the last setup is older than MinimumTimeBetweenSetupForTimeDrift. Example: with a
        /// minimum of 6 hours and a LastSetupTime 7 hours ago, it queues a stop at high priority,
        /// an unsent-data download and a run. With a LastSetupTime 5 hours ago it only writes the
        /// log line. If a run or stop is already queued, the sequence is skipped, so two sequences
        /// never overlap in the queue.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void TimeDriftTemporaryFix(DataNetDevice DataNetDeviceInfo)
        {
            if (SettingsFile.DataNetAPISettings.TimeDriftTemporaryFix && DataNetDeviceInfo.IsDataLogger && DataNetDeviceInfo.StatusRun)
            {
                WriteToLog("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " LastSetupTime = " + DataNetDeviceInfo.LastSetupTime);
                // The check uses local time (DateTime.Now), the same clock as LastSetupTime is
                // compared against.
                if (DateTime.Now - DataNetDeviceInfo.LastSetupTime > SettingsFile.DataNetAPISettings.MinimumTimeBetweenSetupForTimeDrift)
                {
                    // A device with no CommandQueue is treated as having nothing pending and goes
                    // on to the restart sequence.
                    if (DataNetDeviceInfo.CommandQueue is object)
                    {
                        if (DataNetDeviceInfo.CommandQueue.ContainRunCommand() || DataNetDeviceInfo.CommandQueue.ContainStopCommand())
                        {
                            WriteToLog("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " skipping Stop-Download-SetupRun due to run/stop that already in the queue");
                            return;
                        }
                    }

                    WriteToLog("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " Initiates Stop-Download-SetupRun in order to update the clock");

                    // This flag is set before anything is queued. The stop is passed with
                    // HighPriority true, while the download and the run use the normal-priority
                    // overload.
                    DataNetDeviceInfo.RunDeviceAfterDeviceIsFound = true;
                    AddCommandToQueue(CreateStopLoggerCommand(DataNetDeviceInfo), true);
                    AddCommandToQueue(CreateDownloadUnsentDataCommand(DataNetDeviceInfo));
                    AddCommandToQueue(CreateRunLoggerCommand(DataNetDeviceInfo));
                }
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void UpdateEmberStack()
        {
        }
        #endregion

        #region "Act On USB Device Detection/Disconnection"
        /// <summary>
        /// Called from ConnectionStatusChanged when the port reports a found device and
        /// USBConnectedDeviceInfo is set. It resets the reconnect retry counter and records the
        /// detection time. It then calls the connectivity alarm delegates and raises
        /// DeviceIsConnectedEvent for the USB device.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void ActOnUSBDeviceDetection()
        {
            RetryToReconnectAfterReceiverDisconnectionCounter = 0;
            if (SerialPortM.ConnectionStatus != AutoConnectStates.DeviceWasFound)
                SerialPortM.ConnectionStatus = AutoConnectStates.DeviceWasFound;
            WriteToLog("ActOnUSBDeviceDetection\n");
            // CheckConnectionTimerProcess holds back device reception alarms until one minute
            // after this time.
            ReceiverDetectionTime = DateTime.Now;
            // Each delegate or event is called only when something is assigned to it.
            if (SendConnectivityAlarmEMail is object)
                SendConnectivityAlarmEMail(USBConnectedDeviceInfo);
            if (SendConnectivityAlarmSMS is object)
                SendConnectivityAlarmSMS(USBConnectedDeviceInfo);
            if (DeviceIsConnectedEvent is object)
                DeviceIsConnectedEvent(this, new DataNetDeviceEventArgs(USBConnectedDeviceInfo));
        }

        /// <summary>
        /// Shuts down the USB connection. It logs the loss, marks the port DeviceWasNotFound,
        /// clears ReceiverDetectionTime and takes every device of this coordinator offline, the USB
        /// one included. It raises alarms for a USB device that is not a ZigBee coordinator, fires
        /// DeviceIsDisconnectedEvent, and then drops USBConnectedDeviceInfo. Any exception is
        /// written to the log and, in debug mode, shown in a message box.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void ActOnUSBDeviceDisconnection()
        {
            try
            {
                // If no USB device is set, the suffix stays "?" in the email subject and in the
                // disconnection log line.
                string txtEmailSubjectSuffix = "?";
                if (USBConnectedDeviceInfo is object)
                    txtEmailSubjectSuffix = USBConnectedDeviceInfo.GetLogInfoStampStr();
                // The debug email goes out only when debug messages and both lab-process flags are
                // on.
                if (SettingsFile.BaseSettings.PrintDEBUGMessages && DataNetBase.Settings.SettingsFile.LabProcessDataFilesSaveEveryMinute && DataNetBase.Settings.SettingsFile.LabProcessDisconnectionEmails)
                    SettingsFile.BaseSettings.EmailSettings.SendEmail("developer@mail.example", "ActOnUSBDeviceDisconnection " + txtEmailSubjectSuffix, txtEmailSubjectSuffix);
                DataNetBase.Settings.SettingsFile.WriteToDisconnectionsLog("- Coordinator ActOnUSBDeviceDisconnection " + txtEmailSubjectSuffix);
                WriteToLog("ActOnUSBDeviceDisconnection\n");
                SerialPortM.ConnectionStatus = AutoConnectStates.DeviceWasNotFound;
                // With MinValue, ReceiverDetectionTime + OneMinute lies in the past, so the timer
                // stops holding back reception alarms after a disconnection.
                ReceiverDetectionTime = DateTime.MinValue;
                // Passing true includes the USB-connected device itself in the offline pass.
                TurnAllDevicesOff(true);
                // Alarms go out only for a USB device that is not a ZigBee coordinator; a
                // coordinator's loss raises none here.
                if (USBConnectedDeviceInfo is object && USBConnectedDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
                {
                    if (SendConnectivityAlarmEMail is object)
                        SendConnectivityAlarmEMail(USBConnectedDeviceInfo);
                    if (SendConnectivityAlarmSMS is object)
                        SendConnectivityAlarmSMS(USBConnectedDeviceInfo);
                }

                // The event still carries the old USB device, because the field is cleared only
                // after it.
                if (DeviceIsDisconnectedEvent is object)
                    DeviceIsDisconnectedEvent(this, new DataNetDeviceEventArgs(USBConnectedDeviceInfo));
                USBConnectedDeviceInfo = null;
            }
            catch (Exception ex)
            {
                WriteToLog("ERROR ActOnUSBDeviceDisconnection\n" + ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    MessageBox.Show("ERROR ActOnUSBDeviceDisconnection\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
            }
        }
        #endregion

        #region "Form manipulations"
        /// <summary>
        /// Writes text to the coordinator's log window only when PrintDEBUGMessages is on, creating
        /// the LogFileForm on first use. Exceptions are swallowed, so a logging failure does not
        /// reach the calling handler.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteToLog(string str)
        {
            try
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    if (myLogFileForm is null)
                        myLogFileForm = new LogFileForm("Coordinator " + CoordinatorID, true);
                    myLogFileForm.SetInfoText(str);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the coordinator's communication log window (the frames both ways and what is
        /// made of them), created as WriteToLog creates it.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void LoadDebugView()
        {
            // Unlike WriteToLog, this does not depend on PrintDEBUGMessages, so the window can be
            // opened at any time.
            if (myLogFileForm is null)
                myLogFileForm = new LogFileForm("Coordinator " + CoordinatorID, true);
            myLogFileForm.MakeLogFormVisible(true);
        }

        /// <summary>
        /// Does nothing unless PrintDEBUGMessages is on. It then forwards the message to
        /// InfoMessageEvent, keeping the original sender, only when APILogMode is on and the
        /// message is marked APILog. In both cases the message is written to the log window.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void DispalyInfoMessage(object sender, InfoMessageEventArgs e)
        {
            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
            {
                if (SettingsFile.BaseSettings.APILogMode && e.APILog)
                {
                    if (InfoMessageEvent is object)
                        InfoMessageEvent(sender, e);
                }

                if (myLogFileForm is null)
                    myLogFileForm = new LogFileForm("Coordinator " + CoordinatorID, true);
                myLogFileForm.SetInfoText(e.InfoMessage);
            }
        }
        #endregion

        #region "SerialPortM Data Arrived Events"
        /// <summary>
        /// Passes the end of a COM port scan on to FinishedScanningComPortCoordinatorEvent, with
        /// this coordinator as sender. An exception from a subscriber is logged instead of being
        /// thrown back to the port.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void FinishedScanningComPort(bool DataNetDeviceFound, string SearchedPortName)
        {
            try
            {
                if (FinishedScanningComPortCoordinatorEvent is object)
                    FinishedScanningComPortCoordinatorEvent(this, DataNetDeviceFound, SearchedPortName);
            }
            catch (Exception ex)
            {
                WriteToLog("ERROR FinishedScanningComPort\n" + ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    MessageBox.Show("ERROR FinishedScanningComPort\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
            }
        }

        /// <summary>
        /// Reacts only to changes raised by SerialPortM. Any other state is treated as a
        /// disconnection, and that includes DeviceWasFound while USBConnectedDeviceInfo is still
        /// null.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void ConnectionStatusChanged(object sender, System.EventArgs e)
        {
            // DebugVar records the last step reached, so the error text shows where the exception
            // was thrown. Example: "ERROR #25842 4" means the disconnection branch had been chosen
            // and ActOnUSBDeviceDisconnection had not returned.
            int DebugVar = 0;
            try
            {
                if (sender == SerialPortM)
                {
                    DataNetBase.Settings.SettingsFile.WriteToDisconnectionsLog("Coordinator ConnectionStatusChanged " + SerialPortM.ConnectionStatus.ToString());
                    DebugVar = 1;
                    if (USBConnectedDeviceInfo is object && SerialPortM.ConnectionStatus == AutoConnectStates.DeviceWasFound)
                    {
                        ActOnUSBDeviceDetection();
                        DebugVar = 3;
                    }
                    else
                    {
                        DebugVar = 4;
                        ActOnUSBDeviceDisconnection();
                        DebugVar = 7;
                    }

                    DebugVar = 8;
                }

                DebugVar = 9;
            }
            catch (Exception ex)
            {
                WriteToLog("ERROR #25842 " + DebugVar + "\n" + ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    MessageBox.Show("ERROR #25842 " + DebugVar + "\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
            }
        }

        /// <summary>
        /// Takes every device owned by this coordinator offline and sets its icon's queue progress
        /// to zero. With false the USB-connected device is left alone; with true it is included.
        /// The progress is reset even for devices that are already offline, but only devices still
        /// online go through DataNetDeviceIsOffline.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void TurnAllDevicesOff(bool TurnOffUSBConnectedDeviceToo)
        {
            foreach (DataNetDevice DataNetDeviceInfo in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
            {
                if (DataNetDeviceInfo.MyCoordinator == this)
                {
                    if (TurnOffUSBConnectedDeviceToo || (!TurnOffUSBConnectedDeviceToo && DataNetDeviceInfo != USBConnectedDeviceInfo))
                    {
                        if (DataNetDeviceInfo.DeviceIconBox is object)
                            DataNetDeviceInfo.DeviceIconBox.QueueProgress = 0;
                        if (!DataNetDeviceInfo.Offline)
                            DataNetDeviceIsOffline(DataNetDeviceInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Takes one device offline. If CheckForSouthAfricaSyndrome returns false, nothing happens.
        /// Otherwise a device still online is marked Offline, its alarm status is reset and its
        /// DeviceState returns to nothing. DeviceOfflineEvent, with the device as sender, and
        /// UpdateNetworkAlarmStatus then run even when the device was already offline.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void DataNetDeviceIsOffline(DataNetDevice DataNetDeviceInfo)
        {
            int DebugVar = 0;
            // A false result means the parent repeater has just been reset, so the device is not
            // marked offline on this call.
            if (CheckForSouthAfricaSyndrome(DataNetDeviceInfo))
            {
                try
                {
                    DebugVar = 1;
                    if (!DataNetDeviceInfo.Offline)
                    {
                        DebugVar = 2;
                        WriteToLog("OFFLINE!!! MyCoordinator_DeviceOfflineEvent - 0x" + DataNetDeviceInfo.NetworkID.ToString("X4") + " - " + DataNetDeviceInfo.LastCommunicationTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + "\n");
                        DebugVar = 3;
                        DataNetDeviceInfo.Offline = true;
                        DebugVar = 4;
                        DataNetDeviceInfo.ResetAlarmStatus();
                        DebugVar = 5;
                        // A device in the airborne state keeps that state while it is offline.
                        if (DataNetDeviceInfo.DeviceState != DeviceStateEnum.airborne)
                            DataNetDeviceInfo.DeviceState = DeviceStateEnum.nothing;
                        DebugVar = 6;
                    }

                    DebugVar = 7;
                    if (DeviceOfflineEvent is object)
                        DeviceOfflineEvent(DataNetDeviceInfo, new DataNetDeviceEventArgs(DataNetDeviceInfo));
                    DebugVar = 8;
                    UpdateNetworkAlarmStatus();
                    DebugVar = 9;
                }
                catch (Exception ex)
                {
                    WriteToLog("ERROR " + DebugVar + "DataNetDeviceIsOffline\n" + ex.Message + "\n" + ex.StackTrace);
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        MessageBox.Show("ERROR " + DebugVar + "DataNetDeviceIsOffline\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        /// <summary>
        /// Decides whether a data logger behind a repeater may be taken offline. While the
        /// repeater's ResetCompleted is false, it resets the repeater with Reset(false) and returns
        /// false. Once ResetCompleted is true, it returns true and clears the flag, so a later loss
        /// starts the cycle again. Every other device returns true. Example: a logger under
        /// repeater R with ResetCompleted false gives a reset of R and false; after ResetCompleted
        /// becomes true, the next loss gives true and the flag goes back to false.
        /// </summary>
        private bool CheckForSouthAfricaSyndrome(DataNetDevice device)
        {
            if (device.IsDataLogger && device.ParentDataNetDeviceInfo is object && device.ParentDataNetDeviceInfo.IsRepeater)
            {
                if (!device.ParentDataNetDeviceInfo.ResetCompleted)
                {
                    device.ParentDataNetDeviceInfo.Reset(false);
                    WriteToLog("SOUTH AFRICA SYNDROME: Device #" + device.SerialNumber + " repeater " + device.ParentDataNetDeviceInfo.SerialNumber + "was reset.");
                    return false;
                }
                else
                {
                    WriteToLog("SOUTH AFRICA SYNDROME: Device #" + device.SerialNumber + " is offline after repeater reset.");
                    device.ParentDataNetDeviceInfo.ResetCompleted = false;
                }
            }

            return true;
        }
        #endregion

        #region "Send Queued Commands"
        /// <summary>
        /// A null command is dropped without queueing anything. The priority flag is passed
        /// unchanged to MyDeviceCommandQueueEntitiesList.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void AddCommandToQueue(CommandParameters CommandP, bool HighPriority)
        {
            if (CommandP == null)
                return;
            MyDeviceCommandQueueEntitiesList.AddCommandToQueue(CommandP, HighPriority);
        }

        /// <summary>
        /// Normal-priority form, which most calls in this file use.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void AddCommandToQueue(CommandParameters CommandP)
        {
            AddCommandToQueue(CommandP, false);
        }
        #endregion

        #region "NetworkDiscoveryTimer"
        /// <summary>
        /// Timer callback that asks the repeaters in DiscoveredRepeatersList, one at a time, for
        /// their children's device-found messages. Under NetworkDiscoveryLock it waits until
        /// StartDevicesDiscovery and removes children whose search has timed out. It moves to the
        /// next repeater only when no children are awaited or DiscoveryWaitUntilTime has passed.
        /// When no repeater is left to ask, CurrentRefreshRepeater is cleared and the round ends.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void NetworkDiscoveryTimerProcess(object stateInfo)
        {
            lock (NetworkDiscoveryLock)
            {
                int DebugVar = 0;
                try
                {
                    if (DateTime.Now < StartDevicesDiscovery) // Used to postpone DevicesDiscovery after the start of the software
                        return;
                    DebugVar = 1;
                    DebugVar = 2;
                    if (DiscoveredChildrenNetworkIDList.Count > 0) // Remove timed out children
                    {
                        // On ticks whose second is not a multiple of 5, expired entries stay in
                        // the list and still count in the Count checks below.
                        if (DateTime.Now.Second % 5 == 0) // Because timed out children disapear only after 10 seconds, a 5 seconds check is enough
                        {
                            DebugVar = 3;
                            // The loop runs backwards, so RemoveAt does not shift entries that
                            // have not been checked yet.
                            for (int i = DiscoveredChildrenNetworkIDList.Count - 1, loopTo = 0; i >= loopTo; i -= 1)
                            {
                                if (DiscoveredChildrenNetworkIDList[i].SearchTimeOut < DateTime.Now)
                                    DiscoveredChildrenNetworkIDList.RemoveAt(i);
                            }

                            DebugVar = 4;
                        }
                    }

                    if (DiscoveredRepeatersList.Count > 0 || CurrentRefreshRepeater is object)
                    {
                        DebugVar = 5;
                        // Example: with ChildrenSearchTimeOut at 30 s and children still listed,
                        // the next repeater is asked 30 s after the last request. If the list
                        // empties sooner, it is asked on the first tick after that.
                        if (DiscoveredChildrenNetworkIDList.Count < 1 || DateTime.Now > DiscoveryWaitUntilTime)
                        {
                            DebugVar = 6;
                            // The previous repeater's child count and refresh progress are reset
                            // before the next repeater is chosen.
                            if (CurrentRefreshRepeater is object && CurrentRefreshRepeater.DeviceIconBox is object)
                            {
                                DebugVar = 7;
                                DebugVar = 71;
                                CurrentRefreshRepeater.NumberOfChildrenThatWereFound = 0;
                                CurrentRefreshRepeater.DeviceIconBox.RefreshChildrenConnectionsProgress = 0;
                                DebugVar = 72;
                                CurrentRefreshRepeater.DeviceIconBox.IconImageMustBeUpdated = true;
                                DebugVar = 73;
                                CurrentRefreshRepeater.DeviceIconBox.UpdateImage();
                                DebugVar = 8;
                            }

                            DebugVar = 9;
                            // Repeaters asked recently are removed from the list for good, not put
                            // back for later.
                            while (DiscoveredRepeatersList.Count > 0 && DiscoveredRepeatersList[0].LastTimeAskedChildrenForDeviceFound + DeviceCommandQueueEntitiesList.MinimumTimeBetweenRefreshes > DateTime.Now) // If the repeater was asked recently, then no need to ask again
                                DiscoveredRepeatersList.RemoveAt(0);
                            DebugVar = 10;
                            // With nothing left to ask, CurrentRefreshRepeater is cleared. Later
                            // ticks then skip this whole block until repeaters are added again.
                            if (DiscoveredRepeatersList.Count < 1)
                            {
                                DebugVar = 11;
                                CurrentRefreshRepeater = null;
                                return;
                            }

                            DebugVar = 12;
                            CurrentRefreshRepeater = DiscoveredRepeatersList[0];
                            DebugVar = 13;
                            AddCommandToQueue(CreateAskChildrenForDeviceFoundCommand(CurrentRefreshRepeater));
                            DebugVar = 133;
                            // This timestamp makes the loop above skip this repeater for
                            // MinimumTimeBetweenRefreshes.
                            CurrentRefreshRepeater.LastTimeAskedChildrenForDeviceFound = DateTime.Now;
                            DebugVar = 14;
                            // Each child gets a deadline of now plus ChildrenSearchTimeOut. If it
                            // is found in DataNetDeviceInfoList, it is marked to wait for a
                            // device-found message.
                            foreach (ushort networkID in CurrentRefreshRepeater.ChildrenNetworkIDList)
                            {
                                DiscoveredChildrenNetworkIDList.Add(new DiscoveredChildInformation(networkID, DateTime.Now + ChildrenSearchTimeOut));
                                DataNetDevice tempEntity = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(networkID);
                                if (tempEntity is object)
                                    tempEntity.WaitForDeviceFoundMessage = true;
                            }

                            DebugVar = 15;
                            DebugVar = 16;
                            if (CurrentRefreshRepeater.DeviceIconBox is object)
                            {
                                DebugVar = 17;
                                CurrentRefreshRepeater.DeviceIconBox.RefreshChildrenConnectionsProgress = 0;
                                DebugVar = 18;
                                CurrentRefreshRepeater.DeviceIconBox.UpdateIcon();
                                DebugVar = 19;
                            }

                            DebugVar = 20;
                            // The repeater is removed from the list but stays reachable through
                            // CurrentRefreshRepeater until the next one is chosen.
                            DiscoveredRepeatersList.RemoveAt(0);
                            DebugVar = 21;
                            // This sets a limit on the wait: after this time the next repeater is
                            // asked even if some children are still listed.
                            DiscoveryWaitUntilTime = DateTime.Now + ChildrenSearchTimeOut;
                            DebugVar = 22;
                        }
                    }
                    else if (CurrentRefreshRepeater is object)
                    {
                        DebugVar = 23;
                        CurrentRefreshRepeater.NumberOfChildrenThatWereFound = 0;
                        CurrentRefreshRepeater.DeviceIconBox.RefreshChildrenConnectionsProgress = 0;
                        CurrentRefreshRepeater.DeviceIconBox.IconImageMustBeUpdated = true;
                        CurrentRefreshRepeater.DeviceIconBox.UpdateIcon();
                        CurrentRefreshRepeater = null;
                        DebugVar = 24;
                    }

                    DebugVar = 25;
                }
                catch (Exception ex)
                {
                    // The error goes to the shared GenericDevice log and to this coordinator's
                    // window, with DebugVar marking the step.
                    GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator NetworkDiscoveryTimerProcess - " + ex.Message);
                    WriteToLog("ERROR " + DebugVar + " NetworkDiscoveryTimerProcess\n" + ex.Message + "\n");
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        MessageBox.Show("ERROR " + DebugVar + " NetworkDiscoveryTimerProcess\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }
        #endregion

        #region "CheckConnectionTimer"
        /// <summary>
        /// Periodic check under CheckConnectionLock that returns at once when the USB device is
        /// neither a ZigBee coordinator nor GSM-capable. Otherwise it queues a routing-table
        /// refresh when one is due and posts a delayed alarm for a lost receiver. While the port is
        /// connected, it also walks this coordinator's devices: GSM devices get keep-alives, other
        /// online devices get status requests when overdue, and offline devices raise a reception
        /// alarm once their delay has passed.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void CheckConnectionTimerProcess(object stateInfo)
        {
            lock (CheckConnectionLock)
            {
                try
                {
                    if (USBConnectedDeviceInfo is object && USBConnectedDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator && !USBConnectedDeviceInfo.GSMSupported)
                        return; // Nothing to check
                    // After a disconnection ReceiverDetectionTime is MinValue, so this is true.
                    // After a detection it stays false for one minute.
                    bool PostponedReceptionAlarmReady = DateTime.Now > ReceiverDetectionTime + OneMinute;

                    // Refresh network routing tables
                    if (USBConnectedDeviceInfo is object && USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator && MyDeviceCommandQueueEntitiesList.TimeOfRouteTablesRefresh + RefreshRouteTablesInterval < DateTime.Now)
                    {
                        WriteToLog("CheckConnectionTimerProcess - CreateRefreshNetworkRoutingTablesCommand\n");
                        AddCommandToQueue(CreateRefreshNetworkRoutingTablesCommand());
                    }

                    // OfflineTime is set to MinValue once the alarm is sent, so each offline
                    // period raises this alarm only once.
                    if (LastUSBConnectedDeviceInfo is object && LastUSBConnectedDeviceInfo.Offline && LastUSBConnectedDeviceInfo.OfflineTime != DateTime.MinValue)
                    {
                        // Post reciver disconnection alarm
                        var t3 = DateTime.Now - LastUSBConnectedDeviceInfo.OfflineTime;
                        if (t3.TotalMinutes >= SettingsFile.DataNetAPISettings.OfflineReceiverAlarmDelayInMinutes)
                        {
                            LastUSBConnectedDeviceInfo.OfflineTime = DateTime.MinValue;
                            if (SendConnectivityAlarmEMail is object)
                                SendConnectivityAlarmEMail(LastUSBConnectedDeviceInfo);
                            if (SendConnectivityAlarmSMS is object)
                                SendConnectivityAlarmSMS(LastUSBConnectedDeviceInfo);
                        }
                    }

                    // Check receivers and maybe queue status requests
                    var MaxReceptionTime = DateTime.Now - new TimeSpan(0, 20, 20); // If nothing was received from this DataNetDevice in this time, send a status request
                    // The allowed silence grows with the size of the network: 10 min 10 s below
                    // 400 devices, 15 min 15 s from 400 to 749, and 20 min 20 s from 750 up.
                    if (SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Count < 400)
                        MaxReceptionTime = DateTime.Now - new TimeSpan(0, 10, 10);
                    else if (SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Count < 750)
                        MaxReceptionTime = DateTime.Now - new TimeSpan(0, 15, 15);
                    var KeepGsmAliveTime = DateTime.Now - new TimeSpan(0, 3, 0); // If nothing was received from a GSM device in three minutes, keep its connection alive
                    if (SerialPortM.ConnectionStatus == AutoConnectStates.DeviceWasFound)
                    {
                        // The loop runs over a copy, so a change to the shared list during the
                        // loop does not break the enumeration.
                        foreach (DataNetDevice DataNetDeviceInfo in new System.Collections.Generic.List<DataNetDevice>(SettingsFile.DataNetAPISettings.DataNetDeviceInfoList))
                        {
                            if (DataNetDeviceInfo.MyCoordinator == this)
                            {
                                if (!DataNetDeviceInfo.Offline)
                                {
                                    if (DataNetDeviceInfo.GSMSupported)
                                    {
                                        if (DataNetDeviceInfo.LastCommunicationTime < KeepGsmAliveTime) // Always queue a request even if there is one already in queue
                                            AddCommandToQueue(CreateKeepGSMConnectionAliveCommand(DataNetDeviceInfo));
                                    }
                                    else if (DataNetDeviceInfo != USBConnectedDeviceInfo)
                                    {
                                        // For a running logger with a received status, the
                                        // expected gap is TimeBetweenSamples ×
                                        // NumberOfSamplesBetweenTransmissions + 10 seconds.
                                        // Example: 60 s samples sent every 5 samples give 310 s.
                                        // No online data for longer than that, or silence past
                                        // MaxReceptionTime, makes the logger a candidate for a
                                        // status request.
                                        if (!DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.ReceivedStatus && DataNetDeviceInfo.StatusRun)
                                        {
                                            TimeSpan t = new TimeSpan(0, 0, 0, DataNetDeviceInfo.TimeBetweenSamples * DataNetDeviceInfo.NumberOfSamplesBetweenTransmissions + 10);
                                            if (DateTime.Now > DataNetDeviceInfo.LastOnlineArrivalTime + t || DataNetDeviceInfo.LastCommunicationTime < MaxReceptionTime)
                                            {
                                                // An already scheduled download holds back the
                                                // request, unless the device has also been silent
                                                // past MaxReceptionTime.
                                                if ((DataNetDeviceInfo.CommandQueue is null) || (DataNetDeviceInfo.CommandQueue is object && (!DataNetDeviceInfo.CommandQueue.DownloadIsScheduled() || DataNetDeviceInfo.LastCommunicationTime < MaxReceptionTime)))
                                                    AddCommandToQueue(CreateDataLoggerStatusRequestCommand(DataNetDeviceInfo, true));
                                            }
                                        }
                                        else if (DataNetDeviceInfo.LastCommunicationTime < MaxReceptionTime)
                                        {
                                            AddCommandToQueue(CreateDataLoggerStatusRequestCommand(DataNetDeviceInfo, true)); // Gateway is OFF - repeaters and loggers will never be updated online
                                        }
                                    }
                                }

                                // Icon state is refreshed for every device this coordinator owns,
                                // whether online or offline.
                                DataNetDeviceInfo.UpdateIconState();

                                // The alarm works once per offline period, like the receiver alarm
                                // above. It uses ReceptionAlarmDelayInMinutes and waits while
                                // PostponedReceptionAlarmReady is false.
                                if (PostponedReceptionAlarmReady && DataNetDeviceInfo.Offline && DataNetDeviceInfo.OfflineTime != DateTime.MinValue)
                                {
                                    // Post reception alarm
                                    var t3 = DateTime.Now - DataNetDeviceInfo.OfflineTime;
                                    if (t3.TotalMinutes >= SettingsFile.DataNetAPISettings.ReceptionAlarmDelayInMinutes)
                                    {
                                        DataNetDeviceInfo.OfflineTime = DateTime.MinValue;
                                        if (SendConnectivityAlarmEMail is object)
                                            SendConnectivityAlarmEMail(DataNetDeviceInfo);
                                        if (SendConnectivityAlarmSMS is object)
                                            SendConnectivityAlarmSMS(DataNetDeviceInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator CheckConnectionTimerProcess - " + ex.Message);
                    WriteToLog("ERROR CheckConnectionTimerProcess\n" + ex.Message + "\n");
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        MessageBox.Show("ERROR CheckConnectionTimerProcess\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }
        #endregion

        #region "SendCommandsTimer"
        /// <summary>
        /// Timer callback that hands the work to SendCommandsTimerProcess.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void SendCommandsTimerEventProcessor(object stateInfo)
        {
            SendCommandsTimerProcess();
        }
        #endregion
    }
}
