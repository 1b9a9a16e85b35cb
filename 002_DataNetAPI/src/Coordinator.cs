/*
 * Ties a PC-side coordinator to a receiver reached over a serial, USB or GSM link. It builds a
 * SerialPortManager and a DeviceCommandQueueEntitiesList and subscribes its own handlers to their
 * events. It starts three thread-pool timers that run discovery, command sending and connection
 * checks from then on. USB plug and unplug notices, and auto-detect requests, are passed on to the
 * serial manager, and the connected device is tracked through USBConnectedDeviceInfo. When the
 * queue reports the connected receiver offline, the coordinator queues a hello command up to nine
 * times and then handles the receiver as disconnected. The boolean constructor always runs first:
 * it assigns the instance ID and runs InitializeCoordinator, and the other constructors add their
 * setup after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using MicroLabAPI.Devices;

namespace DataNetAPI
{
    public partial class Coordinator
    {
        #region Members for delegates from MicroLab

        /// <summary>
        /// Static, so one handler assigned here is shared by every Coordinator instance in the
        /// process, as are the other three alarm delegates below.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static SendConnectivityAlarmSMSDelegate SendConnectivityAlarmSMS;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static SendBatteryAlarmSMSDelegate SendBatteryAlarmSMS;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static SendConnectivityAlarmEMailDelegate SendConnectivityAlarmEMail;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static SendBatteryAlarmEMailDelegate SendBatteryAlarmEMail;

        /// <summary>
        /// Unlike the static alarm delegates above, this handler is set separately on each
        /// instance.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public OpenDataNetMultiSetupDialogDelegate OpenMultiSetupDialogHandler;

        #endregion
        /// <summary>
        /// Although readonly with an initializer of true, the boolean constructor overwrites it,
        /// which C# allows inside a constructor. When true, InitializeCoordinator refuses to start
        /// unless the software info is valid.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public readonly bool OEMAPIMode = true;

        /// <summary>
        /// Set once in the constructor from the static CoordinatorClassID counter, so the first
        /// instance gets 1, the second 2, and so on.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private int CoordinatorID;

        /// <summary>
        /// Guard flag for the IntPtr constructor's one-time setup; it is set to true before the
        /// sensor list is initialised and USB detection is created.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool InitSystemSensorInfoList;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int MessageReceivedFalse;

        /// <summary>
        /// Reads the device list from the shared API settings on every access rather than from a
        /// field of this instance. Callers that compare two reads should not assume they get the
        /// same array.
        /// </summary>
        public DataNetDevice[] Devices
        {
            get
            {
                return SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.ToDeviceArrayOfType<DataNetDevice>();
            }
        }

        /// <summary>
        /// Public backing field for USBConnectedDeviceInfo. Writing it directly skips the debug
        /// logging and the LastUSBConnectedDeviceInfo update done in the property setter.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataNetDevice _USBConnectedDeviceInfo = null;

        /// <summary>
        /// Holds the most recent non-null value assigned through USBConnectedDeviceInfo; assigning
        /// null to that property leaves this field unchanged.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataNetDevice LastUSBConnectedDeviceInfo;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool SubstituteReceiverIsConnected = false;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public SerialPortManager SerialPortM;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DeviceCommandQueueEntitiesList MyDeviceCommandQueueEntitiesList;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private CommandParameters CurrentCommand = null;

        /// <summary>
        /// Starts as ReadyForBusiness for each new instance.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private CommandQueueListStateEnum QueueListState = CommandQueueListStateEnum.ReadyForBusiness;

        /// <summary>
        /// This and the next two timers are created in InitializeCoordinator with a due time of 0,
        /// so each first fires right away on a thread-pool thread.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Timer NetworkDiscoveryTimer;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Timer SendCommandsTimer;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Timer CheckConnectionTimer;

        /// <summary>
        /// Period in milliseconds of NetworkDiscoveryTimer: one tick per second.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private readonly Int32 NetworkDiscoveryTimerInterval = 1000;

        /// <summary>
        /// Period in milliseconds of SendCommandsTimer: four ticks per second.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private readonly Int32 SendTimerInterval = 250;

        /// <summary>
        /// Period in milliseconds of CheckConnectionTimer: one tick every ten seconds.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private readonly Int32 ConnectivityTimerInterval = 10000;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Boolean InSendCommandsTimer;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private object CheckConnectionLock = new object();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private object NetworkDiscoveryLock = new object();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Boolean NetworkInitializationCommandsWereAddedToQueue = true;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Boolean inLoadDataFileFunc;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Boolean inGetNextCommandInfofunc;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private String MaintenanceLogFileName;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private FileInfo MaintenanceLogFileInfo;

        /// <summary>
        /// Set to two hours by InitializeCoordinator.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private TimeSpan TolerableDeviationInSampleTime;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private DateTime MaximumSampleTime;

        /// <summary>
        /// Given its fixed lower bound in InitializeCoordinator.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private DateTime MinimumSampleTime;

        /// <summary>
        /// Seven-byte acknowledgement template built in InitializeCoordinator; its first byte holds
        /// the length, which matches the array size.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Byte[] DataReceived;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataNetDevice CurrentRefreshRepeater;

        /// <summary>
        /// Incremented each time the queue reports the currently connected device offline. Once it
        /// reaches 10, the offline handler stops queuing hello commands and calls
        /// ActOnUSBDeviceDisconnection instead.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private Int32 RetryToReconnectAfterReceiverDisconnectionCounter = 0;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DeviceList<DataNetDevice> DiscoveredRepeatersList = new DeviceList<DataNetDevice>();

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public List<DiscoveredChildInformation> DiscoveredChildrenNetworkIDList = new List<DiscoveredChildInformation>();

        /// <summary>
        /// Starts at DateTime.MinValue, the earliest time that can be represented.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime DiscoveryWaitUntilTime = DateTime.MinValue;

        /// <summary>
        /// Starts at DateTime.MaxValue, the latest time that can be represented.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime StartDevicesDiscovery = DateTime.MaxValue;

        /// <summary>
        /// Twenty seconds.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public TimeSpan WaitTimeToStartAskingStatusFromRepeaters = new TimeSpan(0, 0, 20);

        /// <summary>
        /// Thirty seconds.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public TimeSpan ChildrenSearchTimeOut = new TimeSpan(0, 0, 30);

        /// <summary>
        /// How often the receiver is asked to refresh the network routing tables.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public TimeSpan RefreshRouteTablesInterval = new TimeSpan(0, 10, 0);

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool AllowManualOperation = true;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean MinimumOneDeviceIsInAlarmOn = false;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LogFileForm myLogFileForm = null;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private DataNetBase.Devices.DoneScanDevicesDelegate FinishedScanningForDevices;

        /// <summary>
        /// Starts at DateTime.MinValue for each new instance.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private DateTime ReceiverDetectionTime = DateTime.MinValue;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private TimeSpan OneMinute = new TimeSpan(0, 1, 0);

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public USBCOMDetectionClass USBCOMDetection = null;

        /// <summary>
        /// Shared by all instances. Each boolean-constructor call increments it and copies the new
        /// value into CoordinatorID.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        private static Int32 CoordinatorClassID = 0;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean _AutoFilterDevices = true;

        /// <summary>
        /// Backing field for OnAlarmEnableCoordinatorsExternalOutput; the default of true means the
        /// output is enabled until a caller turns it off.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean _OnAlarmEnableCoordinatorsExternalOutput = true;//20200805

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event CoordinatorStrikeEventHandler CoordinatorStrikeEvent; // Report a strike at the coordinator

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event GeneralDataNetDeviceEventHandler RemoveFromSensorViewEvent;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event DeviceAlarmStatusChangedEventHandler DeviceAlarmStatusChangeEvent;

        public event SensorAlarmStatusChangedEventHandler SensorAlarmStatusChangedEvent;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event InfoMessageEventHandler InfoMessageEvent;

        public event GeneralDataNetDeviceEventHandler DeviceIsConnectedEvent;
        public event GeneralDataNetDeviceEventHandler DeviceIsDisconnectedEvent;

        public event GeneralDataNetDeviceEventHandler NewDeviceWasFoundEvent;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event CheckDownloadedDataForAlarmEventHandler CheckDownloadedDataForAlarmEvent;

        public event DeviceDataArrivedEventHandler DeviceDataArrivedEvent; // Notify a DataNetDevice arrived

        public event GeneralDataNetDeviceEventHandler MarkOnScreenEvent;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event FinishedScanningComPortCoordinatorEventHandler FinishedScanningComPortCoordinatorEvent;

        public event GeneralDataNetDeviceEventHandler BatteryLevelChangedEvent;
        public event GeneralDataNetDeviceEventHandler OutputStatusChangedEvent;
        public event GeneralDataNetDeviceEventHandler UpdateQueueProgressEvent;
        public event GeneralDataNetDeviceEventHandler DeviceOfflineEvent;

        #region Propterties from MicroLab
        /// <summary>
        /// False whenever no receiver is connected; otherwise it reports the lock status kept in
        /// the receiver's network info.
        /// </summary>
        public Boolean NetworkLock
        {
            get
            {
                // The receiver is read once into a local variable, so the null check and the
                // status read use the same object even if a timer or serial callback changes
                // USBConnectedDeviceInfo in between.
                DataNetReceiverDevice CDev = ConnectedDataNetReceiver;
                if (CDev == null)
                {
                    return false;
                }
                return CDev.DataNetNetworkInfo.NetworkLockStatus;
            }
        }

        public Boolean OnAlarmEnableCoordinatorsExternalOutput
        {
            get
            {
                return this._OnAlarmEnableCoordinatorsExternalOutput;
            }
            // Does work only when the value actually changes. Turning the output on triggers
            // UpdateNetworkAlarmStatus, while turning it off just stores the flag.
            set
            {
                try
                {
                    if (this._OnAlarmEnableCoordinatorsExternalOutput != value)
                    {
                        this._OnAlarmEnableCoordinatorsExternalOutput = value;
                        if (value)
                        {
                            this.UpdateNetworkAlarmStatus();
                        }
                    }
                }
                catch (Exception ex)
                {                    
                    // The new value is already stored when an exception reaches here, so a failed
                    // status update leaves the flag changed; the error is only logged and not
                    // rethrown.
                    WriteToLog("ERROR OnAlarmEnableCoordinatorsExternalOutput\n" + ex.Message + "\n");
                }
            }
        }

        public event NetworkAlarmStatusChangedEventHandler NetworkAlarmStatusChangedEvent;
        public event GeneralDataNetDeviceEventHandler UpdateNetworkLockStatusEvent;

        public DataNetDevice USBConnectedDeviceInfo
        {
            get
            {
                return _USBConnectedDeviceInfo;
            }
            // Debug logging happens only when the value changes, debug messages are enabled and a
            // log form is attached. The assignment below runs in every case, even when the value
            // is unchanged.
            set
            {
                if (this._USBConnectedDeviceInfo != value)
                {
                    
                    if (DataNetBase.Settings.SettingsFile.BaseSettings.PrintDEBUGMessages && (this.myLogFileForm != null))
                    {
                        if(value == null)
                        {
                            this.myLogFileForm.UpdateLogIDString("Coordinator - no device is currently connected");
                        }
                        else
                        {                            
                            this.myLogFileForm.UpdateLogIDString(value.GetLogInfoStampStr());
                        }
                        
                    }
                }
                this._USBConnectedDeviceInfo = value;
                // Null is never copied into LastUSBConnectedDeviceInfo, so that field keeps the
                // previously connected device after a disconnection.
                if (_USBConnectedDeviceInfo != null)
                {
                    LastUSBConnectedDeviceInfo = _USBConnectedDeviceInfo;
                }
            }
        }

        public DataNetReceiverDevice ConnectedDataNetReceiver
        {
            get
            {
                // Returns null both when nothing is connected and when the connected device is
                // some DataNetDevice that is not a DataNetReceiverDevice.
                if ((this.USBConnectedDeviceInfo == null) || !(this.USBConnectedDeviceInfo is DataNetReceiverDevice))
                {
                    return null;
                }
                return (DataNetReceiverDevice)USBConnectedDeviceInfo;
            }
        }

        public Version Version
        {
            get
            {
                // Reports the version of the assembly that contains this code, not the version of
                // the calling application.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public Boolean AutoFilterDevices
        {
            get
            {
                return SettingsFile.DataNetAPISettings.FilterLoggersBySerialNumber;
            }
            set
            {
                this._AutoFilterDevices = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean ConnectedThroughGSM
        {
            get
            {
                // With no serial manager, the connection is reported as not going through GSM.
                if (this.SerialPortM == null)
                {
                    return false;
                }
                return this.SerialPortM.GSMDeviceActive;
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Re-raises the queue's alarm-check event in the logger-specific form. The cast requires
        /// e.DataNetDeviceInfo to be a GenericLogger; any other device type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void MyDeviceCommandQueueEntitiesList_CheckDownloadedDataForAlarmEvent(Object sender, DataNetDeviceEventArgs e)
        {
            if (this.CheckDownloadedDataForAlarmEvent != null)
            {
                // Built only when someone is subscribed, so with no subscribers the cast never
                // runs.
                GenericLoggerEventArgs GLDevEventArgs = new GenericLoggerEventArgs((GenericLogger)e.DataNetDeviceInfo);

                // The queue's original sender is passed on unchanged.
                this.CheckDownloadedDataForAlarmEvent(sender, GLDevEventArgs);//20200805
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void MyDeviceCommandQueueEntitiesList_NetworkLockChangedEvent(Object sender, EventArgs e)
        {
            if (this.UpdateNetworkLockStatusEvent != null)
            {
                // The event always carries the currently connected device, whatever device the
                // queue reported, and that device may be null if nothing is connected.
                this.UpdateNetworkLockStatusEvent(sender, new DataNetDeviceEventArgs(this.USBConnectedDeviceInfo));
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Chains to the boolean constructor with true first, so the trial check, serial manager,
        /// queue and timers all exist before the USB detection set up below. The window handle
        /// passed in is handed to USBCOMDetectionClass.
        /// </summary>
        public Coordinator(IntPtr NewHandle)
            : this(true)
        {
            // On a freshly built instance the flag is false, so this block runs once for each
            // object created through this constructor.
            if (!this.InitSystemSensorInfoList)
            {
                this.InitSystemSensorInfoList = true;
                SensorInformation.InitSystemSensorInfoList();

                this.USBCOMDetection = new USBCOMDetectionClass(NewHandle);
                // Plug and unplug notices from USBCOMDetectionClass are routed to USBWasConnected
                // and USBWasDisconnected, which pass them on to the serial manager.
                this.USBCOMDetection.USBCOMPortWasDetectedEvent += new USBCOMPortDetectionEventHandler(this.USBWasConnected);
                this.USBCOMDetection.USBCOMPortWasDisonnectedEvent += new USBCOMPortDetectionEventHandler(this.USBWasDisconnected);
            }
        }

        /// <summary>
        /// Builds a non-OEM coordinator, so no trial check runs. InitializeCoordinator has already
        /// created SerialPortM and started the timers, which is why the callback must also be
        /// copied into the existing serial manager.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Coordinator(DoneScanDevicesDelegate FinishedScanningForDevices)
            : this(false)
        {
            this.FinishedScanningForDevices = FinishedScanningForDevices;
            if (this.SerialPortM != null)
            {
                this.SerialPortM.FinishedScanningForDevices = FinishedScanningForDevices;
            }
        }

        /// <summary>
        /// Any exception from InitializeCoordinator, such as the expired-trial error in OEM mode,
        /// propagates out of the constructor, so no usable instance is returned.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Coordinator(Boolean OEMAPI)
        {
            // Increments the shared counter and copies the result into this instance's ID in one
            // statement; for example, with the counter at 2, both become 3.
            this.CoordinatorID = CoordinatorClassID = CoordinatorClassID + 1;
            this.OEMAPIMode = OEMAPI;
            this.InitializeCoordinator();
        }
        #endregion Constructors

        #region Init

        /// <summary>
        /// The order matters. The trial check comes first, so a rejected start creates no serial
        /// manager or timers. The timers come last, so their callbacks find SerialPortM and the
        /// command queue already built and subscribed.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void InitializeCoordinator()
        {
            if (this.OEMAPIMode)
            {
                SettingsFile.DataNetAPISettings.DataNetSoftwareInfo.StartTrial();
                if (!SettingsFile.DataNetAPISettings.DataNetSoftwareInfo.Valid)
                {
                    throw new Exception("Module trial period expired or suspended. Please activate module.");
                }
            }

            // Byte 1 holds the '$' character, bytes 2 to 4 are zero, and byte 5 holds the ack
            // value.
            this.DataReceived = new Byte[7]; // The OK message response is 7 bytes long
            this.DataReceived[0] = 7;
            this.DataReceived[1] = (Byte)'$';
            this.DataReceived[2] = 0;
            this.DataReceived[3] = 00;
            this.DataReceived[4] = 00;
            this.DataReceived[5] = (Byte)1;    // Ack = 1
            this.DataReceived[6] = 0;// XCRC

            this.TolerableDeviationInSampleTime = new TimeSpan(2, 0, 0);
            this.MinimumSampleTime = new DateTime(2007, 1, 1);
            this.inGetNextCommandInfofunc = false;
            this.inLoadDataFileFunc = false;

            // The serial manager starts in coordinator mode. IsCoordinatorConnected reports this
            // mode until SetDeviceMode(false) switches it to logger mode.
            this.SerialPortM = new SerialPortManager(SerialModeEnum.Coordinator);
            this.SerialPortM.InfoMessageEvent += new SerialPortManager.InfoMessageEventHandler(DispalyInfoMessage);
            // Every byte block the serial manager receives is handed to AnalyzeArrivedData, and
            // link status changes go to ConnectionStatusChanged.
            this.SerialPortM.DataReceivedEvent += new SerialPortManager.DataReceivedEventHandler(AnalyzeArrivedData);
            this.SerialPortM.ConnectionStatusEvent += new SerialPortManager.ConnectionStatusEventHandler(ConnectionStatusChanged);
            this.SerialPortM.FinishedScanningComPortEvent += new SerialPortManager.FinishedScanningComPortEventHandler(FinishedScanningComPort);

            // The queue's offline, progress, lock and alarm-check events are all routed through
            // the private handlers in this class before reaching this class's own public events.
            this.MyDeviceCommandQueueEntitiesList = new DeviceCommandQueueEntitiesList();
            this.MyDeviceCommandQueueEntitiesList.InfoMessageEvent += new DeviceCommandQueueEntitiesList.InfoMessageEventHandler(this.DispalyInfoMessage);
            this.MyDeviceCommandQueueEntitiesList.QueueWasSentEvent += new DeviceCommandQueueEntitiesList.QueueWasSentEventHandler(this.MyDeviceCommandQueueEntitiesList_QueueWasSentEvent);
            this.MyDeviceCommandQueueEntitiesList.UpdateQueueProgressEvent += new DeviceCommandQueueEntitiesList.UpdateQueueProgressEventHandler(this.MyDeviceCommandQueueEntitiesList_UpdateQueueProgressEvent);
            this.MyDeviceCommandQueueEntitiesList.DeviceOfflineEvent += new DeviceCommandQueueEntitiesList.DeviceOfflineEventHandler(this.MyDeviceCommandQueueEntitiesList_DeviceOfflineEvent);
            this.MyDeviceCommandQueueEntitiesList.NetworkLockChangedEvent += new DeviceCommandQueueEntitiesList.NetworkLockChangedEventHandler(this.MyDeviceCommandQueueEntitiesList_NetworkLockChangedEvent);                        
            this.MyDeviceCommandQueueEntitiesList.CheckDownloadedDataForAlarmEvent += new DeviceCommandQueueEntitiesList.CheckDownloadedDataForAlarmEventHandler(this.MyDeviceCommandQueueEntitiesList_CheckDownloadedDataForAlarmEvent);//20200805
            

            // System.Threading.Timer callbacks run on thread-pool threads, so these three
            // callbacks can run at the same time as each other and as the serial manager's event
            // handlers.
            this.NetworkDiscoveryTimer = new Timer(NetworkDiscoveryTimerProcess, null, 0, NetworkDiscoveryTimerInterval);
            this.SendCommandsTimer = new Timer(SendCommandsTimerEventProcessor, null, 0, SendTimerInterval);
            this.CheckConnectionTimer = new Timer(CheckConnectionTimerProcess, null, 0, ConnectivityTimerInterval);

        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetGSMMode(TCPToComDevice TCPIPDevice)
        {
            if (this.SerialPortM != null)
            {
                this.SerialPortM.SetGSMMode(TCPIPDevice);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void AutoDetectConnectedDevice(String PortName, Int32 NumberOfRetries)
        {
            if (this.SerialPortM != null)
            {
                this.SerialPortM.AutoDetectConnectedDevice(PortName, NumberOfRetries);
            }
        }

        public void AutoDetectConnectedDevice(String PortName)
        {
            if (this.SerialPortM != null)
            {
                this.SerialPortM.AutoDetectConnectedDevice(PortName);
            }
        }

        /// <summary>
        /// Scans all serial ports for a receiver (a null port name means every port).
        /// </summary>
        public void AutoDetectConnectedDevice()
        {
            AutoDetectConnectedDevice(null);
        }

        /// <summary>
        /// Stops the serial manager's auto-detect timer, if a serial manager exists.
        /// </summary>
        public void CancelAutoDetectTimer()
        {
            if (this.SerialPortM != null)
            {
                this.SerialPortM.CancelAutoDetectTimer();
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void USBWasConnected(String PortName)
        {
            if ((this.USBConnectedDeviceInfo == null) && (this.SerialPortM != null))
            {
                this.SerialPortM.AutoDetectConnectedDevice(PortName);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void TryToReconnect()
        {
            if (this.SerialPortM != null)
            {
                this.SerialPortM.TryToReconnect();
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void USBWasDisconnected(String PortName)
        {
            // The disconnection log entry is written only when a serial manager exists to be told
            // about the disconnection.
            if (this.SerialPortM != null)
            {
                SettingsFile.WriteToDisconnectionsLog("- Coordinator USBWasDisconnected " + PortName);
                this.SerialPortM.USBWasDisconnected(PortName);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void USBWasDisconnected(TCPToComDevice TCPIPDevice)
        {
            if (this.SerialPortM != null)
            {
                SettingsFile.WriteToDisconnectionsLog("- Coordinator USBWasDisconnected TCPIPDevice");
                this.SerialPortM.USBWasDisconnected(TCPIPDevice);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetDeviceMode(Boolean CoordinatorMode)
        {
            if (this.SerialPortM != null)
            {
                if (CoordinatorMode)
                {
                    this.SerialPortM.SetCommunicationToCoordinator();
                }
                else
                {
                    this.SerialPortM.SetCommunicationToLogger();
                }
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Boolean IsCoordinatorConnected()
        {
            if (this.SerialPortM == null)
            {
                return false;
            }
            else
            {
                return this.SerialPortM.SerialMode == SerialModeEnum.Coordinator;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void MyDeviceCommandQueueEntitiesList_DeviceOfflineEvent(Object sender, DataNetDeviceEventArgs e)
        {
            // Compares by reference against the connected device. A match means the receiver
            // itself went offline; any other device goes to DataNetDeviceIsOffline.
            if (e.DataNetDeviceInfo == this.USBConnectedDeviceInfo)
            {

                RetryToReconnectAfterReceiverDisconnectionCounter++;

                // "?" is used in the log text when no device is connected.
                String LogID = "?";
                if (this.USBConnectedDeviceInfo != null)
                {
                    LogID = this.USBConnectedDeviceInfo.GetLogInfoStampStr();
                }
                // The Coordinator was disconnected
                SettingsFile.WriteToDisconnectionsLog("- MyDeviceCommandQueueEntitiesList_DeviceOfflineEvent (" + RetryToReconnectAfterReceiverDisconnectionCounter.ToString() +
                    ") \n*** Trying to reinitialize comm with " + LogID);

                // Example: the first nine offline reports (counter 1 to 9) each queue a new hello
                // command, and the tenth report (counter 10) gives up and runs the full
                // disconnection handling.
                if (RetryToReconnectAfterReceiverDisconnectionCounter < 10)
                {
                    // A notification mail is sent only when debug printing and both lab-process
                    // settings are all enabled.
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages && SettingsFile.LabProcessDataFilesSaveEveryMinute && SettingsFile.LabProcessDisconnectionEmails)
                    {
                        SettingsFile.BaseSettings.EmailSettings.SendEmail("lab.alerts@mail.example", "DeviceOfflineEvent (" + RetryToReconnectAfterReceiverDisconnectionCounter.ToString() + ") " + LogID, "- MyDeviceCommandQueueEntitiesList_DeviceOfflineEvent *** Trying to reinitialize comm with " + LogID);
                    }

                    // Queues a fresh hello command so that a later pass of the queue tries to
                    // re-establish communication with the receiver.
                    AddCommandToQueue(CreatePCHelloMSGCommand());
                }
                else
                {
                    this.ActOnUSBDeviceDisconnection();
                }
            }
            else
            {
                this.DataNetDeviceIsOffline(e.DataNetDeviceInfo);
            }

        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void MyDeviceCommandQueueEntitiesList_UpdateQueueProgressEvent(Object sender, DataNetDeviceEventArgs e)
        {
            // Re-raises the queue's progress event with this coordinator as the sender, replacing
            // the queue's own sender.
            if (this.UpdateQueueProgressEvent != null)
            {
                this.UpdateQueueProgressEvent.Invoke(this, e);
            }
        }
        #endregion
    }
}
