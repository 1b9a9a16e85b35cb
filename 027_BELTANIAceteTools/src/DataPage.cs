/*
 * Gathers page-level settings in settable properties with no behaviour of its own. They cover a
 * DynamicPDF Page and numbering label, float body adjustments, header text lines, fonts with point
 * sizes, colors, underline flags, header and footer Table2 objects, and the three image-data
 * holder classes declared alongside it. Any property left unset keeps its type's default value.
 */
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;
using ceTe.DynamicPDF.Imaging;
using BELTANIA.PdfOptions;

namespace BELTANIA.ceteTools {
  public class DataPage {
    public Page page { get; set; }
    public PageNumberingLabel PgNumLabel { get; set; }
    public float bodyAdjX { get; set; }
    public float bodyAdjY { get; set; }
    public float bodyAdjHeight { get; set; }
    public float bodyAdjWidth { get; set; }
    /// <summary>
    /// This property stores the array reference, so later changes to that array's elements also
    /// show through here.
    /// </summary>
    public string[] header { get; set; }

    public PageOrientation orient { get; set; }

    public Font headFont { get; set; }
    public int headfontSizePts { get; set; }
    public Font footFont { get; set; }
    public int footfontSizePts { get; set; }

    public PdfOptionsData pdfOpts { get; set; }

    public bool inclHeader { get; set; }
    public bool inclFooter { get; set; }
    public string sysRelNo { get; set; }
    public float pgHeightReduction { get; set; }
    public bool headerUnderline { get; set; }
    public bool footerUnderline { get; set; }
    public PageSize pageSize { get; set; }
    public Color headerTextColor { get; set; }
    public Color footerTextColor { get; set; }
    public Color headerBackgroundShadeColor { get; set; }

    public Table2 headerTable { get; set; }
    public Table2 footerTable { get; set; }

    /// <summary>
    /// Each of these three may be null if never assigned.
    /// </summary>
    public HeaderImageData headerImageData { get; set; }
    public FooterImageData footerImageData { get; set; }
    public BackgroundImageData pageBackgroundImageData { get; set; }
  }
}
