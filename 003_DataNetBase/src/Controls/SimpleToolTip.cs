/*
 * A hidden, auto-sizing Label styled as a tooltip. UpdateTooltTip sets its text, moves it relative
 * to a point according to LocationState, and shows it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DataNetBase.Controls
{
    public class SimpleToolTip : Label
    {
        public SimpleToolTip()
            : base()
        {
            Visible = false;
            this.BackColor = System.Drawing.SystemColors.Info;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.Image = global::DataNetBase.Properties.Resources.ToolTipBackground;
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "ToolTipLabel";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(0, 0);
            this.AutoSize = true;
            this.TabIndex = 0;
            this.Text = "";
        }
        
        /// <summary>
        /// LocationState 1 places the label left of the point, 2 above it and 3 above-left; any
        /// other value places it at the point. The offsets use Size after the new text is set.
        /// Point (100, 50) with size 80x20 and state 3 gives (20, 30).
        /// </summary>
        public void UpdateTooltTip(string ToolTipText , Point NewLocation, byte LocationState)
        {
            Text = ToolTipText;
            if (LocationState == 1)
            {
                NewLocation.X = NewLocation.X - Size.Width;
            }
            else if (LocationState == 2)
            {
                NewLocation.Y = NewLocation.Y - Size.Height;
            }
            else if (LocationState == 3)                
            {
                NewLocation.X = NewLocation.X - Size.Width;
                NewLocation.Y = NewLocation.Y - Size.Height;
            }

            Location = NewLocation;
            Visible = true;
        }
    }
}
