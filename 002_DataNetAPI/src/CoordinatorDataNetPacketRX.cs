/*
 * Handles several kinds of packets that arrive from a DataNet wireless network, and builds the
 * command objects the coordinator queues for devices. Most receive handlers call
 * AnalyzeShortHeader to look up the sending device from the packet, acknowledge it with
 * SendAckAndSetRouteTableCommand, update that device's state and sometimes queue a follow-up
 * command through AddCommandToQueue. The public request and set methods check that the target
 * device is present, online and supports the feature, then queue a command built by one of the
 * Create methods and report an APIResult. Each Create method returns a new CommandParameters
 * holding an opcode, the target device and any payload fields, and queues nothing itself. The
 * handlers share the USB-connected device, its command queue and the
 * NetworkInitializationCommandsWereAddedToQueue flag.
 */
using AuxiliaryLibrary;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using System;
using System.ComponentModel;

namespace DataNetAPI
{
    public partial class Coordinator
    {
        #region Private Functions

        #region Receive Functions

        /// <summary>
        /// Reports that the USB-connected device has processed one packet of a direct file upload,
        /// but only while the command at the head of its queue is DirectFileUploadPacket; other
        /// confirmations are ignored. The extracted packet number is passed to
        /// FirmwarePacketWasReceived.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeDirectPacketWasProcessedFunc( byte[] DataMessage )
        {
            // With no command queue there is no current command to match, so the packet is
            // dropped.
            if ( USBConnectedDeviceInfo.CommandQueue != null )
            {
                CommandParameters currentCommandInfo = USBConnectedDeviceInfo.CommandQueue.GetCurrentCommand();
                if ( ( currentCommandInfo != null ) && ( currentCommandInfo.CommandOpCode == OpCodeEnum.DirectFileUploadPacket ) )
                {
                    // The packet number is read big-endian from the packet, starting at byte 2.
                    // Firmware newer than 1.3 sends three bytes and older firmware sends two. For
                    // example, bytes 0x01 0x02 0x03 give (1*256+2)*256+3 = 66051 = 0x010203 on new
                    // firmware, while the first two bytes alone give 0x0102 = 258 on old firmware.
                    // The packet must hold at least five or four bytes.
                    int packetNumber;
                    if ( ( (GenericDevice)USBConnectedDeviceInfo ).FirmwareVersion > 1.3 )
                        packetNumber = ( ( DataMessage[2] * 256 ) + DataMessage[3] ) * 256 + DataMessage[4];
                    else
                        packetNumber = DataMessage[2] * 256 + DataMessage[3];
                    // The "X4" format pads to at least four hex digits, so a three-byte number
                    // such as 0x010203 is logged as 10203.
                    WriteToLog( " *** ZigBeePacketWasProcessedFunc 0x" + packetNumber.ToString( "X4" ) + "\n" );
                    FirmwarePacketWasReceived( USBConnectedDeviceInfo, packetNumber );
                }
            }
        }

        /// <summary>
        /// A device asking about signal level gets only the acknowledgement and route-table update.
        /// The hop count read from the header is not used.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void SignalLevelRequestFunc( byte[] DataMessage )
        {
            byte hopCount;
            DataNetDevice deviceInfo = AnalyzeShortHeader( DataMessage, out hopCount );
            SendAckAndSetRouteTableCommand( deviceInfo );
        }

