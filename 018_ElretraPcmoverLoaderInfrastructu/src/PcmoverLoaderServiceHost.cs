/*
 * Hosts the given singleton object through the discovery-enabled host base, which also receives
 * the trace source, and sets a versioned contract namespace.
 */
using Elretra.Discovery.Contracts.Service;
using Elretra.Discovery.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Elretra.Pcmover.LoadContracts;

namespace Elretra.PcmoverLoader.Infrastructure
{
    public class PcmoverLoaderServiceHost : LlServiceHostWithDiscovery
    {
        public PcmoverLoaderServiceHost(object singletonInstance, LlTraceSource ts)
            : base(singletonInstance, ts)
        {
            ContractNamespace = "http://contracts.example/services/pcmoverloadcontracts/v2.0008";
            // Adds one loader endpoint to the host's Endpoints collection.
            Endpoints.Add(new PcmoverLoaderEndpoint());
        }
    }
}
