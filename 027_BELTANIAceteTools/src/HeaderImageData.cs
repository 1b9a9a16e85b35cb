/*
 * Holds a header image's DynamicPDF ImageData, its horizontal and vertical alignment, and
 * maxHeight and maxWidth floats.
 */
using ceTe.DynamicPDF.Imaging;

namespace BELTANIA.ceteTools {
  public class HeaderImageData {
    public ImageData imgData { get; set; }
    public ceTe.DynamicPDF.Align horizAlign { get; set; }
    public Tools.VertiAlign vertiAlign { get; set; }
    public float maxHeight { get; set; }
    public float maxWidth { get; set; }
  }
}
