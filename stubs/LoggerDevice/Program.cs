// Stand-in for a Wi-Fi data logger (MicroAir) of 026 MicroLabAPI; it is a device, so it is not
// rebuilt, only answered for. The program connects over TCP to the module's Wi-Fi server, introduces
// itself and answers every report of the PC from what the report holds (status, setup, run, stop,
// download, calibration, firmware upload, memory erase, power saving mode), while it records a
// temperature and humidity sample every interval. It starts with its alarms off.
// Report layouts follow 026's opcode classes (OpCodes/EC8xx,
// Communication/WiFiServer.cs).
//
//   mono LoggerDevice.exe [host] [port] [serial number]     (defaults: 127.0.0.1 29730 20000301)
namespace LoggerDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 29730;
            uint serialNumber = args.Length > 2 ? uint.Parse(args[2]) : 20000301;
            Logger logger = new Logger(serialNumber);
            while (true)
            {
                try
                {
                    using (TcpClient client = new TcpClient(host, port))
                    {
                        Console.Error.WriteLine("LoggerDevice " + serialNumber + ": connected to " + host + ":" + port);
                        logger.Serve(client.GetStream());
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("LoggerDevice " + serialNumber + ": " + e.Message);
                }
                // The server is not up yet, or closed the connection: the logger calls again.
                Thread.Sleep(2000);
            }
        }
    }

    public class Sample
    {
        public DateTime Time;
        public ushort[] Values;
    }

    public class Logger
    {
        public const int ReportSize = 64;
        public const byte DeviceTypeMicroAir = 23;

        public uint SerialNumber;
        public string Comment = "Wi-Fi logger";
        public byte Battery = 95;
        public byte FirmwareMajor = 1, FirmwareMinor = 90;
        /// <summary>Setup fields as the status report carries them (report bytes 1..37), the second setup byte apart.</summary>
        public byte[] SetupFields = new byte[38];
        public byte Setup2;
        /// <summary>Gain and offset of temperature, humidity and external sensor (gain 0x8000 = 1, offset 0).</summary>
        public byte[] Calibration = { 0x80, 0, 0, 0, 0x80, 0, 0, 0, 0x80, 0, 0, 0 };
        public byte DefaultCalibrationMode;
        public byte PowerSavingMode;                // 0 off, 1 on
        private static readonly System.Globalization.CultureInfo Invariant = System.Globalization.CultureInfo.InvariantCulture;
        public DateTime RecordingStart = DateTime.MinValue;
        public DateTime NextSampleTime = DateTime.MaxValue;
        public readonly List<Sample> Samples = new List<Sample>();
        public int DownloadIndex;
        public DateTime NextSleepRequest = DateTime.Now.AddSeconds(60);
        public bool Downloading;
        public int FirmwareBytes, FirmwareStart;
        private Stream Link;
        private readonly object StateLock = new object();

        public Logger(uint serialNumber)
        {
            SerialNumber = serialNumber;
            SetupFields[2] = 0x03;                  // internal temperature and humidity measured
            SetupFields[9] = 2;                     // interval 2 s, low byte first
            // Alarms off (temperature, humidity, dew point, external), as 026 reads them back: their
            // active bits of the second setup byte clear, and limits no reading passes, high 32767.00
            // and low -32768.00 (integer part low byte first, hundredths), outside every sensor's range.
            for (int alarm = 11; alarm < 35; alarm += 6)
            {
                SetupFields[alarm] = 0xFF;
                SetupFields[alarm + 1] = 0x7F;
                SetupFields[alarm + 4] = 0x80;
            }
        }

        public bool Running { get { return (SetupFields[1] & 0x01) != 0; } }
        public ushort Interval { get { return (ushort)(SetupFields[9] | SetupFields[10] << 8); } }
        public bool TemperatureActive { get { return (SetupFields[2] & 0x01) != 0; } }
        public bool HumidityActive { get { return (SetupFields[2] & 0x02) != 0; } }
        public int ActiveSensorCount { get { return (TemperatureActive ? 1 : 0) + (HumidityActive ? 1 : 0); } }

        /// <summary>Introduces the logger, then answers reports until the connection ends; samples in between.</summary>
        public void Serve(Stream link)
        {
            Link = link;
            Send(Hello());
            using (Timer sampler = new Timer(state => Tick(), null, 1000, 1000))
            {
                ReportReader reader = new ReportReader();
                byte[] buffer = new byte[512];
                int count;
                while ((count = link.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (byte[] report in reader.Add(buffer, count))
                    {
                        lock (StateLock)
                            Handle(report);
                    }
                }
            }
        }

        /// <summary>First frame: 0x45 0x15, battery, serial number (8 ASCII digits), logger ID, reserved, packet count, restart reason, MAC, RSSI.</summary>
        private byte[] Hello()
        {
            byte[] report = new byte[ReportSize];
            report[0] = 0x45;
            report[1] = 0x15;
            report[3] = Battery;
            WriteText(report, 4, SerialNumber.ToString("00000000"), 8);
            int index = 12 + WriteText(report, 12, "MA-" + SerialNumber, 20) + 1;
            index += 4 + 2 + 1;                    // reserved, packet count, restart reason
            for (int i = 0; i < 6; i++)
                report[index++] = (byte)(0x10 + i);
            report[index] = 200;                    // RSSI -55
            return report;
        }

        /// <summary>Answers one report of the PC (opcode first; the report ID is not on the Wi-Fi link).</summary>
        public void Handle(byte[] report)
        {
            int length = report.Length;
            Array.Resize(ref report, Math.Max(length, ReportSize));
            TakeSamples(DateTime.Now);
            switch (report[0])
            {
                case 0x12: // status: the status report, then the second status report
                    Send(Status());
                    Send(Status2());
                    break;
                case 0x11: // setup
                    ApplySetup(report);
                    Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": setup, interval " + Interval + " s, comment \"" + Comment + "\"" + (Running ? ", running" : ""));
                    Send(Ack(0x11));
                    break;
                case 0x13: // run
                    StartRecording();
                    Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": running");
                    Send(Ack(0x13));
                    break;
                case 0x14: // stop
                    SetupFields[1] &= 0xFE;
                    NextSampleTime = DateTime.MaxValue;
                    Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": stopped, " + Samples.Count + " samples in memory");
                    Send(Ack(0x14));
                    break;
                case 0x15: // download: 0 next, 1 anew, 2 cancel, 3 information
                    Download(report[1]);
                    break;
                case 0x17: // set calibration
                    Array.Copy(report, 1, Calibration, 0, Calibration.Length);
                    Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": calibration: temperature gain " + Gain(0).ToString("0.000000", Invariant) + " offset " + (Offset(0) / 100.0).ToString("0.00", Invariant) +
                        " °C, humidity gain " + Gain(4).ToString("0.000000", Invariant) + " offset " + Offset(4) + " counts (" + (Offset(4) * 143 / 4096.0).ToString("0.00", Invariant) +
                        " % below 57.77 %), external gain " + Gain(8).ToString("0.000000", Invariant) + " offset " + Offset(8));
                    Send(Ack(0x17));
                    break;
                case 0x18: // get calibration: the values, then the acknowledgement that ends the request
                    Send(Report(0x22, Calibration));
                    Send(Ack(0x18));
                    break;
                case 0x1C: // default calibration: method, then the save mode to set
                    if (report[2] <= 1)
                        DefaultCalibrationMode = report[2];
                    Send(Report(0x2A, new[] { DefaultCalibrationMode }));
                    Send(Ack(0x1C));
                    break;
                case 0x31: // firmware segment: address (2) and 32 bytes; acknowledged, then echoed back as taken
                    if (FirmwareBytes == 0)
                        FirmwareStart = report[1] << 8 | report[2];
                    FirmwareBytes += 32;
                    Send(Ack(0x31));
                    Send(Report(0x32, Slice(report, 1, 34)));
                    break;
                case 0x33: // firmware upload done
                    Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": firmware received, " + FirmwareBytes + " bytes from address 0x" + FirmwareStart.ToString("X4"));
                    FirmwareBytes = 0;
                    Send(Ack(0x33));
                    break;
                case 0xEE: // erase the memory
                    Samples.Clear();
                    DownloadIndex = 0;
                    Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": memory erased");
                    Send(Ack(0xEE));
                    break;
                case 0x16: // serial number
                    uint serialNumber;
                    if (uint.TryParse(System.Text.Encoding.ASCII.GetString(report, 1, 8).Trim('\0', ' '), out serialNumber))
                        SerialNumber = serialNumber;
                    Send(Ack(0x16));
                    break;
                case 0x45: // Wi-Fi commands: download next (a bare 45 16); power saving mode set (45 16 mode) or
                           // asked (45 17), answered with the mode after the command byte (one byte later when set,
                           // where 026 reads it); power saving answer (no reply); others acknowledged
                    if (report[1] == 0x16 && length == 2)
                        Download(0);
                    else if (report[1] == 0x16 || report[1] == 0x17)
                    {
                        if (report[1] == 0x16)
                        {
                            PowerSavingMode = report[2];
                            Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": power saving " + (PowerSavingMode == 1 ? "on" : "off"));
                        }
                        Send(Report(0x45, report[1] == 0x16 ? new byte[] { 0x16, 0, PowerSavingMode } : new byte[] { 0x17, PowerSavingMode }));
                        Send(Report(0x28, new byte[] { 0x45, report[1] }));
                    }
                    else if (report[1] != 0x20)
                        Send(Report(0x28, new byte[] { 0x45, report[1] }));
                    break;
                default:
                    Send(Ack(report[0]));
                    break;
            }
        }

        private void ApplySetup(byte[] report)
        {
            bool wasRunning = Running;
            Array.Copy(report, 1, SetupFields, 1, 2);
            Array.Copy(report, 7, SetupFields, 7, 31);
            Setup2 = report[38];
            Comment = System.Text.Encoding.ASCII.GetString(report, 48, 15).Trim('\0', ' ');
            if (Running && !wasRunning)
                StartRecording();
            else if (!Running)
                NextSampleTime = DateTime.MaxValue;
        }

        /// <summary>A new run starts a new recording at once.</summary>
        private void StartRecording()
        {
            SetupFields[1] |= 0x01;
            Samples.Clear();
            DownloadIndex = 0;
            RecordingStart = DateTime.Now;
            NextSampleTime = RecordingStart;
            TakeSamples(RecordingStart);
        }

        private void Tick()
        {
            try
            {
                lock (StateLock)
                {
                    int before = Samples.Count;
                    TakeSamples(DateTime.Now);
                    // An idle logger asks every minute whether it may sleep (0x45 0x21); the
                    // PC's answer (0x45 0x20) keeps the connection alive.
                    if (!Running && DateTime.Now >= NextSleepRequest)
                    {
                        NextSleepRequest = DateTime.Now.AddSeconds(60);
                        Send(Report(0x45, new byte[] { 0x21 }));
                    }
                    // While running and connected, each new sample also goes out as online data.
                    if (Samples.Count > before && !Downloading)
                        Send(OnlineData(Samples[Samples.Count - 1]));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": " + e.Message);
            }
        }

        /// <summary>
        /// Samples due since the last one, each after the logger's calibration and printed:
        /// temperature and humidity in fixed point (integer byte, hundredths byte; temperature + 50).
        /// </summary>
        public void TakeSamples(DateTime now)
        {
            while (Running && NextSampleTime <= now)
            {
                double minutes = (NextSampleTime - DateTime.Today).TotalMinutes;
                List<ushort> values = new List<ushort>();
                string printed = "";
                double temperature = 0;
                if (TemperatureActive)
                {
                    temperature = Calibrated(21.5 + 1.5 * Math.Sin(minutes / 7.0), 0);
                    values.Add(FixedPoint(50 + temperature));
                    printed += " " + temperature.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " °C";
                }
                if (HumidityActive)
                {
                    double humidity;
                    values.Add(HumidityReading(CalibratedHumidity(45 + 5 * Math.Cos(minutes / 11.0)), temperature, out humidity));
                    printed += " " + humidity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " %";
                }
                Console.Error.WriteLine("LoggerDevice " + SerialNumber + " " + NextSampleTime.ToString("T") + ":" + printed);
                Samples.Add(new Sample { Time = NextSampleTime, Values = values.ToArray() });
                NextSampleTime = NextSampleTime.AddSeconds(Math.Max((int)Interval, 1));
            }
        }

        /// <summary>Gain (0x8000 = 1) at the given calibration bytes.</summary>
        private double Gain(int index)
        {
            return (Calibration[index] << 8 | Calibration[index + 1]) / (double)0x8000;
        }

        /// <summary>Offset (signed) after the gain at the given calibration bytes.</summary>
        private short Offset(int index)
        {
            return (short)(Calibration[index + 2] << 8 | Calibration[index + 3]);
        }

        /// <summary>A sensor's value through its gain and offset (hundredths) at the given calibration bytes (the temperature).</summary>
        private double Calibrated(double value, int index)
        {
            return Math.Round(value * Gain(index) + Offset(index) / 100.0, 2);
        }

        /// <summary>
        /// The humidity through its gain and offset; the offset is in counts of the humidity curve the
        /// PC converts it with (003 SensorInformation, InternalHumidity: 143/4096 % a count below
        /// 57.77 %, 111/4096 above).
        /// </summary>
        private double CalibratedHumidity(double value)
        {
            double humidity = value * Gain(4);
            double counts = (humidity < 57.76953 ? (humidity * 4096 + 8192) / 143 : (humidity * 4096 - 46288) / 111) + Offset(4);
            return Math.Round(counts <= 0x6B0 ? (143 * counts - 8192) / 4096 : (111 * counts + 46288) / 4096, 2);
        }

        /// <summary>
        /// The humidity sensor gives its linear reading; the temperature compensation of the sensor,
        /// RH = (T - 25) (0.01 + 0.00008 SO) + RH linear (SO the reading as sent), is left to the PC.
        /// The humidity the reading stands for comes out with two decimals.
        /// </summary>
        private static ushort HumidityReading(double humidity, double temperature, out double reported)
        {
            double linear = humidity;
            for (int i = 0; i < 4; i++)
                linear = humidity - (temperature - 25) * (0.01 + 0.00008 * FixedPoint(linear));
            ushort reading = FixedPoint(linear);
            reported = Math.Floor(((temperature - 25) * (0.01 + 0.00008 * reading) + (reading >> 8) + (reading & 0xFF) / 100.0) * 100 + 0.5) / 100;
            return reading;
        }

        private static ushort FixedPoint(double value)
        {
            int hundredths = (int)Math.Round(value * 100);
            return (ushort)((hundredths / 100) << 8 | hundredths % 100);
        }

        #region Reports to the PC
        private void Send(byte[] report)
        {
            if (Link == null)
                return;
            Link.Write(report, 0, report.Length);
            Link.Flush();
        }

        private static byte[] Slice(byte[] report, int index, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(report, index, part, 0, count);
            return part;
        }

        private static byte[] Report(byte opCode, byte[] content)
        {
            byte[] report = new byte[ReportSize];
            report[0] = opCode;
            Array.Copy(content, 0, report, 1, Math.Min(content.Length, ReportSize - 1));
            return report;
        }

        /// <summary>Acknowledgement (0x28) of an opcode.</summary>
        private static byte[] Ack(byte opCode)
        {
            return Report(0x28, new[] { opCode });
        }

        /// <summary>
        /// Status (0x21): run and sensor bytes, recording start time, external sensor, display,
        /// interval, alarms, UTC, alarm delay, device type, firmware, PCB assembly, battery, timer
        /// run (none), second setup byte, PCB version, firmware revision, minimum software version.
        /// </summary>
        private byte[] Status()
        {
            byte[] report = new byte[ReportSize];
            report[0] = 0x21;
            Array.Copy(SetupFields, 1, report, 1, 37);
            WriteTime(report, 3, Running ? RecordingStart : DateTime.Now);
            report[38] = DeviceTypeMicroAir;
            report[39] = FirmwareMajor;
            report[40] = FirmwareMinor;
            report[41] = 1;
            report[42] = Battery;
            report[47] = Setup2;
            report[48] = 1;
            report[49] = 1;
            return report;
        }

        /// <summary>Second status (0x27): serial number (8), comment (15), defined sensor (20), memory size, defined sensor information.</summary>
        private byte[] Status2()
        {
            byte[] report = new byte[ReportSize];
            report[0] = 0x27;
            WriteText(report, 1, SerialNumber.ToString("00000000"), 8);
            WriteText(report, 9, Comment, 15);
            report[45] = 11;                        // memory size code
            return report;
        }

        /// <summary>Online data (0x26): time of the sample and one value per active sensor.</summary>
        private byte[] OnlineData(Sample sample)
        {
            byte[] report = new byte[ReportSize];
            report[0] = 0x26;
            WriteTime(report, 1, sample.Time);
            int index = 5;
            foreach (ushort value in sample.Values)
            {
                report[index++] = (byte)(value >> 8);
                report[index++] = (byte)value;
            }
            return report;
        }

        /// <summary>
        /// Over Wi-Fi the logger sends its memory in one go: anew (or information) gives the download
        /// information (0x23, memory full, packet count), then the data packets (0x24), then the end
        /// of packets (0x23, 15); next (or the Wi-Fi "download next") sends what is left the same
        /// way; cancel stops. Each request is acknowledged (0x28 0x15) at the end.
        /// </summary>
        private void Download(byte command)
        {
            if (command == 2)
            {
                Downloading = false;
                Send(Ack(0x15));
                return;
            }
            if (command == 1)
                DownloadIndex = 0;
            Downloading = true;
            if (command != 0)
            {
                int packets = (Samples.Count - DownloadIndex + SamplesPerPacket - 1) / SamplesPerPacket;
                Send(Report(0x23, new byte[] { 1, (byte)(packets >> 8), (byte)packets }));
            }
            while (DownloadIndex < Samples.Count)
                Send(DataPacket());
            Downloading = false;
            Console.Error.WriteLine("LoggerDevice " + SerialNumber + ": download sent, " + Samples.Count + " samples");
            Send(Report(0x23, new byte[] { 15 }));
            Send(Ack(0x15));
        }

        private int SamplesPerPacket { get { return (ReportSize - 6) / (2 * Math.Max(ActiveSensorCount, 1)); } }

        /// <summary>
        /// Data packet (0x24): time of the first sample (year left out, bit 7 clear), entry count,
        /// then the entries one interval apart; the rest is filled with 0xFF.
        /// </summary>
        private byte[] DataPacket()
        {
            byte[] report = new byte[ReportSize];
            for (int i = 0; i < report.Length; i++)
                report[i] = 0xFF;
            report[0] = 0x24;
            Sample first = Samples[DownloadIndex];
            WriteTime(report, 1, first.Time);
            report[1] &= 0x03;
            int index = 6;
            int entries = 0;
            while (DownloadIndex < Samples.Count && entries < SamplesPerPacket &&
                Samples[DownloadIndex].Values.Length == ActiveSensorCount &&
                Samples[DownloadIndex].Time == first.Time.AddSeconds(entries * Interval))
            {
                foreach (ushort value in Samples[DownloadIndex].Values)
                {
                    report[index++] = (byte)(value >> 8);
                    report[index++] = (byte)value;
                }
                entries++;
                DownloadIndex++;
            }
            if (entries == 0)
                DownloadIndex++;
            report[5] = (byte)entries;
            return report;
        }
        #endregion

        #region Field encoding
        /// <summary>Time in four bytes: 6 bits year from 2000, month, day, hour, minute, second.</summary>
        private static void WriteTime(byte[] report, int index, DateTime time)
        {
            int year = time.Year % 100;
            report[index++] = (byte)(year << 2 | (time.Month & 0x0C) >> 2);
            report[index++] = (byte)((time.Month & 0x03) << 6 | (time.Day & 0x1F) << 1 | (time.Hour & 0x10) >> 4);
            report[index++] = (byte)((time.Hour & 0x0F) << 4 | (time.Minute & 0x3C) >> 2);
            report[index] = (byte)((time.Minute & 0x03) << 6 | time.Second & 0x3F);
        }

        private static int WriteText(byte[] report, int index, string text, int size)
        {
            int count = Math.Min(text.Length, size);
            for (int i = 0; i < count; i++)
                report[index + i] = (byte)text[i];
            return count;
        }
        #endregion
    }

    /// <summary>Reports from the PC: BC 9E, a length byte, the report (opcode first, as long as the length says), then zero padding.</summary>
    public class ReportReader
    {
        private readonly List<byte> Pending = new List<byte>();

        public List<byte[]> Add(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
                Pending.Add(data[i]);
            List<byte[]> reports = new List<byte[]>();
            while (true)
            {
                int start = -1;
                for (int i = 0; i + 1 < Pending.Count; i++)
                {
                    if (Pending[i] == 0xBC && Pending[i + 1] == 0x9E)
                    {
                        start = i;
                        break;
                    }
                }
                if (start < 0 || start + 3 > Pending.Count)
                    break;
                int length = Pending[start + 2];
                if (start + 3 + length > Pending.Count)
                    break;
                byte[] report = new byte[length];
                Pending.CopyTo(start + 3, report, 0, length);
                Pending.RemoveRange(0, start + 3 + length);
                reports.Add(report);
            }
            return reports;
        }
    }
}
