namespace CFR
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Asks, in audit-trail mode, for the reason of a change before the change is written to the
	/// audit table. OK stays disabled until a reason is typed.
	/// </summary>
	public class ReasonForm : Form
	{
		private readonly TextBox ReasonTextBox = new TextBox();
		private readonly Button OKButton = new Button();
		private readonly Button CancelFormButton = new Button();

		public ReasonForm()
		{
			Text = "Reason for change";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(360, 130);
			Icon = CFRSettingsFile.SoftwareIcon;

			Label ReasonLabel = new Label();
			ReasonLabel.Text = "Reason for change:";
			ReasonLabel.SetBounds(12, 12, 336, 18);
			ReasonTextBox.Multiline = true;
			ReasonTextBox.SetBounds(12, 34, 336, 50);
			ReasonTextBox.TextChanged += delegate { OKButton.Enabled = GetReason().Length > 0; };
			OKButton.Text = "OK";
			OKButton.DialogResult = DialogResult.OK;
			OKButton.Enabled = false;
			OKButton.SetBounds(192, 95, 75, 25);
			CancelFormButton.Text = "Cancel";
			CancelFormButton.DialogResult = DialogResult.Cancel;
			CancelFormButton.SetBounds(273, 95, 75, 25);
			AcceptButton = OKButton;
			CancelButton = CancelFormButton;
			Controls.AddRange(new Control[] { ReasonLabel, ReasonTextBox, OKButton, CancelFormButton });
		}

		/// <summary>The reason typed, trimmed.</summary>
		public string GetReason()
		{
			return ReasonTextBox.Text.Trim();
		}
	}
}
