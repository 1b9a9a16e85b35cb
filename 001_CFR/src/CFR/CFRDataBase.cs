namespace CFR
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Data;
	using System.Data.Odbc;
	using System.IO;

	/// <summary>
	/// The audit-trail database over ODBC: users, groups and the audit table (schema in Schema.sql,
	/// applied when the database is opened). The connection string is the setting
	/// CFRConnectionString (application setting or environment variable) when given, else a SQLite
	/// file through the SQLite3 ODBC driver of this machine.
	/// </summary>
	public class CFRDataBase : IDisposable
	{
		public const string ConnectionStringSetting = "CFRConnectionString";
		public const string DataBaseFileName = "CFR.db";

		private readonly object Lock = new object();

		/// <summary>Opens the database at the path (a file, or a folder that gets CFR.db) unless the setting names another.</summary>
		public CFRDataBase(string DataBasePath)
		{
			DataBaseConnection = new OdbcConnection(GetConnectionString(DataBasePath));
			DataBaseConnection.Open();
			CreateSchema();
		}

		public OdbcConnection DataBaseConnection { get; private set; }

		/// <summary>The user logged in; audit entries are written under this name.</summary>
		public string UsersName { get; set; }

		public static string GetConnectionString(string DataBasePath)
		{
			string setting = null;
			try
			{
				setting = ConfigurationManager.AppSettings[ConnectionStringSetting];
			}
			catch (Exception)
			{
			}
			if (string.IsNullOrEmpty(setting))
				setting = Environment.GetEnvironmentVariable(ConnectionStringSetting);
			if (!string.IsNullOrEmpty(setting))
				return setting;
			string file = DataBasePath;
			if (file.EndsWith("\\") || file.EndsWith("/") || Directory.Exists(file))
				file = file + DataBaseFileName;
			string driver = Path.DirectorySeparatorChar == '\\' ? "SQLite3 ODBC Driver" : "SQLite3";
			return "Driver={" + driver + "};Database=" + file + ";";
		}

		private void CreateSchema()
		{
			string schema;
			using (Stream stream = typeof(CFRDataBase).Assembly.GetManifestResourceStream("CFR.Schema.sql"))
			using (StreamReader reader = new StreamReader(stream))
				schema = reader.ReadToEnd();
			foreach (string statement in schema.Split(';'))
			{
				string sql = RemoveComments(statement);
				if (sql.Length == 0)
					continue;
				using (OdbcCommand command = new OdbcCommand(sql, DataBaseConnection))
					command.ExecuteNonQuery();
			}
		}

		private static string RemoveComments(string Statement)
		{
			List<string> lines = new List<string>();
			foreach (string line in Statement.Split('\n'))
				if (!line.TrimStart().StartsWith("--"))
					lines.Add(line);
			return string.Join("\n", lines).Trim();
		}

		/// <summary>Every user with the name of its group and its active flag.</summary>
		public List<UserGroupStruct> GetUserGroupTable()
		{
			List<UserGroupStruct> list = new List<UserGroupStruct>();
			lock (Lock)
			{
				using (OdbcCommand command = new OdbcCommand("SELECT UsersTable.UserName, GroupTable.GroupName, UsersTable.IsActive FROM UsersTable LEFT JOIN GroupTable ON UsersTable.GroupIndex = GroupTable.GroupIndex ORDER BY UsersTable.UserName", DataBaseConnection))
				using (OdbcDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						UserGroupStruct item = new UserGroupStruct();
						item.UserName = reader.GetString(0);
						item.GroupName = reader.IsDBNull(1) ? "" : reader.GetString(1);
						item.UserIsActive = Convert.ToBoolean(reader.GetValue(2));
						list.Add(item);
					}
				}
			}
			return list;
		}

		/// <summary>The groups: index and name.</summary>
		public List<KeyValuePair<int, string>> GetGroups()
		{
			List<KeyValuePair<int, string>> groups = new List<KeyValuePair<int, string>>();
			lock (Lock)
			{
				using (OdbcCommand command = new OdbcCommand("SELECT GroupIndex, GroupName FROM GroupTable ORDER BY GroupIndex", DataBaseConnection))
				using (OdbcDataReader reader = command.ExecuteReader())
					while (reader.Read())
						groups.Add(new KeyValuePair<int, string>(Convert.ToInt32(reader.GetValue(0)), reader.GetString(1)));
			}
			return groups;
		}

		/// <summary>True when a user belongs to the group.</summary>
		public bool GroupInUse(int GroupIndex)
		{
			lock (Lock)
			{
				using (OdbcCommand command = new OdbcCommand("SELECT COUNT(*) FROM UsersTable WHERE GroupIndex = ?", DataBaseConnection))
				{
					command.Parameters.Add("GroupIndex", OdbcType.Int).Value = GroupIndex;
					return Convert.ToInt32(command.ExecuteScalar()) > 0;
				}
			}
		}

		/// <summary>Writes one audit entry under the logged-in user; false when it could not be written.</summary>
		public bool AddActionToDataBase(DataBaseActions DataBaseAction, string Reason, long LoggerSerialNumber, string FileName, string Comment)
		{
			try
			{
				lock (Lock)
				{
					using (OdbcCommand command = new OdbcCommand("INSERT INTO ActionsTable (ActionTime, UserName, ActionID, ActionName, Reason, LoggerSerialNumber, FileName, Comment) VALUES (?, ?, ?, ?, ?, ?, ?, ?)", DataBaseConnection))
					{
						command.Parameters.Add("ActionTime", OdbcType.VarChar).Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
						command.Parameters.Add("UserName", OdbcType.VarChar).Value = UsersName ?? "";
						command.Parameters.Add("ActionID", OdbcType.Int).Value = (int)DataBaseAction;
						command.Parameters.Add("ActionName", OdbcType.VarChar).Value = DataBaseAction.ToString();
						command.Parameters.Add("Reason", OdbcType.VarChar).Value = Reason ?? "";
						command.Parameters.Add("LoggerSerialNumber", OdbcType.BigInt).Value = LoggerSerialNumber;
						command.Parameters.Add("FileName", OdbcType.VarChar).Value = FileName ?? "";
						command.Parameters.Add("Comment", OdbcType.VarChar).Value = Comment ?? "";
						return command.ExecuteNonQuery() == 1;
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void Dispose()
		{
			if (DataBaseConnection != null)
				DataBaseConnection.Dispose();
		}
	}
}
