// Stand-in for the engine's download service manager, Elretra.Download.Service.DownloadManager
// (the engine is not in the repository). Built into DownloadService.dll with 019's
// DownloadServiceHost (019_ElretraDownloadService/DownloadService.csproj), which it hosts; the
// engine (022) loads it as a plug-in and 031 creates it directly.
using System;
using System.Collections;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using Elretra.Download.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;

namespace Elretra.Download.Service
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DownloadManager : IServiceManager, IDownloadQuery, IDownloadMonitor, IDownloadControl
    {
        private readonly LlTraceSource Ts = new LlTraceSource("DownloadService");
        private readonly DateTime _startTime = DateTime.UtcNow;

        public DownloadManager()
        {
            Ts.InitLoggingFromAppData("Elretra\\PCmover\\DownloadService.log");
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
        /// The download host always serves its three standard endpoints; the address is not used.
        /// </summary>
        public ServiceHost CreateServiceHost(Uri uri)
        {
            return LlServiceHost.CreateHost(() => new DownloadServiceHost(this, Ts), false);
        }

        public void OnStop()
        {
            Ts.TraceInformation("DownloadManager stopping");
        }

        string IDownloadQuery.GetInvokerScheme()
        {
            return InvokerScheme;
        }

        DateTime IDownloadMonitor.GetStartTime()
        {
            return _startTime;
        }

        void IDownloadControl.Shutdown()
        {
            OnStop();
            ExitEvent?.Set();
        }
    }
}
