/*
 * Draws a fixed-size text-box placeholder on a ribbon design surface: either a white bordered
 * field, or, when ShowAsLabel is set, only its text over the ribbon background. Each property
 * setter returns early on an unchanged value and otherwise repaints, and WidthInt also reruns
 * sizing for itself and its parent. Sizing always flows from SetControlMinimumSize, which picks a
 * width and a fixed height, into SetControlSize, which makes Size exactly that minimum. OnPaint
 * layers the background gradient, then the field box, then the text, so each later layer covers
 * the earlier ones.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabTextBox : BstgControl
    {
        /// <summary>
        /// When true, OnPaint skips the white fill and border, so only the text shows over whatever
        /// background was painted first.
        /// </summary>
        private bool showAsLabel;
        /// <summary>
        /// Starts as an empty string, so Text returns "" rather than null until something assigns
        /// null.
        /// </summary>
        private string text = "";
        /// <summary>
        /// Requested width before GetSizeFromDpiInt is applied; 0 means SetControlMinimumSize falls
        /// back to MinEditorWidth.
        /// </summary>
        private int width;

        /// <summary>
        /// Passed through GetSizeFromDpiInt for both MinimumSize and Size, so every instance has
        /// this height whatever its text.
        /// </summary>
        internal const int DefaultHeight = 22;
        /// <summary>
        /// Inset applied on the left, top and right of the text rectangle in OnPaint.
        /// </summary>
        internal const int CaptionInterspace = 2;
        internal const int MinEditorWidth = 135;

        /// <summary>
        /// Fills the two lists the base class exposes: control types listed in DragAndDropShuffles,
        /// and the container types this control may be dropped into, which are groups, group
        /// sections and strips.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabToggleButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGalleryButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabTextBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabCheckBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabLabel));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabSpinner));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabSplitButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabMRUSplitButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabFlyoutAnchor));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabDropDown));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabComboBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGroupSection));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabStrip));

            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGroup));
            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabGroupSection));
            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.RibbonTabStrip));
        }
        public bool ShowAsLabel
        { 
            get
            {
                return this.showAsLabel;
            }
            set
            {
                // The equality check avoids a needless repaint when the same value is assigned
                // again.
                if(this.showAsLabel == value)
                    return;
                this.showAsLabel = value;
                this.Invalidate();
            }
        }
        public override string Text
        { 
            get
            {
                return this.text;
            }
            set
            {
                if(this.text == value)
                    return;
                this.text = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// The parent must be a BstgControl whenever one is set: the `as` cast yields null for any
        /// other parent type, and the following calls would then throw.
        /// </summary>
        public int WidthInt
        { 
            get
            {
                return this.width;
            }
            set
            {
                if(value == this.width)
                    return;
                this.width = value;
                // This control is resized first, so that the parent's minimum size and its child
                // layout are computed from the new width.
                this.SetControlMinimumSize();
                if (this.Parent != null)
                {
                    (this.Parent as ObroVik.Design.BstgDesigner.BstgControl).SetControlMinimumSize();
                    (this.Parent as ObroVik.Design.BstgDesigner.BstgControl).BstgRecalcControls();
                    this.Invalidate();
                }
            }
        }

        public RibbonTabTextBox(RibbonTabView ParentView)
            : base()
        {
            this.ParentRibbonTabView = ParentView;
            // This clears any inherited minimum so that SetControlMinimumSize, at the end of the
            // constructor, is the only source of the real minimum.
            this.MinimumSize = new Size(0, 0);
            this.ControlFont = new Font("Segoe UI", 8F);
            
            this.CurrFormat = new StringFormat();
            this.CurrFormat.Alignment = StringAlignment.Near;
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            this.CurrFormat.Trimming = StringTrimming.None;
            // NoWrap keeps the text on one line, and with Trimming None, overflowing text is
            // clipped at the draw rectangle instead of getting an ellipsis.
            this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.OneLineHeight = 15;
            this.IsMouseOverInvalidate = false;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = false;
            this.CheckedStateAllowed = false;
            this.SetControlMinimumSize();
            if (this.Parent != null)
            {
                (this.Parent as ObroVik.Design.BstgDesigner.BstgControl).BstgRecalcControls();
            }				
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose (disposing);
        }
        /// <summary>
        /// Example: if WidthInt is 0, the width comes from GetSizeFromDpiInt(135); if WidthInt is
        /// 200, it comes from GetSizeFromDpiInt(200). The height always comes from
        /// GetSizeFromDpiInt(22).
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            int Width = this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabTextBox.MinEditorWidth);
            if (this.WidthInt != 0)
            {
                Width = this.GetSizeFromDpiInt(this.WidthInt);
            }
            this.MinimumSize = new Size(Width, this.GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabTextBox.DefaultHeight));
            // SetControlSize copies the minimum into Size, so the box never grows past it.
            this.SetControlSize();
        }
        internal override void SetControlSize()
        {
            this.Size = new Size(this.MinimumSize.Width, this.MinimumSize.Height);
            this.Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.Parent != null)
            {
                if((this.Parent is RibbonTabGroup) || (this.Parent is RibbonTabGroupSection) || (this.Parent is RibbonTabStrip)){
                    // This maps the origin of the ribbon view's BottomRectangle into this
                    // control's client coordinates. The gradient brush then spans the whole bottom
                    // area, and each child paints its own slice of one continuous gradient instead
                    // of restarting the gradient at its own top.
                    Point p = this.PointToClient(this.ParentRibbonTabView.PointToScreen(new Point(this.ParentRibbonTabView.BottomRectangle.X, this.ParentRibbonTabView.BottomRectangle.Y)));
                    LinearGradientBrush brushRec = new LinearGradientBrush(new Rectangle(p.X, p.Y, this.ParentRibbonTabView.BottomRectangle.Width, this.ParentRibbonTabView.BottomRectangle.Height), Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
                    // Only this control's rectangle is filled; the brush's larger rectangle only
                    // fixes where the gradient starts and ends.
                    e.Graphics.FillRectangle(brushRec, this.DisplayRectangle);
                    if(brushRec != null)
                    {
                        brushRec.Dispose();
                    }
                    brushRec = null;
                }
            }
            if (!this.ShowAsLabel)
            {
                System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                e.Graphics.FillRectangle(brush, this.DisplayRectangle);
                if (brush != null)
                {
                    brush.Dispose();
                }
                brush = null;

                // Width and height are reduced by 1 because DrawRectangle with a one-pixel pen
                // also draws the right and bottom edge pixels; without this, those two border
                // lines would fall outside the client area.
                Rectangle r = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1);
                Pen pen = new Pen(Color.FromArgb(212, 214, 217));
                e.Graphics.DrawRectangle(pen, r);
                if (pen != null)
                {
                    pen.Dispose();
                }
                pen = null;
            }

            // The text is drawn in both modes, so a ShowAsLabel box still shows its text.
            if (this.Text != null)
            {
                SolidBrush brushStr = new System.Drawing.SolidBrush(Color.FromArgb(35, 39, 44));
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                // The height is not reduced by the top inset, so the vertically centred line moves
                // down by the full inset. Example: with an unscaled height of 22 and an inset of
                // 2, the text centre sits at y 13 instead of 11.
                Rectangle r = new Rectangle(this.DisplayRectangle.X + GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabTextBox.CaptionInterspace), this.DisplayRectangle.Y + GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabTextBox.CaptionInterspace), this.DisplayRectangle.Width - GetSizeFromDpiInt(ObroVik.Design.BstgDesigner.RibbonTabTextBox.CaptionInterspace) * 2, this.DisplayRectangle.Height);
                e.Graphics.DrawString(this.Text, this.ControlFont, brushStr, r, this.CurrFormat);

                if (brushStr != null)
                {
                    brushStr.Dispose();
                }
                brushStr = null;
            }
            
            // Calling base last raises the Paint event after the custom drawing, so handlers draw
            // on top of it.
            base.OnPaint(e);
        }
    }
}
