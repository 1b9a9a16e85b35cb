using System;
using System.Linq;
using AuxiliaryLibrary.Tools;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using MicroLabAPI.Devices;
using MicroLabAPI.Forms.Common;
using MicroLabAPI.Forms.Common.Setup;
using MicroLabAPI.OpCodes;

namespace MicroLabAPI
{
    /// <summary>
    /// The setup dialog of one logger, with the pages of its family: properties, display,
    /// sensors (and boomerang for the Bluetooth loggers). Setup copies the pages into the
    /// logger's setup command, on top of its last status, and sends it.
    /// </summary>
    public class SetupWrapper : GenericSetup
    {
        private readonly string UID;
        private readonly MicroXDevice deviceInfo;

        private Forms.Common.Setup.Properties PropertiesPage;
        private Display DisplayPage;
        private ValvovikStyleSensors SensorsPage;
        private Forms.Common.Setup.Boomerang BoomerangPage;

        public SetupWrapper(string UID, MicroXDevice deviceInfo)
        {
            this.UID = UID;
            this.deviceInfo = deviceInfo;
        }

        protected override void InitializePages(SensorInformation SensorInfo)
        {
            Pages.Clear();
            PagesTabControl.TabPages.Clear();
            bool multi = MultiSetups != null && MultiSetups.Length > 0;
            EnableSetupDelegate enableSetupAndRun = enable => SetupAndRunButton.Enabled = true;
            GetNumberOfActiveSensorsDelegate activeSensors = () => SensorsPage != null ? SensorsPage.GetNumberOfActiveSensors() : deviceInfo.GetNumberOfActiveSensors();

            BoomerangPage = null;
            if (deviceInfo is MicroLiteIDevice)
            {
                PropertiesPage = new Forms.ML1.Setup.Properties(multi, enableSetupAndRun, activeSensors);
                DisplayPage = null;
                SensorsPage = new Forms.ML1.Setup.Sensors();
            }
            else if (deviceInfo is BT06Device)
            {
                Forms.BT06.Setup.Properties properties = new Forms.BT06.Setup.Properties(multi, enableSetupAndRun, activeSensors);
                PropertiesPage = properties;
                DisplayPage = new Forms.BT06.Setup.Display();
                SensorsPage = new Forms.BT06.Setup.Sensors();
                SensorsPage.RegisterForUnitChange = properties.RegisterForUnitChange;
                BoomerangPage = new Forms.BT06.Setup.Boomerang();
            }
            else if (deviceInfo is PicoLiteIIDevice)
            {
                PropertiesPage = new Forms.PicoLite2.Properties(multi, enableSetupAndRun, activeSensors);
                DisplayPage = null;
                SensorsPage = null;
            }
            else
            {
                PropertiesPage = new Forms.ML2.Setup.Properties(multi, enableSetupAndRun, activeSensors);
                DisplayPage = new Display();
                SensorsPage = new ValvovikStyleSensors();
            }

            if (SensorsPage != null)
            {
                if (SensorsPage.RegisterForUnitChange == null)
                    SensorsPage.RegisterForUnitChange = sensor => { };
                SensorsPage.UpdateLoggingTime = PropertiesPage.UpdateLoggingDuration;
            }

            foreach (GenericSetupPage page in new GenericSetupPage[] { PropertiesPage, DisplayPage, SensorsPage, BoomerangPage })
            {
                if (page == null)
                    continue;
                AddPage(page);
                page.Initialize(deviceInfo);
            }
            if (SensorsPage != null && SensorInfo != null)
                SensorsPage.Setup(SensorInfo);
            Text = UID;
        }

        public override void PopulateDetails(string SerialNumber, string Comment)
        {
            if (PropertiesPage == null)
                return;
            PropertiesPage.SN = SerialNumber;
            PropertiesPage.Comment = Comment;
        }

