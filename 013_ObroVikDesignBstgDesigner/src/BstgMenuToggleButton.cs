/*
 * Draws a checkable menu entry inside a BstgMenuGroup, in normal or large item size, with an
 * optional image and, in large size, a bold caption above helper text. Sizing takes two steps.
 * SetControlMinimumSize measures the caption and helper text for the group's size mode and then
 * calls SetControlSize, which widens the entry to the parent's MinimumChildControlsWidth so that
 * siblings share one width. The height comes from GetHeightFromParent. OnPaint reads the same
 * ParentGroup to pick the image size, the offsets and which check box bitmap to load from the
 * assembly's manifest resources.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary> 
	/// BstgMenuToggleButton 
	/// </summary> 
	public class BstgMenuToggleButton : BstgControl
	{
		#region Internal members

		/// <summary> 
		/// Parent menu group
		/// </summary> 
		internal BstgMenuGroup ParentGroup;

		/// <summary> 
		/// Bold font for caption
		/// </summary> 
		private Font ControlFontBold;

		#endregion

		#region BstgControl Overrided members

		/// <summary>
		/// Sets what this control can drag and drop
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// The entry can be dropped next to menu buttons, sub menus, menu check boxes and other
			// toggle buttons, and it needs a BstgMenuGroup as its parent.
			base.DragAndDropShuffles.Add(typeof(BstgMenuButton));
			base.DragAndDropShuffles.Add(typeof(BstgSubMenu));
			base.DragAndDropShuffles.Add(typeof(BstgMenuCheckBox));
			base.DragAndDropShuffles.Add(typeof(BstgMenuToggleButton));
			base.DragAndDropParents.Add(typeof(BstgMenuGroup));
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ParentView">parent BstgControl</param>
		/// <param name="parentGroup">parent BstgGroup</param>
		public BstgMenuToggleButton(BstgView ParentView, BstgMenuGroup parentGroup)
		{
			ParentBstgView = ParentView;

			//Change default properties
			ParentGroup = parentGroup;
			MinimumSize = new Size(0, 0);
			// The 35 px interspace keeps room left of the caption for the check box or image; it
			// is added unscaled to the measured width but scaled by DPI in OnPaint.
			CaptionLeftInterspace = 35;
			ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f));
			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.Word;
			// Bold font for large-size captions; the control owns it and releases it in Dispose.
			ControlFontBold = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f), System.Drawing.FontStyle.Bold);
			IsMouseOverInvalidate = true;
			IsDragAndDropAllowed = true;
			HelperTextAllowed = true;
			CheckedStateAllowed = true;
			AllowedCloseMenuIfSelected = false;
			EnabledStateAllowed = true;

			// Parent is still null here, so no text is measured and the width becomes max(35 +
			// imageHeight, GetSizeFromDpiInt(82)). For example, this gives 82 when the DPI helpers
			// return their argument unchanged.
			SetControlMinimumSize();
		}

		/// <summary>
		/// Disposes control
		/// </summary>
		/// <param name="disposing">If disposing</param>
		protected override void Dispose(bool disposing)
		{
			// The field is nulled after Dispose, so a second Dispose call skips it.
			if (ControlFontBold != null)
			{
				ControlFontBold.Dispose(); 
				ControlFontBold = null;
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Gets the minimum height from childs
		/// </summary> 
		private int GetHeightFromParent()
		{
			// Normal entries are 22 px high before DPI scaling. Large entries are 44, plus 8
			// unscaled pixels when the helper text is not empty. The method uses ParentGroup as
			// last set, which can be the constructor argument until SetControlMinimumSize runs
			// with a parent.
			int retVal = Convert.ToInt32(this.GetSizeFromDpi(22));
			if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large)
			{
				retVal = Convert.ToInt32(this.GetSizeFromDpi(44));
				if (HelperText != null && HelperText != "") retVal += 8;
			}
			return retVal;
		}

		/// <summary>
		/// Sets minimum control size (i.e. Size with no caption)
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			// Without a parent both text sizes stay zero, so only the image room, the interspace
			// and the 82 minimum count.
			Graphics g = CreateGraphics();
			int imageHeight = this.GetSizeFromDpiInt(22);
			SizeF captionSize = new SizeF();
			SizeF helperTextSize = new SizeF(0, 0);
			if (Parent != null) 
			{
				// The group is re-read from the real Parent, which overrides the one given to the
				// constructor; a parent that is not a menu group gives null, and the item is then
				// sized as normal.
				ParentGroup = Parent as BstgMenuGroup;
				if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large)
				{
					// Large entries get 10 more px of image room. The caption is measured with the
					// bold font against a height of one line plus 5, and the helper text against
					// two lines plus 5.
					imageHeight += 10;
					if (Caption != null)
						captionSize = BstgService.GetStringSizeByHeight(g, Caption, ControlFontBold, OneLineHeight + this.GetSizeFromDpiInt(5), CurrFormat);
					if (HelperText != null)
						helperTextSize = BstgService.GetStringSizeByHeight(g, HelperText, ControlFont, OneLineHeight * 2 + this.GetSizeFromDpiInt(5), CurrFormat);
				}
				else
				{
					captionSize = BstgService.GetStringSizeByHeight(g, Caption, ControlFont, OneLineHeight + this.GetSizeFromDpiInt(5), CurrFormat);
				}
			}
			// The width is the wider of caption and helper text, each plus interspace and image
			// room, and it is never below the scaled 82. Example: caption 60, helper 90,
			// interspace 35 and large image room 32 give max(127, 82) = 127, then max(127, 157) =
			// 157.
			int MinimumWidth = Math.Max(Convert.ToInt32(captionSize.Width) + CaptionLeftInterspace + imageHeight, this.GetSizeFromDpiInt(82));
			MinimumWidth = Math.Max(MinimumWidth, Convert.ToInt32(helperTextSize.Width) + CaptionLeftInterspace + imageHeight);
			MinimumSize = new Size(MinimumWidth, this.GetHeightFromParent());
			// The Graphics is released before SetControlSize applies the new minimum.
			g.Dispose();
			SetControlSize();
		}

		/// <summary>
		/// Sets control size
		/// </summary>
		internal override void SetControlSize()
		{
			// A parent, when set, must be a BstgControl. Example: an own minimum of 100 in a group
			// whose MinimumChildControlsWidth is 140 gives width 140, so the entry lines up with
			// the widest sibling; an entry without a parent keeps its own minimum.
			int maxWidth = 0;
			if (Parent != null) maxWidth = (Parent as BstgControl).MinimumChildControlsWidth;
			maxWidth = Math.Max(MinimumSize.Width, maxWidth);
			Size = new Size(maxWidth, MinimumSize.Height);
			Invalidate();
		}

		/// <summary>
		/// When paint
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The white background is painted first; the hover highlight is drawn only for an
			// enabled entry.
			SolidBrush b = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(b, this.DisplayRectangle);
			if (b != null) b.Dispose();

			//mouseover area
			SolidBrush MouseOverBackColorInner;
			if (IsMouseOver && EnabledState)
			{
				Color MouseOverBackColor = Color.FromArgb(254, 228, 134);
				Color moAreaTopColor = Color.FromArgb(243, 207, 85);
				Color moAreaBottomColor = Color.FromArgb(255, 255, 255);
				MouseOverBackColorInner = new SolidBrush(MouseOverBackColor);

				//gradient
				Rectangle MouseOverBackRectangle = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 2, this.DisplayRectangle.Width - 4, this.DisplayRectangle.Height - 4);
				e.Graphics.FillRectangle(MouseOverBackColorInner, MouseOverBackRectangle);
				// The top and bottom bands are a little under a third of the height.
				// Convert.ToInt32 rounds, so a height of 44 gives 44 / 3.5 = 12.57 and a band of
				// 13.
				int HeightFourth = Convert.ToInt32(this.DisplayRectangle.Height / 3.5);
				// The bottom band fades from the highlight color down to white; its brush
				// rectangle starts one pixel above the filled band.
				LinearGradientBrush myBrush = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - HeightFourth - 1, this.DisplayRectangle.Width, HeightFourth + 1), MouseOverBackColor, moAreaBottomColor, LinearGradientMode.Vertical);
				Rectangle rBrush = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - HeightFourth, this.DisplayRectangle.Width, HeightFourth);
				e.Graphics.FillRectangle(myBrush, rBrush);
				// The top band fades from a lighter yellow into the highlight color.
				myBrush = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, HeightFourth + 1), Color.FromArgb(254, 240, 185), MouseOverBackColor, LinearGradientMode.Vertical);
				rBrush = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, HeightFourth);
				e.Graphics.FillRectangle(myBrush, rBrush);

				//border
				Pen MouseOverBorderWhitePen = new Pen(moAreaTopColor, 1);
				// Two closed outlines with 2 px cut corners: the outer one in the darker top color
				// on the edge, and a white one a pixel inside it.
				Point[] MouseOverBorderWhitePoints = new Point[9];
				MouseOverBorderWhitePoints[0] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
				MouseOverBorderWhitePoints[1] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y);
				MouseOverBorderWhitePoints[2] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
				MouseOverBorderWhitePoints[3] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
				MouseOverBorderWhitePoints[4] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1);
				MouseOverBorderWhitePoints[5] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1);
				MouseOverBorderWhitePoints[6] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
				MouseOverBorderWhitePoints[7] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
				MouseOverBorderWhitePoints[8] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
				e.Graphics.DrawLines(MouseOverBorderWhitePen, MouseOverBorderWhitePoints);
				MouseOverBorderWhitePen = new Pen(moAreaBottomColor, 1);
				MouseOverBorderWhitePoints = new Point[9];
				MouseOverBorderWhitePoints[0] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
				MouseOverBorderWhitePoints[1] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Y + 1);
				MouseOverBorderWhitePoints[2] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Y + 3);
				MouseOverBorderWhitePoints[3] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4);
				MouseOverBorderWhitePoints[4] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Bottom - 2);
				MouseOverBorderWhitePoints[5] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 2);
				MouseOverBorderWhitePoints[6] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Bottom - 4);
				MouseOverBorderWhitePoints[7] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 3);
				MouseOverBorderWhitePoints[8] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
				e.Graphics.DrawLines(MouseOverBorderWhitePen, MouseOverBorderWhitePoints);

				if (MouseOverBackColorInner != null) MouseOverBackColorInner.Dispose();
				if (myBrush != null) myBrush.Dispose();
				if (MouseOverBorderWhitePen != null) MouseOverBorderWhitePen.Dispose();
			}

			Rectangle checkBoxRect = new Rectangle();
			int imageSize = 0;
			int imageLeftOffset = 0;
			int captionNormalLeftOffset = 0;
			// Large entries use a 32 image at a 7 px offset and set the check box 3 in; normal
			// entries use 16, 4 and 1. imageLeftOffset is the only one of these left unscaled by
			// DPI.
			if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large)
			{
				imageSize = this.GetSizeFromDpiInt(32);
				imageLeftOffset = 7;
				captionNormalLeftOffset = 3;
			}
			else 
			{
				imageSize = this.GetSizeFromDpiInt(16);
				imageLeftOffset = 4;
				captionNormalLeftOffset = 1;
			}
			int captionLeftInterspace = this.GetSizeFromDpiInt(CaptionLeftInterspace);
			
			//caption string rectangle
			Rectangle captionRectangle = new Rectangle(this.DisplayRectangle.X + captionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - captionLeftInterspace - imageLeftOffset * 2, this.GetHeightFromParent());

			//brush for text
			SolidBrush TextBrush = null;
			// Disabled text uses the shared disabled color from BstgService.
			if (!EnabledState)
				TextBrush = new SolidBrush(BstgService.NotEnabledColor);
			else
				TextBrush = new SolidBrush(Color.FromArgb(59, 59, 59));
			
			//draw caption
			CurrFormat.LineAlignment = StringAlignment.Center;
			string imageNamePostfix = "normal";
			// Large entries move the caption 10 more scaled px to the right and pick the large
			// bitmaps.
			if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large)
			{
				imageNamePostfix = "large";
				captionLeftInterspace += this.GetSizeFromDpiInt(10);
				if (HelperText != null && HelperText != "")
				{
					// With helper text, the bold caption sits in a 10 px strip at Y+5, and the
					// helper text fills the space 3 px below it.
					captionRectangle = new Rectangle(this.DisplayRectangle.X + captionLeftInterspace, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - captionLeftInterspace - imageLeftOffset * 2, 10);
					e.Graphics.DrawString(Caption, ControlFontBold, TextBrush, captionRectangle, CurrFormat);
					Rectangle helperTextRect = new Rectangle(this.DisplayRectangle.X + captionLeftInterspace, this.DisplayRectangle.Y + captionRectangle.Bottom + 3, this.DisplayRectangle.Width - captionLeftInterspace - imageLeftOffset * 2, this.Height - captionRectangle.Height - 3);
					// This changes the shared CurrFormat, which is why each paint resets
					// LineAlignment to Center before it draws the caption.
					CurrFormat.LineAlignment = StringAlignment.Near;
					e.Graphics.DrawString(HelperText, ControlFont, TextBrush, helperTextRect, CurrFormat);
				}
				else
				{
					captionRectangle = new Rectangle(this.DisplayRectangle.X + captionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - captionLeftInterspace - imageLeftOffset * 2, this.GetHeightFromParent());
					e.Graphics.DrawString(Caption, ControlFontBold, TextBrush, captionRectangle, CurrFormat);
				}
			}
			else 
			{
				//left border
				if (!IsMouseOver || !EnabledState)
				{
					// Normal entries show a light vertical separator 12 scaled px left of the
					// caption, except while the enabled hover highlight is drawn.
					Pen MouseOverBorderNotBlackPen = new Pen(Color.FromArgb(226, 228, 231), 1);
					Point[] MouseOverBorderNormalBlackPoints2 = new Point[2];
					MouseOverBorderNormalBlackPoints2[0] = new Point(captionRectangle.Left - this.GetSizeFromDpiInt(12), this.DisplayRectangle.Y);
					MouseOverBorderNormalBlackPoints2[1] = new Point(captionRectangle.Left - this.GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom);
					e.Graphics.DrawLine(MouseOverBorderNotBlackPen, MouseOverBorderNormalBlackPoints2[0], MouseOverBorderNormalBlackPoints2[1]);
					if (MouseOverBorderNotBlackPen != null) MouseOverBorderNotBlackPen.Dispose();
				}
				e.Graphics.DrawString(Caption, ControlFont, TextBrush, captionRectangle, CurrFormat);
			}
			if (TextBrush != null) TextBrush.Dispose();
			
			//check checkbox
			if (Checked)
			{
				// The resource name is built from size and state; e.g. a large disabled entry
				// loads the name ending box-large-enabled.bmp. The resource must exist, or
				// creating the Bitmap fails.
				if (!EnabledState) imageNamePostfix += "-enabled";
				imageNamePostfix += ".bmp";
				Bitmap checkBoxImg = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.box-" + imageNamePostfix));
				// Magenta pixels become transparent.
				checkBoxImg.MakeTransparent(Color.Magenta);
				// The check box sits captionNormalLeftOffset in from the left edge and is centered
				// vertically, with both the bitmap size and the offset scaled by DPI.
				checkBoxRect = new Rectangle(this.DisplayRectangle.Left + this.GetSizeFromDpiInt(captionNormalLeftOffset), Convert.ToInt32((this.DisplayRectangle.Height - this.GetSizeFromDpiInt(checkBoxImg.Height)) / 2), this.GetSizeFromDpiInt(checkBoxImg.Width), this.GetSizeFromDpiInt(checkBoxImg.Height));
				e.Graphics.DrawImage(checkBoxImg, checkBoxRect);
				checkBoxImg.Dispose();
				// When the entry is checked and has its own image, that image is drawn centered
				// inside the check box frame in place of the check mark bitmap, in grayscale when
				// the entry is disabled.
				if (image != null)
				{
					if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large) captionNormalLeftOffset +=1 ;
					checkBoxRect = new Rectangle(checkBoxRect.Left + Convert.ToInt32((checkBoxRect.Width - imageSize) / 2), checkBoxRect.Top + Convert.ToInt32((checkBoxRect.Height - imageSize) / 2), imageSize, imageSize);
					if (EnabledState)
						e.Graphics.DrawImage(image, checkBoxRect);
					else
						e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), checkBoxRect);
				}
				else
				{
					checkBoxImg = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.checked-" + imageNamePostfix));
					checkBoxImg.MakeTransparent(Color.Magenta);
					Rectangle imageRectangle = new Rectangle(checkBoxRect.Left + Convert.ToInt32((checkBoxRect.Width - this.GetSizeFromDpiInt(checkBoxImg.Width)) / 2), checkBoxRect.Top + Convert.ToInt32((checkBoxRect.Height - this.GetSizeFromDpiInt(checkBoxImg.Height)) / 2), this.GetSizeFromDpiInt(checkBoxImg.Width), this.GetSizeFromDpiInt(checkBoxImg.Height));
					e.Graphics.DrawImage(checkBoxImg, imageRectangle);
					checkBoxImg.Dispose();
				}
			}
				//draw image
			else if (image != null)
			{
				// Unchecked entries draw only their image, at imageLeftOffset and centered
				// vertically; without an image only the caption shows.
				checkBoxRect = new Rectangle(this.DisplayRectangle.X + imageLeftOffset, (this.DisplayRectangle.Height - imageSize) / 2, imageSize, imageSize);
				if (EnabledState)
					e.Graphics.DrawImage(image, checkBoxRect);
				else
					e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), checkBoxRect);
			}

			base.OnPaint(e);
		}

		#endregion
	}
}
