using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DataNetBase.Sensors;
using DataNetBase.Devices;
using System.ComponentModel;

namespace DataNetBase
{
    /// <summary>
    /// Holds the calibration parameters for a sensor.
    /// </summary>
    [Serializable][Browsable(false)][EditorBrowsable(EditorBrowsableState.Never)]
    public class CalibrationParameters : ISerializable
    {
        /// <summary>The format multiplying factor.</summary>
        public static readonly ushort FactorMultiplier = 32768;

        /// <summary>The factor array.</summary>
        public List<ushort> FactorArray;
        /// <summary>Holds the zero array.</summary>
        public List<short> ZeroArray;

        /// <summary>Holds the Calibration Gain.</summary>
        public float Gain;
        /// <summary>Holds the Calibration offset.</summary>
        public float Offset;

        /// <summary>Holds the sensor type.</summary>
        public SensorTypeEnum SensorType;
        
        /// <summary>Signals to Reset calibration for this sensor.</summary>
        public bool ResetCalibration = false;

        /// <summary>Initializes a new instance of the <see cref="CalibrationParameters"/> class.</summary>
        public CalibrationParameters()
        {
            // Every new instance starts with 32 entries in each list, with factors equal to
            // FactorMultiplier and zeros set to 0.
            FactorArray = new List<ushort>();
            ZeroArray = new List<short>();

            for ( int i = 0; i < 32; i++ )
            {
                FactorArray.Add( CalibrationParameters.FactorMultiplier );
                ZeroArray.Add(0);
            }
            ResetCalibration = false;
        }

        /// <summary>Gets the copy.</summary>
        /// <returns>A copy.</returns>
        public CalibrationParameters GetCopy()
        {
            // Only FactorArray and ZeroArray are copied, into new lists, so the copy shares
            // neither list. Gain, Offset, SensorType and ResetCalibration keep their defaults in
            // the copy.
            CalibrationParameters MyCal=new CalibrationParameters();
            
            MyCal.FactorArray = new List<ushort>();
            MyCal.ZeroArray = new List<short>();
            
            // ZeroArray must hold at least as many entries as FactorArray, or the indexing throws.
            for (int i = 0; i < FactorArray.Count ; i++)
            {
                MyCal.FactorArray.Add(FactorArray[i]);
                MyCal.ZeroArray.Add(ZeroArray[i]);
            }

            return MyCal;
        }

        /// <summary>Initializes a new instance of the <see cref="CalibrationParameters" /> class from a serialized object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="ctxt">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        public CalibrationParameters(SerializationInfo info, StreamingContext ctxt)
        {
            // Only the two lists are stored. Gain, Offset, SensorType and ResetCalibration come
            // back with their defaults. If reading fails, the lists stay null, because this
            // constructor does not create them.
            try
            {
                FactorArray = (List<ushort>)info.GetValue("FactorArray", typeof(List<ushort>));
                ZeroArray = (List<short>)info.GetValue("ZeroArray", typeof(List<short>));
            }
            catch (Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR CalibrationParameters CalibrationParameters - " + ERR.Message);
            }
        }

        /// <summary>Runs after this instance has been deserialized.</summary>
        /// <param name="ctxt">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        [OnDeserialized()]
        public void OnDeserialization(StreamingContext ctxt)
        {
            // Both lists are padded to 32 entries so that stored data with fewer entries matches a
            // new instance. For example, 16 stored entries get 16 defaults appended. The count
            // comes from ZeroArray, both lists grow together, and lists longer than 32 are left as
            // they are.
            for (int i = ZeroArray.Count; i < 32; i++)
            {
                FactorArray.Add(CalibrationParameters.FactorMultiplier);
                ZeroArray.Add( 0);
            }
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="ctxt">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.</exception>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                // These key names must match those read in the deserialization constructor.
                info.AddValue("FactorArray", FactorArray, typeof(List<ushort>));
                info.AddValue("ZeroArray", ZeroArray, typeof(List<short>));
            }
            catch (Exception ERR)
            {
                GenericDevice.WriteToLog("ERROR CalibrationParameters GetObjectData - " + ERR.Message);
            }
        }
    }
}
