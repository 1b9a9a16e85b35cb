// Stand-in for the third-party FTP component (EnterpriseDT.Net.Ftp): only the members the updater engine
// calls, handing the work on to the FluentFTP client. ServerAddress may carry a port ("host:port").
using System;
using System.Collections.Generic;
using FluentFTP;
using FluentFTP.Exceptions;

namespace EnterpriseDT.Net.Ftp
{
    public enum FTPTransferType
    {
        BINARY
    }

    public class FTPFile
    {
        public string Name { get; internal set; }
        public long Size { get; internal set; }
        public bool Dir { get; internal set; }
    }

    public class BytesTransferredEventArgs : EventArgs
    {
        public long ByteCount { get; internal set; }
    }

    public class FTPFileTransferEventArgs : EventArgs
    {
        public long FileSize { get; internal set; }
    }

    public class ExFTPConnection : IDisposable
    {
        FtpClient client;
        long transferred;

        public string LicenseKey { get; set; }
        public string LicenseOwner { get; set; }
        public string ServerAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool AutoLogin { get; set; } = true;
        public bool CloseStreamsAfterTransfer { get; set; } = true;
        public FTPTransferType TransferType { get; set; } = FTPTransferType.BINARY;

        public bool IsConnected
        {
            get { return client != null && client.IsConnected; }
        }

        public event EventHandler<BytesTransferredEventArgs> BytesTransferred;
        public event EventHandler<FTPFileTransferEventArgs> Downloaded;
        public event EventHandler<FTPFileTransferEventArgs> Uploaded;

        public void Connect()
        {
            string host = ServerAddress;
            int port = 21;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && host.IndexOf(':') == colon)
            {
                port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }
            Close();
            client = new FtpClient(host, UserName ?? "anonymous", Password ?? "", port);
            // A folder change may name the parent folder (".."), as plain FTP allows.
            client.Config.SanitizeTraversal = false;
            client.Connect();
        }

        public void Close()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        /// <summary>
        /// Transfers run synchronously on the caller's thread, so none is in progress when this is called.
        /// </summary>
        public void CancelTransfer()
        {
        }

        public FTPFile[] GetFileInfos()
        {
            List<FTPFile> files = new List<FTPFile>();
            foreach (FtpListItem item in Client.GetListing())
                files.Add(new FTPFile() { Name = item.Name, Size = item.Size, Dir = item.Type == FtpObjectType.Directory });
            return files.ToArray();
        }

        public void ChangeWorkingDirectory(string path)
        {
            Client.SetWorkingDirectory(path);
        }

        public void CreateDirectory(string path)
        {
            Client.CreateDirectory(path);
        }

        public void DeleteDirectory(string path)
        {
            Client.DeleteDirectory(path);
        }

        public void DownloadFile(string localPath, string remoteFile)
        {
            Check(Client.DownloadFile(localPath, remoteFile, FtpLocalExists.Overwrite, FtpVerify.None, OnProgress), remoteFile);
            Downloaded?.Invoke(this, new FTPFileTransferEventArgs() { FileSize = new System.IO.FileInfo(localPath).Length });
        }

        public void UploadFile(string localPath, string remoteFile, bool append)
        {
            Check(Client.UploadFile(localPath, remoteFile, append ? FtpRemoteExists.AddToEnd : FtpRemoteExists.Overwrite, false, FtpVerify.None, OnProgress), remoteFile);
            Uploaded?.Invoke(this, new FTPFileTransferEventArgs() { FileSize = new System.IO.FileInfo(localPath).Length });
        }

        FtpClient Client
        {
            get
            {
                if (client == null || !client.IsConnected)
                    throw new FtpException("Not connected");
                return client;
            }
        }

        void Check(FtpStatus status, string remoteFile)
        {
            transferred = 0;
            if (status == FtpStatus.Failed)
                throw new FtpException("Transfer failed: " + remoteFile);
        }

        void OnProgress(FtpProgress progress)
        {
            long count = progress.TransferredBytes - transferred;
            transferred = progress.TransferredBytes;
            if (count > 0)
                BytesTransferred?.Invoke(this, new BytesTransferredEventArgs() { ByteCount = count });
        }

        public void Dispose()
        {
            Close();
        }
    }
}
