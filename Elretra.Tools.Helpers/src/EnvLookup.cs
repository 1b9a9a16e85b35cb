using System.Collections.Generic;

namespace Elretra.Tools.Helpers
{
    public static class EnvLookup
    {
        /// <summary>
        /// Upper-case names of the environment variables whose values differ between 32- and
        /// 64-bit processes, so they are not handed from one to the other.
        /// </summary>
        public static readonly HashSet<string> Excluded6432Vars = new HashSet<string>
        {
            "PROCESSOR_ARCHITECTURE",
            "PROCESSOR_ARCHITEW6432",
            "PROGRAMFILES",
            "PROGRAMFILES(X86)",
            "PROGRAMW6432",
            "COMMONPROGRAMFILES",
            "COMMONPROGRAMFILES(X86)",
            "COMMONPROGRAMW6432"
        };
    }
}
