/*
 * Overrides the shared multi-device details page's checks for serial number and comment. The
 * parameterless overloads always pass. The two-argument overloads return a pass or fail flag with
 * a message, and on a failed length check they bring the setup view forward through SetupView.Show
 * before returning.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using MicroLabAPI.Forms.Common.Setup;
using System.Resources;
using MicroLabAPI.Settings;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.BT06.Setup
{
	public class MultiDetails : MicroLabAPI.Forms.Common.Setup.MultiDetails
	{
		public MultiDetails()
			: base()
		{
			
		}

        protected override bool ValidateSN()
        {
            return true;
        }

        protected override bool ValidateSN(string SN, out string errMsg)
        {
            // Serial numbers are only used in production. Otherwise, bypass the validation.
            if (!SettingsFile.BaseSettings.ProductionMode && !SettingsFile.BaseSettings.SupportMode)
            {
                // The bypass still reports success, but errMsg carries this marker text instead of
                // OK.
                errMsg = "PRODUCTION MODE";
           
                return true;
            }
            
            try
            {
                // Parsing serves only as a digits check, and the value is discarded. Empty text or
                // a number above 4294967295 throws and is reported with the digits message.
                Convert.ToUInt32(SN);
            }
            catch
            {
                errMsg = "Serial number must consist of digits alone";
                return false;
            }

            // Length is checked after the parse, so a digit string that still fits a UInt32 can
            // fail here when MicroLogDevice.SNLength is shorter.
            if (SN.Length > MicroLogDevice.SNLength)
            {
                SetupView.Show(this);

                errMsg = "Serial Number exceeds the maximum length of " + MicroLogDevice.SNLength.ToString();
                return false;
            }


            errMsg = "OK";
            return true;
        }

        protected override bool ValidateComment()
        {
            return true;
        }

        protected override bool ValidateComment(string Comment, out string errMsg)
        {
            // Only the length is checked, against MicroLogDevice.CommentLength, and the error
            // message quotes that limit.
            if (Comment.Length > MicroLogDevice.CommentLength)
            {
                SetupView.Show(this);    

                errMsg = "Comment exceeds the maximum length of " + MicroLogDevice.CommentLength.ToString();
                return false;
            }


            errMsg = "OK";
            return true;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiDetails));
            this.SuspendLayout();
            // 
            // MultiDetails
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "MultiDetails";
            this.ResumeLayout(false);

        }

	}
}
