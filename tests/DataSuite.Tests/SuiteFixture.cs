using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DataSuite;
using Xunit;

namespace DataSuite.Tests
{
    [CollectionDefinition("Suite")]
    public class SuiteCollection : ICollectionFixture<SuiteFixture>
    {
    }

    /// <summary>
    /// Starts the suite as the program does: the main window on its own UI thread (under Xvfb),
    /// pointed by its settings at the receiver stand-in on a socat pty pair and at a Wi-Fi server
    /// on 127.0.0.1, where the logger stand-in connects. The suite keeps its files in a folder of
    /// its own (DATASUITE_ALLUSERSPATH), removed at the end.
    /// </summary>
    public sealed class SuiteFixture : IDisposable
    {
        public const uint WifiLoggerSerialNumber = 20000301;

        public MainForm Form;
        /// <summary>What the stand-ins print (their measured values among it).</summary>
        public static readonly List<string> StandInLines = new List<string>();
        public readonly int WifiPort;
        private readonly string Folder;
        private readonly Process Socat, Receiver, WifiLogger;
        private readonly Thread UiThread;

        public SuiteFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "DataSuiteTests" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(Folder);
            // The suite's files (settings, data, logs) of this run stay in the run's folder.
            Environment.SetEnvironmentVariable(AuxiliaryLibrary.Utilities.AllUsersPathSetting, Path.Combine(Folder, "AllUsers"));
            string port = Path.Combine(Folder, "ttyDataNet"), devicePort = Path.Combine(Folder, "ttyDataNetDevice");
            Socat = Start("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + devicePort);
            WaitUntil(() => File.Exists(port) && File.Exists(devicePort), 10);
            Receiver = Start("mono", "\"" + StandIn("ReceiverDevice.exe") + "\" " + devicePort);

            WifiPort = FreePort();
            Environment.SetEnvironmentVariable("AdditionalCOMPorts", port);
            Environment.SetEnvironmentVariable(MainForm.WifiIPAddressSetting, "127.0.0.1");
            Environment.SetEnvironmentVariable(MainForm.WiFiServerPortSetting, WifiPort.ToString());
            WifiLogger = Start("mono", "\"" + StandIn("LoggerDevice.exe") + "\" 127.0.0.1 " + WifiPort + " " + WifiLoggerSerialNumber);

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
        }

        /// <summary>Runs an action on the window's thread, as a menu click would.</summary>
        public T OnUi<T>(Func<T> action)
        {
            return (T)Form.Invoke(action);
        }

        public static bool WaitUntil(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (InvalidOperationException)
                {
                    // A list changed while it was read; look again.
                }
                Thread.Sleep(250);
            }
            return false;
        }

        internal static string StandIn(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        internal static Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true };
            Process process = Process.Start(info);
            process.ErrorDataReceived += (s, e) => { lock (StandInLines) StandInLines.Add(e.Data); };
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
            foreach (Process process in new[] { WifiLogger, Receiver, Socat })
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
