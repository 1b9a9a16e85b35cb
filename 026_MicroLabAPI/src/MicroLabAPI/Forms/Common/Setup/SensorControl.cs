using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DataNetBase;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Setup
{
    /// <summary>
    /// One sensor on the sensors page: whether it records, which sensor type (for inputs that
    /// take several), its unit and its alarm limits. Named after the sensor's index.
    /// </summary>
    public class SensorControl : UserControl
    {
        private readonly MicroXDevice deviceInfo;
        private readonly OnSensorSelectedDelegate OnSensorSelected;
        private readonly ShowSensorTabDelegate ShowSensorTab;
        private readonly UpdateSensorCheckBoxDelegate UpdateSensorCheckBox;

        private readonly CheckBox SensorCheckBox = new CheckBox { AutoSize = true, Left = 5, Top = 5 };
        private readonly ComboBox SensorTypeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 150, Top = 3, Width = 150 };
        private readonly CheckBox AlarmCheckBox = new CheckBox { AutoSize = true, Left = 5, Top = 32 };
        private readonly TextBox LowAlarmTextBox = new TextBox { Left = 150, Top = 30, Width = 60 };
        private readonly TextBox HighAlarmTextBox = new TextBox { Left = 220, Top = 30, Width = 60 };
        private readonly Label UnitsLabel = new Label { AutoSize = true, Left = 290, Top = 33 };
        private readonly ToolTip ToolTipInfo = new ToolTip();

        public SensorInformation SensorInfo { get; private set; }

        public SensorControl(MicroXDevice deviceInfo, SensorInformation SensorInfo, OnSensorSelectedDelegate OnSensorSelected,
            ShowSensorTabDelegate ShowSensorTab, bool Fahrenheit, bool ShowSensorComboBox, bool ComboBoxSelectable,
            UpdateSensorCheckBoxDelegate UpdateSensorCheckBox)
        {
            this.deviceInfo = deviceInfo;
            this.SensorInfo = SensorInfo;
            this.OnSensorSelected = OnSensorSelected;
            this.ShowSensorTab = ShowSensorTab;
            this.UpdateSensorCheckBox = UpdateSensorCheckBox;
            this.Fahrenheit = Fahrenheit;

            Name = ((SensorIndexEnum)SensorInfo.SensorInput).ToString();
            Width = 340;
            Height = 58;
            SensorCheckBox.Text = SensorInfo.Name;
            AlarmCheckBox.Text = SettingsFile.BaseSettings.GetString("MSG1386");
            SensorTypeComboBox.Enabled = ComboBoxSelectable;
            this.ShowSensorComboBox = ShowSensorComboBox;
            Controls.AddRange(new Control[] { SensorCheckBox, SensorTypeComboBox, AlarmCheckBox, LowAlarmTextBox, HighAlarmTextBox, UnitsLabel });

            Checked = SensorInfo.ActiveSensor;
            AlarmActivated = SensorInfo.ActiveHighAlarm || SensorInfo.ActiveLowAlarm;
            LowAlarm = SensorInfo.LowAlarmValue.ToString(CultureInfo.InvariantCulture);
            HighAlarm = SensorInfo.HighAlarmValue.ToString(CultureInfo.InvariantCulture);
            Units = SensorInfo.SensorUnit;

            SensorCheckBox.CheckedChanged += (s, e) =>
            {
                OnSensorSelected?.Invoke(this);
                UpdateSensorCheckBox?.Invoke();
            };
            AlarmCheckBox.CheckedChanged += (s, e) => LowAlarmTextBox.Enabled = HighAlarmTextBox.Enabled = AlarmCheckBox.Checked;
            SensorTypeComboBox.SelectedIndexChanged += (s, e) =>
            {
                SensorInformation selected = SensorTypeComboBox.SelectedItem as SensorInformation;
                if (selected != null)
                    Units = selected.SensorUnit;
            };
        }

        public bool Checked { get { return SensorCheckBox.Checked; } set { SensorCheckBox.Checked = value; } }
        public bool AlarmActivated { get { return AlarmCheckBox.Checked; } set { AlarmCheckBox.Checked = value; } }
        public string LowAlarm { get { return LowAlarmTextBox.Text; } set { LowAlarmTextBox.Text = value; } }
        public string HighAlarm { get { return HighAlarmTextBox.Text; } set { HighAlarmTextBox.Text = value; } }
        public string Units { get { return UnitsLabel.Text; } set { UnitsLabel.Text = value; } }
        public bool Fahrenheit { get; private set; }

        public bool ShowSensorComboBox
        {
            get { return SensorTypeComboBox.Visible; }
            set { SensorTypeComboBox.Visible = value; }
        }

        /// <summary>
        /// The sensor chosen in the type list (the control's own sensor without a list).
        /// </summary>
        public SystemSensorInformation SelectedSensor
        {
            get { return (SensorTypeComboBox.SelectedItem ?? SensorInfo) as SystemSensorInformation; }
            set
            {
                if (value == null)
                    return;
                if (!SensorTypeComboBox.Items.Contains(value))
                    SensorTypeComboBox.Items.Add(value);
                SensorTypeComboBox.SelectedItem = value;
            }
        }

        public ExternalSensorTypeEnum SelectedSensorType
        {
            get
            {
                SensorInformation selected = SensorTypeComboBox.SelectedItem as SensorInformation ?? SensorInfo;
                return deviceInfo.GetExternalSensorType(selected.SensorType);
            }
            set
            {
                foreach (SensorInformation item in SensorTypeComboBox.Items)
                {
                    if (deviceInfo.GetExternalSensorType(item.SensorType) == value)
                    {
                        SensorTypeComboBox.SelectedItem = item;
                        return;
                    }
                }
            }
        }

        public void AddSensorType(SensorInformation Sensor, bool Selected)
        {
            if (!SensorTypeComboBox.Items.Cast<SensorInformation>().Any(s => s.Name == Sensor.Name))
                SensorTypeComboBox.Items.Add(Sensor);
            if (Selected)
                Select(Sensor);
        }

        public void Select(SensorInformation Sensor)
        {
            SensorInformation item = SensorTypeComboBox.Items.Cast<SensorInformation>().FirstOrDefault(s => s.Name == Sensor.Name);
            if (item != null)
                SensorTypeComboBox.SelectedItem = item;
        }

        /// <summary>
        /// Selects the type the sensor has now, or the first one offered.
        /// </summary>
        public void InitializeSensorTypeSelection()
        {
            if (SensorTypeComboBox.Items.Count == 0)
                return;
            Select(SensorInfo);
            if (SensorTypeComboBox.SelectedItem == null)
                SensorTypeComboBox.SelectedIndex = 0;
        }

        public void EnableCheckBox(bool Enable)
        {
            SensorCheckBox.Enabled = Enable;
        }

        /// <summary>
        /// Handler of the properties page's °C/°F switch: the limits follow the unit.
        /// </summary>
        public void UpdateTemperatureUnit(bool Fahrenheit)
        {
            if (this.Fahrenheit == Fahrenheit || !SensorInfo.IsTemperatureSensor())
            {
                this.Fahrenheit = Fahrenheit;
                return;
            }
            this.Fahrenheit = Fahrenheit;
            float low, high;
            if (float.TryParse(LowAlarm, NumberStyles.Float, CultureInfo.InvariantCulture, out low))
                LowAlarm = (Fahrenheit ? TemperatureConverter.CelsiusToFahrenheit(low) : TemperatureConverter.FahrenheitToCelsius(low)).ToString(CultureInfo.InvariantCulture);
            if (float.TryParse(HighAlarm, NumberStyles.Float, CultureInfo.InvariantCulture, out high))
                HighAlarm = (Fahrenheit ? TemperatureConverter.CelsiusToFahrenheit(high) : TemperatureConverter.FahrenheitToCelsius(high)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An active alarm needs numeric limits, the low one below the high one.
        /// </summary>
        public bool ValidateContent()
        {
            if (!Checked || !AlarmActivated)
                return true;
            float low, high;
            if (!float.TryParse(LowAlarm, NumberStyles.Float, CultureInfo.InvariantCulture, out low) ||
                !float.TryParse(HighAlarm, NumberStyles.Float, CultureInfo.InvariantCulture, out high) || low >= high)
            {
                ShowSensorTab?.Invoke();
                ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1387"), HighAlarmTextBox, 2000);
                return false;
            }
            return true;
        }
    }
}
