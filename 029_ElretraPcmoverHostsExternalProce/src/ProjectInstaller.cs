/*
 * Registers the service with Windows at install time, running it under LocalSystem.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Service
{
    [RunInstaller(true)]
    internal class ProjectInstaller : Installer
    {
        private readonly ServiceInstaller service;
        private readonly ServiceProcessInstaller process;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller {Account = ServiceAccount.LocalSystem};
            // This name must match the ServiceName set in the service constructor.
            service = new ServiceInstaller {ServiceName = "PcmoverService"};
            Installers.Add(process);
            Installers.Add(service);
        }
    }
}
