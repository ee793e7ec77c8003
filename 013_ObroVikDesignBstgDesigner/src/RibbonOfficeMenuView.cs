/*
 * Hosts a designer surface for an Office-style application menu: one RibbonOfficeMenuItems list,
 * MainItems, sits inside a frame that OnPaint draws from embedded bitmap tiles, and OnPaint also
 * positions and sizes MainItems and two filler controls around that frame. The SelectedControl
 * setter keeps a single current selection, lets subscribers veto a change, closes menus that
 * should no longer be open and opens the selection's own drop-down. BstgChangeControlPos moves a
 * dragged control into a new parent list or position, raising a cancellable before-position event
 * first on most paths. The internal Raise methods let other designer types fire this view's public
 * events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner
{
    [ComVisible(false), ToolboxItem(false)]
    public class RibbonOfficeMenuView : BstgControl
    {
        internal bool ResetActivated = false;

        /// <summary>
        /// Created elsewhere; this class only clears it in the constructor and releases it in
        /// Dispose.
        /// </summary>
        internal BstgCustomContextMenu CustomContextMenu = null;
        internal BstgControl LastCheckedLeftControl;
        public bool EnableDragAndDrop = false;
        public bool EnableCustomContextMenu = false;
        /// <summary>
        /// Like CustomContextMenu, held only for release: Dispose disposes it and sets it to null,
        /// so a second Dispose skips it.
        /// </summary>
        internal BstgDragDropLine DragDropLine;
        /// <summary>
        /// Controls added but not yet placed in a list; BstgChangeControlPos checks this list first
        /// and, on that path, removes the control from it whether or not the control ends up
        /// inserted anywhere.
        /// </summary>
        internal List<BstgControl> AddedControls = new List<BstgControl>();
        internal int OccupiedID = int.MinValue;

        public bool EnableDragAndDropPreviewLine = true;
        public bool EnableDPIScaling = true;


        #region Events
        /// <summary>
        /// Raised inline by the SelectedControl setter rather than through a Raise method; setting
        /// Cancel on its arguments leaves the selection unchanged.
        /// </summary>
        public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged;
        public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded;
        /// <summary>
        /// Each Raise method checks for subscribers first, because invoking an event with no
        /// handlers would throw a NullReferenceException; being internal, they can be called by
        /// other types in the assembly.
        /// </summary>
        internal void RaiseBstgBeforeControlAdded(BstgControlAddedEventArgs e)
        {
            if (this.BstgBeforeControlAdded != null)
                this.BstgBeforeControlAdded(this, e);
        }
        public event BstgAfterControlAdded_EventHandler BstgAfterControlAdded;
        internal void RaiseBstgAfterControlAdded(BstgControlAddedEventArgs e)
        {
            if (this.BstgAfterControlAdded != null)
                this.BstgAfterControlAdded(this, e);
        }

        public event BstgBeforeControlRemoved_EventHandler BstgBeforeControlRemoved;
        internal void RaiseBstgBeforeControlRemoved(BstgBeforeControlRemovedEventArgs e)
        {
            if (this.BstgBeforeControlRemoved != null)
                this.BstgBeforeControlRemoved(this, e);
        }
        public event BstgBeforeControlMoved_EventHandler BstgBeforeControlMoved;
        internal void RaiseBstgBeforeControlMoved(BstgBeforeControlMovedEventArgs e)
        {
            if (this.BstgBeforeControlMoved != null)
                this.BstgBeforeControlMoved(this, e);
        }
        public event BstgBeforeControlChangedPosition_EventHandler BstgBeforeControlChangedPosition;
        internal void RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionEventArgs e)
        {
            if (this.BstgBeforeControlChangedPosition != null)
                this.BstgBeforeControlChangedPosition(this, e);
        }
        public event BstgControlDoubleClicked_EventHandler BstgControlDoubleClicked;
        internal void RaiseBstgControlDoubleClicked(BstgControlDoubleClickedEventArgs e)
        {
            if (this.BstgControlDoubleClicked != null)
                this.BstgControlDoubleClicked(this, e);
        }
        public event BstgControlRightMouseButtonUp_EventHandler BstgControlRightMouseButtonUp;
        internal void RaiseBstgControlRightMouseButtonUp(BstgControlRightMouseButtonUpEventArgs e)
        {
            if (this.BstgControlRightMouseButtonUp != null)
                this.BstgControlRightMouseButtonUp(this, e);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Repaints each direct child in LeftControls after a theme change; used by the OfficeStyle
        /// and OfficeApplication setters.
        /// </summary>
        private void InvalidateLeftControls()
        {
            foreach (BstgControl c in this.LeftControls)
                c.Invalidate();
        }

        private BstgOfficeThemeStyleEnum officeStyle;
        public BstgOfficeThemeStyleEnum OfficeStyle
        {
            get { return this.officeStyle; }
            set
            {
                // Equal values return early, so reassigning the current style triggers no repaint.
                if (this.officeStyle == value) return;

                this.officeStyle = value;
                this.Invalidate();
                this.InvalidateLeftControls();
            }
        }

        private BstgOfficeApplicationStyleEnum officeApplication;
        public BstgOfficeApplicationStyleEnum OfficeApplication
        {
            get { return this.officeApplication; }
            set
            {
                if (this.officeApplication == value) return;

                this.officeApplication = value;
                this.Invalidate();
                this.InvalidateLeftControls();
            }
        }

        /// <summary>
        /// The setter returns when the value is unchanged or when the flag is already true; a
        /// switch from false to true calls ResizeColums on each direct child that is a BstgTab.
        /// </summary>
        private bool updateControlsSizes = false;
        internal bool UpdateControlsSizes
        {
            get { return this.updateControlsSizes; }
            set
            {
                if (value == this.updateControlsSizes || this.updateControlsSizes) return;

                this.updateControlsSizes = value;
                if (this.updateControlsSizes)
                    foreach (BstgControl c in LeftControls)
                        if (c as BstgTab != null) (c as BstgTab).ResizeColums();
            }
        }
        public void BeginUpdate()
        {
            this.UpdateControlsSizes = false;
        }
        /// <summary>
        /// Sets the flag to true, which resizes the columns of every BstgTab among LeftControls
        /// when the flag was false.
        /// </summary>
        public void EndUpdate()
        {
            this.UpdateControlsSizes = true;
        }
        #endregion

        /// <summary>
        /// Menu opened most recently; the SelectedControl setter closes it and clears this field
        /// when the new selection has AllowedCloseMenuIfSelected set.
        /// </summary>
        internal BstgControl LatestOpenedMenu = null;
        private BstgControl selectedControl = null;
        public BstgControl SelectedControl
        {
            get { return this.selectedControl; }
            set
            {
                // The view itself is never stored as the selection; it only stands in for
                // MainItems while BstgBeforeSelectedChanged is raised.
                if (value as RibbonOfficeMenuView != null)
                    return;

                // A RibbonOfficeMenuItems whose ParentMenu is another item list or a gallery is a
                // nested drop-down list, and selecting it is ignored; lists with no ParentMenu or
                // with any other kind of parent can be selected.
                if (value as RibbonOfficeMenuItems != null && (value as RibbonOfficeMenuItems).ParentMenu != null)
                    if ((value as RibbonOfficeMenuItems).ParentMenu as RibbonOfficeMenuItems != null || (value as RibbonOfficeMenuItems).ParentMenu as RibbonOfficeMenuGallery != null)
                        return;

                if (selectedControl != value)
                {
                    BstgControl oldSelectedControl = selectedControl;

                    // Handlers see the view, not MainItems, as the proposed selection, and the
                    // mapping is undone after the event. Example: assigning MainItems raises the
                    // event with the view, then stores MainItems in selectedControl.
                    if (value == MainItems)
                        value = this;

                    if (this.BstgBeforeSelectedChanged != null)
                    {
                        string FileName = "";
                        BstgBeforeSelectedChangedEventArgs e = new BstgBeforeSelectedChangedEventArgs(value, FileName);
                        this.BstgBeforeSelectedChanged(this, e);
                        if (e.Cancel) return;
                    }
                    if (value == this)
                        value = MainItems;
                    this.selectedControl = value;

                    // The old control is repainted before the null check, so assigning null still
                    // repaints the previous selection.
                    if (oldSelectedControl != null)
                        oldSelectedControl.Invalidate();
                    if (this.selectedControl == null)
                        return;
                    this.selectedControl.Invalidate();

                    // Either the last opened menu is closed, when the new selection allows it, or
                    // every sibling split button, item list and gallery of the new selection
                    // within its parent's LeftControls is closed, leaving only the selection's own
                    // menu to be opened below.
                    if (this.LatestOpenedMenu != null && this.selectedControl.AllowedCloseMenuIfSelected)
                    {
                        this.LatestOpenedMenu.CloseMenu();
                        this.LatestOpenedMenu = null;
                    }
                    else if (this.selectedControl.Parent != null && this.selectedControl.Parent as BstgControl != null)
                        foreach (BstgControl c in (this.selectedControl.Parent as BstgControl).LeftControls)
                        {
                            if (c == this.selectedControl) continue;
                            if (c as RibbonOfficeMenuSplitButton != null)
                                (c as RibbonOfficeMenuSplitButton).CloseMenu();
                            if (c as RibbonOfficeMenuItems != null)
                                (c as RibbonOfficeMenuItems).CloseMenu();
                            if (c as RibbonOfficeMenuGallery != null)
                                (c as RibbonOfficeMenuGallery).CloseMenu();
                        }

                    // Selecting a split button, item list or gallery opens its own drop-down
                    // immediately.
                    if (this.selectedControl as RibbonOfficeMenuSplitButton != null)
                        (this.selectedControl as RibbonOfficeMenuSplitButton).OpenMenu();
                    else if (this.selectedControl as RibbonOfficeMenuItems != null)
                        (this.selectedControl as RibbonOfficeMenuItems).OpenMenu(); // open if it's a submenu
                    else if (this.selectedControl as RibbonOfficeMenuGallery != null)
                        (this.selectedControl as RibbonOfficeMenuGallery).OpenMenu();

                    // For menu element types, the nearest enclosing RibbonOfficeMenuView is found
                    // through BstgService.GetFirstIncludeParentType with the view type, and its
                    // MainItems runs OpenMenuToSelectedControl.
                    if (this.selectedControl as RibbonOfficeMenuSplitButton != null
                        || this.selectedControl as RibbonMenuItems != null
                        || this.selectedControl as RibbonOfficeMenuButton != null
                        || this.selectedControl as RibbonOfficeMenuCheckBox != null 
                        || this.selectedControl as RibbonOfficeMenuSeparator != null
                        || this.selectedControl as RibbonOfficeMenuGallery != null
                        || this.selectedControl as RibbonOfficeMenuItem != null
                        || this.selectedControl as RibbonOfficeMenuItems != null)
                    {
                        List<Type> list = new List<Type>();
                        list.Add(typeof(RibbonOfficeMenuView));
                        BstgControl firstParentOfType = BstgService.GetFirstIncludeParentType(this.selectedControl, list);
                        if (firstParentOfType != null)
                            (firstParentOfType as RibbonOfficeMenuView).MainItems.OpenMenuToSelectedControl();

                        // A selected RibbonOfficeMenuItem that has a parent is scrolled into view;
                        // the code expects that parent to be a
                        // RibbonOfficeMenuGalleryItemsContainer.
                        if (this.selectedControl as RibbonOfficeMenuItem != null && this.selectedControl.Parent != null)
                            (this.selectedControl.Parent as RibbonOfficeMenuGalleryItemsContainer).ScrollControlIntoView(this.selectedControl);
                    }
                }
            }
        }

        /// <summary>
        /// Releases MainItems and the optional context menu and drag line before the base control;
        /// any exception from these calls is swallowed, so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (this.MainItems != null)
                    this.MainItems.Dispose();

                if (this.CustomContextMenu != null)
                {
                    this.CustomContextMenu.Dispose();
                    this.CustomContextMenu = null;
                }
                if (this.DragDropLine != null)
                {
                    this.DragDropLine.Dispose();
                    this.DragDropLine = null;
                }
            }
            catch { }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Filler controls that OnPaint moves to the frame's right and bottom edges; with
        /// AutoScroll on, WinForms sizes the scroll range from child bounds, so they keep the whole
        /// frame reachable by scrolling.
        /// </summary>
        private RibbonOfficeMenuEmpty EmptyControlRight, EmptyControlBottom;

        /// <summary>
        /// Top-level list of menu entries, created in the constructor with the view as both owner
        /// and parent, and positioned and sized by OnPaint.
        /// </summary>
        public RibbonOfficeMenuItems MainItems;
        
        /// <summary>
        /// ParentOfficeMenuView points at the view itself, so code that reaches the view through
        /// that property, as BstgChangeControlPos does, also works when called on the view.
        /// </summary>
        public RibbonOfficeMenuView()
        {
            this.CustomContextMenu = null;
            this.DragDropLine = null;
            this.OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
            this.OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
            this.ParentBstgView = null;
            this.ParentRibbonView = null;
            this.ParentOfficeMenuView = this;
            this.IsDragAndDropAllowed = false;
            this.AutoScroll = true;
            this.TopControlsInterspace = 5;


            // MainItems is created and shown before the fillers are added; OnPaint later sets its
            // location and raises its size to the frame's minimums.
            this.MainItems = new RibbonOfficeMenuItems(this, this);
            this.MainItems.ShowMenu();
            
            this.EmptyControlRight = new RibbonOfficeMenuEmpty(this);
            this.Controls.Add(this.EmptyControlRight);
            this.EmptyControlBottom = new RibbonOfficeMenuEmpty(this);
            this.Controls.Add(this.EmptyControlBottom);
        }

        /// <summary>
        /// Empty and without a base call, so this view adds no types to DragAndDropShuffles or
        /// DragAndDropParents here.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {

        }

        /// <summary>
        /// The frame is painted relative to DisplayRectangle, which shifts when scrolling, so the
        /// whole surface is invalidated on every scroll and wheel step rather than just the exposed
        /// strip.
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
        /// Area beside MainItems that OnPaint derives from the center-center tile on each paint.
        /// </summary>
        private Rectangle centerPopupsRectangle;
        internal Rectangle CenterPopupsRectangle
        {
            get { return this.centerPopupsRectangle; }
            // Every assignment, even of an unchanged rectangle, reopens each shown drop-down of
            // MainItems' direct galleries, item lists and split buttons; because OnPaint assigns
            // this on each paint, those menus are reopened on each repaint. Menus deeper than
            // MainItems' direct children are not visited.
            set
            {
                this.centerPopupsRectangle = value;
                foreach (BstgControl c in this.MainItems.LeftControls)
                    if (c as RibbonOfficeMenuGallery != null)
                    {
                        if ((c as RibbonOfficeMenuGallery).ControlsList != null && (c as RibbonOfficeMenuGallery).ControlsList.IsMenuShown)
                            (c as RibbonOfficeMenuGallery).ReOpenMenu();
                    }
                    else if (c as RibbonOfficeMenuItems != null)
                    {
                        if ((c as RibbonOfficeMenuItems).ControlsList != null && (c as RibbonOfficeMenuItems).ControlsList.IsMenuShown)
                            (c as RibbonOfficeMenuItems).ReOpenMenu();
                    }
                    else if (c as RibbonOfficeMenuSplitButton != null)
                        if ((c as RibbonOfficeMenuSplitButton).ControlsList != null && (c as RibbonOfficeMenuSplitButton).ControlsList.IsMenuShown)
                            (c as RibbonOfficeMenuSplitButton).ReOpenMenu();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // background
            SolidBrush SolidBrushBlack = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(SolidBrushBlack, DisplayRectangle);
            if (SolidBrushBlack != null)
                SolidBrushBlack.Dispose();

            // Each tile is loaded from an embedded resource, drawn into a rectangle whose size is
            // scaled with GetSizeFromDpiInt and disposed at once; tile positions chain off one
            // another, starting with the top-left corner at DisplayRectangle's origin.
            Bitmap TopLeftBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.top-left.bmp"));
            Rectangle rctTopLeft = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, this.GetSizeFromDpiInt(TopLeftBitmap.Size.Width), this.GetSizeFromDpiInt(TopLeftBitmap.Size.Height));
            e.Graphics.DrawImage(TopLeftBitmap, rctTopLeft);
            TopLeftBitmap.Dispose();

            // MainItems is kept at least 10 scaled pixels wider than the top-left tile; the
            // top-center strip is stretched to MainItems.Width, so this sets the frame's minimum
            // inner width.
            if (this.MainItems.Width < rctTopLeft.Width + this.GetSizeFromDpiInt(10))
                this.MainItems.Width = rctTopLeft.Width + this.GetSizeFromDpiInt(10);

            Bitmap TopCenterBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.top-center.bmp"));
            int width1 = this.MainItems.Width;
            Rectangle rctTopCenter = new Rectangle(rctTopLeft.Right, DisplayRectangle.Top, width1, this.GetSizeFromDpiInt(TopCenterBitmap.Size.Height));
            e.Graphics.DrawImage(TopCenterBitmap, rctTopCenter);
            TopCenterBitmap.Dispose();

            Bitmap TopCenterRightBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.top-center-right.bmp"));
            // Placed at MainItems.Right, so the frame's right column follows the list's current
            // right edge, not the end of the top-center strip.
            Rectangle rctTopCenterRight = new Rectangle(MainItems.Right, DisplayRectangle.Top, this.GetSizeFromDpiInt(TopCenterRightBitmap.Size.Width), this.GetSizeFromDpiInt(TopCenterRightBitmap.Size.Height));
            e.Graphics.DrawImage(TopCenterRightBitmap, rctTopCenterRight);
            TopCenterRightBitmap.Dispose();

            // Remaining display width is filled with the top-right tile; nothing is drawn when the
            // frame already reaches it. Example: a width of 800 and a top-center-right tile ending
            // at 600 give a 200-pixel strip.
            int diffWidth = DisplayRectangle.Width - rctTopCenterRight.Right;
            if (diffWidth > 0)
            {
                Bitmap TopRightBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.top-right.bmp"));
                Rectangle rctTopRight = new Rectangle(rctTopCenterRight.Right, DisplayRectangle.Top, diffWidth, this.GetSizeFromDpiInt(TopRightBitmap.Size.Height));
                e.Graphics.DrawImage(TopRightBitmap, rctTopRight);
                TopRightBitmap.Dispose();
            }

            // Height of the middle rows: MainItems' height, but at least the top-center height
            // minus the top-left height plus 150 scaled pixels. Example: top-center 20, top-left
            // 30 and a scale where 150 stays 150 give max(MainItems.Height, 140).
            int height2 = Math.Max(MainItems.Height, rctTopCenter.Height - rctTopLeft.Height + this.GetSizeFromDpiInt(150));
            Bitmap CenterLeftBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.center-left.bmp"));
            Rectangle rctCenterLeft = new Rectangle(DisplayRectangle.Left, rctTopLeft.Bottom, this.GetSizeFromDpiInt(CenterLeftBitmap.Size.Width), height2);
            e.Graphics.DrawImage(CenterLeftBitmap, rctCenterLeft);
            CenterLeftBitmap.Dispose();

            Bitmap CenterCenterBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.center-center.bmp"));
            // The right column starts below the top-center-right tile, so its height is corrected
            // by the difference between that tile and the top-center strip; its bottom lies at the
            // top edge plus the top-center height plus height2.
            int height1 = height2 - rctTopCenterRight.Height + rctTopCenter.Height;
            Rectangle rctCenterCenter = new Rectangle(MainItems.Right, rctTopCenterRight.Bottom, this.GetSizeFromDpiInt(CenterCenterBitmap.Size.Width), height1);
            e.Graphics.DrawImage(CenterCenterBitmap, rctCenterCenter);
            // After this tile, CenterPopupsRectangle is set to the center-center area shifted one
            // pixel right and extended upward to the bottom of the top-center strip, the same top
            // as MainItems, while keeping the tile's bottom edge.
            CenterCenterBitmap.Dispose();

            // center rectangle resolve
            this.CenterPopupsRectangle = new Rectangle(rctCenterCenter.X + 1, rctCenterCenter.Y - rctTopCenterRight.Height + rctTopCenter.Height, rctCenterCenter.Width, rctCenterCenter.Height - rctTopCenter.Height + rctTopCenterRight.Height);
            

            Bitmap BottomLeftBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.bottom-left.bmp"));
            Rectangle rctBottomLeft = new Rectangle(DisplayRectangle.Left, rctCenterLeft.Bottom, this.GetSizeFromDpiInt(BottomLeftBitmap.Size.Width), this.GetSizeFromDpiInt(BottomLeftBitmap.Size.Height));
            e.Graphics.DrawImage(BottomLeftBitmap, rctBottomLeft);
            BottomLeftBitmap.Dispose();

            Bitmap BottomRightBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.bottom-right.bmp"));
            // The bottom-right corner is right-aligned to the center-center column, and the
            // bottom-center strip starts at the bottom-left tile and is as wide as that column
            // plus MainItems less the corner's width.
            Rectangle rctBottomRight = new Rectangle(rctCenterCenter.Right - this.GetSizeFromDpiInt(BottomRightBitmap.Size.Width), rctCenterLeft.Bottom, this.GetSizeFromDpiInt(BottomRightBitmap.Size.Width), this.GetSizeFromDpiInt(BottomRightBitmap.Size.Height));
            e.Graphics.DrawImage(BottomRightBitmap, rctBottomRight);
            BottomRightBitmap.Dispose();

            Bitmap BottomCenterBitmap = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.bottom-center.bmp"));
            Rectangle rctBottomCenter = new Rectangle(rctBottomLeft.Right, rctCenterLeft.Bottom, rctCenterCenter.Width + MainItems.Width - rctBottomRight.Width, this.GetSizeFromDpiInt(BottomCenterBitmap.Size.Height));
            e.Graphics.DrawImage(BottomCenterBitmap, rctBottomCenter);
            BottomCenterBitmap.Dispose();
            

            // MainItems is laid out only after the tiles are drawn, so this pass used its previous
            // bounds and the changes here show from the next paint; it sits right of the
            // center-left tile and below the top-center strip, at least as tall as the left
            // column.
            MainItems.Location = new Point(rctCenterLeft.Right, rctTopCenter.Bottom);
            if (MainItems.Height < rctCenterLeft.Height)
                MainItems.Height = rctCenterLeft.Height;
            // Example: a top-center-right tile at x 300 and a center-left tile 20 wide keep
            // MainItems at least 279 wide.
            if (MainItems.Width < rctTopCenterRight.Left - rctCenterLeft.Width - 1)
                MainItems.Width = rctTopCenterRight.Left - rctCenterLeft.Width - 1;

            // Both fillers overlap the frame's outer edge by one pixel.
            this.EmptyControlRight.Location = new Point(rctTopCenterRight.Right - 1, rctTopCenterRight.Top);
            this.EmptyControlBottom.Location = new Point(rctBottomLeft.Left, rctBottomLeft.Bottom - 1);

            base.OnPaint(e);
        }

        /// <summary>
        /// Clears Checked on each direct child and forgets the last checked one; deeper descendants
        /// are untouched.
        /// </summary>
        internal void UncheckAll()
        {
            LastCheckedLeftControl = null;
            foreach (BstgControl c in this.LeftControls)
            {
                c.Checked = false;
            }
        }
        internal void RefreshLeftControls()
        {
            this.SuspendLayout();
            foreach (Control c in this.LeftControls)
                if (c.Visible)
                    c.Invalidate();
            this.ResumeLayout();
        }
        /// <summary>
        /// Moves ChangedControl after a drop onto NewControl. NewPoint goes through PointToClient,
        /// so it is in screen coordinates; newIndex is an explicit insert position, and any value
        /// other than -555 counts as a special drop position. ResumeLayout runs in finally even on
        /// early returns, and any exception is swallowed.
        /// </summary>
        internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl, Point NewPoint, int newIndex)
        {
            try
            {
                SuspendLayout();
                // SuspendLayout has already run, so this early return still reaches ResumeLayout
                // in finally.
                if (NewControl == null) return;

                // First path: a control still in AddedControls is placed for the first time, and
                // no before-position event is raised for it.
                if (ParentOfficeMenuView != null && ParentOfficeMenuView.AddedControls.Contains(ChangedControl))
                {
                    // A drop onto an item list without a ParentMenu is redirected into that list's
                    // ControlsList.
                    if (NewControl as RibbonOfficeMenuItems != null && (NewControl as RibbonOfficeMenuItems).ParentMenu == null)
                        NewControl = (NewControl as RibbonOfficeMenuItems).ControlsList;

                    // An item list dropped on anything but another item list leaves AddedControls;
                    // only a split button adopts it, as its ControlsList with ParentMenu pointing
                    // back to the button, and for any other target it ends up in no list.
                    if (ChangedControl as RibbonOfficeMenuItems != null && (NewControl as RibbonOfficeMenuItems) == null)
                    {
                        ParentOfficeMenuView.AddedControls.Remove(ChangedControl);
                        if (NewControl as RibbonOfficeMenuSplitButton != null)
                        {
                            (ChangedControl as RibbonOfficeMenuItems).ParentMenu = NewControl;
                            (NewControl as RibbonOfficeMenuSplitButton).ControlsList = ChangedControl as RibbonOfficeMenuItems;
                        }
                    }
                    else
                    {
                        // An item list dropped into another item list becomes a visible, draggable
                        // entry and gets a fresh ControlsList parented to itself, owned by the
                        // same view.
                        if (ChangedControl as RibbonOfficeMenuItems != null)
                        {
                            ChangedControl.Visible = true;
                            ChangedControl.IsMouseOverInvalidate = true;
                            ChangedControl.IsDragAndDropAllowed = true;
                            ChangedControl.HelperTextAllowed = false;
                            ChangedControl.AllowedCloseMenuIfSelected = false;
                            ChangedControl.EnabledStateAllowed = true;
                            (ChangedControl as RibbonOfficeMenuItems).ControlsList = new RibbonOfficeMenuItems(this.ParentOfficeMenuView, ChangedControl);
                        }
                        ParentOfficeMenuView.AddedControls.Remove(ChangedControl);
                        // The control is appended to the end of the target's LeftControls and
                        // Controls, then target and control sizes are recomputed; NewPoint and
                        // newIndex play no part on this path.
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

                // Second path, only when no special position was given: dropping onto a type
                // listed in DragAndDropShuffles places ChangedControl just before NewControl.
                if (ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType()) && newIndex == -555)
                {
                    if (ChangedControl.Parent == NewControl.Parent)
                    {
                        BstgControl ct = NewControl.Parent as BstgControl;
                        int ins1 = 0;
                        int ins2 = 0;
                        if (ct != null)
                        {
                            ins1 = ct.LeftControls.IndexOf(NewControl);
                            ins2 = ct.LeftControls.IndexOf(ChangedControl);
                        }

                        BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, ct, ins1);
                        if (this.ParentOfficeMenuView != null)
                            this.ParentOfficeMenuView.RaiseBstgBeforeControlChangedPosition(e);
                        if (e.Cancel) return;

                        // Removing ChangedControl first shifts later indices down by one. Example:
                        // in [A,B,C,D], dropping A on C gives ins2 0 and ins1 2 then 1, so the
                        // result is [B,A,C,D]; dropping D on B keeps ins1 at 1 and gives
                        // [A,D,B,C]. The event receives the unadjusted index.
                        if (ins1 > ins2)
                            ins1--;
                        if (ct != null)
                        {
                            ct.LeftControls.RemoveAt(ins2);
                            ct.LeftControls.Insert(ins1, ChangedControl);
                            ct.BstgRecalcControls();
                            ct.SetControlMinimumSize();
                        }
                        return;
                    }
                    // Different parents: the control leaves its old list and is inserted before
                    // NewControl in NewControl's parent list, and both parents are laid out again.
                    BstgControl ntab = NewControl.Parent as BstgControl;
                    BstgControl otab = ChangedControl.Parent as BstgControl;
                    int ins = 0;
                    if (ntab != null)
                        ins = ntab.LeftControls.IndexOf(NewControl);
                    if (otab != null)
                        otab.LeftControls.IndexOf(ChangedControl);

                    BstgBeforeControlChangedPositionEventArgs e1 = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, ntab, ins);
                    if (this.ParentOfficeMenuView != null)
                        this.ParentOfficeMenuView.RaiseBstgBeforeControlChangedPosition(e1);
                    if (e1.Cancel) return;

                    if (otab != null)
                        otab.LeftControls.Remove(ChangedControl);
                    if (ntab != null)
                    {
                        ChangedControl.Parent = ntab;
                        ntab.LeftControls.Insert(ins, ChangedControl);
                        ntab.BstgRecalcControls();
                        ntab.SetControlMinimumSize();
                    }
                    if (otab != null)
                    {
                        otab.BstgRecalcControls();
                        otab.SetControlMinimumSize();
                    }
                    ChangedControl.SetControlSize();
                    return;
                }

                // Third path: NewControl is accepted by BstgService.IsIncludeParentType against
                // the types in DragAndDropParents.
                if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
                {
                    bool controlWasDroppedSpecialPos = (newIndex != -555) ? true : false;
                    // NewControl's own type is an allowed parent, so NewControl becomes the new
                    // parent directly.
                    if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
                    {

                        BstgControl ntab = NewControl;
                        BstgControl otab = ChangedControl.Parent as BstgControl;

                        int ins = 0;
                        // Without an explicit index, the drop point picks the slot: ins ends just
                        // past the last child whose bottom is above the point, and the loop stops
                        // at the first child reaching below it. Example: child bottoms 20, 40 and
                        // 60 with a point at y 45 give ins 2, before the third child.
                        if (controlWasDroppedSpecialPos)
                            ins = newIndex;
                        else if (ntab != null)
                        {
                            Point pt = ntab.PointToClient(NewPoint);
                            ins = 0;
                            foreach (BstgControl c in ntab.LeftControls)
                            {
                                if (c.Bottom < pt.Y)
                                    ins = ntab.LeftControls.IndexOf(c) + 1;
                                if (pt.Y < c.Bottom)
                                    break;
                            }
                        }
                        BstgBeforeControlChangedPositionEventArgs e2 = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, ntab, ins);
                        if (this.ParentOfficeMenuView != null)
                            this.ParentOfficeMenuView.RaiseBstgBeforeControlChangedPosition(e2);
                        if (e2.Cancel) return;

                        ChangedControl.Parent = ntab;

                        if (otab != null)
                            otab.LeftControls.Remove(ChangedControl);
                        if (ntab != null)
                        {
                            // An explicit index past the end is clamped to an append.
                            if (ins > ntab.LeftControls.Count)
                                ins = ntab.LeftControls.Count;
                            ntab.LeftControls.Insert(ins, ChangedControl);

                            if (ChangedControl.ParentOfficeMenuView != null)
                                ChangedControl.SetControlMinimumSize();

                            ntab.BstgRecalcControls();
                            ntab.SetControlMinimumSize();
                        }
                        if (otab != null)
                        {
                            otab.BstgRecalcControls();
                            otab.SetControlMinimumSize();
                        }
                        ChangedControl.SetControlSize();
                    }
                    else
                    {
                        // Otherwise NewControl only lies inside an allowed parent; on this path an
                        // explicit index makes the drop do nothing.
                        if (controlWasDroppedSpecialPos)
                            return;

                        BstgControl newParentType = BstgService.GetFirstIncludeParentType(NewControl, ChangedControl.DragAndDropParents);

                        BstgControl otab = ChangedControl.Parent as BstgControl;

                        // The insert index is that of the control returned by
                        // GetPreviousControlIncludeParentType within the parent from
                        // GetFirstIncludeParentType; the move is abandoned when there is no such
                        // control or it is not in that parent's list.
                        BstgControl NewControlPrevious = BstgService.GetPreviousControlIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
                        int ins = 0;
                        if (newParentType != null)
                            ins = newParentType.LeftControls.IndexOf(NewControlPrevious);
                        if ((NewControlPrevious == null) || (ins < 0))
                            return;

                        if (otab != null)
                            otab.LeftControls.IndexOf(ChangedControl);

                        BstgBeforeControlChangedPositionEventArgs e3 = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newParentType, ins);
                        if (this.ParentOfficeMenuView != null)
                            this.ParentOfficeMenuView.RaiseBstgBeforeControlChangedPosition(e3);
                        if (e3.Cancel) return;

                        if (otab != null)
                            otab.LeftControls.Remove(ChangedControl);
                        // Parent is reassigned only when the reference control's parent differs
                        // from the dragged control's.
                        if (NewControlPrevious.Parent != ChangedControl.Parent)
                            ChangedControl.Parent = newParentType;
                        if (newParentType != null)
                        {
                            if (ins > newParentType.LeftControls.Count)
                                ins--;
                            newParentType.LeftControls.Insert(ins, ChangedControl);
                        }
                        ChangedControl.SetControlSize();
                        if (newParentType != null)
                        {
                            newParentType.BstgRecalcControls();
                            newParentType.SetControlMinimumSize();
                        }
                        if (otab != null)
                        {
                            otab.BstgRecalcControls();
                            otab.SetControlMinimumSize();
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
    }
}