        /// <summary>
        /// Runs only when the USB-connected device is a ZigBee coordinator of type
        /// DataNetReceiverDevice, because only that type carries DataNetNetworkInfo. The packet
        /// must hold at least six bytes.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void NetworkParametersFunc( byte[] DataMessage )
        {
            if ( ( USBConnectedDeviceInfo != null ) && ( USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator ) && ( USBConnectedDeviceInfo is DataNetReceiverDevice ) )
            {
                // Bytes 2 to 4 are passed as they are, and byte 5 is passed as a flag that is true
                // when the byte is zero. When SetNetworkParameters returns true, every device is
                // switched off in the coordinator's view through TurnAllDevicesOff(false).
                if ( ((DataNetReceiverDevice)USBConnectedDeviceInfo).DataNetNetworkInfo.SetNetworkParameters( DataMessage[2], DataMessage[3], DataMessage[4], DataMessage[5] == 0) )
                    TurnAllDevicesOff( false );

                // Listeners are told about the network lock status each time these parameters
                // arrive, whether or not they changed.
                if ( UpdateNetworkLockStatusEvent != null )
                    UpdateNetworkLockStatusEvent( this, new DataNetDeviceEventArgs( USBConnectedDeviceInfo ) );

                if( SettingsFile.BaseSettings.PrintDEBUGMessages && SettingsFile.BaseSettings.PrintDEBUGMessages )
                {
                    WriteToLog( "   NetworkParametersFunc\n" );
                    WriteToLog( USBConnectedDeviceInfo.GetNetworkString() + "\n" );
                }
                // The flag is set before the routing-table refresh is queued, so any later
                // network-parameter packets skip this block while the flag stays true. The refresh
                // is therefore queued once rather than once per packet.
                if ( !NetworkInitializationCommandsWereAddedToQueue )
                {
                    NetworkInitializationCommandsWereAddedToQueue = true;
                    WriteToLog( "NetworkParametersFunc - CreateRefreshNetworkRoutingTablesCommand\n" );
                    AddCommandToQueue( CreateRefreshNetworkRoutingTablesCommand() );
                }
                // Marks the coordinator as having reported its status. Only after this is done is
                // it queued as for a device whose ReceivedStatus is true, for example in
                // ZigBeeDeviceAskForDataDownloadFunc.
                USBConnectedDeviceInfo.ReceivedStatus = true;
            }
        }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void NetworkCountersFunc( byte[] DataMessage )
        {
        }

        /// <summary>
        /// Handles a notice that a device has left the network. The sender is acknowledged first,
        /// and if the device is known it is moved to the offline and left state, its alarm state is
        /// cleared and its UI items are removed.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void DeviceLeavesNetwork( byte[] DataMessage )
        {
            byte hopCount;
            DataNetDevice dataNetDeviceInfo = AnalyzeShortHeader( DataMessage, out hopCount );
            SendAckAndSetRouteTableCommand( dataNetDeviceInfo );

            if ( dataNetDeviceInfo != null )
            {
                // The left-network event and the offline transition happen only for a device that
                // is still online, so a repeated notice does not call DataNetDeviceIsOffline
                // again.
                if ( !dataNetDeviceInfo.Offline )
                {
                    // The LeftNetwork guard stops a second DeviceLeftNetwork event being logged
                    // when the device had already left. NewDataWasAddedSinceLastSave marks the new
                    // event for the next save.
                    if ( !dataNetDeviceInfo.LeftNetwork )
                    {
                        dataNetDeviceInfo.EventList.Add( new EventInformation( EventTypeEnum.DeviceLeftNetwork ) );
                        dataNetDeviceInfo.NewDataWasAddedSinceLastSave = true;
                    }
                    DataNetDeviceIsOffline( dataNetDeviceInfo );
                    dataNetDeviceInfo.LeftNetwork = true;

                }
                // These clean-up steps run even when the device was already offline, so the icon,
                // alarm state and sensor buttons are always reset for a device that announces it
                // is leaving.
                dataNetDeviceInfo.UpdateIconState();
                dataNetDeviceInfo.ResetAlarmStatus();
                // Alarm listeners are told the device is no longer in alarm after the device's own
                // alarm status has been reset.
                DeviceAlarmStatusChange( dataNetDeviceInfo, false );
                dataNetDeviceInfo.RemoveAllSensorViewButtons();
                // The icon box reference is dropped after the sensor view buttons are removed, so
                // the device no longer points at any UI element.
                dataNetDeviceInfo.DeviceIconBox = null;
            }
        }

        /// <summary>
        /// A device asking to have its data downloaded is always acknowledged, but a
        /// DownloadUnsentData command is queued only when the device is known and has already
        /// reported its status. Requests from devices that have not reported are dropped, not
        /// deferred.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private void ZigBeeDeviceAskForDataDownloadFunc( byte[] DataMessage )
        {
            byte hopCount;
            DataNetDevice deviceInfo = AnalyzeShortHeader( DataMessage, out hopCount );

            SendAckAndSetRouteTableCommand( deviceInfo );
            if ( deviceInfo != null && deviceInfo.ReceivedStatus )
                AddCommandToQueue( CreateDownloadUnsentDataCommand( deviceInfo ) );
        }

