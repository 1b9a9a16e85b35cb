using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Text;
using System.ComponentModel;
using System.Resources;
using System.Reflection;

using System.Windows.Forms;
using System.Linq;
using System.Threading;

using AuxiliaryLibrary;
using CFR;

using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Forms;
using DataNetBase.Sensors;
using DataNetBase.Devices;
using DataNetBase.SearchEngine;
using DataNetBase.Defintions;
using DataNetBase.Settings;

using SettingsFile = DataNetBase.Settings.SettingsFile;
using SoftwareSpace;
using SysInfo;


namespace DataNetAPI
{
    public class DataNetNetworksManagerClass : DeviceManagerClient
    {
        #region Properties

        /// <summary>
        /// These static delegates are shared by every instance of the manager.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static SendConnectivityAlarmSMSDelegate SendConnectivityAlarmSMS;
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static SendBatteryAlarmSMSDelegate SendBatteryAlarmSMS;
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static SendConnectivityAlarmEMailDelegate SendConnectivityAlarmEMail;
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static SendBatteryAlarmEMailDelegate SendBatteryAlarmEMail;

        /// <summary>
        /// External call for SetUpForm for one or multiple devices
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public OpenDataNetMultiSetupDialogDelegate OpenMultiSetupDialogHandler;

        /// <summary>
        /// The string 'TCPIPPORT' defined the Port name when searching DataNet Device over the Internet connection.
        /// </summary>
        private const string TCP_IP_PORT_NAME = "TCPIPPORT";

        private TimerCallback AutoDetectTimerDelegate;

        /// <summary>
        /// An object of type USBCOMDetectionClass is used to detected DataNetReceivers.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public USBCOMDetectionClass USBCOMDetection;

        /// <summary>
        /// If set to 'true' the Aapi is in OEM Mode – some features will not be available.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public readonly bool OEMAPIMode;

        #region AutoDetect Properties

        /// <summary>
        /// A List of the available Network UsbCoordinator Devices.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        private List<Coordinator> DataNetNetworkList;

        /// <summary>
        /// Class to control the LogFile property
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public LogFileForm myLogFileForm;

        /// <summary>
        /// Available Ports are the Ports in which the DataNetServer2006 application finds and tests for an available UsbCoordinator Device.
        /// The AvailablePorts list is being created when TCPIP connection is detected and as long as their is any activity with the USB port.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        private string[] _AvailablePorts;

        /// <summary>
        /// Index of the next port to scan in AvailablePorts
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        private byte PortIndex;

        /// <summary>
        /// The port that is currently being scanned
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        private string CurrentPortName;

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        private System.Threading.Timer AutoDetectTimer;

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public event CoordinatorStrikeEventHandler CoordinatorStrikeEvent;

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public event GeneralDataNetDeviceEventHandler RemoveFromSensorViewEvent;

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public event DeviceAlarmStatusChangedEventHandler DeviceAlarmStatusChangeEvent;

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public event InfoMessageEventHandler InfoMessageEvent;

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public event CheckDownloadedDataForAlarmEventHandler CheckDownloadedDataForAlarmEvent;

        public event SensorAlarmStatusChangedEventHandler SensorAlarmStatusChangedEvent;

        public event GeneralDataNetDeviceEventHandler DeviceIsConnectedEvent;

        public event GeneralDataNetDeviceEventHandler DeviceIsDisconnectedEvent;

        public event GeneralDataNetDeviceEventHandler NewDeviceWasFoundEvent;

        public event DeviceDataArrivedEventHandler DeviceDataArrivedEvent;

        public event GeneralDataNetDeviceEventHandler MarkOnScreenEvent;

        public event GeneralDataNetDeviceEventHandler BatteryLevelChangedEvent;

        public event GeneralDataNetDeviceEventHandler OutputStatusChangedEvent;

        public event GeneralDataNetDeviceEventHandler UpdateQueueProgressEvent;

        public event GeneralDataNetDeviceEventHandler DeviceOfflineEvent;

        public event GeneralDataNetDeviceEventHandler UpdateNetworkLockStatusEvent;

        public event NetworkAlarmStatusChangedEventHandler NetworkAlarmStatusChangedEvent;

        /// <summary>
        /// Available Ports are the Ports in which the DataNetServer2006 application finds and tests for an available UsbCoordinator Device.
        /// The AvailablePorts list is being created when TCPIP connection is detected and as long as their is any activity with the USB port.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public string[] AvailablePorts
        {
            get { return _AvailablePorts; }
            set { _AvailablePorts = value; }
        }

        /// <summary>
        /// If set to 'true' the API will automatically filter out all devices with dimeilar serial numbers.
        /// </summary>
        public bool AutoFilterDevices
        {
            get
            {          
                // Returns the first coordinator's setting. True is returned only when there are no
                // coordinators.
                foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
                {
                    return currentCoordinator.AutoFilterDevices;                  
                }
                return true;
            }
            set
            {
                // The setter writes to every current coordinator. Coordinators added later start
                // from AddCoordinator's default of true.
                foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
                {
                    currentCoordinator.AutoFilterDevices = value;
                }
            }
        }

        /// <summary>
        /// This list contain all the communication devices – UsbCoordinator, DataNetLogger2 and DataNetMax .
        /// </summary>        
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public DeviceList<DataNetReceiverDevice> DataNetReceiverDeviceList
        {
            get
            {
                // With no device list, a new empty list is returned on each call.
                if (SettingsFile.DataNetAPISettings.DataNetDeviceInfoList == null)
                {
                    return new DeviceList<DataNetReceiverDevice>();
                }
                // Only the receiver devices are taken from the shared device list.
                return SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Get<DataNetReceiverDevice>();
            }
        }

        /// <summary>
        /// Get DataNetAPI version - by looking at DataNetApi.dll
        /// </summary>
        public Version Version
        {
            get
            {
                // This is the version of the assembly holding this class, not the host
                // application's.
                Assembly ExecutingAssembly = Assembly.GetExecutingAssembly();
                AssemblyName ExecutingAssemblyName = ExecutingAssembly.GetName();
                Version ExecutingAssemblyVersion = ExecutingAssemblyName.Version;
                return ExecutingAssemblyVersion;
            }
        }

