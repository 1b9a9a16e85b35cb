using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DataNetBase.Forms;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Calibration
{
    /// <summary>
    /// Calibration dialog: shows the logger's live readings while it is in calibration mode and
    /// calibrates one sensor from two reference points (reference value and the reading the
    /// logger gave there), or resets the calibration.
    /// </summary>
    public class CalibrationForm : Form
    {
        private readonly MicroXDevice deviceInfo;
        private readonly Label OnlineDataLabel = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly ComboBox SensorComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly TextBox[] ReferenceBoxes = { new TextBox { Width = 80 }, new TextBox { Width = 80 } };
        private readonly TextBox[] MeasuredBoxes = { new TextBox { Width = 80 }, new TextBox { Width = 80 } };
        private readonly Button CalibrateButton = new Button { Text = "Calibrate", Width = 100 };
        private readonly Button ResetButton = new Button { Text = "Reset", Width = 100 };

        public CalibrationForm(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            Text = SettingsFile.BaseSettings.GetString("MSG1380");
            Width = 420;
            Height = 260;
            StartPosition = FormStartPosition.CenterParent;

            for (int i = 0; i < deviceInfo.SensorInfoList.Count; i++)
            {
                SensorInformation sensor = deviceInfo.SensorInfoList[i];
                if (sensor != null && sensor.SensorExists)
                    SensorComboBox.Items.Add(new SensorItem(sensor, (byte)i));
            }
            if (SensorComboBox.Items.Count > 0)
                SensorComboBox.SelectedIndex = 0;

            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight };
            panel.Controls.Add(SensorComboBox);
            panel.SetFlowBreak(SensorComboBox, true);
            for (int i = 0; i < 2; i++)
            {
                panel.Controls.Add(ReferenceBoxes[i]);
                panel.Controls.Add(MeasuredBoxes[i]);
                panel.SetFlowBreak(MeasuredBoxes[i], true);
            }
            panel.Controls.Add(CalibrateButton);
            panel.Controls.Add(ResetButton);
            Controls.Add(panel);
            Controls.Add(OnlineDataLabel);

            CalibrateButton.Click += (s, e) => Calibrate();
            ResetButton.Click += (s, e) => deviceInfo.ResetCalibration(this);
        }

        /// <summary>
        /// Shows the latest live readings (called from the logger's thread).
        /// </summary>
        public void UpdateOnlineData(string Values)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => UpdateOnlineData(Values)));
                return;
            }
            OnlineDataLabel.Text = Values;
        }

        private void Calibrate()
        {
            SensorItem item = SensorComboBox.SelectedItem as SensorItem;
            decimal[] refs = new decimal[2], values = new decimal[2];
            if (item == null)
                return;
            for (int i = 0; i < 2; i++)
            {
                if (!decimal.TryParse(ReferenceBoxes[i].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out refs[i]) ||
                    !decimal.TryParse(MeasuredBoxes[i].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    MessageBox.Show(this, SettingsFile.BaseSettings.GetString("MSG1387"));
                    return;
                }
            }
            ProcessingRequestMessages msgs = new ProcessingRequestMessages
            {
                Idle = SettingsFile.BaseSettings.GetString("MSG1381"),
                Success = SettingsFile.BaseSettings.GetString("MSG1382"),
                Fail = SettingsFile.BaseSettings.GetString("MSG1383"),
            };
            deviceInfo.CalibrateSensor2Points(item.Sensor.SensorType, item.Index, refs, values, this, msgs);
        }

        private class SensorItem
        {
            public readonly SensorInformation Sensor;
            public readonly byte Index;

            public SensorItem(SensorInformation Sensor, byte Index)
            {
                this.Sensor = Sensor;
                this.Index = Index;
            }

            public override string ToString()
            {
                return Sensor.Name;
            }
        }
    }
}
