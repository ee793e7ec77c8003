/*
 * Draws and drives a designer preview of a split button, which has a main area plus an arrow area
 * that toggles a dropdown of child controls held in a RibbonTabMenuItems. The display mode sets
 * both the minimum size and how the control is split: side by side in the two 16-unit modes,
 * stacked in the 32-unit caption mode. SetControlMinimumSize computes the size and hands it to
 * SetControlSize. OnPaint rebuilds the two rectangles before drawing, and the mouse handlers
 * hit-test against them for hover and clicks. Opening the menu goes through the parent view's
 * LatestOpenedMenu, so the menu the view last recorded is closed first.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using ObroVik.MSO;

namespace ObroVik.Design.BstgDesigner {
    public class RibbonTabSplitButton : BstgControl {
        /// <summary>
        /// Holds the dropdown's child items. It is created last in the constructor and set to null
        /// on dispose, which is why the sizing and menu code checks it for null.
        /// </summary>
        internal RibbonTabMenuItems ControlsList;

        /// <summary>
        /// Sizes and offsets in unscaled units; wherever they feed layout they are passed through
        /// GetSizeFromDpiInt first.
        /// </summary>
        internal const int ImageSizeMedium = 16;
        internal const int ImageInterspaceMedium = 3;
        internal const int HeightMedium = 20;
        internal const int CaptionRightIndentMedium = 3;

        internal const int WidthSmall = 25;
        internal const int HeightSmall = 20;

        internal const int ButtonWidth = 12;

        internal const int ImageSizeLarge = 32;
        internal const int HeightLarge = 67;
        internal const int CaptionIndentLarge = 2;		
        internal const int ButtonHeightLarge = 39;
		
        /// <summary>
        /// Hover flags for the two halves, written only through the properties below so that a
        /// change triggers a repaint.
        /// </summary>
        private bool isMouseOverButton;
        private bool isMouseOverArrow;
		
        /// <summary>
        /// Main and arrow areas in client coordinates. ResizeBaseRectangles rebuilds them on every
        /// paint and the mouse handlers read them, so they reflect the layout of the last paint.
        /// </summary>
        private Rectangle ButtonRectangle;
        private Rectangle ArrowRectangle;
		
		#region help members
		
        /// <summary>
        /// Lists the control types this one can be shuffled with, and the containers it may be
        /// dropped into: a group, a group section or a strip.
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
		
        /// <summary>
        /// SetControlMinimumSize runs before ControlsList exists, so SetControlSize's null check on
        /// ControlsList is what lets construction finish without touching the menu.
        /// </summary>
        public RibbonTabSplitButton(RibbonTabView ParentView) {
            ParentRibbonTabView = ParentView;

            MinimumSize = new Size(0, 0);
            ControlFont = new Font("Segoe UI", 8f);
            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Center;
            CurrFormat.LineAlignment = StringAlignment.Near;
            CurrFormat.Trimming = StringTrimming.Word;
            // Height of one caption line; in the large mode the caption is measured within a width
            // of twice this value.
            OneLineHeight = GetSizeFromDpiInt(15f);

            IsMouseOverInvalidate = false;
            IsDragAndDropAllowed = true;

            HelperTextAllowed = false;
            SetControlMinimumSize();

            if (Parent != null) {
                (Parent as BstgControl).BstgRecalcControls();
            }

            ControlsList = new RibbonTabMenuItems(ParentView, this);
        }

        /// <summary>
        /// Disposes the menu items before the base control and nulls the field, so later calls that
        /// check ControlsList for null skip it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (ControlsList != null) {
                ControlsList.Dispose();
                ControlsList = null;
            }

            base.Dispose(disposing);
        }
		
		
        /// <summary>
        /// Sets MinimumSize from the display mode and then applies it through SetControlSize. With
        /// the DPI helper returning values unchanged, Image16 gives 25+12 = 37 by 20.
        /// Image16AndCaption adds the caption width plus 1, the 16 image, two 3-unit gaps, the 3
        /// right indent and the 12 arrow, so a caption 40 wide gives 78 by 20. Any mode other than
        /// these three leaves MinimumSize as it was.
        /// </summary>
        internal override void SetControlMinimumSize() {
            Graphics gr = CreateGraphics(); 
            if (DisplayMode == RibbonTabDisplayMode.Image16) { 
                MinimumSize = new Size(GetSizeFromDpiInt(WidthSmall) + GetSizeFromDpiInt(ButtonWidth), GetSizeFromDpiInt(HeightSmall));
            } 
            else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption) { 
                int buttonHeight = GetSizeFromDpiInt(ImageSizeMedium); 
                SizeF arrowSize = gr.MeasureString(Caption, ControlFont); 
                int Width = Convert.ToInt32(arrowSize.Width) + 1 + buttonHeight + GetSizeFromDpiInt(ImageInterspaceMedium) * 2 + GetSizeFromDpiInt(CaptionRightIndentMedium) + GetSizeFromDpiInt(ButtonWidth); 
                MinimumSize = new Size(Width, GetSizeFromDpiInt(HeightMedium)); 
            } 
            else if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption) { 
                // The caption is measured with room for the arrow, then padded by 2 on each side.
                // The result is raised to at least 4*2+32 = 40, so a caption measuring 30 gives
                // max(35, 40) = 40, with a height of 67.
                int MaximumWidth = OneLineHeight * 2; 
                SizeF arrowSize = BstgService.GetStringSizeByHeightWithArrow(gr, Caption, ControlFont, MaximumWidth, CurrFormat, GetSizeFromDpiInt(ButtonWidth)); 
                int Width = Convert.ToInt32(arrowSize.Width) + 1 + GetSizeFromDpiInt(CaptionIndentLarge) * 2; 
                Width = Math.Max(Width, GetSizeFromDpiInt(CaptionIndentLarge) * 4 + GetSizeFromDpiInt(ImageSizeLarge)); 
                MinimumSize = new Size(Width, GetSizeFromDpiInt(HeightLarge)); 
            } 
                    
            // Releases the measuring surface before SetControlSize, which may reopen the menu.
            gr.Dispose(); 
            SetControlSize(); 
        } 
		
        /// <summary>
        /// Makes the control exactly its minimum size and repaints it. An open menu is reopened so
        /// the popup follows the new size.
        /// </summary>
        internal override void SetControlSize() {
            Size = new Size(MinimumSize.Width, MinimumSize.Height);

            Invalidate();
			
            if (ControlsList != null && ControlsList.IsMenuShown) {
                ControlsList.ReOpenMenu();
            }
        }
		
		#endregion
		
        /// <summary>
        /// The setter repaints only when the value changes, so mouse moves within one area do not
        /// invalidate again and again.
        /// </summary>
        private bool IsMouseOverButton { 
            get { 
                return isMouseOverButton; 
            } 
            set { 
                if (isMouseOverButton == value) 
                    return; 
                isMouseOverButton = value; 
                Invalidate(); 
            } 
        } 

        private bool IsMouseOverArrow { 
            get { 
                return isMouseOverArrow; 
            } 
            set { 
                if (isMouseOverArrow == value) 
                    return; 
                isMouseOverArrow = value; 
                Invalidate(); 
            } 
        } 
		
        /// <summary>
        /// Splits DisplayRectangle into the button and arrow areas. In the 16-unit modes the arrow
        /// is a 12-wide column on the right, so a 37 by 20 control gives a button 25 wide and an
        /// arrow at X 25, width 12. In the large mode the button is the top 39 rows and the arrow
        /// is the rest, so a height of 67 leaves an arrow area 28 high starting at Y 39.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            if (DisplayMode == RibbonTabDisplayMode.Image16 || DisplayMode == RibbonTabDisplayMode.Image16AndCaption) { 
                ArrowRectangle = new Rectangle(DisplayRectangle.X + DisplayRectangle.Width - GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Y, GetSizeFromDpiInt(ButtonWidth), DisplayRectangle.Height);
                ButtonRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width - ArrowRectangle.Width, DisplayRectangle.Height); 
            } else {
                ButtonRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width, GetSizeFromDpiInt(ButtonHeightLarge));
                ArrowRectangle = new Rectangle(DisplayRectangle.X, ButtonRectangle.Bottom, DisplayRectangle.Width, DisplayRectangle.Height - ButtonRectangle.Height);
            }
        } 

        /// <summary>
        /// A point in neither rectangle leaves both flags as they were; OnMouseLeave is what clears
        /// them.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) { 
            if (ButtonRectangle.Contains(e.Location)) { 
                IsMouseOverArrow = false;  
                IsMouseOverButton = true; 
            } 
            else if (ArrowRectangle.Contains(e.Location)) { 
                IsMouseOverButton = false;  
                IsMouseOverArrow = true; 
            } 
            base.OnMouseMove(e); 
        } 

        protected override void OnMouseLeave(EventArgs e) { 
            IsMouseOverArrow = IsMouseOverButton = false; 
            base.OnMouseLeave(e); 
        } 
		
        protected override void OnPaint(PaintEventArgs e) {
            // Rectangles are rebuilt first because the hover frames, image, caption and arrow
            // glyph all take their position from them.
            ResizeBaseRectangles();
			
            // The control gets the framed look when it is enabled and either area is hovered or
            // the menu is open. Otherwise it paints the view's background gradient.
            if ((IsMouseOverArrow || IsMouseOverButton || ControlsList.IsMenuShown) && EnabledState) { 
                    Color ArrowColor = Color.FromArgb(244, 246, 247); 
                    Color ArrowBorderColor = Color.FromArgb(177, 186, 196); 

                    Color ButtonColor = Color.FromArgb(244, 246, 247); 
                    Color ButtonBorderColor = Color.FromArgb(177, 186, 196); 

                    // The arrow area takes the highlight colours while hovered or while the menu
                    // is open. The button gets them only when the arrow side does not, so at most
                    // one half is highlighted.
                    if (isMouseOverArrow || ControlsList.IsMenuShown) {
                        ArrowColor = Color.FromArgb(253, 238, 179);
                        ArrowBorderColor = Color.FromArgb(241, 196, 63);
                    }
                    else if (isMouseOverButton) {
                        ButtonColor = Color.FromArgb(253, 238, 179);
                        ButtonBorderColor = Color.FromArgb(241, 196, 63);
                    }

                    SolidBrush ArrowBrush = new SolidBrush(ArrowColor);
                    e.Graphics.FillRectangle(ArrowBrush, ArrowRectangle);
                    ArrowBrush.Dispose();
                    ArrowBrush = null;
                
                    Pen ArrowPen = new Pen(ArrowBorderColor);
                    // The arrow frame is shifted one unit left (or up in the large mode) so its
                    // edge falls on the same line as the button frame's right (or bottom) edge.
                    // The button frame is drawn afterwards with width and height reduced by one.
                    Rectangle ArrowDrawRectangle = new Rectangle(ArrowRectangle.X - 1, ArrowRectangle.Y, ArrowRectangle.Width, ArrowRectangle.Height - 1);
                    if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption)
                        ArrowDrawRectangle = new Rectangle(ArrowRectangle.X, ArrowRectangle.Y - 1, ArrowRectangle.Width - 1, ArrowRectangle.Height);
                    e.Graphics.DrawRectangle(ArrowPen, ArrowDrawRectangle); 
                    ArrowPen.Dispose();
                    ArrowPen = null;

                    SolidBrush ButtonBrush = new SolidBrush(ButtonColor);
                    e.Graphics.FillRectangle(ButtonBrush, ButtonRectangle);
                    ButtonBrush.Dispose();
                    ButtonBrush = null;

                    Pen ButtonPen = new Pen(ButtonBorderColor);
                    Rectangle ButtonDrawRectangle = new Rectangle(ButtonRectangle.X, ButtonRectangle.Y, ButtonRectangle.Width - 1, ButtonRectangle.Height - 1);
                    e.Graphics.DrawRectangle(ButtonPen, ButtonDrawRectangle); 
                    ButtonPen.Dispose();
                    ButtonPen = null; 
            }
            else {
                if (Parent != null)
                    if (Parent is RibbonTabGroup || Parent is RibbonTabGroupSection || Parent is RibbonTabStrip) { 
                        // The fill uses a brush spanning the view's BottomRectangle translated
                        // into this control's coordinates, so the gradient lines up with the
                        // surrounding view instead of restarting inside this control.
                        Point ConvertedPoint = PointToClient(ParentRibbonTabView.PointToScreen(new Point(ParentRibbonTabView.BottomRectangle.X, ParentRibbonTabView.BottomRectangle.Y))); 
                        LinearGradientBrush myLinearGradientBrush = new LinearGradientBrush(new Rectangle(ConvertedPoint.X, ConvertedPoint.Y, ParentRibbonTabView.BottomRectangle.Width, ParentRibbonTabView.BottomRectangle.Height),  
                            Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical); 
                        e.Graphics.FillRectangle(myLinearGradientBrush, DisplayRectangle); 
                        myLinearGradientBrush.Dispose(); 
                        myLinearGradientBrush = null; 
                    } 
            }

            // Image16: the 16-unit image is centred in the button area, and nothing is drawn when
            // there is no image.
            if (DisplayMode == RibbonTabDisplayMode.Image16) { 
                int ImageRectangleSize = GetSizeFromDpiInt(ImageSizeMedium);
                Rectangle ImageRectangle = new Rectangle(ButtonRectangle.X + Convert.ToInt32((ButtonRectangle.Width - ImageRectangleSize) / 2),
                    ButtonRectangle.Y + Convert.ToInt32((ButtonRectangle.Height - ImageRectangleSize) / 2), ImageRectangleSize, ImageRectangleSize);

                if (image != null)
                    e.Graphics.DrawImageUnscaledAndClipped(this.image, ImageRectangle); 
            }
            else if (DisplayMode == RibbonTabDisplayMode.Image16AndCaption) { 
                // Image16AndCaption: the image sits at a 3-unit inset and is centred vertically.
                // It is followed by a single non-wrapping caption line that starts 3 units after
                // the image.
                int ImageRectangleSize = GetSizeFromDpiInt(ImageSizeMedium); 
                int ImageInterspace = GetSizeFromDpiInt(ImageInterspaceMedium); 
                int CaptionIndent = ImageInterspace;
                Rectangle ImageRectangle = new Rectangle(ButtonRectangle.X + ImageInterspace, 
                    ButtonRectangle.Y + Convert.ToInt32((ButtonRectangle.Height - ImageRectangleSize) / 2), ImageRectangleSize, ImageRectangleSize);
                if (image != null)
                    e.Graphics.DrawImageUnscaledAndClipped(this.image, ImageRectangle); 
					
                Rectangle CaptionRectangle = new Rectangle(ImageRectangle.Right + CaptionIndent, 
                    ButtonRectangle.Y + 1, ButtonRectangle.Width - ImageRectangle.Width - CaptionIndent, ButtonRectangle.Height);

                StringFormat myStrFormat = new StringFormat();
                myStrFormat.LineAlignment = StringAlignment.Center;
                myStrFormat.Alignment = StringAlignment.Near;
                myStrFormat.FormatFlags = StringFormatFlags.NoWrap;
                SolidBrush myTextBrush = new SolidBrush(Color.FromArgb(35, ButtonHeightLarge, 44));
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(Caption, ControlFont, myTextBrush, CaptionRectangle, myStrFormat);
                myTextBrush.Dispose(); 
                myTextBrush = null; 
                myStrFormat.Dispose(); 
                myStrFormat = null; 
            }
            else if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption) { 
                // Image32AndCaption: the drawn size is capped at the image's own size, but
                // centring uses the full 32-unit slot, so a smaller image sits toward the top-left
                // of the slot.
                int ImageRectangleSize = GetSizeFromDpiInt(ImageSizeLarge); 
                int ImageRectangleSizeX = ImageRectangleSize;
                int ImageRectangleSizeY = ImageRectangleSize;
                if (image != null) { 
                    ImageRectangleSizeX = Math.Min(ImageRectangleSizeX, image.Size.Width); 
                    ImageRectangleSizeY = Math.Min(ImageRectangleSizeY, image.Size.Height); 
                } 
                Rectangle ImageRectangle = new Rectangle(DisplayRectangle.X + Convert.ToInt32((DisplayRectangle.Width - ImageRectangleSize) / 2),
                    DisplayRectangle.Y + Convert.ToInt32((ButtonRectangle.Height - ImageRectangleSize) / 2), ImageRectangleSizeX, ImageRectangleSizeY); 
                if (image != null) 
                    e.Graphics.DrawImageUnscaledAndClipped(this.image, ImageRectangle); 

                // The caption fills the arrow area using CurrFormat, which is centred, top-aligned
                // and trimmed at a word.
                Rectangle CaptionRectangle = new Rectangle(DisplayRectangle.X, ArrowRectangle.Y, DisplayRectangle.Width, ArrowRectangle.Height); 
                SolidBrush myTextBrush = new SolidBrush(Color.FromArgb(35, ButtonHeightLarge, 44)); 
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit; 
                e.Graphics.DrawString(Caption, ControlFont, myTextBrush, CaptionRectangle, CurrFormat); 
                myTextBrush.Dispose(); 
                myTextBrush = null; 
            }

            // The arrow glyph is loaded from an embedded resource on every paint, with magenta
            // made transparent, and it is disposed after drawing.
            string resName = "ObroVik.Design.";
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName + "resources.RibbonTabSplitButton.arrow.bmp");
            Bitmap arrowImage = new Bitmap(stream);
            arrowImage.MakeTransparent(Color.Magenta);
            if (stream != null)
            {
                stream.Dispose();
            }

            // Default glyph position: centred horizontally in the arrow area, one unit below its
            // vertical middle. The large mode with a caption replaces this position below.
            Rectangle ArrowImageRectangle = new Rectangle(ArrowRectangle.X + Convert.ToInt32((ArrowRectangle.Width - GetSizeFromDpiInt(arrowImage.Width)) / 2),
                ArrowRectangle.Y + Convert.ToInt32(ArrowRectangle.Height / 2) + GetSizeFromDpiInt(1f), 
                GetSizeFromDpiInt(arrowImage.Width), GetSizeFromDpiInt(arrowImage.Height));

            // A one-word caption puts the glyph centred, 19 units into the arrow area, under the
            // text. A caption with spaces places the glyph after the second line of text.
            if (DisplayMode == RibbonTabDisplayMode.Image32AndCaption && Caption != "") { 
                bool useArrowOnTwoLines = Caption.Split(' ').Length > 1; 
                string mCaption = Caption; 
                if (useArrowOnTwoLines) 
                    mCaption = mCaption + "  "; 

                if (!useArrowOnTwoLines) {
                    ArrowImageRectangle = new Rectangle(DisplayRectangle.X + Convert.ToInt32((DisplayRectangle.Width - GetSizeFromDpiInt(arrowImage.Width)) / 2),
                        ArrowRectangle.Y + GetSizeFromDpiInt(19f), GetSizeFromDpiInt(arrowImage.Width), GetSizeFromDpiInt(arrowImage.Height)); 
                }
                else { 
                    // Words are added to the first line while the text built so far measures no
                    // wider than the arrow area. At the first overflow, the last word added starts
                    // the second line and the remaining words follow it. For "A B C" plus the two
                    // appended spaces, if "A B" is too wide the second line becomes "B C" followed
                    // by spaces from the trailing empty entries. If nothing overflows, the second
                    // line stays empty.
                    string[] words = mCaption.Split(' '); 
                    string strLine = words[0]; 
                    string AnotherLineStr = ""; 
                    //Размещение в две строки... 
					int i;
                    for (i = 1; i < words.Length; i++) { 
                        SizeF strSize = e.Graphics.MeasureString(strLine, ControlFont); 
                        if (strSize.Width <= ArrowRectangle.Width) {
                            strLine = strLine + " " + words[i]; 
                        }
                        else { 
                            AnotherLineStr = words[i - 1]; 
                            break; 
                        } 
                    } 
                    while (i < words.Length) 
                        AnotherLineStr = AnotherLineStr + " " + words[i++];
                    SizeF strAnotherLineSize = e.Graphics.MeasureString(AnotherLineStr, ControlFont); 
                    // The glyph's X is the right edge of the second line when that line is centred
                    // in the arrow area's width, that is (width - textWidth)/2 + textWidth. Its Y
                    // is 7 units below the vertical middle of the area.
                    int NewArrowImageRectangleX = Convert.ToInt32((ArrowRectangle.Width - strAnotherLineSize.Width) / 2 + strAnotherLineSize.Width);
                    int NewArrowImageRectangleY = Convert.ToInt32(ArrowRectangle.Height / 2) + ArrowRectangle.Top + GetSizeFromDpiInt(7f);
                    ArrowImageRectangle = new Rectangle(NewArrowImageRectangleX, NewArrowImageRectangleY, GetSizeFromDpiInt(arrowImage.Width), GetSizeFromDpiInt(arrowImage.Height));
                } 
            } 
            e.Graphics.DrawImage(arrowImage, ArrowImageRectangle);
            arrowImage.Dispose();	
			
            base.OnPaint(e);
        }
		
        #region menu
        /// <summary>
        /// True only when the menu items exist and report an open menu.
        /// </summary>
        internal bool IsMenuShown {
            get { 
                return ControlsList != null && ControlsList.IsMenuShown; 
            } 
        } 

        internal override void ReOpenMenu() { 
            if (ControlsList != null) 
                ControlsList.ReOpenMenu();
        } 
		
        /// <summary>
        /// Works like OpenMenu, but does nothing when this menu is already open, so it never closes
        /// and reopens itself.
        /// </summary>
        internal void OpenMenuOver() {
            if (IsMenuShown)
                return;

            if (ParentRibbonTabView.LatestOpenedMenu != null) {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }
			
            if (ControlsList != null) {
                ControlsList.ShowMenu();
                Invalidate();
                ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }
		
        /// <summary>
        /// Closes whichever menu the view recorded last, which may be this one. It then shows this
        /// menu, repaints the arrow in its open state, and records itself as the latest.
        /// </summary>
        internal override void OpenMenu() {
            if (ParentRibbonTabView.LatestOpenedMenu != null) {
                ParentRibbonTabView.LatestOpenedMenu.CloseMenu();
                ParentRibbonTabView.LatestOpenedMenu = null;
            }
			
            if (ControlsList != null) {
                ControlsList.ShowMenu();
                Invalidate();
                ParentRibbonTabView.LatestOpenedMenu = this;
            }
        }

        /// <summary>
        /// Clears the view's record whichever control it names.
        /// </summary>
        internal override void CloseMenu() { 
            if (ControlsList != null) 
                ControlsList.CloseMenu();
            ParentRibbonTabView.LatestOpenedMenu = null;
        } 
		
        /// <summary>
        /// Opens the menu first when needed, so the items can move to the selected control.
        /// </summary>
        internal void OpenMenuToSelectedControl() {
            if (!ControlsList.IsMenuShown)
                OpenMenu();

            ControlsList.OpenMenuToSelectedControl();
        }
		
        /// <summary>
        /// Only a left click inside the arrow area toggles the menu. Clicks on the button area go
        /// only to the base handler.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);

            if (e.Button != MouseButtons.Left)
                return;

            if (ArrowRectangle.Contains(e.Location)) {

                if (!ControlsList.IsMenuShown)
                    OpenMenu();
                else
                    CloseMenu();
            }
        }

        /// <summary>
        /// Reopening on a move keeps an open popup at the control's new position.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e) { 
            if (ControlsList != null && ControlsList.IsMenuShown) { 
                ControlsList.ReOpenMenu(); 
            } 
            base.OnLocationChanged(e); 
        } 
		
        /// <summary>
        /// Matches this control itself or any control held in its menu items.
        /// </summary>
        internal override bool ContainsControlInChilds(BstgControl ContainedControl)
        {
            if (ContainedControl == this)
                return true;
            else
                return ControlsList.ContainsControlInChilds(ContainedControl);
        }
        #endregion
    }
}
