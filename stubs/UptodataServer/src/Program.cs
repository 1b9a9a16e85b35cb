// Stand-in for the updater host program, which is not in the repository: registers the "UptodataServer" object
// on 127.0.0.1 (port 8085 unless port=N is given) and answers the 032 client from its own state, set by
// name=value arguments (edition, metafile, logo, oem, product, cfr, invoker, invoked, resume, autofirmware).
// UpdateClient, Exiting and Autoupdate are printed on standard output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace RemotingShared
{
    /// <summary>
    /// The server side of the client's InterprocessCommunication (remoting matches the two by full type name).
    /// </summary>
    internal class InterprocessCommunication : MarshalByRefObject
    {
        readonly Dictionary<string, string> state;

        public InterprocessCommunication(Dictionary<string, string> state)
        {
            this.state = state;
        }

        string Get(string name, string value)
        {
            return state.TryGetValue(name, out string found) ? found : value;
        }

        static void Record(string name, string value)
        {
            Console.WriteLine(name + " " + value);
        }

        public override object InitializeLifetimeService() { return null; }

        public bool GetResume() { return bool.Parse(Get("resume", "false")); }

        public bool GetAutoFirmwareUpdate() { return bool.Parse(Get("autofirmware", "false")); }

        public string GetLogo() { return Get("logo", ""); }

        public SVERSIONEXT GetVersion()
        {
            return new SVERSIONEXT(int.Parse(Get("oemcode", "1")), int.Parse(Get("productcode", "1")), int.Parse(Get("cfrcode", "0")),
                Get("oem", "melvetia"), Get("product", "DataSuite"), Get("cfr", ""));
        }

        public string GetMetafile() { return Get("metafile", ""); }

        public int GetInvoker() { return int.Parse(Get("invoker", "0")); }

        public string GetUptodataEdition() { return Get("edition", "Standard"); }

        public void UpdateClient(string directoryPath, string destinationPath, bool autoFirmwareUpdate)
        {
            Record("UpdateClient", directoryPath + " -> " + destinationPath + " autofirmware=" + autoFirmwareUpdate);
        }

        public void Exiting(bool autoFirmwareUpdate) { Record("Exiting", "autofirmware=" + autoFirmwareUpdate); }

        public void Autoupdate(bool isAutoupdate) { Record("Autoupdate", isAutoupdate.ToString()); }

        public bool isInvoked() { return bool.Parse(Get("invoked", "true")); }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            Dictionary<string, string> state = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (equals > 0)
                    state[arg.Substring(0, equals)] = arg.Substring(equals + 1);
            }
            IDictionary props = new Hashtable() { { "name", "UptodataServer" }, { "port", state.TryGetValue("port", out string port) ? port : "8085" }, { "bindTo", "127.0.0.1" } };
            ChannelServices.RegisterChannel(new TcpServerChannel(props, new BinaryServerFormatterSinkProvider()), false);
            RemotingServices.Marshal(new InterprocessCommunication(state), "UptodataServer");
            Console.WriteLine("UptodataServer ready on 127.0.0.1:" + props["port"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
