/*
 * Runs a WCF service that launches the engine executable as a child process and tracks it through
 * a load state kept under a lock. Load builds a command line from the install path, two event
 * names made from a fresh GUID, the loader's process id, the caller's token handle and any
 * registered announcement URIs. It then waits up to a minute for the child to signal the notify
 * event or to exit. On success the state becomes Loaded and the process's Exited event resets it
 * to Unloaded and notifies IServiceNotify; Unload only asks the child to stop. The class also
 * reports machine information and can start the loader's own uninstaller, found through the 32-bit
 * registry view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.LoadContracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Helpers.Wcf;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Elretra.PcmoverLoader.Infrastructure;

namespace Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure
{
    /// <summary>
    ///     Class implements the service for loading the PCmover Engine.
    /// </summary>
    [ServiceBehavior(Namespace = "http://elretra.com/services/pcmoverloadcontracts/v2.0016",
        InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class PcmoverLoadManager : IPcmoverLoad
    {
        /// <summary>
        /// URIs from SetAnnouncementUri; being a set, a URI added twice is passed once, and each
        /// one goes onto the command line of every later launch.
        /// </summary>
        private readonly HashSet<string> _announcementUriStrings = new HashSet<string>();
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverLoader");
        /// <summary>
        /// Serializes Load and Unload: the service is a single instance with
        /// ConcurrencyMode.Multiple, so calls can arrive on several threads at once.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Set by Load and cleared by Process_Exited, so it is null while nothing runs and after
        /// the engine exits.
        /// </summary>
        private Process _process;
        private readonly IServiceNotify _serviceNotify;
        /// <summary>
        /// Set once when the manager is built; GetStartTime returns it, so it marks the manager's
        /// creation, not the engine's launch.
        /// </summary>
        private DateTime _startTime = DateTime.UtcNow;
        /// <summary>
        /// Moves Unloaded to Loading to Loaded to Unloading and back to Unloaded through
        /// Process_Exited; a failed launch goes from Loading straight back to Unloaded.
        /// </summary>
        private LoadState _state = LoadState.Unloaded;
        /// <summary>
        /// Its name is passed to the engine; Unload sets it to ask the engine to stop, and
        /// Process_Exited disposes it.
        /// </summary>
        private EventWaitHandle _signalStopEvent;
        private string _path = ".";
        /// <summary>
        /// Detected by the presence of the Mono.Runtime type; it switches Load and Unload to
        /// signalling through the child's standard output and input.
        /// </summary>
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        public PcmoverLoadManager(IServiceNotify serviceNotify)
        {
            Ts.InitLoggingFromAppData("Elretra\\PCmover\\PcmoverLoader.log");
            Ts.TraceInformation("Starting PcmoverLoadManager");
            _serviceNotify = serviceNotify;
        }

        /// <summary>
        ///     The PCmover Engine installation directory.
        /// </summary>
        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                Ts.TraceVerbose("Path = " + _path);
            }
        }

        /// <summary>
        ///     Get the PCmover Engine executable name.
        /// </summary>
        public string ExeName { get; set; } = "PcmoverEngine.exe";

        /// <summary>
        /// Returns null both when the host factory yields null and when it throws, so callers must
        /// check the result.
        /// </summary>
        public ServiceHost CreateServiceHost()
        {
            Ts.TraceInformation("Loader contracts namespace = http://elretra.com/services/pcmoverloadcontracts/v2.0016");
            ServiceHost host;
            try
            {
                host = LlServiceHost.CreateHost(() => new PcmoverLoaderServiceHost(this, Ts), false);
                if (host == null)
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
                host = null;
            }

            return host;
        }
        
        DateTime IPcmoverLoad.GetStartTime()
        {
            return _startTime;
        }

        /// <summary>
        /// Read without taking _stateLock, so the value may change right after it is returned.
        /// </summary>
        LoadState IPcmoverLoad.GetState()
        {
            return _state;
        }

        /// <summary>
        /// The caller's Windows identity is used when the channel carries one; otherwise identity
        /// is null and the engine gets token "0".
        /// </summary>
        LoadResult IPcmoverLoad.Load(IDictionary environment)
        {
            var identity = ServiceSecurityContext.Current?.WindowsIdentity;
            return Load(Path, environment, identity);
        }

        LoadResult IPcmoverLoad.LoadFrom(string path, IDictionary environment)
        {
            var identity = ServiceSecurityContext.Current?.WindowsIdentity;
            return Load(path, environment, identity);
        }

        /// <summary>
        /// Holds _stateLock for the whole launch and wait, so a concurrent Load or Unload blocks
        /// for up to 60 seconds. Returns BadState unless Unloaded, LaunchError when starting fails,
        /// the child exits first or the wait times out, and UnexpectedError for any exception.
        /// </summary>
        public LoadResult Load(string path, IDictionary environment, System.Security.Principal.WindowsIdentity identity)
        {
            lock (_stateLock)
            {
                try
                {
                    Ts.TraceInformation("Processing Load request");
                    if (_state != LoadState.Unloaded)
                    {
                        Ts.TraceInformation($"Cannot load. State is {_state}.");
                        return LoadResult.BadState;
                    }

                    // A new GUID per launch makes both event names unique, so a signal from an
                    // earlier engine cannot satisfy this wait.
                    var loadId = Guid.NewGuid().ToString();

                    var eventStopName = "PcmoverLoad.Stop." + loadId;
                    _signalStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventStopName);

                    var eventNotifyName = "PcmoverLoad.Notify." + loadId;
                    // Manual reset, so a Set from the child before WaitAny begins is not lost.
                    var eventStarted = new EventWaitHandle(false, EventResetMode.ManualReset, eventNotifyName);

                    var loaderPid = Process.GetCurrentProcess().Id.ToString();
                    // The token is the raw handle value written in decimal.
                    var token = identity == null ? "0" : identity.Token.ToString();

                    // Argument order the engine receives: quoted path, stop event name, notify
                    // event name, loader pid, token, then each quoted URI.
                    var pcmoverHostCommandLine =
                        QuoteArgument(path) + " " +
                        eventStopName + " " +
                        eventNotifyName + " " +
                        loaderPid + " " + 
                        token;

                    foreach (var announcementUriString in _announcementUriStrings)
                    {
                        if (string.IsNullOrEmpty(announcementUriString))
                            continue;
                        pcmoverHostCommandLine += " " + QuoteArgument(announcementUriString);
                    }

                    Ts.TraceCaller("Launching " + ExeName + " " + pcmoverHostCommandLine, "Load");

                    // Full path from the current directory (the service's folder): Mono does not look
                    // for a bare file name there.
                    var pInfo = new ProcessStartInfo(System.IO.Path.GetFullPath(ExeName), pcmoverHostCommandLine) { UseShellExecute = false };
                    // Named events are process-local on Mono: there the engine writes the notify
                    // event name on its standard output, and Unload closes its standard input.
                    pInfo.RedirectStandardInput = pInfo.RedirectStandardOutput = IsMono;
                    if (environment != null)
                    {
                        foreach (DictionaryEntry entry in environment)
                        {
                            // Keys are upper-cased, so names that differ only by case collapse and
                            // the later entry wins; excluded names and PATH keep the values this
                            // service process already has.
                            var key = entry.Key.ToString().ToUpper();
                            
                            if (!EnvLookup.Excluded6432Vars.Contains(key) && key != "PATH")
                                pInfo.Environment[key] = entry.Value.ToString();
                        }
                    }
                    // A missing executable makes Process.Start throw, which ends in the catch
                    // below as UnexpectedError.
                    _process = Process.Start(pInfo);

                    if (_process == null)
                    {
                        Ts.TraceInformation("Error trying to start host");
                        return LoadResult.LaunchError;
                    }

                    if (IsMono)
                    {
                        // Every output line is compared with the notify event name; only an exact
                        // match sets the local event, and other output is ignored.
                        _process.OutputDataReceived += (sender, e) => { if (e.Data == eventNotifyName) eventStarted.Set(); };
                        _process.BeginOutputReadLine();
                    }

                    // Set before waiting so the catch block can tell a failed launch apart and put
                    // the state back to Unloaded.
                    _state = LoadState.Loading;

                    // Wraps the process handle so WaitAny also wakes when the child exits;
                    // ownsHandle false leaves the handle owned by the Process object.
                    var terminateEvent = new ManualResetEvent(false) { SafeWaitHandle = new SafeWaitHandle(_process.Handle, false) };
                    const int TIMEOUT_LENGTH_WAITING_FOR_HOST_RESPONSE = 60000;
                    // WaitAny returns 0 for the notify event, 1 for the child exiting, or
                    // WaitTimeout after 60000 ms.
                    var userEventNumber = WaitHandle.WaitAny(new WaitHandle[] { eventStarted, terminateEvent }, TIMEOUT_LENGTH_WAITING_FOR_HOST_RESPONSE);
                    if (userEventNumber == 0)
                    {
                        Ts.TraceInformation("Host started");
                        _state = LoadState.Loaded;
                        _serviceNotify?.OnServiceStarted();

                        _process.EnableRaisingEvents = true;
                        // Exited can fire on another thread and clear _process, so the handler is
                        // attached through a local copy.
                        var process = _process;  // could be set to null after Process_Exited handler assigned
                        process.Exited += Process_Exited;
                        // Covers an exit between the notify signal and the handler being attached;
                        // without it the state would stay Loaded with no engine running.
                        if (process.HasExited)
                            Process_Exited(this, null);
                        return LoadResult.Success;
                    }

                    if (userEventNumber == WaitHandle.WaitTimeout)
                    {
                        Ts.TraceInformation("Time out waiting for host to notify that it is done.");
                        // No Exited handler is attached on this path, so OnServiceStopped is not
                        // raised for the killed child.
                        _process.Kill();
                    }
                    else
                    {
                        Ts.TraceInformation("Host terminated unexpectedly.");
                    }
                    _state = LoadState.Unloaded;
                    return LoadResult.LaunchError;
                }
                catch (Exception e)
                {
                    Ts.TraceException(e, "Load");
                    if (_state == LoadState.Loading)
                        _state = LoadState.Unloaded;
                    return LoadResult.UnexpectedError;
                }
            }
        }

        /// <summary>
        /// Removes every double quote, then doubles any trailing backslashes so the closing quote
        /// is not escaped: C:\Eng\ has one trailing backslash and becomes "C:\Eng\\". A null value
        /// throws, which Load reports as UnexpectedError.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var text = value.Replace("\"", string.Empty);
            var trailingBackslashes = text.Length - text.TrimEnd('\\').Length;
            return "\"" + text + new string('\\', trailingBackslashes) + "\"";
        }

        /// <summary>
        /// Called from the Exited event or directly from Load while Load holds the lock; it does
        /// not take _stateLock itself.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            Ts.TraceInformation("Host process exited");
            _process = null;
            _signalStopEvent?.Dispose();
            _signalStopEvent = null;
            _state = LoadState.Unloaded;
            _serviceNotify?.OnServiceStopped();
        }

        /// <summary>
        ///     Method to cause the host engine to shutdown and unload.
        /// </summary>
        /// <returns>The result.</returns>
        public LoadResult Unload()
        {
            // Only signals the engine and returns Success at once; the state stays Unloading until
            // Process_Exited runs, and Load answers BadState until then.
            lock (_stateLock)
            {
                Ts.TraceInformation("Processing Unload request");

                if (_state != LoadState.Loaded)
                {
                    Ts.TraceInformation($"Cannot unload. State is {_state}.");
                    return LoadResult.BadState;
                }

                _state = LoadState.Unloading;
                _signalStopEvent?.Set();
                if (IsMono)
                    _process?.StandardInput.Close();
                return LoadResult.Success;
            }
        }

        /// <summary>
        /// Each flag fills one field; fields whose flags are not set keep their defaults.
        /// </summary>
        LoaderMachineInfo IPcmoverLoad.GetMachineInfo(LoaderMachineInfoFlags flags)
        {
            var info = new LoaderMachineInfo();
            if (flags.HasFlag(LoaderMachineInfoFlags.WindowsVersion))
                info.WindowsVersion = Environment.OSVersion.Version;
            if (flags.HasFlag(LoaderMachineInfoFlags.Age))
                info.Age = MachineAge.GetMyCreationTime();
            if (flags.HasFlag(LoaderMachineInfoFlags.RebootPending))
                info.RebootPending = CheckRebootHelper.GetRebootPendingReasons(Ts);
            if (flags.HasFlag(LoaderMachineInfoFlags.EnvironmentVariables))
                info.EnvironmentVariables = Environment.GetEnvironmentVariables();
            return info;
        }

        /// <summary>
        /// Reads the 32-bit registry view of HKLM; returns null when the key or value is missing or
        /// the value is not a string.
        /// </summary>
        private string GetProductCode()
        {
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (localKey != null)
                {
                    using (var loaderKey = localKey.OpenSubKey("Software\\Elretra\\PCmoverLoader", false))
                    {
                        if (loaderKey != null)
                        {
                            if (loaderKey.GetValue("ProductCode") is string productCode)
                                return productCode;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers QuietUninstallString; otherwise it appends /qn, the msiexec switch for no user
        /// interface, to UninstallString. Returns null when neither value exists.
        /// </summary>
        private string GetUninstallString(string productCode)
        {
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (localKey != null)
                {
                    using (var appKey = localKey.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + productCode, false))
                    {
                        if (appKey != null)
                        {
                            if (appKey.GetValue("QuietUninstallString") is string quietUninstallString)
                                return quietUninstallString;
                            if (appKey.GetValue("UninstallString") is string uninstallString)
                                return uninstallString + " /qn";
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Splits off the executable: a leading quote takes text up to the next quote, otherwise
        /// text up to the first space. For MsiExec.exe /X{code} /qn, cmd is MsiExec.exe and args is
        /// /X{code} /qn. With no split point, such as an unmatched quote, the whole string becomes
        /// cmd with null args.
        /// </summary>
        private ProcessStartInfo ParseCommandLine(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
                return null;
            var fullCmd = commandLine.Trim();
            string cmd = null;
            string args = null;
                if (fullCmd[0] == '"')
                {
                    var i2 = fullCmd.IndexOf('"', 1);
                    if (i2 > 0)
                    {
                        cmd = fullCmd.Substring(1, i2 - 1);
                        args = fullCmd.Substring(i2 + 1).Trim();
                    }
                }
                else
                {
                    var i = fullCmd.IndexOf(' ');
                    if (i > 0)
                    {
                        cmd = fullCmd.Substring(0, i);
                        args = fullCmd.Substring(i + 1).Trim();
                    }
                }

            if (cmd == null)
                cmd = fullCmd;
            return new ProcessStartInfo(cmd, args) { UseShellExecute = false, CreateNoWindow = true };
        }

        /// <summary>
        /// Returns true once the uninstaller process has started, without waiting for it to finish,
        /// and raises OnLoaderUninstalled; any lookup, parse or start failure is logged and gives
        /// false.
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
                Ts.TraceCaller(TraceEventType.Error,
                    "Cannot parse uninstall string: " + uninstallString,
                    "UninstallLoader");
                return false;
            }

            try
            {
                var p = Process.Start(startInfo);
                if (p != null)
                {
                    Ts.TraceCaller("Uninstall underway", "UninstallLoader");
                    _serviceNotify?.OnLoaderUninstalled();
                    return true;
                }
            }
            catch (Exception e)
            {
                Ts.TraceException(e, "UninstallLoader");
            }

            Ts.TraceCaller(
                TraceEventType.Error,
                "Cannot start process " + uninstallString,
                "UninstallLoader");
            return false;
        }

        void IPcmoverLoad.SetAnnouncementUri(string announcementUriString)
        {
            // Locks the set itself rather than _stateLock.
            lock (_announcementUriStrings)
                _announcementUriStrings.Add(announcementUriString);
        }
    }
}
