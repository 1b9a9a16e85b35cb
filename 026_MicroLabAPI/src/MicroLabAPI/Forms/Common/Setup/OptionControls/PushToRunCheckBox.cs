/*
 * A checkbox that stands for the push-to-run device option and plugs into the setup page through
 * IOptionControl, with its label taken from the settings string table. Initialize only stores the
 * parent window. Each change of the check state then asks that parent, as a GenericSetupPage, to
 * refresh its controls, so Initialize must run before the box is toggled.
 */
using System;
using System.Windows.Forms;
using MicroLabAPI.Devices;
using System.Resources;
using System.Text;
using DataNetBase.Settings;

namespace MicroLabAPI.Forms.Common.Setup.OptionControls
{
    public class PushToRunCheckBox : CheckBox, IOptionControl
    {
        /// <summary>
        /// Set by Initialize and cast to GenericSetupPage on every change of the check state.
        /// </summary>
        private IWin32Window parent;
        public PushToRunCheckBox()
        {
            this.InitializeComponent();
            this.Text = SettingsFile.BaseSettings.GetString("MSG1405");
            this.Name = "PushToRunCheckBox";
            this.AutoSize = true;
        }

        #region IOptionControl Members

        /// <summary>
        /// Returns the type of the MicroLab Device Option.
        /// </summary>
        MicroXDevice.UnitFunctionalityEnum IOptionControl.Type
        {
            get
            {
                return MicroXDevice.UnitFunctionalityEnum.PushToRun;
            }
        }

        /// <summary>
        /// Returns or sets a value indicating whether the option is currently
        /// chosen by the user.
        /// </summary>
        bool IOptionControl.Checked
        {
            get
            {
                return this.Checked;
            }
            set
            {
                this.Checked = value;
            }
        }

        /// <summary>
        /// Returns or sets a value indicating whether the control is enabled or not.
        /// </summary>
        bool IOptionControl.Enabled
        {
            get
            {
                return this.Enabled;
            }
            set
            {
                this.Enabled = value;
            }
        }

        bool IOptionControl.Validate(out string errorMsg)
        {
            // The option has no value to check, so validation always passes with an empty message.
            errorMsg = string.Empty;
            return true;
        }

        void IOptionControl.Initialize(MicroXDevice device, IWin32Window parent)
        {
            this.parent = parent;
        }

        #endregion

        #region Events

        private void PushToRunCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            (this.parent as GenericSetupPage).RefreshControls();
        }

        #endregion

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PushToRunCheckBox
            // 
            this.CheckedChanged += new System.EventHandler(this.PushToRunCheckBox_CheckedChanged);
            this.ResumeLayout(false);

        }
    }
}
