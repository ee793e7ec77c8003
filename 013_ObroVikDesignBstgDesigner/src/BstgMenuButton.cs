/*
 * Defines a menu item button that sits inside a BstgMenuGroup and takes its size and layout from
 * that group's ItemSize: Large gives a tall item with a bold caption and optional helper text, and
 * anything else, including a missing group, gives a one-line item. SetControlMinimumSize measures
 * the caption and helper text to set MinimumSize, then calls SetControlSize, which widens the item
 * to the parent's MinimumChildControlsWidth. OnPaint draws the background, a hover highlight when
 * enabled, the icon and the text. The bold caption font belongs to this control and is released in
 * Dispose.
 */
using System;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Drawing.Text;

using ObroVik.Design.BstgDesigner;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Represents a Button control
	/// </summary>
	public class BstgMenuButton : BstgControl
	{
		#region Internal field ParentGroup
		/// <summary>
		/// Set by the constructor and read again from Parent in SetControlMinimumSize;
		/// GetHeightFromParent and OnPaint check its ItemSize to choose the large or normal layout.
		/// </summary>
		internal BstgMenuGroup ParentGroup;
		/// <summary>
		/// Bold caption font for the large layout.
		/// </summary>
		private Font ControlFontBold;
		#endregion

		#region Protected method FillDragAndDropDefaultsLists
		/// <summary>
		/// This method is called for the default values
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// Registers the menu item types listed in DragAndDropShuffles and BstgMenuGroup as the
			// only type in DragAndDropParents.
			DragAndDropShuffles.Add(typeof(BstgMenuButton));
			DragAndDropShuffles.Add(typeof(BstgSubMenu));
			DragAndDropShuffles.Add(typeof(BstgMenuCheckBox));
			DragAndDropShuffles.Add(typeof(BstgMenuToggleButton));
			DragAndDropParents.Add(typeof(BstgMenuGroup));
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Create an instance of the control
		/// </summary>
		/// <param name="ParentView">View container</param>
		/// <param name="parentGroup">Container</param>
		public BstgMenuButton(BstgView ParentView, BstgMenuGroup parentGroup)
		{
			base.ParentBstgView = ParentView;
			ParentGroup = parentGroup;

			// Cleared so that the size computed by SetControlMinimumSize at the end of the
			// constructor is the only minimum in force.
			MinimumSize = new Size(0, 0);

			// Reserves room for the icon column; SetControlMinimumSize adds it to the width and
			// OnPaint uses it as the text offset.
			CaptionLeftInterspace = 35;
			
			// The size goes through GetFontSizeFromDpi, so 8.5 scales with display DPI; the bold
			// font is built the same way.
			ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f));
			
			// OnPaint switches LineAlignment to Near for helper text and sets it back to Center at
			// the start of every paint.
			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;			
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.Word;

			ControlFontBold = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f), FontStyle.Bold);			

			IsMouseOverInvalidate = true;
			IsDragAndDropAllowed = true;
			HelperTextAllowed = true;
			AllowedCloseMenuIfSelected = false;
			EnabledStateAllowed = true;

			// Must come after the fonts, format and flags are set, because measuring uses them.
			SetControlMinimumSize();
		}
		#endregion

		#region Protected method Dispose
		protected override void Dispose(bool disposing)
		{
			// Setting the field to null keeps a second Dispose call from disposing the font again.
			if (ControlFontBold != null)
			{
				ControlFontBold.Dispose();
				ControlFontBold = null;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Private method GetHeightFromParent
		// !!возвращает значение свойства MinimumSize.Height в зависимости от того в какой группе он расположен - в широкой или узкой
		private int GetHeightFromParent()
		{
			// Scaled 22 for a normal or missing group; scaled 44 for a large group, plus scaled 8
			// when helper text is non-empty.
			int res = System.Convert.ToInt32(GetSizeFromDpi(22.0f)); // !! нормальный размер
			if (ParentGroup != null)
			{
				if (ParentGroup.ItemSize == ItemSizesEnum.Large)
				{
					res = System.Convert.ToInt32(GetSizeFromDpi(44.0f));
					if (HelperText != null && HelperText != "")
						res += GetSizeFromDpiInt(8); // высота подсказки
				}
			}
			return res;
		}
		#endregion

		#region Internal method SetControlMinimumSize
		internal override void SetControlMinimumSize()
		{
            // установка MinimumSize
			Graphics gr = CreateGraphics();
			// h feeds into the width, and in a large group it grows by 10.
			int h = this.GetSizeFromDpiInt(22); // !! нормальный размер;
			SizeF sz = new SizeF();
            SizeF sz1 = new SizeF(0, 0);
			if (this.Parent != null)
			{
				// A parent that is not a BstgMenuGroup gives null, and the item is then sized as
				// normal.
				ParentGroup = this.Parent as BstgMenuGroup;
				if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large)
				{
					h += 10;
					if (Caption != null)
						sz = BstgService.GetStringSizeByHeight(gr, Caption, ControlFontBold, OneLineHeight + this.GetSizeFromDpiInt(5), CurrFormat);
					if (HelperText != null)
						sz1 = BstgService.GetStringSizeByHeight(gr, HelperText, ControlFont, OneLineHeight * 2 + this.GetSizeFromDpiInt(5), CurrFormat);
				}
				else
				{
					if (Caption != null)
						sz = BstgService.GetStringSizeByHeight(gr, Caption, ControlFont, OneLineHeight + this.GetSizeFromDpiInt(5), CurrFormat);
				}
			}
			// Example: caption width 40, interspace 35 and h 22 give 97; a caption of width 20
			// gives 77, so the floor of 82 applies. sz1 stays zero outside the large layout.
			int w = Math.Max(Convert.ToInt32(sz.Width) + CaptionLeftInterspace + h, 82);
			w = Math.Max(w, Convert.ToInt32(sz1.Width) + CaptionLeftInterspace + h);
			// The height comes from GetHeightFromParent, not from the measured text.
			MinimumSize = new Size(w, GetHeightFromParent());

			gr.Dispose();

			// Applies the new minimum at once, so callers need only call this method.
			SetControlSize();
		}
		#endregion

		#region Internal method SetControlSize
		internal override void SetControlSize()
		{
			// All items in a group end up as wide as the widest requirement. Example: own minimum
			// 97 and parent width 120 give 120.
			int offset = 0;
			if (this.Parent != null)
				offset = (this.Parent as BstgControl).MinimumChildControlsWidth;
			this.Size = new Size(Math.Max(MinimumSize.Width, offset), MinimumSize.Height);
			this.Invalidate();
		}
		#endregion

		#region Protected method OnPaint
		protected override void OnPaint(PaintEventArgs e)
		{
			// set the background colour for the whole control
			{
				// Painted first so that the highlight and text draw over it.
				SolidBrush bck_brush = new SolidBrush(Color.White);
				e.Graphics.FillRectangle(bck_brush, DisplayRectangle);
				if (bck_brush != null)
					bck_brush.Dispose();
			}
			// The highlight appears only when the mouse is over the item and it is enabled.
			if (IsMouseOver && EnabledState)
			{
				Color clr1 = Color.FromArgb(254, 228, 134); 
				Color clr2 = Color.FromArgb(243, 207, 85);
				Color clr3 = Color.FromArgb(255, 255, 255);
				SolidBrush brsh = new SolidBrush(clr1);
				// A flat fill inset by 2 px on every side.
				Rectangle btn = new Rectangle(DisplayRectangle.X + 2, DisplayRectangle.Y + 2, DisplayRectangle.Width - 4, DisplayRectangle.Height - 4);
				e.Graphics.FillRectangle(brsh, btn);
				
				// Ind is the height divided by 3.5 and rounded; a height of 44 gives 12.57, so 13.
				// Gradient bands of that depth cover the bottom and the top.
				int Ind = Convert.ToInt32(DisplayRectangle.Height / 3.5);
				LinearGradientBrush lgb = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - Ind - 1, DisplayRectangle.Width, Ind + 1), clr1, clr3, LinearGradientMode.Vertical);
				Rectangle btn1 = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - Ind, DisplayRectangle.Width, Ind);
				e.Graphics.FillRectangle(lgb, btn1);

				lgb = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, Ind + 1), Color.FromArgb(254, 240, 185), clr1, LinearGradientMode.Vertical);
				btn1 = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, Ind);
				e.Graphics.FillRectangle(lgb, btn1);

				Pen p = new Pen(clr2, 1);
				// Nine points trace a closed outline with the corners cut by 2 px. The second
				// pass, one pixel further in, draws an inner outline.
				Point[] AreaPoints = new Point[9];
				AreaPoints[0] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Y);
				AreaPoints[1] = new Point(DisplayRectangle.Right - 3, DisplayRectangle.Y);
				AreaPoints[2] = new Point(DisplayRectangle.Right - 1, DisplayRectangle.Y + 2);
				AreaPoints[3] = new Point(DisplayRectangle.Right - 1, DisplayRectangle.Bottom - 3);
                AreaPoints[4] = new Point(DisplayRectangle.Right - 3, DisplayRectangle.Bottom - 1);
				AreaPoints[5] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Bottom - 1);
				AreaPoints[6] = new Point(DisplayRectangle.X, DisplayRectangle.Bottom - 3);
				AreaPoints[7] = new Point(DisplayRectangle.X, DisplayRectangle.Y + 2);
				AreaPoints[8] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Y);
				e.Graphics.DrawLines(p, AreaPoints);

				p = new Pen(clr3, 1);
				AreaPoints[0] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
				AreaPoints[1] = new Point(DisplayRectangle.Right - 4, DisplayRectangle.Y + 1);
				AreaPoints[2] = new Point(DisplayRectangle.Right - 2, DisplayRectangle.Y + 3);
				AreaPoints[3] = new Point(DisplayRectangle.Right - 2, DisplayRectangle.Bottom - 4);
				AreaPoints[4] = new Point(DisplayRectangle.Right - 4, DisplayRectangle.Bottom - 2);
				AreaPoints[5] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Bottom - 2);
				AreaPoints[6] = new Point(DisplayRectangle.X + 1, DisplayRectangle.Bottom - 4);
				AreaPoints[7] = new Point(DisplayRectangle.X + 1, DisplayRectangle.Y + 3);
				AreaPoints[8] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
				e.Graphics.DrawLines(p, AreaPoints);

				if (brsh != null)
					brsh.Dispose();
				if (lgb != null)
					lgb.Dispose();
				if (p != null)
					p.Dispose();
			}
			// A large group gets a scaled 32 px icon at offset 7; otherwise the icon is scaled 16
			// px at offset 4.
			int ImageSize = 0;
			Rectangle imgBox = default(Rectangle);
			int ImageOffset = 0;

			if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large)
			{
				ImageSize = this.GetSizeFromDpiInt(32);
				ImageOffset = 7;
			}
			else
			{
				ImageSize = this.GetSizeFromDpiInt(16);
				ImageOffset = 4;
			}

			if (image != null)
			{
				// Centred vertically; example: height 22 and icon 16 give a top of 3.
				imgBox = new Rectangle(DisplayRectangle.X + ImageOffset, (DisplayRectangle.Height - ImageSize) / 2, ImageSize, ImageSize);
				// A disabled item shows a grayscale copy of the image.
				if (EnabledState)
					e.Graphics.DrawImage(image, imgBox);
				else
					e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imgBox);
			}
			
			int Offset = this.GetSizeFromDpiInt(CaptionLeftInterspace);
			// The default text box starts after the icon column and loses ImageOffset*2 on the
			// right.
			Rectangle size = new Rectangle(DisplayRectangle.X + Offset, DisplayRectangle.Y, DisplayRectangle.Width - Offset - ImageOffset * 2, GetHeightFromParent());

			SolidBrush textBrush;
			if (!EnabledState)
				textBrush = new SolidBrush(BstgService.NotEnabledColor);
			else
				textBrush = new SolidBrush(Color.FromArgb(59, 59, 59));
			// Restores Center, which a previous paint with helper text left as Near.
			CurrFormat.LineAlignment = StringAlignment.Center;
            if (ParentGroup != null && ParentGroup.ItemSize == ItemSizesEnum.Large)
			{
				// In the large layout the text moves a further scaled 10 to the right.
				Offset += this.GetSizeFromDpiInt(10);
				if (HelperText != null && HelperText != "")
				{
					// The caption sits in a 10 px band 5 px from the top. The helper text starts 3
					// px under it, fills the rest of the height and is top-aligned.
					size = new Rectangle(DisplayRectangle.X + Offset,
						DisplayRectangle.Y + 5,
						DisplayRectangle.Width - Offset - ImageOffset * 2,
						10);
					e.Graphics.DrawString(Caption, ControlFontBold, textBrush, size, CurrFormat);
					Rectangle size1 = new Rectangle(DisplayRectangle.X + Offset,
						DisplayRectangle.Y + size.Bottom + 3,
						DisplayRectangle.Width - Offset - ImageOffset * 2,
						Height - size.Height - 3);
					CurrFormat.LineAlignment = StringAlignment.Near;
					e.Graphics.DrawString(HelperText, ControlFont, textBrush, size1, CurrFormat);
				}
				else
				{
					size = new Rectangle(DisplayRectangle.X + Offset,
						DisplayRectangle.Y,
						DisplayRectangle.Width - Offset - ImageOffset * 2,
						GetHeightFromParent());
					e.Graphics.DrawString(Caption, ControlFontBold, textBrush, size, CurrFormat);
				}
			}
			else
			{
				// The separator is skipped while the enabled hover highlight is shown, so it never
				// crosses the highlight.
				if (!IsMouseOver || !EnabledState)
				{
					Pen p = new Pen(Color.FromArgb(226, 228, 231), 1);
					Point[] AreaPoints = new Point[2];
					AreaPoints[0] = new Point(size.Left - this.GetSizeFromDpiInt(12), DisplayRectangle.Y);
					AreaPoints[1] = new Point(size.Left - this.GetSizeFromDpiInt(12), DisplayRectangle.Bottom);
					e.Graphics.DrawLine(p, AreaPoints[0], AreaPoints[1]);
					if (p != null)
						p.Dispose();
				}
				e.Graphics.DrawString(Caption, ControlFont, textBrush, size, CurrFormat);
			}
			if (textBrush != null)
				textBrush.Dispose();

            // Called after this control's own drawing, so anything the base draws lands on top.
            base.OnPaint(e);
		}
		#endregion
	}
}
