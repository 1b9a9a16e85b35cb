/*
 * Builds and searches a static table of built-in sensor types, turns sensor names, units, inputs
 * and samples into display strings, trims the parallel sample time and value lists, checks alarm
 * limits, computes an exponential average of temperature samples, and rebuilds the object from
 * serialized fields. InitSystemSensorInfoList fills SystemSensorInfoList, which
 * GetSystemSensorInfo searches and GetInputString uses to add a type name. Stored temperature
 * samples are treated as Celsius and converted to Fahrenheit only on output, following either a
 * CelsiusMode argument or the global setting. Deserialization has two steps: the constructor reads
 * the fields, and OnDeserialization, once the object graph is complete, recomputes limits and
 * initializes calibration and the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataNetBase;
using DataNetBase.Settings;
using System.Windows.Forms;
using System.Drawing;
using DataNetBase.Devices;
using System.Runtime.Serialization;

using AuxiliaryLibrary;

namespace DataNetBase.Sensors
{
    public partial class SensorInformation : ISerializable, IDeserializationCallback, AuxiliaryLibrary.ICloneableEx
    {
        /// <summary>
        /// Replaces SystemSensorInfoList with a new list on every call, so calling it again drops
        /// all earlier entries. The ssi variable is reused, and a new SystemSensorInformation is
        /// created before each group of assignments; without that, every list slot would point at
        /// one object holding the last values. Names and units are read from
        /// SettingsFile.BaseSettings at this moment, so the settings must be loaded first, and
        /// later changes to those strings are not seen until this runs again.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void InitSystemSensorInfoList()
        {
            SystemSensorInfoList = new SensorList<SystemSensorInformation>();
            SystemSensorInformation ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.MiniDataNet1SensorOnly;
            ssi.SensorName = "Internal Temperature";
            // This entry and every other one that reads its unit from the MSG113 key share that
            // one settings string, so all of them change together.
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -20;
            ssi.SensorMaximum = 70;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.InternalDigitalTemperature;
            ssi.SensorName = "Internal Digital Temperature";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -40;
            ssi.SensorMaximum = 80;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.InternalHumidity;
            ssi.SensorName = "Internal RH";
            ssi.SensorUnit = "%";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 100;
            ssi.FormatString = "f1";
            ssi.MinimumRangeToDisplay = 5;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.FirstExternalSensor;
            ssi.SensorName = "Voltage 0 - 1 V";
            ssi.SensorUnit = "V";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 1;
            // For this entry SystemGain × NumberOfSteps is 0.0001 × 10000 = 1, the same as
            // SensorMaximum. The 0 - 50 mV entry below works out the same way: 0.0037037036 ×
            // 13500 ≈ 50.
            ssi.SystemGain = 0.0001F;
            ssi.SystemOffset = 10000F;
            ssi.NumberOfSteps = 10000;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = .1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Voltage0_50mV;
            ssi.SensorName = "Voltage 0 - 50 mV";
            ssi.SensorUnit = "mV";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 50;
            ssi.SystemGain = 0.0037037036F;
            ssi.SystemOffset = 10000F;
            ssi.NumberOfSteps = 13500;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Current4_20mA;
            ssi.SensorName = "Current 4 - 20 mA";
            ssi.SensorUnit = "mA";
            ssi.SensorMinimum = 4;
            ssi.SensorMaximum = 20;
            ssi.SystemGain = 0.004761905F;
            ssi.SystemOffset = 10000F;
            ssi.NumberOfSteps = 4200;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            // SensorExists is set only on the four 4 - 20 mA entries. Every other entry keeps
            // whatever SystemSensorInformation starts with.
            ssi.SensorExists = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.TemperaturePT_100;
            ssi.SensorName = SettingsFile.BaseSettings.GetString("PT-100");
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -200;
            ssi.SensorMaximum = 400;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.TCJ;
            ssi.SensorName = SettingsFile.BaseSettings.GetString("TCJ");
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -200;
            ssi.SensorMaximum = 1000;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.TCK;
            ssi.SensorName = SettingsFile.BaseSettings.GetString("TCK");
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -200;
            ssi.SensorMaximum = 1000;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.TCT;
            ssi.SensorName = SettingsFile.BaseSettings.GetString("TCT");
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -200;
            ssi.SensorMaximum = 400;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.ExternalAlarmOutputNormallyOpen;
            ssi.SensorName = "Alarm Normally Open";
            // The two alarm entries set no minimum, maximum, gain, offset, steps or display range,
            // so those keep the SystemSensorInformation defaults. SendsData is false on these two
            // entries only.
            ssi.SensorUnit = "";
            ssi.FormatString = "f2";
            ssi.SendsData = false;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Pulse;
            ssi.SensorName = "Pulse";
            ssi.SensorUnit = "";
            ssi.SensorMinimum = 0;
            // Pulse and Frequency use gain 1 and offset 0, with a step count equal to their
            // maximum. "f0" shows whole numbers only, so 1234.6 is displayed as "1235".
            ssi.SensorMaximum = 65535;
            ssi.SystemGain = 1;
            ssi.SystemOffset = 0;
            ssi.NumberOfSteps = 65535;
            ssi.FormatString = "f0";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Frequency;
            ssi.SensorName = "Frequency";
            ssi.SensorUnit = "Hz";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 4000;
            ssi.SystemGain = 1;
            ssi.SystemOffset = 0;
            ssi.NumberOfSteps = 4000;
            ssi.FormatString = "f0";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.ExternalAlarmOutputNormallyClose;
            ssi.SensorName = "Alarm Normally Closed";
            ssi.SensorUnit = "";
            ssi.FormatString = "f2";
            ssi.SendsData = false;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.ExternalNTC10K;
            ssi.SensorName = "External NTC 10K";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -50;
            ssi.SensorMaximum = 150;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Contact;
            ssi.SensorName = "Contact";
            ssi.SensorUnit = "";
            // With a 0–1 range, the string methods below treat values under 0.5 as one state and
            // 0.5 or more as the other.
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 1;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.InternalNTC_EC8xx;
            ssi.SensorName = "Internal NTC (EC8xx)";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -40;
            ssi.SensorMaximum = 80;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.InternalNTC_MicroLiteII;
            ssi.SensorName = "Internal NTC (ML II)";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -40;
            ssi.SensorMaximum = 80;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Voltage0_10V_EC8xx;
            ssi.SensorName = "Voltage 0 - 10 V (EC8xx)";
            ssi.SensorUnit = "V";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 10;
            ssi.SystemGain = 0.0030959751F;
            ssi.SystemOffset = 6;
            ssi.NumberOfSteps = 3230;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 0.1;
            ssi.SendsData = true;
            ssi.SensorSupportsUnitType = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Voltage0_10V_EC8xx_16Bit;
            ssi.SensorName = "Voltage 0 - 10 V (EC8xx R2)";
            ssi.SensorUnit = "V";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 10;
            ssi.SystemGain = 0;
            ssi.SystemOffset = 6;
            ssi.NumberOfSteps = 51854;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 0.1;
            ssi.SendsData = true;
            ssi.SensorSupportsUnitType = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Voltage0_10V_MicroLiteII;
            ssi.SensorName = "Voltage 0 - 10 V (ML II)";
            ssi.SensorUnit = "V";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 10;
            ssi.SystemGain = 0.00016181229f;
            ssi.SystemOffset = 0.0f;
            ssi.NumberOfSteps = 61800;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 0.1;
            ssi.SendsData = true;
            // USBRunnable is cleared on this entry, on External NTC MicroLite II and on Current 4
            // - 20 mA (ML II), but not on Internal NTC (ML II). On a SensorInformation instance,
            // the same flag cleared makes GetLastSample return DummySampleValue.
            ssi.USBRunnable = false;
            ssi.SensorSupportsUnitType = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.ExternalNTC_EC8xx;
            ssi.SensorName = "External NTC (EC8xx)";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -50;
            ssi.SensorMaximum = 150;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.ExternalNTC_EC8xx_16Bit;
            ssi.SensorName = "External NTC (EC8xx R2)";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -50;
            ssi.SensorMaximum = 150;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.ExternalNTC_MicroLiteII;
            ssi.SensorName = "External NTC MicroLite II";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -50;
            ssi.SensorMaximum = 150;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            ssi.USBRunnable = false;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.DewPoint;
            ssi.SensorName = "Dew Point";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -50;
            ssi.SensorMaximum = 150;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Current4_20mA_EC8xx;
            ssi.SensorName = "Current 4 - 20 mA (EC8xx)";
            ssi.SensorUnit = "mA";
            ssi.SensorMinimum = 4;
            ssi.SensorMaximum = 20;
            ssi.SystemGain = 0.04011628F;
            ssi.SystemOffset = 0;
            ssi.NumberOfSteps = 3740;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            ssi.SensorExists = true;
            ssi.SensorSupportsUnitType = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Current4_20mA_EC8xx_16Bit;
            ssi.SensorName = "Current 4 - 20 mA (EC8xx R2)";
            ssi.SensorUnit = "mA";
            ssi.SensorMinimum = 4;
            ssi.SensorMaximum = 20;
            ssi.SystemGain = 0.04011628F;
            ssi.SystemOffset = 0;
            ssi.NumberOfSteps = 59920;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            ssi.SensorExists = true;
            ssi.SensorSupportsUnitType = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.Current4_20mA_MicroLiteII;
            ssi.SensorName = "Current 4 - 20 mA (ML II)";
            ssi.SensorUnit = "mA";
            ssi.SensorMinimum = 4;
            ssi.SensorMaximum = 20;
            ssi.SystemGain = 0.000388714F;
            ssi.SystemOffset = 0.0f;
            ssi.NumberOfSteps = 51448;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            ssi.SensorExists = true;
            ssi.USBRunnable = false;
            ssi.SensorSupportsUnitType = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.PicoLiteTemperature;
            ssi.SensorName = "PicoLite Temperature";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -40;
            ssi.SensorMaximum = 40;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.PicoLite2Temperature;
            ssi.SensorName = "PicoLite II Temperature";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -40;
            ssi.SensorMaximum = 80;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.InternalNTC_MicroLiteI;
            ssi.SensorName = "MicroLite I Temperature";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -40;
            ssi.SensorMaximum = 80;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.InternalMicroXHumidity;
            // This entry has the same name and range values as the InternalHumidity entry but its
            // own SensorType, so a lookup by type tells the two apart.
            ssi.SensorName = "Internal RH";
            ssi.SensorUnit = "%";
            ssi.SensorMinimum = 0;
            ssi.SensorMaximum = 100;
            ssi.FormatString = "f1";
            ssi.MinimumRangeToDisplay = 5;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            ssi = new SystemSensorInformation();
            ssi.SensorType = SensorTypeEnum.InternalNTC_EC800_16Bit;
            ssi.SensorName = "Internal NTC (EC800 R2)";
            ssi.SensorUnit = SettingsFile.BaseSettings.GetString("MSG113");
            ssi.SensorMinimum = -40;
            ssi.SensorMaximum = 80;
            ssi.FormatString = "f2";
            ssi.MinimumRangeToDisplay = 1;
            ssi.SensorSupportsUnitType = true;
            ssi.SendsData = true;
            SystemSensorInfoList.Add(ssi);
            // Called last, after all fixed entries are in the list. Because GetSystemSensorInfo
            // returns the first match, a fixed entry comes before anything of the same type placed
            // behind it.
            AddDeviceModuleSensorTypes();
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static SystemSensorInformation GetSystemSensorInfo(SensorTypeEnum SensorType)
        {
            // Returns null before the table has been built, when it is empty or has no entry of this type.
            if ((SystemSensorInfoList == null) || (SystemSensorInfoList.Count == 0))
                return null;
            // List.Find scans from index 0, so when two entries share a type, only the earlier one
            // is ever returned.
            return SystemSensorInfoList.Find(ssi => ssi.SensorType == SensorType);
        }
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string SensorUnitString(bool CelsiusMode)
        {
            // A temperature sensor with no FunctionFatherSensorInfo gets the Celsius or Fahrenheit
            // constant chosen by CelsiusMode. A temperature sensor with FunctionFatherSensorInfo
            // set, and every non-temperature sensor, gets the stored _SensorUnit unchanged.
            if ((IsTemperatureSensor()) && (FunctionFatherSensorInfo == null))
                return (CelsiusMode == true) ? Celsius : Fahrenheit;
            return _SensorUnit;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetSampleString(float SampleValue, bool CelsiusMode)
        {
            // For Contact, values below 0.5 (for example 0.4) return the MSG427 string, and 0.5 or
            // more return the MSG072 string.
            if (SensorType == SensorTypeEnum.Contact)
            {
                if (SampleValue < 0.5)
                    return SettingsFile.BaseSettings.GetString("MSG427");
                else
                    return SettingsFile.BaseSettings.GetString("MSG072");
            }
            else if (IsTemperatureSensor() == true)
            {
                // In Celsius mode the value is formatted and "C" is appended, so 21.456 with "f2"
                // gives "21.46C". In Fahrenheit mode, the already formatted Celsius text goes to
                // the string overload of CelsiusToFahrenheit, and "F" is added.
                if (CelsiusMode == true)
                    return SampleValue.ToString(FormatString) + "C";
                else
                    return TemperatureConverter.CelsiusToFahrenheit(SampleValue.ToString(FormatString)) + "F";
            }
            else
                return SampleValue.ToString(FormatString) + SensorUnit;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetSensorNameString(bool CelsiusMode)
        {
            // Contact gets the bare name. Temperature sensors get the Celsius or Fahrenheit
            // constant added straight after the name, with no separator here. Other sensors get a
            // space and the unit in parentheses, so name "Flow" with unit "mA" gives "Flow (mA)".
            if (SensorType == SensorTypeEnum.Contact)
                return SensorName;
            else if (IsTemperatureSensor() == true)
                return SensorName + ((CelsiusMode == true) ? Celsius : Fahrenheit);
            else
                return SensorName + " (" + SensorUnit + ")";
        }
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetInputString()
        {
            // SensorInput values 0 and 1 both give the MSG1039 text and skip the table lookup.
            if (SensorInput < 2)
                return SettingsFile.BaseSettings.GetString("MSG1039");

            // The number shown is one less than SensorInput, so input 3 shows the MSG423 text
            // followed by "2".
            String InputStr = SettingsFile.BaseSettings.GetString("MSG423") + (SensorInput - 1).ToString();
            SystemSensorInformation ssInfo = GetSystemSensorInfo(SensorType);
            // When the table has an entry for this SensorType, two spaces, the MSG1040 text and
            // that entry's name are added, for example "Current 4 - 20 mA" for Current4_20mA. If
            // the table has not been built yet, nothing is added.
            if (ssInfo != null)
                InputStr += "  " + SettingsFile.BaseSettings.GetString("MSG1040") + " " + ssInfo.SensorName;
            return InputStr;
        }
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string GetLastSampleString(bool WithoutSpecialCharacters)
        {
            // Only the newest value, the last element of SampleValueArray, is shown. A null or
            // empty list gives "".
            if ((SampleValueArray != null) && (SampleValueArray.Count > 0))
            {
                if (SensorType == SensorTypeEnum.Contact)
                {
                    // Contact uses the same 0.5 threshold as GetSampleString, but without the
                    // parentheses used for the other sensor types.
                    if (SampleValueArray[SampleValueArray.Count - 1] < 0.5)
                        return SettingsFile.BaseSettings.GetString("MSG427");
                    else
                        return SettingsFile.BaseSettings.GetString("MSG072");
                }
                else if (IsTemperatureSensor() == true)
                {
                    // Uses the global SettingsFile.BaseSettings.CelsiusMode, not an argument. A
                    // last value of 21.456 gives "(21.46°C)". In Fahrenheit mode the number is
                    // converted before formatting, so the rounding applies to the Fahrenheit
                    // value.
                    if (SettingsFile.BaseSettings.CelsiusMode == true)
                        return "(" + SampleValueArray[SampleValueArray.Count - 1].ToString(FormatString) + "°C)";
                    else
                        return "(" + TemperatureConverter.CelsiusToFahrenheit(SampleValueArray[SampleValueArray.Count - 1]).ToString(FormatString) + "°F)";
                }
                else
                    return "(" + SampleValueArray[SampleValueArray.Count - 1].ToString(FormatString) + SensorUnit + ")";
            }
            else
                return "";
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public float GetLastSample()
        {
            // This check runs before the list is looked at, so DummySampleValue is returned even
            // when samples exist.
            if (USBRunnable == false)
                return DummySampleValue;
            // Otherwise the newest value is returned, converted from Celsius when the global
            // setting is in Fahrenheit mode. A null or empty list also gives DummySampleValue.
            if ((SampleValueArray != null) && (SampleValueArray.Count > 0))
                if ((IsTemperatureSensor() == true) && (SettingsFile.BaseSettings.CelsiusMode == false))
                    return TemperatureConverter.CelsiusToFahrenheit(SampleValueArray[SampleValueArray.Count - 1]);
                else
                    return SampleValueArray[SampleValueArray.Count - 1];
            else
                return DummySampleValue;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void RemoveData(DateTime NewStartDateTime, DateTime NewEndDateTime)
        {
            // Keeps samples whose time is within NewStartDateTime through NewEndDateTime, ends
            // included. Walking from the last index down means each RemoveAt only shifts elements
            // already visited. For example, with times 10:00, 10:05 and 10:10 and a range of
            // 10:05–10:10, only index 0 is removed.
            for (int i = SampleTimeArray.Count - 1; i >= 0; i--)
                if((SampleTimeArray[i] < NewStartDateTime) || (SampleTimeArray[i] > NewEndDateTime))
                {
                    // The same index is removed from both lists so that time i still belongs to
                    // value i. TimeStampArray is not changed here.
                    SampleTimeArray.RemoveAt(i);
                    SampleValueArray.RemoveAt(i);
                }
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void RemoveData(int NewStart, int NewEnd)
        {
            // Keeps indices NewStart through NewEnd of the original list. The end is trimmed
            // first, so the lower indices, and NewStart, still refer to their original positions.
            // A negative NewEnd skips this step.
            if (NewEnd >= 0)
            {
                // For example, with 10 samples, NewStart 3 and NewEnd 6, this loop removes indices
                // 9, 8 and 7, leaving 7 samples.
                for (int i = SampleTimeArray.Count - 1; i > NewEnd; i--)
                {
                    SampleTimeArray.RemoveAt(i);
                    SampleValueArray.RemoveAt(i);
                }
            }

            // The test uses the count left after the end trim. In the example, 3 < 7, so indices
            // 2, 1 and 0 are removed, leaving original samples 3–6. NewStart 0 or less removes
            // nothing from the front.
            if (NewStart < SampleTimeArray.Count)
            {
                for (int i = NewStart - 1; i >= 0; i--)
                {
                    SampleTimeArray.RemoveAt(i);
                    SampleValueArray.RemoveAt(i);
                }
            }

        }


        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool VerifyLowAlarm(String LowAlarm)
        {
            // Accepts only whole numbers that Convert.ToInt16 can parse in the range −32768 to
            // 32767. Text such as "abc", "2.5" or "40000" throws and gives false, while a null
            // string converts to 0.
            short LowAlarmTest;
            try
            {
                LowAlarmTest = Convert.ToInt16(LowAlarm);
            }
            catch (Exception)
            {
                return false;
            }
            // Only the lower bound is checked, and equal values pass. With SensorMinimum −20,
            // "−25" gives false and "−20" gives true, and a value above SensorMaximum still gives
            // true here.
            if (LowAlarmTest < SensorMinimum)
                return false;
            return true;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool VerifyHighAlarm(String HighAlarm)
        {
            // Parses the same way as VerifyLowAlarm, so anything that is not a whole number in the
            // short range gives false.
            short HighAlarmTest;
            try
            {
                HighAlarmTest = Convert.ToInt16(HighAlarm);
            }
            catch (Exception)
            {
                return false;
            }
            // Only the upper bound is checked, and equal values pass. With SensorMaximum 70, "71"
            // gives false and "70" gives true.
            if (HighAlarmTest > SensorMaximum)
                return false;
            return true;
        }

        public override String ToString()
        {
            return Text;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public SerializableDataItem<SensorInformation> GetSerializedArraysItem()
        {
            // Instance refers to this object itself, while the current elements of the three
            // sample arrays are appended in order to the item's own lists, so index i matches
            // across the time and value lists.
            SerializableDataItem<SensorInformation> si = new SerializableDataItem<SensorInformation>();
            si.Instance = this;
            si.SerializedTimeArray.AddRange(SampleTimeArray);
            si.SerializedValueArray.AddRange(SampleValueArray);
            si.SerializedTimeStampArray.AddRange(TimeStampArray);
            return si;
        }

        public double CalculateMKT()
        {
            // double.MaxValue marks "no result" for non-temperature sensors and for empty lists.
            // Both checks run before any math, so the mean never divides by a zero count.
            if (IsTemperatureSensor() == false)
                return double.MaxValue;

            double sum = 0.0;
            double MKT= 0.0;

            if ((SampleValueArray == null) || (SampleValueArray.Count == 0))
                return double.MaxValue;

            // Each stored sample, taken as Celsius whatever the display mode, is moved by
            // ZERO_KELVIN. The exponential of −83.14472 divided by GAS_CONSTANT times that moved
            // value is added to the sum.
            for (int i = 0; i < SampleValueArray.Count; i++)
            {
                sum += Math.Exp(-83.14472 / (GAS_CONSTANT * (SampleValueArray[i] + ZERO_KELVIN)));
            }
            // Takes the natural log of the mean of those exponentials, divides −10000.011906963893
            // by it, and subtracts ZERO_KELVIN to return to the samples' scale.
            MKT = -10000.011906963893 / Math.Log(sum / SampleValueArray.Count) - ZERO_KELVIN;
            return MKT;
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public SensorInformation(SerializationInfo info, StreamingContext ctxt)
            : this()
        {
            // The constructor chain runs this() first, so every field has its default before
            // stored values overwrite it. Each object rebuilt here takes the next value from the
            // static ID counter instead of a saved ID. Fields are read by key, and a missing key
            // throws SerializationException.
            try
            {
                _SensorInformationObjectID = _SensorInformationObjectIDBase++;
                SensorExists = (Boolean)info.GetValue("SensorExists", typeof(Boolean));
                SendsData = (Boolean)info.GetValue("SendsData", typeof(Boolean));
                SensorName = (String)info.GetValue("SensorName", typeof(String));
                SensorUnit = (String)info.GetValue("SensorUnit", typeof(String));
                FormatString = (String)info.GetValue("FormatString", typeof(String));
                SensorType = (SensorTypeEnum)info.GetValue("SensorType", typeof(SensorTypeEnum));
                SensorInput = (Byte)info.GetValue("SensorInput", typeof(Byte));
                HighAlarmValue = (float)info.GetValue("HighAlarmValue", typeof(float));
                LowAlarmValue = (float)info.GetValue("LowAlarmValue", typeof(float));
                HighWarningValue = (float)info.GetValue("HighWarningValue", typeof(float));
                LowWarningValue = (float)info.GetValue("LowWarningValue", typeof(float));
                ActiveHighAlarm = (Boolean)info.GetValue("ActiveHighAlarm", typeof(Boolean));
                ActiveLowAlarm = (Boolean)info.GetValue("ActiveLowAlarm", typeof(Boolean));
                ActiveHighWarning = (Boolean)info.GetValue("ActiveHighWarning", typeof(Boolean));
                ActiveLowWarning = (Boolean)info.GetValue("ActiveLowWarning", typeof(Boolean));
                ActiveSensor = (Boolean)info.GetValue("ActiveSensor", typeof(Boolean));
                AlarmEnabled = (Boolean)info.GetValue("AlarmEnabled", typeof(Boolean));
                UserDefinedSensor = (Boolean)info.GetValue("UserDefinedSensor", typeof(Boolean));
                // Set to null first, so Tag stays null if the inner block fails before reading it.
                Tag = null;

                // The first missing key in this block throws and skips the rest of it, including
                // CalibrationInfo. The message goes to the console, and reading then continues at
                // DefinedFirstValue.
                try
                {
                    Tag = info.GetValue("Tag", typeof(Object));
                    Cloning = (Boolean)info.GetValue("Cloning", typeof(Boolean));
                    SensorSupportsUnitType = (Boolean)info.GetValue("SensorSupportsUnitType", typeof(Boolean));
                    USBRunnable = (Boolean)info.GetValue("USBRunnable", typeof(Boolean));
                    try
                    {
                        // The DisplayedUserDefinedMaximum and DisplayedUserDefinedMinimum keys
                        // fill the Second and First values. If they are absent, this is ignored.
                        DisplayedUserDefinedSecondValue = (float)info.GetValue("DisplayedUserDefinedMaximum", typeof(float));
                        DisplayedUserDefinedFirstValue = (float)info.GetValue("DisplayedUserDefinedMinimum", typeof(float));
                    }
                    catch
                    {
                    }
                    // Read after the block above, so when both pairs of keys are present these
                    // values replace the ones just read. A missing key skips only the rest of this
                    // block.
                    try
                    {
                        DisplayedUserDefinedSecondValue = (float)info.GetValue("DisplayedUserDefinedSecondValue", typeof(float));
                        DisplayedUserDefinedFirstValue = (float)info.GetValue("DisplayedUserDefinedFirstValue", typeof(float));
                        DisplayedLoggerFirstValue = (float)info.GetValue("DisplayedLoggerFirstValue", typeof(float));
                        DisplayedLoggerSecondValue = (float)info.GetValue("DisplayedLoggerSecondValue", typeof(float));
                    }
                    catch
                    {
                    }
                    CalibrationInfo = (CalibrationInformation)info.GetValue("CalibrationInfo", typeof(CalibrationInformation));
                }
                catch (Exception x)
                {
                    Console.Write(x.Message);
                }
                // From here on, a missing key jumps to the outer catch. Later fields such as
                // SensorMaximum, SensorMinimum and FunctionFatherSensorInfo then keep the values
                // this() gave them.
                DefinedFirstValue = (UInt16)info.GetValue("DefinedFirstValue", typeof(UInt16));
                DefinedSecondValue = (UInt16)info.GetValue("DefinedSecondValue", typeof(UInt16));
                StartValue = (float)info.GetValue("StartValue", typeof(float));
                StepValue = (float)info.GetValue("StepValue", typeof(float));
                DefinedSensorDecimalPointLocation = (Byte)info.GetValue("DefinedSensorDecimalPointLocation", typeof(Byte));
                SensorMaximum = (float)info.GetValue("SensorMaximum", typeof(float));
                SensorMinimum = (float)info.GetValue("SensorMinimum", typeof(float));
                HistogramInfo = (HistogramInformation)info.GetValue("HistogramInfo", typeof(HistogramInformation));
                FunctionFatherSensorInfo = (SensorInformation)info.GetValue("FunctionFatherSensorInfo", typeof(SensorInformation));
            }
            catch (Exception x)
            {
                // The error is shown in a message box, and the constructor returns a partly filled
                // object instead of throwing.
                MessageBox.Show(x.Message);
            }
        }

        /// <summary>
        /// Through IDeserializationCallback this runs after the whole object graph is deserialized,
        /// so referenced objects such as CalibrationInfo and FunctionFatherSensorInfo are already
        /// filled. When Cloning is false, UpdateSensorMinMax recomputes the limits. A false result
        /// produces messages only when PrintDEBUGMessages is on and InfoMessageEvent has a handler.
        /// </summary>
        public virtual void OnDeserialization(Object sender)
        {
            if (Cloning == false)
                if (UpdateSensorMinMax() == false)
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages == true)
                        if (InfoMessageEvent != null)
                        {
                            // Sends four messages in a row: SensorType with the sensor name, then
                            // UserDefinedSensor, DefinedFirstValue and DefinedSecondValue, each
                            // with false as the second argument.
                            InfoMessageEvent(this, new InfoMessageEventArgs(("ERROR - OnDeserializedMethod (UpdateSensorMinMax)\nSensorType = " +
                                SensorType.ToString() + SettingsFile.BaseSettings.GetString("MSG461") + SensorName), false));
                            InfoMessageEvent(this, new InfoMessageEventArgs(("ERROR - OnDeserializedMethod UserDefinedSensor = " + UserDefinedSensor.ToString()), false));
                            InfoMessageEvent(this, new InfoMessageEventArgs(("ERROR - OnDeserializedMethod DefinedFirstValue = " + DefinedFirstValue.ToString()), false));
                            InfoMessageEvent(this, new InfoMessageEventArgs(("ERROR - OnDeserializedMethod DefinedSecondValue = " + DefinedSecondValue.ToString()), false));
                        }
            // Calibration is initialized with this object before the object's own Initialize runs.
            CalibrationInfo.Initialize(this);
            Initialize();
            // Clearing Cloning here means the next deserialization of this object runs
            // UpdateSensorMinMax again, unless the flag is set once more.
            Cloning = false;
        }
    }
}
