using DataNetBase;
using DataNetBase.Defintions;
using DataNetBase.Devices;
using DataNetBase.Sensors;
using MicroLabAPI;
using MicroLabAPI.Devices;
using MicroLabAPI.Forms.ML2;
using MicroLabAPI.OpCodes;
using MicroLabAPI.OpCodes.EC8xx;
using MicroLabAPI.Properties;
using MicroLabAPI.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using UsbLibrary;

namespace MicroLabAPI.Devices
{
	/// <summary>
	/// Functionality of the MicroLite II Device
	/// </summary>
	[Serializable]
	public class MicroLiteIIDevice : MicroLogDevice, ISerializable
	{
		#region Sensor Infromation

		protected static readonly SensorInformation Current4_20mA;
		protected static readonly SensorInformation Voltage0_10V;
		protected static readonly SensorInformation NTC;
		protected static readonly SensorInformation PT100;
		//Native Sensors
		protected static readonly SensorInformation[] Sensors;
		#endregion

		protected static readonly DeviceDescription _DeviceID;

		public static uint SerialNumberProductionIndex;

		/// <summary>
		/// Type reference for ML2 device type.
		/// </summary>
		public static Type Type
		{
			get { return typeof(MicroLiteIIDevice); }
		}

		//For ML2 it is <1 because the oldest FWpreviously was 0.86 and later changed to 1.0
		protected override bool requiresFWUpdateNotification
		{
			get
			{
				try
				{
					// True only when the connected unit runs firmware below 1.0 and the
					// firmware-upload opcode carries a version above 1.0. Any exception while
					// reading either version means no notification is requested.
					return FirmwareVersion < 1.0f && OpCodes.FirmwareUpload.FirmwareVersion > 1.0f;
				}
				catch
				{
					return false;
				}
			}
		}

		public override bool SupportsMivaraV1
		{
			get { return FirmwareVersion >= 1; }
		}

		public override Version ThresholdOldestFW
		{
			get
			{
				// Units at 1.01 or above report 1.0 as their oldest threshold, and anything below
				// reports 0.0. The cutoff matches SupportsMivaraV2.
				if (FirmwareVersion >= (float)1.01)
				{
					return new Version(1, 0);
				}
				return new Version(0, 0);
			}
		}

		public override bool SupportsMivaraV2
		{
			// This same 1.01 cutoff also gates ShowMinMax and LEDOnAlarmMode in
			// UnitFunctionalities.
			get { return FirmwareVersion >= (float)1.01; }
		}

		/// <summary>
		/// The Device's Character string
		/// </summary>
		public static string staticFirmwareDeviceName
		{
			get { return "MicroLite II"; }
		}

		#region Firmware

		/// <summary>
		/// The firmware version that should be running in the microlab software
		/// </summary>
		public override float SupportedFirmwareVersion
		{
			get { return 0.86f; }
		}

		#endregion

		#region Device Capabilities

		/// <summary>
		/// Does Device Support Averaging
		/// </summary>
		public override bool SupportsAveraging
		{
			// Version compares component by component, so any firmware with a nonzero major or
			// minor part passes, as does 0.0.80 itself.
			get { return FullFirmwareVersion >= new Version(0, 0, 80); }
		}

		/// <summary>
		/// Does the device support the BoomeRanG
		/// </summary>
		public override bool DeviceSupportsBoomerang
		{
			get { return true; }
		}

		/// <summary>
		/// Does the firmware have build number
		/// </summary>
		protected override bool HasFirmwareBuild
		{
			get { return FirmwareVersion >= 1.0f; }
		}

		public override Version MinimumFirmwareForBoomerang
		{
			// Boomerang is offered from firmware 0.0.67 upward. The comparison works the same way
			// as the averaging check.
			get { return new Version(0, 0, 67); }
		}

		public override bool ExternalSensorSelectable
		{
			// Outside production or support mode this is false, and LegitExternalSensorType then
			// accepts only the type of the third entry in SensorInfoList.
			get { return SettingsFile.BaseSettings.ProductionMode || SettingsFile.BaseSettings.SupportMode; }
		}
		#endregion

		#region Device Images

