/*
 * Defines a WCF service contract whose operations report a LoadState, return a LoadResult from
 * Load, LoadFrom and Unload, and also return machine information, uninstall the loader and set an
 * announcement URI.
 */
using Elretra.Pcmover.LoadContracts;
using System.ServiceModel;

namespace Elretra.Pcmover.LoadContracts
{
	public enum LoadState
	{
		Unloading,
		Unloaded,
		Loading,
		Loaded
	}

	public enum LoadResult
	{
		Success,
		BadState,
		LaunchError,
		InvalidUri,
		UnexpectedError
	}

	/// <summary>
	/// The contract namespace comes from ContractConstants, so client and service must use the same
	/// value for their messages to match.
	/// </summary>
	[ServiceContract(Namespace = ContractConstants.Namespace)]
	public interface IPcmoverLoad
	{
		[OperationContract]
		LoadState GetState();

		[OperationContract]
		LoadResult Load();

		[OperationContract]
		LoadResult LoadFrom(string path);

		[OperationContract]
		LoadResult Unload();

		[OperationContract]
		PcmoverMachineInfo GetMachineInfo();

		[OperationContract]
		bool UninstallLoader();

		[OperationContract]
		void SetAnnouncementUri(string announcementUriString);
	}
}
