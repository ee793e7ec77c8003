/*
 * Provides a ribbon designer control that shows a button with a drop arrow and owns a
 * RibbonTabMenuItems list, which it opens as a flyout menu. Layout and painting depend on two
 * things: whether the control sits inside a RibbonTabMenuSection (popup mode, reported by IsPopup)
 * and its DisplayMode. SetControlMinimumSize measures the caption and helper text, sets
 * MinimumSize and then calls SetControlSize, which sets Size and reopens a shown menu. OnPaint
 * first calls ResizeBaseRectangles to split the client area into button and arrow parts, then
 * draws the background, image, text and arrow bitmap from those parts. Opening and closing go
 * through ControlsList and through the parent view's LatestOpenedMenu, which a non-popup anchor
 * closes before it opens its own menu and then sets to itself.
 */
#region Using Directives

using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

#endregion

namespace ObroVik.Design.BstgDesigner
{
    #region RibbonTabFlyoutAnchor

    /// <summary>
    /// Overrides the BstgControl hooks for sizing, menu opening and closing, and child containment,
    /// so that the view can treat this control like its other menu-owning controls.
    /// </summary>
    public class RibbonTabFlyoutAnchor : BstgControl
    {
        /// <summary>
        /// Holds the flyout's items. It is created last in the constructor, so it is still null
        /// while the constructor's sizing call runs. Dispose disposes it and sets it to null.
        /// </summary>
        internal RibbonTabMenuItems ControlsList;
        #region Private Members

        /// <summary>
        /// Bold copy of ControlFont, built in the constructor. It is used only for the caption of
        /// popup items in Image32AndCaption mode, both when measuring and when painting, and
        /// Dispose releases it.
        /// </summary>
        private Font ControlFontBold;

        #endregion

        #region Private Constants

        //Medium
        internal const int ImageSizeMedium = 16;
        /// <summary>
        /// Gap placed on each side of the 16-unit image in Image16AndCaption mode, which is why the
        /// minimum width adds it twice.
        /// </summary>
        internal const int ImageInterspaceMedium = 3;
        internal const int HeightMedium = 20;
        internal const int CaptionRightIndentMedium = 3;
        /// <summary>
        /// Width of the image area in ImageOnly mode; ButtonWidth is added to it to make room for
        /// the arrow strip.
        /// </summary>
        internal const int WidthSmall = 25;
        internal const int HeightSmall = 20;
        /// <summary>
        /// Width of the arrow strip on the right in ImageOnly, Image16AndCaption and popup layouts;
        /// it is also passed to the caption measurement of the large layout.
        /// </summary>
        internal const int ButtonWidth = 12;

        //Large
        internal const int ImageSizeLarge = 32;
        /// <summary>
        /// Full height of the large layout. Of its 67 unscaled units, the top ButtonHeightLarge
        /// (39) form the image area and the remaining 28 form the caption and arrow area.
        /// </summary>
        internal const int HeightLarge = 67;
        internal const int CaptionIndentLarge = 2;
        internal const int ButtonHeightLarge = 39;

        //Popup
        internal const int ImageSizeMenu16 = 22;
        /// <summary>
        /// Gap between the popup image column and the caption. The column width is ImageSizeMenu16
        /// (22), so a 16-unit image centered in it gets (22 - 16) / 2 = 3 units of left padding.
        /// </summary>
        internal const int CaptionIndentMenu = 3;
        internal const int CaptionRightIndentMenu = 10;

        /// <summary>
        /// Default popup item height, returned by GetHeightFromParent unless the parent section
        /// shows large items.
        /// </summary>
        internal const int HeightMenu = 23;

        /// <summary>
        /// Width of the image column of a large popup item. The 32-unit image is centered in it,
        /// starting (38 - 32) / 2 = 3 units in, and the caption starts at the column's right edge.
        /// </summary>
        internal const int ImageSizeMenu32 = 38;
        internal const int ImageTopIndent32 = 6;
        internal const int CaptionIndentMenu32 = 23;
        internal const int CaptionIndentPopupMenu32 = 4;
        internal const int HelperTextIndent = 2;
        internal const int HeightMenu32 = 24;

        /// <summary>
        /// Popup item height used when the parent section shows large items; it is also the lower
        /// bound for the measured height of a large popup item.
        /// </summary>
        internal const int HeightPopupMenu32 = 43;

        #endregion

        #region Protected Method

        /// <summary>
        /// Fills the base class drag-and-drop lists: the control types listed in
        /// DragAndDropShuffles (this type included) and the container types accepted in
        /// DragAndDropParents.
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

