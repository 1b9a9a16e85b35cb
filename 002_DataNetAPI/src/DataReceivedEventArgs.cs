using System;
using System.ComponentModel;

namespace DataNetAPI
{
    /// <summary>
    /// Encapsulates the data received for an asynchronous received message.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class DataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the data received.
        /// </summary>
        public byte[] DataReceived;

        /// <summary>
        /// DataReceivedEventArgs constructor.
        /// </summary>
        /// <param name="DataReceived"> byte array </param>
        public DataReceivedEventArgs(byte[] DataReceived)
        {
            // The array reference is stored without copying, so every handler sees the caller's
            // buffer and its later changes; a null argument is stored unchecked.
            this.DataReceived = DataReceived;
        }
    }
}
