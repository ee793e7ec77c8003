/*
 * Draws a tall button whose optional image sits above a caption of up to two centered lines. Its
 * minimum width comes from the measured caption, and when the button sits in a tab, every such
 * button takes the tab's widest primary-item width. Resizing or disposing the button asks the tab
 * to recompute primary item sizes. The view's ResetActivated flag is raised around that call so
 * that size changes it causes do not start the same recomputation again. OnPaint picks one of two
 * looks: a gray gradient frame when the button is idle or disabled, and an amber highlight when it
 * is enabled and hovered. It adds two shadow lines under the button when it is enabled.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgRegularButton : BstgControl
    {
        protected override void FillDragAndDropDefaultsLists()
        {
            // Only a BstgGroupPrimaryItem accepts this button in drag and drop, and Dispose and
            // OnClientSizeChanged adjust that holder.
            DragAndDropParents.Add(typeof(BstgGroupPrimaryItem));
        }

        public BstgRegularButton(BstgView ParentView)
        {
            ParentBstgView = ParentView;
            // Height is fixed at a DPI-scaled 82; width stays 0 until SetControlMinimumSize
            // measures the caption.
            MinimumSize = new Size(0, GetSizeFromDpiInt(82));
            ControlFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(9));

            // The same format is used to measure the caption in SetControlMinimumSize and to draw
            // it in OnPaint, so both see identical centering and word trimming.
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Center;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;
            // OnPaint reads IsMouseOver and EnabledState to choose between the idle, hover and
            // disabled looks.
            IsMouseOverInvalidate = true;
            EnabledStateAllowed = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Before disposing, the button clears its holder's PrimaryItem reference, lets the tab
            // recompute its primary item sizes, and collapses the holder to 5 by 30.
            if (Parent != null)
            {
                if (Parent is BstgGroupPrimaryItem)
                {
                    ((BstgGroupPrimaryItem)Parent).PrimaryItem = null;
                }
                BstgTab ParentBstgTab = GetParentTab();
                if (ParentBstgTab != null)
                {
                    // ResetActivated stops re-entry: while this call runs, any nested trigger from
                    // OnClientSizeChanged sees the flag and skips its own reset. The flag is
                    // cleared afterwards so later changes can trigger it again.
                    if (!ParentBstgView.ResetActivated)
                    {
                        ParentBstgView.ResetActivated = true;
                        ParentBstgTab.ReSetPrimaryItemsMinimumSize();
                        ParentBstgView.ResetActivated = false;
                    }
                }
                Parent.Size = new Size(5, 30);
            }
            base.Dispose(disposing);
        }

        internal override void SetControlMinimumSize()
        {
            // The Graphics object is only used for text measurement and is disposed at the end of
            // the method.
            Graphics g = CreateGraphics();

            int ImageWidth = 0;
            if (image != null)
            {
                ImageWidth = Math.Min(GetSizeFromDpiInt(image.Width), GetSizeFromDpiInt(32));
            }

            // Measures the caption as if it had two lines of height, so long captions can wrap
            // onto a second line instead of widening the button.
            int StringHeight = OneLineHeight * 2;
            SizeF StringSize = BstgService.GetStringSizeByHeight(g, Caption, ControlFont, StringHeight, CurrFormat);
            // Adds 20 pixels of horizontal padding to the measured text width; for example, 60.4
            // rounds to 60 and becomes 80.
            int TextWidth = Convert.ToInt32(StringSize.Width) + 20;
            // Never narrower than a DPI-scaled 82; if that value is 82, an 80-pixel text width
            // still gives an 82-pixel button.
            int MinWidth = Math.Max(TextWidth, GetSizeFromDpiInt(82));
            MinimumSize = new Size(MinWidth, GetSizeFromDpiInt(82));

            g.Dispose();
        }

        internal override void SetControlSize()
        {
            // Inside a tab, all primary buttons share the tab's maximum primary-item width, so
            // they line up; outside a tab, the button simply takes its minimum size.
            BstgTab ParentBstgTab = GetParentTab();

            if (ParentBstgTab != null)
            {
                Size = new Size(ParentBstgTab.GetMaximumPrimaryItemWidth(), MinimumSize.Height);
            }
            else
            {
                Size = MinimumSize;
            }
            // Repaints because the width may have changed even when the size was set to the same
            // height.
            Invalidate();
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);

            // A client-size change alters the width the tab compares across its primary items, so
            // the tab recomputes under the same ResetActivated guard that Dispose uses.
            BstgTab ParentBstgTab = GetParentTab();

            if (ParentBstgTab != null)
            {
                if (!ParentBstgView.ResetActivated)
                {
                    ParentBstgView.ResetActivated = true;
                    ParentBstgTab.ReSetPrimaryItemsMinimumSize();
                    ParentBstgView.ResetActivated = false;
                }
            }

            if (Parent != null)
            {
                // Keeps the holder one pixel wider than the button.
                Parent.Width = Width + 1;
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            SolidBrush EmptyBrush = new SolidBrush(GetBackgroundColor());
            Pen TempPen = null;
            LinearGradientBrush TempBrush = null;
            Point[] pta;
            Color MOBk = Color.White;
            Color MOBr = Color.White;
            Color MODBr = Color.White;
            SolidBrush FontBrush = null;
            RectangleF FontRect;
            Image SmImage;
            
            // Clears the whole area first; the hover branch reuses this brush to clear the button
            // rectangle again.
            e.Graphics.FillRectangle(EmptyBrush, DisplayRectangle);

            // Leaves the top row and the bottom four rows outside the button, where the
            // enabled-state shadow lines at Bottom - 4 and Bottom - 3 are drawn; for example, an
            // 82-high control gives a button from Y 1 with height 77.
            Rectangle ButtonRect = new Rectangle(
                DisplayRectangle.X, DisplayRectangle.Y + 1, 
                DisplayRectangle.Width, DisplayRectangle.Height - 5);

            // The hover look is used only when the button is both hovered and enabled; every other
            // case uses the gray frame.
            if ((!IsMouseOver) || (!EnabledState))
            {
                MOBk = Color.FromArgb(237, 239, 241);
                MOBr = Color.FromArgb(161, 162, 164);
                MODBr = Color.FromArgb(222, 223, 224);
                if (!EnabledState)
                {
                    // When disabled, the bottom edge uses the same light color as the top, so the
                    // frame looks flat.
                    MOBr = MODBr;
                }
                if (!EnabledState)
                {
                    // When disabled, a white-to-white gradient removes the shading and leaves a
                    // plain white face.
                    TempBrush = new LinearGradientBrush(DisplayRectangle, Color.White, Color.White, LinearGradientMode.Vertical);
                }
                else
                {
                    TempBrush = new LinearGradientBrush(DisplayRectangle, Color.White, MOBk, LinearGradientMode.Vertical);
                }
                e.Graphics.FillRectangle(TempBrush, ButtonRect);

                // Top edge with 2-pixel diagonal corners, drawn in the lighter border color.
                TempPen = new Pen(MODBr, 1f);
                pta = new Point[4];
                pta[0] = new Point(ButtonRect.X, ButtonRect.Y + 2);
                pta[1] = new Point(ButtonRect.X + 2, ButtonRect.Y);
                pta[2] = new Point(ButtonRect.Right - 3, ButtonRect.Y);
                pta[3] = new Point(ButtonRect.Right - 1, ButtonRect.Y + 2);
                e.Graphics.DrawLines(TempPen, pta);
                // Bottom edge with matching corners, drawn in the darker border color.
                TempPen = new Pen(MOBr, 1f);
                pta = new Point[4];
                pta[0] = new Point(ButtonRect.Right - 1, ButtonRect.Bottom - 3);
                pta[1] = new Point(ButtonRect.Right - 3, ButtonRect.Bottom - 1);
                pta[2] = new Point(ButtonRect.X + 2, ButtonRect.Bottom - 1);
                pta[3] = new Point(ButtonRect.X, ButtonRect.Bottom - 3);
                e.Graphics.DrawLines(TempPen, pta);
                // The side lines use a vertical gradient from the light color to the dark one, so
                // they blend from the top edge into the bottom edge.
                TempBrush = new LinearGradientBrush(ButtonRect, MODBr, MOBr, LinearGradientMode.Vertical);

                TempPen = new Pen(TempBrush, 1f);
                pta = new Point[2];
                pta[0] = new Point(ButtonRect.X, ButtonRect.Y + 2);
                pta[1] = new Point(ButtonRect.X, ButtonRect.Bottom - 3);
                e.Graphics.DrawLine(TempPen, pta[0], pta[1]);
                pta = new Point[2];
                pta[0] = new Point(ButtonRect.Right - 1, ButtonRect.Y + 2);
                pta[1] = new Point(ButtonRect.Right - 1, ButtonRect.Bottom - 3);
                e.Graphics.DrawLine(TempPen, pta[0], pta[1]);
                
            }
            else
            {
                MOBk = Color.FromArgb(254, 228, 134);
                MOBr = Color.FromArgb(243, 207, 85);
                MODBr = Color.FromArgb(254, 247, 224);

                // Hover look: an amber inner face inset by 2 pixels, with gradient bands at the
                // top and bottom.
                e.Graphics.FillRectangle(EmptyBrush, ButtonRect);
                EmptyBrush = new SolidBrush(MOBk);
                e.Graphics.FillRectangle(EmptyBrush, 
                    new Rectangle(ButtonRect.X + 2, ButtonRect.Y + 2, ButtonRect.Width - 4, ButtonRect.Height - 4));

                // Each band is about two sevenths of the button height; a 77-pixel button gives
                // Convert.ToInt32(22.0) = 22.
                int TempHeight = Convert.ToInt32(ButtonRect.Height / 3.5);
                // The brush rectangle is one pixel taller than the area it fills, so the fill
                // covers only part of one gradient span.
                TempBrush = new LinearGradientBrush(
                    new Rectangle(ButtonRect.Left, ButtonRect.Bottom - TempHeight - 1, 
                    ButtonRect.Width, TempHeight + 1), MOBk, MODBr, LinearGradientMode.Vertical);
                Rectangle GradientRectangle = new Rectangle(ButtonRect.Left, 
                    ButtonRect.Bottom - TempHeight, ButtonRect.Width, TempHeight);
                e.Graphics.FillRectangle(TempBrush, GradientRectangle);
                TempBrush = new LinearGradientBrush(
                    new Rectangle(ButtonRect.Left, ButtonRect.Top, ButtonRect.Width, TempHeight + 1),
                    Color.FromArgb(254, 240, 185), MOBk, LinearGradientMode.Vertical);
                GradientRectangle = new Rectangle(ButtonRect.Left, ButtonRect.Top, ButtonRect.Width, TempHeight);
                e.Graphics.FillRectangle(TempBrush, GradientRectangle);

                // Closed outline of nine points, with the last equal to the first, forming a
                // rectangle with 2-pixel diagonal corners.
                TempPen = new Pen(MOBr, 1f);
                pta = new Point[9];
                pta[0] = new Point(ButtonRect.X + 2, ButtonRect.Y);
                pta[1] = new Point(ButtonRect.Right - 3, ButtonRect.Y);
                pta[2] = new Point(ButtonRect.Right - 1, ButtonRect.Y + 2);
                pta[3] = new Point(ButtonRect.Right - 1, ButtonRect.Bottom - 3);
                pta[4] = new Point(ButtonRect.Right - 3, ButtonRect.Bottom - 1);
                pta[5] = new Point(ButtonRect.X + 2, ButtonRect.Bottom - 1);
                pta[6] = new Point(ButtonRect.X, ButtonRect.Bottom - 3);
                pta[7] = new Point(ButtonRect.X, ButtonRect.Y + 2);
                pta[8] = new Point(ButtonRect.X + 2, ButtonRect.Y);
                e.Graphics.DrawLines(TempPen, pta);

                // A second, lighter outline inset by one pixel gives the hover frame an inner
                // highlight.
                TempPen = new Pen(MODBr, 1f);
                pta = new Point[9];
                pta[0] = new Point(ButtonRect.X + 3, ButtonRect.Y + 1);
                pta[1] = new Point(ButtonRect.Right - 4, ButtonRect.Y + 1);
                pta[2] = new Point(ButtonRect.Right - 2, ButtonRect.Y + 3);
                pta[3] = new Point(ButtonRect.Right - 2, ButtonRect.Bottom - 4);
                pta[4] = new Point(ButtonRect.Right - 4, ButtonRect.Bottom - 2);
                pta[5] = new Point(ButtonRect.X + 3, ButtonRect.Bottom - 2);
                pta[6] = new Point(ButtonRect.X + 1, ButtonRect.Bottom - 4);
                pta[7] = new Point(ButtonRect.X + 1, ButtonRect.Y + 3);
                pta[8] = new Point(ButtonRect.X + 3, ButtonRect.Y + 1);
                e.Graphics.DrawLines(TempPen, pta);
            }

            if (EnabledState)
            {
                // Two shadow lines under the enabled button, the upper one darker and one pixel
                // longer at each end than the lower.
                EmptyBrush = new SolidBrush(Color.FromArgb(225, 226, 226));
                TempPen = new Pen(EmptyBrush, 1f);
                pta = new Point[2];
                pta[0] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Bottom - 4);
                pta[1] = new Point(DisplayRectangle.Right - 2, DisplayRectangle.Bottom - 4);
                e.Graphics.DrawLine(TempPen, pta[0], pta[1]);
               
                EmptyBrush = new SolidBrush(Color.FromArgb(243, 243, 244));
                TempPen = new Pen(EmptyBrush, 1f);
                pta = new Point[2];
                pta[0] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Bottom - 3);
                pta[1] = new Point(DisplayRectangle.Right - 3, DisplayRectangle.Bottom - 3);
                e.Graphics.DrawLine(TempPen, pta[0], pta[1]);
            }

            // Stays an empty rectangle when there is no image, so the caption layout below falls
            // back to its own top margin.
            Rectangle ImageRectangle = new Rectangle();
            if (image != null)
            {
                int ButtonImageSize = Math.Min(GetSizeFromDpiInt(image.Width), GetSizeFromDpiInt(32));

                // Centers the image horizontally, 10 pixels from the top, capped at a DPI-scaled
                // 32; an 82-wide button with a 32-pixel image puts it at X 25.
                ImageRectangle = new Rectangle(Convert.ToInt32((ButtonRect.Width - ButtonImageSize) / 2),
                    10, ButtonImageSize, ButtonImageSize);
                if (EnabledState)
                {
                    e.Graphics.DrawImage(image, ImageRectangle);
                }
                else
                {
                    // A disabled button shows a grayscale copy of its image.
                    SmImage = BstgService.ConvertToGrayscale(image);
                    e.Graphics.DrawImage(SmImage, ImageRectangle);
                }
            }
            if (image != null)
            {
                // Places the caption 5 pixels below the image with 5-pixel side margins; with the
                // image bottom at 42 and a button height of 77, the text box starts at Y 47 and is
                // 20 pixels high.
                FontRect = new Rectangle(5, ImageRectangle.Bottom + 5, 
                    ButtonRect.Width - 10, ButtonRect.Height - ImageRectangle.Bottom - 15);
            }
            else
            {
                // Without an image, the caption box has 10-pixel top and bottom margins.
                FontRect = new Rectangle(5, 10, 
                    ButtonRect.Width - 10, ButtonRect.Height - 20);
            }
            if (EnabledState)
            {
                FontBrush = new SolidBrush(Color.Black);                
            }
            else
            { 
                FontBrush = new SolidBrush(BstgService.NotEnabledColor);
            }
            e.Graphics.DrawString(Caption, ControlFont, FontBrush, FontRect, CurrFormat);

            FontBrush.Dispose();
            TempPen.Dispose();
            TempBrush.Dispose();

            base.OnPaint(e);
        }
    }
}
