/*
 * Extends the shared display setup page with a group holding one LED checkbox, shown only for
 * devices that report SupportsYuvalV2. Initialize runs the base setup, then sets the group's
 * visibility and loads the checkbox state from the device's status opcodes.
 */
using System.Windows.Forms;
using System.ComponentModel;
using MicroLabAPI.Forms.Common.Setup.OptionControls;
using System.Resources;
using DataNetBase.Settings;

namespace MicroLabAPI.Forms.BT06.Setup
{
    public class Display : MicroLabAPI.Forms.Common.Setup.Display
    {
        /// <summary>
        /// Indicates whether or not the LED display will activate on alarm.
        /// </summary>
        public bool EnableLEDOnAlarm
        {
            // The checkbox is worded the opposite way to this property, so both accessors invert
            // it: EnableLEDOnAlarm true leaves DisableLEDInRunModeCheckBox unchecked, and false
            // checks it.
            get { return !this.DisableLEDInRunModeCheckBox.Checked; }
            set { this.DisableLEDInRunModeCheckBox.Checked = !value; }
        }

        public Display()
            : base()
        {
            this.InitializeComponent();
            this.Text = SettingsFile.BaseSettings.GetString("MSG1904");
        }
        
        public override void Initialize(Devices.MicroXDevice deviceInfo)
        {
            base.Initialize(deviceInfo);
            // The group stays in the layout for every device but is visible only when
            // SupportsYuvalV2 is set.
            this.ML2LEDConfigurationGroup.Visible = deviceInfo.SupportsYuvalV2;
            this.EnableLEDOnAlarm = deviceInfo.OpCodes.Status.EnableLEDOnAlarm;
        }

        #region Designer Generated
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Display));
            this.ML2LEDConfigurationGroup = new System.Windows.Forms.GroupBox();
            this.DisableLEDInRunModeCheckBox = new System.Windows.Forms.CheckBox();
            this.explanationLabel = new System.Windows.Forms.Label();
            this.LEDConfigurationGroup.SuspendLayout();
            this.LCDConfigurationGroup.SuspendLayout();
            this.ML2LEDConfigurationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // LEDConfigurationGroup
            // 
            resources.ApplyResources(this.LEDConfigurationGroup, "LEDConfigurationGroup");
            // 
            // LCDConfigurationGroup
            // 
            resources.ApplyResources(this.LCDConfigurationGroup, "LCDConfigurationGroup");
            // 
            // ML2LEDConfigurationGroup
            // 
            this.ML2LEDConfigurationGroup.Controls.Add(this.DisableLEDInRunModeCheckBox);
            resources.ApplyResources(this.ML2LEDConfigurationGroup, "ML2LEDConfigurationGroup");
            this.ML2LEDConfigurationGroup.Name = "ML2LEDConfigurationGroup";
            this.ML2LEDConfigurationGroup.TabStop = false;
            // 
            // DisableLEDInRunModeCheckBox
            // 
            resources.ApplyResources(this.DisableLEDInRunModeCheckBox, "DisableLEDInRunModeCheckBox");
            this.DisableLEDInRunModeCheckBox.Name = "DisableLEDInRunModeCheckBox";
            this.DisableLEDInRunModeCheckBox.UseVisualStyleBackColor = true;
            // 
            // explanationLabel
            // 
            resources.ApplyResources(this.explanationLabel, "explanationLabel");
            this.explanationLabel.Name = "explanationLabel";
            // 
            // Display
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ML2LEDConfigurationGroup);
            this.Controls.Add(this.explanationLabel);
            this.Name = "Display";
            this.Controls.SetChildIndex(this.LEDConfigurationGroup, 0);
            this.Controls.SetChildIndex(this.explanationLabel, 0);
            this.Controls.SetChildIndex(this.LCDConfigurationGroup, 0);
            this.Controls.SetChildIndex(this.ML2LEDConfigurationGroup, 0);
            this.LEDConfigurationGroup.ResumeLayout(false);
            this.LEDConfigurationGroup.PerformLayout();
            this.LCDConfigurationGroup.ResumeLayout(false);
            this.ML2LEDConfigurationGroup.ResumeLayout(false);
            this.ML2LEDConfigurationGroup.PerformLayout();
            this.ResumeLayout(false);

        }
        private Label explanationLabel;
        private GroupBox ML2LEDConfigurationGroup;
        private CheckBox DisableLEDInRunModeCheckBox;
        #endregion
    }
}
