using DataNetBase.Sensors;

namespace MicroLabAPI.OpCodes
{
    public class SensorData
    {
        private SensorTypeEnum _SensorType;
        private ushort _SensorValue;

        private int Integer { get { return RefInteger; } }
        /// <summary>
        /// Negative fractions are treated as zero.
        /// </summary>
        private int Fraction { get { return (RefFraction < 0) ? 0 : RefFraction; } }
        public int RefInteger;
        public int RefFraction;
        public float CustomRealValue;
        /// <summary>
        /// The fraction digits are shifted right of the point, e.g. RefInteger 23, RefFraction 45
        /// gives 23.45; a fraction of exactly 10 gives 0.1 because the loop runs until it is below 1.
        /// </summary>
        public float RealValue
        {
            get
            {
                float Tmp = Fraction;
                while (Tmp >= 1) Tmp /= 10;
                return Integer + Tmp;
            }
        }

        public SensorTypeEnum SensorType { get { return _SensorType; } set { _SensorType = value; } }
        public ushort SensorValue { get { return _SensorValue; } set { _SensorValue = value; } }

        public SensorData()
        {
        }
    }
}
