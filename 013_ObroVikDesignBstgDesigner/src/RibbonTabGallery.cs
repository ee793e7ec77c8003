/*
 * Arranges its visible children in a grid of at most Columns cells per row and sizes itself to fit
 * them. Changing ElementSize or Columns recomputes the minimum size, which runs SetControlSize and
 * BstgResetControlsWidth, and then reruns the grid layout. The grid layout in turn makes the
 * parent redo its layout, minimum size and child widths. Widths flow downward: each child sizes
 * itself after MinimumChildControlsWidth is set, and that value is at least the parent's.
 */
using System;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonTabGallery : BstgControl
	{
		private System.Drawing.Size elementSize;
		/// <summary>
		/// Serves as the padding inside the gallery edges and also as the gap between cells in
		/// BstgRecalcControls.
		/// </summary>
		internal int BordersIndent = 3;
		public int columns;
		internal const int MinimumHeight = 20;
		internal const int MinimumWidth = 20;
		internal const int ControlsIndent = 4 ;
		internal const int BorderWidth = 10;
		public Size ElementSize
		{
			get 
			{ 
				return elementSize; 
			}
			set 
			{
				// Children are re-measured as well as the gallery, because a gallery button reads
				// this size through its ElementDimension.
				elementSize = value;
				this.SetControlMinimumSize();
                foreach(BstgControl control in this.LeftControls)
                {
                    control.SetControlMinimumSize();
                }

			    this.BstgRecalcControls();
			}
		}
		public int Columns
		{
			get 
			{ 
				return columns; 
			}
			set 
			{
				// An unchanged value skips every relayout below. The field starts at 0, so the
				// constructor's value of 10 always gets through.
				if (columns == value)
				{
					return;				
				}
				columns = value;
				this.SetControlMinimumSize();
				this.BstgResetControlsWidth();
				this.BstgRecalcControls();
                // The gallery's width has changed, so the parent must place its children again.
                if (this.Parent != null)
                {
                    (this.Parent as BstgControl).BstgRecalcControls();
                }
			}
		}

		public RibbonTabGallery(ObroVik.Design.BstgDesigner.RibbonTabView ParentView) : base()
		{
			this.ParentRibbonTabView = ParentView;

			this.MinimumSize = new Size(0,0);
			this.DisplayMode = RibbonTabDisplayMode.CaptionOnly;
			// This runs while Columns is still 0, so the first size pass counts zero columns;
			// setting Columns on the next line redoes it.
			this.ElementSize = new Size (16, 16);
			this.Columns = 10;
			IsMouseOverInvalidate = false;
			this.IsDragAndDropAllowed = true;
			this.AllowedCloseMenuIfSelected = false;

			this.SetControlMinimumSize();
		}

		internal override void SetControlMinimumSize()
		{
		    // Only as many columns as there are controls are counted, so a sparsely filled gallery
		    // stays narrow. With a 16-wide element, 3 controls, Columns 10 and GetSizeFromDpiInt
		    // leaving values unchanged, the width is 26*3 + 4*2 + 3*2 = 92, which is above the 20
		    // floor.
		    int columns = (this.ControlsCount < this.Columns) ? this.ControlsCount : this.Columns;
            int width = this.GetSizeFromDpiInt(this.ElementSize.Width + this.GetSizeFromDpiInt(10)) * columns + this.GetSizeFromDpiInt(ControlsIndent) * (columns - 1) + this.GetSizeFromDpiInt(this.BordersIndent) * 2;
		    int minWidth = Math.Max(this.GetSizeFromDpiInt(20), width);

            this.MinimumSize = new Size(minWidth, this.GetSizeFromDpiInt(20));    			
			this.SetControlSize();
			this.BstgResetControlsWidth();
		}

		internal override void SetControlSize()
		{
		    int width = 0;
		    // Without a parent the width is 0; the height comes from
		    // BstgService.GetLatestBottomPosition for this gallery.
		    if (this.Parent != null)
		    {
                width = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }

			this.Size = new Size(width, BstgService.GetLatestBottomPosition(this));
			this.Invalidate();
			this.BstgResetControlsWidth();
		}

		internal void BstgResetItemSizes()
		{
            foreach(BstgControl control in this.LeftControls)
			{
                // The gallery's DisplayMode is copied to each child before that child recomputes
                // its minimum size, because the size is measured right after.
                control.DisplayMode = DisplayMode;
                control.SetControlMinimumSize();
			}
			this.BstgRecalcControls();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush brush = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(brush, this.DisplayRectangle);
		    if (brush != null) brush.Dispose();
			base.OnPaint (e);
		}

		internal override void BstgResetControlsWidth()
		{
            MinimumChildControlsWidth = GetMinimumChildControlsWidth();
            if (this.Parent != null)
            {
                // Taking the larger of the two means a nested gallery's children are never given
                // less than the enclosing value, and each child then resizes from it.
                MinimumChildControlsWidth = Math.Max(MinimumChildControlsWidth, (this.Parent as BstgControl).MinimumChildControlsWidth);
            }
            foreach(BstgControl control in this.LeftControls)
			{
                control.SetControlSize();
			}
		}

		internal override void BstgRecalcControls()
		{
			int top = this.DisplayRectangle.Y + this.GetSizeFromDpiInt(this.BordersIndent);
			int countInRow = 1;
		    // Example: with 5 visible controls and Columns 2 the rows hold 2, 2 and 1 cells. Each
		    // new row starts at the previous top plus the tallest control in that row plus the
		    // indent. Invisible controls are skipped and take no cell.
		    int columns = (this.ControlsCount < this.Columns) ? this.ControlsCount : this.Columns;

            int left = this.DisplayRectangle.X + this.GetSizeFromDpiInt(this.BordersIndent);
			int height = 0;
			foreach(BstgControl control in this.LeftControls)
			{
				if (control.Visible)
				{
					control.Location = new Point(left, top);
					left += control.Size.Width + this.GetSizeFromDpiInt(this.BordersIndent);
					height = Math.Max(height, control.Size.Height);
					if (countInRow >= columns)
					{
						countInRow = 1;
						left = this.DisplayRectangle.X + this.GetSizeFromDpiInt(this.BordersIndent);
						top += height + this.GetSizeFromDpiInt(this.BordersIndent);
						height = 0;
					} 
					else
					{
						countInRow++;
					}
				}
			}

            // After the cells are placed, the parent lays out again, then recomputes its minimum
            // size and finally its child widths, in that order.
            if (this.Parent != null)
            {
                (this.Parent as BstgControl).BstgRecalcControls();
                (this.Parent as BstgControl).SetControlMinimumSize();
                (this.Parent as BstgControl).BstgResetControlsWidth();
            }
		}

		protected override void FillDragAndDropDefaultsLists()
		{
			// Adds six control types to DragAndDropShuffles; RibbonTabMenuSection is the only type
			// added to DragAndDropParents.
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabButton));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabToggleButton));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGallery));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabColorPicker));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor));
			this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabInsertTable));
		    this.DragAndDropParents.Add(typeof (ObroVik.Design.BstgDesigner.RibbonTabMenuSection));
		}
	}
}
