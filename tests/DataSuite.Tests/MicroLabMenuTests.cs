using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using Xunit;
using SettingsFile = DataNetBase.Settings.SettingsFile;
using MicroLabSettingsFile = MicroLabAPI.Settings.SettingsFile;

namespace DataSuite.Tests
{
    /// <summary>
    /// The MicroLab commands of the device menu, clicked as the user does (select the logger,
    /// open its context menu, click the item) against the Wi-Fi logger stand-in. File dialogs the
    /// commands open are answered with a path, as the user types one.
    /// </summary>
    [Collection("Suite")]
    public class MicroLabMenuTests
    {
        private readonly SuiteFixture Suite;

        public MicroLabMenuTests(SuiteFixture suite)
        {
            Suite = suite;
        }

        /// <summary>The known Wi-Fi MicroAir (as in SuiteTests), once it reports.</summary>
        private MicroAir WifiLogger()
        {
            string serialNumber = SuiteFixture.WifiLoggerSerialNumber.ToString();
            Func<MicroAir> logger = () => Suite.Form.Devices.OfType<MicroAir>().FirstOrDefault(d => d.SerialNumberString == serialNumber && d.ReceivedStatus && !d.Offline);
            lock (Suite)
            {
                if (!MicroLabSettingsFile.MicroLabAPISettings.MainCoordinator.Devices.OfType<MicroAir>().Any(d => d.SerialNumberString == serialNumber))
                {
                    MicroAir known = new MicroAir(serialNumber) { DeviceType = DeviceTypes.Enums.MicroAir, SerialNumber = SuiteFixture.WifiLoggerSerialNumber, Offline = true };
                    MicroLabSettingsFile.MicroLabAPISettings.MainCoordinator.Devices.Add(known);
                    Suite.OnUi(() => { Suite.Form.ScanForDevices(); return 0; });
                }
            }
            Assert.True(SuiteFixture.WaitUntil(() => logger() != null, 120), "the Wi-Fi logger did not report");
            MicroAir device = logger();
            // Run asks the user to confirm once (PreRun); this is the user's "yes".
            device.ShouldPromptRun = false;
            return device;
        }

        /// <summary>Selects the device, opens its menu and clicks the item of the capability (and caption, in a submenu).</summary>
        private void Click(GenericDevice Device, DeviceCapabilitiesEnum Capability, string Caption = null)
        {
            Suite.OnUi(() =>
            {
                Suite.Form.RefreshDeviceList();
                ListView list = Suite.Form.Controls.OfType<ListView>().First();
                foreach (ListViewItem row in list.Items)
                    row.Selected = row.Tag == Device;
                ContextMenuStrip menu = list.ContextMenuStrip;
                menu.Show(list, 10, 10);
                ToolStripMenuItem item = menu.Items.OfType<ToolStripMenuItem>().First(i => (string)i.Tag == Capability.ToString());
                if (Caption != null)
                    item = item.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == Caption);
                Assert.True(item.Enabled && item.Available, Capability + " is not offered");
                menu.Close();
                item.PerformClick();
                return 0;
            });
        }

