/*
 * Keeps the API-level settings as one shared static instance, DataNetAPISettings, and ties it to
 * the base settings store. Each new instance registers SaveSettings and LoadSettings with
 * BaseSettings, a conversion hook with Conversion, and a device-name provider with the device
 * manager. Loading copies the settings file to a .bak once, writes a default file when none
 * exists, and otherwise decrypts and deserializes into DataNetAPISettings, then refreshes each
 * device's last known receiver. Serialization writes a fixed set of named values. After the object
 * graph is rebuilt, coordinator and substitute-receiver entries become receiver objects at the
 * front of the device list, and saving and loading hold a lock on the base settings type.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Runtime.Serialization;

using SoftwareSpace;
using SysInfo;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Settings;

namespace DataNetAPI
{
    /// <summary>
    /// The class containing all the settings for the DataNetAPI.DataNet
    /// </summary>
    [Serializable]
    public sealed class SettingsFile : ISettings, ISerializable, IDeserializationCallback
    {
        #region Members
        /// <summary>
        /// The parameterless constructor sets this to true after registering its handlers; the
        /// serialization constructor leaves it false.
        /// </summary>
        private readonly bool Subscribed = false;
        /// <summary>
        /// Copied from the base settings once, when this type is initialized; RestoreDefault and
        /// OnDeserialization copy it again, while the properties below read the base class on every
        /// access.
        /// </summary>
        public static DataNetBase.Settings.SettingsFile BaseSettings = DataNetBase.Settings.SettingsFile.BaseSettings;
        public static string AllUsersPath => DataNetBase.Settings.SettingsFile.AllUsersPath;
        public static DeviceManager DeviceManager => DataNetBase.Settings.SettingsFile.DeviceManager;
        public static CFR.CFRDataBase CFRDB => DataNetBase.Settings.SettingsFile.CFRDB;
        public static bool DisableDataNet => DataNetBase.Settings.SettingsFile.DisableDataNet;
        public static bool LabProcessDataFilesSaveEveryMinute => DataNetBase.Settings.SettingsFile.LabProcessDataFilesSaveEveryMinute;
        public static bool LabProcessDisconnectionEmails => DataNetBase.Settings.SettingsFile.LabProcessDisconnectionEmails;
        public static void WriteToDisconnectionsLog(string Text) => DataNetBase.Settings.SettingsFile.WriteToDisconnectionsLog(Text);
        /// <summary>
        /// Static initializers run in textual order, so BaseSettings above is already set when this
        /// instance's constructor registers its handlers through it. LoadSettings, RestoreDefault
        /// and ConvertFrom may replace this instance.
        /// </summary>
        public static SettingsFile DataNetAPISettings = new SettingsFile();
        public static bool IsDaqLink = false;
        /// <summary>
        /// Returned by GetDeviceNameList and checked by FirmwareValid; every caller receives this
        /// same array, so writing into it changes it for all of them.
        /// </summary>
        public static readonly string[] FirmwareDeviceNames = { "DataNet Repeater/Receiver", "DataNet Data Logger", "Mini DataNet Data Logger", "DaqLink" };
        /// <summary>
        /// Looked up by product code, cast to byte, when each instance is created.
        /// </summary>
        public readonly Software DataNetSoftwareInfo = DataNetBase.Settings.SettingsFile.SoftwarePackage.Get((byte)OEMInfo.Products.DataNet);
        public readonly Software DaqLinkSoftwareInfo = DataNetBase.Settings.SettingsFile.SoftwarePackage.Get((byte)OEMInfo.Products.DaqLink);
        public readonly Software CoolTrakSoftwareInfo = DataNetBase.Settings.SettingsFile.SoftwarePackage.Get((byte)OEMInfo.Products.CoolTrak);
        public readonly byte MaximumNumberOfSamplesInDataPacket = 25;
        public bool FillMissingData = true;
        public double ProtocolVersion = 1.51;
        public bool SpecialRefreshMode = true;
        public byte MaximumCommandsToHandle = 10;
        public byte MaximumDownloadFirmwareCommandsToHandle = 2;
        /// <summary>
        /// The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, so this is
        /// five minutes.
        /// </summary>
        public TimeSpan MinimumTimeBetweenSetupForTimeDrift = new TimeSpan(0, 0, 5, 0, 0);
        /// <summary>
        /// Public backing fields for the properties below; GetObjectData and the serialization
        /// constructor go through the properties, which add no checks.
        /// </summary>
        public string _LastPortName = "";
        public short _ReceptionAlarmDelayInMinutes = 5;
        public short _OfflineReceiverAlarmDelayInMinutes = 5;
        public bool _FilterLoggersBySerialNumber = false;
        public bool _AutomaticDownloadOnStartup = true;
        public bool _UseAutoComment = false;
        public int _AutoCommentIndex = 0;
        /// <summary>
        /// These three, like the fixed values above, DataNetNetworksManager and
        /// CoordinatorExtraInfo, are not written by GetObjectData, so a loaded instance holds their
        /// initial values.
        /// </summary>
        public long NumberOfRetries;
        public long NumberOfAckRetries;
        public bool TimeDriftTemporaryFix;
        /// <summary>
        /// Read back from the settings file; OnDeserialization reorders it so rebuilt receiver
        /// entries come first.
        /// </summary>
        public DeviceList<DataNetDevice> DataNetDeviceInfoList = new DeviceList<DataNetDevice>();
        public DataNetNetworksManagerClass DataNetNetworksManager;
        /// <summary>
        /// Supplies the channel, two network ID bytes and lock status to each receiver rebuilt in
        /// OnDeserialization.
        /// </summary>
        public CoordinatorExtraInformation CoordinatorExtraInfo = new CoordinatorExtraInformation();
        /// <summary>
        /// Copied into each coordinator's own _AllowedLoggerList when the device list is rebuilt.
        /// </summary>
        public List<uint> AllowedLoggerList = new List<uint>();
        public List<string> AutoCommentList;
        public List<bool> ProductionAutoCelsiusList;
        #endregion

        #region Properties
        /// <summary>
        /// Plain wrapper over _LastPortName; any string, empty included, is stored as given. The
        /// other wrapped properties below follow the same pattern.
        /// </summary>
        public string LastPortName
        {
            get
            {
                return _LastPortName;
            }
            set
            {
                _LastPortName = value;
            }
        }
        public bool FilterLoggersBySerialNumber
        {
            get
            {
                return _FilterLoggersBySerialNumber;
            }
            set
            {
                _FilterLoggersBySerialNumber = value;
            }
        }
        public short ReceptionAlarmDelayInMinutes
        {
            get
            {
                return _ReceptionAlarmDelayInMinutes;
            }
            set
            {
                _ReceptionAlarmDelayInMinutes = value;
            }
        }
        public short OfflineReceiverAlarmDelayInMinutes
        {
            get
            {
                return _OfflineReceiverAlarmDelayInMinutes;
            }
            set
            {
                _OfflineReceiverAlarmDelayInMinutes = value;
            }
        }
        public bool AutomaticDownloadOnStartup
        {
            get
            {
                return _AutomaticDownloadOnStartup;
            }
            set
            {
                _AutomaticDownloadOnStartup = value;
            }
        }
        /// <summary>
        /// Reports the base settings' validity; this class adds no check of its own.
        /// </summary>
        public bool Valid
        {
            get
            {
                return BaseSettings.Valid;
            }
        }
        public bool UseAutoComment
        {
            get
            {
                return _UseAutoComment;
            }
            set
            {
                _UseAutoComment = value;
            }
        }
        public int AutoCommentIndex
        {
            get
            {
                return _AutoCommentIndex;
            }
            set
            {
                _AutoCommentIndex = value;
            }
        }
        #endregion

        /// <summary>
        /// Each new instance registers SaveSettings and LoadSettings with BaseSettings, ConvertFrom
        /// with Conversion, and GetDeviceNameList with the device manager for both device creation
        /// and destruction, the two flags combined with |. Objects built by the serialization
        /// constructor register nothing.
        /// </summary>
        public SettingsFile()
        {
            if (!Subscribed)
            {
                BaseSettings.SubscribeToSaveSettings(SaveSettings);
                BaseSettings.SubscribeToLoadSettings(LoadSettings);
                Conversion.Subscribe(new ClassConversionDelegate(ConvertFrom));
                DataNetBase.Settings.SettingsFile.DeviceManager.Subscribe(new GetDeviceNameListDelegate(GetDeviceNameList), DeviceManager.SubscriptionType.DeviceCreation | DeviceManager.SubscriptionType.DeviceDestruction);
                Subscribed = true;
            }
        }

        #region Methods
        /// <summary>
        /// Replaces the shared static instance with a fresh one, whose constructor registers its
        /// own handlers, and re-reads BaseSettings; the instance this is called on is left
        /// unchanged.
        /// </summary>
        public void RestoreDefault()
        {
            DataNetAPISettings = new SettingsFile();
            BaseSettings = DataNetBase.Settings.SettingsFile.BaseSettings;
        }
        /// <summary>
        /// Turns automatic download on startup back on before the device list step.
        /// </summary>
        public void Initialize()
        {
            AutomaticDownloadOnStartup = true;
            InitializeDeviceInfoList();
        }
        void InitializeDeviceInfoList()
        {
        }
        /// <summary>
        /// Conversion hook: ignores any source whose base type's full name lacks the text Settings;
        /// otherwise Find receives the static DataNetAPISettings by reference, so it can replace
        /// the shared instance.
        /// </summary>
        public static void ConvertFrom(System.Reflection.FieldInfo SrcField, object Source, ref object Target, Type SourceBaseType, Conversion OnGoingConversion)
        {
            if (!SourceBaseType.FullName.Contains("Settings"))
                return;
            OnGoingConversion.Find<SettingsFile>(SrcField, Source, ref DataNetAPISettings);
        }

        #region Serialization
        /// <summary>
        /// The DaqLink flag picks the file name each time it is read, and FileIO below is created
        /// with the name in effect at each use.
        /// </summary>
        public static string APISettingsFileName => (IsDaqLink ? DataNetBase.Settings.SettingsFile.AllUsersPath + "\\Settings.DaqLinkAPI" : DataNetBase.Settings.SettingsFile.AllUsersPath + "\\Settings.DataNetAPI");
        /// <summary>
        /// The backup path is the current settings path plus .bak, e.g. Settings.DataNetAPI.bak
        /// under AllUsersPath when IsDaqLink is false.
        /// </summary>
        public static string APISettingsFileName_backup => APISettingsFileName + ".bak";
        private static AuxiliaryLibrary.Tools.IO FileIO => new AuxiliaryLibrary.Tools.IO(APISettingsFileName);
        /// <summary>
        /// Reads the values GetObjectData wrote, by the same names; a name that does not match
        /// makes GetValue throw. An exception in the first seven reads is logged and leaves that
        /// field and every later one at its initial value, while the last four have their own try,
        /// so a file without them still keeps the first seven.
        /// </summary>
        public SettingsFile(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                LastPortName = (string)info.GetValue("LastPortName", typeof(string));
                FilterLoggersBySerialNumber = (bool)info.GetValue("FilterLoggersBySerialNumber", typeof(bool));
                AutomaticDownloadOnStartup = (bool)info.GetValue("AutomaticDownloadOnStartup", typeof(bool));
                ReceptionAlarmDelayInMinutes = (short)info.GetValue("ReceptionAlarmDelayInMinutes", typeof(short));
                OfflineReceiverAlarmDelayInMinutes = (short)info.GetValue("OfflineReceiverAlarmDelayInMinutes", typeof(short));
                DataNetDeviceInfoList = (DeviceList<DataNetDevice>)info.GetValue("DataNetDeviceInfoList", typeof(DeviceList<DataNetDevice>));
                AllowedLoggerList = (List<uint>)info.GetValue("AllowedLoggerList", typeof(List<uint>));
                try
                {
                    UseAutoComment = (bool)info.GetValue("UseAutoComment", typeof(bool));
                    AutoCommentIndex = (int)info.GetValue("AutoCommentIndex", typeof(int));
                    AutoCommentList = (List<string>)info.GetValue("AutoCommentList", typeof(List<string>));
                    ProductionAutoCelsiusList = (List<bool>)info.GetValue("ProductionAutoCelsiusList", typeof(List<bool>));
                }
                catch (Exception e)
                {   // trapping only exceptions from those fields.  The other exceptions are caught by the one below
                    GenericDevice.WriteToLog("ERROR DataNetAPI.SettingsFile SettingsFile1 - " + e.Message);
                }
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR DataNetAPI.SettingsFile SettingsFile3 - " + e.Message);
            }
        }
        [OnDeserialized]
        public void OnDeserialized(StreamingContext ctxt)
        {
        }
        /// <summary>
        /// Runs after the whole object graph is rebuilt, so the device entries are complete. Each
        /// entry that is not yet a DataNetReceiverDevice but is a coordinator, a substitute
        /// receiver or has a DeviceType byte of 0 is replaced by a receiver built from it and moved
        /// to position index, which counts up from 0; entries that are already receivers stay where
        /// they are.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
            try
            {
                BaseSettings = DataNetBase.Settings.SettingsFile.BaseSettings;
                if (DataNetDeviceInfoList != null)
                {
                    DataNetReceiverDevice RcvData;
                    int index = 0;
                    // Example: [logger A, coordinator B, logger C]. At j = 1, B is removed and its
                    // receiver inserted at 0, giving [B', A, C]; A shifts to j = 1 but was already
                    // checked, and the count stays 3, so no entry is skipped or seen twice.
                    for(int j = 0; j < DataNetDeviceInfoList.Count; j++)
                    {
                        if(!(DataNetDeviceInfoList[j] is DataNetReceiverDevice))
                        {
                            if(DataNetDeviceInfoList[j].DeviceType == DeviceTypeEnum.ZigBeeCoordinator || DataNetDeviceInfoList[j].DeviceType == DeviceTypeEnum.SubstituteReceiver || (byte)DataNetDeviceInfoList[j].DeviceType == 0)
                            {
                                RcvData = DataNetReceiverDevice.Create(DataNetDeviceInfoList[j]);
                                if (DataNetDeviceInfoList[j].DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
                                    RcvData._AllowedLoggerList = new List<uint>(AllowedLoggerList);
                                if (CoordinatorExtraInfo != null)
                                    RcvData.DataNetNetworkInfo.SetNetworkParameters(CoordinatorExtraInfo.NetworkChannel, CoordinatorExtraInfo._NetworkID[0], CoordinatorExtraInfo._NetworkID[1], CoordinatorExtraInfo.NetworkLockStatus);
                                // Move the receiver in the DeviceList<DataNetDevice> to the beginning
                                DataNetDeviceInfoList.RemoveAt(j);
                                DataNetDeviceInfoList.Insert(index++, RcvData);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A dialog appears only when debug messages are on; the error is logged in every
                // case.
                if (BaseSettings.PrintDEBUGMessages)
                    MessageBox.Show("ERROR DataNetAPISettingsFile OnDeserialization\n" + e.Message, BaseSettings.ProductName);
                GenericDevice.WriteToLog("ERROR DataNetAPI.SettingsFile OnDeserialization - " + e.Message);
            }
        }
        /// <summary>
        /// Writes eleven named values that the serialization constructor must read under the same
        /// names. If one write throws, the later ones are not written and the error is only logged.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("DataNetDeviceInfoList", DataNetDeviceInfoList, typeof(DeviceList<DataNetDevice>));
                info.AddValue("LastPortName", LastPortName, typeof(string));
                info.AddValue("FilterLoggersBySerialNumber", FilterLoggersBySerialNumber, typeof(bool));
                info.AddValue("ReceptionAlarmDelayInMinutes", ReceptionAlarmDelayInMinutes, typeof(short));
                info.AddValue("OfflineReceiverAlarmDelayInMinutes", OfflineReceiverAlarmDelayInMinutes, typeof(short));
                info.AddValue("AutomaticDownloadOnStartup", AutomaticDownloadOnStartup, typeof(bool));
                info.AddValue("UseAutoComment", UseAutoComment, typeof(bool));
                info.AddValue("AutoCommentIndex", AutoCommentIndex, typeof(int));
                info.AddValue("AllowedLoggerList", AllowedLoggerList, typeof(List<uint>));
                info.AddValue("AutoCommentList", AutoCommentList, typeof(List<string>));
                info.AddValue("ProductionAutoCelsiusList", ProductionAutoCelsiusList, typeof(List<bool>));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR DataNetAPI.SettingsFile GetObjectData - " + e.Message);
            }
        }
        /// <summary>
        /// Serializes the shared DataNetAPISettings, whichever instance this is called on.
        /// LoadSettings takes the same lock on the base settings type, so a save cannot interleave
        /// with a load's read and decrypt. Failures go to both logs and are not rethrown.
        /// </summary>
        public void SaveSettings()
        {
            lock (typeof(DataNetBase.Settings.SettingsFile))
            {
                try
                {
                    FileIO.EncryptAndSerialize(DataNetAPISettings);
                }
                catch (Exception e)
                {
                    MicroLabAPI.Devices.MicroXDevice.WriteToLogFile("ERROR DataNetAPI.SettingsFile SaveSettings - " + e.Message);
                    GenericDevice.WriteToLog("ERROR DataNetAPI.SettingsFile SaveSettings - " + e.Message);
                }
            }
        }
        /// <summary>
        /// Order matters: the backup is copied before anything can overwrite the main file, and
        /// only when no backup exists yet, so the first copy made is kept. With no main file,
        /// defaults are restored and saved and nothing is read. Otherwise the file is checked and
        /// decrypted into the shared instance under the lock, then each device's last known
        /// receiver is refreshed. Any failure, an unreadable file included, is only logged, and a
        /// failure before the assignment leaves the previous DataNetAPISettings in place.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                if (!File.Exists(APISettingsFileName_backup) && File.Exists(APISettingsFileName))
                    File.Copy(APISettingsFileName, APISettingsFileName_backup);   // If it doesn't exist create the backup for future use
                if (!File.Exists(APISettingsFileName))    // If it doesn't exist create a fresh file and save it
                {
                    RestoreDefault();
                    // RestoreDefault has already replaced DataNetAPISettings, so SaveSettings
                    // writes the fresh defaults.
                    SaveSettings();
                    return;
                }
                lock (typeof(DataNetBase.Settings.SettingsFile))
                {
                    if (FileIO.Valid)
                    {
                        DataNetAPISettings = FileIO.DecryptAndDeserialize<SettingsFile>();
                        UpdateLastKnowReceivers();
                    }
                    else
                        throw new Exception("Encoutered an error loading " + FileIO.FileName);
                }
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR DataNetAPI.SettingsFile LoadSettings - " + e.Message);
            }
        }
        /// <summary>
        /// Works on the shared instance and does nothing when it is null; otherwise it asks each
        /// device in its list to update its last known receiver.
        /// </summary>
        public void UpdateLastKnowReceivers()
        {
            if (DataNetAPISettings != null)
            {
                foreach (DataNetDevice Info in DataNetAPISettings.DataNetDeviceInfoList)
                {
                    Info.UpdateLastKnowReceiver();
                }
            }
        }
        #endregion

        /// <summary>
        /// Registered with the device manager by the constructor; it returns the four fixed
        /// firmware device names.
        /// </summary>
        public string[] GetDeviceNameList()
        {
            return FirmwareDeviceNames;
        }
        /// <summary>
        /// False when the base settings hold no firmware wrapper; otherwise it is whatever
        /// ContainsList on that wrapper's firmware list reports for the four names.
        /// </summary>
        public bool FirmwareValid => (BaseSettings.FirmwareWrapper != null && BaseSettings.FirmwareWrapper.DeviceFirmwareList.ContainsList(FirmwareDeviceNames));

        #endregion
    }
}
