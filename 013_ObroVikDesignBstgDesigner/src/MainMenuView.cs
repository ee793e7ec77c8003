/*
 * MainMenuView is a designer surface that draws a horizontal command bar and lays out its
 * LeftControls along it, with a MainMenuEmpty placeholder kept just past the last item. OnPaint
 * and BstgRecalcControls both call ResizeBaseRectangles first, so the shared CommandBarRectangle
 * always comes from the current children before it is used to paint or to position them. The view
 * acts as its own ParentMainMenuView, and its internal Raise methods let other Bstg controls fire
 * the view's events. BstgChangeControlPos rewrites the LeftControls lists when a control is
 * dropped somewhere, and a subscriber can cancel the move through BstgBeforeControlChangedPosition
 * before any list changes. SelectedControl drives the selection frame and repaints, and can also
 * be vetoed by a subscriber.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
    [ToolboxItem(false)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MainMenuView : BstgControl
    {
        /// <summary>
        /// Owned by the view: Dispose disposes it and clears the field.
        /// </summary>
        internal BstgCustomContextMenu CustomContextMenu = null;
        internal BstgControl LastCheckedLeftControl = null;

        /// <summary>
        /// Raised by the SelectedControl setter before the new value is stored. A handler that sets
        /// Cancel keeps the old selection and stops the repaint.
        /// </summary>
        public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged;

        public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded;
        /// <summary>
        /// Each Raise method here follows the same pattern: if there are no subscribers it does
        /// nothing, otherwise it invokes the handlers with the view as sender. The event argument
        /// objects are created and kept by the caller, so the caller can read Cancel or other
        /// results afterwards.
        /// </summary>
        internal void RaiseBstgBeforeControlAdded(BstgControlAddedEventArgs e)
        {
            if (BstgBeforeControlAdded != null)
                BstgBeforeControlAdded(this, e);
        }

        public event BstgAfterControlAdded_EventHandler BstgAfterControlAdded;
        internal void RaiseBstgAfterControlAdded( BstgControlAddedEventArgs e)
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
        internal void RaiseBstgBeforeControlMoved( BstgBeforeControlMovedEventArgs e)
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
        /// Queues a repaint of each control in LeftControls. Theme changes use it so the children
        /// repaint along with the view.
        /// </summary>
        private void InvalidateLeftControls()
        {
            foreach (BstgControl control in LeftControls)
                control.Invalidate();
        }

        private BstgOfficeThemeStyleEnum officeStyle;
        /// <summary>
        /// Assigning the current value returns at once, with no repaint. Any real change
        /// invalidates the view and each left control.
        /// </summary>
        public BstgOfficeThemeStyleEnum OfficeStyle
        {
            get { return this.officeStyle; }
            set
            {
                if (officeStyle == value) return;
                this.officeStyle = value;
                Invalidate();
                this.InvalidateLeftControls();
            }
        }

        private BstgOfficeApplicationStyleEnum officeApplication;
        public BstgOfficeApplicationStyleEnum OfficeApplication
        {
            get { return this.officeApplication; }
            set
            {
                if (officeApplication == value) return;
                this.officeApplication = value;
                Invalidate();
                this.InvalidateLeftControls();
            }
        }

        private bool updateControlsSizes = false;
        /// <summary>
        /// Acts as a one-way latch. The first change from false to true calls ResizeColums on each
        /// BstgTab in LeftControls. After that the setter returns at the second check for any
        /// value, so the flag stays true and the resize never runs again through this path.
        /// </summary>
        internal bool UpdateControlsSizes
        {
            get { return this.updateControlsSizes; }
            set
            {
                if (value == this.updateControlsSizes) return;
                // Once the flag is true, every assignment stops here, including false.
                if (this.updateControlsSizes) return;
                this.updateControlsSizes = value;
                if (this.updateControlsSizes)
                    foreach (BstgControl control in LeftControls)
                        if (control is BstgTab)
                            (control as BstgTab).ResizeColums();
            }
        }
        /// <summary>
        /// Assigning false has no effect in either state. While the flag is false the value is
        /// unchanged, and once it is true the setter's latch blocks it.
        /// </summary>
        public void BeginUpdate()
        {
            this.UpdateControlsSizes = false;
        }
        /// <summary>
        /// Only the first call resizes BstgTab columns, through the UpdateControlsSizes latch.
        /// Later calls do nothing.
        /// </summary>
        public void EndUpdate()
        {
            this.UpdateControlsSizes = true;
        }

        internal bool ResetActivated = false;

        internal BstgControl LatestOpenedMenu = null;

        private BstgControl selectedControl = null;
        /// <summary>
        /// Assigning the current selection does nothing. For a new value, subscribers are asked
        /// first, and a cancel leaves both the field and the painting as they were. Otherwise the
        /// old and new controls are both invalidated, so one drops its highlight and the other
        /// draws it. OnPaint draws the view's own frame when the view itself is selected.
        /// </summary>
        public BstgControl SelectedControl
        {
            get { return this.selectedControl; }
            set
            {
                BstgControl oldControl = this.selectedControl;

                if (oldControl != value)
                {
                    if (this.BstgBeforeSelectedChanged != null)
                    {
                        string err = "";

                        BstgBeforeSelectedChangedEventArgs e = new BstgBeforeSelectedChangedEventArgs(value,err);
                        this.BstgBeforeSelectedChanged(this, e);
                        if (e.Cancel)
                            return ;
                    }

                    this.selectedControl = value;
                    if (oldControl != null )
                        oldControl.Invalidate();
                    if (selectedControl != null)
                        selectedControl.Invalidate();
                }
            }
        }

        /// <summary>
        /// Setting ParentMainMenuView to this makes the view the root that BstgChangeControlPos and
        /// the Raise methods reach through. EmptyControl is added only to Controls and not to
        /// LeftControls, so the layout loop skips it. BstgRecalcControls then places it separately
        /// after the last item.
        /// </summary>
        public MainMenuView()
        {
            this.CustomContextMenu = null;
            this.DragDropLine = null;
            OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
            OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
            ParentMainMenuView = this;
            IsDragAndDropAllowed = false;
            AutoScroll = true;
            // A one-pixel gap, scaled for DPI.
            TopControlsInterspace = GetSizeFromDpiInt(1);
            EmptyControl = new MainMenuEmpty(this);
            this.Controls.Add(EmptyControl);
        }

        /// <summary>
        /// The owned context menu and drop line are disposed and cleared first. Any exception from
        /// them is swallowed, so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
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
        /// Controls in this list get special handling in BstgChangeControlPos. They are taken out
        /// of the list and appended to the target's LeftControls and Controls, with no cancelable
        /// event.
        /// </summary>
        internal System.Collections.Generic.List<BstgControl> AddedControls = new System.Collections.Generic.List<BstgControl>();


        /// <summary>
        /// Starts at int.MinValue.
        /// </summary>
        internal int OccupiedID = -2147483648;

        /// <summary>
        /// Overridden with an empty body, so the view supplies no drag-and-drop type lists of its
        /// own.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {

        }

        /// <summary>
        /// With AutoScroll on, DisplayRectangle moves as the view scrolls. Everything in OnPaint is
        /// placed relative to it, so the whole surface is repainted on scroll and, below, on mouse
        /// wheel.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            this.Invalidate();
            base.OnScroll(se);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            this.Invalidate();
            base.OnMouseWheel(e);
        }
        

        /// <summary>
        /// Recomputed by ResizeBaseRectangles at the start of each paint and each layout pass.
        /// Values set from outside last only until the next such call.
        /// </summary>
        internal Rectangle CommandBarRectangle
        {
            get { return this.commandBarRectangle; }
            set { this.commandBarRectangle = value; }
        }

        /// <summary>
        /// Painting order matters. First the white background, then a recompute of the bar
        /// rectangle, then the gradient strip, the grip squares, the group separators and finally
        /// the selection frame, so each layer draws over the one before.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush BackBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(BackBrush, DisplayRectangle);
            BackBrush.Dispose();

            Pen BorderLinePen = null;

            ResizeBaseRectangles();

            Rectangle commandBarBackRectangle = new Rectangle(
                this.DisplayRectangle.X,
                this.DisplayRectangle.Y,
                this.DisplayRectangle.Width,
                this.CommandBarRectangle.Height + 1);
            // The brush is defined over the full DisplayRectangle with a horizontal gradient, so
            // colors run left to right across the whole width. Only the strip, one pixel taller
            // than the bar, is filled.
            LinearGradientBrush linBackBrush = new LinearGradientBrush(this.DisplayRectangle,
                Color.FromArgb(158, 190, 245),
                Color.FromArgb(195, 218, 249),
                LinearGradientMode.Horizontal);
            e.Graphics.FillRectangle(linBackBrush, commandBarBackRectangle);
            linBackBrush.Dispose();
            

            // The grip tile is loaded from the assembly's manifest resources on every paint and
            // disposed after the loop. Magenta pixels are made transparent.
            Bitmap bmBack = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.CommandBar.square.bmp"));
            bmBack.MakeTransparent(Color.Magenta);

            // The grip column sits 3 scaled pixels right of the bar's left edge and starts 5
            // scaled pixels plus 1 below the top. Tiles stack with a 1-pixel gap while their top
            // plus 5 stays above the bar's bottom. Example with unchanged scaling, Y=0, bar height
            // 25 and a 2-pixel tile: tops at 6, 9, 12, 15 and 18, then 21 fails because 26 is not
            // below 25, giving five tiles.
            int backWidth = CommandBarRectangle.X + GetSizeFromDpiInt(3);
            int backHeight = this.DisplayRectangle.Y + GetSizeFromDpiInt(5) + 1;

            while (backHeight + GetSizeFromDpiInt(5) < this.DisplayRectangle.Y + this.CommandBarRectangle.Height)
            {
                Rectangle back = new Rectangle(backWidth,
                    backHeight,
                    GetSizeFromDpiInt(bmBack.Size.Width),
                    GetSizeFromDpiInt(bmBack.Size.Height));

                backHeight += GetSizeFromDpiInt(bmBack.Size.Height) + GetSizeFromDpiInt(1);

                e.Graphics.DrawImage(bmBack, back);
            }
            bmBack.Dispose();

            // The first control never gets a separator, even if its BeginGroup flag is set. For
            // the four command bar types, a set BeginGroup draws a dark line at Left-3 and a light
            // line at Left-2. The light line is one pixel shorter at each end, which gives an
            // etched look in the space BstgRecalcControls leaves.
            bool bGroup = false;
            foreach (BstgControl control in this.LeftControls)
            {
                bGroup = false;
                if (this.LeftControls.IndexOf(control) != 0)
                {
                    if (control is CommandBarButton)
                    {
                        if ((control as CommandBarButton).BeginGroup) bGroup = true;
                    }
                    else if (control is CommandBarEditBox)
                    {
                        if ((control as CommandBarEditBox).BeginGroup) bGroup = true;
                    }
                    else if (control is CommandBarComboBox)
                    {
                        if ((control as CommandBarComboBox).BeginGroup) bGroup = true;
                    }
                    else if (control is CommandBarPopup)
                    {
                        if ((control as CommandBarPopup).BeginGroup) bGroup = true;
                    }
                }
                if (bGroup)
                {
                    // Each pen is created for one line and disposed right after it.
                    BorderLinePen = new Pen(Color.FromArgb(106, 140, 203), 1);
                    Point[] p1 = new Point[2];
                    p1[0] = new Point(control.Left - 3, CommandBarRectangle.Y + 4);
                    p1[1] = new Point(control.Left - 3, CommandBarRectangle.Bottom - 7);
                    e.Graphics.DrawLines(BorderLinePen, p1);
                    if (BorderLinePen != null)
                        BorderLinePen.Dispose();

                    BorderLinePen = new Pen(Color.FromArgb(241, 249, 255), 1);
                    p1 = new Point[2];
                    p1[0] = new Point(control.Left - 2, CommandBarRectangle.Y + 5);
                    p1[1] = new Point(control.Left - 2, CommandBarRectangle.Bottom - 6);
                    e.Graphics.DrawLines(BorderLinePen, p1);
                    if (BorderLinePen != null)
                        BorderLinePen.Dispose();
                }
            }

            // The frame spans the bar's height and the display width minus 3. It starts one pixel
            // above the bar, so it encloses the strip drawn above.
            if (this == this.SelectedControl)
            {
                BorderLinePen = new Pen(Color.Black, 1);
                e.Graphics.DrawRectangle(BorderLinePen, new Rectangle(
                    CommandBarRectangle.X,
                    CommandBarRectangle.Y - 1,
                    DisplayRectangle.Width - 3,
                    CommandBarRectangle.Height
                    ));
                if (BorderLinePen != null)
                    BorderLinePen.Dispose();
            }



        }

        /// <summary>
        /// The bar height is at least 25 scaled pixels and grows to the tallest child
        /// MinimumSize.Height plus 3. The width is at least 33 scaled pixels and grows to reach the
        /// rightmost child's Right, measured from the bar's left offset of 2, plus 4 scaled.
        /// Example with unchanged scaling: X=0 and a child whose Right is 120 gives 120-2-0+4=122.
        /// The width reads the children's current positions, so inside BstgRecalcControls it
        /// reflects the layout before repositioning. The next OnPaint recomputes it from the new
        /// positions.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            int barHeight = GetSizeFromDpiInt(25);
            int barWidth = GetSizeFromDpiInt(33);
            int i = 2; 
            foreach (BstgControl control in LeftControls)
            {
                barHeight = Math.Max(barHeight, control.MinimumSize.Height + 3);
                barWidth = Math.Max(barWidth, control.Right - i - DisplayRectangle.X + GetSizeFromDpiInt(4));
            }
            this.CommandBarRectangle = new Rectangle(this.DisplayRectangle.X + i,
                    DisplayRectangle.Y + 1,
                    barWidth,
                    barHeight);
        }

        /// <summary>
        /// Only visible left controls are invalidated. The layout suspend and resume wrap the loop.
        /// </summary>
        internal void RefreshLeftControls()
        {
            this.SuspendLayout();
            foreach (Control control in LeftControls)
            {
                if (control.Visible)
                    control.Invalidate();
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// Lays the children out left to right, starting 10 scaled pixels in. A button or popup
        /// with BeginGroup, other than the first child, adds 5 unscaled pixels before itself, which
        /// leaves room for the separator OnPaint draws at Left-3 and Left-2.
        /// </summary>
        internal override void BstgRecalcControls()
        {
            ResizeBaseRectangles();


            int depX = DisplayRectangle.X + GetSizeFromDpiInt(10);

            foreach (BstgControl control in LeftControls)
            {
                if (LeftControls.IndexOf(control) != 0)
                {
                    if (control is CommandBarButton)
                    {
                        if ((control as CommandBarButton).BeginGroup)
                            depX += 5;
                    }

                    else if (control is CommandBarPopup)
                    {
                        if ((control as CommandBarPopup).BeginGroup)
                            depX += 5;
                    }

                }
            

                // Each child is centered vertically in the bar using integer division, and popups
                // sit one pixel higher. Example: bar height 25 and control height 21 give
                // (25-21)/2=2, so Y is bar.Y+2, or bar.Y+1 for a popup.
                if (control is CommandBarPopup)
                    control.Location = new Point(depX, CommandBarRectangle.Y + Convert.ToInt32((CommandBarRectangle.Height - control.Height) / 2) - 1);
                else
                    control.Location = new Point(depX, CommandBarRectangle.Y + Convert.ToInt32((CommandBarRectangle.Height - control.Height) / 2));

                // Children are packed edge to edge. The group gap is the only spacing added
                // between them.
                depX += control.Size.Width;
            }
            // The placeholder goes 10 scaled pixels past the last child, just below the bar.
            EmptyControl.Location = new Point(depX + GetSizeFromDpiInt(10), this.CommandBarRectangle.Bottom + 1);
            Invalidate();
        }

        /// <summary>
        /// The visible children are repainted before the base handler raises SizeChanged.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            this.RefreshLeftControls();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Moves ChangedControl relative to NewControl. A newIndex of -555 makes the code work out
        /// the position itself. Any other value is used as an explicit index in the direct-parent
        /// branch and makes the ancestor branch return without moving. Every branch that moves a
        /// control first raises the cancelable BstgBeforeControlChangedPosition on the root view,
        /// then edits the LeftControls lists, then recomputes both parents.
        /// </summary>
        internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl, Point NewPoint,
            int newIndex)
        {
            try
            {
                this.SuspendLayout();
                // Returning inside try still runs finally, so layout is always resumed.
                if (NewControl == null) return;
                // A control waiting in AddedControls is appended at the end of the target's lists.
                // Then the target's layout and minimum size are recomputed, and the moved
                // control's sizes are set. No before-event is raised on this path.
                if (ParentMainMenuView != null && ParentMainMenuView.AddedControls.Contains(ChangedControl))
                {
                    ParentMainMenuView.AddedControls.Remove(ChangedControl);
                    NewControl.LeftControls.Add(ChangedControl);
                    NewControl.Controls.Add(ChangedControl);

                    NewControl.BstgRecalcControls();
                    NewControl.SetControlMinimumSize();
                    NewControl.Invalidate();

                    ChangedControl.SetControlMinimumSize();
                    ChangedControl.SetControlSize();
                    NewControl.BstgResetControlsWidth();
                    return;
                }

                // This branch handles reordering next to a sibling. It runs only when NewControl's
                // type is listed in ChangedControl.DragAndDropShuffles and no explicit index was
                // given.
                if (ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType()) && newIndex == -555)
                {
                    BstgControl oldParentControl;
                    int i, j;
                    // For two controls in the same parent, i is the target's index and j is the
                    // source's. The event gets i before any adjustment. If there is no Bstg
                    // parent, both stay 0 and the list is not touched.
                    if (ChangedControl.Parent == NewControl.Parent)
                    {
                        oldParentControl = NewControl.Parent as BstgControl;
                        i = j = 0;
                        if (oldParentControl != null)
                        {
                            i = oldParentControl.LeftControls.IndexOf(NewControl);
                            j = oldParentControl.LeftControls.IndexOf(ChangedControl);
                        }
                        BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPositionE =
                            new BstgBeforeControlChangedPositionEventArgs(ChangedControl, oldParentControl, i);
                        if (ParentMainMenuView != null)
                            ParentMainMenuView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionE);
                        if (BstgBeforeControlChangedPositionE.Cancel)
                            return;
                        // Removing index j shifts later items left, so a target after the source
                        // moves down by one. Example: in [A,B,C,D], dropping A (j=0) on C (i=2)
                        // makes i=1, gives [B,C,D] after removal and then [B,A,C,D]. Dropping D
                        // (j=3) on B (i=1) gives [A,D,B,C]. In both cases the moved control lands
                        // just before the target.
                        if (i > j) i--;
                        if (oldParentControl != null)
                        {
                            oldParentControl.LeftControls.RemoveAt(j);
                            oldParentControl.LeftControls.Insert(i, ChangedControl);
                            oldParentControl.BstgRecalcControls();
                            oldParentControl.SetControlMinimumSize();
                        }
                    }
                    else
                    {
                        // Across parents, the control is inserted at NewControl's index in
                        // NewControl's parent, so it lands before NewControl. It is removed from
                        // its old list first, and Parent is reassigned before the insert.
                        BstgControl newParentControl = NewControl.Parent as BstgControl;
                        BstgControl changedParentControl = ChangedControl.Parent as BstgControl;
                        i = 0;
                        if (newParentControl != null)
                            i = newParentControl.LeftControls.IndexOf(NewControl);
                        if (changedParentControl != null)
                            changedParentControl.LeftControls.IndexOf(ChangedControl);
                        BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPositionE =
                            new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newParentControl, i);
                        if (ParentMainMenuView != null)
                            ParentMainMenuView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionE);
                        if (BstgBeforeControlChangedPositionE.Cancel)
                            return;
                        if (changedParentControl != null)
                            changedParentControl.LeftControls.Remove(ChangedControl);
                        if (newParentControl != null)
                        {
                            ChangedControl.Parent = newParentControl;
                            newParentControl.LeftControls.Insert(i, ChangedControl);
                            newParentControl.BstgRecalcControls();
                            newParentControl.SetControlMinimumSize();
                        }
                        if (changedParentControl != null)
                        {
                            changedParentControl.BstgRecalcControls();
                            changedParentControl.SetControlMinimumSize();
                        }
                        ChangedControl.SetControlSize();
                    }

                }
                else if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
                {
                    bool bOnlyOne = newIndex != -555;

                    // When NewControl's type is itself an allowed parent, NewControl becomes the
                    // new parent.
                    if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
                    {
                        BstgControl newParentControl = NewControl as BstgControl;
                        BstgControl changedParentControl = ChangedControl.Parent as BstgControl;
                        int i = 0;
                        if (bOnlyOne)
                        {
                            i = newIndex;
                        }
                        else
                        {
                            // Without an explicit index, the drop point is converted to the
                            // parent's client coordinates and the children are scanned top to
                            // bottom. i becomes one past the last child whose Bottom is above the
                            // cursor, and the scan stops at the first child whose Bottom is below
                            // it. Example: bottoms at 20, 40 and 60 with cursor Y=45 give i=2, so
                            // the control is inserted before the third child.
                            if (newParentControl != null)
                            {
                                Point CursorLocation = newParentControl.PointToClient(NewPoint);

                                i = 0;
                                foreach (BstgControl control in newParentControl.LeftControls)
                                {
                                    if (control.Bottom < CursorLocation.Y)
                                        i = (newParentControl.LeftControls.IndexOf(control) + 1);
                                    if (CursorLocation.Y < control.Bottom)
                                        break;
                                }
                            }
                        }

                        BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPositionE =
                            new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newParentControl, i);
                        if (ParentMainMenuView != null)
                            ParentMainMenuView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionE);
                        if (BstgBeforeControlChangedPositionE.Cancel)
                            return;
                        // Parent is reassigned before the old list entry is removed. The index is
                        // then clamped to the new list's count, so an index past the end appends.
                        ChangedControl.Parent = newParentControl;

                        if (changedParentControl != null)
                            changedParentControl.LeftControls.Remove(ChangedControl);

                        if (newParentControl != null)
                        {
                            if (i > newParentControl.LeftControls.Count)
                                i = newParentControl.LeftControls.Count;
                            newParentControl.LeftControls.Insert(i, ChangedControl);
                            // The moved control recomputes its own minimum size only when it has a
                            // ParentOfficeMenuView.
                            if (ChangedControl.ParentOfficeMenuView != null)
                                ChangedControl.SetControlMinimumSize();
                            newParentControl.BstgRecalcControls();
                            newParentControl.SetControlMinimumSize();
                        }
                        if (changedParentControl != null)
                        {
                            changedParentControl.BstgRecalcControls();
                            changedParentControl.SetControlMinimumSize();
                        }
                        ChangedControl.SetControlSize();
                    }
                    else
                    {
                        // This branch covers a target that is not an allowed parent itself. An
                        // explicit index ends it without moving anything. Otherwise the new parent
                        // is the first matching one that BstgService finds from NewControl, and
                        // the insert index is the position there of the control returned by
                        // GetPreviousControlIncludeParentType.
                        if (bOnlyOne) return;
                        BstgControl newParentControl = BstgService.GetFirstIncludeParentType(NewControl,
                                                                                             ChangedControl.
                                                                                                 DragAndDropParents);
                        BstgControl changedParentControl = ChangedControl.Parent as BstgControl;
                        BstgControl newControl = BstgService.GetPreviousControlIncludeParentType(NewControl,
                                                                                                 ChangedControl.
                                                                                                     DragAndDropParents);
                        int i = 0;
                        if (newParentControl != null)
                            i = newParentControl.LeftControls.IndexOf(newControl);

                        if (changedParentControl != null)
                            changedParentControl.LeftControls.IndexOf(ChangedControl);

                        BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPositionE =
                            new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newParentControl, i);
                        if (ParentMainMenuView != null)
                            ParentMainMenuView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionE);
                        if (BstgBeforeControlChangedPositionE.Cancel)
                            return;
                        if (changedParentControl != null)
                            changedParentControl.LeftControls.Remove(ChangedControl);
                        // Parent is reassigned only when the reference control's Parent differs
                        // from ChangedControl's.
                        if (newControl.Parent != ChangedControl.Parent)
                            ChangedControl.Parent = newParentControl;
                        if (newParentControl != null)
                        {
                            // If the index exceeds the list count after the removal, it is reduced
                            // by one before the insert.
                            if (i > newParentControl.LeftControls.Count) i--;
                            newParentControl.LeftControls.Insert(i, ChangedControl);
                        }

                        ChangedControl.SetControlSize();
                        if (newParentControl != null)
                        {
                            newParentControl.BstgRecalcControls();
                            newParentControl.SetControlMinimumSize();
                        }

                        if (changedParentControl != null)
                        {
                            changedParentControl.BstgRecalcControls();
                            changedParentControl.SetControlMinimumSize();
                        }

                    }
                }
            }
            catch { }
            finally
            {
                this.ResumeLayout();
            }
        }

        Rectangle commandBarRectangle;

        
        public bool EnableDragAndDrop = false;
        public bool EnableCustomContextMenu = false;
        public bool EnableDragAndDropPreviewLine = true;
        public bool EnableDPIScaling = true;
        
        /// <summary>
        /// Owned by the view and disposed together with it.
        /// </summary>
        internal BstgDragDropLine DragDropLine = null;

        /// <summary>
        /// Created in the constructor and repositioned after the last child at the end of each
        /// BstgRecalcControls.
        /// </summary>
        MainMenuEmpty EmptyControl = null;
    }


    /// <summary>
    /// MainMenuEmpty is a blank placeholder owned by a MainMenuView. It turns off helper text,
    /// mouse-over repaint, the enabled state and expansion, and keeps its size equal to its minimum
    /// size.
    /// </summary>
    public class MainMenuEmpty : BstgControl
    {
        public MainMenuEmpty(MainMenuView ParentView)
        {
            ParentMainMenuView = ParentView;
            // Minimum size here is scaled for DPI. SetControlMinimumSize later resets it to an
            // unscaled 1×1.
            MinimumSize = new Size(GetSizeFromDpiInt(1), GetSizeFromDpiInt(1));
            HelperTextAllowed = false;
            IsMouseOverInvalidate = false;
            EnabledStateAllowed = false;
            ExpandAllowed = false;
        }


        /// <summary>
        /// Any sizing pass that calls this sets the minimum size to a fixed 1×1, whatever the DPI.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            MinimumSize = new Size(1, 1);
        }

        /// <summary>
        /// The size is kept equal to MinimumSize, so after a sizing pass the placeholder is 1×1.
        /// </summary>
        internal override void SetControlSize()
        {
            Size = MinimumSize;
        }

        /// <summary>
        /// The empty body skips the base painting, so the placeholder draws nothing and only
        /// occupies its bounds.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
        }

    }
}
