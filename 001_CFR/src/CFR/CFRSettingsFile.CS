namespace CFR
{
	using System;
	using System.Runtime.Serialization;
	using System.Windows.Forms;
	using AuxiliaryLibrary;
	using AuxiliaryLibrary.Tools;
	using System.Drawing;
	using SoftwareSpace;
	

	#region Class CFRSettingsFile
	[Serializable()]
	internal sealed class CFRSettingsFile : ISerializable, IDeserializationCallback
	{
		#region Public Static Members
		internal static CFRDataBase		CFRDB						= null;
		internal static SoftwareSuite	DataSuiteSuite				= SysInfo.OEMInfo.melvetiaDataSuiteSuite;
		internal static SoftwareSuite	DatPassSuite				= SysInfo.OEMInfo.melvetiaDatPassSuite;
		internal static Software		DatPassSoftware				= DatPassSuite.Get(Convert.ToByte(SysInfo.OEMInfo.Products.ProductDankePAS));
		internal static Software		ClientSoftwareInfo			= null;
		internal static Software		SoftwareInfo				= DataSuiteSuite.Get(Convert.ToByte(SysInfo.OEMInfo.Products.ProductCFR));
		public static CFRSettingsFile	DatPassSettings				= new CFRSettingsFile();
		public static readonly Object	Lock						= null;
		internal static Icon SoftwareIcon
		{
			get { return ClientSoftwareInfo == null ? null : ClientSoftwareInfo.Icon; }
		}
 		#endregion

 		#region Private Static Members
		private static IO FileIO				= new IO(DatPassCFRSettingsFileName);
 		#endregion

	 	#region Events
	 	public event SaveSettingsDelegate SaveSettingsEvent;
 		public event LoadSettingsDelegate LoadSettingsEvent;
 		#endregion
 		
		#region Constructor Finalizer		

		static CFRSettingsFile()
		{
			try
			{
				DatPassSettings = new CFRSettingsFile();
			}
			catch(Exception E)
			{
				MessageBox.Show(E.Message + "\n\n" + E.StackTrace);
			}
		}

		#endregion

		#region Public Members
		public bool ProductionMode;
		public bool PrintDEBUGMessages;

		private string _CFRDBPath;
		internal string CFRDBPath
		{
			get { return _CFRDBPath; }
			set { _CFRDBPath = value; }
		}

		private int _InactivityTimeOutInMinutes;
		internal int InactivityTimeOutInMinutes
		{
			get { return _InactivityTimeOutInMinutes; }
			set { _InactivityTimeOutInMinutes = value; }
		}

		private int _UserIDMinimumLength;
		internal int UserIDMinimumLength
		{
			get { return _UserIDMinimumLength; }
			set { _UserIDMinimumLength = value; }
		}

		private int _PasswordMinimumLength;
		internal int PasswordMinimumLength
		{
			get { return _PasswordMinimumLength; }
			set { _PasswordMinimumLength = value; }
		}

		private int _PasswordExpirationTime;
		internal int PasswordExpirationTime
		{
			get { return _PasswordExpirationTime; }
			set { _PasswordExpirationTime = value; }
		}

		internal FormWindowState _WindowState	= FormWindowState.Maximized;
		internal FormWindowState WindowState
		{
			get { return _WindowState; }
			set { _WindowState = value; }
		}

		internal Size	_WindowSize				= new Size(1024, 768);
		internal Size WindowSize
		{
			get { return _WindowSize; }
			set { _WindowSize = value; }
		}


		internal Point		_WindowLocation			= new Point(0, 0);
		internal Point WindowLocation
		{
			get { return _WindowLocation; }
			set { _WindowLocation = value; }
		}
		#endregion

		#region Public Static Members
		
		public static string AllUsersPath
		{
			get { return Utilities.AllUsersPath + @"\fourtec\DatPass\"; }
		}


		private static string _ProductName;
		internal static string ProductName
		{
			get { return _ProductName; }
			set { _ProductName = value; }
		}
		#endregion


		#region Private Members

		// Constructor	
		private			CFRSettingsFile()
		{
			InitializeSettings();
		}

		public void		InitializeSettings()
		{
			if(CFRDBPath == null || CFRDBPath == "")
			{
				CFRDBPath = AllUsersPath;
				UserIDMinimumLength = 4;
				PasswordMinimumLength = 4;
				PasswordExpirationTime = 30; 
				InactivityTimeOutInMinutes = 5;
			}
		}


		internal static bool OpenValidata()
		{
			return SoftwareInfo.OpenRegistrationDialog();
		}

 		public static bool	ValidateKey(byte AsciiChar)
		{   
			if((AsciiChar < 32 || AsciiChar > 127 || // Not between 32(SP) and 127
				AsciiChar == 34 || AsciiChar == 38 || AsciiChar == 39 || AsciiChar == 92 // Not " & ' \
				|| AsciiChar == 126 // Not ~ Tilde
				|| AsciiChar == 32) // Not Space !!
				&& (AsciiChar != 27 && AsciiChar != 13 && AsciiChar != 3 
				&& AsciiChar != 8 && AsciiChar != 22 && AsciiChar != 24 
				&& AsciiChar != 176)) // Not Esc, Enter, CTR+C Backspace, CTR+V, CTR+X, °
			{
				return false;
			}
 			return true;
		}
 		public static bool	ValidateString(string Str)
		{
 			for(int i=0;i<Str.Length;i++)
				if(!ValidateKey((byte)Str[i]))
				{
					MessageBox.Show("'" + Str[i] + "': " + DatPassSettings.GetString("MSG414"), ProductName);
					return false;
				}
 			return true;
		}

 		public string		GetString(string str)
		{
			string Str = LocalizationLibrary.LocalizationStrings.GetString(str);
			if(Str == null) return str;
			Str = Str.Replace("\\n", "\n");
			Str = Str.Replace("\\r", "\r");
			//Software Customization System
			SoftwareInfo.OEMizeString(ref Str);
			return Str;
		}

		// Serialization
 		public				CFRSettingsFile (
			SerializationInfo	info,
			StreamingContext	ctxt
			)
		{
			try
			{
				DatPassSettings.CFRDBPath					= (string)info.GetValue("CFRDBPath", typeof(string));
				DatPassSettings.InactivityTimeOutInMinutes	= (int)info.GetValue("InactivityTimeOutInMinutes", typeof(int));
				DatPassSettings.UserIDMinimumLength			= (int)info.GetValue("UserIDMinimumLength", typeof(int));
				DatPassSettings.PasswordMinimumLength		= (int)info.GetValue("PasswordMinimumLength", typeof(int));
				DatPassSettings.PasswordExpirationTime		= (int)info.GetValue("PasswordExpirationTime", typeof(int));
				DatPassSettings.WindowState					= (FormWindowState)info.GetValue("WindowState", typeof(FormWindowState));
				DatPassSettings.WindowSize					= (Size)info.GetValue("WindowSize", typeof(Size));
				DatPassSettings.WindowLocation				= (Point)info.GetValue("WindowLocation", typeof(Point));
			}
			catch(Exception)
			{
			}
		}
 		public void		OnDeserialization(Object sender)
		{
			InitializeSettings();
		}
 		public void		GetObjectData(
			SerializationInfo	info,
			StreamingContext	ctxt
			)
		{
			try
			{
				info.AddValue("CFRDBPath", CFRDBPath, typeof(string));					
				info.AddValue("InactivityTimeOutInMinutes", InactivityTimeOutInMinutes, typeof(int));				
				info.AddValue("UserIDMinimumLength", UserIDMinimumLength, typeof(int));
				info.AddValue("PasswordMinimumLength", PasswordMinimumLength, typeof(int));
				info.AddValue("PasswordExpirationTime", PasswordExpirationTime, typeof(int));
				info.AddValue("WindowState", WindowState, typeof(FormWindowState));
				info.AddValue("WindowSize", WindowSize, typeof(Size));
				info.AddValue("WindowLocation", WindowLocation, typeof(Point));
			}
			catch(Exception)
			{
			}
		}
 		#endregion

 		#region Private Event Subscribers/Publishers

 		public void	SubscribeToSaveSettings(SaveSettingsDelegate SaveSettings)
		{
			SaveSettingsEvent += new SaveSettingsDelegate(SaveSettings);
		}
 		public void	SubscribeToLoadSettings(LoadSettingsDelegate LoadSettings)
		{
			LoadSettingsEvent += new LoadSettingsDelegate(LoadSettings);
		}
 		#endregion

		#region SaveSettings LoadSettings
 		public void	SaveSettings()
		{
			try
			{
				lock(typeof(CFRSettingsFile))
				{
					if(FileIO.Valid)
						FileIO.EncryptAndSerialize<CFRSettingsFile>(DatPassSettings);
					else
						throw(new Exception("Encoutered an error saving " + FileIO.FileName));				
				}
			}
			catch(Exception)
			{
			}
		}
 		public void	LoadSettings()
		{
			try
			{
				lock(typeof(CFRSettingsFile))
				{
					FileIO.DecryptAndDeserialize<CFRSettingsFile>();
				}
			}
			catch(Exception)
			{
			}
		}
		public static string DatPassCFRSettingsFileName
		{
			get{ return (AllUsersPath + @"\Settings.CFR"); }
		}
		#endregion
	}
	#endregion		
}
