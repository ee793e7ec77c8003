using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace ObroVik.Design.BstgDesigner
{
	#region RibbonTabLabel
	/// <summary>
	/// Represents a label custom control.
	/// </summary>
	public class RibbonTabLabel : BstgControl
	{
		#region Fields (8) 
		// default size of the label instance
		internal const int DefaultHeight = 20;
		// icon size in the label instance (caption of the built-in style)
		internal const int SmallImageSize = 16;
		// interspace between label text and another controls (sizable style)
		internal const int CaptionInterspace = 2;
		// offset between icon image and the label text (built-in style)
		internal const int ImageInterspace = 3;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonTabLabel"/> class.
		/// </summary>
		/// <param name="ParentView">The parent view.</param>
		public RibbonTabLabel(RibbonTabView ParentView)
		{
			// setting initial display settings to the RibbonTabLabel instance
			ParentRibbonTabView = ParentView;
			MinimumSize = new Size(0, 0);
			// The caption is drawn centered on one line, never wrapped or trimmed.
			ControlFont = new Font("Segoe UI", 8);
			CurrFormat = new StringFormat();
			// drawing the label text
			CurrFormat.Alignment = StringAlignment.Center;
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.None;
			CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
			OneLineHeight = 15;
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = true;
			HelperTextAllowed = false;
			CheckedStateAllowed = false;

			// calculating minimum size of the instance
			SetControlMinimumSize();

			// forcing align controls into parent if the section is the parent
			if (this.Parent != null)
				(this.Parent as BstgControl).BstgRecalcControls();
		}
		#endregion Constructors 

		#region Methods (5) 

		// Protected Methods (4) 
		/// <summary>
		/// Fills the allowed controls lists.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// These are the control types that may be reordered next to a label.
			DragAndDropShuffles.Add(typeof(RibbonTabButton));
			DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
			DragAndDropShuffles.Add(typeof(RibbonTabGalleryButton));
			DragAndDropShuffles.Add(typeof(RibbonTabTextBox));
			DragAndDropShuffles.Add(typeof(RibbonTabCheckBox));
			DragAndDropShuffles.Add(typeof(RibbonTabLabel));
			DragAndDropShuffles.Add(typeof(RibbonTabSpinner));
			DragAndDropShuffles.Add(typeof(RibbonTabSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabMRUSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
			DragAndDropShuffles.Add(typeof(RibbonTabDropDown));
			DragAndDropShuffles.Add(typeof(RibbonTabComboBox));
			DragAndDropShuffles.Add(typeof(RibbonTabGroupSection));
			DragAndDropShuffles.Add(typeof(RibbonTabStrip));

			// A label may be dropped into a group, a section or a strip.
			DragAndDropParents.Add(typeof(RibbonTabGroup));
			DragAndDropParents.Add(typeof(RibbonTabGroupSection));
			DragAndDropParents.Add(typeof(RibbonTabStrip));
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		/// <summary>
		/// Recalculates minimum size of the control.
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			// this gets the Graphics used to paint.
			Graphics g = CreateGraphics();
			// Caption-only labels are sized to fit their caption plus the interspace on both sides.
			if (DisplayMode == RibbonTabDisplayMode.CaptionOnly)
			{
				// size of only label DefaultHeight is DefaultHeight is enougth
				SizeF captionSize = g.MeasureString(Caption, ControlFont);
				MinimumSize = new Size(Convert.ToInt32(captionSize.Width) + 1 + GetSizeFromDpiInt(CaptionInterspace) * 2, 
					GetSizeFromDpiInt(DefaultHeight));
			}
			else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
			{
				// image presents
				int iWidth = GetSizeFromDpiInt(SmallImageSize) + GetSizeFromDpiInt(ImageInterspace);
				// Without an image, no space is reserved for the icon or its gap.
				if (image == null)
					iWidth = 0;
				// calculating the label Caption size
				SizeF captionSize = g.MeasureString(Caption, ControlFont);
				// The caption width is rounded and padded by one pixel plus the interspace on both
				// sides. For example, a 40.4-pixel caption with a 16-pixel image gives 40 + 1 + 19
				// + 4 = 64 at unscaled sizes.
				int width = Convert.ToInt32(captionSize.Width) + 1 + iWidth + GetSizeFromDpiInt(CaptionInterspace) * 2;
				MinimumSize = new Size(width, GetSizeFromDpiInt(DefaultHeight));
			}
			g.Dispose();

			// re-calculating of the minimum size of the instance
			SetControlSize();
		}

		/// <summary>
		/// Sets the control size.
		/// </summary>
		internal override void SetControlSize()
		{
			Size = new Size(MinimumSize.Width, MinimumSize.Height);
			Invalidate();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// filling the background of section and group instances or the background of the label if hte parent is the instance of them
			if (this.Parent != null)
				if (this.Parent is RibbonTabGroup || this.Parent is RibbonTabGroupSection || this.Parent is RibbonTabStrip)
				{
					// The gradient is anchored to the view's bottom rectangle in this label's
					// coordinates, so the label's background continues the surrounding section's
					// gradient seamlessly.
					Point FirstControlPoint = this.PointToClient(
						ParentRibbonTabView.PointToScreen(new Point(ParentRibbonTabView.BottomRectangle.X, 
						ParentRibbonTabView.BottomRectangle.Y)));
					LinearGradientBrush br = new LinearGradientBrush(new Rectangle(
						FirstControlPoint.X, FirstControlPoint.Y, 
						ParentRibbonTabView.BottomRectangle.Width, ParentRibbonTabView.BottomRectangle.Height),
						Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
					e.Graphics.FillRectangle(br, DisplayRectangle);
					if (br != null)
						br.Dispose();
					br = null;
				}

			// painting the icon and the caption if neccessary
			if (DisplayMode == RibbonTabDisplayMode.CaptionOnly)
			{
				// In caption-only mode the caption is drawn centered in the whole display area.
				Rectangle captionPlace = new Rectangle(this.DisplayRectangle.X,
					this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width,
					this.DisplayRectangle.Height);
				SolidBrush br = new SolidBrush(Color.FromArgb(35, 39, 44));
				// display in ClearType
				e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				e.Graphics.DrawString(Caption, ControlFont, br, captionPlace, CurrFormat);
				if (br != null)
					br.Dispose();
				br = null;

			}
			else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
			{
				// painting Image (size = 16x16, Middle-Left areas with interspaces)
				int ImageSize = GetSizeFromDpiInt(SmallImageSize);
				if (image == null)
					ImageSize = 0;
				Rectangle imagePlace = new Rectangle(this.DisplayRectangle.X + GetSizeFromDpiInt(ImageInterspace),
					this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - ImageSize) / 2), ImageSize, ImageSize);
				if (image != null)
					e.Graphics.DrawImageUnscaledAndClipped(image, imagePlace);
				// painting Caption (Middle-Left area with interspaces)
				Rectangle captionPlace = new Rectangle(this.DisplayRectangle.X + imagePlace.Width,
					this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - imagePlace.Width,
					this.DisplayRectangle.Height);
				SolidBrush br = new SolidBrush(Color.FromArgb(35, 39, 44));
				// display in ClearType
				e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				e.Graphics.DrawString(Caption, ControlFont, br, captionPlace, CurrFormat);
				if (br != null)
					br.Dispose();
				br = null;
			}
			base.OnPaint(e);
		}

		#endregion Methods 
	}
	#endregion RibbonTabLabel
}
