/*
 * Gives the shared Boomerang setup page a fixed bank size and a locked-down load step. After the
 * base page loads, the author and comment come from the Windows account and the device, and the
 * user cannot edit them.
 */
using System.ComponentModel;
using MicroLabAPI.Forms.Common.Setup;
using System.Security.Principal;

namespace MicroLabAPI.Forms.BT06.Setup
{
	public class Boomerang : MicroLabAPI.Forms.Common.Setup.Boomerang
	{
		/// <summary>
		/// Replaces the base class's bank size with a fixed 118.
		/// </summary>
		protected override ushort BankSize
		{
			get { return 118; }
		}

		public Boomerang()
			: base()
		{
		}

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Boomerang));
            this.SettingsGroup.SuspendLayout();
            this.ContactsGroup.SuspendLayout();
            this.SettingsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // AddButton
            // 
            this.AddButton.FlatAppearance.BorderSize = 0;
            // 
            // Boomerang
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "Boomerang";
            this.SettingsGroup.ResumeLayout(false);
            this.SettingsGroup.PerformLayout();
            this.ContactsGroup.ResumeLayout(false);
            this.ContactsGroup.PerformLayout();
            this.SettingsPanel.ResumeLayout(false);
            this.SettingsPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        public override void LoadBoomerangPage()
        {
            base.LoadBoomerangPage();
            this.CommentTextBox.Enabled = false;
            this.AuthorTextBox.Enabled = false;
            this.FRadioButton.Enabled = false;
            this.CRadioButton.Enabled = false;
            // Alarm levels are always turned on, and the checkbox that would change this is
            // hidden.
            this.DisplayAlarmLevelsCheckBox.Visible = false;
            this.DisplayAlarmLevels = true;
            // The author is the current Windows account name; if that name is empty, a fixed
            // default is used.
            this.Author = WindowsIdentity.GetCurrent().Name;
            if (this.Author.Length == 0)
            {
                this.Author = "Melvetia";
            }

            this.Comment = this.deviceInfo.Comment;
        }
	}
}
