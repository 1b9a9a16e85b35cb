namespace Elretra.Download.Service
{
    using Elretra.PcmoverService.Infrastructure;
    using Elretra.Tools.Helpers;
    using Tools.Helpers.Wcf;

    /// <summary>
    /// Hosts one shared service object passed in by the caller, so every client request reaches the
    /// same instance rather than a new object per call.
    /// </summary>
    public class DownloadServiceHost : LlServiceHost
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadServiceHost"/> class.
        /// </summary>
        /// <param name="singletonInstance">The singleton instance.</param>
        /// <param name="ts">The ts.</param>
        public DownloadServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            // Added after the base constructor has run, so this endpoint joins whatever endpoints
            // the base host sets up.
            Endpoints.Add(new DownloadManagerEndpoint());
        }

        #endregion

    }
}
