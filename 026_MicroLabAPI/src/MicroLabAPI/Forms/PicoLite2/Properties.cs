/*
 * PicoLite2 properties page built on the ML2 page. It adds a push-to-run delay option, whose on
 * state and delay time come from the PicoLite2 status. Initialize loads the ML2 fields first and
 * then the delay values. The validators check the serial, comment, averaging and interval against
 * device limits. HandleControlChange keeps timer run and delayed push run opposite and disables
 * setup-and-run after each option change.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using DataNetBase.Settings;

using MicroLabAPI.Settings;
using MicroLabAPI.OpCodes.PicoLite2;
using MicroLabAPI.Forms.Common.Setup.OptionControls;
using MicroLabAPI.Devices;
using ML1Device = MicroLabAPI.Devices.MicroLiteIDevice;
using SettingsFile = DataNetBase.Settings.SettingsFile;

namespace MicroLabAPI.Forms.PicoLite2
{
    public class Properties : MicroLabAPI.Forms.ML2.Setup.Properties
    {
        public Properties(bool MultiSetup, MicroLabAPI.Forms.Common.Setup.EnableSetupDelegate EnableSetupAndRun, MicroLabAPI.Forms.Common.Setup.GetNumberOfActiveSensorsDelegate GetNumberOfActiveSensors)
            : base(MultiSetup, EnableSetupAndRun, GetNumberOfActiveSensors)
        {
            // In multi setup, the serial and comment boxes are disabled.
            if (MultiSetup)
                this.SNTextBox.Enabled = this.CommentTextBox.Enabled = false;
        }

        /// <summary>
        /// Reads and writes the delay held by the push-run-delay option control, so that control
        /// must be a PushToRunDelayOption.
        /// </summary>
        public Time RunDelayTime
        {
            get { return ((this.optionControls[(int)Option.PushRunDelay] as PushToRunDelayOption).RunDelayTime); }
            set { (this.optionControls[(int)Option.PushRunDelay] as PushToRunDelayOption).RunDelayTime = value; }
        }

        /// <summary>
        /// Runs the ML2 initialization, then this class's two-argument overload with the device's
        /// own opcodes.
        /// </summary>
        public override void Initialize(MicroXDevice deviceInfo)
        {
            base.Initialize(deviceInfo);
            this.Initialize(deviceInfo, deviceInfo.OpCodes);
        }

        public override void Initialize(MicroXDevice deviceInfo, MicroLabAPI.OpCodes.OpCodeList OpCodes)
        {
            base.Initialize(deviceInfo, deviceInfo.OpCodes); //Push to Run will get xorrupted, use deviceInfo
            // The delay option takes the device's push-run flag. The delay time is read through
            // the PicoLite2 Status type.
            this.PushToRunDelay = OpCodes.Status.PushRun;
            this.RunDelayTime = (OpCodes.Status as MicroLabAPI.OpCodes.PicoLite2.Status).PushRunDelayTime;
        }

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
            // Unlike the ML1 check, a serial that does not parse as a UInt32 fails here with its
            // own message. For example, 'AB12' fails on this branch, while a numeric serial longer
            // than the limit fails on the next one.
            if (!test)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1348") + ML1Device.SNLength.ToString(), this.SNTextBox, 2000);
                return false;
            }
            else if (this.SN.Length > ML1Device.SNLength & test)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1345") + ML1Device.SNLength.ToString(), this.SNTextBox, 2000);
                return false;
            }

            return true;
        }

        protected override bool ValidateComment()
        {
            // The limit here is MicroLogDevice's comment length, not the ML1 limit used for the
            // serial message.
            if (this.Comment.Length > MicroLogDevice.CommentLength)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1346") + MicroLogDevice.CommentLength.ToString(), this.CommentTextBox, 2000);
                return false;
            }

            return true;
        }

        protected override bool ValidateAveraging()
        {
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
            // The lower bound comes from the device rather than being fixed at 1, and deviceInfo
            // must already be set. Text that is not a number in the UInt16 range shows the same
            // tooltip.
            ushort interval;
            if (!UInt16.TryParse(this.Interval, out interval) || interval < deviceInfo.MinimumInterval)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1350"), this.IntervalTimeBox, 2000);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The override is empty, so any refresh logic in the base class does not run for this
        /// page.
        /// </summary>
        public override void RefreshControls()
        {
        }

        /// <summary>
        /// Turning timer run on sets push-to-run delay off, and turning it off sets the delay on. A
        /// push-run change sets timer run to the opposite of the delay flag. After any option
        /// change, EnableSetupAndRun is called with false.
        /// </summary>
        public override void HandleControlChange(int option)
        {
            if (option == (int)Option.TimeRun)
                this.PushToRunDelay = !this.TimerRun;
            if (option == (int)Option.PushRun)
                this.TimerRun = !this.PushToRunDelay;
            this.EnableSetupAndRun(false);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Properties));
            this.SuspendLayout();
            // 
            // PicoLite2_Setup_Properties
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Properties";
            this.ResumeLayout(false);
        }
    }
}
