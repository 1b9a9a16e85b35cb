/*
 * Has the same members as HeaderImageData, but as a separate type it cannot be used where
 * HeaderImageData is expected.
 */
using ceTe.DynamicPDF.Imaging;

namespace BELTANIA.ceteTools {
  public class FooterImageData {
    public ImageData imgData { get; set; }
    public ceTe.DynamicPDF.Align horizAlign { get; set; }
    public Tools.VertiAlign vertiAlign { get; set; }
    public float maxHeight { get; set; }
    public float maxWidth { get; set; }
  }
}
