/*
 * Gives the three Pcmover endpoint types a shared base name and net.tcp port, and maps a URI to
 * the matching type through CreateEndpoint. Each subclass constructor runs after this base
 * constructor and sets its own Contract, so a created endpoint carries the base name, the port and
 * one contract.
 */
namespace Elretra.PcmoverService.Infrastructure
{
    using System;

    using Elretra.Tools.Helpers.Wcf;

    /// <summary>
    /// The pcmover endpoint.
    /// </summary>
    public class PcmoverEndpoint : StandardBindingsEndpoint
    {
        #region Public Methods and Operators

        /// <summary>
        /// The create endpoint.
        /// </summary>
        /// <param name="uri">
        /// The uri.
        /// </param>
        /// <returns>
        /// The <see cref="LlEndpoint"/>.
        /// </returns>
        public static LlEndpoint CreateEndpoint(Uri uri)
        {
            LlEndpoint endpoint = null;

            // String switch matching is exact and case-sensitive, so a name such as "Query"
            // matches no case.
            switch (GetContractUriName(uri))
            {
                case "query":
                    endpoint = new PcmoverQueryEndpoint();
                    break;
                case "monitor":
                    endpoint = new PcmoverMonitorEndpoint();
                    break;
                case "control":
                    endpoint = new PcmoverControlEndpoint();
                    break;
            }

            // Endpoint stays null for an unmatched contract name, and null is returned with no URI
            // set.
            if (endpoint != null)
            {
                endpoint.Uri = uri;
            }

            return endpoint;
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializing constructor
        /// </summary>
        protected PcmoverEndpoint()
        {
            this.BaseName = "PcmoverService";

            // Pcmover endpoints use 29719, while download endpoints use 29723 on the same scheme.
            const int PcmoverServicePort = 29719;
            this.SetPort(Uri.UriSchemeNetTcp, PcmoverServicePort);
        }

        #endregion
    }
}
