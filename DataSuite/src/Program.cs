using System;
using System.Windows.Forms;

namespace DataSuite
{
    /// <summary>
    /// The program of the desktop suite: the host that the device modules (DataNetAPI, MicroLabAPI)
    /// and their base library plug into. It shows one main window, which starts the modules.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
