/*
 * Draws and sizes a check-box item for the designer's office-menu surface. The item picks a normal
 * or large layout, and a bold or regular caption, by inspecting its parent RibbonOfficeMenuItems
 * and that parent's ParentMenu. The isLargeSize and isFontBold checks hold this logic, and every
 * sizing and painting step consults them. SetControlMinimumSize measures the caption and helper
 * text, stores the result as MinimumSize, then calls SetControlSize, which widens the item to
 * match the parent's MinimumChildControlsWidth. OnPaint draws a hover background from embedded
 * bitmaps, then the caption and optional helper text, and finally the check images when Checked is
 * set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Xml.Serialization;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonOfficeMenuCheckBox : BstgControl
    {
        /// <summary>
        /// Bold variant of ControlFont at the same DPI-scaled size. It is used for large-layout
        /// captions and released in Dispose.
        /// </summary>
        private Font ControlFontBold;

        /// <summary>
        /// Registers the control types this item may be reordered among during drag and drop. Only
        /// RibbonOfficeMenuItems is listed as a type that can host it.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            this.DragAndDropShuffles.Add(typeof(RibbonOfficeMenuButton));
            this.DragAndDropShuffles.Add(typeof(RibbonOfficeMenuSeparator));
            this.DragAndDropShuffles.Add(typeof(RibbonOfficeMenuCheckBox));
            this.DragAndDropShuffles.Add(typeof(RibbonOfficeMenuItems));
            this.DragAndDropShuffles.Add(typeof(RibbonOfficeMenuGallery));
            this.DragAndDropParents.Add(typeof(RibbonOfficeMenuItems));
        }

        public RibbonOfficeMenuCheckBox(RibbonOfficeMenuView ParentView)
        {
            // The item belongs to an office menu view, so the other two parent view references are
            // cleared and only ParentOfficeMenuView is set.
            this.ParentBstgView = null;
            this.ParentRibbonView = null;
            this.ParentOfficeMenuView = ParentView;

            // Starts with no minimum, so SetControlMinimumSize at the end of the constructor can
            // compute one from the fonts and format set below.
            this.MinimumSize = new Size(0, 0);

            // Space left of the caption that holds the check box area. OnPaint scales it by DPI,
            // while SetControlMinimumSize adds it unscaled.
            this.CaptionLeftInterspace = 35;

            this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5F));
            // Shared format: left-aligned, vertically centered and trimmed at word boundaries.
            // OnPaint switches LineAlignment to Near for helper text and sets it back to Center at
            // the start of every paint.
            this.CurrFormat = new StringFormat();
            this.CurrFormat.Alignment = StringAlignment.Near;
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            this.CurrFormat.Trimming = StringTrimming.Word;
            this.ControlFontBold = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5F), FontStyle.Bold);

            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = true;
            this.CheckedStateAllowed = true;
            this.AllowedCloseMenuIfSelected = false;
            this.EnabledStateAllowed = true;
            // Runs last because measuring needs the fonts and format. No Parent exists yet, so
            // text measurement is skipped, and the width falls back to the 82-pixel floor and the
            // height to the normal 22.
            this.SetControlMinimumSize();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the bold font is released here; ControlFont is not touched before the base
            // Dispose call.
            if (this.ControlFontBold != null)
            {
                this.ControlFontBold.Dispose();
                this.ControlFontBold = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns false only when the parent is a RibbonOfficeMenuItems whose ParentMenu is a
        /// RibbonOfficeMenuView. Items directly in the view's list therefore get a regular caption,
        /// while nested items, or items with no parent, get bold.
        /// </summary>
        private bool isFontBold()
        {
            bool ReturnValue = true;
            if (this.Parent != null)
            {
                RibbonOfficeMenuItems p = this.Parent as RibbonOfficeMenuItems;
                if (p != null && p.ParentMenu != null && p.ParentMenu as RibbonOfficeMenuView != null)
                {
                    ReturnValue = false;
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Large layout applies when the parent RibbonOfficeMenuItems has ItemSize Large. It also
        /// applies when that parent's ParentMenu is a RibbonOfficeMenuItems with ItemSize Large, or
        /// is a RibbonOfficeMenuView. A missing or differently typed parent gives the normal
        /// layout.
        /// </summary>
        private bool isLargeSize()
        {
            bool Result = false;
            if (this.Parent != null)
            {
                RibbonOfficeMenuItems p = this.Parent as RibbonOfficeMenuItems;
                if (p != null)
                {
                    if (p.ItemSize == ItemSizesEnum.Large)
                    {
                        Result = true;
                    }
                    else
                    {
                        if (p.ParentMenu != null)
                        {
                            if (p.ParentMenu as RibbonOfficeMenuItems != null && (p.ParentMenu as RibbonOfficeMenuItems).ItemSize == ItemSizesEnum.Large)
                            {
                                Result = true;
                            }
                            if (p.ParentMenu as RibbonOfficeMenuView != null)
                            {
                                Result = true;
                            }
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Height is 22 DPI-scaled pixels for the normal layout and 44 for the large one. A large
        /// item with non-empty helper text and a bold caption gets 8 more, so two text rows fit.
        /// For example, if the DPI helpers return their input unchanged, such an item is 44 + 8 =
        /// 52 tall. Items directly in the view are large but not bold, so they never get the extra
        /// 8.
        /// </summary>
        private int GetHeightFromParent()
        {
            int Result = Convert.ToInt32(this.GetSizeFromDpi(22F));
            if (this.isLargeSize())
            {
                Result = Convert.ToInt32(this.GetSizeFromDpi(44F));

                if (this.HelperText != null && this.HelperText != "" && this.isFontBold())
                {
                    Result += this.GetSizeFromDpiInt(8);
                }
            }
            return Result;
        }

        internal override void SetControlMinimumSize()
        {
            // Temporary Graphics used only for measuring text; it is disposed before
            // SetControlSize runs.
            Graphics g = this.CreateGraphics();

            int ButtonSize = this.GetSizeFromDpiInt(22);

            SizeF captionSize = new SizeF();

            SizeF helperTextSize = new SizeF(0.0F, 0.0F);
            if (this.Parent != null)
            {
                if (this.isLargeSize())
                {
                    // Large layout widens the reserved button area by 10 unscaled pixels.
                    ButtonSize += 10;

                    if (this.Caption != null)
                    {
                        // In the large layout the caption is measured in the bold font even when
                        // isFontBold is false, limited to one line height plus 5.
                        captionSize = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFontBold, (this.OneLineHeight + this.GetSizeFromDpiInt(5)), this.CurrFormat);
                    }

                    // Helper text is measured against two line heights plus 5, and only when the
                    // caption is bold. Unlike GetHeightFromParent, this check does not exclude an
                    // empty string.
                    if (this.HelperText != null && this.isFontBold())
                    {
                        helperTextSize = BstgService.GetStringSizeByHeight(g, this.HelperText, this.ControlFont, ((this.OneLineHeight * 2) + this.GetSizeFromDpiInt(5)), this.CurrFormat);
                    }
                }
                else
                {
                    // Normal layout measures the caption in the regular font with a one-line
                    // height limit.
                    captionSize = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFont, (this.OneLineHeight + this.GetSizeFromDpiInt(5)), this.CurrFormat);
                }
            }

            // Width is the largest of three values: caption width plus left space plus button
            // area, helper text width plus the same, and a floor of 82 scaled pixels. Example: a
            // caption 100 wide, space 35 and button 22 give 157, which is above the floor.
            int WidthSize = Math.Max(Convert.ToInt32(captionSize.Width) + this.CaptionLeftInterspace + ButtonSize, this.GetSizeFromDpiInt(82));
            WidthSize = Math.Max(WidthSize, Convert.ToInt32(helperTextSize.Width) + this.CaptionLeftInterspace + ButtonSize);

            // Height comes from GetHeightFromParent, not from the measured text heights.
            this.MinimumSize = new Size(WidthSize, this.GetHeightFromParent());

            g.Dispose();

            // Applies the new minimum right away, so the actual Size follows it.
            this.SetControlSize();
        }

        /// <summary>
        /// Sets the width to the larger of this item's minimum width and the parent's
        /// MinimumChildControlsWidth, so items in one parent get at least that shared width. Height
        /// is always the minimum height. The parent is cast to BstgControl when present.
        /// </summary>
        internal override void SetControlSize()
        {
            int ParentWidthSize = 0;
            if (this.Parent != null)
            {
                ParentWidthSize = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }
            ParentWidthSize = Math.Max(this.MinimumSize.Width, ParentWidthSize);

            this.Size = new Size(ParentWidthSize, this.MinimumSize.Height);
            this.Invalidate();
        }

        /// <summary>
        /// Paint order is: white background, hover skin, caption and helper text, then the check
        /// images on top, and the base painting last.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush BackBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(BackBrush, this.DisplayRectangle);
            if (BackBrush != null)
            {
                BackBrush.Dispose();
            }

            // The hover skin is drawn only for enabled items under the mouse. It is built from
            // left, right and center bitmaps chosen by layout size.
            if (this.IsMouseOver && this.EnabledState)
            {
                string sfx = "normal.bmp";
                if (this.isLargeSize())
                {
                    sfx = "large.bmp";
                }

                Stream VisualStyle_left = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.left-" + sfx);
                Bitmap VisualStyleImg_left = new Bitmap(VisualStyle_left);
                // The left cap keeps its DPI-scaled bitmap width and stretches to the full control
                // height.
                Rectangle srcRectLeft = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.GetSizeFromDpiInt(VisualStyleImg_left.Size.Width), this.DisplayRectangle.Height);
                e.Graphics.DrawImage(VisualStyleImg_left, srcRectLeft);
                if (VisualStyle_left != null)
                {
                    VisualStyle_left.Dispose();
                }
                VisualStyleImg_left.Dispose();

                Stream VisualStyle_right = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.right-" + sfx);
                Bitmap VisualStyleImg_right = new Bitmap(VisualStyle_right);
                // The right cap is anchored to the right edge by subtracting its scaled width from
                // Right.
                Rectangle srcRectRight = new Rectangle(this.DisplayRectangle.Right - this.GetSizeFromDpiInt(VisualStyleImg_right.Size.Width), this.DisplayRectangle.Top, this.GetSizeFromDpiInt(VisualStyleImg_right.Size.Width), this.DisplayRectangle.Height);
                e.Graphics.DrawImage(VisualStyleImg_right, srcRectRight);
                if (VisualStyle_right != null)
                {
                    VisualStyle_right.Dispose();
                }
                VisualStyleImg_right.Dispose();

                Stream VisualStyle_center = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.center-" + sfx);
                Bitmap VisualStyleImg_center = new Bitmap(VisualStyle_center);
                // The center piece fills the gap between the two caps, so the skin stretches to
                // any control width.
                Rectangle srcRectCenter = new Rectangle(srcRectLeft.Right, this.DisplayRectangle.Top, this.DisplayRectangle.Width - srcRectLeft.Width - srcRectRight.Width, this.DisplayRectangle.Height);
                e.Graphics.DrawImage(VisualStyleImg_center, srcRectCenter);
                if (VisualStyle_center != null)
                {
                    VisualStyle_center.Dispose();
                }
                VisualStyleImg_center.Dispose();
            }

            Rectangle BoxRectangle = new Rectangle();

            // BoxLeftFit offsets the check box from the left edge, and twice BoxRightMargin is
            // trimmed from every caption width.
            int BoxRightMargin = 0;
            int BoxLeftFit = 0;
            if (this.isLargeSize())
            {
                BoxRightMargin = 7;
                BoxLeftFit = 3;
            }
            else
            {
                BoxRightMargin = 4;
                BoxLeftFit = 1;
            }

            // Default full-height caption area; the normal layout uses it unchanged.
            int captionLeft = this.GetSizeFromDpiInt(this.CaptionLeftInterspace);
            Rectangle captionRectangle = new Rectangle(this.DisplayRectangle.X + captionLeft,
            this.DisplayRectangle.Y,
            this.DisplayRectangle.Width - captionLeft - (BoxRightMargin * 2),
            this.GetHeightFromParent());

            SolidBrush textBrush;
            if (!this.EnabledState)
            {
                textBrush = new SolidBrush(BstgService.NotEnabledColor);
            }
            else
            {
                textBrush = new SolidBrush(Color.FromArgb(0, 21, 110));
            }

            // Reset needed because a previous paint's helper-text branch leaves alignment at Near.
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            // Selects the check bitmap set; a suffix and extension are appended below to form the
            // resource name.
            string sfx2 = "normal";
            if (this.isLargeSize())
            {
                sfx2 = "large";

                // The large layout shifts all text 10 more scaled pixels to the right.
                captionLeft += this.GetSizeFromDpiInt(10);

                if (this.HelperText != null && this.HelperText != "" && this.isFontBold())
                {
                    // Two-row layout: a bold caption in a 10-pixel band 5 pixels from the top,
                    // with helper text below it in the regular font, top-aligned, filling the rest
                    // of the height.
                    captionRectangle = new Rectangle(this.DisplayRectangle.X + captionLeft,
                    this.DisplayRectangle.Y + 5,
                    this.DisplayRectangle.Width - captionLeft - (BoxRightMargin * 2),
                    10);

                    e.Graphics.DrawString(this.Caption, this.ControlFontBold, textBrush, captionRectangle, this.CurrFormat);

                    Rectangle helperTextRectangle = new Rectangle(this.DisplayRectangle.X + captionLeft,
                    this.DisplayRectangle.Y + captionRectangle.Bottom + 3,
                    this.DisplayRectangle.Width - captionLeft - (BoxRightMargin * 2),
                    this.Height - captionRectangle.Height - 3);

                    this.CurrFormat.LineAlignment = StringAlignment.Near;
                    e.Graphics.DrawString(this.HelperText, this.ControlFont, textBrush, helperTextRectangle, this.CurrFormat);
                }
                else
                {
                    captionRectangle = new Rectangle(this.DisplayRectangle.X + captionLeft,
                    this.DisplayRectangle.Y,
                    this.DisplayRectangle.Width - captionLeft - (BoxRightMargin * 2),
                    this.GetHeightFromParent());

                    // Single-row large layout: the caption is bold unless the item sits directly
                    // in the office menu view's list.
                    if (this.isFontBold())
                    {
                        e.Graphics.DrawString(this.Caption, this.ControlFontBold, textBrush, captionRectangle, this.CurrFormat);
                    }
                    else
                    {
                        e.Graphics.DrawString(this.Caption, this.ControlFont, textBrush, captionRectangle, this.CurrFormat);
                    }
                }
            }
            else
            {
                // When the item is not showing the hover skin, the normal layout draws a gray
                // separator 12 scaled pixels left of the caption and tints the strip to its left.
                if (!this.IsMouseOver || !this.EnabledState)
                {
                    Pen separatePen = new Pen(Color.FromArgb(197, 197, 197), 1F);

                    Point[] FirstVerticalLine = new Point[2];
                    FirstVerticalLine[0] = new Point(captionRectangle.Left - this.GetSizeFromDpiInt(12), this.DisplayRectangle.Y);
                    FirstVerticalLine[1] = new Point(captionRectangle.Left - this.GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom);
                    e.Graphics.DrawLine(separatePen, FirstVerticalLine[0], FirstVerticalLine[1]);

                    if (separatePen != null)
                    {
                        separatePen.Dispose();
                    }

                    Rectangle VirturalRectangle = new Rectangle(this.DisplayRectangle.X,
                        this.DisplayRectangle.Y,
                        captionRectangle.Left - this.GetSizeFromDpiInt(12),
                        this.DisplayRectangle.Height);

                    SolidBrush VirtualBackBrush = new SolidBrush(Color.FromArgb(233, 238, 238));
                    e.Graphics.FillRectangle(VirtualBackBrush, VirturalRectangle);
                    if (VirtualBackBrush != null)
                    {
                        VirtualBackBrush.Dispose();
                    }
                }
                // The normal layout always draws the caption in the regular font.
                e.Graphics.DrawString(this.Caption, this.ControlFont, textBrush, captionRectangle, this.CurrFormat);
            }

            if (textBrush != null)
            {
                textBrush.Dispose();
            }

            // Check images are drawn only when Checked, so unchecked items show no box at all.
            if (this.Checked)
            {
                if (!this.EnabledState)
                {
                    // A disabled item appends "-enabled" to the name. Resource names therefore
                    // become, for example, box-normal-enabled.bmp when disabled and box-normal.bmp
                    // when enabled.
                    sfx2 += "-enabled";
                }
                sfx2 += ".bmp";

                Stream VisualStyle_checkBox = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuCheckBox.box-" + sfx2);
                Bitmap VisualStyleImg_checkBox = new Bitmap(VisualStyle_checkBox);
                // Magenta pixels become transparent so the painted background shows through.
                VisualStyleImg_checkBox.MakeTransparent(Color.Magenta);
                // The box is centered vertically in the control and placed BoxLeftFit pixels from
                // the left edge.
                BoxRectangle = new Rectangle(this.DisplayRectangle.Left + BoxLeftFit,
                    (int)((this.DisplayRectangle.Height - this.GetSizeFromDpiInt(VisualStyleImg_checkBox.Height)) / 2),
                    this.GetSizeFromDpiInt(VisualStyleImg_checkBox.Width),
                    this.GetSizeFromDpiInt(VisualStyleImg_checkBox.Height));
                e.Graphics.DrawImage(VisualStyleImg_checkBox, BoxRectangle);
                VisualStyleImg_checkBox.Dispose();

                Stream VisualStyle_checkBoxIn = Assembly.GetExecutingAssembly().
                    GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuCheckBox.checked-" + sfx2);
                Bitmap VisualStyleImg_checkBoxIn = new Bitmap(VisualStyle_checkBoxIn);
                VisualStyleImg_checkBoxIn.MakeTransparent(Color.Magenta);
                // The check mark is centered in the box by halving the size difference. For
                // example, a box 16 wide and a mark 10 wide give a 3-pixel offset.
                Rectangle BoxInRect = new Rectangle(BoxRectangle.Left + (int)((BoxRectangle.Width - this.GetSizeFromDpiInt(VisualStyleImg_checkBoxIn.Width)) / 2),
                    BoxRectangle.Top + (int)((BoxRectangle.Height - this.GetSizeFromDpiInt(VisualStyleImg_checkBoxIn.Height)) / 2),
                    this.GetSizeFromDpiInt(VisualStyleImg_checkBoxIn.Width),
                    this.GetSizeFromDpiInt(VisualStyleImg_checkBoxIn.Height));
                e.Graphics.DrawImage(VisualStyleImg_checkBoxIn, BoxInRect);
                VisualStyleImg_checkBoxIn.Dispose();
            }

            // Base painting runs last, after all of this item's own drawing.
            base.OnPaint(e);
        }
    }
}
