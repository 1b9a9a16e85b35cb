/*
 * A SensorInformation kept as a stored sensor definition. Create builds one from any sensor and
 * detaches its sample data and tree node. Serialization adds gain, offset, step count, decimal
 * places, minimum display range and index on top of the base data. After deserialization, a
 * user-defined sensor's minimum and maximum are recomputed from its start and step values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using DataNetBase.Defintions;
using DataNetBase.Devices;

namespace DataNetBase.Sensors
{
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SystemSensorInformation : SensorInformation
    {
        /// <summary>
        /// The backing fields are public as well as exposed through the properties.
        /// </summary>
        public Int32 _NumberOfSteps;
        public Int32 NumberOfSteps
        {
            get { return _NumberOfSteps; }
            set { _NumberOfSteps = value; }
        }

        public Byte _NumberOfDecimalPlaces;
        public Byte NumberOfDecimalPlaces
        {
            get { return _NumberOfDecimalPlaces; }
            set { _NumberOfDecimalPlaces = value; }
        }

        public Double _MinimumRangeToDisplay = 0;
        public Double MinimumRangeToDisplay
        {
            get { return _MinimumRangeToDisplay; }
            set { _MinimumRangeToDisplay = value; }
        }

        public Int16 _Index;
        public Int16 Index
        {
            get { return _Index; }
            set { _Index = value; }
        }

        public SystemSensorInformation()
            : base(0)
        {
        }


        public static SystemSensorInformation Create(SensorInformation SensorInfo)
        {
            try
            {
                // Merge produces the new object from SensorInfo. The steps below separate it from
                // the source's live data.
                var temp = Transformation.Merge<SystemSensorInformation>(SensorInfo);
                // removes reference
                temp.ProcessedSampleTimeArray = new SensorInformation.UTCProcessedList(temp, "SampleTimeArray", SensorInformation.GetUTCOffsetTotalMinutes);
                // The report list uses the report UTC offset and the list above uses the normal
                // one; both read temp's own SampleTimeArray.
                temp.ProcessedSampleTimeArrayForReport = new SensorInformation.UTCProcessedList(temp, "SampleTimeArray", SensorInformation.GetReportUTCOffsetTotalMinutes);

                // Empty sample, value and annotated time-stamp lists, so the definition carries no
                // readings.
                temp.SampleTimeArray = new List<DateTime>();
                temp.SampleValueArray = new List<Single>();
                temp.TimeStampArray = new SList<AnnotatedTimeStamp>();
                // removes reference
                temp.SensorTreeNode = null;
                // The two defined values are taken straight from the source.
                // DefinedSensorListClass filters out entries where these two are equal.
                temp.DefinedFirstValue = SensorInfo.DefinedFirstValue;
                temp.DefinedSecondValue = SensorInfo.DefinedSecondValue;
                return temp;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public SystemSensorInformation(SerializationInfo info, StreamingContext ctxt)
            : base (info, ctxt)
        {
            try
            {
                // The base constructor has already read the base data. A failure here is shown in
                // a message box and leaves the later fields at their defaults.
                SystemGain = (Single)info.GetValue("SystemGain", typeof(Single));
                SystemOffset = (Single)info.GetValue("SystemOffset", typeof(Single));
                NumberOfSteps = (Int32)info.GetValue("NumberOfSteps", typeof(Int32));
                NumberOfDecimalPlaces = (Byte)info.GetValue("NumberOfDecimalPlaces", typeof(Byte));
                MinimumRangeToDisplay = (Double)info.GetValue("MinimumRangeToDisplay", typeof(Double));
                Index = (Int16)info.GetValue("Index", typeof(Int16));
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        [OnDeserialized]
        new public void OnDeserialization(StreamingContext ctxt)
        {
            // The step count comes from the shared SystemSensorInfoList entry for this sensor
            // type, not from this object's NumberOfSteps field.
            var numberOfSteps = SensorInformation.SystemSensorInfoList[this.SensorType].NumberOfSteps;
            if (UserDefinedSensor)
            {
                SensorMinimum = StartValue;
                // For example, start 0, step 0.5 and 200 steps give a maximum of 100.
                SensorMaximum = StartValue + numberOfSteps * StepValue;
                SortOutMinMax();
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                // Base fields are written first, then the extra keys the reading constructor
                // expects. Errors are logged and not rethrown.
                base.GetObjectData(info, ctxt);
                info.AddValue("SystemGain", SystemGain, typeof(Single));
                info.AddValue("SystemOffset", SystemOffset, typeof(Single));
                info.AddValue("NumberOfSteps", NumberOfSteps, typeof(Int32));
                info.AddValue("NumberOfDecimalPlaces", NumberOfDecimalPlaces, typeof(Byte));
                info.AddValue("MinimumRangeToDisplay", MinimumRangeToDisplay, typeof(Double));
                info.AddValue("Index", Index, typeof(Int16));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog("ERROR SystemSensorInformation GetObjectData\n" + exc.Message);
            }
        }
    }
}
