using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DataNetAPI;
using DataNetBase;
using DataNetBase.Communication;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using DataNetBase.Tests;
using MicroLabAPI.Devices.SubTypes;
using RelayServer;
using Xunit;
using SettingsFile = DataNetBase.Settings.SettingsFile;
using MicroLabSettingsFile = MicroLabAPI.Settings.SettingsFile;

namespace DataSuite.Tests
{
    [CollectionDefinition("SavedSettings")]
    public class SavedSettingsCollection : ICollectionFixture<SavedSettingsFixture>
    {
    }

    /// <summary>
    /// The suite started on the settings an earlier session saved: a contact who takes disconnection
    /// alerts, an e-mail profile on an SMTP sink on loopback and a relay list holding a remote
    /// unit's serial number, saved without an address (the settings name the relay). Beside it run
    /// the receiver stand-in on a pty, the Wi-Fi logger stand-in and the relay stand-in; the remote
    /// unit (the receiver stand-in in relay mode) connects once the window has been told 310 by the
    /// relay.
    /// </summary>
    public sealed class SavedSettingsFixture : IDisposable
    {
        public const string RemoteSerialNumber = "90000002";
        public const uint WifiLoggerSerialNumber = 20000302;

        public MainForm Form;
        public readonly SmtpSink Sink = new SmtpSink();
        public readonly Relay Relay = new Relay(IPAddress.Loopback, 0, 0, 1);
        public readonly Process Receiver, WifiLogger, Remote;
        public readonly List<string> RemoteReceived = new List<string>();
        public bool RelayAnswered310;
        private readonly Process Socat;
        private readonly string Folder;
        private readonly Thread UiThread;

        public SavedSettingsFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "DataSuiteSaved" + Process.GetCurrentProcess().Id);
            Environment.SetEnvironmentVariable(AuxiliaryLibrary.Utilities.AllUsersPathSetting, Path.Combine(Folder, "AllUsers"));
            Relay.Start();

            // In a method of its own: Mono names the settings file when it compiles the method using it.
            SaveEarlierSession();

