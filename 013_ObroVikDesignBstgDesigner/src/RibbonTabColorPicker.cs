/*
 * Lays out a grid of color swatches inside a menu section of the ribbon designer. Columns caps how
 * many visible children share a row. SetControlMinimumSize derives the minimum width from that
 * count, and BstgRecalcControls places the children row by row, then asks the parent to lay out,
 * resize and spread its width again. Width comes from the parent's MinimumChildControlsWidth and
 * height from BstgService, so changes here ripple up through the parent chain.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;


namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabColorPicker : BstgControl
    {
        public int columns;

        public Size ElementSize
        {
            get
            {
                return new Size(13, 13);
            }
        }

        public int Columns
        {
            get
            {
                return columns;
            }
            set
            {
                // Any real change resizes the picker, spreads widths and relays out both this
                // picker and its parent, because the column count drives both the width and the
                // row breaks.
                if (columns == value)
                    return;
                columns = value;
                SetControlMinimumSize();
                BstgResetControlsWidth();
                BstgRecalcControls();
                if ((Parent != null))
                    (Parent as BstgControl).BstgRecalcControls();
            }
        }

        /// <summary>
        /// Copies this picker's DisplayMode to every child and resizes each child before doing a
        /// single relayout.
        /// </summary>
        internal void BstgResetItemSizes()
        {
            foreach (BstgControl c in LeftControls)
            {
                c.DisplayMode = DisplayMode;
                c.SetControlMinimumSize();
            }
            BstgRecalcControls();
        }

        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(RibbonTabButton));
            DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
            DragAndDropShuffles.Add(typeof(RibbonTabGallery));
            DragAndDropShuffles.Add(typeof(RibbonTabColorPicker));
            DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
            DragAndDropShuffles.Add(typeof(RibbonTabInsertTable));
            DragAndDropParents.Add(typeof(RibbonTabMenuSection));
        }

        internal const int MinimumHeight = 15;
        internal const int MinimumWidth = 15;
        internal const int ControlsIndent = 4;
        internal const int VerticalControlsIndent = 2;

        internal int BordersIndent = 3;

        public RibbonTabColorPicker(RibbonTabView ParentView)
        {
            ParentRibbonTabView = ParentView;
            MinimumSize = new Size(0, 0);
            DisplayMode = RibbonTabDisplayMode.CaptionOnly;
            // The field starts at 0, so this assignment runs the Columns setter, and sizing and
            // layout already happen here.
            Columns = 10;
            IsMouseOverInvalidate = false;
            IsDragAndDropAllowed = true;
            AllowedCloseMenuIfSelected = false;
            SetControlMinimumSize();
        }

        internal override void SetControlMinimumSize()
        {
            // Only as many columns count as there are children. Example at unchanged DPI with 10
            // columns of 13 pixel swatches: 13*10 + 4*9 + 3*2 = 172. With no children cols is 0,
            // the formula gives -4 + 6 = 2, and the 15 pixel floor applies.
            int cols = ControlsCount < Columns ? ControlsCount : Columns;
            var minWidth = GetSizeFromDpiInt(ElementSize.Width) * cols + GetSizeFromDpiInt(ControlsIndent) * (cols - 1) + GetSizeFromDpiInt(BordersIndent) * 2;
            var minWidth2 = Math.Max(GetSizeFromDpiInt(MinimumWidth), minWidth);
            MinimumSize = new Size(minWidth2, GetSizeFromDpiInt(MinimumHeight));
            SetControlSize();
            BstgResetControlsWidth();
        }

        internal override void SetControlSize()
        {
            int w = 0;
            // Without a parent the width stays 0, so the picker only gets a real width once it is
            // placed in a container.
            if ((Parent != null))
                w = (Parent as BstgControl).MinimumChildControlsWidth;
            Size = new Size(w, BstgService.GetLatestBottomPosition(this));
            Invalidate();
            BstgResetControlsWidth();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush b1 = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(b1, DisplayRectangle);
            b1.Dispose();
            b1 = null;

            base.OnPaint(e);
        }

        internal override void BstgResetControlsWidth()
        {
            // The larger of this picker's own need and the parent's width wins. Every child is
            // then resized, and a RibbonTabColor child resets to its fixed minimum.
            MinimumChildControlsWidth = GetMinimumChildControlsWidth();
            if ((Parent != null))
                MinimumChildControlsWidth = Math.Max(MinimumChildControlsWidth, (Parent as BstgControl).MinimumChildControlsWidth);

            foreach (BstgControl c in LeftControls)
                c.SetControlSize();
        }

        internal override void BstgRecalcControls()
        {
            int y = DisplayRectangle.Y + GetSizeFromDpiInt(BordersIndent);
            int cols = ControlsCount < Columns ? ControlsCount : Columns;
            // Each visible child advances x by its width plus BordersIndent. After cols children
            // the row ends, x returns to the left border, and y moves down by the tallest child in
            // that row plus VerticalControlsIndent. Example: 12 visible swatches with 10 columns
            // give a row of 10 and a row of 2. Hidden children take no column.
            int colNumber = 1;
            int x = DisplayRectangle.X + GetSizeFromDpiInt(BordersIndent);
            int maxHeight = 0;
            foreach (BstgControl c in LeftControls)
            {
                if (c.Visible)
                {
                    c.Location = new Point(x, y);
                    x += c.Size.Width + GetSizeFromDpiInt(BordersIndent);
                    maxHeight = Math.Max(maxHeight, c.Size.Height);
                    if (colNumber >= cols)
                    {
                        colNumber = 1;
                        x = DisplayRectangle.X + GetSizeFromDpiInt(BordersIndent);
                        y += (maxHeight + GetSizeFromDpiInt(VerticalControlsIndent));
                        maxHeight = 0;
                    }
                    else
                        colNumber++;
                }
            }

            // The parent relays out, resizes and spreads widths only after this picker's own
            // layout, so it works from the new child positions.
            if ((Parent != null))
            {
                (Parent as BstgControl).BstgRecalcControls();
                (Parent as BstgControl).SetControlMinimumSize();
                (Parent as BstgControl).BstgResetControlsWidth();
            }
        }
        
    }
}
