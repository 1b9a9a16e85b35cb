/*
 * Builds and parses MicroAir command messages and reports MicroAir error packets. A caller first
 * stores a command and its parameters in static fields with SetCommand. PopulateReport then writes
 * the send opcode, the command byte and any arguments taken from those statics, so every instance
 * sends the last command set. ParseAck reads the command echoed in a reply, unwraps a signed
 * command to its inner command, and updates the MicroAir device. ParseError logs or shows error
 * packets and records the last one, which a timer armed by SetCommand for SetWifiParams in
 * production mode later displays.
 */
using System;
using System.Text;
using System.Windows.Forms;

using MicroLabAPI.Devices;
using MicroLabAPI.Definitions;
using MicroLabAPI.OpCodes;
using MicroLabAPI.OpCodes.Generic;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.Settings;
using MicroLabAPI.Communication;

using System.Net;


using AuxiliaryLibrary.Tools;


using DataNetBase.Sensors;
using System.Threading;

namespace MicroLabAPI.OpCodes.EC8xx
{
    /// <summary>
    /// Parameters passed along with a command. PopulateCommand reads PowerSavingMode for
    /// SetPowerSavingMode and PowerSavingResponse for SetEnterSleep.
    /// </summary>
    [Serializable]
    public class CommandParams
    {
        public CommandParams()
        {
            network = new char[20];
            password = new char[20];
            PowerSavingMode = MicroAir.PowerSavingModes.Off;
        }

        #region WiFiParams
        public uint type;
        public uint ip;
        public uint port;
        public char[] network;
        public char[] password;
        public uint is_on_off_hid;
        #endregion WiFiParams

        #region PowerSavingMode
        public MicroAir.PowerSavingModes PowerSavingMode;
        public int PowerSavingConnectParam;
        /// <summary>
        /// Sent inverted in a SetEnterSleep command: true is written as 0 and false as 1.
        /// </summary>
        public bool PowerSavingResponse = true;
        public int PowerSavingSleepTime = 30;
        #endregion // PowerSavingMode
    }

    [Serializable]
    public class MicroAirCommands : OpCode
    {
        /// <summary>
        /// These are static, so all instances and threads share them. SetCommand must run before a
        /// report is populated.
        /// </summary>
        public static MicroAirCommandsEnum CommandToSend;
        public static CommandParams CommandParamters;
        public static System.Threading.Timer CheckConnectionTimer;

