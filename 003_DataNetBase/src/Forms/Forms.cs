using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DataNetBase.Devices;
using DataNetBase.Settings;

namespace DataNetBase.Forms
{
    /// <summary>
    /// A short message in a small borderless window that closes by itself.
    /// </summary>
    public class FloatingMessageForm : Form
    {
        private readonly Timer CloseTimer = new Timer();

        public FloatingMessageForm(string Text, int Milliseconds)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = SystemColors.Info;
            Label MessageLabel = new Label { Text = Text, AutoSize = true, Padding = new Padding(12), Font = new Font(Font.FontFamily, 10f) };
            Controls.Add(MessageLabel);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            CloseTimer.Interval = Math.Max(1, Milliseconds);
            CloseTimer.Tick += (s, e) => { CloseTimer.Stop(); Close(); };
            CloseTimer.Start();
        }

        public static void ShowMessage(string Text, int Milliseconds)
        {
            new FloatingMessageForm(Text, Milliseconds).Show();
        }
    }

    /// <summary>
    /// Base of the suite's dialogs: ApplyCustomForm gives a dialog the product's icon and title and a
    /// 50 pixel header band with the product name.
    /// </summary>
    public class CustomForm : Form
    {
        public const int HeaderHeight = 50;

        public void ApplyCustomForm(Form form)
        {
            SettingsFile Settings = SettingsFile.BaseSettings;
            string Title = form.Text ?? "";
            Settings.SoftwareInfo.OEMizeString(ref Title);
            form.Text = Title;
            try
            {
                if (Settings.GetIcon != null)
                    form.Icon = Settings.GetIcon();
            }
            catch (Exception) { }
            Label Header = new Label
            {
                Text = Settings.ProductName,
                Location = new Point(0, 0),
                Size = new Size(form.ClientSize.Width, HeaderHeight),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0),
                BackColor = Color.White,
                Font = new Font(form.Font.FontFamily, 14f, FontStyle.Bold),
            };
            form.Controls.Add(Header);
            Header.SendToBack();
        }
    }

    /// <summary>
    /// Lets the user pick contacts and groups of the base settings; those of the given list start
    /// checked. ContactGroupList holds the checked ones after OK.
    /// </summary>
    public class SelectContactsForm : Form
    {
        private readonly CheckedListBox ContactsListBox = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<BaseContactInformation> Choices = new List<BaseContactInformation>();

        public SList<BaseContactInformation> ContactGroupList { get; private set; }

        public SelectContactsForm(SList<BaseContactInformation> Selected)
        {
            ContactGroupList = new SList<BaseContactInformation>(Selected ?? new SList<BaseContactInformation>());
            Text = SettingsFile.BaseSettings.GetString("MSG832");
            Size = new Size(320, 400);
            StartPosition = FormStartPosition.CenterParent;

            Choices.AddRange(SettingsFile.BaseSettings.ContactsInfoList.Cast<BaseContactInformation>());
            Choices.AddRange(SettingsFile.BaseSettings.GroupContactsInfoList.Cast<BaseContactInformation>());
            foreach (BaseContactInformation Choice in Choices)
                ContactsListBox.Items.Add(Choice.GetName, ContactGroupList.Exists(c => c.ContactID == Choice.ContactID));

            FlowLayoutPanel Buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button CancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            OkButton.Click += (s, e) => ContactGroupList = Selection();
            Buttons.Controls.Add(CancelButton);
            Buttons.Controls.Add(OkButton);
            Controls.Add(ContactsListBox);
            Controls.Add(Buttons);
            AcceptButton = OkButton;
            this.CancelButton = CancelButton;
        }

        private SList<BaseContactInformation> Selection()
        {
            SList<BaseContactInformation> Result = new SList<BaseContactInformation>();
            foreach (int Index in ContactsListBox.CheckedIndices)
                Result.Add(Choices[Index]);
            return Result;
        }
    }

    /// <summary>Texts a ProcessingRequest shows while waiting, on success and on failure.</summary>
    public class ProcessingRequestMessages
    {
        public string Idle { get; set; } = "";
        public string Success { get; set; } = "";
        public string Fail { get; set; } = "";
    }

    /// <summary>Shows that a request to a device is being processed, then its outcome.</summary>
    public class ProcessingRequest : Form
    {
        private readonly ProcessingRequestMessages Messages;
        private readonly Label MessageLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private readonly ProgressBar Progress = new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Marquee, Height = 16 };
        private readonly Button CloseButton = new Button { Text = "OK", Dock = DockStyle.Bottom, Enabled = false };

        public ProcessingRequest(ProcessingRequestMessages Messages)
        {
            this.Messages = Messages ?? new ProcessingRequestMessages();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            Size = new Size(320, 140);
            MessageLabel.Text = this.Messages.Idle;
            CloseButton.Click += (s, e) => Close();
            Controls.Add(MessageLabel);
            Controls.Add(Progress);
            Controls.Add(CloseButton);
        }

        public void Succeeded()
        {
            Finish(Messages.Success);
        }

        public void Failed()
        {
            Finish(Messages.Fail);
        }

        private void Finish(string Text)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => Finish(Text)));
                return;
            }
            MessageLabel.Text = Text;
            Progress.Style = ProgressBarStyle.Continuous;
            Progress.Value = Progress.Maximum;
            CloseButton.Enabled = true;
        }
    }
}
