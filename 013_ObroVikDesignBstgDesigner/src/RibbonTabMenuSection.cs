/*
 * A captioned group inside a RibbonTabMenuItems list that paints a shaded caption band and stacks
 * its item controls below it. Layout runs in both directions: items take the section's DisplayMode
 * and recompute their sizes, they are stacked below the caption, and the parent list is then asked
 * to restack, resize and spread widths again. Width comes from the parent's
 * MinimumChildControlsWidth, so sibling sections share one width, and height comes from
 * BstgService.GetLatestBottomPosition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonTabMenuSection : BstgControl
	{
        internal const int CaptionInterspace = 2;
        internal const int ImageSizeMenu16 = 22;

		/// <summary>
		/// 24 units when the caption has non-whitespace text, otherwise 1, so an untitled section
		/// keeps a thin separator band; callers scale the value with GetSizeFromDpiInt.
		/// </summary>
		internal int CaptionHeight
		{
			get
			{
				return (Caption != null && Caption.Trim() != String.Empty ? 24 : 1);
			}
		}

		/// <summary>
		/// Gives every item the section's DisplayMode, lets each one recompute its minimum size,
		/// and then restacks them.
		/// </summary>
		internal void BstgResetItemSizes()
		{
			foreach (BstgControl ctrl in LeftControls)
			{
				ctrl.DisplayMode = DisplayMode;
				ctrl.SetControlMinimumSize();
			}
            BstgRecalcControls();
		}

        protected override void FillDragAndDropDefaultsLists()
        {
            // Registers RibbonTabMenuSection in the shuffle list and RibbonTabMenuItems in the
            // parent list used by the base drag-and-drop handling.
            DragAndDropShuffles.Add(typeof(RibbonTabMenuSection));
			DragAndDropParents.Add(typeof(RibbonTabMenuItems));
        }

		public RibbonTabMenuSection(RibbonTabView ParentView)
		{
			this.ParentRibbonTabView = ParentView;
			MinimumSize = new Size(0, 0);
			ControlFont = new Font("Segoe UI", 8, FontStyle.Bold);
			// Left-aligned, vertically centred and unwrapped, so the caption stays on one line
			// inside its band.
			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.None;
			CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

			DisplayMode = RibbonTabDisplayMode.CaptionOnly;

			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = true;

			AllowedCloseMenuIfSelected = false;

			CaptionLeftInterspace = 7;
			SetControlMinimumSize();
		}

		internal override void SetControlMinimumSize()
		{
			// Minimum width is the measured caption width plus a scaled CaptionInterspace on each
			// side; a text width of 80.4 becomes 80 + 2 * 2 = 84 when scaling is 1. A null caption
			// leaves only the padding.
			Graphics gr = this.CreateGraphics();
			SizeF textSize = new SizeF();
			if (Caption != null)
				textSize = gr.MeasureString(Caption, ControlFont);
			int MinWidth = Convert.ToInt32(textSize.Width) + GetSizeFromDpiInt(CaptionInterspace) * 2;
			MinimumSize = new Size(MinWidth, GetSizeFromDpiInt(CaptionHeight));
			gr.Dispose();
			SetControlSize();
			BstgResetControlsWidth();
		}

		internal override void SetControlSize()
		{
			int minWidth = 0;
			if (Parent != null)
				minWidth = (Parent as BstgControl).MinimumChildControlsWidth;
			// Width is the parent's shared MinimumChildControlsWidth, or 0 when the section has no
			// parent; height reaches the bottom position reported by BstgService.
			Size = new Size(minWidth, BstgService.GetLatestBottomPosition(this));
			this.Invalidate();
			BstgResetControlsWidth();
		}

		/// <summary>
		/// Matches only through this section's flyout anchors; the section does not test itself.
		/// </summary>
		internal bool IsIncludeParent(BstgControl IncludedParent)
		{
			foreach (BstgControl ctrl in LeftControls)
			{
				if (ctrl is RibbonTabFlyoutAnchor)
				{
					if ((ctrl as RibbonTabFlyoutAnchor).IsIncludeParent(IncludedParent))
						return true;
				}
			}
			return false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush BkgFillBrush = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(BkgFillBrush, DisplayRectangle);
			if (BkgFillBrush != null)
				BkgFillBrush.Dispose();

			Rectangle CaptionRect = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width, GetSizeFromDpiInt(CaptionHeight));

			SolidBrush CaptionBrush = new SolidBrush(Color.FromArgb(240, 242, 245));
			e.Graphics.FillRectangle(CaptionBrush, CaptionRect);
			if (CaptionBrush != null)
				CaptionBrush.Dispose();
			CaptionBrush = null;

			Rectangle TextRect = CaptionRect;
			CaptionBrush = new SolidBrush(Color.FromArgb(76, 83, 92));
			e.Graphics.DrawString(Caption, ControlFont, CaptionBrush, TextRect, CurrFormat);
			if (CaptionBrush != null)
				CaptionBrush.Dispose();

			Pen currPen = new Pen(Color.FromArgb(226, 228, 231));
			Rectangle currRect = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1);
			e.Graphics.DrawLine(currPen, new Point(CaptionRect.X, CaptionRect.Bottom - 1), new Point(CaptionRect.X + CaptionRect.Width, CaptionRect.Bottom - 1));
			if (currPen != null)
				currPen.Dispose();
			currPen = null;

			if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
			{
				currPen = new Pen(Color.FromArgb(226, 228, 231));
				e.Graphics.DrawLine(currPen, new Point(DisplayRectangle.X + GetSizeFromDpiInt(ImageSizeMenu16) + 1, CaptionRect.Bottom),
								 new Point(DisplayRectangle.X + GetSizeFromDpiInt(ImageSizeMenu16) + 1, DisplayRectangle.Bottom));
				if (currPen != null)
					currPen.Dispose();
				currPen = null;
			}

			base.OnPaint(e);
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
			// Takes the larger of the section's own widest content and the parent's shared width,
			// then resizes the children to match.
			MinimumChildControlsWidth = GetMinimumChildControlsWidth();
			if (Parent != null)
				MinimumChildControlsWidth = Math.Max(MinimumChildControlsWidth, (Parent as BstgControl).MinimumChildControlsWidth);
			foreach (BstgControl ctrl in LeftControls)
				ctrl.SetControlSize();
		}

		internal override void BstgRecalcControls()
		{
			// Items start below the caption band, 1 pixel in from the left edge; afterwards the
			// parent list restacks, recomputes its minimum size and resets widths, so it grows
			// with the section.
			int nextStartPosition = GetSizeFromDpiInt(CaptionHeight);
			foreach (BstgControl ctrl in LeftControls)
				if (ctrl.Visible)
				{
					ctrl.Location = new Point(DisplayRectangle.X + 1, nextStartPosition);
					nextStartPosition += ctrl.Size.Height;
				}

			if (Parent != null)
			{
				(Parent as BstgControl).BstgRecalcControls();
				(Parent as BstgControl).SetControlMinimumSize();
				(Parent as BstgControl).BstgResetControlsWidth();
			}
		}
	}
}