        public MicroAirCommands(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        {
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.MicroAirOpcode;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.MicroAirCommandsOpcode;
        }

        public override Boolean ParseAck(ref byte[] data)
        {
            base.ParseAck(ref data);
            UInt16 ParseIndex = (UInt16)2; //Ignore Header 0x92 and ProtocolRevision
            MicroAirCommandsEnum ackCommand = (MicroAirCommandsEnum)data[ParseIndex++];
            MicroAir microAir = (MicroAir)deviceInfo;
            //special case of signed message
            if (ackCommand == MicroAirCommandsEnum.SetSignedCommand)
                ackCommand = (MicroAirCommandsEnum)data[ParseIndex++];
            switch (ackCommand)
            {
                case MicroAirCommandsEnum.GetWifiParams:
                    {
                        byte type = data[ParseIndex++];
                        byte[] ip = new byte[4];
                        Array.Copy(data, ParseIndex, ip, 0, 4);
                        // The four bytes become an IPv4 address in packet order; for example, 192
                        // 168 1 10 becomes 192.168.1.10.
                        IPAddress ipAddress = new IPAddress(ip);
                        ParseIndex += 4;
                        microAir.ComParams.WifiIPAdrress = ipAddress.ToString();
                       
                        // The port is little-endian: bytes 0x90 0x1F give 0x1F90, which is 8080.
                        int port = (int)data[ParseIndex] + ((int)data[ParseIndex + 1] << 8);
                        ParseIndex += 2;
                        microAir.ComParams.WifiPort = port;

                        string network = "";
                        int start = ParseIndex;
                        // The network name runs up to a zero byte or the end of the data and is
                        // decoded as ASCII.
                        while (ParseIndex < data.Length && data[ParseIndex] != 0)
                            ParseIndex++;
                        network = Encoding.ASCII.GetString(data, start, ParseIndex - start);
                        microAir.ComParams.WifiNetworkName = network;

                        string pwd = "";
                        start = ParseIndex;
                        while (ParseIndex < data.Length && data[ParseIndex] != 0)
                            ParseIndex++;
                        pwd = Encoding.ASCII.GetString(data, start, ParseIndex - start);

                        // Listeners are notified only after the IP, port and network name are
                        // stored on ComParams.
                        microAir.OnWifiParamsArrived();

                        break;
                    }
                case MicroAirCommandsEnum.GetSnapshot:
                    {
                        break;
                    }
                case MicroAirCommandsEnum.NextDownload:
                    {
                        // The next download is requested only when the byte at offset 1, which the
                        // comment above treats as the protocol revision, isn't 40, and only while
                        // a download is in progress.
                        if (data[1] != 40)
                        {
                            WiFiServer.Log("Logger requests Next Download");
                            if (microAir.Downloading)
                                microAir.SendMicroAirDownloadNext();
                        }

                        break;
                    }
                case MicroAirCommandsEnum.GetPowerSavingMode:
                    {
                        byte mode = data[ParseIndex++];
                        // Only a mode byte of 1 counts as on; any other value turns power saving
                        // off.
                        microAir.PowerSavingOn = (mode == 1 ? true : false);
                        WiFiServer.Log("GetPowerSavingMode: " + microAir.PowerSavingOn.ToString());
                        break;
                    }

                case MicroAirCommandsEnum.SetPowerSavingMode:
                    {
                        // Reads the fixed packet byte at offset 4 rather than the byte at
                        // ParseIndex.
                        microAir.PowerSavingOn = (data[4] == 1);
                        break;
                    }

                case MicroAirCommandsEnum.SetEnterSleep:
                    microAir.MicroAirIsSleeping = microAir.CanSleep();
                    WiFiServer.Log("ParseAck SetEnterSleep. Sleeping: " + microAir.CanSleep().ToString());
                    break;

                case MicroAirCommandsEnum.AskEnterSleep:
                    break;

                case MicroAirCommandsEnum.ResestPass:
                    break;
            }

            return true;
        }

        protected override Boolean VerifyAck(ref Int32 Index)
        {
            // Replies are handled by ParseAck, which does not call this method; calling it throws.
            throw new NotSupportedException();
        }

        private static int LastErrorType = 0;
        private static string LastErrorMessage = "";

        /// <summary>
        /// In an error packet, byte 2 is the error code and bytes 3 onward are the message text.
        /// Nothing happens unless the WiFi server is enabled. A packet shorter than 3 bytes makes
        /// the array size negative and throws.
        /// </summary>
        public static void ParseError(UInt32 serialNumber, ref byte[] data)
        {
            if (!SettingsFile.WifiServerEnabled)
                return;

            int errCode = data[2];
            byte[] bytesData = new byte[data.Length - 3];
            Array.Copy(data, 3, bytesData, 0, data.Length - 3);

            // Encoding.Default is the system's default code page. The raw text, NUL padding
            // included, is kept in LastErrorMessage and stripped only for display.
            string strData = Encoding.Default.GetString(bytesData);
            LastErrorType = errCode;
            LastErrorMessage = strData;
            string errorMessage = strData.Replace("\0", string.Empty);
            WiFiServer.Log("WiFi Connection Error: " + errorMessage + " (" + errCode + ")");
            switch (errCode)
            {
                case MicroAirErrorDefinition.ERROR_IS_CONNECTED:
                    // Each message box gets a new topmost Form as its owner, so the dialog appears
                    // above other windows.
                    MessageBox.Show(new Form() { TopMost = true }, "MicroAir " + serialNumber + ":WiFi Connection is working properly");
                    break;
                case MicroAirErrorDefinition.ERROR_SERVER_RESTARTED:
                    WiFiServer.Log("MicroAir resetarted: " + errorMessage);
                    break;
                case MicroAirErrorDefinition.ERROR_MESSAGE:
                    WiFiServer.Log("MicroAir message: " + errorMessage);
                    break;
                case 2:
                    break;
                default:
                    // In production mode, other errors are only logged; after a SetWifiParams
                    // command, the check-connection timer shows the last recorded error instead.
                    if (!SettingsFile.BaseSettings.ProductionMode)
                    {
                        MessageBox.Show(new Form() { TopMost = true }, "MicroAir " + serialNumber + ":WiFi Connection Error: " + errorMessage + " (" + errCode + ")");
                    }
                    break;
            }
        }

        public static void SetCommand(MicroAirCommandsEnum Command, CommandParams CommandParams)
        {
            CommandToSend = Command;
            CommandParamters = CommandParams;
            MicroXDevice.WriteToLogFile("MicroAirCommands SetCommand:" + Command.ToString());
            // In production mode, setting WiFi parameters arms a one-shot timer. A period of 0
            // means the callback runs once, CHECK_CONNECTION_TIME milliseconds (30 s by default)
            // after the most recent call, because Change restarts the countdown.
            if (SettingsFile.BaseSettings.ProductionMode && Command == MicroAirCommandsEnum.SetWifiParams)
            {
                if (CheckConnectionTimer == null)
                    CheckConnectionTimer = new System.Threading.Timer(OnCheckConnectionTimer, null, CHECK_CONNECTION_TIME, 0);
                CheckConnectionTimer.Change(CHECK_CONNECTION_TIME, 0);
            }
        }

        public static void OnCheckConnectionTimer(object stateInfo)
        {
            // Disables the timer first. It then shows the error ParseError recorded last, or the
            // working message if that error was ERROR_IS_CONNECTED. The callback runs on a
            // thread-pool thread.
            CheckConnectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
            string errorMessage = LastErrorMessage.Replace("\0", string.Empty);
            if (LastErrorType == MicroAirErrorDefinition.ERROR_IS_CONNECTED)
                MessageBox.Show(new Form() { TopMost = true }, "WiFi Connection is working properly");
            else MessageBox.Show(new Form() { TopMost = true }, "WiFi Connection Error: " +  errorMessage + " (" + LastErrorType + ")");
            return;
        }

        static public int CHECK_CONNECTION_TIME = 30000;
        protected override void PopulateReport()
        {
            base.PopulateReport();

            Int32 Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            PopulateCommand(ref Index);
        }

        protected void PopulateCommand(ref Int32 Index)
        {
            // The command byte follows the send opcode, and any argument bytes follow the command
            // byte.
            OutReport[Index++] = ((Byte)CommandToSend);
            WiFiServer.Log("MicroAirCommands PopulateCommand "+ CommandToSend.ToString());
            MicroAir microAir = (MicroAir)deviceInfo;
            switch (CommandToSend)
            {
                case MicroAirCommandsEnum.SetWifiParams:

                    // SetWifiParams layout: flag 3, four IP bytes, two port bytes low byte first,
                    // the ASCII network name with a zero terminator, then a length byte and the
                    // encrypted password.
                    OutReport[Index++] = (Byte)3; // wifi flag
                    //send IP
                    Byte[] addr = System.Net.IPAddress.Parse(microAir.ComParams.WifiIPAdrress).GetAddressBytes();
                    OutReport[Index++] = (Byte)addr[0];
                    OutReport[Index++] = (Byte)addr[1];
                    OutReport[Index++] = (Byte)addr[2];
                    OutReport[Index++] = (Byte)addr[3];
                    //send port
                    Byte[] port = BitConverter.GetBytes(microAir.ComParams.WifiPort);
                    OutReport[Index++] = (Byte)port[0];
                    OutReport[Index++] = (Byte)port[1];
                    //send network name
                    byte[] networkName = Encoding.ASCII.GetBytes(microAir.ComParams.WifiNetworkName);
                    int networkCount = 0;
                    for(int i = 0; i < networkName.Length; i++)
                        OutReport[Index++] = networkName[networkCount++];
                    OutReport[Index++] = 0;
                    //send password
                    byte[] password = Encoding.ASCII.GetBytes(microAir.ComParams.WifiPassword);
                    byte[] key = Encoding.ASCII.GetBytes("XXTEA_KEY_PLACEHOLDER");
                    // The password is XXTEA-encrypted and preceded by its encrypted length cast to
                    // one byte, so a length of 256 or more would be recorded wrongly.
                    byte[] passwordEncryted = XXTEA.Encrypt(password, key);
                    OutReport[Index++] = (byte)passwordEncryted.Length;
                    int encCount = 0;
                    for (int i = 0; i < passwordEncryted.Length; i++)
                        OutReport[Index++] = (byte)passwordEncryted[encCount++];

                    WiFiServer.Log("MicroAirCommands Sent comm setup ");
                    // Updates the configured WiFi server port to the port just sent to the logger.
                    SettingsFile.MicroLabAPISettings.WiFiServerPort = microAir.ComParams.WifiPort;
                    break;

                case MicroAirCommandsEnum.GetWifiParams:
                    break;

                case MicroAirCommandsEnum.GetSnapshot:
                    WiFiServer.Log("MicroAirCommands GetSnapshot ");
                    break;

                case MicroAirCommandsEnum.SetPowerSavingMode:
                    OutReport[Index++] = ((Byte)CommandParamters.PowerSavingMode);
                    break;

                case MicroAirCommandsEnum.NextDownload:
                    break;

                case MicroAirCommandsEnum.SetEnterSleep:
                    OutReport[Index++] = (Byte)(CommandParamters.PowerSavingResponse ? 0 : 1);    
                    break;

            }
        }

        protected override void PopulateReport(Generic.Setup ReceivedStatus)
        {
        }
    }
}
