namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// State of the list of command queues, as seen by the send timer of the coordinator.
    /// NoMoreCommands (what the queue list answers when nothing is to be sent now) and NoCommands
    /// (what the send timer stops on) are one state.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public enum CommandQueueListStateEnum : byte
    {
        ReadyForBusiness,
        NoCommands,
        NoMoreCommands = NoCommands,
        SendCurrentCommand,
        WaitingForACK,
        WaitingForReceivedMessage,
        WaitingForFullAnswer
    }
}
