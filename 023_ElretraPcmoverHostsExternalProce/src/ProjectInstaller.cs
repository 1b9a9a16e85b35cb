/*
 * Registers the service under the name "PcmoverService" set in its constructor, running as
 * LocalSystem; RunInstaller(true) lets the installer tool find this class.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Service
{
	[RunInstaller(true)]
	internal class ProjectInstaller : Installer
	{
		private readonly ServiceProcessInstaller process;
		private readonly ServiceInstaller service;

		public ProjectInstaller()
		{
			process = new ServiceProcessInstaller
			{
				Account = ServiceAccount.LocalSystem
			};
			service = new ServiceInstaller
			{
				ServiceName = "PcmoverService"
			};

			Installers.Add(process);
			Installers.Add(service);
		}
	}
}
