using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELTANIA.ceteTools;
using BELTANIA.PdfOptions;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;
using Xunit;
using Pig = UglyToad.PdfPig.PdfDocument;

namespace Reports.Tests
{
    public class ReportToolsTests
    {
        private static DataPage NewPage(PdfOptionsData opts)
        {
            return Tools.CreatePage(new[] { "Report head" }, PageOrientation.Portrait, Tools.GetRptFontBold(), 12,
                                    Tools.GetRptFont(), 9, opts, true, true, "", true);
        }

        private static string[] PageTexts(byte[] pdf)
        {
            using (Pig doc = Pig.Open(pdf))
            {
                return doc.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
            }
        }

        private static string TempPdf(PdfSharp.Pdf.PdfDocument doc)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            doc.Save(path);
            return path;
        }

        [Fact]
        public void LongTableSplitsOntoNextPageUnderRepeatedHeader()
        {
            Document doc = Tools.CreateDoc("t", "u");
            DataPage page = NewPage(new PdfOptionsData());
            Table2 table = new Table2(0, 0, 300, 0, Tools.GetRptFont(), 10);
            Tools.AddTable2Columns(ref table, new float[] { 100, -1 });
            table.RepeatColumnHeaderCount = 1;
            table.Rows.Add(12).Cells.Add("Heading");
            for (int i = 1; i <= 60; i++)
            {
                Row2 row = table.Rows.Add(12);
                row.Cells.Add("r" + i);
                row.Cells.Add("v" + i);
            }
            Tools.AddTable2ToDoc(ref doc, ref page, table, 0, false, Align.Left);
            doc.Pages.Add(page.page);

            string[] pages = PageTexts(doc.Draw());
            Assert.Equal(2, pages.Length);
            Assert.Contains("r1 v1", pages[0]);
            Assert.DoesNotContain("r60", pages[0]);
            Assert.StartsWith("Report head Heading", pages[1]);
            Assert.Contains("r60 v60", pages[1]);
            Assert.EndsWith("Page:1", pages[0]);
            Assert.EndsWith("Page:2", pages[1]);
        }

        [Fact]
        public void PlacementHelpersAlignAndShareNegativeWidths()
        {
            DataPage page = new DataPage { bodyAdjWidth = 600, bodyAdjX = 0 };
            TextArea ta = new TextArea("x", 500, 0, 200, 10, Tools.GetRptFont(), 10, TextAlign.Left, new WebColor("Black"));
            Assert.Equal(200, Tools.GetAdjXToAlignElt(ref page, ta, Align.Center));
            Assert.Equal(400, Tools.GetAdjXToAlignElt(ref page, ta, Align.Right));
            Assert.Equal(400, Tools.GetAdjXToAlignElt(ref page, ta, Align.Left));
            // A type it does not know counts as full body width.
            Assert.Equal(0, Tools.GetAdjXToAlignElt(ref page, new Rectangle(0, 0, 10, 10), Align.Right));

            Table2 table = new Table2(0, 0, 500, 0);
            Tools.AddTable2Columns(ref table, new float[] { 100, -3, -1 });
            Assert.Equal(new float[] { 100, 300, 100 }, table.Columns.ToArray());
        }

        [Fact]
        public void BookmarksMapToTheirPageNumbers()
        {
            PdfSharp.Pdf.PdfDocument doc = new PdfSharp.Pdf.PdfDocument();
            for (int i = 0; i < 3; i++) doc.AddPage();
            doc.Outlines.Add("Intro", doc.Pages[0]).Outlines.Add("Detail", doc.Pages[2]);
            doc.Outlines.Add("Results", doc.Pages[1]);
            string path = TempPdf(doc);

            Dictionary<string, int> pgNos = null;
            string err = null;
            Assert.True(Tools.GetPageNumbersOfBookmarks(path + "#pagemode=bookmarks", ref pgNos, ref err), err);
            Assert.Equal(new Dictionary<string, int> { { "Intro", 1 }, { "Detail", 3 }, { "Results", 2 } }, pgNos);

            string target = null;
            Assert.True(Tools.ConvertPdfBookmarkOptionToPageOption(path + "#pagemode=bookmarks&bookmark=Detail", ref target, ref err), err);
            Assert.Equal(path + "#page=3", target);
            File.Delete(path);
        }

        [Fact]
        public void RemovePagesKeepsTheOtherPagesInOrder()
        {
            Document doc = Tools.CreateDoc("t", "u");
            DataPage page = NewPage(new PdfOptionsData());
            foreach (string word in new[] { "Alpha", "Bravo", "Charlie" })
            {
                TextArea ta = new TextArea(word, 0, 0, 200, 0, Tools.GetRptFont(), 10, TextAlign.Left, new WebColor("Black"));
                Tools.AddTextAreaToDoc(ref doc, ref page, ta, 0, false, Align.Left);
                if (word != "Charlie") Tools.AddPageToDoc(ref doc, ref page, 0);
            }
            doc.Pages.Add(page.page);

            string[] pages = PageTexts(Tools.RemovePages(doc.Draw(), new[] { 2, 9 }));
            Assert.Equal(2, pages.Length);
            Assert.Contains("Alpha", pages[0]);
            Assert.Contains("Charlie", pages[1]);
        }

        [Fact]
        public void PasswordProtectedPdfIsReported()
        {
            PdfSharp.Pdf.PdfDocument plain = new PdfSharp.Pdf.PdfDocument();
            plain.AddPage();
            string plainPath = TempPdf(plain);
            PdfSharp.Pdf.PdfDocument locked = new PdfSharp.Pdf.PdfDocument();
            locked.AddPage();
            locked.SecuritySettings.UserPassword = "secret";
            string lockedPath = TempPdf(locked);

            Assert.Equal("", Tools.CheckForPwdEncr(plainPath));
            string msg = Tools.CheckForPwdEncr(lockedPath);
            Assert.StartsWith("PdfSecurityException: ", msg);
            Assert.EndsWith("(" + lockedPath + ")", msg);
            File.Delete(plainPath);
            File.Delete(lockedPath);
        }
    }
}
