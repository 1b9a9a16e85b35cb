using System;

namespace wclCommon
{
  /// <summary>
  /// This class is an abstract class to be used like a base class for any system category messages. 
  /// </summary>
  public abstract class wclSystemCategoryMessage : wclMessage
  {
    /// <summary>
    /// The wclHardwareChangeMessage identifier.
    /// </summary>
    public const byte WCL_MSG_ID_SYS_HARDWARE_CHANGED = 1;

    /// <summary>
    /// Creates and initializes an object of the class.
    /// </summary>
    /// <param name="Id">Message identifier.</param>
    public wclSystemCategoryMessage(byte Id)
      : base(Id, wclMessageCategory.mcSystem)
    {
    }
  }

  /// <summary>
  /// This class implements a message will informs that a certain device class has been changed in the system (added or removed).
  /// </summary>
  public sealed class wclHardwareChangeMessage : wclSystemCategoryMessage
  {
    /// <summary>
    /// All four fields are readonly and set only in the constructor, so a message never changes
    /// after it is created and can be handed to several receivers.
    /// </summary>
    private readonly Guid FInterfaceClass;
    private readonly Guid FDeviceClass;
    private readonly string FInstance;
    private readonly bool FInserted;

    /// <summary>
    /// Creates and initializes an object of the class.
    /// </summary>
    /// <param name="InterfaceClass">GUID of the interface class.</param>
    /// <param name="DeviceClass">GUID of the device class.</param>
    /// <param name="Instance">Device instance.</param>
    /// <param name="Inserted">true if a new device was inserted, false if it is removed.</param>
    public wclHardwareChangeMessage(Guid InterfaceClass, Guid DeviceClass, string Instance, bool Inserted)
      : base(wclSystemCategoryMessage.WCL_MSG_ID_SYS_HARDWARE_CHANGED)
    {
      // The message identifier is always WCL_MSG_ID_SYS_HARDWARE_CHANGED; the fields only carry
      // which device changed and how.
      FInterfaceClass = InterfaceClass;
      FDeviceClass = DeviceClass;
      // Instance is stored as given; no null or empty check is made, so readers should allow for
      // either.
      FInstance = Instance;
      FInserted = Inserted;
    }

    /// <summary>
    /// GUID of the interface class that has been changed.
    /// </summary>
    public Guid InterfaceClass
    {
      get { return this.FInterfaceClass; }
    }

    /// <summary>
    /// GUID of the device class that has been changed.
    /// </summary>
    public Guid DeviceClass
    {
      get { return this.FDeviceClass; }
    }

    /// <summary>
    /// Instance of the device that has been changed.
    /// </summary>
    public string Instance
    {
      get { return this.FInstance; }
    }

    /// <summary>
    /// true if the device was added, false if it has been removed.
    /// </summary>
    public bool Inserted
    {
      // Inserted distinguishes arrival from removal; both events use the same identifier, so
      // receivers must check this flag.
      get { return this.FInserted; }
    }

  }
}
