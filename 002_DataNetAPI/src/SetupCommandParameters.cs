/*
 * Prepares a setup command for a DataNet logger. Four external sensor slots mirror the device's
 * sensor entries 2 to 5, and the inherited logger fields hold sampling, alarm and internal
 * temperature and humidity settings. Callers edit the slots or the logger fields through the
 * Update methods, or clear them with ResetSetupCommandParameters. CreateSensorSetupCommadsList
 * first runs IsSetupCommandParametersValid, then, for the device types it handles, emits one
 * CommandParameters per slot whose settings differ from what the device currently reports, tagged
 * with its slot as ExternalSensorIndex.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.ComponentModel;
using System.Drawing.Design;

using DataNetBase.Sensors;
using DataNetBase.Devices;

namespace DataNetAPI
{
    public class SetupCommandParameters : CommandParameters
    {
        /// <summary>
        /// Four slots; slot j corresponds to the device's SensorInfoList[j + 2]. Any slot may be
        /// null, and the methods that read slots skip null ones.
        /// </summary>
        public SensorInformation[] SensorInfoArray;

        #region Constructors
        /// <summary>
        /// A slot is filled only when the device has an entry at j + 2. Example: a SensorInfoList
        /// of 4 entries fills slots 0 and 1 from entries 2 and 3 and leaves slots 2 and 3 null; a
        /// null list leaves all four null.
        /// </summary>
        public SetupCommandParameters(DataNetDevice DataNetDeviceInfoSource) : base(DataNetDeviceInfoSource)
        {
            SensorInfoArray = new SensorInformation[4];
            for (byte j = 0; j < 4; j++)
            {
                if ((DataNetDeviceInfoSource.SensorInfoList != null) && (DataNetDeviceInfoSource.SensorInfoList.Count > (j + 2)))
                    SensorInfoArray[j] = CreateSensorInfoCommandParameters(DataNetDeviceInfoSource.SensorInfoList[(j + 2)]);
            }
        }

        #endregion

        #region Public Methods

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void UpdateSensorParameters(CommandParameters SensorCommandParameters)
        {
            // An index outside 0 to 3 is ignored without any error.
            if ((SensorCommandParameters.ExternalSensorIndex < 0) || (SensorCommandParameters.ExternalSensorIndex > 3))
                return;
            SensorInfoArray[SensorCommandParameters.ExternalSensorIndex] = SensorInformation.Create(SensorCommandParameters.SensorInfo);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void UpdateSensorParameters(SensorInformation SensorInfo, int SensorIndex)
        {
            // On a DNL808, index 0 stands for the internal temperature: its thresholds and active
            // flags go to the InternalTemperature fields and no slot changes. On any other device,
            // or for another index, the value goes to a slot, and indexes outside 0 to 3 are
            // ignored.
            if ((DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808) && (SensorIndex == 0))
            {
                InternalTemperatureHighAlarmValue = SensorInfo.HighAlarmValue;
                InternalTemperatureLowAlarmValue = SensorInfo.LowAlarmValue;
                InternalTemperatureHighWarningValue = SensorInfo.HighWarningValue;
                InternalTemperatureLowWarningValue = SensorInfo.LowWarningValue;
                InternalTemperatureActiveHighAlarm = SensorInfo.ActiveHighAlarm;
                InternalTemperatureActiveLowAlarm = SensorInfo.ActiveLowAlarm;
                InternalTemperatureActiveHighWarning = SensorInfo.ActiveHighWarning;
                InternalTemperatureActiveLowWarning = SensorInfo.ActiveLowWarning;
            }
            else
            {
                if ((SensorIndex < 0) || (SensorIndex > 3))
                    return;
                SensorInfoArray[SensorIndex] = SensorInformation.Create(SensorInfo);
            }
        }

        /// <summary>
        /// Copies logger-level settings from another parameter object and leaves the sensor slots
        /// untouched. Humidity settings are copied only if this object's own device has internal
        /// humidity, so on other devices they keep their current values.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void UpdateLoggerParameters(CommandParameters LoggerCommandParameters)
        {
            this.SendCommand = LoggerCommandParameters.SendCommand;
            this.CommandOpCode = LoggerCommandParameters.CommandOpCode;
            this.Comment = LoggerCommandParameters.Comment;
            this.DataLoggerMode = LoggerCommandParameters.DataLoggerMode;
            this.DataLoggerMode2 = LoggerCommandParameters.DataLoggerMode2;
            this.TimeBetweenSamples = LoggerCommandParameters.TimeBetweenSamples;
            this.NumberOfSamplesBetweenTransmissions = LoggerCommandParameters.NumberOfSamplesBetweenTransmissions;

            // Internal Temperature
            this.InternalTemperatureState = LoggerCommandParameters.InternalTemperatureState;
            this.InternalTemperatureHighAlarmValue = LoggerCommandParameters.InternalTemperatureHighAlarmValue;
            this.InternalTemperatureLowAlarmValue = LoggerCommandParameters.InternalTemperatureLowAlarmValue;
            this.InternalTemperatureHighWarningValue = LoggerCommandParameters.InternalTemperatureHighWarningValue;
            this.InternalTemperatureLowWarningValue = LoggerCommandParameters.InternalTemperatureLowWarningValue;
            this.InternalTemperatureActiveHighAlarm = LoggerCommandParameters.InternalTemperatureActiveHighAlarm;
            this.InternalTemperatureActiveLowAlarm = LoggerCommandParameters.InternalTemperatureActiveLowAlarm;
            this.InternalTemperatureActiveHighWarning = LoggerCommandParameters.InternalTemperatureActiveHighWarning;
            this.InternalTemperatureActiveLowWarning = LoggerCommandParameters.InternalTemperatureActiveLowWarning;

            // Internal Humidity
            if (DataNetDeviceInfo.InternalHumidityExists)
            {
                this.InternalHumidityState = LoggerCommandParameters.InternalHumidityState;
                this.InternalHumidityHighAlarmValue = LoggerCommandParameters.InternalHumidityHighAlarmValue;
                this.InternalHumidityLowAlarmValue = LoggerCommandParameters.InternalHumidityLowAlarmValue;
                this.InternalHumidityHighWarningValue = LoggerCommandParameters.InternalHumidityHighWarningValue;
                this.InternalHumidityLowWarningValue = LoggerCommandParameters.InternalHumidityLowWarningValue;
                this.InternalHumidityActiveHighAlarm = LoggerCommandParameters.InternalHumidityActiveHighAlarm;
                this.InternalHumidityActiveLowAlarm = LoggerCommandParameters.InternalHumidityActiveLowAlarm;
                this.InternalHumidityActiveHighWarning = LoggerCommandParameters.InternalHumidityActiveHighWarning;
                this.InternalHumidityActiveLowWarning = LoggerCommandParameters.InternalHumidityActiveLowWarning;
            }

            this.AlarmDelay = LoggerCommandParameters.AlarmDelay;
            this.PreAlarmDelay = LoggerCommandParameters.PreAlarmDelay;
            this.AlarmDuration = LoggerCommandParameters.AlarmDuration;
            this.NumberOfSamplesToAverage = LoggerCommandParameters.NumberOfSamplesToAverage;
            this.TCCompensationOn = LoggerCommandParameters.TCCompensationOn;
            this.CalibrationRunMode = LoggerCommandParameters.CalibrationRunMode;
        }

        /// <summary>
        /// Counts the active inputs, validates each slot, then leaves the final decision to
        /// ValidDataLoggerSetupParameters with that count. Example: internal temperature active,
        /// humidity off, slots 0 and 2 active and slots 1 and 3 null gives 3. The first invalid
        /// slot ends the check, and its fixed message replaces whatever ValidSensorSetupParameters
        /// wrote into ErrorString.
        /// </summary>
        public bool IsSetupCommandParametersValid(ref string ErrorString)
        {
            Int16 NumberOfActiveSensors = 0;

            /* Number of active sensors */
            if (InternalTemperatureActive)
                NumberOfActiveSensors++;
            if (InternalHumidityActive)
                NumberOfActiveSensors++;
            for (byte j = 0; j < 4; j++)
            {
                // A null slot has nothing to check and is skipped.
                if (SensorInfoArray[j] == null)
                    continue;
                if (!ValidSensorSetupParameters(SensorInfoArray[j], ref ErrorString))
                {
                    ErrorString = "ValidSensorSetupParameters is illegal";
                    return (false);
                }
                if (SensorInfoArray[j].ActiveSensor)
                    NumberOfActiveSensors++;
            }
            return (ValidDataLoggerSetupParameters(NumberOfActiveSensors, ref ErrorString));
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public List<CommandParameters> CreateSensorSetupCommadsList(ref string ErrorString)
        {
            // Null means the settings are invalid and ErrorString is set; an empty list means
            // nothing differs, or the device type is not one of those handled below.
            if (!IsSetupCommandParametersValid(ref ErrorString)) // check if there are any illegal parameters
                return null;
            List<CommandParameters> SensorSetupCommands = new List<CommandParameters>();
            // The 910 and 920 family, PA and USB variants included, compares all four slots, and
            // each slot that differs gets its own command.
            if ((DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910) || (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920) ||
                 (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA) || (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA) ||
                 (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910) || (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920))
            {
                for (byte j = 0; j < 4; j++)
                {
                    // SensorSetupIsTheSame returns true for a null slot, so no command is ever
                    // built around a null SensorInformation.
                    if (!SensorSetupIsTheSame(j))
                    {
                        CommandParameters SensorCommandParameters = new CommandParameters(DataNetDeviceInfo, SensorInfoArray[j]);
                        SensorCommandParameters.ExternalSensorIndex = j;
                        SensorSetupCommands.Add(SensorCommandParameters);
                    }
                }
            }
            else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
            {
                // A DNL804 has only slot 0 compared and sent.
                if (!SensorSetupIsTheSame(0)) // this is sensor index and not the controller
                {
                    CommandParameters SensorCommandParameters = new CommandParameters(DataNetDeviceInfo, SensorInfoArray[0]);
                    SensorCommandParameters.ExternalSensorIndex = 0;
                    SensorSetupCommands.Add(SensorCommandParameters);
                }
            }
            return SensorSetupCommands;
        }

        /// <summary>
        /// Answers the same, meaning no command is needed, whenever there is nothing to compare: an
        /// index of 4 or more, a null slot, no device entry at index + 2, or a device entry that is
        /// null or has SensorExists false.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool SensorSetupIsTheSame(byte SensorInput)
        {
            if ((SensorInput < 0) || (SensorInput >= 4) || (SensorInput >= SensorInfoArray.Length))
                return true;
            SensorInformation SensorInfoCommand1 = SensorInfoArray[SensorInput];
            if (SensorInfoCommand1 == null)
                return true;
            if ((DataNetDeviceInfo.SensorInfoList == null) || (SensorInput + 2) >= DataNetDeviceInfo.SensorInfoList.Count)
                return true;
            SensorInformation SensorInfoCommand2 = DataNetDeviceInfo.SensorInfoList[SensorInput + 2];
            if ((SensorInfoCommand2 == null) || (SensorInfoCommand2.SensorExists == false))
                return true;
            // Only these twelve fields decide, and the first difference returns false. Example:
            // equal in everything but HighAlarmValue, 30 in the slot and 25 on the device, gives
            // false, so a command is built for that slot.
            if (SensorInfoCommand1.SensorType != SensorInfoCommand2.SensorType)
                return false;
            if (SensorInfoCommand1.SensorName != SensorInfoCommand2.SensorName)
                return false;
            if (SensorInfoCommand1.SensorUnit != SensorInfoCommand2.SensorUnit)
                return false;
            if (SensorInfoCommand1.ActiveSensor != SensorInfoCommand2.ActiveSensor)
                return false;
            if (SensorInfoCommand1.ActiveHighAlarm != SensorInfoCommand2.ActiveHighAlarm)
                return false;
            if (SensorInfoCommand1.ActiveHighWarning != SensorInfoCommand2.ActiveHighWarning)
                return false;
            if (SensorInfoCommand1.ActiveLowWarning != SensorInfoCommand2.ActiveLowWarning)
                return false;
            if (SensorInfoCommand1.ActiveLowAlarm != SensorInfoCommand2.ActiveLowAlarm)
                return false;
            if (SensorInfoCommand1.HighAlarmValue != SensorInfoCommand2.HighAlarmValue)
                return false;
            if (SensorInfoCommand1.HighWarningValue != SensorInfoCommand2.HighWarningValue)
                return false;
            if (SensorInfoCommand1.LowWarningValue != SensorInfoCommand2.LowWarningValue)
                return false;
            if (SensorInfoCommand1.LowAlarmValue != SensorInfoCommand2.LowAlarmValue)
                return false;
            return (true);
        }

        /// <summary>
        /// Clears the setup to a baseline: on a DNL808 internal temperature stays on and sends
        /// data, elsewhere it is off. Humidity is off, and every internal alarm and warning flag is
        /// cleared.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetSetupCommandParameters()
        {
            /* Logger */
            if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOnSendData;
            else
                InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOff;
            InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOff;
            InternalTemperatureActiveHighAlarm = InternalTemperatureActiveHighWarning = InternalTemperatureActiveLowAlarm = InternalTemperatureActiveLowWarning = false;
            InternalHumidityActiveHighAlarm = InternalHumidityActiveHighWarning = InternalHumidityActiveLowAlarm = InternalHumidityActiveLowWarning = false;
            // The sampling interval and the samples between transmissions both drop to 1.
            TimeBetweenSamples = 1;
            NumberOfSamplesBetweenTransmissions = 1;

            /* Sensors */
            for (byte j = 0; j < 4; j++)
            {
                // A null slot has nothing to reset and is skipped.
                if (SensorInfoArray[j] == null)
                    continue;
                // Each filled slot loses its alarm and warning flags, its active state and its
                // user-defined mark; the threshold values themselves are kept.
                SensorInfoArray[j].ActiveLowAlarm = SensorInfoArray[j].ActiveLowWarning = SensorInfoArray[j].ActiveHighAlarm = SensorInfoArray[j].ActiveHighWarning = false;
                SensorInfoArray[j].ActiveSensor = false;
                SensorInfoArray[j].UserDefinedSensor = false;
            }
        }

        #endregion
    }
}
