using System;
using System.Collections.Generic;
using System.IO;

namespace UptodataHeaderSpace
{
    /// <summary>
    /// Names, folders and destinations shared by the updater engine, the publisher and the copy utility.
    /// </summary>
    public static class UptodataHeader
    {
        /// <summary>
        /// Folder of the running program.
        /// </summary>
        public static string ApplicationFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Default file name of the metafile.
        /// </summary>
        public static string MetafileName = "Settings.Uptodata";

        /// <summary>
        /// Remote root folder of the application on the FTP server (ends with "/").
        /// </summary>
        public static string RootApp = "/";

        /// <summary>
        /// Local folder of the component packages (GUID.cab) on the publisher's side.
        /// </summary>
        public static string CabFolder = Path.Combine(ApplicationFolder, "Cabs");

        /// <summary>
        /// The command-line copy utility.
        /// </summary>
        public static string CmdUtilityFilePath = Path.Combine(ApplicationFolder, "UptodataCmdLineUtility.exe");

        /// <summary>
        /// The parameters file handed to the copy utility.
        /// </summary>
        public static string TemporaryUptodataInfoFile { get; set; }

        /// <summary>
        /// Root destinations: the name of a top folder in a component package and the local folder it is copied to.
        /// </summary>
        public static Dictionary<string, string> Destinations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Application", ApplicationFolder },
            { "CommonData", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) }
        };

        public static string GenerateGUID()
        {
            return Guid.NewGuid().ToString().ToUpperInvariant();
        }

        /// <summary>
        /// Returns the local folder of a root destination, or null when the name is unknown.
        /// </summary>
        public static string ParseDest(string FolderName)
        {
            string Dest;
            return Destinations.TryGetValue(FolderName, out Dest) ? Dest : null;
        }

        /// <summary>
        /// Returns where a file of a component stands locally, or null when its root destination is unknown.
        /// </summary>
        public static string GetCurrentPath(string RootDestination, string RelativePath)
        {
            string Root = ParseDest(RootDestination ?? "");
            if (Root == null)
                return null;
            return Path.Combine(Root, RelativePath ?? "");
        }
    }

    /// <summary>
    /// An FTP account of the update server.
    /// </summary>
    public class Account
    {
        public string Host { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A software (and version) a component applies to.
    /// </summary>
    public class SoftwareDescription
    {
        public string Name { get; set; }
        public string Version { get; set; }

        public SoftwareDescription(string Name, string Version)
        {
            this.Name = Name;
            this.Version = Version;
        }
    }
}
