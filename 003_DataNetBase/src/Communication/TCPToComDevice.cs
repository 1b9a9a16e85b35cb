#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using AuxiliaryLibrary;
using DataNetBase.Devices;
using DataNetBase.Settings;

#endregion

namespace DataNetBase.Communication
{
   /// <summary>
   /// Per-device link that relays one logger's traffic between the relay server socket and a
   /// virtual COM port, using three workers: connect and hello, wait for the server's answer, then
   /// pipe received data.
   /// </summary>
   [Serializable]
   [Browsable(false)]
   [EditorBrowsable(EditorBrowsableState.Never)]
   public class TCPToComDevice : ISerializable, IDeserializationCallback
   {
      #region ConstructorsAndDestructors

      /// <summary>
      /// Calls OnStatusChanged after wiring delegates so the status handler sees the initial idle
      /// state.
      /// </summary>
      public TCPToComDevice(
         TCPDeviceList ParentList, int AllocatedComPort, string SerialNumber,
         VirtualPortConnectionDelegate VPConnected, VirtualPortConnectionDelegate VPDisconnected,
         SessionEndedDelegate OnSessionEnded,
         OnStatusChangedDelegate OnStatusChangedHandler,
         InfoMessageEventHandler InfoMessage)
      {
         this.AllocatedComPort = AllocatedComPort;
         this.SerialNumber = SerialNumber;

         // Must run before InitializeWorkers is reached, since that throws unless the connection
         // delegates are set.
         InitializeDelegates(ParentList, VPConnected, VPDisconnected, OnStatusChangedHandler, OnSessionEnded, InfoMessage);
         OnStatusChanged();
      }

      /// <summary>
      /// Initializes the contact list and creates the BackgroundWorkers
      /// </summary>
      public void InitializeDelegates(
         TCPDeviceList ParentList, VirtualPortConnectionDelegate VPConnected,
         VirtualPortConnectionDelegate VPDisconnected,
         OnStatusChangedDelegate OnStatusChangedHandler,
         SessionEndedDelegate OnSessionEnded,
         InfoMessageEventHandler InfoMessage)
      {
         this.ParentList = ParentList;
         VirtualPortConnected = VPConnected;
         VirtualPortDisconnected = VPDisconnected;
         SessionEnded = OnSessionEnded;
         this.OnStatusChangedHandler = OnStatusChangedHandler;
         this.InfoMessage = InfoMessage;

         // Replaces any earlier contact list, so calling this again drops previously populated
         // contacts.
         GSMContactInfoList = new List<ContactInformation>();

         InitializeWorkers();
      }

      protected void InitializeWorkers()
      {
         // Initialized requires VPConnected, VPDisconnected and OnSessionEnded to be non-null; the
         // other handlers may be null here.
         if (!Initialized) throw new Exception("Some TCPIPConnection parameters were null");

         #region ConnectionWorker

         ConnectionWorker = new BackgroundWorker
         {
            WorkerSupportsCancellation = true
         };

         ConnectionWorker.DoWork += ConnectionWorker_DoWork;
         ConnectionWorker.RunWorkerCompleted += ConnectionWorker_RunWorkerCompleted;

         #endregion
         #region ListenerWorker
         ListenerWorker = new BackgroundWorker
         {
            WorkerSupportsCancellation = true
         };

         ListenerWorker.DoWork += Listener_DoWork;
         ListenerWorker.RunWorkerCompleted += Listener_RunWorkerCompleted;

         #endregion
         #region PipeWorker
         PipeWorker = new BackgroundWorker
         {
            WorkerSupportsCancellation = true
         };

         PipeWorker.DoWork += PipeWorker_DoWork;
         PipeWorker.RunWorkerCompleted += PipeWorker_RunWorkerCompleted;

         #endregion
      }

      protected void InitializePipeWorker()
      {
         // Blocks the calling thread until the pipe loop notices cancellation, which can take up
         // to the socket receive timeout if it is inside Receive.
         if (PipeWorker is { IsBusy: true }) PipeWorker.CancelAsync();
         while (PipeWorker.IsBusy) Thread.Sleep(100);
      }

