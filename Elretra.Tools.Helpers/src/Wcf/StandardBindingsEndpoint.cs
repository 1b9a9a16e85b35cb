using System;
using System.Linq;

namespace Elretra.Tools.Helpers.Wcf
{
    /// <summary>
    /// An endpoint on the standard binding, net.tcp; SetPort gives its port.
    /// </summary>
    public class StandardBindingsEndpoint : LlEndpoint
    {
        public StandardBindingsEndpoint()
        {
            AddBindingFactory(new BindingFactory(Uri.UriSchemeNetTcp, 0));
        }

        public void SetPort(string scheme, int port)
        {
            BindingFactory bindingFactory = BindingFactories.FirstOrDefault(b => b.Scheme == scheme);
            if (bindingFactory == null)
            {
                throw new NotSupportedException("No standard binding for scheme " + scheme);
            }
            bindingFactory.Port = port;
        }
    }
}
