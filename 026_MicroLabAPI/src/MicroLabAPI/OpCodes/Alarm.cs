/*
 * Holds an alarm's low and high thresholds and gives them out in a form ready for comparison. For
 * a temperature sensor set to Fahrenheit, the corrected values are converted to Celsius through a
 * float. In every other case the stored fraction is returned unchanged.
 */
using System;

namespace MicroLabAPI.OpCodes
{
    [Serializable]
    public struct Alarm
    {
        public AuxiliaryLibrary.MathLib.IntegerFraction Low;
        public AuxiliaryLibrary.MathLib.IntegerFraction High;
        public Boolean Fahrenheit { get; set; }
        public Boolean TemperatureSensor { get; set; }
        public Boolean Active { get; set; }

        /// <summary>
        /// There are three cases. A non-temperature sensor returns Low as is, a temperature sensor
        /// in Fahrenheit returns a new converted fraction, and any other temperature sensor returns
        /// Low as is.
        /// </summary>
        public AuxiliaryLibrary.MathLib.IntegerFraction CorrectedLow
        {
            get
            {
                if (!TemperatureSensor)
                {
                    return Low;
                }
                if (Fahrenheit)
                {
                    return new AuxiliaryLibrary.MathLib.IntegerFraction(DataNetBase.TemperatureConverter.FahrenheitToCelsius(Low.ToFloat()));
                }
                else
                {
                    return Low;
                }
            }
        }

        /// <summary>
        /// Follows the same three cases as CorrectedLow, applied to High.
        /// </summary>
        public AuxiliaryLibrary.MathLib.IntegerFraction CorrectedHigh
        {
            get
            {
                if (!TemperatureSensor)
                {
                    return High;
                }
                if (Fahrenheit)
                {
                    return new AuxiliaryLibrary.MathLib.IntegerFraction(DataNetBase.TemperatureConverter.FahrenheitToCelsius(High.ToFloat()));
                }
                else
                {
                    return High;
                }
            }
        }



    }
}
