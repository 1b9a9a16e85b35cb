/*
 * A setup page that shows a device's LED blink options as four checkboxes and its LCD display mode
 * as a drop-down list. Initialize reads these values from the device's status opcodes into the
 * controls, and the public properties read and write the controls directly. The constructor must
 * run first: it replaces the designer's LCD items with localized strings and selects the first
 * one. A small exception type that carries a control is declared alongside.
 */
using System.Windows.Forms;
using MicroLabAPI.Devices;

using static MicroLabAPI.OpCodes.Generic.Setup;

namespace MicroLabAPI.Forms.Common.Setup
{
	/// <summary>
	/// Setup page for the device's LED and LCD display options.
	/// </summary>
	public class Display : GenericSetupPage, ISetupControl
	{
		protected GroupBox LEDConfigurationGroup;
		protected CheckBox LEDInternalHumidityAlarm;
		protected CheckBox LEDExternalSensorAlarm;
		protected CheckBox LEDNormalized;
		protected CheckBox LEDInternalTemperatureAlarm;
		protected GroupBox LCDConfigurationGroup;
		protected Label label1;
		protected ComboBox LCDComboBox;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Display));
			LEDConfigurationGroup = new System.Windows.Forms.GroupBox();
			LEDInternalHumidityAlarm = new System.Windows.Forms.CheckBox();
			LEDExternalSensorAlarm = new System.Windows.Forms.CheckBox();
			LEDNormalized = new System.Windows.Forms.CheckBox();
			LEDInternalTemperatureAlarm = new System.Windows.Forms.CheckBox();
			LCDConfigurationGroup = new System.Windows.Forms.GroupBox();
			label1 = new System.Windows.Forms.Label();
			LCDComboBox = new System.Windows.Forms.ComboBox();
			LEDConfigurationGroup.SuspendLayout();
			LCDConfigurationGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// LEDConfigurationGroup
			// 
			LEDConfigurationGroup.Controls.Add(this.LEDInternalHumidityAlarm);
			LEDConfigurationGroup.Controls.Add(this.LEDExternalSensorAlarm);
			LEDConfigurationGroup.Controls.Add(this.LEDNormalized);
			LEDConfigurationGroup.Controls.Add(this.LEDInternalTemperatureAlarm);
			resources.ApplyResources(LEDConfigurationGroup, "LEDConfigurationGroup");
			LEDConfigurationGroup.Name = "LEDConfigurationGroup";
			LEDConfigurationGroup.TabStop = false;
			// 
			// LEDInternalHumidityAlarm
			// 
			resources.ApplyResources(this.LEDInternalHumidityAlarm, "LEDInternalHumidityAlarm");
			this.LEDInternalHumidityAlarm.Name = "LEDInternalHumidityAlarm";
			this.LEDInternalHumidityAlarm.UseVisualStyleBackColor = true;
			// 
			// LEDExternalSensorAlarm
			// 
			resources.ApplyResources(this.LEDExternalSensorAlarm, "LEDExternalSensorAlarm");
			this.LEDExternalSensorAlarm.Name = "LEDExternalSensorAlarm";
			this.LEDExternalSensorAlarm.UseVisualStyleBackColor = true;
			// 
			// LEDNormalized
			// 
			resources.ApplyResources(this.LEDNormalized, "LEDNormalized");
			this.LEDNormalized.Name = "LEDNormalized";
			this.LEDNormalized.UseVisualStyleBackColor = true;
			// 
			// LEDInternalTemperatureAlarm
			// 
			resources.ApplyResources(this.LEDInternalTemperatureAlarm, "LEDInternalTemperatureAlarm");
			this.LEDInternalTemperatureAlarm.Name = "LEDInternalTemperatureAlarm";
			this.LEDInternalTemperatureAlarm.UseVisualStyleBackColor = true;
			// 
			// LCDConfigurationGroup
			// 
			LCDConfigurationGroup.Controls.Add(this.label1);
			LCDConfigurationGroup.Controls.Add(this.LCDComboBox);
			resources.ApplyResources(LCDConfigurationGroup, "LCDConfigurationGroup");
			LCDConfigurationGroup.Name = "LCDConfigurationGroup";
			LCDConfigurationGroup.TabStop = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// LCDComboBox
			// 
			LCDComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			LCDComboBox.FormattingEnabled = true;
			LCDComboBox.Items.AddRange(new object[] {
            resources.GetString("LCDComboBox.Items"),
            resources.GetString("LCDComboBox.Items1"),
            resources.GetString("LCDComboBox.Items2"),
            resources.GetString("LCDComboBox.Items3")});
			resources.ApplyResources(LCDComboBox, "LCDComboBox");
			LCDComboBox.Name = "LCDComboBox";
			// 
			// Display
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(LEDConfigurationGroup);
			this.Controls.Add(LCDConfigurationGroup);
			this.Name = "Display";
			LEDConfigurationGroup.ResumeLayout(false);
			LEDConfigurationGroup.PerformLayout();
			LCDConfigurationGroup.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Loaded once for the type. The order must match LCDOptionsEnum, because the LCD
		/// properties compare SelectedIndex with those enum values.
		/// </summary>
		private static readonly string[] LCDOptions = new[] {
		                                                    	DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1370"),
		                                                    	DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1371"),
		                                                    	DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1372"),
		                                                    	DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1373")
		                                                    };

		public bool LEDInternalHumidityAlarmChecked { get { return LEDInternalHumidityAlarm.Checked; } set { LEDInternalHumidityAlarm.Checked = value; } }
		public bool LEDExternalSensorAlarmChecked { get { return LEDExternalSensorAlarm.Checked; } set { LEDExternalSensorAlarm.Checked = value; } }
		public bool LEDNormalizedChecked { get { return LEDNormalized.Checked; } set { LEDNormalized.Checked = value; } }
		public bool LEDInternalTemperatureAlarmChecked { get { return LEDInternalTemperatureAlarm.Checked; } set { LEDInternalTemperatureAlarm.Checked = value; } }
		/// <summary>
		/// Each setter acts only on true, so the four LCD properties behave like radio buttons.
		/// Setting one to false leaves the current selection as it is, for example index 2 stays 2.
		/// </summary>
		public bool AlwaysOnChecked { get { return LCDComboBox.SelectedIndex == (int)LCDOptionsEnum.AlwaysOn; } set { if (value) LCDComboBox.SelectedIndex = (int)LCDOptionsEnum.AlwaysOn; } }
		public bool OnFor30sChecked { get { return LCDComboBox.SelectedIndex == (int)LCDOptionsEnum.OnFor30s; } set { if (value) LCDComboBox.SelectedIndex = (int)LCDOptionsEnum.OnFor30s; } }
		public bool OnFor60sChecked { get { return LCDComboBox.SelectedIndex == (int)LCDOptionsEnum.OnFor60s; } set { if (value) LCDComboBox.SelectedIndex = (int)LCDOptionsEnum.OnFor60s; } }
		public bool OnFor120sChecked { get { return LCDComboBox.SelectedIndex == (int)LCDOptionsEnum.OnFor120s; } set { if (value) LCDComboBox.SelectedIndex = (int)LCDOptionsEnum.OnFor120s; } }

		public Display()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Image = null;

			Text = DataNetBase.Settings.SettingsFile.BaseSettings.GetString("MSG1344");
			// Clearing first stops the localized options from being added after the designer's
			// four resource items, which would give eight entries.
			LCDComboBox.Items.Clear();
			LCDComboBox.Items.AddRange(LCDOptions);
			// Starting at index 0 means ValidateContent passes even if Initialize is never called.
			LCDComboBox.SelectedIndex = 0;
		}

		#region MicroXDevice Options

		/// <summary>
		/// The device is kept in the inherited deviceInfo field.
		/// </summary>
		public override void Initialize(MicroXDevice deviceInfo)
		{
			this.deviceInfo = deviceInfo;
			LEDExternalSensorAlarmChecked = deviceInfo.OpCodes.Status.LEDBlinkOnExternalSensorAlarm;
			LEDInternalHumidityAlarmChecked = deviceInfo.OpCodes.Status.LEDBlinkOnInternalHumidityAlarm;
			LEDNormalizedChecked = deviceInfo.OpCodes.Status.RedLEDBlinkOnNormalized;
			LEDInternalTemperatureAlarmChecked = deviceInfo.OpCodes.Status.LEDBlinkOnInternalTemperatureAlarm;
			// The LCD value is mapped through the switch rather than cast, because the device enum
			// and the list order are separate types.
			SetLCDConfiguration(deviceInfo.OpCodes.Status.LCDConfiguration);
		}

		protected void SetLCDConfiguration(LCDConfigurationEnum LCDConfiguration)
		{
			// Any value outside these four cases leaves the current selection, such as the default
			// index 0, unchanged.
			switch (LCDConfiguration) {
				case LCDConfigurationEnum.AlwaysOn:
					AlwaysOnChecked = true;
					break;
				case LCDConfigurationEnum.OnFor30Sec:
					OnFor30sChecked = true;
					break;
				case LCDConfigurationEnum.OnFor60Sec:
					OnFor60sChecked = true;
					break;
				case LCDConfigurationEnum.OnFor120Sec:
					OnFor120sChecked = true;
					break;
			}
		}

		public bool ValidateContent()
		{
			// The list is a DropDownList with an index set in the constructor, so SelectedItem is
			// null only if something sets SelectedIndex to -1.
			return LCDComboBox.SelectedItem != null;
		}

		private enum LCDOptionsEnum
		{
			AlwaysOn = 0,
			OnFor30s = 1,
			OnFor60s = 2,
			OnFor120s = 3
		}

		#endregion
	}

	/// <summary>
	/// Keeps a reference to the control that the message concerns alongside the message text.
	/// </summary>
	public class ControlException : System.Exception
	{
		public Control Control { get; private set; }

		public ControlException(string ExceptionString, Control Control) : base(ExceptionString) { this.Control = Control; }
	}
}