        /// <summary>
        /// Handles a keep-alive report from the USB-connected GSM device. It completes a pending
        /// keep-alive command, and it brings the device back online if it was marked offline.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        private void GSMKeepAliveStatusFunc()
        {
            if ( USBConnectedDeviceInfo != null )
            {
                WriteToLog( USBConnectedDeviceInfo.GetLogInfoStampStr() + " - GSMKeepAliveStatusFunc\n" );
                if ( USBConnectedDeviceInfo.CommandQueue != null )
                {
                    CommandParameters currentCommandInfo = USBConnectedDeviceInfo.CommandQueue.GetCurrentCommand();
                    // AnswerReceived is called only when the command at the head of the queue is
                    // KeepGSMConnectionAlive, so a keep-alive that arrives while another command
                    // is pending does not complete that other command.
                    if ( ( currentCommandInfo != null ) && ( currentCommandInfo.CommandOpCode == OpCodeEnum.KeepGSMConnectionAlive ) )
                        AnswerReceived( USBConnectedDeviceInfo );
                }
                // A keep-alive from a device marked offline puts it back online and notifies both
                // the SMS and e-mail connectivity callbacks, each only if it has been assigned. A
                // device that is already online triggers no notifications.
                if ( USBConnectedDeviceInfo.Offline )
                {
                    USBConnectedDeviceInfo.Offline = false;
                    if ( SendConnectivityAlarmSMS != null )
                        SendConnectivityAlarmSMS( USBConnectedDeviceInfo );
                    if ( SendConnectivityAlarmEMail != null )
                        SendConnectivityAlarmEMail( USBConnectedDeviceInfo );
                }
            }
        }

        #endregion Receive Functions

        #region Set, Get, Create Functions

