/*
 * Pulls sample files with the .ds3 extension from a connected portable media device into a fixed
 * import folder under the machine's shared profile directory. Main connects to the first device,
 * looks for a melvetia_samples folder under a Download-like directory one level below the device
 * root, and copies each sample. After a successful copy the source file is renamed to .bak, or
 * deleted on the threaded path. The process exit code carries the result: the number of files
 * copied, -1 on any failure or missing folder, and -2 when no device is present.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using MediaDevices;

namespace getmobile
{
    class Program
    {
        /// <summary>
        /// Selects the copy path in Main: when true, each file is handed to CopyThreadProc on its
        /// own thread; when false, it is copied inline.
        /// </summary>
        static bool useThreads = false;
        /// <summary>
        /// Incremented on both copy paths; on the threaded path this happens inside the lock, so
        /// concurrent threads do not race on it.
        /// </summary>
        static int copiedFilesCounter = 0;
        static bool deviceBusy = false;
        static readonly object thisLock = new object();
        /// <summary>
        /// Set by Main before any copy starts and read by CopyThreadProc, so every thread talks to
        /// the same connected device.
        /// </summary>
        static MediaDevice currentDevice;

        /// <summary>
        /// Each copy thread opens its destination stream before taking the lock. Only the download
        /// and the source delete are serialised, so just one thread uses the shared device at a
        /// time.
        /// </summary>
        public static void CopyThreadProc(String sourceFile, String destFile)
        {
            FileStream fs = new FileStream(destFile, FileMode.Create, FileAccess.Write);
            Console.Write("GetMobile:Thread Copying stream: " + sourceFile + "\n");
            lock (thisLock)
            {
                Console.Write("GetMobile:Thread Copying start: " + sourceFile + "\n");
                try
                {
                    currentDevice.DownloadFile(sourceFile, fs);
                }
                catch (Exception )
                {
                    Console.Write("GetMobile:Error copying file\n");

                }

                if (File.Exists(destFile))
                {
                    Console.Write("GetMobile:File Copied\n");

                    copiedFilesCounter++;
                    try
                    {
                        currentDevice.DeleteFile(sourceFile);
                    }
                    catch (Exception )
                    {
                        Console.Write("GetMobile:Error deleteing file on source\n");
                    }
                    Console.Write("GetMobile:File deleted on source\n");

                }
            }
            // Yields the rest of the time slice after releasing the lock, letting waiting copy
            // threads take their turn.
            Thread.Sleep(0);

        }

        /// <summary>
        /// Returns an exit code rather than printing a summary; callers read the copied count or a
        /// negative error from it.
        /// </summary>
        static int Main(string[] args)
        {

            var devices = MediaDevice.GetDevices();

            // The OS major version picks the environment variable. Version 6 or later reads
            // "public"; earlier versions read "allusersprofile".
            string path = Environment.GetEnvironmentVariable(Environment.OSVersion.Version.Major >= 6 ? "public" : "allusersprofile");
            // With a base of C:\Users\Public this yields
            // C:\Users\Public\melvetia\DataSuite\tempimport, created if absent.
            path += Path.DirectorySeparatorChar + Path.Combine("melvetia", "DataSuite", "tempimport");
            Directory.CreateDirectory(path);

            Console.Write("GetMobile:Copy mobile files\n");
            try
            {
                int deviceCounter = 0;
                Console.Write("GetMobile:Num Devices:" + devices.Count().ToString() + "\n");
                foreach (MediaDevice device in devices)
                {
                    // The static field is set here so that copy threads started later in this
                    // iteration see this device.
                    currentDevice = device;
                    Console.Write("GetMobile:Checking device: " + currentDevice.Description  + "\n");
                    device.Connect();
                    deviceCounter++;

                    var levelOne = device.GetDirectories("\\");
                    // Only the first root entry is searched. If the root has no entries, indexing
                    // throws and the outer catch returns -1.
                    var levelTwo = device.GetDirectories("\\" + levelOne[0]);
                    string phonepath = "";
                    string melvetiapath = "";
                    int totalFilescounter = 0;

                    foreach (var level in levelTwo)
                    {
                        // "Downloads" also contains "Download", so this branch ends with continue
                        // in every case to keep the second block from scanning the same folder
                        // again.
                        if (level.Contains("Downloads"))
                        {
                            phonepath = level;
                            melvetiapath = phonepath + "\\melvetia_samples";
                             try
                             {
                                 var filelevel = device.GetDirectoryInfo(melvetiapath).EnumerateFiles("*.ds3", SearchOption.AllDirectories);
                         
                                 foreach (var file in filelevel)
                                 {
                                     totalFilescounter++;
                                 }

                                 // A hit stops the search with phonepath pointing at this folder;
                                 // with no .ds3 files the search moves on to later siblings.
                                 if (totalFilescounter > 0) break;
                                 continue;
                             }
                             catch (Exception)
                             {
                                 continue; 
                             }
                        }
                        if (level.Contains("Download"))
                        {
                            phonepath = level;
                            melvetiapath = phonepath + "\\melvetia_samples";
                             try
                             {
                                 var filelevel = device.GetDirectoryInfo(melvetiapath).EnumerateFiles("*.ds3", SearchOption.AllDirectories);
                         
                                 foreach (var file in filelevel)
                                 {
                                     totalFilescounter++;
                                 }

                                 // Stops at the first candidate holding at least one .ds3 file;
                                 // otherwise phonepath and melvetiapath keep the last candidate
                                 // tried, which may have no sample folder at all.
                                 if (totalFilescounter > 0) break;
                             }
                             catch (Exception)
                             {
                             }
                        }


                    }

                    // An empty phonepath means no sibling name contained "Download", so the run
                    // ends with -1 before anything is copied.
                    if (phonepath == "")
                    {
                        return -1;
                    }
                    Console.Write("GetMobile:Phone folder: " + phonepath + "\n");

                    // The folder chosen above is enumerated again here. Any exception, such as a
                    // candidate without a sample folder, reaches the outer catch and yields -1.
                    foreach (var file in device.GetDirectoryInfo(melvetiapath).EnumerateFiles("*.ds3", SearchOption.AllDirectories))
                    {
                        // Only the file name is kept, so files with the same name in different
                        // subfolders land on the same destination; the later one replaces the
                        // earlier.
                        String destFile = Path.Combine(path, file.Name);
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }

                        Console.Write("GetMobile:Copying: " + file.Name + "\n");
 
                        if (useThreads)
                        {
                            Console.WriteLine("GetMobile:Start copy thedread");
                            // The lambda captures this iteration's file and destFile. Main does
                            // not wait for these threads before disconnecting and returning.
                            var t = new Thread(() => CopyThreadProc(file.FullName, destFile));
                            t.Start();
                        }
                        else
                        {
                            using (FileStream fs = new FileStream(destFile, FileMode.Create, FileAccess.Write))
                            {
                                Console.Write("GetMobile:Copying stream: " + file.FullName + "\n");
                                
                                try
                                {
                                    currentDevice.DownloadFile(file.FullName, fs);
                                }
                                catch (Exception )
                                {
                                    Console.Write("GetMobile:Error copying file\n");
                                    // The first failed download aborts the whole run with -1.
                                    // Files already copied stay, and their sources have already
                                    // been renamed.
                                    return -1;
                                }
                                if (File.Exists(destFile))
                                {
                                    Console.Write("GetMobile:File Copied\n");

                                    copiedFilesCounter++;
                                    String newfile="";
                                    try
                                    {
                                        // Rename takes a bare name, so sample1.ds3 becomes
                                        // sample1.bak in the same folder. It then no longer
                                        // matches *.ds3 on a later run.
                                        newfile = Path.GetFileNameWithoutExtension(file.FullName);
                                        newfile += ".bak";
                                        Console.WriteLine("rename: " + newfile);
                                        currentDevice.Rename(file.FullName, newfile);
                                
                                        Console.WriteLine("File deleted on source\n");
                                    }
                                    catch (Exception )
                                    {
                                        Console.Write("GetMobile:Error deleteing file on source:" + newfile + "\n");
                                    }
                                 }
                            }

                        }

                    }
                    currentDevice.Disconnect();
                    // The method returns inside the device loop, so only the first device is ever
                    // processed.
                    return copiedFilesCounter;  // returns the number of files copied
                }

                // This is reached only when the device list is empty, because any device returns
                // from within the loop.
                if (deviceCounter == 0)
                {
                    Console.Write("GetMobile:no devices found\n");

                    return -2;
                }

            }
            catch (Exception )
            {
                return -1;
            }

            return 0;
        }
    }
}