        /// <summary>
        /// Get list of Devices
        /// </summary>
        public DataNetDevice[] Devices
        {
            get
            {
                return SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.ToDeviceArrayOfType<DataNetDevice>();
            }
        }

        #endregion

        #endregion

        #region Construcrtor and API Init

        /// <summary>
        /// The construcrtor  - initializes the DataNet Network use this mode when creating form .NET environment
        /// </summary>
        public DataNetNetworksManagerClass(IntPtr NewHandle)
          : this(true, NewHandle)
        {
            // This runs after the chained constructor, so AddCoordinator has already run before
            // the system sensor list is filled. Debug output is switched off only after the
            // construction that used the earlier setting.
            SensorInformation.InitSystemSensorInfoList();
            SettingsFile.BaseSettings.PrintDEBUGMessages = false;
        }

        /// <summary>
        /// This is the Constructor of DataNet API class
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public DataNetNetworksManagerClass(bool OEMAPI, IntPtr NewHandle)
            : base()
        {
            // Set in the constructor, whatever value OEMAPI has.
            this.OEMAPIMode = true;

            this.DataNetNetworkList = new List<Coordinator>();

            this.USBCOMDetection = new USBCOMDetectionClass(NewHandle);
            this.USBCOMDetection.USBCOMPortWasDetectedEvent += new USBCOMPortDetectionEventHandler(this.USBWasConnected);
            this.USBCOMDetection.USBCOMPortWasDisonnectedEvent += new USBCOMPortDetectionEventHandler(this.USBWasDisconnected);

            // The log form is created here only if debug messages are already on. Otherwise
            // WriteToLog creates it when first needed.
            if ((SettingsFile.BaseSettings.PrintDEBUGMessages) && (this.myLogFileForm == null))
            {
                myLogFileForm = new LogFileForm("DataNetNetworksManager", true);
            }
            
            // Subscribe Methods
            DeviceManager dm = SettingsFile.DeviceManager;
            // These subscriptions make this class the provider behind the device manager's device
            // list, add and remove, setup dialog, scan and tree-view image requests.
            dm.Subscribe(new GetDevicesDelegate(this.GetEnumerable), DeviceManager.SubscriptionType.Devices);
            dm.Subscribe(new GetDeviceListDelegate(this.GetDeviceList), DeviceManager.SubscriptionType.DeviceList);
            dm.Subscribe(new GenericDeviceMethodDelegate(this.AddDevice), DeviceManager.SubscriptionType.AddDevice);
            dm.Subscribe(new GenericDeviceMethodDelegate(this.RemoveDevice), DeviceManager.SubscriptionType.RemoveDevice);
            dm.Subscribe(new OpenMultiSetupDialogDelegate(this.OpenMultiSetupDialog), DeviceManager.SubscriptionType.OpenMultiSetupDialog);
            dm.Subscribe(new ScanForDevicesDelegate(this.ScanForDevices), DeviceManager.SubscriptionType.ScanForDevices);
            dm.Subscribe(new ScanSubscribedModulesDelegate(this.GetSoftwareInfo), DeviceManager.SubscriptionType.ScanForDevicesSubscribedModules);
            dm.Subscribe(new GetTreeViewImagesDelegate(this.GetTreeViewImages), DeviceManager.SubscriptionType.GetTreeViewImages);

            // Subscribe Client
            SettingsFile.BaseSettings.SearchMechanism.SubscribeClient(new SearchForDelegate(this.SearchFor));
            
            // Get Delegate(s) from DeviceManager
            this.ReportDevice = (ReportDeviceDelegate)dm.Subscribe(DeviceManager.SubscriptionType.ReportDevice);
            // Must be fetched before AddCoordinator, since each new Coordinator is built with this
            // delegate.
            this.FinishedScanningForDevices = (DoneScanDevicesDelegate)dm.Subscribe(DeviceManager.SubscriptionType.FinishedScanning);

            // Added last, after the events and delegates are in place, so the first coordinator
            // sees them. The list is never empty after construction.
            AddCoordinator();
        }

        public void Shutdown()
        {
            // Every coordinator shuts down before the log is saved, so their last messages reach
            // the file.
            foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
            {
                currentCoordinator.ShutdownDataNetAPI();
            }

            if (this.myLogFileForm != null)
            {
                this.myLogFileForm.SaveLogArray(true);
            }
        }

        /// <summary>
        /// Update the FormatString of user defined sensors read from dll
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void UpdateDefinedSensorsFormatString()
        {
            // With no defined sensors, format strings are left as they are.
            if (SettingsFile.BaseSettings.DefinedSensorList == null)
            {
                return;
            }

            SystemSensorInformation currDefinedSensorInfo;
            foreach (DataNetDevice currDataNetDeviceInfo in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
            {
                if (currDataNetDeviceInfo.SensorInfoList == null)
                {
                    continue;
                }

                foreach (SensorInformation currSensorInfo in currDataNetDeviceInfo.SensorInfoList)
                {
                    // Only user-defined sensors take their format string from the defined-sensor
                    // list.
                    if (currSensorInfo.UserDefinedSensor == false)
                    {
                        continue;
                    }

                    currDefinedSensorInfo = SettingsFile.BaseSettings.DefinedSensorList.GetDefinedSensorInfo(currSensorInfo);
                    // A sensor with no matching definition keeps its current format string.
                    if (currDefinedSensorInfo != null)
                    {
                        currSensorInfo.FormatString = currDefinedSensorInfo.FormatString;
                    }
                }
            }
        }

        #endregion

        #region AddCoordinator

        /// <summary>
        /// We create a new Coordinator class that control the DataNet Network devices.
        /// We add a delegate method for each event used from the coordinator class
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public Coordinator AddCoordinator()
        {
            // The coordinator reports scan completion through the device manager's delegate handed
            // in here.
            Coordinator NewCoordinator = new Coordinator(this.FinishedScanningForDevices);
            NewCoordinator.AutoFilterDevices = true;
            RegisterCoordinatorEvents(NewCoordinator);
            // The first argument is the inverse of CFR mode.
            NewCoordinator.InitilizeDataNetAPI(!SettingsFile.BaseSettings.CFRMode, false);
            // The coordinator joins the list only after its events are wired and it is
            // initialised. Until then scans and port checks cannot pick it.
            this.DataNetNetworkList.Add(NewCoordinator);
            return NewCoordinator;
        }

        #region DataNetDebugInformation

        /// <summary>
        /// Write string to debug log
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void WriteToLog(string str)
        {
            // Logging never throws to its caller. Any failure while writing is swallowed.
            try
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    if (this.InfoMessageEvent != null)
                    {
                        this.InfoMessageEvent(this, new InfoMessageEventArgs(str, false));
                    }
                    if (this.myLogFileForm == null)
                    {
                        // The log form is created on first use when debug output is on.
                        this.myLogFileForm = new LogFileForm("DataNetNetworksManager", true);
                    }
                    this.myLogFileForm.SetInfoText(str);
                }
            }
            catch (Exception)
            {
            }           
        }

