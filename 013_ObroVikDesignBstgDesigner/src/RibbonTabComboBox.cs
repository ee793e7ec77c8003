/*
 * Renders a designer-time combo box for a ribbon: a white field showing the selected item's
 * caption, or Text when nothing is selected, next to a narrow arrow button on the right. Mouse
 * movement marks either the field or the arrow as hovered for painting, and a left click on the
 * arrow toggles the drop-down held in ControlsList. Opening goes through the view's
 * LatestOpenedMenu, which closes any other open menu first and then records this combo box. Width
 * and selection changes resize the control and relay out its parent, and a resize or move reopens
 * an open drop-down so it tracks the control.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabComboBox : BstgControl
    {
        /// <summary>
        /// Holds the drop-down items. It is created last in the constructor and released and nulled
        /// in Dispose, so it is null before and after that span.
        /// </summary>
        internal RibbonTabMenuItems ControlsList = null;

        public BstgControl selectedItem = null;
        public BstgControl SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                if (selectedItem == value)
                    return;
                selectedItem = value;
                Invalidate();
                // Only a RibbonTabGroup parent is refreshed. Its control locations are cleared
                // before its size and layout are recomputed, and then the whole view is laid out
                // again. Any other parent is left as it is.
                if ((Parent is RibbonTabGroup))
                {
                    (Parent as RibbonTabGroup).SetControlsLocationsToNull();
                    (Parent as RibbonTabGroup).SetControlMinimumSize();
                    (Parent as RibbonTabGroup).BstgRecalcControls();
                    ParentRibbonTabView.BstgRecalcControls();
                }
            }
        }

        /// <summary>
        /// Starts at Int32.MinValue. Unlike SelectedItem, changing it neither repaints nor relays
        /// out anything.
        /// </summary>
        public int selectedItemID = Int32.MinValue;
        public int SelectedItemID
        {
            get
            {
                return selectedItemID;
            }
            set
            {
                if (selectedItemID == value)
                    return;
                selectedItemID = value;
            }
        }

        /// <summary>
        /// Zero means no explicit width, and SetControlMinimumSize then falls back to DefaultWidth.
        /// </summary>
        private int width = 0;
        public int WidthInt
        {
            get
            {
                return width;
            }
            set
            {
                if (value == width)
                    return;
                width = value;
                SetControlMinimumSize();

                // The parent is resized and relaid out only if one exists. An unparented combo box
                // just takes its new minimum size.
                if ((Parent != null))
                {
                    (Parent as BstgControl).SetControlMinimumSize();
                    (Parent as BstgControl).BstgRecalcControls();
                    Invalidate();
                }
            }
        }

        public override string Text
        {
            get { return text; }
            // The value lives in the local text field and is not passed to the base control. Only
            // a real change triggers a repaint.
            set
            {
                if (text == value)
                    return;
                text = value;
                Invalidate();
            }
        }

        string text = String.Empty;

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

        private string SelectedCaption
        {
            get 
            {
                if (SelectedItem != null)
                    return SelectedItem.Caption;
                
                return Text; 
            }
        }

        internal const int ImageInterspaceMedium = 7;
        internal const int HeightMedium = 22;
        internal const int CaptionRightIndentMedium = 5;
        internal const int ButtonWidth = 15;
        internal const int DefaultWidth = 157;

        public RibbonTabComboBox(RibbonTabView ParentView)
        {
            ParentRibbonTabView = ParentView;
            MinimumSize = new Size(0, 0);
            ControlFont = new Font("Segoe UI", 8f);
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Center;
            CurrFormat.LineAlignment = StringAlignment.Near;
            CurrFormat.Trimming = StringTrimming.None;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
            OneLineHeight = ButtonWidth;
            IsMouseOverInvalidate = false;
            IsDragAndDropAllowed = true;
            HelperTextAllowed = false;
            // Sizing runs before ControlsList exists. SetControlSize checks ControlsList for null,
            // so the reopen step is skipped here rather than failing.
            SetControlMinimumSize();
            if ((Parent != null))
                (Parent as BstgControl).BstgRecalcControls();
            ControlsList = new RibbonTabMenuItems(ParentView, this);
        }

        protected override void Dispose(bool disposing)
        {
            // The drop-down list is disposed and nulled before the base dispose, so later
            // IsMenuShown checks read false.
            if (ControlsList != null)
            {
                ControlsList.Dispose();
                ControlsList = null;
            }
            base.Dispose(disposing);
        }

        internal override void SetControlMinimumSize()
        {
            // Example at unchanged DPI: WidthInt 0 gives 157 by 22, and WidthInt 200 gives 200 by
            // 22. The height never depends on WidthInt.
            int w = GetSizeFromDpiInt(DefaultWidth);
            
            if (WidthInt != 0)
                w = GetSizeFromDpiInt(WidthInt); 
            MinimumSize = new Size(w, GetSizeFromDpiInt(HeightMedium));
            SetControlSize();
        }

        internal override void SetControlSize()
        {
            Size = new Size(MinimumSize.Width, MinimumSize.Height);
            Invalidate();
            // An open drop-down is reopened so it follows the new size.
            if ((ControlsList != null) && ControlsList.IsMenuShown)
                ControlsList.ReOpenMenu();
        }

        private bool isMouseOverButton = false;
        private bool IsMouseOverButton
        {
            get
            {
                return isMouseOverButton;
            }
            set
            {
                if (isMouseOverButton == value)
                    return;
                isMouseOverButton = value;
                Invalidate();
            }
        }

        private bool isMouseOverArrow = false;
        private bool IsMouseOverArrow
        {
            get
            {
                return isMouseOverArrow;
            }
            set
            {
                if (isMouseOverArrow == value)
                    return;
                isMouseOverArrow = value;
                Invalidate();
            }
        }

        private Rectangle ButtonRectangle;
        private Rectangle ArrowRectangle;

        internal void ResizeBaseRectangles()
        {
            // The arrow is the right-most ButtonWidth pixels at full height, and the field takes
            // the rest. At unchanged DPI a 157 pixel wide control gets a 15 pixel arrow and a 142
            // pixel field.
            ArrowRectangle = new Rectangle(DisplayRectangle.X + DisplayRectangle.Width - GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Y, GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Height);
            ButtonRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - ArrowRectangle.Width, DisplayRectangle.Height);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Both rectangles are set in OnPaint, so until the first paint they are empty and no
            // hover state changes. A point inside neither rectangle leaves both flags as they
            // were.
            if (ButtonRectangle.Contains(e.Location))
            {
                IsMouseOverArrow = false;
                IsMouseOverButton = true;
            }
            else
            {
                if (ArrowRectangle.Contains(e.Location))
                {
                    IsMouseOverButton = false;
                    IsMouseOverArrow = true;
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Leaving the control clears both hover flags. Each one repaints only if it was set.
            IsMouseOverArrow = false;
            IsMouseOverButton = false;
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The rectangles are rebuilt on every paint so they match the current
            // DisplayRectangle, both for drawing and for the next mouse test.
            ResizeBaseRectangles();

            // Hover styling applies only while enabled. A hovered arrow is tinted yellow with an
            // orange frame. When only the field is hovered, the arrow stays light gray and just
            // the field frame switches to a slightly different gray.
            if ((IsMouseOverArrow || IsMouseOverButton) && EnabledState)
            {
                Color c1 = Color.FromArgb(244, 246, 247);
                Color c2 = Color.FromArgb(177, 186, 196);
                Color c3 = Color.White;
                Color c4 = Color.FromArgb(177, 186, 196);
                if (isMouseOverArrow)
                {
                    c1 = Color.FromArgb(253, 238, 179);
                    c2 = Color.FromArgb(241, 196, 63);
                }
                else
                {
                    if (isMouseOverButton)
                        c4 = Color.FromArgb(187, 191, 196);
                }

                SolidBrush b2 = new SolidBrush(c1);
                e.Graphics.FillRectangle(b2, ArrowRectangle);
                b2.Dispose();
                b2 = null;

                b2 = new SolidBrush(c3);
                e.Graphics.FillRectangle(b2, ButtonRectangle);
                b2.Dispose();
                b2 = null;

                Pen p2 = new Pen(c4);
                // The field frame keeps its full width, so its right edge lands on the arrow's
                // left column, and the arrow frame drawn next paints over that shared column. Only
                // the height is reduced by one.
                Rectangle r2 = new Rectangle(ButtonRectangle.X, ButtonRectangle.Y, ButtonRectangle.Width, ButtonRectangle.Height - 1);
                e.Graphics.DrawRectangle(p2, r2);
                p2.Dispose();
                p2 = null;

                p2 = new Pen(c2);
                Rectangle r3 = new Rectangle(ArrowRectangle.X, ArrowRectangle.Y, ArrowRectangle.Width - 1, ArrowRectangle.Height - 1);
                e.Graphics.DrawRectangle(p2, r3);
                p2.Dispose();
                p2 = null;
            }
            else
            {
                SolidBrush b1 = new SolidBrush(Color.White);
                e.Graphics.FillRectangle(b1, DisplayRectangle);
                b1.Dispose();
                b1 = null;

                Rectangle r1 = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1, DisplayRectangle.Height - 1);
                Pen p1 = new Pen(Color.FromArgb(212, 214, 217));
                e.Graphics.DrawRectangle(p1, r1);
                p1.Dispose();
                p1 = null;
            }

            // The caption starts ImageInterspaceMedium pixels into the field and stops
            // CaptionRightIndentMedium short of the arrow. It sits one pixel lower and is
            // vertically centered on a single line without wrapping.
            Rectangle captionRect = new Rectangle(ButtonRectangle.X + GetSizeFromDpiInt(ImageInterspaceMedium), ButtonRectangle.Y + 1, ButtonRectangle.Width - GetSizeFromDpiInt(ImageInterspaceMedium) - GetSizeFromDpiInt(CaptionRightIndentMedium), ButtonRectangle.Height);
            StringFormat stringFormat = new StringFormat();
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.FormatFlags = StringFormatFlags.NoWrap;
            SolidBrush brush = new SolidBrush(Color.FromArgb(35, 39, 44));
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            e.Graphics.DrawString(SelectedCaption, ControlFont, brush, captionRect, stringFormat);
            brush.Dispose();
            brush = null;
            stringFormat.Dispose();
            stringFormat = null;

            const string RESOURCE = "ObroVik.Design.";
            // The arrow bitmap is read from the assembly's embedded resources on every paint, and
            // its magenta pixels become transparent.
            Stream stream = Assembly.GetExecutingAssembly().
                GetManifestResourceStream(RESOURCE + @"resources.RibbonTabSplitButton.arrow.bmp");
            Bitmap imgDownArrow = new Bitmap(stream);
            imgDownArrow.MakeTransparent(Color.Magenta);
            if (stream != null)
                stream.Dispose();
            // The image is scaled by GetSizeFromDpiInt, centered in the arrow area with integer
            // division, and then moved down one scaled pixel.
            Rectangle imgRect = new Rectangle(ArrowRectangle.X + Convert.ToInt32((ArrowRectangle.Width - GetSizeFromDpiInt(imgDownArrow.Width)) / 2),
                ArrowRectangle.Y + Convert.ToInt32((ArrowRectangle.Height - GetSizeFromDpiInt(imgDownArrow.Height)) / 2) + GetSizeFromDpiInt(1), GetSizeFromDpiInt(imgDownArrow.Width), GetSizeFromDpiInt(imgDownArrow.Height));
            e.Graphics.DrawImage(imgDownArrow, imgRect);
            imgDownArrow.Dispose();

            base.OnPaint(e);
        }

        internal bool IsMenuShown
        {
            get
            {
                return (ControlsList != null) && (ControlsList.IsMenuShown);
            }
        }

        internal override void ReOpenMenu()
        {
            if (ControlsList != null)
                ControlsList.ReOpenMenu();
        }

        /// <summary>
        /// Unlike OpenMenu, this returns early when the drop-down is already open, so the list is
        /// never closed and shown again.
        /// </summary>
        internal void OpenMenuOver()
        {
            if (IsMenuShown)
                return;
            if (ParentRibbonTabView.LatestOpenedMenu != null)
            {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }
            if (ControlsList != null)
            {
                ControlsList.ShowMenu();
                Invalidate();
                ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }

        internal override void OpenMenu()
        {
            // Any recorded menu is closed first, including this one, so calling OpenMenu while
            // already open closes the list and shows it again. LatestOpenedMenu points to this
            // combo box afterwards only if the list exists.
            if (ParentRibbonTabView.LatestOpenedMenu != null)
            {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }
            if (ControlsList != null)
            {
                ControlsList.ShowMenu();
                Invalidate();
                ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }

        internal override void CloseMenu()
        {
            if (ControlsList != null)
                ControlsList.CloseMenu();
            // LatestOpenedMenu is cleared whatever it held, even when another control was recorded
            // there.
            ParentRibbonTabView.LatestOpenedMenu = null;
        }

        internal void OpenMenuToSelectedControl()
        {
            // Makes sure the list is open before handing over to the list's own
            // OpenMenuToSelectedControl.
            if (!ControlsList.IsMenuShown)
                OpenMenu();
            ControlsList.OpenMenuToSelectedControl();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Base handling runs first. Only a left click inside the arrow toggles the drop-down,
            // and a click on the field opens nothing here.
            base.OnMouseDown(e);
            if ((e.Button == MouseButtons.Left) && ArrowRectangle.Contains(e.Location))
            {
                if (!ControlsList.IsMenuShown)
                    OpenMenu();
                else
                    CloseMenu();
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            // An open drop-down is reopened so it follows the control to its new place.
            if ((ControlsList != null) && ControlsList.IsMenuShown)
                ControlsList.ReOpenMenu();
            base.OnLocationChanged(e);
        }

        internal override bool ContainsControlInChilds(BstgControl ContainedControl)
        {
            // Treats both this control itself and anything held by its drop-down list as
            // contained.
            if (ContainedControl == this)
                return true;
            if (ControlsList.ContainsControlInChilds(ContainedControl))
                return true;            
            return false;
        }

    }
}
