using System;
using System.Runtime.Serialization;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// HID logger of the MicroLog family with 16-bit readings (the *_16Bit device types). Its
    /// firmware goes under its own name in the firmware wrapper (Rev. C boards under another).
    /// </summary>
    [Serializable]
    public class MicroLog16BitDevice : MicroLogDevice, ISerializable
    {
        /// <summary>
        /// PCB assembly of the Rev. C boards.
        /// </summary>
        public const byte RevCPCBAssembly = 3;

        public static new string staticFirmwareDeviceName
        {
            get { return "MicroLogPRO II 16Bit Rev. B"; }
        }

        public static string staticFirmwareDeviceNameRevC
        {
            get { return "MicroLogPRO II 16Bit Rev. C"; }
        }

        public override string FirmwareDeviceName
        {
            get { return PCBAssembly >= RevCPCBAssembly ? staticFirmwareDeviceNameRevC : staticFirmwareDeviceName; }
        }

        public MicroLog16BitDevice() : base() { }

        public MicroLog16BitDevice(string UID) : base(UID) { }

        public MicroLog16BitDevice(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public MicroLog16BitDevice(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }
    }
}
