/*
 * Runs as a Windows service that hosts two WCF service hosts, one built by a PcmoverManager and
 * one by a DownloadManager. OnStart first tears down any existing hosts, then creates both on a
 * background task, so OnStart returns without waiting for them. The download host is created only
 * after the first host exists, and if it fails the first host is closed so that neither runs
 * alone. OnStop closes whichever hosts exist, letting the manager held as the singleton stop
 * first. Main sets the working directory before handing the service to the service control
 * manager.
 */
#region Using directives

using System;
using System.ServiceProcess;
using System.Reflection;
using System.IO;
using System.Diagnostics;

#endregion

namespace Elretra.Pcmover.Hosts.Service
{
    #region Classes

    class PcmoverWindowsService : ServiceBase
    {
        #region Data

        public System.ServiceModel.ServiceHost pcmoverServiceHost;
        public System.ServiceModel.ServiceHost downloadServiceHost;

        #endregion

        #region Constructors

        public PcmoverWindowsService()
        {
            ServiceName = "PcmoverService";
        }

        #endregion

        #region Methods

        protected override void OnStart(string[] args)
        {
            // Calling OnStop first closes any hosts left from an earlier start, so the task always
            // begins from null fields.
            OnStop();
            new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    Pcmover.Service.PcmoverManager pcmoverManager = new Pcmover.Service.PcmoverManager();
                    // A null result means no host was made; the download host is then skipped,
                    // leaving both fields null.
                    this.pcmoverServiceHost = pcmoverManager.CreateServiceHost(null);
                    stopwatch.Stop();

                    // The logged time covers only the manager and its host, not the download host.
                    this.EventLog.WriteEntry("PCmoverService startup time(ms): " +
                        stopwatch.ElapsedMilliseconds.ToString());

                    if (this.pcmoverServiceHost != null)
                    {
                        Download.Service.DownloadManager downloadManager = new Elretra.Download.Service.DownloadManager();
                        this.downloadServiceHost = downloadManager.CreateServiceHost(null);
                        if (this.downloadServiceHost == null)
                        {
                            // Closing the first host here keeps the two hosts running only as a
                            // pair.
                            this.pcmoverServiceHost.Close();
                            this.pcmoverServiceHost = null;
                        }
                    }
                }
                catch (Exception exception)
                {
                    this.EventLog.WriteEntry("Exception starting PCmoverService: " + exception);
                    // Asking the service control manager to stop the service leads to OnStop,
                    // which closes any host already created.
                    base.Stop();
                }
            }).Start();
        }

        protected override void OnStop()
        {
            if (pcmoverServiceHost != null)
            {
                if (pcmoverServiceHost.SingletonInstance != null)
                {
                    // The cast assumes the singleton object is a PcmoverManager; its OnStop runs
                    // before its host closes.
                    Pcmover.Service.PcmoverManager pcmoverManager = (Pcmover.Service.PcmoverManager)pcmoverServiceHost.SingletonInstance;
                    pcmoverManager.OnStop();
                }

                pcmoverServiceHost.Close();
                pcmoverServiceHost = null;
            }

            if (downloadServiceHost != null)
            {
                downloadServiceHost.Close();
                downloadServiceHost = null;
            }
        }

        #endregion

        #region Entry point

        public static void Main()
        {
            // Relative paths used by the hosts then resolve against the executable's folder.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ServiceBase.Run(new PcmoverWindowsService());
        }

        #endregion
    }

    #endregion
}
