/*
 * ML1 sensor setup page built on the common sensor page. Its only addition loads a Jalneria
 * default: an active temperature sensor with alarms at 2 and 8.
 */
using System.ComponentModel;
using System.Windows.Forms;

using DataNetBase.Settings;

using MicroLabAPI.OpCodes.ML1;
using MicroLabAPI.Settings;

namespace MicroLabAPI.Forms.ML1.Setup
{
    public class Sensors : MicroLabAPI.Forms.Common.Setup.ValvovikStyleSensors
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Sensors));
            this.SuspendLayout();
            // 
            // ML1_Setup_Sensors
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Sensors";
            this.ResumeLayout(false);
        }

        public Sensors()
            : base()
        {
        }

        public void JalneriaRestoreDefaults()
        {
            this.TemperatureSensorActive = true;
            this.TemperatureSensorAlarmActive = true;
            this.TemperatureSensorLowAlarm = "2";
            this.TemperatureSensorHighAlarm = "8";
        }
    }
}
