/*
 * Holds the ordered commands for one device and drives each through a send cycle; finished entries
 * normally stay in the list while an index marks the current one. A caller adds work with
 * AddCommand and takes the command to transmit from GetNextCommand. It then reports progress
 * through CommandWasSent, CommandWasReceived, FullAnswerWasReceived, DownloadDataPacketWasReceived
 * or DataFileWasLoaded, and polls GetCommandQueueStatus, which turns an expired deadline into a
 * retry or a failure. When a command completes, CommandWasReceived copies its settings onto the
 * device and sensor objects and logs events. The remaining methods answer questions about pending
 * commands, prune some of them, and build progress and status text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using DataNetBase.Settings;

namespace DataNetAPI
{
	/// <summary>
	/// Browsable(false) and EditorBrowsable(Never) keep the class out of property grids and editor
	/// completion lists, although it stays public.
	/// </summary>
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class DeviceCommandQueue
	{
		/// <summary>
		/// Each event declared below is invoked directly, without a null check, so a handler has to
		/// be attached before any call path that raises it; InfoMessageEvent is only raised when
		/// debug messages are on, except in RemoveScheduledFirmwareUpdateCommands.
		/// </summary>
		public delegate void UpdateQueueProgressEventHandler(object sender, DataNetDeviceEventArgs e);

		public delegate void InfoMessageEventHandler(object sender, InfoMessageEventArgs e);

		public delegate void DeviceOfflineEventHandler(object sender, DataNetDeviceEventArgs e);

		public delegate void DeviceUpdatesEventHandler(object sender, DataNetDeviceEventArgs e);

		public delegate void NetworkLockChangedEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Device that owns this queue; the constructor points the device's CommandQueue back here
		/// and DeleteQueue clears that link.
		/// </summary>
		public DataNetDevice DataNetDeviceInfo;

		/// <summary>
		/// Entries before CurrentCommandIndex are finished and entries at or after it are pending,
		/// which is why most queries search from CurrentCommandIndex rather than from 0.
		/// </summary>
		public List<CommandParameters> CommandList;

		/// <summary>
		/// Cached entry at the index, refreshed by MoveToNextCommand and the status-string helpers.
		/// AddCommand and the removal methods do not refresh it, so UpdateProgress can read a stale
		/// or null value.
		/// </summary>
		private CommandParameters CurrentCommand;

		/// <summary>
		/// Retries restarts at this value for each command. With 5, a command is sent six times at
		/// most: the first send plus five resends before GiveItOneMoreTry fails the queue.
		/// </summary>
		private static readonly byte MaxRetries = 5;

		/// <summary>
		/// Any value at or above CommandList.Count means the queue is done. CancelQueue writes
		/// short.MaxValue and the bootload path writes int.MaxValue, both past any list length.
		/// </summary>
		public int CurrentCommandIndex;

		/// <summary>
		/// Counts down from MaxRetries in GiveItOneMoreTry; MoveToNextCommand, AddCommand on an
		/// empty list and the reset methods restore it.
		/// </summary>
		private byte Retries;

		/// <summary>
		/// One deadline shared by the ack wait, the answer wait and the route-table check;
		/// whichever of GetNextCommand or CommandWasSent ran last decides it.
		/// </summary>
		private DateTime TimeOutTime;

		/// <summary>
		/// Deadlines added to DateTime.Now: 5 s for USB, 20 s for GSM, 1 s for a bare
		/// acknowledgement and 15 s for the device answer.
		/// </summary>
		private static readonly TimeSpan MaximumWaitingTimeForUSBCommunication = new TimeSpan(0, 0, 5);

		private static readonly TimeSpan MaximumWaitingTimeForGSMCommunication = new TimeSpan(0, 0, 20);

		private static readonly TimeSpan MaximumWaitingTimeForAck = new TimeSpan(0, 0, 0, 1, 0);

		private static readonly TimeSpan MaximumWaitingTimeForDeviceAnswer = new TimeSpan(0, 0, 15);

		private static readonly TimeSpan MaximumWaitingTimeForRouteTable = new TimeSpan(0, 0, 20);

		/// <summary>
		/// The send cycle goes WaitingToBeSent, then WaitingForACK or WaitingForLoadDataFile, then
		/// WaitingForReceivedMessage or WaitingForFullAnswer, then the next command. QueueWasSent,
		/// QueueFailedToBeSent and NoMoreRetries report an ended queue.
		/// </summary>
		public CommandQueueStatusEnum QueueStatus;

		/// <summary>
		/// Percentage of commands passed, written by UpdateProgress only for non-download commands.
		/// </summary>
		public byte QueueProgress;

		/// <summary>
		/// While true, a negative reply does not spend a retry and CheckIfWaitForRouteTable reports
		/// waiting until TimeOutTime passes.
		/// </summary>
		public bool WaitingForRouteTable;

		/// <summary>
		/// Static and shared by every queue: each constructor adds one, and Reset on any instance
		/// sets it back to zero.
		/// </summary>
		public static short QueueIndex = 0;

		public event UpdateQueueProgressEventHandler UpdateQueueProgressEvent;

		public event InfoMessageEventHandler InfoMessageEvent;

		public event DeviceOfflineEventHandler DeviceOfflineEvent;

		public event DeviceUpdatesEventHandler DeviceUpdatesEvent;

		public event NetworkLockChangedEventHandler NetworkLockChangedEvent;

		/// <summary>
		/// Starts empty with full retries and links the queue and device both ways; a queue the
		/// device already referenced is replaced in its CommandQueue field.
		/// </summary>
		public DeviceCommandQueue(DataNetDevice DataNetDeviceInfo)
		{
			CommandList = new List<CommandParameters>();
			QueueIndex++;
			QueueStatus = CommandQueueStatusEnum.QueueIsEmpty;
			this.DataNetDeviceInfo = DataNetDeviceInfo;
			DataNetDeviceInfo.CommandQueue = this;
			Retries = MaxRetries;
			CurrentCommandIndex = 0;
			CurrentCommand = null;
			WaitingForRouteTable = false;
		}

		/// <summary>
		/// Ends the queue as failed by moving the index past any list length, so index checks treat
		/// it as finished. GetCommandQueueStatus and MoveToNextCommand keep QueueFailedToBeSent
		/// rather than overwrite it with QueueWasSent.
		/// </summary>
		public void CancelQueue()
		{
			CurrentCommandIndex = short.MaxValue;
			WaitingForRouteTable = false;
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				InfoMessageEvent(this, new InfoMessageEventArgs("CancelQueue - QueueFailedToBeSent\n", false));
			}
			QueueStatus = CommandQueueStatusEnum.QueueFailedToBeSent;
		}

		public void SetWaitForRouteTable()
		{
		}

		/// <summary>
		/// Re-arms a queue that gave up while the device was unreachable. Retries are restored and
		/// a QueueFailedToBeSent or NoMoreRetries status becomes WaitingToBeSent, but only while
		/// the index still points at a pending command; a finished or cancelled queue is left as it
		/// is.
		/// </summary>
		public void DeviceFoundResetQueueState()
		{
			Retries = MaxRetries;
			WaitingForRouteTable = false;
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count || CurrentCommandIndex < 0)
			{
				return;
			}
			if (QueueStatus == CommandQueueStatusEnum.QueueFailedToBeSent || QueueStatus == CommandQueueStatusEnum.NoMoreRetries)
			{
				QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
			}
			
		}

		/// <summary>
		/// Returns true while a route-table wait is active and its deadline has not passed. Once
		/// the deadline passes it marks the queue failed and returns false, the same value as when
		/// no wait is active, so a caller reads QueueStatus to tell the two cases apart.
		/// </summary>
		public bool CheckIfWaitForRouteTable()
		{
			if (WaitingForRouteTable)
			{
				if (TimeOutTime < DateTime.Now)
				{
					if (SettingsFile.BaseSettings.PrintDEBUGMessages)
					{
						InfoMessageEvent(this, new InfoMessageEventArgs(DataNetDeviceInfo.GetLogInfoStampStr() + " - CheckIfWaitForRouteTable - QueueFailedToBeSent\n", false));
					}
					QueueStatus = CommandQueueStatusEnum.QueueFailedToBeSent;
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears the static counter for all queues and the cached command; the list, index,
		/// retries and status are left unchanged.
		/// </summary>
		public void Reset()
		{
			QueueIndex = 0;
			CurrentCommand = null;
		}

		/// <summary>
		/// Chooses, by opcode, what the queue waits for after the current command has gone out, and
		/// restarts the deadline. Request opcodes wait for a separate data answer, fire-and-forget
		/// opcodes advance at once, some opcodes end the queue, and the rest wait for the device's
		/// received message in CommandWasReceived.
		/// </summary>
		public void CommandWasSent()
		{
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return;
			}
			// USB links get 5 s and every other link gets 15 s here, GSM included; the 20 s GSM
			// value is used only for the first wait set in GetNextCommand.
			if (DataNetDeviceInfo.ConnectedThroughUSB)
			{
				TimeOutTime = DateTime.Now + MaximumWaitingTimeForUSBCommunication;
			}
			else
			{
				TimeOutTime = DateTime.Now + MaximumWaitingTimeForDeviceAnswer;
			}
			// These opcodes return their data in a separate answer, so FullAnswerWasReceived
			// advances them. RequestRepeaterTransmissionLevelTest is not in this list; it goes to
			// WaitingForReceivedMessage and CommandWasReceived then moves it to
			// WaitingForFullAnswer.
			if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeStatus || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeSensorStatus || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.FileUploadPacket || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectFileUploadPacket || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestGSMContactInformation || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestDNSAddressPort || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestCalibrationData)
			{
				QueueStatus = CommandQueueStatusEnum.WaitingForFullAnswer;
			}
			else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.FormNewNetwork || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.PCHelloMSG || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.ExternalAlarmStatus || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.KeepGSMConnectionAlive || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RefreshNetworkRoutingTables)
			{
				// No completion message is awaited for these, so the queue moves to the next
				// command immediately.
				MoveToNextCommand();
			}
			else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.ChangeDeviceType)
			{
				// Changing device type ends the whole queue: the device is marked as having left
				// the network, its last receiver serial number is zeroed, and the index jumps to
				// the end so the remaining commands are skipped.
				DataNetDeviceInfo.LeftNetwork = true;
				DataNetDeviceInfo.LastKnownReceiversSerialNumber = 0u;
				QueueStatus = CommandQueueStatusEnum.QueueWasSent;
				CurrentCommandIndex = (short)CommandList.Count;
			}
			else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetDNSAddressPort)
			{
				MoveToNextCommand();
			}
			else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.LockUnlockNetwork)
			{
				// The lock state is recorded only for a receiver device. For other device types
				// nothing changes here, so the status stays as GetNextCommand left it and the
				// deadline check in GetCommandQueueStatus decides what happens next.
				if (DataNetDeviceInfo is DataNetReceiverDevice)
				{
					((DataNetReceiverDevice)DataNetDeviceInfo).DataNetNetworkInfo.NetworkLockStatus = CommandList[CurrentCommandIndex].LockNetwork;
					MoveToNextCommand();
					// Raised after the move, so handlers already see the queue on its next
					// command.
					NetworkLockChangedEvent(this, new EventArgs());
				}
			}
			else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetCoordinatorSerialNumber)
			{
				// The new serial number, and for receivers that support a network name the name
				// carried in the command's Comment, take effect as soon as the command is sent,
				// without waiting for a reply.
				DataNetDeviceInfo.SerialNumber = CommandList[CurrentCommandIndex].SerialNumber;
				if (DataNetDeviceInfo is DataNetReceiverDevice && ((DataNetReceiverDevice)DataNetDeviceInfo).SupportsNetworkName)
				{
					((DataNetReceiverDevice)DataNetDeviceInfo).NetworkName = CommandList[CurrentCommandIndex].Comment;
				}
				MoveToNextCommand();
			}
			else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectStartBootloadProcess || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectStartStackBootloadProcess)
			{
				// Direct bootload starts close the queue here through BootLoadDevice; the relayed
				// variants wait for a received message and reach BootLoadDevice in
				// CommandWasReceived.
				BootLoadDevice();
			}
			else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.StartBootloadProcess || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.StartStackBootloadProcess)
			{
				QueueStatus = CommandQueueStatusEnum.WaitingForReceivedMessage;
			}
			else
			{
				QueueStatus = CommandQueueStatusEnum.WaitingForReceivedMessage;
			}
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				InfoMessageEvent(this, new InfoMessageEventArgs(DataNetDeviceInfo.GetLogInfoStampStr() + " CommandWasSent - " + QueueStatus + "\n", false));
			}
		}

		/// <summary>
		/// Handles the device's reply to the current command, matched by MessageSequence; a reply
		/// for another sequence is ignored and null returned. A negative reply spends a retry. A
		/// positive reply while WaitingForReceivedMessage applies the command's effects to the
		/// device and usually advances; the completed command is returned. WaitForMoreComm stays
		/// true unless the handled opcode clears it, and CommandExecuted is written only when an
		/// alarm reset or a bootload start happened.
		/// </summary>
		public CommandParameters CommandWasReceived(byte MessageSequence, bool Received, ref bool WaitForMoreComm, ref CommandExecutedEnum CommandExecuted)
		{
			CommandParameters result = null;
			WaitForMoreComm = true;
			// A deleted or exhausted queue reports QueueWasSent and returns null.
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count)
			{
				QueueStatus = CommandQueueStatusEnum.QueueWasSent;
				return result;
			}
			if (CommandList[CurrentCommandIndex].MessageSequence != MessageSequence)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("CommandList[CurrentCommandIndex].MessageSequence != MessageSequence", false));
				}
				return result;
			}
			// GiveItOneMoreTry chooses between a resend and failure; the index does not move. A
			// positive reply in any status other than WaitingForReceivedMessage changes nothing
			// and returns null.
			if (!Received)
			{
				GiveItOneMoreTry();
			}
			else if (QueueStatus == CommandQueueStatusEnum.WaitingForReceivedMessage)
			{
				// Request opcodes still need their data answer: the queue switches to
				// WaitingForFullAnswer and returns null, leaving the advance to
				// FullAnswerWasReceived.
				if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeStatus || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeSensorStatus || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.FileUploadPacket || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectFileUploadPacket || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestRepeaterTransmissionLevelTest || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestGSMContactInformation || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestDNSAddressPort || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestCalibrationData)
				{
					QueueStatus = CommandQueueStatusEnum.WaitingForFullAnswer;
					return result;
				}
				if (CurrentCommandIndex < CommandList.Count)
				{
					// From this point the command itself is returned, including on the early
					// returns further down.
					result = CommandList[CurrentCommandIndex];
					bool flag = false;
					// The slot is ExternalSensorIndex plus two, and only slots 0 to 5 are handled,
					// so ExternalSensorIndex must lie between -2 and 3; index 1 targets slot 3.
					// Outside that range the opcode matches none of the branches below, so the
					// command only advances, with WaitForMoreComm left true.
					int num = CommandList[CurrentCommandIndex].ExternalSensorIndex + 2;
					if ((CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetupZigBeeDataLoggerSensor || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.MiniDataNetExternalSensorSensorSetup) && num >= 0 && num < 6)
					{
						WaitForMoreComm = false;
						// sensorInfo holds the settings that were sent; sensorInformation is the
						// device's current object for that slot.
						SensorInformation sensorInfo = CommandList[CurrentCommandIndex].SensorInfo;
						SensorInformation sensorInformation = CommandList[CurrentCommandIndex].DataNetDeviceInfo.SensorInfoList[num];
						if (SettingsFile.BaseSettings.PrintDEBUGMessages)
						{
							InfoMessageEvent(this, new InfoMessageEventArgs("++++++++++ CommandWasReceived - CommandSensorInfo.SensorType = " + sensorInfo.SensorType, false));
						}
						// A slot that already holds recorded samples is not written over. A copy
						// made by SensorInformation.Create takes the slot, the old object with its
						// samples is appended at the end of the list, and the sent name, unit,
						// type and scaling fields go onto the copy. flag records that those fields
						// are already set.
						if (sensorInformation.SampleTimeArray.Count > 0)
						{
							flag = true;
							SensorInformation sensorInformation2 = SensorInformation.Create(sensorInformation);
							CommandList[CurrentCommandIndex].DataNetDeviceInfo.SensorInfoList.RemoveAt(num);
							CommandList[CurrentCommandIndex].DataNetDeviceInfo.SensorInfoList.Insert(num, sensorInformation2);
							CommandList[CurrentCommandIndex].DataNetDeviceInfo.SensorInfoList.Add(sensorInformation);
							sensorInformation2.SensorName = sensorInfo.SensorName;
							sensorInformation2.SensorUnit = sensorInfo.SensorUnit;
							sensorInformation2.UserDefinedSensor = sensorInfo.UserDefinedSensor;
							sensorInformation2.DefinedFirstValue = sensorInfo.DefinedFirstValue;
							sensorInformation2.DefinedSecondValue = sensorInfo.DefinedSecondValue;
							sensorInformation2.StartValue = sensorInfo.StartValue;
							sensorInformation2.StepValue = sensorInfo.StepValue;
							sensorInformation2.DefinedSensorDecimalPointLocation = sensorInfo.DefinedSensorDecimalPointLocation;
							sensorInformation2.SensorType = sensorInfo.SensorType;
							// A failed min/max update is only logged; the new settings stay in
							// place.
							if (!sensorInformation2.UpdateSensorMinMax() && SettingsFile.BaseSettings.PrintDEBUGMessages)
							{
								InfoMessageEvent(this, new InfoMessageEventArgs("ERROR - ZigBeeSensorStatusFunc (UpdateSensorMinMax)\nNewSensorInfo.SensorType = " + sensorInformation2.SensorType, false));
							}
							// From here the alarm settings below are written to the new copy
							// instead of the old object.
							sensorInformation = sensorInformation2;
						}
						// Limits, enable flags and the two defined values are copied whether or
						// not a copy was made.
						sensorInformation.ActiveSensor = sensorInfo.ActiveSensor;
						sensorInformation.HighAlarmValue = sensorInfo.HighAlarmValue;
						sensorInformation.LowAlarmValue = sensorInfo.LowAlarmValue;
						sensorInformation.HighWarningValue = sensorInfo.HighWarningValue;
						sensorInformation.LowWarningValue = sensorInfo.LowWarningValue;
						sensorInformation.ActiveHighAlarm = sensorInfo.ActiveHighAlarm;
						sensorInformation.ActiveHighWarning = sensorInfo.ActiveHighWarning;
						sensorInformation.ActiveLowAlarm = sensorInfo.ActiveLowAlarm;
						sensorInformation.ActiveLowWarning = sensorInfo.ActiveLowWarning;
						sensorInformation.DefinedFirstValue = sensorInfo.DefinedFirstValue;
						sensorInformation.DefinedSecondValue = sensorInfo.DefinedSecondValue;
						// Without recorded samples, the name, unit, type and scaling fields are
						// written onto the existing object in place.
						if (!flag)
						{
							sensorInformation.SensorType = sensorInfo.SensorType;
							sensorInformation.SensorName = sensorInfo.SensorName;
							sensorInformation.SensorUnit = sensorInfo.SensorUnit;
							sensorInformation.UserDefinedSensor = sensorInfo.UserDefinedSensor;
							sensorInformation.StartValue = sensorInfo.StartValue;
							sensorInformation.StepValue = sensorInfo.StepValue;
							sensorInformation.DefinedSensorDecimalPointLocation = sensorInfo.DefinedSensorDecimalPointLocation;
							if (!sensorInformation.UpdateSensorMinMax() && SettingsFile.BaseSettings.PrintDEBUGMessages)
							{
								InfoMessageEvent(this, new InfoMessageEventArgs("ERROR - ZigBeeSensorStatusFunc 222 (UpdateSensorMinMax)\nNewSensorInfo.SensorType = " + sensorInformation.SensorType, false));
							}
						}
						// A snapshot of the sensor's settings goes to that slot's setup history
						// only when the slot has a history list.
						if (CommandList[CurrentCommandIndex].DataNetDeviceInfo.SensorsSetupInfoList[num] != null)
						{
							CommandList[CurrentCommandIndex].DataNetDeviceInfo.SensorsSetupInfoList[num].AddSensorSetupInfoIfSetupWasChanged(new DataNetSensorSetupInformation(sensorInformation));
						}
						DataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
					}
					else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetupZigBeeDataLogger || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.MiniDataNetExternalSensorLoggerSetup || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.MiniDataNetTemperatureSensorSetup)
					{
						// Whole-logger setup: the settings that were sent are copied from the
						// command onto the device object once the device has confirmed them.
						WaitForMoreComm = false;
						CommandParameters commandParameters = CommandList[CurrentCommandIndex];
						DataNetDevice dataNetDeviceInfo = CommandList[CurrentCommandIndex].DataNetDeviceInfo;
						dataNetDeviceInfo.LastSetupTime = DateTime.Now;
						// An active alarm is reset and reported through CommandExecuted; an
						// inactive one is reset without being reported.
						if (dataNetDeviceInfo.AlarmStatus)
						{
							dataNetDeviceInfo.ResetAlarmStatus();
							CommandExecuted = CommandExecutedEnum.DeviceAlarmWasReset;
						}
						else
						{
							dataNetDeviceInfo.ResetAlarmStatus();
						}
						// Bit 0 of DataLoggerMode is the run bit that StatusRun is read from
						// below; a setup that leaves the logger stopped archives the online data.
						if ((commandParameters.DataLoggerMode & 0x1) != 1)
						{
							dataNetDeviceInfo.ArchiveOnlineData();
						}
						dataNetDeviceInfo.LastOnlineArrivalTime = DateTime.Now;
						if (dataNetDeviceInfo.Comment != commandParameters.Comment && dataNetDeviceInfo.DeviceIconBox != null && dataNetDeviceInfo.DeviceIconBox.DeviceLabel != null)
						{
							dataNetDeviceInfo.DeviceIconBox.DeviceLabelText = commandParameters.Comment;
						}
						dataNetDeviceInfo.Comment = commandParameters.Comment;
						dataNetDeviceInfo.SetupSignature = commandParameters.SetupSignature;
						dataNetDeviceInfo.TimeBetweenSamples = commandParameters.TimeBetweenSamples;
						dataNetDeviceInfo.NumberOfSamplesBetweenTransmissions = commandParameters.NumberOfSamplesBetweenTransmissions;
						dataNetDeviceInfo.NumberOfSamplesToAverage = commandParameters.NumberOfSamplesToAverage;
						dataNetDeviceInfo.InternalSensorsStatus = (byte)((byte)commandParameters.InternalTemperatureState + (byte)commandParameters.InternalHumidityState);
						dataNetDeviceInfo.LoggerMode = commandParameters.DataLoggerMode;
						dataNetDeviceInfo.LoggerMode2 = commandParameters.DataLoggerMode2;
						// DataLoggerMode bits: bit 5 set means not Celsius, bit 0 running, bit 3
						// TC compensation, bit 2 calibration run mode, bit 4 the NTC type flag,
						// bit 6 alarm on pre-alarm. For example 0x21 gives StatusRun true and
						// ShowTemperatureInCelsius false, with the other flags false.
						dataNetDeviceInfo.ShowTemperatureInCelsius = !((commandParameters.DataLoggerMode & 0x20) == 32);
						dataNetDeviceInfo.StatusRun = (commandParameters.DataLoggerMode & 1) == 1;
						dataNetDeviceInfo.TCCompensationOn = (commandParameters.DataLoggerMode & 8) == 8;
						dataNetDeviceInfo.CalibrationRunMode = (commandParameters.DataLoggerMode & 4) == 4;
						dataNetDeviceInfo.InternalTemperatureNTCTypeOnCalibrationRunMode = (commandParameters.DataLoggerMode & 0x10) == 16;
						dataNetDeviceInfo.IndicateAlarmOnPreAlarm = (commandParameters.DataLoggerMode & 0x40) == 64;
						// DNL804 devices skip all internal sensor updates. DNL808 writes its
						// internal temperature limits to slot 2 and leaves the active flags alone;
						// other types use slot 0 for temperature and slot 1 for humidity, and set
						// both active flags from the internal state enums.
						if (dataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL804)
						{
							int num2;
							if (dataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
							{
								num2 = 2;
							}
							else
							{
								dataNetDeviceInfo.SensorInfoList[0].ActiveSensor = commandParameters.InternalTemperatureState == InternalTemperatureStateEnum.InternalTemperatureOnSendData;
								dataNetDeviceInfo.SensorInfoList[1].ActiveSensor = commandParameters.InternalHumidityState == InternalHumidityStateEnum.InternalHumidityOnSendData;
								num2 = 0;
								dataNetDeviceInfo.SensorInfoList[1].UpdateSensorMinMax();
								dataNetDeviceInfo.SensorInfoList[1].HighAlarmValue = commandParameters.InternalHumidityHighAlarmValue;
								dataNetDeviceInfo.SensorInfoList[1].HighWarningValue = commandParameters.InternalHumidityHighWarningValue;
								dataNetDeviceInfo.SensorInfoList[1].LowAlarmValue = commandParameters.InternalHumidityLowAlarmValue;
								dataNetDeviceInfo.SensorInfoList[1].LowWarningValue = commandParameters.InternalHumidityLowWarningValue;
								dataNetDeviceInfo.SensorInfoList[1].ActiveHighAlarm = commandParameters.InternalHumidityActiveHighAlarm;
								dataNetDeviceInfo.SensorInfoList[1].ActiveHighWarning = commandParameters.InternalHumidityActiveHighWarning;
								dataNetDeviceInfo.SensorInfoList[1].ActiveLowAlarm = commandParameters.InternalHumidityActiveLowAlarm;
								dataNetDeviceInfo.SensorInfoList[1].ActiveLowWarning = commandParameters.InternalHumidityActiveLowWarning;
							}
							dataNetDeviceInfo.SensorInfoList[num2].UpdateSensorMinMax();
							dataNetDeviceInfo.SensorInfoList[num2].HighAlarmValue = commandParameters.InternalTemperatureHighAlarmValue;
							dataNetDeviceInfo.SensorInfoList[num2].HighWarningValue = commandParameters.InternalTemperatureHighWarningValue;
							dataNetDeviceInfo.SensorInfoList[num2].LowAlarmValue = commandParameters.InternalTemperatureLowAlarmValue;
							dataNetDeviceInfo.SensorInfoList[num2].LowWarningValue = commandParameters.InternalTemperatureLowWarningValue;
							dataNetDeviceInfo.SensorInfoList[num2].ActiveHighAlarm = commandParameters.InternalTemperatureActiveHighAlarm;
							dataNetDeviceInfo.SensorInfoList[num2].ActiveHighWarning = commandParameters.InternalTemperatureActiveHighWarning;
							dataNetDeviceInfo.SensorInfoList[num2].ActiveLowAlarm = commandParameters.InternalTemperatureActiveLowAlarm;
							dataNetDeviceInfo.SensorInfoList[num2].ActiveLowWarning = commandParameters.InternalTemperatureActiveLowWarning;
							dataNetDeviceInfo.SetInternalTemperatureType();
							// History snapshots are added only for sensors that exist and have a
							// history list; slot 1 is checked for every type except DNL804,
							// including DNL808.
							if (dataNetDeviceInfo.SensorInfoList[num2].SensorExists && dataNetDeviceInfo.SensorsSetupInfoList[num2] != null)
							{
								dataNetDeviceInfo.SensorsSetupInfoList[num2].AddSensorSetupInfoIfSetupWasChanged(new DataNetSensorSetupInformation(dataNetDeviceInfo.SensorInfoList[num2]));
							}
							if (dataNetDeviceInfo.SensorInfoList[1].SensorExists && dataNetDeviceInfo.SensorsSetupInfoList[1] != null)
							{
								dataNetDeviceInfo.SensorsSetupInfoList[1].AddSensorSetupInfoIfSetupWasChanged(new DataNetSensorSetupInformation(dataNetDeviceInfo.SensorInfoList[1]));
							}
						}
						dataNetDeviceInfo.AlarmDelay = commandParameters.AlarmDelay;
						dataNetDeviceInfo.PreAlarmDelay = commandParameters.PreAlarmDelay;
						dataNetDeviceInfo.AlarmDuration = commandParameters.AlarmDuration;
						// The two MiniDataNet internal-sensor setups always append a device setup
						// history entry; the other setup opcodes go through the change-checking
						// call instead.
						if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.MiniDataNetTemperatureSensorSetup)
						{
							dataNetDeviceInfo.SetupInfoList.AddDeviceSetupInfoAnyway(CommandList[CurrentCommandIndex].DataNetDeviceInfo);
						}
						else
						{
							dataNetDeviceInfo.SetupInfoList.AddDeviceSetupInfoIfSetupWasChanged(CommandList[CurrentCommandIndex].DataNetDeviceInfo);
						}
						dataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
						// The run bit decides the event that is logged and RunTime: the current
						// time when running, DateTime.MaxValue when stopped.
						if (dataNetDeviceInfo.StatusRun)
						{
							dataNetDeviceInfo.EventList.Add(new EventInformation(EventTypeEnum.EventSetupAndRunDevice));
							dataNetDeviceInfo.RunTime = DateTime.Now;
						}
						else
						{
							dataNetDeviceInfo.EventList.Add(new EventInformation(EventTypeEnum.EventSetupAndStopDevice));
							dataNetDeviceInfo.RunTime = DateTime.MaxValue;
						}
						dataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
						// A device that answered a setup is no longer unknown, so its icon is
						// refreshed once.
						if (dataNetDeviceInfo.UnknownDevice)
						{
							dataNetDeviceInfo.UnknownDevice = false;
							dataNetDeviceInfo.UpdateIconState();
						}
					}
					else
					{
						// The download request is confirmed but the data has not arrived yet: the
						// queue waits in WaitingForFullAnswer without advancing, and
						// DownloadDataPacketWasReceived moves it on after the last packet.
						if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DownloadUnsentData)
						{
							QueueStatus = CommandQueueStatusEnum.WaitingForFullAnswer;
							WaitForMoreComm = true;
							UpdateProgress();
							return result;
						}
						if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetSerialNumber)
						{
							// The new serial number is applied to the device object only once the
							// device confirms it.
							DataNetDeviceInfo.SerialNumber = CommandList[CurrentCommandIndex].SerialNumber;
							WaitForMoreComm = false;
						}
						else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.PCResetAlarm)
						{
							WaitForMoreComm = false;
							if (DataNetDeviceInfo.AlarmStatus)
							{
								// In CFR mode the reset is recorded in the CFR database, and only
								// when an alarm was actually active.
								if (SettingsFile.BaseSettings.CFRMode)
								{
									DataNetBase.Settings.SettingsFile.CFRDB.AddActionToDataBase(CFR.DataBaseActions.ActionResetAlarm, "", DataNetDeviceInfo.SerialNumber, "", DataNetDeviceInfo.DeviceNameInformationStringForDB);
								}
								DataNetDeviceInfo.ResetAlarmStatus();
								CommandExecuted = CommandExecutedEnum.DeviceAlarmWasReset;
							}
							else
							{
								DataNetDeviceInfo.ResetAlarmStatus();
							}
						}
						else
						{
							// Leaving the network, or ExtraDeveloppingActions with GeneralUsedByte
							// 170, ends the whole queue the same way ChangeDeviceType does. The
							// leave event is logged only the first time LeftNetwork is set.
							if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestLeaveNetwork || (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.ExtraDeveloppingActions && CommandList[CurrentCommandIndex].GeneralUsedByte == 170))
							{
								if (!DataNetDeviceInfo.LeftNetwork)
								{
									DataNetDeviceInfo.EventList.Add(new EventInformation(EventTypeEnum.EventLeaveNetworkSending));
									DataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
								}
								WaitForMoreComm = false;
								DataNetDeviceInfo.LeftNetwork = true;
								DataNetDeviceInfo.RemoveAllSensorViewButtons();
								QueueStatus = CommandQueueStatusEnum.QueueWasSent;
								CurrentCommandIndex = (short)CommandList.Count;
								return result;
							}
							// StopLogger always reports an alarm reset through CommandExecuted,
							// whether or not an alarm was active.
							if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.StopLogger)
							{
								DataNetDeviceInfo.LastSetupTime = DateTime.Now;
								DataNetDeviceInfo.StatusRun = false;
								if (SettingsFile.BaseSettings.PrintDEBUGMessages)
								{
									InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - DataNetDeviceInfo.StatusRun = " + DataNetDeviceInfo.StatusRun, false));
								}
								DataNetDeviceInfo.RemoveAllSensorViewButtons();
								DataNetDeviceInfo.EventList.Add(new EventInformation(EventTypeEnum.EventStopDevice));
								DataNetDeviceInfo.RunTime = DateTime.MaxValue;
								DataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
								WaitForMoreComm = false;
								DataNetDeviceInfo.ResetAlarmStatus();
								CommandExecuted = CommandExecutedEnum.DeviceAlarmWasReset;
								DataNetDeviceInfo.UpdateIconState();
								// A device waiting in CheckForUnsentDataBeforeFirmwareUpdate moves
								// on to DownloadUnsentDataBeforeFirmwareUpdate once it has
								// stopped.
								if (DataNetDeviceInfo.DeviceState == DataNetBase.Devices.DeviceStateEnum.CheckForUnsentDataBeforeFirmwareUpdate)
								{
									if (SettingsFile.BaseSettings.PrintDEBUGMessages)
									{
										InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - CommandWasReceived - CheckForUnsentDataBeforeFirmwareUpdate", false));
									}
									DataNetDeviceInfo.DeviceState = DataNetBase.Devices.DeviceStateEnum.DownloadUnsentDataBeforeFirmwareUpdate;
								}
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RunLogger)
							{
								// Marks the device running and clears RunDeviceAfterDeviceIsFound;
								// an alarm reset is reported only if one was active.
								DataNetDeviceInfo.LastSetupTime = DateTime.Now;
								DataNetDeviceInfo.EventList.Add(new EventInformation(EventTypeEnum.EventStartDevice));
								DataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
								if (DataNetDeviceInfo.AlarmStatus)
								{
									DataNetDeviceInfo.ResetAlarmStatus();
									CommandExecuted = CommandExecutedEnum.DeviceAlarmWasReset;
								}
								WaitForMoreComm = false;
								DataNetDeviceInfo.RunTime = DateTime.Now;
								DataNetDeviceInfo.StatusRun = true;
								if (SettingsFile.BaseSettings.PrintDEBUGMessages)
								{
									InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - " + DataNetDeviceInfo.SerialNumber + " - 0x" + DataNetDeviceInfo.NetworkID.ToString("X4") + " - RunDeviceAfterDeviceIsFound = FALSE - 8\n", false));
								}
								DataNetDeviceInfo.RunDeviceAfterDeviceIsFound = false;
								DataNetDeviceInfo.UpdateIconState();
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.EnableDisableLoggerRouterMode)
							{
								// Bit 1 of the command's DataLoggerMode is set, or cleared with
								// mask 0xFD, to match the new router mode. The device is flagged
								// to run after it is found again when RunAfterReset is set.
								WaitForMoreComm = false;
								DataNetDeviceInfo.LoggerRouterMode = CommandList[CurrentCommandIndex].Enable;
								if (DataNetDeviceInfo.LoggerRouterMode)
								{
									CommandList[CurrentCommandIndex].DataLoggerMode = (byte)(CommandList[CurrentCommandIndex].DataLoggerMode | 2u);
								}
								else
								{
									CommandList[CurrentCommandIndex].DataLoggerMode = (byte)(CommandList[CurrentCommandIndex].DataLoggerMode & 0xFDu);
								}
								if (CommandList[CurrentCommandIndex].RunAfterReset)
								{
									if (SettingsFile.BaseSettings.PrintDEBUGMessages)
									{
										InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - " + DataNetDeviceInfo.SerialNumber + " - 0x" + DataNetDeviceInfo.NetworkID.ToString("X4") + " - RunDeviceAfterDeviceIsFound = true - 9\n", false));
									}
									DataNetDeviceInfo.RunDeviceAfterDeviceIsFound = true;
								}
								// A device that is still online is reported through
								// DeviceOfflineEvent after the mode change.
								if (!DataNetDeviceInfo.Offline)
								{
									this.DeviceOfflineEvent(DataNetDeviceInfo, new DataNetDeviceEventArgs(DataNetDeviceInfo));
								}
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DownloadAll)
							{
								// Only the device flag changes here; the download itself is
								// carried by the DownloadAll command and its packets.
								WaitForMoreComm = false;
								DataNetDeviceInfo.MoveDataBeforeDownload = true;
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.CancelDownload)
							{
								// Cancelling clears bit 7 of LoggerMode with mask 0x7F, stops the
								// download-on-discovery request and archives the online data.
								WaitForMoreComm = false;
								DataNetDeviceInfo.DownloadAllDataUponDiscovery = false;
								DataNetDeviceInfo.LoggerMode = (byte)(DataNetDeviceInfo.LoggerMode & 0x7F);
								DataNetDeviceInfo.ArchiveOnlineData();
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.AskChildrenForDeviceFound)
							{
								WaitForMoreComm = false;
								// Resets the found-children count before the answers for this
								// request are counted.
								DataNetDeviceInfo.NumberOfChildrenThatWereFound = 0;
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.FileUploadPacket || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectFileUploadPacket)
							{
								// A confirmed upload packet refreshes progress here;
								// MoveToNextCommand below then advances to the next packet.
								WaitForMoreComm = false;
								UpdateProgress();
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.StartBootloadProcess || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectStartBootloadProcess || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.StartStackBootloadProcess || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectStartStackBootloadProcess)
							{
								// A confirmed bootload start closes the queue. The index is then
								// raised to int.MaxValue, over the list length BootLoadDevice
								// wrote, and the method returns without MoveToNextCommand.
								BootLoadDevice();
								WaitForMoreComm = false;
								CommandExecuted = CommandExecutedEnum.BootLoadWasInitiated;
								CurrentCommandIndex = int.MaxValue;
								return result;
							}
							// This check sits outside the chain above, so it runs for any command
							// that did not return earlier. The contact list that was sent is
							// stored on the TCP-to-COM device with the same serial number, if one
							// exists.
							if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetGSMContactInformation)
							{
								if (CommandList[CurrentCommandIndex] is GSMContactsCommandParameters)
								{
									GSMContactsCommandParameters gSMContactsCommandParameters = CommandList[CurrentCommandIndex] as GSMContactsCommandParameters;
									TCPToComDevice tCPToComDevice = SettingsFile.BaseSettings.TCPToComDeviceList.GetTCPToComDevice(DataNetDeviceInfo.SerialNumber);
									if (tCPToComDevice != null)
									{
										tCPToComDevice.GSMContactInfoList = gSMContactsCommandParameters.ContactInfoList;
									}
								}
								WaitForMoreComm = false;
							}
							else if (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetCalibrationData1 || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetCalibrationData2 || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SaveCalibrationDataAsFactoryDefault || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RestoreFactoryDefaultCalibrationData || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.MiniDataNetStartSignalTest || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.ResetDevice || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.TurnOffDevice || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SendErrorDebugMessageFF || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.SetGSMContactInformation || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestDNSAddressPort || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeBeep)
							{
								// These opcodes need no state change here; confirming them only
								// ends the wait for more communication.
								WaitForMoreComm = false;
							}
						}
					}
				}
				// Every positive reply that did not return above advances to the next command.
				MoveToNextCommand();
			}
			return result;
		}

		/// <summary>
		/// Starts the firmware update phase and closes the queue. It logs the version change, puts
		/// the device into UpdatesFirmwareAndResets, moves the index to the end, reports an online
		/// device through DeviceOfflineEvent, clears the run flag, resets the UpdateDevice request
		/// and raises DeviceUpdatesEvent.
		/// </summary>
		public void BootLoadDevice()
		{
			DataNetDeviceInfo.EventList.Add(new EventInformation(EventTypeEnum.EventCheckDeviceForUpdatesRDSW, DataNetDeviceInfo.FirmwareVersion + " -> " + DataNetDeviceInfo.TargetVersion));
			DataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - BootLoadDevice - UpdatesFirmwareAndResets", false));
			}
			DataNetDeviceInfo.DeviceState = DataNetBase.Devices.DeviceStateEnum.UpdatesFirmwareAndResets;
			QueueStatus = CommandQueueStatusEnum.QueueWasSent;
			CurrentCommandIndex = (short)CommandList.Count;
			if (!DataNetDeviceInfo.Offline)
			{
				this.DeviceOfflineEvent(DataNetDeviceInfo, new DataNetDeviceEventArgs(DataNetDeviceInfo));
			}
			DataNetDeviceInfo.StatusRun = false;
			DataNetDeviceInfo.UpdateIconState();
			DataNetDeviceInfo.UpdateDevice = DeviceUpdateEnum.NoSpecialNeededProcess;
			this.DeviceUpdatesEvent(this, new DataNetDeviceEventArgs(DataNetDeviceInfo));
		}

		/// <summary>
		/// Advances when the data answer for a request command arrives. It also accepts the answer
		/// while the queue is still WaitingForReceivedMessage for a request opcode, which covers an
		/// answer that comes before the received message. Any other status is ignored.
		/// </summary>
		public void FullAnswerWasReceived()
		{
			if (QueueStatus == CommandQueueStatusEnum.WaitingForFullAnswer)
			{
				MoveToNextCommand();
			}
			else if (QueueStatus == CommandQueueStatusEnum.WaitingForReceivedMessage && (CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeStatus || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeSensorStatus || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.FileUploadPacket || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectFileUploadPacket || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestRepeaterTransmissionLevelTest || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestGSMContactInformation || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestDNSAddressPort || CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestCalibrationData))
			{
				MoveToNextCommand();
			}
		}

		/// <summary>
		/// Called per downloaded packet. The last packet, or a CancelDownload pending at or after
		/// the index, ends the download step and resets the icon progress to zero. Any other packet
		/// restores retries and returns to WaitingToBeSent, so the same download command is fetched
		/// again for the next packet. The lambda parameter named CurrentCommand is a list entry,
		/// not the field.
		/// </summary>
		public void DownloadDataPacketWasReceived(bool LastPacket)
		{
			if (LastPacket || CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.CancelDownload) >= 0)
			{
				if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceIconBox != null)
				{
					DataNetDeviceInfo.DeviceIconBox.UpdateQueueProgress(0, false);
				}
				MoveToNextCommand();
			}
			else
			{
				// Each packet starts a fresh retry budget, so a long download is not failed by
				// retries counted on earlier packets.
				Retries = MaxRetries;
				QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
			}
		}

		/// <summary>
		/// Advances only when the queue was waiting for the file load that GetNextCommand started;
		/// calls in any other status are ignored.
		/// </summary>
		public void DataFileWasLoaded()
		{
			if (QueueStatus == CommandQueueStatusEnum.WaitingForLoadDataFile)
			{
				MoveToNextCommand();
			}
		}

		/// <summary>
		/// Steps the index by one, restores retries and refreshes progress.
		/// </summary>
		public void MoveToNextCommand()
		{
			CurrentCommandIndex++;
			Retries = MaxRetries;
			if (CurrentCommandIndex >= CommandList.Count)
			{
				CurrentCommand = null;
				UpdateProgress();
				// A failure is kept, so the final step cannot turn a failed queue into
				// QueueWasSent.
				if (QueueStatus != CommandQueueStatusEnum.QueueFailedToBeSent)
				{
					QueueStatus = CommandQueueStatusEnum.QueueWasSent;
				}
			}
			else
			{
				// The new command is cached; an upload packet puts the device into
				// UploadsFirmwareFile before it is sent.
				CurrentCommand = CommandList[CurrentCommandIndex];
				if (CurrentCommand.CommandOpCode == OpCodeEnum.FileUploadPacket || CurrentCommand.CommandOpCode == OpCodeEnum.DirectFileUploadPacket)
				{
					if (SettingsFile.BaseSettings.PrintDEBUGMessages)
					{
						InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - MoveToNextCommand - UploadsFirmwareFile", false));
					}
					DataNetDeviceInfo.DeviceState = DataNetBase.Devices.DeviceStateEnum.UploadsFirmwareFile;
				}
				else if (CurrentCommand.CommandOpCode == OpCodeEnum.StartBootloadProcess || CurrentCommand.CommandOpCode == OpCodeEnum.DirectStartBootloadProcess || CurrentCommand.CommandOpCode == OpCodeEnum.StartStackBootloadProcess || CurrentCommand.CommandOpCode == OpCodeEnum.DirectStartStackBootloadProcess)
				{
					if (SettingsFile.BaseSettings.PrintDEBUGMessages)
					{
						InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - MoveToNextCommand - UpdatesFirmwareAndResets", false));
					}
				}
				QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
				UpdateProgress();
			}
		}

		/// <summary>
		/// Returns the current command to WaitingToBeSent without spending a retry; a finished
		/// queue is left as it is.
		/// </summary>
		public void ResetAckState()
		{
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return;
			}
			QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
		}

		/// <summary>
		/// Spends one retry and resends, or ends the attempt. With 5 retries, failures one to five
		/// each lead to a resend as Retries drops from 5 to 0, and the sixth failure ends it.
		/// Nothing is spent while a route-table wait is active.
		/// </summary>
		private void GiveItOneMoreTry()
		{
			if (WaitingForRouteTable)
			{
				return;
			}
			// Commands that load data from a file get their retries restored first, so they always
			// take the resend branch.
			if (CurrentCommandIndex < CommandList.Count && CommandList[CurrentCommandIndex].LoadDataFromFile)
			{
				Retries = MaxRetries;
			}
			if (Retries > 0)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("GiveItOneMoreTry (" + DataNetDeviceInfo.GetLogInfoStampStr() + ")\n", false));
				}
				// Failures outside the ack wait are counted on the device and in the API settings
				// in production mode only; ack failures are always counted in the API settings.
				if (QueueStatus != CommandQueueStatusEnum.WaitingForACK)
				{
					if (SettingsFile.BaseSettings.ProductionMode)
					{
						DataNetDeviceInfo.NumberOfRetries++;
						SettingsFile.DataNetAPISettings.NumberOfRetries++;
					}
					Retries--;
				}
				else
				{
					SettingsFile.DataNetAPISettings.NumberOfAckRetries++;
					Retries--;
				}
				QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
			}
			else if (QueueStatus == CommandQueueStatusEnum.WaitingForACK)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("GiveItOneMoreTry - AckWasNotReceived\n", false));
				}
				// Out of retries while waiting for the acknowledgement reports AckWasNotReceived
				// instead of a failed queue, and the command stays at the index.
				QueueStatus = CommandQueueStatusEnum.AckWasNotReceived;
			}
			else if (CommandList[CurrentCommandIndex].CheckConnectionStatus && CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.RequestZigBeeStatus && CommandList.Count == CurrentCommandIndex + 1)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("GiveItOneMoreTry - QueueFailedToBeSent1\n", false));
				}
				// A connection-check status request that is the last command also steps the index
				// past the end, so the queue reads as finished as well as failed; the last branch
				// fails the queue with the index left on the command.
				QueueStatus = CommandQueueStatusEnum.QueueFailedToBeSent;
				CurrentCommandIndex++;
			}
			else
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("GiveItOneMoreTry - QueueFailedToBeSent2\n", false));
				}
				QueueStatus = CommandQueueStatusEnum.QueueFailedToBeSent;
			}
		}

		/// <summary>
		/// Polled to read the status and apply the deadline. A deleted list reports failure, an
		/// offline device NoMoreRetries, a finished index QueueWasSent unless already failed, and
		/// an overdue wait calls GiveItOneMoreTry. Example: a device on neither GSM nor USB gets a
		/// 1 s ack deadline from GetNextCommand; a poll 1.2 s later finds WaitingForACK overdue and
		/// spends a retry. Exceptions are logged and the stored status is returned.
		/// </summary>
		public CommandQueueStatusEnum GetCommandQueueStatus()
		{
			int num = 0;
			try
			{
				if (CommandList == null)
				{
					if (SettingsFile.BaseSettings.PrintDEBUGMessages)
					{
						InfoMessageEvent(this, new InfoMessageEventArgs("GetCommandQueueStatus (CommandList == null) - QueueFailedToBeSent\n", false));
					}
					QueueStatus = CommandQueueStatusEnum.QueueFailedToBeSent;
				}
				else if (DataNetDeviceInfo.Offline)
				{
					QueueStatus = CommandQueueStatusEnum.NoMoreRetries;
				}
				else if (CurrentCommandIndex >= CommandList.Count)
				{
					if (QueueStatus != CommandQueueStatusEnum.QueueFailedToBeSent)
					{
						QueueStatus = CommandQueueStatusEnum.QueueWasSent;
					}
				}
				else if ((QueueStatus == CommandQueueStatusEnum.WaitingForACK || QueueStatus == CommandQueueStatusEnum.WaitingForReceivedMessage || QueueStatus == CommandQueueStatusEnum.WaitingForFullAnswer) && TimeOutTime < DateTime.Now)
				{
					GiveItOneMoreTry();
				}
				return QueueStatus;
			}
			catch (Exception ex)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("GetCommandQueueStatus() ERROR ( " + num + ") - " + ex.Message + "\n" + ex.Source + "\n", false));
				}
				return QueueStatus;
			}
		}

		/// <summary>
		/// Returns the pending command to transmit and starts its first wait, or returns null when
		/// the queue is finished. Commands that load data from a file wait for DataFileWasLoaded
		/// instead of an acknowledgement. Each call restarts the deadline.
		/// </summary>
		public CommandParameters GetNextCommand()
		{
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return null;
			}
			if (CommandList[CurrentCommandIndex].LoadDataFromFile)
			{
				QueueStatus = CommandQueueStatusEnum.WaitingForLoadDataFile;
			}
			else
			{
				QueueStatus = CommandQueueStatusEnum.WaitingForACK;
			}
			// GSM is tested first, so a GSM device connected over USB still gets 20 s; USB gets 5
			// s and any other link 1 s.
			if (DataNetDeviceInfo.GSMSupported)
			{
				TimeOutTime = DateTime.Now + MaximumWaitingTimeForGSMCommunication;
			}
			else if (DataNetDeviceInfo.ConnectedThroughUSB)
			{
				TimeOutTime = DateTime.Now + MaximumWaitingTimeForUSBCommunication;
			}
			else
			{
				TimeOutTime = DateTime.Now + MaximumWaitingTimeForAck;
			}
			return CommandList[CurrentCommandIndex];
		}

		/// <summary>
		/// True while the queue is active and its current command is a download, an upload packet,
		/// or StartBootloadProcess or DirectStartBootloadProcess; the stack bootload opcodes are
		/// not in this set.
		/// </summary>
		public bool WaitsForDownloadOrUpdated()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count || QueueStatus == CommandQueueStatusEnum.QueueWasSent || QueueStatus == CommandQueueStatusEnum.QueueFailedToBeSent || QueueStatus == CommandQueueStatusEnum.NoMoreRetries)
			{
				return false;
			}
			if (CommandList[CurrentCommandIndex].CommandOpCode != OpCodeEnum.DownloadUnsentData && CommandList[CurrentCommandIndex].CommandOpCode != OpCodeEnum.DownloadAll && CommandList[CurrentCommandIndex].CommandOpCode != OpCodeEnum.FileUploadPacket && CommandList[CurrentCommandIndex].CommandOpCode != OpCodeEnum.DirectFileUploadPacket && CommandList[CurrentCommandIndex].CommandOpCode != OpCodeEnum.StartBootloadProcess)
			{
				return CommandList[CurrentCommandIndex].CommandOpCode == OpCodeEnum.DirectStartBootloadProcess;
			}
			return true;
		}

		public int GetCommandCount()
		{
			if (CommandList != null)
			{
				return CommandList.Count;
			}
			return 0;
		}

		/// <summary>
		/// Unlike the status-string helpers, this read does not update the cached CurrentCommand.
		/// </summary>
		public CommandParameters GetCurrentCommand()
		{
			if (CommandList != null && CurrentCommandIndex < CommandList.Count)
			{
				return CommandList[CurrentCommandIndex];
			}
			return null;
		}

		/// <summary>
		/// Adds a command and returns false when it is rejected or an exception is caught. The
		/// first command into an empty list resets retries and status. Later commands must belong
		/// to the same device, some opcodes are refused when the same opcode is already pending,
		/// and connection-check status requests and child searches jump ahead when nothing is in
		/// flight. Progress is refreshed after each accepted command.
		/// </summary>
		public bool AddCommand(CommandParameters CommandP)
		{
			int num = 0;
			try
			{
				// num records the last step reached, so the caught exception's message shows where
				// it stopped.
				num = 1;
				if (CommandList == null)
				{
					CommandList = new List<CommandParameters>();
				}
				num = 111;
				if (CommandList.Count == 0)
				{
					num = 2;
					Retries = MaxRetries;
					num = 3;
					QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
					num = 4;
					if (SettingsFile.BaseSettings.PrintDEBUGMessages && CommandP.CommandOpCode != OpCodeEnum.FileUploadPacket && CommandP.CommandOpCode != OpCodeEnum.DirectFileUploadPacket)
					{
						InfoMessageEvent(this, new InfoMessageEventArgs("___ AddCommand to " + DataNetDeviceInfo.GetLogInfoStampStr() + " - " + CommandP.CommandOpCode + "\n", false));
					}
					num = 41;
					if (SettingsFile.BaseSettings.PrintDEBUGMessages && CommandP.CommandOpCode == OpCodeEnum.SetupZigBeeDataLoggerSensor)
					{
						num = 42;
						InfoMessageEvent(this, new InfoMessageEventArgs("\r\n++++++++++ AddCommand [" + CommandP.SensorInfo.SensorType + "]\n", false));
						num = 43;
					}
					num = 44;
					if (DataNetDeviceInfo.StatusRun && CommandP.CommandOpCode == OpCodeEnum.RunLogger && CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.RunLogger) >= 0)
					{
						return false;
					}
					num = 45;
					CommandList.Add(CommandP);
					num = 5;
				}
				else
				{
					num = 6;
					// A command built for another device object is refused.
					if (DataNetDeviceInfo != CommandP.DataNetDeviceInfo)
					{
						return false;
					}
					num = 7;
					// The index is clamped into 0 to Count because List.FindIndex and List.Insert
					// below throw for a start index outside that range.
					if (CurrentCommandIndex < 0)
					{
						CurrentCommandIndex = 0;
					}
					if (CurrentCommandIndex > CommandList.Count)
					{
						CurrentCommandIndex = CommandList.Count;
					}
					// Only one pending copy of these opcodes is kept: adding DownloadAll while
					// another DownloadAll sits at or after the index returns false. Copies before
					// the index are finished and do not count.
					if ((CommandP.CommandOpCode == OpCodeEnum.DownloadUnsentData || CommandP.CommandOpCode == OpCodeEnum.DownloadAll || CommandP.CommandOpCode == OpCodeEnum.CancelDownload || CommandP.CommandOpCode == OpCodeEnum.RequestZigBeeStatus || CommandP.CommandOpCode == OpCodeEnum.RunLogger || CommandP.CommandOpCode == OpCodeEnum.KeepGSMConnectionAlive || CommandP.CommandOpCode == OpCodeEnum.RequestGSMContactInformation || CommandP.CommandOpCode == OpCodeEnum.RequestDNSAddressPort) && CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == CommandP.CommandOpCode) >= 0)
					{
						return false;
					}
					// On a coordinator, a routing-table refresh is refused when one is already
					// pending or while firmware is being uploaded or applied.
					if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator && CommandP.CommandOpCode == OpCodeEnum.RefreshNetworkRoutingTables && (CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.RefreshNetworkRoutingTables) >= 0 || DataNetDeviceInfo.DeviceState == DataNetBase.Devices.DeviceStateEnum.UpdatesFirmwareAndResets || DataNetDeviceInfo.DeviceState == DataNetBase.Devices.DeviceStateEnum.UploadsFirmwareFile))
					{
						return false;
					}
					num = 16;
					if (SettingsFile.BaseSettings.PrintDEBUGMessages && CommandP.CommandOpCode != OpCodeEnum.FileUploadPacket && CommandP.CommandOpCode != OpCodeEnum.DirectFileUploadPacket)
					{
						InfoMessageEvent(this, new InfoMessageEventArgs("___ AddCommand to " + DataNetDeviceInfo.GetLogInfoStampStr() + " - " + CommandP.CommandOpCode + "\n", false));
					}
					num = 17;
					// Inserted at the index, ahead of all pending commands, but only when nothing
					// is in flight (WaitingToBeSent), so a command whose reply is awaited keeps
					// its place.
					if (QueueStatus == CommandQueueStatusEnum.WaitingToBeSent && ((CommandP.CommandOpCode == OpCodeEnum.RequestZigBeeStatus && CommandP.CheckConnectionStatus) || CommandP.CommandOpCode == OpCodeEnum.AskChildrenForDeviceFound))
					{
						num = 18;
						CommandList.Insert(CurrentCommandIndex, CommandP);
						num = 19;
					}
					else
					{
						num = 20;
						CommandList.Add(CommandP);
						// Appending to a finished queue reopens it. The index already equals the
						// old count, so it now points at the new command: three finished commands
						// leave the index at 3, and the added command becomes entry 3.
						if (QueueStatus == CommandQueueStatusEnum.QueueWasSent)
						{
							if (SettingsFile.BaseSettings.PrintDEBUGMessages)
							{
								InfoMessageEvent(this, new InfoMessageEventArgs("!!! IMPORTANT EVENT !!! I WAS WAITING TO SEE IF IT HAPPENS. THIS MIGHT SOLVES A BUG THAT THE LOGGERS THINK THE SW IS OFFLINE BECAUSE THE SW DIDN'T RECOVER FROM RECEIVER STRIKE PROPERLY\n", false));
							}
							QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
						}
						num = 21;
					}
				}
				num = 22;
				UpdateProgress();
				num = 23;
				return true;
			}
			catch (Exception ex)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("ERROR (" + num + ") DeviceCommandQueue - AddCommand \n" + ex.Message + "\n", false));
				}
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					System.Windows.Forms.MessageBox.Show("ERROR AddCommand\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
				}
				return false;
			}
		}

		/// <summary>
		/// Debug label for the current command that also refreshes the cached CurrentCommand; a
		/// finished queue returns the text looked up for key MSG627.
		/// </summary>
		public string GetQueueStatusStringDebugInfo()
		{
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return SettingsFile.BaseSettings.GetString("MSG627");
			}
			string text = "";
			CurrentCommand = CommandList[CurrentCommandIndex];
			if (CurrentCommand.CommandOpCode == OpCodeEnum.DownloadAll)
			{
				text = "CurrentCommand=DownloadAll";
			}
			else if (CurrentCommand.CommandOpCode == OpCodeEnum.DownloadUnsentData)
			{
				text = "CurrentCommand=DownloadUnsentData";
			}
			else
			{
				text += "-";
			}
			return text;
		}

		/// <summary>
		/// Builds the multi-line status text for a device. During a download the percentage comes
		/// from the icon box and DisplayOnlineData is set false; otherwise it is the command
		/// percentage from GetQueueProgress and DisplayOnlineData is set true. A list of upcoming
		/// commands is appended. A finished queue returns an empty string and leaves
		/// DisplayOnlineData unchanged.
		/// </summary>
		public string GetQueueStatusString(ref bool DisplayOnlineData)
		{
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return "";
			}
			string text = "";
			CurrentCommand = CommandList[CurrentCommandIndex];
			if (CurrentCommand.CommandOpCode == OpCodeEnum.DownloadAll || CurrentCommand.CommandOpCode == OpCodeEnum.DownloadUnsentData)
			{
				DisplayOnlineData = false;
				if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceIconBox != null)
				{
					text = text + SettingsFile.BaseSettings.GetString("MSG625") + DataNetDeviceInfo.DeviceIconBox.QueueProgress + "%\n";
				}
				else
				{
					text += SettingsFile.BaseSettings.GetString("MSG626");
				}
			}
			else
			{
				DisplayOnlineData = true;
				byte queueProgress = GetQueueProgress();
				text = text + SettingsFile.BaseSettings.GetString("MSG625") + queueProgress + "%\n";
			}
			if (text != "")
			{
				text += GetQueueWaitingCommandsString();
			}
			return text;
		}

		/// <summary>
		/// True when the current command is either download opcode; also refreshes the cached
		/// CurrentCommand.
		/// </summary>
		public bool CurrentlyDownloading()
		{
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return false;
			}
			CurrentCommand = CommandList[CurrentCommandIndex];
			if (CurrentCommand.CommandOpCode == OpCodeEnum.DownloadAll || CurrentCommand.CommandOpCode == OpCodeEnum.DownloadUnsentData)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Lists up to three pending commands as numbered lines, starting at the current one.
		/// Opcodes without a label step b back so they use no number, and a run of upload packets
		/// is shown once. Example: SetupZigBeeDataLogger, three FileUploadPacket entries and
		/// StartBootloadProcess give items 1, 2 and 3, with the second and third packets skipped.
		/// The index must be inside the list because the last step reads
		/// CommandList[CurrentCommandIndex].
		/// </summary>
		public string GetQueueWaitingCommandsString()
		{
			int num = CurrentCommandIndex;
			byte b = 0;
			string text = "";
			bool flag = false;
			while (num < CommandList.Count && b < 3)
			{
				b = (byte)(b + 1);
				CommandParameters commandParameters = CommandList[num];
				// Commands that load data from a file get one fixed label whatever their opcode.
				if (commandParameters.LoadDataFromFile)
				{
					text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG628") + "\n";
				}
				else if (!commandParameters.CheckConnectionStatus)
				{
					// Connection-check commands are skipped by this condition and get no line of
					// their own.
					switch (commandParameters.CommandOpCode)
					{
					case OpCodeEnum.FormNewNetwork:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG048") + "\n";
						break;
					case OpCodeEnum.SetupZigBeeDataLogger:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG032") + "\n";
						break;
					case OpCodeEnum.MiniDataNetExternalSensorLoggerSetup:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG032") + "\n";
						break;
					case OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG032") + "\n";
						break;
					case OpCodeEnum.MiniDataNetTemperatureSensorSetup:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG032") + "\n";
						break;
					case OpCodeEnum.SetupZigBeeDataLoggerSensor:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG629") + " " + (commandParameters.ExternalSensorIndex + 1) + "\n";
						break;
					case OpCodeEnum.MiniDataNetExternalSensorSensorSetup:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG629") + " " + (commandParameters.ExternalSensorIndex + 1) + "\n";
						break;
					case OpCodeEnum.RequestZigBeeStatus:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG630") + "\n";
						break;
					case OpCodeEnum.RequestZigBeeSensorStatus:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG631") + " " + (commandParameters.ExternalSensorIndex + 1) + ")\n";
						break;
					case OpCodeEnum.RequestZigBeeBeep:
						if (DataNetDeviceInfo.IsMiniDataNet)
						{
							text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG649") + "\n";
						}
						else
						{
							text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG022") + "\n";
						}
						break;
					case OpCodeEnum.PCResetAlarm:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG021") + "\n";
						break;
					case OpCodeEnum.StopLogger:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG633") + "\n";
						break;
					case OpCodeEnum.RunLogger:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG634") + "\n";
						break;
					case OpCodeEnum.DownloadUnsentData:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG410") + "\n";
						break;
					case OpCodeEnum.CancelDownload:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG020") + "\n";
						break;
					case OpCodeEnum.SetCalibrationData1:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG635") + "\n";
						break;
					case OpCodeEnum.SetCalibrationData2:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG636") + "\n";
						break;
					case OpCodeEnum.RequestCalibrationData:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG637") + " " + commandParameters.CalibrationMessageIndex + "\n";
						break;
					case OpCodeEnum.FileUploadPacket:
						// flag marks that an upload line was already written, so later packets of
						// either upload opcode give back their number.
						if (flag)
						{
							b--;
						}
						else
						{
							flag = true;
							text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG638") + "\n";
						}
						break;
					case OpCodeEnum.StartBootloadProcess:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG030") + "\n";
						break;
					case OpCodeEnum.StartStackBootloadProcess:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG639") + "\n";
						break;
					case OpCodeEnum.DirectFileUploadPacket:
						if (flag)
						{
							b--;
						}
						else
						{
							flag = true;
							text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG638") + "\n";
						}
						break;
					case OpCodeEnum.DirectStartBootloadProcess:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG030") + "\n";
						break;
					case OpCodeEnum.DirectStartStackBootloadProcess:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG639") + "\n";
						break;
					case OpCodeEnum.LockUnlockNetwork:
						if (commandParameters.LockNetwork)
						{
							text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG047") + "\n";
						}
						else
						{
							text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG640") + "\n";
						}
						break;
					case OpCodeEnum.RequestLeaveNetwork:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG031") + "\n";
						break;
					case OpCodeEnum.ExtraDeveloppingActions:
						if (commandParameters.GeneralUsedByte != 170)
						{
							break;
						}
						text = text + b + ". Leave Network and Turn Off\n";
						break;
					case OpCodeEnum.RefreshNetworkRoutingTables:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG049") + "\n";
						break;
					case OpCodeEnum.TurnOffDevice:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG970") + "\n";
						break;
					case OpCodeEnum.ResetDevice:
						text = text + b + ". " + SettingsFile.BaseSettings.GetString("MSG969") + "\n";
						break;
					// Unlisted opcodes give their number back, so the loop keeps looking for three
					// labelled commands.
					default:
						b--;
						break;
					}
				}
				num++;
			}
			// Restores the cached CurrentCommand to the entry at the index after the walk.
			CurrentCommand = CommandList[CurrentCommandIndex];
			return text;
		}

		/// <summary>
		/// Short form of the status text: just the percentage, taken from the icon box during a
		/// download and from GetQueueProgress otherwise; a finished queue returns an empty string.
		/// </summary>
		public string GetQueueStatusString()
		{
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return "";
			}
			CurrentCommand = CommandList[CurrentCommandIndex];
			if (CurrentCommand.CommandOpCode == OpCodeEnum.DownloadAll || CurrentCommand.CommandOpCode == OpCodeEnum.DownloadUnsentData)
			{
				if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceIconBox != null)
				{
					byte queueProgress = DataNetDeviceInfo.DeviceIconBox.QueueProgress;
					return queueProgress + "%";
				}
				return SettingsFile.BaseSettings.GetString("MSG626");
			}
			return GetQueueProgress().ToString() + "%";
		}

		/// <summary>
		/// Share of commands already passed, truncated to a whole percent: index 3 of 4 gives 75,
		/// and index 1 of 3 gives 33.
		/// </summary>
		public byte GetQueueProgress()
		{
			return (byte)(CurrentCommandIndex * 1.0 / CommandList.Count * 100.0);
		}

		/// <summary>
		/// Pushes progress to the device's icon box and raises UpdateQueueProgressEvent. With no
		/// cached command only the event is raised. A download command switches the icon into
		/// download mode once, with progress 0 and the flag true, instead of showing the command
		/// percentage.
		/// </summary>
		private void UpdateProgress()
		{
			if (DataNetDeviceInfo != null)
			{
				if (CurrentCommand != null)
				{
					if (CurrentCommand.CommandOpCode != OpCodeEnum.DownloadAll && CurrentCommand.CommandOpCode != OpCodeEnum.DownloadUnsentData)
					{
						QueueProgress = (byte)(CurrentCommandIndex * 1.0 / CommandList.Count * 100.0);
						if (DataNetDeviceInfo.DeviceIconBox != null)
						{
							DataNetDeviceInfo.DeviceIconBox.UpdateQueueProgress(QueueProgress, false);
						}
					}
					else if (DataNetDeviceInfo.DeviceIconBox != null && !DataNetDeviceInfo.DeviceIconBox.Downloading)
					{
						DataNetDeviceInfo.DeviceIconBox.UpdateQueueProgress(0, true);
					}
				}
				this.UpdateQueueProgressEvent(this, new DataNetDeviceEventArgs(DataNetDeviceInfo));
			}
		}

		/// <summary>
		/// Detaches the queue from its device and drops the list. Methods that test CommandList for
		/// null afterwards return their empty results, and AddCommand builds a new list.
		/// </summary>
		public void DeleteQueue()
		{
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				InfoMessageEvent(this, new InfoMessageEventArgs("DeleteQueue()\n", false));
			}
			if (DataNetDeviceInfo != null && DataNetDeviceInfo.DeviceIconBox != null)
			{
				DataNetDeviceInfo.DeviceIconBox.UpdateQueueProgress(0);
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("DeleteQueue() - UpdateQueueProgress(0)\n", false));
				}
			}
			CurrentCommand = null;
			// Clearing the device's link means the device no longer reaches this queue through
			// CommandQueue.
			DataNetDeviceInfo.CommandQueue = null;
			CommandList = null;
		}

		/// <summary>
		/// Searches the whole list, finished entries included, but only while the queue still has a
		/// pending command.
		/// </summary>
		public bool ContainFirmwareUpdateCommands()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count)
			{
				return false;
			}
			return CommandList.Find((CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.StartBootloadProcess || CurrentCommand.CommandOpCode == OpCodeEnum.DirectStartBootloadProcess || CurrentCommand.CommandOpCode == OpCodeEnum.StartStackBootloadProcess || CurrentCommand.CommandOpCode == OpCodeEnum.DirectStartStackBootloadProcess) != null;
		}

		/// <summary>
		/// Only DownloadUnsentData is looked for, and only at or after the index.
		/// </summary>
		public bool DownloadIsScheduled()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count)
			{
				return false;
			}
			return CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.DownloadUnsentData) >= 0;
		}

		/// <summary>
		/// A DownloadAll waiting behind other commands is taken out of the list. A current
		/// DownloadAll is not removed: the index is stepped forward by one for it, and again for
		/// DownloadUnsentData (taken out instead when it waits further back), but only when the
		/// command is not already in flight.
		/// </summary>
		public void RemoveDownloadCommands()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count)
			{
				return;
			}
			// Bit 7 of LoggerMode is cleared first, even when no download command is found
			// afterwards.
			DataNetDeviceInfo.LoggerMode = (byte)(DataNetDeviceInfo.LoggerMode & 0x7F);
			int num = CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommandParameters) => CurrentCommandParameters.CommandOpCode == OpCodeEnum.DownloadAll);
			if (num == -1)
			{
				return;
			}
			if (num > CurrentCommandIndex)
			{
				CommandList.RemoveAt(num);
				return;
			}
			// A DownloadAll whose reply is awaited is left alone and nothing further is removed.
			if (num == CurrentCommandIndex && QueueStatus != CommandQueueStatusEnum.WaitingToBeSent)
			{
				return;
			}
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG773"), false));
			}
			CurrentCommandIndex++;
			// Skipping past the last entry leaves the queue finished without changing the status;
			// the next GetCommandQueueStatus poll reports it as sent.
			if (CurrentCommandIndex >= CommandList.Count)
			{
				return;
			}
			num = CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommandParameters) => CurrentCommandParameters.CommandOpCode == OpCodeEnum.DownloadUnsentData);
			if (num == -1)
			{
				return;
			}
			if (num > CurrentCommandIndex)
			{
				CommandList.RemoveAt(num);
				return;
			}
			if (num == CurrentCommandIndex && QueueStatus != CommandQueueStatusEnum.WaitingToBeSent)
			{
				return;
			}
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG774"), false));
			}
			CurrentCommandIndex++;
		}

		/// <summary>
		/// Cancels a scheduled firmware update by removing everything from the first upload packet
		/// through the last bootload start, both inclusive, searched over the whole list. Example:
		/// packets at 2 to 9 and a bootload at 10 give RemoveRange(2, 9), which removes entries 2
		/// to 10. Nothing is removed when either end is missing or the packets do not come before
		/// the bootload.
		/// </summary>
		public bool RemoveScheduledFirmwareUpdateCommands()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count)
			{
				return false;
			}
			if (CurrentCommand != null && CurrentCommand.CommandOpCode == OpCodeEnum.DownloadUnsentData)
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - RemoveScheduledFirmwareUpdateCommands - DownloadUnsentData", false));
				}
				DataNetDeviceInfo.DeviceState = DataNetBase.Devices.DeviceStateEnum.DownloadUnsentData;
			}
			else
			{
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					InfoMessageEvent(this, new InfoMessageEventArgs("<><> " + DataNetDeviceInfo.GetLogInfoStampStr() + " - RemoveScheduledFirmwareUpdateCommands - Normal", false));
				}
				DataNetDeviceInfo.DeviceState = DataNetBase.Devices.DeviceStateEnum.Normal;
			}
			// The device state was already set above: DownloadUnsentData when the cached command
			// is that download, Normal otherwise.
			int num = CommandList.FindIndex((CommandParameters CurrentCommandParameters) => CurrentCommandParameters.CommandOpCode == OpCodeEnum.FileUploadPacket || CurrentCommandParameters.CommandOpCode == OpCodeEnum.DirectFileUploadPacket);
			int num2 = CommandList.FindLastIndex((CommandParameters CurrentCommandParameters) => CurrentCommandParameters.CommandOpCode == OpCodeEnum.StartBootloadProcess || CurrentCommandParameters.CommandOpCode == OpCodeEnum.DirectStartBootloadProcess || CurrentCommandParameters.CommandOpCode == OpCodeEnum.StartStackBootloadProcess || CurrentCommandParameters.CommandOpCode == OpCodeEnum.DirectStartStackBootloadProcess);
			if (num == -1 || num2 == -1 || num >= num2)
			{
				return false;
			}
			CommandList.RemoveRange(num, num2 - num + 1);
			if (DataNetDeviceInfo.DeviceState != DataNetBase.Devices.DeviceStateEnum.DownloadUnsentData)
			{
				// Raised even when debug messages are off, so InfoMessageEvent needs a handler
				// whenever a block is removed.
				InfoMessageEvent(this, new InfoMessageEventArgs("RemoveScheduledFirmwareUpdateCommands - " + DataNetDeviceInfo.GetLogInfoStampStr() + " - Normal", false));
				DataNetDeviceInfo.DeviceState = DataNetBase.Devices.DeviceStateEnum.Normal;
			}
			return false;
		}

		/// <summary>
		/// Only commands at or after the index count; finished ones are ignored.
		/// </summary>
		public bool ContainCommandOpCode(OpCodeEnum CommandOpCode)
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count)
			{
				return false;
			}
			return CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == CommandOpCode) >= 0;
		}

		/// <summary>
		/// True when a RunLogger is pending, or when the last logger setup command in the list is
		/// still pending and has its run bit (bit 0) set.
		/// </summary>
		public bool ContainRunCommand()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count || CurrentCommandIndex < 0)
			{
				return false;
			}
			if (CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.RunLogger) >= 0)
			{
				return true;
			}
			// FindLastIndex returns -1 when there is no setup command; that fails the index test
			// because the index is at least 0 here.
			int num = CommandList.FindLastIndex((CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.SetupZigBeeDataLogger || CurrentCommand.CommandOpCode == OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup || CurrentCommand.CommandOpCode == OpCodeEnum.MiniDataNetTemperatureSensorSetup);
			if (num < CommandList.Count && num >= CurrentCommandIndex && (CommandList[num].DataLoggerMode & 1) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mirror of ContainRunCommand: a pending StopLogger, or a pending last setup command with
		/// the run bit clear.
		/// </summary>
		public bool ContainStopCommand()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count || CurrentCommandIndex < 0)
			{
				return false;
			}
			if (CommandList.FindIndex(CurrentCommandIndex, (CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.StopLogger) >= 0)
			{
				return true;
			}
			int num = CommandList.FindLastIndex((CommandParameters CurrentCommand) => CurrentCommand.CommandOpCode == OpCodeEnum.SetupZigBeeDataLogger || CurrentCommand.CommandOpCode == OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup || CurrentCommand.CommandOpCode == OpCodeEnum.MiniDataNetTemperatureSensorSetup);
			if (num < CommandList.Count && num >= CurrentCommandIndex && (CommandList[num].DataLoggerMode & 1) == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Searches from index 0, so a finished file-load command still counts while the queue has
		/// any pending command.
		/// </summary>
		public bool ContainLoadDataFileCommand()
		{
			if (CommandList == null || CurrentCommandIndex >= CommandList.Count || CurrentCommandIndex < 0)
			{
				return false;
			}
			return CommandList.FindIndex((CommandParameters CurrentCommand) => CurrentCommand.LoadDataFromFile) >= 0;
		}

		/// <summary>
		/// Removes every status request and file-load command, pending or finished, and keeps the
		/// index on the same surviving command. Example: [A, status, B, status] with index 2 on B:
		/// entry 3 goes, entry 1 goes and the index drops to 1, which is B in [A, B]. If the
		/// current command was removed or a wait was in progress, the queue restarts at
		/// WaitingToBeSent with full retries.
		/// </summary>
		public void ClearPendingDiscoveryStatusCommands()
		{
			if (CommandList == null || CommandList.Count == 0)
			{
				return;
			}
			bool flag = false;
			if (CurrentCommandIndex >= 0 && CurrentCommandIndex < CommandList.Count && IsDiscoveryStatusCommand(CommandList[CurrentCommandIndex]))
			{
				flag = true;
			}
			// Walking backwards means each RemoveAt only shifts entries that were already visited.
			for (int num = CommandList.Count - 1; num >= 0; num--)
			{
				if (IsDiscoveryStatusCommand(CommandList[num]))
				{
					if (num < CurrentCommandIndex)
					{
						CurrentCommandIndex--;
					}
					else if (num == CurrentCommandIndex)
					{
						flag = true;
					}
					CommandList.RemoveAt(num);
				}
			}
			// Clamps the index back into 0 to Count after the removals.
			if (CurrentCommandIndex < 0)
			{
				CurrentCommandIndex = 0;
			}
			if (CurrentCommandIndex > CommandList.Count)
			{
				CurrentCommandIndex = (short)CommandList.Count;
			}
			// The cache is cleared because the entry it held may have been removed;
			// MoveToNextCommand and the status helpers fill it again.
			CurrentCommand = null;
			if (flag || QueueStatus == CommandQueueStatusEnum.WaitingForFullAnswer || QueueStatus == CommandQueueStatusEnum.WaitingForACK || QueueStatus == CommandQueueStatusEnum.WaitingForReceivedMessage || QueueStatus == CommandQueueStatusEnum.WaitingForLoadDataFile)
			{
				Retries = MaxRetries;
				WaitingForRouteTable = false;
				QueueStatus = CommandQueueStatusEnum.WaitingToBeSent;
			}
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				InfoMessageEvent(this, new InfoMessageEventArgs(DataNetDeviceInfo.GetLogInfoStampStr() + " ClearPendingDiscoveryStatusCommands - remaining=" + CommandList.Count + "\n", false));
			}
		}

		/// <summary>
		/// Commands that load data from a file match whatever their opcode; null never matches.
		/// </summary>
		private static bool IsDiscoveryStatusCommand(CommandParameters CommandP)
		{
			if (CommandP == null)
			{
				return false;
			}
			if (CommandP.LoadDataFromFile)
			{
				return true;
			}
			switch (CommandP.CommandOpCode)
			{
			case OpCodeEnum.RequestDNSAddressPort:
			case OpCodeEnum.RequestZigBeeStatus:
			case OpCodeEnum.RequestZigBeeSensorStatus:
			case OpCodeEnum.RequestGSMContactInformation:
			case OpCodeEnum.RequestCalibrationData:
				return true;
			default:
				return false;
			}
		}
	}
}
