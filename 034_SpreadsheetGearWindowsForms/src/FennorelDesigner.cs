/*
 * Explicitly implements the designer window interface on this form, forwarding close, bounds and
 * show requests straight to the matching Form methods.
 */
using System.Drawing.Design;
using System.Resources;
using System.Windows.Forms;

namespace SpreadsheetGear.Windows.Forms
{
    public partial class FennorelDesigner : System.Windows.Forms.Form, global::IDesignerWindow, global::IDesignerView, global::IDesignerCommandTarget, global::IDesignerSelectionSource
    {
        /// <summary>
        /// Explicit implementations, so callers reach these members only through an IDesignerWindow
        /// reference, not a FennorelDesigner one.
        /// </summary>
        void global::IDesignerWindow.CloseWindow()
        {
            this.Close();
        }

        void global::IDesignerWindow.SetWindowBounds(int x, int y, int width, int height)
        {
            this.SetBounds(x, y, width, height);
        }

        void global::IDesignerWindow.ShowWindow()
        {
            this.Show();
        }
    }
}
