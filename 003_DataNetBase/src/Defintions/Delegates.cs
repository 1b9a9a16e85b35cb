using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SoftwareSpace;
using DataNetBase.Defintions;
using DataNetBase.Report;
using DataNetBase.Sensors;

// Delegates of the suite, with the signatures their callers invoke them with.
namespace DataNetBase
{
    public delegate void InfoMessageEventHandler(object sender, InfoMessageEventArgs e);

    public delegate void ClassConversionDelegate(FieldInfo SrcField, object Source, ref object Target, Type SourceBaseType, Conversion OnGoingConversion);
}

namespace DataNetBase.Defintions
{
    public delegate void ContextMenuStripOpeningDelegate(object sender, CancelEventArgs e);

    public delegate void OnDeviceOfflineStateChangeDelegate(object sender, bool Offline);

    public delegate DataNetBase.Devices.GenericLogger LoadDataDelegate(FileInfo File);

    public delegate void DeviceDataArrivedEventHandler(object sender, DataNetBase.Devices.GenericLoggerEventArgs e);
}

namespace DataNetBase.Devices
{
    public delegate void OnDeviceAddedToListDelegate(GenericDevice DeviceInfo);

    public delegate bool IsValidDelegate();

    public delegate void GenericDeviceMethodDelegate(GenericDevice DeviceInfo);

    public delegate bool SendReportByEmailDelegate(BaseReportProfileInformation ReportProfile, GenericDevice DeviceInfo, out string ErrorSuccess);

    public delegate void DeviceMenuEventHandler(object sender, DeviceMenuEventArgs e);

    public delegate void ReportDeviceDelegate(GenericDevice DeviceInfo);

    public delegate void DoneScanDevicesDelegate(Software SoftwareInfo);

    public delegate void CheckDownloadedDataForAlarmEventHandler(object sender, GenericLoggerEventArgs e);

    public delegate void SensorAlarmStatusChangedEventHandler(GenericDevice DeviceInfo, SensorIndexEnum SensorIndex, DateTime AlarmTime, AlarmStatusEnum AlarmStatus, float AlarmValue);

    public delegate void DeviceAlarmStatusChangedEventHandler(GenericLogger LoggerInfo, bool AlarmStatus);

    public delegate void OnDeviceReconnectedDelegate(GenericDevice DeviceInfo);

    // What a device module hands to the DeviceManager (they mirror the abstract members of DeviceManagerClient).
    public delegate IEnumerable<GenericDevice> GetDevicesDelegate();

    public delegate DeviceList<GenericDevice> GetDeviceListDelegate();

    public delegate void OpenMultiSetupDialogDelegate(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice);

    public delegate void ScanForDevicesDelegate();

    public delegate Software[] ScanSubscribedModulesDelegate();

    public delegate ImageKey[] GetTreeViewImagesDelegate();

    public delegate void LoadDebugViewDelegate(Form ParentForm);

    public delegate string[] GetDeviceNameListDelegate();

    public delegate void DeviceManagerReadyDelegate(Form ParentForm);
}

namespace DataNetBase.Settings
{
    public delegate void DeviceConnectionChangeDelegate(string PortName);

    public delegate void ScanFor0xEA60Delegate();

    public delegate bool BoolMethodDelegate();

    public delegate string StringMethodDelegate();

    public delegate bool MethodTwoStringParamDelegate(string SerialNumber, string RequiredVersion);

    public delegate void SaveSettingsDelegate();

    public delegate void LoadSettingsDelegate();

    public delegate void ReportAutosetupProgressDelegate(DataNetBase.Devices.GenericDevice DeviceInfo, Autosetup.StatusEnum Status, bool CountThis);
}

namespace DataNetBase.Communication
{
    public delegate void OnStatusChangedDelegate(string SerialNumber, string Status);

    public delegate void SessionEndedDelegate(TCPToComDevice TCPIPDevice);

    public delegate void VirtualPortConnectionDelegate(TCPToComDevice TCPIPDevice);

    public delegate void PortReadWriteDelegate(byte[] Data);

    public delegate void USBCOMPortDetectionEventHandler(string PortName);
}

namespace DataNetBase.SearchEngine
{
    public delegate void SearchForDelegate(string SearchText, string SearchCode);

    public delegate void ReportSearchResultDelegate(SearchResult Result);

    public delegate void DoneSearchingDelegate();

    public delegate void SearchResultClickedDelegate(SearchResult Result);
}

// Namespaces the files import that hold no type of their own.
namespace DataNetBase.Alarms { }
namespace DataNetBase.ContactGroupsURI { }
namespace DataNetBase.Dialogs { }
namespace DataNetBase.Localization { }
namespace DataNetBase.Main.UpdateCenter { }
namespace DataNetBase.Network { }
namespace DataNetBase.Parsers { }
namespace DataNetBase.Units { }
