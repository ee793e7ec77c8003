/*
 * A hidden drop-down window placed in the command bar view, not inside its owner, so it can extend
 * beyond the owner's bounds. It holds one CommandBarItems list at (1,1). ShowMenu makes it
 * visible, brings it to the front, sizes it and places it through ReOpenMenu. When the owner is a
 * CommandBarComboBox, its size comes from that owner's DropDownWidth and DropDownLines.
 */
using System;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
    public class CommandBarItemsContainer : BstgControl
    {
        /// <summary>
        /// The control that opened this container; it is used to position the container and is
        /// repainted on close.
        /// </summary>
        internal BstgControl ParentMenu = null;
        /// <summary>
        /// Tracks whether the container is shown; owners use it to decide between opening, closing
        /// and repositioning.
        /// </summary>
        internal bool IsMenuShown = false;
        internal CommandBarItems Items = null;
        internal CommandBarItemsContainer(CommandBarView parentView, BstgControl parentMenu)
        {
            this.ParentCommandBarView = parentView;
            parentView.Controls.Add(this);
            this.Visible = false;
            this.ParentMenu = parentMenu;
            this.IsMouseOverInvalidate = false;
            this.IsDragAndDropAllowed = false;
            this.AllowedCloseMenuIfSelected = false;
            this.Location = new System.Drawing.Point(0, 0);
            this.TopControlsInterspace = 2;
            this.Items = new CommandBarItems(parentView, parentMenu);
            this.Controls.Add(this.Items);
            this.Items.Location = new System.Drawing.Point(1, 1);
            this.SetControlMinimumSize();
            this.SetControlSize();
        }

        /// <summary>
        /// When the owner is a combo box, the visible rows are the smaller of DropDownLines and the
        /// item count, with 0 meaning all items. Each row is 13 scaled pixels plus 5 for borders: 5
        /// lines of 8 items give 70 at scale 1, and 0 lines give 8*13+5=109. Other owners keep a
        /// height of 3 and the scaled 100 pixel width.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            int mHeight = 3;
            int mWidth = GetSizeFromDpiInt(100);
            if (this.ParentMenu != null)
            {
                if (this.ParentMenu is CommandBarComboBox)
                    mWidth = Math.Max(mWidth, (this.ParentMenu as CommandBarComboBox).DropDownWidth);
                if (this.ParentMenu is CommandBarComboBox)
                {
                    int DropDownLines = Math.Min((this.ParentMenu as CommandBarComboBox).DropDownLines, this.Items.ControlsCount);
                    if (DropDownLines == 0) DropDownLines = this.Items.ControlsCount;
                    mHeight = Math.Max(mHeight, (DropDownLines * GetSizeFromDpiInt(13) + 5));
                }
            }
            this.MinimumSize = new System.Drawing.Size(mWidth, mHeight);
            this.SetControlSize();
            this.BstgResetControlsWidth();
        }

        internal override void SetControlSize()
        {
            this.Size = this.MinimumSize;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            SolidBrush WhiteColor = new SolidBrush(System.Drawing.Color.White);
            e.Graphics.FillRectangle(WhiteColor, this.DisplayRectangle);
            WhiteColor.Dispose();
            Pen DesignPen = new Pen(System.Drawing.Color.FromArgb(0, 45, 150), 1);
            e.Graphics.DrawRectangle(DesignPen, new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
            if (DesignPen != null) DesignPen.Dispose();
        }

        /// <summary>
        /// Resizes the container, then places it just right of the owner (owner width plus 2) when
        /// the owner sits in a popup. Otherwise it goes below the owner, overlapping its last row
        /// by one pixel. The point is mapped from owner to screen to view coordinates.
        /// </summary>
        internal override void ReOpenMenu()
        {
            this.SetControlMinimumSize();
            if (this.ParentMenu.Parent != null && this.ParentMenu.Parent is CommandBarPopupItems)
                this.Location = this.ParentCommandBarView.PointToClient(this.ParentMenu.PointToScreen(new System.Drawing.Point(this.ParentMenu.Width + 2, 0)));
            else
                this.Location = this.ParentCommandBarView.PointToClient(this.ParentMenu.PointToScreen(new System.Drawing.Point(0, this.ParentMenu.Height - 1)));
        }
        /// <summary>
        /// Returns early if already shown. IsMenuShown is set only after the container has been
        /// placed.
        /// </summary>
        internal void ShowMenu()
        {
            if (this.IsMenuShown == true)
                return;
            this.Visible = true;
            this.BringToFront();
            this.SetControlMinimumSize();
            this.Invalidate();
            this.ReOpenMenu();
            this.IsMenuShown = true;
        }
        /// <summary>
        /// Repaints the owner so its button loses the open look; the container is only hidden, not
        /// disposed.
        /// </summary>
        internal override void CloseMenu()
        {
            if (this.ParentMenu != null)
                this.ParentMenu.Invalidate();
            this.Visible = false;
            this.IsMenuShown = false;
        }
        protected override void OnSizeChanged(System.EventArgs e)
        {
            this.Invalidate();
            base.OnSizeChanged(e);
        }
        internal override void BstgRecalcControls()
        {
            this.Items.BstgRecalcControls();
        }
        /// <summary>
        /// Computes the shared child width first, then lets the item list remeasure and pass the
        /// width to its rows, then resizes the container.
        /// </summary>
        internal override void BstgResetControlsWidth()
        {
            this.MinimumChildControlsWidth = this.GetMinimumChildControlsWidth();
            this.Items.SetControlMinimumSize();
            this.Items.BstgResetControlsWidth();
            this.SetControlSize();
        }

    }
}
