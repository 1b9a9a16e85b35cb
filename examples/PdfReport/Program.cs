using System;
using System.IO;
using BELTANIA.ceteTools;
using BELTANIA.PdfOptions;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.Imaging;
using ceTe.DynamicPDF.Merger;
using ceTe.DynamicPDF.PageElements;

namespace PdfReport
{
    /// <summary>
    /// Example of the report tools (027): a two-page report with a header, a table split across the
    /// pages, a list and an image, written to a PDF file whose page count is then read back.
    /// Usage: PdfReport [output.pdf]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string outFile = Path.GetFullPath(args.Length > 0 ? args[0] : "report.pdf");
            PdfOptionsData opts = new PdfOptionsData { INCLCURRDT = true, INCLSYSRELNO = true, MLFOOTTEXT = new[] { "Example plan results" } };

            Document doc = Tools.CreateDoc("Plan test report", "example");
            DataPage page = Tools.CreatePage(new[] { "Example Reports Inc.", "Plan test results" }, PageOrientation.Portrait,
                                             Tools.GetRptFontBold(), 12, Tools.GetRptFont(), 9, opts, true, true, "1.0", true);
            Tools.SetPageHeaderImage(ref page, ImageData.GetImage(MakeLogo()), Align.Left, Tools.VertiAlign.Center, 30, 60);

            TextArea intro = new TextArea("The table below lists the test result of each employee. It is longer than the page, so it "
                                          + "continues on the next page under the same column headings.",
                                          0, 0, page.bodyAdjWidth, 0, Tools.GetRptFont(), 10, TextAlign.Left, new WebColor("Black"));
            Tools.AddTextAreaToDoc(ref doc, ref page, intro, 6, false, Align.Left);
            Tools.AddVerticalSpaceToPage(ref doc, ref page, 6);

            Table2 table = new Table2(0, 0, 400, 0, Tools.GetRptFont(), 10);
            Tools.AddTable2Columns(ref table, new float[] { 60, -2, -1 });
            table.RepeatColumnHeaderCount = 1;
            table.Rows.Add(12).Cells.Add("No.");
            table.Rows[0].Cells.Add("Employee");
            table.Rows[0].Cells.Add("Result");
            for (int i = 1; i <= 50; i++)
            {
                Row2 row = table.Rows.Add(12);
                row.Cells.Add(i.ToString());
                row.Cells.Add("Employee " + i);
                row.Cells.Add(i % 7 == 0 ? "FAIL" : "PASS");
            }
            Tools.AddTable2ToDoc(ref doc, ref page, table, 6, false, Align.Center);
            Tools.AddVerticalSpaceToPage(ref doc, ref page, 12);

            UnorderedList list = new UnorderedList(0, 0, page.bodyAdjWidth, 0, Tools.GetRptFont(), 10);
            list.Items.Add("Results are shown for the plan year.");
            list.Items.Add("Failed rows are " + Tools.BuildMultipleItemsClause(new[] { "7", "14", "21", "28", "35", "42", "49" }, Tools.AndOr.and) + ".");
            Tools.AddUnorderedListToDoc(ref doc, ref page, list, 6, true, Align.Left);
            Tools.AddVerticalSpaceToPage(ref doc, ref page, 12);
            Tools.AddInlineImageToDoc(ref doc, ref page, ImageData.GetImage(MakeLogo()), 6, true, Align.Center, 120, 60);
            doc.Pages.Add(page.page);

            File.WriteAllBytes(outFile, doc.Draw());
            PdfDocument written = new PdfDocument(outFile);
            Console.WriteLine("Wrote " + outFile + ": " + written.Pages.Count + " pages");
            return written.Pages.Count == 2 ? 0 : 1;
        }

        /// <summary>Draws a small logo into a temporary PNG file.</summary>
        private static string MakeLogo()
        {
            string path = Path.Combine(Path.GetTempPath(), "pdfreport-logo.png");
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(120, 60))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
            {
                g.Clear(System.Drawing.Color.SteelBlue);
                g.FillEllipse(System.Drawing.Brushes.Gold, 10, 10, 40, 40);
                g.FillRectangle(System.Drawing.Brushes.White, 60, 20, 50, 20);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }
    }
}
