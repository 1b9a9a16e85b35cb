namespace LocalizationLibrary
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// The string table of the program (Strings.txt, built into this assembly): one "ID=text" a
	/// line, \n and \r written as such. GetString returns null for an id the table lacks.
	/// </summary>
	public static class LocalizationStrings
	{
		private static Dictionary<string, string> Table;

		public static string GetString(string ID)
		{
			if (ID == null)
				return null;
			if (Table == null)
				Table = Load();
			string text;
			return Table.TryGetValue(ID, out text) ? text : null;
		}

		private static Dictionary<string, string> Load()
		{
			Dictionary<string, string> table = new Dictionary<string, string>();
			using (Stream stream = typeof(LocalizationStrings).Assembly.GetManifestResourceStream("LocalizationLibrary.Strings.txt"))
			using (StreamReader reader = new StreamReader(stream))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int split = line.IndexOf('=');
					if (split > 0 && !line.StartsWith("#"))
						table[line.Substring(0, split).Trim()] = line.Substring(split + 1);
				}
			}
			return table;
		}
	}
}
