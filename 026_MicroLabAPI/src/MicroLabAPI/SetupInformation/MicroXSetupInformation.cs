using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using DataNetBase;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;

namespace MicroLabAPI.SetupInformation
{
    /// <summary>
    /// The setup of a logger of this module at the time it was sent or read back, kept in the
    /// device's setup history.
    /// </summary>
    [Serializable, Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class MicroXDeviceSetupInformation : GenericDeviceSetupInformation
    {
        public MicroXDeviceSetupInformation(MicroXDevice DeviceInfo)
            : base(DeviceInfo)
        {
        }

        public MicroXDeviceSetupInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }

    /// <summary>
    /// The setup of one sensor of a logger of this module, kept in the sensor's setup history.
    /// </summary>
    [Serializable, Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class MicroXSensorSetupInformation : SensorSetupInformation
    {
        public MicroXSensorSetupInformation(SensorInformation SensorInfo)
            : base(SensorInfo)
        {
        }

        public MicroXSensorSetupInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }

    /// <summary>
    /// The setup of a Bluetooth logger, kept in the device's setup history.
    /// </summary>
    [Serializable, Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class BluetoothSetupInformation : MicroXDeviceSetupInformation
    {
        public BluetoothSetupInformation(BluetoothLogger DeviceInfo)
            : base(DeviceInfo)
        {
        }

        public BluetoothSetupInformation(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }
}
