// Stand-in for the third-party Dart.Mail component (not served by any registry here).
// 003 uses it only as a holder of the session credentials and message fields; the mail itself
// is sent with System.Net.Mail (EMailManager.SendSmtpEmail). Nothing here touches the network.
using System;
using System.Collections.Generic;
using System.Security.Authentication;

namespace Dart.Mail
{
    /// <summary>Error report of a component.</summary>
    public class ErrorEventArgs : EventArgs
    {
        public Exception Exception { get; }
        public ErrorEventArgs(Exception exception) { Exception = exception; }
    }

    /// <summary>Base of the Dart components: raises Error.</summary>
    public abstract class ComponentBase
    {
        public event EventHandler<ErrorEventArgs> Error;

        protected void OnError(Exception exception)
        {
            Error?.Invoke(this, new ErrorEventArgs(exception));
        }
    }

    /// <summary>Progress of a send; Final is set on the last report.</summary>
    public class SmtpProgressEventArgs : EventArgs
    {
        public bool Final { get; }
        public SmtpProgressEventArgs(bool final) { Final = final; }
    }

    public class Security
    {
        public SslProtocols Protocols { get; set; } = SslProtocols.None;
    }

    /// <summary>Account data of an SMTP session.</summary>
    public class MailSession
    {
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public Security Security { get; } = new Security();
    }

    /// <summary>The link of a component; the stand-in never connects, so Abort has nothing to close.</summary>
    public class Connection
    {
        public void Abort() { }
    }

    /// <summary>SMTP component: holds the session. Authenticate does not log in (the stand-in never
    /// connects); it reports an account without a password through Error.</summary>
    public class Smtp : ComponentBase
    {
        public MailSession Session { get; } = new MailSession();
        public Connection Connection { get; } = new Connection();
        public event EventHandler<SmtpProgressEventArgs> Progress;

        public void Authenticate()
        {
            if (!string.IsNullOrEmpty(Session.Username) && string.IsNullOrEmpty(Session.Password))
                OnError(new AuthenticationException("No password for " + Session.Username));
        }
    }

    public class Attachment
    {
        public string FileName { get; }
        public Attachment(string fileName) { FileName = fileName; }
    }

    public class MailMessage
    {
        public string To { get; set; } = "";
        public string From { get; set; } = "";
        public string Subject { get; set; } = "";
        public string Text { get; set; } = "";
        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }
}
