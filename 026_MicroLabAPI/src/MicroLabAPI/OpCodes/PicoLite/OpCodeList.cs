using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.PicoLite
{
    /// <summary>
    /// Command set of the PicoLite family: the EC8xx set with the PicoLite setup, download and
    /// data packets, plus the time-stamp download, hardware test and debug mode.
    /// </summary>
    [Serializable]
    public class OpCodeList : EC8xx.OpCodeList
    {
        public OpCodeList(MicroXDevice deviceInfo)
            : base(deviceInfo, ProtocolTypeEnum.PicoLite)
        {
            Setup = new PicoLite2.Setup(deviceInfo);
            Download = new PicoLite2.Download(deviceInfo);
            DataPacket = new PicoLite2.DataPacket(deviceInfo);
            FirmwareUploadDone = new FirmwareUploadDone(deviceInfo);
            DownloadTimeStamp = new DownloadTimeStamp(deviceInfo);
            Test = new TestHardware(deviceInfo);
            GetDebugMode = new DebugMode(deviceInfo, false);
            SetDebugMode = new DebugMode(deviceInfo, true);
        }

        public override void Initialize(SendDelegate Method, AddSensorReadingDelegate AddSensorReading, AddTimeStampDelegate AddTimeStamp)
        {
            base.Initialize(Method, AddSensorReading, AddTimeStamp);
            DownloadTimeStamp.Send = Test.Send = GetDebugMode.Send = SetDebugMode.Send = Method;
            if (TimeStampPacket != null)
            {
                TimeStampPacket.Send = Method;
                TimeStampPacket.AddSensorReading = AddSensorReading;
                TimeStampPacket.AddTimeStamp = AddTimeStamp;
            }
        }

        public override AnalysisResultEnum Analyze(byte[] data, out ErrorCodeEnum errorCode)
        {
            errorCode = ErrorCodeEnum.None;
            switch (data[OpCodes.StartByte])
            {
                case (byte)PicoLite2.OpCodeAckEnum.TestHardware:
                    Test.ParseAck(ref data);
                    return AnalysisResultEnum.None;
                case (byte)PicoLite2.OpCodeAckEnum.GetDebugMode:
                    GetDebugMode.ParseAck(ref data);
                    return AnalysisResultEnum.None;
                case (byte)PicoLite2.OpCodeAckEnum.DownloadTimeStampInfo:
                    DownloadTimeStamp.ParseAck(ref data);
                    return AnalysisResultEnum.TimeStampDownloadInfoReceived;
            }
            return base.Analyze(data, out errorCode);
        }
    }
}
