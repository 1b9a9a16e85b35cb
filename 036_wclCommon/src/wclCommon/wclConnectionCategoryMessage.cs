namespace wclCommon
{
  /// <summary>
  /// This class is an abstract class to be used like a base class for any connection category messages. 
  /// </summary>
  public abstract class wclConnectionCategoryMessage : wclMessage
  {
    /// <summary>
    /// Creates and initializes an object of the class.
    /// </summary>
    /// <param name="Id">Message identifier.</param>
    public wclConnectionCategoryMessage(byte Id)
      : base(Id, wclMessageCategory.mcConnection)
    {
    }
  }
}
