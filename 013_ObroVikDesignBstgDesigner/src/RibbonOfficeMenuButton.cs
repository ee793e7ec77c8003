/*
 * Sizes and paints one entry of an office-style menu in the designer, as a plain button or as a
 * toggle with a check box. Whether the entry uses the large or normal layout, and a bold or
 * regular font, depends on the RibbonOfficeMenuItems list that holds it. SetControlMinimumSize
 * measures the caption and helper text for that layout and then calls SetControlSize, which widens
 * the entry to the parent's shared child width. OnPaint reads the same layout checks to draw the
 * hover skin, the caption, then a check box or an image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner {
    public class RibbonOfficeMenuButton : BstgControl {
        #region Declaration
        /// <summary>
        /// Bold font created in the constructor and released in Dispose; it is used for captions in
        /// the large layout and in nested lists.
        /// </summary>
        private Font ControlFontBold;
        private bool toggleButton;
        #endregion

        /// <summary>
        /// Fills DragAndDropShuffles with the five office-menu entry types and DragAndDropParents
        /// with RibbonOfficeMenuItems alone.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists() {
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuButton));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuSeparator));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuCheckBox));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuItems));
            DragAndDropShuffles.Add(typeof(RibbonOfficeMenuGallery));
            DragAndDropParents.Add(typeof(RibbonOfficeMenuItems));
        }

        /// <summary>
        /// When true and Checked is set, OnPaint draws the check box in the image column. Setting
        /// the same value returns early, so no needless repaint happens.
        /// </summary>
        public bool ToggleButton {
            get { return toggleButton; }
            set {
                if (toggleButton == value) return;
                toggleButton = value;
                this.Invalidate();
            }
        }

        #region Constructor
        /// <summary>
        /// Parent is still null at the end of construction, so SetControlMinimumSize measures no
        /// text yet. At a scale where GetSizeFromDpiInt(22) is 22, the first width is max(0 + 35 +
        /// 22, 82) = 82, and the height comes from the normal 22 branch.
        /// </summary>
        public RibbonOfficeMenuButton(RibbonOfficeMenuView ParentView) {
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
            HelperTextAllowed = true;
            AllowedCloseMenuIfSelected = false;
            EnabledStateAllowed = true;
            CheckedStateAllowed = true;
            SetControlMinimumSize();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The bold font is nulled after disposal so that a second Dispose call skips it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (ControlFontBold != null) {
                ControlFontBold.Dispose();
                ControlFontBold = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns false only when the parent is a RibbonOfficeMenuItems whose ParentMenu is the
        /// RibbonOfficeMenuView itself. Entries with no parent, with another kind of parent, or in
        /// nested lists get true.
        /// </summary>
        private bool isFontBold() {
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
        /// The ParentMenu checks run only when the parent list's own ItemSize is not Large. So a
        /// list that sits directly under the RibbonOfficeMenuView always gives the large layout,
        /// whatever its ItemSize is. An entry with no RibbonOfficeMenuItems parent is always normal
        /// size.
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
        /// The height is 22 DPI-scaled for normal entries and 44 for large ones. A large entry
        /// gains 8 more only when it has non-empty helper text and isFontBold is true, which is the
        /// case where OnPaint draws the two-line layout. At 100% scale that gives 44 + 8 = 52.
        /// </summary>
        private int GetHeightFromParent() {
            int Height = Convert.ToInt32(GetSizeFromDpi(22));
            if (isLargeSize()) {
                Height = Convert.ToInt32(GetSizeFromDpi(44));
                if (HelperText != null && HelperText != "" && isFontBold()) {
                    Height += GetSizeFromDpiInt(8);
                }
            }
            return Height;
        }

        /// <summary>
        /// The Graphics from CreateGraphics is used only for measuring and is disposed before
        /// SetControlSize runs. Measuring is skipped while there is no parent, which leaves both
        /// sizes at zero.
        /// </summary>
        internal override void SetControlMinimumSize() {
            Graphics nullGraphics = this.CreateGraphics();
            int imageWidth = GetSizeFromDpiInt(22);
            SizeF CaptionSize = new SizeF();
            SizeF HelperTextSize = new SizeF(0, 0);
            if (this.Parent != null) {
                if (isLargeSize()) {
                    // The large layout widens the image column by 10, which is added unscaled on
                    // top of the scaled 22.
                    imageWidth += 10;
                    if (Caption != null) {
                        CaptionSize = BstgService.GetStringSizeByHeight(nullGraphics, Caption, ControlFontBold, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                    }
                    // Helper text counts toward the width only in the bold large layout, and it is
                    // measured against a two-line height.
                    if (HelperText != null && isFontBold()) {
                        HelperTextSize = BstgService.GetStringSizeByHeight(nullGraphics, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                    }
                } else {
                    CaptionSize = BstgService.GetStringSizeByHeight(nullGraphics, Caption, ControlFont, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                }
            }
            // Example: a 60-wide caption plus 35 plus a 22 image column gives 117, which beats the
            // 82 floor. Helper text can only widen the result further.
            int minWidth = System.Math.Max(Convert.ToInt32(CaptionSize.Width) + CaptionLeftInterspace + imageWidth, 82);
            minWidth = System.Math.Max(minWidth, Convert.ToInt32(HelperTextSize.Width) + CaptionLeftInterspace + imageWidth);
            MinimumSize = new Size(minWidth, GetHeightFromParent());
            nullGraphics.Dispose();
            // SetControlSize runs last, so callers get the final Size from this one call.
            SetControlSize();
        }

        /// <summary>
        /// Takes the larger of this entry's own minimum width and the parent's
        /// MinimumChildControlsWidth, so that entries in one list can share a width. The height is
        /// always the minimum height. The parent is treated as a BstgControl.
        /// </summary>
        internal override void SetControlSize() {
            int minChildControlsWidth = 0;
            if (this.Parent != null) {
                minChildControlsWidth = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }
            minChildControlsWidth = System.Math.Max(MinimumSize.Width, minChildControlsWidth);
            this.Size = new Size(minChildControlsWidth, MinimumSize.Height);
            this.Invalidate();
        }
        #endregion
        #region events

        /// <summary>
        /// The steps run in a fixed order: white background, hover skin, layout metrics, caption,
        /// then the check box or image on top, and finally the base paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {

            SolidBrush CurrBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(CurrBrush, this.DisplayRectangle);
            if (CurrBrush != null) CurrBrush.Dispose();

            Stream myStream = null;

            Rectangle DisplayRect;

            // The hover skin is drawn only when the mouse is over the entry and the entry is
            // enabled. It is built from three embedded bitmaps whose names end in "normal.bmp" or
            // "large.bmp", chosen by the layout.
            if (IsMouseOver && EnabledState) {
                string imageSize = "normal.bmp";
                if (isLargeSize()) {
                    imageSize = "large.bmp";
                }

                myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.left-" + imageSize);
                Bitmap leftCornderMenu = new Bitmap(myStream);
                // The corner slices keep their DPI-scaled bitmap width but are stretched to the
                // full control height.
                Rectangle leftCornderMenuRect = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, GetSizeFromDpiInt(leftCornderMenu.Size.Width),
                    this.DisplayRectangle.Height);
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
                // The center slice fills the space between the corners. For example, a 200-wide
                // control with 3-wide corners gives a 194-wide center.
                Rectangle centerMenuRect = new Rectangle(leftCornderMenuRect.Right, this.DisplayRectangle.Top, this.DisplayRectangle.Width -
                    leftCornderMenuRect.Width - rightCornderMenuRect.Width, this.DisplayRectangle.Height);
                e.Graphics.DrawImage(centerMenu, centerMenuRect);
                if (myStream != null) myStream.Dispose();
                centerMenu.Dispose();
            }

            DisplayRect = new Rectangle();
            // paint image
            int imageWidth = 0;
            int interspaceRight = 0, interspaceLeft = 0;
            // The large layout uses a 32 scaled image with gaps of 7 and 5; the normal layout uses
            // 16 with 4 and 2. The gaps are stored unscaled and are scaled only where the image
            // rectangles use them.
            if (isLargeSize()) {
                imageWidth = GetSizeFromDpiInt(32);
                interspaceRight = 7;
                interspaceLeft = 5;
            } else {
                imageWidth = GetSizeFromDpiInt(16);
                interspaceRight = 4;
                interspaceLeft = 2;
            }

            // paint caption
            int captionInterspace = GetSizeFromDpiInt(CaptionLeftInterspace);
            // The default caption box starts after the scaled left interspace and leaves twice the
            // right gap free at the right edge.
            Rectangle CaptionRect = new Rectangle(this.DisplayRectangle.X + captionInterspace, this.DisplayRectangle.Y,
                this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, GetHeightFromParent());
            SolidBrush EnabledBrush;
            if (!EnabledState) {
                EnabledBrush = new SolidBrush(BstgService.NotEnabledColor);
            } else {
                EnabledBrush = new SolidBrush(Color.FromArgb(0, 21, 110));
            }

            // CurrFormat is shared between paints, and the helper-text branch sets it to Near.
            // Resetting it here keeps the next caption vertically centered.
            CurrFormat.LineAlignment = StringAlignment.Center;

            // This string is also reused below to pick the check box resources.
            string imageSizeString = "normal";
            if (isLargeSize()) {
                imageSizeString = "large";
                captionInterspace += GetSizeFromDpiInt(10);
                // Two-line layout: the bold caption sits in a band 10 high starting at Y+5. The
                // helper text starts 3 below the caption's bottom, is top-aligned, and fills the
                // rest of the height.
                if (HelperText != null && HelperText != "" && isFontBold()) {
                    CaptionRect = new Rectangle(this.DisplayRectangle.X + captionInterspace, this.DisplayRectangle.Y + 5,
                                        this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, 10);
                    e.Graphics.DrawString(Caption, ControlFontBold, EnabledBrush, CaptionRect, CurrFormat);
                    Rectangle HelperTextRect = new Rectangle(this.DisplayRectangle.X + captionInterspace, this.DisplayRectangle.Y +
                        CaptionRect.Bottom + 3, this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, this.Height - CaptionRect.Height - 3);
                    CurrFormat.LineAlignment = StringAlignment.Near;
                    e.Graphics.DrawString(HelperText, ControlFont, EnabledBrush, HelperTextRect, CurrFormat);


                } else {
                    // Without helper text, the large layout centers one caption line over the full
                    // height, in bold unless the entry is in the top-level list.
                    CaptionRect = new Rectangle(this.DisplayRectangle.X + captionInterspace, this.DisplayRectangle.Y,
                        this.DisplayRectangle.Width - captionInterspace - interspaceRight * 2, GetHeightFromParent());
                    if (isFontBold()) {
                        e.Graphics.DrawString(Caption, ControlFontBold, EnabledBrush, CaptionRect, CurrFormat);
                    } else {
                        e.Graphics.DrawString(Caption, ControlFont, EnabledBrush, CaptionRect, CurrFormat);
                    }
                }
            } else {
                // In the normal layout, when the entry is not hovered or is disabled, a gray rule
                // is drawn 12 scaled left of the caption and the image column is tinted. A
                // hovered, enabled entry shows the hover skin there instead.
                if (!IsMouseOver || !EnabledState) {
                    Pen linePen = new Pen(Color.FromArgb(197, 197, 197), 1);
                    Point[] points = new Point[2];

                    points[0] = new Point(CaptionRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y);
                    points[1] = new Point(CaptionRect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom);
                    e.Graphics.DrawLine(linePen, points[0], points[1]);
                    if (linePen != null) linePen.Dispose();

                    Rectangle menuRect = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, CaptionRect.Left
                         - GetSizeFromDpiInt(12), this.DisplayRectangle.Height);
                    SolidBrush CurrBrush1 = new SolidBrush(Color.FromArgb(233, 238, 238));
                    e.Graphics.FillRectangle(CurrBrush1, menuRect);
                    if (CurrBrush1 != null) CurrBrush1.Dispose();
                }

                e.Graphics.DrawString(Caption, ControlFont, EnabledBrush, CaptionRect, CurrFormat);
            }
            if (EnabledBrush != null) EnabledBrush.Dispose();

            // paint checkbox
            if (Checked && ToggleButton) {
                if (!EnabledState) {
                    // A disabled entry picks the "-enabled" resource variant; for example, a large
                    // disabled entry loads "box-large-enabled.bmp".
                    imageSizeString += "-enabled";
                }
                imageSizeString += ".bmp";
                myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuCheckBox.box-" + imageSizeString);
                Bitmap imageTemplate = new Bitmap(myStream);
                imageTemplate.MakeTransparent(Color.Magenta);
                // The box sits at the scaled left gap and is centered vertically. For example, a
                // 22 high control with an 18 high box puts its top at (22 - 18) / 2 = 2.
                DisplayRect = new Rectangle(this.DisplayRectangle.Left + GetSizeFromDpiInt(interspaceLeft),
                    Convert.ToInt32((this.DisplayRectangle.Height - GetSizeFromDpiInt(imageTemplate.Height)) / 2),
                    GetSizeFromDpiInt(imageTemplate.Width), GetSizeFromDpiInt(imageTemplate.Height));
                e.Graphics.DrawImage(imageTemplate, DisplayRect);
                imageTemplate.Dispose();

                if (image != null) {
                    // A custom image is drawn as an imageWidth square centered inside the box. It
                    // is converted to grayscale when the entry is disabled.
                    DisplayRect = new Rectangle(DisplayRect.Left + Convert.ToInt32((DisplayRect.Width - imageWidth) / 2), DisplayRect.Top + Convert.ToInt32((DisplayRect.Height - imageWidth) / 2), imageWidth, imageWidth);
                    if (EnabledState) {
                        e.Graphics.DrawImage(image, DisplayRect);
                    } else {
                        e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), DisplayRect);
                    }
                } else {
                    // Without a custom image, the checked glyph resource of the same size variant
                    // is centered in the box.
                    myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuCheckBox.checked-" + imageSizeString);
                    Bitmap imageTemplate1 = new Bitmap(myStream);
                    imageTemplate1.MakeTransparent(Color.Magenta);
                    Rectangle imageRect = new Rectangle(DisplayRect.Left + Convert.ToInt32((DisplayRect.Width - GetSizeFromDpiInt(imageTemplate1.Width)) / 2), DisplayRect.Top + Convert.ToInt32((DisplayRect.Height - GetSizeFromDpiInt(imageTemplate1.Height)) / 2),
                        GetSizeFromDpiInt(imageTemplate1.Width), GetSizeFromDpiInt(imageTemplate1.Height));
                    e.Graphics.DrawImage(imageTemplate1, imageRect);
                    imageTemplate1.Dispose();
                }
            } else if (image != null) {
                // When there is no check box, the image is placed at the scaled right gap from the
                // left edge and centered vertically.
                DisplayRect = new Rectangle(this.DisplayRectangle.X + GetSizeFromDpiInt(interspaceRight), (this.DisplayRectangle.Height - imageWidth) / 2, imageWidth, imageWidth);
                if (EnabledState) {
                    e.Graphics.DrawImage(image, DisplayRect);
                } else {
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), DisplayRect);
                }
            }
            base.OnPaint(e);
        }
        #endregion
    }
}
