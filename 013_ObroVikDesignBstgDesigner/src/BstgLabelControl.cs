/*
 * Draws a single line of black caption text on the designer surface. SetControlMinimumSize
 * measures the caption, and SetControlSize adopts that minimum as the actual size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgLabelControl : BstgControl
    {
        /// <summary>
        /// Starts with zero width and a scaled height of 20 until the caption is measured.
        /// </summary>
        public BstgLabelControl(BstgView ParentView)
            : base()
        {
            this.ParentBstgView = ParentView;

            MinimumSize = new Size(0, GetSizeFromDpiInt(20));
            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(9));

            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.None;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.ExpandAllowed = true;
            this.Expand = ExpandEnum.Neither;
        }

        #region Internal
        internal override void SetControlMinimumSize()
        {
            // The width is the measured caption rounded by Convert.ToInt32 plus one pixel, and the
            // height a scaled 20. The size is applied at once because SetControlSize just copies
            // the minimum.
            Graphics g = this.CreateGraphics();
            SizeF s = g.MeasureString(this.Caption, this.ControlFont);
            this.MinimumSize = new Size(Convert.ToInt32(s.Width) + 1, GetSizeFromDpiInt(20));
            g.Dispose();

            this.SetControlSize();
        }

        internal override void SetControlSize()
        {

            this.Size = MinimumSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(GetBackgroundColor()), this.DisplayRectangle);

            SolidBrush brush;
            brush = new SolidBrush(Color.Black);
            e.Graphics.DrawString(this.Caption, this.ControlFont, (Brush)brush, this.DisplayRectangle, CurrFormat);

            if (brush != null) brush.Dispose();

            base.OnPaint(e);
        }

        #endregion
    }
}
