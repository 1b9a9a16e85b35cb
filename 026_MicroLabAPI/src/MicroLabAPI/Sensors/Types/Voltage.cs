/*
 * A sensor type that adds nothing to GenericSensor.
 */
using MicroLabAPI.Devices;

namespace MicroLabAPI.Sensors.Types
{
    public class Voltage : GenericSensor 
    {

        public Voltage(MicroXDevice deviceInfo):base(deviceInfo)
        {

        }

    }
}
