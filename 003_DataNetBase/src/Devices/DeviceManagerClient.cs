/*
 * Defines an abstract base for device managers, along with event-argument types for device menu
 * commands and device notifications. Subclasses supply scanning, the device list, enumeration and
 * UI hooks. The base adds a case-insensitive text search over selected device properties and a
 * validity check that defers to a caller-supplied callback. SearchFor walks the subclass
 * enumerator and reads each property named by SearchablePropertyNames by reflection on
 * GenericDevice. It reports each match to the global search mechanism, using the property name
 * with spaces added as the subtitle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;

using DataNetBase.Defintions;
using DataNetBase.Sensors;
using DataNetBase.SearchEngine;
using DataNetBase.Settings;

using SoftwareSpace;

namespace DataNetBase.Devices
{
    /// <summary>
    /// This base class is an interface to a list of each generic device type.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class DeviceManagerClient : IEnumerable<GenericDevice>
    {
        #region Members
        /// <summary>
        /// Valid calls this callback and returns false while it is unset.
        /// </summary>
        public IsValidDelegate IsValid = null;

        public GenericDeviceMethodDelegate NotifyDeviceAdded = null;

        public GenericDeviceMethodDelegate NotifyDeviceRemoved = null;

        public GenericDeviceMethodDelegate UpdateToolTip = null;

        public SendReportByEmailDelegate SendReportByEMail = null;
        #endregion

        #region Event Handlers
        /// <summary>
        /// Static, so one handler is shared by every manager instance.
        /// </summary>
        public static DeviceMenuEventHandler DeviceMenuEvent;

        public ReportDeviceDelegate ReportDevice;
        
        public DoneScanDevicesDelegate FinishedScanningForDevices;

        public CheckDownloadedDataForAlarmEventHandler CheckDownloadedDataForAlarm;

        public SensorAlarmStatusChangedEventHandler SensorAlarmStatusChanged;

        public DeviceAlarmStatusChangedEventHandler DeviceAlarmStatusChanged;

        /// <summary>
        /// Only this class can invoke the event directly, so subclasses raise it through
        /// fireOnDeviceReconnectedEvent.
        /// </summary>
        public event OnDeviceReconnectedDelegate OnDeviceReconnectedEvent;

        protected void fireOnDeviceReconnectedEvent(GenericDevice deviceInfo)
        {
            // The delegate is null when nobody has subscribed, so invoking it unchecked would
            // throw.
            if (OnDeviceReconnectedEvent != null)
            {
                OnDeviceReconnectedEvent(deviceInfo);
            }
        }
        #endregion

        #region Abstract Methods - This is what makes this an interface ... Abstract implies it must be overridden.
        protected abstract void ScanForDevices();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract Software[] GetSoftwareInfo();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract ImageKey[] GetTreeViewImages();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void LoadDebugView(System.Windows.Forms.Form ParentForm);

        public abstract DeviceList<GenericDevice> GetDeviceList();

        public abstract void AddDevice(GenericDevice DeviceInfo);

        public abstract void RemoveDevice(GenericDevice DeviceInfo);

        public abstract void OpenMultiSetupDialog(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice);

        public abstract IEnumerator<GenericDevice> GetEnumerator();

        public abstract IEnumerable<GenericDevice> GetEnumerable();
        #endregion

        #region Virtuals
        /// <summary>
        /// Only devices that are both Searchable and IsDeviceIconBoxLoadable are examined, and
        /// every matching property yields its own result, so one device can be reported several
        /// times.
        /// </summary>
        public virtual void SearchFor(string SearchText, string SearchCode)
        {
            foreach (GenericDevice device in this)
            {
                if (device.Searchable && device.IsDeviceIconBoxLoadable)
                {
                    // SearchableProperties rebuilds its array by reflection on each read, so this
                    // happens once per device.
                    foreach (PropertyInfo pi in SearchableProperties)
                    {
                        try
                        {
                            // A null property value, or a null PropertyInfo for an unknown name,
                            // throws here; the catch below then skips just that property.
                            string Value = pi.GetValue(device, null).ToString();
                            if (pi.PropertyType != typeof(Image))       // We can't search images.
                            {
                                // Both sides are upper-cased invariantly, so "abc" matches a
                                // serial number "ABC123".
                                if (Value.ToUpperInvariant().Contains(SearchText.ToUpperInvariant()))
                                {
                                    SearchResult sr = new SearchResult(device, SearchText, SearchCode);
                                    // For example, "SerialNumber" becomes the subtitle "Serial
                                    // Number:".
                                    sr.Subtitle = PutInSpaces(pi.Name) + ":";
                                    sr.Description = Value;
                                    SettingsFile.BaseSettings.SearchMechanism.ReportSearchResult(sr);
                                }
                            }
                        }
                        catch (Exception) { }   // We don't handle this here ... Just keep going.
                    }
                }
            }
        }
        #endregion

        #region Virtuals
        public virtual PropertyInfo[] SearchableProperties
        {
            get
            {
                int i = 0;
                // The array has one slot per name, in the same order as SearchablePropertyNames.
                PropertyInfo[] Result = new PropertyInfo[SearchablePropertyNames.Count<string>()];

                foreach (string PropertyName in this.SearchablePropertyNames)
                {
                    // GetProperty looks only at GenericDevice's public properties and returns null
                    // for a name it doesn't find, which leaves a null slot.
                    Result[i++] = typeof(GenericDevice).GetProperty(PropertyName);
                }

                return Result;
            }
        }

        /// <summary>
        /// Overrides can change which properties SearchFor inspects, because SearchableProperties
        /// is built from this list.
        /// </summary>
        public virtual string[] SearchablePropertyNames
        {
            get
            {
                return new string[] { "Comment", "SerialNumber", "DeviceTypeName", "FirmwareVersion", "BatteryLevel" };
            }
        }
        #endregion 

        #region Properties
        public virtual bool Valid
        {
            get
            {
                if (IsValid != null)
                {
                    return IsValid();
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion // Properties

        #region Protected Methods
        /// <summary>
        /// Inserts a space before every uppercase character after the first, so "FirmwareVersion"
        /// becomes "Firmware Version" and "ID" becomes "I D".
        /// </summary>
        protected string PutInSpaces(string NonSpacedString)
        {
            if (string.IsNullOrEmpty(NonSpacedString))
            {
                return string.Empty;
            }

            // The doubled capacity covers the worst case of one added space per character.
            StringBuilder Work = new StringBuilder(NonSpacedString.Length * 2);

            Work.Append(NonSpacedString[0]);

            for (int i = 1; i < NonSpacedString.Length; i++)
            {
                if (Char.IsUpper(NonSpacedString[i]))
                {
                    Work.Append(' ');
                }
                Work.Append(NonSpacedString[i]);
            }

            return Work.ToString().Trim();
        }
        #endregion

        #region IEnumerable<GenericDevice> Members

        /// <summary>
        /// The non-generic enumerator forwards to the abstract generic one, so subclasses implement
        /// enumeration once.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DeviceMenuEventArgs : EventArgs
    {
        public MenuCommandEnum MenuCommand;             // What to do in Response to the Command
        public GenericDevice DeviceInfo = null;         // Device Info
        public GenericLogger LoggerInfo = null;         // For those Devices that are loggers.   It is equal to null otherwise.
        public SensorInformation SensorInfo = null;     // If we have Sensor we are interested in.   It is equal to null otherwise.

        public DeviceMenuEventArgs(GenericDevice DeviceInfo, MenuCommandEnum MenuCommand)
        {
            this.DeviceInfo = DeviceInfo;
            // The cast leaves LoggerInfo null for devices that are not GenericLogger.
            this.LoggerInfo = DeviceInfo as GenericLogger;
            this.MenuCommand = MenuCommand;
        }

        public DeviceMenuEventArgs(GenericDevice DeviceInfo, SensorInformation SensorInfo, MenuCommandEnum MenuCommand)
        {
            this.DeviceInfo = DeviceInfo;
            this.SensorInfo = SensorInfo;
            this.LoggerInfo = DeviceInfo as GenericLogger;
            this.MenuCommand = MenuCommand;
        }

        public bool Valid
        {
            get
            {
                // This is true whenever a device is set, and also with no device for RunAll or
                // StopAll; only a null device paired with any other command is invalid.
                return !((DeviceInfo == null) && (MenuCommand != MenuCommandEnum.RunAll)) || (MenuCommand == MenuCommandEnum.StopAll); 
            }
        }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the single device that the notification concerns.
        /// </summary>
        public GenericDevice DeviceInfo;
        public DeviceEventArgs(GenericDevice DeviceInfo)
        {
            this.DeviceInfo = DeviceInfo;
        }
    }
}
