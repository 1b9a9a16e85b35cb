/*
 * Wraps an edtFTPnet ExFTPConnection for one account and adds connect and disconnect, listing,
 * directory, download and upload helpers plus progress reporting. Callers build it from an Account
 * or an existing connection, call Connect, and then act on the server's current working directory,
 * so ChangeDir and MakeDir decide where later listings, downloads and uploads happen. TotalSize
 * and Transfered are shared with the transfer event handlers, which turn them into a percentage
 * passed to ReportProgress. DeleteDir, Download, ChangeDir and MakeDir catch their failures and
 * hand them to the static Log delegate instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EnterpriseDT.Net.Ftp;
using UptodataHeaderSpace;

namespace UptodataRootSpace
{

    public class FTP : IDisposable
    {
        /// <summary>
        /// Readonly, but the constructor that takes an existing connection replaces the one created
        /// by the parameterless constructor.
        /// </summary>
        public readonly ExFTPConnection FtpInst;

        /// <summary>
        /// Current ftp account in use.
        /// </summary>
        public Account FtpAccount;

        /// <summary>
        /// Called by the transfer event handlers with a percentage and a null state; it must be
        /// assigned before any transfer once events are registered.
        /// </summary>
        public ReportProgressDelegate ReportProgress;

        /// <summary>
        /// Receives exceptions caught by DeleteDir, Download, ChangeDir and MakeDir; UptodataRoot's
        /// static constructor assigns it, and these methods need it set before they fail.
        /// </summary>
        public static LogExceptionDelegate Log;

        /// <summary>
        /// Denominator for the progress percentages; set it, with Transfered reset to zero, before
        /// a transfer starts.
        /// </summary>
        public double TotalSize { get; set; }

        public double Transfered { get; set; }

        public bool Connected
        {
            get { return this.FtpInst.IsConnected; }
        }



        /// <summary>
        /// Only creates the connection; no event handlers are attached here, so an instance built
        /// by this constructor alone sends no progress reports.
        /// </summary>
        public FTP()
        {
            this.FtpInst = new ExFTPConnection();

            this.FtpInst.LicenseKey = "YOUR-LICENSE-KEY";
            this.FtpInst.LicenseOwner = "YOUR-LICENSE-OWNER";
        }

        private void RegisterFTPEvents()
        {
            this.FtpInst.BytesTransferred += evBytesTransferred;
            this.FtpInst.Downloaded += evDownloaded;
            this.FtpInst.Uploaded += evUploaded;
        }


        public FTP(Account FtpAccount) : this()
        {
            this.FtpAccount = FtpAccount;
            this.RegisterFTPEvents();
        }

        /// <summary>
        /// Copies the existing connection's address and credentials into a new Account so
        /// FtpAccount matches it, then adopts the connection itself in place of the one made by
        /// this().
        /// </summary>
        public FTP(ExFTPConnection Connection) : this()
        {
            this.FtpAccount = new Account();
            this.FtpAccount.Host = Connection.ServerAddress;
            this.FtpAccount.Username = Connection.UserName;
            this.FtpAccount.Password = Connection.Password;

            FtpInst = Connection;
            this.RegisterFTPEvents();
        }


        public bool Connect()
        {
            return Connect(true);
        }

        public bool Disconnect()
        {
            return Connect(false);
        }

        /// <summary>
        /// Connects the FTP client.
        /// </summary>
        /// <param name="openConnection">if set to <c>true</c> [open connection].</param>
        private bool Connect(bool OpenConnection)
        {
            try
            {
                // Cancels any transfer in progress, then closes the connection.
                if (!OpenConnection)
                {
                    if (this.FtpInst != null)
                    {
                        this.FtpInst.CancelTransfer();
                        this.FtpInst.Close();
                    }
                }
                else
                {
                    // Connects only when not already connected, so repeated calls such as the one
                    // in FindFileSize leave an open session and its working directory untouched.
                    if (this.FtpInst == null || !this.FtpInst.IsConnected)
                    {
                        // AutoLogin makes Connect also log in, using the user name and password
                        // assigned before Connect is called.
                        this.FtpInst.AutoLogin = true;
                        this.FtpInst.ServerAddress = this.FtpAccount.Host;
                        this.FtpInst.Password = this.FtpAccount.Password;
                        this.FtpInst.UserName = this.FtpAccount.Username;
                        this.FtpInst.Connect();
                        // Applied after connecting, and only when a new connection is made:
                        // streams close after each transfer and files move in binary mode.
                        this.FtpInst.CloseStreamsAfterTransfer = true;
                        this.FtpInst.TransferType = FTPTransferType.BINARY;
                    }

                }
                // Either returns true or rethrows, so this method never returns false.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds the size of the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="name">The name.</param>
        /// <returns>System.Single.</returns>
        /// <exception cref="System.Exception">No files found at location: " + path</exception>
        public float FindFileSize(string path, string name)
        {
            // Connects if needed, then lists the current working directory; path appears only in
            // the error message. The first entry whose name matches exactly wins, e.g. "a.bin" of
            // 2048 bytes returns 2048.
            this.Connect(true);
            FTPFile[] fileList = this.FtpInst.GetFileInfos();
            foreach (FTPFile item in fileList)
            {
                if (item.Name == name)
                    return item.Size;
            }
            throw new Exception("No files found at location: " + path);
        }

        public Dictionary<string, long> GetFileListing()
        {
            // Lists the current working directory without connecting first; directories are
            // skipped, and a repeated file name would make Dictionary.Add throw.
            FTPFile[] fileList = this.FtpInst.GetFileInfos();
            Dictionary<string, long> Files = new Dictionary<string, long>();
            foreach (FTPFile item in fileList)
            {
                if (!item.Dir)
                    Files.Add(item.Name, item.Size);
            }

            return Files;
        }

        public void DeleteDir(string path)
        {
            try
            {
                // Failures are logged through Log and not thrown.
                this.FtpInst.DeleteDirectory(path);
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// Downloads file from ftp server
        /// </summary>
        /// <param name="path">The remote file path.</param>
        /// <param name="fileInfo">The local file info.</param>
        /// <returns>True or false, based on success.</returns>
        public bool Download(string path, FileInfo fileInfo)
        {
            try
            {
                // Takes the local path first and the remote path second; Refresh updates the
                // FileInfo so callers see the new file's Exists and Length.
                this.FtpInst.DownloadFile(fileInfo.FullName, path);
                fileInfo.Refresh();
                return true;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Changes the current working directory.
        /// </summary>
        /// <param name="path">The destination path.</param>
        /// <returns>True or false, based on the result.</returns>
        public bool ChangeDir(string path)
        {
            try
            {
                this.FtpInst.ChangeWorkingDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                Log(ex);
                return false;
            }
        }



        public void MakeDir(string path)
        {
            try
            {
                // A failed create is only logged, and the finally block then enters path, so
                // afterwards the working directory is path, or the ChangeWorkingDirectory
                // exception propagates.
                this.FtpInst.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Log(ex);
            }
            finally
            {
                this.FtpInst.ChangeWorkingDirectory(path);
            }
        }


        public void Upload(string path, FileInfo fileInfo)
        {
            // Uploads into the current working directory under the local file's own name, with
            // append set to false.
            this.FtpInst.UploadFile(fileInfo.FullName, fileInfo.Name, false);
        }



        private void evBytesTransferred(object sender, BytesTransferredEventArgs e)
        {
            // Accumulates bytes across all transfers since the last reset; the percentage is
            // 100*Transfered/(TotalSize*30), e.g. TotalSize 1000 and Transfered 15000 give 50.
            this.Transfered += e.ByteCount;
            int Len = (int)(100 * this.Transfered / (this.TotalSize * 30));
            this.ReportProgress(Len, null);
        }

        private void evDownloaded(object sender, FTPFileTransferEventArgs e)
        {
            // Reports one file's size as a share of TotalSize, e.g. a 512-byte file against
            // TotalSize 2048 gives 25.
            int Len = (int)(100f * (e.FileSize) / (this.TotalSize));
            this.ReportProgress(Len, null);
        }

        private void evUploaded(object sender, FTPFileTransferEventArgs e)
        {

        }

        public void Dispose()
        {
            FtpInst.Dispose();
        }
    }
}
