/*
 * Holds two shared sets of status texts for calibration requests, one for setting and one for
 * resetting, each with idle, success and fail messages.
 */
using DataNetBase.Forms;
using static DataNetBase.Settings.SettingsFile;
using MicroLabAPI.Devices;
using MicroLabAPI.OpCodes.ML1;
using System.Text;

namespace MicroLabAPI.Messages
{
    public class Calibration
    {
        public static readonly ProcessingRequestMessages SetMsgs;
        public static readonly ProcessingRequestMessages ResetMsgs;

        /// <summary>
        /// Runs once, before either field is first used, and fills every message from the localized
        /// settings store by key.
        /// </summary>
        static Calibration()
        {
            SetMsgs = new ProcessingRequestMessages();
            ResetMsgs = new ProcessingRequestMessages();

            SetMsgs.Idle    = BaseSettings.GetString("MSG1931");
            SetMsgs.Success = BaseSettings.GetString("MSG1932");
            SetMsgs.Fail = BaseSettings.GetString("MSG1935");
            ResetMsgs.Idle = BaseSettings.GetString("MSG1933");
            ResetMsgs.Success = BaseSettings.GetString("MSG1934");
            ResetMsgs.Fail = BaseSettings.GetString("MSG1936");
        }
    }
}