            string port = Path.Combine(Folder, "ttyDataNet"), devicePort = Path.Combine(Folder, "ttyDataNetDevice");
            Socat = Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + devicePort, null);
            WaitUntil(() => File.Exists(port) && File.Exists(devicePort), 10);
            Receiver = Start("mono", "\"" + StandIn("ReceiverDevice.exe") + "\" " + devicePort, null);
            int wifiPort = FreePort();
            Environment.SetEnvironmentVariable("AdditionalCOMPorts", port);
            Environment.SetEnvironmentVariable(MainForm.WifiIPAddressSetting, "127.0.0.1");
            Environment.SetEnvironmentVariable(MainForm.WiFiServerPortSetting, wifiPort.ToString());
            Environment.SetEnvironmentVariable(MainForm.RelayServerAddressSetting, "127.0.0.1");
            Environment.SetEnvironmentVariable(MainForm.RelayServerPortSetting, Relay.ClientPort.ToString());
            WifiLogger = Start("mono", "\"" + StandIn("LoggerDevice.exe") + "\" 127.0.0.1 " + wifiPort + " " + WifiLoggerSerialNumber, null);

            ManualResetEventSlim shown = new ManualResetEventSlim();
            UiThread = new Thread(() =>
            {
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.IsBackground = true;
            UiThread.Start();
            if (!shown.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The main window did not come up");

            // The receiver on the pty is found first; then the remote unit comes while the window waits on the relay's 310.
            WaitUntil(() => Form.Devices.Count(d => d is DataNetDevice && !d.Offline) == 3, 180);
            RelayAnswered310 = WaitUntil(() => SettingsFile.BaseSettings.TCPToComDeviceList[RemoteSerialNumber].Status == SettingsFile.BaseSettings.GetString("MSG1592"), 30);
            Remote = Start("mono", "\"" + StandIn("ReceiverDevice.exe") + "\" --relay 127.0.0.1 " + Relay.DevicePort + " " + RemoteSerialNumber, RemoteReceived);
        }

        /// <summary>What an earlier session kept in the settings file; the window gets only the file.</summary>
        private void SaveEarlierSession()
        {
            SensorInformation.InitSystemSensorInfoList();
            SettingsFile.BaseSettings.Initialize();
            Directory.CreateDirectory(SettingsFile.AllUsersPath);
            SettingsFile.BaseSettings.ContactsInfoList.Add(new ContactInformation { Name = "night", Email = "night@example.com", ReceiveDisconnectionAlerts = true });
            SettingsFile.BaseSettings.EmailSettings = new EmailProfileInformationManager { new EmailProfileInformation("Sink") { Server = "127.0.0.1", Port = Sink.Port, From = "suite@example.com", Username = "", Password = "" } };
            // As a start without the relay settings saves it: no address, port 0.
            SettingsFile.BaseSettings.TCPToComDeviceList = new TCPDeviceList(0, "", "1", d => { }, d => { });
            SettingsFile.BaseSettings.TCPToComDeviceList.Add(RemoteSerialNumber);
            DataNetAPI.SettingsFile.DataNetAPISettings.ReceptionAlarmDelayInMinutes = 0;
            DataNetAPI.SettingsFile.DataNetAPISettings.OfflineReceiverAlarmDelayInMinutes = 0;
            SettingsFile.BaseSettings.SaveSettings();
            SettingsFile.BaseSettings.ContactsInfoList.Clear();
            SettingsFile.BaseSettings.TCPToComDeviceList = null;
        }

        public T OnUi<T>(Func<T> action)
        {
            return (T)Form.Invoke(action);
        }

        public static bool WaitUntil(Func<bool> condition, int seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (InvalidOperationException)
                {
                }
                catch (NullReferenceException)
                {
                }
            }
            return false;
        }

        private static string StandIn(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        /// <summary>Starts a stand-in; its console lines (what it received and sent) go to Lines when given.</summary>
        private static Process Start(string file, string arguments, List<string> Lines)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true });
            process.ErrorDataReceived += (s, e) => { if (Lines != null && e.Data != null) lock (Lines) Lines.Add(e.Data); };
            process.BeginErrorReadLine();
            return process;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                if (Form != null && Form.IsHandleCreated)
                    Form.Invoke((Action)Form.Close);
                UiThread.Join(TimeSpan.FromSeconds(20));
            }
            catch (Exception)
            {
            }
            foreach (Process process in new[] { Remote, WifiLogger, Receiver, Socat })
            {
                try
                {
                    if (process != null && !process.HasExited)
                        process.Kill();
                }
                catch (Exception)
                {
                }
            }
            Relay.Dispose();
            Sink.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        }
    }

    [Collection("SavedSettings")]
    public class MapAndRelayTests
    {
        private readonly SavedSettingsFixture Suite;

        public MapAndRelayTests(SavedSettingsFixture suite)
        {
            Suite = suite;
        }

        [Fact]
        public void IconsFollowTheDeviceStateAndADisconnectedLoggerMailsTheContact()
        {
            // The Wi-Fi logger is one the module knows (met over USB before).
            MicroAir known = new MicroAir(SavedSettingsFixture.WifiLoggerSerialNumber.ToString()) { DeviceType = MicroLabAPI.Devices.DeviceTypes.Enums.MicroAir, SerialNumber = SavedSettingsFixture.WifiLoggerSerialNumber, Offline = true };
            MicroLabSettingsFile.MicroLabAPISettings.MainCoordinator.Devices.Add(known);
            Suite.OnUi(() => { Suite.Form.ScanForDevices(); return 0; });

            DataNetDevice[] local = Suite.Form.Devices.OfType<DataNetDevice>().Where(d => new uint[] { 90000001, 10000101, 10000102 }.Contains(d.SerialNumber)).ToArray();
            Assert.Equal(3, local.Length);
            Assert.True(SavedSettingsFixture.WaitUntil(() => local.All(d => d.DeviceIconBox != null && d.DeviceIconBox.Parent != null), 10), "the devices got no icon on the map");
            Assert.All(local, d => Assert.StartsWith("Online", d.DeviceIconBox.BackgroundState.ToString().Replace("Unknown", "")));
            Func<MicroAir> wifi = () => Suite.Form.Devices.OfType<MicroAir>().FirstOrDefault(d => d.SerialNumber == SavedSettingsFixture.WifiLoggerSerialNumber && !d.Offline && d.DeviceIconBox != null);
            Assert.True(SavedSettingsFixture.WaitUntil(() => wifi() != null, 120), "the Wi-Fi logger got no icon");
            MicroAir wifiLogger = wifi();

            // The receiver stops; the program finds it gone at its next command (here the user's).
            Suite.Receiver.Kill();
            Suite.OnUi(() => ((GenericLogger)local.First(d => d.SerialNumber == 10000101)).ResetCalibration());
            Assert.True(SavedSettingsFixture.WaitUntil(() => local.All(d => d.Offline), 400), "the receiver's devices did not turn offline");
            Assert.All(local, d => Assert.StartsWith("Offline", d.DeviceIconBox.BackgroundState.ToString().Replace("Unknown", "")));

            Suite.WifiLogger.Kill();
            Func<Tuple<List<string>, string>[]> alerts = () => { lock (Suite.Sink.Mails) return Suite.Sink.Mails.Where(m => m.Item2.Contains("disconnected alert")).ToArray(); };
            // 002 raises the receiver's connectivity alarm, and a logger's only when it went offline while its receiver was
            // still there (here the one the command went to, when it times out first); 026 that of the Wi-Fi logger.
            GenericDevice receiver = local.First(d => d.SerialNumber == 90000001);
            Func<GenericDevice, int> mails = d => alerts().Count(a => a.Item2.Contains(d.SerialNumberString));
            Assert.True(SavedSettingsFixture.WaitUntil(() => wifiLogger.Offline && mails(receiver) > 0 && mails(wifiLogger) > 0, 240), "alerts: " + string.Join(" | ", alerts().Select(m => m.Item2)));
            Thread.Sleep(5000);
            Assert.All(alerts(), a => Assert.Equal(new[] { "night@example.com" }, a.Item1));
            Assert.All(local.Concat(new GenericDevice[] { wifiLogger }), d => Assert.InRange(mails(d), d == receiver || d == wifiLogger ? 1 : 0, 1));
        }

        [Fact]
        public void SavedRelayListReachesTheRemoteUnitAfterTheRelaysWait()
        {
            Assert.True(Suite.RelayAnswered310, "the window did not wait on the relay's 310");
            TCPToComDevice remote = SettingsFile.BaseSettings.TCPToComDeviceList[SavedSettingsFixture.RemoteSerialNumber];
            Assert.True(SavedSettingsFixture.WaitUntil(() => remote.Connected && remote.Ready, 90), "no 220 from the relay");
            // The DataNet module took the link as its GSM port and says hello through it to the remote unit.
            Assert.True(SavedSettingsFixture.WaitUntil(() => { lock (Suite.RemoteReceived) return Suite.RemoteReceived.Contains("PC -> 04-11-00-15"); }, 30), "the module sent nothing over the relay");
            // The remote unit (a logger with its own link) is listed with the comment its status reported.
            Assert.True(SavedSettingsFixture.WaitUntil(() => Suite.Form.Devices.OfType<DataNetDevice>().Any(d => d.SerialNumber == uint.Parse(SavedSettingsFixture.RemoteSerialNumber) && !d.Offline && d.Comment == "ColdRoom"), 60), "the remote unit is not listed");
        }
    }
}
