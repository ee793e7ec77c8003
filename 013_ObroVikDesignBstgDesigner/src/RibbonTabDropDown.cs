/*
 * Draws and drives a designer drop-down: a caption area showing the selected item's caption, with
 * an arrow part on the right that toggles the RibbonTabMenuItems list held in ControlsList. Its
 * size comes from WidthInt, or DefaultWidth when that is 0, and HeightMedium, both DPI-scaled; a
 * resize or move re-opens a menu that is shown. Opening goes through the view's LatestOpenedMenu,
 * so a menu opened here first closes the one recorded there. Changing SelectedItem or WidthInt
 * makes the parent lay out again. RibbonTabEmpty is a 1-pixel control that paints nothing.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabDropDown : BstgControl
    {
        #region Fields

        /// <summary>
        /// Pixel values before scaling; most uses pass them through GetSizeFromDpiInt.
        /// </summary>
        internal const int ImageInterspaceMedium = 7;
        internal const int HeightMedium = 22;
        internal const int CaptionRightIndentMedium = 5;
        internal const int ButtonWidth = 15;
        internal const int DefaultWidth = 129;

        /// <summary>
        /// Owned menu list, created last in the constructor and disposed with this control.
        /// </summary>
        internal RibbonTabMenuItems ControlsList;

        public BstgControl selectedItem;
        private int width;
        /// <summary>
        /// Starts at Int32.MinValue; the setter only stores a changed value and triggers nothing
        /// else.
        /// </summary>
        public int selectedItemID = Int32.MinValue;

        #endregion

        /// <summary>
        /// Fills the base class's lists with the item types registered in DragAndDropShuffles and
        /// the container types allowed in DragAndDropParents.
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

        #region Properties

        public BstgControl SelectedItem
        {
            get { return selectedItem; }
            // Setting the same item does nothing; a new one repaints the caption and, inside a
            // RibbonTabGroup, clears the group's child positions, recomputes its minimum size and
            // lays out both the group and the whole view.
            set
            {
                if (selectedItem == value)
                    return;
                selectedItem = value;
                this.Invalidate();
                if (this.Parent is RibbonTabGroup)
                {
                    (this.Parent as RibbonTabGroup).SetControlsLocationsToNull();
                    (this.Parent as RibbonTabGroup).SetControlMinimumSize();
                    (this.Parent as RibbonTabGroup).BstgRecalcControls();
                    ParentRibbonTabView.BstgRecalcControls();
                }
            }
        }

        public int SelectedItemID
        {
            get { return selectedItemID; }
            set
            {
                if (selectedItemID == value)
                    return;
                selectedItemID = value;
            }
        }

        /// <summary>
        /// 0 means DefaultWidth. A new value recomputes the minimum size, which also resizes the
        /// control, then has the parent recompute its size and layout.
        /// </summary>
        public int WidthInt
        {
            get { return width; }
            set
            {
                if (value == width)
                    return;
                width = value;
                SetControlMinimumSize();
                if (this.Parent != null)
                {
                    (this.Parent as BstgControl).SetControlMinimumSize();
                    (this.Parent as BstgControl).BstgRecalcControls();
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Empty text when nothing is selected, so painting can always draw it.
        /// </summary>
        string SelectedCaption
        {
            get
            {
                if (SelectedItem != null)
                    return SelectedItem.Caption;
                return string.Empty;
            }
        }

        #endregion

        public RibbonTabDropDown(RibbonTabView ParentView)
        {
            this.ParentRibbonTabView = ParentView;

            MinimumSize = new Size(0, 0);
            ControlFont = new Font("Segoe UI", 8f);
            // OnPaint declares a local StringFormat with the same name, so this format does not
            // reach the caption drawn there.
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Center;
            CurrFormat.LineAlignment = StringAlignment.Near;
            CurrFormat.Trimming = StringTrimming.None;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
            OneLineHeight = ButtonWidth;
            IsMouseOverInvalidate = false;
            IsDragAndDropAllowed = true;
            HelperTextAllowed = false;
            // Sizing runs before ControlsList exists, which is why SetControlSize checks it for
            // null.
            SetControlMinimumSize();

            if (this.Parent != null)
                (this.Parent as BstgControl).BstgRecalcControls();

            ControlsList = new RibbonTabMenuItems(ParentView, this);
        }

        /// <summary>
        /// Disposes the menu list before the base and clears the reference, so the null checks
        /// elsewhere treat it as gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ControlsList != null)
            {
                ControlsList.Dispose();
                ControlsList = null;
            }
            base.Dispose(disposing);
        }

        #region Sizes

        /// <summary>
        /// At a scale factor of 1, WidthInt 0 gives 129 x 22 and WidthInt 200 gives 200 x 22.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            int currWidth = GetSizeFromDpiInt(DefaultWidth);
            if (WidthInt != 0)
                currWidth = GetSizeFromDpiInt(WidthInt);

            MinimumSize = new Size(currWidth, GetSizeFromDpiInt(HeightMedium));

            SetControlSize();
        }

        /// <summary>
        /// The size is fixed at the minimum; a shown menu is reopened after the resize.
        /// </summary>
        internal override void SetControlSize()
        {
            this.Size = new Size(MinimumSize.Width, MinimumSize.Height);
            this.Invalidate();
            if (ControlsList != null && ControlsList.IsMenuShown)
                ControlsList.ReOpenMenu();
        }

        #endregion

        #region Drawing

        bool isMouseOverButton = false;
        bool isMouseOverArrow = false;

        bool IsMouseOverButton
        {
            get { return isMouseOverButton; }
            set
            {
                if (isMouseOverButton == value)
                    return;
                isMouseOverButton = value;
                this.Invalidate();
            }
        }

        bool IsMouseOverArrow
        {
            get { return isMouseOverArrow; }
            set
            {
                if (isMouseOverArrow == value)
                    return;
                isMouseOverArrow = value;
                this.Invalidate();
            }
        }

        Rectangle ButtonRectangle;
        Rectangle ArrowRectangle;

        /// <summary>
        /// The arrow takes the rightmost scaled ButtonWidth at full height, the caption part the
        /// rest: width 129 at scale 1 gives the arrow X 114 to 128 and the button X 0 to 113. It is
        /// recomputed at every paint, so mouse hit tests use the latest paint's rectangles.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            ArrowRectangle = new Rectangle(
                this.DisplayRectangle.X + this.DisplayRectangle.Width - GetSizeFromDpiInt(ButtonWidth),
                this.DisplayRectangle.Y,
                GetSizeFromDpiInt(ButtonWidth),
                this.DisplayRectangle.Height);

            ButtonRectangle = new Rectangle(
                this.DisplayRectangle.X, 
                this.DisplayRectangle.Y, 
                this.DisplayRectangle.Width - ArrowRectangle.Width,
                this.DisplayRectangle.Height);
        }

        /// <summary>
        /// A point in neither rectangle leaves both flags unchanged; each flag setter repaints only
        /// when its value changes.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (ButtonRectangle.Contains(e.Location))
            {
                IsMouseOverArrow = false;
                IsMouseOverButton = true;
            }
            else if (ArrowRectangle.Contains(e.Location))
            {
                IsMouseOverButton = false;
                IsMouseOverArrow = true;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            IsMouseOverArrow = false;
            IsMouseOverButton = false;
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ResizeBaseRectangles();

            // The highlighted look applies only when enabled and when either part is hovered or
            // the menu is open; otherwise it draws plain white with a light grey border.
            if ((isMouseOverArrow || isMouseOverButton || ControlsList.IsMenuShown) && EnabledState)
            {
                Color ggA = Color.FromArgb(244, 246, 247);
                Color ggB = Color.FromArgb(177, 186, 196);

                Color bgA = Color.White;
                Color bgB = Color.FromArgb(177, 186, 196);


                // The arrow part turns yellow while hovered or while the menu is open; hovering
                // the caption part only darkens its border.
                if (isMouseOverArrow || ControlsList.IsMenuShown)
                {
                    ggA = Color.FromArgb(253, 238, 179);
                    ggB = Color.FromArgb(241, 196, 63);
                }
                else if (isMouseOverButton)
                {
                    bgB = Color.FromArgb(187, 191, 196);
                }
                
                SolidBrush ggSB = new SolidBrush(ggA);
                e.Graphics.FillRectangle(ggSB, ArrowRectangle);
                if (ggSB != null) ggSB.Dispose(); ggSB = null;


                SolidBrush bgSB = new SolidBrush(bgA);
                e.Graphics.FillRectangle(bgSB, ButtonRectangle);
                if (bgSB != null) bgSB.Dispose(); bgSB = null;


                Pen buttonPen = new Pen(bgB);
                Rectangle buttonR = new Rectangle(
                    ButtonRectangle.X,
                    ButtonRectangle.Y,
                    ButtonRectangle.Width,
                    ButtonRectangle.Height - 1);
                e.Graphics.DrawRectangle(buttonPen, buttonR);
                if (buttonPen != null) buttonPen.Dispose(); buttonPen = null;


                Pen arrowPen = new Pen(ggB);
                // DrawRectangle covers width + 1 by height + 1 pixels, so 1 is subtracted to keep
                // the outline inside the control.
                Rectangle arrowR = new Rectangle(
                    ArrowRectangle.X,
                    ArrowRectangle.Y,
                    ArrowRectangle.Width - 1,
                    ArrowRectangle.Height - 1);
                e.Graphics.DrawRectangle(arrowPen, arrowR);
                if (arrowPen != null) arrowPen.Dispose(); arrowPen = null;
            }
            else
            {
                SolidBrush sb = new SolidBrush(Color.White);
                e.Graphics.FillRectangle(sb, this.DisplayRectangle);
                if (sb != null) sb.Dispose(); sb = null;

                Rectangle buttonR = new Rectangle(
                    this.DisplayRectangle.X,
                    this.DisplayRectangle.Y,
                    this.DisplayRectangle.Width - 1,
                    this.DisplayRectangle.Height - 1);
                Pen arrowPen = new Pen(Color.FromArgb(212, 214, 217));
                e.Graphics.DrawRectangle(arrowPen, buttonR);
                if (arrowPen != null) arrowPen.Dispose(); arrowPen = null;
            }

            // The caption is inset by the scaled ImageInterspaceMedium on the left and
            // CaptionRightIndentMedium on the right, vertically centred and not wrapped.
            Rectangle rect = new Rectangle(
                                ButtonRectangle.X + GetSizeFromDpiInt(ImageInterspaceMedium),
                                ButtonRectangle.Y + 1,
                                ButtonRectangle.Width - GetSizeFromDpiInt(ImageInterspaceMedium) - GetSizeFromDpiInt(CaptionRightIndentMedium),
                                ButtonRectangle.Height);

            StringFormat CurrFormat = new StringFormat();
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

            SolidBrush brush = new SolidBrush(Color.FromArgb(35, 39, 44));
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            e.Graphics.DrawString(SelectedCaption, ControlFont, brush, rect, CurrFormat);
            if (brush != null) brush.Dispose(); brush = null;
            if (CurrFormat != null) CurrFormat.Dispose(); CurrFormat = null;

            // The arrow bitmap is read from embedded resources on each paint, with magenta made
            // transparent, then centred in the arrow part at its scaled size and one scaled pixel
            // lower.
            string resources = "ObroVik.Design.";
            System.IO.Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resources + "resources.RibbonTabSplitButton.arrow.bmp");
            Bitmap currImage = new Bitmap(myStream);
            currImage.MakeTransparent(Color.Magenta);
            if (myStream != null) myStream.Dispose();

            Rectangle arrowRectangle = new Rectangle(
                ArrowRectangle.X + (Convert.ToInt32((ArrowRectangle.Width - GetSizeFromDpiInt(currImage.Width)) / 2)),
                ArrowRectangle.Y + (Convert.ToInt32((ArrowRectangle.Height - GetSizeFromDpiInt(currImage.Height)) / 2)) + GetSizeFromDpiInt(1),
                GetSizeFromDpiInt(currImage.Width),
                GetSizeFromDpiInt(currImage.Height));

            e.Graphics.DrawImage(currImage, arrowRectangle);
            currImage.Dispose();

            base.OnPaint(e);

        }

        #endregion

        /// <summary>
        /// False while ControlsList is null, as after Dispose.
        /// </summary>
        internal bool IsMenuShown
        {
            get { return ControlsList != null && ControlsList.IsMenuShown; }
        }

        internal override void ReOpenMenu()
        {
            if (ControlsList != null)
                ControlsList.ReOpenMenu();
        }

        /// <summary>
        /// Does nothing if already open; otherwise it closes the menu the view recorded as last
        /// opened and records this control instead.
        /// </summary>
        internal void OpenMenuOver()
        {
            if (IsMenuShown == true)
                return;

            if (ParentRibbonTabView.LatestOpenedMenu != null)
            {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }


            if (ControlsList != null)
            {
                ControlsList.ShowMenu();
                this.Invalidate();
                ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }

        /// <summary>
        /// Unlike OpenMenuOver there is no already-open check: when this control is the recorded
        /// menu, its list is closed and then shown again.
        /// </summary>
        internal override void OpenMenu()
        {
            if (ParentRibbonTabView.LatestOpenedMenu != null)
            {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }

            if (ControlsList != null)
            {
                ControlsList.ShowMenu();
                this.Invalidate();
                ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }

        /// <summary>
        /// Clears the view's LatestOpenedMenu whichever control it currently refers to.
        /// </summary>
        internal override void CloseMenu()
        {
            if (ControlsList != null)
                ControlsList.CloseMenu();
            ParentRibbonTabView.LatestOpenedMenu = null;
        }

        /// <summary>
        /// Shows the list first if needed, since opening toward the selected item is delegated to
        /// it.
        /// </summary>
        internal void OpenMenuToSelectedControl()
        {
            if (!ControlsList.IsMenuShown)
                OpenMenu();
            ControlsList.OpenMenuToSelectedControl();
        }

        #region Events

        /// <summary>
        /// Only a left click on the arrow part toggles the menu; clicks on the caption part get
        /// base handling alone.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (ArrowRectangle.Contains(e.Location))
                {
                    if (!ControlsList.IsMenuShown)
                        OpenMenu();
                    else
                        CloseMenu();
                }
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            if (ControlsList != null && ControlsList.IsMenuShown)
                ControlsList.ReOpenMenu();
            base.OnLocationChanged(e);
        }

        /// <summary>
        /// True for this control itself or for anything the menu list reports as contained in it.
        /// </summary>
        internal override bool ContainsControlInChilds(BstgControl ContainedControl)
        {
            if (ContainedControl == this) 
                return true;
            return ControlsList.ContainsControlInChilds(ContainedControl);
        }

        #endregion
    }

    /// <summary>
    /// The constructor sets a scaled 1x1 minimum, which SetControlMinimumSize replaces with an
    /// unscaled 1x1; helper text, hover repaints, enabled state and expanding are turned off.
    /// </summary>
    public class RibbonTabEmpty : BstgControl
    {
        public RibbonTabEmpty(RibbonTabView ParentView)
        {
            ParentRibbonTabView = ParentView;
            MinimumSize = new Size(GetSizeFromDpiInt(1), GetSizeFromDpiInt(1));
            HelperTextAllowed = false;
            IsMouseOverInvalidate = false;
            EnabledStateAllowed = false;
            ExpandAllowed = false;
        }

        internal override void SetControlMinimumSize()
        {
            MinimumSize = new Size(1, 1);
        }

        internal override void SetControlSize()
        {
            this.Size = this.MinimumSize;
        }

        /// <summary>
        /// The empty override skips base painting, so only the background is drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
        }
    }
}
