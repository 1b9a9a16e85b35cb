using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataNetBase.Sensors;
using DataNetBase.Settings;
using MicroLabAPI.Devices;
using MicroLabAPI.Forms.Common.Setup;

namespace MicroLabAPI.Forms.Common
{
    /// <summary>
    /// The setup dialog frame: the pages in tabs, a console line for the traffic, and Setup /
    /// Setup-and-run / Cancel. What the pages hold is sent by the device family's frame
    /// (SetupWrapper).
    /// </summary>
    public class GenericSetup : Form, ISetupView
    {
        protected readonly TabControl PagesTabControl = new TabControl { Dock = DockStyle.Fill };
        protected readonly TextBox ConsoleTextBox = new TextBox { Dock = DockStyle.Bottom, ReadOnly = true, Height = 20 };
        protected readonly Button SetupButton = new Button { Text = "Setup", Width = 100 };
        protected readonly Button SetupAndRunButton = new Button { Text = "Setup && Run", Width = 100 };
        protected readonly Button CancelSetupButton = new Button { Text = "Cancel", Width = 100, DialogResult = DialogResult.Cancel };
        protected readonly List<GenericSetupPage> Pages = new List<GenericSetupPage>();

        /// <summary>
        /// Index of the tab shown first.
        /// </summary>
        public int InitialTab { get; set; }

        /// <summary>
        /// The other dialogs of a multi-device setup.
        /// </summary>
        protected GenericSetup[] MultiSetups { get; private set; }
        protected bool RunAfterSetup { get; private set; }

        public GenericSetup()
        {
            Width = 520;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { CancelSetupButton, SetupAndRunButton, SetupButton });
            Controls.Add(PagesTabControl);
            Controls.Add(ConsoleTextBox);
            Controls.Add(buttons);
            CancelButton = CancelSetupButton;
            SetupButton.Click += (s, e) => Accept(false);
            SetupAndRunButton.Click += (s, e) => Accept(true);
        }

        protected void AddPage(GenericSetupPage page)
        {
            page.SetupView = this;
            page.Dock = DockStyle.Fill;
            Pages.Add(page);
            TabPage tab = new TabPage(page.Text);
            tab.Controls.Add(page);
            PagesTabControl.TabPages.Add(tab);
        }

        public void Show(GenericSetupPage page)
        {
            int index = Pages.IndexOf(page);
            if (index >= 0)
                PagesTabControl.SelectedIndex = index;
        }

        /// <summary>
        /// Fills the pages from the logger and shows the dialog.
        /// </summary>
        public DialogResult ShowDialog(GenericSetup[] MultiSetups, bool Autorun, bool RunAfterSetup, SensorInformation SensorInfo)
        {
            this.MultiSetups = MultiSetups;
            this.RunAfterSetup = RunAfterSetup;
            InitializePages(SensorInfo);
            if (PagesTabControl.TabCount > 0)
                PagesTabControl.SelectedIndex = Math.Max(0, Math.Min(InitialTab, PagesTabControl.TabCount - 1));
            if (Autorun)
            {
                Accept(RunAfterSetup);
                return DialogResult;
            }
            return ShowDialog();
        }

        protected virtual void InitializePages(SensorInformation SensorInfo)
        {
        }

        /// <summary>
        /// Checks every page and, when all are valid, sends the setup.
        /// </summary>
        protected void Accept(bool run)
        {
            if (!Pages.OfType<ISetupControl>().All(p => p.ValidateContent()))
                return;
            ApplySetup(run || RunAfterSetup);
            DialogResult = DialogResult.OK;
            if (Visible)
                Close();
        }

        protected virtual void ApplySetup(bool run)
        {
        }

        public virtual void PopulateDetails(string SerialNumber, string Comment)
        {
        }

        /// <summary>
        /// Shows a line of the traffic with the logger.
        /// </summary>
        public void WriteToConsole(string Caption, string Data)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => WriteToConsole(Caption, Data)));
                return;
            }
            ConsoleTextBox.Text = Caption + " " + Data;
        }
    }
}
