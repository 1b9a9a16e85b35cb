/*
 * Handles a "device found" message from the ZigBee network by parsing a raw byte array and
 * creating or updating the matching DataNetDevice in the settings device list.
 * ZigBeeDeviceFoundFunc is the entry point: it reads the 64-bit unique address, device type and
 * network ID, calls UpdateDeviceVersionAndSN (which uses DecodeSerialNumber) and checks the
 * receiver filter through CheckIfLoggerIsAllowed. It then acknowledges the device, raises
 * connectivity and battery alarm callbacks and queues run, download, setup or status commands. For
 * repeaters it parses the children table with AnalyzeChildrenTable. The parsers share a ref byte
 * index, so each one continues where the previous one stopped. The larger methods catch
 * exceptions, log them and show a message box only when PrintDEBUGMessages is set.
 */
using System;
using System.Collections;//For ArrayList
using System.Runtime.Serialization;//For ISerializable
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using CFR;
using SysInfo;
using AuxiliaryLibrary;
using System.Reflection;
using System.Reflection.Emit;
using DataNetBase.Devices;

namespace DataNetAPI
{
	public partial class Coordinator
	{
		#region Private functions

		/// <summary>
		/// Reads the version block starting at ByteIndex. One byte holds the PCB version in its
		/// high nibble and the assembly version in its low nibble, followed by major and minor
		/// firmware bytes and four serial-number bytes. For firmware above 1.32, a stack-version
		/// byte and a build byte follow. ByteIndex therefore advances by 7 or 9; called with 13, it
		/// ends at 20 or 22. If an index runs past the array, the fields already written keep their
		/// new values and the error is only logged.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void UpdateDeviceVersionAndSN(DataNetDevice CurrentDataNetDeviceInfo, byte[] DataMessage, ref byte ByteIndex)
		{
			try
			{
                
                // Example: 0x23 gives PCB version 2 and assembly version 3.
                CurrentDataNetDeviceInfo.PCBVersion = (byte)((DataMessage[ByteIndex] &0xF0) / 16);
                CurrentDataNetDeviceInfo.AssemblyVersion = (byte)(DataMessage[ByteIndex] & 0x0F);
                ByteIndex++;
                
                double MajorFirmwareVersion = DataMessage[ByteIndex++];
				// The minor byte counts hundredths, so bytes 2 and 5 give firmware 2.05, and a
				// minor byte of 50 gives 2.5.
				double MinorFirmwareVersion = DataMessage[ByteIndex++] / 100.0;
				double FirmwareVersion = MajorFirmwareVersion + MinorFirmwareVersion;
				CurrentDataNetDeviceInfo.FirmwareVersion = (float)FirmwareVersion;
				CurrentDataNetDeviceInfo.SerialNumber = DecodeSerialNumber(DataMessage, ref ByteIndex);

				if (CurrentDataNetDeviceInfo.FirmwareVersion > 1.32)
				{
                    // The high nibble is the whole part and the low nibble the hundredths; for
                    // example 0x31 gives stack version 3.01.
                    CurrentDataNetDeviceInfo.StackVersion = (float) ((DataMessage[ByteIndex] / 16) + (((DataMessage[ByteIndex] & 0x0F) / 100f)));
					ByteIndex++;
					CurrentDataNetDeviceInfo.StackVersionBuild = DataMessage[ByteIndex++]; 
				}
			}
			catch (Exception ex)
			{
				GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator UpdateDeviceVersionAndSN - " + ex.Message);

				WriteToLog("ERROR UpdateDeviceVersionAndSN \n" + ex.Message + "\n");
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					System.Windows.Forms.MessageBox.Show("ERROR UpdateDeviceVersionAndSN\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
				}
			}

		}

