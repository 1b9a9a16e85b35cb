namespace SoftwareSpace
{
	/// <summary>A mail account that comes with a licence package.</summary>
	public class SMTPSettings
	{
		public SMTPSettings(string Name, string From, string Server, int Port, bool SSL, bool RequireAuthentication, string Username, string Password, int TimeOut, string[] SubjectStrings, string[] BodyStrings)
		{
			this.Name = Name;
			this.From = From;
			this.Server = Server;
			this.Port = Port;
			this.SSL = SSL;
			this.RequireAuthentication = RequireAuthentication;
			this.Username = Username;
			this.Password = Password;
			this.TimeOut = TimeOut;
			this.SubjectStrings = SubjectStrings;
			this.BodyStrings = BodyStrings;
		}

		public string Name { get; private set; }
		public string From { get; private set; }
		public string Server { get; private set; }
		public int Port { get; private set; }
		public bool SSL { get; private set; }
		public bool RequireAuthentication { get; private set; }
		public string Username { get; private set; }
		public string Password { get; private set; }
		public int TimeOut { get; private set; }
		public string[] SubjectStrings { get; private set; }
		public string[] BodyStrings { get; private set; }
	}
}
