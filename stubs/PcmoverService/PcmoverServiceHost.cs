// Stand-in host of the engine's main service (not in the repository), made like 019's
// DownloadServiceHost from the project's endpoints in 006.
using System;
using Elretra.Discovery.Infrastructure;
using Elretra.Pcmover.Contracts;
using Elretra.PcmoverService.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Pcmover.Service
{
    public class PcmoverServiceHost : LlServiceHostWithDiscovery
    {
        public PcmoverServiceHost(object singletonInstance, LlTraceSource ts, Uri uri) : base(singletonInstance, ts)
        {
            ContractNamespace = PcmoverContractConstants.Namespace;
            if (uri != null)
            {
                LlEndpoint endpoint = PcmoverEndpoint.CreateEndpoint(uri);
                if (endpoint == null)
                {
                    throw new ArgumentException("No Pcmover contract is named by " + uri);
                }
                Endpoints.Add(endpoint);
                return;
            }
            Endpoints.Add(new PcmoverQueryEndpoint());
            Endpoints.Add(new PcmoverMonitorEndpoint());
            Endpoints.Add(new PcmoverControlEndpoint());
        }
    }
}
