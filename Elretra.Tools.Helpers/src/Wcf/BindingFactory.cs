using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// Makes the binding of one scheme and port, with the timeouts that its endpoint sets.
    /// </summary>
    public class BindingFactory
    {
        public BindingFactory(string scheme, int port)
        {
            Scheme = scheme;
            Port = port;
        }

        public string Scheme { get; }

        public int Port { get; set; }

        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);

        public Binding CreateBinding()
        {
            if (Scheme != Uri.UriSchemeNetTcp)
            {
                throw new NotSupportedException("No standard binding for scheme " + Scheme);
            }
            return new NetTcpBinding { SendTimeout = SendTimeout, ReceiveTimeout = ReceiveTimeout };
        }
    }
}
