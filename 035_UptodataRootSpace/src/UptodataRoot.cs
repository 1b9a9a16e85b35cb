/*
 * Coordinates a component-based software update over FTP. On the client side it loads the local
 * metafile, downloads the remote one into a temp file and compares the two to build
 * BaseComponentContainer, filters that by installed software versions, deletes files of removed
 * components, downloads each component's .cab into a per-instance temp folder, extracts them, and
 * hands the copy step to an external command-line utility, shutting the application down if the
 * update requires it. On the publishing side it uploads changed client files, then component cabs,
 * then the local metafile. Progress and status reach the UI through the delegate fields, and
 * swallowed exceptions accumulate in the static Exceptions list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using SandboxHeaderSpace;
using UptodataCmdLineUtility;
using UptodataHeaderSpace;

namespace UptodataRootSpace
{
    public class UptodataRoot : IDisposable
    {
        public UptodataFile LocalParsedMetafile;
        public UptodataFile RemoteParsedMetafile;

        /// <summary>
        /// Shared by all instances and, through FTP.Log, by FTP; entries are only added, never
        /// removed here.
        /// </summary>
        public static List<Exception> Exceptions = new List<Exception>();

        /// <summary>
        /// Used by SetTransferSize, UploadComponents and Dispose; DownloadMetafile and
        /// DownloadComponents take their own connection parameter, yet this field must still be set
        /// because DownloadMetafile calls SetTransferSize.
        /// </summary>
        public FTP FtpConnection;

        /// <summary>
        /// Filled by DownloadComponents with GUID to downloaded cab file and read by
        /// InstallComponents, so the download must run before the install.
        /// </summary>
        Dictionary<string, FileInfo> DownloadedComponents;

        public UptodataComponentContainer BaseComponentContainer;

        public string DefaultMetafileName
        {
            get { return UptodataHeader.MetafileName; }
        }

        public string DefaultMetafileFullPath
        {
            get { return Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + DefaultMetafileName; }
        }

        public string MetafileFullPath { get; set; }

        /// <summary>
        /// Path.GetTempFileName creates a new empty temp file and returns a different name on every
        /// read, so read it once and keep the result.
        /// </summary>
        public string TempMetafileFullPath
        {
            get { return Path.GetTempFileName(); }
        }

        public DirectoryInfo DownloadedComponentsTempRoot;
        public string DownloadedComponentsFolderStub { get; set; }
        public DirectoryInfo DownloadedComponentsFolder;

        public string RemoteMetafile { get; set; }
        public string RemoteMetafileFolder { get; set; }

        public string DefaultRemoteName { get { return "Settings.Uptodata"; } }
        public string DefaultRemoteFolder { get { return DefaultRemoteName + ".Folder"; } }

        public bool LocalMetafileMissing
        {
            get
            {
                // Any failure, including a null LocalParsedMetafile, counts as missing.
                try
                {
                    LocalMetafile.Refresh();
                    return !LocalMetafile.Exists;
                }
                catch (Exception ex)
                {
                    return true;
                }
            }
        }

        public FileInfo LocalMetafile
        {
            // Builds a fresh FileInfo from the parsed metafile's path on every access.
            get { return new FileInfo(this.LocalParsedMetafile.Path); }
        }

        public string RemoteFolder
        {
            get
            {
                // e.g. a local metafile named "Settings.Uptodata" gives
                // "Settings.Uptodata.Folder", the remote directory that receives component cabs
                // during upload.
                return this.LocalMetafile.Name + ".Folder";
            }
        }
        /// <summary>
        /// UI callbacks; the download, install and upload methods invoke them directly, so they
        /// must be assigned before those methods run.
        /// </summary>
        public HighlightComponentDelegate HighlightComponent;
        public RestoreProgressDelegate RestoreProgress;
        public ReportProgressDelegate ReportProgress;
        public SetStatusStripDelegate SetStatusStrip;
        public ExitDelegate Exit;
        public InvokeAppShutDownDelegate InvokeAppShutDown;

        public struct DelegateStruct
        {
            public ExitDelegate Exit;
            public RestoreProgressDelegate RestoreProgress;
            public ExcludeComponentDelegate ExcludeComponent;
            public HighlightComponentDelegate HighlightComponent;
            public SetStatusStripDelegate SetStatusStrip;
            public AddNodeDelegate AddNode;
            public ReportProgressDelegate ReportProgress;
            public InvokeAppShutDownDelegate InvokeAppShutDown;
        }


        static UptodataRoot()
        {
            // Routes exceptions caught inside FTP into the same Exceptions list.
            FTP.Log = Log;
        }

        public UptodataRoot()
        {            
            this.InitializeDownloadFolder();
        }


        private void InitializeDownloadFolder()
        {
            // Each instance gets its own folder under the system temp path, named by a generated
            // GUID; the trailing separator lets DownloadComponents append file names directly to
            // FullName.
            DownloadedComponentsTempRoot = new DirectoryInfo(Path.GetTempPath());
            DownloadedComponentsFolderStub = UptodataHeader.GenerateGUID();
            DownloadedComponentsFolder = new DirectoryInfo(DownloadedComponentsTempRoot + Path.DirectorySeparatorChar.ToString() + this.DownloadedComponentsFolderStub + Path.DirectorySeparatorChar);
            DownloadedComponentsFolder.Create();
        }

        public void LoadLocalMetafile(string Path)
        {
            // A null path falls back to MetafileFullPath.
            if (Path == null)
                Path = MetafileFullPath;

            if (new FileInfo(Path).Exists)
            {
                try
                {
                    // Any load or integrity failure is swallowed and falls through to Create,
                    // which puts a new metafile at the same path into LocalParsedMetafile; a null
                    // result from Load returns at once and leaves LocalParsedMetafile null.
                    LocalParsedMetafile = UptodataFile.Load(Path);
                    if (LocalParsedMetafile != null)
                        LocalParsedMetafile.CheckIntegrity();
                    return;
                }
                catch (Exception ex) { }
            }
            Create(UptodataHeader.MetafileName, Path);

        }

        /// <summary>
        /// Copies files and directories by calling a separate process.
        /// </summary>
        /// <param name="Dir">Root directory of changes</param>
        /// <param name="ShutDown">True if the application is shut down for the update</param>
        /// <returns>True if there is no error upon executing the copy mechanism</returns>
        private bool CopyDirectory(DirectoryInfo Dir, bool ShutDown)
        {
            Dictionary<DirectoryInfo, string> dirInfoDestList;
            CopyMechanismParameters copyMechanismParams;
            Process process;

            try
            {
                dirInfoDestList = new Dictionary<DirectoryInfo, string>();
                // Each immediate subdirectory maps to a destination that ParseDest derives from
                // its folder name.
                foreach (DirectoryInfo Item in Dir.GetDirectories())
                {
                    dirInfoDestList.Add(Item, UptodataHeader.ParseDest(Item.Name));
                }
                // The utility receives this process's id and executable path together with the
                // directory map.
                copyMechanismParams = new CopyMechanismParameters(Process.GetCurrentProcess().Id, Application.ExecutablePath, dirInfoDestList);

                // The parameters travel through a temp file whose path is kept in
                // UptodataHeader.TemporaryUptodataInfoFile and also passed as an argument.
                UptodataHeader.TemporaryUptodataInfoFile = Path.GetTempFileName();

                copyMechanismParams.Save(UptodataHeader.TemporaryUptodataInfoFile);
                // RestartWinDir is requested when the application shuts down for the update,
                // Normal otherwise; the process is not waited for, so a true result only means it
                // launched.
                process = new Process()
                {
                    StartInfo =
                        {
                            FileName = UptodataHeader.CmdUtilityFilePath,
                            Arguments = Definitions.GetArguments(UptodataHeader.TemporaryUptodataInfoFile, ShutDown ? Definitions.CommandEnum.RestartWinDir : Definitions.CommandEnum.Normal)
                        }
                };

                if (!process.Start())
                {
                    MessageBox.Show("Unexpected error occurred while updating software. Please refer to support with Error #7.");
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }

        }

        private bool CheckIntegrity()
        {
            return this.RemoteParsedMetafile.CheckIntegrity();
        }

        public bool DownloadMetafile(BackgroundWorker Worker, FTP FtpConnection, bool LoadNewProject)
        {
            try
            {
                // Reading TempMetafileFullPath creates a fresh temp file as the download target.
                FileInfo RemoteMeta = new FileInfo(TempMetafileFullPath);
                string RemoteLocation = UptodataHeader.RootApp;

                FtpConnection.GetFileListing();

                // FindFileSize connects if needed and looks up RemoteMetafile in the current
                // working directory; if the file is absent it throws, and the method returns
                // false.
                float metaSize = FtpConnection.FindFileSize(RemoteLocation, RemoteMetafile);
                // Resets the shared transfer counters so the FTP progress events measure against
                // the metafile size.
                SetTransferSize(metaSize);

                if (Worker != null)
                    Worker.ReportProgress(0, metaSize);

                if (FtpConnection.Download(RemoteLocation + RemoteMetafile, RemoteMeta))
                {
                    RemoteMeta.Refresh();
                    if (RemoteMeta.Exists)
                    {
                        this.RemoteParsedMetafile = UptodataFile.Load(RemoteMeta.FullName);
                        // With LoadNewProject the remote metafile replaces the local one;
                        // otherwise it is compared with the local metafile to build
                        // BaseComponentContainer, which ReportComponents relies on.
                        if (RemoteParsedMetafile.Valid)
                        {
                            if (LoadNewProject)
                                LocalParsedMetafile = RemoteParsedMetafile;
                            else
                                BaseComponentContainer = RemoteParsedMetafile.GetComponents(LocalParsedMetafile, null);
                        }
                        else
                            throw new Exception();
                    }
                }
                else
                    throw new Exception();
                // A failed download or an invalid metafile throws into the catch, which logs it
                // and returns false.
                return true;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
            finally
            {
                if (Worker != null)
                    Worker.ReportProgress(100);
            }
        }

        public void ReportComponents(out UptodataComponentContainer ComponentContainer, SoftwareDescription[] SoftwareIDs)
        {
            // A new container is created on every call; an empty BaseComponentContainer yields an
            // empty result.
            ComponentContainer = new UptodataComponentContainer();
            if (BaseComponentContainer.Count > 0)
            {
                // A lone client component is reported by itself if it applies to any given
                // version, and the method ends there; if it applies to none, the general loop
                // below still runs.
                if (BaseComponentContainer.ClientAlone)
                {
                    UptodataComponent Item = BaseComponentContainer.Client;
                    foreach (SoftwareDescription SoftwareID in SoftwareIDs)
                    {
                        if (Item.AppliesToVersion(SoftwareID))
                        {
                            ComponentContainer.Add(Item);
                            return;
                        }
                    }
                }

                // Each component is added at most once, on its first matching version, e.g. a
                // component that matches IDs B and C is added once, when B matches.
                foreach (UptodataComponent Item in BaseComponentContainer)
                {
                    foreach (SoftwareDescription SoftwareID in SoftwareIDs)
                    {
                        if (Item.AppliesToVersion(SoftwareID))
                        {
                            ComponentContainer.Add(Item);
                            break;
                        }
                    }
                }

            }
        }

        public void Create(string Name)
        {
            LocalParsedMetafile = UptodataFile.Create(Name);
        }
        public void Create(string InternalName, string FullPath)
        {
            LocalParsedMetafile = UptodataFile.Create(InternalName, FullPath);
        }
        /// <summary>
        /// Logs an exception to a exception registar, which can be retrieved later.
        /// </summary>
        /// <param name="ex"></param>
        private static void Log(Exception ex)
        {
            Exceptions.Add(ex);
        }

        public bool DownloadComponents(UptodataComponentContainer ComponentContainer, BackgroundWorker Worker, FTP FtpConnection, out UptodataComponentContainer UpdatedComponents)
        {
            //Contains all the required downloaded files.
            DownloadedComponents = new Dictionary<string, FileInfo>();

            // Runs first because it removes the GUIDs listed in RemoveComponents from the
            // container before sizes are summed and downloads start.
            UninstallComponents(ComponentContainer);

            ulong Size;
            const int ONE_KILOBYTE = 1024;
            string RemoteLocation = UptodataHeader.RootApp + RemoteMetafileFolder + "/";

            UpdatedComponents = new UptodataComponentContainer();

            try
            {
                UptodataComponentContainer ComponentsToBeDownloaded;
                if (ComponentContainer.ClientAlone)
                {
                    ComponentsToBeDownloaded = new UptodataComponentContainer();
                    UptodataComponent Client = ComponentContainer.Client;
                    ComponentsToBeDownloaded.Add(Client);

                    // The client's CompressedSize is used as is, while the container total is
                    // multiplied by 1024, e.g. 300 becomes 307200.
                    Size = Client.CompressedSize;
                }
                else
                {
                    Size = ComponentContainer.CompressedSize * ONE_KILOBYTE;

                    ComponentsToBeDownloaded = ComponentContainer;
                }

                // Starts the progress display at zero of Size.
                RestoreProgress(0, Size);

                string path = RemoteLocation;
                FtpConnection.ChangeDir(path);
                foreach (UptodataComponent Item in ComponentsToBeDownloaded)
                {
                    try
                    {
                        HighlightComponent(Item.GUID, ComponentStatusEnum.Download, Item.IsSilentInstall);
                        // DownloadedComponentsFolder.FullName ends with a separator, so the file
                        // sits directly inside the folder, named GUID.cab.
                        FileInfo temp = new FileInfo(DownloadedComponentsFolder.FullName + Item.GUID + ".cab");
                        // A leftover cab is deleted first; FileInfo.Delete does not throw for a
                        // missing file, and if the file survives, the exception marks this
                        // component as an error.
                        temp.Delete();
                        temp.Refresh();
                        if (temp.Exists)
                            throw new Exception();
                        // A false result leaves the component out of DownloadedComponents and
                        // UpdatedComponents without an error highlight.
                        if (FtpConnection.Download(Item.GUID + ".cab", temp))
                        {
                            DownloadedComponents.Add(Item.GUID, temp);
                            UpdatedComponents.Add(Item);
                            HighlightComponent(Item.GUID, ComponentStatusEnum.OK, Item.IsSilentInstall);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are handled per component, so the loop continues and the method
                        // still returns true; callers learn which downloads succeeded from
                        // UpdatedComponents.
                        Log(ex);
                        HighlightComponent(Item.GUID, ComponentStatusEnum.Error, Item.IsSilentInstall);
                    }
                }
                return true;
            }

            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        private void UninstallComponents(UptodataComponentContainer ComponentContainer)
        {
            // For each GUID marked for removal, the component is dropped from the container and,
            // if the local metafile lists it, each of its files is deleted at the location
            // GetCurrentPath resolves; unresolved paths are skipped and deletion errors are
            // ignored.
            foreach (string Guid in ComponentContainer.RemoveComponents)
            {
                ComponentContainer.Remove(Guid);
                if (LocalParsedMetafile.Contains(Guid))
                {
                    foreach (FileItem FileItem in LocalParsedMetafile.ComponentContainer[Guid].FileItems)
                    {
                        try
                        {

                            string path = UptodataHeader.GetCurrentPath(FileItem.RootDestination, FileItem.RelativePath);
                            if (path != null)
                            {
                                FileInfo fItem = new FileInfo(path);
                                if (fItem.Exists)
                                    fItem.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        public bool InstallComponents(UptodataComponentContainer ComponentContainer, BackgroundWorker Worker)
        {
            try
            {
                // Extraction works on the cabs recorded by DownloadComponents and measures
                // progress against the container's uncompressed size.
                Compression Compress = new Compression(Worker, DownloadedComponents, ComponentContainer.UncompressedSize);
                Compress.HighlightComponent = this.HighlightComponent;
                Compress.SetStatusStrip = this.SetStatusStrip;
                Compress.Extract();

                //Copy the directory via a separate tool.

                if ((ComponentContainer.ShutDown && InvokeAppShutDown()) || !ComponentContainer.ShutDown)
                {
                    // Reached when no shutdown is needed or InvokeAppShutDown agreed; the copy
                    // utility is launched and, for a shutdown update, Exit follows a successful
                    // launch. A declined shutdown or a failed launch returns false.
                    if (CopyDirectory(DownloadedComponentsFolder, ComponentContainer.ShutDown))
                    {
                        //Now exit application
                        if (ComponentContainer.ShutDown)
                            Exit();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        private void StoreComponents()
        {
        }

        public void UpdateComponents(UptodataComponentContainer Components)
        {
            // Records the given components in the local metafile.
            this.LocalParsedMetafile.Update(Components);
        }

        /// <summary>
        /// Uploads software components to remote host.
        /// </summary>
        /// <param name="DestinationPath">The remote destination path.</param>
        /// <param name="ComponentContainer">The component container.</param>
        /// <param name="UpdatedComponents">The updated components.</param>
        public void UploadComponents(BackgroundWorker Worker, string DestinationPath, string SourcePath, UptodataComponentContainer ComponentContainer, UptodataComponentContainer UpdatedComponents)
        {
            // e.g. "apps/tool" becomes "/apps/tool", so the paths built from it below are
            // absolute.
            if (!DestinationPath.StartsWith("/"))
                DestinationPath = "/" + DestinationPath;
            // A null UpdatedComponents means every component counts as updated.
            if (UpdatedComponents == null)
                UpdatedComponents = ComponentContainer;
            SetStatusStrip("Preparing to upload...");
            try
            {

                // Trailing slashes are trimmed before joining, e.g. "/apps/" gives
                // "/apps/Settings.Uptodata.Folder".
                string RemoteMetafileFolderPath = DestinationPath.TrimEnd('/') + "/" + RemoteFolder;
                string path = DestinationPath;
                FtpConnection.ChangeDir(path);
                float TotalAlteredDataUploaded = 0;

                path = RemoteMetafileFolderPath;
                // MakeDir also enters the folder, even when creating it fails.
                FtpConnection.MakeDir(path);
                foreach (UptodataComponent item in ComponentContainer)
                {
                    if (item.Changed)
                    {
                        if (!item.IsRemove && item.IsChecked && UpdatedComponents != null && UpdatedComponents.Contains(item.GUID))
                        {
                            // Sums the compressed sizes of components that will be uploaded; the
                            // total is multiplied by 1024 for the progress range below.
                            TotalAlteredDataUploaded += item.CompressedSize;
                        }
                        if (item.UptodataClient)
                        {
                            RestoreProgress(0, item.UncompressedSize * 1024);
                            // The Client directory is deleted and recreated; MakeDir enters it so
                            // the client files land inside, which leaves the working directory
                            // there.
                            FtpConnection.DeleteDir("Client");
                            FtpConnection.MakeDir("Client");
                            this.UploadDefaultClientFiles(item.FileItems);
                        }
                    }
                }
                // Returns to the absolute metafile folder path, because the client upload can
                // leave the working directory inside Client.
                FtpConnection.ChangeDir(path);

                RestoreProgress(0, TotalAlteredDataUploaded * 1024);

                string componentPath;
                foreach (UptodataComponent item in ComponentContainer)
                {
                    // Cabs are read from the local CabFolder and uploaded into the remote metafile
                    // folder; a missing cab is skipped without error.
                    if (item.FileHasChanged && !item.IsRemove && item.IsChecked && UpdatedComponents != null && UpdatedComponents.Contains(item.GUID))
                    {
                        componentPath = UptodataHeader.CabFolder + Path.DirectorySeparatorChar + item.GUID + ".cab";
                        FileInfo file = new FileInfo(componentPath);
                        if (file.Exists)
                            FtpConnection.Upload(".", file);
                        else
                            continue;
                    }
                }

                path = DestinationPath;
                FtpConnection.ChangeDir(path);
                // The manifest goes up last, after the cabs; a missing local metafile aborts here,
                // and any exception in this method is shown in a message box rather than logged.
                if (!this.LocalMetafile.Exists)
                {
                    throw new Exception(this.LocalMetafile.FullName + " was not found.\nAborting upload.");                    
                }
                RestoreProgress(0, LocalMetafile.Length);
                SetStatusStrip("Finalizing and uploading manifest...");
                FtpConnection.Upload(".", this.LocalMetafile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void UploadDefaultClientFiles(FileItem FileItems)
        {
            try
            {
                FileInfo file;
                // Walks the file tree recursively: files that exist locally are uploaded to the
                // working directory, and directories are created, entered, filled and left with
                // "..", so after each subtree the working directory is back where it started.
                foreach (FileItem item in FileItems)
                {
                    if (item.IsFile)
                    {
                        file = new FileInfo(item.FullName);
                        if (file.Exists)
                            FtpConnection.Upload(".", file);
                    }
                    else
                    {
                        FtpConnection.MakeDir(item.Name);
                        this.UploadDefaultClientFiles(item);
                        FtpConnection.ChangeDir("..");
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void SetTransferSize(double TotalSize)
        {
            // Resetting Transfered makes the FTP event percentages start from zero for the next
            // transfer.
            this.FtpConnection.TotalSize = TotalSize;
            this.FtpConnection.Transfered = 0;
        }

        public void Dispose()
        {
            this.FtpConnection.Dispose();
        }
    }
}
