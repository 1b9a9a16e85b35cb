/*
 * Describes the endpoint for the IPcmoverLoad contract, with base name "PcmoverLoad" and "load"
 * passed alongside the contract type.
 */
using System;
using Elretra.Pcmover.LoadContracts;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.PcmoverLoader.Infrastructure
{
    public class PcmoverLoaderEndpoint : StandardBindingsEndpoint
    {
        public PcmoverLoaderEndpoint()
        {
            BaseName = "PcmoverLoad";
            Contract = new ContractInfo(typeof(IPcmoverLoad), "load");
            // Only the net.tcp scheme gets an explicit port here, 29722.
            SetPort(Uri.UriSchemeNetTcp, 29722);
        }
    }
    
}
