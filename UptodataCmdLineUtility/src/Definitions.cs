using System;

namespace UptodataCmdLineUtility
{
    /// <summary>
    /// The command line of the copy utility: "parameters-file" command.
    /// </summary>
    public static class Definitions
    {
        public enum CommandEnum
        {
            /// <summary>Copy now.</summary>
            Normal,
            /// <summary>Wait for the caller to exit, copy, then restart it.</summary>
            RestartWinDir
        }

        public static string GetArguments(string InfoFile, CommandEnum Command)
        {
            return "\"" + InfoFile + "\" " + Command;
        }

        public static bool ParseArguments(string[] Args, out string InfoFile, out CommandEnum Command)
        {
            InfoFile = Args.Length > 0 ? Args[0] : null;
            Command = CommandEnum.Normal;
            return InfoFile != null && (Args.Length < 2 || Enum.TryParse(Args[1], out Command));
        }
    }
}
