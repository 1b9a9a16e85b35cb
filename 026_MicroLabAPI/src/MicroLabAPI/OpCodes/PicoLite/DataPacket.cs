using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.PicoLite
{
    /// <summary>
    /// Data packet of the PicoLite family: each starts with its address in the logger memory;
    /// packets lie 0x40 addresses apart.
    /// </summary>
    [Serializable]
    public abstract class DataPacket : Generic.DataPacket
    {
        public ushort PacketAddress { get; set; }

        protected virtual ushort PacketNumber
        {
            get { return Convert.ToUInt16((PacketAddress - deviceInfo.OpCodes.Download.StartAddress) / 0x40); }
        }

        public virtual bool Valid
        {
            get { return PacketAddress != 0; }
        }

        public DataPacket(MicroXDevice deviceInfo)
            : base(deviceInfo, deviceInfo.Protocol)
        {
            CurrentTime = new Time();
        }

        public virtual void InitializeTime(MicroLabAPI.OpCodes.Time time)
        {
            CurrentTime = new Time(time);
        }
    }
}
