using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using DataNetBase;
using DataNetBase.Sensors;

namespace DataNetAPI
{
    /// <summary>
    /// The setup of one DataNet sensor at the time it was sent or read back, kept in the sensor's
    /// setup history.
    /// </summary>
    [Serializable, Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class DataNetSensorSetupInformation : SensorSetupInformation
    {
        public DataNetSensorSetupInformation(SensorInformation SensorInfo)
            : base(SensorInfo)
        {
        }

        public DataNetSensorSetupInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }
}
