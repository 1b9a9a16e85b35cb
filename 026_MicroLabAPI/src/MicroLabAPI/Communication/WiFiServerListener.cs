using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.Communication
{
    /// <summary>
    /// TCP server the Wi-Fi loggers connect to: one TcpClientHandler per connection. A logger
    /// introduces itself in its first frame; the handler then reports it through AddDevice.
    /// </summary>
    public class WiFiServer
    {
        public const int DEFAULT_PORT = 29730;

        public static WiFiServer gWiFiServer;

        private readonly Action<string, uint, uint> addDevice;
        private readonly List<TcpClientHandler> clients = new List<TcpClientHandler>();
        private readonly object clientsLock = new object();
        private TcpListener listener;

        public WiFiServer(Action<string, uint, uint> addDevice)
        {
            this.addDevice = addDevice;
            gWiFiServer = this;
        }

        /// <summary>
        /// This computer's IPv4 address on the network (the address a logger is given to connect
        /// to); the loopback address when there is none.
        /// </summary>
        public static IPAddress GetLocalIPAddress()
        {
            try
            {
                IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                if (address != null)
                    return address;
            }
            catch (Exception ex)
            {
                Log("GetLocalIPAddress: " + ex.Message);
            }
            return IPAddress.Loopback;
        }

        public static void Log(string str)
        {
            MicroXDevice.WriteToLog("[WiFiServer]: " + str);
            MicroXDevice.WriteToLogFile("[WiFiServer]: " + str);
        }

        public bool ServerIsRunning()
        {
            return listener != null;
        }

        /// <summary>
        /// Listens on the address and port of the module settings (the ones given to the
        /// loggers) and accepts connections until the server stops.
        /// </summary>
        public async Task StartWifiServerAsync()
        {
            if (ServerIsRunning())
                return;

            IPAddress address;
            string configured = SettingsFile.MicroLabAPISettings.WifiIPAddress;
            if (string.IsNullOrEmpty(configured) || !IPAddress.TryParse(configured, out address))
                address = GetLocalIPAddress();
            int port = SettingsFile.MicroLabAPISettings.WiFiServerPort != 0 ? SettingsFile.MicroLabAPISettings.WiFiServerPort : DEFAULT_PORT;

            TcpListener tcpListener = new TcpListener(address, port);
            try
            {
                tcpListener.Start();
            }
            catch (Exception ex)
            {
                Log("Unable to start on " + address + ":" + port + " - " + ex.Message);
                return;
            }
            listener = tcpListener;
            Log("Listening on " + address + ":" + port);

            while (listener == tcpListener)
            {
                TcpClient client;
                try
                {
                    client = await tcpListener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log("Accept stopped: " + ex.Message);
                    break;
                }
                Log("Connection from " + client.Client.RemoteEndPoint);
                RegisterWifiClient(new TcpClientHandler(client));
            }
        }

        public void StopWifiServer()
        {
            TcpListener tcpListener = listener;
            listener = null;
            if (tcpListener != null)
                tcpListener.Stop();
            lock (clientsLock)
            {
                foreach (TcpClientHandler handler in clients)
                    handler.Close();
                clients.Clear();
            }
        }

        private void RegisterWifiClient(TcpClientHandler handler)
        {
            lock (clientsLock)
                clients.Add(handler);
        }

        /// <summary>
        /// The first connection registered for this serial number.
        /// </summary>
        public TcpClientHandler FindClientHandler(uint serialNumber)
        {
            lock (clientsLock)
                return clients.FirstOrDefault(c => c.SerialNumber == serialNumber);
        }

        public void UnRegisterWifiClient(TcpClientHandler handler)
        {
            lock (clientsLock)
                clients.Remove(handler);
        }

        /// <summary>
        /// Closes and forgets every connection of this logger.
        /// </summary>
        public void UnRegisterMicroAirHandlers(string serialNumber)
        {
            List<TcpClientHandler> handlers;
            lock (clientsLock)
            {
                handlers = clients.Where(c => c.SerialNumber.ToString() == serialNumber).ToList();
                clients.RemoveAll(c => handlers.Contains(c));
            }
            foreach (TcpClientHandler handler in handlers)
                handler.Close();
        }

        public void AddDevice(string UID, uint VID, uint PID)
        {
            addDevice?.Invoke(UID, VID, PID);
        }
    }
}
