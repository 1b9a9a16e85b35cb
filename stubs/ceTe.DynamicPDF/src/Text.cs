// Stand-in for the third-party ceTe DynamicPDF library: the text elements 027 places (labels, text
// areas, formatted text, lists). Text is broken into lines and measured with PDFsharp, and what does
// not fit into an element's height is handed back as an overflow element for the next page.
using System.Collections.Generic;
using System.Net;
using System.Text;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
    public abstract class PageElement
    {
        internal abstract void Draw(DrawContext ctx, Page page);
    }

    public class PageElementList : List<PageElement> { }

    /// <summary>One word of laid-out text, with the face it is set in and where it starts in the source text.</summary>
    internal class Word
    {
        public string Text;
        public Font Font;
        public bool LineBreakBefore;
        public int SourceIndex;
    }

    /// <summary>Breaks words into lines of a given width and draws them; the leading is 1.2 × the font size.</summary>
    internal static class TextLayout
    {
        public static float Leading(float fontSize) { return 1.2f * fontSize; }

        public static List<Word> PlainWords(string text, Font font)
        {
            List<Word> words = new List<Word>();
            bool lineBreak = false;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\n') { lineBreak = true; i++; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
                words.Add(new Word { Text = text.Substring(start, i - start), Font = font, LineBreakBefore = lineBreak, SourceIndex = start });
                lineBreak = false;
            }
            return words;
        }

        public static List<List<Word>> Lines(List<Word> words, float width, float fontSize)
        {
            List<List<Word>> lines = new List<List<Word>>();
            List<Word> line = null;
            double lineWidth = 0;
            foreach (Word w in words)
            {
                double ww = Width(w, fontSize);
                double space = line != null && line.Count > 0 ? Width(new Word { Text = " ", Font = w.Font }, fontSize) : 0;
                if (line == null || w.LineBreakBefore || (line.Count > 0 && lineWidth + space + ww > width))
                {
                    line = new List<Word>();
                    lines.Add(line);
                    lineWidth = 0;
                    space = 0;
                }
                line.Add(w);
                lineWidth += space + ww;
            }
            return lines;
        }

        public static double Width(Word w, float fontSize)
        {
            return Font.Measure.MeasureString(w.Text, w.Font.ToXFont(fontSize, false)).Width;
        }

        public static int FittingLines(float height, float fontSize)
        {
            return (int)System.Math.Floor((height + 0.01f) / Leading(fontSize));
        }

        /// <summary>Draws the first lineCount lines inside the box at (x, y), aligned within width.</summary>
        public static void Draw(DrawContext ctx, List<List<Word>> lines, int lineCount, double x, double y, float width,
                                float fontSize, TextAlign align, Color color, bool underline)
        {
            XBrush brush = (color ?? new Grayscale(0)).Brush;
            for (int i = 0; i < lineCount && i < lines.Count; i++)
            {
                double lineWidth = 0;
                foreach (Word w in lines[i]) lineWidth += Width(w, fontSize);
                double space = Width(new Word { Text = " ", Font = lines[i][0].Font }, fontSize);
                lineWidth += space * (lines[i].Count - 1);
                double lx = align == TextAlign.Center ? (width - lineWidth) / 2 : align == TextAlign.Right ? width - lineWidth : 0;
                foreach (Word w in lines[i])
                {
                    ctx.Gfx.DrawString(w.Text, w.Font.ToXFont(fontSize, underline), brush,
                                       ctx.X + x + lx, ctx.Y + y + i * Leading(fontSize), XStringFormats.TopLeft);
                    lx += Width(w, fontSize) + space;
                }
            }
        }

        public static double VOffset(VAlign vAlign, float boxHeight, float textHeight)
        {
            return vAlign == VAlign.Center ? (boxHeight - textHeight) / 2 : vAlign == VAlign.Bottom ? boxHeight - textHeight : 0;
        }

        public static void Rotated(DrawContext ctx, float angle, float x, float y, System.Action draw)
        {
            XGraphicsState state = ctx.Gfx.Save();
            if (angle != 0) ctx.Gfx.RotateAtTransform(angle, new XPoint(ctx.X + x, ctx.Y + y));
            draw();
            ctx.Gfx.Restore(state);
        }
    }

    /// <summary>What labels and text areas share: the text, its box, face and style.</summary>
    public abstract class TextElement : PageElement
    {
        public string Text { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public Font Font { get; set; }
        public float FontSize { get; set; }
        public TextAlign Align { get; set; }
        public VAlign VAlign { get; set; }
        public Color TextColor { get; set; }
        public bool Underline { get; set; }
        public float Angle { get; set; }
        public string ID { get; set; }
        public bool RightToLeft { get; set; }
    }

    /// <summary>A single line of text.</summary>
    public class Label : TextElement
    {
        public Label(string text, float x, float y, float width, float height, Font font, float fontSize)
        {
            Text = text; X = x; Y = y; Width = width; Height = height; Font = font; FontSize = fontSize;
        }

        internal virtual string TextOn(DrawContext ctx) { return Text; }

        internal override void Draw(DrawContext ctx, Page page)
        {
            List<Word> words = new List<Word> { new Word { Text = TextOn(ctx), Font = Font } };
            List<List<Word>> lines = new List<List<Word>> { words };
            double y = Y + TextLayout.VOffset(VAlign, Height, TextLayout.Leading(FontSize));
            TextLayout.Rotated(ctx, Angle, X, Y, () => TextLayout.Draw(ctx, lines, 1, X, y, Width, FontSize, Align, TextColor, Underline));
        }
    }

    /// <summary>A label whose %%CP%% token shows the page number within its numbered section, plus PageOffset.</summary>
    public class PageNumberingLabel : Label
    {
        public int PageOffset { get; set; }

        public PageNumberingLabel(string text, float x, float y, float width, float height, Font font, float fontSize)
            : base(text, x, y, width, height, font, fontSize) { }

        internal override string TextOn(DrawContext ctx)
        {
            return Text.Replace("%%CP%%", ctx.PageNumber.HasValue ? (ctx.PageNumber.Value + PageOffset).ToString() : "");
        }
    }

    /// <summary>Wrapped text in a box; the lines that do not fit are returned by GetOverflowTextArea.</summary>
    public class TextArea : TextElement
    {
        public TextArea(string text, float x, float y, float width, float height, Font font, float fontSize, TextAlign align, Color textColor)
        {
            Text = text; X = x; Y = y; Width = width; Height = height; Font = font; FontSize = fontSize; Align = align; TextColor = textColor;
        }

        private List<List<Word>> Lines() { return TextLayout.Lines(TextLayout.PlainWords(Text, Font), Width, FontSize); }

        public float GetRequiredHeight() { return Lines().Count * TextLayout.Leading(FontSize); }

        public TextArea GetOverflowTextArea()
        {
            List<List<Word>> lines = Lines();
            int fit = TextLayout.FittingLines(Height, FontSize);
            if (fit >= lines.Count) return null;
            TextArea overflow = (TextArea)MemberwiseClone();
            overflow.Text = Text.Substring(lines[fit][0].SourceIndex);
            return overflow;
        }

        internal override void Draw(DrawContext ctx, Page page)
        {
            List<List<Word>> lines = Lines();
            int count = System.Math.Min(lines.Count, TextLayout.FittingLines(Height, FontSize));
            double y = Y + TextLayout.VOffset(VAlign, Height, count * TextLayout.Leading(FontSize));
            TextLayout.Rotated(ctx, Angle, X, Y, () => TextLayout.Draw(ctx, lines, count, X, y, Width, FontSize, Align, TextColor, Underline));
        }
    }

    /// <summary>
    /// Wrapped text with inline markup: &lt;b&gt;, &lt;i&gt;, &lt;br/&gt; and &lt;p&gt; (other tags are
    /// ignored, entities are decoded).
    /// </summary>
    public class FormattedTextArea : PageElement
    {
        public string Text { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public FontFamily FontFamily { get; set; }
        public float FontSize { get; set; }

        public FormattedTextArea(string text, float x, float y, float width, float height, FontFamily fontFamily, float fontSize)
        {
            Text = text; X = x; Y = y; Width = width; Height = height; FontFamily = fontFamily; FontSize = fontSize;
        }

        private List<Word> Words()
        {
            List<Word> words = new List<Word>();
            bool bold = false, italic = false, lineBreak = false;
            int i = 0;
            while (i < Text.Length)
            {
                char c = Text[i];
                if (c == '<')
                {
                    int end = Text.IndexOf('>', i);
                    if (end < 0) end = Text.Length - 1;
                    string tag = Text.Substring(i + 1, end - i - 1).Trim().TrimEnd('/').Trim().ToLowerInvariant();
                    if (tag == "b" || tag == "strong") bold = true;
                    else if (tag == "/b" || tag == "/strong") bold = false;
                    else if (tag == "i" || tag == "em") italic = true;
                    else if (tag == "/i" || tag == "/em") italic = false;
                    else if (tag == "br" || tag == "p" || tag == "/p") lineBreak = true;
                    i = end + 1;
                    continue;
                }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int start = i;
                while (i < Text.Length && !char.IsWhiteSpace(Text[i]) && Text[i] != '<') i++;
                string text = WebUtility.HtmlDecode(Text.Substring(start, i - start));
                // A word directly after a tag (no space between) is still drawn as its own word.
                words.Add(new Word { Text = text, Font = FontFamily.Get(bold, italic), LineBreakBefore = lineBreak, SourceIndex = start });
                lineBreak = false;
            }
            return words;
        }

        private List<List<Word>> Lines() { return TextLayout.Lines(Words(), Width, FontSize); }

        public float GetRequiredHeight() { return Lines().Count * TextLayout.Leading(FontSize); }

        public FormattedTextArea GetOverflowFormattedTextArea()
        {
            List<List<Word>> lines = Lines();
            int fit = TextLayout.FittingLines(Height, FontSize);
            if (fit >= lines.Count) return null;
            Word first = lines[fit][0];
            // The styles open at the cut are opened again at the start of the overflow text.
            StringBuilder prefix = new StringBuilder();
            if (first.Font == FontFamily.Bold || first.Font == FontFamily.BoldItalic) prefix.Append("<b>");
            if (first.Font == FontFamily.Italic || first.Font == FontFamily.BoldItalic) prefix.Append("<i>");
            FormattedTextArea overflow = (FormattedTextArea)MemberwiseClone();
            overflow.Text = prefix + Text.Substring(first.SourceIndex);
            return overflow;
        }

        internal override void Draw(DrawContext ctx, Page page)
        {
            List<List<Word>> lines = Lines();
            TextLayout.Draw(ctx, lines, TextLayout.FittingLines(Height, FontSize), X, Y, Width, FontSize, TextAlign.Left, null, false);
        }
    }

    /// <summary>Common layout of bulleted and numbered lists; items are kept whole on a page.</summary>
    public abstract class ListBase : PageElement
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public Font Font { get; set; }
        public float FontSize { get; set; }
        public List<string> Items { get; private set; } = new List<string>();
        internal int FirstNumber = 1;

        protected ListBase(float x, float y, float width, float height, Font font, float fontSize)
        {
            X = x; Y = y; Width = width; Height = height; Font = font; FontSize = fontSize;
        }

        internal abstract string Marker(int index);
        private float Indent { get { return 1.8f * FontSize; } }
        private List<List<Word>> ItemLines(string item) { return TextLayout.Lines(TextLayout.PlainWords(item, Font), Width - Indent, FontSize); }

        public float GetRequiredHeight()
        {
            float h = 0;
            foreach (string item in Items) h += ItemLines(item).Count * TextLayout.Leading(FontSize);
            return h;
        }

        private int FittingItems()
        {
            float h = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                h += ItemLines(Items[i]).Count * TextLayout.Leading(FontSize);
                if (h > Height + 0.01f) return i;
            }
            return Items.Count;
        }

        internal ListBase Overflow()
        {
            int fit = FittingItems();
            if (fit >= Items.Count) return null;
            ListBase overflow = (ListBase)MemberwiseClone();
            overflow.Items = Items.GetRange(fit, Items.Count - fit);
            overflow.FirstNumber = FirstNumber + fit;
            return overflow;
        }

        internal override void Draw(DrawContext ctx, Page page)
        {
            float y = Y;
            int fit = FittingItems();
            for (int i = 0; i < fit; i++)
            {
                List<List<Word>> lines = ItemLines(Items[i]);
                List<List<Word>> marker = new List<List<Word>> { new List<Word> { new Word { Text = Marker(i), Font = Font } } };
                TextLayout.Draw(ctx, marker, 1, X, y, Indent, FontSize, TextAlign.Left, null, false);
                TextLayout.Draw(ctx, lines, lines.Count, X + Indent, y, Width - Indent, FontSize, TextAlign.Left, null, false);
                y += lines.Count * TextLayout.Leading(FontSize);
            }
        }
    }

    public class UnorderedList : ListBase
    {
        public UnorderedList(float x, float y, float width, float height, Font font, float fontSize) : base(x, y, width, height, font, fontSize) { }
        internal override string Marker(int index) { return "\u2022"; }
        public UnorderedList GetOverFlowList() { return (UnorderedList)Overflow(); }
    }

    public class OrderedList : ListBase
    {
        public OrderedList(float x, float y, float width, float height, Font font, float fontSize) : base(x, y, width, height, font, fontSize) { }
        internal override string Marker(int index) { return (FirstNumber + index) + "."; }
        public OrderedList GetOverFlowList() { return (OrderedList)Overflow(); }
    }
}
