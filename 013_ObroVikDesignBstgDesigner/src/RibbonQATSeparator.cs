/*
 * Draws a fixed-size vertical separator for the quick access toolbar: a background bitmap, a light
 * top edge, a darker bottom edge and a dark-and-light pair of vertical lines in the middle. Per
 * FillDragAndDropDefaultsLists, it can swap places with toolbar buttons and other separators and
 * be dropped into a RibbonQATView.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonQATSeparator : BstgControl
    {

        protected override void FillDragAndDropDefaultsLists()
        {
            this.DragAndDropShuffles.Add(typeof(RibbonQATButton));
            this.DragAndDropShuffles.Add(typeof(RibbonQATSeparator));
            this.DragAndDropParents.Add(typeof(RibbonQATView));
        }

        public RibbonQATSeparator(RibbonQATView ParentView)
        {
            this.ParentRibbonQATView = ParentView;
            this.MinimumSize = new Size(this.GetSizeFromDpiInt(7), this.GetSizeFromDpiInt(22));
            this.HelperTextAllowed = false;
            this.IsMouseOverInvalidate = true;
            this.EnabledStateAllowed = true;
            this.ExpandAllowed = false;
        }

        internal override void SetControlMinimumSize()
        {
            // Same 7 by 22 scaled size as the constructor; SetControlSize copies it, so the
            // separator never stretches.
            this.MinimumSize = new Size(this.GetSizeFromDpiInt(7), this.GetSizeFromDpiInt(22));
        }
        internal override void SetControlSize()
        {
            this.Size = this.MinimumSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Pen pen = null;
            Point[] pts;
            
            Bitmap BackgroundBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.items-background.bmp"));
            BackgroundBitmap.MakeTransparent(Color.Magenta);
            // The background is skipped while EnabledState is false; the lines below are drawn
            // either way.
            if (EnabledState) e.Graphics.DrawImage(BackgroundBitmap, this.DisplayRectangle);
            BackgroundBitmap.Dispose();

            // upper line
            pen = new Pen(Color.FromArgb(186, 204, 226), 1);
            pts = new Point[2];
            pts[0] = new Point(this.DisplayRectangle.Left, this.DisplayRectangle.Y);
            pts[1] = new Point(this.DisplayRectangle.Right, this.DisplayRectangle.Y);
            e.Graphics.DrawLine(pen, pts[0], pts[1]);
            pen.Dispose();

            // bottom line
            pen = new Pen(Color.FromArgb(154, 179, 213), 1);
            pts = new Point[2];
            // Bottom is one past the last pixel row, so Bottom-1 puts the line on the control's
            // last row.
            pts[0] = new Point(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom-1);
            pts[1] = new Point(this.DisplayRectangle.Right, this.DisplayRectangle.Bottom-1);
            e.Graphics.DrawLine(pen, pts[0], pts[1]);
            pen.Dispose();

            // center lines (one dark near another light one)
            int x = this.DisplayRectangle.Left + Convert.ToInt32(this.DisplayRectangle.Width / 2);
            pen = new Pen(Color.FromArgb(141, 178, 227), 1);
            pts = new Point[2];
            pts[0] = new Point(x, this.DisplayRectangle.Y + 4);
            pts[1] = new Point(x, this.DisplayRectangle.Bottom - 4);
            e.Graphics.DrawLine(pen, pts[0], pts[1]);
            pen.Dispose();

            pen = new Pen(Color.FromArgb(228, 236, 246), 1);
            pts = new Point[2];
            pts[0] = new Point(x+1, this.DisplayRectangle.Y + 5);
            pts[1] = new Point(x+1, this.DisplayRectangle.Bottom - 3);
            e.Graphics.DrawLine(pen, pts[0], pts[1]);
            pen.Dispose();


            base.OnPaint(e);
        }
    }
}
