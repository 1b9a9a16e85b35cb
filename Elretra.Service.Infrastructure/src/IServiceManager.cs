using System.Collections;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;

namespace Elretra.Service.Infrastructure
{
    /// <summary>
    /// The class that a service plug-in exports for the engine process: the engine sets the
    /// properties, then calls CreateServiceHost, and OnStop before it closes the host.
    /// </summary>
    public interface IServiceManager
    {
        string EnabledSettingName { get; set; }

        string PreviousLogFileSettingName { get; set; }

        /// <summary>
        /// Set by the manager when its service is done; the engine then closes the hosts and ends.
        /// </summary>
        EventWaitHandle ExitEvent { get; set; }

        WindowsIdentity InvokerIdentity { get; set; }

        string InvokerScheme { get; set; }

        IDictionary InvokerEnvironment { get; set; }

        ServiceHost CreateServiceHost();

        void OnStop();
    }
}
