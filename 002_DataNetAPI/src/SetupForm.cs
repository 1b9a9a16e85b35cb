/*
 * Collects device and alarm settings in a Windows Forms dialog and turns them into per-device
 * command objects. The constructor fills CommandList with six empty CommandParameters entries and
 * adapts the layout to the device's DaqLink and GSM flags; entry 4 serves the DNL808, entry 5 the
 * DNL804, and entries 0 to 3 every other device type. GetCommandListCopy and
 * GetSetupCommandParameters pick entries by DeviceType and find the device's comment in
 * DeviceGridView by its position in DataNetDeviceInfoList, so grid rows must stay in the same
 * order as that list. GetAdjustedCommand attaches the device and comment to a command and turns
 * internal humidity off when the device lacks that sensor.
 */
namespace DataNetAPI
{
    using DataNetAPI.Controls;
    using DataNetBase;
    using DataNetBase.Devices;
    using DataNetBase.Forms;
    using DataNetBase.Sensors;
    using DataNetBase.Settings;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public partial class SetupForm : CustomForm
    {
        /// <summary>
        /// The device the form was opened for; the constructor reads its IsDaqLink and GSMSupported
        /// flags to choose which labels and check boxes to show.
        /// </summary>
        private DataNetDevice DataNetDeviceInfo;
        private DataNetDevice DNL910Device;
        private DataNetDevice DNL920Device;
        private DataNetDevice DNL804Device;
        private DataNetDevice DNL808Device;
        private DataNetDevice DNL810Device;
        /// <summary>
        /// Always holds six entries, created in the constructor and reached only by fixed index: 0
        /// to 3 are the pages for DNL910/DNL920-style devices, 4 is the DNL808 page and 5 the
        /// DNL804 page. Code that reads by index relies on this exact count and order.
        /// </summary>
        public List<CommandParameters> CommandList;
        /// <summary>
        /// May be null; the constructor then removes the device list tab. GetCommandListCopy calls
        /// FindIndex on it without a null check, so only call that method when a list was supplied.
        /// </summary>
        private DeviceList<DataNetDevice> DataNetDeviceInfoList;
        private IContainer components;
        private Label CommentLabel;
        private TextBox CommentTextBox;
        private CheckBox TemperatureCheckBox;
        private CheckBox HumidityCheckBox;
        private ComboBox External1ComboBox;
        private ComboBox External2ComboBox;
        private ComboBox External3ComboBox;
        private ComboBox External4ComboBox;
        private Label FirmwareVersionLabel;
        private TextBox VersionTextBox;
        private Label BatteryLabel;
        private Label HighAlarmLabel;
        private Label LowAlarmLabel;
        private Button SendSetupButton;
        private DateTimePicker TimeBetweenSamplesDateTimePicker;
        private Label TimeBetweenSamplesLabel;
        private Label TimeBetweenTransmissionsLabel;
        private RadioButton CelsiusRadioButton;
        private RadioButton FahrenheitRadioButton;
        private Label TemperatureUnitsLabel;
        private CheckBox External1CheckBox;
        private CheckBox External2CheckBox;
        private CheckBox External3CheckBox;
        private CheckBox External4CheckBox;
        private TextBox TemperatureLowAlarmTextBox;
        private TextBox HumidityLowAlarmTextBox;
        private TextBox External2LowAlarmTextBox;
        private TextBox External3LowAlarmTextBox;
        private TextBox External4LowAlarmTextBox;
        private TextBox External1LowAlarmTextBox;
        private TextBox External1HighAlarmTextBox;
        private TextBox External4HighAlarmTextBox;
        private TextBox External3HighAlarmTextBox;
        private TextBox External2HighAlarmTextBox;
        private TextBox HumidityHighAlarmTextBox;
        private TextBox TemperatureHighAlarmTextBox;
        private ComboBox TimeBetweenTransmissionsComboBox;
        private Button CloseButton;
        private TextBox External1NameTextBox;
        private TextBox External2NameTextBox;
        private TextBox External3NameTextBox;
        private TextBox External4NameTextBox;
        private Label ReceptionLabel;
        private Button SendSetupAndRunButton;
        private TabControl SetupTabControl;
        private TabPage DeviceSetupPage;
        private TabPage AlarmSetupPage;
        private Label LowWarningLabel;
        private Label HighWarningLabel;
        private TextBox TemperatureLowWarningTextBox;
        private TextBox External1HighWarningTextBox;
        private TextBox HumidityLowWarningTextBox;
        private TextBox External4HighWarningTextBox;
        private TextBox External2LowWarningTextBox;
        private TextBox External3HighWarningTextBox;
        private TextBox External3LowWarningTextBox;
        private TextBox External2HighWarningTextBox;
        private TextBox External4LowWarningTextBox;
        private TextBox HumidityHighWarningTextBox;
        private TextBox External1LowWarningTextBox;
        private TextBox TemperatureHighWarningTextBox;
        private CheckBox HumidityHighWarningCheckBox;
        private CheckBox External1HighWarningCheckBox;
        private CheckBox External3HighWarningCheckBox;
        private CheckBox External2HighWarningCheckBox;
        private CheckBox External4HighWarningCheckBox;
        private CheckBox TemperatureHighWarningCheckBox;
        private CheckBox HumidityLowWarningCheckBox;
        private CheckBox External1LowWarningCheckBox;
        private CheckBox External3LowWarningCheckBox;
        private CheckBox External2LowWarningCheckBox;
        private CheckBox External4LowWarningCheckBox;
        private CheckBox TemperatureLowWarningCheckBox;
        private CheckBox HumidityLowAlarmCheckBox;
        private CheckBox External1LowAlarmCheckBox;
        private CheckBox External3LowAlarmCheckBox;
        private CheckBox External2LowAlarmCheckBox;
        private CheckBox External4LowAlarmCheckBox;
        private CheckBox TemperatureLowAlarmCheckBox;
        private CheckBox HumidityHighAlarmCheckBox;
        private CheckBox External1HighAlarmCheckBox;
        private CheckBox External3HighAlarmCheckBox;
        private CheckBox External2HighAlarmCheckBox;
        private CheckBox External4HighAlarmCheckBox;
        private CheckBox TemperatureHighAlarmCheckBox;
        private Label External4Label;
        private Label External3Label;
        private Label External2Label;
        private Label External1Label;
        private Label InternalHumidityLabel;
        private Label InternalTemperatureLabel;
        private Label AlarmDurationLabel;
        private Label AlarmDelayLabel;
        private DateTimePicker AlarmDurationDateTimePicker;
        private DateTimePicker AlarmDelayDateTimePicker;
        private Label label1;
        private CheckBox SoundAlarmOnWarningCheckBox;
        private TextBox SerialNumberTextBox;
        private Label SerialNumberLabel;
        private TabPage DeviceListPage;
        private DataGridView DeviceGridView;
        private DataGridViewTextBoxColumn SerialNumberColumn;
        private DataGridViewTextBoxColumn CommentColumn;
        private PictureBox BatteryPictureBox;
        private ComboBox AveragingComboBox;
        private Label AveragingLabel;
        private Label label2;
        private DateTimePicker PreAlarmDelayDateTimePicker;
        private Label PreAlarmDelayLabel;
        private Label CustomSensorNameLabel;
        private Label SensorTypeLabel;
        private PictureBox pictureBox1;
        private Label RecordingTimeLabel;
        private Label CommentOnLCDLabel;
        private Label CommentOnLCD;
        private Label ExternalNTC10KLabel;
        private CheckBox ExternalNTC10KLowAlarmCheckBox;
        private CheckBox ExternalNTC10KHighAlarmCheckBox;
        private CheckBox ExternalNTC10KLowWarningCheckBox;
        private CheckBox ExternalNTC10KHighWarningCheckBox;
        private TextBox ExternalNTC10KHighWarningTextBox;
        private TextBox ExternalNTC10KLowWarningTextBox;
        private TextBox ExternalNTC10KHighAlarmTextBox;
        private TextBox ExternalNTC10KLowAlarmTextBox;
        private CheckBox ExternalNTC10KCheckBox;
        private CheckBox ExternalCurrentCheckBox;
        private Label ExternalCurrentLabel;
        private CheckBox ExternalCurrentLowAlarmCheckBox;
        private CheckBox ExternalCurrentHighAlarmCheckBox;
        private CheckBox ExternalCurrentLowWarningCheckBox;
        private CheckBox ExternalCurrentHighWarningCheckBox;
        private TextBox ExternalCurrentHighWarningTextBox;
        private TextBox ExternalCurrentLowWarningTextBox;
        private TextBox ExternalCurrentHighAlarmTextBox;
        private TextBox ExternalCurrentLowAlarmTextBox;
        private TextBox ExternalCurrentNameTextBox;
        private ComboBox ExternalCurrentComboBox;
        private CheckBox CyclicCheckBox;
        private CheckBox AntiTamperModeCheckBox;
        private Label TransmissionsIntervalLabel;
        private TabPage GSMSettings;
        private TextBox GSMPortTextBox;
        private Label GSMPortLabel;
        private TextBox DNSTextBox;
        private Label DNSLabel;
        private GroupBox AlarmSettingsGroup;
        private CheckBox SendSMSOnAlarmCheckBox;
        private GroupBox ConnectivitySettingsGroup;
        private Button AddContactsButton;
        private FlowLayoutPanel ContactInfoFlowLayout;
        private Label label5;
        public List<ContactInformation> GSMContactInfoList
        {
            get
            {
                // Builds a new list on every read, in the order the controls sit in the flow
                // layout, so edits to the returned list do not change the form. The foreach casts
                // each child to ContactControl, so any other control type in ContactInfoFlowLayout
                // would throw InvalidCastException.
                List<ContactInformation> GSMContactInfoList = new List<ContactInformation>();
                foreach (ContactControl Contact in ContactInfoFlowLayout.Controls)
                {
                    GSMContactInfoList.Add(Contact.ContactInfo);
                }
                return GSMContactInfoList;
            }
        }
        public uint GSMPort
        {
            get
            {
                // An empty or missing box reads as port 0 rather than raising an error.
                if (GSMPortTextBox == null || GSMPortTextBox.Text == "")
                {
                    return 0;
                }
                // Text that uint.Parse rejects, such as "abc", "-5" or a value above 4294967295,
                // is swallowed and also yields 0, so callers cannot tell a bad entry from an empty
                // one.
                uint Result = 0;
                try
                {
                    Result = uint.Parse(GSMPortTextBox.Text);
                }
                catch (Exception)
                {
                }
                return Result;
            }
            set
            {
                GSMPortTextBox.Text = value.ToString();
            }
        }
        public string GSMDNSAddress

        {
            get
            {
                if (GSMPortTextBox == null)
                {
                    return "";
                }
                // Returns the DNS box text exactly as typed; no format check is made here.
                return DNSTextBox.Text;
            }
            set
            {
                DNSTextBox.Text = value;
            }
        }

        /// <summary>
        /// Starts at 1, so it never holds zero before it is first assigned.
        /// </summary>
        private byte LastNumberOfSamplesBetweenTransmissions = 1;
        /// <summary>
        /// Captured once when the form is created, so later culture changes on the thread do not
        /// affect it.
        /// </summary>
        private string DecimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        public SetupForm(DataNetDevice DataNetDeviceInfo, DeviceList<DataNetDevice> DataNetDeviceInfoList)
        {
            ShowInTaskbar = false;
            // The six entries are created before InitializeComponent so CommandList is never
            // shorter than the fixed indices 0 to 5 used by the other methods.
            CommandList = new List<CommandParameters>();
            CommandList.Add(new CommandParameters());
            CommandList.Add(new CommandParameters());
            CommandList.Add(new CommandParameters());
            CommandList.Add(new CommandParameters());
            CommandList.Add(new CommandParameters());
            CommandList.Add(new CommandParameters());
            this.DataNetDeviceInfo = DataNetDeviceInfo;
            this.DataNetDeviceInfoList = DataNetDeviceInfoList;
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            Icon = SettingsFile.BaseSettings.GetIcon();
            // Without a device list there are no grid rows to pair with devices, so the tab that
            // shows them is removed.
            if (DataNetDeviceInfoList == null)
            {
                SetupTabControl.TabPages.Remove(DeviceListPage);
            }
            // Only a DaqLink device without GSM gets the transmissions label retitled with message
            // MSG850; every other device hides the extra interval label.
            if (DataNetDeviceInfo.IsDaqLink && !DataNetDeviceInfo.GSMSupported)
            {
                TimeBetweenTransmissionsLabel.Text = SettingsFile.BaseSettings.GetString("MSG850");
            }
            else
            {
                TransmissionsIntervalLabel.Visible = false;
            }
            // On DaqLink devices the cyclic check box is shown at the reception label's old
            // position, so the hidden label leaves no gap. Anti-tamper mode is offered only when
            // GSM is not supported.
            if (DataNetDeviceInfo.IsDaqLink)
            {
                ReceptionLabel.Visible = false;
                AntiTamperModeCheckBox.Visible = !DataNetDeviceInfo.GSMSupported;
                CyclicCheckBox.Visible = true;
                CyclicCheckBox.Location = ReceptionLabel.Location;
            }
            // Moving the tab control down 50 pixels and cutting its height by the same amount
            // keeps its bottom edge in place while freeing room at the top of the form.
            SetupTabControl.Top = 50;
            SetupTabControl.Height -= 50;
            // Runs last so the shared custom styling applies to the layout as finally arranged
            // above.
            ApplyCustomForm(this);
        }

        /// <summary>
        /// Returns null when the device is not in DataNetDeviceInfoList or has no matching grid
        /// row; callers must check for null before use.
        /// </summary>
        public List<CommandParameters> GetCommandListCopy(DataNetDevice CurtrentDataNetDeviceInfo)
        {
            // Matches by reference through ==, so an equal but separate DataNetDevice instance
            // gives -1 and the method returns null.
            int Index = DataNetDeviceInfoList.FindIndex(DeviceInfo => DeviceInfo == CurtrentDataNetDeviceInfo);
            if (Index < 0 || Index >= DeviceGridView.Rows.Count)
            {
                return null;
            }
            // Column 1 of the row with the same index as the device holds its comment; the row
            // order must follow the device list for this to pick the right text.
            string CommentText = (string)DeviceGridView.Rows[Index].Cells[1].Value;
            // Each entry is built with the CommandParameters constructor from the stored entry, so
            // the fields GetAdjustedCommand sets go onto the new objects and not onto the
            // CommandList entries. A DNL804 or DNL808 yields one command; any other type yields
            // four.
            List<CommandParameters> CommandListCopy = new List<CommandParameters>();
            if (CurtrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
            {
                CommandListCopy.Add(GetAdjustedCommand(CurtrentDataNetDeviceInfo, new CommandParameters(CommandList[5]), CommentText));
            }
            else if (CurtrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
            {
                CommandListCopy.Add(GetAdjustedCommand(CurtrentDataNetDeviceInfo, new CommandParameters(CommandList[4]), CommentText));//The fifth position is the setup page for the DNL808.
            }
            else
            {
                for (byte i = 0; i < 4; i++) //The first 4 positions are the setup pages for the DNL910, DNL920
                {
                    CommandListCopy.Add(GetAdjustedCommand(CurtrentDataNetDeviceInfo, new CommandParameters(CommandList[i]), CommentText));
                }
            }
            return CommandListCopy;
        }

        /// <summary>
        /// Builds one setup object from CommandList for the given device. Logger settings come from
        /// entry 4 (DNL808), entry 5 (DNL804) or entry 0 (others). Sensor settings come from entry
        /// 5 for the DNL804 and from entries 0 to 3 for the others; the DNL808 gets none.
        /// </summary>
        public SetupCommandParameters GetSetupCommandParameters(DataNetDevice CurrentDataNetDeviceInfo)
        {
            SetupCommandParameters NewSetup = new SetupCommandParameters(CurrentDataNetDeviceInfo);
            if (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
            {
                NewSetup.UpdateLoggerParameters(CommandList[4]);
            }
            else if (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
            {
                NewSetup.UpdateLoggerParameters(CommandList[5]);
                NewSetup.UpdateSensorParameters(CommandList[5]);
            }
            else
            {
                NewSetup.UpdateLoggerParameters(CommandList[0]);
                for (byte i = 0; i < 4; i++)
                {
                    NewSetup.UpdateSensorParameters(CommandList[i]);
                }
            }
            // A non-empty device list means the device is already known, so its existing sensor
            // names and grid comment are carried over; otherwise only production mode adds
            // anything.
            if (DataNetDeviceInfoList != null && DataNetDeviceInfoList.Count > 0)
            {
                if (CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 ||
                    CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
                    CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA ||
                    CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
                    CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910 ||
                    CurrentDataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
                {
                    for (byte i = 0; i < 4; i++)
                    {
                        // Device sensor slots are offset by two from the setup array, so setup
                        // sensor 0 pairs with SensorInfoList[2] and setup sensor 3 with
                        // SensorInfoList[5]. The device's name and unit are kept only when that
                        // sensor exists and its type is unchanged; a changed type keeps the new
                        // setup's values.
                        if ((CurrentDataNetDeviceInfo.SensorInfoList[i + 2].SensorExists &&
                            CurrentDataNetDeviceInfo.SensorInfoList[i + 2].SensorType == NewSetup.SensorInfoArray[i].SensorType))
                        {
                            NewSetup.SensorInfoArray[i].SensorName = CurrentDataNetDeviceInfo.SensorInfoList[i + 2].SensorName;
                            NewSetup.SensorInfoArray[i].SensorUnit = CurrentDataNetDeviceInfo.SensorInfoList[i + 2].SensorUnit;
                        }
                    }
                }
                // Same reference lookup as in GetCommandListCopy; if there is no matching row the
                // comment is left as the setup object created it.
                int Index = DataNetDeviceInfoList.FindIndex(DeviceInfo => DeviceInfo == CurrentDataNetDeviceInfo);
                if (Index >= 0 && Index < DeviceGridView.Rows.Count)
                {
                    NewSetup.Comment = (string)DeviceGridView.Rows[Index].Cells[1].Value;
                }
            }
            else if
                (SettingsFile.BaseSettings.ProductionMode)
            {
                // In production mode with no device list, the serial number typed on the first
                // page is written into the setup.
                NewSetup.SerialNumber = CommandList[0].SerialNumber;
            }
            // Set at the end so the returned setup always refers to the device passed in.
            NewSetup.DataNetDeviceInfo = CurrentDataNetDeviceInfo;
            return NewSetup;
        }

        /// <summary>
        /// Changes and returns the object passed in, not a copy, so callers pass a newly built
        /// CommandParameters to keep CommandList unchanged.
        /// </summary>
        public CommandParameters GetAdjustedCommand(DataNetDevice CurtrentDataNetDeviceInfo, CommandParameters NewCommandParameters, string DeviceComment)
        {
            NewCommandParameters.DataNetDeviceInfo = CurtrentDataNetDeviceInfo;
            NewCommandParameters.Comment = DeviceComment;
            // Slot 1 of SensorInfoList is treated as the internal humidity sensor; when the device
            // lacks it, humidity is forced off whatever the form's check box showed.
            if (CurtrentDataNetDeviceInfo.SensorInfoList[1].SensorExists == false)
            {
                NewCommandParameters.InternalHumidityState = InternalHumidityStateEnum.InternalHumidityOff;
            }
            return NewCommandParameters;
        }

    }
}
