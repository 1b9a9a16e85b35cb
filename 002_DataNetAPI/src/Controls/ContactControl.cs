namespace DataNetAPI.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DataNetBase;

    /// <summary>
    /// One SMS contact in the GSM page of the setup dialog: its name and phone number, and a
    /// button that asks the dialog to remove it.
    /// </summary>
    public class ContactControl : UserControl
    {
        public ContactInformation ContactInfo;
        public RemoveContactControlDelegate RemoveContactControl;
        private readonly Label NameLabel;
        private readonly Label PhoneLabel;
        private readonly Button RemoveButton;

        public ContactControl(ContactInformation ContactInfo)
        {
            this.ContactInfo = ContactInfo;
            Size = new Size(330, 26);
            NameLabel = new Label { Text = ContactInfo.Name, Location = new Point(3, 5), Size = new Size(150, 17), AutoEllipsis = true };
            PhoneLabel = new Label { Text = ContactInfo.PhoneNumber, Location = new Point(156, 5), Size = new Size(140, 17), AutoEllipsis = true };
            RemoveButton = new Button { Text = "X", Location = new Point(300, 1), Size = new Size(24, 23) };
            RemoveButton.Click += RemoveButton_Click;
            Controls.AddRange(new Control[] { NameLabel, PhoneLabel, RemoveButton });
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            if (RemoveContactControl != null)
            {
                RemoveContactControl(ContactInfo);
            }
        }
    }
}