            DragAndDropParents.Add(typeof(RibbonTabGroup));
            DragAndDropParents.Add(typeof(RibbonTabMenuSection));
            DragAndDropParents.Add(typeof(RibbonTabGroupSection));
            DragAndDropParents.Add(typeof(RibbonTabStrip));
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Popup mode means the control is hosted in a RibbonTabMenuSection. Every layout, paint
        /// and menu-registration branch in this class switches on this result, so moving the
        /// control between containers changes its whole geometry.
        /// </summary>
        internal bool IsPopup()
        {
            if (Parent != null && Parent is RibbonTabMenuSection)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delegates to the item list and returns false once ControlsList is null, for example
        /// after Dispose.
        /// </summary>
        public bool IsIncludeParent(BstgControl IncludedParent)
        {
            return ControlsList != null && ControlsList.IsIncludeParent(IncludedParent);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the fonts and string format before SetControlMinimumSize, because the measurement
        /// needs them.
        /// </summary>
        public RibbonTabFlyoutAnchor(RibbonTabView ParentView)
        {
            ParentRibbonTabView = ParentView;

            // Clears any minimum size first so that SetControlMinimumSize can set the size it
            // measures.
            MinimumSize = new Size(0, 0);

            ControlFont = new Font("Segoe UI", 8);
            ControlFontBold = new Font(ControlFont, FontStyle.Bold);

            // Shared format for measuring the large caption and the popup helper text; word
            // trimming drops whole words that do not fit the layout box.
            CurrFormat = new StringFormat()
                             {
                                 Alignment = StringAlignment.Near,
                                 LineAlignment = StringAlignment.Near,
                                 Trimming = StringTrimming.Word
                             };

            // Height of one caption line. The large layout allows two lines, so its caption
            // measurement is limited to 30 units.
            OneLineHeight = 15;
            IsMouseOverInvalidate = true;
            AllowedCloseMenuIfSelected = false;

            IsDragAndDropAllowed = true;

            HelperTextAllowed = false;

            // Runs while ControlsList is still null, so the null check in SetControlSize skips
            // reopening a menu at this point.
            SetControlMinimumSize();

            if (Parent != null)
            {
                (Parent as BstgControl).BstgRecalcControls();
            }

            // The item list receives this anchor as its owner; all menu opening and closing below
            // goes through it.
            ControlsList = new RibbonTabMenuItems(ParentView, this);
        }

        /// <summary>
        /// Releases the bold font and the item list before the base dispose. Setting the fields to
        /// null makes the null checks skip them if Dispose is called again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ControlFontBold != null)
            {
                ControlFontBold.Dispose();
            }
            ControlFontBold = null;

            if (ControlsList != null)
            {
                ControlsList.Dispose();
                ControlsList = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Getting/Seting Minimum and Maximum Size

        /// <summary>
        /// Returns the popup item height. The parent section's DisplayMode decides it, not this
        /// control's own mode: for example, an anchor shown with Image16AndCaption inside a section
        /// that uses Image32AndCaption still gets the taller HeightPopupMenu32.
        /// </summary>
        private int GetHeightFromParent()
        {
            int result = GetSizeFromDpiInt(HeightMenu);

            if (IsPopup() && Parent != null && (Parent as BstgControl).DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
            {
                result = GetSizeFromDpiInt(HeightPopupMenu32);
            }

            return result;
        }

        /// <summary>
        /// Computes MinimumSize from the caption, the helper text, DisplayMode and popup mode, then
        /// applies it through SetControlSize. Any change to the caption or to the mode must go
        /// through here to keep the size and the painted layout consistent.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            // A Graphics object of this control, used only for measuring strings; it is disposed
            // after all branches.
            Graphics grfx = CreateGraphics();

            if (!IsPopup())
            {
                if (DisplayMode == RibbonTabDisplayMode.ImageOnly)
                {
                    // Image area plus arrow strip. If GetSizeFromDpiInt returns its argument, the
                    // size is 25 + 12 = 37 wide by 20 high.
                    MinimumSize = new Size(GetSizeFromDpiInt(WidthSmall) + GetSizeFromDpiInt(ButtonWidth), GetSizeFromDpiInt(HeightMedium));
                }
                else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
                {
                    int ImageSize = GetSizeFromDpiInt(ImageSizeMedium);

                    SizeF MeasuredCaption = grfx.MeasureString(Caption, ControlFont);

                    // Worked example, if GetSizeFromDpiInt returns its argument: a caption
                    // measuring 40.4 gives 40 + 1 + 16 + 3 * 2 + 3 + 12 = 78.
                    int width = Convert.ToInt32(MeasuredCaption.Width) + 1 +
                                ImageSize + GetSizeFromDpiInt(ImageInterspaceMedium) * 2 + GetSizeFromDpiInt(CaptionRightIndentMedium) + GetSizeFromDpiInt(ButtonWidth);

                    MinimumSize = new Size(width, GetSizeFromDpiInt(HeightMedium));
                }
                else if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
                {
                    int MaximumHeight = OneLineHeight * 2;

                    // Measures the caption within two lines of height and takes the arrow width
                    // into account, because the large layout draws the arrow after the last
                    // caption line.
                    SizeF MeasuredCaption = BstgService.GetStringSizeByHeightWithArrow(grfx, Caption, ControlFont, MaximumHeight, CurrFormat, GetSizeFromDpiInt(ButtonWidth));

                    //1 for extra space (if string not fit we will creete it by myself, so string knows here that we
                    //have width= MeasuredCaption.Width, but the string can't fit, so for check it use + 1.
                    int width = Convert.ToInt32(MeasuredCaption.Width ) + 1 + GetSizeFromDpiInt(CaptionIndentLarge) * 2;
                    // The width is never less than the 32-unit image plus four indents. For
                    // example, a caption measuring 25 gives 25 + 1 + 4 = 30, which is raised to 2
                    // * 4 + 32 = 40.
                    width = Math.Max(width, (GetSizeFromDpiInt(CaptionIndentLarge) * 4 + GetSizeFromDpiInt(ImageSizeLarge)));

                    MinimumSize = new Size(width, GetSizeFromDpiInt(HeightLarge));
                }
            }
            else
            {
                if (DisplayMode == RibbonTabDisplayMode.ImageOnly)
                {
                    // In popup ImageOnly mode the width is the caption plus its left and right
                    // indents only, with no image column or arrow strip added.
                    SizeF MeasuredCaption = grfx.MeasureString(Caption, ControlFont);

                    int width = Convert.ToInt32(MeasuredCaption.Width) + 1 + GetSizeFromDpiInt(CaptionIndentMenu) + 
                                                                     GetSizeFromDpiInt(CaptionRightIndentMenu);
                    MinimumSize = new Size(width, GetHeightFromParent());
                }
                else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption || DisplayMode == RibbonTabDisplayMode.CaptionOnly)
                {
                    SizeF MeasuredCaption = grfx.MeasureString(Caption, ControlFont);

                    // Popup small item: the caption, its two indents and the 22-unit image column.
                    // CaptionOnly items use the same width, so captions line up with image items
                    // in the same menu.
                    int width = Convert.ToInt32(MeasuredCaption.Width) + 1 + GetSizeFromDpiInt(CaptionIndentMenu) +
                                                                     GetSizeFromDpiInt(CaptionRightIndentMenu) + GetSizeFromDpiInt(ImageSizeMenu16);
                    MinimumSize = new Size(width, GetHeightFromParent());
                }
                else if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
                {
                    // Stays zero when there is no helper text, so the width and height formulas
                    // below still work.
                    SizeF MeasuredHelperText = new SizeF(0, 0);

                    if (HelperText != null && HelperText != string.Empty)
                    {
                        // First pass: measures the helper text with the width of its longest word,
                        // so the text wraps to one word per line and the result gives the
                        // narrowest width it can have.
                        MeasuredHelperText = grfx.MeasureString(HelperText, ControlFont,
                                                                BstgService.GetMaxWordLength(HelperText, grfx, ControlFont), CurrFormat);
                    }

                    SizeF MeasuredCaption = grfx.MeasureString(Caption, ControlFontBold);

                    // The text column is as wide as the wider of the bold caption and the
                    // narrowest helper text, each rounded and padded by 1.
                    int widthRequired = Math.Max(Convert.ToInt32(MeasuredCaption.Width) + 1, Convert.ToInt32(MeasuredHelperText.Width) + 1);

                    if (HelperText != null && HelperText != string.Empty)
                    {
                        // Second pass: measures the helper text again at the final column width to
                        // get its real wrapped height.
                        MeasuredHelperText = grfx.MeasureString(HelperText, ControlFont, widthRequired, CurrFormat);
                    }

                    // The caption is measured at the same column width so that its wrapped height
                    // matches what OnPaint draws.
                    MeasuredCaption = grfx.MeasureString(Caption, ControlFontBold, widthRequired, CurrFormat);

                    // Worked example, if GetSizeFromDpiInt returns its argument: a caption 15 high
                    // and helper text 30 high give 15 + 30 + 2 + 6 + 4 = 57, which is above the
                    // floor of 43.
                    int heightRequired = Convert.ToInt32(MeasuredHelperText.Height + MeasuredCaption.Height + 2) + 
                                           GetSizeFromDpiInt(ImageTopIndent32) + GetSizeFromDpiInt(CaptionIndentPopupMenu32);

                    heightRequired = Math.Max(GetSizeFromDpiInt(HeightPopupMenu32), heightRequired);

                    // The width adds the image column (38), the caption indent (4) and the right
                    // indent (10) to the text column.
                    int width = widthRequired + 1 + GetSizeFromDpiInt(CaptionIndentPopupMenu32) +
                                                        GetSizeFromDpiInt(CaptionRightIndentMenu) + GetSizeFromDpiInt(ImageSizeMenu32);

                    // The minimum height applied here is the required height computed above.
                    MinimumSize = new Size(width, heightRequired);
                }
            }

            // The measuring Graphics is released before sizing, because SetControlSize can trigger
            // a repaint and a menu reopen.
            grfx.Dispose();

            SetControlSize();
        }

        /// <summary>
        /// Applies MinimumSize as the actual size outside menus. In a popup the width comes from
        /// the parent section instead, so that items in one section share the same width.
        /// </summary>
        internal override void SetControlSize()
        {
            if (!IsPopup())
            {
                Size = new Size(MinimumSize.Width, MinimumSize.Height);
            }
            else
            {
                int width = 0;

                if (Parent != null)
                {
                    // Width is 0 when there is no parent; the section's MinimumChildControlsWidth
                    // supplies the shared width.
                    width = (Parent as BstgControl).MinimumChildControlsWidth;
                }

                int height = MinimumSize.Height;

                Size = new Size(width, height);
            }

            // The new bounds need a repaint, because the rectangles used by OnPaint are derived
            // from DisplayRectangle.
            Invalidate();

            // A shown menu is reopened so that it is laid out again against the new bounds of the
            // anchor.
            if (ControlsList != null && ControlsList.IsMenuShown)
            {
                ControlsList.ReOpenMenu();
            }
        }

        #endregion
        
        #region Mouse Over State

        /// <summary>
        /// Setters repaint only when the value changes, so repeated mouse-move updates do not cause
        /// extra paints.
        /// </summary>
        private bool IsMouseOverButton
        {
            get { return isMouseOverButton; }
            set
            {
                if (isMouseOverButton == value)
                {
                    return;
                }

                isMouseOverButton = value;
                Invalidate();
            }
        }

        private bool IsMouseOverArrow
        {
            get { return isMouseOverArrow; }
            set
            {
                if (isMouseOverArrow == value)
                {
                    return;
                }

                isMouseOverArrow = value;

                Invalidate();
            }
        }

        #endregion
        
        #region Menu Items

        /// <summary>
        /// Backing fields for the two hover flags above.
        /// </summary>
        private bool isMouseOverButton = false;
        private bool isMouseOverArrow = false;

        /// <summary>
        /// Button and arrow parts of the client area, recomputed at the start of every paint by
        /// ResizeBaseRectangles.
        /// </summary>
        private Rectangle ButtonRectangle;
        private Rectangle ArrowRectangle;

        /// <summary>
        /// Splits DisplayRectangle into ButtonRectangle and ArrowRectangle. Small layouts and
        /// popups put the arrow in a strip of ButtonWidth on the right; the large layout puts the
        /// button area on top and the arrow area below it.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            if (!IsPopup())
            {
                if (DisplayMode == RibbonTabDisplayMode.ImageOnly || DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
                {
                    // Example, if GetSizeFromDpiInt returns its argument: for a 78-wide area at X
                    // 0, the arrow strip covers X 66 to 78 and the button covers 0 to 66.
                    ArrowRectangle = new Rectangle(DisplayRectangle.X + DisplayRectangle.Width - GetSizeFromDpiInt(ButtonWidth),
                                                     DisplayRectangle.Y, GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Height);

                    ButtonRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - ArrowRectangle.Width,
                                                     DisplayRectangle.Height);
                }
                else
                {
                    // Large layout: the top 39 units hold the image, and the arrow area takes the
                    // rest of the height (28 of 67), where the caption and the arrow are drawn.
                    ButtonRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width,
                                                          GetSizeFromDpiInt(RibbonTabFlyoutAnchor.ButtonHeightLarge));

                    ArrowRectangle = new Rectangle(DisplayRectangle.X, ButtonRectangle.Bottom, DisplayRectangle.Width,
                                                         DisplayRectangle.Height - ButtonRectangle.Height);
                }
            }
            else
            {
                // Popup items use the same right-hand arrow strip as the small layouts, whatever
                // their DisplayMode.
                ArrowRectangle = new Rectangle(DisplayRectangle.X + DisplayRectangle.Width - GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Y,
                                                     GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Height);

                ButtonRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - ArrowRectangle.Width,
                                                 DisplayRectangle.Height);
            }
        }

