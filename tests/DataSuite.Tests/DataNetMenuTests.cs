using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DataNetAPI;
using DataNetBase;
using DataNetBase.Devices;
using Xunit;
using SettingsFile = DataNetBase.Settings.SettingsFile;

namespace DataSuite.Tests
{
    /// <summary>
    /// The commands 002 offers for the receiver and its loggers, given through the window's own
    /// right-click menu against the receiver stand-in; the frames show in the log window.
    /// </summary>
    [Collection("Suite")]
    public class DataNetMenuTests
    {
        private readonly SuiteFixture Suite;

        public DataNetMenuTests(SuiteFixture suite)
        {
            Suite = suite;
        }

        private T Online<T>(uint serialNumber) where T : DataNetDevice
        {
            Func<T> find = () => Suite.Form.Devices.OfType<T>().FirstOrDefault(d => d.SerialNumber == serialNumber && d.ReceivedStatus && !d.Offline);
            Assert.True(SuiteFixture.WaitUntil(() => find() != null, 180), serialNumber + " did not report");
            return find();
        }

        /// <summary>Selects the devices in the list, opens the right-click menu and clicks the item of the capability (the click itself is queued, so a dialog it opens cannot block the test).</summary>
        private void Click(string capability, params GenericDevice[] devices)
        {
            Suite.OnUi(() =>
            {
                Suite.Form.RefreshDeviceList();
                ListView list = Suite.Form.Controls.OfType<ListView>().First();
                foreach (ListViewItem item in list.Items)
                    item.Selected = devices.Contains(item.Tag);
                list.ContextMenuStrip.Show(list, new Point(20, 20));
                ToolStripMenuItem command = list.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => (string)i.Tag == capability);
                Assert.True(command.Available && command.Enabled, capability + " is not offered");
                list.ContextMenuStrip.Close();
                Suite.Form.BeginInvoke((Action)command.PerformClick);
                return 0;
            });
        }

