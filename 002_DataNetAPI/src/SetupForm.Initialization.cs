/*
 * Fills the setup form's controls when it loads, from the device in DataNetDeviceInfo and, when it
 * is set, the device list DataNetDeviceInfoList. The load handler first loads GSM contacts and the
 * header values, then takes one of three paths by device type: a router view, a coordinator view,
 * or a logger view. The logger view fills sensor rows, external inputs, alarm delays and DaqLink
 * flags. With a list, the logger path replaces DataNetDeviceInfo with a chosen device and sets the
 * DNL910Device, DNL920Device, DNL804Device, DNL808Device and DNL810Device fields, which later
 * steps test to show or hide rows. GSM contacts pass through InitializeGSMSettings into
 * UpdateContactList, which builds at most two contact controls.
 */
using System;
using System.Windows.Forms;
using DataNetBase.Forms;
using System.Drawing;
using LoggerStateResources = DataNetBase.LoggerStateResources.LoggerStatesResource;
using DataNetBase.Sensors;
using DataNetBase.Devices;
using DataNetBase.Communication;
using DataNetBase;

namespace DataNetAPI
{
    public partial class SetupForm : CustomForm
    {

        //------------------------------------------------------------------------------

        private void SetupForm_Load(object sender, EventArgs e)
        {
            // This runs before the list scan below can replace DataNetDeviceInfo, so the GSM
            // contacts are looked up by the serial number of the device the form was opened with.
            InitializeGSMSettings();

            if (SettingsFile.BaseSettings.ProductionMode)
            {
                //in production mode we can change the serial number
                SerialNumberTextBox.Enabled = true;
            }

            // The is check ensures the cast in the next line succeeds. A coordinator or substitute
            // receiver shows its network name in the comment box, and every other device shows its
            // own comment.
            if (DataNetDeviceInfo is DataNetReceiverDevice && DataNetDeviceInfo.IsCoordinatorOrSubstituteReceiver())
            {
                CommentTextBox.Text = ((DataNetReceiverDevice)DataNetDeviceInfo).NetworkName;
            }
            else
            {
                CommentTextBox.Text = DataNetDeviceInfo.Comment;
            }

            // Auto-comment locks the comment and unit controls only when AutoCommentIndex points
            // inside the list. For example, with three entries, index 2 locks them and index 3
            // leaves them editable.
            if (SettingsFile.BaseSettings.ProductionMode && SettingsFile.DataNetAPISettings.UseAutoComment)
            {
                if (SettingsFile.DataNetAPISettings.AutoCommentList != null && SettingsFile.DataNetAPISettings.AutoCommentList.Count > 0 && SettingsFile.DataNetAPISettings.AutoCommentList.Count > SettingsFile.DataNetAPISettings.AutoCommentIndex)
                {
                    CommentOnLCDLabel.Enabled = CommentOnLCD.Enabled = CommentTextBox.Enabled = FahrenheitRadioButton.Enabled = CelsiusRadioButton.Enabled = false;
                }
            }

            // Version, battery and serial number are read before the list scan below may replace
            // DataNetDeviceInfo, so these values and the battery image describe the device the
            // form was given.
            VersionTextBox.Text = DataNetDeviceInfo.GetVersionString();
            BatteryLabel.Text = DataNetDeviceInfo.GetBatteryString();
            SerialNumberTextBox.Text = DataNetDeviceInfo.SerialNumber.ToString();

            // The images are read from the shared logger-state resource class while holding
            // GenericDevice.LoggerStatesResourceLock.
            lock (GenericDevice.LoggerStatesResourceLock)
            {
                // Battery ranges are: 200 and above shows the mains image, 0–25 shows L1, 26–50
                // shows L2, 51–75 shows L3 and 76–100 shows L4. For example, 60 picks L3. A value
                // from 101 to 199 matches no branch and leaves the picture box unchanged.
                if (DataNetDeviceInfo.BatteryLevel >= 200)
                {
                    BatteryPictureBox.Image = LoggerStateResources.BatteryLevelAC;
                }
                else if (DataNetDeviceInfo.BatteryLevel < 26)
                {
                    BatteryPictureBox.Image = LoggerStateResources.SetupBatteryL1;
                }
                else if (DataNetDeviceInfo.BatteryLevel < 51)
                {
                    BatteryPictureBox.Image = LoggerStateResources.SetupBatteryL2;
                }
                else if (DataNetDeviceInfo.BatteryLevel < 76)
                {
                    BatteryPictureBox.Image = LoggerStateResources.SetupBatteryL3;
                }
                else if (DataNetDeviceInfo.BatteryLevel < 101)
                {
                    BatteryPictureBox.Image = LoggerStateResources.SetupBatteryL4;
                }
            }

            //if we are configuring one dnl8xx logger via dnramendb then we want to show the first dnl available and not the dnl800 part
            if (DataNetDeviceInfoList != null)
            {
                // The first list entry that is neither DeviceNone nor DNR800 becomes the device
                // the rest of the form describes. If no entry qualifies, DataNetDeviceInfo keeps
                // the device the form was given.
                foreach (DataNetDevice DataNetDeviceInfoElem in DataNetDeviceInfoList)
                {
                    if (DataNetDeviceInfoElem.DeviceType != DeviceTypeEnum.DeviceNone && DataNetDeviceInfoElem.DeviceType != DeviceTypeEnum.DNR800)
                    {
                        DataNetDeviceInfo = DataNetDeviceInfoElem;
                        break;
                    }
                }
            }

            // Item 0 is the MSG435 text and items 1 to 10 are "1" to "10", so an item's index
            // equals the sample count it stands for.
            AveragingComboBox.Items.Add(SettingsFile.BaseSettings.GetString("MSG435"));
            for (byte i = 1; i <= 10; i++)
            {
                AveragingComboBox.Items.Add(i.ToString());
            }

            // The list holds 11 items, so a stored count of 0 to 10 selects its own item, for
            // example 4 selects "4". A count of 11 or more falls back to item 0.
            if (DataNetDeviceInfo.NumberOfSamplesToAverage < AveragingComboBox.Items.Count)
            {
                AveragingComboBox.SelectedIndex = DataNetDeviceInfo.NumberOfSamplesToAverage;
            }
            else
            {
                AveragingComboBox.SelectedIndex = 0;
            }

            ReceptionLabel.Text = DataNetDeviceInfo.GetReceptionQualityString();
            // After the scan above, a DeviceNone or DNR800 device remains here only when no list
            // was given or the list holds nothing else. That case opens the router view with its
            // logger grid.
            if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DeviceNone || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNR800)
            {
                ChangeToRouterMode();

                //Inicializar DataGridView de loggers ligados
                InitializeLoggersList();
            }
            else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.ZigBeeCoordinator)
            {
                ChangeToCoordinatorMode();
            }
            else
            {
                // Everything from here to the end of this branch is the logger view. It runs for
                // every device type other than DeviceNone, DNR800 and ZigBeeCoordinator.
                InitializeTimeBetweenSamples();

                // A count of zero or less is stored as 1 in
                // LastNumberOfSamplesBetweenTransmissions.
                if (DataNetDeviceInfo.NumberOfSamplesBetweenTransmissions > 0)
                {
                    LastNumberOfSamplesBetweenTransmissions = DataNetDeviceInfo.NumberOfSamplesBetweenTransmissions;
                }
                else
                {
                    LastNumberOfSamplesBetweenTransmissions = 1;
                }

                // Both radio buttons are set from the same flag, so exactly one of them starts
                // checked.
                CelsiusRadioButton.Checked = DataNetDeviceInfo.ShowTemperatureInCelsius;
                FahrenheitRadioButton.Checked = !DataNetDeviceInfo.ShowTemperatureInCelsius;
                // Entry 0 of the sensor list fills the internal temperature row. With a device
                // list, this row is filled again below from the chosen temperature device.
                SensorInformation InternalTemperatureSensor = DataNetDeviceInfo.SensorInfoList[0];
                UpdateSensorInfo(InternalTemperatureSensor, InternalTemperatureLabel, TemperatureCheckBox, TemperatureHighAlarmCheckBox, TemperatureHighAlarmTextBox, TemperatureHighWarningCheckBox, TemperatureHighWarningTextBox, TemperatureLowAlarmCheckBox, TemperatureLowAlarmTextBox, TemperatureLowWarningCheckBox, TemperatureLowWarningTextBox);

                if (DataNetDeviceInfoList != null)
                {
                    DataNetDevice DNL920Device_local = null;

                    // Each lookup takes element 0 of the matches for one device family. The code
                    // below treats a null result as meaning the list has no device of that family.
                    DNL910Device = DataNetDeviceInfoList.Find<DataNetDevice>(SearchedDataNetDeviceInfo => SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 || SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA || SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910)[0];
                    // The chained assignment makes the 920-family match the new DataNetDeviceInfo,
                    // as well as DNL920Device and the local humidity source.
                    DataNetDeviceInfo = DNL920Device = DNL920Device_local = DataNetDeviceInfoList.Find<DataNetDevice>(SearchedDataNetDeviceInfo => SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 || SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA || SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)[0];
                    DNL804Device = DataNetDeviceInfoList.Find<DataNetDevice>(SearchedDataNetDeviceInfo => SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)[0];
                    DNL808Device = DataNetDeviceInfoList.Find<DataNetDevice>(SearchedDataNetDeviceInfo => SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)[0];
                    DNL810Device = DataNetDeviceInfoList.Find<DataNetDevice>(SearchedDataNetDeviceInfo => SearchedDataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810)[0];

                    // The primary device is chosen in this order: 920 family, then 910 family,
                    // then DNL810, DNL808 and DNL804. For example, a list with a DNL910 and a
                    // DNL808 makes the DNL910 primary.
                    if (DataNetDeviceInfo == null)
                    {
                        DataNetDeviceInfo = DNL910Device;
                    }
                    if (DataNetDeviceInfo == null)
                    {
                        DataNetDeviceInfo = DNL810Device;
                    }
                    if (DataNetDeviceInfo == null)
                    {
                        DataNetDeviceInfo = DNL808Device;
                    }
                    if (DataNetDeviceInfo == null)
                    {
                        DataNetDeviceInfo = DNL804Device;
                    }

                    // The humidity source is the 920-family device if there is one, otherwise the
                    // DNL810.
                    if (DNL920Device_local == null)
                    {
                        DNL920Device_local = DNL810Device;
                    }

                    // The temperature source uses a different order: 910 family, then 920 family,
                    // then DNL810. For example, with a DNL920 and a DNL910 in the list, the DNL920
                    // is primary and supplies humidity, while the DNL910 supplies temperature.
                    DataNetDevice TemperatureMultiDevice = DNL910Device;

                    if (TemperatureMultiDevice == null)
                    {
                        TemperatureMultiDevice = DNL920Device;
                    }

                    if (TemperatureMultiDevice == null)
                    {
                        TemperatureMultiDevice = DNL810Device;
                    }

                    if (TemperatureMultiDevice != null)
                    {
                        SensorInformation InternalTemperatureSensorMultiLogger = TemperatureMultiDevice.SensorInfoList[0];
                        UpdateSensorInfo(InternalTemperatureSensorMultiLogger, InternalTemperatureLabel, TemperatureCheckBox, TemperatureHighAlarmCheckBox, TemperatureHighAlarmTextBox, TemperatureHighWarningCheckBox, TemperatureHighWarningTextBox, TemperatureLowAlarmCheckBox, TemperatureLowAlarmTextBox, TemperatureLowWarningCheckBox, TemperatureLowWarningTextBox);
                    }

                    if (DNL920Device_local != null)
                    {
                        SensorInformation InternalHumiditySensor = DNL920Device_local.SensorInfoList[1];
                        UpdateSensorInfo(InternalHumiditySensor, InternalHumidityLabel, HumidityCheckBox, HumidityHighAlarmCheckBox, HumidityHighAlarmTextBox, HumidityHighWarningCheckBox, HumidityHighWarningTextBox, HumidityLowAlarmCheckBox, HumidityLowAlarmTextBox, HumidityLowWarningCheckBox, HumidityLowWarningTextBox);
                    }
                    else
                    {
                        // Neither a 920-family device nor a DNL810 was found, so humidity comes
                        // from entry 1 of the primary device's sensor list.
                        SensorInformation InternalHumiditySensor = DataNetDeviceInfo.SensorInfoList[1];
                        UpdateSensorInfo(InternalHumiditySensor, InternalHumidityLabel, HumidityCheckBox, HumidityHighAlarmCheckBox, HumidityHighAlarmTextBox, HumidityHighWarningCheckBox, HumidityHighWarningTextBox, HumidityLowAlarmCheckBox, HumidityLowAlarmTextBox, HumidityLowWarningCheckBox, HumidityLowWarningTextBox);
                    }
                }
                else
                {
                    // Without a list, the single device supplies the humidity row from its sensor
                    // entry 1.
                    SensorInformation InternalHumiditySensor = DataNetDeviceInfo.SensorInfoList[1];
                    UpdateSensorInfo(InternalHumiditySensor, InternalHumidityLabel, HumidityCheckBox, HumidityHighAlarmCheckBox, HumidityHighAlarmTextBox, HumidityHighWarningCheckBox, HumidityHighWarningTextBox, HumidityLowAlarmCheckBox, HumidityLowAlarmTextBox, HumidityLowWarningCheckBox, HumidityLowWarningTextBox);

                    // The single device is stored in its family field so that the presence checks
                    // below give the same results as when a list supplies the devices.
                    if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910)
                    {
                        DNL910Device = DataNetDeviceInfo;
                    }
                    else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
                    {
                        DNL920Device = DataNetDeviceInfo;
                    }
                    else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL810)
                    {
                        DNL810Device = DataNetDeviceInfo;
                    }
                    else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                    {
                        DNL808Device = DataNetDeviceInfo;
                    }
                    else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
                    {
                        DNL804Device = DataNetDeviceInfo;
                    }
                }

                // External inputs are shown only when the primary device is in the 910 or 920
                // family, including the PA and USB variants. Other primary devices hide all four
                // inputs in the else branch.
                if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 ||
                    DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA ||
                    DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920)
                {
                    //Mostra interface com as entradas externas
                    SensorInformation ExternalInput1 = DataNetDeviceInfo.SensorInfoList[2];
                    // Sensor entries 2 to 5 go to slots 0 to 3 of the external input rows,
                    // together with each row's own combo box and name box.
                    UpdateSensorInfo(0, ExternalInput1, External1Label, External1CheckBox, External1ComboBox, External1NameTextBox, External1HighAlarmCheckBox, External1HighAlarmTextBox, External1HighWarningCheckBox, External1HighWarningTextBox, External1LowAlarmCheckBox, External1LowAlarmTextBox, External1LowWarningCheckBox, External1LowWarningTextBox);

                    SensorInformation ExternalInput2 = DataNetDeviceInfo.SensorInfoList[3];
                    UpdateSensorInfo(1, ExternalInput2, External2Label, External2CheckBox, External2ComboBox, External2NameTextBox, External2HighAlarmCheckBox, External2HighAlarmTextBox, External2HighWarningCheckBox, External2HighWarningTextBox, External2LowAlarmCheckBox, External2LowAlarmTextBox, External2LowWarningCheckBox, External2LowWarningTextBox);

                    SensorInformation ExternalInput3 = DataNetDeviceInfo.SensorInfoList[4];
                    UpdateSensorInfo(2, ExternalInput3, External3Label, External3CheckBox, External3ComboBox, External3NameTextBox, External3HighAlarmCheckBox, External3HighAlarmTextBox, External3HighWarningCheckBox, External3HighWarningTextBox, External3LowAlarmCheckBox, External3LowAlarmTextBox, External3LowWarningCheckBox, External3LowWarningTextBox);

                    SensorInformation ExternalInput4 = DataNetDeviceInfo.SensorInfoList[5];
                    UpdateSensorInfo(3, ExternalInput4, External4Label, External4CheckBox, External4ComboBox, External4NameTextBox, External4HighAlarmCheckBox, External4HighAlarmTextBox, External4HighWarningCheckBox, External4HighWarningTextBox, External4LowAlarmCheckBox, External4LowAlarmTextBox, External4LowWarningCheckBox, External4LowWarningTextBox);

                    // The NTC10K row takes entry 2 of the DNL808 sensor list. When the sensor is
                    // present, no label or checkbox is passed and the checkbox is then forced
                    // checked and visible. When it is absent, a null sensor together with the
                    // label hides the row.
                    if (DNL808Device != null)
                    {
                        SensorInformation ExternalInputNTC10K = DNL808Device.SensorInfoList[2];
                        UpdateSensorInfo(ExternalInputNTC10K, null, null, ExternalNTC10KHighAlarmCheckBox, ExternalNTC10KHighAlarmTextBox, ExternalNTC10KHighWarningCheckBox, ExternalNTC10KHighWarningTextBox, ExternalNTC10KLowAlarmCheckBox, ExternalNTC10KLowAlarmTextBox, ExternalNTC10KLowWarningCheckBox, ExternalNTC10KLowWarningTextBox);
                        ExternalNTC10KCheckBox.Checked = ExternalNTC10KCheckBox.Visible = true;
                    }
                    else
                    {
                        UpdateSensorInfo(null, ExternalNTC10KLabel, null, ExternalNTC10KHighAlarmCheckBox, ExternalNTC10KHighAlarmTextBox, ExternalNTC10KHighWarningCheckBox, ExternalNTC10KHighWarningTextBox, ExternalNTC10KLowAlarmCheckBox, ExternalNTC10KLowAlarmTextBox, ExternalNTC10KLowWarningCheckBox, ExternalNTC10KLowWarningTextBox);
                        ExternalNTC10KCheckBox.Checked = ExternalNTC10KCheckBox.Visible = false;
                    }

                    // The current sensor comes from entry 2 of the DNL804 sensor list and uses
                    // slot 0. Its checkbox is checked and shown only when a DNL804 is known.
                    if (DNL804Device != null)
                    {
                        SensorInformation ExternalCurrentSensor = DNL804Device.SensorInfoList[2];
                        UpdateSensorInfo(0, ExternalCurrentSensor, null, ExternalCurrentCheckBox, ExternalCurrentComboBox, ExternalCurrentNameTextBox, ExternalCurrentHighAlarmCheckBox, ExternalCurrentHighAlarmTextBox, ExternalCurrentHighWarningCheckBox, ExternalCurrentHighWarningTextBox, ExternalCurrentLowAlarmCheckBox, ExternalCurrentLowAlarmTextBox, ExternalCurrentLowWarningCheckBox, ExternalCurrentLowWarningTextBox);
                        ExternalCurrentCheckBox.Checked = ExternalCurrentCheckBox.Visible = true;
                    }
                    else
                    {
                        UpdateSensorInfo(0, null, ExternalCurrentLabel, ExternalCurrentCheckBox, ExternalCurrentComboBox, ExternalCurrentNameTextBox, ExternalCurrentHighAlarmCheckBox, ExternalCurrentHighAlarmTextBox, ExternalCurrentHighWarningCheckBox, ExternalCurrentHighWarningTextBox, ExternalCurrentLowAlarmCheckBox, ExternalCurrentLowAlarmTextBox, ExternalCurrentLowWarningCheckBox, ExternalCurrentLowWarningTextBox);
                        ExternalCurrentCheckBox.Checked = ExternalCurrentCheckBox.Visible = false;
                    }
                }
                else
                {
                    //Escondemos interface com as entradas externas
                    UpdateSensorInfo(0, null, External1Label, External1CheckBox, External1ComboBox, External1NameTextBox, External1HighAlarmCheckBox, External1HighAlarmTextBox, External1HighWarningCheckBox, External1HighWarningTextBox, External1LowAlarmCheckBox, External1LowAlarmTextBox, External1LowWarningCheckBox, External1LowWarningTextBox);
                    // Passing a null sensor with each row's controls hides external inputs 2, 3
                    // and 4, in the same way as input 1 above.
                    UpdateSensorInfo(1, null, External2Label, External2CheckBox, External2ComboBox, External2NameTextBox, External2HighAlarmCheckBox, External2HighAlarmTextBox, External2HighWarningCheckBox, External2HighWarningTextBox, External2LowAlarmCheckBox, External2LowAlarmTextBox, External2LowWarningCheckBox, External2LowWarningTextBox);
                    UpdateSensorInfo(2, null, External3Label, External3CheckBox, External3ComboBox, External3NameTextBox, External3HighAlarmCheckBox, External3HighAlarmTextBox, External3HighWarningCheckBox, External3HighWarningTextBox, External3LowAlarmCheckBox, External3LowAlarmTextBox, External3LowWarningCheckBox, External3LowWarningTextBox);
                    UpdateSensorInfo(3, null, External4Label, External4CheckBox, External4ComboBox, External4NameTextBox, External4HighAlarmCheckBox, External4HighAlarmTextBox, External4HighWarningCheckBox, External4HighWarningTextBox, External4LowAlarmCheckBox, External4LowAlarmTextBox, External4LowWarningCheckBox, External4LowWarningTextBox);

                    // The temperature-unit choice and the option to sound the alarm on a warning
                    // are hidden for every primary device outside the 910 and 920 families.
                    TemperatureUnitsLabel.Visible = CelsiusRadioButton.Visible = FahrenheitRadioButton.Visible = false;
                    SoundAlarmOnWarningCheckBox.Visible = false;

                    // The humidity row stays visible only when the primary device is a DNL810.
                    if (DataNetDeviceInfo.DeviceType != DeviceTypeEnum.DNL810)
                    {
                        UpdateSensorInfo(null, InternalHumidityLabel, HumidityCheckBox, HumidityHighAlarmCheckBox, HumidityHighAlarmTextBox, HumidityHighWarningCheckBox, HumidityHighWarningTextBox, HumidityLowAlarmCheckBox, HumidityLowAlarmTextBox, HumidityLowWarningCheckBox, HumidityLowWarningTextBox);
                    }

                    if (DNL808Device != null)
                    {
                        SensorInformation ExternalInputNTC10K = DNL808Device.SensorInfoList[2];
                        UpdateSensorInfo(ExternalInputNTC10K, null, null, ExternalNTC10KHighAlarmCheckBox, ExternalNTC10KHighAlarmTextBox, ExternalNTC10KHighWarningCheckBox, ExternalNTC10KHighWarningTextBox, ExternalNTC10KLowAlarmCheckBox, ExternalNTC10KLowAlarmTextBox, ExternalNTC10KLowWarningCheckBox, ExternalNTC10KLowWarningTextBox);
                        ExternalNTC10KCheckBox.Checked = ExternalNTC10KCheckBox.Visible = true;
                    }
                    else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL808)
                    {
                        // This branch is reached when the primary device is itself a DNL808 but
                        // DNL808Device is unset. It takes entry 2 from the primary device and
                        // passes the NTC10K checkbox to UpdateSensorInfo.
                        UpdateSensorInfo(DataNetDeviceInfo.SensorInfoList[2], null, ExternalNTC10KCheckBox, ExternalNTC10KHighAlarmCheckBox, ExternalNTC10KHighAlarmTextBox, ExternalNTC10KHighWarningCheckBox, ExternalNTC10KHighWarningTextBox, ExternalNTC10KLowAlarmCheckBox, ExternalNTC10KLowAlarmTextBox, ExternalNTC10KLowWarningCheckBox, ExternalNTC10KLowWarningTextBox);
                        ExternalNTC10KCheckBox.Checked = ExternalNTC10KCheckBox.Visible = true;
                    }
                    else
                    {
                        UpdateSensorInfo(null, ExternalNTC10KLabel, null, ExternalNTC10KHighAlarmCheckBox, ExternalNTC10KHighAlarmTextBox, ExternalNTC10KHighWarningCheckBox, ExternalNTC10KHighWarningTextBox, ExternalNTC10KLowAlarmCheckBox, ExternalNTC10KLowAlarmTextBox, ExternalNTC10KLowWarningCheckBox, ExternalNTC10KLowWarningTextBox);
                        ExternalNTC10KCheckBox.Checked = ExternalNTC10KCheckBox.Visible = false;
                    }

                    // This follows the same three cases as the NTC10K row: a known DNL804, a
                    // primary device that is a DNL804, or neither, which hides the current row.
                    if (DNL804Device != null)
                    {
                        SensorInformation ExternalCurrentSensor = DNL804Device.SensorInfoList[2];
                        UpdateSensorInfo(0, ExternalCurrentSensor, null, ExternalCurrentCheckBox, ExternalCurrentComboBox, ExternalCurrentNameTextBox, ExternalCurrentHighAlarmCheckBox, ExternalCurrentHighAlarmTextBox, ExternalCurrentHighWarningCheckBox, ExternalCurrentHighWarningTextBox, ExternalCurrentLowAlarmCheckBox, ExternalCurrentLowAlarmTextBox, ExternalCurrentLowWarningCheckBox, ExternalCurrentLowWarningTextBox);
                        ExternalCurrentCheckBox.Checked = ExternalCurrentCheckBox.Visible = true;
                    }
                    else if (DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804)
                    {
                        UpdateSensorInfo(0, DataNetDeviceInfo.SensorInfoList[2], null, ExternalCurrentCheckBox, ExternalCurrentComboBox, ExternalCurrentNameTextBox, ExternalCurrentHighAlarmCheckBox, ExternalCurrentHighAlarmTextBox, ExternalCurrentHighWarningCheckBox, ExternalCurrentHighWarningTextBox, ExternalCurrentLowAlarmCheckBox, ExternalCurrentLowAlarmTextBox, ExternalCurrentLowWarningCheckBox, ExternalCurrentLowWarningTextBox);
                        ExternalCurrentCheckBox.Checked = ExternalCurrentCheckBox.Visible = true;
                    }
                    else
                    {
                        UpdateSensorInfo(0, null, ExternalCurrentLabel, ExternalCurrentCheckBox, ExternalCurrentComboBox, ExternalCurrentNameTextBox, ExternalCurrentHighAlarmCheckBox, ExternalCurrentHighAlarmTextBox, ExternalCurrentHighWarningCheckBox, ExternalCurrentHighWarningTextBox, ExternalCurrentLowAlarmCheckBox, ExternalCurrentLowAlarmTextBox, ExternalCurrentLowWarningCheckBox, ExternalCurrentLowWarningTextBox);
                        ExternalCurrentCheckBox.Checked = ExternalCurrentCheckBox.Visible = false;
                    }

                    // The internal temperature row is hidden when no 920-family, 910-family or
                    // DNL810 device is known, since only those supply it above.
                    if (DNL920Device == null && DNL910Device == null && DNL810Device == null)
                    {
                        //Se já não existe o sensor de temperatura interno escondemos o sensor na flowlayout
                        UpdateSensorInfo(null, InternalTemperatureLabel, TemperatureCheckBox, TemperatureHighAlarmCheckBox, TemperatureHighAlarmTextBox, TemperatureHighWarningCheckBox, TemperatureHighWarningTextBox, TemperatureLowAlarmCheckBox, TemperatureLowAlarmTextBox, TemperatureLowWarningCheckBox, TemperatureLowWarningTextBox);
                    }
                }

                // The current checkbox is always disabled in the logger view, so its checked state
                // only reports whether a current sensor was found.
                ExternalCurrentCheckBox.Enabled = false;

                // The sensor-type and custom-name headings appear when a 920-family, 910-family or
                // DNL804 device is known, or when the primary device is one of those types.
                SensorTypeLabel.Visible = CustomSensorNameLabel.Visible =
                (DNL920Device != null || DNL910Device != null || DNL804Device != null || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL920PA || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL910PA || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB920 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.USB910 || DataNetDeviceInfo.DeviceType == DeviceTypeEnum.DNL804);

                // This overwrites the value set above with the primary device's raw count, which
                // is then in place before the transmission interval is initialised.
                LastNumberOfSamplesBetweenTransmissions = DataNetDeviceInfo.NumberOfSamplesBetweenTransmissions;

                InitializeTimeBetweenTransmissions();

                // The three delay pickers are each filled from the matching duration on the
                // primary device.
                InitializeDateTimePicker(AlarmDelayDateTimePicker, DataNetDeviceInfo.AlarmDelay);
                InitializeDateTimePicker(PreAlarmDelayDateTimePicker, DataNetDeviceInfo.PreAlarmDelay);
                InitializeDateTimePicker(AlarmDurationDateTimePicker, DataNetDeviceInfo.AlarmDuration);

                // This runs only after all three pickers hold the device's values.
                ValidateAlarmPreAlarmDelay();

                SoundAlarmOnWarningCheckBox.Checked = DataNetDeviceInfo.IndicateAlarmOnPreAlarm;

                if (DataNetDeviceInfo.StatusRun)
                {

                    // The condition amounts to "no list, or fewer than two devices". The MSG433
                    // title suffix is added only when the form edits a single running logger.
                    if (DataNetDeviceInfoList == null || (DataNetDeviceInfoList != null && DataNetDeviceInfoList.Count < 2))
                    {
                        this.Text += " " + SettingsFile.BaseSettings.GetString("MSG433");
                    }

                }

                // The network name is appended to the title after wide padding. It is added only
                // when the list's loggers share a network and the primary device is not a DaqLink.
                if (DataNetDevice.AllLoggersAreFromTheSameNetwork(DataNetDeviceInfoList) && !DataNetDeviceInfo.IsDaqLink)
                {
                    //aqui so' entra quando se vai buscar dois ou mais dnls na rede e pelo menos um esta no modo logger e nao datalink
                    this.Text += "                         " + DataNetDeviceInfo.NetworkNameFullString;
                }

                InitializeLoggersList();

                // For a DaqLink, LoggerMode2 holds flags: the bit with value 2 is cyclic mode and
                // the bit with value 1 is anti-tamper mode. For example, 3 checks both boxes and 2
                // checks only cyclic.
                if (DataNetDeviceInfo.IsDaqLink)
                {
                    CyclicCheckBox.Checked = (DataNetDeviceInfo.LoggerMode2 & 2) > 0;

                    // In CFR mode, anti-tamper is forced on and locked whatever LoggerMode2 holds.
                    if (SettingsFile.BaseSettings.CFRMode)
                    {
                        AntiTamperModeCheckBox.Checked = true;
                        AntiTamperModeCheckBox.Enabled = false;
                    }
                    else
                    {
                        AntiTamperModeCheckBox.Checked = (DataNetDeviceInfo.LoggerMode2 & 1) > 0;
                        AntiTamperModeCheckBox.Enabled = true;
                    }
                }
            }

            // This check applies in all three views and uses DataNetDeviceInfo as it stands after
            // every replacement above. The final primary device therefore decides whether the GSM
            // tab is kept.
            if (!DataNetDeviceInfo.GSMSupported)
            {
                SetupTabControl.TabPages.RemoveByKey("GSMSettings");
            }
        }

        //------------------------------------------------------------------------------
        /// <summary>
        /// Fills the GSM contact list from the settings of the TCP to COM device that matches this logger's serial number.
        /// </summary>
        private void InitializeGSMSettings()
        {

            // With no TCP-to-COM device list configured, the contact area is left as the designer
            // built it.
            if (SettingsFile.BaseSettings.TCPToComDeviceList == null)
            {
                return;
            }

            // The lookup uses the logger's serial number. If no device matches, the contact list
            // is not touched.
            TCPToComDevice localTCPToComDevice = SettingsFile.BaseSettings.TCPToComDeviceList.GetTCPToComDeviceIfExists(DataNetDeviceInfo.SerialNumber);
            if (localTCPToComDevice != null)
            {
                // The form shows at most two GSM contacts, and UpdateContactList enforces this
                // limit.
                int MaxNumberOfContacts = 2;
                // The contacts are copied into an array before the flow layout is rebuilt from
                // them.
                BaseContactInformation[] AuxContIn = localTCPToComDevice.GSMContactInfoList.ToArray();
                UpdateContactList(AuxContIn, MaxNumberOfContacts);
            }
        }

        /// <summary>
        /// Rebuilds the contact controls from Contacts in order, adding at most MaxContacts of them
        /// and warning once when more are given.
        /// </summary>
        private void UpdateContactList(BaseContactInformation[] Contacts, int MaxContacts)
        {
            // Clearing first means a repeated call replaces the shown contacts instead of adding
            // duplicates.
            ContactInfoFlowLayout.Controls.Clear();
            // The foreach casts each element to ContactInformation, so an element of another
            // BaseContactInformation type throws InvalidCastException.
            foreach (ContactInformation ContactInfoElem in Contacts)
            {
                // The count of controls already added enforces the limit. For example, with three
                // contacts and a limit of 2, the first two are added and the third triggers the
                // message.
                if (ContactInfoFlowLayout.Controls.Count < MaxContacts)
                {
                    var SendSMSControlElem = new Controls.ContactControl(ContactInfoElem);
                    // Each control gets the form's RemoveContactControl handler, so a contact can
                    // be removed from the layout through its own control.
                    SendSMSControlElem.RemoveContactControl = new Controls.RemoveContactControlDelegate(RemoveContactControl);
                    ContactInfoFlowLayout.Controls.Add(SendSMSControlElem);
                }
                else
                {
                    // The message puts the limit between the MSG1368 and MSG1369 texts. The loop
                    // then stops, so the message appears once and later contacts are dropped.
                    MessageBox.Show(SettingsFile.BaseSettings.GetString("MSG1368") + MaxContacts.ToString() + SettingsFile.BaseSettings.GetString("MSG1369"));
                    break;
                }
            }
        }
    }
}
