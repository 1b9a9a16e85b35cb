/*
 * Data object returned by IPcmoverLoad.GetMachineInfo, carrying the Windows version, a DateTime
 * named Age and the reboot-pending reasons.
 */
using Elretra.Tools.Helpers;
using System;

namespace Elretra.Pcmover.LoadContracts
{
	public class PcmoverMachineInfo
	{
		public Version WindowsVersion { get; set; }

		public DateTime Age { get; set; }

		public RebootPendingReasons RebootPending { get; set; }
	}
}
