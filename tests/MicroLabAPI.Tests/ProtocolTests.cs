using System;
using System.Collections.Generic;
using System.Linq;
using AuxiliaryLibrary.MathLib;
using DataNetBase.Defintions;
using DataNetBase.Sensors;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.OpCodes;
using Xunit;
using EC8xx = MicroLabAPI.OpCodes.EC8xx;
using ML1 = MicroLabAPI.OpCodes.ML1;

namespace MicroLabAPI.Tests
{
    /// <summary>
    /// Reports of the wire protocols built and parsed through the module's command sets.
    /// </summary>
    public class ProtocolTests : IClassFixture<ModuleFixture>
    {
        internal static EC850 NewEC850()
        {
            EC850 device = new EC850("ec850");
            device.OpCodes = new EC8xx.OpCodeList(device);
            return device;
        }

        [Fact]
        public void EC8xxSetupReportReadsBackAsStatus()
        {
            EC850 device = NewEC850();
            MicroLabAPI.OpCodes.Generic.Setup setup = device.OpCodes.Setup;
            setup.Interval = 600;
            setup.Fahrenheit = true;
            setup.CyclicMode = true;
            setup.AlarmDelay = 300;
            setup.InternalTemperatureAlarm = new Alarm { High = new IntegerFraction(30, 0), Low = new IntegerFraction(-5, 0) };
            setup.InternalHumidityAlarm = setup.DewPointAlarm = setup.ExternalSensorAlarm = new Alarm { High = new IntegerFraction(), Low = new IntegerFraction() };
            byte[] sent = null;
            setup.Send = report => sent = report;

            setup.Run();

            Assert.Equal(65, sent.Length);
            Assert.Equal(0x11, sent[1]);
            Assert.Equal(600, sent[10] | sent[11] << 8);
            Assert.Equal(new byte[] { 0x01, 0x2C }, sent.Skip(37).Take(2));

            // A status reply has the setup's layout up to the alarm delay.
            sent[1] = 0x21;
            ErrorCodeEnum error;
            device.OpCodes.Analyze(sent, out error);

            MicroLabAPI.OpCodes.Generic.Setup status = device.OpCodes.Status;
            Assert.True(status.CyclicMode && status.Fahrenheit && !status.RunMode);
            Assert.Equal(600, status.Interval);
            Assert.Equal(300, status.AlarmDelay);
            Assert.Equal(30f, status.InternalTemperatureAlarm.High.ToFloat());
            Assert.Equal(-5f, status.InternalTemperatureAlarm.Low.ToFloat());
            Assert.InRange((DateTime.Now - device.OpCodes.Download.StartTimeDate.ToDateTime()).TotalSeconds, -2, 5);
        }

        [Fact]
        public void EC8xxSetupSentTwiceCarriesTheSameUserDefinedAlarmLimits()
        {
            EC850 device = NewEC850();
            SystemSensorInformation sensor = new SystemSensorInformation();
            sensor.SetSensorTypeInfo(SensorTypeEnum.Current4_20mA);
            sensor.UserDefinedSensor = true;
            sensor.StartValue = -50;
            sensor.StepValue = 0.5f;
            sensor.DefinedSecondValue = 400;
            device.OpCodes.SetDefinedSensor.ExternalSensorInfo = sensor;
            MicroLabAPI.OpCodes.Generic.Setup setup = device.OpCodes.Setup;
            setup.UserDefined = true;
            setup.InternalTemperatureAlarm = setup.InternalHumidityAlarm = setup.DewPointAlarm = new Alarm { High = new IntegerFraction(), Low = new IntegerFraction() };
            setup.ExternalSensorAlarm = new Alarm { High = new IntegerFraction(50, 0), Low = new IntegerFraction(10, 0) };
            List<byte[]> sent = new List<byte[]>();
            setup.Send = report => sent.Add(report);

            setup.Run();
            setup.Run();

            // The external sensor's limits are the last six alarm bytes, before the UTC byte.
            Assert.Equal(sent[0].Skip(30).Take(6), sent[1].Skip(30).Take(6));
            Assert.Equal(50f, setup.ExternalSensorAlarm.High.ToFloat());

            // The sensor's definition carries both displayed values whole, one after the other.
            sensor.DisplayedUserDefinedFirstValue = 4;
            sensor.DisplayedUserDefinedSecondValue = 20;
            List<byte[]> defined = new List<byte[]>();
            device.OpCodes.SetDefinedSensor.Send = report => defined.Add(report);
            device.OpCodes.SetDefinedSensor.Run();
            byte[] displayed = BitConverter.GetBytes(4f).Concat(BitConverter.GetBytes(20f)).ToArray();
            Assert.Contains(Enumerable.Range(0, defined.Single().Length - 7), i => defined[0].Skip(i).Take(8).SequenceEqual(displayed));
        }

