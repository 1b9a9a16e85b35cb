namespace wclCommon
{
  /// <summary>
  /// This class is an abstract class to be used like a base class for any Bluetooth category messages. 
  /// </summary>
  public abstract class wclBluetoothCategoryMessage : wclMessage
  {
    /// <summary>
    /// Creates and initializes an object of the class.
    /// </summary>
    /// <param name="Id">Message identifier.</param>
    public wclBluetoothCategoryMessage(byte Id)
      : base(Id, wclMessageCategory.mcBluetooth)
    {
    }
  }
}
