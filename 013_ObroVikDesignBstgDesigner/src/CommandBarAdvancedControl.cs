/*
 * Stands in for a custom item on a command bar, main menu or context menu in the designer. It
 * sizes itself from DPI-scaled minimums and paints a dotted-frame placeholder whose background
 * depends on where it sits. Each constructor stores one kind of parent view and then runs the
 * shared setup, which ends by computing the minimum size and then the actual size. The width is
 * the larger of the item's own minimum and the parent's MinimumChildControlsWidth. Painting
 * chooses between a hover highlight, a slice of the parent bar's or menu's gradient, and a popup's
 * left gutter.
 */
namespace ObroVik.Design.BstgDesigner
{
    using System.Drawing;
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// A class that represents an advanced control visual designer component.
    /// </summary>
    public class CommandBarAdvancedControl : BstgControl
    {

        #region Constructors

        /// <summary>
        /// This method is used internally and is not intended to be called directly from your code.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            // Fills the two lists the base class keeps for drag and drop: DragAndDropShuffles gets
            // the item types, including this one, and DragAndDropParents gets the three container
            // types.
            this.DragAndDropShuffles.Add(typeof(CommandBarButton));
            this.DragAndDropShuffles.Add(typeof(CommandBarComboBox));
            this.DragAndDropShuffles.Add(typeof(CommandBarEditBox));
            this.DragAndDropShuffles.Add(typeof(CommandBarPopup));
            this.DragAndDropShuffles.Add(typeof(CommandBarAdvancedControl));
            this.DragAndDropParents.Add(typeof(CommandBarPopupItems));
            this.DragAndDropParents.Add(typeof(CommandBarView));
            this.DragAndDropParents.Add(typeof(MainMenuView));
        }

