/*
 * Serves one TCP connection from a MicroAir logger. An async read loop cuts each received block
 * into zero-padded 64-byte chunks in a CyclicBuffer, and a 50 ms timer pulls one frame per tick
 * into HandleBufferData, so receiving and decoding run on different threads. The first frame
 * starting 0x45 0x15 carries the serial number: it links the handler to the matching MicroAir in
 * the settings, replaces any earlier handler for that serial through WiFiServer.gWiFiServer, and
 * triggers a power-saving response. Later frames are filtered and forwarded to the device, and
 * WriteData frames outgoing commands.
 */
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.Settings;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Contexts;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MicroLabAPI.Communication
{
    public class TcpClientHandler
    {
        TcpClient theTcpClient;

        BinaryReader reader;
        BinaryWriter writer;

        NetworkStream networkStream;

        string ipAddressStr;
        /// <summary>
        /// True until a first-connection frame has been parsed; a WriteData failure sets it back,
        /// so the logger's next first-connection frame runs setup again.
        /// </summary>
        public bool InitialStatus = true;

        Thread ProcessThread;

        public uint SerialNumber = 0;
        public string SerialNumberString = "";
        CyclicBuffer DataBuffer;

        public MicroAir ParentDevice;

        public DateTime LastSendDownloadNext = System.DateTime.Now;
        int BatteryFromConnection;

        /// <summary>
        /// Shared by all handlers; each new handler takes the next value as its HandlerID.
        /// </summary>
        static int HandlerIndex;  //for log
        public int HandlerID;   
        /// <summary>
        /// Set while a frame is being handled, so timer ticks return at once instead of queueing on
        /// HandleDataLock.
        /// </summary>
        bool InHandlingData = false;
        /// <summary>
        /// Cleared by Close, so timer ticks that still fire do nothing.
        /// </summary>
        bool ProccessOn = true;
         private System.Threading.Timer HandleDataTimer;
        const  int          HANDLE_DATA_INTERVAL = 50;   // 50ms (20 fps)

        ~TcpClientHandler()
        {
            WiFiServer.Log("Deconstruct TcpClinetHandler " + HandlerIndex);
            
        }

        /// <summary>
        /// Reused for every chunk and frame; the same _frameBuf array is handed to HandleBufferData
        /// on every tick, so its contents change with the next frame.
        /// </summary>
        private readonly byte[] _chunkBuf = new byte[64];
        private readonly byte[] _frameBuf = new byte[64];
        protected object HandleDataLock = new object();
        
        /// <summary>
        /// Starts the frame timer and the read loop only when the WiFi server setting is enabled;
        /// otherwise the connection is held but never read. ReadDataAsync is not awaited, so the
        /// constructor returns once the first read is pending.
        /// </summary>
        public TcpClientHandler(TcpClient client)
        {
            InitialStatus = true;
            theTcpClient = client;
            networkStream = client.GetStream();

            reader = new BinaryReader(networkStream, Encoding.UTF8, leaveOpen: true);
            writer = new BinaryWriter(networkStream, Encoding.UTF8, leaveOpen: true);
            var endPoint = client.Client.RemoteEndPoint as IPEndPoint;
            // The remote address is kept only for log lines.
            ipAddressStr = endPoint.Address.ToString();

            DataBuffer = new CyclicBuffer();
            HandlerID = ++HandlerIndex;

            Log("CREATE TcpClinetHandler: " + HandlerIndex);

            if (SettingsFile.WifiServerEnabled)
            {
                StartHandleDataTimer();
                ProccessOn = true;
                ReadDataAsync(client);
            }

        }

        /// <summary>
        /// Reads until the peer closes (a zero-byte read) or an exception occurs, passing each
        /// block to AddDataToBuffer. The stream and client are closed either way, while the frame
        /// timer is stopped only by Close.
        /// </summary>
        private async Task ReadDataAsync(TcpClient client)
        {
            if (!SettingsFile.WifiServerEnabled)
            {
                return;
            }

            NetworkStream stream = client.GetStream();
            byte[] readBuffer = new byte[4096];
            try
            {
                while (client.Connected)
                {
                    int bytesRead = await stream.ReadAsync(readBuffer, 0, readBuffer.Length);

                    if (bytesRead > 0)
                    {
                        AddDataToBuffer(readBuffer, 0, bytesRead);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Handle exceptions (e.g., client disconnected)
            }
            finally
            {
                stream.Close();
                client.Close();
            }
        }
        
        /// <summary>
        /// Any received block resets the device's monitor time. A block starting with ASCII "AT+"
        /// is logged whole and answered with SendResetPass instead of being buffered. Other blocks
        /// are cut into 64-byte chunks from their own start, so framing assumes each read begins on
        /// a frame boundary: 150 bytes give chunks of 64, 64 and 22, the last padded with 42 zeros,
        /// and 192 bytes are written.
        /// </summary>
        private void AddDataToBuffer(byte[] data, int offset, int count)
               {
                   if(ParentDevice != null)
                    {
                        ParentDevice.ResetMonitorConnectionTime();
                    }
                   //check for at command
                   if (count >= 3 && data[offset] == 'A' && data[offset+1] == 'T' && data[offset+2] == '+')
                   {
                       string atStr = Encoding.ASCII.GetString(data, offset, count);
        
                       Log("   ");
                       Log("!***** Got AT command:" + atStr);
                       Log("   ");
                       this.SendResetPass();
                       return;
                   }

            int remaining = count;
            int localOffset = 0;

            while (remaining > 0)
            {
                int toCopy = Math.Min(64, remaining);

                // Reset to zero
                Array.Clear(_chunkBuf, 0, 64);

                // Copy the incoming data into the first part
                Array.Copy(data, offset + localOffset, _chunkBuf, 0, toCopy);

                // If that chunk is NOT all zero
                if (_chunkBuf[0] != 0 || _chunkBuf[1] != 0 || _chunkBuf[2] != 0)
                {
                    // Write the chunk to the buffer
                    DataBuffer.writeCycliceBuffer(64, _chunkBuf);
                }

                // Stepping by 64 rather than toCopy only overshoots on the last chunk, and the
                // loop ends once remaining reaches zero or below.
                localOffset += 64;
                remaining -= 64;
            }
        }
   

        /// <summary>
        /// Serializes frame handling and logs any exception, so a malformed frame never stops the
        /// timer.
        /// </summary>
        private void HandleBufferData(byte[] data64)
        {
            lock (HandleDataLock)
            {
                InHandlingData = true;
                try
                {
                    HandleBufferDataCont(data64);
                }
                catch (System.Exception ex)
                {
                    Log("HandleBufferData exception: " + ex.Message);
                }
                InHandlingData = false;
            }
        }


        /// <summary>
        /// Decodes one 64-byte frame. A first-connection frame is parsed first, and that same frame
        /// then goes through the checks that follow. Once a device is linked, frames 0x24 and 0x25
        /// are forwarded only during a download, and every other frame goes to OnDataReceived.
        /// </summary>
        private void HandleBufferDataCont(byte[] data64)
        {
            if (ParentDevice != null)
            {
                ParentDevice.ResetMonitorConnectionTime();
            }

            //check if empty buffer
            if (data64[0] == 0 && data64[1] == 0 && data64[2] == 0)
            {
                return;
            }

            string dataString = "";
            dataString = BitConverter.ToString(data64);

            if (ParentDevice != null)
            {
                long ticksVal = System.Threading.Interlocked.Read(ref ParentDevice.lastMonitorTicks); // atomic read
                DateTime time = new DateTime(ticksVal, DateTimeKind.Utc);
                Log("Wifi (Handler " + HandlerID + " OBJ " + ParentDevice.DeviceObjectID + ") " + ipAddressStr + " " + data64.Length + " Data64 >>>: " + dataString + " Initial:" + InitialStatus);
            }
            else
            {
                Log("Wifi (Handler " + HandlerID + " NO PARENT) " + ipAddressStr + " " + data64.Length + " Data64 >>>: " + dataString + " Initial:" + InitialStatus);
            }

            //first connection
            if (InitialStatus == true && data64[0] == 0x45 && data64[1] == 0x15)
            {
                //get logger serial number
                byte[] serialNumber = new byte[8];
                BatteryFromConnection = data64[3];
                Array.Copy(data64, 4, serialNumber, 0, 8);
                string serialNumberStr = Encoding.ASCII.GetString(serialNumber);
                Log("INIT connection SN:" + serialNumberStr + " Battery:" + BatteryFromConnection);
                // Throws for a serial that is not decimal digits; HandleBufferData catches the
                // exception and InitialStatus stays true, so the next such frame is parsed again.
                SerialNumber = UInt32.Parse(serialNumberStr);

                //get connection info
                string loggerId = "";
                int pktCount = 0;
                int restartReason = 0;
                int[] btMacAddress = new int[6];
                int rssi = 0;
                

                //get logger ID
                int index = 12;
                int start = index;
                while (index < data64.Length && data64[index] != 0x00)
                    index++;

                loggerId = Encoding.ASCII.GetString(data64, start, index - start);
                ////get PacketCount
                if (index + 7 < data64.Length)
                {
                    byte Reserved1 = data64[index + 1];
                    byte Reserved2 = data64[index + 2];
                    byte Reserved3 = data64[index + 3];
                    byte Reserved4 = data64[index + 4];
                    pktCount = data64[index + 5] + (data64[index + 6] << 8);
                    restartReason = data64[index + 7];
                    index += 8;
                }

                Log("INIT connection Logger:" + loggerId + " Packets:" + pktCount + " RestartReason:" + restartReason);

                //mac address
                for (int i = 0; i < 6; ++i)
                {
                    btMacAddress[i] = data64[index + i];
                }
                index += 6;
                //rssi value
                rssi = (data64[index] - 255);
                Log("RSSI level: " + rssi);




                //check if connected already via USB - disconnect
                MicroAir usbDevice = IsMicroAirDeviceUSB(serialNumberStr);
                if (usbDevice != null)
                {
                    Log("MicroAir " + serialNumberStr + " already connected via USB");
                    WiFiServer.gWiFiServer.UnRegisterWifiClient(this);
                    this.Close();
                    usbDevice.TcpHandler = null;
                    return;
                }

                //check microair device
                MicroAir existingMicroAir = GetMicroAir(serialNumberStr);
                if (existingMicroAir != null)
                {
                    Log("existingMicroAir: " + existingMicroAir.SerialNumberString);
                    // An offline device drops its stale handler reference and restarts its connect
                    // flash timer.
                    if (existingMicroAir.Offline == true)  //allows tcp handler when logger is connected through cable                        
                    {
                       existingMicroAir.TcpHandler = null;
                        existingMicroAir.StartConnectFlashTimer();

                    }
                    existingMicroAir.MAC_Address = btMacAddress;
                    existingMicroAir.RSSI = rssi;
                }

                //check if reconnection
                TcpClientHandler existingHandler = WiFiServer.gWiFiServer.FindClientHandler(SerialNumber);
                if (existingHandler != this)
                {
                    Log("INIT connection existingHandler:" + existingHandler.HandlerID);
                    Log("Device: " + serialNumberStr + " got reconnection.");
                    existingMicroAir.TcpHandler = this;
                    existingMicroAir.ResetMonitorConnectionTime();
                    ParentDevice = existingMicroAir;
                    WiFiServer.gWiFiServer.UnRegisterWifiClient(existingHandler);
                    existingHandler.Close();
                }

                // Cleared before AddDevice and the response, so later 0x45 0x15 frames on this
                // connection are not treated as first connections.
                InitialStatus = false;

                //add device
                //this handles reconnect-ed device too.
                //Device may be in the list even when it's offline, but we are here when it connects,
                //so may not have a valid handler so we need to call addDevice.
                if (ParentDevice == null || (ParentDevice != null && ParentDevice.Offline == true))
                {
                    WiFiServer.gWiFiServer.AddDevice(SerialNumber.ToString(), MicroAir.DUMMY_VID, MicroAir.DUMMY_PID);
                }


                //send power save response
                if (ParentDevice != null && ParentDevice.TcpHandler != null)
                {
                    ParentDevice.BatteryLevel = (byte)BatteryFromConnection;
                    ParentDevice.SendPowerSavingResponse(ParentDevice.CanSleep());
                    ParentDevice.ResetMonitorConnectionTime();
                }
                else
                {
                    //something is wrong - device was removed from settings file - send don't sleep
                    this.SendPowerSavingResponse(false);
                }
            }


            //get the device
            if (ParentDevice != null)
            {
                ParentDevice.CurrentConnectionType = MicroXDevice.ConnectionTypeEnum.WiFi;
                ParentDevice.ConnectionTime = System.DateTime.Now;
                ParentDevice.StartConnectFlashTimer();
            }

            //command ack
            if (data64[0] == 0x28 && data64[1] == 0x45)
            {
                Log("MicroAir command ack " + (MicroLabAPI.OpCodes.EC8xx.MicroAirCommandsEnum)data64[2]);
            }

            //power save request
            if (data64[0] == 0x45 && data64[1] == 0x21)
            {
                Log("Got Enter Sleep request (HandlerID: " + HandlerID + ")");
                if (ParentDevice != null)
                {
                    bool save = ParentDevice.CanSleep();
                    if (!ParentDevice.Offline)
                    {
                        ParentDevice.SendPowerSavingResponse(save);
                        ParentDevice.MicroAirIsSleeping = save;
                    }
                }
            }

            // Without a linked device, nothing beyond the checks above is acted on.
            if (ParentDevice == null)
            {
                return;
            }

            //keep good connection only on sampling and downloading data
            if (data64[0] == 0x24 || data64[0] == 0x25 || data64[0] == 0x26)
            {
                if (ParentDevice != null)
                {
                    ParentDevice.LastSampleTime = System.DateTime.Now;
                }
            }

            if (data64[0] == 0x24 || data64[0] == 0x25)
            {
                if (ParentDevice != null)
                {
                    if (ParentDevice.Downloading == false)
                    {
                        return;
                   
                    }
                }

            }



            ParentDevice.OnDataReceived(data64);

        }

        /// <summary>
        /// Stops at the first settings entry with this serial and returns it only if it is a
        /// MicroAir online over USB; a match on any other connection, or an exception during the
        /// scan, returns null.
        /// </summary>
        private MicroAir IsMicroAirDeviceUSB(string SN)
        {
            foreach (GenericDevice deviceInfo in SettingsFile.BaseSettings.DeviceInfoList)
            {
                try
                {
                    if (deviceInfo is MicroAir && SN == deviceInfo.SerialNumberString)
                    {
                        MicroAir microAir = (MicroAir)deviceInfo;
                        if (microAir.CurrentConnectionType == MicroXDevice.ConnectionTypeEnum.USB
                            && microAir.Offline == false)
                        {
                            return microAir;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch
                {

                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first MicroAir in the settings list with this serial, or null; an exception
        /// during the scan also returns null.
        /// </summary>
        private MicroAir GetMicroAir(string SN)
        {
            foreach (GenericDevice deviceInfo in SettingsFile.BaseSettings.DeviceInfoList)
            {
                try
                {
                    if (deviceInfo is MicroAir && SN == deviceInfo.SerialNumberString)
                    {
                        return (MicroAir)deviceInfo;
                    }
                }
                catch
                {

                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Frames outgoing bytes as 0xBC 0x9E, a length byte and the payload from index 3, leaving
        /// the last byte or bytes zero. A leading 0x00 in data is stripped and not counted: {0x45,
        /// 0x12} becomes BC-9E-02-45-12-00 and {0x00, 0x45, 0x12} becomes BC-9E-02-45-12-00-00.
        /// data must hold at least one byte, and lengths above 255 wrap in the length byte.
        /// </summary>
        public void WriteData(byte[] data)
        {
            if (writer == null)
            {
                return;
            }

            if (!writer.BaseStream.CanWrite)
            {
                return;
            }

            byte[] message = new byte[data.Length + 4];
            message[0] = 0xBC;
            message[1] = 0x9E;
            message[2] = (byte)data.Length;
            // The payload copy below starts at index 3 and overwrites this byte.
            message[3] = 0;

            if (data[0] == 0x00)
            {
                Array.Copy(data, 1, message, 3, data.Length - 1);
                message[2] = (byte)(data.Length-1);
            }
            else
            {
                Array.Copy(data, 0, message, 3, data.Length);
            }


            string messageStr = "";
            messageStr = BitConverter.ToString(message);
            if (ParentDevice != null)
            {
                Log("<<< Wifi Send (Handler " + HandlerID + " OBJ " + ParentDevice.DeviceObjectID + ") " + ipAddressStr + " <<<: " + messageStr);
            }
            else
            {
                Log("<<< Wifi Send no parent(" + HandlerID + ") " + ipAddressStr + " <<<: " + messageStr);
            }

            try
            {
                if (writer != null)
                {
                    writer.BaseStream.Write(message, 0, message.Length);
                }
                else
                {
                    Log("TCpClient writer error");
                    ParentDevice.CloseConnection("null writer");
                    ParentDevice.Dispose();  //fasttimer tick will need to create the device again
                    InitialStatus = true;
                }
            }
            catch (Exception ex)
            {
                Log("TCpClient WriteData error (Handler " + HandlerID + ")  :" + ex.Message);
                ParentDevice.CloseConnection("write execption");

                InitialStatus = true;
            }

        }

       


        /// <summary>
        /// Byte 2 is 0 for sleep and 1 for stay awake; bytes 3-8 carry the local year minus 2000,
        /// then month, day, hour, minute and second.
        /// </summary>
        public void SendPowerSavingResponse(bool SavePower)
        {
            Log("SendPowerSavingResponse (ask to sleep): " + (SavePower ? "Sleep" : "Don't Sleep"));
            byte[] response = { 0x45, 0x20, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            if (SavePower)
            {
                //sleep
                response[2] = 0x00;
            }
            else
            {
                //don't sleep
                response[2] = 0x01;
            }
            DateTime currentTime = System.DateTime.Now;
            response[3] = (byte)(currentTime.Year - 2000);
            response[4] = (byte)currentTime.Month;
            response[5] = (byte)currentTime.Day;
            response[6] = (byte)currentTime.Hour;
            response[7] = (byte)currentTime.Minute;
            response[8] = (byte)currentTime.Second;
            WriteData(response);
        }

        public void SendGetSnapshot()
        {
            byte[] getSnapshot = { 0x45, 0x12 };
            WriteData(getSnapshot);
        }


        public void SendResetPass()
        {
            Log("SendResetPass  ");
            byte[] resetPass = { 0x45, 0x24 };
            WriteData(resetPass);
        }

        /// <summary>
        /// Due time 0 starts ticking at once; Change reapplies the same schedule, which restarts a
        /// timer stopped by StopHandleDataTimer.
        /// </summary>
        void StartHandleDataTimer()
        {
            Log("StartHandleDataTimer (" + HandlerID + ")");
            if (HandleDataTimer == null)
            {
                HandleDataTimer = new System.Threading.Timer(OnHandleDataTimer, null, 0, HANDLE_DATA_INTERVAL);
            }
            HandleDataTimer.Change(0, HANDLE_DATA_INTERVAL);
        }
        void StopHandleDataTimer()
        {
            Log("StopHandleDataTimer (" + HandlerID + ")");
            if (HandleDataTimer != null)
            {
                // -1, -1 disables the timer without disposing it, so StartHandleDataTimer can
                // restart it.
                HandleDataTimer.Change(-1, -1);
            }
        }
        /// <summary>
        /// Handles at most one 64-byte frame per tick, about 1280 bytes per second at 50 ms. When
        /// less than a frame is buffered and the online device is downloading, it sends a
        /// download-next request once more than 10 s have passed since LastSendDownloadNext.
        /// </summary>
        private void OnHandleDataTimer(Object stateInfo)
        {
            if (!ProccessOn)
            {
                return;
            }

            if (InHandlingData)
            {
                return; //previous HandleBufferData still in progress
            }


            if (DataBuffer.numAvailableBytes() >= 64 )
            {
                if (DataBuffer.ReadInto(_frameBuf, 0, 64) == 64)
                {
                    HandleBufferData(_frameBuf);
                return;
                }
                    
            }
            else  //check for download next
            {
                if (ParentDevice != null)
                {
                    if (!ParentDevice.Offline)
                    {
                        //send download next
                        if (ParentDevice.Downloading)
                        {
                            TimeSpan nextDownload = System.DateTime.Now - LastSendDownloadNext;
                            if (nextDownload.TotalMilliseconds > 10000)  //wait a bit longer
                            {
                                ParentDevice.SendDownloadNext();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer and processing first, then waits 200 ms so a tick already running can
        /// finish before the reader and writer close. Because both were built with leaveOpen,
        /// closing them leaves the NetworkStream and TcpClient open. With writer set to null,
        /// WriteData returns at once afterwards.
        /// </summary>
        public void Close()
        {
            Log("Close TCPHandler:" + HandlerID);

            StopHandleDataTimer();
            ProccessOn = false;

            System.Threading.Thread.Sleep(200);
            if (reader != null)
            {

                reader.Close();
                reader = null;
            }
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }

        }

        /// <summary>
        /// Prefixes the handler ID and, once a device is linked, its serial, then writes to both
        /// the log and the log file.
        /// </summary>
        public void Log(string str)
        {
            string devStr = "";
            if(ParentDevice != null)
            {
                devStr = "[Device: " + ParentDevice.SerialNumberString + "] ";
            }
            devStr += str;
            MicroXDevice.WriteToLog("[TcpHandler " + HandlerID + "]: " + devStr );
            MicroXDevice.WriteToLogFile("[TcpHandler " + HandlerID + "]: " + devStr );
        }
    }

    internal class TcpClienthandler
    {
    }
}
