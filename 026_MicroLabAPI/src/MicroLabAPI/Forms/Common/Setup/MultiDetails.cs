using System.Windows.Forms;
using DataNetBase.Settings;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Setup
{
    /// <summary>
    /// Page of the multi-device setup: one grid row per logger with its serial number and
    /// comment, each checked by the family's rules.
    /// </summary>
    public class MultiDetails : GenericSetupPage, ISetupControl
    {
        protected DataGridView DeviceGridView;

        public MultiDetails()
        {
            DeviceGridView = new DataGridView
            {
                Name = "DeviceGridView",
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
            };
            DeviceGridView.Columns.Add("SerialNumber", SettingsFile.BaseSettings.GetString("MSG1341"));
            DeviceGridView.Columns.Add("Comment", SettingsFile.BaseSettings.GetString("MSG1342"));
            Controls.Add(DeviceGridView);
            Text = SettingsFile.BaseSettings.GetString("MSG1343");
        }

        /// <summary>
        /// Adds the logger as a row.
        /// </summary>
        public override void Initialize(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            DeviceGridView.Rows.Add(deviceInfo.OpCodes.Status.SN, deviceInfo.OpCodes.Status.Comment);
        }

        /// <summary>
        /// Checks the serial number and comment of every row.
        /// </summary>
        protected virtual bool ValidateSN()
        {
            foreach (DataGridViewRow row in DeviceGridView.Rows)
            {
                string errMsg;
                if (!ValidateSN(System.Convert.ToString(row.Cells[0].Value), out errMsg))
                {
                    SetupView.Show(this);
                    ToolTipInfo.Show(errMsg, DeviceGridView, 0, row.Index * row.Height, 2000);
                    return false;
                }
            }
            return true;
        }

        protected virtual bool ValidateSN(string SN, out string errMsg)
        {
            errMsg = string.Empty;
            return true;
        }

        protected virtual bool ValidateComment()
        {
            foreach (DataGridViewRow row in DeviceGridView.Rows)
            {
                string errMsg;
                if (!ValidateComment(System.Convert.ToString(row.Cells[1].Value), out errMsg))
                {
                    SetupView.Show(this);
                    ToolTipInfo.Show(errMsg, DeviceGridView, 0, row.Index * row.Height, 2000);
                    return false;
                }
            }
            return true;
        }

        protected virtual bool ValidateComment(string Comment, out string errMsg)
        {
            errMsg = string.Empty;
            return true;
        }

        public bool ValidateContent()
        {
            return ValidateSN() && ValidateComment();
        }
    }
}
