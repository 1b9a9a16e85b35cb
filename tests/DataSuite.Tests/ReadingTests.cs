using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using DataNetAPI;
using DataNetBase.Devices;
using DataNetBase.Forms;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using Xunit;
using MicroLabSettingsFile = MicroLabAPI.Settings.SettingsFile;

namespace DataSuite.Tests
{
    /// <summary>
    /// A reading in the window is the value the logger stand-in measured and printed ("time: value"):
    /// a logger of the receiver stand-in, and Wi-Fi loggers (MicroAir) of logger stand-ins of these tests.
    /// </summary>
    [Collection("Suite")]
    public class ReadingTests : IDisposable
    {
        private readonly SuiteFixture Suite;
        private Process WifiLogger;

        public ReadingTests(SuiteFixture suite)
        {
            Suite = suite;
        }

        public void Dispose()
        {
            if (WifiLogger != null && !WifiLogger.HasExited)
                WifiLogger.Kill();
        }

        private static bool Printed(string prefix, string line)
        {
            lock (SuiteFixture.StandInLines)
                return SuiteFixture.StandInLines.Any(l => l != null && l.StartsWith(prefix) && l.Contains(line));
        }

        /// <summary>The window's last reading ("value unit (time)") as the stand-in prints it.</summary>
        private static string AsPrinted(GenericDevice device)
        {
            string reading = MainForm.DescribeDevice(device)[6];
            return reading.Substring(reading.LastIndexOf('(') + 1).TrimEnd(')') + ": " + reading.Substring(0, reading.IndexOf(' ')) + " ";
        }

        /// <summary>A Wi-Fi logger stand-in of its own, known to the module as a previous USB session left it, running.</summary>
        private MicroAir RunningWifiLogger(uint serialNumber)
        {
            MicroAir known = new MicroAir(serialNumber.ToString()) { DeviceType = DeviceTypes.Enums.MicroAir, SerialNumber = serialNumber, Offline = true };
            MicroLabSettingsFile.MicroLabAPISettings.MainCoordinator.Devices.Add(known);
            WifiLogger = SuiteFixture.Start("mono", "\"" + SuiteFixture.StandIn("LoggerDevice.exe") + "\" 127.0.0.1 " + Suite.WifiPort + " " + serialNumber);
            Suite.OnUi(() => { Suite.Form.ScanForDevices(); return 0; });
            Func<MicroAir> logger = () => Suite.Form.Devices.OfType<MicroAir>().FirstOrDefault(d => d.SerialNumber == serialNumber && d.ReceivedStatus && !d.Offline);
            Assert.True(SuiteFixture.WaitUntil(() => logger() != null, 120), "the Wi-Fi logger did not report");
            MicroAir device = logger();
            device.ShouldPromptRun = false;
            Suite.OnUi(() => device.Run());
            Assert.True(SuiteFixture.WaitUntil(() => device.Running && device.SensorInfoList[1].SampleValueArray.Count > 1, 120), "no online readings after run");
            return device;
        }

        [Fact]
        public void ReceiverLoggerShowsTheTemperatureItMeasured()
        {
            Func<DataNetDevice> freezer = () => Suite.Form.Devices.OfType<DataNetDevice>().FirstOrDefault(d => d.SerialNumber == 10000102 && d.ReceivedStatus && !d.Offline);
            Assert.True(SuiteFixture.WaitUntil(() => freezer() != null, 180), "the scan did not find the freezer logger");
            DataNetDevice logger = freezer();
            SetupCommandParameters setup = new SetupCommandParameters(logger);
            setup.DataLoggerMode = (byte)(setup.DataLoggerMode | 0x01);
            Assert.Equal(APIResult.Ok, Suite.OnUi(() => logger.Setup(setup)));
            Assert.True(SuiteFixture.WaitUntil(() => logger.SensorInfoList[0].SampleValueArray.Count > 0, 120), "no online readings after setup and run");

            Assert.True(Printed("Freezer 10000102 ", AsPrinted(logger)), AsPrinted(logger) + "is not what the logger measured");
        }

        [Fact]
        public void WifiLoggerShowsTheTemperatureItMeasured()
        {
            MicroAir device = RunningWifiLogger(20000302);

            Assert.True(Printed("LoggerDevice 20000302 ", AsPrinted(device)), AsPrinted(device) + "is not what the logger measured");
        }

        [Fact]
        public void WifiLoggerHumidityCalibrationCorrectsTheNextReadings()
        {
            MicroAir device = RunningWifiLogger(20000303);
            SensorInformation humidity = device.SensorInfoList[1];
            float before = humidity.SampleValueArray.Last();
            int count = humidity.SampleValueArray.Count;

            // The calibration dialog's two points: references 0 and 100 % read as 2 and 98 %.
            APIResult result = Suite.OnUi(() => device.CalibratnorsaLix2Points(humidity.SensorType, 1, new decimal[] { 0, 100 }, new decimal[] { 2, 98 }, Suite.Form, new ProcessingRequestMessages()));
            Assert.Equal(APIResult.Success, result);

            // The logger applies the new gain (100/96) to what it measures next; the window shows that.
            Assert.True(SuiteFixture.WaitUntil(() => humidity.SampleValueArray.Count > count + 2 && humidity.SampleValueArray.Last() / before > 1.03, 60), "the readings were not corrected");
            float after = humidity.SampleValueArray.Last();
            Assert.InRange(after / before, 1.035, 1.05);
            string time = humidity.SampleTimeArray.Last().ToString("T");
            Assert.True(Printed("LoggerDevice 20000303 " + time + ": ", " " + after.ToString("0.##", CultureInfo.InvariantCulture) + " %"), after + " % at " + time + " is not what the logger measured");
        }
    }
}
