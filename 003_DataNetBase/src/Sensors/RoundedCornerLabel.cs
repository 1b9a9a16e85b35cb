/*
 * Label that paints itself as a rounded, filled badge with centred text over a sibling PictureBox.
 * On first paint it finds the first PictureBox among its parent's controls and caches a copy of
 * that image centred to the box's bounds. It then copies the part lying under the label onto its
 * own surface, so the corners outside the rounded shape show the picture.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace DataNetBase.Sensors
{
    public class RoundedCornerLabel : Label
    {
        private int _cornerRadius = 10; // Default corner radius
        private Color _borderColor = Color.Green; // Default border color
        /// <summary>
        /// Fill colour inside the rounded shape. Setting it, IsMoving or InAlert does not call
        /// Invalidate, unlike CornerRadius and BorderColor.
        /// </summary>
        public Color SensorBackColor = Color.Blue;
        public bool IsMoving = false;
        /// <summary>
        /// When true, the text is painted dark red instead of white.
        /// </summary>
        public bool InAlert = false;

        public int CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                _cornerRadius = value;
                Invalidate(); // Trigger repaint on property change
            }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                Invalidate(); // Trigger repaint on property change
            }
        }

        /// <summary>
        /// Found and cached on first paint. Assigning null makes the next paint search again and
        /// rebuild the cached image; assigning a box directly leaves the cached image as it was.
        /// </summary>
        public PictureBox ParentPictureBox;
        private Image ResizedPictureBoxImage;

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                DoubleBuffered = true;

                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                SolidBrush backgroundBrush = new SolidBrush(SensorBackColor);
                Rectangle rect = ClientRectangle;
                // The label's own bounds in parent coordinates, which select the part of the
                // cached picture lying behind the label.
                Rectangle sourceRect = new Rectangle(Location, Size);

                if (ParentPictureBox == null)
                {
                    // Parent must be set before painting. Otherwise the exception is caught below
                    // and nothing more is drawn.
                    foreach (Control c in Parent.Controls)
                    {
                        if (c is PictureBox)
                        {
                            ParentPictureBox = (PictureBox)c;
                            ResizedPictureBoxImage = SensorButtonControl.GetCenteredImage(ParentPictureBox.Image, ParentPictureBox.Bounds);
                            break;
                        }
                    }
                }

                if (ResizedPictureBoxImage != null)
                    g.DrawImage(ResizedPictureBoxImage, 0, 0, sourceRect, GraphicsUnit.Pixel);

                using (GraphicsPath path = CreateRoundedRectanglePath(rect, _cornerRadius))
                {
                    using (Pen pen = new Pen(_borderColor))
                    {
                        // Clipping to the rounded path keeps the fill and the border inside the
                        // curve, while the corners keep the picture drawn above. The 8-pixel pen
                        // is centred on the path, so only its inner half stays visible.
                        g.SetClip(path);
                        g.FillRectangle(backgroundBrush, rect);
                        pen.Width = 8f;
                        g.DrawPath(pen, path);
                    }

                    Color textColor = Color.White;
                    if (InAlert)
                        textColor = Color.DarkRed;

                    using (SolidBrush textBrush = new SolidBrush(textColor))
                    {
                        StringFormat format = new StringFormat
                        {
                            Alignment = StringAlignment.Center,
                            LineAlignment = StringAlignment.Center
                        };
                        Font font = new Font("Arial", 9f);
                        g.TextRenderingHint = TextRenderingHint.AntiAlias;
                        g.DrawString(Text, font, textBrush, ClientRectangle, format);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Traces the outline clockwise from the top-left corner with four quarter arcs of diameter
        /// 2 × radius joined by straight edges. Radius 10 on a 100 × 40 rectangle puts each arc in
        /// a 20 × 20 box at a corner.
        /// </summary>
        private GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            int diameter = radius * 2;
            path.AddArc(rect.Left, rect.Top, diameter, diameter, 180f, 90f);
            path.AddLine(rect.Left + radius, rect.Top, rect.Right - radius, rect.Top);
            path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270f, 90f);
            path.AddLine(rect.Right, rect.Top + radius, rect.Right, rect.Bottom - radius);
            path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddLine(rect.Right - radius, rect.Bottom, rect.Left + radius, rect.Bottom);
            path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.AddLine(rect.Left, rect.Bottom - radius, rect.Left, rect.Top + radius);
            path.CloseFigure();
            return path;
        }
    }
}
