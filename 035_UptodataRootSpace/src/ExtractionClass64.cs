/*
 * Does the same job as the 32-bit extractor, using the 64-bit extraction library, which
 * Compression selects in 64-bit processes. The constructor hooks OnBeforeCopyFile to the library's
 * before-copy event. Each file inside a cabinet therefore updates the status strip and reports a
 * small progress step before it is written. When a cabinet finishes extracting without throwing,
 * its component key is highlighted as OK, always with Silent false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using UptodataHeaderSpace;

namespace UptodataRootSpace
{
    public class ExtractionClass64
    {
        Compress64.Extract cabFile64;

        public HighlightComponentDelegate HighlightComponent;
        public SetStatusStripDelegate SetStatusStrip;
        BackgroundWorker Worker;
        float TotalUncompressedSize;
        public ExtractionClass64(BackgroundWorker Worker, float TotalUncompressedSize)
        {
            this.Worker = Worker;
            this.TotalUncompressedSize = TotalUncompressedSize;
            cabFile64 = new Compress64.Extract();
            Compress64.Extract.delBeforeCopyFile handler = OnBeforeCopyFile;
            cabFile64.evBeforeCopyFile += handler;
        }

        public void Extract(Dictionary<string,FileInfo> DownloadedComponents)
        {
            foreach (KeyValuePair<string,FileInfo> item in DownloadedComponents)
            {
                // Each cabinet is extracted into its own directory. The dictionary key is the
                // component GUID that is passed to HighlightComponent.
                cabFile64.ExtractFile(item.Value.FullName, item.Value.Directory.FullName);
                HighlightComponent(item.Key,ComponentStatusEnum.OK, false);
            }
        }

        /// <summary>
        /// Runs before a file is extracted from a CAB container.
        /// </summary>
        /// <param name="k_Info">Cabinet file info</param>
        /// <returns>True to extract the file.</returns>
        public bool OnBeforeCopyFile(Compress64.Extract.kCabinetFileInfo k_Info)
        {
            SetStatusStrip(k_Info.s_File);
            // A file of 1200 against a total of 4000 gives 0.3 × 20 = 6. A file of 100 gives 0.5,
            // which truncates to 0, and the next check lifts it to the minimum of 1.
            int value = (int)((k_Info.s32_Size / TotalUncompressedSize) * 20);
            if (value < 1)
                value = 1;
            Worker.ReportProgress(value);
            return true;
        }

    }
}
