using System;
using System.IO;
using Microsoft.Win32;

namespace Elretra.Tools.Helpers
{
    public static class MachineAge
    {
        /// <summary>
        /// When the operating system was installed: Windows keeps it as InstallDate (seconds since
        /// 1970, UTC); elsewhere the creation time of the system drive's root stands for it.
        /// </summary>
        public static DateTime GetMyCreationTime()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", false))
            {
                if (key?.GetValue("InstallDate") is int seconds)
                {
                    return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((uint)seconds);
                }
            }
            return Directory.GetCreationTimeUtc(Path.GetPathRoot(typeof(object).Assembly.Location));
        }
    }
}
