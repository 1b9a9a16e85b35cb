/*
 * Supplies fixed default A, B and C calibration coefficients for this sensor kind and reports a
 * three-point calibration.
 */
using System;

namespace DataNetBase.Sensors.Calibrations.EC8xx
{
    [Serializable]
    public class ExternalNTC : CalibrationInformation
    {
        public override decimal DEFAULT_COEFF_A
        {
            get { return 0.001163229M; }
        }

        public override decimal DEFAULT_COEFF_B
        {
            get { return 0.0002284257M; }
        }

        public override decimal DEFAULT_COEFF_C
        {
            get { return 0.0000001060476M; }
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
        /// This parent-less constructor lets Generic create a throwaway instance just to read these
        /// defaults.
        /// </summary>
        public ExternalNTC() { }
    }
}
