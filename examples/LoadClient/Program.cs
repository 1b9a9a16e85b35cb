// Example: drives the running loader service through its client proxy (005) and prints each answer.
// Usage: mono LoadClient.exe [loader address] [announcement URI]
using System;
using System.Collections;
using System.ServiceModel;
using System.Threading;
using Elretra.Pcmover.LoadContracts;
using Elretra.PcmoverLoad.Proxies;

namespace LoadClient
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:29722/PcmoverLoad/load";
            string announcementUri = args.Length > 1 ? args[1] : "net.tcp://127.0.0.1/LoadClient";
            NetTcpBinding binding = new NetTcpBinding { SendTimeout = TimeSpan.FromMinutes(2) };
            using (PcmoverLoadClient client = new PcmoverLoadClient(binding, new EndpointAddress(address)))
            {
                Console.WriteLine("GetState: " + client.GetState());
                Console.WriteLine("GetStartTime: " + client.GetStartTime().ToString("o"));
                LoaderMachineInfo info = client.GetMachineInfo(LoaderMachineInfoFlags.All);
                Console.WriteLine("GetMachineInfo: WindowsVersion=" + info.WindowsVersion + " Age=" + info.Age.ToString("o") +
                    " RebootPending=" + info.RebootPending + " EnvironmentVariables=" + info.EnvironmentVariables?.Count);
                client.SetAnnouncementUri(announcementUri);
                Console.WriteLine("SetAnnouncementUri: " + announcementUri);
                Console.WriteLine("Load: " + client.Load(Environment.GetEnvironmentVariables()));
                Console.WriteLine("GetState: " + client.GetState());
                Console.WriteLine("Unload: " + client.Unload());
                // The engine closes its hosts and exits; the state is Unloading until it has.
                LoadState state = client.GetState();
                for (int i = 0; i < 100 && state == LoadState.Unloading; i++)
                {
                    Thread.Sleep(100);
                    state = client.GetState();
                }
                Console.WriteLine("GetState: " + state);
            }
        }
    }
}