      /// <summary>
      /// Fires VirtualPortConnected and marks the link Ready; a throwing handler leaves Ready false
      /// so the caller reconnects.
      /// </summary>
      protected bool InitializePort()
      {
         try
         {
            WriteToLog("Port opened. VirtualPortConnected event fired");
            VirtualPortConnected(this);
            Ready = true;

         }
         catch (Exception ex)
         {
            WriteToLog("@InitializePort " + ex.Message);
         }

         return Ready;
      }

      protected void OnDataFromPort(string Data)
      {
         WriteToLog("Data Received: " + Data);
      }

      #endregion
      #region Events

      public event PortReadWriteDelegate OnDataReceived;

      #endregion

      #region Protected Definitions

      /// <summary>
      /// Numeric values match the three-digit code at the start of server replies, for example
      /// "220" maps to Connected; WaitingToConnect, Error and Idle are local states only.
      /// </summary>
      protected enum ServerResponseEnum
      {
         WaitingToConnect = 1,
         Connected = 220,
         Waiting = 310,
         Reconnect = 510,
         Error = -1,
         Idle = 0

      }

      #endregion
      #region Constants

      /// <summary>
      /// Number of extra connection rounds after the first, so up to six passes over all server
      /// addresses with 5 seconds between them.
      /// </summary>
      private const int RETRIES_CONST = 5;
      /// <summary>
      /// Zero-byte receives usually mean the peer closed; after 25 in a row the read loop gives up
      /// and the reply is treated as invalid.
      /// </summary>
      private const int MAXIMUM_NUMBER_OF_EMPTY_PACKETS = 25;

      public const int MaximumContacts = 2;

      #endregion
      #region Variables

      protected BackgroundWorker ConnectionWorker;
      protected BackgroundWorker ListenerWorker;
      protected BackgroundWorker PipeWorker;
      protected Socket server = null;


      protected VirtualPortConnectionDelegate VirtualPortConnected;
      protected VirtualPortConnectionDelegate VirtualPortDisconnected;
      protected SessionEndedDelegate SessionEnded;
      protected OnStatusChangedDelegate OnStatusChangedHandler;

      protected ServerResponseEnum ServerResponse = ServerResponseEnum.Idle;
      public InfoMessageEventHandler InfoMessage;
      protected TCPDeviceList ParentList;
      protected string _SerialNumber;
      private GenericDevice _DeviceInfo;

      public GenericDevice DeviceInfo
      {
         get => _DeviceInfo;
          set
         {
            _DeviceInfo = value;
            _DeviceInfo.OnDeviceOfflineStateChange += OnDeviceOffline;
         }
      }

      /// <summary>
      /// Reading Status clears Canceling, so the cancel message is reported only once.
      /// </summary>
      public string Status
      {
         get
         {
            if (Canceling)
            {
               Canceling = false;
               return SettingsFile.BaseSettings.GetString("MSG1591");
            }

            if (Connecting)
               switch (ServerResponse)
               {
                  case ServerResponseEnum.Waiting:
                     return SettingsFile.BaseSettings.GetString("MSG1592");
                  case ServerResponseEnum.Reconnect:
                     return SettingsFile.BaseSettings.GetString("MSG1593");
                  default:
                     return SettingsFile.BaseSettings.GetString("MSG1594");
               }

            if (Connected) return SettingsFile.BaseSettings.GetString("MSG1595");
            return SettingsFile.BaseSettings.GetString("MSG406");
         }
      }

      public bool KeepConnectionAlive { get; protected set; }

      private bool _Ready;

      public bool Ready
      {
         get => _Ready;
         set
         {
            _Ready = value;
         }
      }

      private int _AllocatedComPort = -1;

      public int AllocatedComPort
      {
         get => _AllocatedComPort;
          set
         {
            _AllocatedComPort = value;
         }
      }

