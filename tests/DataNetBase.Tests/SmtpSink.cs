using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DataNetBase.Tests
{
    /// <summary>An SMTP receiver on 127.0.0.1 that keeps the envelope recipients and the data of every mail.</summary>
    public sealed class SmtpSink : IDisposable
    {
        readonly TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<Tuple<List<string>, string>> Mails = new List<Tuple<List<string>, string>>();
        public int Port => ((IPEndPoint)Listener.LocalEndpoint).Port;

        public SmtpSink()
        {
            Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                    using (TcpClient client = Listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        List<string> recipients = new List<string>();
                        writer.WriteLine("220 sink");
                        for (string line; (line = reader.ReadLine()) != null;)
                        {
                            string command = line.ToUpperInvariant();
                            if (command.StartsWith("RCPT TO:")) recipients.Add(line.Substring(8).Trim(' ', '<', '>'));
                            if (command == "DATA")
                            {
                                writer.WriteLine("354 go on");
                                string data = "";
                                for (string d; (d = reader.ReadLine()) != ".";) data += d + "\n";
                                lock (Mails) Mails.Add(Tuple.Create(recipients, data));
                                recipients = new List<string>();
                            }
                            if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                            writer.WriteLine(command == "DATA" ? "250 queued" : command.StartsWith("EHLO") ? "250 sink" : "250 ok");
                        }
                    }
            }
            catch (Exception) { }
        }

        public void Dispose() { Listener.Stop(); }
    }
}
