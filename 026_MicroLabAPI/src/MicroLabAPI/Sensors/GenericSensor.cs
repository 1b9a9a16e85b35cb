/*
 * Base for sensor types, holding only the owning device.
 */
using MicroLabAPI.Devices;

namespace MicroLabAPI.Sensors
{
    public abstract class GenericSensor

    {

        MicroXDevice deviceInfo;

        public GenericSensor(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }
    }
}
