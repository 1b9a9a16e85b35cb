/*
 * Abstract base for every device the application manages. It holds each device's identity,
 * versions, battery level, alarm flags, contact lists and map icon positions. It declares the
 * device operations that subclasses must implement, and supplies shared helpers: message headers,
 * version and battery strings, an XOR checksum, hex dumps of reports and the disconnection e-mail.
 * The Offline setter is the main link to the UI: it redraws the icon, clears queue progress,
 * raises OnDeviceOfflineStateChange and refreshes the device count. Binary serialization of these
 * fields is handled by the other part of this partial class.
 */
using DataNetBase.ContactGroupsURI;
using DataNetBase.Defintions;
using DataNetBase.DeviceIconBox;
using DataNetBase.Main.UpdateCenter;
using DataNetBase.OpCodes;
using DataNetBase.Parsers;
using DataNetBase.Production;
using DataNetBase.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace DataNetBase.Devices
{
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract partial class GenericDevice : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// Upper bound checked by BatteryLevelPercentageString; a battery byte above 100 is shown
        /// as a localized text instead of a percentage.
        /// </summary>
        protected const int MAX_BATTERY_PERCENTAGE = 100;
        public const int _MicroLiteIIIPCBVersion = 30;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ToolTip MessageToolTip;

        #region ABC's

        public abstract MemorySizeInfo MemorySize { get; protected set; }
        public abstract Version FullFirmwareVersion { get; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract string DeviceTypeName { get; }

        public abstract string QueueProgressString { get; }
        public abstract bool IsDeviceIconBoxLoadable { get; set; }
        public abstract string[] FirmwareUpdateCenterStringCollection { get; }
        public abstract string FirmwareDeviceName { get; }
        public abstract string SerialNumberString { get; }

        public abstract APIResult Stop(bool DownloadUnsentData);

        public abstract APIResult Run();

        public abstract APIResult Reset();

        public abstract APIResult TurnOff();

        public abstract APIResult Reset(bool DoOnlyIfLogger);

        public abstract APIResult TurnOff(bool DoOnlyIfLogger);

        public abstract APIResult SetDFU();

        public abstract APIResult EraseEprom();

        public abstract void StartInitialSetupWizard();

        public abstract void SaveDeviceConfiguration();

        public abstract void LoadDeviceConfiguration();

        public abstract GenericDeviceSetupInformation CreateSetupInformationInstance();

        public abstract APIResult CancelFirmwareUpdate();

        public abstract APIResult UpdateFirmware();

        public abstract APIResult ResetAlarm();

        public abstract bool UploadFirmware(bool SilentMode);

        public abstract void HandleSoftwareCrash();

        public abstract void SaveDataFile();

        public abstract void SaveMobileToDataFile(MobileDataFile mobileData);

        public abstract void UpdateIconState();

        public abstract string CreateStringInfoWithData(bool ForCalibration);

        public abstract APIResult RequestLeave();

        public abstract string GetDeviceTypeName();

        public abstract DeviceCapabilityList WhatCanDeviceDo();

        public abstract DeviceCapabilityList WhatCanDeviceDo(bool multiDevice);

        public abstract System.Drawing.Size GetDeviceBoxSize();

        public abstract bool IsSetupEnabled();

        public abstract bool IsAlarmNotificationEnabled();

        public abstract bool CanDeviceSaveData();

        public abstract void SetFirmwareAutoUpdateMode(bool EnableAutoUpdate);

        public abstract APIResult CallDevice();

        public abstract bool DebugCommand(byte DebugOpCodeByte, string DebugCommandParametersString);

        public abstract void UpdateImage();

        public abstract APIResult Remove();

        public abstract void OpenSetupDialog();

        public abstract bool AddOrCancelUpdateFirmware(bool AddUpdate);

        public abstract void Log(string str);

        public abstract void Log(Exception e);

        #endregion ABC's

        public int MicroLiteIIIPCBVersion { get { return _MicroLiteIIIPCBVersion; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public event OnDeviceOfflineStateChangeDelegate OnDeviceOfflineStateChange;

        public virtual Version ShortenedFirmwareVersion
        {
            get
            {
                Version v = this.FullFirmwareVersion;
                return new Version(v.Major, v.Minor, v.Revision);
            }
        }

        /// <summary>
        /// Builds a new SetupFileID on every read from the full firmware version and the type name;
        /// CompatibleWith compares it against an op code list's ID.
        /// </summary>
        public SetupFileID ID { get { return new SetupFileID(this.FullFirmwareVersion, this.DeviceTypeName); } }

        public virtual bool Searchable { get { return true; } }

        public bool BoomerangActive { get { return _BoomerangActive; } set { _BoomerangActive = value; } }

        public byte UTC { get { return _UTC; } set { _UTC = value; } }
        /// <summary>
        /// UTC is stored as an unsigned byte offset by 12, so 14 gives +2 and 0 gives -12.
        /// </summary>
        public int UTCInt
        {
            get
            {
                try { return UTC - 12; }
                catch (Exception) { return 0; }
            }
        }

        public virtual ContextMenuStripOpeningDelegate ContextMenuStripOpening
        { get { return SettingsFile.DeviceManager.LoggerContextMenuStripOpening; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Form ParentForm { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool SupportsFirmwareUpdate { get { return true; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool Processing { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool TimeStampEnabled { get { return false; } }

        public byte StackVersionBuild { get { return _StackVersionBuild; } set { _StackVersionBuild = value; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool ZigBeeCoordinator { get { return false; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool LeftNetwork { get; set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool Removed { get; protected set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DeviceStateEnum DeviceState { get { return _DeviceState; } set { _DeviceState = value; } }

        public ulong Address { get { return this._Address; } set { this._Address = value; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ChosenAmongSelected { get { return this._ChosenAmongSelected; } set { this._ChosenAmongSelected = value; } }

        /// <summary>
        /// Setting true takes effect only while AlreadyIDed is false; any other assignment (false,
        /// or true after that) clears the flag and sets AlreadyIDed, so once cleared BrandNew can
        /// never become true again.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool BrandNew { get { return this._BrandNew; } set { if (value && !AlreadyIDed) this._BrandNew = value; else { this._BrandNew = false; this.AlreadyIDed = true; } } }

        public uint SerialNumber { get { return this._SerialNumber; } set { this._SerialNumber = value; } }

        public bool SerializableDataFile { get { return this._SerializableDataFile; } set { this._SerializableDataFile = value; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Tag { get { return _Tag; } set { this._Tag = value; } }

        public string Comment { get { return this._Comment; } set { this._Comment = value; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string UID { get { return _UID; } set { this._UID = value; } }

        public byte AssemblyVersion { get { return this._AssemblyVersion; } set { this._AssemblyVersion = value; } }

        public virtual byte PCBVersion { get { return this._PCBVersion; } set { this._PCBVersion = value; } }
        public virtual byte FWRevision { get { return _FWRevision; } set { this._FWRevision = value; } }

        public byte BatteryLevel { get { return this._BatteryLevel; } set { this._BatteryLevel = value; } }

        public System.Drawing.Point IconLocationOnMap { get { return this._IconLocationOnMap; } set { this._IconLocationOnMap = value; } }

        public float FirmwareVersion { get { return this._FirmwareVersion; } set { this._FirmwareVersion = value; } }

        public float StackVersion { get { return this._StackVersion; } set { this._StackVersion = value; } }

        public virtual DeviceUpdateEnum UpdateDevice { get { return _UpdateDevice; } set { _UpdateDevice = value; } }

        public float IconRelativeXLocationOnMap { get { return this._IconRelativeXLocationOnMap; } set { this._IconRelativeXLocationOnMap = value; } }
        public float IconRelativeYLocationOnMap { get { return this._IconRelativeYLocationOnMap; } set { this._IconRelativeYLocationOnMap = value; } }

        public float LabelRelativeXLocationOnMap { get { return this._LabelRelativeXLocationOnMap; } set { this._LabelRelativeXLocationOnMap = value; } }
        public float LabelRelativeYLocationOnMap { get { return this._LabelRelativeYLocationOnMap; } set { this._LabelRelativeYLocationOnMap = value; } }

        public bool SMSBatteryAlarm { get { return this._SMSBatteryAlarm; } set { this._SMSBatteryAlarm = value; } }

        public bool EMailBatteryAlarm { get { return this._EMailBatteryAlarm; } set { this._EMailBatteryAlarm = value; } }

        public bool SMSBatteryAlarmWasSent { get { return this._SMSBatteryAlarmWasSent; } set { this._SMSBatteryAlarmWasSent = value; } }

        public bool EMailBatteryAlarmWasSent { get { return this._EMailBatteryAlarmWasSent; } set { this._EMailBatteryAlarmWasSent = value; } }

        public bool SMSConnectivityAlarm { get { return this._SMSConnectivityAlarm; } set { this._SMSConnectivityAlarm = value; } }

        public bool EMailConnectivityAlarm { get { return this._EMailConnectivityAlarm; } set { this._EMailConnectivityAlarm = value; } }

        public bool SMSConnectivityAlarmWasSent { get { return this._SMSConnectivityAlarmWasSent; } set { this._SMSConnectivityAlarmWasSent = value; } }

        public bool EMailConnectivityAlarmWasSent { get { return this._EMailConnectivityAlarmWasSent; } set { this._EMailConnectivityAlarmWasSent = value; } }

        public bool NewDataWasAddedSinceLastSave { get { return this._NewDataWasAddedSinceLastSave; } set { this._NewDataWasAddedSinceLastSave = value; } }

        public int saveDataFilesCounter { get { return this._saveDataFilesCounter; } set { this._saveDataFilesCounter = value; } }

        public bool batteryWarningShown { get { return _batteryWarningShown; } set { _batteryWarningShown = value; } }

        public bool ReceivedStatus { get { return this._ReceivedStatus; } set { this._ReceivedStatus = value; } }

        /// <summary>
        /// Setter side effects run on every assignment, including during normal runtime state
        /// changes; the deserialization hook writes _Offline directly to avoid them.
        /// </summary>
        public virtual bool Offline
        {
            get
            { return this._Offline; }
            set
            {
                // Compared before the field is overwritten so the icon is redrawn only when the
                // state actually changes.
                bool modified = !(this._Offline == value);
                _Offline = value;
                try
                {
                    if (modified)
                    {
                        ///Update the state here
                        UpdateImage();
                    }
                    // Going offline resets the icon box's queue progress to 0; going online leaves
                    // it untouched.
                    if (DeviceIconBox != null)
                        if (value) DeviceIconBox.QueueProgress = 0;
                    // The event and the device count refresh fire on every assignment, even when
                    // the value did not change.
                    if (OnDeviceOfflineStateChange != null) OnDeviceOfflineStateChange(this, value);
                    SettingsFile.BaseSettings.DeviceInfoList.InvokeDeviceCount();
                }
                catch (Exception) { }
            }
        }

        public bool ManualFirmwareUpdate { get { return this._ManualFirmwareUpdate; } set { this._ManualFirmwareUpdate = value; } }

        public bool UnknownDevice { get { return this._UnknownDevice; } set { this._UnknownDevice = value; } }

        public string FirmawareVersionString
        {
            get
            {
                // Two fixed decimals using the current culture, so 1.5 becomes "1.50".
                return FirmwareVersion.ToString("f2");
            }
        }

        public virtual string StackVersionString
        {
            get
            {
                return String.Empty;
            }
        }

        public int UpdateCenterRowIndex { get { return this._UpdateCenterRowIndex; } set { this._UpdateCenterRowIndex = value; } }

        public virtual string BatteryLevelPercentageString
        {
            get
            {
                // For example 87 gives "87%", while 255 (or anything above MAX_BATTERY_PERCENTAGE)
                // gives the MSG397 text.
                return (BatteryLevel > MAX_BATTERY_PERCENTAGE) ? SettingsFile.BaseSettings.GetString("MSG397") : BatteryLevel.ToString() + "%";
            }
        }
        
        public virtual bool IsDataNet { get { return false; } }
        
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual float TargetVersion { get { return this._TargetVersion; } set { this._TargetVersion = value; } }
        
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual bool GSMSupported { get { return _GSMSupported; } set { this._GSMSupported = value; } }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string DeviceNameInformationStringForDB
        {
            get
            {
                // Uses Comment as the device name, so an empty Comment yields just the label.
                return "Device Name: " + this.Comment;
            }
        }

        #region PROTECTED MEMBERS

        protected string _Tag = String.Empty;
        protected string _UID = String.Empty;
        protected string _Comment;

        protected ulong _Address;
        protected uint _SerialNumber;
        protected byte _AssemblyVersion;
        protected byte _PCBVersion;
        protected byte _FWRevision;
        protected byte _BatteryLevel;
        /// <summary>
        /// Set by the BrandNew setter once the device has been cleared as new; blocks BrandNew from
        /// being set true again.
        /// </summary>
        protected bool AlreadyIDed;

        protected bool _BrandNew = false;
        protected Point _IconLocationOnMap;
        protected float _FirmwareVersion;
        protected float _StackVersion;
        public DeviceUpdateEnum _UpdateDevice;
        /// <summary>
        /// Icon relative positions default to 0.5; label positions default to 0, which
        /// OnDeserialization treats as "not set" and replaces with the icon position.
        /// </summary>
        protected float _IconRelativeXLocationOnMap = 0.5f;
        protected float _IconRelativeYLocationOnMap = 0.5f;
        protected float _LabelRelativeXLocationOnMap;
        protected float _LabelRelativeYLocationOnMap;
        protected bool _SMSBatteryAlarm;
        protected bool _EMailBatteryAlarm;
        protected bool _SMSBatteryAlarmWasSent;
        protected bool _EMailBatteryAlarmWasSent;
        protected bool _SMSConnectivityAlarm;
        protected bool _EMailConnectivityAlarm;
        protected bool _SMSConnectivityAlarmWasSent;
        protected bool _EMailConnectivityAlarmWasSent;
        ///Marks if new data was added to a data collection and it hasnt been saved to a file yet
        protected bool _NewDataWasAddedSinceLastSave = false;
        ///It signals that data will be serialized, and not stored in external files
        protected bool _SerializableDataFile = false;
        ///Keeps track of the reason why a Serializable data file will be saved
        protected int _saveDataFilesCounter = 0;
        /// Indicates if we received a status code from the device, used to infer the PCB and Assembly versions
        protected bool _ReceivedStatus = false;
        protected bool _Offline;
        protected bool _ManualFirmwareUpdate = false;
        protected bool _GSMSupported = false;
        protected byte _UTC;
        protected bool _Processing = false;
        /// This bool is used to keep track if a device is unknown (happens when a new package arrives but has no corresponding setup file, in which case its then impossible to handle this device)
        protected bool _UnknownDevice = true;
        /// The dates of the datafiles collected from this device
        public List<DateTime> DataFilesDatesArray;

        protected int _UpdateCenterRowIndex;
        protected float _TargetVersion = 0;
        /// <summary>
        /// Null when the device has no icon on screen; most UI helpers check for null first and
        /// return without effect, but Blink does not.
        /// </summary>
        public DeviceBox DeviceIconBox = null;
        public DeviceStateEnum _DeviceState;
        protected byte _StackVersionBuild;
        private bool _BoomerangActive;
        private bool _batteryWarningShown;

        /// <summary>
        /// These four lists are saved with the device and, after deserialization, replaced through
        /// GetRealContactList.
        /// </summary>
        public SList<BaseContactInformation> BatterySMSContactList = new SList<BaseContactInformation>();
        public SList<BaseContactInformation> BatteryEMailContactList = new SList<BaseContactInformation>();
        public SList<BaseContactInformation> ConnectivitySMSContactList = new SList<BaseContactInformation>();
        public SList<BaseContactInformation> ConnectivityEMailContactList = new SList<BaseContactInformation>();
        public DeviceAlarmInformation DeviceAlarmInfo = null;
        /// <summary>
        /// Live setup and event lists plus their Serialized counterparts; GetObjectData writes one
        /// pair or the other depending on SerializableDataFile, and OnDeserialization appends the
        /// serialized pair into the live pair.
        /// </summary>
        public GenericDeviceSetupInformationListWrapper SetupInfoList = new GenericDeviceSetupInformationListWrapper();
        public GenericDeviceSetupInformationListWrapper SerializedSetupInfoList = new GenericDeviceSetupInformationListWrapper();
        public EventInformationList EventList = new EventInformationList();
        public EventInformationList SerializedEventList = new EventInformationList();

        protected bool _ChosenAmongSelected = false;

        #endregion PROTECTED MEMBERS

        /// <summary>
        /// Per-instance lock taken by the deserialization constructor; field initializers run
        /// before constructor bodies, so it already exists there.
        /// </summary>
        private object GenericDeviceLock = new object();

        /// <summary>
        /// Default icon location is a fixed pixel point; an empty Comment keeps header and log
        /// strings from containing null.
        /// </summary>
        public GenericDevice()
        {
            Comment = "";
            BatteryLevel = 0;
            FirmwareVersion = 0f;
            DataFilesDatesArray = new List<DateTime>();
            IconLocationOnMap = new Point(519, 266);
            ReceivedStatus = false;
            NewDataWasAddedSinceLastSave = false;
        }

        #region UTILITY FUNCTIONS

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Blink()
        {
            // Throws NullReferenceException when DeviceIconBox is null; check IsSelectable first.
            DeviceIconBox.StartBlinking();
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ShowMessage(string Text)
        {
            // Does nothing without a ParentForm; from a worker thread it re-enters itself on the
            // UI thread through Invoke, which blocks until the message has been handled.
            if (this.ParentForm != null)
                if (ParentForm.InvokeRequired)
                {
                    CallbackFunction Callback = new CallbackFunction(ShowMessage);
                    this.ParentForm.Invoke(Callback, new object[] { Text });
                }
                else
                {
                    try
                    {
                        if (this.DeviceIconBox != null)
                        {
                            // A new balloon tooltip is created per call and kept in
                            // MessageToolTip, replacing the previous reference.
                            this.MessageToolTip = new ToolTip();
                            MessageToolTip.ShowAlways = true;
                            MessageToolTip.IsBalloon = true;
                            // Shown for 4000 ms at the icon's screen position, converted from the
                            // icon's parent coordinates; the text is logged only if the tooltip
                            // was shown.
                            MessageToolTip.Show(Text, this.ParentForm, DeviceIconBox.Parent.PointToScreen(DeviceIconBox.Location), 4000);
                            Log(Text);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(ex);
                    }
                }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte GenerateXorCheckSum(byte[] Report)
        {
            // Seeds with the first byte and XORs in the rest, so {0x01, 0x02, 0x04} gives 0x07; an
            // empty array throws IndexOutOfRangeException and a null array throws
            // NullReferenceException.
            byte checksum = Report[0];
            for (int i = 1; i < Report.Length; i++)
                checksum = (byte)(Report[i] ^ checksum);
            return checksum;
        }

        public virtual bool IsReadyToRunTest(out string errorSuccess)
        {
            throw new NotSupportedException();
        }

        public virtual void Predispose()
        { }

        public virtual void RunTests()
        { }

        public virtual string GetVersionString()
        {
            return PCBVersion.ToString() + "." + AssemblyVersion.ToString() + "." + FirmwareVersion.ToString("f2");
        }

        public virtual string GetFullVersionString()
        {
            return SettingsFile.BaseSettings.GetString("MSG541") + SettingsFile.BaseSettings.SPACE + GetVersionString() + "\r\n";
        }

        public virtual string CreateMessageHeader(DateTime MessageTime, bool ShowAlarmString)
        {
            // Multi-line header: product name with the optional alarm text, then device name,
            // serial number and the time formatted with the configured DateTimeFormat, each on its
            // own line.
            string MessageString = SettingsFile.BaseSettings.ProductName + " ";
            if (ShowAlarmString)
                MessageString += SettingsFile.BaseSettings.GetString("MSG265");

            MessageString += "\n";
            MessageString += SettingsFile.BaseSettings.GetString("MSG103") + " " + Comment + " \n";
            MessageString += SettingsFile.BaseSettings.GetString("MSG529") + " " + SerialNumber.ToString() + " \n";
            MessageString += MessageTime.ToString(SettingsFile.BaseSettings.DateTimeFormat) + " \n";
            return MessageString;
        }

        public virtual string CreateSMSMessageHeader(DateTime MessageTime)
        {
            // Single-line SMS form: product, name, serial number and time separated by commas.
            string MessageString = SettingsFile.BaseSettings.ProductName + " - ";
            MessageString += Comment + ", ";
            MessageString += "S/N " + SerialNumber.ToString() + ", ";
            MessageString += MessageTime.ToString(SettingsFile.BaseSettings.DateTimeFormat);
            return MessageString;
        }

        public static void WriteToLog(string str)
        {
        }

        public static void WriteToDebugLog(string str)
        {
            // Debug lines go to the disconnections log kept by SettingsFile.
            SettingsFile.WriteToDisconnectionsLog(str);
        }

        public virtual string GetLogInfoStampStr()
        { return " " + Comment + " - " + SerialNumber.ToString() + " "; }

        public virtual string GetBatteryString()
        {
            return SettingsFile.BaseSettings.GetString("MSG539") + " " + BatteryLevelPercentageString + "\r\n";
        }

        public virtual string GetBatteryStringForReport()
        {
            return BatteryLevelPercentageString;
        }

        public virtual void DeviceIconDoubleClick()
        {
            if (Offline)
            { return; }
        }

        public virtual bool IsSelectable()
        {
            // A device counts as selectable only while it has an icon box.
            if (DeviceIconBox != null) return true; else return false;
        }

        public virtual void Destroy()
        {
            throw new NotSupportedException("Destroy");
        }

        public virtual GenericDevice GetDevice()
        {
            return this;
        }

        public virtual string GetAlarmNotificationTreeNodeName()
        {
            return Comment + " (" + SerialNumber.ToString() + ")";
        }

        public virtual void ToggleReferenceDevice()
        { }

        public virtual bool IsSameType(GenericDevice other)
        {
            // Devices match when their type names are equal; a null other throws
            // NullReferenceException.
            return DeviceTypeName == other.DeviceTypeName;
        }

        public virtual APIResult SetDebugMode()
        {
            throw new NotSupportedException();
        }
        public virtual APIResult MarkTimeStamp()
        {
            throw new NotSupportedException();
        }
        public virtual APIResult ActivateDevice()
        {
            throw new NotSupportedException();
        }
        public virtual APIResult DeactivateDevice()
        {
            throw new NotSupportedException();
        }

        public virtual APIResult PowerSaving()
        {
            throw new NotSupportedException();
        }

        public virtual APIResult HandleDeviceOffline()
        {
            // The base implementation only sends the disconnection e-mail and always reports OK,
            // whatever happened during sending.
            SendDisconnectMessage();

            return APIResult.OK;
        }

        public virtual void SendDisconnectMessage()
        {
            // Ignore if closing
            if (SettingsFile.BaseSettings.DataSuiteClosing)
                return;

            // Devices without an icon box never send a disconnection alert.
            if (DeviceIconBox == null)
                return;
            // Get contacts that should receive this alert
            SList<ContactInformation> ConnectivityAlertList = new SList<ContactInformation>();
            // Only contacts that opted into disconnection alerts and pass ConatctIsWorking are
            // included; with none, the method returns before building a message.
            foreach (ContactInformation contact in SettingsFile.BaseSettings.ContactsInfoList)
            {
                if (contact.ReceiveDisconnectionAlerts && contact.ConatctIsWorking())
                    ConnectivityAlertList.Add(contact);
            }
            if (ConnectivityAlertList.Count == 0)
                return;
            // Prepare the message
            string newLine = "<br>";
            string body = "Hello," + newLine + "Please note, the device with serial number " + SerialNumberString + " (" +
                                Comment + ") has disconnected.";

            // The two trailing nulls leave the message's remaining optional arguments unset.
            EMailMessageInformation disconnectInfo = new EMailMessageInformation(this, ConnectivityAlertList, "Melvetia logger disconnected alert", body, null, null);

            Log("BlueLite disconnected alert.");
            // Sending email
            if (disconnectInfo.ContactList.Count > 0)
            {
                Log("Disconnect alert. Sending emails");
                SettingsFile.BaseSettings.EmailSettings.SendEmail(disconnectInfo);
            }
            return;
        }

        public virtual bool CompatibleWith(GenericOpCodeList opCodes)
        {
            // Compatible only when this device's SetupFileID (firmware version plus type name)
            // equals the op code list's ID.
            return this.ID.Equals(opCodes.ID);
        }

        #endregion UTILITY FUNCTIONS

        #region IMPLEMENTED METHODS

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OnBoomerangReportSent(object sender, SmtpEventArgs e)
        {
            throw new NotSupportedException();
        }

        #endregion IMPLEMENTED METHODS
        #region PROTECTED METHODS

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected enum ProgressModeEnum
        {
            Marquee
        };

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected void ReportProgress(ProgressModeEnum ProgressMode)
        {
            // Only Marquee is handled, showing the icon's progress bar with 1500; other values and
            // a missing icon box do nothing, and errors are logged instead of thrown.
            if (DeviceIconBox != null)
            {
                try
                {
                    switch (ProgressMode)
                    {
                        case ProgressModeEnum.Marquee: DeviceIconBox.ShowProgressBar(1500); break;
                        default: break;
                    }
                }
                catch (Exception ex)
                {
                    Log(ex);
                }
            }
        }

        protected string ProcessReport(byte[] Report)
        {
            // BitConverter gives "0A-FF" for {0x0A, 0xFF}, which is split and rebuilt as "0x0A [0]
            // - 0xFF [1] - "; an empty array yields "0x [0] - " and a null array throws
            // ArgumentNullException.
            string HexString = BitConverter.ToString(Report);
            string[] Codes = HexString.Split('-');
            string CodesString = "";
            int x = 0;
            foreach (string s in Codes)
                CodesString += "0x" + Codes[x] + " [" + x++ + "] - ";
            return CodesString;
        }
        #endregion PROTECTED METHODS

        public override string ToString()
        {
            // For example "TypeName: 12345", combining the type name with the serial number.
            return this.DeviceTypeName + ": " + this.SerialNumber.ToString();
        }
    }
}
