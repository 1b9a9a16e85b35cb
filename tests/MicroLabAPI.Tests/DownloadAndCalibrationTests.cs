using System;
using System.Collections.Generic;
using System.Linq;
using DataNetBase.Defintions;
using DataNetBase.Sensors;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.OpCodes;
using Xunit;
using EC8xx = MicroLabAPI.OpCodes.EC8xx;

namespace MicroLabAPI.Tests
{
    public class DownloadAndCalibrationTests : IClassFixture<ModuleFixture>
    {
        /// <summary>
        /// A data packet time: no year (taken from the start of the recording), bit 6 of the first
        /// byte marks a time stamp.
        /// </summary>
        private static byte[] PacketTime(DateTime time, bool timeStamp)
        {
            byte[] bytes = new byte[4];
            long index = 0;
            new EC8xx.Time(time).Populate(ref bytes, ref index);
            bytes[0] = (byte)((bytes[0] & 0x03) | (timeStamp ? 0x40 : 0x00));
            return bytes;
        }

        private static byte[] Report(byte opCode, params byte[][] parts)
        {
            byte[] report = Enumerable.Repeat((byte)0xFF, 65).ToArray();
            report[0] = 0;
            report[1] = opCode;
            int index = 2;
            foreach (byte[] part in parts)
            {
                part.CopyTo(report, index);
                index += part.Length;
            }
            return report;
        }

        [Fact]
        public void EC8xxDataAndTimeStampPacketsBecomeTimedReadings()
        {
            EC850 device = ProtocolTests.NewEC850();
            device.Ready = true;
            device.TimeBetweenSamples = 60;
            device.OpCodes.Status.InternalTemperatureSensorActive = true;
            device.OpCodes.Download.StartTimeDate = new EC8xx.Time(new DateTime(2024, 3, 1, 10, 0, 0));
            device.OpCodes.Download.NumberOfPackets = 1;
            List<DateTime> readings = new List<DateTime>();
            List<DateTime> stamps = new List<DateTime>();
            device.OpCodes.DataPacket.AddSensorReading = (index, value, time) => { readings.Add(time); return true; };
            device.OpCodes.DataPacket.AddTimeStamp = (index, stamp) => { stamps.Add(stamp.Time); return true; };
            ErrorCodeEnum error;

            // Three samples of the internal sensor, one interval apart.
            byte[] data = Report(EC8xx.OpCodes.Ack.DataPacket[0], PacketTime(new DateTime(2024, 3, 1, 10, 0, 0), false),
                new byte[] { 3 }, new byte[] { 0x01, 0x00, 0x01, 0x10, 0x01, 0x20 });
            AnalysisResultEnum result = device.OpCodes.Analyze(data, out error);

            Assert.Equal(AnalysisResultEnum.DownloadNextPacket, result);
            Assert.Equal(new[] { new DateTime(2024, 3, 1, 10, 0, 0), new DateTime(2024, 3, 1, 10, 1, 0), new DateTime(2024, 3, 1, 10, 2, 0) }, readings);
            Assert.Empty(stamps);

            // A time stamp packet: one reading, stamped at its own time.
            byte[] stamp = Report(EC8xx.OpCodes.Ack.TimeStamp[0], PacketTime(new DateTime(2024, 3, 1, 10, 1, 30), true), new byte[] { 0x01, 0x05 });
            device.OpCodes.Analyze(stamp, out error);

            Assert.Equal(new[] { new DateTime(2024, 3, 1, 10, 1, 30) }, stamps);
        }

        [Theory]
        [InlineData(2022, 2024)]
        [InlineData(2024, 2028)]
        public void EC8xxPacketTimeOn29FebruaryGetsTheNextLeapYear(int startYear, int leapYear)
        {
            EC8xx.Time start = new EC8xx.Time(new DateTime(startYear, 6, 1));
            byte[] bytes = PacketTime(new DateTime(leapYear, 2, 29, 10, 0, 0), false);
            EC8xx.Time time = new EC8xx.Time();
            long index = 0;

            time.ParseDataPacketTime(bytes, ref index, start);

            Assert.Equal(new DateTime(leapYear, 2, 29, 10, 0, 0), time.ToDateTime());
        }

        [Fact]
        public void TwoPointCalibrationGivesGainAndOffset()
        {
            EC850 device = ProtocolTests.NewEC850();
            float gain, offset;

            // Straight line through the two points (10 read as 11, 30 read as 32).
            Assert.True(device.CalculateGainOffset(SensorTypeEnum.S_BT06, 10, 30, 11, 32, out gain, out offset));
            Assert.Equal(20f / 21f, gain, 5);
            Assert.Equal(10 - 20f / 21f * 11, offset, 4);

            // Other types are fitted in whole counts.
            Assert.True(device.CalculateGainOffset(SensorTypeEnum.Current4_20mA, 100, 300, 110, 320, out gain, out offset));
            Assert.Equal(200f / 210f, gain, 5);
            Assert.Equal(100 - 200f / 210f * 110, offset, 3);

            // Two equal readings give no line: identity, and false.
            Assert.False(device.CalculateGainOffset(SensorTypeEnum.Current4_20mA, 100, 300, 110, 110, out gain, out offset));
            Assert.Equal(1f, gain);
            Assert.Equal(0f, offset);
        }
    }
}
