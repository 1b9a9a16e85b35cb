// Stand-in for the engine's main service manager, Elretra.Pcmover.Service.PcmoverManager (the
// engine is not in the repository). It is the plug-in that PcmoverEngine.exe loads from
// PcmoverService.dll and the service that 031 hosts: it serves the stand-in contracts on the
// project's own endpoints (006) and ends the engine when told to shut down.
using System;
using System.Collections;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Pcmover.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PcmoverManager : IServiceManager, IPcmoverQuery, IPcmoverMonitor, IPcmoverControl
    {
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverService");
        private readonly DateTime _startTime = DateTime.UtcNow;

        public PcmoverManager()
        {
            Ts.InitLoggingFromAppData("Elretra\\PCmover\\PcmoverService.log");
        }

        public string EnabledSettingName { get; set; }

        public string PreviousLogFileSettingName { get; set; }

        public EventWaitHandle ExitEvent { get; set; }

        public WindowsIdentity InvokerIdentity { get; set; }

        public string InvokerScheme { get; set; }

        public IDictionary InvokerEnvironment { get; set; }

        public ServiceHost CreateServiceHost()
        {
            return CreateServiceHost(null);
        }

        /// <summary>
        /// With an address, the host serves the one contract that the address names there;
        /// with null, all three contracts on their standard endpoints.
        /// </summary>
        public ServiceHost CreateServiceHost(Uri uri)
        {
            return LlServiceHost.CreateHost(() => new PcmoverServiceHost(this, Ts, uri), false);
        }

        public void OnStop()
        {
            Ts.TraceInformation("PcmoverManager stopping");
        }

        string IPcmoverQuery.GetInvokerScheme()
        {
            return InvokerScheme;
        }

        DateTime IPcmoverMonitor.GetStartTime()
        {
            return _startTime;
        }

        void IPcmoverControl.Shutdown()
        {
            OnStop();
            ExitEvent?.Set();
        }
    }
}
