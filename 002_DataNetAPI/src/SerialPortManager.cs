/*
 * Manages one link to a logger or coordinator device, either a local COM port or a TCPToComDevice
 * set through SetGSMMode: it finds the device, frames outgoing commands and reassembles incoming
 * frames. A BackgroundWorker started in the constructor polls the port, sleeping 10 ms between
 * polls, and passes every chunk to OnDataReceived. OnDataReceived keeps the bytes in a circular
 * buffer, finds the four-byte sync header, checks the length and additive checksum and raises
 * DataReceivedEvent. Device discovery is a state machine in AutoDetectTimerProcess, driven by a
 * System.Threading.Timer: each port is opened and sent hello frames at one baud rate and then the
 * other. A port is accepted when OnDataReceived sees a qualifying reply and sets AutoConnectState
 * to DeviceWasFound, which the next timer tick turns into a connected status.
 */
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Devices;
using DataNetBase.Settings;
using Microsoft.Win32;
using SoftwareSpace;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DataNetAPI
{
    /// <summary>
    /// Serial Port Manager
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SerialPortManager
    {
        #region CP210x Export Procedures

        /// <summary>
        /// Return codes of the manufacturing-library entry points below; the code here compares
        /// results only against CP210x_SUCCESS.
        /// </summary>
        public const int CP210x_SUCCESS = 0x00;
        public const int CP210x_DEVICE_NOT_FOUND = 0xFF;
        public const int CP210x_INVALID_HANDLE = 0x01;
        public const int CP210x_INVALID_PARAMETER = 0x02;
        public const int CP210x_DEVICE_IO_FAILED = 0x03;
        public const int CP210x_FUNCTION_NOT_SUPPORTED = 0x04;
        public const int CP210x_GLOBAL_DATA_ERROR = 0x05;
        public const int CP210x_FILE_ERROR = 0x06;
        public const int CP210x_COMMAND_FAILED = 0x08;
        public const int CP210x_INVALID_ACCESS_TYPE = 0x09;

        /// <summary>
        /// Counts attached devices of this USB bridge type; ChangeDaqLinkSerialCode acts only when
        /// the count is exactly one.
        /// </summary>
        [DllImport("CP210xManufacturing.DLL", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CP210x_GetNumDevices(ref int lpdwNumDevices);

        /// <summary>
        /// Opens the device at the given zero-based index and writes its handle into cyHandle,
        /// which the other calls take.
        /// </summary>
        [DllImport("CP210xManufacturing.DLL", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CP210x_Open(int dwDevice, ref IntPtr cyHandle);

        /// <summary>
        /// Releases a handle from CP210x_Open.
        /// </summary>
        [DllImport("CP210xManufacturing.DLL", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CP210x_Close(IntPtr cyHandle);

        /// <summary>
        /// Resets the device so that a newly written serial number takes effect.
        /// </summary>
        [DllImport("CP210xManufacturing.DLL", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CP210x_Reset(IntPtr cyHandle);

        /// <summary>
        /// Reads the USB serial string into lpBuffer and returns its length through Length; with
        /// ConvertToASCII true the bytes are single-byte characters.
        /// </summary>
        [DllImport("CP210xManufacturing.DLL", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CP210x_GetDeviceSerialNumber(IntPtr cyHandle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), Out] byte[] lpBuffer, ref byte Length, [MarshalAs(UnmanagedType.Bool)] bool ConvertToASCII);

        /// <summary>
        /// Writes Length bytes of lpBuffer as the device's new USB serial string.
        /// </summary>
        [DllImport("CP210xManufacturing.DLL", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CP210x_SetSerialNumber(IntPtr cyHandle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), Out] byte[] lpBuffer, byte Length, [MarshalAs(UnmanagedType.Bool)] bool ConvertToASCII);
        #endregion

        #region Serial Port Reading & Writing
        /// <summary>
        /// Carries diagnostic text; WriteToLog raises it only when debug messages are enabled in
        /// the base settings.
        /// </summary>
        public delegate void InfoMessageEventHandler(object sender, InfoMessageEventArgs e);
        public event InfoMessageEventHandler InfoMessageEvent;

        /// <summary>
        /// Raised once for each framed message that passes the checksum; the payload begins with
        /// the length byte and ends with the checksum byte.
        /// </summary>
        public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
        public event DataReceivedEventHandler DataReceivedEvent;

        /// <summary>
        /// Raised after ConnectionStatus changes on disconnect, cancel, a found device or an empty
        /// port list.
        /// </summary>
        public delegate void ConnectionStatusEventHandler(object sender, EventArgs e);
        public event ConnectionStatusEventHandler ConnectionStatusEvent;

        /// <summary>
        /// Reports the end of a scan: true with the port name when a device answered, false on no
        /// reply, no ports, failed registration or disabled DataNet.
        /// </summary>
        public delegate void FinishedScanningComPortEventHandler(bool DataNetDeviceFound, string SearchedPortName);
        public event FinishedScanningComPortEventHandler FinishedScanningComPortEvent;

        /// <summary>
        /// Worker thread that polls the serial driver for waiting bytes until it is cancelled or
        /// the port object is set to null.
        /// </summary>
        private BackgroundWorker DataArrivedListener;
        /// <summary>
        /// Milliseconds the listener sleeps between polls of the driver's input count.
        /// </summary>
        private const int DATA_POLLING_INTERVAL = 10; //interval to timer "device read" in ms
        private const int WAIT_FOR_DATA = 10; //10 miliseconds to wait to data arrive
        /// <summary>
        /// Counts listener loop passes.
        /// </summary>
        private int DataArrivedListenerCounter = 0;
        /// <summary>
        /// Counts instances ever created; each constructor takes the next value as its ObjectID, so
        /// IDs start at 1.
        /// </summary>
        private static int ObjectCount = 0;
        private int ObjectID;

        /// <summary>
        /// Four-byte preamble that WriteData puts before every outgoing frame and that
        /// OnDataReceived must find before it reads a length byte.
        /// </summary>
        public static readonly byte[] SyncHeaderByteArray = new byte[] { 0xA1, 0x2B, 0xC3, 0x4D };

        /// <summary>
        /// Replaces any earlier worker with a fresh cancellable one and starts it at once, so
        /// polling begins even before a port is opened.
        /// </summary>
        public void InitializeDataArrivedListener()
        {
            if (DataArrivedListener != null) DataArrivedListener.Dispose();
            DataArrivedListener = new BackgroundWorker();
            DataArrivedListener.WorkerSupportsCancellation = true;
            DataArrivedListener.DoWork += new DoWorkEventHandler(DataArrivedListener_DoWork);
            DataArrivedListener.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DataArrivedListener_RunWorkerCompleted);

            // RunWorkerAsync throws if this worker is already busy; a new worker is created above
            // each time, so repeat calls do not hit that.
            DataArrivedListener.RunWorkerAsync();
        }
        /// <summary>
        /// Called by CheckRegistration with the DataNet and DaqLink software info when registration
        /// fails.
        /// </summary>
        public DoneScanDevicesDelegate FinishedScanningForDevices;
        /// <summary>
        /// Public connection result; only DeviceWasFound and DeviceWasNotFound are assigned to it,
        /// while AutoConnectState holds the scan's inner state.
        /// </summary>
        public AutoConnectStates ConnectionStatus;
        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Activation states copied from settings when the auto-detect timer starts;
        /// IsModuleActivated reads these copies, not the live settings.
        /// </summary>
        SoftwareSpace.Software.ValidationResult DaqLinkActivationState;
        SoftwareSpace.Software.ValidationResult DataNetActivationState;
        SoftwareSpace.Software.ValidationResult CoolTrakActivationState;

        /// <summary>
        /// Win32 handle wrapper for the COM port; Close(true) sets it to null, which also ends the
        /// listener loop.
        /// </summary>
        private Win32FileComPort SerialPortAsFile;  //serial port object
        private System.Threading.Timer RecvTimer;   //timer for reading from serial buffer
        /// <summary>
        /// Reentrance guard for RecvTimer_Tick, cleared in its finally block.
        /// </summary>
        private bool inReadTimer;                   //indication that are we executing serial buffer reading

        /// <summary>
        /// Capacity of the circular receive buffer; one frame holds at most 4 header bytes plus 95
        /// message bytes, so it fits many frames.
        /// </summary>
        private const int SerialBufferSize = 10000;  //size of serial port buffer including Pattern and messagesize and message and checksum
        /// <summary>
        /// Circular buffer: StartSerialBufferIndex is the next unread byte, EndSerialBufferIndex
        /// the next free slot, and equal indices mean empty.
        /// </summary>
        private byte[] SerialBuffer;                //Serial Buffer!
        private int StartSerialBufferIndex;         //Start of Serial Buffer
        private int EndSerialBufferIndex;           //End of Serial Buffer
        /// <summary>
        /// The most recently extracted frame, from the length byte up to and including the
        /// checksum.
        /// </summary>
        private byte[] DataReceived;
        private string[] _AvailablePorts;  //Available Ports
        /// <summary>
        /// Position in AvailablePorts during a scan; it is a byte, so scans address at most 256
        /// ports.
        /// </summary>
        private byte PortIndex;                     //Index of port in procedure of scanning
        private string CurrentPortName;                     //CurrentPortName
        /// <summary>
        /// Default number of full scan passes; DeviceWasNotFound counts Retries down from here and
        /// stops at zero.
        /// </summary>
        public static readonly int MaxNumberOfRetries = 4;              //max number of retries before shutting down

        /// <summary>
        /// Timer ticks spent in WaitForReply on the current port; above 8 the scan moves on.
        /// </summary>
        private byte AutoConnectCounter;            //wait counter to reply
        /// <summary>
        /// Scan state read by every timer tick and set both by the timer and by OnDataReceived on
        /// the reader thread.
        /// </summary>
        private AutoConnectStates AutoConnectState; //state machine of auto connect

        private System.Threading.Timer AutoDetectTimer;              //timer for autodetect procedure
        /// <summary>
        /// Set when the last successful port is in the port list; the first attempt then uses that
        /// port and SearchInNextPort clears the flag without moving PortIndex.
        /// </summary>
        private bool ConnectToLastPort;             //flag used before start scanning ports, to indicate whether we want to start at the last oppened port or at the beggining
        private System.Threading.TimerCallback AutoDetectTimerDelegate; //delegate of autodetect timer
        /// <summary>
        /// Gates IsPortOpen independently of the handle, so disconnect and close paths can report
        /// the port closed at once.
        /// </summary>
        private bool USBIsConnected;
        /// <summary>
        /// Reentrance guard for AutoDetectTimerProcess, since timer callbacks can overlap when a
        /// tick runs longer than the period.
        /// </summary>
        private bool infunc = false;
        /// <summary>
        /// Logger runs at 38400 baud and Coordinator at 115200; scanning toggles between them.
        /// </summary>
        public SerialModeEnum SerialMode;           //serial mode -- by default: Logger
        DateTime LogClock = DateTime.Now;
        int Retries = MaxNumberOfRetries;
        private DateTime ReadSerialLogTime = DateTime.MinValue;
        /// <summary>
        /// Optional test set by the host; ports it reports true for are skipped during scanning.
        /// </summary>
        public static IsGSMCOMPortDelegate IsGSMCOMPort = null;

        /// <summary>
        /// When set, writes go over this device, incoming data arrives through its OnDataReceived
        /// event, and IsPortOpen returns true.
        /// </summary>
        private TCPToComDevice TCPIPDevice;

        /// <summary>
        /// Device type taken from byte 10 of the last hello reply, or CoolTrak when byte 11's low
        /// nibble is 7 outside Logger mode.
        /// </summary>
        private DeviceTypeEnum DetectedDeviceType;

        public string[] AvailablePorts
        {
            get { return _AvailablePorts; }
            set { _AvailablePorts = value; }
        }

        #endregion

        #region Init

        /// <summary>
        /// Constructor of SerialPortManager
        /// </summary>
        /// <param name="SerialMode"></param>
        public SerialPortManager(SerialModeEnum SerialMode)
        {
            // ObjectID records this instance's place in creation order.
            ObjectCount++;
            ObjectID = ObjectCount;

            this.SerialMode = SerialMode;

            // The port object exists from here on but is not opened until ConnectToPort runs.
            SerialPortAsFile = new Win32FileComPort();

            // Starts the polling worker immediately; it keeps running until Dispose cancels it or
            // Close(true) sets the port object to null.
            InitializeDataArrivedListener();

            if (SerialMode == SerialModeEnum.Logger)
                SetCommunicationToLogger();

            // Starts as connected so that IsPortOpen depends only on the handle until a disconnect
            // or close clears it.
            USBIsConnected = true;
            ConnectionStatus = AutoConnectStates.DeviceWasNotFound;
            // Each instance gets its own buffer, empty because both indices are zero.
            SerialBuffer = new byte[SerialBufferSize];
            StartSerialBufferIndex = EndSerialBufferIndex = 0;

            //AutoDetect related
            AutoDetectTimerDelegate = new System.Threading.TimerCallback(AutoDetectTimerProcess);
        }

        /// <summary>
        /// Change the mode of serial port to Logger Mode
        /// </summary>
        public void SetCommunicationToLogger()
        {
            // Sets the mode before the baud so a later toggle in AutoDetectTimerProcess picks the
            // opposite mode.
            SerialMode = SerialModeEnum.Logger;
            if (this.SerialPortAsFile != null)
            {
                // A change of BaudRate is made before the port is reopened in WaitForReply, so the
                // next Open uses the new rate.
                this.SerialPortAsFile.BaudRate = 38400;
            }
            this.WriteToLog("SetCommunicationToLogger\n");
        }
        /// <summary>
        /// Change the mode of serial port to Coordinator Mode
        /// </summary>
        public void SetCommunicationToCoordinator()
        {
            SerialMode = SerialModeEnum.Coordinator;
            if (this.SerialPortAsFile != null)
            {
                // Coordinator mode uses the higher rate; AutoDetectTimerProcess calls this when
                // the logger rate got no reply.
                this.SerialPortAsFile.BaudRate = 115200;
            }
            this.WriteToLog("SetCommunicationToCoordinator\n");
        }

        /// <summary>
        /// True exactly when a TCPToComDevice is set; it switches IsPortOpen, WriteData, Close and
        /// the hello-reply checks to their GSM behavior.
        /// </summary>
        public bool GSMDeviceActive { get { return TCPIPDevice != null; } }


        /// <summary>
        /// Setting the same device again does not subscribe twice, because the handler is added
        /// only when the reference changes; passing null returns to COM-port operation.
        /// </summary>
        public void SetGSMMode(TCPToComDevice TCPIPDevice)
        {
            if (TCPIPDevice != null)
            {
                if (this.TCPIPDevice != TCPIPDevice)
                {
                    this.TCPIPDevice = TCPIPDevice;
                    // Bytes from the TCP device are fed into the same circular buffer and parser
                    // as serial bytes.
                    TCPIPDevice.OnDataReceived += this.OnDataReceived;
                }
            }
            else
            {
                this.TCPIPDevice = TCPIPDevice;
            }
        }

        #endregion

        #region Write functions

        /// <summary>
        /// Wraps a payload of two or more bytes as a frame: prepends a length byte counting itself,
        /// the payload and the checksum, then appends the low byte of the sum of all bytes so far.
        /// For the ACK payload 0x31 0x00 the length is 4 and the sum 4+0x31+0=0x35, giving 04 31 00
        /// 35. Shorter lists are left unchanged.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void AddLengthAndCRC(List<byte> ByteList)
        {
            // A list of fewer than two bytes gets no length or checksum byte.
            if (ByteList.Count < 2)
                return;

            // Count+2 covers this length byte and the checksum byte still to be added, matching
            // OnDataReceived, where the length byte counts itself and the checksum.
            ByteList.Insert(0, (byte)(ByteList.Count + 2));

            // Summed in a long and truncated when appended, which keeps only the sum modulo 256;
            // the receiver checks the same way.
            long CRC = 0;
            for (ushort i = 0; i < ByteList.Count ; i++ )
            {
                CRC = CRC + ByteList[i];

            }

            ByteList.Add((byte) CRC);
        }

        /// <summary>
        /// Sends opcode 50 (0x32) with a reserved zero, framed as 04 32 00 36; OnDataReceived sends
        /// it after a checksum mismatch.
        /// </summary>
        public void SendNACKCheckSum()
        {
            List<byte> CommandByteList = new List<byte>();

            //Op code
            CommandByteList.Add(50);

            //Reserved
            CommandByteList.Add(0);

            AddLengthAndCRC(CommandByteList);
            WriteData(CommandByteList);
        }

        /// <summary>
        /// Sends opcode 51 (0x33) with a reserved zero, framed as 04 33 00 37 behind the sync
        /// header.
        /// </summary>
        public void SendNACKOpCode()
        {
            List<byte> CommandByteList = new List<byte>();

            //Op code
            CommandByteList.Add(51);

            //Reserved
            CommandByteList.Add(0);

            AddLengthAndCRC(CommandByteList);

            WriteData(CommandByteList);
        }

        /// <summary>
        /// Sends opcode 49 (0x31), framed as 04 31 00 35; OnDataReceived sends it before the bye
        /// message when a device's module is not activated.
        /// </summary>
        public void SendACKOpCode()
        {
            List<byte> CommandByteList = new List<byte>();

            //Op code
            CommandByteList.Add(49);

            //Reserved
            CommandByteList.Add(0);

            AddLengthAndCRC(CommandByteList);

            WriteData(CommandByteList);
        }

        /// <summary>
        /// Logs the outgoing bytes in hex; WriteData calls it after inserting the sync header, so
        /// the dump includes the four header bytes.
        /// </summary>
        private void PrintSentCommandToBuffer(List<byte> CommandByteList)
        {
            try
            {
                // Returns at once unless debug printing is enabled, so the hex string is built
                // only when it will be logged.
                if (!SettingsFile.BaseSettings.PrintDEBUGMessages)
                    return;

                string PrintBuffer = "";
                for (int i = 0; i < CommandByteList.Count; i++)
                    PrintBuffer = PrintBuffer + CommandByteList[i].ToString("X2") + " ";

                PrintBuffer = "%%%PC->Device " + PrintBuffer + "\n";
                this.WriteToLog(PrintBuffer);
            }
            catch (Exception error)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("Error #1587: " + error.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        /// <summary>
        /// write str to device log
        /// </summary>
        /// <param name="str">log</param>
        public void WriteToLog(string str)
        {
            // Any exception raised while firing InfoMessageEvent is written to the console instead
            // of reaching the caller, so logging never stops the reader or timer threads.
            try
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    InfoMessageEvent(this, new InfoMessageEventArgs(str, false));
            }
            catch (Exception error) { Console.Write(error.Message); }
        }

        /// <summary>
        /// Lazily created by WriteToCommunicationLog when debug printing is on; Close asks it to
        /// save its entries.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LogFileForm myLogFileForm = null;
        /// <summary>
        /// Adds a line of the form "[COM3] - PC-&gt;D - 04 11 00 15 " to the log form; WriteData
        /// passes frames without the sync header, and OnDataReceived passes parsed frames after the
        /// scan has finished.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void WriteToCommunicationLog(byte[] MessageByteArray, bool PC2Device)
        {
            try
            {
                string PortNameStr = "[" + CurrentPortName + "] - ";
                string messagedirection = "";
                if (PC2Device)
                    messagedirection += "PC->D - ";
                else
                    messagedirection += "D->PC - ";
                
                PortNameStr += messagedirection;
                PortNameStr += ByteArrayToHexString(MessageByteArray);

                // The line is built every time but shown only in debug mode; the form is created
                // for the current port on first use.
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    if (myLogFileForm == null)
                        myLogFileForm = new LogFileForm(CurrentPortName, false);

                    myLogFileForm.SetInfoText(PortNameStr);
                }
            }
            catch (Exception error)
            {
                Console.Write(error.Message);
            }
        }

        /// <summary>
        /// Check if serial port is open
        /// </summary>
        /// <returns></returns>
        public bool IsPortOpen()
        {
            // A TCP device counts as open regardless of the COM port, so WriteData and the scan
            // always use it.
            if (GSMDeviceActive)
                return true;

            // Both the connected flag and the handle must agree; Close and USBWasDisconnected
            // clear the flag even if the handle closes later or not at all.
            return USBIsConnected && SerialPortAsFile.IsOpen();
        }

        /// <summary>
        /// Check if serial port is busy
        /// </summary>
        /// <param name="PortName"></param>
        /// <returns></returns>
        public bool PortIsBusy(string PortName)
        {
            // True only when the named port is this manager's current port and the link is open,
            // which lets callers avoid opening a port already held here.
            return PortName == CurrentPortName && IsPortOpen();
        }

        #endregion

        #region Auto Detect

        /// <summary>
        /// Handles loss of the link: empties the receive buffer, reports DeviceWasNotFound, closes
        /// the port without discarding the port object, then records the port name in the
        /// disconnections log.
        /// </summary>
        public void USBWasDisconnected()
        {
            try
            {
                USBIsConnected = false;
                // Dropping buffered bytes keeps a partial frame from the lost link from joining
                // bytes of a later connection.
                StartSerialBufferIndex = EndSerialBufferIndex = 0;
                WriteToLog("Coordinator Was Disconnected\n");
                ConnectionStatus = AutoConnectStates.DeviceWasNotFound;
                ConnectionStatusEvent(this, new EventArgs());
                // Close(false) keeps SerialPortAsFile, so the listener keeps running and a later
                // scan can reopen the port.
                Close(false);

                // "x" is the logged name when there is no port object.
                string DisconnectedPortName = "x";
                if (SerialPortAsFile != null)
                    DisconnectedPortName = SerialPortAsFile.PortName;

                SettingsFile.WriteToDisconnectionsLog("- SerialPortManager USBWasDisconnected - " + DisconnectedPortName);

                // An alert mail with the port name is sent only when both the per-minute save and
                // the disconnection-email settings are on.
                if (SettingsFile.LabProcessDataFilesSaveEveryMinute && SettingsFile.LabProcessDisconnectionEmails)
                    SettingsFile.BaseSettings.EmailSettings.SendEmail("alerts@mail.example", "USBWasDisconnected", DisconnectedPortName);
            }
            catch (Exception error)
            {
                WriteToLog("Error USBWasDisconnected\n" + error.Message);
            }
        }

        /// <summary>
        /// Ignores disconnect notices for any TCP device other than the one currently set.
        /// </summary>
        public void USBWasDisconnected(TCPToComDevice TCPIPDevice)
        {
            try
            {
                if (this.TCPIPDevice != TCPIPDevice)
                    return;

                SettingsFile.WriteToDisconnectionsLog("- SerialPortManager USBWasDisconnected TCPIPDevice");
                USBWasDisconnected();
            }
            catch (Exception error)
            {
                WriteToLog("Error USBWasDisconnected\n" + error.Message);
            }
        }

        /// <summary>
        /// Ignores disconnect notices for other COM ports, so several managers can share one
        /// notification source.
        /// </summary>
        public void USBWasDisconnected(string PortName)
        {
            try
            {
                // Only this manager's own port counts as disconnected.
                if (SerialPortAsFile.PortName != null)
                    if (SerialPortAsFile.PortName == PortName)
                    {
                        SettingsFile.WriteToDisconnectionsLog("- SerialPortManager USBWasDisconnected " + PortName);
                        USBWasDisconnected();
                    }
            }
            catch (Exception error)
            {
                WriteToLog("Error USBWasDisconnected\n" + error.Message);
            }
        }

        /// <summary>
        /// Looks up the COM number Windows assigned to a USB device with the given vendor ID,
        /// product ID and serial string. It tries the composite-device key first and then the plain
        /// key, reads the PortName value and parses what follows its first three characters, so
        /// "COM12" gives 12. It returns -1 when the USB key or the device key is missing or the
        /// value is three characters or shorter.
        /// </summary>
        private int GetPortNumXP2000Vista(int vid, int pid, string ser)
        {
            string regString;

            RegistryKey hklm = Registry.LocalMachine;

            // The Enum\USB key is opened read-only; a null result skips the lookup and leaves -1.
            hklm = hklm.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum\\USB\\", false);

            int rc = -1;

            if (hklm != null)
            {
                // Change the space character to underscore for Vista OS.
                ser = ser.Replace(' ', '_');

                //Composite device?
                regString = "Vid_" + vid.ToString("x4") + "&Pid_" + pid.ToString("x4") +
                          "&Mi_00\\" + ser + "_00\\Device Parameters\\";

                // For vid 0x1234, pid 0xABCD and serial "AB 1" the composite path is
                // Vid_1234&Pid_abcd&Mi_00\AB_1_00\Device Parameters\; IDs are written as four
                // lowercase hex digits.
                RegistryKey lk = hklm.OpenSubKey(regString, false);

                //Composite device failed, try the normal device
                if (lk == null)
                {
                    // The plain form drops the &Mi_00 interface part and the _00 suffix on the
                    // serial.
                    regString = "Vid_" + vid.ToString("x4") + "&Pid_" + pid.ToString("x4") +
                           "\\" + ser + "\\Device Parameters\\";
                    lk = hklm.OpenSubKey(regString, false);
                }


                //Found a registry key
                if (lk != null)
                {
                    String PortValue = (String)lk.GetValue("PortName");

                    // Assumes a three-letter prefix such as "COM"; Convert.ToInt32 throws if the
                    // rest is not a number.
                    if (PortValue.Length > 3)
                        rc = Convert.ToInt32(PortValue.Substring(3));

                    lk.Close();
                }

                hklm.Close();
            }

            return rc;
        }

        #endregion

        /// <summary>
        /// Changes a USB serial string of "0001" to "0005" on the single attached bridge device,
        /// then resets the device. It does nothing unless the manufacturing library sits next to
        /// the executable and exactly one device is attached, and returns true only when the new
        /// serial was written.
        /// </summary>
        private bool ChangeDaqLinkSerialCode()
        {
            bool ChangeSerialIsCompleted = false;
            try
            {
                // Checking for the library file first means a missing library yields false instead
                // of a DllNotFoundException.
                System.IO.FileInfo File1 = new System.IO.FileInfo(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\CP210xManufacturing.DLL");
                if (!File1.Exists)
                    return false;

                Int32 iNumDevs = 0;

                // The count must succeed and be exactly one, so the device at index 0 is known to
                // be the only candidate.
                if (CP210x_GetNumDevices(ref iNumDevs) == CP210x_SUCCESS && iNumDevs == 1)
                {
                    IntPtr myHandle = new IntPtr(4);
                    if (CP210x_Open(0, ref myHandle) == CP210x_SUCCESS)
                    {
                        // 63-byte buffer for the serial string; len receives the number of bytes
                        // actually read.
                        byte[] myBuffer = new byte[0x3F];
                        byte len = 0;
                        bool ConvertToASCII = true;

                        // Only a four-character serial equal to "0001" qualifies; any other serial
                        // is left as it is.
                        if (CP210x_GetDeviceSerialNumber(myHandle, myBuffer, ref len, ConvertToASCII) == CP210x_SUCCESS && len == 4 && myBuffer[0] == '0' && myBuffer[1] == '0' && myBuffer[2] == '0' && myBuffer[3] == '1')
                        {
                            // Only the last character changes, so the written serial keeps the
                            // same length.
                            myBuffer[3] = (byte)'5';
                            if (CP210x_SetSerialNumber(myHandle, myBuffer, len, ConvertToASCII) == CP210x_SUCCESS)
                            {
                                WriteToLog("USB Serial number was changed\n");

                                //read it again to verify that it was changed:
                                CP210x_GetDeviceSerialNumber(myHandle, myBuffer, ref len, ConvertToASCII);

                                ChangeSerialIsCompleted = true;
                                // The device is reset after the write so that the new serial takes
                                // effect.
                                CP210x_Reset(myHandle);

                            }
                        }
                    }
                    // The handle is closed in every case where the single-device check passed,
                    // whether or not Open or the rewrite succeeded.
                    CP210x_Close(myHandle);
                }
            }
            catch (Exception error)
            {
                // Errors, such as a failure to load the library, are shown to the user and the
                // method returns false.
                MessageBox.Show("ChangeDaqLinkSerialCode Error\n" + error.Message, SettingsFile.BaseSettings.ProductName);
            }
            return ChangeSerialIsCompleted;
        }

        #region bottom of serial port manager

        /// <summary>
        /// this function is called when the BackgroundWorker starts running
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataArrivedListener_DoWork(object sender, DoWorkEventArgs e)
        {
            int source = 0;
            WriteToLog("DataArrivedListener STARTED");
            // Loops until Dispose requests cancellation or Close(true) sets the port object to
            // null; each pass reads exactly the byte count the driver reports and hands it to
            // OnDataReceived.
            while (SerialPortAsFile != null && !DataArrivedListener.CancellationPending)
            {
                source = 1;
                try
                {
                    source = 2;
                    source = 3;
                    // source records the last step reached so that the error log line identifies
                    // where an exception occurred.
                    DataArrivedListenerCounter++;
                    UInt32 NumberOfBytesToRead = 0;
                    source = 4;
                    // Zero bytes waiting skips the read and goes straight to the sleep.
                    NumberOfBytesToRead = SerialPortAsFile.GetInBufferCount();
                    source = 5;
                    if (NumberOfBytesToRead > 0)
                    {
                        source = 6;
                        byte[] DataArray = new byte[NumberOfBytesToRead];
                        source = 7;
                        UInt32 uNumBytesRead = 0;
                        source = 8;
                        // The buffer is sized to the reported count, so a full read fills it
                        // exactly.
                        SerialPortAsFile.Read(DataArray, NumberOfBytesToRead, out uNumBytesRead);
                        source = 9;
                        // A short read is logged and its bytes are discarded rather than parsed,
                        // so the parser never sees a partial chunk.
                        if (uNumBytesRead == NumberOfBytesToRead)
                        {
                            source = 10;

                            // Parsing runs on this worker thread, so DataReceivedEvent handlers
                            // are also called on it.
                            OnDataReceived(DataArray);
                            source = 11;
                        }
                        else
                        {
                            source = 12;
                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                WriteToLog("Error DataArrivedListener_DoWork - reading bytes from serial connection. >>>>>>>>>> NumberOfBytesToRead = " + NumberOfBytesToRead.ToString() + " BytesRead = " + uNumBytesRead.ToString());
                        }
                        source = 13;
                    }
                    source = 14;
                    // The sleep sets the poll rate; after an exception the loop continues without
                    // this sleep.
                    Thread.Sleep(SerialPortManager.DATA_POLLING_INTERVAL);
                    source = 15;
                }
                catch (Exception error)
                {
                    // An exception does not end the loop; it is logged and polling goes on.
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                        WriteToLog("DataArrivedListener ERROR " + source + " : " + error.Message);
                    e.Result = false;

                }
            }

            // These two log lines show which loop condition ended the worker.
            if (SerialPortAsFile != null)
                WriteToLog("SerialPortAsFile != null");

            if (!DataArrivedListener.CancellationPending)
                WriteToLog("!DataArrivedListener.CancellationPending");

            // Always overwrites any false set by an earlier exception, so a normal exit reports
            // true.
            e.Result = true;
        }

        /// <summary>
        /// lets handle when data is arrived so we can parse it
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataArrivedListener_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Result is read with ?. because it is null when DoWork itself threw.
            WriteToLog("DataArrivedListener COMPLETED (Canceled: " + e.Cancelled.ToString() + ", Result: " + e.Result?.ToString() + ")");
        }

        /// <summary>
        /// read Message from serial port when timer tick
        /// </summary>
        /// <param name="stateInfo"></param>
        private void RecvTimer_Tick(object stateInfo)
        {
            try
            {
                // Skips a tick while the previous one is still reading, so two ticks never write
                // into the receive buffer at once.
                if (inReadTimer) return;
                inReadTimer = true;
                UInt32 NumberOfBytesToRead = 0;

                if (SerialPortAsFile != null)
                {
                    // Reads the whole waiting count in one call, the same way the listener worker
                    // does.
                    NumberOfBytesToRead = SerialPortAsFile.GetInBufferCount();
                    if (NumberOfBytesToRead > 0)
                    {

                        byte[] DataArray = new byte[NumberOfBytesToRead];

                        UInt32 uNumBytesRead;

                        SerialPortAsFile.Read(DataArray, NumberOfBytesToRead, out uNumBytesRead);
                        // As in the listener, a short read is only logged and its bytes are not
                        // parsed.
                        if (uNumBytesRead == NumberOfBytesToRead)
                        {
                            if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                WriteToLog("READ " + NumberOfBytesToRead.ToString() + " BYTES:" + ByteArrayToHexString(DataArray));

                            OnDataReceived(DataArray);
                        }
                        else
                            WriteToLog(">>>>>>>>>>>>>>>>>>>>>>>> NumberOfBytesToRead = " + NumberOfBytesToRead.ToString() + " BytesRead = " + uNumBytesRead.ToString());
                    }
                }
                return;
            }
            catch (Exception error)
            {
                WriteToLog("Error #1588: " + error.Message);
                return;
            }
            finally
            {
                // Cleared in finally so an exception cannot leave the guard set and block every
                // later tick.
                inReadTimer = false;
            }
        }

        /// <summary>
        /// Close serial port connection
        /// </summary>
        public void Close(bool OnCloseApplication)
        {
            try
            {
                // Traffic counters restart with each close; ConnectToPort resets them again before
                // each attempt.
                ReceivedByteCount = 0;
                SentByteCount = 0;
                // Clearing the flag makes IsPortOpen false at once, including for writes from
                // other threads.
                USBIsConnected = false;

                // With a TCP device active the COM handle is left untouched.
                if (!GSMDeviceActive && SerialPortAsFile != null && SerialPortAsFile.IsOpen())
                    SerialPortAsFile.Close();

                // Only application shutdown drops the port object; the listener loop tests for
                // null and exits on its next pass.
                if (OnCloseApplication)
                {
                    SerialPortAsFile = null;
                }
                
                // Saves the communication log form's contents whenever the link closes.
                if(myLogFileForm != null)
                    myLogFileForm.SaveLogArray(true);
            }
            catch (Exception error)
            {
                WriteToLog(SettingsFile.BaseSettings.GetString("MSG444") + error.Message);
            }
        }

        /// <summary>
        /// Dispose the current serial port manager
        /// </summary>
        public void Dispose()
        {
            WriteToLog("SerialPortManager - Dispose");
            // Cancellation is only a request; the worker sees CancellationPending at the top of
            // its next loop pass, within about one polling interval.
            if (DataArrivedListener != null && DataArrivedListener.IsBusy)
            {
                WriteToLog("SerialPortManager - Dispose 1");
                DataArrivedListener.CancelAsync();
                WriteToLog("SerialPortManager - Dispose 2");
                // Disposing does not wait for the worker; it finishes its current pass and exits
                // at the next cancellation check.
                DataArrivedListener.Dispose();
                WriteToLog("SerialPortManager - Dispose 3");
            }
            WriteToLog("SerialPortManager - EndDispose");
        }

        /// <summary>
        /// write List of bytes data to device
        /// </summary>
        /// <param name="ByteList">List of bytes</param>
        /// <returns>indication that write process was successful</returns>
        public bool WriteData(List<byte> ByteList)
        {
            try
            {
                // No write is tried unless IsPortOpen is true, which is always the case when a TCP
                // device is set.
                if (!IsPortOpen())
                {
                    WriteToLog("WriteData - close\n");
                    return false;
                }

                // The communication log shows the frame without the sync header, because the
                // header is inserted afterwards.
                WriteToCommunicationLog(ByteList.ToArray(), true);

                // Inserts into the caller's list, so after the call the list begins with the four
                // header bytes.
                ByteList.InsertRange(0, SyncHeaderByteArray);
                UInt32 nSent = 0;
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                    PrintSentCommandToBuffer(ByteList);

                // Only the GSM path adds to SentByteCount and logs the running totals.
                if (GSMDeviceActive)
                {
                    bool WriteIsOk = TCPIPDevice.Write(ByteList.ToArray());
                    if (WriteIsOk)
                    {
                        SentByteCount += ByteList.Count;
                        if (GSMDeviceActive)
                            WriteToLog(GetCommunicationStatusString());
                        return true;
                    }
                    else
                    {
                        WriteToLog("WriteData - !(TCPIPDevice.Write(ByteList.ToArray()))\n");
                        return false;
                    }
                }
                else
                {
                    // A serial write succeeds only when the number of bytes sent equals the full
                    // frame length including the header.
                    SerialPortAsFile.WriteData(ByteList.ToArray(), (uint)ByteList.Count, out nSent);
                    if (nSent != ByteList.Count)
                    {
                        WriteToLog("WriteData - (nSent != ByteList.Count)\n");
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception error)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    WriteToLog("Error #1586: " + error.Message);
                }
                // Exceptions become a false return, so callers only need to test the result.
                return false;
            }
        }

        #endregion

        #region Serial Read
        /// <summary>
        /// Print the content of serial buffer
        /// </summary>
        /// <returns>information string</returns>
        private string PrintBuffer()
        {
            string PrintBuffer = "";

            int i = StartSerialBufferIndex;
            int j = EndSerialBufferIndex;
            int NumOfBytesToPrint = 0;

            // Walks from Start to End, wrapping at SerialBufferSize, so a buffer with Start=9998
            // and End=2 prints the four bytes at 9998, 9999, 0 and 1.
            while (i != j)
            {
                NumOfBytesToPrint++;
                PrintBuffer = PrintBuffer + SerialBuffer[i].ToString("X2") + " ";
                i = (i + 1) % SerialBufferSize;
            }

            // The reported size is the number of bytes between the indices, not the buffer
            // capacity.
            PrintBuffer = "Start = " + StartSerialBufferIndex.ToString("d") + " End = " + EndSerialBufferIndex.ToString("d") + " BufferSize = " + NumOfBytesToPrint.ToString("d") + " " + PrintBuffer;
            return PrintBuffer;
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Debug-only dump of a frame parsed during the scan, before its hello-reply checks.
        /// </summary>
        private void PrintReceivedByteArray(byte[] ReceivedByteArray)
        {
            if (!SettingsFile.BaseSettings.PrintDEBUGMessages)
                return;

            string ByteArrayAsString = "Device -> PC: " + ByteArrayToHexString(ReceivedByteArray) + "\n";
            this.WriteToLog(ByteArrayAsString);
        }

        /// <summary>
        /// Formats each byte as two uppercase hex digits followed by a space, so {0xA1, 0x05} gives
        /// "A1 05 " with a trailing space; an empty array gives "".
        /// </summary>
        private string ByteArrayToHexString(byte[] ReceivedByteArray)
        {
            string ByteArrayAsString = "";
            for (int ReceivedArrayIndex = 0; ReceivedArrayIndex < ReceivedByteArray.Length; ReceivedArrayIndex++)
                ByteArrayAsString = ByteArrayAsString + ReceivedByteArray[ReceivedArrayIndex].ToString("X2") + " ";

            return ByteArrayAsString;
        }

        /// <summary>
        /// Chooses the software record by device type (CoolTrak, DaqLink for USB910 or USB920,
        /// otherwise DataNet) and validates it. On failure it reports the scan as unsuccessful and
        /// calls FinishedScanningForDevices for DataNet and DaqLink. OnDataReceived restarts the
        /// full scan only when this returns true.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool CheckRegistration(DeviceTypeEnum DetectedDeviceType)
        {
            Software software;
            if (DetectedDeviceType == DeviceTypeEnum.CoolTrak)
                software = SettingsFile.DataNetAPISettings.CoolTrakSoftwareInfo;
            else if (DetectedDeviceType == DeviceTypeEnum.USB910 || DetectedDeviceType == DeviceTypeEnum.USB920)
                software = SettingsFile.DataNetAPISettings.DaqLinkSoftwareInfo;
            else
                software = SettingsFile.DataNetAPISettings.DataNetSoftwareInfo;

            bool RegIsValid = Validation.CheckRegistration(software);
            if (!RegIsValid)
            {
                if (FinishedScanningComPortEvent != null)
                    FinishedScanningComPortEvent(false, CurrentPortName);

                //when in software validation mode
                if (FinishedScanningForDevices != null)
                {
                    // Both products are reported no matter which device type failed, so a
                    // validation listener sees each of them.
                    FinishedScanningForDevices(SettingsFile.DataNetAPISettings.DataNetSoftwareInfo);
                    FinishedScanningForDevices(SettingsFile.DataNetAPISettings.DaqLinkSoftwareInfo);
                }
            }
            return RegIsValid;
        }

        /// <summary>
        /// Decides from the activation states copied when the scan timer started: a type counts as
        /// activated when its state is None or TrialNotConfigured. CoolTrak also needs
        /// CoolTrakEnabled in the base settings.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool IsModuleActivated(DeviceTypeEnum DetectedDeviceType)
        {
            if (DetectedDeviceType == DeviceTypeEnum.CoolTrak)
                return SettingsFile.BaseSettings.CoolTrakEnabled && (this.CoolTrakActivationState == SoftwareSpace.Software.ValidationResult.None || this.CoolTrakActivationState == SoftwareSpace.Software.ValidationResult.TrialNotConfigured);

            // USB910 and USB920 use the DaqLink state; every other type falls through to the
            // DataNet state.
            if (DetectedDeviceType == DeviceTypeEnum.USB910 || DetectedDeviceType == DeviceTypeEnum.USB920)
                return (this.DaqLinkActivationState == SoftwareSpace.Software.ValidationResult.None || this.DaqLinkActivationState == SoftwareSpace.Software.ValidationResult.TrialNotConfigured);

            return (this.DataNetActivationState == SoftwareSpace.Software.ValidationResult.None || this.DataNetActivationState == SoftwareSpace.Software.ValidationResult.TrialNotConfigured);
        }

        /// <summary>
        /// Data reception as reaction to message from device
        /// </summary>
        /// <param name="ReceivedByteArray">Message</param>
        public void OnDataReceived(byte[] ReceivedByteArray)
        {
            // Appends the bytes to the circular buffer, then pulls out as many complete frames as
            // it can. A frame is the sync header, a length byte counting itself and the checksum,
            // the payload, and a checksum equal to the other counted bytes summed modulo 256.
            // During a scan, frames are tested as hello replies; after DeviceWasFound they go
            // straight to DataReceivedEvent. Incomplete frames stay buffered for the next call.
            try
            {
                if (ReceivedByteArray == null)
                    return;

                if (ReceivedByteArray.Length == 0)
                    return;

                // With a TCP device, incoming byte counts are tallied and the totals logged on
                // every chunk.
                if (GSMDeviceActive)
                {
                    this.ReceivedByteCount += ReceivedByteArray.Length;
                    this.WriteToLog(GetCommunicationStatusString());
                }

                // Each byte is written at End before End moves; when the next slot would reach
                // Start the copy stops and the rest of the chunk is dropped.
                for (int i = 0; i < ReceivedByteArray.Length; i++)
                {
                    SerialBuffer[EndSerialBufferIndex] = ReceivedByteArray[i];
                    if (EndSerialBufferIndex + 1 == StartSerialBufferIndex)
                        break;

                    EndSerialBufferIndex = (EndSerialBufferIndex + 1) % SerialBufferSize;
                }

                // Loops until the buffer is empty or a partial frame remains; fewer than seven
                // buffered bytes, counted across the wrap point, are not enough to read a header
                // and size, so the method returns and waits for more.
                while (StartSerialBufferIndex != EndSerialBufferIndex)
                {
                    //There are not enough bytes to read header + size
                    if ((StartSerialBufferIndex < EndSerialBufferIndex) && ((EndSerialBufferIndex - StartSerialBufferIndex) < 7) ||
                        (EndSerialBufferIndex < StartSerialBufferIndex) && ((SerialBufferSize - StartSerialBufferIndex + EndSerialBufferIndex) < 7))
                        return;

                    // Each of the four header bytes is read modulo the buffer size, so a header
                    // split across the end of the buffer still matches.
                    if (SerialBuffer[StartSerialBufferIndex] != SerialPortManager.SyncHeaderByteArray[0] ||
                        SerialBuffer[(StartSerialBufferIndex + 1) % SerialBufferSize] != SerialPortManager.SyncHeaderByteArray[1] ||
                        SerialBuffer[(StartSerialBufferIndex + 2) % SerialBufferSize] != SerialPortManager.SyncHeaderByteArray[2] ||
                        SerialBuffer[(StartSerialBufferIndex + 3) % SerialBufferSize] != SerialPortManager.SyncHeaderByteArray[3]) //no header was detected. next byte
                    {
                        WriteToLog("!!! No header was detected - " + SerialBuffer[StartSerialBufferIndex].ToString("X2") + " " + SerialBuffer[(StartSerialBufferIndex + 1) % SerialBufferSize] .ToString("X2")+ " " + SerialBuffer[(StartSerialBufferIndex + 2) % SerialBufferSize] .ToString("X2")+ " " + SerialBuffer[(StartSerialBufferIndex + 3) % SerialBufferSize].ToString("X2") + " ");
                        // On a mismatch only one byte is dropped, so the search resumes at the
                        // next position and a header that starts mid-garbage is still found.
                        StartSerialBufferIndex = (StartSerialBufferIndex + 1) % SerialBufferSize;
                    }
                    else
                    {
                        // The length byte directly after the header; it counts itself and the
                        // checksum, so a hello request's 4 means 4 more bytes after the header.
                        byte MessageSize = SerialBuffer[(StartSerialBufferIndex + 4) % SerialBufferSize];  //including checksum
                        long CheckSum = 0;

                        //Illegal Message size
                        if (MessageSize < 1 || MessageSize > 95)
                        {
                            // A length of 0 or above 95 is treated as a false header: the four
                            // header bytes are skipped and parsing stops until more data arrives.
                            WriteToLog("!!! illegal MessageSize: " + MessageSize.ToString());
                            // Only the header is skipped; the bad length byte is the first byte
                            // examined on the next call.
                            StartSerialBufferIndex = (StartSerialBufferIndex + SerialPortManager.SyncHeaderByteArray.Length) % SerialBufferSize;
                            return;
                        }

                        //Header and next message size was found -- including checksum byte -- lets check the rest of message bytes (header + messagesize + MessageSize)
                        //Not enough bytes, waiting for more bytes to arrive
                        if ((StartSerialBufferIndex < EndSerialBufferIndex) && (EndSerialBufferIndex - StartSerialBufferIndex >= (MessageSize + 4)) ||
                            (EndSerialBufferIndex < StartSerialBufferIndex) && ((SerialBufferSize - StartSerialBufferIndex + EndSerialBufferIndex) >= (MessageSize + 4)))
                        {
                            StartSerialBufferIndex = (StartSerialBufferIndex + 4) % SerialBufferSize;  //ignore header
                            // With Start=0, End=20 and length 11, 20 buffered bytes are at least
                            // 11+4, so the header is skipped and bytes 4 to 14 are copied, leaving
                            // Start at 15.
                            DataReceived = new byte[MessageSize];
                            // The byte counter is enough because the length is at most 95.
                            for (byte j = 0; j < MessageSize; j++)
                            {
                                DataReceived[j] = SerialBuffer[StartSerialBufferIndex];
                                CheckSum += DataReceived[j];
                                StartSerialBufferIndex = (StartSerialBufferIndex + 1) % SerialBufferSize;
                            }

                            // The sum covers all copied bytes, so subtracting the last byte leaves
                            // the sum of the length and payload bytes; frame 04 31 00 35 passes
                            // because 4+0x31+0 = 0x35.
                            if (((CheckSum - DataReceived[MessageSize - 1]) % 256) == DataReceived[MessageSize - 1])//checksum
                            {
                                // Hello-reply checks run only while scanning: not after
                                // DeviceWasFound, and not in DeviceWasNotFound unless a TCP device
                                // is set.
                                if(AutoConnectState != AutoConnectStates.DeviceWasFound)
                                    if(AutoConnectState != AutoConnectStates.DeviceWasNotFound || GSMDeviceActive)
                                    {
                                        PrintReceivedByteArray(DataReceived);
                                        // Frames shorter than 11 bytes cannot contain byte 10, so
                                        // they are skipped with continue and parsing goes on.
                                        if (MessageSize < 11)
                                        {
                                            WriteToLog("*** Message is too small to be hello message (" + MessageSize.ToString() + ")***\n");
                                            continue;
                                        }

                                        // Logger mode over a COM port accepts opcode 0x21 with any
                                        // byte 10, or opcode 0x2B when byte 10 is 0xFF or 0xF0;
                                        // anything else is skipped.
                                        if (SerialMode == SerialModeEnum.Logger && !GSMDeviceActive)
                                        {
                                            if (DataReceived[1] != 0x21)
                                            {
                                                if ((DataReceived[1] != 0x2B) || ((DataReceived[10] != 0xFF) && (DataReceived[10] != 0xF0)))
                                                    continue;
                                            }

                                            // Byte 10 of the reply is taken directly as the device
                                            // type.
                                            DetectedDeviceType = (DeviceTypeEnum)DataReceived[10];

                                            // An activated device ends the scan: DeviceWasFound is
                                            // picked up by the next timer tick, and this reply is
                                            // also passed on to the listeners.
                                            if(IsModuleActivated(DetectedDeviceType))
                                            {
                                                AutoConnectState = AutoConnectStates.DeviceWasFound;
                                                DataReceivedEvent(this, new DataReceivedEventArgs(DataReceived));
                                                continue;
                                            }

                                            // ACK and bye are sent before CancelAutoDetectTimer
                                            // closes the port, since WriteData refuses to write
                                            // once IsPortOpen is false.
                                            SendACKOpCode(); //PC accepts connection with coolitem, but then deactivate it
                                            SendPCByeByeMSG();
                                            CancelAutoDetectTimer();

                                            // If registration is valid a new scan over all ports
                                            // begins; returning leaves any remaining buffered
                                            // bytes unparsed.
                                            if (CheckRegistration(DetectedDeviceType))
                                                this.AutoDetectConnectedDevice(null);
                                            return;
                                        }
                                        else
                                        {
                                            // Outside Logger mode, or with a TCP device, only
                                            // opcode 0x2B with byte 10 equal to 0, 1, 2, 3, 4, 11
                                            // or 12 qualifies.
                                            if ((DataReceived[1] != 0x2B) || (DataReceived[10] != 1) && (DataReceived[10] != 2) && (DataReceived[10] != 3) && (DataReceived[10] != 4) && (DataReceived[10] != 11) && (DataReceived[10] != 12) && (DataReceived[10] != 0))
                                                continue;

                                            // Byte 11's low nibble 7 marks a CoolTrak device
                                            // whatever byte 10 says; for example 0x17 gives
                                            // CoolTrak and 0x12 uses byte 10.
                                            if ((DataReceived[11] & 0x0F) == 7)
                                                DetectedDeviceType = DeviceTypeEnum.CoolTrak;
                                            else
                                                DetectedDeviceType = (DeviceTypeEnum)DataReceived[10];

                                            if (IsModuleActivated(DetectedDeviceType))
                                            {
                                                AutoConnectState = AutoConnectStates.DeviceWasFound;
                                                DataReceivedEvent(this, new DataReceivedEventArgs(DataReceived));
                                                continue;
                                            }

                                            // Unlike the Logger branch, the timer is cancelled
                                            // before the ACK and bye messages are sent.
                                            CancelAutoDetectTimer();
                                            SendACKOpCode(); //PC accepts connection with coolitem, but then deactivate it
                                            SendPCByeByeMSG();

                                            if (CheckRegistration(DetectedDeviceType))
                                                this.AutoDetectConnectedDevice(null);
                                            return;
                                        }
                                    }

                                // Frames from a connected device, and any that reach here during
                                // the scan, go to listeners and are written to the communication
                                // log.
                                DataReceivedEvent(this, new DataReceivedEventArgs(DataReceived));
                                this.WriteToCommunicationLog(DataReceived, false);
                            }
                            else
                            {
                                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                                {
                                    byte RightChecksum = (byte)((CheckSum - DataReceived[MessageSize - 1]) % 256);
                                    byte WrongChecksum = DataReceived[MessageSize - 1];
                                    WriteToLog("*** CheckSum Error ***\n");
                                    WriteToLog("Right CheckSum = " + RightChecksum.ToString("X") + "\n");
                                    WriteToLog("Wrong CheckSum = " + WrongChecksum.ToString("X") + "\n");
                                }

                                // After a checksum error all buffered data is dropped and the
                                // indices reset, so any later frames in this buffer are lost, and
                                // a NACK is sent.
                                Array.Clear(SerialBuffer, 0, EndSerialBufferIndex);
                                StartSerialBufferIndex = EndSerialBufferIndex = 0;
                                // Opcode 0x32 tells the device its frame failed the checksum.
                                SendNACKCheckSum();
                            }
                        }
                        else
                        {
                            // The frame is incomplete; it stays in the buffer and the next call
                            // retries from the same header.
                            WriteToLog("*BREAK*!!!! waiting for more bytes to arrive\n");
                            break; //not enough bytes, waiting for more bytes to arrive
                        }
                    }
                }
                // Once the buffer is drained the indices return to zero, so later data starts at
                // the front and is less likely to wrap.
                if (StartSerialBufferIndex == EndSerialBufferIndex)
                {
                    Array.Clear(SerialBuffer, 0, EndSerialBufferIndex);
                    StartSerialBufferIndex = EndSerialBufferIndex = 0;
                }
            }
            catch (Exception error)
            {
                // Any exception ends parsing for this chunk; bytes already in the buffer remain
                // for the next call.
                WriteToLog("ERROR OnDataReceived\n" + error.Message + "\n");
            }
        }
        #endregion

        /// <summary>
        /// Counts are in bytes; SentByteCount grows only on the TCP write path, while
        /// ReceivedByteCount grows only when a TCP device is set.
        /// </summary>
        public string GetCommunicationStatusString()
        {
            return "Received Byte Count = " + ReceivedByteCount.ToString() + "\r\n" +
                    "Sent Byte Count = " + SentByteCount.ToString() + "\r\n" +
                    "Total Byte Count = " + (ReceivedByteCount + SentByteCount).ToString() + "\r\n";
        }

        /// <summary>
        /// Resets both counters; Close and ConnectToPort do the same.
        /// </summary>
        public void ClearCommunicationCounters()
        {
            ReceivedByteCount = 0;
            SentByteCount = 0;
        }

        /// <summary>
        /// cancel AutoDetect Timer manually by user
        /// </summary>
        public void CancelAutoDetectTimer()
        {
            // Stops scanning and reports the link as not found, then closes the COM port without
            // discarding the port object.
            EnableAutoDetectTimer(false);
            ConnectionStatus = AutoConnectStates.DeviceWasNotFound;
            ConnectionStatusEvent(this, new EventArgs());
            USBIsConnected = false;
            Close(false);
        }

        /// <summary>
        /// start or stop the AutoDetect Timer
        /// </summary>
        /// <param name="Enable"></param>
        private void EnableAutoDetectTimer(bool Enable)
        {
            try
            {
                if (Enable)
                {
                    // Activation states are snapshotted when scanning starts, so IsModuleActivated
                    // judges every reply in this scan by the same values.
                    DaqLinkActivationState = SettingsFile.DataNetAPISettings.DaqLinkSoftwareInfo.ActivationState;
                    DataNetActivationState = SettingsFile.DataNetAPISettings.DataNetSoftwareInfo.ActivationState;

                    if (SettingsFile.BaseSettings.CoolTrakEnabled)
                        this.CoolTrakActivationState = SettingsFile.DataNetAPISettings.CoolTrakSoftwareInfo.ActivationState;

                    DaqLinkActivationState = SettingsFile.DataNetAPISettings.DaqLinkSoftwareInfo.ActivationState;
                    DataNetActivationState = SettingsFile.DataNetAPISettings.DataNetSoftwareInfo.ActivationState;

                    if (SettingsFile.BaseSettings.CoolTrakEnabled)
                        this.CoolTrakActivationState = SettingsFile.DataNetAPISettings.CoolTrakSoftwareInfo.ActivationState;

                    // A TCP link is ticked every 3000 ms, a COM port every 150 ms.
                    int AutoDetectDueTime = GSMDeviceActive ? 3000 : 150;
                    // Due time 0 makes the first tick fire at once; the second number is the
                    // period between ticks.
                    AutoDetectTimer = new System.Threading.Timer(new System.Threading.TimerCallback(AutoDetectTimerProcess), null, 0, AutoDetectDueTime);
                }
                else if (AutoDetectTimer != null)
                {
                    // Disposing and nulling the timer lets AutoDetectConnectedDevice create a new
                    // one and reset Retries on the next scan.
                    AutoDetectTimer.Change(100000, 100000);//stop the timer
                    AutoDetectTimer.Dispose();
                    AutoDetectTimer = null;
                }
            }
            catch (Exception error)
            {
                WriteToLog("Error in EnableAutoDetectTimer: " + error.Message + "\r\nStack trace: " + error.StackTrace);
            }
        }

        /// <summary>
        /// AutoDetect timer process, scanning on every port that available.
        /// Responisble to call the functions that are used to send hello message to the Coolitem
        /// </summary>
        /// <param name="stateInfo"></param>
        public void AutoDetectTimerProcess(Object stateInfo)
        {
            // A tick that starts while another is running returns at once, because the timer can
            // run callbacks in parallel.
            if (infunc) return;
            int source = 0;
            try
            {
                infunc = true;
                // Each tick advances the scan one step: ConnectToNextPort opens a port and moves
                // to WaitForReply, WaitForReply sends hellos until OnDataReceived sets
                // DeviceWasFound or the tick limit moves to the next port, and running out of
                // ports leads to DeviceWasNotFound.
                switch (AutoConnectState)
                {
                    case AutoConnectStates.ConnectToNextPort:
                        WriteToLog("ConnectToNextPort.\n");

                        // ConnectToPort either moves to WaitForReply or calls SearchInNextPort, so
                        // PortIndex only increases until it passes the last port.
                        if (PortIndex < AvailablePorts.Length)
                        {
                            ConnectToPort();
                        }
                        else
                            AutoConnectState = AutoConnectStates.DeviceWasNotFound;

                        break;
                    // With Retries at 4, failed passes leave 3, 2 and 1 and rescan each time; the
                    // pass after that reaches 0 and stops, so there are four full passes in all.
                    case AutoConnectStates.DeviceWasNotFound:
                        WriteToLog("DeviceWasNotFound.\n");
                        Retries--;
                        if (Retries > 0)
                        {
                            WriteToLog("Retries" + Retries.ToString() + ".\n");
                            // Each new pass starts at the other baud rate.
                            if (SerialMode == SerialModeEnum.Logger)
                                SetCommunicationToCoordinator();
                            else
                                SetCommunicationToLogger();
                            // The timer is still set, so this call rebuilds the full port list and
                            // state without resetting Retries or starting a second timer; it
                            // rescans every port even if the scan began with a single named port.
                            this.AutoDetectConnectedDevice(null);
                        }
                        else
                        {
                            WriteToLog("No more Retries.\n");
                            WriteToLog("No Device Found on this port\n");

                            source = 6;
                            CancelAutoDetectTimer();
                            source = 7;
                            source = 10;

                            // A TCP session is told it ended without finding a device.
                            if (GSMDeviceActive)
                                TCPIPDevice.OnSessionEnded(false);

                            if (FinishedScanningComPortEvent != null)
                                FinishedScanningComPortEvent(false, CurrentPortName);
                            source = 11;

                        }
                        break;
                    // On a COM port, ticks 1 to 3 send hellos, tick 4 closes the port, tick 5
                    // switches baud mode and reopens it, ticks 6 to 8 send hellos again, and tick
                    // 9 moves to the next port; at 150 ms that is about 1.35 s per port.
                    case AutoConnectStates.WaitForReply:
                        WriteToLog("WaitForReply.\n");
                        AutoConnectCounter++;
                        source = 12;
                        // With a TCP device there is no close and reopen, so hellos go out on
                        // ticks 1 to 8, about 24 s at the 3000 ms period.
                        if (AutoConnectCounter > 8)
                            SearchInNextPort();
                        else
                        {
                            if (!GSMDeviceActive)
                            {
                                // Closing on tick 4 lets the next tick reopen the port at the
                                // other baud rate.
                                if (AutoConnectCounter == 4)
                                {
                                    WriteToLog("WaitForReply. CLOSE\n");
                                    if (IsPortOpen())
                                        SerialPortAsFile.Close();
                                    break;
                                }
                                else if (AutoConnectCounter > 3)
                                    if (!IsPortOpen())
                                    {
                                        // The switch sets the new BaudRate before Open, so the
                                        // reopened port uses it.
                                        if (SerialMode == SerialModeEnum.Logger)
                                            SetCommunicationToCoordinator();
                                        else
                                            SetCommunicationToLogger();

                                        try
                                        {
                                            WriteToLog("WaitForReply. OPEN\n");
                                            // A failed Open is only logged; the port stays closed,
                                            // no hello is sent, and the counter keeps climbing to
                                            // 9.
                                            this.SerialPortAsFile.Open();
                                        }
                                        catch (Exception error)
                                        {
                                            WriteToLog("ERROR DataNetAPI.SerialPortManager AutoDetectTimerProcess - " + error.Message);
                                        }
                                        break;
                                    }
                            }

                            source = 13;
                            // Sent only while the link is open; the reply is handled by
                            // OnDataReceived on the reader thread.
                            if (IsPortOpen())
                                SendPCHelloMSG();
                            source = 14;
                            WriteToLog("WaitForReply. " + AutoConnectCounter.ToString() + "\n");
                            source = 15;
                        }
                        source = 16;
                        break;
                    // Set by OnDataReceived when an activated device replied; this tick saves the
                    // port as the last one and reports the connection.
                    case AutoConnectStates.DeviceWasFound:
                        WriteToLog("DeviceWasFound.\n");
                        source = 17;
                        // EnableAutoDetectTimer(false) below nulls the timer, so any later tick
                        // already queued skips this block and the success is reported once.
                        if (AutoDetectTimer != null)
                        {
                            source = 18;
                            // Remembering the port lets the next scan try it first through
                            // ConnectToLastPort.
                            if (SettingsFile.DataNetAPISettings.LastPortName != SerialPortAsFile.PortName)
                            {
                                SettingsFile.DataNetAPISettings.LastPortName = SerialPortAsFile.PortName;
                                source = 19;
                            }

                            source = 20;
                            EnableAutoDetectTimer(false);
                            source = 25;
                            ConnectionStatus = AutoConnectStates.DeviceWasFound;
                            source = 26;
                            ConnectionStatusEvent(this, new EventArgs());
                            source = 27;
                            this.USBIsConnected = true;
                            source = 28;
                            if (FinishedScanningComPortEvent != null)
                                FinishedScanningComPortEvent(true, CurrentPortName);
                            source = 29;

                        }
                        break;
                }

                WriteToLog(".\n");
                // Cleared only at the end or in the catch, so the guard covers the whole state
                // step.
                infunc = false;
            }
            catch (Exception error)
            {
                WriteToLog("ERROR AutoDetectTimerProcess " + source.ToString() + "\n" + error.Message + "\n");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR AutoDetectTimerProcess " + source.ToString() + "\n" + error.Message, SettingsFile.BaseSettings.ProductName);
                }
                // The guard is released after an error so later ticks can continue the scan.
                infunc = false;
                return;
            }
        }

        /// <summary>
        /// cancel that timer process will try to open and write to serial connection to the current serial port,
        /// and then try to search in the next serial port
        /// </summary>
        public void SearchInNextPort()
        {
            // When the first try was the remembered port, index 0 still has to be tried, so the
            // index stays. With ports COM1 and COM3 and last port COM3, the order is COM3, COM1,
            // COM3.
            if (ConnectToLastPort)
                ConnectToLastPort = false;
            else
                PortIndex++;

            // The next tick tries the port at the new index, or reports DeviceWasNotFound if the
            // index is past the end.
            AutoConnectState = AutoConnectStates.ConnectToNextPort;
            AutoConnectCounter = 0;

            WriteToLog("SearchInNextPort (" + PortIndex.ToString() + ") - " + AvailablePorts.Length.ToString() + "\n");
        }

        /// <summary>
        /// Function that responsible for attempting to connect to serial port and to search hello message from Coolitem
        /// </summary>
        /// <returns></returns>
        private bool ConnectToPort()
        {
            try
            {
                // Counters restart for each attempt so they describe only the current port.
                ReceivedByteCount = 0;
                SentByteCount = 0;

                // With a TCP device there is no port to open; the method only moves the scan to
                // WaitForReply.
                if (!GSMDeviceActive)
                {
                    // Close(false) clears USBIsConnected, so it is set back to true before the new
                    // port is opened, or IsPortOpen would stay false.
                    Close(false);
                    this.USBIsConnected = true;
                    // Leftover bytes from the previous port are discarded so they cannot be taken
                    // as this port's reply.
                    StartSerialBufferIndex = EndSerialBufferIndex = 0;

                    string CurrentPortName;
                    if (ConnectToLastPort)
                        CurrentPortName = SettingsFile.DataNetAPISettings.LastPortName;
                    else
                        CurrentPortName = AvailablePorts[PortIndex];

                    // Ports reported by IsGSMCOMPort are skipped and are not opened here; a skipped
                    // last port ends the attempt on it, as a port that does not open does.
                    if(IsGSMCOMPort != null && IsGSMCOMPort(CurrentPortName))
                    {
                        WriteToLog("Skip GSM Port (" + CurrentPortName + ")\n");
                        this.SearchInNextPort();
                        return false;
                    }

                    WriteToLog("*** " + CurrentPortName + " Open\n");

                    // The field is set only for ports that are actually opened; logs and events
                    // use it as the port being tried.
                    this.CurrentPortName = CurrentPortName;

                    SerialPortAsFile.Open(CurrentPortName);
                    // A port that fails to open does not stop the scan; the next tick goes to the
                    // following port.
                    if (!IsPortOpen())
                    {
                        WriteToLog(CurrentPortName + " Close\n " + SerialPortAsFile.Fault);
                        this.SearchInNextPort();
                        return false;
                    }
                    else
                        WriteToLog(CurrentPortName + " Open\n");
                }

                // The wait counter was reset by SearchInNextPort or AutoDetectConnectedDevice, so
                // the hello schedule starts at tick 1.
                AutoConnectState = AutoConnectStates.WaitForReply;
            }
            catch
            {
                // Any exception while opening counts as a port without a device.
                this.SearchInNextPort();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Build hello message and call to WriteData function
        /// </summary>
        public void SendPCHelloMSG()
        {
            // Opcode 0x11 with a reserved zero becomes 04 11 00 15 behind the sync header; a reply
            // to it is what OnDataReceived tests.
            List<byte> CommandByteList = new List<byte>();

            //Op code
            CommandByteList.Add(0x11);

            //Reserved
            CommandByteList.Add(0);

            this.AddLengthAndCRC(CommandByteList);
            WriteData(CommandByteList);
        }

        /// <summary>
        /// Build goodbye message and call to WriteData function
        /// </summary>
        public void SendPCByeByeMSG()
        {
            // Built as a complete frame with its length 04 and checksum 0x19 already written, so
            // AddLengthAndCRC is not called.
            List<byte> CommandByteList = new List<byte>();

            CommandByteList.Add(0x04); //Bye Bye Message
            CommandByteList.Add(0x15); //Connectivity
            CommandByteList.Add(0x00); //Reserved
            CommandByteList.Add(0x19); //04 + 15 + 00

            WriteData(CommandByteList);
        }

        /// <summary>
        /// Byte totals read by GetCommunicationStatusString; Close, ConnectToPort and
        /// ClearCommunicationCounters reset them.
        /// </summary>
        long ReceivedByteCount = 0;
        long SentByteCount = 0;

        /// <summary>
        /// Scans only the current port's name; one retry applies when no scan timer is running.
        /// </summary>
        public void TryToReconnect()
        {
            this.AutoDetectConnectedDevice(this.SerialPortAsFile.PortName, 1);
        }

        /// <summary>
        /// Passing -1 keeps the current Retries value for a named port; a null name always restarts
        /// at MaxNumberOfRetries when the timer is started.
        /// </summary>
        public void AutoDetectConnectedDevice(string PortName)
        {
            this.AutoDetectConnectedDevice(PortName, -1);
        }
        /// <summary>
        /// begin the process of scanning for available ports, to find device
        /// </summary>
        /// <param name="PortName"></param>
        public void AutoDetectConnectedDevice(string PortName, int NumberOfRetries)
        {
            try
            {
                // With DataNet disabled, the scan is reported as failed and nothing is opened.
                if (DataNetBase.Settings.SettingsFile.DisableDataNet)
                {
                    if (FinishedScanningComPortEvent != null)
                        FinishedScanningComPortEvent(false, CurrentPortName);

                    return;
                }

                // A null name scans every COM port the system lists; a name scans only that port.
                if (PortName == null)
                {
                    AvailablePorts = AuxiliaryLibrary.COMPortInfo.GetCOMPortsInfo().Cast<COMPortInfo>().Select(comportinfo => comportinfo.Name).ToArray();
                }
                else
                {
                    // A named scan is skipped when that link is already open and connected, so
                    // repeated reconnect requests do nothing.
                    if (this.IsPortOpen() && this.ConnectionStatus == AutoConnectStates.DeviceWasFound)
                        return;

                    AvailablePorts = new string[1];
                    AvailablePorts[0] = PortName;
                }

                // Every scan, including a rescan started from DeviceWasNotFound, restarts at the
                // first port.
                PortIndex = 0;

                // With no ports at all the scan ends at once with DeviceWasNotFound and a failed
                // FinishedScanningComPortEvent.
                if (AvailablePorts.Length < 1)
                {
                    WriteToLog(SettingsFile.BaseSettings.GetString("MSG443"));
                    ConnectionStatus = AutoConnectStates.DeviceWasNotFound;
                    ConnectionStatusEvent(this, new EventArgs());
                    USBIsConnected = false;

                    if (FinishedScanningComPortEvent != null)
                        FinishedScanningComPortEvent(false, CurrentPortName);

                    return;
                }

                // If the timer is already running, these new values are picked up on its next
                // tick; this is how DeviceWasNotFound starts another pass.
                AutoConnectState = AutoConnectStates.ConnectToNextPort;
                AutoConnectCounter = 0;

                // Retries and the remembered-port choice are set only when a new timer starts, so
                // a rescan during a running scan keeps counting down.
                if (AutoDetectTimer == null)
                {
                    // The remembered port is tried first only if it is in the current list.
                    ConnectToLastPort = Array.IndexOf(AvailablePorts, SettingsFile.DataNetAPISettings.LastPortName) >= 0;

                    if (PortName == null)
                        Retries = MaxNumberOfRetries;
                    else
                    {
                        // A non-positive count leaves Retries as it was from the last scan.
                        if (NumberOfRetries > 0)
                            Retries = NumberOfRetries;
                    }

                    // Starts the timer and snapshots the activation states; the first tick runs
                    // ConnectToNextPort at once.
                    EnableAutoDetectTimer(true);
                }
            }
            catch (Exception error)
            {
                WriteToLog("ERROR SerialPortManager AutoDetectConnectedDevice - " + error.Message + "\n");
            }
        }
    }
}
