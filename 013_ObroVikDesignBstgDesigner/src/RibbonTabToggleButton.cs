/*
 * Draws a toggleable ribbon button placeholder that lays itself out in one of two ways: inline
 * inside a ribbon group, group section or strip, or as a menu row when its parent is a
 * RibbonTabMenuSection (IsPopup). SetControlMinimumSize measures the caption, and for large menu
 * rows also the helper text, with a temporary Graphics to build MinimumSize, then calls
 * SetControlSize. SetControlSize either copies that minimum or, in a menu, stretches the width to
 * the parent's MinimumChildControlsWidth and works out the height again. OnPaint paints a
 * background chosen by hover, checked state and placement, then the image and text for the current
 * DisplayMode. The control owns a bold font that it releases in Dispose.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabToggleButton : BstgControl
    {
        /// <summary>
        /// Inline small-image layout: the icon size, the gap before and after the icon, the right
        /// padding after the caption, and the row height.
        /// </summary>
        internal const int ImageSizeMedium = 16;
        internal const int ImageInterspaceMedium = 3;
        internal const int CaptionRightIndentMedium = 6;
        internal const int HeightMedium = 20;

        /// <summary>
        /// Fixed inline size for ImageOnly mode.
        /// </summary>
        internal const int WidthSmall = 22;
        internal const int HeightSmall = 20;

        /// <summary>
        /// Inline large layout: the icon is placed TopImageInterspaceLarge below the top, the
        /// caption area starts TopCaptionInterspaceLarge down, and CaptionIndentLarge is the side
        /// margin.
        /// </summary>
        internal const int ImageSizeLarge = 32;
        internal const int HeightLarge = 69;
        internal const int CaptionIndentLarge = 2;
        internal const int TopImageInterspaceLarge = 5;
        internal const int TopCaptionInterspaceLarge = 38;

        /// <summary>
        /// Menu-row layout: caption insets, the default row height, and the width of the icon
        /// column in small-image rows.
        /// </summary>
        internal const int CaptionIndentMenu = 3;
        internal const int CaptionRightIndentMenu = 10;
        internal const int HeightMenu = 23;
        internal const int ImageSizeMenu16 = 22;
        
        /// <summary>
        /// Large-image menu rows: the icon column width, the icon's top offset, caption indents,
        /// the gap between caption and helper text, and heights. HeightPopupMenu32 is the least
        /// height such a row gets.
        /// </summary>
        internal const int ImageSizeMenu32 = 38;
        internal const int ImageTopIndent32 = 6;
        internal const int CaptionIndentMenu32 = 23;
        internal const int CaptionIndentPopupMenu32 = 4;
        internal const int HelperTextIndent = 2;
        internal const int HeightMenu32 = 24;
        internal const int HeightPopupMenu32 = 43;

        /// <summary>
        /// Used for large menu-row captions; created from ControlFont in the constructor, so it
        /// shares that family and size, and disposed in Dispose.
        /// </summary>
        private Font ControlFontBold;

        /// <summary>
        /// Compared with RibbonTabTextBox, this list also accepts the color picker, insert table
        /// and gallery types. RibbonTabMenuSection is added as a valid drop parent, which is what
        /// allows the popup layout to occur.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabToggleButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGalleryButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabTextBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabCheckBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabLabel));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabSpinner));

            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabColorPicker));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabInsertTable));

            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabSplitButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabDropDown));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabComboBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGallery));

            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGroupSection));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabStrip));

            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGroup));
            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabMenuSection));
            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGroupSection));
            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabStrip));
        }

        /// <summary>
        /// True only when the direct parent is a RibbonTabMenuSection. Every sizing and painting
        /// branch switches on this, so moving the control to another parent changes its whole
        /// layout.
        /// </summary>
        private bool IsPopup()
        {
            if (this.Parent != null && (this.Parent is RibbonTabMenuSection))
            {
                return true;
            }
            return false;
        }

        public RibbonTabToggleButton(RibbonTabView ParentView): base()
        {
            this.ParentRibbonTabView = ParentView;
            this.MinimumSize = new Size(0, 0);
            this.ControlFont = new Font("Segoe UI", 8F);
            this.ControlFontBold = new Font(this.ControlFont, FontStyle.Bold);

            // CurrFormat does not set NoWrap, so it wraps, and it trims at word boundaries. It is
            // used to measure and draw the two-line large caption and the helper text; the
            // single-line captions use their own NoWrap formats in OnPaint.
            this.CurrFormat = new StringFormat();
            this.CurrFormat.Alignment = StringAlignment.Near;
            this.CurrFormat.LineAlignment = StringAlignment.Near;
            this.CurrFormat.Trimming = StringTrimming.Word;

            // Doubled to 30 in SetControlMinimumSize, where it serves as the height limit for the
            // two-line inline large caption.
            this.OneLineHeight = 15;
            this.AllowedCloseMenuIfSelected = false;
            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = true;
            this.CheckedStateAllowed = true;

            this.SetControlMinimumSize();
            if (this.Parent != null)
            {
                (this.Parent as ObroVik.Design.BstgDesigner.BstgControl).BstgRecalcControls();
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Only the bold font created here is released before the base disposal runs.
            if (this.ControlFontBold != null)
            {
                this.ControlFontBold.Dispose();
            }
            this.ControlFontBold = null;
            base.Dispose (disposing);            
        }
        /// <summary>
        /// Returns the menu-row height. It checks the parent's DisplayMode, not this control's.
        /// Example: in a menu section shown as Image32AndCaption, a row gets GetSizeFromDpiInt(43);
        /// in any other section it gets GetSizeFromDpiInt(23).
        /// </summary>
        private int GetHeightFromParent()
        {
            int Height = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HeightMenu);
            if (this.IsPopup() && this.Parent != null && (this.Parent as ObroVik.Design.BstgDesigner.BstgControl).DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
            {
                Height = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HeightPopupMenu32);
            }
            return Height;
        }
        internal override void SetControlMinimumSize()
        {
            // This Graphics is used only for text measurement and is disposed at the end.
            // DisplayMode and placement combinations without a branch below, such as inline
            // CaptionOnly or a popup ImageOnly, leave MinimumSize as it was.
            Graphics grpx = this.CreateGraphics();
            if (!this.IsPopup())
            {
                if (this.DisplayMode == RibbonTabDisplayMode.ImageOnly)
                {
                    this.MinimumSize = new Size(this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.WidthSmall),
                                                this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HeightSmall));
                }
                else if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
                {
                    int imageSize = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMedium);
                    SizeF fSize = grpx.MeasureString(this.Caption, this.ControlFont);
                    // The +1 covers Convert.ToInt32 rounding the measured float down. Example with
                    // unscaled values: a 40-wide caption gives 40 + 1 + 16 + 3 + 6 = 66.
                    int width = Convert.ToInt32(fSize.Width) + 1 + imageSize + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageInterspaceMedium) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionRightIndentMedium);
                    this.MinimumSize = new Size(width, this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HeightMedium));
                }
                else if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
                {
                    int height = this.OneLineHeight * 2;
                    // The caption is measured against a height limit of two lines, so long
                    // captions are wrapped to two lines rather than widening the button.
                    SizeF fSize = BstgService.GetStringSizeByHeight(grpx, this.Caption, this.ControlFont, height, this.CurrFormat);
                    int width = Convert.ToInt32(fSize.Width) + 1 + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentLarge) * 2;
                    // The width is at least four indents plus the large icon (2*4 + 32 = 40
                    // unscaled), so a short caption still leaves room for the icon with margins.
                    // The height is fixed at HeightLarge.
                    width = Math.Max(width, this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentLarge) * 4 + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeLarge));
                    this.MinimumSize = new Size(width, this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HeightLarge));
                }
            }
            else
            {
                if (this.DisplayMode == RibbonTabDisplayMode.CaptionOnly)
                {
                    SizeF fSize = grpx.MeasureString(this.Caption, this.ControlFont);
                    // Example with unscaled values: a 50-wide caption gives 50 + 1 + 3 + 10 = 64,
                    // with the height taken from GetHeightFromParent.
                    int width = Convert.ToInt32(fSize.Width) + 1 + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentMenu) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionRightIndentMenu);
                    this.MinimumSize = new Size(width, this.GetHeightFromParent());
                }
                else if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
                {
                    SizeF fSize = grpx.MeasureString(this.Caption, this.ControlFont);
                    // Same as caption-only, plus the 22-unit icon column on the left.
                    int width = Convert.ToInt32(fSize.Width) + 1 + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentMenu) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionRightIndentMenu) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu16);
                    this.MinimumSize = new Size(width, this.GetHeightFromParent());
                }
                else if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
                {
                    // Large menu rows use two measuring passes. First, the helper text is wrapped
                    // to the width from BstgService.GetMaxWordLength, and maxWidth becomes the
                    // larger of that width and the bold caption on one line. Then both texts are
                    // measured again at maxWidth to get their wrapped heights.
                    SizeF fSizeHelpText = new SizeF(0, 0);
                    if (this.HelperText != null && this.HelperText != string.Empty)
                    {
                        fSizeHelpText = grpx.MeasureString(this.HelperText, this.ControlFont, BstgService.GetMaxWordLength(this.HelperText, grpx, this.ControlFont), this.CurrFormat);
                    }
                    SizeF fSizeCaption = grpx.MeasureString(this.Caption, this.ControlFontBold);
                    int maxWidth = Math.Max(Convert.ToInt32(fSizeCaption.Width) + 1, Convert.ToInt32(fSizeHelpText.Width) + 1);
                    if (this.HelperText != null && this.HelperText != string.Empty)
                    {
                        fSizeHelpText = grpx.MeasureString(this.HelperText, this.ControlFont, maxWidth, this.CurrFormat);
                    }
                    fSizeCaption = grpx.MeasureString(this.Caption, this.ControlFontBold, maxWidth, this.CurrFormat);
                    // Example: a caption 13 high and helper text 26 high give 13 + 26 + 2 = 41.
                    // Adding the icon top offset 6 and indent 4 gives 51, which is more than 43,
                    // so the row is 51 high (unscaled).
                    int oneLineHeight = Convert.ToInt32(fSizeHelpText.Height + fSizeCaption.Height + 2) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageTopIndent32) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentPopupMenu32);
                    int height = Math.Max(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HeightPopupMenu32, oneLineHeight);
                    // Example: maxWidth 100 gives 100 + 1 + 4 + 10 + 38 = 153 unscaled, which
                    // covers the icon column, the left caption indent and the right padding.
                    int width = maxWidth + 1 + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentPopupMenu32) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionRightIndentMenu) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu32);
                    this.MinimumSize = new Size(width, height);
                }
            }
            // Disposed before SetControlSize, which creates its own Graphics when it needs one.
            grpx.Dispose();
            this.SetControlSize();
        }
        internal override void SetControlSize()
        {
            // Inline controls keep exactly their minimum size.
            if (!this.IsPopup())
            {
                this.Size = new Size(this.MinimumSize.Width, this.MinimumSize.Height);
            }
            else
            {
                // Menu rows take the parent's MinimumChildControlsWidth, so all rows in a section
                // share one width; without a parent the width is 0.
                int width = 0;
                if (this.Parent != null)
                {
                    width = (this.Parent as ObroVik.Design.BstgDesigner.BstgControl).MinimumChildControlsWidth;
                }
                int height = this.MinimumSize.Height;
                // A large menu row can be wider than its minimum, so its height is computed again
                // with the helper text wrapped to the row width minus the icon column. Example: a
                // width of 200 wraps the helper text at 200 - 38 = 162 unscaled.
                if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
                {
                    Graphics grpx = this.CreateGraphics();
                    SizeF fSizeHelpText = new SizeF(0, 0);
                    int AvailWidth = width - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu32);
                    if (this.HelperText != null && this.HelperText != string.Empty)
                    {
                        fSizeHelpText = grpx.MeasureString(this.HelperText, this.ControlFont, AvailWidth, this.CurrFormat);
                    }
                    SizeF fSizeCaption = grpx.MeasureString(this.Caption, this.ControlFontBold);
                    grpx.Dispose();
                    int oneLineHeight = Convert.ToInt32(fSizeHelpText.Height + fSizeCaption.Height + 2) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageTopIndent32) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentPopupMenu32);
                    height = Math.Max(this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HeightPopupMenu32), oneLineHeight);
                }
                this.Size = new Size(width, height);
            }
            this.Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // A highlight is drawn only for an enabled control that is hovered or checked. Hover
            // alone uses the first fill and border pair, checked alone the third, and checked
            // while hovered the second.
            if ((this.IsMouseOver || this.Checked) && this.EnabledState)
            {
                Color clrBrush = Color.FromArgb(253, 238, 179);
                Color clrPen = Color.FromArgb(241, 196, 63);
                if (this.Checked && this.IsMouseOver)
                {
                    clrPen = Color.FromArgb(194, 138, 48);
                    clrBrush = Color.FromArgb(255, 237, 149);
                }
                else if (this.Checked)
                {
                    clrPen = Color.FromArgb(194, 130, 27);
                    clrBrush = Color.FromArgb(255, 216, 108);
                }
                System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(clrBrush);
                e.Graphics.FillRectangle(brush, this.DisplayRectangle);
                if (brush != null)
                {
                    brush.Dispose();
                }
                brush = null;
                Pen pen = new Pen(clrPen);
                // The width and height are reduced by 1 so that the border's right and bottom
                // lines stay inside the control.
                Rectangle r = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.Width - 1, this.Height - 1);
                e.Graphics.DrawRectangle(pen, r);
                if (pen != null)
                {
                    pen.Dispose();
                }
                pen = null;
            }
            else
            {
                if (!this.IsPopup())
                {
                    // This is the same shared ribbon-background gradient technique as
                    // RibbonTabTextBox: the BottomRectangle origin is mapped into local
                    // coordinates so adjacent controls continue one gradient.
                    if (this.Parent != null && ((this.Parent is RibbonTabGroup) || (this.Parent is RibbonTabGroupSection) || (this.Parent is RibbonTabStrip)))
                    {
                        Point p = this.PointToClient(this.ParentRibbonTabView.PointToScreen(new Point(this.ParentRibbonTabView.BottomRectangle.X, this.ParentRibbonTabView.BottomRectangle.Y)));
                        LinearGradientBrush brushRec = new LinearGradientBrush(new Rectangle(p.X, p.Y, this.ParentRibbonTabView.BottomRectangle.Width, this.ParentRibbonTabView.BottomRectangle.Height), Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
                        e.Graphics.FillRectangle(brushRec, this.DisplayRectangle);
                        if (brushRec != null)
                        {
                            brushRec.Dispose();
                        }
                        brushRec = null;
                    }
                }
                else
                {
                    System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                    e.Graphics.FillRectangle(brush, this.DisplayRectangle);
                    if (brush != null)
                    {
                        brush.Dispose();
                    }
                    brush = null;
                    // Small-image menu rows get a vertical separator line at the right edge of the
                    // icon column, x = GetSizeFromDpiInt(22).
                    if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
                    {
                        Pen pen = new Pen(Color.FromArgb(226, 228, 231));
                        e.Graphics.DrawLine(pen, new Point(this.DisplayRectangle.X + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu16), this.DisplayRectangle.Y), new Point(this.DisplayRectangle.X + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu16), this.DisplayRectangle.Bottom));
                        if (pen != null)
                        {
                            pen.Dispose();
                        }
                        pen = null;
                    }
                }
            }
            if (this.DisplayMode == RibbonTabDisplayMode.ImageOnly)
            {
                int imgSize = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMedium);
                // The icon is centred in the control. Example: a 22×20 control with a 16 icon is
                // offset by (22-16)/2 = 3 horizontally and (20-16)/2 = 2 vertically.
                // DrawImageUnscaledAndClipped keeps the image's own size and clips it to the
                // rectangle.
                System.Drawing.Rectangle rImage = new System.Drawing.Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - imgSize) / 2), this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - imgSize) / 2), imgSize, imgSize);
                if (this.image != null)
                {
                    e.Graphics.DrawImageUnscaledAndClipped(this.image, rImage);
                }
            }
            else if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
            {
                if (!this.IsPopup())
                {
                    int imgSize = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMedium);
                    // The icon sits ImageInterspaceMedium from the left and is centred vertically;
                    // the caption starts the same gap after the icon's right edge, single-line and
                    // vertically centred.
                    System.Drawing.Rectangle rImage = new System.Drawing.Rectangle(this.DisplayRectangle.X + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageInterspaceMedium), this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - imgSize) / 2), imgSize, imgSize);
                    if (this.image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(this.image, rImage);
                    }
                    System.Drawing.Rectangle rCaption = new System.Drawing.Rectangle(rImage.Right + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageInterspaceMedium), this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - rImage.Width - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageInterspaceMedium), this.DisplayRectangle.Height);
                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Near;
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(35, 39, 44));
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    e.Graphics.DrawString(this.Caption, this.ControlFont, brush, rCaption, format);
                    if (brush != null)
                    {
                        brush.Dispose();
                    }
                    brush = null;
                    if (format != null)
                    {
                        format.Dispose();
                    }
                    format = null;
                }
                else
                {
                    int imgSize = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMedium);
                    int imgWidth = imgSize;
                    int imgHeight = imgSize;
                    if (this.image != null)
                    {
                        // The rectangle is clamped to the image's own size when that is smaller,
                        // so a small image is not given a larger drawing area.
                        imgWidth = Math.Min(imgWidth, this.image.Size.Width);
                        imgHeight = Math.Min(imgHeight, this.image.Size.Height);
                    }
                    // The horizontal offset uses imgSize, not the clamped width, so the slot is
                    // centred in the 22-unit column: (22-16)/2 = 3. The +1 moves the icon one
                    // pixel down.
                    System.Drawing.Rectangle rImage = new System.Drawing.Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu16) - imgSize) / 2), this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - imgSize) / 2) + 1, imgWidth, imgHeight);
                    if (this.image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(this.image, rImage);
                    }
                    // The caption starts after the icon column plus CaptionIndentMenu. Its right
                    // padding uses CaptionRightIndentMedium.
                    System.Drawing.Rectangle rCaption = new System.Drawing.Rectangle(this.DisplayRectangle.X + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu16) + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentMenu), this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu16) - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionRightIndentMedium) - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentMenu), this.DisplayRectangle.Height);
                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Near;
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(35, 39, 44));
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    e.Graphics.DrawString(this.Caption, this.ControlFont, brush, rCaption, format);
                    if (brush != null)
                    {
                        brush.Dispose();
                    }
                    brush = null;
                    if (format != null)
                    {
                        format.Dispose();
                    }
                    format = null;
                }
            }
            else if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
            {
                if (!this.IsPopup())
                {
                    int imgSize = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeLarge);
                    int imgWidth = imgSize;
                    int imgHeight = imgSize;
                    if (this.image != null)
                    {
                        imgWidth = Math.Min(imgWidth, this.image.Size.Width);
                        imgHeight = Math.Min(imgHeight, this.image.Size.Height);
                    }
                    // The icon is centred horizontally and placed 5 units below the top. Example:
                    // a 40-wide button gives x = (40-32)/2 = 4.
                    System.Drawing.Rectangle rImage = new System.Drawing.Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - imgSize) / 2), this.DisplayRectangle.Y + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.TopImageInterspaceLarge), imgWidth, imgHeight);
                    if (this.image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(this.image, rImage);
                    }
                    // The caption box starts 38 units down, below the icon, with
                    // CaptionIndentLarge margins on both sides. Its text is centred, may wrap, and
                    // is trimmed at words.
                    System.Drawing.Rectangle rCaption = new System.Drawing.Rectangle(this.DisplayRectangle.X + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentLarge), this.DisplayRectangle.Y + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.TopCaptionInterspaceLarge), this.DisplayRectangle.Width - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentLarge) * 2, this.DisplayRectangle.Height - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.TopCaptionInterspaceLarge));
                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.Word;
                    System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(35, 39, 44));
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    e.Graphics.DrawString(this.Caption, this.ControlFont, brush, rCaption, format);
                    if (brush != null)
                    {
                        brush.Dispose();
                    }
                    brush = null;
                    if (format != null)
                    {
                        format.Dispose();
                    }
                    format = null;
                }
                else
                {
                    int imgSize = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeLarge);
                    int imgWidth = imgSize;
                    int imgHeight = imgSize;
                    if (this.image != null)
                    {
                        imgWidth = Math.Min(imgWidth, this.image.Size.Width);
                        imgHeight = Math.Min(imgHeight, this.image.Size.Height);
                    }
                    // The icon is centred in the 38-unit column, (38-32)/2 = 3, and placed
                    // ImageTopIndent32 below the top.
                    System.Drawing.Rectangle rImage = new System.Drawing.Rectangle(this.DisplayRectangle.X + Convert.ToInt32((this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu32) - imgSize) / 2), this.DisplayRectangle.Y + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageTopIndent32), imgWidth, imgHeight);
                    if (this.image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(this.image, rImage);
                    }
                    System.Drawing.Rectangle rCaption = new System.Drawing.Rectangle(this.DisplayRectangle.X + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu32), this.DisplayRectangle.Y + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageTopIndent32), this.DisplayRectangle.Width - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.ImageSizeMenu32), this.DisplayRectangle.Height);
                    System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(76, 83, 92));
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    // No StringFormat is passed, so the bold caption uses the default format: it
                    // wraps within rCaption and is aligned to the top left.
                    e.Graphics.DrawString(this.Caption, this.ControlFontBold, brush, rCaption);
                    if (this.HelperText != null && this.HelperText != string.Empty)
                    {
                        // The caption is measured again at the caption box width with CurrFormat,
                        // so the helper text starts below however many lines the caption wrapped
                        // to, plus 1 and HelperTextIndent.
                        SizeF fSize = e.Graphics.MeasureString(this.Caption, this.ControlFontBold, rCaption.Width, this.CurrFormat);
                        rCaption.Y = rCaption.Y + Convert.ToInt32(fSize.Height) + 1 + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HelperTextIndent);
                        rCaption.Height = this.DisplayRectangle.Height - Convert.ToInt32(fSize.Height) - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.HelperTextIndent);
                        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        e.Graphics.DrawString(this.HelperText, this.ControlFont, brush, rCaption, this.CurrFormat);
                    }

                    if (brush != null)
                    {
                        brush.Dispose();
                    }
                    brush = null;
                }
            }
            else if (this.DisplayMode == RibbonTabDisplayMode.CaptionOnly)
            {
                // Caption-only rows draw one vertically centred line after CaptionIndentMenu. The
                // right padding is CaptionRightIndentMedium, and the same rectangle is used inline
                // and in menus.
                System.Drawing.Rectangle rCaption = new System.Drawing.Rectangle(this.DisplayRectangle.X + this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentMenu), this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionIndentMenu) - this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabToggleButton.CaptionRightIndentMedium), this.DisplayRectangle.Height);
                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Near;
                format.FormatFlags = StringFormatFlags.NoWrap;
                System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(35, 39, 44));
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(this.Caption, this.ControlFont, brush, rCaption, format);
                
                if (brush != null)
                {
                    brush.Dispose();
                }
                brush = null;
                if (format != null)
                {
                    format.Dispose();
                }
                format = null;
            }
            // Calling base last raises the Paint event after all custom drawing.
            base.OnPaint(e);
        }
    }
}
