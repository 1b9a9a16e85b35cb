/*
 * Keeps one process-wide MicroLab settings object that is stored as an encrypted, serialized file
 * under the all-users path and replaced wholesale on load or reset. The first instance, built by a
 * static initializer, registers save and load handlers with the base settings and two device
 * manager handlers, once per process. LoadSettings swaps in the instance rebuilt by the
 * serialization constructor, and SaveSettings writes the current singleton back. Debug text flows
 * through static delegates that are rebound to a debugger window once one is started. Coordinators
 * in the frame list are created when the device manager is ready, given the parent form, and shut
 * down together.
 */
using System;
using System.IO;
using System.Windows.Forms;

using AuxiliaryLibrary.Tools;
using DataNetBase.Forms;
using DataNetBase.Devices;
using DataNetBase.Settings;
using MicroLabAPI.Communication;
using MicroLabAPI.Devices;
using MicroLabAPI.Devices.SubTypes;
using MicroLabAPI.Forms.Common.Test;
using SysInfo;

namespace MicroLabAPI.Settings
{
	using Settings = DataNetBase.Settings.SettingsFile;

	[Serializable()]
	public sealed class SettingsFile : DataNetBase.Settings.ISettings, System.Runtime.Serialization.ISerializable, System.Runtime.Serialization.IDeserializationCallback
	{
		/// <summary>
		/// In production mode this always reports true, whatever value was last set.
		/// </summary>
		static public bool WifiServerEnabled
		{
			get { if (BaseSettings.ProductionMode) return true; return _WifiServerEnabled; }
			set { _WifiServerEnabled = value; }
		}

		private static bool _WifiServerEnabled = true;

		/// <summary>
		/// Private, so instances come only from the static initializer, RestoreDefault and
		/// deserialization. Each new instance rebinds the three shared static writers to its own
		/// DummyWrite, replacing any binding set by StartDebugger.
		/// </summary>
		private SettingsFile()
		{
			WriteToRawDebugger = DummyWrite;
			WriteToDebugger = DummyWrite;
			WriteToDebuggerEx = DummyWrite;
			Initialize();
		}

		static public Settings BaseSettings { get { return Settings.BaseSettings; } }

		public bool AutocorrectSampleTime { get; set; }

		delegate void WriteToDebuggerDelegate(String Str, bool newLine);
		delegate void WriteToDebuggerExDelegate(String Str, GenericDevice deviceInfo);

		public String LogFileName;
		public DebugView Debugger;
		public DebugView RawDebugger;

		public int WiFiServerPort;
		public String WifiIPAddress;

		public readonly SoftwareSpace.Software MicroLabSoftwareInfo = Settings.SoftwarePackage.Get((Byte)OEMInfo.Products.CylaRio);
		public readonly SoftwareSpace.Software MicroLiteSoftwareInfo = Settings.SoftwarePackage.Get((Byte)OEMInfo.Products.MicroLite);
		public readonly SoftwareSpace.Software PicoLiteSoftwareInfo = Settings.SoftwarePackage.Get((Byte)OEMInfo.Products.PicoLite);
		public readonly SoftwareSpace.Software BluLiteSoftwareInfo = Settings.SoftwarePackage.Get((byte)OEMInfo.Products.BluLite);

		/// <summary>
		/// Static initializers run in textual order, so this instance is built while FileIO further
		/// down is still null; the constructor path must not touch FileIO.
		/// </summary>
		static private SettingsFile _microLabAPISettings = new SettingsFile();
		static public SettingsFile MicroLabAPISettings
		{
			get { return _microLabAPISettings; }
			private set { _microLabAPISettings = value; }
		}

		public String SetupTemplatePassword { get { return "setup"; } }
		public String LastTemplateSetupFile { get; set; }

		/// <summary>
		/// The finalizer closes any debugger windows this instance opened.
		/// </summary>
		~SettingsFile()
		{
			if (Debugger != null)
				Debugger.Dispose();

			if (RawDebugger != null)
				RawDebugger.Dispose();
		}

