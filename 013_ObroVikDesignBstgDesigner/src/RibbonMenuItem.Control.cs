/*
 * Defines a ribbon menu entry that sizes itself to its image and caption and, while the mouse is
 * over it, paints a highlighted frame with rounded corners. SetControlMinimumSize works out
 * MinimumSize from DPI-scaled padding, the image or gallery item size, and the measured caption;
 * SetControlSize then copies that value into Size. OnPaint reuses MinimumSize to center the
 * content horizontally, so the minimum size must be computed before painting for the layout to
 * line up. When the item's container is a RibbonMenuGalleryItemsContainer whose ParentMenu is a
 * RibbonMenuGallery, that gallery's ShowItemCaption, ItemWidth and ItemHeight override the
 * defaults in both sizing and painting.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using System;
namespace ObroVik.Design.BstgDesigner
{
    public class RibbonMenuItem : BstgControl
    {
        /// <summary>
        /// Stores the owning view and sets the starting layout: a minimum height of 21 DPI-scaled
        /// pixels, an 8-point Segoe UI font scaled through GetFontSizeFromDpi, and a string format
        /// that trims at word boundaries.
        /// </summary>
        public RibbonMenuItem(RibbonMenuView ParentView)
        {
            this.ParentRibbonView = ParentView;
            this.MinimumSize = new System.Drawing.Size(0, this.GetSizeFromDpiInt(21));
            this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8));
            // Both alignments start centered, but OnPaint switches Alignment to Near before
            // drawing the caption, and that change stays on this shared format object.
            this.CurrFormat = new StringFormat();

            this.CurrFormat.Alignment = StringAlignment.Center;
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            this.CurrFormat.Trimming = StringTrimming.Word;
            this.HelperTextAllowed = false;
            this.IsMouseOverInvalidate = true;
            this.EnabledStateAllowed = true;
            this.ExpandAllowed = false;
        }

     /// <summary>
     /// Result is the width of the caption plus padding and image slot, and the taller of the
     /// padded image slot and 21 scaled pixels. Example with a 16x16 image, no gallery and scaling
     /// that leaves values unchanged: height = max(8 + 16, 21) = 24, and width = caption width + 8
     /// + 16 + 4.
     /// </summary>
     internal override void SetControlMinimumSize()
        {
            // size MinimumSize
            bool bShowCaption = true;
            int nWidth = 0;
            int nHeight = 0;
            // Gallery settings are read only when the item sits in a gallery container. Otherwise
            // the caption is shown and the item and image sizes stay 0, which means the image's
            // own size is used.
            if (this.Parent != null && (this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu is RibbonMenuGallery)
            {
                bShowCaption = ((this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu as RibbonMenuGallery).ShowItemCaption;
                nWidth = ((this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu as RibbonMenuGallery).ItemWidth;
                nHeight = ((this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu as RibbonMenuGallery).ItemHeight;
            }

            Graphics g = this.CreateGraphics();

            int nHeightEx = this.GetSizeFromDpiInt(8);
            int nWidthEx = this.GetSizeFromDpiInt(8);

            // An image-only item gets a tighter padding of 4 pixels, and this value is not
            // DPI-scaled.
            if (this.image != null && !bShowCaption)
            {
                nHeightEx = 4;
                nWidthEx = 4;
            }

            // An ItemHeight or ItemWidth greater than zero replaces the image's own dimension.
            // Both fallbacks use the image height, so the default slot is square.
            if (this.image != null)
            {
                // use image height as base
                if (nHeight > 0)
                {
                    nHeightEx = nHeightEx + this.GetSizeFromDpiInt(nHeight);
                }
                else
                {
                    nHeightEx = nHeightEx + this.GetSizeFromDpiInt(this.image.Size.Height);
                }

                if (nWidth > 0)
                {
                    nWidthEx = nWidthEx + this.GetSizeFromDpiInt(nWidth);
                }
                else
                {
                    nWidthEx = nWidthEx + this.GetSizeFromDpiInt(this.image.Size.Height);
                }
            }

            var size = new SizeF(0, 0); // to be initialized below

            // With no caption, the measured size stays 0 x 0, so only the padding and the image
            // slot count.
            if (bShowCaption)
            {
                // when caption is shown, item width is as much as needed to show full caption
                size = g.MeasureString(this.Caption, this.ControlFont);

                // The height never drops below 21 scaled pixels, which matches the minimum set in
                // the constructor.
                nHeightEx = Math.Max( nHeightEx, this.GetSizeFromDpiInt(21));
                nWidthEx = nWidthEx + this.GetSizeFromDpiInt(4); // +4 to prevent cutting of caption
            }

            // The measured caption width is rounded to whole pixels and added to the accumulated
            // padding and image width.
            if (image != null)
                this.MinimumSize = new System.Drawing.Size(Convert.ToInt32(size.Width) + nWidthEx, nHeightEx);
            else
                this.MinimumSize = new System.Drawing.Size(Convert.ToInt32(size.Width) + nWidthEx, nHeightEx);
            // Releases the Graphics object created for text measurement.
            g.Dispose();
        }


       /// <summary>
       /// Items are sized exactly to their content, so SetControlMinimumSize must run first or Size
       /// takes a stale MinimumSize.
       /// </summary>
       internal override void SetControlSize()
        {
            //size
            this.Size = this.MinimumSize;
        }

       /// <summary>
       /// Painting has three layers: the background, an optional hover highlight, then the image
       /// and caption placed using the same gallery settings as sizing.
       /// </summary>
       protected override void OnPaint(PaintEventArgs e)
        {

            //Bakground
            SolidBrush cb = new SolidBrush(GetBackgroundColor());
            // These start as null so the cleanup at the end disposes only the objects the hover
            // branch actually created.
            Pen cp = null;
            LinearGradientBrush hght = null;
            Point[] points;
            Color colorO = System.Drawing.Color.White;
            Color colorGH = System.Drawing.Color.White;

            //Fill Bakground of item
            e.Graphics.FillRectangle(cb, this.DisplayRectangle);

            //Rectangle
            System.Drawing.Rectangle rect = new Rectangle(this.DisplayRectangle.X,
                                                           this.DisplayRectangle.Y,
                                                           this.DisplayRectangle.Width,
                                                           this.DisplayRectangle.Height);

            //if mouse is over
            if (this.IsMouseOver)
            {
                // colorO is the main highlight fill, colorOS the outer border, and colorGH both
                // the light end of the bottom gradient and the inner border.
                colorO = System.Drawing.Color.FromArgb(254, 228, 134);
                Color colorOS = System.Drawing.Color.FromArgb(243, 207, 85);
                colorGH = System.Drawing.Color.FromArgb(254, 247, 224);

                //Fill Bakground of item
                e.Graphics.FillRectangle(cb, rect);

                //Fill Rectangle
                cb = new SolidBrush(colorO);

                // The solid highlight is inset by 2 pixels on each side, leaving room for the two
                // border outlines drawn afterwards.
                Rectangle rectFillRect = new Rectangle(rect.X + 2,
                                                       rect.Y + 2,
                                                       rect.Width - 4,
                                                       rect.Height - 4);

                e.Graphics.FillRectangle(cb, rectFillRect);

                //Fill with gradient

                //Find 1/3.5 of item height
                int t = Convert.ToInt32((rect.Height / 3.5));

                //Fill bottom
                hght = new LinearGradientBrush(new Rectangle(rect.Left,
                                                            rect.Bottom - t - 1,
                                                            rect.Width,
                                                            t + 1),
                                                            colorO,
                                                            colorGH,
                                                            LinearGradientMode.Vertical);

                // Each gradient band is t = item height / 3.5 rounded; for a 24-pixel item, 24 /
                // 3.5 = 6.86, so t = 7. The brush rectangle is one pixel taller than the band it
                // fills.
                Rectangle rectFillRectBot = new System.Drawing.Rectangle(rect.Left,
                                                                         rect.Bottom - t,
                                                                         rect.Width,
                                                                         t);

                e.Graphics.FillRectangle(hght, rectFillRectBot);

                //Fill top
                hght = new LinearGradientBrush(new Rectangle(rect.Left,
                                                            rect.Top,
                                                            rect.Width,
                                                            t + 1),
                                                            Color.FromArgb(254,240,185),
                                                            colorO,
                                                            LinearGradientMode.Vertical);

                // The top band fades from a pale yellow into colorO, so the highlight is lighter
                // at both the top and bottom edges.
                Rectangle rectFillRectTop = new System.Drawing.Rectangle(rect.Left,
                                                                        rect.Top,
                                                                        rect.Width,
                                                                        t);

                e.Graphics.FillRectangle(hght, rectFillRectTop);

                //Outher point
                cp = new Pen(colorOS, 1);
                // Nine points trace a closed outline around the item with 2-pixel diagonal
                // corners; the last point repeats the first to close the shape.
                points = new Point[9];
                points[0] = new Point(rect.X + 2, rect.Y);
                points[1] = new Point(rect.Right - 3, rect.Y);
                points[2] = new Point(rect.Right - 1, rect.Y + 2);
                points[3] = new Point(rect.Right - 1, rect.Bottom - 3);
                points[4] = new Point(rect.Right - 3, rect.Bottom - 1);
                points[5] = new Point(rect.X + 2, rect.Bottom - 1);
                points[6] = new Point(rect.X, rect.Bottom - 3);
                points[7] = new Point(rect.X, rect.Y + 2);
                points[8] = new Point(rect.X + 2, rect.Y);

                //Draw line
                e.Graphics.DrawLines(cp, points);

                //Inner point
                cp = new Pen(colorGH, 1);
                // A second outline sits one pixel inside the first, using the lighter colorGH for
                // an inner edge.
                points = new Point[9];
                points[0] = new Point(rect.X + 3, rect.Y + 1);
                points[1] = new Point(rect.Right - 4, rect.Y + 1);
                points[2] = new Point(rect.Right - 2, rect.Y + 3);
                points[3] = new Point(rect.Right - 2, rect.Bottom - 4);
                points[4] = new Point(rect.Right - 4, rect.Bottom - 2);
                points[5] = new Point(rect.X + 3, rect.Bottom - 2);
                points[6] = new Point(rect.X + 1, rect.Bottom - 4);
                points[7] = new Point(rect.X + 1, rect.Y + 3);
                points[8] = new Point(rect.X + 3, rect.Y + 1);

                //Draw line
                e.Graphics.DrawLines(cp, points);

            }

            //size item to text
            bool bShowCaption = true;
            int nWidth = 0;
            int nHeight = 0;
            // Sizing rules are read again here so the image and text placement match what
            // SetControlMinimumSize measured.
            if (this.Parent != null && (this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu is RibbonMenuGallery)
            {
                bShowCaption = ((this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu as RibbonMenuGallery).ShowItemCaption;
                nWidth = ((this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu as RibbonMenuGallery).ItemWidth;
                nHeight = ((this.Parent as RibbonMenuGalleryItemsContainer).ParentMenu as RibbonMenuGallery).ItemHeight;
            }

            //Display item location
            System.Drawing.Rectangle displayRectangle = new System.Drawing.Rectangle();
            // Content is centered on MinimumSize inside the actual width, then shifted right by 4,
            // or by 2 without a caption. Example: Width 100 and MinimumSize.Width 60 give x = 20 +
            // 4 = 24.
            if (bShowCaption)
            {
                displayRectangle = new System.Drawing.Rectangle(Convert.ToInt32((this.Width - this.MinimumSize.Width) / 2) + 4,
                0,
                this.MinimumSize.Width,
                this.Height);
            }
            else
            {
                displayRectangle = new System.Drawing.Rectangle(Convert.ToInt32((this.Width - this.MinimumSize.Width) / 2) + 2,
                0,
                this.MinimumSize.Width,
                this.Height);
            }

            //Draw image if exists
            System.Drawing.Rectangle rectIcon = new Rectangle();
            if (this.image != null)
            {
                // As in sizing, the default image box is square and based on the image height;
                // gallery ItemWidth and ItemHeight override it.
                int nWidthImage = this.GetSizeFromDpiInt(this.image.Size.Height);
                int nHeightImage = this.GetSizeFromDpiInt(this.image.Size.Height);

                //Calculate picture bounds
                if (nWidth > 0)
                {
                    nWidthImage = this.GetSizeFromDpiInt(nWidth);
                }

                if (nHeight > 0)
                {
                    nHeightImage = this.GetSizeFromDpiInt(nHeight);
                }

                // The image is vertically centered: for Height 24 and a 16-pixel image, its top is
                // at (24 - 16) / 2 = 4.
                rectIcon = new System.Drawing.Rectangle(displayRectangle.Left,
                    displayRectangle.Top + Convert.ToInt32((this.Height - nHeightImage) / 2),
                    nWidthImage,
                    nHeightImage);

                //Draw picture
                if (this.EnabledState == true)
                {
                    e.Graphics.DrawImage(this.image, rectIcon);
                }
                else
                {
                    // A disabled item draws a grayscale copy of the image instead of the image
                    // itself.
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(this.image), rectIcon);

                }
            }

            //Draw text
            if (bShowCaption)
            {
                System.Drawing.Rectangle rect2;
                rect2 = new System.Drawing.Rectangle();

                int nMultXRect = 2;

                // The caption begins 2 pixels past the icon; rectIcon stays empty when there is no
                // image. The text box spans the full item width.
                rect2 = new System.Drawing.Rectangle(displayRectangle.Left + rectIcon.Width + nMultXRect,
                                                0,
                                                rect.Width, this.Height);

                // Near places text right after the icon; LineAlignment stays centered, so the
                // caption is still vertically centered.
                this.CurrFormat.Alignment = StringAlignment.Near;

                // Enabled captions are drawn in black, and disabled ones in
                // BstgService.NotEnabledColor.
                if (this.EnabledState == true)
                {
                    cb = new SolidBrush(System.Drawing.Color.Black);
                }
                else
                {
                    cb = new SolidBrush(BstgService.NotEnabledColor);
                }

                e.Graphics.DrawString(this.Caption, this.ControlFont, cb, rect2, this.CurrFormat);

            }

            //Disposing variables
            if (cb != null)
            {
                // Only the most recently assigned brush, pen and gradient brush are disposed here.
                cb.Dispose();
            }

            //Pen
            if (cp != null)
            {
                cp.Dispose();
            }

            //Hight
            if (hght != null)
            {
                hght.Dispose();
            }

            //Must for Paint
            base.OnPaint(e);
        }
    }
}
