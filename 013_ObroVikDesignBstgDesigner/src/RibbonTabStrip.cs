/*
 * Provides a horizontal strip, dropped only into a group section, that lines up its visible child
 * controls left to right with a 2-unit gap. Its height is fixed at 22, or at 24 once it holds a
 * text box, spinner, combo box or dropdown. Its width grows to fit the children as totalled by
 * GetMaxChildControlsWidth. Painting fills the view's background gradient and draws a thin border.
 * Moving the strip reopens the open popups of its children, and CloseAllMenus closes the menus of
 * controls in the view's other top-level containers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Windows.Forms;
using ObroVik.MSO;

namespace ObroVik.Design.BstgDesigner {
    public class RibbonTabStrip : BstgControl { 
        /// <summary>
        /// Gap assigned to TopControlsInterspace; the horizontal layout code uses its own scaled
        /// literal 2.
        /// </summary>
        internal const int HorizontalControlsInterspace = 2; 
   
        /// <summary>
        /// Unscaled heights: the plain one, and the taller one used when the strip holds editors.
        /// </summary>
        internal const int DefaultHeight = 22; 
        internal const int DefaultHeightEditors = 24; 
		
        public List<BstgControl> StripControls = new List<BstgControl>();

        #region help members
		
        /// <summary>
        /// Allows shuffling with the listed control types and permits dropping only into a group
        /// section.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists() {
            DragAndDropShuffles.Add(typeof(RibbonTabButton));
            DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
            DragAndDropShuffles.Add(typeof(RibbonTabGalleryButton));
            DragAndDropShuffles.Add(typeof(RibbonTabTextBox));
            DragAndDropShuffles.Add(typeof(RibbonTabCheckBox));
            DragAndDropShuffles.Add(typeof(RibbonTabLabel));
            DragAndDropShuffles.Add(typeof(RibbonTabSpinner));
            DragAndDropShuffles.Add(typeof(RibbonTabColorPicker));
            DragAndDropShuffles.Add(typeof(RibbonTabInsertTable));
            DragAndDropShuffles.Add(typeof(RibbonTabSplitButton));
            DragAndDropShuffles.Add(typeof(RibbonTabMRUSplitButton));
            DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
            DragAndDropShuffles.Add(typeof(RibbonTabDropDown));
            DragAndDropShuffles.Add(typeof(RibbonTabComboBox));
            DragAndDropShuffles.Add(typeof(RibbonTabGallery));
            DragAndDropShuffles.Add(typeof(RibbonTabGroupSection));
            DragAndDropShuffles.Add(typeof(RibbonTabStrip));
            DragAndDropParents.Add(typeof(RibbonTabGroupSection));
        }
		
        /// <summary>
        /// The strip adds itself to the view's Controls at once and starts at the origin.
        /// </summary>
        public RibbonTabStrip(RibbonTabView parentView) {
            ParentRibbonTabView = parentView;
            parentView.Controls.Add(this);

            MinimumSize = new Size(0, 0);
            ControlFont = new Font("Segoe UI, Tahoma", 8f);

            IsMouseOverInvalidate = false;
            IsDragAndDropAllowed = true;

            Location = new Point(0, 0);
            TopControlsInterspace = HorizontalControlsInterspace;

            SetControlMinimumSize();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks only the strip's own LeftControls, so adding an editor later changes the height
        /// only when SetControlMinimumSize runs again.
        /// </summary>
        private bool ContainsEditors()
        {
            foreach (BstgControl ChildControl in LeftControls)
            {
                if (ChildControl is RibbonTabTextBox || ChildControl is RibbonTabSpinner || ChildControl is RibbonTabComboBox 
                    || ChildControl is RibbonTabDropDown)
                    return true;
            }
            return false;
        }

        internal override void SetControlMinimumSize()
        {
            Graphics gr = CreateGraphics();
            SizeF GroupSize = gr.MeasureString(Caption, ControlFont);
            gr.Dispose();

            int ControlHeight = DefaultHeight;
            if (ContainsEditors())
                ControlHeight = DefaultHeightEditors;

            // The minimum and maximum heights match, so the height is fixed. A maximum width of 0
            // leaves the width unlimited.
            MinimumSize = new Size(GetSizeFromDpiInt(4f), GetSizeFromDpiInt(ControlHeight));
            this.MaximumSize = new Size(0, GetSizeFromDpiInt(ControlHeight));

            SetControlSize();
        }

        internal override void SetControlSize() {
            // Width is the larger of the 4-unit minimum and the children's total. An empty strip
            // totals 2, so it ends up 4 wide.
            int Width = Math.Max(MinimumSize.Width, GetMaxChildControlsWidth());
            Size = new Size(Width, MinimumSize.Height);

            Invalidate();
        }
		
        protected override void OnPaint(PaintEventArgs e)
        {
            // The background gradient is aligned with the view's BottomRectangle and is painted
            // only when the parent is a group, a group section or a strip.
            if (Parent != null)
                if (Parent is RibbonTabGroup || Parent is RibbonTabGroupSection || Parent is RibbonTabStrip)
                {
                    Point ConvertedPoint = PointToClient(ParentRibbonTabView.PointToScreen(new Point(ParentRibbonTabView.BottomRectangle.X, ParentRibbonTabView.BottomRectangle.Y)));
                    LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush(new Rectangle(ConvertedPoint.X, ConvertedPoint.Y, ParentRibbonTabView.BottomRectangle.Width, ParentRibbonTabView.BottomRectangle.Height),
                        Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
                    e.Graphics.FillRectangle(myLinearGradientBrush, DisplayRectangle); 
                    myLinearGradientBrush.Dispose();
                    myLinearGradientBrush = null;
                }
            Pen myPen = new Pen(Color.FromArgb(225, 227, 228), GetSizeFromDpiInt(1f));
            // Width and height are reduced by one so the right and bottom border lines fall inside
            // the client area.
            e.Graphics.DrawRectangle(myPen, new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1));
            myPen.Dispose();
            myPen = null;

            base.OnPaint(e);
        }

        /// <summary>
        /// Moves the visible children to the origin between SuspendLayout and ResumeLayout, so
        /// layout is deferred until every child has moved.
        /// </summary>
        internal void SetControlsLocationsToNull() {
            SuspendLayout();
            foreach (BstgControl ChildControl in LeftControls) {
                if (ChildControl.Visible)
                    ChildControl.Location = new Point(0, 0);
            }
            ResumeLayout();
        }

        internal override void BstgRecalcControls()
        {
            // Places the visible children from (1,1), each after the previous child's width plus a
            // scaled 2. With unscaled widths 37 and 40 they land at X 1 and X 40. Hidden children
            // keep their position and take no space.
            int CurrVerticalLocation = 1;
            int CurrHorizontalLocation = 1;
            foreach (BstgControl ChildControl in LeftControls){
                if (ChildControl.Visible){
                    ChildControl.Location = new Point(CurrHorizontalLocation, CurrVerticalLocation);
                    CurrHorizontalLocation = CurrHorizontalLocation + ChildControl.Width + GetSizeFromDpiInt(2f); 
                } 
            }
        } 

        internal int GetMaxChildControlsWidth()
        {
            // Starts at 2 and adds each visible width plus 2, so the same widths 37 and 40 give
            // 83. That leaves 3 units past the last child's right edge at 80.
            int CurrHorizontalLocation = GetSizeFromDpiInt(2f); 
            foreach (BstgControl ChildControl in LeftControls) {
                if (ChildControl.Visible)
                    CurrHorizontalLocation = CurrHorizontalLocation + ChildControl.Width + GetSizeFromDpiInt(2f); 
            }
            return CurrHorizontalLocation;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Repaints fully on resize because the border and the gradient depend on the whole
            // size.
            Invalidate();
            base.OnSizeChanged(e);
        }

        internal void CloseAllMenus(BstgControl selectedControl) {
            // Walks every top-level control of the view except this strip and closes the menu of
            // each direct child that has one, skipping selectedControl. The strip's own children
            // and deeper nested controls are not reached.
            foreach (BstgControl Group in ParentRibbonTabView.LeftControls) {
                if (Group != this) {
                    foreach (BstgControl Control in Group.LeftControls) {
                        if (Control != selectedControl) {
                            if (Control is RibbonTabFlyoutAnchor)
                                (Control as RibbonTabFlyoutAnchor).CloseMenu();
                            if (Control is RibbonTabDropDown)
                                (Control as RibbonTabDropDown).CloseMenu();
                            if (Control is RibbonTabComboBox)
                                (Control as RibbonTabComboBox).CloseMenu();
                            if (Control is RibbonTabSplitButton)
                                (Control as RibbonTabSplitButton).CloseMenu();
                            if (Control is RibbonTabMRUSplitButton)
                                (Control as RibbonTabMRUSplitButton).CloseMenu();
                        }
                    }
                }
            }
        }

        protected override void OnLocationChanged(EventArgs e) {
            // Reopens the open popups of direct children so they follow the moved strip.
            foreach (BstgControl Control in LeftControls) {
                if (Control is RibbonTabFlyoutAnchor && (Control as RibbonTabFlyoutAnchor).IsMenuShown)
                    (Control as RibbonTabFlyoutAnchor).ReOpenMenu();
                if (Control is RibbonTabDropDown && (Control as RibbonTabDropDown).IsMenuShown)
                    (Control as RibbonTabDropDown).ReOpenMenu();
                if (Control is RibbonTabComboBox && (Control as RibbonTabComboBox).IsMenuShown)
                    (Control as RibbonTabComboBox).ReOpenMenu();
                if (Control is RibbonTabSplitButton && (Control as RibbonTabSplitButton).IsMenuShown)
                    (Control as RibbonTabSplitButton).ReOpenMenu();
                if (Control is RibbonTabMRUSplitButton && (Control as RibbonTabMRUSplitButton).IsMenuShown)
                    (Control as RibbonTabMRUSplitButton).ReOpenMenu();
            }
            base.OnLocationChanged(e);
        }
        #endregion
    }
}