		/// <summary>
		/// Replaces the singleton with a fresh instance, then sets the default port on both the
		/// calling instance and the new singleton, because the caller may be the old object.
		/// </summary>
		public void RestoreDefault()
		{
			MicroLabAPISettings = new SettingsFile();

			WiFiServerPort = WiFiServer.DEFAULT_PORT;
			MicroLabAPISettings.WiFiServerPort = WiFiServer.DEFAULT_PORT;
		}
		static public String SetupFileExtensionFullString { get { return "Logger Setup File (*" + SetupFileExtension + ")|*" + SetupFileExtension; } }
		static public String SetupFileExtension { get { return ".MXSetup"; } }

		static private bool Initialized { get; set; }
		/// <summary>
		/// AutocorrectSampleTime is reset on every instance, but the subscriptions run only once
		/// per process because the flag is static. Without the flag, each deserialized or reset
		/// instance would register its handlers again. The handlers stay bound to the first
		/// instance, and they act on the static singleton rather than on their own fields.
		/// </summary>
		public void Initialize()
		{
			AutocorrectSampleTime = true;

			if (!Initialized)
			{
				Initialized = true;

				BaseSettings.SubscribeToSaveSettings(SaveSettings);
				BaseSettings.SubscribeToLoadSettings(LoadSettings);

				Settings.DeviceManager.Subscribe(new DeviceManagerReadyDelegate(DeviceManagerReady), DataNetBase.Devices.DeviceManager.SubscriptionType.AddDeviceHandler);
				Settings.DeviceManager.Subscribe(new GetDeviceNameListDelegate(GetDeviceNameList), DataNetBase.Devices.DeviceManager.SubscriptionType.GetDeviceNameList);

				string path = Path.GetDirectoryName( Application.ExecutablePath);
			}
		}

		/// <summary>
		/// Reads this instance's own list and returns its first coordinator, or null when the list
		/// is empty.
		/// </summary>
		public Coordinator MainCoordinator
		{
			get
			{
				if (MicroLabFrameList.Count > 0)
					return MicroLabFrameList[0];

				return null;
			}
		}

		/// <summary>
		/// Routes the normal and device-aware writers to the new window; the raw writer is left as
		/// it was.
		/// </summary>
		public void StartDebugger(Form parentForm)
		{
			Debugger = new DebugView(MicroLabSoftwareInfo.Description, "QA");
			WriteToDebugger = Debugger.WriteLine;
			WriteToDebuggerEx = Debugger.WriteLine;
			Debugger.Text = "MicroLab Debugger";
			Debugger.Show(parentForm);
		}
		void LaunchRawDebugger(Form parentForm)
		{
			RawDebugger = new DebugView(MicroLabSoftwareInfo.Description, "RAW");
			WriteToRawDebugger = RawDebugger.WriteLine;
			RawDebugger.Show(parentForm);
		}

		/// <summary>
		/// Text is written only when debug printing or production mode is on; otherwise it is
		/// dropped.
		/// </summary>
		public void WriteRaw(String Str)
		{
			if (BaseSettings.PrintDEBUGMessages || BaseSettings.ProductionMode)
				WriteToRawDebugger(Str, true);
			else
				return;
		}

		public void WriteLine(String Str)
		{
			if (BaseSettings.PrintDEBUGMessages || BaseSettings.ProductionMode)
				WriteToDebugger(Str, true);
			else
				return;
		}



		public void WriteSameLine(String Str)
		{
			if (BaseSettings.PrintDEBUGMessages || BaseSettings.ProductionMode)
				WriteToDebugger(Str, false);
			else
				return;
		}

		/// <summary>
		/// Until StartDebugger runs, this goes to the empty DummyWrite overload, so device-aware
		/// messages are discarded.
		/// </summary>
		public void WriteLine(String Str, GenericDevice deviceInfo)
		{
			if (BaseSettings.PrintDEBUGMessages || BaseSettings.ProductionMode)
				WriteToDebuggerEx(Str, deviceInfo);
			else
				return;
		}

		/// <summary>
		/// These writers are static and shared by every instance, so whichever instance bound them
		/// last decides where output goes.
		/// </summary>
		static WriteToDebuggerDelegate WriteToDebugger;
		static WriteToDebuggerDelegate WriteToRawDebugger;
		static WriteToDebuggerExDelegate WriteToDebuggerEx;