        protected override void ApplySetup(bool run)
        {
            // As MicroXDevice.ConstructSetup: the status values, then the setup's own opcodes.
            MicroLabAPI.OpCodes.Generic.Setup setup = deviceInfo.OpCodes.Setup;
            Transformation.Merge(deviceInfo.OpCodes.Status, setup);
            setup.ReinitializeOpCodes();

            setup.Comment = PropertiesPage.Comment;
            ushort interval;
            if (ushort.TryParse(PropertiesPage.Interval, out interval))
                setup.Interval = interval;
            setup.Fahrenheit = PropertiesPage.Fahrenheit;
            setup.CyclicMode = PropertiesPage.CyclicRun;
            setup.PushRun = PropertiesPage.PushToRun;
            setup.StopOnKeyPress = PropertiesPage.StopOnKeyPress;
            setup.AveragePoints = PropertiesPage.Averaging;
            setup.DeepSleepMode = PropertiesPage.DeepSleep;
            setup.TimerRunEnabled = PropertiesPage.TimerRun;
            if (setup.TimerRunEnabled && deviceInfo.OpCodes.TimerRun != null)
                deviceInfo.OpCodes.TimerRun.Populate(PropertiesPage.TimerRunTime);

            if (DisplayPage != null)
            {
                setup.LEDBlinkOnInternalTemperatureAlarm = DisplayPage.LEDInternalTemperatureAlarmChecked;
                setup.LEDBlinkOnInternalHumidityAlarm = DisplayPage.LEDInternalHumidityAlarmChecked;
                setup.LEDBlinkOnExternalSensorAlarm = DisplayPage.LEDExternalSensorAlarmChecked;
                setup.RedLEDBlinkOnNormalized = DisplayPage.LEDNormalizedChecked;
                setup.LCDConfiguration = DisplayPage.OnFor30sChecked ? MicroLabAPI.OpCodes.Generic.Setup.LCDConfigurationEnum.OnFor30Sec
                    : DisplayPage.OnFor60sChecked ? MicroLabAPI.OpCodes.Generic.Setup.LCDConfigurationEnum.OnFor60Sec
                    : DisplayPage.OnFor120sChecked ? MicroLabAPI.OpCodes.Generic.Setup.LCDConfigurationEnum.OnFor120Sec
                    : MicroLabAPI.OpCodes.Generic.Setup.LCDConfigurationEnum.AlwaysOn;
            }

            if (SensorsPage != null)
            {
                setup.AlarmDelay = SensorsPage.AlarmDelay;
                // The sensors ticked on the page record; a sensor the page does not show keeps its status.
                setup.InternalTemperatureSensorActive = SensorsPage.GetSensor(SensorIndexEnum.TEMPERATURE_SENSOR.ToString())?.Checked ?? setup.InternalTemperatureSensorActive;
                setup.InternalHumiditySensorActive = SensorsPage.GetSensor(SensorIndexEnum.HUMIDITY_SENSOR.ToString())?.Checked ?? setup.InternalHumiditySensorActive;
                setup.DisplayDewPoint = SensorsPage.GetSensor(SensorIndexEnum.DEW_POINT_SENSOR.ToString())?.Checked ?? setup.DisplayDewPoint;
                setup.ExternalSensorActive = SensorsPage.GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString())?.Checked ?? setup.ExternalSensorActive;
                if (SensorsPage.GetSensor(SensorIndexEnum.EXTERNAL_SENSOR.ToString()) != null)
                {
                    setup.ExternalSensorType = SensorsPage.ExternalSensorType;
                    setup.ExternalSensorAlarm = SensorsPage.GetExternalSensorAlarm(SensorsPage.ExternalSensorType);
                }
            }

            if (PropertiesPage.SN != deviceInfo.OpCodes.Status.SN && (SettingsFile.BaseSettings.ProductionMode || SettingsFile.BaseSettings.SupportMode))
            {
                deviceInfo.OpCodes.SetSN.SerialNumber = PropertiesPage.SN;
                deviceInfo.SetSN();
            }

            deviceInfo.Setup();

            if (BoomerangPage != null && deviceInfo.OpCodes.SetBoomerang != null)
            {
                BoomerangPage.ApplyTo(deviceInfo.OpCodes.SetBoomerang);
                deviceInfo.SetBoomerangInfo();
            }

            if (run)
                deviceInfo.Run();
        }
    }
}
