using System;
using System.Windows.Forms;
using DataNetBase.Settings;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Setup.OptionControls
{
    /// <summary>
    /// Push-to-run with a delay: a check box and the delay (hours and minutes) between the key
    /// press and the start of recording.
    /// </summary>
    public class PushToRunDelayOption : FlowLayoutPanel, IOptionControl
    {
        private readonly CheckBox PushToRunDelayCheckBox = new CheckBox();
        private readonly DateTimePicker DelayTimeBox = new DateTimePicker();
        private IWin32Window parent;

        public PushToRunDelayOption()
        {
            Name = "PushToRunDelayOption";
            AutoSize = true;
            WrapContents = false;
            PushToRunDelayCheckBox.AutoSize = true;
            PushToRunDelayCheckBox.Text = SettingsFile.BaseSettings.GetString("MSG1405");
            DelayTimeBox.Format = DateTimePickerFormat.Custom;
            DelayTimeBox.CustomFormat = "HH:mm";
            DelayTimeBox.ShowUpDown = true;
            Controls.Add(PushToRunDelayCheckBox);
            Controls.Add(DelayTimeBox);
            PushToRunDelayCheckBox.CheckedChanged += (s, e) =>
            {
                DelayTimeBox.Enabled = PushToRunDelayCheckBox.Checked;
                (parent as GenericSetupPage)?.RefreshControls();
            };
        }

        /// <summary>
        /// The delay as a time of day (hour and minute).
        /// </summary>
        public MicroLabAPI.OpCodes.PicoLite2.Time RunDelayTime
        {
            get { return new MicroLabAPI.OpCodes.PicoLite2.Time(DelayTimeBox.Value); }
            set
            {
                DateTime today = DateTime.Today;
                DelayTimeBox.Value = new DateTime(today.Year, today.Month, today.Day, value.Hour, value.Minute, 0);
            }
        }

        MicroXDevice.UnitFunctionalityEnum IOptionControl.Type
        {
            get { return MicroXDevice.UnitFunctionalityEnum.PushToRunDelay; }
        }

        public bool Checked
        {
            get { return PushToRunDelayCheckBox.Checked; }
            set { PushToRunDelayCheckBox.Checked = value; }
        }

        bool IOptionControl.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        public bool Validate(out string errorMsg)
        {
            errorMsg = string.Empty;
            return true;
        }

        void IOptionControl.Initialize(MicroXDevice device, IWin32Window parent)
        {
            this.parent = parent;
        }
    }
}
