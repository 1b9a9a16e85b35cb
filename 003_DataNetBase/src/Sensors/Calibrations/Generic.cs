/*
 * Calibration for sensors without a dedicated class. Its default coefficients are borrowed from
 * the EC8xx or MicroLiteII class that matches the parent's sensor type, and it always declares a
 * two-point calibration.
 */
using System;
using DataNetBase.Sensors.Calibrations.EC8xx;

namespace DataNetBase.Sensors.Calibrations
{
    [Serializable]
    public class Generic : CalibrationInformation
    {
        public override decimal DEFAULT_COEFF_A
        {
            get
            {
                // Parent must be set, which the only constructor provides. Each read builds a
                // fresh parent-less instance just to take its constant.
                switch (Parent.SensorType)
                {
                    case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
                        return new ExternalNTC().DEFAULT_COEFF_A;
                    case SensorTypeEnum.InternalNTC_EC800_16Bit:
                        return new InternalNTC().DEFAULT_COEFF_A;
                    // The MicroLiteII prefix is needed because the using directive makes the bare
                    // names ExternalNTC and InternalNTC resolve to the EC8xx classes.
                    case SensorTypeEnum.ExternalNTC_MicroLiteII:
                        return new MicroLiteII.ExternalNTC().DEFAULT_COEFF_A;
                    case SensorTypeEnum.InternalNTC_MicroLiteII:
                        return new MicroLiteII.InternalNTC().DEFAULT_COEFF_A;
                }
                // Any other sensor type gets zero, so all three coefficients are zero for it.
                return decimal.Zero;
            }
        }

        public override decimal DEFAULT_COEFF_B
        {
            get
            {
                // Uses the same type-to-class mapping as coefficient A.
                switch (Parent.SensorType)
                {
                    case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
                        return new ExternalNTC().DEFAULT_COEFF_B;
                    case SensorTypeEnum.InternalNTC_EC800_16Bit:
                        return new InternalNTC().DEFAULT_COEFF_B;
                    case SensorTypeEnum.ExternalNTC_MicroLiteII:
                        return new MicroLiteII.ExternalNTC().DEFAULT_COEFF_B;
                    case SensorTypeEnum.InternalNTC_MicroLiteII:
                        return new MicroLiteII.InternalNTC().DEFAULT_COEFF_B;
                }
                return decimal.Zero;
            }
        }

        public override decimal DEFAULT_COEFF_C
        {
            get
            {
                switch (Parent.SensorType)
                {
                    case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
                        return new ExternalNTC().DEFAULT_COEFF_C;
                    case SensorTypeEnum.InternalNTC_EC800_16Bit:
                        return new InternalNTC().DEFAULT_COEFF_C;
                    case SensorTypeEnum.ExternalNTC_MicroLiteII:
                        return new MicroLiteII.ExternalNTC().DEFAULT_COEFF_C;
                    case SensorTypeEnum.InternalNTC_MicroLiteII:
                        return new MicroLiteII.InternalNTC().DEFAULT_COEFF_C;
                }
                return decimal.Zero;
            }
        }

        public override PointCountEnum Points
        {
            get
            {
                // Two-point even when the borrowed coefficients come from classes that report
                // three-point.
                return PointCountEnum.TWO_POINT;
            }
        }

        public Generic(SensorInformation parent) : base(parent) { }
    }
}
