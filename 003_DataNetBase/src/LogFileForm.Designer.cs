namespace DataNetBase
{
    public partial class LogFileForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OpenLogFolderbutton = new System.Windows.Forms.Button();
            this.OpenLogButton = new System.Windows.Forms.Button();
            this.OpenNewLogButton = new System.Windows.Forms.Button();
            this.SaveLogButton = new System.Windows.Forms.Button();
            this.LogTextBox = new System.Windows.Forms.RichTextBox();
            this.DisplayBuffer = new System.Windows.Forms.RichTextBox();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // OpenLogFolderbutton
            // 
            this.OpenLogFolderbutton.AutoEllipsis = true;
            this.OpenLogFolderbutton.Cursor = System.Windows.Forms.Cursors.Default;
            this.OpenLogFolderbutton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.OpenLogFolderbutton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.OpenLogFolderbutton.Location = new System.Drawing.Point(765, 402);
            this.OpenLogFolderbutton.Name = "OpenLogFolderbutton";
            this.OpenLogFolderbutton.Size = new System.Drawing.Size(108, 37);
            this.OpenLogFolderbutton.TabIndex = 28;
            this.OpenLogFolderbutton.Text = "Open Log Folder";
            this.OpenLogFolderbutton.UseVisualStyleBackColor = true;
            this.OpenLogFolderbutton.Click += new System.EventHandler(this.OpenLogFolderbutton_Click);
            // 
            // OpenLogButton
            // 
            this.OpenLogButton.AutoEllipsis = true;
            this.OpenLogButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.OpenLogButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.OpenLogButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.OpenLogButton.Location = new System.Drawing.Point(765, 359);
            this.OpenLogButton.Name = "OpenLogButton";
            this.OpenLogButton.Size = new System.Drawing.Size(108, 37);
            this.OpenLogButton.TabIndex = 27;
            this.OpenLogButton.Text = "Open Log File";
            this.OpenLogButton.UseVisualStyleBackColor = true;
            this.OpenLogButton.Click += new System.EventHandler(this.OpenLogButton_Click);
            // 
            // OpenNewLogButton
            // 
            this.OpenNewLogButton.AutoEllipsis = true;
            this.OpenNewLogButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.OpenNewLogButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.OpenNewLogButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.OpenNewLogButton.Location = new System.Drawing.Point(765, 316);
            this.OpenNewLogButton.Name = "OpenNewLogButton";
            this.OpenNewLogButton.Size = new System.Drawing.Size(108, 37);
            this.OpenNewLogButton.TabIndex = 26;
            this.OpenNewLogButton.Text = "New Log File";
            this.OpenNewLogButton.UseVisualStyleBackColor = true;
            this.OpenNewLogButton.Click += new System.EventHandler(this.OpenNewLogButton_Click);
            // 
            // SaveLogButton
            // 
            this.SaveLogButton.AutoEllipsis = true;
            this.SaveLogButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.SaveLogButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.SaveLogButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.SaveLogButton.Location = new System.Drawing.Point(765, 273);
            this.SaveLogButton.Name = "SaveLogButton";
            this.SaveLogButton.Size = new System.Drawing.Size(108, 37);
            this.SaveLogButton.TabIndex = 25;
            this.SaveLogButton.Text = "Save Log File";
            this.SaveLogButton.UseVisualStyleBackColor = true;
            this.SaveLogButton.Click += new System.EventHandler(this.SaveLogButton_Click);
            // 
            // LogTextBox
            // 
            this.LogTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LogTextBox.Location = new System.Drawing.Point(12, 12);
            this.LogTextBox.MaximumSize = new System.Drawing.Size(1000, 1000);
            this.LogTextBox.Name = "LogTextBox";
            this.LogTextBox.Size = new System.Drawing.Size(743, 728);
            this.LogTextBox.TabIndex = 24;
            this.LogTextBox.Text = " ";
            // 
            // DisplayBuffer
            // 
            this.DisplayBuffer.Font = new System.Drawing.Font("Miriam Fixed", 8.25F);
            this.DisplayBuffer.Location = new System.Drawing.Point(785, 12);
            this.DisplayBuffer.Name = "DisplayBuffer";
            this.DisplayBuffer.Size = new System.Drawing.Size(84, 131);
            this.DisplayBuffer.TabIndex = 23;
            this.DisplayBuffer.Text = " ";
            this.DisplayBuffer.Visible = false;
            // 
            // CloseButton
            // 
            this.CloseButton.AutoEllipsis = true;
            this.CloseButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.CloseButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.CloseButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.CloseButton.Location = new System.Drawing.Point(765, 445);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(108, 37);
            this.CloseButton.TabIndex = 29;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // LogFileForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(885, 755);
            this.ControlBox = false;
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.OpenLogFolderbutton);
            this.Controls.Add(this.OpenLogButton);
            this.Controls.Add(this.OpenNewLogButton);
            this.Controls.Add(this.SaveLogButton);
            this.Controls.Add(this.LogTextBox);
            this.Controls.Add(this.DisplayBuffer);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogFileForm";
            this.Text = "LogFileForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LogFileForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
