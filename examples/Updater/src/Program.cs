// Example of the updater engine (035) and its remoting client (032): publishes components to an FTP server,
// updates a second folder from it, and asks the updater host for its edition and version.
// Usage: mono UpdaterExample.exe <ftp-port> <work-folder>   (run.sh starts the FTP server and the host)
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RemotingShared;
using UptodataHeaderSpace;
using UptodataRootSpace;

static class Program
{
    static Account account;
    static string publisher, client;

    static int Main(string[] args)
    {
        account = new Account() { Host = "127.0.0.1:" + args[0], Username = "anonymous", Password = "example" };
        publisher = Directory.CreateDirectory(Path.Combine(args[1], "publisher")).FullName;
        client = Directory.CreateDirectory(Path.Combine(args[1], "client")).FullName;
        UptodataHeader.CabFolder = Directory.CreateDirectory(Path.Combine(publisher, "Cabs")).FullName;
        UptodataHeader.Destinations["Application"] = client;

        Console.WriteLine("== publish: Tools 1 (tool.txt), Docs 1 (readme.txt)");
        UptodataRoot publish = Root(Path.Combine(publisher, "Settings.Uptodata"));
        Package(publish, "7D1B2C3A-0000-4000-8000-000000000001", 1, "tool.txt", "tool version 1");
        Package(publish, "7D1B2C3A-0000-4000-8000-000000000002", 1, "readme.txt", "read me");
        Upload(publish);
        Console.WriteLine("== update " + client);
        Update();

        Console.WriteLine("== publish: Tools 2 (tool.txt changed), Docs withdrawn");
        foreach (UptodataComponent Item in publish.LocalParsedMetafile.ComponentContainer)
            Item.Changed = Item.FileHasChanged = false;
        publish.LocalParsedMetafile.ComponentContainer["7D1B2C3A-0000-4000-8000-000000000002"].IsRemove = true;
        Package(publish, "7D1B2C3A-0000-4000-8000-000000000001", 2, "tool.txt", "tool version 2");
        Upload(publish);
        Console.WriteLine("== update " + client);
        Update();
        Console.WriteLine("tool.txt now reads: " + File.ReadAllText(Path.Combine(client, "tool.txt")));
        Console.WriteLine("readme.txt still there: " + File.Exists(Path.Combine(client, "readme.txt")));
        Console.WriteLine("== update " + client);
        Update();

        Console.WriteLine("== updater host (032 client)");
        SharedData shared = new SharedData();
        Console.WriteLine("invoked: " + shared.isInvoked());
        Console.WriteLine("edition: " + shared.GetUptodataEdition());
        SVERSIONEXT version = shared.GetVersion();
        Console.WriteLine("version: " + version.OEM + " " + version.PRODUCT + " (" + version.OEMCODE + "/" + version.PRODUCTCODE + ")");
        shared.Autoupdate(true);
        Console.WriteLine("errors logged by the engine: " + UptodataRoot.Exceptions.Count);
        return UptodataRoot.Exceptions.Count;
    }

    static UptodataRoot Root(string metafile)
    {
        UptodataRoot root = new UptodataRoot() { RemoteMetafile = "Settings.Uptodata", RemoteMetafileFolder = "Settings.Uptodata.Folder" };
        root.LoadLocalMetafile(metafile);
        root.HighlightComponent = (name, state, silent) => Console.WriteLine("  " + name + ": " + state);
        root.RestoreProgress = (value, size) => { };
        root.SetStatusStrip = text => Console.WriteLine("  " + text);
        root.FtpConnection = new FTP(account) { ReportProgress = (percentage, state) => { } };
        root.FtpConnection.Connect();
        return root;
    }

    /// <summary>
    /// The publisher's packaging step: writes the file, packs it as GUID.cab and lists the component.
    /// </summary>
    static void Package(UptodataRoot publish, string guid, int revision, string file, string text)
    {
        string staging = Directory.CreateDirectory(Path.Combine(publisher, "Application")).FullName;
        File.WriteAllText(Path.Combine(staging, file), text);
        Process.Start(new ProcessStartInfo("gcab", "-c \"" + Path.Combine(UptodataHeader.CabFolder, guid + ".cab") + "\" Application/" + file)
            { UseShellExecute = false, WorkingDirectory = publisher }).WaitForExit();
        UptodataComponent component = new UptodataComponent()
            { GUID = guid, Revision = revision, CompressedSize = 1, UncompressedSize = 1, Changed = true, FileHasChanged = true };
        component.FileItems.Add(new FileItem() { IsFile = true, Name = file, RootDestination = "Application", RelativePath = file, FullName = Path.Combine(staging, file) });
        publish.LocalParsedMetafile.ComponentContainer.Add(component);
        publish.LocalParsedMetafile.Save();
    }

    static void Upload(UptodataRoot publish)
    {
        publish.UploadComponents(null, UptodataHeader.RootApp, publisher, publish.LocalParsedMetafile.ComponentContainer, null);
    }

    static void Update()
    {
        UptodataRoot update = Root(Path.Combine(client, "Settings.Uptodata"));
        UptodataComponentContainer report, updated;
        update.DownloadMetafile(null, update.FtpConnection, false);
        update.ReportComponents(out report, new[] { new SoftwareDescription("DataSuite", "1") });
        foreach (UptodataComponent Item in report)
            Console.WriteLine("  changed: " + Item.GUID + " revision " + Item.Revision + (Item.IsRemove ? " withdrawn" : "") + " (" + string.Join(", ", Item.FileItems.Select(f => f.RelativePath)) + ")");
        update.DownloadComponents(report, null, update.FtpConnection, out updated);
        update.InstallComponents(updated, new BackgroundWorker() { WorkerReportsProgress = true });
        // The copy utility runs on its own; wait until its parameters file is gone.
        for (int i = 0; i < 100 && File.Exists(UptodataHeader.TemporaryUptodataInfoFile); i++)
            Thread.Sleep(100);
        update.UpdateComponents(updated);
        update.DownloadedComponentsFolder.Delete(true);
        update.Dispose();
    }
}
