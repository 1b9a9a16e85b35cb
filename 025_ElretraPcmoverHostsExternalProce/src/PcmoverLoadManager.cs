/*
 * Launches and tracks an external engine process for service clients, and exposes load, unload,
 * state and machine-info calls through one WCF service instance. Load checks the caller's identity
 * and path and creates two uniquely named events. It starts the engine with those names, the
 * current process id, the caller's token and any registered announcement URIs on its command line,
 * then blocks until the engine signals, exits or a minute passes. Unload sets the stop event, and
 * the engine's exit handler then resets the state and notifies the owner. UninstallLoader reads
 * the installer's registry entries, splits the uninstall command line and runs it.
 */
namespace Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure
{
    using Elretra.Pcmover.LoadContracts;
    using Elretra.PcmoverLoader.Infrastructure;
    using Elretra.Tools.Helpers;
    using Elretra.Tools.Helpers.Wcf;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// Single instance with Multiple concurrency means every client call reaches this one object
    /// concurrently; Load and Unload guard state changes with _stateLock, and SetAnnouncementUri
    /// locks the URI set itself.
    /// </summary>
    [ServiceBehavior(
        Namespace = "http://elretra.com/services/pcmoverloadcontracts/v2.0008",
        InstanceContextMode = InstanceContextMode.Single,
        // Multiple since instance synchronization is done manually in methods
        ConcurrencyMode = ConcurrencyMode.Multiple,
        // error message details will be available on client side with CommunicationExceptions
        IncludeExceptionDetailInFaults = true)]
    public class PcmoverLoadManager : IPcmoverLoad
    {
        /// <summary>
        /// Engine process started by the latest successful Load; Process_Exited sets it back to
        /// null.
        /// </summary>
        private Process _process;
        /// <summary>
        /// Owner callbacks for started, stopped and uninstalled; may be null, so every use is
        /// null-conditional.
        /// </summary>
        private readonly IServiceNotify _serviceNotify;
        /// <summary>
        /// Named manual-reset event whose name is passed to the engine; Unload sets it, and
        /// Process_Exited disposes and clears it.
        /// </summary>
        private EventWaitHandle _signalStopEvent;

        public string ExeName { get; set; } = "PcmoverEngine.exe";

        /// <summary>
        /// Folder used by the parameterless Load contract call; LoadFrom passes its own path
        /// instead.
        /// </summary>
        public string Path { get; set; } = ".";

        // ReSharper disable once InconsistentNaming
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverLoader");
        /// <summary>
        /// Appended to the engine command line on each later Load, so URIs added while an engine
        /// runs reach only the next one; the set passes a repeated string once.
        /// </summary>
        private readonly HashSet<string> _announcementUriStrings = new HashSet<string>();
        private readonly object _stateLock = new object();
        /// <summary>
        /// Moves NotLoaded to Loading to Loaded to Unloading, and back to NotLoaded when the engine
        /// exits or a load fails.
        /// </summary>
        private LoadState _state = LoadState.NotLoaded;

        public PcmoverLoadManager(IServiceNotify serviceNotify)
        {
            Ts.InitLoggingFromAppData("Elretra\\PCmover\\PcmoverLoader.log");
            Ts.TraceInformation("Starting PcmoverLoadManager");
            _serviceNotify = serviceNotify;
        }


        /// <summary>
        /// Wraps this manager in a WCF host; a null result or an exception is logged and null is
        /// returned, so callers must check.
        /// </summary>
        public ServiceHost CreateServiceHost()
        {
            ServiceHost serviceHost;
            try
            {
                serviceHost = LlServiceHost.CreateHost(() => new PcmoverLoaderServiceHost(this, Ts), false);
                if (serviceHost == null)
                {
                    Ts.TraceCaller("Host not created", "CreateServiceHost");
                }
                else
                {
                    Ts.TraceInformation("Host created");
                }
            }
            catch (Exception e)
            {
                Ts.TraceException(e, "CreateServiceHost");
                serviceHost = null;
            }
            return serviceHost;
        }

        LoadState IPcmoverLoad.GetState()
        {
            return _state;       
        }

        LoadResult IPcmoverLoad.Load()
        {
            // Identity of the calling WCF client; null without a security context, which Load
            // reports as NoIdentity.
            return Load(Path, ServiceSecurityContext.Current?.WindowsIdentity);
        }

        LoadResult IPcmoverLoad.LoadFrom(string path)
        {
            return Load(path, ServiceSecurityContext.Current?.WindowsIdentity);
        }

