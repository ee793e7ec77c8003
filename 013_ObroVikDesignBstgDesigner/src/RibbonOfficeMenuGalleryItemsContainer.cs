/*
 * Holds a gallery's items in a scrollable grid whose column and row counts come from the
 * RibbonOfficeMenuGallery reached through the parent RibbonOfficeMenuItems' ParentMenu, with 1
 * used for each while there is no parent. SetControlMinimumSize sizes the box to show at most Rows
 * rows. BstgRecalcControls places items row by row from the scrolled display origin, and OnScroll
 * makes arrow scrolling move by whole rows. AddBstgItem appends an item and reruns sizing and
 * layout, and any size change makes the parent recalculate and reset widths.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonOfficeMenuGalleryItemsContainer : BstgControl
	{
		/// <summary>
		/// Menu this container belongs to; each RibbonOfficeMenuItem reads its gallery settings
		/// through this field.
		/// </summary>
		internal BstgControl ParentMenu;
		/// <summary>
		/// Set when the last arrow scroll reached the first item of the final page or later, so the
		/// next upward step starts from that page rather than from the scroll offset.
		/// </summary>
		private bool ScrolledToLastIndex = false;
		internal RibbonOfficeMenuGalleryItemsContainer(RibbonOfficeMenuView parentView, BstgControl parentMenu)
		{
			ParentOfficeMenuView = parentView;
			ParentRibbonView = null;
			ParentMenu = parentMenu;
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = false;
			AllowedCloseMenuIfSelected = false;
			TopControlsInterspace = 1;

			this.Location = new Point(0, 0);
			// Scroll bars are what make OnScroll fire and make the DisplayRectangle offsets used
			// in layout move.
			this.AutoScroll = true;

			SetControlMinimumSize();
			SetControlSize();
		}
		internal override void SetControlMinimumSize()
		{
			int MaxWidth = 0;
			int MaxHeight = 0;
			// With no items the minimum size is zero, and the parent adjustments and width resets
			// below are skipped.
			if (ControlsCount == 0)
			{
				MinimumSize = new Size(MaxWidth, MaxHeight);
				return;
			}
			int Columns = 1;
			if (this.Parent != null)
			{
				Columns = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuItems)this.Parent).ParentMenu).Columns;
			}
			int Rows = 1;
			if (this.Parent != null)
			{
				Rows = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuItems)this.Parent).ParentMenu).Rows;
			}

			int ColumnsTemp = 1;
			int RowsTemp = 1;
			// Row width starts at 1, the same one-pixel left margin BstgRecalcControls leaves.
			// Example with Columns 3, Rows 2 and seven 50x30 items: both rows close at width 151
			// and the heights add to 60. The seventh item comes after the row limit, so the height
			// stays 60 and extra width is added, giving 151 plus scaled 20 by 61.
			int MaxWidthTemp = 1;
			int MaxHeightTemp = 0;

			bool TooManyRows = false;
			bool ContainsCaptionInside = false;
			foreach (BstgControl TempControl in LeftControls)
			{
				// Only an item that comes after the limit sets this flag; with exactly
				// Rows*Columns items it stays false and no width is added.
				if (TooManyRows)
				{
					ContainsCaptionInside = true;
				}

				MaxWidthTemp += TempControl.Size.Width;
				// Rows past the limit add no height, so the box shows at most Rows rows and the
				// rest is reached by scrolling.
				if (!TooManyRows)
				{
					MaxHeightTemp = Math.Max(MaxHeightTemp, TempControl.Size.Height);
				}

				if (ColumnsTemp >= Columns)
				{
					ColumnsTemp = 1;
					MaxWidth = Math.Max(MaxWidth, MaxWidthTemp);
					MaxWidthTemp = 1;

					if (!TooManyRows)
					{
						MaxHeight += MaxHeightTemp;
					}
					MaxHeightTemp = 0;

					RowsTemp += 1;
					if (RowsTemp > Rows)
					{
						TooManyRows = true;
					}
				}
				else
				{
					ColumnsTemp += 1;
				}
			}	
			
			MaxWidth = Math.Max(MaxWidth, MaxWidthTemp);
			MaxHeight += MaxHeightTemp;
			if (ContainsCaptionInside)
			{
				MaxWidth += GetSizeFromDpiInt(20);
			}

			// Unless the gallery reports a bold font, the box is at least the parent's minimum
			// width, and at least the parent's minimum height less 5 and less the summed heights
			// of the parent's LeftControls.
			if (this.Parent != null)
			{
				if (!((RibbonOfficeMenuGallery)((RibbonOfficeMenuItems)this.Parent).ParentMenu).isFontBold())
				{
					MaxWidth = System.Math.Max(MaxWidth, this.Parent.MinimumSize.Width);
					int TempHeight = 0;
					foreach (BstgControl TempControl in ((RibbonOfficeMenuItems)this.Parent).LeftControls)
					{
						TempHeight += TempControl.Height;
					}
					MaxHeight = System.Math.Max(MaxHeight, this.Parent.MinimumSize.Height - 5 - TempHeight);
				}
			}		

			// The extra pixel is added to the height before SetControlSize and
			// BstgResetControlsWidth apply the new minimum.
			MinimumSize = new Size(MaxWidth, MaxHeight + 1);
			SetControlSize();
			BstgResetControlsWidth();
		}
		/// <summary>
		/// Returns the index of the first item whose vertical span in content coordinates
		/// (Location.Y minus DisplayRectangle.Y) contains ScrollValue, or 0 when none does.
		/// </summary>
		internal int GetControlIndexFromScrollValue(int ScrollValue)
		{
			int Result = 0;
			foreach (BstgControl TempControl in LeftControls)
			{
				if (TempControl.Location.Y - this.DisplayRectangle.Y <= ScrollValue)
				{
					if (TempControl.Location.Y + TempControl.Height - this.DisplayRectangle.Y > ScrollValue)
					{
						return LeftControls.IndexOf(TempControl);
					}
				}
			}
			return Result;
		}
		protected override void OnScroll(ScrollEventArgs se)
		{
			// Only arrow steps are snapped to rows; every other scroll type clears
			// ScrolledToLastIndex and goes to the base handler.
			if (se.Type == ScrollEventType.SmallDecrement || se.Type == ScrollEventType.SmallIncrement)
			{
				int VerticalValue = se.NewValue;

				int CurrIndex = GetControlIndexFromScrollValue(se.OldValue);
				int Columns = 1;
				if (this.Parent != null)
				{
					Columns = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuItems)this.Parent).ParentMenu).Columns;
				}
				int Rows = 1;
				if (this.Parent != null)
				{
					Rows = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuItems)this.Parent).ParentMenu).Rows;
				}
				// Items in the final row: 7 items in 3 columns leave 1, and an exact multiple
				// counts as a full row of Columns.
				int ItemsInLastRow = ControlsCount - (Columns * (int)(ControlsCount / Columns));
				if (ItemsInLastRow == 0)
				{
					ItemsInLastRow = Columns;
				}

				// An upward step from the bottom page starts at that page's first index; with 7
				// items, Columns 3 and Rows 2 that is 7 - 1 - 3 = 3, so the step lands on index 0.
				if (ScrolledToLastIndex == true && se.Type == ScrollEventType.SmallDecrement)
				{
					CurrIndex = ControlsCount - ItemsInLastRow - ((Rows-1)*Columns);
				}

				if (se.Type == ScrollEventType.SmallIncrement)
				{
					CurrIndex += Columns;
				}
				else if (se.Type == ScrollEventType.SmallDecrement)
				{
					CurrIndex -= Columns;
				}
				// If the result is before the first row or past the last item, the scroll position
				// stays where it was.
				if (CurrIndex < 0 || CurrIndex >= LeftControls.Count)
				{
					se.NewValue = se.OldValue;
					this.VerticalScroll.Value = se.NewValue;
					return;
				}
				// The new scroll value is the target item's top in content coordinates, so each
				// arrow step moves by one row.
				VerticalValue = LeftControls[CurrIndex].Location.Y - this.DisplayRectangle.Y;
				se.NewValue = VerticalValue;
				this.VerticalScroll.Value = se.NewValue;
				if (CurrIndex >= (ControlsCount - ItemsInLastRow - (((Rows - 1) * Columns))))
				{
					ScrolledToLastIndex = true;
				}
				else
				{
					ScrolledToLastIndex = false;
				}
			}
			else
			{
				ScrolledToLastIndex = false;
				base.OnScroll(se);
			}
		}
		/// <summary>
		/// Width is the larger of the minimum width and the parent's MinimumChildControlsWidth, or
		/// 0 with no items; height is the minimum height.
		/// </summary>
		internal override void SetControlSize()
		{
			int ParentSize = 0;
			if (this.Parent != null)
			{
				ParentSize = ((BstgControl)this.Parent).MinimumChildControlsWidth;
			}
			ParentSize = Math.Max(MinimumSize.Width, ParentSize);
			if (ControlsCount == 0)
			{
				ParentSize = 0;
			}
			this.Size = new System.Drawing.Size(ParentSize, MinimumSize.Height);
			this.Invalidate();
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			SolidBrush WhiteBrush = new SolidBrush(System.Drawing.Color.White);
			e.Graphics.FillRectangle(WhiteBrush, this.DisplayRectangle);
			WhiteBrush.Dispose();
		}
		/// <summary>
		/// A size change makes the parent RibbonOfficeMenuItems recalculate positions and reset
		/// widths, so the enclosing menu follows this box.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{					
			this.Invalidate();
			if (this.Parent != null)
			{
				((RibbonOfficeMenuItems)this.Parent).BstgRecalcControls();
				((RibbonOfficeMenuItems)this.Parent).BstgResetControlsWidth();
			}
			base.OnSizeChanged(e);
		}
		/// <summary>
		/// Places visible items left to right, starting one pixel in and TopControlsInterspace down
		/// from DisplayRectangle, and wraps after Columns items; each row is as tall as its tallest
		/// item. Hidden items take no cell. Starting from DisplayRectangle makes positions follow
		/// the scroll offset.
		/// </summary>
		internal override void BstgRecalcControls()
		{
			int CurrTop = this.DisplayRectangle.Y + TopControlsInterspace;

			int Columns = 1;
			if (this.Parent != null)
			{
				Columns = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuItems)this.Parent).ParentMenu).Columns;
			}
			int Rows = 1;
			if (this.Parent != null)
			{
				Rows = ((RibbonOfficeMenuGallery)((RibbonOfficeMenuItems)this.Parent).ParentMenu).Rows;
			}

			int CurrColumn = 1;
			int CurrLeft = this.DisplayRectangle.X + 1;
			int CurrTopMaxHeight = 0;
			foreach (BstgControl TempControl in LeftControls)
			{
				if (TempControl.Visible)
				{
					TempControl.Location = new System.Drawing.Point(CurrLeft, CurrTop);
					CurrLeft += TempControl.Size.Width;
					CurrTopMaxHeight = Math.Max(CurrTopMaxHeight, TempControl.Size.Height);
					if (CurrColumn >= Columns)
					{
						CurrColumn = 1;
						CurrLeft = this.DisplayRectangle.X + 1;
						CurrTop += CurrTopMaxHeight;
						CurrTopMaxHeight = 0;
					}
					else
					{
						CurrColumn += 1;
					}					
				}				
			}
		}
		/// <summary>
		/// MinimumChildControlsWidth is recomputed first because this box's SetControlSize reads it
		/// after each item is resized.
		/// </summary>
		internal override void BstgResetControlsWidth()
		{
			MinimumChildControlsWidth = GetMinimumChildControlsWidth();
			foreach (BstgControl TempControl in LeftControls)
			{
				TempControl.SetControlSize();
			}
			SetControlSize();
		}
		/// <summary>
		/// The new item goes into both Controls and LeftControls, since sizing and layout walk
		/// LeftControls. Minimum size, size and positions are then recomputed and the parent
		/// repainted.
		/// </summary>
		public BstgControl AddBstgItem(string newCaption)
		{
			RibbonOfficeMenuItem NewControl = new RibbonOfficeMenuItem(ParentOfficeMenuView);
			NewControl.Caption = newCaption;
			this.Controls.Add(NewControl);
			LeftControls.Add(NewControl);
			SetControlMinimumSize();
			SetControlSize();
			BstgRecalcControls();
			if (this.Parent != null)
			{
				this.Parent.Invalidate();
			}
			return NewControl;
		}
	}
}