		/// <summary>
		/// Graphics for the offline device from the software's resources
		/// </summary>
		public override Image DeviceOfflineImage
		{
			get { return Resources.MicroLite_map_new_dis; }
		}

		/// <summary>
		/// Graphics for the online device from the software's resources
		/// </summary>
		public override Image DeviceOnlineImage
		{
			get { return Resources.MicroLite_map_new; }
		}

		#endregion

		/// <summary>
		/// Does this device support timestamps
		/// </summary>
		public override bool TimeStampEnabled
		{
			get { return true; }
		}

		#region Tree View

		/// <summary>
		/// This is the key used to locate the TreeView Image from the imagelist from the Select Menu tree view (Setup Window Tree View)
		/// </summary>
		public override int TreeViewImageIndex
		{
			get { return TreeViewImageKey.Key; }
		}

		/// <summary>
		/// The image used in the trees on the select menu and the tree view on the setup menu
		/// </summary>
		public static ImageKey TreeViewImageKey
		{
			get { return new ImageKey(14, Resources.MicroLiteTree); }
		}

		#endregion

		#region Static Attributes

		/// <summary>
		/// USB information used to detect a device
		/// </summary>
		public static DeviceDescription DeviceID
		{
			get { return _DeviceID; }
		}

		public override string FirmwareDeviceName
		{
			get
			{
				string str = staticFirmwareDeviceName;

				// Replace changes every "II" in the string, so "MicroLite II" becomes "MicroLite
				// III".
				if (this.PCBVersion == MicroLiteIIIPCBVersion)
				{
					str = str.Replace("II", "III");
				}

				return str;
			}
		}

		/// <summary>
		/// Returns the name and specific memory size option enabled on this device
		/// </summary>
		public override string DeviceTypeName
		{
			get
			{
				try
				{
					// An unknown DeviceType key or a null MemorySize throws here and falls through
					// to the localized MSG1715 string.
					String name = DeviceTypes.Names[DeviceType] + " " + MemorySize.Name;
					SettingsFile.BaseSettings.SoftwareInfo.OEMizeString(ref name);

					// This runs after OEMizeString, so any "II" in the OEM-adjusted name is also
					// rewritten.
					if (this.PCBVersion == MicroLiteIIIPCBVersion)
					{
						name = name.Replace("II", "III");
					}

					return name;
				}
				catch
				{
					return SettingsFile.BaseSettings.GetString("MSG1715");
				}
			}
		}

		/// <summary>
		/// Supported Device Functionalities
		/// </summary>
		public override MicroXDevice.UnitFunctionalityEnum[] UnitFunctionalities
		{
			get
			{
				var UnitFunctionalities = new List<UnitFunctionalityEnum>();

				UnitFunctionalities.AddRange(base.UnitFunctionalities);

				if (SettingsFile.BaseSettings.ProductionMode)
				{
					UnitFunctionalities.Add(UnitFunctionalityEnum.TestMode);
				}

				UnitFunctionalities.Add(UnitFunctionalityEnum.StopOnKeyPress);

				UnitFunctionalities.Add(UnitFunctionalityEnum.MemorySize);

				if (SupportsMivaraV2)
				{
					UnitFunctionalities.Add(UnitFunctionalityEnum.ShowMinMax);
					UnitFunctionalities.Add(UnitFunctionalityEnum.LEDOnAlarmMode);
				}
				// DeepSleep is removed after every Add, so it never appears whatever
				// base.UnitFunctionalities contains. Remove drops only the first match.
				UnitFunctionalities.Remove(UnitFunctionalityEnum.DeepSleep);

				return UnitFunctionalities.ToArray();
			}
		}

		/// <summary>
		/// Return All Available Memory Sizes for the given Device
		/// </summary>
		public override MemorySizeInfo[] AvailableMemorySizes
		{
			get
			{
				List<MemorySizeInfo> listOfMemSize = new List<MemorySizeInfo>();

				// Names come from the enum's ToString, for example "S8000" with 8000 as its size.
				// A new array is built on every call.
				listOfMemSize.Add(new MemorySizeInfo(MemorySizeEnum.S8000, MemorySizeEnum.S8000.ToString(), 8000));
				listOfMemSize.Add(new MemorySizeInfo(MemorySizeEnum.S32000, MemorySizeEnum.S32000.ToString(), 32000));

				return listOfMemSize.ToArray();
			}
		}