        public LoadResult Load(string path, WindowsIdentity identity)
        {
            lock (_stateLock)
            {
                try
                {
                    Ts.TraceInformation("Processing Load request");
                    // One engine at a time: any other state, including Unloading while an engine
                    // shuts down, gives Busy.
                    if (_state != LoadState.NotLoaded)
                    {
                        Ts.TraceInformation($"Cannot load. State is {_state}.");
                        return LoadResult.Busy;
                    }
                    if (identity == null)
                    {
                        Ts.TraceInformation("Cannot load. No identity available.");
                        return LoadResult.NoIdentity;
                    }
                    // The path is wrapped in double quotes on the command line, so an embedded
                    // quote would change how the arguments split.
                    if (path != null && path.IndexOf('"') >= 0)
                    {
                        Ts.TraceInformation("Cannot load. Invalid path.");
                        return LoadResult.Error;
                    }
                    // A new GUID per load keeps these event names distinct from any other load's,
                    // e.g. "PcmoverLoad.Stop." followed by the GUID.
                    var loadId = Guid.NewGuid().ToString();
                    var stopEventName = "PcmoverLoad.Stop." + loadId;
                    _signalStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, stopEventName);
                    var notifyEventName = "PcmoverLoad.Notify." + loadId;
                    var notifyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, notifyEventName);
                    var mypid = Process.GetCurrentProcess().Id.ToString();
                    // The caller's token handle value is written on the command line as a number.
                    var tokenString = identity.Token.ToString();

                    if (path.EndsWith("\\"))
                    {
                        path += "\\";    // double trailing backslash which would otherwise escape the closing quote below
                    }
                    // Layout is "path" stopName notifyName pid token then any URIs, single-space
                    // separated; e.g. path C:\App\ becomes "C:\App\\" after the doubling above.
                    var arguments = "\"" + path + "\" " + stopEventName + " " + notifyEventName + " " + mypid + " " + tokenString;

                    foreach (var announcementUriString in _announcementUriStrings)
                    {
                        arguments += " " + announcementUriString;
                    }
                    Ts.TraceCaller("Launching " + ExeName, "Load");
                    _process = Process.Start(ExeName, arguments);
                    if (_process == null)
                    {
                        Ts.TraceInformation("Error trying to start host");
                        return LoadResult.Error;
                    }
                    _state = LoadState.Loading;
                    // Wraps the process handle with ownsHandle false, so the Process object still
                    // owns it, letting WaitAny watch both the engine's signal and its termination.
                    var endProcess = new ManualResetEvent(false) { SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(_process.Handle, false) };
                    const int TIMEOUT = 60000; // 1 minute
                    // Index 0 means the notify event was set, 1 means the process ended first, and
                    // WaitTimeout means 60000 ms passed with neither.
                    var index = WaitHandle.WaitAny(new WaitHandle[] { notifyEvent, endProcess }, TIMEOUT);
                    if (index != 0)
                    {
                        if (index == WaitHandle.WaitTimeout)
                        {
                            Ts.TraceInformation("Time out waiting for host to notify that it is done.");
                            // The timed-out engine is killed before the state returns to
                            // NotLoaded, so no engine keeps running untracked.
                            _process.Kill();
                        }
                        else
                        {
                            Ts.TraceInformation("Host terminated unexpectedly.");
                        }
                        _state = LoadState.NotLoaded;
                        return LoadResult.Error;
                    }
                    Ts.TraceInformation("Host started");
                    _state = LoadState.Loaded;
                    _serviceNotify?.OnServiceStarted();

                    // Exited fires only with EnableRaisingEvents true; the HasExited check covers
                    // an engine that ended before the handler was attached.
                    _process.EnableRaisingEvents = true;
                    var process = _process;
                    process.Exited += Process_Exited;
                    if (process.HasExited)
                    {
                        Process_Exited(this, null); // process already exited before we attached to the event; we will never see the event
                    }
                    return LoadResult.Ok;
                }
                catch (Exception e)
                {
                    Ts.TraceException(e, "Load");
                    // Only Loading is rolled back; failures before launch leave NotLoaded as it
                    // was, and Loaded is kept after a successful start.
                    if (_state == LoadState.Loading)
                        _state = LoadState.NotLoaded;
                    return LoadResult.NoIdentity;
                }
            }
        }

        /// <summary>
        /// Called from the Exited event or directly from Load; it does not take _stateLock, and
        /// clearing the process and stop event leaves the manager ready for the next Load.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            Ts.TraceInformation("Host process exited");
            _process = null;
            _signalStopEvent?.Dispose();
            _signalStopEvent = null;
            _state = LoadState.NotLoaded;
            _serviceNotify?.OnServiceStopped();
        }

        /// <summary>
        /// Only signals the engine and returns at once; the state stays Unloading until
        /// Process_Exited sets NotLoaded, and any other state gives Busy.
        /// </summary>
        public LoadResult Unload()
        {
            lock (_stateLock)
            {
                Ts.TraceInformation("Processing Unload request");
                if (_state != LoadState.Loaded)
                {
                    Ts.TraceInformation($"Cannot unload. State is {_state}.");
                    return LoadResult.Busy;
                }
                _state = LoadState.Unloading;
                _signalStopEvent?.Set();
                return LoadResult.Ok;
            }
        }

        /// <summary>
        /// Built fresh on each call from the OS version and helper lookups; touches no manager
        /// state.
        /// </summary>
        PcmoverMachineInfo IPcmoverLoad.GetMachineInfo()
        {
            return new PcmoverMachineInfo
            {
                WindowsVersion = Environment.OSVersion.Version,
                Age = MachineAge.GetMyCreationTime(),
                RebootPending = CheckRebootHelper.GetRebootPendingReasons(Ts),
            };
        }

        /// <summary>
        /// Reads ProductCode from the 32-bit registry view under HKLM; null when the key or value
        /// is missing or not a string.
        /// </summary>
        private string GetProductCode()
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (baseKey != null)
                {
                    using (var loaderKey = baseKey.OpenSubKey("Software\\Elretra\\PCmoverLoader", false))
                    {
                        var productCode = loaderKey?.GetValue("ProductCode") as string;
                        if (productCode != null)
                        {
                            return productCode;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Prefers QuietUninstallString; otherwise appends " /qn" to UninstallString, e.g. "a.exe
        /// /x" becomes "a.exe /x /qn"; null when neither value exists.
        /// </summary>
        private string GetUninstallString(string productCode)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (baseKey != null)
                {
                    using (var uninstallKey = baseKey.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + productCode, false))
                    {
                        if (uninstallKey != null)
                        {
                            var quietUninstallString = uninstallKey.GetValue("QuietUninstallString") as string;
                            if (quietUninstallString != null)
                            {
                                return quietUninstallString;
                            }
                            var uninstallString = uninstallKey.GetValue("UninstallString") as string;
                            if (uninstallString != null)
                            {
                                return uninstallString + " /qn";
                            }
                        }
                    }
                }
            }
            return null;
        }

        private ProcessStartInfo ParseCommandLine(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return null;
            }
            var trimmed = commandLine.Trim();
            string fileName = null;
            string arguments = null;
            if (trimmed[0] == '"')
            {
                var closingQuote = trimmed.IndexOf('"', 1);
                // The search starts at index 1, so -1 means no closing quote; the whole trimmed
                // string, leading quote included, then becomes the file name.
                if (closingQuote > 0)
                {
                    fileName = trimmed.Substring(1, closingQuote - 1);
                    arguments = trimmed.Substring(closingQuote + 1).Trim();
                }
            }
            else
            {
                var firstSpace = trimmed.IndexOf(' ');
                if (firstSpace > 0)
                {
                    fileName = trimmed.Substring(0, firstSpace);
                    arguments = trimmed.Substring(firstSpace + 1).Trim();
                }
            }
            // With no space or no closing quote, the whole trimmed string is the file name and
            // arguments stay null.
            if (fileName == null)
            {
                fileName = trimmed;
            }
            // UseShellExecute false runs the file directly, and CreateNoWindow hides any console.
            return new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true };
        }

        /// <summary>
        /// Returns true once the uninstaller starts, without waiting for it to finish; each failed
        /// step is logged and gives false.
        /// </summary>
        public bool UninstallLoader()
        {
            var productCode = GetProductCode();
            if (productCode == null)
            {
                Ts.TraceCaller(TraceEventType.Error, "Cannot find product code", "UninstallLoader");
                return false;
            }
            var uninstallString = GetUninstallString(productCode);
            if (uninstallString == null)
            {
                Ts.TraceCaller(TraceEventType.Error, "Cannot find uninstall string", "UninstallLoader");
                return false;
            }
            var startInfo = ParseCommandLine(uninstallString);
            if (startInfo == null)
            {
                Ts.TraceCaller(TraceEventType.Error, $"Cannot parse uninstall string: {uninstallString}", "UninstallLoader");
                return false;
            }
            try
            {
                if (Process.Start(startInfo) != null)
                {
                    Ts.TraceCaller($"Uninstall underway", "UninstallLoader");
                    _serviceNotify?.OnLoaderUninstalled();
                    return true;
                }
            }
            catch (Exception e)
            {
                Ts.TraceException(e, "UninstallLoader");
            }
            Ts.TraceCaller(TraceEventType.Error, $"Cannot start process {uninstallString}", "UninstallLoader");
            return false;
        }

        void IPcmoverLoad.SetAnnouncementUri(string announcementUriString)
        {
            // Each URI becomes one space-separated engine argument, so empty strings and those
            // with a space, tab or quote are dropped.
            if (string.IsNullOrEmpty(announcementUriString) || announcementUriString.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0)
            {
                Ts.TraceInformation("Ignoring invalid announcement URI");
                return;
            }
            // Locks the set itself, not _stateLock, which Load holds while reading the set.
            lock (_announcementUriStrings)
            {
                _announcementUriStrings.Add(announcementUriString);
            }
        }
    }
}
