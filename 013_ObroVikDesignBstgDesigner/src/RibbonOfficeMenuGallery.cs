/*
 * Sizes and paints an office-menu entry that owns a pop-up gallery of items and opens it when the
 * mouse hovers over the entry. The constructor builds ControlsList, a RibbonOfficeMenuItems, and
 * puts a RibbonOfficeMenuGalleryItemsContainer inside it. Changing the Columns, Rows, ItemWidth,
 * ItemHeight or ShowItemCaption layout values re-measures that container and then resets the
 * list's control widths. Sizing follows the same layout rules as the plain menu button, but each
 * resize also reopens the pop-up. IsSelectedControlInChildMenus walks the surrounding menus so
 * that hovering does not open the pop-up while the selected control lies inside a child menu.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner {
    public class RibbonOfficeMenuGallery : BstgControl {
        #region Declaration
        private Font ControlFontBold;

        /// <summary>
        /// These layout values start at 1 column, 1 row and -1 for both item sizes, with captions
        /// shown.
        /// </summary>
        private int columns = 1;
        private int rows = 1;
        private int itemWidth = -1;
        private int itemHeight = -1;
        private bool showItemCaption = true;

        /// <summary>
        /// The gallery owns ControlsList and disposes it; ItemsContainer is added to ControlsList's
        /// Controls.
        /// </summary>
        internal RibbonOfficeMenuItems ControlsList;
        internal RibbonOfficeMenuGalleryItemsContainer ItemsContainer;
        #endregion

        protected override void FillDragAndDropDefaultsLists() {
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuButton));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuSeparator));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuCheckBox));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuItems));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuGallery));
            DragAndDropParents.Add(typeof(RibbonOfficeMenuItems));
        }

        #region Properties
        /// <summary>
        /// The container re-measures before BstgRecalcControls lays it out, and the list widths are
        /// reset only after that, so they see the new container size.
        /// </summary>
        public int Columns {
            get { return columns; }
            set {
                if (columns == value) return;
                columns = value;
                this.ItemsContainer.SetControlMinimumSize();
                this.ItemsContainer.BstgRecalcControls();
                if (this.ControlsList != null) {
                    this.ControlsList.BstgResetControlsWidth();
                }

            }
        }

        public int Rows {
            get { return rows; }
            set {
                if (rows == value) return;
                rows = value;
                this.ItemsContainer.SetControlMinimumSize();
                this.ItemsContainer.BstgRecalcControls();
                if (this.ControlsList != null) {
                    this.ControlsList.BstgResetControlsWidth();
                }

            }
        }

        /// <summary>
        /// Every item in the container's LeftControls is re-measured, resized and repainted first,
        /// so the container then measures the updated items. ItemHeight and ShowItemCaption below
        /// follow the same order.
        /// </summary>
        public int ItemWidth {
            get { return itemWidth; }
            set {
                if (itemWidth == value) return;
                itemWidth = value;
                foreach (BstgControl obj in ItemsContainer.LeftControls) {
                    obj.SetControlMinimumSize();
                    obj.SetControlSize();
                    obj.Invalidate();
                }
                this.ItemsContainer.SetControlMinimumSize();
                this.ItemsContainer.BstgRecalcControls();
                if (this.ControlsList != null) {
                    this.ControlsList.BstgResetControlsWidth();
                }
            }
        }

        public int ItemHeight {
            get { return itemHeight; }
            set {
                if (itemHeight == value) return;
                itemHeight = value;
                foreach (BstgControl obj in ItemsContainer.LeftControls) {
                    obj.SetControlMinimumSize();
                    obj.SetControlSize();
                    obj.Invalidate();
                }
                this.ItemsContainer.SetControlMinimumSize();
                this.ItemsContainer.BstgRecalcControls();
                if (this.ControlsList != null) {
                    this.ControlsList.BstgResetControlsWidth();
                }
            }
        }

        public bool ShowItemCaption {
            get { return showItemCaption; }
            set {
                if (showItemCaption == value) return;
                showItemCaption = value;
                foreach (BstgControl obj in ItemsContainer.LeftControls) {
                    obj.SetControlMinimumSize();
                    obj.SetControlSize();
                    obj.Invalidate();
                }
                this.ItemsContainer.SetControlMinimumSize();
                this.ItemsContainer.BstgRecalcControls();
                if (this.ControlsList != null) {
                    this.ControlsList.BstgResetControlsWidth();
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Unlike the plain button, helper text is not allowed here. SetControlMinimumSize runs
        /// before ControlsList exists, and its SetControlSize call reaches ReOpenMenu, which skips
        /// a null ControlsList.
        /// </summary>
        public RibbonOfficeMenuGallery(RibbonOfficeMenuView ParentView) {
            // initializes variables
            ParentBstgView = null;
            ParentRibbonView = null;
            ParentOfficeMenuView = ParentView;
            MinimumSize = new Size(0, 0);
            CaptionLeftInterspace = 35;
            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5f));
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;
            ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5f), FontStyle.Bold);
            IsMouseOverInvalidate = true;
            IsDragAndDropAllowed = true;
            HelperTextAllowed = false;
            AllowedCloseMenuIfSelected = false;
            EnabledStateAllowed = true;
            SetControlMinimumSize();
            // inits children elements
            this.ControlsList = new RibbonOfficeMenuItems(ParentView, this);
            this.ItemsContainer = new RibbonOfficeMenuGalleryItemsContainer(ParentView, this);
            this.ControlsList.Controls.Add(this.ItemsContainer);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The pop-up list and the bold font are released before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (ControlsList != null) {
                ControlsList.Dispose();
                ControlsList = null;
            }
            if (ControlFontBold != null) {
                ControlFontBold.Dispose();
                ControlFontBold = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ReOpenMenu, OpenMenu and CloseMenu all pass through to ControlsList and do nothing when
        /// it is null.
        /// </summary>
        internal override void ReOpenMenu() {
            if (ControlsList != null) {
                ControlsList.ReOpenMenu();
            }
        }

        internal override void OpenMenu() {
            if (ControlsList != null) {
                ControlsList.ShowMenu();
            }
        }

        internal override void CloseMenu() {
            if (ControlsList != null) {
                ControlsList.CloseMenu();
            }
        }

        /// <summary>
        /// With FirstStep true, the search covers this gallery's own container items and then the
        /// sibling controls of its parent menu. With FirstStep false, it searches the container
        /// items, ControlsList itself and the controls of ControlsList. Split buttons, item lists
        /// and galleries are searched recursively with FirstStep false. On the first step this
        /// gallery skips itself among the siblings. A null Menu returns false, for example when the
        /// parent is not a BstgControl.
        /// </summary>
        internal bool IsSelectedControlInChildMenus(bool FirstStep) {
            BstgControl Menu = null;
            if (FirstStep) {
                Menu = this.Parent as BstgControl;
            } else {
                Menu = ControlsList;
            }


            if (Menu != null) {
                // Serach in Current list
                foreach (BstgControl obj in ItemsContainer.LeftControls) {
                    if (obj == ParentOfficeMenuView.SelectedControl) {
                        return true;
                    }
                }
                if (!FirstStep) {
                    if (Menu == ParentOfficeMenuView.SelectedControl) {
                        return true;
                    }
                }

               

                // Search in child item lists
                foreach (BstgControl obj in Menu.LeftControls) {
                    if (obj == ParentOfficeMenuView.SelectedControl) {
                        return true;
                    }

                    if (obj is RibbonOfficeMenuSplitButton) {
                        if (!(FirstStep && obj == this) && (obj as RibbonOfficeMenuSplitButton).IsSelectedControlInChildMenus(false)) {
                            return true;
                        }
                    }

                    if (obj is RibbonOfficeMenuItems) {
                        if (!(FirstStep && obj == this) && (obj as RibbonOfficeMenuItems).IsSelectedControlInChildMenus(false)) {
                            return true;
                        }
                    }

                    if (obj is RibbonOfficeMenuGallery) {
                        if (!(FirstStep && obj == this)) {
                            if ((obj as RibbonOfficeMenuGallery).IsSelectedControlInChildMenus(false)) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region events
        protected override void OnMouseEnter(EventArgs e) {
            // The pop-up opens only if it is not already shown and the selected control is not
            // inside this gallery or a sibling's child menu, so hovering does not open it over
            // that selection.
            if (ControlsList != null && !ControlsList.IsMenuShown && !IsSelectedControlInChildMenus(true)) OpenMenu();
            base.OnMouseEnter(e);
        }

        

        #endregion

        #region Methods
        /// <summary>
        /// Same rule as the button: only entries in the list directly under the
        /// RibbonOfficeMenuView use the regular font.
        /// </summary>
        internal bool isFontBold() {
            bool fontBold = true;
            if (this.Parent != null) {
                RibbonOfficeMenuItems parent = this.Parent as RibbonOfficeMenuItems;
                if (parent != null) {
                    if (parent.ParentMenu != null) {
                        if (parent.ParentMenu is RibbonOfficeMenuView) {
                            fontBold = false;
                        }
                    }
                }
            }
            return fontBold;
        }

        /// <summary>
        /// The ParentMenu checks run only when the parent list is not Large, so entries in a list
        /// directly under the view always use the large layout.
        /// </summary>
        private bool isLargeSize() {
            bool largeSize = false;
            if (this.Parent != null) {
                RibbonOfficeMenuItems parent = this.Parent as RibbonOfficeMenuItems;
                if (parent != null) {
                    if (parent.ItemSize == ItemSizesEnum.Large) {
                        largeSize = true;
                    } else if (parent.ParentMenu != null) {
                        if (parent.ParentMenu is RibbonOfficeMenuItems && (parent.ParentMenu as RibbonOfficeMenuItems).ItemSize == ItemSizesEnum.Large
                            ) {
                            largeSize = true;
                        }
                        if (parent.ParentMenu is RibbonOfficeMenuView) {
                            largeSize = true;
                        }
                    }
                }
            }
            return largeSize;
        }

        /// <summary>
        /// Unlike the button, non-empty helper text adds 8 to a large entry whether or not the font
        /// is bold. At 100% scale that gives 44 + 8 = 52.
        /// </summary>
        private int GetHeightFromParent() {
            int Height = Convert.ToInt32(GetSizeFromDpi(22));
            if (isLargeSize()) {
                Height = Convert.ToInt32(GetSizeFromDpi(44));
                if (HelperText != null && HelperText != "") {
                    Height += GetSizeFromDpiInt(8);
                }
            }
            return Height;
        }

        /// <summary>
        /// This is the same measuring pass as the button's, except that helper text is measured
        /// whenever it is set in the large layout, and the normal caption height adds an unscaled
        /// 5.
        /// </summary>
        internal override void SetControlMinimumSize() {
            Graphics nullGraphics = this.CreateGraphics();
            int imageWidth = GetSizeFromDpiInt(22);
            SizeF CaptionSize = new SizeF();
            SizeF HelperTextSize = new SizeF(0, 0);
            if (this.Parent != null) {
                if (isLargeSize()) {
                    imageWidth += 10;
                    if (Caption != null) {
                        CaptionSize = BstgService.GetStringSizeByHeight(nullGraphics, Caption, ControlFontBold, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                    }
                    if (HelperText != null) {
                        HelperTextSize = BstgService.GetStringSizeByHeight(nullGraphics, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                    }
                } else {
                    CaptionSize = BstgService.GetStringSizeByHeight(nullGraphics, Caption, ControlFont, OneLineHeight + 5, CurrFormat);
                }
            }
            // The width gets 5 extra, and the 82 floor is DPI-scaled here. Example: a caption 60
            // wide plus 35, 22 and 5 gives 122, which is above the 82 floor.
            int minWidth = System.Math.Max(Convert.ToInt32(CaptionSize.Width) + CaptionLeftInterspace + imageWidth + 5, GetSizeFromDpiInt(82));
            minWidth = System.Math.Max(minWidth, Convert.ToInt32(HelperTextSize.Width) + CaptionLeftInterspace + imageWidth);
            MinimumSize = new Size(minWidth, GetHeightFromParent());
            nullGraphics.Dispose();
            SetControlSize();
        }

        /// <summary>
        /// The width is at least one more than the minimum width. ReOpenMenu runs last, so an open
        /// pop-up follows the new size.
        /// </summary>
        internal override void SetControlSize() {
            int minChildControlsWidth = 0;
            if (this.Parent != null) {
                minChildControlsWidth = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }
            minChildControlsWidth = System.Math.Max(MinimumSize.Width + 1, minChildControlsWidth);
            this.Size = new Size(minChildControlsWidth, MinimumSize.Height);
            this.Invalidate();
            ReOpenMenu();
        }

        /// <summary>
        /// Passes the check to ControlsList and reports false when there is no list.
        /// </summary>
        public bool IsIncludeParent(BstgControl IncludedParent) {
            return ControlsList != null ? ControlsList.IsIncludeParent(IncludedParent) : false;
        }

        protected override void OnPaint(PaintEventArgs e) {
            SolidBrush CurrBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(CurrBrush, this.DisplayRectangle);
            if (CurrBrush != null) CurrBrush.Dispose();

            Stream myStream = null;
            Rectangle DisplayRect;
            // The skin shows while the entry is hovered or its pop-up is open, but only when the
            // entry is enabled.
            if (IsMouseOver || ((ControlsList != null) && (ControlsList.IsMenuShown))) {
                if (EnabledState) {
                    string imageSize = "normal.bmp";
                    if (isLargeSize()) {
                        imageSize = "large.bmp";
                    }

                    myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.left-" + imageSize);
                    Bitmap leftCornderMenu = new Bitmap(myStream);
                    Rectangle leftCornderMenuRect = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top,
                        GetSizeFromDpiInt(leftCornderMenu.Size.Width), this.DisplayRectangle.Height);
                    e.Graphics.DrawImage(leftCornderMenu, leftCornderMenuRect);
                    if (myStream != null) myStream.Dispose();
                    leftCornderMenu.Dispose();

                    myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.right-" + imageSize);
                    Bitmap rightCornderMenu = new Bitmap(myStream);
                    Rectangle rightCornderMenuRect = new Rectangle(this.DisplayRectangle.Right - GetSizeFromDpiInt(rightCornderMenu.Size.Width),
                        this.DisplayRectangle.Top, GetSizeFromDpiInt(rightCornderMenu.Size.Width), this.DisplayRectangle.Height);
                    e.Graphics.DrawImage(rightCornderMenu, rightCornderMenuRect);
                    if (myStream != null) myStream.Dispose();
                    rightCornderMenu.Dispose();


                    myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.center-" + imageSize);
                    Bitmap centerMenu = new Bitmap(myStream);
                    Rectangle centerMenuRect = new Rectangle(leftCornderMenuRect.Right, this.DisplayRectangle.Top, this.DisplayRectangle.Width -
                         leftCornderMenuRect.Width - rightCornderMenuRect.Width, this.DisplayRectangle.Height);
                    e.Graphics.DrawImage(centerMenu, centerMenuRect);
                    if (myStream != null) myStream.Dispose();
                    centerMenu.Dispose();
                }
            }
            DisplayRect = new Rectangle();
            // paint image
            int imageWidth = 0;
            int interspaceRight = 0;
            if (isLargeSize()) {
                imageWidth = GetSizeFromDpiInt(32);
                interspaceRight = 7;
            } else {
                imageWidth = GetSizeFromDpiInt(16);
                interspaceRight = 4;
            }
            if (image != null) {
                // The image is offset by the unscaled right gap and is centered vertically at
                // imageWidth square.
                DisplayRect = new Rectangle(this.DisplayRectangle.X + interspaceRight, (this.DisplayRectangle.Height - imageWidth) / 2, imageWidth, imageWidth);
                if (EnabledState) {
                    e.Graphics.DrawImage(image, DisplayRect);
                } else {
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), DisplayRect);
                }
            }

            // paint caption
            int captionInterspace = GetSizeFromDpiInt(CaptionLeftInterspace);
            Rectangle CaptionRect = new Rectangle(this.DisplayRectangle.X + captionInterspace, this.DisplayRectangle.Y,
                this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, GetHeightFromParent());
            SolidBrush EnabledBrush;
            if (!EnabledState) {
                EnabledBrush = new SolidBrush(BstgService.NotEnabledColor);
            } else {
                EnabledBrush = new SolidBrush(Color.FromArgb(0, 21, 110));
            }

            // The shared CurrFormat may still be Near from the helper-text branch of an earlier
            // paint, so it is reset to Center.
            CurrFormat.LineAlignment = StringAlignment.Center;
            if (isLargeSize()) {
                captionInterspace += GetSizeFromDpiInt(10);
                // The two-line layout applies to any non-empty helper text here, without the bold
                // condition the button uses.
                if (HelperText != null && HelperText != "") {
                    CaptionRect = new Rectangle(this.DisplayRectangle.X + captionInterspace, this.DisplayRectangle.Y + 5,
                        this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, 10);
                    e.Graphics.DrawString(Caption, ControlFontBold, EnabledBrush, CaptionRect, CurrFormat);
                    Rectangle HelperTextRect = new Rectangle(this.DisplayRectangle.X + captionInterspace,
                        this.DisplayRectangle.Y + CaptionRect.Bottom + 3, this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, this.Height - CaptionRect.Height - 3);
                    CurrFormat.LineAlignment = StringAlignment.Near;
                    e.Graphics.DrawString(HelperText, ControlFont, EnabledBrush, HelperTextRect, CurrFormat);
                } else {
                    CaptionRect = new Rectangle(this.DisplayRectangle.X + captionInterspace, this.DisplayRectangle.Y,
                        this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, GetHeightFromParent());
                    if (isFontBold()) {
                        e.Graphics.DrawString(Caption, ControlFontBold, EnabledBrush, CaptionRect, CurrFormat);
                    } else {
                        e.Graphics.DrawString(Caption, ControlFont, EnabledBrush, CaptionRect, CurrFormat);
                    }
                }
            } else {
                // Because && binds tighter than ||, the rule and the tinted image column appear
                // when the entry is neither hovered nor showing its pop-up, or whenever it is
                // disabled.
                if (!IsMouseOver && !((ControlsList != null) && (ControlsList.IsMenuShown)) || !EnabledState) {
                    Pen linePen = new Pen(Color.FromArgb(197, 197, 197), 1);
                    Point[] points = new Point[2];

                    points[0] = new Point(CaptionRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y);
                    points[1] = new Point(CaptionRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom);
                    e.Graphics.DrawLine(linePen, points[0], points[1]);
                    if (linePen != null) linePen.Dispose();

                    Rectangle menuRect = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, CaptionRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Height);
                    SolidBrush CurrBrush1 = new SolidBrush(Color.FromArgb(233, 238, 238));
                    e.Graphics.FillRectangle(CurrBrush1, menuRect);
                    if (CurrBrush1 != null) CurrBrush1.Dispose();
                }

                e.Graphics.DrawString(Caption, ControlFont, EnabledBrush, CaptionRect, CurrFormat);
            }
            if (EnabledBrush != null) EnabledBrush.Dispose();

            // The arrow bitmap keeps its unscaled size, starts 13 from the right edge and is
            // centered vertically. For example, with a height of 22 and an arrow 7 high, the top
            // is (22 - 7) / 2 = 7 under integer division.
            myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.arrow.bmp");
            Bitmap imageTemplate = new Bitmap(myStream);
            imageTemplate.MakeTransparent(Color.Magenta);
            DisplayRect = new Rectangle(this.DisplayRectangle.Right - 13, Convert.ToInt32((this.DisplayRectangle.Height - imageTemplate.Height) / 2), imageTemplate.Width, imageTemplate.Height);
            e.Graphics.DrawImage(imageTemplate, DisplayRect);
            imageTemplate.Dispose();

            base.OnPaint(e);
        }
        #endregion
    }
}