        private void BaseInitialize()
        {
            // The zero minimum is only a starting value; the final call to SetControlMinimumSize
            // replaces it and then sizes the control.
            this.MinimumSize = new System.Drawing.Size(0, 0);
            // The caption inset is one logical unit, scaled for the current DPI.
            this.CaptionLeftInterspace = this.GetSizeFromDpiInt(1F);
            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = false;
            this.AllowedCloseMenuIfSelected = false;
            this.EnabledStateAllowed = true;
            this.CheckedStateAllowed = false;
            this.SetControlMinimumSize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBarAdvancedControl"/> class.
        /// </summary>
        /// <param name="ParentView">CommandBarView object.</param>
        public CommandBarAdvancedControl(CommandBarView ParentView)
        {
            // Only the matching parent field is set here. OnPaint checks ParentCommandBarView
            // before ParentMainMenuView to pick its background.
            this.ParentCommandBarView = ParentView;
            this.BaseInitialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBarAdvancedControl"/> class.
        /// </summary>
        /// <param name="ParentView">MainMenuView object.</param>
        public CommandBarAdvancedControl(MainMenuView ParentView)
        {
            this.ParentMainMenuView = ParentView;
            this.BaseInitialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBarAdvancedControl"/> class.
        /// </summary>
        /// <param name="ParentView">ContextMenuView object.</param>
        public CommandBarAdvancedControl(ContextMenuView ParentView)
        {
            this.ParentContextMenuView = ParentView;
            this.BaseInitialize();
        }
        
        

        #endregion

        #region Methods

        /// <summary>
        /// Gives true only when the direct parent is a CommandBarPopupItems. A null parent or any
        /// other container gives false, and OnPaint then uses the bar or menu style.
        /// </summary>
        private bool IsPopup()
        {
            if (this.Parent != null)
                if (this.Parent as CommandBarPopupItems != null)
                    return true;

            return false;
        }
        
        internal override void SetControlMinimumSize()
        {
            Graphics g = this.CreateGraphics();
            // The minimum is 25 by 22 logical units, scaled for DPI.
            int dX = this.GetSizeFromDpiInt(25F);
            int dY = this.GetSizeFromDpiInt(22F);
            
            this.MinimumSize = new Size(dX, dY);
            g.Dispose();
            // This must come after MinimumSize is set, because SetControlSize reads it.
            this.SetControlSize();
        }

        internal override void SetControlSize()
        {
            // With no parent this stays 0, so the width falls back to MinimumSize.Width.
            int parentWidth = 0;
            if (this.Parent != null)
                parentWidth = (this.Parent as BstgControl).MinimumChildControlsWidth;

            // Example: with a minimum width of 25 and a parent reporting 120, the width is 120; if
            // the parent reports 10, it is 25. The height is always the minimum height.
            int curWidth = System.Math.Max(this.MinimumSize.Width, parentWidth);
            this.Size = new Size(curWidth, this.MinimumSize.Height);
            this.Invalidate();
        }
        
        #endregion

        #region Events

        /// <summary>
        /// This method is used internally and is not intended to be called directly from your code.
        /// </summary>
        /// <param name="e">PaintEventArgs object.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            
            // The light base fill covers the whole item, so areas that a branch below leaves
            // unpainted still get a known color.
            SolidBrush backBr = new SolidBrush(Color.FromArgb(246, 246, 246));
            e.Graphics.FillRectangle(backBr, this.DisplayRectangle);
            if (backBr != null)
                backBr.Dispose();

            if (!this.IsPopup())
            {
                if (this.IsMouseOver && this.EnabledState)
                {
                    // The brush rectangle reaches one pixel above and below the filled area, so
                    // the gradient's end colors fall just outside what is drawn.
                    LinearGradientBrush backGradBr = new LinearGradientBrush(new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y - 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height + 2), Color.FromArgb(255, 242, 201), Color.FromArgb(255, 210, 148), LinearGradientMode.Vertical);
                    e.Graphics.FillRectangle(backGradBr, this.DisplayRectangle);
                    if (backGradBr != null)
                        backGradBr.Dispose();
                }
                else if (this.ParentCommandBarView != null)
                {
                    // Maps the command bar rectangle's origin from the view's coordinates to this
                    // control's coordinates through screen coordinates. This lines the gradient up
                    // with the bar behind the item. Example: if the bar starts at y 2 in the view
                    // and this item's top is at y 5, cbarRect.Y is -3.
                    Point cbarRectLocation = this.PointToClient(this.ParentCommandBarView.PointToScreen(new Point(this.ParentCommandBarView.CommandBarRectangle.X, this.ParentCommandBarView.CommandBarRectangle.Y)));
                    Rectangle cbarRect = new Rectangle(cbarRectLocation.X, cbarRectLocation.Y, this.ParentCommandBarView.CommandBarRectangle.Width, this.ParentCommandBarView.CommandBarRectangle.Height);
                    // Splits the bar height into an upper part of half plus one and a lower part
                    // of the rest. With a height of 25, the upper part is 13 and the lower part is
                    // 12. The lower part starts one pixel above the upper part's end, so the seam
                    // overlaps.
                    Rectangle upperCbarRect = new Rectangle(this.DisplayRectangle.X, cbarRect.Y + 1, this.DisplayRectangle.Width, System.Convert.ToInt32(cbarRect.Height / 2) + 1);
                    Rectangle lowerCbarRect = new Rectangle(this.DisplayRectangle.X, cbarRect.Y + upperCbarRect.Height - 1, this.DisplayRectangle.Width, cbarRect.Height - upperCbarRect.Height);
                    LinearGradientBrush upperCbarGradBr = new LinearGradientBrush(new System.Drawing.Rectangle(upperCbarRect.X, upperCbarRect.Y - 1, upperCbarRect.Width, upperCbarRect.Height + 2), Color.FromArgb(221, 236, 254), Color.FromArgb(202, 222, 248), LinearGradientMode.Vertical);
                    LinearGradientBrush lowerCbarGradBr = new LinearGradientBrush(new System.Drawing.Rectangle(lowerCbarRect.X, lowerCbarRect.Y - 1, lowerCbarRect.Width, lowerCbarRect.Height + 2), Color.FromArgb(202, 222, 248), Color.FromArgb(100, 148, 219), LinearGradientMode.Vertical);
                    e.Graphics.FillRectangle(upperCbarGradBr, upperCbarRect);
                    e.Graphics.FillRectangle(lowerCbarGradBr, lowerCbarRect);
                    if (upperCbarGradBr != null)
                        upperCbarGradBr.Dispose();
                    if (lowerCbarGradBr != null)
                        lowerCbarGradBr.Dispose();
                }
                else if (this.ParentMainMenuView != null)
                {
                    // The brush spans the whole menu in this control's coordinates, so the item
                    // shows only its own slice of the horizontal gradient.
                    Point cbarRectLocation = this.PointToClient(this.ParentMainMenuView.PointToScreen(new System.Drawing.Point(this.ParentMainMenuView.DisplayRectangle.X, this.ParentMainMenuView.DisplayRectangle.Y)));
                    LinearGradientBrush menuGradBr = new LinearGradientBrush(new System.Drawing.Rectangle(cbarRectLocation.X, cbarRectLocation.Y, this.ParentMainMenuView.DisplayRectangle.Width, this.ParentMainMenuView.DisplayRectangle.Height), Color.FromArgb(158, 190, 245), Color.FromArgb(195, 218, 249), LinearGradientMode.Horizontal);
                    e.Graphics.FillRectangle(menuGradBr, this.DisplayRectangle);
                    if (menuGradBr != null)
                        menuGradBr.Dispose();
                }
            }
            else if (this.IsMouseOver && this.EnabledState)
            {
                // A hovered item inside a popup gets a flat fill. The backBr variable is reused
                // after its first brush was disposed.
                backBr = new SolidBrush(Color.FromArgb(255, 238, 194));
                e.Graphics.FillRectangle(backBr, this.DisplayRectangle);
                if (backBr != null)
                    backBr.Dispose();
            }
            else
            {
                // Paints the popup's left gutter, 23 logical units wide. Its left piece is half
                // plus one, and the right piece starts at that piece's Right. With a width of 23,
                // the pieces are 12 and 11.
                Rectangle leftPopupRect = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.GetSizeFromDpiInt(23F), this.DisplayRectangle.Height);
                Rectangle upperPopupRect = new Rectangle(leftPopupRect.X, leftPopupRect.Y, System.Convert.ToInt32(leftPopupRect.Width / 2) + 1, leftPopupRect.Height);
                Rectangle lowerPopupRect = new Rectangle(upperPopupRect.Right, leftPopupRect.Y, leftPopupRect.Width - upperPopupRect.Width, leftPopupRect.Height);
                // The brush rectangles are two pixels wider than the areas they fill, so each
                // gradient's end colors sit just outside the filled area.
                LinearGradientBrush upperPopupGradBr = new LinearGradientBrush(new System.Drawing.Rectangle(upperPopupRect.X - 1, upperPopupRect.Y, upperPopupRect.Width + 2, upperPopupRect.Height), Color.FromArgb(221, 236, 254), Color.FromArgb(202, 222, 248), LinearGradientMode.Horizontal);
                LinearGradientBrush lowerPopupGradBr = new LinearGradientBrush(new System.Drawing.Rectangle(lowerPopupRect.X - 1, lowerPopupRect.Y, lowerPopupRect.Width + 2, lowerPopupRect.Height), Color.FromArgb(202, 222, 248), Color.FromArgb(100, 148, 219), LinearGradientMode.Horizontal);
                e.Graphics.FillRectangle(upperPopupGradBr, upperPopupRect);
                e.Graphics.FillRectangle(lowerPopupGradBr, lowerPopupRect);
                if (upperPopupGradBr != null)
                    upperPopupGradBr.Dispose();
                if (lowerPopupGradBr != null)
                    lowerPopupGradBr.Dispose();
            }
            
            // The dash pattern of 1 and 1 alternates one-unit dashes and gaps. The width and
            // height are reduced by one because DrawRectangle also covers the right and bottom
            // edge pixels.
            Pen drawFramePn = new Pen(Color.Black);
            float[] dashValues = { 1, 1 };
            drawFramePn.DashPattern = dashValues;
            e.Graphics.DrawRectangle(drawFramePn, new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
            if (drawFramePn != null)
                drawFramePn.Dispose();
            
            // Runs after the background and frame, so anything the base class draws lands on top
            // of them.
            base.OnPaint(e);
        }

        #endregion
    }
}
