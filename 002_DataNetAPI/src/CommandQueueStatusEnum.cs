namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// State of one device's command queue, from waiting to be sent to its final outcome.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public enum CommandQueueStatusEnum : byte
    {
        WaitingToBeSent,
        WaitingForACK,
        WaitingForReceivedMessage,
        WaitingForFullAnswer,
        WaitingForLoadDataFile,
        QueueWasSent,
        QueueFailedToBeSent,
        QueueIsEmpty,
        NoMoreRetries,
        AckWasNotReceived
    }
}
