/*
 * Fixed default A, B and C coefficients for the MicroLiteII external sensor, reported as a
 * three-point calibration. These differ from the EC8xx external values.
 */
using System;

namespace DataNetBase.Sensors.Calibrations.MicroLiteII
{
    [Serializable]
    public class ExternalNTC : CalibrationInformation
    {
        public override decimal DEFAULT_COEFF_A
        {
            get { return 0.001132777M; }
        }

        public override decimal DEFAULT_COEFF_B
        {
            get { return 0.0002335096M; }
        }

        public override decimal DEFAULT_COEFF_C
        {
            get { return 0.00000009026142M; }
        }

        public override PointCountEnum Points
        {
            get
            {
                return PointCountEnum.THREE_POINT;
            }
        }

        public ExternalNTC(SensorInformation parent) : base(parent) { }
        /// <summary>
        /// Parent-less constructor used by Generic to read the defaults.
        /// </summary>
        public ExternalNTC() { }
    }
}
