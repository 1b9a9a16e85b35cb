/*
 * Abstract opcode holding an on/off debug state that Toggle flips.
 */
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.Generic
{
    [System.Serializable()]
    public abstract class DebugMode : OpCode
    {
        public DebugMode(MicroXDevice deviceInfo, ProtocolTypeEnum protocolTypeEnum) : base(deviceInfo, protocolTypeEnum) { }

        public StateEnum State { get; set; }

        /// <summary>
        /// Toggles mode from On to Off or Off to On
        /// </summary>
        public void Toggle()
        {
            // Flips relative to the State of the device's GetDebugMode opcode, not this
            // instance's, so that opcode must hold the current value first.
            State = (this.deviceInfo.OpCodes.GetDebugMode.State == StateEnum.On) ? StateEnum.Off : StateEnum.On;
        }

        public enum StateEnum
        {
            Off, On
        }
    }
}
