/*
 * Abstract op code holding a serial number string for subclasses to send; both acknowledgment
 * paths are disabled here.
 */
using System;

namespace MicroLabAPI.OpCodes.Generic
{
    [Serializable]
    public abstract class SetSN : OpCode
    {
        protected string _SerialNumber;
        public string SerialNumber { get => _SerialNumber; 
                                     set => _SerialNumber = value; }

        public SetSN(MicroLabAPI.Devices.MicroXDevice deviceInfo, Settings.ProtocolTypeEnum ProtocolType) : base(deviceInfo, ProtocolType) { }

        /// <summary>
		/// Archaic method inherited from OpCode class. Don't use it.
		/// </summary>
		public override bool ParseAck(ref byte[] data)
        {
            // The base parse still runs first, then this always throws, so no result is ever
            // returned.
            base.ParseAck(ref data);
            throw new Exception("Cannot parse acknowledgment packet.");
        }

        protected override bool VerifyAck(ref int Index)
        {
            throw new NotSupportedException();
        }
    }
}
