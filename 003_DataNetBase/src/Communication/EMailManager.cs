/*
 * Queues outgoing messages and sends them through System.Net.Mail's SmtpClient, taking the server,
 * port, SSL setting, sender and credentials from the EmailProfileInformation it was given. Each
 * public SendEmail variant builds or accepts an EMailMessageInformation, appends it to
 * EMailMessageInfoList, and calls SendNextEMail when SendingEMails is false. SendNextEMail picks
 * the first entry with contacts into CurrentEMailMessageInfo and builds the Dart MailMessage msg.
 * SendSmtpEmail then converts msg into a System.Net.Mail message and sends it synchronously, after
 * which the entry is removed. Failed recipients go through endEmailProcess, which may show a
 * message box and start the next send. A five-second Windows Forms timer flushes buffered trace
 * text to a log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Dart.Mail;
using System.Windows.Forms;
using DataNetBase.Settings;

namespace DataNetBase.Communication
{
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class EMailManager
    {
        /// <summary>
        /// Pending messages in arrival order, with index 0 as the next candidate. An entry is
        /// removed once handled, and the device's alarm info is notified when the entry has one.
        /// </summary>
        private List<EMailMessageInformation> EMailMessageInfoList = new List<EMailMessageInformation>();
        private EmailProfileInformation EmailProfile = null;
        private EMailMessageInformation CurrentEMailMessageInfo = null;

        /// <summary>
        /// Set at the start of SendNextEMail and cleared when a send finishes or fails. While it is
        /// true, newly queued messages wait instead of starting a second send.
        /// </summary>
        private bool SendingEMails = false;

        public static event InfoMessageEventHandler InfoMessageEvent;

        /// <summary>
        /// Built fresh for each message in SendNextEMail; SendSmtpEmail reads its To, From, Subject
        /// and Text to build the message that is actually sent.
        /// </summary>
        private MailMessage msg = new MailMessage();
        private string TraceLogString = "";
        private string LogFileName;
        private FileInfo LogFileInfo;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the creating thread's message loop; with no loop
        /// running, the trace text is not flushed.
        /// </summary>
        Timer SaveTraceLogTimer = new Timer();
        /// <summary>
        /// Sets up the log file name first, then stores the profile and starts the 5000 ms flush
        /// timer. Initialize must be called separately to attach the Smtp event handlers.
        /// </summary>
        public EMailManager(EmailProfileInformation EmailProfile)
        {
            CreateNewLogFile();

            this.EmailProfile = EmailProfile;
            SaveTraceLogTimer.Tick += new EventHandler(SaveTraceLogTimer_Tick);
            SaveTraceLogTimer.Interval = 5000;
            SaveTraceLogTimer.Start();
        }

        void SaveTraceLogTimer_Tick(object sender, EventArgs e)
        {
            SaveTraceLog();
        }  
        
        /// <summary>
        /// Attaches handlers only to the profile's current Smtp component; a later SetEmailProfile
        /// does not move them to the new profile's component.
        /// </summary>
        public void Initialize()
        {
            if (EmailProfile != null)
            {
                EmailProfile.SmtpServer.Smtp.Progress += new EventHandler<Dart.Mail.SmtpProgressEventArgs>(smtp_Progress);
                ((ComponentBase)EmailProfile.SmtpServer.Smtp).Error += new EventHandler<Dart.Mail.ErrorEventArgs>(smtp_Error);
            }
        }

        void smtp_Progress(object sender, SmtpProgressEventArgs e)
        {
            if (e.Final)
            {
                SmtpManager_EndSend();
            }
        }

        /// <summary>
        /// Any component error aborts the open Dart connection.
        /// </summary>
        private void smtp_Error(object sender, Dart.Mail.ErrorEventArgs e)
        {
            EmailProfile.SmtpServer.Smtp.Connection.Abort();
        }

        public void SetEmailProfile(EmailProfileInformation profile)
        {
            EmailProfile = profile;
        }

        private void CreateNewLogFile()
        {
            TraceLogString = "";
            // The name carries the creation time down to milliseconds and sits in the shared
            // all-users folder, so each manager writes its own file. The FileInfo is only a
            // handle; the file itself is created on the first flush.
            LogFileName = SettingsFile.AllUsersPath + "\\SMTPLog " + DateTime.Now.ToString("dd.MM.yy HH.mm.ss.fff") + ".txt";
            LogFileInfo = new FileInfo(LogFileName);
        }

        /// <summary>
        /// Does nothing unless debug messages are on and some text is buffered.
        /// </summary>
        private void SaveTraceLog()
        {
            try
            {
                if (!SettingsFile.BaseSettings.PrintDEBUGMessages) return;                
                if (TraceLogString.Length < 1) return;
                                
                FileStream OStream;

                if (!LogFileInfo.Exists)
                {
                    // FileInfo caches Exists, so it is rebuilt after Create. Without that, every
                    // tick would see the file as missing and create it again, truncating what was
                    // written.
                    OStream = LogFileInfo.Create();
                    LogFileInfo = new FileInfo(LogFileName);
                }
                else
                    OStream = LogFileInfo.OpenWrite();

                // OpenWrite starts at offset 0, so seeking to the end makes each flush append.
                OStream.Seek(0, SeekOrigin.End);
                byte[] btArray = Encoding.UTF7.GetBytes(TraceLogString);
                // The buffer is cleared before the write, so text from a failed write is gone and
                // is only reported in the message box below.
                TraceLogString = "";

                OStream.Write(btArray, 0, btArray.Length);
                OStream.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error #158s4: " + ex.Message, SettingsFile.BaseSettings.ProductName);
            }
        }
                
        /// <summary>
        /// Queues the given message only when it has at least one contact. A null message or a null
        /// contact list throws inside the try and is reported only as a debug message.
        /// </summary>
        public void SendEmail(EMailMessageInformation EMailMessageInfo)
        {
            try
            {
                if (EMailMessageInfo.ContactList.Count > 0)
                {
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs("¤¤¤adding email: " + EMailMessageInfo.Subject, false));
                    EMailMessageInfoList.Add(EMailMessageInfo);

                    if (SendingEMails == false)
                        SendNextEMail(true);
                }
            }
            catch (Exception ex)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG642") + ex.Message + " (" + ex.GetType().ToString() + ")\n", false));
            }
        }

        public void SendEmail(DataNetBase.Devices.GenericDevice GenericDeviceInfo, string Subject, string TextMessage, List<BaseContactInformation> ContactGroupList, List<string> AttachmentFilePathList, bool CheckIfContactWorks)
        {
            try
            {
                // Flattened recipient list of single contacts and group members, with duplicates
                // compared by == left out. For [A, group{A, B}] the result is [A, B].
                DataNetBase.Devices.SList<ContactInformation> ContactList = new DataNetBase.Devices.SList<ContactInformation>();

                for (int i = 0; i < ContactGroupList.Count; i++)
                {
                    if (ContactGroupList[i] is ContactInformation)
                    {
                        ContactInformation CurrentContactInfo = (ContactInformation)ContactGroupList[i];

                        if (ContactList.Find(delegate(ContactInformation ContactInfo) { return ContactInfo == CurrentContactInfo; }) == null)
                            ContactList.Add(CurrentContactInfo);                        
                    }
                    else
                    {
                        // Any item that is not a ContactInformation is cast as a group. An item of
                        // another type throws InvalidCastException, and the catch below drops the
                        // whole message.
                        GroupContactsInformation ContactGroupInfo = (GroupContactsInformation)ContactGroupList[i];

                        if (ContactGroupInfo.ContactList.Count > 0)
                        {
                            if (ContactList.Count > 0)
                            {
                                foreach (ContactInformation CurrentContactInfoOfGroup in ContactGroupInfo.ContactList)
                                {
                                    if (ContactList.Find(delegate(ContactInformation ContactInfo) { return ContactInfo == CurrentContactInfoOfGroup; }) == null)
                                        ContactList.Add(CurrentContactInfoOfGroup);
                                }
                            }
                            else
                            {
                                // When nothing has been collected yet, a group's members are added
                                // without a duplicate check, so repeats inside that one group
                                // remain.
                                foreach (ContactInformation CurrentContactInfo in ContactGroupInfo.ContactList)
                                    ContactList.Add(CurrentContactInfo);
                            }
                        }
                    }
                }

                if (CheckIfContactWorks)
                {
                    if (ContactList.Count > 0)
                    {
                        // Walks backwards so that RemoveAt does not shift entries still waiting to
                        // be checked.
                        for (int i = ContactList.Count - 1; i >= 0; i--)
                            if (!ContactList[i].ConatctIsWorking())
                                ContactList.RemoveAt(i);
                    }
                }

                // If filtering left no recipients, nothing is queued and nothing is sent.
                if (ContactList.Count > 0)
                {
                    EMailMessageInfoList.Add(new EMailMessageInformation(GenericDeviceInfo, ContactList, Subject, TextMessage, AttachmentFilePathList, EmailProfile.From));

                    if (SendingEMails == false)
                        SendNextEMail(true);
                }
            }
            catch (Exception ex)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG642") + ex.Message + " (" + ex.GetType().ToString() + ")\n", false));
            }
        }


        /// <summary>
        /// Wraps one bare address in a new contact and queues it with no device and no attachments.
        /// endEmailProcess therefore treats a failure of this message as a report to show the user.
        /// </summary>
        public void SendEmail(string emailAddress, string emailSubject, string emailMessage)
        {
            ContactInformation emailContact = new ContactInformation();
            emailContact.Email = emailAddress;
            try
            {
                DataNetBase.Devices.SList<ContactInformation> emailContactList = new DataNetBase.Devices.SList<ContactInformation>();
                emailContactList.Add(emailContact);
                string EmailSub = emailSubject;
                string EmailMsg = emailMessage;

                // The entry's own sender is empty; SendNextEMail sets msg.From from the profile
                // for every message anyway.
                EMailMessageInfoList.Add(new EMailMessageInformation(null, emailContactList, EmailSub, EmailMsg, null, ""));

                if (SendingEMails == false)
                    SendNextEMail(true);
            }
            catch (Exception ex)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG642") + ex.Message + " (" + ex.GetType().ToString() + ")\n", false));
            }
        }

        /// <summary>
        /// Queues the same way as the address overload. The subject and body are built from the
        /// localized strings MSG776, MSG777 and MSG778, the product name and the current time.
        /// </summary>
        public void SendTestEmail(ContactInformation ContactInfo)
        {
            try
            {
                DataNetBase.Devices.SList<ContactInformation> emailContactList = new DataNetBase.Devices.SList<ContactInformation>();
                emailContactList.Add(ContactInfo);

                string EmailSubject = SettingsFile.BaseSettings.GetString("MSG776") + SettingsFile.BaseSettings.SPACE + SettingsFile.BaseSettings.ProductName + SettingsFile.BaseSettings.SPACE + SettingsFile.BaseSettings.GetString("MSG777");
                string EmailMessage = string.Format(SettingsFile.BaseSettings.GetString("MSG778"), SettingsFile.BaseSettings.ProductName) + " " + DateTime.Now.ToString(SettingsFile.BaseSettings.DateTimeFormat);
                EMailMessageInfoList.Add(new EMailMessageInformation(null, emailContactList, EmailSubject, EmailMessage, null, ""));

                if (SendingEMails == false)
                    SendNextEMail(true);
            }
            catch (Exception ex)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG642") + ex.Message + " (" + ex.GetType().ToString() + ")\n", false));
            }
        }

        /// <summary>
        /// Removes leading entries that are null or have no contacts until one qualifies. If none
        /// does, CurrentEMailMessageInfo keeps whatever it held before.
        /// </summary>
        private void GetNexMessageInfo()
        {
            while (EMailMessageInfoList.Count > 0)
            {
                if (EMailMessageInfoList[0] != null && EMailMessageInfoList[0].ContactList != null && EMailMessageInfoList[0].ContactList.Count > 0)
                {
                    CurrentEMailMessageInfo = EMailMessageInfoList[0];
                    break;
                }
                else
                {
                    RemoveEMailMessageInfo(EMailMessageInfoList[0]);
                }
            }            
        }

        private void RemoveEMailMessageInfo(EMailMessageInformation EMailMessageInfo)
        {
            try 
            {
                if (EMailMessageInfo.GenericDeviceInfo != null && EMailMessageInfo.GenericDeviceInfo.DeviceAlarmInfo != null)
                {
                    EMailMessageInfo.GenericDeviceInfo.DeviceAlarmInfo.RemoveAlarmEmailMessage(EMailMessageInfo);
                }
                EMailMessageInfoList.Remove(EMailMessageInfo);

                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs("¤¤¤ " + EMailMessageInfoList.Count.ToString() + " removing email: " + EMailMessageInfo.Subject, false));
            }
            catch (Exception ex)
            {
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs("ERROR - RemoveEMailMessageInfo - " + ex.Message, false));
            }
        }

        /// <summary>
        /// Handles only the head of the queue and does not loop over the rest. Later entries wait
        /// for the next SendEmail call, or for endEmailProcess, to start another send.
        /// </summary>
        private void SendNextEMail(bool LastMessageWasSentSuccessfully)
        {
            try
            {
                SendingEMails = true;
                GetNexMessageInfo();

                if (CurrentEMailMessageInfo != null)
                {
                    msg = new MailMessage();

                    int ContactId = 0;
                    // Joins the recipient addresses with commas and puts none after the last, so
                    // contacts a, b and c give "a,b,c".
                    foreach (ContactInformation Contact in CurrentEMailMessageInfo.ContactList)
                    {
                        msg.To += Contact.Email;
                        ContactId++;
                        if (ContactId < CurrentEMailMessageInfo.ContactList.Count)
                            msg.To += ",";
                    }

                    msg.From = EmailProfile.From;
                    msg.Subject = CurrentEMailMessageInfo.Subject;
                    msg.Text = CurrentEMailMessageInfo.TextMessage;

                    if (CurrentEMailMessageInfo.AttachmentFilePathList != null)
                    {
                        foreach (string FilePath in CurrentEMailMessageInfo.AttachmentFilePathList)
                        {
                            if (FilePath != "")
                            {
                                FileInfo fileInfo = new FileInfo(FilePath);
                                if (fileInfo.Exists)
                                {
                                    Attachment attach = new Attachment(FilePath);
                                    msg.Attachments.Add(attach);
                                }
                                else
                                {
                                    // The missing-file note goes into msg.Text before
                                    // SendSmtpEmail copies that text, so recipients see it in the
                                    // body.
                                    msg.Text += "\n\nError: Could not find the file " + FilePath;
                                    if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs("\n\nError: Could not find the file " + FilePath, false));
                                }
                            }
                        }
                    }

                    string Message = SettingsFile.BaseSettings.GetString("MSG643") + CurrentEMailMessageInfo.TextMessage + "\n";
                    if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs(Message, false));

                    // SendSmtpEmail catches its own failures, so the entry below is removed
                    // whether or not the send worked. Only an exception escaping from its retry
                    // skips the removal and leaves the entry queued.
                    SendSmtpEmail();

                    RemoveEMailMessageInfo(CurrentEMailMessageInfo);
                }
                else
                {
                    SendingEMails = false;
                }
            }
            catch (Exception ex)
            {
                SendingEMails = false;
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG644") + ex.Message + " (" + ex.GetType().ToString() + ")\n", false));
            }
        }

        /// <summary>
        /// Builds a System.Net.Mail message from msg and the current entry, and sends it with a new
        /// SmtpClient on each call.
        /// </summary>
        private void SendSmtpEmail()
        {
            // Adding the comma-separated To string to the MailAddressCollection splits it into
            // separate recipients.
            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage()
            {
                Subject = msg.Subject,
                Body = msg.Text,
                From = new System.Net.Mail.MailAddress(msg.From, SettingsFile.BaseSettings.ProductName),
                To = { (msg.To.ToString())}

            };

            // The same text is offered as both a plain-text and an HTML alternative view.
            mail.AlternateViews.Add(System.Net.Mail.AlternateView.CreateAlternateViewFromString(msg.Text, null, "text/plain"));
            mail.AlternateViews.Add(System.Net.Mail.AlternateView.CreateAlternateViewFromString(msg.Text, null, "text/html"));
            
            if (CurrentEMailMessageInfo.AttachmentFilePathList != null)
            {
                foreach (string FilePath in CurrentEMailMessageInfo.AttachmentFilePathList)
                {
                    if (FilePath == "") continue;

                    FileInfo fileInfo = new FileInfo(FilePath);
                    if (fileInfo.Exists)
                    {
                        // Attachments are rebuilt here from the entry's paths, not taken from
                        // msg.Attachments. Each is sent as application/octet-stream, with the
                        // file's creation, change and access times in its disposition.
                        System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(FilePath, "application/octet-stream");
                        
                        System.Net.Mime.ContentDisposition disposition = attachment.ContentDisposition;
                        disposition.CreationDate = System.IO.File.GetCreationTime(FilePath);
                        disposition.ModificationDate = System.IO.File.GetLastWriteTime(FilePath);
                        disposition.ReadDate = System.IO.File.GetLastAccessTime(FilePath);
                        mail.Attachments.Add(attachment);
                    }
                    else
                    {
                        msg.Text += "\n\nError: Could not find the file " + FilePath;
                        if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs("\n\nError: Could not find the file " + FilePath, false));
                    }
                }
            }

            // The credentials come from the Smtp session that EmailProfileInformation.Reload
            // filled from the profile's Username and Password.
            NetworkCredential credential = new NetworkCredential(EmailProfile.SmtpServer.Smtp.Session.Username, EmailProfile.SmtpServer.Smtp.Session.Password);
            int port = EmailProfile.Port;
            // For one fixed account name the port is forced to 587, whatever the profile's Port
            // says.
            if (EmailProfile.Username == "alerts@mailrelay.example")
                port = 587;
            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient()
            {
                Host = EmailProfile.Server,
                Credentials = credential,
                EnableSsl = EmailProfile.SSL,
                Port = port
            };

            try
            {
                client.Send(mail);
                SendingEMails = false;
            }
            catch (System.Net.Mail.SmtpFailedRecipientsException ex)
            {
                // A busy or unavailable mailbox causes the whole message to be sent again after a
                // 5 second pause that blocks this thread. Any other status passes the recipient
                // and the reason to endEmailProcess. An exception from the resend leaves this
                // method and reaches SendNextEMail's catch.
                foreach (System.Net.Mail.SmtpFailedRecipientException t in ex.InnerExceptions)
                {
                    System.Net.Mail.SmtpStatusCode status = t.StatusCode;
                    if (status == System.Net.Mail.SmtpStatusCode.MailboxBusy ||
                        status == System.Net.Mail.SmtpStatusCode.MailboxUnavailable)
                    {
                        System.Threading.Thread.Sleep(5000);
                        client.Send(mail);
                        SendingEMails = false;
                    }
                    else
                    {
                        endEmailProcess(t.FailedRecipient, t.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure clears the flag, shows a message box to the user and logs the
                // details when debugging is on.
                SendingEMails = false;
                MessageBox.Show("Cannot Send Email. Please check your Interent connection.");
                if (SettingsFile.BaseSettings.PrintDEBUGMessages) InfoMessageEvent(this, new InfoMessageEventArgs(SettingsFile.BaseSettings.GetString("MSG644") + e.Message + " (" + e.GetType()?.ToString() + ")\n", false));
            }
        }

        void SmtpManager_EndSend()
        {            
        }

        /// <summary>
        /// Removes the current entry and clears it before going on. An entry with no device and no
        /// attachment list, as queued by the address and test overloads, counts as a report: the
        /// next send starts and, if a recipient failed, MSG1227 is shown in the saved UI language.
        /// For other entries the failure is logged and the next send starts.
        /// </summary>
        private void endEmailProcess(string failedRecipient = "", string failReason = "")
        {
            if (CurrentEMailMessageInfo != null)
            {
                bool generateReport = (CurrentEMailMessageInfo.GenericDeviceInfo == null &&
                    CurrentEMailMessageInfo.AttachmentFilePathList == null);
                RemoveEMailMessageInfo(CurrentEMailMessageInfo);
                CurrentEMailMessageInfo = null;
                SendingEMails = false;
                if (generateReport)
                {
                    SendNextEMail(true);

                    if (failedRecipient.Length == 0) return;

                    // The saved Language is used as a culture identifier; zero or less keeps the
                    // current UI culture.
                    if (DataNetBase.Properties.Settings.Default.Language > 0)
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(DataNetBase.Properties.Settings.Default.Language);

                    string Msg = SettingsFile.BaseSettings.GetString("MSG1227");
                    MessageBox.Show(Msg, SettingsFile.BaseSettings.ProductName);
                }
                else
                {
                    if (failedRecipient.Length > 0)
                        if (SettingsFile.BaseSettings.PrintDEBUGMessages && InfoMessageEvent != null) InfoMessageEvent(this, new InfoMessageEventArgs("ERROR SENDING MAIL\n" + failReason, false));
                    SendNextEMail((failedRecipient.Length == 0));
                }
            }        
        }        
    }
}
