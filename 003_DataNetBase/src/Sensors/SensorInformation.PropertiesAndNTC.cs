/*
 * Converts raw logger readings into physical sensor values and derives sensor ranges, calibration
 * and summary statistics for one sensor of a `SensorInformation`. Temperature conversion uses one
 * of two routes. When `Supports3PointCalibration` is set, it applies a closed-form formula with
 * `CalibrationInfo` coefficients. Otherwise it interpolates in NTC lookup tables passed in by thin
 * per-model wrappers, and `ConvertMicroXDigitalToTemperature` picks the wrapper by sensor type.
 * Range and naming helpers read either the shared `SystemSensorInfoList` or `DefinedSensorList`
 * for user-defined sensors. The statistics methods read the parallel `SampleTimeArray` and
 * `SampleValueArray` lists, which must have the same length.
 */
using AuxiliaryLibrary;
using DataNetBase.Devices;
using DataNetBase.Settings;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace DataNetBase.Sensors
{
	public partial class SensorInformation : ISerializable, IDeserializationCallback, ICloneableEx
	{
		#region SensorPropertiesToMirror

        /// <summary>
        /// Clean up the min max on sensor from documents when loaded
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void SortOutMinMax(int decimalPlaces, bool mivaraVer1)
        {
            // The limits come from the system definition for this sensor type, not from this
            // instance, so user calibration has not yet been applied to them.
            var systemMin = SystemSensorInfoList[SensorType].SensorMinimum;
            var systemMax = SystemSensorInfoList[SensorType].SensorMaximum;

            // The system limits are turned into raw counts with the system conversion, so the next
            // steps can re-express the same counts through this sensor's own conversion, offset
            // included.
            var digitalMin = SystemSensorInfoList[SensorType].GetDigitalValueFromSensorValue(systemMin, true, false);
            var digitalMax = SystemSensorInfoList[SensorType].GetDigitalValueFromSensorValue(systemMax, true, false);
  
            float tempMin, tempMax;
            if (!mivaraVer1)
            {
                // The same raw counts go back through this instance's conversion with the sensor
                // offset applied, which gives the limits as this sensor reports them.
                tempMin = GetSensorValueFromDigitalValue(digitalMin, true, false);
                tempMax = GetSensorValueFromDigitalValue(digitalMax, true, false);
                // `Convert.ToDecimal` throws on NaN, infinity or values outside the decimal range;
                // in that case the method returns early and the existing `SensorMinimum` and
                // `SensorMaximum` are left as they were.
                try
                {
                    Convert.ToDecimal(tempMin);
                    Convert.ToDecimal(tempMax);
                }
                catch
                {
                    return;
                }    
            }
            else
            {
                // In the version-1 path, the physical system limits are mapped through
                // `GetUserDefinedValue` directly, with no digital round trip and no decimal range
                // check.
                tempMin = GetUserDefinedValue(systemMin, true);
                tempMax = GetUserDefinedValue(systemMax, true);
            }

            // `decimal.Round` uses banker's rounding by default, so 2.345 at two places gives 2.34
            // and 2.355 gives 2.36.
            SensorMinimum = (float)decimal.Round((decimal)tempMin, decimalPlaces);
            SensorMaximum = (float)decimal.Round((decimal)tempMax, decimalPlaces);
            // A negative step in the conversion maps the system minimum above the system maximum;
            // swapping keeps `SensorMinimum` no greater than `SensorMaximum`.
            if (SensorMinimum > SensorMaximum)
            {
                var temp = SensorMaximum;
                SensorMaximum = SensorMinimum;
                SensorMinimum = temp;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        protected static double GetUTCOffsetTotalMinutes()
        {
            // The offset is read from the shared settings on every call, so a change to the
            // settings takes effect without refreshing any state here.
            return SettingsFile.BaseSettings.UTCOffset.TotalMinutes;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        protected static double GetReportUTCOffsetTotalMinutes()
        {
            return SettingsFile.BaseSettings.ReportUTCOffset.TotalMinutes;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool HoleFound(ushort Interval)
        {
            return false;
        }

        public SensorTypeEnum SensorType
        {
            get
            {
                return _SensorType;
            }
            set
            {
                _SensorType = value;
            }
        }

        /// <summary>
        /// Is the sensor a temperature type sensor
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsTemperatureSensor()
		{
			// Membership is an explicit list, so a new temperature sensor type is only recognised
			// once it is added here.
			if (SensorType == SensorTypeEnum.FirstExternalSensor ||
				SensorType == SensorTypeEnum.InternalDigitalTemperature ||
				SensorType == SensorTypeEnum.TCJ || SensorType == SensorTypeEnum.TCK ||
				SensorType == SensorTypeEnum.TCT || SensorType == SensorTypeEnum.ExternalNTC10K ||
                SensorType == SensorTypeEnum.InternalNTC_EC8xx || SensorType == SensorTypeEnum.InternalNTC_EC800_16Bit || SensorType == SensorTypeEnum.InternalNTC_MicroLiteII ||
                SensorType == SensorTypeEnum.ExternalNTC_EC8xx || SensorType == SensorTypeEnum.ExternalNTC_EC8xx_16Bit || SensorType == SensorTypeEnum.ExternalNTC_MicroLiteII ||
                SensorType == SensorTypeEnum.DewPoint || SensorType == SensorTypeEnum.TemperaturePT_100 || SensorType == SensorTypeEnum.PicoLiteTemperature ||
                SensorType == SensorTypeEnum.PicoLite2Temperature || SensorType == SensorTypeEnum.InternalNTC_MicroLiteI)
				return true;
			return false;
		}

        /// <summary>
        /// Is the sensor a humidity type sensor (RH)
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsHumidity
		{
			get
			{
				// The result depends only on the enum member's name: any type whose name contains
				// "Humidity" counts, and renaming a member changes the outcome.
				var name = SensorType.ToString();
				return name.Contains("Humidity");
			}
		}

        /// <summary>
        /// Is the sensor external
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsExternal
		{
			get
			{
				var name = SensorType.ToString();
				// The name prefix decides: every current-loop and voltage input type counts as
				// external, along with names beginning with "External" and `FirstExternalSensor`.
				return name.StartsWith("External") || name.StartsWith("Current") || name.StartsWith("Voltage") || SensorType == SensorTypeEnum.FirstExternalSensor;
			}
		}

        /// <summary>
        /// Get sensor description
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string GetSensorTypeName()
        {
            SystemSensorInformation systemInfo;
            // A user-defined sensor uses the defined-sensor list only when that list exists;
            // otherwise it falls back to the system entry for its `SensorType`.
            if (UserDefinedSensor && DefinedSensorList != null)
            {
                systemInfo = DefinedSensorList.GetDefinedSensorInfo(this);
            }
            else
                systemInfo = GetSystemSensorInfo(SensorType);
            if (systemInfo != null)
                return systemInfo.SensorName;
            // Callers get an empty string, not null, when neither source has an entry.
            return "";
        }

        /// <summary>
        /// Update sensor min max values
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool UpdateSensorMinMax()
        {
            SystemSensorInformation systemInfo;
            if (UserDefinedSensor && DefinedSensorList != null)
            {
                systemInfo = DefinedSensorList.GetDefinedSensorInfo(this);
            }
            else
                systemInfo = GetSystemSensorInfo(SensorType);
            // Fields are only overwritten when a definition is found; on false, `FormatString` and
            // the limits keep their previous values.
            if (systemInfo != null)
            {
                FormatString = systemInfo.FormatString;
                SensorMinimum = systemInfo.SensorMinimum;
                SensorMaximum = systemInfo.SensorMaximum;
            }
            else
            {
                return false;
            }

            return true;
        }
		#endregion

		#region Miscellaneous
		/// <summary>
		/// Gets the hash code
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Does this SensorInformation equal to another object
		/// </summary>
		/// <param name="oObject">The other object</param>
		public override bool Equals(object oObject)
		{
			// The `is` test is false for null, so `Equals(null)` returns false before any field is
			// read.
			if (!(oObject is SensorInformation))
				return false;
			SensorInformation objectInfo = oObject as SensorInformation;

			// Identity is existence, name, unit, type and input channel; sample data and min/max
			// limits are not compared, and calibration is only compared for user-defined sensors.
			if (SensorExists != objectInfo.SensorExists)
				return false;

			if (SensorName != objectInfo.SensorName)
				return false;

			if (SensorUnit != objectInfo.SensorUnit)
				return false;

			if (SensorType != objectInfo.SensorType)
				return false;

			if (SensorInput != objectInfo.SensorInput)
				return false;

			// This overload includes the unit check; for two non-user-defined sensors it always
			// passes.
			if (!SameUserDefinedSensorType(objectInfo))
				return false;

			return true;
		}

		/// <summary>
		/// Does this SensorInformation's sensor type equal to another SensorInformation's sensor type
		/// </summary>
		/// <param name="SensorInfo">The other SensorInformation</param>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool SameSensorType(SensorInformation SensorInfo)
		{
			// This matches on type plus user-defined calibration, ignoring name, input and
			// existence, unlike `Equals`.
			if (SensorType != SensorInfo.SensorType)
				return false;

			if (!SameUserDefinedSensorType(SensorInfo))
				return false;
			
			return true;
		}

		/// <summary>
		/// Does this SensorInformation's user defined sensor type equal to another SensorInformation's user defined sensor type
		/// </summary>
		/// <param name="SensorInfo">The other SensorInformation</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool SameUserDefinedSensorType(SensorInformation SensorInfo)
		{
			return SameUserDefinedSensorType(SensorInfo, true);
		}

        /// <summary>
        /// Does this SensorInformation's non-user defined sensor type equal to another SensorInformation's non-user defined sensor type
        /// </summary>
        /// <param name="SensorInfo">The other SensorInformation</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool SameNonDefinedSensorType(SensorInformation SensorInfo)
        {
            // Only the other sensor's `UserDefinedSensor` flag is tested; this instance's flag
            // does not affect the result.
            return !(SensorInfo.UserDefinedSensor) && SensorInfo.SensorType == SensorType;
        }

        /// <summary>
        /// Does this SensorInformation's user defined sensor type equal to another SensorInformation's user defined sensor type
        /// </summary>
        /// <param name="SensorInfo">The other SensorInformation</param>
        /// <param name="CheckUnit">Should the sensor unit be included in the check</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool SameUserDefinedSensorType(SensorInformation SensorInfo, bool CheckUnit)
        {
            // Differing user-defined flags never match; two non-user-defined sensors match here
            // regardless of their calibration fields.
            if (UserDefinedSensor != SensorInfo.UserDefinedSensor)
                return false;

            if (UserDefinedSensor)
            {
                #region Some of the sensors are user defined, hash 

                // When either side is attached to a device and this sensor has a non-zero
                // defined-sensor hash, the hash alone decides, and unit and calibration values are
                // ignored.
                if ((deviceInfo != null || SensorInfo.deviceInfo != null) && DefinedSensorHashCode != 0)
                {
                    if (DefinedSensorHashCode == SensorInfo.DefinedSensorHashCode)
                        return true;
                    return false;
                }

                #endregion

                // Without a usable hash, the sensors match only if unit (optional), start, step
                // and both defined points are exactly equal, with no tolerance on the float
                // comparisons.
                if (CheckUnit && SensorUnit != SensorInfo.SensorUnit)
                    return false;

                if (StartValue != SensorInfo.StartValue)
                    return false;

                if (StepValue != SensorInfo.StepValue)
                    return false;

                if (DefinedFirstValue != SensorInfo.DefinedFirstValue)
                    return false;

                if (DefinedSecondValue != SensorInfo.DefinedSecondValue)
                    return false;
            }
            return true;
        }

	    /// <summary>
		/// Calculate the start value and step size by two defined points
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)] public void CalculateGainOffset(bool mivaraVersion2)
		{
            #region new calibration

            if (mivaraVersion2)
            {
                // This is a straight line through the two user points. For logger 0 → 32 and
                // logger 100 → 212, the step is (32-212)/(0-100) = 1.8 and the start is 32 - 0·1.8
                // = 32.
                StepValue = (DisplayedUserDefinedFirstValue - DisplayedUserDefinedSecondValue) / (DisplayedLoggerFirstValue - DisplayedLoggerSecondValue);
                StartValue = DisplayedUserDefinedFirstValue - DisplayedLoggerFirstValue * StepValue;
            }
            #endregion

            #region old calibration
	        else
            {

                // The old scheme spreads the calibrated change over the system sensor's full count
                // of digital steps instead of storing the per-unit slope.
                var steps = SystemSensorInfoList[SensorType].NumberOfSteps;

                var tStepValue = (DisplayedUserDefinedFirstValue - DisplayedUserDefinedSecondValue) /
                                 (DisplayedLoggerFirstValue - DisplayedLoggerSecondValue);
                var tStartValue = DisplayedUserDefinedFirstValue -
                                  DisplayedLoggerFirstValue * tStepValue;

                float tempSensorMin = 0;
                // The value at the top of the input span is taken as 10 units for voltage types
                // and 20 for current types. Listed NTC types and any unlisted type keep 0. With
                // start 0 and slope 2 on a voltage type, the top value is 20.
                switch (SensorType)
                {
                    case SensorTypeEnum.Voltage0_10V_EC8xx:
                    case SensorTypeEnum.Voltage0_10V_MicroLiteII:
                    case SensorTypeEnum.Voltage0_10V_EC8xx_16Bit:
                        tempSensorMin = tStartValue + 10 * tStepValue;
                        break;
                    case SensorTypeEnum.Current4_20mA:
                    case SensorTypeEnum.Current4_20mA_EC8xx:
                    case SensorTypeEnum.Current4_20mA_MicroLiteII:
                    case SensorTypeEnum.Current4_20mA_EC8xx_16Bit:
                        tempSensorMin = tStartValue + 20 * tStepValue;
                        break;
                    case SensorTypeEnum.ExternalNTC_EC8xx:
                    case SensorTypeEnum.PicoLiteTemperature:
                    case SensorTypeEnum.ExternalNTC_MicroLiteII:
                    case SensorTypeEnum.InternalNTC_MicroLiteII:
                    case SensorTypeEnum.InternalNTC_MicroLiteI:
                        break;
                }

                // The step per digital count is the span divided by the step count. In the voltage
                // example with 1000 steps, 20/1000 gives 0.02. For NTC types the span is just
                // -start.
                var totalInversedSteps = tempSensorMin - tStartValue;
                StartValue = tStartValue;
                StepValue = (float)(totalInversedSteps / steps);
            }

	        #endregion
        }

        /// <summary>
		/// Calculate mean, max, min statistics given start and end time.
		/// </summary>
		/// <param name="StartDateTime">The start time</param>
		/// <param name="EndDateTime">The end time</param>
		/// <param name="NumberOfSamples">Out variable, number of samples</param>
		/// <param name="MinimumValue">Out variable, minimum value</param>
		/// <param name="MaximumValue">Out variable, maximum value</param>
		/// <param name="AverageValue">Out variable, average value</param>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool CalculateStatistics(ref DateTime StartDateTime, ref DateTime EndDateTime, ref int NumberOfSamples,
		                                ref double MinimumValue, ref double MaximumValue, ref double AverageValue)
		{
			// Both lists must be non-empty and the same length, because each index pairs a time
			// with a value.
			if (SampleTimeArray == null || SampleValueArray == null || SampleTimeArray.Count == 0 || SampleValueArray.Count == 0 || SampleTimeArray.Count != SampleValueArray.Count)
				return false;

			float sample;
			double Sum = 0;
			// The sentinels make the first counted sample replace both extremes; they are only
			// returned if no sample is counted, and then the method returns false.
			MinimumValue = Int32.MaxValue;
			MaximumValue = Int32.MinValue;
			AverageValue = 0;
			NumberOfSamples = 0;
			bool FirstScan = true;
			int i;
			for(i = 0; i < SampleTimeArray.Count; i ++)
			{
				// Samples before the start are skipped only until the first in-range one; that
				// sample's time is written back to `StartDateTime`. Later earlier-timed samples
				// would be counted, so the scan assumes ascending times.
				if (FirstScan)
				{
					if (SampleTimeArray[i] < StartDateTime)
						continue;
					StartDateTime = SampleTimeArray[i];
					FirstScan = false;
				}

                // The sample time is rebuilt from its components down to milliseconds, dropping
                // `Kind` and sub-millisecond ticks, so a sample only ticks past the end within the
                // same millisecond is still included. The scan stops at the first sample truly
                // past the end.
                if (SampleTimeArray[i] > EndDateTime)
                {
                    var tempDateTime = new DateTime(SampleTimeArray[i].Year, SampleTimeArray[i].Month, SampleTimeArray[i].Day,
                        SampleTimeArray[i].Hour, SampleTimeArray[i].Minute, SampleTimeArray[i].Second, SampleTimeArray[i].Millisecond);
                    if (tempDateTime > EndDateTime)
                    {
                        break;
                    }
                }

				sample = SampleValueArray[i];
				Sum += sample;
				if (sample > MaximumValue)
					MaximumValue = sample;
				if (sample < MinimumValue)
					MinimumValue = sample;
				NumberOfSamples ++;
			}

			// Returning false here means no sample fell at or after the start up to the end, and
			// the ref outputs hold the sentinels and zero.
			if (NumberOfSamples < 1)
				return false;
			// After a break, `i` is the first sample past the end, so `i - 1` is the last sample
			// counted; the actual span used is written back to the caller.
			if (i > 0)
				EndDateTime = SampleTimeArray[i - 1];
			else
				EndDateTime = StartDateTime;
			// Summing in double limits rounding drift from the float samples. For samples 1, 2 and
			// 4 the average is 7/3 ≈ 2.333.
			AverageValue = Sum / NumberOfSamples;
			return true;
		}

        /// <summary>
        /// Calculate mean, max, min statistics
        /// </summary>
        /// <param name="NumberOfSamples">Out variable, number of samples</param>
        /// <param name="MinimumValue">Out variable, minimum value</param>
        /// <param name="MaximumValue">Out variable, maximum value</param>
        /// <param name="AverageValue">Out variable, average value</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool CalculateReportStatistics(ref int NumberOfSamples, ref double MinimumValue, ref double MaximumValue, ref double AverageValue)
        {
            if (SampleTimeArray == null || SampleValueArray == null || SampleTimeArray.Count == 0 || SampleValueArray.Count == 0 || SampleTimeArray.Count != SampleValueArray.Count)
                return false;

            float sample;
            double Sum = 0;
            MinimumValue = Int32.MaxValue;
            MaximumValue = Int32.MinValue;
            AverageValue = 0;
            NumberOfSamples = 0;
            // Unlike `CalculateStatistics`, there is no time window: every stored sample is
            // counted.
            for (var i = 0; i < SampleTimeArray.Count; i++)
            {
                sample = SampleValueArray[i];
                Sum += sample;
                if (sample > MaximumValue)
                    MaximumValue = sample;
                if (sample < MinimumValue)
                    MinimumValue = sample;
                NumberOfSamples++;
            }

            // The earlier non-empty check guarantees `NumberOfSamples` is at least one, so the
            // division is safe.
            AverageValue = Sum / NumberOfSamples;
            return true;
        }
		#endregion

        #region Static Helper functions

        /// <summary>
        /// Finds the position in the array of a digital value
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static int FindDigitalValuePositionInArray(ushort[] DigitalArray, uint Value)
        {
            // Scans forward to the first element greater than `Value` and returns the index before
            // it. For {10,20,30}, value 25 gives 1, value 5 gives 0, value 40 gives 2. An empty
            // array gives 0.
            var temp = 0;
            var found = false;
            while (temp < DigitalArray.Length && !found)
            {
                if (DigitalArray[temp] > Value)
                    found = true;
                else
                    temp++;
            }
            if (temp != 0)
                return temp - 1;
            return 0;
        }

        /// <summary>
        /// Finds the position in the array of a digital value
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static int ReverseFindDigitalValuePositionInArray(ushort[] DigitalArray, uint Value)
        {
            // Scans from the end for the last element greater than `Value`. For {30,20,10} and
            // value 15, index 2 (10) fails and index 1 (20) matches, giving 1. It returns 0 when
            // nothing is greater or the array is empty.
            var temp = DigitalArray.Length - 1;
            var found = false;
            while (temp >= 0 && !found)
            {
                if (DigitalArray[temp] > Value)
                    found = true;
                else
                    temp--;
            }
            if (temp < 0)
                return 0;
            return temp;
        }


        /// <summary>
        /// Get Humidity compensated value using Look Up Table
        /// </summary>
        /// <param name="digitalValue">the not yet compensated digitalRH value</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float GetCompensatedHumidityValueFromDigitalAndTemperature(ushort digitalValue, float temperatureValue)
        {
            // With this setting on, compensation is bypassed and the raw count is returned as the
            // value.
            if (SettingsFile.BaseSettings.VoltageIntoBatterySensor)
                return digitalValue;

            // The temperature correction scales linearly with the distance from 25 degrees, using
            // a slope that itself depends on the raw count. At exactly 25 degrees, the plain
            // converted humidity is returned.
            double cRH = ((temperatureValue - 25) * (RHCompensated.t1 + RHCompensated.t2 * digitalValue)) + GetSensorValueFromDigitalValue(digitalValue, true, false);
            if (cRH > 100)
                cRH = 100;
            else if (cRH < 0)
                cRH = 0;
            // After clamping to 0–100, rounding is half-up to two decimals: 45.678 becomes
            // floor(4568.3)/100 = 45.68.
            return Convert.ToSingle(Math.Floor(cRH * 100 + 0.5) / 100); 
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float ConvertEC8xxDigitalToInternalNTCTemperature(uint Val, out int Integer, out int Fraction)
        {
            // The EC8xx and MicroLite II wrappers differ only in the lookup table they pass; the
            // internal-NTC tables are indexed from -40 degrees.
            return ConvertMicroXDigitalToInternalNTCTemperature(Val, out Integer, out Fraction, Table_Int_NTC_EC8xx);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float ConvertMicroLiteIIDigitalToInternalNTCTemperature(uint Val, out int Integer, out int Fraction)
        {
            return ConvertMicroXDigitalToInternalNTCTemperature(Val, out Integer, out Fraction, Table_Int_NTC_MLII);
        }

        
        /// <summary>
        /// Convert a digital value to his internal thermistor in Celsius degrees. 
        /// Always take the first 3 decimal digits (do not round up)
        /// </summary>
        /// <param name="Val">The digital value</param>
        /// <param name="Integer">The integer part of the digital temperature value</param>
        /// <param name="Fraction">The fraction part of the digital temperature value</param>
        /// <param name="Table_Values">The specific NTC thermistor table array</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float ConvertMicroXDigitalToInternalNTCTemperature(uint Val, out int Integer, out int Fraction, ushort[] Table_Values)
        {
            // With three-point calibration, the lookup tables are ignored and the temperature is
            // computed from `CalibrationInfo` coefficients.
            if (Supports3PointCalibration)
            {
                #region long way to convert digital value to temperature value

                try
                {
                    double test, ln;

                   test = Val;
                    // External 16-bit EC8xx readings reach this shared path through the external
                    // converter, and they use a different raw-to-log-argument formula from all
                    // other types.
                    if (SensorType == SensorTypeEnum.ExternalNTC_EC8xx_16Bit)
                    {
                        test *=  1.024;
                        ln = 16320 / test;
                        ln = ln * 32767 - 9000;
                    }
                    else
                        ln = 327680000 / test - 5000;
 
 
                    // A non-positive log argument makes `Math.Log` return NaN or negative
                    // infinity, and `Convert.ToDecimal` then throws an overflow exception.
                    decimal rln = Convert.ToDecimal(Math.Log(ln));

                    decimal temp3Result = rln * rln * rln;
                    temp3Result *= CalibrationInfo.C;

                    decimal temp2Result = rln * CalibrationInfo.B;

                    // This is the Steinhart–Hart form 1/T = A + B·ln + C·ln³, giving T in kelvin.
                    decimal tVal = CalibrationInfo.A + temp2Result + temp3Result;
                    // The decimal constructor builds 27315 with scale 2, i.e. 273.15, converting
                    // kelvin to Celsius; `Integer` and `Fraction` are zero on this path.
                    decimal result = 1 / tVal - new decimal(27315, 0, 0, false, 2);
                    Fraction = Integer = 0;
                    return (float)result;
                }
                catch (Exception ex)
                {
                    // The error is written to the console and rethrown;
                    // `ConvertMicroXDigitalToTemperature` turns any such exception into NaN.
                    Console.Write(ex.Message);
                    throw ex;
                }
                #endregion
            }

            Integer = 0;
            Fraction = 0;
            // Clamping into the table's range ensures index 0 always hits `continue`, so `i - 1`
            // is never negative inside the loop.
            if (Val < Table_Values[0])
                Val = Table_Values[0];
            else if (Val > Table_Values[Table_Values.Length - 1])
                Val = Table_Values[Table_Values.Length - 1];

            uint CValue;
            uint PValue;
            long DiffVal;
            int i;
            // The loop assumes a 121-entry table with one entry per whole degree, where index k
            // stands for k-40 degrees. It stops at the first entry above the reading and
            // interpolates from the entry below.
            for (i = 0; i < 121; i++)
            {
                CValue = Table_Values[i];
                if (Val >= CValue)
                    continue;
                PValue = Table_Values[i - 1];
                DiffVal = CValue - PValue;
                // Below zero, the fraction is measured down from the upper entry and then
                // complemented, so adding it to the negative integer stays correct. If the reading
                // equals the lower entry, the result is exactly i-41.
                if (i <= 40)
                {
                    Integer = i - 41;
                    if (DiffVal <= CValue - Val)
                    {
                        Fraction = 0;
                        break;
                    }

                    // Example at i = 40 with entries 100 apart and the reading 30 below the upper
                    // one: `GetNTCDiffTableValue(100)` = 100, so 30·100/10 = 300, and 1000-300 =
                    // 700, giving -1 + 0.70 = -0.30.
                    PValue = GetNTCDiffTableValue(DiffVal);
                    DiffVal = CValue  - Val;
                    Fraction = Convert.ToInt16(DiffVal * PValue);
                    Fraction = Fraction / 10;
                    if (Fraction > 999)
                        Fraction = 999;
                    Fraction = 1000 - Fraction;
                    break;
                }

                // At or above zero the interpolation runs up from the lower entry. With i = 45,
                // entries 20 apart and the reading 5 above the lower one: 10000/20 = 500, 5·500/10
                // = 250, giving 4.25.
                Integer = i - 41;
                CValue = (GetNTCDiffTableValue(DiffVal));
                DiffVal = Val - PValue;
                Fraction = Convert.ToInt16(DiffVal * CValue);
                Fraction = Fraction / 10;
                if (Fraction > 999)
                    Fraction = 999;
                break;
            }
            // A reading clamped to the last entry never finds a larger one, so it maps to the top
            // entry's whole degree, 121-41 = 80.
            if (i == 121)
                Integer = i - 41;
            // `Fraction` is in thousandths, but the integer division by 10 drops the third digit,
            // so 257 contributes 0.25.
            var tFrac = Fraction / 10 / 100.0F;
            float val = Integer + tFrac;
           return val;
        }

        private uint GetNTCDiffTableValue(long Diff)
        {
            // The differences come from ascending tables, so a negative value means the table is
            // out of order and an exception is thrown.
            if (Diff < 0)
                throw new Exception("Diff cannot be 0");
            if (Diff == 0)
                return 0;
            // The reciprocal is scaled by 10000 and truncated: 20 gives 500, 3 gives 3333. A zero
            // difference gives 0, making the fraction zero.
            return (uint)((1f / Diff) * 10000);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float ConvertEC8xxDigitalToExternalNTCTemperature(uint Val, out int Integer, out int Fraction, bool bit16)
        {
            // `bit16` only picks which EC8xx external table is used.
            return ConvertMicroXDigitalToExternalNTCTemperature(Val, out Integer, out Fraction, bit16 ? Table_Ext_NTC_EC8xx_16Bit : Table_Ext_NTC_EC8xx);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float ConvertMicroLiteIIDigitalToExternalNTCTemperature(uint Val, out int Integer, out int Fraction)
        {
            return ConvertMicroXDigitalToExternalNTCTemperature(Val, out Integer, out Fraction, Table_Ext_NTC_MLII);
        }
       
        /// <summary>
        /// Convert a digital value to his external thermistor in Celsius degrees. 
        /// Always take the first 3 decimal digits (do not round up)
        /// </summary>
        /// <param name="Val">The digital value</param>
        /// <param name="Table_Values">The specific NTC thermistor table array</param>
        /// <param name="Integer">The integer part of the digital temperature value</param>
        /// <param name="Fraction">The fraction part of the digital temperature value</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float ConvertMicroXDigitalToExternalNTCTemperature(uint Val, out int Integer, out int Fraction, ushort[] Table_Values)
        {
            // With three-point calibration, the shared formula in the internal converter is used
            // and `Table_Values` is ignored.
            if (Supports3PointCalibration)
            {
                return ConvertMicroXDigitalToInternalNTCTemperature(Val, out Integer, out Fraction, Table_Values);
            }
            Fraction = 0;
            Integer = 0;

            // Clamping keeps index 0 on the `continue` path, so `Table_Values[i - 1]` stays in
            // bounds.
            if (Val < Table_Values[0])
                Val = Table_Values[0];
            else if (Val > Table_Values[Table_Values.Length - 1])
                Val = Table_Values[Table_Values.Length - 1];

            long DiffVal;
            uint PValue;
            uint CValue;
            int i;
            for(i = 0; i < Table_Values.Length; i ++)
            {
                CValue = Table_Values[i];
                if (Val >= CValue) 
                    continue;
                PValue = Table_Values[i -1];
                DiffVal = CValue - PValue;
                // The boundary between the below-zero and above-zero interpolation comes from
                // `LOWEST_MINIMUM`; the lower branch mirrors the internal converter's complemented
                // fraction.
                if (i <= LOWEST_MINIMUM)
                {
                    Integer = i - LOWEST_MINIMUM - 1;
                    if (DiffVal <= CValue - Val)
                    {
                        Fraction = 0;
                        break;
                    }

                    PValue = GetNTCDiffTableValue(DiffVal);
                    DiffVal = CValue - Val;
                    Fraction = Convert.ToInt16(DiffVal * PValue);
                    Fraction = Fraction / 10;
                    if (Fraction > 999)
                        Fraction = 999;
                    Fraction = 1000 - Fraction;
                    break;
                }

                // Above the boundary, index k stands for k-50 degrees, with interpolation up from
                // the lower entry as in the internal converter.
                Integer = i - 51;
                CValue = GetNTCDiffTableValue(DiffVal);
                DiffVal = Val - PValue;
                Fraction = Convert.ToInt16(DiffVal * CValue);
                Fraction = Fraction / 10;
                if (Fraction > 999)
                    Fraction = 999;
                break;
            } 
            // A reading at the table's last entry maps to that entry's whole degree, `Length`-51.
            if (i == Table_Values.Length)
                Integer = i - 51;
            var tFrac = Fraction/10/100.0F;
            float val = Integer + tFrac;
            return val;
        }

        /// <summary>
        /// Converte micro digital value to temperature
        /// </summary>
        /// <param name="Val">The digital value</param>
        /// <param name="SensorType">The thermistor sensor type</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float ConvertMicroXDigitalToTemperature(uint Val, SensorTypeEnum SensorType)
        {
            try
            {
                int Int, Frac;
                // The out parts are discarded; only the float is returned, and the table is chosen
                // by the given `SensorType`, not by the instance's type.
                switch (SensorType)
                {
                    case SensorTypeEnum.InternalNTC_EC8xx:
                    case SensorTypeEnum.InternalNTC_EC800_16Bit:
                        return ConvertEC8xxDigitalToInternalNTCTemperature(Val, out Int, out Frac);
                    case SensorTypeEnum.InternalNTC_MicroLiteII:
                        return ConvertMicroLiteIIDigitalToInternalNTCTemperature(Val, out Int, out Frac);
                    case SensorTypeEnum.ExternalNTC_EC8xx:
                        return ConvertEC8xxDigitalToExternalNTCTemperature(Val, out Int, out Frac, false);
                    case SensorTypeEnum.ExternalNTC_EC8xx_16Bit:
                        return ConvertEC8xxDigitalToExternalNTCTemperature(Val, out Int, out Frac, true);
                    case SensorTypeEnum.ExternalNTC_MicroLiteII:
                        return ConvertMicroLiteIIDigitalToExternalNTCTemperature(Val, out Int, out Frac);
                    default:
                        throw new Exception("Sensor type doesn't exist");
                }


            }
            catch (Exception)
            {
                // NaN signals either an unsupported sensor type or a conversion failure; no
                // exception reaches the caller.
                return Single.NaN;
            }
        }

        /// <summary>
        /// Get NTC value from digital value
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float GetNTCValueFromDigitalValue(ushort DigitalValue)
        {
            ushort ind = 0;
            ushort CadcVal = 0;
            ushort PadcVal = 0;
            int DiffVal = 0;
            int Integer = 0;
            double Fraction = 0;
            var temp = 160f;
            // The 16-bit table has 221 entries, one per degree, where index k stands for k-60
            // degrees.
            for (ind = 0; ind < 221; ind++)
            {
                CadcVal = Table_ADC_Val_16BIT[ind];
                if (DigitalValue >= CadcVal)
                    continue;
            	
                // A reading below the first entry maps to the table floor of -60 without
                // interpolation.
                if (ind == 0)
                {
                    temp = -60F;
                }
                else 
                {
                    PadcVal = Table_ADC_Val_16BIT[ind - 1];
                    DiffVal = CadcVal - PadcVal;
                    // Below zero, the distance down from the upper entry is interpolated and the
                    // whole result is negated. At ind 60, halfway between entries, this gives
                    // -0.5. A reading equal to the lower entry gives -(60-ind+1).
                    if (ind <= 60)
                    {
                        Integer = 60 - ind;
                        if (DiffVal > CadcVal - DigitalValue)
                        {
                            // The per-difference scale comes from a table indexed by the raw gap
                            // between neighbouring entries, so every gap must be a valid index
                            // into `Table_ADC_DIFF_VAL_16BIT`.
                            PadcVal = Table_ADC_DIFF_VAL_16BIT[DiffVal];
                            DiffVal = CadcVal - DigitalValue;
                            Fraction = (DiffVal * PadcVal) / 10d;
                            if (Fraction > 999)
                                Fraction = 999;
                        }
                        else
                        {
                            Integer++;
                            Fraction = 0;
                        }
                        Integer = Integer * -1;
                        Fraction *= -1;
                    }
                    else
                    {
                        // Above zero, the interpolation runs up from the lower entry. At ind 70,
                        // the integer is 9 and a fraction of 250 gives 9.25.
                        Integer = ind - 61;
                        CadcVal = Table_ADC_DIFF_VAL_16BIT[DiffVal];
                        DiffVal = DigitalValue - PadcVal;
                        Fraction = (DiffVal * CadcVal) / 10d;
                        if (Fraction > 999)
                            Fraction = 999;
                    }
                    double tempInt = Integer;                   
                    // Unlike the MicroX converters, the fraction keeps three decimals here because
                    // it is divided as a double.
                    temp = (float)(tempInt + (Fraction / 1000));
                }
                break;
            }
            // If no entry exceeds the reading, the loop never breaks into a result and the
            // starting value of 160 is returned as the ceiling.
            return temp;
        }

        /// <summary>
        /// Get sensor value from digital value
        /// Notice: By raw singularities, external thermistor 10K and dew point based humidity are giving invalid readings
        /// Must use the overloaded function GetNTCValueFromDigitalValue at these situations 
        /// </summary>
        /// <param name="DigitalValue">The digital value</param>
        /// <param name="WithSensorOffset">Return system value with offset (in regards to SensorInformation.StartValue and SensorInformation.StepValue)</param>
        /// <param name="InCalibrationMode">Return system value without offset (in regards to SensorInformation.StartValue and SensorInformation.StepValue)</param>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float GetSensorValueFromDigitalValue(uint DigitalValue, bool WithSensorOffset, bool InCalibrationMode)
        {
            // The instance's `UserDefinedSensor` flag decides which conversion the four-argument
            // overload applies.
            return GetSensorValueFromDigitalValue(DigitalValue, WithSensorOffset, InCalibrationMode, UserDefinedSensor);
        }
        #endregion
    }
}
