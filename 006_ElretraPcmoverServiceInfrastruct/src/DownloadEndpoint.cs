namespace Elretra.PcmoverService.Infrastructure
{
    using System;

    using Elretra.Download.Contracts;
    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The download endpoint.
    /// </summary>
    public class DownloadEndpoint : StandardBindingsEndpoint
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadEndpoint"/> class. 
        ///   Initializing constructor
        /// </summary>
        public DownloadEndpoint()
        {
            // Shared service name for all three download endpoints, which differ only by contract
            // role.
            this.BaseName = "LlDownload";

            // Fixed TCP port for the download service; clients and host must agree on it, so
            // changing it breaks existing connections.
            const int LegacyEndPointPort = 29723;
            this.SetPort(Uri.UriSchemeNetTcp, LegacyEndPointPort);
        }

        #endregion
    }
}
