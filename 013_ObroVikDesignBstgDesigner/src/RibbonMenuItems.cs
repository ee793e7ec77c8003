/*
 * Implements a ribbon menu control with two roles. With a ParentMenu it is a drop-down list that
 * stacks items vertically and draws a bordered panel; without one it is an entry that shows an
 * icon, a caption and an arrow, and owns the list it opens through ControlsList. Most methods
 * branch on ParentMenu to pick the role, and entries pass calls on to their ControlsList. Sizing
 * flows downward: a list sets its minimum size, gives its items a shared
 * MinimumChildControlsWidth, and each entry then moves its own list beside itself. Opening runs
 * through OpenMenu and ShowMenu, which close sibling submenus first, and CloseMenu hides nested
 * lists depth first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// Represents a container for the menu items .
    /// </summary>
    public class RibbonMenuItems : BstgControl
    {
        /// <summary>
        /// The parent menu control for the Bstg control
        /// </summary>
        internal BstgControl ParentMenu;

        /// <summary>
        /// The list of items in the menu.
        /// </summary>
        internal RibbonMenuItems ControlsList; 

        /// <summary>
        /// Whether the menu is currently shown.
        /// </summary>
        internal bool IsMenuShown;
        /// <summary>
        /// Bold copy of the DPI-scaled Segoe UI font, used to measure and draw large-mode captions,
        /// and disposed together with the control.
        /// </summary>
        private Font ControlFontBold;
        private ItemSizesEnum itemSize;
        /// <summary>
        /// A change reruns item sizing and the width reset. Assigning the current value returns at
        /// once, so the constructor's Normal assignment only triggers a reset if Normal differs
        /// from the field's default. An entry's value controls how the items of its attached list
        /// are drawn: each item's isLargeSize looks at its list's ParentMenu, which is that entry.
        /// </summary>
        public ItemSizesEnum ItemSize
        {
            get
            {
                return itemSize;
            }
            set
            {
                if (itemSize == value)
                    return;

                itemSize = value;
                BstgResetItemSizes();
                BstgResetControlsWidth();
            }
        }
        /// <summary>
        /// On a list, each item recomputes its minimum size, then the items are restacked, the
        /// parent's layout is recalculated and the list is repainted.
        /// </summary>
        internal void BstgResetItemSizes()
        {

            if (ParentMenu != null)
            {

                // Each item's SetControlMinimumSize calls isLargeSize, so a new ItemSize on this
                // list or on its owning entry takes effect here.
                foreach (BstgControl itm in LeftControls)
                    itm.SetControlMinimumSize();
                BstgRecalcControls();
                if (Parent != null)
                    (Parent as BstgControl).BstgRecalcControls();
                Invalidate();
            }
            else
            {
                // An entry has no items of its own, so the reset goes to the list it opens, when
                // one is attached.
                if (ControlsList != null)
                    ControlsList.BstgResetItemSizes();
            }
        }

        /// <summary>
        /// Fills the base class lists: five item types go into DragAndDropShuffles, and
        /// RibbonMenuItems is the only type added to DragAndDropParents.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof (RibbonMenuButton));
            DragAndDropShuffles.Add(typeof (RibbonMenuSeparator));
            DragAndDropShuffles.Add(typeof (RibbonMenuCheckBox));
            DragAndDropShuffles.Add(typeof (RibbonMenuItems));
            DragAndDropShuffles.Add(typeof(RibbonMenuGallery));
            DragAndDropParents.Add(typeof(RibbonMenuItems));
        }




        /// <summary>
        /// Creates a new instance of RibbonMenuItems - a container for the menu items .
        /// </summary>
        /// <param name="parentView">A view with the parent Ribbon </param>
        /// <param name="parentMenu">A parent menu control for the Bstg control</param>
        /// <remarks>
        /// creates a new instance of RibbonMenuItems
        /// </remarks>
        public RibbonMenuItems(RibbonMenuView parentView, BstgControl parentMenu)
        {
            // ParentMenu is set first because the ItemSize setter and SetControlMinimumSize below
            // branch on it to choose between the list and entry roles.
            ParentMenu = parentMenu;
            ParentRibbonView = parentView;
            // Every instance starts as a child of the ribbon view. The Add methods later move
            // entries into a list's Controls, while lists stay on the view so they can float
            // beside their entry.
            parentView.Controls.Add(this);
            MinimumSize = new Size(0, 0);
            // Caption offset in unscaled units. Painting scales it by DPI, and the space it leaves
            // holds the icon column.
            CaptionLeftInterspace = 35;
            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5f));
            // This StringFormat is shared by measuring and painting. OnPaint resets LineAlignment
            // on each paint because the helper-text path switches it to Near.
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;
            ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5f), FontStyle.Bold);
            // Starts hidden; ShowMenu is what makes a list visible.
            Visible = false;
            ItemSize = ItemSizesEnum.Normal;
            IsMouseOverInvalidate = false;
            IsDragAndDropAllowed = false;
            Location = new System.Drawing.Point(0, 0);
            // Gap above the first stacked item; BstgRecalcControls uses it as its starting Top.
            TopControlsInterspace = 2;
            // Sizing runs only after the fonts and the format exist, because the entry path
            // measures the caption with them.
            SetControlMinimumSize();
            SetControlSize();
            // Lists keep null here; AddRibbonMenu attaches a list to an entry after construction.
            ControlsList = null;
        }

        /// <summary>
        /// An entry's list is a child of the ribbon view, not of the entry, so disposing the
        /// entry's child controls would not reach it. It is therefore disposed here, along with the
        /// bold font.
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
        /// True when large items apply to this control. For a control inside a list, that means the
        /// list or the entry that opened it has ItemSize Large; a list also counts its own
        /// ItemSize. Example: an entry set to Large makes every item in its list large, because
        /// each item's Parent is the list and the list's ParentMenu is that entry.
        /// </summary>
        private bool isLargeSize()
        {
            bool retVal = false;
            if (Parent != null)
            {
                // A list's Parent is the view, not a RibbonMenuItems, so the check falls back to
                // ParentMenu and a list follows the ItemSize of the entry that owns it.
                RibbonMenuItems itm = Parent as RibbonMenuItems;
                if (itm == null)
                    itm = ParentMenu as RibbonMenuItems;
                if (itm != null)
                    if (itm.ItemSize == ItemSizesEnum.Large)
                        retVal = true;
                    else if (itm.ParentMenu != null)
                        if (itm.ParentMenu is RibbonMenuItems)
                            if ((itm.ParentMenu as RibbonMenuItems).ItemSize == ItemSizesEnum.Large)
                                retVal = true;
            }
            // Only lists read their own ItemSize here; an entry's own value never decides how the
            // entry itself is drawn.
            if (ParentMenu != null)
                if (ItemSize == ItemSizesEnum.Large)
                    retVal = true;
            return retVal;
        }

        /// <summary>
        /// Row height is 22 scaled units normally and 44 in large mode. Large mode adds 8 more when
        /// the helper text is non-empty, to make room for its second line.
        /// </summary>
        private int GetHeightFromParent()
        {
            
            int retVal = Convert.ToInt32(GetSizeFromDpi(22f));
            if (isLargeSize())
            {
                retVal = Convert.ToInt32(GetSizeFromDpi(44f));
                if ((HelperText != null) && (HelperText != ""))
                    retVal = retVal + GetSizeFromDpiInt(8f);
            }
            return retVal;
        }

        internal override void SetControlMinimumSize()
        {
            if (ParentMenu != null)
            {
                // A list's minimum is a fixed 30 by 24 scaled units. BstgResetControlsWidth then
                // resizes every item to the shared child width and sizes the list again.
                int Height = GetSizeFromDpiInt(24f);
                int Width = GetSizeFromDpiInt(30f);
                MinimumSize = new Size(Width, Height);
                SetControlSize();
                BstgResetControlsWidth();             
            }
            else
            {
                // A Graphics is created only to measure text and is disposed once the width is
                // known.
                Graphics g = CreateGraphics();

                int IfParent = GetSizeFromDpiInt(22f);


                SizeF CaptionLength = new SizeF();
                SizeF HelperTextLength = new SizeF(0, 0);

                // Without a parent no text is measured. Both text widths stay zero, so the width
                // falls to the scaled 82-unit floor.
                if (Parent != null)
                {
                    if (isLargeSize())
                    {
                            // Large mode widens the space reserved after the caption by an
                            // unscaled 10.
                            IfParent = IfParent + 10;
                            if (Caption != null)
                                CaptionLength = BstgService.GetStringSizeByHeight(g, Caption, ControlFontBold, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                            if (HelperText != null)
                                HelperTextLength = BstgService.GetStringSizeByHeight(g, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                    }
                    else
                        CaptionLength = BstgService.GetStringSizeByHeight(g, Caption, ControlFont, OneLineHeight + 5, CurrFormat);
                }
                // Example, at a scale where the DPI helpers return their input: a caption 60 wide,
                // CaptionLeftInterspace 35 and the normal 22 give 60+35+22+5 = 122. That is above
                // the 82 floor, so 122 is used.
                int Width = Math.Max(Convert.ToInt32(CaptionLength.Width) +
                 CaptionLeftInterspace + IfParent + 5, GetSizeFromDpiInt(82f));
                // Helper text, measured over two lines in large mode, can widen the entry further;
                // it gets no extra 5-unit margin.
                Width = Math.Max(Width, Convert.ToInt32(HelperTextLength.Width) + CaptionLeftInterspace + IfParent );
                MinimumSize = new Size(Width, GetHeightFromParent());
                g.Dispose();

                SetControlSize();
            }
            
        }
        /// <summary>
        /// A list takes exactly its minimum size. An entry takes the larger of its own minimum
        /// width and its parent's MinimumChildControlsWidth, so every entry in one list ends up the
        /// same width. It then moves its attached list through ReOpenMenu so the list stays at the
        /// entry's new right edge.
        /// </summary>
        internal override void SetControlSize()
        {
            if (ParentMenu != null)
            {
                this.Size = this.MinimumSize;
            }

            else
            {
                int LeftWidth = 0;
                // With no parent this stays zero, leaving the entry's own minimum width.
                if (Parent != null)
                    LeftWidth = (Parent as BstgControl).MinimumChildControlsWidth;
                LeftWidth = Math.Max(MinimumSize.Width, LeftWidth);

                this.Size = new Size(LeftWidth, MinimumSize.Height);
                Invalidate();
                ReOpenMenu();
            }
        }
        /// <summary>
        /// A list returns false; an entry returns its attached list's answer, or false when no list
        /// is attached.
        /// </summary>
        internal bool IsIncludeParent(BstgControl IncludedParent)
        {
            bool RetVal = false;

            if (ParentMenu != null)
                RetVal = false;
            else
            {
                if (ControlsList != null)
                    RetVal = ControlsList.IsIncludeParent(IncludedParent);
            }
            return RetVal;
        }
        /// <summary>
        /// A list paints a white panel with cut corners and an icon-column divider; an entry paints
        /// its highlight, icon, caption and submenu arrow.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {

            if (ParentMenu != null)
            {
                SolidBrush MyBrush = new SolidBrush(Color.White);
                e.Graphics.FillRectangle(MyBrush, DisplayRectangle);
                MyBrush.Dispose();
                // The border is drawn in four pieces with 2-pixel diagonal cuts at each corner
                // instead of as a plain rectangle.
                Pen myPen = new Pen(Color.FromArgb(167, 171, 176), 1);
                Point[] myBorders = new Point[4];
                myBorders[0] = new System.Drawing.Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
                myBorders[1] = new System.Drawing.Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
                myBorders[2] = new System.Drawing.Point(DisplayRectangle.Right - 3, this.DisplayRectangle.Y);
                myBorders[3] = new System.Drawing.Point(DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);


                e.Graphics.DrawLines(myPen, myBorders);
                myBorders = new System.Drawing.Point[4];
                myBorders[0] = new System.Drawing.Point(DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
                myBorders[1] = new System.Drawing.Point(DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1);
                myBorders[2] = new System.Drawing.Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1);
                myBorders[3] = new System.Drawing.Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);

                e.Graphics.DrawLines(myPen, myBorders);
                myBorders = new System.Drawing.Point[2];
                myBorders[0] = new System.Drawing.Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
                myBorders[1] = new System.Drawing.Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
                e.Graphics.DrawLine(myPen, myBorders[0], myBorders[1]);
                myBorders = new System.Drawing.Point[2];
                myBorders[0] = new System.Drawing.Point(DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
                myBorders[1] = new System.Drawing.Point(DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
                e.Graphics.DrawLine(myPen, myBorders[0], myBorders[1]);
                if (myPen != null) myPen.Dispose();

                myBorders = new System.Drawing.Point[2];
                // X position of the divider: scaled caption offset minus 12 scaled units plus 2.
                // Entries sit at x = 2 and draw their own separator at CaptionLeft minus 12 scaled
                // units, so both lines meet in one column.
                int FirstPoint = GetSizeFromDpiInt(CaptionLeftInterspace) -
                    GetSizeFromDpiInt(12f) + 2;
                myBorders[0] = new System.Drawing.Point(DisplayRectangle.Left + FirstPoint, DisplayRectangle.Y + 3);
                myBorders[1] = new System.Drawing.Point(DisplayRectangle.Left + FirstPoint, DisplayRectangle.Bottom - 4);

                // When the list has items, the divider runs down to Bottom - 2 instead of Bottom -
                // 4.
                if (this.LeftControls.Count != 0)
                {
                    myBorders[0] = new System.Drawing.Point(DisplayRectangle.Left + FirstPoint, DisplayRectangle.Y + 3);
                    myBorders[1] = new System.Drawing.Point(DisplayRectangle.Left + FirstPoint, DisplayRectangle.Bottom - 2);
                }

                // When the list sits under a gallery whose ItemsContainer has items, and the list
                // has items too, a horizontal line is drawn at the container's bottom to separate
                // it from the items.
                if (ParentMenu is RibbonMenuGallery)
                   if ((ParentMenu as RibbonMenuGallery).ItemsContainer != null)
                       if ((ParentMenu as RibbonMenuGallery).ItemsContainer.ControlsCount > 0)
                           if (LeftControls.Count > 0)
                           {
                               myPen = new Pen(Color.FromArgb(226, 228, 231), 1);
                               myBorders = new System.Drawing.Point[2];
                               myBorders[0] = new System.Drawing.Point(DisplayRectangle.Left, (ParentMenu as RibbonMenuGallery).ItemsContainer.Bottom);
                               myBorders[1] = new System.Drawing.Point(DisplayRectangle.Right, (ParentMenu as RibbonMenuGallery).ItemsContainer.Bottom);
                               e.Graphics.DrawLine(myPen, myBorders[0], myBorders[1]);
                           }


                // Large-mode lists draw no icon-column divider.
                if (!isLargeSize())
                {
                    myPen = new Pen(Color.FromArgb(226, 228, 231), 1);
                    e.Graphics.DrawLine(myPen, myBorders[0], myBorders[1]);
                }

                if (myPen != null) myPen.Dispose();
                
            }
            else
            {
                SolidBrush MyBrush = new SolidBrush(Color.White);
                e.Graphics.FillRectangle(MyBrush, DisplayRectangle);
                if (MyBrush != null) MyBrush.Dispose();

                // The highlight shows while the entry is hovered or its list is open, so the path
                // to an open submenu stays marked. Disabled entries are never highlighted.
                if ((IsMouseOver) || (ControlsList != null && ControlsList.IsMenuShown))
                {
                    if (EnabledState)
                    {
                        // BAckground
                      Color Color97 = Color.FromArgb(254, 228, 134);
                      Color Color98 = Color.FromArgb(243, 207, 85);

                      Color Color99 = Color.FromArgb(255, 255, 255);

                        MyBrush = new SolidBrush(Color97);
                        Rectangle rect = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 2,
                            this.DisplayRectangle.Width - 4, this.DisplayRectangle.Height - 4);
                        e.Graphics.FillRectangle(MyBrush, rect);

                        // Each gradient band is Height / 3.5, rounded. For example, 22 / 3.5 =
                        // 6.29 gives 6-pixel bands at the top and bottom of a 22-pixel entry, with
                        // the flat fill between them.
                        int TwoGradients = Convert.ToInt32(this.DisplayRectangle.Height / 3.5);
                        // The bottom band fades from the fill color to white. The brush rectangle
                        // is one pixel taller than the filled area.
                        LinearGradientBrush GradientBrush = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - TwoGradients - 1, DisplayRectangle.Width, TwoGradients + 1), Color97, Color99, LinearGradientMode.Vertical);
                        Rectangle rect4 = new Rectangle(this.DisplayRectangle.Left, DisplayRectangle.Bottom - TwoGradients, DisplayRectangle.Width, TwoGradients);
                        e.Graphics.FillRectangle(GradientBrush, rect4);

                        GradientBrush = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, TwoGradients + 1), Color.FromArgb(254, 240, 185), Color97, LinearGradientMode.Vertical);
                        rect4 = new Rectangle(this.DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, TwoGradients);
                        e.Graphics.FillRectangle(GradientBrush, rect4);
   
                        // The outer border is a closed nine-point path with cut corners; the white
                        // path drawn next sits one pixel inside it.
                        Pen myPen = new Pen(Color98, 1);
                        Point[] myBorders = new Point[9];
                        myBorders[0] = new System.Drawing.Point(DisplayRectangle.X + 2, DisplayRectangle.Y);
                        myBorders[1] = new System.Drawing.Point(DisplayRectangle.Right - 3, DisplayRectangle.Y);
                        myBorders[2] = new System.Drawing.Point(DisplayRectangle.Right - 1, DisplayRectangle.Y + 2);
                        myBorders[3] = new System.Drawing.Point(DisplayRectangle.Right - 1, DisplayRectangle.Bottom - 3);
                        myBorders[4] = new System.Drawing.Point(DisplayRectangle.Right - 3, DisplayRectangle.Bottom - 1);
                        myBorders[5] = new System.Drawing.Point(DisplayRectangle.X + 2, DisplayRectangle.Bottom - 1);
                        myBorders[6] = new System.Drawing.Point(DisplayRectangle.X, DisplayRectangle.Bottom - 3);
                        myBorders[7] = new System.Drawing.Point(DisplayRectangle.X, DisplayRectangle.Y + 2);
                        myBorders[8] = new System.Drawing.Point(DisplayRectangle.X + 2, DisplayRectangle.Y);

                        e.Graphics.DrawLines(myPen, myBorders);

                        myPen = new Pen(Color99, 1);
                        myBorders = new Point[9];
                        myBorders[0] = new System.Drawing.Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
                        myBorders[1] = new System.Drawing.Point(DisplayRectangle.Right - 4, DisplayRectangle.Y+1);
                        myBorders[2] = new System.Drawing.Point(DisplayRectangle.Right - 2, DisplayRectangle.Y + 3);
                        myBorders[3] = new System.Drawing.Point(DisplayRectangle.Right - 2, DisplayRectangle.Bottom - 4);
                        myBorders[4] = new System.Drawing.Point(DisplayRectangle.Right - 4, DisplayRectangle.Bottom - 2);
                        myBorders[5] = new System.Drawing.Point(DisplayRectangle.X + 3, DisplayRectangle.Bottom- 2);
                        myBorders[6] = new System.Drawing.Point(DisplayRectangle.X + 1, DisplayRectangle.Bottom - 4);
                        myBorders[7] = new System.Drawing.Point(DisplayRectangle.X + 1, DisplayRectangle.Y + 3);
                        myBorders[8] = new System.Drawing.Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
                        e.Graphics.DrawLines(myPen, myBorders);
                        
                        if (MyBrush != null) MyBrush.Dispose();
                        if (GradientBrush != null) GradientBrush.Dispose();
                        if (myPen != null) myPen.Dispose();
                        
                    }

                }

                Rectangle ImageRect = new Rectangle();
 
                // Large mode uses a 32-unit icon with a 7-pixel inset; normal mode uses 16 units
                // and 4 pixels.
                int ImageSizes = 0;
                int LeftBorders = 0;
                if (isLargeSize())
                {
                    ImageSizes = GetSizeFromDpiInt(32f);
                    LeftBorders = 7;
                }
                else
                {
                    ImageSizes = GetSizeFromDpiInt(16f);
                    LeftBorders = 4;
                }

                if (image != null)
                {

                    // The icon is centered vertically: a 22-pixel entry with a 16-pixel icon puts
                    // it at y = 3.
                    ImageRect = new Rectangle(this.DisplayRectangle.X + LeftBorders, (DisplayRectangle.Height - ImageSizes) / 2, ImageSizes, ImageSizes);
                    if (EnabledState)
                        e.Graphics.DrawImage(image, ImageRect);
                    else
                        e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), ImageRect);
                }

                // The caption starts at the scaled CaptionLeftInterspace, and its width leaves
                // twice the icon inset free on the right.
                int CaptionLeftInterspaceDpiInt = GetSizeFromDpiInt(CaptionLeftInterspace);
                Rectangle CaptionRect = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspaceDpiInt,
                    this.DisplayRectangle.Y, this.DisplayRectangle.Width - CaptionLeftInterspaceDpiInt - LeftBorders * 2, GetHeightFromParent());

                SolidBrush brush;
                // Disabled text uses BstgService.NotEnabledColor; enabled text uses a dark gray.
                if (!EnabledState)
                    brush = new SolidBrush(BstgService.NotEnabledColor);
                else
                     brush = new SolidBrush(Color.FromArgb(59, 59, 59));

                // Reset to Center on every paint, because the helper-text branch below leaves the
                // shared CurrFormat at Near.
                CurrFormat.LineAlignment = StringAlignment.Center;
                if (isLargeSize())
                {
                    // Large captions move a further 10 scaled units right, past the bigger icon.
                    CaptionLeftInterspaceDpiInt = CaptionLeftInterspaceDpiInt + GetSizeFromDpiInt(10f);
                    if ((HelperText != null) && (HelperText != ""))
                    {
                        // The bold caption takes a 10-pixel band near the top, and the helper text
                        // fills the area from 3 pixels below that band, top-aligned.
                        CaptionRect = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspaceDpiInt,
                            this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - CaptionLeftInterspaceDpiInt - LeftBorders * 2, 10);
                        e.Graphics.DrawString(Caption, ControlFontBold, brush, CaptionRect, CurrFormat);

                        Rectangle CaptionRect2 = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspaceDpiInt,
                            this.DisplayRectangle.Y + CaptionRect.Bottom + 3, this.DisplayRectangle.Width - CaptionLeftInterspaceDpiInt - LeftBorders * 2, this.Height - CaptionRect.Height - 3);

                        CurrFormat.LineAlignment = StringAlignment.Near;
                        e.Graphics.DrawString(HelperText, ControlFont, brush, CaptionRect2, CurrFormat);
                    }
                    else
                    {
                        CaptionRect = new Rectangle(this.DisplayRectangle.X + CaptionLeftInterspaceDpiInt,
                            this.DisplayRectangle.Y, this.DisplayRectangle.Width - CaptionLeftInterspaceDpiInt - LeftBorders * 2, GetHeightFromParent());
                        e.Graphics.DrawString(Caption, ControlFontBold, brush, CaptionRect, CurrFormat);
                    }
                }
                else
                {
                    // The icon separator appears only in the plain state: not hovered and no open
                    // list. Because && binds tighter than ||, a disabled entry draws it even while
                    // hovered.
                    if ((!IsMouseOver) && (ControlsList == null || !ControlsList.IsMenuShown) || (!EnabledState))
                    {
                        Pen LeftBorder = new Pen(Color.FromArgb(226, 228, 231), 1);
                        Point[] dot1 = new Point[2];
                        dot1[0] = new System.Drawing.Point(CaptionRect.Left - GetSizeFromDpiInt(12f), this.DisplayRectangle.Y);
                        dot1[1] = new System.Drawing.Point(CaptionRect.Left - GetSizeFromDpiInt(12f), this.DisplayRectangle.Bottom);
                        e.Graphics.DrawLine(LeftBorder, dot1[0], dot1[1]);

                        if (LeftBorder != null) LeftBorder.Dispose();
                    }
                    e.Graphics.DrawString(Caption, ControlFont, brush, CaptionRect, CurrFormat);
                }

                if (brush != null) brush.Dispose();


                // The submenu arrow is loaded from an embedded resource on every paint, with
                // magenta made transparent, and placed 13 pixels from the right edge, centered
                // vertically.
                Bitmap myImage = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgSubMenu.arrow.bmp"));
                myImage.MakeTransparent(Color.Magenta);
                ImageRect = new Rectangle(this.DisplayRectangle.Right - 13, Convert.ToInt32((this.DisplayRectangle.Height - myImage.Height) / 2), myImage.Width, myImage.Height);

                e.Graphics.DrawImage(myImage, ImageRect);
                
                myImage.Dispose();

                
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Reports whether the designer's selected control lies near this entry. With FirstStep
        /// true it scans the list holding this entry and every sibling's submenus, but not this
        /// entry's own submenu. With false it scans this entry's attached list, counting the list
        /// itself, and recurses into nested submenus. A parent that is not a BstgControl, or a
        /// missing list, gives false.
        /// </summary>
        internal bool IsSelectedControlInChildMenus(bool FirstStep)
        {
            bool retVal = false;
            BstgControl ctl = null;

            // The first step looks at the list holding this entry; nested steps look at this
            // entry's own list.
            if (FirstStep) 
                ctl = Parent as BstgControl;
            else
                ctl = ControlsList;
            
            if (ctl != null)
            {
                // The list itself counts as a hit only in nested steps; in the first step it is
                // the list that holds this entry.
                if ((!FirstStep) && (ctl == ParentRibbonView.SelectedControl))
                    return true;

                foreach (BstgControl ctrl in ctl.LeftControls)
                    if (ctrl == ParentRibbonView.SelectedControl)
                    {
                        return true;
                    }
                    else if (ctrl is RibbonMenuSplitButton)
                    {
                        // Skipping itself stops the first step from descending into this entry's
                        // own submenu.
                        if ((FirstStep) && (ctrl == this)) continue;
                        if ((ctrl as RibbonMenuSplitButton).IsSelectedControlInChildMenus(false))
                        {
                            return true;
                        }
                    }
                    else if (ctrl is RibbonMenuItems)
                    {
                        if ((FirstStep) && (ctrl == this)) continue;
                        if ((ctrl as RibbonMenuItems).IsSelectedControlInChildMenus(false))
                        {
                            return true;
                        }
                    }
                    else if (ctrl is RibbonMenuGallery)
                    {
                        // The gallery case applies the same self-skip as one combined condition.
                        if ((!FirstStep) || (ctrl != this))
                           if ((ctrl as RibbonMenuGallery).IsSelectedControlInChildMenus(false))
                        {
                            return true;
                        }
                    }
            }
        return retVal;
        }


        /// <summary>
        /// Hovering an entry opens its submenu unless that submenu is already open or the selection
        /// lies among this entry's siblings or their submenus. Since ShowMenu closes sibling
        /// submenus, this keeps a hover from closing the menu path that leads to the selected
        /// control.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            if (ParentMenu == null)
                if (ControlsList != null)
                    if (ControlsList.IsMenuShown == false)
                        if (IsSelectedControlInChildMenus(true) == false)
                            OpenMenu();
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// An entry passes this to its list's ShowMenu. On a list ControlsList is null, so nothing
        /// happens.
        /// </summary>
        internal override void OpenMenu()
        {
            if (ControlsList != null)
                ControlsList.ShowMenu();
        }
        /// <summary>
        /// On a list: brings it forward, recomputes its size, moves it beside its owning entry,
        /// then repeats for each child whose submenu is open, so a whole chain of open menus
        /// follows a layout change. Visibility is not changed. On an entry: passes the call to the
        /// attached list.
        /// </summary>
        internal override void ReOpenMenu()
        {


            if (ParentMenu != null)
            {
                BringToFront();
                SetControlMinimumSize();
                Invalidate();

                if ((ParentMenu == null) || (ParentMenu is RibbonMenuView))
                    this.Location = new System.Drawing.Point(1, 1);
                else
                    this.Location = ParentRibbonView.PointToClient(ParentMenu.PointToScreen(new Point(ParentMenu.Width, 0)));

                foreach (BstgControl child in LeftControls)
                    if (child is RibbonMenuSplitButton)
                    {
                        if ((child as RibbonMenuSplitButton).ControlsList != null)
                            if ((child as RibbonMenuSplitButton).ControlsList.IsMenuShown == true)
                                (child as RibbonMenuSplitButton).ReOpenMenu();
                    }
                    else if (child is RibbonMenuItems)
                    {
                        if ((child as RibbonMenuItems).ControlsList != null)
                            if ((child as RibbonMenuItems).ControlsList.IsMenuShown == true)
                                (child as RibbonMenuItems).ReOpenMenu();
                    }
                    else if (child is RibbonMenuGallery)
                        if ((child as RibbonMenuGallery).ControlsList != null)
                            if ((child as RibbonMenuGallery).ControlsList.IsMenuShown == true)
                                (child as RibbonMenuGallery).ReOpenMenu();
            }
            else
            {
                if (ControlsList != null)
                    ControlsList.ReOpenMenu();
            }
        }

        /// <summary>
        /// Opens a list; calling it again while the list is open returns at once.
        /// </summary>
        internal void ShowMenu()
        {
            if (IsMenuShown) return;
                if (ParentMenu != null)
                {
                    // Before showing, every submenu in the list that holds the owner is closed, so
                    // one level never has two submenus open. When the owner is a RibbonMenuItems
                    // entry, that loop also reaches the owner itself, whose CloseMenu hides this
                    // very list. That is why Visible and IsMenuShown are set only after the loop.
                    if (ParentMenu is RibbonMenuItems || ParentMenu is RibbonMenuSplitButton || ParentMenu is RibbonMenuGallery)
                    {
                        // The owner's Parent is the list it sits in; if that is not a
                        // RibbonMenuItems, no siblings are closed.
                        BstgControl itm = ParentMenu.Parent as RibbonMenuItems;
                        if (itm != null)
                        {
                            foreach (BstgControl child in itm.LeftControls)
                            {
                                if (child is RibbonMenuSplitButton)
                                    (child as RibbonMenuSplitButton).CloseMenu();
                                if (child is RibbonMenuItems)
                                    (child as RibbonMenuItems).CloseMenu();
                                if (child is RibbonMenuGallery)
                                    (child as RibbonMenuGallery).CloseMenu();
                            }
                        }
                    }
                }
                // Made visible and brought to the front of the view's child controls before it is
                // sized and placed.
                Visible = true;
                BringToFront();
                SetControlMinimumSize();
                Invalidate();
                // Top-level lists sit at (1,1). Any other list is placed with its top-left at the
                // owner's top-right: for an owner 120 wide, point (120, 0) is converted to screen
                // coordinates and then to the ribbon view's.
                if ((ParentMenu == null) || (ParentMenu is RibbonMenuView))
                    this.Location = new Point(1, 1);
                else
                    this.Location = ParentRibbonView.PointToClient(ParentMenu.PointToScreen(new Point(ParentMenu.Width, 0)));
                // Set last. The owning entry's highlight and OnMouseEnter both read this flag.
                IsMenuShown = true;
            

        }

        /// <summary>
        /// Closes depth first: each child's submenu closes before this list hides, so no nested
        /// list stays visible without its parent.
        /// </summary>
        internal override void CloseMenu()
        {
            if (ParentMenu != null)
            {
                foreach (BstgControl child in LeftControls)
                    if (child is RibbonMenuSplitButton)
                        (child as RibbonMenuSplitButton).CloseMenu();
                    else if (child is RibbonMenuItems)
                        (child as RibbonMenuItems).CloseMenu();
                    else if (child is RibbonMenuGallery)
                        (child as RibbonMenuGallery).CloseMenu();

                // The owning entry is repainted because its highlight depends on IsMenuShown. The
                // flag is cleared just below, before the queued paint runs.
                if (ParentMenu != null) ParentMenu.Invalidate();

                Visible = false;
                IsMenuShown = false;
            }
            else
            {
                // An entry passes the close to its attached list.
                if (ControlsList != null)
                    ControlsList.CloseMenu();
            }
        }

        /// <summary>
        /// Opens the chain of submenus that leads to the designer's selected control. It stops if
        /// the selection is a direct item of this list. Otherwise it opens the first child whose
        /// submenu holds the selection and continues from that child's list, returning after one
        /// branch. A child that reports a hit but has no ControlsList after opening lets the scan
        /// go on.
        /// </summary>
        internal void OpenMenuToSelectedControl()
        {

            //this control is not select control, but we need to open all menu to the selected control
            foreach (BstgControl child in LeftControls)
                if (child == ParentRibbonView.SelectedControl)
                {
                    break;
                }
                else
                
                    if (child is RibbonMenuSplitButton)
                    {
                        // A split button, entry or gallery whose submenu contains the selection is
                        // opened, and the walk continues one level down.
                        if ((child as RibbonMenuSplitButton).IsSelectedControlInChildMenus(false))
                        {
                            (child as RibbonMenuSplitButton).OpenMenu();
                            if ((child as RibbonMenuSplitButton).ControlsList != null)
                            {
                                (child as RibbonMenuSplitButton).ControlsList.OpenMenuToSelectedControl();
                                return;
                            }
                        }
                    }
                    else if (child is RibbonMenuItems)
                    {
                        if ((child as RibbonMenuItems).IsSelectedControlInChildMenus(false))
                        {
                            (child as RibbonMenuItems).OpenMenu();
                            if ((child as RibbonMenuItems).ControlsList != null)
                            {
                                (child as RibbonMenuItems).ControlsList.OpenMenuToSelectedControl();
                                return;
                            }
                        }
                    }
                    else if (child is RibbonMenuGallery)
                    {
                        if ((child as RibbonMenuGallery).IsSelectedControlInChildMenus(false))
                        {
                            (child as RibbonMenuGallery).OpenMenu();
                            if ((child as RibbonMenuGallery).ControlsList != null)
                            {
                                (child as RibbonMenuGallery).ControlsList.OpenMenuToSelectedControl();
                                return;
                            }
                        }
                    }
        }

        /// <summary>
        /// Stacks visible items top to bottom at x = 2, each directly below the previous. Example:
        /// TopControlsInterspace 2 and a gallery container 50 high put the container at y 2 and the
        /// first item at y 53; two 22-high items then end at y 97.
        /// </summary>
        internal override void BstgRecalcControls()
        {
            int Top = TopControlsInterspace;
            if (ParentMenu is RibbonMenuGallery)
                if ((ParentMenu as RibbonMenuGallery).ItemsContainer != null)
                {
                    (ParentMenu as RibbonMenuGallery).ItemsContainer.Location = new Point(1, Top);
                    // The container takes its own height plus a one-pixel gap, and that gap is
                    // where OnPaint draws the gallery separator line.
                    Top = Top + (ParentMenu as RibbonMenuGallery).ItemsContainer.Size.Height + 1;
                }
            foreach (BstgControl ban in LeftControls)
            {
                // Hidden items take up no space.
                if (ban.Visible)
                {
                    ban.Location = new System.Drawing.Point(2, Top);
                    Top = Top + ban.Size.Height;

                    // A child with an open submenu is placed again so the submenu follows the
                    // child's new position.
                    if (ban is RibbonMenuItems)
                if ((ban as RibbonMenuItems).ControlsList != null)
                    if ((ban as RibbonMenuItems).ControlsList.IsMenuShown == true)
                        (ban as RibbonMenuItems).ReOpenMenu();

                    if (ban is RibbonMenuSplitButton)
                        if ((ban as RibbonMenuSplitButton).ControlsList != null)
                            if ((ban as RibbonMenuSplitButton).ControlsList.IsMenuShown == true)
                                (ban as RibbonMenuSplitButton).ReOpenMenu();

                    if (ban is RibbonMenuGallery)
                        if ((ban as RibbonMenuGallery).ControlsList != null)
                            if ((ban as RibbonMenuGallery).ControlsList.IsMenuShown == true)
                                (ban as RibbonMenuGallery).ReOpenMenu();
                }

            }
        }

        /// <summary>
        /// Computes the width shared by the items, widened under a gallery to the ItemsContainer's
        /// minimum width, then resizes the container, each item and finally this control.
        /// </summary>
        internal override void BstgResetControlsWidth()
        {

            // This must be set before the children resize, because each entry's SetControlSize
            // reads its parent's MinimumChildControlsWidth.
            MinimumChildControlsWidth = GetMinimumChildControlsWidth();


            if (ParentMenu != null)
            if (ParentMenu is RibbonMenuGallery)
                if ((ParentMenu as RibbonMenuGallery).ItemsContainer != null)
                    MinimumChildControlsWidth = Math.Max(MinimumChildControlsWidth, (ParentMenu as RibbonMenuGallery).ItemsContainer.MinimumSize.Width);

            if (ParentMenu is RibbonMenuGallery)
                if ((ParentMenu as RibbonMenuGallery).ItemsContainer != null)
                (ParentMenu as RibbonMenuGallery).ItemsContainer.SetControlSize();



            foreach (BstgControl child in LeftControls)
            {
                child.SetControlSize();
            }
            // This control is sized last, after all of its items.
            SetControlSize();                
        }

        #region AddMenuItems
        /// <summary>
        /// Creates a RibbonMenuButton Bstg control
        /// </summary>
        /// <param name="newCaption">The text of the new caption</param>
        public BstgControl AddRibbonMenuButton(string newCaption)
        {
            // Every Add method follows the same order: create the control for the ribbon view,
            // record it in LeftControls, make it a child control of this list, restack, then
            // recompute this list's size, which also resizes the items.
            RibbonMenuButton c1 = new RibbonMenuButton(ParentRibbonView);
            c1.Caption = newCaption;

            // LeftControls drives stacking and sizing; Controls makes the item a child window of
            // this list.
            LeftControls.Add(c1);
            this.Controls.Add(c1);
            this.BstgRecalcControls();
            SetControlMinimumSize();
            return c1;
        }

        public BstgControl AddRibbonMenuSeparator(string newCaption)
        {
            RibbonMenuSeparator c1 = new RibbonMenuSeparator(ParentRibbonView);

            LeftControls.Add(c1);
            this.Controls.Add(c1);
            this.BstgRecalcControls();
            SetControlMinimumSize();
            return c1;
        }
        public BstgControl AddRibbonMenuCheckBox(string newCaption)
        {
            RibbonMenuCheckBox c1 = new RibbonMenuCheckBox(ParentRibbonView);

            LeftControls.Add(c1);
            this.Controls.Add(c1);
            this.BstgRecalcControls();
            SetControlMinimumSize();
            return c1;
        }
        public BstgControl AddRibbonMenuSplitButton(string newCaption)
        {
            RibbonMenuSplitButton c1 = new RibbonMenuSplitButton(ParentRibbonView);

            LeftControls.Add(c1);
            this.Controls.Add(c1);
            this.BstgRecalcControls();
            SetControlMinimumSize();
            return c1;
        }
        public BstgControl AddRibbonMenu(string newCaption)
        {
            // Creates an entry with no ParentMenu and a list whose ParentMenu is that entry. Both
            // constructors add the new control to the ribbon view; adding the entry to this list's
            // Controls below moves it here, while the list stays on the view.
            RibbonMenuItems c1 = new RibbonMenuItems(ParentRibbonView, null);
            c1.ControlsList = new RibbonMenuItems(ParentRibbonView, c1);
            c1.Caption = newCaption;
            LeftControls.Add(c1);
            this.Controls.Add(c1);
            this.BstgRecalcControls();
            SetControlMinimumSize();
            return c1;
        }
        public BstgControl AddRibbonGallery(string newCaption)
        {
            RibbonMenuGallery c1 = new RibbonMenuGallery(ParentRibbonView);

            LeftControls.Add(c1);
            this.Controls.Add(c1);
            this.BstgRecalcControls();
            SetControlMinimumSize();
            return c1;
        }
#endregion
    }
}
