/*
 * Runs as a separate host process that loads two service assemblies from a folder given on the
 * command line and keeps their service hosts open until told to stop. Main builds the object and
 * Run drives the sequence. ParseParameters reads the folder, optional stop and ready events, a
 * caller process id and token handle, and a scheme. StartService then loads PcmoverService.dll and
 * DownloadService.dll, each under the caller's identity when one was obtained, and asks each
 * manager for a ServiceHost. Missing dependencies are resolved from the same folder. After
 * signalling readiness, Run waits on the shared exit event or the stop event and then closes both
 * hosts.
 */
using Elretra.PcmoverLoad.Contracts;
using Elretra.Service.Infrastructure;
using Elretra.Tools.Helpers;
using Elretra.Tools.NativeMethods;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;

namespace Elretra.Pcmover.Hosts.ExternalProcess
{
    /// <summary>
    /// Represents the native "assembly" that will be loaded by the engine to create a native "process"
    /// </summary>
    /// Windows Identity interactions were inspired by .Net
    /// Framework\...FrameworkExternalProcess\main.cpp
    internal class ManagerProcessAssembly
    {
        /// <summary>
        /// Handed to both service managers through InitServiceManager, so whichever one sets it
        /// ends the wait in Run; it starts unsignalled.
        /// </summary>
        private readonly ManualResetEvent _exitEvent = new ManualResetEvent(false);
        private ServiceHost _pcmoverServiceHost;
        private ServiceHost _downloadServiceHost;
        private IServiceManager _pcmoverManager;
        /// <summary>
        /// Stays "." until ParseParameters replaces it with the first argument; AssemblyResolve,
        /// StartService and the preload search all build paths from it.
        /// </summary>
        private string _pcmoverFolder = ".";
        /// <summary>
        /// Captured in Run after parsing; PreloadReferencedAssemblies looks here before the service
        /// folder.
        /// </summary>
        private string _currentFolder = ".";
        /// <summary>
        /// Null when the second argument is blank, in which case Run waits on the exit event alone.
        /// </summary>
        private EventWaitHandle _stopRequestEvent;
        private readonly LlTraceSource Ts = new LlTraceSource("PcmoverEngine");
        /// <summary>
        /// Built from the caller's token duplicated into this process; when null, every
        /// impersonation step below is skipped, since a using statement with a null resource does
        /// nothing.
        /// </summary>
        private WindowsIdentity _callerIdentity;
        private string _callerScheme;
        /// <summary>
        /// Set once in Run after a successful start, then dropped so it is signalled only once.
        /// </summary>
        private EventWaitHandle _notifyReadyEvent;
        /// <summary>
        /// True only when the Mono runtime type can be found, which switches named events to
        /// in-process events plus console signalling.
        /// </summary>
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        private static int Main(string[] args)
        {
            ManagerProcessAssembly process = new ManagerProcessAssembly();
            // The process exit code is 0 after a normal run, or the numeric LoadResult when
            // parsing or start-up fails.
            return process.Run(args);
        }

        private ManagerProcessAssembly()
        {
            // Logging is set up before anything else, so argument parsing and load failures are
            // recorded.
            Ts.InitLoggingFromAppData("Elretra\\PCmover\\PcmoverEngine.log");
        }

        private int Run(string[] args)
        {
            Ts.TraceInformation("Starting service");
            if (!ParseParameters(args))
            {
                return (int)LoadResult.BadArguments;
            }
            // The working directory is read after parsing and before any assembly load, so the
            // preload search sees the folder the process started in.
            _currentFolder = Environment.CurrentDirectory;
            // Hooked only after ParseParameters has set the service folder, which the handler
            // needs to build file paths.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            LoadResult loadResult = StartService();
            if (loadResult != LoadResult.Success)
            {
                Ts.TraceError(loadResult.ToString());
                return (int)loadResult;
            }
            // Service successfully started
            _notifyReadyEvent?.Set();
            _notifyReadyEvent = null;
            // Without a stop event only the exit event can end the wait, and no close step follows
            // it.
            if (_stopRequestEvent == null)
            {
                _exitEvent.WaitOne();
            }
            else
            {
                // WaitAny returns the index of the signalled handle: 1 means the loader asked to
                // stop, so the manager gets OnStop before the hosts close; 0 means a service set
                // the shared exit event itself, so only the hosts are closed.
                if (WaitHandle.WaitAny(new WaitHandle[] { _exitEvent, _stopRequestEvent }) == 1)
                {
                    Ts.TraceCaller("Stop Request", "Run");
                    StopService();
                }
                else
                {
                    Ts.TraceCaller("Service Exited", "Run");
                    CloseService();
                }
            }
            Ts.TraceInformation("Service finished running");
            return 0;
        }

