/*
 * Paints a ribbon-style frame and serves as the root of a tree of ribbon controls whose children
 * sit in each control's LeftControls list. The constructor sets ParentRibbonTabView to the view
 * itself, and other methods reach the view's events, preview line and AddedControls list through
 * that property. OnPaint recomputes the top, bottom and tab rectangles before drawing, and
 * BstgRecalcControls lays the view's own children left to right in the bottom band. The
 * SelectedControl setter keeps drop-down and flyout menus open or closed to match the selection.
 * DragOverMoveEffect decides whether a drag may land and shows the preview line, and
 * BstgChangeControlPos then moves the control and recomputes sizes from the changed parents up to
 * the view.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ObroVik.Design.BstgDesigner
{
  #region ToolboxItem(false) ComVisible(false)
    // ComVisible(false) hides the type from COM clients, and ToolboxItem(false) keeps it off the
    // designer toolbox.
    [ComVisible(false)]
    [ToolboxItem(false)]
  #endregion
  public class RibbonTabView : BstgControl
    {
        /// <summary>
        /// Controls in this list are not yet placed anywhere. When one of them is dropped,
        /// BstgChangeControlPos takes it out of the list, adds it to the target's LeftControls and
        /// WinForms Controls collections, and raises no before-move event.
        /// </summary>
        internal List<BstgControl> AddedControls = new List<BstgControl>();
        /// <summary>
        /// Starts as null in the constructor and is disposed and cleared in Dispose.
        /// </summary>
        internal BstgCustomContextMenu CustomContextMenu;
        /// <summary>
        /// Cleared by UncheckAll together with the Checked flag of every left control.
        /// </summary>
        internal BstgControl LastCheckedLeftControl;
        public bool EnableDragAndDrop;
        public bool EnableCustomContextMenu;
        /// <summary>
        /// Created in the constructor with this view as its owner. DragOverMoveEffect places it
        /// with ShowInPoint or hides it with Close, and Dispose releases it.
        /// </summary>
        internal RibbonTabDragDropLine DragDropLine;
        private BstgOfficeThemeStyleEnum officeStyle;
        private BstgOfficeApplicationStyleEnum officeApplication;
        /// <summary>
        /// Backing field for UpdateControlsSizes. It starts as false.
        /// </summary>
        private bool updateControlsSizes;
        internal bool ResetActivated;
        /// <summary>
        /// When this is set and the newly selected control allows closing menus, the
        /// SelectedControl setter closes this menu and clears the field. Otherwise sibling menus
        /// are closed instead.
        /// </summary>
        internal BstgControl LatestOpenedMenu;
        internal int OccupiedID = int.MinValue;
        /// <summary>
        /// Gates every DragDropLine call in DragOverMoveEffect. Drag validation itself runs whether
        /// or not the line is shown.
        /// </summary>
        public bool EnableDragAndDropPreviewLine = true;
        public bool EnableDPIScaling = true;

        /// <summary>
        /// Raised by the SelectedControl setter only for a non-null new selection. A handler that
        /// sets Cancel leaves the old selection in place and nothing is repainted.
        /// </summary>
        public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged;
        public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded;
        /// <summary>
        /// Each Raise method invokes its event with this view as sender, and only when a handler is
        /// attached. Other controls reach these through ParentRibbonTabView, so events from
        /// anywhere in the tree surface on the root view.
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
        /// <summary>
        /// BstgChangeControlPos reads e.Cancel as soon as this returns. When a handler sets it, the
        /// move is abandoned before any list or parent is touched.
        /// </summary>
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

        /// <summary>
        /// Repaints the direct children so they redraw with the current theme values. Nested
        /// controls are not visited here.
        /// </summary>
        private void InvalidateLeftControls()
        {
            foreach (BstgControl ctrl in this.LeftControls)
            {
                ctrl.Invalidate();
            }
        }

        public BstgOfficeThemeStyleEnum OfficeStyle
        {
            get
            {
                return officeStyle;
            }
            set
            {
                // An equal value returns early, so reassigning the same theme causes no repaint of
                // the view or its children.
                if (officeStyle == value)
                    return;
                officeStyle = value;
                this.Invalidate();
                this.InvalidateLeftControls();
            }
        }

        public BstgOfficeApplicationStyleEnum OfficeApplication
        {
            get
            {
                return officeApplication;
            }
            set
            {
                // Same pattern as OfficeStyle: only a real change repaints the view and its direct
                // children.
                if (officeApplication == value)
                    return;
                officeApplication = value;
                this.Invalidate();
                this.InvalidateLeftControls();
            }
        }

        /// <summary>
        /// For Internal Use Only
        /// </summary>
        internal bool UpdateControlsSizes
        {
            get
            {
                return this.updateControlsSizes;
            }
            // Once the flag is true, every later assignment returns early, so it never goes back
            // to false. Assigning a value equal to the current one also returns early. Only the
            // step from false to true does any work.
            set
            {
                if (value == this.updateControlsSizes)
                    return;
                if (this.updateControlsSizes == true)
                    return;
                this.updateControlsSizes = value;
                if (this.updateControlsSizes == true)
                {
                    // Only BstgTab children get ResizeColums. Other child types are left as they
                    // are.
                    foreach (BstgControl ctrl in this.LeftControls)
                    {
                        if (ctrl is BstgTab)
                        {
                            (ctrl as BstgTab).ResizeColums();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops all controls from being ResizeColums. Recommended when AddContol() to the Ribbon Interface.
        /// </summary>
        public void BeginUpdate()
        {
            // Goes through the UpdateControlsSizes setter, which ignores a false that matches the
            // current value and ignores everything once the flag is true. This assignment
            // therefore never triggers a resize.
            this.UpdateControlsSizes = false;
        }
        /// <summary>
        /// Resumes all controls to be ResizeColums. Recommended to be called after all the AddControl() are finished.
        /// </summary>
        public void EndUpdate()
        {
            // Triggers the column resize of the BstgTab children only if the flag was still false.
            this.UpdateControlsSizes = true;
        }
        

        /// <summary>
        /// Backing field for SelectedControl. Null means nothing is selected.
        /// </summary>
        private BstgControl selectedControl;
        public BstgControl SelectedControl
        {
            get
            {
                return this.selectedControl;
            }
            set
            {
                // Assigning the control that is already selected does nothing: no event, no
                // repaint and no menu changes.
                if (this.selectedControl != value)
                {
                    BstgControl prevControl = this.selectedControl;
                    if (this.BstgBeforeSelectedChanged != null && value != null)
                    {
                        string errMsg = String.Empty;
                        BstgBeforeSelectedChangedEventArgs e = new BstgBeforeSelectedChangedEventArgs(value, errMsg);
                        this.BstgBeforeSelectedChanged(this, e);
                        if (e.Cancel)
                            return;
                    }
                    this.selectedControl = value;
                    // The old selection is repainted before the new one is examined, so it loses
                    // its selected look even when the new value is null.
                    if (prevControl != null)
                        prevControl.Invalidate();
                    // Clearing the selection stops here, after the repaint, and leaves every menu
                    // as it is.
                    if (this.selectedControl == null)
                        return;
                    this.selectedControl.Invalidate();
                    // When a menu was recorded as open and the new control allows it, only that
                    // menu is closed. The sibling-closing branch below runs only when this
                    // condition fails.
                    if (this.LatestOpenedMenu != null && this.selectedControl.AllowedCloseMenuIfSelected ==true)
                    {
                        this.LatestOpenedMenu.CloseMenu();
                        this.LatestOpenedMenu = null;
                    }
                    else
                        if (this.selectedControl.Parent != null)
                        {
                            // The WinForms parent may be a plain Control, in which case no sibling
                            // menus are closed.
                            BstgControl pA = this.selectedControl.Parent as BstgControl;
                            if (pA != null)
                            {
                                // A group is asked to close all of its menus, with the new
                                // selection passed along. The sibling loop below then runs for
                                // groups as well.
                                if (pA is RibbonTabGroup)
                                {
                                    (pA as RibbonTabGroup).CloseAllMenus(selectedControl);
                                }
                                // Every sibling of one of the five menu-owning types is closed
                                // except the selected control itself. This way opening a menu on
                                // one control closes any menu opened by a neighbour.
                                foreach (BstgControl ctrl in ((this.selectedControl.Parent as BstgControl)).LeftControls)
                                {
                                    if (ctrl != this.selectedControl)
                                    {
                                        if (ctrl is RibbonTabFlyoutAnchor)
                                            (ctrl as RibbonTabFlyoutAnchor).CloseMenu();
                                        if (ctrl is RibbonTabDropDown)
                                            (ctrl as RibbonTabDropDown).CloseMenu();
                                        if (ctrl is RibbonTabComboBox)
                                            (ctrl as RibbonTabComboBox).CloseMenu();
                                        if (ctrl is RibbonTabSplitButton)
                                            (ctrl as RibbonTabSplitButton).CloseMenu();
                                        if (ctrl is RibbonTabMRUSplitButton)
                                            (ctrl as RibbonTabMRUSplitButton).CloseMenu();
                                    }
                                }
                            }
                        }
                    // Selecting a flyout anchor opens its own menu. The check below can then also
                    // open a menu owned by a control of a menu-owning type above it.
                    if (this.selectedControl is RibbonTabFlyoutAnchor)
                    {
                        (this.selectedControl as RibbonTabFlyoutAnchor).OpenMenu();
                    }
                    // For these item types, the menu that holds the item is opened so the
                    // selection can be seen. BstgService.GetFirstIncludeParentType is asked for a
                    // control of one of the five listed menu-owning types, and that control opens
                    // its menu to the selected control.
                    if ((this.selectedControl is RibbonTabFlyoutAnchor) ||
                        (this.selectedControl is RibbonTabButton) ||
                        (this.selectedControl is RibbonTabColor) ||
                        (this.selectedControl is RibbonTabColorPicker) ||
                        (this.selectedControl is RibbonTabGallery) ||
                        (this.selectedControl is RibbonTabGalleryButton) ||
                        (this.selectedControl is RibbonTabInsertTable) ||
                        (this.selectedControl is RibbonTabMenuSection) ||
                        (this.selectedControl is RibbonTabToggleButton))
                    {
                        List<Type> l = new List<Type>();
                        l.Add(typeof(RibbonTabDropDown));
                        l.Add(typeof(RibbonTabComboBox));
                        l.Add(typeof(RibbonTabSplitButton));
                        l.Add(typeof(RibbonTabFlyoutAnchor));
                        l.Add(typeof(RibbonTabMRUSplitButton));
                        BstgControl p = BstgService.GetFirstIncludeParentType(this.selectedControl, l);
                        if (p != null)
                        {
                            // The five casts are checked in the same order as the type list. Each
                            // branch calls the same-named OpenMenuToSelectedControl on the
                            // matching type.
                            if (p is RibbonTabDropDown)
                            {
                                (p as RibbonTabDropDown).OpenMenuToSelectedControl();
                            }
                            else if (p is RibbonTabComboBox)
                            {
                                (p as RibbonTabComboBox).OpenMenuToSelectedControl();
                            }
                            else if (p is RibbonTabSplitButton)
                            {
                                (p as RibbonTabSplitButton).OpenMenuToSelectedControl();
                            }
                            else if (p is RibbonTabFlyoutAnchor)
                            {
                                (p as RibbonTabFlyoutAnchor).OpenMenuToSelectedControl();
                            }
                            else if (p is RibbonTabMRUSplitButton)
                            {
                                (p as RibbonTabMRUSplitButton).OpenMenuToSelectedControl();
                            }
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Both fields are set to null after disposal, so a second Dispose call skips them. Any
            // exception is swallowed so that base.Dispose still runs.
            try
            {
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
        /// The order matters: OfficeStyle and OfficeApplication are assigned through their setters,
        /// which repaint the view and its children. ParentRibbonTabView points to itself so that
        /// the root's own methods can use the same ParentRibbonTabView calls that child controls
        /// use.
        /// </summary>
        public RibbonTabView()
        {
            this.CustomContextMenu = null;
            this.DragDropLine = new RibbonTabDragDropLine(this);
            this.AllowedCloseMenuIfSelected = true;
            this.OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
            this.OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
            this.ParentRibbonTabView = this;
            this.IsDragAndDropAllowed = false;
            this.AutoScroll = true;
            this.TopControlsInterspace = 5;
            this.ControlFont = new System.Drawing.Font("Segoe UI, Tahoma", 8F);

            // The placeholder is added to the WinForms Controls collection but not to
            // LeftControls. BstgRecalcControls therefore places it separately, just past the last
            // visible left control.
            this.EmptyControl = new RibbonTabEmpty(this);
            this.Controls.Add(this.EmptyControl);

            // The rectangles must exist before BstgRecalcControls runs, because the layout reads
            // BottomRectangle for its top edge.
            ResizeBaseRectangles();
            this.BstgRecalcControls();
        }
        
        /// <summary>
        /// An empty override, so the base version of this method does not run for the view.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
        }

        /// <summary>
        /// Redraws the control when scrolling.
        /// Recommended to be used as default in all custom controls.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            // The whole surface is invalidated because every painted rectangle is derived from
            // DisplayRectangle, which moves with the scroll position when AutoScroll is on.
            this.Invalidate();
            base.OnScroll(se);
        }

        /// <summary>
        /// Redraws the control when using the MouseWheel.
        /// Recommended to be used as default in all custom controls.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            this.Invalidate();
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Area of the dark title band, recomputed from DisplayRectangle by ResizeBaseRectangles.
        /// </summary>
        private Rectangle topRectangle;
        internal Rectangle TopRectangle
        {
            get
            {
                return this.topRectangle;
            }
            set
            {
                this.topRectangle = value;
            }
        }

        /// <summary>
        /// Base height in pixels; every use goes through GetSizeFromDpiInt.
        /// </summary>
        internal const int TopRectangleHeight = 43;

        /// <summary>
        /// Gradient band directly below TopRectangle. BstgRecalcControls places the view's children
        /// in it.
        /// </summary>
        private Rectangle bottomRectangle;
        internal Rectangle BottomRectangle
        {
            get
            {
                return this.bottomRectangle;
            }
            set
            {
                this.bottomRectangle = value;
            }
        }

        internal const int BottomRectangleHeight = 92;

        /// <summary>
        /// Caption tab drawn at the lower edge of TopRectangle.
        /// </summary>
        private Rectangle tabRectangle;
        internal Rectangle TabRectangle
        {
            get
            {
                return this.tabRectangle;
            }
            set
            {
                this.tabRectangle = value;
            }
        }
        /// <summary>
        /// With GetSizeFromDpiInt returning its argument and DisplayRectangle.Y at 0, the tab spans
        /// rows 20 to 43 (43 - 24 + 1 = 20). Row 43 is the first row of BottomRectangle, so the tab
        /// overlaps that band by one row.
        /// </summary>
        internal const int TabRectangleHeight = 24;
        internal const int TabInterspace = 12;
        internal const int TabMinWidth = 50;
        internal const int CaptionInterspace = 10;

        /// <summary>
        /// Rebuilds all three rectangles from the current DisplayRectangle and caption. OnPaint
        /// calls it on every paint, so the rectangles follow resizing and scrolling.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            this.TopRectangle = new Rectangle(this.DisplayRectangle.X,
                this.DisplayRectangle.Y,
                this.DisplayRectangle.Width, GetSizeFromDpiInt(RibbonTabView.TopRectangleHeight));

            this.BottomRectangle = new Rectangle(this.DisplayRectangle.X,
                this.TopRectangle.Bottom,
                this.DisplayRectangle.Width, GetSizeFromDpiInt(RibbonTabView.BottomRectangleHeight));

            int iTradeWidth = 0;
            // With a caption, the tab width is the measured text width plus one, rounded by
            // Convert.ToInt32, plus twice the scaled CaptionInterspace. For example, text
            // measuring 40.3 gives 41 + 20 = 61 at unscaled size. Without a caption the width is a
            // scaled 35.
            if (this.Caption != null && this.Caption != string.Empty)
                using (Graphics g = this.CreateGraphics())
                    iTradeWidth = System.Convert.ToInt32(g.MeasureString(this.Caption, this.ControlFont).Width + 1) +
                        (GetSizeFromDpiInt(RibbonTabView.CaptionInterspace) * 2);
            else
                iTradeWidth = GetSizeFromDpiInt(35);
            // The tab starts TabInterspace to the right of the display area's left edge. Its top
            // is placed so that its bottom row falls one row below TopRectangle.
            this.TabRectangle = new Rectangle(this.DisplayRectangle.X + GetSizeFromDpiInt(RibbonTabView.TabInterspace),
                this.TopRectangle.Bottom - GetSizeFromDpiInt(RibbonTabView.TabRectangleHeight) + 1,
                iTradeWidth, GetSizeFromDpiInt(RibbonTabView.TabRectangleHeight));
        }

        /// <summary>
        /// Painting is layered back to front: a white base, the dark top band with its gradient
        /// lower half, the bottom gradient, two border lines, then the white tab with its outline
        /// and the caption. Each brush and pen is disposed right after use.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush b = new SolidBrush(System.Drawing.Color.White);
            e.Graphics.FillRectangle(b, this.DisplayRectangle);
            if (b != null)
            {
                b.Dispose();
            }

            // Rectangles are recomputed during painting, so the values that BstgRecalcControls
            // reads are those of the most recent paint.
            this.ResizeBaseRectangles();

            Color topColor = System.Drawing.Color.FromArgb(33, 55, 76);
            b = new SolidBrush(topColor);
            e.Graphics.FillRectangle(b, this.TopRectangle);
            if (b != null)
            {
                b.Dispose();
            }
            b = null;

            // Integer division: with a height of 43, hhBand is 21. The band then runs from Y + 21
            // with a height of 22, which ends exactly at the bottom of TopRectangle.
            int hhBand = System.Convert.ToInt32(this.TopRectangle.Height / 2);
            Rectangle bdBand = new Rectangle(this.TopRectangle.X,
                this.TopRectangle.Y + hhBand,
                this.TopRectangle.Width, hhBand + 1);
            // The brush rectangle starts one pixel higher and is two pixels taller than the filled
            // band. Because LinearGradientBrush repeats beyond its rectangle, this keeps the
            // filled rows inside a single gradient run.
            LinearGradientBrush gb = new LinearGradientBrush(new Rectangle(this.TopRectangle.X,
                this.TopRectangle.Y + hhBand - 1,
                this.TopRectangle.Width, hhBand + 2),
                topColor, System.Drawing.Color.FromArgb(53, 74, 94), LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(gb, bdBand);
            if (gb != null)
            {
                gb.Dispose();
            }
            gb = null;

            gb = new LinearGradientBrush(BottomRectangle, System.Drawing.Color.White, System.Drawing.Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(gb, BottomRectangle);
            if (gb != null)
            {
                gb.Dispose();
            }
            gb = null;

            Pen pn = new Pen(System.Drawing.Color.FromArgb(202, 210, 219));
            // A light line on BottomRectangle's first row. It is drawn before the tab, whose white
            // fill later covers this line where the two overlap.
            e.Graphics.DrawLine(pn, new Point(BottomRectangle.X, BottomRectangle.Y), new Point(BottomRectangle.X + BottomRectangle.Width, BottomRectangle.Y));
            if (pn != null)
            {
                pn.Dispose();
            }
            pn = null;

            pn = new Pen(System.Drawing.Color.FromArgb(137, 141, 146));
            // A darker line on the last row of the bottom band marks its lower edge.
            e.Graphics.DrawLine(pn, new Point(BottomRectangle.X, BottomRectangle.Bottom - 1), new Point(BottomRectangle.X + BottomRectangle.Width, BottomRectangle.Bottom - 1));
            if (pn != null)
            {
                pn.Dispose();
            }
            pn = null;

            SolidBrush solidBrush = new SolidBrush(System.Drawing.Color.White);
            // Filling the tab after the border line hides that line under the tab, which makes the
            // tab look joined to the bottom band.
            e.Graphics.FillRectangle(solidBrush, TabRectangle);
            if (solidBrush != null)
            {
                solidBrush.Dispose();
            }
            solidBrush = null;

            pn = new Pen(System.Drawing.Color.FromArgb(182, 186, 191));
            // Only the left, top and right edges are outlined. The open bottom edge is part of
            // what lets the tab blend into the band below.
            e.Graphics.DrawLine(pn, new Point(TabRectangle.X, TabRectangle.Bottom - 1), new Point(TabRectangle.X, TabRectangle.Y));
            e.Graphics.DrawLine(pn, new Point(TabRectangle.X, TabRectangle.Y), new Point(TabRectangle.X + TabRectangle.Width, TabRectangle.Y));
            e.Graphics.DrawLine(pn, new Point(TabRectangle.X + TabRectangle.Width, TabRectangle.Y), new Point(TabRectangle.X + TabRectangle.Width, TabRectangle.Bottom - 1));
            if (pn != null)
            {
                pn.Dispose();
            }
            pn = null;

            if (this.Caption != null && this.Caption != string.Empty)
            {
                // The text area is shifted down by a scaled 4 pixels and shortened by the same
                // amount, so centring happens in the lower part of the tab.
                Rectangle tabCaptionRectangle = new Rectangle(TabRectangle.X,
                    TabRectangle.Y + GetSizeFromDpiInt(4),
                    TabRectangle.Width,
                    TabRectangle.Height - GetSizeFromDpiInt(4));
                StringFormat sf = new System.Drawing.StringFormat();
                sf.LineAlignment = StringAlignment.Center;
                sf.Alignment = StringAlignment.Center;
                sf.FormatFlags = StringFormatFlags.NoWrap;
                SolidBrush br = new SolidBrush(System.Drawing.Color.FromArgb(35, 39, 44));

                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(this.Caption, this.ControlFont,
                    br, tabCaptionRectangle, sf);
                if (br != null)
                {
                    br.Dispose();
                }
                br = null;
                if (sf != null)
                {
                    sf.Dispose();
                }
                sf = null;
            }
            // Called last, so anything drawn by Paint handlers lands on top of the frame.
            base.OnPaint(e);
        }

        /// <summary>
        /// Lays the direct children left to right in the bottom band, one pixel in from the left
        /// and one row below the band's top line. Invisible children are skipped and take no space.
        /// For example, visible widths 120 and 80 with DisplayRectangle.X at 0 give X positions 1
        /// and 121, leaving left at 201.
        /// </summary>
        internal override void BstgRecalcControls()
        {
            int top = this.BottomRectangle.Y + 1;
            int left = this.DisplayRectangle.X + 1;
            foreach (BstgControl ctrl in this.LeftControls)
            {
                if (ctrl.Visible)
                {
                    ctrl.Location = new Point(left, top);
                    left += ctrl.Size.Width;
                }
            }
            // The placeholder goes a scaled CaptionInterspace past the last child (211 in the
            // example above) and 2 scaled pixels below the bottom band.
            if (this.EmptyControl != null)
                this.EmptyControl.Location = new Point(left + GetSizeFromDpiInt(RibbonTabView.CaptionInterspace), this.BottomRectangle.Bottom + GetSizeFromDpiInt(2));
        }


        protected override void OnClientSizeChanged(EventArgs e)
        {
            // Only a repaint is requested. OnPaint rebuilds the rectangles for the new size, but
            // children are not moved here.
            this.Invalidate();
            base.OnClientSizeChanged(e);
        }

        /// <summary>
        /// Clears the remembered control first, then the Checked flag of every direct child. Nested
        /// controls are not visited.
        /// </summary>
        internal void UncheckAll()
        {
            this.LastCheckedLeftControl = null;
            foreach (BstgControl ctrl in this.LeftControls)
            {
                ctrl.Checked = false;
            }
        }

        /// <summary>
        /// Tries each listed type name, prefixed with the namespace, as a data format and keeps the
        /// first payload that casts to BstgControl. It returns null when no listed format yields
        /// one, so dragged types missing from the list are never found here.
        /// </summary>
        internal BstgControl GetDraggedControlFromData(DragEventArgs drgevent)
        {
            string[] bstgControlNames = { "RibbonTabGroup", "RibbonTabButton", "RibbonTabCheckBox", "RibbonTabColor",
                "RibbonTabColorPicker", "RibbonTabComboBox", "RibbonTabDropDown", "RibbonTabFlyoutAnchor",
                "RibbonTabGallery", "RibbonTabGalleryButton", "RibbonTabInsertTable", "RibbonTabLabel",
                "RibbonTabMenuSection", "RibbonTabMRUSplitButton", "RibbonTabSpinner", "RibbonTabSplitButton", "RibbonTabTextBox",
                "RibbonTabToggleButton", "RibbonTabGroupSection", "RibbonTabStrip"};
            BstgControl draggedControl = null;
            foreach (string typeName in bstgControlNames)
            {
                draggedControl = drgevent.Data.GetData("ObroVik.Design.BstgDesigner." + typeName) as BstgControl;
                if (draggedControl != null)
                    break;
            }
            return draggedControl;
        }

        /// <summary>
        /// Layout is suspended only around the repaint requests, and hidden children are skipped.
        /// </summary>
        internal void RefreshLeftControls()
        {
            this.SuspendLayout();
            foreach (Control ctrl in this.LeftControls)
            {
                if (ctrl.Visible == true)
                {
                    ctrl.Invalidate();
                }
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// Returns Move only when every placement rule passes, and it can open or close menus and
        /// move the preview line as a side effect. Rules are checked in order, and the first
        /// failing rule returns None. The same OverControl variable may be redirected to an
        /// enclosing group section part way through, and later checks and the preview line then use
        /// that section.
        /// </summary>
        internal DragDropEffects DragOverMoveEffect(BstgControl OverControl, DragEventArgs drgevent)
        {
            // Data that BstgService.IsBstgDataType rejects is refused at once, without touching
            // menus or the preview line.
            if (BstgService.IsBstgDataType(drgevent.Data.GetFormats()))
            {
                BstgControl draggedControl = GetDraggedControlFromData(drgevent);
                if (draggedControl == null)
                {
                    return DragDropEffects.None;
                }

                // A control can only be moved within its own view. The third check refuses a drop
                // onto itself.
                if (draggedControl.ParentRibbonTabView != OverControl.ParentRibbonTabView)
                {
                    return DragDropEffects.None;
                }

                if (draggedControl == OverControl)
                {
                    return DragDropEffects.None;
                }

                // Controls that belong inside menu sections (menu sections, colours and gallery
                // buttons included) open a hovered menu-owning control so they can be dropped into
                // its menu. Clearing the flag keeps the loop below from closing menus during that
                // hover.
                bool closeMenusAllowed = true;
                if (draggedControl.DragAndDropParents.Contains(typeof(RibbonTabMenuSection)) ||
                    draggedControl is RibbonTabMenuSection || draggedControl is RibbonTabColor || draggedControl is RibbonTabGalleryButton)
                {
                    if (OverControl is RibbonTabComboBox || OverControl is RibbonTabDropDown || OverControl is RibbonTabFlyoutAnchor || OverControl is RibbonTabMRUSplitButton || OverControl is RibbonTabSplitButton)
                    {
                        if (OverControl is RibbonTabComboBox)
                        {
                            (OverControl as RibbonTabComboBox).OpenMenuOver();
                        }
                        else if (OverControl is RibbonTabDropDown)
                        {
                            (OverControl as RibbonTabDropDown).OpenMenuOver();
                        }
                        else if (OverControl is RibbonTabFlyoutAnchor)
                        {
                            (OverControl as RibbonTabFlyoutAnchor).OpenMenuOver();
                        }
                        else if (OverControl is RibbonTabMRUSplitButton)
                        {
                            (OverControl as RibbonTabMRUSplitButton).OpenMenuOver();
                        }
                        else if (OverControl is RibbonTabSplitButton)
                        {
                            (OverControl as RibbonTabSplitButton).OpenMenuOver();
                        }
                        closeMenusAllowed = false;
                    }
                }
                if (closeMenusAllowed == true)
                {
                    // Walks two levels: the view's children and their children. An open menu is
                    // closed only when the hovered control is not inside it, so the menu being
                    // hovered through stays open.
                    foreach (BstgControl ctrlGroup in this.ParentRibbonTabView.LeftControls)
                    {
                        foreach (BstgControl ctrl in ctrlGroup.LeftControls)
                        {
                            if (ctrl is RibbonTabComboBox && (ctrl as RibbonTabComboBox).IsMenuShown == true)
                            {
                                if (ctrl.ContainsControlInChilds(OverControl) == false)
                                {
                                    ctrl.CloseMenu();
                                }
                            }
                            else if (ctrl is RibbonTabDropDown && (ctrl as RibbonTabDropDown).IsMenuShown == true)
                            {
                                if (ctrl.ContainsControlInChilds(OverControl) == false)
                                {
                                    ctrl.CloseMenu();
                                }
                            }
                            else if (ctrl is RibbonTabFlyoutAnchor && (ctrl as RibbonTabFlyoutAnchor).IsMenuShown == true)
                            {
                                if (ctrl.ContainsControlInChilds(OverControl) == false)
                                {
                                    ctrl.CloseMenu();
                                }
                            }
                            else if (ctrl is RibbonTabMRUSplitButton && (ctrl as RibbonTabMRUSplitButton).IsMenuShown == true)
                            {
                                if (ctrl.ContainsControlInChilds(OverControl) == false)
                                {
                                    ctrl.CloseMenu();
                                }
                            }
                            else if (ctrl is RibbonTabSplitButton && (ctrl as RibbonTabSplitButton).IsMenuShown == true)
                            {
                                if (ctrl.ContainsControlInChilds(OverControl) == false)
                                {
                                    ctrl.CloseMenu();
                                }
                            }
                        }
                    }
                }
                // Refused when the dragged control already sits directly before the drop position,
                // since dropping there would leave the order unchanged.
                if (BstgService.IsIncludeParentType(OverControl, draggedControl.DragAndDropParents) &&
                    BstgService.GetPreviousControlIncludeParentType(OverControl, draggedControl.DragAndDropParents) == draggedControl)
                {
                    return DragDropEffects.None;
                }

                // While the pointer is over the view but outside the bottom band, the preview line
                // is hidden and the drop refused. The event's X and Y are screen coordinates,
                // hence the PointToClient call.
                if (OverControl is RibbonTabView)
                    if ((OverControl as RibbonTabView).BottomRectangle.Contains(OverControl.PointToClient(new Point(drgevent.X, drgevent.Y))) == false)
                    {
                        if (this.ParentRibbonTabView.EnableDragAndDropPreviewLine)
                            this.ParentRibbonTabView.DragDropLine.Close();
                        return DragDropEffects.None;
                    }

                if (draggedControl != null)
                {
                    // The forbidden-parent rule is checked in both directions: neither control may
                    // have one of the other's forbidden parent types among its parents.
                    if (BstgService.IsIncludeParentType(draggedControl, OverControl.DragAndDropForbiddenParents) || BstgService.IsIncludeParentType(OverControl, draggedControl.DragAndDropForbiddenParents))
                        return DragDropEffects.None;

                    if (draggedControl is RibbonTabFlyoutAnchor)
                    {
                        // A flyout anchor cannot be dropped onto a control that its own controls
                        // list holds under the same ID.
                        if ((draggedControl as RibbonTabFlyoutAnchor).ControlsList.GetControlByID(OverControl.ID) != null)
                            return DragDropEffects.None;
                    }
                    else if ((draggedControl is RibbonTabSplitButton) ||
                        (draggedControl is RibbonTabComboBox) ||
                        (draggedControl is RibbonTabDropDown) ||
                        (draggedControl is RibbonTabMRUSplitButton)
                        )
                    {
                        // Menu-owning controls may not be placed where GetFirstIncludeParentType
                        // finds a RibbonTabMenuItems for the hovered control, so these menus do
                        // not end up inside menu item lists.
                        List<Type> l = new List<Type>();
                        l.Add(typeof(RibbonTabMenuItems));
                        BstgControl p = BstgService.GetFirstIncludeParentType(OverControl, l);
                        if (p is RibbonTabMenuItems)
                        {
                            return DragDropEffects.None;
                        }
                    }

                    // A shuffle type means the drop reorders the dragged control beside the
                    // hovered one. Each dragged kind then has its own rule about where that may
                    // happen.
                    if (draggedControl.DragAndDropShuffles.Contains(OverControl.GetType()))
                    {
                        if (draggedControl is RibbonTabGalleryButton)
                        {
                            // A gallery button may only sit beside a control whose parent is a
                            // group, or beside another gallery button.
                            if (!(OverControl.Parent is RibbonTabGroup ||
                                OverControl is RibbonTabGalleryButton))
                            {
                                return DragDropEffects.None;
                            }
                        }
                        else if (draggedControl is RibbonTabInsertTable)
                        {
                            // An insert-table control may not be shuffled beside a control that
                            // sits directly in a group.
                            if (OverControl.Parent is RibbonTabGroup)
                            {
                                return DragDropEffects.None;
                            }
                        }
                        else if (draggedControl is RibbonTabStrip)
                        {
                            // A strip may only be shuffled beside a control whose parent is a
                            // group section.
                            if (!(OverControl.Parent is RibbonTabGroupSection))
                            {
                                return DragDropEffects.None;
                            }
                        }
                        else if (draggedControl is RibbonTabGroupSection)
                        {
                            if (!(OverControl.Parent is RibbonTabGroup))
                            {
                                List<Type> l = new List<Type>();
                                l.Add(typeof(RibbonTabGroupSection));
                                // A group section over a control deeper inside a section is
                                // redirected to that section, so the rules and the preview line
                                // below treat the hover as being over the section. Without such a
                                // section the drop is refused.
                                RibbonTabGroupSection p = BstgService.GetFirstIncludeParentType(OverControl, l) as RibbonTabGroupSection;
                                if (p != null)
                                {
                                    OverControl = p;
                                }
                                else
                                {
                                    return DragDropEffects.None;
                                }
                            }
                        }
                    }
                    else if (!draggedControl.DragAndDropParents.Contains(OverControl.GetType()) && !BstgService.IsIncludeParentType(OverControl, draggedControl.DragAndDropParents))
                    {
                        return DragDropEffects.None;
                    }
                }
                else
                {
                    return DragDropEffects.None;
                }

                if (OverControl is RibbonTabMenuSection || OverControl is RibbonTabGallery || OverControl is RibbonTabGalleryButton)
                {
                    List<Type> l = new List<Type>();
                    l.Add(typeof(RibbonTabMenuSection));
                    RibbonTabMenuSection p = BstgService.GetFirstIncludeParentType(OverControl, l) as RibbonTabMenuSection;
                    // A menu section that starts with a gallery accepts only gallery buttons
                    // dropped over its gallery or gallery buttons. A dragged menu section is also
                    // let through.
                    if (p != null && p.LeftControls.Count > 0 && p.LeftControls[0] is RibbonTabGallery)
                    {
                        if (!((OverControl is RibbonTabGalleryButton ||
                            OverControl is RibbonTabGallery) &&
                            draggedControl is RibbonTabGalleryButton))
                        {
                            if (!(draggedControl is RibbonTabMenuSection))
                            {
                                return DragDropEffects.None;
                            }
                        }
                    }
                }
                if (this.ParentRibbonTabView != null)
                {
                    if (this.ParentRibbonTabView.EnableDragAndDropPreviewLine)
                    {

                        // Three placements for the line. For a shuffle it is drawn at the hovered
                        // control inside that control's parent, unless a non-gallery-button is
                        // over a button inside a gallery, in which case the gallery is used inside
                        // its own parent.
                        if (draggedControl.DragAndDropShuffles.Contains(OverControl.GetType()))
                        {
                            if (!(draggedControl is RibbonTabGalleryButton) && OverControl is RibbonTabGalleryButton &&
                                OverControl.Parent is RibbonTabGallery)
                            {
                                this.ParentRibbonTabView.DragDropLine.ShowInPoint(OverControl.Parent as BstgControl, OverControl.Parent.Parent as BstgControl,
                                    new Point(drgevent.X, drgevent.Y));
                            }
                            else
                            {
                                this.ParentRibbonTabView.DragDropLine.ShowInPoint(OverControl, OverControl.Parent as BstgControl,
                                    new Point(drgevent.X, drgevent.Y));
                            }
                        }
                        else
                            if (draggedControl.DragAndDropParents.Contains(OverControl.GetType()))
                            {
                                // When the hovered control is itself an allowed parent, the line
                                // is drawn inside it.
                                this.ParentRibbonTabView.DragDropLine.ShowInPoint(OverControl, OverControl,
                                    new Point(drgevent.X, drgevent.Y));
                            }
                            else
                                if (BstgService.IsIncludeParentType(OverControl, draggedControl.DragAndDropParents))
                                {
                                    // When the allowed parent is further up, the line is drawn in
                                    // that parent next to the control that the service reports as
                                    // preceding the drop position.
                                    BstgControl parentControl = BstgService.GetFirstIncludeParentType(OverControl, draggedControl.DragAndDropParents);
                                    BstgControl prevControl = BstgService.GetPreviousControlIncludeParentType(OverControl, draggedControl.DragAndDropParents);
                                    this.ParentRibbonTabView.DragDropLine.ShowInPoint(prevControl, parentControl,
                                        new Point(drgevent.X, drgevent.Y));
                                }
                    }
                }
                return DragDropEffects.Move;
            }
            return DragDropEffects.None;
        }

        /// <summary>
        /// Trailing placeholder created by the constructor and positioned by BstgRecalcControls.
        /// </summary>
        private RibbonTabEmpty EmptyControl;

        /// <summary>
        /// Performs a move decided by DragOverMoveEffect along one of three paths. A newly added
        /// control is inserted into NewControl. A shuffle beside NewControl is made, only when
        /// newIndex is -555. Otherwise the control is re-parented into an allowed parent.
        /// BstgBeforeControlChangedPosition is raised only when newIndex is -555. Layout is resumed
        /// in finally, so every early return or swallowed exception still resumes it.
        /// </summary>
        internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl,Point NewPoint, int newIndex)
        {
            try
            {
                this.SuspendLayout();

                if (NewControl == null)
                    return;
                // The added path adds the control to both the logical LeftControls list and the
                // WinForms Controls collection. The follow-up work then depends on the kind of
                // container.
                if (this.ParentRibbonTabView != null && this.ParentRibbonTabView.AddedControls.Contains(ChangedControl))
                {
                    this.ParentRibbonTabView.AddedControls.Remove(ChangedControl);
                    NewControl.LeftControls.Add(ChangedControl);
                    NewControl.Controls.Add(ChangedControl);
                    NewControl.BstgRecalcControls();
                    NewControl.SetControlMinimumSize();
                    NewControl.Invalidate();
                    ChangedControl.SetControlMinimumSize();
                    ChangedControl.SetControlSize();
                    NewControl.BstgResetControlsWidth();

                    if (NewControl is RibbonTabMenuSection)
                    {
                        // Controls dropped into a menu section take the section's DisplayMode.
                        ChangedControl.DisplayMode = NewControl.DisplayMode;
                    }
                    else if (NewControl is RibbonTabGroup)
                    {
                        if (this.ParentRibbonTabView != null)
                        {
                            // A group's minimum size is recomputed before the view re-lays out its
                            // groups, because group widths decide their X positions.
                            NewControl.SetControlMinimumSize();
                            this.ParentRibbonTabView.BstgRecalcControls();
                        }
                    }
                    else if (NewControl is RibbonTabGroupSection)
                    {
                        // In a one-row section, new controls are hidden here; they are shown
                        // through the section's strips rather than directly.
                        if ((NewControl as RibbonTabGroupSection).SectionType == RibbonTabSectionType.OneRow)
                        {
                            ChangedControl.Visible = false;
                        }
                        else if (this.ParentRibbonTabView != null)
                        {
                            (NewControl as RibbonTabGroupSection).ResetStripControls();
                            (NewControl.Parent as BstgControl).SetControlMinimumSize();
                            (NewControl.Parent as BstgControl).BstgRecalcControls();
                            this.ParentRibbonTabView.BstgRecalcControls();
                        }
                    }
                    else if (NewControl is RibbonTabStrip)
                    {
                        (NewControl as RibbonTabStrip).StripControls.Add(ChangedControl);
                        if (NewControl.Parent != null)
                        {
                            if (NewControl.Parent is RibbonTabGroupSection)
                            {
                                (NewControl.Parent as RibbonTabGroupSection).ResetStripControls();
                            }
                            (NewControl.Parent as BstgControl).SetControlMinimumSize();
                            (NewControl.Parent as BstgControl).BstgRecalcControls();
                        }
                        // The strip's grandparent, normally the group, is resized and re-laid out,
                        // then the view.
                        if (this.ParentRibbonTabView != null && NewControl.Parent.Parent != null)
                        {
                            (NewControl.Parent.Parent as BstgControl).SetControlMinimumSize();
                            (NewControl.Parent.Parent as BstgControl).BstgRecalcControls();
                            this.ParentRibbonTabView.BstgRecalcControls();
                        }
                    }
                    this.SetSelectedItemPropertyByID(ChangedControl);
                }
                else
                {
                    // The shuffle path applies only when NewControl's type is a shuffle type for
                    // the moved control and newIndex is -555.
                    if (ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType()) && newIndex == -555)
                    {
                        // A group section that is not dropped directly into a group retries with
                        // the section found for NewControl as the target. The return keeps this
                        // call from running its own move afterwards.
                        if (ChangedControl is RibbonTabGroupSection && !(NewControl.Parent is RibbonTabGroup))
                        {
                            List<Type> l = new List<Type>();
                            l.Add(typeof(RibbonTabGroupSection));
                            RibbonTabGroupSection p = BstgService.GetFirstIncludeParentType(NewControl, l) as RibbonTabGroupSection;
                            if (p != null)
                            {
                                BstgChangeControlPos(ChangedControl, p, NewPoint, newIndex);
                                return;
                            }
                        }

                        // Within one parent the moved control lands in front of NewControl. For
                        // example, siblings [A,B,C,D] with A dropped on C: new index 2, old 0,
                        // adjusted to 1; removing A gives [B,C,D] and inserting at 1 gives
                        // [B,A,C,D]. Moving D onto B gives [A,D,B,C] with no adjustment.
                        if (ChangedControl.Parent == NewControl.Parent)
                        {
                            BstgControl bsc = NewControl.Parent as BstgControl;
                            int newIndexCont = 0;
                            int oldIndexCont = 0;
                            if (bsc != null)
                            {
                                newIndexCont = bsc.LeftControls.IndexOf(NewControl);
                                oldIndexCont = bsc.LeftControls.IndexOf(ChangedControl);
                            }
                            if (newIndexCont > oldIndexCont)
                            {
                                newIndexCont--;
                            }

                            if (newIndex == -555)
                            {
                                //Before event RibbonTabView.BstgBeforeControlChangedPosition
                                BstgControl cntrl = bsc;
                                // A menu-items container is reported to handlers as the menu that
                                // owns it, not as the container itself.
                                if (cntrl is RibbonTabMenuItems)
                                {
                                    cntrl = (cntrl as RibbonTabMenuItems).ParentMenu;
                                }
                                BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, cntrl, newIndexCont);
                                if (this.ParentRibbonTabView != null)
                                    this.ParentRibbonTabView.RaiseBstgBeforeControlChangedPosition(e);
                                if (e.Cancel)
                                    return;
                            }

                            if (bsc != null)
                            {
                                bsc.LeftControls.RemoveAt(oldIndexCont);
                                bsc.LeftControls.Insert(newIndexCont, ChangedControl);
                                bsc.BstgRecalcControls();
                                bsc.SetControlMinimumSize();
                                // Group sections and strips rebuild their strip membership after
                                // the reorder.
                                if (bsc is RibbonTabGroupSection)
                                {
                                    (bsc as RibbonTabGroupSection).ResetStripControls();
                                }
                                else if (bsc is RibbonTabStrip && bsc.Parent != null)
                                {
                                    (bsc.Parent as RibbonTabGroupSection).ResetStripControls();
                                }

                            }
                            // Reordering inside a group can change the group's width, so the view
                            // re-lays out its groups.
                            if (bsc is RibbonTabGroup)
                            {
                                this.ParentRibbonTabView.BstgRecalcControls();
                            }
                        }
                        else
                        {
                            // Between two parents, the insert index is NewControl's index in its
                            // own parent. It is taken before the removal, but the removal is from
                            // the other parent, so the index stays valid and the control lands in
                            // front of NewControl.
                            BstgControl bsc1 = NewControl.Parent as BstgControl;
                            BstgControl bsc2 = ChangedControl.Parent as BstgControl;

                            int newIndexCont = 0;
                            int oldIndexCont = 0;

                            if (bsc1 != null)
                            {
                                newIndexCont = bsc1.LeftControls.IndexOf(NewControl);
                            }
                            if (bsc2 != null)
                            {
                                oldIndexCont = bsc2.LeftControls.IndexOf(ChangedControl);
                            }

                            if (newIndex == -555)
                            {
                                //Before event RibbonTabView.BstgBeforeControlChangedPosition
                                BstgControl cntrl = bsc1;
                                if (cntrl is RibbonTabMenuItems)
                                {
                                    cntrl = (cntrl as RibbonTabMenuItems).ParentMenu;
                                }
                                BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, cntrl, newIndexCont);
                                if (this.ParentRibbonTabView != null)
                                    this.ParentRibbonTabView.RaiseBstgBeforeControlChangedPosition(e);
                                if (e.Cancel)
                                    return;
                            }

                            if (bsc2 != null)
                            {
                                // Inside a group section the control may also be listed in one of
                                // its strips' StripControls, so it is taken out of those as well.
                                bsc2.LeftControls.Remove(ChangedControl);
                                if (bsc2 is RibbonTabStrip)
                                {
                                    (bsc2 as RibbonTabStrip).StripControls.Remove(ChangedControl);
                                }
                                else if (bsc2 is RibbonTabGroupSection)
                                {
                                    foreach (BstgControl ctrl in bsc2.LeftControls)
                                    {
                                        if (ctrl is RibbonTabStrip)
                                        {
                                            if ((ctrl as RibbonTabStrip).StripControls.Contains(ChangedControl))
                                            {
                                                (ctrl as RibbonTabStrip).StripControls.Remove(ChangedControl);
                                            }
                                        }
                                    }
                                }
                            }
                            if (bsc1 != null)
                            {
                                // Setting the WinForms Parent moves the control into bsc1's
                                // Controls collection. LeftControls is updated separately on the
                                // next line.
                                ChangedControl.Parent = bsc1;
                                
                                bsc1.LeftControls.Insert(newIndexCont, ChangedControl);
                                if (bsc1 is RibbonTabStrip)
                                {
                                    (bsc1 as RibbonTabStrip).StripControls.Add(ChangedControl);
                                }
                                // Sizes are recomputed from the inside out: the moved control,
                                // then the parent's cleared group locations, minimum size and
                                // layout, then strips, then the enclosing group and finally the
                                // view.
                                ChangedControl.SetControlMinimumSize();
                                if (bsc1 is RibbonTabGroup)
                                {
                                    (bsc1 as RibbonTabGroup).SetControlsLocationsToNull();
                                }
                                bsc1.SetControlMinimumSize();
                                bsc1.BstgRecalcControls();
                                if (bsc1 is RibbonTabGroupSection)
                                {
                                    (bsc1 as RibbonTabGroupSection).ResetStripControls();
                                }
                                else if (bsc1 is RibbonTabStrip && bsc1.Parent != null)
                                {
                                    (bsc1.Parent as RibbonTabGroupSection).ResetStripControls();
                                    (bsc1.Parent as RibbonTabGroupSection).SetControlMinimumSize();
                                    (bsc1.Parent as RibbonTabGroupSection).BstgRecalcControls();
                                }

                                // A change inside a section or strip can change the width of the
                                // group that holds it, so that group and the view are re-laid out
                                // too.
                                if (bsc1 is RibbonTabGroupSection || bsc1 is RibbonTabStrip)
                                {
                                    List<Type> l = new List<Type>();
                                    l.Add(typeof(RibbonTabGroup));
                                    BstgControl p = BstgService.GetFirstIncludeParentType(bsc1, l);
                                    if (p != null)
                                    {
                                        (p as RibbonTabGroup).SetControlsLocationsToNull();
                                        p.SetControlMinimumSize();
                                        p.BstgRecalcControls();
                                        if (this.ParentRibbonTabView != null)
                                        {
                                            this.ParentRibbonTabView.BstgRecalcControls();
                                        }
                                    }
                                }
                            }
                            // The old parent goes through the same inside-out recalculation so it
                            // closes the gap the control left.
                            if (bsc2 != null)
                            {
                                if (bsc2 is RibbonTabGroup)
                                {
                                    (bsc2 as RibbonTabGroup).SetControlsLocationsToNull();
                                }
                                bsc2.SetControlMinimumSize();
                                bsc2.BstgRecalcControls();
                                if (bsc2 is RibbonTabGroupSection)
                                {
                                    (bsc2 as RibbonTabGroupSection).ResetStripControls();
                                }
                                else if (bsc2 is RibbonTabStrip && bsc2.Parent != null)
                                {
                                    (bsc2.Parent as RibbonTabGroupSection).ResetStripControls();
                                    (bsc2.Parent as RibbonTabGroupSection).SetControlMinimumSize();
                                    (bsc2.Parent as RibbonTabGroupSection).BstgRecalcControls();
                                }

                                if (bsc2 is RibbonTabGroupSection || bsc2 is RibbonTabStrip)
                                {
                                    List<Type> l = new List<Type>();
                                    l.Add(typeof(RibbonTabGroup));
                                    BstgControl p = BstgService.GetFirstIncludeParentType(bsc2, l);
                                    if (p != null)
                                    {
                                        (p as RibbonTabGroup).SetControlsLocationsToNull();
                                        p.SetControlMinimumSize();
                                        p.BstgRecalcControls();
                                        if (this.ParentRibbonTabView != null)
                                        {
                                            this.ParentRibbonTabView.BstgRecalcControls();
                                        }
                                    }
                                }
                            }

                            ChangedControl.SetControlSize();
                            if (bsc1 is RibbonTabGroup || bsc2 is RibbonTabGroup)
                            {
                                this.ParentRibbonTabView.BstgRecalcControls();
                            }

                            // A flyout anchor whose menu was open reopens it, which lets the menu
                            // follow the control's new position.
                            if (ChangedControl is RibbonTabFlyoutAnchor && (ChangedControl as RibbonTabFlyoutAnchor).IsMenuShown)
                            {
                                ChangedControl.ReOpenMenu();
                            }
                        }
                    }
                    else if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
                    {
                        // Any newIndex other than -555 is taken as a ready index into NewControl.
                        // With -555 the index is worked out from the drop point instead.
                        bool movedToNextLine_4 = newIndex == -555 ? false : true;
                        if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
                        {
                            BstgControl newParentControl = NewControl;
                            BstgControl oldParentControl = ChangedControl.Parent as BstgControl;

                            int index = 0;
                            if (movedToNextLine_4)
                            {
                                index = newIndex;
                            }
                            else
                            {
                                // NewPoint is converted into the new parent's client space. The
                                // loop below then finds either a plain index or a control to
                                // insert in front of, and the method to use depends on how the
                                // parent arranges its children.
                                Point point = newParentControl.PointToClient(NewPoint);
                                index = 0;

                                BstgControl controlToStay = null;

                                // colN counts controls in the current column of a group or
                                // section. colCount counts cells in the current grid row and runs
                                // from 1 up to the column count.
                                int colN = 0;
                                int colCount = 1;

                                bool controlBeforeChangedControl = false;

                                foreach (BstgControl ctrl in newParentControl.LeftControls)
                                {
                                    if (newParentControl is RibbonTabView)
                                    {
                                        // Horizontal parents get an index just past the last child
                                        // whose right edge lies left of the point. For example,
                                        // with right edges 100, 220 and 300 and point X 250, the
                                        // index becomes 2 and the loop stops at the third child.
                                        if (ctrl.Right < point.X)
                                        {
                                            index = newParentControl.LeftControls.IndexOf(ctrl) + 1;
                                        }
                                        if (point.X < ctrl.Right)
                                        {
                                            break;
                                        }
                                    }
                                    else if ((newParentControl is RibbonTabColorPicker) || (newParentControl is RibbonTabGallery))
                                    {
                                        int bordIndent = 0;
                                        int columns = CaptionInterspace;

                                        if (newParentControl is RibbonTabColorPicker)
                                        {
                                            bordIndent = GetSizeFromDpiInt((newParentControl as RibbonTabColorPicker).BordersIndent);
                                            // The column count is capped at the number of
                                            // children, so a grid with 2 items and 5 columns is
                                            // treated as one row of 2.
                                            columns = newParentControl.ControlsCount < (newParentControl as RibbonTabColorPicker).Columns ? newParentControl.ControlsCount : (newParentControl as RibbonTabColorPicker).Columns;
                                        }
                                        else if (newParentControl is RibbonTabGallery)
                                        {
                                            bordIndent = GetSizeFromDpiInt((newParentControl as RibbonTabGallery).BordersIndent);
                                            columns = newParentControl.ControlsCount < (newParentControl as RibbonTabGallery).Columns ? newParentControl.ControlsCount : (newParentControl as RibbonTabGallery).Columns;
                                        }

                                        // The first cell in the point's row whose left edge is at
                                        // or right of the point becomes the control to insert in
                                        // front of.
                                        if (ctrl.Left >= point.X && ctrl.Top - bordIndent <= point.Y && ctrl.Bottom >= point.Y)
                                        {
                                            controlToStay = ctrl;
                                            break;
                                        }
                                        else
                                        {
                                            // At the last cell of a row holding the point, the
                                            // drop goes before the first cell of the next row. If
                                            // that would place the control right after itself in
                                            // the same parent, nothing moves.
                                            if (colCount == columns && ctrl.Top - bordIndent <= point.Y && ctrl.Bottom >= point.Y)
                                            {
                                                int indx = newParentControl.LeftControls.IndexOf(ctrl) + 1;
                                                if (newParentControl == oldParentControl && indx - newParentControl.LeftControls.IndexOf(ChangedControl) == 1)
                                                {
                                                    return;
                                                }

                                                if (indx < newParentControl.LeftControls.Count)
                                                {
                                                    controlBeforeChangedControl = true;
                                                    controlToStay = newParentControl.LeftControls[indx];
                                                    break;
                                                }
                                            }
                                        }
                                        // With 3 columns, colCount runs 1, 2, 3, 1, 2, 3 so that
                                        // the row-end test above fires on every third cell.
                                        if (colCount >= columns)
                                            colCount = 1;
                                        else
                                            colCount++;
                                    }
                                    else if (newParentControl is RibbonTabGroup || newParentControl is RibbonTabGroupSection)
                                    {
                                        // In groups and sections the first child at or below the
                                        // point within the point's horizontal span becomes the
                                        // control to insert in front of.
                                        if (ctrl.Top >= point.Y && ctrl.Left <= point.X && ctrl.Right >= point.X)
                                        {
                                            controlToStay = ctrl;
                                            break;
                                        }
                                        else
                                        {
                                            colN++;
                                            bool resultColumnExceeded = false;
                                            if (newParentControl is RibbonTabGroup)
                                            {
                                                // The parent decides through ShouldMoveToNextColumn
                                                // whether the column ends after colN controls. colN
                                                // is then reset for the next column.
                                                resultColumnExceeded = (newParentControl as RibbonTabGroup).ShouldMoveToNextColumn(ctrl, colN);
                                            }
                                            else if (newParentControl is RibbonTabGroupSection)
                                            {
                                                resultColumnExceeded = (newParentControl as RibbonTabGroupSection).ShouldMoveToNextColumn(ctrl, colN);
                                            }
                                            if (resultColumnExceeded)
                                            {
                                                if (Control.MousePosition.X >= ctrl.Left && point.X <= ctrl.Right && point.Y > ctrl.Bottom)
                                                {
                                                    // A point below the last control of a column inserts
                                                    // before the first control of the next column,
                                                    // unless that would leave the control where it
                                                    // already is.
                                                    int indx = newParentControl.LeftControls.IndexOf(ctrl) + 1;
                                                    if (newParentControl == oldParentControl && indx - newParentControl.LeftControls.IndexOf(ChangedControl) == 1)
                                                    {
                                                        return;
                                                    }

                                                    if (indx < newParentControl.ControlsCount)
                                                    {
                                                        controlBeforeChangedControl = true;
                                                        controlToStay = newParentControl.LeftControls[indx];
                                                        break;
                                                    }
                                                }
                                                colN = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (ctrl.Bottom < point.Y)//Если точка находится ниже данного контрола, то индекс увеличивается
                                        {
                                            index = newParentControl.LeftControls.IndexOf(ctrl) + 1;
                                        }
                                        if (point.Y < ctrl.Bottom)//Если точка находится выше данного контрола, то индекс остается как есть
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (newParentControl is RibbonTabColorPicker || newParentControl is RibbonTabGallery || newParentControl is RibbonTabGroup || newParentControl is RibbonTabGroupSection)
                                {
                                    // When no control was hit, the drop appends after the last
                                    // child, at index Count, or goes to 0 in an empty parent.
                                    if (controlToStay == null)
                                    {
                                        if (newParentControl.ControlsCount > 0)
                                        {
                                            controlToStay = newParentControl.LeftControls[newParentControl.LeftControls.Count - 1];
                                            index = newParentControl.LeftControls.IndexOf(controlToStay) + 1;
                                        }
                                        else
                                        {
                                            index = 0;
                                        }
                                    }
                                    else
                                    {
                                        index = newParentControl.LeftControls.IndexOf(controlToStay);

                                        // A hit on the moved control itself means no move.
                                        if (index == newParentControl.LeftControls.IndexOf(ChangedControl))
                                        {
                                            return;
                                        }

                                        // A target found through the row-end or column-end rule
                                        // that lies past the control in the same parent is moved
                                        // back by one to account for the removal that comes first.
                                        if (newParentControl == oldParentControl && controlBeforeChangedControl == true && newParentControl.LeftControls.IndexOf(ChangedControl) < index)
                                        {
                                            index--;
                                        }
                                    }
                                }
                            }

                            if (newParentControl != null && oldParentControl != null && newParentControl == oldParentControl)
                            {
                                // Two cases in the same parent mean no move: the same index, or
                                // appending after the control when it is already last. For
                                // example, with 4 children, the control at 3 and index 4, nothing
                                // happens.
                                if (index == newParentControl.LeftControls.IndexOf(ChangedControl))
                                {
                                    return;
                                }
                                else if (index == newParentControl.LeftControls.Count && newParentControl.LeftControls.IndexOf(ChangedControl) == index - 1)
                                {
                                    return;
                                }
                            }

                            if (newParentControl != null && index > newParentControl.LeftControls.Count)
                            {
                                // An index supplied from outside is clamped to the list length so
                                // the insert cannot go past the end.
                                index = newParentControl.LeftControls.Count;
                            }

                            //Before event RibbonTabView.BstgBeforeControlChangedPosition
                            if (newIndex == -555)
                            {
                                // Handlers see a menu-items container as its owning menu, along
                                // with the final index.
                                BstgControl cntrl = newParentControl;
                                if (cntrl is RibbonTabMenuItems)
                                {
                                    cntrl = (cntrl as RibbonTabMenuItems).ParentMenu;
                                }
                                BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, cntrl, index);
                                if (this.ParentRibbonTabView != null)
                                    this.ParentRibbonTabView.RaiseBstgBeforeControlChangedPosition(e);
                                if (e.Cancel)
                                    return;
                            }

                            // The WinForms parent changes before the lists do. Strip membership is
                            // then cleared in the old parent, including strips inside a group
                            // section.
                            ChangedControl.Parent = newParentControl;
                            if (oldParentControl != null)
                            {
                                oldParentControl.LeftControls.Remove(ChangedControl);
                                if (oldParentControl is RibbonTabStrip)
                                {
                                    (oldParentControl as RibbonTabStrip).StripControls.Remove(ChangedControl);
                                }
                                else if (oldParentControl is RibbonTabGroupSection)
                                {
                                    foreach (BstgControl ctrl in oldParentControl.LeftControls)
                                    {
                                        if (ctrl is RibbonTabStrip)
                                        {
                                            if ((ctrl as RibbonTabStrip).StripControls.Contains(ChangedControl))
                                            {
                                                (ctrl as RibbonTabStrip).StripControls.Remove(ChangedControl);
                                            }
                                        }
                                    }
                                }
                            }
                            if (newParentControl != null)
                            {
                                newParentControl.LeftControls.Insert(index, ChangedControl);
                                if (newParentControl is RibbonTabStrip)
                                {
                                    (newParentControl as RibbonTabStrip).StripControls.Add(ChangedControl);
                                }
                                // The same inside-out recalculation as in the shuffle path,
                                // applied first to the new parent and then to the old one.
                                ChangedControl.SetControlMinimumSize();
                                if (newParentControl is RibbonTabGroup)
                                {
                                    (newParentControl as RibbonTabGroup).SetControlsLocationsToNull();
                                }
                                newParentControl.SetControlMinimumSize();
                                newParentControl.BstgRecalcControls();
                                if (newParentControl is RibbonTabGroupSection)
                                {
                                    (newParentControl as RibbonTabGroupSection).ResetStripControls();
                                }
                                else if (newParentControl is RibbonTabStrip && newParentControl.Parent != null)
                                {
                                    (newParentControl.Parent as RibbonTabGroupSection).ResetStripControls();
                                    (newParentControl.Parent as RibbonTabGroupSection).SetControlMinimumSize();
                                    (newParentControl.Parent as RibbonTabGroupSection).BstgRecalcControls();
                                }

                                if (newParentControl is RibbonTabGroupSection || newParentControl is RibbonTabStrip)
                                {
                                    List<Type> l = new List<Type>();
                                    l.Add(typeof(RibbonTabGroup));
                                    BstgControl p = BstgService.GetFirstIncludeParentType(newParentControl, l);
                                    if (p != null)
                                    {
                                        (p as RibbonTabGroup).SetControlsLocationsToNull();
                                        p.SetControlMinimumSize();
                                        p.BstgRecalcControls();
                                        if (this.ParentRibbonTabView != null)
                                        {
                                            this.ParentRibbonTabView.BstgRecalcControls();
                                        }
                                    }
                                }
                                // A menu section's own parent is re-laid out as well, because the
                                // section's size changed.
                                if (newParentControl is RibbonTabMenuSection)
                                {
                                    (newParentControl.Parent as BstgControl).BstgRecalcControls();
                                }
                            }
                            if (oldParentControl != null)
                            {
                                if (oldParentControl is RibbonTabGroup)
                                {
                                    (oldParentControl as RibbonTabGroup).SetControlsLocationsToNull();
                                }
                                oldParentControl.SetControlMinimumSize();
                                oldParentControl.BstgRecalcControls();
                                if (oldParentControl is RibbonTabGroupSection)
                                {
                                    (oldParentControl as RibbonTabGroupSection).ResetStripControls();
                                }
                                else if (oldParentControl is RibbonTabStrip && oldParentControl.Parent != null)
                                {
                                    (oldParentControl.Parent as RibbonTabGroupSection).ResetStripControls();
                                    (oldParentControl.Parent as RibbonTabGroupSection).SetControlMinimumSize();
                                    (oldParentControl.Parent as RibbonTabGroupSection).BstgRecalcControls();
                                }

                                if (oldParentControl is RibbonTabGroupSection || oldParentControl is RibbonTabStrip)
                                {
                                    List<Type> l = new List<Type>();
                                    l.Add(typeof(RibbonTabGroup));
                                    BstgControl p = BstgService.GetFirstIncludeParentType(oldParentControl, l);
                                    if (p != null)
                                    {
                                        (p as RibbonTabGroup).SetControlsLocationsToNull();
                                        p.SetControlMinimumSize();
                                        p.BstgRecalcControls();
                                        if (this.ParentRibbonTabView != null)
                                        {
                                            this.ParentRibbonTabView.BstgRecalcControls();
                                        }
                                    }
                                }
                                if (oldParentControl is RibbonTabMenuSection)
                                {
                                    (oldParentControl.Parent as BstgControl).BstgRecalcControls();
                                }
                            }

                            // The moved control is resized only after both parents have been
                            // recalculated.
                            ChangedControl.SetControlSize();
                            if (newParentControl is RibbonTabGroup || oldParentControl is RibbonTabGroup)
                            {
                                this.ParentRibbonTabView.BstgRecalcControls();
                            }
                            if (ChangedControl is RibbonTabFlyoutAnchor && (ChangedControl as RibbonTabFlyoutAnchor).IsMenuShown)
                            {
                                ChangedControl.ReOpenMenu();
                            }
                        }
                        else if (!movedToNextLine_4)
                        {
                            // NewControl lies inside an allowed parent, and the control is
                            // inserted at the index of the control that the service reports as
                            // preceding the drop position.
                            BstgControl newParentControl = BstgService.GetFirstIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
                            BstgControl oldParentControl = ChangedControl.Parent as BstgControl;

                            BstgControl prevControl = BstgService.GetPreviousControlIncludeParentType(NewControl, ChangedControl.DragAndDropParents);

                            int newIndexCont = 0;
                            int oldIndexCont = 0;
                            if (newParentControl != null)
                            {
                                newIndexCont = newParentControl.LeftControls.IndexOf(prevControl);
                            }
                            if (oldParentControl != null)
                            {
                                oldIndexCont = oldParentControl.LeftControls.IndexOf(ChangedControl);
                            }
                            // An index one past the old one in the same parent means the same
                            // position, so nothing is done.
                            if (newParentControl == oldParentControl && newIndexCont - oldIndexCont == 1)
                            {
                                return;
                            }
                            if (newParentControl != null && newParentControl == oldParentControl && newIndexCont > oldIndexCont)
                            {
                                newIndexCont--;
                            }

                            BstgControl cntrl = newParentControl;
                            if (cntrl is RibbonTabMenuItems)
                            {
                                cntrl = (cntrl as RibbonTabMenuItems).ParentMenu;
                            }
                            //Before event RibbonTabView.BstgBeforeControlChangedPosition
                            if (newIndex == -555)
                            {
                                BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, cntrl, newIndexCont);
                                if (this.ParentRibbonTabView != null)
                                    this.ParentRibbonTabView.RaiseBstgBeforeControlChangedPosition(e);
                                if (e.Cancel)
                                    return;
                            }

                            if (oldParentControl != null)
                            {
                                oldParentControl.LeftControls.Remove(ChangedControl);
                                if (oldParentControl is RibbonTabStrip)
                                {
                                    (oldParentControl as RibbonTabStrip).StripControls.Remove(ChangedControl);
                                }
                                else if (oldParentControl is RibbonTabGroupSection)
                                {
                                    foreach (BstgControl ctrl in oldParentControl.LeftControls)
                                    {
                                        if (ctrl is RibbonTabStrip)
                                        {
                                            if ((ctrl as RibbonTabStrip).StripControls.Contains(ChangedControl))
                                            {
                                                (ctrl as RibbonTabStrip).StripControls.Remove(ChangedControl);
                                            }
                                        }
                                    }
                                }
                            }
                            // The WinForms parent changes only when the preceding control lives
                            // under a different parent. In the same parent only the list order
                            // changes.
                            if (prevControl.Parent != ChangedControl.Parent)
                            {
                                ChangedControl.Parent = newParentControl;
                            }
                            if (newParentControl != null)
                            {
                                newParentControl.LeftControls.Insert(newIndexCont, ChangedControl);
                                if (newParentControl is RibbonTabStrip)
                                {
                                    (newParentControl as RibbonTabStrip).StripControls.Add(ChangedControl);
                                }
                                ChangedControl.SetControlMinimumSize();
                            }

                            // Unlike the other paths, the moved control is resized before its
                            // parents are recalculated.
                            ChangedControl.SetControlSize();
                            if (newParentControl != null)
                            {
                                if (newParentControl is RibbonTabGroup)
                                {
                                    (newParentControl as RibbonTabGroup).SetControlsLocationsToNull();
                                }
                                newParentControl.SetControlMinimumSize();
                                newParentControl.BstgRecalcControls();
                                if (newParentControl is RibbonTabGroupSection)
                                {
                                    (newParentControl as RibbonTabGroupSection).ResetStripControls();
                                }
                                else if (newParentControl is RibbonTabStrip && newParentControl.Parent != null)
                                {
                                    (newParentControl.Parent as RibbonTabGroupSection).ResetStripControls();
                                    (newParentControl.Parent as RibbonTabGroupSection).SetControlMinimumSize();
                                    (newParentControl.Parent as RibbonTabGroupSection).BstgRecalcControls();
                                }

                                if (newParentControl is RibbonTabGroupSection || newParentControl is RibbonTabStrip)
                                {
                                    List<Type> l = new List<Type>();
                                    l.Add(typeof(RibbonTabGroup));
                                    BstgControl p = BstgService.GetFirstIncludeParentType(newParentControl, l);
                                    if (p != null)
                                    {
                                        (p as RibbonTabGroup).SetControlsLocationsToNull();
                                        p.SetControlMinimumSize();
                                        p.BstgRecalcControls();
                                        if (this.ParentRibbonTabView != null)
                                        {
                                            this.ParentRibbonTabView.BstgRecalcControls();
                                        }
                                    }
                                }
                            }
                            // The old parent is recalculated last, after the new one, so the
                            // enclosing group and the view end with both sides updated.
                            if (oldParentControl != null)
                            {
                                if (oldParentControl is RibbonTabGroup)
                                {
                                    (oldParentControl as RibbonTabGroup).SetControlsLocationsToNull();
                                }
                                oldParentControl.SetControlMinimumSize();
                                oldParentControl.BstgRecalcControls();
                                if (oldParentControl is RibbonTabGroupSection)
                                {
                                    (oldParentControl as RibbonTabGroupSection).ResetStripControls();
                                }
                                else if (oldParentControl is RibbonTabStrip && oldParentControl.Parent != null)
                                {
                                    (oldParentControl.Parent as RibbonTabGroupSection).ResetStripControls();
                                    (oldParentControl.Parent as RibbonTabGroupSection).SetControlMinimumSize();
                                    (oldParentControl.Parent as RibbonTabGroupSection).BstgRecalcControls();
                                }

                                if (oldParentControl is RibbonTabGroupSection || oldParentControl is RibbonTabStrip)
                                {
                                    List<Type> l = new List<Type>();
                                    l.Add(typeof(RibbonTabGroup));
                                    BstgControl p = BstgService.GetFirstIncludeParentType(oldParentControl, l);
                                    if (p != null)
                                    {
                                        (p as RibbonTabGroup).SetControlsLocationsToNull();
                                        p.SetControlMinimumSize();
                                        p.BstgRecalcControls();
                                        if (this.ParentRibbonTabView != null)
                                        {
                                            this.ParentRibbonTabView.BstgRecalcControls();
                                        }
                                    }
                                }
                            }
                            if (newParentControl is RibbonTabGroup || oldParentControl is RibbonTabGroup)
                            {
                                this.ParentRibbonTabView.BstgRecalcControls();
                            }

                            if (ChangedControl is RibbonTabFlyoutAnchor && (ChangedControl as RibbonTabFlyoutAnchor).IsMenuShown)
                            {
                                ChangedControl.ReOpenMenu();
                            }
                        }
                    }
                }
                // Reaching the end, an early return or a swallowed exception all leave through
                // finally.
                return;
            }
            catch{ return; }
            finally
            {
                // Pairs with the SuspendLayout at the start of the try block.
                this.ResumeLayout(); 
            }
        }
    }
}
