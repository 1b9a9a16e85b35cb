using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Download command of the serial protocol: opcode, the number of the first data packet
    /// wanted (2 bytes, low first; 1 = from the start), checksum. The logger then sends its data
    /// packets one after the other; each one tells how many there are.
    /// </summary>
    [Serializable]
    public class Download : Generic.Download
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.Download; } }

        /// <summary>
        /// First packet the next Run asks for.
        /// </summary>
        public ushort FirstPacket { get; set; }

        public Download(MicroXDevice deviceInfo)
            : base(deviceInfo, ProtocolTypeEnum.ML1)
        {
            StartTimeDate = new Time();
            Command = DownloadCommandEnum.Anew;
        }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.Download;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            ushort first = Command == DownloadCommandEnum.Next ? FirstPacket : (ushort)1;
            OutReport[Index++] = (byte)(first & 0xFF);
            OutReport[Index++] = (byte)(first >> 8);
            SignCheckSum(Index);
        }

        /// <summary>
        /// The logger sends no download information of its own: the data packets carry it.
        /// </summary>
        protected override void PopulateMessageType(ref int Index)
        {
            throw new NotSupportedException();
        }

        protected override void PopulateDownloadInfo(ref int Index)
        {
            throw new NotSupportedException();
        }

        public override void Anew()
        {
            Command = DownloadCommandEnum.Anew;
            deviceInfo.CurrentDownloadPacketNumber = 0;
            deviceInfo.Download();
        }

        public override void Next()
        {
            Command = DownloadCommandEnum.Next;
            FirstPacket = (ushort)(deviceInfo.CurrentDownloadPacketNumber + 1);
            deviceInfo.Download();
        }

        public override void Cancel()
        {
            Command = DownloadCommandEnum.Cancel;
        }
    }
}
