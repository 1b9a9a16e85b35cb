/*
 * Holds the application's persisted settings in one shared instance, BaseSettings, which the
 * static constructor creates and RestoreDefault replaces. LoadSettings has FileIO decrypt the
 * settings file. The deserialization constructor then copies each stored value into BaseSettings,
 * and OnDeserialization fills in missing sensor types and contact IDs. SaveSettings writes
 * BaseSettings back through GetObjectData and then calls the subscribed plugin handlers, which
 * LoadSettings also does after loading. The class also resolves data folders (prompting with
 * dialogs when needed), checks UAC registration and CFR mode from marker files and registry
 * uninstall entries, and raises device connection events.
 */
using AuxiliaryLibrary;
using AuxiliaryLibrary.Security;
using AuxiliaryLibrary.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Principal;
using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Devices;
using DataNetBase.SearchEngine;
using DataNetBase.Sensors;
using SoftwareSpace;
using DataNetBase.Production;
using System.Text;
using LocalizationLibrary;
using Microsoft.Win32;
using SysInfo;

namespace DataNetBase.Settings
{
	[Serializable]
	public sealed class SettingsFile : ISerializable, IDeserializationCallback
	{
        public enum ItemType { File, Folder }

        #region Static Fields

		/// <summary>
		/// Product descriptor taken from the suite; GetString uses it to OEM-ize localized text,
		/// and FirmwareFilePath reads its firmware file name from it.
		/// </summary>
		public readonly SoftwareSpace.Software SoftwareInfo = SoftwarePackage.Get(Convert.ToByte(OEMInfo.Products.DataNetDataReadout));

		/// <summary>
		/// This is per-instance and false at construction, so the private constructor's check
		/// always passes and every instance it builds subscribes its own ConvertFrom. The
		/// deserialization constructor never subscribes.
		/// </summary>
		private readonly bool Subscribed = false;

		public TCPDeviceList TCPToComDeviceList = null;

		public readonly string SPACE = " ";

		public bool ProductionMode = false;

		public bool PrintDEBUGMessages = false;

		public bool SupportMode = false;

        public bool APILogMode = false;

		public bool StrikeLog = false;

		public bool Valid = true;

		public static readonly Object Lock = null;

		/// <summary>
		/// Must stay declared above the static path fields. Static initializers run in text order,
		/// and those paths call AllUsersPath, which reads SoftwarePackage.
		/// </summary>
		public static SoftwareSuite SoftwarePackage = OEMInfo.melvetiaDataSuiteSuite;

		public Software CFR = SoftwarePackage.Get(Convert.ToByte(OEMInfo.Products.CFR));

        public Software CoolTrak = SoftwarePackage.Get(Convert.ToByte(OEMInfo.Products.CoolTrak));

		public bool PromptLocateFolder = false;

		private bool _JalneriaVersion = false;

		private bool _ZallanexVersion = false;

		/// <summary>
		/// Default folders fixed once at type load. The DataFilesFolderPath and
		/// TextDataFilesFolderPath getters fall back to these when their backing field is null.
		/// </summary>
		private static string static__DataNetDataFilesFolderPath = AllUsersPath + "\\Data Files\\";

		private static string static__TextDataFilesFolderPath = AllUsersPath + "\\Text Files\\";

		private string _DataFilesFolderPath = static__DataNetDataFilesFolderPath;

		private string _TextDataFilesFolderPath = static__TextDataFilesFolderPath;

		private string _AlternativDataFilesFolderPath;

		private string _CFRDBPath;

		public const int UniversalSerialNumberLength = 8;

		public bool DisplayedErrorRegardingDataFilesPath = false;

		public bool DisplayedErrorRegardingTextFilesPath = false;

		public bool _showAndroidPromo = true;
		public bool showAndroidPromo
		{
			get { return _showAndroidPromo; }
			set { _showAndroidPromo = value; }
		}

		#endregion Static Fields


		#region Protected Fields

		public static readonly SerialNumberCoordinator SerialNumber = new SerialNumberCoordinator();

		public static bool LabProcessDataFilesSaveEveryMinute = false;

		public static bool LabProcessDisconnectionEmails = false;

		public static bool DisableDataNet = false;

		#endregion Protected Fields


		#region Public Fields

		public bool DatPassInstalled = false;

		/// <summary>
		/// Marker files read by CFRModeRegistered. If debugmodepath exists, CFR mode is off.
		/// Otherwise, if enableCFRpath exists, CFR mode is on.
		/// </summary>
		private string debugmodepath = AllUsersPath + "\\debugmode.dat";

		private string enableCFRpath = AllUsersPath + "\\cifron.dat";



		public bool DataSuiteClosing = false;

		public CFR.AddActionToDataBaseDelegate AddActionToDataBase = null;

		public CFR.UserHasPrivilegeDelegate UserHasPrivilege = null;

		public CFR.GetIconDelegate GetIcon = null;

		public event ScanFor0xEA60Delegate ScanFor0xEA60Event = null;

		public event DeviceConnectionChangeDelegate DeviceDisconnectedEvent = null;

		public event DeviceConnectionChangeDelegate DeviceConnectedEvent = null;

		public string LabProcessInternalVersionString = "";

		/// <summary>
		/// Snapshot of the system time zones taken when the instance is built; later changes to the
		/// system list are not reflected.
		/// </summary>
		public ReadOnlyCollection<TimeZoneInfo> TimeZoneCollection = TimeZoneInfo.GetSystemTimeZones();

		public bool _SaveTextDataFiles = false;

		public string _DateFormat = "dd-MM-yy";

		public string _TimeFormat = "HH:mm:ss";

		public string _DateTimeFormat;

		public bool _IgnoreRegionalSettingsWhenExportingToCSV;

		public bool _CelsiusMode = true;

		public short _DefinedSensorIndexer = 0;

		public bool _DisplayDeviceLabelOnMapView = false;

		public bool _BoomerangEnabled = true;

		public bool _AutoUpdateCurrentlyUnknownDevices = false;

