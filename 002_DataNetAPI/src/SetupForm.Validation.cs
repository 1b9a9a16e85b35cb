namespace DataNetAPI
{
    using System;
    using System.Windows.Forms;

    using AuxiliaryLibrary.Tools;
    using DataNetBase;
    using DataNetBase.Devices;
    using DataNetBase.Sensors;

    partial class SetupForm
    {
        private bool ValidateAlarmLevels(SensorInformation SensorInfo, CheckBox SensorHighAlarmCheckBox, TextBox SensorHighAlarmTextBox, CheckBox SensorHighWarningCheckBox, TextBox SensorHighWarningTextBox, CheckBox SensorLowAlarmCheckBox, TextBox SensorLowAlarmTextBox, CheckBox SensorLowWarningCheckBox, TextBox SensorLowWarningTextBox, ref float SensorHighAlarm, ref float SensorHighWarning, ref float SensorLowAlarm, ref float SensorLowWarning)
        {
            // Assume levels are valid
            bool Valid = true;
            if ((SensorInfo.SensorType == SensorTypeEnum.Digital) || (SensorInfo.SensorType == SensorTypeEnum.Status))
            {
                SensorHighAlarmCheckBox.Checked = SensorHighWarningCheckBox.Checked = SensorLowWarningCheckBox.Checked = SensorLowAlarmCheckBox.Checked = false;
                return true;
            }
            else if (SensorInfo.SensorType == SensorTypeEnum.Relay)
            {
                SensorHighAlarm = 1F;
                SensorLowAlarm = 0;
                if (SensorHighAlarmCheckBox.Enabled && SensorHighAlarmCheckBox.Checked && SensorLowAlarmCheckBox.Enabled && SensorLowAlarmCheckBox.Checked)
                {
                    Valid = false;
                }
            }
            else
            {
                if (SensorInfo.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
                {
                    SensorHighAlarm = TemperatureConverter.FahrenheitToCelsius(UpdateTextBoxValue(SensorHighAlarmTextBox, SensorInfo));
                    SensorHighWarning = TemperatureConverter.FahrenheitToCelsius(UpdateTextBoxValue(SensorHighWarningTextBox, SensorInfo));
                    SensorLowAlarm = TemperatureConverter.FahrenheitToCelsius(UpdateTextBoxValue(SensorLowAlarmTextBox, SensorInfo));
                    SensorLowWarning = TemperatureConverter.FahrenheitToCelsius(UpdateTextBoxValue(SensorLowWarningTextBox, SensorInfo));
                }
                else
                {
                    SensorHighAlarm = UpdateTextBoxValue(SensorHighAlarmTextBox, SensorInfo);
                    SensorHighWarning = UpdateTextBoxValue(SensorHighWarningTextBox, SensorInfo);
                    SensorLowAlarm = UpdateTextBoxValue(SensorLowAlarmTextBox, SensorInfo);
                    SensorLowWarning = UpdateTextBoxValue(SensorLowWarningTextBox, SensorInfo);
                }
                if (SensorHighAlarmCheckBox.Enabled && SensorHighAlarmCheckBox.Checked)
                {
                    if (SensorHighWarningCheckBox.Enabled && SensorHighWarningCheckBox.Checked && SensorHighAlarm <= SensorHighWarning)
                    {
                        Valid = false;
                    }
                    if (SensorLowWarningCheckBox.Enabled && SensorLowWarningCheckBox.Checked && SensorHighAlarm <= SensorLowWarning)
                    {
                        Valid = false;
                    }
                    if (SensorLowAlarmCheckBox.Enabled && SensorLowAlarmCheckBox.Checked && SensorHighAlarm <= SensorLowAlarm)
                    {
                        Valid = false;
                    }
                }
                if (SensorHighWarningCheckBox.Enabled && SensorHighWarningCheckBox.Checked)
                {
                    if (SensorLowWarningCheckBox.Enabled && SensorLowWarningCheckBox.Checked && SensorHighWarning <= SensorLowWarning)
                    {
                        Valid = false;
                    }
                    if (SensorLowAlarmCheckBox.Enabled && SensorLowAlarmCheckBox.Checked && SensorHighWarning <= SensorLowAlarm)
                    {
                        Valid = false;
                    }
                }
                if (SensorLowWarningCheckBox.Enabled && SensorLowWarningCheckBox.Checked)
                {
                    if (SensorLowAlarmCheckBox.Enabled && SensorLowAlarmCheckBox.Checked && SensorLowWarning <= SensorLowAlarm)
                    {
                        Valid = false;
                    }
                }
            }
            if (!Valid)
            {
                MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG425"), SettingsFile.BaseSettings.ProductName);
            }
            return Valid;
        }

        private void AlarmDelayDateTimePicker_Leave(object sender, System.EventArgs e)
        {
            ValidateAlarmPreAlarmDelay();
        }

        private void PreAlarmDelayDateTimePicker_Leave(object sender, System.EventArgs e)
        {
            ValidateAlarmPreAlarmDelay();
        }

        private void TimeBetweenSamplesDateTimePicker_Leave(object sender, System.EventArgs e)
        {
            ValidateAlarmPreAlarmDelay();
        }


        private void UpdateMinimumTimeBetweenSamples()
        {
            byte ExternalTCJKTPT100Qty = 0;
            bool InternalThermocoupleEnabled = this.TemperatureCheckBox.Checked && this.DataNetDeviceInfo.DigitalInternalTemperatureExists;
            if (this.External1CheckBox.Checked && this.IsExternalTCJKTPT100(this.External1ComboBox))
            {
                ExternalTCJKTPT100Qty++;
            }
            if (this.External2CheckBox.Checked && this.IsExternalTCJKTPT100(this.External2ComboBox))
            {
                ExternalTCJKTPT100Qty++;
            }
            if (this.External3CheckBox.Checked && this.IsExternalTCJKTPT100(this.External3ComboBox))
            {
                ExternalTCJKTPT100Qty++;
            }
            if (this.External4CheckBox.Checked && this.IsExternalTCJKTPT100(this.External4ComboBox))
            {
                ExternalTCJKTPT100Qty++;
            }
            DateTime NewMinimumTimeBetweenSamples;
            if (InternalThermocoupleEnabled)
            {
                if (ExternalTCJKTPT100Qty == 0)
                {
                    NewMinimumTimeBetweenSamples = new DateTime(2007, 1, 1, 0, 0, 1);
                }
                else if (ExternalTCJKTPT100Qty == 1)
                {
                    NewMinimumTimeBetweenSamples = new DateTime(2007, 1, 1, 0, 0, 3);
                }
                else if ((ExternalTCJKTPT100Qty == 2) || (ExternalTCJKTPT100Qty == 3))
                {
                    NewMinimumTimeBetweenSamples = new DateTime(2007, 1, 1, 0, 0, 4);
                }
                else
                {
                    NewMinimumTimeBetweenSamples = new DateTime(2007, 1, 1, 0, 0, 5);
                }
            }
            else
            {
                if (ExternalTCJKTPT100Qty < 3)
                {
                    NewMinimumTimeBetweenSamples = new DateTime(2007, 1, 1, 0, 0, 1);
                }
                else
                {
                    NewMinimumTimeBetweenSamples = new DateTime(2007, 1, 1, 0, 0, 3);
                }
            }
            if (this.DataNetDeviceInfo.MinimumInterval < NewMinimumTimeBetweenSamples)
            {
                this.TimeBetweenSamplesDateTimePicker.MinDate = NewMinimumTimeBetweenSamples;
            }
            else
            {
                this.TimeBetweenSamplesDateTimePicker.MinDate = this.DataNetDeviceInfo.MinimumInterval;
            }
        }

        private bool IsExternalTCJKTPT100(ComboBox ExternalComboBox)
        {
            if (ExternalComboBox.SelectedIndex >= 0)
            {
                SystemSensorInformation SysSensorInfo = (SystemSensorInformation) ExternalComboBox.Items[ExternalComboBox.SelectedIndex];
                return ((SysSensorInfo.SensorType == SensorTypeEnum.ThermocoupleK) || (SysSensorInfo.SensorType == SensorTypeEnum.ThermocoupleJ) || (SysSensorInfo.SensorType == SensorTypeEnum.ThermocoupleT) || (SysSensorInfo.SensorType == SensorTypeEnum.PT100));
            }
            else
            {
                return false;
            }
        }

        private void ValidateKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
            }
            else if ((e.KeyChar == 27) || (e.KeyChar == '\r'))
            {
                this.CloseButton.PerformClick();
                e.Handled = true;
            }
            else if (!Validation.ValidateKey((byte)e.KeyChar))
            {
                e.Handled = true;
                MessageBox.Show("'" + e.KeyChar.ToString() + "': " + SettingsFile.BaseSettings.GetString("MSG414"), SettingsFile.BaseSettings.ProductName);
            }
        }

        private void CommentTextBox_TextChanged(object sender, System.EventArgs e)
        {
            if (this.CommentTextBox.Text.Length > 16)
            {
                this.CommentOnLCD.Text = this.CommentTextBox.Text.Substring(0, 16);
            }
            else
            {
                this.CommentOnLCD.Text = this.CommentTextBox.Text;
            }
        }

        private void ExternalCurrentComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.ExternalComboBox_SelectedIndexChanged(this.ExternalCurrentComboBox, this.ExternalCurrentNameTextBox, this.ExternalCurrentHighAlarmCheckBox, this.ExternalCurrentHighAlarmTextBox, this.ExternalCurrentHighWarningCheckBox, this.ExternalCurrentHighWarningTextBox, this.ExternalCurrentLowAlarmCheckBox, this.ExternalCurrentLowAlarmTextBox, this.ExternalCurrentLowWarningCheckBox, this.ExternalCurrentLowWarningTextBox);
            UpdateMinimumTimeBetweenSamples();
        }

        private void ExternalCurrentNameTextBox_TextChanged(object sender, System.EventArgs e)
        {
        }

        private void SetupForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 27)
            {
                this.CancelButton.PerformClick();
            }
        }

        private void AddContactsButton_Click(object sender, System.EventArgs e)
        {
            DataNetBase.Forms.SelectContactsForm Form = new DataNetBase.Forms.SelectContactsForm(new SList<BaseContactInformation>(SettingsFile.BaseSettings.TCPToComDeviceList[this.DataNetDeviceInfo.SerialNumberString].GSMContactInfoList.ToArray()));
            if (Form.ShowDialog() == DialogResult.OK)
            {
                UpdateContactList(Form.ContactGroupList.ToArray(), (byte)BaseContactInformation.Type.GSM);
            }
        }

        private void RemoveContactControl(ContactInformation ContactInfo)
        {
            Controls.ContactControl Control = null;
            foreach (Controls.ContactControl Ctrl in ContactInfoFlowLayout.Controls)
            {
                if (Ctrl.ContactInfo == ContactInfo)
                {
                    Control = Ctrl;
                }
            }
            if (Control != null)
            {
                ContactInfoFlowLayout.Controls.Remove(Control);
            }
        }

        private void SendSMSOnAlarmCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            AddContactsButton.Enabled = ContactInfoFlowLayout.Enabled = SendSMSOnAlarmCheckBox.Checked;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
