using System;
using System.ComponentModel;

namespace DataNetBase
{
    /// <summary>
    /// Contains several tools to convert from Celsius to Fahrenheit and viceversa.
    /// </summary>
    [Browsable(false)][EditorBrowsable(EditorBrowsableState.Never)]
    public static class TemperatureConverter
    {
        /// <summary>
        /// Convert a temperature Celsius into Fahrenheit as double.
        /// </summary>
        /// <param name="temperatureCelsius">A temperature Celsius.</param>
        /// <returns>The <paramref name="temperatureCelsius"/> in Fahrenheit.</returns>
        public static double CelsiusToFahrenheit(string temperatureCelsius)
        {
            // double.Parse uses the current culture's decimal separator. It throws on null or
            // unreadable text.
            double cel = double.Parse(temperatureCelsius);

            // The calculation is done in double, for example 25 becomes 25 * 9 / 5 + 32 = 77.
            double fah = cel * 9 / 5 + 32;

            return fah;
        }

        /// <summary>
        /// Converts a temperature Celsius into Fahrenheit as decimal.
        /// </summary>
        /// <param name="Celsius">A temperature Celsius.</param>
        /// <returns>The <paramref name="Celsius"/> in Fahrenheit.</returns>
        public static decimal CelsiusToFahrenheit(decimal Celsius)
        {
            // Decimal keeps exact tenths, for example 37 becomes 37 * 9 / 5 + 32 = 98.6.
            return Celsius * 9 / 5 + 32;
        }

        /// <summary>
        /// Converts a temperature Celsius into Fahrenheit as double.
        /// </summary>
        /// <param name="Celsius">A temperature Celsius.</param>
        /// <returns>The <paramref name="Celsius"/> in Fahrenheit.</returns>
        public static double CelsiusToFahrenheit(double Celsius)
        {
            // This goes through decimal, so NaN, infinity, or a magnitude beyond the decimal range
            // throws OverflowException instead of returning a double.
            return Convert.ToDouble(CelsiusToFahrenheit((decimal)Celsius));
        }

        /// <summary>
        ///  Converts a temperature Celsius into Fahrenheit as float.
        /// </summary>
        /// <param name="Celsius">A temperature Celsius.</param>
        /// <returns>The <paramref name="Celsius"/> in Fahrenheit.</returns>
        public static float CelsiusToFahrenheit(float Celsius)
        {
            // Like the double overload, NaN or infinity throws OverflowException when cast to
            // decimal.
            return Convert.ToSingle(CelsiusToFahrenheit((decimal)Celsius));
        }

        /// <summary>
        /// Converts a temperature Fahrenheit into Celsius as decimal.
        /// </summary>
        /// <param name="Fahrenheit">A temperature Fahrenheit.</param>
        /// <returns>The <paramref name="Fahrenheit"/> in Celsius.</returns>
        public static decimal FahrenheitToCelsius(decimal Fahrenheit)
        {
            // Subtracting 32 comes before scaling, for example 98.6 becomes 66.6 * 5 / 9 = 37 and
            // 212 becomes 100.
            return (Fahrenheit - 32) * 5 / 9;
        }

        /// <summary>
        /// Converts a temperature Fahrenheit into Celsius as double.
        /// </summary>
        /// <param name="Fahrenheit">A temperature Fahrenheit.</param>
        /// <returns>The <paramref name="Fahrenheit"/> in Celsius.</returns>
        public static double FahrenheitToCelsius(double Fahrenheit)
        {
            return Convert.ToDouble( FahrenheitToCelsius((decimal)Fahrenheit) );
        }

        /// <summary>
        /// Converts a temperature Fahrenheit into Celsius as float.
        /// </summary>
        /// <param name="Fahrenheit">A temperature Fahrenheit.</param>
        /// <returns>The <paramref name="Fahrenheit"/> in Celsius.</returns>
        public static float FahrenheitToCelsius(float Fahrenheit)
        {
            return Convert.ToSingle(FahrenheitToCelsius((decimal)Fahrenheit));
        }

        /// <summary>
        /// Converts a temperature Fahrenheit given as a string into Celsius.
        /// </summary>
        /// <param name="temperatureFahrenheit">A temperature Fahrenheit.</param>
        /// <returns>The <paramref name="temperatureFahrenheit"/> in Celsius.</returns>
        public static double FahrenheitToCelsius(string temperatureFahrenheit)
        {
            // Unlike the numeric overloads, this one calculates in double, so its last digits can
            // differ from the decimal path.
            double fah = double.Parse(temperatureFahrenheit);

            double cel = (fah - 32) * 5 / 9;

            return cel;
        }

        /// <summary>
        /// Converts a temperature difference (offset) in Fahrenheit into Celsius.
        /// </summary>
        /// <param name="NewOffset">A temperature offset in Fahrenheit.</param>
        /// <returns>The offset in Celsius.</returns>
        public static object FahrenheitToCelsiusAbs(float NewOffset)
        {
            // A difference is only scaled, without subtracting 32, so an offset of 18 becomes 10.
            // The result is a boxed float that callers must unbox.
            return NewOffset / 1.8f;
        }
    }
}