		/// <summary>
		/// Returns false only when all of these hold: the device type is not one of the listed
		/// DNL/coordinator types and not 0, AutoFilterDevices is on, a receiver is connected, and
		/// the serial number is missing from that receiver's FilterDeviceList. In that case the
		/// device is still acknowledged and marked online, but a leave-network command is queued so
		/// it drops out. In every other case, including an exception, it returns true.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private bool CheckIfLoggerIsAllowed(DataNetDevice CurrentDataNetDeviceInfo)
		{
			// Records how far the method got, so the error log shows the failing step.
			int StageDebug = 0;
			try
			{
				if ((CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL920) &&
					(CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL910) &&
					(CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL920PA) &&
					(CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL910PA) &&
					(CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator) &&
					((byte) CurrentDataNetDeviceInfo.DeviceType != 0)) 
				{
					StageDebug = 1;
					if (this.AutoFilterDevices)
					{
						var filterReceiver = ConnectedDataNetReceiver;

						if ((filterReceiver != null) && (!filterReceiver.FilterDeviceList.Contains(CurrentDataNetDeviceInfo.SerialNumber)))
						{
							StageDebug = 2;
							SendAckAndSetRouteTableCommand(CurrentDataNetDeviceInfo);
							StageDebug = 3;
							CurrentDataNetDeviceInfo.Offline = false;
							StageDebug = 4;
							AddCommandToQueue(CreateRequestLeaveNetworkCommand(CurrentDataNetDeviceInfo));
							StageDebug = 5;
							return false;
						}
						
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator CheckIfLoggerIsAllowed - " + ex.Message);

				WriteToLog("ERROR " + StageDebug.ToString() + " CheckIfLoggerIsAllowed \n" + ex.Message + "\n");
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					System.Windows.Forms.MessageBox.Show("ERROR " + StageDebug.ToString() + " CheckIfLoggerIsAllowed\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
				}
				return true;
			}
		}

		/// <summary>
		/// Message layout as read here: bytes 2–9 hold the unique address, byte 10 the device type,
		/// bytes 11–12 the network ID, bytes 13 onward the version block when the message is at
		/// least 20 bytes long, and from byte 22 the logger status for firmware 2.0 and later.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void ZigBeeDeviceFoundFunc(byte[] DataMessage)
		{

			DataNetDevice CurrentDataNetDeviceInfo = null;
			byte StageDebug = 0;

			try
			{
                // Each step multiplies the running value by 256 and adds the next byte, so bytes
                // 2–9 are read big-endian into a 64-bit address.
                ulong UniqueAddress = ((((((((ulong) (DataMessage[2] * 256) + DataMessage[3]) * (ulong) 256 +
                                                                        DataMessage[4]) * (ulong) 256 +
                                                                        DataMessage[5]) * (ulong) 256 +
                                                                        DataMessage[6]) * (ulong) 256 +
                                                                        DataMessage[7]) * (ulong) 256 +
                                                                        DataMessage[8]) * (ulong) 256 + DataMessage[9]);

				StageDebug = 100;
				WriteToLog("ZigBeeDeviceFound (UniqueAddress = " + UniqueAddress.ToString("X16") + ")\n");
				StageDebug = 101;
                // A null result means this address has not been seen before, which selects the
                // new-device branch below.
                CurrentDataNetDeviceInfo = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(UniqueAddress);
                StageDebug = 102;

				// A type outside the accepted set is acknowledged only if it is already known and
				// is then ignored. An unknown new type is never added to the list.
				if ((DataMessage[10] != (byte)DeviceTypeEnum.DNL920) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.DNL910) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.DNL920PA) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.DNL910PA) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.ZigBeeCoordinator) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.TT910) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.THI910) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.EventLogger910) &&
					(DataMessage[10] != (byte) 0) &&
					(DataMessage[10] != (byte)DeviceTypeEnum.DNL920C))
				{
					StageDebug = 103;
					if (CurrentDataNetDeviceInfo != null)
					{
						SendAckAndSetRouteTableCommand(CurrentDataNetDeviceInfo);
					}
					StageDebug = 104;
					WriteToLog("Unknown ZigBee Device was detected. This type of device is not yet supported\n");
					StageDebug = 105;
					if (SettingsFile.BaseSettings.PrintDEBUGMessages)
					{
						System.Windows.Forms.MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG1220"), SettingsFile.BaseSettings.ProductName);
					}   
					return;
				}


				StageDebug = 100;

				
				// New device: it is built from the reported type, filled in, checked against the
				// filter, and only then added to the device list and announced.
				if (CurrentDataNetDeviceInfo == null)
				{
					StageDebug = 106;
					CurrentDataNetDeviceInfo = new DataNetDevice((DeviceTypeEnum)DataMessage[10], this);

					if (CurrentDataNetDeviceInfo != USBConnectedDeviceInfo) {
					CurrentDataNetDeviceInfo.CurrentDataNetReceiverDevice = ConnectedDataNetReceiver;
					}

					StageDebug = 107;
					CurrentDataNetDeviceInfo.LeftNetwork = false;
					StageDebug = 108;
					CurrentDataNetDeviceInfo.Address = UniqueAddress;
					StageDebug = 109;
					CurrentDataNetDeviceInfo.NetworkID = (ushort) (DataMessage[11] * 256 + DataMessage[12]);
					StageDebug = 110;
					// Shorter messages carry no version block, so firmware and serial number keep
					// whatever the constructor set.
					if (DataMessage.Length >= 20)
					{
						byte NewByteIndex = 13;
						UpdateDeviceVersionAndSN(CurrentDataNetDeviceInfo, DataMessage, ref NewByteIndex);
					}
					StageDebug = 111;
					WriteToLog("Unknown ZigBee was Found (NetworkID = " + CurrentDataNetDeviceInfo.NetworkID.ToString("X4") + ")\n");
					StageDebug = 112;
					SetDeviceSensors(CurrentDataNetDeviceInfo);
					StageDebug = 113;
					// The filter check runs before Add, so a rejected new device is never stored.
					// CheckIfLoggerIsAllowed has already sent its own acknowledgement.
					if (!CheckIfLoggerIsAllowed(CurrentDataNetDeviceInfo))
					{
						return;
					}
					StageDebug = 114;
					SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add(CurrentDataNetDeviceInfo);
					StageDebug = 115;



					if (NewDeviceWasFoundEvent != null)
					{
						NewDeviceWasFoundEvent(this, new DataNetDeviceEventArgs(CurrentDataNetDeviceInfo));
					}
					StageDebug = 116;
				}
				else
				{
					// Known device: it is re-linked to this coordinator and the current receiver,
					// and its network ID and version data are refreshed.
					StageDebug = 117;
					CurrentDataNetDeviceInfo.MyCoordinator = this;
					if (CurrentDataNetDeviceInfo != USBConnectedDeviceInfo) {
					CurrentDataNetDeviceInfo.CurrentDataNetReceiverDevice = ConnectedDataNetReceiver;
					}
					StageDebug = 118;
					CurrentDataNetDeviceInfo.LeftNetwork = false;
					StageDebug = 1;
					// Type and sensors are taken from the message only while no status has been
					// received, so a device that has already reported status keeps its type.
					if (!CurrentDataNetDeviceInfo.ReceivedStatus)
					{
						CurrentDataNetDeviceInfo.DeviceType = (DeviceTypeEnum)DataMessage[10];
						StageDebug = 2;
						SetDeviceSensors(CurrentDataNetDeviceInfo);
					}
					StageDebug = 222;
					// A stored coordinator type is replaced by 0 when the message reports type 0.
					if ((DataMessage[10] == 0) && (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
					{
						CurrentDataNetDeviceInfo.DeviceType = (DeviceTypeEnum)DataMessage[10];
					}
					StageDebug = 3;

					CurrentDataNetDeviceInfo.NetworkID = (ushort) (DataMessage[11] * 256 + DataMessage[12]);
					StageDebug = 4;
					if (DataMessage.Length >= 20)
					{
						byte NewByteIndex = 13;
						UpdateDeviceVersionAndSN(CurrentDataNetDeviceInfo, DataMessage, ref NewByteIndex);
					}
					// A rejected known device stays in the list, but the rest of the processing,
					// including the found event, is skipped.
					if (!CheckIfLoggerIsAllowed(CurrentDataNetDeviceInfo))
					{
						return;
					}
                    WriteToLog(CurrentDataNetDeviceInfo.GetLogInfoStampStr() + " *** ZigBeeDeviceFound (NetworkID = " + CurrentDataNetDeviceInfo.NetworkID.ToString("X4") + ")\n");
					StageDebug = 5;
					if (!CurrentDataNetDeviceInfo.ReceivedStatus)
					{
						CurrentDataNetDeviceInfo.SetInternalSensorsTypes();
					}
					StageDebug = 6;
					if (NewDeviceWasFoundEvent != null)
					{
						NewDeviceWasFoundEvent(this, new DataNetDeviceEventArgs(CurrentDataNetDeviceInfo));
					}
				}
				StageDebug = 7;
				// Every path that reaches this point acknowledges the device and sets its route
				// table.
				SendAckAndSetRouteTableCommand(CurrentDataNetDeviceInfo);
				StageDebug = 8;
				// The connectivity alarm callbacks fire only on the transition from offline to
				// found.
				if (CurrentDataNetDeviceInfo.Offline)
				{
					StageDebug = 9;
					CurrentDataNetDeviceInfo.Offline = false;
					if (SendConnectivityAlarmSMS != null)
					{
						SendConnectivityAlarmSMS(CurrentDataNetDeviceInfo);
					}
					if (SendConnectivityAlarmEMail != null)
					{
						SendConnectivityAlarmEMail(CurrentDataNetDeviceInfo);
					}
				}
				StageDebug = 10;
				CurrentDataNetDeviceInfo.LeftNetwork = false;
				StageDebug = 11;
				CurrentDataNetDeviceInfo.Offline = false;
				StageDebug = 12;
				if (CurrentDataNetDeviceInfo.CommandQueue != null)
				{
					CurrentDataNetDeviceInfo.CommandQueue.DeviceFoundResetQueueState();
				}
				StageDebug = 13;
				// A device that was being deleted but has reported in again goes back to Idle.
				if (CurrentDataNetDeviceInfo.DeviceState == DeviceStateEnum.Deleting)
				{
					CurrentDataNetDeviceInfo.DeviceState = DeviceStateEnum.Idle;
				}
				StageDebug = 14;
				StageDebug = 15;
				// The device is started automatically only when no firmware change is pending,
				// meaning the target equals the current version or is 0 or 1.0.
				if ((CurrentDataNetDeviceInfo.RunDeviceAfterDeviceIsFound == true) && (CurrentDataNetDeviceInfo.StatusRun == false))
				{
					if ((CurrentDataNetDeviceInfo.TargetVersion == CurrentDataNetDeviceInfo.FirmwareVersion) ||
						(CurrentDataNetDeviceInfo.TargetVersion == 0) ||
						(CurrentDataNetDeviceInfo.TargetVersion == 1.0))
					{
							AddCommandToQueue(CreateRunLoggerCommand(CurrentDataNetDeviceInfo));
					}
				}
				StageDebug = 16;
				
				StageDebug = 160;
				// With auto-update on, a newer firmware in the wrapper's list becomes the target
				// version. A lookup failure falls through to the catch block.
				if (SettingsFile.BaseSettings.AutoUpdateCurrentlyUnknownDevices)
				{
					StageDebug = 161;
					if (SettingsFile.BaseSettings.FirmwareWrapper != null)
					{
						StageDebug = 162;
						string DeviceFirmwareName = CurrentDataNetDeviceInfo.FirmwareDeviceName;
						StageDebug = 163;
						if (CurrentDataNetDeviceInfo.FirmwareVersion < SettingsFile.BaseSettings.FirmwareWrapper.DeviceFirmwareList[DeviceFirmwareName].FirmwareVersion)
						{
							StageDebug = 164;
							CurrentDataNetDeviceInfo.TargetVersion = SettingsFile.BaseSettings.FirmwareWrapper.DeviceFirmwareList[DeviceFirmwareName].FirmwareVersion;
							StageDebug = 165;
						}
					}
					StageDebug = 166;
				}

				StageDebug = 17;

				// Status bytes from offset 22 are read only for devices other than the
				// USB-connected one with firmware 2.0 or later; offset 22 is where the 9-byte
				// version block starting at 13 ends. Other devices get a setup or status request
				// in the else branch.
				if ((USBConnectedDeviceInfo != CurrentDataNetDeviceInfo) && 
					(CurrentDataNetDeviceInfo.FirmwareVersion >= 2.0))
				{
					byte NewByteIndex = 22;
					StageDebug = 18;
					// Byte 22 is the logger mode, 23 the reception, 24 the battery level and 25
					// the setup signature; alarm data follows from 26.
					CurrentDataNetDeviceInfo.LoggerMode = DataMessage[NewByteIndex++];
					UpdateLoggerMode(CurrentDataNetDeviceInfo);

					StageDebug = 19;
					// A device that is already running and idle needs no start, so the
					// start-on-discovery request is dropped.
					if (CurrentDataNetDeviceInfo.StatusRun && (CurrentDataNetDeviceInfo.DeviceState == DeviceStateEnum.Idle))
					{
						CurrentDataNetDeviceInfo.RunDeviceAfterDeviceIsFound = false;
					}

					StageDebug = 191;
					CurrentDataNetDeviceInfo.Reception = DataMessage[NewByteIndex++];
                    CurrentDataNetDeviceInfo.BatteryLevel = DataMessage[NewByteIndex++];
					StageDebug = 20;
					// The battery callbacks run on every found message; any decision to alarm is
					// left to them.
					if (SendBatteryAlarmEMail != null)
					{
						SendBatteryAlarmEMail(CurrentDataNetDeviceInfo);
					}
					if (SendBatteryAlarmSMS != null)
					{
						SendBatteryAlarmSMS(CurrentDataNetDeviceInfo);
					}
					StageDebug = 21;
					// A changed or zero signature means the stored setup is out of date. Setup is
					// requested unless a load-data-file command is already queued.
					if ((CurrentDataNetDeviceInfo.SetupSignature != DataMessage[NewByteIndex++]) || (CurrentDataNetDeviceInfo.SetupSignature == 0))
					{
						StageDebug = 22;
						if ((CurrentDataNetDeviceInfo.CommandQueue == null) || ((CurrentDataNetDeviceInfo.CommandQueue != null) && (CurrentDataNetDeviceInfo.CommandQueue.ContainLoadDataFileCommand() == false)))
						{
							StageDebug = 23;
							GetDeviceSetupStatus(CurrentDataNetDeviceInfo);
							StageDebug = 24;
						}
						StageDebug = 25;
						// Skips three bytes without reading them, so a repeater's children table
						// is then read from offset 29.
						NewByteIndex += 3;
						StageDebug = 26;
					}
					else
					{
						StageDebug = 27;
						// With a matching signature, a logger that has no status yet loads its
						// data file; otherwise the status is simply marked as received.
						if (CurrentDataNetDeviceInfo.IsRepeater == false &&!CurrentDataNetDeviceInfo.ReceivedStatus)
						{
							StageDebug = 28;
							LoadDeviceDataFile(CurrentDataNetDeviceInfo);
							StageDebug = 29;
						}
						else
						{
							StageDebug = 30;
							CurrentDataNetDeviceInfo.ReceivedStatus = true;
							StageDebug = 31;
						}
						StageDebug = 32;
						UpdateAlarmStatus(CurrentDataNetDeviceInfo, DataMessage, ref NewByteIndex, DateTime.Now,0);
						StageDebug = 33;
						// A plain logger counts as found toward its parent repeater's refresh
						// progress and is removed from the list of pending children.
						if (!CurrentDataNetDeviceInfo.IsRepeater && !CurrentDataNetDeviceInfo.LoggerRouterMode)
						{
							StageDebug = 34;
							if ((CurrentDataNetDeviceInfo.WaitForDeviceFoundMessage == true) && (CurrentDataNetDeviceInfo.ParentDataNetDeviceInfo != null))
							{
								CurrentDataNetDeviceInfo.ParentDataNetDeviceInfo.NumberOfChildrenThatWereFound++;
								UpdateCurrentRefreshRepeaterIcon();
							}

							CurrentDataNetDeviceInfo.WaitForDeviceFoundMessage = false;
							StageDebug = 35;
							RemoveChildNetworkIDFromList(CurrentDataNetDeviceInfo.NetworkID);
							StageDebug = 36;
						}

						StageDebug = 37;
						StageDebug = 38;
						// Bit 0x80 of the logger mode requests a download; UpdateLoggerMode may
						// already have cleared it. A full download, after archiving the online
						// data, is queued first when configured, and the unsent data is queued in
						// every case.
						if (!CurrentDataNetDeviceInfo.IsRepeater && (CurrentDataNetDeviceInfo.LoggerMode & 0x80) != 0)
						{
							StageDebug = 39;
							if (CurrentDataNetDeviceInfo.DownloadAllDataUponDiscovery)
							{
								CurrentDataNetDeviceInfo.ArchiveOnlineData();
								AddCommandToQueue(CreateDownloadAllDataCommand(CurrentDataNetDeviceInfo));
							}
							
							AddCommandToQueue(CreateDownloadUnsentDataCommand(CurrentDataNetDeviceInfo));

							StageDebug = 40;
						}
						StageDebug = 41;
						// With no command queue, the queue-sent handler is invoked directly so the
						// follow-up processing still runs.
						if (CurrentDataNetDeviceInfo.CommandQueue == null)
						{
							MyDeviceCommandQueueEntitiesList_QueueWasSentEvent(this, new DataNetDeviceEventArgs(CurrentDataNetDeviceInfo));
						}
					}
					StageDebug = 42;
					if (CurrentDataNetDeviceInfo.DeviceIconBox != null)
					{
						StageDebug = 43;
						CurrentDataNetDeviceInfo.DeviceIconBox.UpdateBatteryState(CurrentDataNetDeviceInfo.BatteryLevel, false);
						StageDebug = 44;
						CurrentDataNetDeviceInfo.UpdateAntennaState(CurrentDataNetDeviceInfo.Reception, true);
						StageDebug = 45;
					}
					// Repeaters and loggers in router mode also carry a children table after the
					// status bytes.
					if (CurrentDataNetDeviceInfo.IsRepeater || CurrentDataNetDeviceInfo.LoggerRouterMode)
					{
						StageDebug = 46;
						AnalyzeChildrenTable(CurrentDataNetDeviceInfo, DataMessage, ref NewByteIndex);
						StageDebug = 47;
						if (CurrentDataNetDeviceInfo.ChildrenNetworkIDList.Count > 0)
						{
							StageDebug = 48;
							// The first repeater with children sets the discovery timing. Example:
							// with a wait of 10 s and a timeout of 30 s, status polling starts in
							// 10 s and waiting ends in 40 s.
							if (DiscoveredRepeatersList.Count == 0)
							{
								StageDebug = 49;
								DiscoveryWaitUntilTime = DateTime.Now + WaitTimeToStartAskingStatusFromRepeaters + ChildrenSearchTimeOut;
								StageDebug = 50;
								StartDevicesDiscovery = DateTime.Now + WaitTimeToStartAskingStatusFromRepeaters;
								StageDebug = 51;
							}
							StageDebug = 52;
							// The repeater is added only when the search finds no existing entry,
							// so repeated found messages do not duplicate it.
							if (DiscoveredRepeatersList.Find<DataNetDevice>(tempDataNetDeviceInfo => tempDataNetDeviceInfo == CurrentDataNetDeviceInfo)[0] == null)
							{
								StageDebug = 53;
								DiscoveredRepeatersList.Add(CurrentDataNetDeviceInfo);
								StageDebug = 54;
							}
							StageDebug = 55;
						}
						StageDebug = 56; 
					}
					StageDebug = 57;
				}
				else
				{
					StageDebug = 58;
					// Older firmware or the USB device: setup is requested until a status arrives,
					// after which only status requests are queued.
					if (!CurrentDataNetDeviceInfo.ReceivedStatus)
					{
						StageDebug = 14;
						if ((CurrentDataNetDeviceInfo.CommandQueue == null) || ((CurrentDataNetDeviceInfo.CommandQueue != null) && (CurrentDataNetDeviceInfo.CommandQueue.ContainLoadDataFileCommand() == false)))
						{
							GetDeviceSetupStatus(CurrentDataNetDeviceInfo);
						}
						StageDebug = 15;
					}
					else
					{
						StageDebug = 16;
						AddCommandToQueue(CreateDataLoggerStatusRequestCommand(CurrentDataNetDeviceInfo, false));
					}
					StageDebug = 17;
				}
				CurrentDataNetDeviceInfo.UpdateIconState();
			}
			catch (Exception ex)
			{
				GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator ZigBeeDeviceFoundFunc - " + ex.Message);

				WriteToLog("ERROR DataNetAPI.Coordinator ZigBeeDeviceFoundFunc - " + StageDebug.ToString() + "ZigBeeDeviceFoundFunc \n" + ex.Message + "\n");
				// At stage 17, the log records which of the two references was null instead of
				// showing a message box.
				if (StageDebug == 17)
				{
					if (CurrentDataNetDeviceInfo == null)
					{
						WriteToLog("ERROR DataNetAPI.Coordinator ZigBeeDeviceFoundFunc -   CurrentDataNetDeviceInfo null \n");
					}
					if (USBConnectedDeviceInfo == null)
					{
						WriteToLog("ERROR DataNetAPI.Coordinator ZigBeeDeviceFoundFunc -   USBConnectedDeviceInfo null \n");
					}
				}
				else
				{
					if (SettingsFile.BaseSettings.PrintDEBUGMessages)
					{
						System.Windows.Forms.MessageBox.Show("ERROR " + StageDebug.ToString() + " ZigBeeDeviceFoundFunc\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
					}
				}
			}
		}


		/// <summary>
		/// Progress is found children × 100 ÷ child count; for example, 3 of 4 gives 75. The icon
		/// is then forced to redraw.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void UpdateCurrentRefreshRepeaterIcon()
		{
			if ((CurrentRefreshRepeater != null) && (CurrentRefreshRepeater.ChildrenNetworkIDList != null) && (CurrentRefreshRepeater.DeviceIconBox != null))
			{
				CurrentRefreshRepeater.DeviceIconBox.RefreshChildrenConnectionsProgress = (byte) (CurrentRefreshRepeater.NumberOfChildrenThatWereFound * 100.0 / CurrentRefreshRepeater.ChildrenNetworkIDList.Count);
				CurrentRefreshRepeater.DeviceIconBox.IconImageMustBeUpdated = true;
				CurrentRefreshRepeater.DeviceIconBox.UpdateIcon();
			}
		}

		/// <summary>
		/// Reads up to 24 little-endian 16-bit network IDs (48 bytes) from ByteIndex; for example,
		/// bytes 0x34 0x12 give 0x1234. 0xFFFF marks an empty slot, a duplicate ID is kept once,
		/// and known children get their last-communication time refreshed. The result replaces the
		/// device's child list.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void AnalyzeChildrenTable(DataNetDevice CurrentDataNetDeviceInfo, byte[] ChildrenTableByteArray, ref byte ByteIndex)
		{
			try
			{
				List<UInt16> DeviceChildrenList = new List<UInt16>();
				for (byte i = 0; i < 48; i += 2)
				{
					// The loop always makes 24 passes; once fewer than two bytes remain, the
					// remaining passes neither read nor advance the index.
					if (ByteIndex + 1 < ChildrenTableByteArray.Length)
					{
						UInt16 ChildNetworkID = (UInt16)(ChildrenTableByteArray[ByteIndex + 1] * 256 + ChildrenTableByteArray[ByteIndex]);
						ByteIndex += 2;
						if (ChildNetworkID < 0xFFFF)
						{
							if (DeviceChildrenList.FindIndex(tempNetworkID => tempNetworkID == ChildNetworkID) < 0)
							{
								DeviceChildrenList.Add(ChildNetworkID);
							}

							DataNetDevice CurrentChild = SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(ChildNetworkID);
							if (CurrentChild != null)
							{
								CurrentChild.LastCommunicationTime = DateTime.Now;
							}
							 
						}
					}
				}
				CurrentDataNetDeviceInfo.ChildrenNetworkIDList = DeviceChildrenList;
				PrintChildList(CurrentDataNetDeviceInfo);
			}
			catch (Exception ex)
			{
				GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator AnalyzeChildrenTable - " + ex.Message);
				
				WriteToLog("Error AnalyzeChildrenTable "  + ex.Message + "\n");
			}
		}

		/// <summary>
		/// Logs the child count and each ID in hex, only when debug messages are enabled.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void PrintChildList(DataNetDevice RepeaterDataNetDeviceInfo)
		{
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
                
                string LogStr = RepeaterDataNetDeviceInfo.GetLogInfoStampStr() + " - ChildList(" + RepeaterDataNetDeviceInfo.ChildrenNetworkIDList.Count.ToString() + "): ";
				foreach (UInt16 Child in RepeaterDataNetDeviceInfo.ChildrenNetworkIDList)
				{
					LogStr = LogStr + "0x" + Child.ToString("X4") + ", ";
				}
				LogStr += "\n";
				WriteToLog(LogStr);
			}
		}


		/// <summary>
		/// Reads four BCD bytes, two decimal digits each, most significant first; for example, 0x12
		/// 0x34 0x56 0x78 gives 12345678. The index advances by 4.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private UInt32 DecodeSerialNumber(byte[] SerialNumberArray, ref byte ArrayIndex)
		{
			UInt32 SerialNumber = 0;
			for (int i = ArrayIndex; i < ArrayIndex + 4; i++)
			{
				SerialNumber = (UInt32)((SerialNumber * 100) + ((SerialNumberArray[i] & 0xF0) / 16 * 10) + (SerialNumberArray[i] & 0x0F));
			}
			ArrayIndex += 4;
			return SerialNumber;
		}

		/// <summary>
		/// Decodes the logger-mode bits: 0x01 running, 0x02 router mode (honoured only from
		/// firmware 1.35), 0x04 calibration run, 0x08 TC compensation, 0x20 set for non-Celsius
		/// display, and 0x40 alarm on pre-alarm.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void UpdateLoggerMode (DataNetDevice CurrentDataNetDeviceInfo)
		{
			CurrentDataNetDeviceInfo.StatusRun = Convert.ToBoolean(CurrentDataNetDeviceInfo.LoggerMode & 0x01);
			if (CurrentDataNetDeviceInfo.FirmwareVersion < 1.35)
			{
				CurrentDataNetDeviceInfo.LoggerRouterMode = false;
			}
			else
			{
				CurrentDataNetDeviceInfo.LoggerRouterMode = ((CurrentDataNetDeviceInfo.LoggerMode & 0x02) == 0x02);
			}
			CurrentDataNetDeviceInfo.TCCompensationOn = Convert.ToBoolean(CurrentDataNetDeviceInfo.LoggerMode & 0x08);
			CurrentDataNetDeviceInfo.CalibrationRunMode = Convert.ToBoolean(CurrentDataNetDeviceInfo.LoggerMode & 0x04);
			CurrentDataNetDeviceInfo.ShowTemperatureInCelsius = !Convert.ToBoolean(CurrentDataNetDeviceInfo.LoggerMode & 0x20);
			CurrentDataNetDeviceInfo.IndicateAlarmOnPreAlarm = Convert.ToBoolean(CurrentDataNetDeviceInfo.LoggerMode & 0x40);

			// With no pending upgrade, no status yet, and automatic download on startup off, the
			// download bit is cleared so ZigBeeDeviceFoundFunc queues no download. From firmware
			// 1.25 a cancel-download command is also queued.
			if ((CurrentDataNetDeviceInfo.TargetVersion <= CurrentDataNetDeviceInfo.FirmwareVersion) &&
				(CurrentDataNetDeviceInfo.ReceivedStatus == false) &&
				(SettingsFile.DataNetAPISettings.AutomaticDownloadOnStartup == false))
			{
				if ((CurrentDataNetDeviceInfo.LoggerMode & 0x80) != 0)
				{
					CurrentDataNetDeviceInfo.LoggerMode -= 0x80;
				}
				if (CurrentDataNetDeviceInfo.FirmwareVersion >= 1.25F)
				{
					AddCommandToQueue(CreateCancelDownloadCommand(CurrentDataNetDeviceInfo));
				}
			}
		}

		/// <summary>
		/// Decodes the second mode byte: 0x02 set means cyclic mode, and 0x01 set means anti-tamper
		/// off.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		private void UpdateLoggerMode2(DataNetDevice CurrentDataNetDeviceInfo)
		{
			CurrentDataNetDeviceInfo.CyclicMode = Convert.ToBoolean(CurrentDataNetDeviceInfo.LoggerMode2 & 0x02); 
			CurrentDataNetDeviceInfo.AntiTamperMode = !Convert.ToBoolean(CurrentDataNetDeviceInfo.LoggerMode2 & 0x01); 
		}

		#endregion
	}
}
