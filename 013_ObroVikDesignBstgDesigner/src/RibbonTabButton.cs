/*
 * Sizes and paints a ribbon button in four display modes (image only, 16-pixel image with caption,
 * 32-pixel image with caption, caption only) and two placements: inline in a group, group section
 * or strip, or as a popup item when its parent is a RibbonTabMenuSection. SetControlMinimumSize
 * measures the caption, and the helper text where shown, with a temporary Graphics and stores
 * MinimumSize, then calls SetControlSize, which turns MinimumSize into the actual Size and
 * invalidates so OnPaint redraws with the new bounds. Popup items take their width from the
 * parent's MinimumChildControlsWidth rather than from their own text. Inline caption-only buttons
 * widen to at least MinimumSizeInColumn. The pixel constants are unscaled values that pass through
 * GetSizeFromDpiInt where they are used.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// DisplayMode, Caption, HelperText and image come from BstgControl, and both sizing and
	/// painting branch first on IsPopup and then on DisplayMode.
	/// </summary>
	public class RibbonTabButton: BstgControl
	{
		// font
		private Font ControlFontBold;
		
		// сonsts
		internal const int ImageSizeMedium = 16;
		internal const int ImageInterspaceMedium = 3;
		internal const int CaptionRightIndentMedium = 6;
		internal const int HeightMedium = 20;
		
		/// <summary>
		/// Inline ImageOnly layout uses a fixed 22 x 20 box.
		/// </summary>
		internal const int WidthSmall = 22;
		internal const int HeightSmall = 20;
		
		/// <summary>
		/// Inline Image32AndCaption layout: the image starts 5 pixels from the top and, at 32
		/// pixels, ends at 37, so the caption area starts just below it at 38; the row is 69 high.
		/// </summary>
		internal const int ImageSizeLarge = 32;
		internal const int HeightLarge = 69;
		internal const int CaptionIndentLarge = 2;
		internal const int TopImageInterspaceLarge = 5;
		internal const int TopCaptionInterspaceLarge = 38;
		
		/// <summary>
		/// Caption-only and popup 16-pixel layout: 3-pixel left caption indent, 10-pixel right
		/// indent when sizing, 23-pixel row and a 22-pixel image column.
		/// </summary>
		internal const int CaptionIndentMenu = 3;
		internal const int CaptionRightIndentMenu= 10;
		internal const int HeightMenu = 23;
		internal const int ImageSizeMenu16 = 22;
		
		/// <summary>
		/// Popup 32-pixel layout: 38-pixel image column, image 6 pixels from the top, and a
		/// 43-pixel minimum row.
		/// </summary>
		internal const int ImageSizeMenu32 = 38;
		internal const int ImageTopIndent32 = 6;
		internal const int CaptionIndentMenu32 = 23;
		internal const int CaptionIndentPopupMenu32 = 4;
		internal const int HelperTextIndent = 2;
		internal const int HeightMenu32 = 24;
		internal const int HeightPopupMenu32 = 43;

		// vars
		private int minimumSizeInColumn;

		/// <summary>
		/// Shuffles lists the control types this button can swap places with during drag and drop,
		/// and Parents the containers it may be dropped into; RibbonTabMenuSection in Parents is
		/// what lets IsPopup become true.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// Shuffle
			DragAndDropShuffles.Add(typeof(RibbonTabButton));
			DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
			DragAndDropShuffles.Add(typeof(RibbonTabGalleryButton));
			DragAndDropShuffles.Add(typeof(RibbonTabTextBox));
			DragAndDropShuffles.Add(typeof(RibbonTabCheckBox));
			DragAndDropShuffles.Add(typeof(RibbonTabLabel));
			DragAndDropShuffles.Add(typeof(RibbonTabSpinner));
			DragAndDropShuffles.Add(typeof(RibbonTabColorPicker));
			DragAndDropShuffles.Add(typeof(RibbonTabInsertTable));
			DragAndDropShuffles.Add(typeof(RibbonTabSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabMRUSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
			DragAndDropShuffles.Add(typeof(RibbonTabDropDown));
			DragAndDropShuffles.Add(typeof(RibbonTabComboBox));
			DragAndDropShuffles.Add(typeof(RibbonTabGallery));
			DragAndDropShuffles.Add(typeof(RibbonTabGroupSection));
			DragAndDropShuffles.Add(typeof(RibbonTabStrip));
			// Parent
			DragAndDropParents.Add(typeof(RibbonTabGroup));
			DragAndDropParents.Add(typeof(RibbonTabGroupSection));
			DragAndDropParents.Add(typeof(RibbonTabMenuSection));
			DragAndDropParents.Add(typeof(RibbonTabStrip));
		}

		/// <summary>
		/// True only when the direct parent is a RibbonTabMenuSection; this choice alone selects
		/// the popup branches in sizing and painting.
		/// </summary>
		private bool IsPopup()
		{
			if (this.Parent != null && this.Parent is RibbonTabMenuSection)
				return true;
			return false;
		}

		/// <summary>
		/// Fonts and CurrFormat are set before SetControlMinimumSize because the size is measured
		/// with them.
		/// </summary>
		public RibbonTabButton(RibbonTabView ParentView)
		{
			this.ParentRibbonTabView = ParentView;
			this.MinimumSize = new Size(0, 0);
			this.ControlFont = new Font("Segoe UI", 8.0F);
			this.ControlFontBold = new Font(this.ControlFont, FontStyle.Bold);
			this.CurrFormat = new StringFormat();
			this.CurrFormat.Alignment = StringAlignment.Near;
			this.CurrFormat.LineAlignment = StringAlignment.Near;
			this.CurrFormat.Trimming = StringTrimming.Word;
			// Height of one caption line, scaled to the screen DPI; the inline large-image layout
			// doubles it to measure a two-row caption.
			this.OneLineHeight = GetSizeFromDpiInt(15.0F);
			this.IsMouseOverInvalidate = true;
			this.IsDragAndDropAllowed = true;
			this.AllowedCloseMenuIfSelected = false;
			this.HelperTextAllowed = true;
			
			// Computes MinimumSize and, through SetControlSize, the initial Size.
			this.SetControlMinimumSize();

			if (this.Parent != null)
			{
				(this.Parent as BstgControl).BstgRecalcControls();
			}
		}

		/// <summary>
		/// Releases the bold font this class created, then lets the base class dispose the rest;
		/// the field is set to null so a second Dispose skips it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (ControlFontBold != null)
			{
				ControlFontBold.Dispose();
			}

			ControlFontBold = null;
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Column width shared by stacked caption-only buttons. Setting the same value returns
		/// early; otherwise only CaptionOnly relayouts, because that is the only SetControlSize
		/// branch that reads this value.
		/// </summary>
		internal int MinimumSizeInColumn
		{
			set
			{
				if (this.minimumSizeInColumn == value)
					return;

				this.minimumSizeInColumn = value;

				if (this.DisplayMode == RibbonTabDisplayMode.CaptionOnly)
				{
					this.SetControlSize();
				}
			}
			get
			{
				return this.minimumSizeInColumn;
			}
		}

		/// <summary>
		/// Popup row height: 23 by default, or 43 when the parent menu is itself in
		/// Image32AndCaption mode, so that small-image and caption-only items match the large rows
		/// around them.
		/// </summary>
		private int GetHeightFromParent()
		{
			int height = GetSizeFromDpiInt(RibbonTabButton.HeightMenu);
			if (IsPopup() && this.Parent != null && (Parent as BstgControl).DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
				height = GetSizeFromDpiInt(RibbonTabButton.HeightPopupMenu32);
			return height;
		}

		#region SetControlMinimumSize
		internal override void SetControlMinimumSize()
		{
			// Measuring-only Graphics for this control, disposed before SetControlSize runs.
			Graphics g = this.CreateGraphics();
			if (!IsPopup())
			{
				if (DisplayMode == RibbonTabDisplayMode.ImageOnly)
				{
					MinimumSize = new Size(GetSizeFromDpiInt(RibbonTabButton.WidthSmall),
											GetSizeFromDpiInt(RibbonTabButton.HeightSmall));
				}
				else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
				{
					int imageSize = GetSizeFromDpiInt(RibbonTabButton.ImageSizeMedium);
					SizeF stringSize = g.MeasureString(Caption, ControlFont);
					// Example at 100% scale: a caption measured at 40.4 pixels rounds to 40, and
					// 40 + 1 + 16 + 3 + 6 gives a minimum width of 66.
					int width = Convert.ToInt32(stringSize.Width) + 1 + imageSize +
								GetSizeFromDpiInt(RibbonTabButton.ImageInterspaceMedium) + GetSizeFromDpiInt(RibbonTabButton.CaptionRightIndentMedium);
					MinimumSize = new Size(width, GetSizeFromDpiInt(RibbonTabButton.HeightMedium));
				}
				else if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
				{
					// The large caption may wrap onto two rows, so its width is measured against a
					// height of two lines rather than on one line.
					int stringHeight = this.OneLineHeight * 2; // text occupies two rows
					SizeF stringSize = BstgService.GetStringSizeByHeight(g, Caption, ControlFont, stringHeight, CurrFormat);
					int width = Convert.ToInt32(stringSize.Width) + 1 + GetSizeFromDpiInt(RibbonTabButton.CaptionIndentLarge) * 2;
					// Floor of four indents plus the image (2 * 4 + 32 = 40 at 100%) so that a
					// short caption still leaves room for the 32-pixel image.
					width = Math.Max(width, GetSizeFromDpiInt(RibbonTabButton.CaptionIndentLarge) * 4 + GetSizeFromDpiInt(RibbonTabButton.ImageSizeLarge));

					MinimumSize = new Size(width, GetSizeFromDpiInt(RibbonTabButton.HeightLarge));
				}
				else if (DisplayMode == RibbonTabDisplayMode.CaptionOnly)
				{
					// Width is the caption plus 1 plus the 3-pixel left and 10-pixel right
					// indents.
					SizeF stringSize = g.MeasureString(Caption, ControlFont);
					int width = Convert.ToInt32(stringSize.Width) + 1 + 
						GetSizeFromDpiInt(RibbonTabButton.CaptionIndentMenu) + GetSizeFromDpiInt(RibbonTabButton.CaptionRightIndentMenu);
					MinimumSize = new Size(width, GetSizeFromDpiInt(RibbonTabButton.HeightMenu));
				}
			}
			else
			{
				// Popup items size their height by the parent menu's mode through
				// GetHeightFromParent; their final width is set later by SetControlSize from the
				// parent.
				if (DisplayMode == RibbonTabDisplayMode.CaptionOnly)
				{
					SizeF stringSize = g.MeasureString(Caption, ControlFont);
					int width = Convert.ToInt32(stringSize.Width) + 1 +
						GetSizeFromDpiInt(RibbonTabButton.CaptionIndentMenu) + GetSizeFromDpiInt(RibbonTabButton.CaptionRightIndentMenu);
					MinimumSize = new Size(width, GetHeightFromParent());
				}
				else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
				{
					SizeF stringSize = g.MeasureString(Caption, ControlFont);
					// Same as caption-only, plus the 22-pixel image column on the left.
					int width = Convert.ToInt32(stringSize.Width) + 1 +
						GetSizeFromDpiInt(RibbonTabButton.CaptionIndentMenu) + GetSizeFromDpiInt(RibbonTabButton.CaptionRightIndentMenu) +
						GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu16);
					MinimumSize = new Size(width, GetHeightFromParent());
				}
				else if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
				{
					// Two-pass measure. Pass one sizes the helper text wrapped at its longest word
					// and the bold caption unwrapped, and textWidth is the wider of the two. Pass
					// two rewraps both at textWidth to get their heights. With no helper text,
					// stringSize1 stays 0 x 0 and adds nothing.
					SizeF stringSize1, stringSize2;
					stringSize1 = new SizeF(0, 0);
					if (this.HelperText != null && this.HelperText != "")
					{
						stringSize1 = g.MeasureString(HelperText, ControlFont, BstgService.GetMaxWordLength(HelperText, g, this.ControlFont), CurrFormat);
					}
					stringSize2 = g.MeasureString(Caption, ControlFontBold);
					int textWidth = Math.Max(Convert.ToInt32(stringSize2.Width) + 1,
						Convert.ToInt32(stringSize1.Width) + 1);

					if (this.HelperText != null && this.HelperText != "")
					{
						stringSize1 = g.MeasureString(HelperText, ControlFont, textWidth, CurrFormat);
					}
					stringSize2 = g.MeasureString(Caption, ControlFontBold, textWidth, CurrFormat);

					// Text block height is both text heights plus 2, plus the 6-pixel top and
					// 4-pixel bottom indents.
					int textHeight = Convert.ToInt32(stringSize1.Height + stringSize2.Height + 2) +
						GetSizeFromDpiInt(RibbonTabButton.ImageTopIndent32) + GetSizeFromDpiInt(RibbonTabButton.CaptionIndentPopupMenu32);

					int imageHeight = GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu32);

					int itemHeight = Math.Max(GetSizeFromDpiInt(RibbonTabButton.HeightPopupMenu32),
						textHeight);

					// Width is textWidth + 1 + 4 + 10 + the 38-pixel image column.
					int width = textWidth + 1 + 
						GetSizeFromDpiInt(RibbonTabButton.CaptionIndentPopupMenu32) + GetSizeFromDpiInt(RibbonTabButton.CaptionRightIndentMenu) +
						GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu32);
					// Minimum height stays at the fixed 43; the text-dependent taller height is
					// applied in SetControlSize.
					MinimumSize = new Size(width, GetSizeFromDpiInt(RibbonTabButton.HeightPopupMenu32));
				}
			}
			g.Dispose();
			// Runs last so that Size follows the MinimumSize just stored.
			SetControlSize();
		}
		#endregion

		#region SetControlSize
		/// <summary>
		/// Inline buttons take MinimumSize, and caption-only ones also widen to
		/// MinimumSizeInColumn. Popup items take the parent's MinimumChildControlsWidth, or 0 with
		/// no parent, and in the large mode grow in height to fit the wrapped text.
		/// </summary>
		internal override void SetControlSize()
		{
			if (!IsPopup())
			{
				if (DisplayMode == RibbonTabDisplayMode.CaptionOnly)
				{
					int width = Math.Max(MinimumSize.Width, this.MinimumSizeInColumn);
					this.Size = new Size(width, MinimumSize.Height);
				}
				else
				{
					this.Size = new Size(MinimumSize.Width, MinimumSize.Height);							
				}
			}
			else
			{
				int w = 0;
				if (this.Parent != null)
					w = (this.Parent as BstgControl).MinimumChildControlsWidth;
				
				int h = MinimumSize.Height;
				if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
				{
					Graphics g = this.CreateGraphics();

					SizeF stringSize1 = new SizeF(0, 0);

					// Helper text wraps to the parent width minus the 38-pixel image column, while
					// the bold caption is measured on one line.
					int stringMaxWidth = w - GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu32);
					if (this.HelperText != null && this.HelperText != "")
					{
						stringSize1 = g.MeasureString(HelperText, ControlFont, stringMaxWidth, CurrFormat);
					}
					SizeF stringSize2 = g.MeasureString(Caption, ControlFontBold);

					g.Dispose();
					int textHeight = Convert.ToInt32(stringSize1.Height + stringSize2.Height + 2) +
						GetSizeFromDpiInt(RibbonTabButton.ImageTopIndent32) + GetSizeFromDpiInt(RibbonTabButton.CaptionIndentPopupMenu32);

					// Example at 100%: caption 15 high and helper text 30 high give 15 + 30 + 2 +
					// 6 + 4 = 57, which exceeds 43, so the row is 57 high.
					h = Math.Max(GetSizeFromDpiInt(RibbonTabButton.HeightPopupMenu32),
						textHeight);
				}
				this.Size = new Size(w, h);
			}
			this.Invalidate();
		}
		#endregion

		#region OnPaint
		/// <summary>
		/// Paints the background first, then the image and text for the current mode; base.OnPaint
		/// runs after the custom drawing.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The hover highlight replaces every other background while the control is enabled.
			if (this.IsMouseOver && EnabledState)
			{
				SolidBrush br = new SolidBrush(Color.FromArgb(253, 238, 179));
				e.Graphics.FillRectangle(br, this.DisplayRectangle);
				if (br != null) br.Dispose();
				br = null;
				Pen p = new Pen(Color.FromArgb(241, 196, 63));
				// Width and Height minus 1, because a 1-pixel pen outline drawn on a w-wide
				// rectangle covers w + 1 pixels; this keeps the right and bottom edges inside the
				// control.
				Rectangle r = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.Width - 1, this.Height - 1);
				e.Graphics.DrawRectangle(p, r);
				if (p != null) p.Dispose();
				p = null;
			}
			else if (!IsPopup())
			{
				if (this.Parent != null)
				{
					// Inline buttons under any other parent type get no background fill.
					if (this.Parent is RibbonTabGroup || this.Parent is RibbonTabGroupSection ||
						this.Parent is RibbonTabStrip)
					{
						// The gradient rectangle is the view's BottomRectangle mapped into this
						// control's coordinates, so each control paints its own slice of one
						// view-wide gradient instead of restarting it.
						Point p = this.PointToClient(ParentRibbonTabView.PointToScreen(new Point(ParentRibbonTabView.BottomRectangle.X, ParentRibbonTabView.BottomRectangle.Y)));
						LinearGradientBrush br = new LinearGradientBrush(
							new Rectangle(p.X, p.Y, ParentRibbonTabView.BottomRectangle.Width, ParentRibbonTabView.BottomRectangle.Height),
							Color.White, Color.FromArgb(237, 240, 242),
							LinearGradientMode.Vertical);
						e.Graphics.FillRectangle(br, this.DisplayRectangle);
						if (br != null) br.Dispose();
						br = null;
					}
				}
			}
			else
			{
				// Popup items get a white background.
				SolidBrush br = new SolidBrush(Color.White);
				e.Graphics.FillRectangle(br, this.DisplayRectangle);
				if (br != null) br.Dispose();
				br = null;

				// In the popup 16-pixel layout, a vertical line at x = 22 marks the right edge of
				// the image column.
				if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
				{
					Pen p = new Pen(Color.FromArgb(226, 228, 231));
					e.Graphics.DrawLine(p,
						new Point(DisplayRectangle.X + GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu16), DisplayRectangle.Y),
						new Point(DisplayRectangle.X + GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu16), DisplayRectangle.Bottom));
					if (p != null) p.Dispose();
					p = null;
				}
			}

			if (this.DisplayMode == RibbonTabDisplayMode.ImageOnly)
			{
				int imageSize;
				Rectangle r;

				imageSize = GetSizeFromDpiInt(RibbonTabButton.ImageSizeMedium);

				// A 16-pixel box centred in the control; DrawImageUnscaledAndClipped draws the
				// image at its own size and clips it to the box.
				r = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - imageSize) / 2),
								this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - imageSize) / 2),
								imageSize, imageSize);
				if (this.image != null)
				{
					e.Graphics.DrawImageUnscaledAndClipped(this.image, r);
				}
			}
			else if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
			{
				if (!IsPopup())
				{
					int imageSize = GetSizeFromDpiInt(RibbonTabButton.ImageSizeMedium);
					int imageIndent = GetSizeFromDpiInt(RibbonTabButton.ImageInterspaceMedium);
					Rectangle imgRect = new Rectangle(this.DisplayRectangle.X + imageIndent,
						this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - imageSize) / 2),
						imageSize, imageSize);

					if (this.image != null)
					{
						e.Graphics.DrawImageUnscaledAndClipped(this.image, imgRect);
					}

					// Caption starts 3 pixels right of the image and is drawn on one vertically
					// centred line because of NoWrap.
					Rectangle strRect = new Rectangle(
						imgRect.Right + imageIndent,
						this.DisplayRectangle.Y + 1,
						this.DisplayRectangle.Width - imgRect.Width - imageIndent,
						this.DisplayRectangle.Height);

					StringFormat strFormat = new StringFormat();
					strFormat.LineAlignment = StringAlignment.Center;
					strFormat.Alignment = StringAlignment.Near;
					strFormat.FormatFlags = StringFormatFlags.NoWrap;
					SolidBrush brushForground = new SolidBrush(Color.FromArgb(35, 39, 44));
					e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
					e.Graphics.DrawString(this.Caption, this.ControlFont, brushForground, strRect, strFormat);
					if (brushForground != null) brushForground.Dispose();
					brushForground = null;
					if (strFormat != null) strFormat.Dispose();
					strFormat = null;
				}
				else
				{
					int imageSize = GetSizeFromDpiInt(RibbonTabButton.ImageSizeMedium);
					int imgWidth = imageSize;
					int imgHeight = imageSize;
					// Images smaller than 16 pixels shrink the box; larger ones keep the 16-pixel
					// box and are clipped.
					if (this.image != null)
					{
						imgWidth = Math.Min(imgWidth, this.image.Size.Width);
						imgHeight = Math.Min(imgHeight, this.image.Size.Height);
					}

					// Horizontal offset centres 16 pixels in the 22-pixel column: (22 - 16) / 2 =
					// 3.
					Rectangle imgRect = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu16) - imageSize) / 2),
						this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - imageSize) / 2) + 1,
						imgWidth, imgHeight);

					if (this.image != null)
					{
						e.Graphics.DrawImageUnscaledAndClipped(this.image, imgRect);
					}

					// Text starts after the 22-pixel column plus the 3-pixel indent, and its width
					// is reduced by 22 + 6 + 3 at 100%.
					Rectangle strRect = new Rectangle(
						this.DisplayRectangle.X + GetSizeFromDpiInt(RibbonTabButton.CaptionIndentMenu) + GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu16),
						this.DisplayRectangle.Y + 1,
						this.DisplayRectangle.Width - GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu16) - GetSizeFromDpiInt(RibbonTabButton.ImageTopIndent32) - GetSizeFromDpiInt(RibbonTabButton.CaptionIndentMenu),
						this.DisplayRectangle.Height);

					StringFormat strFormat = new StringFormat();
					strFormat.LineAlignment = StringAlignment.Center;
					strFormat.Alignment = StringAlignment.Near;
					strFormat.FormatFlags = StringFormatFlags.NoWrap;
					SolidBrush brushForground = new SolidBrush(Color.FromArgb(35, 39, 44));
					e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
					e.Graphics.DrawString(this.Caption, this.ControlFont, brushForground, strRect, strFormat);
					if (brushForground != null) brushForground.Dispose();
					brushForground = null;
					if (strFormat != null) strFormat.Dispose();
					strFormat = null;
				}
			}
			else if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
			{
				if (!IsPopup())
				{
					int imageSize = GetSizeFromDpiInt(RibbonTabButton.ImageSizeLarge);
					int imgWidth = imageSize;
					int imgHeight = imageSize;
					if (this.image != null)
					{
						imgWidth = Math.Min(imgWidth, this.image.Size.Width);
						imgHeight = Math.Min(imgHeight, this.image.Size.Height);
					}

					// Centring uses the full 32-pixel box rather than the clipped width, so a
					// smaller image sits at the box's left edge.
					Rectangle imgRect = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - imageSize) / 2),
						this.DisplayRectangle.Y + GetSizeFromDpiInt(RibbonTabButton.TopImageInterspaceLarge),
						imgWidth, imgHeight);

					if (this.image != null)
					{
						e.Graphics.DrawImageUnscaledAndClipped(this.image, imgRect);
					}

					// Caption area runs from y = 38 to the bottom, inset 2 pixels on each side,
					// and is centred both ways with word trimming.
					Rectangle strRect = new Rectangle(
						this.DisplayRectangle.X + GetSizeFromDpiInt(RibbonTabButton.CaptionIndentLarge),
						this.DisplayRectangle.Y + GetSizeFromDpiInt(RibbonTabButton.TopCaptionInterspaceLarge),
						this.DisplayRectangle.Width - GetSizeFromDpiInt(RibbonTabButton.CaptionIndentLarge) * 2,
						this.DisplayRectangle.Height - GetSizeFromDpiInt(RibbonTabButton.TopCaptionInterspaceLarge));

					StringFormat strFormat = new StringFormat();

					strFormat.LineAlignment = StringAlignment.Center;
					strFormat.Alignment = StringAlignment.Center;
					strFormat.Trimming = StringTrimming.Word;

					SolidBrush brushForground = new SolidBrush(Color.FromArgb(35, 39, 44));
					e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
					e.Graphics.DrawString(this.Caption, this.ControlFont, brushForground, strRect, strFormat);
					if (brushForground != null) brushForground.Dispose();
					brushForground = null;
					if (strFormat != null) strFormat.Dispose();
					strFormat = null;
				}
				else
				{


					int imageSize = GetSizeFromDpiInt(RibbonTabButton.ImageSizeLarge);
					int imgWidth = imageSize;
					int imgHeight = imageSize;
					if (this.image != null)
					{
						imgWidth = Math.Min(imgWidth, this.image.Size.Width);
						imgHeight = Math.Min(imgHeight, this.image.Size.Height);
					}


					// Image is centred in the 38-pixel column, (38 - 32) / 2 = 3 pixels from the
					// left, and 6 pixels from the top.
					Rectangle imgRect = new Rectangle(this.DisplayRectangle.X + Convert.ToInt32((GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu32) - imageSize) / 2),
						this.DisplayRectangle.Y + GetSizeFromDpiInt(RibbonTabButton.ImageTopIndent32),
						imgWidth, imgHeight);

					if (this.image != null)
					{
						e.Graphics.DrawImageUnscaledAndClipped(this.image, imgRect);
					}

					Rectangle strRect = new Rectangle(
						this.DisplayRectangle.X + GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu32),
						this.DisplayRectangle.Y + GetSizeFromDpiInt(RibbonTabButton.ImageTopIndent32),
						this.DisplayRectangle.Width - GetSizeFromDpiInt(RibbonTabButton.ImageSizeMenu32),
						this.DisplayRectangle.Height);

					SolidBrush brushForground = new SolidBrush(Color.FromArgb(76, 83, 92));
					e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
					// Bold caption drawn without a StringFormat, so it wraps within strRect.
					e.Graphics.DrawString(this.Caption, ControlFontBold, brushForground, strRect);
					if (this.HelperText != null && this.HelperText != "")
					{
						// Helper text starts below the measured caption height plus 1 and the
						// 2-pixel HelperTextIndent, and uses the same brush.
						SizeF stringSize = e.Graphics.MeasureString(Caption, ControlFontBold, strRect.Width, CurrFormat);
						Rectangle stringRect1 = new Rectangle(strRect.X, strRect.Y + Convert.ToInt32(stringSize.Height) + 1 + GetSizeFromDpiInt(RibbonTabButton.HelperTextIndent),
							strRect.Width, this.DisplayRectangle.Height - Convert.ToInt32(stringSize.Height) - GetSizeFromDpiInt(RibbonTabButton.HelperTextIndent));

						e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
						e.Graphics.DrawString(this.HelperText, this.ControlFont, brushForground, stringRect1, this.CurrFormat);
					}
					if (brushForground != null) brushForground.Dispose();
					brushForground = null;
				}
			}
			else if (this.DisplayMode == RibbonTabDisplayMode.CaptionOnly)
			{
				// Caption inset 3 pixels on the left and 6 on the right; sizing reserved 10 on the
				// right, so the text has spare room.
				Rectangle rect = new Rectangle(
					this.DisplayRectangle.X + GetSizeFromDpiInt(RibbonTabButton.CaptionIndentMenu),
					this.DisplayRectangle.Y + 1,
					this.DisplayRectangle.Width - GetSizeFromDpiInt(RibbonTabButton.CaptionIndentMenu) - GetSizeFromDpiInt(RibbonTabButton.CaptionRightIndentMedium),
					this.DisplayRectangle.Height);

				StringFormat strFormat = new StringFormat();
				strFormat.LineAlignment = StringAlignment.Center;
				strFormat.Alignment = StringAlignment.Near;
				strFormat.FormatFlags = StringFormatFlags.NoWrap;
				SolidBrush brushForground = new SolidBrush(Color.FromArgb(35, 39, 44));
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.DrawString(this.Caption, this.ControlFont, brushForground, rect, strFormat);
				if (brushForground != null) brushForground.Dispose();
				brushForground = null;
				if (strFormat != null) strFormat.Dispose();
				strFormat = null;
			}
			// base 
			base.OnPaint(e);
		}
		#endregion
	}
}
