/*
 * A split button for the ribbon designer surface, with a main area and a narrow arrow area, which
 * opens a dropdown list of items held in a RibbonTabMenuItems. The control sizes itself from the
 * selected item's caption and image according to DisplayMode, and resizes its parent group and the
 * whole view whenever the selection changes. Each paint first recomputes the button and arrow
 * rectangles, then draws the background, icon, caption and arrow bitmap. The mouse handlers
 * hit-test against the rectangles from the latest paint. Opening the menu closes whatever menu the
 * parent view recorded as LatestOpenedMenu and records this control in its place.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;
namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabMRUSplitButton : BstgControl
    {
        /// <summary>
        /// The dropdown holding the selectable items, created at the end of the constructor with
        /// this control as owner and disposed and nulled in Dispose; the members that check it for
        /// null act as if no menu exists once it is gone.
        /// </summary>
        internal RibbonTabMenuItems ControlsList;

        // Размеры для DisplayMode = RibbonButtonDisplayMode.Image16AndCaption
        internal const int ImageSizeMedium = 16;
        /// <summary>
        /// Gap left of the image and between image and caption in Image16AndCaption mode; the
        /// minimum width counts it twice.
        /// </summary>
        internal const int ImageInterspaceMedium = 3;
        internal const int HeightMedium = 20;
        /// <summary>
        /// Extra space after the caption, added only to the Image16AndCaption minimum width.
        /// </summary>
        internal const int CaptionRightIndentMedium = 5;
        /// <summary>
        /// Width of the main area in Image16 mode; the arrow strip's ButtonWidth is added to it, so
        /// the unscaled minimum is 21 + 11 = 32 by 20.
        /// </summary>
        internal const int WidthSmall = 21;
        internal const int HeightSmall = 20;
        /// <summary>
        /// Width of the arrow strip at the right edge in both 16-pixel modes, before
        /// GetSizeFromDpiInt scaling.
        /// </summary>
        internal const int ButtonWidth = 11;

        // Размеры для DisplayMode = RibbonButtonDisplayMode.Image32AndCaption
        internal const int ImageSizeLarge = 32;
        /// <summary>
        /// Total height in Image32AndCaption mode; the arrow area below the button gets what
        /// ButtonHeightLarge leaves, 70 - 54 = 16 unscaled.
        /// </summary>
        internal const int HeightLarge = 70;
        internal const int CaptionIndentLarge = 2;
        /// <summary>
        /// Height of the upper clickable part in large mode, which holds both the image and the
        /// caption.
        /// </summary>
        internal const int ButtonHeightLarge = 54;

        // Находится ли мышь в определённом регионе
        private bool isMouseOverButton;
        /// <summary>
        /// Hover flags set by OnMouseMove and cleared by OnMouseLeave; they are changed through the
        /// properties below so that a change triggers a repaint.
        /// </summary>
        private bool isMouseOverArrow;

        // Ректангл кнопки
        private Rectangle ButtonRectangle;
        // Ректангл стрелочки
        private Rectangle ArrowRectangle;

        /// <summary>
        /// Fills the base-class lists: DragAndDropShuffles gets the sibling item types, including
        /// this type, and DragAndDropParents gets the three container types this control can sit
        /// in.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            #region drag-and-drop
            // list itself and parent controls
            #region shuffle1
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
            #endregion
            #region shuffle2
            DragAndDropParents.Add(typeof(RibbonTabGroupSection));
            DragAndDropParents.Add(typeof(RibbonTabGroup));
            DragAndDropParents.Add(typeof(RibbonTabStrip));
            #endregion
            #endregion
        }

        /// <summary>
        /// The setter ignores the same reference; otherwise it stores the item and calls
        /// RecalcSize, because the caption that sets the width comes from this item.
        /// </summary>
        public BstgControl SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                if (this.selectedItem == value)
                    return;
                this.selectedItem = value;
                this.RecalcSize();
            }
        }
        /// <summary>
        /// Resizes in a fixed order: this control first, then the parent group's locations and
        /// minimum size, then the parent's controls, and last the whole view, so that each level
        /// sees the new size of the level below it. ParentRibbonTabView must be set; a parent that
        /// is not a BstgControl yields null from the cast.
        /// </summary>
        internal void RecalcSize()
        {
            this.SetControlMinimumSize();
            if (this.Parent is RibbonTabGroup)
            {
                (this.Parent as RibbonTabGroup).SetControlsLocationsToNull();
                (this.Parent as RibbonTabGroup).SetControlMinimumSize();
            }
            if (this.Parent != null)
                (this.Parent as BstgControl).BstgRecalcControls();
            this.ParentRibbonTabView.BstgRecalcControls();
        }
        /// <summary>
        /// Returns String.Empty when nothing is selected; SetControlMinimumSize compares against
        /// String.Empty to switch to fixed default widths.
        /// </summary>
        private string SelectedCaption
        {
            get
            {
                if (this.SelectedItem != null)
                    return this.SelectedItem.Caption;
                return String.Empty;
            }
        }
        /// <summary>
        /// Only stores the value; unlike SelectedItem, setting it causes no resize or repaint.
        /// </summary>
        public int SelectedItemID
        {
            get { return this.selectedItemID; }
            set
            {
                if (this.selectedItemID == value)
                    return;
                this.selectedItemID = value;
            }
        }
        /// <summary>
        /// Null when no item is selected, and every paint branch then skips drawing the icon.
        /// </summary>
        public Image SelectedImage
        {
            get
            {
                if (SelectedItem != null)
                    return SelectedItem.image;
                return null;
            }
        }
        /// <summary>
        /// Public backing field; assigning it directly bypasses the RecalcSize call made by the
        /// SelectedItem setter.
        /// </summary>
        public BstgControl selectedItem;
        /// <summary>
        /// Starts at int.MinValue, so the first real ID assignment always passes the setter's
        /// equality check.
        /// </summary>
        public int selectedItemID = int.MinValue;

        /// <summary>
        /// Sets the view, font, caption format and base flags, sizes the control, and only then
        /// creates ControlsList. While SetControlMinimumSize runs here, ControlsList is still null,
        /// so SetControlSize skips reopening the menu.
        /// </summary>
        public RibbonTabMRUSplitButton(RibbonTabView ParentView)
        {
            // Привязка к вьюшке
            this.ParentRibbonTabView = ParentView;
            // Минимальный размер
            this.MinimumSize = new Size(0, 0);
            // The same font is used to measure the caption in SetControlMinimumSize and to draw it
            // in OnPaint, so the measured width matches the drawn text.
            this.ControlFont = new Font("Segoe UI", 8);
            // Формат
            this.CurrFormat = new StringFormat();
            // This format, centered horizontally, top-aligned and without wrapping, is used only
            // for the caption in Image32AndCaption mode; the medium mode builds its own format in
            // OnPaint.
            this.CurrFormat.Alignment = StringAlignment.Center;
            this.CurrFormat.LineAlignment = StringAlignment.Near;
            this.CurrFormat.Trimming = StringTrimming.None;
            this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.OneLineHeight = 15;
            this.IsMouseOverInvalidate = false;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = false;
            // Устанавливает минимальные размеры контрола для Small
            this.SetControlMinimumSize();
            // Перемалёвывем родительские контролы квадратной кнопки (а также группу и секцию)
            if (this.Parent != null)
                (this.Parent as BstgControl).BstgRecalcControls();
            // Created after sizing, because the menu takes this control as its owner.
            ControlsList = new RibbonTabMenuItems(ParentView, this);
        }
        /// <summary>
        /// Disposes and nulls the menu before the base cleanup, so later calls to IsMenuShown,
        /// ReOpenMenu or CloseMenu find null and do nothing.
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
        // Устанавливает минимальные размеры контрола
        internal override void SetControlMinimumSize()
        {
            // The Graphics object is used only for MeasureString and is disposed before
            // SetControlSize. If DisplayMode matches none of the three branches, MinimumSize keeps
            // its previous value.
            Graphics g = this.CreateGraphics();
            if (this.DisplayMode == RibbonTabDisplayMode.Image16)
            {
                int width = ((this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.WidthSmall)) + this.GetSizeFromDpiInt(ButtonWidth));
                this.MinimumSize = new Size(width, this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.HeightSmall));
            }
            else if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
            {
                int ImageSizeMediumValue = this.GetSizeFromDpiInt(ImageSizeMedium);
                SizeF sf = g.MeasureString(this.SelectedCaption, this.ControlFont);
                // Example at unit scale: a caption measured at 40.4 rounds to 40, plus 1 is 41,
                // plus the 16 image, 3 * 2 gaps, 5 right indent and 11 arrow strip gives 79.
                int width = (Convert.ToInt32(sf.Width) + 1) + ImageSizeMediumValue +
                    this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.ImageInterspaceMedium) * 2 + this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.CaptionRightIndentMedium) +
                    this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.ButtonWidth);
                // An empty caption replaces the computed width with a fixed scaled 100; the height
                // is a scaled 20 in either case.
                if (this.SelectedCaption == String.Empty)
                    width = this.GetSizeFromDpiInt(100);
                this.MinimumSize = new Size(width, this.GetSizeFromDpiInt(20));
            }
            else if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
            {
                SizeF sf = g.MeasureString(this.SelectedCaption, this.ControlFont);
                // Example at unit scale: a caption measured at 30 gives 30 + 1 + 2 * 2 = 35, which
                // the Math.Max below raises to 4 * 2 + 32 = 40, so the image always fits with its
                // indents.
                int width = Convert.ToInt32(sf.Width) + 1 + this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.CaptionIndentLarge) * 2;
                // With no caption, the width falls back to a scaled 75, which already exceeds the
                // Math.Max floor of 40 at unit scale.
                if (this.SelectedCaption == String.Empty) width = this.GetSizeFromDpiInt(75);
                width = Math.Max(width, 4 * this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.CaptionIndentLarge)
                    + this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.ImageSizeLarge));
                this.MinimumSize = new Size(width, this.GetSizeFromDpiInt(RibbonTabMRUSplitButton.HeightLarge));
            }
            g.Dispose();
            // Called after the Graphics is disposed; it copies the minimum size into Size.
            this.SetControlSize();
        }
        // Устанавливает размер для контрола
        internal override void SetControlSize()
        {
            // The size always equals the minimum size here, so any caption change shrinks or grows
            // the control to fit. The menu is reopened afterwards so its frame matches the new
            // bounds.
            this.Size = new Size(this.MinimumSize.Width, this.MinimumSize.Height);
            this.Invalidate();
            // Переоткрываем меню - для перемалёвки рамки
            if (this.ControlsList != null && this.ControlsList.IsMenuShown)
                this.ControlsList.ReOpenMenu();
        }
        /// <summary>
        /// Invalidates only when the value changes, so repeated mouse moves within the same area do
        /// not repaint the control.
        /// </summary>
        private bool IsMouseOverButton
        {
            get { return isMouseOverButton; }
            set
            {
                if (isMouseOverButton == value) return;
                isMouseOverButton = value;
                this.Invalidate();
            }
        }
        private bool IsMouseOverArrow
        {
            get { return isMouseOverArrow; }
            set
            {
                if (isMouseOverArrow == value) return;
                isMouseOverArrow = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// In the 16-pixel modes the areas sit side by side: for a 79-wide display at unit scale,
        /// the arrow strip is at X 68 with width 11 and the button is 68 wide. In large mode they
        /// are stacked: the button is 54 high and the arrow gets the remaining 16 of 70.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            if ((DisplayMode == RibbonTabDisplayMode.Image16) || (DisplayMode == RibbonTabDisplayMode.Image16AndCaption))
            {
                this.ArrowRectangle = new Rectangle(this.DisplayRectangle.X + this.DisplayRectangle.Width -
                    GetSizeFromDpiInt(ButtonWidth), this.DisplayRectangle.Y, GetSizeFromDpiInt(ButtonWidth), this.DisplayRectangle.Height);

                this.ButtonRectangle = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y,
                    this.DisplayRectangle.Width - this.ArrowRectangle.Width, this.DisplayRectangle.Height);
            }
            else
            {
                this.ButtonRectangle = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y,
                    this.DisplayRectangle.Width, GetSizeFromDpiInt(ButtonHeightLarge));

                this.ArrowRectangle = new Rectangle(this.DisplayRectangle.X, this.ButtonRectangle.Bottom,
                    this.DisplayRectangle.Width, this.DisplayRectangle.Height - this.ButtonRectangle.Height);
            }

        }

        /// <summary>
        /// A point inside neither rectangle leaves both flags as they were. Each change goes
        /// through a setter that invalidates, so moving between areas repaints twice at most.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.ButtonRectangle.Contains(e.Location))
            {
                this.IsMouseOverArrow = false;
                this.IsMouseOverButton = true;
            }
            else if (this.ArrowRectangle.Contains(e.Location))
            {
                this.IsMouseOverButton = false;
                this.IsMouseOverArrow = true;
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            // Clears both flags, so a repaint drops the highlight when the pointer leaves the
            // control.
            this.IsMouseOverArrow = false;
            this.IsMouseOverButton = false;
            base.OnMouseLeave(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs first in every paint, so the hover test, the drawing and the later mouse
            // hit-tests all use rectangles that match the current size and mode.
            ResizeBaseRectangles();

            // Курсор мыши находится над одной из чать меню кнопки
            if ((IsMouseOverArrow || IsMouseOverButton || this.ControlsList.IsMenuShown) && EnabledState)
            {
                Color FirstColorArrow = Color.FromArgb(244, 246, 247);
                Color SecondColorArrow = Color.FromArgb(177, 186, 196);
                Color FirstColorButton = Color.FromArgb(244, 246, 247);
                Color SecondColorButton = Color.FromArgb(177, 186, 196);

                if (isMouseOverArrow || this.ControlsList.IsMenuShown)
                {
                    FirstColorArrow = Color.FromArgb(253, 238, 179);
                    SecondColorArrow = Color.FromArgb(241, 196, 63);
                }
                else if (isMouseOverButton)
                {
                    FirstColorButton = Color.FromArgb(253, 238, 179);
                    SecondColorButton = Color.FromArgb(241, 196, 63);
                }
                // Each area is filled with its first color and outlined with its second color; the
                // brushes and pens are disposed right after use.
                SolidBrush sbBorderArrow = new SolidBrush(FirstColorArrow);
                e.Graphics.FillRectangle(sbBorderArrow, this.ArrowRectangle);
                if (sbBorderArrow != null)
                    sbBorderArrow.Dispose();
                sbBorderArrow = null;

                SolidBrush sbBorderButton = new SolidBrush(FirstColorButton);
                e.Graphics.FillRectangle(sbBorderButton, this.ButtonRectangle);
                if (sbBorderButton != null)
                    sbBorderButton.Dispose();
                sbBorderButton = null;

                
                Pen pPenButton = new Pen(SecondColorButton);
                Rectangle rectPenButton = new Rectangle(
                    this.ButtonRectangle.X,
                    this.ButtonRectangle.Y,
                    this.ButtonRectangle.Width - 1,
                    this.ButtonRectangle.Height - 1);
                // Отступ справа, для DisplayMode = 16х16 + Подпись, чтобы не перекрывать PressedRectangle
                if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
                {
                    rectPenButton = new Rectangle(
                        this.ButtonRectangle.X,
                        this.ButtonRectangle.Y,
                        this.ButtonRectangle.Width - 3,
                        this.ButtonRectangle.Height - 1);
                }
                e.Graphics.DrawRectangle(pPenButton, rectPenButton);
                if (pPenButton != null)
                    pPenButton.Dispose();
                pPenButton = null;

                Pen pPenArrow = new Pen(SecondColorArrow);
                // Shifting the arrow border one pixel left makes it share the vertical edge with
                // the button border; in large mode it shifts one pixel up to share the horizontal
                // edge instead.
                Rectangle rectPenArrow = new Rectangle(
                    this.ArrowRectangle.X - 1,
                    this.ArrowRectangle.Y,
                    this.ArrowRectangle.Width,
                    this.ArrowRectangle.Height - 1);
                if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
                {
                    rectPenArrow = new Rectangle(
                        this.ArrowRectangle.X,
                        this.ArrowRectangle.Y - 1,
                        this.ArrowRectangle.Width - 1,
                        this.ArrowRectangle.Height);
                }
                e.Graphics.DrawRectangle(pPenArrow, rectPenArrow);
                if (pPenArrow != null)
                    pPenArrow.Dispose();
                pPenArrow = null;
            }
            // Закрашиваем фон контрола светло-серыми линиями
            else
                if (this.Parent != null)
                    if (this.Parent is RibbonTabGroup ||
                        this.Parent is RibbonTabGroupSection ||
                        this.Parent is RibbonTabStrip)
                    {
                        // The view's BottomRectangle origin is converted through screen
                        // coordinates into this control's client space, so the white-to-gray
                        // vertical gradient lines up with the view's band and does not restart at
                        // the control's top. Parents other than the three container types get no
                        // background here.
                        Point PointButton = this.PointToClient(this.ParentRibbonTabView.PointToScreen(new Point(
                            this.ParentRibbonTabView.BottomRectangle.X,
                            this.ParentRibbonTabView.BottomRectangle.Y)));
                        LinearGradientBrush lgb = new LinearGradientBrush(
                            new Rectangle(
                                PointButton.X,
                                PointButton.Y,
                                this.ParentRibbonTabView.BottomRectangle.Width,
                                this.ParentRibbonTabView.BottomRectangle.Height),
                            Color.White,
                            Color.FromArgb(237, 240, 242),
                            LinearGradientMode.Vertical);
                        e.Graphics.FillRectangle(lgb, this.DisplayRectangle);
                        if (lgb != null)
                            lgb.Dispose();
                        lgb = null;
                    }

            // Рисуем иконку и текст
            if (this.DisplayMode == RibbonTabDisplayMode.Image16)
            {
                // The 16-pixel image is centered in the button area using integer division; a 21
                // by 20 button gives offsets (21 - 16) / 2 = 2 and (20 - 16) / 2 = 2.
                // DrawImageUnscaledAndClipped draws at native size, so a larger image is cropped
                // to this box.
                int ImageSizeSmallValue = this.GetSizeFromDpiInt(ImageSizeMedium);
                Rectangle rect = new Rectangle(this.ButtonRectangle.X +
                    Convert.ToInt32((this.ButtonRectangle.Width - ImageSizeSmallValue) / 2),
                    this.ButtonRectangle.Y + Convert.ToInt32((this.ButtonRectangle.Height - ImageSizeSmallValue) / 2),
                    ImageSizeSmallValue, ImageSizeSmallValue);


                if (this.SelectedImage != null)
                {
                    e.Graphics.DrawImageUnscaledAndClipped(this.SelectedImage, rect);
                }
            }
            else if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
            {
                // The image sits one interspace from the left edge and is centered vertically; the
                // caption starts one more interspace after the image's right edge.
                int ImageSizeMediumValue = this.GetSizeFromDpiInt(ImageSizeMedium);
                int ImageInterspaceMediumValue = this.GetSizeFromDpiInt(ImageInterspaceMedium);
                // Иконка
                Rectangle ImageRect = new Rectangle(this.ButtonRectangle.X + ImageInterspaceMediumValue,
                    this.ButtonRectangle.Y +
                    Convert.ToInt32((this.ButtonRectangle.Height - ImageSizeMediumValue) / 2),
                    ImageSizeMediumValue, ImageSizeMediumValue);
                if (this.SelectedImage != null)
                {
                    e.Graphics.DrawImageUnscaledAndClipped(this.SelectedImage, ImageRect);
                }
                // Подпись
                Rectangle CaptionRect = new Rectangle(ImageRect.Right + ImageInterspaceMediumValue,
                    this.ButtonRectangle.Y + 1,
                    this.ButtonRectangle.Width - ImageRect.Width - ImageInterspaceMediumValue,
                    this.ButtonRectangle.Height);

                // A local left-aligned, vertically centered format is used here instead of
                // CurrFormat, and it is disposed once the caption is drawn.
                StringFormat formatLabel = new StringFormat();
                formatLabel.LineAlignment = StringAlignment.Center;
                formatLabel.Alignment = StringAlignment.Near;
                formatLabel.FormatFlags = StringFormatFlags.NoWrap;
                SolidBrush sbText = new SolidBrush(Color.FromArgb(35, 39, 44));
                // The ClearType hint stays set on e.Graphics for the rest of this paint, including
                // the arrow bitmap and base.OnPaint.
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(this.SelectedCaption, ControlFont, sbText, CaptionRect, formatLabel);
                if (sbText != null)
                    sbText.Dispose();
                sbText = null;
                if (formatLabel != null)
                    formatLabel.Dispose();
                formatLabel = null;
            }
            else if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
            {
                // The image box is capped at the image's own size when that is smaller, but the
                // horizontal offset is computed from the full large size, so a narrower image
                // starts where a full-size one would. The image sits 5 scaled pixels below the
                // top.
                int ImageSizeLargeValue = this.GetSizeFromDpiInt(ImageSizeLarge);
                int ImageWidth = ImageSizeLargeValue;
                int ImageHeight = ImageSizeLargeValue;
                if (this.SelectedImage != null)
                {
                    ImageWidth = Math.Min(ImageWidth, this.SelectedImage.Size.Width);
                    ImageHeight = Math.Min(ImageHeight, this.SelectedImage.Size.Height);
                }
                // Иконка
                Rectangle ImageRect = new Rectangle(
                    this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - ImageSizeLargeValue) / 2),
                    this.DisplayRectangle.Y + this.GetSizeFromDpiInt(5),
                    ImageWidth, ImageHeight);
                if (this.SelectedImage != null)
                {
                    e.Graphics.DrawImageUnscaledAndClipped(this.SelectedImage, ImageRect);
                }
                // Подпись
                Rectangle CaptionRect = new Rectangle(this.DisplayRectangle.X,
                    this.ButtonRectangle.Y + ImageSizeLargeValue + this.GetSizeFromDpiInt(5)
                    + this.GetSizeFromDpiInt(CaptionIndentLarge),
                    this.DisplayRectangle.Width, this.ButtonRectangle.Height);
                // The caption starts below the image: at unit scale its top is button Y + 32 + 5 +
                // 2 = Y + 39. It is drawn with CurrFormat, centered and top-aligned.
                SolidBrush sbText = new SolidBrush(Color.FromArgb(35, 39, 44));
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(this.SelectedCaption, this.ControlFont, sbText, CaptionRect, this.CurrFormat);
                if (sbText != null)
                    sbText.Dispose();
                sbText = null;
            }

            // Иконка меню - стрелка
            string textFile;
            {
                // The manifest resource name is the namespace prefix joined to the resource path;
                // the same arrow bitmap is drawn in every display mode.
                const string textAssembly = "ObroVik.Design.";
                textFile = textAssembly + @"resources.RibbonTabSplitButton.arrow.bmp";
            }
            // The bitmap is loaded from the executing assembly on every paint, its magenta pixels
            // are made transparent, and it is disposed at the end of this method.
            Stream stream = System.Reflection.Assembly.GetExecutingAssembly().
                GetManifestResourceStream(textFile);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
            bitmap.MakeTransparent(System.Drawing.Color.Magenta);
            if (stream != null)
                stream.Dispose();

            // In the 16-pixel modes the arrow is centered horizontally in the arrow strip, with
            // its top one scaled pixel below the strip's vertical middle; its drawn size is the
            // bitmap's size passed through GetSizeFromDpiInt.
            Rectangle ArrowIconRectangle = new Rectangle(
                this.ArrowRectangle.X + Convert.ToInt32((this.ArrowRectangle.Width - GetSizeFromDpiInt(bitmap.Width)) / 2),
                this.ArrowRectangle.Y + Convert.ToInt32(this.ArrowRectangle.Height / 2) + GetSizeFromDpiInt(1),
                GetSizeFromDpiInt(bitmap.Width),
                GetSizeFromDpiInt(bitmap.Height));
            // In large mode the arrow is centered across the full control width and placed 3
            // scaled pixels below the top of the lower area.
            if (this.DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
            {
                ArrowIconRectangle = new Rectangle(
                    this.DisplayRectangle.X + Convert.ToInt32((this.DisplayRectangle.Width - GetSizeFromDpiInt(bitmap.Width)) / 2),
                    this.ArrowRectangle.Y + GetSizeFromDpiInt(3),
                    GetSizeFromDpiInt(bitmap.Width),
                    GetSizeFromDpiInt(bitmap.Height));
            }
            e.Graphics.DrawImage(bitmap, ArrowIconRectangle);
            bitmap.Dispose();

            // The base paint runs after all custom drawing.
            base.OnPaint(e);
        }
        internal bool IsMenuShown
        {
            get
            {
                // False once Dispose has nulled the menu.
                return this.ControlsList != null &&
                    this.ControlsList.IsMenuShown;
            }
        }
        internal override void ReOpenMenu()
        {
            if (this.ControlsList != null)
                this.ControlsList.ReOpenMenu();
        }
        // Открываем меню, если за ним уже ничего не открыто
        internal void OpenMenuOver()
        {
            // Does nothing when this menu is already open. Otherwise it closes any other menu the
            // view recorded, shows this one and records this control as the view's latest menu.
            if (IsMenuShown)
                return;
            if (this.ParentRibbonTabView.LatestOpenedMenu != null)
            {
                this.ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                this.ParentRibbonTabView.LatestOpenedMenu = null;
            }
            if (this.ControlsList != null)
            {
                this.ControlsList.ShowMenu();
                this.Invalidate();
                this.ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }
        // Открываем окно, несмотря на уже открытые другие окна
        internal override void OpenMenu()
        {
            // Unlike OpenMenuOver there is no early return: if this control is already the latest
            // menu, it is closed through CloseMenu and then shown again.
            if (this.ParentRibbonTabView.LatestOpenedMenu != null)
            {
                this.ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                this.ParentRibbonTabView.LatestOpenedMenu = null;
            }
            if (this.ControlsList != null)
            {
                this.ControlsList.ShowMenu();
                this.Invalidate();
                this.ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }
        /// <summary>
        /// Clears the view's LatestOpenedMenu even when that entry points to another control.
        /// </summary>
        internal override void CloseMenu()
        {
            if (this.ControlsList != null)
                this.ControlsList.CloseMenu();
            this.ParentRibbonTabView.LatestOpenedMenu = null;
        }
        /// <summary>
        /// Opens the menu first when it is closed, so the list can then move to the selected item
        /// inside a visible menu.
        /// </summary>
        internal void OpenMenuToSelectedControl()
        {
            if (!this.ControlsList.IsMenuShown)
                this.OpenMenu();
            this.ControlsList.OpenMenuToSelectedControl();
        }
        /// <summary>
        /// Only a left click inside the arrow area toggles the menu; clicks on the button area are
        /// left to the base handler, which runs first.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if ((e.Button == MouseButtons.Left) && this.ArrowRectangle.Contains(e.Location))
            {
                if (!this.ControlsList.IsMenuShown)
                    this.OpenMenu();
                else
                    this.CloseMenu();
            }
        }

        // Если позиция изменилась и окно открыто, меняем его следом за кнопкой. Окно - зависимое
        protected override void OnLocationChanged(EventArgs e)
        {
            // Reopened before the base handler runs, so the dependent menu window is placed
            // against the new location.
            if (this.ControlsList != null && this.ControlsList.IsMenuShown)
            {
                this.ControlsList.ReOpenMenu();
            }
            base.OnLocationChanged(e);
        }
        /// <summary>
        /// Returns true for the control itself; otherwise the search continues into the items held
        /// by the dropdown list.
        /// </summary>
        internal override bool ContainsControlInChilds(BstgControl ContainedControl)
        {
            if (ContainedControl == this) return true;
            return this.ControlsList.ContainsControlInChilds(ContainedControl);
        }
    }
}
