using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CFR;
using DataNetAPI;
using DataNetBase.Communication;
using DataNetBase.DeviceIconBox;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using DatPass;
using MicroLabAPI.Devices;
using SettingsFile = DataNetBase.Settings.SettingsFile;
using MicroLabSettingsFile = MicroLabAPI.Settings.SettingsFile;

namespace DataSuite
{
    /// <summary>
    /// The main window: loads the base settings, hands the modules the delegates the program owns,
    /// creates the module bus users (DataNetAPI with this window's handle, MicroLabAPI through
    /// DeviceManagerReady) and lists the devices they report, each with the commands its
    /// capabilities name, and each device's icon on the map beside the list. Connects the relay
    /// list of the remote receivers. Saves the settings on exit.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>Setting (application setting or environment variable): address of the MicroLab Wi-Fi server.</summary>
        public const string WifiIPAddressSetting = "WifiIPAddress";

        /// <summary>Setting (application setting or environment variable): port of the MicroLab Wi-Fi server.</summary>
        public const string WiFiServerPortSetting = "WiFiServerPort";

        /// <summary>Setting (application setting or environment variable): address of the relay server of the remote receivers.</summary>
        public const string RelayServerAddressSetting = "RelayServerAddress";

        /// <summary>Setting (application setting or environment variable): client port of the relay server.</summary>
        public const string RelayServerPortSetting = "RelayServerPort";

        /// <summary>One device command: the capability name the module reports (the menu item's Tag) and what it does.</summary>
        private class DeviceCommand
        {
            public readonly DeviceCapabilitiesEnum Capability;
            public readonly string Text;
            public readonly Func<GenericDevice, object> Action;
            public readonly DeviceCommand[] Children;

            public DeviceCommand(DeviceCapabilitiesEnum Capability, string Text, Func<GenericDevice, object> Action, params DeviceCommand[] Children)
            {
                this.Capability = Capability;
                this.Text = Text;
                this.Action = Action;
                this.Children = Children;
            }
        }

