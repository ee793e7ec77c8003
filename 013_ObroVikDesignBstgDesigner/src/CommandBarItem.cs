/*
 * One text row in a combo box drop-down. It is always 13 scaled pixels high, takes its width from
 * the parent's shared child width, and swaps its background and text colours while the mouse is
 * over it. Selection is switched off and selecting does not close the menu.
 */
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
    public class CommandBarItem : BstgControl
    {
        
        /// <summary>
        /// Leaves both drag-and-drop type lists empty.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
        }
        
        public CommandBarItem(CommandBarView ParentView)
        {
            this.ParentCommandBarView = ParentView;
            this.MinimumSize = new System.Drawing.Size(0, 0);
            this.ControlFont = new System.Drawing.Font("Tahoma", GetFontSizeFromDpi(8.25F));
            this.CurrFormat = new System.Drawing.StringFormat();
            this.CurrFormat.Alignment = System.Drawing.StringAlignment.Near;
            this.CurrFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            this.CurrFormat.Trimming = System.Drawing.StringTrimming.None;
            this.CurrFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            this.IsMouseOverInvalidate = true;
            this.IsSelectedAllowed = false;
            this.AllowedCloseMenuIfSelected = false;
        }
        
        /// <summary>
        /// Only the height is fixed here; a width of 0 leaves the width to SetControlSize.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            Graphics g = this.CreateGraphics();
            g.MeasureString(this.Caption, this.ControlFont);
            g.Dispose();
            this.MinimumSize = new Size(0, GetSizeFromDpiInt(13));
        }
        
        /// <summary>
        /// Width is the parent's MinimumChildControlsWidth minus 4, so 100 gives 96. Without a
        /// parent the row takes its minimum size.
        /// </summary>
        internal override void SetControlSize()
        {
            if (this.Parent != null)
                this.Size = new Size((this.Parent as BstgControl).MinimumChildControlsWidth - 4, this.MinimumSize.Height);
            else
                this.Size = this.MinimumSize;
        }
        
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            SolidBrush WithoutHoverColor = new SolidBrush(System.Drawing.Color.White);
            if (this.IsMouseOver == true) WithoutHoverColor = new SolidBrush(System.Drawing.Color.FromArgb(49, 106, 197));
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            e.Graphics.FillRectangle(WithoutHoverColor, this.DisplayRectangle);
            // The text is inset by one pixel on every side of the row.
            System.Drawing.Rectangle TextRectangle = new System.Drawing.Rectangle(1, 1, this.DisplayRectangle.Width - 2, this.DisplayRectangle.Height - 2);
            if (this.IsMouseOver == true)
                WithoutHoverColor = new SolidBrush(System.Drawing.Color.White);
            else
                WithoutHoverColor = new SolidBrush(System.Drawing.Color.Black);
            e.Graphics.DrawString(this.Caption, this.ControlFont, WithoutHoverColor, TextRectangle, this.CurrFormat);
            if (WithoutHoverColor != null) WithoutHoverColor.Dispose();
            base.OnPaint(e);
        }
    }
}
