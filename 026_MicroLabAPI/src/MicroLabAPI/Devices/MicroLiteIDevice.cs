/*
 * Drives one serial-port data logger: it finds the port through a delegate, reads bytes on a
 * background worker, splits them into framed packets and hands each packet to an opcode list.
 * Initialize wires this up in a fixed order. The SetDevice delegate and the listener worker come
 * first, because InitializeDevice uses both; then the ML1 opcode list and its status event are set
 * up; then base initialization runs. The listener polls the port every 30 ms and feeds
 * OnDataReceived. That method collects bytes in a ring buffer, checks each packet's checksum and
 * passes it to Analyze. A status reply runs OnStatusArrived, which copies device state, sets Ready
 * and starts a keep-alive thread that asks for status again when the link has been quiet.
 */
using DataNetBase.Communication;
using AuxiliaryLibrary;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Forms;
using DataNetBase.Sensors;
using MicroLabAPI.Forms.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using UsbLibrary;
using MicroLabAPI.Settings;
using MicroLabAPI.Forms.ML1;
using MicroLabAPI.OpCodes;
using System.Threading;
using System.Reflection;
using MicroLabAPI.OpCodes.ML1;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Properties;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// Serializable device object for the MicroLite I; the serialization constructor and
    /// GetObjectData below only defer to the base class.
    /// </summary>
    [Serializable]
    public class MicroLiteIDevice : MicroXDevice, ISerializable, IDisposable
    {
        /// <summary>
        /// Length of the device comment text, exposed as a public constant for other code.
        /// </summary>
        public static readonly int CommentLength = 32;
        /// <summary>
        /// Width that SerialNumberString pads the serial number to with leading zeros.
        /// </summary>
        public static readonly int SNLength = 4;

        /// <summary>
        /// The keep-alive thread sleeps in slices of this length, checking Offline between slices,
        /// so that it can stop within about one second.
        /// </summary>
        private const int KEEP_ALIVE_TIMER_SUBPERIOD_MS = 1000;
        /// <summary>
        /// Number of sleep slices per keep-alive cycle; together with the slice length, the thread
        /// wakes about every 10 seconds.
        /// </summary>
        private const int KEEP_ALIVE_TIMER_NUMBER_OF_PERIODS = 10;

        public const byte UTC0Bit = 16;

        /// <summary>
        /// Used in two units: the listener sleeps this many milliseconds between port polls, and
        /// KeepAlive treats the link as quiet after this many seconds without communication.
        /// </summary>
        private const int DATA_POLLING_INTERVAL = 30;
        private const int WAIT_FOR_DATA = 40;

#region Private Static Fields

        /// <summary>
        /// USB vendor and product ID pair that GetDeviceType matches against.
        /// </summary>
        protected static readonly DeviceDescription _DeviceID =
            new DeviceDescription(0x10C4, 0xEA60, Win32Usb.USB2UARTGuid);

        protected static readonly ProtocolTypeEnum _ProtocolType = ProtocolTypeEnum.ML1;
        protected delegate void CallbackFunction();

        /// <summary>
        /// Baud rate set by WakeUp before the wake-up opcode is queued.
        /// </summary>
        public const int MicroLiteISlowBaud = 600; //Slow
        /// <summary>
        /// Baud rate that WokeUp switches the port to.
        /// </summary>
        public const int MicroLiteIFastBaud = 38400; //Fast

        /// <summary>
        /// Backing field for SerialConnection; set in InitializeDevice from the SetDevice delegate,
        /// and nulled on the other instance during Assimilate.
        /// </summary>
        protected Win32FileComPort _SerialConnection;
        /// <summary>
        /// Background worker that runs DataArrivedListener_DoWork; Initialize recreates it, and
        /// Dispose cancels it.
        /// </summary>
        protected BackgroundWorker DataArrivedListener;
        public static uint SerialNumberProductionIndex;

#endregion Private Static Fields

#region Private Fields

        /// <summary>
        /// Thread that runs KeepAlive; RunKeepAlive replaces it only when it is null or has ended.
        /// </summary>
        protected Thread KeepAliveThread;

        /// <summary>
        /// Three bytes that mark the start of a status packet in the incoming stream;
        /// OnDataReceived then expects a 67-byte packet.
        /// </summary>
        private static readonly byte[] MicroLiteStatusHeader = new byte[]
        {
            0xE5, 0xA5, 0x5A
        };

        /// <summary>
        /// Three bytes that mark the start of a download packet; OnDataReceived then expects a
        /// 245-byte packet.
        /// </summary>
        private static readonly byte[] MicroLiteDownloadHeader = new byte[]
        {
            0xE5, 0x04, 0x6B
        };

        #endregion Private Fields

        /// <summary>
        /// Capacity of the receive ring buffer; every index step wraps modulo this value.
        /// </summary>
        private const int SerialBufferSize = 10000;
        /// <summary>
        /// Ring buffer of received bytes not yet framed. It is allocated on first use in
        /// OnDataReceived.
        /// </summary>
        protected byte[] SerialBuffer;
        /// <summary>
        /// Index of the oldest byte still waiting to be framed; when it equals
        /// EndSerialBufferIndex, the buffer is empty.
        /// </summary>
        protected int StartSerialBufferIndex;
        /// <summary>
        /// Index where the next received byte is written.
        /// </summary>
        protected int EndSerialBufferIndex;

#region Public Static Fields

        public static Type Type
        {
            get { return typeof(MicroLiteIDevice); }
        }

        public static string staticFirmwareDeviceName
        {
            get { return "MicroLite I"; }
        }

#endregion Public Static Fields

#region Internal Static Fields

        #endregion Internal Static Fields

#region Constructor Methods

        /// <summary>
        /// A device needs a UID, a connection delegate and a coordinator, so this parameterless
        /// form always throws.
        /// </summary>
        public MicroLiteIDevice()
            : base()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the device and connects it at once through Initialize. Any failure there
        /// propagates out of the constructor.
        /// </summary>
        public MicroLiteIDevice(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base()
        {
            Initialize(UID, SetDeviceMethod, ParentCoordinator);
        }

        #endregion Constructor Methods

#region Virtual and Overriding Methods

        #region Properties

        /// <summary>
        /// The setter only has an effect while _Ready is false. The first assignment also starts
        /// the keep-alive thread, and once Ready is true, later sets, including false, are ignored.
        /// </summary>
        public override bool Ready
        {
            get { return _Ready; }
            set
            {
                if (!_Ready)
                {
                    _Ready = value;
                    RunKeepAlive();
                }
            }
        }

        public override bool SupportsAveraging
        {
            get { return false; }
        }

        public override Version ThresholdOldestFW
        {
            get { throw new NotSupportedException(); }
        }

        public override DeviceTypes.Enums DeviceType
        {
            get { return DeviceTypes.Enums.MicroLite1; }
            set { throw new NotSupportedException(); }
        }

        private byte[] DataReceived;

        public override Version MinimumFirmwareForBoomerang
        {
            get { throw new NotSupportedException(); }
        }

        public override bool SupportsFirmwareUpdate
        {
            get { return false; }
        }

        public override DeviceUpdateEnum UpdateDevice
        {
            get { return DeviceUpdateEnum.None; }
            set { throw new Exception("Trying to set readonly property UpdateDevice"); }
        }

        public override SampleCapacityKEnum SampleCapacityK
        {
            // Falls back to K8 before the opcode list exists; after that, it reads the capacity
            // from the last ML1 status.
            get { return OpCodes == null ? SampleCapacityKEnum.K8 : ((MicroLabAPI.OpCodes.ML1.Status)OpCodes.Status).SampleCapacityK; }
        }

        public override int DefaultOpCodeRetries
        {
            get { return MicroLabAPI.OpCodes.ML1.OpCodes.OpCodeRequestRetries.Default; }
        }

        public override bool TimeStampEnabled
        {
            get { return false; }
        }

        public override Int32 TreeViewImageIndex
        {
            get { return TreeViewImageKey.Key; }
        }

        public static ImageKey TreeViewImageKey
        {
            // Returns a new ImageKey on every call; TreeViewImageIndex reads its Key.
            get { return new ImageKey(14, MicroLabAPI.Properties.Resources.MicroLiteTree); }
        }

        protected override APICommandDelegate[] DefaultOnFailedMethodArray
        {
            // Any opcode that fails with the default handlers runs OnFailedOpCode, which queues a
            // new wake-up.
            get { return new APICommandDelegate[] { OnFailedOpCode }; }
        }

        public override String[] FirmwareUpdateCenterStringCollection
        {
            get
            {
                // A serial number of 0 is what OnStatusArrived stores when the reported SN can't
                // be parsed; such a device gets no entry here.
                if (SerialNumber == 0)
                    return null;

                // Five entries in a fixed order: a "false" flag, the comment, the serial number,
                // the firmware version text and an empty string.
                return new String[]{ "false" , 
                                     Comment,
                                     SerialNumber.ToString(),
                                     FirmawareVersionString,
		                             ""};
            }
        }

        public override Image DeviceOfflineImage
        {
            get { return Resources.MicroLite_map_new_dis; }
        }

        public override Image DeviceOnlineImage
        {
            get { return Resources.MicroLite_map_new; }
        }

        public static ProtocolTypeEnum ProtocolType
        {
            get { return _ProtocolType; }
        }

        public override ProtocolTypeEnum Protocol
        {
            get { return _ProtocolType; }
        }

        public virtual Win32FileComPort SerialConnection
        {
            get { return _SerialConnection; }
            set { _SerialConnection = value; }
        }

        /// <summary>
        /// No GSM capabilities.
        /// </summary>
        public override bool GSMSupported
        {
            get { return false; }
            set { throw new NotSupportedException(); }
        }

        public override string SerialNumberString
        {
            // Pads to SNLength digits, so serial 42 becomes "0042"; numbers with more digits come
            // out unchanged.
            get { return SerialNumber.ToString().PadLeft(SNLength, '0'); }
        }

        public override string FirmwareDeviceName
        {
            get { return staticFirmwareDeviceName; }
        }

        public override Image BatteryImage
        {
            get
            {
                // No battery icon is shown for an offline device, nor when the level is above 50.
                if (this.Offline)
                {
                    return null;
                }

                if (this.BatteryLevel <= 25)
                {
                    return Resources.status_battery_1_map;
                }
                else if (this.BatteryLevel <= 50)
                {
                    return Resources.status_battery_1_map;
                }

                return null;
            }
        }

        public static UsbLibrary.DeviceDescription DeviceID
        {
            get { return _DeviceID; }
        }

        /// <summary>
        /// Read-only property returning the memory sizes available for the MicroLite I
        /// </summary>
        public override MemorySizeInfo[] AvailableMemorySizes
        {
            get
            {
                // Two choices: 8K, with a size value of 8000, and 32K, with 32000.
                List<MemorySizeInfo> ret = new List<MemorySizeInfo>()
                {
                    new MemorySizeInfo(MemorySizeEnum._8K, MemorySizeEnum._8K.ToString(), 8000), 
                    new MemorySizeInfo(MemorySizeEnum._32K, MemorySizeEnum._32K.ToString(), 32000)
                };

                return ret.ToArray();
            }
        }

        public override Type GetOpCodeListClass
        {
            get
            {
                return typeof(MicroLabAPI.OpCodes.ML1.OpCodeList);
            }
        }

        #endregion Properties

        public override GenericLogger LoadDataFromTo(DateTime StartDateTime, DateTime EndDateTime)
        {
            // Passes this concrete type to the base class's generic loader.
            return base.LoadDataFromTo<MicroLiteIDevice>(StartDateTime, EndDateTime);
        }

        public override void PopulateSensorInfo()
        {
            // Only the internal temperature entry is filled in.
            PopulateInternalTemperature();
        }

        public override Byte GetMaximumNumberOfSensors()
        {
            // Fixed count reported to the base class; only slot 0 is filled by
            // AddInternalDigitalTemperatureSensor.
            return 2;
        }

        /// <summary>
        /// Save logged data from the device to a files
        /// </summary>
        /// <param name="FileDate">Date and time corresponding to the first logged sample in the data
        /// array we wish to save</param>
        /// <param name="ErrorString">String to be shown in case of an error</param>
        /// <param name="DataFile">If true, save as Data file. If false, save as Sampling file.</param>
        public override Boolean Save(DateTime FileDate, String ErrorString, Boolean DataFile)
        {
            // Passes this concrete type to the base class's generic save.
            return base.Save<MicroLiteIDevice>(FileDate, ErrorString, DataFile);
        }

        public override bool SaveCalibrationInformationAsFactoryDefault()
        {
            throw new NotImplementedException();
        }

        public override APIResult RestoreFactoryDefaultCalibrationData()
        {
            throw new NotImplementedException();
        }

        public override String CreateDeviceInfoStringForSensorViewToolTip(SensorInformation SensorInfo)
        {
            // Builds the tooltip as the serial number line and comment, then the battery text,
            // then either the downloading message or the time and value of the newest sample.
            String retStr = GetSerialNumberFullString() + Comment + "\r\n";
            retStr += GetBatteryString();
            if (IsDownloading())
            {
                retStr += SettingsFile.BaseSettings.GetString("MSG396");
            }
            else if (SensorInfo.SampleTimeArray != null && SensorInfo.SampleTimeArray.Count > 0)
            {
                // The newest sample is the last entry of SampleTimeArray; the guard above makes
                // sure there is at least one.
                DateTime SampleTime = SensorInfo.SampleTimeArray[SensorInfo.SampleTimeArray.Count - 1];
                retStr += SettingsFile.BaseSettings.GetString("MSG1430") + " " + SampleTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + "\r\n";

                retStr += SensorInfo.SensorName + ": ";
                if (SensorInfo.SensorName == "RH")
                {
                    retStr += SensorInfo.GetLastSampleString(false);
                }
                else
                {
                    retStr += SensorInfo.GetLastSampleString(false);
                }
            }
            return retStr;
        }

        /// <summary>
        /// Verify the device is capable of what we think it is
        /// </summary>
        public override DeviceCapabilityList WhatCanDeviceDo()
        {
            // Only an online device has its list changed; an offline device gets the base list as
            // it is.
            DeviceCapabilityList retList = base.WhatCanDeviceDo();

            if (Offline == false)
            {
                // Removes the listed capabilities wherever they appear, including PushToRun, which
                // is then added back below with its own enable flag.
                retList.RemoveAll((capability) => {
                    return (capability.Capability == DeviceCapabilitiesEnum.FTPDownload || // 22
                            capability.Capability == DeviceCapabilitiesEnum.Calibration || // 8
                            capability.Capability == DeviceCapabilitiesEnum.ChangeSN || // 21
                            capability.Capability == DeviceCapabilitiesEnum.AutoRun || // 2
                            capability.Capability == DeviceCapabilitiesEnum.Boomerang || // 3
                            capability.Capability == DeviceCapabilitiesEnum.PushToRun || // 20
                            capability.Capability == DeviceCapabilitiesEnum.UpdateFirmWare); // 45
                });

                // (Re) activate push-to-run
                retList.Add(DeviceCapabilitiesEnum.PushToRun, true /*Value*/, false == Running && false == Downloading && false == UpdatingFirmware);
            }

            return retList;
        }

        public override void UpdateIconState()
        {
            UpdateImage();
        }

        /// <summary>
        /// Gets device's type by USB's VID and PID numbers
        /// </summary>
        /// <param name="VID">USB's VID number</param>
        /// <param name="PID">USB's PID number</param>
        /// <returns>Device type</returns>
        public static Type GetDeviceType(UInt32 VID, UInt32 PID)
        {
            // Returns MicroLiteIDevice, taken through reflection from this method's declaring
            // type, when the VID/PID pair matches _DeviceID, and null otherwise.
            if (DeviceID.Matches(VID, PID))
            {
                return MethodBase.GetCurrentMethod().DeclaringType;
            }
            return null;
        }

        /// <summary>
        /// Start data listener
        /// </summary>
        public void RunListener()
        {
            // Starts the worker only on an open port. BackgroundWorker.RunWorkerAsync throws if
            // the worker is already busy, so this must not be called twice while the listener is
            // running.
            if (SerialConnection != null && SerialConnection.IsOpen())
            {
                DataArrivedListener.RunWorkerAsync();
            }
        }

        protected void RunKeepAlive()
        {
            // Keeps at most one keep-alive thread per device by starting a new one only if none
            // exists or the last one has ended.
            if (KeepAliveThread == null || !KeepAliveThread.IsAlive)
            {
                KeepAliveThread = new Thread(KeepAlive);
                // The thread name carries the serial number, which can still be 0 before the first
                // status.
                KeepAliveThread.Name = "MicroLite I [" + SerialNumber + "] Keep Alive Thread";
                KeepAliveThread.Start();
            }
        }

        /// <summary>
        /// Keep alive thread function
        /// </summary>
        protected void KeepAlive()
        {
            // while device connected
            while (false == Offline)
            {
                // wait delayed time
                for (int i = 0; i < KEEP_ALIVE_TIMER_NUMBER_OF_PERIODS; i++)
                {
                    // Checks Offline once per slice, so Dispose, which sets Offline, ends this
                    // thread within about one second.
                    if (Offline)
                    {
                        KeepAliveThread = null;
                        return;
                    }
                    Thread.Sleep(KEEP_ALIVE_TIMER_SUBPERIOD_MS);
                }

                // Sends a status request only when the device is online, no communication has
                // occurred for DATA_POLLING_INTERVAL seconds (30), no setup is running and the
                // opcode queue is empty. The request itself refreshes LastCommunicationTime
                // through OnStatusArrived.
                if (false == Offline && DateTime.Now > LastCommunicationTime + new TimeSpan(0,0, DATA_POLLING_INTERVAL) &&
                    false == SetupInProcess && OpCodes.OpCodeQueue.Count < 1)
                {
                    GetStatus();
                }
            }
        }

        /// <summary>
        /// This is not a useful function. I left it here to maintain the virtual interface.
        /// </summary>
        /// <param name="FileName">Unuselfull parameter</param>
        public override MicroLabAPI.OpCodes.OpCodeList LoadSetupFile(String FileName)
        {
            throw new NotImplementedException();
        }

        public override void Send(byte[] Report)
        {
            // Makes up to five write attempts. A false return from WriteData is turned into an
            // exception so that it takes the same retry path as a thrown error.
            int numOfTries = 5;
            int curTry = 0;
            while (curTry++ < numOfTries)
            {
                try
                {
                    if (!SerialConnection.WriteData(Report))
                    {
                        throw new Exception("Unable to write to serial port " + SerialConnection.PortName + "(retry: " + curTry + ")");
                    }
                    Log("MicroLite wrote successfully " + BitConverter.ToString(Report));
                }
                catch (Exception e)
                {
                    // Only the fifth failure escapes to the caller; earlier ones are dropped
                    // silently.
                    if (curTry == numOfTries)
                    {
                        throw e;
                    }
                    continue;
                }
                // Leaves the loop after the first write that succeeds.
                break;
            }
        }

        /// <summary>
        /// Allocate custom-made (and unique) setup form for this unit
        /// </summary>
        protected override void CustomInitialization()
        {
            // Each device gets its own SetupWrapper; OpenMultiSetupDialog later gathers these
            // forms from every MicroLite I.
            SetupForm = new SetupWrapper(UID, this);
        }

        protected override void Initialize(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {
            try
            {
                // Re-initializing disposes the old listener before creating a new one, so handlers
                // don't stack on one worker.
                if (null != DataArrivedListener)
                {
                    DataArrivedListener.Dispose();
                }
                DataArrivedListener = new BackgroundWorker();
                DataArrivedListener.WorkerSupportsCancellation = true;
                DataArrivedListener.DoWork += new DoWorkEventHandler(DataArrivedListener_DoWork);
                // SetDevice must be assigned before InitializeDevice, which calls it to get the
                // serial port.
                SetDevice = SetDeviceMethod;
                InitializeDevice(UID);

                // The status event is hooked right after the ML1 opcode list is created, so status
                // replies reach OnStatusArrived.
                OpCodes = new MicroLabAPI.OpCodes.ML1.OpCodeList(this);
                OpCodes.Status.OnStatusArrivedEvent += new OnStatusArrivedDelegate(OnStatusArrived);

                // Send is handed to the base class as the method for writing outgoing reports.
                base.Initialize(UID, Send, ParentCoordinator, ProtocolType);
                Initialize();
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        /// <summary>
        /// Virtual initialize function to be overriden by the used device type
        /// </summary>
        /// <param name="SetDeviceMethod">Delegate to assign a physical device to the deviceInfo object</param>
        public override void Initialize(SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {
            // Re-initializes with the stored UID; an object that never had a UID can't be
            // connected.
            if (null != UID)
            {
                Initialize(UID, SetDeviceMethod, ParentCoordinator);
            }
            else
            {
                throw new InvalidOperationException("Unable to initialize empty object");
            }
        }

        /// <summary>
        /// Initialize device's connection
        /// </summary>
        protected override void InitializeDevice(string UID)
        {
            // The SetDevice delegate must return a Win32FileComPort for this UID; the cast throws
            // for any other type. The listener starts only if that port is open.
            SerialConnection = (Win32FileComPort)SetDevice(UID);
            RunListener();
        }

        public override void Assimilate(MicroXDevice deviceInfo, SetDeviceDelegate SetDeviceMethod, Coordinator coordinator)
        {
            // Clears the other MicroLite I's port reference before the base class takes it over.
            // Null or other device types go straight to the base.
            if (null != deviceInfo && deviceInfo is MicroLiteIDevice)
            {
                (deviceInfo as MicroLiteIDevice).SerialConnection = null;
            }
             
            base.Assimilate(deviceInfo, SetDeviceMethod, coordinator);
        }

        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();

            // Slot 0 is filled under SetSensorLock; a failure there is logged and not rethrown.
            lock (SetSensorLock)
            {
                try
                {
                    AddInternalDigitalTemperatureSensor();
                }
                catch (Exception E)
                {
                    Log(E.Message);
                }
            }
        }

        /// <summary>
        /// Opens and acts as the callback function of the ML1/ML2 setup dialog
        /// </summary>
        protected override void OpenMultiSetupDialog(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice)
        {
            if (Offline)
            {
                return; //A MicroLite I cannot be setup when offline, as it is not connected to the software. 
            }

            // If the clicked device is not a MicroLogDevice, the cast yields null and no dialog
            // opens.
            MicroLogDevice key = ClickedDevice as MicroLogDevice; //The key device of a multi-setup is always a MicroLogDevice
            List<SetupWrapper> setupFormsList = new List<SetupWrapper>();
            DeviceList<MicroLiteIDevice> deviceInfoList = DeviceInfoList.Get<MicroLiteIDevice>();
            if (null != deviceInfoList && null != key)
            {
                foreach (MicroLiteIDevice deviceInfo in deviceInfoList)  // add all subsetup forms to the DeviceInfoList
                {
                    setupFormsList.Add(deviceInfo.SetupForm as SetupWrapper);
                }
                key.OpenSetupDialog(setupFormsList.ToArray(), false, false); // Open the main setup dialog
            }
        }

        protected override APIResult CreateCalibrationCommands(DataNetBase.CalibrationParameters calibrationParameterInfo, bool run, Form parent, ProcessingRequestMessages msgs)
        {
            throw new NotImplementedException();
        }

#endregion Virtual and Overriding Methods

#region Public Methods

        public static void WriteToLog(String str)
        {
            // Prefixes messages from static code so they can be told apart from per-device
            // messages, which carry the serial number.
            MicroXDevice.WriteToLog("MicroLite I [static]: " + str);
        }

        public override void Log(String str)
        {
            // Messages that start with "Object" are also written to the console; all messages go
            // to the shared log with the serial number prefix.
            if (str.StartsWith("Object"))
            {
                Console.Write(str);
            }
            MicroXDevice.WriteToLog("MicroLite I [" + SerialNumber + "]: " + str);
        }


        #region Device Updating

        public override void ShutDownDevice()
        {
            // The literal is passed as a key to SettingsFile.BaseSettings.GetString.
            String message = SettingsFile.BaseSettings.GetString("Please reconnect the MicroLite in order to enable the software to communicate with it.");

            // Attempt to show message box. If method fails, attempt to launch low level message box.
            try
            {
                ShowMessage(message);
            }
            catch (Exception)
            {
                try
                {
                    // use delegate to communicate with GUI thread
                    if (ParentCoordinator.Parent.InvokeRequired)
                    {
                        CallbackFunction d = ShutDownDevice;
                        ParentCoordinator.Parent.Invoke(d);
                    }
                    else
                    {
                        MessageBox.Show(ParentCoordinator.Parent, message);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Whether or not a message was shown, the device is removed and its UID is
            // unregistered from the communication manager.
            Remove();
            ParentCoordinator.CommManager.RemoveDevice(UID);
        }

        #endregion

        protected override void AddInternalDigitalTemperatureSensor()
        {
            // Slot 0 holds the internal temperature entry that is used for the device's alarm
            // values.
            SensorInfoList[0] = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.InternalDigitalTemperature], new WorkerDelegate(AlarmDelayWorker_DoWork));
            SensorInfoList[0].SensorInput = 0;
            SensorInfoList[0].SensorType = SensorTypeEnum.InternalDigitalTemperature;
            SensorInfoList[0].SensorExists = true;
            // The back-reference to this logger is set only when SupportsYuvalV2 is true;
            // otherwise it is null.
            SensorInfoList[0].deviceInfo = SupportsYuvalV2 ? (this as GenericLogger) : null;
            // The active flag follows the internal temperature alarm in the last status; it is
            // false before the opcode list exists.
            SensorInfoList[0].ActiveSensor = OpCodes != null ? 
                    ((MicroLabAPI.OpCodes.ML1.Status)OpCodes.Status).InternalTemperatureAlarm.Active : false; //On MicroLite I, there is no internal temperature sensor. It is used only for the alarms.
            // Alarms for slot 0 are initialized once its fields are set.
            InitializeAlarms(0);
        }

#endregion Public Methods

#region Private Methods

        /// <summary>
        /// Formats every byte as two uppercase hex digits followed by a space, so {0x0A, 0xFF}
        /// becomes "0A FF ".
        /// </summary>
        private string ByteArrayToHexString(byte[] ReceivedByteArray)
        {
            String retStr = "";
            for (int i = 0; i < ReceivedByteArray.Length; ++ i)
            {
                retStr = retStr + ReceivedByteArray[i].ToString("X2") + " ";
            }
            return retStr;
        }

        /// <summary>
        /// Same format over the range from StartIndex up to, but not including, EndIndex.
        /// </summary>
        private string ByteArrayToHexString(byte[] ReceivedByteArray, int StartIndex, int EndIndex)
        {
            String retStr = "";
            for (int i = StartIndex; i < EndIndex; i++)
            {
                retStr = retStr + ReceivedByteArray[i].ToString("X2") + " ";
            }
            return retStr;
        }

        /// <summary>
        /// Adds incoming bytes to the ring buffer, then takes complete, checksum-valid packets from
        /// the front and passes each to Analyze. A partial packet stays in the buffer until later
        /// calls complete it. Exceptions are logged and not rethrown, so a bad chunk never stops
        /// the listener.
        /// </summary>
        public void OnDataReceived(byte[] ReceivedByteArray)
        {
            try
            {
                if (null == SerialBuffer)
                {
                    SerialBuffer = new byte[SerialBufferSize];
                    StartSerialBufferIndex = EndSerialBufferIndex = 0;
                }

                // Null or empty input changes nothing, apart from the first-use allocation above.
                if (ReceivedByteArray != null && ReceivedByteArray.Length > 0)
                {
                    for (int i = 0; i < ReceivedByteArray.Length; ++i)
                    {
                        SerialBuffer[EndSerialBufferIndex] = ReceivedByteArray[i];
                        // Stops copying when the write position is one step behind the read
                        // position; the remaining bytes of this chunk are dropped.
                        if (EndSerialBufferIndex + 1 == StartSerialBufferIndex)
                        {
                            break;
                        }
                        EndSerialBufferIndex = (EndSerialBufferIndex + 1) % SerialBufferSize;
                    }

                    // Each pass either consumes one byte, consumes one whole packet or stops to
                    // wait for more data.
                    while(StartSerialBufferIndex != EndSerialBufferIndex)
                    {
                        // Counts buffered bytes with wrap-around. If Start is 9990 and End is 2,
                        // there are 10000 - 9990 + 2 = 12 bytes. Fewer than 4 bytes can't be
                        // tested for a header, so it waits.
                        if ((StartSerialBufferIndex < EndSerialBufferIndex && EndSerialBufferIndex - StartSerialBufferIndex < 4) ||
                            (EndSerialBufferIndex < StartSerialBufferIndex && SerialBufferSize - StartSerialBufferIndex + EndSerialBufferIndex < 4))
                        {
                            break;
                        }

                        // Header bytes are read modulo the buffer size, so a header split across
                        // the end of the array is still found.
                        bool isStatus = SerialBuffer[StartSerialBufferIndex] == MicroLiteStatusHeader[0] &&
                            SerialBuffer[(StartSerialBufferIndex + 1) % SerialBufferSize] == MicroLiteStatusHeader[1] &&
                            SerialBuffer[(StartSerialBufferIndex + 2) % SerialBufferSize] == MicroLiteStatusHeader[2];
                        bool isDownloadPacket = SerialBuffer[StartSerialBufferIndex] == MicroLiteDownloadHeader[0] &&
                            SerialBuffer[(StartSerialBufferIndex + 1) % SerialBufferSize] == MicroLiteDownloadHeader[1] &&
                            SerialBuffer[(StartSerialBufferIndex + 2) % SerialBufferSize] == MicroLiteDownloadHeader[2];

                        // A byte that does not begin either header is discarded one at a time,
                        // which resynchronizes the stream after noise or a partial packet.
                        if (!isStatus && !isDownloadPacket)
                        {
                            StartSerialBufferIndex = (StartSerialBufferIndex + 1) % SerialBufferSize;
                            continue;
                        }

                        // Status packets are 67 bytes and download packets 245, headers and
                        // trailing checksum included; both fit in a byte, as does the loop counter
                        // below.
                        byte packetSize = 67;
                        long checksum = 0;

                        if (isDownloadPacket)
                        {
                            packetSize = 245;
                        }

                        // Same wrap-around count as above. If a full packet has not arrived yet,
                        // the header is left in place and parsing waits for the next chunk.
                        if ((StartSerialBufferIndex < EndSerialBufferIndex && EndSerialBufferIndex - StartSerialBufferIndex < packetSize) ||
                            (EndSerialBufferIndex < StartSerialBufferIndex && SerialBufferSize - StartSerialBufferIndex + EndSerialBufferIndex < packetSize))
                        {
                            break;
                        }
                        
                        // Copies the packet out and moves the read index past it, summing every
                        // byte, including the checksum byte, along the way.
                        DataReceived = new byte[packetSize];
                        for (byte idx = 0; idx < packetSize; ++idx)
                        {
                            DataReceived[idx] = SerialBuffer[StartSerialBufferIndex];
                            checksum += DataReceived[idx];
                            StartSerialBufferIndex = (StartSerialBufferIndex + 1) % SerialBufferSize; 
                        }
                        // The last byte must equal the sum of all the other bytes modulo 256. For
                        // example, if the first 66 bytes of a status packet sum to 0x1234, the
                        // last byte must be 0x34.
                        if ((byte)((checksum - DataReceived[packetSize - 1]) % 256) == DataReceived[packetSize - 1])
                        {
                            Log(ByteArrayToHexString(DataReceived));
                            Analyze(DataReceived);
                        }
                        else
                        {
                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                            {
                                byte rightCheckSum = (byte)((checksum - DataReceived[packetSize - 1]) % 256);
                                byte wrongCheckSum = DataReceived[packetSize - 1];
                                Log("*** CheckSum Error ***\n");
                                Log("Right CheckSum = " + rightCheckSum.ToString("X") + "\n");
                                Log("Wrong CheckSum = " + wrongCheckSum.ToString("X") + "\n");
                                // Debug output of the raw bytes of the rejected packet, taken from
                                // the buffer positions it was just copied from.
                                Log(" -  (" + (StartSerialBufferIndex - packetSize) + "-" + EndSerialBufferIndex + ") : " + ByteArrayToHexString(SerialBuffer, StartSerialBufferIndex - packetSize, StartSerialBufferIndex) + " ");
                            }
                            // On a checksum failure, everything buffered is dropped and both
                            // indices return to 0, so parsing starts over with the next chunk.
                            Array.Clear(SerialBuffer, 0, EndSerialBufferIndex);
                            StartSerialBufferIndex = EndSerialBufferIndex = 0;
                        }
                    }
                    // Once every byte is consumed, the indices are reset to 0 so the next chunk is
                    // written from the start of the array.
                    if (StartSerialBufferIndex == EndSerialBufferIndex)
                    {
                        Array.Clear(SerialBuffer, 0, EndSerialBufferIndex);
                        StartSerialBufferIndex = EndSerialBufferIndex = 0;
                    }

                }
            }
            catch (Exception ex)
            {
                Log("ERROR OnDataReceived\n"+ex.Message + "\n");
            }
        }

        /// <summary>
        /// Polls the port for pending bytes while the device is online, has a connection and is not
        /// cancelled. Dispose ends the loop by setting Offline and cancelling the worker.
        /// </summary>
        private void DataArrivedListener_DoWork(object sender, DoWorkEventArgs e)
        {
            while (false == Offline && SerialConnection != null && false == DataArrivedListener.CancellationPending)
            {
                try
                {
                    uint numberOfBytesToRead = 0;
                    numberOfBytesToRead = SerialConnection.GetInBufferCount();
                    if (numberOfBytesToRead > 0)
                    {
                        byte[] ReceivedByteArray = new byte[numberOfBytesToRead];
                        uint numOfBytesRead = 0;
                        SerialConnection.Read(ReceivedByteArray, numberOfBytesToRead, out numOfBytesRead);
                        // A short read is not passed on; those bytes are skipped, and the error is
                        // logged only in debug mode.
                        if (numOfBytesRead == numberOfBytesToRead)
                        {
                            OnDataReceived(ReceivedByteArray);
                        }
                        else if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        {
                            Log("Error reading bytes from serial connection.");
                        }
                    }
                    Thread.Sleep(DATA_POLLING_INTERVAL);
                }
                catch (Exception ex)
                {
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    {
                        Log(ex.Message);
                    }
                }
            }
        }
        private void DataArrivedListener_DoWork_ZAK(object sender, DoWorkEventArgs e)
        {
            while (false == Offline && null != SerialConnection && false == DataArrivedListener.CancellationPending)
            {
                try
                {
                    uint numberOfBytesToRead = 0;
                    uint lastRead = 0;
                    numberOfBytesToRead = SerialConnection.GetInBufferCount();
                    while (lastRead != numberOfBytesToRead && !DataArrivedListener.CancellationPending)
                    {
                        Log("(" + numberOfBytesToRead + ")");
                        Thread.Sleep(WAIT_FOR_DATA);
                        lastRead = numberOfBytesToRead;
                        numberOfBytesToRead = SerialConnection.GetInBufferCount();
                    }
                    if (numberOfBytesToRead > 0)
                    {
                        Log("NumberOfBytesToRead = " + numberOfBytesToRead);
                        byte[] ReceivedByteArray = new byte[numberOfBytesToRead];
                        uint numOfBytesRead = 0;
                        SerialConnection.Read(ReceivedByteArray, numberOfBytesToRead, out numOfBytesRead);
                        if (numOfBytesRead == numberOfBytesToRead)
                        {
                            Log("MicroLite read successfully " + BitConverter.ToString(ReceivedByteArray));
                            Analyze(ReceivedByteArray);
                        }
                        else if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        {
                            Log("Error reading bytes from serial connection.");
                        }
                    }
                    Thread.Sleep(DATA_POLLING_INTERVAL);
                }
                catch (Exception ex)
                {
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    {
                        Log(ex.Message);
                    }
                }
            }
        }

        private void Analyze(byte[] data)
        {
            ErrorCodeEnum firstErr;
            // Passes the framed packet to the ML1 opcode list. Only two outcomes lead to further
            // action here; every other result is ignored.
            AnalysisResultEnum anaRes = OpCodes.Analyze(data, out firstErr);
            if (AnalysisResultEnum.FinishedDownloading == anaRes)
            {
                // Marks unsaved data and resets the save counter before subscribers hear about the
                // new data.
                NewDataWasAddedSinceLastSave = true;
                saveDataFilesCounter = 0;
                InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));
                // Alarm checks run only after the last download packet, when the last sample
                // values are final.
                if (CurrentDownloadPacketNumber == NumberOfDownloadPackets)
                {
                    CheckForDownloadAlarm();
                }
            }
            else if (AnalysisResultEnum.DownloadNextPacket == anaRes)
            {
                // Requests the next download packet.
                DownloadNext();
            }
        }

        protected override void CheckForDownloadAlarm()
        {
            // Checks the last sample of each active sensor; an error on one sensor is swallowed so
            // the others are still checked.
            for (int i = 0; i < ActiveSensorCount; i++)
            {
                if (SensorInfoList[i].ActiveSensor)
                {
                    try
                    {
                        CheckForAlarm((SensorIndexEnum)i, SensorInfoList[i].LastSampleValue);
                    }
                    catch (Exception) { }
                }
            }
        }

        protected override void CheckForAlarm(SensorIndexEnum SensorIndex, float Reading)
        {
            //For the Removable temperature, we use the property that we don't need to add low alarm if there's a high one and vice versa
            if (Reading > SensorInfoList[(Int32)SensorIndex].HighAlarmValue)
            {
                SensorInfoList[(Int32)SensorIndex].AlarmStatus = AlarmStatusEnum.HighAlarm;
                AlarmStatus = true;
            }
            else if (Reading < SensorInfoList[(Int32)SensorIndex].LowAlarmValue)
            {
                SensorInfoList[(Int32)SensorIndex].AlarmStatus = AlarmStatusEnum.LowAlarm;
                AlarmStatus = true;
            }
            else
            {
                SensorInfoList[(Int32)SensorIndex].AlarmStatus = AlarmStatusEnum.Normal;
                AlarmStatus = false;
            }

            // The icon is refreshed only when an icon box is attached.
            if (null != DeviceIconBox)
            {
                DeviceIconBox.UpdateIcon();
            }
        }

#endregion Private Methods

#region Event Handling Methods

        protected override void OnStatusArrived()
        {
            // Runs under StatusReceivedLock, so status updates from different threads don't
            // interleave.
            lock (StatusReceivedLock)
            {
                // KeepAlive compares against this time to decide whether to poll status again.
                LastCommunicationTime = DateTime.Now;

                // Only the first true assignment takes effect, and it also starts the keep-alive
                // thread.
                Ready = true; //Now we can send commands
                IgnoreDownload = false;

                // Completes the pending Status opcode before the status fields are read.
                EndInvokeOpCode(GenericOpCodeEnum.Status);

                Comment = OpCodes.Status.Comment.Trim();
                try
                {
                    // Throws when the reported serial number can't be converted; the device is
                    // then shown with serial number 0.
                    SerialNumber = Convert.ToUInt32(OpCodes.Status.SN);
                }
                catch(Exception)
                {
                    SerialNumber = 0; //This can happen if, for example, a production machine is blank, meaning it has been zeroed but not set yet.
                }

                Log("Status arrived for [ " + this + " ]");

                AlarmDelay = OpCodes.Status.AlarmDelay;
                // Both alarm directions are enabled for slot 0, with bounds copied from the
                // status's internal temperature alarm.
                SensorInfoList[0].ActiveHighAlarm = true;
                SensorInfoList[0].ActiveLowAlarm = true;
                SensorInfoList[0].HighAlarmValue = OpCodes.Status.InternalTemperatureAlarm.High.ToFloat(); //This can be the high or low alarm, but because the user will never have the option to set it to Camera nor Off (at least not in the device's UI) it will alaways be either ON or OFF, and set at the "High" member.
                SensorInfoList[0].LowAlarmValue = OpCodes.Status.InternalTemperatureAlarm.Low.ToFloat();

                // The device reports Fahrenheit; this property stores the opposite.
                ShowTemperatureInCelsius = !OpCodes.Status.Fahrenheit;
                CyclicMode = OpCodes.Status.CyclicMode;
                NumberOfSamplesToAverage = OpCodes.Status.AveragePoints;
                FirmwareVersion = OpCodes.Status.FirmwareVersion;
                PCBVersion = OpCodes.Status.PCBAssembly;
                StatusRun = OpCodes.Status.RunMode;
                BatteryLevel = OpCodes.Status.BatteryLevel;
                // StatusRun and Running are both set from the same RunMode flag.
                Running = OpCodes.Status.RunMode;
                TimeBetweenSamples = OpCodes.Status.Interval;

                if (DeviceIconBox != null && DeviceIconBox.DeviceLabel != null)
                {
                    DeviceIconBox.Caption = Comment;
                }

                // At identification stage 0, the device is passed to SortOutNewDevice. Otherwise
                // sensors, image and listeners are refreshed, and setup info is recorded if it
                // changed.
                if (0 == IdentificationStage)
                {
                    SortOutNewDevice(this);
                }
                else
                {
                    PopulateSensorInfo();
                    UpdateImage();

                    InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this)); // This is for the existing list

                    SetupInfoList.AddDeviceSetupInfoIfSetupWasChanged((GenericLogger)this);
                }

                
                base.OnStatusArrived();
				// The flag is cleared before Run is called, because Run does nothing while
				// RunAfterSetup is still true.
				if (RunAfterSetup)
                {
                    RunAfterSetup = false;
                    Run();
                }

                // Restarts the keep-alive thread if the earlier one has ended, for example after
                // the device went offline.
                RunKeepAlive();
            }
        }


        public override UnitFunctionalityEnum[] UnitFunctionalities
        {
            get
            {
                // CyclicRun, PushToRun and TimerRun are always listed; TestMode is added only in
                // production mode.
                List<UnitFunctionalityEnum> ret = new List<UnitFunctionalityEnum>();

                ret.Add(UnitFunctionalityEnum.CyclicRun);

                if (SettingsFile.BaseSettings.ProductionMode)
                {
                    ret.Add(UnitFunctionalityEnum.TestMode);
                }
                ret.Add(UnitFunctionalityEnum.PushToRun);
                ret.Add(UnitFunctionalityEnum.TimerRun);

                return ret.ToArray();
            }
        }

#endregion Event Handling Methods

#region Internal and Private Static Methods

#endregion Internal and Private Static Methods

#region Pure Virtual Methods

        protected override void AddInternalNTCSensor()
        {
            throw new NotImplementedException();
        }

        protected override void RegisterFirmwareForm(Forms.Common.Firmware.FirmwareForm FWForm)
        {
            throw new NotImplementedException();
        }

        public override void SetFirmwareAutoUpdateMode(bool EnableAutoUpdate)
        {
            throw new NotImplementedException();
        }

        protected override void StartAutoFirmwareUpload(bool checkPassword, bool requireStopMode)
        {
            throw new NotImplementedException();
        }

        public override APIResult InvokeOpCodeAux(GenericOpCodeEnum GenericOpCode)
        {
            switch (GenericOpCode)
            {
                case GenericOpCodeEnum.Status:
                    // A status request uses GetStatus as its command and
                    // DefaultOnFailedMethodArray, whose handler re-queues a wake-up.
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(GetStatus), null, DefaultOnFailedMethodArray);

                case GenericOpCodeEnum.WakeUp:
                    // A wake-up uses MicroLiteIWakeUp, passes WokeUp in the delegate array and
                    // uses the wake-up retry count instead of the default.
                    return OpCodes.InvokeOpCode(GenericOpCode, new APICommandDelegate(this.MicroLiteIWakeUp), null, new APICommandDelegate[] { WokeUp }, MicroLabAPI.OpCodes.ML1.OpCodes.OpCodeRequestRetries.WakeUp);

                default:
                    // All other opcodes are handled by the base class.
                    return base.InvokeOpCodeAux(GenericOpCode);
            }
        }

        #endregion Pure Virtual Methods

        public override SensorTypeEnum ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum SensorType)
        {
            throw new NotSupportedException();
        }

        public override void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo)
        {
            throw new NotImplementedException();
        }

        public override void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo)
        {
            throw new NotImplementedException();
        }

        public override SensorInformation GetBySensorType(ExternalSensorTypeEnum value)
        {
            throw new NotImplementedException();
        }

        public override ExternalSensorTypeEnum GetExternalSensorType(SensorTypeEnum value)
        {
            throw new NotImplementedException();
        }

        public override SensorInformation[] GetStaticSensors()
        {
            throw new NotSupportedException();
        }

        public override void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
        {
            throw new NotImplementedException();
        }

        public override void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
        {
            throw new NotImplementedException();
        }

        public override void AddExternalNTCSensor(out SensorInformation SensorInfo)
        {
            throw new NotImplementedException();
        }

        public override void AddExternalNTCSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
        {
            throw new NotImplementedException();
        }

        public override bool LegitExternalSensorType(SensorTypeEnum sensorTypeEnum)
        {
            throw new NotImplementedException();
        }

