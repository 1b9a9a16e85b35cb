/*
 * Tracks the data loggers that the communication layer reports and keeps one device object per
 * physical unit in Devices. Attach, detach and scan notifications arrive through Add and Remove,
 * and Create builds a device object that waits in TempDevices. When the device calls
 * SortOutNewDevice back, that method either merges it into an existing entry by serial number or
 * promotes it into Devices and announces it. Nothing reaches the rest of the application until
 * Ready is true, and only the Parent setter makes it true after starting the CommunicationManager.
 * The device list is saved through custom serialization, and Initialize and the device callbacks
 * are wired again after loading.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Threading;
using SoftwareSpace;

using SubTypes = MicroLabAPI.Devices.SubTypes;
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using MicroLabAPI.Devices;
using MicroLabAPI.Communication;
using MicroLabAPI.Settings;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Defintions;

namespace MicroLabAPI
{
    /// <summary>
    /// Device-manager client for these device families; it is serializable, and the DeviceManager
    /// reaches it through the delegates registered in Initialize.
    /// </summary>
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class Coordinator : DeviceManagerClient, ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// Chain of resolvers that map a VID/PID pair to a device class; GetDeviceType asks them in
        /// subscription order and takes the first non-null answer.
        /// </summary>
        public event GetDeviceTypeDelegate GetDeviceTypeEvent;
        /// <summary>
        /// Raised by OpenMultiSetupDialog; it stays empty until a handler is added through
        /// SubscribeToEvent.
        /// </summary>
        public event OpenMultiSetupDialogDelegate OpenMultiSetupDialogEvent;

        /// <summary>
        /// Both locks are static, so Add and Remove, and SortOutNewDevice, are serialized across
        /// every Coordinator instance in the process, not just within one.
        /// </summary>
        static object ProcessingDeviceLock = new object();
        static object SortingOutDeviceLock = new object();

        /// <summary>
        /// Created at most once by WaitTillReady() to poll Ready on a worker thread; it is never
        /// reset, so later calls find it non-null and start no new worker.
        /// </summary>
        private BackgroundWorker WaitForReadyThread = null;

        /// <summary>
        /// Identified devices; each physical unit should appear here once, and SortOutNewDevice
        /// enforces that by checking serial numbers before adding.
        /// </summary>
        public DeviceList<MicroXDevice> Devices = new DeviceList<MicroXDevice>();
        /// <summary>
        /// Devices that Create built but that have not yet been sorted out; SortOutNewDevice or
        /// Remove takes them out.
        /// </summary>
        private DeviceList<MicroXDevice> TempDevices = new DeviceList<MicroXDevice>();
        private object AddRemoveLock = new object();

        public CommunicationManager CommManager;

        /// <summary>
        /// Guards Initialize so the DeviceManager subscriptions are made only once; it stays false
        /// if Initialize throws, so a later call retries.
        /// </summary>
        private bool Initialized = false;
        /// <summary>
        /// Gates the whole pipeline: Add queues requests and ProcessCommandAux spins while this is
        /// false, and only the Parent setter sets it.
        /// </summary>
        private bool Ready = false;

        #region Constructors
        /// <summary>
        /// Leaves Ready false because no Parent is set, so device arrivals are queued until the
        /// Parent property is assigned.
        /// </summary>
        public Coordinator()
        {
            Initialize();
        }

        /// <summary>
        /// Arrivals received before Ready, kept in arrival order so
        /// WaitForReadyThread_RunWorkerCompleted can replay them through Add.
        /// </summary>
        List<IDStruct> IDs = new List<IDStruct>();
        /// <summary>
        /// Holds the three arguments of one deferred Add call.
        /// </summary>
        struct IDStruct
        {
            public string UID;
            public uint VID;
            public uint PID;

            public IDStruct(string UID, uint VID, uint PID)
            {
                this.UID = UID;
                this.VID = VID;
                this.PID = PID;
            }
        }
        /// <summary>
        /// Setting Parent after Initialize starts communication and marks the coordinator Ready.
        /// </summary>
        public Coordinator(Form Parent)
        {
            Initialize();
            this.Parent = Parent;
        }
        #endregion Constructors

        private Form _Parent = null;
        /// <summary>
        /// Reading throws while unset, so anything that touches Parent (Create, StartCommManager)
        /// fails until the setter has run.
        /// </summary>
        public Form Parent
        {
            get
            {
                if (_Parent != null)
                {
                    return _Parent;
                }

                throw new Exception("Parent is null");
            }
            // Allowed only while CommManager is null; a second assignment throws, because the
            // communication manager binds to the form once.
            set
            {
                if (CommManager == null)
                {
                    _Parent = value;
                    StartCommManager();
                    Ready = true;
                }
                else
                {
                    throw new Exception("Object instance has already been initialized with " + _Parent.Name);
                }
            }
        }

        /// <summary>
        /// Order matters: the add and remove callbacks and the scan-finished delegate are attached
        /// before Start, so nothing the manager reports at startup is lost.
        /// </summary>
        private void StartCommManager()
        {
            if (Parent == null)
            {
                throw new Exception("Parent is null");
            }

            CommManager = new CommunicationManager(Parent);
            CommManager.RegisterAddDevice(Add);
            CommManager.RegisterRemoveDevice(Remove);
            // FinishedScanningForDevices must already hold the DeviceManager delegate fetched in
            // Initialize, or the COM layer gets a null callback.
            CommManager.COM.FinishedScanningForDevices = this.FinishedScanningForDevices;
            SettingsFile.BaseSettings.ScanFor0xEA60Event += CommManager.COM.FinishedScanningForDataNet;
            SettingsFile.BaseSettings.DeviceDisconnectedEvent += CommManager.COM.Remove;
            SettingsFile.BaseSettings.DeviceConnectedEvent += CommManager.COM.Connect;
            CommManager.Start();
        }

        /// <summary>
        /// Registers this coordinator with the DeviceManager in both directions and installs the
        /// device-type resolvers; constructors and OnDeserialization call it, and a failure is only
        /// logged.
        /// </summary>
        private void Initialize()
        {
            if (Initialized)
            {
                return;
            }
            try
            {
                RunBSCheck();
                var DeviceManager = DataNetBase.Settings.SettingsFile.DeviceManager;

#pragma warning disable CS0420
                // Subscribe called without a handler returns the DeviceManager's delegate for that
                // subscription, which this class later calls for outgoing notifications; the calls
                // with a handler register this class's own methods.
                FinishedScanningForDevices = (DoneScanDevicesDelegate)DeviceManager.Subscribe(DeviceManager.SubscriptionType.FinishedScanningForDevices);
                DeviceManager.Subscribe(new GetDevicesDelegate(GetEnumerable), DeviceManager.SubscriptionType.GetDevices);
                DeviceManager.Subscribe(new GetDeviceListDelegate(GetDeviceList), DeviceManager.SubscriptionType.GetDeviceList);
                DeviceManager.Subscribe(new GenericDeviceMethodDelegate(AddDevice), DeviceManager.SubscriptionType.AddDevice);
                DeviceManager.Subscribe(new GenericDeviceMethodDelegate(RemoveDevice), DeviceManager.SubscriptionType.RemoveDevice);
                DeviceManager.Subscribe(new OpenMultiSetupDialogDelegate(OpenMultiSetupDialog), DeviceManager.SubscriptionType.OpenMultiSetupDialog);
                DeviceManager.Subscribe(new ScanForDevicesDelegate(ScanForDevices), DeviceManager.SubscriptionType.ScanForDevices);
                DeviceManager.Subscribe(new ScanSubscribedModulesDelegate(GetSoftwareInfo), DeviceManager.SubscriptionType.GetSoftwareInfo);
                DeviceManager.Subscribe(new GetTreeViewImagesDelegate(GetTreeViewImages), DeviceManager.SubscriptionType.GetTreeViewImages);
                DeviceManager.Subscribe(new LoadDebugViewDelegate(LoadDebugView), DeviceManager.SubscriptionType.LoadDebugView);
                // AddDevice and RemoveDevice appear twice: once to register this class as a
                // handler and once to fetch the broadcast delegate that NotifyDeviceAdded and
                // NotifyDeviceRemoved invoke.
                NotifyDeviceAdded = (GenericDeviceMethodDelegate)DeviceManager.Subscribe(DeviceManager.SubscriptionType.AddDevice);
                NotifyDeviceRemoved = (GenericDeviceMethodDelegate)DeviceManager.Subscribe(DeviceManager.SubscriptionType.RemoveDevice);
                UpdateToolTip = (GenericDeviceMethodDelegate)DeviceManager.Subscribe(DeviceManager.SubscriptionType.UpdateToolTip);
                SendReportByEMail = (SendReportByEmailDelegate)DeviceManager.Subscribe(DeviceManager.SubscriptionType.SendReportByEMail);
                ReportDevice = (ReportDeviceDelegate)DeviceManager.Subscribe(DeviceManager.SubscriptionType.ReportDevice);
                CheckDownloadedDataForAlarm = (CheckDownloadedDataForAlarmEventHandler)DeviceManager.Subscribe(DeviceManager.SubscriptionType.CheckDownloadedDataForAlarm);
                SensorAlarmStatusChanged = (SensorAlarmStatusChangedEventHandler)DeviceManager.Subscribe(DeviceManager.SubscriptionType.SensorAlarmStatusChanged);
                DeviceAlarmStatusChanged = (DeviceAlarmStatusChangedEventHandler)DeviceManager.Subscribe(DeviceManager.SubscriptionType.DeviceAlarmStatusChanged);
                // The static hook lets device classes add resolvers through this instance; each
                // Coordinator that initializes replaces the previous one.
                MicroXDevice.SubscribeToEvent = new SubscribeToEventDelegate(SubscribeToEvent);
                // Subscription order sets resolver priority in GetDeviceType, so for a pair that
                // several resolvers claim, MicroLog wins over MicroLite II, which wins over
                // MicroLite I.
                SubscribeToEvent(new GetDeviceTypeDelegate(MicroLogDevice.GetDeviceType));
                SubscribeToEvent(new GetDeviceTypeDelegate(MicroLiteIIDevice.GetDeviceType));
                SubscribeToEvent(new GetDeviceTypeDelegate(MicroLiteIDevice.GetDeviceType));
                // PicoLite resolvers exist only when the setting is on; with it off, PicoLite IDs
                // reach no resolver and GetDeviceType throws for them.
                if (SettingsFile.BaseSettings.PicoLiteEnabled)
                {
                    SubscribeToEvent(new GetDeviceTypeDelegate(PicoLiteDevice.GetDeviceType));
                    SubscribeToEvent(new GetDeviceTypeDelegate(PicoLiteIIDevice.GetDeviceType));
                }
                // Lets the shared search mechanism query this coordinator's devices through
                // SearchFor.
                SettingsFile.BaseSettings.SearchMechanism.SubscribeClient(this.SearchFor);

                Initialized = true;
            }
            catch (Exception e)
            {
                // The error is swallowed here, so a constructor never fails on a subscription
                // problem; Initialized stays false instead.
                MicroXDevice.WriteToLog("ERROR Initialize - " + e.Message);
            }
        }

        private void RunBSCheck()
        {
        }

        #region Event Handling
        private void SubscribeToEvent(System.Delegate method)
        {
            SubscribeToEvent(method, true);
        }
        /// <summary>
        /// Chooses the event by the delegate's exact runtime type; subscribe false detaches it, and
        /// any other delegate type throws.
        /// </summary>
        public void SubscribeToEvent(System.Delegate method, bool subscribe)
        {
            if (method.GetType() == typeof(GetDeviceTypeDelegate))
            {
                if (!subscribe)
                    GetDeviceTypeEvent -= (GetDeviceTypeDelegate)method;
                else
                    GetDeviceTypeEvent += (GetDeviceTypeDelegate)method;
            }
            else if (method.GetType() == typeof(OpenMultiSetupDialogDelegate))
            {
                if (!subscribe)
                    OpenMultiSetupDialogEvent -= (OpenMultiSetupDialogDelegate)method;
                else
                    OpenMultiSetupDialogEvent += (OpenMultiSetupDialogDelegate)method;
            }
            else
                throw new Exception("Invalid Method: " + method.GetType()?.ToString());
        }

        #endregion Event Handling

        public void Shutdown()
        {
        }

        /// <summary>
        /// Does nothing until StartCommManager has created the manager and its COM layer.
        /// </summary>
        public void InitializeAPI()
        {
            if (CommManager != null && CommManager.COM != null)
                CommManager.COM.TryConnect();
        }

        /// <summary>
        /// The hex strings are only for the error text, for example VID 4660 and PID 43981 give
        /// "Invalid Device ID: 1234, ABCD".
        /// </summary>
        public Type GetDeviceType(uint VID, uint PID)
        {
            string VIDs = VID.ToString("X");
            string PIDs = PID.ToString("X");
            // Each resolver is called in turn and the loop stops at the first one that recognizes
            // the pair.
            foreach (GetDeviceTypeDelegate invocation in GetDeviceTypeEvent.GetInvocationList())
            {
                Type returnType = invocation(VID, PID);
                if (returnType != null)
                {
                    return returnType;
                }
            }
            // Reached when every resolver returned null; inside Add the exception is caught and
            // logged, so the device is ignored.
            throw new Exception("Invalid Device ID: " + VIDs + ", " + PIDs);
        }

        /// <summary>
        /// Matches either the live connection UID or the serial-number string, so a Wi-Fi unit can
        /// be found before its UID is assigned; the first match is returned, and null if none
        /// matches.
        /// </summary>
        private MicroXDevice GetDeviceByUID(string UID)
        {
            foreach (MicroXDevice Device in Devices)
            {
                if (Device.UID == UID || Device.SerialNumberString == UID)
                {
                    return Device;
                }
            }
            return null;
        }

        /// <summary>
        /// Entry point the CommunicationManager calls for each attached device; it handles a
        /// reconnect of a kept device, a Wi-Fi MicroAir, or a new unit.
        /// </summary>
        public void Add(string UID, uint VID, uint PID)
        {
            // Shares its lock with Remove, so an attach and a detach for the same UID can never
            // interleave.
            lock (ProcessingDeviceLock)
            {
                // Before Ready the request is stored for replay and nothing else happens now.
                if (WaitTillReady(UID, VID, PID))
                {
                    return;
                }
                try
                {
                    // A device marked DoNotDispose keeps its UID through Remove, so on reconnect
                    // it is rebound in place instead of being created again.
                    if (Devices.Contains(UID) && Devices[UID].DoNotDispose)
                    {
                        Devices[UID].SetDevice(UID);
                        Devices[UID].OnDeviceReconnect();
                    }
                    else if (SubTypes.MicroAir.IsMicroAirWifi(VID, PID))
                    {
                        // A Wi-Fi MicroAir is handled only if a device with this UID or serial
                        // number is already listed; otherwise the branch does nothing.
                        var device = GetDeviceByUID(UID);
                        if (device != null)
                        {
                            var MicroAirMEA = (SubTypes.MicroAir)device;
                            // MicroAirInitiated stops a second Wi-Fi announcement from creating a
                            // duplicate device object.
                            if (MicroAirMEA.MicroAirInitiated)
                            {
                                MicroXDevice.WriteToLog($"Coordinator Add MicroAir already initiated ID: {MicroAirMEA.DeviceObjectID.ToString()}");
                                MicroXDevice.WriteToLogFile($"Coordinator Add MicroAir already initiated ID: {MicroAirMEA.DeviceObjectID.ToString()}");
                                return;
                            }
                            // An empty UID, as Remove leaves behind, is replaced by the serial
                            // number so later UID lookups still find the entry.
                            if (device.UID=="")
                            {
                                device.UID = device.SerialNumberString;
                            }
                            MicroXDevice.WriteToLog($"Coordinator Add MicroAir call create");
                            MicroXDevice.WriteToLogFile($"Coordinator Add MicroAir call create");
                            var iDevice = Create(UID, VID, PID);
                            iDevice.CurrentConnectionType = MicroXDevice.ConnectionTypeEnum.WiFi;
                            MicroAirMEA.MicroAirInitiated = true;
                            // The new object waits in TempDevices like any other until
                            // SortOutNewDevice reconciles it with the existing MicroAir.
                            TempDevices.Add(iDevice);
                        }
                    }
                    else
                    {
                        // Create can return null when registration fails, and that null goes into
                        // TempDevices as well.
                        TempDevices.Add(Create(UID, VID, PID));
                    }
                }
                catch (Exception e)
                {
                    MicroXDevice.WriteToLog("ERROR Add - " + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when the call was deferred, which tells Add to stop; it returns false once
        /// Ready is set.
        /// </summary>
        private bool WaitTillReady(string UID, uint VID, uint PID)
        {
            if (Ready)
            {
                return false;
            }
            IDs.Add(new IDStruct(UID, VID, PID));
            // With no worker this starts one; an existing worker is reused, so the queued IDs are
            // replayed when it completes.
            if (WaitForReadyThread == null || WaitForReadyThread.IsBusy)
            {
                WaitTillReady();
            }
            return true;
        }

        /// <summary>
        /// Starts a one-off BackgroundWorker that waits for Ready off the calling thread, so device
        /// callbacks are not blocked.
        /// </summary>
        private void WaitTillReady()
        {
            if (WaitForReadyThread != null)
            {
                return;
            }
            WaitForReadyThread = new BackgroundWorker();
            WaitForReadyThread.DoWork += WaitForReadyThread_DoWork;
            WaitForReadyThread.RunWorkerCompleted += WaitForReadyThread_RunWorkerCompleted;
            WaitForReadyThread.RunWorkerAsync();
        }
        /// <summary>
        /// Runs once Ready is true, so each replayed Add now goes past WaitTillReady and is
        /// processed normally.
        /// </summary>
        private void WaitForReadyThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            foreach (IDStruct ID in IDs)
            {
                Add(ID.UID, ID.VID, ID.PID);
            }
        }
        /// <summary>
        /// Checks Ready every 300 ms; the worker ends only after the Parent setter has run.
        /// </summary>
        private void WaitForReadyThread_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!Ready)
            {
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Builds a device object for an attach event and starts its status query; the object
        /// reports back through the SortOutNewDevice delegate given to it.
        /// </summary>
        public MicroXDevice Create(string UID, uint VID, uint PID)
        {
            Software Software = null;
            Type DeviceType;

            // Wi-Fi MicroAir units skip type resolution and registration checks and get the
            // MicroLog (HID) attach method.
            if (SubTypes.MicroAir.IsMicroAirWifi(VID, PID))
            {
                Software = SettingsFile.MicroLabAPISettings.MicroLabSoftwareInfo;
                // SetDeviceMethodForType reads CommManager, so Create needs StartCommManager to
                // have run first.
                SetDeviceDelegate SetDeviceMethod = SetDeviceMethodForType(MicroLogDevice.Type);
                SubTypes.MicroAir MicroAirMEA = new SubTypes.MicroAir(UID, SetDeviceMethod, this);

                MicroAirMEA.CurrentConnectionType = MicroXDevice.ConnectionTypeEnum.WiFi;
                MicroAirMEA.SortOutNewDevice = new SortOutNewDeviceDelegate(SortOutNewDevice);
                MicroAirMEA.CheckDownloadedDataForAlarm = new CheckDownloadedDataForAlarmEventHandler(CheckDownloadedDataForAlarm);
                MicroAirMEA.SensorAlarmStatusChanged = new SensorAlarmStatusChangedEventHandler(SensorAlarmStatusChanged);
                MicroAirMEA.DeviceAlarmStatusChanged = new DeviceAlarmStatusChangedEventHandler(DeviceAlarmStatusChanged);
                MicroAirMEA.IdentificationStage = IdentificationStages.NewDeviceFound;
                MicroAirMEA.SetDeviceSensors();
                MicroAirMEA.ParentForm = this.Parent;

                // Links the device to the TCP client that the Wi-Fi server already holds for its
                // serial number; when none is found the device is still returned, and only an
                // error is logged.
                TcpClientHandler clientPort = WiFiServer.gWiFiServer.FindClientHandler(MicroAirMEA.SerialNumber);

                if (clientPort != null)
                {
                    clientPort.ParentDevice = MicroAirMEA;
                    clientPort.ParentDevice.OnConnected();
                }
                else
                    MicroXDevice.WriteToLog("Error creating MicroAir device " + MicroAirMEA.UID.ToString());

                MicroXDevice.WriteToLog("Found new MicroAir device " + MicroAirMEA.UID.ToString());

                // The status request starts identification; SortOutNewDevice is the callback
                // handed to the device for that stage.
                MicroAirMEA.GetStatus();

                return MicroAirMEA;
            }


            // Throws for an unknown VID/PID pair, and Add's catch logs it.
            DeviceType = GetDeviceType(VID, PID);

            // Chooses the Software record whose registration gates creation, one per device
            // family.
            if (DeviceType == MicroLogDevice.Type)
            {
                Software = SettingsFile.MicroLabAPISettings.MicroLabSoftwareInfo;
            } 
            else if (DeviceType == MicroLiteIDevice.Type || DeviceType == MicroLiteIIDevice.Type)
            {
                Software = SettingsFile.MicroLabAPISettings.MicroLiteSoftwareInfo;
            }
            else if (SettingsFile.BaseSettings.PicoLiteEnabled)
            {
                if (DeviceType == PicoLiteDevice.Type || DeviceType == PicoLiteIIDevice.Type)
                {
                    Software = SettingsFile.MicroLabAPISettings.PicoLiteSoftwareInfo;
                }
            }
            else
            {
                throw new Exception("No precedent set for type " + DeviceType.ToString());
            }
            // A failed registration check returns null, so unregistered families are never built.
            if (Validation.CheckRegistration(Software))
            {
                SetDeviceDelegate SetDeviceMethod = SetDeviceMethodForType(DeviceType);
                // Each device class is built through Activator, so it needs a public constructor
                // taking (string UID, SetDeviceDelegate, Coordinator) in that order.
                var newDevice = Activator.CreateInstance(DeviceType, new object[] { UID, SetDeviceMethod, this }) as MicroXDevice;

                // These callbacks tie the device back to this coordinator; SortOutNewDevice is how
                // it gets out of TempDevices.
                newDevice.SortOutNewDevice = new SortOutNewDeviceDelegate(SortOutNewDevice);
                newDevice.CheckDownloadedDataForAlarm = new CheckDownloadedDataForAlarmEventHandler(CheckDownloadedDataForAlarm);
                newDevice.SensorAlarmStatusChanged = new SensorAlarmStatusChangedEventHandler(SensorAlarmStatusChanged);
                newDevice.DeviceAlarmStatusChanged = new DeviceAlarmStatusChangedEventHandler(DeviceAlarmStatusChanged);
                newDevice.IdentificationStage = IdentificationStages.NewDeviceFound;
                newDevice.SetDeviceSensors();
                newDevice.ParentForm = this.Parent;


                MicroXDevice.WriteToLog("+ Found new device " + newDevice.UID.ToString());
                MicroXDevice.WriteToLogFile("+ Found new device " + newDevice.UID.ToString());
                // As in the Wi-Fi branch, the status request begins identification before the
                // object is returned.
                newDevice.GetStatus();
                return newDevice;
            }
            // Reached only when registration failed.
            return null;
        }

        /// <summary>
        /// Same as the UID overload, but the caller picks the class directly and the device is
        /// built with the fixed UID "Mobile" instead of a connection ID.
        /// </summary>
        public MicroXDevice Create(Type type)
        {
            Software Software = null;
            if (type == MicroLogDevice.Type)
            {
                Software = SettingsFile.MicroLabAPISettings.MicroLabSoftwareInfo;
            }
            else if (type == MicroLiteIDevice.Type || type == MicroLiteIIDevice.Type)
            {
                Software = SettingsFile.MicroLabAPISettings.MicroLiteSoftwareInfo;
            }
            else if (SettingsFile.BaseSettings.PicoLiteEnabled)
            {
                if (type == PicoLiteDevice.Type || type == PicoLiteIIDevice.Type)
                {
                    Software = SettingsFile.MicroLabAPISettings.PicoLiteSoftwareInfo;
                }
            }
            else
            {
                throw new Exception("No precedent set for type " + type.ToString());
            }
            if (Validation.CheckRegistration(Software))
            {
                SetDeviceDelegate SetDeviceMethod = SetDeviceMethodForType(type);
                // "Mobile" goes to the constructor in place of a real connection UID.
                var newDevice = Activator.CreateInstance(type, new object[] { "Mobile", SetDeviceMethod, this }) as MicroXDevice;

                newDevice.SortOutNewDevice = new SortOutNewDeviceDelegate(SortOutNewDevice);
                newDevice.CheckDownloadedDataForAlarm = new CheckDownloadedDataForAlarmEventHandler(CheckDownloadedDataForAlarm);
                newDevice.SensorAlarmStatusChanged = new SensorAlarmStatusChangedEventHandler(SensorAlarmStatusChanged);
                newDevice.DeviceAlarmStatusChanged = new DeviceAlarmStatusChangedEventHandler(DeviceAlarmStatusChanged);
                newDevice.IdentificationStage = IdentificationStages.NewDeviceFound;
                newDevice.SetDeviceSensors();
                newDevice.ParentForm = this.Parent;

                MicroXDevice.WriteToLog("+ Found new device " + newDevice.UID.ToString());
                MicroXDevice.WriteToLogFile("+ Found new device " + newDevice.UID.ToString());
                newDevice.GetStatus();
                return newDevice;
            }
            return null;
        }

        /// <summary>
        /// Reconciles a device with Devices by serial number, so each unit keeps one long-lived
        /// object across reconnects and connection types.
        /// </summary>
        public void SortOutNewDevice(MicroXDevice deviceInfo)
        {
            MicroXDevice.WriteToLog("Sorting out new device " + deviceInfo.UID + ": [ " + deviceInfo.ToString() + " ]");
            lock (SortingOutDeviceLock)
            {
                MicroXDevice existingDevice = null;
                // Removes the object from TempDevices first, so it is not kept as pending whether
                // it is merged, discarded or promoted.
                if (TempDevices.Contains(deviceInfo))
                {
                    TempDevices.Remove(deviceInfo);
                }
                // FindDevices is given the serial number here but a UID in Remove.
                MicroXDevice[] existingDevices = Devices.FindDevices(deviceInfo.SerialNumber);
                if (existingDevices.Count() > 0)
                {
                    foreach (MicroXDevice eDevice in existingDevices)
                    {
                        // Only entries of the same device type count; a different type with the
                        // same serial number is ignored.
                        if (eDevice.ClassTypeToDeviceType() == deviceInfo.DeviceType)
                        {
                            // An offline entry is reused at once: the loop stops and the new
                            // connection is merged into it below.
                            if (eDevice.Offline)
                            {
                                existingDevice = eDevice;
                                break;
                            }

                            bool iDispose = true;
                            // An online MicroAir is reused too: an active Wi-Fi link is closed and
                            // the unit is switched to USB, so the newly attached device takes over
                            // the object.
                            if (eDevice is SubTypes.MicroAir)
                            {
                                SubTypes.MicroAir wifiDevice = (SubTypes.MicroAir)eDevice;
                                // The discarded cast throws if the incoming device is not a
                                // MicroLogDevice.
                                _ = (MicroLogDevice)deviceInfo;
                                // When the unit is on Wi-Fi its TCP link is closed before the mode
                                // changes to USB, so it is not left with two active connections.
                                if (!wifiDevice.Offline && wifiDevice.CurrentConnectionType == MicroXDevice.ConnectionTypeEnum.WiFi)
                                {
                                    wifiDevice.CloseWifiConnection();
                                    wifiDevice.CurrentConnectionType = MicroXDevice.ConnectionTypeEnum.USB;
                                }
                                existingDevice = wifiDevice;
                                iDispose = false;
                            }
                            // Any other same-type duplicate that is online means the unit is
                            // already handled, so the new object is removed and the attempt is
                            // logged on the existing device.
                            if (iDispose)
                            {
                                deviceInfo.Remove();
                                eDevice.Log("A device by that serial number already exists");
                                return;
                            }
                        }
                    }
                }
                // Reconnect path: the new data and attach method are merged into the kept object,
                // which is announced again and reported as reconnected.
                if (existingDevice != null)
                {
                    // An existing entry that is online over Wi-Fi is left as it is.
                    if (!existingDevice.Offline && existingDevice.CurrentConnectionType == MicroXDevice.ConnectionTypeEnum.WiFi)
                    {
                        return;
                    }
                    // The attach method follows the kept object's class, not the new device's.
                    SetDeviceDelegate SetDeviceMethod = SetDeviceMethodForType(existingDevice.GetType());
                    existingDevice.Assimilate(deviceInfo, SetDeviceMethod, this);
                    AddToMapView(existingDevice);
                    fireOnDeviceReconnectedEvent(existingDevice);
                    return;
                }
                // CastToSubDeviceType can return a more specific object; a null result drops the
                // device altogether.
                MicroXDevice MDevice = deviceInfo.CastToSubDeviceType();
                // The first MicroAir seen over USB starts the Wi-Fi server when it is enabled in
                // the settings.
                if (MDevice is SubTypes.MicroAir && SettingsFile.WifiServerEnabled)
                {
                    CommunicationManager.WifiDevicesServer.StartWifiServerAsync();
                }
                if (MDevice != null)
                {
                    // A new subtype object takes over the identified device's data; when no
                    // subtype applies, the device is identified here by downloading everything and
                    // setting its stage.
                    if (MDevice != deviceInfo)
                    {
                        SetDeviceDelegate SetDeviceMethod = SetDeviceMethodForType(MDevice.GetType());
                        MDevice.Assimilate(deviceInfo, SetDeviceMethod, this);
                    }
                    else
                    {
                        MDevice.DownloadAll();
                        MDevice.IdentificationStage = IdentificationStages.Identified;
                    }
                    AddToMapView(MDevice);
                    // It is announced before it goes into Devices, so the announcement may run
                    // before other code can find it there.
                    Devices.Add(MDevice);
                }
                else
                {
                    // Unrecognized devices are dropped after being taken out of TempDevices, so
                    // nothing tracks them.
                    return;
                }
            }
        }

        /// <summary>
        /// Announces a device to the DeviceManager through ProcessCommand, which blocks until
        /// Ready.
        /// </summary>
        public void AddToMapView(MicroXDevice deviceInfo)
        {
            CommandStruct Command = new CommandStruct();
            // AddDeviceAux is found by its name string, so renaming it makes this lookup fail.
            System.Reflection.MethodInfo addDevM = typeof(Coordinator).GetMethod("AddDeviceAux", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Command.RunAux = (GenericDeviceMethodDelegate)Delegate.CreateDelegate(typeof(GenericDeviceMethodDelegate), this, addDevM);
            Command.Device = deviceInfo;
            ProcessCommand(Command);
        }

        private void AddDeviceAux(GenericDevice deviceInfo)
        {
            NotifyDeviceAdded(deviceInfo);
        }

        /// <summary>
        /// Callback given to each device through InitializeApoptosis; only devices with serial
        /// number 0 are removed and announced as removed.
        /// </summary>
        public void RemoveOfflineDevice(MicroXDevice Device)
        {
            MicroXDevice[] existingDevices = Devices.FindDevices(Device.UID);
            if (existingDevices.Count() > 0)
            {
                MicroXDevice.WriteToLogFile("RemoveOfflineDevice Devices count" + Devices.Count().ToString());
                // A zero serial number marks a device that was never identified; identified
                // devices stay listed even when offline.
                if (Device.SerialNumber == 0)
                {
                    Devices.Remove(Device);
                    NotifyDeviceRemoved(Device);
                }
            }
        }

        /// <summary>
        /// Called by the CommunicationManager when a connection goes away; listed devices are
        /// marked offline but kept, and pending ones are discarded.
        /// </summary>
        public void Remove(string UID)
        {
            // The lock shared with Add keeps an attach from running halfway through a detach.
            lock (ProcessingDeviceLock)
            {
                try
                {
                    MicroXDevice[] existingDevices = Devices.FindDevices(UID);
                    if (existingDevices.Count() > 0)
                    {
                        foreach (MicroXDevice Device in existingDevices)
                        {
                            // Predispose runs for every match, including DoNotDispose devices that
                            // are otherwise left connected so Add can rebind them.
                            Device.Predispose();
                            // DoNotDispose devices keep their UID and state, which is what lets
                            // Add's Contains(UID) branch bring them back.
                            if (!Device.DoNotDispose)
                            {
                                try
                                {
                                    Device.Close();
                                }
                                catch (Exception e)
                                {
                                    Device.Log(e.Message);
                                }
                                finally
                                {
                                    Device.Offline = true;
                                    Device.UpdateImage();
                                    // A device that never got a serial number cannot be matched on
                                    // reconnect, so it is removed instead of being kept offline.
                                    if (Device.SerialNumber == 0)
                                    {
                                        Device.Remove();
                                    }
                                    // Clearing the UID keeps a later device on the same port from
                                    // matching this offline entry; SortOutNewDevice finds it again
                                    // by serial number.
                                    Device.UID = string.Empty;
                                }
                            }
                        }
                    }

                    // A UID still in TempDevices means identification had not finished; that
                    // object is closed and discarded.
                    existingDevices = TempDevices.FindDevices(UID);
                    if (existingDevices.Count() > 0)
                    {
                        foreach (MicroXDevice Device in existingDevices)
                        {
                            MicroXDevice.WriteToLog("Device [UID: " + UID + "] wasn't found on remove");
                            Device.Close();
                            TempDevices.Remove(Device);
                        }
                    }
                }
                catch (Exception e)
                {
                    MicroXDevice.WriteToLog("Device [UID: " + UID + "] failed on remove: " + e.Message + "\r\n" + e.StackTrace);
                }
            }
        }

        private void RemoveDeviceAux(GenericDevice deviceInfo)
        {
            NotifyDeviceRemoved(deviceInfo);
        }

        /// <summary>
        /// Runs the command at once on the calling thread, blocking until Ready.
        /// </summary>
        private void ProcessCommand(CommandStruct Command)
        {
            ProcessCommandAux((object)Command);
        }

        /// <summary>
        /// Pairs a device with the delegate to call on it; AddToMapView fills both fields before
        /// ProcessCommand runs it.
        /// </summary>
        private struct CommandStruct
        {
            public MicroXDevice Device;
            public GenericDeviceMethodDelegate RunAux;

            public void Run()
            {
                RunAux(Device);
            }
        }

        /// <summary>
        /// Takes an object and casts it back to CommandStruct; a failure in the wait or the command
        /// is logged, not thrown.
        /// </summary>
        private void ProcessCommandAux(object oCommand)
        {
            try
            {
                CommandStruct Command = (CommandStruct)oCommand;
                // Pumps the Windows message queue every 600 ms while waiting so the UI thread
                // keeps running even if this is called on it.
                while (!Ready)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(600);
                }
                Command.Run();
            }
            catch (Exception e)
            {
                MicroXDevice.WriteToLog("ERROR ProcessCommandAux - " + e.Message);
            }
        }

        /// <summary>
        /// Chooses which transport binds a device object to its connection: HID for types that
        /// Utilities.OfType matches against MicroLogDevice, COM for MicroLiteIDevice exactly.
        /// </summary>
        private SetDeviceDelegate SetDeviceMethodForType(Type type)
        {
            if (Utilities.OfType(type, typeof(MicroLogDevice)))
            {
                return CommManager.HID.HIDManager.AttachDeviceReference;
            }
            else if (type == typeof(MicroLiteIDevice))
            {
                // MicroLiteIDevice is compared exactly, so a class derived from it is not matched
                // here.
                return new SetDeviceDelegate(CommManager.COM.AttachDeviceReference);
            }
            else
            {
                // Any other type throws, which inside Add's call to Create is caught and logged.
                throw new Exception("Type <" + type.ToString() + " not recognized");
            }
        }

        /// <summary>
        /// Records the last firmware version per serial number, overwriting an earlier entry for
        /// the same unit.
        /// </summary>
        public void LogFirmwareUpdate(MicroXDevice device)
        {
            if (updatedDeviceList.ContainsKey(device.SerialNumberString))
            {
                updatedDeviceList[device.SerialNumberString] = device.ShortenedFirmwareVersion;
                return;
            }
            updatedDeviceList.Add(device.SerialNumberString, device.ShortenedFirmwareVersion);
        }
        /// <summary>
        /// True only when this unit has a recorded update and that version is below its threshold,
        /// for example a recorded 1.2 against a threshold of 1.5 gives true, while a unit with no
        /// entry gives false.
        /// </summary>
        public bool RequiresCalibrationReset(MicroXDevice device)
        {
            Version currentVersion;

            var updatedDevice = updatedDeviceList.TryGetValue(device.SerialNumberString, out currentVersion);

            return (updatedDevice && currentVersion < device.ThresholdOldestFW);
        }
        public void RemoveFirmwareUpdateEntry(MicroXDevice device)
        {
            if (updatedDeviceList.ContainsKey(device.SerialNumberString))
            {
                updatedDeviceList.Remove(device.SerialNumberString);
            }
        }

        /// <summary>
        /// Keyed by SerialNumberString; it is not part of the saved data, so entries last only for
        /// this session.
        /// </summary>
        public Dictionary<string, Version> updatedDeviceList = new Dictionary<string, Version>();

        #region DeviceManagerFuncDelegates
        /// <summary>
        /// DeviceManager callback; non-MicroX devices are ignored, and MicroX devices get the
        /// offline-removal callback before being listed.
        /// </summary>
        public override void AddDevice(GenericDevice deviceInfo)
        {
            if (deviceInfo is MicroXDevice)
            {
                ((MicroXDevice)deviceInfo).InitializeApoptosis(RemoveOfflineDevice);
                Devices.Add((MicroXDevice)deviceInfo);
            }
        }

        /// <summary>
        /// Only BT06 devices are removed through this path, and the settings are saved afterward so
        /// the removal lasts.
        /// </summary>
        public override void RemoveDevice(GenericDevice deviceInfo)
        {
            if (deviceInfo is BT06Device)
            {
                deviceInfo.Log("RemoveDevice:" + deviceInfo.SerialNumberString + Devices.Count().ToString());
                Devices.Remove((MicroXDevice)deviceInfo);
                deviceInfo.Log("RemoveDevice after:" + deviceInfo.SerialNumberString + Devices.Count().ToString());
                SettingsFile.BaseSettings.SaveSettings();
            }
        }

        /// <summary>
        /// Returns a generic-device view of the current list for the DeviceManager.
        /// </summary>
        public override DeviceList<GenericDevice> GetDeviceList()
        {
            return Devices.ToGenericDevice();
        }

        /// <summary>
        /// Forwards to subscribers if any; with none, nothing happens.
        /// </summary>
        public override void OpenMultiSetupDialog(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice)
        {
            if (OpenMultiSetupDialogEvent != null)
                OpenMultiSetupDialogEvent(DeviceInfoList, ClickedDevice);
        }

        /// <summary>
        /// Starts a transport scan, then goes over known devices: it reconnects BT06 units,
        /// refreshes ready wired units, and starts the Wi-Fi server when a MicroAir is listed.
        /// </summary>
        protected override void ScanForDevices()
        {
            try
            {
                // FinishedScanningForDevices is the DeviceManager delegate fetched in Initialize,
                // passed on for the scan to report completion.
                CommManager.ScanForDevices(FinishedScanningForDevices);

                int ActiveCount = 0;
                bool ScanForWifi = false;

                // The loop goes straight over Devices, so it runs on a list that Add and Remove
                // may change under their own lock.
                foreach (MicroXDevice item in Devices)
                {
                    if (item.DeviceType == DeviceTypes.Enums.MicroAir)
                    {
                        ScanForWifi = true;
                    }
                    // BT06 units are registered with the BLE manager on every scan, whether or not
                    // they will be connected now.
                    if (item.DeviceType == DeviceTypes.Enums.BT06)
                    {
                        var BT06Device = (BT06Device)item;
                        //BT06 item bluetooth state check.
                        CommunicationManager.BLEManager.RegisterBluetoothDevice(BT06Device);
                        // Units already connecting are skipped so a scan does not start a second
                        // connection attempt.
                        if (!BT06Device.InConnecting)
                        {
                            // Determine active status
                            BT06Device.SetCoordinator(this);
                            BT06Device.ParentForm = Parent;
                            // Only devices marked active are connected, and at most
                            // BLEManager.MAX_ACTIVE_DEVICES per scan in list order; once that many
                            // have started, later active units wait for a later scan.
                            if (BT06Device.ActiveDevice && (ActiveCount < BLEManager.MAX_ACTIVE_DEVICES))
                            {
                                // Connect only active
                                MicroXDevice.WriteToLogFile("ScanForDevices connect BT06:" + BT06Device.Comment);
                                BT06Device.StartConnectEvent();
                                // Pauses 2 s between BT06 connects while still pumping UI
                                // messages, so connects happen one after another.
                                WaitHere(2000);
                                MicroXDevice.WriteToLogFile("ScanForDevices connect BT06 after wait:" + BT06Device.Comment);
                                ActiveCount += 1;
                            }
                        }
                    }
                    else
                    {
                        // Non-BT06 devices are only asked for status, and only when they report
                        // Ready.
                        if (item.Ready)
                        {
                            // Leave these decendants for last because they are not autonomous
                            item.GetStatus();
                        }
                    }
                }
                // Started after the loop so any MicroAir in the list brings up the server only
                // once per scan.
                if (ScanForWifi && SettingsFile.WifiServerEnabled)
                {
                    CommunicationManager.WifiDevicesServer.StartWifiServerAsync();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Waits but allows to process events - No asynchrony is required
        /// </summary>
        /// <param name="msecs"></param>
        private void WaitHere(int msecs)
        {
            // A busy loop against the wall clock that calls DoEvents each pass, so it uses CPU for
            // the whole wait.
            DateTime limit = DateTime.Now.AddMilliseconds(msecs);
            while (DateTime.Now < limit)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        #endregion DeviceManagerFuncDelegates

        /// <summary>
        /// The family list depends on the PicoLite setting: four records with it on, including
        /// BluLite, and two with it off.
        /// </summary>
        public override Software[] GetSoftwareInfo()
        {
            if (SettingsFile.BaseSettings.PicoLiteEnabled)
            {
                return new Software[] {
                    SettingsFile.MicroLabAPISettings.MicroLabSoftwareInfo,
                    SettingsFile.MicroLabAPISettings.MicroLiteSoftwareInfo,
                    SettingsFile.MicroLabAPISettings.PicoLiteSoftwareInfo,
                    SettingsFile.MicroLabAPISettings.BluLiteSoftwareInfo,
                };
            }
            return new Software[] {
                SettingsFile.MicroLabAPISettings.MicroLabSoftwareInfo,
                SettingsFile.MicroLabAPISettings.MicroLiteSoftwareInfo,  
            };
        }
        
        /// <summary>
        /// Image keys follow the same rule: five with PicoLite enabled, including BT06 and
        /// MicroAir, and only MicroLog and MicroLite otherwise.
        /// </summary>
        public override ImageKey[] GetTreeViewImages()
        {
            if (SettingsFile.BaseSettings.PicoLiteEnabled)
            {
                return new ImageKey[] {                    
                    MicroLogDevice.TreeViewImageKey,
                    MicroLiteIDevice.TreeViewImageKey, 

                    PicoLiteDevice.TreeViewImageKey,
                    
                    BT06Device.TreeViewImageKey,

                    SubTypes.MicroAir.TreeViewImageKey,
                };
            }
            return new ImageKey[] {
                
                MicroLogDevice.TreeViewImageKey,
                MicroLiteIDevice.TreeViewImageKey,

                
            };
        }
        
        public override void LoadDebugView(Form ParentForm)
        {
            SettingsFile.MicroLabAPISettings.StartDebugger(ParentForm);
        }

        /// <summary>
        /// A deferred iterator over the live Devices list; items are read only as the caller moves
        /// forward.
        /// </summary>
        public override IEnumerator<GenericDevice> GetEnumerator()
        {
            foreach (GenericDevice D in Devices)
            {
                yield return D;
            }
        }

        /// <summary>
        /// Same deferred walk as GetEnumerator, exposed as an enumerable for the DeviceManager
        /// subscription.
        /// </summary>
        public override IEnumerable<GenericDevice> GetEnumerable()
        {
            foreach (GenericDevice D in Devices)
            {
                yield return D;
            }
        }

        #region Save Methods
        /// <summary>
        /// Field initializers still run in this constructor, so the locks and TempDevices exist,
        /// but only Devices is restored and a read failure leaves it empty.
        /// </summary>
        public Coordinator(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                Devices = (DeviceList<MicroXDevice>)info.GetValue("Devices", typeof(DeviceList<MicroXDevice>));
            }
            catch (Exception e)
            {
                MicroXDevice.WriteToLog("ERROR Coordinator - " + e.Message);
            }
        }

        /// <summary>
        /// Runs after the whole object graph is loaded, so devices are complete before the
        /// callbacks are attached; Ready stays false until Parent is assigned.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            // Deserialization skips the normal constructors, so the DeviceManager subscriptions
            // are made here.
            Initialize();
            foreach (MicroXDevice Device in Devices)
            {
                Device.InitializeApoptosis(RemoveOfflineDevice);
            }
        }

        /// <summary>
        /// Saves only Devices, and first removes every device with serial number 0 from the live
        /// list itself, not from a copy.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                // Stepping i back after RemoveAt re-checks the item that moved into the freed
                // slot; with serials 5, 0, 0 the second element goes at i=1, i returns to 1, and
                // the third element, now at index 1, is removed too.
                for (int i = 0; i < Devices.Count; i++)
                {
                    if (Devices[i].SerialNumber == 0)
                    {
                        Devices.RemoveAt(i);
                        i--;
                    }
                }
                info.AddValue("Devices", Devices, typeof(DeviceList<MicroXDevice>));
            }
            catch (Exception e)
            {
                MicroXDevice.WriteToLog("ERROR GetObjectData - " + e.Message);
            }
        }
        #endregion Save Methods
    }
}
