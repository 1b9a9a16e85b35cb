using System;
using DataNetBase.Settings;
using MicroLabAPI.Devices;
using MicroLabAPI.Forms.Common.Setup;
using MicroLabAPI.OpCodes;

namespace MicroLabAPI.Forms.ML2.Setup
{
    /// <summary>
    /// Properties page of the HID loggers (MicroLog, MicroLite II/III, PicoLite): the values come
    /// from a command set, and run options that exclude each other are kept apart.
    /// </summary>
    public class Properties : MicroLabAPI.Forms.Common.Setup.Properties
    {
        public Properties(bool MultiSetup, EnableSetupDelegate EnableSetupAndRun, GetNumberOfActiveSensorsDelegate GetNumberOfActiveSensors)
            : base(MultiSetup, EnableSetupAndRun, GetNumberOfActiveSensors)
        {
            if (MultiSetup)
                SNTextBox.Enabled = CommentTextBox.Enabled = false;
        }

        public override void Initialize(MicroXDevice deviceInfo)
        {
            base.Initialize(deviceInfo);
            Initialize(deviceInfo, deviceInfo.OpCodes);
        }

        public virtual void Initialize(MicroXDevice deviceInfo, OpCodeList OpCodes)
        {
            this.deviceInfo = deviceInfo;
            UTC = OpCodes.Status.UTCString;
            Time = DateTimeStamp.ToString();
            Comment = OpCodes.Status.Comment;
            SN = OpCodes.Status.SN;
            UID = OpCodes.UID;
            Interval = OpCodes.Status.Interval.ToString();
            Celsius = !OpCodes.Status.Fahrenheit;
            Fahrenheit = OpCodes.Status.Fahrenheit;
            CyclicRun = OpCodes.Status.CyclicMode;
            PushToRun = OpCodes.Status.PushRun;
            StopOnKeyPress = OpCodes.Status.StopOnKeyPress;
            TimerRun = OpCodes.Status.TimerRunEnabled;
            if (OpCodes.Status.TimerRunTime != null && OpCodes.Status.TimerRunTime.Valid)
                TimerRunTime = OpCodes.Status.TimerRunTime.ToDateTime();
            Averaging = OpCodes.Status.AveragePoints;
            SelectedMemorySize = deviceInfo.MemorySize;
            BatteryLevel = deviceInfo.BatteryLevelPercentageString;
            FirmwareVersion = OpCodes.Status.FirmwareVersion.ToString();
            DeviceType = DeviceTypes.Names.ContainsKey(deviceInfo.DeviceType) ? DeviceTypes.Names[deviceInfo.DeviceType] : deviceInfo.DeviceType.ToString();
            AvaragingSpanUnitLabel.Visible = AvaragingSpanLabel.Visible = AveragingBox.Visible = deviceInfo.SupportsAveraging;
            UpdateLoggingDuration();
        }

        /// <summary>
        /// Called by the option controls on any change: the timer wins over push-to-run.
        /// </summary>
        public override void RefreshControls()
        {
            if (TimerRun && PushToRun)
                PushToRun = false;
            EnableSetupAndRun(false);
        }

        /// <summary>
        /// Timer run and push-to-run exclude each other; a change of either disables
        /// setup-and-run until the setup is sent.
        /// </summary>
        public virtual void HandleControlChange(int option)
        {
            if (option == (int)Option.TimeRun && TimerRun)
                PushToRun = false;
            if (option == (int)Option.PushRun && PushToRun)
                TimerRun = false;
            EnableSetupAndRun(false);
        }
    }
}
