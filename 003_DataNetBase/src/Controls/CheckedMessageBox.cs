using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataNetBase.Controls
{
    /// <summary>
    /// Asks before a setup file is applied to each connected device; the user may also ask for
    /// the device to be run after its setup and not to be asked again (until Initialize).
    /// </summary>
    public class CheckedMessageBox : Form
    {
        private readonly CheckBox RunAfterSetupCheckBox = new CheckBox { Text = "Run the device after the setup", AutoSize = true, Location = new Point(12, 44) };
        private readonly CheckBox DontPromptAgainCheckBox = new CheckBox { Text = "Do not ask again", AutoSize = true, Location = new Point(12, 70) };

        public bool DontPromptAgain { get; private set; }
        public bool RunAfterSetup { get; private set; }

        public CheckedMessageBox()
        {
            Text = "Auto setup";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(340, 140);
            Controls.Add(new Label { Text = "Apply the setup file to the connected device?", AutoSize = true, Location = new Point(12, 14) });
            Controls.Add(RunAfterSetupCheckBox);
            Controls.Add(DontPromptAgainCheckBox);
            Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(172, 104) };
            Button CancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(254, 104) };
            Controls.Add(OkButton);
            Controls.Add(CancelButton);
            AcceptButton = OkButton;
            this.CancelButton = CancelButton;
            FormClosed += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) return;
                RunAfterSetup = RunAfterSetupCheckBox.Checked;
                DontPromptAgain = DontPromptAgainCheckBox.Checked;
            };
        }

        /// <summary>Starts over: ask again, no run after setup.</summary>
        public void Initialize()
        {
            DontPromptAgain = RunAfterSetup = false;
            RunAfterSetupCheckBox.Checked = DontPromptAgainCheckBox.Checked = false;
        }
    }
}
