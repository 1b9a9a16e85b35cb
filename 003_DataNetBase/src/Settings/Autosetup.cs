/*
 * Tracks one autosetup file and the device ID it applies to. Assign loads the file name and ID,
 * and IsActive tells whether a given device should be set up from that file. RunCheck can ask the
 * user for confirmation on the form's thread. ReportProgress forwards each device's status to a
 * registered callback and flags the first success of each serial number.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DataNetBase.Controls;
using DataNetBase.Devices;
using DataNetBase.Production;

namespace DataNetBase.Settings
{
    public class Autosetup
    {
        /// <summary>
        /// Confirmation dialog whose state is reinitialized whenever File is assigned.
        /// </summary>
        private CheckedMessageBox checkedMessageBox = new CheckedMessageBox();
        private string _file = null;
        /// <summary>
        /// Serial numbers already reported as successful since the last Initialize.
        /// </summary>
        private List<UInt32> SNs = new List<UInt32>();
        private ReportAutosetupProgressDelegate reportAutosetupProgress;

        /// <summary>
        /// Autosetup file.
        /// </summary>
        public string File
        {
            get => _file;
            // Setting any value, including null, reinitializes the confirmation dialog.
            set
            {
                _file = value;
                checkedMessageBox.Initialize();
            }
        }
        public SetupFileID ID { get; set; }

        /// <summary>
        /// Depends only on File; ID is not checked here.
        /// </summary>
        public bool Active => File != null;
        public bool RunAfterSetup => checkedMessageBox.RunAfterSetup;

        public enum StatusEnum
        {
            PROCESSING,
            FAILED,
            SUCCESS,
            /// <summary>
            /// The aliases share the values of PROCESSING and SUCCESS, so comparisons and switch
            /// cases treat them the same.
            /// </summary>
            InProcess = PROCESSING,
            Succeeded = SUCCESS
        };

        public void Initialize()
        {
            File = null;
            ID = null;
            SNs.Clear();
        }
        /// <summary>
        /// Clears the previous state first. For a null argument, the exception is swallowed and the
        /// autosetup stays inactive because File is still null.
        /// </summary>
        public void Assign(AutosetupFileInfo autosetupFileInfo)
        {
            Initialize();
            try
            {
                File = autosetupFileInfo.FileName;
                ID = autosetupFileInfo.ID;
            }
            catch { }
        }
        /// <summary>
        /// Returns true without showing anything once DontPromptAgain is set. Otherwise the dialog
        /// runs on the form's UI thread through parent.Invoke, which blocks the caller until it
        /// closes, and Cancel gives false.
        /// </summary>
        public bool RunCheck(Form parent)
        {
            bool returnValue = true;
            if (!checkedMessageBox.DontPromptAgain)
            {
                parent.Invoke(new MethodInvoker(() =>
                {
                    if (checkedMessageBox.ShowDialog(parent) == DialogResult.Cancel)
                        returnValue = false;
                }));
            }
            return returnValue;
        }
        /// <summary>
        /// Does nothing until a callback is assigned. The third argument is true only the first
        /// time a serial number reports SUCCESS: two successes from serial 1001 report true, then
        /// false, while FAILED and PROCESSING always report false.
        /// </summary>
        public void ReportProgress(GenericDevice deviceInfo, StatusEnum status)
        {
            if (reportAutosetupProgress != null)
            {
                bool countThis = false;
                if (status == Autosetup.StatusEnum.SUCCESS)
                    if (!SNs.Contains(deviceInfo.SerialNumber))
                    {
                        countThis = true;
                        SNs.Add(deviceInfo.SerialNumber);
                    }
                reportAutosetupProgress(deviceInfo, status, countThis);
            }
        }
        public void AssignReportProgressDelegate(ReportAutosetupProgressDelegate reportAutosetupProgress)
        {
            this.reportAutosetupProgress = reportAutosetupProgress;
        }
        public bool CompatibleWith(GenericDevice deviceInfo)
        {
            // A device is compatible when its ID equals the assigned ID; a null device throws.
            return deviceInfo.ID.Equals(ID);
        }
        public bool IsActive(GenericDevice deviceInfo)
        {
            return Active && CompatibleWith(deviceInfo);
        }
        /// <summary>
        /// The alias members need no cases because they share values with the listed ones, and any
        /// other value yields an empty string.
        /// </summary>
        public static string GetText(StatusEnum status)
        {
            switch (status)
            {
                case Autosetup.StatusEnum.SUCCESS:
                    return SettingsFile.BaseSettings.GetString("MSG1518");
                case Autosetup.StatusEnum.FAILED:
                    return SettingsFile.BaseSettings.GetString("MSG411");
                case Autosetup.StatusEnum.PROCESSING:
                    return SettingsFile.BaseSettings.GetString("MSG1891");
                default:
                    return string.Empty;
            }
        }
    }
}
