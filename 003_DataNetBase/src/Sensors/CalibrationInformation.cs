/*
 * Stores a sensor's calibration and converts between raw and calibrated readings in one of two
 * modes, chosen by the parent sensor's Supports3PointCalibration flag. In two-point mode A and B
 * are the gain and offset of a straight line. In three-point mode A, B and C are Steinhart-Hart
 * thermistor coefficients relating resistance to temperature. Create picks a subclass by sensor
 * type, and each subclass supplies the default coefficients that Reset restores. A separate pair
 * of line segments, split at an index, serves the BT06 three-point scheme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AuxiliaryLibrary.MathLib;
using DataNetBase.Sensors.Calibrations.EC8xx;

namespace DataNetBase.Sensors
{
    [Serializable]
    public abstract class CalibrationInformation
    {
        public decimal A { get; set; }
        public decimal B { get; set; }
        public decimal C { get; set; }

        public float Af { get { return Convert.ToSingle(A); } }
        public float Bf { get { return Convert.ToSingle(B); } }
        public float Cf { get { return Convert.ToSingle(C); } }

        public float GainFactor { get { return 1000f; } }

        /// <summary>
        /// Slope and intercept of the two segments fitted by CalculateBT06_3Point. The first
        /// segment joins reference points 0 and 1, the second joins points 1 and 2, and gain 1 with
        /// offset 0 on both means no correction.
        /// </summary>
        public double Gain1;
        public double Offset1;
        public double Gain2;
        public double Offset2;

        /// <summary>
        /// Split point between the two BT06 segments. CalculateBT06_3Point keeps it between 0 and
        /// 9, and the constructor starts it at 4.
        /// </summary>
        public int BT06CalibrationIndex;

        public abstract decimal DEFAULT_COEFF_A { get; }
        public abstract decimal DEFAULT_COEFF_B { get; }
        public abstract decimal DEFAULT_COEFF_C { get; }

        public abstract PointCountEnum Points { get; }

        public DefaultCalibrationEnum DefaultCalibrationState { get; set; }

        /// <summary>
        /// Set only through Initialize, and the parameterless constructor leaves it null. Valid,
        /// Calibrate, Decalibrate, Calculate and Reset all read it, so Initialize must run before
        /// any of them.
        /// </summary>
        public SensorInformation Parent { get; private set; }

        /// <summary>
        /// Gain and Offset are aliases for A and B, used by the linear two-point mode.
        /// </summary>
        public decimal Gain
        {
            get => A;
            set => A = value;
        }
        public decimal Offset
        {
            get => B;
            set => B = value;
        }

        public bool Valid
        {
            get
            {
                // Three-point coefficients count as set when B or C is non-zero. A linear
                // calibration needs a non-zero gain, because a zero gain maps every reading to the
                // offset.
                if (Parent.Supports3PointCalibration) return B != 0 || C != 0;
                return Gain != 0;
            }
        }

        public bool Has3PointCalibration
        {
            get
            {
                // Only the identity values the constructor assigns (gain 1 and offset 0 on both
                // segments) read as having no BT06 calibration.
                if (Gain1 == 1 && Offset1 == 0 && Gain2 == 1 && Offset2 == 0) return false;
                return true;
            }
        }

        public CalibrationInformation() : this(null) { }
        /// <summary>
        /// Zeroes every coefficient, so Valid stays false until coefficients are loaded or
        /// calculated. Both BT06 segments start as identity, with index 4.
        /// </summary>
        public CalibrationInformation(SensorInformation parent)
        {
            Gain = A = B = C = 0;
            Offset = 0;

            Initialize(parent);

            Gain1 = Gain2 = 1;
            Offset1 = Offset2 = 0;
            BT06CalibrationIndex = 4;
        }
        public void Initialize(SensorInformation parent)
        {
            Parent = parent;
        }

        public static CalibrationInformation Create(SensorInformation sensorInformation)
        {
            switch (sensorInformation.SensorType)
            {
                // Both EC8xx external NTC types share one subclass. Any sensor type not listed
                // falls back to the generic calibration.
                case SensorTypeEnum.ExternalNTC_EC8xx:
                case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
                    return new Calibrations.EC8xx.ExternalNTC(sensorInformation);
                case SensorTypeEnum.InternalNTC_EC800_16Bit:
                    return new Calibrations.EC8xx.InternalNTC(sensorInformation);
                case SensorTypeEnum.ExternalNTC_MicroLiteII:
                    return new Calibrations.MicroLiteII.ExternalNTC(sensorInformation);
                case SensorTypeEnum.InternalNTC_MicroLiteII:
                    return new Calibrations.MicroLiteII.InternalNTC(sensorInformation);
                default:
                    return new Calibrations.Generic(sensorInformation);
            }
        }

        public enum DefaultCalibrationEnum { SET, UNSET, UNKNOWN }

        /// <summary>
        /// Takes coefficients by position from the first three entries, and extra entries are
        /// ignored. A shorter array throws IndexOutOfRangeException after the earlier fields have
        /// already been overwritten.
        /// </summary>
        public void UpdateCoefficients(decimal[] coeffs)
        {
            int i = 0;
            A = coeffs[i++];
            B = coeffs[i++];
            C = coeffs[i++];
        }

        /// <summary>
        /// Three-point sensors are returned unchanged here. Other readings go through the line:
        /// gain 2, offset 1 and reading 10 give 21.
        /// </summary>
        public decimal Calibrate(decimal SensorValue)
        {
            var result = SensorValue;
            if (Parent.Supports3PointCalibration)
            {
                return result;
            }
            else
            {
                result = SensorValue * Gain + Offset;
            }
            return result;
        }

        /// <summary>
        /// Inverts Calibrate for linear sensors: with gain 2 and offset 1, a value of 21 gives back
        /// 10. A zero gain returns the input unchanged instead of dividing by zero.
        /// </summary>
        public decimal Decalibrate (decimal SensorValue)
        {
            if (Parent.Supports3PointCalibration || Gain == 0)
            {
                return SensorValue;
            }
            return (SensorValue - Offset) / Gain;
        }

        /// <summary>
        /// Three-point mode reads three reference/value pairs and two-point mode reads two. The
        /// resulting coefficients are then written to the parent device's log.
        /// </summary>
        public void Calculate(decimal[] refs, decimal[] values)
        {
            if (Parent.Supports3PointCalibration)
                Calculate3PointCalibration(refs, values);
            else Calculate2PointCalibration(refs, values);
            Parent.deviceInfo.Log("Calibration changed for " + Parent.SensorName + ". A: " + A.ToString() + ", \tB: " + B.ToString()+", \tC: "+C.ToString());
        }

        /// <summary>
        /// Fits one line through points 0 and 1 and another through points 1 and 2. The split index
        /// is then placed by where the middle reference lies between the outer two: refs 0, 25 and
        /// 50 with len 10 give 0.5 × 10 − 1 = 4, and the int cast truncates toward zero.
        /// </summary>
        public void CalculateBT06_3Point(decimal[] refs, decimal[] values, SensorTypeEnum sensorType)
        {
            int len = 10;
            if (sensorType == SensorTypeEnum.InternalDigitalTemperature)
                len = 8;
            // Equal measured values at both ends of a segment make this decimal division throw
            // DivideByZeroException.
            decimal g = (refs[0] - refs[1]) / (values[0] - values[1]);
            decimal b = g * -values[0] + refs[0];
            Gain1 = (double)g;
            Offset1 = (double)b;
            g = (refs[1] - refs[2]) / (values[1] - values[2]);
            b = g * -values[1] + refs[1];
            Gain2 = (double)g;
            Offset2 = (double)b;

            double ref0 = (double)refs[0];
            double ref1 = (double)refs[1];
            double ref2 = (double)refs[2];
            BT06CalibrationIndex = (int)((ref1 - ref0) / (ref2-ref0) * len - 1);
            // An index outside 0..9 falls back to the middle, which is 4 when len is 10 and 3 when
            // len is 8.
            if (BT06CalibrationIndex < 0 || BT06CalibrationIndex > 9)
                BT06CalibrationIndex = len / 2 - 1;
        }

        public void Reset()
        {
            if (Parent.Supports3PointCalibration)
                Reset3Point();
            else Reset2Point();
        }

        /// <summary>
        /// Restores the subclass's default Steinhart-Hart coefficients.
        /// </summary>
        private void Reset3Point()
        {
            A = DEFAULT_COEFF_A;
            B = DEFAULT_COEFF_B;
            C = DEFAULT_COEFF_C;
        }
        /// <summary>
        /// Sets the identity line: gain 1, offset 0.
        /// </summary>
        private void Reset2Point()
        {
            A = 1;
            B = 0;
            C = 0;
        }
        /// <summary>
        /// Fits the line through (values[0], refs[0]) and (values[1], refs[1]). Values 10 and 20
        /// against refs 11 and 21 give slope 1 and offset 1. C is cleared because linear mode does
        /// not use it.
        /// </summary>
        private void Calculate2PointCalibration(decimal[] refs, decimal[] values)
        {
            decimal m, b;
            m = (refs[0] - refs[1]) / (values[0] - values[1]);
            b = m * -values[0] + refs[0];
            A = m;
            B = b;
            C = 0;
        }
        /// <summary>
        /// The measured values are temperatures, so they are first turned back into resistances
        /// with the current coefficients. New coefficients are then solved that map those
        /// resistances onto the reference temperatures.
        /// </summary>
        private void Calculate3PointCalibration(decimal[] refs, decimal[] values)
        {
            decimal[] Rvalues = ExtractRValues(values);
            double[] invertedKelvins = Array.ConvertAll(Celsius2InvertedKelvin(refs), x => (double)x);

            RecalculateCoefficients(Rvalues, invertedKelvins);
        }

        /*
         * formula: Kelvin = 1 / (A + B ln(R) + C ln^3(R))
         */
        private decimal[] Celsius2InvertedKelvin(decimal[] values)
        {
            // Each reference becomes the left-hand side of the formula above: 25 °C gives 1 /
            // 298.15, about 0.003354.
            List<decimal> invertedKelvin = new List<decimal>();
            foreach (decimal celsiusTemp in values)
            {
                invertedKelvin.Add(1 / (celsiusTemp + (decimal)273.15));
            }
            return invertedKelvin.ToArray();
        }
        /// <summary>
        /// Runs InverseFunction with the current coefficients, so it must be called before
        /// RecalculateCoefficients replaces A, B and C.
        /// </summary>
        private decimal[] ExtractRValues(decimal[] refs)
        {
            List<decimal> rs = new List<decimal>();
            foreach (decimal t in refs)
            {
                var R = InverseFunction(t, false);
                rs.Add(Convert.ToDecimal(R));
            }
            return rs.ToArray();
        }

        /// <summary>
        /// Evaluates the Steinhart-Hart formula for resistance R, using either the subclass
        /// defaults or the current coefficients. It then converts Kelvin to Celsius by subtracting
        /// 273.15.
        /// </summary>
        public decimal Function(decimal R, bool defaultCoefficients)
        {
            var A = defaultCoefficients ? DEFAULT_COEFF_A : this.A;
            var B = defaultCoefficients ? DEFAULT_COEFF_B : this.B;
            var C = defaultCoefficients ? DEFAULT_COEFF_C : this.C;

            decimal[] vector = Array.ConvertAll(GetFunctionVector(R), x => (decimal)x);
            decimal invertedKelvin = 1 / (A * vector[0] + B * vector[1] + C * vector[2]);

            decimal result = invertedKelvin - (decimal)273.15;

            return result;
        }

        /// <summary>
        /// Solves the cubic C·x³ + B·x + (A − 1/T) = 0 for x = ln R with Cardano's formula and
        /// returns e^x. Y is the constant term divided by C, and X is the square root of the
        /// discriminant, so C must be non-zero.
        /// </summary>
        public decimal InverseFunction(decimal celsiusTemperature, bool defaultCoefficients)
        {
            var a = defaultCoefficients ? DEFAULT_COEFF_A : this.A;
            var b = defaultCoefficients ? DEFAULT_COEFF_B : this.B;
            var c = defaultCoefficients ? DEFAULT_COEFF_C : this.C;

            decimal kelvinInverted = (decimal)273.15 + celsiusTemperature;
            decimal Y = (a - 1 / kelvinInverted) / c;
            decimal X = MathEx.Sqrt(MathEx.Pow(b / (new decimal(3) * c), new decimal(3)) + MathEx.Pow(Y / new decimal(2), new decimal(2)));
            decimal R = MathEx.Exp(MathEx.Pow(X - Y / new decimal(2), 1m / 3m) - MathEx.Pow(X + Y / new decimal(2), 1m / 3m));
            return R;
        }

        /// <summary>
        /// Builds a 3×3 system with one row [1, ln R, ln³ R] per resistance and solves it against
        /// the inverted Kelvin references. The three solution rows become A, B and C, and only the
        /// first three entries of each array are used.
        /// </summary>
        private void RecalculateCoefficients(decimal[] Rs, double[] refs)
        {
            List<double[]> Rfunctions = new List<double[]>();

            Rfunctions.Add(GetFunctionVector(Rs[0]));
            Rfunctions.Add(GetFunctionVector(Rs[1]));
            Rfunctions.Add(GetFunctionVector(Rs[2]));

            Matrix systemMatrix = new Matrix(Rfunctions.ToArray());
            Vector resultsVector = new Vector(refs);

            Matrix coefficients = systemMatrix.Solve((Matrix)resultsVector);

            A = Convert.ToDecimal(coefficients[0, 0]);
            B = Convert.ToDecimal(coefficients[1, 0]);
            C = Convert.ToDecimal(coefficients[2, 0]);
        }

        /// <summary>
        /// Builds the Steinhart-Hart row for resistance r. Function and RecalculateCoefficients
        /// share it, so both use the same terms.
        /// </summary>
        private double[] GetFunctionVector(decimal r)
        {
            return new double[] { 1, Math.Log(Convert.ToDouble(r)), Math.Pow(Math.Log(Convert.ToDouble(r)), 3) };
        }
    }
}