        /// <summary>Types the value into the command's input and confirms it.</summary>
        private void Answer(string value)
        {
            Func<Form> input = () => Suite.OnUi(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Controls.ContainsKey("Input") && f.DialogResult == DialogResult.None));
            Assert.True(SuiteFixture.WaitUntil(() => input() != null, 20), "no input asked");
            Suite.OnUi(() =>
            {
                Form dialog = input();
                dialog.Controls["Input"].Text = value;
                ((Button)dialog.AcceptButton).PerformClick();
                return 0;
            });
        }

        private string Status()
        {
            return Suite.OnUi(() => Suite.Form.Controls.OfType<StatusStrip>().First().Items[0].Text);
        }

        /// <summary>All that the coordinators' log windows have shown (each keeps only its last 500 characters).</summary>
        private readonly StringBuilder Shown = new StringBuilder();

        private string CoordinatorLog()
        {
            return Suite.OnUi(() => Shown.ToString());
        }

        private static string Hex(string text)
        {
            return string.Join(" ", text.Select(c => ((byte)c).ToString("X2")));
        }

        [Fact]
        public void ReceiverNetworkNameAndIdAreSentAndTheLogWindowShowsBothWays()
        {
            DataNetReceiverDevice receiver = Online<DataNetReceiverDevice>(90000001);
            Suite.OnUi(() =>
            {
                ToolStripMenuItem devices = (ToolStripMenuItem)Suite.Form.MainMenuStrip.Items[1];
                devices.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Log window").PerformClick();
                foreach (LogFileForm form in LogFileForm.LogFileFormList.Where(f => f.Text.StartsWith("Coordinator")))
                    form.LogTextBox.TextChanged += (s, e) => Shown.Append(form.LogTextBox.Text);
                return 0;
            });

            Click("SetNetworkName", receiver);
            Answer("North hall");
            Assert.True(SuiteFixture.WaitUntil(() => CoordinatorLog().Contains(Hex("North hall")) && CoordinatorLog().Contains("Device->PC AckMSG"), 30), "the name frame or its answer is not in the log window");
            Assert.Equal("North hall", receiver.NetworkName);

            Click("SetNetworkId", receiver);
            Answer("90000002");
            Assert.True(SuiteFixture.WaitUntil(() => CoordinatorLog().Contains("90 00 00 02 " + Hex("North hall")), 30), "the ID frame is not in the log window");
            Assert.Equal(90000002u, receiver.SerialNumber);

            // Both back, as the other tests know the receiver.
            Click("ChangeNetworkIDName", receiver);
            Answer("DataNet stand-in");
            Answer("90000001");
            Assert.True(SuiteFixture.WaitUntil(() => CoordinatorLog().Contains("90 00 00 01 " + Hex("DataNet stand-in")), 30), "the ID and name frame is not in the log window");
            Assert.Equal(90000001u, receiver.SerialNumber);
        }

        [Fact]
        public void LoggerTurnsRepeaterAndBackAsItReportsWhenJoiningAgain()
        {
            DataNetDevice logger = Online<DataNetDevice>(10000102);
            bool router = logger.LoggerRouterMode;
            foreach (bool wanted in new[] { !router, router })
            {
                Click("ToggleLoggerRepeater", logger);
                // The mode bit 0x02 the logger reports when it joins again after its reset.
                Assert.True(SuiteFixture.WaitUntil(() => ((logger.LoggerMode & 0x02) != 0) == wanted && logger.LoggerRouterMode == wanted && !logger.Offline && logger.ReceivedStatus, 60), "the logger did not join again in the mode asked for");
            }
        }

        [Fact]
        public void SignalTestRunsOnEverySelectedLoggerAndTheTransmissionLevelTestAnswers()
        {
            DataNetDevice first = Online<DataNetDevice>(10000101), second = Online<DataNetDevice>(10000102);
            Click("SignalTest", first, second);
            Assert.True(SuiteFixture.WaitUntil(() => Status() == "10000101: " + APIResult.Success + "; 10000102: " + APIResult.Success, 20), Status());

            Click("TransmissionLevelTest", second);
            Assert.True(SuiteFixture.WaitUntil(() => second.ExtraToolTipInfoString.Contains("3. Unit exited test mode successfully"), 60), "no answer to the transmission level test");
            Assert.Contains("1. Non PA channel:  78%: Pass", second.ExtraToolTipInfoString);
            Assert.Contains("2. PA channel:  78%: Pass", second.ExtraToolTipInfoString);
        }

        [Fact]
        public void AlarmOfARunningLoggerIsOfferedForResetAndResetAtTheLogger()
        {
            DataNetDevice logger = Online<DataNetDevice>(10000101);
            // Setup and run with a high alarm below the cold room's temperature (about 4.3 °C).
            SetupCommandParameters setup = new SetupCommandParameters(logger);
            setup.DataLoggerMode = (byte)(setup.DataLoggerMode | 0x01);
            setup.InternalTemperatureActiveHighAlarm = true;
            setup.InternalTemperatureHighAlarmValue = 3;
            Assert.Equal(APIResult.Ok, Suite.OnUi(() => logger.Setup(setup)));
            Assert.True(SuiteFixture.WaitUntil(() => logger.AlarmStatus, 60), "the logger's alarm did not reach the program");

            Click("ResetAlarm", logger);
            Assert.True(SuiteFixture.WaitUntil(() => { lock (SuiteFixture.StandInLines) return SuiteFixture.StandInLines.Contains("ColdRoom 10000101: alarm reset"); }, 30), "the alarm was not reset at the logger");
        }

        [Fact]
        public void AlarmSetupOpensTheSetupDialogOnItsPage()
        {
            DataNetDevice logger = Online<DataNetDevice>(10000102);
            // Alarm setup is offered in support mode.
            SettingsFile.BaseSettings.SupportMode = true;
            try
            {
                Click("AlarmSetup", logger);
                Func<TabControl> tabs = () => Suite.OnUi(() => Application.OpenForms.OfType<SetupForm>().SelectMany(f => f.Controls.Find("SetupTabControl", true)).OfType<TabControl>().FirstOrDefault());
                Assert.True(SuiteFixture.WaitUntil(() => tabs() != null && Suite.OnUi(() => tabs().SelectedTab.Name) == "AlarmSetupPage", 30), "the setup dialog is not on its alarm page");
            }
            finally
            {
                SettingsFile.BaseSettings.SupportMode = false;
                Suite.OnUi(() =>
                {
                    foreach (SetupForm form in Application.OpenForms.OfType<SetupForm>().ToList())
                        form.Close();
                    return 0;
                });
            }
        }
    }
}
