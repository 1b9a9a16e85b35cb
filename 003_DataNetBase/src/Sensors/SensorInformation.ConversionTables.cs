using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using AuxiliaryLibrary;
using DataNetBase.Settings;

namespace DataNetBase.Sensors
{
    /// <summary>
    /// Constants, nested types, statics and the conversion tables of SensorInformation.
    /// The device tables are not part of the sources; they are computed here from the standard
    /// sensor models in the layout the conversions index them with (see each table).
    /// </summary>
    public partial class SensorInformation : ISerializable, IDeserializationCallback, ICloneableEx
    {
        #region Constants and statics

        /// <summary>Sensors of a logger (the fixed part of its sensor list).</summary>
        public const int MaxSensors = SIX_SENSORS;
        /// <summary>Width of the sensor name field of a DataNet sensor message.</summary>
        public const int SENSOR_NAME_SIZE = 16;
        /// <summary>Width of the sensor unit field of a DataNet sensor message.</summary>
        public const int SENSOR_UNIT_SIZE = 5;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static int _SensorInformationObjectIDBase = 0;

        public static string Celsius { get { return "°C"; } }
        public static string Fahrenheit { get { return "°F"; } }

        /// <summary>The user-defined sensors (set from the base settings, SettingsFile.InitializeDefinedSensorList).</summary>
        public static DefinedSensorListClass DefinedSensorList { get; set; }

        public enum AlarmDelayWorkerStateEnum { None, High, Low, Ascending, Descending, Stable }

        #endregion

        #region Catalogue entries of the device modules

        /// <summary>
        /// The names the device modules give their sensor types, each with the catalogue entry it is
        /// read like (appended after the 33 entries above, whose order the settings index).
        /// </summary>
        private static readonly Dictionary<SensorTypeEnum, SensorTypeEnum[]> DeviceModuleSensorTypes = new Dictionary<SensorTypeEnum, SensorTypeEnum[]>
        {
            { SensorTypeEnum.Voltage0_10V_EC8xx, new[] { SensorTypeEnum.Voltage0_10V, SensorTypeEnum.Voltage_0_10V_Sensor, SensorTypeEnum.STC_INPUT_DC_VOLTAGE } },
            { SensorTypeEnum.Current4_20mA_EC8xx, new[] { SensorTypeEnum.Current_4_20mA_Sensor, SensorTypeEnum.STC_INPUT_CURRENT } },
            { SensorTypeEnum.ExternalNTC_EC8xx, new[] { SensorTypeEnum.NTC, SensorTypeEnum.S_NTC, SensorTypeEnum.NTC_Sensor, SensorTypeEnum.STC_INPUT_THERMISTOR } },
            { SensorTypeEnum.InternalNTC_EC8xx, new[] { SensorTypeEnum.SystemNTC } },
            { SensorTypeEnum.TemperaturePT_100, new[] { SensorTypeEnum.PT100, SensorTypeEnum.S_Pt100, SensorTypeEnum.STC_PT100 } },
        };

        private static void AddDeviceModuleSensorTypes()
        {
            foreach (KeyValuePair<SensorTypeEnum, SensorTypeEnum[]> Entry in DeviceModuleSensorTypes)
                foreach (SensorTypeEnum Type in Entry.Value)
                {
                    SystemSensorInformation ssi = SystemSensorInformation.Create(SystemSensorInfoList[Entry.Key]);
                    ssi.SensorType = Type;
                    SystemSensorInfoList.Add(ssi);
                }
        }

        #endregion

