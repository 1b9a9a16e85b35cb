using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DataNetBase.Communication;
using RelayServer;
using Xunit;

namespace DataNetBase.Tests
{
    [Collection("Suite")]
    public class RelayTests
    {
        const string Serial = "00004711";

        static void WaitFor(Func<bool> Condition, int Seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < Seconds, "timed out");
                Thread.Sleep(100);
            }
        }

        static TCPDeviceList Client(Relay relay, Action<TCPToComDevice> Connected)
        {
            TCPDeviceList list = new TCPDeviceList((uint)relay.ClientPort, "127.0.0.1", "1.0", d => Connected(d), d => { });
            WaitFor(() => list.Verified, 10);
            list.Add(Serial);
            return list;
        }

        static NetworkStream Logger(Relay relay)
        {
            TcpClient logger = new TcpClient();
            logger.Connect(IPAddress.Loopback, relay.DevicePort);
            NetworkStream stream = logger.GetStream();
            stream.Write(Encoding.ASCII.GetBytes(Serial + "\n"), 0, 9);
            return stream;
        }

        [Fact]
        public void ClientWaitsOn310ThenPipesBytesAfter220()
        {
            using (Relay relay = new Relay(IPAddress.Loopback, 0, 0, 0))
            {
                relay.Start();
                TCPToComDevice connected = null;
                TCPDeviceList list = Client(relay, d => connected = d);
                try
                {
                    list.Connect(Serial);
                    // The logger is not there yet: the relay answers 310 and the client keeps waiting.
                    WaitFor(() => list[Serial].Status == SettingsFileText("MSG1592"), 10);
                    NetworkStream logger = Logger(relay);
                    WaitFor(() => connected != null && connected.Ready, 45);

                    byte[] received = null;
                    connected.OnDataReceived += data => received = data;
                    Assert.True(connected.Write(new byte[] { 1, 2, 3 }));
                    byte[] buffer = new byte[3];
                    Assert.Equal(3, logger.Read(buffer, 0, 3));
                    Assert.Equal(new byte[] { 1, 2, 3 }, buffer);
                    logger.Write(new byte[] { 9, 8 }, 0, 2);
                    WaitFor(() => received != null, 10);
                    Assert.Equal(new byte[] { 9, 8 }, received);
                }
                finally { list.Close(); }
            }
        }

        [Fact]
        public void ClientRetriesWhileTheRelayAnswers510()
        {
            using (Relay relay = new Relay(IPAddress.Loopback, 0, 0, 0))
            {
                relay.Start();
                NetworkStream logger = Logger(relay);
                TCPToComDevice first = null, second = null;
                TCPDeviceList holder = Client(relay, d => first = d), waiting = Client(relay, d => second = d);
                try
                {
                    holder.Connect(Serial);
                    WaitFor(() => first != null, 10);
                    waiting.Connect(Serial);
                    Thread.Sleep(1000);
                    Assert.Null(second);
                    // When the first client leaves, the retrying one gets the logger.
                    holder.Close();
                    WaitFor(() => second != null, 20);
                }
                finally { holder.Close(); waiting.Close(); logger.Close(); }
            }
        }

        static string SettingsFileText(string Id) { return DataNetBase.Settings.SettingsFile.BaseSettings.GetString(Id); }
    }
}
