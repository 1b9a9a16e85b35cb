using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SandboxHeaderSpace;

namespace UptodataCmdLineUtility
{
    /// <summary>
    /// The copy utility: reads the parameters file, waits for the caller to exit when it restarts,
    /// copies each extracted folder to its destination and restarts the caller.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string InfoFile;
            Definitions.CommandEnum Command;
            if (!Definitions.ParseArguments(args, out InfoFile, out Command))
            {
                Console.Error.WriteLine("Usage: UptodataCmdLineUtility \"parameters-file\" [Normal|RestartWinDir]");
                return 1;
            }
            try
            {
                CopyMechanismParameters Params = CopyMechanismParameters.Load(InfoFile);
                if (Command == Definitions.CommandEnum.RestartWinDir)
                    WaitForExit(Params.ProcessId);

                foreach (KeyValuePair<DirectoryInfo, string> Item in Params.Directories)
                {
                    if (Item.Value != null)
                        CopyDirectory(Item.Key, new DirectoryInfo(Item.Value));
                }
                File.Delete(InfoFile);

                if (Command == Definitions.CommandEnum.RestartWinDir)
                    Process.Start(Params.ExecutablePath);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
        }

        static void WaitForExit(int ProcessId)
        {
            try
            {
                Process.GetProcessById(ProcessId).WaitForExit();
            }
            catch (ArgumentException)
            {
                // Already gone.
            }
        }

        static void CopyDirectory(DirectoryInfo Source, DirectoryInfo Destination)
        {
            Destination.Create();
            foreach (FileInfo Item in Source.GetFiles())
            {
                Item.CopyTo(Path.Combine(Destination.FullName, Item.Name), true);
                Console.WriteLine(Path.Combine(Destination.FullName, Item.Name));
            }
            foreach (DirectoryInfo Item in Source.GetDirectories())
                CopyDirectory(Item, new DirectoryInfo(Path.Combine(Destination.FullName, Item.Name)));
        }
    }
}
