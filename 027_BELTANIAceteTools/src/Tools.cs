using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using BELTANIA.PdfOptions;
using BELTANIA.ExternalConfiguration;

using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;
using ceTe.DynamicPDF.Merger;

namespace BELTANIA.ceteTools
{
    /// <summary>
    /// Static helper class; the only state between calls lives in the Document and DataPage
    /// instances that callers pass by ref.
    /// </summary>
    public class Tools
    {
        #region enums
        /// <summary>
        /// Vertical placement of header and footer images inside their tables, used by
        /// SetPageHeaderImage and SetPageFooterImage.
        /// </summary>
        public enum VertiAlign { Top, Center, Bottom }
        /// <summary>
        /// Picks the word placed before the last item in BuildMultipleItemsClause.
        /// </summary>
        public enum AndOr { and, or }
      
        #endregion
        #region properties
        /// <summary>
        /// Read again from the external configuration provider on every access, not cached, so
        /// CreateDoc fetches it twice and RemovePages once per call.
        /// </summary>
        static public string CeteLicense
        {
            get 
            {
                var extSourceConfig = Sources.PropertiesCeTe;
                string ceteLicense = ExternalConfigurationProvider.GetProvider(extSourceConfig);
                return ceteLicense;
            }
        }
        #endregion 

        #region fonts
        /// <summary>
        /// The font helpers return fixed Helvetica faces so every report uses one family in
        /// regular, bold, oblique and bold-oblique.
        /// </summary>
        public static Font GetRptFont()
        {
            Font f = Font.Helvetica;
            return f;
        }
        public static Font GetRptFontBold()
        {
            Font f = Font.HelveticaBold;
            return f;
        }
        public static Font GetRptFontItalic()
        {
            Font f = Font.HelveticaOblique;
            return f;
        }
        public static Font GetRptFontBoldItalic()
        {
            Font f = Font.HelveticaBoldOblique;
            return f;
        }
        /// <summary>
        /// Family that matches the fonts above, for elements that take a FontFamily rather than a
        /// single Font.
        /// </summary>
        public static FontFamily GetRptFontFamily()
        {
            FontFamily ff = FontFamily.Helvetica;
            return ff;
        }
        #endregion

        #region document creation, insert, format, etc.
        /// <summary>
        /// Registers the license if one is configured, then returns a document with PDF/A-1b output
        /// and author and title metadata taken from the arguments. A section is already open, so
        /// added pages have a section to fall into.
        /// </summary>
        public static Document CreateDoc(string rptTitle, string uid)
        {
            // AddLicense only needs to be done once per application
            // but fails without license if we try in static constructor
            if (!string.IsNullOrWhiteSpace(CeteLicense))
            {
                Document.AddLicense(CeteLicense);
            }

            Document pdfDoc = new Document()
            {
                Author = uid,
                CompressionLevel = 9,               // <== default
                Creator = "Example Reports Inc.",
                InitialPage = 1,
                InitialPageMode = PageMode.UseNone, // <== default
                InitialPageZoom = PageZoom.FitPage, // <== default
                PdfFormat = PdfFormat.PdfA1b,
                PdfVersion = PdfVersion.v1_4,       // <== 1.4 required for PdfA1b compliance
                Producer = "Example Reports Inc.",
                Title = rptTitle
            };

            // This first section is unnumbered. AddPageToDoc opens a numeric section later, at
            // page 1 or page 2, so pages before that point carry no page numbers.
            pdfDoc.Sections.Begin(NumberingStyle.None);
            return pdfDoc;
        }
        /// <summary>
        /// Core page builder. It sets the margins from pdfOpts, stacks a header table at the top of
        /// the body and a footer table at the bottom, and throws if they do not fit. It returns a
        /// DataPage that records the free body area and every argument, so AddPageToDoc can rebuild
        /// the same layout on the next page.
        /// </summary>
        public static DataPage CreatePage(string[] header,
                                       PageOrientation orient,
                                       Font headFont, int headfontSizePts,
                                       Font footFont, int footfontSizePts,
                                       PdfOptionsData pdfOpts,
                                       bool inclHeader,
                                       bool inclFooter,
                                       string sysRelNo,
                                       bool setPageNoOffset,
                                       float pgHeightReduction,
                                       bool headerUnderline,
                                       bool footerUnderline,
                                       PageSize pageSize,
                                       Color headerTextColor,
                                       Color footerTextColor,
                                       Color headerBackgroundShadeColor)
        {
            // This Page instance is replaced in both branches below; only the orientation-specific
            // one is kept.
            Page pg = new Page();
            // MARGINS is read as four values in left, top, right, bottom order for portrait.
            // Example: MARGINS {10,20,30,40} gives left 10, top 20, right 30, bottom 40.
            if (orient == PageOrientation.Portrait)
            {
                pg = new Page(pageSize, PageOrientation.Portrait);
                pg.Dimensions.LeftMargin = System.Convert.ToInt32(pdfOpts.MARGINS[0]);
                pg.Dimensions.TopMargin = System.Convert.ToInt32(pdfOpts.MARGINS[1]);
                pg.Dimensions.RightMargin = System.Convert.ToInt32(pdfOpts.MARGINS[2]);
                pg.Dimensions.BottomMargin = System.Convert.ToInt32(pdfOpts.MARGINS[3]);
            }
            else
            {
                pg = new Page(pageSize, PageOrientation.Landscape);
                // Landscape shifts the four values one place: the same {10,20,30,40} gives left
                // 40, top 10, right 20, bottom 30.
                pg.Dimensions.LeftMargin = System.Convert.ToInt32(pdfOpts.MARGINS[3]);
                pg.Dimensions.TopMargin = System.Convert.ToInt32(pdfOpts.MARGINS[0]);
                pg.Dimensions.RightMargin = System.Convert.ToInt32(pdfOpts.MARGINS[1]);
                pg.Dimensions.BottomMargin = System.Convert.ToInt32(pdfOpts.MARGINS[2]);
            }

            // Margins larger than the page would leave a negative body, so this fails early with a
            // message instead of producing a broken layout.
            if (pg.Dimensions.Height < pg.Dimensions.TopMargin + pg.Dimensions.BottomMargin)
            {
                throw new System.Exception("Top margin + bottom margin exceeds page height!");
            }
            if (pg.Dimensions.Width < pg.Dimensions.LeftMargin + pg.Dimensions.RightMargin)
            {
                throw new System.Exception("Left margin + right margin exceeds page width!");
            }

            // A zero-sized placeholder, so tblHeader.Height reads 0 when no header is included.
            // This keeps the body height and the bodyAdjY arithmetic further down the same in both
            // cases.
            Table2 tblHeader = new Table2(0, 0, 0, 0);
            if (inclHeader)
            {
                // The table starts with the full body size and is later shrunk to its content
                // height. It uses one column as wide as the body.
                tblHeader = new Table2(0, 0, pg.Dimensions.Body.Width, pg.Dimensions.Body.Height,
                                       headFont, headfontSizePts);
                tblHeader.Columns.Add(pg.Dimensions.Body.Width);
                tblHeader.CellDefault.TextColor = headerTextColor;
                tblHeader.CellDefault.Underline = headerUnderline;
                tblHeader.CellDefault.Align = TextAlign.Center;
                // Each non-empty header line becomes one centered row of at least the header font
                // size in height; null and empty entries are skipped.
                foreach (string s in header)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        tblHeader.Rows.Add(headfontSizePts).Cells.Add(s);
                    }
                }
                tblHeader.Border.LineStyle = LineStyle.None;
                tblHeader.Border.Width = 0;
                tblHeader.CellDefault.Border.LineStyle = LineStyle.None;
                // Shrinks the table to its content. This height is what bodyAdjY starts at, and
                // the footer and background-image padding depend on it.
                tblHeader.Height = tblHeader.GetRequiredHeight();
                if (tblHeader.Height > pg.Dimensions.Body.Height)
                {
                    throw new System.Exception("Top margin + bottom margin + header height exceeds page height!");
                }
                // When SUPPHEAD_BOX_SHADE is false, the header gets both a background shade and a
                // rectangle outline; when true, both are left out.
                if (!pdfOpts.SUPPHEAD_BOX_SHADE)
                {
                    tblHeader.BackgroundColor = headerBackgroundShadeColor;
                }
                pg.Elements.Add(tblHeader);
                if (!pdfOpts.SUPPHEAD_BOX_SHADE)
                {
                    // The outline has the table's exact bounds and is added after the table, so it
                    // is drawn around the shaded area.
                    Rectangle rctHeader = new Rectangle(tblHeader.X, tblHeader.Y, tblHeader.Width, tblHeader.Height);
                    pg.Elements.Add(rctHeader);
                }
            }

