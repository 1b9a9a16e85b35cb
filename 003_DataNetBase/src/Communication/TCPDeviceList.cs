/*
 * Holds TCP-connected devices, each one bound to a serial number and an allocated COM port number.
 * It also keeps a server address and port that a BackgroundWorker checks by opening a TCP
 * connection. Entries are only created or rewired once both virtual-port delegates are set, either
 * by a constructor or later by Initialize. Devices report status and log messages back through
 * OnStatusChanged and WriteToLog, which forward them to this list's events. Serial numbers are
 * compared as 8-digit zero-padded strings, and the set of serial numbers is what is serialized so
 * that entries can be rebuilt later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.Serialization;
using DataNetBase.Devices;
using DataNetBase.Settings;
using SoftwareSpace;
using AuxiliaryLibrary;

namespace DataNetBase.Communication
{
    /*
        VirtualPortConnected/Disconnected are both passed via delegates 
        to TCPToComDevice.
    */
    #region TCPDeviceList
    [Serializable]
    public class TCPDeviceList : SList<TCPToComDevice>, ISerializable
    {
        #region Events
        /// <summary>
        /// Raised through OnStatusChanged, which each device gets as a callback.
        /// </summary>
        public event OnStatusChangedDelegate OnStatusChangedEvent;
        /// <summary>
        /// Raised through WriteToLog, which is passed to each device as its log callback.
        /// </summary>
        public event InfoMessageEventHandler InfoMessageEvent;
        #endregion
        #region Properties
        /// <summary>
        /// One "COM" name per entry, in list order, built from the stored port number.
        /// </summary>
        public string[] AssignedCOMPorts
        {
            get { return this.Select(device => "COM" + device.AllocatedComPort.ToString()).ToArray(); }
        }
        /// <summary>
        /// Result of the most recently finished address check, written on the worker thread.
        /// </summary>
        public bool Verified { get; protected set; }
        /// <summary>
        /// Rebuilt from the entries on every read, so loops that change the list take a copy first.
        /// </summary>
        public string[] SocketDevicesSNs
        {
             get { return this.Cast<TCPToComDevice>().Select(DeviceInfo => DeviceInfo.SerialNumber).ToArray(); }
        }
        string _SoftwareVersion;
        public string SoftwareVersion
        {
            get { return _SoftwareVersion; }
            set { _SoftwareVersion = value; }
        }
        string _Address;
        public string Address
        {
            get { return _Address; }
            // Storing the value comes first because the check runs in the background. Setting an
            // empty string stores it without starting a check.
            set 
            {
                _Address = value; 
                if (value != string.Empty)
                    VerifyAddress(value);
            }
        }
        IPAddress[] _IPs;
        public IPAddress[] IPs
        {
            get { return _IPs; }
            protected set { _IPs = value; }
        }
        uint _Port;
        public uint Port
        {
            get { return _Port; }
            set { _Port = value; }
        }
        /// <summary>
        /// Both delegates are needed before entries can be created or rewired. After
        /// deserialization they are unset until Initialize is called.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return (VirtualPortConnected != null && VirtualPortDisconnected != null);
            }
        }
        /// <summary>
        /// Finds an entry by serial number: null when there is none, and an exception when the
        /// number appears more than once.
        /// </summary>
        public TCPToComDevice this[string SN]
        {
            get
            {
                TCPToComDevice[] foundDevices = this.Where(deviceinfo => deviceinfo.SerialNumber == SN).ToArray();
                if (foundDevices.Length > 1)
                    throw new Exception("Multiple devices with SN [" + SN + "] found");
                else if (foundDevices.Length == 0)
                    return null;
                return foundDevices[0];
            }
        }
        #endregion
        #region Thread Management
        public object SyncLock = new object();
        /// <summary>
        /// Filled from the current entries just before serializing. After deserialization it drives
        /// the rebuilding of entries in InitializeSerializedSNs.
        /// </summary>
        public List<string> SerializableTCPDeviceSNs = new List<string>();
        #endregion
        #region Constructor
        /// <summary>
        /// The worker is created before Initialize so it exists before any address check can start.
        /// </summary>
        public TCPDeviceList(VirtualPortConnectionDelegate VPConnected, VirtualPortConnectionDelegate VPDisconnected)
        {
            InitializeVerificationWorker();
            Initialize(VPConnected, VPDisconnected);
        }
        #endregion
        #region Delegates
        //is invoked when client connects
        public VirtualPortConnectionDelegate VirtualPortConnected;//this delegate is being invoked by the CLIENT's device!!
        public VirtualPortConnectionDelegate VirtualPortDisconnected;//this delegate is being invoked by the CLIENT's device!!
        #endregion
        #region Initializer
        /// <summary>
        /// Order matters: the worker must exist, and Port must be set, before Address starts a
        /// check against them.
        /// </summary>
        public TCPDeviceList(UInt32 Port, string Address, string SoftwareVersion, VirtualPortConnectionDelegate VPConnected, VirtualPortConnectionDelegate VPDisconnected)
        {
            #region Initialize Verification Worker
            InitializeVerificationWorker();
            #endregion
            this.Port = Port;
            this.Address = Address;
            this.SoftwareVersion = SoftwareVersion;
            Initialize(VPConnected, VPDisconnected);
        }
        /// <summary>
        /// Just call this for re-assigning the delegates. TCPIPDevice keep alive serialized and when
        /// project is deserialized they are set to null anyway.
        /// In the case multi software then the delegates are set to the last instance of the form!!
        /// </summary>
        /// <param name="VPConnected"></param>
        /// <param name="VPDisconnected"></param>
        public void Initialize(VirtualPortConnectionDelegate VPConnected, VirtualPortConnectionDelegate VPDisconnected)
        {
            VirtualPortConnected = VPConnected;
            VirtualPortDisconnected = VPDisconnected;
            InitializeSerializedSNs();
        }
        #region Initialize InitializeVerificationWorker
        protected BackgroundWorker VerificationWorker;
        public void InitializeVerificationWorker()
        {
            if (VerificationWorker == null)
            {
                VerificationWorker = new BackgroundWorker();
                VerificationWorker.DoWork += new DoWorkEventHandler(VerificationWorker_DoWork);
                VerificationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VerificationWorker_RunWorkerCompleted);
                VerificationWorker.WorkerSupportsCancellation = true;
            }
        }
        #endregion
        #region Deserialize discard non-present connections serialized from other machines
        /// <summary>
        /// Even though should not be called if not initialized it will not create any problems
        /// </summary>
        private void InitializeSerializedSNs()
        {
            // For each stored number, a missing entry is created with a newly allocated port. An
            // entry that already exists gets this list's callbacks again, followed by a full
            // DeviceInfo pass.
            if (!Initialized) return;
            foreach (string SN in SerializableTCPDeviceSNs)
            {
                if (!SocketDevicesSNs.Contains(SN))
                    Add(SN);
                else
                {
                    #region Initialize Existing Members
                    this[SN].InitializeDelegates(this, VirtualPortConnected, VirtualPortDisconnected, OnStatusChanged,
                                                        OnSessionEnded,
                                                        WriteToLog);
                    #endregion
                    AssignDeviceInfos();
                }
            }
        }
        /// <summary>
        /// Needs to be called after SerializedTCPDevice have been assigned
        /// </summary>
        private void AssignDeviceInfos()
        {
            string[] serialNumbers = SocketDevicesSNs;
            foreach (GenericDevice deviceInfo in SettingsFile.BaseSettings.DeviceInfoList)
            {
                // Settings store the number as an integer, so 1234 becomes "00001234" before it is
                // compared with entry serial numbers.
                string sn = GetStandardizedSN(deviceInfo.SerialNumber);
                if (serialNumbers.Contains(sn) && this[sn].DeviceInfo != deviceInfo)//only don't load redundant assigns since TCPIPDevice sets all set DeviceInfo = null which controls load
                    this[sn].DeviceInfo = deviceInfo;
            }
        }
        /// <summary>
        /// Scans every device in the settings, so if several devices match, the last one found is
        /// the one kept.
        /// </summary>
        private void AssignDeviceInfo(string SerialNumber)
        {
            foreach (GenericDevice deviceInfo in SettingsFile.BaseSettings.DeviceInfoList)
            {
                string sn = GetStandardizedSN(deviceInfo.SerialNumber);
                if (sn == SerialNumber)
                    this[SerialNumber].DeviceInfo = deviceInfo;
            }
        }
        #endregion
        #endregion
        #region Delegate Members
        /// <summary>
        /// Given to each device, so when a session ends the entry is closed and dropped from the
        /// list.
        /// </summary>
        void OnSessionEnded(TCPToComDevice TCPIPDevice)
        {
            Remove(TCPIPDevice.SerialNumber);
        }
        #endregion
        #region TCPIPDevice List Member
        /// <summary>
        /// Returns null when the number is already present or when creating the device fails (the
        /// failure is logged). Otherwise the new entry is added and then matched to its DeviceInfo
        /// from the settings.
        /// </summary>
        public TCPToComDevice Add(string SerialNumber)
        {
            if (!SocketDevicesSNs.Contains(SerialNumber))
            {
                #region Find available ComPort
                int allocatedcomport = GetAvailableComPort();
                if (allocatedcomport == -1) return null;
                #endregion

                #region Create TCPIPDevice
                try
                {
                    TCPToComDevice newTCPIPDevice = new TCPToComDevice(this, allocatedcomport, SerialNumber, VirtualPortConnected, VirtualPortDisconnected, OnSessionEnded, OnStatusChanged, WriteToLog);
                    Add(newTCPIPDevice);
                    AssignDeviceInfo(SerialNumber);
                    return newTCPIPDevice;
                }
                catch (Exception e) { GenericDevice.WriteToLog("ERROR TCPDeviceList Add - " + e.Message); }
                #endregion
            }
            return null;
        }
        /// <summary>
        /// Closes the device before taking it out of the list. An unknown serial number throws.
        /// </summary>
        public void Remove(string SerialNumber)
        {
            if (SocketDevicesSNs.Contains(SerialNumber))
            {
                TCPToComDevice removableDevice = this.Where(socketdevice => socketdevice.SerialNumber == SerialNumber).ToArray()[0];
                removableDevice.Close(true);
                base.Remove(removableDevice);
            }
            else
                throw new Exception("TCPToComDevice already exists");
        }
        public bool Contains(string SerialNumber)
        {
            return SocketDevicesSNs.Contains(SerialNumber);
        }
        /// <summary>
        /// The copy taken before the first loop means only the previous members are considered for
        /// removal. Example: current {A, B} and target {B, C} adds C and then removes A.
        /// </summary>
        public void Sync(string[] SerialNumbers)
        {
            string[] sameAddressMuxDevices = SocketDevicesSNs;
            foreach (string serialNumber in SerialNumbers)
                if (!sameAddressMuxDevices.Contains(serialNumber))
                    Add(serialNumber);
            foreach (String serialNumber in sameAddressMuxDevices)
                if (!SerialNumbers.Contains(serialNumber))
                    Remove(serialNumber);
        }
        public void ConnectAll()
        {
            foreach (TCPToComDevice deviceInfo in this)
                Connect(deviceInfo.SerialNumber);
        }
        public void DisconnectAll()
        {
            foreach (TCPToComDevice deviceInfo in this)
                Disconnect(deviceInfo.SerialNumber);
        }
        public void Disconnect(string SerialNumber)
        {
            this[SerialNumber].Close(true);
        }
        /// <summary>
        /// Entries restored from serialization may lack callbacks, so they are wired here first. An
        /// entry with port -1 gets a newly allocated port when it reconnects.
        /// </summary>
        public void Connect(string SerialNumber)
        {
            TCPToComDevice device = this[SerialNumber];
            #region in the case that's deserialized and the current machine does not the listbox initialized
            //for example when deserializing new TMNProject. The main form is opened from within TMNProject form first.
            //then device information are deserialized without the handlers being set yet.
            if (!device.Initialized)
                device.InitializeDelegates(this, VirtualPortConnected, VirtualPortDisconnected, OnStatusChanged, OnSessionEnded, WriteToLog);
            #endregion

            if (device.AllocatedComPort == -1)
                this[SerialNumber].Reconnect(TCPDeviceList.GetAvailableComPort());
            else
                this[SerialNumber].Reconnect();
        }
        /// <summary>
        /// Only the first entry is used. On success the whole buffer is written and nSent reports
        /// nToSend; it stays 0 when that entry is missing or not connected, or when the write
        /// throws.
        /// </summary>
        public void Write(IntPtr handle, byte[] buf, UInt32 nToSend, out UInt32 nSent)
        {
            nSent = 0;
            try
            {
                if (this.Count > 0 && this[0].Connected)
                {
                    this[0].Write(buf);
                    nSent = nToSend;
                }
            }
            catch (Exception e) { GenericDevice.WriteToLog("ERROR TCPDeviceList Write - " + e.Message); }
        }
        #endregion
        #region ComPort Management
        /// <summary>
        /// Starts the search at 4.
        /// </summary>
        public static int GetAvailableComPort()
        {
            return GetNextAvailableComPort(4);
        }
        /// <summary>
        /// Makes one attempt for each value from AllocatedComPort up to 254, drawing a random
        /// number from 0 to 254 each time. It returns the first number with no existing port named
        /// "COM" plus that number. Starting at 4 allows 251 draws before it throws. A start above
        /// 255 fails in Convert.ToByte.
        /// </summary>
        public static int GetNextAvailableComPort(int AllocatedComPort)
        {
            List<COMPortInfo> currentComPorts = COMPortInfo.GetCOMPortsInfo();
            Random rd = new Random();
            for (byte i = Convert.ToByte(AllocatedComPort); i < 255; i++)
            {            
                int PortIndex = rd.Next(255);
                COMPortInfo[] currentComPortInfo = currentComPorts.Cast<COMPortInfo>().Where(port => port.Name == "COM" + PortIndex.ToString()).ToArray();
                if (currentComPortInfo.Count() == 0)
                    return PortIndex;
            }
            throw new Exception("No more available ports");
        }
        #endregion
        #region GetStatus
        /// <summary>
        /// Returns an empty string when no entry has that serial number.
        /// </summary>
        public string GetStatus(string SN)
        {
            TCPToComDevice statusDevice = this.Find(device => device.SerialNumber == SN);
            if (statusDevice != null)
                return statusDevice.Status;
            return string.Empty;
        }
        #endregion
        #region Close
        public void Close()
        {
            foreach (TCPToComDevice device in this)
                device.Close(true);
        }
        #endregion
        #region OnStatusChanged
        protected void OnStatusChanged(string SN, string Status)
        {
            if (OnStatusChangedEvent != null)
                OnStatusChangedEvent(SN, Status);
        }
        #endregion
        #region OnDeviceAddedToList
        public void OnDeviceAddedToList(GenericDevice Item)
        {
            TCPToComDevice deviceInfo = this[GetStandardizedSN(Item.SerialNumber)];
            if (deviceInfo != null)
                deviceInfo.DeviceInfo = Item;
        }
        #endregion
        #region WriteToLog
        /// <summary>
        /// Clears APILog before forwarding. With no subscribers the message is dropped and e is
        /// left unchanged.
        /// </summary>
        public void WriteToLog(object sender, InfoMessageEventArgs e)
        {
            if (InfoMessageEvent != null)
            {
                e.APILog = false;
                InfoMessageEvent(sender, e);
            }
        }
        #endregion
        #region GetTCPToComDevice
        /// <summary>
        /// Works on the global list in SettingsFile rather than on this instance, creating an entry
        /// on a miss. The result is null if Add refuses.
        /// </summary>
        public TCPToComDevice GetTCPToComDevice(UInt32 SerialNumber)
        {
            TCPToComDevice deviceInfo = SettingsFile.BaseSettings.TCPToComDeviceList[GetStandardizedSN(SerialNumber)];//don't have this inside loop of the DevicesCatched InitializeDevice/Connect since it created a new communication Info so duplicates
            if (deviceInfo == null)
                deviceInfo = SettingsFile.BaseSettings.TCPToComDeviceList.Add(GetStandardizedSN(SerialNumber));
            return deviceInfo;
        }
        public TCPToComDevice GetTCPToComDeviceIfExists(UInt32 SerialNumber)
        {
            return SettingsFile.BaseSettings.TCPToComDeviceList[GetStandardizedSN(SerialNumber)];
        }
        #endregion
        /// <summary>
        /// Example: 1234 becomes "00001234". Numbers with more than 8 digits keep their full
        /// length.
        /// </summary>
        public static string GetStandardizedSN(UInt32 SN)
        {
            return SN.ToString().PadLeft(8, '0');
        }
        #region Verification
        /// <summary>
        /// Addresses requested while a check is already running. The completion handler takes them
        /// one at a time, in order.
        /// </summary>
        Queue<string> AddressesToVerify = new Queue<string>();
        /// <summary>
        /// While busy, the running check is asked to cancel and the new address waits in the queue.
        /// The worker cannot start again until its completion handler has run.
        /// </summary>
        private void VerifyAddress(string address)
        {
            #region Asynchronous Functionality
            if (VerificationWorker.IsBusy)
            {
                VerificationWorker.CancelAsync();
                AddressesToVerify.Enqueue(address);
                return;
            }
            VerificationWorker.RunWorkerAsync(address);
            #endregion
        }
        private void VerificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string address = e.Argument as string;
            // Verify writes the IP field directly, so Verified and IPs are updated even for a run
            // that was asked to cancel.
            this.Verified = Verify(address, Port, out this._IPs);
            // Cancellation is only noticed after the connection attempt has finished, and it marks
            // that run as cancelled.
            e.Cancel = VerificationWorker.CancellationPending;
        }
        private void VerificationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A check that was cancelled and failed clears Address when no newer address is
            // waiting. An empty Address does not start a new check.
            if (e.Cancelled && !Verified && AddressesToVerify.Count == 0)//if cancelled
                Address = string.Empty;
            if (AddressesToVerify.Count > 0)
                VerificationWorker.RunWorkerAsync(AddressesToVerify.Dequeue());
        }
        /// <summary>
        /// For callers that do not need the resolved addresses.
        /// </summary>
        public static bool Verify(string DNSOrIP, uint Port)
        {
            System.Net.IPAddress[] notused;
            return Verify(DNSOrIP, Port, out notused);
        }
        public static bool Verify(string DNSOrIP, uint Port, out IPAddress[] ipAddresses)
        {
            // DNS resolution is tried first, and the literal IP parse runs only if that fails.
            // Either way the out value comes from the last attempt that ran.
            return VerifyDNS(DNSOrIP, Port, out ipAddresses) || VerifyIP(DNSOrIP, Port, out ipAddresses);
        }
        /// <summary>
        /// Succeeds only when the text parses as an IP address and a connection to it on Port
        /// works. Any failure gives null and false.
        /// </summary>
        private static bool VerifyIP(string DNSOrIP, uint Port, out IPAddress[] ipAddresses)
        {
            try
            {
                IPAddress[] iPAddresses = new IPAddress[] { System.Net.IPAddress.Parse(DNSOrIP) };
                if (VerifyDNSOrIP(iPAddresses, Port))
                    ipAddresses = iPAddresses;
                else
                    throw new Exception("Not an ip address");
            }
            catch (Exception) { ipAddresses = null; }

            return ipAddresses != null;
        }
        /// <summary>
        /// Succeeds only when the name resolves and at least one of its addresses accepts a
        /// connection on Port.
        /// </summary>
        private static bool VerifyDNS(string DNSOrIP, uint Port, out IPAddress[] ipAddresses)
        {
            #region DNS
            try
            {
                IPHostEntry dns = System.Net.Dns.GetHostEntry(DNSOrIP);
                IPAddress[] iPAddresses = dns.AddressList;
                if (VerifyDNSOrIP(iPAddresses, Port))
                    ipAddresses = iPAddresses;
                else
                    throw new Exception("Not a DNS address");
            }
            catch (Exception) { ipAddresses = null; }
            #endregion
            return ipAddresses != null;
        }
        /// <summary>
        /// Tries each address in order and returns true at the first socket that connects, closing
        /// it first. It returns false when the list is empty or no address connects.
        /// </summary>
        private static bool VerifyDNSOrIP(IPAddress[] IPAddresses, uint Port)
        {
            #region IP
            Socket socket = null;
            IPEndPoint ipep = null;
            foreach (IPAddress address in IPAddresses)
            {
                ipep = new IPEndPoint(address, (int)Port);
                try
                {
                    socket = new Socket(ipep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    socket.ReceiveTimeout = 30000;//30 sec. is the timeout
                    socket.Connect(ipep);
                }
                catch (Exception) { }
                if (socket != null)
                {
                    if (socket.Connected)
                    {
                        socket.Close();
                        return true;
                    }
                }
            }
            #endregion
            return false;
        }
        #endregion
        #region ISerializable Members
        /// <summary>
        /// The worker is created first because setting Address starts a check. Port is read before
        /// Address for the same reason. All reads share one try block, so the first missing value
        /// stops the rest and is logged. The delegates are not restored here, so entries are
        /// rebuilt only when Initialize runs.
        /// </summary>
        public TCPDeviceList(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            try
            {
                InitializeVerificationWorker();
                Port = (uint)info.GetValue("Port", typeof(uint));
                SoftwareVersion = (string)info.GetValue("SoftwareVersion", typeof(string));
                Address = (string)info.GetValue("Address", typeof(string));
                SerializableTCPDeviceSNs = (List<string>)info.GetValue("SerializableTCPDeviceSNs", typeof(List<string>));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR TCPDeviceList TCPDeviceList - " + e.Message);
            }
        }
        /// <summary>
        /// Normally does nothing after the deserializing constructor, since the delegates are unset
        /// at that point.
        /// </summary>
        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {
            if (Initialized)
                InitializeSerializedSNs();
        }
        /// <summary>
        /// Runs before GetObjectData, so the stored serial-number list matches the current entries.
        /// </summary>
        [OnSerializing()]
        public void OnSerialization(StreamingContext ctxt)
        {
            SerializableTCPDeviceSNs.Clear();
            SerializableTCPDeviceSNs.AddRange(SocketDevicesSNs);
        }
        /// <summary>
        /// Uses the same keys that the deserializing constructor reads. Errors are logged, not
        /// thrown.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                base.GetObjectData(info, ctxt);
                info.AddValue("Port", (object)Port, typeof(uint));
                info.AddValue("SoftwareVersion", (object)SoftwareVersion, typeof(string));
                info.AddValue("Address", (object)Address, typeof(string));
                info.AddValue("SerializableTCPDeviceSNs", (object)SerializableTCPDeviceSNs, typeof(List<string>));
            }
            catch (Exception e) { GenericDevice.WriteToLog("ERROR TCPDeviceList GetObjectData - " + e.Message); }
        }
        #endregion
    }
    #endregion
}
