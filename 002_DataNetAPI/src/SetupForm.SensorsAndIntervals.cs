/*
 * Loads the setup form's per-sensor rows, sampling interval and transmission choices from the
 * device info and the settings file, and reacts to the user's choices. UpdateSensorInfo fills one
 * sensor row from a SensorInformation object. The sampling-interval picker feeds
 * InitializeTimeBetweenTransmissions, which turns the number of checked sensors and the packet
 * limit into a list of samples-per-transmission choices. LastNumberOfSamplesBetweenTransmissions
 * is shared state: the transmission list selects from it, resets it and reads it back for the
 * label. Checkbox handlers rebuild that list whenever the active sensor count changes, and
 * SendSetupButton_Click closes the form with OK only after CreateSetupCommands succeeds.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DataNetBase;
using DataNetBase.Forms;
using DataNetBase.Sensors;

namespace DataNetAPI
{
	partial class SetupForm
	{

		/// <summary>
		/// Fills one sensor row: the row's controls are passed in, and SensorIndex picks which
		/// sensor types the combo box may offer. A null SensorInfo hides the row, a missing sensor
		/// disables it, and an existing sensor gets a type list, a selection, a name and alarm and
		/// warning values.
		/// </summary>
		private void UpdateSensorInfo(byte SensorIndex, SensorInformation SensorInfo, Label SensorLabel, CheckBox SensorCheckBox, ComboBox SensorComboBox, TextBox SensorNameTextBox, CheckBox SensorHighAlarmCheckBox, TextBox SensorHighAlarmTextBox, CheckBox SensorHighWarningCheckBox, TextBox SensorHighWarningTextBox, CheckBox SensorLowAlarmCheckBox, TextBox SensorLowAlarmTextBox, CheckBox SensorLowWarningCheckBox, TextBox SensorLowWarningTextBox)
		{
			// A null SensorInfo means the row has no sensor at all, so every control in it is
			// hidden rather than disabled.
			if(SensorInfo != null)
			{
				// Checkbox, type combo and name box are enabled only for a present sensor; the
				// alarm controls are handled separately in each branch below.
				SensorCheckBox.Enabled = SensorInfo.SensorExists;
				SensorComboBox.Enabled = SensorInfo.SensorExists;
				SensorNameTextBox.Enabled = SensorInfo.SensorExists;
				if(SensorInfo.SensorExists)
				{
					// CurrentSensorIndex counts the entries added so far, so it is always the
					// position the next entry will take; SensorComboBoxIndex stays -1 if no entry
					// matches the sensor's type.
					SensorComboBox.Items.Clear();
					int SensorComboBoxIndex = -1;
					int CurrentSensorIndex = 0;
					ArrayList ExternalSensorInfoList = new ArrayList();
                    
                    // System sensor types come first. ExternalCurrentComboBox offers only
                    // ExternalDigital. Other rows offer a fixed set of types, plus the secondary
                    // difference types only at SensorIndex 0, the battery percentage and voltage
                    // types only at SensorIndex 3, and Barometer only from firmware 1.48 on.
                    for(int ISI=0; ISI<SensorInformation.SystemSensorInfoList.Count; ISI++)
					{
						if(((SensorComboBox != ExternalCurrentComboBox && (SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.Status || SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.Voltage || SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.ExternalDigital || SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.Light || SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.Battery || SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.Pressure || SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.Current || (SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.SecondaryTemperatureDifference && SensorIndex == 0) || (SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.SecondaryHumidityDifference && SensorIndex == 0) || (SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.BatteryPercentage && SensorIndex == 3) || (SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.BatteryVoltage && SensorIndex == 3) || (SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.Barometer && DataNetDeviceInfo.FirmwareVersion >= 1.48))) || (SensorComboBox == ExternalCurrentComboBox && SystemSensorInformation.SystemSensorInfoList[ISI].SensorType == SensorTypeEnum.ExternalDigital)))
						{
							ExternalSensorInfoList.Add(SystemSensorInformation.SystemSensorInfoList[ISI]);
							if(SensorInfo.SameSensorType(SystemSensorInformation.SystemSensorInfoList[ISI]))
							{
								SensorComboBoxIndex = CurrentSensorIndex;
							}
							CurrentSensorIndex++;
						}
					}
					// Defined sensors from the settings file are appended after the system ones.
					// Since && binds tighter than ||, the test reads: anything but the two battery
					// types, or a battery type at SensorIndex 3; ExternalCurrentComboBox again
					// takes only ExternalDigital.
					for(int DSI=0; DSI<SettingsFile.BaseSettings.DefinedSensorList.Count; DSI++)
					{
						if(((SensorComboBox != ExternalCurrentComboBox && (SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType != SensorTypeEnum.BatteryPercentage && SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType != SensorTypeEnum.BatteryVoltage || (SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType == SensorTypeEnum.BatteryPercentage && SensorIndex == 3) || (SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType == SensorTypeEnum.BatteryVoltage && SensorIndex == 3))) || (SensorComboBox == ExternalCurrentComboBox && SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType == SensorTypeEnum.ExternalDigital)))
						{
							// With ZallanexVersion set, only temperature kinds of defined sensors
							// are offered. The continue skips the counter increment, so positions
							// stay aligned with the list.
							if(SettingsFile.BaseSettings.ZallanexVersion)
							{
								if(SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType == SensorTypeEnum.Temperature || SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType == SensorTypeEnum.TemperatureRange || SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType == SensorTypeEnum.Basic_Temperature || SettingsFile.BaseSettings.DefinedSensorList[DSI].SensorType == SensorTypeEnum.Basic_TemperatureRange)
								{
									ExternalSensorInfoList.Add(SettingsFile.BaseSettings.DefinedSensorList[DSI]);
								}
								else
								{
									continue;
								}
							}
							else
							{
								ExternalSensorInfoList.Add(SettingsFile.BaseSettings.DefinedSensorList[DSI]);
							}
							if(SensorInfo.SameSensorType(SettingsFile.BaseSettings.DefinedSensorList[DSI]))
							{
								SensorComboBoxIndex = CurrentSensorIndex;
							}
							CurrentSensorIndex++;
						}
					}
					// Entries are shown by their Name property.
					SensorComboBox.DataSource = ExternalSensorInfoList;
					SensorComboBox.DisplayMember = "Name";
					// A match at position 0 and no match at all both end up selecting the first
					// entry through the else branch, as long as the list is not empty.
					if(SensorComboBoxIndex > 0)
					{
						SensorComboBox.SelectedIndex = SensorComboBoxIndex;
					}
					else if(SensorComboBox.Items.Count > 0)
					{
						SensorComboBox.SelectedIndex = 0;
					}
					// The selected entry's FormatString formats every value shown below. The cast
					// requires each list entry, including the defined sensors, to be a
					// SystemSensorInformation.
					SystemSensorInformation CurSenInfo = (SystemSensorInformation)SensorComboBox.Items[SensorComboBox.SelectedIndex];
					// Only an active sensor gets its name and alarm values loaded; an inactive one
					// keeps its type list but the whole row is disabled.
					if(SensorInfo.ActiveSensor)
					{
						SensorCheckBox.Checked = true;
						SensorNameTextBox.Text = SensorInfo.Name;
						// Secondary difference types turn the External1 alarms off and leave this
						// row's alarm boxes untouched.
						if(CurSenInfo.SensorType == SensorTypeEnum.SecondaryTemperatureDifference || CurSenInfo.SensorType == SensorTypeEnum.SecondaryHumidityDifference)
						{
							EnableExternal1Alarms(false);
						}
						else
						{
							// The External1 alarms are turned back on only from the row with
							// SensorIndex 0, and not from ExternalCurrentComboBox.
							if(SensorIndex == 0 && SensorComboBox != ExternalCurrentComboBox)
							{
								EnableExternal1Alarms(true);
							}
							// A barometer gets no warnings: both warning controls are hidden and
							// unchecked, and the alarm boxes become read-only with fixed localized
							// texts instead of numbers. Only their checked and enabled state
							// follows the sensor.
							if(CurSenInfo.SensorType == SensorTypeEnum.Barometer)
							{
								SensorHighAlarmTextBox.ReadOnly = true;
								SensorHighWarningTextBox.Visible = SensorHighWarningTextBox.Enabled = false;
								SensorHighWarningCheckBox.Visible = SensorHighWarningCheckBox.Enabled = SensorHighWarningCheckBox.Checked = false;
								SensorLowWarningTextBox.Visible = SensorLowWarningTextBox.Enabled = false;
								SensorLowWarningCheckBox.Visible = SensorLowWarningCheckBox.Enabled = SensorLowWarningCheckBox.Checked = false;
								SensorLowAlarmTextBox.ReadOnly = true;
								SensorHighAlarmTextBox.Text = SettingsFile.BaseSettings.GetString("MSG072");
								SensorLowAlarmTextBox.Text = SettingsFile.BaseSettings.GetString("MSG427");
								SensorHighAlarmTextBox.Enabled = SensorHighAlarmCheckBox.Checked = SensorInfo.ActiveHighAlarm;
								SensorLowAlarmTextBox.Enabled = SensorLowAlarmCheckBox.Checked = SensorInfo.ActiveLowAlarm;
							}
							else
							{
								// Undoes the barometer layout, because the same controls may have
								// shown a barometer on an earlier call.
								SensorHighAlarmTextBox.ReadOnly = false;
								SensorHighWarningTextBox.Visible = true;
								SensorHighWarningCheckBox.Visible = SensorHighWarningCheckBox.Enabled = true;
								SensorLowWarningTextBox.Visible = SensorLowWarningTextBox.Enabled = true;
								SensorLowWarningCheckBox.Visible = SensorLowWarningCheckBox.Enabled = true;
								SensorLowAlarmTextBox.ReadOnly = false;
                                SensorHighAlarmTextBox.Enabled = SensorHighAlarmCheckBox.Checked = SensorInfo.ActiveHighAlarm;
								SensorHighWarningTextBox.Enabled = SensorHighWarningCheckBox.Checked = SensorInfo.ActiveHighWarning;
								SensorLowAlarmTextBox.Enabled = SensorLowAlarmCheckBox.Checked = SensorInfo.ActiveLowAlarm;
								SensorLowWarningTextBox.Enabled = SensorLowWarningCheckBox.Checked = SensorInfo.ActiveLowWarning;
								// Stored thresholds are in Celsius; temperature sensors show
								// Fahrenheit unless CelsiusMode is set. Every other sensor shows
								// its raw values.
								if(SensorInfo.IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
								{
									SensorHighAlarmTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.HighAlarmValue).ToString(CurSenInfo.FormatString);
									SensorHighWarningTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.HighWarningValue).ToString(CurSenInfo.FormatString);
									SensorLowAlarmTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.LowAlarmValue).ToString(CurSenInfo.FormatString);
									SensorLowWarningTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.LowWarningValue).ToString(CurSenInfo.FormatString);
								}
								else
								{
                                    SensorHighAlarmTextBox.Text = SensorInfo.HighAlarmValue.ToString(CurSenInfo.FormatString);
                                    SensorHighWarningTextBox.Text = SensorInfo.HighWarningValue.ToString(CurSenInfo.FormatString);
                                    SensorLowAlarmTextBox.Text = SensorInfo.LowAlarmValue.ToString(CurSenInfo.FormatString);
                                    SensorLowWarningTextBox.Text = SensorInfo.LowWarningValue.ToString(CurSenInfo.FormatString);
                                }
								// Runs after the text has been set, so UpdateTextBoxValue sees the
								// formatted value of each box.
								UpdateTextBoxValue(SensorHighAlarmTextBox, SensorInfo);
								UpdateTextBoxValue(SensorHighWarningTextBox, SensorInfo);
								UpdateTextBoxValue(SensorLowAlarmTextBox, SensorInfo);
								UpdateTextBoxValue(SensorLowWarningTextBox, SensorInfo);
							}
						}
					}
					else
					{
						SensorCheckBox.Checked = false;
						SensorComboBox.Enabled = false;
						SensorNameTextBox.Enabled = false;
						SensorLabel.Enabled = SensorHighAlarmCheckBox.Enabled = SensorHighAlarmTextBox.Enabled = SensorHighWarningCheckBox.Enabled = SensorHighWarningTextBox.Enabled = SensorLowAlarmCheckBox.Enabled = SensorLowAlarmTextBox.Enabled = SensorLowWarningCheckBox.Enabled = SensorLowWarningTextBox.Enabled = false;
					}
				}
				else
				{
					// Checkbox, combo and name box were already disabled through SensorExists
					// above; this disables the rest of the row.
					SensorLabel.Enabled = SensorHighAlarmCheckBox.Enabled = SensorHighAlarmTextBox.Enabled = SensorHighWarningCheckBox.Enabled = SensorHighWarningTextBox.Enabled = SensorLowAlarmCheckBox.Enabled = SensorLowAlarmTextBox.Enabled = SensorLowWarningCheckBox.Enabled = SensorLowWarningTextBox.Enabled = false;
				}
			}
			else
			{
				SensorLabel.Visible = false;
				SensorCheckBox.Visible = false;
				SensorComboBox.Visible = false;
				SensorNameTextBox.Visible = false;
				SensorHighAlarmCheckBox.Visible = false;
				SensorHighAlarmTextBox.Visible = false;
				SensorHighWarningCheckBox.Visible = false;
				SensorHighWarningTextBox.Visible = false;
				SensorLowAlarmCheckBox.Visible = false;
				SensorLowAlarmTextBox.Visible = false;
				SensorLowWarningCheckBox.Visible = false;
				SensorLowWarningTextBox.Visible = false;
			}
		}

		/// <summary>
		/// Limits the sampling-interval picker to the device's minimum and maximum intervals, shown
		/// as a time of day in HH:mm:ss, then loads the device's current rate into it.
		/// </summary>
		private void InitializeTimeBetweenSamples()
		{
			DateTime MinimumInterval = DataNetDeviceInfo.MinimumInterval;
			DateTime MaximumInterval = DataNetDeviceInfo.MaximumInterval;
			DateTime CDT = DataNetDeviceInfo.GetRateAsDateTime();
			TimeBetweenSamplesDateTimePicker.Format = DateTimePickerFormat.Custom;
			TimeBetweenSamplesDateTimePicker.CustomFormat = "HH:mm:ss";
			TimeBetweenSamplesDateTimePicker.MinDate = MinimumInterval;
			TimeBetweenSamplesDateTimePicker.MaxDate = MaximumInterval;
			// A stored rate below the device minimum is raised to the minimum; the picker would
			// not accept a value below MinDate.
			if(CDT < MinimumInterval)
			{
				TimeBetweenSamplesDateTimePicker.Value = MinimumInterval;
			}
			else
			{
				TimeBetweenSamplesDateTimePicker.Value = CDT;
			}
			// The recording time depends on the interval, so it is refreshed after the picker
			// value changes.
			UpdateRecordingTime();
		}

		/// <summary>
		/// Counts the checked sensor boxes, from 0 to 6. Both the maximum samples per packet and
		/// the transmission choices divide by this count.
		/// </summary>
		private byte GetNumberOfActiveSensors()
		{
			// DNL804 and DNL808 always count as a single sensor, whatever the checkboxes show.
			if(DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
			{
				return 1;
			}
			byte ActiveSensors = 0;
			if(TemperatureCheckBox.Checked)
			{
				ActiveSensors++;
			}
			if(HumidityCheckBox.Checked)
			{
				ActiveSensors++;
			}
			if(External1CheckBox.Checked)
			{
				ActiveSensors++;
			}
			if(External2CheckBox.Checked)
			{
				ActiveSensors++;
			}
			if(External3CheckBox.Checked)
			{
				ActiveSensors++;
			}
			if(External4CheckBox.Checked)
			{
				ActiveSensors++;
			}
			return ActiveSensors;
		}

		/// <summary>
		/// Integer division of the packet limit by the active sensor count: a limit of 30 with 4
		/// sensors gives 7 samples. With no active sensor the result is 1.
		/// </summary>
		private byte GetMaxSamplesInOneTransmission()
		{
			byte ActiveSensors = GetNumberOfActiveSensors();
			byte MaxSamples = 1;
			if(ActiveSensors > 0)
			{
				MaxSamples = (byte)(SettingsFile.DataNetAPISettings.MaximumNumberOfSamplesInDataPacket / ActiveSensors);
			}
			return MaxSamples;
		}

		/// <summary>
		/// Uses only the time of day as the interval in seconds: 00:01:30 becomes 30 + 60 = 90.
		/// </summary>
		private byte GetGSMDaqLinkMinimumSamplesInOneTransmission(DateTime IntervalTime)
		{
			return GetGSMDaqLinkMinimumSamplesInOneTransmission((ushort)(IntervalTime.Second + IntervalTime.Minute * 60 + IntervalTime.Hour * 3600));
		}

		/// <summary>
		/// The smallest sample count whose total time reaches 30 seconds: a 10 s interval needs
		/// ceil(3.0) = 3, 7 s needs ceil(4.29) = 5, and 30 s or more needs 1.
		/// </summary>
		private byte GetGSMDaqLinkMinimumSamplesInOneTransmission(ushort Interval)
		{
			return (byte)Math.Ceiling(30.0 / (double)Interval);
		}

		/// <summary>
		/// For DaqLink devices without GSM, shows how long one transmission spans; every other
		/// device gets a fixed localized text instead.
		/// </summary>
		private void InitializeTimeBetweenTransmissionsLabel()
		{
			if(DataNetDeviceInfo.IsDaqLink && !DataNetDeviceInfo.GSMSupported)
			{
				byte ActiveSensors = GetNumberOfActiveSensors();
				// NullDate is midnight of the picker's date, so its TimeOfDay is zero and
				// TransmissionTimeSpan equals the picker's time of day.
				DateTime NullDate = new DateTime(TimeBetweenSamplesDateTimePicker.Value.Year, TimeBetweenSamplesDateTimePicker.Value.Month, TimeBetweenSamplesDateTimePicker.Value.Day);
				TimeSpan TransmissionTimeSpan = TimeBetweenSamplesDateTimePicker.Value.TimeOfDay - NullDate.TimeOfDay;
				if(ActiveSensors > 0)
				{
					TimeSpan TransmissionsInterval = TransmissionTimeSpan;
					// Index 0 is the one-sample choice. Any later index multiplies the interval by
					// LastNumberOfSamplesBetweenTransmissions through repeated addition: 00:05:00
					// with 20 samples gives 01:40:00.
					if(TimeBetweenTransmissionsComboBox.SelectedIndex > 0)
					{
						for(int a = 1; a < this.LastNumberOfSamplesBetweenTransmissions; a++)
						{
							TransmissionsInterval = TransmissionsInterval.Add(TransmissionTimeSpan);
						}
					}
					// Formatted as days plus zero-padded hours, minutes and seconds, for example
					// "0d 01:40:00" after the localized prefix.
					this.TransmissionsIntervalLabel.Text = SettingsFile.BaseSettings.GetString("MSG853") + TransmissionsInterval.Days.ToString() + "d " + TransmissionsInterval.Hours.ToString("D02") + ":" + TransmissionsInterval.Minutes.ToString("D02") + ":" + TransmissionsInterval.Seconds.ToString("D02");
				}
			}
			else
			{
				// With no active sensor on a DaqLink without GSM, neither branch runs and the
				// label keeps its previous text.
				this.TransmissionsIntervalLabel.Text = SettingsFile.BaseSettings.GetString("MSG854");
			}
			UpdateRecordingTime();
		}

		/// <summary>
		/// Rebuilds the samples-per-transmission combo from the active sensor count and the
		/// sampling interval, reselecting LastNumberOfSamplesBetweenTransmissions when it is still
		/// offered. With no active sensor the combo is only disabled and keeps its old items.
		/// </summary>
		private void InitializeTimeBetweenTransmissions()
		{
			byte ActiveSensors = GetNumberOfActiveSensors();
			DateTime NullDate = new DateTime(TimeBetweenSamplesDateTimePicker.Value.Year, TimeBetweenSamplesDateTimePicker.Value.Month, TimeBetweenSamplesDateTimePicker.Value.Day);
			TimeSpan TransmissionTimeSpan = TimeBetweenSamplesDateTimePicker.Value.TimeOfDay - NullDate.TimeOfDay;
			if(ActiveSensors > 0)
			{
				TimeBetweenTransmissionsComboBox.Enabled = true;
				// Same division as GetMaxSamplesInOneTransmission; the zero-sensor case is
				// excluded by the enclosing check.
				byte MaxSamples = (byte)(SettingsFile.DataNetAPISettings.MaximumNumberOfSamplesInDataPacket / ActiveSensors);
				byte TimeBetweenTransmissionComboBoxIndex = 0;
				ArrayList TimeBetweenTransmissionsArrayList = new ArrayList();
				// A DaqLink without GSM offers just two localized choices, one sample or the
				// maximum, and the combo is widened to the CommentTextBox width to fit their text.
				if(DataNetDeviceInfo.IsDaqLink && !DataNetDeviceInfo.GSMSupported)
				{
					TimeBetweenTransmissionsComboBox.Size = new System.Drawing.Size(this.CommentTextBox.Size.Width, TimeBetweenTransmissionsComboBox.Size.Height);
					TimeBetweenTransmissionsArrayList.Add(new TransmissionComboItem(1, SettingsFile.BaseSettings.GetString("MSG851")));
					TimeBetweenTransmissionsArrayList.Add(new TransmissionComboItem(MaxSamples, SettingsFile.BaseSettings.GetString("MSG852")));
					if(LastNumberOfSamplesBetweenTransmissions == 1)
					{
						TimeBetweenTransmissionComboBoxIndex = 0;
					}
					else
					{
						TimeBetweenTransmissionComboBoxIndex = 1;
					}
				}
				else
				{
					// Lists each sample count from 1 to MaxSamples, labeled with the time it
					// spans. On GSM devices counts below the 30-second minimum are left out.
					TimeSpan TimeBetweenTransmissionsTimespan = TransmissionTimeSpan;
					byte MinSamples = 1;
					if(DataNetDeviceInfo.GSMSupported)
					{
						MinSamples = GetGSMDaqLinkMinimumSamplesInOneTransmission(TimeBetweenSamplesDateTimePicker.Value);
					}
					for(byte a = 1; a <= MaxSamples; a++)
					{
						// MaxSamples is always kept, even below MinSamples. For example, a 10 s
						// interval gives MinSamples 3, so with MaxSamples 7 the list holds 3 to 7,
						// labeled 00:00:30 to 00:01:10.
						if(a >= MinSamples || a == MaxSamples)
						{
							TimeBetweenTransmissionsArrayList.Add(new TransmissionComboItem(a, TimeBetweenTransmissionsTimespan.Days.ToString() + "d " + TimeBetweenTransmissionsTimespan.Hours.ToString("D02") + ":" + TimeBetweenTransmissionsTimespan.Minutes.ToString("D02") + ":" + TimeBetweenTransmissionsTimespan.Seconds.ToString("D02")));
							if(LastNumberOfSamplesBetweenTransmissions == a)
							{
								TimeBetweenTransmissionComboBoxIndex = (byte)(TimeBetweenTransmissionsArrayList.Count - 1);
							}
						}
						// The span grows on every pass, including skipped counts, so item a always
						// shows a times the interval.
						TimeBetweenTransmissionsTimespan = TimeBetweenTransmissionsTimespan.Add(TransmissionTimeSpan);
					}
				}
				TimeBetweenTransmissionsComboBox.DataSource = TimeBetweenTransmissionsArrayList;
				TimeBetweenTransmissionsComboBox.DisplayMember = "Name";
				// A remembered choice at position 0, or one no longer in the list, selects the
				// first item and resets LastNumberOfSamplesBetweenTransmissions to 1.
				if(TimeBetweenTransmissionComboBoxIndex < TimeBetweenTransmissionsComboBox.Items.Count && TimeBetweenTransmissionComboBoxIndex > 0)
				{
					TimeBetweenTransmissionsComboBox.SelectedIndex = TimeBetweenTransmissionComboBoxIndex;
				}
				else
				{
					TimeBetweenTransmissionsComboBox.SelectedIndex = 0;
					LastNumberOfSamplesBetweenTransmissions = 1;
				}
			}
			else
			{
				TimeBetweenTransmissionsComboBox.Enabled = false;
			}
			// Runs after the combo's selection is set, because the label reads SelectedIndex and
			// LastNumberOfSamplesBetweenTransmissions.
			if(DataNetDeviceInfo.IsDaqLink && !DataNetDeviceInfo.GSMSupported)
			{
				InitializeTimeBetweenTransmissionsLabel();
			}
			UpdateRecordingTime();
		}

		/// <summary>
		/// Ties the temperature alarm and warning checkboxes and the label to the temperature
		/// checkbox; each threshold box is enabled only while both its own checkbox and the sensor
		/// are checked.
		/// </summary>
		private void TemperatureCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.TemperatureLowAlarmCheckBox.Enabled = this.TemperatureLowWarningCheckBox.Enabled = this.TemperatureHighWarningCheckBox.Enabled = this.TemperatureHighAlarmCheckBox.Enabled = this.InternalTemperatureLabel.Enabled = this.TemperatureCheckBox.Checked;
			if(this.TemperatureCheckBox.Checked)
			{
				this.TemperatureHighAlarmTextBox.Enabled = this.TemperatureHighAlarmCheckBox.Checked;
				this.TemperatureHighWarningTextBox.Enabled = this.TemperatureHighWarningCheckBox.Checked;
				this.TemperatureLowAlarmTextBox.Enabled = this.TemperatureLowAlarmCheckBox.Checked;
				this.TemperatureLowWarningTextBox.Enabled = this.TemperatureLowWarningCheckBox.Checked;
			}
			else
			{
				this.TemperatureLowWarningTextBox.Enabled = this.TemperatureLowAlarmTextBox.Enabled = this.TemperatureHighWarningTextBox.Enabled = this.TemperatureHighAlarmTextBox.Enabled = false;
			}
			// Changing the checked sensors changes the active count, so the minimum interval and
			// the transmission choices built from it are recalculated.
			UpdateMinimumTimeBetweenSamples();
			InitializeTimeBetweenTransmissions();			
		}

		/// <summary>
		/// Humidity needs temperature, so checking humidity forces temperature on and locks its
		/// checkbox.
		/// </summary>
		private void HumidityCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this.HumidityLowAlarmCheckBox.Enabled = this.HumidityLowWarningCheckBox.Enabled = this.HumidityHighWarningCheckBox.Enabled = this.HumidityHighAlarmCheckBox.Enabled = this.InternalHumidityLabel.Enabled = this.HumidityCheckBox.Checked;
			if(this.HumidityCheckBox.Checked)
			{
				this.TemperatureCheckBox.Checked = true;
				this.TemperatureCheckBox.Enabled = false;
				// The direct call refreshes the temperature row even when it was already checked,
				// in which case setting Checked raises no CheckedChanged event.
				TemperatureCheckBox_CheckedChanged(this.TemperatureCheckBox, new EventArgs());
				this.HumidityHighAlarmTextBox.Enabled = this.HumidityHighAlarmCheckBox.Checked;
				this.HumidityHighWarningTextBox.Enabled = this.HumidityHighWarningCheckBox.Checked;
				this.HumidityLowAlarmTextBox.Enabled = this.HumidityLowAlarmCheckBox.Checked;
				this.HumidityLowWarningTextBox.Enabled = this.HumidityLowWarningCheckBox.Checked;
			}
			else
			{
				this.HumidityLowWarningTextBox.Enabled = this.HumidityLowAlarmTextBox.Enabled = this.HumidityHighWarningTextBox.Enabled = this.HumidityHighAlarmTextBox.Enabled = false;
				// On a DNL810 the temperature checkbox stays locked after humidity is unchecked.
				if(DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL810)
				{
					this.TemperatureCheckBox.Enabled = true;
				}
			}
			InitializeTimeBetweenTransmissions();
		}

		/// <summary>
		/// Closes the form with DialogResult.Cancel.
		/// </summary>
		private void TheCancelButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Sends the setup only if at least one sensor is selected and the user confirms, then
		/// closes the form with DialogResult.OK.
		/// </summary>
		private void SendSetupButton_Click(object sender, EventArgs e)
		{
			if(NoSensorIsSelected())
			{
				MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG429"), SettingsFile.BaseSettings.ProductName);
				return;
			}
			// The || short-circuits, so Unknown and DNR800 devices skip the Yes/No confirmation;
			// any other device needs Yes.
			if(DataNetDeviceInfo.DeviceType == DeviceTypeEnum.Unknown || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNR800 || MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG430"), SettingsFile.BaseSettings.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// When CreateSetupCommands returns false the form stays open and no dialog result
				// is set.
				if(CreateSetupCommands(false))
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
		}
	}
}
