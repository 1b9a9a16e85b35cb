using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using DataNetBase;
using DataNetBase.Devices;

namespace DataNetAPI
{
    /// <summary>
    /// The setup of a DataNet device at the time it was sent or read back, kept in the device's
    /// setup history.
    /// </summary>
    [Serializable, Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class DataNetDeviceSetupInformation : GenericDeviceSetupInformation
    {
        public DataNetDeviceSetupInformation(DataNetDevice DataNetDeviceInfo)
            : base(DataNetDeviceInfo)
        {
        }

        public DataNetDeviceSetupInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }
}
