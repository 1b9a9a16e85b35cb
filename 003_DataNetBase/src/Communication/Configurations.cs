/*
 * Holds one email account's SMTP settings, message templates and alarm delays, and wires them to a
 * Dart Smtp component and to an EMailManager that does the sending. Every constructor except the
 * serialization one runs Initialize. Initialize replaces the wrapper, pushes the credentials into
 * the Smtp session through Reload, and then creates the manager, so the manager's event handlers
 * attach to the final component. The send methods only forward to that manager. Serialization
 * stores twelve scalar settings by name; the templates, the wrapper and the manager are not stored
 * and must be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dart.Mail;
using AuxiliaryLibrary.Tools;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DataNetBase.Devices;
using DataNetBase.Alarms;
using System.Reflection;
using DataNetBase.Settings;


namespace DataNetBase.Communication
{
    /// <summary>
    /// Hidden from designers and from editor browsing; each instance holds one Dart Smtp component,
    /// created in the constructor.
    /// </summary>
    [Serializable, System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class SmtpServerWrapper
    {
        public Smtp Smtp;

        public SmtpServerWrapper()
        {
            Smtp = new Smtp();
        }
    }

    [Serializable]
    public class EmailProfileInformation : ISerializable, ICloneable, IEquatable<EmailProfileInformation>
    {
        /// <summary>
        /// Replaced by Initialize on its first run. The Smtp session inside this wrapper holds the
        /// credentials that EMailManager reads when it builds its network credentials.
        /// </summary>
        protected SmtpServerWrapper Smtp;
        /// <summary>
        /// Created in Initialize after the wrapper, so every send method needs Initialize to have
        /// run first.
        /// </summary>
        private EMailManager EmailManager;

        /// <summary>
        /// Template parts for GetSubject and GetBody. They are assigned only in the SMTPSettings
        /// constructor, so they are null for the other constructors and for deserialized profiles,
        /// and GetString then throws on its foreach.
        /// </summary>
        public readonly string[] SubjectStrings;
        public readonly string[] BodyStrings;
        /// <summary>
        /// Public instance properties declared on this class only, gathered once per instance and
        /// used by Equals; the protected Initialized property is not included.
        /// </summary>
        private PropertyInfo[] PropertyList =
            typeof(EmailProfileInformation).GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

        #region PROPERTIES

        public SmtpServerWrapper SmtpServer
        { get { return Smtp; } }

        public bool ReadOnly { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public int Port { get; set; }
        public int TimeOut { get; set; }
        public bool RequiresAuthentication { get; set; }
        public bool SSL { get; set; }
        public DateTime ReceptionAlarmDelay
        {
            get;
            set;
        }
        public DateTime OfflineReceiverDelay
        {
            get;
            set;
        }
        /// <summary>
        /// Whole minutes in the time-of-day part, computed as Hour*60+Minute, so 01:30 gives 90.
        /// Seconds and the date are ignored, and the largest value, 23:59, gives 1439, well within
        /// short range.
        /// </summary>
        public short ReceptionAlarmDelayMinutes
        {
            get { return (short)(ReceptionAlarmDelay.Minute + ReceptionAlarmDelay.Hour * 60); }
        }
        public short OfflineReceiverDelayMinutes
        {
            get { return (short)(OfflineReceiverDelay.Minute + OfflineReceiverDelay.Hour * 60); }
        }  

        public delegate void OnEmailSent();
        protected bool Initialized { get; set; }
        /// <summary>
        /// Name and Server must be non-empty; Username and Password are checked only when
        /// RequiresAuthentication is set. A profile with a server but no name is invalid even with
        /// authentication off.
        /// </summary>
        public bool Valid
        {
            get
            {
                return (Name != null && Server != null && Name != string.Empty && Server != string.Empty &&
                    (!RequiresAuthentication || (Username != null && Password != null && Username != string.Empty && Password != string.Empty)));
            }
        }
        public OnEmailSent onEmailSent;


        #endregion

        #region BUILDERS
        public EmailProfileInformation()
        {
            Name = SettingsFile.BaseSettings.GetString("MSG1531");
            if (Smtp == null)
                Smtp = new SmtpServerWrapper();

            Initialize();
        }

        public EmailProfileInformation(string Name)
        {
            this.Name = Name;
            if (Smtp == null)
                Smtp = new SmtpServerWrapper();

            Initialize();
        }

        public EmailProfileInformation (SoftwareSpace.SMTPSettings mailSettings)
        {
            Name = Name;
            if (Smtp == null)
                Smtp = new SmtpServerWrapper();

            // Initialize runs Reload while Username and Password are still unset. The fields are
            // copied below, and the Reload at the end pushes the real credentials into the
            // session.
            Initialize();

            Name = mailSettings.Name;
            From = mailSettings.From;
            Username = mailSettings.Username;
            Password = mailSettings.Password;
            Server = mailSettings.Server;
            RequiresAuthentication = mailSettings.RequireAuthentication;
            SSL = mailSettings.SSL;
            Port = mailSettings.Port;
            TimeOut = mailSettings.TimeOut;
            ReadOnly = true;
            SubjectStrings = mailSettings.SubjectStrings;
            BodyStrings = mailSettings.BodyStrings;

            Reload();
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Copies Username and Password into the Smtp session, sets TLS 1.2 as the protocol and
        /// calls Authenticate on the component. Any exception goes to the caller, so a constructor
        /// that reaches this call fails when it throws.
        /// </summary>
        public void Reload()
        {
            try
            {
                Smtp.Smtp.Session.Username = Username;
                Smtp.Smtp.Session.Password = Password;
                Smtp.Smtp.Session.Security.Protocols = System.Security.Authentication.SslProtocols.Tls12;
                Smtp.Smtp.Authenticate();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SendEmail(EMailMessageInformation MsgInfo)
        {
            EmailManager.SendEmail(MsgInfo);
        }

        public void SendEmail(GenericDevice DeviceInfo, string Subject, string TextMessage, List<BaseContactInformation> ContactList, 
            List<string> Attachments, bool CheckIfContactWorks)
        {
            EmailManager.SendEmail(DeviceInfo, Subject, TextMessage, ContactList, Attachments, CheckIfContactWorks);
        }

        public void SendTestEmail(ContactInformation ContactInfo)
        {
            EmailManager.SetEmailProfile(this);
            EmailManager.SendTestEmail(ContactInfo);
        }

        public void SendEmail(string emailAddress, string emailSubject, string emailMessage)
        {
            EmailManager.SendEmail(emailAddress, emailSubject, emailMessage);
        }

        #endregion

        /// <summary>
        /// The Initialized flag makes repeat calls do nothing. Order matters here: the wrapper is
        /// replaced before the manager is built, because EMailManager.Initialize subscribes to that
        /// wrapper's Smtp events.
        /// </summary>
        public void Initialize()
        {
            if (!Initialized)
            {
                Initialized = true;
                Smtp = new SmtpServerWrapper();
                Reload();

                EmailManager = new EMailManager(this);
                EmailManager.Initialize();
            }
        }

        public string GetSubject(params string[] Parameters)
        {
            return GetString(SubjectStrings, Parameters);
        }

        public string GetBody(params string[] Parameters)
        {
            return GetString(BodyStrings, Parameters);
        }

        /// <summary>
        /// Walks Strings in order and appends each part, but a part equal to "X" is replaced by the
        /// next parameter. For {"Alarm at ", "X", ": ", "X"} with ("Tank1", "high") the result is
        /// "Alarm at Tank1: high". Extra parameters are ignored; fewer parameters than "X" parts
        /// throws IndexOutOfRangeException.
        /// </summary>
        public string GetString(string[] Strings, params string[] Parameters)
        {
            string Result = string.Empty;

            int ci = 0;
            foreach (string Str in Strings)
            {
                if (Str == "X")
                    Result += Parameters[ci++];
                else
                    Result += Str;
            }
            return Result;
        }

        #region ISerializable Members

        /// <summary>
        /// Reads the same twelve keys that GetObjectData writes. It does not call Initialize, so
        /// Smtp, EmailManager and the templates stay unset after deserialization until Initialize
        /// is called.
        /// </summary>
        public EmailProfileInformation(SerializationInfo info, StreamingContext ctxt)
        {
            SSL = (bool)info.GetValue("SSL", typeof(bool));
            RequiresAuthentication = (bool)info.GetValue("RequiresAuthentication", typeof(bool));
            ReadOnly = (bool)info.GetValue("ReadOnly", typeof(bool));
            TimeOut = (int)info.GetValue("TimeOut", typeof(int));
            Port = (int)info.GetValue("Port", typeof(int));
            Server = (string)info.GetValue("Server", typeof(string));
            Username = (string)info.GetValue("Username", typeof(string));
            Password = (string)info.GetValue("Password", typeof(string));
            From = (string)info.GetValue("From", typeof(string));
            Name = (string)info.GetValue("Name", typeof(string));
            OfflineReceiverDelay = (DateTime)info.GetValue("OfflineReceiverDelay", typeof(DateTime));
            ReceptionAlarmDelay = (DateTime)info.GetValue("ReceptionAlarmDelay", typeof(DateTime));
        }

        [OnDeserialized]
        public void OnDeserialization(StreamingContext ctxt)
        {
        }

        /// <summary>
        /// The key names and types here must match those in the serialization constructor; a
        /// renamed key makes GetValue throw on load.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("SSL", SSL, typeof(bool));
            info.AddValue("RequiresAuthentication", RequiresAuthentication, typeof(bool));
            info.AddValue("ReadOnly", ReadOnly, typeof(bool));
            info.AddValue("TimeOut", TimeOut, typeof(int));
            info.AddValue("Port", Port, typeof(int));
            info.AddValue("Server", Server, typeof(string));
            info.AddValue("Username", Username, typeof(string));
            info.AddValue("Password", Password, typeof(string));
            info.AddValue("From", From, typeof(string));
            info.AddValue("Name", Name, typeof(string));
            info.AddValue("OfflineReceiverDelay", OfflineReceiverDelay, typeof(DateTime));
            info.AddValue("ReceptionAlarmDelay", ReceptionAlarmDelay, typeof(DateTime));
        }
        #endregion

        #region ICloneable Members
        public object Clone()
        {
            return Transformation.Merge<EmailProfileInformation>(this);
        }
        #endregion

        #region IEquatable<EmailProfileInformation> Members

        /// <summary>
        /// Compares each declared property by its ToString text. A null value matches only another
        /// null. A property that throws is skipped.
        /// </summary>
        public bool Equals(EmailProfileInformation other)
        {
            try
            {
                if (other == null)
                    return false;

                // The list includes computed properties such as Valid and the minute counts.
                // SmtpServerWrapper has no ToString of its own, so its text is the type name, and
                // any two profiles match on SmtpServer.
                foreach (PropertyInfo Info in PropertyList)
                {
                    try
                    {
                        object OtherValue = Info.GetValue(other, null);
                        object ThisValue = Info.GetValue(this, null);
                        if ((OtherValue == null) != (ThisValue == null))
                            return false;
                        if (OtherValue != null && OtherValue.ToString() != ThisValue.ToString())
                            return false;
                    }
                    catch (Exception) { }
                }
                return true;
            }
            catch { return false; }
        }

        #endregion
    }
}
