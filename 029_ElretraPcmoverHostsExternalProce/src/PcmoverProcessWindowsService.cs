/*
 * Runs as a Windows service that keeps a WCF host created by PcmoverLoadManager, creating it on
 * start and closing it on stop. A path given as the first command-line or start argument is passed
 * to the manager, and start arguments override command-line ones. The manager reports back through
 * IServiceNotify, and a loader uninstall stops the service.
 */
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Service
{
    internal class PcmoverProcessWindowsService : ServiceBase, IServiceNotify
    {
        private readonly PcmoverLoadManager _pcmoverLoadManager;

        private System.ServiceModel.ServiceHost _pcmoverLoaderHost;

        public static void Main(string[] args)
        {
            // Run as windows service
            System.Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Run(new PcmoverProcessWindowsService(args));
        }

        public PcmoverProcessWindowsService(string[] args)
        {
            ServiceName = "PcmoverService";
            _pcmoverLoadManager = new PcmoverLoadManager(this);

            if (args.Length > 0)
            {
                _pcmoverLoadManager.Path = args[0];
            }
        }

        protected override void OnStart(string[] args)
        {
            if (args.Length > 0)
            {
                _pcmoverLoadManager.Path = args[0];
            }

            _pcmoverLoaderHost = _pcmoverLoadManager.CreateServiceHost();
        }

        protected override void OnStop()
        {
            // The null check covers a stop before any start, and clearing the field makes the
            // second OnStop harmless when Stop runs it again.
            _pcmoverLoaderHost?.Close();
            _pcmoverLoaderHost = null;
        }

        public void OnServiceStarted()
        {
        }

        public void OnServiceStopped()
        {
        }

        public void OnLoaderUninstalled()
        {
            // Runs without awaiting so the callback returns at once; one second later the host is
            // closed and the service stopped.
            Task.Run(async () => {
                await Task.Delay(1000);
                OnStop();
                Stop();
            });
        }
    }
}
