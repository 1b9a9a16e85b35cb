/*
 * Holds histogram bounds, bin width, an index range and paired X and Y sample lists. They are
 * serialized by hand under fixed key names, which the reading constructor and GetObjectData must
 * keep identical.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AuxiliaryLibrary;
using AuxiliaryLibrary.Tools;
using DataNetBase.Devices;
using DataNetBase.Settings;
using DataNetBase.Network;

namespace DataNetBase.Sensors
{
    [Serializable]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class HistogramInformation : ISerializable
    {
        public int StartIndex;
        public int EndIndex;
        public float StartValue = 0f;
        /// <summary>
        /// The defaults describe a 0 to 50 range in widths of 5.
        /// </summary>
        public float BinWidth = 5f;
        public float EndValue = 50f;
        public List<float> SampleXArray;
        public List<float> SampleYArray;

        public HistogramInformation()
        {
            SampleXArray = new List<float>();
            SampleYArray = new List<float>();
        }

        /// <summary>
        /// Reading stops at the first missing or mistyped key, and the error is shown in a message
        /// box. Later fields keep their initializer values, and the sample lists stay null, because
        /// only the parameterless constructor creates them.
        /// </summary>
        public HistogramInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                StartIndex = (int)info.GetValue("StartIndex", typeof(int));
                EndIndex = (int)info.GetValue("EndIndex", typeof(int));
                StartValue = (Single)info.GetValue("StartValue", typeof(Single));
                BinWidth = (Single)info.GetValue("BinWidth", typeof(Single));
                EndValue = (Single)info.GetValue("EndValue", typeof(Single));
                SampleXArray = (List<Single>)info.GetValue("SampleXArray", typeof(List<Single>));
                SampleYArray = (List<Single>)info.GetValue("SampleYArray", typeof(List<Single>));
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Runs after deserialization completes and does nothing.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialization(StreamingContext ctxt)
        {
        }

        /// <summary>
        /// Failures are written to the log and not rethrown, so the caller still gets whatever was
        /// added before the error.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                info.AddValue("StartIndex", StartIndex, typeof(int));
                info.AddValue("EndIndex", EndIndex, typeof(int));
                info.AddValue("StartValue", StartValue, typeof(Single));
                info.AddValue("BinWidth", BinWidth, typeof(Single));
                info.AddValue("EndValue", EndValue, typeof(Single));
                info.AddValue("SampleXArray", SampleXArray, typeof(List<Single>));
                info.AddValue("SampleYArray", SampleYArray, typeof(List<Single>));
            }
            catch (Exception exc)
            {
                GenericDevice.WriteToLog("ERROR HistogramInformation GetObjectData\n" + exc.Message);
            }
        }
    }
}
