/*
 * Implements a menu item that owns a child list of controls. It either sits directly on a
 * CommandBarView, MainMenuView or ContextMenuView, or is nested inside another popup's
 * CommandBarPopupItems (IsPopup). Each constructor records one owning view, then BaseInitialize
 * measures the item and builds ControlsList against that view. Sizing flows from
 * SetControlMinimumSize (defaults, WidthInt/HeightInt and the measured caption) to SetControlSize,
 * which widens to the parent's shared child width. OnPaint draws a different background, text
 * layout and arrow bitmap for each placement. Clicks toggle the list, hovering a nested item opens
 * it under a selection check, and moving the item reopens a shown list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
	public class CommandBarPopup : BstgControl
	{
        private Font ControlFontBold = null;

        internal CommandBarPopupItems ControlsList = null;

        /// <summary>
        /// Acts as a lower bound in SetControlMinimumSize, which takes the larger of it and the
        /// computed width, so 0 leaves the computed width in force.
        /// </summary>
        private int width;
        public int WidthInt
        {
            get { return width; }
            set
            {
                // Only a real change re-measures this item. When it has a parent, the parent is
                // also re-measured and re-laid out so siblings get the new shared width.
                if (value == width) return;
                width = value;
                SetControlMinimumSize();
                if (Parent != null)
                {
                    (Parent as BstgControl).SetControlMinimumSize();
                    (Parent as BstgControl).BstgRecalcControls();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// A lower bound for the height, applied the same way as WidthInt.
        /// </summary>
        private int height;
        public int HeightInt
        {
            get { return height; }
            set
            {
                if (value == height) return;
                height = value;
                SetControlMinimumSize();
                // The parent is re-laid out first. Bar and main menu views then refresh their left
                // controls, and any other parent is only repainted.
                if (Parent != null)
                {
                    (Parent as BstgControl).BstgRecalcControls();
                    if (Parent is CommandBarView)
                    {
                        (Parent as CommandBarView).RefreshLeftControls();
                    }
                    else
                        if (Parent is MainMenuView)
                        {
                            (Parent as MainMenuView).RefreshLeftControls();
                        }
                        else
                        {
                            Parent.Invalidate();
                        }
                    Invalidate();
                }
            }
        }

        private bool beginGroup;
        public bool BeginGroup
        {
            get { return beginGroup; }
            set
            {
                // Only a change triggers re-layout and a repaint of the parent.
                if (beginGroup == value) return;
                beginGroup = value;
                if (Parent != null)
                {
                    (Parent as BstgControl).BstgRecalcControls();
                    Parent.Invalidate();
                }
            }
		}

        /// <summary>
        /// Lists the control types this item may trade places with during drag and drop. It also
        /// lists the containers it may be dropped into: a popup's item list, a command bar or a
        /// main menu.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(CommandBarButton));
            DragAndDropShuffles.Add(typeof(CommandBarComboBox));
            DragAndDropShuffles.Add(typeof(CommandBarEditBox));
            DragAndDropShuffles.Add(typeof(CommandBarPopup));
            DragAndDropShuffles.Add(typeof(CommandBarAdvancedControl));

            DragAndDropParents.Add(typeof(CommandBarPopupItems));
            DragAndDropParents.Add(typeof(CommandBarView));
            DragAndDropParents.Add(typeof(MainMenuView));
        }

        /// <summary>
        /// True only when the item sits in another popup's item list. With no parent, or placed
        /// directly on a view, the item is treated as a top-level bar item.
        /// </summary>
        private bool IsPopup()
		{
			if (Parent != null)
			{ if (Parent is CommandBarPopupItems) return true; }

			return false;
		}

        /// <summary>
        /// Shared by all three constructors, which each set one parent view before calling it,
        /// because the last step picks the view ControlsList is built against.
        /// SetControlMinimumSize runs while ControlsList is still null, which SetControlSize allows
        /// for.
        /// </summary>
        private void BaseInitialize()
        {
            MinimumSize = new Size(0, 0);

            CaptionLeftInterspace = GetSizeFromDpiInt(4);

            ControlFont = new Font("Tahoma", GetFontSizeFromDpi(8.25F));

            // CurrFormat is shared by measurement and painting and stays center-aligned between
            // calls. OnPaint switches it to Near only around its DrawString calls.
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Center;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;

            IsMouseOverInvalidate = true;
            IsDragAndDropAllowed = true;
            HelperTextAllowed = false;
            AllowedCloseMenuIfSelected = false;
            EnabledStateAllowed = true;
            CheckedStateAllowed = false;

            SetControlMinimumSize();

            if (ParentCommandBarView != null)
            {
                ControlsList = new CommandBarPopupItems(ParentCommandBarView, this);
            }
            if (ParentMainMenuView != null)
            {
                ControlsList = new CommandBarPopupItems(ParentMainMenuView, this);
            }
            if (ParentContextMenuView != null)
            {
                ControlsList = new CommandBarPopupItems(ParentContextMenuView, this);
            }
        }

        public CommandBarPopup(CommandBarView ParentView)
            : base()
        {
            ParentCommandBarView = ParentView;
            BaseInitialize();
        }

        public CommandBarPopup(MainMenuView ParentView)
            : base()
        {
            ParentMainMenuView = ParentView;
            BaseInitialize();
        }

        public CommandBarPopup(ContextMenuView ParentView)
            : base()
        {
            ParentContextMenuView = ParentView;
            BaseInitialize();
        }

        /// <summary>
        /// Disposes the owned item list along with this control. Clearing the fields stops a second
        /// Dispose from disposing them again.
        /// </summary>
        protected override void Dispose(bool disposing)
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

            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts from scaled defaults of 25 by 19 (22 high inside a list) and raises them to
        /// WidthInt and HeightInt. It then widens to fit the caption, measured at one line height
        /// plus a scaled 5. A bar item adds a scaled 10 of padding; a list item also adds scaled 24
        /// and 30. At a scale that leaves values unchanged, a 40-pixel caption gives 50 on a bar
        /// and 104 in a list.
        /// </summary>
        internal override void SetControlMinimumSize()
		{
			// This Graphics is used only for measuring and is disposed before SetControlSize runs.
			Graphics g = this.CreateGraphics();

			int W = GetSizeFromDpiInt(25);
            int H = GetSizeFromDpiInt(19);

			if (IsPopup())
			{
                H = GetSizeFromDpiInt(22);
            }

			W = Math.Max(W, WidthInt);
			H = Math.Max(H, HeightInt);

			SizeF CaptionSize = new SizeF();
			if (!IsPopup())
			{
				CaptionSize = BstgService.GetStringSizeByHeight(g, this.Caption,
					ControlFont, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                W = Math.Max(W, Convert.ToInt32(CaptionSize.Width) + GetSizeFromDpiInt(10));
			}
			else
			{
				CaptionSize = BstgService.GetStringSizeByHeight(g, this.Caption,
                    ControlFont, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                W = Math.Max(W, Convert.ToInt32(CaptionSize.Width)
                    + GetSizeFromDpiInt(10) + GetSizeFromDpiInt(24) + GetSizeFromDpiInt(30));
            }
    
            MinimumSize = new Size(W, H);
    
            g.Dispose();
            SetControlSize();
        }

        /// <summary>
        /// The width is the larger of the own minimum and the parent's MinimumChildControlsWidth,
        /// so items in one list share a width. The height always equals the own minimum height. An
        /// open child list is repainted as well.
        /// </summary>
        internal override void SetControlSize()
        {
            int W = 0;

            if (Parent != null)
            {
                W = (Parent as BstgControl).MinimumChildControlsWidth;
            }

            W = Math.Max(MinimumSize.Width, W);

            Size = new Size(W, MinimumSize.Height);

			Invalidate();
            if (ControlsList != null)
            {
                if (ControlsList.IsMenuShown) ControlsList.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush vSolidBrush =
                new SolidBrush(System.Drawing.Color.FromArgb(246, 246, 246));
            e.Graphics.FillRectangle(vSolidBrush, DisplayRectangle);
            if (vSolidBrush != null) vSolidBrush.Dispose();

            // A top-level item gets the warm highlight when hovered, enabled and closed. Otherwise
            // its background continues the owning bar's or main menu's gradient.
            if (!IsPopup())
            {

                if (IsMouseOver && EnabledState && !ControlsList.IsMenuShown)
                {
                    LinearGradientBrush vLinearGradientBrush = null;

                    vLinearGradientBrush =
                        new LinearGradientBrush(
                            new Rectangle(DisplayRectangle.X, DisplayRectangle.Y - 1,
                                DisplayRectangle.Width, DisplayRectangle.Height + 2),
                            Color.FromArgb(255, 242, 201), Color.FromArgb(255, 210, 148),
                            LinearGradientMode.Vertical);
                    
                    e.Graphics.FillRectangle(vLinearGradientBrush, DisplayRectangle);
                    if (vLinearGradientBrush != null) vLinearGradientBrush.Dispose();
                }
                else
                    if (ParentCommandBarView != null)
                    {
                        // The bar's CommandBarRectangle is mapped through screen coordinates into
                        // this control's, so the two bands line up with the bar behind it. For a
                        // bar 26 high, vTop starts 1 below the bar's top and is 14 high. vBottom
                        // starts 13 below the top and is 12 high, overlapping vTop.
                        System.Drawing.Point vParentPoint =
                            PointToClient(ParentCommandBarView.PointToScreen(new System.Drawing.Point(
                                ParentCommandBarView.CommandBarRectangle.X,
                                ParentCommandBarView.CommandBarRectangle.Y)));

                        Rectangle vParent =
                            new System.Drawing.Rectangle(vParentPoint.X, vParentPoint.Y,
                                ParentCommandBarView.CommandBarRectangle.Width,
                                ParentCommandBarView.CommandBarRectangle.Height);

                        Rectangle vTop =
                           new Rectangle(DisplayRectangle.X, vParent.Y + 1, DisplayRectangle.Width,
                               Convert.ToInt32(vParent.Height / 2) + 1);

                        Rectangle vBottom =
                            new Rectangle(DisplayRectangle.X, vParent.Y + vTop.Height - 1,
                                DisplayRectangle.Width, vParent.Height - vTop.Height);

                        // Each gradient brush is built on a rectangle one pixel larger at both
                        // ends of its direction. This keeps the filled area inside the brush's
                        // range, so the edge rows don't pick up the wrapped opposite color.
                        LinearGradientBrush vLinearGradientBrushTop =
                            new LinearGradientBrush(
                                new Rectangle(vTop.X, vTop.Y - 1, vTop.Width,
                                    vTop.Height + 2), Color.FromArgb(221, 236, 254),
                                Color.FromArgb(202, 222, 248), LinearGradientMode.Vertical);

                        LinearGradientBrush vLinearGradientBrushBottom =
                            new LinearGradientBrush(
                                new Rectangle(vBottom.X, vBottom.Y - 1, vBottom.Width,
                                    vBottom.Height + 2), 
                                    Color.FromArgb(202, 222, 248), 
                                    Color.FromArgb(100, 148, 219), 
                                    LinearGradientMode.Vertical);

                        e.Graphics.FillRectangle(vLinearGradientBrushTop, vTop);
                        e.Graphics.FillRectangle(vLinearGradientBrushBottom, vBottom);

                        if (vLinearGradientBrushTop != null)
                            vLinearGradientBrushTop.Dispose();

                        if (vLinearGradientBrushBottom != null)
                            vLinearGradientBrushBottom.Dispose();
                    }
                    else
                        if (ParentMainMenuView != null)
                        {
                            // The main menu's display rectangle is mapped into local coordinates,
                            // so the horizontal gradient spans the whole menu and this item paints
                            // only its own slice.
                            System.Drawing.Point vParentPoint =
                                PointToClient(ParentMainMenuView.PointToScreen(new System.Drawing.Point(
                                    ParentMainMenuView.DisplayRectangle.X,
                                    ParentMainMenuView.DisplayRectangle.Y)));

                            LinearGradientBrush vLinearGradientBrush =
                                new LinearGradientBrush(new Rectangle(vParentPoint.X,
                                    vParentPoint.Y, ParentMainMenuView.DisplayRectangle.Width,
                                    ParentMainMenuView.DisplayRectangle.Height),
                                    Color.FromArgb(158, 190, 245),
                                    Color.FromArgb(195, 218, 249),
                                    LinearGradientMode.Horizontal);

                            e.Graphics.FillRectangle(vLinearGradientBrush, DisplayRectangle);
                            if (vLinearGradientBrush != null)
                                vLinearGradientBrush.Dispose();
                        }
                
            }
            else
                if ((IsMouseOver && EnabledState) || (ControlsList.IsMenuShown))
                {
                    // A list item is highlighted with a dark border while hovered and enabled, or
                    // while its own list is shown.
                    vSolidBrush =
                        new SolidBrush(Color.FromArgb(255, 238, 194));
                    e.Graphics.FillRectangle(vSolidBrush, DisplayRectangle);
                    if (vSolidBrush != null) vSolidBrush.Dispose();

                    Pen vPen = new Pen(Color.FromArgb(0, 0, 128));
                    
                    e.Graphics.DrawRectangle(vPen, new System.Drawing.Rectangle(
                        DisplayRectangle.X, DisplayRectangle.Y,
                        DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));

                    if (vPen != null) vPen.Dispose();
                }
                else
                {
                    // Otherwise only the scaled 23-pixel icon column at the left is painted, split
                    // into two horizontal gradient halves; a column 23 wide splits into 12 and 11.
                    Rectangle vIconRectangle =
                        new Rectangle(DisplayRectangle.X, DisplayRectangle.Y,
                            GetSizeFromDpiInt(23), DisplayRectangle.Height);

                    Rectangle vTop =
                       new Rectangle(vIconRectangle.X, vIconRectangle.Y,
                           Convert.ToInt32(vIconRectangle.Width / 2) + 1,
                           vIconRectangle.Height);

                    Rectangle vBottom =
                        new Rectangle(vTop.Right, vIconRectangle.Y, 
                            vIconRectangle.Width - vTop.Width, vIconRectangle.Height);

                    LinearGradientBrush vLinearGradientBrushTop =
                        new LinearGradientBrush(
                            new Rectangle(vTop.X - 1, vTop.Y, vTop.Width + 2,
                                vTop.Height), Color.FromArgb(221, 236, 254),
                            Color.FromArgb(202, 222, 248), LinearGradientMode.Horizontal);

                    LinearGradientBrush vLinearGradientBrushBottom =
                        new LinearGradientBrush(
                            new Rectangle(vBottom.X - 1, vBottom.Y, vBottom.Width + 2,
                                vBottom.Height),
                                Color.FromArgb(202, 222, 248), 
                                Color.FromArgb(100, 148, 219), 
                                LinearGradientMode.Horizontal);

                    e.Graphics.FillRectangle(vLinearGradientBrushTop, vTop);
                    e.Graphics.FillRectangle(vLinearGradientBrushBottom, vBottom);

                    if (vLinearGradientBrushTop != null)
                        vLinearGradientBrushTop.Dispose();

                    if (vLinearGradientBrushBottom != null)
                        vLinearGradientBrushBottom.Dispose();
                }

            // This border is drawn whenever the list is shown or the mouse is over the item,
            // whatever the placement or enabled state.
            if (ControlsList.IsMenuShown || IsMouseOver)
            {
                Pen vPen = new Pen(Color.FromArgb(0, 0, 128));

                e.Graphics.DrawRectangle(vPen, new System.Drawing.Rectangle(
                    DisplayRectangle.X, DisplayRectangle.Y,
                    DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));

                if (vPen != null) vPen.Dispose();
            }

			vSolidBrush = null;
            if (!EnabledState)
            {
                vSolidBrush = new SolidBrush(BstgService.NotEnabledColor);
            }
            else
            {
                vSolidBrush = new SolidBrush(Color.Black);
            }

            e.Graphics.TextRenderingHint =
                System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

            Rectangle IconRectangle;
            if (!IsPopup())
            {
                // On a bar, the caption and arrow form one block: caption width plus 1 plus a
                // scaled 12, a scaled 12 high, centered both ways. A 60-wide item with a 52-wide
                // block starts it 4 pixels in. The arrow square sits a scaled 15 back from the
                // block's right end.
                SizeF vCaptionSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption,
                    ControlFont,
					OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);

                int vTextWidth = Convert.ToInt32(vCaptionSize.Width) + 1 + GetSizeFromDpiInt(12);
    
				Rectangle vTextRectangle = new Rectangle(
					DisplayRectangle.X + Convert.ToInt32((DisplayRectangle.Width - vTextWidth) / 2),
					DisplayRectangle.Y
                        + Convert.ToInt32((DisplayRectangle.Height - GetSizeFromDpiInt(12)) / 2) + 1,
					vTextWidth, GetSizeFromDpiInt(12));

                IconRectangle = new Rectangle(vTextRectangle.Right - GetSizeFromDpiInt(15),
					vTextRectangle.Y, GetSizeFromDpiInt(10), GetSizeFromDpiInt(10));
    
				// Near alignment is needed only for this draw. Center is restored afterwards so
				// measurement and later paints see the default format.
				CurrFormat.Alignment = StringAlignment.Near;
                Rectangle CaptionRectangle =
                    new Rectangle(vTextRectangle.X + CaptionLeftInterspace,
                        vTextRectangle.Y, vTextRectangle.Width - IconRectangle.Width,
                            vTextRectangle.Height);

                e.Graphics.DrawString(Caption, ControlFont, 
				    vSolidBrush, CaptionRectangle,
				    CurrFormat);

				CurrFormat.Alignment = StringAlignment.Center;
			}
			else
			{
                // In a list, the arrow takes the rightmost scaled 16 pixels. The caption starts
                // after the scaled 1 + 23 icon column plus 5 more pixels.
                IconRectangle
                    = new Rectangle(DisplayRectangle.Right - GetSizeFromDpiInt(16),
                        DisplayRectangle.Y, GetSizeFromDpiInt(16), DisplayRectangle.Height);

				CurrFormat.Alignment = StringAlignment.Near;
                Rectangle vTextRectangle = new Rectangle(
                    DisplayRectangle.X + GetSizeFromDpiInt(1) + GetSizeFromDpiInt(23) + 5,
                    DisplayRectangle.Y,
                    DisplayRectangle.Width - GetSizeFromDpiInt(23) - 5,
                    DisplayRectangle.Height);
				e.Graphics.DrawString(Caption, ControlFont, 
				    vSolidBrush, vTextRectangle, CurrFormat);
				CurrFormat.Alignment = StringAlignment.Center;
			}

            // The arrow bitmap is read from the assembly's embedded resources on every paint:
            // h_arrow for bar items and v_arrow for list items.
            Assembly vAssembly = Assembly.GetExecutingAssembly();

            Stream vStream = null;
			if (!IsPopup())
			{
				vStream = vAssembly.
                    GetManifestResourceStream("ObroVik.Design.resources.CommandBar.h_arrow.bmp");
			}
			else
			{
				vStream = vAssembly.
                    GetManifestResourceStream("ObroVik.Design.resources.CommandBar.v_arrow.bmp");
			}

            // Magenta becomes transparent. The bitmap is DPI-scaled and centered in IconRectangle,
            // shifted 1 pixel right and down.
            Bitmap vBitmap = new Bitmap(vStream);
            vBitmap.MakeTransparent(Color.Magenta);

            Rectangle vBitmapRectangle =
                new System.Drawing.Rectangle(IconRectangle.X
                    + Convert.ToInt32((IconRectangle.Width - GetSizeFromDpiInt(vBitmap.Width)) / 2) + 1,
                    IconRectangle.Y + Convert.ToInt32((IconRectangle.Height 
                    - GetSizeFromDpiInt(vBitmap.Height)) / 2) + 1,
                    GetSizeFromDpiInt(vBitmap.Width), GetSizeFromDpiInt(vBitmap.Height));

		   	e.Graphics.DrawImage(vBitmap, vBitmapRectangle);
            if (vBitmap != null) vBitmap.Dispose();

            base.OnPaint(e);
		}

        /// <summary>
        /// These menu operations pass straight to ControlsList and do nothing while it is null.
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
            if (ControlsList != null)
            {
                ControlsList.ShowMenu();
            }
        }

        internal override void CloseMenu()
        {
            if (ControlsList != null)
            {
                ControlsList.CloseMenu();
            }
        }

        /// <summary>
        /// Reports whether the owning view's SelectedControl lies in the submenu tree reached from
        /// this item. The first non-null view among bar, main menu and context menu supplies that
        /// selection. With FirstStep true it starts from the containing list: it checks only the
        /// rows of this item's own list and recurses into every sibling popup except itself. With
        /// FirstStep false, as in the recursive calls, it also matches this item's list and the
        /// item itself, then recurses into nested popups. A null starting container yields false.
        /// </summary>
        internal bool IsSelectedControlInChildMenus(bool FirstStep)
        {
            BstgControl vParent = null;

            if (FirstStep)
            {
                vParent = Parent as BstgControl;
            }
            else
            {
                vParent = ControlsList;
            }

            if (vParent  != null)
            { 
                if (ParentCommandBarView != null)
                {
                    if (!FirstStep)
                    {
                        if (vParent == ParentCommandBarView.SelectedControl) return true;
                        if (this == ParentCommandBarView.SelectedControl) return true;
                    }

                    foreach (BstgControl vControl in ControlsList.LeftControls)
                    {
                        if (vControl == ParentCommandBarView.SelectedControl) return true;
                    }

                    foreach (BstgControl vControl in vParent.LeftControls)
                    {
                        if (!FirstStep)
                        {
                            if (vControl == ParentCommandBarView.SelectedControl) return true;
                        }

                        if (vControl is CommandBarPopup)
                        {
                            if (!FirstStep || vControl != this)
                            {
                                if ((vControl as CommandBarPopup).IsSelectedControlInChildMenus(
                                    false)) return true;
                            }
                        }
                    }
                }
                else
                    if (ParentMainMenuView != null)
                    {
                        if (!FirstStep)
                        {
                            if (vParent == ParentMainMenuView.SelectedControl) return true;
                            if (this == ParentMainMenuView.SelectedControl) return true;
                        }

                        foreach (BstgControl vControl in ControlsList.LeftControls)
                        {
                            if (vControl == ParentMainMenuView.SelectedControl) return true;
                        }

                        foreach (BstgControl vControl in vParent.LeftControls)
                        {
                            if (!FirstStep)
                            {
                                if (vControl == ParentMainMenuView.SelectedControl) return true;
                            }

                            if (vControl is CommandBarPopup)
                            {
                                if (!FirstStep || vControl != this)
                                {
                                    if ((vControl as CommandBarPopup).IsSelectedControlInChildMenus(
                                        false)) return true;
                                }
                            }
                        }
                    }
                    else
                        if (ParentContextMenuView != null)
                        {
                            if (!FirstStep)
                            {
                                if (vParent == ParentContextMenuView.SelectedControl) return true;
                                if (this == ParentContextMenuView.SelectedControl) return true;
                            }

                            foreach (BstgControl vControl in ControlsList.LeftControls)
                            {
                                if (vControl == ParentContextMenuView.SelectedControl) return true;
                            }

                            foreach (BstgControl vControl in vParent.LeftControls)
                            {
                                if (!FirstStep)
                                {
                                    if (vControl == ParentContextMenuView.SelectedControl) return true;
                                }

                                if (vControl is CommandBarPopup)
                                {
                                    if (!FirstStep || vControl != this)
                                    {
                                        if ((vControl as CommandBarPopup).IsSelectedControlInChildMenus(false)) return true;
                                    }
                                }
                            }
                        }
    
            }

            return false;
        }

        /// <summary>
        /// A left click opens a closed list. On an open list it closes it only when the item sits
        /// directly on one of the three views, so clicking an open entry inside another list leaves
        /// it open. The base handler runs afterwards in every case.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (!ControlsList.IsMenuShown)
                {
                    OpenMenu();
                }
                else
                {
                    if (Parent is CommandBarView)
                    {
                        CloseMenu();
                    }
                    else
                        if (Parent is MainMenuView)
                        {
                            CloseMenu();
                        }
                        else
                            if (Parent is ContextMenuView)
                            {
                                CloseMenu();
                            }
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Only entries inside another list open on hover, and only while no control selected in
        /// the owning view lies in this item's or a sibling's submenus.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            if ((ControlsList != null) && (!ControlsList.IsMenuShown)
                && (Parent != null) && (Parent is CommandBarPopupItems)
                && (!IsSelectedControlInChildMenus(true)))
            {
                OpenMenu();
            }
            base.OnMouseEnter(e);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            if (ControlsList != null)
            {
                // A shown list is reopened through ReOpenMenu each time the item's location
                // changes.
                if (ControlsList.IsMenuShown) ControlsList.ReOpenMenu();
            }
            base.OnLocationChanged(e);
        }
    }
}
