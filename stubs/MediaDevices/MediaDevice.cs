// Stand-in for the MediaDevices library (a wrapper of the Windows Portable Devices COM API, which
// Linux/Mono lacks). It serves a local folder as the one connected phone: the folder named by the
// environment variable MEDIADEVICE_FOLDER; no variable (or no such folder) means no device. Each
// subfolder of it is a storage. Device paths use "\" as on the phone and are mapped into that folder.
// Only the members getmobile (024) calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaDevices
{
    public class MediaDevice
    {
        public const string FolderVariable = "MEDIADEVICE_FOLDER";

        private readonly string root;
        private bool connected;

        private MediaDevice(string root)
        {
            this.root = Path.GetFullPath(root);
        }

        public string Description => "Folder device " + root;

        public static IEnumerable<MediaDevice> GetDevices()
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new MediaDevice[0];
            }
            return new[] { new MediaDevice(folder) };
        }

        public void Connect()
        {
            if (!Directory.Exists(root))
            {
                throw new IOException("Device not found: " + root);
            }
            connected = true;
        }

        public void Disconnect()
        {
            connected = false;
        }

        /// <summary>Full device paths ("\storage\folder") of the folders in a device folder.</summary>
        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(ToLocal(path)).Select(ToDevice).OrderBy(x => x, StringComparer.Ordinal).ToArray();
        }

        public MediaDirectoryInfo GetDirectoryInfo(string path)
        {
            return new MediaDirectoryInfo(this, ToLocal(path));
        }

        public void DownloadFile(string source, Stream stream)
        {
            using (var input = File.OpenRead(ToLocal(source)))
            {
                input.CopyTo(stream);
            }
        }

        public void DeleteFile(string path)
        {
            string local = ToLocal(path);
            if (!File.Exists(local))
            {
                throw new FileNotFoundException("No such file on device", path);
            }
            File.Delete(local);
        }

        /// <summary>
        /// Renames a file or folder in place. newName is a name; given as a device path (as a
        /// "\" path passed through Path on Mono comes back whole), its last part is the name.
        /// </summary>
        public void Rename(string path, string newName)
        {
            string local = ToLocal(path);
            string target = Path.Combine(Path.GetDirectoryName(local), newName.Split('\\').Last());
            if (File.Exists(local))
            {
                File.Move(local, target);
            }
            else
            {
                Directory.Move(local, target);
            }
        }

        internal string ToLocal(string devicePath)
        {
            if (!connected)
            {
                throw new InvalidOperationException("Device not connected");
            }
            return devicePath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Aggregate(root, Path.Combine);
        }

        internal string ToDevice(string localPath)
        {
            return "\\" + localPath.Substring(root.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
        }
    }

    public class MediaDirectoryInfo
    {
        private readonly MediaDevice device;
        private readonly string local;

        internal MediaDirectoryInfo(MediaDevice device, string local)
        {
            this.device = device;
            this.local = local;
        }

        public IEnumerable<MediaFileInfo> EnumerateFiles(string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(local, searchPattern, searchOption)
                .Select(x => new MediaFileInfo(Path.GetFileName(x), device.ToDevice(x)));
        }
    }

    public class MediaFileInfo
    {
        internal MediaFileInfo(string name, string fullName)
        {
            Name = name;
            FullName = fullName;
        }

        public string Name { get; }

        public string FullName { get; }
    }
}
