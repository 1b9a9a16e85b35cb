// Stand-in for the receiver and its two wireless loggers (devices of 002 DataNetAPI). Every reply
// is computed from the frame received and from the state the earlier frames left: hello and the
// network parameters, receiver commands (acknowledged), the routing-table refresh and the PC coming
// up (each logger in the network announces itself), and per logger: status, sensor status, setup,
// run/stop, download, reset alarm, calibration, logger-router mode (the logger joins again),
// transmission level test. A running logger takes a sample every TimeBetweenSamples seconds and
// sends its online data after NumberOfSamplesBetweenTransmissions samples; when its alarm sets it
// sends the alarm status change. Byte layouts follow
// the encoders and decoders in 002 (Coordinator.*.cs, CoordinatorReceiveMassageFuncsEx.cs,
// SerialPortManager.cs).
namespace ReceiverDevice
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public class Sample
    {
        public DateTime Time;
        public ushort[] Values;
    }

    public class Logger
    {
        public const int SensorSetupSize = 52;

        public ulong Address;
        public ushort NetworkID;
        public byte DeviceType = 1;                 // DNL910: internal temperature and four external inputs
        public uint SerialNumber;
        public byte Pcb = 0x11;
        public byte FirmwareMajor = 2, FirmwareMinor = 40;
        public byte Stack = 0x35, StackBuild = 1;
        public byte Mode;                           // 0x01 run, 0x02 router, 0x20 Fahrenheit, 0x80 unsent data
        public byte Mode2 = 0x01;
        public byte Signature = 1;
        public ushort TimeBetweenSamples = 2;
        public byte SamplesBetweenTransmissions = 5;
        public byte SamplesToAverage = 1;
        public byte InternalSensorsStatus = 0x02;   // internal temperature measured and sent
        public byte AlarmMask;
        public ushort AlarmDelay, PreAlarmDelay, AlarmDuration;
        public byte[] Thresholds = new byte[16];    // high alarm, high warning, low alarm, low warning: temperature, then humidity
        public string Comment = "";
        public byte Battery = 90;
        public byte Reception = 200;
        public bool LeftNetwork;
        public byte[][] SensorSetups = new byte[4][];
        public byte[] Calibration1 = DefaultCalibration(46, new[] { 4, 8, 18, 28, 30, 32, 34, 44 });
        public byte[] Calibration2 = DefaultCalibration(34, new[] { 0 });
        public byte[] FactoryCalibration1, FactoryCalibration2;
        public byte AlarmCode;                      // latched alarm of the internal temperature: 1 high, 2 low
        public Sample AlarmSample;                  // the sample that set the alarm, until the PC is told
        public DateTime NextSampleTime = DateTime.MaxValue;
        public readonly List<Sample> Samples = new List<Sample>();
        public int UnsentIndex;
        public byte OnlineSequence;

        public Logger(ulong address, ushort networkID, uint serialNumber, string comment)
        {
            Address = address;
            NetworkID = networkID;
            SerialNumber = serialNumber;
            Comment = comment;
            for (int i = 0; i < 4; i++)
            {
                SensorSetups[i] = new byte[SensorSetupSize];
                SensorSetups[i][0] = (byte)(i * 16);   // external input i, not active
            }
            FactoryCalibration1 = (byte[])Calibration1.Clone();
            FactoryCalibration2 = (byte[])Calibration2.Clone();
        }

        /// <summary>Calibration block with zero offsets and unit factors (0x8000) at the factor offsets.</summary>
        private static byte[] DefaultCalibration(int size, int[] factorOffsets)
        {
            byte[] block = new byte[size];
            foreach (int offset in factorOffsets)
                block[offset] = 0x80;
            return block;
        }

        public bool Running { get { return (Mode & 0x01) != 0; } }

        /// <summary>Internal temperature, then the active external inputs: the order of the PC's slots 0, 2..5.</summary>
        public int ActiveSensorCount
        {
            get
            {
                int count = (InternalSensorsStatus & 0x02) != 0 ? 1 : 0;
                foreach (byte[] setup in SensorSetups)
                    if ((setup[0] & 0x80) != 0)
                        count++;
                return count;
            }
        }

        /// <summary>
        /// Takes the samples that are due: the internal temperature swings slowly around the
        /// logger's own level (odd serial numbers a cold room near 4 °C, even ones a freezer near
        /// -18 °C) and is printed; the external inputs give raw counts.
        /// </summary>
        public void TakeSamples(DateTime now)
        {
            while (Running && NextSampleTime <= now)
            {
                Sample sample = new Sample { Time = NextSampleTime, Values = new ushort[ActiveSensorCount] };
                double minutes = (NextSampleTime - DateTime.Today).TotalMinutes;
                for (int i = 0; i < sample.Values.Length; i++)
                    sample.Values[i] = (ushort)(0x1800 + (SerialNumber % 7) * 16 + i * 64 + (int)(40 * Math.Sin(minutes / 5.0)));
                Samples.Add(sample);
                if (sample.Values.Length > 0 && (InternalSensorsStatus & 0x02) != 0)
                {
                    sample.Values[0] = Pt100Count((SerialNumber % 2 == 1 ? 4.3 : -18.2) + 0.4 * Math.Sin(minutes / 5.0));
                    Console.Error.WriteLine(Comment + " " + SerialNumber + " " + sample.Time.ToString("T") + ": " +
                        Pt100Temperature(sample.Values[0]).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " °C");
                    if (CheckAlarm(sample.Values[0]))
                        AlarmSample = sample;
                }
                NextSampleTime = NextSampleTime.AddSeconds(Math.Max((int)TimeBetweenSamples, 1));
            }
        }

        /// <summary>
        /// The internal sensor is a PT100 read as hundredths of an ohm, linearized between the
        /// IEC 60751 resistances of every 10 °C from -200 °C (R0 = 100 ohm): the count of a row.
        /// </summary>
        private static double Pt100RowCount(double row)
        {
            return Math.Round(10000 * (1 + 3.9083e-3 * row - 5.775e-7 * row * row + (row < 0 ? -4.183e-12 * (row - 100) * row * row * row : 0)));
        }

        private static ushort Pt100Count(double t)
        {
            double row = Math.Floor(t / 10) * 10, low = Pt100RowCount(row);
            return (ushort)Math.Round(low + (t - row) / 10 * (Pt100RowCount(row + 10) - low));
        }

        /// <summary>The temperature a count stands for (the value the logger reports).</summary>
        private static double Pt100Temperature(ushort count)
        {
            double row = -200;
            while (Pt100RowCount(row + 10) <= count)
                row += 10;
            double low = Pt100RowCount(row);
            return row + 10 * (count - low) / (Pt100RowCount(row + 10) - low);
        }

        /// <summary>Latches the alarm of the internal temperature; true when it sets now.</summary>
        private bool CheckAlarm(ushort value)
        {
            byte before = AlarmCode;
            ushort highAlarm = (ushort)(Thresholds[0] * 256 + Thresholds[1]);
            ushort lowAlarm = (ushort)(Thresholds[4] * 256 + Thresholds[5]);
            if ((AlarmMask & 0x01) != 0 && value > highAlarm)
                AlarmCode = 1;
            else if ((AlarmMask & 0x08) != 0 && value < lowAlarm)
                AlarmCode = 2;
            return before == 0 && AlarmCode != 0;
        }

        public void UpdateUnsentFlag()
        {
            if (UnsentIndex < Samples.Count)
                Mode |= 0x80;
            else
                Mode &= 0x7F;
        }
    }

    public class Receiver
    {
        public ulong Address = 0x0013A20040A00000;
        public uint SerialNumber = 90000001;
        public byte Pcb = 0x21;
        public byte FirmwareMajor = 2, FirmwareMinor = 50;
        public byte Stack = 0x35, StackBuild = 1;
        public string NetworkName = "DataNet stand-in";
        public bool Locked;
        public byte ExternalAlarm;
        public byte Channel = 15;
        public byte[] NetworkID = { 0x3C, 0x5A };
    }

    public class Network
    {
        public readonly Receiver Receiver = new Receiver();
        public readonly List<Logger> Loggers = new List<Logger>();
        public Logger Remote;                       // relay mode: the logger on its own GSM link, no receiver
        private readonly FrameLink Link;
        private readonly object StateLock = new object();
        private readonly Timer SampleTimer;
        private readonly Timer AnnounceTimer;

        public Network(FrameLink link)
        {
            Link = link;
            Loggers.Add(new Logger(0x0013A20040A00001, 0x1A01, 10000101, "ColdRoom"));
            Loggers.Add(new Logger(0x0013A20040A00002, 0x1A02, 10000102, "Freezer"));
            SampleTimer = new Timer(state => SampleTick(), null, 1000, 1000);
            AnnounceTimer = new Timer(state => { lock (StateLock) AnnounceLoggers(); }, null, Timeout.Infinite, Timeout.Infinite);
        }

        public Logger FindLogger(ushort networkID)
        {
            return Remote ?? Loggers.Find(l => l.NetworkID == networkID && !l.LeftNetwork);
        }

        /// <summary>Answers one frame of the PC ([0] length, [1] opcode, ..., checksum).</summary>
        public void Handle(byte[] frame)
        {
            lock (StateLock)
            {
                byte opCode = frame[1];
                Console.Error.WriteLine("PC -> " + BitConverter.ToString(frame));
                switch (opCode)
                {
                    case 0x11: // PC hello: acknowledge, then the receiver introduces itself
                        SendAck(frame[2]);
                        if (Remote != null)
                        {
                            SendLoggerHello(Remote);
                            return;
                        }
                        SendReceiverHello();
                        SendNetworkParameters();
                        // The loggers of the network join again a moment after the PC has come
                        // up (once for a burst of hellos during the PC's port scan).
                        AnnounceTimer.Change(3000, Timeout.Infinite);
                        return;
                    case 0x31: // the PC's acknowledgement
                    case 0x32:
                    case 0x33:
                    case 0x16: // acknowledgement with route table for a logger
                    case 0x18: // clock message
                        return;
                    case 0x14: // form a new network: acknowledge, every logger joins again
                        SendAck(frame[2]);
                        foreach (Logger logger in Loggers)
                            logger.LeftNetwork = false;
                        AnnounceLoggers();
                        return;
                    case 0x15: // PC shuts down
                    case 0x1A: // GSM address and port: the receiver has no modem
                    case 0x4C: // change of the receiver's unit type
                        SendAck(frame[2]);
                        return;
                    case 0x17: // receiver serial number and network name
                        SendAck(frame[2]);
                        Receiver.SerialNumber = DecodeSerialNumber(frame, 3);
                        Receiver.NetworkName = ReadText(frame, 7, frame.Length - 8);
                        return;
                    case 0x19: // external alarm output
                        SendAck(frame[2]);
                        Receiver.ExternalAlarm = frame[3];
                        return;
                    case 0x92: // lock or unlock the network (0 locks)
                        SendAck(frame[3]);
                        Receiver.Locked = frame[2] == 0;
                        return;
                    case 0x95: // refresh the routing tables: every logger in the network announces itself
                        SendAck(frame[2]);
                        AnnounceLoggers();
                        return;
                }
                HandleLoggerCommand(frame);
            }
        }

        /// <summary>
        /// A command for one logger: opcode, network ID (high byte first), route count, route pairs,
        /// sequence, parameters. The receiver acknowledges it; the logger reports it received (0x24)
        /// and then answers when the command asks for an answer.
        /// </summary>
        private void HandleLoggerCommand(byte[] frame)
        {
            byte opCode = frame[1];
            ushort networkID = (ushort)(frame[2] * 256 + frame[3]);
            int sequenceIndex = 5 + 2 * frame[4];
            byte sequence = frame[sequenceIndex];
            int parameters = sequenceIndex + 1;
            int parameterCount = frame.Length - 1 - parameters;
            SendAck(sequence);
            Logger logger = FindLogger(networkID);
            // A logger on its own link only acknowledges: the PC takes that as received.
            if (Remote == null)
                SendReceived(networkID, sequence, logger != null);
            if (logger == null)
                return;
            logger.TakeSamples(DateTime.Now);
            switch (opCode)
            {
                case 0x41: // logger setup; run is a setup with the run bit set
                case 0xC1:
                case 0xB2:
                case 0xB3:
                case 0x49:
                    ApplySetup(logger, frame, parameters, parameterCount);
                    break;
                case 0x42: // sensor setup of an external input
                case 0xB4:
                    byte[] setup = new byte[Logger.SensorSetupSize];
                    Array.Copy(frame, parameters, setup, 0, Math.Min(parameterCount, setup.Length));
                    logger.SensorSetups[(setup[0] >> 4) & 0x03] = setup;
                    break;
                case 0x43: // status
                    SendStatus(logger);
                    break;
                case 0x44: // sensor status of one external input
                    SendSensorStatus(logger, frame[parameters]);
                    break;
                case 0x46: // serial number
                    logger.SerialNumber = DecodeSerialNumber(frame, parameters);
                    break;
                case 0x47: // reset alarm
                    logger.AlarmCode = 0;
                    Console.Error.WriteLine(logger.Comment + " " + logger.SerialNumber + ": alarm reset");
                    break;
                case 0x48: // stop
                    logger.Mode &= 0xFE;
                    logger.NextSampleTime = DateTime.MaxValue;
                    logger.UpdateUnsentFlag();
                    break;
                case 0x61: // download all: the whole memory becomes unsent again
                    logger.UnsentIndex = 0;
                    logger.UpdateUnsentFlag();
                    break;
                case 0x62: // download unsent data: one packet per request
                    SendDownloadPacket(logger, sequence);
                    break;
                case 0x66: // cancel download
                    logger.UnsentIndex = logger.Samples.Count;
                    logger.UpdateUnsentFlag();
                    break;
                case 0x71: // calibration, part 1 and 2
                    logger.Calibration1 = Slice(frame, parameters, logger.Calibration1.Length);
                    break;
                case 0x72:
                    logger.Calibration2 = Slice(frame, parameters, logger.Calibration2.Length);
                    break;
                case 0x73: // calibration request
                    SendCalibration(logger, frame[parameters]);
                    break;
                case 0x74: // save calibration as factory default
                    logger.FactoryCalibration1 = (byte[])logger.Calibration1.Clone();
                    logger.FactoryCalibration2 = (byte[])logger.Calibration2.Clone();
                    break;
                case 0x75: // restore factory default calibration
                    logger.Calibration1 = (byte[])logger.FactoryCalibration1.Clone();
                    logger.Calibration2 = (byte[])logger.FactoryCalibration2.Clone();
                    break;
                case 0x93: // leave the network
                    logger.LeftNetwork = true;
                    break;
                case 0x97: // logger-router mode: the logger resets and joins the network again
                    logger.Mode = (byte)(frame[parameters] != 0 ? logger.Mode | 0x02 : logger.Mode & 0xFD);
                    AnnounceTimer.Change(2000, Timeout.Infinite);
                    break;
                case 0xF2: // transmission level test of the mode asked for
                    SendTransmissionLevelTestReply(logger, frame[parameters]);
                    break;
            }
        }

        /// <summary>
        /// Setup parameters: time (4), mode, samples interval (2), samples per transmission, samples
        /// to average, internal sensors, alarm mask, alarm delay (2), pre-alarm delay (2, protocol
        /// 1.38 on), alarm duration (2), thresholds (16), comment (22, or 25 before 1.38), mode 2,
        /// signature.
        /// </summary>
        private void ApplySetup(Logger logger, byte[] frame, int index, int count)
        {
            bool withPreAlarm = count != 58;
            bool wasRunning = logger.Running;
            index += 4;
            logger.Mode = (byte)((frame[index++] & 0x7F) | (logger.Mode & 0x80));
            logger.TimeBetweenSamples = (ushort)(frame[index++] * 256 + frame[index++]);
            logger.SamplesBetweenTransmissions = frame[index++];
            logger.SamplesToAverage = frame[index++];
            logger.InternalSensorsStatus = frame[index++];
            logger.AlarmMask = frame[index++];
            logger.AlarmDelay = (ushort)(frame[index++] * 256 + frame[index++]);
            if (withPreAlarm)
                logger.PreAlarmDelay = (ushort)(frame[index++] * 256 + frame[index++]);
            logger.AlarmDuration = (ushort)(frame[index++] * 256 + frame[index++]);
            Array.Copy(frame, index, logger.Thresholds, 0, 16);
            index += 16;
            int end = frame.Length - 1;
            logger.Comment = ReadText(frame, index, end - 2 - index);
            logger.Mode2 = frame[end - 2];
            logger.Signature = frame[end - 1];
            logger.AlarmCode = 0;
            if (logger.Running && !wasRunning)
            {
                // A new run starts a new recording.
                logger.Samples.Clear();
                logger.UnsentIndex = 0;
                logger.NextSampleTime = DateTime.Now;
                logger.TakeSamples(DateTime.Now);
            }
            else if (!logger.Running)
                logger.NextSampleTime = DateTime.MaxValue;
            logger.UpdateUnsentFlag();
        }

        private void SampleTick()
        {
            try
            {
                lock (StateLock)
                {
                    foreach (Logger logger in Loggers)
                    {
                        if (logger.LeftNetwork || !logger.Running)
                            continue;
                        logger.TakeSamples(DateTime.Now);
                        if (logger.AlarmSample != null)
                            SendAlarmStatusChange(logger);
                        int transmission = Math.Max((int)logger.SamplesBetweenTransmissions, 1);
                        if (logger.Samples.Count - logger.UnsentIndex >= transmission)
                            SendOnlineData(logger);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ReceiverDevice: " + e.Message);
            }
        }

        #region Frames to the PC
        private void SendAck(byte sequence)
        {
            Link.Send(new List<byte> { 0x31, sequence });
        }

        private void SendReceived(ushort networkID, byte sequence, bool received)
        {
            Link.Send(new List<byte> { 0x24, (byte)(networkID / 256), (byte)(networkID % 256), sequence, (byte)(received ? 1 : 0) });
        }

        /// <summary>Hello of the receiver: address, type 0xFF, PCB, firmware, serial, stack, network name (22).</summary>
        private void SendReceiverHello()
        {
            List<byte> body = new List<byte> { 0x2B };
            AddAddress(body, Receiver.Address);
            body.Add(0xFF);
            body.Add(Receiver.Pcb);
            body.Add(Receiver.FirmwareMajor);
            body.Add(Receiver.FirmwareMinor);
            AddSerialNumber(body, Receiver.SerialNumber);
            body.Add(Receiver.Stack);
            body.Add(Receiver.StackBuild);
            AddText(body, Receiver.NetworkName, 22);
            Link.Send(body);
        }

        /// <summary>Network parameters (0x91): channel, network ID (2), then 0 when the network is locked.</summary>
        private void SendNetworkParameters()
        {
            Link.Send(new List<byte> { 0x91, Receiver.Channel, Receiver.NetworkID[0], Receiver.NetworkID[1], (byte)(Receiver.Locked ? 0 : 1) });
        }

        /// <summary>Hello of a logger on its own link: address, type, PCB, firmware, serial, stack.</summary>
        private void SendLoggerHello(Logger logger)
        {
            List<byte> body = new List<byte> { 0x2B };
            AddAddress(body, logger.Address);
            body.Add(logger.DeviceType);
            body.Add(logger.Pcb);
            body.Add(logger.FirmwareMajor);
            body.Add(logger.FirmwareMinor);
            AddSerialNumber(body, logger.SerialNumber);
            body.Add(logger.Stack);
            body.Add(logger.StackBuild);
            Link.Send(body);
        }

        private void AnnounceLoggers()
        {
            foreach (Logger logger in Loggers)
            {
                if (logger.LeftNetwork)
                    continue;
                logger.TakeSamples(DateTime.Now);
                logger.UpdateUnsentFlag();
                SendDeviceFound(logger);
            }
        }

        /// <summary>Device found: address, type, network ID, PCB, firmware, serial, stack, mode, reception, battery, signature, alarms.</summary>
        private void SendDeviceFound(Logger logger)
        {
            List<byte> body = new List<byte> { 0x22 };
            AddAddress(body, logger.Address);
            body.Add(logger.DeviceType);
            body.Add((byte)(logger.NetworkID / 256));
            body.Add((byte)(logger.NetworkID % 256));
            body.Add(logger.Pcb);
            body.Add(logger.FirmwareMajor);
            body.Add(logger.FirmwareMinor);
            AddSerialNumber(body, logger.SerialNumber);
            body.Add(logger.Stack);
            body.Add(logger.StackBuild);
            body.Add(logger.Mode);
            body.Add(logger.Reception);
            body.Add(logger.Battery);
            body.Add(logger.Signature);
            AddAlarms(body, logger);
            Link.Send(body);
        }

        /// <summary>Status (0x51): short header, time, modes, signature, setup, thresholds, comment, alarms.</summary>
        private void SendStatus(Logger logger)
        {
            List<byte> body = ShortHeader(0x51, logger);
            AddTime(body, DateTime.Now);
            body.Add(logger.Mode);
            body.Add(logger.Mode2);
            body.Add(logger.Signature);
            body.Add((byte)(logger.TimeBetweenSamples / 256));
            body.Add((byte)(logger.TimeBetweenSamples % 256));
            body.Add(logger.SamplesBetweenTransmissions);
            body.Add(logger.Battery);
            body.Add(logger.SamplesToAverage);
            body.Add(logger.InternalSensorsStatus);
            body.Add(logger.AlarmMask);
            AddWord(body, logger.AlarmDelay);
            AddWord(body, logger.PreAlarmDelay);
            AddWord(body, logger.AlarmDuration);
            body.AddRange(logger.Thresholds);
            AddText(body, logger.Comment, 22);
            AddAlarms(body, logger);
            Link.Send(body);
        }

        /// <summary>Sensor status (0x52): the setup block of the external input, as last set up.</summary>
        private void SendSensorStatus(Logger logger, byte externalIndex)
        {
            List<byte> body = ShortHeader(0x52, logger);
            body.AddRange(logger.SensorSetups[externalIndex & 0x03]);
            Link.Send(body);
        }

        /// <summary>Calibration data (0x76 part 1, 0x77 part 2) with the full header.</summary>
        private void SendCalibration(Logger logger, byte part)
        {
            List<byte> body = new List<byte> { (byte)(part == 2 ? 0x77 : 0x76) };
            AddAddress(body, logger.Address);
            body.Add((byte)(logger.NetworkID / 256));
            body.Add((byte)(logger.NetworkID % 256));
            body.Add(logger.Reception);
            body.AddRange(part == 2 ? logger.Calibration2 : logger.Calibration1);
            Link.Send(body);
        }

        /// <summary>Online data (0x63): the samples taken since the last transmission.</summary>
        private void SendOnlineData(Logger logger)
        {
            SendSamples(logger, false, ++logger.OnlineSequence);
        }

        /// <summary>
        /// Alarm status change (0x56) in the layout 002 reads from a logger of firmware above 1.37
        /// (as these loggers report): short header, the alarm codes, time of the sample that set the
        /// alarm, its place among the samples (1: that sample), then the samples' fixed places, of
        /// which the first, the internal temperature, is the one whose alarm the logger computes.
        /// </summary>
        private void SendAlarmStatusChange(Logger logger)
        {
            Sample sample = logger.AlarmSample;
            logger.AlarmSample = null;
            Console.Error.WriteLine(logger.Comment + " " + logger.SerialNumber + ": alarm " + (logger.AlarmCode == 1 ? "high" : logger.AlarmCode == 2 ? "low" : "off"));
            List<byte> body = ShortHeader(0x56, logger);
            AddAlarms(body, logger);
            AddTime(body, sample.Time);
            body.Add(1);
            AddWord(body, sample.Values[0]);
            Link.Send(body);
        }

        /// <summary>
        /// One packet of unsent data per request: 0x64 while more remains, 0x65 with the last samples
        /// (or none) at the end. The packet carries the request's sequence.
        /// </summary>
        private void SendDownloadPacket(Logger logger, byte sequence)
        {
            SendSamples(logger, true, sequence);
            logger.UpdateUnsentFlag();
        }

        private static int SamplesPerPacket(Logger logger)
        {
            // 95 bytes at most: 11 before the frame, 4 of time, then 2 per value, and the checksum.
            return Math.Max(1, Math.Min(8, (95 - 16) / (2 * Math.Max(logger.ActiveSensorCount, 1))));
        }

        /// <summary>
        /// Short header, progress, frame count, samples per sensor, sampling time (2), sequence, then
        /// one frame: time of its first sample and the samples, each with one value per active
        /// sensor. Only samples one interval apart share a frame.
        /// </summary>
        private void SendSamples(Logger logger, bool download, byte sequence)
        {
            List<Sample> samples = new List<Sample>();
            int limit = SamplesPerPacket(logger);
            for (; logger.UnsentIndex < logger.Samples.Count && samples.Count < limit; logger.UnsentIndex++)
            {
                Sample sample = logger.Samples[logger.UnsentIndex];
                // A sample taken with other inputs active no longer fits the PC's layout: dropped.
                if (sample.Values.Length != logger.ActiveSensorCount && samples.Count == 0)
                    continue;
                if (sample.Values.Length != logger.ActiveSensorCount ||
                    (samples.Count > 0 && (sample.Time - samples[samples.Count - 1].Time).TotalSeconds != logger.TimeBetweenSamples))
                    break;
                samples.Add(sample);
            }
            byte opCode = (byte)(!download ? 0x63 : logger.UnsentIndex < logger.Samples.Count ? 0x64 : 0x65);
            byte progress = (byte)(!download ? 0 : logger.Samples.Count == 0 ? 100 : logger.UnsentIndex * 100 / logger.Samples.Count);
            List<byte> body = ShortHeader(opCode, logger);
            body.Add(progress);
            body.Add((byte)(samples.Count > 0 ? 1 : 0));
            body.Add((byte)samples.Count);
            AddWord(body, logger.TimeBetweenSamples);
            body.Add(sequence);
            if (samples.Count > 0)
            {
                AddTime(body, samples[0].Time);
                foreach (Sample sample in samples)
                    foreach (ushort value in sample.Values)
                        AddWord(body, value);
            }
            Link.Send(body);
        }

        /// <summary>
        /// Transmission level test reply (0xF5): short header, the mode of the request and six level
        /// samples in percent, measured on the logger's reception; mode 3 only ends the test (zeros).
        /// </summary>
        private void SendTransmissionLevelTestReply(Logger logger, byte mode)
        {
            List<byte> body = ShortHeader(0xF5, logger);
            body.Add(mode);
            for (int i = 0; i < 6; i++)
                body.Add((byte)(mode == 3 ? 0 : logger.Reception * 100 / 255));
            Link.Send(body);
        }

        private static List<byte> ShortHeader(byte opCode, Logger logger)
        {
            return new List<byte> { opCode, (byte)(logger.NetworkID / 256), (byte)(logger.NetworkID % 256), logger.Reception };
        }
        #endregion

        #region Field encoding
        private static void AddAddress(List<byte> body, ulong address)
        {
            for (int shift = 56; shift >= 0; shift -= 8)
                body.Add((byte)(address >> shift));
        }

        /// <summary>Serial number as four BCD bytes: 10000101 gives 10 00 01 01.</summary>
        private static void AddSerialNumber(List<byte> body, uint serialNumber)
        {
            for (int i = 3; i >= 0; i--)
            {
                uint pair = serialNumber / (uint)Math.Pow(100, i) % 100;
                body.Add((byte)(pair / 10 * 16 + pair % 10));
            }
        }

        private static uint DecodeSerialNumber(byte[] frame, int index)
        {
            uint serialNumber = 0;
            for (int i = index; i < index + 4; i++)
                serialNumber = serialNumber * 100 + (uint)(frame[i] / 16 * 10 + (frame[i] & 0x0F));
            return serialNumber;
        }

        /// <summary>Time in four bytes: 6 bits year from 2000, month, day, hour, minute, second.</summary>
        private static void AddTime(List<byte> body, DateTime time)
        {
            body.Add((byte)((time.Year - 2000) * 4 + time.Month / 4));
            body.Add((byte)((time.Month % 4) * 64 + time.Day * 2 + time.Hour / 16));
            body.Add((byte)((time.Hour % 16) * 16 + time.Minute / 4));
            body.Add((byte)((time.Minute % 4) * 64 + time.Second));
        }

        private static void AddWord(List<byte> body, ushort value)
        {
            body.Add((byte)(value / 256));
            body.Add((byte)(value % 256));
        }

        private static void AddText(List<byte> body, string text, int size)
        {
            for (int i = 0; i < size; i++)
                body.Add(i < text.Length && text[i] < 256 ? (byte)text[i] : (byte)' ');
        }

        /// <summary>Alarm codes: internal temperature in the high nibble, humidity low; then two bytes for the external inputs.</summary>
        private static void AddAlarms(List<byte> body, Logger logger)
        {
            body.Add((byte)(logger.Running ? logger.AlarmCode * 16 : 0));
            body.Add(0);
            body.Add(0);
        }

        private static string ReadText(byte[] frame, int index, int count)
        {
            char[] text = new char[Math.Max(count, 0)];
            for (int i = 0; i < text.Length; i++)
                text[i] = frame[index + i] == 0 ? ' ' : (char)frame[index + i];
            return new string(text).Trim();
        }

        private static byte[] Slice(byte[] frame, int index, int count)
        {
            byte[] block = new byte[count];
            Array.Copy(frame, index, block, 0, Math.Min(count, frame.Length - 1 - index));
            return block;
        }
        #endregion
    }
}
