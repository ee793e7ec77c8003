/*
 * Static helpers for a visual designer built from Bstg and Ribbon controls. They cover image
 * effects (grayscale, replacing alpha, scaling), layout edges taken from a control's visible
 * children, text measuring and fitting for captions, and walks up a control's owner chain to find
 * the nearest ancestor of given exact types. Several switches map between BstgControlsTypes,
 * type-name strings, "Add..." method names, runtime Types and constructor argument arrays chosen
 * by the parent view's kind. The only shared state is the static NotEnabledColor field; every
 * method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Stateless helper class; ComVisible(false) keeps it out of COM type exposure.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	class BstgService
	{
		/// <summary>
		/// Returns a new image and leaves the input untouched. Each output channel becomes 0.299R +
		/// 0.587G + 0.114B, the well-known luma weights, and alpha passes through unchanged. For
		/// example, pure red (255,0,0) becomes about (76,76,76).
		/// </summary>
		internal static Image ConvertToGrayscale(Image image)
		{
			// The output keeps the source's size and pixel format, so the drawing below maps
			// pixels one to one without scaling.
			Image bm = new Bitmap(image.Width, image.Height, image.PixelFormat);
			ImageAttributes attributes = new ImageAttributes();

			// Create the grayscale ColorMatrix
			ColorMatrix colorMatrix = new ColorMatrix(new float[][]{
			new float[] {.299F, .299F, .299F, 0, 0},
			new float[] {.587F, .587F, .587F, 0, 0},
			new float[] {.114F, .114F, .114F, 0, 0},
			new float[] {0, 0, 0, 1, 0},
			new float[] {0, 0, 0, 0, 1}});

			// The matrix takes effect only through these attributes, which are passed to
			// DrawImage.
			attributes.SetColorMatrix(colorMatrix);

			// Drawing through the attributes applies the matrix to every pixel copied from the
			// source rectangle.
			using (Graphics g = Graphics.FromImage(bm))
				g.DrawImage(image, new Rectangle(0, 0, bm.Width, bm.Height), 0, 0, bm.Width, bm.Height, GraphicsUnit.Pixel, attributes);

			return bm;
		}

		/// <summary>
		/// Changes the given bitmap in place and returns the same instance. Each pixel's alpha is
		/// replaced, not multiplied, so a fully transparent pixel becomes visible at the given
		/// alpha. With alpha 128, a pixel (255,10,20,30) becomes (128,10,20,30). Color.FromArgb
		/// throws for alpha outside 0..255. GetPixel and SetPixel are called once per pixel, so the
		/// cost grows with width times height.
		/// </summary>
		internal static Bitmap AlphaImage(Bitmap image, int alpha)
		{
			int Y = image.Height;
			int X = image.Width;
			for (int x = 0; x < X; x++)
				for (int y = 0; y < Y; y++)
				{
					Color C = image.GetPixel(x, y);
					image.SetPixel(x, y, Color.FromArgb(alpha, C.R, C.G, C.B));
				}
			return image;
		}

		/// <summary>
		/// Returns a new 24bpp RGB bitmap scaled by Percent/100, with the result truncated to whole
		/// pixels. A 150x75 image at 50 percent gives 75x37, because 37.5 is cut to 37. If a
		/// dimension truncates to 0, the Bitmap constructor throws. The output format has no alpha
		/// channel, so transparency is not kept.
		/// </summary>
		internal static Bitmap ScaleByPercent(Bitmap img, int Percent)
		{
			float nPercent = ((float)Percent / 100);

			int sourceWidth = img.Width;
			int sourceHeight = img.Height;
			int sourceX = 0;
			int sourceY = 0;
			int destX = 0;
			int destY = 0;

			int destWidth = (int)(sourceWidth * nPercent);
			int destHeight = (int)(sourceHeight * nPercent);

			Bitmap bmPhoto = new Bitmap(destWidth, destHeight,
									  PixelFormat.Format24bppRgb);
			// Copying the source resolution keeps DPI-dependent drawing of the result at the same
			// physical size as the source.
			bmPhoto.SetResolution(img.HorizontalResolution,
									img.VerticalResolution);

			Graphics grPhoto = Graphics.FromImage(bmPhoto);
			// Bicubic interpolation is set before DrawImage because the mode applies only to
			// drawing done after it.
			grPhoto.InterpolationMode =
					System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

			// Mapping the whole source rectangle onto the smaller or larger destination rectangle
			// is what performs the scaling.
			grPhoto.DrawImage(img,
				new Rectangle(destX, destY, destWidth, destHeight),
				new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
				GraphicsUnit.Pixel);

			grPhoto.Dispose();
			return bmPhoto;
		}

		/// <summary>
		/// True as soon as any entry contains the substring "BstgDesigner", case-sensitively; an
		/// empty array gives false.
		/// </summary>
		internal static bool IsBstgDataType(string[] types)
		{
			foreach (string s in types)
			{
				if (s.Contains("BstgDesigner"))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Str must already carry the "BstgDesigner." prefix, because the prefix is added only to
		/// the array entries before the exact, case-sensitive comparison. For example, an entry
		/// "BstgTab" matches a Str of "BstgDesigner.BstgTab". Only Str and each entry are trimmed,
		/// not the joined string.
		/// </summary>
		private static bool IsInArray(string Str, string[] Arr)
		{
			foreach (string s in Arr)
			{
				if (("BstgDesigner." + s.Trim()) == Str.Trim())
					return true;
			}
			return false;
		}

		/// <summary>
		/// Finds the lowest bottom edge among the visible direct children, plus a 3-pixel gap. With
		/// no OnlyTypes, every visible child counts. Otherwise only children whose class name
		/// appears in OnlyTypes count, for example "BstgTab". When no child qualifies, the result
		/// is 3. Example: one child has bottom 40, and a BstgTab has bottom 90 in a view scrolled
		/// by 20. The tab counts as 70, so the result is 73.
		/// </summary>
		internal static int GetLatestBottomPosition(BstgControl MainControl, params string[] OnlyTypes)
		{
			int MaxY = 0;
			foreach (System.Windows.Forms.Control c in MainControl.Controls)
				if (c.Visible)
				{
					// The class name is prefixed here because IsInArray compares against
					// "BstgDesigner." plus each entry.
					if (OnlyTypes.Length == 0 || IsInArray("BstgDesigner." + c.GetType().Name, OnlyTypes))
					{
						int Yt = c.Bottom;
						// Only tabs and fast command buttons are adjusted for scrolling. For them,
						// the parent view's vertical scroll offset is subtracted whenever its
						// scroll bar is visible.
						if ((c is BstgTab) || (c is BstgFastCommandButton))
							if ((c as BstgControl).ParentBstgView.VerticalScroll.Visible)
							{
								Yt = c.Bottom - (c as BstgControl).ParentBstgView.VerticalScroll.Value;
							}
						if (Yt > MaxY)
							MaxY = Yt;
					}
				}
			return MaxY + 3;
		}

		/// <summary>
		/// Works like GetLatestBottomPosition for the right edge, but with no type filter and no
		/// scroll correction. It returns the rightmost visible child edge plus 3, or 3 when there
		/// is none.
		/// </summary>
		internal static int GetLatestRightPosition(BstgControl MainControl)
		{
			int MaxX = 0;
			foreach (System.Windows.Forms.Control c in MainControl.Controls)
				if (c.Visible)
					if (c.Right > MaxX)
						MaxX = c.Right;
			return MaxX + 3;
		}

		#region size
		/// <summary>
		/// Returns the width of the widest space-separated word plus 1, or 0 for null. Widths are
		/// rounded with Convert.ToInt32, which rounds halves to even. Example: words 31.4 and 47.6
		/// wide give Max 48, so the result is 49. Consecutive spaces produce empty pieces, which
		/// are measured too.
		/// </summary>
		internal static int GetMaxWordLength(string CurrString, Graphics g, Font CurrFont)
		{
			if (CurrString == null)
				return 0;
			int Max = 0;
			string[] Arr = CurrString.Split(new char[] { ' ' });
			foreach (string s in Arr)
			{
				SizeF S1 = g.MeasureString(s, CurrFont);
				if (S1.Width > Max)
					Max = System.Convert.ToInt32(S1.Width);
			}
			return Max + 1;
		}

		/// <summary>
		/// Returns Str unchanged when it is strictly narrower than the rectangle. Otherwise it
		/// grows a prefix one character at a time with "..." appended, and keeps the longest one
		/// that still fits. Example: in a 50-wide caption, "Prop..." at 45 fits and "Prope..." at
		/// 52 does not, so "Prop..." is returned. If even one character plus "..." is too wide, the
		/// result is "". Each step measures again, so the cost grows with length.
		/// </summary>
		internal static string GetClippedString(string Str, Font ControlFont, Rectangle CaptionRectangle, Graphics g)
		{
			string Str1 = "";
			SizeF S = g.MeasureString(Str, ControlFont);

			if (S.Width < CaptionRectangle.Width)
				return Str;

			string Str2 = "";
			for (int i = 1; i <= Str.Length; i++)
			{
				Str2 = (Str.Substring(0, i)) + "...";
				S = g.MeasureString(Str2, ControlFont);
				if (S.Width > CaptionRectangle.Width)
					break;
				Str1 = Str2;
			}
			return Str1;
		}

		/// <summary>
		/// Finds the narrowest width at which Str wraps into fewer lines than it reaches in a very
		/// narrow box of CaptionHeight. This gives a caption that fills the height without
		/// exceeding it. The caller's StringFormat is changed to word trimming, and that change
		/// stays after the call.
		/// </summary>
		internal static SizeF GetStringSizeByHeight(Graphics g, string Str, Font ControlFont, int CaptionHeight, StringFormat CurrFormat)
		{
			if (Str == null)
				return SizeF.Empty;
			
			CurrFormat.Trimming = StringTrimming.Word;
			
			// The 5-wide layout box forces a break at nearly every word, and the height is bounded
			// by CaptionHeight. S.Height therefore approximates the tallest stack of lines that
			// fits.
			SizeF S = g.MeasureString(Str, ControlFont, new SizeF(5,CaptionHeight), CurrFormat);
			// Rounds the measured height to a whole number of font-size units. Example: height 39
			// with size 8.25 gives round(4.73)=5 times round(8.25)=8, so 40. That is not below 39,
			// so no increment follows.
			int MaxAllowedHeight = System.Convert.ToInt32(S.Height / ControlFont.Size) * System.Convert.ToInt32(ControlFont.Size);
			if (MaxAllowedHeight < S.Height)
				MaxAllowedHeight++;
			// A zero height means nothing fits, and the empty measurement is returned before any
			// width search.
			if (S.Height == 0)
				return S;

			string[] Arr = Str.Split((' '));
			int Max = 0;
			// The starting width is the widest word plus 1. A narrower width would have to break
			// inside a word.
			for (int i = 0; i < Arr.Length; i++)
			{
				SizeF S1;
				S1 = g.MeasureString(Arr[i], ControlFont);
				if (S1.Width > Max)
					Max = System.Convert.ToInt32(S1.Width) + 1;
			}

			// Widens one pixel at a time until the wrapped height drops below MaxAllowedHeight.
			// The loop ends only when some width reaches that, so the result is the first width
			// that does.
			do
			{
				S = g.MeasureString(Str, ControlFont, Max);
				if (S.Height < MaxAllowedHeight)
					break;
				Max++;
			} while (true);

			return S;
		}

		/// <summary>
		/// Same search as GetStringSizeByHeight, and it also changes the caller's StringFormat
		/// trimming. It then reserves room for an arrow when the widest word is the last word of
		/// the string.
		/// </summary>
		internal static SizeF GetStringSizeByHeightWithArrow(Graphics g, string Str, Font ControlFont, int CaptionHeight, StringFormat CurrFormat, int ArrowWidth)
		{
			if (Str == null)
				return SizeF.Empty;

			CurrFormat.Trimming = StringTrimming.Word;

			SizeF S = g.MeasureString(Str, ControlFont, new SizeF(5, CaptionHeight), CurrFormat);
			int MaxAllowedHeight = System.Convert.ToInt32(S.Height / ControlFont.Size) * System.Convert.ToInt32(ControlFont.Size);
			if (MaxAllowedHeight < S.Height)
				MaxAllowedHeight++;
			if (S.Height == 0)
				return S;

			string[] Arr = Str.Split((' '));
			int Max = 0;
			int Pos = 0;
			int Column = 0;
			// Column records the position of the word that last reached the running Max, so on
			// ties a later word wins. Max already holds the previous widest plus 1 when the
			// comparison is made.
			for (int i = 0; i < Arr.Length; i++)
			{
				SizeF S1;
				S1 = g.MeasureString(Arr[i], ControlFont);
				if (S1.Width >= Max)
					Column = Pos;
				if (S1.Width > Max)
					Max = System.Convert.ToInt32(S1.Width) + 1;

				Pos++;
			}

			do
			{
				S = g.MeasureString(Str, ControlFont, Max);
				if (S.Height < MaxAllowedHeight)
					break;
				Max++;
			} while (true);

			// The arrow width is added only when the widest word is the last one and there are at
			// least two words. For "Paste Special", with "Special" widest, the width grows by
			// ArrowWidth, while a single word never does.
			if ((Column == Arr.Length - 1) && (Arr.Length > 1))
				S = new SizeF(S.Width + ArrowWidth, S.Height);

			return S;
		}
		#endregion

		#region parent
		/// <summary>
		/// Matches exact runtime types only, so subclasses of a listed type do not match.
		/// </summary>
		private static bool IsParentInList(BstgControl CurrentParent, List<Type> list)
		{
			foreach (Type T in list)
				if (CurrentParent.GetType() == T)
					return true;
			return false;
		}

		/// <summary>
		/// Checks the control itself and then each WinForms Parent. The walk stops at the first
		/// parent that is not a BstgControl.
		/// </summary>
		internal static bool IsIncludeParentType(BstgControl bstgControl, List<Type> list)
		{
			for (BstgControl bstgControlTemp = bstgControl; bstgControlTemp != null; bstgControlTemp = bstgControlTemp.Parent as BstgControl)
			{
				if (IsParentInList(bstgControlTemp, list))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Starts at the control itself, and a RibbonTabFlyoutAnchor whose IsPopup() is true is
		/// passed over even if its type is listed. To move upward, it follows the logical owner
		/// link (ParentMenu or ParentBstgGroup) of the menu and group container types checked
		/// below, because those can sit under a different WinForms parent. All other controls use
		/// Parent. Returns null when the chain ends with no match.
		/// </summary>
		internal static BstgControl GetFirstIncludeParentType(BstgControl bstgControl, List<Type> list)
		{
			for (BstgControl bstgControlTemp = bstgControl; bstgControlTemp != null; )
			{
				if (IsParentInList(bstgControlTemp, list))
				{
					if (!(bstgControlTemp is RibbonTabFlyoutAnchor) || !(bstgControlTemp as RibbonTabFlyoutAnchor).IsPopup())
						return bstgControlTemp;
				}

				if (bstgControlTemp is BstgPrimaryMenuItems)
					bstgControlTemp = (bstgControlTemp as BstgPrimaryMenuItems).ParentMenu;
				else if (bstgControlTemp is BstgItemsContainer)
					bstgControlTemp = (bstgControlTemp as BstgItemsContainer).ParentMenu;
				else if (bstgControlTemp is BstgGroupBottomItems)
					bstgControlTemp = (bstgControlTemp as BstgGroupBottomItems).ParentBstgGroup;
				else if (bstgControlTemp is BstgGroupTopItems)
					bstgControlTemp = (bstgControlTemp as BstgGroupTopItems).ParentBstgGroup;
				else if (bstgControlTemp is BstgGroupPrimaryItem)
					bstgControlTemp = (bstgControlTemp as BstgGroupPrimaryItem).ParentBstgGroup;
				else if (bstgControlTemp is RibbonTabMenuItems)
					bstgControlTemp = (bstgControlTemp as RibbonTabMenuItems).ParentMenu;
				else
					bstgControlTemp = bstgControlTemp.Parent as BstgControl;
			}
			return null;
		}

		/// <summary>
		/// Unlike GetFirstIncludeParentType, the control itself is never tested. A walk happens
		/// only when a BstgPrimaryMenuItems sits directly in a BstgView, or a RibbonTabMenuItems
		/// sits directly in a RibbonTabView. In those cases it starts at the owning menu; every
		/// other case returns null.
		/// </summary>
		internal static BstgControl GetFirstIncludeParentTypeNotThis(BstgControl bstgControl, List<Type> list)
		{

			BstgControl bstgControlTemp = null;
			if (bstgControl.Parent != null)
			{
				if (bstgControl.Parent is BstgView)
				{
					if (bstgControl is BstgPrimaryMenuItems)
						bstgControlTemp = (bstgControl as BstgPrimaryMenuItems).ParentMenu;
				}
				else if ((bstgControl.Parent is RibbonTabView) && (bstgControl is RibbonTabMenuItems))
				{
					bstgControlTemp = (bstgControl as RibbonTabMenuItems).ParentMenu;
				}
			}

			// After the first jump to the owning menu, only WinForms Parent links are followed,
			// with no flyout popup check.
			while (bstgControlTemp != null)
			{
				if (IsParentInList(bstgControlTemp, list))
					return bstgControlTemp;
				bstgControlTemp = bstgControlTemp.Parent as BstgControl;
			}
			return null;
		}

		/// <summary>
		/// Finds the nearest first- or second-column ancestor, or the control itself, using the
		/// owner-aware walk of GetFirstIncludeParentType.
		/// </summary>
		internal static BstgControl GetFirstIncludeColumn(BstgControl bstgControl)
		{
			List<Type> LT = new List<Type>();
			LT.Add(typeof(BstgFirstColumn));
			LT.Add(typeof(BstgSecondColumn));

			return GetFirstIncludeParentType(bstgControl, LT);
		}

		/// <summary>
		/// Returns the control one step below the first matching ancestor on the Parent chain. For
		/// a chain A to B to C where only C matches, it returns B. If the control itself matches,
		/// it returns the control; with no match, it returns null.
		/// </summary>
		internal static BstgControl GetPreviousControlIncludeParentType(BstgControl bstgControl, List<Type> list)
		{
			BstgControl BF = bstgControl;
			BstgControl CurBF = BF;
			for (; BF != null; BF = BF.Parent as BstgControl)
			{
				if (IsParentInList(BF, list))
					return CurBF;
				CurBF = BF;
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Maps a control kind to an "Add..." name; kinds with no case, such as the RibbonTab
		/// kinds, give "". Some kinds share a name: RadioGroupItem and Item both give
		/// "AddBstgItem". CommandBarControl gives the advanced-control name, and CommandBarDropDown
		/// gives the combo box name.
		/// </summary>
		internal static string GetAddStringFromEnum(BstgControlsTypes controlType)
		{
			switch (controlType)
			{
				case BstgControlsTypes.CheckBox:
					return "AddBstgCheckBox";
				case BstgControlsTypes.ComboBox:
					return "AddBstgComboBox";
				case BstgControlsTypes.DropDown:
					return "AddBstgDropDown";
				case BstgControlsTypes.EditBox:
					return "AddBstgEditBox";
				case BstgControlsTypes.FastCommandButton:
					return "AddBstgFastCommandButton";
				case BstgControlsTypes.Group:
					return "AddBstgGroup";
				case BstgControlsTypes.GroupBox:
					return "AddBstgGroupBox";
				case BstgControlsTypes.GroupButton:
					return "AddBstgGroupButton";
				case BstgControlsTypes.Hyperlink:
					return "AddBstgHyperlink";
				case BstgControlsTypes.ImageControl:
					return "AddBstgImageControl";
				case BstgControlsTypes.LabelControl:
					return "AddBstgLabelControl";
				case BstgControlsTypes.LayoutContainer:
					return "AddBstgLayoutContainer";
				case BstgControlsTypes.MenuButton:
					return "AddBstgMenuButton";
				case BstgControlsTypes.MenuCheckBox:
					return "AddBstgMenuCheckBox";
				case BstgControlsTypes.MenuToggleButon:
					return "AddBstgMenuToggleButton";
				case BstgControlsTypes.MenuGroup:
					return "AddBstgMenuGroup";
				case BstgControlsTypes.PrimaryMenu:
					return "AddBstgPrimaryMenu";
				case BstgControlsTypes.RadioGroup:
					return "AddBstgRadioGroup";
				case BstgControlsTypes.RadioGroupItem:
					return "AddBstgItem";
				case BstgControlsTypes.Item:
					return "AddBstgItem";
				case BstgControlsTypes.RegularButton:
					return "AddBstgRegularButton";
				case BstgControlsTypes.SubMenu:
					return "AddBstgSubMenu";
				case BstgControlsTypes.Tab:
					return "AddBstgTab";
				case BstgControlsTypes.TaskFormGroup:
					return "AddBstgTaskFormGroup";
				case BstgControlsTypes.TaskFormGroupCategory:
					return "AddBstgTaskFormGroupCategory";
				case BstgControlsTypes.TaskFormGroupTask:
					return "AddBstgTaskFormGroupTask";
				case BstgControlsTypes.TaskGroup:
					return "AddBstgTaskGroup";
				case BstgControlsTypes.TaskGroupCategory:
					return "AddBstgTaskGroupCategory";
				case BstgControlsTypes.TaskGroupTask:
					return "AddBstgTaskGroupTask";
				case BstgControlsTypes.RibbonMenuButton:
					return "AddRibbonMenuButton";
				case BstgControlsTypes.RibbonMenuSeparator:
					return "AddRibbonMenuSeparator";
				case BstgControlsTypes.RibbonMenuCheckBox:
					return "AddRibbonMenuCheckBox";
				case BstgControlsTypes.RibbonMenuSplitButton:
					return "AddRibbonMenuSplitButton";
				case BstgControlsTypes.RibbonMenu:
					return "AddRibbonMenu";
				case BstgControlsTypes.RibbonGallery:
					return "AddRibbonGallery";
				case BstgControlsTypes.RibbonQATButton:
					return "AddRibbonQATButton";
				case BstgControlsTypes.RibbonQATSeparator:
					return "AddRibbonQATSeparator";
				case BstgControlsTypes.RibbonOfficeMenuButton:
					return "AddRibbonOfficeMenuButton";
				case BstgControlsTypes.RibbonOfficeMenuSeparator:
					return "AddRibbonOfficeMenuSeparator";
				case BstgControlsTypes.RibbonOfficeMenuCheckBox:
					return "AddRibbonOfficeMenuCheckBox";
				// The Office menu split button, menu and gallery kinds return the same names as
				// their RibbonMenu counterparts.
				case BstgControlsTypes.RibbonOfficeMenuSplitButton:
					return "AddRibbonMenuSplitButton";
				case BstgControlsTypes.RibbonOfficeMenu:
					return "AddRibbonMenu";
				case BstgControlsTypes.RibbonOfficeMenuGallery:
					return "AddRibbonGallery";
				case BstgControlsTypes.CommandBarButton:
					return "AddCommandBarButton";
                case BstgControlsTypes.CommandBarControl:
                    return "AddCommandBarAdvancedControl";
				case BstgControlsTypes.CommandBarAdvancedControl:
					return "AddCommandBarAdvancedControl";
				case BstgControlsTypes.CommandBarEditBox:
					return "AddCommandBarEditBox";
				case BstgControlsTypes.CommandBarComboBox:
					return "AddCommandBarComboBox";
				case BstgControlsTypes.CommandBarDropDown:
					return "AddCommandBarComboBox";
				case BstgControlsTypes.CommandBarPopup:
					return "AddCommandBarPopup";
				default:
					return "";
			}
		}

		/// <summary>
		/// Checks one level in each direction. It is true if a submenu of DraggedControl lists
		/// bstgControl directly, or if a submenu of bstgControl owns the list that DraggedControl
		/// currently sits in. Submenus with a null ControlsList are skipped.
		/// </summary>
		internal static bool IsIncludeSubMenu(BstgControl DraggedControl, BstgControl bstgControl)
		{
			foreach (BstgControl BT in DraggedControl.LeftControls)
				if ((BT is BstgSubMenu) && (BT as BstgSubMenu).ControlsList != null)
					if ((BT as BstgSubMenu).ControlsList.LeftControls.Contains(bstgControl))
						return true;

			foreach (BstgControl BT in bstgControl.LeftControls)
				if ((BT is BstgSubMenu) && (BT as BstgSubMenu).ControlsList != null)
					if (((BT as BstgSubMenu).ControlsList) == (DraggedControl.Parent))
						return true;
			return false;
		}

		/// <summary>
		/// Returns the runtime class for a control kind, or null for Unknown and any kind without a
		/// case. Some kinds share a class: CommandBarControl with CommandBarAdvancedControl,
		/// CommandBarDropDown with CommandBarComboBox, and RibbonTabGroupSeparator with
		/// RibbonTabGroupSection. RibbonMenu maps to RibbonMenuItems.
		/// </summary>
		internal static Type GetTypeFromControlType(BstgControlsTypes controlType)
		{
			switch (controlType)
			{
				case BstgControlsTypes.CheckBox:
					return typeof(BstgCheckBox);
				case BstgControlsTypes.ComboBox:
					return typeof(BstgComboBox);
				case BstgControlsTypes.DropDown:
					return typeof(BstgDropDown);
				case BstgControlsTypes.EditBox:
					return typeof(BstgEditBox);
				case BstgControlsTypes.FastCommandButton:
					return typeof(BstgFastCommandButton);
				case BstgControlsTypes.Group:
					return typeof(BstgGroup);
				case BstgControlsTypes.GroupBox:
					return typeof(BstgGroupBox);
				case BstgControlsTypes.GroupButton:
					return typeof(BstgGroupButton);
				case BstgControlsTypes.Hyperlink:
					return typeof(BstgHyperlink);
				case BstgControlsTypes.ImageControl:
					return typeof(BstgImageControl);
				case BstgControlsTypes.LabelControl:
					return typeof(BstgLabelControl);
				case BstgControlsTypes.LayoutContainer:
					return typeof(BstgLayoutContainer);
				case BstgControlsTypes.MenuButton:
					return typeof(BstgMenuButton);
				case BstgControlsTypes.MenuCheckBox:
					return typeof(BstgMenuCheckBox);
				case BstgControlsTypes.MenuToggleButon:
					return typeof(BstgMenuToggleButton);
				case BstgControlsTypes.MenuGroup:
					return typeof(BstgMenuGroup);
				case BstgControlsTypes.PrimaryMenu:
					return typeof(BstgPrimaryMenu);
				case BstgControlsTypes.RadioGroup:
					return typeof(BstgRadioGroup);
				case BstgControlsTypes.RadioGroupItem:
					return typeof(BstgRadioGroupItem);
				case BstgControlsTypes.Item:
					return typeof(BstgItem);
				case BstgControlsTypes.RegularButton:
					return typeof(BstgRegularButton);
				case BstgControlsTypes.SubMenu:
					return typeof(BstgSubMenu);
				case BstgControlsTypes.Tab:
					return typeof(BstgTab);
				case BstgControlsTypes.TaskFormGroup:
					return typeof(BstgTaskFormGroup);
				case BstgControlsTypes.TaskFormGroupCategory:
					return typeof(BstgTaskFormGroupCategory);
				case BstgControlsTypes.TaskFormGroupTask:
					return typeof(BstgTaskFormGroupTask);
				case BstgControlsTypes.TaskGroup:
					return typeof(BstgTaskGroup);
				case BstgControlsTypes.TaskGroupCategory:
					return typeof(BstgTaskGroupCategory);
				case BstgControlsTypes.TaskGroupTask:
					return typeof(BstgTaskGroupTask);
				case BstgControlsTypes.RibbonMenuButton:
					return typeof(RibbonMenuButton);
				case BstgControlsTypes.RibbonMenuSeparator:
					return typeof(RibbonMenuSeparator);
				case BstgControlsTypes.RibbonMenuCheckBox:
					return typeof(RibbonMenuCheckBox);
				case BstgControlsTypes.RibbonMenuSplitButton:
					return typeof(RibbonMenuSplitButton);
				case BstgControlsTypes.RibbonMenu:
					return typeof(RibbonMenuItems);
				case BstgControlsTypes.RibbonGallery:
					return typeof(RibbonMenuGallery);
				case BstgControlsTypes.RibbonQATButton:
					return typeof(RibbonQATButton);
				case BstgControlsTypes.RibbonQATSeparator:
					return typeof(RibbonQATSeparator);
				case BstgControlsTypes.RibbonOfficeMenuButton:
					return typeof(RibbonOfficeMenuButton);
				case BstgControlsTypes.RibbonOfficeMenuSeparator:
					return typeof(RibbonOfficeMenuSeparator);
				case BstgControlsTypes.RibbonOfficeMenuCheckBox:
					return typeof(RibbonOfficeMenuCheckBox);
				case BstgControlsTypes.RibbonOfficeMenuSplitButton:
					return typeof(RibbonOfficeMenuSplitButton);
				case BstgControlsTypes.RibbonOfficeMenu:
					return typeof(RibbonOfficeMenuItems);
				case BstgControlsTypes.RibbonOfficeMenuGallery:
					return typeof(RibbonOfficeMenuGallery);
				case BstgControlsTypes.CommandBarButton:
					return typeof(CommandBarButton);
                case BstgControlsTypes.CommandBarControl:
                    return typeof(CommandBarAdvancedControl);
				case BstgControlsTypes.CommandBarAdvancedControl:
					return typeof(CommandBarAdvancedControl);
				case BstgControlsTypes.CommandBarEditBox:
					return typeof(CommandBarEditBox);
				case BstgControlsTypes.CommandBarComboBox:
					return typeof(CommandBarComboBox);
				case BstgControlsTypes.CommandBarDropDown:
					return typeof(CommandBarComboBox);
				case BstgControlsTypes.CommandBarPopup:
					return typeof(CommandBarPopup);
				case BstgControlsTypes.RibbonTabGroup:
					return typeof(RibbonTabGroup);
				case BstgControlsTypes.RibbonTabButton:
					return typeof(RibbonTabButton);
				case BstgControlsTypes.RibbonTabToggleButton:
					return typeof(RibbonTabToggleButton);
				case BstgControlsTypes.RibbonTabCheckBox:
					return typeof(RibbonTabCheckBox);
				case BstgControlsTypes.RibbonTabLabel:
					return typeof(RibbonTabLabel);
				case BstgControlsTypes.RibbonTabTextBox:
					return typeof(RibbonTabTextBox);
				case BstgControlsTypes.RibbonTabSplitButton:
					return typeof(RibbonTabSplitButton);
				case BstgControlsTypes.RibbonTabMenuSection:
					return typeof(RibbonTabMenuSection);
				case BstgControlsTypes.RibbonTabFlyoutAnchor:
					return typeof(RibbonTabFlyoutAnchor);
				case BstgControlsTypes.RibbonTabGallery:
					return typeof(RibbonTabGallery);
				case BstgControlsTypes.RibbonTabGalleryButton:
					return typeof(RibbonTabGalleryButton);
				case BstgControlsTypes.RibbonTabColorPicker:
					return typeof(RibbonTabColorPicker);
				case BstgControlsTypes.RibbonTabColor:
					return typeof(RibbonTabColor);
				case BstgControlsTypes.RibbonTabInsertTable:
					return typeof(RibbonTabInsertTable);
				case BstgControlsTypes.RibbonTabSpinner:
					return typeof(RibbonTabSpinner);
				case BstgControlsTypes.RibbonTabSpinnerUnit:
					return typeof(RibbonTabSpinnerUnit);
				case BstgControlsTypes.RibbonTabMRUSplitButton:
					return typeof(RibbonTabMRUSplitButton);
				case BstgControlsTypes.RibbonTabDropDown:
					return typeof(RibbonTabDropDown);
				case BstgControlsTypes.RibbonTabComboBox:
					return typeof(RibbonTabComboBox);
				case BstgControlsTypes.RibbonTabGroupSection:
					return typeof(RibbonTabGroupSection);
				case BstgControlsTypes.RibbonTabStrip:
					return typeof(RibbonTabStrip);
				case BstgControlsTypes.RibbonTabGroupSeparator:
					return typeof(RibbonTabGroupSection);
				default:
					return null;
			}
		}

		/// <summary>
		/// The overload is picked at compile time by the static type of ParentView. For a BstgView,
		/// the nine kinds listed get a two-element array of the view and null. Every other kind,
		/// including TaskGroup itself, gets the view alone.
		/// </summary>
		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, BstgView ParentView)
		{
			switch (controlType)
			{
				case BstgControlsTypes.MenuButton:
					return new object[] { ParentView, null };
				case BstgControlsTypes.MenuCheckBox:
					return new object[] { ParentView, null };
				case BstgControlsTypes.MenuToggleButon:
					return new object[] { ParentView, null };
				case BstgControlsTypes.SubMenu:
					return new object[] { ParentView, null };
				case BstgControlsTypes.TaskFormGroup:
					return new object[] { ParentView, null };
				case BstgControlsTypes.TaskFormGroupCategory:
					return new object[] { ParentView, null };
				case BstgControlsTypes.TaskFormGroupTask:
					return new object[] { ParentView, null };
				case BstgControlsTypes.TaskGroupCategory:
					return new object[] { ParentView, null };
				case BstgControlsTypes.TaskGroupTask:
					return new object[] { ParentView, null };
				default:
					return new object[] { ParentView };
			}
		}

		/// <summary>
		/// Only RibbonMenu gets a trailing null element; every other kind gets the view alone.
		/// </summary>
		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, RibbonMenuView ParentView)
		{
			if (controlType == BstgControlsTypes.RibbonMenu)
				return new object[] { ParentView, null };
            return new object[] { ParentView };
		}

		/// <summary>
		/// Only RibbonOfficeMenu gets a trailing null element; every other kind gets the view
		/// alone.
		/// </summary>
		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, RibbonOfficeMenuView ParentView)
		{
			if (controlType == BstgControlsTypes.RibbonOfficeMenu)
				return new object[] { ParentView, null };
            return new object[] { ParentView };
		}

		/// <summary>
		/// This overload and the four after it always return a single-element array holding the
		/// view, whatever the kind.
		/// </summary>
		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, RibbonQATView ParentView)
		{
			return new object[] { ParentView };
		}

		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, CommandBarView ParentView)
		{
			return new object[] { ParentView };
		}

		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, MainMenuView ParentView)
		{
			return new object[] { ParentView };
		}

		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, ContextMenuView ParentView)
		{
			return new object[] { ParentView };
		}

		internal static object[] GetConstructorParemetersFromControlType(BstgControlsTypes controlType, RibbonTabView ParentView)
		{
			return new object[] { ParentView };
		}

		/// <summary>
		/// Matching is on the trimmed text and is case-sensitive; a null argument throws when Trim
		/// is called. Some names differ from the enum members they produce: "RibbonOfficeGallery"
		/// gives RibbonOfficeMenuGallery, "CommandBarControl" gives CommandBarAdvancedControl, and
		/// "CommandBarDropDown" gives CommandBarComboBox. Names with no case, such as the RibbonTab
		/// kinds, give Unknown.
		/// </summary>
		internal static BstgControlsTypes GetControlTypeFromString(string controlType)
		{
			switch (controlType.Trim())
			{
				case "CheckBox":
					return BstgControlsTypes.CheckBox;
				case "ComboBox":
					return BstgControlsTypes.ComboBox;
				case "DropDown":
					return BstgControlsTypes.DropDown;
				case "EditBox":
					return BstgControlsTypes.EditBox;
				case "FastCommandButton":
					return BstgControlsTypes.FastCommandButton;
				case "Group":
					return BstgControlsTypes.Group;
				case "GroupBox":
					return BstgControlsTypes.GroupBox;
				case "GroupButton":
					return BstgControlsTypes.GroupButton;
				case "Hyperlink":
					return BstgControlsTypes.Hyperlink;
				case "ImageControl":
					return BstgControlsTypes.ImageControl;
				case "LabelControl":
					return BstgControlsTypes.LabelControl;
				case "LayoutContainer":
					return BstgControlsTypes.LayoutContainer;
				case "MenuButton":
					return BstgControlsTypes.MenuButton;
				case "MenuCheckBox":
					return BstgControlsTypes.MenuCheckBox;
				case "MenuToggleButon":
					return BstgControlsTypes.MenuToggleButon;
				case "MenuGroup":
					return BstgControlsTypes.MenuGroup;
				case "PrimaryMenu":
					return BstgControlsTypes.PrimaryMenu;
				case "RadioGroup":
					return BstgControlsTypes.RadioGroup;
				case "RadioGroupItem":
					return BstgControlsTypes.RadioGroupItem;
				case "Item":
					return BstgControlsTypes.Item;
				case "RegularButton":
					return BstgControlsTypes.RegularButton;
				case "SubMenu":
					return BstgControlsTypes.SubMenu;
				case "Tab":
					return BstgControlsTypes.Tab;
				case "TaskFormGroup":
					return BstgControlsTypes.TaskFormGroup;
				case "TaskFormGroupCategory":
					return BstgControlsTypes.TaskFormGroupCategory;
				case "TaskFormGroupTask":
					return BstgControlsTypes.TaskFormGroupTask;
				case "TaskGroup":
					return BstgControlsTypes.TaskGroup;
				case "TaskGroupCategory":
					return BstgControlsTypes.TaskGroupCategory;
				case "TaskGroupTask":
					return BstgControlsTypes.TaskGroupTask;
				case "RibbonMenuButton":
					return BstgControlsTypes.RibbonMenuButton;
				case "RibbonMenuSeparator":
					return BstgControlsTypes.RibbonMenuSeparator;
				case "RibbonMenuCheckBox":
					return BstgControlsTypes.RibbonMenuCheckBox;
				case "RibbonMenuSplitButton":
					return BstgControlsTypes.RibbonMenuSplitButton;
				case "RibbonMenu":
					return BstgControlsTypes.RibbonMenu;
				case "RibbonGallery":
					return BstgControlsTypes.RibbonGallery;
				case "RibbonQATButton":
					return BstgControlsTypes.RibbonQATButton;
				case "RibbonQATSeparator":
					return BstgControlsTypes.RibbonQATSeparator;
				case "RibbonOfficeMenuButton":
					return BstgControlsTypes.RibbonOfficeMenuButton;
				case "RibbonOfficeMenuSeparator":
					return BstgControlsTypes.RibbonOfficeMenuSeparator;
				case "RibbonOfficeMenuCheckBox":
					return BstgControlsTypes.RibbonOfficeMenuCheckBox;
				case "RibbonOfficeMenuSplitButton":
					return BstgControlsTypes.RibbonOfficeMenuSplitButton;
				case "RibbonOfficeMenu":
					return BstgControlsTypes.RibbonOfficeMenu;
				case "RibbonOfficeGallery":
					return BstgControlsTypes.RibbonOfficeMenuGallery;
				case "CommandBarButton":
					return BstgControlsTypes.CommandBarButton;
                case "CommandBarControl":
                    return BstgControlsTypes.CommandBarAdvancedControl;
				case "CommandBarAdvancedControl":
					return BstgControlsTypes.CommandBarAdvancedControl;
				case "CommandBarEditBox":
					return BstgControlsTypes.CommandBarEditBox;
				case "CommandBarComboBox":
					return BstgControlsTypes.CommandBarComboBox;
                case "CommandBarDropDown":
                    return BstgControlsTypes.CommandBarComboBox;
				case "CommandBarPopup":
					return BstgControlsTypes.CommandBarPopup;
				default:
					return BstgControlsTypes.Unknown;
			}
		}

		/// <summary>
		/// Light gray (167,167,167). The field is static and not readonly, so any assignment
		/// changes it for every reader in the assembly.
		/// </summary>
		internal static Color NotEnabledColor = Color.FromArgb(167, 167, 167);

		/// <summary>
		/// Recurses through task form groups and categories. For each task found, it moves that
		/// task's ControlsList under FirstParent by setting its WinForms Parent. Controls of any
		/// other type are left untouched, and so are their children.
		/// </summary>
		internal static void MoveAllTaskFormGroupTasksToParent(BstgControl bstgControl, BstgControl FirstParent)
		{
			if (bstgControl is BstgTaskFormGroupTask)
				(bstgControl as BstgTaskFormGroupTask).ControlsList.Parent = FirstParent;
			else
				if ((bstgControl is BstgTaskFormGroupCategory) || (bstgControl is BstgTaskFormGroup))
				{
				// Groups and categories hold their tasks or subcategories in LeftControls, so the
				// recursion descends only through that collection.
				foreach (BstgControl BT in bstgControl.LeftControls)
					MoveAllTaskFormGroupTasksToParent(BT, FirstParent);
			}
		}
	}
}
