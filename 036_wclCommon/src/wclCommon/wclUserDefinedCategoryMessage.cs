namespace wclCommon
{
  /// <summary>
  /// This class is an abstract class to be used like a base class for any user defined category messages. 
  /// </summary>
  public abstract class wclUserDefinedCategoryMessage : wclMessage
  {
    /// <summary>
    /// Creates and initializes an object of the class.
    /// </summary>
    /// <param name="Id">Message identifier.</param>
    public wclUserDefinedCategoryMessage(byte Id)
      : base(Id, wclMessageCategory.mcUser)
    {
    }
  }
}
