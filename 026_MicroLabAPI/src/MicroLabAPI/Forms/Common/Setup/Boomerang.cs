using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DataNetBase;
using DataNetBase.Settings;
using MicroLabAPI.Devices;

namespace MicroLabAPI.Forms.Common.Setup
{
    /// <summary>
    /// Boomerang page: the report-by-e-mail settings kept in the logger (author, comment,
    /// temperature unit, alarm levels) and the recipients, limited to what fits the logger's
    /// bank.
    /// </summary>
    public class Boomerang : GenericSetupPage, ISetupControl
    {
        protected GroupBox SettingsGroup;
        protected GroupBox ContactsGroup;
        protected Panel SettingsPanel;
        protected Button AddButton;
        protected TextBox CommentTextBox;
        protected TextBox AuthorTextBox;
        protected RadioButton FRadioButton;
        protected RadioButton CRadioButton;
        protected CheckBox DisplayAlarmLevelsCheckBox;
        protected TextBox ContactTextBox;
        protected ListBox ContactsListBox;

        /// <summary>
        /// Bytes of the logger's memory for the recipients (two banks).
        /// </summary>
        protected virtual ushort BankSize
        {
            get { return 122; }
        }

        public Boomerang()
        {
            SettingsGroup = new GroupBox { Name = "SettingsGroup", Dock = DockStyle.Top, Height = 150 };
            SettingsPanel = new Panel { Name = "SettingsPanel", Dock = DockStyle.Fill };
            AuthorTextBox = new TextBox { Name = "AuthorTextBox", Left = 10, Top = 10, Width = 200 };
            CommentTextBox = new TextBox { Name = "CommentTextBox", Left = 10, Top = 40, Width = 200 };
            CRadioButton = new RadioButton { Name = "CRadioButton", Text = "°C", Left = 10, Top = 70, AutoSize = true, Checked = true };
            FRadioButton = new RadioButton { Name = "FRadioButton", Text = "°F", Left = 80, Top = 70, AutoSize = true };
            DisplayAlarmLevelsCheckBox = new CheckBox { Name = "DisplayAlarmLevelsCheckBox", Left = 10, Top = 100, AutoSize = true, Text = SettingsFile.BaseSettings.GetString("MSG1906") };
            SettingsPanel.Controls.AddRange(new Control[] { AuthorTextBox, CommentTextBox, CRadioButton, FRadioButton, DisplayAlarmLevelsCheckBox });
            SettingsGroup.Controls.Add(SettingsPanel);

            ContactsGroup = new GroupBox { Name = "ContactsGroup", Dock = DockStyle.Fill };
            ContactTextBox = new TextBox { Left = 10, Top = 20, Width = 200 };
            AddButton = new Button { Name = "AddButton", Text = "+", Left = 220, Top = 18, Width = 30 };
            ContactsListBox = new ListBox { Left = 10, Top = 50, Width = 240, Height = 80 };
            ContactsGroup.Controls.AddRange(new Control[] { ContactTextBox, AddButton, ContactsListBox });
            AddButton.Click += (s, e) => AddContact(ContactTextBox.Text);

            Controls.Add(ContactsGroup);
            Controls.Add(SettingsGroup);
            Text = SettingsFile.BaseSettings.GetString("MSG1905");
        }

        public string Author { get { return AuthorTextBox.Text; } set { AuthorTextBox.Text = value; } }
        public string Comment { get { return CommentTextBox.Text; } set { CommentTextBox.Text = value; } }
        public bool DisplayAlarmLevels { get { return DisplayAlarmLevelsCheckBox.Checked; } set { DisplayAlarmLevelsCheckBox.Checked = value; } }
        public bool ShowTemperatureInCelsius { get { return CRadioButton.Checked; } set { CRadioButton.Checked = value; FRadioButton.Checked = !value; } }

        public string[] Emails
        {
            get { return ContactsListBox.Items.Cast<string>().ToArray(); }
        }

        public override void Initialize(MicroXDevice deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            LoadBoomerangPage();
        }

        /// <summary>
        /// Fills the page from the settings last read from the logger.
        /// </summary>
        public virtual void LoadBoomerangPage()
        {
            MicroLabAPI.OpCodes.Generic.Boomerang info = deviceInfo.OpCodes.GetBoomerang;
            ContactsListBox.Items.Clear();
            if (info == null)
                return;
            Author = info.Author;
            Comment = info.Comment;
            ShowTemperatureInCelsius = info.ShowTemperatureInCelsius;
            DisplayAlarmLevels = info.DisplayAlarmLevels;
            foreach (string email in info.Emails)
                ContactsListBox.Items.Add(email);
        }

        /// <summary>
        /// Adds a recipient when its address still fits the bank.
        /// </summary>
        protected void AddContact(string email)
        {
            if (string.IsNullOrEmpty(email) || ContactsListBox.Items.Contains(email))
                return;
            int used = Emails.Sum(e => Encoding.ASCII.GetByteCount(e) + 1);
            if (used + Encoding.ASCII.GetByteCount(email) + 1 > BankSize)
            {
                ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1907"), ContactTextBox, 2000);
                return;
            }
            ContactsListBox.Items.Add(email);
            ContactTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Copies the page into the settings to send.
        /// </summary>
        public void ApplyTo(MicroLabAPI.OpCodes.Generic.Boomerang info)
        {
            info.Author = Author;
            info.Comment = Comment;
            info.ShowTemperatureInCelsius = ShowTemperatureInCelsius;
            info.DisplayAlarmLevels = DisplayAlarmLevels;
            info.Contacts.Clear();
            foreach (string email in Emails)
                info.Contacts.Add(new ContactInformation { Email = email });
        }

        /// <summary>
        /// Author and comment share one report of the logger (55 characters together).
        /// </summary>
        public bool ValidateContent()
        {
            if ((Author + Comment).Length <= 55)
                return true;
            SetupView.Show(this);
            ToolTipInfo.Show(SettingsFile.BaseSettings.GetString("MSG1908"), CommentTextBox, 2000);
            return false;
        }
    }
}
