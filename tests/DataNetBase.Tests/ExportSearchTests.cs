using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.SearchEngine;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using SoftwareSpace;
using Xunit;

namespace DataNetBase.Tests
{
    /// <summary>A device module with a fixed set of devices, as the program sees one.</summary>
    class TestModule : DeviceManagerClient
    {
        public readonly DeviceList<GenericDevice> Devices = new DeviceList<GenericDevice>();
        protected override void ScanForDevices() { }
        public override Software[] GetSoftwareInfo() => new Software[0];
        public override ImageKey[] GetTreeViewImages() => new ImageKey[0];
        public override void LoadDebugView(Form ParentForm) { }
        public override DeviceList<GenericDevice> GetDeviceList() => Devices;
        public override void AddDevice(GenericDevice DeviceInfo) => Devices.Add(DeviceInfo);
        public override void RemoveDevice(GenericDevice DeviceInfo) => Devices.Remove(DeviceInfo);
        public override void OpenMultiSetupDialog(DeviceList<GenericDevice> DeviceInfoList, GenericDevice ClickedDevice) { }
        public override IEnumerator<GenericDevice> GetEnumerator() => Devices.GetEnumerator();
        public override IEnumerable<GenericDevice> GetEnumerable() => Devices;
    }

    [Collection("Suite")]
    public class ExportSearchTests
    {
        [Fact]
        public void LoggerReadingsAreExported()
        {
            TestLogger logger = new TestLogger(1234) { Comment = "Freezer" };
            SensorInformation sensor = logger.SensorInfoList[0];
            sensor.SetSensorTypeInfo(SensorTypeEnum.Current4_20mA);
            DateTime start = new DateTime(2030, 1, 1, 12, 0, 0);
            sensor.Add(start, 4.5f);
            sensor.Add(start.AddMinutes(1), 5.25f);
            SerializableList<SensorInformation> sensors = new SerializableList<SensorInformation>();
            sensors.Add(sensor);

            SettingsFile.BaseSettings.IgnoreRegionalSettingsWhenExportingToCSV = true;
            DataExporter exporter = new DataExporter(logger, sensors, false);
            StringWriter text = new StringWriter();
            using (StreamWriter file = new StreamWriter(new MemoryStream()))
            {
                MemoryStream stream = (MemoryStream)file.BaseStream;
                exporter.ExportDataArraysToFile(file);
                text.Write(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            }
            string csv = text.ToString();
            Assert.Contains("Freezer", csv);
            Assert.Contains("1234", csv);
            Assert.Contains("4.5", csv);
            Assert.Contains("5.25", csv);
        }

        [Fact]
        public void DayDataFileIsSavedAndLoadedBack()
        {
            TestLogger logger = new TestLogger(98765) { Comment = "Day file" };
            SensorInformation sensor = logger.SensorInfoList[0];
            sensor.SetSensorTypeInfo(SensorTypeEnum.Current4_20mA);
            sensor.SensorExists = true;
            DateTime day = new DateTime(2030, 2, 3, 10, 0, 0);
            sensor.Add(day, 7.5f);
            sensor.Add(day.AddDays(1), 8.5f);
            // The program sets this once the user has chosen the data folder.
            SettingsFile.BaseSettings.PromptLocateFolder = true;
            Assert.True(logger.Save<TestLogger>(day, "", true));

            string file = GenericLogger.GetFileNameAux(98765, day);
            TestLogger loaded = GenericLogger.Load<TestLogger>(98765, day);
            SettingsFile.BaseSettings.PromptLocateFolder = false;
            File.Delete(file);
            Directory.Delete(file.Substring(0, file.LastIndexOf('\\') + 1));
            Assert.Equal("Day file", loaded.Comment);
            Assert.Equal(new[] { 7.5f }, loaded.SensorInfoList[0].SampleValueArray);
        }

        [Fact]
        public void DayMergeKeepsASampleLaterThanTheStoredOnes()
        {
            TestLogger logger = new TestLogger(4242);
            SensorInformation sensor = logger.SensorInfoList[0];
            DateTime day = new DateTime(2030, 3, 4, 10, 0, 0);
            SerializableDataItem<SensorInformation> stored = new SerializableDataItem<SensorInformation> { Instance = sensor };
            stored.SerializedTimeArray.AddRange(new[] { day, day.AddMinutes(20) });
            stored.SerializedValueArray.AddRange(new[] { 1f, 2f });
            stored.SerializedTimeStampArray.AddRange(new[] { new AnnotatedTimeStamp(day, 1f), new AnnotatedTimeStamp(day.AddMinutes(20), 2f) });
            logger.SerializedSensorInfoList.Add(stored);
            sensor.Add(day, 1.5f);
            sensor.Add(day.AddMinutes(30), 3f);
            sensor.TimeStampArray.AddRange(new[] { new AnnotatedTimeStamp(day, 1.5f), new AnnotatedTimeStamp(day.AddMinutes(30), 3f) });

            logger.SetSensorData(sensor, day);

            Assert.Equal(new[] { day, day.AddMinutes(20), day.AddMinutes(30) }, stored.SerializedTimeArray);
            Assert.Equal(new[] { 1.5f, 2f, 3f }, stored.SerializedValueArray);
            Assert.Equal(new[] { day, day.AddMinutes(20), day.AddMinutes(30) }, stored.SerializedTimeStampArray.Select(t => t.Time));
        }

        [Fact]
        public void SearchFindsDevicesOfTheModules()
        {
            TestModule module = new TestModule();
            module.AddDevice(new TestLogger(555001) { Comment = "Lab fridge" });
            module.AddDevice(new TestLogger(777002) { Comment = "Store" });
            SettingsFile.DeviceManager.Subscribe(new GetDevicesDelegate(module.GetEnumerable), DeviceManager.SubscriptionType.Devices);
            Assert.Equal(2, SettingsFile.BaseSettings.DeviceInfoList.Get<TestLogger>().Count());

            Search search = SettingsFile.BaseSettings.SearchMechanism;
            List<SearchResult> results = new List<SearchResult>();
            ManualResetEventSlim found = new ManualResetEventSlim();
            search.SubscribeClient(module.SearchFor);
            search.SubscribeServer(r => { lock (results) results.Add(r); found.Set(); }, () => { });
            search.InvokeSearch("fridge", "1");
            Assert.True(found.Wait(5000));
            Thread.Sleep(200);
            SearchResult result = results.Single();
            Assert.Equal(555001u, result.Device.SerialNumber);
            Assert.Equal("Comment:", result.Subtitle);
        }
    }
}