        #endregion

        #region OnPaint

        /// <summary>
        /// Paints in this order: background, then image and caption by DisplayMode and popup mode,
        /// then the arrow bitmap, whose position depends on the caption in the large layout.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Must run first, because every rectangle below is derived from ButtonRectangle and
            // ArrowRectangle.
            ResizeBaseRectangles();

            // Highlighted while hovered or while the menu is open, but only when enabled; a
            // disabled control falls through to the normal background.
            if ((IsMouseOver || ControlsList.IsMenuShown) && EnabledState)
            {
                Color BackgroundColor = Color.FromArgb(253, 238, 179);
                Color BorderColor = Color.FromArgb(241, 196, 63);

                // An open menu uses the stronger pressed colors instead of the hover colors.
                if (ControlsList.IsMenuShown)
                {
                    BackgroundColor = Color.FromArgb(255, 216, 108);
                    BorderColor = Color.FromArgb(194, 130, 27);
                }

                SolidBrush bgBrush = new SolidBrush(BackgroundColor);
                e.Graphics.FillRectangle(bgBrush, DisplayRectangle);

                if (bgBrush != null)
                {
                    bgBrush.Dispose();
                }
                bgBrush = null;

                Pen borderPen = new Pen(BorderColor);
                // This local shadows the ButtonRectangle field. It is one pixel smaller in each
                // direction because DrawRectangle also draws the right and bottom edges, which
                // would otherwise fall outside the control.
                Rectangle ButtonRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - 1,
                                                            DisplayRectangle.Height - 1);

