/*
 * Draws a clickable link on the designer surface, either as underlined caption text or, when an
 * image is set, as that image with a highlight frame. Minimum size comes from the caption
 * measurement or the image size, and SetControlSize simply adopts it. OnPaint picks colours from
 * EnabledState and IsMouseOver and greys the image when disabled, and the mouse handlers switch to
 * a hand cursor only while the control is enabled.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgHyperlink : BstgControl
    {
        /// <summary>
        /// Starts with zero width and a DPI-scaled height of 25 until SetControlMinimumSize
        /// measures the caption.
        /// </summary>
        public BstgHyperlink(BstgView ParentView)
            : base()
        {

            this.ParentBstgView = ParentView;

            MinimumSize = new Size(0, GetSizeFromDpiInt(25));
            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(9), FontStyle.Underline);

            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.None;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.IsMouseOverInvalidate = true;

            this.EnabledStateAllowed = true;
            this.ExpandAllowed = true;
            this.Expand = ExpandEnum.Neither;
        }

        #region Internal
        internal override void SetControlMinimumSize()
        {
            // Text mode uses the caption width rounded plus one pixel and a scaled height of 25.
            // Image mode uses the scaled image size plus 12 on each axis for the 6-pixel inset,
            // and 3 more in height where the frame stops short of the bottom and the lines at
            // Bottom - 4 and Bottom - 3 are drawn. A scaled 16 by 16 image gives 28 by 31.
            if (image == null)
            {
                Graphics g = this.CreateGraphics();
                SizeF s = g.MeasureString(this.Caption, this.ControlFont);
                this.MinimumSize = new Size(Convert.ToInt32(s.Width) + 1, GetSizeFromDpiInt(25));
                g.Dispose();

            }
            else
            {
                this.MinimumSize = new Size(GetSizeFromDpiInt(this.image.Size.Width) + 12, GetSizeFromDpiInt(this.image.Size.Height) + 12 + 3);
            }

            // The size is refreshed as soon as the minimum changes, because SetControlSize just
            // copies MinimumSize.
            this.SetControlSize();
        }

        internal override void SetControlSize()
        {
            this.Size = MinimumSize;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush brush = new SolidBrush(GetBackgroundColor());
            e.Graphics.FillRectangle(brush, this.DisplayRectangle);

            LinearGradientBrush bursh2 = null;
            Pen thePen = null;
            Point[] thePoints;
            if (image == null)
            {
                // Disabled wins over hover, so a disabled link never shows the hover colour; an
                // enabled link at rest is drawn in black.
                if (EnabledState == false)
                    brush = new SolidBrush(BstgService.NotEnabledColor);
                else if (IsMouseOver)
                    brush = new SolidBrush(Color.FromArgb(237, 102, 62));
                else
                    brush = new SolidBrush(Color.Black);

                e.Graphics.DrawString(this.Caption, this.ControlFont, (Brush)brush, this.DisplayRectangle, CurrFormat);
            }
            else
            {


                // The frame appears only while hovered or when disabled; an enabled link at rest
                // shows just its image. The frame area starts one pixel down and ends 4 pixels
                // above the bottom, leaving room for the lines drawn beneath it.
                if (IsMouseOver || EnabledState == false)
                {
                    Rectangle ControlRectangle = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height - 5);
                    Color Color1 = Color.FromArgb(254, 228, 134);
                    Color Color2 = Color.FromArgb(243, 207, 85);
                    Color Color4 = Color.FromArgb(254, 247, 224);

                    // Disabled swaps the outer border and inner highlight to grey tones and fills
                    // the frame flat; the gradient layers below run only when enabled.
                    if (EnabledState == false)
                    {
                        Color4 = Color.FromArgb(250, 250, 250);
                        Color2 = Color.FromArgb(222, 223, 224);
                    }

                    if (EnabledState == false)
                        brush = new SolidBrush(Color.FromArgb(250, 250, 250));

                    // When enabled and hovered, brush still holds the background colour here, so
                    // this fill only clears the frame area before the gradient layers.
                    e.Graphics.FillRectangle(brush, ControlRectangle);

                    if (EnabledState)
                    {
                        brush = new SolidBrush(Color1);
                        Rectangle Rectangle1 = new Rectangle(ControlRectangle.X + 2, ControlRectangle.Y + 2, ControlRectangle.Width - 4, ControlRectangle.Height - 4);
                        e.Graphics.FillRectangle(brush, Rectangle1);

                        // Each gradient band is about 1/3.5 of the frame height, with
                        // Convert.ToInt32 rounding to the nearest integer: a 26-pixel frame gives
                        // 7. The bottom band blends from Color1 toward the lighter Color4, and the
                        // top band from a paler tone into Color1, over a Color1 core inset 2
                        // pixels.
                        int iLinearGradHeight = Convert.ToInt32(ControlRectangle.Height/3.5);

                        bursh2 = new LinearGradientBrush(new Rectangle(ControlRectangle.Left, ControlRectangle.Bottom - iLinearGradHeight - 1,
                                                                        ControlRectangle.Width, iLinearGradHeight + 1), Color1,
                                                        Color4, LinearGradientMode.Vertical);
                        Rectangle Rectangle2 = new Rectangle(ControlRectangle.Left, ControlRectangle.Bottom - iLinearGradHeight,
                                                                ControlRectangle.Width, iLinearGradHeight);
                        e.Graphics.FillRectangle(bursh2, Rectangle2);

                        bursh2 = new LinearGradientBrush(new Rectangle(ControlRectangle.Left, ControlRectangle.Top, ControlRectangle.Width, iLinearGradHeight + 1),
                                                    Color.FromArgb(254, 240, 185), Color1, LinearGradientMode.Vertical);
                        Rectangle2 = new Rectangle(ControlRectangle.Left, ControlRectangle.Top, ControlRectangle.Width, iLinearGradHeight);
                        e.Graphics.FillRectangle(bursh2, Rectangle2);
                    }

                    // The nine points trace a closed outline with each corner cut diagonally by 2
                    // pixels; the last point repeats the first to close it.
                    thePen = new Pen(Color2, 1);
                    thePoints = new Point[9];
                    thePoints[0] = new Point(ControlRectangle.X + 2, ControlRectangle.Y);
                    thePoints[1] = new Point(ControlRectangle.Right - 3, ControlRectangle.Y);
                    thePoints[2] = new Point(ControlRectangle.Right - 1, ControlRectangle.Y + 2);
                    thePoints[3] = new Point(ControlRectangle.Right - 1, ControlRectangle.Bottom - 3);
                    thePoints[4] = new Point(ControlRectangle.Right - 3, ControlRectangle.Bottom - 1);
                    thePoints[5] = new Point(ControlRectangle.X + 2, ControlRectangle.Bottom - 1);
                    thePoints[6] = new Point(ControlRectangle.X, ControlRectangle.Bottom - 3);
                    thePoints[7] = new Point(ControlRectangle.X, ControlRectangle.Y + 2);
                    thePoints[8] = new Point(ControlRectangle.X + 2, ControlRectangle.Y);

                    e.Graphics.DrawLines(thePen, thePoints);

                    // A second outline, inset one pixel on every side, is drawn in the lighter
                    // Color4 as an inner highlight.
                    thePen = new Pen(Color4, 1);
                    thePoints = new Point[9];
                    thePoints[0] = new Point(ControlRectangle.X + 3, ControlRectangle.Y + 1);
                    thePoints[1] = new Point(ControlRectangle.Right - 4, ControlRectangle.Y + 1);
                    thePoints[2] = new Point(ControlRectangle.Right - 2, ControlRectangle.Y + 3);
                    thePoints[3] = new Point(ControlRectangle.Right - 2, ControlRectangle.Bottom - 4);
                    thePoints[4] = new Point(ControlRectangle.Right - 4, ControlRectangle.Bottom - 2);
                    thePoints[5] = new Point(ControlRectangle.X + 3, ControlRectangle.Bottom - 2);
                    thePoints[6] = new Point(ControlRectangle.X + 1, ControlRectangle.Bottom - 4);
                    thePoints[7] = new Point(ControlRectangle.X + 1, ControlRectangle.Y + 3);
                    thePoints[8] = new Point(ControlRectangle.X + 3, ControlRectangle.Y + 1);

                    e.Graphics.DrawLines(thePen, thePoints);

                    // Two horizontal lines at Bottom - 4 and Bottom - 3, in slightly different
                    // light greys, run under the frame only when enabled.
                    if (EnabledState)
                    {
                        brush = new SolidBrush(Color.FromArgb(225, 226, 226));
                        thePen = new Pen(brush, 1);

                        thePoints = new Point[2];
                        thePoints[0] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 4);
                        thePoints[1] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4);

                        e.Graphics.DrawLine(thePen, thePoints[0], thePoints[1]);

                        brush = new SolidBrush(Color.FromArgb(243, 243, 244));
                        thePen = new Pen(brush, 1);

                        thePoints = new Point[2];
                        thePoints[0] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 3);
                        thePoints[1] = new Point(this.DisplayRectangle.Right - 3 , this.DisplayRectangle.Bottom - 3);

                        e.Graphics.DrawLine(thePen, thePoints[0], thePoints[1]);
                    }
                }


                // The image is drawn at its scaled size, offset 6 pixels from the top-left corner,
                // matching the 12 pixels added to the minimum width. The disabled state uses a
                // greyscale copy from BstgService.ConvertToGrayscale.
                Rectangle srcRect = new Rectangle(
                              this.DisplayRectangle.Left + 6,
                              this.DisplayRectangle.Top + 6,
                                GetSizeFromDpiInt(this.image.Size.Width),
                                GetSizeFromDpiInt(this.image.Size.Height));

                if (EnabledState)
                    e.Graphics.DrawImage(image, srcRect);
                else
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), srcRect);
            }
            if (brush != null) brush.Dispose();
            if (bursh2 != null) bursh2.Dispose();
            if (thePen != null) thePen.Dispose();
            base.OnPaint(e);
        }

        /// <summary>
        /// The hand cursor is set only when enabled, and leaving resets to the arrow, again only
        /// when enabled.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            if (EnabledState)
                this.Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (EnabledState)
                this.Cursor = Cursors.Arrow;
        }

        #endregion
    }
}
