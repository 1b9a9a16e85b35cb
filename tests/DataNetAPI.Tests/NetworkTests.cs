using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DataNetBase.Sensors;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataNetAPI.Tests
{
    /// <summary>
    /// The module started as the suite host starts it (DataNetNetworksManagerClass on a window
    /// handle), scanning the pseudo terminal of the receiver stand-in. The suite's files (settings,
    /// licences) go to a folder of this run; the DataNet trial is started first, as a new
    /// installation does.
    /// </summary>
    public sealed class ModuleFixture : IDisposable
    {
        public const ulong ReceiverAddress = 0x0102030405060708;
        public const ushort LoggerNetworkID = 0x1234;
        public readonly ReceiverStandIn Receiver = new ReceiverStandIn();
        public readonly Form Host = new Form();
        public readonly DataNetNetworksManagerClass Manager;
        public readonly List<DataNetDevice> Found = new List<DataNetDevice>();
        public readonly List<string> Alarms = new List<string>();
        public readonly List<DataNetDeviceDataEventArgs> Data = new List<DataNetDeviceDataEventArgs>();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "DataNetAPI.Tests." + Guid.NewGuid().ToString("N"));

        public ModuleFixture()
        {
            Environment.SetEnvironmentVariable(AuxiliaryLibrary.Utilities.AllUsersPathSetting, Folder);
            Manager = Start();
        }

        // Kept apart from the constructor: the settings classes take their file names when they
        // are first touched, which must come after the folder is set.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataNetNetworksManagerClass Start()
        {
            DataNetBase.Settings.SettingsFile.BaseSettings.GetIcon = () => SystemIcons.Application;
            SettingsFile.DataNetAPISettings.DataNetSoftwareInfo.StartTrial();
            Receiver.HelloAnswer = ReceiverStandIn.Frame(ReceiverHello());
            DataNetNetworksManagerClass manager = new DataNetNetworksManagerClass(Host.Handle);
            manager.NewDeviceWasFoundEvent += (s, e) => { lock (Found) Found.Add(e.DataNetDeviceInfo); };
            manager.SensorAlarmStatusChangedEvent += (d, index, time, status, value) => { lock (Alarms) Alarms.Add(index + "=" + status); };
            manager.NetworkAlarmStatusChangedEvent += on => { lock (Alarms) Alarms.Add("network=" + on); };
            manager.DeviceDataArrivedEvent += (s, e) => { lock (Data) Data.Add(e); };
            manager.AutoDetectDevice(Receiver.PortName);
            return manager;
        }

        // Receiver hello: address, type 0xFF (receiver), PCB, firmware 2.50, serial 12345678,
        // stack, build, then the 22-byte network name.
        static byte[] ReceiverHello()
        {
            List<byte> p = new List<byte> { 0x2B };
            p.AddRange(Enumerable.Reverse(BitConverter.GetBytes(ReceiverAddress)));
            p.AddRange(new byte[] { 0xFF, 0x11, 2, 50, 0x12, 0x34, 0x56, 0x78, 0x35, 1 });
            p.AddRange(System.Text.Encoding.ASCII.GetBytes("Lab network".PadRight(22, '\0')));
            return p.ToArray();
        }

        public DataNetDevice WaitForDevice(Func<DataNetDevice, bool> match, int ms = 15000)
        {
            return Wait(() => { lock (Found) return Found.FirstOrDefault(match); }, ms);
        }

        public static T Wait<T>(Func<T> probe, int ms = 15000) where T : class
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            T r;
            while ((r = probe()) == null && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return r;
        }

        public void Dispose()
        {
            Manager.Shutdown();
            Receiver.Dispose();
            Host.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    public class NetworkTests : IClassFixture<ModuleFixture>
    {
        private readonly ModuleFixture M;

        public NetworkTests(ModuleFixture m)
        {
            M = m;
        }

        private DataNetDevice ConnectedReceiver()
        {
            DataNetDevice r = M.WaitForDevice(d => d is DataNetReceiverDevice);
            Assert.NotNull(r);
            return r;
        }

        // A DNL910 logger (firmware 2.50, stopped) joins the network. Asked for its status it
        // reports 60 s sampling, battery 80 %, internal temperature on, comment "Freezer"; its
        // external sensors and calibration pages are answered too. Then it is set up and run from
        // this PC, which makes it a known logger.
        private DataNetDevice RunningLogger()
        {
            ConnectedReceiver();
            List<byte> status = new List<byte> { 0x51, 0x12, 0x34, 90, 0x6A, 0x4E, 0x79, 0x1E, 0x00, 0x00, 0x07, 0, 60, 1, 80, 0, 0x02, 0x00 };
            status.AddRange(new byte[6 + 16]);
            status.AddRange(System.Text.Encoding.ASCII.GetBytes("Freezer".PadRight(22, '\0')));
            status.AddRange(new byte[3]);
            byte[] statusFrame = ReceiverStandIn.Frame(status.ToArray());
            // External sensor n (asked by index): inactive, type 3, empty name and limits.
            Func<byte, byte[]> sensor = n => ReceiverStandIn.Frame(new byte[] { 0x52, 0x12, 0x34, 90, (byte)(n << 4) }.Concat(new byte[51]).ToArray());
            // Calibration pages 1 and 2: long header (address, network ID, reception), then 23 and
            // 17 factors/zeros.
            byte[] header = { 0, 0, 0, 0, 0, 0, 0x0A, 0x0B, 0x12, 0x34, 90 };
            byte[] page1 = ReceiverStandIn.Frame(new byte[] { 0x76 }.Concat(header).Concat(new byte[46]).ToArray());
            byte[] page2 = ReceiverStandIn.Frame(new byte[] { 0x77 }.Concat(header).Concat(new byte[34]).ToArray());
            M.Receiver.Logger = f => f[5] == 0x43 ? new[] { statusFrame } : f[5] == 0x44 ? new[] { sensor(f[f.Length - 2]) } : f[5] == 0x73 ? new[] { f[f.Length - 2] == 1 ? page1 : page2 } : null;
            DataNetDevice logger = M.WaitForDevice(d => d.NetworkID == ModuleFixture.LoggerNetworkID, 0);
            if (logger == null)
                M.Receiver.Send(ReceiverStandIn.Frame(0x22, 0, 0, 0, 0, 0, 0, 0x0A, 0x0B, 1, 0x12, 0x34, 0x11, 2, 50, 0x00, 0x00, 0x42, 0x42, 0x35, 1, 0x00, 90, 80));
            logger = M.WaitForDevice(d => d.NetworkID == ModuleFixture.LoggerNetworkID);
            Assert.NotNull(logger);
            // The receiver's hello silences the PC for 15 s, so the status request goes out after that.
            Assert.NotNull(ModuleFixture.Wait(() => logger.ReceivedStatus ? logger : null, 40000));
            if (logger.UnknownDevice)
            {
                CommandParameters setup = new CommandParameters(logger);
                setup.DataLoggerMode |= 1; // setup and run
                Assert.Equal(DataNetBase.Devices.APIResult.Ok, logger.MyCoordinator.SetupLogger(logger, setup));
                Assert.NotNull(ModuleFixture.Wait(() => !logger.UnknownDevice && logger.StatusRun ? logger : null));
            }
            return logger;
        }

        [Fact]
        public void ReceiverHelloOnTheSerialPortCreatesTheReceiverDevice()
        {
            DataNetDevice r = ConnectedReceiver();
            Assert.Equal(12345678u, r.SerialNumber);
            Assert.Equal(ModuleFixture.ReceiverAddress, r.Address);
            Assert.Equal("Lab network", ((DataNetReceiverDevice)r).NetworkName);
            Assert.Contains(r, SettingsFile.DataNetAPISettings.DataNetDeviceInfoList);
            // The hello the PC sent to find it: sync header, length 4, op 0x11, checksum 0x15.
            Assert.NotNull(M.Receiver.WaitFor(f => f.SequenceEqual(new byte[] { 0xA1, 0x2B, 0xC3, 0x4D, 4, 0x11, 0, 0x15 })));
        }

        [Fact]
        public void EveryFrameThePcSendsCarriesLengthAndChecksum()
        {
            RunningLogger();
            List<byte[]> frames;
            lock (M.Receiver.Received) frames = M.Receiver.Received.ToList();
            Assert.Contains(frames, f => f[5] == 0x31); // the ACK of the hello
            foreach (byte[] f in frames)
            {
                Assert.Equal(f.Length - 4, f[4]);
                Assert.Equal((byte)f.Skip(4).Take(f.Length - 5).Sum(b => b), f[f.Length - 1]);
            }
        }

        [Fact]
        public void ReceivedFramesAreParsedAcrossNoiseAndSplitReads()
        {
            ConnectedReceiver();
            List<byte[]> got = new List<byte[]>();
            SerialPortManager spm = Coordinators().First(c => c.USBConnectedDeviceInfo != null).SerialPortM;
            SerialPortManager.DataReceivedEventHandler h = (s, e) => { lock (got) got.Add(e.DataReceived); };
            spm.DataReceivedEvent += h;
            byte[] frame = ReceiverStandIn.Frame(0x2F, 7, 7);
            byte[] noisy = new byte[] { 0x00, 0xA1 }.Concat(frame).ToArray();
            spm.OnDataReceived(noisy.Take(6).ToArray());
            Assert.Empty(got);
            spm.OnDataReceived(noisy.Skip(6).ToArray());
            byte[] corrupt = (byte[])frame.Clone();
            corrupt[corrupt.Length - 1]++;
            spm.OnDataReceived(corrupt);
            spm.DataReceivedEvent -= h;
            Assert.Single(got);
            Assert.Equal(frame.Skip(4).ToArray(), got[0]);
        }

        [Fact]
        public void StatusAndOnlineDataUpdateTheLogger()
        {
            DataNetDevice logger = RunningLogger();
            Assert.True(logger.StatusRun);
            Assert.Equal(60, logger.TimeBetweenSamples);
            Assert.Equal(80, logger.BatteryLevel);
            Assert.False(logger.Offline);
            // One frame, one sample of the active internal temperature, taken now.
            DateTime now = DateTime.Now;
            byte[] t = PackedTime(now);
            M.Receiver.Send(ReceiverStandIn.Frame(0x63, 0x12, 0x34, 90, 0, 1, 1, 0, 60, 0, t[0], t[1], t[2], t[3], 0x01, 0x00));
            DataNetDeviceDataEventArgs data = ModuleFixture.Wait(() => { lock (M.Data) return M.Data.FirstOrDefault(d => d.DataNetDeviceInfo == logger); });
            Assert.NotNull(data);
            SampleInfo sample = Assert.Single(data.SensorsDataArray[0]);
            Assert.Equal(logger.SensorInfoList[0].GetSensorValueFromDigitalValue(0x0100u, true, false), sample.SampleValue);
            Assert.Equal(logger.SensorInfoList[0].SampleValueArray.Last(), sample.SampleValue);
        }

        [Fact]
        public void AlarmFrameRaisesSensorAndNetworkAlarm()
        {
            DataNetDevice logger = RunningLogger();
            // Firmware 2.50: status byte (temperature high nibble = high alarm), then the sample
            // time block the alarm value is read from.
            byte[] t = PackedTime(DateTime.Now);
            M.Receiver.Send(ReceiverStandIn.Frame(0x56, 0x12, 0x34, 90, 0x10, 0, 0, t[0], t[1], t[2], t[3], 1, 0x01, 0x00, 0x01, 0x00, 0, 0, 0, 0, 0, 0, 0, 0));
            Assert.NotNull(ModuleFixture.Wait(() => { lock (M.Alarms) return M.Alarms.Contains("network=True") ? "" : null; }));
            lock (M.Alarms) Assert.Contains(SensorIndexEnum.Temperature + "=" + AlarmStatusEnum.High, M.Alarms);
            Assert.True(logger.AlarmStatus);
        }

        [Fact]
        public void SensorSetupWithAnUnknownSensorTypeIsRefused()
        {
            DataNetDevice logger = RunningLogger();
            Coordinator c = logger.MyCoordinator;
            SensorInformation probe = new SensorInformation(2) { SensorExists = true, ActiveSensor = true, SensorName = "Probe", SensorUnit = "C", SensorType = (SensorTypeEnum)16 };
            Assert.Equal(DataNetBase.Devices.APIResult.InvalidDeviceInformation, c.SetupSensor(logger, new CommandParameters(logger, probe)));
            probe.SensorType = SensorTypeEnum.TCK;
            Assert.Equal(DataNetBase.Devices.APIResult.Ok, c.SetupSensor(logger, new CommandParameters(logger, probe)));
        }

        [Fact]
        public void SetupFormBuildsTheSetupCommandFromItsFields()
        {
            DataNetDevice logger = RunningLogger();
            using (SetupForm form = new SetupForm(logger, null))
            {
                form.Show();
                Control Find(string name) => form.Controls.Find(name, true).Single();
                Find("CommentTextBox").Text = "Cold room";
                ((RadioButton)Find("FahrenheitRadioButton")).Checked = true;
                // A DNL910's limits are checked and rounded as its internal PT100 reads them.
                ((CheckBox)Find("TemperatureLowAlarmCheckBox")).Checked = true;
                Find("TemperatureLowAlarmTextBox").Text = "-20.00";
                // The confirmation box is answered Yes when it shows.
                using (System.Windows.Forms.Timer yes = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    yes.Tick += (s, e) => ClickYes();
                    yes.Start();
                    ((Button)Find("SendSetupButton")).PerformClick();
                }
                Assert.Equal(DialogResult.OK, form.DialogResult);
                CommandParameters cmd = form.CommandList[0];
                Assert.Equal("Cold room", cmd.Comment);
                Assert.Equal(logger.TimeBetweenSamples, cmd.TimeBetweenSamples);
                Assert.Equal(0x20, cmd.DataLoggerMode & 0x21); // Fahrenheit, not run
                Assert.True(cmd.InternalTemperatureActiveLowAlarm);
                Assert.Equal(-20.0, cmd.InternalTemperatureLowAlarmValue, 2);
            }
        }

        [Fact]
        public void ModuleSettingsAreSavedAndLoaded()
        {
            ConnectedReceiver();
            SettingsFile s = SettingsFile.DataNetAPISettings;
            try
            {
                s.LastPortName = M.Receiver.PortName;
                s.ReceptionAlarmDelayInMinutes = 17;
                s.SaveSettings();
                s.ReceptionAlarmDelayInMinutes = 5;
                s.LoadSettings();
                SettingsFile loaded = SettingsFile.DataNetAPISettings;
                Assert.NotSame(s, loaded);
                Assert.Equal(17, loaded.ReceptionAlarmDelayInMinutes);
                Assert.Equal(M.Receiver.PortName, loaded.LastPortName);
                Assert.Contains(loaded.DataNetDeviceInfoList, d => d.SerialNumber == 12345678u && d is DataNetReceiverDevice);
            }
            finally
            {
                SettingsFile.DataNetAPISettings = s; // the running module keeps its own instance
            }
        }

        [Fact]
        public void OemStartRefusesWhenTheTrialHasEnded()
        {
            string licence = SettingsFile.DataNetAPISettings.DataNetSoftwareInfo.LicenceFileName;
            byte[] kept = File.Exists(licence) ? File.ReadAllBytes(licence) : null;
            try
            {
                // A licence file that cannot be read counts as a trial that has ended.
                File.WriteAllBytes(licence, new byte[] { 1, 2, 3 });
                Exception e = Assert.ThrowsAny<Exception>(() => new Coordinator(true));
                Assert.Contains("trial period expired", e.Message);
            }
            finally
            {
                if (kept != null) File.WriteAllBytes(licence, kept); else File.Delete(licence);
            }
        }

        [Fact]
        public void CommandAddedWhileItsQueueIsRetiredIsStillSent()
        {
            DeviceCommandQueueEntitiesList queues = new DeviceCommandQueueEntitiesList();
            DataNetDevice device = new DataNetDevice();
            CommandParameters first = new CommandParameters(device) { CommandOpCode = OpCodeEnum.PCHelloMSG };
            CommandParameters second = new CommandParameters(device) { CommandOpCode = OpCodeEnum.PCHelloMSG };
            // The window adds its command just as the send timer finds the device's queue sent.
            bool added = false;
            queues.InfoMessageEvent += (s, e) =>
            {
                if (!added && e.InfoMessage.Contains("+++ QueueWasSent"))
                {
                    added = true;
                    queues.AddCommandToQueue(second);
                }
            };
            queues.QueueWasSentEvent += (s, e) => { };
            queues.UpdateQueueProgressEvent += (s, e) => { };
            CommandParameters next = null;
            CommandQueueListStateEnum state = CommandQueueListStateEnum.NoCommands;
            queues.AddCommandToQueue(first);
            queues.GetNextCommandInfo(ref next, ref state);
            Assert.Same(first, next);
            queues.CommandWasSent(first);

            // The step messages are raised only with debug messages on.
            DataNetBase.Settings.SettingsFile.BaseSettings.PrintDEBUGMessages = true;
            try
            {
                next = null;
                queues.GetNextCommandInfo(ref next, ref state);
            }
            finally
            {
                DataNetBase.Settings.SettingsFile.BaseSettings.PrintDEBUGMessages = false;
            }
            Assert.True(added);
            Assert.Same(second, next);
        }

        [Fact]
        public void CommentLongerThan255CharactersIsWrittenInFull()
        {
            Coordinator c = ConnectedReceiver().MyCoordinator;
            MethodInfo add = typeof(Coordinator).GetMethod("AddCommentToList", BindingFlags.Instance | BindingFlags.NonPublic);
            List<byte> bytes = new List<byte>();
            Task copy = Task.Run(() => add.Invoke(c, new object[] { bytes, new string('a', 300) }));
            Assert.True(copy.Wait(5000), "the comment copy does not end");
            Assert.Equal(300, bytes.Count);
        }

        [Fact]
        public void OnlineFrameWithoutSamplingTimeAfterStoredDataIsStored()
        {
            DataNetDevice logger = RunningLogger();
            try
            {
                // A sample just after the run, then one a minute later whose frame gives sampling time 0.
                DateTime first = DateTime.Now.AddSeconds(1);
                byte[] t = PackedTime(first);
                byte[] u = PackedTime(first.AddMinutes(1));
                M.Receiver.Send(ReceiverStandIn.Frame(0x63, 0x12, 0x34, 90, 0, 1, 1, 0, 60, 0, t[0], t[1], t[2], t[3], 0x01, 0x00));
                M.Receiver.Send(ReceiverStandIn.Frame(0x63, 0x12, 0x34, 90, 0, 1, 1, 0, 0, 0, u[0], u[1], u[2], u[3], 0x01, 0x00));
                DateTime second = new DateTime(first.Year, first.Month, first.Day, first.Hour, first.Minute, first.Second).AddMinutes(1);
                Assert.NotNull(ModuleFixture.Wait(() => { lock (M.Data) return M.Data.FirstOrDefault(d => d.DataNetDeviceInfo == logger && d.SensorsDataArray[0].Any(s => s.SampleTime == second)); }, 5000));
            }
            finally
            {
                logger.ArchiveOnlineData(); // the later tests start from an empty history
            }
        }

        [Fact]
        public void RemovingDownloadsKeepsTheCurrentCommandWhenTheDownloadWaitsBehindIt()
        {
            DataNetDevice device = new DataNetDevice();
            DeviceCommandQueue queue = new DeviceCommandQueue(device);
            CommandParameters stop = new CommandParameters(device) { CommandOpCode = OpCodeEnum.StopLogger };
            queue.AddCommand(stop);
            queue.AddCommand(new CommandParameters(device) { CommandOpCode = OpCodeEnum.DownloadAll });
            queue.RemoveDownloadCommands();
            Assert.Same(stop, queue.GetCurrentCommand());
            Assert.DoesNotContain(queue.CommandList, c => c.CommandOpCode == OpCodeEnum.DownloadAll);
        }

        [Fact]
        public void CommandsAreStillHandedOutAfterAQueueWasSentHandlerFails()
        {
            DeviceCommandQueueEntitiesList queues = new DeviceCommandQueueEntitiesList();
            DataNetDevice device = new DataNetDevice();
            CommandParameters first = new CommandParameters(device) { CommandOpCode = OpCodeEnum.PCHelloMSG };
            CommandParameters second = new CommandParameters(device) { CommandOpCode = OpCodeEnum.PCHelloMSG };
            bool failed = false;
            queues.QueueWasSentEvent += (s, e) => { if (!failed) { failed = true; throw new InvalidOperationException("handler failed"); } };
            queues.UpdateQueueProgressEvent += (s, e) => { };
            CommandParameters next = null;
            CommandQueueListStateEnum state = CommandQueueListStateEnum.NoCommands;
            queues.AddCommandToQueue(first);
            queues.GetNextCommandInfo(ref next, ref state);
            queues.CommandWasSent(first);
            queues.GetNextCommandInfo(ref next, ref state); // retires the sent queue; the handler throws
            Assert.True(failed);
            queues.AddCommandToQueue(second);
            next = null;
            queues.GetNextCommandInfo(ref next, ref state);
            Assert.Same(second, next);
        }

        [Fact]
        public void ScanMovesOnFromAGsmLastPortAndKeepsItsPortWhenAnotherIsUnplugged()
        {
            // Two ports, as files: the saved last port is a GSM port, the other one's name begins
            // with a third port's name.
            string gsm = Path.Combine(M.Folder, "gsm"), port = Path.Combine(M.Folder, "port12");
            File.WriteAllText(gsm, "");
            File.WriteAllText(port, "");
            string lastPort = SettingsFile.DataNetAPISettings.LastPortName;
            SettingsFile.DataNetAPISettings.LastPortName = gsm;
            SerialPortManager.IsGSMCOMPort = name => name == gsm;
            SerialPortManager manager = new SerialPortManager(SerialModeEnum.Coordinator);
            int disconnections = 0;
            manager.ConnectionStatusEvent += (s, e) => disconnections++;
            try
            {
                // The scan of the last port, with one try, widened to both ports.
                manager.AutoDetectConnectedDevice(gsm, 1);
                manager.AvailablePorts = new[] { gsm, port };
                // The PC's hello reaches the other port.
                Assert.NotNull(ModuleFixture.Wait(() => new FileInfo(port).Length > 0 ? port : null, 20000));
                manager.CancelAutoDetectTimer();
                disconnections = 0;
                manager.USBWasDisconnected(Path.Combine(M.Folder, "port1"));
                Assert.Equal(0, disconnections);
                manager.USBWasDisconnected(port);
                Assert.Equal(1, disconnections);
            }
            finally
            {
                manager.Dispose();
                SerialPortManager.IsGSMCOMPort = null;
                SettingsFile.DataNetAPISettings.LastPortName = lastPort;
            }
        }

        private IEnumerable<Coordinator> Coordinators()
        {
            return SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.Select(d => d.MyCoordinator).Where(c => c != null).Distinct();
        }

        // The packed time of the logger frames (see Coordinator.Hex2DateTime).
        private static byte[] PackedTime(DateTime t)
        {
            int y = t.Year - 2000;
            return new[] { (byte)(y * 4 + t.Month / 4), (byte)((t.Month & 3) * 64 + t.Day * 2 + t.Hour / 16), (byte)((t.Hour & 15) * 16 + t.Minute / 4), (byte)((t.Minute & 3) * 64 + t.Second) };
        }

        // Answers the message box that is open (Yes where it asks, else OK).
        private static void ClickYes()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is SetupForm)).ToList())
            {
                List<Button> buttons = f.Controls.OfType<Button>().ToList();
                Button b = buttons.FirstOrDefault(x => x.Text.Replace("&", "") == "Yes") ?? buttons.FirstOrDefault(x => x.Text.Replace("&", "") == "OK");
                b?.PerformClick();
            }
        }
    }
}
