using System;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Writes the serial number (4 ASCII characters) into the logger.
    /// </summary>
    [Serializable]
    public class SetSN : Generic.SetSN
    {
        public override int OutReportSize { get { return OpCodes.PacketSizeSend.SetSN; } }

        public SetSN(MicroXDevice deviceInfo) : base(deviceInfo, ProtocolTypeEnum.ML1) { }

        protected override void InitializeOpCodeSend()
        {
            OpCodeSend = OpCodes.Send.SetSN;
        }

        protected override void InitializeOpCodeAck()
        {
        }

        protected override void PopulateReport()
        {
            base.PopulateReport();
            int Index = OpCodes.StartByte;
            PopulateOpCodeSend(ref Index);
            PopulateStringOut(ref Index, SerialNumber ?? string.Empty, MicroLiteIDevice.SNLength);
            SignCheckSum(Index);
        }
    }
}