		#endregion

		#region C'tors
		static MicroLiteIIDevice()
		{
			// GetDeviceType matches only this vendor/product pair, on the HID device class.
			_DeviceID = new DeviceDescription(0x10C4, 0xEA70, Win32Usb.HIDGuid);

			Current4_20mA = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.STC_INPUT_CURRENT]);
			Voltage0_10V = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.STC_INPUT_DC_VOLTAGE]);
			NTC = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.STC_INPUT_THERMISTOR]);
			PT100 = SystemSensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.STC_PT100]);

			// PT100 is created but left out of the native list. It is reachable only through
			// GetBySensorType. The same array instance is returned by GetStaticSensors on every
			// call.
			Sensors = new[] { Current4_20mA, Voltage0_10V, NTC };
		}

		public MicroLiteIIDevice()
		{
			// Always throws. Instances must be built with a UID or through deserialization.
			throw new NotSupportedException();
		}

		/// <summary>
		/// CTor for a ML2.
		/// </summary>
		/// <param name="UID">Device's Unique ID. On ML2 devices this will be deviceType (8-bit) + serial number (32-bit) in hex format
		/// (Padded with 0 if value is small enough)
		/// </param>
		public MicroLiteIIDevice(string UID)
			: base(UID)
		{
		}

		protected override void CustomInitialization()
		{
			SetupForm = new SetupWrapper(UID, this);
		}

		/// <summary>
		/// CTor for a ML2.
		/// </summary>
		/// <param name="UID">Device's Unique ID. On ML2 devices this will be deviceType (8-bit) + serial number (32-bit) in hex format
		/// (Padded with 0 if value is small enough)</param>
		/// <param name="SetDeviceMethod"></param>
		/// <param name="ParentCoordinator"></param>
		public MicroLiteIIDevice(string UID, SetDeviceDelegate SetDeviceMethod, Coordinator ParentCoordinator)
			: base(UID, SetDeviceMethod, ParentCoordinator)
		{
		}

		public MicroLiteIIDevice(SerializationInfo info, StreamingContext ctxt)
			: base(info, ctxt)
		{
		}

		#endregion

		#region Static Functions

		/// <summary>
		/// If the USB information passed in matches ML2, then return the given Device Type
		/// </summary>
		/// <param name="VID"></param>
		/// <param name="PID"></param>
		public static Type GetDeviceType(uint VID, uint PID)
		{
			if (DeviceID.Matches(VID, PID))
			{
				// This resolves to MicroLiteIIDevice. Null means the VID/PID pair is not this
				// model.
				return MethodInfo.GetCurrentMethod().DeclaringType;
			}

			return null;
		}

		#endregion

		#region Device Functions

		protected override void OnStatusArrived()
		{
			// The memory size is taken from the status before base processing runs, so anything
			// triggered there sees the unit's current size.
			MemorySize = OpCodes.Status2.MemorySizeObject;
			base.OnStatusArrived();
		}

		/// <summary>
		/// The cast assumes OpCodes.SetMemorySize is the EC8xx implementation, and any other type
		/// throws InvalidCastException. The size copied here is what the SetMemorySize opcode later
		/// programs.
		/// </summary>
		protected override APIResult DefaultSetup(SensorInformation SensorInfo)
		{
			((MicroLabAPI.OpCodes.EC8xx.SetMemorySize)OpCodes.SetMemorySize).MemorySize = MemorySize.Type;

			//0 is the custom comment
			OpCodes.Setup.Comment = base.Comment;

			return base.DefaultSetup(SensorInfo);
		}

		/// <summary>
		/// Executes base setup function with an additional SetMemorySize OpCode
		/// </summary>
		/// <returns></returns>
		public override APIResult Setup()
		{
			// The memory size is programmed before the rest of setup. The result of this invoke is
			// not checked.
			InvokeOpCode(GenericOpCodeEnum.SetMemorySize);

			return base.Setup();
		}

		public override APIResult SetMemorySize(OpCodeInvokerArgs args)
		{
			// Reports success whatever Run does, so failures surface only as exceptions.
			OpCodes.SetMemorySize.Run();

			return APIResult.Succeeded;
		}

		#region Sensor types

		/// <summary>
		/// ML2 specific function for setting the sensor type for external inputs
		/// </summary>
		/// <param name="SensorType"></param>
		/// <returns></returns>
		public override SensorTypeEnum ConvertFromLocalSensorTypeEnum(ExternalSensorTypeEnum SensorType)
		{
			switch (SensorType)
			{
				case ExternalSensorTypeEnum.Current: return SensorTypeEnum.STC_INPUT_CURRENT;
				case ExternalSensorTypeEnum.NTC: return SensorTypeEnum.STC_INPUT_THERMISTOR;
				case ExternalSensorTypeEnum.PT100: return SensorTypeEnum.STC_PT100;
				case ExternalSensorTypeEnum.Voltage: return SensorTypeEnum.STC_INPUT_DC_VOLTAGE;
				// Unmapped types yield STCNA. GetBySensorType instead falls back to the current
				// sensor for the same input.
				default: return SensorTypeEnum.STCNA;
			}
		}

		public override SensorInformation GetBySensorType(ExternalSensorTypeEnum value)
		{
			switch (value)
			{
				case ExternalSensorTypeEnum.Current: return Current4_20mA;
				case ExternalSensorTypeEnum.NTC: return NTC;
				case ExternalSensorTypeEnum.Voltage: return Voltage0_10V;
				case ExternalSensorTypeEnum.PT100: return PT100;
				// Unknown values map to the 4-20 mA current sensor, not to a "not available"
				// entry.
				default: return Current4_20mA;
			}
		}
		#endregion

		#region Sensor functions

		public override void AddExternalVoltage0_10VSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
		{
			// Sensor 21 (STC_INPUT_DC_VOLTAGE) is sensor information coordinating with ML2's external voltage sensor's sensor type
			SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.STC_INPUT_DC_VOLTAGE], AlarmDelayWorker_DoWork);
			MicroXDevice.FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
		}

		public override void AddExternalCurrent4_20mASensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
		{
			// Sensor 22 (STC_INPUT_CURRENT) is sensor information coordinating with ML2's external current sensor's sensor type
			SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.STC_INPUT_CURRENT], AlarmDelayWorker_DoWork);
			MicroXDevice.FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
		}

		public override void AddExternalNTCSensor(out SensorInformation SensorInfo)
		{
			// Uses the active flag from the latest status and this device's own alarm-delay
			// worker.
			AddExternalNTCSensor(out SensorInfo, OpCodes.Status.ExternalSensorActive, AlarmDelayWorker_DoWork);
		}

		public override void AddExternalNTCSensor(out SensorInformation SensorInfo, bool ExternalSensorActive, WorkerDelegate AlarmDelayWorker_DoWork)
		{
			// Sensor 23 (STC_INPUT_THERMISTOR) is sensor information coordinating with ML2's external NTC sensor's sensor type
			SensorInfo = SensorInformation.Create(SensorInformation.SystemSensorInfoList[SensorTypeEnum.STC_INPUT_THERMISTOR], AlarmDelayWorker_DoWork);
			MicroXDevice.FillInExternalSensor(this, ref SensorInfo, ExternalSensorActive);
		}

		/// <summary>
		/// This function returns the sensors on the ML2 that are hard coded and can be sued in the software
		/// </summary>
		/// <returns></returns>
		public override SensorInformation[] GetStaticSensors()
		{
			return Sensors;
		}

		public override bool LegitExternalSensorType(SensorTypeEnum sensorTypeEnum)
		{
			if (ExternalSensorSelectable)
			{
				// In production or support mode only current and voltage inputs are accepted, and
				// NTC and PT100 are rejected.
				return sensorTypeEnum == SensorTypeEnum.STC_INPUT_CURRENT || sensorTypeEnum == SensorTypeEnum.STC_INPUT_DC_VOLTAGE;
			}

			return sensorTypeEnum == SensorInfoList[2].SensorType; //3 is the external sensor on the ML2
		}
		#endregion

		#endregion
	}
}
