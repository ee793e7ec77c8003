/*
 * Implements a menu entry for an Office-style menu that works as a clickable button and also owns
 * a submenu (ControlsList, a RibbonOfficeMenuItems) that opens when the pointer enters.
 * ControlsList stays null until AddRibbonMenu assigns it, and every menu call (open, close,
 * reopen, IsIncludeParent) does nothing while it is null. Layout runs in a fixed order:
 * SetControlMinimumSize measures the caption and helper text and sets MinimumSize, then calls
 * SetControlSize, which widens the control to the parent's common child width, repaints and
 * reopens the submenu. Painting and sizing both branch on isLargeSize and isFontBold, which are
 * derived from the parent list and its ParentMenu. Mouse movement tracks whether the pointer is
 * over the left button area or the arrow strip on the right, which picks the "-active" bitmaps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace ObroVik.Design.BstgDesigner
{

	#region RibbonOfficeMenuSplitButton
	public class RibbonOfficeMenuSplitButton : BstgControl
	{
		/// <summary>
		/// Bold variant of ControlFont at the same DPI-scaled size, used for captions in large
		/// layouts; this control owns it and releases it in Dispose.
		/// </summary>
		private Font ControlFontBold;
		
		/// <summary>
		/// The attached submenu; null until AddRibbonMenu runs, and disposed together with this
		/// control.
		/// </summary>
		internal RibbonOfficeMenuItems ControlsList;
		
		private bool toggleButton = false;
		/// <summary>
		/// When true and Checked is set, OnPaint draws a checkbox box at the left instead of the
		/// plain image; the setter repaints only on a real change.
		/// </summary>
		public bool ToggleButton
		{
			set
			{
				if (toggleButton == value) return;
				toggleButton = value;
				this.Invalidate();
			}
			get
			{
				return toggleButton;
			}
		}

		private bool isMouseOverButton = false;
		/// <summary>
		/// True while the pointer is in the left button part, which excludes the arrow strip; the
		/// setter invalidates only on change, so repeated mouse moves inside one area cause no
		/// repaint.
		/// </summary>
		private bool IsMouseOverButton
		{
			set
			{
				if (value != isMouseOverButton)
				{
					isMouseOverButton = value;
					this.Invalidate();
				}
			}
			get
			{
				return isMouseOverButton;
			}
		}

		/// <summary>
		/// Registers the item types listed in DragAndDropShuffles during drag and drop, and
		/// RibbonOfficeMenuItems as the only type in DragAndDropParents.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuButton));
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuSeparator));
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuCheckBox));
			DragAndDropShuffles.Add(typeof(RibbonOfficeMenuItems));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuGallery));
            DragAndDropParents.Add(typeof(RibbonOfficeMenuItems));
		}
		
		public RibbonOfficeMenuSplitButton(RibbonOfficeMenuView ParentView)
		{
			// Only the Office menu view is kept as the owning view; the Bstg and Ribbon parents
			// are cleared.
			ParentBstgView = null;
			ParentRibbonView = null;
			ParentOfficeMenuView = ParentView;

			this.MinimumSize = new Size(0,0);

			// Stored unscaled: OnPaint scales it with GetSizeFromDpiInt, while
			// SetControlMinimumSize adds it as is.
			CaptionLeftInterspace = 35;

			ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5f));
			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;
			CurrFormat.LineAlignment = StringAlignment.Center;
			// CurrFormat is shared by measuring and painting, so any change made in OnPaint
			// carries over to later calls.
			CurrFormat.Trimming = StringTrimming.Word;

			ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5f), FontStyle.Bold);

			IsMouseOverInvalidate = true;
			IsDragAndDropAllowed = true;
			HelperTextAllowed = true;

			this.AllowedCloseMenuIfSelected = false;
			this.EnabledStateAllowed = true;
			this.CheckedStateAllowed = true;

			// If Parent is still null here, nothing is measured and the width falls back to at
			// least GetSizeFromDpiInt(82); ReOpenMenu at the end of SetControlSize does nothing
			// because no submenu exists yet.
			SetControlMinimumSize();

			ControlsList = null;
		}

		/// <summary>
		/// Releases the submenu and the bold font whatever the value of disposing, then lets the
		/// base class finish.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (ControlsList != null)
			{
				ControlsList.Dispose();
				ControlsList = null;
			}

			if (ControlFontBold != null)
			{
				ControlFontBold.Dispose();
			    ControlFontBold = null;
			}

			base.Dispose( disposing );
		}
		
		

		/// <summary>
		/// Called at the end of SetControlSize, so every resize is passed on to the submenu.
		/// </summary>
		internal override void ReOpenMenu()
		{
			if (ControlsList != null)
			{
				ControlsList.ReOpenMenu();
			}
		}

		
		internal override void OpenMenu()
		{
			if (ControlsList != null)	ControlsList.ShowMenu();
		}

		internal override void CloseMenu()
		{
			if (ControlsList != null)	ControlsList.CloseMenu();
		}

		/// <summary>
		/// Returns true when the view's selected control lies in a related submenu tree. With
		/// FirstStep true it scans this control's siblings in the parent's LeftControls and
		/// recurses into sibling split buttons, item lists and galleries, skipping this control's
		/// own subtree. If this control itself is the selected one, the direct check returns true
		/// before that skip. With FirstStep false it starts from ControlsList and checks the list
		/// itself, its items, and then recurses.
		/// </summary>
		internal bool IsSelectedControlInChildMenus(bool FirstStep)
		{
			BstgControl bstgControl = null;

			if (FirstStep)
				bstgControl = this.Parent as BstgControl;
			else
				bstgControl = ControlsList;

			if (bstgControl != null)
			{
				// Only in the recursive step does the submenu container itself count as a hit; the
				// parent scanned in the first step is never compared.
				if (!FirstStep && bstgControl == ParentOfficeMenuView.SelectedControl)
					return true;

				foreach (BstgControl bstgControlItem in bstgControl.LeftControls)
				{
					if (bstgControlItem == ParentOfficeMenuView.SelectedControl)
						return true;



                    if (bstgControlItem is RibbonOfficeMenuSplitButton)
                    {
                        if (FirstStep && bstgControlItem == this)
                            continue;

                        if ((bstgControlItem as RibbonOfficeMenuSplitButton).IsSelectedControlInChildMenus(false))
                            return true;

                        continue;
                    }
					
                    if (bstgControlItem is RibbonOfficeMenuItems)
					{
						if (FirstStep && bstgControlItem == this)
							continue;

						if ((bstgControlItem as RibbonOfficeMenuItems).IsSelectedControlInChildMenus(false))
							return true;

						continue;
					}
                     
                    if (bstgControlItem is RibbonOfficeMenuGallery)
                    {
                        if (FirstStep && bstgControlItem == this)
                            continue;

                        if ((bstgControlItem as RibbonOfficeMenuGallery).IsSelectedControlInChildMenus(false))
                            return true;

                        continue;
                    }
				}
			}
			return false;
		}

		/// <summary>
		/// Auto-opens the submenu on hover only if one exists, it isn't already shown, and the
		/// selected control isn't inside a sibling's submenu tree, so hovering doesn't pull focus
		/// away from a submenu the user is working in.
		/// </summary>
		protected override void   OnMouseEnter(System.EventArgs e)
		{
			if (ControlsList != null && !ControlsList.IsMenuShown)
			{
				if (IsSelectedControlInChildMenus(true) == false)
				{
					OpenMenu();
				}
			}
			base.OnMouseEnter(e);
		}


		/// <summary>
		/// Bold unless the parent is a RibbonOfficeMenuItems whose ParentMenu is the
		/// RibbonOfficeMenuView, so a list placed directly in the view uses the regular font; with
		/// no parent the result is true.
		/// </summary>
		private bool isFontBold()
		{
			bool Result = true;
			if (this.Parent != null)
			{
				RibbonOfficeMenuItems menuItemsControl = this.Parent as RibbonOfficeMenuItems;
				if (menuItemsControl != null)
					if (menuItemsControl.ParentMenu != null)
						if (menuItemsControl.ParentMenu is RibbonOfficeMenuView)
							Result = false;
			}
			
			return Result;
		}


		/// <summary>
		/// Large when the parent list has ItemSize Large, when the parent list's ParentMenu is a
		/// Large RibbonOfficeMenuItems, or when that ParentMenu is the view itself. With no parent,
		/// or a parent of another type, the result is false.
		/// </summary>
		private bool isLargeSize()
		{
			bool Result = false;

			if (this.Parent != null)
			{
				RibbonOfficeMenuItems menuItemsControl = this.Parent as RibbonOfficeMenuItems;
				if (menuItemsControl != null)
				{
					if (menuItemsControl.ItemSize == ItemSizesEnum.Large)
						Result = true;
					else if (menuItemsControl.ParentMenu != null)
					{
						if (menuItemsControl.ParentMenu is RibbonOfficeMenuItems && (menuItemsControl.ParentMenu as RibbonOfficeMenuItems).ItemSize == ItemSizesEnum.Large)
							Result = true;
						if (menuItemsControl.ParentMenu is RibbonOfficeMenuView)
							Result = true;
					}
				}
			}
			return Result;
		}


		/// <summary>
		/// At a scale where the DPI helpers return their input, the height is 22 for small rows and
		/// 44 for large ones. A large row with non-empty HelperText and a bold font gets 44 + 8 =
		/// 52 to fit two text lines.
		/// </summary>
		private int GetHeightFromParent()
		{
            int ControlHeight = Convert.ToInt32(GetSizeFromDpi(22));

            if (isLargeSize())
			    ControlHeight = Convert.ToInt32(GetSizeFromDpi(44));

			if (isLargeSize() && HelperText != null && HelperText != "" && isFontBold() == true)
                ControlHeight += GetSizeFromDpiInt(8);

			return ControlHeight;
		}


		/// <summary>
		/// Width = max(caption width + CaptionLeftInterspace + ControlHeight + 5,
		/// GetSizeFromDpiInt(82)), then at least helper width + CaptionLeftInterspace +
		/// ControlHeight. For example, at unit scale a small row with a 60-pixel caption gives 60 +
		/// 35 + 22 + 5 = 122; with no parent, 0 + 35 + 22 + 5 = 62 gives way to 82. The Graphics
		/// object is only used for measuring.
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			//размер поверхности для рисования
			Graphics Graph = CreateGraphics();

			//высота одной строки меню
		    int ControlHeight = GetSizeFromDpiInt(22);
			
			SizeF CaptionSize = new SizeF();
			SizeF HelperTextSize = new SizeF(0, 0);

			if (this.Parent != null)
			{
				if (isLargeSize())
				{
				    // Large rows reserve 10 more pixels in the width sum; the real height still
				    // comes from GetHeightFromParent.
				    ControlHeight += 10;

                    // Large rows measure the caption in the bold font within one line height plus
                    // GetSizeFromDpiInt(5).
                    if (Caption != null)
                        CaptionSize = BstgService.GetStringSizeByHeight(Graph, Caption, ControlFontBold, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                    
                    // Helper text only widens the control when it will actually be drawn as a
                    // second line, that is, when the font is bold.
                    if (HelperText != null && isFontBold())
                        HelperTextSize = BstgService.GetStringSizeByHeight(Graph, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
				}
				else
				    CaptionSize = BstgService.GetStringSizeByHeight(Graph, Caption, ControlFont, OneLineHeight + 5, CurrFormat);
			}
			int ControlWidth  = Math.Max(Convert.ToInt32(CaptionSize.Width) + CaptionLeftInterspace + ControlHeight + 5, GetSizeFromDpiInt(82));
            ControlWidth = Math.Max(ControlWidth, Convert.ToInt32(HelperTextSize.Width) + CaptionLeftInterspace + ControlHeight);

			// MinimumSize must be set before SetControlSize, which reads it.
			this.MinimumSize = new Size(ControlWidth, GetHeightFromParent());
			Graph.Dispose();

			SetControlSize();
		}


		/// <summary>
		/// The width is the larger of this control's MinimumSize.Width and the parent's
		/// MinimumChildControlsWidth, so the parent can stretch this item to its shared child
		/// width; the height is always the minimum height.
		/// </summary>
		internal override void SetControlSize()
		{
			int ControlWidth = 0;
			if (this.Parent != null)
				ControlWidth = (this.Parent as BstgControl).MinimumChildControlsWidth;

			ControlWidth = Math.Max(this.MinimumSize.Width, ControlWidth);

			this.Size  = new Size(ControlWidth, this.MinimumSize.Height);
			
			this.Invalidate();

			// Passes the new geometry to an attached submenu.
			ReOpenMenu();
		}



		/// <summary>
		/// Delegates to the submenu; without one the answer is false.
		/// </summary>
		public bool IsIncludeParent(BstgControl IncludedParent)
		{
			if (ControlsList != null)
				return ControlsList.IsIncludeParent(IncludedParent);

			return false;
		}

		#region ON PAINT
		/// <summary>
		/// Draws in layers: white fill, hover background bitmaps, caption text or separator,
		/// checkbox or image, arrow, arrow separator, and then the base painting. Later layers
		/// cover earlier ones.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
            //SOLID brush, обшивка
			SolidBrush BackBrush = new SolidBrush(Color.White);

			e.Graphics.FillRectangle(BackBrush, this.DisplayRectangle);
            
			if (BackBrush != null)
				BackBrush.Dispose();


			SolidBrush MainBrush;
			
			string ThemeAddition;

			Stream MyStream = null;
			Rectangle MyRect;
			
			//Если выбрана мышь, то рисуем фон
            if (IsMouseOver == true || (ControlsList != null && ControlsList.IsMenuShown))
			{
				if (EnabledState == true)
				{
					if (isLargeSize())
					{
						//theme addition
						ThemeAddition = ".bmp";
						// The "-active" variants of the left, center and right bitmaps are used
						// only while the pointer is over the button part rather than the arrow
						// strip.
						if (IsMouseOverButton == true)
							ThemeAddition = "-active.bmp";

						// Width of the arrow strip; OnMouseMove uses the same 13 +
						// GetSizeFromDpiInt(9) to split the button area from the arrow area. At
						// unit scale the strip is 22 pixels wide.
						int RightPartLength = 13 + GetSizeFromDpiInt(9f);

						//Рисуем левую часть
						MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuSplitButton.left" + ThemeAddition);
						Bitmap newMyBitmap = new Bitmap(MyStream);
						Rectangle LeftPartRect = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, GetSizeFromDpiInt(newMyBitmap.Size.Width), this.DisplayRectangle.Height);
						e.Graphics.DrawImage(newMyBitmap, LeftPartRect);
						if (MyStream != null)
							MyStream.Dispose();
						newMyBitmap.Dispose();

						//Рисуем правую часть
						MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuSplitButton.right" + ThemeAddition);
						Bitmap newMyBitmap2 = new Bitmap(MyStream);
						// The right cap ends where the arrow strip begins, leaving RightPartLength
						// pixels to the edge.
						Rectangle RightPartRect = new Rectangle(this.DisplayRectangle.Right - GetSizeFromDpiInt(newMyBitmap2.Size.Width) - RightPartLength, this.DisplayRectangle.Top, GetSizeFromDpiInt(newMyBitmap2.Size.Width), this.DisplayRectangle.Height);
						e.Graphics.DrawImage(newMyBitmap2, RightPartRect);
						if (MyStream != null)
							MyStream.Dispose();
						newMyBitmap2.Dispose();

						//Рисуем середину
						MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuSplitButton.center" + ThemeAddition);
						Bitmap newMyBitmap3 = new Bitmap(MyStream);
						// The center width is what remains after the strip and both caps, so the
						// four pieces tile the row without gaps.
						Rectangle CenterRect = new Rectangle(LeftPartRect.Right, this.DisplayRectangle.Top, this.DisplayRectangle.Width - RightPartLength - LeftPartRect.Width - RightPartRect.Width, this.DisplayRectangle.Height);
						e.Graphics.DrawImage(newMyBitmap3, CenterRect);
						if (MyStream != null)
							MyStream.Dispose();
						newMyBitmap3.Dispose();

						//Рисыем полоску от края включения
						MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuSplitButton.right-button-active.bmp");
						Bitmap ColorBitmapLine = new Bitmap(MyStream);
						Rectangle LineRect = new Rectangle(RightPartRect.Right, this.DisplayRectangle.Top, RightPartLength, this.DisplayRectangle.Height);
						e.Graphics.DrawImage(ColorBitmapLine, LineRect);
						if (MyStream != null)
							MyStream.Dispose();
						ColorBitmapLine.Dispose();
					}
					else
					{
						//Theme addition
						ThemeAddition = "normal.bmp";
						if (isLargeSize())
							ThemeAddition = "large.bmp";

						//Рисуем левую часть
						MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.left-" + ThemeAddition);
						Bitmap newMyBitmap = new Bitmap(MyStream);
						Rectangle LeftPartRect = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, GetSizeFromDpiInt(newMyBitmap.Size.Width), this.DisplayRectangle.Height);
						e.Graphics.DrawImage(newMyBitmap, LeftPartRect);
						if (MyStream != null)
							MyStream.Dispose();
						newMyBitmap.Dispose();
						//Рисуем правую часть
						MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.right-" + ThemeAddition);
						Bitmap newMyBitmap2 = new Bitmap(MyStream);
						Rectangle RightPartRect = new Rectangle(this.DisplayRectangle.Right - GetSizeFromDpiInt(newMyBitmap2.Size.Width), this.DisplayRectangle.Top, GetSizeFromDpiInt(newMyBitmap2.Size.Width), this.DisplayRectangle.Height);
						e.Graphics.DrawImage(newMyBitmap2, RightPartRect);
						if (MyStream != null)
							MyStream.Dispose();
						newMyBitmap2.Dispose();
						//Рисуем середину
						MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.center-" + ThemeAddition);
						Bitmap newMyBitmap3 = new Bitmap(MyStream);
						Rectangle CenterRect = new Rectangle(LeftPartRect.Right, this.DisplayRectangle.Top, this.DisplayRectangle.Width - LeftPartRect.Width - RightPartRect.Width, this.DisplayRectangle.Height);
						e.Graphics.DrawImage(newMyBitmap3, CenterRect);
						if (MyStream != null)
							MyStream.Dispose();
						newMyBitmap3.Dispose();
					}
				}
			}

            //рисуем изображение в фиксированном месте контрола
			Rectangle ImageRectangle = new Rectangle();
			// Large rows draw a 32-pixel image with a 7-pixel left margin; small rows draw a
			// 16-pixel image with a 4-pixel margin.
			int ImageSize = 0;
			int LeftImageInterspace = 0;//отступ картинки от левой границы
			int RightTextInterspace = 0;//отступ текста от правой границы

			if (isLargeSize())
			{
				ImageSize = GetSizeFromDpiInt(32);
				LeftImageInterspace = 7;
				RightTextInterspace = 5;
			}
			else
			{
				ImageSize = GetSizeFromDpiInt(16);
				LeftImageInterspace = 4;
				RightTextInterspace = 2;
			}
            
			//сюда вписывается текст кнопки или горизонтальная граница
			int CaptionLeftInterspace2 = GetSizeFromDpiInt(CaptionLeftInterspace);
			// The default text box starts after the scaled caption offset and keeps a right margin
			// of twice LeftImageInterspace; at unit scale on a small row that is x = 35 and width
			// = Width - 35 - 8.
			Rectangle MyTextBounds = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspace2, this.DisplayRectangle.Y, this.DisplayRectangle.Width - CaptionLeftInterspace2 - (LeftImageInterspace * 2), GetHeightFromParent());

			//цвет текста бафы
			if (EnabledState == false)
				MainBrush = new SolidBrush(BstgService.NotEnabledColor);
			else
				MainBrush = new SolidBrush(Color.FromArgb(0, 21, 110));
			
			// The helper-text branch leaves CurrFormat at Near, so it is reset here before each
			// paint.
			CurrFormat.LineAlignment = StringAlignment.Center;
			
			// From here on ThemeAddition is the "normal" or "large" prefix for the checkbox
			// bitmaps below.
			ThemeAddition = "normal";
			if (isLargeSize())
			{
                ThemeAddition = "large";

                CaptionLeftInterspace2 += GetSizeFromDpiInt(10);
				
				// Two-line layout: the bold caption goes in a 10-pixel band starting 5 pixels
				// down, and the helper text is top-aligned 3 pixels below it.
				if (HelperText != null && HelperText != "" && isFontBold() == true)
				{
					MyTextBounds = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspace2, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - CaptionLeftInterspace2 - (LeftImageInterspace * 2), 10);
					e.Graphics.DrawString(Caption, ControlFontBold, MainBrush, MyTextBounds, CurrFormat);
					Rectangle HelperTextBounds = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspace2, this.DisplayRectangle.Y + MyTextBounds.Bottom + 3, this.DisplayRectangle.Width - CaptionLeftInterspace2 - (LeftImageInterspace * 2), this.Height - MyTextBounds.Height - 3);
					CurrFormat.LineAlignment = StringAlignment.Near;
					e.Graphics.DrawString(HelperText, ControlFont, MainBrush, HelperTextBounds, CurrFormat);
				}
				else
				{
					MyTextBounds = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspace2, this.DisplayRectangle.Y, this.DisplayRectangle.Width - CaptionLeftInterspace2 - (LeftImageInterspace * 2), GetHeightFromParent());
					if (this.isFontBold())
						e.Graphics.DrawString(Caption, ControlFontBold, MainBrush, MyTextBounds, CurrFormat);
					else
						e.Graphics.DrawString(Caption, ControlFont, MainBrush, MyTextBounds, CurrFormat);
				}
			}
			else
			{
				//рисуем элемент разделения
				if (IsMouseOver == false || EnabledState == false)
				{
                    bool DrawFlag = true;

                    if (ControlsList != null && ControlsList.IsMenuShown)
                        DrawFlag = false;

					if (DrawFlag)
					{
						Pen MyPen = new Pen(Color.FromArgb(197, 197, 197), 1);
						Point[] MyPoint = new Point[2];
						// The line sits GetSizeFromDpiInt(12) left of the text, and the light fill
						// covers everything to its left, where the image goes.
						MyPoint[0] = new Point(MyTextBounds.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y);
						MyPoint[1] = new Point(MyTextBounds.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom);
						e.Graphics.DrawLine(MyPen, MyPoint[0], MyPoint[1]);
					    if (MyPen != null)
					        MyPen.Dispose();

					    Rectangle MyRect2 = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, MyTextBounds.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Height);
					    SolidBrush MyBrush = new SolidBrush(Color.FromArgb(233, 238, 238));
					    e.Graphics.FillRectangle(MyBrush, MyRect2);
					    if (MyBrush != null)
					        MyBrush.Dispose();
					}
				}

				// Small rows always draw the caption in the regular font.
				e.Graphics.DrawString(Caption, ControlFont, MainBrush, MyTextBounds, CurrFormat);
			}

			if (MainBrush != null)
				MainBrush.Dispose();

			//если CheckBox, то ставим галочку если выбран пункт
			if (Checked == true && ToggleButton)
			{
				if (EnabledState == false)
					ThemeAddition += "-enabled";

				ThemeAddition += ".bmp";
				MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuCheckBox.box-" + ThemeAddition);

				//рисуем квадрат
				Bitmap CheckBitmap = new Bitmap(MyStream);
				CheckBitmap.MakeTransparent(Color.Magenta);
				ImageRectangle = new Rectangle(DisplayRectangle.Left + GetSizeFromDpiInt(RightTextInterspace), Convert.ToInt32((DisplayRectangle.Height - GetSizeFromDpiInt(CheckBitmap.Height)) / 2), GetSizeFromDpiInt(CheckBitmap.Width), GetSizeFromDpiInt(CheckBitmap.Height));
				e.Graphics.DrawImage(CheckBitmap, ImageRectangle);
				CheckBitmap.Dispose();
				//галочка

				if (image != null)
				{
					// A custom image is centered inside the box at ImageSize, in grayscale when
					// disabled; otherwise the stock checked bitmap is centered there.
					ImageRectangle = new Rectangle(ImageRectangle.Left + Convert.ToInt32((ImageRectangle.Width - ImageSize) / 2), ImageRectangle.Top + Convert.ToInt32((ImageRectangle.Height - ImageSize) / 2), ImageSize, ImageSize);
					if (EnabledState == true)
						e.Graphics.DrawImage(image, ImageRectangle);
					else
						e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), ImageRectangle);
				}
				else
				{
					MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuCheckBox.checked-" + ThemeAddition);
					Bitmap CheckBitmap2 = new Bitmap(MyStream);
					CheckBitmap2.MakeTransparent(Color.Magenta);
					Rectangle ImageRectangle2 = new Rectangle(ImageRectangle.Left + Convert.ToInt32((ImageRectangle.Width - GetSizeFromDpiInt(CheckBitmap2.Width)) / 2), ImageRectangle.Top + Convert.ToInt32((ImageRectangle.Height - GetSizeFromDpiInt(CheckBitmap2.Height)) / 2), GetSizeFromDpiInt(CheckBitmap2.Width), GetSizeFromDpiInt(CheckBitmap2.Height));
					e.Graphics.DrawImage(CheckBitmap2, ImageRectangle2);
					CheckBitmap2.Dispose();
				}
			}
			else if (image != null)
			{
				//Рисуем рамку для картинки
				ImageRectangle = new Rectangle(this.DisplayRectangle.X + LeftImageInterspace, (this.DisplayRectangle.Height - ImageSize) / 2, ImageSize, ImageSize);

				if (EnabledState == true)
					e.Graphics.DrawImage(image, ImageRectangle);
				else
					e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), ImageRectangle);
			}

			//Рисуем стрелку
			MyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.arrow.bmp");
			Bitmap ArrowBitmap = new Bitmap(MyStream);
			ArrowBitmap.MakeTransparent(Color.Magenta);
			MyRect = new Rectangle(this.DisplayRectangle.Right - 13, Convert.ToInt32((DisplayRectangle.Height - ArrowBitmap.Height) / 2), ArrowBitmap.Width, ArrowBitmap.Height);
			e.Graphics.DrawImage(ArrowBitmap, MyRect);
			ArrowBitmap.Dispose();

			//рисуем полоску разделения у стрелки
			if (isLargeSize() == false)
			{
                // Read as (not hovered and no submenu shown) or disabled: the idle state gets a
                // gray line inset 4 pixels top and bottom.
                if (IsMouseOver == false && (ControlsList == null || !ControlsList.IsMenuShown) || EnabledState == false)
				{
					if (isLargeSize() == false)
					{
						Pen MyPen = new Pen(Color.FromArgb(127, 137, 148), 1);
						Point[] MyPoint2 = new Point[2];
						MyPoint2[0] = new Point(MyRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Y + 4);
						MyPoint2[1] = new Point(MyRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Bottom - 4);
						e.Graphics.DrawLine(MyPen, MyPoint2[0], MyPoint2[1]);
						if (MyPen != null)
							MyPen.Dispose();
					}
				}
				else//если выбрано да, то поменяем цвет полоски
				{
					// Active state: a colored line GetSizeFromDpiInt(9) left of the arrow with a
					// white line on each side, each inset by 1 pixel.
					Pen MyPen = new Pen(Color.FromArgb(243, 207, 84), 1);
					Point[] MyPoint2 = new Point[2];
					MyPoint2[0] = new Point(MyRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Y + 1);
					MyPoint2[1] = new Point(MyRect.Left - GetSizeFromDpiInt(9), this.DisplayRectangle.Bottom - 1);
					e.Graphics.DrawLine(MyPen, MyPoint2[0], MyPoint2[1]);

					MyPen = new Pen(Color.White, 1);
					MyPoint2 = new Point[2];
					MyPoint2[0] = new Point(MyRect.Left - GetSizeFromDpiInt(9) - 1, this.DisplayRectangle.Y + 1);
					MyPoint2[1] = new Point(MyRect.Left - GetSizeFromDpiInt(9) - 1, this.DisplayRectangle.Bottom - 1);
					e.Graphics.DrawLine(MyPen, MyPoint2[0], MyPoint2[1]);

					MyPen = new Pen(Color.White, 1);
					MyPoint2 = new Point[2];
					MyPoint2[0] = new Point(MyRect.Left - GetSizeFromDpiInt(9) + 1, this.DisplayRectangle.Y + 1);
					MyPoint2[1] = new Point(MyRect.Left - GetSizeFromDpiInt(9) + 1, this.DisplayRectangle.Bottom - 1);
					e.Graphics.DrawLine(MyPen, MyPoint2[0], MyPoint2[1]);
					
					if (MyPen != null)
						MyPen.Dispose();
				}
			}
			
			// The base painting runs after all of the custom drawing.
			base.OnPaint( e );
		}
		#endregion


		#region Mouse events
		/// <summary>
		/// The button area is the full width minus 13 + GetSizeFromDpiInt(9). At unit scale and a
		/// width of 200, points with x below 178 count as over the button. The flag only changes
		/// while the control is enabled.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (EnabledState == true)
			{
				Rectangle MouseRect = new Rectangle();

				MouseRect = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 13 - GetSizeFromDpiInt(9), this.DisplayRectangle.Height);
				if (MouseRect.Contains(e.Location))
				{
					this.IsMouseOverButton = true;
				}
				else
				{
					this.IsMouseOverButton = false;
				}
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Leaving clears the button-hover flag, so the next paint uses the non-active bitmaps;
		/// when disabled, the flag is left as it is.
		/// </summary>
		protected override void   OnMouseLeave(System.EventArgs e)
		{
			if (EnabledState == true)
				IsMouseOverButton = false;

			base.OnMouseLeave(e);
		}
		#endregion


		/// <summary>
		/// Creates a RibbonOfficeMenuItems for this control's view, passing this control, and
		/// stores it as ControlsList so that hover, open, close and resize act on it; the new list
		/// is returned to the caller.
		/// </summary>
		public BstgControl AddRibbonMenu(string newCaption)
		{
			RibbonOfficeMenuItems NewItem = new RibbonOfficeMenuItems(this.ParentOfficeMenuView, this);
			this.ControlsList = NewItem;
			return NewItem;
		}
	}
	#endregion
}
