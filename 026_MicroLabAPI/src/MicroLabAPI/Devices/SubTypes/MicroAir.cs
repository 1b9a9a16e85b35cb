/*
 * Represents a logger that talks over USB or Wi-Fi, on top of the EC850_16Bit base. Outgoing
 * reports go either to the USB device interface or to a TCP client handler. That handler is looked
 * up by serial number in the shared WiFiServer. Incoming packets are passed to the OpCodes
 * analyzer and then to the Analyze listeners. When a status reply arrives, OnStatusArrived runs
 * the post-connect sequence: it stops the connect-flash timer, requests Wi-Fi and power-saving
 * settings, and starts the periodic snapshot timer and the connection monitor. Timer callbacks,
 * network callbacks and UI code all read and write the same flags (Offline, Downloading,
 * MicroAirIsSleeping, WaitingForWakeup). CloseConnection and Close stop those timers and drop the
 * TCP handler in a fixed order.
 */
using DataNetBase;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using MicroLabAPI.Communication;
using MicroLabAPI.Forms;
using MicroLabAPI.Forms.Common;
using MicroLabAPI.Forms.Common.Calibration;
using MicroLabAPI.OpCodes;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.Properties;
using MicroLabAPI.Sensors;
using MicroLabAPI.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace MicroLabAPI.Devices.SubTypes
{
  /// <summary>
  /// Serializable device class that also takes part in calibration; all serialization is delegated
  /// to the base through the constructor and GetObjectData below.
  /// </summary>
  [Serializable]
  public class MicroAir : EC850_16Bit, ICalibration, ISerializable
  {
    /// <summary>
    /// One protocol value shared by every instance; it is returned both by the static ProtocolType
    /// and by the instance Protocol override.
    /// </summary>
    protected static readonly ProtocolTypeEnum _ProtocolType = ProtocolTypeEnum.EC8xx_16Bit;
    public const int NETWORK_NAME_LENGTH = 20;
    public const int PASSWORD_LENGTH = 20;
    /// <summary>
    /// Null means no Wi-Fi link is attached. Send fills it lazily from WiFiServer by serial number,
    /// and CloseConnection and CloseWifiConnection set it back to null.
    /// </summary>
    public TcpClientHandler TcpHandler = null;
    private Timer GetSnapshotTimer = null;
    /// <summary>
    /// Snapshot requests are sent every 10000 ms once the timer is started.
    /// </summary>
    private const int GET_SNAPSHOT_INTERVAL = 1000 * 10;
    private Timer GetStatusTimer = null;
    /// <summary>
    /// Also used by the connect-flash timer as its give-up limit: 20000 ms divided by the 500 ms
    /// flash period gives 40 toggles before the connection is abandoned.
    /// </summary>
    private const int GET_STATUS_INTERVAL = 1000 * 20;
    private bool StatusTimerOn = false;
    private Timer DownloadFromIndexTimer = null;
    /// <summary>
    /// The timer is created with this value as both due time and period, but its callback stops it
    /// on the first tick, so it acts as a one-shot 1000 ms delay.
    /// </summary>
    private const int DOWNLOAD_FROM_INDEX_DELAY = 1000;
    /// <summary>
    /// SetPowerSavingMode only ever puts On or Off into CommandParams.PowerSavingMode.
    /// </summary>
    public enum PowerSavingModes
    {
      Off,
      On,
      Idle
    }

    /// <summary>
    /// Wi-Fi packets are copied into this buffer starting at offset 1, with byte 0 set to zero,
    /// before analysis. That limits a Wi-Fi packet to 64 bytes.
    /// </summary>
    private readonly byte[] _wifiAnalyzeBuf = new byte[65];

    /// <summary>
    /// The four snapshot readings are what CreateStringInfoWithData prints next to each sensor
    /// name.
    /// </summary>
    public float SnapshotTemperature = 0;
    public float SnapshotHumidity = 0;
    public float SnapshotExternal = 0;
    public float SnapshotDewpoint = 0;
    public MicroLabAPI.OpCodes.EC8xx.Time SnapshotTime = null;
    private MicroLabAPI.Forms.WifiConnectForm WifiWaitConnectForm = null;
    private DateTime StartWaitWakeupTime;
    /// <summary>
    /// DoWaitingWakeup disposes the device once 90000 ms have passed since WaitWakeup recorded
    /// StartWaitWakeupTime.
    /// </summary>
    private const int WAIT_WAKEUP_TIMEOUT = 1000 * 90;
    private DateTime StartRunTime;
    public bool PowerSavingOn = false;
    private bool InDownloadingFromIndex = false;
    public bool WifiErrorAlreadyDisplayed = false;

    private System.Timers.Timer MonitorConnectionTimer = null;
    /// <summary>
    /// The monitor checks every 10000 ms and closes the connection after 180000 ms (three minutes)
    /// without any activity being recorded.
    /// </summary>
    private const int MONITOR_CONNECTION_INTERVAL = 1000 * 10;
    private const int MONITOR_CONNECTION_TIMEOUT = 1000 * 60 * 3;
    public long lastMonitorTicks;
    /// <summary>
    /// Guards creation and disposal of _MonitorTimer, so concurrent start and stop calls cannot
    /// create two timers.
    /// </summary>
    private readonly object MoniorLock = new object();

    private Timer _MonitorTimer;

    /// <summary>
    /// Stopwatch timestamp of the last activity, read and written through Interlocked. It is set
    /// when the object is built, so the timeout counts from creation until the first
    /// ResetMonitorConnectionTime call.
    /// </summary>
    private long _lastActivityStamp = Stopwatch.GetTimestamp();
    /// <summary>
    /// Wall-clock ticks of the last activity, kept only so the timeout log line can show a readable
    /// time.
    /// </summary>
    private long _lastActivityLocalTicks;
    /// <summary>
    /// Set to 1 while OnConnectionMonitor runs and back to 0 when it ends; a callback that finds it
    /// already at 1 returns immediately.
    /// </summary>
    private int _inCallback = 0;

    public bool MicroAirInitiated = false;
    /// <summary>
    /// GetNumMissisngSamples measures from this time; a successful download resets it to now.
    /// </summary>
    public DateTime LastSampleTime = DateTime.Now;
    public DateTime ConnectionTime = DateTime.Now;
    public DateTime DisconnectionTime = DateTime.MinValue;
    public int PowerSavingSleepTime;
    public bool MicroAirIsSleeping = false;
    public bool WaitingForWakeup = false;
    public bool AllowSleep = false;
    public bool SetupFormOn = false;
    public bool CalibrationFormOn = false;
    public bool TemporaryDevice = false;
    private Timer connectionFlashTimer = null;
    private const int CONNECT_FLASH_TIMER_INTERVAL = 500;
    /// <summary>
    /// Counts flash toggles since StartConnectFlashTimer so OnConnectFlashTimer can give up after
    /// about 20 seconds.
    /// </summary>
    private int NumConnectionFlashes = 0;    
    private bool ConnectionFlashTimerActive = false;
    /// <summary>
    /// True means the icon is drawn during this flash phase; StopConnectFlashTimer leaves it true
    /// so the icon ends up visible.
    /// </summary>
    private bool ConnectFlashStateOn = true;
    /// <summary>
    /// Six values that CreateStringInfoWithData prints as colon-separated two-digit hex.
    /// </summary>
    public int[] MAC_Address = new int[6];
    /// <summary>
    /// Signal level that GetWifiSignalStrength grades, from -50 upward as "Excellent" down to below
    /// -80 as "Poor".
    /// </summary>
    public int RSSI = 0;

    public static ProtocolTypeEnum ProtocolType
    {
      get
      {
        return _ProtocolType;
      }
    }
    public override ProtocolTypeEnum Protocol
    {
      get
      {
        return _ProtocolType;
      }
    }

    /// <summary>
    /// Three-point calibration is offered exactly when SupportsYuvalV2 is true.
    /// </summary>
    public override bool Supports3PointCalibration
    {
      get
      {
        return SupportsYuvalV2;
      }
    }

    /// <summary>
    /// The VID/PID pair 0x8888/0x8888 is used when a Wi-Fi device is registered in WiFiServer;
    /// IsMicroAirWifi recognises a device by this exact pair.
    /// </summary>
    public static uint DUMMY_VID = 0x8888;
    public static uint DUMMY_PID = 0x8888;

    public MicroAir() : base()
    {
      // The identity hash from RuntimeHelpers.GetHashCode ignores any GetHashCode override. Log
      // prints it as OBJ so that different instances with the same serial number can be told
      // apart.
      DeviceObjectID = RuntimeHelpers.GetHashCode(this);
      Log("Constructor1:" + DeviceObjectID.ToString());
    }

    public MicroAir(string UID) : base(UID)
    {
      DeviceObjectID = RuntimeHelpers.GetHashCode(this);
      Log("Constructor2:" + DeviceObjectID.ToString());
    }

    public MicroAir(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator) : base(UID, SetDeviceMethod, ParentCoordinator)
    {
      this.UID = UID;
      // uint.Parse throws when the UID is not a plain non-negative number that fits in 32 bits, so
      // this constructor only works with numeric UIDs.
      SerialNumber = uint.Parse(UID);
      DeviceObjectID = RuntimeHelpers.GetHashCode(this);
      Log("Constructor3:" + DeviceObjectID.ToString());
    }

    ~MicroAir()
    {
    }

    public override DeviceTypes.Enums ClassTypeToDeviceType()
    {
      return DeviceTypes.Enums.MicroAir;
    }

    /// <summary>
    /// Base sensors are added first, then temperature, humidity, dew point and external under
    /// SetSensorLock. If one add throws, the rest are skipped and the error is only logged, so the
    /// list can be left partly built.
    /// </summary>
    public override void SetDeviceSensors()
    {
      base.SetDeviceSensors();

      lock (SetSensorLock)
      {
        try
        {
          AddInternalDigitalTemperatureSensor();
          AddInternalHumiditySensor();
          AddDewPointSensor();
          AddExternalSensor();
        }
        catch (Exception e)
        {
          MicroLogDevice.WriteToLog("ERROR MicroAir SetDeviceSensors - " + e.Message);
        }
      }
    }

    /// <summary>
    /// Deserialization constructor; the restored object gets a fresh identity hash because the one
    /// from before serialization cannot carry over.
    /// </summary>
    public MicroAir(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
    {
      DeviceObjectID = RuntimeHelpers.GetHashCode(this);
    }

    /// <summary>
    /// Runs after deserialization completes and assigns an ID only if none was set, so a value from
    /// the constructor above is kept.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized()]
    public void OnDeserialization(StreamingContext ctxt)
    {
      if (DeviceObjectID == 0)
        DeviceObjectID = RuntimeHelpers.GetHashCode(this);
    }


    /// <summary>
    /// Adds nothing of its own; all persisted state comes from the base class.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
      base.GetObjectData(info, ctxt);
    }

    public override string DeviceTypeName
    {
      get
      {
        try
        {
          return "MicroAir";
        }
        catch
        {
          return SettingsFile.BaseSettings.GetString("MSG1715"); // "MicroAir";
        }
      }
    }

    /// <summary>
    /// Builds the capability list from current state. Offline devices get only general setup.
    /// Online, each capability is added with flags computed from Downloading, UpdatingFirmware,
    /// Running, WaitingForWakeup and the status bits. For example, RUN requires not downloading,
    /// not updating, not running, no push-run or timer-run, and not waiting for wakeup.
    /// </summary>
    public override DeviceCapabilityList WhatCanDeviceDo()
    {
      DeviceCapabilityList ReturnValue = new DeviceCapabilityList();

      if (Offline)
      {
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_GENERAL);
        ReturnValue.Remove(DeviceCapabilitiesEnum.LIMIT_EDIT);
        ReturnValue.Remove(DeviceCapabilitiesEnum.STP_POWER_SAVING);
      }

      else
      {
        ReturnValue.Remove(DeviceCapabilitiesEnum.LIMIT_EDIT);
        ReturnValue.Add(DeviceCapabilitiesEnum.IO);
        ReturnValue.Add(DeviceCapabilitiesEnum.DEVICE_SETUP, true, !Downloading && !UpdatingFirmware && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.CancelDownload, true, Downloading);
        ReturnValue.Add(DeviceCapabilitiesEnum.DEVICE_COMM_SETUP, true, !Downloading && !UpdatingFirmware && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.ShowRealTime, true, !Downloading && !UpdatingFirmware);
        ReturnValue.Add(DeviceCapabilitiesEnum.Calibration,
        SettingsFile.BaseSettings.ProductionMode, !Downloading && !UpdatingFirmware);


        ReturnValue.Add(DeviceCapabilitiesEnum.DOWNLOAD, true, Running && !Downloading && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.RUN, true, !Downloading && !UpdatingFirmware && !Running && !OpCodes.Status.PushRun && !OpCodes.Status.TimerRunEnabled && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.STOP, true, !Downloading && Running && !UpdatingFirmware && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_CLEAR, true, !Running && !UpdatingFirmware && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_DEVICE_STATUS, true, !Running && !UpdatingFirmware && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_RESTART, SettingsFile.BaseSettings.ProductionMode, !Running && !UpdatingFirmware && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_FIRMWARE_UPGRADE, true, !Downloading && !Running && !UpdatingFirmware && !WaitingForWakeup);
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_FIRMWARE_CANCEL, true, UpdatingFirmware);
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_POWER_SAVING, true, !Downloading && !UpdatingFirmware, PowerSavingOn && !WaitingForWakeup);
      }
      // Outside production mode, STP_RESTART is replaced by an entry whose first flag is the
      // default-calibration SaveDefaultCalibrationMode.
      if (!Offline && !SettingsFile.BaseSettings.ProductionMode)
      {
        IDefaultCalibration _defaultcalibration = this.OpCodes.DefaultCalibration as IDefaultCalibration;
        ReturnValue.Remove(DeviceCapabilitiesEnum.STP_RESTART);
        ReturnValue.Add(DeviceCapabilitiesEnum.STP_RESTART, _defaultcalibration.SaveDefaultCalibrationMode, true);
      }

      return ReturnValue;
    }

    // Abstract Device Handling
    public void StartConnectFlashTimer()
    {
      if (Offline == false) return;
      Log("StartConnectFlashTimer " + ConnectFlashStateOn.ToString());
      if (connectionFlashTimer == null)
        connectionFlashTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OnConnectFlashTimer), null, 0, CONNECT_FLASH_TIMER_INTERVAL);
      connectionFlashTimer.Change(0, CONNECT_FLASH_TIMER_INTERVAL);
      ConnectionFlashTimerActive = true;
      NumConnectionFlashes = 0;
    }

    /// <summary>
    /// Pauses the timer without disposing it, so StartConnectFlashTimer can reuse it. It also
    /// forces the visible phase and redraws the icon.
    /// </summary>
    public void StopConnectFlashTimer()
    {

      Log("StopConnectFlashTimer " + ConnectFlashStateOn.ToString());
      ConnectionFlashTimerActive = false;
      ConnectFlashStateOn = true;
      UpdateImage();
      if (connectionFlashTimer != null)
        connectionFlashTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// Each tick toggles the icon. On tick 41, 41 × 500 = 20500 ms exceeds 20000, so flashing stops
    /// and the connection is closed as unfinished.
    /// </summary>
    private void OnConnectFlashTimer(object stateInfo)
    {
      if (ConnectionFlashTimerActive == true)
      {
        ConnectFlashStateOn = !ConnectFlashStateOn;
        NumConnectionFlashes++;
        if (((NumConnectionFlashes * CONNECT_FLASH_TIMER_INTERVAL)) > GET_STATUS_INTERVAL)
        {
          StopConnectFlashTimer();
          CloseConnection("not finished connection");
        }
        UpdateImage();
      }
    }

    /// <summary>
    /// While offline, the icon alternates between the offline image and no image according to the
    /// flash phase. Online, the state background is alarm, run or idle depending on Running and
    /// AlarmStatus, and then the online image is set.
    /// </summary>
    public override void UpdateImage()
    {
      if (Offline)
      {
        if (ConnectFlashStateOn)
          UpdateImage(DeviceOfflineImage);

        else
          UpdateImage(null);
        return;
      }

      if (DeviceIconBox != null)
      {
        if (Running == true)
        {
          if (AlarmStatus == true)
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
        return;
      }
      else
      {
        UpdateImage(DeviceOnlineImage);
        return;
      }
    }

    /// <summary>
    /// While waiting for wakeup, the battery slot shows a wait icon instead of the battery level.
    /// </summary>
    public override System.Drawing.Image BatteryImage
    {
      get
      {
        if (WaitingForWakeup == true)
        {
          return Properties.Resources.status_map_wait;
        }
        return base.BatteryImage;
      }
    }
    #region Abstract Device Update image and Names, Rotation etc..
    public static string staticFirmwareDeviceMicroAirWiFi
    {
      get
      {
        return "MicroAir WiFi";
      }
    }
    public override bool DevicehasCommSetup
    {
      get
      {
        return true;
      }
    }
    public override System.Drawing.Image DeviceOfflineImage
    {
      get
      {
        return Resources.MicroAir_dis;
      }
    }
    public override System.Drawing.Image DeviceOnlineImage
    {
      get
      {
        return Resources.MicroAir;
      }
    }
    public override int TreeViewImageIndex
    {
      get
      {
        return TreeViewImageKey.Key;
      }
    }
    /// <summary>
    /// A new ImageKey is built on each read, pairing index 18 with the tree icon;
    /// TreeViewImageIndex returns its key.
    /// </summary>
    public static ImageKey TreeViewImageKey
    {
      get
      {
        return new ImageKey(18, Resources.MicroAir_tree);
      }
    }
    #endregion Abstract Device Overrides

    /// <summary>
    /// Passes the bytes to the analyzer and then hands its result and error code to the listeners
    /// through Analyze.
    /// </summary>
    public void AnalyzeData(byte[] data, ref ErrorCodeEnum errorCode)
    {
      AnalysisResultEnum ret = OpCodes.Analyze(data, out errorCode);
      // call the listeners
      Analyze(ret, errorCode);
    }

    // Methods
    public void AttachToExisitngDevice()
    {
      WiFiServer.gWiFiServer.AddDevice(this.SerialNumber.ToString(), DUMMY_VID, DUMMY_PID);
    }
    public static bool IsMicroAirWifi(uint vid, uint pid)
    {
      if (vid == DUMMY_VID && pid == DUMMY_PID)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Only acts when a Wi-Fi handler exists. If the device is told to stay awake while running
    /// with missing samples, a download is scheduled one second later. Example: interval 60 s and
    /// last sample 5 minutes ago gives 5 missing samples, so the timer is armed.
    /// </summary>
    public void SendPowerSavingResponse(bool SavePower)
    {
      if (TcpHandler != null)
      {
        TcpHandler.SendPowerSavingResponse(SavePower);
        if (SavePower == false)
        {
          if (Running && GetNumMissisngSamples() > 0)
          {
            // The timer is created once and re-armed with Change on later calls.
            if (DownloadFromIndexTimer == null)
              DownloadFromIndexTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OnDownloadFromIndexTimer), null, DOWNLOAD_FROM_INDEX_DELAY, DOWNLOAD_FROM_INDEX_DELAY);
            DownloadFromIndexTimer.Change(DOWNLOAD_FROM_INDEX_DELAY, DOWNLOAD_FROM_INDEX_DELAY);
          }
        }
      }
    }

    public override APIResult Download()
    {
      // With exactly the Alt key held (no other modifier), the download starts from index 0
      // instead of the base download path.
      if (Control.ModifierKeys == Keys.Alt)
      {
        DownloadFromIndex(0);
        return APIResult.APIResultSuccess;
      }
      return base.Download();
    }

    public void OnDownloadFromIndexTimer(object stateInfo)
    {
      // Stops itself first, so this callback runs once per arming.
      DownloadFromIndexTimer.Change(Timeout.Infinite, Timeout.Infinite);
      Log("OnDownloadFromIndexTimer ");
      DownloadFromIndex(GetLastSampleIndex());
    }

    /// <summary>
    /// Sends the fixed three-byte report and sets InDownloadingFromIndex; DownloadFinished clears
    /// the flag after a successful download.
    /// </summary>
    public void DownloadFromIndex(int index)
    {
      Log("DownloadFromIndex : last index" + index.ToString());
      byte[] report = new byte[] { 0x15, 1, 232 };
      Send(report);
      InDownloadingFromIndex = true;
    }


    /// <summary>
    /// Returns without sending unless a download is in progress. It records LastSendDownloadNext on
    /// the handler after the two-byte report is sent. Any exception, including a missing handler,
    /// is swallowed.
    /// </summary>
    public void SendDownloadNext()
    {
      Log("SendDownloadNext..." + Downloading.ToString());
      if (Downloading == false) return;
      try
      {
        byte[] report = new byte[] { 0x45, 0x16 };
        Send(report);
        ((TcpClientHandler)TcpHandler).LastSendDownloadNext = DateTime.Now;
      }
      catch (Exception ex)
      {

      }
    }

    /// <summary>
    /// Downloading is cleared before the base runs so the base sees the finished state. On success,
    /// LastSampleTime is reset, which brings GetNumMissisngSamples back to zero.
    /// </summary>
    protected override void DownloadFinished(bool Success)
    {

      Downloading = false;
      base.DownloadFinished(Success);
      if (Success)
      {
        LastSampleTime = DateTime.Now;
        if (InDownloadingFromIndex == true)
        {
          InDownloadingFromIndex = false;
        }
      }
    }

    // Send bytes to device: must have window handle
    public override void Send(byte[] report)
    {
      // The report is logged before any checks, so failed sends also appear in the log.
      LogOutgoing(report);
      switch(CurrentConnectionType)
      {
        case ConnectionTypeEnum.USB:
          {
            // USB sends need both a device interface and an online state; otherwise an exception
            // goes to the caller.
            if (Device == null || Offline == true)
            {
              throw new Exception("Device interface not set");
            }
            Device.SendData(report);
            break;
          }
        case ConnectionTypeEnum.WiFi:
          {
            // On the first Wi-Fi send, the handler is looked up by serial number and linked back
            // to this device. If none is found, the report is dropped without error.
            if (TcpHandler == null)
            {
              TcpHandler = WiFiServer.gWiFiServer.FindClientHandler(this.SerialNumber);
              if (TcpHandler != null)
              {
                TcpHandler.ParentDevice = this;
                OnConnected();
              }
            }

            if (TcpHandler != null)
            {
              TcpHandler.WriteData(report);
            }
            break;
          }
      }
    }

    /// <summary>
    /// Matches the Func&lt;bool&gt; that WaitForWakeupAsync polls.
    /// </summary>
    private bool CheckIsSleeping()
    {
      return MicroAirIsSleeping;
    }

    /// <summary>
    /// Only marks the wait and redraws the battery slot with the wait icon; it does no waiting
    /// itself and runs to completion synchronously.
    /// </summary>
    public async void WaitWakeup()
    {
      StartWaitWakeupTime = DateTime.Now;
      WaitingForWakeup = true;
      UpdateImage();
      Log("Sleeping. Waiting for Wakeup...");

    }

    public void WaitWakeupClose()
    {
    }

    /// <summary>
    /// Requires WaitWakeup to have set StartWaitWakeupTime. After 90 s it disposes the device; in
    /// every case it pumps pending UI messages.
    /// </summary>
    public void DoWaitingWakeup()
    {

      if ((DateTime.Now - StartWaitWakeupTime).TotalMilliseconds > WAIT_WAKEUP_TIMEOUT)
      {
        Dispose();
      }
      Application.DoEvents();

    }

    /// <summary>
    /// Ends the wait and redraws, so the battery image returns to the normal level icon.
    /// </summary>
    public void Wokeup()
    {
      WaitWakeupClose();
      WaitingForWakeup = false;
      UpdateImage();
    }
    /// <summary>
    /// Polls every 500 ms, pumping UI messages, for up to 70000 ms (140 polls). It returns the same
    /// way on wakeup or timeout, so callers cannot tell which happened.
    /// </summary>
    private async Task WaitForWakeupAsync(Func<bool> isSleepingFunc, int timeoutMilliseconds = 1000 * 70)
    {
      int checkInterval = CONNECT_FLASH_TIMER_INTERVAL;
      int elapsedTime = 0;

      while (elapsedTime < timeoutMilliseconds)
      {
        Application.DoEvents();
        Log("WaitForWakeupAsync:" + MicroAirIsSleeping);
        if (isSleepingFunc() == false)
        {
          return;
        }
        await Task.Delay(checkInterval);
        elapsedTime += checkInterval;
      }
    }

    /// <summary>
    /// Entry point for raw packets. Nothing is done without an OpCodes instance or with empty data.
    /// A packet starting with 0xFF is logged and answered with DownloadNext, which acts only on
    /// USB.
    /// </summary>
    public void OnDataReceived(byte[] data)
    {
      ErrorCodeEnum ErrorCode;

      if (OpCodes == null) return;
      if (data == null || data.Length == 0) return;
      LogIncoming(data);      

      if (data[0] == 0xFF)
      {
        Log(">> ERROR: OPCODE 0xFF [UNKNOWN]");
        DownloadNext();
        return;
      }

      if (CurrentConnectionType == ConnectionTypeEnum.USB)
      {
        // USB packets whose second byte is 0x20 are not analyzed; every other USB packet is logged
        // in hex and analyzed as received.
        if (data[1] != 0x20)
        {
          string s = BitConverter.ToString(data);
          Log("USB---> "+data.Length.ToString()+ ": " + s);
          AnalysisResultEnum ret = OpCodes.Analyze(data, out ErrorCode);
          Analyze(ret, ErrorCode);
        }
      }
      else
      {
        // Packets longer than 64 bytes are logged and dropped, since they would not fit after the
        // leading zero.
        if (data.Length > _wifiAnalyzeBuf.Length - 1)
        {
          Log(">> ERROR: packet length " + data.Length.ToString() + " exceeds " + (_wifiAnalyzeBuf.Length - 1).ToString());
          return;
        }
        // Example: a 10-byte packet lands in positions 1 to 10 after a zero at position 0, and the
        // full 65-byte buffer is analyzed.
        _wifiAnalyzeBuf[0] = 0;
        Array.Copy(data, 0, _wifiAnalyzeBuf, 1, data.Length);
        AnalysisResultEnum ret = OpCodes.Analyze(_wifiAnalyzeBuf, out ErrorCode);
        Analyze(ret, ErrorCode);
      }
    }

    /// <summary>
    /// USB data events are handled entirely by the base class.
    /// </summary>
    protected override void OnDataReceived(object sender, UsbLibrary.USBDataReceivedEventArgs args)
    {
      base.OnDataReceived(sender, args);
    }

    public void OnConnected()
    {
    }


    /// <summary>
    /// Runs only for devices with a serial number that are not on USB. The timer is created once,
    /// first fires after 10 s, and later calls do nothing while it exists.
    /// </summary>
    private void StartGetSnapshotTimer()
    {
      if (SerialNumber == 0)
        return;
      if (CurrentConnectionType == ConnectionTypeEnum.USB)
        return;
      Log("StartGetSnapshotTimer " + Comment);
      if (GetSnapshotTimer == null)
      {
        GetSnapshotTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.OnGetSnapshotTimer), null, GET_SNAPSHOT_INTERVAL, GET_SNAPSHOT_INTERVAL);
        GetSnapshotTimer.Change(GET_SNAPSHOT_INTERVAL, GET_SNAPSHOT_INTERVAL);
      }
    }

    /// <summary>
    /// Pauses the timer and drops the reference, so the next StartGetSnapshotTimer creates a new
    /// one.
    /// </summary>
    private void StopGetSnapshotTimer()
    {
      Log("StopGetSnapshotTimer " + Comment);
      if (GetSnapshotTimer != null)
        GetSnapshotTimer.Change(Timeout.Infinite, Timeout.Infinite);
      GetSnapshotTimer = null;
    }

    /// <summary>
    /// Skips the request while downloading, offline or sleeping. Otherwise it stages GetSnapshot in
    /// the static MicroAirCommands and sends the request through the TCP handler if one is
    /// attached.
    /// </summary>
    private void OnGetSnapshotTimer(object stateInfo)
    {
      if (CurrentConnectionType == ConnectionTypeEnum.USB)
        return;

      if (Downloading == false && Offline == false && MicroAirIsSleeping == false)
      {
        Log("OnGetSnapshotTimer");
        MicroLabAPI.OpCodes.EC8xx.MicroAirCommands.SetCommand(MicroAirCommandsEnum.GetSnapshot, null);
        if (TcpHandler != null)
          TcpHandler.SendGetSnapshot();
      }
    }

    /// <summary>
    /// Temporary and offline devices are not monitored. Inside the lock, a second start is ignored
    /// while a timer exists, so only one monitor runs per device.
    /// </summary>
    private void StartMonitorConnectionTimer()
    {
      if (TemporaryDevice) return;

      if (Offline) return;
      lock (MoniorLock)
      {
        if (_MonitorTimer != null)
        {
          Log("StartMonitorConnectionTimer skipped, already running: " + Comment);
          return;
        }

        Log("StartMonitorConnectionTimer " + Comment);
        _MonitorTimer = new Timer(OnConnectionMonitor, null, MONITOR_CONNECTION_INTERVAL, MONITOR_CONNECTION_INTERVAL);
      }
    }

    /// <summary>
    /// Disposes and clears the timer under the same lock; calling it again when no timer exists
    /// only logs.
    /// </summary>
    private void StopMonitorConnectionTimer()
    {
      lock (MoniorLock)
      {
        _MonitorTimer?.Dispose();
         _MonitorTimer = null;
        Log("StopMonitorConnectionTimer");
      }
    }
    /// <summary>
    /// Each stamp is written atomically on its own. Refreshing both postpones the three-minute
    /// timeout measured in OnConnectionMonitor.
    /// </summary>
    public void ResetMonitorConnectionTime()
    {
      Interlocked.Exchange(ref _lastActivityStamp, Stopwatch.GetTimestamp());
      Interlocked.Exchange(ref _lastActivityLocalTicks, DateTime.Now.Ticks);
    }
    /// <summary>
    /// Compares elapsed Stopwatch time against the timeout. Example: with Frequency 10,000,000, a
    /// difference of 1,900,000,000 ticks gives 190000 ms, which exceeds 180000, so the connection
    /// is closed.
    /// </summary>
    private void OnConnectionMonitor(object _)
    {
      // Drop overlapping callbacks (fast, non-blocking)
      if (Interlocked.Exchange(ref _inCallback, 1) == 1)
        return;

      try
      {
        // USB links are not monitored; the finally block still releases the reentrancy flag on
        // this early return.
        if (CurrentConnectionType == ConnectionTypeEnum.USB)
          return;

        // User might change their system's clock → Stopwatch is immune because it tick monotonically.

        long last = Interlocked.Read(ref _lastActivityStamp);
        double elapsedMs = (Stopwatch.GetTimestamp() - last) * 1000.0 / Stopwatch.Frequency;
        if (elapsedMs > MONITOR_CONNECTION_TIMEOUT)
        {
          long ticks = Interlocked.Read(ref _lastActivityLocalTicks);
          var lastUtc = new DateTime(ticks == 0 ? 0 : ticks, DateTimeKind.Utc);

          ticks = Interlocked.Read(ref _lastActivityLocalTicks);
          // Zero ticks produce DateTime.MinValue, so a device with no recorded activity logs the
          // earliest date.
          var lastLocal = new DateTime(ticks == 0 ? 0 : ticks, DateTimeKind.Local);

          Log(
                      $"OnMonitorConnectionTimer NO CONNECTION OBJ {DeviceObjectID} " +
                   $"ElapsedMs: {elapsedMs:F0} lastLocal: {lastLocal:dd/MM/yyyy HH:mm:ss}"
             );

          // CloseConnection stops this monitor, disposing its timer from inside its own callback,
          // and marks the device offline.
          CloseConnection("Monitor timeout");

          if (WaitingForWakeup)
          {
            WaitWakeupClose();
            WaitingForWakeup = false;
            UpdateImage();
          }

        }
      }
      catch (Exception e)
      {
        Log("OnMonitorConnectionTimer exception: " + e);
      }
      finally
      {
        Interlocked.Exchange(ref _inCallback, 0);
      }
    }

    private void OnMonitorConnectionTimer(Object source, ElapsedEventArgs e)
    {
    }

    /// <summary>
    /// Skips the request when a cancellation is pending, so no further pages are asked for.
    /// </summary>
    public void SendMicroAirDownloadNext()
    {
      Log("SendMicroAirDownloadNext");
      if (Downloading == true && DownloadPendingCancellation == false)
        SendDownloadNext();
    }

    /// <summary>
    /// The command is staged in the static MicroAirCommands before the generic opcode is invoked.
    /// The same order is used by every MicroAirCommands request in this class.
    /// </summary>
    public void SendGetWifiParameters()
    {
      Log("SendGetWifiParameters");
      MicroLabAPI.OpCodes.EC8xx.MicroAirCommands.SetCommand(MicroAirCommandsEnum.GetWifiParams, null);
      InvokeOpCode(GenericOpCodeEnum.MicroAirCommands);
    }

    public void SendResetPass()
    {
      Log("SendResetPass");
      MicroLabAPI.OpCodes.EC8xx.MicroAirCommands.SetCommand(MicroAirCommandsEnum.ResestPass, null);
      InvokeOpCode(GenericOpCodeEnum.MicroAirCommands);
    }

    private void StartGetStatusTimer()
    {
    }

    private void StopGetStatusTimer()
    {
    }

    private void OnGetStatusTimer(object stateInfo)
    {
    }

    private void GetPowerSavingInfo()
    {
      Log("GetPowerSavingInfo");
      MicroLabAPI.OpCodes.EC8xx.MicroAirCommands.SetCommand(MicroAirCommandsEnum.GetPowerSavingMode, null);
      InvokeOpCode(GenericOpCodeEnum.MicroAirCommands);
    }
    /// <summary>
    /// Maps true to On and false to Off; Idle is never sent from here.
    /// </summary>
    private void SetPowerSavingMode(bool SavePower)
    {
      CommandParams cmd = new CommandParams();
      cmd.PowerSavingMode = SavePower == true ? PowerSavingModes.On : PowerSavingModes.Off;
      MicroLabAPI.OpCodes.EC8xx.MicroAirCommands.SetCommand(MicroAirCommandsEnum.SetPowerSavingMode, cmd);
      InvokeOpCode(GenericOpCodeEnum.MicroAirCommands);
    }

    /// <summary>
    /// Runs the post-connect sequence once status is known. The flash timer stops, then the base
    /// processes status, then Wi-Fi and power-saving settings are requested, and snapshots, sleep
    /// permission and monitoring start.
    /// </summary>
    protected override void OnStatusArrived()
    {
      Log("MicroAir OnStatusArrived");
      StopConnectFlashTimer();
      if (OpCodes.Status.BatteryLevel == 0)
      {
        OpCodes.Status.BatteryLevel = 10;    // if in dfu dont receive 15 sec battery status
      }
      base.OnStatusArrived();
      SendGetWifiParameters();

      GetPowerSavingInfo();
      StartGetSnapshotTimer();
      AllowSleep = true;
      StartMonitorConnectionTimer();
      Log("MicroAir OnStatusArrived running:" + Running.ToString());
    }

    // Internal API
    public override void Dispose()
    {
      base.Dispose();
    }

    /// <summary>
    /// Tears down a live link. Snapshots stop and state flags reset; the Offline setter stops
    /// flashing and redraws. The monitor stops. Then the handler is unregistered by serial number,
    /// unlinked from this device, closed and dropped.
    /// </summary>
    public void CloseConnection(string reason)
    {
      Log("CloseConnection: " + reason);
      StopGetSnapshotTimer();
      WaitingForWakeup = false;
      Offline = true;
      Downloading = false;
      MicroAirInitiated = false;
      MicroAirIsSleeping = false;
      StopMonitorConnectionTimer();
      Running = false;
      WaitWakeupClose();
      DisconnectionTime = DateTime.Now;
      StopConnectFlashTimer();
      if (TcpHandler != null)
      {
        WiFiServer.gWiFiServer.UnRegisterMicroAirHandlers(this.SerialNumberString);
        if (TcpHandler.ParentDevice != null)
        {
          TcpHandler.ParentDevice = null;
        }
        TcpHandler.Close();
        TcpHandler = null;
      }
    }

    /// <summary>
    /// Full shutdown: stops every timer, clears wakeup state, reinitializes data, closes any setup
    /// form and disposes. It does not close the TCP handler.
    /// </summary>
    public override void Close()
    {
      Log("CloseMicroAir");
      StopGetSnapshotTimer();
      StopMonitorConnectionTimer();
      StopConnectFlashTimer();
      WaitWakeupClose();
      WaitingForWakeup = false;
      UpdateImage();
      InitializeData();
      MicroAirInitiated = false;
      if (SetupForm != null)
      {
        SetupForm.Close();
      }
      Dispose();
    }

    /// <summary>
    /// Drops only the Wi-Fi client, unregistering it by handler rather than by serial number.
    /// Offline, Running and the other flags are left unchanged.
    /// </summary>
    public void CloseWifiConnection()
    {
      Log("CloseWifiConnection ");
      StopMonitorConnectionTimer();
      if (TcpHandler != null)
      {
        WiFiServer.gWiFiServer.UnRegisterWifiClient(TcpHandler);
        TcpHandler.Close();
        TcpHandler = null;
      }
    }

    /// <summary>
    /// Prefixes each line with type, serial, comment, object ID and the temporary flag, then writes
    /// it to both log outputs. A message of exactly "Offline" gets a trailing space. Any exception
    /// is swallowed, so logging never fails a caller.
    /// </summary>
    public override void Log(string str)
    {
      try
      {
        if (str == "Offline") str += " ";
        string logUID = DeviceTypeName + "#[" + SerialNumber.ToString() + " " + Comment + " OBJ:" + DeviceObjectID.ToString() + " Tempor:" + TemporaryDevice.ToString() + "]: " + str;
        WriteToLog(logUID);
        WriteToLogFile(logUID);
      }
      catch (Exception ex)
      {
      }
    }


    /// <summary>
    /// Resets WifiErrorAlreadyDisplayed after the base setup, so a Wi-Fi error can be shown again.
    /// </summary>
    public override APIResult Setup()
    {
      APIResult Res = base.Setup();
      WifiErrorAlreadyDisplayed = false;
      return Res;
    }

    /// <summary>
    /// SetupFormOn stays true while the dialog is open; OnWifiParamsArrived checks it so it does
    /// not open a second dialog.
    /// </summary>
    public override void OpenSetupDialog()
    {
      SetupFormOn = true;
      OpenSetupDialog(false,false);
      SetupFormOn = false;
    }
    // IMicroLogDevice API
    public override APIResult CommSetup()
    {
      Log("Send CommSetup");
      MicroLabAPI.OpCodes.EC8xx.MicroAirCommands.SetCommand(MicroAirCommandsEnum.SetWifiParams, null);
      InvokeOpCode(GenericOpCodeEnum.MicroAirCommands);
      return APIResult.APIResultSuccess;
    }

    /// <summary>
    /// Acts only on USB; Wi-Fi paging goes through SendDownloadNext. A DownloadNext already in the
    /// opcode queue is not added twice, and nothing is requested during cancellation.
    /// </summary>
    public override APIResult DownloadNext()
    {
      if (CurrentConnectionType == ConnectionTypeEnum.USB)
      {
        if (OpCodes.OpCodeQueue.Contains(GenericOpCodeEnum.DownloadNext))
        {
          Log("GenericOpCodeEnum.DownloadNext ALREADY EXISTS");
          return APIResult.APIResultSuccess;
        }
        if (Downloading == true && DownloadPendingCancellation == false)
        {
          Log("DownloadNext");
          WriteToLogFile("DownloadNext");
          OpCodes.Download.Next();
        }
      }
      return APIResult.APIResultSuccess;
    }

    /// <summary>
    /// Sleep is allowed only with power saving on, sleep permitted, no download, online, an empty
    /// opcode queue and no missing samples.
    /// </summary>
    public bool CanSleep()
    {
      int Q = OpCodes.QueueSize();
      int M = GetNumMissisngSamples();
      bool cs = PowerSavingOn && AllowSleep && !Downloading && !Offline && Q == 0 && GetNumMissisngSamples() == 0;
      Log("CanSleep: " + cs.ToString() + "     AllowSleep: " + AllowSleep.ToString() + " Downloading:" + Downloading.ToString() + " qCount:" + Q.ToString() + " Offline:" + Offline.ToString() + " Missing Samples:" + M.ToString());
      return cs;
    }

    /// <summary>
    /// Builds the multi-line info text: identity, online or offline details, power-saving state,
    /// connection type, then firmware progress, download progress or sensor snapshot, in that order
    /// of priority.
    /// </summary>
    public override string CreateStringInfoWithData(bool ForCalibration)
    {
      string Text = "";
      Text += GetDeviceTypeName() + "\r\n";
      Text += Comment + "\r\n";
      Text += GetSerialNumberFullString();

      if (Offline == true)
      {
        Text += SettingsFile.BaseSettings.GetString("MSG406") + "\r\n"; // "Status: Offline \r\n";
      }
      else
      {
        Text += GetFullVersionString();
        Text += GetBatteryString();
      }

      if (MicroAirIsSleeping == true)
      {
        Text += "\r\nIn Power Saving.";
        if (WaitingForWakeup == true)
          Text += " Waiting for wakeup.";
        Text += "\r\n";
      }

      if (WiFiServer.gWiFiServer.ServerIsRunning())
      {
        switch (CurrentConnectionType)
        {
          case ConnectionTypeEnum.USB:
            {
              if (Offline == true)
              {
                Text += "\rWaiting for Wi-Fi connection\r";
              }
              else
              {
                Text += "\rConnected via USB\r";
              }
              break;
            }
          case ConnectionTypeEnum.WiFi:
            {
              if (Offline == true)
              {
                Text += "\rWaiting for Wi-Fi connection\r";
              }
              else
              {
                Text += "\rConnected via Wi-Fi\r";
              }
              // MAC and signal lines appear only with firmware above 4.08, and signal strength
              // only while online. Example: MAC {0,26,43,60,77,94} prints 00:1A:2B:3C:4D:5E.
              if (FirmwareVersion > 4.08)
              {
                string macddress = "Address: " + string.Join(":", MAC_Address.Select(b => b.ToString("X2")));
                Text += macddress + "\r";
                if(Offline == false)
                  Text += "Signal Strength: " + GetWifiSignalStrength(RSSI) + "\r";
              }
              break;
            }
        }


      }

      // Firmware-update progress takes priority over download progress, which in turn takes
      // priority over the snapshot.
      if (UpdatingFirmware == true)
      {
        switch (DeviceState)
        {
          case DeviceStateEnum.DFU_Upload:
            {
              Text += SettingsFile.BaseSettings.GetString("MSG1460") + OpCodes.FirmwareUpload.ProgressPercent.ToString() + "%";
              break;
            }
          case DeviceStateEnum.DFU_Finish:
            {
              Text += SettingsFile.BaseSettings.GetString("MSG1459") + OpCodes.FirmwareUpload.FirmwareVersion.ToString();
              break;
            }
        }
      }

      else if (Downloading == true)
      {
        Text += SettingsFile.BaseSettings.GetString("MSG1461") + QueueProgress.ToString() + "%";
      }
      else
      {
        // A snapshot is shown while running, or while stopped if online with a snapshot; without a
        // snapshot time the current time is used.
        if (Running == true || (Running == false && SnapshotTime != null && Offline == false))
        {
          DateTime SnapshotTimestamp = DateTime.Now;
          if (SnapshotTime != null)
            SnapshotTimestamp = SnapshotTime.ToDateTime();
          SensorInformation sensorInformation;
          string SensorStatus = "";
          // Only the first NumberOfBasicSensors entries are listed. A value is printed only when
          // the matching status bit is set, and the alarm delay is added while running. Each
          // active sensor still ends its line even if no value was printed.
          for (int i = 0; i < NumberOfBasicSensors; i++)
          {
            sensorInformation = SensorInfoList[i];
            if (sensorInformation != null && sensorInformation.ActiveSensor)
            {
              switch (sensorInformation.SensorType)
              {
                case SensorTypeEnum.InternalTemperaureC:
                  {
                    if (OpCodes.Status.InternalTemperatureSensorActive)
                    {
                      SensorStatus += sensorInformation.SensorName + ": ";
                      SensorStatus += SnapshotTemperature.ToString(sensorInformation.FormatString) + sensorInformation.SensorUnit;
                    }
                    break;
                  }
                case SensorTypeEnum.InternalHumidityRH:
                case SensorTypeEnum.InternalHumidityRHv2:
                  {
                    if (OpCodes.Status.InternalHumiditySensorActive)
                    {
                      SensorStatus += sensorInformation.SensorName + ": ";
                      SensorStatus += SnapshotHumidity.ToString(sensorInformation.FormatString) + sensorInformation.SensorUnit;
                    }
                    break;
                  }
                case SensorTypeEnum.Dewpoint:
                  {
                    if (OpCodes.Status.DisplayDewPoint)
                    {
                      SensorStatus += sensorInformation.SensorName + ": ";
                      SensorStatus += SnapshotDewpoint.ToString(sensorInformation.FormatString) + sensorInformation.SensorUnit;
                    }
                    break;
                  }
                case SensorTypeEnum.ExternalTemperatureC:
                case SensorTypeEnum.ExternalTemperatureCV2:
                  {
                    if (OpCodes.Status.ExternalSensorActive)
                    {
                      SensorStatus += sensorInformation.SensorName + ": ";
                      SensorStatus += SnapshotExternal.ToString(sensorInformation.FormatString) + sensorInformation.SensorUnit;
                    }
                    break;
                  }
              }
              if (Running == true)
                SensorStatus += " " + sensorInformation.GetAlarmDelayString(sensorInformation.GetLastSampleValue(CalibrationMode));

              SensorStatus += "\r\n";
            }
          }
          if (SensorStatus != "")
          {
            Text += SettingsFile.BaseSettings.GetString("MSG531") + SettingsFile.BaseSettings.SPACE + SnapshotTimestamp.ToString(SettingsFile.BaseSettings.DateTimeFormat) + "\r\n";
            Text += SensorStatus;
          }

          // Production mode adds the alarm status of active sensors among the first six entries.
          if (SettingsFile.BaseSettings.ProductionMode == true)
          {
            Text += "\r\n******* DEBUG ********\r\n";
            for (int i = 0; i < 6; i++)
            {
              sensorInformation = SensorInfoList[i];
              if (sensorInformation.ActiveSensor)
              {
                Text += sensorInformation.SensorName + SettingsFile.BaseSettings.GetString("MSG530") + sensorInformation.AlarmStatus.ToString() + "\r\n";
              }
            }
          }
        }
      }

      return Text;
    }

    /// <summary>
    /// A level above 100 is shown as "Charging"; for example 101 gives "Charging" and 80 gives
    /// "80%".
    /// </summary>
    public override string BatteryLevelPercentageString
    {
      get
      {
        if (BatteryLevel <= 100)
          return BatteryLevel.ToString() + "%";
        else return "Charging";
      }
    }

    /// <summary>
    /// Grades RSSI in 10 dBm steps. For example, -55 fails the -50 test and passes the -60 test, so
    /// it returns "Good".
    /// </summary>
    public static string GetWifiSignalStrength(int rssi)
    {
      if (rssi >= -50)
      {
        return "Excellent";
      }

      if (rssi >= -60)
      {
        return "Good";
      }

      if (rssi >= -70)
      {
        return "Adequate";
      }

      if (rssi >= -80)
      {
        return "Weak";
      }

      return "Poor";
    }


    /// <summary>
    /// Marks the device as running, logs a Start event and records StartRunTime; the base
    /// implementation is not called.
    /// </summary>
    protected override APIResult RunStarted(OpCodeInvokerArgs args)
    {
      Running = true;
      ((SList<EventInformation>)EventList).Add(new EventInformation(EventTypeEnum.Start));
      StartRunTime = DateTime.Now;
      return APIResult.APIResultSuccess;
    }

    /// <summary>
    /// Counts whole sample intervals since LastSampleTime, and returns 0 when not running. Example:
    /// interval 60 s and last sample 10 minutes ago gives 600/60 = 10. Values above 100 are logged
    /// but still returned.
    /// </summary>
    public int GetNumMissisngSamples()
    {
      if (Running == false)
        return 0;
      int interval = (int)((DateTime.Now - LastSampleTime).TotalSeconds / OpCodes.Status.Interval);
      if (interval > 100)
      {
        Log("GetNumMissisngSamples Error");
      }
      return interval;
    }

    /// <summary>
    /// Returns the sample count of the first active sensor that holds samples, -1 if none has
    /// samples, and 0 when not running.
    /// </summary>
    public int GetLastSampleIndex()
    {
      if (Running == false)
        return 0;
      int LastIndex = -1;
      for (int i = 0; i < SensorInfoList.Count; i++)
      {
        if (SensorInfoList[i].ActiveSensor && SensorInfoList[i].ContainsSamples)
        {
          LastIndex = SensorInfoList[i].SampleTimeArray.Count;
          break;
        }
      }
      return LastIndex;
    }

    #region IMicroAir Members
    /// <summary>
    /// Requests the opposite of the current PowerSavingOn; the flag itself is not changed here.
    /// </summary>
    public override APIResult PowerSaving()
    {
      SetPowerSavingMode(!PowerSavingOn);
      return APIResult.APIResultSuccess;
    }

    public void OnWifiParamsArrived()
    {
      // Opens setup on the Wi-Fi tab only when both IP address and network name are empty and no
      // setup dialog is already open.
      if (ComParams.WifiIPAdrress == "" &&     // check that second boot is ok
        ComParams.WifiNetworkName == "" &&
        SetupFormOn == false)
      {
        SetupFormOn = true;
        SetupForm.InitialTab = 4;   // wifi
        OpenSetupDialog(false, false);
        SetupFormOn = false;
      }
    }

    /// <summary>
    /// Setting Offline to true also stops connection flashing, which redraws the icon in its steady
    /// phase.
    /// </summary>
    public override bool Offline
    {
      get
      {
        return base.Offline;
      }
      set
      {
        base.Offline = value;
        if (value == true)
          StopConnectFlashTimer();
      }
    }


    #endregion


    #region Abstract Device API

    /// <summary>
    /// Over Wi-Fi, Downloading is cleared at once after the base cancel. Success is returned
    /// whatever the base reports.
    /// </summary>
    public override APIResult CancelDownload(bool Prompt)
    {
      base.CancelDownload(Prompt);
      if (CurrentConnectionType == ConnectionTypeEnum.WiFi)
      {
        Downloading = false;
      }
      return APIResult.APIResultSuccess;
    }
    /// <summary>
    /// Offline devices get APIResultOffline. Over Wi-Fi, a message box is shown and success is
    /// returned without entering DFU. On USB, DFU is invoked only when Ready.
    /// </summary>
    public override APIResult SetDFU()
    {
      if (Offline == true)
        return APIResult.APIResultOffline;
      if (CurrentConnectionType == ConnectionTypeEnum.WiFi)
      {
        MessageBox.Show(new Form() { TopMost = true }, "Cannot update firmware over WiFi. Please connect the logger to a USB Port and try again.");
        return APIResult.APIResultSuccess;
      }
      if (Ready)
      {
        return InvokeOpCode(GenericOpCodeEnum.SetDFU);
      }
      return APIResult.APIResultNotReady;
    }

    /// <summary>
    /// Debug commands are not supported on this device type; every call throws
    /// NotSupportedException.
    /// </summary>
    public override bool DebugCommand(byte DebugOpCodeByte, string DebugCommandParametersString)
    {
      throw new NotSupportedException();
    }


    #endregion Abstract Device API
  }

}