		private int _RunNumber = 0;

		public Autosetup AutosetupCheck = new Autosetup();

		public BoolMethodDelegate PasswordCheck;

		private StringMethodDelegate GetAssemblyVersion;

		private MethodTwoStringParamDelegate OpenRequiresSWUpdateDialogHandler;

		/// <summary>
		/// Bound to the base settings file path at type load; SaveSettings and LoadSettings both go
		/// through it.
		/// </summary>
		private static readonly IO FileIO = new IO(BaseSettingsFileName);

		/// <summary>
		/// The shared settings instance that almost all reads and writes target, including the
		/// deserialization constructor, which fills this object rather than the one being
		/// constructed.
		/// </summary>
		public static SettingsFile BaseSettings;

		public DefinedSensorListClass DefinedSensorList = new DefinedSensorListClass();

		public SList<SensorSettings> SensorSettingsArray = new SList<SensorSettings>();

		public SList<ContactInformation> ContactsInfoList = new SList<ContactInformation>();

		public SList<GroupContactsInformation> GroupContactsInfoList = new SList<GroupContactsInformation>();

		public Search SearchMechanism = new Search();

		public EventInformationList GeneralEventInformationList;

		public EmailProfileInformationManager EmailSettings;

		private TimeSpan _UTCOffset = new TimeSpan(0);

		private string _TimeZoneId = TimeZoneInfo.Local.Id;

		public GSMInformation GSMInfo = new GSMInformation(false, 0, 9600, 300);

		public int DFU_DEVICE_NONE = 0;

		public int DFU_DEVICE_MICROLITE = 1;

		public int DFU_DEVICE_MICROLOG = 2;

		public int DFU_DEVICE_MICROAIR = 3;

		public int updatedDFUDevice = (int)0;


		#endregion Public Fields


		#region Static Properties

		public static string AllUsersPath
		{
			get
			{
				// Per-machine folder built from the shared data path, the OEM name and the
				// product's full name; every marker file, default folder and settings file sits
				// beneath it.
				return Utilities.AllUsersPath + "\\" + SoftwarePackage.OEM.Name + "\\" + SoftwarePackage.Product.FullName;
			}
		}

		public static string BackupDestinationFolder => SoftwarePackage.Product.FullName;

		public static string BaseSettingsFileName => AllUsersPath + "\\Settings.Base";

		/// <summary>
		/// Copy made by LoadSettings only when no backup exists yet, so it keeps the first settings
		/// file that was loaded.
		/// </summary>
		public static string BaseSettingsFileName_backup => AllUsersPath + "\\Settings.Base.bak";

		public static LogFileForm DisconnectionsLogFileForm = null;

		/// <summary>
		/// The static constructor body runs after all static field initializers, so
		/// SoftwarePackage, the default paths, FileIO and DeviceManager already exist when the
		/// first instance's field initializers read them.
		/// </summary>
		static SettingsFile()
		{ BaseSettings = new SettingsFile();
			BaseSettings.PicoLiteEnabled = true;
		
            if (!BaseSettings.PicoLiteEnabled)
				SoftwarePackage.Remove(SoftwarePackage.Get(Convert.ToByte(OEMInfo.Products.MicroLiteUSB)));
		}


        #endregion Static Properties


        #region Non-Static Fields

        /// <summary>
        /// One device registry shared by every instance; DeviceInfoList and
        /// AddDeviceToDeviceInfoList both work on it.
        /// </summary>
        public static DeviceManager DeviceManager = new DeviceManager();
		
		public static CFR.CFRDataBase CFRDB = null;

		#endregion Non-Static Fields


		#region Non-Static Properties

		public bool JalneriaVersion
		{
			get
			{
				return _JalneriaVersion;
			}

			set
			{
				_JalneriaVersion = value;
				// Turning the flag on also sets the static DisableDataNet and enables
				// MicroLiteIEnabled; turning it off leaves both unchanged.
				if(value)
				{
					DisableDataNet = true;
					MicroLiteIEnabled = true;
				}

			}
		}

		public bool ZallanexVersion
		{
			get
			{
				return _ZallanexVersion;
			}

			set
			{
				_ZallanexVersion = value;
				// Turning this on also sets the static DisableDataNet, and SaveTextDataFiles then
				// reports true regardless of its stored value. Turning it off does not clear
				// DisableDataNet.
				if(value)
				{
					DisableDataNet = true;
				}

			}
		}

		public string TimeZoneId
		{
			get
			{
				if(UTC0)
				{
					return _TimeZoneId;
				}
				else
				{
					return TimeZoneInfo.Utc.Id;
				}
			}

			set
			{
				_TimeZoneId = value;
			}
		}

		public TimeSpan UTCOffset
		{
			// Uses the zone's base offset, so daylight saving time is not applied;
			// FindSystemTimeZoneById throws if the stored id is not a zone on this machine.
			get => TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId).BaseUtcOffset;
		}

		public TimeSpan ReportUTCOffset { get; set; }

		public bool UTC0 { get; set; }

		public FirmwareWrapperFile FirmwareWrapper
		{
			get
			{
				// Reloads the wrapper file from disk on every read, so each access reflects the
				// current firmware file.
				ReloadFirmwareWrapper();
				return _FirmwareWrapper;
			}
		}

		public SecurityIdentifier UACRegisteredUser { get; private set; }

		public DeviceManager DeviceInfoList
		{
			get
			{
				return DeviceManager;
			}
		}

		private bool UACUserRegisterable
		{
			get
			{
				// Returns true when no settings file exists yet. Otherwise the current user may
				// register only if they can write to AllUsersPath, where the settings file lives.
				FileInfo sFilePath = new FileInfo(BaseSettingsFileName);
				if(sFilePath.Exists)
				{
					return Privileges.HasWritePermissionOnDir(AllUsersPath);
				}
				else
				{
					return true;
				}
			}
		}

		private FirmwareWrapperFile _FirmwareWrapper;

		public bool VoltageIntoBatterySensor { get; set; }

