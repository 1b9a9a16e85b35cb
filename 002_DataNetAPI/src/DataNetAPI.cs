using System;
using System.Collections.Generic;
using System.IO.Ports;
using DataNetBase;
using DataNetBase.Properties;
using DataNetBase.Sensors;
using DataNetBase.Devices;
using System.Windows.Forms;
using AuxiliaryLibrary.Tools;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using MicroLabAPI;

namespace DataNetAPI
{
    #region CommandParameters


    /// <summary>
    /// Class that holds the Device setup parameters of all the DataNet devices.
    /// </summary>
    public class CommandParameters
    {

        #region Private Members


        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that determines if to send the command or just to change the device object.
        /// </summary>
        public bool SendCommand;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the OpCodeEnum.
        /// </summary>
        public OpCodeEnum CommandOpCode;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member Constructs The Setup signature byte with the oder of the same index of the current device 
        /// type in the device combo box.
        /// </summary>
        public Byte SetupSignature;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds data relevant to all devices.
        /// </summary>
        public DataNetDevice DataNetDeviceInfo;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member the holds the data logger mode of the device.
        /// </summary>
        public byte DataLoggerMode;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member the holds the data logger mode2 of the device.
        /// </summary>
        public byte DataLoggerMode2;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the device's sensors setup as far as the internal temperatire is concerned.
        /// </summary>
        public InternalTemperatureStateEnum InternalTemperatureState;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the device's sensors setup as far as the internal Humidity is concerned
        /// </summary>
        public InternalHumidityStateEnum InternalHumidityState;


        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that defines loggers firmware uploading process stage.
        /// </summary>
        public bool LoadDataFromFile;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the calibration message index.
        /// </summary>
        public byte CalibrationMessageIndex;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the new calibration parameters.
        /// </summary>
        public List<CalibrationParameters> NewCalibrationParameters;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the CheckConnectionStatus bool value.
        /// </summary>
        public bool CheckConnectionStatus;

        /// <summary>
        /// Holds the Internal Temperature Sensor StartPacketIndex used for almost all the Commands/Responses.
        /// StartPacketIndex holds the global data position of the parameter held by this command.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public int StartPacketIndex;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the Array for the firmware binary file data.
        /// </summary>
        public byte[] FirmwareDataArray;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the Memory address where data is going to save in it.
        /// </summary>
        public int MemoryAddress;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the Number Of Data Blocks,used when setting the data logger memory to zero.
        /// </summary>
        public short NumberOfDataBlocks;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the lock network boolean value for the lock network command.
        /// </summary>
        public bool LockNetwork;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the enable/disable temperature compensation boolean value for the SetTemperatureCalibrationRunModeCommand.
        /// </summary>
        public bool TCCompensationOn;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the enable/disable calibration of the external sensors boolean value for the SetTemperatureCalibrationRunModeCommand.
        /// </summary>
        public bool CalibrationRunMode;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the enable/disable calibration of the internal temperature sensor NTC type boolean value for the SetTemperatureCalibrationRunModeCommand.
        /// </summary>
        public bool InternalTemperatureNTCTypeOnCalibrationRunMode;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the ExternalAlarm state
        /// </summary>
        public bool ExternalAlarmStatus;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the MessageSequence value.
        /// </summary>
        public byte MessageSequence;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the DebugOpCodeByte value.
        /// </summary>
        public byte DebugOpCodeByte;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the DebugCommandParametersString value.
        /// </summary>
        public string DebugCommandParametersString;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds enable\disable value for command.
        /// used by the BypassEnableRepeaterCommand.
        /// </summary>
        public bool Enable;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Holds the boolean value of the commands that can run after reset.
        /// Currently used only with the SetLightSensorParametersCommand.
        /// </summary>
        public bool RunAfterReset;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the device test mode.
        /// </summary>
        public byte RepeaterTransmissionLevelTestMode;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// DeviceType that should be seen on the line when a loadder still exists.
        /// </summary>
        public byte WantedDeviceType;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds APN Authentication Port Number.
        /// </summary>
        public uint PortNumber;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds DNS string value.
        /// </summary>
        public string DNSString;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds APN Authentication string value.
        /// </summary>
        public string APNString;
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds a general used byte.
        /// </summary>
        public byte GeneralUsedByte;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        /// <summary>
        /// Member that holds the device serial number.
        /// </summary>
        public UInt32 SerialNumber;

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Member that holds the device comment.
        /// </summary>
        public string Comment;


