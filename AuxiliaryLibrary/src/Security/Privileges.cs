namespace AuxiliaryLibrary.Security
{
	using System;
	using System.IO;
	using System.Security.Principal;

	public static class Privileges
	{
		private static bool IsWindows
		{
			get { return Path.DirectorySeparatorChar == '\\'; }
		}

		/// <summary>True when user account control is on (Windows Vista and later); never elsewhere.</summary>
		public static bool UACActivated
		{
			get { return IsWindows && Environment.OSVersion.Version.Major >= 6; }
		}

		/// <summary>True when the process runs with administrator rights (root elsewhere).</summary>
		public static bool ProcessElevated
		{
			get
			{
				try
				{
					if (!IsWindows)
						return Environment.UserName == "root";
					return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>True when a file can be created in the folder.</summary>
		public static bool HasWritePermissionOnDir(string Path)
		{
			try
			{
				string probe = System.IO.Path.Combine(Path, System.IO.Path.GetRandomFileName());
				using (File.Create(probe, 1, FileOptions.DeleteOnClose))
				{
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
