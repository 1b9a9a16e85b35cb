using MicroLabAPI.Forms.Common.Setup;

namespace MicroLabAPI.Forms.BT06.Setup
{
    public class Sensors : ValvovikStyleSensors
    {
        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Sensors));
            this.SuspendLayout();
            // 
            // Sensors
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Sensors";
            this.ResumeLayout(false);

        }
        #endregion

        public Sensors()
        {
        }

        /// <summary>
        /// Every sensor is kept enabled and checked; BluLite sensors are not configurable on this
        /// screen, so the user cannot switch them off.
        /// </summary>
        protected override void UpdateSensorCheckBoxState()
        {
            // Set all check boxes to be Enabled and Checked, sensors are not configurable in this screen in BluLite
            foreach (SensorControl sensorCtrl in SensorControls)
            {
                sensorCtrl.Checked = true;
                sensorCtrl.Enabled = true;
            }
        }
    }
}
