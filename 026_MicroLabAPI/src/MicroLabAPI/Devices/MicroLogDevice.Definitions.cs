using System;
using DataNetBase.Devices;
using MicroLabAPI.OpCodes;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// Members of MicroLogDevice that its other part uses and that stood nowhere.
    /// </summary>
    public partial class MicroLogDevice
    {
        /// <summary>
        /// Positions of the sensors in the EC8xx setup/status alarm fields and readings.
        /// </summary>
        public static int IndexInternalTemperature = 0;
        public static int IndexInternalHumidity = 1;
        public static int IndexExternal = 2;

        /// <summary>
        /// Asks the logger to put a time stamp on the current reading.
        /// </summary>
        public APIResult MarkTimeStamp(OpCodeInvokerArgs args)
        {
            if (OpCodes.MarkTimeStamp == null)
            {
                OpCodes.MarkTimeStamp = new MicroLabAPI.OpCodes.EC8xx.MarkTimeStamp(this);
                OpCodes.MarkTimeStamp.Send = Send;
            }
            OpCodes.MarkTimeStamp.Run();
            return APIResult.Succeeded;
        }
    }
}