      /// <summary>
      /// Address, port, IPs and version all come from the parent list and are shared by every
      /// device in it.
      /// </summary>
      public uint Port => ParentList.Port;
      public string Address => ParentList.Address;
      public IPAddress[] IPs => ParentList.IPs;

      public uint DevicePort { get; set; }

      public string DeviceDNSAddress { get; set; }
      public string DeviceAPNAddress { get; set; }

      /// <summary>
      /// InfoMessage and OnStatusChangedHandler are not part of this check, yet WriteToLog calls
      /// InfoMessage without a null test.
      /// </summary>
      public bool Initialized => VirtualPortConnected != null &&
                                 VirtualPortDisconnected != null &&
                                 SessionEnded != null
         ;

      public string SerialNumber
      {
         get => _SerialNumber;
         set => _SerialNumber = value;
      }

      public string SoftwareVersion => ParentList.SoftwareVersion;

      protected bool _Connecting;

      public bool Connecting
      {
         get => _Connecting;
          protected set
         {
            _Connecting = value;
            OnStatusChanged();
         }
      }

      protected bool _Connected;
      protected bool _Canceling = false;

      public bool Canceling
      {
         get => _Canceling;
          protected set
         {
            _Canceling = value;
            OnStatusChanged();
         }
      }

      public bool Connected
      {
         get => _Connected;
          protected set
         {
            _Connected = value;
            OnStatusChanged();
         }
      }

      public List<ContactInformation> GSMContactInfoList { get; set; }

      /// <summary>
      /// Flag that indicates if the parent TCPDeviceList is Verified.
      /// </summary>
      public bool Valid => ParentList.Verified;

      #endregion
      #region Methods

      /// <summary>
      /// Waits for the server's response to the hello command
      /// </summary>
      private void Listener_DoWork(object sender, DoWorkEventArgs e)
      {
         try
         {
            e.Result = ServerResponseEnum.WaitingToConnect;
            int NextConnectionAttempInSeconds = 0;
            try
            {
               // The argument is a delay in seconds before each read round; a missing or
               // non-numeric argument leaves it at 0.
               NextConnectionAttempInSeconds = Convert.ToInt16(e.Argument);
            }
            catch (Exception)
            {
               // ignored
            }

            // We only care about the first Connected message that we receive. After that, it is to be ignored
            while ((ServerResponseEnum)e.Result == ServerResponseEnum.WaitingToConnect)
            {
               Thread.Sleep(NextConnectionAttempInSeconds * 1000);
               if (ListenerWorker.CancellationPending) return;

               byte[] buf = new byte[1024];
               string Response = string.Empty;
               // Preset to Error so that a round where no reply parses as a number falls into the
               // Error case.
               ServerResponse = ServerResponseEnum.Error;
               int EmptyPacketsReceived = 0;

               while (Response == string.Empty && EmptyPacketsReceived < MAXIMUM_NUMBER_OF_EMPTY_PACKETS)
               {
                  buf = new byte[1024];
                  int ReceivedBufferSize = server.Receive(buf);

                  if (ReceivedBufferSize == 0)
                     EmptyPacketsReceived++;
                  else
                     EmptyPacketsReceived = 0;

                  Response = Encoding.ASCII.GetString(buf, 0, ReceivedBufferSize);

                  // Only the first three characters are parsed; a reply shorter than three
                  // characters or not numeric keeps the previous ServerResponse.
                  try { ServerResponse = (ServerResponseEnum)Convert.ToUInt16(Response.Substring(0, 3)); WriteToLog(Response); }
                  catch (Exception) { } // Do not do anything, we will throw an exception later in this flow
               }

               int _SleepMinutes;

               switch (ServerResponse)
               {
                  case ServerResponseEnum.Error:
                     {
                        if (EmptyPacketsReceived >= MAXIMUM_NUMBER_OF_EMPTY_PACKETS)
                        {
                           e.Result = ServerResponseEnum.Reconnect;
                           break;
                        }
                        WriteToLog("Invalid server command. Awaiting further commands from server...");
                        break;
                     }

                  case ServerResponseEnum.Connected:
                     {
                        e.Result = ServerResponseEnum.Connected;
                        break;
                     }

                  case ServerResponseEnum.Waiting:
                     {
                        // From now on each read round waits 30 seconds first.
                        NextConnectionAttempInSeconds = 30;
                        break;
                     }

                  case ServerResponseEnum.Reconnect:
                     {
                        e.Result = ServerResponseEnum.Reconnect;
                        _SleepMinutes = 0;
                        // Minutes are taken from the text after the three-digit code, for example
                        // "510 wait 3" gives 3; when no number can be read it is 5.
                        GetSleepMinutes(ref _SleepMinutes, Response.Substring(3));
                        // The worker sleeps here before reporting Reconnect, so the reconnect
                        // starts only after the server's requested delay.
                        Thread.Sleep(_SleepMinutes * 60 * 1000);
                        break;
                     }

                  // Any other numeric code aborts the listener and is only logged by the outer
                  // catch; e.Result stays WaitingToConnect, so completion takes the default
                  // branch.
                  default: throw new Exception("Unrecognized server message");
               }

               OnStatusChanged();
            }
         }
         catch (Exception ex)
         {
            WriteToLog("@Listener_DoWork " + ex.Message);
         }
      }

