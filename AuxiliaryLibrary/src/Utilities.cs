namespace AuxiliaryLibrary
{
	using System;
	using System.IO;
	using System.Linq;

	public static class Utilities
	{
		/// <summary>Names a folder that replaces AllUsersPath (for a test run that keeps its files apart).</summary>
		public const string AllUsersPathSetting = "DATASUITE_ALLUSERSPATH";

		/// <summary>
		/// The folder of the suite's files shared by all users: the folder the environment variable
		/// DATASUITE_ALLUSERSPATH names, else CommonPath.
		/// </summary>
		public static string AllUsersPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(AllUsersPathSetting);
				if (string.IsNullOrEmpty(path))
					return CommonPath;
				Directory.CreateDirectory(path);
				return Path.DirectorySeparatorChar == '\\' ? path.TrimEnd('\\') : path.TrimEnd('/') + "/";
			}
		}

		/// <summary>
		/// The folder shared by all users of this machine. On Windows it is the common application
		/// data folder. Elsewhere that folder is not writable by users, so a folder under /var/tmp
		/// is used; it ends with a separator because callers append Windows-style names.
		/// </summary>
		public static string CommonPath
		{
			get
			{
				if (Path.DirectorySeparatorChar == '\\')
					return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string path = "/var/tmp/AllUsers/";
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Returns the digits of a string, in order.</summary>
		public static string ExtractNumbers(string Str)
		{
			if (Str == null)
				return string.Empty;
			return new string(Str.Where(char.IsDigit).ToArray());
		}

		/// <summary>True when type is baseType or derives from it.</summary>
		public static bool OfType(Type type, Type baseType)
		{
			return type != null && baseType != null && (type == baseType || type.IsSubclassOf(baseType) || baseType.IsAssignableFrom(type));
		}
	}
}
