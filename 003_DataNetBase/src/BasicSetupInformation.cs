using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using DataNetBase.Devices;

namespace DataNetBase
{
    /// <summary>
    /// Base of the setup records (device and sensor setups): the moment the setup was made.
    /// </summary>
    [Serializable, EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class BasicSetupInformation : ISerializable
    {
        public DateTime SetupTime { get; set; }

        public BasicSetupInformation()
        {
            SetupTime = DateTime.Now;
        }

        public BasicSetupInformation(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                SetupTime = (DateTime)info.GetValue("SetupTime", typeof(DateTime));
            }
            catch (Exception e)
            {
                GenericDevice.WriteToLog("ERROR BasicSetupInformation - " + e.Message);
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("SetupTime", SetupTime, typeof(DateTime));
        }
    }
}
