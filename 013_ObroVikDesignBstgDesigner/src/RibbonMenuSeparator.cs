/*
 * Draws a designer-only ribbon menu separator: a faint vertical line at the image column and a
 * dashed horizontal line across the rest. The constructor sets behaviour flags, then calls
 * SetControlMinimumSize, which fixes the height and minimum width. It then calls SetControlSize,
 * which widens the control to the parent menu's shared child width. OnPaint moves both lines
 * further right when the parent menu, or that menu's own parent menu, uses large items.
 */
using System;
using System.Drawing;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonMenuSeparator : BstgControl
	{
		/// <summary>
		/// The separator can be reordered among these five menu item types, and RibbonMenuItems is
		/// the only parent type it can be dropped into.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			DragAndDropShuffles.Add(typeof(RibbonMenuButton));
			DragAndDropShuffles.Add(typeof(RibbonMenuSeparator));
			DragAndDropShuffles.Add(typeof(RibbonMenuCheckBox));
			DragAndDropShuffles.Add(typeof(RibbonMenuItems));
			DragAndDropShuffles.Add(typeof(RibbonMenuGallery));
			DragAndDropParents.Add(typeof(RibbonMenuItems));
		}

		/// <summary>
		/// The separator belongs to a ribbon view rather than a Bstg view. SetControlMinimumSize
		/// runs last so that CaptionLeftInterspace is already 35 when the width is computed.
		/// </summary>
		public RibbonMenuSeparator(RibbonMenuView ParentView)
		{
			ParentBstgView = null;
			ParentRibbonView = ParentView;
			this.MinimumSize = new Size(0, 0);
			this.CaptionLeftInterspace = 35;
			this.IsMouseOverInvalidate = false;
			this.IsDragAndDropAllowed = true;
			this.HelperTextAllowed = false;
			AllowedCloseMenuIfSelected = false;
			EnabledStateAllowed = false;
			this.SetControlMinimumSize();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns a DPI-scaled 5 whatever the parent is, so every separator has the same thin
		/// height.
		/// </summary>
		private int GetHeightFromParent()
		{
			return GetSizeFromDpiInt(5);
		}

		/// <summary>
		/// The minimum width is the caption offset plus a DPI-scaled 22-pixel image column. For
		/// example, if GetSizeFromDpiInt(22) returns 22, the width is 35 + 22 = 57.
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			Graphics CurrGraphics = this.CreateGraphics();
			int ImageSize = GetSizeFromDpiInt(22);
			int TextLeftInterspace = this.CaptionLeftInterspace + ImageSize;
			this.MinimumSize = new Size(TextLeftInterspace, this.GetHeightFromParent());
			CurrGraphics.Dispose();
			this.SetControlSize();
		}

		/// <summary>
		/// A parent, when present, is read as a BstgControl. The width becomes the larger of the
		/// separator's own minimum and the parent's MinimumChildControlsWidth, while the height
		/// stays at the minimum.
		/// </summary>
		internal override void SetControlSize()
		{
			int SizeFromParent = 0;
			if (this.Parent != null)
				SizeFromParent = (this.Parent as BstgControl).MinimumChildControlsWidth;

			SizeFromParent = Math.Max(this.MinimumSize.Width, SizeFromParent);

			this.Size = new Size(SizeFromParent, this.MinimumSize.Height);
			this.Invalidate();
		}

		/// <summary>
		/// Large when the direct RibbonMenuItems parent has Large items, or when that parent's
		/// ParentMenu is a RibbonMenuItems with Large items. Any other parent type gives false.
		/// </summary>
		private bool isLargeSize()
		{
			bool IsLargeSize = false;

			if (this.Parent != null)
			{
				RibbonMenuItems ParentControl = this.Parent as RibbonMenuItems;
				if (ParentControl != null)
				{
					if (ParentControl.ItemSize == ItemSizesEnum.Large)
					{
						IsLargeSize = true;
					}
					else if (ParentControl.ParentMenu != null && ParentControl.ParentMenu is RibbonMenuItems && (ParentControl.ParentMenu as RibbonMenuItems).ItemSize == ItemSizesEnum.Large)
					{
						IsLargeSize = true;
					}
				}
			}

			return IsLargeSize;
		}

		protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush CurrBack = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(CurrBack, this.DisplayRectangle);
            if (CurrBack != null)
				CurrBack.Dispose();

            SolidBrush CurrFore = null;

            // In large menus the offset gains an extra scaled 10 pixels, which shifts both lines
            // right to match the wider image column.
            int OffsetImageSize = GetSizeFromDpiInt(this.CaptionLeftInterspace);
            int RightIndex = 4;
            if (isLargeSize())
            {
                OffsetImageSize = OffsetImageSize + GetSizeFromDpiInt(10);
            }

            Rectangle NewRect = new Rectangle(this.DisplayRectangle.X + OffsetImageSize, this.DisplayRectangle.Y, this.DisplayRectangle.Width- OffsetImageSize - RightIndex * 2, this.GetHeightFromParent());

            if (!this.EnabledState)
                CurrFore = new SolidBrush(BstgService.NotEnabledColor);
            else
                CurrFore = new SolidBrush(Color.FromArgb(59, 59, 59));

            Pen LineDark = new Pen(Color.FromArgb(226, 228, 231), 1);
            // The vertical line sits 12 scaled pixels left of the line start and runs the full
            // control height.
            Point[] LinePoints = { new Point(NewRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y), new Point(NewRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom) };
            e.Graphics.DrawLine(LineDark, LinePoints[0], LinePoints[1]);

            LineDark = new Pen(Color.FromArgb(199, 200, 201), 1);
            float[] dashValues = { 2, 2 };
            LineDark.DashPattern = dashValues;
            // Dashed 2-on, 2-off at the vertical middle, using integer division: a height of 5
            // puts the line at y = 2. It runs from the offset to the right edge.
            LinePoints = new Point[2] { new Point(NewRect.Left, Convert.ToInt32(this.DisplayRectangle.Height/2)), new Point(this.DisplayRectangle.Right, Convert.ToInt32(this.DisplayRectangle.Height/2)) };
            e.Graphics.DrawLine(LineDark, LinePoints[0], LinePoints[1]);

			if (LineDark != null)
				LineDark.Dispose();
			if (CurrFore != null)
				CurrFore.Dispose();

            base.OnPaint(e);
        }

	}
}
