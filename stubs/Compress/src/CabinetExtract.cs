// Stand-in for the third-party CAB extraction wrappers (Compress32.Extract, Compress64.Extract): only the members
// the updater engine calls. Extracts with the cabextract program (Debian package cabextract) instead of the
// Windows cabinet DLL.
using System;
using System.Diagnostics;
using System.IO;

namespace Compress
{
    public class CabinetExtract
    {
        public class kCabinetFileInfo
        {
            /// <summary>Path of the file inside the cabinet.</summary>
            public string s_File;
            public int s32_Size;
        }

        /// <summary>Called before each file is copied out of the cabinet; false skips the file.</summary>
        public delegate bool delBeforeCopyFile(kCabinetFileInfo k_Info);

        public event delBeforeCopyFile evBeforeCopyFile;

        /// <summary>
        /// Extracts the files of a cabinet below destDir, keeping their folders.
        /// </summary>
        public void ExtractFile(string cabPath, string destDir)
        {
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                Run("-q -d \"" + temp + "\" \"" + cabPath + "\"");
                foreach (string file in Directory.GetFiles(temp, "*", SearchOption.AllDirectories))
                {
                    string name = file.Substring(temp.Length + 1);
                    kCabinetFileInfo info = new kCabinetFileInfo() { s_File = name, s32_Size = (int)new FileInfo(file).Length };
                    if (evBeforeCopyFile != null && !evBeforeCopyFile(info))
                        continue;
                    string target = Path.Combine(destDir, name);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
            finally
            {
                if (Directory.Exists(temp))
                    Directory.Delete(temp, true);
            }
        }

        static void Run(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("cabextract", arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException("cabextract failed: " + error);
            }
        }
    }
}

namespace Compress32
{
    public class Extract : Compress.CabinetExtract { }
}

namespace Compress64
{
    public class Extract : Compress.CabinetExtract { }
}