        private bool ParseParameters(string[] args)
        {
            string commandLine = Environment.CommandLine;
            Ts.TraceCaller(commandLine, "ParseParameters");
            // Six positional arguments are read in this order: service folder, stop event name,
            // ready event name, caller process id, caller token handle, and scheme; for example
            // args[3] = "1234" and args[4] = "560" give the pid and handle, and args[5] is the
            // scheme.
            const short NumParams = 6;
            if (args.Length < NumParams)
            {
                Ts.TraceCaller($"At least {NumParams - 1} parameters are required. There are {args.Length}.", "ParseParameters");
                return false;
            }
            int nextArg = 0;
            _pcmoverFolder = args[nextArg++];

            // Each optional item is read inside CodeHelper.trycatch with this trace source; the
            // index is advanced as the first step of each block, so later reads keep their
            // positions.
            CodeHelper.trycatch(Ts,
                () =>
                {
                    string stopEventString = args[nextArg++];
                    if (!string.IsNullOrWhiteSpace(stopEventString))
                    {
                        // OpenExisting attaches to an event that must already exist under this
                        // name; it does not create one.
                        _stopRequestEvent = IsMono ? new ManualResetEvent(false) : EventWaitHandle.OpenExisting(stopEventString);
                        // Mono keeps named events inside one process. There the loader asks for the
                        // stop by writing the event name on standard input, or by closing it.
                        if (IsMono)
                            new Thread(() => { string line; while ((line = Console.ReadLine()) != null && line != stopEventString) { } _stopRequestEvent.Set(); }) { IsBackground = true }.Start();
                    }
                }, nameof(ParseParameters));

            CodeHelper.trycatch(Ts,
                () =>
                {
                    string readyEventString = args[nextArg++];
                    if (!string.IsNullOrWhiteSpace(readyEventString))
                    {
                        // Same rule as the stop event: OpenExisting off Mono; on Mono a local
                        // event whose one-shot, untimed wait (-1, executeOnlyOnce true) writes the
                        // name out when Run calls Set.
                        _notifyReadyEvent = IsMono ? new ManualResetEvent(false) : EventWaitHandle.OpenExisting(readyEventString);
                        // On Mono the ready signal is the event name written on standard output.
                        if (IsMono)
                            ThreadPool.RegisterWaitForSingleObject(_notifyReadyEvent, (state, timedOut) => Console.WriteLine(readyEventString), null, -1, true);
                    }
                }, nameof(ParseParameters));

            CodeHelper.trycatch(Ts,
                () =>
                {
                    string pidString = args[nextArg++];
                    string callerHandleString = args[nextArg++];
                    // Both strings are read before conversion, so the index moves past them even
                    // if a value is not a number; a zero in either means no caller identity is
                    // taken.
                    int callerPid = Convert.ToInt32(pidString);
                    int callerHandleValue = Convert.ToInt32(callerHandleString);
                    if ((callerPid != 0) && (callerHandleValue != 0))
                    {
                        Process callerProcess = Process.GetProcessById(callerPid);
                        Process thisProcess = Process.GetCurrentProcess();
                        IntPtr callerHandle;
                        // The handle value only has meaning inside the caller's process, so it is
                        // copied into this process with the same access rights before a
                        // WindowsIdentity can wrap it; if the copy fails the identity stays null.
                        if (Kernel32.DuplicateHandle(
                            callerProcess.Handle,
                            new IntPtr(callerHandleValue),
                            thisProcess.Handle,
                            out callerHandle,
                            0u,
                            false,
                            (uint)Kernel32.HandleOptions.DUPLICATE_SAME_ACCESS))
                        {
                            _callerIdentity = new WindowsIdentity(callerHandle);
                        }
                    }
                }, nameof(ParseParameters));

            if (_callerIdentity == null)
            {
                Ts.TraceInformation("No identity to impersonate");
            }
            else
            {
                Ts.TraceInformation("Caller identity: " + _callerIdentity.Name);
            }
            // The scheme is passed unchanged to each service manager as InvokerScheme.
            _callerScheme = args[nextArg++];
            return true;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Ts.TraceInformation("AssemblyResolve of " + args.Name);
            // Only the simple name is used, so a request for any version of Foo maps to Foo.dll in
            // the service folder.
            AssemblyName name = new AssemblyName(args.Name);
            string file = Path.Combine(_pcmoverFolder, name.Name + ".dll");
            try
            {
                // The first attempt runs under the process's own identity; a thrown exception
                // falls through to a retry as the caller.
                Assembly assembly = Assembly.LoadFrom(file);
                if (assembly == null)
                {
                    Ts.TraceInformation("AssembyResolve failed at " + file);
                }
                return assembly;
            }
            catch (Exception)
            {
                // Failed. Fall through to impersonation attempt
            }
            Ts.TraceInformation("Exception doing AssemblyResolve. Try to impersonate.");
            if (_callerIdentity == null)
            {
                Ts.TraceInformation("Cannot impersonate. No caller identity.");
                // Returning null leaves the assembly unresolved, so the runtime reports the
                // original load failure.
                return null;
            }
            // The impersonation context is disposed when the block ends, restoring the process
            // identity on both return paths inside it.
            using (_callerIdentity.Impersonate())
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    if (assembly == null)
                    {
                        Ts.TraceInformation("AssembyResolve failed at " + file);
                    }
                    return assembly;
                }
                catch (Exception)
                {
                    Ts.TraceInformation("Exception doing AssemblyResolve while impersonating.");
                    return null;
                }
            }
        }

        private LoadResult StartService()
        {
            LoadResult loadResult = LoadResult.Success;
            try
            {
                String filePath = Path.Combine(_pcmoverFolder, "PcmoverService.dll");
                // Only loading and instantiating the manager run as the caller; initialisation and
                // host creation below run under the process identity.
                using (_callerIdentity?.Impersonate())
                {
                    _pcmoverManager = CreateServiceManager(filePath, out loadResult);
                }

                if (_pcmoverManager == null)
                {
                    Ts.TraceError($"{loadResult} creating PCmover service manager at {filePath}");
                    // loadResult carries the specific code from CreateServiceManager, such as
                    // DefinitionNotFound when the file is missing.
                    return loadResult;
                }
                InitServiceManager(_pcmoverManager, "ServiceLoggingEnabled", "ServicePreviousLogFile");
                Ts.TraceCaller("Creating Pcmover service host", "StartService");
                _pcmoverServiceHost = _pcmoverManager.CreateServiceHost();
                if (_pcmoverServiceHost == null)
                {
                    Ts.TraceInformation("PcmoverManager.CreateServiceHost returned null");
                    return LoadResult.HostCreationFailed;
                }
                Ts.TraceCaller("Pcmover service host created", "StartService");

                IServiceManager downloadManager = null;
                filePath = Path.Combine(_pcmoverFolder, "DownloadService.dll");
                using (_callerIdentity?.Impersonate())
                {
                    downloadManager = CreateServiceManager(filePath, out loadResult);
                }

                if (downloadManager == null)
                {
                    Ts.TraceError($"{loadResult} creating Download service manager at {filePath}");
                    // The Pcmover manager and host already exist here, so StopService calls OnStop
                    // on that manager and closes its host before the failure code is returned.
                    StopService();
                    return loadResult;
                }
                InitServiceManager(downloadManager, "DownloadLoggingEnabled", "DownloadPreviousLogFile");
                _downloadServiceHost = downloadManager?.CreateServiceHost();
                if (_downloadServiceHost == null)
                {
                    Ts.TraceInformation("DownloadManager.CreateServiceHost returned null");
                    StopService();
                    return LoadResult.HostCreationFailed;
                }
                Ts.TraceInformation("Service started");
                return LoadResult.Success;
            }
            catch (Exception e)
            {
                // Any exception escaping the steps above is reported as LoadResult.Exception,
                // distinct from LoadException, which CreateServiceManager uses for failures while
                // loading.
                Ts.TraceException(e, "StartService");
                return LoadResult.Exception;
            }
        }

        /// <summary>
        /// Both managers receive the same exit event, identity, scheme and a snapshot of this
        /// process's environment variables; only the two setting names differ per service.
        /// </summary>
        private void InitServiceManager(IServiceManager sm, string enabledSettingName, string previousLogFileSettingName)
        {
            sm.EnabledSettingName = enabledSettingName;
            sm.PreviousLogFileSettingName = previousLogFileSettingName;
            sm.ExitEvent = _exitEvent;
            sm.InvokerIdentity = _callerIdentity;
            sm.InvokerScheme = _callerScheme;
            sm.InvokerEnvironment = Environment.GetEnvironmentVariables();
        }

        /// <summary>
        /// Outcome codes: Success with a manager, DefinitionNotFound when the file is absent,
        /// BadDefinition when no exported class implements IServiceManager, and LoadException when
        /// loading, type enumeration or construction throws; the manager is null in every case but
        /// the first.
        /// </summary>
        private IServiceManager CreateServiceManager(string assemblyPath, out LoadResult result)
        {
            result = LoadResult.Success;
            IServiceManager serviceManager = null;
            try
            {
                if (File.Exists(assemblyPath))
                {
                    Ts.TraceCaller("Loading " + assemblyPath, "CreateServiceManager");
                    Assembly assembly = Assembly.LoadFrom(assemblyPath);
                    Ts.TraceCaller("Assembly " + assemblyPath + " loaded", "CreateServiceManager");
                    // Go through all exported types looking for the exported class that 
                    // implements IServiceManager. Instantiate and break.
                    foreach (Type type in assembly.GetExportedTypes())
                    {
                        // Must be class that implements ServiceManager
                        if (type.IsClass && (typeof(IServiceManager).IsAssignableFrom(type)))
                        {
                            // Activator.CreateInstance needs a public parameterless constructor;
                            // if the type lacks one, the exception lands in the catch below as
                            // LoadException.
                            object inst = Activator.CreateInstance(type);
                            Ts.TraceCaller("IServiceManager instance created", "CreateServiceManager");
                            // There should only be one so we will go no further
                            serviceManager = inst as IServiceManager;
                            // Pre-load the referenced assemblies.
                            PreloadReferencedAssemblies(assembly);
                            // The first matching type in GetExportedTypes order wins; later
                            // matches are not examined.
                            break;
                        }
                    }

                    // If we don't get one, report a bad definition.
                    if (serviceManager == null)
                    {
                        result = LoadResult.BadDefinition;
                    }
                }
                else
                {
                    Ts.TraceCaller("Assembly " + assemblyPath + " does not exist", "CreateServiceManager");
                    result = LoadResult.DefinitionNotFound;
                }
            }
            catch (Exception e)
            {
                Ts.TraceException(e, "CreateServiceManager");
                serviceManager = null;
                result = LoadResult.LoadException;
            }
            Ts.TraceCaller("Complete", "CreateServiceManager");
            return serviceManager;
        }

        /// <summary>
        /// Walks the reference graph depth first, loading each referenced assembly not yet in the
        /// domain and then its own references; returns true only if no reference threw at this
        /// level.
        /// </summary>
        private bool PreloadReferencedAssemblies(Assembly assembly)
        {
            Ts.TraceCaller("Preloading " + assembly.FullName, "PreloadReferencedAssemblies");
            int numLoaded = 0;
            int numErrors = 0;
            // Get the assemblies referenced by this one and load each one
            // that is not already loaded.
            foreach (AssemblyName assemblyRef in assembly.GetReferencedAssemblies())
            {
                try
                {
                    // Already loaded?
                    if (IsAssemblyLoaded(assemblyRef))
                    {
                        continue;
                    }
                    string refName = assemblyRef.Name + ".dll";
                    // The start-up folder is searched before the service folder, so a copy there
                    // takes precedence; a reference found in neither is logged and skipped, not
                    // counted as an error.
                    string filePath = Path.Combine(_currentFolder, refName);
                    if (!File.Exists(filePath))
                    {
                        // not in current, check PCmover
                        filePath = Path.Combine(_pcmoverFolder, refName);
                        if (!File.Exists(filePath))
                        {
                            Ts.TraceCaller(filePath + " does not exist", "PreloadReferencedAssemblies");
                            continue;
                        }
                    }
                    Ts.TraceCaller("Loading " + filePath, "PreloadReferencedAssemblies");
                    // After this load the assembly is in the domain, so a later visit with the
                    // same full name is skipped by IsAssemblyLoaded.
                    Assembly referredAssembly = Assembly.LoadFrom(filePath);
                    if (referredAssembly != null)
                    {
                        PreloadReferencedAssemblies(referredAssembly);
                    }
                    numLoaded++;
                }
                catch (Exception e)
                {
                    Ts.TraceException(e, "PreloadReferencedAssemblies");
                    numErrors++;
                }
            }
            return numErrors == 0;
        }

        private bool IsAssemblyLoaded(AssemblyName assemblyName)
        {
            // The match is on the full display name, including version, culture and public key
            // token, so a loaded assembly of another version does not count.
            if (AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName == assemblyName.FullName).FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }

        private void StopService()
        {
            // OnStop is sent only to the Pcmover manager, since the download manager is held in a
            // local variable in StartService and not stored.
            _pcmoverManager?.OnStop();
            CloseService();
        }

        private void CloseService()
        {
            try
            {
                Ts.TraceCaller("Closing Pcmover service", "CloseService");
                // Each host is closed and then disposed, and its field cleared so a second call
                // finds nothing left to close.
                _pcmoverServiceHost?.Close();
                ((IDisposable)_pcmoverServiceHost)?.Dispose();
                _pcmoverServiceHost = null;

                _pcmoverManager = null;

                Ts.TraceCaller("Closing Download service", "CloseService");
                _downloadServiceHost?.Close();
                ((IDisposable)_downloadServiceHost)?.Dispose();
                _downloadServiceHost = null;

                Ts.TraceCaller("Complete", "CloseService");
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so Run still reaches its normal return
                // of 0.
                Ts.TraceException(e, "CloseService");
            }
        }
    }
}
