/*
 * A check box for the deep sleep unit functionality option that exposes its checked and enabled
 * state through IOptionControl by forwarding to the inherited CheckBox properties.
 */
using DataNetBase.Settings;

using MicroLabAPI.Devices;

using System.Windows.Forms;

namespace MicroLabAPI.Forms.Common.Setup.OptionControls
{
    /// <summary>
    /// Checkbox for a unit functionality setting controller -> deep sleep
    /// </summary>
    public class DeepSleepCheckBox : CheckBox, MicroLabAPI.Forms.Common.Setup.OptionControls.IOptionControl
    {
        private IWin32Window m_Parent;

        public DeepSleepCheckBox()
        {
            InitializeComponent();

            // Set after InitializeComponent, so these values override anything the resource file
            // applied.
            AutoSize = true;
            // The caption is looked up in the base settings string table.
            Text = SettingsFile.BaseSettings.GetString("MSG1916");
            Name = "DeepSleepCheckBox";
        }

        MicroXDevice.UnitFunctionalityEnum IOptionControl.Type
        {
            // A fixed tag that ties this control to the deep sleep functionality value.
            get { return MicroXDevice.UnitFunctionalityEnum.DeepSleep; }
        }

        /// <summary>
        /// Writes through the interface update the visible check box itself.
        /// </summary>
        bool IOptionControl.Checked
        {
            get
            {
                return base.Checked;
            }
            set
            {
                base.Checked = value;
            }
        }

        bool IOptionControl.Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        bool IOptionControl.Validate(out string errorMsg)
        {
            // Validation always passes with an empty message.
            errorMsg = string.Empty;
            return true;
        }

        void IOptionControl.Initialize(MicroXDevice device, IWin32Window parent)
        {
            m_Parent = parent;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeepSleepCheckBox));
            SuspendLayout();
            resources.ApplyResources(this, "$this");
            ResumeLayout(false);
        }
    }
}
