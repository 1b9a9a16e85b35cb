namespace wclCommon
{
  /// <summary>
  /// This class is an abstract class to be used like a base class for any audio category messages. 
  /// </summary>
  public abstract class wclAudioCategoryMessage : wclMessage
  {
    /// <summary>
    /// Creates and initializes an object of the class.
    /// </summary>
    /// <param name="Id">Message identifier.</param>
    public wclAudioCategoryMessage(byte Id)
      : base(Id, wclMessageCategory.mcAudio)
    {
    }
  }
}
