/*
 * A popup list, placed directly on a RibbonTabView, that shows the RibbonTabMenuSection groups of
 * an owner control such as a split button, drop-down, combo box or flyout anchor. ShowMenu first
 * closes the flyouts of the nearest enclosing container that is not a RibbonTabMenuItems, then
 * shows, sizes and places this list next to its owner. CloseMenu hides it after closing the
 * flyouts nested in its sections. Width follows the owner's width and the widest child, and
 * children are stacked top to bottom. IsMenuShown is set by ShowMenu and cleared by CloseMenu, and
 * it stops ShowMenu from running twice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonTabMenuItems : BstgControl
	{
		/// <summary>
		/// Owner whose width sets the minimum width when not null, and whose screen position
		/// anchors the popup in SetMenuItemsLocation.
		/// </summary>
		internal BstgControl ParentMenu;
		/// <summary>
		/// Read by ReOpenMenu on nested lists so that only flyouts that are open get reopened.
		/// </summary>
		internal bool IsMenuShown = false;

		/// <summary>
		/// Added to the view's Controls rather than to the owner's, so the popup can be drawn over
		/// other view content; it starts hidden at the origin.
		/// </summary>
		internal RibbonTabMenuItems(RibbonTabView parentView, BstgControl parentMenu)
		{
			this.ParentRibbonTabView = parentView;
			parentView.Controls.Add(this);
			
			this.Visible = false;
			ParentMenu = parentMenu;
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = false;

			this.Location = new Point(0, 0);

			this.TopControlsInterspace = 1;

			SetControlMinimumSize();
		}

		internal override void SetControlMinimumSize()
		{
			// Sizes are given in DPI-independent units; the owner's width replaces 30, so the list
			// is at least as wide as the control that opened it.
			int minHeight = GetSizeFromDpiInt(24);
			int minWidth = GetSizeFromDpiInt(30);
			if (ParentMenu != null)
				minWidth = ParentMenu.Width;

			MinimumSize = new Size(minWidth, minHeight);

			// MinimumSize must be set first, because SetControlSize copies it into Size.
			SetControlSize();
			BstgResetControlsWidth();
		}

		internal override void SetControlSize()
		{
			Size = MinimumSize;
		}

		internal override int GetMinimumChildControlsWidth()
		{
			int MinWidth = MinimumSize.Width;
			foreach (BstgControl ctrl in LeftControls)
				MinWidth = Math.Max(MinWidth, ctrl.GetMinimumChildControlsWidth());
			return MinWidth;
		}

		internal override void BstgResetControlsWidth()
		{
			// Children read MinimumChildControlsWidth in their own SetControlSize, so it must be
			// updated before the loop resizes them.
			MinimumChildControlsWidth = Math.Max(GetMinimumChildControlsWidth(), MinimumSize.Width);
			foreach (BstgControl ctrl in LeftControls)
				ctrl.SetControlSize();
			SetControlSize();
		}

		/// <summary>
		/// True if the argument is this list, one of its sections, or anything reached through a
		/// section's flyout anchors, searched recursively.
		/// </summary>
		internal bool IsIncludeParent(BstgControl IncludedParent)
		{
			if (this == IncludedParent)
				return true;
			foreach (BstgControl ctrl in LeftControls)
			{
				if (ctrl is RibbonTabMenuSection)
				{
					if (ctrl == IncludedParent)
						return true;

					if ((ctrl as RibbonTabMenuSection).IsIncludeParent(IncludedParent))
						return true;
				}
			}
			return false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			SolidBrush BkgFillBrush = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(BkgFillBrush, DisplayRectangle);
			BkgFillBrush.Dispose();

			Pen currPen = new Pen(Color.FromArgb(177, 186, 196));
			// Shrinking by 1 keeps the right and bottom border lines inside the client area.
			Rectangle currRect = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1);
			e.Graphics.DrawRectangle(currPen, currRect);
			if (currPen != null)
				currPen.Dispose();
			currPen = null;

			foreach (BstgControl ctrl in LeftControls)
			{
				if (ctrl is RibbonTabMenuSection)
				{
					RibbonTabMenuSection menu = ctrl as RibbonTabMenuSection;
					// Repaints each section's caption band at the list's inner width (Width - 2)
					// so the band stops short of the 1-pixel border.
					Rectangle menuRect = new Rectangle(menu.Location.X, menu.Location.Y, DisplayRectangle.Width - 2, GetSizeFromDpiInt(menu.CaptionHeight));

					SolidBrush currBrush = new SolidBrush(Color.FromArgb(240, 242, 245));
					e.Graphics.FillRectangle(currBrush, menuRect);
					if (currBrush != null)
						currBrush.Dispose();
					currBrush = null;

					currPen = new Pen(Color.FromArgb(226, 228, 231));
					e.Graphics.DrawLine(currPen, new Point(menuRect.X, menuRect.Bottom - 1), new Point(menuRect.X + menuRect.Width, menuRect.Bottom - 1));
					if (currPen != null)
						currPen.Dispose();
					currPen = null;
				}
			}
		}

		/// <summary>
		/// Raises, resizes and places a list that is already shown, then does the same for every
		/// flyout whose list is still open, so nested popups follow a layout change.
		/// </summary>
		internal override void ReOpenMenu()
		{
			this.BringToFront();
			SetControlMinimumSize();
			this.Invalidate();
			SetMenuItemsLocation();


			foreach (BstgControl ctrl in LeftControls)
			{
				if (ctrl is RibbonTabMenuSection)
				{
					foreach (BstgControl subctrl in ctrl.LeftControls)
					{
						if (subctrl is RibbonTabFlyoutAnchor)
						{
							if ((subctrl as RibbonTabFlyoutAnchor).ControlsList != null)
								if ((subctrl as RibbonTabFlyoutAnchor).ControlsList.IsMenuShown)
								{
									(subctrl as RibbonTabFlyoutAnchor).ReOpenMenu();
								}
						}
					}
				}
			}
		}

		internal void SetMenuItemsLocation()
		{
			// Drop-down style owners open the list below their bottom-left corner; the point is
			// mapped from owner coordinates to screen and then to view coordinates.
			if (ParentMenu is RibbonTabSplitButton || ParentMenu is RibbonTabMRUSplitButton ||
			   ParentMenu is RibbonTabDropDown || ParentMenu is RibbonTabComboBox)
			{
				this.Location = ParentRibbonTabView.PointToClient(ParentMenu.PointToScreen(new Point(0, ParentMenu.Height)));
				return;
			}

			if (ParentMenu is RibbonTabFlyoutAnchor)
			{
				// A flyout anchor that is not in a popup opens below itself; inside a popup it
				// opens 2 pixels to the right of its right edge.
				if (!(ParentMenu as RibbonTabFlyoutAnchor).IsPopup())
				{
					this.Location = ParentRibbonTabView.PointToClient(ParentMenu.PointToScreen(new Point(0, ParentMenu.Height)));
					return;
				}

				this.Location = ParentRibbonTabView.PointToClient(ParentMenu.PointToScreen(new Point(ParentMenu.Width + 2, 0)));
				return;
			}

			// Other owners open the menu at their right edge, given in the owner's own coordinates.
			this.Location = ParentRibbonTabView.PointToClient(ParentMenu.PointToScreen(new Point(ParentMenu.Width, 0)));
		}

		internal void ShowMenu()
		{
			if (IsMenuShown)
				return;

			// With RibbonTabMenuItems in the skip list, every flyout anchor in the container's
			// sections is closed before this list opens.
			List<Type> listSkipParent = new List<Type>();
			listSkipParent.Add(typeof(RibbonTabMenuItems));
			BstgControl menu = BstgService.GetFirstIncludeParentTypeNotThis(this, listSkipParent);
			if (menu != null)
				foreach (BstgControl ctrl in menu.LeftControls)
				{
					if (ctrl is RibbonTabMenuSection)
					{
						foreach (BstgControl subctrl in ctrl.LeftControls)
						{
							if (subctrl is RibbonTabFlyoutAnchor)
							{
								(subctrl as RibbonTabFlyoutAnchor).CloseMenu();
							}
						}
					}
				}


			// The list is made visible and brought to the front before it is sized and placed, and
			// IsMenuShown is set last.
			this.Visible = true;
			this.BringToFront();
			SetControlMinimumSize();
			this.Invalidate();
			SetMenuItemsLocation();
			IsMenuShown = true;
		}


		/// <summary>
		/// Nested flyouts are closed first so deeper popups do not stay visible; the owner is
		/// invalidated so it repaints in its closed state.
		/// </summary>
		internal override void CloseMenu()
		{
			foreach (BstgControl ctrl in LeftControls)
			{
				if (ctrl is RibbonTabMenuSection)
				{
					foreach (BstgControl subctrl in ctrl.LeftControls)
					{
						if (subctrl is RibbonTabFlyoutAnchor)
						{
							(subctrl as RibbonTabFlyoutAnchor).CloseMenu();
						}
					}
				}
			}

			if (ParentMenu != null)
				ParentMenu.Invalidate();

			this.Visible = false;
			IsMenuShown = false;
		}

		/// <summary>
		/// Opens the flyouts on the path to the view's SelectedControl. It stops if the selection
		/// is a direct child; an anchor that is selected opens its own menu, and an anchor whose
		/// child menus hold the selection opens and recurses into its list.
		/// </summary>
		internal void OpenMenuToSelectedControl()
		{
			foreach (BstgControl ctrl in LeftControls)
			{
				if (ctrl == ParentRibbonTabView.SelectedControl)
					return;

				if (ctrl is RibbonTabMenuSection)
				{
					foreach (BstgControl subctrl in ctrl.LeftControls)
					{
						if (subctrl == ParentRibbonTabView.SelectedControl)
						{
							if (subctrl is RibbonTabFlyoutAnchor)
								(subctrl as RibbonTabFlyoutAnchor).OpenMenu();
							return;
						}
						if (subctrl is RibbonTabFlyoutAnchor && (subctrl as RibbonTabFlyoutAnchor).IsSelectedControlInChildMenus(false))
						{
							(subctrl as RibbonTabFlyoutAnchor).OpenMenu();
							if ((subctrl as RibbonTabFlyoutAnchor).ControlsList != null)
								(subctrl as RibbonTabFlyoutAnchor).ControlsList.OpenMenuToSelectedControl();
						}
					}
				}
			}
		}

		internal override void BstgRecalcControls()
		{
			// Visible children are placed at X = 1, inside the border, starting from
			// TopControlsInterspace; sections 50 and 30 high land at Y = 1 and Y = 51. Hidden
			// children take no space.
			int nextStartPosition = TopControlsInterspace;
			foreach (BstgControl ctrl in LeftControls)
				if (ctrl.Visible)
				{
					ctrl.Location = new Point(1, nextStartPosition);
					nextStartPosition += ctrl.Size.Height;
				}
		}
	}
}
