/*
 * Acts as a WCF client for the IPcmoverLoad contract, with each public method passing its
 * arguments straight through the channel and returning the service's reply.
 */
using Elretra.Pcmover.LoadContracts;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.PcmoverLoad.Proxies
{
	public class PcmoverLoadClient : ClientBase<IPcmoverLoad>
	{
		/// <summary>
		/// The binding and address must match the service endpoint; a mismatch shows up as a
		/// failure on the first call.
		/// </summary>
		public PcmoverLoadClient(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

        public LoadState GetState ()
        {
            return Channel.GetState();
        }

		public LoadResult Load()
		{
			return Channel.Load();
		}

		public LoadResult LoadFrom(string path)
		{
			return Channel.LoadFrom(path);
		}

		public LoadResult Unload()
		{
			return Channel.Unload();
		}

		public PcmoverMachineInfo GetMachineInfo()
		{
			return Channel.GetMachineInfo();
		}

		public bool UninstallLoader()
		{
			return Channel.UninstallLoader();
		}

		public void SetAnnouncementUri(string announcementUriString)
		{
			Channel.SetAnnouncementUri(announcementUriString);
		}
	}
}
