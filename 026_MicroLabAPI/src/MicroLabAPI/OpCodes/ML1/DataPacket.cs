using System;
using DataNetBase.Defintions;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using MicroLabAPI.Settings;

namespace MicroLabAPI.OpCodes.ML1
{
    /// <summary>
    /// Data packet of the serial protocol (245 bytes): header (3), packet number and number of
    /// packets (2 bytes each, low first, numbers from 1), time of the first sample of the
    /// recording (6), count of readings in this packet, the readings (signed 16-bit tenths of a
    /// degree, low first), checksum. Reading k of packet p was taken at
    /// first time + ((p - 1) * ReadingsPerPacket + k) * interval.
    /// </summary>
    [Serializable]
    public class DataPacket : Generic.DataPacket
    {
        public const int ReadingsPerPacket = 115;

        public override int InReportSize { get { return OpCodes.PacketSizeAck.DataPacket; } }

        public DataPacket(MicroXDevice deviceInfo)
            : base(deviceInfo, ProtocolTypeEnum.ML1)
        {
            CurrentTime = new Time();
        }

        protected override void InitializeOpCodeSend()
        {
        }

        protected override void InitializeOpCodeAck()
        {
            OpCodeAck = OpCodes.Ack.DataPacket;
        }

        public override Result ParseAck(byte[] InReport)
        {
            DateTime first = DateTime.MinValue;
            return ParseAck(InReport, ref first);
        }

        public override Result ParseAck(byte[] data, ref DateTime FirstPacketDateTime)
        {
            base.ParseAck(ref data);
            int Index = OpCodes.StartByte;
            if (!VerifyAck(ref Index))
                return Result.Error;
            return ParseData(ref Index, ref FirstPacketDateTime);
        }

        protected override Result ParseData(ref int Index, ref DateTime FirstPacketDateTime)
        {
            ushort packetNumber = BitConverter.ToUInt16(InReport, Index);
            Index += 2;
            ushort numberOfPackets = BitConverter.ToUInt16(InReport, Index);
            Index += 2;
            Time startTime = new Time();
            startTime.Parse(InReport, ref Index);
            int count = Math.Min((int)InReport[Index++], ReadingsPerPacket);

            deviceInfo.CurrentDownloadPacketNumber = packetNumber;
            deviceInfo.NumberOfDownloadPackets = numberOfPackets;
            ExpectedNumberOfPackets = numberOfPackets;

            DateTime firstSample = startTime.ToDateTime();
            if (FirstPacketDateTime == DateTime.MinValue)
                FirstPacketDateTime = firstSample.AddSeconds(-1);

            int interval = deviceInfo.OpCodes.Status.Interval;
            for (int k = 0; k < count; k++)
            {
                float value = ConvertTools.BytesToTemperature(InReport, ref Index);
                DateTime time = firstSample.AddSeconds(((packetNumber - 1) * ReadingsPerPacket + k) * (double)interval);
                CurrentTime = new Time(time);
                if (AddSensorReading != null)
                    AddSensorReading(SensorIndexEnum.Temperature, value, time);
            }

            return packetNumber < numberOfPackets ? Result.NextPacketAvailable : Result.EndOfPackets;
        }

        protected override void PopulateReport()
        {
            throw new NotSupportedException();
        }
    }
}
