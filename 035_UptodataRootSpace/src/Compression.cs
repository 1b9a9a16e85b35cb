/*
 * Picks the 64-bit or 32-bit cabinet extractor once, from the process pointer size, and forwards
 * construction, callback wiring and extraction to it. Only the extractor that matches x64 is ever
 * created, so the other field stays null, and every member branches on the same static flag.
 * Callers construct it, then set HighlightComponent and SetStatusStrip, then call Extract. The
 * extractors invoke both delegates directly, so both must be set before Extract runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using UptodataHeaderSpace;


namespace UptodataRootSpace
{
    internal class Compression
    {
        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, and it cannot change while
        /// the process runs.
        /// </summary>
        public static readonly bool x64 = System.IntPtr.Size == 8 ? true : false;
        ExtractionClass64 extractionClass64;
        ExtractionClass32 extractionClass32;

        public HighlightComponentDelegate HighlightComponent
        {
            set
            {
                if (x64)
                    extractionClass64.HighlightComponent = value;
                else
                    extractionClass32.HighlightComponent = value;
            }
        }


        public SetStatusStripDelegate SetStatusStrip
        {
            set
            {
                if (x64)
                    extractionClass64.SetStatusStrip = value;
                else
                    extractionClass32.SetStatusStrip = value;
            }
        }

        Dictionary<string, FileInfo> DownloadedComponents;

        public Compression(BackgroundWorker Worker, Dictionary<string, FileInfo> DownloadedComponents, float TotalUncompressedSize)
        {
            this.DownloadedComponents = DownloadedComponents;
            if (x64)
                extractionClass64 = new ExtractionClass64(Worker, TotalUncompressedSize);
            else
                extractionClass32 = new ExtractionClass32(Worker, TotalUncompressedSize);
        }

        public void Extract()
        {
            if (x64)
                extractionClass64.Extract(DownloadedComponents);
            else
                extractionClass32.Extract(DownloadedComponents);
        }
    }
}