        /// <summary>
        /// Queues two calibration setup commands for the same parameter list, first with message
        /// index 1 (SetCalibrationData1) and then with index 2 (SetCalibrationData2), in that
        /// order. It returns false without queuing anything when the device is null, is a repeater
        /// or coordinator, or is offline.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public Boolean CalibrateLogger( DataNetDevice DataNetDeviceInfo, CalibrationParameterList CalibrationParametersL)
        {
            if ( (DataNetDeviceInfo != null) && !DataNetDeviceInfo.IsRepeaterOrCoordinator() && !DataNetDeviceInfo.Offline )
            {
                AddCommandToQueue( CreateCalibrationDataSetupCommand( DataNetDeviceInfo, CalibrationParametersL, (byte)1 ) );
                AddCommandToQueue( CreateCalibrationDataSetupCommand( DataNetDeviceInfo, CalibrationParametersL, (byte)2 ) );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queues a calibration setup command followed by a calibration data request for the same
        /// message index. The index and opcode depend on the device model and sensor type. A null
        /// parameter list returns BAD_PARAMETER_3 and queues nothing. DataNetDeviceInfo is read
        /// without a null check, so it must not be null.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public APIResult CreateCalibrationCommands( DataNetDevice DataNetDeviceInfo, SensorTypeEnum SensorType, System.Collections.Generic.List<CalibrationParameters> NewCalibrationParameters )
        {
            if ( NewCalibrationParameters != null)
            {
                // The six 910/920 family models use the two-message calibration scheme. Every
                // other model falls through to the single MiniDataNet calibration command.
                if ( ( DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ) || ( DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ) ||
                     ( DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ) || ( DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ) ||
                     ( DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910) || ( DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920 ) )
                {
                    // On the 910/920 models, analog sensors (signed or unsigned, internal or
                    // external), digital sensors and CO2 sensors use message index 1. Every other
                    // sensor type uses index 2. For example, a CO2Sensor queues
                    // SetCalibrationData1 then RequestCalibrationData with index 1.
                    if ( (SensorType == SensorTypeEnum.AnalogSensorSignedExternal) || (SensorType == SensorTypeEnum.AnalogSensorUnsignedExternal) ||
                         (SensorType == SensorTypeEnum.AnalogSensorSignedInternal) || (SensorType == SensorTypeEnum.AnalogSensorUnsignedInternal) ||
                         ( SensorType == SensorTypeEnum.DigitalSensor ) || ( SensorType == SensorTypeEnum.CO2Sensor ) )
                    {
                        AddCommandToQueue( CreateCalibrationDataSetupCommand( DataNetDeviceInfo, NewCalibrationParameters, (byte)1 ) );
                        AddCommandToQueue( CreateCalibrationDataRequestCommand( DataNetDeviceInfo, (byte)1 ) );
                    }
                    else
                    {
                        AddCommandToQueue( CreateCalibrationDataSetupCommand( DataNetDeviceInfo, NewCalibrationParameters, (byte)2 ) );
                        AddCommandToQueue( CreateCalibrationDataRequestCommand( DataNetDeviceInfo, (byte)2 ) );
                    }
                }
                else
                {
                    // MiniDataNet-style models take all calibration values in one
                    // SetMiniDataNetCalibration command, and then request calibration data with
                    // index 1.
                    AddCommandToQueue( CreateMiniDataNetCalibrationSetupCommand( DataNetDeviceInfo, NewCalibrationParameters ) );
                    AddCommandToQueue( CreateCalibrationDataRequestCommand( DataNetDeviceInfo, (byte)1 ) );
                }
                return APIResult.SUCCESS;
            }
            return APIResult.BAD_PARAMETER_3;
        }

        /// <summary>
        /// Queues a RequestZigBeeStatus command with CheckConnectionStatus false. The device must
        /// be non-null, not the coordinator and online, otherwise BAD_PARAMETER_3 is returned.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public APIResult RequestStatus( DataNetDevice DataNetDeviceInfo )
        {
            if ( ( DataNetDeviceInfo != null ) && ( DataNetDeviceInfo.DeviceType != DeviceTypeEnum.ZigBeeCoordinator ) && !DataNetDeviceInfo.Offline )
            {
                AddCommandToQueue( CreateDataLoggerStatusRequestCommand( DataNetDeviceInfo, false) );
                return APIResult.SUCCESS;
            }
            return APIResult.BAD_PARAMETER_3;
        }

        /// <summary>
        /// Queues a request for the device's DNS address and port. This is allowed only for a
        /// non-null, online device whose GSMSupported flag is set, and any other case returns
        /// BAD_PARAMETER_3.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public APIResult RequestDNSAddressPort( DataNetDevice DataNetDeviceInfo )
        {
            if ( ( DataNetDeviceInfo != null ) && ( DataNetDeviceInfo.GSMSupported ) && !DataNetDeviceInfo.Offline )
            {
                AddCommandToQueue( CreateRequestDNSAddressPortCommand( DataNetDeviceInfo ) );
                return APIResult.SUCCESS;
            }
            return APIResult.BAD_PARAMETER_3;
        }

        /// <summary>
        /// Uses the same GSM and online checks as RequestDNSAddressPort. The strings are shortened
        /// to 30 characters inside CreateSetDNSAddressPortCommand, not here.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public APIResult SetDNSAddressPort( DataNetDevice DataNetDeviceInfo, uint PortNumber, String DNSString, String APNString )
        {
            if ( ( DataNetDeviceInfo != null ) && ( DataNetDeviceInfo.GSMSupported ) && !DataNetDeviceInfo.Offline )
            {
                AddCommandToQueue( CreateSetDNSAddressPortCommand( DataNetDeviceInfo, PortNumber, DNSString, APNString ) );
                return APIResult.SUCCESS;
            }
            return APIResult.BAD_PARAMETER_3;
        }

        /// <summary>
        /// Queues the new GSM contact list for a non-null, online, GSM-capable device. The list
        /// itself is not checked here and is passed through as given.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public APIResult SetGSMContactInformation( DataNetDevice DataNetDeviceInfo, System.Collections.Generic.List<ContactInformation> ContactInfoList )
        {
            if ( ( DataNetDeviceInfo != null ) && ( DataNetDeviceInfo.GSMSupported ) && !DataNetDeviceInfo.Offline )
            {
                AddCommandToQueue( CreateSetGSMContactInformationCommand( DataNetDeviceInfo, ContactInfoList ) );
                return APIResult.SUCCESS;
            }
            return APIResult.BAD_PARAMETER_3;
        }

        /// <summary>
        /// Builds a command with the LoadDataFromFile flag set and no opcode assigned, so
        /// CommandOpCode keeps whatever value a new CommandParameters starts with.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateLoadDataFromFileCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters commandParamters = new CommandParameters();

            commandParamters.LoadDataFromFile = true;
            commandParamters.DataNetDeviceInfo = DataNetDeviceInfo;

            return commandParamters;
        }

        /// <summary>
        /// Builds a new logger setup command from a template command, choosing the opcode by device
        /// model. It copies the timing, alarm, mode and calibration fields, and forces some
        /// internal-sensor settings on the DNL808 and DNL810. The template is only read, never
        /// modified.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateDataLoggerSetupCommand( CommandParameters myCommand )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            // The DNL804, DNL808 and DNL810 each have a dedicated MiniDataNet setup opcode. Every
            // other model uses SetupZigBeeDataLogger.
            if( myCommand.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804 )
                newCommandParameters.CommandOpCode = OpCodeEnum.MiniDataNetExternalSensorLoggerSetup;
            else if ( myCommand.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808 )
                newCommandParameters.CommandOpCode = OpCodeEnum.MiniDataNetTemperatureSensorSetup;
            else if ( myCommand.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810 )
                newCommandParameters.CommandOpCode = OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup;
            else
                newCommandParameters.CommandOpCode = OpCodeEnum.SetupZigBeeDataLogger;

            newCommandParameters.DataNetDeviceInfo = myCommand.DataNetDeviceInfo;
            // The new setup signature is the device's current signature plus one, kept within 1 to
            // 255. The sum is cast to a byte, which wraps in the default unchecked context, and
            // Math.Max then lifts the result to at least 1. For example, 5 gives 6, and 255 gives
            // 0, which becomes 1. So the signature never becomes 0.
            newCommandParameters.SetupSignature = Math.Max((byte)(newCommandParameters.DataNetDeviceInfo.SetupSignature + 1), (byte)1);

            newCommandParameters.Comment = myCommand.Comment;

            newCommandParameters.TimeBetweenSamples = myCommand.TimeBetweenSamples;
            newCommandParameters.NumberOfSamplesBetweenTransmissions = myCommand.NumberOfSamplesBetweenTransmissions;
            newCommandParameters.NumberOfSamplesToAverage = myCommand.NumberOfSamplesToAverage;

            // The DNL808 and DNL810 always get InternalTemperatureOnSendData, whatever the
            // template asks for. Other models take the template's state.
            if ( ( myCommand.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808 ) || ( myCommand.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810 ) )
                newCommandParameters.InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOnSendData;
            else
                newCommandParameters.InternalTemperatureState = myCommand.InternalTemperatureState;

            newCommandParameters.InternalTemperatureHighAlarmValue = myCommand.InternalTemperatureHighAlarmValue;
            newCommandParameters.InternalTemperatureLowAlarmValue = myCommand.InternalTemperatureLowAlarmValue;
            newCommandParameters.InternalTemperatureHighWarningValue = myCommand.InternalTemperatureHighWarningValue;
            newCommandParameters.InternalTemperatureLowWarningValue = myCommand.InternalTemperatureLowWarningValue;
            newCommandParameters.InternalTemperatureActiveHighAlarm = myCommand.InternalTemperatureActiveHighAlarm;
            newCommandParameters.InternalTemperatureActiveHighWarning = myCommand.InternalTemperatureActiveHighWarning;
            newCommandParameters.InternalTemperatureActiveLowAlarm = myCommand.InternalTemperatureActiveLowAlarm;
            newCommandParameters.InternalTemperatureActiveLowWarning = myCommand.InternalTemperatureActiveLowWarning;

            // The DNL808 has its internal humidity forced off, and its humidity thresholds and
            // alarm flags are not copied, so they keep the defaults of a new CommandParameters.
            // Every other model copies the full humidity configuration from the template.
            if ( myCommand.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808 )
            {
                newCommandParameters.InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOff;
            }
            else
            {
                newCommandParameters.InternalHumidityState = myCommand.InternalHumidityState;
                newCommandParameters.InternalHumidityHighAlarmValue = myCommand.InternalHumidityHighAlarmValue;
                newCommandParameters.InternalHumidityLowAlarmValue = myCommand.InternalHumidityLowAlarmValue;
                newCommandParameters.InternalHumidityHighWarningValue = myCommand.InternalHumidityHighWarningValue;
                newCommandParameters.InternalHumidityLowWarningValue = myCommand.InternalHumidityLowWarningValue;
                newCommandParameters.InternalHumidityActiveHighAlarm = myCommand.InternalHumidityActiveHighAlarm;
                newCommandParameters.InternalHumidityActiveHighWarning = myCommand.InternalHumidityActiveHighWarning;
                newCommandParameters.InternalHumidityActiveLowAlarm = myCommand.InternalHumidityActiveLowAlarm;
                newCommandParameters.InternalHumidityActiveLowWarning = myCommand.InternalHumidityActiveLowWarning;
            }

            newCommandParameters.DataLoggerMode = myCommand.DataLoggerMode;
            newCommandParameters.DataLoggerMode2 = myCommand.DataLoggerMode2;

            newCommandParameters.AlarmDelay = myCommand.AlarmDelay;
            newCommandParameters.PreAlarmDelay = myCommand.PreAlarmDelay;
            newCommandParameters.AlarmDuration = myCommand.AlarmDuration;

            newCommandParameters.TCCompensationOn = myCommand.TCCompensationOn;

            newCommandParameters.CalibrationRunMode = myCommand.CalibrationRunMode;

            return newCommandParameters;
        }

