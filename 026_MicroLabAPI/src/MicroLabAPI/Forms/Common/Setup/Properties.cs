using System;
using System.Windows.Forms;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Settings;
using MicroLabAPI.Devices;
using MicroLabAPI.Forms.Common.Setup.OptionControls;

namespace MicroLabAPI.Forms.Common.Setup
{
    /// <summary>
    /// The properties page of the setup dialog: serial number, comment, interval, averaging,
    /// temperature unit, the run options and the logger's read-only details. The device families
    /// derive their own page and check the values their loggers accept.
    /// </summary>
    public class Properties : GenericSetupPage, ISetupControl
    {
        /// <summary>
        /// Slots of optionControls.
        /// </summary>
        protected enum Option
        {
            TimeRun,
            PushRun,
            PushRunDelay,
            DeepSleep,
        }

        protected TextBox SNTextBox;
        protected TextBox CommentTextBox;
        protected TextBox IntervalTimeBox;
        protected ComboBox AveragingBox;
        protected Label AvaragingSpanLabel;
        protected Label AvaragingSpanUnitLabel;
        protected RadioButton CelsiusRadioButton;
        protected RadioButton FahrenheitRadioButton;
        protected Label UIDLabel;
        protected GroupBox OptionsGroup;
        protected GroupBox TemperatureGroup;
        protected CheckBox CyclicRunCheckBox;
        protected CheckBox StopOnKeyPressCheckBox;
        protected IOptionControl[] optionControls;

        private Label UTCLabel;
        private Label TimeLabel;
        private Label RecordingTimeLabel;
        private Label BatteryLevelLabel;
        private Label FirmwareVersionLabel;
        private Label DeviceTypeLabel;
        private ComboBox MemorySizeBox;

        protected readonly bool MultiSetup;
        protected EnableSetupDelegate EnableSetupAndRun;
        protected GetNumberOfActiveSensorsDelegate GetNumberOfActiveSensors;

        public Properties(bool MultiSetup, EnableSetupDelegate EnableSetupAndRun, GetNumberOfActiveSensorsDelegate GetNumberOfActiveSensors)
        {
            this.MultiSetup = MultiSetup;
            this.EnableSetupAndRun = EnableSetupAndRun ?? (enable => { });
            this.GetNumberOfActiveSensors = GetNumberOfActiveSensors ?? (() => 1);
            InitializeComponent();
            Text = SettingsFile.BaseSettings.GetString("MSG1340");
        }

        private void InitializeComponent()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            SNTextBox = new TextBox { Name = "SNTextBox", Width = 120 };
            CommentTextBox = new TextBox { Name = "CommentTextBox", Width = 240 };
            IntervalTimeBox = new TextBox { Name = "IntervalTimeBox", Width = 80 };
            AveragingBox = new ComboBox { Name = "AveragingBox", DropDownStyle = ComboBoxStyle.DropDownList };
            for (int i = 0; i < 8; i++)
                AveragingBox.Items.Add((byte)i);
            AvaragingSpanLabel = new Label { AutoSize = true };
            AvaragingSpanUnitLabel = new Label { AutoSize = true };
            UIDLabel = new Label { Name = "UIDLabel", AutoSize = true };
            UTCLabel = new Label { AutoSize = true };
            TimeLabel = new Label { AutoSize = true };
            RecordingTimeLabel = new Label { AutoSize = true };
            BatteryLevelLabel = new Label { AutoSize = true };
            FirmwareVersionLabel = new Label { AutoSize = true };
            DeviceTypeLabel = new Label { AutoSize = true };
            MemorySizeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };

            TemperatureGroup = new GroupBox { Name = "TemperatureGroup", Text = "°C / °F", Height = 45 };
            CelsiusRadioButton = new RadioButton { Text = "°C", Left = 10, Top = 18, AutoSize = true, Checked = true };
            FahrenheitRadioButton = new RadioButton { Name = "FahrenheitRadioButton", Text = "°F", Left = 80, Top = 18, AutoSize = true };
            TemperatureGroup.Controls.Add(CelsiusRadioButton);
            TemperatureGroup.Controls.Add(FahrenheitRadioButton);

            OptionsGroup = new GroupBox { Name = "OptionsGroup", AutoSize = true };
            FlowLayoutPanel options = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            CyclicRunCheckBox = new CheckBox { AutoSize = true, Text = SettingsFile.BaseSettings.GetString("MSG1403") };
            StopOnKeyPressCheckBox = new CheckBox { AutoSize = true, Text = SettingsFile.BaseSettings.GetString("MSG1404") };
            optionControls = new IOptionControl[]
            {
                new TimerRunOption(),
                new PushToRunCheckBox(),
                new PushToRunDelayOption(),
                new DeepSleepCheckBox(),
            };
            options.Controls.Add(CyclicRunCheckBox);
            options.Controls.Add(StopOnKeyPressCheckBox);
            foreach (IOptionControl option in optionControls)
                options.Controls.Add((Control)option);
            OptionsGroup.Controls.Add(options);

