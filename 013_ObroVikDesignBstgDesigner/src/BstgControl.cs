/*
 * Provides the shared base for the designer's visual controls, which can sit in eight kinds of
 * host view: backstage, ribbon menu, office menu, quick access toolbar, command bar, main menu,
 * context menu and ribbon tab. Each control keeps one reference per view kind. Most actions test
 * these references in a fixed if/else chain and forward to the first one that is set: selection,
 * double-click, right-click, before/after add, move and remove notifications. Child order lives in
 * LeftControls, and layout runs through the virtual hooks SetControlMinimumSize, SetControlSize
 * and BstgRecalcControls. A public ID-based API finds controls through the recursive
 * GetControlByID and then acts, partly by reflection: add, update a property, select, delete, move
 * and reparent. Dragging starts in OnMouseDown on the source and ends in OnDragDrop on the target,
 * which asks the view for the dragged control and moves it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// Hidden from COM and from the toolbox, so controls are only created in code, either through
    /// AddControl or by subclasses; the constructor is internal.
    /// </summary>
    [ComVisible(false)]
    [ToolboxItem(false)]
    public class BstgControl : UserControl
    {
        /// <summary>
        /// Starts at -1. GetControlID uses -1 to mean "not found", so a control whose ID was never
        /// assigned cannot be told apart from a miss in that search.
        /// </summary>
        internal int id = -1;
        /// <summary>
        /// Host view references, one per view kind. Every dispatch chain in this class tests them
        /// in order and stops at the first non-null one. If several were set, only the earliest in
        /// a given chain would receive that event, and the chains do not all use the same order.
        /// </summary>
        internal BstgView ParentBstgView;
        internal RibbonMenuView ParentRibbonView;
        internal RibbonQATView ParentRibbonQATView;
        internal RibbonOfficeMenuView ParentOfficeMenuView;
        internal CommandBarView ParentCommandBarView;
        internal MainMenuView ParentMainMenuView;
        /// <summary>
        /// Set for controls hosted in a context menu. GetControlByID and SetParentControl redirect
        /// a ContextMenuView to its MainItems list.
        /// </summary>
        internal ContextMenuView ParentContextMenuView;
        /// <summary>
        /// Ribbon tab view. Besides the backstage view, it is the only host that supplies drag-over
        /// effects, drop resolution and a drag preview line.
        /// </summary>
        internal RibbonTabView ParentRibbonTabView;
        /// <summary>
        /// Ordered child list used for layout, the up/down moves, hit-testing by point and the
        /// recursive ID searches. It is separate from the WinForms Controls collection:
        /// BstgControlRemove removes from both, while BstgControlUp/Down only reorder this list and
        /// then ask the parent to recalculate.
        /// </summary>
        internal List<BstgControl> LeftControls = new List<BstgControl>();
        /// <summary>
        /// Set to true in OnMouseEnter and to false in OnMouseLeave, but only while EnabledState is
        /// true. A disabled control therefore keeps whatever value it had when it was disabled.
        /// </summary>
        internal bool IsMouseOver;
        internal int LeftControlsInterspace = 1;
        /// <summary>
        /// When true, hover changes repaint the control. The constructor sets it to false, so hover
        /// repaints happen only where it is later switched on.
        /// </summary>
        internal bool IsMouseOverInvalidate;
        /// <summary>
        /// Types accepted as drop parents. These three type lists are filled by
        /// FillDragAndDropDefaultsLists at construction; DragAndDropForbiddenParents starts empty.
        /// </summary>
        internal List<Type> DragAndDropParents = new List<Type>();
        internal List<Type> DragAndDropShuffles = new List<Type>();
        internal List<Type> DragAndDropForbiddenParents = new List<Type>();
        /// <summary>
        /// Gates the whole left-button path in OnMouseDown. When false, a click neither selects the
        /// control nor starts a drag.
        /// </summary>
        internal bool IsSelectedAllowed = true;
        /// <summary>
        /// Checked only after selection has succeeded. When false, a click selects the control but
        /// no drag operation starts.
        /// </summary>
        internal bool IsDragAndDropAllowed = true;
        /// <summary>
        /// Created in the constructor from a DPI-adjusted size and disposed in Dispose. A subclass
        /// that replaces it should dispose the old instance itself.
        /// </summary>
        internal Font ControlFont;
        /// <summary>
        /// Near horizontal and centered vertical alignment, set in the constructor and disposed in
        /// Dispose.
        /// </summary>
        internal StringFormat CurrFormat;
        internal bool AllowedCloseMenuIfSelected = true;
        /// <summary>
        /// Overwritten with 1 in the constructor, so its declared default of 0 never shows.
        /// </summary>
        internal int TopControlsInterspace;
        internal int CaptionLeftInterspace = 20;
        /// <summary>
        /// Declared as 22 and scaled once in the constructor by GetSizeFromDpiInt. For example, it
        /// becomes 28 at 120 DPI (27.5 rounded to even) and 33 at 144 DPI.
        /// </summary>
        internal int OneLineHeight = 22;
        private string caption;
        /// <summary>
        /// False by default, so the EnabledState setter ignores every change until this flag is set
        /// to true.
        /// </summary>
        internal bool EnabledStateAllowed;
        private bool enabledState = true;
        internal bool ExpandAllowed;
        private ExpandEnum expand;
        /// <summary>
        /// Reset to 0 by BstgControlRemove when a first or second column loses its last child.
        /// </summary>
        internal int MinimumChildControlsWidth;
        /// <summary>
        /// False by default. The HelperText setter stores nothing unless this is true.
        /// </summary>
        internal bool HelperTextAllowed;
        private string helperText;
        /// <summary>
        /// False by default. The Checked setter does nothing at all, not even a repaint, unless
        /// this is true.
        /// </summary>
        internal bool CheckedStateAllowed;
        private bool CheckedState;
        /// <summary>
        /// Backing value for DisplayMode. Buttons placed inside a RibbonTabMenuSection ignore it
        /// and report the section's mode instead.
        /// </summary>
        private RibbonTabDisplayMode displayMode = RibbonTabDisplayMode.Image16AndCaption;
        internal int imageInterspace = 20;
        /// <summary>
        /// Private copy of the assigned image, made by the image setter and disposed in Dispose.
        /// </summary>
        private Image ImageLeft;

        /// <summary>
        /// Sets up painting, fonts, DPI-scaled sizes and drag feedback. No parent view reference is
        /// assigned yet at this point, because these are base fields with no initializer and
        /// derived constructor bodies run later.
        /// </summary>
        internal BstgControl()
        {
            this.DoubleBuffered = true;
            // User painting with double buffering keeps the selection frame drawn in OnPaint from
            // flickering. Turning off Selectable keeps a click from moving keyboard focus to the
            // control.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.Selectable, false);
            this.UpdateStyles();            
            // Every control is a possible drop target. Whether a drop is accepted is decided in
            // OnDragOver through the host view.
            this.AllowDrop = true;
            this.IsMouseOverInvalidate = false;
            // No parent view is set yet, so GetFontSizeFromDpi always takes its DPI path here. The
            // font is 10 at 96 DPI, 8 at 120 DPI and about 6.67 at 144 DPI.
            this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(10));
            this.CurrFormat = new StringFormat();
            this.CurrFormat.Alignment = StringAlignment.Near;
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            // For the same reason, this always multiplies by DpiX/96 during construction: 22 stays
            // 22 at 96 DPI and becomes 28 at 120 DPI.
            this.OneLineHeight = this.GetSizeFromDpiInt(this.OneLineHeight);            
            // Starts the control at whatever MinimumSize reports at this point. Subclasses set the
            // real size later through their size hooks.
            this.Width = this.MinimumSize.Width;
            this.Height = this.MinimumSize.Height;
            this.TopControlsInterspace = 1;
            // Lets this control, as a drag source, swap in the snapshot cursor built in
            // OnMouseDown.
            this.GiveFeedback += new GiveFeedbackEventHandler(BstgControl_GiveFeedback);
            // Assigning through the property rather than the field runs the setter's type-specific
            // size hooks and Invalidate. Parent is still null, so the setter's parent branches are
            // skipped.
            this.image = null;

            // Views and item containers keep a fixed size set by layout code. Every other control
            // sizes itself automatically.
            if (!(this is BstgView) && 
                !(this is RibbonMenuView) && 
                !(this is RibbonOfficeMenuView) &&
                !(this is RibbonQATView) && 
                !(this is RibbonMenuGalleryItemsContainer) && 
                !(this is RibbonOfficeMenuGalleryItemsContainer) &&
                !(this is CommandBarView) && 
                !(this is CommandBarItemsContainer) && 
                !(this is CommandBarItems) && 
                !(this is MainMenuView) && 
                !(this is ContextMenuView) && 
                !(this is RibbonTabView))
            {
                this.AutoSize = true;
            }

            // A virtual call from the constructor. An override runs before the subclass
            // constructor body, so it must not depend on fields that body sets.
            FillDragAndDropDefaultsLists();
        }

        /// <summary>
        /// Replaces the system drag cursor with the control snapshot while the effect includes Move
        /// and a snapshot cursor exists. Otherwise the default cursors stay in use.
        /// </summary>
        private void BstgControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if ((e.Effect & DragDropEffects.Move) == DragDropEffects.Move &&
                this.ControlDraggedCursor != null)
            {
                e.UseDefaultCursors = false;
                Cursor.Current = this.ControlDraggedCursor;
            }
        }
        /// <summary>
        /// Rebuilt at the start of each drag in OnMouseDown; the previous cursor is disposed first.
        /// It is also disposed in Dispose.
        /// </summary>
        Cursor ControlDraggedCursor;
        /// <summary>
        /// True only while GetControlBitmap renders the control. OnPaint returns early while it is
        /// set, so the drag snapshot never shows the selection frame.
        /// </summary>
        bool DrawToBmp;
        /// <summary>
        /// Frees the cursor, font, string format and image copy. Any exception is swallowed so that
        /// base.Dispose always runs. Setting image to null goes through the setter, so its size
        /// hooks and Invalidate also run during disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (this.ControlDraggedCursor != null)
                {
                    this.ControlDraggedCursor.Dispose();
                }
                this.ControlDraggedCursor = null;
                if (this.ControlFont != null)
                {
                    this.ControlFont.Dispose();
                    this.ControlFont = null;
                }
                if (this.CurrFormat != null)
                {
                    this.CurrFormat.Dispose();
                    this.CurrFormat = null;
                }
                if (this.image != null)
                {
                    this.image.Dispose();
                    this.image = null;
                }
            }
            catch
            {
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the drag cursor image. The control is rendered at full size, scaled to 50
        /// percent, placed on a canvas large enough for both that image and the embedded cursor
        /// image, and the cursor image is drawn on top at the origin. For example, a 200x40 control
        /// becomes 100x20; with a 32x32 cursor image the canvas is 100x32.
        /// </summary>
        internal Bitmap GetControlBitmap()
        {
            string DesignerPath = "ObroVik.Design.";                                    
            // The resource name is the fixed prefix followed by the file name within the
            // assembly's manifest resources.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(DesignerPath+"resources.drag-drop-cursor.png");
            Bitmap dragDropCursor = new Bitmap(stream);
            // With no argument, MakeTransparent uses the bitmap's lower-left pixel color as the
            // transparent color.
            dragDropCursor.MakeTransparent();
            if (stream != null)
            {
                stream.Dispose();
            }

            Bitmap orig = new Bitmap(this.Width, this.Height);
            // The flag is raised only around DrawToBitmap, so the snapshot omits the selection
            // rectangle that OnPaint would otherwise draw.
            this.DrawToBmp = true;
            this.DrawToBitmap(orig, this.DisplayRectangle);
            this.DrawToBmp = false;
            // After this call orig refers to the half-size result from BstgService.ScaleByPercent.
            orig = BstgService.ScaleByPercent(orig, 50);
            // The canvas takes the larger of each dimension, so neither image is clipped.
            int width = Math.Max(orig.Width, dragDropCursor.Width);
            int height = Math.Max(orig.Height, dragDropCursor.Height);
            Bitmap full = new Bitmap(width, height);
            Graphics gr = Graphics.FromImage(full);
            // Draw order matters: the control image goes first so the cursor image stays visible
            // on top.
            gr.DrawImageUnscaled(orig, new Point(0, 0));
            gr.DrawImageUnscaled(dragDropCursor, new Point(0, 0));
            dragDropCursor.Dispose();
            dragDropCursor = null;
            orig.Dispose();
            orig = null;
            gr.Dispose();
            return full;
        }
        /// <summary>
        /// Draws a one-pixel black frame around the control when it is the SelectedControl of
        /// whichever parent view is set. The frame is skipped while a drag snapshot is being
        /// rendered.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {            
            base.OnPaint(e);

            if (this.DrawToBmp)
            {
                return;
            }

            // Despite its variable name, this is a solid black pen.
            Pen P_GreenDashed = new Pen(Color.Black);

            // The conditions are joined with OR, so the frame appears if any assigned view reports
            // this control as selected.
            if ((this.ParentBstgView != null && this.ParentBstgView.SelectedControl == this) ||
                (this.ParentRibbonView != null && this.ParentRibbonView.SelectedControl == this) ||
                (this.ParentOfficeMenuView != null && this.ParentOfficeMenuView.SelectedControl == this) ||
                (this.ParentRibbonQATView != null && this.ParentRibbonQATView.SelectedControl == this) ||
                (this.ParentCommandBarView != null && this.ParentCommandBarView.SelectedControl == this) ||
                (this.ParentMainMenuView != null && this.ParentMainMenuView.SelectedControl == this) ||
                (this.ParentContextMenuView != null && this.ParentContextMenuView.SelectedControl == this) ||
                (this.ParentRibbonTabView != null && this.ParentRibbonTabView.SelectedControl == this))
            {
                // A second column wider than 5 pixels gets its frame inset by one pixel on the
                // left and shortened by two. Narrower columns, like all other controls, use the
                // full rectangle.
                if (this is BstgSecondColumn && this.Width > 5)
                {
                    e.Graphics.DrawRectangle(P_GreenDashed, new Rectangle(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y,
                    this.DisplayRectangle.Width - 2, this.DisplayRectangle.Height - 1));                    
                }
                else
                {
                    // Width and height are reduced by 1 because DrawRectangle covers width+1 by
                    // height+1 pixels. Without this the right and bottom edges would fall outside
                    // the client area.
                    e.Graphics.DrawRectangle(P_GreenDashed, new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y,
                    this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
                }
            }

            if (P_GreenDashed != null)
            {
                P_GreenDashed.Dispose();
                P_GreenDashed = null;
            }
        }

        /// <summary>
        /// Disabled controls ignore hover entirely. Otherwise the flag is set, and the control
        /// repaints only if it opted in through IsMouseOverInvalidate.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {            
            if (!this.EnabledState)
            {
                return;
            }
            this.IsMouseOver = true;
            if (this.IsMouseOverInvalidate)
            {
                this.Invalidate();
            }
        }

        /// <summary>
        /// Clears the hover flag and decides whether to repaint. BstgView never repaints here. Task
        /// form tasks and the listed check, toggle, menu and QAT button types always repaint. Any
        /// other control repaints only when it is not Checked, so a checked item keeps its painted
        /// state.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {            
            if (!this.EnabledState)
            {
                return;
            }
            this.IsMouseOver = false;
            if (this.IsMouseOverInvalidate)
            {
                if (!(this is BstgView))
                {
                    if (this is BstgTaskFormGroupTask)
                    {
                        Invalidate();
                        return;
                    }
                    else if (this is BstgCheckBox || this is BstgMenuCheckBox || this is BstgMenuToggleButton ||
                        this is RibbonMenuCheckBox || this is RibbonMenuButton ||
                        this is RibbonOfficeMenuCheckBox || this is RibbonOfficeMenuButton ||
                        this is RibbonQATButton || this is RibbonTabToggleButton || this is RibbonTabCheckBox ||
                        this is RibbonTabGalleryButton)
                    {
                        Invalidate();
                        return;
                    }
                    else if (!this.Checked)                    
                    {
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps this control in the event args and raises the double-click notification on the
        /// first assigned parent view. If no view is set, nothing is raised.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            BstgControlDoubleClickedEventArgs args = new BstgControlDoubleClickedEventArgs(this);
            if (this.ParentBstgView != null)
            {
                this.ParentBstgView.RaiseBstgControlDoubleClicked(args);
            }
            else if (this.ParentRibbonView != null)
            {
                this.ParentRibbonView.RaiseBstgControlDoubleClicked(args);
            }
            else if (this.ParentOfficeMenuView != null)
            {
                this.ParentOfficeMenuView.RaiseBstgControlDoubleClicked(args);
            }
            else if (this.ParentRibbonQATView != null)
            {
                this.ParentRibbonQATView.RaiseBstgControlDoubleClicked(args);
            }
            else if (this.ParentCommandBarView != null)
            {
                this.ParentCommandBarView.RaiseBstgControlDoubleClicked(args);
            }
            else if (this.ParentMainMenuView != null)
            {
                this.ParentMainMenuView.RaiseBstgControlDoubleClicked(args);
            }
            else if (this.ParentContextMenuView != null)
            {
                this.ParentContextMenuView.RaiseBstgControlDoubleClicked(args);
            }
            else if (this.ParentRibbonTabView != null)
            {
                this.ParentRibbonTabView.RaiseBstgControlDoubleClicked(args);
            }
        }

        /// <summary>
        /// The empty override keeps the base handler from running, so the MouseClick event is not
        /// raised from here. Selection is handled in OnMouseDown instead.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
        }

        /// <summary>
        /// A single right-button release raises a right-button-up notification on the first
        /// assigned view, and base.OnMouseUp runs afterwards in every case.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.Clicks == 1)
            {
                // The view receives a screen point rather than a client point, so it can position
                // a popup without knowing where this control sits.
                BstgControlRightMouseButtonUpEventArgs args = new BstgControlRightMouseButtonUpEventArgs(this, this.PointToScreen(e.Location));
                if (this.ParentBstgView != null)
                {
                    this.ParentBstgView.RaiseBstgControlRightMouseButtonUp(args);
                }
                else if (this.ParentRibbonView != null)
                {
                    this.ParentRibbonView.RaiseBstgControlRightMouseButtonUp(args);
                }
                else if (this.ParentOfficeMenuView != null)
                {
                    this.ParentOfficeMenuView.RaiseBstgControlRightMouseButtonUp(args);
                }
                else if (this.ParentRibbonQATView != null)
                {
                    this.ParentRibbonQATView.RaiseBstgControlRightMouseButtonUp(args);
                }
                else if (this.ParentCommandBarView != null)
                {
                    this.ParentCommandBarView.RaiseBstgControlRightMouseButtonUp(args);
                }
                else if (this.ParentMainMenuView != null)
                {
                    this.ParentMainMenuView.RaiseBstgControlRightMouseButtonUp(args);
                }
                else if (this.ParentContextMenuView != null)
                {
                    this.ParentContextMenuView.RaiseBstgControlRightMouseButtonUp(args);
                }
                else if (this.ParentRibbonTabView != null)
                {
                    this.ParentRibbonTabView.RaiseBstgControlRightMouseButtonUp(args);
                }
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// A single left click selects the control in its host view and, if allowed, starts a
        /// drag-move with the control itself as the data. A right click shows the backstage view's
        /// custom context menu, if one is set. Each view branch returns early when that view has
        /// drag and drop turned off, so selection still happens without a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {            
            if (e.Button == MouseButtons.Left && e.Clicks == 1)
            {
                if (this.IsSelectedAllowed)
                {
                    if (this.ParentBstgView != null)
                    {
                        // Selection is set before the drag starts, so the dragged control is
                        // already the selected one.
                        this.ParentBstgView.SelectedControl = this;

                        // Backstage controls other than the check and toggle types are also
                        // checked. For a BstgTab, the Checked setter switches which tab's contents
                        // are visible, so clicking a tab shows its page.
                        if (!(this is BstgCheckBox) && !(this is BstgMenuCheckBox) && !(this is BstgMenuToggleButton) && !this.Checked)
                        {
                            this.Checked = true;
                        }                        
                        if (!this.ParentBstgView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }
                    else if (this.ParentRibbonView != null)
                    {
                        this.ParentRibbonView.SelectedControl = this;
                        if (!this.ParentRibbonView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }
                    else if (this.ParentOfficeMenuView != null)
                    {
                        this.ParentOfficeMenuView.SelectedControl = this;
                        if (!this.ParentOfficeMenuView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }
                    else if (this.ParentRibbonQATView != null)
                    {
                        this.ParentRibbonQATView.SelectedControl = this;
                        if (!this.ParentRibbonQATView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }
                    else if (this.ParentCommandBarView != null)
                    {
                        this.ParentCommandBarView.SelectedControl = this;
                        if (!this.ParentCommandBarView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }
                    else if (this.ParentMainMenuView != null)
                    {
                        this.ParentMainMenuView.SelectedControl = this;
                        if (!this.ParentMainMenuView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }
                    else if (this.ParentContextMenuView != null)
                    {
                        this.ParentContextMenuView.SelectedControl = this;
                        if (!this.ParentContextMenuView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }
                    else if (this.ParentRibbonTabView != null)
                    {
                        this.ParentRibbonTabView.SelectedControl = this;
                        if (!this.ParentRibbonTabView.EnableDragAndDrop)
                        {
                            return;
                        }
                    }

                    // If no parent view is set, none of the branches above returns, so a drag can
                    // still start when IsDragAndDropAllowed is true.
                    if (this.IsDragAndDropAllowed)
                    {
                        // The old snapshot cursor is disposed before a new one is made, so only
                        // one cursor handle exists per control.
                        if (this.ControlDraggedCursor != null)
                        {
                            this.ControlDraggedCursor.Dispose();
                        }
                        this.ControlDraggedCursor = null;
                        Bitmap bmp = this.GetControlBitmap();
                        if (bmp != null)
                        {
                            // The bitmap is converted to a cursor through WinAPI.CreateCursor and
                            // then disposed, because only the cursor is kept.
                            this.ControlDraggedCursor = WinAPI.CreateCursor(bmp, 0, 0);
                            bmp.Dispose();
                            bmp = null;
                        }

                        // DoDragDrop blocks until the drop completes or is cancelled. The preview
                        // line is therefore hidden after the whole operation, whatever its
                        // outcome.
                        this.DoDragDrop(this, DragDropEffects.Move);
                        this.HideDragDropLine();
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (this.ParentBstgView != null)
                {
                    if (this.ParentBstgView.CustomContextMenu != null)
                    {
                        // The menu receives client coordinates (e.X, e.Y), unlike the screen point
                        // sent from OnMouseUp.
                        this.ParentBstgView.CustomContextMenu.ShowMenu(this, new Point(e.X, e.Y));
                    }
                }
            }
        }

        /// <summary>
        /// Closes the drop preview line of the backstage or ribbon tab view, the only two views
        /// that have one. Both are checked independently and each only when its preview line is
        /// enabled.
        /// </summary>
        internal void HideDragDropLine()
        {
            if (this.ParentBstgView != null)
            {
                if (this.ParentBstgView.EnableDragAndDropPreviewLine)
                {
                    this.ParentBstgView.DragDropLine.Close();                    
                }
            }

            if (this.ParentRibbonTabView != null)
            {
                if (this.ParentRibbonTabView.EnableDragAndDropPreviewLine)
                {
                    this.ParentRibbonTabView.DragDropLine.Close();
                }
            }
        }

        /// <summary>
        /// Returns the background color of the BstgGroup found by
        /// BstgService.GetFirstIncludeParentType, or white when there is none.
        /// </summary>
        internal Color GetBackgroundColor()
        {
            List<Type> ControlsTypes = new List<Type>();
            ControlsTypes.Add(typeof(BstgGroup));
            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
            
            if (ControlType != null)
            {
                return ((BstgGroup)ControlType).GetGroupBackgroundColor();
            }
            else
            {
                return Color.White;
            }
        }

        /// <summary>
        /// Invalidates this control and, for composite types, the inner containers that hold their
        /// children: the two tab columns, the task's control list, and the group's primary, top and
        /// bottom items. Each is reached through InvalidateChildControls, so every nested level
        /// repaints too.
        /// </summary>
        private void InvalidateControlWithChilds()
        {
            this.Invalidate();

            if (this is BstgTab)
            {
                ((BstgTab)this).FirstColumn.InvalidateChildControls();
                ((BstgTab)this).SecondColumn.InvalidateChildControls();
            }

            if (this is BstgTaskFormGroupTask)
            {
                ((BstgTaskFormGroupTask)this).ControlsList.InvalidateChildControls();
            }

            if (this is BstgGroup)
            {
                // A group's primary slot can be empty, and so can the control inside it. Both
                // levels are null-checked before use.
                if (((BstgGroup)this).PrimaryItem != null)
                {
                    ((BstgGroup)this).PrimaryItem.InvalidateChildControls();
                    if (((BstgGroup)this).PrimaryItem.PrimaryItem != null)
                    {
                        ((BstgGroup)this).PrimaryItem.PrimaryItem.InvalidateChildControls();
                    }
                }
                ((BstgGroup)this).TopItems.InvalidateChildControls();
                ((BstgGroup)this).BottomItems.InvalidateChildControls();
            }
        }

        /// <summary>
        /// Repaints a whole subtree. It invalidates this control and its inner containers, the
        /// primary menu's control list, and then recurses into each child in LeftControls. For
        /// composite children, the explicit branches below visit the inner containers again after
        /// the recursive call has already reached them.
        /// </summary>
        internal void InvalidateChildControls()
        {
            this.InvalidateControlWithChilds();
            if (this is BstgPrimaryMenu)
            {                
                ((BstgPrimaryMenu)this).ControlsList.InvalidateControlWithChilds();
            }

            foreach (BstgControl ControlInCollection in this.LeftControls)
            {
                // Null entries in LeftControls are skipped here, while most other loops in this
                // class assume every entry is non-null.
                if (ControlInCollection != null)
                {
                    ControlInCollection.InvalidateChildControls();

                    if (ControlInCollection is BstgTab)
                    {
                        ((BstgTab)ControlInCollection).FirstColumn.InvalidateChildControls();
                        ((BstgTab)ControlInCollection).SecondColumn.InvalidateChildControls();
                    }

                    if (ControlInCollection is BstgTaskFormGroupTask)
                    {
                        ((BstgTaskFormGroupTask)ControlInCollection).ControlsList.InvalidateChildControls();
                    }

                    if (ControlInCollection is BstgGroup)
                    {
                        if (((BstgGroup)ControlInCollection).PrimaryItem != null)
                        {
                            ((BstgGroup)ControlInCollection).PrimaryItem.InvalidateChildControls();
                            if (((BstgGroup)ControlInCollection).PrimaryItem.PrimaryItem != null)
                            {
                                ((BstgGroup)ControlInCollection).PrimaryItem.PrimaryItem.InvalidateChildControls();
                            }
                        }
                        ((BstgGroup)ControlInCollection).TopItems.InvalidateChildControls();
                        ((BstgGroup)ControlInCollection).BottomItems.InvalidateChildControls();
                    }
                }
            }
        }

        /// <summary>
        /// Hides the preview line as soon as the drag pointer leaves this control, so a stale line
        /// never stays on another target.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            this.HideDragDropLine();
            base.OnDragLeave(e);
        }

        /// <summary>
        /// The effect is decided only by the backstage or ribbon tab view. In any other host it
        /// stays None, so drops are refused. Because base.OnDragOver runs first, any effect set by
        /// DragOver subscribers is overwritten here.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            DragDropEffects effect = DragDropEffects.None;
            if (this.ParentBstgView != null)
            {
                effect = this.ParentBstgView.DragOverMoveEffect(this, drgevent);
            }
            else if (this.ParentRibbonTabView != null)
            {
                effect = this.ParentRibbonTabView.DragOverMoveEffect(this, drgevent);
            }
            drgevent.Effect = effect;
        }

        /// <summary>
        /// Called on the dragged control with the drop target, a point and an index, and forwarded
        /// to the first assigned view's BstgChangeControlPos. This chain checks the QAT view before
        /// the office menu view, unlike most other chains.
        /// </summary>
        internal void BstgChangeControlPosition(BstgControl NewControl, Point NewPoint, int newIndex)
        {
            if (this.ParentBstgView != null)
            {
                this.ParentBstgView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
            else if (this.ParentRibbonView != null)
            {
                this.ParentRibbonView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
            else if (this.ParentRibbonQATView != null)
            {
                this.ParentRibbonQATView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
            else if (this.ParentOfficeMenuView != null)
            {
                this.ParentOfficeMenuView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
            else if (this.ParentCommandBarView != null)
            {
                this.ParentCommandBarView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
            else if (this.ParentMainMenuView != null)
            {
                this.ParentMainMenuView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
            else if (this.ParentContextMenuView != null)
            {
                this.ParentContextMenuView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
            else if (this.ParentRibbonTabView != null)
            {
                this.ParentRibbonTabView.BstgChangeControlPos(this, NewControl, NewPoint, newIndex);
            }
        }

        /// <summary>
        /// Exposes the protected drop handling so other code can make this control process a drop
        /// with args it forwards.
        /// </summary>
        internal void RaizeOnDragDrop(DragEventArgs drgevent)
        {
            this.OnDragDrop(drgevent);
        }

        /// <summary>
        /// Handles a drop on this control as a target. It hides the preview line, checks through
        /// BstgService.IsBstgDataType that the data carries a designer control, asks the backstage
        /// or ribbon tab view to extract that control, and moves it next to this one.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            this.HideDragDropLine();
            if (drgevent.Data != null && BstgService.IsBstgDataType(drgevent.Data.GetFormats()))
            {
                BstgControl DraggedControl = null;
                if (this.ParentBstgView != null)
                {
                    DraggedControl = this.ParentBstgView.GetDraggedControlFromData(drgevent);
                }
                else if (this.ParentRibbonTabView != null)
                {
                    DraggedControl = this.ParentRibbonTabView.GetDraggedControlFromData(drgevent);
                }

                if (DraggedControl != null)
                {
                    // The point is the drop position from the event args, which WinForms gives in
                    // screen coordinates. The fixed index -555 is handed unchanged to the view's
                    // BstgChangeControlPos.
                    DraggedControl.BstgChangeControlPosition(this, new Point(drgevent.X, drgevent.Y), -555);
                }
            }
        }

        /// <summary>
        /// Moves this control one place earlier among its parent's LeftControls. A cancelable
        /// before-moved event is raised first. For example, with [A, B, C], moving B up gives index
        /// 0, removal gives [A, C], and insertion gives [B, A, C]. The first item computes -1 and
        /// nothing changes. Any exception, such as a parent that is not a BstgControl, is
        /// swallowed.
        /// </summary>
        internal void BstgControlUp()
        {
            try
            {
                BstgBeforeControlMovedEventArgs args = new BstgBeforeControlMovedEventArgs(this, BstgMoveAvenues.Up);
                if (this.ParentBstgView != null)
                {
                    this.ParentBstgView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentRibbonView != null)
                {
                    this.ParentRibbonView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentOfficeMenuView != null)
                {
                    this.ParentOfficeMenuView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentRibbonQATView != null)
                {
                    this.ParentRibbonQATView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentCommandBarView != null)
                {
                    this.ParentCommandBarView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentMainMenuView != null)
                {
                    this.ParentMainMenuView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentContextMenuView != null)
                {
                    this.ParentContextMenuView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentRibbonTabView != null)
                {
                    this.ParentRibbonTabView.RaiseBstgBeforeControlMoved(args);
                }

                // A handler of the before-moved event can veto the move by setting Cancel.
                if (args.Cancel)
                {
                    return;
                }

                BstgControl ParentControl = this.Parent as BstgControl;
                int index = ParentControl.LeftControls.IndexOf(this);
                index--;
                // The bounds check uses the count before removal. This is enough here because the
                // target index is always one below the current one.
                if (index < 0 || index >= ParentControl.LeftControls.Count)
                {
                    return;
                }
                ParentControl.LeftControls.Remove(this);
                ParentControl.LeftControls.Insert(index, this);
                // The parent is re-laid out and its minimum size recomputed so the new order
                // shows. A backstage view also recomputes its left panel width.
                ParentControl.BstgRecalcControls();
                ParentControl.SetControlMinimumSize();
                if (ParentControl is BstgView)
                {
                    ((BstgView)ParentControl).RecalcLeftPanelWidth();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves this control one place later. For example, with [A, B, C], moving B down gives
        /// index 2, which passes the check against count 3; removal gives [A, C], and inserting at
        /// 2 gives [A, C, B]. The last item computes 3, which fails the check, so nothing changes.
        /// </summary>
        internal void BstgControlDown()
        {
            try
            {
                BstgBeforeControlMovedEventArgs args = new BstgBeforeControlMovedEventArgs(this, BstgMoveAvenues.Down);
                if (this.ParentBstgView != null)
                {
                    this.ParentBstgView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentRibbonView != null)
                {
                    this.ParentRibbonView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentOfficeMenuView != null)
                {
                    this.ParentOfficeMenuView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentRibbonQATView != null)
                {
                    this.ParentRibbonQATView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentCommandBarView != null)
                {
                    this.ParentCommandBarView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentMainMenuView != null)
                {
                    this.ParentMainMenuView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentContextMenuView != null)
                {
                    this.ParentContextMenuView.RaiseBstgBeforeControlMoved(args);
                }
                else if (this.ParentRibbonTabView != null)
                {
                    this.ParentRibbonTabView.RaiseBstgBeforeControlMoved(args);
                }

                if (args.Cancel)
                {
                    return;
                }

                BstgControl ParentControl = this.Parent as BstgControl;
                int index = ParentControl.LeftControls.IndexOf(this);
                index++;
                if (index < 0 || index >= ParentControl.LeftControls.Count)
                {
                    return;
                }
                ParentControl.LeftControls.Remove(this);
                ParentControl.LeftControls.Insert(index, this);
                ParentControl.BstgRecalcControls();
                ParentControl.SetControlMinimumSize();
                if (ParentControl is BstgView)
                {
                    ((BstgView)ParentControl).RecalcLeftPanelWidth();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds the nearest first or second column through BstgService.GetFirstIncludeParentType
        /// and returns the tab that owns it. Returns null when the control is not inside a tab
        /// column.
        /// </summary>
        public BstgTab GetParentTab()
        {
            BstgTab ParentTab = null;
            List<Type> ControlsTypes = new List<Type>();
            ControlsTypes.Add(typeof(BstgFirstColumn));
            ControlsTypes.Add(typeof(BstgSecondColumn));
            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
            if (ControlType is BstgFirstColumn)
            {
                ParentTab = ((BstgFirstColumn)ControlType).ParentBstgTab;
            }
            else if (ControlType is BstgSecondColumn)
            {
                ParentTab = ((BstgSecondColumn)ControlType).ParentBstgTab;
            }
            return ParentTab;
        }

        /// <summary>
        /// Finds the enclosing task control list and returns its owning task, or null when there is
        /// none.
        /// </summary>
        internal BstgTaskFormGroupTask GetParentTaskFormGroupTask()
        {
            BstgTaskFormGroupTask ParentTask = null;
            List<Type> ControlsTypes = new List<Type>();
            ControlsTypes.Add(typeof(BstgTaskFormGroupTaskControls));
            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
            if (ControlType != null)
            {
                ParentTask = ((BstgTaskFormGroupTaskControls)ControlType).ParentBstgTaskFormGroupTask;
            }
            return ParentTask;
        }

        /// <summary>
        /// Removes this control after a cancelable before-removed event. It detaches the control
        /// from its parent's lists and disposes it, then repairs layout according to both the
        /// removed type and the parent type: it collapses emptied columns, recomputes primary item
        /// widths, and re-lays out ribbon sections, strips and groups. Exceptions after the event
        /// are swallowed, which leaves partial work in place.
        /// </summary>
        internal void BstgControlRemove()
        {
            BstgBeforeControlRemovedEventArgs args = new BstgBeforeControlRemovedEventArgs(this);
            if (this.ParentBstgView != null)
            {
                this.ParentBstgView.RaiseBstgBeforeControlRemoved(args);
            }
            else if (this.ParentRibbonView != null)
            {
                this.ParentRibbonView.RaiseBstgBeforeControlRemoved(args);
            }
            else if (this.ParentOfficeMenuView != null)
            {
                this.ParentOfficeMenuView.RaiseBstgBeforeControlRemoved(args);
            }
            else if (this.ParentRibbonQATView != null)
            {
                this.ParentRibbonQATView.RaiseBstgBeforeControlRemoved(args);
            }
            else if (this.ParentCommandBarView != null)
            {
                this.ParentCommandBarView.RaiseBstgBeforeControlRemoved(args);
            }
            else if (this.ParentMainMenuView != null)
            {
                this.ParentMainMenuView.RaiseBstgBeforeControlRemoved(args);
            }
            else if (this.ParentContextMenuView != null)
            {
                this.ParentContextMenuView.RaiseBstgBeforeControlRemoved(args);
            }
            else if (this.ParentRibbonTabView != null)
            {
                this.ParentRibbonTabView.RaiseBstgBeforeControlRemoved(args);
            }

            if (args.Cancel)
            {
                return;
            }

            try
            {
                // The top-level view types are never removed this way. They return after the event
                // has been raised but before anything changes.
                if (this is BstgView || this is RibbonMenuView || this is RibbonQATView || this is RibbonOfficeMenuView ||
                    this is CommandBarView || this is MainMenuView || this is ContextMenuView || this is RibbonTabView)
                {
                    return;
                }

                BstgControl ParentControl = this.Parent as BstgControl;
                BstgTab ParentTab = null;
                // The owning tab is looked up now, because GetParentTab walks up through Parent
                // and that link is gone once the control is detached.
                if (this is BstgPrimaryMenu || this is BstgRegularButton || this is BstgGroupButton)
                {
                    ParentTab = this.GetParentTab();
                }

                // The control is removed from both the designer list and the WinForms collection
                // before disposal, so neither holds a disposed instance.
                ParentControl.LeftControls.Remove(this);
                ParentControl.Controls.Remove(this);
                this.DestroyHandle();
                // base.Dispose() is Component.Dispose, which calls the virtual Dispose(bool), so
                // this class's override still frees the cursor, font, format and image. Everything
                // after this line works through the captured ParentControl.
                base.Dispose();
                ParentControl.BstgRecalcControls();
                ParentControl.SetControlMinimumSize();
                if (ParentControl is BstgView)
                {
                    ((BstgView)ParentControl).RecalcLeftPanelWidth();
                }

                // When a column becomes empty, it is shrunk to zero size and zero child width, and
                // its tab re-divides the column space.
                if (ParentControl.ControlsCount == 0)
                {
                    if (ParentControl is BstgFirstColumn || ParentControl is BstgSecondColumn)
                    {
                        ParentControl.MinimumSize = new Size(0, 0);
                        ParentControl.Size = ParentControl.MinimumSize;
                        ParentControl.MinimumChildControlsWidth = 0;
                        if (ParentControl is BstgFirstColumn)
                        {
                            ((BstgFirstColumn)ParentControl).ParentBstgTab.ResizeColums();
                        }
                        else if (ParentControl is BstgSecondColumn)
                        {
                            ((BstgSecondColumn)ParentControl).ParentBstgTab.ResizeColums();
                        }
                    }
                }

                // Items that take part in primary-item sizing are primary menus, regular buttons
                // and large group buttons. When one is removed, the group's primary slot is
                // cleared and primary item sizes are recomputed across the owning tab.
                if (this is BstgPrimaryMenu || this is BstgRegularButton ||
                    (this is BstgGroupButton && ((BstgGroupButton)this).Style == BstgGroupButtonStyles.Large))
                {
                    if (ParentControl is BstgGroupPrimaryItem)
                    {
                        ((BstgGroupPrimaryItem)ParentControl).PrimaryItem = null;
                    }
                    // ResetActivated is raised around the reset, so any nested call that reaches
                    // this point while it is set skips the reset. This branch reads
                    // ParentBstgView, so it expects a backstage host.
                    if (ParentTab != null && !this.ParentBstgView.ResetActivated)
                    {
                        this.ParentBstgView.ResetActivated = true;
                        ParentTab.ReSetPrimaryItemsMinimumSize();
                        this.ParentBstgView.ResetActivated = false;
                    }
                    // The parent and the grandparent are both resized, because a primary item's
                    // size feeds into the size of the enclosing group.
                    ParentControl.SetControlSize();
                    ((BstgControl)ParentControl.Parent).SetControlSize();
                    ParentControl.Parent.Invalidate();
                }

                // For ordinary column content, the column's minimum size and width are zeroed and
                // its children's widths re-applied. The tab then resizes its columns, so the
                // column can shrink after losing a wide child.
                if (this is BstgCheckBox || this is BstgComboBox || this is BstgDropDown || this is BstgEditBox ||
                    this is BstgGroupBox || this is BstgGroupButton || this is BstgHyperlink || this is BstgImageControl ||
                    this is BstgLabelControl || this is BstgLayoutContainer || this is BstgRadioGroup || this is BstgRadioGroupItem)
                {
                    BstgControl Column = BstgService.GetFirstIncludeColumn(ParentControl);
                    if (Column != null)
                    {
                        Column.MinimumSize = new Size(0, 0);
                        Column.Width = 0;
                        Column.BstgResetControlsWidth();
                        if (Column is BstgSecondColumn)
                        {
                            ((BstgSecondColumn)Column).ParentBstgTab.ResizeColums();
                        }
                        else if (Column is BstgFirstColumn)
                        {
                            ((BstgFirstColumn)Column).ParentBstgTab.ResizeColums();
                        }
                    }
                }
                else if (this is RibbonTabStrip && ParentControl != null && ParentControl is RibbonTabGroupSection)
                {
                    foreach (BstgControl StripControl in ((RibbonTabStrip)this).StripControls)
                    {
                        if (((RibbonTabGroupSection)ParentControl).LeftControls.Contains(StripControl))
                        {
                            ((RibbonTabGroupSection)ParentControl).LeftControls.Remove(StripControl);
                            ((RibbonTabGroupSection)ParentControl).Controls.Remove(StripControl);
                        }
                    }
                }

                // Ribbon group layout is rebuilt from scratch: locations are cleared, then the
                // minimum size and positions are recomputed, and finally the whole ribbon tab view
                // is recalculated.
                if (ParentControl is RibbonTabGroup)
                {
                    ((RibbonTabGroup)ParentControl).SetControlsLocationsToNull();
                    ((RibbonTabGroup)ParentControl).SetControlMinimumSize();
                    ((RibbonTabGroup)ParentControl).BstgRecalcControls();
                    if (this.ParentRibbonTabView != null)
                    {
                        this.ParentRibbonTabView.BstgRecalcControls();
                    }
                }
                else if (ParentControl is RibbonTabMenuSection)
                {
                    // A control removed from a menu section makes the section's own parent re-lay
                    // out.
                    if (ParentControl.Parent != null)
                    {
                        ((BstgControl)ParentControl.Parent).BstgRecalcControls();
                    }
                }
                else if (ParentControl is RibbonTabGroupSection || ParentControl is RibbonTabStrip)
                {
                    // When the parent is a strip, this control is also dropped from the strip's
                    // StripControls, and the enclosing section is resized.
                    if (ParentControl is RibbonTabStrip)
                    {
                        if (((RibbonTabStrip)ParentControl).StripControls.Contains(this))
                        {
                            ((RibbonTabStrip)ParentControl).StripControls.Remove(this);
                        }
                        if (ParentControl.Parent != null && ParentControl.Parent is RibbonTabGroupSection)
                        {
                            ((RibbonTabGroupSection)ParentControl.Parent).SetControlMinimumSize();
                            ((RibbonTabGroupSection)ParentControl.Parent).BstgRecalcControls();
                        }
                    }
                    else if (ParentControl is RibbonTabGroupSection)
                    {
                        // When the parent is a section, this control is removed from whichever
                        // strip lists it, and then the section rebuilds its strips. Only the first
                        // strip found is changed.
                        foreach (BstgControl SectionControl in ParentControl.LeftControls)
                        {
                            if (SectionControl is RibbonTabStrip && ((RibbonTabStrip)SectionControl).StripControls.Contains(this))
                            {
                                ((RibbonTabStrip)SectionControl).StripControls.Remove(this);
                                break;
                            }
                        }
                        ((RibbonTabGroupSection)ParentControl).ResetStripControls();
                    }

                    // The nearest ribbon tab group above the parent is then fully re-laid out, and
                    // the tab view after it.
                    List<Type> ControlsTypes = new List<Type>();
                    ControlsTypes.Add(typeof(RibbonTabGroup));
                    BstgControl ControlType = BstgService.GetFirstIncludeParentType(ParentControl, ControlsTypes);
                    if (ControlType != null)
                    {
                        ((RibbonTabGroup)ControlType).SetControlsLocationsToNull();
                        ControlType.SetControlMinimumSize();
                        ControlType.BstgRecalcControls();
                        if (this.ParentRibbonTabView != null)
                        {
                            this.ParentRibbonTabView.BstgRecalcControls();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Empty layout hooks that subclasses override. BstgRecalcControls positions children,
        /// SetControlMinimumSize computes the minimum, and SetControlSize applies a size. Calling
        /// them on a plain base instance does nothing.
        /// </summary>
        internal virtual void SetControlMinimumSize()
        {
        }

        internal virtual void SetControlSize()
        {
        }

        /// <summary>
        /// The default applies MinimumSize as the actual size. Expand calls it for layout
        /// containers and group boxes before SetControlSize.
        /// </summary>
        internal virtual void SetMinimumControlSize()
        {            
            this.Size = this.MinimumSize;
        }

        internal virtual void BstgRecalcControls()
        {
        }

        /// <summary>
        /// Empty menu hooks for popup-style subclasses. The base class neither opens nor closes
        /// anything.
        /// </summary>
        internal virtual void CloseMenu()
        {

        }

        internal virtual void OpenMenu()
        {

        }

        internal virtual void ReOpenMenu()
        {            
        }

        /// <summary>
        /// Reports whether ContainedControl is this control or lies anywhere below it in
        /// LeftControls. Inner lists such as ControlsList, columns or group slots are not followed
        /// unless they also appear in LeftControls.
        /// </summary>
        internal virtual bool ContainsControlInChilds(BstgControl ContainedControl)
        {
            // The cast to object makes this a reference comparison, whatever equality overloads
            // subclasses may add.
            if (ContainedControl == (object)this)
            {
                return true;
            }

            foreach (BstgControl child in this.LeftControls)
            {
                if (child.ContainsControlInChilds(ContainedControl))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the base size when the backstage or ribbon view has DPI scaling turned on.
        /// Otherwise it divides by the display scale, so a size of 10 becomes 8 at 120 DPI and 10
        /// at 96 DPI. The other view kinds are not consulted, so controls hosted in them always
        /// take the division path.
        /// </summary>
        internal float GetFontSizeFromDpi(float BaseSize)
        {
            if (this.ParentBstgView != null)
            {
                if (this.ParentBstgView.EnableDPIScaling)
                {
                    return BaseSize;
                }
            }

            if (this.ParentRibbonView != null)
            {
                if (this.ParentRibbonView.EnableDPIScaling)
                {
                    return BaseSize;
                }
            }

            // CreateGraphics needs a window handle and creates one if the control has none yet.
            // The Graphics object is disposed right after reading DpiX.
            Graphics g = this.CreateGraphics();
            float f = BaseSize * (96f / g.DpiX);
            g.Dispose();
            g = null;
            return f;
        }

        /// <summary>
        /// The opposite of GetFontSizeFromDpi: it returns the base size when scaling is turned off,
        /// and otherwise multiplies by DpiX/96. For example, 22 becomes 27.5 at 120 DPI. As above,
        /// only the backstage and ribbon views can turn scaling off.
        /// </summary>
        internal float GetSizeFromDpi(float BaseSize)
        {
            if (this.ParentBstgView != null)
            {
                if (!this.ParentBstgView.EnableDPIScaling)
                {
                    return BaseSize;
                }
            }

            if (this.ParentRibbonView != null)
            {
                if (!this.ParentRibbonView.EnableDPIScaling)
                {
                    return BaseSize;
                }
            }

            Graphics g = this.CreateGraphics();
            float f = BaseSize * (g.DpiX / 96f);
            g.Dispose();
            g = null;
            return f;
        }

        /// <summary>
        /// Same rule as GetSizeFromDpi, but the result goes through Convert.ToInt32, which rounds
        /// halves to the nearest even number. For example, 22 gives 28 at 120 DPI (from 27.5) and
        /// 33 at 144 DPI.
        /// </summary>
        internal int GetSizeFromDpiInt(float BaseSize)
        {
            if (this.ParentBstgView != null)
            {
                if (!this.ParentBstgView.EnableDPIScaling)
                {
                    return Convert.ToInt32(BaseSize);
                }
            }

            if (this.ParentRibbonView != null)
            {
                if (!this.ParentRibbonView.EnableDPIScaling)
                {
                    return Convert.ToInt32(BaseSize);
                }
            }

            Graphics g = this.CreateGraphics();
            float f = BaseSize * (g.DpiX / 96f);
            g.Dispose();
            g = null;
            return Convert.ToInt32(f);
        }

        /// <summary>
        /// Re-applies each direct child's own sizing. Callers first zero a column's width and
        /// minimum so children are measured against a fresh width.
        /// </summary>
        internal virtual void BstgResetControlsWidth()
        {
            foreach (BstgControl child in this.LeftControls)
            {
                child.SetControlSize();
            }
        }

        /// <summary>
        /// Returns the largest minimum width in the subtree, counting this control's own
        /// MinimumSize.Width. For example, own 50 with children reporting 80 and 120 gives 120. An
        /// empty LeftControls returns the control's own minimum width.
        /// </summary>
        internal virtual int GetMinimumChildControlsWidth()
        {
            int width = this.MinimumSize.Width;
            foreach (BstgControl child in this.LeftControls)
            {
                width = Math.Max(width, child.GetMinimumChildControlsWidth());
            }
            return width;
        }

        /// <summary>
        /// Default drag rules: common backstage content types may swap places with each other, and
        /// group item lists, group boxes and layout containers may accept them as parents.
        /// Subclasses override this to supply their own lists.
        /// </summary>
        protected virtual void FillDragAndDropDefaultsLists()
        {
            this.DragAndDropShuffles.Add(typeof(BstgCheckBox));
            this.DragAndDropShuffles.Add(typeof(BstgComboBox));
            this.DragAndDropShuffles.Add(typeof(BstgDropDown));
            this.DragAndDropShuffles.Add(typeof(BstgEditBox));
            this.DragAndDropShuffles.Add(typeof(BstgGroupBox));
            this.DragAndDropShuffles.Add(typeof(BstgGroupButton));
            this.DragAndDropShuffles.Add(typeof(BstgHyperlink));
            this.DragAndDropShuffles.Add(typeof(BstgImageControl));
            this.DragAndDropShuffles.Add(typeof(BstgLabelControl));
            this.DragAndDropShuffles.Add(typeof(BstgLayoutContainer));
            this.DragAndDropShuffles.Add(typeof(BstgRadioGroup));
            
            this.DragAndDropParents.Add(typeof(BstgGroupBottomItems));
            this.DragAndDropParents.Add(typeof(BstgGroupTopItems));      
            this.DragAndDropParents.Add(typeof(BstgGroupBox));
            this.DragAndDropParents.Add(typeof(BstgLayoutContainer));
        }

        /// <summary>
        /// Counts children where they actually live. Composite types keep theirs in an inner
        /// ControlsList or MainItems, and other controls count their own LeftControls.
        /// BstgControlRemove uses this to detect an emptied column.
        /// </summary>
        public int ControlsCount
        {
            get
            {
                if (this is BstgTaskFormGroupTask)
                {
                    return ((BstgTaskFormGroupTask)this).ControlsList.LeftControls.Count;
                }
                if (this is BstgPrimaryMenu)
                {
                    return ((BstgPrimaryMenu)this).ControlsList.LeftControls.Count;
                }
                if (this is BstgSubMenu)
                {
                    return ((BstgSubMenu)this).ControlsList.LeftControls.Count;
                }
                if (this is BstgComboBox)
                {
                    return ((BstgComboBox)this).ControlsList.LeftControls.Count;
                }
                if (this is BstgDropDown)
                {
                    return ((BstgDropDown)this).ControlsList.LeftControls.Count;
                }
                if (this is RibbonMenuView)
                {
                    return ((RibbonMenuView)this).MainItems.LeftControls.Count;
                }
                if (this is RibbonOfficeMenuView)
                {
                    return ((RibbonOfficeMenuView)this).MainItems.LeftControls.Count;
                }
                return this.LeftControls.Count;
            }
        }

        /// <summary>
        /// Stores a changed caption and then propagates the size change. First this control is
        /// re-measured and, for groups, its children are re-laid out. Then the parent kind decides
        /// which container re-measures: group slots, layout containers, menu item lists, item
        /// containers, popups, ribbon groups, sections or strips. Finally the control's own type
        /// adds its own recalculations. Assigning the same caption does nothing.
        /// </summary>
        public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                if (this.caption != value)
                {
                    this.caption = value;

                    // A ribbon tab group clears its stored child locations first, so the
                    // recalculations below place children from scratch.
                    if (this is RibbonTabGroup)
                    {
                        ((RibbonTabGroup)this).SetControlsLocationsToNull();
                    }
                    this.SetControlMinimumSize();
                    if (this is BstgGroup)
                    {
                        this.BstgRecalcControls();
                    }
                    this.SetControlSize();
                    this.Invalidate();

                    // Tab and fast command captions sit in the backstage view's left panel. A new
                    // caption can change that panel's width, so this branch requires
                    // ParentBstgView to be set.
                    if (this is BstgTab || this is BstgFastCommandButton)
                    {
                        this.ParentBstgView.RecalcLeftPanelWidth();
                        this.ParentBstgView.ResizeBaseRectangles();
                    }

                    if (this.Parent != null)
                    {
                        if (this.Parent is BstgLayoutContainer)
                        {
                            ((BstgLayoutContainer)this.Parent).BstgRecalcControls();
                        }
                        // Inside a group's top, bottom or primary slot, the group itself (the
                        // slot's parent) re-measures, because the slot's size feeds the group's
                        // minimum.
                        if (this.Parent is BstgGroupBottomItems || this.Parent is BstgGroupTopItems || this.Parent is BstgGroupPrimaryItem)
                        {
                            ((BstgControl)this.Parent.Parent).SetControlMinimumSize();
                        }
                        if (this.Parent is BstgGroupBox || this.Parent is BstgLayoutContainer)
                        {
                            ((BstgControl)this.Parent).SetControlMinimumSize();
                        }
                        // Inside a primary menu's items or a menu group, the enclosing primary
                        // menu item list re-measures, however deeply the control is nested.
                        if (this.Parent is BstgPrimaryMenuItems || this.Parent is BstgMenuGroup)
                        {
                            List<Type> ControlsTypes = new List<Type>();
                            ControlsTypes.Add(typeof(BstgPrimaryMenuItems));
                            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                            if (ControlType != null)
                            {
                                ControlType.SetControlMinimumSize();
                            }
                        }

                        if (this.Parent is RibbonMenuItems)
                        {
                            ((RibbonMenuItems)this.Parent).SetControlMinimumSize();
                        }
                        else if (this.Parent is RibbonOfficeMenuItems)
                        {
                            ((RibbonOfficeMenuItems)this.Parent).SetControlMinimumSize();
                        }
                        else if (this.Parent is BstgItemsContainer)
                        {
                            ((BstgControl)this.Parent).SetControlMinimumSize();
                            List<Type> ControlsTypes = new List<Type>();
                            ControlsTypes.Add(typeof(BstgComboBox));
                            ControlsTypes.Add(typeof(BstgDropDown));
                            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                            if (ControlType != null)
                            {
                                ControlType.SetControlMinimumSize();
                            }
                        }
                        else if (this.Parent is CommandBarPopupItems)
                        {
                            ((CommandBarPopupItems)this.Parent).SetControlMinimumSize();
                        }
                        else if (this.Parent is RibbonTabGroup)
                        {
                            ((RibbonTabGroup)this.Parent).SetControlsLocationsToNull();
                            ((BstgControl)this.Parent).SetControlMinimumSize();
                            ((BstgControl)this.Parent).BstgRecalcControls();
                            if (this.ParentRibbonTabView != null)
                            {
                                this.ParentRibbonTabView.BstgRecalcControls();
                            }
                        }
                        else if (this.Parent is RibbonTabMenuItems)
                        {
                            ((BstgControl)this.Parent).SetControlMinimumSize();
                        }
                        else if (this.Parent is RibbonTabMenuSection)
                        {
                            List<Type> ControlsTypes = new List<Type>();
                            ControlsTypes.Add(typeof(RibbonTabMenuItems));
                            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                            if (ControlType != null)
                            {
                                ControlType.SetControlMinimumSize();
                            }
                        }
                        else if (this.Parent is RibbonTabGroupSection || this.Parent is RibbonTabStrip)
                        {
                            ((BstgControl)this.Parent).SetControlMinimumSize();
                            ((BstgControl)this.Parent).BstgRecalcControls();
                            if (this.Parent.Parent != null && this.Parent.Parent is RibbonTabGroupSection)
                            {
                                ((RibbonTabGroupSection)this.Parent.Parent).SetControlMinimumSize();
                                ((RibbonTabGroupSection)this.Parent.Parent).BstgRecalcControls();
                            }
                            List<Type> ControlsTypes = new List<Type>();
                            ControlsTypes.Add(typeof(RibbonTabGroup));
                            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                            if (ControlType != null)
                            {
                                ((RibbonTabGroup)ControlType).SetControlsLocationsToNull();
                                ControlType.SetControlMinimumSize();
                                ControlType.BstgRecalcControls();
                                if (this.ParentRibbonTabView != null)
                                {
                                    this.ParentRibbonTabView.BstgRecalcControls();
                                }
                            }
                        }

                        // The casts here assume a gallery item's parent is the matching gallery
                        // items container. Any other parent makes the cast throw out of the
                        // setter.
                        if (this is RibbonMenuItem)
                        {
                            ((RibbonMenuGalleryItemsContainer)this.Parent).SetControlMinimumSize();
                            ((RibbonMenuGalleryItemsContainer)this.Parent).BstgRecalcControls();
                        }
                        else if (this is RibbonOfficeMenuItem)
                        {
                            ((RibbonOfficeMenuGalleryItemsContainer)this.Parent).SetControlMinimumSize();
                            ((RibbonOfficeMenuGalleryItemsContainer)this.Parent).BstgRecalcControls();
                        }
                        else if (this is RibbonOfficeMenuSeparator)
                        {
                            ((BstgControl)this.Parent).BstgRecalcControls();
                        }
                        else if (this is CommandBarButton || this is CommandBarEditBox || this is CommandBarComboBox || this is CommandBarPopup)
                        {
                            ((BstgControl)this.Parent).BstgRecalcControls();
                        }
                        else if (this is RibbonTabGroup)
                        {
                            this.BstgRecalcControls();
                            if (this.ParentRibbonTabView != null)
                            {
                                this.ParentRibbonTabView.BstgRecalcControls();
                            }
                        }
                        else if (this is RibbonTabButton || this is RibbonTabToggleButton)
                        {
                            // Ribbon tab buttons inside a menu section also re-lay out the section
                            // and the nearest menu item list. An MRU split button owner recomputes
                            // its size, while drop-down and combo box owners only repaint.
                            if (this.Parent != null && this.Parent is RibbonTabMenuSection)
                            {
                                ((BstgControl)this.Parent).BstgRecalcControls();
                                List<Type> ControlsTypes = new List<Type>();
                                ControlsTypes.Add(typeof(RibbonTabMenuItems));
                                BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                                if (ControlType != null)
                                {
                                    ControlType.BstgRecalcControls();
                                    if (((RibbonTabMenuItems)ControlType).ParentMenu is RibbonTabMRUSplitButton)
                                    {
                                        ((RibbonTabMRUSplitButton)((RibbonTabMenuItems)ControlType).ParentMenu).RecalcSize();
                                    }
                                    else if (((RibbonTabMenuItems)ControlType).ParentMenu is RibbonTabDropDown)
                                    {
                                        ((RibbonTabMenuItems)ControlType).ParentMenu.Invalidate();
                                    }
                                    else if (((RibbonTabMenuItems)ControlType).ParentMenu is RibbonTabComboBox)
                                    {
                                        ((RibbonTabMenuItems)ControlType).ParentMenu.Invalidate();
                                    }
                                }
                            }
                        }
                        else if (this is RibbonTabMenuSection)
                        {
                            this.BstgRecalcControls();
                            if (this.Parent != null)
                            {
                                ((BstgControl)this.Parent).BstgRecalcControls();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes only take effect when EnabledStateAllowed is true and the value actually
        /// differs. A radio group repaints all its items, because their look follows the group's
        /// state.
        /// </summary>
        public bool EnabledState
        {
            get
            {
                return this.enabledState;
            }
            set
            {
                if (this.enabledState != value && this.EnabledStateAllowed)
                {
                    this.enabledState = value;
                    this.Invalidate();
                    if (this is BstgRadioGroup)
                    {
                        this.InvalidateChildControls();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the new minimum and, for backstage content types, rebuilds the enclosing column.
        /// The column's minimum and width are zeroed, its children re-sized and the tab's columns
        /// resized, so the column grows or shrinks to fit. Column types are not in this list, so
        /// setting the column's own MinimumSize here does not recurse.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                base.MinimumSize = value;

                if (this is BstgPrimaryMenu || this is BstgRegularButton || this is BstgCheckBox || this is BstgComboBox ||
                    this is BstgDropDown || this is BstgEditBox || this is BstgGroupBox || this is BstgGroupButton ||
                    this is BstgHyperlink || this is BstgImageControl || this is BstgLabelControl || this is BstgLayoutContainer ||
                    this is BstgRadioGroup || this is BstgRadioGroupItem)
                {
                    BstgControl Column = BstgService.GetFirstIncludeColumn(this);
                    if (Column != null)
                    {
                        Column.MinimumSize = new Size(0, 0);
                        Column.Width = 0;
                        Column.BstgResetControlsWidth();
                        if (Column is BstgSecondColumn)
                        {
                            ((BstgSecondColumn)Column).ParentBstgTab.ResizeColums();
                        }
                        else if (Column is BstgFirstColumn)
                        {
                            ((BstgFirstColumn)Column).ParentBstgTab.ResizeColums();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Buttons, toggle buttons and flyout anchors placed in a RibbonTabMenuSection report the
        /// section's mode. Everywhere else the control's own stored value is used.
        /// </summary>
        public RibbonTabDisplayMode DisplayMode
        {
            get
            {
                if (this is RibbonTabButton || this is RibbonTabToggleButton || this is RibbonTabFlyoutAnchor)
                {
                    if (this.Parent != null && this.Parent is RibbonTabMenuSection)
                    {
                        return ((RibbonTabMenuSection)this.Parent).DisplayMode;
                    }
                }
                return this.displayMode;
            }
            set
            {
                // The comparison uses the stored field, not the effective value from the getter.
                // Setting a section-hosted button to its section's mode still counts as a change
                // if its own field differs.
                if (this.displayMode != value)
                {
                    this.displayMode = value;
                    this.SetControlMinimumSize();

                    // A menu section resets its items' sizes, while any other control asks its
                    // parent to reposition children.
                    if (this is RibbonTabMenuSection)
                    {
                        ((RibbonTabMenuSection)this).BstgResetItemSizes();
                    }
                    else if (this.Parent != null)
                    {
                        ((BstgControl)this.Parent).BstgRecalcControls();
                    }

                    if (this.Parent != null && this.Parent is RibbonTabGroup)
                    {
                        ((RibbonTabGroup)this.Parent).SetControlsLocationsToNull();
                        ((RibbonTabGroup)this.Parent).SetControlMinimumSize();
                        ((RibbonTabGroup)this.Parent).BstgRecalcControls();
                        if (this.ParentRibbonTabView != null)
                        {
                            this.ParentRibbonTabView.BstgRecalcControls();
                        }
                    }

                    if (this.Parent != null)
                    {
                        if (this.Parent is RibbonTabGroupSection || this.Parent is RibbonTabStrip)
                        {
                            ((BstgControl)this.Parent).SetControlMinimumSize();
                            ((BstgControl)this.Parent).BstgRecalcControls();
                            if (this.Parent.Parent != null && this.Parent.Parent is RibbonTabGroupSection)
                            {
                                ((RibbonTabGroupSection)this.Parent.Parent).SetControlMinimumSize();
                                ((RibbonTabGroupSection)this.Parent.Parent).BstgRecalcControls();
                            }
                            List<Type> ControlsTypes = new List<Type>();
                            ControlsTypes.Add(typeof(RibbonTabGroup));
                            BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                            if (ControlType != null)
                            {
                                ((RibbonTabGroup)ControlType).SetControlsLocationsToNull();
                                ControlType.SetControlMinimumSize();
                                ControlType.BstgRecalcControls();
                                if (this.ParentRibbonTabView != null)
                                {
                                    this.ParentRibbonTabView.BstgRecalcControls();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The setter keeps a private copy of the assigned image, so the caller may dispose the
        /// original afterwards. Null clears the image. Image-bearing types then re-measure, gallery
        /// items make their container re-lay out, and a few types reposition siblings or repaint an
        /// owning MRU split button.
        /// </summary>
        public Image image
        {
            get
            {
                return this.ImageLeft;
            }
            set
            {
                if (value != null)
                {
                    this.ImageLeft = new Bitmap(value.Width, value.Height);
                    Graphics g = Graphics.FromImage(this.ImageLeft);
                    // The source rectangle has the same pixel size as the new bitmap, so the copy
                    // is one-to-one, with no scaling from the source's DPI.
                    g.DrawImage(value, 0, 0, new Rectangle(0, 0, this.ImageLeft.Width, this.ImageLeft.Height), GraphicsUnit.Pixel);
                    g.Dispose();
                }
                else
                {
                    this.ImageLeft = null;
                }

                if (this is BstgRegularButton || this is BstgGroupButton || this is BstgHyperlink || this is BstgImageControl ||
                    this is RibbonMenuItem || this is RibbonOfficeMenuItem || this is RibbonTabLabel)
                {
                    this.SetControlMinimumSize();
                    if (this is RibbonMenuItem)
                    {
                        this.SetControlSize();
                    }
                    else if (this is RibbonOfficeMenuItem)
                    {
                        this.SetControlSize();
                    }
                }

                if (this is RibbonMenuItem)
                {
                    if (this.Parent != null)
                    {
                        ((RibbonMenuGalleryItemsContainer)this.Parent).SetControlMinimumSize();
                    }
                    if (this.Parent != null)
                    {
                        ((RibbonMenuGalleryItemsContainer)this.Parent).BstgRecalcControls();
                    }
                }
                else if (this is RibbonOfficeMenuItem)
                {
                    if (this.Parent != null)
                    {
                        ((RibbonOfficeMenuGalleryItemsContainer)this.Parent).SetControlMinimumSize();
                    }
                    if (this.Parent != null)
                    {
                        ((RibbonOfficeMenuGalleryItemsContainer)this.Parent).BstgRecalcControls();
                    }
                }

                // Group buttons, hyperlinks, image controls and menu items are laid out by their
                // parent, so the parent repositions its children after the image size changes.
                if (this is BstgGroupButton || this is BstgHyperlink || this is BstgImageControl || this is RibbonMenuItem)
                {
                    if (this.Parent != null)
                    {
                        ((BstgControl)this.Parent).BstgRecalcControls();
                    }
                }
                else if (this is RibbonTabButton || this is RibbonTabToggleButton)
                {
                    if (this.Parent != null && this.Parent is RibbonTabMenuSection)
                    {
                        List<Type> ControlsTypes = new List<Type>();
                        ControlsTypes.Add(typeof(RibbonTabMenuItems));
                        BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                        if (ControlType != null && ((RibbonTabMenuItems)ControlType).ParentMenu is RibbonTabMRUSplitButton)
                        {
                            ((RibbonTabMenuItems)ControlType).ParentMenu.Invalidate();
                        }
                    }
                }

                this.Invalidate();
            }
        }

        /// <summary>
        /// Stores a changed description only when HelperTextAllowed is true, then resizes according
        /// to type. Backstage groups re-measure and re-lay out, task form tasks resize all tasks in
        /// their group, and ribbon menu types re-measure and make their parent re-lay out.
        /// Enclosing menu lists then re-measure.
        /// </summary>
        public string HelperText
        {
            set
            {
                if (this.helperText != value && this.HelperTextAllowed)
                {
                   this.helperText = value;
                   
                   if (this is BstgTaskGroup)
                   {
                       ((BstgTaskGroup)this).SetControlMinimumSize();
                   }
                   else if (this is BstgGroup)
                   {
                       ((BstgGroup)this).SetControlMinimumSize();
                       ((BstgGroup)this).BstgRecalcControls();
                       ((BstgGroup)this).SetControlSize();
                   }
                   else if (this is BstgTaskFormGroupTask)
                   {
                       ((BstgTaskFormGroupTask)this).ParentBstgTaskFormGroup.SetCurrentTaskSizesToTaskSizes();
                   }

                   // For these ribbon types the parent is cast and used without a null check, so
                   // the control must already be placed in a parent.
                   if (this is RibbonMenuButton || this is RibbonMenuCheckBox || this is RibbonMenuGallery ||
                       this is RibbonMenuItems || this is RibbonMenuSplitButton || this is RibbonOfficeMenuButton ||
                       this is RibbonOfficeMenuCheckBox || this is RibbonOfficeMenuSplitButton || this is RibbonTabButton ||
                       this is RibbonTabToggleButton)
                   {
                       this.SetControlMinimumSize();
                       ((BstgControl)this.Parent).BstgRecalcControls();
                       this.Parent.Invalidate();
                   }

                   this.Invalidate();

                   if (this.Parent != null)
                   {
                       if (this.Parent is BstgPrimaryMenuItems || this.Parent is BstgMenuGroup)
                       {
                           this.SetControlMinimumSize();
                           ((BstgControl)this.Parent).BstgRecalcControls();
                           List<Type> ControlsTypes = new List<Type>();
                           ControlsTypes.Add(typeof(BstgPrimaryMenuItems));                           
                           BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                           if (ControlType != null)
                           {
                               ControlType.SetControlMinimumSize();
                           }
                       }
                       else if (this.Parent is RibbonTabMenuSection)
                       {
                           List<Type> ControlsTypes = new List<Type>();
                           ControlsTypes.Add(typeof(RibbonTabMenuItems));
                           BstgControl ControlType = BstgService.GetFirstIncludeParentType(this, ControlsTypes);
                           if (ControlType != null)
                           {
                               ControlType.SetControlMinimumSize();
                           }
                       }
                   }
                }
            }
            get
            {
                return this.helperText;
            }
        }

        /// <summary>
        /// Changes only apply when CheckedStateAllowed is true. Checking a tab hides the previously
        /// checked tab's contents, unchecks all others, and rebuilds and shows this tab's columns.
        /// Checking a task shows its controls, but only while the task is visible. Unchecking just
        /// clears the flag. Every applied change ends with a repaint.
        /// </summary>
        public bool Checked
        {
            get
            {
                return this.CheckedState;
            }
            set
            {
                if (CheckedStateAllowed)
                {
                    if (value && !this.CheckedState)
                    {
                        if (this is BstgTab)
                        {
                            try
                            {
                                if (this.ParentBstgView.LastCheckedLeftControl != null)
                                {
                                    if (this.ParentBstgView.LastCheckedLeftControl is BstgTab)
                                    {
                                        ((BstgTab)this.ParentBstgView.LastCheckedLeftControl).SetVisibleChildControls(false);
                                    }
                                }
                                // UncheckAll runs before this tab is recorded as last checked, so
                                // at most one tab stays checked.
                                this.ParentBstgView.UncheckAll();
                                this.ParentBstgView.LastCheckedLeftControl = this;
                                if (this is BstgTab)
                                {
                                    ((BstgTab)this).FirstColumn.MinimumSize = new Size(0, 0);
                                    ((BstgTab)this).SecondColumn.MinimumSize = new Size(0, 0);
                                    ((BstgTab)this).FirstColumn.Width = 0;
                                    ((BstgTab)this).SecondColumn.Width = 0;
                                    this.ParentBstgView.ResizeBaseRectangles();
                                    ((BstgTab)this).ResizeColums();
                                    // If showing the tab's contents makes the vertical scrollbar
                                    // appear, the columns are sized again with ScrollVisible
                                    // raised during ResizeColums, so they fit the narrower client
                                    // area.
                                    bool BeforeSet = this.ParentBstgView.VerticalScroll.Visible;
                                    ((BstgTab)this).SetVisibleChildControls(true);                                    
                                    if (!BeforeSet && this.ParentBstgView.VerticalScroll.Visible)
                                    {
                                        ((BstgTab)this).FirstColumn.MinimumSize = new Size(0, 0);
                                        ((BstgTab)this).SecondColumn.MinimumSize = new Size(0, 0);
                                        ((BstgTab)this).FirstColumn.Width = 0;
                                        ((BstgTab)this).SecondColumn.Width = 0;
                                        ((BstgTab)this).FirstColumn.BstgResetControlsWidth();
                                        ((BstgTab)this).SecondColumn.BstgResetControlsWidth();
                                        ((BstgTab)this).ScrollVisible = true;
                                        ((BstgTab)this).ResizeColums();
                                        ((BstgTab)this).ScrollVisible = false;
                                    }
                                    ((BstgTab)this).FirstColumn.ResizeHeightChildControls();
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (this is BstgTaskFormGroupTask)
                        {
                            // An invisible task ignores the request and returns without storing
                            // the value or repainting.
                            if (this.Visible)
                            {
                                this.CheckedState = value;
                                ((BstgTaskFormGroupCategory)this.Parent).ParentBstgTaskFormGroup.BstgUncheckAll();
                                ((BstgTaskFormGroupTask)this).ControlsList.Visible = true;
                                ((BstgTaskFormGroupTask)this).ParentBstgFirstColumn.MinimumSize = new Size(0, 0);
                                ((BstgTaskFormGroupTask)this).ParentBstgFirstColumn.Width = 0;
                                ((BstgTaskFormGroupTask)this).ParentBstgFirstColumn.BstgResetControlsWidth();
                                ((BstgTaskFormGroupTask)this).ParentBstgFirstColumn.ParentBstgTab.ResizeColums();
                            }
                            else
                            {
                                return;
                            }
                        }
                        this.CheckedState = value;
                    }
                    else if (!value && this.CheckedState)
                    {
                        this.CheckedState = value;
                    }
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Stores a changed expand mode and re-applies size for types that use it. Layout
        /// containers and group boxes first reset to their minimum, so an expanded container can
        /// shrink back.
        /// </summary>
        public ExpandEnum Expand
        {
            set
            {
                if (this.expand != value)
                {
                    this.expand = value;
                                        
                    if (this is BstgEditBox || this is BstgComboBox || this is BstgGroupButton || this is BstgDropDown)
                    {
                        this.SetControlSize();
                    }
                    else if (this is BstgLayoutContainer || this is BstgGroupBox)
                    {
                        this.SetMinimumControlSize();
                        this.SetControlSize();
                    }                    
                }
            }
            get
            {
                return this.expand;
            }
        }

        /// <summary>
        /// Besides storing the ID, a tab or group allocates IDs for its built-in parts by
        /// pre-incrementing the backstage view's OccupiedID. For example, with OccupiedID at 10, a
        /// tab's columns get 11 and 12; a group's primary, top and bottom slots get 11, 12 and 13.
        /// This requires ParentBstgView to be set for tabs and groups.
        /// </summary>
        public int ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
                int TempValue;
                if (this is BstgTab)
                {
                    BstgFirstColumn FirstColumn = ((BstgTab)this).FirstColumn;
                    TempValue = ++(ParentBstgView.OccupiedID);
                    FirstColumn.ID = TempValue;
                    BstgSecondColumn SecondColumn = ((BstgTab)this).SecondColumn;
                    TempValue = ++(ParentBstgView.OccupiedID);
                    SecondColumn.ID = TempValue;
                }
                else if (this is BstgGroup)
                {
                    BstgGroupPrimaryItem PrimaryItem = ((BstgGroup)this).PrimaryItem;
                    TempValue = ++(ParentBstgView.OccupiedID);
                    PrimaryItem.ID = TempValue;
                    BstgGroupTopItems TopItems = ((BstgGroup)this).TopItems;
                    TempValue = ++(ParentBstgView.OccupiedID);
                    TopItems.ID = TempValue;
                    BstgGroupBottomItems BottomItems = ((BstgGroup)this).BottomItems;
                    TempValue = ++(ParentBstgView.OccupiedID);
                    BottomItems.ID = TempValue;
                }
            }
        }

        /// <summary>
        /// When visibility changes, the parent repositions its children, except for views and drag
        /// preview lines. Tabs and fast command buttons recompute the backstage left panel width,
        /// and hiding a tab also hides its contents. A task's control list follows the task's
        /// visibility while the task is checked, and is hidden with an unchecked task.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (this.Parent != null)
            {
                if (!(this is BstgView) && !(this is RibbonMenuView) && !(this is RibbonOfficeMenuView)
                    && !(this is RibbonQATView) && !(this is CommandBarView) && !(this is MainMenuView)
                    && !(this is ContextMenuView) && !(this is RibbonTabView)
                    && !(this is RibbonTabDragDropLine) && !(this is BstgDragDropLine))
                {
                    ((BstgControl)this.Parent).BstgRecalcControls();
                }

                if (this is BstgTab || this is BstgFastCommandButton)
                {
                    ((BstgView)this.Parent).RecalcLeftPanelWidth();
                    if (this is BstgTab && !this.Visible)
                    {
                        ((BstgTab)this).SetVisibleChildControls(false);
                    }
                }

                if (this is BstgTaskFormGroupTask)
                {
                    if (this.Checked)
                    {
                        ((BstgTaskFormGroupTask)this).ControlsList.Visible = this.Visible;
                    }
                    else
                    {
                        if (!this.Visible)
                        {
                            ((BstgTaskFormGroupTask)this).ControlsList.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Controls inside a ribbon tab group repaint after moving, since their look can depend on
        /// where they sit.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            if (this.ParentRibbonTabView != null && this.Parent != null)
            {
                if (this.Parent is RibbonTabGroup)
                {
                    this.Invalidate();
                }
            }

            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Returns the widest primary-sized control in the list. That covers primary items of
        /// groups and large group buttons, and children are searched through
        /// GetMaximumPrimaryItemWidth. For example, a group with a primary item of minimum width 90
        /// and a large button of width 70 gives 90. An empty list gives 0.
        /// </summary>
        private int GetMaxPrimaryItemFromLeftControls(List<BstgControl> InLeftControls)
        {
            int MaxWidth = 0;

            foreach (BstgControl ChildControl in InLeftControls)
            {
                if (ChildControl is BstgGroup)
                {
                    if (((BstgGroup)ChildControl).PrimaryItem != null)
                    {
                        if (((BstgGroup)ChildControl).PrimaryItem.PrimaryItem != null)
                        {
                            BstgControl PrimaryControl = ((BstgGroup)ChildControl).PrimaryItem.PrimaryItem;
                            if (PrimaryControl != null)
                            {
                                if (PrimaryControl.MinimumSize.Width > MaxWidth)
                                {
                                    MaxWidth = PrimaryControl.MinimumSize.Width;
                                }
                            }
                        }
                    }                    
                }
                else if (ChildControl is BstgGroupButton)
                {
                    if (((BstgGroupButton)ChildControl).Style == BstgGroupButtonStyles.Large)
                    {
                        MaxWidth = Math.Max(MaxWidth, ChildControl.MinimumSize.Width);
                    }
                }

                MaxWidth = Math.Max(MaxWidth, ChildControl.GetMaximumPrimaryItemWidth());
            }
            return MaxWidth;
        }

        /// <summary>
        /// Chooses which child lists to scan for the current type: both tab columns, the task's
        /// control list, the group's top and bottom items, or else LeftControls. The group's
        /// primary slot is not scanned at this level.
        /// </summary>
        internal int GetMaximumPrimaryItemWidth()
        {
            int MaxPrimaryWidth = 0;
            if (this is BstgTab)
            {
                MaxPrimaryWidth = Math.Max(MaxPrimaryWidth, GetMaxPrimaryItemFromLeftControls(((BstgTab)this).FirstColumn.LeftControls));
                MaxPrimaryWidth = Math.Max(MaxPrimaryWidth, GetMaxPrimaryItemFromLeftControls(((BstgTab)this).SecondColumn.LeftControls));
            }
            else if (this is BstgTaskFormGroupTask)
            {
                MaxPrimaryWidth = Math.Max(MaxPrimaryWidth, GetMaxPrimaryItemFromLeftControls(((BstgTaskFormGroupTask)this).ControlsList.LeftControls));
            }
            else if (this is BstgGroup)
            {
                MaxPrimaryWidth = Math.Max(MaxPrimaryWidth, GetMaxPrimaryItemFromLeftControls(((BstgGroup)this).TopItems.LeftControls));
                MaxPrimaryWidth = Math.Max(MaxPrimaryWidth, GetMaxPrimaryItemFromLeftControls(((BstgGroup)this).BottomItems.LeftControls));
            }
            else
            {
                MaxPrimaryWidth = Math.Max(MaxPrimaryWidth, GetMaxPrimaryItemFromLeftControls(this.LeftControls));
            }
            return MaxPrimaryWidth;
        }

        /// <summary>
        /// Re-applies sizing to primary-sized controls in the list. Primary items of groups are
        /// re-sized and their groups re-laid out and repainted, and large group buttons are
        /// re-sized. The walk then recurses through ReSetPrimaryItemsMinimumSize.
        /// </summary>
        private void SetMaxPrimaryItemFromLeftControls(List<BstgControl> InLeftControls)
        {
            foreach (BstgControl ChildControl in InLeftControls)
            {
                if (ChildControl is BstgGroup)
                {
                    if (((BstgGroup)ChildControl).PrimaryItem != null)
                    {
                        if (((BstgGroup)ChildControl).PrimaryItem.PrimaryItem != null)
                        {
                            BstgControl PrimaryControl = ((BstgGroup)ChildControl).PrimaryItem.PrimaryItem;
                            if (PrimaryControl != null)
                            {
                                PrimaryControl.SetControlSize();
                            }
                        }
                    }

                    ChildControl.BstgRecalcControls();
                    ChildControl.SetControlSize();
                    ChildControl.Invalidate();
                }
                else if (ChildControl is BstgGroupButton)
                {
                    if (((BstgGroupButton)ChildControl).Style == BstgGroupButtonStyles.Large)
                    {
                        ChildControl.SetControlSize();
                    }
                }
                ChildControl.ReSetPrimaryItemsMinimumSize();
            }
        }

        /// <summary>
        /// Uses the same list selection as GetMaximumPrimaryItemWidth and re-applies sizing over
        /// it.
        /// </summary>
        internal void ReSetPrimaryItemsMinimumSize()
        {
            if (this is BstgTab)
            {
                SetMaxPrimaryItemFromLeftControls(((BstgTab)this).FirstColumn.LeftControls);
                SetMaxPrimaryItemFromLeftControls(((BstgTab)this).SecondColumn.LeftControls);
            }
            else if (this is BstgTaskFormGroupTask)
            {
                SetMaxPrimaryItemFromLeftControls(((BstgTaskFormGroupTask)this).ControlsList.LeftControls);
            }
            else if (this is BstgGroup)
            {
                SetMaxPrimaryItemFromLeftControls(((BstgGroup)this).TopItems.LeftControls);
                SetMaxPrimaryItemFromLeftControls(((BstgGroup)this).BottomItems.LeftControls);
            }
            else
            {
                SetMaxPrimaryItemFromLeftControls(this.LeftControls);
            }
        }        

        /// <summary>
        /// In a backstage view, a size change repaints the control so the selection frame is
        /// redrawn at the new bounds.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            if (this.ParentBstgView != null)
            {
                this.Invalidate();
            }
            base.OnClientSizeChanged(e);
        }

        /// <summary>
        /// Hit-tests by height only. It returns the first child whose Bottom is below the point's
        /// Y, and ignores X. For example, with children bottoms at 20, 45 and 70, a Y of 30 gives
        /// the second child and a Y of 70 or more gives null. This expects LeftControls to be in
        /// top-to-bottom order.
        /// </summary>
        internal BstgControl GetControlByPoint(Point point)
        {
            foreach (BstgControl child in this.LeftControls)
            {
                if (child.Bottom > point.Y)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the whole LeftControls tree. Any ribbon combo box, drop-down or MRU split button
        /// whose stored SelectedItemID matches the changed control's ID gets that control as its
        /// SelectedItem. A spinner likewise gets its DefaultUnit. This completes references that
        /// UpdateControlProperty stored as bare IDs before the item existed.
        /// </summary>
        protected virtual void SetSelectedItemPropertyByID(BstgControl ChangedControl)
        {            
            foreach (BstgControl child in this.LeftControls)
            {
                if (child is RibbonTabComboBox)
                {
                    if (((RibbonTabComboBox)child).SelectedItemID == ChangedControl.ID)
                    {
                        ((RibbonTabComboBox)child).SelectedItem = ChangedControl;
                    }
                }
                else if (child is RibbonTabDropDown)
                {
                    if (((RibbonTabDropDown)child).SelectedItemID == ChangedControl.ID)
                    {
                        ((RibbonTabDropDown)child).SelectedItem = ChangedControl;
                    }
                }
                else if (child is RibbonTabMRUSplitButton)
                {
                    if (((RibbonTabMRUSplitButton)child).SelectedItemID == ChangedControl.ID)
                    {
                        ((RibbonTabMRUSplitButton)child).SelectedItem = ChangedControl;
                    }
                }
                else if (child is RibbonTabSpinner)
                {
                    if (ChangedControl is RibbonTabSpinnerUnit)
                    {
                        if (((RibbonTabSpinner)child).DefaultUnitID == ChangedControl.ID)
                        {
                            ((RibbonTabSpinner)child).DefaultUnit = ((RibbonTabSpinnerUnit)ChangedControl);
                        }
                    }
                }
                child.SetSelectedItemPropertyByID(ChangedControl);                
            }
        }

        /// <summary>
        /// Depth-first search that returns the first control with the given ID, or null. It checks,
        /// in order: this control, a view's pool of added controls, type-specific inner lists
        /// (ribbon, office menu, command bar, backstage and ribbon tab composites), and then each
        /// LeftControls child with its columns, task list, group slots and submenu list. If an ID
        /// occurs twice, the first in this order wins.
        /// </summary>
        public BstgControl GetControlByID(int controlId)
        {
            if (this.ID == controlId)
            {
                return this;
            }

            BstgControl retVal = null;

            // Views search their AddedControls first. AddControl without a parent registers new,
            // still unparented controls there, so they can be found before they are placed.
            if (this is BstgView)
            {
                foreach (BstgControl child in ((BstgView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonMenuView)
            {
                foreach (BstgControl child in ((RibbonMenuView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonOfficeMenuView)
            {
                foreach (BstgControl child in ((RibbonOfficeMenuView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonQATView)
            {
                foreach (BstgControl child in ((RibbonQATView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is CommandBarView)
            {
                foreach (BstgControl child in ((CommandBarView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is MainMenuView)
            {
                foreach (BstgControl child in ((MainMenuView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is ContextMenuView)
            {
                foreach (BstgControl child in ((ContextMenuView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonTabView)
            {
                foreach (BstgControl child in ((RibbonTabView)this).AddedControls)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }

            // These inner ribbon menu lists are searched only when this control's ParentRibbonView
            // is set. GetControlID searches the same lists without that condition.
            if (this.ParentRibbonView != null)
            {
                if (this is RibbonMenuView)
                {
                    retVal = ((RibbonMenuView)this).MainItems.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                if (this is RibbonMenuSplitButton && ((RibbonMenuSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonMenuSplitButton)this).ControlsList.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                if (this is RibbonMenuItems && ((RibbonMenuItems)this).ControlsList != null)
                {
                    retVal = ((RibbonMenuItems)this).ControlsList.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                if (this is RibbonMenuGallery)
                {
                    if (((RibbonMenuGallery)this).ControlsList != null)
                    {
                        retVal = ((RibbonMenuGallery)this).ControlsList.GetControlByID(controlId);
                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }                    
                    if (((RibbonMenuGallery)this).ItemsContainer != null)
                    {
                        retVal = ((RibbonMenuGallery)this).ItemsContainer.GetControlByID(controlId);
                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }
                }
            }
            else if (this.ParentOfficeMenuView != null)
            {
                if (this is RibbonOfficeMenuView)
                {
                    retVal = ((RibbonOfficeMenuView)this).MainItems.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                if (this is RibbonOfficeMenuSplitButton && ((RibbonOfficeMenuSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonOfficeMenuSplitButton)this).ControlsList.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                if (this is RibbonOfficeMenuItems && ((RibbonOfficeMenuItems)this).ControlsList != null)
                {
                    retVal = ((RibbonOfficeMenuItems)this).ControlsList.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                if (this is RibbonOfficeMenuGallery)
                {
                    if (((RibbonOfficeMenuGallery)this).ControlsList != null)
                    {
                        retVal = ((RibbonOfficeMenuGallery)this).ControlsList.GetControlByID(controlId);
                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }                    
                    if (((RibbonOfficeMenuGallery)this).ItemsContainer != null)
                    {
                        retVal = ((RibbonOfficeMenuGallery)this).ItemsContainer.GetControlByID(controlId);
                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }
                }
            }
            else if (this.ParentCommandBarView != null || this.ParentMainMenuView != null || this.ParentContextMenuView != null)
            {
                if (this is ContextMenuView)
                {
                    retVal = ((ContextMenuView)this).MainItems.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                else if (this is CommandBarPopup && ((CommandBarPopup)this).ControlsList != null)
                {
                    retVal = ((CommandBarPopup)this).ControlsList.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }

            if (this is BstgPrimaryMenu)
            {
                retVal = ((BstgPrimaryMenu)this).ControlsList.GetControlByID(controlId);
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is BstgSubMenu)
            {
                if (((BstgSubMenu)this).ControlsList != null)
                {
                    retVal = ((BstgSubMenu)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is BstgComboBox)
            {
                if (((BstgComboBox)this).ControlsList != null)
                {
                    retVal = ((BstgComboBox)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is BstgDropDown)
            {
                if (((BstgDropDown)this).ControlsList != null)
                {
                    retVal = ((BstgDropDown)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is RibbonTabSplitButton)
            {
                if (((RibbonTabSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonTabSplitButton)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is RibbonTabMRUSplitButton)
            {
                if (((RibbonTabMRUSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonTabMRUSplitButton)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is RibbonTabDropDown)
            {
                if (((RibbonTabDropDown)this).ControlsList != null)
                {
                    retVal = ((RibbonTabDropDown)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is RibbonTabComboBox)
            {
                if (((RibbonTabComboBox)this).ControlsList != null)
                {
                    retVal = ((RibbonTabComboBox)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }
            else if (this is RibbonTabFlyoutAnchor)
            {
                if (((RibbonTabFlyoutAnchor)this).ControlsList != null)
                {
                    retVal = ((RibbonTabFlyoutAnchor)this).ControlsList.GetControlByID(controlId);
                }
                if (retVal != null)
                {
                    return retVal;
                }
            }

            // Each child is searched recursively first. The explicit composite checks that follow
            // search the columns, task list and group slots again.
            foreach (BstgControl child in this.LeftControls)
            {
                if (child != null)
                {
                    retVal = child.GetControlByID(controlId);
                    if (retVal != null)
                    {
                        return retVal;
                    }

                    if (child is BstgTab)
                    {
                        retVal = ((BstgTab)child).FirstColumn.GetControlByID(controlId);
                        if (retVal != null)
                        {
                            return retVal;
                        }
                        retVal = ((BstgTab)child).SecondColumn.GetControlByID(controlId);
                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }

                    if (child is BstgTaskFormGroupTask)
                    {
                        retVal = ((BstgTaskFormGroupTask)child).ControlsList.GetControlByID(controlId);
                    }

                    if (retVal != null)
                    {
                        return retVal;
                    }

                    if (child is BstgGroup)
                    {                        
                        if (((BstgGroup)child).PrimaryItem != null)
                        {
                            retVal = ((BstgGroup)child).PrimaryItem.GetControlByID(controlId);
                            if (retVal != null)
                            {
                                return retVal;
                            }

                            if (((BstgGroup)child).PrimaryItem.PrimaryItem != null)
                            {
                                retVal = ((BstgGroup)child).PrimaryItem.PrimaryItem.GetControlByID(controlId);
                                if (retVal != null)
                                {
                                    return retVal;
                                }
                            }
                        }

                        retVal = ((BstgGroup)child).TopItems.GetControlByID(controlId);
                        if (retVal != null)
                        {
                            return retVal;
                        }
                        retVal = ((BstgGroup)child).BottomItems.GetControlByID(controlId);

                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }
                    if (child is BstgSubMenu)
                    {
                        if (((BstgSubMenu)child).ControlsList != null)
                        {
                            retVal = ((BstgSubMenu)child).ControlsList.GetControlByID(controlId);
                        }

                        if (retVal != null)
                        {
                            return retVal;
                        }
                    }
                }
            } 
            
            return null;
        }

        /// <summary>
        /// The reverse of GetControlByID: it finds the given instance and returns its ID, or -1 if
        /// it is not in the tree. Because a hit is recognised by a result other than -1, a control
        /// whose ID is still -1 looks like a miss, and the search continues past it.
        /// </summary>
        public int GetControlID(BstgControl BackstageControl)
        {
            int retVal = -1;

            if (this == BackstageControl)
            {
                return this.ID;
            }

            if (this is BstgView)
            {
                foreach (BstgControl child in ((BstgView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonMenuView)
            {
                foreach (BstgControl child in ((RibbonMenuView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonOfficeMenuView)
            {
                foreach (BstgControl child in ((RibbonOfficeMenuView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonQATView)
            {
                foreach (BstgControl child in ((RibbonQATView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is CommandBarView)
            {
                foreach (BstgControl child in ((CommandBarView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is MainMenuView)
            {
                foreach (BstgControl child in ((MainMenuView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is  ContextMenuView)
            {
                foreach (BstgControl child in ((ContextMenuView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonTabView)
            {
                foreach (BstgControl child in ((RibbonTabView)this).AddedControls)
                {
                    retVal = child.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }

            // Unlike GetControlByID, these inner-list branches do not depend on which parent view
            // is assigned.
            if (this is RibbonMenuView)
            {
                retVal = ((RibbonMenuView)this).MainItems.GetControlID(BackstageControl);
                if (retVal != -1)
                {
                    return retVal;
                }
            }
            else if (this is RibbonMenuSplitButton)
            {
                if (((RibbonMenuSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonMenuSplitButton)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonMenuItems)
            {
                if (((RibbonMenuItems)this).ControlsList != null)
                {
                    retVal = ((RibbonMenuItems)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonMenuGallery)
            {
                if (((RibbonMenuGallery)this).ControlsList != null)
                {
                    retVal = ((RibbonMenuGallery)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }                
                if (((RibbonMenuGallery)this).ItemsContainer != null)
                {
                    retVal = ((RibbonMenuGallery)this).ItemsContainer.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonOfficeMenuView)
            {
                retVal = ((RibbonOfficeMenuView)this).MainItems.GetControlID(BackstageControl);
                if (retVal != -1)
                {
                    return retVal;
                }
            }
            else if (this is RibbonOfficeMenuSplitButton)
            {
                if (((RibbonOfficeMenuSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonOfficeMenuSplitButton)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonOfficeMenuItems)
            {
                if (((RibbonOfficeMenuItems)this).ControlsList != null)
                {
                    retVal = ((RibbonOfficeMenuItems)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonOfficeMenuGallery)
            {
                if (((RibbonOfficeMenuGallery)this).ControlsList != null)
                {
                    retVal = ((RibbonOfficeMenuGallery)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }                
                if (((RibbonOfficeMenuGallery)this).ItemsContainer != null)
                {
                    retVal = ((RibbonOfficeMenuGallery)this).ItemsContainer.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }

            else if (this is ContextMenuView)
            {
                retVal = ((ContextMenuView)this).MainItems.GetControlID(BackstageControl);
                if (retVal != -1)
                {
                    return retVal;
                }
            }
            else if (this is CommandBarPopup)
            {
                if (((CommandBarPopup)this).ControlsList != null)
                {
                    retVal = ((CommandBarPopup)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonTabSplitButton)
            {
                if (((RibbonTabSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonTabSplitButton)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonTabDropDown)
            {
                if (((RibbonTabDropDown)this).ControlsList != null)
                {
                    retVal = ((RibbonTabDropDown)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonTabComboBox)
            {
                if (((RibbonTabComboBox)this).ControlsList != null)
                {
                    retVal = ((RibbonTabComboBox)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            else if (this is RibbonTabMRUSplitButton)
            {
                if (((RibbonTabMRUSplitButton)this).ControlsList != null)
                {
                    retVal = ((RibbonTabMRUSplitButton)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }            
            else if (this is RibbonTabFlyoutAnchor)
            {
                if (((RibbonTabFlyoutAnchor)this).ControlsList != null)
                {
                    retVal = ((RibbonTabFlyoutAnchor)this).ControlsList.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }                
            }

            if (this is BstgPrimaryMenu)
            {
                retVal = ((BstgPrimaryMenu)this).ControlsList.GetControlID(BackstageControl);
                if (retVal != -1)
                {
                    return retVal;
                }
            }
            else if (this is BstgSubMenu)
            {
                if (((BstgSubMenu)this).ControlsList != null)
                {
                    retVal = ((BstgSubMenu)this).ControlsList.GetControlID(BackstageControl);
                }
                if (retVal != -1)
                {
                    return retVal;
                }
            }
            else if (this is BstgComboBox)
            {
                if (((BstgComboBox)this).ControlsList != null)
                {
                    retVal = ((BstgComboBox)this).ControlsList.GetControlID(BackstageControl);
                }
                if (retVal != -1)
                {
                    return retVal;
                }
            }
            else if (this is BstgDropDown)
            {
                if (((BstgDropDown)this).ControlsList != null)
                {
                    retVal = ((BstgDropDown)this).ControlsList.GetControlID(BackstageControl);
                }
                if (retVal != -1)
                {
                    return retVal;
                }
            }

            foreach (BstgControl child in this.LeftControls)
            {
                retVal = child.GetControlID(BackstageControl);
                if (retVal != -1)
                {
                    return retVal;
                }

                if (child is BstgTab)
                {
                    retVal = ((BstgTab)child).FirstColumn.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                    retVal = ((BstgTab)child).SecondColumn.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }

                if (child is BstgTaskFormGroupTask)
                {
                    retVal = ((BstgTaskFormGroupTask)child).ControlsList.GetControlID(BackstageControl);
                }

                if (retVal != -1)
                {
                    return retVal;
                }

                if (child is BstgGroup)
                {
                    if (((BstgGroup)child).PrimaryItem != null)
                    {
                        retVal = ((BstgGroup)child).PrimaryItem.GetControlID(BackstageControl);
                        if (retVal != -1)
                        {
                            return retVal;
                        }

                        if (((BstgGroup)child).PrimaryItem.PrimaryItem != null)
                        {
                            retVal = ((BstgGroup)child).PrimaryItem.PrimaryItem.GetControlID(BackstageControl);
                            if (retVal != -1)
                            {
                                return retVal;
                            }
                        }
                    }

                    retVal = ((BstgGroup)child).TopItems.GetControlID(BackstageControl);
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                    retVal = ((BstgGroup)child).BottomItems.GetControlID(BackstageControl);

                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
                if (child is BstgSubMenu)
                {
                    if (((BstgSubMenu)child).ControlsList != null)
                    {
                        retVal = ((BstgSubMenu)child).ControlsList.GetControlID(BackstageControl);
                    }
                    if (retVal != -1)
                    {
                        return retVal;
                    }
                }
            }
            // Every earlier path returns as soon as a result is not -1, so reaching this line
            // means the result is -1.
            return retVal;
        }

        /// <summary>
        /// Creates a control of the given type under the control with parentId. With the fixed
        /// controlId -555, a cancelable before-added event is raised and its handler must supply
        /// the real ID. For tab and group parents, a slot type only assigns an ID to the existing
        /// column or slot. Otherwise the parent's own Add method is invoked by reflection, and the
        /// new control gets the ID.
        /// </summary>
        public BstgResult AddControl(BstgControlsTypes controlType, int controlId, int parentId)
        {
            bool Formula = false;
            if (controlId == -555)
            {
                Formula = true;
            }

            BstgControlAddedEventArgs args = new BstgControlAddedEventArgs(controlType, parentId);
            // The events go to this control's own host view, not the new parent's. The same args
            // object is reused for the after-added event.
            if (Formula)
            {
                if (this.ParentBstgView != null)
                {
                    this.ParentBstgView.RaiseBstgBeforeControlAdded(args);
                }
                else if (this.ParentRibbonView != null)
                {
                    this.ParentRibbonView.RaiseBstgBeforeControlAdded(args);
                }
                else if (this.ParentOfficeMenuView != null)
                {
                    this.ParentOfficeMenuView.RaiseBstgBeforeControlAdded(args);
                }
                else if (this.ParentRibbonQATView != null)
                {
                    this.ParentRibbonQATView.RaiseBstgBeforeControlAdded(args);
                }
                else if (this.ParentCommandBarView != null)
                {
                    this.ParentCommandBarView.RaiseBstgBeforeControlAdded(args);
                }
                else if (this.ParentMainMenuView != null)
                {
                    this.ParentMainMenuView.RaiseBstgBeforeControlAdded(args);
                }
                else if (this.ParentContextMenuView != null)
                {
                    this.ParentContextMenuView.RaiseBstgBeforeControlAdded(args);
                }
                else if (this.ParentRibbonTabView != null)
                {
                    this.ParentRibbonTabView.RaiseBstgBeforeControlAdded(args);
                }
                if (args.Cancel)
                {
                    return BstgResult.Cancelled;
                }
                // A handler that leaves ControlID at -1 stops the add with IDNotSelected. Nothing
                // has been created at that point.
                if (args.ControlID != -1)
                {
                    controlId = args.ControlID;
                }
                else
                {
                    return BstgResult.IDNotSelected;
                }
            }

            BstgControl NewControlParent = this.GetControlByID(parentId);
            if (NewControlParent == null)
            {
                return BstgResult.ParentControlNotFound;
            }

            // Columns and group slots already exist inside their tab or group, so these types only
            // receive the supplied ID. Other control types under a tab or group fall through to
            // normal creation.
            if (NewControlParent is BstgTab)
            {
                if (controlType == BstgControlsTypes.FirstColumn)
                {
                    ((BstgTab)NewControlParent).FirstColumn.ID = controlId;
                    return BstgResult.OK;
                }
                else if (controlType == BstgControlsTypes.SecondColumn)
                {
                    ((BstgTab)NewControlParent).SecondColumn.ID = controlId;
                    return BstgResult.OK;
                }
            }
            else if (NewControlParent is BstgGroup)
            {
                if (controlType == BstgControlsTypes.PrimaryItem)
                {
                    ((BstgGroup)NewControlParent).PrimaryItem.ID = controlId;
                    return BstgResult.OK;
                }
                else if (controlType == BstgControlsTypes.TopItems)
                {
                    ((BstgGroup)NewControlParent).TopItems.ID = controlId;
                    return BstgResult.OK;
                }
                else if (controlType == BstgControlsTypes.BottomItems)
                {
                    ((BstgGroup)NewControlParent).BottomItems.ID = controlId;
                    return BstgResult.OK;
                }
            }
            // Gallery items are added to the gallery's ItemsContainer, not to the gallery itself.
            if (NewControlParent is RibbonMenuGallery)
            {
                if (controlType == BstgControlsTypes.Item)
                {
                    NewControlParent = ((RibbonMenuGallery)NewControlParent).ItemsContainer;
                }
            }

            if (NewControlParent is RibbonOfficeMenuGallery)
            {
                if (controlType == BstgControlsTypes.Item)
                {
                    NewControlParent = ((RibbonOfficeMenuGallery)NewControlParent).ItemsContainer;
                }
            }

            // Popup entries go into the popup's item list, as in SetParentControl.
            if (NewControlParent is CommandBarPopup)
            {
                NewControlParent = ((CommandBarPopup)NewControlParent).ControlsList;
            }
            else if (NewControlParent is ContextMenuView)
            {
                NewControlParent = ((ContextMenuView)NewControlParent).MainItems;
            }

            BstgControl NewControl = null;
            try
            {
                // The method name comes from BstgService.GetAddStringFromEnum and is called with a
                // single empty string argument. A missing method or any exception inside it leaves
                // NewControl null, which gives CanNotCreateControl.
                NewControl = NewControlParent.GetType().InvokeMember(BstgService.GetAddStringFromEnum(controlType),
                    BindingFlags.InvokeMethod, null, NewControlParent, new object[] { "" }) as BstgControl;
            }
            catch
            {                
            }
            
            if (NewControl == null)
            {
                return BstgResult.CanNotCreateControl;
            }

            // Going through the ID setter means a new tab or group also allocates IDs for its
            // built-in parts from OccupiedID.
            NewControl.ID = controlId;

            if (Formula)
            {
                if (this.ParentBstgView != null)
                {
                    this.ParentBstgView.RaiseBstgAfterControlAdded(args);
                }
                else if (this.ParentRibbonView != null)
                {
                    this.ParentRibbonView.RaiseBstgAfterControlAdded(args);
                }
                else if (this.ParentOfficeMenuView != null)
                {
                    this.ParentOfficeMenuView.RaiseBstgAfterControlAdded(args);
                }
                else if (this.ParentRibbonQATView != null)
                {
                    this.ParentRibbonQATView.RaiseBstgAfterControlAdded(args);
                }
                else if (this.ParentCommandBarView != null)
                {
                    this.ParentCommandBarView.RaiseBstgAfterControlAdded(args);
                }
                else if (this.ParentMainMenuView != null)
                {
                    this.ParentMainMenuView.RaiseBstgAfterControlAdded(args);
                }
                else if (this.ParentContextMenuView != null)
                {
                    this.ParentContextMenuView.RaiseBstgAfterControlAdded(args);
                }
                else if (this.ParentRibbonTabView != null)
                {
                    this.ParentRibbonTabView.RaiseBstgAfterControlAdded(args);
                }
            }
            return BstgResult.OK;
        }

        /// <summary>
        /// Creates an unparented control of the given type through Activator.CreateInstance, with
        /// constructor arguments from BstgService for this control's host view. The control is
        /// registered in that view's AddedControls so GetControlByID can find it. If no view is
        /// assigned, or construction fails, the result is CanNotCreateControl.
        /// </summary>
        public BstgResult AddControl(BstgControlsTypes controlType, int controlId)
        {
            BstgControl retVal = null;

            try
            {
                if (this.ParentBstgView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentBstgView)) as BstgControl;
                }
                else if (this.ParentRibbonView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentRibbonView)) as BstgControl;
                }
                else if (this.ParentOfficeMenuView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentOfficeMenuView)) as BstgControl;
                }
                else if (this.ParentRibbonQATView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentRibbonQATView)) as BstgControl;
                }
                else if (this.ParentCommandBarView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentCommandBarView)) as BstgControl;
                    // A command bar drop-down is built as a combo box and then switched to
                    // drop-down mode. The cast requires that type mapping.
                    if (controlType == BstgControlsTypes.CommandBarDropDown && retVal != null)
                    {
                        ((CommandBarComboBox)retVal).IsDropDown = true;
                    }
                }
                else if (this.ParentMainMenuView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentMainMenuView)) as BstgControl;
                }
                else if (this.ParentContextMenuView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentContextMenuView)) as BstgControl;
                }
                else if (this.ParentRibbonTabView != null)
                {
                    retVal = Activator.CreateInstance(BstgService.GetTypeFromControlType(controlType),
                        BstgService.GetConstructorParemetersFromControlType(controlType, this.ParentRibbonTabView)) as BstgControl;
                }
            }
            catch
            {                
            }

            if (retVal == null)
            {
                return BstgResult.CanNotCreateControl;
            }

            retVal.ID = controlId;

            // A ribbon tab group separator is built as a group section and marked as a divider.
            if (controlType == BstgControlsTypes.RibbonTabGroupSeparator)
            {
                if (retVal is RibbonTabGroupSection)
                {
                    ((RibbonTabGroupSection)retVal).SectionType = RibbonTabSectionType.Divider;
                }
            }

            if (this.ParentBstgView != null)
            { 
                this.ParentBstgView.AddedControls.Add(retVal);
            }
            else if (this.ParentRibbonView != null)
            {
                    this.ParentRibbonView.AddedControls.Add(retVal);
            }
            else if (this.ParentOfficeMenuView != null)
            {
                this.ParentOfficeMenuView.AddedControls.Add(retVal);
            }
            else if (this.ParentRibbonQATView != null)
            {
                this.ParentRibbonQATView.AddedControls.Add(retVal);
            }
            else if (this.ParentCommandBarView != null)
            {
                this.ParentCommandBarView.AddedControls.Add(retVal);
            }
            else if (this.ParentMainMenuView != null)
            {
                this.ParentMainMenuView.AddedControls.Add(retVal);
            }
            else if (this.ParentContextMenuView != null)
            {
                this.ParentContextMenuView.AddedControls.Add(retVal);
            }
            else if (this.ParentRibbonTabView != null)
            {
                this.ParentRibbonTabView.AddedControls.Add(retVal);
            }

            return BstgResult.OK;
        }

        /// <summary>
        /// Converts the type name through BstgService.GetControlTypeFromString and delegates to the
        /// enum overload.
        /// </summary>
        public BstgResult AddControl(string controlType, int controlId)
        {
            return this.AddControl(BstgService.GetControlTypeFromString(controlType), controlId);
        }

        /// <summary>
        /// Sets a property by name on the control with the given ID, using reflection. Public
        /// aliases are mapped first: Image, Description, Pressed, Enabled, Width and Height. A few
        /// names get special handling before the set. Aliases are matched after Trim, but other
        /// names are passed on exactly as given, so surrounding spaces make the set fail with
        /// CanNotSetControlPropery.
        /// </summary>
        public BstgResult UpdateControlProperty(int controlId, string propName, object value)
        {
            if (propName.Trim() == "Image")
            {
                propName = "image";
            }
            else if (propName.Trim() == "Description")
            {
                propName = "HelperText";
            }
            else if (propName.Trim() == "Pressed")
            {
                propName = "Checked";
            }
            else if (propName.Trim() == "Enabled")
            {
                propName = "EnabledState";
            }
            else if (propName.Trim() == "Width")
            {
                propName = "WidthInt";
            }
            else if (propName.Trim() == "Height")
            {
                propName = "HeightInt";
            }

            BstgControl Control = this.GetControlByID(controlId);
            if (Control == null)
            {
                return BstgResult.ControlNotFound;
            }

            // Setting Visible on the item list of a split button is ignored and reported as OK.
            // These lists are shown through their owning button.
            if (Control is RibbonMenuItems)
            {
                if (((RibbonMenuItems)Control).ParentMenu is RibbonMenuSplitButton)
                {
                    if (propName == "Visible")
                    {
                        return BstgResult.OK;
                    }
                }                
            }
            if (Control is RibbonOfficeMenuItems)
            {
                if (((RibbonOfficeMenuItems)Control).ParentMenu is RibbonOfficeMenuSplitButton)
                {                    
                    if (propName == "Visible")
                    {
                        return BstgResult.OK;
                    }
                }
            }

            
            // Removes all items. Combo boxes, drop-downs and galleries are first redirected to
            // their item list. The items are copied to a separate list before removal, because
            // BstgControlRemove changes LeftControls while the loop runs. Control now refers to
            // that list for the reflective set below.
            if (propName.Trim() == "DeleteItems")
            {
                try
                {
                    List<BstgControl> LCList = new List<BstgControl>();
                    if (Control is BstgComboBox)
                    {
                        Control = ((BstgComboBox)Control).ControlsList;
                    }
                    else if (Control is BstgDropDown)
                    {
                        Control = ((BstgDropDown)Control).ControlsList;
                    }
                    else if (Control is RibbonMenuGallery)
                    {
                        Control = ((RibbonMenuGallery)Control).ItemsContainer;
                    }
                    else if (Control is RibbonOfficeMenuGallery)
                    {
                        Control = ((RibbonOfficeMenuGallery)Control).ItemsContainer;
                    }

                    foreach (BstgControl item in Control.LeftControls)
                    {
                        LCList.Add(item);
                    }
                    foreach (BstgControl item in LCList)
                    {
                        item.BstgControlRemove();
                    }
                    LCList.Clear();
                }
                catch
                {                    
                }
            }
            else if (propName.Trim() == "AddItem")
            {
                // The value is the new item's ID. Radio groups get radio items and other controls
                // get generic items. The add result is not checked.
                if (Control is BstgRadioGroup)
                {
                    this.AddControl(BstgControlsTypes.RadioGroupItem, Convert.ToInt32(value), Control.ID);
                }
                else
                {
                    this.AddControl(BstgControlsTypes.Item, Convert.ToInt32(value), Control.ID);
                }
            }
            else if (propName.Trim() == "DefaultUnit")
            {                
                // An ID of 0 clears the default unit. An ID that cannot be resolved yet is stored
                // through DefaultUnitID, so SetSelectedItemPropertyByID can link it once the unit
                // exists.
                if (Convert.ToInt32(value) == 0)
                {
                    value = null;
                }
                else
                {
                    BstgControl ChildControl = this.GetControlByID(Convert.ToInt32(value));
                    if (ChildControl != null)
                    {
                        value = ChildControl;
                    }
                    else
                    {
                        propName = "DefaultUnitID";
                    }
                }
            }
            else if (propName.Trim() == "SelectedItem")
            {
                // Same scheme as DefaultUnit: 0 clears the selection, a known ID passes the
                // control itself, and an unknown ID is stored through SelectedItemID.
                if (Convert.ToInt32(value) == 0)
                {
                    value = null;
                }
                else
                {
                    BstgControl ChildControl = this.GetControlByID(Convert.ToInt32(value));
                    if (ChildControl != null)
                    {
                        value = ChildControl;
                    }
                    else
                    {
                        propName = "SelectedItemID";
                    }
                }
            }
            else if (propName.Trim() == "Value")
            {
                if (!(value is double))
                {
                    value = Convert.ToDouble(value);
                }
            }

            // This step runs for every name, including DeleteItems and AddItem, after their
            // branches. The returned result depends on whether the control has a settable property
            // of that name.
            try
            {
                Control.GetType().InvokeMember(propName, BindingFlags.SetProperty, null, Control, new object[] { value });
                return BstgResult.OK;
            }
            catch
            {                
            }
            
            return BstgResult.CanNotSetControlPropery;
        }

        /// <summary>
        /// Makes the control with the given ID the selection of this control's host view. In the
        /// backstage view, it also checks the owning tab and task so the selected control becomes
        /// visible. Ribbon and office menu views select their MainItems instead of the view itself.
        /// Errors are swallowed, so everything except a missing ID reports OK.
        /// </summary>
        public BstgResult SelectControl(int controlId)
        {
            try
            {
                BstgControl Control = this.GetControlByID(controlId);
                if (Control == null)
                {
                    return BstgResult.ControlNotFound;
                }
                
                if (this.ParentBstgView != null)
                {
                    this.ParentBstgView.SelectedControl = Control;
                    BstgTab ParentTab = Control.GetParentTab();
                    if (ParentTab != null)
                    {
                        if (!ParentTab.Checked)
                        {
                            ParentTab.Checked = true;
                        }
                    }

                    BstgTaskFormGroupTask GroupTab = Control.GetParentTaskFormGroupTask();
                    if (GroupTab != null)
                    {
                        if (!GroupTab.Checked)
                        {
                            GroupTab.Checked = true;
                        }
                    }
                }
                else if (this.ParentRibbonView != null)
                {
                    if (Control is RibbonMenuView)
                    {
                        Control = ((RibbonMenuView)Control).MainItems;
                    }
                    this.ParentRibbonView.SelectedControl = Control;
                }
                else if (this.ParentOfficeMenuView != null)
                {
                    if (Control is RibbonOfficeMenuView)
                    {
                        Control = ((RibbonOfficeMenuView)Control).MainItems;
                    }
                    this.ParentOfficeMenuView.SelectedControl = Control;
                }
                else if (this.ParentRibbonQATView != null)
                {
                    this.ParentRibbonQATView.SelectedControl = Control;
                }
                else if (this.ParentCommandBarView != null)
                {
                    this.ParentCommandBarView.SelectedControl = Control;
                }
                else if (this.ParentMainMenuView != null)
                {
                    this.ParentMainMenuView.SelectedControl = Control;
                }
                else if (this.ParentContextMenuView != null)
                {
                    this.ParentContextMenuView.SelectedControl = Control;
                }
                else if (this.ParentRibbonTabView != null)
                {
                    this.ParentRibbonTabView.SelectedControl = Control;
                }
            }
            catch
            {
            }
            return BstgResult.OK;
        }

        /// <summary>
        /// Turns a tab or group ID plus a slot name into the slot's own ID, then selects it.
        /// Unknown names, other control types and lookup errors leave the ID unchanged, so the
        /// control itself is selected.
        /// </summary>
        public BstgResult SelectControl(int controlId, string CollectionName)
        {
            try
            {
                BstgControl Control = this.GetControlByID(controlId);
                if (Control == null)
                {
                    return BstgResult.ControlNotFound;
                }

                if (Control is BstgTab)
                {
                    if (CollectionName == "FirstColumn")
                    {
                        controlId = ((BstgTab)Control).FirstColumn.ID;
                    }
                    else if (CollectionName == "SecondColumn")
                    {
                        controlId = ((BstgTab)Control).SecondColumn.ID;
                    }
                }
                else if (Control is BstgGroup)
                {
                    if (CollectionName == "PrimaryItem")
                    {
                        controlId = ((BstgGroup)Control).PrimaryItem.ID;
                    }
                    else if (CollectionName == "TopItems")
                    {
                        controlId = ((BstgGroup)Control).TopItems.ID;
                    }
                    else if (CollectionName == "BottomItems")
                    {
                        controlId = ((BstgGroup)Control).BottomItems.ID;
                    }
                }
            }
            catch
            {
            }
            return this.SelectControl(controlId);
        }

        /// <summary>
        /// Selects an item by position in the control's item list. An index past the end is clamped
        /// to the last item; for example, with 3 items an index of 5 selects item 2. A negative
        /// index, or an empty list (clamped to -1), throws, which is swallowed, and then the
        /// container itself is selected.
        /// </summary>
        public BstgResult SelectControl(int controlId, string CollectionName, int ItemIndex)
        {
            try
            {
                BstgControl Control = this.GetControlByID(controlId);
                if (Control == null)
                {
                    return BstgResult.ControlNotFound;
                }
                if (CollectionName == "Items")
                {
                    if (Control is BstgRadioGroup)
                    {
                        if (ItemIndex >= Control.LeftControls.Count)
                        {
                            ItemIndex = Control.LeftControls.Count - 1;
                        }
                        controlId = ((BstgRadioGroup)Control).LeftControls[ItemIndex].ID;
                    }
                    else if (Control is BstgComboBox)
                    {
                        if (ItemIndex >= ((BstgComboBox)Control).ControlsList.LeftControls.Count)
                        {
                            ItemIndex = ((BstgComboBox)Control).ControlsList.LeftControls.Count - 1;
                        }
                        controlId = ((BstgComboBox)Control).ControlsList.LeftControls[ItemIndex].ID;
                    }
                    else if (Control is BstgDropDown)
                    {
                        if (ItemIndex >= ((BstgDropDown)Control).ControlsList.LeftControls.Count)
                        {
                            ItemIndex = ((BstgDropDown)Control).ControlsList.LeftControls.Count - 1;
                        }
                        controlId = ((BstgDropDown)Control).ControlsList.LeftControls[ItemIndex].ID;
                    }
                    else if (Control is RibbonMenuGallery)
                    {
                        if (ItemIndex >= ((RibbonMenuGallery)Control).ItemsContainer.LeftControls.Count)
                        {
                            ItemIndex = ((RibbonMenuGallery)Control).ItemsContainer.LeftControls.Count - 1;
                        }
                        controlId = ((RibbonMenuGallery)Control).ItemsContainer.LeftControls[ItemIndex].ID;
                    }
                    else if (Control is RibbonOfficeMenuGallery)
                    {
                        if (ItemIndex >= ((RibbonOfficeMenuGallery)Control).ItemsContainer.LeftControls.Count)
                        {
                            ItemIndex = ((RibbonOfficeMenuGallery)Control).ItemsContainer.LeftControls.Count - 1;
                        }
                        controlId = ((RibbonOfficeMenuGallery)Control).ItemsContainer.LeftControls[ItemIndex].ID;
                    }
                }
            }
            catch
            {
            }
            return this.SelectControl(controlId);
        }

        /// <summary>
        /// Reports OK even when the before-removed handler cancels the removal, or when removal is
        /// skipped for a view type.
        /// </summary>
        public BstgResult DeleteControl(int controlId)
        {
            try
            {
                BstgControl Control = this.GetControlByID(controlId);
                if (Control == null)
                {
                    return BstgResult.ControlNotFound;
                }
                Control.BstgControlRemove();
            }
            catch
            {
            }
            return BstgResult.OK;
        }

        /// <summary>
        /// Reports OK whether or not the control actually moved. The first item, a cancelled move
        /// or a swallowed error all leave the order unchanged.
        /// </summary>
        public BstgResult MoveControlUp(int controlId)
        {            
            BstgControl Control = this.GetControlByID(controlId);
            if (Control == null)
            {
                return BstgResult.ControlNotFound;
            }
            Control.BstgControlUp();            
            return BstgResult.OK;
        }

        public BstgResult MoveControlDown(int controlId)
        {            
            BstgControl Control = this.GetControlByID(controlId);
            if (Control == null)
            {
                return BstgResult.ControlNotFound;
            }
            Control.BstgControlDown();            
            return BstgResult.OK;
        }      

        /// <summary>
        /// Moves a control under a new parent. The parent ID is resolved to the list that really
        /// holds children: a view's MainItems, a menu's or popup's ControlsList, or a tab column,
        /// group slot, task list or menu list picked by CollectionName. The move then runs through
        /// BstgChangeControlPosition with an empty point and the given index. Errors are swallowed
        /// and OK is returned.
        /// </summary>
        public BstgResult SetParentControl(int ParentId, int controlId, int index, string CollectionName)
        {            
            try
            {
                BstgControl Control = this.GetControlByID(controlId);
                if (Control == null)
                {
                    return BstgResult.ControlNotFound;
                }

                BstgControl ParentControls = this.GetControlByID(ParentId);
                // The ribbon menu checks are separate ifs, so a MainItems that is a
                // RibbonMenuItems with no ParentMenu is redirected again to its ControlsList. The
                // office menu checks below form one else-if chain and redirect at most once.
                if (ParentControls is RibbonMenuView)
                {
                    ParentControls = ((RibbonMenuView)ParentControls).MainItems;
                }
                if (ParentControls is RibbonMenuItems)
                {
                    if (((RibbonMenuItems)ParentControls).ParentMenu == null)
                    {
                        ParentControls = ((RibbonMenuItems)ParentControls).ControlsList;
                    }
                }
                if (ParentControls is RibbonMenuGallery)
                {
                    ParentControls = ((RibbonMenuGallery)ParentControls).ControlsList;
                }

                if (ParentControls is RibbonOfficeMenuView)
                {
                    ParentControls = ((RibbonOfficeMenuView)ParentControls).MainItems;
                }
                else if (ParentControls is RibbonOfficeMenuItems)
                {
                    if (((RibbonOfficeMenuItems)ParentControls).ParentMenu == null)
                    {
                        ParentControls = ((RibbonOfficeMenuItems)ParentControls).ControlsList;
                    }
                }
                else if (ParentControls is RibbonOfficeMenuGallery)
                {
                    ParentControls = ((RibbonOfficeMenuGallery)ParentControls).ControlsList;
                }
                else if (ParentControls is ContextMenuView)
                {
                    ParentControls = ((ContextMenuView)ParentControls).MainItems;
                }
                else if (ParentControls is CommandBarPopup)
                {
                    ParentControls = ((CommandBarPopup)ParentControls).ControlsList;
                }
                else if (ParentControls is RibbonTabSplitButton)
                {
                    ParentControls = ((RibbonTabSplitButton)ParentControls).ControlsList;
                }
                else if (ParentControls is RibbonTabDropDown)
                {
                    ParentControls = ((RibbonTabDropDown)ParentControls).ControlsList;
                }
                else if (ParentControls is RibbonTabComboBox)
                {
                    ParentControls = ((RibbonTabComboBox)ParentControls).ControlsList;
                }
                else if (ParentControls is RibbonTabMRUSplitButton)
                {
                    ParentControls = ((RibbonTabMRUSplitButton)ParentControls).ControlsList;
                }
                else if (ParentControls is RibbonTabFlyoutAnchor)
                {
                    ParentControls = ((RibbonTabFlyoutAnchor)ParentControls).ControlsList;
                }

                // Null here means either the parent ID was not found or the redirected list does
                // not exist.
                if (ParentControls == null)
                {
                    return BstgResult.ControlNotFound;
                }

                // Slot selection follows the redirections above. Unknown collection names leave
                // the tab or group itself as the parent.
                if (ParentControls is BstgTab)
                {
                    if (CollectionName == "FirstColumn")
                    {
                        ParentControls = ((BstgTab)ParentControls).FirstColumn;
                    }
                    else if (CollectionName == "SecondColumn")
                    {
                        ParentControls = ((BstgTab)ParentControls).SecondColumn;
                    }
                }
                else if (ParentControls is BstgGroup)
                {
                    if (CollectionName == "PrimaryItem")
                    {
                        ParentControls = ((BstgGroup)ParentControls).PrimaryItem;
                    }
                    else if (CollectionName == "TopItems")
                    {
                        ParentControls = ((BstgGroup)ParentControls).TopItems;
                    }
                    else if (CollectionName == "BottomItems")
                    {
                        ParentControls = ((BstgGroup)ParentControls).BottomItems;
                    }
                }
                else if (ParentControls is BstgTaskFormGroupTask)
                {
                    ParentControls = ((BstgTaskFormGroupTask)ParentControls).ControlsList;
                }
                else if (ParentControls is BstgPrimaryMenu)
                {
                    ParentControls = ((BstgPrimaryMenu)ParentControls).ControlsList;
                }
                else if (ParentControls is BstgSubMenu)
                {
                    ParentControls = ((BstgSubMenu)ParentControls).ControlsList;
                }

                // The empty point and the explicit index are passed to the host view's
                // BstgChangeControlPos, which carries out the move.
                Control.BstgChangeControlPosition(ParentControls, new Point(), index);
            }
            catch
            {                
            }            
            return BstgResult.OK;
        }
    }
}
