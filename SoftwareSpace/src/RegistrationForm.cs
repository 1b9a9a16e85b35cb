namespace SoftwareSpace
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>Shows the licence state of a module and takes an activation key.</summary>
	public class RegistrationForm : Form
	{
		private readonly Software Module;
		private readonly Label StateLabel = new Label();
		private readonly TextBox KeyTextBox = new TextBox();
		private readonly Button RegisterButton = new Button();
		private readonly Button CloseButton = new Button();

		public RegistrationForm(Software Module)
		{
			this.Module = Module;
			Text = Module.Description + " - Registration";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 150);

			StateLabel.SetBounds(12, 12, 396, 48);
			KeyTextBox.SetBounds(12, 70, 396, 22);
			RegisterButton.SetBounds(232, 110, 84, 28);
			RegisterButton.Text = "Register";
			RegisterButton.Click += RegisterButton_Click;
			CloseButton.SetBounds(324, 110, 84, 28);
			CloseButton.Text = "Close";
			CloseButton.DialogResult = DialogResult.Cancel;
			CancelButton = CloseButton;
			AcceptButton = RegisterButton;
			Controls.AddRange(new Control[] { StateLabel, KeyTextBox, RegisterButton, CloseButton });
			ShowState(null);
		}

		private void ShowState(string Message)
		{
			string state;
			switch (Module.ActivationState)
			{
				case Software.ValidationResult.None:
					state = Module.Activated ? "Activated." : "Trial: " + Module.TrialDaysLeft + " day(s) left.";
					break;
				case Software.ValidationResult.TrialNotStarted:
					state = "The trial has not started.";
					break;
				default:
					state = "The trial has ended. Enter an activation key.";
					break;
			}
			StateLabel.Text = Module.Name + ": " + state + (Message == null ? "" : "\n" + Message);
		}

		private void RegisterButton_Click(object sender, EventArgs e)
		{
			if (Module.Register(KeyTextBox.Text.Trim()))
			{
				DialogResult = DialogResult.OK;
				return;
			}
			ShowState("The key is not valid.");
		}
	}
}