      private void GetSleepMinutes(ref int SleepMinutes, string stringData)
      {
         try
         {
            string _SleepMinutes = Utilities.ExtractNumbers(stringData);
            SleepMinutes = Convert.ToInt16(_SleepMinutes);
         }
         catch (Exception)
         {
            // Unable to get extract number from string
            // We will default the sleep minutes to 5
            SleepMinutes = 5;
         }
      }


      private void Listener_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         ServerResponseEnum Result = ServerResponseEnum.Error;
         // A faulted or cancelled worker has no readable result, so the cast fails and Error is
         // used.
         try { Result = (ServerResponseEnum)e.Result; }
         catch (Exception) { }// Do not do anything. Error is set by default

         switch (Result)
         {
            case ServerResponseEnum.Connected:
               Connected = true;
               Connecting = false;

               // The pipe is still started after a reconnect is requested; it only reads once
               // Ready is true.
               if (!InitializePort())
                  TryToReconnect();
               InitializePipeWorker();
               PipeWorker.RunWorkerAsync();
               break;
            case ServerResponseEnum.Reconnect:
               TryToReconnect();
               break;
            default:
               Connecting = false;
               break;
         }
      }

      /// <summary>
      /// Result is true only when the pipe loop ended through cancellation; a receive exception or
      /// missing result counts as an unexpected drop.
      /// </summary>
      private void PipeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         bool disconnectedGracefully = false;
         try { disconnectedGracefully = (bool)e.Result; }
         catch (Exception) { }
         if (!disconnectedGracefully)
         {
            VirtualPortDisconnected(this);
            OnConnectionDropped();
         }
      }

      /// <summary>
      /// Receives messages from the TCP server
      /// </summary>
      private void PipeWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         // When not Ready it polls once per second; a zero-byte read ends the loop as a drop.
         e.Result = false; // It will be disconnected gracefully if PipeWorker is cancelled
         while (!PipeWorker.CancellationPending)
            if (Ready)
               try
               {
                  byte[] buf = new byte[1024];
                  int bytesread = server.Receive(buf);
                  if (bytesread == 0)  // There is a communication error.
                  {
                     return;
                  }

                  byte[] data = new byte[bytesread];
                  Array.Copy(buf, data, bytesread);
                  // Copies just the received bytes so subscribers get an array of exactly the
                  // received length.
                  OnDataReceived(data);
               }
               catch
               {
                  return;
               }
            else Thread.Sleep(1000);

         e.Result = true;
      }

      private void ConnectionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
      }

      /// <summary>
      /// Connects to the server and sends the hello command
      /// </summary>
      private void ConnectionWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         Connecting = true;
         Connected = false;

         int Retries = RETRIES_CONST;

         while (true)
         {
            foreach (var ip in IPs)
            {
               IPEndPoint ipEndPoint = new IPEndPoint(ip, (int)Port);
               try
               {
                  server = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                  // A 4-minute receive timeout; when it expires Receive throws, which ends the
                  // pipe or listener loop.
                  server.ReceiveTimeout = 240000;
                  server.Connect(ipEndPoint);
               }
               catch (Exception ex)
               {
                  if (ConnectionWorker.CancellationPending) { Connecting = false; return; }
                  WriteToLog("@ConnectionWorker_DoWork " + ex.Message);
               }


               // Stops at the first address that accepts; server is null here only if IPs is
               // empty, and that throws.
               if (server.Connected) break;
            }

            if (server is { Connected: false } && Retries > 0)
            {
               if (ConnectionWorker.CancellationPending) { Connecting = false; return; }
               WriteToLog("Entering 5 sec sleep...");
               Thread.Sleep(5000);
               Retries--;
            }
            else
            {
               break;
            }
         }

         // Shows a message box from the worker thread and then throws, so the worker completes
         // with an error and no hello is sent.
         if (Retries == 0 && server is { Connected: false })
         {
            Connecting = false;
            string ErrMsg = SettingsFile.BaseSettings.GetString("MSG1601") + Address + ":" + Port;
            System.Windows.Forms.MessageBox.Show(ErrMsg);
            throw new Exception(ErrMsg);
         }

         SendHelloCommand();

         // The old listener must finish before RunWorkerAsync, which throws while the worker is
         // busy.
         ListenerWorker.CancelAsync();
         while (ListenerWorker.IsBusy) Thread.Sleep(500);

         ListenerWorker.RunWorkerAsync(0);
      }

      private void SendHelloCommand()
      {
         // For example version "1.2" and serial "A1" give "HEY [Ver:1.2][L4 Ser:A1];".
         string HelloString = "HEY [Ver:" + SoftwareVersion + "][L4 Ser:" + SerialNumber + "];";

         server.Send(Encoding.ASCII.GetBytes(HelloString));
      }

      /// <summary>
      /// Stops all BackgroundWorkers and closes the server connection
      /// </summary>
      public void Close(bool CancelKeepConnectionAlive)
      {
         try
         {
            WriteToLog("Starting Closing process...");

            WriteToLog("KeepConnectionAlive1 = false");
            // False keeps the reconnect intent; internal reconnects pass false so a dropped link
            // still reconnects.
            if (CancelKeepConnectionAlive) KeepConnectionAlive = false;
            Canceling = true;
            if (ConnectionWorker is { IsBusy: true }) ConnectionWorker.CancelAsync();
            if (ListenerWorker is { IsBusy: true }) ListenerWorker.CancelAsync();
            if (PipeWorker is { IsBusy: true }) PipeWorker.CancelAsync();

            if (server is not null)
            {
               // Closing the socket unblocks pending Receive calls in the workers, which then
               // throw and exit.
               server.Close();
            }
            WriteToLog("Closed.");
         }
         catch (Exception ex)
         {
            WriteToLog("@Close " + ex.Message);
         }
      }

      public bool Write(byte[] buf)
      {
         try
         {
            WriteToLog("Sent: " + BitConverter.ToString(buf));
            // True only when the socket accepted every byte in one Send call.
            return buf.Length == server.Send(buf);
         }
         catch (Exception ex)
         {
            WriteToLog("@Write " + ex.Message);
            return false;
         }
      }

      public void Reconnect(int ComPort)
      {
         AllocatedComPort = ComPort;
         TryToConnect();
      }

      #region Reconnection

      public void Reconnect() { TryToReconnect(); }

      protected void TryToConnect()
      {
         // Skipped while a connection attempt is running, so repeated requests do not restart it.
         if (!Connecting) TryToReconnect();
      }

      protected void TryToReconnect()
      {
         // An unverified list with a non-empty address stops reconnecting for good; an empty
         // address still reconnects.
         if (!Valid && Address != string.Empty)
         {
            WriteToLog("KeepConnectionAlive2 = false");
            KeepConnectionAlive = false;
            WriteToLog("Connection closed permanently due to invalid address");
         }
         else
         {
            // Close cancels the workers and closes the socket first, then this waits for the
            // connect worker before starting it again.
            Close(false);
            ConnectionWorker.CancelAsync();
            while (ConnectionWorker.IsBusy) Thread.Sleep(1000);

            WriteToLog("KeepConnectionAlive3 = TRUE");
            KeepConnectionAlive = true;
            ConnectionWorker.RunWorkerAsync();
         }
      }

      public void OnConnectionDropped()
      {
         // Ignored during a connection attempt so a drop there does not start a second reconnect.
         if (!Connecting)
         {
            if (Connected) Close(false);
            Connected = false;
            Ready = false;
            ServerResponse = ServerResponseEnum.Idle;
            OnStatusChanged();
            WriteToLog("Reconnect? " + KeepConnectionAlive);
            if (KeepConnectionAlive) Reconnect();
         }
      }

      public void OnDeviceOffline(object sender, bool Offline)
      {
         if (Offline)
         {
            WriteToLog("OFFLINE");
            OnConnectionDropped();
         }
      }

      #endregion
      private void WriteToLog(string Msg)
      {
         InfoMessage(this, new InfoMessageEventArgs("\r\n## DEV ## Device [" + SerialNumber + "]:" + Msg, false));
      }

      protected void OnStatusChanged()
      {
         if (OnStatusChangedHandler != null) OnStatusChangedHandler(SerialNumber, Status);
      }

      public void PopulatePhoneNumbers(params string[] PhoneNumbers)
      {
         // Each non-empty number is matched on its digits only against saved contacts; unknown
         // numbers are added to the saved settings under a default name, and duplicates are kept.
         GSMContactInfoList.Clear();
         foreach (string PhoneNumber in PhoneNumbers)
         {
            if (PhoneNumber == string.Empty) continue;
            string NumericPhoneNumber = Utilities.ExtractNumbers(PhoneNumber);
            var ContactList = (from ContactInformation contact in SettingsFile.BaseSettings.ContactsInfoList
                               where Utilities.ExtractNumbers(contact.PhoneNumber) == NumericPhoneNumber
                               select contact).ToArray();

            if (ContactList.Length != 0)
               GSMContactInfoList.Add(ContactList[0]);
            else
            {
               var Contact = new ContactInformation { PhoneNumber = NumericPhoneNumber, Name = SettingsFile.BaseSettings.GetString("MSG1575") };
               SettingsFile.BaseSettings.ContactsInfoList.Add(Contact);
               GSMContactInfoList.Add(Contact);
            }
         }
      }

      public void OnSessionEnded(bool Reconnect)
      {
      }

      #region Serialization/Deserialization

      /// <summary>
      /// Only the serial number is restored; delegates and workers stay unset until
      /// InitializeDelegates is called, and a failure here logs through a null InfoMessage.
      /// </summary>
      public TCPToComDevice(SerializationInfo info, StreamingContext ctxt)
      {
         //Get the values from info and assign them to the appropriate properties
         try
         {
            SerialNumber = (string)info.GetValue("SerialNumber", typeof(string));
         }
         catch (Exception ex)
         {
            WriteToLog("@Deserialization " + ex.Message);
         }
      }

      [OnDeserialized]
      public void OnDeserialized(StreamingContext ctxt)
      {
      }

      public void OnDeserialization(Object sender)
      { }

      public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
      {
         //You can use any custom name for your name-value pair. But make sure you
         // read the values with the same name. For ex:- If you write EmpId as "EmployeeId"
         // then you should read the same with "EmployeeId"

         try
         {
            info.AddValue("SerialNumber", SerialNumber);
         }
         catch (Exception ex)
         {
            WriteToLog("@Serialization " + ex.Message);
         }
      }

      #endregion
      #endregion
   }
}
