/*
 * Collects timestamped debug text in a 32000-byte buffer, appends it to text files under the
 * all-users settings path, and shows the last 500 characters in a window. Callers on any thread
 * use SetInfoText or DispalyInfoMessage, which re-enter themselves on the UI thread through
 * BeginInvoke. WriteToLog then copies each line into LogArray under LockWriteToLogObject and
 * flushes it through SaveLogArray and LockedSaveLogArray when the buffer nears full or a button
 * forces a flush. Nothing reaches disk unless PrintDEBUGMessages is set, and after 64 flushes to
 * one file a new file is started with a version header line. The file path is rebuilt after each
 * flush and is picked up when a new file is started or a missing file is created.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using DataNetBase.Settings;

namespace DataNetBase
{
    public partial class LogFileForm : Form
    {
        /// <summary>
        /// The constructor adds every instance to this shared list, and no code in this class
        /// removes one.
        /// </summary>
        public static List<LogFileForm> LogFileFormList = new List<LogFileForm>();
        private string LogFileName;
        private FileInfo LogFileInfo;
        private string LastLogString;
        public string LogIDstring = "";
        /// <summary>
        /// Counts flushes into the current file: 1 means the version header is written first, and
        /// above 64 a new file is started.
        /// </summary>
        private int LogFileChunkCounter = 0;
        /// <summary>
        /// Starts at 1 and is raised in CreateNewLogFile after the name has been built, so the
        /// first file carries Log# 0001 while the counter already reads 2.
        /// </summary>
        private int LogFileCounter = 1;
        /// <summary>
        /// Next free slot in LogArray, and also the number of bytes waiting to be written.
        /// </summary>
        private int LogArrayIndex = 0;

        static readonly private int LogArraySize = 32000;
        byte[] LogArray = new byte[LogArraySize];
        private bool EnableLogFile = true;
        private delegate void MakeVisibleCallback(bool MakeVisible);
        private delegate void SetTextCallback(string text);

        private Button OpenLogFolderbutton;
        private Button OpenLogButton;
        private Button OpenNewLogButton;
        private Button SaveLogButton;
        public RichTextBox LogTextBox;
        public RichTextBox DisplayBuffer;
        private Button CloseButton;

        protected object LockObject1 = new object();
        protected object LockObject2 = new object();
        protected object LockObject3 = new object();
        protected object LockWriteToLogObject = new object();

        /// <summary>
        /// Set by FormClosing so later calls from other threads stop posting work to the form.
        /// </summary>
        private bool ClosingForm;

        public LogFileForm(string LogIDstring, bool ShowForm)
        {
            LogFileFormList.Add(this);

            ClosingForm = false;
            this.InitializeComponent();

            this.Text = LogIDstring;
            this.LogIDstring = LogIDstring;

            // The name must exist before CreateNewLogFile, which builds LogFileInfo from it.
            UpdateLogFileName();
            CreateNewLogFile();
        }

        public void UpdateLogIDString(string LogIDstring)
        {
            try
            {
                this.Text = LogIDstring;
                this.LogIDstring = LogIDstring;
            }
            catch
            {
                // ignored
            }
        }

        public void MakeLogFormVisible(bool MakeVisible)
        {
            try
            {
                if (InvokeRequired)
                {
                    var d = new MakeVisibleCallback(MakeLogFormVisible);
                    // Checked again after the first test because the form can start closing
                    // between the two.
                    if(ClosingForm) return;

                    lock (LockObject1)
                    {
                        BeginInvoke(d, new object[] { MakeVisible });
                    }
                }
                else
                {
                    Visible = MakeVisible;
                }
            }
            catch (Exception e)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    SetInfoText("ERROR MakeFormVisible " + "\n" + e.Message + "\n");
                    MessageBox.Show("ERROR MakeFormVisible" + "\n" + e.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        public void SetBufferText(string text)
        {
        }
        /// <summary>
        /// pos only records the last step reached, so the error message can show where an exception
        /// occurred.
        /// </summary>
        public void WriteToLog(string text)
        {
            byte pos = 0;
            try
            {
                pos = 1;
                lock (LockWriteToLogObject)
                {
                    pos = 2;
                    LastLogString = DateTime.Now.ToString("dd/MM/yy HH:mm:ss.fff") + " " + text + "\r\n";

                    pos = 3;

                    // Keeps 1000 bytes of headroom, so a line that fits is appended without a
                    // flush. Example: at index 30990 a 20-char line gives 20+30990+1000=32010 >
                    // 32000, so the buffer is flushed and the line starts at 0.
                    if ((LastLogString.Length + LogArrayIndex + 1000) > LogArraySize) 
                    {
                        pos = 4;
                        SaveLogArray(true);
                        pos = 5;
                        // The index is reset even when LockedSaveLogArray returned early, so with
                        // debug messages off the buffered text is dropped here.
                        LogArrayIndex = 0;
                        pos = 6;
                    }
                    pos = 7;

                    // Each char is stored as its low 8 bits, one byte per character.
                    for (int i = 0; i < LastLogString.Length; i++) LogArray[LogArrayIndex++] = (byte)LastLogString[i];
                    pos = 8;
                    // Re-entering LockWriteToLogObject on the same thread is allowed by Monitor.
                    // This non-forced call writes only if the index reached 31000, which the
                    // headroom check above allows only at exactly 31000.
                    SaveLogArray(false);

                    pos = 9;
                }
                pos = 10;

            }
            catch (Exception e)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR LogFileForm - WriteToLog (" + pos.ToString() + ")\n" + e.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }
        public void SetInfoText(string text)
        {

            if (!SettingsFile.BaseSettings.PrintDEBUGMessages) return;

            if (ClosingForm) return;
            try
            {
                // Off the UI thread the call is posted back to itself, and the text is handled on
                // the next pass.
                if (this.InvokeRequired)
                {
                    var d = new SetTextCallback(SetInfoText);
                    if(ClosingForm) return;

                    lock (LockObject3)
                    {
                        BeginInvoke(d, new object[] { text });
                    }
                }
                else
                {
                    WriteToLog(text);
                    if (Visible)
                    {
                        // Keeps only the last 500 characters. Example: 480 existing + 13-char time
                        // prefix + 30-char text = 523, so the first 23 characters are removed.
                        LastLogString = LogTextBox.Text + DateTime.Now.ToString("HH:mm:ss.fff") + " " + text;
                        if (LastLogString.Length > 500) LogTextBox.Text = LastLogString.Remove(0, LastLogString.Length - 500);
                        else LogTextBox.Text = LastLogString;
                    }
                }
            }
            catch (Exception e)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    MessageBox.Show("ERROR SetInfoText" + "\n" + e.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }
        
        private void SaveLogButton_Click(object sender, EventArgs e)
        {
            SaveLogArray(true);
        }

        private void OpenNewLogButton_Click(object sender, EventArgs e)
        {
            // The buffer is flushed into the old file before LogFileInfo is switched.
            SaveLogArray(true);
            CreateNewLogFile();
        }

        private void OpenLogButton_Click(object sender, EventArgs e)
        {
            try
            {
                SaveLogArray(true);

                // Flushes first so Notepad shows everything buffered so far.
                if ((LogFileInfo != null) && (LogFileInfo.Exists)) System.Diagnostics.Process.Start("Notepad", LogFileInfo.FullName);
            }
            catch (Exception f)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    SetInfoText("ERROR OpenLogButton_Click ()" + "\n" + f.Message + "\n");
                    MessageBox.Show("ERROR OpenLogButton_Click" + "\n" + f.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        private void OpenLogFolderbutton_Click(object sender, EventArgs e)
        {
            try
            {
                if ((LogFileInfo != null) && (LogFileInfo.FullName != null)) System.Diagnostics.Process.Start("explorer.exe", Path.GetDirectoryName(LogFileInfo.FullName));
            }
            catch (Exception f)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    SetInfoText("ERROR OpenLogFolderbutton_Click ()" + "\n" + f.Message + "\n");
                    MessageBox.Show("ERROR OpenLogFolderbutton_Click" + "\n" + f.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        /// <summary>
        /// Uses whatever LogFileName holds now, which UpdateLogFileName last rebuilt, and restarts
        /// the chunk count so the next flush writes a header.
        /// </summary>
        private void CreateNewLogFile()
        {
            LogFileCounter++;

            LogFileInfo = new FileInfo(LogFileName);
            LogFileChunkCounter = 0;
        }
        
        public void SaveLogArray(bool ForceSave)
        {
            lock (LockWriteToLogObject)
            {
                LockedSaveLogArray(ForceSave);
            }
        }

        /// <summary>
        /// Takes no lock itself, so callers must already hold LockWriteToLogObject, as SaveLogArray
        /// does.
        /// </summary>
        public void LockedSaveLogArray(bool ForceSave)
        {
            try
            {
                if (!SettingsFile.BaseSettings.PrintDEBUGMessages || !EnableLogFile || (LogArrayIndex <= 0)) return;
                // A non-forced call writes only when the buffer is within 1000 bytes of full.
                if (!ForceSave && (LogArrayIndex < (LogArraySize - 1000))) return;

                LogFileChunkCounter++;
                if (LogFileChunkCounter > 64)
                {
                    CreateNewLogFile();
                    LogFileChunkCounter = 1;
                }

                FileStream str;
                if (!LogFileInfo.Exists)
                {
                    str = LogFileInfo.Create();
                    // FileInfo caches Exists, so a fresh object is built after creation. It is
                    // built from the current LogFileName, which may already differ from the file
                    // just created.
                    LogFileInfo = new FileInfo(LogFileName);
                }
                else str = LogFileInfo.OpenWrite();

                // OpenWrite starts at offset 0, so seeking to the end makes every flush append.
                str.Seek(0, SeekOrigin.End);

                if (LogFileChunkCounter == 1)
                {
                    string log_chunk_first_line = "DataSuite Version: " + SettingsFile.BaseSettings.AssemblyVersion + "\r\n";
                    byte[] bytes0 = Encoding.ASCII.GetBytes(log_chunk_first_line);
                    str.Write(bytes0, 0, bytes0.Length);
                }


                str.Write(LogArray, 0, LogArrayIndex);

                // Reached only after a successful write. An exception thrown earlier leaves the
                // buffered bytes in place for the next flush.
                LogArrayIndex = 0;
                str.Close();
                // A new timestamped name is built after every flush, but the open file changes
                // only in CreateNewLogFile or when a missing file is created.
                UpdateLogFileName();
            }
            catch
            {
                // ignored
            }
        }

        public void UpdateLogFileName()
        {
            // The name joins the run number padded to four digits, the current time, the log ID
            // and the padded file counter.
            LogFileName = SettingsFile.AllUsersPath + "\\DataSuite " + SettingsFile.BaseSettings.RunNumber.ToString("0000") + " " + DateTime.Now.ToString("dd.MM.yy HH.mm.ss") + " - " + LogIDstring  + " Log# " + LogFileCounter.ToString("0000") + ".txt";
        }

        /// <summary>
        /// An event handler that forwards the message text to SetInfoText, which does the thread
        /// marshalling and logging.
        /// </summary>
        public void DispalyInfoMessage(object sender, InfoMessageEventArgs e)
        {
            try
            {
                if (!SettingsFile.BaseSettings.PrintDEBUGMessages) return;

                SetInfoText(e.InfoMessage);
            }
            catch (Exception f)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages)
                {
                    SetInfoText("ERROR DispalyInfoMessage " + "\n" + f.Message + "\n");
                    MessageBox.Show("ERROR DispalyInfoMessage" + "\n" + f.Message, SettingsFile.BaseSettings.ProductName);
                }
            }
        }

        private void LogFileForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            ClosingForm = true;
        }

        /// <summary>
        /// The form is only hidden, not closed. The designer turns off its control box, so this is
        /// the only close control in the window.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.Visible = false;
        }
    }
}
