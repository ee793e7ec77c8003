/*
 * Hosts the designer surface. It is a scrollable control whose left panel stacks tabs and fast
 * command buttons, and whose right-panel rectangle drives the resizing of each checked tab's two
 * columns. The view sets ParentBstgView to itself, so its own methods reach the shared state
 * through that reference: theme colors, the drag preview line, the AddedControls list,
 * LeftPanelWidth and the Raise methods that notify subscribers. DragOverMoveEffect decides whether
 * a dragged element may go on a hovered control and shows the preview line, and
 * BstgChangeControlPos performs a move by rewiring parent links and LeftControls order and then
 * recalculating sizes. Size and content changes flow through RecalcLeftPanelWidth, which measures
 * and stacks the left controls, and then through ResizeBaseRectangles, whose right-panel
 * assignment re-lays out each checked tab.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Resources;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Security.Policy;
using System.Runtime.InteropServices;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// A View to display OfficeBars
    /// </summary>
    [ComVisible(false)][ToolboxItem(false)]
    public class BstgView : BstgControl
    {
        /// <summary>
        /// Created in the constructor with this view as its argument and disposed in Dispose, which
        /// also nulls the field so a second Dispose skips it.
        /// </summary>
        internal BstgCustomContextMenu CustomContextMenu;
        /// <summary>
        /// Membership in this list sends a control through the first branch of
        /// BstgChangeControlPos, which removes it from the list, so any later move of the same
        /// control takes the reorder branches instead; AddBstgTab registers each new tab here.
        /// </summary>
        internal List<BstgControl> AddedControls = new List<BstgControl>();
        internal int OccupiedID = int.MinValue;
        /// <summary>
        /// Cleared by UncheckAll together with the Checked flag of every left control.
        /// </summary>
        internal BstgControl LastCheckedLeftControl;
        /// <summary>
        /// Enable drag and drop in designer
        /// </summary>
        public bool EnableDragAndDrop;
        /// <summary>
        /// Enable customized context menu in designer
        /// </summary>
        public bool EnableCustomContextMenu;
        /// <summary>
        /// Preview line that DragOverMoveEffect shows while EnableDragAndDropPreviewLine is true;
        /// owned by this view and disposed in Dispose.
        /// </summary>
        internal BstgDragDropLine DragDropLine;
        /// <summary>
        /// Enable preview line while drag and drop in designer
        /// </summary>
        public bool EnableDragAndDropPreviewLine = true;
        /// <summary>
        /// Backing fields for OfficeStyle and OfficeApplication, which select every color the
        /// Get...FromCurrentOffice methods return.
        /// </summary>
        private BstgOfficeThemeStyleEnum officeStyle;
        private BstgOfficeApplicationStyleEnum officeApplication;
        /// <summary>
        /// Backing field for UpdateControlsSizes; only a false-to-true change in its setter does
        /// any work.
        /// </summary>
        private bool updateControlsSizes;
        /// <summary>
        /// Re-entrancy guard set around tab.ReSetPrimaryItemsMinimumSize in BstgChangeControlPos,
        /// so a nested move reached during that call skips the same reset.
        /// </summary>
        internal bool ResetActivated;
        /// <summary>
        /// Recomputed by ResizeBaseRectangles and again on every paint in RePaintLeftPanel, which
        /// nudges its top and height depending on whether the view itself is selected.
        /// </summary>
        private Rectangle leftPanelRectangle;
        private Rectangle rightPanelRectangle;
        /// <summary>
        /// Largest MinimumSize.Width among the visible left controls, as set by
        /// RecalcLeftPanelWidth; it is zero until that runs, so the constructor's first
        /// ResizeBaseRectangles produces an empty left panel.
        /// </summary>
        internal int LeftPanelWidth;
        /// <summary>
        /// Menu that is closed and cleared in the SelectedControl setter when a newly selected
        /// control allows closing it.
        /// </summary>
        internal BstgControl LatestOpenedMenu;
        private BstgControl selectedControl;
        /// <summary>
        /// Size last handled by OnSizeChanged, so size events that leave both width and height
        /// unchanged do no layout work.
        /// </summary>
        private int LatestWidth;
        private int LatestHeight;
        /// <summary>
        /// Set once OnVisibleChanged has checked a tab, which limits that automatic check to the
        /// first successful attempt.
        /// </summary>
        private bool firstCheck;
        /// <summary>
        /// Occurs before the selected element is changed in designer
        /// </summary>
        public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged;
        /// <summary>
        /// Occurs before controls will be added from toolbox
        /// </summary>
        public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded;
        /// <summary>
        /// For internal use only
        /// </summary>
        internal void RaiseBstgBeforeControlAdded(BstgControlAddedEventArgs e)
        {
            // Raises the event with this view as sender; with no subscribers nothing happens.
            if (BstgBeforeControlAdded != null)
                BstgBeforeControlAdded(this, e);
        }
        /// <summary>
        /// Occurs after controls are added from toolbox
        /// </summary>
        public event BstgAfterControlAdded_EventHandler BstgAfterControlAdded;
        /// <summary>
        /// For internal use only
        /// </summary>
        internal void RaiseBstgAfterControlAdded(BstgControlAddedEventArgs e)
        {
            // Same pattern: this view is the sender and the call is skipped when nothing is
            // subscribed.
            if (BstgAfterControlAdded != null)
                BstgAfterControlAdded(this, e);
        }
        /// <summary>
        /// Occurs when an element is removed from the designer
        /// </summary>
        public event BstgBeforeControlRemoved_EventHandler BstgBeforeControlRemoved;
        /// <summary>
        /// For internal use only
        /// </summary>
        internal void RaiseBstgBeforeControlRemoved(BstgBeforeControlRemovedEventArgs e)
        {
            // Notifies subscribers with this view as sender; a null delegate means no subscribers
            // and no call.
            if (BstgBeforeControlRemoved != null)
                BstgBeforeControlRemoved(this, e);
        }
        /// <summary>
        /// Occurs before the position of an element in the designer is changed
        /// </summary>
        public event BstgBeforeControlMoved_EventHandler BstgBeforeControlMoved;
        /// <summary>
        /// For internal use only
        /// </summary>
        internal void RaiseBstgBeforeControlMoved(BstgBeforeControlMovedEventArgs e)
        {
            // Invoked only when a handler is attached, passing this view and the given arguments.
            if (BstgBeforeControlMoved != null)
                BstgBeforeControlMoved(this, e);
        }
        /// <summary>
        /// Occurs before the position of an element in the designer is changed
        /// </summary>
        public event BstgBeforeControlChangedPosition_EventHandler BstgBeforeControlChangedPosition;
        /// <summary>
        /// For internal use only
        /// </summary>
        internal void RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionEventArgs e)
        {
            // BstgChangeControlPos calls this before every reorder or reparent and reads e.Cancel
            // afterwards, so a subscriber can veto the move.
            if (BstgBeforeControlChangedPosition != null)
                BstgBeforeControlChangedPosition(this, e);
        }
        /// <summary>
        /// Occurs when the user double-clicks any button
        /// </summary>
        public event BstgControlDoubleClicked_EventHandler BstgControlDoubleClicked;
        /// <summary>
        /// For internal use only
        /// </summary>
        internal void RaiseBstgControlDoubleClicked(BstgControlDoubleClickedEventArgs e)
        {
            // Forwards the arguments with this view as sender when at least one handler is
            // attached.
            if (BstgControlDoubleClicked != null)
                BstgControlDoubleClicked(this, e);
        }
        /// <summary>
        /// Occurs when a element is clicked with the right mouse button
        /// </summary>
        public event BstgControlRightMouseButtonUp_EventHandler BstgControlRightMouseButtonUp;
        /// <summary>
        /// For internal use only
        /// </summary>
        internal void RaiseBstgControlRightMouseButtonUp(BstgControlRightMouseButtonUpEventArgs e)
        {
            // Skipped when no handler is attached; otherwise this view is passed as sender.
            if (BstgControlRightMouseButtonUp != null)
                BstgControlRightMouseButtonUp(this, e);
        }
        /// <summary>
        /// Repaints every left control, hidden ones included, so that a theme change reaches the
        /// tabs and buttons as well as the view's own background.
        /// </summary>
        private void InvalidateLeftControls()
        {
            foreach (BstgControl bstgControlControl in this.LeftControls)
                bstgControlControl.Invalidate();
        }
        /// <summary>
        /// Sets the visual Office theme style that is applied to the Outlook bar in designer
        /// </summary>
        public BstgOfficeThemeStyleEnum OfficeStyle
        {
            get
            {
                return officeStyle;
            }
            set
            {
                // Assigning the current value returns early and avoids a full repaint of the view
                // and its left controls.
                if (officeStyle == value)
                    return;
                officeStyle = value;
                this.Invalidate();
                this.InvalidateLeftControls();
            }
        }
        /// <summary>
        /// Sets the application style with a specific color scheme to apply to the menu
        /// </summary>
        public BstgOfficeApplicationStyleEnum OfficeApplication
        {
            get
            {
                return officeApplication;
            }
            set
            {
                // Unchanged values return early; a new application style repaints the view and the
                // left controls, because the top strip and hover borders depend on it.
                if (officeApplication == value)
                    return;
                officeApplication = value;
                this.Invalidate();
                this.InvalidateLeftControls();
            }
        }
        internal bool UpdateControlsSizes
        {
            get
            {
                return updateControlsSizes;
            }
            set
            {
                // The setter returns when the value is unchanged or when the flag is already true,
                // so only a false-to-true transition does work; once the flag is true, every later
                // assignment is ignored.
                if ((value == updateControlsSizes) || (updateControlsSizes))
                    return;
                updateControlsSizes = value;
                // On that transition each BstgTab among the left controls recalculates its
                // columns.
                if (updateControlsSizes)
                {
                    foreach (BstgControl bstgControlControl in this.LeftControls)
                        if (bstgControlControl is BstgTab)
                            (bstgControlControl as BstgTab).ResizeColums();
                }
            }
        }
        /// <summary>
        /// Use the BeginUpdate method to temporarily stop repainting
        /// </summary>
        public void BeginUpdate()
        {
            this.UpdateControlsSizes = false;
        }
        /// <summary>
        /// Use the EndUpdate method to turn on repainting
        /// </summary>
        public void EndUpdate()
        {
            // The first call sets the flag to true, which makes each left BstgTab resize its
            // columns; repeated calls return early in the setter.
            this.UpdateControlsSizes = true;
        }

        internal Rectangle LeftPanelRectangle
        {
            get { return leftPanelRectangle; }
            set { leftPanelRectangle = value; }
        }

        /// <summary>
        /// Setting this rectangle also re-lays out each checked BstgTab among the view's child
        /// controls, so every caller of ResizeBaseRectangles triggers that work.
        /// </summary>
        internal Rectangle RightPanelRectangle
        {
            get { return rightPanelRectangle; }
            set
            {
                rightPanelRectangle = value;
                // Layout is suspended around the whole loop; the inner Suspend/Resume pair nests
                // inside it, and WinForms counts suspensions, so layout runs only at the outer
                // ResumeLayout.
                this.SuspendLayout();
                foreach (BstgControl bstgControlControl in this.Controls)
                    if ((bstgControlControl is BstgTab) && (bstgControlControl.Checked))
                    {
                        // The columns are resized, then each column resets its children's widths,
                        // then the columns are resized again so the final column widths reflect
                        // the reset children.
                        this.SuspendLayout();
                        (bstgControlControl as BstgTab).ResizeColums();
                        (bstgControlControl as BstgTab).FirstColumn.BstgResetControlsWidth();
                        (bstgControlControl as BstgTab).SecondColumn.BstgResetControlsWidth();
                        (bstgControlControl as BstgTab).ResizeColums();
                        this.ResumeLayout();
                    }
                this.ResumeLayout();
            }
        }
        /// <summary>
        /// Sets the currently selected element in designer
        /// </summary>
        public BstgControl SelectedControl
        {
            get
            {
                return selectedControl;
            }
            set
            {
                // Works only on a real change; assigning the current selection raises no event and
                // has no side effects.
                BstgControl lastValue = selectedControl;
                if (lastValue != value)
                {
                    // Subscribers can veto the change. They receive the new control and a part
                    // name, and if they set Cancel the old selection stays and none of the steps
                    // below run.
                    if (BstgBeforeSelectedChanged != null)
                    {
                        // The part name stays empty unless the control is one of the column or
                        // group sub-parts; for example, selecting a BstgSecondColumn passes
                        // "SecondColumn".
                        string controlPart = "";
                        if (value is BstgFirstColumn)
                        {
                            BstgTab bstgTabItem = (value as BstgFirstColumn).ParentBstgTab;
                            controlPart = "FirstColumn";
                        }
                        else if (value is BstgSecondColumn)
                        {
                            BstgTab bstgTabItem = (value as BstgSecondColumn).ParentBstgTab;
                            controlPart = "SecondColumn";
                        }
                        else if (value is BstgGroupTopItems)
                        {
                            BstgGroup bstgGroupItem = (value as BstgGroupTopItems).ParentBstgGroup;
                            controlPart = "TopItems";
                        }
                        else if (value is BstgGroupPrimaryItem)
                        {
                            BstgGroup bstgGroupItem = (value as BstgGroupPrimaryItem).ParentBstgGroup;
                            controlPart = "PrimaryItem";
                        }
                        else if (value is BstgGroupBottomItems)
                        {
                            BstgGroup bstgGroupItem = (value as BstgGroupBottomItems).ParentBstgGroup;
                            controlPart = "BottomItems";
                        }
                        BstgBeforeSelectedChangedEventArgs e = new BstgBeforeSelectedChangedEventArgs(value, controlPart);
                        BstgBeforeSelectedChanged(this, e);
                        if (e.Cancel)
                            return;
                    }
                    // From here on value is dereferenced, so a non-null control is required once
                    // the change is accepted.
                    selectedControl = value;
                    // The previous selection repaints so it loses its selected look.
                    if (lastValue != null)
                        lastValue.Invalidate();
                    // Checkable controls become Checked when selected. Check boxes and toggle
                    // buttons are only repainted, so selecting them in the designer leaves their
                    // checked value unchanged.
                    if (selectedControl.CheckedStateAllowed)
                    {
                        if ((!(selectedControl is BstgCheckBox)) && (!(selectedControl is BstgMenuCheckBox)) && (!(selectedControl is BstgMenuToggleButton)))
                            selectedControl.Checked = true;
                        else
                            selectedControl.Invalidate();
                        // When moving from one checked tab to another tab (same runtime type), the
                        // old tab is unchecked so it does not stay checked alongside the new one.
                        if ((selectedControl is BstgTab) && (lastValue != null) && (lastValue.GetType() == selectedControl.GetType()) && (lastValue.Checked))
                        {
                            lastValue.Checked = false;
                        }
                    }
                    else
                        selectedControl.Invalidate();
                    // An open menu closes when the new selection allows it; LatestOpenedMenu is
                    // cleared so that menu is not closed again on the next selection.
                    if ((this.LatestOpenedMenu != null) && (selectedControl.AllowedCloseMenuIfSelected))
                    {
                        this.LatestOpenedMenu.CloseMenu();
                        this.LatestOpenedMenu = null;
                    }
                    // Menu elements open the BstgPrimaryMenu that
                    // BstgService.GetFirstIncludeParentType finds for them, and that menu opens
                    // down to the selected element.
                    if ((selectedControl is BstgSubMenu) || (selectedControl is BstgMenuButton) || (selectedControl is BstgMenuGroup) || (selectedControl is BstgMenuCheckBox) || (selectedControl is BstgMenuToggleButton))
                    {
                        List<Type> param = new List<Type>();
                        param.Add(typeof(BstgPrimaryMenu));
                        BstgControl found = BstgService.GetFirstIncludeParentType(selectedControl, param);
                        if (found != null)
                        {
                            (found as BstgPrimaryMenu).OpenMenuToSelectedControl();
                        }
                    }
                    else if (selectedControl is BstgItem)
                    {
                        // A BstgItem inside a combo box or drop-down opens that list, but only
                        // when it is not already shown, so reselecting an item does not reopen it.
                        List<Type> param = new List<Type>();
                        param.Add(typeof(BstgComboBox));
                        param.Add(typeof(BstgDropDown));
                        BstgControl found = BstgService.GetFirstIncludeParentType(selectedControl, param);
                        if (found != null)
                        {
                            if ((found is BstgDropDown) && (!(found as BstgDropDown).ControlsList.IsMenuShown))
                            {
                                (found as BstgDropDown).OpenMenu();
                            }
                            if ((found is BstgComboBox) && (!(found as BstgComboBox).ControlsList.IsMenuShown))
                            {
                                (found as BstgComboBox).OpenMenu();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the two helpers this view created. Exceptions from them are swallowed so
            // base.Dispose still runs, and nulling the fields makes a repeated call skip them.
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
            catch
            {
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Initializes a new instance of the BstgView class
        /// </summary>
        public BstgView()
        {
            // Both helpers receive this view; Dispose releases them.
            this.CustomContextMenu = new BstgCustomContextMenu(this);
            this.DragDropLine = new BstgDragDropLine(this);
            
            // Default theme is Blue with the Word application colors; the setters repaint only
            // when the value differs from the current one.
            this.OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
            this.OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
            // The view is its own ParentBstgView, so code that reaches the view through
            // ParentBstgView, such as AddBstgTab and the drag methods, works here as it does on
            // any child.
            this.ParentBstgView = this;
            this.IsDragAndDropAllowed = false;
            this.ParentBstgView = this;
            // Scrolling is enabled; OnScroll and OnMouseWheel repaint because the panel painting
            // is based on DisplayRectangle.
            this.AutoScroll = true;
            // Gap that RecalcLeftPanelWidth leaves above the first left control, 5 pixels here.
            this.TopControlsInterspace = 5;
            // LeftPanelWidth is still 0 at this point, so this yields a zero-width left panel and
            // a right panel covering the rest of the display area.
            ResizeBaseRectangles();
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        public bool EnableDPIScaling = true;

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
        }

        /// <summary>
        /// Builds both panels from DisplayRectangle. Example: DisplayRectangle (0,0,500,300) with
        /// LeftPanelWidth 180 gives a left panel of (1,2,180,296) and a right panel of
        /// (180,2,318,296), since 500-180-2 is 318. The right-panel assignment also re-lays out the
        /// checked tabs through its setter.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            this.LeftPanelRectangle = new Rectangle(this.DisplayRectangle.Left + 1, this.DisplayRectangle.Top + 2, this.LeftPanelWidth, this.DisplayRectangle.Height - 4);
            this.RightPanelRectangle = new Rectangle(this.DisplayRectangle.Left + this.LeftPanelRectangle.Width, this.LeftPanelRectangle.Top, this.DisplayRectangle.Width - this.LeftPanelWidth - 2, this.LeftPanelRectangle.Height);
            this.Invalidate();
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            // Under AutoScroll, DisplayRectangle moves with the scroll offset and RePaintLeftPanel
            // paints from it, so the whole view is invalidated before the base scroll handling.
            this.Invalidate();
            base.OnScroll(se);
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Wheel scrolling shifts DisplayRectangle too, so the view repaints here for the same
            // reason as OnScroll.
            this.Invalidate();
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Left panel fill color. Black and Silver each have their own value; Blue and any other
        /// style fall through to the last one.
        /// </summary>
        internal Color GetMainColorFromCurrentOfficeStyle()
        {
            if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                return Color.FromArgb(107, 107, 107);
            else if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Silver)
                return Color.FromArgb(247, 248, 250);
            else
                return Color.FromArgb(226, 236, 248);
        }

        /// <summary>
        /// Border color for the line at the left panel's right edge, chosen in the same way: Black,
        /// Silver, and then every other style.
        /// </summary>
        internal Color GetBorderColorFromCurrentOfficeStyle()
        {
            if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                return Color.FromArgb(80, 80, 80);
            else if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Silver)
                return Color.FromArgb(217, 218, 219);
            else
                return Color.FromArgb(187, 205, 233);
        }

        /// <summary>
        /// Text is white only for the Black style and black for every other style.
        /// </summary>
        internal Color GetFontColorFromCurrentOfficeStyle()
        {
            if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                return Color.White;
            else
                return Color.Black;
        }

        /// <summary>
        /// Alpha for hover highlights: 70 for Black, and 20 for Silver and every other style.
        /// </summary>
        internal int GetApacityValueForMouseOver()
        {
            if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                return 70;
            else if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Silver)
                return 20;
            else
                return 20;
        }

        /// <summary>
        /// Starting color of the top gradient strip drawn in RePaintLeftPanel. Each listed
        /// application has its own color, and any unlisted value gets the Word color.
        /// </summary>
        internal Color GetFirstTopBorderColorFromCurrentOfficeApp()
        {
            if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Word)
                return Color.FromArgb(58, 117, 218);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                return Color.FromArgb(255, 213, 23);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                return Color.FromArgb(67, 163, 73);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                return Color.FromArgb(240, 115, 26);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                return Color.FromArgb(219, 43, 119);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                return Color.FromArgb(30, 148, 148);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                return Color.FromArgb(146, 58, 207);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                return Color.FromArgb(186, 56, 182);
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                return Color.FromArgb(122, 172, 52);
            else
                return Color.FromArgb(58, 117, 218);
        }

        /// <summary>
        /// Fixed end color of that gradient, independent of both style and application.
        /// </summary>
        internal Color GetSecondTopBorderColorFromCurrentOfficeApp()
        {
            return Color.FromArgb(254, 253, 249);
        }

        /// <summary>
        /// Hover border color chosen first by application and then by style. Each listed
        /// application has one color for Black and one for every other style, and an unlisted
        /// application gets the non-Black Word color.
        /// </summary>
        internal Color GetMouseOverBorederColorFromCurrentOfficeStyle()
        {
            if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Word)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(73, 145, 245);
                else
                    return Color.FromArgb(82, 125, 224);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
            {
                if(this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(218, 180, 45);
                else
                    return Color.FromArgb(246, 159, 21);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(51, 166, 49);
                else
                    return Color.FromArgb(50, 173, 21);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(217, 91, 46);
                else
                    return Color.FromArgb(245, 114, 49);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(204, 67, 99);
                else
                    return Color.FromArgb(222, 64, 119);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(48, 166, 148);
                else
                    return Color.FromArgb(50, 201, 184);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(187, 90, 255);
                else
                    return Color.FromArgb(162, 81, 221);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(204, 69, 193);
                else
                    return Color.FromArgb(197, 70, 194);
            }
            else if (this.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
            {
                if (this.OfficeStyle == BstgOfficeThemeStyleEnum.Black)
                    return Color.FromArgb(121, 173, 47);
                else
                    return Color.FromArgb(115, 177, 29);
            }
            else
                return Color.FromArgb(82, 125, 224);
        }

        private void RePaintLeftPanel(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            SolidBrush whitebrush;
            LinearGradientBrush gradientBrush;
            Pen pen;
            Rectangle rec = this.DisplayRectangle;

            // When the view itself is selected, the panel starts at Top+1 with height minus 2
            // instead of Top+2 with height minus 3, and the top strip below is not drawn.
            if (this.SelectedControl != this)
                this.LeftPanelRectangle = new Rectangle(this.DisplayRectangle.Left + 1, this.DisplayRectangle.Top + 2, this.LeftPanelWidth, this.DisplayRectangle.Height - 3);
            else
                this.LeftPanelRectangle = new Rectangle(this.DisplayRectangle.Left + 1, this.DisplayRectangle.Top + 1, this.LeftPanelWidth, this.DisplayRectangle.Height - 2);

            // The whole display area is first filled white; the panel fill then covers the left
            // part unless LeftPanelWidth is 0.
            whitebrush = new SolidBrush(Color.White);
            g.FillRectangle(whitebrush, this.DisplayRectangle);

            if (LeftPanelRectangle.Width != 0)
            {
                whitebrush = new SolidBrush(this.GetMainColorFromCurrentOfficeStyle());
                g.FillRectangle(whitebrush, this.LeftPanelRectangle);
            }

            // A 10 px strip at the panel's right edge fades horizontally from fully transparent
            // white to black at alpha 15, giving a soft shadow against the right panel.
            Rectangle shadowgRect = new Rectangle(LeftPanelRectangle.Right - 10, LeftPanelRectangle.Top, 10, LeftPanelRectangle.Height);
            gradientBrush = new LinearGradientBrush(shadowgRect, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(15, 0, 0, 0), LinearGradientMode.Horizontal);
            g.FillRectangle(gradientBrush, shadowgRect);

            // A 1 px line in the style's border color runs down the panel's right edge, from y 0
            // to the bottom of the display area.
            pen = new Pen(this.GetBorderColorFromCurrentOfficeStyle(), 1);
            g.DrawLine(pen, LeftPanelRectangle.Right - 1, 0, LeftPanelRectangle.Right - 1, rec.Bottom);

            // Unless the view itself is selected, a 3 px line along the top edge is drawn with a
            // horizontal gradient from the application color to the fixed light color.
            if(this.SelectedControl != this)
            {
                gradientBrush = new LinearGradientBrush(rec, this.GetFirstTopBorderColorFromCurrentOfficeApp(), this.GetSecondTopBorderColorFromCurrentOfficeApp(), LinearGradientMode.Horizontal);
                pen = new Pen(gradientBrush, 3);
                g.DrawLine(pen, 1, this.DisplayRectangle.Top, rec.Right, this.DisplayRectangle.Top);
            }

            gradientBrush.Dispose();
            pen.Dispose();
            whitebrush.Dispose();
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The background is painted before base.OnPaint, so anything the base paint handling
            // draws lands on top of it.
            this.RePaintLeftPanel(e);
            base.OnPaint(e);
        }
        
        internal void RecalcLeftPanelWidth()
        {
            bool repaintPanel = false;
            bool updateControls = false;
            // A single left control forces a repaint even when the width stays the same.
            if (this.LeftControls.Count == 1)
                repaintPanel = true;
            int maxLeftPanelWidth = 0;
            // Minimum sizes are refreshed for all left controls before their sizes, and both
            // happen before the width is measured, so the measurement sees current values.
            foreach (BstgControl bstgControlControl in this.LeftControls)
                bstgControlControl.SetControlMinimumSize();
            foreach (BstgControl bstgControlControl in this.LeftControls)
                bstgControlControl.SetControlSize();

            // The panel width is the largest MinimumSize.Width among the visible left controls.
            // For example, visible minimums of 120, 180 and 150 give 180, and with nothing visible
            // the width is 0.
            foreach (Control controlControl in this.LeftControls)
            {
                if (controlControl.Visible)
                {
                    if (controlControl.MinimumSize.Width > maxLeftPanelWidth)
                        maxLeftPanelWidth = controlControl.MinimumSize.Width;
                }
            }

            if (this.LeftPanelWidth != maxLeftPanelWidth)
            {
                this.LeftPanelWidth = maxLeftPanelWidth;
                repaintPanel = true;
            }

            this.SuspendLayout();
            // Visible controls are stacked downward from TopControlsInterspace below the display
            // top. Each is set to the panel width and placed at x DisplayRectangle.X+1.
            int lastYpos = this.DisplayRectangle.Y + TopControlsInterspace;
            foreach (BstgControl bstgControlControl in this.LeftControls)
            {
                if (bstgControlControl.Visible)
                {
                    int startPointY = bstgControlControl.Top;
                    if (bstgControlControl.Width != this.LeftPanelWidth)
                    {
                        bstgControlControl.Width = this.LeftPanelWidth;
                    }
                    int fn = this.LeftControls.IndexOf(bstgControlControl);
                    // A normal control starts 1 px below the previous Bottom, while a
                    // BstgFastCommandButton gets 1 extra px above and 2 below. With an interspace
                    // of 5, a 30 px tab lands at 5 and the next slot is 36; a 20 px fast button
                    // there lands at 37 and the following slot is 59.
                    if (bstgControlControl is BstgFastCommandButton)
                        lastYpos += 1;
                    bstgControlControl.Top = lastYpos;
                    if (bstgControlControl is BstgFastCommandButton)
                        lastYpos = bstgControlControl.Bottom + 2;
                    else
                        lastYpos = bstgControlControl.Bottom + 1;
                    // Any control whose top moved is remembered, so the left controls are
                    // repainted after layout resumes.
                    if (startPointY != bstgControlControl.Top)
                        updateControls = true;
                    bstgControlControl.Left = this.DisplayRectangle.X + 1;
                }
            }
            this.ResumeLayout();
            // A width change or a single control invalidates the panel area and repaints the
            // controls; a position change alone repaints only the controls.
            if (repaintPanel)
            {
                this.Invalidate(this.LeftPanelRectangle);
                this.RefreshLeftControls();
            }
            if ((updateControls) && (!repaintPanel))
                this.RefreshLeftControls();
            // The panel rectangles are rebuilt from the new width, which also re-lays out the
            // checked tabs through the RightPanelRectangle setter.
            this.ResizeBaseRectangles();
        }
        
        internal void UncheckAll()
        {
            // The remembered checked control is forgotten along with every left control's Checked
            // flag.
            LastCheckedLeftControl = null;
            foreach (BstgControl bstgControlControl in LeftControls)
                bstgControlControl.Checked = false;
        }

        internal void RefreshLeftControls()
        {
            this.SuspendLayout();
            // Only visible left controls are invalidated; hidden ones are skipped.
            foreach (System.Windows.Forms.Control c in this.LeftControls)
            {
                if (c.Visible)
                    c.Invalidate();
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Layout runs only when width or height differs from the last handled size and the
            // width is non-zero. A zero-width resize leaves LatestWidth and LatestHeight
            // untouched, so the next non-zero size is always handled.
            if ((this.LatestWidth != this.Width) || (this.LatestHeight != this.Height))
            {
                if(this.Width != 0)
                {
                    this.RecalcLeftPanelWidth();
                    this.LatestWidth = this.Width;
                    this.LatestHeight = this.Height;
                    // After the left panel is recalculated, each checked tab's first column
                    // adjusts its children's heights to the new size.
                    foreach (BstgControl bstgControlControl in this.LeftControls)
                        if ((bstgControlControl is BstgTab) && (bstgControlControl.Checked))
                            (bstgControlControl as BstgTab).FirstColumn.ResizeHeightChildControls();
                }
            }
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// For internal use only
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The first time the view becomes visible with left controls, the first BstgTab in
            // LeftControls is checked. firstCheck is set only when a tab is found, so a view whose
            // left controls are all fast buttons tries again on later visibility changes.
            if ((this.Visible) && (!this.firstCheck) && (this.LeftControls.Count > 0))
            {
                foreach (BstgControl bstgControlControl in this.LeftControls)
                    if (bstgControlControl is BstgTab)
                    {
                        bstgControlControl.Checked = true;
                        this.firstCheck = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds a new navigatoin tab alement to designer
        /// </summary>
        public BstgControl AddBstgTab(string NewCaption)
        {
            // The tab is added as a child control and to LeftControls, which drives stacking and
            // painting order. It also goes into AddedControls, so BstgChangeControlPos handles its
            // first move through the placement branch.
            BstgTab tab = new BstgTab(this.ParentBstgView);
            this.Controls.Add(tab);
            this.LeftControls.Add(tab);
            this.ParentBstgView.AddedControls.Add(tab);
            tab.Caption = NewCaption;
            this.ParentBstgView.ResizeBaseRectangles();
            this.Invalidate();
            return tab;
        }

        /// <summary>
        /// Adds a new navigatoin fast access button element to designer
        /// </summary>
        public BstgControl AddBstgFastCommandButton(string NewCaption)
        {
            // Unlike AddBstgTab, the fast command button is not registered in AddedControls, so
            // BstgChangeControlPos never takes the placement branch for it.
            BstgFastCommandButton tab = new BstgFastCommandButton(this.ParentBstgView);
            this.Controls.Add(tab);
            this.LeftControls.Add(tab);
            tab.Caption = NewCaption;
            this.ParentBstgView.ResizeBaseRectangles();
            this.Invalidate();
            return tab;
        }

        internal BstgControl GetDraggedControlFromData(DragEventArgs drgevent)
        {
            // The formats probed are full type names built from these names, tried in this order;
            // the first format whose data is a BstgControl wins.
            string[] datams = { "BstgCheckBox", "BstgComboBox", "BstgDropDown", "BstgEditBox", "BstgFastCommandButton", "BstgGroup", "BstgGroupBox", "BstgGroupButton", "BstgHyperlink", "BstgImageControl", "BstgLabelControl", "BstgLayoutContainer", "BstgPrimaryMenu", "BstgRadioGroup", "BstgRadioGroupItem", "BstgRegularButton", "BstgTab", "BstgTaskFormGroup", "BstgTaskFormGroupCategory", "BstgTaskFormGroupTask", "BstgTaskGroup", "BstgTaskGroupCategory", "BstgTaskGroupTask", "BstgMenuGroup", "BstgMenuButton", "BstgMenuCheckBox", "BstgMenuToggleButton", "BstgSubMenu", "BstgItem" };
            BstgControl draggetControl = null;
            foreach (string datamString in datams)
            {
                // GetData yields null for a format the data does not carry, and the as-cast turns
                // other objects into null, so both cases move on to the next name; when no name
                // matches, null is returned.
                draggetControl = drgevent.Data.GetData("ObroVik.Design.BstgDesigner." + datamString) as BstgControl;
                if (draggetControl != null)
                    break;
            }
            return draggetControl;
        }

        /// <summary>
        /// Returns Move when the element carried in drgevent may be dropped on OverControl and None
        /// otherwise, and shows the preview line for accepted positions. Apart from tabs and fast
        /// buttons, acceptance needs one of three relations: OverControl's type is in
        /// DragAndDropShuffles, OverControl's type is in DragAndDropParents, or one of
        /// OverControl's ancestors has a parent type.
        /// </summary>
        internal DragDropEffects DragOverMoveEffect(BstgControl OverControl, DragEventArgs drgevent)
        {
            // Data without a format that BstgService.IsBstgDataType recognizes is rejected
            // outright.
            if (BstgService.IsBstgDataType(drgevent.Data.GetFormats()))
            {
                BstgControl draggetControl = this.GetDraggedControlFromData(drgevent);
                // Hovering the dragged control over itself is rejected.
                if (draggetControl == OverControl)
                    return DragDropEffects.None;
                // The drop is also rejected when BstgService reports the dragged control itself as
                // the previous control at this position.
                if ((draggetControl != null) && (BstgService.IsIncludeParentType(OverControl, draggetControl.DragAndDropParents)))
                {
                    if (BstgService.GetPreviousControlIncludeParentType(OverControl, draggetControl.DragAndDropParents) == draggetControl)
                        return DragDropEffects.None;
                }
                if (draggetControl != null)
                {
                    // Tabs and fast command buttons move only within the left panel. Over the
                    // view, the pointer's screen position converted to client coordinates must lie
                    // in LeftPanelRectangle; otherwise OverControl must itself be a tab or fast
                    // button. Accepted cases show the line with the view as container and return
                    // before the checks below.
                    if ((draggetControl is BstgTab) || (draggetControl is BstgFastCommandButton))
                    {
                        if (OverControl is BstgView)
                        {
                            if (!this.ParentBstgView.LeftPanelRectangle.Contains(this.PointToClient(new Point(drgevent.X, drgevent.Y))))
                                return DragDropEffects.None;
                        }
                        else if ((!(OverControl is BstgTab)) && (!(OverControl is BstgFastCommandButton)))
                            return DragDropEffects.None;
                        if (this.ParentBstgView.EnableDragAndDropPreviewLine)
                            this.ParentBstgView.DragDropLine.ShowInPoint(OverControl, this.ParentBstgView, new Point(drgevent.X, drgevent.Y));
                        return DragDropEffects.Move;
                    }
                }
                if (draggetControl != null)
                {
                    // A first column whose only child is a BstgTaskFormGroup refuses groups and
                    // task groups.
                    if (OverControl is BstgFirstColumn)
                    {
                        if ((draggetControl is BstgTaskGroup) || (draggetControl is BstgGroup))
                            if ((OverControl.LeftControls.Count == 1) && (OverControl.LeftControls[0] is BstgTaskFormGroup))
                                return DragDropEffects.None;
                    }
                    // Forbidden parents are checked in both directions: the dragged control must
                    // not be under a type OverControl forbids, and OverControl must not be under a
                    // type the dragged control forbids.
                    if ((BstgService.IsIncludeParentType(draggetControl, OverControl.DragAndDropForbiddenParents)) || (BstgService.IsIncludeParentType(OverControl, draggetControl.DragAndDropForbiddenParents)))
                        return DragDropEffects.None;
                    else if (draggetControl.DragAndDropShuffles.Contains(OverControl.GetType()))
                    {
                        // Shuffle case: two menu groups linked through IsIncludeParent in either
                        // direction are refused.
                        if ((OverControl is BstgMenuGroup) && (draggetControl is BstgMenuGroup))
                            if (((OverControl as BstgMenuGroup).IsIncludeParent(draggetControl)) || ((draggetControl as BstgMenuGroup).IsIncludeParent(OverControl)))
                                return DragDropEffects.None;
                        // When a submenu is involved in a shuffle, the drop is refused if the
                        // submenu is linked through IsIncludeParent to the other control's parent
                        // menu group.
                        if ((OverControl is BstgSubMenu) || (draggetControl is BstgSubMenu))
                        {
                            BstgMenuGroup draggedElementParent = draggetControl.Parent as BstgMenuGroup;
                            if ((draggedElementParent != null) && (OverControl is BstgSubMenu))
                                if ((OverControl as BstgSubMenu).IsIncludeParent(draggedElementParent))
                                    return DragDropEffects.None;
                            draggedElementParent = OverControl.Parent as BstgMenuGroup;
                            if ((draggedElementParent != null) && (draggetControl is BstgSubMenu))
                                if ((draggetControl as BstgSubMenu).IsIncludeParent(draggedElementParent))
                                    return DragDropEffects.None;
                        }
                    }
                    else if(draggetControl.DragAndDropParents.Contains(OverControl.GetType()))
                    {
                        // Direct-parent case for a menu group: the drop is refused when the group
                        // is linked through IsIncludeParent to the menu group that BstgService
                        // finds for OverControl, or when OverControl is a BstgPrimaryMenuItems the
                        // group is linked to.
                        if (draggetControl is BstgMenuGroup)
                        {
                            List<Type> t = new List<Type>();
                            t.Add(typeof(BstgMenuGroup));
                            BstgMenuGroup draggedElementParent = BstgService.GetFirstIncludeParentType(OverControl, t) as BstgMenuGroup;
                            if(draggedElementParent != null)
                                if ((draggedElementParent.IsIncludeParent(draggetControl)) || ((draggetControl as BstgMenuGroup).IsIncludeParent(draggedElementParent)))
                                    return DragDropEffects.None;
                            if ((OverControl is BstgPrimaryMenuItems) && ((draggetControl as BstgMenuGroup).IsIncludeParent(OverControl)))
                                return DragDropEffects.None;
                        }
                        // A submenu dropped on a direct parent is refused when it is linked
                        // through IsIncludeParent to the menu group found for OverControl.
                        if (draggetControl is BstgSubMenu)
                        {
                            List<Type> t = new List<Type>();
                            t.Add(typeof(BstgMenuGroup));
                            BstgMenuGroup draggedElementParent = BstgService.GetFirstIncludeParentType(OverControl, t) as BstgMenuGroup;
                            if (draggedElementParent != null)
                                if ((draggetControl as BstgSubMenu).IsIncludeParent(draggedElementParent))
                                    return DragDropEffects.None;
                        }
                    }
                    else if (BstgService.IsIncludeParentType(OverControl, draggetControl.DragAndDropParents))
                    {
                        // Ancestor case: the menu group found by BstgService is used, falling back
                        // to OverControl's immediate parent, and links in either direction refuse
                        // the drop. A dragged control in none of the three relations is refused.
                        List<Type> t = new List<Type>();
                        t.Add(typeof(BstgMenuGroup));
                        BstgMenuGroup draggedElementParent = BstgService.GetFirstIncludeParentType(OverControl, t) as BstgMenuGroup;
                        if (draggedElementParent == null)
                            if (OverControl.Parent is BstgMenuGroup)
                                draggedElementParent = OverControl.Parent as BstgMenuGroup;
                        if (draggedElementParent != null)
                        {
                            if (draggedElementParent.IsIncludeParent(draggetControl))
                                return DragDropEffects.None;
                            else if ((draggetControl is BstgMenuGroup) && ((draggetControl as BstgMenuGroup).IsIncludeParent(draggedElementParent)))
                                return DragDropEffects.None;
                        }
                    }
                    else
                        return DragDropEffects.None;
                }
                else
                    return DragDropEffects.None;
                // By this point the dragged control is non-null. The line placement follows the
                // same cases: a shuffle shows it in OverControl's parent next to OverControl, a
                // direct parent shows it inside OverControl, and an ancestor parent shows it next
                // to the previous control inside the parent that BstgService finds.
                if ((this.ParentBstgView != null) && (this.ParentBstgView.EnableDragAndDropPreviewLine))
                {
                    if (draggetControl.DragAndDropShuffles.Contains(OverControl.GetType()))
                        this.ParentBstgView.DragDropLine.ShowInPoint(OverControl, OverControl.Parent as BstgControl, new Point(drgevent.X, drgevent.Y));
                    else if(draggetControl.DragAndDropParents.Contains(OverControl.GetType()))
                        this.ParentBstgView.DragDropLine.ShowInPoint(OverControl, OverControl, new Point(drgevent.X, drgevent.Y));
                    else if (BstgService.IsIncludeParentType(OverControl, draggetControl.DragAndDropParents))
                    {
                        BstgControl draggedElementParentControl = BstgService.GetFirstIncludeParentType(OverControl, draggetControl.DragAndDropParents);
                        BstgControl previousControl = BstgService.GetPreviousControlIncludeParentType(OverControl, draggetControl.DragAndDropParents);
                        this.ParentBstgView.DragDropLine.ShowInPoint(previousControl, draggedElementParentControl, new Point(drgevent.X, drgevent.Y));
                    }
                }

                return DragDropEffects.Move;
            }
            else
                return DragDropEffects.None;
        }

        /// <summary>
        /// Moves ChangedControl relative to NewControl. When newIndex is -555, the shuffle branch
        /// can run and the direct-parent branch derives the index from NewPoint. Any other value is
        /// used as the index in the direct-parent branch, makes the ancestor branch return without
        /// moving anything, and excludes the shuffle branch.
        /// </summary>
        internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl, System.Drawing.Point NewPoint, int newIndex)
        {
            try
            {
                // Layout is suspended before the null check, so the ResumeLayout in the finally
                // block always has a matching suspension, including on early returns and
                // cancellations.
                this.SuspendLayout();
                if(NewControl == null)
                    return;
                // Placement branch: a control still listed in AddedControls is taken off the list
                // and attached to NewControl, then given type-specific parent links, size and
                // position.
                if ((this.ParentBstgView != null) && (this.ParentBstgView.AddedControls.Contains(ChangedControl)) )
                {
                    this.ParentBstgView.AddedControls.Remove(ChangedControl);
                    NewControl.Controls.Add(ChangedControl);
                    // A primary menu or regular button goes into the single PrimaryItem slot of a
                    // BstgGroupPrimaryItem; when that slot is already filled, the method returns
                    // without setting it.
                    if((ChangedControl is BstgPrimaryMenu) || (ChangedControl is BstgRegularButton))
                    {
                        if ((NewControl as BstgGroupPrimaryItem).PrimaryItem != null)
                            return;
                        NewControl.Controls.Add(ChangedControl);
                        (NewControl as BstgGroupPrimaryItem).PrimaryItem = ChangedControl;
                    }
                    else if (NewControl is BstgTaskFormGroupTask)
                    {
                        (NewControl as BstgTaskFormGroupTask).ControlsList.Controls.Add(ChangedControl);
                        (NewControl as BstgTaskFormGroupTask).ControlsList.LeftControls.Add(ChangedControl);
                    }
                    else if (NewControl is BstgPrimaryMenu)
                    {
                        (NewControl as BstgPrimaryMenu).ControlsList.Controls.Add(ChangedControl);
                        (NewControl as BstgPrimaryMenu).ControlsList.LeftControls.Add(ChangedControl);
                    }
                    else if (NewControl is BstgSubMenu)
                    {
                        (NewControl as BstgSubMenu).ControlsList.Controls.Add(ChangedControl);
                        (NewControl as BstgSubMenu).ControlsList.LeftControls.Add(ChangedControl);
                    }
                    else if (NewControl is BstgComboBox)
                    {
                        (NewControl as BstgComboBox).ControlsList.Controls.Add(ChangedControl);
                        (NewControl as BstgComboBox).ControlsList.LeftControls.Add(ChangedControl);
                    }
                    else if (NewControl is BstgDropDown)
                    {
                        (NewControl as BstgDropDown).ControlsList.Controls.Add(ChangedControl);
                        (NewControl as BstgDropDown).ControlsList.LeftControls.Add(ChangedControl);
                    }
                    else
                    {
                        // Any other container takes the control directly; the container types
                        // above take it in their ControlsList instead, in both Controls and
                        // LeftControls.
                        NewControl.Controls.Add(ChangedControl);
                        NewControl.LeftControls.Add(ChangedControl);
                    }
                    if (ChangedControl is BstgTaskFormGroup)
                    {
                        (ChangedControl as BstgTaskFormGroup).ParentBstgFirstColumn = NewControl as BstgFirstColumn;
                        // A task form group is 223 px wide, and its height is the first column's
                        // height minus the title height minus 20. It is placed at x 27 below the
                        // title; for example, a 600 px column with a 40 px title gives 223x540 at
                        // (27,58).
                        ChangedControl.Size = new Size(223, (ChangedControl as BstgTaskFormGroup).ParentBstgFirstColumn.Height - (ChangedControl as BstgTaskFormGroup).ParentBstgFirstColumn.GetTitleHeight() - 20);
                        ChangedControl.Location = new System.Drawing.Point(27, 18 + (ChangedControl as BstgTaskFormGroup).ParentBstgFirstColumn.GetTitleHeight());
                    }
                    else if (ChangedControl is BstgTaskFormGroupCategory)
                    {
                        (ChangedControl as BstgTaskFormGroupCategory).ParentBstgTaskFormGroup = NewControl as BstgTaskFormGroup;
                        // A category spans its new parent's width less 2 px at a fixed height of
                        // 35, flush left.
                        int newW = NewControl.Width - 2;
                        ChangedControl.Size = new Size(newW, 35);
                        ChangedControl.Left = 0;
                    }
                    else if (ChangedControl is BstgTaskFormGroupTask)
                    {
                        (ChangedControl as BstgTaskFormGroupTask).ParentBstgGroupCategory = NewControl as BstgTaskFormGroupCategory;
                        (ChangedControl as BstgTaskFormGroupTask).ParentBstgTaskFormGroup = (ChangedControl as BstgTaskFormGroupTask).ParentBstgGroupCategory.ParentBstgTaskFormGroup;
                        (ChangedControl as BstgTaskFormGroupTask).ParentBstgFirstColumn = (ChangedControl as BstgTaskFormGroupTask).ParentBstgTaskFormGroup.ParentBstgFirstColumn;
                        (ChangedControl as BstgTaskFormGroupTask).ControlsList.Location = new Point((ChangedControl as BstgTaskFormGroupTask).ParentBstgTaskFormGroup.Right + 25, (ChangedControl as BstgTaskFormGroupTask).ParentBstgTaskFormGroup.Top);
                        (ChangedControl as BstgTaskFormGroupTask).ControlsList.Width = 5;
                        (ChangedControl as BstgTaskFormGroupTask).ControlsList.Height = (ChangedControl as BstgTaskFormGroupTask).ParentBstgTaskFormGroup.DisplayRectangle.Height;
                        (ChangedControl as BstgTaskFormGroupTask).ParentBstgFirstColumn.Controls.Add((ChangedControl as BstgTaskFormGroupTask).ControlsList);
                        // NewControl must be a category already linked to a task form group and
                        // first column, for the chain above to resolve. The task's ControlsList
                        // sits 25 px right of the group at the group's top, 5 px wide and as tall
                        // as the group's display area; the task loses 2 px of width and takes the
                        // group's CurrentTaskSizes height scaled by GetSizeFromDpi.
                        ChangedControl.Size = new Size(ChangedControl.Width - 2, Convert.ToInt32(this.GetSizeFromDpi((int)(ChangedControl as BstgTaskFormGroupTask).ParentBstgTaskFormGroup.CurrentTaskSizes)));
                    }
                    else if (ChangedControl is BstgTaskGroupCategory)
                    {
                        (ChangedControl as BstgTaskGroupCategory).ParentBstgTaskGroup = NewControl as BstgTaskGroup;
                        // A task group category gets the same layout as a form category: its
                        // parent's width less 2 px, 35 px high, at x 0.
                        int newW = NewControl.Width - 2;
                        ChangedControl.Size = new Size(newW, 35);
                        ChangedControl.Left = 0;
                    }
                    else if (ChangedControl is BstgTaskGroupTask)
                    {
                        (ChangedControl as BstgTaskGroupTask).ParentBstgGroupCategory = NewControl as BstgTaskGroupCategory;
                        (ChangedControl as BstgTaskGroupTask).ParentBstgTaskGroup = (ChangedControl as BstgTaskGroupTask).ParentBstgGroupCategory.ParentBstgTaskGroup;
                        // A task takes its height from its task group's CurrentTaskSizes scaled by
                        // GetSizeFromDpi, and its width shrinks by 2 px; NewControl must be a
                        // category linked to a task group.
                        ChangedControl.Size = new Size(ChangedControl.Width - 2, Convert.ToInt32(this.GetSizeFromDpi((int)(ChangedControl as BstgTaskGroupTask).ParentBstgTaskGroup.CurrentTaskSizes)));
                    }
                    else if ((ChangedControl is BstgRegularButton) || (ChangedControl is BstgPrimaryMenu))
                    {
                        (NewControl as BstgGroupPrimaryItem).PrimaryItem.Location = new Point(1, 1);
                        // The primary item is pinned at (1,1), and the owning tab, if any,
                        // recomputes its primary item minimum sizes. The ResetActivated flag keeps
                        // a nested call from starting that reset again.
                        BstgTab tab = (NewControl as BstgGroupPrimaryItem).GetParentTab();
                        if ((tab != null) && (!this.ParentBstgView.ResetActivated))
                        {
                            this.ParentBstgView.ResetActivated = true;
                            tab.ReSetPrimaryItemsMinimumSize();
                            this.ParentBstgView.ResetActivated = false;
                        }
                        NewControl.SetControlSize();
                    }
                    else if (ChangedControl is BstgMenuGroup)
                    {
                        // A menu group sizes itself first; a primary menu or submenu parent then
                        // recalculates and repaints its ControlsList, so the group's new size is
                        // taken into account.
                        ChangedControl.SetControlSize();
                        if (NewControl is BstgPrimaryMenu)
                        {
                            (NewControl as BstgPrimaryMenu).ControlsList.BstgRecalcControls();
                            (NewControl as BstgPrimaryMenu).ControlsList.Invalidate();
                        }
                        else if(NewControl is BstgSubMenu)
                        {
                            (NewControl as BstgSubMenu).ControlsList.BstgRecalcControls();
                            (NewControl as BstgSubMenu).ControlsList.Invalidate();
                        }
                    }
                    else if (ChangedControl is BstgMenuButton)
                    {
                        (ChangedControl as BstgMenuButton).ParentGroup = NewControl as BstgMenuGroup;
                    }
                    else if (ChangedControl is BstgMenuCheckBox)
                    {
                        (ChangedControl as BstgMenuCheckBox).ParentGroup = NewControl as BstgMenuGroup;
                    }
                    else if (ChangedControl is BstgMenuToggleButton)
                    {
                        (ChangedControl as BstgMenuToggleButton).ParentGroup = NewControl as BstgMenuGroup;
                    }
                    else if (ChangedControl is BstgSubMenu)
                    {
                        (ChangedControl as BstgSubMenu).ParentGroup = NewControl as BstgMenuGroup;
                    }

                    // NewControl re-lays out its children; a view also recomputes its left panel,
                    // and a menu group resets its item sizes.
                    NewControl.BstgRecalcControls();

                    if (NewControl is BstgView)
                        (NewControl as BstgView).RecalcLeftPanelWidth();
                    else if (NewControl is BstgMenuGroup)
                        (NewControl as BstgMenuGroup).BstgResetItemSizes();

                    // Both minimum sizes are refreshed before ChangedControl takes its final size.
                    NewControl.SetControlMinimumSize();
                    ChangedControl.SetControlMinimumSize();

                    // Adding a BstgGroup also recalculates this view's own children.
                    if (ChangedControl is BstgGroup)
                        this.BstgRecalcControls();
                    
                    ChangedControl.SetControlSize();
                }
                else if (ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType()) && (newIndex == -555))
                {
                    BstgControl newParentLayout;
                    int newIndex2, oldIndex;
                    BstgBeforeControlChangedPositionEventArgs e;

                    // Shuffle branch, same parent: the control moves to just before NewControl
                    // within their shared LeftControls list.
                    if (ChangedControl.Parent == NewControl.Parent)
                    {
                        newParentLayout = NewControl.Parent as BstgControl;
                        newIndex2 = 0;
                        oldIndex = 0;
                        // Without a BstgControl parent, both indices stay 0 and only the event is
                        // raised.
                        if (newParentLayout != null)
                        {
                            newIndex2 = newParentLayout.LeftControls.IndexOf(NewControl);
                            oldIndex = newParentLayout.LeftControls.IndexOf(ChangedControl);
                        }

                        // Subscribers see the parent and NewControl's index as it was before the
                        // removal, and can cancel the move.
                        e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newParentLayout, newIndex2);
                        if (this.ParentBstgView != null)
                            this.ParentBstgView.RaiseBstgBeforeControlChangedPosition(e);
                        if (e.Cancel)
                            return;

                        // Removing an earlier item shifts later items down by one, hence the
                        // decrement. Example: with the control at index 1 and NewControl at 4,
                        // after RemoveAt(1) NewControl sits at 3, and inserting at 3 places the
                        // control right before it; moving backward, from 4 to 1, needs no shift.
                        if (newIndex2 > oldIndex)
                            newIndex2--;
                        if (newParentLayout != null)
                        {
                            newParentLayout.LeftControls.RemoveAt(oldIndex);
                            newParentLayout.LeftControls.Insert(newIndex2, ChangedControl);

                            newParentLayout.BstgRecalcControls();
                            newParentLayout.SetControlMinimumSize();
                            if (newParentLayout is BstgView)
                                (newParentLayout as BstgView).RecalcLeftPanelWidth();
                        }
                    }
                    else 
                    {
                        // Different parents: the control leaves its old parent's list, is
                        // reparented and inserted at NewControl's index, which puts it right
                        // before NewControl; both parents then recalculate.
                        BstgControl newControlParent = NewControl.Parent as BstgControl;
                        BstgControl changedControlParent = ChangedControl.Parent as BstgControl;

                        int newIndex3 = 0;
                        if (newControlParent != null)
                            newIndex3 = newControlParent.LeftControls.IndexOf(NewControl);
                        if (changedControlParent != null)
                            changedControlParent.LeftControls.IndexOf(ChangedControl);

                        e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newControlParent, newIndex3);
                        if (this.ParentBstgView != null)
                            this.ParentBstgView.RaiseBstgBeforeControlChangedPosition(e);
                        if (e.Cancel)
                            return;

                        if (changedControlParent != null)
                            changedControlParent.LeftControls.Remove(ChangedControl);
                        if (newControlParent != null)
                        {
                            ChangedControl.Parent = newControlParent;
                            newControlParent.LeftControls.Insert(newIndex3, ChangedControl);

                            newControlParent.BstgRecalcControls();
                            newControlParent.SetControlMinimumSize();
                        }
                        if (changedControlParent != null)
                        {
                            changedControlParent.BstgRecalcControls();
                            changedControlParent.SetControlMinimumSize();
                        }
                        ChangedControl.SetControlSize();

                        // Menu group parents on both sides reset their item sizes after the
                        // control's own size is set.
                        if ((newControlParent != null) && (newControlParent is BstgMenuGroup))
                            (newControlParent as BstgMenuGroup).BstgResetItemSizes();
                        if ((changedControlParent != null) && (changedControlParent is BstgMenuGroup))
                            (changedControlParent as BstgMenuGroup).BstgResetItemSizes();
                    }
                }
                else if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
                {
                    // Any newIndex other than -555 is treated as an explicit insertion index from
                    // the caller.
                    bool fromIndentToForward = (newIndex != -555) ? true : false;
                    // NewControl itself is an allowed parent type, so the control becomes its
                    // direct child.
                    if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
                    {
                        BstgControl newControlParent = NewControl;
                        BstgControl changedControlParent = ChangedControl.Parent as BstgControl;
                        int newIndex4 = 0;
                        if (fromIndentToForward)
                        {
                            newIndex4 = newIndex;
                        }
                        else
                        {
                            if (newControlParent != null)
                            {
                                // Without an explicit index, NewPoint (screen coordinates,
                                // converted to NewControl's client space) picks the slot. The
                                // control goes after every child whose Bottom, or Right for a
                                // horizontal BstgLayoutContainer, lies before the point, and the
                                // scan stops at the first child that extends past it. Example:
                                // child bottoms of 30, 60 and 90 with y 70 give index 2.
                                Point newControlLocation = newControlParent.PointToClient(NewPoint);
                                newIndex4 = 0;
                                foreach (BstgControl c in newControlParent.LeftControls)
                                {
                                    if ((newControlParent is BstgLayoutContainer) && ((newControlParent as BstgLayoutContainer).ChildrenLayout == ChildrenLayoutEnum.Horizontal))
                                    {
                                        if (c.Right < newControlLocation.X)
                                            newIndex4 = newControlParent.LeftControls.IndexOf(c)+1;
                                        if (newControlLocation.X < c.Right)
                                            break;
                                    }
                                    else
                                    {
                                        if (c.Bottom < newControlLocation.Y)
                                            newIndex4 = newControlParent.LeftControls.IndexOf(c) + 1;
                                        if (newControlLocation.Y < c.Bottom)
                                            break;
                                    }
                                }
                            }
                        }

                        // Subscribers may cancel before anything changes; the event carries the
                        // computed index.
                        BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newControlParent, newIndex4);
                        if (this.ParentBstgView != null)
                            this.ParentBstgView.RaiseBstgBeforeControlChangedPosition(e);
                        if (e.Cancel)
                            return;
                        ChangedControl.Parent = newControlParent;

                        if (changedControlParent != null)
                            changedControlParent.LeftControls.Remove(ChangedControl);
                        if (newControlParent != null)
                        {
                            // An index past the end is clamped to Count, so the insert stays in
                            // range, for example when an explicit index exceeds the number of
                            // children.
                            if (newIndex4 > newControlParent.LeftControls.Count)
                                newIndex4 = newControlParent.LeftControls.Count;
                            newControlParent.LeftControls.Insert(newIndex4, ChangedControl);
                            // Only controls with a ParentOfficeMenuView refresh their own minimum
                            // size before the new parent recalculates.
                            if (ChangedControl.ParentOfficeMenuView != null)
                                ChangedControl.SetControlMinimumSize();
                            newControlParent.BstgRecalcControls();
                            newControlParent.SetControlMinimumSize();
                        }
                        if (changedControlParent != null)
                        {
                            changedControlParent.BstgRecalcControls();
                            changedControlParent.SetControlMinimumSize();
                        }

                        // Task form elements also go through
                        // BstgService.MoveAllTaskFormGroupTasksToParent with the new parent.
                        if (ChangedControl is BstgTaskFormGroup || ChangedControl is BstgTaskFormGroupCategory || ChangedControl is BstgTaskFormGroupTask)
                            BstgService.MoveAllTaskFormGroupTasksToParent(ChangedControl, newControlParent);

                        ChangedControl.SetControlSize();
                        // Moves into the view recompute the left panel, and menu groups on either
                        // side reset their item sizes.
                        if ((newControlParent != null) && (newControlParent is BstgView))
                            (newControlParent as BstgView).RecalcLeftPanelWidth();

                        if ((newControlParent != null) && (newControlParent is BstgMenuGroup))
                            (newControlParent as BstgMenuGroup).BstgResetItemSizes();
                        if ((changedControlParent != null) && (changedControlParent is BstgMenuGroup))
                            (changedControlParent as BstgMenuGroup).BstgResetItemSizes();
                    }
                    else
                    {
                        // Ancestor case: only position-derived moves are handled; with an explicit
                        // index the method returns without changes.
                        if (fromIndentToForward)
                            return;

                        // BstgService supplies the allowed parent above NewControl and the
                        // previous control within it. The control is inserted at the previous
                        // control's index, which places it right before that control.
                        BstgControl newControlParent = BstgService.GetFirstIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
                        BstgControl changedControlParent = ChangedControl.Parent as BstgControl;
                        BstgControl previousControl = BstgService.GetPreviousControlIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
                        int newIndex5 = 0;
                        if (newControlParent != null)
                            newIndex5 = newControlParent.LeftControls.IndexOf(previousControl);
                        if (changedControlParent != null)
                            changedControlParent.LeftControls.IndexOf(ChangedControl);

                        BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newControlParent, newIndex5);
                        if (this.ParentBstgView != null)
                            this.ParentBstgView.RaiseBstgBeforeControlChangedPosition(e);
                        if (e.Cancel)
                            return;

                        if (changedControlParent != null)
                            changedControlParent.LeftControls.Remove(ChangedControl);
                        // The parent is reassigned only when the previous control lives under a
                        // different parent than the moved control.
                        if (previousControl.Parent != ChangedControl.Parent)
                            ChangedControl.Parent = newControlParent;
                        if (newControlParent != null)
                        {
                            if (newIndex5 > newControlParent.LeftControls.Count)
                                newIndex5--;
                            newControlParent.LeftControls.Insert(newIndex5, ChangedControl);
                        }
                        // The moved control is sized first, then both the new and old parents
                        // recalculate their children and minimum sizes.
                        ChangedControl.SetControlSize();
                        if (newControlParent != null)
                        {
                            newControlParent.BstgRecalcControls();
                            newControlParent.SetControlMinimumSize();
                        }
                        if (changedControlParent != null)
                        {
                            changedControlParent.BstgRecalcControls();
                            changedControlParent.SetControlMinimumSize();
                        }
                    }
                }
                
                return;
            }
            catch
            {
                // Any exception ends the move without reporting it; the finally block still
                // resumes layout.
                return;
            }
            finally
            {
                this.ResumeLayout();
            }
        }
    }
}
