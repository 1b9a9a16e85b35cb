/*
 * Setup properties page for ML1 loggers. Initialize copies the device status into the page fields,
 * builds the firmware-and-capacity text and then computes the recording time. The Validate
 * overrides check the edited serial, comment, averaging and interval before setup. Each failing
 * check brings this page forward and shows a two-second tooltip on the offending control. The
 * Jalneria paths replace the stored timer start and the settings with a fixed profile.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using DataNetBase.Settings;

using MicroLabAPI.Settings;
using MicroLabAPI.OpCodes.ML1;
using MicroLabAPI.Devices;
using ML1Device = MicroLabAPI.Devices.MicroLiteIDevice;
using SettingsFile = DataNetBase.Settings.SettingsFile;

namespace MicroLabAPI.Forms.ML1.Setup
{
    public class Properties : MicroLabAPI.Forms.Common.Setup.Properties
    {
        public Properties(bool MultiSetup, MicroLabAPI.Forms.Common.Setup.EnableSetupDelegate EnableSetupAndRun, MicroLabAPI.Forms.Common.Setup.GetNumberOfActiveSensorsDelegate GetNumberOfActiveSensors)
            : base(MultiSetup, EnableSetupAndRun, GetNumberOfActiveSensors)
        {
            // UID is always hidden on ML1. In multi setup, the serial and comment boxes are also
            // disabled.
            this.UIDLabel.Visible = false;
            if (MultiSetup)
                this.SNTextBox.Enabled = this.CommentTextBox.Enabled = false;
        }

        public override void UpdateLoggingDuration()
        {
            // Before Initialize runs, deviceInfo is null and no duration is computed. The result
            // depends on interval, active sensors and capacity, so call this after any of them
            // changes. Text that is not a number computes no duration either.
            uint interval;
            if (this.deviceInfo != null && UInt32.TryParse(this.Interval, out interval))
                this.RecordingTime = this.deviceInfo.GetLoggingDuration(interval, this.GetNumberOfActiveSensors(), deviceInfo.SampleCapacity).ToString();
        }

        /// <summary>
        /// Stores deviceInfo so that UpdateLoggingDuration and later calls can use it, then loads
        /// each field from the device's status opcodes.
        /// </summary>
        public override void Initialize(MicroXDevice deviceInfo)
        {
            base.Initialize(deviceInfo);
            this.deviceInfo = deviceInfo;
            this.UTC = deviceInfo.OpCodes.Status.UTCString;
            this.Time = this.DateTimeStamp.ToString();

            this.Comment = deviceInfo.OpCodes.Status.Comment;
            this.SN = deviceInfo.OpCodes.Status.SN;
            this.UID = deviceInfo.OpCodes.UID;
            this.Interval = deviceInfo.OpCodes.Status.Interval.ToString();
            // Both unit flags come from the single Fahrenheit flag, so exactly one unit is
            // selected.
            this.Celsius = !deviceInfo.OpCodes.Status.Fahrenheit;
            this.Fahrenheit = deviceInfo.OpCodes.Status.Fahrenheit;
            this.CyclicRun = deviceInfo.OpCodes.Status.CyclicMode;
            this.PushToRun = deviceInfo.OpCodes.Status.PushRun;
            this.PushToRun = deviceInfo.OpCodes.Status.PushRun;
            this.StopOnKeyPress = deviceInfo.OpCodes.Status.StopOnKeyPress;
            this.TimerRun = deviceInfo.OpCodes.Status.TimerRunEnabled;
            if(this.TimerRun)
            {
                // indeterminate clock must be applied after timerRun set since radio button was reset
                ((this.optionControls[(int)Option.TimeRun] as Common.Setup.OptionControls.TimerRunOption)).ToggleIndeterminateTimerTime(true, SettingsFile.BaseSettings.GetString("MSG1353"));
            }
            // In Jalneria mode the stored timer time is ignored and the start is set one hour from
            // now; for example, 10:00 becomes 11:00. Otherwise, if converting the device's timer
            // time throws, the start falls back to the current time.
            try
            {
                if (SettingsFile.BaseSettings.JalneriaVersion)
                {
                    this.TimerRunTime = System.DateTime.Now + new System.TimeSpan(0, 1, 0, 0);
                }
                else
                {
                    this.TimerRunTime = deviceInfo.OpCodes.Status.TimerRunTime.ToDateTime();
                }
            }
            catch(Exception)
            {
                this.TimerRunTime = System.DateTime.Now;
            }
            this.BatteryLevel = deviceInfo.OpCodes.Status.BatteryLevel.ToString();
            // The capacity label follows the version text: ' 16K' when the ML1 status reports K16,
            // otherwise ' 8K'.
            this.FirmwareVersion = deviceInfo.OpCodes.Status.FirmwareVersion.ToString() + " " + ((deviceInfo.OpCodes.Status as MicroLabAPI.OpCodes.ML1.Status).SampleCapacityK == MicroXDevice.SampleCapacityKEnum.K16 ? "16K" : "8K");
            this.DeviceType = DeviceTypes.Names[deviceInfo.DeviceType];
            this.Averaging = deviceInfo.OpCodes.Status.AveragePoints;
            // Called last, so deviceInfo, Interval and the other fields are already set when the
            // duration is computed.
            UpdateLoggingDuration();
        }

        /// <summary>
        /// Loads a fixed profile: timer run on with its start one hour from now, cyclic run,
        /// Celsius, and interval text 1800.
        /// </summary>
        public void JalneriaRestoreDefaults()
        {
            this.TimerRun = false;
            this.TimerRun = true;
            this.TimerRunTime = System.DateTime.Now + new System.TimeSpan(0, 1, 0, 0);
            this.CyclicRun = true;
            this.Celsius = true;
            this.Fahrenheit = false;
            this.Interval = "1800";
        }

        /// <summary>
        /// Same rule as the multi-details check. Outside production and support mode every serial
        /// passes. Otherwise a numeric serial longer than the ML1 limit fails, and non-numeric text
        /// passes.
        /// </summary>
        protected override bool ValidateSN()
        {
            if (!SettingsFile.BaseSettings.ProductionMode && !SettingsFile.BaseSettings.SupportMode)
                return true;

            bool test = false;
            try
            {
                System.Convert.ToUInt32(this.SN);
                test = true;
            }
            catch (Exception)
            {
            }
            if (this.SN.Length > ML1Device.SNLength & test)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1345") + ML1Device.SNLength.ToString(), this.SNTextBox, 2000);
                return false;
            }

            return true;
        }

        protected override bool ValidateComment()
        {
            // A comment exactly at the ML1 limit passes; one character more fails.
            if (this.Comment.Length > ML1Device.CommentLength)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1346") + ML1Device.CommentLength.ToString(), this.CommentTextBox, 2000);
                return false;
            }

            return true;
        }

        protected override bool ValidateAveraging()
        {
            // Any selected item is accepted. The check fails only when nothing is selected.
            if (this.AveragingBox.SelectedItem == null)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1349"), this.AveragingBox, 2000);
                return false;
            }

            return true;
        }

        protected override bool ValidateInterval()
        {
            // The interval must be at least 1. Text that is not a number in the UInt16 range
            // shows the same tooltip.
            ushort interval;
            // For example, '0' fails the lower bound and '70000' fails to parse because it exceeds
            // 65535. Both show the same tooltip.
            if (!UInt16.TryParse(this.Interval, out interval) || interval < 1)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1350"), this.IntervalTimeBox, 2000);
                return false;
            }

            return true;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Properties));
            this.SuspendLayout();
            // 
            // ML1_Setup_Properties
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Properties";
            this.ResumeLayout(false);
        }


    }
}
