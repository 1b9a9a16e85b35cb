using System;
using System.Runtime.InteropServices;

namespace Elretra.Tools.NativeMethods
{
    public static class Kernel32
    {
        public enum HandleOptions : uint
        {
            DUPLICATE_SAME_ACCESS = 0x00000002
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, IntPtr hSourceHandle,
            IntPtr hTargetProcessHandle, out IntPtr lpTargetHandle, uint dwDesiredAccess,
            [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, uint dwOptions);
    }
}
