using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.Hosts.ExternalProcess.Infrastructure;
using Elretra.Pcmover.LoadContracts;
using Elretra.PcmoverLoad.Proxies;
using Elretra.PcmoverService.Infrastructure;
using Xunit;

// The engine, 031 and the loader use fixed ports, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Service.Tests
{
    /// <summary>
    /// The loader's own host (as the loader service opens it) on 127.0.0.1:29722, loading the engine
    /// and plug-ins that are built beside the tests.
    /// </summary>
    public sealed class LoaderFixture : IDisposable
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public readonly ServiceHost Host;
        // One client for all tests, as the example: on a busy machine Mono's net.tcp can leave a later
        // connection's handshake unanswered. A load waits up to a minute for the engine, longer than
        // the default send timeout.
        public readonly PcmoverLoadClient Client = new PcmoverLoadClient(new NetTcpBinding { SendTimeout = TimeSpan.FromMinutes(2) }, new EndpointAddress("net.tcp://127.0.0.1:29722/PcmoverLoad/load"));

        public LoaderFixture()
        {
            PcmoverLoadManager manager = new PcmoverLoadManager(null) { Path = Folder, ExeName = Path.Combine(Folder, "PcmoverEngine.exe") };
            Host = manager.CreateServiceHost();
        }

        public void Dispose()
        {
            Client.Abort();
            Host?.Close();
        }
    }

    public class LoaderTests : IClassFixture<LoaderFixture>
    {
        private readonly LoaderFixture _loader;

        public LoaderTests(LoaderFixture loader)
        {
            _loader = loader;
        }

        private static LoadState WaitWhile(PcmoverLoadClient client, LoadState state)
        {
            // Up to 90 s: on a busy machine Mono can take up to a minute to end the engine's process.
            LoadState current = client.GetState();
            for (int i = 0; i < 900 && current == state; i++)
            {
                Thread.Sleep(100);
                current = client.GetState();
            }
            return current;
        }

        [Fact]
        public void HostAnswersQueriesOverNetTcp()
        {
            Assert.NotNull(_loader.Host);
            PcmoverLoadClient client = _loader.Client;
            Assert.Equal(LoadState.Unloaded, client.GetState());
            Assert.True(client.GetStartTime() <= DateTime.UtcNow);
            LoaderMachineInfo info = client.GetMachineInfo(LoaderMachineInfoFlags.All);
            Assert.Equal(Environment.OSVersion.Version, info.WindowsVersion);
            Assert.True(info.Age > DateTime.MinValue);
            Assert.NotEmpty(info.EnvironmentVariables);
            Assert.Null(client.GetMachineInfo(LoaderMachineInfoFlags.Age).EnvironmentVariables);
        }

        [Fact]
        public void LoadStartsEngineAndUnloadEndsIt()
        {
            PcmoverLoadClient client = _loader.Client;
            // The engine needs a sixth argument, the caller's announcement URI.
            client.SetAnnouncementUri("net.tcp://127.0.0.1/Service.Tests");
            Assert.Equal(LoadResult.Success, client.Load(null));
            Assert.Equal(LoadState.Loaded, client.GetState());
            Assert.Equal(LoadResult.BadState, client.Load(null));
            Assert.Equal(LoadResult.Success, client.Unload());
            Assert.Equal(LoadState.Unloaded, WaitWhile(client, LoadState.Unloading));
            Assert.Equal(LoadResult.BadState, client.Unload());
        }

        [Fact]
        public void LoadFromMissingFolderFails()
        {
            PcmoverLoadClient client = _loader.Client;
            client.SetAnnouncementUri("net.tcp://127.0.0.1/Service.Tests");
            Assert.Equal(LoadResult.LaunchError, client.LoadFrom(Path.Combine(LoaderFixture.Folder, "missing"), null));
            Assert.Equal(LoadState.Unloaded, client.GetState());
        }

        [Fact]
        public void UninstallWithoutProductKeyGivesFalse()
        {
            PcmoverLoadClient client = _loader.Client;
            Assert.False(client.UninstallLoader());
        }
    }

    public class EngineTests
    {
        [Fact]
        public void EngineWithTooFewArgumentsExitsWithBadArguments()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(LoaderFixture.Folder, "PcmoverEngine.exe"), "\"" + LoaderFixture.Folder + "\" \"\" \"\" 0 0") { UseShellExecute = false };
            using (Process engine = Process.Start(startInfo))
            {
                Assert.True(engine.WaitForExit(90000));
                Assert.Equal((int)Elretra.PcmoverLoad.Contracts.LoadResult.BadArguments, engine.ExitCode);
            }
        }

        [Fact]
        public void InProcessServiceStartBringsBothHostsUp()
        {
            Type serviceType = Type.GetType("Elretra.Pcmover.Hosts.Service.PcmoverWindowsService, PcmoverWindowsService", true);
            object service = Activator.CreateInstance(serviceType, true);
            MethodInfo onStart = serviceType.GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo onStop = serviceType.GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo download = serviceType.GetField("downloadServiceHost");
            onStart.Invoke(service, new object[] { new string[0] });
            try
            {
                for (int i = 0; i < 100 && download.GetValue(service) == null; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(CommunicationState.Opened, ((ServiceHost)serviceType.GetField("pcmoverServiceHost").GetValue(service))?.State);
                Assert.Equal(CommunicationState.Opened, ((ServiceHost)download.GetValue(service))?.State);
            }
            finally
            {
                onStop.Invoke(service, null);
            }
        }

        [Fact]
        public void CreateEndpointMapsContractNames()
        {
            Uri query = new Uri("net.tcp://127.0.0.1:29719/PcmoverService/query");
            Assert.IsType<PcmoverQueryEndpoint>(PcmoverEndpoint.CreateEndpoint(query));
            Assert.Equal(query, PcmoverEndpoint.CreateEndpoint(query).Uri);
            Assert.IsType<PcmoverMonitorEndpoint>(PcmoverEndpoint.CreateEndpoint(new Uri("net.tcp://127.0.0.1:29719/PcmoverService/monitor")));
            Assert.IsType<PcmoverControlEndpoint>(PcmoverEndpoint.CreateEndpoint(new Uri("net.tcp://127.0.0.1:29719/PcmoverService/control")));
            Assert.Null(PcmoverEndpoint.CreateEndpoint(new Uri("net.tcp://127.0.0.1:29719/PcmoverService/load")));
        }
    }
}
