using System;
using System.IO;
using System.Runtime.Serialization;
using AuxiliaryLibrary.Tools;
using DataNetBase.Devices;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using Xunit;
using EC8xx = MicroLabAPI.OpCodes.EC8xx;
using ModuleSettings = MicroLabAPI.Settings.SettingsFile;

namespace MicroLabAPI.Tests
{
    public class TemplateAndSettingsTests : IClassFixture<ModuleFixture>
    {
        [Fact]
        public void SetupTemplateIsSavedAndLoaded()
        {
            EC850 device = ProtocolTests.NewEC850();
            device.OpCodes.Setup.Interval = 900;
            device.OpCodes.Setup.Comment = "freezer 2";
            string path = Path.Combine(Path.GetTempPath(), "template-" + Guid.NewGuid().ToString("N") + ModuleSettings.SetupFileExtension);
            try
            {
                // As MicroXDevice.SaveDeviceConfiguration writes it.
                using (IO io = new IO(path, false))
                    io.EncryptAndSerialize<EC8xx.OpCodeList>((EC8xx.OpCodeList)device.OpCodes);

                MicroLabAPI.OpCodes.OpCodeList loaded;
                Assert.Equal(MicroXDevice.SetupStatusEnum.Valid, MicroXDevice.LoadSetup(path, device, out loaded));
                Assert.Equal(900, loaded.Setup.Interval);
                Assert.Equal("freezer 2", loaded.Setup.Comment);
                Assert.Equal(path, ModuleSettings.MicroLabAPISettings.LastTemplateSetupFile);

                File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
                Assert.Equal(MicroXDevice.SetupStatusEnum.Corrupt, MicroXDevice.LoadSetup(path, device, out loaded));
                File.Delete(path);
                Assert.Equal(MicroXDevice.SetupStatusEnum.Missing, MicroXDevice.LoadSetup(path, device, out loaded));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SetupFromAMissingOrCorruptTemplateReportsFailure()
        {
            EC850 device = ProtocolTests.NewEC850();
            string path = Path.Combine(Path.GetTempPath(), "template-" + Guid.NewGuid().ToString("N") + ModuleSettings.SetupFileExtension);
            try
            {
                Assert.False(device.Setup("1234", path));
                File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
                Assert.False(device.Setup("1234", path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OlderModuleSettingsWithoutTheTestKeysStillLoadTheLaterOnes()
        {
            // A file of an older module: no template path and no test keys.
            SerializationInfo info = new SerializationInfo(typeof(ModuleSettings), new FormatterConverter());
            info.AddValue("MicroLabFrameList", new SList<Coordinator>(), typeof(SList<Coordinator>));
            info.AddValue("WiFiServerPort", 31234, typeof(int));
            info.AddValue("WifiIPAddress", "127.0.0.1", typeof(string));

            ModuleSettings loaded = new ModuleSettings(info, new StreamingContext());

            Assert.Equal(31234, loaded.WiFiServerPort);
            Assert.Equal("127.0.0.1", loaded.WifiIPAddress);
            Assert.True(loaded.AutocorrectSampleTime);
        }

        [Fact]
        public void ModuleSettingsAreSavedAndLoaded()
        {
            try
            {
                ModuleSettings settings = ModuleSettings.MicroLabAPISettings;
                settings.WiFiServerPort = 31234;
                settings.WifiIPAddress = "127.0.0.1";
                settings.LastTemplateSetupFile = "last.MXSetup";
                MicroLogDevice.SerialNumberProductionIndex = 4711;
                settings.SaveSettings();

                settings.WiFiServerPort = 1;
                settings.LastTemplateSetupFile = null;
                MicroLogDevice.SerialNumberProductionIndex = 0;
                settings.LoadSettings();

                ModuleSettings loaded = ModuleSettings.MicroLabAPISettings;
                Assert.Equal(31234, loaded.WiFiServerPort);
                Assert.Equal("127.0.0.1", loaded.WifiIPAddress);
                Assert.Equal("last.MXSetup", loaded.LastTemplateSetupFile);
                Assert.Equal(4711u, MicroLogDevice.SerialNumberProductionIndex);
            }
            finally
            {
                File.Delete(ModuleSettings.MicroLabAPISettingsFileName);
                File.Delete(ModuleSettings.MicroLabAPISettingsFileName_backup);
            }
        }
    }
}
