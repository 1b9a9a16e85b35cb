namespace DataNetAPI
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A repeater whose children are being asked for, and until when its answer is awaited.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class DiscoveredChildInformation
    {
        public ushort NetworkID;
        public DateTime SearchTimeOut;

        public DiscoveredChildInformation(ushort NetworkID, DateTime SearchTimeOut)
        {
            this.NetworkID = NetworkID;
            this.SearchTimeOut = SearchTimeOut;
        }
    }
}