        /// <summary>
        /// Builds a sensor setup command from a template. It first clamps the template's sensor
        /// index and sensor type into range, then copies the sensor definition field by field into
        /// the new command's SensorInfo, which must already exist on a freshly constructed
        /// CommandParameters.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateSensorSetupCommand( CommandParameters myCommand )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            // The DNL804 uses its MiniDataNet sensor setup opcode, and every other model uses
            // SetupZigBeeDataLoggerSensor.
            if( myCommand.DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804 )
                newCommandParameters.CommandOpCode = OpCodeEnum.MiniDataNetExternalSensorSensorSetup;
            else
                newCommandParameters.CommandOpCode = OpCodeEnum.SetupZigBeeDataLoggerSensor;

            newCommandParameters.DataNetDeviceInfo = myCommand.DataNetDeviceInfo;

            // The clamps write back into the caller's myCommand, so the template itself is
            // changed. An index above 3 becomes 3 and a negative index becomes 0. For example, 7
            // becomes 3 and -2 becomes 0.
            if ( myCommand.ExternalSensorIndex > 3 )
                myCommand.ExternalSensorIndex = 3;
            else if ( myCommand.ExternalSensorIndex < 0 )
                myCommand.ExternalSensorIndex = 0;

            // Types below AnalogSensorSignedExternal become AnalogSensorSignedExternal. Types
            // above MaximumSensorType are replaced with AnalogSensorUnsignedInternal, not with
            // MaximumSensorType.
            if ( myCommand.SensorInfo.SensorType < SensorTypeEnum.AnalogSensorSignedExternal )
                myCommand.SensorInfo.SensorType = SensorTypeEnum.AnalogSensorSignedExternal;
            else if ( myCommand.SensorInfo.SensorType > SensorTypeEnum.MaximumSensorType )
                myCommand.SensorInfo.SensorType = SensorTypeEnum.AnalogSensorUnsignedInternal;

