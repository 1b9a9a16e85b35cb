/*
 * Turns API requests into queued device commands for this coordinator and keeps a cached network
 * alarm flag up to date. Most public methods check a DataNetDevice (not null, not offline, and
 * type, run-state or firmware conditions), build commands with the Create… helpers and pass them
 * to AddCommandToQueue in the order the device must run them, then return APIResult.Ok or
 * InvalidDeviceInformation. DeviceAlarmStatusChange feeds UpdateNetworkAlarmStatus, which scans
 * the shared device list and updates MinimumOneDeviceIsInAlarmOn. The setup methods queue a stop
 * and an unsent-data download ahead of the setup commands when the logger is running, unless a
 * stop is already queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using MicroLabAPI;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using DataNetAPI;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using System.Windows.Forms;

namespace DataNetAPI
{
    public partial class Coordinator
    {
        #region Alarm handling

        // calls the event OnNetworkAlarmStatusChanged to notify that the network status has changed //
        public void UpdateNetworkAlarmStatus()
        {
            // Each call rebuilds the network alarm state by scanning the device list. No running
            // count is kept, so the result stays correct when devices leave, stop or become
            // unknown. If the scan throws, the exception is logged and MinimumOneDeviceIsInAlarmOn
            // keeps its old value.
            try
            {
                // Starts as false, so an empty list, or a list with no qualifying device, reports
                // the network as not in alarm.
                bool CheckDevicesInAlarmStatus = false;
                // The list in BaseSettings is not limited to this coordinator, which is why the
                // MyCoordinator == this test below is needed.
                foreach (GenericLogger CurrentGenericLogger in SettingsFile.BaseSettings.DeviceInfoList.Get<GenericLogger>())
                {
                    // A device counts only if it belongs to this coordinator, is not a
                    // ZigBeeCoordinator, DNR900 or DNR800, has not left the network, is running,
                    // is a known device and has AlarmStatus set. For example, a stopped logger
                    // that still has AlarmStatus true does not keep the network in alarm.
                    if (CurrentGenericLogger is DataNetDevice CurrentDataNetDeviceInfo &&
                        CurrentDataNetDeviceInfo.MyCoordinator == this &&
                        CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator &&
                        CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNR900 &&
                        CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNR800 &&
                        !CurrentDataNetDeviceInfo.LeftNetwork && CurrentDataNetDeviceInfo.StatusRun && !CurrentDataNetDeviceInfo.UnknownDevice && CurrentDataNetDeviceInfo.AlarmStatus)
                    {
                        CheckDevicesInAlarmStatus = true;
                        // One qualifying device is enough to decide the result, so the rest of the
                        // list is skipped.
                        break;
                    }
                }
                // Notification happens only on a transition. If the flag is false and one device
                // goes into alarm, it becomes true and fires once. A second device going into
                // alarm gives the same result and fires nothing.
                if (MinimumOneDeviceIsInAlarmOn != CheckDevicesInAlarmStatus)
                {
                    // The cached flag is stored before notifying, so an event handler that reads
                    // MinimumOneDeviceIsInAlarmOn sees the new value.
                    MinimumOneDeviceIsInAlarmOn = CheckDevicesInAlarmStatus;
                    // The coordinator's external output follows the network state only when
                    // OnAlarmEnableCoordinatorsExternalOutput is set. It receives the same bool as
                    // the event.
                    if (OnAlarmEnableCoordinatorsExternalOutput) ChangeExternalAlarmStatus(CheckDevicesInAlarmStatus);
                    // The null check covers the case where nobody has subscribed. Handlers run
                    // synchronously inside this try block, so their exceptions are logged here.
                    if (NetworkAlarmStatusChangedEvent != null) NetworkAlarmStatusChangedEvent(CheckDevicesInAlarmStatus);
                }
            }
            catch (Exception Error)
            {
                // The log label is "UpdateAlarmStatus", so search for that text rather than the
                // method name. The message box appears only when PrintDEBUGMessages is on.
                WriteToLog("ERROR UpdateAlarmStatus\n" + Error.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) System.Windows.Forms.MessageBox.Show("ERROR UpdateAlarmStatus\n" + Error.Message, SettingsFile.BaseSettings.ProductName);
            }
        }

        // internal method called when the alarm status of a device changes //
        // it updates the icon state for this device and the network alarm status //
        void DeviceAlarmStatusChange(DataNetDevice CurrentDataNetDeviceInfo, bool AlarmStatus)
        {
            // Runs in this order: refresh the device's icon, raise the per-device event, then
            // possibly recompute the network state. A failure in the icon update or in a handler
            // skips the later steps and is only logged.
            try
            {
                // it changes the device shown icon color deppending on the state of the device 
                CurrentDataNetDeviceInfo.UpdateIconState();
                // After this event, the network recompute is skipped only when a device goes into
                // alarm while the network is already in alarm, because that cannot change the
                // aggregate. When an alarm clears, the state is always recomputed, because another
                // device may still keep the network in alarm.
                if (DeviceAlarmStatusChangeEvent != null) DeviceAlarmStatusChangeEvent(CurrentDataNetDeviceInfo, AlarmStatus);
                // if new status is OFF
                // or new status is ON but it was off
                // it may be necessary to update the alarm information for all the connected networks
                if (!AlarmStatus || (AlarmStatus != MinimumOneDeviceIsInAlarmOn)) UpdateNetworkAlarmStatus();
            }
            catch (Exception Error)
            {
                // Errors are logged, with a message box only in debug mode. The caller gets no
                // error signal.
                WriteToLog("ERROR DeviceAlarmStatusChange\n" + Error.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) System.Windows.Forms.MessageBox.Show("ERROR DeviceAlarmStatusChange\n" + Error.Message, SettingsFile.BaseSettings.ProductName);
            }
        }

        #endregion

        #region Device commands for testing.
        // methods to make tests with the devices connected //
        #region Network test methods

        // request the device to leave the network, stopping it and downloading
        // its unsent data first when it is logging //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult LeaveNetwork(DataNetDevice DataNetDeviceInfo)
        {
            // Rejects null, coordinator or substitute receiver, and offline devices. Repeaters and
            // stopped loggers pass this check.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsCoordinatorOrSubstituteReceiver() && !DataNetDeviceInfo.Offline)
            {
                // A running logger is stopped before it leaves, so the queue order is stop,
                // unsent-data download, leave request. Repeaters skip straight to the leave
                // request.
                if (DataNetDeviceInfo.StatusRun && !DataNetDeviceInfo.IsRepeater)
                {
                    AddCommandToQueue(CreateStopLoggerCommand(DataNetDeviceInfo));
                    // The unsent-data download is queued only when the firmware version is above
                    // 1.32. On older firmware the logger is stopped and then asked to leave
                    // without a download.
                    if (!DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.FirmwareVersion > 1.32) AddCommandToQueue(CreateDownloadUnsentDataCommand(DataNetDeviceInfo));
                }
                // Queued last for every device that passed the guard, whether or not the stop
                // commands were added.
                AddCommandToQueue(CreateRequestLeaveNetworkCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Turn OFF device option is sent from the device setup window (miscelanious tab) //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult LeaveNetworkAndTurnOff(DataNetDevice DataNetDeviceInfo)
        {
            // Same checks and the same stop/download order as LeaveNetwork. Only the final command
            // differs, so a change to one method usually belongs in the other as well.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsCoordinatorOrSubstituteReceiver() && !DataNetDeviceInfo.Offline)
            {
                if (DataNetDeviceInfo.StatusRun && !DataNetDeviceInfo.IsRepeater)
                {
                    AddCommandToQueue(CreateStopLoggerCommand(DataNetDeviceInfo));
                    if (!DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.FirmwareVersion > 1.32) AddCommandToQueue(CreateDownloadUnsentDataCommand(DataNetDeviceInfo));
                }
                // Replaces the plain leave request with the leave-and-turn-off command, still
                // queued after any stop and download.
                AddCommandToQueue(CreateLeaveNetworkAndTurnOffCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Save calibration information as factory default // 
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public bool SaveCalibrationInformationAsFactoryDefault(DataNetDevice DataNetDeviceInfo)
        {
            // Returns a bool instead of an APIResult. Rejects null, repeater, coordinator and
            // offline devices, and does not look at the run state.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
            {
                AddCommandToQueue(CreateSaveCalibrationDataAsFactoryDefaultCommand(DataNetDeviceInfo));
                return true;
            }
            else return false;
        }

        // Change device serial number  //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult SetSerialNumber(DataNetDevice DataNetDeviceInfo, uint NewSerialNumber)
        {
            // Uses normal priority by passing HighPriority = false to the three-argument overload.
            return SetSerialNumber(DataNetDeviceInfo, NewSerialNumber, false);
        }

        // Change device serial number  //
        public APIResult SetSerialNumber(DataNetDevice DataNetDeviceInfo, uint NewSerialNumber, bool HighPriority)
        {
            // Only null, offline and ZigBeeCoordinator devices are rejected, so repeaters and
            // running loggers can have their serial number changed.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.Offline && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
            {
                // HighPriority is passed straight to AddCommandToQueue, which decides where in the
                // queue the command goes.
                AddCommandToQueue(CreateSetSerialNumberCommand(DataNetDeviceInfo, NewSerialNumber), HighPriority);
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Change Pre-set serial numbers settings/commands
        // This function is use when a series of receivers need to be programed 
        // in a serie mode but each of them have a different serial number 
        // For example: you need 20 receivers each one have to be programed with S/N number:
        // the numbers need to following a incremental order: 200001, 200002, .., 200020
        public void PrepareQueueForProductionSerialAssignment(DataNetDevice DataNetDeviceInfo)
        {
            // A null device returns silently, and no result is reported to the caller.
            if (DataNetDeviceInfo == null) return;
            // Before the queue is prepared, the device is added to DataNetDeviceInfoList if it
            // cannot be found there. The Address is checked first when it is non-zero and unknown;
            // otherwise the NetworkID is checked when it is non-zero and unknown. If both are
            // zero, nothing is added.
            try
            {
                //It is necessary to added the new in case it is coded with the receiver current entry or a previous one
                if (DataNetDeviceInfo.Address != 0 && SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(DataNetDeviceInfo.Address) == null)
                {
                    SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add(DataNetDeviceInfo);
                }
                else if (DataNetDeviceInfo.NetworkID != 0 && SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(DataNetDeviceInfo.NetworkID) == null)
                {                    
                    SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add(DataNetDeviceInfo);
                }
                // Queue preparation is handed to MyDeviceCommandQueueEntitiesList, and
                // SendCommandsTimerProcess is then called directly. The registration above has
                // already run by this point.
                MyDeviceCommandQueueEntitiesList.PrepareQueueForProductionSerialAssignment(DataNetDeviceInfo);
                SendCommandsTimerProcess();
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) WriteToLog(DataNetDeviceInfo.GetLogInfoStampStr() + " PrepareQueueForProductionSerialAssignment\n");
            }
            catch (Exception e)
            {
                // Unlike the alarm methods, failures here are only logged and never shown in a
                // message box.
                WriteToLog("ERROR PrepareQueueForProductionSerialAssignment - "+e.Message + "\n");
            }
        }

        // Change RNN and Serial number from a USB Receiver //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult SetReceiverNetworkNameSerialNumber(DataNetDevice DataNetDeviceInfo, uint NewSerialNumber, string NewComment)
        {
            // Accepts only the device currently connected over USB, compared by reference with
            // USBConnectedDeviceInfo, and only when its type is ZigBeeCoordinator.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.Offline && DataNetDeviceInfo == USBConnectedDeviceInfo && DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
            {
                // The command builder takes only the new serial number and comment; the target is
                // the USB-connected coordinator chosen by the check above.
                AddCommandToQueue(CreateSetCoordinatorSerialNumberCommand(NewSerialNumber, NewComment));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Start MiniDataNet, USLI-L and USLI-G Logger mode //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult RunLogger(DataNetDevice DataNetDeviceInfo)
        {
            // Rejected if the logger is already running or is an unknown device, so a second run
            // request is not queued.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline && !DataNetDeviceInfo.StatusRun && !DataNetDeviceInfo.UnknownDevice)
            {
                AddCommandToQueue(CreateRunLoggerCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Stop MiniDataNet, USLI-L and USLI-G Logger mode //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult StopLogger(DataNetDevice DataNetDeviceInfo, bool DownloadUnsentData)
        {
            // Only a running logger can be stopped; a stopped one returns
            // InvalidDeviceInformation.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline && DataNetDeviceInfo.StatusRun)
            {
                AddCommandToQueue(CreateStopLoggerCommand(DataNetDeviceInfo));
                // The download is queued only if the caller asks for it and the firmware version
                // is above 1.32. Otherwise the stop is queued alone.
                if (DownloadUnsentData && !DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.FirmwareVersion > 1.32) AddCommandToQueue(CreateDownloadUnsentDataCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Download logger data option and erase device memory //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult DownloadAll(DataNetDevice DataNetDeviceInfo)
        {
            // There is no run-state check, so this also applies to a running logger.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
            {
                // Queue order is full download, then unsent-data download, then a status request
                // for USB-connected devices only.
                AddCommandToQueue(CreateDownloadAllDataCommand(DataNetDeviceInfo));
                AddCommandToQueue(CreateDownloadUnsentDataCommand(DataNetDeviceInfo));
                // The status request is added only for devices with ConnectedThroughUSB set;
                // network devices get just the two downloads.
                if (DataNetDeviceInfo.ConnectedThroughUSB) AddCommandToQueue(CreateDataLoggerStatusRequestCommand(DataNetDeviceInfo, false));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Download logger unsent data option //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult DownloadUnsentData(DataNetDevice DataNetDeviceInfo)
        {
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
            {
                // Queued without any firmware check, unlike the downloads added by StopLogger and
                // LeaveNetwork.
                AddCommandToQueue(CreateDownloadUnsentDataCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Cancel download
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult CancelDownload(DataNetDevice DataNetDeviceInfo)
        {
            // Requires firmware version 1.25 or later, compared as a float. Repeaters, substitute
            // receivers, coordinators and offline devices are rejected.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.SubstituteReceiver && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator && !DataNetDeviceInfo.Offline && DataNetDeviceInfo.FirmwareVersion >= 1.25F)
            {
                // The cancel command is queued first, then download commands are removed from the
                // device's own CommandQueue. If the device has no CommandQueue, only the cancel
                // command is queued.
                AddCommandToQueue(CreateCancelDownloadCommand(DataNetDeviceInfo));
                if (DataNetDeviceInfo.CommandQueue != null) DataNetDeviceInfo.CommandQueue.RemoveDownloadCommands();
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Command to reset sensor alarm state (WH and SMC)// 
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult ResetAlarm(DataNetDevice DataNetDeviceInfo)
        {
            // Same guard as the download methods, and no run-state condition.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
            {
                AddCommandToQueue(CreateResetAlarmCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        /// <summary>
        /// Builds offset-only calibration parameters with gain fixed at 1 and the given offset. The
        /// fourth argument to CreateNewCalibrationParameters is true here and false in
        /// CalibrateSensor2Points.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult CalibrateSensorOffset(DataNetDevice DataNetDeviceInfo, SensorTypeEnum SensorType, bool AllInputs, byte InputNumber, float NewOffset, bool ApplyToAllTC)
        {
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
            {
                var CalibrationParametersForApply = 
                    DataNetDeviceInfo.CreateNewCalibrationParameters(SensorType, AllInputs, InputNumber, true, 1, NewOffset, ApplyToAllTC);
                // The result of CreateCalibrationCommands is returned as is, so this method can
                // return values other than Ok and InvalidDeviceInformation.
                return CreateCalibrationCommands(DataNetDeviceInfo, SensorType, CalibrationParametersForApply);
            }
            else return APIResult.InvalidDeviceInformation;
        }

        /// <summary>
        /// Gain and offset come from the two reference/measured pairs through CalculateGainOffset,
        /// and are then applied like an offset calibration but with the computed gain.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult CalibrateSensor2Points(DataNetDevice DataNetDeviceInfo, SensorTypeEnum SensorType, bool AllInputs, byte InputNumber, double Ref1, double Ref2, double Measured1, double Measured2, bool ApplyToAllTC)
        {
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
            {
                // These defaults (offset 0, gain 1) are overwritten by the out parameters before
                // use.
                float NewOffset = 0;
                float NewGain = 1;
                // If CalculateGainOffset returns false, nothing is queued and the shared return
                // below reports InvalidDeviceInformation, the same result as a bad device.
                if (DataNetDeviceInfo.CalculateGainOffset(SensorType, Ref1, Ref2, Measured1, Measured2, out NewGain, out NewOffset))
                {
                    var CalibrationParametersForApply =
                        DataNetDeviceInfo.CreateNewCalibrationParameters(SensorType, AllInputs, InputNumber, false, NewGain, NewOffset, ApplyToAllTC);
                    return CreateCalibrationCommands(DataNetDeviceInfo, SensorType, CalibrationParametersForApply);
                }
            }
            // One return covers both a rejected device and a failed gain/offset calculation.
            return APIResult.InvalidDeviceInformation;
        }

        /// <summary>
        /// The argument order here is InputNumber then AllInputs, the reverse of the calibration
        /// methods above, so watch it at call sites.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult ResetCalibration(DataNetDevice DataNetDeviceInfo, SensorTypeEnum SensorType, byte InputNumber, bool AllInputs)
        {
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
            {
                // The reset parameters go through the same CreateCalibrationCommands path as a new
                // calibration.
                var ResetedCalibrationParameters = DataNetDeviceInfo.CreateResetedCalibrationParameters(SensorType, InputNumber, AllInputs);
                return CreateCalibrationCommands(DataNetDeviceInfo, SensorType, ResetedCalibrationParameters);
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // send command to reset logger // 
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult ResetDevice(DataNetDevice DataNetDeviceInfo)
        {
            // ResetCompleted is set for any non-null device before the firmware and offline
            // checks, so it is true even when InvalidDeviceInformation is returned.
            if (DataNetDeviceInfo != null) DataNetDeviceInfo.ResetCompleted = true;
            // Requires a firmware version strictly above 2; version 2.0 itself is rejected.
            if (DataNetDeviceInfo != null && DataNetDeviceInfo.FirmwareVersion > 2 && !DataNetDeviceInfo.Offline)
            {
                // Uses the generic CreateCommand with an opcode rather than a dedicated builder.
                AddCommandToQueue(CreateCommand(DataNetDeviceInfo, OpCodeEnum.ResetDevice));                
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // send command to turn off logger // 
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult TurnOffDevice(DataNetDevice DataNetDeviceInfo)
        {
            // Same firmware and offline rule as ResetDevice, with no device-type check.
            if (DataNetDeviceInfo != null && DataNetDeviceInfo.FirmwareVersion > 2 && !DataNetDeviceInfo.Offline)
            {
                AddCommandToQueue(CreateCommand(DataNetDeviceInfo, OpCodeEnum.TurnOffDevice));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // activate/deactivate logger router mode // 
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult ToggleLoggerRepeaterMode(DataNetDevice DataNetDeviceInfo)
        {
            // The direction is chosen from StatusRun, not from the device's current router mode.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.SubstituteReceiver && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator && !DataNetDeviceInfo.Offline)
            {
                // A running logger is stopped and its unsent data is downloaded before router mode
                // is enabled. Unlike StopLogger, there is no firmware check on the download here.
                if (DataNetDeviceInfo.StatusRun)
                {
                    AddCommandToQueue(CreateStopLoggerCommand(DataNetDeviceInfo));
                    AddCommandToQueue(CreateDownloadUnsentDataCommand(DataNetDeviceInfo));
                    // true is queued only after the stop and download, so logging has ended before
                    // the mode changes.
                    AddCommandToQueue(CreateEnableDisableLoggerRouterModeCommand(DataNetDeviceInfo, true));
                }
                else
                {
                    // A stopped logger gets the same command with false, with no stop or download
                    // first.
                    AddCommandToQueue(CreateEnableDisableLoggerRouterModeCommand(DataNetDeviceInfo, false));
                }
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // activate/deactivate MiniDataNet DataNet or Receiver mode // 
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult ChangeDNR900Mode(DataNetDevice DataNetDeviceInfo, DeviceTypeEnum NewDeviceType)
        {
            // Requires firmware version 2.369 or later. Only three transitions are accepted:
            // DNR900 to ZigBeeCoordinator sends 0, ZigBeeCoordinator or SubstituteReceiver to
            // DNR900 sends 1, and DNR900 to SubstituteReceiver sends 2.
            if (DataNetDeviceInfo != null &&
                !DataNetDeviceInfo.Offline &&
                DataNetDeviceInfo.FirmwareVersion >= 2.369)
            {
                if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNR900 && NewDeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                {
                    AddCommandToQueue(CreateDeviceUnitTypeCommand(DataNetDeviceInfo, 0));
                }
                else if ((DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.SubstituteReceiver) && NewDeviceType == DeviceTypeEnum.DNR900)
                {
                    AddCommandToQueue(CreateDeviceUnitTypeCommand(DataNetDeviceInfo, 1));
                }
                else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNR900 && NewDeviceType == DeviceTypeEnum.SubstituteReceiver)
                {
                    AddCommandToQueue(CreateDeviceUnitTypeCommand(DataNetDeviceInfo, 2));
                }
                else
                {
                    // Any other pair is rejected with nothing queued, for example
                    // SubstituteReceiver to ZigBeeCoordinator, or a request for the type the
                    // device already has.
                    return APIResult.InvalidDeviceInformation;
                }
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // activate/deactivate MiniDataNet signal test // 
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult SignalTest(DataNetDevice DataNetDeviceInfo)
        {
            // Only MiniDataNet devices are accepted, and repeaters, substitute receivers,
            // coordinators and offline devices are excluded.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.SubstituteReceiver && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator && !DataNetDeviceInfo.Offline && DataNetDeviceInfo.IsMiniDataNet)
            {
                AddCommandToQueue(CreateMiniDataNetStartSignalTestCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        /// <summary>
        /// Send command to restore factory default calibration // 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult RestoreFactoryDefaultCalibrationInformation(DataNetDevice DataNetDeviceInfo)
        {
            // Refused while the logger is running; there is no automatic stop as in the setup
            // methods.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeater && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.SubstituteReceiver && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator && !DataNetDeviceInfo.Offline && !DataNetDeviceInfo.StatusRun)
            {
                AddCommandToQueue(CreateRestoreFactoryDefaultCalibrationDataCommand(DataNetDeviceInfo));
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }
        #endregion

        #endregion

        #region Device commands/queries 
        // methods to configurate the device    

        #region Setup

        // method to configurate the device using the complete settings structure //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult SetupLogger(DataNetDevice DataNetDeviceInfo, CommandParameters SetupCommand)
        {
            // ReasonString is filled by the validation but is neither logged nor returned.
            string ReasonString = "";
            // SetupCommand must not be null once the device checks pass, because its validation
            // method is called without a null check.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.Offline && SetupCommand.ValidDataLoggerSetupParameters(ref ReasonString))
            {
                // A running logger is stopped first, so the setup command lands in the queue after
                // the stop and the unsent-data download. Repeaters and coordinators are configured
                // without stopping.
                if (DataNetDeviceInfo.StatusRun && !DataNetDeviceInfo.IsRepeaterOrCoordinator()) // stop logger for doing the setup only with the Strand active
                {
                    // If a stop command is already queued, another one is not added. A null
                    // CommandQueue counts as having no stop queued.
                    if (DataNetDeviceInfo.CommandQueue == null || (DataNetDeviceInfo.CommandQueue != null && !DataNetDeviceInfo.CommandQueue.ContainStopCommand()))
                    {
                        // The StopLogger result is ignored; StopLogger checks the run state again
                        // itself.
                        StopLogger(DataNetDeviceInfo, true);
                    }
                }
                // The target device is attached to the parameters because
                // CreateDataLoggerSetupCommand receives only the parameters.
                SetupCommand.DataNetDeviceInfo = DataNetDeviceInfo;
                AddCommandToQueue(CreateDataLoggerSetupCommand(SetupCommand));
            }
            else return APIResult.InvalidDeviceInformation;
            return APIResult.Ok;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult SetupLoggerAndSensors(DataNetDevice DataNetDeviceInfo, SetupCommandParameters SetupCommand)
        {
            // Unlike SetupLogger, the reason from a failed validation is written to the log.
            string reason = "";
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.Offline)
            {
                 // Validation happens before any stop is queued, so invalid parameters leave the
                 // device's queue untouched.
                 if (SetupCommand.IsSetupCommandParametersValid(ref reason))
                 {
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages) WriteToLog("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - SetupLoggerAndSensors - validation passed\n");

                    // Same stop-before-setup rule as SetupLogger: a running non-repeater,
                    // non-coordinator logger gets a stop and an unsent-data download unless a stop
                    // is already queued.
                    if (DataNetDeviceInfo.StatusRun && !DataNetDeviceInfo.IsRepeaterOrCoordinator()) // stop logger for doing the setup only with the Strand active
                    {
                        if (DataNetDeviceInfo.CommandQueue == null || (DataNetDeviceInfo.CommandQueue != null && !DataNetDeviceInfo.CommandQueue.ContainStopCommand()))
                        {
                            StopLogger(DataNetDeviceInfo, true);
                        }
                    }
                    SetupCommand.DataNetDeviceInfo = DataNetDeviceInfo;
                    // The sensor commands are built after the stop may already have been queued.
                    // If building fails, the method returns InvalidDeviceInformation and those
                    // stop commands stay in the queue.
                    List<CommandParameters> sensorCommands = SetupCommand.CreateSensorSetupCommadsList(ref reason);
                    if (sensorCommands == null)
                    {
                        WriteToLog("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - SetupLoggerAndSensors - CreateSensorSetupCommadsList failed - " + reason + "\n");
                        return APIResult.InvalidDeviceInformation;
                    }
                    // The sensor setup commands are queued in list order, ahead of the logger
                    // setup command added after the loop.
                    foreach (CommandParameters command in sensorCommands)
                    {
                        AddCommandToQueue(CreateSensorSetupCommand(command));
                    }
                    AddCommandToQueue(CreateDataLoggerSetupCommand(SetupCommand));
                    // The debug log records how many sensor commands were queued.
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages) WriteToLog("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - SetupLoggerAndSensors - queued setup commands (sensors=" + sensorCommands.Count.ToString() + ")\n");
                    return APIResult.Ok;
                 }
                 else {
                    // Logged whether or not debug messages are enabled, then execution falls
                    // through to the InvalidDeviceInformation return.
                    WriteToLog("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - SetupLoggerAndSensors - IsSetupCommandParametersValid - " + reason + "\n");
                 }
            }
            // Reached for a null or offline device and for parameters that fail validation.
            return APIResult.InvalidDeviceInformation;
        }

        // Method to configurate only a specific sensor for a datalogger //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult SetupSensor(DataNetDevice DataNetDeviceInfo, CommandParameters SensorSetupCommand)
        {
            string ReasonString = "";
            // Checks the single sensor's parameters with ValidSensorSetupParameters; the reason
            // text is discarded.
            if (DataNetDeviceInfo != null && !DataNetDeviceInfo.Offline && SensorSetupCommand.ValidSensorSetupParameters(ref ReasonString))
            {
                // Same rule as the logger setup: a running logger is stopped first unless a stop
                // is already queued, and repeaters and coordinators are never stopped.
                if (DataNetDeviceInfo.StatusRun && !DataNetDeviceInfo.IsRepeaterOrCoordinator()) // stop logger for doing the setup only with the Strand active
                {
                    if (DataNetDeviceInfo.CommandQueue == null || (DataNetDeviceInfo.CommandQueue != null && !DataNetDeviceInfo.CommandQueue.ContainStopCommand()))
                    {
                        StopLogger(DataNetDeviceInfo, true);
                    }
                }
                SensorSetupCommand.DataNetDeviceInfo = DataNetDeviceInfo;
                // The device is attached to the parameters on the line above, before this one
                // command is built and queued.
                AddCommandToQueue(CreateSensorSetupCommand(SensorSetupCommand));
            }
            else return APIResult.InvalidDeviceInformation;
            return APIResult.Ok;
        }
        #endregion
        #region Network clock update 

        // function to update the clock for the receivers in the network
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult UpdateReceiversClock(DataNetDevice DataNetDeviceInfo)
        {
            // Accepted only for an online ZigBeeCoordinator device. The clock is sent through
            // SendClockMessage, which takes no device argument, not through AddCommandToQueue.
            if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator && !DataNetDeviceInfo.Offline)
            {
                SendClockMessage();
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        #endregion
        #region debug
                
        // Request to download the MiniDataNet maintenance log //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult DownloadMaintenanceLog(DataNetDevice DataNetDeviceInfo)
        {
            // Only null and coordinator devices are rejected; unlike most commands here, offline
            // devices are accepted.
            if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
            {
                // Built with the generic debug command builder, passing the values 235 and "01"
                // unchanged.
                AddCommandToQueue(CreateDebugCommand(DataNetDeviceInfo, 235, "01"));                
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }

        // Run a repeater transmission level test and get the rsult //
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public APIResult RepeaterTransmissionLevelTest(DataNetDevice DataNetDeviceInfo)
        {
            // Same guard as DownloadMaintenanceLog, so offline devices are also accepted.
            if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator)
            {
                // ExtraToolTipInfoString is emptied before the tests are queued, so it holds no
                // text from an earlier run.
                DataNetDeviceInfo.ExtraToolTipInfoString = "";
                // Three tests are queued in order with the arguments 1, 2 and 3.
                AddCommandToQueue(CreateRepeaterTransmissionLevelTestCommand(DataNetDeviceInfo, 1));                
                AddCommandToQueue(CreateRepeaterTransmissionLevelTestCommand(DataNetDeviceInfo, 2));               
                AddCommandToQueue(CreateRepeaterTransmissionLevelTestCommand(DataNetDeviceInfo, 3));                              
                return APIResult.Ok;
            }
            else return APIResult.InvalidDeviceInformation;
        }
        #endregion
        #endregion
    }
}
