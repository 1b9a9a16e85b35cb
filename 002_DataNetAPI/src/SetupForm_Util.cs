/*
 * Helpers of the setup form that switch its controls between layouts and keep entered values
 * consistent. When DataNetDeviceInfoList is set, the form works on several devices at once:
 * InitializeLoggersList fills the grid and greys out single-device fields, and UpdateRecordingTime
 * does nothing. Router and coordinator modes hide the sampling, sensor and alarm controls, and
 * coordinator mode builds on router mode. The sampling period is read from
 * TimeBetweenSamplesDateTimePicker as seconds in the day, and both the recording-time estimate and
 * the alarm delay alignment depend on it. UpdateSensorInfo maps one sensor's limits and flags onto
 * a group of alarm and warning controls.
 */
using System;
using System.Windows.Forms;
using DataNetBase;
using DataNetBase.Forms;
using DataNetBase.Sensors;
using static DataNetAPI.SettingsFile;

namespace DataNetAPI
{
	public partial class SetupForm : CustomForm
	{
		/// <summary>
		/// Sets the form up for a list of devices rather than one: when the list exists, it fills
		/// the grid and greys out fields that describe a single device, putting placeholder texts
		/// in them. With no list it changes nothing.
		/// </summary>
		private void InitializeLoggersList()
		{
			if (DataNetDeviceInfoList != null)
			{
				InitializeLoggerListPage();

				CommentLabel.Enabled = false;
				CommentTextBox.TextAlign = HorizontalAlignment.Center;
				CommentTextBox.Text = BaseSettings.GetString("MSG397");
				CommentOnLCD.Enabled = CommentTextBox.Enabled = CommentOnLCDLabel.Enabled = false;
				SerialNumberLabel.Enabled = false;
				SerialNumberTextBox.Text = BaseSettings.GetString("MSG397");
				SerialNumberTextBox.Enabled = false;
				FirmwareVersionLabel.Enabled = false;
				VersionTextBox.Text = BaseSettings.GetString("MSG397");
				VersionTextBox.Enabled = false;
				BatteryPictureBox.Visible = false;
				BatteryLabel.Text = BaseSettings.GetString("MSG432");
				BatteryLabel.Enabled = false;
				ReceptionLabel.Text = BaseSettings.GetString("MSG434");
				ReceptionLabel.Enabled = false;
				RecordingTimeLabel.Text = BaseSettings.GetString("MSG1042");
				RecordingTimeLabel.Enabled = false;
			}
		}

		/// <summary>
		/// Updates the recording time label.
		/// </summary>
		private void UpdateRecordingTime()
		{
			// A device list means several devices are set up at once, so no single estimate is
			// shown.
			if (DataNetDeviceInfoList != null)
			{
				return;
			}

			byte numberOfActiveSensors = GetNumberOfActiveSensors();

			// With no active sensor there is nothing to estimate, so the method stops before
			// reading the sampling period.
			if (numberOfActiveSensors < 1)
			{
				RecordingTimeLabel.Text = BaseSettings.GetString(BaseSettings.GetString("MSG129") + " -");
				return;
			}
			else
			{
				RecordingTimeLabel.Text = BaseSettings.GetString("MSG129");
			}

			byte numberOfSamplesBetweenTransmissions = LastNumberOfSamplesBetweenTransmissions;
			// Only the picker's time of day counts; e.g. 00:05:30 gives 5*60+30 = 330 seconds.
			int timeBetweenSamples = (TimeBetweenSamplesDateTimePicker.Value.Hour * 3600) +
				(TimeBetweenSamplesDateTimePicker.Value.Minute * 60) +
				(TimeBetweenSamplesDateTimePicker.Value.Second);
			// The estimate is shown as days followed by the remaining hours, minutes and seconds;
			// e.g. 1 day, 2 h, 3 min, 4 s reads "1d 02:03:04", since TimeSpan.Hours excludes whole
			// days.
			TimeSpan TotalRecordingTime = DataNetDevice.CalculateRecordingTime(numberOfActiveSensors,
				numberOfSamplesBetweenTransmissions, timeBetweenSamples);

			// estimated recording time
			RecordingTimeLabel.Text = BaseSettings.GetString("MSG129") + " " +
				TotalRecordingTime.Days.ToString() + "d" + " " +
				TotalRecordingTime.Hours.ToString("D02") + ":" +
				TotalRecordingTime.Minutes.ToString("D02") + ":" +
				TotalRecordingTime.Seconds.ToString("D02");

			// In production mode the label also shows the sample capacity for the same sensor
			// count and samples per transmission.
			if (BaseSettings.ProductionMode)
			{
				// maximum number of samples
				RecordingTimeLabel.Text += "  -  " + DataNetDevice.CalculateMaximumNumberOfSamples(numberOfActiveSensors, numberOfSamplesBetweenTransmissions).ToString() + " samples";
			}
		}