		/// <summary>
		/// Forwards to this instance's debugger window if it has one, so before StartDebugger
		/// output is silently lost.
		/// </summary>
		public void DummyWrite(String Str, bool newLine)
		{
			if (Debugger != null)
				Debugger.Write(Str, newLine);
		}

		public void DummyWrite(String Str, GenericDevice deviceInfo)
		{

		}

		object DeviceManagerReadyLock = new object();
		/// <summary>
		/// The lock keeps two concurrent calls from both seeing an empty list and adding two
		/// coordinators. This guarantees at least one coordinator, for example on a first run or
		/// when the loaded file held none, and then gives every coordinator the parent form.
		/// </summary>
		public void DeviceManagerReady(System.Windows.Forms.Form Parent)
		{
			lock (DeviceManagerReadyLock)
			{
				if (MicroLabAPISettings.MicroLabFrameList.Count == 0)
				{
					Coordinator coord = new Coordinator();
					MicroLabAPISettings.MicroLabFrameList.Add(coord);
				}
				foreach (Coordinator h in MicroLabAPISettings.MicroLabFrameList)
					h.Parent = Parent;
			}
		}

		public void Shutdown()
		{
			foreach (Coordinator c in MicroLabAPISettings.MicroLabFrameList)
			{
				c.Shutdown();
			}
		}

		public void Start()
		{

		}

		public DataNetBase.Devices.SList<Coordinator> MicroLabFrameList = new DataNetBase.Devices.SList<Coordinator>();

		#region ISerializable Members

