// Stand-in for the third-party ceTe DynamicPDF library (not served by any registry here): the basic
// types 027 (BELTANIA.ceteTools) calls. Fonts, colours and text measuring hand on to PDFsharp.
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace ceTe.DynamicPDF
{
    public enum Align { Left, Center, Right }
    public enum TextAlign { Left, Center, Right }
    public enum VAlign { Top, Center, Bottom }
    public enum LineStyle { Solid, None }
    public enum PageOrientation { Portrait, Landscape }
    public enum PageSize { Letter }
    public enum PageMode { UseNone }
    public enum PageZoom { Retain, FitPage }
    public enum PdfFormat { Default, PdfA1b }
    public enum PdfVersion { v1_4 }
    public enum NumberingStyle { None, Numeric }

    /// <summary>Raised when a PDF cannot be opened because it is encrypted.</summary>
    public class PdfSecurityException : Exception
    {
        public PdfSecurityException(string message, Exception inner) : base(message, inner) { }
    }

    public abstract class Color
    {
        internal abstract XColor ToXColor();
        internal XBrush Brush { get { return new XSolidBrush(ToXColor()); } }
    }

    /// <summary>A colour given by an HTML colour name or #rrggbb.</summary>
    public class WebColor : Color
    {
        private readonly System.Drawing.Color color;
        public WebColor(string webName) { color = System.Drawing.ColorTranslator.FromHtml(webName); }
        internal override XColor ToXColor() { return XColor.FromArgb(color.A, color.R, color.G, color.B); }
    }

    /// <summary>A grey level from 0 (black) to 1 (white).</summary>
    public class Grayscale : Color
    {
        private readonly float level;
        internal Grayscale(float level) { this.level = level; }
        public static Grayscale LightGrey { get { return new Grayscale(0.83f); } }
        internal override XColor ToXColor() { return XColor.FromGrayScale(level); }
    }

    /// <summary>
    /// A font face without a size. The Helvetica faces are drawn with a metric-compatible TrueType
    /// face found on this machine (Liberation Sans, else Arial, else DejaVu Sans
    /// with other widths).
    /// </summary>
    public class Font
    {
        internal readonly bool Bold;
        internal readonly bool Italic;
        private Font(bool bold, bool italic) { Bold = bold; Italic = italic; }

        public static readonly Font Helvetica = new Font(false, false);
        public static readonly Font HelveticaBold = new Font(true, false);
        public static readonly Font HelveticaOblique = new Font(false, true);
        public static readonly Font HelveticaBoldOblique = new Font(true, true);

        static Font()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new HelveticaFontResolver();
            }
        }

        internal XFont ToXFont(float size, bool underline)
        {
            XFontStyleEx style = (Bold ? XFontStyleEx.Bold : 0) | (Italic ? XFontStyleEx.Italic : 0) | (underline ? XFontStyleEx.Underline : 0);
            return new XFont("Helvetica", size, style);
        }

        internal static readonly XGraphics Measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

        public float GetTextWidth(string text, float fontSize)
        {
            return (float)Measure.MeasureString(text, ToXFont(fontSize, false)).Width;
        }
    }

    /// <summary>The four faces of one family, for formatted text.</summary>
    public class FontFamily
    {
        internal Font Regular, Bold, Italic, BoldItalic;
        public static readonly FontFamily Helvetica = new FontFamily
        {
            Regular = Font.Helvetica, Bold = Font.HelveticaBold, Italic = Font.HelveticaOblique, BoldItalic = Font.HelveticaBoldOblique
        };
        internal Font Get(bool bold, bool italic) { return bold ? (italic ? BoldItalic : Bold) : (italic ? Italic : Regular); }
    }

    /// <summary>Finds the TrueType files that PDFsharp embeds for Helvetica.</summary>
    internal class HelveticaFontResolver : IFontResolver
    {
        private static readonly string[][] Candidates =
        {
            new[] { "/usr/share/fonts/truetype/liberation/LiberationSans-", "Regular.ttf", "Bold.ttf", "Italic.ttf", "BoldItalic.ttf" },
            new[] { "/usr/share/fonts/truetype/liberation2/LiberationSans-", "Regular.ttf", "Bold.ttf", "Italic.ttf", "BoldItalic.ttf" },
            new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial"), ".ttf", "bd.ttf", "i.ttf", "bi.ttf" },
            new[] { "/usr/share/fonts/truetype/dejavu/DejaVuSans", ".ttf", "-Bold.ttf", "-Oblique.ttf", "-BoldOblique.ttf" },
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo((isBold ? 2 : 1) + (isItalic ? 2 : 0) + "");
        }

        public byte[] GetFont(string faceName)
        {
            int face = int.Parse(faceName);
            foreach (string[] c in Candidates)
            {
                string path = c[0] + c[face];
                if (File.Exists(path))
                {
                    return File.ReadAllBytes(path);
                }
            }
            throw new FileNotFoundException("No Helvetica-compatible TrueType font found (install fonts-liberation).");
        }
    }
}
