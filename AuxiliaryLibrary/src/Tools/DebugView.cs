namespace AuxiliaryLibrary.Tools
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>A window that shows debug output lines of a module.</summary>
	public class DebugView : Form
	{
		private readonly TextBox OutputTextBox;

		public DebugView(string Description, string Kind)
		{
			Text = Description + " " + Kind;
			Size = new Size(700, 450);
			OutputTextBox = new TextBox();
			OutputTextBox.Multiline = true;
			OutputTextBox.ReadOnly = true;
			OutputTextBox.ScrollBars = ScrollBars.Both;
			OutputTextBox.WordWrap = false;
			OutputTextBox.Dock = DockStyle.Fill;
			OutputTextBox.Font = new Font(FontFamily.GenericMonospace, 9f);
			Controls.Add(OutputTextBox);
		}

		/// <summary>Appends the text, then a line break when NewLine is true.</summary>
		public void Write(string Str, bool NewLine)
		{
			string text = NewLine ? Str + Environment.NewLine : Str;
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke(new Action<string>(Append), text);
			else
				Append(text);
		}

		public void WriteLine(string Str, bool NewLine)
		{
			Write(DateTime.Now.ToString("HH:mm:ss.fff") + " " + Str, NewLine);
		}

		/// <summary>Writes a line that names the device it is about.</summary>
		public void WriteLine(string Str, object Device)
		{
			WriteLine((Device == null ? "" : "[" + Device + "] ") + Str, true);
		}

		private void Append(string Text)
		{
			OutputTextBox.AppendText(Text);
		}
	}
}