        #region Overloads of the device modules

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float GetSensorValueFromDigitalValue(uint DigitalValue, bool WithSensorOffset)
        {
            return GetSensorValueFromDigitalValue(DigitalValue, WithSensorOffset, false);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float GetSensorValueFromDigitalValue(uint DigitalValue)
        {
            return GetSensorValueFromDigitalValue(DigitalValue, true, false);
        }

        #endregion

        #region Conversion tables

        /// <summary>PT100 / thermocouple tables: rows from -200 °C in steps of 10 °C (row 20 = 0 °C);
        /// Mul[i] / DIV = tenths of a degree per count between row i and i + 1.</summary>
        public const int PT100DIV = 1000, TCJDIV = 1000, TCKDIV = 1000, TCTDIV = 1000;

        /// <summary>PT100, IEC 60751 (Callendar-Van Dusen, R0 = 100 ohm); the count is the resistance in
        /// hundredths of an ohm, -200..400 °C.</summary>
        public static readonly ushort[] PT100Dig = Table(-200, 10, 61, t => 100 * Pt100Ohm(t));
        public static readonly double[] PT100Mul = MulTable(PT100Dig, 100.0 * PT100DIV);
        public static readonly ushort PT100ZERO = PT100Dig[20];

        /// <summary>Thermocouples, ITS-90 reference functions (NIST): the count is EMF/2 µV + 5000, so
        /// 0 °C gives 5000. J and K -200..1000 °C, T -200..400 °C.</summary>
        public static readonly ushort[] TCJDig = Table(-200, 10, 121, t => 5000 + 500 * ThermocoupleJ(t));
        public static readonly ushort[] TCKDig = Table(-200, 10, 121, t => 5000 + 500 * ThermocoupleK(t));
        public static readonly ushort[] TCTDig = Table(-200, 10, 61, t => 5000 + 500 * ThermocoupleT(t));
        public static readonly double[] TCJMul = MulTable(TCJDig, 100.0 * TCJDIV);
        public static readonly double[] TCKMul = MulTable(TCKDig, 100.0 * TCKDIV);
        public static readonly double[] TCTMul = MulTable(TCTDig, 100.0 * TCTDIV);
        public static readonly ushort TCJZERO = TCJDig[20], TCKZERO = TCKDig[20], TCTZERO = TCTDig[20];

        /// <summary>External NTC 10K on a 16-bit ADC: 10 kOhm thermistor (beta model, B25/85 = 3977 K) over a
        /// 10 kOhm resistor, count = 65535 * 10k / (10k + R); -60..160 °C in 1 °C rows (row 60 = 0 °C).</summary>
        public static readonly ushort[] Table_ADC_Val_16BIT = Table(-60, 1, 221, t => 65535.0 * 10000 / (10000 + NtcOhm(t, 3977)));
        /// <summary>10000 / difference: indexed by the count difference of two rows.</summary>
        public static readonly ushort[] Table_ADC_DIFF_VAL_16BIT = DiffTable(Table_ADC_Val_16BIT);
        public static readonly double[] NTC10KMUL = MulTable(Table_ADC_Val_16BIT, 10000);
        public static readonly ushort NTC10KZERO = Table_ADC_Val_16BIT[60];

        /// <summary>Internal NTC of EC8xx / MicroLite II loggers: 10 kOhm, B25/85 = 3435 K (beta model), read as
        /// count = 327680000 / (R + 5000), the inverse of the resistance formula of the 3-point path;
        /// -40..80 °C in 1 °C rows (row 40 = 0 °C). Mul = 10000 / row difference.</summary>
        public static readonly ushort[] Table_Int_NTC_EC8xx = Table(-40, 1, 121, t => 327680000.0 / (NtcOhm(t, 3435) + 5000));
        public static readonly ushort[] Table_Int_NTC_MLII = Table_Int_NTC_EC8xx;
        public static readonly double[] Table_Int_NTC_Mul_EC8xx = MulTable(Table_Int_NTC_EC8xx, 10000);
        public static readonly double[] Table_Int_NTC_MLII_Mul = Table_Int_NTC_Mul_EC8xx;
        public static readonly ushort InternalNTC_EC8xx_ZERO = Table_Int_NTC_EC8xx[40];
        public static readonly ushort InternalNTC_MicroLiteII_ZERO = Table_Int_NTC_MLII[40];

        /// <summary>External NTC probes: 10 kOhm, B25/85 = 3977 K (beta model), -50..150 °C in 1 °C rows
        /// (row 50 = 0 °C). EC8xx / MicroLite II: count = 327680000 / (R + 5000); EC8xx R2 (16 bit):
        /// count = 16320 * 32767 / (1.024 * (R + 9000)), the inverses of the formulas of the 3-point path.</summary>
        public static readonly ushort[] Table_Ext_NTC_EC8xx = Table(-50, 1, 201, t => 327680000.0 / (NtcOhm(t, 3977) + 5000));
        public static readonly ushort[] Table_Ext_NTC_MLII = Table_Ext_NTC_EC8xx;
        public static readonly ushort[] Table_Ext_NTC_EC8xx_16Bit = Table(-50, 1, 201, t => 16320.0 * 32767 / (1.024 * (NtcOhm(t, 3977) + 9000)));
        public static readonly double[] Table_Ext_NTC_Mul_EC8xx = MulTable(Table_Ext_NTC_EC8xx, 10000);
        public static readonly double[] Table_Ext_NTC_MLII_Mul = Table_Ext_NTC_Mul_EC8xx;
        public static readonly double[] Table_Ext_NTC_Mul_EC8xx_16Bit = MulTable(Table_Ext_NTC_EC8xx_16Bit, 10000);
        public static readonly ushort ExternalNTC_EC8xx_ZERO = Table_Ext_NTC_EC8xx[50];
        public static readonly ushort ExternalNTC_MicroLiteII_ZERO = Table_Ext_NTC_MLII[50];
        public static readonly ushort ExternalNTC_EC8xx_16Bit_ZERO = Table_Ext_NTC_EC8xx_16Bit[50];

        private static ushort[] Table(int First, int Step, int Rows, Func<double, double> Count)
        {
            ushort[] Result = new ushort[Rows];
            for (int i = 0; i < Rows; i++)
                Result[i] = (ushort)Math.Round(Count(First + i * Step));
            return Result;
        }

        /// <summary>Factor / (row i + 1 - row i); the last row repeats the one before.</summary>
        private static double[] MulTable(ushort[] Rows, double Factor)
        {
            double[] Result = new double[Rows.Length];
            for (int i = 0; i < Rows.Length - 1; i++)
                Result[i] = Factor / (Rows[i + 1] - Rows[i]);
            Result[Rows.Length - 1] = Result[Rows.Length - 2];
            return Result;
        }

        private static ushort[] DiffTable(ushort[] Rows)
        {
            int Largest = 0;
            for (int i = 0; i < Rows.Length - 1; i++)
                Largest = Math.Max(Largest, Rows[i + 1] - Rows[i]);
            ushort[] Result = new ushort[Largest + 1];
            for (int d = 1; d <= Largest; d++)
                Result[d] = (ushort)Math.Round(10000.0 / d);
            return Result;
        }

        /// <summary>IEC 60751: R(t) = R0 (1 + A t + B t² + C (t - 100) t³), C only below 0 °C.</summary>
        private static double Pt100Ohm(double t)
        {
            const double A = 3.9083e-3, B = -5.775e-7, C = -4.183e-12;
            return 100 * (1 + A * t + B * t * t + (t < 0 ? C * (t - 100) * t * t * t : 0));
        }

        /// <summary>Beta model of a 10 kOhm (25 °C) thermistor.</summary>
        private static double NtcOhm(double t, double Beta)
        {
            return 10000 * Math.Exp(Beta * (1 / (t + ZERO_KELVIN) - 1 / (25 + ZERO_KELVIN)));
        }

        private static double Polynomial(double[] c, double t)
        {
            double Result = 0;
            for (int i = c.Length - 1; i >= 0; i--)
                Result = Result * t + c[i];
            return Result;
        }

        /// <summary>Type J EMF in mV, ITS-90 reference function (-210..760 °C and 760..1200 °C).</summary>
        private static double ThermocoupleJ(double t)
        {
            if (t <= 760)
                return Polynomial(new double[] { 0, 5.03811878150E-02, 3.04758369300E-05, -8.56810657200E-08, 1.32281952950E-10,
                    -1.70529583370E-13, 2.09480906970E-16, -1.25383953360E-19, 1.56317256970E-23 }, t);
            return Polynomial(new double[] { 2.96456256810E+02, -1.49761277860E+00, 3.17871039240E-03, -3.18476867010E-06,
                1.57208190040E-09, -3.06913690560E-13 }, t);
        }

        /// <summary>Type K EMF in mV, ITS-90 reference function (with the exponential term above 0 °C).</summary>
        private static double ThermocoupleK(double t)
        {
            if (t < 0)
                return Polynomial(new double[] { 0, 3.94501280250E-02, 2.36223735980E-05, -3.28589067840E-07, -4.99048287770E-09,
                    -6.75090591730E-11, -5.74103274280E-13, -3.10888728940E-15, -1.04516093650E-17, -1.98892668780E-20, -1.63226974860E-23 }, t);
            return Polynomial(new double[] { -1.76004136860E-02, 3.89212049750E-02, 1.85587700320E-05, -9.94575928740E-08,
                3.18409457190E-10, -5.60728448890E-13, 5.60750590590E-16, -3.20207200030E-19, 9.71511471520E-23, -1.21047212750E-26 }, t)
                + 1.185976E-01 * Math.Exp(-1.183432E-04 * (t - 126.9686) * (t - 126.9686));
        }

        /// <summary>Type T EMF in mV, ITS-90 reference function (-270..0 °C and 0..400 °C).</summary>
        private static double ThermocoupleT(double t)
        {
            if (t < 0)
                return Polynomial(new double[] { 0, 3.87481063640E-02, 4.41944343470E-05, 1.18443231050E-07, 2.00329735540E-08,
                    9.01380195590E-10, 2.26511565930E-11, 3.60711542050E-13, 3.84939398830E-15, 2.82135219250E-17, 1.42515947790E-19,
                    4.87686622860E-22, 1.07955392700E-24, 1.39450270620E-27, 7.97951539270E-31 }, t);
            return Polynomial(new double[] { 0, 3.87481063640E-02, 3.32922278800E-05, 2.06182434040E-07, -2.18822568460E-09,
                1.09968809280E-11, -3.08157587720E-14, 4.54791352900E-17, -2.75129016730E-20 }, t);
        }

        #endregion

        /// <summary>
        /// Temperature compensation of the humidity reading, RH = (T - 25) (t1 + t2 SO) + RH linear, with
        /// the coefficients of the digital humidity sensor's data sheet for a 12-bit reading.
        /// </summary>
        public static class RHCompensated
        {
            public const double t1 = 0.01;
            public const double t2 = 0.00008;
        }

        /// <summary>
        /// A time list of the sensor (named by its field, e.g. "SampleTimeArray") seen moved by a UTC
        /// offset in minutes that is read on every access, so it follows the settings.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public class UTCProcessedList
        {
            private readonly SensorInformation Owner;
            private readonly FieldInfo ArrayField;
            private readonly Func<double> OffsetMinutes;

            public UTCProcessedList(SensorInformation Owner, string ArrayFieldName, Func<double> OffsetMinutes)
            {
                this.Owner = Owner;
                this.OffsetMinutes = OffsetMinutes;
                ArrayField = typeof(SensorInformation).GetField(ArrayFieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }

            private List<DateTime> Times
            {
                get { return (List<DateTime>)ArrayField.GetValue(Owner); }
            }

            public int Count
            {
                get
                {
                    List<DateTime> List = Times;
                    return List == null ? 0 : List.Count;
                }
            }

            public DateTime this[int Index]
            {
                get { return Times[Index].AddMinutes(OffsetMinutes()); }
            }
        }
    }
}