        /// <summary>
        /// Member that holds the device's TimeBetweenSamples in Minutes.
        /// </summary>
        public UInt16 TimeBetweenSamples;
        /// <summary>
        /// Member that holds the device's NumberOfSamplesBetweenTransmissions..
        /// </summary>
        public byte NumberOfSamplesBetweenTransmissions;

        /* Each internal sensor has the following parameters:*/

        /// <summary>
        /// Member that holds the High Alarm Value.
        /// </summary>
        public Single InternalTemperatureHighAlarmValue;
        /// <summary>
        /// Member that holds the Low Alarm Value.
        /// </summary>
        public Single InternalTemperatureLowAlarmValue;
        /// <summary>
        /// Member that holds the High Warning Value.
        /// </summary>
        public Single InternalTemperatureHighWarningValue;
        /// <summary>
        /// Member that holds the Low Warning Value.
        /// </summary>
        public Single InternalTemperatureLowWarningValue;

        /// <summary>
        /// Member that holds the High Alarm Value.
        /// </summary>
        public Single InternalHumidityHighAlarmValue;
        /// <summary>
        /// Member that holds the Low Alarm Value.
        /// </summary>
        public Single InternalHumidityLowAlarmValue;
        /// <summary>
        /// Member that holds the High Warning Value.
        /// </summary>
        public Single InternalHumidityHighWarningValue;
        /// <summary>
        /// Member that holds the Low Warning Value.
        /// </summary>
        public Single InternalHumidityLowWarningValue;
        /// <summary>
        /// Member that holds the ActiveHighAlarm's bool value.
        /// </summary>
        public bool InternalTemperatureActiveHighAlarm;
        /// <summary>
        /// Member that holds the ActiveLowAlarm's bool value.
        /// </summary>
        public bool InternalTemperatureActiveLowAlarm;
        /// <summary>
        /// Member that holds the ActiveHighWarning's bool value.
        /// </summary>
        public bool InternalTemperatureActiveHighWarning;
        /// <summary>
        /// Member that holds the ActiveLowWarning's bool value.
        /// </summary>
        public bool InternalTemperatureActiveLowWarning;
        /// <summary>
        /// Member that holds the ActiveHighAlarm's bool value.
        /// </summary>
        public bool InternalHumidityActiveHighAlarm;
        /// <summary>
        /// Member that holds the ActiveLowAlarm's bool value.
        /// </summary>
        public bool InternalHumidityActiveLowAlarm;
        /// <summary>
        /// Member that holds the ActiveHighWarning's bool value.
        /// </summary>
        public bool InternalHumidityActiveHighWarning;
        /// <summary>
        /// Member that holds the ActiveLowWarning's bool value.
        /// </summary>
        public bool InternalHumidityActiveLowWarning;

        /// <summary>
        /// Member that holds the externalSensors setup parameters.
        /// </summary>
        public	byte	ExternalSensorIndex;
        /// <summary>
        /// Member that holds sensor parameters.
        /// </summary>
        public SensorInformation SensorInfo;

        /// <summary>
        /// Member that holds the light sensor parameter Alarm Delay in minutes.
        /// </summary>
        public	System.UInt16 AlarmDelay;
        /// <summary>
        /// Member that holds the light sensor parameter PreAlarm Delay in minutes.
        /// </summary>
        public	System.UInt16 PreAlarmDelay;
        /// <summary>
        /// Member that holds the light sensor parameter Alarm Duration in seconds.
        /// </summary>
        public	System.UInt16 AlarmDuration;
        /// <summary>
        /// Member that holds the light sensor parameter IndicateAlarmOnPreAlarm.
        /// </summary>
        public	bool IndicateAlarmOnPreAlarm;
        /// <summary>
        /// Holds the NumberOfSamplesToAverage.
        /// </summary>
        public byte NumberOfSamplesToAverage;

        #endregion Public Members

        #region Public Variables


        /// <summary>
        /// Member that holds if the internal temperature is active or not.    
        /// </summary>
        public bool InternalTemperatureActive
        {
            get
            {
                // True only for the OnSendData state. Any other enum value reads as inactive.
                if (InternalTemperatureState == InternalTemperatureStateEnum.InternalTemperatureOnSendData)
                    return true;
                else
                    return false;
            }
            set
            {
                // Setting false always selects InternalTemperatureOff, so any other non-send state
                // is lost on a round trip.
                if (value == true)
                    InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOnSendData;
                else
                    InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOff;
            }
        }

