/*
 * Picks an endpoint type from the contract name in a URI. Three types share the PcmoverService
 * base name and net.tcp port 29719, and each fixes its own contract interface and name.
 * CreateEndpoint picks the type and then stores the given URI on it.
 */
using System;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Pcmover.Contracts;
namespace Elretra.PcmoverService.Infrastructure
{
    public class PcmoverEndpoint: StandardBindingsEndpoint
    {
        public static LlEndpoint CreateEndpoint(Uri uri)
        {
            LlEndpoint newEndPoint = null;
            var contractName = LlEndpoint.GetContractUriName(uri);
            // A null name, or any name other than query, monitor or control, leaves the result
            // null, so callers must check for null.
            if (contractName!=null)
                switch (contractName)
                {
                    case "query":
                        newEndPoint = new PcmoverQueryEndpoint();
                        break;
                    case "monitor":
                        newEndPoint = new PcmoverMonitorEndpoint();
                        break;
                    case "control":
                        newEndPoint = new PcmoverControlEndpoint();
                        break;
                }
            // The URI is assigned only after a match. For example, a URI whose contract name is
            // "monitor" yields a PcmoverMonitorEndpoint holding that URI.
            if (newEndPoint != null)
                newEndPoint.Uri = uri;
            return newEndPoint;
        }

        /// <summary>
        /// Protected, so instances come through subclasses. Each subclass constructor runs after
        /// this one and then sets its contract.
        /// </summary>
        protected PcmoverEndpoint()
        {
            BaseName = "PcmoverService";
            SetPort(Uri.UriSchemeNetTcp, 29719);
        }
    }
    public class PcmoverQueryEndpoint: PcmoverEndpoint
    {
        public PcmoverQueryEndpoint()
        {
            Contract = new ContractInfo(typeof (IPcmoverQuery), "query");
        }
    }
    public class PcmoverMonitorEndpoint: PcmoverEndpoint
    {
        public PcmoverMonitorEndpoint()
        {
            Contract = new ContractInfo(typeof(IPcmoverMonitor), "monitor");
        }
    }
    public class PcmoverControlEndpoint: PcmoverEndpoint
    {
        public PcmoverControlEndpoint()
        {
            Contract = new ContractInfo(typeof(IPcmoverControl), "control");
        }
    }
}
