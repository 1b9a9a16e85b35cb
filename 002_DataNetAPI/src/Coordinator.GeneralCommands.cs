/*
 * Builds the byte frames the PC writes to the USB-connected device through SerialPortM, and
 * provides the public network-level calls that queue them. Each method that builds its own frame
 * collects an opcode, a message sequence and payload bytes in a List<byte>, calls AddLengthAndCRC
 * once after the last payload byte, then hands the list to SerialPortM.WriteData. Frames aimed at
 * a device in the network share one header, built by CreateEndDeviceBasicCommandByteList or
 * SendBasicCommandByteList: the opcode, the device NetworkID high byte first, a route table from
 * InsertRouteTable that follows ParentDataNetDeviceInfo up to the coordinator, and the sequence.
 * Public methods such as LockUnlockNetwork, RefreshNetwork and UpdateFirmware do not write bytes
 * themselves; they pass commands to AddCommandToQueue. The sequence byte is either the one carried
 * in CommandParameters or a fresh one from MyDeviceCommandQueueEntitiesList.GetNewMessageSequence.
 */
using DataNetBase;
using DataNetBase.Devices;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Globalization;
using SysInfo;
using AuxiliaryLibrary;

namespace DataNetAPI
{
    public partial class Coordinator
    {
        /// <summary>
        /// The attributes keep these members out of the property grid and IntelliSense; they do not
        /// change what the methods do.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendLockUnlockNetworkCommand(CommandParameters CommandP)
        {
            // The frame carries no device address or route, so it is meant for the directly
            // connected device: opcode, lock byte, then a fresh sequence.
            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add(0x92);

            // Locking sends 0 and unlocking sends 0xff; any value in CommandParameters other than
            // LockNetwork is ignored.
            if (CommandP.LockNetwork)
                _CommandByteList.Add(0);
            else
                _CommandByteList.Add(0xff);

            // A new sequence is drawn here and not written back to CommandP, so the caller's
            // MessageSequence is not what goes on the wire.
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendRequestLeaveNetworkCommand(CommandParameters CommandP)
        {
            // Sends only the addressed header with no payload; the opcode comes from
            // CommandP.CommandOpCode.
            SendBasicCommandByteList(CommandP);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendStartBootloadProcessCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendDirectStartStackBootloadProcessCommand(CommandParameters CommandP)
        {
            // Unlike the non-direct variant, this frame has no address or route table: opcode, the
            // caller's sequence, then the block count.
            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add((byte)CommandP.CommandOpCode);
            _CommandByteList.Add(CommandP.MessageSequence);

            // The block count is written high byte first; for example 300 blocks gives 300 / 0x100
            // = 1 and 300 % 0x100 = 44.
            _CommandByteList.Add((byte)(CommandP.NumberOfDataBlocks / 0x100));
            _CommandByteList.Add((byte)(CommandP.NumberOfDataBlocks % 0x100));

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendStartStackBootloadProcessCommand(CommandParameters CommandP)
        {
            // A null list means CommandP has no target device, and nothing is sent.
            List<byte> _CommandByteList = CreateEndDeviceBasicCommandByteList(CommandP);
            if (_CommandByteList == null)
                return;

            // The two-byte block count follows the sequence byte that
            // CreateEndDeviceBasicCommandByteList put last, high byte first as in the direct
            // variant.
            _CommandByteList.Add((byte)(CommandP.NumberOfDataBlocks / 0x100));
            _CommandByteList.Add((byte)(CommandP.NumberOfDataBlocks % 0x100));

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendFormNewNetworkCommand(CommandParameters CommandP)
        {
            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add(0x14);
            // The fresh sequence is stored in CommandP as well as sent, so code holding this
            // CommandParameters can match a reply to it.
            CommandP.MessageSequence = MyDeviceCommandQueueEntitiesList.GetNewMessageSequence();
            _CommandByteList.Add(CommandP.MessageSequence);

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void SendPCShutDownMSGCommand()
        {
            // The shutdown message goes only to a coordinator, USB910 or USB920; with no connected
            // device or another type, nothing is written.
            if (USBConnectedDeviceInfo != null)
            {
                if ((USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator) ||
                    (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB910) ||
                    (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB920))
                {
                    List<byte> _CommandByteList = new List<byte>();
                    _CommandByteList.Add(0x15);
                    _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());
                    AddLengthAndCRC(_CommandByteList);

                    SerialPortM.WriteData(_CommandByteList);
                }
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void SendPCHelloMSGCommand()
        {
            // Unlike the shutdown message, the hello message is written whatever device type is
            // connected, and even when USBConnectedDeviceInfo is null.
            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add(0x11);
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());
            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendStopLoggerCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendAskChildrenForDeviceFoundCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendAskRepeaterForChildrenTableCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendRunLoggerCommand(CommandParameters CommandP)
        {
            // The run command is built by SendDataLoggerRunAsSetupCommand, so it carries the same
            // bytes as that command.
            SendDataLoggerRunAsSetupCommand(CommandP);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendMiniDataNetStartSignalTestCommand(CommandParameters CommandP)
        {
            SendBasicCommandByteList(CommandP);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendRequestRepeaterTransmissionLevelTestCommand(CommandParameters CommandP)
        {
            // Layout after the header: one byte giving the test mode taken from
            // CommandP.RepeaterTransmissionLevelTestMode.
            List<byte> _CommandByteList = CreateEndDeviceBasicCommandByteList(CommandP);
            if (_CommandByteList == null)
                return;

            _CommandByteList.Add(CommandP.RepeaterTransmissionLevelTestMode);

            AddLengthAndCRC(_CommandByteList);

            // The frame is printed to the buffer after AddLengthAndCRC, so the printout shows the
            // finished bytes exactly as written.
            PrintSentCommandToBuffer(_CommandByteList, "SendRequestRepeaterTransmissionLevelTestCommand");
            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendExtraDeveloppingActionsCommand(CommandParameters CommandP)
        {
            List<byte> _CommandByteList = CreateEndDeviceBasicCommandByteList(CommandP);
            if (_CommandByteList == null)
                return;

            // One free-form byte from GeneralUsedByte is the whole payload.
            _CommandByteList.Add(CommandP.GeneralUsedByte);

            AddLengthAndCRC(_CommandByteList);

            PrintSentCommandToBuffer(_CommandByteList, "SendExtraDeveloppingActionsCommand");
            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendRefreshNetworkRoutingTablesCommand(CommandParameters CommandP)
        {
            // Addressed to the connected device, not a network device: opcode, fresh sequence,
            // then the current PC time encoded by DateTime2Hex.
            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add(0x95);
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());

            DateTime2Hex(_CommandByteList, DateTime.Now);


            // The trailing flag byte is added only when the connected firmware version is above
            // 1.82; older firmware gets a frame one byte shorter.
            if ((USBConnectedDeviceInfo != null) && (USBConnectedDeviceInfo.FirmwareVersion > 1.82))
            {
                // The flag is inverted: manual operation allowed sends 0x00, not allowed sends
                // 0x01. AllowManualOperation is set by InitilizeDataNetAPI.
                if (AllowManualOperation)
                    _CommandByteList.Add(0x00);
                else
                    _CommandByteList.Add(0x01);
            }

            AddLengthAndCRC(_CommandByteList);

            PrintSentCommandToBuffer(_CommandByteList, "SendRefreshNetworkRoutingTablesCommand");
            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void SendClockMessage()
        {
            // The clock frame has no sequence byte; the time bytes follow the opcode directly.
            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add(0x18);

            DateTime2Hex(_CommandByteList, DateTime.Now);

            // Same firmware gate as the routing refresh: above 1.82 one more byte carries the
            // CFRMode setting, 1 when on and 0 when off.
            if ((USBConnectedDeviceInfo != null) && (USBConnectedDeviceInfo.FirmwareVersion > 1.82))
            {
                if (SettingsFile.BaseSettings.CFRMode)
                {
                    _CommandByteList.Add(0x01);
                }
                else
                {
                    _CommandByteList.Add(0x00);
                }
            }

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendSetCoordinatorSerialNumberCommand(CommandParameters CommandP)
        {
            // Payload order: encoded serial number, then the comment bytes from AddCommentToList.
            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add(0x17);
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());
            EncodeSerialNumber(CommandP.SerialNumber, _CommandByteList);
            AddCommentToList(_CommandByteList, CommandP.Comment);

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void AddCommentToList(List<byte> CommandByteList, string Comment)
        {
            // ii is declared outside both loops so the padding loop starts where the comment
            // ended.
            int ii = 0;
            if (Comment != null)
            {
                // Each character becomes one byte; a character above 255 cannot fit and is written
                // as 0x14 instead.
                for (; ii < Comment.Length; ii++)
                {
                    if (Comment[ii] > 255)
                        CommandByteList.Add(0x14);
                    else
                        CommandByteList.Add(Convert.ToByte(Comment[ii]));
                }
            }

            // From protocol version 1.38 the comment field is padded with 0x20 (ASCII space) up to
            // 22 bytes; "Lab" gives 3 bytes plus 19 spaces, and a null comment gives 22 spaces. A
            // comment longer than 22 is not cut and gets no padding, and older protocols get no
            // padding at all.
            if (SettingsFile.DataNetAPISettings.ProtocolVersion >= 1.38)
            {
                for (; ii < 22; ii++)
                {
                    CommandByteList.Add(0x20);
                }
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendSetDNSAddressPortCommand(CommandParameters CommandP)
        {
            List<byte> _CommandByteList = new List<byte>();
            // Payload order: port high byte, port low byte, DNS length, DNS characters, APN
            // length, APN characters.
            _CommandByteList.Add(0x1a);
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());

            // Port 8080 is written as 8080 / 256 = 31 and 8080 % 256 = 144.
            _CommandByteList.Add((byte)(CommandP.PortNumber / 256));
            _CommandByteList.Add((byte)(CommandP.PortNumber % 256));

            // Each string is length-prefixed with one byte, and each character is cast to a single
            // byte.
            _CommandByteList.Add((byte)CommandP.DNSString.Length);
            for (int i = 0; i < CommandP.DNSString.Length; i++)
                _CommandByteList.Add((byte)CommandP.DNSString[i]);

            _CommandByteList.Add((byte)CommandP.APNString.Length);
            for (int i = 0; i < CommandP.APNString.Length; i++)
                _CommandByteList.Add((byte)CommandP.APNString[i]);

            AddLengthAndCRC(_CommandByteList);

            PrintSentCommandToBuffer(_CommandByteList, "SendSetDNSAddressPortCommand");
            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendSetGSMContactInformationCommand(CommandParameters CommandP)
        {
            // Only GSMContactsCommandParameters carries the contact list; any other type returns
            // without sending.
            if (!(CommandP is GSMContactsCommandParameters))
                return;

            GSMContactsCommandParameters _CommandP = CommandP as GSMContactsCommandParameters;

            List<byte> _CommandByteList = CreateEndDeviceBasicCommandByteList(CommandP);
            if (_CommandByteList == null)
                return;

            // Exactly two contact slots are always written, so the receiver sees a fixed count
            // even when the list is null, short or has more entries.
            for (int i = 0; i < 2; i++)
            {
                if ((_CommandP.ContactInfoList != null) && (i < _CommandP.ContactInfoList.Count))
                {
                    // An empty phone number writes a single 0 length byte, the same as a missing
                    // slot.
                    if (_CommandP.ContactInfoList[i].PhoneNumber.Length > 0)
                    {
                        // A number without a leading '+' gets one added: "123" is sent as length
                        // 4, '+', '1', '2', '3'; "+123" is sent as length 4 and its own
                        // characters.
                        if (_CommandP.ContactInfoList[i].PhoneNumber[0] != '+')
                        {
                            _CommandByteList.Add((byte)(_CommandP.ContactInfoList[i].PhoneNumber.Length + 1));
                            _CommandByteList.Add((byte)('+'));
                        }
                        else
                        {
                            _CommandByteList.Add((byte)(_CommandP.ContactInfoList[i].PhoneNumber.Length));
                        }

                        for (int ii = 0; ii < _CommandP.ContactInfoList[i].PhoneNumber.Length; ii++)
                            _CommandByteList.Add((byte)_CommandP.ContactInfoList[i].PhoneNumber[ii]);
                    }
                    else
                    {
                        _CommandByteList.Add(0);
                    }
                }
                else
                {
                    _CommandByteList.Add(0);
                }
            }

            AddLengthAndCRC(_CommandByteList);

            PrintSentCommandToBuffer(_CommandByteList, "SendSetGSMContactInformationCommand");
            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendKeepGSMConnectionAliveCommand(CommandParameters CommandP)
        {
            // The target device must be set even though its NetworkID is not used; the frame is
            // only the caller's opcode and sequence.
            if (CommandP.DataNetDeviceInfo == null)
                return;

            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add((byte)CommandP.CommandOpCode);
            _CommandByteList.Add(CommandP.MessageSequence);

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendExternalAlarmStatusCommand(CommandParameters CommandP)
        {
            List<byte> _CommandByteList = new List<byte>();
            // Addressed to the connected device: opcode, fresh sequence, then 0x01 for alarm on or
            // 0x00 for off.
            _CommandByteList.Add(0x19);
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());

            if (CommandP.ExternalAlarmStatus)
                _CommandByteList.Add(0x01);
            else
                _CommandByteList.Add(0x00);

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendEnableDisableLoggerRouterModeCommand(CommandParameters CommandP)
        {
            // One flag byte follows the header: 0x01 to enable, 0x00 to disable.
            List<byte> _CommandByteList = CreateEndDeviceBasicCommandByteList(CommandP);
            if (_CommandByteList == null)
                return;

            if (CommandP.Enable)
                _CommandByteList.Add(0x01);
            else
                _CommandByteList.Add(0x00);

            AddLengthAndCRC(_CommandByteList);

            PrintSentCommandToBuffer(_CommandByteList, "SendEnableDisableLoggerRouterModeCommand");
            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendChangeDeviceTypeCommand(CommandParameters CommandP)
        {
            List<byte> _CommandByteList = new List<byte>();
            // The wanted type is written as a raw byte with no checking of its value.
            _CommandByteList.Add(0x4c);
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());

            _CommandByteList.Add(CommandP.WantedDeviceType);
            

            AddLengthAndCRC(_CommandByteList);

            PrintSentCommandToBuffer(_CommandByteList, "SendChangeDeviceTypeCommand");
            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendAck()
        {
            List<byte> _CommandByteList = new List<byte>();
            // The acknowledgement carries no payload, only the opcode and a fresh sequence.
            _CommandByteList.Add(0x31);
            _CommandByteList.Add(MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());
            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        bool InsertRouteTable(DataNetDevice DataNetDeviceInfo, ref List<byte> CommandByteList)
        {
            // Place records the last step reached so that the catch block can log where an
            // exception was thrown.
            int Place = 0;

            try
            {
                // The walk starts at the parent, so the device's own ID is never part of its route
                // table.
                DataNetDevice _DataNetDeviceInfo = DataNetDeviceInfo.ParentDataNetDeviceInfo;
                // The insert position is the list length on entry; the list is not touched inside
                // the loop, so it matches where the count byte would have been added.
                int _PlaceToInsert = CommandByteList.Count;
                int RouteTableIterations = 0;

                // Hops are gathered in a separate list first so the hop count can be written
                // before them.
                List<byte> _CommandByteList = new List<byte>();

                Place = 1;
                // Walks toward the root until a parent is null or is the coordinator, which is not
                // listed itself.
                while ((_DataNetDeviceInfo != null) && (_DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator))
                {
                    Place = 2;
                    // Hop IDs are written low byte first, the reverse of the destination ID in the
                    // header, which is high byte first.
                    _CommandByteList.Add((byte)(_DataNetDeviceInfo.NetworkID % 256));
                    Place = 3;
                    _CommandByteList.Add((byte)(_DataNetDeviceInfo.NetworkID / 256));
                    Place = 4;
                    _DataNetDeviceInfo = _DataNetDeviceInfo.ParentDataNetDeviceInfo;
                    Place = 5;
                    RouteTableIterations++;

                    Place = 6;
                    // More than 10 hops, which also catches a parent chain that loops back on
                    // itself, ends the walk: only a count byte of 0 is inserted, none of the
                    // gathered hops, and false is returned.
                    if (RouteTableIterations > 10)
                    {
                        Place = 7;

                        // Return the Route Table as Empty
                        Place = 8;
                        CommandByteList.Insert(_PlaceToInsert, 0);

                        Place = 9;
                        WriteToLog("Error InsertRouteTable 9876543210 " + DataNetDeviceInfo.GetLogInfoStampStr() + "\n");

                        Place = 91;
                        PrintTableRoute(DataNetDeviceInfo);

                        Place = 10;
                        return false;
                    }

                }

                Place = 11;
                // The count is the number of hops. Example: parents 0x0102 then 0x0304 then the
                // coordinator give count 2 followed by 0x02, 0x01, 0x04, 0x03.
                CommandByteList.Add((byte)(_CommandByteList.Count / 2));
                Place = 12;
                CommandByteList.AddRange(_CommandByteList);
                Place = 13;
            }
            catch(Exception ex)
            {
                // After an exception is logged the method still returns true, and any bytes
                // already added to CommandByteList stay there.
                WriteToLog("Error: InsertRouteTable (" + Place.ToString() + ") " + ex.Message);
            }



            return true;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendAckAndSetRouteTableCommand(DataNetDevice DataNetDeviceInfo)
        {
            // Overload that draws a fresh sequence for callers that have none to reuse.
            SendAckAndSetRouteTableCommand(DataNetDeviceInfo, MyDeviceCommandQueueEntitiesList.GetNewMessageSequence());
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendAckAndSetRouteTableCommand(DataNetDevice DataNetDeviceInfo, byte MessageSequence)
        {
            // The else binds to the inner if: with no device, a coordinator on USB gets a NACK and
            // any other case just returns; both paths send no route frame.
            if (DataNetDeviceInfo == null)
                if ((USBConnectedDeviceInfo != null) && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
                {
                    SerialPortM.SendNACKOpCode();
                    return;
                }
                else
                    return;

            List<byte> _CommandByteList = new List<byte>();
            // This frame puts the sequence before the destination ID, unlike the shared header
            // where the sequence follows the route table.
            _CommandByteList.Add(0x16);
            _CommandByteList.Add(MessageSequence);
            _CommandByteList.Add((byte)(DataNetDeviceInfo.NetworkID / 256));
            _CommandByteList.Add((byte)(DataNetDeviceInfo.NetworkID % 256));

            // A false result only logs; the frame is still sent with a hop count of 0.
            if (!InsertRouteTable(DataNetDeviceInfo, ref _CommandByteList))
                WriteToLog("Error: BAD ROUTING TABLE!!!");

            AddLengthAndCRC(_CommandByteList);

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        bool SendBasicCommandByteList(CommandParameters CommandP)
        {
            int Place = 0;
            try
            {
                Place = 1;
                // Returns false only when there is no target device; every other path, including a
                // caught exception, returns true.
                if (CommandP.DataNetDeviceInfo == null)
                    return false;

                Place = 2;
                List<byte> _CommandByteList = new List<byte>();
                Place = 3;
                _CommandByteList.Add((byte)CommandP.CommandOpCode);
                Place = 4;
                _CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NetworkID / 256));
                Place = 5;
                _CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NetworkID % 256));

                Place = 6;
                // Header order: opcode, NetworkID high then low, route table, sequence; this
                // method sends it with no payload.
                if (!InsertRouteTable(CommandP.DataNetDeviceInfo, ref _CommandByteList))
                    WriteToLog("Error: BAD ROUTING TABLE!!!");


                Place = 7;
                _CommandByteList.Add(CommandP.MessageSequence);

                Place = 8;
                AddLengthAndCRC(_CommandByteList);
                Place = 9;
                SerialPortM.WriteData(_CommandByteList);
                Place = 10;

            }
            catch (Exception ex)
            {
                // The log names the step reached and the opcode, or says that CommandP was null.
                WriteToLog("Error: SendBasicCommandByteList (" + Place.ToString() + ") - " +  (CommandP == null ? "(CommandP == null)" : CommandP.CommandOpCode.ToString()) + "\n" + ex.Message); 
            }
            return true;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        bool SendBasicCommandByteList(CommandParameters CommandP, List<byte> ParametersByteList)
        {
            try
            {
                if (CommandP.DataNetDeviceInfo == null)
                    return false;

                List<byte> _CommandByteList = new List<byte>();
                // Builds the same header as the single-argument overload, with ParametersByteList
                // appended after the sequence; a null list sends the header alone.
                _CommandByteList.Add((byte)CommandP.CommandOpCode);
                _CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NetworkID / 256));
                _CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NetworkID % 256));

                if (!InsertRouteTable(CommandP.DataNetDeviceInfo, ref _CommandByteList))
                    WriteToLog("Error2: BAD ROUTING TABLE!!!");

                _CommandByteList.Add(CommandP.MessageSequence);

                if (ParametersByteList != null)
                {
                    _CommandByteList.AddRange(ParametersByteList);
                }

                AddLengthAndCRC(_CommandByteList);

                SerialPortM.WriteData(_CommandByteList);
            }
            catch (Exception)
            {

            }
            return true;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void SendDebugCommand(CommandParameters CommandP)
        {
            List<byte> _CommandByteList = CreateEndDeviceBasicCommandByteList(CommandP);
            if (_CommandByteList == null)
                return;

            // Overwrites the opcode slot at index 0 and keeps the address, route and sequence
            // built from CommandP.
            _CommandByteList[0] = (byte)CommandP.DebugOpCodeByte;

            // The string is read as hex pairs: "0AFF" adds 0x0A and 0xFF, and an odd trailing
            // character such as the last '1' in "0A1" is ignored. A pair that is not hex makes
            // Byte.Parse throw before anything is written.
            for (int i = 0; (i + 1) < CommandP.DebugCommandParametersString.Length; i += 2)
            {
                string _st = CommandP.DebugCommandParametersString.Substring(i, 2);

                _CommandByteList.Add(Byte.Parse(_st, NumberStyles.HexNumber));
            }

            AddLengthAndCRC(_CommandByteList);

            WriteToLog("SendDebugCommand " + ((int)CommandP.DebugOpCodeByte).ToString("X") + " \n");

            SerialPortM.WriteData(_CommandByteList);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public List<byte> CreateEndDeviceBasicCommandByteList(CommandParameters CommandP)
        {
            // Returns null when there is no target device; each caller checks for null and sends
            // nothing.
            if (CommandP.DataNetDeviceInfo == null)
                return null;

            List<byte> _CommandByteList = new List<byte>();
            _CommandByteList.Add((byte)CommandP.CommandOpCode);
            _CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NetworkID / 256));
            _CommandByteList.Add((byte)(CommandP.DataNetDeviceInfo.NetworkID % 256));

            // The result of InsertRouteTable is not checked here, so an over-long route still
            // yields a frame with a hop count of 0.
            InsertRouteTable(CommandP.DataNetDeviceInfo, ref _CommandByteList);
            _CommandByteList.Add(CommandP.MessageSequence);

            // The list has no length or CRC yet; callers append their payload first and then call
            // AddLengthAndCRC.
            return _CommandByteList;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void PrintALLTableRoute()
        {
            // Only devices owned by this coordinator are printed, and coordinators are skipped
            // since they have no route above them.
            foreach (DataNetDevice dndInfo in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
            {
                if ((dndInfo.MyCoordinator == this) && (dndInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator))
                {
                    PrintTableRoute(dndInfo);
                }
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        void PrintTableRoute(DataNetDevice DataNetDeviceInfo)
        {
            if (DataNetDeviceInfo == null)
                return;

            // A device with no parent has no route at all and gets a separate log line.
            if (DataNetDeviceInfo.ParentDataNetDeviceInfo == null)
            {
                WriteToLog(DataNetDeviceInfo.GetLogInfoStampStr() + " The Route Table is empty\n");
                return;
            }

            // The line starts with the device's own ID and then lists each parent, e.g. "0x0005
            // <=> 0x0102 <=> PC".
            string _Str = "0x" + DataNetDeviceInfo.NetworkID.ToString("X4") + " <=> ";

            DataNetDevice _DataNetDeviceInfo = DataNetDeviceInfo.ParentDataNetDeviceInfo;
            int RouteTableIterations = 0;

            while ((_DataNetDeviceInfo != null) && (_DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator))
            {
                _Str += "0x" + _DataNetDeviceInfo.NetworkID.ToString("X4") + " <=> ";
                _DataNetDeviceInfo = _DataNetDeviceInfo.ParentDataNetDeviceInfo;
                RouteTableIterations++;

                // Uses the same 10-hop limit as InsertRouteTable; past it the partial route is
                // logged only when PrintDEBUGMessages is on, and the normal line is not written.
                if (RouteTableIterations > 10)
                {
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        WriteToLog("Error 123456789 PrintTableRoute TOO MANY HOPS! " + DataNetDeviceInfo.GetLogInfoStampStr() + " >>> " + _Str);
                    return;
                }

            }

            _Str += "PC\n ";
            // The final line is prefixed with the device Comment, not its log stamp.
            WriteToLog(DataNetDeviceInfo.Comment + " >>> " + _Str);
        }

        #region General Commands

        public APIResult InitilizeDataNetAPI(bool AllowManualOperation, bool ScanForDevices)
        {
            
            // Stored for SendRefreshNetworkRoutingTablesCommand, which reads it to choose its
            // trailing flag byte.
            this.AllowManualOperation = AllowManualOperation;

            // Device detection runs only on request; the method reports Success either way.
            if (ScanForDevices)
                AutoDetectConnectedDevice();

            return (APIResult)APIResult.Success;
        }

        public APIResult ShutdownDataNetAPI()
        {
            // The shutdown message is sent before the serial port is disposed and closed, since it
            // is written through SerialPortM.
            if (USBConnectedDeviceInfo != null)
            {
                if ((USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator) ||
                    (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB910) ||
                    (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.USB920))
                {
                    SendPCShutDownMSGCommand();
                }
            }
            // The three timers are given -1 for due time and period before the port is released.
            NetworkDiscoveryTimer.Change(-1, -1);
            SendCommandsTimer.Change(-1, -1);
            CheckConnectionTimer.Change(-1, -1);

            if (SerialPortM != null)
            {
                SerialPortM.Dispose();
                SerialPortM.Close(true);
            }
            // The log is saved last so that entries written during shutdown are included.
            if (myLogFileForm != null)
            {
                myLogFileForm.SaveLogArray(true);
            }

            return (APIResult)APIResult.Success;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool UpdateFirmware(DataNetDevice DataNetDeviceInfo)
        {
            // Returns false with no device or when a firmware update is already queued; otherwise
            // true, even when FirmwareWrapper is null and nothing is queued.
            if (DataNetDeviceInfo == null)
                return false;

            // if the firmware update command already exist do not update it!!!
            if ((DataNetDeviceInfo.CommandQueue != null) && DataNetDeviceInfo.CommandQueue.ContainFirmwareUpdateCommands())
                return false;

            FirmwareWrapperFile FirmwareWrapper = SettingsFile.BaseSettings.FirmwareWrapper;
            if (FirmwareWrapper != null)
            {
                byte[] FirmwareData;
                int firstMemAddress;
                // A stack update takes StackByteArray starting at address 0; a device update takes
                // the image and start address stored under FirmwareDeviceName.
                if (DataNetDeviceInfo.UpdateDevice == DeviceUpdateEnum.StackUpdate)
                {
                    FirmwareData = FirmwareWrapper.StackByteArray;
                    firstMemAddress = 0;
                }
                else
                {
                    string _FirmwareDeviceName = DataNetDeviceInfo.FirmwareDeviceName;
                                        
                    FirmwareData = FirmwareWrapper.DeviceFirmwareList[_FirmwareDeviceName].FirmwareByteArray; 
                    firstMemAddress = FirmwareWrapper.DeviceFirmwareList[_FirmwareDeviceName].FirmwareFirstMemoryAddress;
                }

                int _DataIndex = 0;
                Int16 MessagesIndex = 0;

                // A running logger that is not a repeater or coordinator is stopped first and
                // flagged to run again once it is found, so the stop command is queued ahead of
                // the data.
                if (!DataNetDeviceInfo.IsRepeaterOrCoordinator() && DataNetDeviceInfo.StatusRun)
                {
                    DataNetDeviceInfo.RunDeviceAfterDeviceIsFound = true;
                    AddCommandToQueue(CreateStopLoggerCommand(DataNetDeviceInfo));
                }

                DataNetDeviceInfo.DeviceState = DeviceStateEnum.DeviceUpdating;

                // One upload packet is queued per 64 bytes; a 150-byte image gives packets at
                // offsets 0, 64 and 128, each also sent with address firstMemAddress plus offset,
                // and MessagesIndex ends at 3.
                while (_DataIndex < FirmwareData.Length)
                {
                    AddCommandToQueue(CreateFileUploadPacketCommand(DataNetDeviceInfo, firstMemAddress + _DataIndex, _DataIndex, FirmwareData));
                    _DataIndex += 64;
                    MessagesIndex++;
                }

                // The start command is queued after every packet; the stack variant gets the
                // packet count as its block count.
                if (DataNetDeviceInfo.UpdateDevice == DeviceUpdateEnum.StackUpdate)
                    AddCommandToQueue(CreateStartStackBootloadProcessCommand(DataNetDeviceInfo, MessagesIndex));
                else
                    AddCommandToQueue(CreateStartBootloadProcessCommand(DataNetDeviceInfo));

            }

            return true;
        }

        public APIResult LockUnlockNetwork(bool LockNetwork)
        {
            // Any connected device type is accepted here, unlike FormNewNetwork and
            // RefreshNetwork, which need a coordinator.
            if (USBConnectedDeviceInfo != null)
            {
                AddCommandToQueue(CreateLockUnlockNetworkCommand(LockNetwork));
                return (APIResult)APIResult.Success; 
            }

            return (APIResult)APIResult.NoComputerDevice;
        }

        public APIResult FormNewNetwork()
        {
            if ((USBConnectedDeviceInfo != null) && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
            {
                AddCommandToQueue(CreateFormNewNetworkCommand());
                return (APIResult)APIResult.Success; 
            }

            return (APIResult)APIResult.NoComputerDevice;
        }

        public APIResult RefreshNetwork()
        {
            if ((USBConnectedDeviceInfo != null) && (USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
            {
                WriteToLog("RefreshNetwork() - CreateRefreshNetworkRoutingTablesCommand\n");
                AddCommandToQueue(CreateRefreshNetworkRoutingTablesCommand());
                return (APIResult)APIResult.Success;
            }

            return (APIResult)APIResult.NoComputerDevice;
        }

        public APIResult SetExternalAlarmStatus(bool ExternalAlarmStatus)
        {
            // NoComputerDevice is returned whenever ChangeExternalAlarmStatus reports false.
            if (ChangeExternalAlarmStatus(ExternalAlarmStatus))
                return (APIResult)APIResult.Success;

            return (APIResult)APIResult.NoComputerDevice;
        }

        #endregion General Commands

    }
}
