/*
 * Draws and drives a design-time combo box that sits either on a command bar or inside a popup
 * item list, and owns a separate drop-down container whose rows are built from the Items strings.
 * The setters for Style and WidthInt remeasure this control, then make the parent remeasure and
 * relay out its children. Those setters and DropDownWidth, DropDownLines and Items reposition and
 * resize the drop-down when it is open. OnPaint computes the edit and button rectangles that
 * OnMouseDown hit-tests, so clicks act on the geometry from the most recent paint. OpenMenu and
 * CloseMenu share the view's LatestOpenedMenu record: opening closes whatever menu that record
 * holds first.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// Combo box designer control; IsPopup decides whether it is measured and painted in command
    /// bar form or popup row form.
    /// </summary>
    public class CommandBarComboBox : BstgControl
    {
        /// <summary>
        /// Extra lower bound for the drop-down width, read by the container when it sizes itself;
        /// it is not DPI-scaled, while the container's own 100 pixel floor is.
        /// </summary>
        private int dropDownWidth = 100;
        /// <summary>
        /// Starts at the enum's zero value; the constructor then assigns ComboNormal through the
        /// setter.
        /// </summary>
        private CommandBarEditBoxStyles style = 0;
        /// <summary>
        /// Backing list for Items. Only assigning a new collection through the setter rebuilds the
        /// drop-down rows; adding strings to the returned collection does not.
        /// </summary>
        private StringCollection items = new StringCollection();
        /// <summary>
        /// Caller-requested width, used only as a lower bound in SetControlMinimumSize; a value
        /// below the DPI-scaled 90 pixel floor has no effect.
        /// </summary>
        private int width;
        /// <summary>
        /// Setting this only makes the parent recalculate and repaint; this control's own size is
        /// not changed.
        /// </summary>
        private bool beginGroup = false;
        /// <summary>
        /// Kept in its own field rather than in the base Control text, so the Text override never
        /// reads or writes the base value.
        /// </summary>
        private string text = "";
        /// <summary>
        /// Number of rows the drop-down shows; the container treats 0, or any value above the item
        /// count, as showing all items.
        /// </summary>
        private int dropDownLines = 0;
        /// <summary>
        /// When true, a left click in the edit area opens or closes the drop-down just as a click
        /// on the button does.
        /// </summary>
        internal bool IsDropDown = false;
        /// <summary>
        /// Drop-down window created in the constructor and disposed, then set to null, in Dispose.
        /// </summary>
        internal CommandBarItemsContainer ControlsList = null;
        /// <summary>
        /// Set in each OnPaint and hit-tested in OnMouseDown; until the first paint it is an empty
        /// rectangle, so Contains is false for every point.
        /// </summary>
        private System.Drawing.Rectangle EditBoxRectangle;
        /// <summary>
        /// Arrow button area, also set in OnPaint and one pixel wider while the mouse is over the
        /// control or the menu is open.
        /// </summary>
        private System.Drawing.Rectangle ButtonBoxRectangle;

        /// <summary>
        /// The font and string format are created before Style is assigned, because the Style
        /// setter can remeasure the caption with them. ControlsList is created first because the
        /// setters check it.
        /// </summary>
        public CommandBarComboBox(CommandBarView ParentView)
        {
            this.ParentCommandBarView = ParentView;
            this.MinimumSize = new System.Drawing.Size(0, 0);
            this.CaptionLeftInterspace = GetSizeFromDpiInt(1);
            // The container adds itself to the view's Controls in its own constructor and starts
            // hidden.
            this.ControlsList = new CommandBarItemsContainer(ParentView, this);
            this.ControlFont = new System.Drawing.Font("Tahoma", GetFontSizeFromDpi(8.25F));
            this.CurrFormat = new System.Drawing.StringFormat();
            this.CurrFormat.Alignment = System.Drawing.StringAlignment.Near;
            this.CurrFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            this.CurrFormat.Trimming = System.Drawing.StringTrimming.None;
            this.CurrFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            this.Style = CommandBarEditBoxStyles.ComboNormal;
            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = false;
            this.AllowedCloseMenuIfSelected = false;
            this.EnabledStateAllowed = true;
            this.CheckedStateAllowed = false;
            // Sizes the control even when assigning Style returned early because the value was
            // already set.
            this.SetControlMinimumSize();
        }
        /// <summary>
        /// Fills the two drag-and-drop type lists: five command bar control types go in
        /// DragAndDropShuffles, and CommandBarPopupItems and CommandBarView go in
        /// DragAndDropParents.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.CommandBarButton));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.CommandBarComboBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.CommandBarEditBox));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.CommandBarPopup));
            this.DragAndDropShuffles.Add(typeof(ObroVik.Design.BstgDesigner.CommandBarAdvancedControl));

            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.CommandBarPopupItems));
            this.DragAndDropParents.Add(typeof(ObroVik.Design.BstgDesigner.CommandBarView));
        }

        /// <summary>
        /// The drop-down is a child of the command bar view, not of this control, so base.Dispose
        /// does not reach it; it has to be disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.ControlsList != null)
            {
                this.ControlsList.Dispose();
                this.ControlsList = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Changing the style can add the caption width to the minimum width (ComboLabel). The
        /// parent is therefore remeasured and laid out again, and an open drop-down is moved to the
        /// new position.
        /// </summary>
        public CommandBarEditBoxStyles Style
        {
            get
            {
                return this.style;
            }
            set
            {
                if (this.style == value)
                    return;
                this.style = value;
                this.SetControlMinimumSize();
                if (this.Parent != null)
                {
                    (this.Parent as BstgControl).SetControlMinimumSize();
                    (this.Parent as BstgControl).BstgRecalcControls();
                    this.Invalidate();
                }
                if (this.ControlsList != null && this.ControlsList.IsMenuShown == true)
                    this.ControlsList.ReOpenMenu();
            }
        }
        /// <summary>
        /// True only when the direct parent is a CommandBarPopupItems; otherwise the control is
        /// treated as sitting on the command bar.
        /// </summary>
        private bool IsPopup()
        {
            if (this.Parent != null && this.Parent is CommandBarPopupItems)
                return true;
            return false;
        }
        /// <summary>
        /// Minimum width is the largest of 90 scaled pixels, WidthInt, and the caption width plus
        /// padding. If GetSizeFromDpiInt returns its argument unchanged, a 40 pixel caption gives
        /// 40+78=118 on the bar with ComboLabel, or 40+78+24+30=172 in a popup. On the bar without
        /// ComboLabel the caption is not measured.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            // This Graphics is used only to measure text and is disposed before SetControlSize
            // runs.
            Graphics g = this.CreateGraphics();
            int mWidth = GetSizeFromDpiInt(90);
            int mHeight = GetSizeFromDpiInt(20);
            mWidth = Math.Max(mWidth, this.WidthInt);
            System.Drawing.SizeF Size;
            if (this.IsPopup() == false)
            {
                if (this.Style == CommandBarEditBoxStyles.ComboLabel)
                {
                    // The caption is measured against a one-line height plus 5 scaled pixels,
                    // which matches the measurement OnPaint uses for its layout.
                    Size = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    mWidth = Math.Max(mWidth, Convert.ToInt32(Size.Width) + GetSizeFromDpiInt(78));
                }
            }
            else
            {
                Size = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                mWidth = Math.Max(mWidth, Convert.ToInt32(Size.Width) + GetSizeFromDpiInt(78) + GetSizeFromDpiInt(24) + GetSizeFromDpiInt(30));
            }
            // Height is always the scaled 20 pixels; only the width depends on caption, style and
            // WidthInt.
            this.MinimumSize = new Size(mWidth, mHeight);
            g.Dispose();
            // Applies the new minimum immediately, so every caller of this method also resizes the
            // control.
            this.SetControlSize();
        }
        /// <summary>
        /// Width is the larger of this control's minimum and the parent's
        /// MinimumChildControlsWidth, so children of one parent share a width. A minimum of 118
        /// inside a parent reporting 150 gives 150. Height is the minimum height.
        /// </summary>
        internal override void SetControlSize()
        {
            int FormWidth = 0;
            if (this.Parent != null)
            {
                FormWidth = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }
            FormWidth = Math.Max(this.MinimumSize.Width, FormWidth);
            this.Size = new Size(FormWidth, this.MinimumSize.Height);
            this.Invalidate();
            // The drop-down is positioned from this control's size, so an open one is placed
            // again.
            if (this.ControlsList != null && this.ControlsList.IsMenuShown == true)
            {
                this.ControlsList.ReOpenMenu();
            }
        }
        /// <summary>
        /// Same propagation as Style: remeasure self, then the parent remeasures and lays out, then
        /// an open drop-down is moved.
        /// </summary>
        public int WidthInt
        {
            get
            {
                return this.width;
            }
            set
            {
                if (value == this.width)
                    return;
                this.width = value;
                this.SetControlMinimumSize();
                if (this.Parent != null)
                {
                    (this.Parent as BstgControl).SetControlMinimumSize();
                    (this.Parent as BstgControl).BstgRecalcControls();
                    this.Invalidate();
                }
                if (this.ControlsList != null && this.ControlsList.IsMenuShown == true)
                    this.ControlsList.ReOpenMenu();
            }
        }
        /// <summary>
        /// Grouping is handled by the parent's layout, so only the parent is recalculated and
        /// repainted.
        /// </summary>
        public bool BeginGroup
        {
            get
            {
                return this.beginGroup;
            }
            set
            {
                if (this.beginGroup == value)
                    return;
                this.beginGroup = value;
                if (this.Parent != null)
                {
                    (this.Parent as BstgControl).BstgRecalcControls();
                    this.Parent.Invalidate();
                }
            }
        }
        /// <summary>
        /// Text shown inside the edit box; a change only repaints, because the size never depends
        /// on it.
        /// </summary>
        public override string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                if (this.text == value)
                    return;
                this.text = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Takes effect through the container's SetControlMinimumSize, which ReOpenMenu calls; if
        /// the menu is closed, the next ShowMenu applies it.
        /// </summary>
        public int DropDownWidth
        {
            get
            {
                return this.dropDownWidth;
            }
            set
            {
                if (this.dropDownWidth == value)
                    return;
                this.dropDownWidth = value;
                if (this.ControlsList != null && this.ControlsList.IsMenuShown == true)
                    this.ControlsList.ReOpenMenu();
            }
        }
        /// <summary>
        /// Like DropDownWidth, read by the container when it sizes itself; an open menu is resized
        /// at once.
        /// </summary>
        public int DropDownLines
        {
            get
            {
                return this.dropDownLines;
            }
            set
            {
                if (this.dropDownLines == value)
                    return;
                this.dropDownLines = value;
                if (this.ControlsList != null && this.ControlsList.IsMenuShown == true)
                    this.ControlsList.ReOpenMenu();
            }
        }
        /// <summary>
        /// Closes the menu the view last recorded as open, which can be this control's own, before
        /// showing this one. It then records this control, so that opening any other menu closes
        /// this one.
        /// </summary>
        internal override void OpenMenu()
        {
            if (this.ParentCommandBarView.LatestOpenedMenu != null)
            {
                this.ParentCommandBarView.LatestOpenedMenu.CloseMenu();
                this.ParentCommandBarView.LatestOpenedMenu = null;
            }
            if (this.ControlsList != null)
            {
                // Repaints the owner so the button area switches to its open-menu look.
                this.Invalidate();
                this.ControlsList.ShowMenu();
                this.ParentCommandBarView.LatestOpenedMenu = this;
            }
        }

        /// <summary>
        /// Hides the drop-down if it exists and clears the view's record of the latest opened menu.
        /// </summary>
        internal override void CloseMenu()
        {
            if (this.ControlsList != null)
                this.ControlsList.CloseMenu();
            this.ParentCommandBarView.LatestOpenedMenu = null;
        }

        public StringCollection Items
        {
            get
            {
                return items;
            }
            set
            {
                this.items = value;
                // The old entries are disposed here and are cleared from
                // ControlsList.Items.LeftControls. The new ones are added to ControlsList.Items.
                foreach (BstgControl Item in this.ControlsList.Items.LeftControls)
                    Item.Dispose();
                this.ControlsList.Items.LeftControls.Clear();
                // Each string becomes one CommandBarItem with that caption; duplicate strings give
                // separate rows, and an empty collection leaves the list empty.
                foreach (string CurrItem in this.Items)
                {
                    CommandBarItem NewItem = new CommandBarItem(this.ParentCommandBarView);
                    NewItem.Caption = CurrItem;
                    // Added to Controls so it becomes a child of the list, and to LeftControls so
                    // the next replacement disposes and clears it.
                    this.ControlsList.Items.Controls.Add(NewItem);
                    this.ControlsList.Items.LeftControls.Add(NewItem);
                }
                // Lays out the new rows before an open menu is resized to fit them.
                this.ControlsList.Items.BstgRecalcControls();
                if (this.ControlsList.IsMenuShown == true)
                    this.ControlsList.ReOpenMenu();
            }
        }
        /// <summary>
        /// Only the left button acts. The button area always opens or closes the drop-down, and the
        /// edit area does so only when IsDropDown is set. A click anywhere else closes an open
        /// menu. base.OnMouseDown runs in every case.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (this.ButtonBoxRectangle.Contains(e.Location))
                {
                    if (this.ControlsList.IsMenuShown == false)
                        OpenMenu();
                    else
                        CloseMenu();
                }
                else if (this.EditBoxRectangle.Contains(e.Location) && IsDropDown == true)
                {
                    if (this.ControlsList.IsMenuShown == false)
                        OpenMenu();
                    else
                        CloseMenu();
                }
                else if (this.ControlsList.IsMenuShown == true)
                    CloseMenu();
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The drop-down's location comes from this control's screen position, so an open drop-down
        /// is moved whenever this control moves.
        /// </summary>
        protected override void OnLocationChanged(System.EventArgs e)
        {
            if (this.ControlsList.IsMenuShown == true)
                this.ControlsList.ReOpenMenu();
            base.OnLocationChanged(e);
        }
        /// <summary>
        /// Paints in layers: background, caption, white edit box, text, a button and border look
        /// that depends on hover and open state, then the bitmap. The edit and button rectangles
        /// stored here are the ones OnMouseDown hit-tests.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            SolidBrush WithoutGroupColor = new SolidBrush(System.Drawing.Color.FromArgb(246, 246, 246));
            e.Graphics.FillRectangle(WithoutGroupColor, this.DisplayRectangle);
            LinearGradientBrush ColorShell = null;
            LinearGradientBrush ColorContent = null;
            if (IsPopup() == false)
            {
                // Maps the command bar's origin from view coordinates to this control's client
                // coordinates. A control sitting 40 pixels right of and 3 below the bar origin
                // gets (-40,-3), so its gradient rows line up with the bar's.
                System.Drawing.Point location = this.PointToClient(this.ParentCommandBarView.PointToScreen(new System.Drawing.Point(this.ParentCommandBarView.CommandBarRectangle.X, this.ParentCommandBarView.CommandBarRectangle.Y)));
                System.Drawing.Rectangle CommandBarRectangle = new System.Drawing.Rectangle(location.X, location.Y, this.ParentCommandBarView.CommandBarRectangle.Width, this.ParentCommandBarView.CommandBarRectangle.Height);
                // The top band takes half the bar height plus one; with a bar height of 25 that is
                // 12+1=13. The bottom band starts at Y+12 with height 25-13=12, overlapping the
                // top band by one row.
                System.Drawing.Rectangle TopRectangle = new System.Drawing.Rectangle(this.DisplayRectangle.X, CommandBarRectangle.Y + 1, this.DisplayRectangle.Width, System.Convert.ToInt32(CommandBarRectangle.Height / 2) + 1);
                System.Drawing.Rectangle BottomRectangle = new System.Drawing.Rectangle(this.DisplayRectangle.X, CommandBarRectangle.Y + TopRectangle.Height - 1, this.DisplayRectangle.Width, CommandBarRectangle.Height - TopRectangle.Height);
                
                // The brush rectangles extend one row beyond each band, so the filled rows stay
                // inside the gradient's span and an edge row does not take the colour of the
                // opposite end where the brush tiles.
                ColorShell = new LinearGradientBrush(new System.Drawing.Rectangle(TopRectangle.X, TopRectangle.Y - 1, TopRectangle.Width, TopRectangle.Height + 2), System.Drawing.Color.FromArgb(221, 236, 254), System.Drawing.Color.FromArgb(202, 222, 248), LinearGradientMode.Vertical);
                ColorContent = new LinearGradientBrush(new System.Drawing.Rectangle(BottomRectangle.X, BottomRectangle.Y - 1, BottomRectangle.Width, BottomRectangle.Height + 2), System.Drawing.Color.FromArgb(202, 222, 248), System.Drawing.Color.FromArgb(100, 148, 219), LinearGradientMode.Vertical);

                e.Graphics.FillRectangle(ColorShell, TopRectangle);
                e.Graphics.FillRectangle(ColorContent, BottomRectangle);
                if (ColorShell != null)
                    ColorShell.Dispose();
                if (ColorContent != null) 
                    ColorContent.Dispose();
            }
            else
            {
                // In a popup, hover (only when enabled) or an open menu fills the whole row and
                // outlines it. Width-1 and Height-1 keep the outline inside the control, because
                // DrawRectangle also paints the right and bottom edge pixels.
                if ((this.IsMouseOver == true && this.EnabledState == true) || this.ControlsList.IsMenuShown == true)
                {
                    SolidBrush Hover = new SolidBrush(System.Drawing.Color.FromArgb(255, 238, 194));
                    e.Graphics.FillRectangle(Hover, this.DisplayRectangle);
                    if (Hover != null)
                        Hover.Dispose();
                    Pen ClientPen = new Pen(System.Drawing.Color.FromArgb(0, 0, 128));
                    e.Graphics.DrawRectangle(ClientPen, new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1));
                    if (ClientPen != null) ClientPen.Dispose();
                }
                else
                {
                    // Idle popup rows draw a strip 23 scaled pixels wide on the left, split into
                    // two horizontal gradients. With width 23 the left part is 23/2+1=12 and the
                    // right part 11.
                    System.Drawing.Rectangle Gripper = new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, GetSizeFromDpiInt(23), this.DisplayRectangle.Height);
                    System.Drawing.Rectangle LeftRectangle = new System.Drawing.Rectangle(Gripper.X, Gripper.Y, System.Convert.ToInt32(Gripper.Width / 2) + 1, Gripper.Height);
                    System.Drawing.Rectangle RightRectangle = new System.Drawing.Rectangle(LeftRectangle.Right, Gripper.Y, Gripper.Width - LeftRectangle.Width, Gripper.Height);
                    
                    LinearGradientBrush ColorShellHor = new LinearGradientBrush(new System.Drawing.Rectangle(LeftRectangle.X - 1, LeftRectangle.Y, LeftRectangle.Width + 2, LeftRectangle.Height), System.Drawing.Color.FromArgb(221, 236, 254), System.Drawing.Color.FromArgb(202, 222, 248), LinearGradientMode.Horizontal);
                    LinearGradientBrush ColorContentHor = new LinearGradientBrush(new System.Drawing.Rectangle(RightRectangle.X - 1, RightRectangle.Y, RightRectangle.Width + 2, RightRectangle.Height), System.Drawing.Color.FromArgb(202, 222, 248), System.Drawing.Color.FromArgb(100, 148, 219), LinearGradientMode.Horizontal);

                    e.Graphics.FillRectangle(ColorShellHor, LeftRectangle);
                    e.Graphics.FillRectangle(ColorContentHor, RightRectangle);
                    if (ColorShellHor != null) ColorShellHor.Dispose();
                    if (ColorContentHor != null) ColorContentHor.Dispose();
                }
            }
            // The text colour depends only on EnabledState and is used for both the caption and
            // the Text value.
            SolidBrush HoverText = null;
            if (this.EnabledState == false)
                HoverText = new SolidBrush(BstgService.NotEnabledColor);
            else
                HoverText = new SolidBrush(System.Drawing.Color.Black);
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            // Stays zero on the bar without ComboLabel, so the edit area starts at the left edge
            // and no caption is drawn.
            System.Drawing.SizeF LabelSize = new System.Drawing.SizeF(0, 0);
            if (this.IsPopup() == false)
            {
                if (this.Style == CommandBarEditBoxStyles.ComboLabel)
                {
                    LabelSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    e.Graphics.DrawString(this.Caption, this.ControlFont, HoverText, new System.Drawing.Rectangle(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height), this.CurrFormat);
                }
            }
            else
            {
                LabelSize = BstgService.GetStringSizeByHeight(e.Graphics, this.Caption, this.ControlFont, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                // The popup caption is shifted right by 24 scaled pixels plus
                // CaptionLeftInterspace plus 5, clearing the 23 pixel strip on the left.
                e.Graphics.DrawString(this.Caption, this.ControlFont, HoverText, new System.Drawing.Rectangle(this.DisplayRectangle.X + 1 + GetSizeFromDpiInt(24) + this.CaptionLeftInterspace + 5, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height), this.CurrFormat);
            }
            // An x coordinate, not a width: the left edge plus the measured caption width.
            int WidthCaption = this.DisplayRectangle.X + Convert.ToInt32(LabelSize.Width);
            
            System.Drawing.Rectangle EditBoxAreaRectangle = new System.Drawing.Rectangle();
            // The edit area begins one pixel after the caption and is inset one pixel at the top
            // and bottom. With a display width of 118 and a 40 pixel label on the bar, it starts
            // at x 41 and is 77 wide.
            if (this.IsPopup() == false)
                EditBoxAreaRectangle = new System.Drawing.Rectangle(WidthCaption + 1, this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - WidthCaption - 1, this.DisplayRectangle.Height - 2);
            else
                EditBoxAreaRectangle = new System.Drawing.Rectangle(WidthCaption + 1 + GetSizeFromDpiInt(24) + this.CaptionLeftInterspace + 5, this.DisplayRectangle.Y + 1, this.DisplayRectangle.Width - WidthCaption - 1 - GetSizeFromDpiInt(24) - this.CaptionLeftInterspace - 5, this.DisplayRectangle.Height - 2);

            // The button takes the right end of the edit area, 15 scaled pixels while hovered or
            // open and 14 otherwise. In the example above, with 14, it starts at 118-14-1=103.
            if (this.IsMouseOver == true || this.ControlsList.IsMenuShown == true)
                this.ButtonBoxRectangle = new System.Drawing.Rectangle(EditBoxAreaRectangle.Right - GetSizeFromDpiInt(15) - 1, EditBoxAreaRectangle.Y, GetSizeFromDpiInt(15), EditBoxAreaRectangle.Height);
            else
                this.ButtonBoxRectangle = new System.Drawing.Rectangle(EditBoxAreaRectangle.Right - GetSizeFromDpiInt(14) - 1, EditBoxAreaRectangle.Y, GetSizeFromDpiInt(14), EditBoxAreaRectangle.Height);
            // The edit box keeps the rest of the area plus one pixel: 77-14+1=64 in the example,
            // so it reaches x 105 and meets the button.
            this.EditBoxRectangle = new System.Drawing.Rectangle(EditBoxAreaRectangle.X, EditBoxAreaRectangle.Y, EditBoxAreaRectangle.Width - this.ButtonBoxRectangle.Width + 1, EditBoxAreaRectangle.Height);
            SolidBrush EditBoxColor = new SolidBrush(System.Drawing.Color.White);
            e.Graphics.FillRectangle(EditBoxColor, this.EditBoxRectangle);
            if (EditBoxColor != null)
                EditBoxColor.Dispose();

            // A null Text skips the text; the edit box is still filled white.
            if (this.Text != null)
            {
                System.Drawing.Rectangle TextRectangle = new System.Drawing.Rectangle(this.EditBoxRectangle.Left + 1, this.EditBoxRectangle.Top, this.EditBoxRectangle.Width, this.EditBoxRectangle.Height);
                e.Graphics.DrawString(this.Text, this.ControlFont, HoverText, TextRectangle, this.CurrFormat);
            }
            // Hovered or open: the button gets a fill that differs when the menu is open, and both
            // boxes get the same outline pen. Otherwise the idle look is drawn, which depends on
            // IsPopup.
            if (this.IsMouseOver == true || this.ControlsList.IsMenuShown == true)
            {
                 Pen EditPen;
                if (this.IsPopup() == false)
                {
                    if (this.ControlsList.IsMenuShown == true)
                        ColorShell = new LinearGradientBrush(new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y - 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height + 2), System.Drawing.Color.FromArgb(254, 145, 78), System.Drawing.Color.FromArgb(255, 211, 142), LinearGradientMode.Vertical);
                    else
                        ColorShell = new LinearGradientBrush(new System.Drawing.Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y - 1, this.DisplayRectangle.Width, this.DisplayRectangle.Height + 2), System.Drawing.Color.FromArgb(255, 242, 201), System.Drawing.Color.FromArgb(255, 210, 148), LinearGradientMode.Vertical);
                    // The fill starts one pixel to the right of the button's left edge, leaving
                    // that column to the edit box outline drawn below.
                    e.Graphics.FillRectangle(ColorShell, new System.Drawing.Rectangle(this.ButtonBoxRectangle.X + 1, this.ButtonBoxRectangle.Y, this.ButtonBoxRectangle.Width - 1, this.ButtonBoxRectangle.Height));
                    if (ColorShell != null) ColorShell.Dispose();
                }
                else
                {
                    SolidBrush Hover = null;
                    if (this.ControlsList.IsMenuShown == true)
                        Hover = new SolidBrush(System.Drawing.Color.FromArgb(254, 128, 62));
                    else
                        Hover = new SolidBrush(System.Drawing.Color.FromArgb(255, 238, 194));
                    e.Graphics.FillRectangle(Hover, new System.Drawing.Rectangle(this.ButtonBoxRectangle.X + 1, this.ButtonBoxRectangle.Y, this.ButtonBoxRectangle.Width - 1, this.ButtonBoxRectangle.Height));
                    if (Hover != null) Hover.Dispose();

                }
                EditPen = new Pen(System.Drawing.Color.FromArgb(0, 0, 128));
                // The edit outline sits one pixel outside the edit box on the left and top and
                // reaches one row lower, framing the white fill instead of covering it.
                e.Graphics.DrawRectangle(EditPen, new System.Drawing.Rectangle(this.EditBoxRectangle.X - 1, this.EditBoxRectangle.Y - 1, this.EditBoxRectangle.Width, this.EditBoxRectangle.Height + 1));
                e.Graphics.DrawRectangle(EditPen, new System.Drawing.Rectangle(this.ButtonBoxRectangle.X + 1, this.ButtonBoxRectangle.Y - 1, this.ButtonBoxRectangle.Width - 1, this.ButtonBoxRectangle.Height + 1));
                if (EditPen != null) EditPen.Dispose();
            }
            else
            {
                // Idle on the bar, only a white frame is drawn around the button. Idle in a popup,
                // the button is filled, both boxes are outlined in one pen, and then a white frame
                // is drawn over the button.
                if (this.IsPopup() == false)
                {
                    Pen ClientPen = new Pen(System.Drawing.Color.White);
                    e.Graphics.DrawRectangle(ClientPen, new System.Drawing.Rectangle(this.ButtonBoxRectangle.X, this.ButtonBoxRectangle.Y, this.ButtonBoxRectangle.Width - 1, this.ButtonBoxRectangle.Height - 1));
                    if (ClientPen != null) ClientPen.Dispose();
                }
                else
                {
                    
                    SolidBrush HoverBrush = new SolidBrush(System.Drawing.Color.FromArgb(203, 225, 252));
                    e.Graphics.FillRectangle(HoverBrush, this.ButtonBoxRectangle);
                    if (HoverBrush != null) HoverBrush.Dispose();
                    Pen EditPen = new Pen(System.Drawing.Color.FromArgb(203, 225, 252));
                    e.Graphics.DrawRectangle(EditPen, new System.Drawing.Rectangle(this.EditBoxRectangle.X - 1, this.EditBoxRectangle.Y - 1, this.EditBoxRectangle.Width, this.EditBoxRectangle.Height + 1));
                    e.Graphics.DrawRectangle(EditPen, new System.Drawing.Rectangle(this.ButtonBoxRectangle.X + 1, this.ButtonBoxRectangle.Y - 1, this.ButtonBoxRectangle.Width - 1, this.ButtonBoxRectangle.Height + 1));
                    if (EditPen != null) EditPen.Dispose();
                    EditPen = new Pen(System.Drawing.Color.White);
                    e.Graphics.DrawRectangle(EditPen, new System.Drawing.Rectangle(this.ButtonBoxRectangle.X, this.ButtonBoxRectangle.Y, this.ButtonBoxRectangle.Width - 1, this.ButtonBoxRectangle.Height - 1));
                    if (EditPen != null) EditPen.Dispose();
                }
            }
            // The embedded bitmap is loaded on every paint, and Magenta is made transparent so the
            // background shows through.
            Bitmap ClientBitmap = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.CommandBar.h_arrow.bmp"));
            ClientBitmap.MakeTransparent(System.Drawing.Color.Magenta);
            // Centres the bitmap, scaled for DPI, in the button, plus one pixel. A 14 pixel button
            // and a 5 pixel image give an x offset of (14-5)/2+1=5, using integer division.
            System.Drawing.Rectangle ButtonRect = new System.Drawing.Rectangle(this.ButtonBoxRectangle.X + Convert.ToInt32((this.ButtonBoxRectangle.Width - GetSizeFromDpiInt(ClientBitmap.Width)) / 2) + 1, this.ButtonBoxRectangle.Y + Convert.ToInt32((this.ButtonBoxRectangle.Height - GetSizeFromDpiInt(ClientBitmap.Height)) / 2) + 1, GetSizeFromDpiInt(ClientBitmap.Width), GetSizeFromDpiInt(ClientBitmap.Height));
            e.Graphics.DrawImage(ClientBitmap, ButtonRect);
            if (ClientBitmap != null)
                ClientBitmap.Dispose();
            // The base paint runs last, after all of this control's own drawing.
            base.OnPaint(e);
        }
    }
}
