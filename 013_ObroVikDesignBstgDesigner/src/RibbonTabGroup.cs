/*
 * Shows a fixed-height group panel with a caption along its bottom and arranges its children into
 * columns of up to three stacked rows. ShouldMoveToNextColumn decides where each column ends.
 * BstgRecalcControls uses that rule to place controls, and GetMaxChildControlsWidth uses the same
 * rule to measure their total width. SetControlSize uses that measured width to widen the group
 * beyond its caption, and the layout uses it to center content narrower than the caption. Buttons
 * in one column are given a common width, and menus of menu-bearing children are closed or
 * reopened across the groups of the parent view.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonTabGroup : BstgControl
	{
		internal const int InterspaceInterval = 4;
		/// <summary>
		/// The three line tops are 24 apart and give the row positions inside a column; all of
		/// these values are scaled through GetSizeFromDpiInt where they are used.
		/// </summary>
		internal const int GroupHeight = 90;
		internal const int BorderInterspace = 4;
		internal const int CaptionInterspace = 2;
		internal const int HorizontalControlsInterspace = 2;
		internal const int MaxCountInColumn = 3;
		internal const int FirstLineTopPosition = 3;
		internal const int SecondLineTopPosition = 27;
		internal const int ThirdLineTopPosition = 51;

		public RibbonTabGroup(RibbonTabView parentView) : base()
		{
			ParentRibbonTabView = parentView;
			// The group adds itself to the view here, so Parent is already set when the first size
			// pass runs.
			parentView.Controls.Add(this);

			MinimumSize = new Size(0 ,0) ;
			ControlFont = new Font("Segoe UI, Tahoma", 8);
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = true;
		    this.Location = new Point(0, 0);
            this.TopControlsInterspace = 2;
		    this.SetControlMinimumSize();
		    this.SetControlSize();
		}

		protected override void FillDragAndDropDefaultsLists()
		{
		    DragAndDropShuffles.Add(typeof(RibbonTabGroup));
		    DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabView));
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		internal override void SetControlMinimumSize()
		{
			// The caption is measured on a temporary Graphics that is disposed as soon as the
			// measurement is done.
			Graphics gr = this.CreateGraphics();
			SizeF sz = gr.MeasureString(Caption,ControlFont);
			gr.Dispose();

			int width = System.Convert.ToInt32(sz.Width) + this.GetSizeFromDpiInt(InterspaceInterval) * 2;

            this.MinimumSize = new Size(width, this.GetSizeFromDpiInt(GroupHeight));			
			this.SetControlSize();
		}

		internal override void SetControlSize()
		{
			// Example: a caption 50 wide gives a minimum of 58; if the columns measure 70, then 70
			// + 4 = 74 is wider and wins. The height stays at the fixed group height.
			int width = System.Math.Max(this.MinimumSize.Width, this.GetMaxChildControlsWidth() + this.GetSizeFromDpiInt(CaptionInterspace) * 2);

			this.Size = new Size(width, (MinimumSize.Height));
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			LinearGradientBrush brush = new LinearGradientBrush(this.DisplayRectangle, Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(brush, this.DisplayRectangle);
		    if (brush != null) brush.Dispose();
		    brush = null;

			// Draws a light vertical separator on the right edge, starting 4 scaled pixels below
			// the top.
			Pen pen=new Pen(Color.FromArgb(231, 231, 232));
			e.Graphics.DrawLine(pen,
				new Point(this.DisplayRectangle.X+this.DisplayRectangle.Width-1,
                    this.DisplayRectangle.Y + this.GetSizeFromDpiInt(4)),
				new Point(this.DisplayRectangle.X+this.DisplayRectangle.Width-1,
				this.DisplayRectangle.Y+this.DisplayRectangle.Height - 1));
		    if (pen != null) pen.Dispose();
		    pen = null;
			
			if (Caption != null && Caption != string.Empty)
			{
				// The caption is centered horizontally and bottom-aligned in a rectangle that ends
				// 2 scaled pixels above the bottom, and it is not wrapped.
				Rectangle R = new Rectangle(
					this.DisplayRectangle.X,
					this.DisplayRectangle.Y, 
					this.DisplayRectangle.Width, 
                    this.DisplayRectangle.Height - this.GetSizeFromDpiInt(2));

				StringFormat stringFormat = new StringFormat();
				stringFormat.LineAlignment = StringAlignment.Far;
				stringFormat.Alignment = StringAlignment.Center;
				stringFormat.FormatFlags = StringFormatFlags.NoWrap;

				SolidBrush br=new SolidBrush(Color.FromArgb(91, 98, 108));
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.DrawString(Caption, ControlFont, br, R ,stringFormat);
			    if (br != null) br.Dispose();
			    br = null;
			    if (stringFormat != null) stringFormat.Dispose();
			    stringFormat = null;
			}

			base.OnPaint (e);
		}
		/// <summary>
		/// A true result closes the column after CurrControl, and the count passed in already
		/// includes that control. Large Image32AndCaption controls, gallery buttons and sections
		/// each take a column of their own, and the column before one of them closes early. Example
		/// with four small controls A, B, C and D: A (count 1) and B (count 2) return false, C
		/// reaches 3 and returns true, and D opens a new column.
		/// </summary>
		internal bool ShouldMoveToNextColumn(BstgControl CurrControl,int CountInCurrentColumn)
		{
			if (CurrControl.DisplayMode == RibbonTabDisplayMode.Image32AndCaption || CurrControl is RibbonTabGalleryButton || CurrControl is ObroVik.Design.BstgDesigner.RibbonTabGroupSection)
			{
				return true;
			}
			BstgControl nextControl=null;
			// The next control is found by its index in LeftControls, so its visibility is not
			// checked here. If there is no next control, or its mode is some other mode, the
			// method falls through to false.
			int currIndex =  this.LeftControls.IndexOf(CurrControl);
			if (currIndex+1 < LeftControls.Count)
			{
				nextControl = (BstgControl)LeftControls[currIndex+1];
			}

			if (nextControl != null)
			{
				if (nextControl is ObroVik.Design.BstgDesigner.RibbonTabGalleryButton)
				{
					return true;
				}
				if (nextControl is ObroVik.Design.BstgDesigner.RibbonTabGroupSection)
				{
					return true;
				}
				if (nextControl.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
				{
					return true;
				}
				if (nextControl.DisplayMode == RibbonTabDisplayMode.Image16AndCaption || nextControl.DisplayMode == RibbonTabDisplayMode.ImageOnly || nextControl.DisplayMode == RibbonTabDisplayMode.CaptionOnly)
				{
					if (CountInCurrentColumn == RibbonTabGroup.MaxCountInColumn)
					{
						return true;
					}
				}
			}

			return false;
		}

		internal void ResizeAllMenusInCurrentColumn(int CountInCurrentColumn,int MaxWidthInColumn)
		{
			// Handles the column still open after layout by anchoring at the last entry of
			// LeftControls. A zero count or an empty list leaves every width unchanged.
			if (CountInCurrentColumn  == 0)
			{
				return;
			}
			if (LeftControls.Count < 1)
			{
				return;
			} 
			ResizeAllMenusInCurrentColumn((BstgControl)this.LeftControls[this.LeftControls.Count - 1],CountInCurrentColumn,MaxWidthInColumn);
		}

		internal void ResizeAllMenusInCurrentColumn(BstgControl CurrControl,int CountInCurrentColumn,int MaxWidthInColumn)
		{
			// Walks back CountInCurrentColumn list positions from CurrControl and stops at index
			// 0. Only RibbonTabButton entries get the shared column width; other controls keep
			// their own width.
			int currIndex =  this.LeftControls.IndexOf(CurrControl);
			for (int i=0;i<CountInCurrentColumn;i++)
			{
				int index = currIndex-i;
				if (index < 0)
				{
					break;
				}
				if (this.LeftControls[index] is RibbonTabButton)
				{
					(this.LeftControls[index] as RibbonTabButton).MinimumSizeInColumn = MaxWidthInColumn;
				}
			}
		}

		internal void SetControlsLocationsToNull()
		{
			// Moves every visible child to the origin while layout is suspended, so layout runs
			// once when it resumes instead of once per move.
			this.SuspendLayout();
			foreach(BstgControl control in this.LeftControls)
			{
				if (control.Visible)
				{
					control.Location = new Point(0,0);
				}
			}
			this.ResumeLayout();
			
		}

		internal override void BstgRecalcControls ()
		{
			// When the content is narrower than the caption-based minimum, it is centered instead.
			// Example: a display width of 100 and content of 60 start at X + 20.
			int left = this.DisplayRectangle.X + this.GetSizeFromDpiInt(CaptionInterspace) + 1;	
			int controlsWidth = this.GetMaxChildControlsWidth();
			if (controlsWidth < this.MinimumSize.Width)
			{
				left = this.DisplayRectangle.X + System.Convert.ToInt32((this.DisplayRectangle.Width - controlsWidth) / 2);
			}

			bool isNewColumn = false;
			int countInCurrentColumn = 0;
			int currMinWidth=0;
			int top = 0;
			foreach(BstgControl control in LeftControls)
			{  
				if (control.Visible)
				{
					// The row slot follows the position in the column. Gallery buttons are then
					// placed at the middle line value without DPI scaling, and sections at 1.
					if (countInCurrentColumn == 0)
					{
						top = GetSizeFromDpiInt(FirstLineTopPosition);
					}
					else if (countInCurrentColumn == 1)
					{
						top = GetSizeFromDpiInt(SecondLineTopPosition);
					}
					else if (countInCurrentColumn == 2)
					{
						top = GetSizeFromDpiInt(ThirdLineTopPosition);
					}
					if (control is ObroVik.Design.BstgDesigner.RibbonTabGalleryButton)
					{
						top = RibbonTabGroup.SecondLineTopPosition;
					}
					else if (control is ObroVik.Design.BstgDesigner.RibbonTabGroupSection)
					{
                        top = 1;
					}
					
					control.Location = new Point(left,top);
					int currWidth = (int)(control.MinimumSize.Width);
					// A section counts the width of its own columns plus the caption interspace on
					// each side, not its MinimumSize.
					if (control is ObroVik.Design.BstgDesigner.RibbonTabGroupSection)
					{
						currWidth = (control as ObroVik.Design.BstgDesigner.RibbonTabGroupSection).GetMaxChildControlsWidth() + GetSizeFromDpiInt(CaptionInterspace)*2;
					}
					currMinWidth = System.Math.Max(currMinWidth,currWidth);
					
					countInCurrentColumn++;

					isNewColumn = this.ShouldMoveToNextColumn(control,countInCurrentColumn);
					// Closing a column gives its buttons the widest width seen, then moves left
					// past that width plus the horizontal interspace.
					if (isNewColumn)
					{
						this.ResizeAllMenusInCurrentColumn(control,countInCurrentColumn,currMinWidth);
						left = left + currMinWidth + GetSizeFromDpiInt(HorizontalControlsInterspace);
						countInCurrentColumn = 0;
						currMinWidth = 0;
						isNewColumn = false;
					}
				}
			}
			// isNewColumn is reset inside the loop, so this branch runs after every pass and sizes
			// any trailing open column.
			if (!isNewColumn)
			{
				this.ResizeAllMenusInCurrentColumn(countInCurrentColumn,currMinWidth);
			}
		}

		internal int GetMaxChildControlsWidth()
		{
			// Must end columns at the same points as BstgRecalcControls, or centering and group
			// width will not match the placed controls. Example: closed columns of 40 and 50 plus
			// an open column of 30 give 40 + 2 + 50 + 2 + 30 = 124. When the last control closes
			// its own column, the total ends with a trailing gap.
			int totalLead=0;
			
			int countInCurrentColumn=0;
			int currMinWidth=0;
			foreach(BstgControl control in this.LeftControls)
			{  
				if (control.Visible)
				{
					int currWidth = (int)(control.MinimumSize.Width);
					if (control is ObroVik.Design.BstgDesigner.RibbonTabGroupSection)
					{
						currWidth = (control as ObroVik.Design.BstgDesigner.RibbonTabGroupSection).GetMaxChildControlsWidth() + this.GetSizeFromDpiInt(CaptionInterspace)*2;
					}

					currMinWidth = System.Math.Max(currMinWidth,currWidth);

					countInCurrentColumn++;

					if (this.ShouldMoveToNextColumn(control,countInCurrentColumn))
					{
						totalLead = totalLead + currMinWidth + this.GetSizeFromDpiInt(HorizontalControlsInterspace);
						countInCurrentColumn = 0;
						currMinWidth = 0;
					}
				}
			}
			totalLead = totalLead + currMinWidth;
			return totalLead;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// The caption centering and the separator position depend on the size, so the whole
			// group is repainted.
			this.Invalidate();
			base.OnSizeChanged (e);
		}

		internal void CloseAllMenus(BstgControl selectedControl)
		{
			// Visits every other group in the parent view, skipping this group, and closes the
			// menu of each child of the five menu-bearing types except selectedControl.
			foreach(BstgControl group in this.ParentRibbonTabView.LeftControls)
			{
				if (group!=this)
				{
					foreach(BstgControl control in group.LeftControls)
					{
						if (control != selectedControl)
						{
							if (control is ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor)
							{
								(control as ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor).CloseMenu();
							}
							if (control is ObroVik.Design.BstgDesigner.RibbonTabDropDown)
							{
								(control as ObroVik.Design.BstgDesigner.RibbonTabDropDown).CloseMenu();
							}
							if (control is ObroVik.Design.BstgDesigner.RibbonTabComboBox)
							{
								(control as ObroVik.Design.BstgDesigner.RibbonTabComboBox).CloseMenu();
							}
							if (control is ObroVik.Design.BstgDesigner.RibbonTabSplitButton)
							{
								(control as ObroVik.Design.BstgDesigner.RibbonTabSplitButton).CloseMenu();
							}
							if (control is ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton)
							{
								(control as ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton).CloseMenu();
							}
						}
					}
				}	
			}

		}

		protected override void OnLocationChanged(EventArgs e)
		{
			// After the group moves, each menu-bearing child whose menu is showing gets ReOpenMenu
			// before the base handler runs.
			foreach(BstgControl control in this.LeftControls)
			{
				if (control is ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor && (control as ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor).IsMenuShown)
				{
					(control as ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor).ReOpenMenu();
				}
				if (control is ObroVik.Design.BstgDesigner.RibbonTabDropDown && (control as ObroVik.Design.BstgDesigner.RibbonTabDropDown).IsMenuShown)
				{
					(control as ObroVik.Design.BstgDesigner.RibbonTabDropDown).ReOpenMenu();
				}
				if (control is ObroVik.Design.BstgDesigner.RibbonTabComboBox && (control as ObroVik.Design.BstgDesigner.RibbonTabComboBox).IsMenuShown)
				{
					(control as ObroVik.Design.BstgDesigner.RibbonTabComboBox).ReOpenMenu();
				}
				if (control is ObroVik.Design.BstgDesigner.RibbonTabSplitButton && (control as ObroVik.Design.BstgDesigner.RibbonTabSplitButton).IsMenuShown)
				{
					(control as ObroVik.Design.BstgDesigner.RibbonTabSplitButton).ReOpenMenu();
				}
				if (control is ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton && (control as ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton).IsMenuShown)
				{
					(control as ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton).ReOpenMenu();
				}
			}
			base.OnLocationChanged (e);
		}
    }
}
