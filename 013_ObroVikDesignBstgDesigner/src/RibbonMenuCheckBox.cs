/*
 * Draws and sizes a check box entry for a ribbon menu designer, either as a small one-line row or
 * as a large row with a bold caption and optional helper text. isLargeSize picks the form from the
 * parent RibbonMenuItems or its ParentMenu, and that choice drives GetHeightFromParent, the text
 * measuring in SetControlMinimumSize and the layout in OnPaint. SetControlMinimumSize sets
 * MinimumSize and always ends in SetControlSize, which matches the parent's
 * MinimumChildControlsWidth and invalidates. OnPaint lays down background, hover highlight and
 * text, and when Checked draws a box bitmap with a check glyph from embedded resources.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;
using ObroVik.Design.DragDrop;

namespace ObroVik.Design.BstgDesigner {
    public class RibbonMenuCheckBox : BstgControl {
        /// <summary>
        /// Bold caption font for the large form, owned by this control and released in Dispose.
        /// </summary>
        Font ControlFontBold;

        /// <summary>
        /// Lists the five ribbon menu item types in DragAndDropShuffles and RibbonMenuItems in
        /// DragAndDropParents for the base drag-and-drop logic.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists() {
            DragAndDropShuffles.Add(typeof(RibbonMenuButton));
            DragAndDropShuffles.Add(typeof(RibbonMenuSeparator));
            DragAndDropShuffles.Add(typeof(RibbonMenuCheckBox));
            DragAndDropShuffles.Add(typeof(RibbonMenuItems));
            DragAndDropShuffles.Add(typeof(RibbonMenuGallery));
            DragAndDropParents.Add(typeof(RibbonMenuItems));
        }
        /// <summary>
        /// Creates the fonts and the shared StringFormat before SetControlMinimumSize, which
        /// measures text with them. OnPaint draws the check whenever Checked is true; there is no
        /// toggle setting here.
        /// </summary>
        public RibbonMenuCheckBox(RibbonMenuView ParentView) {
            this.ParentBstgView = null;
            this.ParentRibbonView = ParentView;

            this.MinimumSize = new Size(0, 0);

            // Space reserved left of the caption for the check box; scaled in OnPaint, added
            // unscaled when computing the minimum width.
            this.CaptionLeftInterspace = 35;

            this.ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5F));
            this.CurrFormat = new StringFormat();
            this.CurrFormat.Alignment = StringAlignment.Near;
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            this.CurrFormat.Trimming = StringTrimming.Word;
            this.ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5F), FontStyle.Bold);

            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = true;
            this.CheckedStateAllowed = true;
            this.AllowedCloseMenuIfSelected = false;
            EnabledStateAllowed = true;
            // With no parent yet nothing is measured: width is max(35 + GetSizeFromDpiInt(22),
            // GetSizeFromDpiInt(82)) and height is GetSizeFromDpi(22).
            SetControlMinimumSize();
        }

        /// <summary>
        /// Disposes the bold font once and clears the field so a repeated call skips it, then
        /// defers to the base class.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (ControlFontBold != null) {
                ControlFontBold.Dispose();
                ControlFontBold = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Large when the direct parent is a RibbonMenuItems with ItemSize Large, or that parent's
        /// ParentMenu is a RibbonMenuItems with ItemSize Large; a missing parent or one of another
        /// type gives the small form.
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
        /// Small rows are GetSizeFromDpi(22) high; large rows GetSizeFromDpi(44), plus
        /// GetSizeFromDpiInt(8) when the helper text is non-empty.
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
        /// Measures text with a temporary Graphics that is disposed afterwards, stores MinimumSize
        /// and then resizes through SetControlSize.
        /// </summary>
        internal override void SetControlMinimumSize() {
            Graphics g = CreateGraphics();
            int AddMinWidth = GetSizeFromDpiInt(22);
            SizeF MinCaption = new SizeF();
            SizeF MinHelper = new SizeF(0, 0);
            if (this.Parent != null) {
                if (isLargeSize()) {
                    AddMinWidth += 10;
                    if (Caption != null) {
                        // Large form measures the bold caption within one line height plus 5
                        // scaled pixels, and the helper text within two line heights so it can
                        // wrap.
                        MinCaption = BstgService.GetStringSizeByHeight(g, Caption, ControlFontBold, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                    }
                    if (HelperText != null) {
                        MinHelper = BstgService.GetStringSizeByHeight(g, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                    }
                }
                else {
                    // Small form measures only the caption, in the regular font.
                    MinCaption = BstgService.GetStringSizeByHeight(g, Caption, ControlFont, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
                }
            }
            // The floor of 82 is DPI-scaled here. Example, with 1:1 scaling in the large form:
            // AddMinWidth is 32, a 70-wide caption gives 137 and a 90-wide helper text gives 157,
            // so the width is 157.
            int MinWidth = Math.Max(Convert.ToInt32(MinCaption.Width) + CaptionLeftInterspace + AddMinWidth, GetSizeFromDpiInt(82));
            MinWidth = Math.Max(MinWidth, Convert.ToInt32(MinHelper.Width) + CaptionLeftInterspace + AddMinWidth);
            MinimumSize = new Size(MinWidth, GetHeightFromParent());
            g.Dispose();

            SetControlSize();
        }

        internal override void SetControlSize() {
            int MinWidth = 0;
            if (this.Parent != null) {
                // The parent's MinimumChildControlsWidth widens the control when larger than its
                // own minimum; height stays at the minimum.
                MinWidth = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }
           
            MinWidth = Math.Max(MinimumSize.Width, MinWidth);
            Size = new Size(MinWidth, MinimumSize.Height);

            Invalidate();
        }

        /// <summary>
        /// Layered painting: white background, hover highlight, text, check box; base.OnPaint last.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            SolidBrush b = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(b, DisplayRectangle);
            if (b != null) {
                b.Dispose();
            }

            SolidBrush texBrush;
            Rectangle imageRect = new Rectangle();

            // Hover highlight only for an enabled control under the pointer: yellow fill inset by
            // 2 pixels, gradient bands top and bottom, then two outlines with clipped corners.
            if (IsMouseOver && EnabledState) {
                Color yellow = Color.FromArgb(254, 228, 134);
                Color yellowtrans = Color.FromArgb(243, 207, 85);
                Color white = Color.FromArgb(255, 255, 255);

                texBrush = new SolidBrush(yellow);
                Rectangle rect = new Rectangle(DisplayRectangle.X + 2, DisplayRectangle.Y + 2, DisplayRectangle.Width - 4, DisplayRectangle.Height - 4);
                e.Graphics.FillRectangle(texBrush, rect);

                // Band height is Height / 3.5 rounded to nearest: 22 gives 6, 52 gives 15.
                int gradWidth = Convert.ToInt32(DisplayRectangle.Height / 3.5);
                LinearGradientBrush grad = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - gradWidth - 1, DisplayRectangle.Width, gradWidth + 1), yellow, white, LinearGradientMode.Vertical);
                Rectangle downpanelRect = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - gradWidth, DisplayRectangle.Width, gradWidth);
                e.Graphics.FillRectangle(grad, downpanelRect);

                grad = new LinearGradientBrush(new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, gradWidth + 1), Color.FromArgb(254, 240, 185), yellow, LinearGradientMode.Vertical);
                downpanelRect = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, gradWidth);
                e.Graphics.FillRectangle(grad, downpanelRect);

                Pen surroundLinePen = new Pen(yellowtrans, 1);
                // Outer outline in darker yellow with 2-pixel diagonal corners; the next nine
                // points repeat it one pixel further in, in white.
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

            // imageSize is used only as half the right text margin (14 pixels large, 8 small);
            // rightCorr is the unscaled left offset of the check box.
            int imageSize = 0;
            int rightCorr = 0;
            if (isLargeSize()) {
                imageSize = 7;
                rightCorr = 3;
            }
            else {
                imageSize = 4;
                rightCorr = 1;
            }

            int leftCorr = GetSizeFromDpiInt(CaptionLeftInterspace);
            // Default caption box spans the full row height so the centred caption sits mid-row.
            Rectangle captionRect = new Rectangle(DisplayRectangle.X + leftCorr, DisplayRectangle.Y,
                DisplayRectangle.Width - leftCorr - imageSize * 2, GetHeightFromParent());
            if (!EnabledState) {
                texBrush = new SolidBrush(BstgService.NotEnabledColor);
            }
            else {
                texBrush = new SolidBrush(Color.FromArgb(59, 59, 59));
            }

            // Reset on each paint because the helper-text branch leaves the shared CurrFormat
            // top-aligned.
            CurrFormat.LineAlignment = StringAlignment.Center;
            string imageKey = "normal";
            if (isLargeSize()) {
                imageKey = "large";
                // Large form text starts a further GetSizeFromDpiInt(10) to the right.
                leftCorr += GetSizeFromDpiInt(10);
                if (HelperText != null && HelperText != "") {

                    // Caption in a 10-pixel box 5 below the top; helper text from 3 below it to
                    // the bottom, top-aligned. At DisplayRectangle 0,0 the caption spans 5 to 15
                    // and the helper text starts at 18.
                    captionRect = new Rectangle(DisplayRectangle.X + leftCorr, DisplayRectangle.Y + 5,
                        DisplayRectangle.Width - leftCorr - imageSize * 2, 10);
                    e.Graphics.DrawString(Caption, ControlFontBold, texBrush, captionRect, CurrFormat);

                    Rectangle helperShortcutRect = new Rectangle(DisplayRectangle.X + leftCorr,
                        DisplayRectangle.Y + captionRect.Bottom + 3,
                        DisplayRectangle.Width - leftCorr - imageSize * 2,
                        Height - captionRect.Height - 3);

                    CurrFormat.LineAlignment = StringAlignment.Near;
                    e.Graphics.DrawString(HelperText, ControlFont, texBrush, helperShortcutRect, CurrFormat);

                }
                else {

                    captionRect = new Rectangle(DisplayRectangle.X + leftCorr, DisplayRectangle.Y,
                        DisplayRectangle.Width - leftCorr - imageSize * 2, GetHeightFromParent());
                    e.Graphics.DrawString(Caption, ControlFontBold, texBrush, captionRect, CurrFormat);

                }
            }
            else {
                // Small form draws a grey separator 12 scaled pixels left of the caption unless
                // the hover highlight covers the row.
                if (!IsMouseOver || !EnabledState) {
                    Pen surroundShortcyts = new Pen(Color.FromArgb(226, 228, 231), 1);
                    Point[] pointsImage = new Point[2];
                    pointsImage[0] = new Point(captionRect.Left - GetSizeFromDpiInt(12), DisplayRectangle.Y);
                    pointsImage[1] = new Point(captionRect.Left - GetSizeFromDpiInt(12), DisplayRectangle.Bottom);
                    e.Graphics.DrawLine(surroundShortcyts, pointsImage[0], pointsImage[1]);
                    if (surroundShortcyts != null) {
                        surroundShortcyts.Dispose();
                    }
                }

                e.Graphics.DrawString(Caption, ControlFont, texBrush, captionRect, CurrFormat);
            }

            if (texBrush != null) {
                texBrush.Dispose();
            }

            // Checked draws the box and then the check glyph centred in it. Resource names are
            // box- or checked-, then normal or large, then -enabled when the control is disabled,
            // then .bmp; magenta pixels become transparent.
            if (Checked) {
                if (!EnabledState) {
                    imageKey += "-enabled";
                }
                imageKey += ".bmp";
                Bitmap checkBoxImage = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.box-" + imageKey));
                checkBoxImage.MakeTransparent(Color.Magenta);
                // Box sits rightCorr pixels from the left, vertically centred, at its bitmap size
                // scaled by GetSizeFromDpiInt.
                imageRect = new Rectangle(DisplayRectangle.Left + rightCorr, Convert.ToInt32((DisplayRectangle.Height - GetSizeFromDpiInt(checkBoxImage.Height)) / 2), GetSizeFromDpiInt(checkBoxImage.Width), GetSizeFromDpiInt(checkBoxImage.Height));
                e.Graphics.DrawImage(checkBoxImage, imageRect);

                checkBoxImage.Dispose();

                Bitmap img = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.checked-" + imageKey));
                img.MakeTransparent(Color.Magenta);
                // Centres the glyph in the box at scaled sizes: a 16-wide box and a 10-wide glyph
                // give a left offset of 3.
                Rectangle rect = new Rectangle(imageRect.Left + Convert.ToInt32((imageRect.Width - GetSizeFromDpiInt(img.Width)) / 2), imageRect.Top + Convert.ToInt32((imageRect.Height - GetSizeFromDpiInt(img.Height)) / 2), GetSizeFromDpiInt(img.Width), GetSizeFromDpiInt(img.Height));
                e.Graphics.DrawImage(img, rect);
                img.Dispose();
            }

            base.OnPaint(e);
        }



    }
}