		public bool SomeGSMDeviceActive
		{
			get
			{
				// True as soon as any TCP-to-COM device is set to keep its connection alive; a
				// null list counts as none.
				if(TCPToComDeviceList != null)
				{
					foreach(TCPToComDevice TcpGSM in TCPToComDeviceList)
					{
						if(TcpGSM.KeepConnectionAlive)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public string CFRDBPath
		{
			get
			{
				return _CFRDBPath;
			}

			set
			{
				_CFRDBPath = value;
			}
		}




		public string AlternativDataFilesFolderPath
		{
			get
			{
				return _AlternativDataFilesFolderPath;
			}
			set
			{
				_AlternativDataFilesFolderPath = value;
			}
		}

		public string DataFilesFolderPath
		{
			get
			{
				// A null path is reset to the default and returned without checking that the
				// folder exists.
				if(_DataFilesFolderPath == null)
				{
					_DataFilesFolderPath = static__DataNetDataFilesFolderPath;
					return _DataFilesFolderPath;
				}

				else
				{
					// Passed by ref, so GetFile can rewrite the stored path with a folder the user
					// picks, or with an empty string.
					return GetFile(ref _DataFilesFolderPath, ItemType.Folder, true, "Data Files Folder Path");
				}

			}

			set
			{
				_DataFilesFolderPath = value;
			}
		}

		public string TextDataFilesFolderPath
		{
			get
			{
				if(_TextDataFilesFolderPath == null)
				{
					_TextDataFilesFolderPath = static__TextDataFilesFolderPath;
					return _TextDataFilesFolderPath;
				}
				else
				{
					return GetFile(ref _TextDataFilesFolderPath, ItemType.Folder, true, "Text Data Files Folder Path");
				}
			}

			set
			{
				_TextDataFilesFolderPath = value;
			}
		}


		public bool SaveTextDataFiles
		{
			get
			{
				// Reads the shared instance's edition flag, not this instance's, so the Zallanex
				// edition forces text files on for every instance.
				if(BaseSettings.ZallanexVersion)
				{
					return true;
				}
				return _SaveTextDataFiles;
			}

			set
			{
				_SaveTextDataFiles = value;
			}
		}

		public string DateFormat
		{
			get
			{
				return _DateFormat;
			}

			set
			{
				_DateFormat = value;
			}
		}

		public string TimeFormat
		{
			get
			{
				return _TimeFormat;
			}

			set
			{
				_TimeFormat = value;
			}
		}

		public string DateTimeFormat
		{
			get
			{
				return _DateTimeFormat;
			}

			set
			{
				_DateTimeFormat = value;
			}
		}

		public bool IgnoreRegionalSettingsWhenExportingToCSV
		{
			get
			{
				return _IgnoreRegionalSettingsWhenExportingToCSV;
			}

			set
			{
				_IgnoreRegionalSettingsWhenExportingToCSV = value;
			}
		}

		public bool CelsiusMode
		{
			get
			{
				return _CelsiusMode;
			}

			set
			{
				_CelsiusMode = value;
			}
		}

		public short DefinedSensorIndexer
		{
			get
			{
				return _DefinedSensorIndexer;
			}

			set
			{
				_DefinedSensorIndexer = value;
			}
		}

		public bool DisplayDeviceLabelOnMapView
		{
			get
			{
				return _DisplayDeviceLabelOnMapView;
			}

			set
			{
				_DisplayDeviceLabelOnMapView = value;
			}
		}

		public bool AutoUpdateCurrentlyUnknownDevices
		{
			get
			{
				return _AutoUpdateCurrentlyUnknownDevices;
			}

			set
			{
				_AutoUpdateCurrentlyUnknownDevices = value;
			}
		}

		public bool BoomerangEnabled
		{
			get
			{
				return _BoomerangEnabled;
			}

			set
			{
				_BoomerangEnabled = value;
			}
		}

        #endregion Non-Static Properties


        #region Non-Static Functions

		public bool CFRModeRegistered
		{
			get
			{
				// Every read queries the registry twice and refreshes DatPassInstalled. The second
				// check is only logged and does not change the result.
				DatPassInstalled = IsApplicationInstalled("DatPass");

				bool ggg = IsFrameworkAppInstalled("DatPass", out string used_cfr_version);

				GenericDevice.WriteToDebugLog("DatPass installed:" + DatPassInstalled.ToString());
				GenericDevice.WriteToDebugLog("DatPass installed2:" + ggg.ToString());

				// Checks in this order: DatPass installed without a CFR module gives false, the
				// debug marker file gives false, the CFR marker file gives true, DatPass not
				// installed gives false, and otherwise the CFR module's Valid flag decides.
				if (DatPassInstalled && CFR == null)
				{
					GeneralLog.Log("CFR false");
					return false;
				}
				
					if (System.IO.File.Exists(debugmodepath))
					{
						return false;
					}
				else
				    {
						if (System.IO.File.Exists(enableCFRpath))
						{
							return true;
						}
						else
						{
							if (!DatPassInstalled)
							{
								return false;
							}
							else
							{
								GeneralLog.Log("CFR.Activated:" + CFR.Activated.ToString());
								return CFR.Valid;
							}
						}
					

					}
			}
		}

		public bool CFRMode
		{
			get
			{
				bool aaa= CFRDB != null;

				GeneralLog.Log("CFRMode cfrb " + aaa.ToString());

				// CFR mode also needs an open CFR database; registration alone is not enough.
				return CFRModeRegistered && CFRDB != null;
			}
		}

		public bool CoolTrakEnabled
		{
			get
			{
				return false;
			}
        }

		public bool SomeModuleRequiresElevatedPermissions
		{
			get
			{
				// If this marker file exists, no module is reported as needing elevation, whatever
				// the modules declare.
				string file = AllUsersPath + "\\noelev.dat";
				if(File.Exists(file))
					return false;
				foreach(Software Module in SoftwarePackage)
				{
					if(Module.Valid && Module.RequiresElevatedPermissions)
						return true;
				}
				return false;
			}
		}

		public string AssemblyVersion
		{
			get
			{
				// Stays null until InitializeDelegate receives an AssemblyVersion handler.
				if(GetAssemblyVersion != null)
					return GetAssemblyVersion();
				return null;
			}
		}

        public string FirmwareFilePath
		{
			get
			{
				// The firmware file is expected next to the running executable.
				return Path.GetDirectoryName(Application.ExecutablePath) + "\\" + SoftwareInfo.FirmwareFileName;
			}
		}

		public bool PicoLiteEnabled { get; set; }

		public bool MicroLiteIEnabled { get; set; }

		public int RunNumber
		{
			get
			{
				return _RunNumber;
			}

			set
			{
				_RunNumber = value;
			}
		}

		public string ProductName => SoftwarePackage.Product.Name;

		public string CompanyName => SoftwarePackage.OEM.Name;

		#endregion Non-Static Functions

		#region Public Constructors



		public void ConvertFrom(FieldInfo SrcField, object Source, ref object Target, Type SourceBaseType, Conversion OnGoingConversion) 
		{ 
			// Only conversions from a type whose full name contains "Settings" are handled.
			// BaseSettings is passed by ref so the conversion's Find can assign a new shared
			// instance.
			if (SourceBaseType.FullName.Contains("Settings"))
			{
				OnGoingConversion.Find<SettingsFile>(SrcField, Source, ref BaseSettings);
			}		
		}

        #endregion


        #region Public Methods




        public void InitializeDelegate(Delegate method, DelegateEnum type)
		{
			// A delegate of the wrong signature throws InvalidCastException here; an enum value
			// with no case is silently ignored.
			switch(type)
			{
				case DelegateEnum.CheckPassword:

					PasswordCheck = (BoolMethodDelegate)method;
				break;

				case DelegateEnum.AssemblyVersion:

					GetAssemblyVersion = (StringMethodDelegate)method;
				break;

				case DelegateEnum.RequiresSWUpdateDialog:
					OpenRequiresSWUpdateDialogHandler = (MethodTwoStringParamDelegate)method;
				break;
			}

		}

		Boolean requiresSWUpdateDialog_OPENED = false;

		public Boolean OpenRequiresSWUpdateDialog(String sn, String requiredSWVersion)
		{
			// Blocks a nested call from opening a second dialog while one is still showing; the
			// nested call just returns false.
			if(!requiresSWUpdateDialog_OPENED)
			{
				requiresSWUpdateDialog_OPENED = true;
				try
				{
					if (OpenRequiresSWUpdateDialogHandler != null)
						return OpenRequiresSWUpdateDialogHandler(sn, requiredSWVersion);
					else
						return false;
				}
				catch
				{
					return false;
				}
				finally
				{
					// Cleared even when the handler throws, so a failed dialog does not block
					// later ones.
					requiresSWUpdateDialog_OPENED = false;
				}
			}
			else
				return false;
		}



		// WindowsIdentity.User is not implemented on Mono: there the user has no SID.
		private static SecurityIdentifier CurrentUser
		{
			get { try { return WindowsIdentity.GetCurrent().User; } catch (NotImplementedException) { return null; } }
		}

		public bool RunUACChecks()
		{
			// The same marker file that turns off elevation requests also skips all UAC user
			// checks.
			string file = AllUsersPath + "\\noelev.dat";
			if(File.Exists(file))
				return true;
			if(Privileges.UACActivated)
			{
				if(UACRegisteredUser == null)
				{
					// First registration when UAC is active. If CurrentUser is null, the
					// registered user stays null and registration is attempted again on the next
					// call.
					if(UACUserRegisterable)
					{
						UACRegisteredUser = CurrentUser;
						return true;
					}
					else
					{
						// The warning text is assembled from localized strings, each after a line
						// break and a tab.
						MessageBox.Show(BaseSettings.GetString("MSG1555") + "\r\n\t" + BaseSettings.GetString("MSG1556") + "\r\n\t" + BaseSettings.GetString("MSG1557") + "\r\n\t" + BaseSettings.GetString("MSG1903"));
						return false;
					}
				}
				else
				{
					// After registration, only the same user or an elevated process passes. A null
					// CurrentUser never equals the stored SID.
					if(UACRegisteredUser.Equals(CurrentUser) || Privileges.ProcessElevated)
						return true;
					else
					{
						MessageBox.Show(BaseSettings.GetString("MSG1558") + "\r\n\t" + BaseSettings.GetString("MSG1556") + "\r\n\t" + BaseSettings.GetString("MSG1557") + "\r\n\t" + BaseSettings.GetString("MSG1903"));
						return false;
					}
				}
			}
			else
			{
				// Without UAC the first caller is registered and every caller passes.
				if(UACRegisteredUser == null)
				{
					UACRegisteredUser = CurrentUser;
					return true;
				}
				else
				{
					return true;
				}
			}
		}

		public void OnDeviceDisconnected(string PortName)
		{
			if(DeviceDisconnectedEvent != null)
				DeviceDisconnectedEvent(PortName);
		}

		public void OnDeviceConnected(string PortName)
		{
			if(DeviceConnectedEvent != null)
				DeviceConnectedEvent(PortName);
		}

		public void FinishedScanningForDataNet()
		{
			// BeginInvoke runs the handlers asynchronously, so the caller does not wait for them.
			if(ScanFor0xEA60Event != null)
				ScanFor0xEA60Event.BeginInvoke(null, null);
		}

		public string GetString(string str)
        {
            // An unknown key comes back unchanged. Otherwise, literal backslash-n and backslash-r
            // sequences in the stored text become real line breaks before OEM substitution.
            var ret = LocalizationStrings.GetString(str);

			if(ret == null)
				return str;
			ret = ret.Replace("\\n", "\n");
			ret = ret.Replace("\\r", "\r");
			SoftwareInfo.OEMizeString(ref ret);
			return ret;
		}

		public string GetFile(ref string FileName, ItemType type, bool Create,string Description)
		{
			try
			{
				if (type == ItemType.File)
				{
					// An existing file is returned as is. A missing or empty name opens a file
					// dialog, and cancelling stores an empty string in the caller's field.
					if (FileName != string.Empty && FileName != null)
					{
						FileInfo file = new FileInfo(FileName);
						if (file.Exists)
							return FileName;
					}

					System.Windows.Forms.OpenFileDialog OpenFile = new System.Windows.Forms.OpenFileDialog();
					OpenFile.Title = Description;
					OpenFile.FileName = FileName;
					if (OpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						FileName = OpenFile.FileName;
					else
						FileName = "";
				}
				else if (type == ItemType.Folder)
				{
					DirectoryInfo Dir = new DirectoryInfo(AllUsersPath);
					// An existing folder is returned unchanged; Dir starts at AllUsersPath but is
					// replaced by the requested path when one is given.
					if (FileName != null && !(FileName == string.Empty))
					{
						Dir = new DirectoryInfo(FileName);
						if (Dir.Exists)
							return FileName;
					}
					if (FileName == null)
						FileName = string.Empty;
					// A null or empty folder path is normalized to an empty string and returned
					// without creating anything or prompting.
					if (FileName == string.Empty)
						return FileName;

					try
					{
						// A missing folder is created first. Only if creation throws does the user
						// get a folder browser starting at the requested path.
						Dir.Create();
					}
					catch (Exception)
					{
						System.Windows.Forms.FolderBrowserDialog OpenFolder = new System.Windows.Forms.FolderBrowserDialog();
						OpenFolder.SelectedPath = Dir.FullName;
						if (OpenFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
							FileName = OpenFolder.SelectedPath + "\\";
						else
							FileName = "";
					}


				}

				return FileName;
			}
			catch (Exception Exc)
			{
				// Any other failure is shown to the user, and the method returns an empty string
				// instead of throwing.
				MessageBox.Show(Exc.Message);
			}

			return string.Empty;
		}

		public System.Globalization.CultureInfo GetLanguage()
		{
			try
			{
				
				return (new System.Globalization.CultureInfo(Properties.Settings.Default.Language));

			}
			catch (Exception)
			{
				// Fallback used when the stored language name is empty or not a valid culture
				// name.
				return (new System.Globalization.CultureInfo((int)System.Globalization.CultureTypes.NeutralCultures));

			}
		}

		public void AddDeviceToDeviceInfoList(GenericDevice NewDeviceInfo)
		{
			DeviceInfoList.AddDevice(NewDeviceInfo);
		}

		public void RestoreDefault()
		{
			// Replaces the shared instance with a fresh one built from defaults. Code still
			// holding the old instance keeps seeing the old values.
			BaseSettings = new SettingsFile();
		}

		public void ReloadFirmwareWrapper()
		{
			lock (FirmwareFilePath)
			{
				_FirmwareWrapper = FirmwareWrapperFile.LoadFirmwareWrapperFile(FirmwareFilePath);
			}
		}

		void InitializeContactsInfoList()
		{

			foreach (ContactInformation ContactInfo in ContactsInfoList)
			{
				// IDs below 1 mark contacts that have none yet; they get a new one, so repeated
				// calls leave existing IDs unchanged.
				if (ContactInfo.ContactID < 1)
					ContactInfo.GenerateNewID();
			}
		}

		void InitializeGroupContactsInfoList()
		{

			foreach (GroupContactsInformation GroupContactsInfo in GroupContactsInfoList)
			{

				if (GroupContactsInfo.ContactID < 1)
				{
					GroupContactsInfo.GenerateNewID();
				}
			}
		}

		public SList<BaseContactInformation> GetRealContactList(SList<BaseContactInformation> ContactInfoList)
		{
			try
			{

				if (ContactInfoList != null)
				{
					// Maps each entry to the instance with the same ContactID in the shared lists.
					// Entries with no match are dropped, so the result can be shorter than the
					// input.
					SList<BaseContactInformation> RealContactInfoList = new SList<BaseContactInformation>();
					foreach (BaseContactInformation BaseContactInfo in ContactInfoList)
					{
						BaseContactInformation RealContactInfo;
						// Anything that is not a single contact is looked up among the group
						// contacts.
						if (BaseContactInfo is ContactInformation)
							RealContactInfo = BaseSettings.ContactsInfoList.Find(tempContactInfo => tempContactInfo.ContactID == BaseContactInfo.ContactID);
						else
							RealContactInfo = BaseSettings.GroupContactsInfoList.Find(tempContactInfo => tempContactInfo.ContactID == BaseContactInfo.ContactID);

						if (RealContactInfo != null)
							RealContactInfoList.Add(RealContactInfo);
					}
					return RealContactInfoList;
				}
			}
			catch (Exception exc)
			{
				GenericDevice.WriteToLog("ERROR DataNetBase.Settings.SettingsFile GetRealContactList\n" + exc.Message);
			}
			// Returned for a null input list and after an exception, which is logged; callers must
			// handle null.
			return null;
		}

		#endregion Public Methods

		#region Private Constructors



		private SettingsFile()
		{
			IgnoreRegionalSettingsWhenExportingToCSV = false;

            // Builds the combined format from the default date and time formats, for example
            // "dd-MM-yy HH:mm:ss".
            SetDateTimeFormat();

			if(!Subscribed)
			{
				Conversion.Subscribe(new ClassConversionDelegate(ConvertFrom));
				Subscribed = true;
			}
		}

		#endregion Private Constructors

		#region Non Static Function

		/// <summary>
		/// Pads sensor settings to the system sensor count before the defined sensors are indexed,
		/// then assigns missing contact IDs and rebuilds email profiles from the product's default
		/// accounts.
		/// </summary>
		public void Initialize()
		{
			InitializeSensorSettingsArray();
			InitializeDefinedSensorList();
			InitializeContactsInfoList();
			InitializeGroupContactsInfoList();
			// Replaces any existing email profiles with a fresh manager that holds only the
			// default accounts.
			EmailSettings = new EmailProfileInformationManager();
			foreach (SMTPSettings settings in SoftwareInfo.DefaultEmailAccounts)
			{
				var info = new EmailProfileInformation(settings);
				EmailSettings.Add(info);
			}

			DatPassInstalled = IsApplicationInstalled("DatPass");
			var ggg = IsFrameworkAppInstalled("DatPass", out string cfr_version);

			GenericDevice.WriteToDebugLog("DatPass installed:" + DatPassInstalled.ToString());
			GenericDevice.WriteToDebugLog("DatPass installed2:" + ggg.ToString());

			GeneralLog.Log("DatPass  :" + DatPassInstalled.ToString()  + "  DatPass 2:"+ ggg.ToString());

		}

		private void SetDateTimeFormat()
		{
			// With the defaults "dd-MM-yy" and "HH:mm:ss" this gives "dd-MM-yy HH:mm:ss", joined
			// by one space.
			DateTimeFormat = DateFormat + " " + TimeFormat;
		}

		private void InitializeSensorSettingsArray()
		{
			// Adds settings only for system sensors beyond the current count, so settings already
			// loaded are kept and the array ends up at least as long as the system list.
			for(int i = SensorSettingsArray.Count; i < SensorInformation.SystemSensorInfoList.Count; i++)
			{
				SensorSettingsArray.Add(new SensorSettings(SensorInformation.SystemSensorInfoList[i]));
			}

			for(int i = 0; i < SensorInformation.SystemSensorInfoList.Count; i++)
			{
				// Turns a decimal-place count into a numeric format string, for example 2 gives
				// "f2".
				SensorInformation.SystemSensorInfoList[i].FormatString = "f" + SensorSettingsArray[i].DecimalPlaces;
			}
		}

		public void InitializeDefinedSensorList()
		{
			for(int i = 0; i < DefinedSensorList.Count; i++)
			{
				DefinedSensorList[i].FormatString = "f" + DefinedSensorList[i].NumberOfDecimalPlaces;
				// Index 0 means unassigned. Each such sensor takes the next value of the shared
				// counter, so with the counter at 5, two new sensors get 6 and 7.
				if(DefinedSensorList[i].Index == 0)
					DefinedSensorList[i].Index = ++BaseSettings.DefinedSensorIndexer;
			}
			// Publishes this list as the global defined-sensor list, so sensor lookups see the
			// indices just assigned.
			SensorInformation.DefinedSensorList = DefinedSensorList;
		}

        #endregion

		#region Constructors

		public SettingsFile(
			SerializationInfo info,
			StreamingContext ctxt)
		{
			try
			{
				// Every value goes into the shared BaseSettings. A missing key in this first block
				// throws to the outer catch, which logs the error and skips all later keys.
				BaseSettings.SensorSettingsArray = (SList<SensorSettings>)info.GetValue("SensorSettingsArray", typeof(SList<SensorSettings>));
				BaseSettings.TCPToComDeviceList = (TCPDeviceList)info.GetValue("TCPToComDeviceList", typeof(TCPDeviceList));
				BaseSettings.SaveTextDataFiles = (bool)info.GetValue("SaveTextDataFiles", typeof(bool));
				BaseSettings.DateFormat = (string)info.GetValue("DateFormat", typeof(string));
				BaseSettings.TimeFormat = (string)info.GetValue("TimeFormat", typeof(string));
				BaseSettings.DateTimeFormat = (string)info.GetValue("DateTimeFormat", typeof(string));
				BaseSettings.IgnoreRegionalSettingsWhenExportingToCSV = (bool)info.GetValue("IgnoreRegionalSettingsWhenExportingToCSV", typeof(bool));
				BaseSettings.CelsiusMode = (bool)info.GetValue("CelsiusMode", typeof(bool));
				BaseSettings.DefinedSensorIndexer = (short)info.GetValue("DefinedSensorIndexer", typeof(short));
				BaseSettings.DisplayDeviceLabelOnMapView = (bool)info.GetValue("DisplayDeviceLabelOnMapView", typeof(bool));
				BaseSettings.AutoUpdateCurrentlyUnknownDevices = (bool)info.GetValue("AutoUpdateCurrentlyUnknownDevices", typeof(bool));
				BaseSettings.ContactsInfoList = (SList<ContactInformation>)info.GetValue("ContactsInfoList", typeof(SList<ContactInformation>));
				BaseSettings.GroupContactsInfoList = (SList<GroupContactsInformation>)info.GetValue("GroupContactsInfoList", typeof(SList<GroupContactsInformation>));
				BaseSettings.DefinedSensorList = (DefinedSensorListClass)info.GetValue("DefinedSensorList", typeof(DefinedSensorListClass));
				BaseSettings.GSMInfo = (GSMInformation)info.GetValue("GSMInfo", typeof(GSMInformation));
				try
				{
					// Kept in its own try because GetObjectData omits this key when no user was
					// registered.
					BaseSettings.UACRegisteredUser = new SecurityIdentifier((string)info.GetValue("UACRegisteredUser", typeof(string)));
				}
				catch (Exception)
				{ }

				
				// Values in this group may be missing from the file. The first missing key stops
				// the rest of the group without affecting the values already read.
				try
				{
					BaseSettings.RunNumber = (int)info.GetValue("RunNumber", typeof(int));
					// Keeps the manager that existed before loading when the file stores null for
					// the email settings.
					var singleton = BaseSettings.EmailSettings;
					BaseSettings.EmailSettings = (EmailProfileInformationManager)info.GetValue("EmailSettings", typeof(EmailProfileInformationManager));
					if(BaseSettings.EmailSettings == null)
						BaseSettings.EmailSettings = singleton;
					BaseSettings.BoomerangEnabled = (bool)info.GetValue("BoomerangEnabled", typeof(bool));
					BaseSettings.TimeZoneId = (string)info.GetValue("TimeZoneId", typeof(string));
					BaseSettings.DataFilesFolderPath = (string)info.GetValue("DataFilesFolderPath", typeof(string));
				}
				catch (Exception exc)
				{
					Console.Write(exc.Message);
				}


				try
				{
					BaseSettings.TextDataFilesFolderPath = (string)info.GetValue("TextDataFilesFolderPath", typeof(string));
				}
				catch (Exception exc)
				{
					Console.Write(exc.Message);
				}

				// Read outside any inner try, so if the key is missing the outer catch logs it;
				// everything read above it stays applied.
				BaseSettings.showAndroidPromo = (bool)info.GetValue("ShowAndroidPromo", typeof(bool));
			}
			catch (Exception exc)
			{
				GenericDevice.WriteToLog("ERROR DataNetBase.Settings.SettingsFile Deserialization constructor SettingsFile\n" + exc.Message);
			}
		}

		#endregion

		#region Implements

		#region Interface ISerializable

		public void OnDeserialization(
			object sender)
		{
			int Count = 0;
			// A sensor stored without a type takes the type of the system sensor at the same
			// position; this assumes the array is no longer than the system list.
			foreach(SensorSettings SensorSet in BaseSettings.SensorSettingsArray)
			{
				if(SensorSet.SensorType == SensorTypeEnum.None)
					SensorSet.SensorType = SensorInformation.SystemSensorInfoList[Count].SensorType;
				Count++;
			}

			SetDateTimeFormat();

			if(PromptLocateFolder)
			{
				// Reading DataFilesFolderPath can itself create the folder or open a folder
				// dialog; the folder is then created if it still does not exist.
				DirectoryInfo Dir = new DirectoryInfo(DataFilesFolderPath);
				if(!Dir.Exists)
				{
					Dir.Create();
				}
			}

			InitializeContactsInfoList();
			InitializeGroupContactsInfoList();
		}

		/* Interfaces.ISerializable */

		public void GetObjectData(
			SerializationInfo info,
			StreamingContext ctxt)
		{
			try
			{
				// Written from this instance; SaveSettings passes BaseSettings, so the shared
				// values are what reach the file.
				info.AddValue("SensorSettingsArray", SensorSettingsArray, typeof(SList<SensorSettings>));

				info.AddValue("TCPToComDeviceList", TCPToComDeviceList, typeof(TCPDeviceList));

				info.AddValue("SaveTextDataFiles", SaveTextDataFiles, typeof(bool));

				info.AddValue("DateFormat", DateFormat, typeof(string));

				info.AddValue("TimeFormat", TimeFormat, typeof(string));

				info.AddValue("DateTimeFormat", DateTimeFormat, typeof(string));

				info.AddValue("IgnoreRegionalSettingsWhenExportingToCSV", IgnoreRegionalSettingsWhenExportingToCSV, typeof(bool));

				info.AddValue("CelsiusMode", CelsiusMode, typeof(bool));

				info.AddValue("DefinedSensorIndexer", DefinedSensorIndexer, typeof(short));

				info.AddValue("DisplayDeviceLabelOnMapView", DisplayDeviceLabelOnMapView, typeof(bool));

				info.AddValue("AutoUpdateCurrentlyUnknownDevices", AutoUpdateCurrentlyUnknownDevices, typeof(bool));

				info.AddValue("RunNumber", RunNumber, typeof(int));

				info.AddValue("ContactsInfoList", ContactsInfoList, typeof(SList<ContactInformation>));

				info.AddValue("GroupContactsInfoList", GroupContactsInfoList, typeof(SList<GroupContactsInformation>));

				info.AddValue("DefinedSensorList", DefinedSensorList, typeof(DefinedSensorListClass));

				info.AddValue("GSMInfo", GSMInfo, typeof(GSMInformation));

				// Written only when a user is registered; the deserialization constructor
				// tolerates the missing key.
				if(UACRegisteredUser!=null)
					info.AddValue("UACRegisteredUser", UACRegisteredUser.Value, typeof(string));

				info.AddValue("EmailSettings", EmailSettings, typeof(EmailProfileInformationManager));

				info.AddValue("BoomerangEnabled", BoomerangEnabled, typeof(bool));

				// Stores the raw field rather than the TimeZoneId getter, so the saved zone does
				// not depend on UTC0.
				info.AddValue("TimeZoneId", _TimeZoneId, typeof(string));

				// Goes through the getter, which passes the path to GetFile, so saving can create
				// the folder or show a folder dialog.
				info.AddValue("DataFilesFolderPath", DataFilesFolderPath, typeof(string));

				info.AddValue("TextDataFilesFolderPath", TextDataFilesFolderPath, typeof(string));

				info.AddValue("ShowAndroidPromo", showAndroidPromo, typeof(bool));
			}
			catch (Exception exc)
			{
				GenericDevice.WriteToLog("ERROR DataNetBase.Settings.SettingsFile GetObjectData\n" + exc.Message);

			}
		}

		#endregion Interface ISerializable

		#endregion Implements
		#region Plugin Methods

		public enum DelegateEnum
		{
			CheckPassword,AssemblyVersion, RequiresSWUpdateDialog
		}

		public event SaveSettingsDelegate SaveSettingsEvent;

		public event LoadSettingsDelegate LoadSettingsEvent;

		public void SubscribeToSaveSettings(SaveSettingsDelegate SaveSettings)
		{
			// Each call adds another handler; subscribing the same delegate twice makes it run
			// twice per save.
			SaveSettingsEvent += SaveSettings.Invoke;
		}

		public void SubscribeToLoadSettings(LoadSettingsDelegate LoadSettings)
		{
			LoadSettingsEvent += LoadSettings.Invoke;
		}

		public void SaveSettings()
		{
			WriteToDisconnectionsLog("BaseSettingsFile SaveSettings");

			// Saving and loading lock on the same type object, so they never run at the same time.
			lock (typeof(SettingsFile))
			{
				try
				{
					FileIO.EncryptAndSerialize(BaseSettings);

					// Handlers run one by one after the file is written. With no subscriber the
					// event is null; the resulting exception is logged by the catch and the file
					// stays written.
					foreach(SaveSettingsDelegate SaveSettingsPointer in SaveSettingsEvent.GetInvocationList())
						SaveSettingsPointer();
				}
				catch (Exception exc)
				{
					GenericDevice.WriteToLog("ERROR BaseSettingsFile DataNetBase.Settings.SettingsFile SaveSettings\n" + exc.Message);
					WriteToDisconnectionsLog("ERROR BaseSettingsFile DataNetBase.Settings.SettingsFile SaveSettings\n" + exc.Message);
				}
			}
		}

		public void LoadSettings()
		{
			try
			{
				// Creates the backup only once. If the settings file does not exist, the copy
				// throws and the catch logs the error, so nothing is loaded.
				if (!File.Exists(BaseSettingsFileName_backup))
				{
					File.Copy(BaseSettingsFileName, BaseSettingsFileName_backup);
				}

				lock (typeof(SettingsFile))
				{
					// The returned object is not used; loading works because the deserialization
					// constructor writes into BaseSettings.
					FileIO.DecryptAndDeserialize<SettingsFile>();

					
					// Counts program runs: each successful load increases the stored run number by
					// one, and the next save persists it.
					BaseSettings.RunNumber++;
				}

				// Called outside the lock, after the shared values are in place; with no
				// subscriber the null event throws and is logged.
				foreach (LoadSettingsDelegate LoadSettingsPointer in LoadSettingsEvent.GetInvocationList())
					LoadSettingsPointer();
			}
			catch (Exception exc)
			{
				GenericDevice.WriteToLog("ERROR DataNetBase.Settings.SettingsFile LoadSettings\n" + exc.Message);
			}
		}

		#endregion Plugin Methods

		public static void WriteToDisconnectionsLog(string str)
        {
			

			// Logging happens only in debug-message mode; the log form is created on first use and
			// saved after every entry.
			if(BaseSettings.PrintDEBUGMessages)
            {
				if (DisconnectionsLogFileForm == null)
					DisconnectionsLogFileForm = new LogFileForm("DisconnectionsLog", true);
				DisconnectionsLogFileForm.SetInfoText(str);
                DisconnectionsLogFileForm.SaveLogArray(true);
            }
            		
        }

		public bool IsApplicationInstalled(string appName)
		{
			string[] uninstallKeys = new string[]
			{
		   @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
			   @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
			};

			foreach (var key in uninstallKeys)
			{
				using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(key))
				{
					if (rootKey != null)
					{
						foreach (string subKeyName in rootKey.GetSubKeyNames())
						{
							using (RegistryKey subKey = rootKey.OpenSubKey(subKeyName))
							{
								var displayName = subKey?.GetValue("DisplayName") as string;
								// Matches any uninstall entry whose display name contains the
								// given name, using a case-sensitive substring test.
								if (!string.IsNullOrEmpty(displayName) && displayName.Contains(appName))
								{
									return true; // מצאנו התאמה
								}
							}
						}
					}
				}
			}

			return false;
		}

		public static bool IsFrameworkAppInstalled(string appName, out string version)
		{
			version = null;
			// Empty or blank names are rejected before any registry key is opened.
			if (string.IsNullOrWhiteSpace(appName)) return false;

			// נעדיף 64-bit קודם, ואז Wow6432Node, ול-HKCU אם צריך
			var probes = new[]
			{
		new { Hive = RegistryHive.LocalMachine, View = RegistryView.Registry64 },
		new { Hive = RegistryHive.LocalMachine, View = RegistryView.Registry32 },
		new { Hive = RegistryHive.CurrentUser,  View = RegistryView.Registry64 },
		new { Hive = RegistryHive.CurrentUser,  View = RegistryView.Registry32 },
	};

			// Stops at the first probe that finds a match, so the returned version comes from the
			// first matching hive and view.
			foreach (var p in probes)
			{
				if (TryFindInUninstall(p.Hive, p.View, appName, out version))
					return true;
			}

			return false;
		}

		private static bool TryFindInUninstall(RegistryHive hive, RegistryView view, string appName, out string version)
		{
			version = null;

			// חשוב לזכור לבצע Dispose גם לבסיסים
			RegistryKey baseKey = null;
			RegistryKey uninstall = null;

			try
			{
				baseKey = RegistryKey.OpenBaseKey(hive, view);
				uninstall = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
				// Returns false when this hive and view have no uninstall key, letting the caller
				// try the next probe.
				if (uninstall == null) return false;

				foreach (var subName in uninstall.GetSubKeyNames())
				{
					using (var subKey = uninstall.OpenSubKey(subName))
					{
						if (subKey == null) continue;

						// סינון רעשים
						var systemComponent = subKey.GetValue("SystemComponent");
						// Skips entries that are marked as system components.
						if (systemComponent is int sc && sc == 1) continue;

						var releaseType = subKey.GetValue("ReleaseType") as string; // "Update", "Hotfix", ...
						// Skips entries whose release type is "Update", compared without regard to
						// case.
						if (!string.IsNullOrEmpty(releaseType) &&
							string.Equals(releaseType, "Update", StringComparison.OrdinalIgnoreCase))
							continue;

						// קריאת שם להצגה
						var displayName = subKey.GetValue("DisplayName") as string
										  ?? subKey.GetValue("QuietDisplayName") as string;
						// Entries with no display name or quiet display name are skipped.
						if (string.IsNullOrWhiteSpace(displayName)) continue;

						// התאמת שם (כולל סובסטרינג; אם DatPass הוא שם מלא, זה יחזור מיידית)
						if (displayName.IndexOf(appName, StringComparison.OrdinalIgnoreCase) < 0)
							continue;

						// The version can be null even when a match is found, since the
						// DisplayVersion value may be absent.
						version = subKey.GetValue("DisplayVersion") as string;
						return true;
					}
				}

				return false;
			}
			finally
			{
				// Runs on every exit path, including the early returns inside the loop.
				uninstall?.Dispose();
				baseKey?.Dispose();
			}
		}
	}
}
