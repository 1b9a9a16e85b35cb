/*
 * A settings page that shows one SensorControl per sensor the device has, inside a flow layout
 * panel, and edits the device's alarm delay through a time picker. Initialize must run first: it
 * stores deviceInfo, creates the controls and loads the current alarm and external-sensor state.
 * AddSensor calls RegisterForUnitChange for each new control, so that delegate has to be assigned
 * before Initialize. The property wrappers find controls by name, using SensorIndexEnum strings.
 * On each selection, OnSensorSelected keeps the rules between sensors: humidity turns temperature
 * on, and dew point is allowed only while both are checked. ValidateContent checks the alarm delay
 * and each control, and requires at least one checked sensor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;
using DataNetBase.Sensors;
using SysInfo;
using AuxiliaryLibrary;
using MicroLabAPI.OpCodes;
using System.Linq;

namespace MicroLabAPI.Forms.Common.Setup
{
    public class ValvovikStyleSensors : GenericSetupPage, ISetupControl
    {
        #region [DELEGATES]

        /// <summary>
        /// Called, if set, at the start of every OnSensorSelected, before the humidity and
        /// dew-point rules run.
        /// </summary>
        public UpdateLoggingTimeDelegate UpdateLoggingTime;
        /// <summary>
        /// Called with each SensorControl that AddSensor creates, before the control is added to
        /// the panel.
        /// </summary>
        public RegisterForUnitChangeDelegate RegisterForUnitChange;

        #endregion

        #region [PROPERTIES]

        /// <summary>
        /// While true, CheckHumiditySensor does not force temperature on. Setup sets it to true and
        /// clears it again when the chosen sensor is humidity.
        /// </summary>
        protected bool SingleSensorMode { get; set; }
        /// <summary>
        /// Builds a new array on every access by casting each panel child, so the panel must hold
        /// only SensorControl instances or Cast throws.
        /// </summary>
        protected SensorControl[] SensorControls
        {
            get
            {
                return SensorFlowLayoutPanel.Controls.Cast<SensorControl>().ToArray();
            }
        }
        protected Control.ControlCollection PageControls
        {
            get
            {
                return SensorFlowLayoutPanel.Controls;
            }
        }

        /// <summary>
        /// The delay is stored as the picker's time of day in seconds, for example 00:01:30 gives
        /// 90. Convert.ToUInt16 throws OverflowException above 65535, for example at 18:12:16,
        /// which is 65536 seconds. ValidateContent catches this case.
        /// </summary>
        public ushort AlarmDelay
        {
            get
            {
                return Convert.ToUInt16(AlarmDelayTimeBox.Value.TimeOfDay.TotalSeconds);
            }
            protected set
            {
                // Resetting to midnight first makes AddSeconds start from zero seconds instead of
                // adding to the previous value.
                AlarmDelayTimeBox.Value = new DateTime(2000, 01, 01, 0, 0, 0);
                AlarmDelayTimeBox.Value = AlarmDelayTimeBox.Value.AddSeconds(value);
            }
        }

        /// <summary>
        /// Forwards to the control named EXTERNAL_SENSOR. When there is no such control, the getter
        /// returns NONE_SELECTED and the setter does nothing. The external and dew-point properties
        /// below follow the same null-guarded pattern.
        /// </summary>
        public ExternalSensorTypeEnum ExternalSensorType
        {
            get
            {
                return GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null ? GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).SelectedSensorType : ExternalSensorTypeEnum.NONE_SELECTED;
            }
            set
            {
                if (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).SelectedSensorType = value;
            }
        }

        /// <summary>
        /// Returns null when the device has no external sensor control, so callers such as
        /// GetExternalSensorAlarm must have one.
        /// </summary>
        public SystemSensorInformation ExternalSensor
        {
            get
            {
                return (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).SelectedSensor : null;
            }
            set
            {
                if (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).SelectedSensor = value;
            }
        }

        protected string ExternalSensorUnit
        {
            get
            {
                return (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).Units : "";
            }
            set
            {
                if (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).Units = value;
            }
        }
        protected bool ExternalSensorActive
        {
            get
            {

                return (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).Checked : false;
            }
            set
            {
                if (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).Checked = value;
            }
        }
        protected bool ExternalSensorAlarmActive
        {
            get
            {

                return (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).AlarmActivated : false;
            }
            set
            {
                if (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).AlarmActivated = value;
            }
        }
        protected string ExternalSensorLowAlarm
        {
            get
            {
                return (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).LowAlarm : "";
            }
            set
            {
                if (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).LowAlarm = value;
            }
        }
        protected string ExternalSensorHighAlarm
        {
            get
            {
                return (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).HighAlarm : "";
            }
            set
            {
                if (GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).HighAlarm = value;
            }
        }
        /// <summary>
        /// These dew-point wrappers act on the control named DEW_POINT_SENSOR, which
        /// CheckDewPointSensor unchecks whenever temperature or humidity is off.
        /// </summary>
        protected bool DewPointActive
        {
            get
            {
                return (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).Checked : false;
            }
            set
            {
                if (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).Checked = value;
            }
        }
        protected bool DewPointAlarmActive
        {
            get
            {
                return (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).AlarmActivated : false;
            }
            set
            {
                if (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).AlarmActivated = value;
            }
        }
        protected string DewPointLowAlarm
        {
            get
            {
                return (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).LowAlarm : "";
            }
            set
            {
                if (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).LowAlarm = value;
            }
        }
        protected string DewPointHighAlarm
        {
            get
            {
                return (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null) ? GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).HighAlarm : "";
            }
            set
            {
                if (GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()) != null)
                    GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString()).HighAlarm = value;
            }
        }
        /// <summary>
        /// Unlike the external and dew-point wrappers, the humidity and temperature wrappers are
        /// not null-guarded. GetSensor returns null for a missing control, so use them only on
        /// devices that have these sensors.
        /// </summary>
        protected bool HumiditySensorActive
        {
            get
            {

                return GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).Checked;
            }
            set
            {
                GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).Checked = value;
            }
        }
        protected bool HumiditySensorAlarmActive
        {
            get
            {

                return GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).AlarmActivated;
            }
            set
            {
                GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).AlarmActivated = value;
            }
        }
        protected string HumiditySensorLowAlarm
        {
            get
            {
                return GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).LowAlarm;
            }
            set
            {
                GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).LowAlarm = value;
            }
        }
        protected string HumiditySensorHighAlarm
        {
            get
            {
                return GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).HighAlarm;
            }
            set
            {
                GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString()).HighAlarm = value;
            }
        }

        /// <summary>
        /// Same unguarded pattern as the humidity wrappers, acting on the control named
        /// TEMPERATURE_SENSOR.
        /// </summary>
        protected bool TemperatureSensorActive
        {
            get
            {

                return GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).Checked;
            }
            set
            {
                GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).Checked = value;
            }
        }
        protected bool TemperatureSensorAlarmActive
        {
            get
            {

                return GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).AlarmActivated;
            }
            set
            {
                GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).AlarmActivated = value;
            }
        }
        protected string TemperatureSensorLowAlarm
        {
            get
            {
                return GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).LowAlarm;
            }
            set
            {
                GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).LowAlarm = value;
            }
        }
        protected string TemperatureSensorHighAlarm
        {
            get
            {
                return GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).HighAlarm;
            }
            set
            {
                GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()).HighAlarm = value;
            }
        }

        #endregion

        #region [CONSTRUCTOR]

        /// <summary>
        /// The picker starts at midnight, so AlarmDelay reads 0 until Initialize loads the device's
        /// value.
        /// </summary>
        public ValvovikStyleSensors()
        {
            InitializeComponent();
            SingleSensorMode = false;
            Image = null;
            Text = SettingsFile.BaseSettings.GetString("MSG1352");
            AlarmDelayTimeBox.Value = new DateTime(2000, 01, 01, 0, 0, 0);
        }

        #endregion

        #region [PUBLIC METHODS]

        /// <summary>
        /// Counts checked controls but leaves out a checked dew-point control. For example, with
        /// temperature, humidity and dew point checked, the count is 3 - 1 = 2.
        /// </summary>
        public virtual int GetNumberOfActiveSensors()
        {
            var n = 0;
            foreach (SensorControl sensor in SensorFlowLayoutPanel.Controls)
            {
                if (sensor.Checked)
                    n++;
            }
            try
            {
                if (DewPointActive)
                    n--;
            }
            catch (Exception)
            {

            }
            return n;
        }

        protected void AddSensor(SensorInformation SensorInfo, bool ShowSensorComboBox)
        {
            AddSensor(SensorInfo, ShowSensorComboBox, true);
        }

        /// <summary>
        /// The Fahrenheit flag passed to the control is the inverse of the device's
        /// ShowTemperatureInCelsius. deviceInfo must already be set, which Initialize does before
        /// adding any control.
        /// </summary>
        protected void AddSensor(SensorInformation SensorInfo, bool ShowSensorComboBox, bool ComboBoxSelectable)
        {
            SensorControl sensor = new SensorControl(this.deviceInfo, SensorInfo, new OnSensorSelectedDelegate(OnSensorSelected),
                                                     new ShowSensorTabDelegate(ShowSensorTab), !this.deviceInfo.ShowTemperatureInCelsius, ShowSensorComboBox,
                                                     ComboBoxSelectable, new UpdateSensorCheckBoxDelegate(UpdateSensorCheckBoxState));
            RegisterForUnitChange(sensor);
            SensorFlowLayoutPanel.Controls.Add(sensor);
            // Rerun after every addition so the checkbox-enable rule also covers the new control.
            UpdateSensorCheckBoxState();
        }

        /// <summary>
        /// Only checked controls are updated. If exactly one is checked (for example temperature
        /// alone), it gets EnableCheckBox(false). With two or more checked, each checked control
        /// gets true. Unchecked controls are left as they are.
        /// </summary>
        protected virtual void UpdateSensorCheckBoxState()
        {
            bool FlagMultipleSensors = SensorControls.Where(sensorControl => sensorControl.Checked).Count() > 1;
            foreach (SensorControl sensorControl in SensorControls)
            {
                if (sensorControl.Checked)
                    sensorControl.EnableCheckBox(FlagMultipleSensors);
            }
        }

        /// <summary>
        /// Passed to each SensorControl as a callback, and also used by ValidateContent to bring
        /// this page forward before showing a message.
        /// </summary>
        protected void ShowSensorTab()
        {
            SetupView.Show(this);
        }

        protected void AddSensorType(string ParentName, SensorInformation sensor)
        {
            AddSensorType(ParentName, sensor, false);
        }

        /// <summary>
        /// If no control has the given name, the sensor type is silently dropped.
        /// </summary>
        protected void AddSensorType(string ParentName, SensorInformation sensor, bool selected)
        {
            if (PageControls.ContainsKey(ParentName))
            {
                ((SensorControl)SensorFlowLayoutPanel.Controls[ParentName]).AddSensorType(sensor, selected);
            }
        }

        /// <summary>
        /// Linear search by control Name that returns the first match, or null when none matches.
        /// Any exception raised during the search, such as a failed cast, is replaced by a plain
        /// Exception carrying the name.
        /// </summary>
        public SensorControl GetSensor(string Name)
        {
            try
            {
                SensorControl[] sensors = PageControls
                      .Cast<SensorControl>()
                      .Where(ctrl => ctrl.Name == Name)
                      .ToArray();
                return sensors.Count() > 0 ? sensors[0] : null;
            }
            catch (Exception)
            {
                throw new Exception("Sensor " + Name + " was not found");
            }
        }

        #endregion

        #region [SENSORS SELECTIONS]

        /// <summary>
        /// Order matters: CheckHumiditySensor may check temperature, and CheckDewPointSensor then
        /// reads that updated state to decide whether dew point is allowed.
        /// </summary>
        public void OnSensorSelected(SensorControl Sensor)
        {
            if (UpdateLoggingTime != null)
                UpdateLoggingTime();
            CheckHumiditySensor();
            CheckDewPointSensor();
        }

        /// <summary>
        /// Outside single-sensor mode, a checked humidity control forces the temperature control
        /// on, if both exist. Unchecking humidity does not uncheck temperature.
        /// </summary>
        void CheckHumiditySensor()
        {
            if (!SingleSensorMode)
            {
                if (PageControls.ContainsKey(SensorIndexEnum.HUMIDITY_SENSOR.ToString()))
                {
                    if (((SensorControl)PageControls[SensorIndexEnum.HUMIDITY_SENSOR.ToString()]).Checked)
                    {
                        if (PageControls.ContainsKey(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()))
                        {
                            ((SensorControl)PageControls[SensorIndexEnum.TEMPERATURE_SENSOR.ToString()]).Checked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dew point is enabled only when temperature and humidity both exist and are checked. For
        /// example, with humidity unchecked, Enabled becomes false and dew point is unchecked too.
        /// </summary>
        void CheckDewPointSensor()
        {
            if (PageControls.ContainsKey(SensorIndexEnum.DEW_POINT_SENSOR.ToString()))
            {
                Control control = PageControls[SensorIndexEnum.DEW_POINT_SENSOR.ToString()];
                control.Enabled = (PageControls.ContainsKey(SensorIndexEnum.TEMPERATURE_SENSOR.ToString()) && PageControls.ContainsKey(SensorIndexEnum.HUMIDITY_SENSOR.ToString()) && ((SensorControl)PageControls[SensorIndexEnum.TEMPERATURE_SENSOR.ToString()]).Checked) ? ((SensorControl)PageControls[SensorIndexEnum.HUMIDITY_SENSOR.ToString()]).Checked : false;
                if (!PageControls[SensorIndexEnum.DEW_POINT_SENSOR.ToString()].Enabled)
                    ((SensorControl)SensorFlowLayoutPanel.Controls[SensorIndexEnum.DEW_POINT_SENSOR.ToString()]).Checked = false;
            }
        }

        #endregion
        #region [ALARMS]

        /// <summary>
        /// Leaves only the sensor matching SensorInfo checked. Controls with a type combo box match
        /// by SensorType and also select that sensor in the combo. Other controls match by Name. A
        /// humidity match clears SingleSensorMode so the humidity-to-temperature rule applies
        /// again.
        /// </summary>
        public void Setup(SensorInformation SensorInfo)
        {
            SingleSensorMode = true;
            for (int i = 0; i < SensorControls.Length; i++)
            {
                if (SensorControls[i].ShowSensorComboBox)
                {
                    if (SensorControls[i].SensorInfo.SensorType == SensorInfo.SensorType)
                    {
                        SensorControls[i].Select(SensorInfo);
                        SensorControls[i].Checked = true;
                    }
                    else
                    {
                        SensorControls[i].Checked = false;
                    }
                }
                else
                {
                    if (SensorControls[i].SensorInfo.Name != SensorInfo.Name)
                    {
                        SensorControls[i].Checked = false;
                    }
                    else
                    {
                        if (SensorInfo.IsHumidity)
                            SingleSensorMode = false;
                        SensorControls[i].Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called by Initialize only after all sensor types have been added to each control.
        /// </summary>
        protected void InitializeSensorTypeSelection()
        {
            foreach (SensorControl sensor in SensorFlowLayoutPanel.Controls)
            {
                sensor.InitializeSensorTypeSelection();
            }
        }

        /// <summary>
        /// Gain and offset of the current sensor are recalculated before comparing. Each defined
        /// sensor that the device accepts as an external type is added, and it is marked selected
        /// when it has the same user-defined type as the current one.
        /// </summary>
        protected void AddUserDefinedSensors(string ParentControlName, SensorInformation currentSensor)
        {
            currentSensor.CalculateGainOffset(deviceInfo.SupportsYuvalV2);
            for (int i = 0; i < SettingsFile.BaseSettings.DefinedSensorList.Count; i++)
            {
                if (deviceInfo.LegitExternalSensorType(SettingsFile.BaseSettings.DefinedSensorList[i].SensorType))
                {
                    bool selected = currentSensor.SameUserDefinedSensorType(SettingsFile.BaseSettings.DefinedSensorList[i]);
                    AddSensorType(ParentControlName, SettingsFile.BaseSettings.DefinedSensorList[i], selected);
                }
            }
        }

        #endregion

        #region [PROTECTED METHODS]

        /// <summary>
        /// Strips square brackets from the external control's unit text, so "[mA]" becomes "mA".
        /// Throws InvalidOperationException when the page has no external sensor control.
        /// </summary>
        public String ExternalSensorTypeUnit
        {
            get
            {

                if (SensorFlowLayoutPanel.Controls.ContainsKey(SensorIndexEnum.EXTERNAL_SENSOR.ToString()))
                {
                    String s = null;
                    try
                    {
                        s = GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()).Units;
                        s = s.Replace("[", "");
                        s = s.Replace("]", "");
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    return s;
                }
                else
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Builds the alarm from the external control's state. The Fahrenheit flag comes from the
        /// first control in the panel, so at least one control and a selected external sensor are
        /// required. Low and High use the explicit string-to-IntegerFraction conversion.
        /// </summary>
        public Alarm GetExternalSensorAlarm(ExternalSensorTypeEnum ExternalSensorType)
        {
            return new Alarm
            {
                TemperatureSensor = ExternalSensor.IsTemperatureSensor(),
                Active = ExternalSensorAlarmActive,
                Fahrenheit = SensorControls[0].Fahrenheit,
                Low = (AuxiliaryLibrary.MathLib.IntegerFraction)(ExternalSensorLowAlarm),
                High = (AuxiliaryLibrary.MathLib.IntegerFraction)(ExternalSensorHighAlarm)
            };
        }

        /// <summary>
        /// Walks at most the first six entries of SensorInfoList. The list position cast to
        /// SensorIndexEnum gives the parent name used by AddSensorType, so types attach only when a
        /// control's Name equals that enum name.
        /// </summary>
        public override void Initialize(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            for (int index = 0; index < 6; index++)
            {
                if (index >= deviceInfo.SensorInfoList.Count)
                    break;
                SensorInformation SensorInfo = deviceInfo.SensorInfoList[index];
                if (SensorInfo.SensorExists)
                {
                    // Only external sensors get a sensor-type combo box, and only those receive
                    // type entries below.
                    bool ShowSensorComboBox = SensorInfo.IsExternal;

                    AddSensor(SensorInfo, ShowSensorComboBox, true);

                    if (ShowSensorComboBox)
                    {
                        // An active built-in sensor is added as a type first, so it appears ahead
                        // of the static list.
                        if (SensorInfo.ActiveSensor && !SensorInfo.UserDefinedSensor)
                        {
                            AddSensorType(((SensorIndexEnum)index).ToString(), SensorInfo);
                        }
                        List<SensorInformation> AllSensors = new List<SensorInformation>();
                        AllSensors.AddRange(deviceInfo.GetStaticSensors());

                        foreach (SensorInformation Sensor in AllSensors)
                        {
                            // When the device allows external selection, every static sensor is
                            // offered. Otherwise only static sensors of the same type as a
                            // user-defined current sensor are offered.
                            if (deviceInfo.ExternalSensorSelectable || (SensorInfo.UserDefinedSensor && Sensor.SensorType == SensorInfo.SensorType))
                                AddSensorType(((SensorIndexEnum)index).ToString(), Sensor);
                        }

                        AddUserDefinedSensors(((SensorIndexEnum)index).ToString(), SensorInfo);
                    }
                }
            }


            // Runs after every control has its full type list, so the selection sees all entries.
            this.InitializeSensorTypeSelection();
            this.AlarmDelay = deviceInfo.OpCodes.Status.AlarmDelay;
            // Any failure while reading the external state is swallowed, leaving the external
            // control with its initial selection.
            try
            {
                this.ExternalSensorActive = deviceInfo.OpCodes.Status.ExternalSensorActive;

                // A user-defined sensor is restored from the full sensor information in Status2.
                // Otherwise only the type value from Status is applied.
                if (deviceInfo.OpCodes.Status.UserDefined)
                {
                    this.ExternalSensor = deviceInfo.OpCodes.Status2.ExternalSensorInfo;
                }
                else
                {
                    this.ExternalSensorType = deviceInfo.OpCodes.Status.ExternalSensorType;
                }
            }
            catch (Exception)
            {

            }

         
        }

        /// <summary>
        /// Checks in order: first the alarm-delay range, then each control's own validation (the
        /// first failure returns false), then that at least one control is checked.
        /// </summary>
        public bool ValidateContent()
        {
            bool FlagValid = false;

            try
            {
                ushort x = AlarmDelay;
            }
            catch
            {
                // new DateTime() is midnight, so 65534 seconds gives a time of day of 18:12:14.
                // That value is shown with the message when AlarmDelay does not fit a ushort.
                DateTime dt = new DateTime().AddSeconds(65534);
                SetupView.Show(this);
                ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1796") + dt.TimeOfDay.ToString(), this, 3000);
                return false;
            }

            foreach (SensorControl sensorControl in SensorControls)
            {
                if (!sensorControl.ValidateContent())
                {
                    return false;
                }
                if (sensorControl.Checked)
                {
                    FlagValid = true;
                }
            }


            // Reached only when every control validated but none is checked. The page is brought
            // forward before the message is shown.
            if (!FlagValid)
            {
                SetupView.Show(this);
                ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1387"), this, 3000);
            }

            return FlagValid;
        }

        #endregion
        /// <summary>
        /// Holds the alarm delay as a time of day that AlarmDelay converts to and from seconds.
        /// </summary>
        private DateTimePicker AlarmDelayTimeBox;
        protected Label IntervalUnitLabel;
        protected Label label5;
        private GroupBox SensorGroupBox;
        /// <summary>
        /// Contains only SensorControl children, named so GetSensor and the ContainsKey checks can
        /// find them by SensorIndexEnum string.
        /// </summary>
        protected FlowLayoutPanel SensorFlowLayoutPanel;
        private GroupBox AlarmGroupBox;

        /// <summary>
        /// Layout is suspended while the group boxes receive their children and resources are
        /// applied, then resumed. The picker uses a custom format with up-down arrows, so it edits
        /// a time value, not a date.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValvovikStyleSensors));
            this.AlarmDelayTimeBox = new System.Windows.Forms.DateTimePicker();
            this.IntervalUnitLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.AlarmGroupBox = new System.Windows.Forms.GroupBox();
            this.SensorGroupBox = new System.Windows.Forms.GroupBox();
            this.SensorFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.AlarmGroupBox.SuspendLayout();
            this.SensorGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // AlarmDelayTimeBox
            // 
            resources.ApplyResources(this.AlarmDelayTimeBox, "AlarmDelayTimeBox");
            this.AlarmDelayTimeBox.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.AlarmDelayTimeBox.Name = "AlarmDelayTimeBox";
            this.AlarmDelayTimeBox.ShowUpDown = true;
            // 
            // IntervalUnitLabel
            // 
            resources.ApplyResources(this.IntervalUnitLabel, "IntervalUnitLabel");
            this.IntervalUnitLabel.ForeColor = System.Drawing.Color.Gray;
            this.IntervalUnitLabel.Name = "IntervalUnitLabel";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // AlarmGroupBox
            // 
            this.AlarmGroupBox.Controls.Add(this.label5);
            this.AlarmGroupBox.Controls.Add(this.IntervalUnitLabel);
            this.AlarmGroupBox.Controls.Add(this.AlarmDelayTimeBox);
            resources.ApplyResources(this.AlarmGroupBox, "AlarmGroupBox");
            this.AlarmGroupBox.Name = "AlarmGroupBox";
            this.AlarmGroupBox.TabStop = false;
            // 
            // SensorGroupBox
            // 
            this.SensorGroupBox.Controls.Add(this.SensorFlowLayoutPanel);
            resources.ApplyResources(this.SensorGroupBox, "SensorGroupBox");
            this.SensorGroupBox.Name = "SensorGroupBox";
            this.SensorGroupBox.TabStop = false;
            // 
            // SensorFlowLayoutPanel
            // 
            resources.ApplyResources(this.SensorFlowLayoutPanel, "SensorFlowLayoutPanel");
            this.SensorFlowLayoutPanel.Name = "SensorFlowLayoutPanel";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.SensorGroupBox);
            this.Controls.Add(this.AlarmGroupBox);
            this.Name = "ValvovikStyleSensors";
            this.AlarmGroupBox.ResumeLayout(false);
            this.AlarmGroupBox.PerformLayout();
            this.SensorGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
