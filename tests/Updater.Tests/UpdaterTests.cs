using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UptodataHeaderSpace;
using UptodataRootSpace;
using Xunit;

namespace Updater.Tests
{
    public class UpdaterTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));
        readonly List<UptodataRoot> roots = new List<UptodataRoot>();

        public UpdaterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
            foreach (UptodataRoot root in roots)
                root.DownloadedComponentsFolder.Delete(true);
        }

        static UptodataComponent Component(string guid, int revision, string file = null)
        {
            UptodataComponent c = new UptodataComponent() { GUID = guid, Revision = revision, CompressedSize = 1, UncompressedSize = 1, Changed = true, FileHasChanged = true };
            if (file != null)
                c.FileItems.Add(new FileItem() { IsFile = true, Name = file, RootDestination = "Application", RelativePath = file });
            return c;
        }

        UptodataRoot Root(string metafile)
        {
            UptodataRoot root = new UptodataRoot() { RemoteMetafile = "Settings.Uptodata", RemoteMetafileFolder = "Settings.Uptodata.Folder" };
            root.LoadLocalMetafile(metafile);
            root.HighlightComponent = (name, state, silent) => { };
            root.RestoreProgress = (value, size) => { };
            root.SetStatusStrip = text => { };
            roots.Add(root);
            return root;
        }

        [Fact]
        public void MetafileSurvivesSaveAndLoad()
        {
            string path = Path.Combine(dir, "Settings.Uptodata");
            UptodataRoot root = Root(path);
            Assert.True(File.Exists(path));
            UptodataComponent c = Component("A", 3, "tool.txt");
            c.Software.Add(new SoftwareDescription("DataSuite", "2"));
            c.IsRemove = true;
            root.LocalParsedMetafile.ComponentContainer.Add(c);
            root.LocalParsedMetafile.Save();

            UptodataFile loaded = Root(path).LocalParsedMetafile;
            Assert.True(loaded.Valid);
            UptodataComponent back = loaded.ComponentContainer["A"];
            Assert.Equal(3, back.Revision);
            Assert.True(back.IsRemove);
            Assert.Equal("tool.txt", back.FileItems.Single().RelativePath);
            Assert.True(back.AppliesToVersion(new SoftwareDescription("DataSuite", "2")));
            Assert.False(back.AppliesToVersion(new SoftwareDescription("DataSuite", "1")));

            File.WriteAllText(path, "<Uptodata Name=\"x\"><Component Revision=\"1\"/></Uptodata>");
            Assert.False(UptodataFile.Load(path).Valid);
            File.WriteAllText(path, "<Other Name=\"x\"/>");
            Assert.False(UptodataFile.Load(path).Valid);
        }

        [Fact]
        public void ComparisonReportsExactlyTheChangedComponents()
        {
            UptodataHeader.Destinations["Application"] = dir;
            File.WriteAllText(Path.Combine(dir, "installed.txt"), "");
            UptodataRoot root = Root(Path.Combine(dir, "local"));
            foreach (UptodataComponent c in new[] { Component("same", 1), Component("newer", 1), Component("withdrawn", 1, "installed.txt"), Component("uninstalled", 1, "missing.txt") })
                root.LocalParsedMetafile.ComponentContainer.Add(c);
            UptodataFile remote = UptodataFile.Create("remote", Path.Combine(dir, "remote"));
            UptodataComponent other = Component("other", 1);
            other.Software.Add(new SoftwareDescription("Other", null));
            UptodataComponent withdrawn = Component("withdrawn", 1), uninstalled = Component("uninstalled", 1), gone = Component("gone", 1);
            withdrawn.IsRemove = uninstalled.IsRemove = gone.IsRemove = true;
            foreach (UptodataComponent c in new[] { Component("same", 1), Component("newer", 2), Component("added", 1), withdrawn, uninstalled, gone, other })
                remote.ComponentContainer.Add(c);

            root.BaseComponentContainer = remote.GetComponents(root.LocalParsedMetafile, null);
            UptodataComponentContainer report;
            root.ReportComponents(out report, new[] { new SoftwareDescription("DataSuite", "1") });
            Assert.Equal(new[] { "newer", "added", "withdrawn" }, report.Select(c => c.GUID));

            UptodataComponent client = Component("client", 1);
            client.UptodataClient = true;
            remote.ComponentContainer.Add(client);
            root.BaseComponentContainer = remote.GetComponents(root.LocalParsedMetafile, null);
            root.ReportComponents(out report, new[] { new SoftwareDescription("DataSuite", "1") });
            Assert.Equal("client", report.Single().GUID);
            Assert.True(report.ShutDown);
        }

        [Fact]
        public void PublishedComponentIsDownloadedAndInstalled()
        {
            string ftpRoot = Directory.CreateDirectory(Path.Combine(dir, "ftp")).FullName;
            string publisher = Directory.CreateDirectory(Path.Combine(dir, "publisher")).FullName;
            string client = Directory.CreateDirectory(Path.Combine(dir, "client")).FullName;
            int port = FreePort();
            using (Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d \"" + ftpRoot + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                try
                {
                    server.BeginErrorReadLine();
                    WaitForPort(port);
                    Account account = new Account() { Host = "127.0.0.1:" + port, Username = "anonymous", Password = "test" };

                    // Publisher: package the component, list it in the metafile, upload both.
                    UptodataHeader.CabFolder = Directory.CreateDirectory(Path.Combine(publisher, "Cabs")).FullName;
                    Directory.CreateDirectory(Path.Combine(publisher, "Application"));
                    File.WriteAllText(Path.Combine(publisher, "Application", "tool.txt"), "version 2");
                    Run("gcab", "-c \"" + Path.Combine(UptodataHeader.CabFolder, "C1.cab") + "\" Application/tool.txt", publisher);
                    UptodataRoot publish = Root(Path.Combine(publisher, "Settings.Uptodata"));
                    publish.LocalParsedMetafile.ComponentContainer.Add(Component("C1", 2, "tool.txt"));
                    publish.LocalParsedMetafile.Save();
                    publish.FtpConnection = Connect(account);
                    publish.UploadComponents(null, "/", null, publish.LocalParsedMetafile.ComponentContainer, null);
                    Assert.True(File.Exists(Path.Combine(ftpRoot, "Settings.Uptodata")));
                    Assert.True(File.Exists(Path.Combine(ftpRoot, "Settings.Uptodata.Folder", "C1.cab")));

                    // The updater's own client files keep their folders on the server.
                    UptodataComponent updaterClient = Component("CL", 1);
                    updaterClient.UptodataClient = true;
                    FileItem lib = new FileItem() { Name = "lib" };
                    lib.Add(new FileItem() { IsFile = true, Name = "tool.txt", FullName = Path.Combine(publisher, "Application", "tool.txt") });
                    updaterClient.FileItems.Add(lib);
                    updaterClient.FileItems.Add(new FileItem() { IsFile = true, Name = "Settings.Uptodata", FullName = Path.Combine(publisher, "Settings.Uptodata") });
                    UptodataComponentContainer clientOnly = new UptodataComponentContainer();
                    clientOnly.Add(updaterClient);
                    publish.UploadComponents(null, "/", null, clientOnly, null);
                    Assert.True(File.Exists(Path.Combine(ftpRoot, "Settings.Uptodata.Folder", "Client", "lib", "tool.txt")));
                    Assert.True(File.Exists(Path.Combine(ftpRoot, "Settings.Uptodata.Folder", "Client", "Settings.Uptodata")));

                    // Client: fetch the metafile, download and install what changed.
                    UptodataHeader.Destinations["Application"] = client;
                    File.WriteAllText(Path.Combine(client, "tool.txt"), "version 1");
                    UptodataRoot update = Root(Path.Combine(client, "Settings.Uptodata"));
                    update.FtpConnection = Connect(account);
                    Assert.True(update.DownloadMetafile(null, update.FtpConnection, false));
                    UptodataComponentContainer report, updated;
                    update.ReportComponents(out report, new[] { new SoftwareDescription("DataSuite", "1") });
                    Assert.Equal("C1", report.Single().GUID);
                    Assert.True(update.DownloadComponents(report, null, update.FtpConnection, out updated));
                    string copyTool = UptodataHeader.CmdUtilityFilePath;
                    UptodataHeader.CmdUtilityFilePath = Path.Combine(dir, "missing.exe");
                    Assert.False(update.InstallComponents(updated, new BackgroundWorker() { WorkerReportsProgress = true }));
                    UptodataHeader.CmdUtilityFilePath = copyTool;
                    Assert.True(update.InstallComponents(updated, new BackgroundWorker() { WorkerReportsProgress = true }));
                    for (int i = 0; i < 100 && File.ReadAllText(Path.Combine(client, "tool.txt")) != "version 2"; i++)
                        Thread.Sleep(100);
                    Assert.Equal("version 2", File.ReadAllText(Path.Combine(client, "tool.txt")));
                    update.UpdateComponents(updated);
                    Assert.Equal(2, UptodataFile.Load(Path.Combine(client, "Settings.Uptodata")).ComponentContainer["C1"].Revision);
                    publish.Dispose();
                    update.Dispose();
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        static FTP Connect(Account account)
        {
            FTP ftp = new FTP(account) { ReportProgress = (percentage, state) => { } };
            ftp.Connect();
            return ftp;
        }

        static void Run(string program, string arguments, string directory)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = directory }))
                process.WaitForExit();
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void WaitForPort(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
