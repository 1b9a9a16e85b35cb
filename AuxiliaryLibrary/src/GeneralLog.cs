namespace AuxiliaryLibrary
{
	using System;
	using System.Diagnostics;
	using System.IO;

	/// <summary>General application log: one time-stamped line per call, appended to GeneralLog.txt in the all-users folder and traced.</summary>
	public static class GeneralLog
	{
		private static readonly object Lock = new object();

		public static string LogFileName
		{
			get { return Path.Combine(Utilities.AllUsersPath, "GeneralLog.txt"); }
		}

		public static void Log(string Str)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Str;
			Trace.WriteLine(line);
			try
			{
				lock (Lock)
					File.AppendAllText(LogFileName, line + Environment.NewLine);
			}
			catch (Exception)
			{
			}
		}
	}
}
