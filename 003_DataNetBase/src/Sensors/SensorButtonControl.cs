/*
 * Draggable sensor badge placed over a picture. Pressing the mouse records the start location and
 * press offset in static fields shared by all instances. Moving drags the control within its
 * parent's client area unless it would overlap a sensor button further back in z-order. Releasing
 * reports a move only if the location changed. Mouse down, double click and Remove are forwarded
 * as events, and static helpers produce scaled or centred images.
 */
using DataNetBase.Controls;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System;

namespace DataNetBase.Sensors
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class SensorButtonControl : RoundedCornerLabel
    {
        public static Point BeforeMoveLocation;
        private static bool Dragging;
        /// <summary>
        /// Counter shared by all instances. Each new control takes its current value as
        /// DeviceIndex, so the first is 0 and the second is 1, and the counter never decreases.
        /// </summary>
        protected static int NumberOfDevices;
        protected static int startx, starty;
        public int DeviceIndex;
        public bool DisplayToolTip;
        public bool Downloading = false;

        public delegate void SensorButtonWasMovedEventHandler(object sender, EventArgs e);
        public delegate void SensorButtonMouseDownEventHandler(object sender, EventArgs e);
        public delegate void RemoveSensorButtonEventHandler(object sender, EventArgs e);
        public delegate void SensorButtonDoubleClickEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Each event is raised directly without a null check, so a handler must be attached before
        /// the matching action or a NullReferenceException follows.
        /// </summary>
        public event SensorButtonWasMovedEventHandler SensorButtonWasMovedEvent;
        public event SensorButtonMouseDownEventHandler SensorButtonMouseDownEvent;
        public event RemoveSensorButtonEventHandler RemoveSensorButtonEvent;
        public event SensorButtonDoubleClickEventHandler SensorButtonDoubleClickEvent;

        public SensorButtonControl()
        {
            DisplayToolTip = false;
            AutoEllipsis = false;

            DeviceIndex = NumberOfDevices;
            NumberOfDevices++;
            IsMoving = false;
        }

        public void Remove()
        {
            RemoveSensorButtonEvent(this, new EventArgs());
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            Dragging = true;
            BeforeMoveLocation = Location;
            // Press offset within the control. OnMouseMove subtracts it so the same point of the
            // control stays under the cursor.
            startx = e.X;
            starty = e.Y;
            SensorButtonMouseDownEvent(this, new EventArgs());
            DisplayToolTip = false;
            // Hides only the first SimpleToolTip found among the siblings.
            foreach (Control c in Parent.Controls)
            {
                if (c is SimpleToolTip)
                {
                    c.Hide();
                    break;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            if (Dragging)
            {
                IsMoving = true;
                Cursor = Cursors.SizeAll;

                // The new position is clamped inside the parent: with parent width 500 and Width
                // 80, a computed x of 450 becomes 420, and a negative x becomes 0.
                int x = Left + e.X - startx;
                int y = Top + e.Y - starty;
                x = x < 0 ? 0 : x + Width > Parent.ClientRectangle.Width ? Parent.ClientRectangle.Width - Width : x;
                y = y < 0 ? 0 : y + Height > Parent.ClientRectangle.Height ? Parent.ClientRectangle.Height - Height : y;

                Rectangle bounds = new Rectangle(x, y, Width, Height);

                // A lower child index is further forward in WinForms z-order, so only sensor
                // buttons behind this one are checked. Overlapping any of them cancels this step
                // of the move.
                int selfIndex = Parent.Controls.GetChildIndex(this);

                for (int i = Parent.Controls.Count - 1; i > selfIndex; i--)
                {
                    Control c = Parent.Controls[i];
                    if (c != this && c is SensorButtonControl)
                    {
                        if (c.Bounds.IntersectsWith(bounds))
                            return;
                    }
                }
                Left = x;
                Top = y;
            }


            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            Dragging = false;
            IsMoving = false;
            Cursor = Cursors.Arrow;
            // BeforeMoveLocation is static, so this compares against the location stored by the
            // most recent mouse down on any sensor button.
            if (BeforeMoveLocation != Location)
                SensorButtonWasMovedEvent(this, new EventArgs());

            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            SensorButtonDoubleClickEvent(this, new EventArgs());
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Scales to exactly width × height without keeping the aspect ratio. The caller owns the
        /// returned bitmap.
        /// </summary>
        public static Image ResizeImage(Image image, int width, int height)
        {
            Bitmap newImage = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(newImage))
            {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                graphics.DrawImage(image, 0, 0, width, height); // Draw the image resized   
            }
            return newImage; // Return the new image   

        }


        /// <summary>
        /// Draws the image at its natural size in the middle of a transparent bitmap the size of
        /// the target: a 100 × 50 image in a 200 × 100 target lands at (50, 25). A larger image
        /// gets negative offsets and is cropped on all sides.
        /// </summary>
        public static Image GetCenteredImage(Image image, Rectangle targetRectangle)
        {
            Bitmap bmpImage = new Bitmap(targetRectangle.Width, targetRectangle.Height);
            int xPosition = (targetRectangle.Width - image.Width) / 2;
            int yPosition = (targetRectangle.Height - image.Height) / 2;

            using (Graphics g = Graphics.FromImage(bmpImage))
            {
                g.Clear(Color.Transparent);
                g.DrawImage(image, xPosition, yPosition, image.Width, image.Height);
            }
            return bmpImage;
        }

        /// <summary>
        /// Leaves background painting to Label before OnPaint draws the picture, fill and text over
        /// it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }
    }
}