        private static readonly DeviceCommand[] DeviceCommands =
        {
            new DeviceCommand(DeviceCapabilitiesEnum.DeviceRun, "Run / Stop", null,
                new DeviceCommand(DeviceCapabilitiesEnum.StartLogger, "Start", d => d.Run()),
                new DeviceCommand(DeviceCapabilitiesEnum.StopLogger, "Stop", d => d.Stop(false))),
            new DeviceCommand(DeviceCapabilitiesEnum.Run, "Run", d => d.Run()),
            new DeviceCommand(DeviceCapabilitiesEnum.CanRun, "Run", d => d.Run()),
            new DeviceCommand(DeviceCapabilitiesEnum.Stop, "Stop", d => d.Stop(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.CanStop, "Stop", d => d.Stop(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.Download, "Download", d => ((GenericLogger)d).Download()),
            new DeviceCommand(DeviceCapabilitiesEnum.CanDownload, "Download", d => ((GenericLogger)d).Download()),
            new DeviceCommand(DeviceCapabilitiesEnum.DownloadNewReadings, "Download new readings", d => ((DataNetDevice)d).DownloadUnsentData()),
            new DeviceCommand(DeviceCapabilitiesEnum.CancelDownload, "Cancel download", d => ((GenericLogger)d).CancelDownload()),
            new DeviceCommand(DeviceCapabilitiesEnum.CanCancelDownload, "Cancel download", d => ((GenericLogger)d).CancelDownload()),
            new DeviceCommand(DeviceCapabilitiesEnum.CancelDownloadNewReadings, "Cancel download of new readings", d => ((GenericLogger)d).CancelDownload()),
            new DeviceCommand(DeviceCapabilitiesEnum.ResetAlarm, "Reset alarm", d => d.ResetAlarm()),
            new DeviceCommand(DeviceCapabilitiesEnum.Reset, "Reset", d => d.Reset()),
            new DeviceCommand(DeviceCapabilitiesEnum.CalibrationScreen, "Calibration...", d => Do(((GenericLogger)d).OpenCalibrationDialog)),
            new DeviceCommand(DeviceCapabilitiesEnum.Calibration, "Calibration...", d => Do(((GenericLogger)d).OpenCalibrationDialog)),
            new DeviceCommand(DeviceCapabilitiesEnum.CanCalibrate, "Calibration...", d => Do(((GenericLogger)d).OpenCalibrationDialog)),
            new DeviceCommand(DeviceCapabilitiesEnum.CalibrationDefaults, "Default calibration", d => ((GenericLogger)d).ResetCalibration()),
            new DeviceCommand(DeviceCapabilitiesEnum.ResetCalibration, "Default calibration", d => ((GenericLogger)d).ResetCalibration()),
            new DeviceCommand(DeviceCapabilitiesEnum.SaveCalibrationAsFactoryDefault, "Save calibration as factory default", d => ((GenericLogger)d).SaveCalibrationInformationAsFactoryDefault()),
            new DeviceCommand(DeviceCapabilitiesEnum.UpdateFirmware, "Update firmware", d => d.UpdateFirmware()),
            new DeviceCommand(DeviceCapabilitiesEnum.CancelFirmwareUpdate, "Cancel firmware update", d => d.CancelFirmwareUpdate()),
            new DeviceCommand(DeviceCapabilitiesEnum.CallReceiver, "Call", d => d.CallDevice()),
            new DeviceCommand(DeviceCapabilitiesEnum.RequestLeave, "Leave network", d => d.RequestLeave()),
            new DeviceCommand(DeviceCapabilitiesEnum.Remove, "Remove", d => d.Remove()),
            new DeviceCommand(DeviceCapabilitiesEnum.CanRemoveDevice, "Remove", d => d.Remove()),
            // The names of the MicroLab loggers (026): USB, Bluetooth and Wi-Fi.
            new DeviceCommand(DeviceCapabilitiesEnum.RUN, "Run", d => d.Run()),
            new DeviceCommand(DeviceCapabilitiesEnum.StartLogger, "Start", d => d.Run()),
            new DeviceCommand(DeviceCapabilitiesEnum.STOP, "Stop", d => d.Stop(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.PauseLogger, "Pause", d => d.Stop(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.DOWNLOAD, "Download", d => ((GenericLogger)d).Download()),
            new DeviceCommand(DeviceCapabilitiesEnum.DownloadDevice, "Download", d => ((GenericLogger)d).Download()),
            new DeviceCommand(DeviceCapabilitiesEnum.CanDownloadLast, "Download new readings", d => ((BT06Device)d).DownloadLastData()),
            new DeviceCommand(DeviceCapabilitiesEnum.RestartDownload, "Download again", d => ((GenericLogger)d).DownloadAll()),
            new DeviceCommand(DeviceCapabilitiesEnum.StopDownload, "Cancel download", d => ((GenericLogger)d).CancelDownload()),
            new DeviceCommand(DeviceCapabilitiesEnum.StopDownloading, "Cancel download", d => ((GenericLogger)d).CancelDownload()),
            SetupTemplateCommand(DeviceCapabilitiesEnum.DEVICE_SETUP),
            SetupTemplateCommand(DeviceCapabilitiesEnum.Setup),
            SetupTemplateCommand(DeviceCapabilitiesEnum.CanSetup),
            new DeviceCommand(DeviceCapabilitiesEnum.LoadSetup, "Load setup template...", d => Do(d.LoadDeviceConfiguration)),
            new DeviceCommand(DeviceCapabilitiesEnum.CalibrateSensor, "Calibration...", d => Do(((GenericLogger)d).OpenCalibrationDialog)),
            new DeviceCommand(DeviceCapabilitiesEnum.UntimedCalibration, "Calibration...", d => Do(((GenericLogger)d).OpenCalibrationDialog)),
            new DeviceCommand(DeviceCapabilitiesEnum.STP_DEVICE_STATUS, "Read status", d => ((MicroXDevice)d).GetStatus()),
            new DeviceCommand(DeviceCapabilitiesEnum.CanRefresh, "Refresh", d => ((MicroXDevice)d).GetStatus()),
            new DeviceCommand(DeviceCapabilitiesEnum.GetInfo, "Information", d => d.CreateStringInfoWithData(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.ViewProperties, "Properties", d => d.CreateStringInfoWithData(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.CanProperties, "Properties", d => d.CreateStringInfoWithData(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.STP_CLEAR, "Clear memory", d => d.EraseEprom()),
            new DeviceCommand(DeviceCapabilitiesEnum.STP_RESTART, "Restart", d => d.Reset(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.STP_POWER_SAVING, "Power saving", d => d.PowerSaving()),
            new DeviceCommand(DeviceCapabilitiesEnum.STP_FIRMWARE_UPGRADE, "Upgrade firmware...", d => ChooseFirmwareFile() && d.AddOrCancelUpdateFirmware(true)),
            new DeviceCommand(DeviceCapabilitiesEnum.UploadFirmware, "Upgrade firmware...", d => ChooseFirmwareFile() && d.UploadFirmware(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.STP_FIRMWARE_CANCEL, "Cancel firmware upgrade", d => d.AddOrCancelUpdateFirmware(false)),
            new DeviceCommand(DeviceCapabilitiesEnum.CanActivateDevice, "Activate", d => d.ActivateDevice()),
            new DeviceCommand(DeviceCapabilitiesEnum.CanDeactivateDevice, "Deactivate", d => d.DeactivateDevice()),
            new DeviceCommand(DeviceCapabilitiesEnum.RemoveFromList, "Remove", d => d.Remove()),
            new DeviceCommand(DeviceCapabilitiesEnum.SetNetworkName, "Set network name...", d => Ask("Network name", ((DataNetReceiverDevice)d).NetworkName, Name => ((DataNetReceiverDevice)d).SetReceiverNetworkName(Name))),
            new DeviceCommand(DeviceCapabilitiesEnum.SetNetworkId, "Set network ID...", d => Ask("Network ID", d.SerialNumber.ToString(), Id => ((DataNetReceiverDevice)d).SetReceiverNetworkNameSerialNumber(((DataNetReceiverDevice)d).NetworkName, uint.Parse(Id)))),
            new DeviceCommand(DeviceCapabilitiesEnum.ChangeNetworkIDName, "Change network ID and name...", d => Ask("Network name", ((DataNetReceiverDevice)d).NetworkName, Name => Ask("Network ID", d.SerialNumber.ToString(), Id => ((DataNetReceiverDevice)d).SetReceiverNetworkNameSerialNumber(Name, uint.Parse(Id))))),
            new DeviceCommand(DeviceCapabilitiesEnum.ToggleLoggerRepeater, "Logger / repeater", d => ((DataNetDevice)d).ToggleLoggerRepeaterMode()),
            new DeviceCommand(DeviceCapabilitiesEnum.SignalTest, "Signal test", d => ((DataNetDevice)d).IsMiniDataNet ? ((DataNetDevice)d).SignalTest() : d.CallDevice()),
            new DeviceCommand(DeviceCapabilitiesEnum.TransmissionLevelTest, "Transmission level test", d => ((DataNetDevice)d).RepeaterTransmissionLevelTest()),
            new DeviceCommand(DeviceCapabilitiesEnum.AlarmSetup, "Alarm setup...", d => OpenSetupDialogOn(d, "AlarmSetupPage")),
            new DeviceCommand(DeviceCapabilitiesEnum.GSMUpdateReceiversClock, "Update the receivers' clock", d => ((DataNetDevice)d).UpdateReceiversClock()),
            new DeviceCommand(DeviceCapabilitiesEnum.DownloadMaintenanceLog, "Download maintenance log", d => ((DataNetDevice)d).DownloadMaintenanceLog()),
        };

        public DataNetNetworksManagerClass DataNetModule;
        private readonly ListView DeviceListView = new ListView();
        private readonly FlowLayoutPanel MapPanel = new FlowLayoutPanel();
        private readonly ContextMenuStrip DeviceMenu = new ContextMenuStrip();
        private readonly ToolStripMenuItem SetupMenuItem = new ToolStripMenuItem("Setup...");
        private readonly ToolStripMenuItem CFRMenu = new ToolStripMenuItem("Users");
        private readonly ToolStripStatusLabel StatusLabel = new ToolStripStatusLabel();
        private readonly Timer RefreshTimer = new Timer();
        private bool ModulesStarted;

        public MainForm()
        {
            Text = SettingsFile.BaseSettings.ProductName;
            Width = 900;
            Height = 500;

            MenuStrip MainMenu = new MenuStrip();
            ToolStripMenuItem FileMenu = new ToolStripMenuItem("File");
            FileMenu.DropDownItems.Add("Save settings", null, (s, e) => SettingsFile.BaseSettings.SaveSettings());
            FileMenu.DropDownItems.Add("Exit", null, (s, e) => Close());
            ToolStripMenuItem DevicesMenu = new ToolStripMenuItem("Devices");
            DevicesMenu.DropDownItems.Add("Scan for devices", null, (s, e) => ScanForDevices());
            DevicesMenu.DropDownItems.Add("Setup of the selected devices...", null, (s, e) => OpenMultiSetupDialog());
            DevicesMenu.DropDownItems.Add("Log window", null, (s, e) => OpenLogWindow());
            CFRMenu.DropDownItems.Add("User administration...", null, (s, e) => new UserAdministrationForm().ShowDialog(this));
            CFRMenu.DropDownItems.Add("Group administration...", null, (s, e) => new GroupAdministrationForm().ShowDialog(this));
            CFRMenu.Visible = false;
            MainMenu.Items.AddRange(new ToolStripItem[] { FileMenu, DevicesMenu, CFRMenu });

            DeviceListView.Dock = DockStyle.Fill;
            DeviceListView.View = View.Details;
            DeviceListView.FullRowSelect = true;
            foreach (string Column in new[] { "Device", "Serial number", "Comment", "State", "Battery", "Readings", "Last reading" })
                DeviceListView.Columns.Add(Column, 120);
            DeviceListView.ContextMenuStrip = DeviceMenu;
            MapPanel.Dock = DockStyle.Right;
            MapPanel.Width = 360;
            MapPanel.FlowDirection = FlowDirection.TopDown;
            MapPanel.BorderStyle = BorderStyle.FixedSingle;

            SetupMenuItem.Click += (s, e) => RunCommand(d => Do(d.OpenSetupDialog), d => d.IsSetupEnabled());
            DeviceMenu.Items.Add(SetupMenuItem);
            foreach (DeviceCommand Command in DeviceCommands)
                DeviceMenu.Items.Add(CreateMenuItem(Command));
            DeviceMenu.Opening += DeviceMenu_Opening;

            StatusStrip Status = new StatusStrip();
            Status.Items.Add(StatusLabel);
            Controls.Add(DeviceListView);
            Controls.Add(MapPanel);
            Controls.Add(MainMenu);
            Controls.Add(Status);
            MainMenuStrip = MainMenu;

            RefreshTimer.Interval = 1000;
            RefreshTimer.Tick += (s, e) => RefreshDeviceList();
        }

        /// <summary>
        /// Fills the sensor catalogue and the base settings' defaults, loads the base settings (the
        /// modules' settings subscribe to that load first), hands the modules the program's
        /// delegates and creates both modules on the device manager.
        /// </summary>
        public void StartModules()
        {
            if (ModulesStarted)
                return;
            ModulesStarted = true;

            Directory.CreateDirectory(SettingsFile.AllUsersPath);
            // The sensor catalogue and the base settings' defaults come first: the module settings
            // and the devices they load are built on them.
            SensorInformation.InitSystemSensorInfoList();
            SettingsFile.BaseSettings.Initialize();
            GC.KeepAlive(DataNetAPI.SettingsFile.DataNetAPISettings);
            MicroLabSettingsFile.MicroLabAPISettings.Initialize();
            SettingsFile.BaseSettings.LoadSettings();
            SettingsFile.BaseSettings.GetIcon = () => Icon;

            string WifiIPAddress = GetSetting(WifiIPAddressSetting);
            if (!string.IsNullOrEmpty(WifiIPAddress))
                MicroLabSettingsFile.MicroLabAPISettings.WifiIPAddress = WifiIPAddress;
            int WiFiServerPort;
            if (int.TryParse(GetSetting(WiFiServerPortSetting), out WiFiServerPort))
                MicroLabSettingsFile.MicroLabAPISettings.WiFiServerPort = WiFiServerPort;

            // CFR mode: the audit database of the settings, and the administration of its users.
            if (SettingsFile.BaseSettings.CFRModeRegistered)
            {
                SettingsFile.CFRDB = new CFRDataBase(SettingsFile.BaseSettings.CFRDBPath ?? SettingsFile.AllUsersPath);
                SettingsFile.CFRDB.UsersName = Environment.UserName;
                CFRSettingsFile.CFRDB = SettingsFile.CFRDB;
                SettingsFile.BaseSettings.AddActionToDataBase = SettingsFile.CFRDB.AddActionToDataBase;
                CFRMenu.Visible = true;
            }

            DataNetModule = new DataNetNetworksManagerClass(Handle);
            // 002's connectivity alarm (sent also when a device comes back) mails the disconnection
            // alert of a device that is offline. No SMS sender exists to hand in.
            Coordinator.SendConnectivityAlarmEMail = Device => { if (Device.Offline) Device.SendDisconnectMessage(); };
            SettingsFile.DeviceManager.Ready(this);

            // The relay list of the remote receivers (the saved one, else a new one) reports their
            // links to the DataNet module and connects them. The relay the settings name is used
            // whether or not a list was saved; the saved serial numbers stay.
            TCPDeviceList RelayList = SettingsFile.BaseSettings.TCPToComDeviceList;
            string RelayServerAddress = GetSetting(RelayServerAddressSetting);
            uint RelayServerPort;
            uint.TryParse(GetSetting(RelayServerPortSetting), out RelayServerPort);
            if (RelayList == null)
                RelayList = SettingsFile.BaseSettings.TCPToComDeviceList = new TCPDeviceList(RelayServerPort, RelayServerAddress ?? "", ProductVersion, DataNetModule.TCPIPWasConnected, DataNetModule.TCPIPWasDisconnected);
            else
            {
                RelayList.Initialize(DataNetModule.TCPIPWasConnected, DataNetModule.TCPIPWasDisconnected);
                if (!string.IsNullOrEmpty(RelayServerAddress))
                {
                    // The port first: assigning the address checks it on the list's port.
                    RelayList.Port = RelayServerPort;
                    RelayList.Address = RelayServerAddress;
                }
            }
            DataNetAPI.SettingsFile.DataNetAPISettings.DataNetDeviceInfoList.OnDeviceAddedToListEvent += RelayList.OnDeviceAddedToList;
            // The list checks the relay's address in the background, and a link started before
            // the check passed is closed for good: the saved serial numbers are connected after it.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                System.Threading.SpinWait.SpinUntil(() => RelayList.Verified, 10000);
                BeginInvokeIfReady(RelayList.ConnectAll);
            });
            SettingsFile.DeviceManager.FinishedScanningForDevices += Software => BeginInvokeIfReady(() => StatusLabel.Text = "Scan finished: " + Software.Description);
            RefreshTimer.Start();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            StartModules();
            ScanForDevices();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            RefreshTimer.Stop();
            if (ModulesStarted)
            {
                SettingsFile.BaseSettings.SaveSettings();
                DataNetModule.Shutdown();
                MicroLabSettingsFile.MicroLabAPISettings.Shutdown();
            }
            base.OnFormClosing(e);
        }

        public void ScanForDevices()
        {
            StatusLabel.Text = "Scanning for devices...";
            SettingsFile.DeviceManager.ScanForDevices();
        }

        /// <summary>The devices the modules report, as the list shows them.</summary>
        public List<GenericDevice> Devices
        {
            get { return SettingsFile.DeviceManager.Where(d => d != null && !d.Removed).ToList(); }
        }

        public void RefreshDeviceList()
        {
            List<GenericDevice> Current = Devices;
            DeviceListView.BeginUpdate();
            for (int i = DeviceListView.Items.Count - 1; i >= 0; i--)
                if (!Current.Contains((GenericDevice)DeviceListView.Items[i].Tag))
                {
                    RemoveIcon((GenericDevice)DeviceListView.Items[i].Tag);
                    DeviceListView.Items.RemoveAt(i);
                }
            foreach (GenericDevice Device in Current)
            {
                if (Device.DeviceIconBox == null && Device.IsDeviceIconBoxLoadable)
                    AddIcon(Device);
                ListViewItem Item = DeviceListView.Items.Cast<ListViewItem>().FirstOrDefault(it => it.Tag == Device);
                if (Item == null)
                {
                    Item = new ListViewItem(new string[7]) { Tag = Device };
                    DeviceListView.Items.Add(Item);
                }
                string[] Texts = DescribeDevice(Device);
                for (int c = 0; c < Texts.Length; c++)
                    if (Item.SubItems[c].Text != Texts[c])
                        Item.SubItems[c].Text = Texts[c];
            }
            DeviceListView.EndUpdate();
        }

        /// <summary>Puts the device's icon on the map; the module draws the device's state through it.</summary>
        private void AddIcon(GenericDevice Device)
        {
            Device.DeviceIconBox = new DeviceBox(Device);
            MapPanel.Controls.Add(Device.DeviceIconBox);
            Device.UpdateIconState();
        }

        /// <summary>Takes the icon (and its label) of a device that went off the map.</summary>
        private static void RemoveIcon(GenericDevice Device)
        {
            DeviceBox Box = Device.DeviceIconBox;
            Device.DeviceIconBox = null;
            if (Box != null)
                Box.Dispose();
        }

        /// <summary>Type, serial number, comment, state, battery, number of readings and the last reading of a device.</summary>
        public static string[] DescribeDevice(GenericDevice Device)
        {
            GenericLogger Logger = Device as GenericLogger;
            string State = Device.Offline ? "Offline" : Logger != null && Logger.StatusRun ? "Running" : "Online";
            int Readings = 0;
            string LastReading = "";
            if (Logger != null)
            {
                foreach (SensorInformation Sensor in Logger.SensorInfoList)
                {
                    Readings += Sensor.SampleValueArray.Count;
                    if (Sensor.SampleValueArray.Count > 0 && LastReading == "")
                        LastReading = Sensor.SampleValueArray[Sensor.SampleValueArray.Count - 1].ToString("0.##") + " " + Sensor.SensorUnit +
                            " (" + Sensor.SampleTimeArray[Sensor.SampleTimeArray.Count - 1].ToString("T") + ")";
                }
            }
            return new[] { Device.DeviceTypeName, Device.SerialNumberString, Device.Comment, State, Device.BatteryLevel + "%", Readings.ToString(), LastReading };
        }

        private GenericDevice SelectedDevice
        {
            get { return DeviceListView.SelectedItems.Count > 0 ? (GenericDevice)DeviceListView.SelectedItems[0].Tag : null; }
        }

        private ToolStripMenuItem CreateMenuItem(DeviceCommand Command)
        {
            ToolStripMenuItem Item = new ToolStripMenuItem(Command.Text) { Tag = Command.Capability.ToString() };
            if (Command.Action != null)
                Item.Click += (s, e) => RunCommand(Command.Action, d => d.WhatCanDeviceDo(DeviceListView.SelectedItems.Count > 1).Exists(c => c.Capability == Command.Capability && c.Visible && c.Enabled));
            foreach (DeviceCommand Child in Command.Children)
                Item.DropDownItems.Add(CreateMenuItem(Child));
            return Item;
        }

        /// <summary>Shows only the commands that the selected device's capabilities name.</summary>
        private void DeviceMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GenericDevice Device = SelectedDevice;
            if (Device == null)
            {
                e.Cancel = true;
                return;
            }
            SetupMenuItem.Enabled = Device.IsSetupEnabled();
            DeviceCapabilityList Capabilities = Device.WhatCanDeviceDo(DeviceListView.SelectedItems.Count > 1);
            foreach (ToolStripItem Item in DeviceMenu.Items)
                if (Item != SetupMenuItem)
                    Capabilities.SetCapabilities((ToolStripMenuItem)Item);
        }

        /// <summary>Runs a command on every selected device that offers it.</summary>
        private void RunCommand(Func<GenericDevice, object> Action, Func<GenericDevice, bool> Offers)
        {
            List<string> Results = new List<string>();
            foreach (GenericDevice Device in DeviceListView.SelectedItems.Cast<ListViewItem>().Select(it => (GenericDevice)it.Tag).Where(Offers).ToList())
            {
                try
                {
                    object Result = Action(Device);
                    Results.Add(Device.SerialNumberString + ": " + (Result ?? "done"));
                }
                catch (Exception ex)
                {
                    Results.Add(Device.SerialNumberString + ": " + ex.Message);
                }
            }
            if (Results.Count > 0)
                StatusLabel.Text = string.Join("; ", Results);
        }

        private static object Do(Action Action)
        {
            Action();
            return null;
        }

        /// <summary>A device's setup templates (MicroLab): save the setup as one, load one, set up from the last one.</summary>
        private static DeviceCommand SetupTemplateCommand(DeviceCapabilitiesEnum Capability)
        {
            return new DeviceCommand(Capability, "Setup template", null,
                new DeviceCommand(Capability, "Save setup as template...", d => Do(d.SaveDeviceConfiguration)),
                new DeviceCommand(Capability, "Load setup template...", d => Do(d.LoadDeviceConfiguration)),
                new DeviceCommand(Capability, "Set up from the last template", d => Do(d.StartInitialSetupWizard)));
        }

        /// <summary>Asks for a firmware file (the FirmwareWrapperFile text format) and puts it where the modules read it.</summary>
        private static bool ChooseFirmwareFile()
        {
            using (OpenFileDialog Dialog = new OpenFileDialog { Filter = "Firmware file (*.fwr)|*.fwr|All files (*.*)|*.*" })
            {
                if (Dialog.ShowDialog() != DialogResult.OK)
                    return false;
                File.Copy(Dialog.FileName, SettingsFile.BaseSettings.FirmwareFilePath, true);
                return true;
            }
        }

        /// <summary>A plain input of the one value a command needs; the command runs with it unless the user cancels.</summary>
        private static object Ask(string Caption, string Value, Func<string, object> Action)
        {
            string Answer;
            using (Form Dialog = new Form { Text = Caption, Width = 320, Height = 100, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent })
            {
                TextBox Input = new TextBox { Name = "Input", Text = Value, Dock = DockStyle.Top };
                Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Dialog.Controls.AddRange(new Control[] { Input, OkButton });
                Dialog.AcceptButton = OkButton;
                Answer = Dialog.ShowDialog() == DialogResult.OK ? Input.Text : null;
            }
            return Answer == null ? "cancelled" : Action(Answer);
        }

        /// <summary>The module's setup dialog of the device, opened on the named page (chosen once the modal dialog is up).</summary>
        private static object OpenSetupDialogOn(GenericDevice Device, string PageName)
        {
            EventHandler SelectPage = null;
            SelectPage = (s, e) =>
            {
                foreach (Control Page in Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.Find(PageName, true)).ToList())
                {
                    Application.Idle -= SelectPage;
                    ((TabControl)Page.Parent).SelectedTab = (TabPage)Page;
                }
            };
            Application.Idle += SelectPage;
            Device.OpenSetupDialog();
            Application.Idle -= SelectPage;
            return null;
        }

        private void OpenMultiSetupDialog()
        {
            DeviceList<GenericDevice> Selected = new DeviceList<GenericDevice>();
            foreach (ListViewItem Item in DeviceListView.SelectedItems)
                Selected.Add((GenericDevice)Item.Tag);
            if (Selected.Count > 0)
                SettingsFile.DeviceManager.OpenMultiSetupDialog(Selected, Selected[0]);
        }

        /// <summary>The modules' debug and communication log windows; messages are written to them from now on.</summary>
        private void OpenLogWindow()
        {
            SettingsFile.BaseSettings.PrintDEBUGMessages = true;
            DataNetModule.LoadDebugView(this);
            SettingsFile.DeviceManager.LoadDebugView(this);
        }

        private void BeginInvokeIfReady(Action Action)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(Action);
        }

        private static string GetSetting(string Name)
        {
            string Value = null;
            try
            {
                Value = ConfigurationManager.AppSettings[Name];
            }
            catch (ConfigurationErrorsException)
            {
            }
            return string.IsNullOrEmpty(Value) ? Environment.GetEnvironmentVariable(Name) : Value;
        }
    }
}
