/*
 * Provides a designer ribbon menu entry that owns a submenu, ControlsList, which AddRibbonMenu
 * creates and this control disposes. Hovering opens the submenu unless the ribbon view's selected
 * control already lies in the parent menu or in nested submenus; OpenMenu, CloseMenu and
 * ReOpenMenu just forward to the list. SetControlMinimumSize measures the caption and helper text,
 * and SetControlSize then widens the control to the parent's child width and reopens the submenu.
 * OnPaint draws the hover highlight, caption, optional check box or image, submenu arrow and
 * divider. Large layout is chosen when the parent menu, or that menu's own parent menu, uses Large
 * items.
 */
using System;
using System.Drawing;
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonMenuSplitButton : BstgControl
	{
		/// <summary>
		/// Owned bold caption font, used for large-size captions and their measurement, and
		/// disposed in Dispose.
		/// </summary>
		private Font ControlFontBold = null;
		/// <summary>
		/// Stays null until AddRibbonMenu runs. While it is null, the menu operations do nothing
		/// and IsIncludeParent returns false.
		/// </summary>
		internal RibbonMenuItems ControlsList = null;

		private bool toggleButton = false;
		/// <summary>
		/// The check box is drawn only when both Checked and ToggleButton are true. The setter
		/// skips the repaint when the value does not change.
		/// </summary>
		public bool ToggleButton
		{
			get { return this.toggleButton; }
			set
			{
				if (this.toggleButton == value)
					return;
				this.toggleButton = value;
				this.Invalidate();
			}
		}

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
		/// Both fonts and CurrFormat must exist before SetControlMinimumSize, because that call
		/// measures text with them. CurrFormat is left-aligned, vertically centred and trimmed by
		/// word.
		/// </summary>
		public RibbonMenuSplitButton(RibbonMenuView ParentView)
		{
			ParentBstgView = null;
			ParentRibbonView = ParentView;
			this.MinimumSize = new Size(0, 0);
            this.CaptionLeftInterspace = 35;
            this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f));
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;

            this.ControlFontBold = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f), FontStyle.Bold);
			this.IsMouseOverInvalidate = true;
			this.IsDragAndDropAllowed = true;
			this.HelperTextAllowed = true;
			AllowedCloseMenuIfSelected = false;
			EnabledStateAllowed = true;
			CheckedStateAllowed = true;
			this.SetControlMinimumSize();
			ControlsList = null;
		}

		/// <summary>
		/// The submenu and bold font are disposed before the base, and their fields are set to null
		/// so that a repeated call does not dispose them twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.ControlsList != null)
			{
				this.ControlsList.Dispose();
				this.ControlsList = null;
			}

			if (this.ControlFontBold != null)
			{
				this.ControlFontBold.Dispose();
				this.ControlFontBold = null;
			}
			base.Dispose(disposing);
		}

		internal override void ReOpenMenu()
		{
			if (ControlsList != null)
				ControlsList.ReOpenMenu();
		}

		internal override void OpenMenu()
		{
            if (ControlsList != null)
				ControlsList.ShowMenu();
		}

		internal override void CloseMenu()
		{
			if (ControlsList != null)
				ControlsList.CloseMenu();
		}

		/// <summary>
		/// Checks whether the ribbon view's selected control lies in a menu subtree. With FirstStep
		/// true it scans the siblings in this control's parent menu, including this control itself,
		/// but does not recurse into itself. With FirstStep false it scans this control's own
		/// submenu, and the submenu counts as a match too. Split buttons, item lists and galleries
		/// are searched recursively. For example, if the selected control sits inside a sibling
		/// split button's submenu, the sibling's recursive check returns true. A parent that is not
		/// a BstgControl gives false.
		/// </summary>
		internal bool IsSelectedControlInChildMenus(bool FirstStep)
		{
			BstgControl CurrMenuList = null;
			if (FirstStep)
				CurrMenuList = this.Parent as BstgControl;
			else
				CurrMenuList = this.ControlsList;

			if (CurrMenuList != null)
			{
				if (!FirstStep && CurrMenuList == this.ParentRibbonView.SelectedControl)
					return true;

				foreach (BstgControl Control in CurrMenuList.LeftControls)
				{
					if (Control == this.ParentRibbonView.SelectedControl)
					{
						return true;
					}
					else if (Control is RibbonMenuSplitButton)
					{
						if (!(FirstStep && Control == this))
						{
							if ((Control as RibbonMenuSplitButton).IsSelectedControlInChildMenus(false))
								return true;
						}
					}
					else if (Control is RibbonMenuItems)
					{
						if (!(FirstStep && Control == this))
						{
							if ((Control as RibbonMenuItems).IsSelectedControlInChildMenus(false))
								return true;
						}
					}
					else if (Control is RibbonMenuGallery)
					{
						if (!(FirstStep && Control == this))
						{
							if ((Control as RibbonMenuGallery).IsSelectedControlInChildMenus(false))
								return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The submenu opens on hover only if it is not already shown and
		/// IsSelectedControlInChildMenus(true) finds no selected control among the siblings or
		/// their submenus. This also blocks opening when this button is itself the selected
		/// control.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
        {
            if (ControlsList != null)
            {
                if (!this.ControlsList.IsMenuShown && !this.IsSelectedControlInChildMenus(true))
                    OpenMenu();
            }

            base.OnMouseEnter(e);
        }

		/// <summary>
		/// Same rule as the separator: either the direct RibbonMenuItems parent is Large, or that
		/// parent's ParentMenu is a RibbonMenuItems with Large items.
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

		/// <summary>
		/// The height is a scaled 22 in normal mode and a scaled 44 in large mode. In large mode it
		/// gains a scaled 8 more when the helper text is non-empty.
		/// </summary>
		private int GetHeightFromParent()
		{
			int Result = Convert.ToInt32(GetSizeFromDpi(22));
			if (this.isLargeSize())
			{
				Result = Convert.ToInt32(GetSizeFromDpi(44));
				if (HelperText != null && HelperText != "")
					Result = Result + GetSizeFromDpiInt(8);
			}
			return Result;
		}

		/// <summary>
		/// Text is measured only when the control has a parent. In large mode the bold caption and
		/// the two-line helper text are each measured if they are non-null. In normal mode only the
		/// caption is measured, with the regular font.
		/// </summary>
		internal override void SetControlMinimumSize()
        {
            Graphics CurrGraphics = this.CreateGraphics();
            int ImageSize = GetSizeFromDpiInt(22);
            SizeF TextSize = new SizeF();
            SizeF HelperTextSize = new SizeF(0, 0);
            if (this.Parent != null)
            {
                if (this.isLargeSize())
                {
                    ImageSize = ImageSize + 10;
                    if (this.Caption != null)
						TextSize = BstgService.GetStringSizeByHeight(CurrGraphics, this.Caption, this.ControlFontBold, this.OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
					if (this.HelperText != null)
						HelperTextSize = BstgService.GetStringSizeByHeight(CurrGraphics, this.HelperText, this.ControlFont, this.OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                }
                else
                {
					TextSize = BstgService.GetStringSizeByHeight(CurrGraphics, this.Caption, this.ControlFont, this.OneLineHeight + 5, CurrFormat);
                }
            }

            // The width is at least a scaled 82. For example, if scaling is 1 and the caption is
            // 60 pixels wide in normal mode, the width is max(60+35+22+5, 82) = 122. It then grows
            // further if the helper text plus caption offset plus image needs more room.
            int TextLeftInterspace = Math.Max(Convert.ToInt32(TextSize.Width) + CaptionLeftInterspace + ImageSize + 5, GetSizeFromDpiInt(82f));
            TextLeftInterspace = Math.Max(TextLeftInterspace, Convert.ToInt32(HelperTextSize.Width) + CaptionLeftInterspace + ImageSize);

            this.MinimumSize = new Size(TextLeftInterspace, this.GetHeightFromParent());
            CurrGraphics.Dispose();

            this.SetControlSize();
        }

		/// <summary>
		/// ReOpenMenu runs after the resize so that a shown submenu is opened again against the new
		/// size.
		/// </summary>
		internal override void SetControlSize()
		{
			int SizeFromParent = 0;
			if (this.Parent != null)
				SizeFromParent = (this.Parent as BstgControl).MinimumChildControlsWidth;

			SizeFromParent = Math.Max(this.MinimumSize.Width, SizeFromParent);

			this.Size = new Size(SizeFromParent, this.MinimumSize.Height);
			this.Invalidate();

			ReOpenMenu();
		}

		public bool IsIncludeParent(BstgControl IncludedParent)
		{
			if (ControlsList != null)
				return ControlsList.IsIncludeParent(IncludedParent);
			else
				return false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush CurrBack = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(CurrBack, this.DisplayRectangle);
			if (CurrBack != null)
				CurrBack.Dispose();

			SolidBrush CurrFore;

			// The highlight appears only for an enabled button that is hovered or has its submenu
			// open.
			if ((this.IsMouseOver || (this.ControlsList != null && this.ControlsList.IsMenuShown)))
			{
				if (this.EnabledState)
				{
					Color BackColor = Color.FromArgb(254, 228, 134);
					Color BorderLine = Color.FromArgb(243, 207, 85);
					Color FullLightColor = Color.White;

					CurrBack = new SolidBrush(BackColor);
					Rectangle CurrInButtonRect = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 2, this.DisplayRectangle.Width - 4, this.DisplayRectangle.Height - 4);
					e.Graphics.FillRectangle(CurrBack, CurrInButtonRect);

					// This is the height of the top and bottom gradient bands. For example, a
					// height of 22 gives 22/3.5 ≈ 6.29, which Convert.ToInt32 rounds to 6. Each
					// brush rectangle is one pixel taller than the band it fills.
					int LightHeight = Convert.ToInt32(this.DisplayRectangle.Height / 3.5);
					LinearGradientBrush CurrBackDown = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - LightHeight - 1, this.DisplayRectangle.Width, LightHeight + 1), BackColor, FullLightColor, LinearGradientMode.Vertical);
					Rectangle CurrInButtonRectDown = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - LightHeight, this.DisplayRectangle.Width, LightHeight);
					e.Graphics.FillRectangle(CurrBackDown, CurrInButtonRectDown);


					CurrBackDown = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, LightHeight + 1), Color.FromArgb(254, 240, 185), BackColor, LinearGradientMode.Vertical);
					CurrInButtonRectDown = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, LightHeight);
					e.Graphics.FillRectangle(CurrBackDown, CurrInButtonRectDown);

					Pen LineDark = new Pen(BorderLine, 1);
					// The outline has its corners cut by 2 pixels and ends at its starting point
					// to close the shape. A white line inset by one pixel is drawn inside it.
					Point[] CurrLines = {
											new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y),
											new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y),
											new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2),
											new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3),
											new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1),
											new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1),
											new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3),
											new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2),
											new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y)
										};
					e.Graphics.DrawLines(LineDark, CurrLines);

					LineDark = new Pen(FullLightColor, 1);
					CurrLines = new Point[]{
										new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1),
										new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Y + 1),
										new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Y + 3),
										new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4),
										new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Bottom - 2),
										new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 2),
										new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Bottom - 4),
										new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 3),
										new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1)
									};
					e.Graphics.DrawLines(LineDark, CurrLines);

					if (CurrBack != null)
						CurrBack.Dispose();
					if (CurrBackDown != null)
						CurrBackDown.Dispose();
					if (LineDark != null)
						LineDark.Dispose();
				}
			}

			Bitmap CurrImage;
			Rectangle NewRect;
			// Large mode uses a 32-pixel image with a left margin of 7 and a check box offset of
			// 5. Normal mode uses a 16-pixel image with values of 4 and 2. OneIndex also sets the
			// right text padding, which is twice its value.
			int ImageSize = 0, OneIndex = 0, TwoIndex = 0;
			if (this.isLargeSize())
			{
				ImageSize = GetSizeFromDpiInt(32);
				OneIndex = 7;
				TwoIndex = 5;
			}
			else
			{
				ImageSize = GetSizeFromDpiInt(16);
				OneIndex = 4;
				TwoIndex = 2;
			}

			int OffsetImageSize = GetSizeFromDpiInt(this.CaptionLeftInterspace);
			NewRect = new Rectangle(this.DisplayRectangle.X + OffsetImageSize, this.DisplayRectangle.Y, this.DisplayRectangle.Width - OffsetImageSize - OneIndex * 2, this.GetHeightFromParent());

			if (!this.EnabledState)
				CurrFore = new SolidBrush(BstgService.NotEnabledColor);
			else
				CurrFore = new SolidBrush(Color.FromArgb(59, 59, 59));

			// CurrFormat is shared and the helper-text branch sets it to Near, so it is reset to
			// Center on every paint.
			CurrFormat.LineAlignment = StringAlignment.Center;

			// The base name "normal" or "large" later gets "-enabled" and ".bmp" appended to pick
			// the check box resources.
			string ImageName = "normal";
			if (isLargeSize())
			{
				ImageName = "large";
				OffsetImageSize = OffsetImageSize + GetSizeFromDpiInt(10);
				if (HelperText != null && HelperText != "")
				{
					// The bold caption goes in a 10-pixel band starting 5 pixels down. The helper
					// text starts 3 pixels below that band and is top-aligned in the remaining
					// height.
					NewRect = new Rectangle(this.DisplayRectangle.X + OffsetImageSize, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - OffsetImageSize - OneIndex * 2, 10);
					e.Graphics.DrawString(this.Caption, this.ControlFontBold, CurrFore, NewRect, CurrFormat);
					Rectangle SecondTextRect = new Rectangle(this.DisplayRectangle.X + OffsetImageSize, this.DisplayRectangle.Y + NewRect.Bottom + 3, this.DisplayRectangle.Width - OffsetImageSize - OneIndex * 2, this.Height - NewRect.Height - 3);
					CurrFormat.LineAlignment = StringAlignment.Near;
					e.Graphics.DrawString(this.HelperText, this.ControlFont, CurrFore, SecondTextRect, CurrFormat);
				}
				else
				{
					NewRect = new Rectangle(this.DisplayRectangle.X + OffsetImageSize, this.DisplayRectangle.Y, this.DisplayRectangle.Width - OffsetImageSize - OneIndex * 2, this.GetHeightFromParent());
					e.Graphics.DrawString(this.Caption, this.ControlFontBold, CurrFore, NewRect, CurrFormat);
				}
			}
			else
			{
				// The normal-size image-column divider is drawn only when the button is not
				// highlighted: it must be either not hovered or disabled, and its submenu must not
				// be shown.
				if (!this.IsMouseOver || !this.EnabledState)
				{
					bool IsMenuShown = true;
					if (this.ControlsList != null && this.ControlsList.IsMenuShown)
						IsMenuShown = false;
					if (IsMenuShown)
					{
						Pen LineDark = new Pen(Color.FromArgb(226, 228, 231), 1);
						Point[] LinePoints = { new Point(NewRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y), new Point(NewRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom) };
						e.Graphics.DrawLine(LineDark, LinePoints[0], LinePoints[1]);
						if (LineDark != null)
							LineDark.Dispose();
					}
				}
				e.Graphics.DrawString(this.Caption, this.ControlFont, CurrFore, NewRect, CurrFormat);
			}
			if (CurrFore != null)
				CurrFore.Dispose();

			// In the checked toggle state a box resource is drawn at TwoIndex and vertically
			// centred using its scaled height. Inside it goes either the button image, greyed when
			// disabled, or a checked glyph.
			if (this.Checked && this.ToggleButton)
			{
				if (!this.EnabledState)
				{
					ImageName = ImageName + "-enabled";
				}

				ImageName = ImageName + ".bmp";
				CurrImage = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.box-" + ImageName));
				CurrImage.MakeTransparent(Color.Magenta);
				NewRect = new Rectangle(this.DisplayRectangle.Left + GetSizeFromDpiInt(TwoIndex), Convert.ToInt32((this.DisplayRectangle.Height - GetSizeFromDpiInt(CurrImage.Height)) / 2), GetSizeFromDpiInt(CurrImage.Width), GetSizeFromDpiInt(CurrImage.Height));
				e.Graphics.DrawImage(CurrImage, NewRect);
				CurrImage.Dispose();
				if (this.image != null)
				{
					NewRect = new Rectangle(NewRect.Left + Convert.ToInt32((NewRect.Width - ImageSize) / 2), NewRect.Top + Convert.ToInt32((NewRect.Height - ImageSize) / 2), ImageSize, ImageSize);
					if (this.EnabledState)
						e.Graphics.DrawImage(this.image, NewRect);
					else
						e.Graphics.DrawImage(BstgService.ConvertToGrayscale(this.image), NewRect);
				}
				else
				{
					CurrImage = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.checked-" + ImageName));
					CurrImage.MakeTransparent(Color.Magenta);
					Rectangle NewRect2 = new Rectangle(NewRect.Left + Convert.ToInt32((NewRect.Width - GetSizeFromDpiInt(CurrImage.Width)) / 2), NewRect.Top + Convert.ToInt32((NewRect.Height - GetSizeFromDpiInt(CurrImage.Height)) / 2), GetSizeFromDpiInt(CurrImage.Width), GetSizeFromDpiInt(CurrImage.Height));
					e.Graphics.DrawImage(CurrImage, NewRect2);
					CurrImage.Dispose();
				}
			}
			else if (this.image != null)
			{
				// Without a check box, the image sits OneIndex pixels from the left and is
				// vertically centred.
				NewRect = new Rectangle(this.DisplayRectangle.X + OneIndex, (this.DisplayRectangle.Height - ImageSize) / 2, ImageSize, ImageSize);
				if (this.EnabledState)
					e.Graphics.DrawImage(this.image, NewRect);
				else
					e.Graphics.DrawImage(BstgService.ConvertToGrayscale(this.image), NewRect);
			}

			// The submenu arrow bitmap is drawn unscaled, 13 pixels in from the right edge and
			// vertically centred. Magenta is made transparent.
			CurrImage = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgSubMenu.arrow.bmp"));
			CurrImage.MakeTransparent(Color.Magenta);
			NewRect = new Rectangle(this.DisplayRectangle.Right - 13, Convert.ToInt32((this.DisplayRectangle.Height - CurrImage.Height) / 2), CurrImage.Width, CurrImage.Height);
			e.Graphics.DrawImage(CurrImage, NewRect);
			CurrImage.Dispose();

			// A divider sits 9 scaled pixels left of the arrow. When the button is idle or
			// disabled, a grey line inset 4 pixels at top and bottom appears in normal size only.
			// When it is highlighted, a gold line flanked by white lines is drawn in either size.
			if (!this.IsMouseOver && (this.ControlsList == null || !this.ControlsList.IsMenuShown) || !this.EnabledState)
			{
				if (!isLargeSize())
				{
					Pen LineDark = new Pen(Color.FromArgb(127, 137, 148), 1);
					Point[] LinePoints = { new Point(NewRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Y + 4), new Point(NewRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Bottom - 4) };
					e.Graphics.DrawLine(LineDark, LinePoints[0], LinePoints[1]);
					if (LineDark != null)
						LineDark.Dispose();
				}
			}
			else
			{
				Pen LineDark = new Pen(Color.FromArgb(243, 207, 84), 1);
				Point[] LinePoints = { new Point(NewRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Y + 1), new Point(NewRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Bottom - 1) };
				e.Graphics.DrawLine(LineDark, LinePoints[0], LinePoints[1]);
				LineDark = new Pen(Color.White, 1);
				LinePoints = new Point[] { new Point(NewRect.Left - GetSizeFromDpiInt(9) - 1, this.DisplayRectangle.Y + 1), new Point(NewRect.Left - GetSizeFromDpiInt(9) - 1, this.DisplayRectangle.Bottom - 1) };
				e.Graphics.DrawLine(LineDark, LinePoints[0], LinePoints[1]);
				LineDark = new Pen(Color.White, 1);
				LinePoints = new Point[] { new Point(NewRect.Left - GetSizeFromDpiInt(9) + 1, this.DisplayRectangle.Y + 1), new Point(NewRect.Left - GetSizeFromDpiInt(9) + 1, this.DisplayRectangle.Bottom - 1) };
				e.Graphics.DrawLine(LineDark, LinePoints[0], LinePoints[1]);
				if (LineDark != null)
					LineDark.Dispose();
			}

			base.OnPaint(e);
		}

		/// <summary>
		/// Creates a RibbonMenuItems with this button as its parent menu, stores it as ControlsList
		/// and returns it.
		/// </summary>
		public BstgControl AddRibbonMenu(string newCaption)
		{
			RibbonMenuItems CurrMenu = new RibbonMenuItems(this.ParentRibbonView, this);
			this.ControlsList = CurrMenu;
			return CurrMenu;
		}
	}
}
