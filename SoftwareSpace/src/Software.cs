// Licence state of the suite's modules. The trial is real; the activation-key check of the maker
// cannot be had, so Register stands in for it and refuses every key (no key is made).
namespace SoftwareSpace
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using AuxiliaryLibrary;
	using AuxiliaryLibrary.Tools;

	/// <summary>
	/// A licensed module. Its trial starts with StartTrial, lasts TrialPeriod and then ends; the
	/// start is kept (encrypted) in the machine's common folder (which no setting moves), so it holds
	/// across runs. Activation needs
	/// a key, and this build accepts none (Register refuses every key).
	/// </summary>
	public class Software
	{
		/// <summary>What stands between the module and its use; None when it may be used.</summary>
		public enum ValidationResult
		{
			/// <summary>Activated, or in a running trial.</summary>
			None,
			/// <summary>A product without a trial period; no product of the catalogues is one.</summary>
			TrialNotConfigured,
			TrialNotStarted,
			TrialExpired
		}

		[Serializable]
		private class LicenceState
		{
			public DateTime TrialStartUtc;
		}

		private readonly object Lock = new object();

		public Software(byte ProductID, string Name, string Description, TimeSpan TrialPeriod)
		{
			this.ProductID = ProductID;
			this.Name = Name;
			this.Description = Description;
			this.TrialPeriod = TrialPeriod;
			DefaultEmailAccounts = new List<SMTPSettings>();
		}

		public byte ProductID { get; private set; }

		public string Name { get; private set; }

		public string Description { get; private set; }

		public TimeSpan TrialPeriod { get; private set; }

		public string FirmwareFileName { get; set; }

		public bool RequiresElevatedPermissions { get; set; }

		/// <summary>Mail accounts that come with the licence package.</summary>
		public List<SMTPSettings> DefaultEmailAccounts { get; private set; }

		public Icon Icon
		{
			get { return SystemIcons.Application; }
		}

		/// <summary>The suite the module belongs to (set when the suite is made).</summary>
		public SoftwareSuite Suite { get; internal set; }

		public string LicenceFileName
		{
			get
			{
				string suite = Suite == null ? "" : Suite.OEM.Name + "-" + Suite.Product.Name + "-";
				return Path.Combine(Path.Combine(Utilities.CommonPath, "Licences"), suite + Name + ".lic");
			}
		}

		/// <summary>Start of the trial (local time), or null before StartTrial.</summary>
		public DateTime? TrialStart
		{
			get
			{
				lock (Lock)
				{
					if (!File.Exists(LicenceFileName))
						return null;
					try
					{
						return new IO(LicenceFileName).DecryptAndDeserialize<LicenceState>().TrialStartUtc.ToLocalTime();
					}
					catch (Exception)
					{
						// A damaged licence file counts as a trial that has ended.
						return DateTime.MinValue;
					}
				}
			}
		}

		/// <summary>No key is accepted by this build, so no module is activated.</summary>
		public bool Activated
		{
			get { return false; }
		}

		/// <summary>True during the trial: after its start (a clock set back before it ends it) and before its period is over.</summary>
		public bool TrialValid
		{
			get
			{
				DateTime? start = TrialStart;
				DateTime now = DateTime.Now;
				return start.HasValue && now >= start.Value && now - start.Value < TrialPeriod;
			}
		}

		public bool Valid
		{
			get { return Activated || TrialValid; }
		}

		public ValidationResult ActivationState
		{
			get
			{
				if (Valid)
					return ValidationResult.None;
				return TrialStart.HasValue ? ValidationResult.TrialExpired : ValidationResult.TrialNotStarted;
			}
		}

		/// <summary>Days left in the trial (0 when it has ended or not started).</summary>
		public int TrialDaysLeft
		{
			get
			{
				DateTime? start = TrialStart;
				if (!TrialValid)
					return 0;
				return (int)Math.Ceiling((start.Value + TrialPeriod - DateTime.Now).TotalDays);
			}
		}

		/// <summary>Starts the trial; a trial that has started once does not start again.</summary>
		public void StartTrial()
		{
			lock (Lock)
			{
				if (TrialStart.HasValue)
					return;
				new IO(LicenceFileName).EncryptAndSerialize(new LicenceState { TrialStartUtc = DateTime.UtcNow });
			}
		}

		/// <summary>Checks an activation key. The key check of the maker cannot be had, so every key is refused.</summary>
		public bool Register(string Key)
		{
			return false;
		}

		/// <summary>Shows the registration dialog; true when the module is valid afterwards.</summary>
		public bool OpenRegistrationDialog()
		{
			using (RegistrationForm form = new RegistrationForm(this))
				form.ShowDialog();
			return Valid;
		}

		/// <summary>Replaces the names that the OEM of the suite renames.</summary>
		public void OEMizeString(ref string Str)
		{
			if (Str == null || Suite == null)
				return;
			foreach (KeyValuePair<string, string> replacement in Suite.OEM.Replacements)
				Str = Str.Replace(replacement.Key, replacement.Value);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
