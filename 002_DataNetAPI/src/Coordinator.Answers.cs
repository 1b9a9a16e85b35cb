/*
 * Handles frames that arrive from the USB-connected device and the answer callbacks for the
 * coordinator. AnalyzeArrivedData reads the opcode from byte 1 of each received frame and sends it
 * to a handler, sending an ack first for some opcodes. The answer callbacks clear the device's
 * offline flag, tell the shared command-queue list what arrived, then call
 * SendCommandsTimerProcess so queued commands keep moving. GetDeviceSetupStatus and
 * ResetCalibration build ordered command sequences through AddCommandToQueue. Smaller helpers
 * write hex dumps to the log, decode a packed four-byte timestamp and append to a maintenance log
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using DataNetBase.Settings;

namespace DataNetAPI;

public partial class Coordinator
{
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void RemoveChildNetworkIDFromList(ushort NetworkID)
	{
		_ = DiscoveredChildrenNetworkIDList.Count;
		// Find returns the first entry whose NetworkID matches, and one Remove call takes out at
		// most one entry, so any later entries with the same ID stay in the list.
		DiscoveredChildInformation item = DiscoveredChildrenNetworkIDList.Find((DiscoveredChildInformation tempDiscoveredChildInfo) => tempDiscoveredChildInfo.NetworkID == NetworkID);
		DiscoveredChildrenNetworkIDList.Remove(item);
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void DataFileWasLoaded(DataNetDevice CurrentDataNetDeviceInfo)
	{
		// Only the shared command-queue list reacts to the data file load; no coordinator state
		// changes here.
		MyDeviceCommandQueueEntitiesList.DataFileWasLoaded(CurrentDataNetDeviceInfo);
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void AnswerReceived(DataNetDevice CurrentDataNetDeviceInfo)
	{
		// Any full answer shows the device is reachable, so the offline flag and icon are updated
		// before the queue is told. SendCommandsTimerProcess is then run directly, so queued
		// commands are processed right after the answer.
		CurrentDataNetDeviceInfo.Offline = false;
		CurrentDataNetDeviceInfo.UpdateIconState();
		WriteToLog(CurrentDataNetDeviceInfo.GetLogInfoStampStr() + " *** FullAnswerWasReceived !!!\n");
		MyDeviceCommandQueueEntitiesList.FullAnswerWasReceived(CurrentDataNetDeviceInfo);
		SendCommandsTimerProcess();
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void FirmwarePacketWasReceived(DataNetDevice CurrentDataNetDeviceInfo, int MemoryAddress)
	{
		CurrentDataNetDeviceInfo.Offline = false;
		CurrentDataNetDeviceInfo.UpdateIconState();
		// Same sequence as AnswerReceived, except that the queue overload also gets MemoryAddress.
		// The log text is identical, so the log does not tell firmware packets apart from other
		// answers.
		WriteToLog(CurrentDataNetDeviceInfo.GetLogInfoStampStr() + " *** FullAnswerWasReceived !!!\n");
		MyDeviceCommandQueueEntitiesList.FullAnswerWasReceived(CurrentDataNetDeviceInfo, MemoryAddress);
		SendCommandsTimerProcess();
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void DownloadDataPacketWasReceived(DataNetDevice CurrentDataNetDeviceInfo, bool LastPacket)
	{
		// The device is marked online even when it has no command queue or its current command is
		// not DownloadUnsentData; in those cases the packet only refreshes the online state.
		CurrentDataNetDeviceInfo.Offline = false;
		CurrentDataNetDeviceInfo.UpdateIconState();
		if (CurrentDataNetDeviceInfo.CommandQueue == null)
		{
			return;
		}
		CommandParameters currentCommand = CurrentDataNetDeviceInfo.CommandQueue.GetCurrentCommand();
		if (currentCommand != null && currentCommand.CommandOpCode == OpCodeEnum.DownloadUnsentData)
		{
			WriteToLog(CurrentDataNetDeviceInfo.GetLogInfoStampStr() + " *** DownloadDataPacketWasReceived !!!  LastPacket = " + LastPacket + "\n");
			// Only the final packet clears DownloadAllDataUponDiscovery; intermediate packets
			// leave it as it was.
			if (LastPacket)
			{
				CurrentDataNetDeviceInfo.DownloadAllDataUponDiscovery = false;
			}
			MyDeviceCommandQueueEntitiesList.DownloadDataPacketWasReceived(CurrentDataNetDeviceInfo, LastPacket);
			SendCommandsTimerProcess();
		}
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void GetDeviceSetupStatus(DataNetDevice CurrentDataNetDeviceInfo)
	{
		try
		{
			// In production mode, a logger or sensor device without a real serial number gets no
			// setup commands at all. Repeaters and the coordinator are never skipped by this
			// check.
			if (SettingsFile.BaseSettings.ProductionMode && CurrentDataNetDeviceInfo != null && CurrentDataNetDeviceInfo.IsMissingOrDefaultSerialNumber && !CurrentDataNetDeviceInfo.IsRepeaterOrCoordinator())
			{
				WriteToLog(CurrentDataNetDeviceInfo.GetLogInfoStampStr() + " *** GetDeviceSetupStatus skipped (production, no serial yet)\n");
				return;
			}
			WriteToLog(CurrentDataNetDeviceInfo.GetLogInfoStampStr() + " *** GetDeviceSetupStatus\n");
			// The logger status request is always queued first. The rest follow in a fixed order:
			// sensor status, calibration, load from file, then GSM requests.
			AddCommandToQueue(CreateDataLoggerStatusRequestCommand(CurrentDataNetDeviceInfo, false));
			// For the 910/920 family, SensorInfoList slots 2 to 5 map to sensor indexes 0 to 3
			// (index = slot minus 2). For example, if only slot 4 exists, one request is queued,
			// with index 2.
			if (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 || CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 || CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA || CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA || CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910 || CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
			{
				if (CurrentDataNetDeviceInfo.SensorInfoList[2].SensorExists)
				{
					AddCommandToQueue(CreateSensorStatusRequestCommand(CurrentDataNetDeviceInfo, 0));
				}
				if (CurrentDataNetDeviceInfo.SensorInfoList[3].SensorExists)
				{
					AddCommandToQueue(CreateSensorStatusRequestCommand(CurrentDataNetDeviceInfo, 1));
				}
				if (CurrentDataNetDeviceInfo.SensorInfoList[4].SensorExists)
				{
					AddCommandToQueue(CreateSensorStatusRequestCommand(CurrentDataNetDeviceInfo, 2));
				}
				if (CurrentDataNetDeviceInfo.SensorInfoList[5].SensorExists)
				{
					AddCommandToQueue(CreateSensorStatusRequestCommand(CurrentDataNetDeviceInfo, 3));
				}
				// Calibration blocks 1 and 2 are requested only when the USB-connected device is
				// not itself a DNL910/920 or PA logger. If USBConnectedDeviceInfo is null, neither
				// block is requested.
				if (USBConnectedDeviceInfo != null && USBConnectedDeviceInfo.DeviceType != DeviceTypeEnum.DNL910 && USBConnectedDeviceInfo.DeviceType != DeviceTypeEnum.DNL920 && USBConnectedDeviceInfo.DeviceType != DeviceTypeEnum.DNL910PA && USBConnectedDeviceInfo.DeviceType != DeviceTypeEnum.DNL920PA)
				{
					AddCommandToQueue(CreateCalibrationDataRequestCommand(CurrentDataNetDeviceInfo, 1));
					AddCommandToQueue(CreateCalibrationDataRequestCommand(CurrentDataNetDeviceInfo, 2));
				}
			}
			else if (CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.Coordinator && CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNR800 && CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL808 && CurrentDataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL804)
			{
				// Every other type except Coordinator, DNR800, DNL808 and DNL804 gets a request
				// for calibration block 1 only.
				AddCommandToQueue(CreateCalibrationDataRequestCommand(CurrentDataNetDeviceInfo, 1));
			}
			if (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
			{
				// A DNL804 gets one sensor status request for index 0 instead of a calibration
				// request.
				AddCommandToQueue(CreateSensorStatusRequestCommand(CurrentDataNetDeviceInfo, 0));
			}
			if (!CurrentDataNetDeviceInfo.IsRepeater)
			{
				// Every device whose IsRepeater is false gets a load-from-file command, queued
				// after the status and calibration requests.
				AddCommandToQueue(CreateLoadDataFromFileCommand(CurrentDataNetDeviceInfo));
			}
			// GSM support is read through the GenericDevice cast; for such devices the DNS
			// address/port and contact information requests go last.
			if (((GenericDevice)CurrentDataNetDeviceInfo).GSMSupported)
			{
				AddCommandToQueue(CreateRequestDNSAddressPortCommand(CurrentDataNetDeviceInfo));
				AddCommandToQueue(CreateRequestGSMContactInformationCommand(CurrentDataNetDeviceInfo));
			}
		}
		catch (Exception ex)
		{
			// The error goes to both the GenericDevice log and the coordinator log. A message box
			// appears only when PrintDEBUGMessages is on. Commands queued before the exception
			// stay in the queue.
			GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator GetDeviceSetupStatus - " + ex.Message);
			WriteToLog("ERROR GetDeviceSetupStatus \n" + ex.Message + "\n");
			if (SettingsFile.BaseSettings.PrintDEBUGMessages)
			{
				MessageBox.Show("ERROR GetDeviceSetupStatus\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
			}
		}
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public APIResult ResetCalibration(DataNetDevice DataNetDeviceInfo)
	{
		// A null device, a repeater or coordinator, or an offline device all give the same OffLine
		// result, and nothing is queued.
		if (DataNetDeviceInfo != null && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline)
		{
			// The reset values are whatever the parameterless CalibrationParameters constructor
			// gives. The same four-entry list is written to every block.
			List<CalibrationParameters> list = new List<CalibrationParameters>();
			for (short num = 0; num < 4; num++)
			{
				list.Add(new CalibrationParameters());
			}
			if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
			{
				// Both blocks are written first and then requested again, so the device's stored
				// values are read back after the reset.
				AddCommandToQueue(CreateCalibrationDataSetupCommand(DataNetDeviceInfo, list, 1));
				AddCommandToQueue(CreateCalibrationDataSetupCommand(DataNetDeviceInfo, list, 2));
				AddCommandToQueue(CreateCalibrationDataRequestCommand(DataNetDeviceInfo, 1));
				AddCommandToQueue(CreateCalibrationDataRequestCommand(DataNetDeviceInfo, 2));
			}
			else
			{
				// Other types get a single mini-calibration setup with the same four entries,
				// followed by a read-back of block 1. OK means the commands were queued, not that
				// the device accepted them.
				AddCommandToQueue(CreateMiniDataNetCalibrationSetupCommand(DataNetDeviceInfo, list));
				AddCommandToQueue(CreateCalibrationDataRequestCommand(DataNetDeviceInfo, 1));
			}
			return APIResult.OK;
		}
		return APIResult.OffLine;
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private string ArrayToHEXString(byte[] CommandByteArray)
	{
		// Each byte becomes two uppercase hex digits plus a space; for example, {0x0A, 0xFF} gives
		// "0A FF ". An empty array gives an empty string.
		string text = "";
		for (int i = 0; i < CommandByteArray.Length; i++)
		{
			text = text + CommandByteArray[i].ToString("X2") + " ";
		}
		return text;
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void PrintSentCommandToBuffer(byte[] CommandByteArray, string title)
	{
		// The dump is built and logged only when PrintDEBUGMessages is on; otherwise the method
		// returns at once.
		if (!SettingsFile.BaseSettings.PrintDEBUGMessages)
		{
			return;
		}
		string text = "";
		for (int i = 0; i < CommandByteArray.Length; i++)
		{
			text = text + CommandByteArray[i].ToString("X2") + " ";
		}
		text = title + ": " + text + "\n";
		WriteToLog(text);
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void PrintSentCommandWithoutOpCodeChecksum(byte[] CommandByteArray, string title)
	{
		if (!SettingsFile.BaseSettings.PrintDEBUGMessages)
		{
			return;
		}
		string text = "";
		// Bytes 0 and 1 and the last byte are left out. For example, a 6-byte frame logs bytes 2
		// to 4, and a frame of 3 bytes or fewer logs only the title.
		for (int i = 2; i < CommandByteArray.Length - 1; i++)
		{
			text = text + CommandByteArray[i].ToString("X2") + " ";
		}
		text = title + ": " + text + "\n";
		WriteToLog(text);
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void PrintArrayToLog(byte[] ByteArray, int StartIndex, int Length, string title)
	{
		// Nothing is logged when the requested range runs past the end of the array. For example,
		// StartIndex 4 with Length 3 needs at least 7 bytes.
		if (SettingsFile.BaseSettings.PrintDEBUGMessages && StartIndex + Length <= ByteArray.Length)
		{
			string text = "";
			for (int i = StartIndex; i < StartIndex + Length; i++)
			{
				text = text + ByteArray[i].ToString("X2") + " ";
			}
			text = title + ": " + text + "\n";
			WriteToLog(text);
		}
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void PrintSentCommandToBuffer(List<byte> CommandByteList, string title)
	{
		// List overload of the array dump above, with the same format and the same debug switch.
		if (!SettingsFile.BaseSettings.PrintDEBUGMessages)
		{
			return;
		}
		string text = "";
		for (int i = 0; i < CommandByteList.Count; i++)
		{
			text = text + CommandByteList[i].ToString("X2") + " ";
		}
		text = title + ": " + text + "\n";
		WriteToLog(text);
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool ChangeExternalAlarmStatus(bool NewAlarmStateOn)
	{
		// The alarm command is queued only when the connected device is a ZigBeeCoordinator. True
		// means it was queued, false means nothing was sent.
		if (USBConnectedDeviceInfo != null && USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
		{
			AddCommandToQueue(CreateExternalAlarmStatusCommand(NewAlarmStateOn));
			return true;
		}
		return false;
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool Hex2DateTime(byte b1, byte b2, byte b3, byte b4, out DateTime RealDateTime)
	{
		try
		{
			// The four bytes pack the fields as 6 bits of year offset, 4 of month, 5 of day, 5 of
			// hour, 6 of minute and 6 of second, with fields crossing byte boundaries. For
			// example, with b2 bit 0 clear, b3 = 0xA7 and b4 = 0x8F give hour 10, minute 7*4+2 =
			// 30 and second 15.
			int year = 2000 + b1 / 4;
			int num = (b1 & 3) * 4 + b2 / 64;
			int num2 = (b2 & 0x3E) / 2;
			int num3 = (b2 & 1) * 16 + (b3 & 0xF0) / 16;
			int num4 = (b3 & 0xF) * 4 + b4 / 64;
			int num5 = b4 & 0x3F;
			// Out-of-range fields are replaced: month and day with 1, and hour, minute and second
			// with 0. A day that fits 1..31 but passes the end of its month makes the DateTime
			// constructor throw, which goes to the catch below.
			if (num > 12 || num < 1)
			{
				num = 1;
			}
			if (num2 > 31 || num2 < 1)
			{
				num2 = 1;
			}
			if (num3 > 24 || num3 < 0)
			{
				num3 = 0;
			}
			if (num4 > 60 || num4 < 0)
			{
				num4 = 0;
			}
			if (num5 > 60 || num5 < 0)
			{
				num5 = 0;
			}
			RealDateTime = new DateTime(year, num, num2, num3, num4, num5);
			return true;
		}
		catch (Exception ex)
		{
			GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator Hex2DateTime - " + ex.Message);
			WriteToLog("ERROR Hex2DateTime \n" + ex.Message + "\n");
			// On failure the out value is a fixed fallback and false is returned, so callers must
			// check the return value rather than the out value.
			RealDateTime = new DateTime(2000, 1, 1, 1, 1, 1);
			return false;
		}
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void SaveMaintenanceLog(string MaintenanceLogString)
	{
		// Each entry starts with the time of day to the millisecond and ends with CRLF.
		MaintenanceLogString = DateTime.Now.ToString("HH:mm:ss.fff") + " " + MaintenanceLogString + "\r\n";
		// The first call on this instance picks a file name from AllUsersPath and the current
		// time, and puts a header (product name, the MSG699 text and the assembly version) before
		// the entry. Later calls append to that same file.
		if (MaintenanceLogFileInfo == null)
		{
			MaintenanceLogFileName = SettingsFile.AllUsersPath + "\\MaintenanceLog " + DateTime.Now.ToString("dd.MM.yy HH.mm.ss") + ".txt";
			MaintenanceLogFileInfo = new FileInfo(MaintenanceLogFileName);
			MaintenanceLogString = SettingsFile.BaseSettings.ProductName + SettingsFile.BaseSettings.GetString("MSG699") + Assembly.GetExecutingAssembly().GetName().Version?.ToString() + "\r\n\r\n" + MaintenanceLogString;
		}
		FileStream fileStream;
		if (!MaintenanceLogFileInfo.Exists)
		{
			// FileInfo caches its Exists state, so a new FileInfo is made after Create; otherwise
			// the next call would see Exists as false and create the file again.
			fileStream = MaintenanceLogFileInfo.Create();
			MaintenanceLogFileInfo = new FileInfo(MaintenanceLogFileName);
		}
		else
		{
			fileStream = MaintenanceLogFileInfo.OpenWrite();
		}
		int num = MaintenanceLogString.Length;
		// Each UTF-16 character is cast to one byte, so only its low 8 bits are written.
		byte[] array = new byte[MaintenanceLogString.Length];
		for (int i = 0; i < num; i++)
		{
			array[i] = (byte)MaintenanceLogString[i];
		}
		// OpenWrite places the position at the start of the file, so seeking to the end is what
		// makes this an append rather than an overwrite.
		fileStream.Seek(0L, SeekOrigin.End);
		fileStream.Write(array, 0, num);
		fileStream.Close();
	}

	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	private void AnalyzeArrivedData(object sender, DataReceivedEventArgs e)
	{
		OpCodeEnum opCodeEnum = OpCodeEnum.AckMSG;
		try
		{
			// Byte 1 of the frame holds the opcode; byte 0 is not inspected here.
			opCodeEnum = (OpCodeEnum)e.DataReceived[1];
			// CoordinatorEcho is left out of the general dump because its own case below logs a
			// shorter dump.
			if (SettingsFile.BaseSettings.PrintDEBUGMessages && opCodeEnum != OpCodeEnum.CoordinatorEcho)
			{
				PrintSentCommandToBuffer(e.DataReceived, "@@@Device->PC " + opCodeEnum);
			}
			// Until a USB device is known, only the device hello, coordinator hello and
			// good-morning frames are handled; every other frame is logged and dropped.
			if (USBConnectedDeviceInfo == null && opCodeEnum != OpCodeEnum.DeviceHelloMSG && opCodeEnum != OpCodeEnum.CoordinatorHelloMSG && opCodeEnum != OpCodeEnum.LoggerRepeaterGoodMorning)
			{
				WriteToLog("-------- AnalyzeArrivedData -------- USBConnectedDeviceInfo == null\n");
				return;
			}
			switch (opCodeEnum)
			{
			case OpCodeEnum.DeviceHelloMSG:
				DeviceHelloMSGFunc(e.DataReceived);
				break;
			case OpCodeEnum.DeviceTurnsOffMSG:
				DeviceTurnsOffMSGFunc();
				break;
			case OpCodeEnum.CoordinatorHelloMSG:
				CoordinatorHelloMSGFunc(e.DataReceived);
				break;
			case OpCodeEnum.LoggerRepeaterGoodMorning:
				LoggerRepeaterGoodMorningMSGFunc(e.DataReceived);
				break;
			case OpCodeEnum.CoordinatorOnStrikeMSG:
				// On a strike message the log entry is optional, the event is raised, the ack wait
				// is reset and a PC hello is queued, in that order.
				if (SettingsFile.BaseSettings.StrikeLog)
				{
					SaveMaintenanceLog("CoordinatorOnStrikeMSG");
				}
				if (CoordinatorStrikeEvent != null)
				{
					CoordinatorStrikeEvent(this, new EventArgs());
				}
				MyDeviceCommandQueueEntitiesList.ResetWaitingForAck();
				AddCommandToQueue(CreatePCHelloMSGCommand());
				break;
			case OpCodeEnum.RepeaterTransmissionLevelTestReply:
				ZigBeeRepeaterTransmissionLevelTestReplyFunc(e.DataReceived);
				break;
			case OpCodeEnum.SendErrorDebugMessageFA:
				ZigBeePrintErrorDebugMessage(e.DataReceived, " - FA - ");
				break;
			case OpCodeEnum.SendErrorDebugMessageFB:
				ZigBeePrintFWEventLog(e.DataReceived, " - FB - ");
				break;
			case OpCodeEnum.SendErrorDebugMessageFC:
				ZigBeePrintFWEventLog(e.DataReceived, " - FC - ");
				break;
			case OpCodeEnum.SendErrorDebugMessageFD:
				ZigBeePrintErrorDebugMessage(e.DataReceived, " - FD - ");
				break;
			case OpCodeEnum.SendErrorDebugMessageFE:
				ZigBeePrintFWEventLog(e.DataReceived, " - FE - ");
				break;
			case OpCodeEnum.SendErrorDebugMessageFF:
				ZigBeePrintErrorDebugMessage(e.DataReceived, " - FF - ");
				break;
			case OpCodeEnum.DebugMSG1:
				DebugMSG1Func(e.DataReceived);
				break;
			case OpCodeEnum.DebugMSG2:
				DebugMSG2Func(e.DataReceived);
				break;
			case OpCodeEnum.DebugMSG3:
				DebugMSG3Func(e.DataReceived);
				break;
			case OpCodeEnum.DebugMSG4:
				DebugMSG4Func(e.DataReceived);
				break;
			case OpCodeEnum.DebugMSG5:
				DebugMSG4Func(e.DataReceived);
				break;
			case OpCodeEnum.LoggerClockError:
				PrintSentCommandWithoutOpCodeChecksum(e.DataReceived, "LoggerClockError");
				break;
			case OpCodeEnum.LoggerWriteToMemoryError:
				PrintSentCommandWithoutOpCodeChecksum(e.DataReceived, "LoggerWriteToMemoryError");
				break;
			case OpCodeEnum.ReceiverInitiatesReset:
				WriteToLog("ReceiverInitiatesReset");
				if (SettingsFile.BaseSettings.ProductionMode)
				{
					MessageBox.Show("ReceiverInitiatesReset", SettingsFile.BaseSettings.ProductName);
				}
				break;
			case OpCodeEnum.DebugUnexpectedACKMSG:
				PrintSentCommandWithoutOpCodeChecksum(e.DataReceived, "DebugUnexpectedACKMSG");
				break;
			case OpCodeEnum.CoordinatorEcho:
				if (SettingsFile.BaseSettings.PrintDEBUGMessages)
				{
					PrintSentCommandWithoutOpCodeChecksum(e.DataReceived, "@@@Device->PC CoordinatorEcho");
				}
				break;
			case OpCodeEnum.CoordinatorSendsTheMessageThatDidntReceivedAck:
				PrintSentCommandWithoutOpCodeChecksum(e.DataReceived, "CoordinatorSendsTheMessageThatDidntReceivedAck");
				break;
			case OpCodeEnum.ZigBeeDeviceFound:
				ZigBeeDeviceFoundFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeReceivedMSG:
				// The ack goes out before the message is processed. The network up, down and
				// failed opcodes only get an ack.
				SendAck();
				ZigBeeReceivedMSGFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeNetworkUp:
				SendAck();
				break;
			case OpCodeEnum.ZigBeeNetworkDown:
				SendAck();
				break;
			case OpCodeEnum.ZigBeeNetworkFailed:
				SendAck();
				break;
			case OpCodeEnum.AckMSG:
			{
				// For the 910/920 family and the Coordinator, byte 2 of the ack is copied into
				// index 4 of the instance's DataReceived buffer, not the event's array, and that
				// buffer is then processed as a received message.
				AckMSGFunc(e.DataReceived);
				if (USBConnectedDeviceInfo != null && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB910 || USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB920 || USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 || USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 || USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA || USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA || USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.Coordinator))
				{
					DataReceived[4] = e.DataReceived[2];
					ZigBeeReceivedMSGFunc(DataReceived);
				}
				else if (USBConnectedDeviceInfo != null && USBConnectedDeviceInfo.GSMSupported)
				{
					// For GSM devices, an ack counts as a keep-alive status only while
					// KeepGSMConnectionAlive is the current command.
					CommandParameters currentCommand = USBConnectedDeviceInfo.CommandQueue.GetCurrentCommand();
					if (currentCommand != null && currentCommand.CommandOpCode == OpCodeEnum.KeepGSMConnectionAlive)
					{
						GSMKeepAliveStatusFunc();
					}
				}
				break;
			}
			case OpCodeEnum.ZigBeeDataLoggerStatus:
				ZigBeeDataLoggerStatusFunc(e.DataReceived);
				break;
			case OpCodeEnum.MiniDataNetExternalSensorLoggerStatus:
				ZigBeeDataLoggerStatusFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeDataLoggerSensorStatus:
				ZigBeeSensorStatusFunc(e.DataReceived);
				break;
			case OpCodeEnum.MiniDataNetExternalSensorSensorStatus:
				ZigBeeSensorStatusFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeOnlineData:
			{
				DataNetDevice dataNetDevice = ZigBeeOnlineDataFunc(e.DataReceived);
				break;
			}
			case OpCodeEnum.ZigBeeCalibrationData1:
				ZigBeeCalibrationData1Func(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeCalibrationData2:
				ZigBeeCalibrationData2Func(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeMarkDeviceOnScreen:
				ZigBeeMarkDeviceOnScreenFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeBatteryLevelChanged:
				ZigBeeBatteryLevelChangedFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeOutputStatusChanged:
				ZigBeeOutputStatusChangedFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeResetAlarm:
				ZigBeeResetAlarmFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeAlarmStatusChange:
				ZigBeeAlarmStatusChangeFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeTurnOff:
				ZigBeeTurnOffFunc(e.DataReceived);
				break;
			case OpCodeEnum.ZigBeeFinishedDownloading:
			{
				// The frame is parsed like online data. If no device is found, nothing else
				// happens.
				DataNetDevice dataNetDevice = ZigBeeOnlineDataFunc(e.DataReceived);
				if (dataNetDevice == null)
				{
					break;
				}
				WriteToLog(dataNetDevice.GetLogInfoStampStr() + " *** ZigBeeFinishedDownloadingFunc - FINISH DOWNLOADING !!!\n");
				// Bit 7 of LoggerMode is cleared on completion; for example, 0x83 becomes 0x03.
				if ((dataNetDevice.LoggerMode & 0x80) != 0)
				{
					dataNetDevice.LoggerMode -= 128;
				}
				// Completion counts as the last download packet, so DownloadAllDataUponDiscovery
				// is cleared and the queue moves on.
				DownloadDataPacketWasReceived(dataNetDevice, LastPacket: true);
				// The alarm check is raised only when a download start time was recorded, meaning
				// DownloadStartTime is not DateTime.MinValue.
				if (CheckDownloadedDataForAlarmEvent != null && dataNetDevice.DownloadStartTime != DateTime.MinValue)
				{
					CheckDownloadedDataForAlarmEvent!(this, new GenericLoggerEventArgs(dataNetDevice));
				}
				// A device in DoubleWatchdog state is set back to Normal once its download
				// finishes.
				if (dataNetDevice.DeviceState == DeviceStateEnum.DoubleWatchdog)
				{
					dataNetDevice.DeviceState = DeviceStateEnum.Normal;
				}
				break;
			}
			case OpCodeEnum.ZigBeeDownloadData:
			{
				// Each intermediate download frame is parsed first, then counted as a packet that
				// is not the last.
				DataNetDevice dataNetDevice = ZigBeeOnlineDataFunc(e.DataReceived);
				if (dataNetDevice != null)
				{
					DownloadDataPacketWasReceived(dataNetDevice, LastPacket: false);
				}
				break;
			}
			case OpCodeEnum.ZigBeeDeviceAskForDataDownload:
				ZigBeeDeviceAskForDataDownloadFunc(e.DataReceived);
				break;
			case OpCodeEnum.NetworkParameters:
				SendAck();
				NetworkParametersFunc(e.DataReceived);
				break;
			case OpCodeEnum.NetworkCounters:
				SendAck();
				NetworkCountersFunc(e.DataReceived);
				break;
			case OpCodeEnum.NotifyLeaveNetwork:
				DeviceLeavesNetwork(e.DataReceived);
				break;
			case OpCodeEnum.IncomingRouteTable:
				SendAck();
				ZigBeeIncomingRouteTable(e.DataReceived);
				break;
			case OpCodeEnum.PacketWasProcessed:
				ZigBeePacketWasProcessedFunc(e.DataReceived);
				break;
			case OpCodeEnum.DirectPacketWasProcessed:
				SendAck();
				ZigBeeDirectPacketWasProcessedFunc(e.DataReceived);
				break;
			case OpCodeEnum.SignalLevelRequest:
				SignalLevelRequestFunc(e.DataReceived);
				break;
			case OpCodeEnum.MiniDataNetTemperatureHumiditySensorStatus:
				ZigBeeDataLoggerStatusFunc(e.DataReceived);
				break;
			case OpCodeEnum.MiniDataNetCalibration:
				ZigBeeMiniDataNetCalibrationDataFunc(e.DataReceived);
				break;
			case OpCodeEnum.MiniDataNetTemperatureSensorStatus:
				ZigBeeDataLoggerStatusFunc(e.DataReceived);
				break;
			case OpCodeEnum.CoordinatorAsksForClock:
				SendClockMessage();
				break;
			case OpCodeEnum.IncomingChildrenTable:
				ZigBeeIncomingChildrenTableFunc(e.DataReceived);
				break;
			case OpCodeEnum.GSMKeepAliveStatus:
				GSMKeepAliveStatusFunc();
				break;
			case OpCodeEnum.GSMContactInformation:
				GSMContactInformationFunc(e.DataReceived);
				break;
			case OpCodeEnum.GSMDNSAddressPort:
				GSMDNSAddressPortFunc(e.DataReceived);
				break;
			// Any opcode without a case here gets a NACK. C# matches the three cases written after
			// default no matter where they appear, and those cases do nothing.
			default:
				SerialPortM.SendNACKOpCode();
				break;
			case OpCodeEnum.NackMSGCheckSumError:
			case OpCodeEnum.NackMSGOpCodeError:
			case OpCodeEnum.DebugByteOverloadMSG:
				break;
			}
		}
		catch (Exception ex)
		{
			// An exception stops processing of this frame and is only logged. An ack already sent
			// before the handler failed stays sent.
			GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator AnalyzeArrivedData - " + ex.Message);
			WriteToLog("ERROR AnalyzeArrivedData \n" + ex.Message + "\n");
		}
	}
}