        /// <summary>
        /// Member that holds if the internal humidity is active or not.    
        /// </summary>
        public bool InternalHumidityActive
        {
            get
            {
                // True only for the OnSendData state.
                if (InternalHumidityState == InternalHumidityStateEnum.InternalHumidityOnSendData)
                    return true;
                else
                    return false;
            }
            set
            {
                // Setting false always selects InternalHumidityOff.
                if (value == true)
                    InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOnSendData;
                else
                    InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOff;
            }
        }

        #endregion Public Variables

        #region Constructors
        /// <summary>
        /// This constructor creates the right command parameters from an existing one.
        /// </summary>
        /// <param name="OriginalCommandParameters"></param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters(CommandParameters OriginalCommandParameters)
        {
            // Reference-type members are shared with the source, not duplicated: the device, the
            // calibration list and the firmware array. Changing their contents through either
            // object affects both. Members not assigned here, such as StartPacketIndex,
            // MemoryAddress, SetupSignature and SerialNumber-related network settings, keep their
            // default values.
            SendCommand = OriginalCommandParameters.SendCommand;
            CommandOpCode = OriginalCommandParameters.CommandOpCode;
            DataNetDeviceInfo = OriginalCommandParameters.DataNetDeviceInfo;
            Comment = OriginalCommandParameters.Comment;
            DataLoggerMode = OriginalCommandParameters.DataLoggerMode;
            DataLoggerMode2 = OriginalCommandParameters.DataLoggerMode2;

            TimeBetweenSamples = OriginalCommandParameters.TimeBetweenSamples;
            NumberOfSamplesBetweenTransmissions = OriginalCommandParameters.NumberOfSamplesBetweenTransmissions;

            InternalTemperatureState = OriginalCommandParameters.InternalTemperatureState;
            InternalHumidityState = OriginalCommandParameters.InternalHumidityState;

            InternalTemperatureHighAlarmValue = OriginalCommandParameters.InternalTemperatureHighAlarmValue;
            InternalTemperatureLowAlarmValue = OriginalCommandParameters.InternalTemperatureLowAlarmValue;
            InternalHumidityHighAlarmValue = OriginalCommandParameters.InternalHumidityHighAlarmValue;
            InternalHumidityLowAlarmValue = OriginalCommandParameters.InternalHumidityLowAlarmValue;
            InternalTemperatureHighWarningValue = OriginalCommandParameters.InternalTemperatureHighWarningValue;
            InternalTemperatureLowWarningValue = OriginalCommandParameters.InternalTemperatureLowWarningValue;
            InternalHumidityHighWarningValue = OriginalCommandParameters.InternalHumidityHighWarningValue;
            InternalHumidityLowWarningValue = OriginalCommandParameters.InternalHumidityLowWarningValue;

            InternalTemperatureActiveHighAlarm = OriginalCommandParameters.InternalTemperatureActiveHighAlarm;
            InternalTemperatureActiveLowAlarm = OriginalCommandParameters.InternalTemperatureActiveLowAlarm;
            InternalTemperatureActiveHighWarning = OriginalCommandParameters.InternalTemperatureActiveHighWarning;
            InternalTemperatureActiveLowWarning = OriginalCommandParameters.InternalTemperatureActiveLowWarning;
            InternalHumidityActiveHighAlarm = OriginalCommandParameters.InternalHumidityActiveHighAlarm;
            InternalHumidityActiveLowAlarm = OriginalCommandParameters.InternalHumidityActiveLowAlarm;
            InternalHumidityActiveHighWarning = OriginalCommandParameters.InternalHumidityActiveHighWarning;
            InternalHumidityActiveLowWarning = OriginalCommandParameters.InternalHumidityActiveLowWarning;

            ExternalSensorIndex = OriginalCommandParameters.ExternalSensorIndex;
            // SensorInfo is rebuilt through SensorInformation.Create instead of reusing the source
            // reference.
            SensorInfo = SensorInformation.Create(OriginalCommandParameters.SensorInfo);
            LoadDataFromFile = OriginalCommandParameters.LoadDataFromFile;
            CalibrationMessageIndex = OriginalCommandParameters.CalibrationMessageIndex;
            NewCalibrationParameters = OriginalCommandParameters.NewCalibrationParameters;
            CheckConnectionStatus = OriginalCommandParameters.CheckConnectionStatus;
            FirmwareDataArray = OriginalCommandParameters.FirmwareDataArray;

            AlarmDelay = OriginalCommandParameters.AlarmDelay;
            PreAlarmDelay = OriginalCommandParameters.PreAlarmDelay;
            AlarmDuration = OriginalCommandParameters.AlarmDuration;

            SerialNumber = OriginalCommandParameters.SerialNumber;
            IndicateAlarmOnPreAlarm = OriginalCommandParameters.IndicateAlarmOnPreAlarm;
            LockNetwork = OriginalCommandParameters.LockNetwork;
            NumberOfSamplesToAverage = OriginalCommandParameters.NumberOfSamplesToAverage;
            TCCompensationOn = OriginalCommandParameters.TCCompensationOn;
            CalibrationRunMode = OriginalCommandParameters.CalibrationRunMode;
            InternalTemperatureNTCTypeOnCalibrationRunMode = OriginalCommandParameters.InternalTemperatureNTCTypeOnCalibrationRunMode;

            DebugOpCodeByte = OriginalCommandParameters.DebugOpCodeByte;
            DebugCommandParametersString = OriginalCommandParameters.DebugCommandParametersString;
            Enable = OriginalCommandParameters.Enable;
            WantedDeviceType = OriginalCommandParameters.WantedDeviceType;
        }

