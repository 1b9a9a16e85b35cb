/*
 * Identifies a setup file by device type name and firmware version, and prints it as the name
 * followed by the version in parentheses.
 */
using System;
using System.Linq;

namespace DataNetBase.Production
{
	[Serializable]
	public class SetupFileID : IEquatable<SetupFileID>
	{
		public string DeviceTypeName { get; protected set; }
		public Version FirmwareVersion { get; protected set; }

		public SetupFileID(Version fwVersion, string deviceTypeName)
		{
			FirmwareVersion = fwVersion;
			DeviceTypeName = deviceTypeName;
		}

		public override string ToString()
		{
			return DeviceTypeName + " (" + FirmwareVersion.ToString() + ")";
		}

		public bool Equals(SetupFileID other)
		{
			// If this name contains 65535K, that marker is removed from it, and any 32K or 8K
			// markers are removed from the other name. For example, with equal versions,
			// DevX65535K matches DevX32K, but DevX32K does not match DevX65535K.
			if (DeviceTypeName.Contains("65535K"))
				return (this.FirmwareVersion == other.FirmwareVersion &&
					this.DeviceTypeName.Replace("65535K", "")
					==
					other.DeviceTypeName.Replace("32K", "").Replace("8K", ""));
			else
				return (this.DeviceTypeName == other.DeviceTypeName &&
					this.FirmwareVersion == other.FirmwareVersion);
		}
	}
}
