namespace MicroLabAPI.OpCodes.ReturnOpCodeEvent
{
    public delegate void OnOperationCompletedDelegate();

    /// <summary>
    /// An opcode whose completion others can subscribe to (OnOpCodeReturnEvent).
    /// </summary>
    public interface ISubscribableOpCode
    {
        event OnOperationCompletedDelegate OnOpCodeReturnEvent;
    }
}
