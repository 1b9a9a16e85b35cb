// Stand-in for the third-party ceTe DynamicPDF library: images, rectangles and the chart element.
// Images are decoded and embedded by PDFsharp.
using System.IO;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.Imaging
{
    /// <summary>An image file's data (JPEG, PNG, BMP) and its natural size in points.</summary>
    public class ImageData
    {
        internal readonly XImage XImage;
        internal float Width { get { return (float)XImage.PointWidth; } }
        internal float Height { get { return (float)XImage.PointHeight; } }

        private ImageData(byte[] data) { XImage = XImage.FromStream(new MemoryStream(data)); }

        public static ImageData GetImage(string filePath) { return new ImageData(File.ReadAllBytes(filePath)); }
    }
}

namespace ceTe.DynamicPDF.PageElements
{
    using ceTe.DynamicPDF.Imaging;

    /// <summary>
    /// An image whose X is its left edge, centre or right edge as Align says, and Y its top edge.
    /// SetBounds scales it, keeping its proportions, to fit into the given width and height.
    /// </summary>
    public class Image : PageElement
    {
        private readonly ImageData data;
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public Align Align { get; set; }

        public Image(ImageData imageData, float x, float y)
        {
            data = imageData; X = x; Y = y; Width = data.Width; Height = data.Height;
        }

        public void SetBounds(float maxWidth, float maxHeight)
        {
            float scale = System.Math.Min(maxWidth / data.Width, maxHeight / data.Height);
            Width = data.Width * scale;
            Height = data.Height * scale;
        }

        internal override void Draw(DrawContext ctx, Page page)
        {
            float left = Align == Align.Center ? X - Width / 2 : Align == Align.Right ? X - Width : X;
            ctx.Gfx.DrawImage(data.XImage, ctx.X + left, ctx.Y + Y, Width, Height);
        }
    }

    /// <summary>
    /// An image under the page content, scaled to fit and centred in the page (or its body, with
    /// UseMargins) less the paddings.
    /// </summary>
    public class BackgroundImage : PageElement
    {
        private readonly ImageData data;
        public bool UseMargins { get; set; }
        public int LeftPadding { get; set; }
        public int TopPadding { get; set; }
        public int RightPadding { get; set; }
        public int BottomPadding { get; set; }

        public BackgroundImage(ImageData imageData) { data = imageData; }

        internal override void Draw(DrawContext ctx, Page page)
        {
            PageDimensions d = page.Dimensions;
            double x = UseMargins ? ctx.X : 0, y = UseMargins ? ctx.Y : 0;
            double w = UseMargins ? d.Body.Width : d.Width, h = UseMargins ? d.Body.Height : d.Height;
            x += LeftPadding; y += TopPadding;
            w -= LeftPadding + RightPadding; h -= TopPadding + BottomPadding;
            if (w <= 0 || h <= 0) return;
            double scale = System.Math.Min(w / data.Width, h / data.Height);
            double iw = data.Width * scale, ih = data.Height * scale;
            ctx.Gfx.DrawImage(data.XImage, x + (w - iw) / 2, y + (h - ih) / 2, iw, ih);
        }
    }

    /// <summary>An outlined rectangle (black, 1 point).</summary>
    public class Rectangle : PageElement
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public Rectangle(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }

        internal override void Draw(DrawContext ctx, Page page)
        {
            ctx.Gfx.DrawRectangle(new XPen(XColors.Black, 1), ctx.X + X, ctx.Y + Y, Width, Height);
        }
    }
}

namespace ceTe.DynamicPDF.PageElements.Charting
{
    /// <summary>
    /// Plain stand-in for the chart engine, which is not rebuilt: it holds the place and size that
    /// 027 lays out and draws only the chart's frame.
    /// </summary>
    public class Chart : PageElement
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        internal override void Draw(DrawContext ctx, Page page)
        {
            ctx.Gfx.DrawRectangle(new XPen(XColors.Gray, 0.5), ctx.X + X, ctx.Y + Y, Width, Height);
        }
    }
}
