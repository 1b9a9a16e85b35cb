namespace SysInfo
{
	using System;
	using SoftwareSpace;

	/// <summary>The product catalogue: the suites and the licensed modules each is made of.</summary>
	public static class OEMInfo
	{
		public enum Products : byte
		{
			DataNetDataReadout = 1,
			DataNet = 2,
			DaqLink = 3,
			CoolTrak = 4,
			CFR = 5,
			/// <summary>The audit-trail module under the name the CFR part uses.</summary>
			ProductCFR = CFR,
			CylaRio = 6,
			MicroLite = 7,
			MicroLiteUSB = 8,
			PicoLite = 9,
			BluLite = 10,
			ProductDankePAS = 11
		}

		/// <summary>Trial period of every module.</summary>
		public static readonly TimeSpan TrialPeriod = TimeSpan.FromDays(30);

		public static readonly OEM melvetia = new OEM("melvetia");

		public static readonly SoftwareSuite melvetiaDataSuiteSuite = new SoftwareSuite(melvetia, new Product("DataSuite", "DataSuite"),
			new Software((byte)Products.DataNetDataReadout, "DataSuite", "DataSuite", TrialPeriod) { FirmwareFileName = "Firmware.fwr" },
			new Software((byte)Products.DataNet, "DataNet", "DataNet", TrialPeriod) { RequiresElevatedPermissions = true },
			new Software((byte)Products.DaqLink, "DaqLink", "DaqLink", TrialPeriod) { RequiresElevatedPermissions = true },
			new Software((byte)Products.CoolTrak, "CoolTrak", "CoolTrak", TrialPeriod),
			new Software((byte)Products.CFR, "CFR", "CFR audit trail", TrialPeriod),
			new Software((byte)Products.CylaRio, "MicroLab", "MicroLab", TrialPeriod) { FirmwareFileName = "MicroLab.fwr" },
			new Software((byte)Products.MicroLite, "MicroLite", "MicroLite", TrialPeriod),
			new Software((byte)Products.MicroLiteUSB, "MicroLiteUSB", "MicroLite USB", TrialPeriod),
			new Software((byte)Products.PicoLite, "PicoLite", "PicoLite", TrialPeriod),
			new Software((byte)Products.BluLite, "BluLite", "BluLite", TrialPeriod));

		public static readonly SoftwareSuite melvetiaDatPassSuite = new SoftwareSuite(melvetia, new Product("DatPass", "DatPass"),
			new Software((byte)Products.ProductDankePAS, "DatPass", "DatPass user administration", TrialPeriod));
	}
}
