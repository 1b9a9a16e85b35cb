namespace wclCommon
{
/// <summary>
/// Every code is an int, and WCL_E_SUCCESS (0) is the only value here that means success. Each
/// subsystem owns its own block of codes: a base value plus a small offset, with bases 0x1000 apart
/// starting at 0x00010000. For example, WCL_E_MB_WAIT_TIMEOUT = 0x00012000 + 0x0B = 0x0001200B. A
/// subsystem can therefore be recognised by masking a code with 0xFFFFF000 and comparing the result
/// to its base. WCL_E_BASE and WCL_E_INVALID_ARGUMENT share the value 0x00010000, so a check
/// against the common base also matches that error. New codes in a group must stay below the next
/// base, which means an offset under 0x1000, or they collide with the following subsystem.
/// </summary>
public static class wclErrors
{
    // ----------------------------------------------------------------------
    //  Common errors
    // ----------------------------------------------------------------------
    //
    // No error
    public const int WCL_E_SUCCESS = 0x00;
    // Base
    public const int WCL_E_BASE = 0x00010000;
    // Invalid argument
    public const int WCL_E_INVALID_ARGUMENT = 0x00010000;
    // Out of memory
    public const int WCL_E_OUT_OF_MEMORY = 0x00010001;

    // ----------------------------------------------------------------------
    //  Message router errors
    // ----------------------------------------------------------------------
    //
    // Base
    public const int WCL_E_MR_BASE = 0x00011000;
    // Message router closed
    public const int WCL_E_MR_CLOSED = (WCL_E_MR_BASE + 0x00);
    // Message router alredy opened
    public const int WCL_E_MR_OPENED = (WCL_E_MR_BASE + 0x01);
    // Message router not opened
    public const int WCL_E_MR_NOT_OPENED = (WCL_E_MR_BASE + 0x02);
    // Unable to synchronize the call to the message router
    public const int WCL_E_MR_UNABLE_SYNCHRONIZE = (WCL_E_MR_BASE + 0x03);
    // Unable to user register synchronization object
    public const int WCL_E_MR_UNABLE_REGISTER_SYNC_OBJ = (WCL_E_MR_BASE + 0x04);
    // Unable to create synchronization object
    public const int WCL_E_MR_UNABLE_CREATE_SYNC_OBJ = (WCL_E_MR_BASE + 0x05);
    // Synchronization object not created
    public const int WCL_E_MR_SYNC_OBJ_NOT_CREATED = (WCL_E_MR_BASE + 0x06);
    // Invalid thread
    public const int WCL_E_MR_INVALID_THREAD = (WCL_E_MR_BASE + 0x07);
    // Unable to create termination event
    public const int WCL_E_MR_UNABLE_CREATE_TERM_EVENT = (WCL_E_MR_BASE + 0x08);
    // Invalid message processing method
    public const int WCL_E_MR_INVALID_MESSAGE_PROCESSING_METHOD = (WCL_E_MR_BASE + 0x09);

    // ----------------------------------------------------------------------
    //  Message broker errors
    // ----------------------------------------------------------------------
    //
    // Base
    public const int WCL_E_MB_BASE = 0x00012000;
    // Receiver already subscribed
    public const int WCL_E_MB_RECEIVER_ALREADY_SUBSCRIBED = (WCL_E_MB_BASE + 0x00);
    // Receiver not subscribed
    public const int WCL_E_MB_RECEIVER_NOT_SUBSCRIBED   = (WCL_E_MB_BASE + 0x01);
    // Can not initialize hardware monitoting thread
    public const int WCL_E_MB_CAN_NOT_INIT_HW_THREAD    = (WCL_E_MB_BASE + 0x02);
    // Can not start hardware monitoring thread
    public const int WCL_E_MB_CAN_NOT_START_HW_THREAD   = (WCL_E_MB_BASE + 0x03);
    // Unable to create hardware object
    public const int WCL_E_MB_UNABLE_CREATE_HW_OBJ      = (WCL_E_MB_BASE + 0x04);
    // Unable to register hardware notify
    public const int WCL_E_MB_UNABLE_REGISTER_HW_NOTIFY = (WCL_E_MB_BASE + 0x05);
    // Unable to create mutex object
    public const int WCL_E_MB_UNABLE_CREATE_MUTEX       = (WCL_E_MB_BASE + 0x06);
    // Message broker not created
    public const int WCL_E_MB_NOT_CREATED               = (WCL_E_MB_BASE + 0x07);
    // Message broker reference count error
    public const int WCL_E_MB_REF_COUNT_ERROR           = (WCL_E_MB_BASE + 0x08);
    // Message broker is running
    public const int WCL_E_MB_RUNNING                   = (WCL_E_MB_BASE + 0x09);
    // Invalid synchronization method
    public const int WCL_E_MB_INVALID_SYNC_METHOD       = (WCL_E_MB_BASE + 0x0A);
    // Wait time was interval elapsed
    public const int WCL_E_MB_WAIT_TIMEOUT              = (WCL_E_MB_BASE + 0x0B);
    // Synchronization object returned an unexpected value
    public const int WCL_E_MB_WAIT_FAILED               = (WCL_E_MB_BASE + 0x0C);
    // Message receiver not found
    public const int WCL_E_MB_RECEIVER_NOT_FOUND        = (WCL_E_MB_BASE + 0x0D);

    // ----------------------------------------------------------------------
    //  Windows Runtime (WinRT) errors
    // ----------------------------------------------------------------------
    //
    // Base
    public const int WCL_E_WINRT_BASE                       = 0x00013000;
    // Unable to create mutex
    public const int WCL_E_WINRT_UNABLE_CREATE_MUTEX        = (WCL_E_WINRT_BASE + 0x00);
    // Unable to load WinRT core DLL
    public const int WCL_E_WINRT_UNABLE_LOAD_CORE_DLL       = (WCL_E_WINRT_BASE + 0x01);
    // Unable to load WinRT string DLL
    public const int WCL_E_WINRT_UNABLE_LOAD_STRING_DLL     = (WCL_E_WINRT_BASE + 0x02);
    // Unable to initialize WinRT
    public const int WCL_E_WINRT_INIT_FAILED                = (WCL_E_WINRT_BASE + 0x03);
    // Unable to create WinRT string
    public const int WCL_E_WINRT_UNABLE_CREATE_STRING       = (WCL_E_WINRT_BASE + 0x04);
    // Unable to activate WinRT instance
    public const int WCL_E_WINRT_UNABLE_ACTIVATE_INSTANCE   = (WCL_E_WINRT_BASE + 0x05);
    // Unable to create WinRT interface
    public const int WCL_E_WINRT_UNABLE_CREATE_INTERFACE    = (WCL_E_WINRT_BASE + 0x06);
    // WinRT asynchronous operation failed
    public const int WCL_E_WINRT_ASYNC_OPERATION_FAILED     = (WCL_E_WINRT_BASE + 0x07);
    // WinRT asynchronous operation cancelled
    public const int WCL_E_WINRT_ASYNC_OPERATION_CANCELLED  = (WCL_E_WINRT_BASE + 0x08);
    // WinRT asynchronous operation error
    public const int WCL_E_WINRT_ASYNC_OPERATION_ERROR      = (WCL_E_WINRT_BASE + 0x09);
    // Detach WinRT buffer failed
    public const int WCL_E_WINRT_DETACH_BUFFER_FAILED       = (WCL_E_WINRT_BASE + 0x0A);
    // WinRT asynchronous operation timeout
    public const int WCL_E_WINRT_ASYNC_OPERATION_TIMEOUT    = (WCL_E_WINRT_BASE + 0x0B);

    // ----------------------------------------------------------------------
    //  WinUsb module (WINUSB.DLL) errors
    // ----------------------------------------------------------------------
    //
    // Base
    public const int WCL_E_WINUSB_BASE                      = 0x00014000;
    // Unable to create mutex
    public const int WCL_E_WINUSB_UNABLE_CREATE_MUTEX       = (WCL_E_WINUSB_BASE + 0x00);
    // DLL load error
    public const int WCL_E_WINUSB_UNABLE_LOAD               = (WCL_E_WINUSB_BASE + 0x01);
    // DLL not loaded
    public const int WCL_E_WINUSB_NOT_LOADED                = (WCL_E_WINUSB_BASE + 0x02);
    // Unexpected error
    public const int WCL_E_WINUSB_UNEXPECTED                = (WCL_E_WINUSB_BASE + 0x03);
    // WinUsb module is already opened
    public const int WCL_E_WINUSB_DEVICE_OPENED             = (WCL_E_WINUSB_BASE + 0x04);
    // WinUsb module is closed
    public const int WCL_E_WINUSB_DEVICE_CLOSED             = (WCL_E_WINUSB_BASE + 0x05);
    // WinUsb module is not openen
    public const int WCL_E_WINUSB_DEVICE_NOT_OPENED         = (WCL_E_WINUSB_BASE + 0x06);
    // Unable to open the device
    public const int WCL_E_WINUSB_OPEN_DEVICE_FAILED        = (WCL_E_WINUSB_BASE + 0x07);
    // Can not retrieve device information
    public const int WCL_E_WINUSB_INIT_DEVICE_FAILED        = (WCL_E_WINUSB_BASE + 0x08);
    // Control transfer failure
    public const int WCL_E_WINUSB_CONTROL_TRANSFER_FAILED   = (WCL_E_WINUSB_BASE + 0x09);
    // Read pipe failed error
    public const int WCL_E_WINUSB_READ_PIPE_FAILED          = (WCL_E_WINUSB_BASE + 0x0A);

    // ----------------------------------------------------------------------
    //  PEM module (MSPWRNOT.DLL) errors
    // ----------------------------------------------------------------------
    //
    // Base
    public const int WCL_E_PEM_BASE                         = 0x00015000;
    // Power event notifier already opened
    public const int WCL_E_PEM_OPENED                       = (WCL_E_PEM_BASE + 0x00);
    // Power event notifier closed
    public const int WCL_E_PEM_CLOSED                       = (WCL_E_PEM_BASE + 0x01);
    // Power event notifier feature not supported
    public const int WCL_E_PEM_FEATURE_NOT_SUPPORTED        = (WCL_E_PEM_BASE + 0x02);
    // Power event notifier can not get power status
    public const int WCL_E_PEM_GET_POWER_STATUS_FAILED      = (WCL_E_PEM_BASE + 0x03);
    // Power event notifier can not create initialization event
    public const int WCL_E_PEM_CREATE_INIT_EVENT_FAILED     = (WCL_E_PEM_BASE + 0x04);
    // Power event notifier can not create notifications thread
    public const int WCL_E_PEM_CREATE_WND_THREAD_FAILED     = (WCL_E_PEM_BASE + 0x05);
    // Power event notifier can not create internal window
    public const int WCL_E_PEM_CREATE_WND_FAILED            = (WCL_E_PEM_BASE + 0x06);

    // ----------------------------------------------------------------------
    //  Configuration Manager (SetupAPI) errors
    // ----------------------------------------------------------------------
    //
    // Base
    public const int WCL_E_CFGMGR_BASE      = 0x00016000;
    // Failed to load SetupAPI.DLL
    public const int WCL_E_CFGMGR_LOAD_FAILED = (WCL_E_CFGMGR_BASE + 0x00);

    // ----------------------------------------------------------------------
    //  Locking attribute fetcher (LAF) errors
    // ----------------------------------------------------------------------
    //
    // Base
    public const int WCL_E_LAF_BASE                         = 0x00017000;
    // No supported fetcher found in the system
    public const int WCL_E_LAF_NOT_FOUND                    = WCL_E_LAF_BASE + 0x00;
    // Unable to open registry key
    public const int WCL_E_LAF_OPEN_KEY_FAILED              = WCL_E_LAF_BASE + 0x01;
    // Registry key to fetcher library location not found
    public const int WCL_E_LAF_KEY_NOT_FOUND                = WCL_E_LAF_BASE + 0x02;
    // Unable to load the fetcher library
    public const int WCL_E_LAF_DLL_LOAD_FAILED              = WCL_E_LAF_BASE + 0x03;
    // Function not found in the fetcher library
    public const int WCL_E_LAF_FUNC_NOT_FOUND               = WCL_E_LAF_BASE + 0x04;
    // Unable to acquire cryptography context
    public const int WCL_E_LAF_ACQUIRE_CONTEXT_FAILED       = WCL_E_LAF_BASE + 0x05;
    // Create cryptography hash failed
    public const int WCL_E_LAF_CREATE_HASH_FAILED           = WCL_E_LAF_BASE + 0x06;
    // Crypt hash object failed
    public const int WCL_E_LAF_CRYPT_HASH_FAILED            = WCL_E_LAF_BASE + 0x07;
    // Get crypted password failed
    public const int WCL_E_LAF_GET_CRYPTED_HASH_FAILED      = WCL_E_LAF_BASE + 0x08;
    // Device identity not found
    public const int WCL_E_LAF_IDENTITY_NOT_FOUND           = WCL_E_LAF_BASE + 0x09;
    // Unable to read device identity string
    public const int WCL_E_LAF_IDENTITY_READ_FAILED         = WCL_E_LAF_BASE + 0x0A;
    // Device identity cannot be parsed
    public const int WCL_E_LAF_IDENTITY_INVALID             = WCL_E_LAF_BASE + 0x0B;
    // Device identity empty
    public const int WCL_E_LAF_IDENTITY_EMPTY               = WCL_E_LAF_BASE + 0x0C;
    // Device identity has invalid format
    public const int WCL_E_LAF_IDENTITY_INVALID_FORMAT      = WCL_E_LAF_BASE + 0x0D;
    // Unlock request failed
    public const int WCL_E_LAF_UNLOCK_REQUEST_FAILED        = WCL_E_LAF_BASE + 0x0E;
    // Unable to get unlock request status
    public const int WCL_E_LAF_GET_REQUEST_STATUS_FAILED    = WCL_E_LAF_BASE + 0x0F;
    // Still locked
    public const int WCL_E_LAF_LOCKED                       = WCL_E_LAF_BASE + 0x10;
    // Unlocking facility is not ready
    public const int WCL_E_LAF_UNAVAILABLE                  = WCL_E_LAF_BASE + 0x11;
    // Unknown unlock request status
    public const int WCL_E_LAF_STATUS_UNKNOWN               = WCL_E_LAF_BASE + 0x12;

    // Locking attribute fetcher manager
    // M8.1 LAF manager has already been opened
    public const int WCL_E_LAF_MANAGER_OPENED               = WCL_E_LAF_BASE + 0x13;
    // M8.1 LAF manager is not opened
    public const int WCL_E_LAF_MANAGER_NOT_OPENED           = WCL_E_LAF_BASE + 0x14;
    // M8.1 LAF manager is closed
    public const int WCL_E_LAF_MANAGER_CLOSED               = WCL_E_LAF_BASE + 0x15;
    // M8.1 Unable to create LAF manager init event
    public const int WCL_E_LAF_MANAGER_CREATE_INIT_EVENT_FAILED = WCL_E_LAF_BASE + 0x16;
    // M8.1 Unable to create LAF manager termination event
    public const int WCL_E_LAF_MANAGER_CREATE_TERM_EVENT_FAILED = WCL_E_LAF_BASE + 0x17;
    // M8.1 Failed to start LAF monitoring thread
    public const int WCL_E_LAF_MANAGER_START_THREAD_FAILED  = WCL_E_LAF_BASE + 0x18;
    // M8.1 LAF manager feature not supported
    public const int WCL_E_LAF_MANAGER_FEATURE_NOT_SUPPORTED = WCL_E_LAF_BASE + 0x19;
    // M8.1 Failed to get LAF list
    public const int WCL_E_LAF_MANAGER_GET_LAF_LIST_FAILED  = WCL_E_LAF_BASE + 0x1A;
}

/// <summary>
/// Identifies which subsystem a notification belongs to. The values are fixed explicitly, so
/// reordering the members does not change them. Changing a number changes the meaning of any value
/// already stored or compared as an int.
/// </summary>
public enum wclMessageCategory
{
    /// <summary>
    /// 0 is also the default value of this enum, so an unset category reads as mcAudio.
    /// </summary>
    mcAudio         = 0,
    mcBluetooth     = 1,
    mcConnection    = 2,
    mcPower         = 3,
    mcSerial        = 4,
    mcSystem        = 5,
    mcUsb           = 6,
    mcUser          = 7,
    mcWiFi          = 8,
    /// <summary>
    /// mcWiiRemote is the highest value. Code that sizes arrays or validates ranges by category
    /// must be updated if a member is added after it.
    /// </summary>
    mcWiiRemote     = 9
    }

/// <summary>
/// Handler signature for delivered messages. It takes the message as its only argument and has no
/// sender parameter.
/// </summary>
public delegate void wclMessageEvent(wclMessage Message);

/// <summary>
/// Selects how messages are processed. Only 0 and 1 are defined. Any other value cast into this
/// type is outside the enum, and it is what WCL_E_MR_INVALID_MESSAGE_PROCESSING_METHOD and
/// WCL_E_MB_INVALID_SYNC_METHOD name.
/// </summary>
public enum wclMessageProcessingMethod
{
    /// <summary>
    /// mpAsync is 0 and therefore the default, so a zero-initialised setting selects asynchronous
    /// processing.
    /// </summary>
    mpAsync = 0,
    mpSync  = 1
}

/// <summary>
/// Operating system versions, with explicit values. The Windows members increase with release order
/// (XP 2 through 11 at 8), so "at least this version" checks can compare the numbers. osMacOS sits
/// at 1 and is not part of that sequence. New versions should be appended with the next value to
/// keep the ordering.
/// </summary>
public enum wclOsType
{
    /// <summary>
    /// 0 is both the default and the "not determined" value, so an uninitialised field reads as
    /// osUnknown rather than as a real system.
    /// </summary>
    osUnknown = 0,
    osMacOS   = 1,
    osWinXP   = 2,
    osWinVista = 3,
    osWin7     = 4,
    osWin8     = 5,
    osWin81    = 6,
    osWin10    = 7,
    osWin11    = 8
}

/// <summary>Power state.</summary>

public enum wclPowerState
{
    /// <summary>Power status has changed.</summary>
    psPowerStatusChanged = 0,
    /// <summary>Resume from suspend/hybernate is automatic.</summary>
    psResumeAutomatic = 1,
    /// <summary>Resume from suspend/hybernate.</summary>
    psResume = 2,
    /// <summary>Suspend/hybernate is in progress.</summary>
    psSuspend = 3,
    /// <summary>Unknown state.</summary>
    psUnknown = 4,
}

/// <summary>
/// Raised with the object that reports the change and the new state. psUnknown (4) is a possible
/// value, so handlers should not assume one of the four named transitions.
/// </summary>
public delegate void wclPowerStateChangedEvent(object Sender, wclPowerState State);

/// <summary>
/// Value type, so assigning it copies every field. A default instance has all fields zero or false:
/// ACLineStatus and BatteryChargeStatus hold the enum value 0, the percent and both lifetimes are
/// 0, and saving is off. That zero state cannot be told apart from a real reading of zeros.
/// </summary>
public struct wclPowerStatus
{
	/// <summary>
	/// wclACLineStatus is declared elsewhere in the library.
	/// </summary>
	public wclACLineStatus ACLineStatus;
	/// <summary>
	/// wclBatteryChargeStatus is declared elsewhere in the library.
	/// </summary>
	public wclBatteryChargeStatus BatteryChargeStatus;
	/// <summary>
	/// Stored as a byte, so it can hold 0 to 255. Nothing here limits it to 100, so treat values
	/// above 100 as outside the percentage range.
	/// </summary>
	public byte BatteryLifePercent;
	/// <summary>
	/// A plain bool, so saving mode is either on or off with no "unknown" state in this field.
	/// </summary>
	public bool BatterySavingState;
	/// <summary>
	/// Unsigned, so it is never negative. Any special value meaning "not known" has to be agreed by
	/// the code that fills it.
	/// </summary>
	public uint BatteryLifeTime;
	/// <summary>
	/// Same unsigned range as BatteryLifeTime. Dividing BatteryLifeTime by this gives a fraction
	/// only when this is non-zero, so check it before dividing.
	/// </summary>
	public uint BatteryFullLifeTime;
}


}
