/*
 * Lays out and scrolls the drop-down list of a command-bar combo box. It is a white,
 * auto-scrolling panel that stacks its LeftControls in one column at x = 1. The panel's size
 * follows the parent combo box's DropDownWidth and DropDownLines. Every size recalculation also
 * resizes the rows to a shared width, which narrows when the vertical scroll bar shows. Arrow-step
 * scrolling snaps to whole rows, and ScrolledToLastIndex carries the "at the final page" state
 * from one OnScroll call to the next.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace ObroVik.Design.BstgDesigner
{
    public class CommandBarItems : BstgControl
    {
        internal BstgControl ParentMenu;
        internal bool IsMenuShown = false;
        /// <summary>
        /// Set when the last arrow step reached the final page. A step up then starts from the
        /// computed last-page index, and any non-arrow scroll clears it.
        /// </summary>
        private bool ScrolledToLastIndex = false;

        internal CommandBarItems(CommandBarView parentView, BstgControl parentMenu)
		{
			ParentCommandBarView = parentView;
			// The panel is added to the view's own Controls collection, not to the combo box.
			parentView.Controls.Add(this);
			ParentMenu = parentMenu;

			this.AutoScroll = true;

			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = false;
			AllowedCloseMenuIfSelected = false;

            this.Location = new System.Drawing.Point(0, 0);

            TopControlsInterspace = 1;

            SetControlMinimumSize();

            SetControlSize();
		}

        internal override void SetControlMinimumSize()
        {
            int H = 0;
            int W = 0;

            // When there is no parent combo box, both minimum sizes stay 0.
            if (ParentMenu != null)
            {
                if (ParentMenu is CommandBarComboBox)
                {
                    W = Math.Max(W, (ParentMenu as CommandBarComboBox).DropDownWidth - 2);
                }

                if (ParentMenu is CommandBarComboBox)
                {
                    // The height shows at most DropDownLines rows: 8 lines and 20 items give 8
                    // scaled 13-pixel rows plus 2. A DropDownLines of 0 falls back to showing
                    // every item.
                    int vControlsCount =
                        Math.Min((ParentMenu as CommandBarComboBox).DropDownLines, ControlsCount);
                    if (vControlsCount == 0)
                    {
                        vControlsCount = ControlsCount;
                    }

                    H = Math.Max(H, vControlsCount * GetSizeFromDpiInt(13) + 2);
                }
            }

            MinimumSize = new Size(W, H);

            // The size is applied first so the scroll-bar check in BstgResetControlsWidth runs
            // against the new height.
            SetControlSize();
            BstgResetControlsWidth();
        }

        internal override void SetControlSize()
        {
            this.Size = this.MinimumSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            SolidBrush vSolidBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(vSolidBrush, DisplayRectangle);
            vSolidBrush.Dispose();
        }

        internal override void BstgRecalcControls()
        {
            // Rows are stacked downward from TopControlsInterspace with no gap, each advancing by
            // its own height.
            int CurrTop = TopControlsInterspace;

            foreach(BstgControl vControl in LeftControls)
            {
                vControl.Location = new Point(1, CurrTop);
                CurrTop += vControl.Size.Height;
            }
        }

        internal override void BstgResetControlsWidth()
        {
            // Children are sized once at the full width so VerticalScroll.Visible reflects the
            // current rows. If the bar is visible, the shared width shrinks by the scaled 16
            // pixels and every row is resized again.
            MinimumChildControlsWidth = GetMinimumChildControlsWidth();
            foreach (BstgControl vControl in LeftControls)
            {
                vControl.SetControlSize();
            }

            if (VerticalScroll.Visible)
            {
                MinimumChildControlsWidth -= GetSizeFromDpiInt(16);
            }
            
            foreach (BstgControl vControl in LeftControls)
            {
                vControl.SetControlSize();
            }

            SetControlSize();
        }

        /// <summary>
        /// Finds the row whose span, measured from the scrolled display origin, contains
        /// ScrollValue. Rows at offsets 1, 14 and 27 with height 13 map 15 to index 1. A value
        /// inside no row yields 0.
        /// </summary>
        internal int GetControlIndexFromScrollValue(int ScrollValue)
        {
            foreach (BstgControl vControl in LeftControls)
            {
                if ((vControl.Location.Y - DisplayRectangle.Y) <= ScrollValue)
                {
                    if ((vControl.Location.Y + vControl.Height - DisplayRectangle.Y) > ScrollValue)
                    {
                        return LeftControls.IndexOf(vControl);
                    }
                }
            }

            return 0;
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            // Only arrow steps are snapped to rows; every other scroll type goes to the base
            // handler.
            if (se.Type == ScrollEventType.SmallDecrement || se.Type == ScrollEventType.SmallIncrement)
            {
                int NewValue = se.NewValue;
                int vCurrFirstVisibleControlIndex = GetControlIndexFromScrollValue(se.OldValue);

                // With one row per line, vLastPageControlIndexesCount always computes to 0 and is
                // reset to 1. The last-page threshold is then ControlsCount - DropDownLines, so 20
                // items and 8 lines give 12.
                int vControlsInRow = 1;
                int vDropDownLines = 1;
                if (ParentMenu != null)
                {
                    vDropDownLines = (ParentMenu as CommandBarComboBox).DropDownLines;
                } 
                int vLastPageControlIndexesCount = ControlsCount - vControlsInRow *
                    (int)(ControlsCount / vControlsInRow);
                if (vLastPageControlIndexesCount == 0)
                {
                    vLastPageControlIndexesCount = vControlsInRow;
                }

                // A step up from the final page restarts from the threshold index instead of the
                // index looked up from the old value.
                if (ScrolledToLastIndex && (se.Type == ScrollEventType.SmallDecrement))
                {
                    vCurrFirstVisibleControlIndex = ControlsCount - vLastPageControlIndexesCount -
                        (vDropDownLines - 1) * vControlsInRow;
                }

                if (se.Type == ScrollEventType.SmallIncrement)
                {
                    vCurrFirstVisibleControlIndex = vCurrFirstVisibleControlIndex + vControlsInRow;
                }
                else
                    if (se.Type == ScrollEventType.SmallDecrement)
                    {
                        vCurrFirstVisibleControlIndex = vCurrFirstVisibleControlIndex - vControlsInRow;
                    }

                // Stepping above the first row keeps the old position.
                if (vCurrFirstVisibleControlIndex < 0)
                {
                    se.NewValue = se.OldValue;
                    VerticalScroll.Value = se.NewValue;
                    return;
                }

                // The new value is the target row's top relative to the display origin, so that
                // row ends up flush at the top.
                NewValue = LeftControls[vCurrFirstVisibleControlIndex].Location.Y - DisplayRectangle.Y;
                se.NewValue = NewValue;
                VerticalScroll.Value = se.NewValue;

                if (vCurrFirstVisibleControlIndex
                    >= (ControlsCount - vLastPageControlIndexesCount -
                    (vDropDownLines - 1) * vControlsInRow))
                {
                    ScrolledToLastIndex = true;
                }
                else
                {
                    ScrolledToLastIndex = false;
                }
            }
            else
            {
                ScrolledToLastIndex = false;
                base.OnScroll(se);
            }
        }
    }
}