        // Constructor for the SetCalibrationParameters command.
        /// <summary>
        /// Constructor for the SetCalibrationParameters command.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters()
        {
            // Defaults to sending the command, with an empty sensor on input 0 and no calibration
            // or firmware data.
            SensorInfo = new SensorInformation(0);
            SendCommand = true;
            LoadDataFromFile = false;
            NewCalibrationParameters = null;
            CheckConnectionStatus = false;
            FirmwareDataArray = null;
        }
        public CommandParameters(DataNetDevice DataNetDeviceInfoSource)
        {
            // These device types use the ZigBee data logger setup op code. The DNL810 uses the
            // temperature/humidity mini setup, and every other type falls back to the
            // temperature-only mini setup.
            if ((DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.DNL910) ||
                (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.DNL920) ||
                (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.DNL910PA) ||
                (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.DNL920PA) ||
                (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.USB910) ||
                (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.USB920))
                CommandOpCode = OpCodeEnum.SetupZigBeeDataLogger;
            else if (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.DNL810)
                CommandOpCode = OpCodeEnum.MiniDataNetTemperatureHumiditySensorSetup;
            else
                CommandOpCode = OpCodeEnum.MiniDataNetTemperatureSensorSetup;

            DataNetDeviceInfo = DataNetDeviceInfoSource;

            Comment = DataNetDeviceInfoSource.Comment;

            TimeBetweenSamples = DataNetDeviceInfoSource.TimeBetweenSamples;
            NumberOfSamplesBetweenTransmissions = DataNetDeviceInfoSource.NumberOfSamplesBetweenTransmissions;
            NumberOfSamplesToAverage = DataNetDeviceInfoSource.NumberOfSamplesToAverage;

            // The internal limits are read only when at least two sensors are listed. Index 0 is
            // treated as internal temperature and index 1 as internal humidity. With fewer
            // sensors, these fields and both states keep their default values.
            if ((DataNetDeviceInfoSource.SensorInfoList != null) && (DataNetDeviceInfoSource.SensorInfoList.Count >= 2))
            {
                // A DNL808 always gets internal temperature switched on, whatever the sensor's own
                // ActiveSensor flag says.
                if ((DataNetDeviceInfoSource.SensorInfoList[0].ActiveSensor) || (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.DNL808))
                    InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOnSendData;
                else
                    InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOff;

                InternalTemperatureHighAlarmValue = DataNetDeviceInfoSource.SensorInfoList[0].HighAlarmValue;
                InternalTemperatureLowAlarmValue = DataNetDeviceInfoSource.SensorInfoList[0].LowAlarmValue;
                InternalTemperatureHighWarningValue = DataNetDeviceInfoSource.SensorInfoList[0].HighWarningValue;
                InternalTemperatureLowWarningValue = DataNetDeviceInfoSource.SensorInfoList[0].LowWarningValue;
                InternalTemperatureActiveHighAlarm = DataNetDeviceInfoSource.SensorInfoList[0].ActiveHighAlarm;
                InternalTemperatureActiveHighWarning = DataNetDeviceInfoSource.SensorInfoList[0].ActiveHighWarning;
                InternalTemperatureActiveLowAlarm = DataNetDeviceInfoSource.SensorInfoList[0].ActiveLowAlarm;
                InternalTemperatureActiveLowWarning = DataNetDeviceInfoSource.SensorInfoList[0].ActiveLowWarning;

                if (DataNetDeviceInfoSource.SensorInfoList[1].ActiveSensor)
                    InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOnSendData;
                else
                    InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOff;

                InternalHumidityHighAlarmValue = DataNetDeviceInfoSource.SensorInfoList[1].HighAlarmValue;
                InternalHumidityLowAlarmValue = DataNetDeviceInfoSource.SensorInfoList[1].LowAlarmValue;
                InternalHumidityHighWarningValue = DataNetDeviceInfoSource.SensorInfoList[1].HighWarningValue;
                InternalHumidityLowWarningValue = DataNetDeviceInfoSource.SensorInfoList[1].LowWarningValue;
                InternalHumidityActiveHighAlarm = DataNetDeviceInfoSource.SensorInfoList[1].ActiveHighAlarm;
                InternalHumidityActiveHighWarning = DataNetDeviceInfoSource.SensorInfoList[1].ActiveHighWarning;
                InternalHumidityActiveLowAlarm = DataNetDeviceInfoSource.SensorInfoList[1].ActiveLowAlarm;
                InternalHumidityActiveLowWarning = DataNetDeviceInfoSource.SensorInfoList[1].ActiveLowWarning;
            }

            // DataLoggerMode is rebuilt from flags. 32 is set when temperature is not shown in
            // Celsius, 1 when the device status is running, and 64 for
            // indicate-alarm-on-pre-alarm. For example, a running Fahrenheit device with pre-alarm
            // indication gets 1 | 32 | 64 = 97.
            DataLoggerMode = 0;
            
            if (!DataNetDeviceInfoSource.ShowTemperatureInCelsius)
                DataLoggerMode |= 32;

            if (DataNetDeviceInfoSource.StatusRun)
            {
                DataLoggerMode |= 1;
            }

            if (DataNetDeviceInfoSource.IndicateAlarmOnPreAlarm)
                DataLoggerMode |= 64;

            // Mode2 is taken over unchanged from the device rather than rebuilt from flags.
            DataLoggerMode2 = DataNetDeviceInfoSource.LoggerMode2;

            AlarmDelay = DataNetDeviceInfoSource.AlarmDelay;
            PreAlarmDelay = DataNetDeviceInfoSource.PreAlarmDelay;
            AlarmDuration = DataNetDeviceInfoSource.AlarmDuration;

            TCCompensationOn = DataNetDeviceInfoSource.TCCompensationOn;
            CalibrationRunMode = DataNetDeviceInfoSource.CalibrationRunMode;
            InternalTemperatureNTCTypeOnCalibrationRunMode = DataNetDeviceInfoSource.InternalTemperatureNTCTypeOnCalibrationRunMode;


        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public CommandParameters(DataNetDevice DataNetDeviceInfoSource, SensorInformation SensorInfoSource)
        {
            // DNL804 external sensors use the mini setup op code, and all other devices use the
            // ZigBee sensor setup.
            if (DataNetDeviceInfoSource.DeviceType == DeviceTypeEnum.DNL804)
                CommandOpCode = OpCodeEnum.MiniDataNetExternalSensorSensorSetup;
            else
                CommandOpCode = OpCodeEnum.SetupZigBeeDataLoggerSensor;

            DataNetDeviceInfo = DataNetDeviceInfoSource;
            // SensorInput is cast to byte after subtracting 2, so input 2 maps to index 0. The
            // result is then capped at 3, so ExternalSensorIndex stays in 0..3 as
            // ValidSensorSetupParameters requires.
            ExternalSensorIndex = (byte)(SensorInfoSource.SensorInput - 2);
            if (ExternalSensorIndex > 3)
                ExternalSensorIndex = 3;
            else if (ExternalSensorIndex < 0)
                ExternalSensorIndex = 0;

            // Only the setup-related fields of the source sensor are carried over, into a new
            // SensorInformation built on the same SensorInput.
            SensorInfo = CreateSensorInfoCommandParameters(SensorInfoSource);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public SensorInformation	CreateSensorInfoCommandParameters(SensorInformation SensorInfoSource)
        {
            SensorInformation RetSensorInfo = new SensorInformation(SensorInfoSource.SensorInput)
            { 
                SensorExists = SensorInfoSource.SensorExists, ActiveSensor = SensorInfoSource.ActiveSensor,
                SensorType = SensorInfoSource.SensorType, SensorName = SensorInfoSource.SensorName,
                SensorUnit = SensorInfoSource.SensorUnit, 
                UserDefinedSensor = SensorInfoSource.UserDefinedSensor, StartValue = SensorInfoSource.StartValue, 
                StepValue = SensorInfoSource.StepValue, DefinedSensorDecimalPointLocation = SensorInfoSource.DefinedSensorDecimalPointLocation, 
                DefinedFirstValue = SensorInfoSource.DefinedFirstValue, DefinedSecondValue = SensorInfoSource.DefinedSecondValue, 
                HighAlarmValue = SensorInfoSource.HighAlarmValue, LowAlarmValue = SensorInfoSource.LowAlarmValue, 
                HighWarningValue = SensorInfoSource.HighWarningValue, LowWarningValue = SensorInfoSource.LowWarningValue, 
                ActiveHighAlarm = SensorInfoSource.ActiveHighAlarm, ActiveHighWarning = SensorInfoSource.ActiveHighWarning, 
                ActiveLowAlarm = SensorInfoSource.ActiveLowAlarm, ActiveLowWarning = SensorInfoSource.ActiveLowWarning
            };
            return RetSensorInfo;
        }

        #endregion Constructors


        /// <summary>
        /// Function that checks if the command parameters for the SetupZigBeeDataLoggerCommand are valid.
        /// </summary>
        /// <param name="ErrorString">String that holds a message about the error if exists.</param>
        /// <returns>if the data logger setup parameters are valid or not.</returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool	ValidDataLoggerSetupParameters(ref string ErrorString)
        {
            ErrorString = "No Error";
            if (DataNetDeviceInfo == null)
            {
                ErrorString = "Device reference is null";
                return false;
            }
            // Internal temperature and humidity are counted here on top of the device's active
            // external sensors. The total sets the transmission limit in the overload below.
            int NumberOfActiveSensors = DataNetDeviceInfo.GetNumberOfActiveExternalSensors();
            if (InternalTemperatureActive == true)
                NumberOfActiveSensors++;
            if (InternalHumidityActive == true)
                NumberOfActiveSensors++;

            // The overload repeats the null check on the device and sets ErrorString on every
            // failure path.
            return ValidDataLoggerSetupParameters(NumberOfActiveSensors, ref ErrorString);

        }

        /// <summary>
        /// Function that checks if the command parameters for the SetupZigBeeDataLoggerCommand are valid.
        /// </summary>
        /// <param name="ErrorString">String that holds a message about the error if exists.</param>
        /// <returns>if the data logger setup parameters are valid or not.</returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool ValidDataLoggerSetupParameters(int NumberOfActiveSensors, ref string ErrorString)
        {
            if (DataNetDeviceInfo == null)
            {
                ErrorString = "Device reference is null";
                return false;
            }
            // A null Comment is not caught here, because only the empty string is compared.
            if (Comment == "")
            {
                ErrorString = "Comment is empty";
                return false;
            }
            // Repeaters only need a non-empty comment. Sampling, sensor count, averaging and alarm
            // checks are skipped for them, and note that Validation.ValidateString is not applied
            // to their comment.
            if (DataNetDeviceInfo.IsRepeater)
            {
                return true;
            }

            // The interval is in minutes and must be 1..64800. The upper bound, 64800 minutes, is
            // 45 days.
            if ((TimeBetweenSamples < 1) || (TimeBetweenSamples > 64800))
            {
                ErrorString = "TimeBetweenSamples error. should be between 1 to 64800";
                return false;
            }
            if (NumberOfActiveSensors < 1)
            {
                ErrorString = "NumberOfActiveSensors < 1";
                return false;
            }
            // Each active sensor is budgeted two units out of 50, and integer division rounds
            // down. One sensor allows up to 25 samples per transmission, two allow 12, three allow
            // 8. More than 25 active sensors gives 0, so no count of samples can pass.
            int MaxNumberOfSamplesBetweenTransmissions = 50 / (NumberOfActiveSensors*2);
            if ((NumberOfSamplesBetweenTransmissions < 1) || (NumberOfSamplesBetweenTransmissions > MaxNumberOfSamplesBetweenTransmissions))
            {
                ErrorString = "Device NumberOfSamplesBetweenTransmissions is illegal";
                return false;
            }
            // Averaging accepts 0..10 samples.
            if ((NumberOfSamplesToAverage < 0) || (NumberOfSamplesToAverage > 10))
            {
                ErrorString = "NumberOfSamplesToAverage is illegal. should be between 0 to 10";
                return false;
            }
            if (Validation.ValidateString(Comment) == false)
            {
                ErrorString = "Comment string is illegal";
                return false;
            }
	
            // ErrorString is set before the alarm checks so that every early false below returns
            // this message. It is replaced only on success.
            ErrorString = "public sensors Alarm configuration is illegal";
            // Limits are checked only if both sides are enabled, and each pair must be strictly
            // ordered: high alarm above high warning above low warning above low alarm. For
            // example, a high alarm of 30 with a high warning of 30 fails, because equal values
            // are rejected.
            if (InternalTemperatureActive)
            {
                if (InternalTemperatureActiveHighAlarm)
                {
                    if ((InternalTemperatureActiveHighWarning) && (InternalTemperatureHighAlarmValue <= InternalTemperatureHighWarningValue))
                        return false;
                    if ((InternalTemperatureActiveLowWarning) && (InternalTemperatureHighAlarmValue <= InternalTemperatureLowWarningValue))
                        return false;
                    if ((InternalTemperatureActiveLowAlarm) && (InternalTemperatureHighAlarmValue <= InternalTemperatureLowAlarmValue))
                        return false;
                }
                if (InternalTemperatureActiveHighWarning)
                {
                    if ((InternalTemperatureActiveLowWarning) && (InternalTemperatureHighWarningValue <= InternalTemperatureLowWarningValue))
                        return false;
                    if ((InternalTemperatureActiveLowAlarm) && (InternalTemperatureHighWarningValue <= InternalTemperatureLowAlarmValue))
                        return false;
                }
                // The low warning must lie strictly above the low alarm whenever both are enabled.
                if ((InternalTemperatureActiveLowWarning) && (InternalTemperatureActiveLowAlarm) && (InternalTemperatureLowWarningValue <= InternalTemperatureLowAlarmValue))
                    return false;
            }
            // Same ordering rules as for temperature, applied to the humidity limits.
            if (InternalHumidityActive)
            {
                if (InternalHumidityActiveHighAlarm)
                {
                    if ((InternalHumidityActiveHighWarning) && (InternalHumidityHighAlarmValue <= InternalHumidityHighWarningValue))
                        return false;
                    if ((InternalHumidityActiveLowWarning) && (InternalHumidityHighAlarmValue <= InternalHumidityLowWarningValue))
                        return false;
                    if ((InternalHumidityActiveLowAlarm) && (InternalHumidityHighAlarmValue <= InternalHumidityLowAlarmValue))
                        return false;
                }
                if (InternalHumidityActiveHighWarning)
                {
                    if ((InternalHumidityActiveLowWarning) && (InternalHumidityHighWarningValue <= InternalHumidityLowWarningValue))
                        return false;
                    if ((InternalHumidityActiveLowAlarm) && (InternalHumidityHighWarningValue <= InternalHumidityLowAlarmValue))
                        return false;
                }
                if ((InternalHumidityActiveLowWarning) && (InternalHumidityActiveLowAlarm) && (InternalHumidityLowWarningValue <= InternalHumidityLowAlarmValue))
                    return false;
            }

            ErrorString = "";
            ErrorString = "No Error";
            return true;

        }

        /// <summary>
        /// Function that checks if the command parameters for the SetupExternalSensorCommand are valid.
        /// </summary>
        /// <param name="ErrorString">String that holds a message about the error if exists.</param>
        /// <returns>if the external sensor setup parameters are valid or not.</returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool ValidSensorSetupParameters(ref string ErrorString)
        {
            ErrorString = "No Error";
            if (DataNetDeviceInfo == null)
            {
                ErrorString = "Device reference is null";
                return false;
            }
            // ValidSensorSetupParameters rejects any index above 3, the same bound the sensor
            // constructor clamps to.
            if (ExternalSensorIndex > 3)
            {
                ErrorString = "ExternalSensorIndex > 3";
                return false;
            }
            if (ExternalSensorIndex < 0)
            {
                ErrorString = "ExternalSensorIndex < 0";
                return false;
            }
            // The sensor held by this object is checked, not one taken from the device.
            return ValidSensorSetupParameters(SensorInfo, ref ErrorString);
        }

        /// <summary>
        /// Function that checks if the command parameters for the SetupExternalSensorCommand are valid.
        /// </summary>
        /// <param name="ErrorString">String that holds a message about the error if exists.</param>
        /// <returns>if the external sensor setup parameters are valid or not.</returns>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool ValidSensorSetupParameters(SensorInformation ValidateSensorInfo, ref string ErrorString)
        {
            // A sensor that does not exist passes without any further checks. ErrorString keeps
            // whatever value the caller left in it.
            if (ValidateSensorInfo.SensorExists == false)
            {
                return true;
            }
            if (ValidateSensorInfo.SensorType < 0)
            {
                ErrorString = "SensorType is illegal";
                return false;
            }
            // SensorType must lie in 0..15 as an integer.
            if ((int)ValidateSensorInfo.SensorType > 15)
            {
                ErrorString = "SensorType is illegal";
                return false;
            }
            if (Validation.ValidateString(ValidateSensorInfo.SensorName) == false)
            {
                ErrorString = "SensorName is illegal";
                return false;
            }
            if (Validation.ValidateString(ValidateSensorInfo.SensorUnit) == false)
            {
                ErrorString = "SensorUnit is illegal";
                return false;
            }

            // Same strict ordering of the four limits as for the internal sensors. It is enforced
            // only when the sensor is active, and the ActiveSensor flag is set independently of
            // SensorExists.
            ErrorString = "External sensor Alarm configuration is illegal";
            if (ValidateSensorInfo.ActiveSensor)
            {
                if (ValidateSensorInfo.ActiveHighAlarm)
                {
                    if ((ValidateSensorInfo.ActiveHighWarning) && (ValidateSensorInfo.HighAlarmValue <= ValidateSensorInfo.HighWarningValue))
                        return false;
                    if ((ValidateSensorInfo.ActiveLowWarning) && (ValidateSensorInfo.HighAlarmValue <= ValidateSensorInfo.LowWarningValue))
                        return false;
                    if ((ValidateSensorInfo.ActiveLowAlarm) && (ValidateSensorInfo.HighAlarmValue <= ValidateSensorInfo.LowAlarmValue))
                        return false;
                }
                if (ValidateSensorInfo.ActiveHighWarning)
                {
                    if ((ValidateSensorInfo.ActiveLowWarning) && (ValidateSensorInfo.HighWarningValue <= ValidateSensorInfo.LowWarningValue))
                        return false;
                    if ((ValidateSensorInfo.ActiveLowAlarm) && (ValidateSensorInfo.HighWarningValue <= ValidateSensorInfo.LowAlarmValue))
                        return false;
                }
                if ((ValidateSensorInfo.ActiveLowWarning) && (ValidateSensorInfo.ActiveLowAlarm) && (ValidateSensorInfo.LowWarningValue <= ValidateSensorInfo.LowAlarmValue))
                    return false;
            }

            ErrorString = "No Error";
            return true;
        }
    }
    #endregion CommandParameters




    #region DataNetDeviceMessageEventArgs
    /// <summary>
    /// Class that holds data for DataNetDeviceMessageEventFired Event
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class DataNetDeviceMessageEventArgs : DataNetDeviceEventArgs
    {
        #region Public Variables
        /// <summary>
        /// Member that holds the command OpCode.
        /// </summary>
        public OpCodeEnum CommandOpCode;
        #endregion Public Variables

        #region Constructors
        /// <summary>
        /// Function that saves the CommandOpCode member.
        /// </summary>
        /// <param name="DataNetDeviceInfo">The source device information.</param>
        /// <param name="CommandOpCode">The command OpCode.</param>
        public DataNetDeviceMessageEventArgs(DataNetDevice DataNetDeviceInfo, OpCodeEnum CommandOpCode)
            : base(DataNetDeviceInfo)
        {
            // The op code identifies which command the event reports; the device itself is passed
            // to the base class.
            this.CommandOpCode = CommandOpCode;
        }
        #endregion Constructors
    }
    #endregion DataNetDeviceMessageEventArgs


}