#region Serialization

        public MicroLiteIDevice(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }

        [OnDeserialized]
        public void OnDeserialization(StreamingContext ctxt)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
        }

#endregion Serialization

#region Inherited From IDisposable

        private APIResult Reconnect()
        {
            SerialConnection.Reconnect();

            return WakeUp();
        }

        /// <summary>
        /// Wake-up starts at the slow baud rate; WokeUp later switches to the fast rate. A failed
        /// baud switch is only logged, and the wake-up opcode is queued anyway.
        /// </summary>
        public APIResult WakeUp()
        {
            if (Offline == false)
            {
                if (SerialConnection.SetSettings(MicroLiteISlowBaud))
                {
                    Log("Switching to baud rate " + MicroLiteISlowBaud);
                }
                else
                {
                    Log("**** Failed to switch to baud rate " + MicroLiteISlowBaud);
                }
                return ((MicroLabAPI.OpCodes.ML1.OpCodeList)OpCodes).AddWakeUpToList(GenericOpCodeEnum.WakeUp);
            }
            else
            {
                // An offline device gets MaterialFailure and nothing is queued.
                return APIResult.MaterialFailure;
            }
        }

        public override void Dispose()
        {
            // Offline is set first so that the listener loop and the keep-alive thread both leave
            // their loops.
            Offline = true;
            // The worker is cancelled and disposed only while it is running.
            if (null != DataArrivedListener && DataArrivedListener.IsBusy)
            {
                DataArrivedListener.CancelAsync();
                DataArrivedListener.Dispose();
            }

            // The port is closed after the listener is told to stop.
            if (null != SerialConnection)
            {
                SerialConnection.Close();
            }

            base.Dispose();
        }

        #endregion Inherited From IDisposable

        #region Opcode Functions

        public override APIResult Run()
        {
            // Checks run in order: offline, then not ready or not runnable, then a pending
            // RunAfterSetup.
            if (Offline == true)
            {
                return APIResult.DeviceOffline;
            }
            if (Ready == false || Runnable == false)
            {
                return APIResult.Failure;
            }
            else
            {
                // While RunAfterSetup is set, NoError is returned without running; OnStatusArrived
                // clears the flag and calls Run again.
                if (RunAfterSetup == false)
                {
                    return base.Run();
                }
            }
            return APIResult.NoError;
        }

        public override APIResult SetDFU()
        {
            // Returns DeviceOffline when offline and Busy when online but not yet ready; only a
            // ready device gets the opcode.
            if (Offline)
            {
                return APIResult.DeviceOffline;
            }
            else if (Ready)
            {
                return InvokeOpCode(GenericOpCodeEnum.SetDFU);
            }
            return APIResult.Busy;
        }

        public override APIResult EraseEprom()
        {
            // Same checks as SetDFU: DeviceOffline, then the opcode if ready, otherwise Busy.
            if (Offline)
            {
                return APIResult.DeviceOffline;
            }
            else if (Ready)
            {
                return InvokeOpCode(GenericOpCodeEnum.EraseEprom);
            }
            return APIResult.Busy;
        }

        protected override APIResult DownloadAcked(OpCodeInvokerArgs args)
        {
            return APIResult.NoError;
        }

        public override APIResult GetCalibration()
        {
            // Runs the opcode at once and always returns NoError, whatever the opcode does.
            OpCodes.GetCalibration.Run();
            return APIResult.NoError;
        }

        public override APIResult SetCalibration(Form parent, ProcessingRequestMessages msgs)
        {
            OpCodes.SetCalibration.Run();
            return APIResult.NoError;
        }

        public override APIResult TimerRun()
        {
            OpCodes.TimerRun.Run();
            return APIResult.NoError;
        }

        protected override APIResult UpdateCalibration()
        {
            return APIResult.NoError;
        }

        public override APIResult FirmwareUpload()
        {
            OpCodes.FirmwareUpload.Run();
            return APIResult.NoError;
        }

        public override APIResult FirmwareUploadDone()
        {
            OpCodes.FirmwareUploadDone.Run();
            return APIResult.NoError;
        }

        public override APIResult Setup()
        {
            OpCodes.Setup.Run();
            return APIResult.NoError;
        }

        public override APIResult AutoSetup(bool Autorun, bool RunAfterSetup, SensorInformation sensorInformation)
        {
            // Runs the same Setup opcode as Setup.
            OpCodes.Setup.Run();
            return APIResult.NoError;
        }

        public override APIResult SetSN()
        {
            OpCodes.SetSN.Run();
            return APIResult.NoError;
        }

        protected override APIResult RunStarted(OpCodeInvokerArgs args)
        {
            return APIResult.NoError;
        }

        /// <summary>
        /// Any opcode failure routed here leads to a new wake-up sequence, which re-sends at the
        /// slow baud rate.
        /// </summary>
        protected APIResult OnFailedOpCode(OpCodeInvokerArgs args)
        {
            return WakeUp();
        }


        protected override APIResult DefaultSetup()
        {
            throw new NotImplementedException();
        }

        protected override APIResult DefaultSetup(SensorInformation SensorInfo)
        {
            throw new NotImplementedException();
        }

        #endregion Opcode Functions

        #region Methods specific to MicroLite I
        /// <summary>
        /// Switches the port to the fast baud rate, then sends the opcode recorded in
        /// PreWakeUpCommand, if one is set.
        /// </summary>
        protected APIResult WokeUp(OpCodeInvokerArgs args)
        {
            Log("Switching to baud rate " + MicroLiteIFastBaud);
            SerialConnection.SetSettings(MicroLiteIFastBaud);
            if (OpCodes.PreWakeUpCommand != GenericOpCodeEnum.None)
            {
                return InvokeOpCode(OpCodes.PreWakeUpCommand);
            }
            return APIResult.NoError;
        }

        #endregion  Methods specific to MicroLite I

        #region Boomerang related functions

        public override APIResult GetBoomerangInfo()
        {
            throw new NotImplementedException();
        }

        protected override APIResult GetBoomerangInfo(OpCodeInvokerArgs args)
        {
            throw new NotImplementedException();
        }

        protected override APIResult SetBoomerangNextStep(OpCodeInvokerArgs args)
        {
            throw new NotImplementedException();
        }

        public override APIResult GetBoomerangFinish()
        {
            throw new NotImplementedException();
        }

        public override APIResult SetBoomerangInfo()
        {
            throw new NotImplementedException();
        }

        protected override APIResult SetBoomerangInfo(OpCodeInvokerArgs args)
        {
            throw new NotImplementedException();
        }

        #endregion Boomerang related functions

        public override APIResult DownloadTimeStamps()
        {
            throw new NotSupportedException();
        }

        public override APIResult GetDefaultCalibrationMode()
        {
            throw new NotImplementedException();
        }

        public override APIResult SetDefaultCalibrationMode(bool enabled)
        {
            throw new NotImplementedException();
        }
    }
}