            newCommandParameters.ExternalSensorIndex = myCommand.ExternalSensorIndex;

            newCommandParameters.SensorInfo.SensorType = myCommand.SensorInfo.SensorType;
            newCommandParameters.SensorInfo.SensorName = myCommand.SensorInfo.SensorName;
            newCommandParameters.SensorInfo.SensorUnit = myCommand.SensorInfo.SensorUnit;
            newCommandParameters.SensorInfo.ActiveSensor = myCommand.SensorInfo.ActiveSensor;
            newCommandParameters.SensorInfo.SensorType = myCommand.SensorInfo.SensorType;
            newCommandParameters.SensorInfo.UserDefinedSensor = myCommand.SensorInfo.UserDefinedSensor;
            newCommandParameters.SensorInfo.StartValue = myCommand.SensorInfo.StartValue;
            newCommandParameters.SensorInfo.StepValue = myCommand.SensorInfo.StepValue;
            newCommandParameters.SensorInfo.DefinedSensorDecimalPointLocation = myCommand.SensorInfo.DefinedSensorDecimalPointLocation;
            newCommandParameters.SensorInfo.SensorMinimum = myCommand.SensorInfo.SensorMinimum;
            newCommandParameters.SensorInfo.SensorMaximum = myCommand.SensorInfo.SensorMaximum;

            newCommandParameters.SensorInfo.DefinedFirstValue = myCommand.SensorInfo.DefinedFirstValue;
            newCommandParameters.SensorInfo.DefinedSecondValue = myCommand.SensorInfo.DefinedSecondValue;

