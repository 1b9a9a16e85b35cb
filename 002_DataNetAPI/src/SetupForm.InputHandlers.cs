/*
 * Event handlers for the setup form's sensor and timing controls: alarm and warning check boxes,
 * their threshold text boxes, the external sensor type combo boxes and the sampling and
 * transmission pickers. Each check-box or leave handler first finds the sensor description that
 * governs the edited box. That is the internal temperature entry chosen by
 * DigitalInternalTemperatureExists, the humidity entry, a fixed list entry, or the item selected
 * in the matching combo box. It passes the box and that description to UpdateTextBoxValue, which
 * parses the text, rounds it through the sensor's digital encoding, clamps it to the sensor range
 * and writes the normalized text back. Changing an external combo box reseeds that row's
 * thresholds from the sensor range, switches the row between numeric and contact-closure layouts,
 * then recomputes the minimum sample interval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using AuxiliaryLibrary;
using DataNetBase;
using DataNetBase.Forms;
using SysInfo;
using DataNetBase.Sensors;
using DataNetBase.Devices;

namespace DataNetAPI
{
    public partial class SetupForm : CustomForm
    {
        /// <summary>
        /// Returns true as soon as one compared field differs, checking in a fixed order. A sensor
        /// with SensorExists false on SensorInfo never counts as changed. A change of the active
        /// flag counts on its own. When both sides are inactive the remaining fields are ignored,
        /// so renaming an inactive sensor reports no change.
        /// </summary>
        private bool CheckIfSensorSettingsWereChanged(SensorInformation CommandListSensorInfo, SensorInformation SensorInfo)
        {
            if (!SensorInfo.SensorExists)
            {
                return false;
            }

            if (CommandListSensorInfo.ActiveSensor != SensorInfo.ActiveSensor)
            {
                return true;
            }

            if (!SensorInfo.ActiveSensor)
            {
                return false;
            }

            if (CommandListSensorInfo.SensorName != SensorInfo.SensorName)
            {
                return true;
            }

            if (CommandListSensorInfo.SensorUnit != SensorInfo.SensorUnit)
            {
                return true;
            }

            if (CommandListSensorInfo.SensorType != SensorInfo.SensorType)
            {
                return true;
            }

            // User-defined type details are compared through SameUserDefinedSensorType rather than
            // with !=, so that part of the comparison is delegated to the sensor class.
            if (!CommandListSensorInfo.SameUserDefinedSensorType(SensorInfo))
            {
                return true;
            }

            // Threshold levels are compared with exact equality, so 25.0 against 25.01 counts as a
            // change.
            if (CommandListSensorInfo.HighAlarmValue != SensorInfo.HighAlarmValue)
            {
                return true;
            }

            if (CommandListSensorInfo.HighWarningValue != SensorInfo.HighWarningValue)
            {
                return true;
            }

            if (CommandListSensorInfo.LowAlarmValue != SensorInfo.LowAlarmValue)
            {
                return true;
            }

            if (CommandListSensorInfo.LowWarningValue != SensorInfo.LowWarningValue)
            {
                return true;
            }

            // The enable flags are compared apart from the levels, so switching an alarm on or off
            // with an unchanged level still counts as a change.
            if (CommandListSensorInfo.ActiveHighAlarm != SensorInfo.ActiveHighAlarm)
            {
                return true;
            }

            if (CommandListSensorInfo.ActiveHighWarning != SensorInfo.ActiveHighWarning)
            {
                return true;
            }

            if (CommandListSensorInfo.ActiveLowAlarm != SensorInfo.ActiveLowAlarm)
            {
                return true;
            }

            if (CommandListSensorInfo.ActiveLowWarning != SensorInfo.ActiveLowWarning)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any change of the sampling interval rebuilds the transmission-interval choices, since
        /// each choice is held as a number of samples between transmissions.
        /// </summary>
        private void TimeBetweenSamplesDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            InitializeTimeBetweenTransmissions();
        }

        private void TimeBetweenTransmissionsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is selected; the cast then yields null and the
            // guard skips every update.
            TransmissionComboItem SelectedTransmissionComboItem = (TransmissionComboItem)TimeBetweenTransmissionsComboBox.SelectedItem;
            if (SelectedTransmissionComboItem != null)
            {
                // Stored in a form-level field, so the choice remains available after this handler
                // returns.
                LastNumberOfSamplesBetweenTransmissions = SelectedTransmissionComboItem.NumberOfSamplesBetweenTransmissions;
                // DaqLink devices without GSM only get their transmission label refreshed; every
                // other device gets the recording time recomputed. The cast assumes the device
                // info of any DaqLink device is a GenericDevice, and throws InvalidCastException
                // otherwise.
                if ((DataNetDeviceInfo.IsDaqLink) && (!((GenericDevice)DataNetDeviceInfo).GSMSupported))
                {
                    InitializeTimeBetweenTransmissionsLabel();
                }
                else
                {
                    UpdateRecordingTime();
                }
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CommentTextBox_Enter(object sender, EventArgs e)
        {
            // Places the caret after the existing text when the box gains focus, so typing appends
            // to the comment instead of replacing a selection.
            CommentTextBox.SelectionStart = CommentTextBox.Text.Length;
        }

        private void TemperatureLowAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void TemperatureHighAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void HumidityLowAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void HumidityHighAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External1LowAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External1HighAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External2LowAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External2HighAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External3LowAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External3HighAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External4LowAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void External4HighAlarmTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Shared by the four external sensor combo boxes; each caller passes its own row of
        /// controls. With no selection (SelectedIndex -1) nothing changes. The cast requires the
        /// selected combo item to be a SystemSensorInformation.
        /// </summary>
        private void ExternalComboBox_SelectedIndexChanged(ComboBox ExternalComboBox, TextBox ExternalNameTextBox, CheckBox ExternalHighAlarmCheckBox, TextBox ExternalHighAlarmTextBox, CheckBox ExternalHighWarningCheckBox, TextBox ExternalHighWarningTextBox, CheckBox ExternalLowAlarmCheckBox, TextBox ExternalLowAlarmTextBox, CheckBox ExternalLowWarningCheckBox, TextBox ExternalLowWarningTextBox)
        {
            if (ExternalComboBox.SelectedIndex >= 0)
            {
                SystemSensorInformation SensorInfo = (SystemSensorInformation)ExternalComboBox.Items[ExternalComboBox.SelectedIndex];
                // The sensor's default name overwrites whatever name the user had typed for this
                // row.
                ExternalNameTextBox.Text = SensorInfo.SensorName;

                // Supply-voltage sensors get no alarm controls. EnableExternal1Alarms(false)
                // unchecks and hides the External1 threshold fields and leaves the rest of the row
                // as it was.
                if ((SensorInfo.SensorType == SensorTypeEnum.intVcc) || (SensorInfo.SensorType == SensorTypeEnum.BatteryVoltage))
                {
                    EnableExternal1Alarms(false);
                }
                else
                {
                    // Only the External1 row has its alarm controls hidden in the branch above, so
                    // only that row needs them shown again here.
                    if (ExternalComboBox == External1ComboBox)
                    {
                        EnableExternal1Alarms(true);
                    }

                    // Contact closure is a two-state input. The high and low alarm boxes show
                    // fixed localized captions instead of numbers and become read-only. The
                    // warning controls are hidden, disabled and unchecked, so no warning level
                    // stays active for this sensor.
                    if (SensorInfo.SensorType == SensorTypeEnum.ContactClosure)
                    {
                        ExternalHighAlarmTextBox.Text = SettingsFile.BaseSettings.GetString("MSG072"); // MSG072=Alarm on change
                        ExternalLowAlarmTextBox.Text = SettingsFile.BaseSettings.GetString("MSG427"); // MSG427=No alarm on change
                        ExternalHighAlarmTextBox.ReadOnly = true;

                        ExternalHighWarningTextBox.Visible = ExternalHighWarningTextBox.Enabled = false;
                        // The chained assignment runs right to left, so Checked, Enabled and
                        // Visible all end up false.
                        ExternalHighWarningCheckBox.Visible = ExternalHighWarningCheckBox.Enabled = ExternalHighWarningCheckBox.Checked = false;

                        ExternalLowWarningTextBox.Visible = ExternalLowWarningTextBox.Enabled = false;
                        ExternalLowWarningCheckBox.Visible = ExternalLowWarningCheckBox.Enabled = ExternalLowWarningCheckBox.Checked = false;

                        ExternalLowAlarmTextBox.ReadOnly = true;
                    }
                    else
                    {
                        // For numeric sensors the two high thresholds start at SensorMaximum and
                        // the two low ones at SensorMinimum, formatted with FormatString. For
                        // example, a range of -40 to 85 with format "0.0" gives 85.0 and -40.0.
                        // Any value typed earlier in the row is replaced.
                        ExternalHighAlarmTextBox.Text = SensorInfo.SensorMaximum.ToString(SensorInfo.FormatString);
                        ExternalHighWarningTextBox.Text = SensorInfo.SensorMaximum.ToString(SensorInfo.FormatString);
                        ExternalLowAlarmTextBox.Text = SensorInfo.SensorMinimum.ToString(SensorInfo.FormatString);
                        ExternalLowWarningTextBox.Text = SensorInfo.SensorMinimum.ToString(SensorInfo.FormatString);
                        // ReadOnly and visibility are restored explicitly, because an earlier
                        // contact-closure selection in this row would have left the boxes
                        // read-only and the warnings hidden.
                        ExternalHighAlarmTextBox.ReadOnly = false;

                        ExternalHighWarningTextBox.Visible = true;
                        ExternalHighWarningCheckBox.Visible = ExternalHighWarningCheckBox.Enabled = true;

                        ExternalLowWarningTextBox.Visible = true;
                        ExternalLowWarningCheckBox.Visible = ExternalLowWarningCheckBox.Enabled = true;

                        ExternalLowAlarmTextBox.ReadOnly = false;
                    }
                }
            }
        }
    
        /// <summary>
        /// Unchecks all four External1 alarm and warning boxes before changing visibility, so a
        /// hidden control never stays checked. The check boxes and text boxes are shown or hidden
        /// together. When they are shown again they start unchecked, and each alarm must be
        /// re-enabled.
        /// </summary>
        private void EnableExternal1Alarms(bool Enable)
        {
            External1LowAlarmCheckBox.Checked = External1LowWarningCheckBox.Checked = External1HighAlarmCheckBox.Checked = External1HighWarningCheckBox.Checked = false;
            External1HighAlarmCheckBox.Visible = External1HighAlarmTextBox.Visible = External1HighWarningCheckBox.Visible = External1HighWarningTextBox.Visible = External1LowAlarmCheckBox.Visible = External1LowAlarmTextBox.Visible = External1LowWarningCheckBox.Visible = External1LowWarningTextBox.Visible = Enable;
        }

        private void External1ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The row's fields are reseeded for the new sensor type before
            // UpdateMinimumTimeBetweenSamples runs, so the interval limit is recomputed with the
            // new selection in place.
            ExternalComboBox_SelectedIndexChanged(External1ComboBox, External1NameTextBox, External1HighAlarmCheckBox, External1HighAlarmTextBox, External1HighWarningCheckBox, External1HighWarningTextBox, External1LowAlarmCheckBox, External1LowAlarmTextBox, External1LowWarningCheckBox, External1LowWarningTextBox);
            UpdateMinimumTimeBetweenSamples();
        }

        private void External2ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ExternalComboBox_SelectedIndexChanged(External2ComboBox, External2NameTextBox, External2HighAlarmCheckBox, External2HighAlarmTextBox, External2HighWarningCheckBox, External2HighWarningTextBox, External2LowAlarmCheckBox, External2LowAlarmTextBox, External2LowWarningCheckBox, External2LowWarningTextBox);
            UpdateMinimumTimeBetweenSamples();
        }

        private void External3ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ExternalComboBox_SelectedIndexChanged(External3ComboBox, External3NameTextBox, External3HighAlarmCheckBox, External3HighAlarmTextBox, External3HighWarningCheckBox, External3HighWarningTextBox, External3LowAlarmCheckBox, External3LowAlarmTextBox, External3LowWarningCheckBox, External3LowWarningTextBox);
            UpdateMinimumTimeBetweenSamples();
        }

        private void External4ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ExternalComboBox_SelectedIndexChanged(External4ComboBox, External4NameTextBox, External4HighAlarmCheckBox, External4HighAlarmTextBox, External4HighWarningCheckBox, External4HighWarningTextBox, External4LowAlarmCheckBox, External4LowAlarmTextBox, External4LowWarningCheckBox, External4LowWarningTextBox);
            UpdateMinimumTimeBetweenSamples();
        }

        private void External1NameTextBox_TextChanged(object sender, EventArgs e)
        {
            // Copies the name box text into the row label each time the text changes.
            External1Label.Text = External1NameTextBox.Text;
        }

        private void External2NameTextBox_TextChanged(object sender, EventArgs e)
        {
            External2Label.Text = External2NameTextBox.Text;
        }

        private void External3NameTextBox_TextChanged(object sender, EventArgs e)
        {
            External3Label.Text = External3NameTextBox.Text;
        }

        private void External4NameTextBox_TextChanged(object sender, EventArgs e)
        {
            External4Label.Text = External4NameTextBox.Text;
        }

        /// <summary>
        /// One handler serves all four internal temperature check boxes and tells them apart by
        /// sender; any other sender does nothing. Each branch enables the matching text box only
        /// while its box is checked, then renormalizes the box's text. The sensor description is
        /// the digital internal temperature entry when the device reports one, and the analog entry
        /// otherwise, so range and rounding follow the reported sensor.
        /// </summary>
        private void CheckInternalTemperatureAlarmCheckBox(object sender, EventArgs e)
        {
            if (sender == TemperatureHighAlarmCheckBox)
            {
                // The text is renormalized whether the box was just checked or unchecked, so a
                // disabled box still shows an in-range value.
                TemperatureHighAlarmTextBox.Enabled = TemperatureHighAlarmCheckBox.Checked;

                if (DataNetDeviceInfo.DigitalInternalTemperatureExists)
                {
                    // UpdateTextBoxValue's return value is ignored here; only its rewrite of the
                    // text box matters.
                    UpdateTextBoxValue(TemperatureHighAlarmTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalSensorInternalTemperature]);
                }
                else
                {
                    UpdateTextBoxValue(TemperatureHighAlarmTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.AnalogSensorInternalTemperature]);
                }
            }
            else if (sender == TemperatureHighWarningCheckBox)
            {
                TemperatureHighWarningTextBox.Enabled = TemperatureHighWarningCheckBox.Checked;

                if (DataNetDeviceInfo.DigitalInternalTemperatureExists)
                {
                    UpdateTextBoxValue(TemperatureHighWarningTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalSensorInternalTemperature]);
                }
                else
                {
                    UpdateTextBoxValue(TemperatureHighWarningTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.AnalogSensorInternalTemperature]);
                }
            }
            else if (sender == TemperatureLowAlarmCheckBox)
            {
                TemperatureLowAlarmTextBox.Enabled = TemperatureLowAlarmCheckBox.Checked;

                if (DataNetDeviceInfo.DigitalInternalTemperatureExists)
                {
                    UpdateTextBoxValue(TemperatureLowAlarmTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalSensorInternalTemperature]);
                }
                else
                {
                    UpdateTextBoxValue(TemperatureLowAlarmTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.AnalogSensorInternalTemperature]);
                }
            }
            else if (sender == TemperatureLowWarningCheckBox)
            {
                TemperatureLowWarningTextBox.Enabled = TemperatureLowWarningCheckBox.Checked;

                if (DataNetDeviceInfo.DigitalInternalTemperatureExists)
                {
                    UpdateTextBoxValue(TemperatureLowWarningTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalSensorInternalTemperature]);
                }
                else
                {
                    UpdateTextBoxValue(TemperatureLowWarningTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.AnalogSensorInternalTemperature]);
                }
            }
        }

        /// <summary>
        /// Same pattern as the temperature handler, but humidity has a single sensor description,
        /// the InternalHumidity entry.
        /// </summary>
        private void CheckInternalHumidityAlarmCheckBox(object sender, EventArgs e)
        {
            if (sender == HumidityHighAlarmCheckBox)
            {
                HumidityHighAlarmTextBox.Enabled = HumidityHighAlarmCheckBox.Checked;
                UpdateTextBoxValue(HumidityHighAlarmTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.InternalHumidity]);
            }
            else if (sender == HumidityHighWarningCheckBox)
            {
                HumidityHighWarningTextBox.Enabled = HumidityHighWarningCheckBox.Checked;
                UpdateTextBoxValue(HumidityHighWarningTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.InternalHumidity]);
            }
            else if (sender == HumidityLowAlarmCheckBox)
            {
                HumidityLowAlarmTextBox.Enabled = HumidityLowAlarmCheckBox.Checked;
                UpdateTextBoxValue(HumidityLowAlarmTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.InternalHumidity]);
            }
            else if (sender == HumidityLowWarningCheckBox)
            {
                HumidityLowWarningTextBox.Enabled = HumidityLowWarningCheckBox.Checked;
                UpdateTextBoxValue(HumidityLowWarningTextBox, SensorInformation.SystemSensorInfoList[SensorTypeEnum.InternalHumidity]);
            }
        }

        /// <summary>
        /// Reads the sensor selected in External1ComboBox. The Items indexer needs a selection,
        /// because SelectedIndex -1 raises ArgumentOutOfRangeException. For numeric sensors each
        /// branch enables its text box and renormalizes its value.
        /// </summary>
        private void CheckExternal1AlarmCheckBox(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External1ComboBox.Items[External1ComboBox.SelectedIndex];

            if (sender == External1HighAlarmCheckBox)
            {
                External1HighAlarmTextBox.Enabled = External1HighAlarmCheckBox.Checked;
                // For contact closure the high and low alarms exclude each other. Toggling the
                // high alarm in either direction unchecks the low alarm and disables its box. No
                // renormalization is done here, since the box holds a caption and not a number.
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External1HighAlarmTextBox, SensorInfo);
                }
                else
                {
                    // The assignment runs right to left, so the text box is disabled and the check
                    // box unchecked in one statement.
                    External1LowAlarmCheckBox.Checked = External1LowAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External1HighWarningCheckBox)
            {
                External1HighWarningTextBox.Enabled = External1HighWarningCheckBox.Checked;
                UpdateTextBoxValue(External1HighWarningTextBox, SensorInfo);
            }
            else if (sender == External1LowAlarmCheckBox)
            {
                External1LowAlarmTextBox.Enabled = External1LowAlarmCheckBox.Checked;
                // This is the mirror case: toggling the low alarm of a contact closure clears and
                // disables the high alarm.
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External1LowAlarmTextBox, SensorInfo);
                }
                else
                {
                    External1HighAlarmCheckBox.Checked = External1HighAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External1LowWarningCheckBox)
            {
                External1LowWarningTextBox.Enabled = External1LowWarningCheckBox.Checked;
                UpdateTextBoxValue(External1LowWarningTextBox, SensorInfo);
            }
        }

        /// <summary>
        /// Same logic as CheckExternal1AlarmCheckBox, applied to the External2 row and the sensor
        /// selected in External2ComboBox.
        /// </summary>
        private void CheckExternal2AlarmCheckBox(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External2ComboBox.Items[External2ComboBox.SelectedIndex];

            if (sender == External2HighAlarmCheckBox)
            {
                External2HighAlarmTextBox.Enabled = External2HighAlarmCheckBox.Checked;
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External2HighAlarmTextBox, SensorInfo);
                }
                else
                {
                    External2LowAlarmCheckBox.Checked = External2LowAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External2HighWarningCheckBox)
            {
                External2HighWarningTextBox.Enabled = External2HighWarningCheckBox.Checked;
                UpdateTextBoxValue(External2HighWarningTextBox, SensorInfo);
            }
            else if (sender == External2LowAlarmCheckBox)
            {
                External2LowAlarmTextBox.Enabled = External2LowAlarmCheckBox.Checked;
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External2LowAlarmTextBox, SensorInfo);
                }
                else
                {
                    External2HighAlarmCheckBox.Checked = External2HighAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External2LowWarningCheckBox)
            {
                External2LowWarningTextBox.Enabled = External2LowWarningCheckBox.Checked;
                UpdateTextBoxValue(External2LowWarningTextBox, SensorInfo);
            }
        }

        /// <summary>
        /// Same logic as CheckExternal1AlarmCheckBox, applied to the External3 row and the sensor
        /// selected in External3ComboBox.
        /// </summary>
        private void CheckExternal3AlarmCheckBox(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External3ComboBox.Items[External3ComboBox.SelectedIndex];

            if (sender == External3HighAlarmCheckBox)
            {
                External3HighAlarmTextBox.Enabled = External3HighAlarmCheckBox.Checked;
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External3HighAlarmTextBox, SensorInfo);
                }
                else
                {
                    External3LowAlarmCheckBox.Checked = External3LowAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External3HighWarningCheckBox)
            {
                External3HighWarningTextBox.Enabled = External3HighWarningCheckBox.Checked;
                UpdateTextBoxValue(External3HighWarningTextBox, SensorInfo);
            }
            else if (sender == External3LowAlarmCheckBox)
            {
                External3LowAlarmTextBox.Enabled = External3LowAlarmCheckBox.Checked;
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External3LowAlarmTextBox, SensorInfo);
                }
                else
                {
                    External3HighAlarmCheckBox.Checked = External3HighAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External3LowWarningCheckBox)
            {
                External3LowWarningTextBox.Enabled = External3LowWarningCheckBox.Checked;
                UpdateTextBoxValue(External3LowWarningTextBox, SensorInfo);
            }
        }

        /// <summary>
        /// Same logic as CheckExternal1AlarmCheckBox, applied to the External4 row and the sensor
        /// selected in External4ComboBox.
        /// </summary>
        private void CheckExternal4AlarmCheckBox(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External4ComboBox.Items[External4ComboBox.SelectedIndex];

            if (sender == External4HighAlarmCheckBox)
            {
                External4HighAlarmTextBox.Enabled = External4HighAlarmCheckBox.Checked;
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External4HighAlarmTextBox, SensorInfo);
                }
                else
                {
                    External4LowAlarmCheckBox.Checked = External4LowAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External4HighWarningCheckBox)
            {
                External4HighWarningTextBox.Enabled = External4HighWarningCheckBox.Checked;
                UpdateTextBoxValue(External4HighWarningTextBox, SensorInfo);
            }
            else if (sender == External4LowAlarmCheckBox)
            {
                External4LowAlarmTextBox.Enabled = External4LowAlarmCheckBox.Checked;
                if (SensorInfo.SensorType != SensorTypeEnum.ContactClosure)
                {
                    UpdateTextBoxValue(External4LowAlarmTextBox, SensorInfo);
                }
                else
                {
                    External4HighAlarmCheckBox.Checked = External4HighAlarmTextBox.Enabled = false;
                }
            }
            else if (sender == External4LowWarningCheckBox)
            {
                External4LowWarningTextBox.Enabled = External4LowWarningCheckBox.Checked;
                UpdateTextBoxValue(External4LowWarningTextBox, SensorInfo);
            }
        }

        /// <summary>
        /// NTC10K thresholds are always checked against the fixed entry at position 14 of
        /// SystemSensorInfoList. Elsewhere that list is indexed by SensorTypeEnum. Here it is cast
        /// to List&lt;SystemSensorInformation&gt; so it can be indexed by position, and the cast
        /// throws InvalidCastException if the runtime type differs.
        /// </summary>
        private void CheckExternalNTC10KAlarmCheckBox(object sender, EventArgs e)
        {
            if (sender == ExternalNTC10KHighAlarmCheckBox)
            {
                ExternalNTC10KHighAlarmTextBox.Enabled = ExternalNTC10KHighAlarmCheckBox.Checked;
                UpdateTextBoxValue(ExternalNTC10KHighAlarmTextBox, ((List<SystemSensorInformation>)SensorInformation.SystemSensorInfoList)[14]);
            }
            else if (sender == ExternalNTC10KHighWarningCheckBox)
            {
                ExternalNTC10KHighWarningTextBox.Enabled = ExternalNTC10KHighWarningCheckBox.Checked;
                UpdateTextBoxValue(ExternalNTC10KHighWarningTextBox, ((List<SystemSensorInformation>)SensorInformation.SystemSensorInfoList)[14]);
            }
            else if (sender == ExternalNTC10KLowAlarmCheckBox)
            {
                ExternalNTC10KLowAlarmTextBox.Enabled = ExternalNTC10KLowAlarmCheckBox.Checked;
                UpdateTextBoxValue(ExternalNTC10KLowAlarmTextBox, ((List<SystemSensorInformation>)SensorInformation.SystemSensorInfoList)[14]);
            }
            else if (sender == ExternalNTC10KLowWarningCheckBox)
            {
                ExternalNTC10KLowWarningTextBox.Enabled = ExternalNTC10KLowWarningCheckBox.Checked;
                UpdateTextBoxValue(ExternalNTC10KLowWarningTextBox, ((List<SystemSensorInformation>)SensorInformation.SystemSensorInfoList)[14]);
            }
        }

        /// <summary>
        /// The current input's sensor description comes from the ExternalCurrentComboBox selection,
        /// which must not be -1. Unlike the numbered external rows there is no contact-closure
        /// case, so every branch renormalizes its box.
        /// </summary>
        private void CheckExternalCurrentAlarmCheckBox(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)ExternalCurrentComboBox.Items[ExternalCurrentComboBox.SelectedIndex];
            if (sender == ExternalCurrentHighAlarmCheckBox)
            {
                ExternalCurrentHighAlarmTextBox.Enabled = ExternalCurrentHighAlarmCheckBox.Checked;
                UpdateTextBoxValue(ExternalCurrentHighAlarmTextBox, SensorInfo);
            }
            else if (sender == ExternalCurrentHighWarningCheckBox)
            {
                ExternalCurrentHighWarningTextBox.Enabled = ExternalCurrentHighWarningCheckBox.Checked;
                UpdateTextBoxValue(ExternalCurrentHighWarningTextBox, SensorInfo);
            }
            else if (sender == ExternalCurrentLowAlarmCheckBox)
            {
                ExternalCurrentLowAlarmTextBox.Enabled = ExternalCurrentLowAlarmCheckBox.Checked;
                UpdateTextBoxValue(ExternalCurrentLowAlarmTextBox, SensorInfo);
            }
            else if (sender == ExternalCurrentLowWarningCheckBox)
            {
                ExternalCurrentLowWarningTextBox.Enabled = ExternalCurrentLowWarningCheckBox.Checked;
                UpdateTextBoxValue(ExternalCurrentLowWarningTextBox, SensorInfo);
            }
        }

        /// <summary>
        /// Runs when a temperature threshold box loses focus. The sender must be the TextBox
        /// itself, since it is cast directly. Digital or analog internal temperature limits are
        /// chosen the same way as in CheckInternalTemperatureAlarmCheckBox.
        /// </summary>
        private void LeaveTemperatureAlarmTextBoxes(object sender, EventArgs e)
        {
            if (DataNetDeviceInfo.DigitalInternalTemperatureExists)
            {
                UpdateTextBoxValue((TextBox)sender, SensorInformation.SystemSensorInfoList[SensorTypeEnum.DigitalSensorInternalTemperature]);
            }
            else
            {
                UpdateTextBoxValue((TextBox)sender, SensorInformation.SystemSensorInfoList[SensorTypeEnum.AnalogSensorInternalTemperature]);
            }
        }

        private void LeaveHumidityAlarmTextBoxes(object sender, EventArgs e)
        {
            // Every humidity threshold box is normalized against the single InternalHumidity
            // entry.
            UpdateTextBoxValue((TextBox)sender, SensorInformation.SystemSensorInfoList[SensorTypeEnum.InternalHumidity]);
        }

        /// <summary>
        /// Normalizes against the sensor type selected in External1ComboBox at the moment focus
        /// leaves the box. A later type change reseeds the row through the combo handler instead.
        /// </summary>
        private void LeaveExternal1AlarmTextBoxes(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External1ComboBox.Items[External1ComboBox.SelectedIndex];
            UpdateTextBoxValue((TextBox)sender, SensorInfo);
        }

        private void LeaveExternal2AlarmTextBoxes(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External2ComboBox.Items[External2ComboBox.SelectedIndex];
            UpdateTextBoxValue((TextBox)sender, SensorInfo);
        }

        private void LeaveExternal3AlarmTextBoxes(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External3ComboBox.Items[External3ComboBox.SelectedIndex];
            UpdateTextBoxValue((TextBox)sender, SensorInfo);
        }

        private void LeaveExternal4AlarmTextBoxes(object sender, EventArgs e)
        {
            SensorInformation SensorInfo = (SensorInformation)External4ComboBox.Items[External4ComboBox.SelectedIndex];
            UpdateTextBoxValue((TextBox)sender, SensorInfo);
        }

        /// <summary>
        /// Uses the same fixed list entry as CheckExternalNTC10KAlarmCheckBox, so typed values and
        /// values normalized on a check-box change share one range.
        /// </summary>
        private void LeaveExternalNTC10KAlarmTextBoxes(object sender, EventArgs e)
        {
            UpdateTextBoxValue((TextBox)sender, ((List<SystemSensorInformation>)SensorInformation.SystemSensorInfoList)[14]);
        }

        private void LeaveExternalCurrentAlarmTextBoxes(object sender, EventArgs e)
        {
            // Like the numbered rows, this needs a selection in ExternalCurrentComboBox before the
            // Items indexer is used.
            SensorInformation SensorInfo = (SensorInformation)ExternalCurrentComboBox.Items[ExternalCurrentComboBox.SelectedIndex];
            UpdateTextBoxValue((TextBox)sender, SensorInfo);
        }

        /// <summary>
        /// Parses the serial number box as a signed 32-bit integer and casts it to UInt32. Empty
        /// text, non-numeric text or a value outside the Int32 range all give 0, because the
        /// exception is swallowed and the initial value is returned. For example, "12345" gives
        /// 12345 and "12a" gives 0.
        /// </summary>
        private UInt32 GetSerialNumberFromTextBox()
        {
            UInt32 SerialNumber = 0;
            try
            {
                if (SerialNumberTextBox.Text != "")
                {
                    SerialNumber = (UInt32)(Convert.ToInt32(SerialNumberTextBox.Text));
                }
            }
            catch { }

            return SerialNumber;
        }

        /// <summary>
        /// Normalizes a threshold text box to the value the device will store and writes the result
        /// back into the box. The typed value is encoded to the sensor's digital value and decoded
        /// again, which rounds it to the device resolution, and is then clamped to
        /// SensorMinimum..SensorMaximum. The returned float is the displayed value, in Fahrenheit
        /// when Celsius mode is off. Contact-closure sensors return 0 and leave the box untouched.
        /// </summary>
        private float UpdateTextBoxValue(TextBox myTextBox, SensorInformation SensorInfo)
        {
            if (SensorInfo.SensorType == SensorTypeEnum.ContactClosure)
            {
                // For the contact closure digital input we just need to set the digital input negate bit value.
                return 0;
            }

            float Value = 0;
            try
            {
                // Empty text skips parsing, so Value stays 0 and the finally block writes 0,
                // formatted with FormatString, into the box.
                if (myTextBox.Text != "")
                {
                    // The clamp is applied to the Celsius value, so Fahrenheit input is converted
                    // before rounding and clamping and converted back afterwards. For example,
                    // with a maximum of 80 °C, typing 212 gives 100 °C. If the round trip leaves
                    // it above 80, it is clamped to 80 and shown as 176.
                    if ((SensorInfo.IsTemperatureSensor()) &&
                        (!SettingsFile.BaseSettings.CelsiusMode))
                    {
                        // If we are displaying temperature in Fahrenheits, stantardize the calculation so that all results are saved
                        // in celsius first and then converted to Fahrenheits.
                        Value = float.Parse(myTextBox.Text);
                        Value = TemperatureConverter.FahrenheitToCelsius(Value);
                        UInt16 DigitalValue = SensorInfo.GetDigitalValueFromSensorValue(Value, true, false);
                        Value = SensorInfo.GetSensorValueFromDigitalValue(DigitalValue, true, false);
                        // Clamping after the round trip keeps the shown value inside
                        // SensorMinimum..SensorMaximum, whatever the decoding returns.
                        if (Value < SensorInfo.SensorMinimum)
                        {
                            Value = SensorInfo.SensorMinimum;
                        }
                        else if (Value > SensorInfo.SensorMaximum)
                        {
                            Value = SensorInfo.SensorMaximum;
                        }
                        Value = TemperatureConverter.CelsiusToFahrenheit(Value);
                    }
                    else
                    {
                        // Apply rounding to simulate what the device will follow when updating the alarm value on the device.
                        Value = float.Parse(myTextBox.Text);
                        UInt16 DigitalValue = SensorInfo.GetDigitalValueFromSensorValue(Value, true, false);
                        Value = SensorInfo.GetSensorValueFromDigitalValue(DigitalValue, true, false);
                        if (Value < SensorInfo.SensorMinimum)
                        {
                            Value = SensorInfo.SensorMinimum;
                        }
                        else if (Value > SensorInfo.SensorMaximum)
                        {
                            Value = SensorInfo.SensorMaximum;
                        }
                    }
                }
                // Returning from inside try still runs the finally block, so the box is rewritten
                // before the caller gets the value.
                return Value;
            }
            catch
            {
                // Any exception from parsing or conversion shows the MSG426 message, with the
                // product name as caption. Value keeps whatever it held when the exception
                // occurred, which is 0 if float.Parse failed.
                MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG426"), SettingsFile.BaseSettings.ProductName);
            }
            finally
            {
                // Runs on success and failure alike, so the box always ends up holding the
                // formatted Value; after a parse failure the user's text is replaced by 0.
                myTextBox.Text = Value.ToString(SensorInfo.FormatString);
            }

            // Reached only after the catch block, and returns the same Value that the finally
            // block wrote to the box.
            return Value;
        }
    }
}
