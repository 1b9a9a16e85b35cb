/*
 * Defines the shared codes for recording user activity and checking permissions: numbered action
 * codes, privilege codes and application codes. It also declares the delegate types through which
 * other code records an action or asks whether a privilege is held. The enum values are what
 * travel across those delegates, so their numbers matter more than their names. UserGroupStruct
 * bundles a user name, a group name and an active flag into one value.
 */
namespace CFR
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using AuxiliaryLibrary;
	using AuxiliaryLibrary.Tools;
	
	#region enums
	/// <summary>
	/// Browsable(false) hides the type from the designer property grid, and EditorBrowsable(Never)
	/// hides it from IntelliSense in referencing code; neither changes runtime behaviour.
	/// </summary>
	[System.ComponentModel.Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
	public enum						DataBaseActions 
	{ 
		/// <summary>
		/// Values from here to ActionLeaveNetwork are explicit and skip 4, 27 and 30, so code must
		/// not assume the numbers are contiguous or use them directly as array indexes.
		/// </summary>
		ActionAddUser = 1,	
		ActionUpdateGroupPrivileges= 2,	
		ActionChangeUserProperties= 3,		
		ActionLoginSuccessful= 5,			
		ActionLoginFailed= 6,				
		ActionExitingApplication= 7,
		ActionESignature= 8,	
		ActionLoggerSetup= 9,
		ActionLoggerRun= 10,
		ActionLoggerStop= 11,				
		ActionLoggerDownload= 12,	
		ActionSetTempDevices= 13,
		ActionCalibrateDevice= 14,	
		ActionPrintTable= 15,			
		ActionPrintGraph= 16,	
		ActionPrintReport= 17,	
		ActionCrop= 18,
		ActionSaveFile= 19,
		ActionOpenFile= 20,			
		ActionExportToExcel= 21,
		ActionMintenance= 22,
		ActionLogOff= 23,		
		ActionSaveAs=24,
		
		ActionActivateUser=25,
		ActionDeactivateUser=26,

		ActionDatPassAddGroup=28,
		ActionDatPassRemoveGroup=29,
		ActionUpdateEmailSettings=31,
		ActionUpdateStoreDataFolder=32,
		ActionEditCradleMap=33,
		ActionSetActiveCradleRange=34,
		ActionAlarmOn=35,
		ActionAlarmOff=36,
		ActionUpdateAlarmReason=37,
		ActionMoveDataBase=38,
		ActionUpdateSMSSettings=39,

		ActionLockNetwork=40,
		ActionFormNewNetwork=41,

		ActionUpdateFirmware=42,
		ActionDataNetDataFilesPathUpdate = 43,
		ActionDataNetTextFilesPathUpdate = 44,
		ActionLoadWallpaper = 45,
		ActionRemoveDevice = 46,
		ActionChangeLoggerShortRangeRepeaterMode = 47,
		ActionChangedSystemPassword = 48,
		ActionAddContact = 49,
		ActionEditContact = 50,
		ActionRemoveContact = 51,
		ActionAddGroup = 52,
		ActionEditGroup = 53,
		ActionRemoveGroup = 54,
		ActionModifySMSAlarmsNotifications = 55,
		ActionModifyEmailAlarmsNotifications = 56,
		ActionDefinedNewSensor = 57,
		ActionSoftwareAlarmStatusChanged = 58,
		ActionResetAlarm = 59,
		ActionLeaveNetwork = 60,
		/// <summary>
		/// From here on the values are implicit and each follows the previous one: this member is
		/// 61, ActionReportGeneration is 62, and so on up to DEVICE_RESET_ALARM at 103. Inserting,
		/// removing or reordering a member in this run shifts every number after it.
		/// </summary>
		ActionReportProfileModification, 
		ActionReportGeneration, 
		ActionReportReview, 
		ActionReportApproval, 
		ActionDeleteReport,
		ActionRemoveProfileFromProfileManager,
		ActionTurnOffDevice,
		ActionResetDevice,
		ActionCheckForUpdates,
		ActionSofwareOptionsFormModified,
		ActionActivatedModule,
		ActionChangedLanguageSettings,
		ActionBackedUpSystemFiles,
		ActionRestoredSystemFiles,
		ActionChangeDNR900UnitType,
		ActionModifiedBoomerangSetup,
		ActionDisabledSoftwareBoomerangSupport,
		ActionEnabledSoftwareBoomerangSupport,
		ActionSaveCalibrationFile,
		ActionLoadCalibrationFile,
		ActionResetCalibration,
		ActionRestoreFactoryCalibrationDefault,
		ActionUnlockNetwork,
		ActionOpenProjectFile,
		ActionSetupAndRun,
		ActionCancelDownload,
		ActionSystemUpdatedSuccessfully,
		ActionSystemUpdateFailed,
		ActionModuleTrialPeriodStarted,
		ActionEnableSMSNotifications,
		ActionDisableSMSNotifications,
		ActionCancelFirmwareUpdate,
		ActionDeleteProfileFromProfileBrowser,
		ActionPrintMapView,
		ActionLockMapView,
		ActionCallUnit,
		ActionSignalTest,
		ActionStopAll,
		ActionRunAll,
		Config,
		DeviceSetup,
		ResetErrorDevice,
		DEVICE_RESET_ALARM
	}
	/// <summary>
	/// Every privilege value is explicit, so the order in the source carries no meaning; the values
	/// form the groups 4, 5, 25, 100 to 166, and 67 to 68.
	/// </summary>
	[System.ComponentModel.Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
	public enum						DataBasePrivileges 
	{ 
		PrivilegeUserAdmin=4, 
		PrivilegeMaintainLogs=5,

		PrivilegeMoveDatabase = 25,

		// CFR Privileges
		PrivilegeOpenFromTo = 100,
		PrivilegeOpenProjectFile = 101,
		PrivilegeSaveProject = 102,
		PrivilegeSaveProjectAs = 103,
		PrivilegeBackUpSystemFiles = 104,
		PrivilegeRestoreSystemFiles = 105,
		PrivilegePrintMapView = 106,
		PrivilegeExitApp = 107,
		PrivilegeRefreshAllNetworkConnections = 108,
		PrivilegeShowAllNetworkPaths = 109,
		PrivilegeDefinedSensor = 110,
		PrivilegeSwitchSensorViewMode = 111,
		PrivilegeLockMapView = 112,
		PrivilegeUTCTimeZone = 113,
		PrivilegeAlarmNotificationsSetup = 114,
		PrivilegeFirmwareUpdateCenter = 115,
		PrivilegeDetectDevice = 116,
		PrivilegeStopAllDevices = 117,
		PrivilegeRunAllDevices = 118,
		PrivilegeDetectCoolTrak = 119,
		PrivilegeModifyReportProfile = 120, 
		PrivilegeReviewReport = 121, 
		PrivilegeApproveReport = 122, 
		PrivilegeGenerateReport = 123, 
		PrivilegeDeleteReport = 124,
		PrivilegeDeleteProfile = 125,
		PrivilegeExportToExcelCSV = 126,
		PrivilegePrint = 127,
		PrivilegeCopyGraph = 128,
		PrivilegeAnalysisFunctions = 129,
		PrivilegeModifyWallpaper = 130,
		PrivilegeManageContactsGroups = 131,
		PrivilegeToggleSoftwareAlarm = 132,
		PrivilegeChangeSystemPassword = 133,
		PrivilegeChangeLanguageSettings = 134,
		PrivilegeSoftwareRegistration = 135,
		PrivilegeCheckForUpdates = 136,
		PrivilegeOptionsForm = 137,
		PrivilegeLockNetwork = 138,
		PrivilegeFormNewNetwork = 139,
		PrivilegeRefreshNetworkPaths = 140,
		PrivilegeShowNetworksNetwrokPaths = 141,
		
		// Unit Tree Right Click menu commands
		PrivilegeDeviceFilter = 142,
		PrivilegeChangetoSubstituteReceiver = 143,
		PrivilegeChangetoRepeater = 144,
		PrivilegeChangetoReceiver = 145,
		PrivilegeDownload = 146,
		PrivilegeViewOnlineData = 147,
		PrivilegeResetAlarm = 148,
		PrivilegeBeep = 149,
		PrivilegeCalibration = 150,
		PrivilegeFirmwareUpdate = 151,
		PrivilegeLeaveNetwork = 152,
		PrivilegeSetup = 153,
		PrivilegeLoggerAlarmSetup = 154,
		PrivilegeStop = 155,
		PrivilegeCancelDownload = 156,
		PrivilegeRun = 157,
		PrivilegeShowDeviceNetworkPath = 158,
		PrivilegeChangeShortRangeRepeaterMode = 159,
		PrivilegeSignalTest = 160,
		PrivilegeEnableDisableTurnOff = 161,
		PrivilegeRemoveFromMapView = 162,
		PrivilegeTurnOffDevice = 163,
		PrivilegeMultiSetup = 164,
		PrivilegeMultiStop = 165,
		PrivilegeMultiRun = 166,
		
		/// <summary>
		/// These two sit below the 100 range even though they appear last, so a new member added
		/// after them without an explicit value would become 69, not 167.
		/// </summary>
		PrivilegeModifySMSAlarmSettings = 67,
		PrivilegeModifyEmailAlarmSettings = 68
	}
	/// <summary>
	/// Application codes are explicit and skip 4, so the member count does not match the highest
	/// value.
	/// </summary>
	[System.ComponentModel.Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
	public enum						DataBaseApplications
	{
		ApplicationDatPass = 1, 
		ApplicationMicroLab = 2, 
		ApplicationMicroLabPlus = 3, 
		ApplicationMicroLabLite = 5, 
		ApplicationDataNet = 6, 
		ApplicationDataSuite = 7
	}
	#endregion

	#region Delegates
	/// <summary>
	/// Signature for recording one DataBaseActions entry with its reason, logger serial number,
	/// file name and comment; the meaning of the returned bool is set by whatever method is bound
	/// to it.
	/// </summary>
	public delegate bool AddActionToDataBaseDelegate(DataBaseActions DataBaseAction, string Reason, long LoggerSerialNumber, string FileName, string Comment);
	/// <summary>
	/// Signature for a yes/no check against a single DataBasePrivileges value.
	/// </summary>
	public delegate bool UserHasPrivilegeDelegate(DataBasePrivileges DataBasePrivilege);
	public delegate System.Drawing.Icon GetIconDelegate();
	/// <summary>
	/// It has no access modifier, so it and SaveSettingsDelegate are internal to the assembly,
	/// unlike the public delegates above.
	/// </summary>
	delegate void LoadSettingsDelegate();
	delegate void SaveSettingsDelegate();
	/// <summary>
	/// Hidden from the designer and IntelliSense in the same way as the enums.
	/// </summary>
	[System.ComponentModel.Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
	public delegate void			SoftwareTimedOutDelegate(bool TimedOut);	
	#endregion
	#region Public Structure
	/// <summary>
	/// Because this is a struct, assignment copies all three fields, so changing a copy's
	/// UserIsActive leaves the original untouched. A default instance has null names and
	/// UserIsActive set to false.
	/// </summary>
	public struct					UserGroupStruct
	{
		public string				UserName;
		public string				GroupName;
		public bool					UserIsActive;
	};
	#endregion
}
