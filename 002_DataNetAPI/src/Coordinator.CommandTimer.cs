/*
 * Drives the coordinator's outgoing command queue one step per call. Each call checks that the
 * serial port is open and that a device was found, then asks the queue for its next command. When
 * the queue is neither empty nor waiting on a reply, it logs that command and hands it to the
 * sender method matching its opcode. The InSendCommandsTimer flag keeps overlapping calls from
 * sending at the same time, and a running step number tags any error written to the logs. A small
 * lookup resolves a device address to its entry in the device list held in the API settings.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DataNetBase;
using DataNetBase.Devices;


namespace DataNetAPI
{
    public partial class Coordinator
    {
        /// <summary>
        /// Meant to be called repeatedly; it is hidden from designers and IntelliSense, and it
        /// sends at most one command per call. It returns early without sending when the port is
        /// closed, the device was not found, the queue has no commands, the queue is waiting for an
        /// ACK, received message or full answer, or there is no current command. Exceptions never
        /// leave the method: they are logged and, with PrintDEBUGMessages on, shown in a message
        /// box.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SendCommandsTimerProcess()
        {
            // Step marker set before each stage. The catch block reports its last value, so a
            // logged error such as "(11)" points at the stage that threw, here the log line built
            // from the device's stamp.
            int CatchClauseNumber = 0;

            // Checked outside the try, so an overlapping call returns without touching the flag.
            // Only the call that set it clears it, in the finally block.
            if (InSendCommandsTimer) return;

            try
            {
                // Set inside the try so the finally block resets it on every exit path, including
                // the early returns and any exception below.
                InSendCommandsTimer = true;
                CatchClauseNumber = 1;

                CatchClauseNumber = 2;
                // A closed port ends the call quietly. GetNextCommandInfo is not reached, so the
                // queue is left as it is.
                if (!SerialPortM.IsPortOpen()) return;

                CatchClauseNumber = 3;
                // When auto-connect ended with DeviceWasNotFound, nothing is sent even though the
                // port itself is open.
                if (SerialPortM.ConnectionStatus == AutoConnectStates.DeviceWasNotFound)
                {
                    CatchClauseNumber = 4;
                    InSendCommandsTimer = false;
                    return;
                }

                CatchClauseNumber = 5;
                // Runs before the checks below, which read QueueListState and CurrentCommand after
                // it returns.
                GetNextCommandInfo();

                CatchClauseNumber = 6;
                if (QueueListState == CommandQueueListStateEnum.NoCommands)
                {
                    CatchClauseNumber = 7;
                    InSendCommandsTimer = false;
                    return;
                }


                // While an earlier command still awaits an ACK, a received message or a full
                // answer, this call only logs the state name with a ". " prefix and sends nothing.
                // This keeps a single command in flight.
                if ((QueueListState == CommandQueueListStateEnum.WaitingForACK) ||
                    (QueueListState == CommandQueueListStateEnum.WaitingForReceivedMessage) ||
                    (QueueListState == CommandQueueListStateEnum.WaitingForFullAnswer))
                {
                    CatchClauseNumber = 8;
                    WriteToLog(". " + QueueListState.ToString() + "\n");
                    InSendCommandsTimer = false;
                    return;
                }


                CatchClauseNumber = 9;
                // Guards the uses of CurrentCommand in the log line and the switch below.
                if (CurrentCommand == null)
                {
                    CatchClauseNumber = 10;
                    InSendCommandsTimer = false;
                    return;
                }


                CatchClauseNumber = 11;
                // The cast assumes DataNetDeviceInfo is a GenericDevice. Any other type throws
                // InvalidCastException, which the catch reports with step 11.
                WriteToLog(((GenericDevice)CurrentCommand.DataNetDeviceInfo).GetLogInfoStampStr() + " --- " + CurrentCommand.CommandOpCode.ToString() + "\n");


                CatchClauseNumber = 12;
                // Opcodes with no case here send nothing, and the call still ends normally.
                // Several opcodes share one sender. RunLogger and the MiniDataNet temperature,
                // temperature-humidity and external-sensor logger setups all go through
                // SendDataLoggerSetupCommand. The external-sensor sensor setup shares
                // SendSensorSetupCommand, and ResetDevice and TurnOffDevice share
                // SendBasicCommandByteList.
                switch (CurrentCommand.CommandOpCode)
                {
                    // The only sender in this switch that is called without CurrentCommand as its
                    // argument.
                    case OpCodeEnum.PCHelloMSG:
                        CatchClauseNumber = 13;
                        SendPCHelloMSGCommand();
                        break;

                    case OpCodeEnum.SetupZigBeeDataLogger:
                        CatchClauseNumber = 14;
                        SendDataLoggerSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetupZigBeeDataLoggerSensor:
                        CatchClauseNumber = 15;
                        SendSensorSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.MiniDataNetExternalSensorSensorSetup:
                        CatchClauseNumber = 155;
                        SendSensorSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestZigBeeStatus:
                        CatchClauseNumber = 16;
                        SendDataLoggerStatusRequestCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestZigBeeSensorStatus:
                        CatchClauseNumber = 17;
                        SendSensorStatusRequestCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestCalibrationData:
                        CatchClauseNumber = 18;
                        SendCalibrationDataRequestCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetCalibrationData1:
                        CatchClauseNumber = 19;
                        SendCalibrationData1SetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetCalibrationData2:
                        CatchClauseNumber = 20;
                        SendCalibrationData2SetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetMiniDataNetCalibration:
                        CatchClauseNumber = 19;
                        SendMiniDataNetCalibrationSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestZigBeeBeep:
                        CatchClauseNumber = 21;
                        SendZigBeeBeepCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.DownloadAll:
                        CatchClauseNumber = 22;
                        SendDownloadAllDataCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.DownloadUnsentData:
                        CatchClauseNumber = 23;
                        SendDownloadUnsentDataCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.CancelDownload:
                        CatchClauseNumber = 22;
                        SendCancelDownloadCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetSerialNumber:
                        CatchClauseNumber = 24;
                        SendSetSerialNumberCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.PCResetAlarm:
                        CatchClauseNumber = 25;
                        SendResetAlarmCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.StopLogger:
                        CatchClauseNumber = 26;
                        SendStopLoggerCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RunLogger:
                        CatchClauseNumber = 27;
                        SendDataLoggerSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SaveCalibrationDataAsFactoryDefault:
                        CatchClauseNumber = 28;
                        SendSaveCalibrationDataAsFactoryDefaultCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RestoreFactoryDefaultCalibrationData:
                        CatchClauseNumber = 29;
                        SendRestoreFactoryDefaultCalibrationDataCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.FileUploadPacket:
                        CatchClauseNumber = 30;
                        SendFileUploadPacketCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.StartBootloadProcess:
                        CatchClauseNumber = 31;
                        SendStartBootloadProcessCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.DirectFileUploadPacket:
                        CatchClauseNumber = 32;
                        SendDirectFileUploadPacketCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.DirectStartBootloadProcess:
                        CatchClauseNumber = 33;
                        SendDirectStartBootloadProcessCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.LockUnlockNetwork:
                        CatchClauseNumber = 34;
                        SendLockUnlockNetworkCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestLeaveNetwork:
                        CatchClauseNumber = 35;
                        SendRequestLeaveNetworkCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.FormNewNetwork:
                        CatchClauseNumber = 36;
                        SendFormNewNetworkCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RefreshNetworkRoutingTables:
                        CatchClauseNumber = 37;
                        SendRefreshNetworkRoutingTablesCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetCoordinatorSerialNumber:
                        CatchClauseNumber = 38;
                        SendSetCoordinatorSerialNumberCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SendErrorDebugMessageFF:
                        CatchClauseNumber = 388;
                        SendDebugCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup:
                        CatchClauseNumber = 39;
                        SendDataLoggerSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.MiniDataNetStartSignalTest:
                        CatchClauseNumber = 40;
                        SendMiniDataNetStartSignalTestCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.MiniDataNetTemperatureSensorSetup:
                        CatchClauseNumber = 42;
                        SendDataLoggerSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.MiniDataNetExternalSensorLoggerSetup:
                        CatchClauseNumber = 42;
                        SendDataLoggerSetupCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.StartStackBootloadProcess:
                        CatchClauseNumber = 43;
                        SendStartStackBootloadProcessCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.DirectStartStackBootloadProcess:
                        CatchClauseNumber = 44;
                        SendDirectStartStackBootloadProcessCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.EnableDisableLoggerRouterMode:
                        CatchClauseNumber = 45;
                        SendEnableDisableLoggerRouterModeCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.ExternalAlarmStatus:
                        CatchClauseNumber = 46;
                        SendExternalAlarmStatusCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.AskChildrenForDeviceFound:
                        CatchClauseNumber = 47;
                        SendAskChildrenForDeviceFoundCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.AskRepeaterForChildrenTable:
                        CatchClauseNumber = 48;
                        SendAskRepeaterForChildrenTableCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.ResetDevice:
                        CatchClauseNumber = 49;
                        SendBasicCommandByteList(CurrentCommand);
                        break;

                    case OpCodeEnum.TurnOffDevice:
                        CatchClauseNumber = 50;
                        SendBasicCommandByteList(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestRepeaterTransmissionLevelTest:
                        CatchClauseNumber = 51;
                        SendRequestRepeaterTransmissionLevelTestCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.ChangeDeviceType:
                        CatchClauseNumber = 45;
                        SendChangeDeviceTypeCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetDNSAddressPort:
                        CatchClauseNumber = 46;
                        SendSetDNSAddressPortCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.KeepGSMConnectionAlive:
                        CatchClauseNumber = 47;
                        SendKeepGSMConnectionAliveCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.SetGSMContactInformation:
                        CatchClauseNumber = 48;
                        SendSetGSMContactInformationCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestGSMContactInformation:
                        CatchClauseNumber = 49;
                        SendRequestGSMContactInformationCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.RequestDNSAddressPort:
                        CatchClauseNumber = 50;
                        SendRequestDNSAddressPortCommand(CurrentCommand);
                        break;

                    case OpCodeEnum.ExtraDeveloppingActions:
                        CatchClauseNumber = 51;
                        SendExtraDeveloppingActionsCommand(CurrentCommand);
                        break;
                }

                CatchClauseNumber = 39;
                return;
            }
            catch (Exception ex)
            {
                // Each error is written to two logs: the static GenericDevice log with the method
                // name, and the coordinator log with the step number. The exception is not
                // rethrown, so the next call runs as usual.
                GenericDevice.WriteToLog("ERROR DataNetAPI.Coordinator SendCommandsTimerProcess - " + ex.Message);
                WriteToLog("ERROR SendCommandsTimerProcess (" + CatchClauseNumber.ToString() + ")\n" + ex.Message + "\n");
                // MessageBox.Show is modal, so with PrintDEBUGMessages on this call waits here
                // until the box is dismissed. InSendCommandsTimer stays set until then, and
                // overlapping calls return at the guard.
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    MessageBox.Show("ERROR SendCommandsTimerProcess (" + CatchClauseNumber.ToString() + ")\n" + ex.Message, SettingsFile.BaseSettings.ProductName);
            }
            finally
            {
                // Clears the guard on every exit from the try, including the returns at the port,
                // connection and queue checks and after a caught exception.
                InSendCommandsTimer = false;
            }
        }

        /// <summary>
        /// Looks up a device by its 64-bit address in the API settings' device list and relies
        /// entirely on FindDevice. The result for an unknown address is whatever FindDevice
        /// returns.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataNetDevice GetZigBeeDevice(UInt64 DeviceAddress)
        {
            return SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.FindDevice(DeviceAddress);
        }
    }
}