            // The same zero-height placeholder idea as the header, so tblFooter.Height is 0 when
            // the footer is off.
            Table2 tblFooter = new Table2(0, 0, 0, 0);
            PageNumberingLabel lblPg = null;
            if (inclFooter)
            {
                // Compared against this exact option text; any other PGNOOPTION value, including
                // an empty one, turns page numbering on.
                if (pdfOpts.PGNOOPTION != "Do not number pages")
                {
                    // The page-number label spans the body width and is later put in the last
                    // footer row. Its row is the footer font size high.
                    lblPg = new PageNumberingLabel("Page:%%CP%%", 0, 0, pg.Dimensions.Body.Width, footfontSizePts, footFont, footfontSizePts);
                    
                    if (setPageNoOffset)
                    {
                        // Offsets numbering so pages start at STARTPGNO. For example, STARTPGNO
                        // "5" gives an offset of 4, so the first numbered page shows 5.
                        // Continuation pages built by AddPageToDoc pass false here.
                        lblPg.PageOffset = System.Convert.ToInt32(pdfOpts.STARTPGNO) - 1;
                    }
                }

                // Each optional part is added with a leading space, and the result is trimmed when
                // placed in a row. Example: only the release number "12" enabled gives " v#12",
                // which is placed as "v#12".
                StringBuilder sbFooter = new StringBuilder();
                if (pdfOpts.INCLCURRDT)
                {
                    sbFooter.Append(" " + DateTime.Today.ToShortDateString());
                }
                if (pdfOpts.INCLCURRTIME)
                {
                    sbFooter.Append(" " + DateTime.Now.ToShortTimeString());
                }
                if (pdfOpts.INCLSYSRELNO && !string.IsNullOrWhiteSpace(sysRelNo))
                {
                    sbFooter.Append(" v#" + sysRelNo);
                }

                tblFooter = new Table2(0, 0, pg.Dimensions.Body.Width, pg.Dimensions.Body.Height,
                                       footFont, footfontSizePts);
                tblFooter.Border.LineStyle = LineStyle.None;
                tblFooter.CellDefault.Border.LineStyle = LineStyle.None;
                tblFooter.CellDefault.TextColor = footerTextColor;
                tblFooter.CellDefault.Underline = footerUnderline;
                TextAlign ta = TextAlign.Center;
                // Only the exact texts "Left" and "Right" change the alignment; any other
                // FOOTERJUST value stays centered. The page-number label uses the same alignment.
                switch (pdfOpts.FOOTERJUST)
                {
                    case "Left":
                        ta = TextAlign.Left;
                        break;
                    case "Right":
                        ta = TextAlign.Right;
                        break;
                }
                tblFooter.CellDefault.Align = ta;
                if (lblPg != null)
                {
                    lblPg.Align = ta;
                }
                tblFooter.Columns.Add(pg.Dimensions.Body.Width);
                // Row order is decided by MLFOOTPOS. "Below 1-line Footer" puts the
                // date/time/version row before the MLFOOTTEXT lines, and "After 1-line Footer"
                // puts it after them. Any other value leaves that row out. Empty MLFOOTTEXT
                // entries are skipped.
                if (pdfOpts.MLFOOTPOS == "Below 1-line Footer")
                {
                    tblFooter.Rows.Add(footfontSizePts).Cells.Add(sbFooter.ToString().Trim());
                }
                foreach (string s in pdfOpts.MLFOOTTEXT)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        tblFooter.Rows.Add(footfontSizePts).Cells.Add(s);
                    }
                }
                if (pdfOpts.MLFOOTPOS == "After 1-line Footer")
                {
                    tblFooter.Rows.Add(footfontSizePts).Cells.Add(sbFooter.ToString().Trim());
                }
                // The page-number row, when present, is always the last footer row.
                if (lblPg != null)
                {
                    tblFooter.Rows.Add(footfontSizePts).Cells.Add(lblPg);
                }
                tblFooter.Height = tblFooter.GetRequiredHeight();
                // The footer must fit in the body height left after the header; the header height
                // is 0 here if the header is excluded.
                if (tblFooter.Height > pg.Dimensions.Body.Height - tblHeader.Height)
                {
                    throw new System.Exception("Top margin + bottom margin + header height + footer height exceeds page height!");
                }
                // Puts the footer's bottom edge on the body's bottom edge. Example: body height
                // 648 and footer height 30 give Y 618.
                tblFooter.Y = pg.Dimensions.Body.Height - tblFooter.Height;
                pg.Elements.Add(tblFooter);
            }


            // bodyAdjHeight is the space between header and footer minus pgHeightReduction.
            // Example: body 648, header 24, footer 30, reduction 7.5 gives 586.5. bodyAdjY starts
            // just below the header. The image holders start empty; AddPageToDoc copies the
            // previous page's image settings into them.
            DataPage dataPage = new DataPage()
            {
                page = pg,
                PgNumLabel = lblPg,
                bodyAdjHeight = pg.Dimensions.Body.Height - (tblHeader.Height + tblFooter.Height + pgHeightReduction),
                bodyAdjWidth = pg.Dimensions.Body.Width,
                bodyAdjX = 0,
                bodyAdjY = tblHeader.Height,

                header = header,
                orient = orient,
                headFont = headFont,
                headfontSizePts = headfontSizePts,
                footFont = footFont,
                footfontSizePts = footfontSizePts,
                pdfOpts = pdfOpts,
                inclHeader = inclHeader,
                inclFooter = inclFooter,
                sysRelNo = sysRelNo,
                pgHeightReduction = pgHeightReduction,
                headerUnderline = headerUnderline,
                footerUnderline = footerUnderline,
                pageSize = pageSize,
                headerTextColor = headerTextColor,
                footerTextColor = footerTextColor,
                headerBackgroundShadeColor = headerBackgroundShadeColor,
    
                headerTable = tblHeader,
                footerTable = tblFooter,

                headerImageData = new HeaderImageData(),
                footerImageData = new FooterImageData(),
                pageBackgroundImageData = new BackgroundImageData()
            };

            return dataPage;
        }
        /// <summary>
        /// Overload that uses Letter size, no underlines, black header and footer text and a light
        /// grey header shade.
        /// </summary>
        public static DataPage CreatePage(string[] header,
                                       PageOrientation orient,
                                       Font headFont, int headfontSizePts,
                                       Font footFont, int footfontSizePts,
                                       PdfOptionsData pdfOpts,
                                       bool inclHeader,
                                       bool inclFooter,
                                       string sysRelNo,
                                       bool setPageNoOffset,
                                       float pgHeightReduction)
        {
            return CreatePage(header, orient, headFont, headfontSizePts, footFont, footfontSizePts, pdfOpts,
                              inclHeader, inclFooter, sysRelNo, setPageNoOffset, pgHeightReduction,
                              false, false, PageSize.Letter, new WebColor("Black"), new WebColor("Black"), Grayscale.LightGrey);
        }
        /// <summary>
        /// Overload that also sets the height reduction to three quarters of the footer font size,
        /// for example 7.5 points for a 10-point footer.
        /// </summary>
        public static DataPage CreatePage(string[] header,
                                       PageOrientation orient,
                                       Font headFont, int headfontSizePts,
                                       Font footFont, int footfontSizePts,
                                       PdfOptionsData pdfOpts,
                                       bool inclHeader,
                                       bool inclFooter,
                                       string sysRelNo,
                                       bool setPageNoOffset)
        {
            return CreatePage(header, orient, headFont, headfontSizePts, footFont, footfontSizePts, pdfOpts, 
                              inclHeader, inclFooter, sysRelNo, setPageNoOffset, (float)(0.75 * footfontSizePts),
                              false, false, PageSize.Letter, new WebColor("Black"), new WebColor("Black"), Grayscale.LightGrey);
        }

        /// <summary>
        /// Moves the cursor down by pgEltHeight and shrinks the remaining height, clamped at 0.
        /// bodyAdjY itself is not clamped. Example: bodyAdjY 24 and bodyAdjHeight 100, then an
        /// element of 30, give 54 and 70.
        /// </summary>
        private static void AdjBodyYDim(ref DataPage dataPage, float pgEltHeight)
        {
            // we assume that it is ASSERTED that bodyAdjY+pgEltOffsetY+pgEltHeight <= dataPage.bodyAdjHeight
            dataPage.bodyAdjY = dataPage.bodyAdjY + pgEltHeight;
            dataPage.bodyAdjHeight = System.Math.Max(0, dataPage.bodyAdjHeight - pgEltHeight);
        }
        /// <summary>
        /// If the gap does not fit, the page is closed and the same gap is reserved at the top of
        /// the new page instead. Otherwise the cursor simply moves down.
        /// </summary>
        public static void AddVerticalSpaceToPage(ref Document doc, ref DataPage dataPage, float VerticalSpacePoints)
        {
            if (VerticalSpacePoints > dataPage.bodyAdjHeight)
            {
                AddPageToDoc(ref doc, ref dataPage, VerticalSpacePoints);
            }
            else
            {
                AdjBodyYDim(ref dataPage, VerticalSpacePoints);
            }
        }

        /// <summary>
        /// Commits the current page to the document and starts page numbering when needed. It then
        /// replaces dataPage with a fresh page built from the stored arguments, applies the
        /// previous page's images to it, and reserves SpaceAtTopOfNewPgPts. Callers must keep using
        /// the replaced dataPage, because the old Page object now belongs to the document.
        /// </summary>
        public static void AddPageToDoc(ref Document doc, ref DataPage dataPage, float SpaceAtTopOfNewPgPts)
        {
            doc.Pages.Add(dataPage.page);
            // A numeric section is opened at most once. With INCLPGNOONPG1 it opens when the first
            // page is added. Otherwise it opens when the second page is added, so page 1 stays in
            // the unnumbered section opened by CreateDoc.
            if (dataPage.pdfOpts.PGNOOPTION != "Do not number pages")
            {
                if (dataPage.pdfOpts.INCLPGNOONPG1 && doc.Pages.Count == 1)
                {
                    doc.Sections.Begin(NumberingStyle.Numeric);
                }
                else if (!dataPage.pdfOpts.INCLPGNOONPG1 && doc.Pages.Count == 2)
                {
                    doc.Sections.Begin(NumberingStyle.Numeric);
                }
            }

            // The image settings are saved before dataPage is replaced, because CreatePage gives
            // the new page empty image holders.
            BackgroundImageData bckgdImgData = dataPage.pageBackgroundImageData;
            HeaderImageData headerImageData = dataPage.headerImageData;
            FooterImageData footerImageData = dataPage.footerImageData;
            // setPageNoOffset is false for continuation pages, so only the first page's label gets
            // the STARTPGNO offset.
            dataPage = CreatePage(dataPage.header, dataPage.orient, dataPage.headFont, dataPage.headfontSizePts,
                                  dataPage.footFont, dataPage.footfontSizePts,
                                  dataPage.pdfOpts, dataPage.inclHeader, dataPage.inclFooter,
                                  dataPage.sysRelNo, false, dataPage.pgHeightReduction,
                                  dataPage.headerUnderline, dataPage.footerUnderline, dataPage.pageSize,
                                  dataPage.headerTextColor, dataPage.footerTextColor, dataPage.headerBackgroundShadeColor);
            // the page to add here is never the last page and therefore the set... calls are needed here:            
            /// place image onto page background:
            SetPageBackgroundImage(ref dataPage, bckgdImgData.imgData, bckgdImgData.posWithinMargins,
                                   bckgdImgData.lPadding, bckgdImgData.tPadding,
                                   bckgdImgData.rPadding, bckgdImgData.bPadding);

            /// place image onto page header table:
            SetPageHeaderImage(ref dataPage, headerImageData.imgData,
                          headerImageData.horizAlign, headerImageData.vertiAlign, headerImageData.maxHeight, headerImageData.maxWidth);

            /// place image onto page footer table:
            SetPageFooterImage(ref dataPage, footerImageData.imgData,
                          footerImageData.horizAlign, footerImageData.vertiAlign, footerImageData.maxHeight, footerImageData.maxWidth);

            // A zero or negative gap leaves the new page's cursor just below the header.
            if (SpaceAtTopOfNewPgPts > 0)
            {
                AdjBodyYDim(ref dataPage, SpaceAtTopOfNewPgPts);
            }
        }
        /// <summary>
        /// Rounds the requirement up before comparing. Example: 99.2 points required and 99.5
        /// remaining gives 100 &gt; 99.5, so a new page is started.
        /// </summary>
        public static void AddPgIfNoVertSpaceOnCurrPage(ref Document doc, ref DataPage dataPage, float reqdVertSpacePts, float SpaceAtTopOfNewPgPts)
        {
            if (System.Math.Ceiling(reqdVertSpacePts) > dataPage.bodyAdjHeight)
            {
                AddPageToDoc(ref doc, ref dataPage, SpaceAtTopOfNewPgPts);
            }
        }

        /// <summary>
        /// Aligns the text area horizontally, optionally moves it whole to a new page, then places
        /// it at the cursor. Text that does not fit is split across as many new pages as needed.
        /// </summary>
        public static void AddTextAreaToDoc(ref Document doc, ref DataPage dataPage, TextArea textArea, float SpaceAtTopOfContPagePts,  bool newPageIfNoFullFitOnCurrPage, Align align)
        {
            // x coord: align
            textArea.X = GetAdjXToAlignElt(ref dataPage, textArea, align);

            // Sets Height to the full required height first, so the whole-fit check below measures
            // all of the text.
            textArea.Height = textArea.GetRequiredHeight();
            if (newPageIfNoFullFitOnCurrPage)
            {
                // When requested, a text area that does not fit entirely moves to a new page
                // before any part is placed. If it is taller than a whole page it still splits
                // below.
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, textArea.GetRequiredHeight(), SpaceAtTopOfContPagePts);
            }

            // y coord: split overflow to new page
            while (textArea != null)
            {
                // The minimum of 10 points avoids placing a sliver of text at the bottom of an
                // almost full page.
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, 10f, SpaceAtTopOfContPagePts); 
                //at least 10 pts height of original textarea on this (new) page
                textArea.Height = System.Math.Min(dataPage.bodyAdjHeight, textArea.GetRequiredHeight());
                // The height was just clipped to the space left, so the element ends at the
                // footer; the part that does not fit comes back from the overflow call below.
                textArea.Y = dataPage.bodyAdjY;
                dataPage.page.Elements.Add(textArea);
                AdjBodyYDim(ref dataPage, textArea.Height);
                // Gets the part of the text that did not fit, or null when all of it was placed.
                // Each remaining part gets a new page with SpaceAtTopOfContPagePts reserved.
                textArea = textArea.GetOverflowTextArea();
                if (textArea != null)
                {
                    AddPageToDoc(ref doc, ref dataPage, SpaceAtTopOfContPagePts);
                }
            }

        }
        /// <summary>
        /// Places an image at the cursor without splitting it. The image is scaled within maxWidth
        /// and maxHeight, aligned horizontally, and moved to a new page when requested or when less
        /// than 10 points remain.
        /// </summary>
        public static void AddInlineImageToDoc(ref Document doc, ref DataPage dataPage, ceTe.DynamicPDF.Imaging.ImageData imgData, float SpaceAtTopOfContPagePts,  bool newPageIfNoFullFitOnCurrPage, Align align, float maxWidth, float maxHeight)
        {
            // x coord: align
            ceTe.DynamicPDF.PageElements.Image image = new ceTe.DynamicPDF.PageElements.Image(imgData, 0, 0);
            // Bounds are set before alignment, so GetAdjXToAlignElt sees the scaled width.
            image.SetBounds(maxWidth, maxHeight);
            image.X = GetAdjXToAlignElt(ref dataPage, image, align);
            if (newPageIfNoFullFitOnCurrPage)
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, image.Height, SpaceAtTopOfContPagePts);
            }

            // y coord: don't split image to new page
            AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, 10f, SpaceAtTopOfContPagePts);
                //at least 10 pts height of original image on this (new) page
            maxHeight = System.Math.Min(dataPage.bodyAdjHeight, maxHeight);
            // maxHeight was just clipped to the space left on the page, so the second SetBounds
            // call below shrinks the image instead of letting it run past the footer.
            image.Y = dataPage.bodyAdjY;
            // this should be enough, for some reason the Height property of an image element
            // does not update correctly in a way that allows setBounds to work correctly otherwise:
            image.SetBounds(maxWidth, maxHeight);
            dataPage.page.Elements.Add(image);
            // The cursor moves by the image's final scaled height.
            AdjBodyYDim(ref dataPage, image.Height);
        }
        /// <summary>
        /// Places an image at absolute coordinates on the current page. It does not use or move the
        /// cursor and never starts a new page; doc is not used.
        /// </summary>
        public static void AddImageToDoc(ref Document doc, ref DataPage dataPage, ceTe.DynamicPDF.Imaging.ImageData imgData, float maxWidth, float maxHeight, float horizX, float vertiY)
        {
            ceTe.DynamicPDF.PageElements.Image image = new ceTe.DynamicPDF.PageElements.Image(imgData, horizX, vertiY);
            image.SetBounds(maxWidth, maxHeight);
            dataPage.page.Elements.Add(image);
        }
        /// <summary>
        /// Same placement and overflow flow as AddTextAreaToDoc, for formatted text areas.
        /// </summary>
        public static void AddFormattedTextAreaToDoc(ref Document doc, ref DataPage dataPage, FormattedTextArea fta, float SpaceAtTopOfContPagePts,  bool newPageIfNoFullFitOnCurrPage, Align align)
        {
            // x coord: align
            fta.X = GetAdjXToAlignElt(ref dataPage, fta, align);

            fta.Height = fta.GetRequiredHeight();
            if (newPageIfNoFullFitOnCurrPage)
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, fta.GetRequiredHeight(), SpaceAtTopOfContPagePts);
            }

            // y coord: split overflow to new page
            while (fta != null)
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, 10f, SpaceAtTopOfContPagePts); 
                //at least 10 pts height of original fta on this (new) page
                fta.Height = System.Math.Min(dataPage.bodyAdjHeight, fta.GetRequiredHeight());
                fta.Y = dataPage.bodyAdjY;
                dataPage.page.Elements.Add(fta);
                AdjBodyYDim(ref dataPage, fta.Height);
                // Gets the formatted text that did not fit, or null when done. Each remaining part
                // goes on a new page.
                fta = fta.GetOverflowFormattedTextArea();
                if (fta != null)
                {
                    AddPageToDoc(ref doc, ref dataPage, SpaceAtTopOfContPagePts);
                }
            }

        }
        /// <summary>
        /// Same placement and overflow flow as AddTextAreaToDoc, for unordered lists.
        /// </summary>
        public static void AddUnorderedListToDoc(ref Document doc, ref DataPage dataPage, UnorderedList uol, float SpaceAtTopOfContPagePts,  bool newPageIfNoFullFitOnCurrPage, Align align)
        {
            // x coord: align
            uol.X = GetAdjXToAlignElt(ref dataPage, uol, align);

            uol.Height = uol.GetRequiredHeight();
            if (newPageIfNoFullFitOnCurrPage)
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, uol.GetRequiredHeight(), SpaceAtTopOfContPagePts);
            }

            // y coord: split overflow to new page
            while (uol != null)
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, 10f, SpaceAtTopOfContPagePts); 
                    //at least 10 pts height of original list on this (new) page
                uol.Height = System.Math.Min(dataPage.bodyAdjHeight, uol.GetRequiredHeight());
                uol.Y = dataPage.bodyAdjY;
                dataPage.page.Elements.Add(uol);
                AdjBodyYDim(ref dataPage, uol.Height);
                // Gets the list items that did not fit, or null when the whole list has been
                // placed.
                uol = uol.GetOverFlowList();
                if (uol != null)
                {
                    AddPageToDoc(ref doc, ref dataPage, SpaceAtTopOfContPagePts);
                }
            }
        }
        /// <summary>
        /// Same placement and overflow flow as AddTextAreaToDoc, for ordered lists.
        /// </summary>
        public static void AddOrderedListToDoc(ref Document doc, ref DataPage dataPage, OrderedList ol, float SpaceAtTopOfContPagePts,  bool newPageIfNoFullFitOnCurrPage, Align align)
        {
            // x coord: align
            ol.X = GetAdjXToAlignElt(ref dataPage, ol, align);

            ol.Height = ol.GetRequiredHeight();
            if (newPageIfNoFullFitOnCurrPage)
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, ol.GetRequiredHeight(), SpaceAtTopOfContPagePts);
            }

            // y coord: split overflow to new page
            while (ol != null)
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, 10f, SpaceAtTopOfContPagePts); 
                //at least 10 pts height of original list on this (new) page
                ol.Height = System.Math.Min(dataPage.bodyAdjHeight, ol.GetRequiredHeight());
                ol.Y = dataPage.bodyAdjY;
                dataPage.page.Elements.Add(ol);
                AdjBodyYDim(ref dataPage, ol.Height);
                // Gets the remaining items, or null when done; each remaining part goes on a new
                // page.
                ol = ol.GetOverFlowList();
                if (ol != null)
                {
                    AddPageToDoc(ref doc, ref dataPage, SpaceAtTopOfContPagePts);
                }
            }
        }
        /// <summary>
        /// Applies the gridline option and alignment, then places the table at the cursor,
        /// splitting its rows across new pages as needed. The border settings change the caller's
        /// table object.
        /// </summary>
        public static void AddTable2ToDoc(ref Document doc, ref DataPage dataPage, Table2 table, float SpaceAtTopOfContPagePts,  bool newPageIfNoFullFitOnCurrPage, Align align)
        {   
            // gridlines (borders) and other document-level user options
            if (dataPage.pdfOpts.SUPPGRIDLINES)
            {
                // With SUPPGRIDLINES set, both the table border and the cell borders are turned
                // off.
                table.Border.LineStyle = LineStyle.None;
                table.CellDefault.Border.LineStyle = LineStyle.None;
            }
            else
            {
                // thin table default border:
                // .5 point causes completely black table rendering
                // (tbl and cell supps are nice but can't get further granularity to get thinner borders)
                table.Border.Width = .05f;
                table.CellDefault.Border.Width = .05f;
            }

            // x coord: align
            table.X = GetAdjXToAlignElt(ref dataPage, table, align);

            table.Height = table.GetRequiredHeight();
            // The single '|' evaluates both sides. The whole-fit check also runs when the visible
            // row count is below two plus the repeated header row count. Example: one repeated
            // header row and two visible rows gives 2 < 3, so the check runs even if
            // newPageIfNoFullFitOnCurrPage is false.
            if (newPageIfNoFullFitOnCurrPage | (table.GetVisibleRowCount() <  2+table.RepeatColumnHeaderCount))
            {
                AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, table.GetRequiredHeight(), SpaceAtTopOfContPagePts);
            }

            // y coord: split table overflow to new page
            table.Height = System.Math.Min(dataPage.bodyAdjHeight, table.GetRequiredHeight());

            // Unlike the text methods, this loop has no 10-point minimum; a continuation table
            // starts at whatever space remains, which is the full body after a new page.
            while (table != null)
            {
                // Recomputed on each pass because both the remaining space and the table (now its
                // overflow rows) change.
                table.Height = System.Math.Min(dataPage.bodyAdjHeight, table.GetRequiredHeight());
                table.Y = dataPage.bodyAdjY;
                dataPage.page.Elements.Add(table);
                AdjBodyYDim(ref dataPage, table.Height);
                // Gets a table holding the rows that did not fit, or null when every row has been
                // placed.
                table = table.GetOverflowRows();
                if (table != null)
                {
                    AddPageToDoc(ref doc, ref dataPage, SpaceAtTopOfContPagePts);
                }
            }
        }
        /// <summary>
        /// Charts keep their own Height and are never split. A chart that does not fit goes whole
        /// to a new page, with the usual top spacing.
        /// </summary>
        public static void AddChartToDoc(ref Document doc, ref DataPage dataPage, ceTe.DynamicPDF.PageElements.Charting.Chart chart, float SpaceAtTopOfContPagePts,  Align align)
        {
            // x coord: align
            chart.X = GetAdjXToAlignElt(ref dataPage, chart, align);

            // y don't split charts to new pages
            AddPgIfNoVertSpaceOnCurrPage(ref doc, ref dataPage, chart.Height, SpaceAtTopOfContPagePts);
            
            chart.Y = dataPage.bodyAdjY;
            dataPage.page.Elements.Add(chart);
            AdjBodyYDim(ref dataPage, chart.Height);
        }
        /// <summary>
        /// Turns the label into a TextArea as wide as its measured text, copying its style, so it
        /// can use the paging logic of AddTextAreaToDoc. The font size is cast to int for
        /// measuring, so 10.5 is measured as 10.
        /// </summary>
        public static void AddLabelToDoc(ref Document doc, ref DataPage dataPage, Label label, float SpaceAtTopOfContPagePts, bool newPageIfNoFullFitOnCurrPage, Align align)
        {
            // convert label to text area
            float width = MeasureText(label.Text, label.Font, (int)label.FontSize);
            TextArea ta = new TextArea(label.Text, label.X, label.Y, width, label.Height, label.Font, label.FontSize, label.Align, label.TextColor);
            ta.Angle = label.Angle;
            ta.ID = label.ID;
            ta.RightToLeft = label.RightToLeft;
            ta.Underline = label.Underline;
            ta.VAlign = label.VAlign;
            ta.TextColor = label.TextColor;
            ta.Height = ta.GetRequiredHeight();
            AddTextAreaToDoc(ref doc, ref dataPage, ta, SpaceAtTopOfContPagePts, newPageIfNoFullFitOnCurrPage, align);
        }
        #endregion

        /// <summary>
        /// Returns the X offset for an element in the body area. Width and X come from exact type
        /// matches only, so subclasses and other types fall to the else branch. That branch uses
        /// the full body width, which makes center and right give 0.
        /// </summary>
        public static float GetAdjXToAlignElt(ref DataPage dataPage, PageElement pageElement, Align align)
        {
            System.Type t = pageElement.GetType();
            float eltWidth = 0;
            float eltX = 0;
            if (t == typeof(ceTe.DynamicPDF.PageElements.Charting.Chart))
            {
                eltWidth = ((ceTe.DynamicPDF.PageElements.Charting.Chart)pageElement).Width;
                eltX = ((ceTe.DynamicPDF.PageElements.Charting.Chart)pageElement).X;
            }
            else if (t == typeof(Label))
            {
                eltWidth = ((Label)pageElement).Width;
                eltX = ((Label)pageElement).X;
            }
            else if (t == typeof(TextArea))
            {
                eltWidth = ((TextArea)pageElement).Width;
                eltX = ((TextArea)pageElement).X;
            }
            else if (t == typeof(Table2))
            {
                eltWidth = ((Table2)pageElement).Width;
                eltX = ((Table2)pageElement).X;
            }
            else if (t == typeof(FormattedTextArea))
            {
                eltWidth = ((FormattedTextArea)pageElement).Width;
                eltX = ((FormattedTextArea)pageElement).X;
            }
            else if (t == typeof(UnorderedList))
            {
                eltWidth = ((UnorderedList)pageElement).Width;
                eltX = ((UnorderedList)pageElement).X;
            }
            else if (t == typeof(OrderedList))
            {
                eltWidth = ((OrderedList)pageElement).Width;
                eltX = ((OrderedList)pageElement).X;
            }
            else if (t == typeof(ceTe.DynamicPDF.PageElements.Image))
            {
                eltWidth = ((ceTe.DynamicPDF.PageElements.Image)pageElement).Width;
                eltX = ((ceTe.DynamicPDF.PageElements.Image)pageElement).X;
            }
            else
            {
                eltWidth = dataPage.bodyAdjWidth;
                eltX = dataPage.bodyAdjX;
            }

            float adjX = 0;
            switch (align)
            {
                // Example with body width 540 and element width 200: Center gives 170 and Right
                // gives 340. An element wider than the body gives 0 for both.
                case Align.Center:
                    adjX = 0.5f*System.Math.Max(0, dataPage.bodyAdjWidth - eltWidth);
                    break;
                case Align.Right:
                    adjX = System.Math.Max(0, dataPage.bodyAdjWidth - eltWidth);
                    break;
                // Left keeps the element's own X but limits it to the body. With body width 540
                // and element width 200, X 400 becomes 340 and X -5 becomes 0. bodyAdjX is then
                // subtracted; CreatePage sets it to 0.
                case Align.Left:
                    adjX = System.Math.Min(eltX, dataPage.bodyAdjWidth - eltWidth);
                    adjX = System.Math.Max(0, adjX);                           
                    adjX = adjX - dataPage.bodyAdjX;
                    adjX = System.Math.Max(0, adjX); //just to make sure...
                    break;
            }
            // Rounds down to whole points, for example 170.5 to 170.
            adjX = (float)System.Math.Floor(adjX);
                //floor appears unnecessary here, but just in case...
            return adjX;
        }
        /// <summary>
        /// Adds columns in order. Zero and positive entries are fixed widths. Negative entries
        /// share the width left over after the positive ones, in proportion to their size.
        /// table.Width must already be set.
        /// </summary>
        public static void AddTable2Columns(ref Table2 table, float[] colwidths)
        {
            float valNeg = 0;
            float valPos = 0;
            foreach (float colwidth in colwidths)
            {
                valPos = valPos + System.Math.Max(0, colwidth);
                valNeg = valNeg + System.Math.Min(0, colwidth);
            }

            foreach (float colwidth in colwidths)
            {
                // Example: table width 500 and widths {100, -1, -3} give valPos 100 and valNeg -4,
                // so 400 points are left. -1 becomes (-1*400)/-4 = 100 and -3 becomes 300.
                float valToUse = colwidth;
                if (colwidth < 0)
                {
                    // eg, calc abs val of width at right of neg column as unevaluated fraction of table width
                    valToUse = (colwidth * (table.Width - valPos)) / (valNeg);
                }
                table.Columns.Add(valToUse);
            }
        }

        /// <summary>
        /// Records the background settings on dataPage so AddPageToDoc can repeat them, then adds
        /// the image when imgData is not null. A null image clears the setting for later pages.
        /// </summary>
        public static void SetPageBackgroundImage(ref DataPage dataPage, ceTe.DynamicPDF.Imaging.ImageData imgData, bool posWithinMargins,
                                                  int lPadding, int tPadding, int rPadding, int bPadding)
        {
            dataPage.pageBackgroundImageData.imgData = imgData;
            dataPage.pageBackgroundImageData.posWithinMargins = posWithinMargins;
            dataPage.pageBackgroundImageData.lPadding = lPadding;
            dataPage.pageBackgroundImageData.tPadding = tPadding;
            dataPage.pageBackgroundImageData.rPadding = rPadding;
            dataPage.pageBackgroundImageData.bPadding = bPadding;

            if (dataPage.pageBackgroundImageData.imgData != null)
            {
                BackgroundImage bckgdImg = new BackgroundImage(dataPage.pageBackgroundImageData.imgData);
                bckgdImg.UseMargins = dataPage.pageBackgroundImageData.posWithinMargins;
                bckgdImg.LeftPadding = dataPage.pageBackgroundImageData.lPadding;
                // The top and bottom padding are pushed past the header and footer plus one point.
                // The heights are truncated to int: tPadding 5 and a header of 24.6 give 5 + 1 +
                // 24 = 30.
                bckgdImg.TopPadding = dataPage.pageBackgroundImageData.tPadding +1 + (int)(dataPage.headerTable.Height);
                bckgdImg.RightPadding = dataPage.pageBackgroundImageData.rPadding;
                bckgdImg.BottomPadding = dataPage.pageBackgroundImageData.bPadding +1 + (int)(dataPage.footerTable.Height);

                dataPage.page.Elements.Add(bckgdImg);
            }

        }
        /// <summary>
        /// Records the header image settings even when there is no header, so later pages inherit
        /// them. The image is drawn only when the page has a header and imgData is not null. It is
        /// scaled to fit inside the header table with a 0.75-point inset on each side.
        /// </summary>
        public static void SetPageHeaderImage(ref DataPage dataPage, ceTe.DynamicPDF.Imaging.ImageData imgData,
                                              Align horizAlign, VertiAlign vertiAlign, float maxHeight, float maxWidth)
        {


            dataPage.headerImageData.imgData = imgData;
            dataPage.headerImageData.horizAlign = horizAlign;
            dataPage.headerImageData.vertiAlign = vertiAlign;
            dataPage.headerImageData.maxHeight = maxHeight;
            dataPage.headerImageData.maxWidth = maxWidth;

            if (dataPage.inclHeader)
            {
                if (dataPage.headerImageData.imgData != null)
                {
                    ceTe.DynamicPDF.PageElements.Image imgHeader = new ceTe.DynamicPDF.PageElements.Image(dataPage.headerImageData.imgData, 0, 0);
                    float ptMargin = (float)0.75;
                    // The clipped maximums are stored back on dataPage, so pages rebuilt by
                    // AddPageToDoc start from these smaller limits.
                    dataPage.headerImageData.maxHeight = System.Math.Min(dataPage.headerImageData.maxHeight, dataPage.headerTable.Height - (2 * ptMargin));
                    dataPage.headerImageData.maxWidth = System.Math.Min(dataPage.headerImageData.maxWidth, dataPage.headerTable.Width - (2 * ptMargin));
                    imgHeader.SetBounds(dataPage.headerImageData.maxWidth, dataPage.headerImageData.maxHeight);
                    // The image's Align is set to the horizontal choice, and X is set to the
                    // matching point: the inset left edge, the table's middle or the inset right
                    // edge.
                    imgHeader.Align = dataPage.headerImageData.horizAlign;
                    switch (dataPage.headerImageData.horizAlign)
                    {
                        case Align.Center:
                            imgHeader.X = dataPage.headerTable.X + 0.5f * dataPage.headerTable.Width;
                            break;
                        case Align.Left:
                            imgHeader.X = dataPage.headerTable.X + ptMargin;
                            break;
                        case Align.Right:
                            imgHeader.X = dataPage.headerTable.X + dataPage.headerTable.Width - ptMargin;
                            break;
                    }
                    // Y is computed from the image height after SetBounds. Example: a table at Y 0
                    // with height 40 and an image 20 high gives Center 10, Top 0.75 and Bottom
                    // 19.25.
                    switch (dataPage.headerImageData.vertiAlign)
                    {
                        case VertiAlign.Bottom:
                            imgHeader.Y = dataPage.headerTable.Y + dataPage.headerTable.Height - ptMargin - imgHeader.Height;
                            break;
                        case VertiAlign.Center:
                            imgHeader.Y = dataPage.headerTable.Y + 0.5f * dataPage.headerTable.Height - 0.5f * imgHeader.Height;
                            break;
                        case VertiAlign.Top:
                            imgHeader.Y = dataPage.headerTable.Y + ptMargin;
                            break;
                    }
                    dataPage.page.Elements.Add(imgHeader);
                }
            }
        }
        /// <summary>
        /// Same record-then-draw flow as SetPageHeaderImage, for the footer. There is no inset
        /// here, so the image is limited to the footer table's full size and placed against its
        /// edges.
        /// </summary>
        public static void SetPageFooterImage(ref DataPage dataPage, ceTe.DynamicPDF.Imaging.ImageData imgData,
                                              Align horizAlign, VertiAlign vertiAlign, float maxHeight, float maxWidth)
        {

            dataPage.footerImageData.imgData = imgData;
            dataPage.footerImageData.horizAlign = horizAlign;
            dataPage.footerImageData.vertiAlign = vertiAlign;
            dataPage.footerImageData.maxHeight = maxHeight;
            dataPage.footerImageData.maxWidth = maxWidth;

            if (dataPage.inclFooter)
            {
                if (dataPage.footerImageData.imgData != null)
                {
                    ceTe.DynamicPDF.PageElements.Image imgFooter = new ceTe.DynamicPDF.PageElements.Image(dataPage.footerImageData.imgData, 0, 0);
                    // The clipped maximums are written back, so continuation pages inherit these
                    // limits.
                    dataPage.footerImageData.maxHeight = System.Math.Min(dataPage.footerImageData.maxHeight, dataPage.footerTable.Height);
                    dataPage.footerImageData.maxWidth = System.Math.Min(dataPage.footerImageData.maxWidth, dataPage.footerTable.Width);
                    imgFooter.SetBounds(dataPage.footerImageData.maxWidth, dataPage.footerImageData.maxHeight);
                    imgFooter.Align = dataPage.footerImageData.horizAlign;
                    switch (dataPage.footerImageData.horizAlign)
                    {
                        case Align.Center:
                            imgFooter.X = dataPage.footerTable.X + 0.5f * dataPage.footerTable.Width;
                            break;
                        case Align.Left:
                            imgFooter.X = dataPage.footerTable.X;
                            break;
                        case Align.Right:
                            imgFooter.X = dataPage.footerTable.X + dataPage.footerTable.Width;
                            break;
                    }
                    switch (dataPage.footerImageData.vertiAlign)
                    {
                        case VertiAlign.Bottom:
                            imgFooter.Y = dataPage.footerTable.Y + dataPage.footerTable.Height - imgFooter.Height;
                            break;
                        case VertiAlign.Center:
                            imgFooter.Y = dataPage.footerTable.Y + 0.5f * dataPage.footerTable.Height - 0.5f * imgFooter.Height;
                            break;
                        case VertiAlign.Top:
                            imgFooter.Y = dataPage.footerTable.Y;
                            break;
                    }

                    dataPage.page.Elements.Add(imgFooter);
                }
            }
        }

        /// <summary>
        /// Returns 0 for an empty string without asking the font; otherwise returns the font's
        /// width for the text at the given size.
        /// </summary>
        public static float MeasureText(string text, Font font, int fontSizePts)
        {
            float width = 0;
            if (text.Length > 0)
            {
                width = font.GetTextWidth(text, fontSizePts);
            }
            return width;
        }

        /// <summary>
        /// Returns an empty string if the file exists and opens as a PDF. Otherwise it returns a
        /// message with the exception type name and text, or "File not accessible", followed by the
        /// path in parentheses.
        /// </summary>
        public static string CheckForPwdEncr(string pathToPDF)
        {
            string openMsg = "";
            try
            {
                if (File.Exists(pathToPDF))
                {
                    // The document is built only to see whether opening succeeds; the object is
                    // not used after that.
                    PdfDocument pdf = new PdfDocument(pathToPDF);
                }
                else
                {
                    openMsg = "File not accessible";
                }
            }
            catch (UnauthorizedAccessException eUAE)
            {
                openMsg = eUAE.GetType().Name + ": " + eUAE.Message;
            }
            catch (AccessViolationException eAVE)
            {
                openMsg = eAVE.GetType().Name + ": " + eAVE.Message;
            }
            catch (KeyNotFoundException eKNF)
            {
                openMsg = eKNF.GetType().Name + ": " + eKNF.Message;
            }
            catch (MethodAccessException eMA)
            {
                openMsg = eMA.GetType().Name + ": " + eMA.Message;
            }
            catch (MissingMemberException eMM)
            {
                openMsg = eMM.GetType().Name + ": " + eMM.Message;
            }
            catch (PdfSecurityException ePSE)
            {
                openMsg = ePSE.GetType().Name + ": " + ePSE.Message;
            }
            catch (System.Exception e)
            {
                openMsg = e.GetType().Name + ": " + e.Message;
            }
            if (!string.IsNullOrWhiteSpace(openMsg))
            {
                openMsg = openMsg + " (" + pathToPDF + ")";
            }
            return openMsg;
        }
        /// <summary>
        /// Resets dictPgNos and errMsg. It then strips any '#' open options from the name and loads
        /// the PDF from an HTTP(S) address or from disk. All outline entries, nested ones included,
        /// are collected as title-to-target-page pairs. The result is false with a message when the
        /// file cannot be read or any step throws.
        /// </summary>
        public static bool GetPageNumbersOfBookmarks(string pdfFileName, ref Dictionary<string, int> dictPgNos, ref string errMsg)
        {
            dictPgNos = new Dictionary<string, int>();
            bool ret = true;
            errMsg = "";
            try
            {
                PdfDocument pdfDoc = null;
                if (ret = GetPdfFileNameNoOpenOptions(pdfFileName, ref pdfFileName, ref errMsg))
                {
                    // The check ignores case and looks only at the first four characters, so both
                    // http and https addresses are downloaded.
                    if (pdfFileName.Substring(0, 4).ToUpper() == "HTTP")
                    {
                        WebClient wc = new WebClient();
                        byte[] data = wc.DownloadData(pdfFileName);
                        if (data.Count() <= 0)
                        {
                            ret = false;
                            errMsg = "GetPageNumbersOfBookmarks failed: Cannot access file: " + pdfFileName;
                        }
                        else
                        {
                            using (MemoryStream fs = new MemoryStream(data))
                            {
                                pdfDoc = new PdfDocument(fs);
                            }
                        }
                    }
                    else if (File.Exists(pdfFileName))
                    {
                        pdfDoc = new PdfDocument(pdfFileName);
                    }
                    else
                    {
                        ret = false;
                        errMsg = "GetPageNumbersOfBookmarks failed: Cannot access file: " + pdfFileName;
                    }
                    if (pdfDoc != null)
                    {
                        // Outlines are added only when a document was loaded; on the failure paths
                        // above the dictionary stays empty.
                        OutputOutlines(pdfDoc.Outlines, ref dictPgNos);
                    }
                }

            }
            catch (System.Exception e)
            {
                ret = false;
                errMsg = "GetPageNumbersOfBookMarks failed: " + pdfFileName + ": " + e.Message;
            }

            return ret;
        }
        /// <summary>
        /// Walks one outline level in order and descends into each entry's children.
        /// </summary>
        static private void OutputOutlines(PdfOutlineList pdfOutlines, ref Dictionary<string, int> dictPgNos)
        {
            for (int i = 0; i < pdfOutlines.Count; i++)
            {
                OutputOutline(pdfOutlines[i], ref dictPgNos);
            }
        }
        /// <summary>
        /// Dictionary.Add throws on a repeated title; in GetPageNumbersOfBookmarks that ends in its
        /// catch, which returns false.
        /// </summary>
        static private void OutputOutline(PdfOutline pdfOutline, ref Dictionary<string, int> dictPgNos)
        {
            dictPgNos.Add(pdfOutline.Text, pdfOutline.TargetPageNumber);

            if (pdfOutline.ChildOutlines != null)
            {
                if (pdfOutline.ChildOutlines.Count > 0)
                {
                    OutputOutlines(pdfOutline.ChildOutlines, ref dictPgNos);
                }
            }
        }
        /// <summary>
        /// Looks up one bookmark title. A missing title still returns true, with pgNo set to -1, so
        /// callers must check pgNo as well as the result.
        /// </summary>
        static public bool GetPageNumberOfBookMark(Dictionary<string, int> dictPgNos, string bookMarkName, ref int pgNo, ref string errMsg)
        {
            bool ret = true;
            errMsg = "";
            pgNo = -1;
            try
            {
                if (!dictPgNos.TryGetValue(bookMarkName, out pgNo))
                {
                    pgNo = -1;
                }
            }
            catch (System.Exception e)
            {
                ret = false;
                errMsg = "GetPageNumberOfBookMark failed: " + bookMarkName + ": " + e.Message;
            }

            return ret;
        }
        /// <summary>
        /// Reads the PDF's bookmarks and then looks up one title. The file is read again on every
        /// call.
        /// </summary>
        static public bool GetPageNumberOfBookMark(string pdfFileName, string bookMarkName, ref int pgNo, ref string errMsg)
        {
            bool ret = true;
            errMsg = "";
            pgNo = -1;
            try
            {
                Dictionary<string, int> dictPgNos = new Dictionary<string, int>();
                if (ret = GetPageNumbersOfBookmarks(pdfFileName, ref dictPgNos, ref errMsg))
                {
                    ret = GetPageNumberOfBookMark(dictPgNos, bookMarkName, ref pgNo, ref errMsg);
                }
            }
            catch (System.Exception e)
            {
                ret = false;
                errMsg = "GetPageNumberOfBookMark failed: " + pdfFileName + ": " + bookMarkName + ": " + e.Message;
            }
            return ret;
        }

        /// <summary>
        /// Turning a pdf open-to-bookmark option into an achrobat-safe "Page=" option is important here because ceTe cant cat a complex input filename with bookmarks.
        /// Pass MGR's outdir name type format filename (for page number), NOT just the plain bkmk filename.
        /// </summary>
        public static bool ConvertPdfBookmarkOptionToPageOption(string srcPdfFileName, ref string tgtPdfFileName, ref string errMsg)
        {
            // Replaces each bookmark= option with page= for the bookmark's target page and drops
            // pagemode=bookmarks. Example: "r.pdf#pagemode=bookmarks&bookmark=Intro", with Intro
            // on page 3, becomes "r.pdf#page=3". Other options are kept in order.
            bool ret = true;
            errMsg = "";

            tgtPdfFileName = srcPdfFileName;
            try
            {
                // Names without ".PDF#" (any case) are returned unchanged, because tgtPdfFileName
                // was already set to the source name.
                if (srcPdfFileName.ToUpper().Contains(".PDF#"))
                {
                    string[] openOptArr = new string[0];

                    // open options on the orig file will be lost in the conversion if we don't tease them out and put them back on later:
                    if (ret = GetPdfFileNameNoOpenOptions(srcPdfFileName, ref tgtPdfFileName, ref errMsg))
                    {

                        string pdfOpenOptions = "";
                        if (GetPdfFileNameOpenOptions(srcPdfFileName, ref pdfOpenOptions, ref errMsg))
                        {
                            // Turning '#' into '&' lets a single Split handle both the leading '#'
                            // and the '&' separators. The empty piece before the leading '#' is
                            // then removed by the filter that follows.
                            pdfOpenOptions = pdfOpenOptions.Replace('#', '&');
                            openOptArr = pdfOpenOptions.Split('&');
                            openOptArr = openOptArr.Where(x => !String.IsNullOrWhiteSpace(x)).ToArray();
                            //remove existing page mode as set to "bookmark":
                            openOptArr = openOptArr.Where(x => string.Compare(x, "pagemode=bookmarks", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase) != 0).ToArray();

                            for (int i = 0; i < openOptArr.Count(); i++)
                            {
                                if (-1 != openOptArr[i].IndexOf("bookmark=", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int pgNo = 0;
                                    // The bookmark is looked up in the file named without options.
                                    // A title that is not found gives "page=-1". A lookup that
                                    // fails leaves an empty option in that place.
                                    if (GetPageNumberOfBookMark(tgtPdfFileName, openOptArr[i].Substring("bookmark=".Length), ref pgNo, ref errMsg))
                                    {
                                        openOptArr[i] = "page=" + pgNo.ToString();
                                    }
                                    else
                                    {
                                        openOptArr[i] = "";
                                    }
                                }
                            }
                        }

                        // Rebuilds the name: the first option follows '#' and every later option
                        // follows '&'. With no options left, the name has no '#' at all.
                        for (int i = 0; i < openOptArr.Count(); i++)
                        {
                            if (i == 0)
                            {
                                tgtPdfFileName = tgtPdfFileName + "#";
                            }
                            else
                            {
                                tgtPdfFileName = tgtPdfFileName + "&";
                            }
                            tgtPdfFileName = tgtPdfFileName + openOptArr[i];
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                ret = false;
                errMsg = "ConvertPdfBookmarkOptionToPageOption failed: " + e.Message;
            }
            return ret;
        }
        /// <summary>
        /// Keeps everything before the first '#'. A name without '#' is returned whole, for example
        /// "a.pdf#page=2" becomes "a.pdf".
        /// </summary>
        public static bool GetPdfFileNameNoOpenOptions(string srcPdfFileName, ref string tgtPdfFileName, ref string errMsg)
        {
            bool ret = true;
            errMsg = "";
            tgtPdfFileName = srcPdfFileName;
            try
            {
                string[] nameArr = srcPdfFileName.Split('#');
                tgtPdfFileName = nameArr[0];
            }
            catch (System.Exception e)
            {
                ret = true;
                errMsg = "GetPdfFileNameNoOpenOptions failed: " + e.Message;
            }

            return ret;
        }
        /// <summary>
        /// Checks for a ".pdf" ending (any case) after removing open options, so "A.PDF#page=2"
        /// counts as a PDF name.
        /// </summary>
        public static bool CheckFileNameForPdfExtn(string fileName, ref bool isPdfFileName, ref string errMsg)
        {
            bool ret = true;
            errMsg = "";
            isPdfFileName = false;
            try
            {
                string fileNameNoOpenOptions = "";
                if (GetPdfFileNameNoOpenOptions(fileName, ref fileNameNoOpenOptions, ref errMsg))
                {
                    isPdfFileName = fileNameNoOpenOptions.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase);
                }
            }
            catch (System.Exception e)
            {
                ret = false;
                errMsg = "CheckFileNameForPdfExtn failed: " + e.Message;
            }

            return ret;
        }
        /// <summary>
        /// Returns '#' plus the text between the first and second '#', or an empty string when
        /// there is no '#'. Example: "a.pdf#x&amp;y" gives "#x&amp;y".
        /// </summary>
        public static bool GetPdfFileNameOpenOptions(string pdfFileName, ref string pdfOpenOptions, ref string errMsg)
        {
            bool ret = true;
            errMsg = "";
            pdfOpenOptions = "";
            try
            {
                string plainPdfFileName = "";
                if (GetPdfFileNameNoOpenOptions(pdfFileName, ref plainPdfFileName, ref errMsg))
                {
                    // The name is longer than its option-free part only when a '#' is present, so
                    // the character at that position is always the first '#'.
                    if (pdfFileName.Length > plainPdfFileName.Count())
                    {
                        if ("#" == pdfFileName.Substring(plainPdfFileName.Count(), 1))
                        {
                            string[] nameArr = pdfFileName.Split('#');
                            pdfOpenOptions = "#" + nameArr[1];
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                ret = false;
                errMsg = "GetPdfFileNameOpenOptions failed: " + e.Message;
            }

            return ret;
        }
        /// <summary>
        /// Null or empty values are skipped, so the field keeps its current value. A failure to
        /// reach the field is rethrown with the field name in the message.
        /// </summary>
        static public void FillMergeDocFieldValue(ref MergeDocument md , string fieldName, string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue))
            {
                try
                {
                    md.Form.Fields[fieldName].Value = fieldValue;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Cannot access pdf form field: " + fieldName + ": " + e.Message);
                }
            }
        }
        /// <summary>
        /// Returns a new PDF holding every page not listed in pgnos, in original order. Page
        /// numbers are 1-based, and numbers outside the document are ignored. Kept pages are copied
        /// one at a time.
        /// </summary>
        static public byte[] RemovePages(byte[] baPdfDoc , int[] pgnos)
        {

            ceTe.DynamicPDF.Document.AddLicense(CeteLicense);
            PdfDocument pdfDocSrc = new PdfDocument(baPdfDoc);
            List<int> keepPgnos = new List<int>();

            for (int i = 1; i <= pdfDocSrc.Pages.Count; i++)
            {
                if (!pgnos.Contains(i))
                {
                    keepPgnos.Add(i);
                }
            }

            MergeDocument mergedDoc = new MergeDocument();
            for (int i = 0; i < keepPgnos.Count; i++)
            {
                if (i == 0)
                {
                    // The first kept page creates the merge document; each later kept page is
                    // appended after it.
                    mergedDoc = new MergeDocument(pdfDocSrc, keepPgnos[i], 1);
                }
                else
                {
                    mergedDoc.Append(pdfDocSrc, keepPgnos[i], 1);
                }
            }

            baPdfDoc = mergedDoc.Draw();

            return baPdfDoc;
        }
        /// <summary>
        /// Joins the non-blank items, trimmed, into English list wording. Example: {"a", " ", "b",
        /// "c"} with and gives "a, b and c". Two items give "a or b" with or, one item is returned
        /// alone, and none give an empty string.
        /// </summary>
        static public string BuildMultipleItemsClause(string[] strings, AndOr andor)
        {
            List<string> Strings = new List<string>();
            foreach (string s in strings)
            {
                if (!string.IsNullOrEmpty(s.Trim()))
                {
                    Strings.Add(s.Trim());
                }
            }
            StringBuilder sb = new StringBuilder();
            for (int i=0; i<Strings.Count; i++)
            {
                if (i == 0)
                {
                    sb.Append(Strings[i]);
                }
                else if (i == Strings.Count - 1)
                {
                    if (andor == AndOr.and)
                    {
                        sb.Append(" and " + Strings[i]);
                    }
                    else  //assert andor == AndOr.or
                    {
                        sb.Append(" or " + Strings[i]);
                    }
                }
                else
                {
                    sb.Append(", " + Strings[i]);
                }
            }
            return sb.ToString();

        }
    }
}