		/// <summary>
		/// Chains to the private constructor, so writers are rebound and Initialize runs, which by
		/// now only sets AutocorrectSampleTime. Most keys go through GetSerializationValue, so a
		/// missing key yields a default. MicroLabFrameList is read directly, so a failure there
		/// ends the whole block, which is logged. All later values then keep their field defaults,
		/// such as port 0 and a null address.
		/// </summary>
		public SettingsFile(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
			: this()
		{
			try
			{
				PicoLiteDevice.ReferenceDeviceSN = (UInt32)GetSerializationValue( ref info, "PicoLiteDevice.ReferenceDeviceSN", typeof(UInt32));
				MicroLabFrameList = (SList<Coordinator>)info.GetValue("MicroLabFrameList", typeof(SList<Coordinator>));
				MicroLiteIIDevice.SerialNumberProductionIndex = (UInt32)GetSerializationValue( ref info, "MicroLiteIIDevice.SerialNumberProductionIndex", typeof(UInt32));
				MicroLogDevice.SerialNumberProductionIndex = (UInt32)GetSerializationValue( ref info, "MicroLogDevice.SerialNumberProductionIndex", typeof(UInt32));
				PicoLiteDevice.SerialNumberProductionIndex = (UInt32)GetSerializationValue( ref info, "PicoLiteDevice.SerialNumberProductionIndex", typeof(UInt32));
				MicroLiteIDevice.SerialNumberProductionIndex = (UInt32)GetSerializationValue( ref info, "MicroLiteIDevice.SerialNumberProductionIndex", typeof(UInt32));
				// The same path is stored both as the last template file and as the PicoLite
				// reference setup path.
				PicoLiteDevice._ReferenceSetupFilePath = LastTemplateSetupFile = (String)GetSerializationValue( ref info, "LastTemplateSetupFile", typeof(String));
				BT06Device.SerialNumberProductionIndex = (uint)GetSerializationValue(ref info, "BT06Device.SerialNumberProductionIndex", typeof(UInt32));
				AutoSetupAndTest.saveLocation = (String)GetSerializationValue(ref info, "TestSaveLocation", typeof(string));
				AutoSetupAndTest.temperatureResolution = (String)GetSerializationValue(ref info, "TestTempResolution", typeof(string));
				AutoSetupAndTest.minimumVoltage = (String)GetSerializationValue(ref info, "TestMinimumVoltage", typeof(string));

				// A missing key falls back to 0, which is then replaced by the server's default
				// port.
				WiFiServerPort = (int)GetSerializationValue(ref info, "WiFiServerPort", typeof(int));
				if (WiFiServerPort == 0)
					WiFiServerPort = MicroLabAPI.Communication.WiFiServer.DEFAULT_PORT;

				WifiIPAddress = (String)GetSerializationValue(ref info, "WifiIPAddress", typeof(string));

				// An empty stored address takes the current local address. When the marker file
				// exists and the stored address differs, the user is told and the stored address
				// is updated.
				String currAddressStr = WiFiServer.GetLocalIPAddress().ToString();
				if(WifiIPAddress == null || WifiIPAddress == "") WifiIPAddress = currAddressStr;
				if(File.Exists("C:\\Users\\Public\\melvetia\\DataSuite\\wifi.dat") && WifiIPAddress != currAddressStr)
				{
					MessageBox.Show("Please note that this cumputer's IP address has changed from the last session. MicroAir devices might not connect until you redefine the new IP Address.");
					WifiIPAddress = currAddressStr;
				}

			}
			catch (Exception ex)
			{
				MicroXDevice.WriteToLog("ERROR SettingsFile - " + ex.Message);
			}
		}

		public void OnDeserialization(Object sender) { }

		/// <summary>
		/// The keys written here must match those read by the serialization constructor, or values
		/// will load as defaults.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
		{

			try
			{
				info.AddValue("PicoLiteDevice.ReferenceDeviceSN", PicoLiteDevice.ReferenceDeviceSN, typeof(UInt32));
				info.AddValue("MicroLabFrameList", MicroLabFrameList, typeof(SList<Coordinator>));
				info.AddValue("MicroLiteIIDevice.SerialNumberProductionIndex", MicroLiteIIDevice.SerialNumberProductionIndex, typeof(UInt32));
				info.AddValue("MicroLogDevice.SerialNumberProductionIndex", MicroLogDevice.SerialNumberProductionIndex, typeof(UInt32));
				info.AddValue("PicoLiteDevice.SerialNumberProductionIndex", PicoLiteDevice.SerialNumberProductionIndex, typeof(UInt32));
				info.AddValue("MicroLiteIDevice.SerialNumberProductionIndex", MicroLiteIDevice.SerialNumberProductionIndex, typeof(UInt32));
				info.AddValue("LastTemplateSetupFile", LastTemplateSetupFile, typeof(String));
				info.AddValue("TestSaveLocation", AutoSetupAndTest.saveLocation, typeof(String));
				info.AddValue("TestTempResolution", AutoSetupAndTest.temperatureResolution, typeof(String));
				info.AddValue("TestMinimumVoltage", AutoSetupAndTest.minimumVoltage, typeof(String));
				info.AddValue("BT06Device.SerialNumberProductionIndex", BT06Device.SerialNumberProductionIndex, typeof(UInt32));

				info.AddValue("WiFiServerPort", WiFiServerPort, typeof(int));
				info.AddValue("WifiIPAddress", WifiIPAddress, typeof(string));
			}
			catch (Exception ex)
			{
				MicroXDevice.WriteToLog("ERROR SettingsFile GetObjectData - " + ex.Message);
			}
		}
		#endregion
		/// <summary>
		/// Catching the lookup failure lets files written before a key existed still load.
		/// </summary>
		private Object GetSerializationValue(ref System.Runtime.Serialization.SerializationInfo info, String Name, Type type)
		{
			try
			{
				return info.GetValue(Name, type);
			}
			catch (Exception)
			{
				// Falls back to a fresh instance of the requested type, e.g. 0 for UInt32; for
				// String, which has no parameterless constructor, null is returned.
				if (type == typeof(String))
					return null;
				return Activator.CreateInstance(type);
			}
		}
		#region ISettings Members
		Object MicroLabSettingsLock = new Object();
		/// <summary>
		/// Waits up to three seconds for the lock and, if the lock is not taken, returns without
		/// saving. It always serializes the static singleton, not necessarily this instance. An
		/// invalid file handle raises an exception that is logged to both logs.
		/// </summary>
		public void SaveSettings()
		{
			Boolean inLock = false;

			try
			{
				System.Threading.Monitor.TryEnter(MicroLabSettingsLock, TimeSpan.FromSeconds(3), ref inLock);
				if (inLock)
				{
					if (FileIO.Valid)
						FileIO.EncryptAndSerialize(MicroLabAPISettings);
					else
						throw new Exception("Encoutered an error saving " + FileIO.FileName);
				}
				return;
			}
			catch (Exception ex)
			{
				MicroXDevice.WriteToLogFile("ERROR MicroLabSettings SaveSettings - " + ex.Message);
				MicroXDevice.WriteToLog("ERROR MicroLabSettings SaveSettings - " + ex.Message);
				return;
			}
			finally
			{
				if (inLock)
					System.Threading.Monitor.Exit(MicroLabSettingsLock);
			}
		}

		static public String MicroLabAPISettingsFileName
		{
			get { String fileNAme = Settings.AllUsersPath + "\\Settings.MicroLabAPI"; return fileNAme; }
		}

		static public String MicroLabAPISettingsFileName_backup
		{
			get { String fileNAme = Settings.AllUsersPath + "\\Settings.MicroLabAPI.bak"; return fileNAme; }
		}


		/// <summary>
		/// When no settings file exists, defaults are restored and saved, and no load happens. A
		/// backup is copied only when none exists yet, so it keeps the first file seen. If the lock
		/// is not taken within three seconds, the singleton is left unchanged.
		/// </summary>
		public void LoadSettings()
		{
			Boolean inLock = false;

			try
			{
				// The run number is padded to four digits, so run 7 gives "0007", followed by the
				// start time in dd.MM.yy HH.mm.ss form.
				LogFileName = Settings.AllUsersPath + "\\DataSuite " + BaseSettings.RunNumber.ToString("0000") + " " + DateTime.Now.ToString("dd.MM.yy HH.mm.ss") + " - MicroX Log# .txt";

				if (!File.Exists(MicroLabAPISettingsFileName))
				{
					RestoreDefault();
					SaveSettings();
					return;
				}
				if (!File.Exists(MicroLabAPISettingsFileName_backup))
				{
					File.Copy(MicroLabAPISettingsFileName, MicroLabAPISettingsFileName_backup);
				}

				MicroXDevice.WriteToLogFile("MicroLabSettings LoadSettings");

				System.Threading.Monitor.TryEnter(MicroLabSettingsLock, TimeSpan.FromSeconds(3), ref inLock);
				if (inLock)
					MicroLabAPISettings = (SettingsFile)FileIO.DecryptAndDeserialize<SettingsFile>();

				return;
			}
			catch (Exception ex)
			{
				MicroXDevice.WriteToLog("ERROR MicroLabSettingsFile LoadSettings - " + ex.Message);
				return;
			}
			finally
			{
				if (inLock)
					System.Threading.Monitor.Exit(MicroLabSettingsLock);
				MicroXDevice.WriteToLogFile("MicroLabSettingsFile LoadSettings Exit");
			}
		}

		/// <summary>
		/// Bound to the main settings file name; the backup is only ever written by File.Copy in
		/// LoadSettings.
		/// </summary>
		static AuxiliaryLibrary.Tools.IO FileIO = new IO(MicroLabAPISettingsFileName);

		#endregion

		public string FirmwareFilePath
		{
			get
			{
				// The firmware file is expected in the same folder as the running executable.
				return Path.GetDirectoryName(Application.ExecutablePath) + "\\" + MicroLabSoftwareInfo.FirmwareFileName;
			}
		}

		/// <summary>
		/// A new array is built on each call, so callers may change it without affecting the
		/// others.
		/// </summary>
		public static String[] FirmwareDeviceNames { get { return new String[] { MicroLogDevice.staticFirmwareDeviceName, MicroLog16BitDevice.staticFirmwareDeviceName, MicroLiteIIDevice.staticFirmwareDeviceName, PicoLiteDevice.staticFirmwareDeviceName, PicoLiteIIDevice.staticFirmwareDeviceName, MicroLiteIIIDevice.staticFirmwareDeviceName, MicroLog16BitDevice.staticFirmwareDeviceNameRevC, MicroAir.staticFirmwareDeviceMicroAirWiFi }; } }
		public String[] GetDeviceNameList()
		{
			return FirmwareDeviceNames;
		}

		/// <summary>
		/// False when no firmware wrapper is loaded; otherwise it depends on ContainsList finding
		/// the device names in the wrapper's firmware list.
		/// </summary>
		public Boolean FirmwareValid
		{
			get
			{
				return BaseSettings.FirmwareWrapper != null && BaseSettings.FirmwareWrapper.DeviceFirmwareList.ContainsList(FirmwareDeviceNames);
			}
		}

	}
}
