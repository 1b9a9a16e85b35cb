using System.Collections.Generic;
using System.IO;

namespace SandboxHeaderSpace
{
    /// <summary>
    /// What the copy utility is to do: the process to wait for, the program to restart, and each extracted
    /// folder with its destination. Stored as text: the process id, the program, then "folder TAB destination" lines.
    /// </summary>
    public class CopyMechanismParameters
    {
        public int ProcessId { get; private set; }
        public string ExecutablePath { get; private set; }
        public Dictionary<DirectoryInfo, string> Directories { get; private set; }

        public CopyMechanismParameters(int ProcessId, string ExecutablePath, Dictionary<DirectoryInfo, string> Directories)
        {
            this.ProcessId = ProcessId;
            this.ExecutablePath = ExecutablePath;
            this.Directories = Directories;
        }

        public void Save(string Path)
        {
            List<string> Lines = new List<string>() { ProcessId.ToString(), ExecutablePath };
            foreach (KeyValuePair<DirectoryInfo, string> Item in Directories)
                Lines.Add(Item.Key.FullName + "\t" + Item.Value);
            File.WriteAllLines(Path, Lines);
        }

        public static CopyMechanismParameters Load(string Path)
        {
            string[] Lines = File.ReadAllLines(Path);
            Dictionary<DirectoryInfo, string> Directories = new Dictionary<DirectoryInfo, string>();
            for (int i = 2; i < Lines.Length; i++)
            {
                string[] Parts = Lines[i].Split('\t');
                Directories.Add(new DirectoryInfo(Parts[0]), Parts[1].Length == 0 ? null : Parts[1]);
            }
            return new CopyMechanismParameters(int.Parse(Lines[0]), Lines[1], Directories);
        }
    }
}
