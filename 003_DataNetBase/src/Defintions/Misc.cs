using System;

namespace DataNetBase
{
    /// <summary>Report of a mail sent for a device (GenericDevice.OnBoomerangReportSent).</summary>
    public class SmtpEventArgs : EventArgs
    {
    }
}

namespace DataNetBase.Report
{
    [Serializable]
    public enum ReportTypeEnum
    {
        Manual,
    }
}

namespace DataNetBase.Settings
{
    /// <summary>Settings of a device module, saved and loaded with the base settings.</summary>
    public interface ISettings
    {
        void SaveSettings();
        void LoadSettings();
    }
}

namespace DataNetBase.Devices
{
    /// <summary>Marks the device lists.</summary>
    public interface IDeviceList
    {
    }
}
