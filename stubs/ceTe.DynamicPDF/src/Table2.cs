// Stand-in for the third-party ceTe DynamicPDF library: the table element. Rows grow to fit their
// wrapped cell text; the rows beyond the table's height come back from GetOverflowRows, headed by
// the first RepeatColumnHeaderCount rows again.
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements
{
    public class Border
    {
        public LineStyle LineStyle { get; set; } = LineStyle.Solid;
        public float Width { get; set; } = 1;
    }

    public class CellDefault
    {
        public Color TextColor { get; set; } = new Grayscale(0);
        public bool Underline { get; set; }
        public TextAlign Align { get; set; }
        public Border Border { get; set; } = new Border();
    }

    public class Column2List : List<float> { }

    public class Cell2
    {
        internal string Text;
        internal PageElement Element;
    }

    public class Cell2List : List<Cell2>
    {
        public Cell2 Add(string text) { Cell2 c = new Cell2 { Text = text ?? "" }; base.Add(c); return c; }
        public Cell2 Add(PageElement element) { Cell2 c = new Cell2 { Element = element }; base.Add(c); return c; }
    }

    public class Row2
    {
        internal float MinHeight;
        public Cell2List Cells { get; } = new Cell2List();
    }

    public class Row2List : List<Row2>
    {
        public Row2 Add(float minHeight) { Row2 r = new Row2 { MinHeight = minHeight }; base.Add(r); return r; }
    }

    public class Table2 : PageElement
    {
        private const float Padding = 2;
        private readonly Font font;
        private readonly float fontSize;

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public Column2List Columns { get; private set; } = new Column2List();
        public Row2List Rows { get; private set; } = new Row2List();
        public CellDefault CellDefault { get; private set; } = new CellDefault();
        public Border Border { get; private set; } = new Border();
        public Color BackgroundColor { get; set; }
        public int RepeatColumnHeaderCount { get; set; }

        public Table2(float x, float y, float width, float height) : this(x, y, width, height, Font.Helvetica, 12) { }

        public Table2(float x, float y, float width, float height, Font font, float fontSize)
        {
            X = x; Y = y; Width = width; Height = height; this.font = font; this.fontSize = fontSize;
        }

        private float ColumnWidth(int i) { return i < Columns.Count ? Columns[i] : 0; }

        private List<List<Word>> CellLines(Cell2 cell, int col)
        {
            return TextLayout.Lines(TextLayout.PlainWords(cell.Text, font), ColumnWidth(col) - 2 * Padding, fontSize);
        }

        private float RowHeight(Row2 row)
        {
            float h = row.MinHeight;
            for (int i = 0; i < row.Cells.Count; i++)
            {
                Cell2 cell = row.Cells[i];
                float content = cell.Element is Label label ? label.Height
                              : CellLines(cell, i).Count * TextLayout.Leading(fontSize);
                h = System.Math.Max(h, content + 2 * Padding);
            }
            return h;
        }

        public float GetRequiredHeight()
        {
            float h = 0;
            foreach (Row2 row in Rows) h += RowHeight(row);
            return h;
        }

        /// <summary>The number of rows, from the first, that fit into Height.</summary>
        public int GetVisibleRowCount()
        {
            float h = 0;
            for (int i = 0; i < Rows.Count; i++)
            {
                h += RowHeight(Rows[i]);
                if (h > Height + 0.01f) return i;
            }
            return Rows.Count;
        }

        public Table2 GetOverflowRows()
        {
            int visible = GetVisibleRowCount();
            if (visible >= Rows.Count) return null;
            Table2 overflow = (Table2)MemberwiseClone();
            int headers = System.Math.Min(RepeatColumnHeaderCount, Rows.Count);
            overflow.Rows = new Row2List();
            overflow.Rows.AddRange(Rows.GetRange(0, headers));
            int from = System.Math.Max(visible, headers);
            overflow.Rows.AddRange(Rows.GetRange(from, Rows.Count - from));
            return overflow;
        }

        internal override void Draw(DrawContext ctx, Page page)
        {
            int visible = GetVisibleRowCount();
            float tableWidth = 0;
            foreach (float w in Columns) tableWidth += w;
            float drawnHeight = 0;
            for (int r = 0; r < visible; r++) drawnHeight += RowHeight(Rows[r]);
            if (BackgroundColor != null)
            {
                ctx.Gfx.DrawRectangle(BackgroundColor.Brush, ctx.X + X, ctx.Y + Y, tableWidth, drawnHeight);
            }
            XPen cellPen = CellDefault.Border.LineStyle == LineStyle.None ? null : new XPen(XColors.Black, CellDefault.Border.Width);
            float y = Y;
            for (int r = 0; r < visible; r++)
            {
                Row2 row = Rows[r];
                float rowHeight = RowHeight(row);
                float x = X;
                for (int c = 0; c < row.Cells.Count && c < Columns.Count; c++)
                {
                    Cell2 cell = row.Cells[c];
                    if (cell.Element != null)
                    {
                        cell.Element.Draw(ctx.Offset(x + Padding, y + Padding), page);
                    }
                    else
                    {
                        List<List<Word>> lines = CellLines(cell, c);
                        TextLayout.Draw(ctx, lines, lines.Count, x + Padding, y + Padding, Columns[c] - 2 * Padding,
                                        fontSize, CellDefault.Align, CellDefault.TextColor, CellDefault.Underline);
                    }
                    if (cellPen != null) ctx.Gfx.DrawRectangle(cellPen, ctx.X + x, ctx.Y + y, Columns[c], rowHeight);
                    x += Columns[c];
                }
                y += rowHeight;
            }
            if (Border.LineStyle != LineStyle.None && drawnHeight > 0)
            {
                ctx.Gfx.DrawRectangle(new XPen(XColors.Black, Border.Width), ctx.X + X, ctx.Y + Y, tableWidth, drawnHeight);
            }
        }
    }
}
