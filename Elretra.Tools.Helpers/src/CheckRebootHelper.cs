using System;
using Microsoft.Win32;

namespace Elretra.Tools.Helpers
{
    [Flags]
    public enum RebootPendingReasons
    {
        None = 0,
        ComponentBasedServicing = 0x0001,
        WindowsUpdate = 0x0002,
        PendingFileRename = 0x0004,
        ComputerRename = 0x0008
    }

    public static class CheckRebootHelper
    {
        /// <summary>
        /// Reads the registry marks that Windows leaves while a restart is pending; a system
        /// without them gives None.
        /// </summary>
        public static RebootPendingReasons GetRebootPendingReasons(LlTraceSource ts)
        {
            RebootPendingReasons reasons = RebootPendingReasons.None;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    if (KeyExists(hklm, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Component Based Servicing\\RebootPending"))
                        reasons |= RebootPendingReasons.ComponentBasedServicing;
                    if (KeyExists(hklm, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update\\RebootRequired"))
                        reasons |= RebootPendingReasons.WindowsUpdate;
                    using (RegistryKey key = hklm.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager", false))
                    {
                        if (key?.GetValue("PendingFileRenameOperations") != null)
                            reasons |= RebootPendingReasons.PendingFileRename;
                    }
                    string active = ReadString(hklm, "SYSTEM\\CurrentControlSet\\Control\\ComputerName\\ActiveComputerName", "ComputerName");
                    string pending = ReadString(hklm, "SYSTEM\\CurrentControlSet\\Control\\ComputerName\\ComputerName", "ComputerName");
                    if (active != null && pending != null && active != pending)
                        reasons |= RebootPendingReasons.ComputerRename;
                }
            }
            catch (Exception e)
            {
                ts?.TraceException(e, "GetRebootPendingReasons");
            }
            ts?.TraceVerbose("Reboot pending reasons: " + reasons);
            return reasons;
        }

        private static bool KeyExists(RegistryKey root, string name)
        {
            using (RegistryKey key = root.OpenSubKey(name, false))
            {
                return key != null;
            }
        }

        private static string ReadString(RegistryKey root, string name, string value)
        {
            using (RegistryKey key = root.OpenSubKey(name, false))
            {
                return key?.GetValue(value) as string;
            }
        }
    }
}
