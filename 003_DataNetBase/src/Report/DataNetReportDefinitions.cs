/*
 * Serializable report settings: a unit selection keyed by serial number, and a histogram range
 * built from a sensor's limits.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;

using DataNetBase.Sensors;

namespace DataNetBase.Report
{
	[Serializable]
	public class ReportUnitStruct
	{
		public uint SerialNumber;
		public bool Selected;
		public ReportUnitStruct(uint SerialNumber, bool Selected)
		{
			this.SerialNumber = SerialNumber;
			this.Selected = Selected;
		}
	}

	[Serializable()]
	public class SensorHistogramInformation
	{
		public short DefinedSensorIndex;

		/// <summary>
		/// Not serialized and not set by the constructor, so it is null after construction or
		/// deserialization.
		/// </summary>
		[NonSerialized]
		public SystemSensorInformation SensorInfo = null;

		public SensorTypeEnum SensorType;
		public float StartValue;
		public float BinWidth;
		public float EndValue;

		[NonSerialized]
		public int RowIndex;

		public SensorHistogramInformation(SystemSensorInformation SystemSensorInfo, bool CelsiusMode)
		{
			DefinedSensorIndex = SystemSensorInfo.Index;
			SensorType = SystemSensorInfo.SensorType;

			// Temperature sensors get Fahrenheit ends unless CelsiusMode is set; other sensors
			// keep their raw limits.
			if (SystemSensorInfo.IsTemperatureSensor() && !CelsiusMode)
			{
				StartValue = TemperatureConverter.CelsiusToFahrenheit(SystemSensorInfo.SensorMinimum);
				EndValue = TemperatureConverter.CelsiusToFahrenheit(SystemSensorInfo.SensorMaximum);
			}
			else
			{
				StartValue = SystemSensorInfo.SensorMinimum;
				EndValue = SystemSensorInfo.SensorMaximum;
			}

            // Width is 5% of the unconverted span: limits 0 to 100 give 5, even when the ends
            // become 32 and 212.
            BinWidth = (float) ( (SystemSensorInfo.SensorMaximum - SystemSensorInfo.SensorMinimum) * 0.05);
		}
	}
}