        #endregion

        #endregion

        #region IDeviceManager - Interface methods

        /// <summary>
        /// This method implements IDeviceManager.GetDeviceList. 
        /// It returns all device management entities of the product DataNetAPI. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override DeviceList<GenericDevice> GetDeviceList()
        {
            DeviceList<GenericDevice> DeviceList = new DeviceList<GenericDevice>();
            // A new list is built on each call, holding the devices present at that moment.
            DeviceList.AddRange(SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.ToArray());
            return DeviceList;
        }

        /// <summary>
        /// This method implements IDeviceManager.AddDevice. 
        /// It adds a device to the device management entity of the product DataNetAPI. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override void AddDevice(GenericDevice DeviceInfo)
        {
            // Devices of other types are ignored without error.
            if (DeviceInfo is DataNetDevice)
            {
                SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Add((DataNetDevice)DeviceInfo);
            }
        }

        /// <summary>
        /// This method implements IDeviceManager.RemoveDevice. 
        /// Devices are not removed from the device management entity of the product DataNetAPI. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override void RemoveDevice(GenericDevice DeviceInfo)
        {

        }

        /// <summary>
        /// This method implements IDeviceManager.GetEnumerator. 
        /// It returns an enumerator for all DataNetAPI Device Entities. 
        /// </summary>
        public override IEnumerator<GenericDevice> GetEnumerator()
        {
            foreach (GenericDevice device in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
            {
                yield return device;
            }
        }

        /// <summary>
        /// This method implements IDeviceManager.GetEnumerable. 
        /// It returns an enumerable for all DataNetAPI Device Entities. 
        /// </summary>
        public override IEnumerable<GenericDevice> GetEnumerable()
        {
            foreach (GenericDevice device in SettingsFile.DataNetAPISettings.DataNetDeviceInfoList)
            {
                yield return device;
            }
        }

        /// <summary>
        /// This implements IDeviceManager.OpenMultiSetupDialog. The Setup Dialog for this product will appear on the screen. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override void OpenMultiSetupDialog(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice)
        {
            // This should work with only DataNetDevice types
            this.OpenDataNetMultiSetupDialog(DeviceInfoList.Get<DataNetDevice>());
        }

        /// <summary>
        /// This method implements IDeviceManager.GetSoftwareInfo. 
        /// It returns the Software Informations of this product. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Software[] GetSoftwareInfo()
        {
            // The order matches the two completion reports sent from FinishedScanningAllPorts.
            return new Software[] { SettingsFile.DataNetAPISettings.DataNetSoftwareInfo, SettingsFile.DataNetAPISettings.DaqLinkSoftwareInfo };
        }

        /// <summary>
        /// The implementation of IDeviceManager.GetTreeViewImages. Returns the Tree View Image for the module's devices .
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override DataNetBase.Defintions.ImageKey[] GetTreeViewImages()
        {
            return new DataNetBase.Defintions.ImageKey[] {
                DataNetDevice.CoolTrakTreeViewImageKey
            };
        }


        #region Device Manager Scanning
        /// <summary>
        /// This is where we scan for devices.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        protected override void ScanForDevices()
        {
            // While DataNet is disabled, completion is still reported, so the device manager does
            // not wait for a scan that never starts.
            if (SettingsFile.DisableDataNet)
            {
                this.FinishedScanningAllPorts();
                return;
            }

            // Reconnection comes first, so a coordinator that gets back its receiver is no longer
            // free when the port scan picks one.
            this.ReconnectToDisconnectedDevices();
            this.AutoDetectDevice();
        }

        #endregion

        #endregion

        #region BaseSettings Delegates
        
        /// <summary>
        /// Register all the events that we have from our internal class BaseSettings
        /// NewBaseSettings will not be NULL !
        /// </summary>
        private void RegisterCoordinatorEvents(Coordinator NewCoordinator)
        {
            try
            {
                if (NewCoordinator != null)
                {
                    NewCoordinator.OpenMultiSetupDialogHandler = OpenDataNetMultiSetupDialog;
                    NewCoordinator.InfoMessageEvent += new InfoMessageEventHandler(this.DispalyInfoMessage);
                    NewCoordinator.NewDeviceWasFoundEvent += new GeneralDataNetDeviceEventHandler(this.NewDeviceWasFoundCoordinatorEvent);
                    NewCoordinator.DeviceDataArrivedEvent += new DeviceDataArrivedEventHandler(this.DeviceDataArrivedCoordinatorEvent);
                    NewCoordinator.CheckDownloadedDataForAlarmEvent += new CheckDownloadedDataForAlarmEventHandler(this.CheckDownloadedDataForAlarmCoordinatorEvent);
                    NewCoordinator.MarkOnScreenEvent += new GeneralDataNetDeviceEventHandler(this.MarkOnScreenCoordinatorEvent);
                    NewCoordinator.DeviceAlarmStatusChangeEvent += new DeviceAlarmStatusChangedEventHandler(this.DeviceAlarmStatusChangeCoordinatorEvent);
                    NewCoordinator.DeviceIsConnectedEvent += new GeneralDataNetDeviceEventHandler(this.DeviceIsConnectedCoordinatorEvent);
                    NewCoordinator.DeviceIsDisconnectedEvent += new GeneralDataNetDeviceEventHandler(this.DeviceIsDisconnectedCoordinatorEvent);                    
                    NewCoordinator.UpdateQueueProgressEvent += new GeneralDataNetDeviceEventHandler(this.UpdateQueueProgressCoordinatorEvent);
                    NewCoordinator.DeviceOfflineEvent += new GeneralDataNetDeviceEventHandler(this.DeviceOfflineCoordinatorEvent);
                    NewCoordinator.CoordinatorStrikeEvent += new CoordinatorStrikeEventHandler(this.CoordinatorStrikeCoordinatorEvent);
                    NewCoordinator.UpdateNetworkLockStatusEvent += new GeneralDataNetDeviceEventHandler(this.UpdateNetworkLockStatusCoordinatorEvent);                    
                    NewCoordinator.RemoveFromSensorViewEvent += new GeneralDataNetDeviceEventHandler(this.RemoveFromSensorViewCoordinatorEvent);                                        
                    NewCoordinator.SensorAlarmStatusChangedEvent += new SensorAlarmStatusChangedEventHandler(this.SensorAlarmStatusChangedCoordinatorEvent);
                    NewCoordinator.NetworkAlarmStatusChangedEvent += new NetworkAlarmStatusChangedEventHandler(this.DataNetNetworkAlarmStatusChangedEvent);                    
                    NewCoordinator.BatteryLevelChangedEvent += new GeneralDataNetDeviceEventHandler(this.NewCoordinator_BatteryLevelChangedEvent);
                    NewCoordinator.OutputStatusChangedEvent += new GeneralDataNetDeviceEventHandler(this.NewCoordinator_OutputStatusChangedEvent);                    
                    NewCoordinator.FinishedScanningComPortCoordinatorEvent += new FinishedScanningComPortCoordinatorEventHandler(this.FinishedScanningComPortCoordinatorEvent);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR RegisterCoordinatorEvents - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR RegisterCoordinatorEvents - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        /// <summary>
        /// Open Multi Setup form
        /// </summary>
        private void OpenDataNetMultiSetupDialog(DeviceList<DataNetDevice> SelectedDeviceList)
        {
            try
            {
                // An empty selection opens no dialog.
                if (SelectedDeviceList.Count < 1)
                {
                    return;
                }

                // The first selected device seeds the dialog. The whole list is passed in so the
                // settings can be applied to each device.
                SetupForm DataNetSetupForm = new SetupForm(SelectedDeviceList[0], SelectedDeviceList);
                DataNetSetupForm.ShowDialog();
                if (DataNetSetupForm.DialogResult == DialogResult.OK)
                {
                    #region CFR Operations

                    // The reason is asked for only after the dialog was confirmed. Cancelling it
                    // abandons the change before any device is touched.
                    string strReasonForChange = "";
                    if (SettingsFile.BaseSettings.CFRMode)
                    {
                        ReasonForm frmReasonForm = new ReasonForm();
                        if (frmReasonForm.ShowDialog() == DialogResult.Cancel)
                        {
                            return;
                        }
                        strReasonForChange = frmReasonForm.GetReason();
                    }

                    if (SettingsFile.BaseSettings.CFRMode)
                    {
                        // One audit entry for the change as a whole, with serial number -1, comes
                        // before the entries for each device.
                        SettingsFile.CFRDB.AddActionToDataBase(DataBaseActions.ActionLoggerSetup, strReasonForChange, -1, "", SettingsFile.BaseSettings.GetString("MSG1820"));
                    }

                    #endregion

                    foreach (DataNetDevice device in SelectedDeviceList)
                    {                        
                        //Stop logger before change occurs
                        if ((device.StatusRun == true) && ((DataNetSetupForm.CommandList[0].DataLoggerMode & 1) == 1))
                        {
                            device.Stop(true);
                        }

                        // Setup parameters are built separately for each device from the shared
                        // dialog. Only a successful setup is recorded in the audit trail.
                        if (device.Setup(DataNetSetupForm.GetSetupCommandParameters(device)) == APIResult.Success)
                        {
                            #region CFR

                            if (SettingsFile.BaseSettings.CFRMode)
                            {
                                // One audit entry per device that accepted the setup, keyed by its
                                // serial number.
                                SettingsFile.CFRDB.AddActionToDataBase(DataBaseActions.ActionLoggerSetup, strReasonForChange, device.SerialNumber, "", device.DeviceNameInformationStringForDB);
                            }

                            #endregion
                        }
                    }
                }
                DataNetSetupForm = null;
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR OpenDataNetMultiSetupDialog - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR OpenDataNetMultiSetupDialog - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        /// <summary>
        /// All the DataNetNetwork Managers Dispalys are handled here
        /// </summary>
        private void DispalyInfoMessage(object sender, InfoMessageEventArgs e)
        {
            // Messages are passed on and logged only while debug messages are on.
            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
            {
                if (this.InfoMessageEvent != null)
                {
                    this.InfoMessageEvent(sender, e);
                }

                if (this.myLogFileForm == null)
                {
                    this.myLogFileForm = new LogFileForm("DataNetNetworksManager", true);
                }
                this.myLogFileForm.SetInfoText(e.InfoMessage);
            }
        }

        #endregion

        /// <summary>
        /// Shows the module's log window, created on first use like the one of the debug messages,
        /// and the communication log of each coordinator.
        /// </summary>
        public override void LoadDebugView(System.Windows.Forms.Form ParentForm)
        {
            if (this.myLogFileForm == null)
            {
                this.myLogFileForm = new LogFileForm("DataNetNetworksManager", true);
            }
            this.myLogFileForm.MakeLogFormVisible(true);
            foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
            {
                currentCoordinator.LoadDebugView();
            }
        }

        #region NewDeviceWasFoundCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void NewDeviceWasFoundCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            // In each of these relays, an exception from a subscriber is caught and logged here.
            // It never reaches the coordinator that raised the event. A message box is shown only
            // in debug mode.
            try
            {
                if (NewDeviceWasFoundEvent != null)
                {
                    NewDeviceWasFoundEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR NewDeviceWasFoundCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR NewDeviceWasFoundCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DeviceDataArrivedCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void DeviceDataArrivedCoordinatorEvent(object sender, DataNetDeviceDataEventArgs e)
        {
            try
            {
                if (DeviceDataArrivedEvent != null)
                {
                    DeviceDataArrivedEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR DeviceDataArrivedCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR DeviceDataArrivedCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region CheckDownloadedDataForAlarmCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void CheckDownloadedDataForAlarmCoordinatorEvent(object sender, GenericLoggerEventArgs e)
        {
            try
            {
                if (this.CheckDownloadedDataForAlarmEvent != null)
                {
                    this.CheckDownloadedDataForAlarmEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR CheckDownloadedDataForAlarmCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR CheckDownloadedDataForAlarmCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region MarkOnScreenCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void MarkOnScreenCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (MarkOnScreenEvent != null)
                {
                    MarkOnScreenEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR MarkOnScreenCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR MarkOnScreenCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DeviceAlarmStatusChangeCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void DeviceAlarmStatusChangeCoordinatorEvent(GenericLogger GenericLogger, bool AlarmStatus)
        {
            try
            {
                if (DeviceAlarmStatusChangeEvent != null)
                {
                    DeviceAlarmStatusChangeEvent(GenericLogger, AlarmStatus);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR DeviceAlarmStatusChangeCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR DeviceAlarmStatusChangeCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DeviceIsConnectedCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void DeviceIsConnectedCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (DeviceIsConnectedEvent != null)
                {
                    DeviceIsConnectedEvent(sender, e);
                }

                // Only events raised by a coordinator are checked for the floating notice.
                if (sender is Coordinator)
                {
                    Coordinator currentCoordinator = (Coordinator)sender;
                    if (!this.OEMAPIMode && !SettingsFile.BaseSettings.ProductionMode)
                    {
                        // The notice applies when the event carries no device or an offline one,
                        // and the coordinator's USB device is a ZigBee coordinator.
                        if ((e.DataNetDeviceInfo == null) || ((e.DataNetDeviceInfo != null) && (e.DataNetDeviceInfo.Offline)))
                        {
                            if ((currentCoordinator.USBConnectedDeviceInfo != null) && (currentCoordinator.USBConnectedDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator))
                            {
                                FloatingMessageForm.ShowMessage(SettingsFile.BaseSettings.GetString("MSG726"), 10);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR DeviceIsConnectedCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR DeviceIsConnectedCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DeviceIsDisconnectedCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void DeviceIsDisconnectedCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (DeviceIsDisconnectedEvent != null)
                {
                    DeviceIsDisconnectedEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR DeviceIsDisconnectedCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR DeviceIsDisconnectedCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }

        }

        #endregion

        #region UpdateQueueProgressCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void UpdateQueueProgressCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (UpdateQueueProgressEvent != null)
                {
                    UpdateQueueProgressEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR UpdateQueueProgressCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR UpdateQueueProgressCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DeviceOfflineCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void DeviceOfflineCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (DeviceOfflineEvent != null)
                {
                    DeviceOfflineEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR DeviceOfflineCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR DeviceOfflineCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region CoordinatorStrikeCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void CoordinatorStrikeCoordinatorEvent(object sender, EventArgs e)
        {
            try
            {
                if (this.CoordinatorStrikeEvent != null)
                {
                    this.CoordinatorStrikeEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR CoordinatorStrikeCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR CoordinatorStrikeCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region UpdateNetworkLockStatusCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void UpdateNetworkLockStatusCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (UpdateNetworkLockStatusEvent != null)
                {
                    UpdateNetworkLockStatusEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR UpdateNetworkLockStatusCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR UpdateNetworkLockStatusCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region RemoveFromSensorViewCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void RemoveFromSensorViewCoordinatorEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (RemoveFromSensorViewEvent != null)
                {
                    RemoveFromSensorViewEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR RemoveFromSensorViewCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR RemoveFromSensorViewCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region SensorAlarmStatusChangedAVMMNetworkEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void SensorAlarmStatusChangedCoordinatorEvent(DataNetDevice DataNetDeviceInfo, SensorIndexEnum SensorIndexE,
                                                                         DateTime AlarmTime,
                                                                         AlarmStatusEnum AlarmStatus,
                                                                         float AlarmValue)
        {
            try
            {
                if (this.SensorAlarmStatusChangedEvent != null)
                {
                    this.SensorAlarmStatusChangedEvent(DataNetDeviceInfo, SensorIndexE, AlarmTime, AlarmStatus, AlarmValue);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR SensorAlarmStatusChangedCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR SensorAlarmStatusChangedCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DataNetNetworkBatteryLevelChangedEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void NewCoordinator_BatteryLevelChangedEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (BatteryLevelChangedEvent != null)
                {
                    BatteryLevelChangedEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR NewCoordinator_BatteryLevelChangedEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR NewCoordinator_BatteryLevelChangedEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DataNetNetworkOutputStatusChangedEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void NewCoordinator_OutputStatusChangedEvent(object sender, DataNetDeviceEventArgs e)
        {
            try
            {
                if (OutputStatusChangedEvent != null)
                {
                    OutputStatusChangedEvent(sender, e);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR NewCoordinator_OutputStatusChangedEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR NewCoordinator_OutputStatusChangedEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region DataNetNetworkAlarmStatusChangedEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetNetworkClasses.
        /// It raises an event with events args
        /// </summary>
        private void DataNetNetworkAlarmStatusChangedEvent(bool AlarmStatus)
        {
            try
            {
                if (NetworkAlarmStatusChangedEvent != null)
                {
                    NetworkAlarmStatusChangedEvent(AlarmStatus);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR DataNetNetworkAlarmStatusChangedEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    System.Windows.Forms.MessageBox.Show("ERROR DataNetNetworkAlarmStatusChangedEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region FinishedScanningComPortCoordinatorEvent

        /// <summary>
        /// Delegate that handles the Event that is raised in the DataNetCoordinatorClasses.
        /// It raises an event with events args
        /// </summary>
        private void FinishedScanningComPortCoordinatorEvent(Coordinator CurrentCoordinator, bool DataNetDeviceFound, string SearchedPortName)
        {
            try
            {
                // Only the report for the port this manager last handed out moves the scan on.
                // Reports for any other port leave CurrentPortName and the scan untouched, because
                // each finished port starts the next one.
                if (this.CurrentPortName == SearchedPortName)
                {
                    // Each finished port pulls the next free one. The scan is a chain of
                    // coordinator callbacks, not a loop.
                    this.CurrentPortName = GetNextPortName();
                    if (this.CurrentPortName != null)
                    {
                        // A coordinator that found a device now owns that port, so the next port
                        // needs a free coordinator. One is taken from the list, or a new one is
                        // created.
                        if (DataNetDeviceFound)
                        {
                            CurrentCoordinator = GetAvailableCoordinator();
                        }
                        // When no device was found, the same coordinator that reported is reused
                        // for the next port.
                        if (CurrentCoordinator != null)
                        {
                            this.WriteToLog("FinishedScanningComPortCoordinatorEvent - trying to connect to port " + this.CurrentPortName + "\n");
                            // Device mode is set on every chained port, including the TCP/IP port
                            // name if it turns up in the list. The first scan step in
                            // AutoDetectDevice skips it for that name.
                            CurrentCoordinator.SetDeviceMode(true);
                            CurrentCoordinator.AutoDetectConnectedDevice(this.CurrentPortName, 1);
                        }
                    }
                    else
                    {
                        this.WriteToLog("FinishedScanningComPortCoordinatorEvent - no more ports on the list\n");
                        // The list is used up, so the device manager is told the whole DataNet
                        // scan is done.
                        this.FinishedScanningAllPorts();
                    }
                }
                else if (SettingsFile.DisableDataNet)
                {
                    this.FinishedScanningAllPorts();
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR FinishedScanningComPortCoordinatorEvent - " + Ex.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR FinishedScanningComPortCoordinatorEvent - " + Ex.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        #endregion

        #region AutoDetect

        /// <summary>
        /// Try to reconnect to devices that we managed to connect to earlier
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void ReconnectToDisconnectedDevices()
        {
            try
            {
                foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
                {
                    if (currentCoordinator.USBConnectedDeviceInfo == null)
                    {
                        // Only coordinators without a connected device are asked to reconnect.
                        currentCoordinator.TryToReconnect();
                    }
                }
            }
            catch (Exception Ex)
            {
                this.WriteToLog("ERROR ReconnectToDisconnectedDevices - " + Ex.Message + "\n");
            }
        }

        /// <summary>
        /// We finished scanning all the ports, report it to the settings and the device manager
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void FinishedScanningAllPorts()
        {
            try
            {
                this.WriteToLog("FinishedScanningAllPorts()\n");
                // The settings object is told before the device manager, once per scan end.
                SettingsFile.BaseSettings.FinishedScanningForDataNet();
                if (this.FinishedScanningForDevices != null)
                {
                    // Completion is reported for each of the two software entries this module
                    // lists.
                    this.FinishedScanningForDevices(SettingsFile.DataNetAPISettings.DataNetSoftwareInfo);
                    this.FinishedScanningForDevices(SettingsFile.DataNetAPISettings.DaqLinkSoftwareInfo);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR FinishedScanningAllPorts - " + Ex.Message + "\n");
            }
        }

        /// <summary>
        /// Scan all the COM ports of the computer for DataNet devices.
        /// </summary>
        public void AutoDetectDevice()
        {
            AutoDetectDevice(null);
        }

        /// <summary>
        /// Scan the given port for DataNet devices, or all the COM ports when PortName is null.
        /// The first available coordinator is used for the scan.
        /// </summary>
        public void AutoDetectDevice(String PortName)
        {
            // Null means scan every COM port the system reports. A name means scan just that one
            // port, as with a USB arrival.
            if (PortName == null)
            {
                //Get the string name of the COM ports
                this.AvailablePorts = COMPortInfo.GetCOMPortsInfo().Cast<COMPortInfo>().Select(comportinfo => comportinfo.Name).ToArray();
            }
            else
            {
                //Get the string name of the COM port
                this.AvailablePorts = new String[1];
                this.AvailablePorts[0] = PortName;
            }

            //Set the PortIndex to zero
            this.PortIndex = 0;

            // Taken before the scan starts. GetAvailableCoordinator may create a coordinator, so a
            // scan always has one to use.
            Coordinator AvailableCoordinator = this.GetAvailableCoordinator();

            //Call AutoDetect method to scan the next port in AvailblePorts Array
            this.AutoDetectDevice(this.AvailablePorts, AvailableCoordinator);
        }

        /// <summary>
        /// Scan the given port for DataNet devices, or all the COM ports when PortName is null,
        /// using the given coordinator. If there are no ports the scan is finished.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void AutoDetectDevice(String PortName, Coordinator AvailableCoordinator)
        {
            try
            {
                // Same port rules as the overload above, but with a coordinator chosen by the
                // caller, such as the one in GSM mode for TCP/IP.
                if (PortName == null)
                {
                    //Get the string name of the COM ports
                    this.AvailablePorts = COMPortInfo.GetCOMPortsInfo().Cast<COMPortInfo>().Select(comportinfo => comportinfo.Name).ToArray();
                }
                else
                {
                    //Get the string name of the COM port
                    this.AvailablePorts = new String[1];
                    this.AvailablePorts[0] = PortName;
                }

                //Set the PortIndex to zero
                this.PortIndex = 0;

                // An empty port list ends the scan at once, so FinishedScanningAllPorts is still
                // raised.
                if (this.AvailablePorts.Length > 0)
                {
                    //Call AutoDetect method to scan the next port in AvailblePorts Array
                    this.AutoDetectDevice(this.AvailablePorts, AvailableCoordinator);
                }
                else
                {
                    this.FinishedScanningAllPorts();
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR AutoDetectDevice3 - " + Ex.Message + "\n");
            }
        }

        /// <summary>
        /// Take the next free port name from the AvailablePorts list (GetNextPortName) and send it to the
        /// coordinator for scanning. When there is no free port or no coordinator the scan is finished.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void AutoDetectDevice(String[] AvailablePorts, Coordinator AvailableCoordinator)
        {
            try
            {
                this.CurrentPortName = GetNextPortName();
                // With no free port or no coordinator nothing can be scanned, so completion is
                // reported right away. Without it the device manager would never hear that
                // scanning finished.
                if ((this.CurrentPortName == null) || (AvailableCoordinator == null))
                {
                    this.WriteToLog("AutoDetectDevice - ((CurrentPortName == null) || (AvailableCoordinator == null))\n");
                    this.FinishedScanningAllPorts();
                }
                else
                {
                    this.WriteToLog("AutoDetectDevice - trying to connect to port " + this.CurrentPortName + "\n");
                    // Device mode is skipped for the TCP/IP port name. TCPIPWasConnected has just
                    // put that coordinator into GSM mode for the TCP device.
                    if (this.CurrentPortName != TCP_IP_PORT_NAME)
                    {
                        AvailableCoordinator.SetDeviceMode(true);
                    }
                    AvailableCoordinator.AutoDetectConnectedDevice(this.CurrentPortName, 1);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR AutoDetectDevice4 - " + Ex.Message + "\n");
            }
        }

        /// <summary>
        /// Get next available port, this function goes through all the available ports
        /// and indetofies the first port that is not busy and is not a GSM port. 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public string GetNextPortName()
        {
            try
            {
                if (this.AvailablePorts != null)
                {
                    // Skip every port that one of the coordinators already holds, and every port
                    // that SerialPortManager reports as a GSM port. The GSM test is applied only
                    // when that delegate has been set. For example, with ports {COM1 (busy), COM3,
                    // COM4} and PortIndex at 0, the loop stops at 1 and COM3 is returned.
                    while ((this.PortIndex < this.AvailablePorts.Length) && ((this.PortIsBusy(this.AvailablePorts[this.PortIndex])) || ((SerialPortManager.IsGSMCOMPort != null) && (SerialPortManager.IsGSMCOMPort(this.AvailablePorts[this.PortIndex])))))
                    {
                        PortIndex++;
                    }

                    if (this.PortIndex < this.AvailablePorts.Length)
                    {
                        // The post-increment leaves PortIndex just past the returned port, so the
                        // next call goes on from there. In the example above PortIndex becomes 2,
                        // and the next call returns COM4.
                        return this.AvailablePorts[this.PortIndex++];
                    }
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR GetNextPortName - " + Ex.Message + "\n");
            }
            // Null means the list is used up, no list was ever set, or an error was logged.
            // Callers treat null as the end of the scan.
            return null;
        }

        /// <summary>
        /// Check whether the port is already in use by one of the coordinators
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public bool PortIsBusy(string PortName)
        {
            try
            {
                foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
                {
                    // A port is busy if any coordinator's serial port manager holds it, not just
                    // the scanning one.
                    if (currentCoordinator.SerialPortM.PortIsBusy(PortName) == true)
                    {
                        return true;
                    }
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR PortIsBusy - " + Ex.Message + "\n");
            }
            // Also returned after an exception, so a failing check lets the port be scanned.
            return false;
        }

        /// <summary>
        /// Get the next available Network
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public Coordinator GetAvailableCoordinator()
        {
            foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
            {
                // A coordinator counts as free only while it has no USB-connected device.
                if (currentCoordinator.USBConnectedDeviceInfo == null)
                {
                    return currentCoordinator;
                }
            }

            // Never returns null. When every coordinator already has a connected receiver, a new
            // one is created, registered and added. This way the list grows by one coordinator for
            // each receiver found.
            return this.AddCoordinator();
        }

        #endregion

        #region TCP/IP Connectivity Handeling

        /// <summary>
        /// When we detect the TCPIP connection we set an available coordinator to GSM mode
        /// and perform the search for DataNet devices in the TCPIP port.
        /// </summary>
        /// <param name="TCPIPDevice"></param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void TCPIPWasConnected(TCPToComDevice TCPIPDevice)
        {
            try
            {
                WriteToLog("TCPIPWasConnected");
                Coordinator AvailableCoordinator = GetAvailableCoordinator();
                // GSM mode must be set before the scan of the TCP/IP port name, because the scan
                // step leaves device mode off for that name.
                AvailableCoordinator.SetGSMMode(TCPIPDevice);
                // The fixed name TCPIPPORT is used as the port, so the scan covers only the
                // network link.
                this.AutoDetectDevice(TCP_IP_PORT_NAME, AvailableCoordinator);
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR TCPIPWasConnected - " + Ex.Message + "\n");
            }
        }

        /// <summary>
        /// When we detect the TCPIP disconnection we notify all the coordinators.
        /// </summary>
        /// <param name="TCPIPDevice"></param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void TCPIPWasDisconnected(TCPToComDevice TCPIPDevice)
        {
            try
            {
                // Every coordinator is told, and each one handles the removal for the TCP device
                // it may hold. An entry goes to the disconnections log for each coordinator.
                foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
                {
                    SettingsFile.WriteToDisconnectionsLog("- DataNetNetworksManagerClass TCPIPWasDisconnected ");
                    currentCoordinator.USBWasDisconnected(TCPIPDevice);
                }
            }
            catch (Exception Ex)
            {
                this.WriteToLog("ERROR TCPIPWasDisconnected - " + Ex.Message + "\n");
            }
        }

        #endregion

        #region USB connectivity Handeling

        /// <summary>
        /// When a new USB DeviceEvent.Arrival occurs the AutoDetectDevice function is activated again for the new port.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void USBWasConnected(string PortName)
        {
            try
            {
                this.WriteToLog("USB DeviceEvent.Arrival");
                // The new port alone is scanned, with whichever coordinator is free.
                this.AutoDetectDevice(PortName);
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR USBWasConnected - " + Ex.Message + "\n");
            }
        }

        /// <summary>
        /// When a USB device is removed we notify all the coordinators about the disconnected port.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void USBWasDisconnected(string PortName)
        {
            try
            {
                // Every coordinator is told of the removed port. This writes one
                // disconnections-log line per coordinator.
                foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
                {
                    SettingsFile.WriteToDisconnectionsLog("- DataNetNetworksManagerClass USBWasDisconnected " + PortName);
                    currentCoordinator.USBWasDisconnected(PortName);
                }
            }
            catch (Exception Ex)
            {
                WriteToLog("ERROR DataNetUSBWasDisconnected - " + Ex.Message + "\n");
            }
        }

        #endregion

        #region DataNetNetwork Debug Info

        /// <summary>
        /// Get a string containing useful debug information regarding the DataNetCoordinator activity - first avalible DataNetCoordinator 
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public string DataNetCoordinatorDebugInformation()
        {
            if (this.DataNetNetworkList.Count > 0)
            {
                return this.DataNetCoordinatorDebugInformation(this.DataNetNetworkList[0]);
            }
            // An empty string when there are no coordinators.
            return "";
        }

        /// <summary>
        /// Get a string containing useful debug information regarding the DataNetCoordinator activity
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public string DataNetCoordinatorDebugInformation(Coordinator CurrentCoordinator)
        {
            string DataNetDebugInformation, QueueDebugInformation;
            
            try
            {
                int NumberOfAwakeRepeaters = 0;
                int NumberOfRepeaters = 0;
                int NumberOfSRLoggersAwake = 0;
                int NumberOfSRLoggers = 0;
                int NumberOfLoggersAwake = 0;
                int NumberOfLoggers = 0;
                int NumberOfReportedChildren = 0;
                
                foreach (GenericDevice currentGenericDevice in SettingsFile.BaseSettings.DeviceInfoList)
                {
                    DataNetDevice currentDataNetDevice = currentGenericDevice as DataNetDevice;
                    // A device counts for this coordinator if it belongs to it or is its own
                    // USB-connected device. All other devices are skipped.
                    if ((currentDataNetDevice == null) ||
                        ((currentDataNetDevice.MyCoordinator != CurrentCoordinator) && (!object.ReferenceEquals(currentDataNetDevice, CurrentCoordinator.USBConnectedDeviceInfo))))
                    {
                        continue;
                    }

                    // The coordinator itself is not counted. It adds only the children it reports.
                    if (currentDataNetDevice.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                    {
                        NumberOfReportedChildren += currentDataNetDevice.ChildrenNetworkIDList.Count;
                    }
                    else if (!currentDataNetDevice.LeftNetwork)
                    {
                        if (currentDataNetDevice.IsRepeater)
                        {
                            NumberOfRepeaters++;
                            // Children are added only from awake routing devices: repeaters and
                            // loggers in router mode.
                            if (currentDataNetDevice.Offline == false)
                            {
                                NumberOfAwakeRepeaters++;
                                NumberOfReportedChildren += currentDataNetDevice.ChildrenNetworkIDList.Count;
                            }
                        }
                        else
                        {
                            if (currentDataNetDevice.LoggerRouterMode == true)
                            {
                                NumberOfSRLoggers++;
                                if (currentDataNetDevice.Offline == false)
                                {
                                    NumberOfSRLoggersAwake++;
                                    NumberOfReportedChildren += currentDataNetDevice.ChildrenNetworkIDList.Count;
                                }
                            }
                            else
                            {
                                // Plain loggers never add children.
                                NumberOfLoggers++;
                                if (currentDataNetDevice.Offline == false)
                                {
                                    NumberOfLoggersAwake++;
                                }
                            }
                        }
                    }
                }

               
                DataNetDebugInformation =  "Repeaters: " + NumberOfAwakeRepeaters.ToString() + "/" + NumberOfRepeaters.ToString() + 
                                "  -  SRLoggers: " + NumberOfSRLoggersAwake.ToString() + "/" + NumberOfSRLoggers.ToString() +
                                "  -  Loggers: " + NumberOfLoggersAwake.ToString() + "/" + NumberOfLoggers.ToString() +
                                "  -  NumberOfReportedChildren: " + NumberOfReportedChildren.ToString();


                // For example, the string can look like " NumberOfRetries: 3
                // DiscoveredRepeatersList: 2       MessageReceivedFalse: 0    Queue Size: 5
                // 4/6". The last part shows children found against children listed, for the
                // repeater being refreshed.
                string NetworkConnection = " NumberOfRetries: " + SettingsFile.DataNetAPISettings.NumberOfRetries.ToString() +
                                 "       DiscoveredRepeatersList: " + CurrentCoordinator.DiscoveredRepeatersList.Count.ToString() +
                                 "       MessageReceivedFalse: " + CurrentCoordinator.MessageReceivedFalse.ToString();
                string RepeaterChildrenDiscovery = "";
                if (CurrentCoordinator.CurrentRefreshRepeater != null)
                {
                    RepeaterChildrenDiscovery = "    " + CurrentCoordinator.CurrentRefreshRepeater.NumberOfChildrenThatWereFound.ToString() + "/" + CurrentCoordinator.CurrentRefreshRepeater.ChildrenNetworkIDList.Count.ToString();
                }
                QueueDebugInformation = "    Queue Size: " + CurrentCoordinator.MyDeviceCommandQueueEntitiesList.DeviceCommandQueueList.Count.ToString();

                return NetworkConnection + QueueDebugInformation + RepeaterChildrenDiscovery;
            }
            catch (Exception Ex)
            {
                this.WriteToLog("ERROR ShowDataNetDebugInformationonAppTitle " + "\n" + Ex.Message + "\n");
                // On error the message is returned in place of the debug text, so callers always
                // get a string.
                return "ERROR ShowDataNetDebugInformationonAppTitle" + "\n" + Ex.Message;
            }
        }

        #endregion

        #region overall Alarm Status

        /// <summary>
        /// Get device(s) overall Alarm Status
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public bool AlarmStatus()
        {
            // True as soon as any coordinator has at least one device in alarm.
            foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
            {
                if (currentCoordinator.MinimumOneDeviceIsInAlarmOn == true)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion


        #region Coorinator - physical connection status

        /// <summary>
        /// Check to see if a connected coordinator/daqlink exists
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public bool IsCoordinatorOrDaqLinkConnected()
        {
            foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
            {
                DataNetReceiverDevice DataNetReceiver = currentCoordinator.ConnectedDataNetReceiver;
                if ((DataNetReceiver != null) && (!DataNetReceiver.Offline))
                {
                    // Only an online ZigBee coordinator, USB910 or USB920 receiver counts.
                    if ((DataNetReceiver.DeviceType == DeviceTypeEnum.ZigBeeCoordinator) ||
                        (DataNetReceiver.DeviceType == DeviceTypeEnum.USB910) ||
                        (DataNetReceiver.DeviceType == DeviceTypeEnum.USB920))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check to see if a connected ZigBee coordinator exists
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public bool IsCoordinatorConnected()
        {
            foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
            {
                DataNetReceiverDevice DataNetReceiver = currentCoordinator.ConnectedDataNetReceiver;
                if ((DataNetReceiver != null) && (!DataNetReceiver.Offline))
                {
                    if (DataNetReceiver.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void RefreshAllNetworkConnections()
        {
            foreach (Coordinator currentCoordinator in this.DataNetNetworkList)
            {
                DataNetReceiverDevice DataNetReceiver = currentCoordinator.ConnectedDataNetReceiver;
                // Only online ZigBee coordinators are asked to refresh. Other receivers are left
                // alone.
                if ((DataNetReceiver != null) && (!DataNetReceiver.Offline))
                {
                    if (DataNetReceiver.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                    {
                        DataNetReceiver.RefreshNetwork();
                    }
                }
            }
        }

        #endregion
    }
}
