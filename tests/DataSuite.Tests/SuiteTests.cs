using System;
using System.Linq;
using DataNetAPI;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using Xunit;
using SettingsFile = DataNetBase.Settings.SettingsFile;
using MicroLabSettingsFile = MicroLabAPI.Settings.SettingsFile;

namespace DataSuite.Tests
{
    [Collection("Suite")]
    public class SuiteTests
    {
        private readonly SuiteFixture Suite;

        public SuiteTests(SuiteFixture suite)
        {
            Suite = suite;
        }

        private static int Readings(GenericLogger logger)
        {
            return logger.SensorInfoList.Cast<SensorInformation>().Sum(s => s.SampleValueArray.Count);
        }

        [Fact]
        public void StartRegistersBothModulesOnTheBus()
        {
            SoftwareSpace.Software[] modules = SettingsFile.DeviceManager.GetSoftwareInfo();
            Assert.Contains(DataNetAPI.SettingsFile.DataNetAPISettings.DataNetSoftwareInfo, modules);
            Assert.Contains(MicroLabSettingsFile.MicroLabAPISettings.MicroLabSoftwareInfo, modules);
            Assert.NotNull(MicroLabSettingsFile.MicroLabAPISettings.MainCoordinator);
            Assert.NotNull(Suite.Form.DataNetModule);
        }

        [Fact]
        public void ReceiverScanFindsTheLoggersAndRunStopDownloadBringsReadings()
        {
            Func<DataNetDevice[]> loggers = () => Suite.Form.Devices.OfType<DataNetDevice>()
                .Where(d => (d.SerialNumber == 10000101 || d.SerialNumber == 10000102) && d.ReceivedStatus && !d.Offline).ToArray();
            Assert.True(SuiteFixture.WaitUntil(() => loggers().Length == 2, 180), "the scan did not find the receiver's two loggers");
            Assert.Contains(Suite.Form.Devices.OfType<DataNetReceiverDevice>(), r => r.SerialNumber == 90000001 && !r.Offline);

            // A logger the program has never set up runs only after a setup: the setup dialog's
            // "Send Setup and Run" (the device's own setup with the run bit).
            DataNetDevice logger = loggers().First(d => d.SerialNumber == 10000101);
            SetupCommandParameters setup = new SetupCommandParameters(logger);
            setup.DataLoggerMode = (byte)(setup.DataLoggerMode | 0x01);
            Assert.Equal(APIResult.Ok, Suite.OnUi(() => logger.Setup(setup)));
            Assert.True(SuiteFixture.WaitUntil(() => logger.StatusRun && Readings(logger) > 0, 120), "no online readings after setup and run");
            Assert.Equal("Running", MainForm.DescribeDevice(logger)[3]);

            Suite.OnUi(() => logger.Stop(false));
            Assert.True(SuiteFixture.WaitUntil(() => !logger.StatusRun, 60), "the logger did not stop");
            Suite.OnUi(() => logger.Run());
            Assert.True(SuiteFixture.WaitUntil(() => logger.StatusRun, 60), "the logger did not run again");
            Suite.OnUi(() => logger.Stop(false));
            Assert.True(SuiteFixture.WaitUntil(() => !logger.StatusRun, 60), "the logger did not stop again");

            Suite.OnUi(() => logger.Download());
            Assert.True(SuiteFixture.WaitUntil(() => logger.IsDownloading(), 60), "the download did not start");
            Assert.True(SuiteFixture.WaitUntil(() => !logger.IsDownloading(), 120), "the download did not finish");
            Assert.True(Readings(logger) > 0);
        }

        [Fact]
        public void WifiLoggerConnectsAndRunStopDownloadBringsReadings()
        {
            // The module takes a Wi-Fi logger only when it knows it already (a MicroAir first met
            // over USB, kept in its settings, offline until it calls): that is this known device.
            string serialNumber = SuiteFixture.WifiLoggerSerialNumber.ToString();
            MicroAir known = new MicroAir(serialNumber) { DeviceType = DeviceTypes.Enums.MicroAir, SerialNumber = SuiteFixture.WifiLoggerSerialNumber, Offline = true };
            MicroLabSettingsFile.MicroLabAPISettings.MainCoordinator.Devices.Add(known);
            Suite.OnUi(() => { Suite.Form.ScanForDevices(); return 0; });

            Func<MicroAir> logger = () => Suite.Form.Devices.OfType<MicroAir>().FirstOrDefault(d => d.SerialNumberString == serialNumber && d.ReceivedStatus && !d.Offline);
            Assert.True(SuiteFixture.WaitUntil(() => logger() != null, 120), "the Wi-Fi logger did not report");
            MicroAir device = logger();

            // Run asks the user to confirm once (PreRun); this is the user's "yes".
            device.ShouldPromptRun = false;
            Suite.OnUi(() => device.Run());
            Assert.True(SuiteFixture.WaitUntil(() => device.Running && Readings(device) > 0, 120), "no online readings after run");

            Suite.OnUi(() => device.Stop(false));
            Assert.True(SuiteFixture.WaitUntil(() => !device.Running, 60), "the logger did not stop");

            Suite.OnUi(() => device.Download());
            Assert.True(SuiteFixture.WaitUntil(() => !device.IsDownloading() && Readings(device) > 0, 120), "the download brought no readings");
        }
    }
}
