/*
 * Draws and sizes a menu entry for a ribbon menu designer, either as a small one-line row or as a
 * large row with a bold caption and optional helper text below it. isLargeSize picks the form from
 * the parent RibbonMenuItems or that parent's ParentMenu. That choice drives the height rule in
 * GetHeightFromParent, the text measuring in SetControlMinimumSize and the layout in OnPaint.
 * SetControlMinimumSize sets MinimumSize and then always calls SetControlSize, which widens the
 * control to the parent's MinimumChildControlsWidth and invalidates it. OnPaint paints the
 * background, hover highlight and text, then either a check box holding the image or a check glyph
 * (when ToggleButton is set and Checked), or just the image.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using ObroVik.Design.DragDrop;

namespace ObroVik.Design.BstgDesigner {
    public class RibbonMenuButton : BstgControl {
        /// <summary>
        /// Bold variant of the caption font, used only for captions in the large form; created in
        /// the constructor and released in Dispose.
        /// </summary>
        Font ControlFontBold;
        /// <summary>
        /// Backing field for ToggleButton; OnPaint draws the check box only when this and Checked
        /// are both true.
        /// </summary>
        bool toggleButton;

        /// <summary>
        /// Registers the five ribbon menu item types in DragAndDropShuffles and RibbonMenuItems as
        /// the one type in DragAndDropParents, for the base drag-and-drop handling.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists() {
            DragAndDropShuffles.Add(typeof(RibbonMenuButton));
            DragAndDropShuffles.Add(typeof(RibbonMenuSeparator));
            DragAndDropShuffles.Add(typeof(RibbonMenuCheckBox));
            DragAndDropShuffles.Add(typeof(RibbonMenuItems));
            DragAndDropShuffles.Add(typeof(RibbonMenuGallery));
            DragAndDropParents.Add(typeof(RibbonMenuItems));
        }
        public bool ToggleButton {
            get {
                return toggleButton;
            }
            set {
                // Assigning the same value returns early, so no repaint is queued; a real change
                // invalidates because the check box drawing in OnPaint depends on this flag.
                if (toggleButton == value) {
                    return;
                }

                toggleButton = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The control belongs to a ribbon view, so ParentBstgView is cleared and ParentRibbonView
        /// set. Fonts and the StringFormat are created before SetControlMinimumSize runs, because
        /// it measures text with them.
        /// </summary>
        public RibbonMenuButton(RibbonMenuView ParentView) {
            this.ParentBstgView = null;
            this.ParentRibbonView = ParentView;

            this.MinimumSize = new Size(0, 0);

            // Horizontal space reserved left of the caption for the image or check box; OnPaint
            // scales it with GetSizeFromDpiInt, while the width calculation adds it unscaled.
            this.CaptionLeftInterspace = 35;

            this.ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5F));
            this.CurrFormat = new StringFormat();
            this.CurrFormat.Alignment = StringAlignment.Near;
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            // CurrFormat is shared by measuring and painting; OnPaint changes its LineAlignment
            // and resets it at the start of each text layout.
            this.CurrFormat.Trimming = StringTrimming.Word;
            this.ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5F), FontStyle.Bold);

            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = true;
            this.AllowedCloseMenuIfSelected = false;
            EnabledStateAllowed = true;
            CheckedStateAllowed = true;
            // Parent is still null here, so no text is measured: width becomes max(35 +
            // GetSizeFromDpiInt(22), 82) and height comes from the small-form rule.
            SetControlMinimumSize();
        }

        /// <summary>
        /// Releases the bold font and clears the field so a second Dispose call skips it, then lets
        /// the base class dispose the rest.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (ControlFontBold != null) {
                ControlFontBold.Dispose();
                ControlFontBold = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// True when the direct parent is a RibbonMenuItems with ItemSize Large, or when that
        /// parent's ParentMenu is a RibbonMenuItems with ItemSize Large; false with no parent or a
        /// parent of another type. It is re-evaluated on every call, so reparenting changes layout
        /// at the next sizing or paint.
        /// </summary>
        bool isLargeSize() {
            bool result = false;
            if (this.Parent != null) {
                RibbonMenuItems parentControl = this.Parent as RibbonMenuItems;
                if (parentControl != null) {
                    if (parentControl.ItemSize == ItemSizesEnum.Large) {
                        result = true;
                    }
                    else {
                        if (parentControl.ParentMenu != null && parentControl.ParentMenu is RibbonMenuItems && (parentControl.ParentMenu as RibbonMenuItems).ItemSize == ItemSizesEnum.Large) {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Small form is GetSizeFromDpi(22) high; large form is GetSizeFromDpi(44), plus
        /// GetSizeFromDpiInt(8) when there is non-empty helper text to fit a second line.
        /// </summary>
        int GetHeightFromParent() {
            int result = Convert.ToInt32(GetSizeFromDpi(22));
            if (isLargeSize()) {
                result = Convert.ToInt32(GetSizeFromDpi(44));
                if (HelperText != null && HelperText != "") {
                    result += GetSizeFromDpiInt(8);
                }
            }
            return result;
        }

        /// <summary>
        /// Measures the caption, and in the large form the helper text, with
        /// BstgService.GetStringSizeByHeight, stores MinimumSize, then calls SetControlSize so Size
        /// follows at once.
        /// </summary>
        internal override void SetControlMinimumSize() {
            Graphics g = CreateGraphics();
            // Fixed extra width added to the measured text; the large form adds 10 more.
            int AddMinWidth = GetSizeFromDpiInt(22);
            SizeF MinCaption = new SizeF();
            SizeF MinHelper = new SizeF(0, 0);
            if (this.Parent != null) {
                if (isLargeSize()) {
                    AddMinWidth += 10;
                    if (Caption != null) {
                        // Large form measures the caption in the bold font within one line height
                        // plus 5 scaled pixels, and the helper text in the regular font within two
                        // line heights, so it may wrap onto two lines.
                        MinCaption = BstgService.GetStringSizeByHeight(g, Caption, ControlFontBold, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                    }
                    if (HelperText != null) {
                        MinHelper = BstgService.GetStringSizeByHeight(g, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                    }
                }
                else {
                    MinCaption = BstgService.GetStringSizeByHeight(g, Caption, ControlFont, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                }
            }
            // Width is the widest of caption plus margins, helper text plus margins, and 82.
            // Example, if GetSizeFromDpiInt(22) returns 22 in the small form: a caption measured
            // 60 wide gives max(60 + 35 + 22, 82) = 117.
            int MinWidth = Math.Max(Convert.ToInt32(MinCaption.Width) + CaptionLeftInterspace + AddMinWidth, 82);
            MinWidth = Math.Max(MinWidth, Convert.ToInt32(MinHelper.Width) + CaptionLeftInterspace + AddMinWidth);
            // Height ignores the measured text and comes only from GetHeightFromParent.
            MinimumSize = new Size(MinWidth, GetHeightFromParent());
            g.Dispose();

            SetControlSize();
        }

        /// <summary>
        /// Widens the control to the parent's MinimumChildControlsWidth when that exceeds its own
        /// minimum width, keeping the minimum height; MinimumSize 117 wide and a parent value of
        /// 150 give a width of 150.
        /// </summary>
        internal override void SetControlSize() {
            int MinWidth = 0;
            if (this.Parent != null) {
                MinWidth = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }
            MinWidth = Math.Max(MinimumSize.Width, MinWidth);
            Size = new Size(MinWidth, MinimumSize.Height);

            Invalidate();
        }

        /// <summary>
        /// Paints in layers: white background, hover highlight, caption text, then check box and
        /// image on top; base.OnPaint runs last.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            SolidBrush b = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(b, DisplayRectangle);
            if (b != null) {
                b.Dispose();
            }

            SolidBrush texBrush;
            Rectangle imageRect = new Rectangle();

            // Highlight only while the pointer is over an enabled control: a yellow fill inset by
            // 2 pixels, gradient bands at top and bottom, and two outlines.
            if (IsMouseOver && EnabledState) {
                Color yellow = Color.FromArgb(254, 228, 134);
                Color yellowtrans = Color.FromArgb(243, 207, 85);
                Color white = Color.FromArgb(255, 255, 255);

                texBrush = new SolidBrush(yellow);
                Rectangle rect = new Rectangle(DisplayRectangle.X + 2, DisplayRectangle.Y + 2, DisplayRectangle.Width - 4, DisplayRectangle.Height - 4);
                e.Graphics.FillRectangle(texBrush, rect);

                // Each gradient band is Height / 3.5 rounded to nearest: a height of 22 gives 6, a
                // height of 44 gives 13.
                int gradWidth = Convert.ToInt32(DisplayRectangle.Height / 3.5);
                // Bottom band runs from the base yellow down to white; the brush rectangle is one
                // pixel taller than the filled band.
                LinearGradientBrush grad = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - gradWidth - 1, DisplayRectangle.Width, gradWidth + 1), yellow, white, LinearGradientMode.Vertical);
                Rectangle downpanelRect = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - gradWidth, DisplayRectangle.Width, gradWidth);
                e.Graphics.FillRectangle(grad, downpanelRect);

                // Top band runs from a paler yellow down into the base yellow.
                grad = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, gradWidth + 1), Color.FromArgb(254, 240, 185), yellow, LinearGradientMode.Vertical);
                downpanelRect = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, gradWidth);
                e.Graphics.FillRectangle(grad, downpanelRect);

                Pen surroundLinePen = new Pen(yellowtrans, 1);
                // Nine points trace a closed outline with 2-pixel diagonal corners along the
                // control edge; the second set below repeats it one pixel further in, in white.
                Point[] pointsDown = new Point[9];
                pointsDown[0] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Y);
                pointsDown[1] = new Point(DisplayRectangle.Right - 3, DisplayRectangle.Y);
                pointsDown[2] = new Point(DisplayRectangle.Right - 1, DisplayRectangle.Y + 2);
                pointsDown[3] = new Point(DisplayRectangle.Right - 1, DisplayRectangle.Bottom - 3);
                pointsDown[4] = new Point(DisplayRectangle.Right - 3, DisplayRectangle.Bottom - 1);
                pointsDown[5] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Bottom - 1);
                pointsDown[6] = new Point(DisplayRectangle.X, DisplayRectangle.Bottom - 3);
                pointsDown[7] = new Point(DisplayRectangle.X, DisplayRectangle.Y + 2);
                pointsDown[8] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Y);
                e.Graphics.DrawLines(surroundLinePen, pointsDown);
                surroundLinePen = new Pen(white, 1);
                pointsDown = new Point[9];
                pointsDown[0] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
                pointsDown[1] = new Point(DisplayRectangle.Right - 4, DisplayRectangle.Y + 1);
                pointsDown[2] = new Point(DisplayRectangle.Right - 2, DisplayRectangle.Y + 3);
                pointsDown[3] = new Point(DisplayRectangle.Right - 2, DisplayRectangle.Bottom - 4);
                pointsDown[4] = new Point(DisplayRectangle.Right - 4, DisplayRectangle.Bottom - 2);
                pointsDown[5] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Bottom - 2);
                pointsDown[6] = new Point(DisplayRectangle.X + 1, DisplayRectangle.Bottom - 4);
                pointsDown[7] = new Point(DisplayRectangle.X + 1, DisplayRectangle.Y + 3);
                pointsDown[8] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
                e.Graphics.DrawLines(surroundLinePen, pointsDown);

                if (texBrush != null) {
                    texBrush.Dispose();
                }

                if (grad != null) {
                    grad.Dispose();
                }
                if (surroundLinePen != null) {
                    surroundLinePen.Dispose();
                }
            }

            // Large form uses a 32-pixel scaled image, small form 16. rightCorr sets the right
            // text margin (twice its value) and the left offset of a plain image; arrowCorr is the
            // left offset of the check box.
            int imageSize = 0;
            int rightCorr = 0;
            int arrowCorr = 0;
            if (isLargeSize()) {
                imageSize = GetSizeFromDpiInt(32);
                rightCorr = 7;
                arrowCorr = 5;
            }
            else {
                imageSize = GetSizeFromDpiInt(16);
                rightCorr = 4;
                arrowCorr = 2;
            }

            int leftCorr = GetSizeFromDpiInt(CaptionLeftInterspace);
            // Default caption box starts after the scaled left interspace, leaves rightCorr * 2
            // free at the right and spans the full row height so centred text sits mid-row.
            Rectangle captionRect = new Rectangle(DisplayRectangle.X + leftCorr, DisplayRectangle.Y,
                DisplayRectangle.Width - leftCorr - rightCorr * 2, GetHeightFromParent());
            if (!EnabledState) {
                texBrush = new SolidBrush(BstgService.NotEnabledColor);
            }
            else {
                texBrush = new SolidBrush(Color.FromArgb(59, 59, 59));
            }

            // Reset needed because the helper-text branch leaves the shared CurrFormat with Near
            // alignment; without it the next paint would top-align the caption.
            CurrFormat.LineAlignment = StringAlignment.Center;
            // imageKey chooses which embedded check box bitmaps are loaded further down.
            string imageKey = "normal";
            if (isLargeSize()) {
                imageKey = "large";
                // Large form moves text a further GetSizeFromDpiInt(10) to the right.
                leftCorr += GetSizeFromDpiInt(10);

                
                if (HelperText != null && HelperText != "") {

                    // With helper text, the bold caption gets a 10-pixel box starting 5 below the
                    // top and the helper text starts 3 below it, top-aligned, for the remaining
                    // height. With DisplayRectangle at 0,0 the caption spans 5 to 15 and the
                    // helper text starts at 18 with Height - 13 pixels.
                    captionRect = new Rectangle(DisplayRectangle.X + leftCorr, DisplayRectangle.Y + 5,
                        DisplayRectangle.Width - leftCorr - rightCorr * 2, 10);
                    e.Graphics.DrawString(Caption, ControlFontBold, texBrush, captionRect, CurrFormat);

                    Rectangle helperShortcutRect = new Rectangle(DisplayRectangle.X + leftCorr,
                        DisplayRectangle.Y + captionRect.Bottom + 3,
                        DisplayRectangle.Width - leftCorr - rightCorr * 2,
                        Height - captionRect.Height - 3);

                    CurrFormat.LineAlignment = StringAlignment.Near;
                    e.Graphics.DrawString(HelperText, ControlFont, texBrush, helperShortcutRect, CurrFormat);

                }
                else {

                    captionRect = new Rectangle(DisplayRectangle.X + leftCorr, DisplayRectangle.Y,
                        DisplayRectangle.Width - leftCorr - rightCorr * 2, GetHeightFromParent());
                    e.Graphics.DrawString(Caption, ControlFontBold, texBrush, captionRect, CurrFormat);

                }
            }
            else {
                if (!IsMouseOver || !EnabledState) {
                    Pen surroundImagePen = new Pen(Color.FromArgb(226, 228, 231), 1);
                    Point[] pointsImage = new Point[2];
                    pointsImage[0] = new Point(captionRect.Left - GetSizeFromDpiInt(12), DisplayRectangle.Y);
                    pointsImage[1] = new Point(captionRect.Left - GetSizeFromDpiInt(12), DisplayRectangle.Bottom);
                    e.Graphics.DrawLine(surroundImagePen, pointsImage[0], pointsImage[1]);
                    if (surroundImagePen != null) {
                        surroundImagePen.Dispose();
                    }
                }

                e.Graphics.DrawString(Caption, ControlFont, texBrush, captionRect, CurrFormat);
            }

            if (texBrush != null) {
                texBrush.Dispose();
            }

            // A checked toggle button draws the box bitmap and on top of it either the control's
            // image centred in the box or the check glyph; otherwise only the image is drawn.
            // Resource names are box- or checked-, then normal or large, then -enabled when the
            // control is disabled, then .bmp.
            if (Checked && toggleButton) {
                if (!EnabledState) {
                    imageKey += "-enabled";
                }
                imageKey += ".bmp";
                Bitmap checkBoxImage = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.box-" + imageKey));
                // Magenta pixels in the embedded bitmaps become transparent.
                checkBoxImage.MakeTransparent(Color.Magenta);
                // The box sits arrowCorr scaled pixels from the left, vertically centred, sized to
                // its bitmap scaled by GetSizeFromDpiInt.
                imageRect = new Rectangle(DisplayRectangle.Left + GetSizeFromDpiInt(arrowCorr), Convert.ToInt32((DisplayRectangle.Height - GetSizeFromDpiInt(checkBoxImage.Height)) / 2), GetSizeFromDpiInt(checkBoxImage.Width), GetSizeFromDpiInt(checkBoxImage.Height));
                e.Graphics.DrawImage(checkBoxImage, imageRect);

                checkBoxImage.Dispose();

                if (image != null) {
                    // The image is centred inside the box at imageSize; a disabled control draws
                    // the grayscale copy from BstgService.ConvertToGrayscale instead.
                    imageRect = new Rectangle(imageRect.Left + Convert.ToInt32((imageRect.Width - imageSize) / 2), imageRect.Top + Convert.ToInt32((imageRect.Height - imageSize) / 2), imageSize, imageSize);
                    if (EnabledState) {
                        e.Graphics.DrawImage(image, imageRect);
                    }
                    else {
                        e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imageRect);
                    }
                }
                else {
                    Bitmap img = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.checked-" + imageKey));
                    img.MakeTransparent(Color.Magenta);
                    Rectangle rect = new Rectangle(imageRect.Left + Convert.ToInt32((imageRect.Width - GetSizeFromDpiInt(img.Width)) / 2), imageRect.Top + Convert.ToInt32((imageRect.Height - GetSizeFromDpiInt(img.Height)) / 2), GetSizeFromDpiInt(img.Width), GetSizeFromDpiInt(img.Height));
                    e.Graphics.DrawImage(img, rect);
                    img.Dispose();
                }
            }
            else {
                if (image != null) {
                    // Without the box, the image sits rightCorr scaled pixels from the left and is
                    // vertically centred: if imageSize is 16, a 22-high row puts its top at 3.
                    imageRect = new Rectangle(DisplayRectangle.X + GetSizeFromDpiInt(rightCorr), (DisplayRectangle.Height - imageSize) / 2, imageSize, imageSize);
                    if (EnabledState) {
                        e.Graphics.DrawImage(image, imageRect);
                    }
                    else {
                        e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), imageRect);
                    }
                }
            }

            base.OnPaint(e);
        }

    }
}
