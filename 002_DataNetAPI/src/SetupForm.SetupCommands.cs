/*
 * Collects the setup form's control values into the shared CommandList entries that configure one
 * or more loggers, and validates text and alarm levels along the way. The Send Setup and Run
 * handler first calls NoSensorIsSelected to make sure at least one channel that fits the device is
 * ticked. It then asks for confirmation and calls CreateSetupCommands with run mode on, and it
 * closes the form with OK only if that call returns true. CreateSetupCommands fills entry 0 with
 * device-wide settings and passes each external channel to UpdateSensorInfoInCommand, which copies
 * the chosen sensor definition or falls back to ResetSensorCommand. Entries 0 to 3 carry the four
 * external channels, with entry 0 also holding the general settings, while entries 4 and 5 are
 * copies of entry 0 built for DNL808 and DNL804 devices. The External check box handlers share one
 * routine that enables, hides or locks a channel's alarm controls by sensor type and then
 * recomputes the timing limits.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using AuxiliaryLibrary.Tools;
using CFR;
using DataNetBase.Sensors;
using SysInfo;
using DataNetBase.Forms;

namespace DataNetAPI
{
    /// <summary>
    /// SetupForm is used for entering parameters to the logger, including 
    /// temperature channel parameters, memory parameters and external sensor parameters.
    /// </summary>
    public partial class SetupForm : CustomForm
    {
        #region Public Methods

        /// <summary>
        /// Check if sensor is selected.
        /// </summary>
        /// <returns>True if not and false if there is.</returns>
        private bool NoSensorIsSelected()
        {
            // There are two ways of checking: with no DataNetDeviceInfoList, the single device's
            // DeviceType picks which boxes count; with a list, each per-type device field that is
            // non-null is checked in turn.
            if (DataNetDeviceInfoList == null)
            {
                // The 910 family has internal temperature plus four external channels, so the
                // method returns true only when all five boxes are clear.
                if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
                    DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
                    DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910)
                {
                    if (TemperatureCheckBox.Checked == false &&
                        External1CheckBox.Checked == false &&
                        External2CheckBox.Checked == false &&
                        External3CheckBox.Checked == false &&
                        External4CheckBox.Checked == false)
                        return true;
                }
                else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
                         DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
                         DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
                {
                    // The 920 family adds humidity, so all six boxes must be clear for the method
                    // to report that nothing is selected.
                    if (TemperatureCheckBox.Checked == false &&
                        External1CheckBox.Checked == false &&
                        External2CheckBox.Checked == false &&
                        External3CheckBox.Checked == false &&
                        External4CheckBox.Checked == false &&
                        HumidityCheckBox.Checked == false)
                        return true;
                }
                else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
                {
                    // A DNL804 counts only its external current channel here.
                    if (ExternalCurrentCheckBox.Checked == false)
                        return true;
                }
                else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                {
                    // A DNL808 counts only its NTC10K channel here.
                    if (ExternalNTC10KCheckBox.Checked == false)
                        return true;
                }
                else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810)
                {
                    // A DNL810 counts only internal temperature and humidity.
                    if (TemperatureCheckBox.Checked == false &&
                        HumidityCheckBox.Checked == false)
                        return true;
                }
                // Any device type not named above is treated as having a selection, so the send is
                // not blocked.
                return false;
            }
            else
            {
                // These are separate ifs, not else-ifs, so the method returns true as soon as any
                // present device type finds its own set empty. For example, if DNL910Device and
                // DNL804Device are both set, Temperature is ticked and ExternalCurrent is clear,
                // the 910 check passes and the 804 check returns true.
                if (DNL910Device != null)
                {
                    if (TemperatureCheckBox.Checked == false &&
                        External1CheckBox.Checked == false &&
                        External2CheckBox.Checked == false &&
                        External3CheckBox.Checked == false &&
                        External4CheckBox.Checked == false)
                        return true;
                }
                if (DNL920Device != null)
                {
                    if (TemperatureCheckBox.Checked == false &&
                        External1CheckBox.Checked == false &&
                        External2CheckBox.Checked == false &&
                        External3CheckBox.Checked == false &&
                        External4CheckBox.Checked == false &&
                        HumidityCheckBox.Checked == false)
                        return true;
                }
                if (DNL804Device != null)
                {
                    if (ExternalCurrentCheckBox.Checked == false)
                        return true;
                }
                if (DNL808Device != null)
                {
                    if (ExternalNTC10KCheckBox.Checked == false)
                        return true;
                }
                if (DNL810Device != null)
                {
                    if (TemperatureCheckBox.Checked == false &&
                        HumidityCheckBox.Checked == false)
                        return true;
                }
                // This is reached only when every non-null device field had at least one of its
                // boxes ticked, or when none was set.
                return false;
            }
        }

        /// <summary>
        /// Runs when "Send Setup and Run" button is clicked and responsible for
        /// getting the modifications and validating them.
        /// Before that, it connects all the values to the command parameter.
        /// </summary>
        /// <param name="sender">sender object.</param>
        /// <param name="e">Contain the event data.</param>
        private void SendSetupAndRunButton_Click(object sender, EventArgs e)
        {
            // MSG429 stops the send before the confirmation prompt, so CommandList has not been
            // touched yet.
            if (NoSensorIsSelected())
            {
                MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG429"), SettingsFile.BaseSettings.ProductName);
                return;
            }
            
            // Because && short-circuits, CreateSetupCommands runs only after the user answers Yes,
            // and true asks it to add the run mode bit. If it returns false, the form stays open
            // with its entries for the user to correct.
            if (MessageBox.Show(this, SettingsFile.BaseSettings.GetString("MSG428"), SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes &&
                CreateSetupCommands(true))
            {
                // Setting DialogResult to OK before Close lets a caller that showed the form
                // modally see OK and go on to use CommandList.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Create the setup commands.
        /// </summary>
        /// <param name="RunMode">If true, runs logger after setup.</param>
        /// <returns>True if commands were created, False otherwise.</returns>
        private bool CreateSetupCommands(bool RunMode)
        {
            // Device info and serial number are stored before any early return, so every path that
            // returns true leaves entry 0 addressed to the device, even the coordinator, ZigBee,
            // L900 and DNR800 paths.
            CommandList[0].DataNetDeviceInfo = DataNetDeviceInfo;            
            CommandList[0].SerialNumber = GetSerialNumberFromTextBox();
            // A coordinator or substitute receiver that is a DataNetReceiverDevice without network
            // name support needs nothing more, not even a comment, so the method succeeds here.
            if (DataNetDeviceInfo.IsCoordinatorOrSubstituteReceiver() &&
                DataNetDeviceInfo is DataNetReceiverDevice &&
                !((DataNetReceiverDevice)DataNetDeviceInfo).SupportsNetworkName)
                return true;
            // In production mode, the auto comment is used only when the list is non-empty and
            // AutoCommentIndex falls inside it. For example, with 3 entries, index 2 picks the
            // third comment, while index 3 falls back to CommentTextBox.
            if (SettingsFile.BaseSettings.ProductionMode &&
                 SettingsFile.DataNetAPISettings.UseAutoComment &&
                 SettingsFile.DataNetAPISettings.AutoCommentList != null &&
                 SettingsFile.DataNetAPISettings.AutoCommentList.Count > 0 &&
                 SettingsFile.DataNetAPISettings.AutoCommentList.Count > SettingsFile.DataNetAPISettings.AutoCommentIndex)
            {
                CommandList[0].Comment = SettingsFile.DataNetAPISettings.AutoCommentList[SettingsFile.DataNetAPISettings.AutoCommentIndex];
                // The same index also sets the unit radio buttons, and the Fahrenheit bit is read
                // from them further down, so in this mode the list decides the unit.
                CelsiusRadioButton.Checked = SettingsFile.DataNetAPISettings.ProductionAutoCelsiusList[SettingsFile.DataNetAPISettings.AutoCommentIndex];
                FahrenheitRadioButton.Checked = !CelsiusRadioButton.Checked;
            }
            else
                CommandList[0].Comment = CommentTextBox.Text;
            // The comment is validated whatever its source was; a failure returns false with entry
            // 0 only partly filled.
            if (!Validation.ValidateString(CommandList[0].Comment))
                return false;
            // A ZigBee coordinator takes only the serial number and comment.
            if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                return true;
            // All five channel names are validated, whether or not the channel is ticked or exists
            // on this device.
            if (!Validation.ValidateString(External1NameTextBox.Text) ||
                !Validation.ValidateString(External2NameTextBox.Text) ||
                !Validation.ValidateString(External3NameTextBox.Text) ||
                !Validation.ValidateString(External4NameTextBox.Text) ||
                !Validation.ValidateString(ExternalCurrentNameTextBox.Text))
                return false;
            // L900 and DNR800 stop after the names, so they get no sampling, alarm or mode
            // settings.
            if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.L900 ||
               DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNR800)
                return true;
            // Converts the picker's time of day into whole seconds. For example, 00:05:30 gives 30
            // + 5*60 + 0*3600 = 330.
            CommandList[0].TimeBetweenSamples = (ushort)(
                TimeBetweenSamplesDateTimePicker.Value.Second +
                TimeBetweenSamplesDateTimePicker.Value.Minute * 60 +
                TimeBetweenSamplesDateTimePicker.Value.Hour * 3600);
            // A ticked box selects the on-and-send-data state, and a clear box turns the channel
            // fully off; humidity follows the same rule below.
            if (TemperatureCheckBox.Checked)
                CommandList[0].InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOnSendData;
            else
                CommandList[0].InternalTemperatureState = InternalTemperatureStateEnum.InternalTemperatureOff;
            if (HumidityCheckBox.Checked)
                CommandList[0].InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOnSendData;
            else
                CommandList[0].InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOff;
            // The transmission interval is copied from the form's last stored value, not read from
            // a control here.
            CommandList[0].NumberOfSamplesBetweenTransmissions = LastNumberOfSamplesBetweenTransmissions;
            // For a single DNL808, the NTC10K alarm controls are mapped onto entry 0's internal
            // temperature alarm fields. They are validated against SystemSensorInfoList[14], and
            // the humidity alarm fields are left as they were.
            if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
            {
                CommandList[0].InternalTemperatureActiveHighAlarm = ExternalNTC10KHighAlarmCheckBox.Checked;
                CommandList[0].InternalTemperatureActiveHighWarning = ExternalNTC10KHighWarningCheckBox.Checked;
                CommandList[0].InternalTemperatureActiveLowAlarm = ExternalNTC10KLowAlarmCheckBox.Checked;
                CommandList[0].InternalTemperatureActiveLowWarning = ExternalNTC10KLowWarningCheckBox.Checked;
                // ValidateAlarmLevels writes the four thresholds straight into entry 0 through
                // ref; if it returns false, the whole setup fails.
                if (!ValidateAlarmLevels(SensorInformation.SystemSensorInfoList[14],
                                            ExternalNTC10KHighAlarmCheckBox, ExternalNTC10KHighAlarmTextBox,
                                            ExternalNTC10KHighWarningCheckBox, ExternalNTC10KHighWarningTextBox,
                                            ExternalNTC10KLowAlarmCheckBox, ExternalNTC10KLowAlarmTextBox,
                                            ExternalNTC10KLowWarningCheckBox, ExternalNTC10KLowWarningTextBox,
                                            ref CommandList[0].InternalTemperatureHighAlarmValue,
                                            ref CommandList[0].InternalTemperatureHighWarningValue,
                                            ref CommandList[0].InternalTemperatureLowAlarmValue,
                                            ref CommandList[0].InternalTemperatureLowWarningValue))
                    return false;
            }
            else
            {
                // The active flags for temperature and humidity alarms are taken from the check
                // boxes before their levels are validated.
                CommandList[0].InternalTemperatureActiveHighAlarm = TemperatureHighAlarmCheckBox.Checked;
                CommandList[0].InternalTemperatureActiveHighWarning = TemperatureHighWarningCheckBox.Checked;
                CommandList[0].InternalTemperatureActiveLowAlarm = TemperatureLowAlarmCheckBox.Checked;
                CommandList[0].InternalTemperatureActiveLowWarning = TemperatureLowWarningCheckBox.Checked;
                CommandList[0].InternalHumidityActiveHighAlarm = HumidityHighAlarmCheckBox.Checked;
                CommandList[0].InternalHumidityActiveHighWarning = HumidityHighWarningCheckBox.Checked;
                CommandList[0].InternalHumidityActiveLowAlarm = HumidityLowAlarmCheckBox.Checked;
                CommandList[0].InternalHumidityActiveLowWarning = HumidityLowWarningCheckBox.Checked;
                // Whether the device has a digital internal temperature sensor decides which
                // system sensor definition sets the bounds for the temperature alarm levels.
                if (DataNetDeviceInfo.DigitalInternalTemperatureExists)
                {
                    if (!ValidateAlarmLevels(SensorInformation.SystemSensorInfoList[SensorTypeEnum.InternalTemperature],
                                                TemperatureHighAlarmCheckBox, TemperatureHighAlarmTextBox,
                                                TemperatureHighWarningCheckBox, TemperatureHighWarningTextBox,
                                                TemperatureLowAlarmCheckBox, TemperatureLowAlarmTextBox,
                                                TemperatureLowWarningCheckBox, TemperatureLowWarningTextBox,
                                                ref CommandList[0].InternalTemperatureHighAlarmValue,
                                                ref CommandList[0].InternalTemperatureHighWarningValue,
                                                ref CommandList[0].InternalTemperatureLowAlarmValue,
                                                ref CommandList[0].InternalTemperatureLowWarningValue))
                        return false;
                }
                else
                {
                    if (!ValidateAlarmLevels(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Temperature],
                                                TemperatureHighAlarmCheckBox, TemperatureHighAlarmTextBox,
                                                TemperatureHighWarningCheckBox, TemperatureHighWarningTextBox,
                                                TemperatureLowAlarmCheckBox, TemperatureLowAlarmTextBox,
                                                TemperatureLowWarningCheckBox, TemperatureLowWarningTextBox,
                                                ref CommandList[0].InternalTemperatureHighAlarmValue,
                                                ref CommandList[0].InternalTemperatureHighWarningValue,
                                                ref CommandList[0].InternalTemperatureLowAlarmValue,
                                                ref CommandList[0].InternalTemperatureLowWarningValue))
                        return false;
                }
                // Humidity levels are validated for every device that is not a DNL808, whether or
                // not the humidity box is ticked.
                if (!ValidateAlarmLevels(SensorInformation.SystemSensorInfoList[SensorTypeEnum.Humidity],
                                            HumidityHighAlarmCheckBox, HumidityHighAlarmTextBox,
                                            HumidityHighWarningCheckBox, HumidityHighWarningTextBox,
                                            HumidityLowAlarmCheckBox, HumidityLowAlarmTextBox,
                                            HumidityLowWarningCheckBox, HumidityLowWarningTextBox,
                                            ref CommandList[0].InternalHumidityHighAlarmValue,
                                            ref CommandList[0].InternalHumidityHighWarningValue,
                                            ref CommandList[0].InternalHumidityLowAlarmValue,
                                            ref CommandList[0].InternalHumidityLowWarningValue))
                    return false;
            }
            // Only the 910 and 920 families map their four external channels here: device
            // SensorInfoList indexes 2 to 5 go into command entries 0 to 3. The first channel that
            // fails stops the method, and later entries are left untouched.
            if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
                DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
                DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
                DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
                DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910 ||
                DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
            {
                if (!UpdateSensorInfoInCommand(0, 0, DataNetDeviceInfo.SensorInfoList[2],
                        External1CheckBox, External1ComboBox, External1NameTextBox,
                        External1HighAlarmCheckBox, External1HighAlarmTextBox,
                        External1HighWarningCheckBox, External1HighWarningTextBox,
                        External1LowAlarmCheckBox, External1LowAlarmTextBox,
                        External1LowWarningCheckBox, External1LowWarningTextBox))
                    return false;
                if (!UpdateSensorInfoInCommand(1, 1, DataNetDeviceInfo.SensorInfoList[3],
                        External2CheckBox, External2ComboBox, External2NameTextBox,
                        External2HighAlarmCheckBox, External2HighAlarmTextBox,
                        External2HighWarningCheckBox, External2HighWarningTextBox,
                        External2LowAlarmCheckBox, External2LowAlarmTextBox,
                        External2LowWarningCheckBox, External2LowWarningTextBox))
                    return false;
                if (!UpdateSensorInfoInCommand(2, 2, DataNetDeviceInfo.SensorInfoList[4],
                        External3CheckBox, External3ComboBox, External3NameTextBox,
                        External3HighAlarmCheckBox, External3HighAlarmTextBox,
                        External3HighWarningCheckBox, External3HighWarningTextBox,
                        External3LowAlarmCheckBox, External3LowAlarmTextBox,
                        External3LowWarningCheckBox, External3LowWarningTextBox))
                    return false;
                if (!UpdateSensorInfoInCommand(3, 3, DataNetDeviceInfo.SensorInfoList[5],
                        External4CheckBox, External4ComboBox, External4NameTextBox,
                        External4HighAlarmCheckBox, External4HighAlarmTextBox,
                        External4HighWarningCheckBox, External4HighWarningTextBox,
                        External4LowAlarmCheckBox, External4LowAlarmTextBox,
                        External4LowWarningCheckBox, External4LowWarningTextBox))
                    return false;
            }
            // The mode byte is rebuilt from zero on every attempt, so flags from an earlier try do
            // not linger; each flag below is added at most once.
            CommandList[0].DataLoggerMode = 0; // Using °C.
            if (FahrenheitRadioButton.Checked)
                CommandList[0].DataLoggerMode += (byte)Mask.UsingFahrenheitDegreesMask;
            if (RunMode)
                CommandList[0].DataLoggerMode += (byte)Mask.RunModeMask;
            if (SoundAlarmOnWarningCheckBox.Checked)
                CommandList[0].DataLoggerMode += (byte)Mask.SoundAlarmOnWarningDetectionMask;
            // Clearing these three masks after the additions means this path never requests DLR
            // wireless mode, the non-DLR setting or a min/max reset, whatever was added above.
            CommandList[0].DataLoggerMode = (byte)(CommandList[0].DataLoggerMode & ~(byte)Mask.UseDLRWirelessLoggerModeMask);
            CommandList[0].DataLoggerMode = (byte)(CommandList[0].DataLoggerMode & ~(byte)Mask.DoNotUseDLRWirelessLoggerMask);
            CommandList[0].DataLoggerMode = (byte)(CommandList[0].DataLoggerMode & ~(byte)Mask.ResetTempHumMinMaxMask);

            // The second mode byte is also rebuilt from zero and holds the cyclic memory and
            // anti-tamper flags.
            CommandList[0].DataLoggerMode2 = 0;
            if (CyclicCheckBox.Checked)
                CommandList[0].DataLoggerMode2 += (byte)Mask.CyclicMask;
            // Anti-tamper is set only when its box is visible, so a ticked but hidden box does not
            // set the bit.
            if (AntiTamperModeCheckBox.Visible &&
                                        AntiTamperModeCheckBox.Checked)
                CommandList[0].DataLoggerMode2 += (byte)Mask.AntiTamperMode;
            // Delays and duration use the picker's time of day in seconds, and the cast drops any
            // fraction; for example, 00:01:00 gives 60.
            CommandList[0].AlarmDelay = (ushort)AlarmDelayDateTimePicker.Value.TimeOfDay.TotalSeconds;
            CommandList[0].PreAlarmDelay = (ushort)PreAlarmDelayDateTimePicker.Value.TimeOfDay.TotalSeconds;
            CommandList[0].AlarmDuration = (ushort)AlarmDurationDateTimePicker.Value.TimeOfDay.TotalSeconds;
            // The selected index itself is stored, so the order of items in the averaging combo
            // box decides the value sent.
            CommandList[0].NumberOfSamplesToAverage = (byte)AveragingComboBox.SelectedIndex;
            // Temperature compensation is always on and calibration run mode is always off. The
            // start/stop button bit is added after the clears above, so they cannot remove it.
            CommandList[0].TCCompensationOn = true;
            CommandList[0].DataLoggerMode += (byte)Mask.StartStopPushButtonEnabledMask;
            CommandList[0].CalibrationRunMode = false;
            // When a DNL808 is in the device list, entry 4 is built from entry 0 after entry 0 is
            // complete, so it inherits the mode bytes, timings and comment. The copy then switches
            // internal temperature and humidity off and carries the NTC10K alarms.
            if (DNL808Device != null)
            {
                CommandList[4] = new CommandParameters(CommandList[0]);
                CommandList[4].InternalTemperatureActive = CommandList[4].InternalHumidityActive = false;
                CommandList[4].InternalTemperatureActiveHighAlarm = ExternalNTC10KHighAlarmCheckBox.Checked;
                CommandList[4].InternalTemperatureActiveHighWarning = ExternalNTC10KHighWarningCheckBox.Checked;
                CommandList[4].InternalTemperatureActiveLowAlarm = ExternalNTC10KLowAlarmCheckBox.Checked;
                CommandList[4].InternalTemperatureActiveLowWarning = ExternalNTC10KLowWarningCheckBox.Checked;
                // The NTC10K levels are validated again and written into entry 4's own threshold
                // fields.
                if (!ValidateAlarmLevels(SensorInformation.SystemSensorInfoList[14],
                                            ExternalNTC10KHighAlarmCheckBox, ExternalNTC10KHighAlarmTextBox,
                                            ExternalNTC10KHighWarningCheckBox, ExternalNTC10KHighWarningTextBox,
                                            ExternalNTC10KLowAlarmCheckBox, ExternalNTC10KLowAlarmTextBox,
                                            ExternalNTC10KLowWarningCheckBox, ExternalNTC10KLowWarningTextBox,
                                            ref CommandList[4].InternalTemperatureHighAlarmValue,
                                            ref CommandList[4].InternalTemperatureHighWarningValue,
                                            ref CommandList[4].InternalTemperatureLowAlarmValue,
                                            ref CommandList[4].InternalTemperatureLowWarningValue))
                    return false;
            }
            // Entry 5 is built for a DNL804, whether it comes from the list or from the single
            // device. Its current channel goes through UpdateSensorInfoInCommand with list index 5
            // and external index 0, and SystemSensorInfoList[5] serves as the baseline for resets
            // and change detection.
            if (DNL804Device != null || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
            {
                CommandList[5] = new CommandParameters(CommandList[0]);
                CommandList[5].InternalTemperatureActive = CommandList[5].InternalHumidityActive = false;
                if (!UpdateSensorInfoInCommand(5, 0,
                                                SensorInformation.SystemSensorInfoList[5],
                                                ExternalCurrentCheckBox, ExternalCurrentComboBox, ExternalCurrentNameTextBox,
                                                ExternalCurrentHighAlarmCheckBox, ExternalCurrentHighAlarmTextBox,
                                                ExternalCurrentHighWarningCheckBox, ExternalCurrentHighWarningTextBox,
                                                ExternalCurrentLowAlarmCheckBox, ExternalCurrentLowAlarmTextBox,
                                                ExternalCurrentLowWarningCheckBox, ExternalCurrentLowWarningTextBox))
                    return false;
            }
            // Reaching this line means every validation on this device's path passed.
            return true;
        }

        /// <summary>
        /// Enables, disables and shows the controls of an external sensor
        /// according to its check box and the selected sensor type.
        /// </summary>
        private void ExternalCheckBox_CheckedChanged(
            CheckBox ExternalCheckBox, ComboBox ExternalComboBox, Label ExternalLabel,
            TextBox ExternalNameTextBox, CheckBox ExternalHighAlarmCheckBox,
            TextBox ExternalHighAlarmTextBox, CheckBox ExternalHighWarningCheckBox,
            TextBox ExternalHighWarningTextBox, CheckBox ExternalLowAlarmCheckBox,
            TextBox ExternalLowAlarmTextBox, CheckBox ExternalLowWarningCheckBox,
            TextBox ExternalLowWarningTextBox)
        {
            // One chained assignment enables or disables the label, combo box, name box and four
            // alarm check boxes together, following the channel box. The alarm text boxes are left
            // out because they also depend on their own check boxes.
            ExternalLabel.Enabled = ExternalComboBox.Enabled = ExternalNameTextBox.Enabled =
                ExternalHighAlarmCheckBox.Enabled = ExternalHighWarningCheckBox.Enabled =
                ExternalLowAlarmCheckBox.Enabled = ExternalLowWarningCheckBox.Enabled =
                ExternalCheckBox.Checked;
            if (ExternalCheckBox.Checked)
            {
                ExternalHighAlarmTextBox.Enabled = ExternalHighAlarmCheckBox.Checked;
                ExternalHighWarningTextBox.Enabled = ExternalHighWarningCheckBox.Checked;
                ExternalLowAlarmTextBox.Enabled = ExternalLowAlarmCheckBox.Checked;
                ExternalLowWarningTextBox.Enabled = ExternalLowWarningCheckBox.Checked;
                // This needs a selection in the combo box, since Items[-1] throws
                // ArgumentOutOfRangeException.
                SystemSensorInformation NewSensorType = (SystemSensorInformation)ExternalComboBox.Items[ExternalComboBox.SelectedIndex];
                // For the DTHT_TS and DTHT_TD types, the visibility and read-only states stay as
                // they were.
                if (NewSensorType.SensorType != SensorTypeEnum.DTHT_TS &&
                    NewSensorType.SensorType != SensorTypeEnum.DTHT_TD)
                {
                    // A digital input keeps only the alarm text boxes, made read-only. The warning
                    // boxes are hidden, disabled and unchecked, so CreateSetupCommands will see
                    // them clear; this runs after the enables above, so it overrides them.
                    if (NewSensorType.SensorType == SensorTypeEnum.DigitalInput)
                    {
                        ExternalHighAlarmTextBox.ReadOnly = true;
                        ExternalHighWarningTextBox.Visible = ExternalHighWarningTextBox.Enabled = false;
                        ExternalHighWarningCheckBox.Visible = ExternalHighWarningCheckBox.Enabled =
                            ExternalHighWarningCheckBox.Checked = false;
                        ExternalLowWarningTextBox.Visible = ExternalLowWarningTextBox.Enabled = false;
                        ExternalLowWarningCheckBox.Visible = ExternalLowWarningCheckBox.Enabled =
                            ExternalLowWarningCheckBox.Checked = false;
                        ExternalLowAlarmTextBox.ReadOnly = true;
                    }
                    else
                    {
                        // Any other type makes the warning controls visible again and the alarm
                        // text editable. A warning check box that a digital input cleared stays
                        // unchecked until the user ticks it.
                        ExternalHighAlarmTextBox.ReadOnly = false;
                        ExternalHighWarningTextBox.Visible = true;
                        ExternalHighWarningCheckBox.Visible = ExternalHighWarningCheckBox.Enabled = true;
                        ExternalLowWarningTextBox.Visible = true;
                        ExternalLowWarningCheckBox.Visible = ExternalLowWarningCheckBox.Enabled = true;
                        ExternalLowAlarmTextBox.ReadOnly = false;
                    }
                }
            }
            else
            {
                // When the channel is switched off, the four text boxes are disabled but keep
                // their text.
                ExternalHighAlarmTextBox.Enabled = ExternalHighWarningTextBox.Enabled =
                    ExternalLowAlarmTextBox.Enabled = ExternalLowWarningTextBox.Enabled = false;
            }
            // The set of active channels has changed, so the minimum sampling time and
            // transmission timing are recomputed after the control states are settled.
            UpdateMinimumTimeBetweenSamples();
            InitializeTimeBetweenTransmissions();
        }

        /// <summary>
        /// Binds channel 1's controls to the shared routine; the three handlers below do the same
        /// for channels 2, 3 and 4.
        /// </summary>
        private void External1CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ExternalCheckBox_CheckedChanged(External1CheckBox, External1ComboBox, External1Label,
                External1NameTextBox, External1HighAlarmCheckBox, External1HighAlarmTextBox,
                External1HighWarningCheckBox, External1HighWarningTextBox,
                External1LowAlarmCheckBox, External1LowAlarmTextBox,
                External1LowWarningCheckBox, External1LowWarningTextBox);
        }

        /// <summary>
        /// Passes channel 2's controls to the shared routine.
        /// </summary>
        private void External2CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ExternalCheckBox_CheckedChanged(External2CheckBox, External2ComboBox, External2Label,
                External2NameTextBox, External2HighAlarmCheckBox, External2HighAlarmTextBox,
                External2HighWarningCheckBox, External2HighWarningTextBox,
                External2LowAlarmCheckBox, External2LowAlarmTextBox,
                External2LowWarningCheckBox, External2LowWarningTextBox);
        }

        /// <summary>
        /// Passes channel 3's controls to the shared routine.
        /// </summary>
        private void External3CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ExternalCheckBox_CheckedChanged(External3CheckBox, External3ComboBox, External3Label,
                External3NameTextBox, External3HighAlarmCheckBox, External3HighAlarmTextBox,
                External3HighWarningCheckBox, External3HighWarningTextBox,
                External3LowAlarmCheckBox, External3LowAlarmTextBox,
                External3LowWarningCheckBox, External3LowWarningTextBox);
        }

        /// <summary>
        /// Passes channel 4's controls to the shared routine.
        /// </summary>
        private void External4CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ExternalCheckBox_CheckedChanged(External4CheckBox, External4ComboBox, External4Label,
                External4NameTextBox, External4HighAlarmCheckBox, External4HighAlarmTextBox,
                External4HighWarningCheckBox, External4HighWarningTextBox,
                External4LowAlarmCheckBox, External4LowAlarmTextBox,
                External4LowWarningCheckBox, External4LowWarningTextBox);
        }

        /// <summary>
        /// Prepares the setup parameters in command class.
        /// </summary>
        /// <returns>False if the alarm levels are not valid, true otherwise.</returns>
        private bool UpdateSensorInfoInCommand(byte ListSensorIndex, byte ExternalSensorIndex,
            SensorInformation SensorInfo, CheckBox SensorCheckBox,
            ComboBox SensorComboBox, TextBox SensorNameTextBox,
            CheckBox SensorHighAlarmCheckBox, TextBox SensorHighAlarmTextBox,
            CheckBox SensorHighWarningCheckBox, TextBox SensorHighWarningTextBox,
            CheckBox SensorLowAlarmCheckBox, TextBox SensorLowAlarmTextBox,
            CheckBox SensorLowWarningCheckBox, TextBox SensorLowWarningTextBox)
        {
            // SensorInfo is the device's current definition for this channel. It serves as the
            // existence test, the source for resets and the baseline for change detection. A
            // channel that does not exist is only marked not to send and returns true, so it never
            // blocks the setup.
            if (SensorInfo.SensorExists)
            {
                // ExternalSensorIndex is written into the entry at ExternalSensorIndex, not at
                // ListSensorIndex. The two are equal for the 910 and 920 calls, but the DNL804
                // call (5, 0) writes entry 0's field.
                CommandList[ListSensorIndex].DataNetDeviceInfo = DataNetDeviceInfo;
                CommandList[ExternalSensorIndex].ExternalSensorIndex = ExternalSensorIndex;
                SensorInformation CommandSensorInfo = CommandList[ListSensorIndex].SensorInfo;
                // The active flag follows the check box, even when the definition is reset below.
                CommandSensorInfo.ActiveSensor = SensorCheckBox.Checked;
                if (SensorCheckBox.Checked)
                {
                    // With no selection, the entry is reset to the device's existing definition
                    // instead of failing.
                    if (SensorComboBox.SelectedIndex >= 0)
                    {
                        SystemSensorInformation ComboSensorInfo = (SystemSensorInformation)SensorComboBox.Items[SensorComboBox.SelectedIndex];
                        // Range, unit, type and the user-defined conversion fields come from the
                        // selected combo item; only the name comes from the text box.
                        CommandSensorInfo.SensorMinimum = ComboSensorInfo.SensorMinimum;
                        CommandSensorInfo.SensorMaximum = ComboSensorInfo.SensorMaximum;
                        CommandSensorInfo.SensorName = SensorNameTextBox.Text;
                        CommandSensorInfo.SensorUnit = ComboSensorInfo.SensorUnit;
                        CommandSensorInfo.SensorType = ComboSensorInfo.SensorType;
                        CommandSensorInfo.UserDefinedSensor = ComboSensorInfo.UserDefinedSensor;
                        CommandSensorInfo.StartValue = ComboSensorInfo.StartValue;
                        CommandSensorInfo.StepValue = ComboSensorInfo.StepValue;
                        CommandSensorInfo.DefinedSensorDecimalPointLocation = ComboSensorInfo.DefinedSensorDecimalPointLocation;
                        CommandSensorInfo.DefinedFirstValue = ComboSensorInfo.DefinedFirstValue;
                        CommandSensorInfo.DefinedSecondValue = ComboSensorInfo.DefinedSecondValue;
                        // The locals start from the entry's current thresholds, so any value that
                        // ValidateAlarmLevels leaves unchanged keeps its earlier value.
                        float HighAlarmValue = CommandSensorInfo.HighAlarmValue, LowAlarmValue = CommandSensorInfo.LowAlarmValue;
                        float HighWarningValue = CommandSensorInfo.HighWarningValue, LowWarningValue = CommandSensorInfo.LowWarningValue;
                        if (!ValidateAlarmLevels(ComboSensorInfo,
                                                    SensorHighAlarmCheckBox, SensorHighAlarmTextBox,
                                                    SensorHighWarningCheckBox, SensorHighWarningTextBox,
                                                    SensorLowAlarmCheckBox, SensorLowAlarmTextBox,
                                                    SensorLowWarningCheckBox, SensorLowWarningTextBox,
                                                    ref HighAlarmValue, ref HighWarningValue,
                                                    ref LowAlarmValue, ref LowWarningValue))
                        {
                            // On failure, whatever ValidateAlarmLevels produced is still written
                            // back before returning false, but the active alarm flags are not
                            // updated.
                            CommandSensorInfo.LowAlarmValue = LowAlarmValue;
                            CommandSensorInfo.HighAlarmValue = HighAlarmValue;
                            CommandSensorInfo.LowWarningValue = LowWarningValue;
                            CommandSensorInfo.HighWarningValue = HighWarningValue;
                            return false;
                        }
                        CommandSensorInfo.LowAlarmValue = LowAlarmValue;
                        CommandSensorInfo.HighAlarmValue = HighAlarmValue;
                        CommandSensorInfo.LowWarningValue = LowWarningValue;
                        CommandSensorInfo.HighWarningValue = HighWarningValue;
                        // The active alarm flags are copied only once the levels have passed
                        // validation.
                        CommandSensorInfo.ActiveHighAlarm = SensorHighAlarmCheckBox.Checked;
                        CommandSensorInfo.ActiveHighWarning = SensorHighWarningCheckBox.Checked;
                        CommandSensorInfo.ActiveLowAlarm = SensorLowAlarmCheckBox.Checked;
                        CommandSensorInfo.ActiveLowWarning = SensorLowWarningCheckBox.Checked;
                    }
                    else
                        ResetSensorCommand(ListSensorIndex, SensorInfo);
                }
                else
                    ResetSensorCommand(ListSensorIndex, SensorInfo);
                // If nothing differs from the device's current definition, the channel is not
                // sent; this method only ever clears SendCommand, it never sets it.
                if (!CheckIfSensorSettingsWereChanged(CommandSensorInfo, SensorInfo))
                    CommandList[ListSensorIndex].SendCommand = false;
            }
            else
                CommandList[ListSensorIndex].SendCommand = false;
            // Returns true whether the channel was filled, reset or skipped; only a failed alarm
            // validation returns false.
            return true;
        }

        /// <summary>
        ///  Reset the channel parameter that want to send.
        /// </summary>
        private void ResetSensorCommand(byte SensorIndex, SensorInformation SensorInfo)
        {
            // Restores name, unit, type, conversion fields and the four thresholds from
            // SensorInfo. SensorMinimum, SensorMaximum, ActiveSensor and the active alarm flags
            // are left as they are.
            CommandList[SensorIndex].SensorInfo.SensorName = SensorInfo.SensorName;
            CommandList[SensorIndex].SensorInfo.SensorUnit = SensorInfo.SensorUnit;
            CommandList[SensorIndex].SensorInfo.SensorType = SensorInfo.SensorType;
            CommandList[SensorIndex].SensorInfo.UserDefinedSensor = SensorInfo.UserDefinedSensor;
            CommandList[SensorIndex].SensorInfo.StartValue = SensorInfo.StartValue;
            CommandList[SensorIndex].SensorInfo.StepValue = SensorInfo.StepValue;
            CommandList[SensorIndex].SensorInfo.DefinedSensorDecimalPointLocation = SensorInfo.DefinedSensorDecimalPointLocation;
            CommandList[SensorIndex].SensorInfo.DefinedFirstValue = SensorInfo.DefinedFirstValue;
            CommandList[SensorIndex].SensorInfo.DefinedSecondValue = SensorInfo.DefinedSecondValue;
            CommandList[SensorIndex].SensorInfo.HighAlarmValue = SensorInfo.HighAlarmValue;
            CommandList[SensorIndex].SensorInfo.HighWarningValue = SensorInfo.HighWarningValue;
            CommandList[SensorIndex].SensorInfo.LowAlarmValue = SensorInfo.LowAlarmValue;
            CommandList[SensorIndex].SensorInfo.LowWarningValue = SensorInfo.LowWarningValue;
        }
        #endregion Public Methods
    }
}
