using System;
using System.Linq;

namespace MicroLabAPI.Definitions.EC8xx
{
    /// <summary>
    /// Unit of a user-defined external sensor as the logger stores it: a 3-bit code (bits 4-6 of
    /// the unit byte). Custom means the name is kept as text; RESERVED is never sent.
    /// </summary>
    public enum ExternalSensorUnitEnum : byte
    {
        Custom = 0,
        Celsius = 1,
        Fahrenheit = 2,
        RelativeHumidity = 3,
        MilliAmpere = 4,
        Volt = 5,
        Pascal = 6,
        RESERVED = 7,
    }

    /// <summary>
    /// A unit the logger knows by code, with the name shown for it.
    /// </summary>
    [Serializable]
    public class UnitType
    {
        public string Name;
        public ExternalSensorUnitEnum Type;

        public UnitType(string Name, ExternalSensorUnitEnum Type)
        {
            this.Name = Name;
            this.Type = Type;
        }
    }

    /// <summary>
    /// The catalogue of the units a logger knows by code.
    /// </summary>
    public static class SensorDefinitions
    {
        private static readonly UnitType[] DefaultUnits =
        {
            new UnitType("°C", ExternalSensorUnitEnum.Celsius),
            new UnitType("°F", ExternalSensorUnitEnum.Fahrenheit),
            new UnitType("%RH", ExternalSensorUnitEnum.RelativeHumidity),
            new UnitType("mA", ExternalSensorUnitEnum.MilliAmpere),
            new UnitType("V", ExternalSensorUnitEnum.Volt),
            new UnitType("Pa", ExternalSensorUnitEnum.Pascal),
        };

        /// <summary>
        /// The unit with this code; null for Custom and RESERVED.
        /// </summary>
        public static UnitType GetDefaultUnit(ExternalSensorUnitEnum unit)
        {
            return DefaultUnits.FirstOrDefault(u => u.Type == unit);
        }

        /// <summary>
        /// The known unit of this name; null for a custom name.
        /// </summary>
        public static UnitType GetDefaultUnit(string unitName)
        {
            return DefaultUnits.FirstOrDefault(u => string.Equals(u.Name, unitName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
