namespace Elretra.PcmoverService.Infrastructure
{
    using Elretra.Download.Contracts;
    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The download monitor endpoint.
    /// </summary>
    public class DownloadMonitorEndpoint : DownloadEndpoint
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadMonitorEndpoint"/> class. Constructor
        /// </summary>
        public DownloadMonitorEndpoint()
        {
            // Registers the monitor contract under the "monitor" role; the role string must match
            // what clients resolve.
            this.Contract = new ContractInfo(typeof(IDownloadMonitor), "monitor");
        }

        #endregion
    }
}
