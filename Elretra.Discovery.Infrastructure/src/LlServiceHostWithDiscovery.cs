using System;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Discovery.Infrastructure
{
    /// <summary>
    /// A host whose endpoints can also be found by WS-Discovery over UDP, scoped by the contract
    /// namespace. Where the runtime cannot do discovery (Mono), the plain endpoints come up alone.
    /// </summary>
    public class LlServiceHostWithDiscovery : LlServiceHost
    {
        public LlServiceHostWithDiscovery(object singletonInstance, LlTraceSource ts) : base(singletonInstance, ts)
        {
        }

        protected override void AddEndpoints()
        {
            base.AddEndpoints();
            if (Type.GetType("Mono.Runtime") != null)
            {
                Ts?.TraceInformation("Discovery is not available on this runtime; endpoints are not discoverable");
                return;
            }
            foreach (ServiceEndpoint endpoint in Description.Endpoints)
            {
                EndpointDiscoveryBehavior discoveryBehavior = new EndpointDiscoveryBehavior();
                if (!string.IsNullOrEmpty(ContractNamespace))
                {
                    discoveryBehavior.Scopes.Add(new Uri(ContractNamespace));
                }
                endpoint.Behaviors.Add(discoveryBehavior);
            }
            Description.Behaviors.Add(new ServiceDiscoveryBehavior());
            AddServiceEndpoint(new UdpDiscoveryEndpoint());
        }
    }
}
