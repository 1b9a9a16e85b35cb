// Stand-in for the TCP relay server through which the desktop suite reaches remote (GSM) loggers
// (the real server is not part of the sources). Loggers connect to the device port and send their
// 8-digit serial number on one line. A PC client connects to the client port and sends
// "HEY [Ver:<version>][L4 Ser:<serial>];". The relay answers "220" and pipes bytes both ways when
// that logger is connected and free, "310" when it is not connected yet (the "220" follows when it
// connects), and "510 <minutes>" when another client holds the logger (the client is dropped and
// reconnects after that many minutes). Start: mono RelayServer.exe [clientPort] [devicePort] [minutes]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RelayServer
{
    public class Relay : IDisposable
    {
        private class Logger
        {
            public TcpClient Connection;
            public TcpClient Client;
        }

        private readonly TcpListener ClientListener;
        private readonly TcpListener DeviceListener;
        private readonly Dictionary<string, Logger> Loggers = new Dictionary<string, Logger>();
        private readonly Dictionary<string, TcpClient> WaitingClients = new Dictionary<string, TcpClient>();
        private readonly object Lock = new object();
        private volatile bool Running;

        /// <summary>Minutes a client is told to wait when the logger is busy.</summary>
        private readonly int BusyRetryMinutes;

        public int ClientPort { get { return ((IPEndPoint)ClientListener.LocalEndpoint).Port; } }
        public int DevicePort { get { return ((IPEndPoint)DeviceListener.LocalEndpoint).Port; } }

        /// <summary>Port 0 takes a free port.</summary>
        public Relay(IPAddress Address, int ClientPort, int DevicePort, int BusyRetryMinutes)
        {
            ClientListener = new TcpListener(Address, ClientPort);
            DeviceListener = new TcpListener(Address, DevicePort);
            this.BusyRetryMinutes = BusyRetryMinutes;
        }

        public void Start()
        {
            Running = true;
            ClientListener.Start();
            DeviceListener.Start();
            new Thread(() => Accept(DeviceListener, OnDevice)) { IsBackground = true }.Start();
            new Thread(() => Accept(ClientListener, OnClient)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Running = false;
            ClientListener.Stop();
            DeviceListener.Stop();
            lock (Lock)
            {
                foreach (Logger logger in Loggers.Values)
                {
                    logger.Connection.Close();
                    if (logger.Client != null) logger.Client.Close();
                }
                foreach (TcpClient client in WaitingClients.Values)
                    client.Close();
            }
        }

        private void Accept(TcpListener Listener, Action<TcpClient> Handle)
        {
            while (Running)
            {
                try
                {
                    TcpClient connection = Listener.AcceptTcpClient();
                    new Thread(() => Handle(connection)) { IsBackground = true }.Start();
                }
                catch (Exception) { }
            }
        }

        private static string ReadUntil(NetworkStream Stream, char End)
        {
            StringBuilder text = new StringBuilder();
            int b;
            while ((b = Stream.ReadByte()) >= 0 && b != End)
                text.Append((char)b);
            return b < 0 ? null : text.ToString();
        }

        private static void Send(TcpClient Connection, string Text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(Text);
            Connection.GetStream().Write(bytes, 0, bytes.Length);
        }

        private void OnDevice(TcpClient Connection)
        {
            string serial = ReadUntil(Connection.GetStream(), '\n');
            if (serial == null) { Connection.Close(); return; }
            serial = serial.Trim();
            TcpClient waiting = null;
            lock (Lock)
            {
                Loggers[serial] = new Logger { Connection = Connection };
                if (WaitingClients.TryGetValue(serial, out waiting))
                    WaitingClients.Remove(serial);
            }
            Console.WriteLine("Logger " + serial + " connected");
            if (waiting != null)
                Attach(serial, waiting);
        }

        private void OnClient(TcpClient Client)
        {
            string hello = ReadUntil(Client.GetStream(), ';');
            Match match = hello == null ? Match.Empty : Regex.Match(hello, @"^HEY \[Ver:[^\]]*\]\[L4 Ser:(\d+)\]$");
            if (!match.Success) { Client.Close(); return; }
            string serial = match.Groups[1].Value;
            Console.WriteLine("Client for " + serial);
            Logger logger;
            lock (Lock)
            {
                Loggers.TryGetValue(serial, out logger);
                if (logger == null)
                {
                    if (WaitingClients.ContainsKey(serial)) WaitingClients[serial].Close();
                    WaitingClients[serial] = Client;
                    Send(Client, "310");
                    return;
                }
                if (logger.Client != null)
                {
                    Send(Client, "510 " + BusyRetryMinutes);
                    Client.Close();
                    return;
                }
            }
            Attach(serial, Client);
        }

        private void Attach(string Serial, TcpClient Client)
        {
            Logger logger;
            lock (Lock)
            {
                logger = Loggers[Serial];
                logger.Client = Client;
            }
            Send(Client, "220");
            new Thread(() => Pipe(Client.GetStream(), logger.Connection.GetStream(), Serial, Client)) { IsBackground = true }.Start();
            new Thread(() => Pipe(logger.Connection.GetStream(), Client.GetStream(), Serial, null)) { IsBackground = true }.Start();
        }

        /// <summary>Copies bytes until a side closes; when the client leaves, the logger is free again.</summary>
        private void Pipe(Stream From, Stream To, string Serial, TcpClient Client)
        {
            byte[] buffer = new byte[1024];
            try
            {
                int read;
                while ((read = From.Read(buffer, 0, buffer.Length)) > 0)
                    To.Write(buffer, 0, read);
            }
            catch (Exception) { }
            if (Client == null) return;
            lock (Lock)
            {
                Logger logger;
                if (Loggers.TryGetValue(Serial, out logger) && logger.Client == Client)
                    logger.Client = null;
            }
            Client.Close();
        }

        public static void Main(string[] args)
        {
            int clientPort = args.Length > 0 ? int.Parse(args[0]) : 29750;
            int devicePort = args.Length > 1 ? int.Parse(args[1]) : 29751;
            int minutes = args.Length > 2 ? int.Parse(args[2]) : 1;
            using (Relay relay = new Relay(IPAddress.Loopback, clientPort, devicePort, minutes))
            {
                relay.Start();
                Console.WriteLine("Relay on 127.0.0.1: clients " + relay.ClientPort + ", loggers " + relay.DevicePort + ". Enter ends.");
                // Without a terminal (started with < /dev/null) it runs until it is killed.
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
