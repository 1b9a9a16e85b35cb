/*
 * A WCF client proxy that passes each call straight to the channel that ClientBase opens for the
 * IPcmoverLoad contract and returns the remote result unchanged.
 */
namespace Elretra.PcmoverLoad.Proxies
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using System.ServiceModel;

	using Elretra.Pcmover.LoadContracts;

	public class PcmoverLoadClient : ClientBase<IPcmoverLoad>
	{
		/// <summary>
		/// The endpoint comes only from the binding and address passed here.
		/// </summary>
		public PcmoverLoadClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{

		}

        public DateTime GetStartTime()
		{
			return this.Channel.GetStartTime();
		}

		public LoadState GetState()
		{
            return this.Channel.GetState();
		}

		/// <summary>
		/// The environment dictionary is sent to the service as given.
		/// </summary>
		public LoadResult Load(IDictionary environment)
		{
            return this.Channel.Load(environment);
		}

		public LoadResult LoadFrom(string path, IDictionary environment)
		{
            return this.Channel.LoadFrom(path, environment);
		}

		public LoadResult Unload()
		{
            return this.Channel.Unload();
		}

		public LoaderMachineInfo GetMachineInfo(LoaderMachineInfoFlags flags)
		{
            return this.Channel.GetMachineInfo(flags);
		}

		public bool UninstallLoader()
		{
            return this.Channel.UninstallLoader();
		}

		/// <summary>
		/// The string is sent without being parsed as a Uri here.
		/// </summary>
		public void SetAnnouncementUri(string announcementUriString)
		{
            this.Channel.SetAnnouncementUri(announcementUriString);
		}

	}
}
