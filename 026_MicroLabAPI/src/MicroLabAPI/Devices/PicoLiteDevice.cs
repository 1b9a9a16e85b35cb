using System;
using System.Reflection;
using System.Runtime.Serialization;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using UsbLibrary;
using MicroLabAPI.Settings;

namespace MicroLabAPI.Devices
{
    /// <summary>
    /// HID logger of the PicoLite family (PicoLite protocol: EC8xx reports with a one-byte
    /// reading per sample). Only handled when the base settings enable PicoLite support.
    /// </summary>
    [Serializable]
    public class PicoLiteDevice : MicroLogDevice, ISerializable
    {
        /// <summary>
        /// USB identity of the PicoLite; the code names no value, this pair stands for it.
        /// </summary>
        protected static new readonly DeviceDescription _DeviceID = new DeviceDescription(0x10C4u, 0xEA61u, Win32Usb.HIDGuid);

        public static new DeviceDescription DeviceID
        {
            get { return _DeviceID; }
        }

        public static new Type Type
        {
            get { return typeof(PicoLiteDevice); }
        }

        public static new uint SerialNumberProductionIndex;

        /// <summary>
        /// Production reference logger and the setup template it was set up with.
        /// </summary>
        public static uint ReferenceDeviceSN;
        public static string _ReferenceSetupFilePath;

        public static new string staticFirmwareDeviceName
        {
            get { return "PicoLite"; }
        }

        public override string FirmwareDeviceName
        {
            get { return staticFirmwareDeviceName; }
        }

        public static new ImageKey TreeViewImageKey
        {
            get { return new ImageKey(16, Properties.Resources.MicroLiteTree); }
        }

        public override int TreeViewImageIndex
        {
            get { return TreeViewImageKey.Key; }
        }

        protected static new readonly ProtocolTypeEnum _ProtocolType = ProtocolTypeEnum.PicoLite;

        public override ProtocolTypeEnum Protocol
        {
            get { return _ProtocolType; }
        }

        public override Type GetOpCodeListClass
        {
            get { return typeof(MicroLabAPI.OpCodes.PicoLite.OpCodeList); }
        }

        /// <summary>
        /// The logger counts its interval in these units of seconds.
        /// </summary>
        public virtual ushort IntervalUnits
        {
            get { return 1; }
        }

        public PicoLiteDevice() : base() { }

        public PicoLiteDevice(string UID) : base(UID) { }

        public PicoLiteDevice(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
            : base(UID, SetDeviceMethod, ParentCoordinator) { }

        public PicoLiteDevice(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt) { }

        /// <summary>
        /// As for the MicroLog, with this family's command set; its status reply (not the second
        /// one) reports the status.
        /// </summary>
        protected override void Initialize(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
        {
            SetDevice = SetDeviceMethod;
            InitializeDevice(UID);

            OpCodes = (MicroLabAPI.OpCodes.OpCodeList)Activator.CreateInstance(GetOpCodeListClass, this);
            OpCodes.Status.OnStatusArrivedEvent += new OnStatusArrivedDelegate(OnStatusArrived);

            Initialize(UID, new MicroLabAPI.OpCodes.SendDelegate(Send), ParentCoordinator, Protocol);
            Initialize();
        }

        public static new Type GetDeviceType(uint VID, uint PID)
        {
            if (DeviceID.Matches(VID, PID))
                return MethodInfo.GetCurrentMethod().DeclaringType;
            return null;
        }

        /// <summary>
        /// Reports the hardware test result to whoever waits for it.
        /// </summary>
        public void HardwareTestComplete()
        {
            InvokeHardwareTestComplete(OpCodes.Test != null && OpCodes.Test.Passed);
        }

        /// <summary>
        /// The PicoLite acknowledges a firmware segment without an OpCodeAck; this stands in for
        /// it so the upload queue goes on.
        /// </summary>
        public void SendFictiveFWUploadAck()
        {
            OpCodeAckArrivedFor(new byte[0], MicroLabAPI.OpCodes.EC8xx.OpCodes.Send.FirmwareUpload[0]);
        }

        /// <summary>
        /// Applies the logger's temperature gain and offset to a reading (gain 1000 = 1.0,
        /// offset in hundredths of a degree).
        /// </summary>
        public void IncorporateCalibrationIntoReading(ref float reading)
        {
            MicroLabAPI.OpCodes.Generic.Calibration calibration = OpCodes.GetCalibration;
            if (calibration == null || calibration.InternalTemperatureGain == 0)
                return;
            reading = reading * calibration.InternalTemperatureGain / 1000f + calibration.InternalTemperatureOffset / 100f;
        }
    }
}
