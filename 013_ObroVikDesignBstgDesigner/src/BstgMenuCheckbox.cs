/*
 * A menu entry with a check box, drawn by hand and sized to fit its text inside a menu group. The
 * constructor sets up fonts, the shared CurrFormat and feature flags, then calls
 * SetControlMinimumSize. That method measures the caption and helper text, stores MinimumSize and
 * hands off to SetControlSize, which takes the group's common child width and repaints. The parent
 * group's ItemSize picks a normal layout (one regular caption line) or a large one (bold caption,
 * optional helper text below). Sizing and OnPaint apply that same choice. OnPaint adds a hover
 * highlight and, when Checked, a box and check glyph loaded from embedded bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner
{
	public class BstgMenuCheckBox : BstgControl
    {
        /// <summary>
        /// Set by the constructor and set again from Parent in SetControlMinimumSize. A null value,
        /// or any ItemSize other than Large, gives the normal layout everywhere in this class.
        /// </summary>
        internal BstgMenuGroup ParentGroup;
        /// <summary>
        /// Bold variant of ControlFont, used for the caption only in the large layout. This control
        /// owns it and disposes it in Dispose.
        /// </summary>
        private Font ControlFontBold;

        /// <summary>
        /// Adds the four menu item types to DragAndDropShuffles, and BstgMenuGroup as the only type
        /// this class adds to DragAndDropParents.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(BstgMenuButton));
            DragAndDropShuffles.Add(typeof(BstgSubMenu));
            DragAndDropShuffles.Add(typeof(BstgMenuCheckBox));
            DragAndDropShuffles.Add(typeof(BstgMenuToggleButton));
            DragAndDropParents.Add(typeof(BstgMenuGroup));
        }

		/// <summary>
		/// Fonts and CurrFormat must exist before SetControlMinimumSize runs, because it measures
		/// text with them. That is why the size call comes last. If Parent is still null then,
		/// measuring is skipped and the width falls back to the scaled 82 floor.
		/// </summary>
		public BstgMenuCheckBox(BstgView ParentView, BstgMenuGroup parentGroup)
        {
            // mandatory fields
            this.ParentBstgView = ParentView;
            this.ParentGroup = parentGroup;

            this.MinimumSize = new Size(0, 0);
            // Stored unscaled. OnPaint scales it through GetSizeFromDpiInt, while
            // SetControlMinimumSize adds it as it stands.
            this.CaptionLeftInterspace = 35;
            this.ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5F));
            this.CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            // Word trimming cuts a caption that does not fit its rectangle at a word boundary.
            CurrFormat.Trimming = StringTrimming.Word;
            this.ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5F), FontStyle.Bold);
            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = true;
            // CheckedStateAllowed is set here but not in BstgSubMenu. OnPaint draws the check
            // images only when Checked is true.
            this.CheckedStateAllowed = true;
            this.AllowedCloseMenuIfSelected = false;
            this.EnabledStateAllowed = true;

            // in the end
            this.SetControlMinimumSize();
        }

        /// <summary>
        /// The bold font is disposed and set to null, so a second Dispose call skips it.
        /// base.Dispose runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ControlFontBold != null)
            {
                ControlFontBold.Dispose();
                ControlFontBold = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row height: scaled 22 in the normal layout, scaled 44 in the large one, plus a scaled 8
        /// when HelperText is non-empty. If the scaling returns its input unchanged, a large item
        /// with helper text is 44 + 8 = 52 high.
        /// </summary>
        private int GetHeightFromParent()
        {
            int InternalHeight = Convert.ToInt32(GetSizeFromDpi(22));
            if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
            {
                InternalHeight = Convert.ToInt32(GetSizeFromDpi(44));
                if (this.HelperText != null && this.HelperText != "")
                {
                    InternalHeight = InternalHeight + GetSizeFromDpiInt(8);
                }
            }
            return InternalHeight;
        }

        /// <summary>
        /// Width is the largest of three values: caption width + CaptionLeftInterspace + j, the
        /// scaled 82 floor, and helper width + CaptionLeftInterspace + j. For example, a caption 60
        /// wide with j = 22 gives 60 + 35 + 22 = 117, which beats 82. A zero-width helper gives 57,
        /// so 117 wins. SetControlSize is then called so the new minimum takes effect at once.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            // A Graphics is created only to measure strings, and it is disposed before
            // SetControlSize runs.
            Graphics g = this.CreateGraphics();
            int j = GetSizeFromDpiInt(22);
            SizeF s = new SizeF();
            SizeF shk = new SizeF(0, 0);
            if (this.Parent != null)
            {
                // Re-read from Parent so the layout follows the control after it is moved. A
                // parent that is not a BstgMenuGroup makes this null, which selects the normal
                // layout.
                this.ParentGroup = this.Parent as BstgMenuGroup;
                if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
                {
                    // Extra unscaled padding in the large layout. It matches the extra caption
                    // indent that OnPaint uses there.
                    j += 10;
                    if (this.Caption != null)
                    {
                        // Measured in the bold font, capped at one line plus a scaled 5, because
                        // the large layout draws the caption bold. Helper text below is allowed
                        // two lines.
                        s = BstgService.GetStringSizeByHeight(g, Caption, this.ControlFontBold, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    }
                    if (this.HelperText != null)
                    {
                        shk = BstgService.GetStringSizeByHeight(g, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                    }
                }
                else
                {
                    // The normal layout measures only the caption, in the regular font. Helper
                    // text is not drawn in this layout, so shk stays zero.
                    s = BstgService.GetStringSizeByHeight(g, Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                }
            }
            
            int ww = Math.Max(Convert.ToInt32(s.Width) + CaptionLeftInterspace + j, GetSizeFromDpiInt(82));
            ww = Math.Max(ww, Convert.ToInt32(shk.Width) + CaptionLeftInterspace + j);
            this.MinimumSize = new Size(ww, GetHeightFromParent());

            g.Dispose();
            this.SetControlSize();
        }

        /// <summary>
        /// Width is the larger of this control's MinimumSize.Width and the parent's
        /// MinimumChildControlsWidth, so items in one group line up at a common width. Height
        /// always comes from MinimumSize.
        /// </summary>
        internal override void SetControlSize()
        {
            int MinimumChildControlsWidth1 = 0;
            if (this.Parent != null)
            {
                MinimumChildControlsWidth1 = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }

            MinimumChildControlsWidth1 = Math.Max(this.MinimumSize.Width, MinimumChildControlsWidth1);
            Size NewSize = new Size(MinimumChildControlsWidth1, this.MinimumSize.Height);
            this.Size = NewSize;
            
            this.Invalidate();
        }

        /// <summary>
        /// Paint order: white background, then the hover highlight (only when hovered and enabled),
        /// then caption text, then the check images when Checked. base.OnPaint runs last.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush bo = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(bo, this.DisplayRectangle);
            if (bo != null)
            {
                bo.Dispose();
            }

            if (this.IsMouseOver && EnabledState)
            {
                // The highlight is an inset fill in c1. Gradient bands on the top and bottom run
                // into c1, and two outlines follow: the outer one in cc and the inner one in
                // white.
                Color c1 = Color.FromArgb(254, 228, 134);
                Color cc = Color.FromArgb(243, 207, 85);
                Color c2 = Color.FromArgb(255, 255, 255);
                SolidBrush b = new SolidBrush(c1);

                Rectangle rect_internal = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 2, this.DisplayRectangle.Width - 4, this.DisplayRectangle.Height - 4);
                e.Graphics.FillRectangle(b, rect_internal);

                // Each gradient band is the height divided by 3.5, rounded. A 22-pixel row gives
                // 6.29, so 6.
                int chh = Convert.ToInt32(this.DisplayRectangle.Height / 3.5);

                // The brush rectangle starts one pixel above the filled band and is one pixel
                // taller. The band is filled from inside the gradient's range.
                LinearGradientBrush gr = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - chh - 1, this.DisplayRectangle.Width, chh + 1), c1, c2, LinearGradientMode.Vertical);
                Rectangle rect_gr1 = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - chh, this.DisplayRectangle.Width, chh);
                e.Graphics.FillRectangle(gr, rect_gr1);
                gr = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, chh + 1), Color.FromArgb(254, 240, 185), c1, LinearGradientMode.Vertical);
                rect_gr1 = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, chh);
                e.Graphics.FillRectangle(gr, rect_gr1);

                Pen skv = new Pen(cc, 1);
                Point[] pt = new Point[9];
                // Nine points trace a rectangle with each corner cut diagonally by two pixels. The
                // last point repeats the first to close the shape.
                pt[0] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
                pt[1] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y);
                pt[2] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
                pt[3] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
                pt[4] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1);
                pt[5] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1);
                pt[6] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
                pt[7] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
                pt[8] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
                e.Graphics.DrawLines(skv, pt);
                skv = new Pen(c2, 1);
                pt = new Point[9];
                // Same shape one pixel further in, drawn with the white pen.
                pt[0] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
                pt[1] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Y + 1);
                pt[2] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Y + 3);
                pt[3] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4);
                pt[4] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Bottom - 2);
                pt[5] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 2);
                pt[6] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Bottom - 4);
                pt[7] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 3);
                pt[8] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
                e.Graphics.DrawLines(skv, pt);

                if (b != null)
                {
                    b.Dispose();
                }
                if (gr != null)
                {
                    gr.Dispose();
                }
                if (skv != null)
                {
                    skv.Dispose();
                }
            }

            Rectangle internal_rect_img = new Rectangle();
            int iw = 0;
            int jw = 0;
            // iw (doubled) is taken off the right of the text rectangle. jw is the left offset of
            // the check box image. Both are unscaled: 7 and 3 for large items, 4 and 1 for normal
            // ones.
            if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
            {
                iw = 7;
                jw = 3;
            }
            else
            {
                iw = 4;
                jw = 1;
            }
            int InternalCaptionLeftInterspace = GetSizeFromDpiInt(CaptionLeftInterspace);

            // Default text rectangle, as wide as the row minus the scaled left interspace and the
            // 2 × iw right margin. The normal branch uses it directly.
            Rectangle internal_rect = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - iw * 2, this.GetHeightFromParent());

            SolidBrush b_up;
            if (!EnabledState)
            {
                b_up = new SolidBrush(BstgService.NotEnabledColor);
            }
            else
            {
                b_up = new SolidBrush(Color.FromArgb(59, 59, 59));
            }
            // CurrFormat is shared with measuring and with later paints. The helper-text branch
            // switches it to Near, so it is reset to Center on every paint.
            CurrFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            // Builds the resource name suffix: "normal" or "large", later extended to end in
            // ".bmp".
            string tp = "normal";
            if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
            {
                tp = "large";
                InternalCaptionLeftInterspace += GetSizeFromDpiInt(10);
                if (this.HelperText != null && this.HelperText != "")
                {
                    // The caption gets a 10-high band starting 5 below the top, and the helper
                    // text starts 3 below that band. With DisplayRectangle.Y = 0, the caption
                    // spans 5 to 15 and the helper text starts at 18, with height Height - 13.
                    internal_rect = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - iw * 2, 10);
                    e.Graphics.DrawString(this.Caption, this.ControlFontBold, b_up, internal_rect, CurrFormat);
                    Rectangle internal_rect2 = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y + internal_rect.Bottom + 3, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - iw * 2, this.Height - internal_rect.Height - 3);
                    CurrFormat.LineAlignment = System.Drawing.StringAlignment.Near;
                    e.Graphics.DrawString(HelperText, ControlFont, b_up, internal_rect2, CurrFormat);
                }
                else
                {
                    internal_rect = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - iw * 2, this.GetHeightFromParent());
                    e.Graphics.DrawString(this.Caption, this.ControlFontBold, b_up, internal_rect, this.CurrFormat);
                }
            }
            else
            {
                // In the normal layout, a thin vertical rule is drawn a scaled 12 left of the
                // text. It is left out while the hover highlight is showing.
                if (!IsMouseOver || !EnabledState)
                {
                    Pen p = new Pen(Color.FromArgb(226, 228, 231), 1);
                    Point[] pt = new Point[2];
                    pt[0] = new Point(internal_rect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y);
                    pt[1] = new Point(internal_rect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom);
                    e.Graphics.DrawLine(p, pt[0], pt[1]);
                    if (p != null)
                    {
                        p.Dispose();
                    }
                }
                e.Graphics.DrawString(this.Caption, this.ControlFont, b_up, internal_rect, CurrFormat);
            }
            if (b_up != null)
            {
                b_up.Dispose();
            }

            // When disabled, "-enabled" is added before ".bmp". A disabled normal item therefore
            // loads "box-normal-enabled.bmp" and "checked-normal-enabled.bmp".
            if (this.Checked)
            {
                if (!EnabledState)
                {
                    tp += "-enabled";
                }
                tp = tp + ".bmp";
                // GetManifestResourceStream returns null when no resource has that name. The
                // Bitmap constructor then throws during painting.
                Bitmap image_internal = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.box-" + tp));
                // Magenta pixels in the bitmap become transparent.
                image_internal.MakeTransparent(Color.Magenta);

                // The box sits jw from the left and is centred vertically with integer division. A
                // 22-high row and a 13-high scaled image give a top of (22 - 13) / 2 = 4.
                Rectangle rect_bitmap = new Rectangle(this.DisplayRectangle.Left + jw, Convert.ToInt32((this.DisplayRectangle.Height - GetSizeFromDpiInt(image_internal.Height)) / 2), GetSizeFromDpiInt(image_internal.Width), GetSizeFromDpiInt(image_internal.Height));
                e.Graphics.DrawImage(image_internal, rect_bitmap);
                image_internal.Dispose();

                Bitmap image_second = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgMenuCheckBox.checked-" + tp));
                image_second.MakeTransparent(Color.Magenta);

                // The check glyph is centred inside the box rectangle in both directions, using
                // its own scaled size.
                Rectangle image_second_rect = new Rectangle(rect_bitmap.Left + Convert.ToInt32((rect_bitmap.Width - GetSizeFromDpiInt(image_second.Width)) / 2), rect_bitmap.Top + Convert.ToInt32((rect_bitmap.Height - GetSizeFromDpiInt(image_second.Height)) / 2), GetSizeFromDpiInt(image_second.Width), GetSizeFromDpiInt(image_second.Height));
                e.Graphics.DrawImage(image_second, image_second_rect);
                image_second.Dispose();
            }

            base.OnPaint(e);
        }
    }
}