                e.Graphics.DrawRectangle(borderPen, ButtonRectangle);

                if (borderPen != null)
                {
                    borderPen.Dispose();
                }
                borderPen = null;
            }
            else
            {
                if (!IsPopup())
                {
                    if (Parent != null &&
                        (Parent is RibbonTabGroup || Parent is RibbonTabGroupSection || Parent is RibbonTabStrip))
                    {
                        // Maps the top-left corner of the view's BottomRectangle into this
                        // control's client coordinates through screen coordinates. The gradient is
                        // then defined over the whole band, so this control paints its own slice
                        // and blends with the band behind it.
                        Point CRZeroPoint = PointToClient(ParentRibbonTabView.PointToScreen(new Point(ParentRibbonTabView.BottomRectangle.X,
                                                                                                      ParentRibbonTabView.BottomRectangle.Y)));

                        // The vertical gradient spans the view's band, not this control. Filling
                        // DisplayRectangle with it copies only the matching part of the gradient.
                        LinearGradientBrush bgBrush =
                            new LinearGradientBrush(new Rectangle(CRZeroPoint.X, CRZeroPoint.Y, ParentRibbonTabView.BottomRectangle.Width,
                                                                  ParentRibbonTabView.BottomRectangle.Height), Color.White,
                                                    Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);

                        e.Graphics.FillRectangle(bgBrush, DisplayRectangle);

                        if (bgBrush != null)
                        {
                            bgBrush.Dispose();
                        }
                        bgBrush = null;
                    }
                }
                else
                {
                    // Popup items always get a white background when they are not highlighted.
                    SolidBrush bgBrush = new SolidBrush(Color.White);
                    e.Graphics.FillRectangle(bgBrush, DisplayRectangle);

                    if (bgBrush != null)
                    {
                        bgBrush.Dispose();
                    }
                    bgBrush = null;

                    // Draws the separator line at the right edge of the 22-unit image column, but
                    // only in Image16AndCaption mode.
                    if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
                    {
                        Pen borderPen = new Pen(Color.FromArgb(226, 228, 231));
                        e.Graphics.DrawLine(borderPen, new Point(DisplayRectangle.X + GetSizeFromDpiInt(ImageSizeMenu16), DisplayRectangle.Y),
                                                       new Point(DisplayRectangle.X + GetSizeFromDpiInt(ImageSizeMenu16), DisplayRectangle.Bottom));

                        if (borderPen != null)
                        {
                            borderPen.Dispose();
                        }
                        borderPen = null;
                    }
                }
            }

            if (DisplayMode == RibbonTabDisplayMode.ImageOnly)
            {
                int ImageSize = GetSizeFromDpiInt(ImageSizeMedium);

                // Centers the 16-unit image in the button part. For example, a 66 by 20 button
                // gives an image at (25, 2).
                Rectangle ImageRectangle = new Rectangle(ButtonRectangle.X + Convert.ToInt32((ButtonRectangle.Width - ImageSize) / 2),
                                                             ButtonRectangle.Y + Convert.ToInt32((ButtonRectangle.Height - ImageSize) / 2), ImageSize, ImageSize);
                if (image != null)
                {
                    e.Graphics.DrawImageUnscaledAndClipped(image, ImageRectangle);
                }
            }
            else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
            {
                if (!IsPopup())
                {
                    int ImageSize = GetSizeFromDpiInt(ImageSizeMedium);
                    int ImageIndent = GetSizeFromDpiInt(ImageInterspaceMedium);

                    Rectangle ImageRectangle = new Rectangle(ButtonRectangle.X + ImageIndent,
                                                               ButtonRectangle.Y + Convert.ToInt32((ButtonRectangle.Height - ImageSize) / 2),
                                                               ImageSize, ImageSize);
                    if (image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(image, ImageRectangle);
                    }

                    // The caption starts one indent after the image and is centered vertically
                    // without wrapping; the extra 1 on Y shifts the text down by one pixel.
                    Rectangle TextRectangle = new Rectangle(ImageRectangle.Right + ImageIndent, ButtonRectangle.Y + 1,
                                                              ButtonRectangle.Width - ImageRectangle.Width - ImageIndent,
                                                              ButtonRectangle.Height);
                    StringFormat GraphicsFormat = new StringFormat();
                    GraphicsFormat.LineAlignment = StringAlignment.Center;
                    GraphicsFormat.Alignment = StringAlignment.Near;
                    GraphicsFormat.FormatFlags = StringFormatFlags.NoWrap;

                    SolidBrush TextForeBrush = new SolidBrush(Color.FromArgb(35, 39, 44));

                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    e.Graphics.DrawString(Caption, ControlFont, TextForeBrush, TextRectangle, GraphicsFormat);

                    if (TextForeBrush != null)
                    {
                        TextForeBrush.Dispose();
                    }
                    TextForeBrush = null;

                    if (GraphicsFormat != null)
                    {
                        GraphicsFormat.Dispose();
                    }
                    GraphicsFormat = null;
                }
                else
                {
                    // Draws the image at no more than its own size; a smaller image keeps its size
                    // rather than being stretched.
                    int ImageSize = GetSizeFromDpiInt(ImageSizeMedium);

                    int ImageWidth = ImageSize;
                    int ImageHeight = ImageSize;

                    if (image != null)
                    {
                        ImageWidth = Math.Min(ImageWidth, image.Size.Width);
                        ImageHeight = Math.Min(ImageHeight, image.Size.Height);
                    }

                    // Centers the 16-unit slot inside the 22-unit column, so X is offset by 3. The
                    // offset always uses ImageSize, so a smaller image sits at the slot's top-left
                    // corner.
                    Rectangle ImageRectangle = new Rectangle(DisplayRectangle.X + Convert.ToInt32((GetSizeFromDpiInt(ImageSizeMenu16) - ImageSize) / 2),
                                                              DisplayRectangle.Y + Convert.ToInt32((DisplayRectangle.Height - ImageSize) / 2),
                                                              ImageWidth, ImageHeight);
                    if (image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(image, ImageRectangle);
                    }
                    
                    // The text starts after the image column plus CaptionIndentMenu and subtracts
                    // that indent again on the right.
                    Rectangle TextRectangle = new Rectangle(DisplayRectangle.X + GetSizeFromDpiInt(ImageSizeMenu16) + GetSizeFromDpiInt(CaptionIndentMenu),
                                                              DisplayRectangle.Y + 1,
                                                              DisplayRectangle.Width - GetSizeFromDpiInt(ImageSizeMenu16) - GetSizeFromDpiInt(CaptionIndentMenu) - GetSizeFromDpiInt(CaptionIndentMenu),
                                                              DisplayRectangle.Height);
                    
                    StringFormat GraphicsFormat = new StringFormat();
                    GraphicsFormat.LineAlignment = StringAlignment.Center;
                    GraphicsFormat.Alignment = StringAlignment.Near;
                    GraphicsFormat.FormatFlags = StringFormatFlags.NoWrap;

                    SolidBrush TextForeBrush = new SolidBrush(Color.FromArgb(35, 39, 44));

                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    e.Graphics.DrawString(Caption, ControlFont, TextForeBrush, TextRectangle, GraphicsFormat);

                    if (TextForeBrush != null)
                    {
                        TextForeBrush.Dispose();
                    }
                    TextForeBrush = null;

                    if (GraphicsFormat != null)
                    {
                        GraphicsFormat.Dispose();
                    }
                    GraphicsFormat = null;
                }
            }
            else if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
            {
                if (!IsPopup())
                {
                    int ImageSize = GetSizeFromDpiInt(ImageSizeLarge);
         
                    int ImageWidth = ImageSize;
                    int ImageHeight = ImageSize;

                    if (image != null)
                    {
                        ImageWidth = Math.Min(ImageWidth, image.Size.Width);
                        ImageHeight = Math.Min(ImageHeight, image.Size.Height);
                    }

                    // Centers the large image horizontally across the control and vertically
                    // within the 39-unit button part.
                    Rectangle ImageRectangle = new Rectangle(DisplayRectangle.X + Convert.ToInt32((DisplayRectangle.Width - ImageSize) / 2),
                                                              DisplayRectangle.Y + Convert.ToInt32((ButtonRectangle.Height - ImageSize) / 2),
                                                              ImageWidth, ImageHeight);
                    if (image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(image, ImageRectangle);
                    }

                    // The caption fills the arrow area below the image, centered and word-trimmed.
                    // The arrow position later in this method depends on how this caption breaks
                    // into lines.
                    Rectangle TextRectangle = new Rectangle(DisplayRectangle.X, ArrowRectangle.Y, DisplayRectangle.Width, ArrowRectangle.Height);
                    StringFormat GraphicsFormat = new StringFormat();
                    GraphicsFormat.LineAlignment = StringAlignment.Near;
                    GraphicsFormat.Alignment = StringAlignment.Center;
                    GraphicsFormat.Trimming = StringTrimming.Word;

                    SolidBrush TextForeBrush = new SolidBrush(Color.FromArgb(35, 39, 44));

                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    e.Graphics.DrawString(Caption, ControlFont, TextForeBrush, TextRectangle, GraphicsFormat);

                    if (TextForeBrush != null)
                    {
                        TextForeBrush.Dispose();
                    }
                    TextForeBrush = null;

                    if (GraphicsFormat != null)
                    {
                        GraphicsFormat.Dispose();
                    }
                    GraphicsFormat = null;
                }
                else
                {
                    // Large popup item: a 32-unit image in the 38-unit column, then a bold caption
                    // with helper text beneath it in the same column.
                    int ImageSize = GetSizeFromDpiInt(ImageSizeLarge);

                    int ImageWidth = ImageSize;
                    int ImageHeight = ImageSize;

                    if (image != null)
                    {
                        ImageWidth = Math.Min(ImageWidth, image.Size.Width);
                        ImageHeight = Math.Min(ImageHeight, image.Size.Height);
                    }                    
                    
                    // The image is inset by 3 horizontally and by ImageTopIndent32 from the top,
                    // matching the height formula in SetControlMinimumSize.
                    Rectangle ImageRectangle = new Rectangle(DisplayRectangle.X + Convert.ToInt32((GetSizeFromDpiInt(ImageSizeMenu32) - ImageSize) / 2),
                                                              DisplayRectangle.Y + GetSizeFromDpiInt(ImageTopIndent32),
                                                              ImageWidth, ImageHeight);
                    if (image != null)
                    {
                        e.Graphics.DrawImageUnscaledAndClipped(image, ImageRectangle);
                    }

                    Rectangle TextRectangle = new Rectangle(DisplayRectangle.X + GetSizeFromDpiInt(ImageSizeMenu32), DisplayRectangle.Y + GetSizeFromDpiInt(ImageTopIndent32),
                                                              DisplayRectangle.Width - GetSizeFromDpiInt(ImageSizeMenu32),  DisplayRectangle.Height);
                    
                    SolidBrush TextForeBrush = new SolidBrush(Color.FromArgb(76, 83, 92));
                 
                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    // Drawn without a format and with the bold font, in the darker grey used only
                    // by this branch.
                    e.Graphics.DrawString(Caption, ControlFontBold, TextForeBrush, TextRectangle);

                    if (HelperText != null && HelperText != "")
                    {
                        // Measures the caption at the text width so the helper text can start
                        // right below the wrapped caption.
                        SizeF TextSize = e.Graphics.MeasureString(Caption, ControlFontBold, TextRectangle.Width, CurrFormat);

                        // Starts the helper text below the caption with 1 + HelperTextIndent of
                        // spacing, and shrinks its height by the same caption height.
                        Rectangle HelperTextRectangle = new Rectangle(TextRectangle.X, TextRectangle.Y + Convert.ToInt32(TextSize.Height) + 1 + GetSizeFromDpiInt(HelperTextIndent),
                                                                        TextRectangle.Width, DisplayRectangle.Height - Convert.ToInt32(TextSize.Height) - GetSizeFromDpiInt(HelperTextIndent));

                        e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        e.Graphics.DrawString(HelperText, ControlFont, TextForeBrush, HelperTextRectangle, CurrFormat);
                    }

                    if (TextForeBrush != null)
                    {
                        TextForeBrush.Dispose();
                    }
                    TextForeBrush = null;
                }
            }
            else if (DisplayMode == RibbonTabDisplayMode.CaptionOnly)
            {
                // CaptionOnly draws only indented single-line text; the arrow is added below like
                // in every other mode.
                Rectangle TextRectangle = new Rectangle(DisplayRectangle.X + GetSizeFromDpiInt(CaptionIndentMenu), DisplayRectangle.Y + 1,
                                                          DisplayRectangle.Width - GetSizeFromDpiInt(CaptionIndentMenu) - GetSizeFromDpiInt(CaptionIndentMenu), DisplayRectangle.Height);
                StringFormat GraphicsFormat = new StringFormat();
                GraphicsFormat.LineAlignment = StringAlignment.Center;
                GraphicsFormat.Alignment = StringAlignment.Near;
                GraphicsFormat.FormatFlags = StringFormatFlags.NoWrap;

                SolidBrush TextForeBrush = new SolidBrush(Color.FromArgb(35, 39, 44));

                e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(Caption, ControlFont, TextForeBrush, TextRectangle, GraphicsFormat);

                if (TextForeBrush != null)
                {
                    TextForeBrush.Dispose();
                }
                TextForeBrush = null;

                if (GraphicsFormat != null)
                {
                    GraphicsFormat.Dispose();
                }
                GraphicsFormat = null;
            }

            // The resource names are built from the assembly's root namespace. Popup items use the
            // horizontal arrow image, and all other layouts use the down arrow image.
            string rootString = "ObroVik.Design.";
            string strResource = rootString + "resources.RibbonTabSplitButton.arrow.bmp";

            if (IsPopup())
            {
                strResource = rootString + "resources.RibbonTabSplitButton.harrow.bmp";
            }

            // The bitmap is loaded from the executing assembly's manifest resources on every paint
            // and disposed at the end of this method.
            Stream arrowStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(strResource);

            Bitmap arrowBitmap = new Bitmap(arrowStream);
            // Magenta pixels in the resource become transparent, so only the arrow shape is drawn
            // over the background.
            arrowBitmap.MakeTransparent(Color.Magenta);

            if (arrowStream != null)
            {
                arrowStream.Dispose();
            }

            // Default arrow position: centered horizontally in the arrow part, with its top one
            // scaled unit below the middle of that part. This is the position used by the small,
            // non-popup layouts.
            Rectangle arrowRectangle = new Rectangle(ArrowRectangle.X + Convert.ToInt32((ArrowRectangle.Width - GetSizeFromDpiInt(arrowBitmap.Width)) / 2),
                                                       ArrowRectangle.Y + Convert.ToInt32(ArrowRectangle.Height / 2) + GetSizeFromDpiInt(1),
                                                       GetSizeFromDpiInt(arrowBitmap.Width), GetSizeFromDpiInt(arrowBitmap.Height));

            // In the large layout the arrow follows the caption. A one-word caption puts the arrow
            // centered under it; a caption of several words puts the arrow after the last line. An
            // empty caption keeps the default position.
            if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption && !IsPopup())
            {
                if (Caption != "")
                {
                    // Counts words by splitting on single spaces, so a caption with one inner
                    // space is treated as several lines.
                    bool isMultiLines = Caption.Split(new[] { ' ' }).Length > 1;

                    string TextToPaint = Caption;

                    if (isMultiLines)
                    {
                        // The two extra spaces become two empty entries after splitting. For
                        // example, "Insert Table" becomes "Insert", "Table", "", "".
                        TextToPaint += "  ";
                    }

                    if (!isMultiLines)
                    {
                        // One word: the arrow is centered under the caption line, 19 scaled units
                        // below the top of the arrow area.
                        arrowRectangle = new Rectangle(DisplayRectangle.X + Convert.ToInt32((DisplayRectangle.Width - GetSizeFromDpiInt(arrowBitmap.Width)) / 2),
                                                        ArrowRectangle.Y + GetSizeFromDpiInt(19),
                                                        GetSizeFromDpiInt(arrowBitmap.Width), GetSizeFromDpiInt(arrowBitmap.Height));
                    }
                    else
                    {
                        // The words are grouped into a first line and a final line to find where
                        // the last caption line ends.
                        string[] S = TextToPaint.Split(new[] { ' ' });
                        string tempString = S[0];
                        int i = 1;

                        string finalString = "";
                        SizeF StringSize;

                        // Adds words to tempString while it fits the arrow area width. When it
                        // first overflows, the word added last (S[i - 1]) starts the final line.
                        // For example, with a 40-wide area, "Insert" (30) fits, "Insert Table"
                        // (60) does not, so the final line starts with "Table".
                        for (; i < S.Length; i++)
                        {
                            StringSize = e.Graphics.MeasureString(tempString, ControlFont);

                            if (StringSize.Width > ArrowRectangle.Width)
                            {
                                finalString = S[i - 1];
                                break;
                            }
                            else
                            {
                                tempString = tempString + " " + S[i];
                            }
                        }

                        // Appends the remaining words to the final line. If nothing overflowed, i
                        // already equals the word count and finalString stays empty.
                        while (i < S.Length)
                        {
                            finalString = finalString + " " + S[i];
                            i = i + 1;
                        }

                        StringSize = e.Graphics.MeasureString(finalString, ControlFont);

                        // Puts the arrow just right of the final line, assumed to be centered:
                        // (width - w) / 2 + w. For example, a 40-wide area and a 24-wide line give
                        // 8 + 24 = 32. Only the width is used, not ArrowRectangle.X.
                        int LeftPoint = Convert.ToInt32((ArrowRectangle.Width - StringSize.Width ) / 2 + StringSize.Width);
                        // Vertically the arrow sits 7 scaled units below the middle of the arrow
                        // area, beside the second caption line.
                        int TopPoint = Convert.ToInt32(ArrowRectangle.Height / 2) + ArrowRectangle.Top + GetSizeFromDpiInt(7);

                        arrowRectangle = new Rectangle(LeftPoint, TopPoint, GetSizeFromDpiInt(arrowBitmap.Width), GetSizeFromDpiInt(arrowBitmap.Height));
                    }
                }
            }
            else if (IsPopup())
            {
                // Popup arrow: its right edge sits at the horizontal middle of the arrow strip,
                // and it is centered vertically.
                arrowRectangle = new Rectangle(ArrowRectangle.X + Convert.ToInt32(ArrowRectangle.Width / 2) - GetSizeFromDpiInt(arrowBitmap.Width), ArrowRectangle.Y + Convert.ToInt32((ArrowRectangle.Height - GetSizeFromDpiInt(arrowBitmap.Height)) / 2),
                                               GetSizeFromDpiInt(arrowBitmap.Width), GetSizeFromDpiInt(arrowBitmap.Height));
            }

            // Draws at the scaled rectangle, so the bitmap is stretched by the same factor as the
            // other metrics.
            e.Graphics.DrawImage(arrowBitmap, arrowRectangle);

            arrowBitmap.Dispose();

            // The base paint runs last, after all of this control's own drawing.
            base.OnPaint(e);
        }

        #endregion

        #region Open/Close Menu

        /// <summary>
        /// Reports false when there is no item list, so callers do not need their own null check.
        /// </summary>
        internal bool IsMenuShown
        {
            get { return ControlsList != null && ControlsList.IsMenuShown; }
        }

        /// <summary>
        /// Lets the view or a parent lay out a shown menu again without going through the item list
        /// directly.
        /// </summary>
        internal override void ReOpenMenu()
        {
            if (ControlsList != null)
            {
                ControlsList.ReOpenMenu();
            }
        }

        /// <summary>
        /// Opens only when the menu is closed, so repeated calls while it is open change nothing.
        /// Unlike OpenMenu, it records itself as LatestOpenedMenu even in popup mode.
        /// </summary>
        internal void OpenMenuOver()
        {
            if (IsMenuShown)
            {
                return;
            }

            // Only a top-level anchor closes the previously opened menu, so opening a nested
            // flyout leaves its parent menu open.
            if (ParentRibbonTabView.LatestOpenedMenu != null && !IsPopup())
            {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }

            if (ControlsList != null)
            {
                ControlsList.ShowMenu();
                Invalidate();

                // The view's single LatestOpenedMenu slot now points to this anchor, so the next
                // top-level open closes it first.
                ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }

        /// <summary>
        /// Opens without checking whether the menu is already shown. Callers such as OnMouseDown
        /// and OnMouseEnter check IsMenuShown first.
        /// </summary>
        internal override void OpenMenu()
        {
            // A top-level anchor replaces whatever menu the view has open; a popup anchor opens
            // inside the current chain.
            if (!IsPopup() && ParentRibbonTabView.LatestOpenedMenu != null)
            {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }

            if (ControlsList != null)
            {
                ControlsList.ShowMenu();
                Invalidate();

                // Popup anchors do not take over the slot, so LatestOpenedMenu keeps pointing to
                // the top-level menu of the chain.
                if (!IsPopup())
                {
                    ParentRibbonTabView.LatestOpenedMenu = this;
                }
            }
        }

        /// <summary>
        /// Closes the item list and clears the view's slot whether or not this anchor was the one
        /// recorded there.
        /// </summary>
        internal override void CloseMenu()
        {
            if (ControlsList != null)
            {
                ControlsList.CloseMenu();
            }

            // Clearing the slot even from a popup anchor means that the next top-level open will
            // not find a menu to close.
            ParentRibbonTabView.LatestOpenedMenu = null;
        }

        /// <summary>
        /// Makes sure the menu is open, then lets the item list open the path down to the view's
        /// selected control.
        /// </summary>
        internal void OpenMenuToSelectedControl()
        {
            if (!ControlsList.IsMenuShown)
            {
                OpenMenu();
            }

            ControlsList.OpenMenuToSelectedControl();
        }

        #endregion

        #region Mouse General Methods

        /// <summary>
        /// A left click opens a closed menu. An open menu is closed only when the anchor sits
        /// directly in a RibbonTabView; in any other container, a click leaves the menu open.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (!ControlsList.IsMenuShown)
                {
                    OpenMenu();
                }
                else if (Parent is RibbonTabView)
                {
                    // Closing also clears the view's LatestOpenedMenu slot.
                    CloseMenu();
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Hovering over a popup anchor opens its submenu, unless the view's selected control is in
        /// another branch of the same menu; that branch then stays open.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            if (ControlsList != null && !ControlsList.IsMenuShown && Parent != null && Parent is RibbonTabMenuSection && !IsSelectedControlInChildMenus(true))
            {
                OpenMenu();
            }

            base.OnMouseEnter(e);
        }

        #endregion
        
        #region Location Changed

        /// <summary>
        /// A shown menu is reopened when the anchor moves, so the menu is positioned again for the
        /// new location.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            if (ControlsList != null && ControlsList.IsMenuShown)
            {
                ControlsList.ReOpenMenu();
            }

            base.OnLocationChanged(e);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reports whether the view's selected control is inside a menu branch. With FirstStep
        /// true, it searches the nearest enclosing RibbonTabMenuItems, skipping this anchor and its
        /// direct siblings, so only items inside sections or other anchors count. With FirstStep
        /// false, it searches this anchor's own item list, and every match counts.
        /// </summary>
        internal bool IsSelectedControlInChildMenus(bool FirstStep)
        {
            BstgControl IncludedControl = null;

            if (FirstStep)
            {
                List<Type> Types = new List<Type>();
                Types.Add(typeof(RibbonTabMenuItems));

                // Finds the nearest container of the RibbonTabMenuItems type above this anchor; if
                // there is none, the method returns false.
                IncludedControl = BstgService.GetFirstIncludeParentType(this, Types);
            }
            else
            {
                // Recursive step: looks only in this anchor's own flyout items.
                IncludedControl = ControlsList;
            }   

            if (IncludedControl != null)
            {
                // Looks at direct children and, for each RibbonTabMenuSection, its children.
                // Nested anchors are checked through a recursive call.
                foreach (BstgControl Child in IncludedControl.LeftControls)
                {
                    // A direct child that is selected counts only in the recursive step.
                    if (Child == ParentRibbonTabView.SelectedControl && !FirstStep)
                    {
                        return true;
                    }
                    else
                    {
                        if (Child is RibbonTabMenuSection)
                        {
                            foreach (BstgControl ChildChild in Child.LeftControls)
                            {
                                // In the first step a selected section item counts unless it is
                                // this anchor itself, so a selected anchor does not block its own
                                // hover open.
                                if (ChildChild == ParentRibbonTabView.SelectedControl && FirstStep && ChildChild != this)
                                {
                                    return true;
                                }
                                else if (ChildChild == ParentRibbonTabView.SelectedControl && !FirstStep)
                                {
                                    return true;
                                }
                                else if (ChildChild is RibbonTabFlyoutAnchor)
                                {
                                    // Recurses into every nested anchor except this one in the
                                    // first step. That branch is covered by the caller's own menu.
                                    if (!FirstStep || ChildChild != this)
                                    {
                                        if ((ChildChild as RibbonTabFlyoutAnchor).IsSelectedControlInChildMenus(false))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }       
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True for this control itself or for any control reached through the item list.
        /// </summary>
        internal override bool ContainsControlInChilds(BstgControl ContainedControl)
        {
            if (ContainedControl == this)
            {
                return true;
            }

            return ControlsList.ContainsControlInChilds(ContainedControl);
        }

        #endregion
    }

    #endregion
}
