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
            Assert.True(SuiteFixture.WaitUntil(() => humidity.SampleValueArray.Count > 5, 60), "too few readings before the calibration");
            int count = humidity.SampleValueArray.Count;
            DateTime firstTime = humidity.SampleTimeArray[0], lastTime = humidity.SampleTimeArray[count - 1];
            float first = humidity.SampleValueArray[0], last = humidity.SampleValueArray[count - 1];
            bool calibrated = false;
            device.WaitForCalibrationToComplete((logger, success) => calibrated |= success);

            // The calibration dialog's two points: references 10 and 90 % read as 12 and 82 %.
            APIResult result = Suite.OnUi(() => device.CalibrateSensor2Points(humidity.SensorType, 1, new decimal[] { 10, 90 }, new decimal[] { 12, 82 }, Suite.Form, new ProcessingRequestMessages()));
            Assert.Equal(APIResult.Success, result);
            Assert.True(SuiteFixture.WaitUntil(() => calibrated, 30), "the logger did not read back the calibration sent");
            DateTime calibratedTime = DateTime.Now;

            // The logger applies the line through both points (gain 80/70, offset 90 - 82 x 80/70 = -3.71 %) to
            // what it measures next: the trend of the readings before, through that line; the window shows that.
            Assert.True(SuiteFixture.WaitUntil(() => humidity.SampleTimeArray.Last() > calibratedTime.AddSeconds(2), 60), "no readings after the calibration");
            int index = Math.Min(humidity.SampleTimeArray.Count, humidity.SampleValueArray.Count) - 1;
            DateTime time = humidity.SampleTimeArray[index];
            float after = humidity.SampleValueArray[index];
            double measured = last + (last - first) * (time - lastTime).TotalSeconds / (lastTime - firstTime).TotalSeconds;
            Assert.InRange(after, 10 + (measured - 12) * 80 / 70 - 0.1, 10 + (measured - 12) * 80 / 70 + 0.1);
            Assert.True(Printed("LoggerDevice 20000303 " + time.ToString("T") + ": ", " " + after.ToString("0.##", CultureInfo.InvariantCulture) + " %"), after + " % at " + time.ToString("T") + " is not what the logger measured");
        }
    }
}
