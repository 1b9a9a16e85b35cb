/*
 * Hosts a caller-supplied singleton object through a discovery-capable base host with a trace
 * source, then in its constructor sets the contract namespace and adds the load endpoint.
 */
using Elretra.Tools.Helpers;
using Elretra.Discovery.Infrastructure;

using Elretra.Pcmover.LoadContracts;

namespace Elretra.PcmoverLoader.Infrastructure
{
    public class PcmoverLoaderServiceHost : LlServiceHostWithDiscovery
    {
        public PcmoverLoaderServiceHost(object singletonInstance, LlTraceSource ts)
             : base(singletonInstance, ts)
        {
            ContractNamespace = "http://elretra.com/services/pcmoverloadcontracts/v2.0016";
            Endpoints.Add(new PcmoverLoaderEndpoint());
        }
    }
}
