/*
 * Draws a quick-access command button for the designer view: a background in the view's Office
 * colour, a faint shadow strip and a border line at the right edge, an optional 16-unit icon, and
 * the caption. On hover it adds a translucent fill and an inset frame whose colours come from the
 * parent view's current Office style. SetControlMinimumSize takes the width from the measured
 * caption plus the fixed left interspace and keeps the height set in the constructor.
 * FillDragAndDropDefaultsLists declares the types this button may shuffle with and the parent type
 * it belongs to.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// The button is hidden from the Toolbox and COM and is created with its owning view.
    /// </summary>
    [ToolboxItem(false)]
    [ComVisible(false)]
    public class BstgFastCommandButton : BstgControl
    {
        public BstgFastCommandButton(BstgView ParentView)
        {
            ParentBstgView = ParentView;

            // set control default for: Font
            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5f));

            IsMouseOverInvalidate = true;
            EnabledStateAllowed = true;

            // Height is the scaled 16-unit icon size plus 10 pixels. The icon is drawn at y = 5,
            // so this leaves 5 pixels below it.
            Height = GetSizeFromDpiInt(16f) + 10;

            // set control default for: CaptonLeftInterspace
            CaptionLeftInterspace = 50;

            //initialize imageInterspace
            imageInterspace = 40;
        }
        #region  Drag'n'Drop Related Methoods
        /// <summary>
        /// Adds BstgTab and BstgFastCommandButton to DragAndDropShuffles and BstgView to
        /// DragAndDropParents.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(BstgTab));
            DragAndDropShuffles.Add(typeof(BstgFastCommandButton));

            DragAndDropParents.Add(typeof(BstgView));
        }
        #endregion

        /// <summary>
        /// Width is the rounded caption width + (CaptionLeftInterspace - 8) + the scaled 12. For
        /// example, a 60-pixel caption, where the scaled 12 stays 12, gives 60 + 42 + 12 = 114. The
        /// height stays as set in the constructor.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            Graphics gr = this.CreateGraphics();
            SizeF sz = gr.MeasureString(Caption, ControlFont);

            MinimumSize = new Size(Convert.ToInt32(sz.Width) + (CaptionLeftInterspace - 8) + GetSizeFromDpiInt(12f), this.Height);
            gr.Dispose();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gr = e.Graphics;
            SolidBrush brush = new SolidBrush(ParentBstgView.GetMainColorFromCurrentOfficeStyle());

            gr.FillRectangle(brush, this.DisplayRectangle);
            // A 10-pixel strip at the right edge fades from fully transparent white to black at
            // alpha 15, drawn over the background.
            Rectangle rect = new Rectangle(this.ClientRectangle.Right - 10, this.ClientRectangle.Top, 10, this.ClientRectangle.Height);
            System.Drawing.Drawing2D.LinearGradientBrush shadowBrush = new LinearGradientBrush(rect, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(15, 0, 0, 0), LinearGradientMode.Horizontal);
            gr.FillRectangle(shadowBrush, rect);
            // A one-pixel line in the border colour runs down the rightmost column.
            Pen pen = new Pen(ParentBstgView.GetBorderColorFromCurrentOfficeStyle(), 1);
            gr.DrawLine(pen, this.ClientRectangle.Right - 1, 0, this.ClientRectangle.Right - 1, this.ClientRectangle.Bottom);


            Brush brushText = null;
            // Disabled captions use BstgService.NotEnabledColor; enabled ones use the font colour
            // of the current Office style.
            if (!EnabledState)
            {
                brushText = new SolidBrush(BstgService.NotEnabledColor);
            }
            else
            {
                brushText = new SolidBrush(ParentBstgView.GetFontColorFromCurrentOfficeStyle());
            }
            if (IsMouseOver)
            {
                // The translucent hover fill is skipped only when the Office2007Aqua style is
                // combined with the Excel application. Every other combination fills from x = 7 to
                // Width - 6 with the mouse-over colour at the view's opacity value.
                if ((ParentBstgView.OfficeStyle != BstgOfficeThemeStyleEnum.Office2007Aqua) || (ParentBstgView.OfficeApplication != BstgOfficeApplicationStyleEnum.Excel))
                {
                    brush = new SolidBrush(Color.FromArgb(ParentBstgView.GetApacityValueForMouseOver(), ParentBstgView.GetMouseOverBorederColorFromCurrentOfficeStyle()));
                    rect = new Rectangle(7, 0, this.Width - 13, this.Height);
                    gr.FillRectangle(brush, rect);
                }

                // The hover frame sits inside the edges: horizontal lines from 7 to Width - 7 on
                // the top and bottom rows, and vertical lines at x = 6 and x = Width - 6 from row
                // 1 to Height - 2, which leaves the four corner pixels open.
                pen = new Pen(new SolidBrush(ParentBstgView.GetMouseOverBorederColorFromCurrentOfficeStyle()));
                gr.DrawLine(pen, 7, 0, this.Width - 7, 0);
                gr.DrawLine(pen, 7, this.Height - 1, this.Width - 7, this.Height - 1);
                gr.DrawLine(pen, 6, 1, 6, this.Height - 2);
                gr.DrawLine(pen, this.Width - 6, 1, this.Width - 6, this.Height - 2);

                // In every style except Black, a white line at alpha 95 traces one pixel inside
                // the frame.
                if (ParentBstgView.OfficeStyle != BstgOfficeThemeStyleEnum.Black)
                {
                    pen = new Pen(new SolidBrush(Color.FromArgb(95, 255, 255, 255)));
                    gr.DrawLine(pen, 7, 1, this.Width - 7, 1);
                    gr.DrawLine(pen, 7, this.Height - 2, this.Width - 7, this.Height - 2);
                    gr.DrawLine(pen, 7, 1, 7, this.Height - 2);
                    gr.DrawLine(pen, this.Width - 7, 1, this.Width - 7, this.Height - 2);
                }
                // Half-pixel fills in a fixed blue mark the four inner corners of the frame.
                SolidBrush brushForCentralPixel = new SolidBrush(Color.FromArgb(146, 174, 234));
                gr.FillRectangle(brushForCentralPixel, new RectangleF(7, 1, 0.5f, 0.5f));
                gr.FillRectangle(brushForCentralPixel, new RectangleF(this.Width - 7, 1, 0.5f, 0.5f));
                gr.FillRectangle(brushForCentralPixel, new RectangleF(7, this.Height - 2, 0.5f, 0.5f));
                gr.FillRectangle(brushForCentralPixel, new RectangleF(this.Width - 7, this.Height - 2, 0.5f, 0.5f));
                brushForCentralPixel.Dispose();
                pen.Dispose();
            }

            // The icon is drawn at (18, 5) at the scaled 16-unit size, converted to grayscale when
            // the control is disabled.
            if (this.image != null)
            {
                if (EnabledState)
                {
                    gr.DrawImage(this.image, new Rectangle(18, 5, GetSizeFromDpiInt(16f), GetSizeFromDpiInt(16f)));
                }
                else
                {
                    gr.DrawImage(BstgService.ConvertToGrayscale(image), new Rectangle(18, 5, GetSizeFromDpiInt(16f), GetSizeFromDpiInt(16f)));
                }
            }

            // Text starts at 22 plus the icon size, 4 pixels right of the icon's right edge at 18
            // plus the icon size, and stops one pixel above the bottom.
            gr.DrawString(Caption, ControlFont, brushText, new Rectangle(22 + GetSizeFromDpiInt(16f), 0, this.Width - 22 - GetSizeFromDpiInt(16f), this.Height - 1), CurrFormat);

            if (brushText != null)
            {
                brushText.Dispose();
            }
            if (pen != null)
            {
                pen.Dispose();
            }
            if (shadowBrush != null)
            {
                shadowBrush.Dispose();
            }
            if (brush != null)
            {
                brush.Dispose();
            }
            base.OnPaint(e);
        }
    }
}