		/// <summary>
		/// Initializes the DateTimePicker.
		/// </summary>
		/// <param name="aDateTimePicker">A DateTimePicker.</param>
		/// <param name="aValue">A Value.</param>
		private void InitializeDateTimePicker(DateTimePicker aDateTimePicker, ushort aValue)
		{
			// Shows only the time part, so the picker edits a duration within one day.
			aDateTimePicker.Format = DateTimePickerFormat.Custom;
			aDateTimePicker.CustomFormat = "HH:mm:ss";

			// aValue is a count of seconds; as a ushort it is at most 65535, i.e. 18:12:15, so the
			// sum stays on 2000-01-01 and HH:mm:ss shows the whole value. ValidateDelay writes
			// values back on the same fixed date.
			TimeSpan Time = new TimeSpan(0, 0, 0, aValue);
			aDateTimePicker.Value = new DateTime(2000, 1, 1) + Time;
		}

		/// <summary>
		/// Changes to coordinator mode.
		/// </summary>
		private void ChangeToCoordinatorMode()
		{
			// Coordinator mode reuses the router layout and then also hides the battery and
			// reception indicators.
			ChangeToRouterMode();
			BatteryPictureBox.Visible = BatteryLabel.Visible = ReceptionLabel.Visible = false;

			// Receivers that support a network name keep the comment fields, relabelled for the
			// name; otherwise those fields are hidden.
			if ((DataNetDeviceInfo is DataNetReceiverDevice) &&
				(((DataNetReceiverDevice)DataNetDeviceInfo).SupportsNetworkName))
			{
				CommentLabel.Text = BaseSettings.GetString("MSG1506");
				CommentOnLCDLabel.Text = BaseSettings.GetString("MSG1945");
			}
			else
			{
				CommentLabel.Visible = CommentOnLCDLabel.Visible = CommentOnLCD.Visible = CommentTextBox.Visible = false;
			}

			// Appends the network name to the window title after a run of spaces.
			this.Text = this.Text + "                         " + DataNetDeviceInfo.NetworkNameFullString;
		}

		/// <summary>
		/// Changes to Router mode.
		/// </summary>
		private void ChangeToRouterMode()
		{
			// Hides the controls tied to sampling, sensors and alarms, and removes the alarm tab.
			SendSetupAndRunButton.Visible = false;

			SetupTabControl.TabPages.Remove(AlarmSetupPage);

			TimeBetweenTransmissionsLabel.Visible = TimeBetweenTransmissionsComboBox.Visible = false;
			TimeBetweenSamplesLabel.Visible = TimeBetweenSamplesDateTimePicker.Visible = false;

			AveragingLabel.Visible = AveragingComboBox.Visible = false;
			TemperatureUnitsLabel.Visible = CelsiusRadioButton.Visible =
				FahrenheitRadioButton.Visible = false;
			HumidityCheckBox.Visible = TemperatureCheckBox.Visible = false;

			External1CheckBox.Visible = External1ComboBox.Visible = External1NameTextBox.Visible = false;
			External2CheckBox.Visible = External2ComboBox.Visible = External2NameTextBox.Visible = false;
			External3CheckBox.Visible = External3ComboBox.Visible = External3NameTextBox.Visible = false;
			External4CheckBox.Visible = External4ComboBox.Visible = External4NameTextBox.Visible = false;

			SendSetupButton.Text = BaseSettings.GetString("MSG032");
			SensorTypeLabel.Visible = CustomSensorNameLabel.Visible = false;

			RecordingTimeLabel.Visible = false;

			ExternalCurrentComboBox.Visible = ExternalCurrentNameTextBox.Visible = false;

			// DNR800 devices also lose the LCD comment option.
			if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNR800)
			{
				CommentOnLCD.Visible = CommentOnLCDLabel.Visible = false;
			}
		}

