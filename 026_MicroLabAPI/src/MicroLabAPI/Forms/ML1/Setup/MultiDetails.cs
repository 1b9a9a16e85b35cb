/*
 * Checks each device row of the multi-setup grid against the ML1 serial and comment length limits.
 * Rows are checked in order, and the first failing row stops the check. A failure brings this page
 * forward in the setup view and shows a two-second tooltip at the bottom-right corner of that
 * cell's content.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using DataNetBase.Settings;

using MicroLabAPI.Settings;
using MicroLabAPI.Devices;
using ML1Device = MicroLabAPI.Devices.MicroLiteIDevice;
using SettingsFile = DataNetBase.Settings.SettingsFile;

namespace MicroLabAPI.Forms.ML1.Setup
{
    public class MultiDetails : MicroLabAPI.Forms.Common.Setup.MultiDetails
    {
        public MultiDetails()
            : base()
        {
        }

        /// <summary>
        /// Each row's SerialNumber cell value is checked with the three-argument overload, and the
        /// cell's content corner is passed as the tooltip position.
        /// </summary>
        protected override bool ValidateSN()
        {
            foreach (DataGridViewRow dgv in this.DeviceGridView.Rows)
            {
                DataGridViewCell cell = dgv.Cells["SerialNumber"];
                if (!this.ValidateSN(cell.Value.ToString(), cell.ContentBounds.Right, cell.ContentBounds.Bottom))
                    return false;
            }
            return true;

        }

        protected bool ValidateSN(string SN, int x, int y)
        {
            // Outside production and support mode, every serial passes.
            if (!SettingsFile.BaseSettings.ProductionMode && !SettingsFile.BaseSettings.SupportMode)
                return true;
            bool test = false;
            try
            {
                System.Convert.ToUInt32(SN);
                test = true;
            }
            catch (Exception)
            {
            }
            // The length limit applies only when the serial parses as a UInt32. A serial that does
            // not parse leaves test false and passes. & here acts on two bools, so it gives the
            // same result as &&.
            if (SN.Length > ML1Device.SNLength & test)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1345") + ML1Device.SNLength.ToString(), this.DeviceGridView, x, y, 2000);
                return false;
            }

            return true;
        }

        protected override bool ValidateComment()
        {
            foreach (DataGridViewRow dgv in this.DeviceGridView.Rows)
            {
                // The comment column is found by the localized MSG124 text, so the column name
                // must match that string in the current language.
                DataGridViewCell cell = dgv.Cells[SettingsFile.BaseSettings.GetString("MSG124")];
                if (!this.ValidateComment(cell.Value.ToString(), cell.ContentBounds.Right, cell.ContentBounds.Bottom))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Fails only when the comment is longer than the ML1 limit. A comment exactly at the limit
        /// passes.
        /// </summary>
        protected bool ValidateComment(string Comment, int x, int y)
        {
            if (Comment.Length > ML1Device.CommentLength)
            {
                this.SetupView.Show(this);
                this.ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1346") + ML1Device.CommentLength.ToString(), this.DeviceGridView, x, y, 2000);
                return false;
            }

            return true;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiDetails));
            this.SuspendLayout();
            // 
            // ML1_Setup_MultiDetails
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "MultiDetails";
            this.ResumeLayout(false);
        }
    }
}
