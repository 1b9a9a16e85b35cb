/*
 * Windows Forms control that paints an image over a transparent background, either scaled to fit
 * and centred in the client area or drawn unscaled from the top-left corner, depending on
 * AutoScale.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace DataNetBase.DeviceIconBox
{
  

    public class TransPicturebox : Control, ISupportInitialize
    {
        private Image _Image;
        private bool _autoscale = true;
        public TransPicturebox()
        {
            // ResizeRedraw makes a resize repaint the control, so the fitted image is recomputed
            // and re-centred for the new size.
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            base.BackColor = Color.Transparent;
        }

        public Image Image
        {
            get { return _Image; }
            // Assigning a new image does not invalidate the control, so it shows only after the
            // next repaint.
            set { _Image = value; }
        }

        public bool AutoScale
        {
            get { return _autoscale; }
            set { _autoscale = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_Image != null)
            {

                if (_autoscale)
                {
                    Rectangle DestRect = new Rectangle();
                    Size sz = Image.Size;
                    // The smaller ratio keeps the whole image visible with its aspect ratio; e.g.
                    // client 200x100 with a 50x50 image gives scale 2, so 100x100 drawn at (50,
                    // 0).
                    float scale = Math.Min(((float)base.ClientRectangle.Width / (float)sz.Width), ((float)base.ClientRectangle.Height / (float)sz.Height));

                    DestRect.Width = (int)(sz.Width * scale);
                    DestRect.Height = (int)(sz.Height * scale);
                    DestRect.X = (base.ClientRectangle.Width - DestRect.Width) / 2;
                    DestRect.Y = (base.ClientRectangle.Height - DestRect.Height) / 2;
                    e.Graphics.DrawImage(_Image, DestRect);
                }

                else
                {
                    e.Graphics.DrawImage(_Image, new Point(0, 0));

                }
            }
        }
        /// <summary>
        /// Both initialization methods do nothing, so batched property setting has no effect on
        /// painting.
        /// </summary>
        public void BeginInit() { }

        public void EndInit()
        { }
    }
}