		/// <summary>
		/// Initializes the logger list page.
		/// </summary>
		private void InitializeLoggerListPage()
		{
			// Clearing first keeps repeated calls from duplicating rows; each device then adds one
			// row of serial number and comment.
			DeviceGridView.Rows.Clear();

			foreach (DataNetDevice Info in DataNetDeviceInfoList)
			{
				DeviceGridView.Rows.Add(Info.SerialNumber.ToString(), Info.Comment);
			}
		}

		/// <summary>
		/// Validates the alarm pre alarm delay.
		/// </summary>
		private void ValidateAlarmPreAlarmDelay()
		{
			// Both delays are aligned to the same sampling period.
			ValidateDelay(AlarmDelayDateTimePicker);
			ValidateDelay(PreAlarmDelayDateTimePicker);
		}

		/// <summary>
		/// Validates the delay.
		/// </summary>
		/// <param name="aDateTimePicker">A date time picker.</param>
		private void ValidateDelay(DateTimePicker aDateTimePicker)
		{
			// Converts the picker's time of day to seconds from midnight, whatever date it holds.
			DateTime StartOfDay = new DateTime(aDateTimePicker.Value.Year, aDateTimePicker.Value.Month, aDateTimePicker.Value.Day, 0, 0, 0);
			TimeSpan ValueRelativeToStartOfDayTimeSpan = aDateTimePicker.Value - StartOfDay;
			int ValueInSeconds = (int)ValueRelativeToStartOfDayTimeSpan.TotalSeconds;
			ushort SamplingPeriod = (ushort)(TimeBetweenSamplesDateTimePicker.Value.Second +
				TimeBetweenSamplesDateTimePicker.Value.Minute * 60 +
				TimeBetweenSamplesDateTimePicker.Value.Hour * 3600);

			// Capped at 65535, the largest ushort value.
			if (ValueInSeconds > 65535) { ValueInSeconds = 65535; }

			// A zero sampling period (picker at 00:00:00) leaves the delay as it is, since there
			// is no period to align it to.
			if ((SamplingPeriod != 0) && ((ValueInSeconds % SamplingPeriod) != 0))
			{
				// Rounds down to a whole number of sampling periods; e.g. a period of 00:01:00 =
				// 60 s and a delay of 00:02:30 = 150 s give 150 % 60 = 30, so the delay becomes
				// 120 s, shown as 00:02:00.
				ValueInSeconds = (ValueInSeconds / SamplingPeriod) * SamplingPeriod;
				ValueRelativeToStartOfDayTimeSpan = new TimeSpan(0, 0, 0, ValueInSeconds);
				aDateTimePicker.Value = new DateTime(2000, 1, 1) + ValueRelativeToStartOfDayTimeSpan;
			}
		}

		/// <summary>
		/// Shows one sensor's alarm and warning limits in its group of controls, in three cases: no
		/// sensor info hides the group, a sensor that doesn't exist disables it, and an existing
		/// sensor gets its values and flags. SensorLabel and SensorCheckBox may be null; the eight
		/// alarm and warning controls are used without a null check.
		/// </summary>
		private void UpdateSensorInfo(SensorInformation SensorInfo, Label SensorLabel, CheckBox SensorCheckBox, CheckBox SensorHighAlarmCheckBox, TextBox SensorHighAlarmTextBox, CheckBox SensorHighWarningCheckBox, TextBox SensorHighWarningTextBox, CheckBox SensorLowAlarmCheckBox, TextBox SensorLowAlarmTextBox, CheckBox SensorLowWarningCheckBox, TextBox SensorLowWarningTextBox)
		{
			if (SensorInfo != null)
			{
				if (SensorInfo.SensorExists)
				{
					// Limits are held in Celsius; for a temperature sensor in Fahrenheit mode each
					// limit is converted before it is formatted with the sensor's format string.
					if (SensorInfo.IsTemperatureSensor() && !BaseSettings.CelsiusMode)
					{
						SensorHighAlarmTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.HighAlarmValue).ToString(SensorInfo.FormatString);
						SensorHighWarningTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.HighWarningValue).ToString(SensorInfo.FormatString);
						SensorLowAlarmTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.LowAlarmValue).ToString(SensorInfo.FormatString);
						SensorLowWarningTextBox.Text = TemperatureConverter.CelsiusToFahrenheit(SensorInfo.LowWarningValue).ToString(SensorInfo.FormatString);
					}
					else
					{
						SensorHighAlarmTextBox.Text = SensorInfo.HighAlarmValue.ToString(SensorInfo.FormatString);
						SensorHighWarningTextBox.Text = SensorInfo.HighWarningValue.ToString(SensorInfo.FormatString);
						SensorLowAlarmTextBox.Text = SensorInfo.LowAlarmValue.ToString(SensorInfo.FormatString);
						SensorLowWarningTextBox.Text = SensorInfo.LowWarningValue.ToString(SensorInfo.FormatString);
					}

