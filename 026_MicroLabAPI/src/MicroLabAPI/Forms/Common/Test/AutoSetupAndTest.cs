using System.Windows.Forms;

namespace MicroLabAPI.Forms.Common.Test
{
    /// <summary>
    /// Production test form; its settings (where results go, temperature resolution, minimum
    /// voltage) are kept in the module settings. While one is open for a logger (named
    /// "AutoSetupAndTest" + serial number) the logger counts as under test.
    /// </summary>
    public class AutoSetupAndTest : Form
    {
        public static string saveLocation = string.Empty;
        public static string temperatureResolution = string.Empty;
        public static string minimumVoltage = string.Empty;

        public AutoSetupAndTest(uint SerialNumber)
        {
            Name = "AutoSetupAndTest" + SerialNumber.ToString();
            Text = Name;
        }
    }
}
