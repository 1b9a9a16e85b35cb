/*
 * Holds a DynamicPDF ImageData, a posWithinMargins flag and four integer padding values, with no
 * logic of its own.
 */
namespace BELTANIA.ceteTools {
  public class BackgroundImageData {
    public ceTe.DynamicPDF.Imaging.ImageData imgData { get; set; }
    public bool posWithinMargins { get; set; }

    public int lPadding { get; set; }
    public int tPadding { get; set; }
    public int rPadding { get; set; }
    public int bPadding { get; set; }
  }
}
