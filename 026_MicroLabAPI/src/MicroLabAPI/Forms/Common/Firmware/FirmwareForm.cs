using System;
using System.Windows.Forms;
using DataNetBase.Settings;

namespace MicroLabAPI.Forms.Common.Firmware
{
    /// <summary>
    /// Shows a firmware upload: the address of the last segment the logger took and the end.
    /// </summary>
    public class FirmwareForm : Form
    {
        private readonly Label StatusLabel = new Label { Dock = DockStyle.Fill };

        public FirmwareForm()
        {
            Text = SettingsFile.BaseSettings.GetString("MSG1390");
            Width = 320;
            Height = 100;
            Controls.Add(StatusLabel);
        }

        public void PacketReceivedByDevice(string Address, byte[] data)
        {
            SetStatus(Address);
        }

        public void FirmwareUploadComplete(bool Successful)
        {
            SetStatus(SettingsFile.BaseSettings.GetString(Successful ? "MSG1391" : "MSG1392"));
        }

        private void SetStatus(string text)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => SetStatus(text)));
                return;
            }
            StatusLabel.Text = text;
        }
    }

    /// <summary>
    /// Progress of a firmware update by an external programmer.
    /// </summary>
    public class FirmwareProgressForm : Form
    {
        private readonly ProgressBar Progress = new ProgressBar { Dock = DockStyle.Fill, Maximum = 100 };

        public FirmwareProgressForm()
        {
            Text = SettingsFile.BaseSettings.GetString("MSG1390");
            Width = 320;
            Height = 80;
            TopMost = true;
            Controls.Add(Progress);
        }

        public void UppdateProgress(int progress)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => UppdateProgress(progress)));
                return;
            }
            Progress.Value = Math.Max(0, Math.Min(100, progress));
        }
    }
}
