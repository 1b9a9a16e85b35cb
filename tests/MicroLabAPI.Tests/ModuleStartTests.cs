using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MicroLabAPI.Communication;
using MicroLabAPI.Devices.SubTypes;
using Xunit;
using ModuleSettings = MicroLabAPI.Settings.SettingsFile;

namespace MicroLabAPI.Tests
{
    /// <summary>
    /// The module as the host starts it: registered with the base library's device manager, and
    /// started when the host window is ready.
    /// </summary>
    public class ModuleStartTests : IClassFixture<ModuleFixture>
    {
        private const uint SerialNumber = 12345678;
        private static Form HostWindow;

        private static Coordinator StartModule()
        {
            if (HostWindow == null)
            {
                HostWindow = new Form();
                ModuleSettings.MicroLabAPISettings.Initialize();
                DataNetBase.Settings.SettingsFile.DeviceManager.Ready(HostWindow);
            }
            return ModuleSettings.MicroLabAPISettings.MainCoordinator;
        }

        [Fact]
        public void HostReadyStartsTheModule()
        {
            Coordinator coordinator = StartModule();

            Assert.NotNull(coordinator);
            Assert.Same(HostWindow, coordinator.Parent);
            Assert.NotNull(CommunicationManager.WifiDevicesServer);
            DataNetBase.Devices.DeviceManager manager = DataNetBase.Settings.SettingsFile.DeviceManager;
            Assert.Contains(ModuleSettings.MicroLabAPISettings.MicroLabSoftwareInfo, manager.GetSoftwareInfo());
            Assert.Contains(MicroLabAPI.Devices.MicroLogDevice.staticFirmwareDeviceName, manager.GetDeviceNameList());
            Assert.Contains(manager.GetTreeViewImages(), key => key.Key == MicroLabAPI.Devices.MicroLogDevice.TreeViewImageKey.Key);
        }

        [Fact]
        public void KnownWiFiLoggerConnectsOnLoopbackAndAnswersStatus()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ModuleSettings.MicroLabAPISettings.WifiIPAddress = "127.0.0.1";
            ModuleSettings.MicroLabAPISettings.WiFiServerPort = port;

            {
                Coordinator coordinator = StartModule();
                // The logger was met over USB before, so the module knows it.
                coordinator.Devices.Add(new MicroAir(SerialNumber.ToString()));
                CommunicationManager.WifiDevicesServer.StartWifiServerAsync();
                try
                {
                    using (TcpClient logger = Connect(port))
                    {
                        NetworkStream stream = logger.GetStream();
                        stream.ReadTimeout = 20000;
                        stream.Write(FirstFrame(), 0, 64);

                        // The module asks the logger for its status.
                        Assert.True(WaitForFrame(stream, 0x12), "no status request");
                        TcpClientHandler handler = WiFiServer.gWiFiServer.FindClientHandler(SerialNumber);
                        Assert.NotNull(handler.ParentDevice);

                        stream.Write(StatusFrame(interval: 120), 0, 64);
                        Stopwatch watch = Stopwatch.StartNew();
                        while (handler.ParentDevice.OpCodes.Status.Interval != 120 && watch.ElapsedMilliseconds < 10000)
                        {
                            Application.DoEvents();
                            Thread.Sleep(50);
                        }
                        Assert.Equal(120, handler.ParentDevice.OpCodes.Status.Interval);
                        Assert.Equal(SerialNumber, handler.ParentDevice.SerialNumber);
                    }
                }
                finally
                {
                    WiFiServer.gWiFiServer.StopWifiServer();
                }
            }
        }

        private static TcpClient Connect(int port)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException) when (watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The logger's introduction: 0x45 0x15, battery, serial number (8 ASCII digits), logger
        /// name, reserved bytes, packet count, restart reason, MAC address, RSSI.
        /// </summary>
        private static byte[] FirstFrame()
        {
            byte[] frame = new byte[64];
            frame[0] = 0x45;
            frame[1] = 0x15;
            frame[3] = 90;
            Encoding.ASCII.GetBytes(SerialNumber.ToString("00000000")).CopyTo(frame, 4);
            Encoding.ASCII.GetBytes("MicroAir").CopyTo(frame, 12);
            frame[40] = 200;
            return frame;
        }

        /// <summary>
        /// An EC8xx status reply (without the report number byte).
        /// </summary>
        private static byte[] StatusFrame(ushort interval)
        {
            byte[] frame = new byte[64];
            frame[0] = 0x21;
            frame[9] = (byte)interval;
            frame[10] = (byte)(interval >> 8);
            frame[38] = (byte)MicroLabAPI.Devices.DeviceTypes.Enums.MicroAir;
            return frame;
        }

        /// <summary>
        /// Reads frames (0xBC 0x9E, length, payload) until one carries the opcode.
        /// </summary>
        private static bool WaitForFrame(NetworkStream stream, byte opCode)
        {
            byte[] buffer = new byte[256];
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 20000)
            {
                int read;
                try
                {
                    read = stream.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    return false;
                }
                for (int i = 0; i + 3 < read; i++)
                    if (buffer[i] == 0xBC && buffer[i + 1] == 0x9E && buffer[i + 3] == opCode)
                        return true;
            }
            return false;
        }
    }
}
