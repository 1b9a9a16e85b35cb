/*
 * Builds device commands for the coordinator. Each Create method fills a new CommandParameters
 * with an opcode, the target DataNetDevice and any command-specific values, then returns it
 * without sending anything. Several of them choose a Direct opcode when the target is
 * USBConnectedDeviceInfo and the networked opcode otherwise. The methods aimed at the coordinator
 * itself return null while no USB device is connected. The byte-level part packs a timestamp with
 * DateTime2Hex and frames a byte list with AddLengthAndCRC. SendDataLoggerRunAsSetupCommand uses
 * both helpers to build a run-logger setup frame from the device's stored settings, then writes it
 * to SerialPortM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataNetBase.Sensors;
using System.IO.Ports;
using System.ComponentModel;


namespace DataNetAPI
{
    public partial class Coordinator  
    {
        // Start V 1.36  to be backward compatible

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateFileUploadPacketCommand(DataNetDevice DataNetDeviceInfo, int MemoryAddress, int StartPacketIndex, byte[] FirmwareDataArray)
        {
            // The caller is expected to send the returned object; building it here has no effect
            // on the device.
            CommandParameters CommandP = new CommandParameters();

            // The Direct opcode applies only when the target equals USBConnectedDeviceInfo and its
            // type is not DNL910, DNL920, either PA variant or Unknown. A USB-connected device of
            // one of those types gets FileUploadPacket, the same as any device reached through the
            // network.
            if ((USBConnectedDeviceInfo == DataNetDeviceInfo) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL910) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL920)
                && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL910PA) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL920PA) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.Unknown))

                CommandP.CommandOpCode = OpCodeEnum.DirectFileUploadPacket;
            else  CommandP.CommandOpCode = OpCodeEnum.FileUploadPacket;

            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;
            // The address, start index and data array are passed through without range or length
            // checks.
            CommandP.MemoryAddress = MemoryAddress;
            CommandP.FirmwareDataArray = FirmwareDataArray;
            CommandP.StartPacketIndex = StartPacketIndex;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateStartBootloadProcessCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            // The same USB-and-device-type test as the file upload command picks between the
            // direct and networked bootload opcodes.
            if ((USBConnectedDeviceInfo == DataNetDeviceInfo) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL910) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL920)
                && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL910PA) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL920PA) && (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.Unknown))

                CommandP.CommandOpCode = OpCodeEnum.DirectStartBootloadProcess;
            else CommandP.CommandOpCode = OpCodeEnum.StartBootloadProcess;

            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateStartStackBootloadProcessCommand(DataNetDevice DataNetDeviceInfo, short NumberOfDataBlocks)
        {
            CommandParameters CommandP = new CommandParameters();

            // Only USB connection is tested here, with no device-type exclusions, so a
            // USB-connected DNL910 or DNL920 still gets the Direct stack bootload opcode.
            if ((USBConnectedDeviceInfo == DataNetDeviceInfo))
                CommandP.CommandOpCode = OpCodeEnum.DirectStartStackBootloadProcess;
            else CommandP.CommandOpCode = OpCodeEnum.StartStackBootloadProcess;

            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;
            // The block count is carried as given; nothing here checks it against the data.
            CommandP.NumberOfDataBlocks = NumberOfDataBlocks;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateRequestLeaveNetworkCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            // There is no USB or null check, so the opcode is the same whether the target is local
            // or remote.
            CommandP.CommandOpCode = OpCodeEnum.RequestLeaveNetwork;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateStopLoggerCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            CommandP.CommandOpCode = OpCodeEnum.StopLogger;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;

            return CommandP;
        }


        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateRunLoggerCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            // The mode and timing fields below are copied from the device's currently stored
            // settings, so the run command restarts the logger with its existing setup.
            CommandP.CommandOpCode = OpCodeEnum.RunLogger;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;

            // The stored mode gets bit 0 set and bits 2 and 3 cleared, with all other bits kept.
            // For example, LoggerMode 0x0C becomes 0x0D, then 0x09, then 0x01. Unlike the serial
            // setup frame, bit 4 (0x10) is left as stored.
            CommandP.DataLoggerMode = (byte)(CommandP.DataNetDeviceInfo.LoggerMode | 0x01);         // Run Logger Mode
            CommandP.DataLoggerMode = (byte)(CommandP.DataLoggerMode & 0xFB);                       // No delay to transmit
            CommandP.DataLoggerMode = (byte)(CommandP.DataLoggerMode & 0xF7);                       // Stop network communication between samples

            CommandP.DataLoggerMode2 = DataNetDeviceInfo.LoggerMode2;
            CommandP.TimeBetweenSamples = DataNetDeviceInfo.TimeBetweenSamples;
            CommandP.NumberOfSamplesBetweenTransmissions = DataNetDeviceInfo.NumberOfSamplesBetweenTransmissions;
            CommandP.NumberOfSamplesToAverage = DataNetDeviceInfo.NumberOfSamplesToAverage;
            // One status byte is split into two nibbles. The humidity nibble is not shifted, so
            // 0x21 gives temperature state 0x01 and humidity state 0x20, and the humidity enum
            // values must sit in the high nibble.
            CommandP.InternalTemperatureState = (InternalTemperatureStateEnum)(DataNetDeviceInfo.InternalSensorsStatus & 0x0F);
            CommandP.InternalHumidityState = (InternalHumidityStateEnum)(DataNetDeviceInfo.InternalSensorsStatus & 0xF0);
            CommandP.AlarmDelay = DataNetDeviceInfo.AlarmDelay;
            CommandP.PreAlarmDelay = DataNetDeviceInfo.PreAlarmDelay;
            CommandP.AlarmDuration = DataNetDeviceInfo.AlarmDuration;
           
            CommandP.Comment = DataNetDeviceInfo.Comment;
            // The device's SetupSignature is copied into CommandP, and
            // SendDataLoggerRunAsSetupCommand later reads it from there.
            CommandP.SetupSignature = DataNetDeviceInfo.SetupSignature;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateFormNewNetworkCommand()
        {
            CommandParameters CommandP = new CommandParameters();

            // When no USB device is connected, the method returns null and the object built above
            // is discarded, so callers must check for null before sending.
            if (USBConnectedDeviceInfo == null) return null;

            CommandP.CommandOpCode = OpCodeEnum.FormNewNetwork;
            // The target is always the USB-connected device, never a device passed in.
            CommandP.DataNetDeviceInfo = USBConnectedDeviceInfo;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateLockUnlockNetworkCommand(bool LockNetwork)
        {
            CommandParameters CommandP = new CommandParameters();

            // This method returns null when no USB device is connected, the same rule as
            // CreateFormNewNetworkCommand.
            if (USBConnectedDeviceInfo == null) return null;

            CommandP.CommandOpCode = OpCodeEnum.LockUnlockNetwork;
            CommandP.DataNetDeviceInfo = USBConnectedDeviceInfo;
            // A true value locks the network and false unlocks it; both use the same opcode.
            CommandP.LockNetwork = LockNetwork;

            return CommandP;
        }


        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreatePCHelloMSGCommand()
        {
            CommandParameters CommandP = new CommandParameters();

            // With no USB device connected this returns null, so there is no coordinator to greet.
            if (USBConnectedDeviceInfo == null) return null;

            CommandP.CommandOpCode = OpCodeEnum.PCHelloMSG;
            CommandP.DataNetDeviceInfo = USBConnectedDeviceInfo;

            return CommandP;
        }


        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateRefreshNetworkRoutingTablesCommand()
        {
            CommandParameters CommandP = new CommandParameters();

            // The null check comes before the log line, so nothing is logged when no USB device is
            // connected.
            if (USBConnectedDeviceInfo == null) return null;

            WriteToLog("CreateRefreshNetworkRoutingTablesCommand!!! \n");
            CommandP.CommandOpCode = OpCodeEnum.RefreshNetworkRoutingTables;
            CommandP.DataNetDeviceInfo = USBConnectedDeviceInfo;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateDebugCommand(DataNetDevice DataNetDeviceInfo, byte DebugOpCodeByte, String DebugCommandParametersString)
        {
            CommandParameters CommandP = new CommandParameters();

            // Every debug request shares one opcode, and the actual debug operation travels in
            // DebugOpCodeByte with its parameters as a string.
            CommandP.CommandOpCode = OpCodeEnum.SendErrorDebugMessageFF;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;
            CommandP.DebugOpCodeByte = DebugOpCodeByte;
            CommandP.DebugCommandParametersString = DebugCommandParametersString;

            return CommandP;

        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateMiniDataNetStartSignalTestCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            CommandP.CommandOpCode = OpCodeEnum.MiniDataNetStartSignalTest;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;

            return CommandP;

        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateRepeaterTransmissionLevelTestCommand(DataNetDevice DataNetDeviceInfo, byte RepeaterTransmissionLevelTestMode)
        {
            CommandParameters CommandP = new CommandParameters();

            CommandP.CommandOpCode = OpCodeEnum.RequestRepeaterTransmissionLevelTest;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;
            // The test mode byte is passed through unchecked.
            CommandP.RepeaterTransmissionLevelTestMode = RepeaterTransmissionLevelTestMode;
            return CommandP;

        }



        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateLeaveNetworkAndTurnOffCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            // There is no dedicated opcode for this request. It goes out as
            // ExtraDeveloppingActions with GeneralUsedByte fixed at 0xAA.
            CommandP.CommandOpCode = OpCodeEnum.ExtraDeveloppingActions;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;
            CommandP.GeneralUsedByte = 0xAA;


            return CommandP;

        }


        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateAskChildrenForDeviceFoundCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            CommandP.CommandOpCode = OpCodeEnum.AskChildrenForDeviceFound;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;

            return CommandP;

        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateAskRepeaterForChildrenTableCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters CommandP = new CommandParameters();

            CommandP.CommandOpCode = OpCodeEnum.AskRepeaterForChildrenTable;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;

            return CommandP;
        }


        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateEnableDisableLoggerRouterModeCommand(DataNetDevice DataNetDeviceInfo, bool RunAfterReset)
        {
            CommandParameters CommandP = new CommandParameters();

            CommandP.CommandOpCode = OpCodeEnum.EnableDisableLoggerRouterMode;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;
            // Enable is the inverse of the device's current LoggerRouterMode, so the command
            // toggles the mode. Building it twice before the stored state is updated produces the
            // same request both times.
            CommandP.Enable = !(DataNetDeviceInfo.LoggerRouterMode);
            CommandP.RunAfterReset = RunAfterReset;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateDeviceUnitTypeCommand(DataNetDevice DataNetDeviceInfo, byte WantedDeviceType)
        {
            CommandParameters CommandP = new CommandParameters();

            CommandP.CommandOpCode = OpCodeEnum.ChangeDeviceType;
            CommandP.DataNetDeviceInfo = DataNetDeviceInfo;
            // The wanted type is a raw byte, not a DeviceTypeEnum, so no mapping or validation
            // happens here.
            CommandP.WantedDeviceType = WantedDeviceType;

            return CommandP;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters CreateExternalAlarmStatusCommand(bool ExternalAlarmStatus)
        {
            CommandParameters CommandP = new CommandParameters();

            // This returns null without a USB device, because the alarm status is always sent to
            // the coordinator.
            if (USBConnectedDeviceInfo == null) return null;

            CommandP.CommandOpCode = OpCodeEnum.ExternalAlarmStatus;
            CommandP.DataNetDeviceInfo = USBConnectedDeviceInfo;
            CommandP.ExternalAlarmStatus = ExternalAlarmStatus;

            return CommandP;
        }

        // End V 1.36

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void DateTime2Hex(List<byte> CommandByteList, DateTime DT)
            {
            // Packs a timestamp into four bytes, most significant field first: 6 bits for year
            // minus 2000, then 4 bits month, 5 bits day, 5 bits hour, 6 bits minute and 6 bits
            // second. The (byte) casts keep only the low 8 bits, so years outside 2000 to 2063
            // wrap.
            CommandByteList.Add((byte)((DT.Year - 2000) * 4 + DT.Month / 4));
            CommandByteList.Add((byte)((DT.Month % 4) * 64 + DT.Day * 2 + DT.Hour / 16));
            // For example, hour 10 and minute 45 give 10*16 + 45/4 = 171 (0xAB). Minute 45 and
            // second 30 then give 1*64 + 30 = 94 (0x5E) in the next byte.
            CommandByteList.Add((byte)((DT.Hour % 16) * 16 + DT.Minute / 4));
            CommandByteList.Add((byte)((DT.Minute % 4) * 64 + DT.Second));
            }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void AddLengthAndCRC(List<byte> ByteList)
            {
            long c;
            byte CRC;
            UInt16 i;

            // A list with fewer than two bytes is returned unchanged, with no length byte and no
            // checksum.
            if (ByteList.Count < 2) return;

            // The length is taken before the insert and counts the length byte itself and the
            // checksum still to be appended. So n payload bytes give a frame of n+2 bytes, and
            // values above 255 wrap.
            ByteList.Insert(0, (byte)(ByteList.Count + 2));

            c = 0;
            // The sum covers the length byte and every payload byte. For example, payload 0x41
            // 0x10 becomes 0x04 0x41 0x10, the sum is 0x55, and the frame ends 0x55.
            for (i = 0; i < ByteList.Count; i++)
                c += ByteList[i];

            // Only the low 8 bits of the sum are kept, which makes the checksum a simple additive
            // checksum modulo 256.
            CRC = (byte)c;

            ByteList.Add(CRC);
            }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        private void SendDataLoggerRunAsSetupCommand(CommandParameters CommandP)
        {
            // Any exception from building or writing the frame, such as a short sensor list, is
            // passed on to the caller.
            try
            {
                byte byte1;
                short index;
                byte SensorAlarmState;
                UInt16 UInt16Value;

                // The frame starts from the basic end-device list; a null result means nothing is
                // sent and the method returns quietly.
                List<byte> CommandByteList = CreateEndDeviceBasicCommandByteList(CommandP);
                if (CommandByteList == null) return;

                // The first byte is replaced with a run opcode chosen by device type. Types not
                // listed here keep whatever the basic list put there.
                if ((CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910) || (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920) ||
                       (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA) || (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA) || (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910)
                       || (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920))
                    CommandByteList[0] = 0x41; 			// Run Logger Instantaneous Mode
                else if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810)
                    CommandByteList[0] = 0xC1; 			// Run Logger Instantaneous Mode
                else if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                    CommandByteList[0] = 0xB2; 			// Run Logger Instantaneous Mode
                else if (CommandP.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
                    CommandByteList[0] = 0xB3; 			// Run Logger Instantaneous Mode

                // The timestamp comes from the PC's local clock at the moment of sending.
                DateTime2Hex(CommandByteList, DateTime.Now);

                // This uses the same bit changes as CreateRunLoggerCommand, and it also clears bit
                // 4 (0x10). For example, LoggerMode 0x1D becomes 0x1D, 0x0D, 0x09 and then 0x01.
                byte1 = (byte)(CommandP.DataNetDeviceInfo.LoggerMode | 0x01);   // Run Logger Mode
                byte1 = (byte)(byte1 & 0xEF);                         // Measure and transmit each time (forget second bit)
                byte1 = (byte)(byte1 & 0xFB);                         // No delay to transmit
                byte1 = (byte)(byte1 & 0xF7);                    		// Stop network communication between samples
                CommandByteList.Add(byte1);

                // Two-byte fields are written high byte first. For example, 600 is written as 0x02
                // then 0x58.
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.TimeBetweenSamples / 256));
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.TimeBetweenSamples % 256));

                // These three values are cast to single bytes, so only their low 8 bits are sent.
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NumberOfSamplesBetweenTransmissions));
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NumberOfSamplesToAverage));
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.InternalSensorsStatus));

                // Alarm flags form one byte, with sensor 0 in the low nibble and sensor 1 in the
                // high nibble. For example, high and low alarm on sensor 0 (0x09) plus high
                // warning on sensor 1 (0x20) give 0x29. The code reads entries 0 and 1, so
                // SensorInfoList must hold at least two sensors or an exception is thrown.
                SensorAlarmState = 0;
                if (CommandP.DataNetDeviceInfo.SensorInfoList[0].ActiveHighAlarm)
                    SensorAlarmState += 0x01;
                if (CommandP.DataNetDeviceInfo.SensorInfoList[0].ActiveHighWarning)
                    SensorAlarmState += 0x02;
                if (CommandP.DataNetDeviceInfo.SensorInfoList[0].ActiveLowWarning)
                    SensorAlarmState += 0x04;
                if (CommandP.DataNetDeviceInfo.SensorInfoList[0].ActiveLowAlarm)
                    SensorAlarmState += 0x08;

                if (CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveHighAlarm)
                    SensorAlarmState += 0x10;
                if (CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveHighWarning)
                    SensorAlarmState += 0x20;
                if (CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveLowWarning)
                    SensorAlarmState += 0x40;
                if (CommandP.DataNetDeviceInfo.SensorInfoList[1].ActiveLowAlarm)
                    SensorAlarmState += 0x80;
                CommandByteList.Add(SensorAlarmState);

                // The alarm delay is written high byte first, like the other two-byte fields.
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.AlarmDelay / 256));
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.AlarmDelay % 256));

                // Start V 1.38
                if (SettingsFile.DataNetAPISettings.ProtocolVersion >= 1.38)
                {
                    // The pre-alarm delay is included only when ProtocolVersion is at least 1.38,
                    // and every field after it moves two bytes later.
                    CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.PreAlarmDelay / 256));
                    CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.PreAlarmDelay % 256));
                }
                // End V 1.38

                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.AlarmDuration / 256));
                // The alarm duration is always sent, whatever the protocol version.
                CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.AlarmDuration % 256));

                // Each threshold is converted to a 16-bit raw value by the sensor itself and
                // written high byte first. The order is high alarm, high warning, low alarm, low
                // warning, which differs from the warning and alarm bit order in the flag byte
                // above.
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[0].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[0].HighAlarmValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[0].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[0].HighWarningValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[0].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[0].LowAlarmValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[0].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[0].LowWarningValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));

                // The second sensor's four thresholds follow in the same order as the first
                // sensor's.
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[1].HighAlarmValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[1].HighWarningValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[1].LowAlarmValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));
                UInt16Value = CommandP.DataNetDeviceInfo.SensorInfoList[1].GetDigitalValueFromSensorValue(CommandP.DataNetDeviceInfo.SensorInfoList[1].LowWarningValue, true, false);
                CommandByteList.Add((byte)(UInt16Value / 256));
                CommandByteList.Add((byte)(UInt16Value % 256));

                // Each comment character goes through Convert.ToByte, which throws for characters
                // above 255. A comment longer than the padded width is written in full and gets no
                // padding.
                index = 0;
                if (CommandP.DataNetDeviceInfo.Comment != null)
                    for (; index < CommandP.DataNetDeviceInfo.Comment.Length; index++)
                        CommandByteList.Add(Convert.ToByte(CommandP.DataNetDeviceInfo.Comment[index]));


                // The comment is padded with spaces (0x20) to 22 characters from version 1.38 and
                // to 25 before it. This switch is made on the same version test as the pre-alarm
                // delay.
                if (SettingsFile.DataNetAPISettings.ProtocolVersion >= 1.38)
                    while (index < 22)
                    {
                        CommandByteList.Add(0x20);
                        index++;
                    }
                else while (index < 25)
                    {
                        CommandByteList.Add(0x20);
                        index++;
                    }

                // LoggerMode2 is sent as stored, with none of the bit changes applied to the first
                // mode byte.
                CommandByteList.Add(CommandP.DataNetDeviceInfo.LoggerMode2);

                // The signature comes from CommandP, not from the device, so callers can set it
                // when building the command.
                CommandByteList.Add(CommandP.SetupSignature);

                // Framing must come after every field, because the length byte counts the whole
                // list and the checksum sums all of it.
                AddLengthAndCRC(CommandByteList);
                WriteToLog("SendDataLoggerRunAsSetupCommand\n");
                // The complete frame, starting with the length byte and ending with the checksum,
                // is written to SerialPortM.
                SerialPortM.WriteData(CommandByteList);

            }
            catch (Exception up)
            { throw up; }



        }
    }
}