					// Each box is passed on with the sensor only after its text has been set.
					UpdateTextBoxValue(SensorHighAlarmTextBox, SensorInfo);
					UpdateTextBoxValue(SensorHighWarningTextBox, SensorInfo);
					UpdateTextBoxValue(SensorLowAlarmTextBox, SensorInfo);
					UpdateTextBoxValue(SensorLowWarningTextBox, SensorInfo);

					if (SensorInfo.ActiveSensor)
					{
						if (SensorCheckBox != null)
						{
							SensorCheckBox.Visible = SensorCheckBox.Checked = true;
						}

						// Each limit's box is enabled exactly when its check box is checked, both
						// taken from the sensor's flag.
						SensorHighAlarmTextBox.Enabled = SensorHighAlarmCheckBox.Checked = SensorInfo.ActiveHighAlarm;
						SensorHighWarningTextBox.Enabled = SensorHighWarningCheckBox.Checked = SensorInfo.ActiveHighWarning;
						SensorLowAlarmTextBox.Enabled = SensorLowAlarmCheckBox.Checked = SensorInfo.ActiveLowAlarm;
						SensorLowWarningTextBox.Enabled = SensorLowWarningCheckBox.Checked = SensorInfo.ActiveLowWarning;
					}
					else
					{
						if (SensorCheckBox != null)
						{
							SensorCheckBox.Checked = false;
							SensorCheckBox.Visible = true;
						}

						if (SensorLabel != null)
						{
							SensorLabel.Enabled = false;
						}

						// An inactive sensor keeps its check box visible and unchecked so it can
						// be turned on, but its limits can't be edited.
						SensorHighAlarmCheckBox.Enabled = SensorHighAlarmTextBox.Enabled =
							SensorHighWarningCheckBox.Enabled = SensorHighWarningTextBox.Enabled =
							SensorLowAlarmCheckBox.Enabled = SensorLowAlarmTextBox.Enabled =
							SensorLowWarningCheckBox.Enabled = SensorLowWarningTextBox.Enabled = false;
					}
				}
				else
				{
					// A sensor that doesn't exist keeps its controls visible but disabled.
					if (SensorCheckBox != null)
					{
						SensorCheckBox.Enabled = false;
					}

					if (SensorLabel != null)
					{
						SensorLabel.Enabled = false;
					}

					SensorHighAlarmCheckBox.Enabled = SensorHighAlarmTextBox.Enabled =
						SensorHighWarningCheckBox.Enabled = SensorHighWarningTextBox.Enabled =
						SensorLowAlarmCheckBox.Enabled = SensorLowAlarmTextBox.Enabled =
						SensorLowWarningCheckBox.Enabled = SensorLowWarningTextBox.Enabled = false;
				}
			}
			else
			{
				// Without sensor info every control of the group is hidden.
				if (SensorLabel != null)
				{
					SensorLabel.Visible = false;
				}

				if (SensorCheckBox != null)
				{
					SensorCheckBox.Visible = false;
				}

				SensorHighAlarmCheckBox.Visible = SensorHighAlarmTextBox.Visible =
					SensorHighWarningCheckBox.Visible = SensorHighWarningTextBox.Visible =
					SensorLowAlarmCheckBox.Visible = SensorLowAlarmTextBox.Visible =
					SensorLowWarningCheckBox.Visible = SensorLowWarningTextBox.Visible = false;
			}
		}
	}
}
