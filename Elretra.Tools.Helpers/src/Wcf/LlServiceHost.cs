using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// Host of one singleton; derived hosts fill Endpoints, and CreateHost turns them into WCF
    /// endpoints and opens the host.
    /// </summary>
    public class LlServiceHost : ServiceHost
    {
        public LlServiceHost(object singletonInstance, LlTraceSource ts) : base(singletonInstance)
        {
            Ts = ts;
        }

        protected LlTraceSource Ts { get; }

        public List<LlEndpoint> Endpoints { get; } = new List<LlEndpoint>();

        /// <summary>
        /// Namespace of the hosted contracts.
        /// </summary>
        public string ContractNamespace { get; set; }

        /// <summary>
        /// Builds the host, adds its endpoints and opens it. On failure the host is aborted and null
        /// is returned, or the exception is passed on when throwOnError is set.
        /// </summary>
        public static ServiceHost CreateHost(Func<LlServiceHost> createHost, bool throwOnError)
        {
            LlServiceHost host = null;
            try
            {
                host = createHost();
                host.AddEndpoints();
                host.Open();
                return host;
            }
            catch (Exception e)
            {
                host?.Ts?.TraceException(e, "CreateHost");
                host?.Abort();
                if (throwOnError)
                {
                    throw;
                }
                return null;
            }
        }

        /// <summary>
        /// Endpoints on one scheme and port share one binding (a listener cannot be shared by
        /// two), which takes the longest timeouts that they ask for.
        /// </summary>
        protected virtual void AddEndpoints()
        {
            Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
            foreach (LlEndpoint endpoint in Endpoints)
            {
                foreach (BindingFactory bindingFactory in endpoint.BindingFactories)
                {
                    Uri uri = endpoint.GetUri(bindingFactory);
                    string key = uri.Scheme + ":" + uri.Port;
                    if (!bindings.TryGetValue(key, out Binding binding))
                    {
                        binding = bindingFactory.CreateBinding();
                        bindings.Add(key, binding);
                    }
                    if (bindingFactory.SendTimeout > binding.SendTimeout)
                        binding.SendTimeout = bindingFactory.SendTimeout;
                    if (bindingFactory.ReceiveTimeout > binding.ReceiveTimeout)
                        binding.ReceiveTimeout = bindingFactory.ReceiveTimeout;
                    AddServiceEndpoint(endpoint.Contract.ContractType, binding, uri);
                    Ts?.TraceInformation("Endpoint " + uri);
                }
            }
        }
    }
}
