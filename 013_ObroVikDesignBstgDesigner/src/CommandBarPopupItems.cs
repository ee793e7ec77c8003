using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// The drop-down list of a command bar popup, or the whole item list of a context menu view.
    /// Like the combo box list it is a child of the view, so it can draw outside its owner; items
    /// are stacked top to bottom, and a group start adds a gap with a separator line.
    /// </summary>
    public class CommandBarPopupItems : BstgControl
    {
        internal BstgControl ParentMenu = null;
        internal bool IsMenuShown = false;

        protected override void FillDragAndDropDefaultsLists()
        {
        }

        /// <summary>
        /// Shared setup of the three constructors; the list starts hidden, ShowMenu makes it
        /// visible.
        /// </summary>
        private void BaseInitialize(BstgControl parentView, BstgControl parentMenu)
        {
            this.Visible = false;
            this.ParentMenu = parentMenu;
            this.IsMouseOverInvalidate = false;
            this.IsDragAndDropAllowed = false;
            this.IsSelectedAllowed = false;
            this.AllowedCloseMenuIfSelected = false;
            this.Location = new Point(0, 0);
            this.TopControlsInterspace = 2;
            this.SetControlMinimumSize();
            // Added last: measuring creates the window, and before the view's own constructor has
            // finished it must not get one (the context menu view sizes its list on resize).
            parentView.Controls.Add(this);
        }

        internal CommandBarPopupItems(CommandBarView parentView, BstgControl parentMenu)
        {
            this.ParentCommandBarView = parentView;
            BaseInitialize(parentView, parentMenu);
        }

        internal CommandBarPopupItems(MainMenuView parentView, BstgControl parentMenu)
        {
            this.ParentMainMenuView = parentView;
            BaseInitialize(parentView, parentMenu);
        }

        internal CommandBarPopupItems(ContextMenuView parentView, BstgControl parentMenu)
        {
            this.ParentContextMenuView = parentView;
            BaseInitialize(parentView, parentMenu);
        }

        /// <summary>
        /// The view this list is drawn on.
        /// </summary>
        private BstgControl GetParentView()
        {
            if (this.ParentCommandBarView != null)
                return this.ParentCommandBarView;
            if (this.ParentMainMenuView != null)
                return this.ParentMainMenuView;
            return this.ParentContextMenuView;
        }

        private static bool IsBeginGroup(BstgControl control)
        {
            if (control is CommandBarButton)
                return (control as CommandBarButton).BeginGroup;
            if (control is CommandBarEditBox)
                return (control as CommandBarEditBox).BeginGroup;
            if (control is CommandBarComboBox)
                return (control as CommandBarComboBox).BeginGroup;
            if (control is CommandBarPopup)
                return (control as CommandBarPopup).BeginGroup;
            return false;
        }

        /// <summary>
        /// An empty list is 100 DPI-scaled pixels wide and 22 high, so it can still take a drop;
        /// otherwise it is as large as its visible items plus the frame.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            int mWidth = GetSizeFromDpiInt(100);
            int mHeight = GetSizeFromDpiInt(22) + 2 * TopControlsInterspace;
            int itemsHeight = TopControlsInterspace;
            foreach (BstgControl item in LeftControls)
            {
                if (item.Visible)
                {
                    if (LeftControls.IndexOf(item) != 0 && IsBeginGroup(item))
                        itemsHeight += 5;
                    itemsHeight += item.MinimumSize.Height;
                    mWidth = Math.Max(mWidth, item.MinimumSize.Width + 4);
                }
            }
            if (LeftControls.Count != 0)
                mHeight = Math.Max(mHeight, itemsHeight + TopControlsInterspace);
            this.MinimumSize = new Size(mWidth, mHeight);
            this.SetControlSize();
            this.BstgResetControlsWidth();
            this.BstgRecalcControls();
        }

        internal override void SetControlSize()
        {
            this.Size = this.MinimumSize;
        }

        /// <summary>
        /// All items take the width of the widest one, so the rows line up.
        /// </summary>
        internal override void BstgResetControlsWidth()
        {
            this.MinimumChildControlsWidth = this.MinimumSize.Width - 4;
            foreach (BstgControl item in LeftControls)
            {
                item.SetControlSize();
            }
        }

        internal override void BstgRecalcControls()
        {
            int top = TopControlsInterspace;
            foreach (BstgControl item in LeftControls)
            {
                if (item.Visible)
                {
                    // The first item never gets a group gap, as on the bar.
                    if (LeftControls.IndexOf(item) != 0 && IsBeginGroup(item))
                        top += 5;
                    item.Location = new Point(2, top);
                    top += item.Size.Height;

                    // An open submenu follows its row.
                    if (item is CommandBarPopup && (item as CommandBarPopup).ControlsList != null)
                        if ((item as CommandBarPopup).ControlsList.IsMenuShown)
                            (item as CommandBarPopup).ReOpenMenu();
                }
            }
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush backBrush = new SolidBrush(Color.FromArgb(246, 246, 246));
            e.Graphics.FillRectangle(backBrush, this.DisplayRectangle);
            backBrush.Dispose();

            // group separators, drawn in the gap above the item that starts the group
            Pen separatorPen = new Pen(Color.FromArgb(106, 140, 203), 1);
            foreach (BstgControl item in LeftControls)
            {
                if (item.Visible && LeftControls.IndexOf(item) != 0 && IsBeginGroup(item))
                {
                    e.Graphics.DrawLine(separatorPen, item.Left + GetSizeFromDpiInt(23) + 5, item.Top - 3,
                        this.DisplayRectangle.Right - 3, item.Top - 3);
                }
            }
            separatorPen.Dispose();

            Pen framePen = new Pen(Color.FromArgb(0, 45, 150), 1);
            e.Graphics.DrawRectangle(framePen, new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y,
                this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
            framePen.Dispose();

            // The list is selectable only as the context menu view's main list; its frame is
            // drawn black when selected.
            if (this.IsSelectedAllowed && this.ParentContextMenuView != null && this.ParentContextMenuView.SelectedControl == this)
            {
                Pen selectedPen = new Pen(Color.Black, 1);
                e.Graphics.DrawRectangle(selectedPen, new Rectangle(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 1,
                    this.DisplayRectangle.Width - 3, this.DisplayRectangle.Height - 3));
                selectedPen.Dispose();
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// The main list of a context menu sits at the view's corner. A list owned by a popup
        /// inside another list opens to the right of its owner; a list owned by a bar entry opens
        /// just below it.
        /// </summary>
        internal override void ReOpenMenu()
        {
            this.SetControlMinimumSize();
            BstgControl parentView = GetParentView();
            if (this.ParentMenu == null || this.ParentMenu == parentView)
            {
                this.Location = new Point(1, 1);
            }
            else if (this.ParentMenu.Parent != null && this.ParentMenu.Parent is CommandBarPopupItems)
            {
                this.Location = parentView.PointToClient(this.ParentMenu.PointToScreen(new Point(this.ParentMenu.Width - 2, 0)));
            }
            else
            {
                this.Location = parentView.PointToClient(this.ParentMenu.PointToScreen(new Point(0, this.ParentMenu.Height - 1)));
            }

            foreach (BstgControl item in LeftControls)
            {
                if (item is CommandBarPopup && (item as CommandBarPopup).ControlsList != null)
                    if ((item as CommandBarPopup).ControlsList.IsMenuShown)
                        (item as CommandBarPopup).ReOpenMenu();
            }
        }

        /// <summary>
        /// Only one submenu is open per level: the lists of the owner's sibling popups are closed
        /// first.
        /// </summary>
        internal void ShowMenu()
        {
            if (this.IsMenuShown)
                return;
            if (this.ParentMenu != null && this.ParentMenu.Parent is BstgControl)
            {
                foreach (BstgControl sibling in (this.ParentMenu.Parent as BstgControl).LeftControls)
                {
                    if (sibling != this.ParentMenu && sibling is CommandBarPopup)
                        sibling.CloseMenu();
                }
            }
            this.Visible = true;
            this.BringToFront();
            this.ReOpenMenu();
            this.Invalidate();
            this.IsMenuShown = true;
            if (this.ParentMenu != null)
                this.ParentMenu.Invalidate();
        }

        /// <summary>
        /// Closing runs depth first, so no open submenu is left behind. The main list of a context
        /// menu always stays shown.
        /// </summary>
        internal override void CloseMenu()
        {
            if (this.ParentMenu == null || this.ParentMenu == GetParentView())
                return;
            foreach (BstgControl item in LeftControls)
            {
                if (item is CommandBarPopup)
                    item.CloseMenu();
            }
            this.ParentMenu.Invalidate();
            this.Visible = false;
            this.IsMenuShown = false;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            this.Invalidate();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Every Add method keeps the same order: add to Controls, register in LeftControls, then
        /// measure the list again, so the new item gets its place at once.
        /// </summary>
        private BstgControl AddItem(BstgControl newControl, string newCaption)
        {
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            this.LeftControls.Add(newControl);
            newControl.SetControlMinimumSize();
            this.SetControlMinimumSize();
            return newControl;
        }

        public BstgControl AddCommandBarButton(string newCaption)
        {
            if (this.ParentCommandBarView != null)
                return AddItem(new CommandBarButton(this.ParentCommandBarView), newCaption);
            if (this.ParentMainMenuView != null)
                return AddItem(new CommandBarButton(this.ParentMainMenuView), newCaption);
            return AddItem(new CommandBarButton(this.ParentContextMenuView), newCaption);
        }

        public BstgControl AddCommandBarAdvancedControl(string newCaption)
        {
            if (this.ParentCommandBarView != null)
                return AddItem(new CommandBarAdvancedControl(this.ParentCommandBarView), newCaption);
            if (this.ParentMainMenuView != null)
                return AddItem(new CommandBarAdvancedControl(this.ParentMainMenuView), newCaption);
            return AddItem(new CommandBarAdvancedControl(this.ParentContextMenuView), newCaption);
        }

        public BstgControl AddCommandBarPopup(string newCaption)
        {
            if (this.ParentCommandBarView != null)
                return AddItem(new CommandBarPopup(this.ParentCommandBarView), newCaption);
            if (this.ParentMainMenuView != null)
                return AddItem(new CommandBarPopup(this.ParentMainMenuView), newCaption);
            return AddItem(new CommandBarPopup(this.ParentContextMenuView), newCaption);
        }

        /// <summary>
        /// Edit and combo boxes exist only on toolbars; in a menu the add returns null.
        /// </summary>
        public BstgControl AddCommandBarEditBox(string newCaption)
        {
            if (this.ParentCommandBarView == null)
                return null;
            return AddItem(new CommandBarEditBox(this.ParentCommandBarView), newCaption);
        }

        public BstgControl AddCommandBarComboBox(string newCaption)
        {
            if (this.ParentCommandBarView == null)
                return null;
            return AddItem(new CommandBarComboBox(this.ParentCommandBarView), newCaption);
        }
    }
}
