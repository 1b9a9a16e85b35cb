using System.Drawing;
using System.Windows.Forms;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Setup
{
    public delegate void EnableSetupDelegate(bool enable);
    public delegate int GetNumberOfActiveSensorsDelegate();
    public delegate void UpdateTemperatureUnitDelegate(bool fahrenheit);
    public delegate void OnSensorSelectedDelegate(SensorControl sensor);
    public delegate void ShowSensorTabDelegate();
    public delegate void RegisterForUnitChangeDelegate(SensorControl sensor);
    public delegate void UpdateLoggingTimeDelegate();
    public delegate void UpdateSensorCheckBoxDelegate();

    /// <summary>
    /// A page whose content can be checked before the setup is sent.
    /// </summary>
    public interface ISetupControl
    {
        bool ValidateContent();
    }

    /// <summary>
    /// The frame that shows the setup pages; Show brings the given page to the front.
    /// </summary>
    public interface ISetupView
    {
        void Show(GenericSetupPage page);
    }

    /// <summary>
    /// One page of the setup dialog, filled from a logger by Initialize.
    /// </summary>
    public class GenericSetupPage : UserControl
    {
        protected MicroXDevice deviceInfo;

        /// <summary>
        /// Picture shown on the page's tab; none when null.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// The dialog the page is shown in.
        /// </summary>
        public ISetupView SetupView { get; set; }

        public ToolTip ToolTipInfo { get; private set; }

        public GenericSetupPage()
        {
            ToolTipInfo = new ToolTip();
            SetupView = new NoSetupView();
        }

        public virtual void Initialize(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Brings the controls in line with each other after an option changed.
        /// </summary>
        public virtual void RefreshControls()
        {
        }

        /// <summary>
        /// A page outside a dialog has nothing to bring to the front.
        /// </summary>
        private class NoSetupView : ISetupView
        {
            public void Show(GenericSetupPage page)
            {
            }
        }
    }
}
