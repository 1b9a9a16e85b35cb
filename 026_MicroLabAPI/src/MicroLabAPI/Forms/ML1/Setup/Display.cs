/*
 * ML1 variant of the common display setup page; its constructor adds nothing to the base page.
 */
using System.ComponentModel;
using System.Windows.Forms;

using MicroLabAPI.Settings;

namespace MicroLabAPI.Forms.ML1.Setup
{
    public class Display : MicroLabAPI.Forms.Common.Setup.Display
    {
        public Display()
            : base()
        {
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Display));
            this.LEDConfigurationGroup.SuspendLayout();
            this.LCDConfigurationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // ML1_Setup_Display
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Display";
            this.LEDConfigurationGroup.ResumeLayout(false);
            this.LEDConfigurationGroup.PerformLayout();
            this.LCDConfigurationGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
