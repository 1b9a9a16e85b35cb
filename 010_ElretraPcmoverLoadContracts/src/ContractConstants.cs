/*
 * Holds the shared names for the load service contract: its XML namespace, base name and contract
 * name.
 */
namespace Elretra.Pcmover.LoadContracts
{
    public class ContractConstants
    {
        public const string Namespace = "http://elretra.com/services/pcmoverloadcontracts/v2.0016";
        public const string BaseName = "PcmoverLoad";

        public const string LoadContractName = "load";
    }
}
