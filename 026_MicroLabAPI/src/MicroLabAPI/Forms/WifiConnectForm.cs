using System.Windows.Forms;

namespace MicroLabAPI.Forms
{
    /// <summary>
    /// Shown while a Wi-Fi logger is waited for to connect.
    /// </summary>
    public class WifiConnectForm : Form
    {
        public WifiConnectForm()
        {
            Text = "Wi-Fi";
        }
    }
}
