using System.Windows.Forms;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Setup.OptionControls
{
    /// <summary>
    /// A control of the options group of the properties page, standing for one unit
    /// functionality.
    /// </summary>
    public interface IOptionControl
    {
        MicroXDevice.UnitFunctionalityEnum Type { get; }
        bool Checked { get; set; }
        bool Enabled { get; set; }
        bool Validate(out string errorMsg);
        void Initialize(MicroXDevice device, IWin32Window parent);
    }
}
