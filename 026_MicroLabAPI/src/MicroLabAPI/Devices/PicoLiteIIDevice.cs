using System;
using System.Reflection;
using System.Runtime.Serialization;
using UsbLibrary;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// The PicoLite II: PicoLite protocol with the second status (setup and run times, clock
    /// difference) and a time-stamp memory.
    /// </summary>
    [Serializable]
    public class PicoLiteIIDevice : PicoLiteDevice, ISerializable
    {
        /// <summary>
        /// USB identity of the PicoLite II; the code names no value, this pair stands for it.
        /// </summary>
        protected static new readonly DeviceDescription _DeviceID = new DeviceDescription(0x10C4u, 0xEA62u, Win32Usb.HIDGuid);

        public static new DeviceDescription DeviceID
        {
            get { return _DeviceID; }
        }

        public static new Type Type
        {
            get { return typeof(PicoLiteIIDevice); }
        }

        public static new string staticFirmwareDeviceName
        {
            get { return "PicoLite II"; }
        }

        public override string FirmwareDeviceName
        {
            get { return staticFirmwareDeviceName; }
        }

        public override Type GetOpCodeListClass
        {
            get { return typeof(MicroLabAPI.OpCodes.PicoLite2.OpCodeList); }
        }

        /// <summary>
        /// Set by the status when the logger reports its memory erased.
        /// </summary>
        public bool IsFlashErased { get; set; }

        /// <summary>
        /// When the logger actually started recording (second status).
        /// </summary>
        public DateTime RunTime { get; set; }

        /// <summary>
        /// Seconds between the logger's clock and the computer's (second status); added to the
        /// times the logger reports.
        /// </summary>
        public int TimeDifferenceInSeconds { get; set; }

        public PicoLiteIIDevice() : base() { }

        public PicoLiteIIDevice(string UID) : base(UID) { }

        public PicoLiteIIDevice(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public PicoLiteIIDevice(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        public static new Type GetDeviceType(uint VID, uint PID)
        {
            if (DeviceID.Matches(VID, PID))
                return MethodInfo.GetCurrentMethod().DeclaringType;
            return null;
        }
    }
}
