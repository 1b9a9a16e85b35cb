using System;
using System.Windows.Forms;
using DataNetBase.Settings;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Setup.OptionControls
{
    /// <summary>
    /// Timer run option: a check box and the time at which the logger starts recording. While
    /// the time is not known (indeterminate) a text stands in its place.
    /// </summary>
    public class TimerRunOption : FlowLayoutPanel, IOptionControl
    {
        private readonly CheckBox TimerRunCheckBox = new CheckBox();
        private readonly DateTimePicker TimerTimeBox = new DateTimePicker();
        private readonly Label IndeterminateLabel = new Label();
        private IWin32Window parent;

        public TimerRunOption()
        {
            Name = "TimerRunOption";
            AutoSize = true;
            WrapContents = false;
            TimerRunCheckBox.AutoSize = true;
            TimerRunCheckBox.Text = SettingsFile.BaseSettings.GetString("MSG1352");
            TimerTimeBox.Format = DateTimePickerFormat.Custom;
            TimerTimeBox.CustomFormat = "dd/MM/yyyy HH:mm";
            IndeterminateLabel.AutoSize = true;
            IndeterminateLabel.Visible = false;
            Controls.Add(TimerRunCheckBox);
            Controls.Add(TimerTimeBox);
            Controls.Add(IndeterminateLabel);
            TimerRunCheckBox.CheckedChanged += (s, e) =>
            {
                TimerTimeBox.Enabled = TimerRunCheckBox.Checked;
                ToggleIndeterminateTimerTime(false, null);
                (parent as GenericSetupPage)?.RefreshControls();
            };
        }

        public DateTime TimerRunTime
        {
            get { return TimerTimeBox.Value; }
            set
            {
                if (value >= TimerTimeBox.MinDate && value <= TimerTimeBox.MaxDate)
                    TimerTimeBox.Value = value;
            }
        }

        /// <summary>
        /// Shows Text in place of the time picker (indeterminate) or the picker again.
        /// </summary>
        public void ToggleIndeterminateTimerTime(bool indeterminate, string text)
        {
            IndeterminateLabel.Text = text ?? string.Empty;
            IndeterminateLabel.Visible = indeterminate;
            TimerTimeBox.Visible = !indeterminate;
        }

        MicroXDevice.UnitFunctionalityEnum IOptionControl.Type
        {
            get { return MicroXDevice.UnitFunctionalityEnum.TimerRun; }
        }

        public bool Checked
        {
            get { return TimerRunCheckBox.Checked; }
            set { TimerRunCheckBox.Checked = value; }
        }

        bool IOptionControl.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        /// <summary>
        /// A timer in the past cannot start a run.
        /// </summary>
        public bool Validate(out string errorMsg)
        {
            errorMsg = string.Empty;
            if (Checked && TimerTimeBox.Visible && TimerRunTime <= DateTime.Now)
            {
                errorMsg = SettingsFile.BaseSettings.GetString("MSG1353");
                return false;
            }
            return true;
        }

        void IOptionControl.Initialize(MicroXDevice device, IWin32Window parent)
        {
            this.parent = parent;
        }
    }
}
