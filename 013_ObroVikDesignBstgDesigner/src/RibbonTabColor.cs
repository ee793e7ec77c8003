/*
 * Draws one color swatch for the ribbon designer: a white fill overlaid with DisplayColor, a gray
 * one-pixel frame, and an orange outer plus pale yellow inner frame while the mouse is over it.
 * Its square size comes from ElementDimension scaled by GetSizeFromDpiInt, and
 * SetControlMinimumSize pins Size to that minimum.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabColor : BstgControl
    {
        private Color displayColor = Color.Transparent;

        public Color DisplayColor
        {
            get { return displayColor; }
            set
            {
                if (displayColor == value)
                    return;
                displayColor = value;
                this.Invalidate();
            }
        }

        internal int BorderWidth = 1;

        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(RibbonTabColor));
            DragAndDropParents.Add(typeof(RibbonTabColorPicker));
        }

        public Size ElementDimension
        {
            get
            {
                // Size follows a parent gallery's ElementSize. Any other parent, including a
                // RibbonTabColorPicker, or no parent at all falls back to 13 by 13 before DPI
                // scaling.
                if ((Parent != null) && (Parent is RibbonTabGallery))
                    return (Parent as RibbonTabGallery).ElementSize;
                return new Size(13, 13);
            }
        }

        public RibbonTabColor(RibbonTabView ParentView)
        {
            ParentRibbonTabView = ParentView;
            MinimumSize = new Size(0, 0);
            AllowedCloseMenuIfSelected = false;
            IsMouseOverInvalidate = true;
            IsDragAndDropAllowed = true;
            HelperTextAllowed = false;
            CheckedStateAllowed = false;
            // If Parent is not set yet, this uses the 13 by 13 fallback. SetControlMinimumSize has
            // to run again under a gallery to pick up that gallery's size.
            SetControlMinimumSize();
            if ((Parent != null))
                (Parent as BstgControl).BstgRecalcControls();
            Cursor = Cursors.Hand;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        internal override void SetControlMinimumSize()
        {
            var currWidth = GetSizeFromDpiInt(ElementDimension.Width); 
            var currHeight = GetSizeFromDpiInt(ElementDimension.Height); 
            MinimumSize = new Size(currWidth, currHeight);
            SetControlSize();
        }

        internal override void SetControlSize()
        {
            Size = new Size(MinimumSize.Width, MinimumSize.Height);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Painting white first means a partly transparent DisplayColor blends over white, not
            // over whatever lies behind the control.
            SolidBrush b1 = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(b1, DisplayRectangle);
            b1.Dispose();
            b1 = null;

            b1 = new SolidBrush(DisplayColor);
            e.Graphics.FillRectangle(b1, DisplayRectangle);
            b1.Dispose();
            b1 = null;

            Color c = Color.FromArgb(226, 228, 231);
            if (IsMouseOver)
                c = Color.FromArgb(242, 148, 54);
            Pen p = new Pen(c, 1f);

            // Width and height drop by one because a one-pixel pen draws the right and bottom
            // edges on the pixel just past the rectangle. Without this the frame would fall
            // outside DisplayRectangle.
            Rectangle r = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1);
            e.Graphics.DrawRectangle(p, r);
            p.Dispose();
            p = null;

            if (IsMouseOver)
            {
                p = new Pen(Color.FromArgb(255, 226, 148), 1f);
                // The inner frame is inset one pixel on every side, hence minus 3 rather than
                // minus 1, so it sits just inside the orange frame.
                r = new Rectangle(DisplayRectangle.X + 1, DisplayRectangle.Y + 1, DisplayRectangle.Width - 3, DisplayRectangle.Height - 3);
                e.Graphics.DrawRectangle(p, r);
                p.Dispose();
                p = null;
            }

            base.OnPaint(e);
        }
    }
}
