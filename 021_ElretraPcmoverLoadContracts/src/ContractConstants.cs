/*
 * Shared string constants for the load service contract; Namespace is the value applied to the
 * ServiceContract attribute on IPcmoverLoad.
 */
namespace Elretra.Pcmover.LoadContracts
{
	public class ContractConstants
	{
		public const string Namespace = "http://contracts.example/services/pcmoverloadcontracts/v2.0008";

		public const string BaseName = "PcmoverLoad";

		public const string LoadContractName = "load";
	}
}
