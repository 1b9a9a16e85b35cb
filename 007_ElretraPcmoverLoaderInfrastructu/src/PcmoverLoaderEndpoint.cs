/*
 * Configures one endpoint for the IPcmoverLoad contract: the constructor sets the inherited base
 * name, the contract paired with "load", and a fixed net.tcp port.
 */
using Elretra.Tools.Helpers.Wcf;
using System;

using Elretra.Pcmover.LoadContracts;

namespace Elretra.PcmoverLoader.Infrastructure
{
    public class PcmoverLoaderEndpoint : StandardBindingsEndpoint
    {
        public PcmoverLoaderEndpoint() : base()
        {
            BaseName = "PcmoverLoad";
            Contract = new ContractInfo(typeof(IPcmoverLoad), "load");
            SetPort(System.Uri.UriSchemeNetTcp, 29722);
        }
    }
}
