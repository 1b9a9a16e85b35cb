using System.Windows.Forms;
using MicroLabAPI.Communication;
using Xunit;
using ModuleSettings = MicroLabAPI.Settings.SettingsFile;

namespace MicroLabAPI.Tests
{
    /// <summary>
    /// The module as the host starts it: registered with the base library's device manager, and
    /// started when the host window is ready.
    /// </summary>
    public class ModuleStartTests : IClassFixture<ModuleFixture>
    {
        private const uint SerialNumber = 12345678;
        private static Form HostWindow;

        private static Coordinator StartModule()
        {
            if (HostWindow == null)
            {
                HostWindow = new Form();
                ModuleSettings.MicroLabAPISettings.Initialize();
                DataNetBase.Settings.SettingsFile.DeviceManager.Ready(HostWindow);
            }
            return ModuleSettings.MicroLabAPISettings.MainCoordinator;
        }

        [Fact]
        public void HostReadyStartsTheModule()
        {
            Coordinator coordinator = StartModule();

            Assert.NotNull(coordinator);
            Assert.Same(HostWindow, coordinator.Parent);
            Assert.NotNull(CommunicationManager.WifiDevicesServer);
            DataNetBase.Devices.DeviceManager manager = DataNetBase.Settings.SettingsFile.DeviceManager;
            Assert.Contains(ModuleSettings.MicroLabAPISettings.MicroLabSoftwareInfo, manager.GetSoftwareInfo());
            Assert.Contains(MicroLabAPI.Devices.MicroLogDevice.staticFirmwareDeviceName, manager.GetDeviceNameList());
            Assert.Contains(manager.GetTreeViewImages(), key => key.Key == MicroLabAPI.Devices.MicroLogDevice.TreeViewImageKey.Key);
        }
    }
}
