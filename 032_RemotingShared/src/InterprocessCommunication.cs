/*
 * Lets callers reach a service object in another process on the same machine through .NET Remoting
 * over TCP. Each SharedData method gets a proxy from RemoteConnectionClient and forwards its
 * arguments unchanged. RemoteConnectionClient's static constructor registers a binary-formatted
 * TCP client channel once, before any proxy is handed out. InterprocessCommunication only supplies
 * the method shapes the proxy dispatches on, because its local bodies throw. The getters let
 * remote failures reach the caller, while the void calls and isInvoked absorb them.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace RemotingShared
{	
	/// <summary>
	/// Derives from MarshalByRefObject so Activator.GetObject can return a transparent proxy whose
	/// calls go to the server instead of running these bodies. Each body throws
	/// NotImplementedException, so reaching one means the call ran on a local instance.
	/// </summary>
	internal class InterprocessCommunication : MarshalByRefObject
    {
        public  bool GetResume() { throw new NotImplementedException("Calling local object."); }
        
        public  bool GetAutoFirmwareUpdate() { throw new NotImplementedException("Calling local object."); }

        public  string GetLogo() { throw new NotImplementedException("Calling local object."); }

        public  SVERSIONEXT GetVersion() { throw new NotImplementedException("Calling local object."); }

        public  string GetMetafile() { throw new NotImplementedException("Calling local object."); }

        public  int GetInvoker() { throw new NotImplementedException("Calling local object.");}

        public  string GetUptodataEdition() { throw new NotImplementedException("Calling local object."); }

        public  void UpdateClient(string directoryPath, string destinationPath, bool autoFirmwareUpdate) { throw new NotImplementedException("Calling local object."); }

        public  void Exiting(bool autoFirmwareUpdate) { throw new NotImplementedException("Calling local object."); }

        public  void Autoupdate(bool isAutoupdate) { throw new NotImplementedException("Calling local object."); }

        public  bool isInvoked(){ throw new NotImplementedException("Calling local object."); }
    }

    /// <summary>
    /// Marked serializable so GetVersion can return it by value across the channel with the binary
    /// formatter. The constructor copies the three codes and three strings as given, with no
    /// checks.
    /// </summary>
    [Serializable()]
	public class SVERSIONEXT
	{
        public int OEMCODE;
        public int PRODUCTCODE;
        public int CFRCODE;
        public string OEM;
        public string PRODUCT;
        public string CFR;


        public SVERSIONEXT(int OEMCODE, int PRODUCTCODE, int CFRCODE, string OEM, string PRODUCT, string CFR)
        {
            this.OEMCODE = OEMCODE;
            this.PRODUCTCODE = PRODUCTCODE;
            this.CFRCODE = CFRCODE;
            this.OEM = OEM;
            this.PRODUCT = PRODUCT;
            this.CFR= CFR;
        }
	}

    public class SharedData
	{
        public string GetUptodataEdition()
        {
            // A new proxy is fetched on every call and no state is kept between calls. Any
            // connection or server exception propagates to the caller of these getters.
            InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
            return agent.GetUptodataEdition();
        }

        public bool GetResume()
        {
            InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
            return agent.GetResume();
        }

        public bool GetAutoFirmwareUpdate()
        {
            InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
            return agent.GetAutoFirmwareUpdate();
        }


        public string GetLogo()
        {
            InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
            return agent.GetLogo();
        }

        public SVERSIONEXT GetVersion()
        {
            InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
            return agent.GetVersion();
        }


        public string GetMetafile()
        {
            InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
            return agent.GetMetafile();
        }

        public  int GetInvoker()
        {
            InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
            return agent.GetInvoker();
        }

        public void UpdateClient(string directoryPath, string destinationPath, bool autoFirmwareUpdate)
        {
            // Failures are swallowed, so the caller cannot tell whether the request reached the
            // server.
            try
            {
                InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
                agent.UpdateClient(directoryPath, destinationPath, autoFirmwareUpdate);
            }
            catch(Exception)
            {                
            }
        }

        public bool isInvoked()
        {
		    try {
                InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
			    return agent.isInvoked();
		    }
		    catch (Exception) {
			    return false;
		    }
        }

        public void Exiting(bool autoFirmwareUpdate)
        {
            try
            {
                InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
                agent.Exiting(autoFirmwareUpdate);
            }
            catch (Exception)
            {                
            }
        }

        public void Autoupdate(bool isAutoupdate)
        {
            try
            {
                InterprocessCommunication agent = RemoteConnectionClient.GetServiceRequestAgent();
                agent.Autoupdate(isAutoupdate);
            }
            catch (Exception)
            {                
            }
        }

    }

    internal sealed class RemoteConnectionClient
    {
        private static bool channelCreated = false;

        /// <summary>
        /// Runs once before the first GetServiceRequestAgent call, so the channel is registered
        /// before any proxy is used.
        /// </summary>
        static RemoteConnectionClient()
        {
            RegisterRemoting();
        }
        
        // Prevent instances of RemoteConnectionClient being created
        private RemoteConnectionClient()
        {
        }

        private static void RegisterRemoting()
        {
            // Registering a second channel with the same name would throw, so the flag makes later
            // calls do nothing.
            if (channelCreated) return;
            channelCreated = true;

            System.Collections.Specialized.ListDictionary props = new System.Collections.Specialized.ListDictionary();
            props.Add("name", "ServiceChannel");

            TcpClientChannel chan = new TcpClientChannel(
            props,
            new BinaryClientFormatterSinkProvider());

            ChannelServices.RegisterChannel(chan);
        }

        public static InterprocessCommunication GetServiceRequestAgent()
        {
            // Activator.GetObject only builds the proxy and does not contact the server, so a
            // missing server shows up on the first method call through it. The host, port 8085 and
            // object URI must match what the server publishes.
            return (InterprocessCommunication)Activator.GetObject(
            typeof(InterprocessCommunication),
            "tcp://localhost:8085/UptodataServer");
        }
    }
}
