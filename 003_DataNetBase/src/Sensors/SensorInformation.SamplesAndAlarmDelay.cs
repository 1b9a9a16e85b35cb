/*
 * Serializes a sensor's settings, keeps its readings as two parallel lists sorted by time, and
 * returns the last reading or a calibration-mode dummy reading, converted to Fahrenheit when
 * settings ask. It also runs one alarm-delay worker thread per level (High, Low, None).
 * InitializeAlarmDelay creates these threads unstarted. StartAlarmDelay starts a level's thread
 * through StartAlarmDelayAux, which hands the sensor and the level to the delegate as one object
 * array. StopAlarmDelay aborts whichever threads are busy. The remaining members find matching
 * sensors, compare readings within a tolerance, and convert between user-defined and plain values
 * by switching UserDefinedSensor off and on around the digital-value conversions.
 */
#region

using System;
using AuxiliaryLibrary;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Dialogs;
using DataNetBase.Settings;

#endregion

namespace DataNetBase.Sensors
{
    public partial class SensorInformation : ISerializable, IDeserializationCallback, ICloneableEx
    {
        /// <summary>
        /// Each property is stored under its own name as the key, and a reader of this
        /// SerializationInfo must use the same keys. Any exception is written to the log and not
        /// rethrown, so the info can be left partly filled.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("SensorName", SensorName, typeof(string));
                info.AddValue("SensorUnit", SensorUnit, typeof(string));
                info.AddValue("FormatString", FormatString, typeof(string));
                info.AddValue("SensorInput", SensorInput, typeof(byte));
                info.AddValue("DefinedSensorDecimalPointLocation", DefinedSensorDecimalPointLocation, typeof(byte));
                info.AddValue("HighAlarmValue", HighAlarmValue, typeof(float));
                info.AddValue("LowAlarmValue", LowAlarmValue, typeof(float));
                info.AddValue("HighWarningValue", HighWarningValue, typeof(float));
                info.AddValue("LowWarningValue", LowWarningValue, typeof(float));
                info.AddValue("StartValue", StartValue, typeof(float));
                info.AddValue("StepValue", StepValue, typeof(float));
                info.AddValue("SensorMaximum", SensorMaximum, typeof(float));
                info.AddValue("SensorMinimum", SensorMinimum, typeof(float));
                info.AddValue("SensorExists", SensorExists, typeof(bool));
                info.AddValue("SendsData", SendsData, typeof(bool));
                info.AddValue("ActiveHighAlarm", ActiveHighAlarm, typeof(bool));
                info.AddValue("ActiveLowAlarm", ActiveLowAlarm, typeof(bool));
                info.AddValue("ActiveHighWarning", ActiveHighWarning, typeof(bool));
                info.AddValue("ActiveLowWarning", ActiveLowWarning, typeof(bool));
                info.AddValue("ActiveSensor", ActiveSensor, typeof(bool));
                info.AddValue("AlarmEnabled", AlarmEnabled, typeof(bool));
                info.AddValue("UserDefinedSensor", UserDefinedSensor, typeof(bool));
                info.AddValue("Type", Type, typeof(byte));
                info.AddValue("Tag", Tag, typeof(object));
                info.AddValue("Cloning", Cloning, typeof(bool));
                info.AddValue("DefinedFirstValue", DefinedFirstValue, typeof(ushort));
                info.AddValue("DefinedSecondValue", DefinedSecondValue, typeof(ushort));
                info.AddValue("HistogramInfo", HistogramInfo, typeof(HistogramInformation));
                info.AddValue("SensorType", SensorType, typeof(SensorTypeEnum));
                // The parent sensor is itself a SensorInformation, so it is serialized through
                // this same method.
                info.AddValue("FunctionFatherSensorInfo", FunctionFatherSensorInfo, typeof(SensorInformation));
                info.AddValue("DisplayedUserDefinedSecondValue", DisplayedUserDefinedSecondValue, typeof(float));
                info.AddValue("DisplayedUserDefinedFirstValue", DisplayedUserDefinedFirstValue, typeof(float));
                info.AddValue("DisplayedLoggerFirstValue", DisplayedLoggerFirstValue, typeof(float));
                info.AddValue("DisplayedLoggerSecondValue", DisplayedLoggerSecondValue, typeof(float));
                info.AddValue("SensorSupportsUnitType", SensorSupportsUnitType, typeof(bool));
                info.AddValue("USBRunnable", USBRunnable, typeof(bool));
                info.AddValue("CalibrationInfo", CalibrationInfo, typeof(CalibrationInformation));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog($"ERROR SensorInformation GetObjectData\n{exc.Message}");
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void Add(DateTime TimeStamp, float Reading)
        {
            // Starts one past the end and walks back to find the slot, so a reading newer than all
            // others is appended after a single check. Traced with times [10,20,30]: adding 25
            // inserts at index 2, giving [10,20,25,30]. Adding 20 finds the equal time at index 1
            // and replaces its value. On an empty list the reading is inserted at 0.
            var idx = SampleTimeArray.Count;
            for (var index = idx; index >= 0; index--)
            {
                // The index < idx test skips the first pass, where idx is one past the last
                // element and can't be read.
                if (index < idx && SampleTimeArray[index] == TimeStamp)
                {
                    SampleValueArray[index] = Reading;
                    return;
                }
                if (index == 0 || SampleTimeArray[index - 1] < TimeStamp)
                {
                    // Times and values are inserted at the same index so that the two lists stay
                    // aligned.
                    SampleTimeArray.Insert(index, TimeStamp);
                    SampleValueArray.Insert(index, Reading);
                    return;
                }
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime GetLastSampleTime(bool CalibrationMode)
        {
            // In calibration mode the dummy time set by AddInCalibrationMode is returned instead
            // of the stored last sample time.
            return CalibrationMode ? DummySampleTime : LastSampleTime;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public float GetLastSampleValue(bool CalibrationMode)
        {
            var f = CalibrationMode ? DummySampleValue : LastSampleValue;
            // The stored value is taken as Celsius and only converted on the way out, so the
            // stored number never changes with the display mode.
            if (IsTemperatureSensor() && !SettingsFile.BaseSettings.CelsiusMode)
                f = TemperatureConverter.CelsiusToFahrenheit(f);
            return f;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void AddInCalibrationMode(DateTime TimeStamp, float Reading)
        {
            // Calibration readings only overwrite the dummy pair and never enter the sample lists.
            DummySampleValue = Reading;
            DummySampleTime = TimeStamp;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void InitializeAlarmDelay(WorkerDelegate AlarmWorkerDelegate)
        {
            // A null sensor is passed, so the three threads are created and named but not started.
            InitializeAlarmDelay(AlarmDelayWorkerStateEnum.High, null, AlarmWorkerDelegate);
            InitializeAlarmDelay(AlarmDelayWorkerStateEnum.Low, null, AlarmWorkerDelegate);
            InitializeAlarmDelay(AlarmDelayWorkerStateEnum.None, null, AlarmWorkerDelegate);
        }

        /// <summary>
        /// When SensorInfo is non-null, the new thread is started with an object array holding the
        /// sensor and the level, which is the one argument the delegate receives. The new thread is
        /// stored in this instance's field for that level.
        /// </summary>
        private void InitializeAlarmDelay(AlarmDelayWorkerStateEnum alarmDelayWorkerState, SensorInformation SensorInfo, WorkerDelegate AlarmWorkerDelegate)
        {
            if (alarmDelayWorkerState == AlarmDelayWorkerStateEnum.High)
            {
                AlarmHighDelayWorker = new Thread(AlarmWorkerDelegate.Invoke) { Name = @"AlarmDelay Thread [High]" };
                if (SensorInfo != null)
                    AlarmHighDelayWorker.Start(new object[] {SensorInfo, alarmDelayWorkerState});
            }
            else if (alarmDelayWorkerState == AlarmDelayWorkerStateEnum.Low)
            {
                AlarmLowDelayWorker = new Thread(AlarmWorkerDelegate.Invoke) { Name = @"AlarmDelay Thread [Low]" };
                if (SensorInfo != null)
                    AlarmLowDelayWorker.Start(new object[] { SensorInfo, alarmDelayWorkerState });
            }
            else if (alarmDelayWorkerState == AlarmDelayWorkerStateEnum.None)
            {
                AlarmNoneDelayWorker = new Thread(AlarmWorkerDelegate.Invoke) { Name = @"AlarmDelay Thread [None]" };
                if (SensorInfo != null)
                    AlarmNoneDelayWorker.Start(new object[] { SensorInfo, alarmDelayWorkerState });
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void StopAlarmDelay(SensorInformation SensorInfo)
        {
            // A Running worker, or one sleeping through its delay (WaitSleepJoin), is aborted.
            // All three workers must already exist, or this throws.
            switch (SensorInfo.AlarmHighDelayWorker.ThreadState)
            {
                case ThreadState.Running:
                case ThreadState.WaitSleepJoin:
                    SensorInfo.AlarmHighDelayWorker.Abort();
                    break;
            }
            switch (SensorInfo.AlarmLowDelayWorker.ThreadState)
            {
                case ThreadState.Running:
                case ThreadState.WaitSleepJoin:
                    SensorInfo.AlarmLowDelayWorker.Abort();
                    break;
            }
            switch (SensorInfo.AlarmNoneDelayWorker.ThreadState)
            {
                case ThreadState.Running:
                case ThreadState.WaitSleepJoin:
                    SensorInfo.AlarmNoneDelayWorker.Abort();
                    break;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void StartAlarmDelay(SensorInformation SensorInfo, AlarmDelayWorkerStateEnum alarmDelayWorkerState, WorkerDelegate AlarmWorkerDelegate)
        {
            // Works on SensorInfo's worker fields, so SensorInfo must not be null.
            switch (alarmDelayWorkerState)
            {
                case AlarmDelayWorkerStateEnum.High:
                    if (SensorInfo.AlarmHighDelayWorker != null)
                        StartAlarmDelayAux(SensorInfo.AlarmHighDelayWorker.ThreadState, SensorInfo, alarmDelayWorkerState, AlarmWorkerDelegate);
                    else
                    {
                        // This thread is never started. Its Unstarted state is passed on only so
                        // that StartAlarmDelayAux goes on to create a named thread and start it.
                        SensorInfo.AlarmHighDelayWorker = new Thread(AlarmWorkerDelegate.Invoke);
                        StartAlarmDelayAux(SensorInfo.AlarmHighDelayWorker.ThreadState, SensorInfo, alarmDelayWorkerState, AlarmWorkerDelegate);
                    }
                    break;
                case AlarmDelayWorkerStateEnum.Low:
                    if (SensorInfo.AlarmLowDelayWorker != null)
                        StartAlarmDelayAux(SensorInfo.AlarmLowDelayWorker.ThreadState, SensorInfo, alarmDelayWorkerState, AlarmWorkerDelegate);
                    else
                    {
                        SensorInfo.AlarmLowDelayWorker = new Thread(AlarmWorkerDelegate.Invoke);
                        StartAlarmDelayAux(SensorInfo.AlarmLowDelayWorker.ThreadState, SensorInfo, alarmDelayWorkerState, AlarmWorkerDelegate);
                    }
                    break;
                case AlarmDelayWorkerStateEnum.None:
                    if (SensorInfo.AlarmNoneDelayWorker != null)
                        StartAlarmDelayAux(SensorInfo.AlarmNoneDelayWorker.ThreadState, SensorInfo, alarmDelayWorkerState, AlarmWorkerDelegate);
                    else
                    {
                        SensorInfo.AlarmNoneDelayWorker = new Thread(AlarmWorkerDelegate.Invoke);
                        StartAlarmDelayAux(SensorInfo.AlarmNoneDelayWorker.ThreadState, SensorInfo, alarmDelayWorkerState, AlarmWorkerDelegate);
                    }
                    break;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void StartAlarmDelayAux(ThreadState threadState, SensorInformation SensorInfo, AlarmDelayWorkerStateEnum alarmDelayWorkerState, WorkerDelegate AlarmWorkerDelegate)
        {
            // A Running or sleeping worker is left to finish rather than restarted. In any other state a new
            // thread replaces the field, because a thread that has finished cannot be started
            // again.
            switch (threadState)
            {
                case ThreadState.Running:
                case ThreadState.WaitSleepJoin:
                    return;
            }
            // Covers Unstarted, Stopped, Aborted and other states. The thread is started only when
            // SensorInfo is non-null.
            InitializeAlarmDelay(alarmDelayWorkerState, SensorInfo, AlarmWorkerDelegate);
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool Cloning
        {
            get;
            set;
        }

        /// <summary>
        /// Finds and returns the first element of the collection matching the sensor. A
        /// user-defined sensor is compared with SameUserDefinedSensorType and any other with
        /// SameSensorType. The result is null when nothing matches or the collection is empty.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static SensorInformation Find(SensorInformation SensorInfo, SensorInformation[] SensorCollection)
        {
            foreach (var p in SensorCollection)
                if (SensorInfo.UserDefinedSensor)
                {
                    if (SensorInfo.SameUserDefinedSensorType(p))
                        return p;
                }
                else
                if (SensorInfo.SameSensorType(p))
                    return p;
            return null;
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool CompareClockAndSample(SensorInformation sensorInformation, float resolution, bool timeStamp)
        {
            try
            {
                // An absent or inactive sensor counts as a match, so it never makes the comparison
                // fail.
                if (!sensorInformation.SensorExists || !sensorInformation.ActiveSensor)
                    return true;
                // Sensors with different names never match.
                if (sensorInformation.SensorName == SensorName)
                {
                    // The match holds when the difference is at most the resolution. For example,
                    // 20.3 against 20.0 with a resolution of 0.5 gives true. With timeStamp set,
                    // the other sensor's last sample value is compared against
                    // LastTimeStamp.Value. An exception from either branch is caught below and
                    // gives false.
                    return timeStamp ? Math.Abs(sensorInformation.LastSampleValue - LastTimeStamp.Value) <= resolution : Math.Abs(sensorInformation.LastSampleValue - LastSampleValue) <= resolution;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool ValidateDefinedSensorValues(float realFirstVal, float realSecondVal, float definedFirstVal, float definedSecondVal)
        {
            try
            {
                // m is the slope and b the intercept of the line through (realFirst, definedFirst)
                // and (realSecond, definedSecond). Real values 0 and 100 with defined values 32
                // and 212 give m = 180/100 = 1.8 and b = 32. Float division doesn't throw, so
                // equal real values show up as an infinite or NaN result rather than an exception.
                var m = Convert.ToSingle((definedFirstVal - definedSecondVal) / (realFirstVal - realSecondVal));
                var b = Convert.ToSingle(-m * realFirstVal + definedFirstVal);
                // A NaN slope, from both pairs being equal, is rejected as well.
                return !float.IsInfinity(m) && !float.IsInfinity(b) && !float.IsNaN(m) && !float.IsNaN(b);
            }
            catch
            {
                return false;
            }
        }

        public float FromUserDefinedValue(float userMeasuredValue, bool mivaraVersion1)
        {
            if (mivaraVersion1)
            {
                // This is the inverse of the StartValue + StepValue * x mapping used by
                // GetUserDefinedValue. With Start 10 and Step 0.5, the value 12 gives (12 - 10) /
                // 0.5 = 4.
                return (userMeasuredValue - StartValue) / StepValue;
            }
            // The digital value is computed while the user-defined flag is still set. The flag is
            // then cleared so the same digital value is read back as a plain sensor value.
            // Afterwards the flag is set to true, whatever it was before the call.
            var dig = GetDigitalValueFromSensorValue(userMeasuredValue, true, false);
            UserDefinedSensor = false;
            var f = GetSensorValueFromDigitalValue(dig, true, false, true);
            UserDefinedSensor = true;
            return f;
        }

        public float GetUserDefinedValue(float userMeasuredValue, bool mivaraVersion1)
        {
            // Works only for user-defined sensors and throws otherwise.
            if (UserDefinedSensor)
            {
                if (!mivaraVersion1)
                {
                    // This runs in the reverse order of FromUserDefinedValue. The plain value is
                    // turned into a digital value with the flag off, then read back with
                    // user-defined scaling once the flag is back on.
                    UserDefinedSensor = false;
                    var dig = GetDigitalValueFromSensorValue(userMeasuredValue, true, false);
                    UserDefinedSensor = true;
                    return GetSensorValueFromDigitalValue(dig, true, false);
                }
                // Version-1 sensors use a plain linear mapping. With Start 10 and Step 0.5, the
                // value 4 gives 12.
                return StartValue + StepValue * userMeasuredValue;
            }
            throw new InvalidOperationException("Calling GetUserDefinedValue with UserDefined flag turned off");
        }

        public float GetUserDefinedValue(ushort digitalValue, bool mivaraVersion1)
        {
            if (UserDefinedSensor)
            {
                // For version 1, the raw digital value is first read as a plain sensor value with
                // the flag off. It then goes through the linear Start/Step mapping of the float
                // overload. Other sensors map the digital value directly with the flag left on.
                if (mivaraVersion1)
                {
                    UserDefinedSensor = false;
                    var sensorVaslue = GetSensorValueFromDigitalValue(digitalValue, true, false, true);
                    UserDefinedSensor = true;
                    return GetUserDefinedValue(sensorVaslue, true);
                }
                return GetSensorValueFromDigitalValue(digitalValue, true, false);
            }
            throw new InvalidOperationException("Calling GetUserDefinedValue with UserDefined flag turned off");
        }
    }
}
