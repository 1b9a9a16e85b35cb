namespace Elretra.PcmoverService.Infrastructure
{
    using Elretra.Download.Contracts;
    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The download query endpoint.
    /// </summary>
    public class DownloadQueryEndpoint : DownloadEndpoint
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadQueryEndpoint"/> class. Constructor
        /// </summary>
        public DownloadQueryEndpoint()
        {
            // Registers the query contract under the "query" role; the role string must match what
            // clients resolve.
            this.Contract = new ContractInfo(typeof(IDownloadQuery), "query");
        }

        #endregion
    }
}
