using System;
using DataNetBase.Sensors;
using Xunit;

namespace DataNetBase.Tests
{
    [Collection("Suite")]
    public class SensorTests
    {
        static SensorInformation Sensor(SensorTypeEnum Type)
        {
            SensorInformation sensor = new SensorInformation(0);
            sensor.SetSensorTypeInfo(Type);
            return sensor;
        }

        [Theory]
        [InlineData(SensorTypeEnum.TemperaturePT_100, -150.3f, 0.05f)]
        [InlineData(SensorTypeEnum.TemperaturePT_100, 253.7f, 0.05f)]
        [InlineData(SensorTypeEnum.TCJ, 712.4f, 0.1f)]
        [InlineData(SensorTypeEnum.TCK, -87.6f, 0.1f)]
        [InlineData(SensorTypeEnum.TCT, 31.2f, 0.1f)]
        [InlineData(SensorTypeEnum.ExternalNTC10K, -12.34f, 0.02f)]
        [InlineData(SensorTypeEnum.InternalNTC_EC8xx, 36.6f, 0.05f)]
        [InlineData(SensorTypeEnum.ExternalNTC_EC8xx, -20.5f, 0.05f)]
        [InlineData(SensorTypeEnum.ExternalNTC_EC8xx_16Bit, 121.3f, 0.05f)]
        [InlineData(SensorTypeEnum.Current4_20mA, 12.5f, 0.01f)]
        [InlineData(SensorTypeEnum.Voltage0_10V_EC8xx, 7.25f, 0.02f)]
        [InlineData(SensorTypeEnum.InternalHumidity, 64.2f, 0.05f)]
        [InlineData(SensorTypeEnum.PicoLite2Temperature, -12.5f, 0f)]
        public void ValueToDigitalAndBack(SensorTypeEnum Type, float Value, float Tolerance)
        {
            SensorInformation sensor = Sensor(Type);
            ushort digital = sensor.GetDigitalValueFromSensorValue(Value, true, false);
            Assert.NotEqual(0, digital);
            Assert.InRange(sensor.GetSensorValueFromDigitalValue(digital, true, false), Value - Tolerance, Value + Tolerance);
        }

        [Fact]
        public void TablesFollowTheStandardModels()
        {
            // IEC 60751: 100 ohm at 0 °C, 138.51 ohm at 100 °C (counts are hundredths of an ohm).
            Assert.Equal(10000, SensorInformation.PT100ZERO);
            Assert.Equal(100f, Sensor(SensorTypeEnum.TemperaturePT_100).GetSensorValueFromDigitalValue(13851, true, false), 1);
            // ITS-90 type K: 41.276 mV at 1000 °C (count = EMF / 2 µV + 5000).
            Assert.Equal(5000 + 20638, SensorInformation.TCKDig[120]);
            // Beta model: the internal NTC reads 25 °C where the 3-point path's resistance is 10 kOhm.
            Assert.Equal(25f, Sensor(SensorTypeEnum.InternalNTC_EC8xx).GetSensorValueFromDigitalValue((uint)(327680000 / 15000), true, false), 0);
        }

        [Fact]
        public void ReadingConversionsReachTheEndsOfTheirRanges()
        {
            // The NTC tables top out at 80 °C (internal) and 150 °C (external).
            Assert.Equal(80f, Sensor(SensorTypeEnum.InternalNTC_EC8xx).GetSensorValueFromDigitalValue(SensorInformation.Table_Int_NTC_EC8xx[120], true, false));
            Assert.Equal(150f, Sensor(SensorTypeEnum.ExternalNTC_EC8xx).GetSensorValueFromDigitalValue(SensorInformation.Table_Ext_NTC_EC8xx[200], true, false));
            // 16-bit 4-20 mA: 44 counts of zero, then 2996 counts a unit; 4 units and 2995 counts read 5.
            Assert.Equal(5f, Sensor(SensorTypeEnum.Current4_20mA_EC8xx_16Bit).GetSensorValueFromDigitalValue(44 + 4 * 2996 + 2995, true, false), 2);
            // MicroLite II 4-20 mA on firmware 1.01 and later: 1.024 V over 80.6 ohm is the centre code 32768.
            SensorInformation microLite = Sensor(SensorTypeEnum.Current4_20mA_MicroLiteII);
            microLite.deviceInfo = new TestLogger(1) { FirmwareVersion = 1.01f };
            Assert.InRange(microLite.GetDigitalValueFromSensorValue(1.024f / 0.0806f, false, true), 32766, 32770);
        }

        [Fact]
        public void UserDefinedSensorIsLinear()
        {
            SensorInformation sensor = Sensor(SensorTypeEnum.Current4_20mA);
            sensor.UserDefinedSensor = true;
            sensor.StartValue = -50;
            sensor.StepValue = 0.5f;
            sensor.DefinedFirstValue = 0;
            sensor.DefinedSecondValue = 400;
            Assert.Equal(0f, sensor.GetSensorValueFromDigitalValue(100, false, false));
            Assert.Equal(100, sensor.GetDigitalValueFromSensorValue(0f, false, false));
            // Clamped to the defined range, 400 steps = 150.
            Assert.Equal(400, sensor.GetDigitalValueFromSensorValue(999f, false, false));
        }
    }
}
