// Validation belongs to AuxiliaryLibrary.Tools (where its callers look for it) but needs
// SoftwareSpace.Software, which itself builds on AuxiliaryLibrary, so it is compiled here.
namespace AuxiliaryLibrary.Tools
{
	using SoftwareSpace;

	public static class Validation
	{
		/// <summary>False for characters that device comments and sensor names may not hold: control characters, " &amp; ' \ ~ and non-ASCII; editing keys pass. (User names of the audit trail also refuse the space: CFRSettingsFile.ValidateKey.)</summary>
		public static bool ValidateKey(byte AsciiChar)
		{
			if ((AsciiChar < 32 || AsciiChar > 127 ||
				AsciiChar == 34 || AsciiChar == 38 || AsciiChar == 39 || AsciiChar == 92
				|| AsciiChar == 126)
				&& (AsciiChar != 27 && AsciiChar != 13 && AsciiChar != 3
				&& AsciiChar != 8 && AsciiChar != 22 && AsciiChar != 24
				&& AsciiChar != 176))
			{
				return false;
			}
			return true;
		}

		public static bool ValidateString(string Str)
		{
			if (Str == null)
				return true;
			for (int i = 0; i < Str.Length; i++)
				if (!ValidateKey((byte)Str[i]))
					return false;
			return true;
		}

		/// <summary>
		/// True when the module may be used. A module whose trial never started starts it now; one
		/// whose trial has ended gets the registration dialog.
		/// </summary>
		public static bool CheckRegistration(Software Module)
		{
			if (Module == null)
				return false;
			if (Module.Valid)
				return true;
			if (Module.ActivationState == Software.ValidationResult.TrialNotStarted)
			{
				Module.StartTrial();
				return Module.Valid;
			}
			return Module.OpenRegistrationDialog();
		}
	}
}
