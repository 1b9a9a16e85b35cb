/*
 * Drives one Bluetooth LE temperature and humidity logger through a GATT client. It connects in
 * staged steps, sends short command frames, decodes the replies, downloads stored samples, and
 * writes setup, alarm, calibration and boomerang settings. Outgoing work is enqueued as command
 * values, and a 2-second timer sends one per tick. Each phase also records its commands in a
 * tracking list; acknowledgements empty that list, and the timer treats an empty list as the end
 * of the phase. Incoming notifications are queued and decoded in order on a background loop under
 * a lock, while connection stages are marshalled onto the parent form's thread.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AuxiliaryLibrary.MathLib;
using AuxiliaryLibrary.Tools;
using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Forms;
using DataNetBase.Report;
using DataNetBase.Sensors;
using MicroLabAPI.Communication;
using MicroLabAPI.Forms.BT06;
using MicroLabAPI.Forms.Common.Calibration;
using MicroLabAPI.Properties;
using MicroLabAPI.Settings;
using MicroLabAPI.SetupInformation;
using wclBluetooth;
using wclCommunication;
using System.Management;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// State below is shared between UI calls, System.Threading timer callbacks and the background
    /// decoding loop. Most coordination between them goes through commandsQueue, the four tracking
    /// lists, actionStage and a handful of boolean flags rather than through locks.
    /// </summary>
    [Serializable]
    public class BT06Device : BluetoothLogger, ISerializable, IDisposable, ICalibration
    {
        public static uint SerialNumberProductionIndex;
        public static int SamplesCapacity = 32768;

        /// <summary>
        /// The value -1 means no download-parameter reply has arrived yet. SendGetDownloadParams
        /// then asks for a count of 1, and HandleDownloadParams treats that first reply as a probe
        /// that only stores the real count and re-requests with it.
        /// </summary>
        private int in_numberOfDownloadSamples = -1;
        private BT06Opcodes.DeviceStatus inDeviceStatus = 0;
        /// <summary>
        /// Latest temperature in Celsius, taken from an advertisement or from the last downloaded
        /// sample. -1000 (NO_VAL) means unknown, and CreateStringInfoWithData leaves it out.
        /// CheckAlarms compares this value, and the humidity one below, against the alarm limits.
        /// </summary>
        public double in_AdvertisedTemperature = -1000;
        public double in_AdvertisedHumidity = -1000;
        /// <summary>
        /// Sampling interval in seconds, as read from or written to the device. It spaces download
        /// timestamps, sets the download-last timer period and chooses between the two keep-alive
        /// periods.
        /// </summary>
        private int in_downloadTimeInterval;

        private float inFirmwareVersion = 0;
        /// <summary>
        /// True when the device stores temperatures in Celsius. When false, downloaded, advertised
        /// and alarm temperatures are converted from Fahrenheit, so every temperature held in this
        /// object is Celsius. It stays false until storage info has been read or written.
        /// </summary>
        private bool in_downloadTemperatureIsC = false;
        private DateTime in_startDownloadTime;
        private DateTime in_endDownloadTime;
        private int in_downloadProtocolVersion;
        /// <summary>
        /// Raw boomerang text read back from the device; the init sequence clears it before
        /// requesting it again.
        /// </summary>
        private string in_boomerangString = "";
        /// <summary>
        /// Built by SendBoomerangString and sent in 15-character slices by SendBoomerangCommand. It
        /// must be set before any SendPDF command is performed, because the slices are cut from it
        /// at send time.
        /// </summary>
        private string sendBoomerangString;
        /// <summary>
        /// Ten offsets in device units, each clamped to ±20. Temperature calibration frames send
        /// slots 0–7 and humidity frames slots 0–9.
        /// </summary>
        private double[] CalibrationOffsets = new double[10];

        /// <summary>
        /// Service UUID that ConnectBT06ClientServices searches for among the device's services.
        /// The two characteristic UUIDs below are then matched against the characteristics of that
        /// service to find the notify (read) and write endpoints.
        /// </summary>
        public static readonly Guid LoggerService = new Guid(1816133633U, 46499, 62355, 224, 169, 229, 14, 36, 220, 202, 158);
        internal Guid BT06_Characteristic_read_guid = new Guid(1816133635U, 46499, 62355, 224, 169, 229, 14, 36, 220, 202, 158);
        internal Guid BT06_Characteristic_write_guid = new Guid(1816133634U, 46499, 62355, 224, 169, 229, 14, 36, 220, 202, 158);
        /// <summary>
        /// Holds the address string set by the UID constructor; its Name appears only in connection
        /// log lines.
        /// </summary>
        private DataSuiteBluetoothDevice dsBLEDevice = new DataSuiteBluetoothDevice();

        /// <summary>
        /// Notification payloads waiting to be decoded. LoggerDataReceived enqueues one and
        /// releases _signal once, so each wait in the processing loop is matched by exactly one
        /// item.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> _dataQueue = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Starts at zero, so the processing loop blocks until the first notification is queued.
        /// </summary>
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        /// <summary>
        /// OnCommandsTimer holds this lock so overlapping timer callbacks cannot dequeue and send
        /// at the same time. AnalyzeDataLock does the same for decoding received frames.
        /// </summary>
        protected object CommandsTimerLock = new object();
        protected object AnalyzeDataLock = new object();

        /// <summary>
        /// Used only to turn a reply's status byte into a ResultStatus value.
        /// </summary>
        private BT06Opcodes bt06Opcodes = new BT06Opcodes();
        /// <summary>
        /// Commands waiting to be sent, one per commands-timer tick, in enqueue order. Access is
        /// guarded by locking the queue object itself.
        /// </summary>
        private Queue<BT06Opcodes.BT06Commands> commandsQueue = new Queue<BT06Opcodes.BT06Commands>();
        /// <summary>
        /// These lists hold commands still awaiting an acknowledgement in the setup,
        /// connect-initialisation, run and calibration phases. Ack handlers remove entries,
        /// DeviceIsBusy is true while any list is non-empty, and OnCommandsTimer ends a phase once
        /// its list is empty.
        /// </summary>
        private List<BT06Opcodes.BT06Commands> setupList = new List<BT06Opcodes.BT06Commands>();
        private List<BT06Opcodes.BT06Commands> initList = new List<BT06Opcodes.BT06Commands>();
        private List<BT06Opcodes.BT06Commands> runList = new List<BT06Opcodes.BT06Commands>();
        private List<BT06Opcodes.BT06Commands> calibrateList = new List<BT06Opcodes.BT06Commands>();

        /// <summary>
        /// Connection steps in order. Each one is run by c_Connect on the form's thread after the
        /// stage timer fires, and the next one is scheduled only when the previous one succeeds.
        /// </summary>
        public enum ConnectClientStages
        {
            Connect,
            GetServices,
            GetCharecterstics
        }

        public class ConnectEventArgs : EventArgs
        {
            public ConnectClientStages Stage { get; set; }
            public bool Reconnect { get; set; }
        }

        #region Connection

        /// <summary>
        /// Raised by StartConnectEvent. Both usable constructors subscribe c_Connect, which runs
        /// the requested stage.
        /// </summary>
        public event EventHandler<ConnectEventArgs> ConnectEvent;

        protected virtual void OnConnectEvent(ConnectEventArgs e)
        {
            if (ConnectEvent != null)
            {
                ConnectEvent(this, e);
            }
        }

        /// <summary>
        /// Runs one connection stage. ConnectBT06 starts the link, and its connect callback and the
        /// service stage schedule the following stages through DoConnectionStage.
        /// </summary>
        private void c_Connect(object sender, ConnectEventArgs e)
        {
            switch (e.Stage)
            {
                case ConnectClientStages.Connect:
                    {
                        ConnectBT06(e.Reconnect);
                        break;
                    }
                case ConnectClientStages.GetServices:
                    {
                        ConnectBT06ClientServices();
                        break;
                    }
                case ConnectClientStages.GetCharecterstics:
                    {
                        ConnectBT06ClientCharcteristics();
                        break;
                    }
            }
        }


        /// <summary>
        /// Starts a fresh, non-reconnect connection at its first stage.
        /// </summary>
        public void StartConnectEvent()
        {
            StartConnectEvent(false, ConnectClientStages.Connect);
        }

        /// <summary>
        /// Raises ConnectEvent on the parent form's thread, so the GATT calls of every stage run
        /// there. From any other thread the call re-enters itself through the synchronous Invoke
        /// and then returns, so the handler runs exactly once and the caller waits for it.
        /// </summary>
        public void StartConnectEvent(bool reconnect, ConnectClientStages stage)
        {
            if (ParentForm.InvokeRequired)
            {
                // Dispatch to UI thread if necessary
                ParentForm.Invoke((MethodInvoker)delegate { StartConnectEvent(reconnect, stage); });

                return;
            }

            ConnectEventArgs e = new ConnectEventArgs();
            e.Reconnect = reconnect;
            e.Stage = stage;
            OnConnectEvent(e);
        }

        /// <summary>
        /// Remaining retries for one specific connect error code in ConnectBT06. ConnectionFailed
        /// restores it to NUM_CONNECTION_ATTEMPTS.
        /// </summary>
        private int ConnectionAttempts = 10;
        private const int CONNECTION_ATTEMPT_TIMEOUT = 100;
        /// <summary>
        /// Besides the retry count, this constant 10 also sizes the calibration offset loops, the
        /// minimum interval, a byte of the broadcast-parameter frame and the download-parameter
        /// length check. It also sets the 100-second connect timeout, so changing it changes all of
        /// these.
        /// </summary>
        private const int NUM_CONNECTION_ATTEMPTS = 10;
        /// <summary>
        /// Keep-alive periods in milliseconds. StartKeepAliveTimer uses the 20-second period when
        /// the sampling interval exceeds 30 seconds and the 40-second period otherwise.
        /// </summary>
        private const int KEEP_ALIVE_INTERVAL = 20000;        
        private const int KEEP_ALIVE_INTERVAL_SLOW = 40000;
        /// <summary>
        /// Download-last period in seconds as last set by StartDownloadLastTimer. DoDownloadLast
        /// also waits up to half of it, converted to milliseconds, for the link to become free.
        /// </summary>
        private int downloadLastInterval = 0;
        private const bool UsingKeepAlive = true;
        /// <summary>
        /// DownloadAll clears it and the end-of-download packet sets it again, so keep-alive
        /// GetTime polls are held back during a full download.
        /// </summary>
        private bool allowKeepAlive = true;

        /// <summary>
        /// GATT client created once by ConnectBT06 and reused across reconnects. Its connect and
        /// disconnect events are wired there, and its notification event is wired in the
        /// characteristic stage.
        /// </summary>
        private wclBluetooth.wclGattClient Client;
        private wclBluetooth.wclGattCharacteristic[] FCharacteristics;
        private wclBluetooth.wclGattService[] FServices;
        private wclBluetooth.wclGattService GattService;
        private wclBluetooth.wclGattCharacteristic readCharacteristic;
        private wclBluetooth.wclGattCharacteristic writeCharacteristic;
        /// <summary>
        /// Set by StartProcessingLoop so that only one decoding loop is started per device object.
        /// </summary>
        private bool _processingLoopIsRunning;


        /// <summary>
        /// The commands timer is created once, when the characteristics are found, and then fires
        /// every COMMANDS_TIMER_INTERVAL ms. The other timers are created on first use and paused
        /// with Change(-1, -1) rather than disposed.
        /// </summary>
        private System.Threading.Timer commandsTimer = null;
        private System.Threading.Timer connectTimer = null;
        private System.Threading.Timer ConnectStageTimer = null;
        private System.Threading.Timer KeepAliveTimer = null;
        private System.Threading.Timer dowloadLastDataTimer = null;
        private System.Threading.Timer analyzeDataTimer = null;
        /// <summary>
        /// Set when the connect timer starts. OnConnectTimer gives up once more than 100 seconds
        /// have passed since then.
        /// </summary>
        private DateTime startConnectionTime;
        /// <summary>
        /// Toggled by each connect-timer tick while connecting; UpdateImage shows the offline image
        /// when it is true and no image when it is false.
        /// </summary>
        private bool ConnectAnimationOn = false;
        private bool ConnectionTimerActive = false;

        /// <summary>
        /// Cleared after the first full init sequence is queued. Only after that does a missing
        /// client produce a message box.
        /// </summary>
        private bool firstConnection = true;
        /// <summary>
        /// Set once the init commands are queued. OnCommandsTimer finishes connecting only while
        /// this is set, the init list is empty and actionStage is InConnecting.
        /// </summary>
        private bool checkInitList = false;

        /// <summary>
        /// Last alarm state per sensor, so CheckAlarms raises SensorAlarmStatusChanged only when a
        /// sensor's state changes.
        /// </summary>
        private bool prevTemperatureAlarm = false;
        private bool prevHumidityAlarm = false;
        #endregion

     

        /// <summary>
        /// Stage that the next ConnectStageTimer tick will run.
        /// </summary>
        private ConnectClientStages ConnectClientStage;

        //
        //Setup Stages Functions
        //
        #region SetupStages

        enum ActionStages
        {
            None,
            DownloadStarted,
            WaitForData,
            WaitForEnd,
            InConnecting,
            StartRun
        }
        /// <summary>
        /// Current multi-step action. DownloadStarted decides whether frames not starting with 0x26
        /// are parsed as download data. InConnecting makes the init-list check count and drives the
        /// flashing icon. StartRun makes run acknowledgements apply. Only None lets archiving and
        /// saving proceed.
        /// </summary>
        ActionStages actionStage = ActionStages.None;

        #endregion


        /// <summary>
        /// Commands go out one per 2000 ms tick, so a queue of n commands takes roughly 2n seconds
        /// to drain. A ten-command setup therefore needs about 20 seconds before its final
        /// acknowledgement.
        /// </summary>
        private const int COMMANDS_TIMER_INTERVAL = 2000;
        /// <summary>
        /// Period of the connect-icon flashing.
        /// </summary>
        private const int CONNECT_FLASH_TIMER_INTERVAL = 700;
        private const int CONNECTION_STAGE_INTERVAL = 2000;

        /// <summary>
        /// Caps the samples requested per download-parameter request and sets how many samples
        /// arrive between next-block acks. StartDownloadLastTimer and DoDownloadLast also multiply
        /// seconds by it to get milliseconds.
        /// </summary>
        private const int DOWNLOAD_SAMPLES_PER_PACKET = 1000;
        /// <summary>
        /// Timestamp of the latest parsed download sample. Download-last requests start from this
        /// time, and the first-download scheduling adds one interval to it.
        /// </summary>
        private DateTime lastDownloadTime = new DateTime();
        /// <summary>
        /// True while only the samples since lastDownloadTime are being fetched. It changes the
        /// request frame, suppresses next-block acks and enables the clock check in
        /// ParseDownloadData.
        /// </summary>
        private bool inDownloadLastData = false;

        /// <summary>
        /// Samples counted since the last next-block ack; reset to zero whenever an ack is sent.
        /// </summary>
        private int numberOfPackerSamplesReceived = 0;
        private ProcessingRequest processingRequest;


        #region UI

        /// <summary>
        /// Set while a reconnect is running. ConnectBT06 ignores new connect requests until a stage
        /// finishes or fails and clears it.
        /// </summary>
        private bool inReconnectConnectBT06 = false;
        /// <summary>
        /// True from the client connect call until initialisation finishes or fails.
        /// ParseAdvertisment starts a reconnect only while it is false.
        /// </summary>
        private bool connecting = false;
        /// <summary>
        /// Keeps OnBT06ClientConnected from running the service stage twice. Only ConnectionFailed
        /// resets it.
        /// </summary>
        private bool clientConnected = false;
        /// <summary>
        /// Set after calibration frames are queued. OnCommandsTimer reports completion and restarts
        /// keep-alive once the calibration list empties.
        /// </summary>
        private bool inCalibration = false;

        #endregion

        #region CFR

        /// <summary>
        /// True from Setup until the setup list empties. It is shown in the status text and
        /// disables further setup and download-last ticks.
        /// </summary>
        private bool inSetup = false;
        /// <summary>
        /// Set when setup ends with a run requested, and cleared by the Run acknowledgement.
        /// </summary>
        private bool inStartRunningAfterSetup = false;

        #endregion

        #region Alarms

        /// <summary>
        /// True after connecting until the first full download is finalised. It blocks the Download
        /// menu item and makes FinalizeDownload start the boomerang worker and schedule
        /// download-last.
        /// </summary>
        private bool firstDownloadAfterConnect = false;
        /// <summary>
        /// Combined alarm state seen by the previous CheckAlarms call.
        /// </summary>
        private bool prevAlarmStatus = false;

        #endregion

        /// <summary>
        /// Time of the last low-battery email. Together with FirstBatteryCheck it limits the alert
        /// to the first advertisement processed, or to when the Hours component of the gap exceeds
        /// 12.
        /// </summary>
        private DateTime LastBatteryAlert = DateTime.Now;
        private bool FirstBatteryCheck = true;

        /// <summary>
        /// Sentinel for an unknown advertised value. Values are shown only when they are greater
        /// than it.
        /// </summary>
        private const int NO_VAL = -1000;

        #region Constructors

        public static Type Type
        {
            get { return typeof(BT06Device); }
        }

        /// <summary>
        /// Only the UID and serialization constructors are usable; this one always throws.
        /// </summary>
        public BT06Device()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the opcode list, setup wrapper and sensors through CustomInitialization, then
        /// stores the UID as the device's address string.
        /// </summary>
        public BT06Device(string UID)
            : base(UID)
        {
            CustomInitialization();
            DeviceType = DeviceTypes.Enums.BT06;
            this.ConnectEvent += new EventHandler<ConnectEventArgs>(c_Connect);
            dsBLEDevice.Addres_string = UID;
        }


        /// <summary>
        /// Deserialization constructor. It sets the device type and the connect handler but does
        /// not run CustomInitialization; the characteristic stage calls it later.
        /// </summary>
        public BT06Device(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            DeviceType = DeviceTypes.Enums.BT06;
            this.ConnectEvent += new EventHandler<ConnectEventArgs>(c_Connect);
        }

        ~BT06Device()
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            string str = st.ToString();
        }

        /// <summary>
        /// Attaches the coordinator and routes sensor and device alarm events to it, keeping any
        /// handlers that were already set.
        /// </summary>
        public void SetCoordinator(Coordinator coordinator)
        {
            ParentCoordinator = coordinator;
            if (SensorAlarmStatusChanged == null)
            {
                SensorAlarmStatusChanged = new SensorAlarmStatusChangedEventHandler(ParentCoordinator.SensorAlarmStatusChanged);
            }
            if (DeviceAlarmStatusChanged == null)
            {
                DeviceAlarmStatusChanged = new DeviceAlarmStatusChangedEventHandler(ParentCoordinator.DeviceAlarmStatusChanged);
            }
        }

        /// <summary>
        /// Creates the opcode list and the setup wrapper only when they are absent, so the repeated
        /// calls from the characteristic stage keep the existing ones. The sensor list is rebuilt
        /// on every call.
        /// </summary>
        protected override void CustomInitialization()
        {
            DeviceType = DeviceTypes.Enums.BT06;
            if (OpCodes == null)
            {
                OpCodes = new MicroLabAPI.OpCodes.BT06.OpCodeList(this);
            }
            if (SetupForm == null)
            {
                SetupForm = new SetupWrapper(UID, this);
            }
            SetDeviceSensors();
        }
        #endregion

        public override ProtocolTypeEnum Protocol
        {
            get { return ProtocolTypeEnum.BT06; }
        }

        private wclBluetoothManager WCLManager
        {
            get { return CommunicationManager.BLEManager.GetManager(); }
        }

        public override bool TimeStampEnabled
        {
            get { return true; }
        }

        public override int TreeViewImageIndex
        {
            get { return TreeViewImageKey.Key; }
        }

        public static ImageKey TreeViewImageKey
        {
            get { return new ImageKey(17, Resources.BluLiteTree); }
        }

        public override string FirmwareDeviceName
        {
            get { return staticFirmwareDeviceName; }
        }

        public override string DeviceTypeName
        {
            get
            {
                try
                {
                    return "BluLite";
                }
                catch
                {
                    return SettingsFile.BaseSettings.GetString("MSG1715");
                }
            }
        }


        /// <summary>
        /// Builds the multi-line status text shown for the device and in the calibration dialog. A
        /// setup or starting-run notice comes first. A deactivated device stops after the comment
        /// line, and each advertised reading is added only when it is above NO_VAL.
        /// </summary>
        public override string CreateStringInfoWithData(bool ForCalibration)
        {
            string strInfo = "";

            if (inSetup)
            {
                strInfo = "In Setup, please wait...\r\n\r\n";
            }
            else if (inStartRunningAfterSetup)
            {
                strInfo = "Starting run...\r\n\r\n";
            }

            strInfo += GetDeviceTypeName() + "\r\n";
            strInfo += GetSerialNumberFullString();
            strInfo += Comment + "\r\n";

            if (!ActiveDevice)
            {
                strInfo += "Deactivated\r\n";
                return strInfo;
            }

            // The battery line appears only once a positive level has been stored from an
            // advertisement.
            if (BatteryLevel > 0)
            {
                strInfo += GetBatteryString();
            }

            if (!Offline)
            {
                strInfo += GetFullVersionString();
            }

            //Loop on sensors and show description
            string offlineSensors = "";
            // Index 0 is the temperature sensor and index 1 the humidity sensor, the order the
            // rest of this class relies on.
            if (in_AdvertisedTemperature > NO_VAL)
            {
                SensorInformation sensor = SensorInfoList[0];
                offlineSensors += sensor.SensorName + ": ";
                double value = in_AdvertisedTemperature;

                // The value is held in Celsius and converted only for display, so 25.0 °C is shown
                // as 77.0 when settings use Fahrenheit.
                if (!SettingsFile.BaseSettings.CelsiusMode)
                {
                    value = TemperatureConverter.CelsiusToFahrenheit(value);
                }

                offlineSensors += value.ToString(sensor.FormatString) + sensor.SensorUnit;
                offlineSensors += "\r\n";
            }

            if (in_AdvertisedHumidity > NO_VAL)
            {
                SensorInformation sensor = SensorInfoList[1];
                offlineSensors += sensor.SensorName + ": ";
                double value = in_AdvertisedHumidity;

                offlineSensors += value.ToString(sensor.FormatString) + sensor.SensorUnit;
                offlineSensors += "\r\n";
            }

            strInfo += offlineSensors;

            return strInfo;
        }

        public override string GetFullVersionString()
        {
            return SettingsFile.BaseSettings.GetString("MSG541") + SettingsFile.BaseSettings.SPACE + inFirmwareVersion.ToString() + "\r\n";
        }

        /// <summary>
        /// Needs firmware 2.03 or later. The dialog is modal, and CalibrationMode stays set until
        /// it closes. While CalibrationDialog is non-null, ParseAdvertisment pushes fresh status
        /// text into it.
        /// </summary>
        public override void OpenCalibrationDialog()
        {
            if (inFirmwareVersion < 2.03f)
            {
                MessageBox.Show(new Form() { TopMost = true }, "To calibrate this device it needs firmware version 2.03 and above.");
                return;
            }

            if (!Offline)
            {
                try
                {
                    CalibrationMode = true;

                    CalibrationDialog = new CalibrationForm(this);
                    string str = CreateStringInfoWithData(true);
                    CalibrationDialog.UpdateOnlineData(str);
                    ((Form)CalibrationDialog).ShowDialog();
                }
                catch (Exception ex)
                {
                    MicroLogDevice.WriteToLog("ERROR OpenCalibrationDialog - " + ex.Message);
                }
                finally
                {
                    CalibrationDialog = null;
                    CalibrationMode = false;
                }
            }
        }
        /// <summary>
        /// Resets by sending neutral calibration. With gain 1 and offset 0, the one-point path
        /// yields a zero offset at every test point (5 × 1 + 0 − 5 = 0). The three-point paths zero
        /// the array directly. A running device gets a Stop queued first. Below firmware 2.03 it
        /// returns Success without sending anything, and when offline it returns Error.
        /// </summary>
        public override APIResult ResetCalibration(SensorTypeEnum sensorType, bool allInputs, bool run, Form parent)
        {
            if (inFirmwareVersion < 2.03f)
            {
                MessageBox.Show(new Form() { TopMost = true }, "To calibrate this device it needs firmware version 2.03 and above.");
                return APIResult.Success;
            }
            if (!Offline)
            {
                if (Running)
                {
                    Stop(false);
                }
                CalibrationParameters calibrationParameters = CreateResetedCalibrationParameters(sensorType, allInputs);
                calibrationParameters.Gain = 1f;
                calibrationParameters.Offset = 0f;
                calibrationParameters.ResetCalibration = true;
                calibrationParameters.SensorType = sensorType;
                return CreateCalibrationCommands(calibrationParameters, run, parent, Messages.Calibration.ResetMsgs);
            }

            return APIResult.Error;
        }

        public override APIResult ResetCalibration()
        {
            return ResetCalibration(SensorTypeEnum.Unknown, true, false, null);
        }



        /// <summary>
        /// Three-point calibration is offered except in production mode.
        /// </summary>
        public override bool Supports3PointCalibration
        {
            get
            {
                if (SettingsFile.BaseSettings.ProductionMode)
                {
                    return false;
                }
                return true;
            }
        }

        #region Get Setup

        /// <summary>
        /// Returns clones, so the caller can change the three-point flag without touching the live
        /// sensors. The flag is set from firmware 2.04 and forced off in production mode.
        /// </summary>
        public override ArrayList GetSetupSensorList()
        {
            ArrayList arrayList = new ArrayList();

            SensorInformation tempInfo = AuxiliaryLibrary.Tools.Transformation.Clone<SensorInformation>(SensorInfoList[0]);
            if (inFirmwareVersion >= 2.04f)
            {
                tempInfo.Use3PointCalibration = true;
            }
            if (SettingsFile.BaseSettings.ProductionMode)
            {
                tempInfo.Use3PointCalibration = false;
            }
            arrayList.Add(tempInfo);

            SensorInformation humidityInfo = AuxiliaryLibrary.Tools.Transformation.Clone<SensorInformation>(SensorInfoList[1]);
            if (inFirmwareVersion >= 2.04f)
            {
                humidityInfo.Use3PointCalibration = true;
            }
            if (SettingsFile.BaseSettings.ProductionMode)
            {
                humidityInfo.Use3PointCalibration = false;
            }
            arrayList.Add(humidityInfo);

            return arrayList;
        }

        /// <summary>
        /// No per-sensor default setup is needed, so it always succeeds.
        /// </summary>
        protected override APIResult DefaultSetup(SensorInformation SensorInfo)
        {
            return APIResult.Success;
        }
        #endregion

        #region Calibration

        public override bool SupportsYuvalV2
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fills CalibrationOffsets and queues the frames that write them, adding each to the
        /// calibration list so OnCommandsTimer can tell when all are acknowledged. From firmware
        /// 2.04 outside production mode, a temperature request uses the temperature frames.
        /// Otherwise the humidity frames are sent only when the humidity sensor has three-point
        /// data; if neither applies, only the configuration commit goes out. Older firmware or
        /// production mode sends one-point offsets on the humidity frames.
        /// </summary>
        protected override APIResult CreateCalibrationCommands(CalibrationParameters calibrationParameterInfo, bool run, Form parent, ProcessingRequestMessages msgs)
        {
            try
            {
                SensorInformation sensorInfo = this.SensorInfoList[0];
                SensorInformation humInfo = this.SensorInfoList[1];

                if (inFirmwareVersion >= 2.04f && !SettingsFile.BaseSettings.ProductionMode)
                {
                    if (calibrationParameterInfo.SensorType == SensorTypeEnum.InternalTemperature)
                    {
                        if (calibrationParameterInfo.ResetCalibration)
                        {
                            //Reset offset
                            for (int i = 0; i < NUM_CONNECTION_ATTEMPTS; i++)
                            {
                                CalibrationOffsets[i] = 0;
                            }
                        }
                        else
                        {
                            Calc3PointCalibrationOffsetsArray(sensorInfo.CalibrationInfo);
                        }

                        // Falls back to the coordinator's parent form when no parent is given.
                        ProcessCalibrationRequest(parent == null ? ParentCoordinator.Parent : parent, msgs);

                        Log("Start Calibration");

                        // Keep-alive stays paused until OnCommandsTimer restarts it when the
                        // calibration list empties.
                        StopKeepAliveTimer();

                        AddCommandToQueue(BT06Opcodes.BT06Commands.SetTemperatureCalibration1);
                        AddCalibrateCommand(BT06Opcodes.BT06Commands.SetTemperatureCalibration1);

                        AddCommandToQueue(BT06Opcodes.BT06Commands.SetTemperatureCalibration2);
                        AddCalibrateCommand(BT06Opcodes.BT06Commands.SetTemperatureCalibration2);
                    }

                    else if (humInfo.CalibrationInfo.Has3PointCalibration)
                    {
                        if (calibrationParameterInfo.ResetCalibration)
                        {
                            //Reset offset
                            for (int i = 0; i < NUM_CONNECTION_ATTEMPTS; i++)
                            {
                                CalibrationOffsets[i] = 0;
                            }
                        }
                        else
                        {
                            Calc3PointCalibrationOffsetsArray(humInfo.CalibrationInfo);
                        }

                        ProcessCalibrationRequest(parent == null ? ParentCoordinator.Parent : parent, msgs);

                        Log("Start Calibration");

                        StopKeepAliveTimer();

                        AddCommandToQueue(BT06Opcodes.BT06Commands.SetHumidityCalibration1);
                        AddCalibrateCommand(BT06Opcodes.BT06Commands.SetHumidityCalibration1);

                        AddCommandToQueue(BT06Opcodes.BT06Commands.SetHumidityCalibration2);
                        AddCalibrateCommand(BT06Opcodes.BT06Commands.SetHumidityCalibration2);
                    }
                }
                else
                {
                    // Turns the one-point gain and offset into ten offsets before the humidity
                    // frames are queued.
                    CalcCalibrationOffsetsArray(calibrationParameterInfo);

                    ProcessCalibrationRequest(parent == null ? ParentCoordinator.Parent : parent, msgs);

                    Log("Start Calibration");

                    StopKeepAliveTimer();

                    AddCommandToQueue(BT06Opcodes.BT06Commands.SetHumidityCalibration1);
                    AddCalibrateCommand(BT06Opcodes.BT06Commands.SetHumidityCalibration1);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.SetHumidityCalibration2);
                    AddCalibrateCommand(BT06Opcodes.BT06Commands.SetHumidityCalibration2);
                }


                // The configuration commit closes every calibration path. Its acknowledgement
                // removes it from the calibration list only while inCalibration is true.
                AddCommandToQueue(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
                AddCalibrateCommand(BT06Opcodes.BT06Commands.UpdateAllConfigurations);

                // From here OnCommandsTimer watches the calibration list.
                inCalibration = true;

                return APIResult.Success;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Copies the first stored calibration parameter set and replaces its gain and offset.
        /// </summary>
        public override CalibrationParameters CreateNewCalibrationParameters(SensorTypeEnum sensorType, byte sensorIndex, bool onePointsCalibration, float newGain, float newOffset)
        {
            SensorInformation systemSensorInfo = SensorInformation.GetSystemSensorInfo(sensorType);
            CalibrationParameters parameters2 = ((List<CalibrationParameters>)this.CalibrationParametersArray)[0].GetCopy();
            parameters2.Gain = newGain;
            parameters2.Offset = newOffset;
            return parameters2;
        }

        /// <summary>
        /// Expresses one-point calibration as ten offsets at test points 5, 15, …, 95. Each offset
        /// is the calibrated value minus the raw one, clamped to ±20. With gain 1.02 and offset
        /// −0.5, point 5 gives 5.1 − 0.5 − 5 = −0.4 and point 95 gives 96.9 − 0.5 − 95 = 1.4.
        /// </summary>
        private void CalcCalibrationOffsetsArray(CalibrationParameters CalibrationParameters)
        {
            double onTestValue = 5.0f;

            for (int i = 0; i < NUM_CONNECTION_ATTEMPTS; i++)
            {
                double calibratedValue = onTestValue * CalibrationParameters.Gain + CalibrationParameters.Offset;
                CalibrationOffsets[i] = calibratedValue - onTestValue;
                Log("Calibration offset " + i + ": " + onTestValue + " New val: " + calibratedValue + " ofst: " + (calibratedValue - onTestValue));
                // Clamping keeps each offset within ±20, so offset × 10 stays within ±200. That
                // range fits the one-byte-plus-sign-byte encoding used by the calibration frames.
                CalibrationOffsets[i] = Math.Min(20, CalibrationOffsets[i]);
                CalibrationOffsets[i] = Math.Max(-20, CalibrationOffsets[i]);
                onTestValue += 10;
            }
        }

        /// <summary>
        /// Two-segment calibration: slots below BT06CalibrationIndex use Gain1/Offset1 and the
        /// remaining slots use Gain2/Offset2. Temperature slots 0–7 stand for −20, −10, …, 50 and
        /// humidity slots 0–9 for 0, 10, …, 90. With BT06CalibrationIndex 3 for temperature, −20,
        /// −10 and 0 use the first pair and 10 through 50 the second.
        /// </summary>
        private void Calc3PointCalibrationOffsetsArray(CalibrationInformation CalibrationInfo)
        {
            if (CalibrationInfo.Parent.SensorType == SensorTypeEnum.InternalTemperature)
            {
                double onTestValue = -20;

                for (int i = 0; i < CalibrationInfo.BT06CalibrationIndex; i++)
                {
                    double calibratedValue = onTestValue * CalibrationInfo.Gain1 + CalibrationInfo.Offset1;
                    CalibrationOffsets[i] = calibratedValue - onTestValue;
                    CalibrationOffsets[i] = Math.Min(20, CalibrationOffsets[i]);
                    CalibrationOffsets[i] = Math.Max(-20, CalibrationOffsets[i]);
                    onTestValue += 10;
                }

                // The second loop continues onTestValue from where the first stopped, so slot i
                // always maps to −20 + 10·i.
                for (int i = CalibrationInfo.BT06CalibrationIndex; i < 8; i++)
                {
                    double calibratedValue = onTestValue * CalibrationInfo.Gain2 + CalibrationInfo.Offset2;
                    CalibrationOffsets[i] = calibratedValue - onTestValue;
                    CalibrationOffsets[i] = Math.Min(20, CalibrationOffsets[i]);
                    CalibrationOffsets[i] = Math.Max(-20, CalibrationOffsets[i]);
                    onTestValue += 10;
                }
            }
            else //Hum
            {
                // Humidity test points start at 0, so slot i maps to 10·i.
                double onTestValue = 0;

                for (int i = 0; i < CalibrationInfo.BT06CalibrationIndex; i++)
                {
                    double calibratedValue = onTestValue * CalibrationInfo.Gain1 + CalibrationInfo.Offset1;
                    CalibrationOffsets[i] = calibratedValue - onTestValue;
                    CalibrationOffsets[i] = Math.Min(20, CalibrationOffsets[i]);
                    CalibrationOffsets[i] = Math.Max(-20, CalibrationOffsets[i]);
                    onTestValue += 10;
                }

                // Fills through slot 9, matching the five values carried by each of the two
                // humidity frames.
                for (int i = CalibrationInfo.BT06CalibrationIndex; i < NUM_CONNECTION_ATTEMPTS; i++)
                {
                    double calibratedValue = onTestValue * CalibrationInfo.Gain2 + CalibrationInfo.Offset2;
                    CalibrationOffsets[i] = calibratedValue - onTestValue;
                    CalibrationOffsets[i] = Math.Min(20, CalibrationOffsets[i]);
                    CalibrationOffsets[i] = Math.Max(-20, CalibrationOffsets[i]);
                    onTestValue += 10;
                }
            }
            
        }

        #endregion

        /// <summary>
        /// Copies the alarm settings read from the device into both sensors, records a setup change
        /// when they differ, and announces fresh data. It then marks the device ready and online,
        /// stops the connect animation and starts keep-alive polling. OnCommandsTimer calls it when
        /// connect initialisation ends.
        /// </summary>
        protected override void OnStatusArrived()
        {
            if (SensorInfoList.Count == 0)
            {
                return;
            }

            var temperatureInfo = SensorInfoList[0];
            // The device has a single active flag per sensor, so the high and low alarm flags
            // always share it.
            temperatureInfo.ActiveHighAlarm = SensorInfoList[0].ActiveHighAlarm = OpCodes.Status.InternalTemperatureAlarm.Active;
            temperatureInfo.ActiveLowAlarm = SensorInfoList[0].ActiveLowAlarm = OpCodes.Status.InternalTemperatureAlarm.Active;
            temperatureInfo.HighAlarmValue = SensorInfoList[0].HighAlarmValue = OpCodes.Status.InternalTemperatureAlarm.High.ToFloat();
            temperatureInfo.LowAlarmValue = SensorInfoList[0].LowAlarmValue = OpCodes.Status.InternalTemperatureAlarm.Low.ToFloat();
            temperatureInfo.AlarmEnabled = SensorInfoList[0].AlarmEnabled = OpCodes.Status.InternalTemperatureAlarm.Active;

            // Setup history is appended only when the sensor's setup list exists.
            if (SensorsSetupInfoList.Count() > 0 && SensorsSetupInfoList[0] != null)
            {
                SensorsSetupInfoList[0].AddSensorSetupInfoIfSetupWasChanged(new MicroXSensorSetupInformation(temperatureInfo));
            }

            var humidityInfo = SensorInfoList[1];
            humidityInfo.ActiveHighAlarm = SensorInfoList[1].ActiveHighAlarm = OpCodes.Status.InternalHumidityAlarm.Active;
            humidityInfo.ActiveLowAlarm = SensorInfoList[1].ActiveLowAlarm = OpCodes.Status.InternalHumidityAlarm.Active;
            humidityInfo.HighAlarmValue = SensorInfoList[1].HighAlarmValue = OpCodes.Status.InternalHumidityAlarm.High.ToFloat();
            humidityInfo.LowAlarmValue = SensorInfoList[1].LowAlarmValue = OpCodes.Status.InternalHumidityAlarm.Low.ToFloat();
            humidityInfo.AlarmEnabled = SensorInfoList[1].AlarmEnabled = OpCodes.Status.InternalHumidityAlarm.Active;

            if (SensorsSetupInfoList.Count() > 0 && SensorsSetupInfoList[1] != null)
            {
                SensorsSetupInfoList[1].AddSensorSetupInfoIfSetupWasChanged(new MicroXSensorSetupInformation(humidityInfo));
            }

            InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));

            SetupInfoList.AddDeviceSetupInfoIfSetupWasChanged(this);

            // From here Stop and Run are accepted, since both check Ready.
            ReceivedStatus = true;
            Offline = false;
            Ready = true;

            StopConnectTimer();
            StartKeepAliveTimer();
        }





        #region Commands

        private void SendReadBTEncryption()
        {
            byte[] msg = StringToByteArray("2A 03 72 32 23");
            SendToLogger(msg);
        }

        #region Run/Stop/Status

        /// <summary>
        /// Every frame starts with 0x2A and ends with 0x23, and bytes 2 and 3 select the command.
        /// DoAnalayzeReceivedData switches on the same two bytes, so this frame's acknowledgement
        /// arrives as 0x52A0.
        /// </summary>
        private void SendRun()
        {
            string commandString = "2A 00 52 A0 23";
            Log("SendRun");
            byte[] msg = StringToByteArray(commandString);
            SendToLogger(msg);
        }

        /// <summary>
        /// Acknowledged as 0x52A1, which clears Running, stops download-last and may start a new
        /// run when restartRun is set.
        /// </summary>
        private void SendStop()
        {
            string commandString = "2A 00 52 A1 23";
            Log("SendStop");
            byte[] msg = StringToByteArray(commandString);
            SendToLogger(msg);
        }
        #endregion

        //Serial numbers
        private void SendGetSerialNumber()
        {
            // The reply 0x7241 carries the serial number that HandleGetSerialNumber parses.
            byte[] msg = StringToByteArray("2A 00 72 41 23");
            SendToLogger(msg);
        }

        #region Download

        /// <summary>
        /// Asks the device for the next block of samples. ParseDownloadData sends it after each
        /// full block, except when fetching only recent data.
        /// </summary>
        private void SendDownloadNextAck()
        {
            byte[] msg = StringToByteArray("2A 04 6c A1 01 23");
            SendToLogger(msg);
        }

        /// <summary>
        /// Builds the download-parameter request. Bytes 5–6 carry a little-endian sample count: 1
        /// for the first probe, then at most 1000, so 2500 pending samples give 1000 = E8 03. In
        /// download-last mode the count is zero, byte 4 becomes 2, and bytes 7–10 and 11–14 carry
        /// the start and end times as seconds since 1970 in UTC.
        /// </summary>
        private void SendGetDownloadParams()
        {
            byte[] msg = StringToByteArray("2A 0D 6C 00 00 01 00 00 00 00 00 00 00 00 00 23");

            if (in_numberOfDownloadSamples == -1)
            {
                msg[5] = 1;
                msg[6] = 0;
            }
            else
            {
                int downnum = Math.Min(in_numberOfDownloadSamples, DOWNLOAD_SAMPLES_PER_PACKET);
                msg[5] = (byte)(downnum & 0xFF);
                msg[6] = (byte)((downnum >> 8) & 0xFF);
            }

            if (inDownloadLastData)
            {
                msg[5] = 0;
                msg[6] = 0;
                // The start is the last parsed sample time and the end is now. BitConverter writes
                // the host byte order, which is little-endian on common PCs.
                DateTime start = new DateTime(1970, 1, 1);
                TimeSpan spanLast = lastDownloadTime.ToUniversalTime() - start;
                int startTime = (int)spanLast.TotalSeconds;

                DateTime nowTime = DateTime.Now;
                TimeSpan spanNow = nowTime.ToUniversalTime() - start;
                int endTime = (int)spanNow.TotalSeconds;

                // Nothing is sent when the start works out to exactly zero seconds; a negative
                // start is clamped to zero.
                if (startTime == 0)
                {
                    return;
                }
                startTime = Math.Max(0, startTime);

                byte[] bs = System.BitConverter.GetBytes(startTime);
                msg[4] = 2;
                msg[7] = bs[0];
                msg[8] = bs[1];
                msg[9] = bs[2];
                msg[10] = bs[3];

                bs = System.BitConverter.GetBytes(endTime);
                msg[11] = bs[0];
                msg[12] = bs[1];
                msg[13] = bs[2];
                msg[14] = bs[3];
                Log("SendGetDownloadParams times *** " + lastDownloadTime.ToString() + " - " + nowTime.ToString());
            }
            else
            {
                Log("SendGetDownloadParams DOWNLOAD ALL ");
            }

            SendToLogger(msg);
        }

        /// <summary>
        /// The reply 0x7202 is parsed by HandleReadStorageInfo.
        /// </summary>
        private void SendReadStorageInfo()
        {
            byte[] msg = StringToByteArray("2A 00 72 02 23");
            SendToLogger(msg);
        }


        /// <summary>
        /// Writes the sampling interval as little-endian bytes 4–5 and the Fahrenheit flag at byte
        /// 10 of a 20-byte frame. HandleReadStorageInfo reads the same fields at payload bytes 0–1
        /// and 6, four bytes earlier because reply payloads start after a four-byte header. Only
        /// the low 16 bits of the interval are sent, so 600 s goes out as 58 02.
        /// </summary>
        private void SendSetStorageInfo()
        {
            var interval = BitConverter.GetBytes((int)this.OpCodes.Setup.Interval);
            byte[] msg = new byte[20];
            msg[0] = 0x2A;
            msg[1] = 0x12;
            msg[2] = 0x43;
            msg[3] = 0x02;

            msg[4] = interval[0];
            msg[5] = interval[1];
            msg[10] = (byte)(OpCodes.Setup.Fahrenheit ? 1 : 0);
            msg[19] = 0x23;
            SendToLogger(msg);
        }



        /// <summary>
        /// The reply only sets in_downloadProtocolVersion.
        /// </summary>
        private void SendGetDownloadProtocolVersion()
        {
            byte[] msg = StringToByteArray("2A 00 6C 04 23");
            SendToLogger(msg);
        }

        /// <summary>
        /// Asks the device to start streaming samples. After this, frames not starting with 0x26
        /// are routed to HandleDownloadData while actionStage is DownloadStarted.
        /// </summary>
        private void SendStartDownload()
        {
            byte[] msg = StringToByteArray("2A 03 6C 01 23");
            SendToLogger(msg);
        }

        /// <summary>
        /// The reply 0x7242 carries the firmware version used by every 2.03 and 2.04 check.
        /// </summary>
        private void SendReadDeviceInformation()
        {
            byte[] msg = StringToByteArray("2A 03 72 42 23");
            SendToLogger(msg);
        }
        #endregion

        /// <summary>
        /// Writes the comment as the Bluetooth name: up to 15 ASCII characters in bytes 4–18 of a
        /// 20-byte frame prefilled with 0xFF. A shorter name is followed by 0xFF bytes, which
        /// HandleGetBluetoothName reads as its end. Longer names are cut to 15 characters.
        /// </summary>
        private void SendSetBluetoothName()
        {
            string name = OpCodes.Setup.Comment;
            byte[] bs = Encoding.ASCII.GetBytes(name);
            byte[] msg = new byte[20];
            msg = Enumerable.Repeat((byte)0xff, 20).ToArray();
            msg[0] = 0x2A;
            msg[1] = 0x12;
            msg[2] = 0x43;
            msg[3] = 0x33;

            int len = Math.Min(bs.Length, 15);
            Array.Copy(bs, 0, msg, 4, len);

            msg[19] = 0x23;
            SendToLogger(msg);
        }

        private void SendGetBluetoothName()
        {
            byte[] msg = StringToByteArray("2A 03 72 33 23");
            SendToLogger(msg);
        }

        /// <summary>
        /// Its acknowledgement 0x52A3 clears ClearStorage from the setup list and, during StartRun,
        /// from the run list.
        /// </summary>
        private void SendClearStorage()
        {
            byte[] msg = StringToByteArray("2A 03 52 A3 23");
            SendToLogger(msg);
        }

        /// <summary>
        /// Commits pending configuration on the device. Setup, run preparation and calibration all
        /// end with it, and the init sequence sends it without tracking it.
        /// </summary>
        private void SendUpdateAllConfigurations()
        {
            byte[] msg = StringToByteArray("2A 03 43 FF 23");
            SendToLogger(msg);
        }

        /// <summary>
        /// Eight-byte frame sent first after connecting; byte 5 holds the constant 10. Its
        /// acknowledgement 0x4335 clears it from the init list.
        /// </summary>
        private void SendSetBrodacastParams()
        {
            byte[] msg = new byte[8];
            msg[0] = 0x2A;
            msg[1] = 0x06;
            msg[2] = 0x43;
            msg[3] = 0x35;
            msg[4] = 0x07;
            msg[5] = NUM_CONNECTION_ATTEMPTS;
            msg[6] = 0x00;
            msg[7] = 0x23;
            SendToLogger(msg);
        }


        /// <summary>
        /// The reply 0x4C01 tells whether the device is recording, and HandleGetRecordingStatus
        /// sets Running from it.
        /// </summary>
        private void SendGetRecordingStatus()
        {
            byte[] msg = StringToByteArray("2A 03 4C 01 23");
            SendToLogger(msg);
        }

        #region Device Setup


        #region Temperature AlarmHumidity

        /// <summary>
        /// The reply 0x7220 is parsed by HandleGetTemperatureAlarm and clears the init entry.
        /// </summary>
        private void SendGetTemperatureAlarm()
        {
            byte[] msg = StringToByteArray("2A 03 72 20 23");
            SendToLogger(msg);
            Log("BT06 SendGetTemperatureAlarm");
        }

        /// <summary>
        /// Payload layout: active flag at byte 4, low limit at bytes 8–9, active flag again at byte
        /// 10, high limit at bytes 14–15. Each limit is in tenths as a 16-bit little-endian value,
        /// with negatives stored as 0x10000 + value, so −5.5 becomes −55, then 65481, then C9 FF.
        /// HandleGetTemperatureAlarm reads the same positions four bytes earlier.
        /// </summary>
        private void SendSetTemperatureAlarm()
        {
            byte[] msg = new byte[17];
            msg[0] = 0x2A;
            msg[1] = 0x0F;
            msg[2] = 0x43;
            msg[3] = 0x20;

            msg[4] = (byte)(OpCodes.Setup.InternalTemperatureAlarm.Active ? 0x1A : 0x00);

            int low_value = (int)(OpCodes.Setup.InternalTemperatureAlarm.Low.Number * 10);
            if (low_value < 0)
            {
                low_value = 0x10000 + low_value;
            }
            byte[] temp = System.BitConverter.GetBytes(low_value);
            msg[8] = temp[0];
            msg[9] = temp[1];

            msg[10] = (byte)(OpCodes.Setup.InternalTemperatureAlarm.Active ? 0x1A : 0x00);

            int high_value = (int)(OpCodes.Setup.InternalTemperatureAlarm.High.Number * 10);
            if (high_value < 0)
            {
                high_value = 0x10000 + high_value;
            }
            temp = System.BitConverter.GetBytes(high_value);
            msg[14] = temp[0];
            msg[15] = temp[1];

            msg[16] = 0x23;
            SendToLogger(msg);
        }

        /// <summary>
        /// The reply 0x7223 is parsed by HandleGetHumidityAlarm.
        /// </summary>
        private void SendGetHumidityAlarm()
        {
            byte[] msg = StringToByteArray("2A 03 72 23 23");
            SendToLogger(msg);
            Log("BT06 SendGetHumidityAlarm");
        }

        /// <summary>
        /// Uses the same layout as the temperature frame. Humidity limits are written as plain
        /// tenths with no negative handling, so 80.5 becomes 805 = 25 03.
        /// </summary>
        private void SendSetHumidityAlarm()
        {
            byte[] msg = new byte[17];
            msg[0] = 0x2A;
            msg[1] = 0x0F;
            msg[2] = 0x43;
            msg[3] = 0x23;

            msg[4] = (byte)(OpCodes.Setup.InternalHumidityAlarm.Active ? 0x1A : 0x00);

            byte[] temp = System.BitConverter.GetBytes((int)(OpCodes.Setup.InternalHumidityAlarm.Low.Number * 10));
            msg[8] = temp[0];
            msg[9] = temp[1];

            msg[10] = (byte)(OpCodes.Setup.InternalHumidityAlarm.Active ? 0x1A : 0x00);
            temp = System.BitConverter.GetBytes((int)(OpCodes.Setup.InternalHumidityAlarm.High.Number * 10));
            msg[14] = temp[0];
            msg[15] = temp[1];

            msg[16] = 0x23;
            SendToLogger(msg);
        }



        #endregion

        /// <summary>
        /// Sends the current time converted to UTC, one byte per field, with the year stored as an
        /// offset from 1980, so one byte covers offsets 0–255. The DateTime rebuilt from the frame
        /// is used only for the log line.
        /// </summary>
        private void SendSetTime()
        {
            DateTime nw = DateTime.Now;
            nw = TimeZoneInfo.ConvertTimeToUtc(nw);
            byte[] msg = new byte[13];
            msg[0] = 0x2A;
            msg[1] = 0x0B;
            msg[2] = 0x43;
            msg[3] = 0x51;
            msg[4] = (byte)(nw.Year - 1980);
            msg[5] = (byte)nw.Month;
            msg[6] = (byte)nw.Day;
            msg[7] = (byte)nw.Hour;
            msg[8] = (byte)nw.Minute;
            msg[9] = (byte)nw.Second;
            msg[12] = 0x23;

            DateTime tt = new DateTime(msg[4] + 1980, msg[5], msg[6], msg[7], msg[8], msg[9]);
            Log("Sent setup Time " + tt.ToString());
            SendToLogger(msg);
        }

        private void SendGetTime()
        {
            byte[] msg = StringToByteArray("2A 03 72 51 23");
            SendToLogger(msg);
        }



        /// <summary>
        /// Sends one slice of sendBoomerangString, where index is the command's position in
        /// boomerangCommandsArray. The slice is characters 15·index onward, at most 15, placed in
        /// bytes 4–18, with sub-code 4 + index so acks 0x4304–0x430B map back. For a 23-character
        /// string, SendPDF1 carries characters 15–22, and the rest of its payload stays zero.
        /// </summary>
        private void SendBoomerangCommand(BT06Opcodes.BT06Commands command)
        {
            int index = boomerangCommandsArray.ToList().IndexOf(command);

            // When the string length is an exact multiple of 15, the last slice works out to
            // length zero, and an all-zero payload is sent.
            int length = Math.Min(15, sendBoomerangString.Length - index * 15);
            string str2 = sendBoomerangString.Substring(index * 15, length);
            Log("SendBoomerangCommand part " + index + "substring: " + str2);
            byte[] partBytes = Encoding.ASCII.GetBytes(str2);
            byte[] msg = new byte[20];
            msg[0] = 0x2A;
            msg[1] = 18;
            msg[2] = 0x43;
            msg[3] = (byte)(4 + index);
            Array.Copy(partBytes, 0, msg, 4, partBytes.Length);
            msg[19] = 0x23;
            SendToLogger(msg);
        }

        /// <summary>
        /// The reply 0x7204 is parsed by HandleGetBoomerang.
        /// </summary>
        private void SendGetBoomerangCommand()
        {
            byte[] msg = StringToByteArray("2A 03 72 04 23");
            SendToLogger(msg);
        }

        /// <summary>
        /// Maps slice positions to commands. Eight entries allow strings up to 119 characters; a
        /// string of 120 or more needs a ninth slice, and indexing this array then throws.
        /// </summary>
        BT06Opcodes.BT06Commands[] boomerangCommandsArray = new BT06Opcodes.BT06Commands[]
        {
            BT06Opcodes.BT06Commands.SendPDF0,
            BT06Opcodes.BT06Commands.SendPDF1,
            BT06Opcodes.BT06Commands.SendPDF2,
            BT06Opcodes.BT06Commands.SendPDF3,
            BT06Opcodes.BT06Commands.SendPDF4,
            BT06Opcodes.BT06Commands.SendPDF5,
            BT06Opcodes.BT06Commands.SendPDF6,
            BT06Opcodes.BT06Commands.SendPDF7
        };

        /// <summary>
        /// Builds the boomerang string as "1;" plus the first setup contact's email and a
        /// terminating NUL when active, which needs at least one contact. When inactive it is "0;"
        /// and NUL. One setup command is queued per 15-character slice, so a 20-character email
        /// gives 23 characters and two slices.
        /// </summary>
        private void SendBoomerangString()
        {
            if (OpCodes.Setup.BoomerangActive)
            {
                this.sendBoomerangString = "1;";
                this.sendBoomerangString += OpCodes.SetBoomerang.Contacts[0].Email;
                BoomerangActive = true;
                this.sendBoomerangString += '\0';
            }
            else
            {
                this.sendBoomerangString = "0;";
                this.sendBoomerangString += '\0';
                BoomerangActive = false;
            }
            // Integer division plus one gives at least one slice, even for the inactive string
            // "0;\0": 3 / 15 + 1 = 1.
            int star = (this.sendBoomerangString.Length / 15) + 1;
            for (int k = 0; k < star; k += 1)
            {
                AddCommandToQueue(boomerangCommandsArray[k]);
                AddSetupCommand(boomerangCommandsArray[k]);
            }
        }




        /// <summary>
        /// Sends temperature offsets 0–3 as tenths in two bytes each. A non-negative value goes in
        /// the low byte with 0x00 high. A negative value goes in as the low byte of 0x10000 + value
        /// with 0xFF high, so −1.5 becomes −15, giving F1 FF. The ±20 clamp keeps values within
        /// ±200, so one byte plus the sign byte is enough.
        /// </summary>
        private void SendSetTemperatureCalibration1()
        {
            byte[] msg = new byte[13];
            msg[0] = 0x2A;
            msg[1] = 0x0B;
            msg[2] = 0x43;
            msg[3] = 0x14;
            int i = 4;
            Log("SendSetTemperatureCalibration1");
            for (int j = 0; j < 4; j++)
            {
                int calVal = (int)(CalibrationOffsets[j] * 10);

                Log("SendSetTemperatureCalibration1 " + calVal);

                if (calVal >= 0)
                {
                    msg[i] = (byte)calVal;
                    msg[i + 1] = 0x00;
                }
                else
                {
                    msg[i] = (byte)((0x10000 + calVal) & 0xFF);
                    msg[i + 1] = 0xFF;
                }
                i += 2;
            }
            msg[12] = 0x23;
            SendToLogger(msg);
        }

        /// <summary>
        /// Same encoding as the first temperature frame, for slots 4–7 with sub-code 0x15.
        /// </summary>
        private void SendSetTemperatureCalibration2()
        {
            byte[] msg = new byte[13];
            msg[0] = 0x2A;
            msg[1] = 0x0B;
            msg[2] = 0x43;
            msg[3] = 0x15;
            int i = 4;
            Log("SendSetTemperatureCalibration2");
            for (int j = 4; j < 8; j++)
            {
                int calVal = (int)(CalibrationOffsets[j] * 10);

                Log("SendSetTemperatureCalibration2 " + calVal);

                if (calVal >= 0)
                {
                    msg[i] = (byte)calVal;
                    msg[i + 1] = 0x00;
                }
                else
                {
                    msg[i] = (byte)((0x10000 + calVal) & 0xFF);
                    msg[i + 1] = 0xFF;
                }
                i += 2;
            }
            msg[12] = 0x23;
            SendToLogger(msg);
        }

        /// <summary>
        /// Humidity frames carry five values each: slots 0–4 here and 5–9 in the second frame. That
        /// makes them two bytes longer than the temperature frames.
        /// </summary>
        private void SendSetHumidityCalibration1()
        {
            byte[] msg = new byte[15];
            msg[0] = 0x2A;
            msg[1] = 0x0D;
            msg[2] = 0x43;
            msg[3] = 0x12;
            int i = 4;
            Log("SendSetHumidityCalibration1");
            for (int j = 0; j < 5; j++)
            {
                int calVal = (int)(CalibrationOffsets[j] * 10);

                Log("SendSetHumidityCalibration1 " + calVal);

                if (calVal >= 0)
                {
                    msg[i] = (byte)calVal;
                    msg[i + 1] = 0x00;
                }
                else
                {
                    msg[i] = (byte)((0x10000 + calVal) & 0xFF);
                    msg[i + 1] = 0xFF;
                }
                i += 2;
            }
            msg[14] = 0x23;
            SendToLogger(msg);
        }

        /// <summary>
        /// The loop bound is the constant 10, one past the last humidity slot.
        /// </summary>
        private void SendSetHumidityCalibration2()
        {
            byte[] msg = new byte[15];
            msg[0] = 0x2A;
            msg[1] = 0x0D;
            msg[2] = 0x43;
            msg[3] = 0x13;
            int i = 4;
            Log("SendSetHumidityCalibration2");
            for (int j = 5; j < NUM_CONNECTION_ATTEMPTS; j++)
            {
                int calVal = (int)(CalibrationOffsets[j] * 10);

                Log("SendSetHumidityCalibration2 " + calVal);

                if (calVal >= 0)
                {
                    msg[i] = (byte)calVal;
                    msg[i + 1] = 0x00;
                }
                else
                {
                    msg[i] = (byte)((0x10000 + calVal) & 0xFF);
                    msg[i + 1] = 0xFF;
                }
                i += 2;
            }
            msg[14] = 0x23;
            SendToLogger(msg);
        }

        /// <summary>
        /// The read-back replies 0x7212 and 0x7213 are decoded by HandleGetCalibration for the log
        /// only.
        /// </summary>
        private void SendGetHumidityCalibration1()
        {
            Log("SendGetHumidityCalibration1");
            byte[] msg = StringToByteArray("2A 03 72 12 23");
            SendToLogger(msg);
        }

        private void SendGetHumidityCalibration2()
        {
            Log("SendGetHumidityCalibration2");
            byte[] msg = StringToByteArray("2A 03 72 13 23");
            SendToLogger(msg);
        }
        #endregion
        #endregion
        #region Proccess Commands and Data


        /// <summary>
        /// Turns the first four payload bytes into hex digits and parses those digits as a decimal
        /// number, so bytes 00 12 34 56 give 123456. A byte containing a hex letter digit makes
        /// int.Parse throw, which the processing loop catches and logs.
        /// </summary>
        private void HandleGetSerialNumber(byte[] data)
        {
            byte[] serialBytes = new byte[4];

            Array.Copy(data, serialBytes, 4);

            StringBuilder hex = new StringBuilder();
            foreach (byte b in serialBytes)
            {
                hex.Append(b.ToString("X2"));
            }

            string s = hex.ToString();
            SerialNumber = (uint)(int.Parse(s));
            Log("HandleGetSerialNumber:" + SerialNumber);
            this.OpCodes.Status.Comment = Comment;
            this.OpCodes.Status.SN = SerialNumber.ToString();
            OpCodes.Status.DeviceType = DeviceType;
        }


        /// <summary>
        /// Handles both download-parameter replies. The payload holds a 16-bit little-endian sample
        /// count at bytes 0–1 and UTC start and end seconds since 1970 at bytes 2–5 and 6–9,
        /// converted to local time. Payloads shorter than 10 bytes are ignored.
        /// </summary>
        private void HandleDownloadParams(byte[] data)
        {
            if (data.Length < NUM_CONNECTION_ATTEMPTS)
            {
                return;
            }

            bool newDownload = (in_numberOfDownloadSamples == -1);

            // Example: payload bytes E8 03 give 0x03E8 = 1000 samples.
            in_numberOfDownloadSamples = (data[1] * 0x100 + data[0]);

            byte[] start = new byte[4];
            Array.Copy(data, 2, start, 0, 4);
            int stSecs = System.BitConverter.ToInt32(start, 0);
            Array.Copy(data, 6, start, 0, 4);
            int etSecs = System.BitConverter.ToInt32(start, 0);
            DateTime start2000 = new DateTime(1970, 1, 1);
            DateTime startTime = start2000.AddSeconds(stSecs);
            DateTime endTime = start2000.AddSeconds(etSecs);
            TimeZoneInfo info = TimeZoneInfo.Local;
            in_startDownloadTime = TimeZoneInfo.ConvertTimeFromUtc(startTime, info);
            in_endDownloadTime = TimeZoneInfo.ConvertTimeFromUtc(endTime, info);

            Log("BT06 Download #samples   " + in_numberOfDownloadSamples + "   from " + in_startDownloadTime + "   to " + in_endDownloadTime);

            // The probe reply only stores the count; re-requesting with it leads to the branch
            // below on the next reply.
            if (newDownload)
            {
                AddCommandToQueue(BT06Opcodes.BT06Commands.GetDownloadParams);
                return;
            }

            actionStage = ActionStages.DownloadStarted;
            AddCommandToQueue(BT06Opcodes.BT06Commands.ReadStorageInfo);

        }

        /// <summary>
        /// Reads the sampling interval from little-endian bytes 0–1 and the unit flag from byte 6
        /// into both the local fields and the status opcodes. During connect initialisation
        /// actionStage is InConnecting, so the reply only updates these fields.
        /// </summary>
        private void HandleReadStorageInfo(byte[] data)
        {
            in_downloadTimeInterval = data[1] * 0x100 + data[0];

            in_downloadTemperatureIsC = (data[6] == 0); //0=Celcius, 1=Fahrenheit

            Log("HandleReadStorageInfo Time Interval:" + in_downloadTimeInterval);
            this.OpCodes.Status.Interval = (ushort)in_downloadTimeInterval;
            this.OpCodes.Status.Fahrenheit = !in_downloadTemperatureIsC;
            // During a download this continues the chain by queuing the protocol-version request
            // and then the start command.
            if (actionStage == ActionStages.DownloadStarted)
            {
                AddCommandToQueue(BT06Opcodes.BT06Commands.GetDownloadProtocolVersion);
                AddCommandToQueue(BT06Opcodes.BT06Commands.StartDownload);
            }
        }

        /// <summary>
        /// Stores the first payload byte as the protocol version; nothing else in this class reads
        /// it.
        /// </summary>
        private void HandleGetProtocolVersion(byte[] data)
        {
            Log("HandleGetProtocolVersion");
            in_downloadProtocolVersion = data[0];
        }

        private void HandleStartDownload(byte[] data)
        {
            Log("BT06 HandleStartDownload");
            actionStage = ActionStages.DownloadStarted;
        }

        /// <summary>
        /// Parallel lists in which entry i of each is one downloaded sample. The start packet
        /// clears them, and SaveBT06DataFile reads them.
        /// </summary>
        List<double> downloadTemperatureSamplesList = new List<double>();
        List<double> downloadHumiditySamplesList = new List<double>();
        List<DateTime> downloadTimestampList = new List<DateTime>();
        /// <summary>
        /// Packet layouts: type 1 has a 4-byte start time before its samples, type 2 has samples
        /// only, and type 3 has a start time plus a second 4-byte field before its samples.
        /// </summary>
        enum DownloadPacketType { TimeStampAndData = 1, DataOnly = 2, TimeStampIntervalAndData = 3 };
        /// <summary>
        /// Position within the current timed block. Each start packet resets it, so timestamps
        /// restart from the new start time.
        /// </summary>
        int downloadSampleIndex = 0;
        /// <summary>
        /// Samples received across the whole download, used for the progress percentage.
        /// </summary>
        int downloaedTotalSamples = 0;

        //
        //DOWNLOAD HANDLER!!!!
        //
        private void HandleDownloadData(byte[] data)
        {
            // Dispatches one download frame by its type byte at index 2. 0x00 resets the buffers
            // and progress, 0x01–0x03 carry samples, and 0xFF ends the transfer by saving the
            // samples, re-enabling keep-alive and finalising. Other type values are ignored.
            byte length0 = data[0];
            byte length1 = data[1];
            byte type = data[2];
            switch (type)
            {
                case 0x00: //Start of all samples
                    {
                        Log("BT06 Download start packets");
                        downloadTemperatureSamplesList.Clear();
                        downloadHumiditySamplesList.Clear();
                        downloadTimestampList.Clear();

                        Downloading = true;
                        downloadSampleIndex = 0;
                        downloaedTotalSamples = 0;
                        QueueProgress = 0;
                        break;
                    }
                case 0x01: //Start packet with time // on connect and last
                    {
                        ParseDownloadData(data, DownloadPacketType.TimeStampAndData);
                        Application.DoEvents();
                        break;
                    }
                case 0x02: //Description of sample
                    {
                        ParseDownloadData(data, DownloadPacketType.DataOnly);
                        Application.DoEvents();
                        break;
                    }
                case 0x03: //Start packet with time and interval
                    {
                        ParseDownloadData(data, DownloadPacketType.TimeStampIntervalAndData);
                        Application.DoEvents();
                        break;
                    }
                case 0xFF: // End
                    {
                        // Setting None first stops any further frames from being treated as
                        // download data.
                        actionStage = ActionStages.None;
                        try
                        {
                            while (parsingDownloadData)
                            {
                                Thread.Sleep(500);
                                Application.DoEvents();
                            }
                            // Restores keep-alive polling, which DownloadAll switched off.
                            allowKeepAlive = true;
                            SaveBT06DataFile();
                        }
                        catch (Exception ex)
                        {
                            Log("BT06 Download end SaveBT06DataFile fail " + ex.Message);
                        }
                        // Finalising also runs when saving throws, so Downloading and the BLE busy
                        // flag are still cleared.
                        FinalizeDownload();
                        break;
                    }
            }
        }


        

        /// <summary>
        /// Set for the duration of ParseDownloadData; the end-of-download handler waits in 500 ms
        /// steps while it is set.
        /// </summary>
        bool parsingDownloadData = false;
        /// <summary>
        /// Decodes one sample frame. The header is skipped according to its type: 3 bytes, plus 4
        /// more for type 1 or 8 more for type 3. Every following full 4 bytes hold one sample, so a
        /// 20-byte type-1 frame holds (20 − 7) / 4 = 3 samples and its last byte is ignored.
        /// </summary>
        private void ParseDownloadData(byte[] data, DownloadPacketType type)
        {
            parsingDownloadData = true;
            Log("BT06 ParseDownloadData IN");

            byte length0 = data[0];
            byte length1 = data[1];
            UInt16 length = (UInt16)(length1 * 0x100 + length0);
            int i = 0;

            //continuation
            if (type == DownloadPacketType.TimeStampIntervalAndData)
            {
                // Only the start time is kept; the second 4-byte field is read and skipped.
                byte packetType = data[2];
                i = 3;
                byte[] start = new byte[4];
                Array.Copy(data, i, start, 0, 4);
                int secs = System.BitConverter.ToInt32(start, 0);
                DateTime start2000 = new DateTime(1970, 1, 1);
                DateTime stTime = start2000.AddSeconds(secs);
                TimeZoneInfo info = TimeZoneInfo.Local;
                in_startDownloadTime = TimeZoneInfo.ConvertTimeFromUtc(stTime, info);
                i += 4;
                Array.Copy(data, i, start, 0, 4);
                System.BitConverter.ToInt32(start, 0);
                i += 4;
                downloadSampleIndex = 0;

                Log("BT06 ParseDownloadData 0x03 packet len " + length + " " + in_startDownloadTime.ToString());
            }

            // A new start time resets the sample index, so the samples in this packet are timed
            // from it.
            if (type == DownloadPacketType.TimeStampAndData) //Type=type
            {
                length = (UInt16)((data[1]) * 0x100 + data[0]);
                byte packetType = data[2];
                TimeZoneInfo info = TimeZoneInfo.Local;
                i = 3;
                byte[] start = new byte[4];
                Array.Copy(data, i, start, 0, 4);
                int secs = System.BitConverter.ToInt32(start, 0);
                DateTime start2000 = new DateTime(1970, 1, 1);
                DateTime stTime = start2000.AddSeconds(secs);
                stTime = TimeZoneInfo.ConvertTimeFromUtc(stTime, info);

                in_startDownloadTime = stTime;
                i += 4;
                downloadSampleIndex = 0;

                Log("BT06 ParseDownloadData packet 0x01 len " + length + " " + in_startDownloadTime.ToString());
            }
            // Data-only packets continue timing from the current start time and index.
            if (type == DownloadPacketType.DataOnly) //Type=type
            {
                length = (UInt16)((data[1]) * 0x100 + data[0]);
                i = 3;
                Log("BT06 ParseDownloadData 0x02 packet  len " + length + " " + in_startDownloadTime.ToString());
            }

            // Trailing bytes that do not fill a whole 4-byte sample are ignored.
            int numOfSamples = (data.Length - i) / 4;
            Log("ParseDownloadData " + numOfSamples + " samples. current: " + downloadTimestampList.Count + " of " + in_numberOfDownloadSamples);

            for (int jj = 0; jj < numOfSamples; jj++)
            {
                // Temperature is sign-magnitude in tenths: bit 15 is the sign and bits 0–14 the
                // value, so bytes 05 81 give 0x8105, which is −26.1. Humidity is unsigned tenths,
                // so B6 01 gives 43.8.
                int iTemp = (data[i + 1] * 0x100 + data[i]);
                int a = iTemp & 0x8000;
                int v = iTemp & 0x7FFF;
                double temp = (a == 0 ? 1 : -1) * v * 0.1;

                //Celcius always. only conversion for presentation
                if (!in_downloadTemperatureIsC) temp = TemperatureConverter.FahrenheitToCelsius(temp);

                downloadTemperatureSamplesList.Add(temp);
                i += 2;

                double hum = (data[i + 1] * 0x100 + data[i]) * 0.10;
                downloadHumiditySamplesList.Add(hum);
                i += 2;

                // Example: with a start of 10:00:00 and a 60-second interval, the third sample
                // (index 2) is stamped 10:02:00.
                DateTime newADTime = in_startDownloadTime.AddSeconds(downloadSampleIndex * in_downloadTimeInterval);

                downloadTimestampList.Add(newADTime);

                //Download progress
                lastDownloadTime = newADTime.ToLocalTime();


                downloadSampleIndex++;
                downloaedTotalSamples++;
                // Progress tops out at 95 % while parsing, and FinalizeDownload shows 100 %. With
                // 500 of 1000 samples: 500 / 1000 × 100 × 0.95 = 47.5, which becomes 47.
                double progress = (double)downloaedTotalSamples / (double)in_numberOfDownloadSamples * 100 * .95;
                if (progress > 100)
                    progress = 100;

                QueueProgress = (byte)progress;
                Application.DoEvents();
            }


            // Counts toward the next-block ack threshold.
            numberOfPackerSamplesReceived += (int)numOfSamples;
            if (!inDownloadLastData)
            {
                // A block is complete once the count since the last ack reaches min(expected,
                // 1000). With 2500 expected, that happens every 1000 samples.
                if (numberOfPackerSamplesReceived >= Math.Min(in_numberOfDownloadSamples, DOWNLOAD_SAMPLES_PER_PACKET))
                {
                    SendDownloadNextAck();
                    numberOfPackerSamplesReceived = 0;
                }
            }

            Log("BT06 ParseDownloadData **END** last time: " + lastDownloadTime.ToString() + " downloaeded: " + downloaedTotalSamples + " in_startDownloadTime: " + in_startDownloadTime.ToString());
            parsingDownloadData = false;

            // Only during download-last: if the newest sample lags now by more than two minutes,
            // using the Minutes component of the span, the device clock is flagged as out of sync.
            // FinalizeDownload then asks the user once.
            if (inDownloadLastData && keepAlertingOutOfSync)
            {
                if ((DateTime.Now - lastDownloadTime).Minutes > 2)
                {
                    Log("BluLite clock out of sync");
                    alertOutOfsync = true;
                }
            }
        }

        /// <summary>
        /// restartRun makes the Stop acknowledgement start a new run. The alert flags keep the
        /// out-of-sync question from being asked again while it is shown, or at all after the user
        /// declines.
        /// </summary>
        bool restartRun = false;
        bool alertOutOfsync = false;
        bool alertOutOfsyncShown = false;
        bool keepAlertingOutOfSync = true;

        /// <summary>
        /// Asks whether to restart the run to correct the clock. On yes, pending commands are
        /// dropped and Stop is queued; its acknowledgement sees restartRun and calls Run, which
        /// writes a fresh time. On no, further out-of-sync checks are turned off for this object.
        /// </summary>
        public async Task AskToRestartRun()
        {
            alertOutOfsync = false;
            alertOutOfsyncShown = true;
            if (MessageBox.Show(new Form() { TopMost = true }, "The BluLite " + SerialNumberString + " " + Comment + " internal timer appears to be out of sync. The app can correct it, but doing so will erase the current session’s records.Would you like to proceed?",

               "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Log("BluLite clock out of sync. Re-run.");
                // Dropping the queued commands first lets the Stop go out on the next tick.
                lock (commandsQueue) commandsQueue.Clear();
                restartRun = true;
                AddCommandToQueue(BT06Opcodes.BT06Commands.Stop);

            }
            else
            {
                restartRun = false;
                keepAlertingOutOfSync = false;
            }
            alertOutOfsyncShown = false;
        }

        #region Device Setup


        #region temp
        /// <summary>
        /// Reads the alarm reply: active flag at byte 0, low limit at bytes 4–5, high limit at
        /// bytes 10–11. Both limits are 16-bit little-endian tenths, with values above 32767
        /// negative, so 9C FF gives 65436, and (65536 − 65436) / −10 = −10.0. The results go to the
        /// status opcodes and the temperature sensor.
        /// </summary>
        private void HandleGetTemperatureAlarm(byte[] data)
        {//2A 09 72 20 00F0  0000 1A 44A0   00 23 
            OpCodes.Status.InternalTemperatureAlarm.Active = (data[0] == 0x1A);
            double val1 = (double)(data[5] * 0x100 + data[4]);

            // This handles two's complement by hand: 65536 minus the value is the magnitude, and
            // dividing by −10 restores both the sign and the tenths.
            if (val1 > 32767)
            {
                val1 = (65536 - val1);
                val1 /= -10;
            }
            else
            {
                val1 /= 10;
            }

            // A Fahrenheit device stores its limits in °F. Converting to Celsius and rounding to
            // one decimal keeps status values in the same unit as the downloaded samples.
            if (!in_downloadTemperatureIsC)
            {
                val1 = TemperatureConverter.FahrenheitToCelsius(val1);
                val1 = Math.Round(val1, 1);
            }
            OpCodes.Status.InternalTemperatureAlarm.Low = (IntegerFraction)val1.ToString();



            double val2 = (double)(data[11] * 0x100 + data[10]);
            if (val2 > 32767)
            {
                val2 = (65536 - val2);
                val2 /= -10;
            }
            else
            {
                val2 /= 10;
            }

            if (!in_downloadTemperatureIsC)
            {
                val2 = TemperatureConverter.FahrenheitToCelsius(val2);
                val2 = Math.Round(val2, 1);
            }
            OpCodes.Status.InternalTemperatureAlarm.High = (IntegerFraction)val2.ToString();
            Log("BT06 HandleGetTemperatureAlarm " + OpCodes.Status.InternalTemperatureAlarm.Active + " " + OpCodes.Status.InternalTemperatureAlarm.Low + " - " + OpCodes.Status.InternalTemperatureAlarm.High);


            SensorInfoList[0].ActiveHighAlarm = OpCodes.Status.InternalTemperatureAlarm.Active;
            SensorInfoList[0].ActiveLowAlarm = OpCodes.Status.InternalTemperatureAlarm.Active;
            SensorInfoList[0].AlarmEnabled = OpCodes.Status.InternalTemperatureAlarm.Active;
            SensorInfoList[0].HighAlarmValue = OpCodes.Status.InternalTemperatureAlarm.High.ToFloat();
            SensorInfoList[0].LowAlarmValue = OpCodes.Status.InternalTemperatureAlarm.Low.ToFloat();
        }

        /// <summary>
        /// After a set-alarm acknowledgement, copies the setup limits into status. In Fahrenheit
        /// mode the setup limits are first passed through a Fahrenheit-to-Celsius conversion. The
        /// sensor entries are not updated here.
        /// </summary>
        private void HandleSetTemperatureAlarm()
        {
            OpCodes.Status.InternalTemperatureAlarm.Active = OpCodes.Setup.InternalTemperatureAlarm.Active;
            {
                if (in_downloadTemperatureIsC)
                {
                    OpCodes.Status.InternalTemperatureAlarm.Low = OpCodes.Setup.InternalTemperatureAlarm.Low;
                    OpCodes.Status.InternalTemperatureAlarm.High = OpCodes.Setup.InternalTemperatureAlarm.High;
                }
                else
                {
                    OpCodes.Status.InternalTemperatureAlarm.Low = (IntegerFraction)TemperatureConverter.FahrenheitToCelsius(OpCodes.Setup.InternalTemperatureAlarm.Low.ToFloat()).ToString();
                    OpCodes.Status.InternalTemperatureAlarm.High = (IntegerFraction)TemperatureConverter.FahrenheitToCelsius(OpCodes.Setup.InternalTemperatureAlarm.High.ToFloat()).ToString();
                }
            }
        }
        #region humidity

        /// <summary>
        /// Humidity limits are read as unsigned tenths at the same offsets as in the temperature
        /// reply, so 25 03 gives 805, which is 80.5. The limits are then copied to the humidity
        /// sensor.
        /// </summary>
        private void HandleGetHumidityAlarm(byte[] data)
        {//2A 09 72 20 00F0  0000 1A 44A0   00 23 
            OpCodes.Status.InternalHumidityAlarm.Active = (data[0] == 0x1A);
            int val1a = (int)(data[5] * 0x100 + data[4]);
            OpCodes.Status.InternalHumidityAlarm.Low = (IntegerFraction)(val1a / 10d).ToString();
            int val2a = (int)(data[11] * 0x100 + data[10]);
            OpCodes.Status.InternalHumidityAlarm.High = (IntegerFraction)(val2a / 10d).ToString();
            Log("BT06 HandleGetHumidityAlarm " + OpCodes.Status.InternalHumidityAlarm.Active + " " + OpCodes.Status.InternalHumidityAlarm.Low + " - " + OpCodes.Status.InternalHumidityAlarm.High);
            SensorInfoList[1].ActiveHighAlarm = OpCodes.Status.InternalHumidityAlarm.Active;
            SensorInfoList[1].ActiveLowAlarm = OpCodes.Status.InternalHumidityAlarm.Active;
            SensorInfoList[1].HighAlarmValue = OpCodes.Status.InternalHumidityAlarm.High.ToFloat();
            SensorInfoList[1].LowAlarmValue = OpCodes.Status.InternalHumidityAlarm.Low.ToFloat();
            SensorInfoList[1].AlarmEnabled = OpCodes.Status.InternalHumidityAlarm.Active;
        }

        /// <summary>
        /// Humidity limits need no unit conversion, so status takes the setup values directly and
        /// the humidity sensor is updated to match.
        /// </summary>
        private void HandleSetHumidityAlarm()
        {
            OpCodes.Status.InternalHumidityAlarm.Active = OpCodes.Setup.InternalHumidityAlarm.Active;
            OpCodes.Status.InternalHumidityAlarm.Low = OpCodes.Setup.InternalHumidityAlarm.Low;
            OpCodes.Status.InternalHumidityAlarm.High = OpCodes.Setup.InternalHumidityAlarm.High;

            SensorInfoList[1].ActiveHighAlarm = OpCodes.Status.InternalHumidityAlarm.Active;
            SensorInfoList[1].ActiveLowAlarm = OpCodes.Status.InternalHumidityAlarm.Active;
            SensorInfoList[1].HighAlarmValue = OpCodes.Status.InternalHumidityAlarm.High.ToFloat();
            SensorInfoList[1].LowAlarmValue = OpCodes.Status.InternalHumidityAlarm.Low.ToFloat();
            SensorInfoList[1].AlarmEnabled = OpCodes.Status.InternalHumidityAlarm.Active;
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Converts a Celsius value to the unit chosen in settings; used only for the alarm log
        /// lines.
        /// </summary>
        private double TemperatureCelsiusToDisplayUnit(double TempValue)
        {
            if (SettingsFile.BaseSettings.CelsiusMode)
            {
                return TempValue;
            }
            else
            {
                return TemperatureConverter.CelsiusToFahrenheit(TempValue);
            }
        }

        #endregion
        #region Timers
        /// <summary>
        /// Schedules periodic download-last fetches, first after delay seconds and then every
        /// interval. Seconds become milliseconds by multiplying by DOWNLOAD_SAMPLES_PER_PACKET
        /// (1000). A negative delay is treated as zero.
        /// </summary>
        public void StartDownloadLastTimer(int delay)
        {
            Log("StartDownloadLastTimer delay: " + delay);
            if (delay < 0)
            {
                delay = 0;
            }

            // Each call starts from the raw device interval. The halving and the 33-second floor
            // below apply only when the timer is first created; later calls reschedule with the
            // raw interval.
            downloadLastInterval = in_downloadTimeInterval; // secs

            if (dowloadLastDataTimer == null)
            {
                // Examples: 600 s becomes 300 s, 60 s stays 60 s, and 10 s becomes 33 s.
                if (downloadLastInterval > 300)
                {
                    downloadLastInterval /= 2;
                }

                if (downloadLastInterval <= 20)
                {
                    downloadLastInterval = 33;
                }
                dowloadLastDataTimer = new System.Threading.Timer(OnDownloadLastTimer, null, delay * DOWNLOAD_SAMPLES_PER_PACKET, downloadLastInterval * DOWNLOAD_SAMPLES_PER_PACKET);
            }

            // Creating the timer schedules it at once; an existing timer is rescheduled only while
            // Running.
            if (Running)
            {
                dowloadLastDataTimer.Change(delay * DOWNLOAD_SAMPLES_PER_PACKET, downloadLastInterval * DOWNLOAD_SAMPLES_PER_PACKET);
            }

            Log("StartDownloadLastTimer every " + downloadLastInterval + " sec");
        }

        /// <summary>
        /// Pauses the timer without disposing it, so StartDownloadLastTimer can reuse it.
        /// </summary>
        public void StopDownloadLastTimer()
        {
            Log("StopDownloadLastTimer");
            if (dowloadLastDataTimer != null)
            {
                dowloadLastDataTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Skips a tick while setup or a download is running; otherwise it starts a download-last.
        /// </summary>
        private void OnDownloadLastTimer(Object o)
        {
            Log("OnDownloadLastTimer");
            if ((inSetup || Downloading))
            {
                Log("OnDownloadLastTimer return");
                return;
            }

            DownloadLastData();
        }

        /// <summary>
        /// After the first download following a connect, starts the boomerang worker when boomerang
        /// is active and no report was made at connection time.
        /// </summary>
        private void StartPDFEMailAutoGeneration()
        {
            Log(">> In StartPDFEMailAutoGeneration");
            // Because this is set before the worker starts, the worker's wait loop ends at once
            // and the completion handler does the sending.
            FinishedDownloading = true; //Boomerang event loop exit condition

            int numberOfSamples = this.in_numberOfDownloadSamples;
            if (!this.PDFGeneratedOnConnection && this.BoomerangActive)
            {
                Application.DoEvents();
                this.StartPDFEMailAutoGenerationWorker = new BackgroundWorker();
                this.StartPDFEMailAutoGenerationWorker.WorkerSupportsCancellation = true;
                this.StartPDFEMailAutoGenerationWorker.WorkerReportsProgress = true;
                this.StartPDFEMailAutoGenerationWorker.DoWork += new DoWorkEventHandler(this.StartPDFEMailAutoGenerationWorker_DoWork);
                this.StartPDFEMailAutoGenerationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.StartPDFEMailAutoGenerationWorker_RunWorkerCompleted);
                this.StartPDFEMailAutoGenerationWorker.ProgressChanged += new ProgressChangedEventHandler(this.StartPDFEMailAutoGenerationWorker_ProgressChanged);

                this.StartPDFEMailAutoGenerationWorker.RunWorkerAsync();

                Log("Starting Boomerang Worker");
            }
        }

        void StartPDFEMailAutoGenerationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Log("Boomerang report progress: " + e.ProgressPercentage + "%");
        }

        /// <summary>
        /// Invoked when start pdf email auto generation worker starts.
        /// </summary>
        private void StartPDFEMailAutoGenerationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Polls every 250 ms until downloading has finished, the worker is cancelled or the
            // worker field is cleared, then reports 100 %.
            Log(">> In Boomerang Worker");

            int Percent = 0;

            this.StartPDFEMailAutoGenerationWorker.ReportProgress(Percent);

            // The null checks let the loop end if the worker field is cleared elsewhere while it
            // sleeps.
            while (!this.FinishedDownloading && this.StartPDFEMailAutoGenerationWorker != null && !this.StartPDFEMailAutoGenerationWorker.CancellationPending)
            {
                Thread.Sleep(250);

                if (this.StartPDFEMailAutoGenerationWorker == null) return;
            }

            this.StartPDFEMailAutoGenerationWorker.ReportProgress(100);

            Log(">> Exiting Boomerang Sleep Worker... \r\nWorker state: " + (StartPDFEMailAutoGenerationWorker != null));
        }

        /// <summary>
        /// Invoked when the start pdf email auto generation worker finishes.
        /// </summary>
        private void StartPDFEMailAutoGenerationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the worker. It stops when the device has no email contacts and shows a
            // message when the feature is off in settings. Otherwise it builds a report with the
            // boomerang options and sends it by email, showing any returned error text. Exceptions
            // are only logged.
            Log("Starting Boomerang Process {");

            try
            {
                if (OpCodes.GetBoomerang.GetEmailContacts().Count == 0)
                {
                    //The device is not set for autoboomerang.
                    return;
                }

                if (!SettingsFile.BaseSettings.BoomerangEnabled)
                {
                    ShowMessage(SettingsFile.BaseSettings.GetString("MSG1450"));
                    return;
                }

                // A predefined time zone moves the device's data to that UTC offset before the
                // report is built.
                if (this.OpCodes.GetBoomerang.PredefinedTimeZone)
                {
                    this.MoveTimeZoneTo((int)this.OpCodes.GetBoomerang.UTC);
                }

                BaseReportProfileInformation BoomerangInfo = new BaseReportProfileInformation(this);
                BoomerangInfo.Celsius = this.OpCodes.GetBoomerang.ShowTemperatureInCelsius;
                BoomerangInfo.Comment = this.OpCodes.GetBoomerang.Comment;
                BoomerangInfo.GeneratedBy = this.OpCodes.GetBoomerang.Author;
                BoomerangInfo.DisplayAlarmLevelsOnReport = this.OpCodes.GetBoomerang.DisplayAlarmLevels;

                // The range starts at the earliest possible time and ends a day after now, so
                // every stored sample is included.
                BoomerangInfo.ManualFromDateTime = DateTime.MinValue;
                BoomerangInfo.ManualToDateTime = DateTime.Now.AddDays(1);

                BoomerangInfo.ContactList.AddRange(this.OpCodes.GetBoomerang.GetEmailContacts().ToArray());

                Log("Finished initializing Boomerang Report object");
                // Registers OnBoomerangReportSent before sending, so the callback is in place when
                // the send completes.
                SettingsFile.BaseSettings.EmailSettings.RegisterDevice(OnBoomerangReportSent);
                Log("Finished registering device");

                string message = null;

                if (!SendReportByEMail(BoomerangInfo, out message))
                {
                    ShowMessage(message);
                }

                Log("}");

                Log("Finished processing boomerang");
            }
            catch (Exception ex)
            {
                Log("StartPDFEMail " + ex + " @@ " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Launches a Keep Alive for the device
        /// </summary>
        private void StartKeepAliveTimer()
        {
            Log("StartKeepAliveTimer " + Comment + " keep alive on:" + true);
            if (KeepAliveTimer == null)
            {
                // Created once with an immediate first tick; later calls only change its period.
                KeepAliveTimer = new System.Threading.Timer(OnKeepAliveTimer, null, 0, KEEP_ALIVE_INTERVAL);
            }

            // Sampling intervals above 30 s get the 20-second period, and 30 s or less get the
            // 40-second period.
            if (in_downloadTimeInterval > 30)
            {
                KeepAliveTimer.Change(0, KEEP_ALIVE_INTERVAL);
            }
            else
            {
                KeepAliveTimer.Change(0, KEEP_ALIVE_INTERVAL_SLOW);
            }
        }

        /// <summary>
        /// Stops the Keep Alive of the connected Bluetooth device.
        /// </summary>
        private void StopKeepAliveTimer()
        {
            Log("StopKeepAliveTimer " + Comment);
            if (KeepAliveTimer != null)
            {
                KeepAliveTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Each tick queues a GetTime request, whose reply HandleGetTime parses, so the link sees
        /// regular traffic between downloads.
        /// </summary>
        private void OnKeepAliveTimer(object stateInfo)
        {
            Log("OnKeepAliveTimer " + Comment + " " + this + " Downloading:" + Downloading);

            if (commandsQueue.Count != 0 &&
                setupList.Count != 0 &&
                runList.Count != 0 &&
                initList.Count != 0)
            {
                return;
            }
            // DownloadAll clears this flag, so no polls are queued during a full download.
            if (!allowKeepAlive)
            {
                return;
            }
            AddCommandToQueue(BT06Opcodes.BT06Commands.GetTime);
        }
        #endregion
        #region ISerializable
        /// <summary>
        /// No extra fields are serialised beyond the base class.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
        }
        #endregion

        #region Device Icon Image Logic

        /// <summary>
        /// No overlay is shown when offline or above 50 %. Levels up to 25 % get the lowest-level
        /// image, and 26–50 % the next one.
        /// </summary>
        public override Image BatteryImage
        {
            get
            {
                if (Offline)
                {
                    return null;
                }

                if (BatteryLevel <= 25)
                {
                    return Resources.status_battery_1_map;
                }
                else if (BatteryLevel <= 50)
                {
                    return Resources.status_battery_2_map;
                }
                return null;
            }
        }

        public override Image DeviceOfflineImage
        {
            get
            {
                return Resources.BluLite_map_new_dis;
            }
        }

        public override Image DeviceOnlineImage
        {
            get
            {
                return Resources.BluLite_map_new;
            }
        }

        /// <summary>
        /// While connecting, alternates between the offline image and no image each time the
        /// connect timer toggles ConnectAnimationOn. Otherwise the background is chosen by run and
        /// alarm state, and the icon by Offline.
        /// </summary>
        public override void UpdateImage()
        {
            if (actionStage == ActionStages.InConnecting)
            {
                if (ConnectAnimationOn)
                {
                    UpdateImage(DeviceOfflineImage);
                }
                else
                {
                    UpdateImage(null);
                }
                return;
            }

            // The state image needs the icon box; the plain image update below runs either way.
            if (DeviceIconBox != null)
            {
                if (Running)
                {
                    if (AlarmStatus)
                    {
                        DeviceIconBox.UpdateStateImage(this, Resources.BackgroundAlarm, BatteryImage, null, DeviceOnlineImage);
                    }
                    else
                    {
                        DeviceIconBox.UpdateStateImage(this, Resources.BackgroundRun, BatteryImage, null, DeviceOnlineImage);
                    }
                }
                else
                {
                    DeviceIconBox.UpdateStateImage(this, Resources.BackgroundIdle, BatteryImage, null, DeviceOnlineImage);
                }
            }

            if (Offline)
            {
                UpdateImage(DeviceOfflineImage);
            }
            else
            {
                UpdateImage(DeviceOnlineImage);
            }
        }
        #endregion
        #region Sensors

        /// <summary>
        /// Ensures two sensor entries exist before adding the internal temperature and humidity
        /// sensors. Those two are marked active, with three-point calibration from firmware 2.04,
        /// and any other entry is marked as not existing. Exceptions are logged, not thrown.
        /// </summary>
        public override void SetDeviceSensors()
        {
            base.SetDeviceSensors();
            lock (SetSensorLock)
            {
                try
                {
                    // An empty list gets two placeholders, so the indexes 0 and 1 used throughout
                    // this class exist.
                    if (SensorInfoList.Count == 0)
                    {
                        for (int i = 0; i < 2; ++i)
                        {
                            SensorInfoList.Add(new SensorInformation());
                        }
                    }

                    AddInternalDigitalTemperatureSensor();
                    AddInternalHumiditySensor();

                    // Firmware is read at connect time, so the three-point flag becomes correct on
                    // the CustomInitialization call that follows characteristic discovery.
                    for (int i = 0; i < SensorInfoList.Count; i++)
                    {
                        if (SensorInfoList[i].SensorType == SensorTypeEnum.InternalTemperature
                            || SensorInfoList[i].SensorType == SensorTypeEnum.InternalHumidity)
                        {
                            SensorInfoList[i].ActiveSensor = true;
                            if (inFirmwareVersion >= 2.04f)
                            {
                                SensorInfoList[i].Use3PointCalibration = true;
                            }
                        }
                        else
                        {
                            SensorInfoList[i].SensorExists = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("ERROR BT06 SetDeviceSensors - " + ex.Message);
                }
            }

        }
        #endregion

        #region CFR
        private void StartAnalyzeDataTimer()
        {
        }

        private void StopAnalyzeDataTimer()
        {
        }

        private void OnAnalyzeDataTimer(object stateInfo)
        {
        }



        /// <summary>
        /// Heartbeat of the device, run every 2 s on the thread pool. Under CommandsTimerLock,
        /// waiting up to 3 s and otherwise skipping the tick, it checks whether setup, connect
        /// initialisation, run preparation or calibration has completed. It then sends at most one
        /// queued command, or starts a reconnect if the link is down.
        /// </summary>
        private void OnCommandsTimer(object stateInfo)
        {
            bool lockWasTaken = false;
            try
            {
                System.Threading.Monitor.TryEnter(CommandsTimerLock, TimeSpan.FromSeconds(3), ref lockWasTaken);

                if (lockWasTaken)
                {
                    // Setup ends once every setup command has been acknowledged. The BLE busy flag
                    // is released, one more commit is queued, and a run is started if one was
                    // requested.
                    if (SetupListEmpty() && inSetup)
                    {
                        BLEManager.BLEBusy = false;
                        Log("Finished setup. Busy" + BLEManager.BLEBusy);
                        //CFR
                        inSetup = false;

                        AddCommandToQueue(BT06Opcodes.BT06Commands.UpdateAllConfigurations);

                        Log("Finished setup list. Run:" + RunAfterSetup);
                        if (RunAfterSetup)
                        {
                            inStartRunningAfterSetup = true;
                            // Each Run call queues the run-preparation commands again unless
                            // Running is already true.
                            Run();
                            Run();
                        }
                        // Removes the head of the shared setup queue, letting the next device
                        // waiting in DoSetup proceed.
                        BLEManager.SetupQueue.Dequeue();
                    }

                    // Connect initialisation ends once every init reply has arrived. The device
                    // becomes online, its status is applied and a full download starts.
                    if (checkInitList && InitListEmpty() && actionStage == ActionStages.InConnecting)
                    {
                        Log("OnCommandsTimer Init Finished");
                        checkInitList = false;
                        BluetoothConnected = true;
                        Offline = false;

                        actionStage = ActionStages.None;

                        StopConnectTimer();
                        OnStatusArrived();

                        // Blocks the Download menu entry and makes FinalizeDownload run its
                        // first-download steps.
                        firstDownloadAfterConnect = true;
                        connecting = false;

                        //Download data
                        DownloadAll();
                    }

                    // Run preparation ends once clear, time and commit have been acknowledged. The
                    // time is read back and the actual run command is sent.
                    if (RunListEmpty() && actionStage == ActionStages.StartRun)
                    {
                        actionStage = ActionStages.None;
                        AddCommandToQueue(BT06Opcodes.BT06Commands.GetTime);
                        AddCommandToQueue(BT06Opcodes.BT06Commands.Run);
                    }

                    // Calibration ends once all its frames and the commit have been acknowledged.
                    // The result is reported and keep-alive resumes.
                    if (inCalibration && CalibrateListEmpty())
                    {
                        inCalibration = false;
                        OnDeviceCalibrated(true);
                        StartKeepAliveTimer();

                        Log("Finished Calibration");
                    }

                    // Sends one command per tick. A command dequeued here is dropped by
                    // PerformCommand if the link went down in between.
                    if (commandsQueue.Count > 0)
                    {
                        if (BluetoothConnected)
                        {
                            Log("OnCommandsTimer " + Comment + " count:" + commandsQueue.Count + " " + commandsQueue.Peek());
                            try
                            {
                                BT06Opcodes.BT06Commands cmd;
                                lock (commandsQueue)
                                {
                                    cmd = commandsQueue.Dequeue();
                                }
                                PerformCommand(cmd);
                            }
                            catch (Exception e)
                            {
                                Log("OnCommandsTimer exception " + commandsQueue.Count + e.Message);
                            }
                        }
                        else
                        {
                            //Not conntected.
                            if (!inReconnectConnectBT06 && actionStage != ActionStages.InConnecting)
                            {
                                // Reconnects only when no reconnect or connect is already in
                                // progress. The queued commands stay in place until the link is
                                // back.
                                ReconnectLogger();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MicroXDevice.WriteToLog("ERROR OnCommandsTimer - " + exc.Message);
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(CommandsTimerLock);
            }
        }
        #endregion
        #region BLE Device Methods

        public override bool DeviceSupportsBoomerang
        {
            get { return true; }
        }

        public override bool FWSupportsBoomerang
        {
            get { return true; }
        }

        public override MemorySizeInfo MemorySize
        {
            get
            {
                return new MemorySizeInfo(MemorySizeEnum.BT06);
            }
            protected set
            {
                base.MemorySize = value;
            }
        }

        public static string staticFirmwareDeviceName
        {
            get { return "BT06"; }
        }

        /// <summary>
        /// The minimum sampling interval reported to callers is the constant 10.
        /// </summary>
        public override ushort MinimumInterval
        {
            get
            {
                return NUM_CONNECTION_ATTEMPTS;
            }
        }

        public override DeviceUpdateEnum UpdateDevice
        {
            get
            {
                return DeviceUpdateEnum.UserApp;
            }
            set
            {
                throw new Exception("Trying to set readonly property UpdateDevice");
            }
        }

        public override bool HasTemperatureSensor
        {
            get { return true; }
        }

        /// <summary>
        /// Builds the context-menu capabilities, where the third argument is the enabled state. An
        /// offline device allows only removal, properties and activation toggles. Online, removal
        /// is disabled and most actions are disabled while any tracking list is non-empty.
        /// </summary>
        public override DeviceCapabilityList WhatCanDeviceDo()
        {
            DeviceCapabilityList commands = new DeviceCapabilityList();
            Log("Menu-> Offline:" + Offline + " InSetup:" + inSetup + " Downloading:" + Downloading + " DeviceBusy:" + DeviceIsBusy + " Running:" + Running);
            if (Offline)
            {
                commands.Add(DeviceCapabilitiesEnum.CanRemoveDevice, true, true);
                commands.Add(DeviceCapabilitiesEnum.CanProperties);
                commands.Add(DeviceCapabilitiesEnum.CanActivateDevice, true, !ActiveDevice);
                commands.Add(DeviceCapabilitiesEnum.CanDeactivateDevice, true, ActiveDevice);
            }
            else
            {
                commands.Add(DeviceCapabilitiesEnum.CanRemoveDevice, true, Offline);
                commands.Add(DeviceCapabilitiesEnum.CanActivateDevice, true, !ActiveDevice);
                commands.Add(DeviceCapabilitiesEnum.CanDeactivateDevice, true, ActiveDevice);
                // Download stays disabled until the automatic first download after connecting has
                // finished.
                commands.Add(DeviceCapabilitiesEnum.CanDownload, true, !Downloading && !DeviceIsBusy && !firstDownloadAfterConnect);
                commands.Add(DeviceCapabilitiesEnum.CanRefresh, true, !(Downloading || UpdatingFirmware || DeviceIsBusy));
                commands.Add(DeviceCapabilitiesEnum.CanCancelDownload, true, Downloading);
                commands.Add(DeviceCapabilitiesEnum.CanSetup, true, !inSetup && !Downloading && !UpdatingFirmware && !DeviceIsBusy);
                commands.Add(DeviceCapabilitiesEnum.CanStop, true, Running && !Downloading);
                commands.Add(DeviceCapabilitiesEnum.CanRun, true, !Downloading && !UpdatingFirmware && !Running && !DeviceIsBusy);
                commands.Add(DeviceCapabilitiesEnum.CanProperties);
                commands.Add(DeviceCapabilitiesEnum.CanDownloadLast, true, !Downloading && !Running && !DeviceIsBusy);
                commands.Add(DeviceCapabilitiesEnum.CanCalibrate, true, !Running && !DeviceIsBusy);
            }
            return commands;
        }

        /// <summary>
        /// Refuses when the BLE manager reports too many active devices. Otherwise it schedules the
        /// connect stage and marks the device active.
        /// </summary>
        public override APIResult ActivateDevice()
        {
            Log("ActivateDevice");
            if (!CommunicationManager.BLEManager.CheckNumberActiveBluetoothDevices())
            {
                return APIResult.Error;
            }

            DoConnectionStage(ConnectClientStages.Connect);
            ActiveDevice = true;
            return APIResult.Success;
        }

        /// <summary>
        /// Drops the link, marks the device offline and stops the connect animation.
        /// </summary>
        public override APIResult DeactivateDevice()
        {
            Log("DeactivateDevice");
            ActiveDevice = false;
            DisconnectBT06();
            Offline = true;

            // Clearing the advertised values removes them from the status text.
            in_AdvertisedHumidity = NO_VAL;
            in_AdvertisedTemperature = NO_VAL;
            StopConnectTimer();
            return APIResult.Success;
        }

        /// <summary>
        /// Active state is stored in PCBVersion as 1 or 0, and reading it also requires a device
        /// icon, so a device without an icon reads as inactive whatever was set.
        /// </summary>
        public bool ActiveDevice
        {
            get
            {
                return PCBVersion != 0 && DeviceIconBox != null;
            }
            set
            {
                PCBVersion = value == true ? (byte)1 : (byte)0;
            }
        }

        /// <summary>
        /// Double-click does nothing while offline or while any phase awaits acknowledgements.
        /// </summary>
        public override void DeviceIconDoubleClick()
        {
            if (Offline || DeviceIsBusy)
            {
                return;
            }

            base.DeviceIconDoubleClick();

        }

        /// <summary>
        /// Busy while any of the four phases still awaits acknowledgements.
        /// </summary>
        bool DeviceIsBusy
        {
            get
            {
                return setupList.Count > 0 || runList.Count > 0 || initList.Count > 0 || calibrateList.Count > 0;
            }
        }

        public override byte GetMaximumNumberOfSensors()
        {
            return 2;
        }

        public bool InConnecting
        {
            get
            {
                return actionStage == ActionStages.InConnecting;
            }
        }

        /// <summary>
        /// After confirmation, stops polling, deactivates the device and unregisters it from
        /// advertisements before the base removal. Declining returns Error.
        /// </summary>
        public override APIResult Remove()
        {
            if (MessageBox.Show(new Form() { TopMost = true }, "Are you sure you want to remove this deivce?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Offline = true;
                Log("Removing Device");
                StopKeepAliveTimer();
                DeactivateDevice();
                CommunicationManager.BLEManager.UnRegisterAdvertismentDevice(this);
                DisconnectBT06();
                Log("Removing Device base");
                return base.Remove();
            }
            else
            {
                return APIResult.Error;
            }
        }

        #region V2

        /// <summary>
        /// Archiving and saving are skipped during downloads, multi-step actions and busy phases,
        /// so they do not run on half-filled data.
        /// </summary>
        public override void ArchiveOnlineData(DataNetBase.Sensors.WorkerDelegate AlarmDelayWorkerMethod)
        {
            if ((Downloading || actionStage != ActionStages.None || DeviceIsBusy))
            {
                return;
            }
            base.ArchiveOnlineData(AlarmDelayWorkerMethod);
        }

        public override void SaveDataFile()
        {
            if ((Downloading || actionStage != ActionStages.None || DeviceIsBusy))
            {
                return;
            }
            base.SaveDataFile();
        }

        /// <summary>
        /// Moves the downloaded samples into the sensors. The last values become the advertised
        /// readings, and alarms are checked against them.
        /// </summary>
        public void SaveBT06DataFile()
        {
            int num = in_numberOfDownloadSamples;
            Log("SaveBT06DataFile data size " + (num));


            double lastTempSample = 0;
            double lastHumSample = 0;

            // The count comes from the download-parameter reply but is cut to the number of
            // timestamps received, so a short transfer saves what did arrive.
            if (downloadTimestampList.Count < num)
            {
                Log("SaveBT06DataFile size error:" + downloadTimestampList.Count + " expected:" + num);
                num = downloadTimestampList.Count;
            }

            for (int i = 0; i < num; i++)
            {
                DateTime newSample = downloadTimestampList[i];
                BeginSerialization(newSample);

                // Keeps the UI responsive every 100 samples.
                if ((i % 100) == 0) Application.DoEvents();


                for (int j = 0; j < SensorInfoList.Count; j++)
                {
                    if (SensorInfoList[j].SensorType == SensorTypeEnum.InternalTemperature)
                    {
                        double temp = downloadTemperatureSamplesList[i];
                        SensorInfoList[j].Add(newSample,
                                            (float)temp);
                        lastTempSample = temp;
                    }

                    if (SensorInfoList[j].SensorType == SensorTypeEnum.InternalHumidity)
                    {
                        double hum = downloadHumiditySamplesList[i];
                        SensorInfoList[j].Add(newSample,
                                            (float)hum);
                        lastHumSample = hum;
                    }
                }
            }


            NewDataWasAddedSinceLastSave = true;
            // Alarms are checked only when at least one sample was saved, using the newest values.
            if (num > 0)
            {
                in_AdvertisedTemperature = lastTempSample;
                in_AdvertisedHumidity = lastHumSample;
                CheckAlarms();
            }
            Log("SaveBT06DataFile END  ");
        }

        #endregion
        #endregion
        #region Connect methods

        /// <summary>
        /// Activates the device if needed, then starts a fresh connection when it is not connected
        /// or is offline.
        /// </summary>
        public override void ConnectLogger()
        {
            if (!ActiveDevice)
            {
                if (ActivateDevice() != APIResult.Success)
                {
                    return;
                }
            }
            if (!BluetoothConnected || Offline)
            {
                StartConnectEvent(false, ConnectClientStages.Connect);
            }
        }

        private static async Task<T> DelayedResultTask<T>(TimeSpan delay)
        {
            await Task.Delay(delay);
            return default(T);
        }

        /// <summary>
        /// First connection stage, run on the form's thread. It returns without connecting when the
        /// device is inactive, already reconnecting, connected or already connecting. Otherwise it
        /// starts the receive loop and the connect timer, checks for an LE radio and starts an
        /// asynchronous connect; OnBT06ClientConnected continues from there.
        /// </summary>
        public bool ConnectBT06(bool reconnect)
        {
            //This is called from the connect event to start actual stages of connection.
            if (!ActiveDevice || DeviceIconBox == null)
            {
                return true;
            }

            if (inReconnectConnectBT06)
            {
                return true;
            }

            // Recorded before the remaining early exits; a reconnect keeps actionStage unchanged.
            inReconnectConnectBT06 = reconnect;
            CommunicationManager.BLEManager.RegisterAdvertismentDevice(this);
            if (BluetoothConnected)
            {
                return true;
            }

            if (actionStage == ActionStages.InConnecting)
            {
                Log("ConnectBT06 already in connect stage");
                return true;
            }

            if (!reconnect)
            {
                // Only a fresh connect enters InConnecting, which the init-list check and the
                // flashing icon rely on.
                actionStage = ActionStages.InConnecting;
            }

            // The receive loop has to be running before the first notification arrives.
            StartProcessingLoop();

            //
            //connect timer includes connecting loop
            //
            StartConnectTimer();
            StartAnalyzeDataTimer();

            // Without a radio or LE support the attempt fails at once and resets all connection
            // state.
            wclBluetoothRadio radio = GetRadio();
            if (radio == null)
            {
                Log("BT06Device failed to get radio");
                ConnectionFailed();
                return false;
            }

            if (!radio.LeSupported)
            {
                ConnectionFailed();
                MessageBox.Show(new Form() { TopMost = true }, "Bluetooth LE is not available on this computer.");
                return false;
            }

            Log("ConnectBT06 connect client " + btAddress + " " + Comment);

            try
            {
                connecting = true;
                if (Client == null)
                {
                    Log("ConnectBT06 create client");
                    Client = new wclGattClient();
                    
                    Client.OnDisconnect += OnDeviceDisconnected;
                    Client.OnConnect -= OnBT06ClientConnected;
                    Client.OnConnect += OnBT06ClientConnected;
                }

                // The address string is hexadecimal and is parsed to the 64-bit value the client
                // expects.
                Client.Address = Convert.ToInt64(btAddress, 16);
                Client.ConnectOnRead = false;
                Client.ForceNotifications = false;
                ActiveDevice = true;
                CommunicationManager.BLEManager.RegisterBluetoothDevice(this);
                // A reconnect drops any stale link before connecting again.
                if (inReconnectConnectBT06)
                {
                    Client.Disconnect();
                }
                int res = Client.Connect(radio);
                if (res != wclCommunicationError.WCL_E_SUCCESS)
                {
                    Log("ConnectBT06 Error connecting client " + btAddress + " res: " + res);

                    // For this one error code the stage is retried, up to ConnectionAttempts
                    // times. Any other error fails the connection.
                    if (res == 331868 && ConnectionAttempts > 0)
                    {
                        ConnectionAttempts--;
                        StartConnectEvent(false, ConnectClientStages.Connect);
                    }
                    else
                    {
                        ConnectionFailed();
                    }
                }
                else
                {
                    Log("ConnectBT06 connecting client... " + btAddress);
                }
            }
            catch (Exception ex)
            {
                Log("ConnectBT06 Exception " + ex.Message);
            }

            // Client stays null only if creating it threw. The message box appears only after a
            // first connection has completed.
            if (Client == null)
            {
                Log("ConnectBT06 bleDevice null");
                if (!firstConnection)
                {
                    actionStage = ActionStages.None;
                    MessageBox.Show(new Form() { TopMost = true }, "Device cannot be conncted.");
                }
                ConnectionFailed();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Connect callback. On success it requests the PDU size and schedules the service stage. A
        /// second callback is ignored until a failure resets clientConnected.
        /// </summary>
        private void OnBT06ClientConnected(Object Sender, Int32 Error)
        {
            Log("OnBT06ClientConnected " + clientConnected);
            if (clientConnected)
            {
                return;
            }

            if (Error == 0)
            {
                clientConnected = true;

                // The PDU size is only logged.
                GetMaxPduSize();
                DoConnectionStage(ConnectClientStages.GetServices);
            }
            else
            {
                Log("OnBT06ClientConnected error: " + Error);
                ConnectionFailed();
            }
        }

        private wclBluetoothRadio GetRadio()
        {
            return CommunicationManager.BLEManager.GetRadio();
        }

        /// <summary>
        /// Reads the maximum PDU size for the log; errors are logged in hexadecimal.
        /// </summary>
        private void GetMaxPduSize()
        {
            ushort size;
            int res = Client.GetMaxPduSize(out size);
            if (res != wclCommunicationError.WCL_E_SUCCESS)
            {
                Log("PduSize Error " + res.ToString("X8"));
                return;
            }
            Log("PduSize Size " + size);
        }

        /// <summary>
        /// Second stage. It reads the services and, if the logger service is present, schedules the
        /// characteristic stage. Without that service the device is marked offline and connecting
        /// stops. Read errors just return, leaving the connect timer's 100-second limit to end the
        /// attempt.
        /// </summary>
        private void ConnectBT06ClientServices()
        {
            object sectionLock = new object();
            TimeSpan delay = TimeSpan.FromMilliseconds(COMMANDS_TIMER_INTERVAL);
            bool lockWasTaken = false;

            try
            {
                System.Threading.Monitor.TryEnter(sectionLock, delay, ref lockWasTaken);

                if (lockWasTaken)
                {
                    FServices = null;
                    Log("OnBT06ClientConnected get services:" + dsBLEDevice.Name);
                    int res = Client.ReadServices(wclGattOperationFlag.goNone, out FServices);
                    if (res != wclCommunicationError.WCL_E_SUCCESS)
                    {
                        Log("OnBT06ClientConnected " + dsBLEDevice.Name + " failed to get services:" + res);
                        return;
                    }
                    if (FServices == null)
                    {
                        return;
                    }

                    bool inner_debug_bool = false;
                    // When several services match, the last one wins.
                    foreach (wclGattService service in FServices)
                    {
                        if (service.Uuid.LongUuid == LoggerService)
                        {
                            GattService = service;
                            inner_debug_bool = true;
                        }
                    }

                    if (inner_debug_bool)
                    {
                        DoConnectionStage(ConnectClientStages.GetCharecterstics);
                    }
                    else
                    {
                        // Only a reconnect shows a message; a first connect fails quietly.
                        if (inReconnectConnectBT06)
                        {
                            MessageBox.Show(Comment + " Device cannot be connected.");
                        }
                        inReconnectConnectBT06 = false;
                        Offline = true;
                        BluetoothConnected = false;
                        Log("BT06 device " + (btAddress) + " service not found!");

                        actionStage = ActionStages.None;
                        StopConnectTimer();
                    }
                }
            }
            finally
            {
                if (lockWasTaken) Monitor.Exit(sectionLock);
            }
        }

        /// <summary>
        /// Third stage. It finds the read and write characteristics, subscribes to notifications on
        /// the read one and routes them to Characteristic_CharacteristicValueChanged. A failed read
        /// or subscribe fails the connection.
        /// </summary>
        private void ConnectBT06ClientCharcteristics()
        {
            FCharacteristics = null;

            // The stage timer is paused so this stage is not run again.
            StopConnectionStageTimer();

            Log("OnBT06ClientConnected get Characteristics:" + dsBLEDevice.Name);
            int selectedRes = Client.ReadCharacteristics(GattService, wclGattOperationFlag.goNone, out FCharacteristics);
            if (selectedRes != wclCommunicationError.WCL_E_SUCCESS)
            {
                Log("OnBT06ClientConnected " + dsBLEDevice.Name + " failed to get Characteristics:" + selectedRes);
                ConnectionFailed();
                return;
            }
            if (FCharacteristics == null)
            {
                Log("OnBT06ClientConnected " + dsBLEDevice.Name + " failed to get Characteristics empty list");
                ConnectionFailed();
                return;
            }

            // Both characteristics are searched in one pass; a missing one leaves its field as it
            // was.
            foreach (wclGattCharacteristic chr in FCharacteristics)
            {
                if (chr.Uuid.LongUuid == BT06_Characteristic_read_guid)
                {
                    readCharacteristic = chr;
                    Log("OnBT06ClientConnected " + dsBLEDevice.Name + " got read Characteristics");
                }
                if (chr.Uuid.LongUuid == BT06_Characteristic_write_guid)
                {
                    writeCharacteristic = chr;
                    Log("OnBT06ClientConnected " + dsBLEDevice.Name + " got write Characteristics");
                }
            }

            if (readCharacteristic.Uuid.LongUuid.ToString().Length != 0)
            {
                try
                {
                    // Notifications are requested in the read direction with no protection level.
                    int res3 = Client.SubscribeForNotifications(readCharacteristic, wclGattOperationFlag.goNone,
                    wclGattProtectionLevel.plNone, wclGattSubscribeKind.skReading);

                    if (res3 != wclCommunicationError.WCL_E_SUCCESS)
                    {
                        Log("OnBT06ClientConnected " + dsBLEDevice.Name + " failed to subscribe:" + res3);
                        ConnectionFailed();
                        return;
                    }
                    else
                    {
                        Log("OnBT06ClientConnected " + dsBLEDevice.Name + " Subscribed For Notifications ");
                    }

                    // Removing the handler before adding it keeps exactly one handler across
                    // reconnects.
                    Client.OnCharacteristicChanged -= Characteristic_CharacteristicValueChanged;
                    Client.OnCharacteristicChanged += Characteristic_CharacteristicValueChanged;
                }
                catch (Exception) { Log("readCharacteristic error 1"); }

                Log("OnBT06ClientConnected got Characteristics  address: " + btAddress + " connected  In Reconnect:" + inReconnectConnectBT06);

                // From here OnCommandsTimer sends queued commands instead of reconnecting.
                BluetoothConnected = true;

                // The commands timer is created once and keeps running across reconnects.
                if (commandsTimer == null)
                {
                    commandsTimer = new System.Threading.Timer(OnCommandsTimer, null, 0, COMMANDS_TIMER_INTERVAL);
                }

                // Runs again so sensors and opcodes exist even for a deserialised object.
                CustomInitialization();

                // A fresh connection queues the init sequence, adding each read to initList. On a
                // reconnect only the connect timer stops, since the device is already initialised.
                if (!inReconnectConnectBT06)
                {              
                    checkInitList = false;
                    // The broadcast parameters go first, followed by a commit.
                    AddCommandToQueue(BT06Opcodes.BT06Commands.SetBrodacastParams);
                    AddInitCommand(BT06Opcodes.BT06Commands.SetBrodacastParams);

                    // The commit is not tracked, because its acknowledgement clears entries only
                    // from the setup, run and calibration lists.
                    AddCommandToQueue(BT06Opcodes.BT06Commands.UpdateAllConfigurations);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetSerialNumber);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetSerialNumber);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetBluetoothName);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetBluetoothName);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.ReadDeviceInformation);
                    AddInitCommand(BT06Opcodes.BT06Commands.ReadDeviceInformation);

                    //CFR
                    AddCommandToQueue(BT06Opcodes.BT06Commands.ReadStorageInfo);
                    AddInitCommand(BT06Opcodes.BT06Commands.ReadStorageInfo);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetRecordingStatus);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetRecordingStatus);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetTemperatureAlarm);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetTemperatureAlarm);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetHumidityAlarm);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetHumidityAlarm);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetHumidityCalibration1);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetHumidityCalibration1);

                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetHumidityCalibration2);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetHumidityCalibration2);

                    // Cleared so HandleGetBoomerang starts from an empty string.
                    in_boomerangString = "";
                    AddCommandToQueue(BT06Opcodes.BT06Commands.GetPDF);
                    AddInitCommand(BT06Opcodes.BT06Commands.GetPDF);

                    // From here OnCommandsTimer watches the init list.
                    checkInitList = true;
                    firstConnection = false;
                }
                else
                {
                    // The reconnect is complete once notifications are subscribed.
                    StopConnectTimer();
                }

                inReconnectConnectBT06 = false;
            }
            return;
        }

        /// <summary>
        /// Starts the connect stage with the reconnect flag set.
        /// </summary>
        private void ReconnectLogger()
        {
            StartConnectEvent(true, ConnectClientStages.Connect);
        }

        /// <summary>
        /// Schedules a stage through the stage timer with zero delay. It runs on a pool thread,
        /// which then marshals to the form thread. OnConnectionStage reads the stage field.
        /// </summary>
        private void DoConnectionStage(ConnectClientStages stage)
        {
            Log("DoConnectionStage " + stage);
            if (ConnectStageTimer == null)
            {
                ConnectStageTimer = new System.Threading.Timer(OnConnectionStage, null, 0, CONNECTION_STAGE_INTERVAL);
            }
            ConnectStageTimer.Change(0, CONNECTION_STAGE_INTERVAL);
            ConnectClientStage = stage;
        }

        /// <summary>
        /// Pauses the timer so the stage runs once, then raises it.
        /// </summary>
        private void OnConnectionStage(object stateInfo)
        {
            Log("OnConnectionStage " + ConnectClientStage);
            StopConnectionStageTimer();

            StartConnectEvent(false, ConnectClientStage);
        }

        private void StopConnectionStageTimer()
        {
            if (ConnectStageTimer != null)
            {
                ConnectStageTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Restarts the 700 ms flash timer and the 100-second connect deadline.
        /// </summary>
        private void StartConnectTimer()
        {
            Log("StartConnectTimer " + ConnectAnimationOn);
            if (connectTimer == null)
            {
                connectTimer = new System.Threading.Timer(OnConnectTimer, null, 0, CONNECT_FLASH_TIMER_INTERVAL);
            }
            connectTimer.Change(0, CONNECT_FLASH_TIMER_INTERVAL);
            ConnectionTimerActive = true;

            startConnectionTime = DateTime.Now;
        }

        /// <summary>
        /// Stops the flashing with ConnectAnimationOn left set, then refreshes the icon.
        /// </summary>
        private void StopConnectTimer()
        {
            Log("StopConnectTimer " + ConnectAnimationOn);
            ConnectionTimerActive = false;
            ConnectAnimationOn = true;
            UpdateImage();
            if (connectTimer != null)
            {
                connectTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Toggles the icon while connecting. After more than NUM_CONNECTION_ATTEMPTS × 10 = 100
        /// seconds since StartConnectTimer, it fails the connection.
        /// </summary>
        private void OnConnectTimer(object stateInfo)
        {
            if (ConnectionTimerActive)
            {
                ConnectAnimationOn = !ConnectAnimationOn;
                UpdateImage();
            }

            int inSeconds = (int)(DateTime.Now - startConnectionTime).TotalSeconds;

            // This check runs on every tick, including after the connection completes, until
            // StopConnectTimer pauses the timer.
            if (inSeconds > NUM_CONNECTION_ATTEMPTS * 10)
            {
                Log("BT06 address: " + (btAddress) + " connection timeout " + inSeconds + "s");

                StopConnectTimer();
                ConnectionFailed();
                actionStage = ActionStages.None;
            }
        }

        /// <summary>
        /// Returns the object to a clean offline state. Flags are reset, the client is
        /// disconnected, and all queued commands and tracking lists are dropped. The stage, connect
        /// and download-last timers are paused, while keep-alive keeps running.
        /// </summary>
        private void ConnectionFailed()
        {
            Log("ConnectionFailed");
            StopDownloadLastTimer();
            BluetoothConnected = false;
            connecting = false;
            clientConnected = false;
            Offline = true;
            inReconnectConnectBT06 = false;
            actionStage = ActionStages.None;
            StopConnectionStageTimer();

            // Restores the retry budget for the next connect.
            ConnectionAttempts = NUM_CONNECTION_ATTEMPTS;
            if (Client != null)
            {
                Client.Disconnect();
            }

            // Dropping every list also clears DeviceIsBusy, so menu actions become available
            // again.
            lock (commandsQueue) commandsQueue.Clear();
            setupList.Clear();
            initList.Clear();
            runList.Clear();
            calibrateList.Clear();
            StopConnectTimer();
        }

        /// <summary>
        /// Handles only the drop of an established link. Disconnects while connecting are left to
        /// the stage logic and the connect timeout.
        /// </summary>
        private void OnDeviceDisconnected(object Sender, Int32 Reason)
        {
            Log("BT06 address: " + (btAddress) + " disconnected:" + Reason);
            if (BluetoothConnected)
            {
                DisconnectBT06();
                Cleanup();
                inReconnectConnectBT06 = false;
                ConnectionFailed();
            }
            StopAnalyzeDataTimer();
        }

        /// <summary>
        /// Drops the discovered services and characteristics so the next connect reads them again.
        /// </summary>
        private void Cleanup()
        {
            FCharacteristics = null;
            FServices = null;
        }

        /// <summary>
        /// Decodes an advertisement of at least 19 bytes. It derives the battery level, sends a
        /// low-battery email when due, and reads live values while online and idle. An
        /// advertisement from an active, offline device that is not connecting triggers a
        /// reconnect.
        /// </summary>
        public void ParseAdvertisment(byte[] data)
        {
            if (data == null)
            {
                return;
            }
            if (data.Length < 19)
            {
                return;
            }

            // Battery voltage is (b + 200) × 10 / 1000 from byte 11, and the level is that voltage
            // / 3 × 100. For b = 100 this gives 3.0 and 100 %.
            double mV = (data[11] + 200) * 10.0 / 1000.0;

            BatteryLevel = (byte)((mV / 3) * 100.0);

            if (BatteryLevel > 100)
            {
                BatteryLevel = 100;
            }

            // Below 50 % the configured contacts get an email, but only on the first advertisement
            // processed or once the Hours component of the gap exceeds 12.
            if (BatteryLevel < 50)
            {
                var timespan = DateTime.Now - this.LastBatteryAlert;
                if (this.FirstBatteryCheck || timespan.Hours > 12)
                {
                    this.LastBatteryAlert = DateTime.Now;

                    string cr = "<br>";
                    string message = "Hello," + cr + "The BluLite " + SerialNumberString + " " + this.Comment + " battery is running low. You may want to replace it soon to ensure proper operation." + cr + "Thank You";

                    EMailMessageInformation emailInformation = new EMailMessageInformation(this, SettingsFile.BaseSettings.ContactsInfoList, "Melvetia BluLite Low Battery Level alert", message, null, null);

                    Log("Low battery alert.");
                    if (emailInformation.ContactList.Count > 0)
                    {
                        Log("Low battery alert. Sending emails");
                        SettingsFile.BaseSettings.EmailSettings.SendEmail(emailInformation);
                    }
                }
            }

            // Cleared after any advertisement, whether or not the battery was low.
            FirstBatteryCheck = false;

            // Live values are taken only while online and not running; during a run the advertised
            // values come from downloads instead.
            if (!Offline && !Running)
            {
                // Temperature uses sign-magnitude tenths from bytes 15–16, the same encoding as
                // download samples.
                int valt = data[16] * 256 + data[15];
                int signt = 0x8000 & valt;
                valt &= 0x7FFF;
                in_AdvertisedTemperature = (signt == 0 ? 1 : -1) * valt * 0.1;

                if (!in_downloadTemperatureIsC)
                {
                    in_AdvertisedTemperature = DataNetBase.TemperatureConverter.FahrenheitToCelsius(in_AdvertisedTemperature);
                }

                // Humidity is unsigned tenths from bytes 17–18.
                int val2 = data[18] * 256 + data[17];
                in_AdvertisedHumidity = val2 * .1;

                // Keeps an open calibration dialog showing live values.
                if (CalibrationDialog != null)
                {
                    string str = CreateStringInfoWithData(true);
                    CalibrationDialog.UpdateOnlineData(str);
                }
            }

            // A device that advertises while it is offline gets reconnected automatically.
            if (!BluetoothConnected && Offline && !connecting && ActiveDevice)
            {
                Log("BT06 Reconnect from Advertisment bc:" + BluetoothConnected + " Offline:" + Offline + " Connecting:" + connecting);
                //If device is not connected, but receives advertisment then it reconnects.
                StartConnectEvent(false, ConnectClientStages.Connect);
            }
        }

        /// <summary>
        /// While Running, compares the advertised values against each sensor's limits. Below the
        /// low limit gives LowAlarmActive, above the high limit HighAlarmActive, otherwise Okk. It
        /// is called after each saved download.
        /// </summary>
        private void CheckAlarms()
        {
            bool alarmActive1 = false, alarmActive2 = false;
            if (Running)
            {
                //Temperature
                if (SensorInfoList[0].ActiveHighAlarm || SensorInfoList[0].ActiveLowAlarm)
                {
                    if (in_AdvertisedTemperature < SensorInfoList[0].LowAlarmValue)
                    {
                        SensorInfoList[0].AlarmStatus = AlarmStatusEnum.LowAlarmActive;
                        alarmActive1 = true;
                        Log("BT06 InternalTemperature low alarm:" + TemperatureCelsiusToDisplayUnit(in_AdvertisedTemperature));
                    }
                    else if (in_AdvertisedTemperature > SensorInfoList[0].HighAlarmValue)
                    {
                        SensorInfoList[0].AlarmStatus = AlarmStatusEnum.HighAlarmActive;
                        alarmActive1 = true;
                        Log("BT06 InternalTemperature high alarm:" + TemperatureCelsiusToDisplayUnit(in_AdvertisedTemperature));
                    }
                    else
                    {
                        SensorInfoList[0].AlarmStatus = AlarmStatusEnum.Okk;
                    }

                    // Events fire only when the sensor's alarm state changes, not on every check.
                    if (alarmActive1 != prevTemperatureAlarm)
                    {
                        SensorInformation sensorData = SensorInfoList[0];
                        float newValue = (float)in_AdvertisedTemperature;
                        DateTime dateTime = DateTime.Now;
                        SensorAlarmStatusChanged(this, (SensorIndexEnum)(byte)sensorData.SensorInput, dateTime, sensorData.AlarmStatus, newValue);
                        UpdateDeviceAlarmStatus();
                        Log("BT06 InternalTemperature alarm changed:" + TemperatureCelsiusToDisplayUnit(in_AdvertisedTemperature));
                    }

                    prevTemperatureAlarm = alarmActive1;
                }
            }

            if (Running)
            {
                //Humidity
                if (SensorInfoList[1].ActiveHighAlarm || SensorInfoList[1].ActiveLowAlarm)
                {
                    if (in_AdvertisedHumidity < SensorInfoList[1].LowAlarmValue)
                    {
                        SensorInfoList[1].AlarmStatus = AlarmStatusEnum.LowAlarmActive;
                        alarmActive2 = true;
                        Log("BT06 InternalHumidity low alarm:" + in_AdvertisedHumidity);
                    }
                    else if (in_AdvertisedHumidity > SensorInfoList[1].HighAlarmValue)
                    {
                        SensorInfoList[1].AlarmStatus = AlarmStatusEnum.HighAlarmActive;
                        alarmActive2 = true;
                        Log("BT06 InternalHumidity high alarm:" + in_AdvertisedHumidity);
                    }
                    else
                    {
                        SensorInfoList[1].AlarmStatus = AlarmStatusEnum.Okk;
                    }

                    if (alarmActive2 != prevHumidityAlarm)
                    {
                        SensorInformation sensorData = SensorInfoList[1];
                        float newValue = (float)in_AdvertisedHumidity;
                        DateTime dateTime = DateTime.Now;
                        SensorAlarmStatusChanged(this, (SensorIndexEnum)(byte)sensorData.SensorInput, dateTime, sensorData.AlarmStatus, newValue);
                        UpdateDeviceAlarmStatus();
                        Log("BT06 InternalHumidity alarm changed:" + in_AdvertisedHumidity);
                    }
                    prevHumidityAlarm = alarmActive2;
                }
            }
            // AlarmStatus changes only when the combined state of both sensors differs from the
            // previous check.
            bool alarmStatus = alarmActive1 || alarmActive2;
            if (prevAlarmStatus != alarmStatus)
            {
                Log("ParseAdvertisment AlarmStatus changed");
                AlarmStatus = alarmStatus;
            }
            // Following AlarmStatus here means a reset elsewhere, such as the Run acknowledgement
            // clearing it, is the baseline for the next check.
            prevAlarmStatus = AlarmStatus;
        }

        /// <summary>
        /// Drops the link and all pending commands. It also stops keep-alive but leaves the connect
        /// flags, the retry count and the other timers untouched.
        /// </summary>
        private void DisconnectBT06()
        {
            Log("DisconnectBT06");
            BluetoothConnected = false;
            StopKeepAliveTimer();
            lock (commandsQueue) commandsQueue.Clear();
            setupList.Clear();
            initList.Clear();
            runList.Clear();
            calibrateList.Clear();
            if (Client != null)
            {
                Client.Disconnect();
            }
        }

        /// <summary>
        /// Copies the notification bytes before queuing them for decoding.
        /// </summary>
        private void Characteristic_CharacteristicValueChanged(Object Sender, UInt16 Handle, Byte[] Value)
        {
            byte[] data = new byte[Value.Length];
            Value.CopyTo(data, 0);
            LoggerDataReceived(data);
        }
        #endregion
        #region Send and Receive to BT06 Device

        /// <summary>
        /// Hands the frame to the shared BLE manager. Frames in command group 0x6C, which the
        /// download requests use, are tagged as download requests, and all others as don't-care.
        /// </summary>
        private void SendToLogger(byte[] data)
        {
            BT06Opcodes.BT06Commands cmd = BT06Opcodes.BT06Commands.DefaultDontCare;
            if (data[2] == 0x6C)
            {
                cmd = BT06Opcodes.BT06Commands.GetDownloadParams;
            }

            CommunicationManager.BLEManager.AddSendCommandAction(this, data, cmd);
        }

        /// <summary>
        /// Writes one frame to the write characteristic as a write without response. A failed write
        /// fails the connection.
        /// </summary>
        public void SendToLoggerFromQueue(byte[] data)
        {
            string str = BitConverter.ToString(data);
            Log("<<<<< " + data.Length + ": " + str);
            MicroXDevice.WriteToLog("BluLite [" + this.SerialNumber + "] << " + data.Length + ": " + str);

            int selectedRes = Client.WriteCharacteristicValue(writeCharacteristic, data, wclGattProtectionLevel.plNone, wclGattWriteKind.wkCommand);

            if (selectedRes != wclCommunicationError.WCL_E_SUCCESS)
            {
                Log("BT06 Error writing " + Comment + " " + selectedRes);
                ConnectionFailed();
                // For this one error code a reconnect is also started.
                if (selectedRes == 196609)
                {
                    ReconnectLogger();
                }
            }
        }

        /// <summary>
        /// Producer side of the decoding loop: enqueue first, then release, so the loop wakes once
        /// for each frame.
        /// </summary>
        private void LoggerDataReceived(byte[] data)
        {
            _dataQueue.Enqueue(data);
            _signal.Release();
            string str = BitConverter.ToString(data);
            Log("----> " + data.Length + ": " + str + " BL:" + data.Length);
        }

        /// <summary>
        /// Starts a single background loop that waits on _signal and decodes frames in arrival
        /// order. The loop has no exit, and an exception from one frame is logged without stopping
        /// it.
        /// </summary>
        private void StartProcessingLoop()
        {
            // A second call while the loop exists does nothing.
            if (_processingLoopIsRunning)
            {
                return;
            }

            _processingLoopIsRunning = true;

            Task.Run(async () =>
            {
                while (true)
                {
                    await _signal.WaitAsync();

                    // Each release matches one enqueue, so the dequeue finds a frame.
                    if (_dataQueue.TryDequeue(out var data))
                    {
                        try
                        {
                            AnalayzeReceivedData(data);
                        }
                        catch (Exception ex)
                        {
                            this.Log("StartProcessingLoop Error: " + ex.Message);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Decodes under AnalyzeDataLock. If the lock is not free within 3 s, the frame is dropped.
        /// </summary>
        private void AnalayzeReceivedData(byte[] data)
        {
            bool lockWasTaken = false;
            TimeSpan delay = TimeSpan.FromMilliseconds(3000);
            try
            {
                System.Threading.Monitor.TryEnter(AnalyzeDataLock, delay, ref lockWasTaken);

                if (lockWasTaken)
                {
                    DoAnalayzeReceivedData(data);
                }
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(AnalyzeDataLock);
            }
        }

        /// <summary>
        /// Reply frames start with 0x26. Bytes 1–2 give the command as a big-endian value, byte 3
        /// the result status, and the payload starts at byte 4, so a frame beginning 26 72 41 is a
        /// serial-number reply. Frames without 0x26 count as download data only while
        /// DownloadStarted.
        /// </summary>
        private void DoAnalayzeReceivedData(byte[] data)
        {
            if (data.Length == 0)
            {
                return;
            }

            int offset = 0;
            string dbgStr = System.BitConverter.ToString(data);


            if (data[offset] == 0x26)//&
            {
                offset++;
                int type = data[offset] * 256 + data[offset + 1];
                offset += 2;

                // Both Successful and NotAllowed replies are processed; any other status is only
                // logged.
                BT06Opcodes.ResultStatus resultStatus = bt06Opcodes.ByteToResultStatus(data[offset]);

                switch (resultStatus)
                {
                    case BT06Opcodes.ResultStatus.Successful:
                    case BT06Opcodes.ResultStatus.NotAllowed:
                        offset++;
                        switch (type)
                        {
                            case 0x7241:
                                HandleGetSerialNumber(ByteArrayAt(data, offset));
                                RemoveFromInitList(BT06Opcodes.BT06Commands.GetSerialNumber);
                                break;
                            // Run acknowledgement: the new run starts with no alarm, and the
                            // download-last timer starts at once.
                            case 0x52A0:
                                AlarmStatus = false;
                                Log("BT06 Ack Run");
                                Running = true;
                                inStartRunningAfterSetup = false;
                                StartDownloadLastTimer(0);
                                break;
                            // Stop acknowledgement. When restartRun is set, a new run follows at
                            // once, completing the out-of-sync restart.
                            case 0x52A1:
                                {
                                    Log("SendBT06 Ack Stop");
                                    Running = false;
                                    StopDownloadLastTimer();
                                    UpdateImage();
                                    RemoveFromSetupList(BT06Opcodes.BT06Commands.Stop);

                                    if (restartRun)
                                    {
                                        restartRun = false;
                                        Run();
                                    }
                                    break;
                                }
                            // Download-parameter reply, handled as a probe or as the start of a
                            // transfer.
                            case 0x6C00:
                                HandleDownloadParams(ByteArrayAt(data, offset));
                                break;
                            case 0x6C04:
                                HandleGetProtocolVersion(ByteArrayAt(data, offset));
                                break;
                            case 0x6C01:
                                HandleStartDownload(ByteArrayAt(data, offset));
                                break;
                            // The name acknowledgement makes the setup comment current.
                            case 0x4333:
                                Log("ACK SetBluetoothNameOpcode");
                                RemoveFromSetupList(BT06Opcodes.BT06Commands.SetBluetoothName);
                                this.Comment = this.OpCodes.Setup.Comment;
                                this.OpCodes.Status.Comment = this.Comment;
                                break;
                            // The storage acknowledgement makes the new interval and unit current
                            // locally, and later downloads and timers use them.
                            case 0x4302:
                                {
                                    RemoveFromSetupList(BT06Opcodes.BT06Commands.SetStorageInfo);
                                    this.OpCodes.Status.Interval = this.OpCodes.Setup.Interval;
                                    this.OpCodes.Status.Fahrenheit = this.OpCodes.Setup.Fahrenheit;
                                    in_downloadTimeInterval = this.OpCodes.Setup.Interval;
                                    in_downloadTemperatureIsC = !this.OpCodes.Setup.Fahrenheit;
                                    break;
                                }

                            // The same acknowledgement serves setup and run preparation.
                            case 0x52A3:
                                RemoveFromSetupList(BT06Opcodes.BT06Commands.ClearStorage);

                                if (actionStage == ActionStages.StartRun)
                                {
                                    RemoveFromRunList(BT06Opcodes.BT06Commands.ClearStorage);
                                }
                                break;
                            // One commit acknowledgement can belong to setup, run preparation or
                            // calibration. It is removed from each list whose phase is active.
                            case 0x43FF:
                                Log("BT06 UpdateAllConfigurationsOpcode");
                                if (inSetup)
                                {
                                    RemoveFromSetupList(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
                                }
                                if (actionStage == ActionStages.StartRun)
                                {
                                    RemoveFromRunList(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
                                }

                                if (inCalibration)
                                {
                                    RemoveFromCalibrateList(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
                                }
                                break;
                            // Broadcast-parameter acknowledgement, the first init entry.
                            case 0x4335:
                                RemoveFromInitList(BT06Opcodes.BT06Commands.SetBrodacastParams);
                                break;
                            case 0x4C01:
                                HandleGetRecordingStatus(ByteArrayAt(data, offset));
                                RemoveFromInitList(BT06Opcodes.BT06Commands.GetRecordingStatus);
                                break;
                            // Alarm-set acknowledgements: the entry is removed and status is
                            // updated from the setup values.
                            case 0x4320:
                                RemoveFromSetupList(BT06Opcodes.BT06Commands.SetTemperatureAlarm);
                                HandleSetTemperatureAlarm();
                                break;
                            case 0x4323:
                                RemoveFromSetupList(BT06Opcodes.BT06Commands.SetHumidityAlarm);
                                HandleSetHumidityAlarm();
                                break;

                            // Time-set acknowledgement, used by both setup and run preparation.
                            case 0x4351:
                                {
                                    Log("BT06 Time Set");
                                    RemoveFromSetupList(BT06Opcodes.BT06Commands.SetTime);

                                    if (actionStage == ActionStages.StartRun)
                                    {
                                        RemoveFromRunList(BT06Opcodes.BT06Commands.SetTime);
                                    }
                                    break;
                                }

                            // Boomerang slice acknowledgements.
                            case 0x4304:
                            case 0x4305:
                            case 0x4306:
                            case 0x4307:
                            case 0x4308:
                            case 0x4309:
                            case 0x430A:
                            case 0x430B:
                                {
                                    Log("SetPDF " + (type - 0x4304) + " ACK");
                                    RemoveFromSetupList(boomerangCommandsArray[type - 0x4304]);

                                    // Each slice acknowledgement refreshes the read-back email
                                    // list from the first setup contact.
                                    this.OpCodes.GetBoomerang.Emails.Clear();
                                    if (this.OpCodes.SetBoomerang.Contacts.Count > 0)
                                    {
                                        this.OpCodes.GetBoomerang.Emails.Add(this.OpCodes.SetBoomerang.Contacts[0].Email);
                                    }
                                    break;
                                }

                            // Calibration frame acknowledgements empty the calibration list one
                            // entry at a time.
                            case 0x4312:
                                Log("ACK SetHumidityCalibration1Opcode");
                                RemoveFromCalibrateList(BT06Opcodes.BT06Commands.SetHumidityCalibration1);
                                break;
                            case 0x4313:
                                Log("ACK SetHumidityCalibration2Opcode");
                                RemoveFromCalibrateList(BT06Opcodes.BT06Commands.SetHumidityCalibration2);
                                break;

                            case 0x4314:
                                Log("ACK SetTemparetureCalibration1Opcode");
                                RemoveFromCalibrateList(BT06Opcodes.BT06Commands.SetTemperatureCalibration1);
                                break;
                            case 0x4315:
                                Log("ACK SetTemparetureCalibration2Opcode");
                                RemoveFromCalibrateList(BT06Opcodes.BT06Commands.SetTemperatureCalibration2);
                                break;
                            // Init reads: each handler stores the reply, then removes its entry
                            // from the init list.
                            case 0x7202:
                                HandleReadStorageInfo(ByteArrayAt(data, offset));
                                RemoveFromInitList(BT06Opcodes.BT06Commands.ReadStorageInfo);
                                break;
                            case 0x7242:
                                HandleReadDeviceInformation(ByteArrayAt(data, offset));
                                RemoveFromInitList(BT06Opcodes.BT06Commands.ReadDeviceInformation);
                                break;
                            case 0x7220:
                                HandleGetTemperatureAlarm(ByteArrayAt(data, offset));
                                RemoveFromInitList(BT06Opcodes.BT06Commands.GetTemperatureAlarm);
                                Log("BT06 Get Temperature Alram");
                                break;
                            case 0x7223:
                                HandleGetHumidityAlarm(ByteArrayAt(data, offset));
                                RemoveFromInitList(BT06Opcodes.BT06Commands.GetHumidityAlarm);
                                Log("BT06 Get Humidity Alram");
                                break;
                            // Keep-alive reply.
                            case 0x7251:
                                HandleGetTime(ByteArrayAt(data, offset));
                                break;

                            case 0x7204:
                                {
                                    HandleGetBoomerang(ByteArrayAt(data, offset));
                                    RemoveFromInitList(BT06Opcodes.BT06Commands.GetPDF);
                                    break;
                                }

                            // The start index selects the slot numbering in the log: 0 for the
                            // first frame, 5 for the second.
                            case 0x7212:
                                Log("ACK GetHumidityCalibration1Opcode");
                                HandleGetCalibration(ByteArrayAt(data, offset), 0);
                                RemoveFromInitList(BT06Opcodes.BT06Commands.GetHumidityCalibration1);
                                break;

                            case 0x7213:
                                Log("ACK GetHumidityCalibration2Opcode");
                                HandleGetCalibration(ByteArrayAt(data, offset), 5);
                                RemoveFromInitList(BT06Opcodes.BT06Commands.GetHumidityCalibration2);
                                break;

                            case 0x7233:
                                Log("ACK GetBluetoothNameOpcode");
                                HandleGetBluetoothName(ByteArrayAt(data, offset));
                                RemoveFromInitList(BT06Opcodes.BT06Commands.GetBluetoothName);
                                break;
                        }
                        break;
                    // Any other result status is logged with the command and status byte, and
                    // nothing is removed from the tracking lists.
                    default:
                        Log("DoAnalayzeReceivedData OPCODE: " + type.ToString("X2") + " ERROR " + resultStatus + " " + data[offset]);
                        break;
                }
            }
            else
            {
                //Download data 
                if (actionStage == ActionStages.DownloadStarted)
                {
                    // Frames without the 0x26 marker are ignored outside a download.
                    HandleDownloadData(data);
                }
            }
        }

        /// <summary>
        /// Parses hex text into bytes, ignoring whitespace, so "2A 03 72 04 23" becomes the five
        /// bytes 2A 03 72 04 23. An odd number of digits makes the last Substring call throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            // Remove spaces, tabs, and newlines
            string cleanHex = new string(hex.Where(c => !char.IsWhiteSpace(c)).ToArray());

            return Enumerable.Range(0, cleanHex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(cleanHex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Returns a copy of the bytes from index to the end.
        /// </summary>
        private byte[] ByteArrayAt(byte[] data, int index)
        {
            byte[] newData = new byte[data.Length - index];
            Array.Copy(data, index, newData, 0, data.Length - index);
            return newData;
        }



        #region Handle Data Commands from Logger

        /// <summary>
        /// Ends any download. It shows 100 % briefly, resets progress and the download-last flag,
        /// moves setup times and announces new data. It then releases the BLE busy flag and, if the
        /// clock was flagged, asks about it on a pool thread.
        /// </summary>
        private void FinalizeDownload()
        {
            QueueProgress = 100;
            Thread.Sleep(500);
            Application.DoEvents();

            QueueProgress = 0;
            Log("BT06 Download End");
            // Later download-parameter requests ask for everything again until DoDownloadLast sets
            // this flag.
            inDownloadLastData = false;

            AddAlarmReport();

            InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));

            // After the first download following a connect, it starts boomerang reporting if
            // active and, while running, schedules download-last one interval after the last
            // sample plus 3 s.
            if (firstDownloadAfterConnect)
            {
                if (BoomerangActive)
                {
                    StartPDFEMailAutoGeneration();
                }

                firstDownloadAfterConnect = false;

                if (Running)
                {
                    // Example: last sample 10:00:00, interval 60 s, now 10:00:20. The next sample
                    // is at 10:01:00, the span is 40 s, and the delay is 43 s.
                    DateTime lastSampleTime = lastDownloadTime.AddSeconds(in_downloadTimeInterval);// add one interval
                    DateTime nowTime = DateTime.Now;
                    TimeSpan span = lastSampleTime - nowTime;

                    Log("Call StartDownloadLastTimer now: " + nowTime + " last sample: " + lastDownloadTime + " next sample: " + lastSampleTime + " wait " + span.TotalSeconds + 3);

                    StartDownloadLastTimer((int)span.TotalSeconds + 3);
                }
            }

            // From here the Download, Setup and Run menu items can be enabled again.
            Downloading = false;

            BLEManager.BLEBusy = false;
            Log("FinalizeDownload BLEManager.BLEBusy = false");

           
            // The question is asked at most once at a time.
            if (alertOutOfsync && !alertOutOfsyncShown)
            {
                _ = Task.Run(() =>
                {
                    return AskToRestartRun();
                });
            }
            InvokeDataArrivedEvent(null, new GenericLoggerEventArgs(this));
        }
        #endregion

        /// <summary>
        /// The payload holds its length at bytes 0–1, then the major and minor version, combined as
        /// major + minor / 100. Bytes 2 and 4 give 2.04, the value the calibration checks compare
        /// against.
        /// </summary>
        private void HandleReadDeviceInformation(byte[] data)
        {
            int offset = 0;
            int length = data[offset + 1] * 0x100 + data[offset];
            offset += 2;
            int major = data[offset];
            offset++;
            int minor = data[offset];
            inFirmwareVersion = major + minor / 100f;
            FirmwareVersion = inFirmwareVersion;
            this.OpCodes.Status.FirmwareVersion = inFirmwareVersion;
        }

        /// <summary>
        /// The sample count here is big-endian, with byte 0 high. The status byte is read only when
        /// the count is positive, and Running becomes true only for Recording. With no samples,
        /// Running keeps its previous value.
        /// </summary>
        private void HandleGetRecordingStatus(byte[] data)
        {
            int record_numSamples = data[0] * 256 + data[1];

            // A device reporting zero stored samples leaves Running as it was.
            if (record_numSamples > 0)
            {
                int intervalTime = data[2];
                int _status = data[3];
                Running = false;

                switch (_status)
                {
                    case (int)BT06Opcodes.DeviceStatus.StorageFull:
                        inDeviceStatus = BT06Opcodes.DeviceStatus.StorageFull;
                        break;
                    case (int)BT06Opcodes.DeviceStatus.Initializing:
                        inDeviceStatus = BT06Opcodes.DeviceStatus.Initializing;
                        break;
                    case (int)BT06Opcodes.DeviceStatus.Stop:
                        inDeviceStatus = BT06Opcodes.DeviceStatus.Stop;
                        break;
                    case (int)BT06Opcodes.DeviceStatus.USBStop:
                        inDeviceStatus = BT06Opcodes.DeviceStatus.USBStop;
                        break;
                    case (int)BT06Opcodes.DeviceStatus.BluetoothStop:
                        inDeviceStatus = BT06Opcodes.DeviceStatus.BluetoothStop;
                        break;
                    case (int)BT06Opcodes.DeviceStatus.Recording:
                        inDeviceStatus = BT06Opcodes.DeviceStatus.Recording;

                        Running = true;
                        break;
                    case (int)BT06Opcodes.DeviceStatus.Delay:
                        inDeviceStatus = BT06Opcodes.DeviceStatus.Delay;
                        break;
                    default:
                        break;
                }
            }
            Log("HandleGetRecordingStatus running:" + Running);
        }

        private void HandleGetTime(byte[] data)
        {
            int year = data[0] + 1980;
            int month = data[1];
            int day = data[2];
            int hour = data[3];
            int minute = data[4];
            int second = data[5];
            DateTime tt = new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Reads the stored boomerang string and drops its last character. An empty result marks
        /// boomerang inactive, and a "1;" prefix marks it active. Anything after the first two
        /// characters is added as an email, with the comment used as report comment and author.
        /// </summary>
        private void HandleGetBoomerang(byte[] data)
        {
            Log("HandleGetBoomerang");
            this.in_boomerangString = Encoding.ASCII.GetString(data);
            // Drops the final character; a payload with no bytes makes Remove throw, which the
            // processing loop catches and logs.
            this.in_boomerangString = this.in_boomerangString.Remove(this.in_boomerangString.Length - 1);

            if (in_boomerangString.Length == 0)
            {
                //NOT active.
                OpCodes.Status.BoomerangActive = false;
                BoomerangActive = false;
                return;
            }

            Log("HandleGetBoomerang end of string.  : " + in_boomerangString.Length + " " + in_boomerangString);

            // Any prefix other than "1;", including "0;", means inactive.
            if (in_boomerangString.StartsWith("1;"))
            {
                OpCodes.Status.BoomerangActive = true;
                BoomerangActive = true;
            }
            else
            {
                OpCodes.Status.BoomerangActive = false;
                BoomerangActive = false;
            }
            this.OpCodes.GetBoomerang.ShowTemperatureInCelsius = this.in_downloadTemperatureIsC;
            ShowTemperatureInCelsius = this.in_downloadTemperatureIsC;

            // The email list is appended to, not replaced, so each read adds the stored address
            // once more.
            if (in_boomerangString.Length - 2 > 0)
            {
                string num = in_boomerangString.Substring(2, in_boomerangString.Length - 2);
                this.OpCodes.GetBoomerang.Emails.Add(num);
                this.OpCodes.GetBoomerang.Comment = this.Comment;
                this.OpCodes.GetBoomerang.Author = this.Comment;              
            }
        }

        /// <summary>
        /// Reads up to 15 name bytes, stopping at 0xFF. The name is adopted as the comment unless
        /// it is empty or contains "Empty Example".
        /// </summary>
        private void HandleGetBluetoothName(byte[] data)
        {
            string name = "";

            int offset = 0;
            while (data[offset] != 0xFF && offset < 15)
            {
                char c = (char)data[offset++];
                name += c;
            }
            // An empty or placeholder name keeps the existing comment.
            if (name.Length > 0 && !name.Contains("Empty Example"))
            {
                this.Comment = name;
            }
            Log("HandleGetBluetoothName: " + name + " Current name: " + this.Comment);
            Console.WriteLine("HandleGetBluetoothName: " + name + "Current name" + this.Comment);
        }

        /// <summary>
        /// Decodes five signed 16-bit little-endian tenths for the log only. F1 FF gives 0xFFF1 =
        /// 65521, which minus 65536 is −15, or −1.5.
        /// </summary>
        private void HandleGetCalibration(byte[] data, int startIndex)
        {
            for (int i = 0; i < 5; i++)
            {
                int val1 = data[i * 2] & 0xFF;
                int val2 = data[i * 2 + 1] & 0xFF;

                int val = val1 | (val2 << 8);
                if (val >= 32768)
                {
                    val -= 65536;
                }
                double s = (double)val / (double)10;

                Log("Calibration Data " + (startIndex + i) + ":  " + val + " " + s);
            }
        }
        /// <summary>
        /// Moves any sensor setup record timestamped after that sensor's first sample back to the
        /// first sample time, so the setup information precedes the data.
        /// </summary>
        private void AddAlarmReport()
        {
            foreach (SensorSetupInformationListWrapper wrapper in SensorsSetupInfoList) //For each sensor setup list wrapper.
            {
                foreach (SensorSetupInformation info in wrapper) //For each setup in wrapper
                {
                    //If the sensor's first sample occurred before the setup time. This setup info occurred too late and we move the setup information to be the before the first sample
                    if (SensorInfoList[info.SensorInput].SampleTimeArray.Count > 0 && info.SetupTime > SensorInfoList[info.SensorInput].SampleTimeArray[0])
                    {
                        //Moving setup information
                        info.SetupTime = SensorInfoList[info.SensorInput].SampleTimeArray[0];
                    }
                }
            }
        }

        /// <summary>
        /// Writes each line to both the log and the log file, prefixed with type, serial number and
        /// comment.
        /// </summary>
        public override void Log(string str)
        {
            MicroXDevice.WriteToLog(DeviceTypeName + " [" + SerialNumber + " " + Comment + "]: " + str);
            MicroXDevice.WriteToLogFile(DeviceTypeName + " [" + SerialNumber + " " + Comment + "]: " + str);
        }

        #region Send Commands
        
        /// <summary>
        /// Commands are sent in enqueue order by OnCommandsTimer.
        /// </summary>
        private void AddCommandToQueue(BT06Opcodes.BT06Commands command)
        {
            lock (commandsQueue)
            {
                commandsQueue.Enqueue(command);
            }
        }

        /// <summary>
        /// Tracking lists hold one entry per queued command. Removal drops only the first match, so
        /// a command queued twice needs two acknowledgements.
        /// </summary>
        private void AddSetupCommand(BT06Opcodes.BT06Commands command)
        {
            setupList.Add(command);
        }

        private void RemoveFromSetupList(BT06Opcodes.BT06Commands command)
        {
            // Removing a command that is not in the list does nothing, so stray or repeated
            // acknowledgements are harmless.
            setupList.Remove(command);
        }

        private bool SetupListEmpty()
        {
            return setupList.Count == 0;
        }


        /// <summary>
        /// Init entries are removed only by reply handlers, and connect initialisation waits for
        /// all of them.
        /// </summary>
        private void AddInitCommand(BT06Opcodes.BT06Commands command)
        {
            initList.Add(command);
        }

        private void RemoveFromInitList(BT06Opcodes.BT06Commands command)
        {
            initList.Remove(command);
        }

        private bool InitListEmpty()
        {
            return initList.Count == 0;
        }

        /// <summary>
        /// Run entries are removed only while actionStage is StartRun.
        /// </summary>
        private void AddRunCommand(BT06Opcodes.BT06Commands command)
        {
            runList.Add(command);
        }

        private void RemoveFromRunList(BT06Opcodes.BT06Commands command)
        {
            runList.Remove(command);
        }

        private bool RunListEmpty()
        {
            return runList.Count == 0;
        }

        /// <summary>
        /// Calibration entries are removed by frame and commit acknowledgements.
        /// </summary>
        private void AddCalibrateCommand(BT06Opcodes.BT06Commands command)
        {
            calibrateList.Add(command);
        }

        private void RemoveFromCalibrateList(BT06Opcodes.BT06Commands command)
        {
            calibrateList.Remove(command);
        }

        private bool CalibrateListEmpty()
        {
            return calibrateList.Count == 0;
        }

        /// <summary>
        /// Maps one command value to its frame builder. Values without a case are ignored.
        /// </summary>
        private async void PerformCommand(BT06Opcodes.BT06Commands command)
        {
            // When the link is down the command is dropped, since OnCommandsTimer has already
            // dequeued it.
            if (!BluetoothConnected)
            {
                return;
            }

            switch (command)
            {
                case BT06Opcodes.BT06Commands.GetSerialNumber:
                    SendGetSerialNumber();
                    break;
                case BT06Opcodes.BT06Commands.Run:
                    SendRun();
                    break;
                case BT06Opcodes.BT06Commands.Stop:
                    SendStop();
                    break;

                case BT06Opcodes.BT06Commands.GetDownloadParams:
                    SendGetDownloadParams();
                    break;
                case BT06Opcodes.BT06Commands.SendDownloadNext:
                    SendDownloadNextAck();
                    break;
                case BT06Opcodes.BT06Commands.StartDownload:
                    SendStartDownload();
                    break;

                case BT06Opcodes.BT06Commands.ReadStorageInfo:
                    SendReadStorageInfo();
                    break;
                case BT06Opcodes.BT06Commands.SetStorageInfo:
                    SendSetStorageInfo();
                    break;

                case BT06Opcodes.BT06Commands.GetDownloadProtocolVersion:
                    SendGetDownloadProtocolVersion();
                    break;
                case BT06Opcodes.BT06Commands.ReadDeviceInformation:
                    SendReadDeviceInformation();
                    break;
                case BT06Opcodes.BT06Commands.SetBluetoothName:
                    SendSetBluetoothName();
                    break;
                case BT06Opcodes.BT06Commands.GetBluetoothName:
                    SendGetBluetoothName();
                    break;
                case BT06Opcodes.BT06Commands.ClearStorage:
                    SendClearStorage();
                    break;
                case BT06Opcodes.BT06Commands.UpdateAllConfigurations:
                    SendUpdateAllConfigurations();
                    break;
                case BT06Opcodes.BT06Commands.SetBrodacastParams:
                    SendSetBrodacastParams();
                    break;

                case BT06Opcodes.BT06Commands.GetRecordingStatus:
                    SendGetRecordingStatus();
                    break;
                //temp
                case BT06Opcodes.BT06Commands.GetTemperatureAlarm:
                    SendGetTemperatureAlarm();
                    break;
                case BT06Opcodes.BT06Commands.SetTemperatureAlarm:
                    SendSetTemperatureAlarm();
                    break;
                case BT06Opcodes.BT06Commands.GetHumidityAlarm:
                    SendGetHumidityAlarm();
                    break;
                case BT06Opcodes.BT06Commands.SetHumidityAlarm:
                    SendSetHumidityAlarm();
                    break;
                case BT06Opcodes.BT06Commands.SetTime:
                    SendSetTime();
                    break;
                case BT06Opcodes.BT06Commands.GetTime:
                    SendGetTime();
                    break;

                case BT06Opcodes.BT06Commands.SendPDF0:
                case BT06Opcodes.BT06Commands.SendPDF1:
                case BT06Opcodes.BT06Commands.SendPDF2:
                case BT06Opcodes.BT06Commands.SendPDF3:
                case BT06Opcodes.BT06Commands.SendPDF4:
                case BT06Opcodes.BT06Commands.SendPDF5:
                case BT06Opcodes.BT06Commands.SendPDF6:
                case BT06Opcodes.BT06Commands.SendPDF7:
                    SendBoomerangCommand(command);
                    break;
                case BT06Opcodes.BT06Commands.GetPDF:
                    SendGetBoomerangCommand();
                    break;

                case BT06Opcodes.BT06Commands.SetTemperatureCalibration1:
                    SendSetTemperatureCalibration1();
                    break;
                case BT06Opcodes.BT06Commands.SetTemperatureCalibration2:
                    SendSetTemperatureCalibration2();
                    break;
                case BT06Opcodes.BT06Commands.SetHumidityCalibration1:
                    SendSetHumidityCalibration1();
                    break;
                case BT06Opcodes.BT06Commands.SetHumidityCalibration2:
                    SendSetHumidityCalibration2();
                    break;
                case BT06Opcodes.BT06Commands.GetHumidityCalibration1:
                    SendGetHumidityCalibration1();
                    break;
                case BT06Opcodes.BT06Commands.GetHumidityCalibration2:
                    SendGetHumidityCalibration2();
                    break;

                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Queues Stop when online, ready and not downloading, and returns the matching error
        /// otherwise.
        /// </summary>
        public override DataNetBase.Devices.APIResult Stop()
        {
            if (Offline)
            {
                return APIResult.DeviceOffline;
            }

            Log("BT06 Stop");

            if (Ready)
            {
                if (Downloading)
                {
                    return APIResult.Error;
                }

                AddCommandToQueue(BT06Opcodes.BT06Commands.Stop);

            }
            else
            {
                return APIResult.DeviceNotReady;
            }

            return APIResult.Success;
        }

        /// <summary>
        /// Queues Stop without checking state.
        /// </summary>
        public override DataNetBase.Devices.APIResult Stop(bool DownloadUnsentData)
        {
            AddCommandToQueue(BT06Opcodes.BT06Commands.Stop);
            return APIResult.Success;
        }
        /// <summary>
        /// Starts a full download by requesting the download parameters.
        /// </summary>
        public override APIResult DownloadAll()
        {
            Log("DownloadAll BLEManager.BLEBusy = true");

            AddCommandToQueue(BT06Opcodes.BT06Commands.GetDownloadParams);
            // Keep-alive stays off until the end-of-download packet.
            allowKeepAlive = false;
            return APIResult.Success;
        }

        /// <summary>
        /// Starts the wait-and-fetch sequence without waiting for it and always returns Success.
        /// </summary>
        public APIResult DownloadLastData()
        {
            DoDownloadLast();
            return APIResult.Success;
        }

        /// <summary>
        /// Waits for the shared BLE busy flag to clear, then takes it and requests only the samples
        /// since lastDownloadTime.
        /// </summary>
        private async void DoDownloadLast()
        {
            Log("Wait DoDownloadLast");

            // Skipped while a restart run is pending, so the Stop and Run sequence is not
            // interleaved with a download.
            if (restartRun)
            {
                Log("Wait DoDownloadLast canceled, in restart run");
                return;
            }

            inDownloadLastData = true;

            int WaitTime = 0;
            // The wait limit is half the download-last interval in milliseconds, polled in 50 ms
            // steps, so a 60 s interval allows 30000 ms.
            int WaitTotalTime = (downloadLastInterval * DOWNLOAD_SAMPLES_PER_PACKET) / 2;
            int WaitDelay = 50;
            while (BLEManager.BLEBusy && (WaitTime < WaitTotalTime))
            {
                WaitTime += WaitDelay;
                await Task.Delay(WaitDelay);
            }

            // On timeout it gives up this round, and the next timer tick tries again.
            if (WaitTime >= WaitTotalTime)
            {
                Log("Wait DoDownloadLast timeout");
                return;
            }

            BLEManager.BLEBusy = true;
            inDownloadLastData = true;
            Log("DoDownloadLast Continue");
            AddCommandToQueue(BT06Opcodes.BT06Commands.GetDownloadParams);
        }

        /// <summary>
        /// Prepares a run: clears storage, sets the time and commits, all tracked in runList with
        /// actionStage StartRun. OnCommandsTimer sends the actual Run once all three are
        /// acknowledged. Returns Success at once if already running.
        /// </summary>
        public override APIResult Run()
        {
            if (Running)
            {
                return APIResult.Success;
            }

            Log("BT06 Run");

            // PreRun happens only when the run comes from the context menu, and the flag is
            // cleared for later calls.
            if (RunFromContextMenu)
            {
                PreRun();
            }
            RunFromContextMenu = false;
            runIsMainCFRAction = true;
            InitializeData();

            if (Offline)
            {
                return APIResult.DeviceOffline;
            }

            RunAfterSetup = false;

            // Offline, not ready or not runnable devices queue nothing; the last two cases return
            // Failed.
            if (Ready && Runnable)
            {
                AddCommandToQueue(BT06Opcodes.BT06Commands.ClearStorage);
                AddRunCommand(BT06Opcodes.BT06Commands.ClearStorage);
                AddCommandToQueue(BT06Opcodes.BT06Commands.SetTime);
                AddRunCommand(BT06Opcodes.BT06Commands.SetTime);
                AddCommandToQueue(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
                AddRunCommand(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
                actionStage = ActionStages.StartRun;
                // Blocks the caller for one second after queuing.
                Thread.Sleep(1000);
            }
            else
            {
                return APIResult.Failed;
            }
            return APIResult.Success;
        }

        /// <summary>
        /// Registers this device in the shared setup queue, marks setup and queues a Stop, then
        /// lets DoSetup wait its turn.
        /// </summary>
        public override APIResult Setup()
        {
            Log("Start Setup");

            BLEManager.SetupQueue.Enqueue(SerialNumber);
            inSetup = true;

            AddCommandToQueue(BT06Opcodes.BT06Commands.Stop);

            DoSetup();

            return APIResult.Success;
        }

        /// <summary>
        /// Queues the whole setup once it is this device's turn. Each command is tracked in
        /// setupList, and OnCommandsTimer ends setup when that list empties.
        /// </summary>
        private async void DoSetup()
        {
            Log("Wait DoSetup. Busy: " + BLEManager.BLEBusy + "q count:" + BLEManager.SetupQueue.Count());
            if (BLEManager.SetupQueue.Count() > 0)
            {
                Log("Wait DoSetup peek:" + BLEManager.SetupQueue.Peek());
            }

            // Periodic download-last fetches are paused so they do not compete with setup.
            if (Running)
            {
                StopDownloadLastTimer();
            }

            // Waits in 50 ms steps until the link is free and this device is at the head of the
            // setup queue, or the queue holds at most one entry. It then takes the busy flag.
            while (BLEManager.BLEBusy || (BLEManager.SetupQueue.Count() > 1 && BLEManager.SetupQueue.Peek() != SerialNumber))
            {
                await Task.Delay(50);
            }

            BLEManager.BLEBusy = true;
            inSetup = true;

            Log("DoSetup continue");

            AddCommandToQueue(BT06Opcodes.BT06Commands.Stop);
            AddSetupCommand(BT06Opcodes.BT06Commands.Stop);

            AddCommandToQueue(BT06Opcodes.BT06Commands.ClearStorage);
            AddSetupCommand(BT06Opcodes.BT06Commands.ClearStorage);

            // Storage info is written only when the interval or unit differs from the device's
            // current status.
            if (this.OpCodes.Status.Interval != this.OpCodes.Setup.Interval ||
                this.OpCodes.Status.Fahrenheit != this.OpCodes.Setup.Fahrenheit)
            {
                AddCommandToQueue(BT06Opcodes.BT06Commands.SetStorageInfo);
                AddSetupCommand(BT06Opcodes.BT06Commands.SetStorageInfo);
            }

            // The name is written only when it changed and is not empty.
            if (this.Comment != this.OpCodes.Setup.Comment && this.OpCodes.Setup.Comment.Length > 0)
            {
                AddCommandToQueue(BT06Opcodes.BT06Commands.SetBluetoothName);
                AddSetupCommand(BT06Opcodes.BT06Commands.SetBluetoothName);
            }

            // Each alarm is written only when its active flag or a limit differs from the status
            // read from the device.
            if (this.OpCodes.Setup.InternalTemperatureAlarm.Active != this.OpCodes.Status.InternalTemperatureAlarm.Active
                    || this.OpCodes.Setup.InternalTemperatureAlarm.High.Number != this.OpCodes.Status.InternalTemperatureAlarm.High.Number
                    || this.OpCodes.Setup.InternalTemperatureAlarm.Low.Number != this.OpCodes.Status.InternalTemperatureAlarm.Low.Number)
            {
                AddCommandToQueue(BT06Opcodes.BT06Commands.SetTemperatureAlarm);
                AddSetupCommand(BT06Opcodes.BT06Commands.SetTemperatureAlarm);
            }

            if (this.OpCodes.Setup.InternalHumidityAlarm.Active != this.OpCodes.Status.InternalHumidityAlarm.Active
                    || this.OpCodes.Setup.InternalHumidityAlarm.High.Number != this.OpCodes.Status.InternalHumidityAlarm.High.Number
                    || this.OpCodes.Setup.InternalHumidityAlarm.Low.Number != this.OpCodes.Status.InternalHumidityAlarm.Low.Number)
            {
                AddCommandToQueue(BT06Opcodes.BT06Commands.SetHumidityAlarm);
                AddSetupCommand(BT06Opcodes.BT06Commands.SetHumidityAlarm);
            }

            // The time is always written, so a fresh setup starts from the PC clock.
            AddCommandToQueue(BT06Opcodes.BT06Commands.SetTime);
            AddSetupCommand(BT06Opcodes.BT06Commands.SetTime);

            // Queues one setup command per boomerang slice.
            SendBoomerangString();

            // The final commit; its acknowledgement clears the last setup entry while inSetup is
            // true.
            AddCommandToQueue(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
            AddSetupCommand(BT06Opcodes.BT06Commands.UpdateAllConfigurations);
        }
        #endregion
    }
}
