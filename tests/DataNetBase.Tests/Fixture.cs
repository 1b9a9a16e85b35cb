using System;
using System.IO;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using Xunit;

namespace DataNetBase.Tests
{
    /// <summary>What the program does at start: the sensor catalogue and the base settings, here in a folder of this run.</summary>
    public class SuiteFixture : IDisposable
    {
        readonly string Folder = Path.Combine(Path.GetTempPath(), "DataNetBase.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id);

        public SuiteFixture()
        {
            Environment.SetEnvironmentVariable("DATASUITE_ALLUSERSPATH", Folder);
            SensorInformation.InitSystemSensorInfoList();
            SettingsFile.BaseSettings.Initialize();
        }

        public void Dispose()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("Suite")]
    public class SuiteCollection : ICollectionFixture<SuiteFixture> { }
}