        /// <summary>Whether the device's menu shows the item of the capability ticked.</summary>
        private bool Ticked(GenericDevice Device, DeviceCapabilitiesEnum Capability)
        {
            return Suite.OnUi(() =>
            {
                ListView list = Suite.Form.Controls.OfType<ListView>().First();
                foreach (ListViewItem row in list.Items)
                    row.Selected = row.Tag == Device;
                list.ContextMenuStrip.Show(list, 10, 10);
                bool ticked = list.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => (string)i.Tag == Capability.ToString()).Checked;
                list.ContextMenuStrip.Close();
                return ticked;
            });
        }

        /// <summary>
        /// Answers the next file dialog with the path (typed into its file name box, then Open/Save);
        /// a dialog still open after a minute is closed, so no test hangs on it.
        /// </summary>
        private void AnswerFileDialog(string Path)
        {
            new Thread(() =>
            {
                for (int i = 0; i < 120; i++)
                {
                    Thread.Sleep(500);
                    bool answered = Suite.OnUi(() =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().DeclaringType == typeof(CommonDialog));
                        if (dialog == null)
                            return false;
                        Descendants(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path;
                        dialog.AcceptButton.PerformClick();
                        return true;
                    });
                    if (answered)
                        return;
                }
                Suite.OnUi(() =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(CommonDialog)).ToList())
                        dialog.Close();
                    return 0;
                });
            }) { IsBackground = true }.Start();
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control Parent)
        {
            foreach (Control child in Parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        private static int Readings(GenericLogger logger)
        {
            return logger.SensorInfoList.Cast<SensorInformation>().Sum(s => s.SampleValueArray.Count);
        }

        [Fact]
        public void RunDownloadStopFromTheMenu()
        {
            MicroAir device = WifiLogger();
            if (device.Running)
            {
                Click(device, DeviceCapabilitiesEnum.STOP);
                Assert.True(SuiteFixture.WaitUntil(() => !device.Running, 60), "the logger did not stop");
            }

            Click(device, DeviceCapabilitiesEnum.RUN);
            Assert.True(SuiteFixture.WaitUntil(() => device.Running && Readings(device) > 0, 120), "no readings after Run");

            // A download that ends well stamps the time of the last sample the module holds.
            DateTime clicked = DateTime.Now;
            Click(device, DeviceCapabilitiesEnum.DOWNLOAD);
            Assert.True(SuiteFixture.WaitUntil(() => !device.IsDownloading() && device.LastSampleTime >= clicked, 120), "the download did not finish");

            Click(device, DeviceCapabilitiesEnum.STOP);
            Assert.True(SuiteFixture.WaitUntil(() => !device.Running, 60), "the logger did not stop");
            Assert.Equal("Online", MainForm.DescribeDevice(device)[3]);
        }

        [Fact]
        public void PowerSavingTicksAndUnticksAsTheLoggerAnswers()
        {
            MicroAir device = WifiLogger();
            bool before = Ticked(device, DeviceCapabilitiesEnum.STP_POWER_SAVING);
            // The tick is the mode the logger answers (a sleep granted meanwhile waits for its next request).
            foreach (bool wanted in new[] { !before, before })
            {
                Click(device, DeviceCapabilitiesEnum.STP_POWER_SAVING);
                Assert.True(SuiteFixture.WaitUntil(() => Ticked(device, DeviceCapabilitiesEnum.STP_POWER_SAVING) == wanted, 90), "Power saving is not " + (wanted ? "ticked" : "unticked"));
            }
        }

        [Fact]
        public void SetupTemplateSavedAndLoadedBack()
        {
            MicroAir device = WifiLogger();
            ushort interval = device.OpCodes.Status.Interval;
            string template = Path.Combine(Path.GetTempPath(), "MicroLabMenuTests" + Guid.NewGuid().ToString("N") + ".MXSetup");
            try
            {
                AnswerFileDialog(template);
                Click(device, DeviceCapabilitiesEnum.DEVICE_SETUP, "Save setup as template...");
                Assert.True(File.Exists(template), "no template was saved");

                // The logger's setup changes (the module's reset sends interval 60) ...
                Suite.OnUi(() => device.Reset(false));
                Assert.True(SuiteFixture.WaitUntil(() => { Suite.OnUi(() => device.GetStatus()); return device.OpCodes.Status.Interval == 60; }, 60), "the setup did not change");

                // ... and loading the template gives it the saved setup again.
                AnswerFileDialog(template);
                Click(device, DeviceCapabilitiesEnum.DEVICE_SETUP, "Load setup template...");
                Assert.True(SuiteFixture.WaitUntil(() => { Suite.OnUi(() => device.GetStatus()); return device.OpCodes.Status.Interval == interval; }, 60), "the template's setup did not arrive");
                Assert.Equal(template, MicroLabSettingsFile.MicroLabAPISettings.LastTemplateSetupFile);
            }
            finally
            {
                File.Delete(template);
            }
        }

        [Fact]
        public void FirmwareUpgradeSendsTheImage()
        {
            MicroAir device = WifiLogger();
            // A wrapper file with a 64-byte image for this logger, at 0x1000: two segments.
            string firmware = Path.Combine(Path.GetTempPath(), "MicroLabMenuTests" + Guid.NewGuid().ToString("N") + ".fwr");
            File.WriteAllText(firmware, device.FirmwareDeviceName + ";1.95;1000;" + string.Concat(Enumerable.Range(1, 64).Select(b => b.ToString("X2"))));
            try
            {
                AnswerFileDialog(firmware);
                Click(device, DeviceCapabilitiesEnum.STP_FIRMWARE_UPGRADE);
                // The logger echoes each segment it took (the last one is at 0x1020) and acknowledges the end.
                Assert.True(SuiteFixture.WaitUntil(() => device.EventList.Cast<EventInformation>().Any(e => e.EventType == EventTypeEnum.SoftwareUpgrade) && !device.UpdatingFirmware, 60), "the upload did not end");
                Assert.Equal("0x1020", device.OpCodes.FirmwareSegmentUploaded.AddressString);
            }
            finally
            {
                File.Delete(firmware);
                File.Delete(SettingsFile.BaseSettings.FirmwareFilePath);
            }
        }
    }
}
