using System;
using System.Collections.Generic;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// One contract of a service, reachable at scheme://HostName:port/BaseName/ContractName for each
    /// of its binding factories, or at Uri when that is set.
    /// </summary>
    public class LlEndpoint
    {
        private readonly List<BindingFactory> _bindingFactories = new List<BindingFactory>();

        /// <summary>
        /// The host part of the addresses built here: this machine's loopback.
        /// </summary>
        public static string HostName { get; set; } = "127.0.0.1";

        public string BaseName { get; set; }

        public ContractInfo Contract { get; set; }

        public Uri Uri { get; set; }

        public IEnumerable<BindingFactory> BindingFactories => _bindingFactories;

        protected void AddBindingFactory(BindingFactory bindingFactory)
        {
            _bindingFactories.Add(bindingFactory);
        }

        public Uri GetUri(BindingFactory bindingFactory)
        {
            if (Uri != null)
            {
                return Uri;
            }
            return new UriBuilder(bindingFactory.Scheme, HostName, bindingFactory.Port, BaseName + "/" + Contract.Name).Uri;
        }

        /// <summary>
        /// The contract name, the last segment of .../BaseName/ContractName; null when the address
        /// has no such segment.
        /// </summary>
        public static string GetContractUriName(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || uri.Segments.Length < 3)
            {
                return null;
            }
            return uri.Segments[uri.Segments.Length - 1].Trim('/');
        }
    }
}
