/*
 * Draws a designer button in one of three styles (Large, Borderless, Normal), with a caption and
 * an optional image. The Style setter sets a provisional height and, when Large is entered or
 * left, asks the parent tab to reset its primary items' minimum sizes. It then recomputes the
 * minimum size and size, has the parent recalculate its controls, and repaints. Large buttons take
 * their width from the tab's maximum primary item width, while the other styles stretch according
 * to Expand and the parent's layout. ParentBstgView.ResetActivated guards the tab reset in both
 * the setter and OnClientSizeChanged, so the reset is not started again while it is already
 * running. OnPaint draws an idle or a hover frame, then positions the image and caption for the
 * style, changing the shared CurrFormat alignment as it goes.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgGroupButton : BstgControl
    {
        #region Properties
        private BstgGroupButtonStyles style;
        public BstgGroupButtonStyles Style
        {
            get
            {
                return this.style;
            }
            set
            {
                // Assigning the current style does nothing: no relayout and no repaint.
                if (value != style)
                {
                    // The previous style is kept so that leaving Large can also trigger the tab
                    // reset.
                    BstgGroupButtonStyles oldstyle = this.style;
                    this.style = value;
                    if (value == BstgGroupButtonStyles.Large)
                    {
                        MinimumSize = new Size(0, GetSizeFromDpiInt(82));
                        this.Height = GetSizeFromDpiInt(82);
                    }
                    else if (value == BstgGroupButtonStyles.Borderless)
                    {
                        // Provisional Borderless height: the scaled image height, or 25 without an
                        // image. SetControlMinimumSize below replaces MinimumSize with the image
                        // height plus 10.
                        int h = GetSizeFromDpiInt(25);
                        if (image != null)
                            h = GetSizeFromDpiInt(image.Size.Height);

                        MinimumSize = new Size(0, h);
                        this.Height = h;
                    }
                    else if (value == BstgGroupButtonStyles.Normal)
                    {
                        MinimumSize = new Size(0, GetSizeFromDpiInt(25));
                        this.Height = GetSizeFromDpiInt(25);
                    }

                    // Recalc the maximum widths in a tab view
                    if (oldstyle == BstgGroupButtonStyles.Large || value == BstgGroupButtonStyles.Large)
                    {
                        BstgTab tab = GetParentTab();
                        // The flag is set around the reset, so OnClientSizeChanged, which tests
                        // the same flag, skips a nested reset while this one runs.
                        if ((tab != null) && (!ParentBstgView.ResetActivated))
                        {
                            // Recalc the maximum widths in a tab view
                            ParentBstgView.ResetActivated = true;
                            tab.ReSetPrimaryItemsMinimumSize();
                            ParentBstgView.ResetActivated = false;
                        }
                    }
                    
                    // The minimum size is computed first so that SetControlSize works from the new
                    // value; then the parent lays out its children again.
                    SetControlMinimumSize();
                    SetControlSize();
                    if (this.Parent != null)
                        (this.Parent as BstgControl).BstgRecalcControls();
                    this.Invalidate();
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ParentView"></param>
        public BstgGroupButton(BstgView ParentView)
        {
            ParentBstgView = ParentView;
            // The initial minimum height is the Large height, 82 scaled.
            MinimumSize = new Size(0, GetSizeFromDpiInt(82));

            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(9));

            CurrFormat = new StringFormat();
            // Centre alignment suits Large. OnPaint rewrites Alignment on this shared format for
            // each style before drawing the caption.
            CurrFormat.Alignment = StringAlignment.Center;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;

            HelperTextAllowed = false;
            IsMouseOverInvalidate = true;

            EnabledStateAllowed = true;
            ExpandAllowed = true;
            Expand = ExpandEnum.Neither;
        }

        #region Set Control Size
        /// <summary>
        /// Set minimum size of the control
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            // Calculate the whole control height

            Graphics grfx = this.CreateGraphics();

            if (Style == BstgGroupButtonStyles.Large)
            {
                int imageWidth = 0;
                if (image != null)
                    imageWidth = Math.Min(image.Width, GetSizeFromDpiInt(32));

                // Large: the caption may wrap to at most two lines. The minimum width is the
                // measured width at that height plus 20 scaled, and the height is fixed at 82
                // scaled. For example, a caption 70 px wide across two lines gives a minimum width
                // of 90 at 100% scale.
                int maximumHeight = OneLineHeight * 2;
                SizeF stringSize = BstgService.GetStringSizeByHeight(grfx, Caption, this.ControlFont, maximumHeight, this.CurrFormat);

                MinimumSize = new Size(Convert.ToInt32(stringSize.Width) + GetSizeFromDpiInt(20), GetSizeFromDpiInt(82));
            }
            else if (Style == BstgGroupButtonStyles.Borderless)
            {
                // Borderless with an image: height = 10 + scaled image height, and width = caption
                // + h + 8, which leaves room for the image beside the text. For example, a 16 px
                // image and a 50 px caption give h = 26 and a width of 84. Without an image the
                // height is 25 and the width is caption + 18.
                int h = GetSizeFromDpiInt(10);
                if (image != null)
                {
                    h += GetSizeFromDpiInt(image.Size.Height);
                }
                else
                {
                    h = GetSizeFromDpiInt(25);
                }

                SizeF stringSize = grfx.MeasureString(Caption, this.ControlFont);

                if (image != null)
                    MinimumSize = new Size(Convert.ToInt32(stringSize.Width) + h + 8, h);                    
                else
                    MinimumSize = new Size(Convert.ToInt32(stringSize.Width) + GetSizeFromDpiInt(18), h);
            }
            else if (Style == BstgGroupButtonStyles.Normal)
            {
                // Normal: padding of 10, plus 16 when an image is present. Width = caption +
                // padding + 8, for example 50 + 26 + 8 = 84 with an image and 68 without. The
                // height is always 25 scaled.
                int w = GetSizeFromDpiInt(10);

                if (image != null)
                {
                    w += GetSizeFromDpiInt(16);
                }

                SizeF stringSize = grfx.MeasureString(Caption, this.ControlFont);
                MinimumSize = new Size(Convert.ToInt32(stringSize.Width) + w + 8, GetSizeFromDpiInt(25));
            }
            
            grfx.Dispose();
         }

        /// <summary>
        /// Set size of the control
        /// </summary>
        internal override void SetControlSize()
        {
            // Large ignores Expand and takes its width from the parent tab's maximum primary item
            // width, so Large buttons in a tab share one width. Outside a tab it keeps its minimum
            // size.
            if (Style == BstgGroupButtonStyles.Large)
            {
                BstgTab tab = GetParentTab();
                if (tab != null)
                {
                    this.Size = new Size(tab.GetMaximumPrimaryItemWidth(), MinimumSize.Height);
                }
                else
                    this.Size = MinimumSize;
            }
            else if (Expand == ExpandEnum.Both || Expand == ExpandEnum.Horizontal)
            {
                if (this.Parent != null && Style != BstgGroupButtonStyles.Large)
                {
                    // Inside a horizontally laid-out container the button keeps its minimum size,
                    // so siblings placed side by side keep their widths.
                    if (this.Parent != null && this.Parent is BstgLayoutContainer && (this.Parent as BstgLayoutContainer).ChildrenLayout == ChildrenLayoutEnum.Horizontal)
                    {
                        this.Size = MinimumSize;
                        return;
                    }
                    else
                        if (this.Parent != null && (this.Parent is BstgGroupBox || this.Parent is BstgLayoutContainer) &&
                            (this.Parent as BstgControl).Expand != ExpandEnum.Both && (this.Parent as BstgControl).Expand != ExpandEnum.Horizontal)
                            this.Size = new Size(Math.Max(MinimumSize.Width, this.Parent.Width - this.Location.X - 3), MinimumSize.Height);
                        else
                            this.Size = new Size((this.Parent as BstgControl).MinimumChildControlsWidth - 2, MinimumSize.Height);
                }
                else                
                    this.Size = MinimumSize;
            }
            else
                this.Size = MinimumSize;
        }

        /// <summary>
        /// Any size change of a Large button makes the tab reset its primary item minimum sizes,
        /// unless a reset is already running.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            if (Style == BstgGroupButtonStyles.Large)
            {
                BstgTab tab = GetParentTab();
                if ((tab != null)&&(!ParentBstgView.ResetActivated))
                {
                    // Recalc the maximum widths in a tab view
                    ParentBstgView.ResetActivated = true;
                    tab.ReSetPrimaryItemsMinimumSize();
                    ParentBstgView.ResetActivated = false;
                }
            }
        }

        #endregion Set Control Size
        /// <summary>
        /// Paint the control
        /// </summary>
        /// <param name="e">Event receiver</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The whole control is first filled with the background colour; the brush is later
            // replaced for the hover fill and the text.
            SolidBrush BackgroundBrush = new SolidBrush(GetBackgroundColor());
            Pen BorderLinePen = null;
            LinearGradientBrush Gradient = null;
            Color Color1;
            Color Color2;
            Color Color3;
            Point[] LinePoints;

            e.Graphics.FillRectangle(BackgroundBrush, this.DisplayRectangle);

            Rectangle OuterRectangle = new Rectangle();
            // Large shifts the frame down 1 px and shortens it by 5 px. The strip left at the
            // bottom holds the two separator lines drawn further down.
            if (Style == BstgGroupButtonStyles.Large)
            {
                OuterRectangle = new Rectangle(this.DisplayRectangle.X,
                                                this.DisplayRectangle.Y + 1,
                                                this.DisplayRectangle.Width,
                                                this.DisplayRectangle.Height - 5);
            }
            else
                OuterRectangle = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width, this.DisplayRectangle.Height);
            
            // The idle look is used when the pointer is away or the button is disabled, so a
            // disabled button never shows the hover look.
            if (!IsMouseOver || !EnabledState)
            {
                // An idle Borderless button draws no frame, only the background fill.
                if (Style != BstgGroupButtonStyles.Borderless)
                {
                    Color1 = Color.FromArgb(237, 239, 241);
                    Color2 = Color.FromArgb(161, 162, 164);
                    Color3 = Color.FromArgb(222, 223, 224);
                    // When disabled, the bottom edge uses the top edge's colour and the gradient
                    // runs between two equal greys, so the frame looks flat.
                    if (!EnabledState)
                        Color2 = Color3;

                    if (EnabledState)
                        Gradient = new LinearGradientBrush(this.DisplayRectangle, Color.White, Color1, LinearGradientMode.Vertical);
                    else
                        Gradient = new LinearGradientBrush(this.DisplayRectangle, Color.FromArgb(250, 250, 250), Color.FromArgb(250, 250, 250), LinearGradientMode.Vertical);

                    e.Graphics.FillRectangle(Gradient, OuterRectangle);

                    BorderLinePen = new Pen(Color3);
                    LinePoints = new Point[4];
                    // The top edge has 2 px diagonal corner cuts; the bottom edge below uses the
                    // same cut shape.
                    LinePoints[0] = new Point(OuterRectangle.X, OuterRectangle.Y + 2);
                    LinePoints[1] = new Point(OuterRectangle.X + 2, OuterRectangle.Y);
                    LinePoints[2] = new Point(OuterRectangle.Right - 3, OuterRectangle.Y);
                    LinePoints[3] = new Point(OuterRectangle.Right - 1, OuterRectangle.Y + 2);
                    e.Graphics.DrawLines(BorderLinePen, LinePoints);

                    BorderLinePen = new Pen(Color2);
                    LinePoints = new Point[4];
                    LinePoints[0] = new Point(OuterRectangle.Right - 1, OuterRectangle.Bottom - 3);
                    LinePoints[1] = new Point(OuterRectangle.Right - 3, OuterRectangle.Bottom - 1);
                    LinePoints[2] = new Point(OuterRectangle.X + 2, OuterRectangle.Bottom - 1);
                    LinePoints[3] = new Point(OuterRectangle.X, OuterRectangle.Bottom - 3);
                    e.Graphics.DrawLines(BorderLinePen, LinePoints);

                    // The side edges use a vertical gradient from the top-edge colour to the
                    // bottom-edge colour, so they join both edges without a break.
                    Gradient = new LinearGradientBrush(OuterRectangle, Color3, Color2, LinearGradientMode.Vertical);
                    BorderLinePen = new Pen(Gradient);
                    LinePoints = new Point[2];
                    LinePoints[0] = new Point(OuterRectangle.X, OuterRectangle.Y + 2);
                    LinePoints[1] = new Point(OuterRectangle.X, OuterRectangle.Bottom - 3);
                    e.Graphics.DrawLine(BorderLinePen, LinePoints[0], LinePoints[1]);

                    LinePoints = new Point[2];
                    LinePoints[0] = new Point(OuterRectangle.Right - 1, OuterRectangle.Y + 2);
                    LinePoints[1] = new Point(OuterRectangle.Right - 1, OuterRectangle.Bottom - 3);
                    e.Graphics.DrawLine(BorderLinePen, LinePoints[0], LinePoints[1]);
                }
            }
            else
            {
                // Hover look: the background colour goes under the whole frame, then a solid inner
                // fill inset 2 px, then gradient bands at the bottom and top.
                Color1 = Color.FromArgb(254, 228, 134);
                Color2 = Color.FromArgb(243, 207, 85);
                Color3 = Color.FromArgb(254, 247, 224);

                e.Graphics.FillRectangle(BackgroundBrush, OuterRectangle);
                BackgroundBrush = new SolidBrush(Color1);
                Rectangle InnerRectangle = new Rectangle(OuterRectangle.X + 2, OuterRectangle.Y + 2, OuterRectangle.Width - 4, OuterRectangle.Height - 4);
                e.Graphics.FillRectangle(BackgroundBrush, InnerRectangle);

                // Each band is the frame height divided by 3.5. For example, a Large frame of 77
                // px gives 22, and a Normal frame of 25 gives 7.
                int LowerRectHeight = Convert.ToInt32(OuterRectangle.Height / 3.5);
                // The brush rectangle is one pixel taller than the band it fills and starts a
                // pixel above it, so the band lies wholly inside the gradient.
                Gradient = new LinearGradientBrush(
                                new Rectangle(OuterRectangle.Left,
                                    OuterRectangle.Bottom - LowerRectHeight - 1,
                                    OuterRectangle.Width,
                                    LowerRectHeight + 1),
                                Color1,
                                Color3,
                                LinearGradientMode.Vertical);

                Rectangle LowerRect = new Rectangle(OuterRectangle.Left,
                    OuterRectangle.Bottom - LowerRectHeight,
                    OuterRectangle.Width,
                    LowerRectHeight);
                e.Graphics.FillRectangle(Gradient, LowerRect);

                // Upper rectangle
                Gradient = new LinearGradientBrush(
                                new Rectangle(OuterRectangle.Left,
                                    OuterRectangle.Top, 
                                    OuterRectangle.Width,
                                    LowerRectHeight + 1),
                                Color.FromArgb(254, 240, 185),
                                Color1,
                                LinearGradientMode.Vertical);

                // The upper band has the same height as the lower one and fades from a lighter
                // tone to the inner fill colour.
                LowerRect = new Rectangle(OuterRectangle.Left,
                    OuterRectangle.Top,
                    OuterRectangle.Width,
                    LowerRectHeight);
                e.Graphics.FillRectangle(Gradient, LowerRect);

                BorderLinePen = new Pen(Color2);
                // Nine points close the octagonal outline, since the last point repeats the first;
                // a second outline one pixel inside follows in the lighter colour.
                LinePoints = new Point[9];
                LinePoints[0] = new Point(OuterRectangle.X + 2, OuterRectangle.Y);
                LinePoints[1] = new Point(OuterRectangle.Right - 3, OuterRectangle.Y);
                LinePoints[2] = new Point(OuterRectangle.Right - 1, OuterRectangle.Y + 2);
                LinePoints[3] = new Point(OuterRectangle.Right - 1, OuterRectangle.Bottom - 3);
                LinePoints[4] = new Point(OuterRectangle.Right - 3, OuterRectangle.Bottom - 1);
                LinePoints[5] = new Point(OuterRectangle.X + 2, OuterRectangle.Bottom - 1);
                LinePoints[6] = new Point(OuterRectangle.X, OuterRectangle.Bottom - 3);
                LinePoints[7] = new Point(OuterRectangle.X, OuterRectangle.Y + 2);
                LinePoints[8] = new Point(OuterRectangle.X + 2, OuterRectangle.Y);
                e.Graphics.DrawLines(BorderLinePen, LinePoints);

                BorderLinePen = new Pen(Color3);
                LinePoints = new Point[9];
                LinePoints[0] = new Point(OuterRectangle.X + 3, OuterRectangle.Y + 1);
                LinePoints[1] = new Point(OuterRectangle.Right - 4, OuterRectangle.Y + 1);
                LinePoints[2] = new Point(OuterRectangle.Right - 2, OuterRectangle.Y + 3);
                LinePoints[3] = new Point(OuterRectangle.Right - 2, OuterRectangle.Bottom - 4);
                LinePoints[4] = new Point(OuterRectangle.Right - 4, OuterRectangle.Bottom - 2);
                LinePoints[5] = new Point(OuterRectangle.X + 3, OuterRectangle.Bottom - 2);
                LinePoints[6] = new Point(OuterRectangle.X + 1, OuterRectangle.Bottom - 4);
                LinePoints[7] = new Point(OuterRectangle.X + 1, OuterRectangle.Y + 3);
                LinePoints[8] = new Point(OuterRectangle.X + 3, OuterRectangle.Y + 1);
                e.Graphics.DrawLines(BorderLinePen, LinePoints);
            }

            // Two lines are drawn in the bottom strip, just under the frame, whose lowest row is
            // DisplayRectangle.Bottom - 5.
            if (Style == BstgGroupButtonStyles.Large && EnabledState)
            {
                BackgroundBrush = new SolidBrush(Color.FromArgb(225, 226, 226));
                BorderLinePen = new Pen(BackgroundBrush);

                LinePoints = new Point[2];
                LinePoints[0] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 4);
                LinePoints[1] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4);
                e.Graphics.DrawLine(BorderLinePen, LinePoints[0], LinePoints[1]);

                BackgroundBrush = new SolidBrush(Color.FromArgb(243, 243, 244));
                BorderLinePen = new Pen(BackgroundBrush);

                LinePoints = new Point[2];
                LinePoints[0] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 3);
                LinePoints[1] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 3);
                e.Graphics.DrawLine(BorderLinePen, LinePoints[0], LinePoints[1]);
            }

            // Borderless and Normal centre a block of MinimumSize.Width, shifted right by 10 or 8.
            // For example, Width 120 and MinimumSize.Width 84 give 36/2 + 8 = 26. Large leaves
            // this rectangle empty.
            Rectangle CaptionRectangle = new Rectangle();
            if (Style == BstgGroupButtonStyles.Borderless)
            {
                CaptionRectangle = new Rectangle(Convert.ToInt32((this.Width - MinimumSize.Width) / 2) + 10,
                    0,
                    MinimumSize.Width, this.Height);
            }
            else if (Style == BstgGroupButtonStyles.Normal)
            {
                CaptionRectangle = new Rectangle(Convert.ToInt32((this.Width - MinimumSize.Width) / 2) + 8,
                    0,
                    MinimumSize.Width, this.Height);
            }

            Rectangle ImageRectangle = new Rectangle();
            int ImageSize = 0;
            // Image placement: Large puts a 32 px scaled square, centred, 10 px from the top;
            // Borderless puts a square of the scaled image height at the caption's left,
            // vertically centred; Normal puts a 16 px square at y = 5.
            if (image != null)
            {
                if (Style == BstgGroupButtonStyles.Large)
                {
                    ImageSize = GetSizeFromDpiInt(32);
                    ImageRectangle = new Rectangle(Convert.ToInt32((OuterRectangle.Width - ImageSize) / 2),
                        10,
                        ImageSize,
                        ImageSize);
                }
                else if (Style == BstgGroupButtonStyles.Borderless)
                {
                    ImageSize = GetSizeFromDpiInt(image.Size.Height);
                    ImageRectangle = new Rectangle(CaptionRectangle.Left,
                        CaptionRectangle.Top + Convert.ToInt32((this.Height - ImageSize) / 2),
                        ImageSize,
                        ImageSize);
                }
                else if (Style == BstgGroupButtonStyles.Normal)
                {
                    ImageSize = GetSizeFromDpiInt(16);
                    ImageRectangle = new Rectangle(CaptionRectangle.Left,
                        5,
                        ImageSize,
                        ImageSize);
                }

                // A disabled button draws a grayscale copy of the image instead of the image
                // itself.
                if (EnabledState)
                {
                    e.Graphics.DrawImage(image, ImageRectangle);
                }
                else
                {
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), ImageRectangle);
                }
            }

            Rectangle MyRectangle = new Rectangle();
            if (Style == BstgGroupButtonStyles.Large)
            {
                // Large text goes 5 px below the image, or from y = 10 without one, inset 5 px on
                // each side. Alignment is set back to Center because the other styles leave Near
                // in the shared format.
                if (image != null)
                    MyRectangle = new Rectangle(5, ImageRectangle.Bottom + 5, OuterRectangle.Width - 10, OuterRectangle.Height - ImageRectangle.Bottom - 15);
                else
                    MyRectangle = new Rectangle(5, 10, OuterRectangle.Width - 10, OuterRectangle.Height - 20);
                CurrFormat.Alignment = StringAlignment.Center;
            }
            else if (Style == BstgGroupButtonStyles.Borderless || Style == BstgGroupButtonStyles.Normal)
            {
                // Text starts after the image plus a 4 px gap. Without an image, ImageRectangle
                // has width 0, so the text starts at the caption block's left.
                int md = 4;
                MyRectangle = new Rectangle(CaptionRectangle.Left + ImageRectangle.Width + md, 0, OuterRectangle.Width - 15, this.Height);
                CurrFormat.Alignment = StringAlignment.Near;
            }

            // Black when enabled and NotEnabledColor when disabled, the same rule the edit box
            // uses for its caption.
            if (EnabledState)
                BackgroundBrush = new SolidBrush(Color.Black);
            else
                BackgroundBrush = new SolidBrush(BstgService.NotEnabledColor);

            e.Graphics.DrawString(Caption, this.ControlFont, BackgroundBrush, MyRectangle, CurrFormat);

            if (BackgroundBrush != null)
                BackgroundBrush.Dispose();

            if (BorderLinePen != null)
                BorderLinePen.Dispose();

            if (Gradient != null)
                Gradient.Dispose();

            base.OnPaint(e);
        }
    }
}
