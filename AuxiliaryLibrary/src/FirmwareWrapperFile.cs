namespace AuxiliaryLibrary
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;

	public enum FirmwareStatus
	{
		NextPacketAvailable,
		EndOfFile,
		Error
	}

	/// <summary>The firmware image of one device type.</summary>
	[Serializable]
	public class DeviceFirmwareInformation
	{
		public DeviceFirmwareInformation(float FirmwareVersion, int FirmwareFirstMemoryAddress, byte[] FirmwareByteArray)
		{
			this.FirmwareVersion = FirmwareVersion;
			this.FirmwareFirstMemoryAddress = FirmwareFirstMemoryAddress;
			this.FirmwareByteArray = FirmwareByteArray;
		}

		public float FirmwareVersion { get; private set; }

		public int FirmwareFirstMemoryAddress { get; private set; }

		public byte[] FirmwareByteArray { get; private set; }
	}

	/// <summary>The firmware images of a wrapper file, by device name.</summary>
	[Serializable]
	public class DeviceFirmwareList : Dictionary<string, DeviceFirmwareInformation>
	{
		public DeviceFirmwareList()
		{
		}

		protected DeviceFirmwareList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}

		/// <summary>Returns the image of the device, or null when the file has none.</summary>
		public new DeviceFirmwareInformation this[string DeviceName]
		{
			get
			{
				DeviceFirmwareInformation info;
				return DeviceName != null && TryGetValue(DeviceName, out info) ? info : null;
			}
		}

		/// <summary>True when the file holds an image for every name.</summary>
		public bool ContainsList(string[] DeviceNames)
		{
			return DeviceNames.All(ContainsKey);
		}
	}

	/// <summary>
	/// Container of device firmware images. A text file, one image a line:
	/// <c>device name;version;first memory address (hex);image (hex)</c>. The line of the device
	/// named "Stack" holds the radio stack image. Empty lines and lines starting with # are skipped.
	/// </summary>
	[Serializable]
	public class FirmwareWrapperFile
	{
		public const string StackName = "Stack";

		public FirmwareWrapperFile()
		{
			DeviceFirmwareList = new DeviceFirmwareList();
		}

		public DeviceFirmwareList DeviceFirmwareList { get; private set; }

		public byte[] StackByteArray
		{
			get
			{
				DeviceFirmwareInformation stack = DeviceFirmwareList[StackName];
				return stack == null ? null : stack.FirmwareByteArray;
			}
		}

		/// <summary>Reads a wrapper file; null when it is missing or malformed.</summary>
		public static FirmwareWrapperFile LoadFirmwareWrapperFile(string FilePath)
		{
			try
			{
				if (!File.Exists(FilePath))
					return null;
				FirmwareWrapperFile wrapper = new FirmwareWrapperFile();
				foreach (string rawLine in File.ReadAllLines(FilePath))
				{
					string line = rawLine.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
						continue;
					string[] fields = line.Split(';');
					if (fields.Length != 4)
						return null;
					float version = fields[1].Length == 0 ? 0f : float.Parse(fields[1], CultureInfo.InvariantCulture);
					int address = fields[2].Length == 0 ? 0 : int.Parse(fields[2].Replace("0x", ""), NumberStyles.HexNumber);
					byte[] image = Tools.Transformation.HexStringToByteArray(fields[3]);
					wrapper.DeviceFirmwareList.Remove(fields[0]);
					wrapper.DeviceFirmwareList.Add(fields[0], new DeviceFirmwareInformation(version, address, image));
				}
				return wrapper;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
