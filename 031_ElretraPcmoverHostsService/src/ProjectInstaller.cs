/*
 * Installs the service: installer tools find this class through RunInstaller(true), and its
 * constructor adds a process installer running under LocalSystem and a service installer.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace Elretra.Pcmover.Hosts.Service
{
    #region Classes

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        #region Data

        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        #endregion

        #region Constructors

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            // This name must match the ServiceName set in PcmoverWindowsService so the installed
            // entry starts that service.
            service.ServiceName = "PcmoverService";
            Installers.Add(process);
            Installers.Add(service);
        }

        #endregion
    }

    #endregion
}
