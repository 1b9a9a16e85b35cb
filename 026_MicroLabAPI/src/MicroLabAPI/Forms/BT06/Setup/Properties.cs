namespace MicroLabAPI.Forms.BT06.Setup
{
    using DataNetBase.Settings;
    using MicroLabAPI.Forms.Common.Setup;
    using MicroLabAPI.OpCodes;
    using MicroLabAPI.Settings;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using MicroLabAPI.Devices;

    /// <summary>
    /// Setup panel for the BluLite logger, with its own rules for serial number, comment, averaging
    /// and interval, and passing unit changes on to the registered sensor controls.
    /// </summary>
    public class Properties : MicroLabAPI.Forms.Common.Setup.Properties
    {
        private event UpdateTemperatureUnitDelegate TemperatureUnitChangeEvent;

        public Properties(bool MultiSetup, EnableSetupDelegate EnableSetupAndRun, GetNumberOfActiveSensorsDelegate GetNumberOfActiveSensors) :
            base(MultiSetup, EnableSetupAndRun, GetNumberOfActiveSensors)
        {
            this.FahrenheitRadioButton.CheckedChanged += new System.EventHandler(this.FahrenheitRadioButton_CheckedChanged);
            if (MultiSetup)
            {
                // In multi-device setup, serial number and comment are specific to each device, so
                // they cannot be edited.
                SNTextBox.Enabled = false;
                CommentTextBox.Enabled = false;
            }
        }

        public override void Initialize(MicroLabAPI.Devices.MicroXDevice deviceInfo)
        {
            base.Initialize(deviceInfo);
            // Fills the fields from the device status opcodes after the shared initialization has
            // run.
            Initialize(deviceInfo, deviceInfo.OpCodes);
        }
        public virtual void Initialize(MicroLabAPI.Devices.MicroXDevice deviceInfo, OpCodeList OpCodes)
        {
            UTC = OpCodes.Status.UTCString;
            Time = DateTimeStamp.ToString();
            OptionsGroup.Hide();
            TemperatureGroup.Show();
            Comment = OpCodes.Status.Comment;
            SN = OpCodes.Status.SN;
            UID = OpCodes.UID;
            Interval = OpCodes.Status.Interval.ToString();
            Celsius = !OpCodes.Status.Fahrenheit;
            Fahrenheit = OpCodes.Status.Fahrenheit;
            SelectedMemorySize = deviceInfo.MemorySize;
            BatteryLevel = deviceInfo.BatteryLevelPercentageString;
            FirmwareVersion = OpCodes.Status.FirmwareVersion.ToString();
            DeviceType = "BluLite";

            // Depends on Interval and SelectedMemorySize, so it runs only after both are set.
            UpdateLoggingDuration();
            // Averaging controls are hidden on devices that do not support averaging.
            AvaragingSpanUnitLabel.Visible = AvaragingSpanLabel.Visible = AveragingBox.Visible =  deviceInfo.SupportsAveraging; 
        }

        /// <summary>
        /// Treats the BluLite device validation of the serial number.
        /// </summary>
        protected override bool ValidateSN()
        {
            // If the properties are used from the support application, there is no need to check the SN.
            if (!MicroLabAPI.Settings.SettingsFile.BaseSettings.ProductionMode &&
                !MicroLabAPI.Settings.SettingsFile.BaseSettings.SupportMode)
            {
                // Outside production and support modes the serial number is accepted without any
                // check.
                return true;
            }
            bool valid = false;

            // Check the input according to the BluLite guidelines.
            try
            {
                // Only parses to confirm the text is a whole number in UInt32 range; a failure
                // leaves valid false and the result is discarded.
                Convert.ToUInt32(SN);
                valid = true;
            }
            catch
            {
            }

            if (!valid)
            {
                // Brings this panel to the front so the tooltip appears beside the offending
                // control.
                SetupView.Show(this);
                ToolTipInfo.Show(DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1348") +
                                 MicroLogDevice.SNLength,
                                 SNTextBox, 2000);
                return false;
            }

            // Runs only for numeric input, so a serial number that is too long and also not
            // numeric shows the format message, not the length message.
            if ((SN.Length) > MicroLogDevice.SNLength & valid)
            {
                SetupView.Show(this);
                ToolTipInfo.Show(DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1345") +
                                 MicroLogDevice.SNLength,
                                 SNTextBox, 2000);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the Comment length.
        /// </summary>
        protected override bool ValidateComment()
        {
            // A comment must be 1 to 15 characters; this specific limit overrides whatever the
            // shared panel allows.
            if (Comment.Length > 15)
            {
                SetupView.Show(this);
                ToolTipInfo.Show(DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1346") + 15,
                                 CommentTextBox, 2000);
                return false;
            }

            // BTC602 – The system defined properties screen allow comments which can be more than 15 characters
            if (Comment.Length == 0)
            {
                SetupView.Show(this);
                ToolTipInfo.Show(DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1456"),
                                 CommentTextBox, 2000);
                return false;
            }

            return true;
        }

        protected override bool ValidateAveraging()
        {
            // BTS-139	Recording is being initialed without choosing Averaging mode and time.
            if (AveragingBox.SelectedItem == null)
            {
                // Without a selected averaging item, recording would start with no averaging mode
                // or time.
                SetupView.Show(this);
                ToolTipInfo.Show(DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1349"), AveragingBox, 2000);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the Interval and controls range.
        /// </summary>
        protected override bool ValidateInterval()
        {
            // Text that is not a number from 0 to 65535 shows the same tooltip; only the lower
            // bound against the device minimum is checked here.
            ushort interval;
            if (!ushort.TryParse(Interval, out interval) || interval < deviceInfo.MinimumInterval)
            {
                SetupView.Show(this);
                ToolTipInfo.Show(DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1350"), IntervalTimeBox, 2000);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restores default values.
        /// </summary>
        public void JalneriaRestoreDefaults()
        {
            // Force event TimerRun to be raised by assigning false and then true
            TimerRun = false;
            // Timed start is set one hour from now, with cyclic recording, Celsius and an 1800
            // interval.
            TimerRun = true;
            TimerRunTime = DateTime.Now + new TimeSpan(0, 1, 0, 0);

            CyclicRun = true;
            Celsius = true;
            Fahrenheit = false;
            Interval = "1800";
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Properties));
            SuspendLayout();
            // 
            // Properties
            // 
            resources.ApplyResources(this, "$this");
            Name = "Properties";
            ResumeLayout(false);

            this.FahrenheitRadioButton.CheckedChanged += new System.EventHandler(this.FahrenheitRadioButton_CheckedChanged);
        }

        #endregion

        private void FahrenheitRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Null when no sensor control has registered yet.
            if (TemperatureUnitChangeEvent != null)
            {
                TemperatureUnitChangeEvent(Fahrenheit);
            }
        }

        public void RegisterForUnitChange(SensorControl SensorCtrl)
        {
            // Each call adds another handler, so registering the same control twice updates it
            // twice.
            TemperatureUnitChangeEvent += SensorCtrl.UpdateTemperatureUnit;
        }       
    }
}
