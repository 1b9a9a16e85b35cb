using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AuxiliaryLibrary.MathLib;
using DataNetBase.Sensors;
using MicroLabAPI.Forms.Common.Setup;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.OpCodes;
using Xunit;

namespace MicroLabAPI.Tests
{
    public class SetupDialogTests : IClassFixture<ModuleFixture>
    {
        private static IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        /// <summary>
        /// The setup dialog of a HID logger, accepted as it opens (autorun): its pages are filled
        /// from the last status and the setup report goes out with those values.
        /// </summary>
        [Fact]
        public void SetupDialogPutsItsPagesIntoTheSetupReport()
        {
            EC850 device = ProtocolTests.NewEC850();
            // No logger behind it: the command queue only collects.
            device.Offline = true;
            device.OpCodes.Initialize(report => { }, (i, v, t) => true, (i, t) => true);
            MicroLabAPI.OpCodes.Generic.Setup status = device.OpCodes.Status;
            status.Interval = 300;
            status.CyclicMode = true;
            status.InternalTemperatureSensorActive = true;
            status.InternalTemperatureAlarm = status.InternalHumidityAlarm = status.DewPointAlarm = status.ExternalSensorAlarm =
                new Alarm { High = new IntegerFraction(40, 0), Low = new IntegerFraction(-10, 0) };
            device.SetDeviceSensors();

            using (SetupWrapper dialog = new SetupWrapper(device.UID, device))
                Assert.Equal(DialogResult.OK, dialog.ShowDialog(null, true, false, null));

            Assert.Contains(GenericOpCodeEnum.Setup, device.OpCodes.OpCodeQueue);
            byte[] setup = null;
            device.OpCodes.Setup.Send = report => setup = report;
            device.OpCodes.Setup.Run();
            Assert.Equal(MicroLabAPI.OpCodes.EC8xx.OpCodes.Send.Setup[0], setup[1]);
            Assert.Equal(300, setup[10] | setup[11] << 8);
            Assert.Equal(0x02, setup[2] & 0x02);
            device.OpCodes.Dispose();
        }

        /// <summary>
        /// A logger recording temperature and humidity, set up with humidity unticked on the
        /// sensors page: the setup report asks for temperature only.
        /// </summary>
        [Fact]
        public void SensorsUntickedOnThePageAreLeftOutOfTheSetup()
        {
            EC850 device = ProtocolTests.NewEC850();
            device.Offline = true;
            device.OpCodes.Initialize(report => { }, (i, v, t) => true, (i, t) => true);
            MicroLabAPI.OpCodes.Generic.Setup status = device.OpCodes.Status;
            status.Interval = 300;
            status.InternalTemperatureSensorActive = status.InternalHumiditySensorActive = true;
            status.InternalTemperatureAlarm = status.InternalHumidityAlarm = status.DewPointAlarm = status.ExternalSensorAlarm =
                new Alarm { High = new IntegerFraction(40, 0), Low = new IntegerFraction(-10, 0) };
            device.SetDeviceSensors();

            using (SetupWrapper dialog = new SetupWrapper(device.UID, device))
            {
                // The user unticks humidity, then presses Setup.
                dialog.Shown += (s, e) =>
                {
                    ((SensorControl)dialog.Controls.Find(SensorIndexEnum.HUMIDITY_SENSOR.ToString(), true).Single()).Checked = false;
                    Descendants(dialog).OfType<Button>().First(b => b.Text == "Setup").PerformClick();
                };
                Assert.Equal(DialogResult.OK, dialog.ShowDialog(null, false, false, null));
            }

            byte[] setup = null;
            device.OpCodes.Setup.Send = report => setup = report;
            device.OpCodes.Setup.Run();
            Assert.Equal(0x01, setup[3] & 0x03);
            device.OpCodes.Dispose();
        }
    }
}
