/*
 * A design-time ribbon spinner that draws a numeric value, with an optional unit abbreviation,
 * next to a pair of up/down buttons. The size is pinned to a DPI-scaled minimum. Each paint first
 * recomputes the text and button rectangles from DisplayRectangle, then draws the background,
 * border, hover highlights, arrows and text in that order. OnMouseMove hit-tests against those
 * same rectangles to set two hover flags, and each flag triggers a repaint only when it changes.
 * The Value and DefaultUnit setters also repaint only on change, and GetPaintText builds the shown
 * string from both.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabSpinner : BstgControl
    {
        /// <summary>
        /// Holds the numeric spinner value despite the field's name; Value reads and writes it.
        /// </summary>
        private double valueText;
        private RibbonTabSpinnerUnit defaultUnit;

        internal const int DefaultHeight = 22;
        internal const int CaptionInterspace = 8;
        internal const int CaptionInterspaceRight = 2;
        internal const int MinEditorWidth = 100;
        private Rectangle TextRectangle;
        private Rectangle ButtonRectangle;
        private Rectangle ButtonUpRectangle;
        private Rectangle ButtonDownRectangle;
        internal const int ButtonWidth = 15;
        private bool isMouseOverUp;
        private bool isMouseOverDown;

        /// <summary>
        /// Starts at int.MinValue and is exposed both directly and through DefaultUnitID. Nothing
        /// in this class paints or reads it, which is why its setter does not invalidate.
        /// </summary>
        public int defaultUnitID = int.MinValue;
        /// <summary>
        /// Fills the base class's two type lists: the ribbon item types listed in
        /// DragAndDropShuffles, and the three container types in DragAndDropParents.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {

            DragAndDropShuffles.Add(typeof(RibbonTabButton));
            DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
            DragAndDropShuffles.Add(typeof(RibbonTabGalleryButton));
            DragAndDropShuffles.Add(typeof(RibbonTabTextBox));
            DragAndDropShuffles.Add(typeof(RibbonTabCheckBox));
            DragAndDropShuffles.Add(typeof(RibbonTabLabel));
            DragAndDropShuffles.Add(typeof(RibbonTabSpinner));
            DragAndDropShuffles.Add(typeof(RibbonTabSplitButton));
            DragAndDropShuffles.Add(typeof(RibbonTabMRUSplitButton));
            DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
            DragAndDropShuffles.Add(typeof(RibbonTabDropDown));
            DragAndDropShuffles.Add(typeof(RibbonTabComboBox));
            DragAndDropShuffles.Add(typeof(RibbonTabGroupSection));
            DragAndDropShuffles.Add(typeof(RibbonTabStrip));

            DragAndDropParents.Add(typeof(RibbonTabGroup));
            DragAndDropParents.Add(typeof(RibbonTabGroupSection));
            DragAndDropParents.Add(typeof(RibbonTabStrip));
        }

        public double Value
        {
            get { return valueText; }
            set {
                // This is an exact double comparison, so any bit-level change triggers a repaint
                // and an identical value is a no-op.
                if (valueText == value) return;
                valueText = value;
                this.Invalidate();
            }
        }
        public RibbonTabSpinnerUnit DefaultUnit
        {
            get { return defaultUnit; }
            set {
                if (defaultUnit == value) return;
                defaultUnit = value;
                this.Invalidate();
            }
        }
        public int DefaultUnitID
        {
            get { return defaultUnitID; }
            set
            {
                if (defaultUnitID == value) return;
                defaultUnitID = value;
            }
        }

        /// <summary>
        /// Builds the value text plus the first abbreviation of the unit, if one is set. For
        /// example, Value 12.5 with Abbreviations {"pt","points"} gives "12.5 pt". A null unit or
        /// an empty array gives just "12.5". The double is formatted with the current culture.
        /// </summary>
        private String GetPaintText()
        {
            String ret = String.Empty;
            ret += Value.ToString();
            if(DefaultUnit != null)
                if(DefaultUnit.Abbreviations.Length > 0)
                    ret += " " +  DefaultUnit.Abbreviations[0];
            return ret;
        }

        /// <summary>
        /// Sets up font and text format before SetControlMinimumSize, so the control already has
        /// its final size when construction ends.
        /// </summary>
        public RibbonTabSpinner(RibbonTabView ParentView)
        {
            ParentRibbonTabView = ParentView;
            MinimumSize = new Size(0, 0);
            ControlFont = new Font("Segoe UI", 8F);
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = System.Drawing.StringTrimming.None;
            CurrFormat.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            // OneLineHeight reuses the 15-unit button width constant.
            OneLineHeight = ButtonWidth;
            IsMouseOverInvalidate = true;
            IsDragAndDropAllowed = true;
            HelperTextAllowed = false;
            CheckedStateAllowed = false;
            SetControlMinimumSize();
            if (this.Parent != null) {
                ((this.Parent as BstgControl)).BstgRecalcControls();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the control minimum size
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            // Passes MinEditorWidth (100) and DefaultHeight (22) through GetSizeFromDpiInt.
            // SetControlSize then copies that minimum into Size.
            MinimumSize = new Size(GetSizeFromDpiInt(MinEditorWidth), GetSizeFromDpiInt(RibbonTabSpinner.DefaultHeight));
            SetControlSize();
        }

        /// <summary>
        /// Sets the control actual size
        /// </summary>
        internal override void SetControlSize()
        {
            // Size always equals MinimumSize after this call, so any other size is overwritten
            // whenever sizing is recalculated.
            this.Size = new Size(MinimumSize.Width, MinimumSize.Height);
            this.Invalidate();
        }

        internal void ResizeBaseRectangles()
        {
            // The button strip takes the rightmost scaled ButtonWidth, and the text area gets the
            // rest. Each half of the strip gets Height / 2 using integer division. Example with no
            // scaling and a 100x22 area: the button starts at X 85, the text is 85 wide, the up
            // half spans Y 0–10 and the down half spans Y 11–21. With an odd height such as 21,
            // both halves are 10 high and the bottom row is left outside both.
            ButtonRectangle = new Rectangle(DisplayRectangle.X + DisplayRectangle.Width - GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Y, GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Height);
            TextRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - ButtonRectangle.Width, DisplayRectangle.Height);
            ButtonUpRectangle = new Rectangle(ButtonRectangle.X, ButtonRectangle.Y, ButtonRectangle.Width, Convert.ToInt32(ButtonRectangle.Height / 2));
            ButtonDownRectangle = new Rectangle(ButtonRectangle.X, ButtonUpRectangle.Bottom, ButtonRectangle.Width, Convert.ToInt32(ButtonRectangle.Height / 2));
        }

        /// <summary>
        /// Property to set/get if mouse is over the up button
        /// </summary>
        private bool IsMouseOverUp
        {
            //This method evaluate the current value of isMouseOverUp and returns true if the mouse is over the up button
            get { return isMouseOverUp; }

            //This method set a new value to the isMouseOverUp var and redraw the control if the previous value was changed
            set
            {
                if (isMouseOverUp == value) return;
                isMouseOverUp = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Property to set/get if mouse is over the up down
        /// </summary>
        private bool IsMouseOverDown
        {
            //This method evaluate the current value of isMouseOverDown and returns true if the mouse is over the down button
            get { return isMouseOverDown; }

            //This method set a new value to the isMouseOverDown var and redraw the control if the previous value was changed
            set
            {
                if (isMouseOverDown == value) return;
                isMouseOverDown = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Method that evaluates where is the mouse inside the control to invalidate control.
        /// Fires When MouseMove event is triggered. 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // The up and down rectangles touch but do not overlap, because the down half starts at
            // the up half's Bottom, so at most one flag ends up true. Until the first paint calls
            // ResizeBaseRectangles, both rectangles are empty and no hover is detected.
            if (ButtonUpRectangle.Contains(e.Location))
            {
                IsMouseOverDown = false;
                IsMouseOverUp = true;
            }
            else if (ButtonDownRectangle.Contains(e.Location))
            {
                IsMouseOverUp = false;
                IsMouseOverDown = true;
            }
            else
            {
                IsMouseOverUp = false;
                IsMouseOverDown = false;
            }
            // Calls the base class so its own mouse handling, such as IsMouseOver, still runs.
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Turn off the isMouseOverUp and isMouseOverDown flags when mouse leave the control area.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(System.EventArgs e)
        {
            // Both flags are cleared on leave, because OnMouseMove stops firing once the pointer
            // is outside and would otherwise leave a button highlighted.
            IsMouseOverUp = false;
            IsMouseOverDown = false;
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Drawing custom control:
            #region Drawing
                ResizeBaseRectangles();

                // White background
                SolidBrush brush = new SolidBrush(Color.White);
                e.Graphics.FillRectangle(brush, this.DisplayRectangle);
                brush.Dispose(); brush = null;
            

                // Determine what color we will use to draw our borders (non Theme specific scenario).
                // We use a darker color if mouse is insine control
                Color borderColor = Color.FromArgb(212, 214, 217);
                // IsMouseOver comes from the base control and switches the outer border to the
                // darker shade.
                if (this.IsMouseOver)
                    borderColor = Color.FromArgb(145, 149, 153); ;

                // Rectangle around all button
                Rectangle borderRectangle = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.DisplayRectangle.Width - 1, this.DisplayRectangle.Height - 1);
                Pen borderPen = new Pen(borderColor);
                e.Graphics.DrawRectangle(borderPen, borderRectangle);
                borderPen.Dispose(); borderPen = null;

                //Draw Specific Button
                if (IsMouseOverUp)
                {
                    brush = new SolidBrush(Color.FromArgb(253, 238, 179));
                    e.Graphics.FillRectangle(brush, ButtonUpRectangle);
                    brush.Dispose(); brush = null;
                    borderPen = new Pen(Color.FromArgb(241, 196, 63));
                    e.Graphics.DrawRectangle(borderPen, new Rectangle(ButtonUpRectangle.X, ButtonUpRectangle.Y, ButtonUpRectangle.Width - 1, ButtonUpRectangle.Height - 1));
                    borderPen.Dispose(); borderPen = null;
                }
                else
                {
                    borderColor = Color.White;
                    if (IsMouseOverDown)
                        borderColor = Color.FromArgb(145, 149, 153);
                    else if (this.IsMouseOver)
                        borderColor = Color.FromArgb(224, 225, 227);
                    borderPen = new Pen(borderColor);
                    // Draws the left edge of the up half. When the down half is hovered, it also
                    // draws the up half's bottom row, so the line sits against the down highlight.
                    e.Graphics.DrawLine(borderPen, new Point(ButtonUpRectangle.X, ButtonUpRectangle.Y), new Point(ButtonUpRectangle.X, ButtonUpRectangle.Y + ButtonUpRectangle.Height - 2));
                    if (IsMouseOverDown)
                        e.Graphics.DrawLine(borderPen, new Point(ButtonUpRectangle.X, ButtonUpRectangle.Y + ButtonUpRectangle.Height - 1), new Point(ButtonUpRectangle.X + ButtonUpRectangle.Width - 1, ButtonUpRectangle.Y + ButtonUpRectangle.Height - 1));
                    borderPen.Dispose(); borderPen = null;
                }

                if (IsMouseOverDown)
                {
                    brush = new SolidBrush(Color.FromArgb(253, 238, 179));
                    e.Graphics.FillRectangle(brush, ButtonDownRectangle);
                    brush.Dispose(); brush = null;
                    borderPen = new Pen(Color.FromArgb(241, 196, 63));
                    e.Graphics.DrawRectangle(borderPen, new Rectangle(ButtonDownRectangle.X, ButtonDownRectangle.Y, ButtonDownRectangle.Width - 1, ButtonDownRectangle.Height - 1));
                    borderPen.Dispose(); borderPen = null;
                }
                else
                {
                    borderColor = Color.White;
                    if (IsMouseOverUp)
                        borderColor = Color.FromArgb(145, 149, 153);
                    else if (this.IsMouseOver)
                        borderColor = Color.FromArgb(224, 225, 227);
                    borderPen = new Pen(borderColor);
                    // Draws the top and left edges of the non-hovered down half.
                    e.Graphics.DrawLine(borderPen, new Point(ButtonDownRectangle.X, ButtonDownRectangle.Y), new Point(ButtonDownRectangle.X + ButtonDownRectangle.Width - 1, ButtonDownRectangle.Y));
                    e.Graphics.DrawLine(borderPen, new Point(ButtonDownRectangle.X, ButtonDownRectangle.Y), new Point(ButtonDownRectangle.X, ButtonDownRectangle.Y + ButtonDownRectangle.Height - 2));
                    borderPen.Dispose(); borderPen = null;
                }

                //Split the button calculate the position to draw the arrow icon.
                string namespace_name = "ObroVik.Design.";
                // The arrow bitmap is read from the embedded resources on every paint, and the
                // bitmap is disposed at the end of the block.
                Stream arrow = Assembly.GetExecutingAssembly().GetManifestResourceStream(namespace_name + "resources.RibbonTabSplitButton." + "arrow" + ".bmp");
                Bitmap ButtonImage = new Bitmap(arrow);
                // Magenta pixels in the bitmap become transparent, so only the arrow shape is
                // drawn.
                ButtonImage.MakeTransparent(Color.Magenta);
                arrow.Dispose();
                // Each arrow is centred horizontally in its half and placed one scaled pixel above
                // the half's vertical middle. Example with no scaling, a half at X 85 and 15 wide,
                // and a 5-pixel-wide image: the arrow's X is 85 + (15 − 5) / 2 = 90.
                Rectangle ArrowUpRectangle = new Rectangle(ButtonUpRectangle.X + Convert.ToInt32((ButtonUpRectangle.Width - GetSizeFromDpiInt(ButtonImage.Width)) / 2), ButtonUpRectangle.Y + Convert.ToInt32(ButtonUpRectangle.Height / 2) - GetSizeFromDpiInt(1f), GetSizeFromDpiInt(ButtonImage.Width), GetSizeFromDpiInt(ButtonImage.Height));
                Rectangle ArrowDownRectangle = new Rectangle(ButtonDownRectangle.X + Convert.ToInt32((ButtonDownRectangle.Width - GetSizeFromDpiInt(ButtonImage.Width)) / 2), ButtonDownRectangle.Y + Convert.ToInt32(ButtonDownRectangle.Height / 2) - GetSizeFromDpiInt(1f), GetSizeFromDpiInt(ButtonImage.Width), GetSizeFromDpiInt(ButtonImage.Height));
                // The unmodified image is drawn in the down half. Rotate180FlipX is equivalent to
                // a vertical flip, so the same bitmap then serves as the up arrow.
                e.Graphics.DrawImage(ButtonImage, ArrowDownRectangle);
                ButtonImage.RotateFlip(RotateFlipType.Rotate180FlipX);
                e.Graphics.DrawImage(ButtonImage, ArrowUpRectangle);
                ButtonImage.Dispose(); ButtonImage = null;

                string PaintText = GetPaintText();
                if (PaintText != null && PaintText != String.Empty)
                {
                    SolidBrush TextBrush = new SolidBrush(Color.FromArgb(35, 39, 44));
                    // Set text rendering similar to other ribbon items
                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit; 
                    // The text box is inset by scaled CaptionInterspace on the left and
                    // CaptionInterspaceRight from the top. Its width also subtracts both insets
                    // and the button width, so the text stays left of the buttons.
                    Rectangle ShowRectangle = new Rectangle(DisplayRectangle.X + GetSizeFromDpiInt(CaptionInterspace), DisplayRectangle.Y + GetSizeFromDpiInt(CaptionInterspaceRight), DisplayRectangle.Width - GetSizeFromDpiInt(CaptionInterspace) - GetSizeFromDpiInt(CaptionInterspaceRight) - GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Height);
                    // CurrFormat from the constructor keeps the text on one line, untrimmed, and
                    // vertically centred.
                    e.Graphics.DrawString(PaintText, ControlFont, TextBrush, ShowRectangle, CurrFormat);
                    TextBrush.Dispose(); TextBrush = null;
                }

                // The base paint runs after the custom drawing, so anything the base draws appears
                // on top.
                base.OnPaint(e);
            #endregion
        }
    }
}
