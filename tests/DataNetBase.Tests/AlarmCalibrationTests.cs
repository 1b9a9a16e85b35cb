using System;
using System.Threading;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using Xunit;

namespace DataNetBase.Tests
{
    [Collection("Suite")]
    public class AlarmCalibrationTests
    {
        static string Text(string Id) { return SettingsFile.BaseSettings.GetString(Id); }

        [Fact]
        public void AlarmAndWarningLimits()
        {
            SensorInformation sensor = new SensorInformation(0)
            {
                HighAlarmValue = 30, HighWarningValue = 25, LowWarningValue = 5, LowAlarmValue = 0,
                ActiveHighAlarm = true, ActiveHighWarning = true, ActiveLowAlarm = true, ActiveLowWarning = false,
            };
            Assert.Equal("", sensor.GetAlarmString(15));
            Assert.Equal(Text("MSG448"), sensor.GetAlarmString(26));
            Assert.Equal(Text("MSG364"), sensor.GetAlarmString(30));
            Assert.Equal("", sensor.GetAlarmString(4));
            Assert.Equal(Text("MSG362"), sensor.GetAlarmString(-1));
        }

        [Fact]
        public void AlarmDelayRunsOneWorkerPerAlarmKind()
        {
            SensorInformation sensor = new SensorInformation(0);
            object[] seen = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            WorkerDelegate worker = p => { seen = (object[])p; done.Set(); };
            sensor.InitializeAlarmDelay(worker);
            Assert.Equal(ThreadState.Unstarted, sensor.AlarmHighDelayWorker.ThreadState);

            sensor.StartAlarmDelay(sensor, SensorInformation.AlarmDelayWorkerStateEnum.High, worker);
            Assert.True(done.Wait(5000));
            Assert.Same(sensor, seen[0]);
            Assert.Equal(SensorInformation.AlarmDelayWorkerStateEnum.High, seen[1]);
            Assert.Equal(ThreadState.Unstarted, sensor.AlarmLowDelayWorker.ThreadState);
        }

        [Fact]
        public void TwoPointCalibrationIsALine()
        {
            SensorInformation sensor = new SensorInformation(0) { SensorType = SensorTypeEnum.Current4_20mA, deviceInfo = new TestLogger(1) };
            sensor.CalibrationInfo = CalibrationInformation.Create(sensor);
            sensor.CalibrationInfo.Calculate(new decimal[] { 0, 100 }, new decimal[] { 10, 110 });
            Assert.Equal(1m, sensor.CalibrationInfo.Gain);
            Assert.Equal(-10m, sensor.CalibrationInfo.Offset);
            Assert.Equal(40m, sensor.CalibrationInfo.Calibrate(50));
        }

        [Fact]
        public void ThreePointCalibrationFitsTheThermistorCurve()
        {
            SensorInformation sensor = new SensorInformation(0) { SensorType = SensorTypeEnum.InternalNTC_MicroLiteII, deviceInfo = new TestLogger(1), Use3PointCalibration = true };
            sensor.CalibrationInfo = CalibrationInformation.Create(sensor);
            sensor.CalibrationInfo.Reset();
            decimal[] read = { 0, 25, 50 }, reference = { 0.5m, 25.4m, 50.2m };
            decimal[] resistance = Array.ConvertAll(read, t => sensor.CalibrationInfo.InverseFunction(t, true));
            sensor.CalibrationInfo.Calculate(reference, read);
            for (int i = 0; i < 3; i++)
                Assert.Equal((double)reference[i], (double)sensor.CalibrationInfo.Function(resistance[i], false), 2);
        }
    }
}
