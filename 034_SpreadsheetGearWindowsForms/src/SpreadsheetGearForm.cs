/*
 * Extends the paged form's submenu drop-down to build colour and icon palette submenus,
 * custom-draw the filter menu items and route menu events to the form's drop-down menu owner.
 * Palette submenus are created on request for a menu item; the hosted control's selection handler
 * feeds back into the drop-down's item-selected path. When drawing the icon item, the computed
 * bounds are stored on this object, which also acts as the icon box's host and returns those
 * bounds. Menu preparation, event execution and close notification are all forwarded to the owner
 * that the parent form supplies.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SpreadsheetGear.Windows.Forms
{
	internal partial class SpreadsheetGearForm : PagedForm, DropDownMenuOwner.IDropDownMenu
	{
		internal partial class SubMenuToolStripDropDown : PagedForm.SubMenuToolStripDropDown, MyToolStripIconBoxSimple.IHost
		{
			internal SubMenuToolStripDropDown(PagedForm pagedForm) : base(pagedForm)
			{
			}

			/// <summary>
			/// The out index is always set to 5, and a palette is only built when the requested
			/// index is above it: 6 builds one, while 5 or less leaves colorPalette null. The new
			/// palette control is hosted in a fresh drop-down that replaces the menu item's own.
			/// </summary>
			internal void CreateSubMenuToolStripDropDownEvent(IMenuItem menuItem, int subMenuCustomIndex, out int createdSubMenuCustomIndex, out IColorPalette colorPalette)
			{
				createdSubMenuCustomIndex = 5;
				colorPalette = null;
				if (subMenuCustomIndex > createdSubMenuCustomIndex)
				{
					ToolStripMenuItem toolStripMenuItem = menuItem as ToolStripMenuItem;
					ColorPaletteControl colorPaletteControl = new ColorPaletteControl();
					colorPaletteControl.SetRenderContext(GetRenderContext());
					colorPaletteControl.SetDragEnabled(false);
					colorPaletteControl.SetSelectionHandler(new EventHandler(OnPaletteSelection));
					ToolStripControlHost toolStripControlHost = new ToolStripControlHost(colorPaletteControl);

					ToolStripDropDown toolStripDropDown = new ToolStripDropDown();
					toolStripDropDown.Items.Add(toolStripControlHost);
					toolStripMenuItem.DropDown = toolStripDropDown;

                    colorPalette = colorPaletteControl;
                }
            }

            /// <summary>
            /// Same rule as the colour overload, with an icon palette control in place of the
            /// colour one.
            /// </summary>
            internal void CreateSubMenuToolStripDropDownEvent(IMenuItem menuItem, int subMenuCustomIndex, out int createdSubMenuCustomIndex, out IIconPalette iconPalette)
            {
                createdSubMenuCustomIndex = 5;
                iconPalette = null;
                if (subMenuCustomIndex > createdSubMenuCustomIndex)
                {
                    ToolStripMenuItem toolStripMenuItem = menuItem as ToolStripMenuItem;
                    IconPaletteControl iconPaletteControl = new IconPaletteControl();
                    iconPaletteControl.SetRenderContext(GetRenderContext());
                    iconPaletteControl.SetDragEnabled(false);
                    iconPaletteControl.SetSelectionHandler(new EventHandler(OnPaletteSelection));
                    ToolStripControlHost toolStripControlHost = new ToolStripControlHost(iconPaletteControl);

                    ToolStripDropDown toolStripDropDown = new ToolStripDropDown();
                    toolStripDropDown.Items.Add(toolStripControlHost);
                    toolStripMenuItem.DropDown = toolStripDropDown;

                    iconPalette = iconPaletteControl;
                }
            }

            /// <summary>
            /// The owner prepares its menu before its items are read, so the items handed to the
            /// base reflect that preparation.
            /// </summary>
            protected override void EndInitOrLoadEvents()
			{
				GetMenuOwner().PrepareMenu();
				base.SetMenuItems(GetMenuOwner().GetMenuItems());
				base.EndInitOrLoadEvents();
			}

			protected override Task OnExecuteEvent(QueuedEvent e, object args)
			{
				return GetMenuOwner().ExecuteEventAsync(e, args);
			}

			/// <summary>
			/// The base close handling runs before the owner is told that the menu closed.
			/// </summary>
			protected override void OnClosed(ToolStripDropDownClosedEventArgs e)
			{
				base.OnClosed(e);
				GetMenuOwner().OnMenuClosed();
			}

			protected override void DrawMenu(Graphics g, ToolStripMenuItem toolStripMenuItem)
			{
				MenuTheme theme = GetTheme();
				Rectangle toolStripMenuItemContentRectangle = toolStripMenuItem.ContentRectangle;
				string toolStripMenuItemName = toolStripMenuItem.Name;
				switch (toolStripMenuItemName)
				{
					case "filterHeaderLabelMenuItem":
						string text = toolStripMenuItem.Text;
						int x = toolStripMenuItemContentRectangle.X;
						// The gradient starts one pixel above the content area and is one pixel
						// taller, so its bottom edge stays put: content (4,2,100,20) gives
						// (4,1,100,21).
						int y = toolStripMenuItemContentRectangle.Y - 1;
						int width = toolStripMenuItemContentRectangle.Width;
						int height = toolStripMenuItemContentRectangle.Height + 1;
						Rectangle r = new Rectangle(x, y, width, height);
						ControlDrawing.DrawGradient(g, r);

						ControlDrawing.DrawHeaderText(g, theme, FontStyle.Bold, toolStripMenuItemContentRectangle, text, true, -1);

						break;
					case "filterCellColorMenuItem":
					case "filterFontColorMenuItem":
						LayoutRect moreRect = CentreRectangle(toolStripMenuItemContentRectangle);
						using (MenuCanvas canvas = theme.CreateCanvas(g, GetRenderContext()))
						{
							MyToolStripCBoxSimple myToolStripCBoxSimple = new MyToolStripCBoxSimple();
							// The item's Tag must hold a ColorIndex for this cast to succeed.
							ColorIndex colorIndex = (ColorIndex)toolStripMenuItem.Tag;
							myToolStripCBoxSimple.SetColorIndex(colorIndex.GetColorIndex(), ref moreRect);
							myToolStripCBoxSimple.Draw(canvas);
						}
						g.DrawRectangle(System.Drawing.SystemPens.ControlDark, RectConverter.ToRectangle(moreRect));
						break;
					case "filterCellIconMenuItem":
						using (MenuCanvas canvas = theme.CreateCanvas(g, GetRenderContext()))
						{
							LayoutRect r1 = CentreRectangle(toolStripMenuItemContentRectangle);
							MyToolStripIconBoxSimple myToolStripIconBoxSimple = new MyToolStripIconBoxSimple(this);

							IconIndex iconIndex = (IconIndex)toolStripMenuItem.Tag;

							// Position the text after the icon.
							int textPos = r1.GetRight() + canvas.GetFont().GetHeight(24);

							// The icon box was given this object as its host, and the host's
							// GetBounds returns these stored bounds, so they are set before
							// Prepare and drawing.
							SetIconBounds(r1);
							myToolStripIconBoxSimple.Prepare();
							myToolStripIconBoxSimple.SetIconIndex(canvas, iconIndex.GetIconIndex(), textPos);
							myToolStripIconBoxSimple.Draw(canvas);
						}
						break;
					default:
						base.DrawMenu(g, toolStripMenuItem);
						break;
				}
			}

			/// <summary>
			/// Returns a box that is half the width and three quarters of the height, centred with
			/// integer division: 100x20 at (0,0) gives width 50, height 15 at (25,2).
			/// </summary>
			private LayoutRect CentreRectangle(Rectangle r)
			{
				int x = r.X;
				int y = r.Y;
				int w = r.Width;
				int h = r.Height;
				int iconW = (int)((w * 50.0) / 100.0);
				int iconH = (int)((h * 75.0) / 100.0);
				int iconX = x + ((w - iconW) / 2);
				int iconY = y + ((h - iconH) / 2);
				return new LayoutRect(iconX, iconY, iconW, iconH);
			}

			private LayoutRect GetIconBounds()
			{
				return iconBounds;
			}

			private void SetIconBounds(LayoutRect bounds)
			{
				iconBounds = bounds;
			}

			MyToolStripIconBoxSimple.IconKind MyToolStripIconBoxSimple.IHost.GetKind()
			{
				// Always reports the enum's default kind.
				return default(MyToolStripIconBoxSimple.IconKind);
			}

			LayoutRect MyToolStripIconBoxSimple.IHost.GetBounds()
			{
				return GetIconBounds();
			}

			HAlign MyToolStripIconBoxSimple.IHost.GetHorizontalAlignment()
			{
				return HAlign.Center;
			}

			VAlign MyToolStripIconBoxSimple.IHost.GetVerticalAlignment()
			{
				return VAlign.Center;
			}

			private SpreadsheetGearForm GetForm()
			{
				return (SpreadsheetGearForm)GetPagedForm();
			}

			private DropDownMenuOwner GetMenuOwner()
			{
				return GetForm().GetMenuOwner();
			}

			/// <summary>
			/// Only the first palette selection is forwarded to OnItemSelected; later ones are
			/// ignored while the handled flag stays set.
			/// </summary>
			private void OnPaletteSelection(object sender, EventArgs e)
			{
				if (IsSelectionHandled())
				{
					return;
				}
				SetSelectionHandled();
				base.OnItemSelected(sender);
			}
		}

	}
}
