using System;
using System.Collections;
using System.IO;
using DataNetBase.Devices;
using MicroLabAPI.OpCodes;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// Members of MicroXDevice that its other parts use and that stood nowhere.
    /// </summary>
    public abstract partial class MicroXDevice
    {
        /// <summary>
        /// Sample capacity of the logger in thousands of samples.
        /// </summary>
        public enum SampleCapacityKEnum : byte
        {
            K8 = 8,
            K16 = 16,
            K32 = 32,
        }

        /// <summary>
        /// Firmware generation 1 (extended status and calibration); families that have it say so.
        /// </summary>
        public virtual bool SupportsYuvalV1
        {
            get { return false; }
        }

        /// <summary>
        /// Firmware generation 2 (float calibration coefficients, 3-point calibration).
        /// </summary>
        public virtual bool SupportsYuvalV2
        {
            get { return false; }
        }

        /// <summary>
        /// Sends the memory size chosen in the setup; families with selectable memory override it.
        /// </summary>
        public virtual APIResult SetMemorySize(OpCodeInvokerArgs args)
        {
            if (OpCodes.SetMemorySize == null)
                return APIResult.NotSupported;
            OpCodes.SetMemorySize.Run();
            return APIResult.Succeeded;
        }

        /// <summary>
        /// The sensors offered in the setup dialog.
        /// </summary>
        public virtual ArrayList GetSetupSensorList()
        {
            return new ArrayList(SensorInfoList);
        }

        /// <summary>
        /// Sets up a newly connected logger from a setup template: the given one, else the last
        /// template used; without one the setup dialog opens.
        /// </summary>
        public void StartInitialSetupWizard(ref string setupPath)
        {
            if (string.IsNullOrEmpty(setupPath))
                setupPath = MicroLabAPI.Settings.SettingsFile.MicroLabAPISettings.LastTemplateSetupFile;

            if (!string.IsNullOrEmpty(setupPath) && File.Exists(setupPath))
            {
                Setup(SerialNumber.ToString(), setupPath);
            }
            else
            {
                setupPath = null;
                OpenSetupDialog();
            }
        }
    }
}
