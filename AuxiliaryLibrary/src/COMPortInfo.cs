namespace AuxiliaryLibrary
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.IO.Ports;

	/// <summary>
	/// A serial port of this machine. The ports come from the operating system; the setting
	/// AdditionalCOMPorts (application setting or environment variable, paths separated by ';')
	/// adds device paths that the system does not list, such as a pseudo terminal.
	/// </summary>
	public class COMPortInfo
	{
		public const string AdditionalPortsSetting = "AdditionalCOMPorts";

		public COMPortInfo(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}

		public static List<COMPortInfo> GetCOMPortsInfo()
		{
			List<COMPortInfo> ports = new List<COMPortInfo>();
			try
			{
				foreach (string name in SerialPort.GetPortNames())
					Add(ports, name);
			}
			catch (Exception)
			{
			}
			foreach (string name in AdditionalPorts())
				Add(ports, name);
			return ports;
		}

		private static void Add(List<COMPortInfo> ports, string name)
		{
			if (name.Length > 0 && !ports.Exists(port => port.Name == name))
				ports.Add(new COMPortInfo(name));
		}

		private static IEnumerable<string> AdditionalPorts()
		{
			string setting = null;
			try
			{
				setting = ConfigurationManager.AppSettings[AdditionalPortsSetting];
			}
			catch (Exception)
			{
			}
			if (string.IsNullOrEmpty(setting))
				setting = Environment.GetEnvironmentVariable(AdditionalPortsSetting);
			if (string.IsNullOrEmpty(setting))
				return new string[0];
			return Array.ConvertAll(setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), s => s.Trim());
		}
	}
}
