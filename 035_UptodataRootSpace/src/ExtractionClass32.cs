/*
 * Extracts each downloaded cabinet into the folder that already holds it, using the 32-bit
 * extraction library, and reports progress for each file back to the worker and the UI. The
 * constructor subscribes OnBeforeCopyFile to the extractor's before-copy event. Every file inside
 * a cabinet therefore raises a status update and a progress report before it is written. After a
 * cabinet's ExtractFile call returns, the whole component is highlighted as OK.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace UptodataRootSpace
{
    public class ExtractionClass32
    {
        Compress32.Extract cabFile32;
        BackgroundWorker Worker;

        public HighlightComponentDelegate HighlightComponent;
        public SetStatusStripDelegate SetStatusStrip;

        float TotalUncompressedSize;
        public ExtractionClass32(BackgroundWorker Worker, float TotalUncompressedSize)
        {
            this.Worker = Worker;
            this.TotalUncompressedSize = TotalUncompressedSize;
            cabFile32 = new Compress32.Extract();
            Compress32.Extract.delBeforeCopyFile handler = OnBeforeCopyFile;
            cabFile32.evBeforeCopyFile += handler;
        }

        public void Extract(Dictionary<string, FileInfo> DownloadedComponents)
        {
            foreach (KeyValuePair<string, FileInfo> item in DownloadedComponents)
            {
                // The target directory is the cabinet's own directory, so the extracted contents
                // land beside the .cab in the temp download folder.
                cabFile32.ExtractFile(item.Value.FullName, item.Value.Directory.FullName);
                HighlightComponent(item.Key, ComponentStatusEnum.OK, false);
            }
        }

        /// <summary>
        /// Runs before a file is extracted from a CAB container.
        /// </summary>
        /// <param name="k_Info">Cabinet file info</param>
        /// <returns>True to extract the file.</returns>
        public bool OnBeforeCopyFile(Compress32.Extract.kCabinetFileInfo k_Info)
        {
            SetStatusStrip(k_Info.s_File);
            // Scales this file's share of the total uncompressed size to the range 0–20. For
            // example, a size of 300 against a total of 3000 gives 0.1 × 20 = 2. A share under one
            // twentieth truncates to 0 and is then raised to 1.
            int value = (int)((k_Info.s32_Size / TotalUncompressedSize) * 20);
            if (value < 1)
                value = 1;
            Worker.ReportProgress(value);
            return true;
        }

    }
}