            panel.Controls.AddRange(new Control[] { UIDLabel, SNTextBox, CommentTextBox, IntervalTimeBox, AveragingBox, AvaragingSpanLabel, AvaragingSpanUnitLabel,
                TemperatureGroup, OptionsGroup, MemorySizeBox, UTCLabel, TimeLabel, RecordingTimeLabel, BatteryLevelLabel, FirmwareVersionLabel, DeviceTypeLabel });
            Controls.Add(panel);
            IntervalTimeBox.TextChanged += (s, e) => UpdateLoggingDuration();
        }

        #region Values
        public string SN { get { return SNTextBox.Text; } set { SNTextBox.Text = value; } }
        public string Comment { get { return CommentTextBox.Text; } set { CommentTextBox.Text = value; } }
        public string UID { get { return UIDLabel.Text; } set { UIDLabel.Text = value; } }
        public string Interval { get { return IntervalTimeBox.Text; } set { IntervalTimeBox.Text = value; } }
        public string UTC { get { return UTCLabel.Text; } set { UTCLabel.Text = value; } }
        public string Time { get { return TimeLabel.Text; } set { TimeLabel.Text = value; } }
        public string RecordingTime { get { return RecordingTimeLabel.Text; } set { RecordingTimeLabel.Text = value; } }
        public string BatteryLevel { get { return BatteryLevelLabel.Text; } set { BatteryLevelLabel.Text = value; } }
        public string FirmwareVersion { get { return FirmwareVersionLabel.Text; } set { FirmwareVersionLabel.Text = value; } }
        public string DeviceType { get { return DeviceTypeLabel.Text; } set { DeviceTypeLabel.Text = value; } }
        public bool Celsius { get { return CelsiusRadioButton.Checked; } set { CelsiusRadioButton.Checked = value; } }
        public bool Fahrenheit { get { return FahrenheitRadioButton.Checked; } set { FahrenheitRadioButton.Checked = value; } }
        public bool CyclicRun { get { return CyclicRunCheckBox.Checked; } set { CyclicRunCheckBox.Checked = value; } }
        public bool StopOnKeyPress { get { return StopOnKeyPressCheckBox.Checked; } set { StopOnKeyPressCheckBox.Checked = value; } }
        public bool TimerRun { get { return optionControls[(int)Option.TimeRun].Checked; } set { optionControls[(int)Option.TimeRun].Checked = value; } }
        public DateTime TimerRunTime { get { return ((TimerRunOption)optionControls[(int)Option.TimeRun]).TimerRunTime; } set { ((TimerRunOption)optionControls[(int)Option.TimeRun]).TimerRunTime = value; } }
        public bool PushToRun { get { return optionControls[(int)Option.PushRun].Checked; } set { optionControls[(int)Option.PushRun].Checked = value; } }
        public bool PushToRunDelay { get { return optionControls[(int)Option.PushRunDelay].Checked; } set { optionControls[(int)Option.PushRunDelay].Checked = value; } }
        public bool DeepSleep { get { return optionControls[(int)Option.DeepSleep].Checked; } set { optionControls[(int)Option.DeepSleep].Checked = value; } }

        public byte Averaging
        {
            get { return AveragingBox.SelectedItem == null ? (byte)0 : (byte)AveragingBox.SelectedItem; }
            set { AveragingBox.SelectedItem = value; }
        }

        public MemorySizeInfo SelectedMemorySize
        {
            get { return MemorySizeBox.SelectedItem as MemorySizeInfo; }
            set
            {
                if (value != null && !MemorySizeBox.Items.Contains(value))
                    MemorySizeBox.Items.Add(value);
                MemorySizeBox.SelectedItem = value;
            }
        }

        /// <summary>
        /// The logger's clock as the page shows it.
        /// </summary>
        public DateTime DateTimeStamp
        {
            get { return deviceInfo == null || deviceInfo.OpCodes.Status.CurrentTime == null ? DateTime.Now : deviceInfo.OpCodes.Status.CurrentTime.ToDateTime(); }
        }
        #endregion Values

        public override void Initialize(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            foreach (IOptionControl option in optionControls)
            {
                option.Initialize(deviceInfo, this);
                ((Control)option).Visible = Array.IndexOf(deviceInfo.UnitFunctionalities, option.Type) >= 0;
            }
            CyclicRunCheckBox.Visible = Array.IndexOf(deviceInfo.UnitFunctionalities, MicroXDevice.UnitFunctionalityEnum.CyclicRun) >= 0;
            StopOnKeyPressCheckBox.Visible = Array.IndexOf(deviceInfo.UnitFunctionalities, MicroXDevice.UnitFunctionalityEnum.StopOnKeyPress) >= 0;
            DeepSleep = deviceInfo.OpCodes.Status.DeepSleepMode;
        }

        public virtual void UpdateLoggingDuration()
        {
            uint interval;
            if (deviceInfo != null && uint.TryParse(Interval, out interval))
                RecordingTime = deviceInfo.GetLoggingDuration(interval, GetNumberOfActiveSensors(), deviceInfo.SampleCapacity).ToString();
        }

        protected virtual bool ValidateSN()
        {
            return true;
        }

        protected virtual bool ValidateComment()
        {
            return true;
        }

        protected virtual bool ValidateAveraging()
        {
            return true;
        }

        protected virtual bool ValidateInterval()
        {
            ushort interval;
            if (!ushort.TryParse(Interval, out interval) || interval < 1)
            {
                SetupView.Show(this);
                ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1350"), IntervalTimeBox, 2000);
                return false;
            }
            return true;
        }

        protected virtual bool ValidateOptions()
        {
            foreach (IOptionControl option in optionControls)
            {
                string errorMsg;
                if (((Control)option).Visible && !option.Validate(out errorMsg))
                {
                    SetupView.Show(this);
                    ToolTipInfo.Show(errorMsg, (Control)option, 2000);
                    return false;
                }
            }
            return true;
        }

        public bool ValidateContent()
        {
            return ValidateSN() && ValidateComment() && ValidateAveraging() && ValidateInterval() && ValidateOptions();
        }
    }
}