        [Fact]
        public void ML1StatusIsReassembledFromTheStreamAndChecked()
        {
            // The serial logger needs its port to be built; the command set only needs a device
            // to log to.
            EC850 device = NewEC850();
            ML1.OpCodeList opCodes = new ML1.OpCodeList(device);
            device.Offline = true;
            List<byte[]> sent = new List<byte[]>();
            opCodes.Initialize(report => sent.Add(report), (i, v, t) => true, (i, t) => true);
            try
            {
                opCodes.Status.Run();
                Assert.Equal(new byte[] { 0xE5, 0x12, 0xF7 }, sent.Single());

                byte[] status = ML1Status(interval: 120, sn: "1234", comment: "cold room");
                ErrorCodeEnum error;
                // A broken checksum is dropped.
                byte[] broken = (byte[])status.Clone();
                broken[broken.Length - 1]++;
                opCodes.Analyze(broken, out error);
                Assert.NotEqual(120, opCodes.Status.Interval);

                // Noise, then the packet in two pieces.
                opCodes.Analyze(new byte[] { 0x00, 0x13 }.Concat(status.Take(30)).ToArray(), out error);
                opCodes.Analyze(status.Skip(30).ToArray(), out error);

                ML1.Status parsed = (ML1.Status)opCodes.Status;
                Assert.Equal(120, parsed.Interval);
                Assert.Equal("1234", parsed.SN);
                Assert.Equal("cold room", parsed.Comment);
                Assert.True(parsed.RunMode);
                Assert.Equal(MicroXDevice.SampleCapacityKEnum.K16, parsed.SampleCapacityK);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), parsed.CurrentTime.ToDateTime());
            }
            finally
            {
                opCodes.Dispose();
            }
        }

        [Fact]
        public void ML1StatusIsFoundAfterNoiseHoldingItsOpCodeBetweenBytes()
        {
            EC850 device = NewEC850();
            ML1.OpCodeList opCodes = new ML1.OpCodeList(device);
            device.Offline = true;
            opCodes.Initialize(report => { }, (i, v, t) => true, (i, t) => true);
            try
            {
                // The hex text of the noise, 0E5A55A0, holds the status op code E5A55A at an odd place.
                byte[] noise = { 0x0E, 0x5A, 0x55, 0xA0 };
                ErrorCodeEnum error;
                opCodes.Analyze(noise.Concat(ML1Status(interval: 120, sn: "1234", comment: "cold room")).ToArray(), out error);

                Assert.Equal(120, opCodes.Status.Interval);
            }
            finally
            {
                opCodes.Dispose();
            }
        }

        [Fact]
        public void BT06AdvertisementGivesBatteryAndReadings()
        {
            BT06Device device = new BT06Device("A1B2C3D4E5F6");
            byte[] advertisement = new byte[19];
            advertisement[11] = 70;                                  // (70 + 200) × 10 mV = 2.7 V
            advertisement[15] = 0xEE; advertisement[16] = 0x02;      // 75.0 °F, logger in °F
            advertisement[17] = 0xC2; advertisement[18] = 0x01;      // 45.0 %RH

            device.ParseAdvertisment(advertisement);

            Assert.Equal(90, device.BatteryLevel);
            Assert.Equal(23.89, device.in_AdvertisedTemperature, 2);
            Assert.Equal(45.0, device.in_AdvertisedHumidity, 3);

            // Too short to be an advertisement of the logger: ignored.
            device.ParseAdvertisment(new byte[18]);
            Assert.Equal(90, device.BatteryLevel);
        }

        internal static byte[] ML1Status(ushort interval, string sn, string comment)
        {
            byte[] report = new byte[ML1.OpCodes.PacketSizeAck.Status];
            ML1.OpCodes.Ack.Status.CopyTo(report, 0);
            report[3] = 0x01 | 0x40;            // running, 16K
            report[4] = 0;                       // averaging
            new byte[] { 24, 5, 6, 7, 8, 9 }.CopyTo(report, 5);
            report[11] = (byte)interval;
            report[12] = (byte)(interval >> 8);
            System.Text.Encoding.ASCII.GetBytes(sn).CopyTo(report, 25);
            System.Text.Encoding.ASCII.GetBytes(comment).CopyTo(report, 29);
            report[report.Length - 1] = (byte)report.Take(report.Length - 1).Sum(b => b);
            return report;
        }
    }
}
