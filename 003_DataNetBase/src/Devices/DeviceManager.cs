using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DataNetBase.Defintions;
using DataNetBase.Report;
using DataNetBase.Sensors;
using SoftwareSpace;

namespace DataNetBase.Devices
{
    /// <summary>
    /// The bus between the program and the device modules. A module subscribes what it offers
    /// (its devices, add/remove, scan, setup dialog, images ...) with Subscribe(Delegate, type) and
    /// pulls with Subscribe(type) the delegates it calls to tell the program about its devices;
    /// those raise the events of this class, which the program handles. The program reaches every
    /// module through the methods of this class.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DeviceManager : IEnumerable<GenericDevice>
    {
        [Flags]
        public enum SubscriptionType : long
        {
            Devices = 1 << 0, GetDevices = Devices,
            DeviceList = 1 << 1, GetDeviceList = DeviceList,
            AddDevice = 1 << 2,
            RemoveDevice = 1 << 3,
            OpenMultiSetupDialog = 1 << 4,
            ScanForDevices = 1 << 5,
            ScanForDevicesSubscribedModules = 1 << 6, GetSoftwareInfo = ScanForDevicesSubscribedModules,
            GetTreeViewImages = 1 << 7,
            LoadDebugView = 1 << 8,
            ReportDevice = 1 << 9,
            FinishedScanning = 1 << 10, FinishedScanningForDevices = FinishedScanning,
            UpdateToolTip = 1 << 11,
            SendReportByEMail = 1 << 12,
            CheckDownloadedDataForAlarm = 1 << 13,
            SensorAlarmStatusChanged = 1 << 14,
            DeviceAlarmStatusChanged = 1 << 15,
            AddDeviceHandler = 1 << 16,
            GetDeviceNameList = 1 << 17,
            DeviceCreation = 1 << 18,
            DeviceDestruction = 1 << 19,
        }

        private readonly Dictionary<SubscriptionType, List<Delegate>> Subscriptions = new Dictionary<SubscriptionType, List<Delegate>>();
        private readonly object SubscriptionsLock = new object();

        #region Events for the program
        public event GenericDeviceMethodDelegate DeviceAdded;
        public event GenericDeviceMethodDelegate DeviceRemoved;
        public event GenericDeviceMethodDelegate ToolTipUpdateRequested;
        public event ReportDeviceDelegate DeviceReported;
        public event DoneScanDevicesDelegate FinishedScanningForDevices;
        public event CheckDownloadedDataForAlarmEventHandler DownloadedDataArrived;
        public event SensorAlarmStatusChangedEventHandler SensorAlarmStatusChanged;
        public event DeviceAlarmStatusChangedEventHandler DeviceAlarmStatusChanged;
        public event DeviceDataArrivedEventHandler DeviceDataArrived;
        public event EventHandler DeviceCountChanged;

        /// <summary>Sends a report by mail for a module; without one the report is refused.</summary>
        public SendReportByEmailDelegate ReportSender;

        /// <summary>Runs when the context menu of a logger opens.</summary>
        public ContextMenuStripOpeningDelegate LoggerContextMenuStripOpening { get; set; }
        #endregion

        public DeviceManager()
        {
            LoggerContextMenuStripOpening = delegate { };
        }

        #region Subscriptions
        /// <summary>A module offers Method for every kind in Type.</summary>
        public void Subscribe(Delegate Method, SubscriptionType Type)
        {
            lock (SubscriptionsLock)
            {
                foreach (SubscriptionType Kind in Kinds(Type))
                {
                    if (!Subscriptions.ContainsKey(Kind))
                        Subscriptions[Kind] = new List<Delegate>();
                    Subscriptions[Kind].Add(Method);
                }
            }
        }

        /// <summary>The delegate a module calls to report to the program for this kind.</summary>
        public Delegate Subscribe(SubscriptionType Type)
        {
            switch (Type)
            {
                case SubscriptionType.AddDevice: return new GenericDeviceMethodDelegate(d => DeviceAdded?.Invoke(d));
                case SubscriptionType.RemoveDevice: return new GenericDeviceMethodDelegate(d => DeviceRemoved?.Invoke(d));
                case SubscriptionType.UpdateToolTip: return new GenericDeviceMethodDelegate(d => ToolTipUpdateRequested?.Invoke(d));
                case SubscriptionType.ReportDevice: return new ReportDeviceDelegate(d => DeviceReported?.Invoke(d));
                case SubscriptionType.FinishedScanning: return new DoneScanDevicesDelegate(s => FinishedScanningForDevices?.Invoke(s));
                case SubscriptionType.SendReportByEMail: return new SendReportByEmailDelegate(SendReport);
                case SubscriptionType.CheckDownloadedDataForAlarm: return new CheckDownloadedDataForAlarmEventHandler((s, e) => DownloadedDataArrived?.Invoke(s, e));
                case SubscriptionType.SensorAlarmStatusChanged: return new SensorAlarmStatusChangedEventHandler((d, i, t, a, v) => SensorAlarmStatusChanged?.Invoke(d, i, t, a, v));
                case SubscriptionType.DeviceAlarmStatusChanged: return new DeviceAlarmStatusChangedEventHandler((d, a) => DeviceAlarmStatusChanged?.Invoke(d, a));
                default: throw new ArgumentException("Nothing to hand back for " + Type.ToString());
            }
        }

        private bool SendReport(BaseReportProfileInformation ReportProfile, GenericDevice DeviceInfo, out string ErrorSuccess)
        {
            if (ReportSender != null)
                return ReportSender(ReportProfile, DeviceInfo, out ErrorSuccess);
            ErrorSuccess = "No report sender";
            return false;
        }

        private static IEnumerable<SubscriptionType> Kinds(SubscriptionType Type)
        {
            foreach (SubscriptionType Kind in Enum.GetValues(typeof(SubscriptionType)).Cast<SubscriptionType>().Distinct())
                if ((Type & Kind) == Kind && Kind != 0)
                    yield return Kind;
        }

        private IEnumerable<T> Subscribers<T>(SubscriptionType Kind) where T : class
        {
            lock (SubscriptionsLock)
            {
                if (!Subscriptions.ContainsKey(Kind))
                    return new T[0];
                return Subscriptions[Kind].OfType<T>().ToArray();
            }
        }
        #endregion

        #region What the program calls
        /// <summary>Every device of every module that is a T.</summary>
        public IEnumerable<T> Get<T>()
        {
            return this.OfType<T>();
        }

        public IEnumerator<GenericDevice> GetEnumerator()
        {
            List<GenericDevice> Devices = new List<GenericDevice>();
            foreach (GetDevicesDelegate GetDevices in Subscribers<GetDevicesDelegate>(SubscriptionType.Devices))
                Devices.AddRange(GetDevices() ?? new GenericDevice[0]);
            foreach (GetDeviceListDelegate GetDeviceList in Subscribers<GetDeviceListDelegate>(SubscriptionType.DeviceList))
                foreach (GenericDevice Device in GetDeviceList() ?? new DeviceList<GenericDevice>())
                    if (!Devices.Contains(Device))
                        Devices.Add(Device);
            return Devices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count { get { return this.Count<GenericDevice>(); } }

        public void AddDevice(GenericDevice DeviceInfo)
        {
            foreach (GenericDeviceMethodDelegate Add in Subscribers<GenericDeviceMethodDelegate>(SubscriptionType.AddDevice))
                Add(DeviceInfo);
        }

        public void RemoveDevice(GenericDevice DeviceInfo)
        {
            foreach (GenericDeviceMethodDelegate Remove in Subscribers<GenericDeviceMethodDelegate>(SubscriptionType.RemoveDevice))
                Remove(DeviceInfo);
        }

        public void OpenMultiSetupDialog(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice)
        {
            foreach (OpenMultiSetupDialogDelegate Open in Subscribers<OpenMultiSetupDialogDelegate>(SubscriptionType.OpenMultiSetupDialog))
                Open(DeviceInfoList, ClickedDevice);
        }

        public void ScanForDevices()
        {
            foreach (ScanForDevicesDelegate Scan in Subscribers<ScanForDevicesDelegate>(SubscriptionType.ScanForDevices))
                Scan();
        }

        public Software[] GetSoftwareInfo()
        {
            return Subscribers<ScanSubscribedModulesDelegate>(SubscriptionType.GetSoftwareInfo).SelectMany(s => s() ?? new Software[0]).ToArray();
        }

        public ImageKey[] GetTreeViewImages()
        {
            return Subscribers<GetTreeViewImagesDelegate>(SubscriptionType.GetTreeViewImages).SelectMany(s => s() ?? new ImageKey[0]).ToArray();
        }

        public void LoadDebugView(Form ParentForm)
        {
            foreach (LoadDebugViewDelegate Load in Subscribers<LoadDebugViewDelegate>(SubscriptionType.LoadDebugView))
                Load(ParentForm);
        }

        /// <summary>Names of the device kinds the modules can create.</summary>
        public string[] GetDeviceNameList()
        {
            return Subscribers<GetDeviceNameListDelegate>(SubscriptionType.GetDeviceNameList)
                .Concat(Subscribers<GetDeviceNameListDelegate>(SubscriptionType.DeviceCreation))
                .Distinct().SelectMany(s => s() ?? new string[0]).Distinct().ToArray();
        }

        /// <summary>The program's window is up: the modules that asked for it start.</summary>
        public void Ready(Form ParentForm)
        {
            foreach (DeviceManagerReadyDelegate Ready in Subscribers<DeviceManagerReadyDelegate>(SubscriptionType.AddDeviceHandler))
                Ready(ParentForm);
        }
        #endregion

        #region What the devices call
        public void InvokeDeviceCount()
        {
            DeviceCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void InvokeDeviceDataArrived(object sender, GenericLoggerEventArgs e)
        {
            DeviceDataArrived?.Invoke(sender, e);
        }
        #endregion
    }
}
