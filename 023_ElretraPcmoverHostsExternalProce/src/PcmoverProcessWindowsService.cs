/*
 * Runs as a Windows service that, on start, asks a PcmoverLoadManager for a WCF ServiceHost and
 * closes that host on stop. The manager gets this service as its notification target. An optional
 * first argument, from the command line or the start parameters, sets the manager's path before
 * the host is created.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.Tools.Helpers;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Service
{
	internal class PcmoverProcessWindowsService : ServiceBase, IServiceNotify
	{
		private readonly PcmoverLoadManager _pcmoverLoadManager;
		private ServiceHost _pcmoverLoaderHost;

		public static void Main(string[] args)
		{
			// Points the working directory at the executable's folder, so relative paths resolve
			// there and not wherever the service process was launched.
			Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Run(new PcmoverProcessWindowsService(args));
		}

		public PcmoverProcessWindowsService(string[] args)
		{
			ServiceName = "PcmoverService";
			_pcmoverLoadManager = new PcmoverLoadManager(this);

			if (args.Length != 0)
			{
				_pcmoverLoadManager.Path = CodeHelper.FixPathParameter(args[0]);
			}
		}

		protected override void OnStart(string[] args)
		{
			// Start parameters, when given, replace the path set in the constructor.
			if (args.Length != 0)
			{
				_pcmoverLoadManager.Path = CodeHelper.FixPathParameter(args[0]);
			}

			_pcmoverLoaderHost = _pcmoverLoadManager.CreateServiceHost();
		}

		protected override void OnStop()
		{
			// Clearing the field makes a repeated call a no-op, which matters because
			// OnLoaderUninstalled calls OnStop and then Stop, and Stop runs OnStop again.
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
			// The callback returns at once, and shutdown runs on a pool thread about one second
			// later.
			Task.Run(async () =>
			{
				await Task.Delay(1000);
				OnStop();
				Stop();
			});
		}
	}
}