            newCommandParameters.SensorInfo.HighAlarmValue = myCommand.SensorInfo.HighAlarmValue;
            newCommandParameters.SensorInfo.LowAlarmValue = myCommand.SensorInfo.LowAlarmValue;
            newCommandParameters.SensorInfo.HighWarningValue = myCommand.SensorInfo.HighWarningValue;
            newCommandParameters.SensorInfo.LowWarningValue = myCommand.SensorInfo.LowWarningValue;
            newCommandParameters.SensorInfo.ActiveHighAlarm = myCommand.SensorInfo.ActiveHighAlarm;
            newCommandParameters.SensorInfo.ActiveHighWarning = myCommand.SensorInfo.ActiveHighWarning;
            newCommandParameters.SensorInfo.ActiveLowAlarm = myCommand.SensorInfo.ActiveLowAlarm;
            newCommandParameters.SensorInfo.ActiveLowWarning = myCommand.SensorInfo.ActiveLowWarning;

            return newCommandParameters;
        }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateRequestGSMContactInformationCommand(DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters newCommandParameters = new CommandParameters();
            newCommandParameters.CommandOpCode = OpCodeEnum.RequestGSMContactInformation;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            return newCommandParameters;
        }

        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateRequestDNSAddressPortCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters newCommandParameters = new CommandParameters();
            newCommandParameters.CommandOpCode = OpCodeEnum.RequestDNSAddressPort;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            return newCommandParameters;
        }

        /// <summary>
        /// CheckConnectionStatus is carried on the command unchanged. RequestStatus always passes
        /// false.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateDataLoggerStatusRequestCommand( DataNetDevice DataNetDeviceInfo, Boolean CheckConnectionStatus)
        {
            CommandParameters newCommandParameters = new CommandParameters();
            newCommandParameters.CommandOpCode = OpCodeEnum.RequestZigBeeStatus;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            newCommandParameters.CheckConnectionStatus = CheckConnectionStatus;
            return newCommandParameters;
        }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateSensorStatusRequestCommand( DataNetDevice DataNetDeviceInfo, byte ExternalSensorIndex )
        {
            CommandParameters newCommandParameters = new CommandParameters();
            newCommandParameters.CommandOpCode = OpCodeEnum.RequestZigBeeSensorStatus;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            newCommandParameters.ExternalSensorIndex = ExternalSensorIndex;
            return newCommandParameters;
        }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateCalibrationDataRequestCommand( DataNetDevice DataNetDeviceInfo, byte CalibrationMessageIndex)
        {
            CommandParameters newCommandParameters = new CommandParameters();
            newCommandParameters.CommandOpCode = OpCodeEnum.RequestCalibrationData;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            newCommandParameters.CalibrationMessageIndex = CalibrationMessageIndex;
            return newCommandParameters;
        }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateDataNetBeepCommand( DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters newCommandParameters = new CommandParameters();
            newCommandParameters.CommandOpCode = OpCodeEnum.RequestZigBeeBeep;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            return newCommandParameters;
        }

        /// <summary>
        /// A CalibrationMessageIndex of 1 selects SetCalibrationData1, and any other value,
        /// including 0 or 3, selects SetCalibrationData2. The index is also stored as given. The
        /// list is stored by reference, so later changes to it by the caller are seen by the queued
        /// command.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateCalibrationDataSetupCommand( DataNetDevice DataNetDeviceInfo,
                                                                    System.Collections.Generic.List<CalibrationParameters> NewCalibrationParameters, byte CalibrationMessageIndex )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            if ( CalibrationMessageIndex == 1 )
                newCommandParameters.CommandOpCode = OpCodeEnum.SetCalibrationData1;
            else
                newCommandParameters.CommandOpCode = OpCodeEnum.SetCalibrationData2;

            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;

            newCommandParameters.NewCalibrationParameters = NewCalibrationParameters;
            newCommandParameters.CalibrationMessageIndex = CalibrationMessageIndex;

            return newCommandParameters;
        }

        /// <summary>
        /// Carries the whole calibration list in a single SetMiniDataNetCalibration command, with
        /// no message index, for models outside the 910/920 family.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateMiniDataNetCalibrationSetupCommand( DataNetDevice DataNetDeviceInfo, System.Collections.Generic.List<CalibrationParameters> NewCalibrationParameters )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.SetMiniDataNetCalibration;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            newCommandParameters.NewCalibrationParameters = NewCalibrationParameters;

            return newCommandParameters;
        }

        /// <summary>
        /// Besides building the command, this resets the device's DownloadStartTime to
        /// DateTime.MinValue at creation time, not when the command is sent. A null device throws
        /// here.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateDownloadUnsentDataCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.DownloadUnsentData;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            DataNetDeviceInfo.DownloadStartTime = DateTime.MinValue;

            return newCommandParameters;
        }

        /// <summary>
        /// A general builder for opcodes that need only the target device and no payload.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateCommand(DataNetDevice DataNetDeviceInfo, OpCodeEnum CommandOpCode)
        {
            CommandParameters newCommandParameters = new CommandParameters();
            newCommandParameters.CommandOpCode = CommandOpCode;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            return newCommandParameters;
        }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateDownloadAllDataCommand( DataNetDevice DataNetDeviceInfo)
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.DownloadAll;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;

            return newCommandParameters;
        }

        [Browsable(false)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public CommandParameters CreateCancelDownloadCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.CancelDownload;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;

            return newCommandParameters;
        }

        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateSetSerialNumberCommand( DataNetDevice DataNetDeviceInfo, UInt32 SerialNumber )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.SetSerialNumber;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            newCommandParameters.SerialNumber = SerialNumber;

            return newCommandParameters;
        }

        /// <summary>
        /// Always targets the USB-connected device rather than taking a device argument, and
        /// carries the new comment along with the serial number.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateSetCoordinatorSerialNumberCommand( UInt32 SerialNumber, String NewComment )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.SetCoordinatorSerialNumber;
            newCommandParameters.DataNetDeviceInfo = USBConnectedDeviceInfo;
            newCommandParameters.SerialNumber = SerialNumber;
            newCommandParameters.Comment = NewComment;

            return newCommandParameters;
        }

        /// <summary>
        /// The DNS and APN strings are cut to their first 30 characters. For example, a
        /// 45-character DNS name keeps characters 0 to 29. Neither string may be null, because
        /// Length is read without a check.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateSetDNSAddressPortCommand( DataNetDevice DataNetDeviceInfo, UInt32 PortNumber, String DNSString, String APNString )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.SetDNSAddressPort;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            newCommandParameters.PortNumber = PortNumber;
            newCommandParameters.DNSString = DNSString;
            newCommandParameters.APNString = APNString;

            if ( newCommandParameters.DNSString.Length > 30 )
                newCommandParameters.DNSString = newCommandParameters.DNSString.Substring( 0, 30 );
            if ( newCommandParameters.APNString.Length > 30 )
                newCommandParameters.APNString = newCommandParameters.APNString.Substring( 0, 30 );

            return newCommandParameters;
        }

        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateKeepGSMConnectionAliveCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.KeepGSMConnectionAlive;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;

            return newCommandParameters;
        }

        /// <summary>
        /// Builds a GSMContactsCommandParameters, which is returned through the CommandParameters
        /// type, and stores the contact list by reference without checking or copying it.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateSetGSMContactInformationCommand( DataNetDevice DataNetDeviceInfo, System.Collections.Generic.List<ContactInformation> ContactInfoList )
        {
            GSMContactsCommandParameters newCommandParameters = new GSMContactsCommandParameters();

            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;
            newCommandParameters.CommandOpCode = OpCodeEnum.SetGSMContactInformation;
            newCommandParameters.ContactInfoList = ContactInfoList;

            return newCommandParameters;
        }

        /// <summary>
        /// Wraps the PCResetAlarm opcode for the given device. Any local alarm state is not cleared
        /// here.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateResetAlarmCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.PCResetAlarm;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;

            return newCommandParameters;
        }

        /// <summary>
        /// Builds a command asking the device to store its current calibration as the factory
        /// default. The matching restore command follows.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateSaveCalibrationDataAsFactoryDefaultCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.SaveCalibrationDataAsFactoryDefault;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;

            return newCommandParameters;
        }

        [Browsable( false )]
        [EditorBrowsableAttribute( EditorBrowsableState.Never )]
        public CommandParameters CreateRestoreFactoryDefaultCalibrationDataCommand( DataNetDevice DataNetDeviceInfo )
        {
            CommandParameters newCommandParameters = new CommandParameters();

            newCommandParameters.CommandOpCode = OpCodeEnum.RestoreFactoryDefaultCalibrationData;
            newCommandParameters.DataNetDeviceInfo = DataNetDeviceInfo;

            return newCommandParameters;
        }

        #endregion Set, Get, Create Functions

        #endregion Private Functions
    }
}
