/*
 * Runs a designer surface for ribbon-style menus. The view owns a root RibbonMenuItems, tracks the
 * selected control, and opens or closes drop-down menus as the selection moves. Selection changes
 * and position changes first raise Before* events, and a handler can cancel them through the args'
 * Cancel flag. BstgChangeControlPos is the one place that moves controls. It places a control
 * taken from AddedControls, reorders siblings, or reparents a control into an allowed container,
 * and then recalculates the sizes of the containers involved. Style changes and EndUpdate pass
 * repaints or tab column resizes down to the direct LeftControls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// The constructor makes the view its own ParentRibbonView, so BstgChangeControlPos uses this
    /// instance for AddedControls and for raising the position event.
    /// </summary>
    [ComVisible(false)]
    [ToolboxItem(false)]
    public class RibbonMenuView:BstgControl
    {
        /// <summary>
        /// A control found in this list is treated as new by BstgChangeControlPos. It is taken out
        /// of the list and put into the drop target, instead of being moved between existing
        /// parents.
        /// </summary>
        internal List<BstgControl> AddedControls = new List<BstgControl>();
        internal BstgCustomContextMenu CustomContextMenu;
        internal int OccupiedID = int.MinValue;
        internal BstgControl LastCheckedLeftControl;
        public bool EnableDragAndDrop;
        public bool EnableCustomContextMenu;
        public bool EnableDragAndDropPreviewLine = true;
        public bool EnableDPIScaling = true;
        internal BstgDragDropLine DragDropLine;
        internal bool ResetActivated;
        /// <summary>
        /// When the next selected control allows closing, this menu is closed and the field is
        /// cleared. Otherwise the sibling menus of the new selection are closed instead.
        /// </summary>
        internal BstgControl LatestOpenedMenu;
        public RibbonMenuItems MainItems;
        public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged;

        public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded;
        /// <summary>
        /// Each Raise method calls its handlers only when some are attached. For cancellable args,
        /// the caller reads Cancel from the same object after the call returns, so handlers must
        /// set it before returning.
        /// </summary>
        internal void RaiseBstgBeforeControlAdded(BstgControlAddedEventArgs e)
        {
            if (BstgBeforeControlAdded != null)
                BstgBeforeControlAdded(this, e);
        }

        public event BstgAfterControlAdded_EventHandler BstgAfterControlAdded;
        internal void RaiseBstgAfterControlAdded(BstgControlAddedEventArgs e)
        {
            if (BstgAfterControlAdded != null)
                BstgAfterControlAdded(this, e);
        }
        

        public event BstgBeforeControlRemoved_EventHandler BstgBeforeControlRemoved;
        internal void RaiseBstgBeforeControlRemoved(BstgBeforeControlRemovedEventArgs e)
        {
            if (BstgBeforeControlRemoved != null)
                BstgBeforeControlRemoved(this, e);
        }

        public event BstgBeforeControlMoved_EventHandler BstgBeforeControlMoved;
        internal void RaiseBstgBeforeControlMoved(BstgBeforeControlMovedEventArgs e)
        {
            if (BstgBeforeControlMoved != null)
                BstgBeforeControlMoved(this, e);
        }

        public event BstgBeforeControlChangedPosition_EventHandler BstgBeforeControlChangedPosition;
        internal void RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionEventArgs e)
        {
            if (BstgBeforeControlChangedPosition != null)
                BstgBeforeControlChangedPosition(this, e);
        }

        public event BstgControlDoubleClicked_EventHandler BstgControlDoubleClicked;
        internal void RaiseBstgControlDoubleClicked(BstgControlDoubleClickedEventArgs e)
        {
            if (BstgControlDoubleClicked != null)
                BstgControlDoubleClicked(this, e);
        }

        public event BstgControlRightMouseButtonUp_EventHandler BstgControlRightMouseButtonUp;
        internal void RaiseBstgControlRightMouseButtonUp(BstgControlRightMouseButtonUpEventArgs e)
        {
            if (BstgControlRightMouseButtonUp != null)
                BstgControlRightMouseButtonUp(this, e);
        }
        

        /// <summary>
        /// Repaints the direct LeftControls so they draw with a changed theme or application style.
        /// </summary>
        private void InvalidateLeftControls()
        {
            foreach (BstgControl c in this.LeftControls)
                c.Invalidate();
        }

        private BstgOfficeThemeStyleEnum officeStyle;
        public BstgOfficeThemeStyleEnum OfficeStyle
        {
            get { 
                return officeStyle; 
            }
            set 
            {
                // Returning on an unchanged value avoids repainting the view and every child for
                // an assignment that changes nothing.
                if (officeStyle == value)
                    return;
                officeStyle = value;
                Invalidate();
                InvalidateLeftControls();
            }
        }

        private BstgOfficeApplicationStyleEnum officeApplication;
        public BstgOfficeApplicationStyleEnum OfficeApplication
        {
            get { 
                return officeApplication; 
            }
            set
            {
                // Same rule as OfficeStyle: only a real change triggers the repaint of the view
                // and its children.
                if (officeApplication == value)
                    return;
                officeApplication = value;
                Invalidate();
                InvalidateLeftControls();
            }
        }

        private bool updateControlsSizes;
        internal bool UpdateControlsSizes
        {
            get { 
                return updateControlsSizes;
            }
            set {
                // The resize only runs when the flag changes from false to true. The early return
                // also stops a repeated EndUpdate from resizing a second time.
                if ((value == updateControlsSizes) || (updateControlsSizes))
                    return;
                updateControlsSizes = value;
                if (updateControlsSizes)
                {
                    foreach (BstgControl control in this.LeftControls)
                    {
                        // Only BstgTab children get their columns recomputed. Other child types
                        // are skipped.
                        if (control is BstgTab)
                            (control as BstgTab).ResizeColums();
                    }
                }
            }
        }

        public void BeginUpdate()
        {
            UpdateControlsSizes = false;
        }

        /// <summary>
        /// Switching the flag to true is what makes every BstgTab among the direct LeftControls
        /// recompute its columns.
        /// </summary>
        public void EndUpdate()
        {
            UpdateControlsSizes = true;
        }

        private BstgControl selectedControl;
        public BstgControl SelectedControl
        {
            get { 
                return selectedControl; 
            }
            set 
            {
                // The view itself cannot be selected. Neither can a RibbonMenuItems whose
                // ParentMenu is another RibbonMenuItems or a RibbonMenuGallery. Such assignments
                // are ignored before any event is raised.
                if (((value is RibbonMenuView) ||
                    ((value is RibbonMenuItems) && ((value as RibbonMenuItems).ParentMenu != null) && 
                    (((value as RibbonMenuItems).ParentMenu is RibbonMenuItems) || ((value as RibbonMenuItems).ParentMenu is RibbonMenuGallery)))))
                    return;
                if (selectedControl != value)
                {
                    BstgControl oldSelectedControl = selectedControl;
                    if (value == this)
                        value = MainItems;
                    // If a handler sets Cancel, the method returns before the field changes, so
                    // nothing repaints and no menu opens or closes.
                    if (BstgBeforeSelectedChanged != null)
                    {
                        string newItemName = "";
                        BstgBeforeSelectedChangedEventArgs e = new BstgBeforeSelectedChangedEventArgs(value, newItemName);
                        BstgBeforeSelectedChanged(this, e);
                        if (e.Cancel)
                            return;
                    }
                    selectedControl = value;
                    // Both the old and the new selection are invalidated so each one repaints in
                    // its new state.
                    if (oldSelectedControl != null)
                        oldSelectedControl.Invalidate();
                    // Assigning null clears the selection after the old control repaints. No menu
                    // is opened or closed in that case.
                    if (selectedControl == null)
                        return;
                    selectedControl.Invalidate();
                    // A previously opened menu closes only if the new selection allows it.
                    // Otherwise the other branch runs and closes only the siblings under the same
                    // parent.
                    if ((LatestOpenedMenu != null) && (selectedControl.AllowedCloseMenuIfSelected))
                    {
                        LatestOpenedMenu.CloseMenu();
                        LatestOpenedMenu = null;
                    }
                    else
                        if ((selectedControl.Parent != null) && (selectedControl.Parent is BstgControl))
                        {
                            // Every menu-type sibling except the selection is closed, so at this
                            // level only the selected control's menu can stay open.
                            foreach (BstgControl control in (selectedControl.Parent as BstgControl).LeftControls)
                                if (control != selectedControl)
                                {
                                    if (control is RibbonMenuSplitButton)
                                        (control as RibbonMenuSplitButton).CloseMenu();
                                    if (control is RibbonMenuItems)
                                    {
                                        (control as RibbonMenuItems).CloseMenu();
                                    }
                                    if (control is RibbonMenuGallery)
                                    {
                                        (control as RibbonMenuGallery).CloseMenu();
                                    }
                                }
                        }
                    // At most one of these branches runs, and it opens the drop-down of the
                    // selected control if it has one.
                    if (selectedControl is RibbonMenuSplitButton)
                        (selectedControl as RibbonMenuSplitButton).OpenMenu();
                    else
                        if (selectedControl is RibbonMenuItems)
                            (selectedControl as RibbonMenuItems).OpenMenu();
                        else
                            if (selectedControl is RibbonMenuGallery)
                                (selectedControl as RibbonMenuGallery).OpenMenu();
                    // For any menu-family control, the nearest RibbonMenuView ancestor is found,
                    // and its MainItems opens the chain of menus down to the selection.
                    if ((selectedControl is RibbonMenuSplitButton) ||
                        (selectedControl is RibbonMenuItems) ||
                        (selectedControl is RibbonMenuButton) ||
                        (selectedControl is RibbonMenuCheckBox) ||
                        (selectedControl is RibbonMenuSeparator) ||
                        (selectedControl is RibbonMenuGallery) ||
                        (selectedControl is RibbonMenuItem))
                    {
                        List<Type> types = new List<Type>();
                        types.Add(typeof(RibbonMenuView));
                        BstgControl control = BstgService.GetFirstIncludeParentType(selectedControl, types);
                        if (control != null)
                            (control as RibbonMenuView).MainItems.OpenMenuToSelectedControl();
                        // A gallery item is also scrolled into view inside its parent container.
                        if ((selectedControl is RibbonMenuItem) && (selectedControl.Parent != null))
                            (selectedControl.Parent as RibbonMenuGalleryItemsContainer).ScrollControlIntoView(selectedControl);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes MainItems, the context menu and the drag line before the base dispose. The last
        /// two fields are nulled afterwards, so a second Dispose skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (MainItems != null)
                    MainItems.Dispose();
                if (CustomContextMenu != null)
                {
                    CustomContextMenu.Dispose();
                    CustomContextMenu = null;
                }
                if (DragDropLine != null)
                {
                    DragDropLine.Dispose();
                    DragDropLine = null;
                }
            }
            catch { }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The properties set here run their setters. The order matters: the view becomes its own
        /// ParentRibbonView before MainItems is created with this view as both owner and parent,
        /// and only then is the root menu shown.
        /// </summary>
        public RibbonMenuView()
            : base()
        {
            CustomContextMenu = null;
            DragDropLine = null;
            this.OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
            this.OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
            this.ParentBstgView = null;
            this.ParentRibbonView = this;
            this.IsDragAndDropAllowed = false;
            this.AutoScroll = true;
            this.TopControlsInterspace = 5;
            this.MainItems = new RibbonMenuItems(this, this);
            MainItems.ShowMenu();
        }

        /// <summary>
        /// Left empty, so the view adds no default drag-and-drop type lists of its own.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
        }

        /// <summary>
        /// Scrolling shifts the painted content, so the whole view is invalidated before the base
        /// handler runs. OnMouseWheel below does the same.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            this.Invalidate();
            base.OnScroll(se);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Invalidate();
            base.OnMouseWheel(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Fills the DisplayRectangle with white before base painting. The brush is disposed
            // right after use.
            SolidBrush bgBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(bgBrush, this.DisplayRectangle);
            if (bgBrush != null)
                bgBrush.Dispose();
            base.OnPaint(e);
        }

        /// <summary>
        /// Clears the Checked state of each direct LeftControl and forgets the last checked one.
        /// </summary>
        internal void UncheckAll()
        {
            this.LastCheckedLeftControl = null;
            foreach (BstgControl control in this.LeftControls)
                control.Checked = false;
        }

        /// <summary>
        /// Layout is suspended while only the visible direct children are invalidated. Hidden ones
        /// are skipped.
        /// </summary>
        internal void RefreshLeftControls()
        {
            this.SuspendLayout();
            foreach (Control control in this.LeftControls)
                if (control.Visible)
                    control.Invalidate();
            this.ResumeLayout();
        }

        /// <summary>
        /// Moves ChangedControl in response to a drop on NewControl at screen point NewPoint. A
        /// newIndex other than -555 is an explicit target index. Layout stays suspended for the
        /// whole call, and the finally block resumes it on every return path.
        /// </summary>
        internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl, Point NewPoint, int newIndex)
        {
            try
            {
                this.SuspendLayout();
                // A drop with no target does nothing. Layout is still resumed by the finally
                // block.
                if (NewControl == null)
                    return;
                // First route: a control still listed in the view's AddedControls is placed rather
                // than moved, and this route always returns afterwards.
                if ((this.ParentRibbonView != null) && (this.ParentRibbonView.AddedControls.Contains(ChangedControl)))
                {
                    // A drop on the root menu, whose ParentMenu is null, is redirected to that
                    // menu's ControlsList.
                    if ((NewControl is RibbonMenuItems) && ((NewControl as RibbonMenuItems).ParentMenu == null))
                        NewControl = (NewControl as RibbonMenuItems).ControlsList;
                    // A RibbonMenuItems dropped on anything other than a RibbonMenuItems leaves
                    // AddedControls here. It is attached only when the target is a split button,
                    // where it becomes that button's ControlsList with the button as ParentMenu.
                    if ((ChangedControl is RibbonMenuItems) && (!(NewControl is RibbonMenuItems)))
                    {
                        this.ParentRibbonView.AddedControls.Remove(ChangedControl);
                        if (NewControl is RibbonMenuSplitButton)
                        {
                            (ChangedControl as RibbonMenuItems).ParentMenu = NewControl as BstgControl;
                            (NewControl as RibbonMenuSplitButton).ControlsList = ChangedControl as RibbonMenuItems;
                        }
                    }
                    else
                    {
                        // A RibbonMenuItems entering another RibbonMenuItems is made visible,
                        // draggable and selectable without closing menus. It also gets a fresh
                        // empty ControlsList owned by the view.
                        if (ChangedControl is RibbonMenuItems)
                        {
                            ChangedControl.Visible = true;
                            ChangedControl.IsMouseOverInvalidate = true;
                            ChangedControl.IsDragAndDropAllowed = true;
                            ChangedControl.HelperTextAllowed = true;
                            ChangedControl.AllowedCloseMenuIfSelected = false;
                            ChangedControl.EnabledStateAllowed = true;
                            (ChangedControl as RibbonMenuItems).ControlsList = new RibbonMenuItems(this.ParentRibbonView, ChangedControl);
                        }
                        this.ParentRibbonView.AddedControls.Remove(ChangedControl);
                        // The control is added both to the target's LeftControls ordering and to
                        // its Controls collection. After that, the target and the control
                        // recompute their layout and sizes.
                        NewControl.LeftControls.Add(ChangedControl);
                        NewControl.Controls.Add(ChangedControl);
                        NewControl.BstgRecalcControls();
                        NewControl.SetControlMinimumSize();
                        NewControl.Invalidate();
                        ChangedControl.SetControlMinimumSize();
                        ChangedControl.SetControlSize();
                        NewControl.BstgResetControlsWidth();
                    }
                    return;
                }
                // inside 
                if ((ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType()) && (newIndex == -555)))
                {
                    // Second route: the target's type is in ChangedControl's DragAndDropShuffles
                    // and no index was given. Siblings under the same parent are reordered in
                    // place.
                    if (ChangedControl.Parent == NewControl.Parent)
                    {
                        BstgControl changed = NewControl.Parent as BstgControl;
                        int newIndexInList = 0;
                        int oldIndexInList = 0;
                        if (changed != null)
                        {
                            newIndexInList = changed.LeftControls.IndexOf(NewControl);
                            oldIndexInList = changed.LeftControls.IndexOf(ChangedControl);
                        }
                        // The event reports the index before the adjustment below, which is the
                        // position of NewControl in the current list.
                        BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, changed, newIndexInList);
                        if (this.ParentRibbonView != null)
                            this.ParentRibbonView.RaiseBstgBeforeControlChangedPosition(e);
                        if (e.Cancel)
                            return;
                        // Removing the control first shifts later items down by one. Example: in
                        // [A,B,C,D], moving A (index 0) onto C (index 2) gives index 1 after
                        // removal, so the list becomes [B,A,C,D] and A lands before C.
                        if (newIndexInList > oldIndexInList)
                            newIndexInList--;
                        if (changed != null)
                        {
                            changed.LeftControls.RemoveAt(oldIndexInList);
                            changed.LeftControls.Insert(newIndexInList, ChangedControl);
                            changed.BstgRecalcControls();
                            changed.SetControlMinimumSize();
                        }
                        return;
                    }
                    // The controls have different parents. ChangedControl is inserted at
                    // NewControl's index in NewControl's parent, which puts it just before
                    // NewControl.
                    int index = 0;
                    BstgControl another = NewControl.Parent as BstgControl;
                    BstgControl fromControl = ChangedControl.Parent as BstgControl;
                    if (another != null)
                        index = another.LeftControls.IndexOf(NewControl);
                    if (fromControl != null)
                        fromControl.LeftControls.IndexOf(ChangedControl);
                    BstgBeforeControlChangedPositionEventArgs eg = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, another, index);
                    if (this.ParentRibbonView != null)
                        this.ParentRibbonView.RaiseBstgBeforeControlChangedPosition(eg);
                    if (eg.Cancel)
                        return;
                    if (fromControl != null)
                        fromControl.LeftControls.Remove(ChangedControl);
                    if (another != null)
                    {
                        // The Parent is reassigned before the insert. Both the new and the old
                        // container are then recalculated so each adjusts to the change.
                        ChangedControl.Parent = another;
                        another.LeftControls.Insert(index, ChangedControl);
                        another.BstgRecalcControls();
                        another.SetControlMinimumSize();
                    }
                    if (fromControl != null)
                    {
                        fromControl.BstgRecalcControls();
                        fromControl.SetControlMinimumSize();
                    }
                    ChangedControl.SetControlSize();
                }
                // outside 
                else
                {
                    // Third route: a drop that BstgService matches against ChangedControl's
                    // DragAndDropParents types.
                    if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
                    {
                        // IsInsert is true for any newIndex other than -555, meaning the caller
                        // supplied the target position.
                        bool IsInsert = newIndex != -555;
                        // The target itself is an allowed parent, so the control goes directly
                        // into it.
                        if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
                        {
                            BstgControl ToControl = NewControl as BstgControl;
                            BstgControl FromControl = ChangedControl.Parent as BstgControl;
                            int newChangapleIndexInList = 0;
                            if (IsInsert)
                                newChangapleIndexInList = newIndex;
                            else
                                if (ToControl != null)
                                {
                                    // Without an index, the position comes from the mouse Y in
                                    // target coordinates. It is the slot after the last child
                                    // whose Bottom is above the pointer, and the scan stops at the
                                    // first child whose Bottom is below it.
                                    Point NewMouseControlPosition = ToControl.PointToClient(NewPoint);
                                    newChangapleIndexInList = 0;
                                    // Example: with child bottoms 20, 40 and 60 and a mouse Y of
                                    // 45, the index becomes 1, then 2, and the loop stops at the
                                    // third child. The control is inserted before the third child.
                                    for (int i = 0; i < ToControl.LeftControls.Count; i++)
                                    {
                                        BstgControl c = ToControl.LeftControls[i] as BstgControl;
                                        if (c.Bottom < NewMouseControlPosition.Y)
                                            newChangapleIndexInList = ToControl.LeftControls.IndexOf(c) + 1;
                                        if (NewMouseControlPosition.Y < c.Bottom)
                                            break;
                                    }
                                }
                            // Handlers see the computed index. A cancel leaves both containers
                            // untouched because nothing has been removed yet.
                            BstgBeforeControlChangedPositionEventArgs eg = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, ToControl, newChangapleIndexInList);
                            if (this.ParentRibbonView != null)
                                this.ParentRibbonView.RaiseBstgBeforeControlChangedPosition(eg);
                            if (eg.Cancel)
                                return;
                            // The parent is set first, then the control is taken out of its old
                            // list. An index past the end is clamped to Count so the insert cannot
                            // go out of range.
                            ChangedControl.Parent = ToControl;
                            if (FromControl != null)
                                FromControl.LeftControls.Remove(ChangedControl);
                            if (ToControl != null)
                            {
                                if (newChangapleIndexInList > ToControl.LeftControls.Count)
                                    newChangapleIndexInList = ToControl.LeftControls.Count;
                                ToControl.LeftControls.Insert(newChangapleIndexInList, ChangedControl);
                                if (ChangedControl.ParentOfficeMenuView != null)
                                    ChangedControl.SetControlMinimumSize();
                                ToControl.BstgRecalcControls();
                                ToControl.SetControlMinimumSize();
                            }
                            if (FromControl != null)
                            {
                                FromControl.BstgRecalcControls();
                                FromControl.SetControlMinimumSize();
                            }
                            ChangedControl.SetControlSize();
                        }
                        else
                        {
                            // The target is only inside an allowed parent, so an explicit index is
                            // ignored and the drop is dropped entirely.
                            if (IsInsert)
                                return;
                            // The receiving container is the first allowed parent type that
                            // BstgService finds for NewControl. The insert position is the index,
                            // within that container, of the neighbour control returned by
                            // BstgService.
                            BstgControl ToControl = BstgService.GetFirstIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
                            BstgControl FromControl = ChangedControl.Parent as BstgControl;
                            BstgControl neighbourControl = null;
                            neighbourControl = BstgService.GetPreviousControlIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
                            int newChangapleIndexInList = 0;
                            if (ToControl != null)
                                newChangapleIndexInList = ToControl.LeftControls.IndexOf(neighbourControl);
                            // The move stops when no neighbour is found or when the neighbour is
                            // not a direct LeftControl of the receiving container (IndexOf returns
                            // -1).
                            if ((neighbourControl == null) || (newChangapleIndexInList < 0))
                                return;
                            if (FromControl != null)
                                FromControl.LeftControls.IndexOf(ChangedControl);
                            BstgBeforeControlChangedPositionEventArgs eg = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, ToControl, newChangapleIndexInList);
                            if (this.ParentRibbonView != null)
                                this.ParentRibbonView.RaiseBstgBeforeControlChangedPosition(eg);
                            if (eg.Cancel)
                                return;
                            if (FromControl != null)
                                FromControl.LeftControls.Remove(ChangedControl);

                            // neighbourControl is known to be set here. The parent is
                            // only reassigned when the control moves to a different container.
                            if (neighbourControl.Parent != ChangedControl.Parent)
                                ChangedControl.Parent = ToControl;
                            if (ToControl != null)
                            {
                                if (newChangapleIndexInList > ToControl.LeftControls.Count)
                                    newChangapleIndexInList--;
                                // The control is inserted at the neighbour's former index, which
                                // places it just before the neighbour. Sizes are then recalculated
                                // for the control and for both containers.
                                ToControl.LeftControls.Insert(newChangapleIndexInList, ChangedControl);
                            }
                            ChangedControl.SetControlSize();
                            if (ToControl != null)
                            {
                                ToControl.BstgRecalcControls();
                                ToControl.SetControlMinimumSize();
                            }
                            if (FromControl != null)
                            {
                                FromControl.BstgRecalcControls();
                                FromControl.SetControlMinimumSize();
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Runs on every exit, including early returns and swallowed exceptions, so the
                // SuspendLayout at the start is always balanced.
                this.ResumeLayout();
            }
        }
    }
}
