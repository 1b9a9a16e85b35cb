/*
 * Fixed default A, B and C coefficients for this internal sensor kind, marked as a three-point
 * calibration. The values match the MicroLiteII InternalNTC class.
 */
using System;

namespace DataNetBase.Sensors.Calibrations.EC8xx
{
    [Serializable]
    public class InternalNTC : CalibrationInformation
    {
        public override decimal DEFAULT_COEFF_A
        {
            get { return 0.0008832357M; }
        }

        public override decimal DEFAULT_COEFF_B
        {
            get { return 0.0002524509M; }
        }

        public override decimal DEFAULT_COEFF_C
        {
            get { return 0.0000001867763M; }
        }

        public override PointCountEnum Points
        {
            get
            {
                return PointCountEnum.THREE_POINT;
            }
        }

        public InternalNTC(SensorInformation parent) : base(parent) { }
        /// <summary>
        /// Used by Generic to read the defaults without a parent sensor.
        /// </summary>
        public InternalNTC() { }

    }
}
