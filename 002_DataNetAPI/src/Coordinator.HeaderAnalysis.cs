/*
 * Decodes frames arriving at the coordinator. The header parsers rebuild big-endian address bytes
 * and match them to a DataNetDevice in the settings device list. They update its network ID,
 * reception and online state, and return the index where the payload begins. The hello handlers
 * record the device attached to the serial port in USBConnectedDeviceInfo. The header parsers and
 * ZigBeeReceivedMSGFunc then check it: if it is a USB/DNL type or Unknown, every frame is credited
 * to it and no address lookup is done. The acknowledgement and delivery-report handlers pass
 * outcomes to the command queue, and any offline-to-online change fires the SMS and e-mail
 * connectivity callbacks.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;
using AuxiliaryLibrary;
using DataNetBase.Devices;
using DataNetBase.Settings;
using Microsoft.Win32;
using MicroLabAPI;

namespace DataNetAPI
{
	public partial class Coordinator
	{
		#region Functions
		/// <summary>
		/// Reads a 64-bit address from bytes 2–9 and a 16-bit network ID from bytes 10–11. If the
		/// address is not in the device list, a ZigBee device is created and added so later frames
		/// from it are found. NextIndex is set to 12 on both the normal and the exception path,
		/// because an out parameter must be assigned on every path. After an exception the return
		/// value may be null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private DataNetDevice AnalyzeIncomingRouteTableHeader(byte[] DataMessage, out byte NextIndex)
		{
			DataNetDevice DataNetDeviceInfo = null;
			try
			{
				// Each step multiplies the running value by 256, so bytes 2..9 = 00 00 00 00 00 00
				// 01 02 give 0x0000000000000102, which is 258.
				ulong TempAdr = (((((((ulong)DataMessage[2] * (ulong)256 + DataMessage[3]) * (ulong)256 + DataMessage[4]) * (ulong)256 +
					DataMessage[5]) * (ulong)256 + DataMessage[6]) * (ulong)256 + DataMessage[7]) * (ulong)256 + DataMessage[8]) * (ulong)256 + DataMessage[9];
				WriteToLog("UniqueAddress = " + TempAdr.ToString("X16") + "\n");
				DataNetDeviceInfo = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(TempAdr);
				if (DataNetDeviceInfo == null)
				{
					DataNetDeviceInfo = new DataNetDevice(DeviceTypeEnum.ZigBee, this);
					DataNetDeviceInfo.Address = TempAdr;
					// High byte first: bytes 0x12 and 0x34 give NetworkID 0x1234.
					DataNetDeviceInfo.NetworkID = (ushort)(DataMessage[10] * 256 + DataMessage[11]);
					WriteToLog("Unknown ZigBee was Found (NetworkID = " + DataNetDeviceInfo.NetworkID.ToString("X4") + ")\n");
					SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add(DataNetDeviceInfo);
				}
				else
				{
					DataNetDeviceInfo.NetworkID = (ushort)(DataMessage[10] * 256 + DataMessage[11]);
					WriteToLog("NetworkID = " + DataNetDeviceInfo.NetworkID.ToString("X4") + "\n");
				}
				NextIndex = 12;
			}
			catch (Exception Ex)
			{
				// The error goes to both the shared device log and this coordinator's log.
				// Execution then falls through so the caller still receives NextIndex.
				DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator AnalyzeIncomingRouteTableHeader - " + Ex.Message);
				WriteToLog("AnalyzeIncomingRouteTableHeader: " + Ex.Message + " (" + Ex.GetType().ToString() + ")\n");
				NextIndex = 12;
			}
			return DataNetDeviceInfo;
		}
		#region -------------------------------------------- Header Analysis and No Header General Functions --------------------------------------------
		/// <summary>
		/// Short header: a 16-bit address in bytes 2–3 and a reception value in byte 4, so the
		/// payload starts at index 5. When no device matches, it logs the miss and returns null,
		/// and the caller must handle that.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private DataNetDevice AnalyzeShortHeader(byte[] DataMessage, out byte NextIndex)
		{
			DataNetDevice DataNetDeviceInfo = null;
			try
			{
				ushort TempAdr = (ushort)(DataMessage[2] * 256 + DataMessage[3]);
				// If the USB-attached device is one of these types or Unknown, the frame is
				// credited to it and the address bytes are ignored. For any other attached type,
				// or when nothing is attached, the device is looked up by the 16-bit address.
				if (USBConnectedDeviceInfo != null && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB910 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB920 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.Unknown))
				{
					DataNetDeviceInfo = USBConnectedDeviceInfo;
				}
				else
				{
					DataNetDeviceInfo = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(TempAdr);
				}
				if (DataNetDeviceInfo != null)
				{
					WriteToLog("AnalyzeShortHeader (SN: " + DataNetDeviceInfo.SerialNumber.ToString() + ")\n");
					// Reception is the value handed to UpdateAntennaState below, so the
					// USB-attached device always shows the fixed 250 whatever byte 4 holds.
					if (USBConnectedDeviceInfo == DataNetDeviceInfo)
					{
						DataNetDeviceInfo.Reception = 250;
					}
					else
					{
						DataNetDeviceInfo.Reception = DataMessage[4];
					}
					// Offline is cleared before the callbacks run, so the alarms fire once per
					// offline-to-online change rather than on every frame.
					if (DataNetDeviceInfo.Offline)
					{
						DataNetDeviceInfo.Offline = false;
						if (SendConnectivityAlarmSMS != null)
							SendConnectivityAlarmSMS(DataNetDeviceInfo);
						if (SendConnectivityAlarmEMail != null)
							SendConnectivityAlarmEMail(DataNetDeviceInfo);
					}
					DataNetDeviceInfo.UpdateAntennaState(DataNetDeviceInfo.Reception, true);
				}
				else
				{
					WriteToLog("CurrentDataNetDeviceInfo == null\n");
				}
				NextIndex = 5;
			}
			catch (Exception Ex)
			{
				DataNetBase.Devices.GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator AnalyzeShortHeader - " + Ex.Message);
				WriteToLog("Error AnalyzeShortHeader: " + Ex.Message + " (" + Ex.GetType().ToString() + ")\n");
				NextIndex = 5;
			}
			return DataNetDeviceInfo;
		}
		/// <summary>
		/// Long header: 64-bit address in bytes 2–9, network ID in 10–11 and reception in byte 12,
		/// so the payload starts at 13. Unlike the two parsers above, it has no try/catch, so an
		/// array shorter than 13 bytes throws to the caller. NetworkID is written from bytes 10–11
		/// even when the frame is credited to the USB-attached device.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private DataNetDevice AnalyzeHeader(byte[] DataMessage, out byte NextIndex)
		{
			DataNetDevice DataNetDeviceInfo;
			if (USBConnectedDeviceInfo != null && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB910 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB920 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.Unknown))
			{
				DataNetDeviceInfo = USBConnectedDeviceInfo;
			}
			else
			{
				// Unlike AnalyzeIncomingRouteTableHeader, an unknown address is not registered
				// here and the result is null.
				ulong TempSN = (((((((ulong)DataMessage[2] * (ulong)256 + DataMessage[3]) * (ulong)256 + DataMessage[4]) *
					(ulong)256 + DataMessage[5]) * (ulong)256 + DataMessage[6]) * (ulong)256 + DataMessage[7]) * (ulong)256 + DataMessage[8]) * (ulong)256 + DataMessage[9];
				DataNetDeviceInfo = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(TempSN);
			}
			if (DataNetDeviceInfo != null)
			{
				DataNetDeviceInfo.NetworkID = (ushort)(DataMessage[10] * 256 + DataMessage[11]);
				if (USBConnectedDeviceInfo == DataNetDeviceInfo)
				{
					DataNetDeviceInfo.Reception = 250;
				}
				else
				{
					DataNetDeviceInfo.Reception = DataMessage[12];
				}
				if (DataNetDeviceInfo.Offline)
				{
					DataNetDeviceInfo.Offline = false;
					if (SendConnectivityAlarmSMS != null)
						SendConnectivityAlarmSMS(DataNetDeviceInfo);
					if (SendConnectivityAlarmEMail != null)
						SendConnectivityAlarmEMail(DataNetDeviceInfo);
				}
				DataNetDeviceInfo.UpdateAntennaState(DataNetDeviceInfo.Reception, true);
			}
			else
			{
				WriteToLog("CurrentDataNetDeviceInfo == null\n");
			}
			NextIndex = 13;
			return DataNetDeviceInfo;
		}
		/// <summary>
		/// Reads two bytes, high byte first, and advances NextIndex by two. C# evaluates operands
		/// left to right, so the first increment supplies the high byte. Example: NextIndex 5 with
		/// bytes FF FE gives 65534, the cast turns it into -2, and NextIndex ends at 7.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private Int16 GetNextShortValue(byte[] DataMessage, ref byte NextIndex)
		{
			return (Int16)(DataMessage[NextIndex++] * 256 + DataMessage[NextIndex++]);
		}

		/// <summary>
		/// Same reading order as GetNextShortValue but unsigned, so FF FE stays 65534.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private UInt16 GetNextUShortValue(byte[] DataMessage, ref byte NextIndex)
		{
			return (UInt16)(DataMessage[NextIndex++] * 256 + DataMessage[NextIndex++]);
		}
		#endregion -------------------------------------------- Header Analysis and No Header General Functions --------------------------------------------
		#region -------------------------------------------- Debug Functions --------------------------------------------
		/// <summary>
		/// The four debug handlers differ only in the label passed to
		/// PrintSentCommandWithoutOpCodeChecksum.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void DebugMSG1Func(byte[] DataMessage)
		{
			PrintSentCommandWithoutOpCodeChecksum(DataMessage, "DebugMSG1");
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void DebugMSG2Func(byte[] DataMessage)
		{
			PrintSentCommandWithoutOpCodeChecksum(DataMessage, "DebugMSG2");
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void DebugMSG3Func(byte[] DataMessage)
		{
			PrintSentCommandWithoutOpCodeChecksum(DataMessage, "DebugMSG3");
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void DebugMSG4Func(byte[] DataMessage)
		{
			PrintSentCommandWithoutOpCodeChecksum(DataMessage, "DebugMSG4");
		}
		#endregion -------------------------------------------- Debug Functions --------------------------------------------
		#region -------------------------------------------- General Device Messages Functions --------------------------------------------
		/// <summary>
		/// Handles a coordinator announcing itself over USB. It acknowledges, pauses the queue, and
		/// finds or creates the ZigBeeCoordinator entry. That entry becomes the queue's coordinator
		/// and the only device of this coordinator flagged as connected through USB. It may then
		/// queue an alarm-status command and force a firmware update.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void CoordinatorHelloMSGFunc(byte[] DataMessage)
		{
			SendAck();
			// Sending pauses for SilentTimeAfterRefresh while the coordinator entry is being
			// rebuilt below.
			MyDeviceCommandQueueEntitiesList.PauseSendingCommands(DeviceCommandQueueEntitiesList.SilentTimeAfterRefresh);
			SubstituteReceiverIsConnected = false;
			// The lookup is by device type, not address, so an existing coordinator entry is
			// reused whatever its address.
			USBConnectedDeviceInfo = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(DeviceTypeEnum.ZigBeeCoordinator);
			if (USBConnectedDeviceInfo == null)
			{
				USBConnectedDeviceInfo = new DataNetReceiverDevice(this);
				SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add(USBConnectedDeviceInfo);
				NewDeviceWasFoundEvent?.Invoke(this, new DataNetDeviceEventArgs((DataNetDevice)USBConnectedDeviceInfo));
			}
			else
			{
				USBConnectedDeviceInfo.MyCoordinator = this;
			}
			MyDeviceCommandQueueEntitiesList.CoordinatorDataNetDeviceInfo = USBConnectedDeviceInfo;
			// Every device of this coordinator has its USB flag cleared before the flag is set on
			// the coordinator, which leaves a single USB flag among them.
			foreach (DataNetDevice di in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
			{
				if (di.MyCoordinator == this)
					di.ConnectedThroughUSB = false;
			}
			USBConnectedDeviceInfo.ConnectedThroughUSB = true;
			// Version and serial bytes start at index 2 and are read only when the frame holds at
			// least 6 bytes. A shorter hello leaves the stored values as they were.
			if (DataMessage.Length >= 6)
			{
				byte NextIndex = 2;
				UpdateDeviceVersionAndSN(USBConnectedDeviceInfo, DataMessage, ref NextIndex);
			}
			// In SpecialRefreshMode the first-refresh process restarts, and the flag is cleared so
			// network initialization commands are queued again.
			if (SettingsFile.DataNetAPISettings.SpecialRefreshMode)
			{
				NetworkInitializationCommandsWereAddedToQueue = false;
				MyDeviceCommandQueueEntitiesList.InitFirstRefreshProcess();
			}
			USBConnectedDeviceInfo.Offline = false;
			if (NewDeviceWasFoundEvent != null)
				NewDeviceWasFoundEvent(this, new DataNetDeviceEventArgs(USBConnectedDeviceInfo));
			USBConnectedDeviceInfo.DeviceState = DeviceStateEnum.Idle;
			// Only firmware above 1.5 receives the external alarm status command: 1.50 does not,
			// 1.51 does.
			if (USBConnectedDeviceInfo.FirmwareVersion > 1.5)
				AddCommandToQueue(CreateExternalAlarmStatusCommand(false));
			// A TargetVersion above the current firmware forces an update straight after the
			// hello.
			if (USBConnectedDeviceInfo.TargetVersion > USBConnectedDeviceInfo.FirmwareVersion)
			{
				USBConnectedDeviceInfo.UpdateDevice = DeviceUpdateEnum.EnableUpdateForce;
				UpdateFirmware(USBConnectedDeviceInfo);
			}
		}
		/// <summary>
		/// On a turn-off notice, all devices are turned off with argument true.
		/// DeviceIsConnectedEvent is then raised carrying null in place of a device.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void DeviceTurnsOffMSGFunc()
		{
			TurnAllDevicesOff(true);
			if (DeviceIsConnectedEvent != null)
				DeviceIsConnectedEvent(this, new DataNetDeviceEventArgs(null));
		}
		/// <summary>
		/// Handles a hello from the device on the serial port: address in bytes 2–9, type in byte
		/// 10, version data from index 11 and serial number from index 14. The device becomes
		/// USBConnectedDeviceInfo. Coordinators and substitute receivers take the queue-control
		/// path, while any other device is handled as a directly attached logger that has its setup
		/// read and may be started. Exceptions are rethrown to the caller.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void DeviceHelloMSGFunc(byte[] DataMessage)
		{
			try
			{
				RetryToReconnectAfterReceiverDisconnectionCounter = 0;
				SendAck();
				DeviceTypeEnum TempDeviceType = (DeviceTypeEnum)DataMessage[10];
				ulong TempAdr = (((((((ulong)DataMessage[2] * (ulong)256 + DataMessage[3]) * (ulong)256 +
					DataMessage[4]) * (ulong)256 + DataMessage[5]) * (ulong)256 + DataMessage[6]) * (ulong)256 + DataMessage[7]) * (ulong)256 + DataMessage[8]) * (ulong)256 + DataMessage[9];
				// A substitute receiver is remembered in IsSubstituteReceiver and then typed as
				// ZigBeeCoordinator, so it follows the coordinator branches below.
				bool IsSubstituteReceiver = TempDeviceType == DeviceTypeEnum.SubstituteReceiver;
				USBConnectedDeviceInfo = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(TempAdr);
				byte NextIndex;
				if (USBConnectedDeviceInfo != null && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB910 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB920 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
					USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.Unknown))
				{
					NextIndex = 14;
					DecodeSerialNumber(DataMessage, ref NextIndex);
				}
				if (IsSubstituteReceiver)
					TempDeviceType = DeviceTypeEnum.ZigBeeCoordinator;
				if (USBConnectedDeviceInfo == null)
				{
					// Coordinator and Unknown types get a DataNetReceiverDevice. Every other type
					// gets a plain DataNetDevice of that type.
					if (TempDeviceType == DeviceTypeEnum.ZigBeeCoordinator || TempDeviceType == DeviceTypeEnum.Unknown || TempDeviceType == DeviceTypeEnum.SubstituteReceiver)
					{
						USBConnectedDeviceInfo = new DataNetReceiverDevice(this);
					}
					else
					{
						USBConnectedDeviceInfo = new DataNetDevice(TempDeviceType, this);
					}
					USBConnectedDeviceInfo.Address = TempAdr;
					NextIndex = 14;
					uint SN = DecodeSerialNumber(DataMessage, ref NextIndex);
					USBConnectedDeviceInfo.SerialNumber = SN;
					SetDeviceSensors(USBConnectedDeviceInfo);
					SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add(USBConnectedDeviceInfo);
				}
				else
				{
					// A known device takes the type just reported, so an entry stored with another
					// type is retyped here.
					USBConnectedDeviceInfo.DeviceType = TempDeviceType;
					USBConnectedDeviceInfo.MyCoordinator = this;
				}
				USBConnectedDeviceInfo.LeftNetwork = false;

				USBConnectedDeviceInfo.IsSubstituteReceiver = IsSubstituteReceiver;

				// UpdateDeviceVersionAndSN advances NextIndex past the version and serial data,
				// and the network name below is read from where it stops.
				NextIndex = 11;
				UpdateDeviceVersionAndSN(USBConnectedDeviceInfo, DataMessage, ref NextIndex);
				USBConnectedDeviceInfo.Offline = false;
				USBConnectedDeviceInfo.DeviceState = DeviceStateEnum.Idle;
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					string Str = ";;; DeviceHelloMSGFunc - " + TempDeviceType.ToString() + " " + USBConnectedDeviceInfo.GetFullVersionString() + "\n" +
						USBConnectedDeviceInfo.GetSerialNumberFullString() + "\n";
					WriteToLog(Str);
				}
				if (SerialPortM.ConnectionStatus != AutoConnectStates.DeviceWasFound)
					SerialPortM.ConnectionStatus = AutoConnectStates.DeviceWasFound;
				// Devices that have not left the network and last reported through this receiver's
				// serial number lose their USB flag. The line after this loop then sets the flag
				// on the receiver alone.
				foreach (DataNetDevice di in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
				{
					if (!di.LeftNetwork && di.LastKnownReceiversSerialNumber == USBConnectedDeviceInfo.SerialNumber)
						di.ConnectedThroughUSB = false;
				}
				USBConnectedDeviceInfo.ConnectedThroughUSB = true;
				if (USBConnectedDeviceInfo.IsCoordinatorOrSubstituteReceiver())
				{
					USBConnectedDeviceInfo.LastKnownReceiversSerialNumber = 0;
					MyDeviceCommandQueueEntitiesList.PauseSendingCommands(DeviceCommandQueueEntitiesList.SilentTimeAfterRefresh);
					MyDeviceCommandQueueEntitiesList.CoordinatorDataNetDeviceInfo = USBConnectedDeviceInfo;
					// The restart needs SpecialRefreshMode and more than 10 known devices: 11
					// devices restart it, 10 do not. CoordinatorHelloMSGFunc has no such count
					// condition.
					if (SettingsFile.DataNetAPISettings.SpecialRefreshMode && SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Count > 10)
					{
						NetworkInitializationCommandsWereAddedToQueue = false;
						MyDeviceCommandQueueEntitiesList.InitFirstRefreshProcess();
					}
					DataNetReceiverDevice Device = USBConnectedDeviceInfo as DataNetReceiverDevice;
					if (Device != null && Device.SupportsNetworkName)
					{
						string NameStr = "";
						// Always consumes exactly 22 bytes, drops zero bytes and trims spaces, so
						// Lab followed by 19 zero bytes becomes Lab.
						for (byte i = 0; i < 22; i++)
						{
							if (DataMessage[NextIndex] != 0)
								NameStr += Convert.ToChar(DataMessage[NextIndex]);
							NextIndex++;
						}
						NameStr = NameStr.Trim();
						Device.NetworkName = NameStr;
						// A substitute receiver whose name differs from its current receiver's is
						// given that receiver's name, so both carry the same network name.
						if (Device.IsSubstituteReceiver && Device.CurrentDataNetReceiverDevice != null && Device.CurrentDataNetReceiverDevice.NetworkName != NameStr)
							Device.SetReceiverNetworkName(Device.CurrentDataNetReceiverDevice.NetworkName);
					}
					AddCommandToQueue(CreateExternalAlarmStatusCommand(false));
					if (USBConnectedDeviceInfo.TargetVersion > USBConnectedDeviceInfo.FirmwareVersion)
					{
						USBConnectedDeviceInfo.UpdateDevice = DeviceUpdateEnum.EnableUpdateForce;
						UpdateFirmware(USBConnectedDeviceInfo);
					}
					if (SendConnectivityAlarmEMail != null)
						SendConnectivityAlarmEMail(USBConnectedDeviceInfo);
					if (SendConnectivityAlarmSMS != null)
						SendConnectivityAlarmSMS(USBConnectedDeviceInfo);
				}
				else
				{
					// A device that is not a coordinator is treated as the only active device. All
					// devices are turned off with argument false. This one is then reattached to
					// this coordinator with no parent, reception 250, idle and online, and its
					// sensors are set again.
					TurnAllDevicesOff(false);
					USBConnectedDeviceInfo.ParentDataNetDeviceInfo = null;
					USBConnectedDeviceInfo.MyCoordinator = this;
					USBConnectedDeviceInfo.ConnectedThroughUSB = true;
					USBConnectedDeviceInfo.Reception = 250;
					USBConnectedDeviceInfo.DeviceType = TempDeviceType;
					USBConnectedDeviceInfo.Offline = false;
					USBConnectedDeviceInfo.DeviceState = DeviceStateEnum.Idle;
					SetDeviceSensors(USBConnectedDeviceInfo);
					USBConnectedDeviceInfo.SetInternalSensorsTypes();
					if (NewDeviceWasFoundEvent != null)
						NewDeviceWasFoundEvent(this, new DataNetDeviceEventArgs(USBConnectedDeviceInfo));
					USBConnectedDeviceInfo.UpdateIconState();
					USBConnectedDeviceInfo.UpdateAntennaState(USBConnectedDeviceInfo.Reception, true);

					// Setup status is fetched before the run decision below, which reads StatusRun
					// and DeviceState.
					GetDeviceSetupStatus(USBConnectedDeviceInfo);
					// Type value 0 skips auto-run. A device that is already running and idle has
					// RunDeviceAfterDeviceIsFound cleared. Otherwise a run command is queued only
					// when that flag is set, the device is stopped and its firmware already equals
					// TargetVersion, so a device awaiting an update is not started.
					if ((byte)TempDeviceType != 0)
					{
						if (USBConnectedDeviceInfo.StatusRun && USBConnectedDeviceInfo.DeviceState == DeviceStateEnum.Idle)
							USBConnectedDeviceInfo.RunDeviceAfterDeviceIsFound = false;
						if (USBConnectedDeviceInfo.RunDeviceAfterDeviceIsFound && !USBConnectedDeviceInfo.StatusRun &&
							USBConnectedDeviceInfo.TargetVersion == USBConnectedDeviceInfo.FirmwareVersion)
						{
							AddCommandToQueue(CreateRunLoggerCommand(USBConnectedDeviceInfo));
						}
					}
					// An unknown device with auto-update enabled has TargetVersion raised to the
					// firmware list's version for its firmware name, but only when that version is
					// newer than the current firmware.
					if (USBConnectedDeviceInfo.UnknownDevice && SettingsFile.BaseSettings.AutoUpdateCurrentlyUnknownDevices)
					{
						string NewName = USBConnectedDeviceInfo.FirmwareDeviceName;
						if (USBConnectedDeviceInfo.FirmwareVersion < SettingsFile.BaseSettings.FirmwareWrapper.DeviceFirmwareList[NewName].FirmwareVersion)
							USBConnectedDeviceInfo.TargetVersion = SettingsFile.BaseSettings.FirmwareWrapper.DeviceFirmwareList[NewName].FirmwareVersion;
					}
					// A device still marked BootLoading is returned to Idle.
					if (USBConnectedDeviceInfo.DeviceState == DeviceStateEnum.BootLoading)
						USBConnectedDeviceInfo.DeviceState = DeviceStateEnum.Idle;
				}
				if (NewDeviceWasFoundEvent != null)
					NewDeviceWasFoundEvent(this, new DataNetDeviceEventArgs(USBConnectedDeviceInfo));
				string Info = "?";
				if (USBConnectedDeviceInfo != null)
				{
					Info = USBConnectedDeviceInfo.GetLogInfoStampStr();
				}
				// Every hello is written to the disconnections log with the device's stamp. The
				// e-mail is sent only when debug printing and both lab process settings are
				// enabled.
				DataNetBase.Settings.SettingsFile.WriteToDisconnectionsLog("DeviceHelloMSGFunc " + Info);
				if (SettingsFile.BaseSettings.PrintDEBUGMessages &&
					DataNetBase.Settings.SettingsFile.LabProcessDataFilesSaveEveryMinute && DataNetBase.Settings.SettingsFile.LabProcessDisconnectionEmails)
					SettingsFile.BaseSettings.EmailSettings.SendEmail("lab.alerts@mail.example", "DeviceHelloMSGFunc " + Info, Info);
			}
			catch (Exception Ex)
			{
				throw Ex;
			}
		}
		/// <summary>
		/// Handles a logger or repeater start-up message. It turns all devices off, then finds or
		/// registers the device by its address in bytes 2–9. It reads the device's versions and
		/// serial from index 11 on and leaves it online, idle and not running. It sets
		/// USBConnectedDeviceInfo but, unlike DeviceHelloMSGFunc, changes no ConnectedThroughUSB
		/// flag and no queue state.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void LoggerRepeaterGoodMorningMSGFunc(byte[] DataMessage)
		{
			SendAck();
			DeviceTypeEnum TempDeviceType = (DeviceTypeEnum)DataMessage[10];
			TurnAllDevicesOff(true);
			ulong TempAdr = (((((((ulong)DataMessage[2] * (ulong)256 + DataMessage[3]) * (ulong)256 + DataMessage[4]) * (ulong)256 +
				DataMessage[5]) * (ulong)256 + DataMessage[6]) * (ulong)256 + DataMessage[7]) * (ulong)256 + DataMessage[8]) * (ulong)256 + DataMessage[9];
			USBConnectedDeviceInfo = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(TempAdr);
			if (USBConnectedDeviceInfo == null)
			{
				// Only Unknown gets a DataNetReceiverDevice here; unlike in DeviceHelloMSGFunc,
				// ZigBeeCoordinator does not.
				if (TempDeviceType == DeviceTypeEnum.Unknown)
				{
					USBConnectedDeviceInfo = new DataNetReceiverDevice(this);
				}
				else
				{
					USBConnectedDeviceInfo = new DataNetDevice(TempDeviceType, this);
				}
				USBConnectedDeviceInfo.Address = TempAdr;
				SetDeviceSensors(USBConnectedDeviceInfo);
				SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add(USBConnectedDeviceInfo);
			}
			USBConnectedDeviceInfo.Offline = false;

			byte NextIndex = 11;
			// Byte 11 packs two versions: 0x23 gives PCB 2 from the high nibble and assembly 3
			// from the low nibble.
			USBConnectedDeviceInfo.PCBVersion = (byte)((DataMessage[NextIndex] & 0xF0) / 0x10);
			USBConnectedDeviceInfo.AssemblyVersion = (byte)((DataMessage[NextIndex]) & 0x0F);
			NextIndex++;
			// Bytes 12 and 13 are the whole part and hundredths, so 2 and 5 give 2.05, and 1 and
			// 50 give 1.5.
			USBConnectedDeviceInfo.FirmwareVersion = (float)(DataMessage[NextIndex++] +
				DataMessage[NextIndex++] / 100f);
			// Serial number decoding starts at index 14.
			USBConnectedDeviceInfo.SerialNumber = DecodeSerialNumber(DataMessage, ref NextIndex);
			WriteToLog("Logger or Repeater v " + USBConnectedDeviceInfo.GetFullVersionString() + "\n");
			USBConnectedDeviceInfo.DeviceState = DeviceStateEnum.Idle;
			USBConnectedDeviceInfo.StatusRun = false;
		}
		/// <summary>
		/// An acknowledgement marks CurrentCommand as sent in the queue. With no current command,
		/// the acknowledgement is only logged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void AckMSGFunc(byte[] DataMessage)
		{
			if (CurrentCommand != null)
			{
				MyDeviceCommandQueueEntitiesList.CommandWasSent(CurrentCommand);
			}
			else
			{
				WriteToLog("AckMSGFunc - CurrentCommand == null wwwwwwwwww\n");
			}
		}
		/// <summary>
		/// Handles a delivery report for a command sent to a device: 16-bit address in bytes 2–3,
		/// sequence in byte 4, and byte 5 equal to 1 when delivered. CommandWasReceived gets the
		/// device, sequence and outcome and reports back through its ref arguments. Reports from
		/// unknown addresses are ignored.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		private void ZigBeeReceivedMSGFunc(byte[] DataMessage)
		{
			ushort TempAdr = (ushort)(DataMessage[2] * 256 + DataMessage[3]);
			DataNetDevice TempDevice;
			if (USBConnectedDeviceInfo != null && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB910 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB920 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
				USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.Unknown))
			{
				TempDevice = USBConnectedDeviceInfo;
			}
			else
			{
				TempDevice = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(TempAdr);
			}
			if (TempDevice != null)
			{
				// Starts true, so the send routine below runs only if CommandWasReceived sets it
				// to false.
				bool TransmissionAlreadyStopped = true;
				CommandExecutedEnum CommandExecuted = CommandExecutedEnum.NothingSpecial;
				byte MessageSequence = DataMessage[4];
				bool MessageReceived = DataMessage[5] == 1;
				WriteToLog(TempDevice.GetLogInfoStampStr() + " *** MessageReceived = " + MessageReceived.ToString() + "    MessageSequence = " + MessageSequence.ToString("X2") + "\n");
				CommandParameters CommandParam = MyDeviceCommandQueueEntitiesList.CommandWasReceived(TempDevice, MessageSequence, MessageReceived,
					ref TransmissionAlreadyStopped, ref CommandExecuted);
				// Alarm status is reset to false only for ordinary commands.
				if (CommandExecuted == CommandExecutedEnum.NothingSpecial)
				{
					DeviceAlarmStatusChange(TempDevice, false);
				}
				if (MessageReceived)
				{
					// After a boot-load start the device is not marked online. Instead it is
					// removed from the sensor view, provided the queue returned parameters and a
					// handler is attached.
					if (CommandExecuted != CommandExecutedEnum.BootLoadWasInitiated)
					{
						TempDevice.Offline = false;
						TempDevice.UpdateIconState();
					}
					else if (CommandParam != null && RemoveFromSensorViewEvent != null)
						RemoveFromSensorViewEvent(this, new DataNetDeviceEventArgs(TempDevice));
				}
				else
				{
					// A failed delivery pauses sending and is counted in MessageReceivedFalse.
					MyDeviceCommandQueueEntitiesList.PauseSendingCommands();
					MessageReceivedFalse++;
				}
				// While transmission is still active, the send timer routine runs immediately so
				// the queue advances on this report.
				if (!TransmissionAlreadyStopped)
					SendCommandsTimerProcess();
			}
		}
		#endregion -------------------------------------------- General Device Messages Functions --------------------------------------------
		#endregion Functions
	}
}
