// Stand-in for the third-party ceTe DynamicPDF library: document, pages and sections. Draw() hands
// the pages to PDFsharp, which writes the PDF file.
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.UniversalAccessibility;

namespace ceTe.DynamicPDF
{
    public class Document
    {
        public string Author { get; set; }
        public string Creator { get; set; }
        public string Producer { get; set; }
        public string Title { get; set; }
        public int CompressionLevel { get; set; }
        public int InitialPage { get; set; }
        public PageMode InitialPageMode { get; set; }
        public PageZoom InitialPageZoom { get; set; }
        public PdfFormat PdfFormat { get; set; }
        public PdfVersion PdfVersion { get; set; }
        public PageList Pages { get; } = new PageList();
        public SectionList Sections { get; }

        public Document() { Sections = new SectionList(Pages); }

        /// <summary>
        /// Takes the licence key as given. The stand-in has nothing to unlock, so the key changes
        /// nothing.
        /// </summary>
        public static void AddLicense(string licenseKey) { }

        public virtual byte[] Draw()
        {
            PdfSharp.Pdf.PdfDocument pdf = new PdfSharp.Pdf.PdfDocument();
            pdf.Info.Title = Title ?? "";
            pdf.Info.Author = Author ?? "";
            pdf.Info.Creator = Creator ?? "";
            pdf.Options.CompressContentStreams = CompressionLevel > 0;
            pdf.PageMode = PdfPageMode.UseNone;
            pdf.Version = 14;
            // PDFsharp writes PDF/A with a structure tree; each page's content goes in as one part.
            StructureBuilder structure = null;
            if (PdfFormat == PdfFormat.PdfA1b)
            {
                pdf.SetPdfA();
                structure = UAManager.ForDocument(pdf).StructureBuilder;
            }
            for (int i = 0; i < Pages.Count; i++)
            {
                Page page = Pages[i];
                PdfSharp.Pdf.PdfPage pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.Dimensions.Width);
                pdfPage.Height = XUnit.FromPoint(page.Dimensions.Height);
                using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                {
                    structure?.BeginElement(PdfGroupingElementTag.Part);
                    page.Draw(new DrawContext(gfx, page.Dimensions.LeftMargin, page.Dimensions.TopMargin, Sections.PageNumber(i)));
                    structure?.End();
                }
            }
            if (InitialPageZoom == PageZoom.FitPage && pdf.PageCount > 0)
            {
                PdfArray openAction = new PdfArray(pdf);
                openAction.Elements.Add(pdf.Pages[System.Math.Max(0, System.Math.Min(InitialPage, pdf.PageCount) - 1)].Reference);
                openAction.Elements.Add(new PdfName("/Fit"));
                pdf.Internals.Catalog.Elements["/OpenAction"] = openAction;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                pdf.Save(ms, false);
                return ms.ToArray();
            }
        }
    }

    public class PageList : List<Page> { }

    /// <summary>
    /// Numbering sections. A section begun after pages were added starts on the last page added
    /// (the page that its caller has just committed); one begun before any page starts on page 1.
    /// </summary>
    public class SectionList
    {
        private readonly PageList pages;
        private readonly List<KeyValuePair<int, NumberingStyle>> starts = new List<KeyValuePair<int, NumberingStyle>>();
        internal SectionList(PageList pages) { this.pages = pages; }

        public void Begin(NumberingStyle style)
        {
            starts.Add(new KeyValuePair<int, NumberingStyle>(System.Math.Max(0, pages.Count - 1), style));
        }

        /// <summary>1-based number of the page within its section, or null when it is not numbered.</summary>
        internal int? PageNumber(int pageIndex)
        {
            KeyValuePair<int, NumberingStyle>? section = null;
            foreach (KeyValuePair<int, NumberingStyle> s in starts)
            {
                if (s.Key <= pageIndex) section = s;
            }
            if (section == null || section.Value.Value == NumberingStyle.None) return null;
            return pageIndex - section.Value.Key + 1;
        }
    }

    public class Page
    {
        public PageDimensions Dimensions { get; }
        public PageElements.PageElementList Elements { get; } = new PageElements.PageElementList();

        public Page() : this(PageSize.Letter, PageOrientation.Portrait) { }
        public Page(PageSize size, PageOrientation orientation)
        {
            Dimensions = orientation == PageOrientation.Portrait ? new PageDimensions(612, 792) : new PageDimensions(792, 612);
        }

        internal void Draw(DrawContext ctx)
        {
            // Background images lie under everything else, whenever they were added.
            foreach (PageElements.PageElement e in Elements)
            {
                if (e is PageElements.BackgroundImage) e.Draw(ctx, this);
            }
            foreach (PageElements.PageElement e in Elements)
            {
                if (!(e is PageElements.BackgroundImage)) e.Draw(ctx, this);
            }
        }
    }

    public class PageDimensions
    {
        public float Width { get; }
        public float Height { get; }
        public float LeftMargin { get; set; } = 50;
        public float TopMargin { get; set; } = 50;
        public float RightMargin { get; set; } = 50;
        public float BottomMargin { get; set; } = 50;
        internal PageDimensions(float width, float height) { Width = width; Height = height; }
        /// <summary>The area inside the margins; page elements are placed relative to its top left.</summary>
        public BodyDimensions Body { get { return new BodyDimensions(Width - LeftMargin - RightMargin, Height - TopMargin - BottomMargin); } }
    }

    public class BodyDimensions
    {
        public float Width { get; }
        public float Height { get; }
        internal BodyDimensions(float width, float height) { Width = width; Height = height; }
    }

    /// <summary>Where an element is drawn: the graphics, the origin of the body and the page number.</summary>
    internal class DrawContext
    {
        public readonly XGraphics Gfx;
        public readonly double X, Y;
        public readonly int? PageNumber;
        public DrawContext(XGraphics gfx, double x, double y, int? pageNumber) { Gfx = gfx; X = x; Y = y; PageNumber = pageNumber; }
        public DrawContext Offset(double dx, double dy) { return new DrawContext(Gfx, X + dx, Y + dy, PageNumber); }
    }
}
