using System;
using MicroLabAPI.Devices;

namespace MicroLabAPI.OpCodes.PicoLite
{
    /// <summary>
    /// End of a firmware upload, as on the EC8xx loggers.
    /// </summary>
    [Serializable]
    public class FirmwareUploadDone : EC8xx.FirmwareUploadDone
    {
        public FirmwareUploadDone(MicroXDevice deviceInfo) : base(deviceInfo) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.FirmwareUploadDone;
        }
    }

    /// <summary>
    /// Hardware self test; the reply's first data byte is 1 when the test passed.
    /// </summary>
    [Serializable]
    public class TestHardware : Generic.Test
    {
        public TestHardware(MicroXDevice deviceInfo) : base(deviceInfo, deviceInfo.Protocol) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.TestHardware;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.TestHardware;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
        }

        public override bool ParseAck(ref byte[] data)
        {
            bool result = base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            Passed = VerifyAck(ref Index) && InReport[Index] == 1;
            return result;
        }
    }

    /// <summary>
    /// Reads (Get) or switches (Set) the logger's debug mode; the state is one byte, 1 = on.
    /// </summary>
    [Serializable]
    public class DebugMode : Generic.DebugMode
    {
        private readonly bool set;

        public DebugMode(MicroXDevice deviceInfo, bool set)
            : base(deviceInfo, deviceInfo.Protocol)
        {
            this.set = set;
            ReinitializeOpCodes();
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = set ? OpCodes.Send.SetDebugMode : OpCodes.Send.GetDebugMode;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.GetDebugMode;
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            if (set)
                OutReport[Index++] = (byte)State;
        }

        public override bool ParseAck(ref byte[] data)
        {
            bool result = base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if (VerifyAck(ref Index))
                State = InReport[Index] == 1 ? StateEnum.On : StateEnum.Off;
            return result;
        }
    }

    /// <summary>
    /// Download of the time-stamp memory: like the data download, with its own command and
    /// reply opcodes.
    /// </summary>
    [Serializable]
    public class DownloadTimeStamp : PicoLite2.Download
    {
        public DownloadTimeStamp(MicroXDevice deviceInfo) : base(deviceInfo) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.DownloadTimeStamp;
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.DownloadTimeStampInfo;
        }
    }
}
