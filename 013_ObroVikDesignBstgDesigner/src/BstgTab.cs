/*
 * Implements a checkable tab in a BstgView's left list whose content is laid out as two column
 * controls in the view's right panel. The constructor creates both columns hidden and adds them to
 * the parent view's Controls, so they are siblings of the tab rather than its children;
 * SetVisibleChildControls shows or hides them, and Dispose releases them. ResizeColums is the
 * layout core: it splits the right panel's width between the columns, keeps each column at least
 * as wide as its content, places them side by side and stretches both to a common height. Setting
 * ColumnWidthPercent runs that layout at once, and ResizeHeightChildControls runs it before the
 * columns refit their children. Painting draws a gradient band with borders, side shadows and a
 * right-edge notch when checked and enabled, and a flat fill with hover lines otherwise, with
 * colors chosen per the parent view's OfficeApplication.
 */
namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// Sizing of the tab itself comes from its caption: SetControlMinimumSize fixes the minimum
    /// from the longest word, and SetControlSize widens every tab to the widest visible tab or fast
    /// command button in the view's left list.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.ComponentModel.ToolboxItem(false)]
    public class BstgTab : BstgControl
    {
        /// <summary>
        /// Owned by this tab: created in the constructor, disposed and set to null in Dispose, so
        /// code reached after disposal must check for null.
        /// </summary>
        internal BstgFirstColumn FirstColumn;
        /// <summary>
        /// Second half of the split; ResizeColums gives it the space the first column leaves, or
        /// collapses it to 2 px when it holds no controls and the first column does.
        /// </summary>
        internal BstgSecondColumn SecondColumn;
        /// <summary>
        /// Zero means an even split in ResizeColums; any other value is a percentage of the usable
        /// right-panel width, with no clamping of the range.
        /// </summary>
        private int columnWidthPercent;
        private string title;
        /// <summary>
        /// When true, ResizeColums always reserves 17 px beside the columns, without testing the
        /// view's own scroll state.
        /// </summary>
        internal bool ScrollVisible;
        /// <summary>
        /// The setter lays the columns out again at once, so changing the split needs no further
        /// call; for example 30 with a right panel 508 px wide gives (508 - 8) * 0.30 = 150 px for
        /// the first column before the content minimum is applied.
        /// </summary>
        public int ColumnWidthPercent
        {
            get
            {
                return columnWidthPercent;
            }
            set
            {
                columnWidthPercent = value;
                ResizeColums();
            }
        }
        /// <summary>
        /// The setter asks the first column to recalculate and repaint its controls so a new title
        /// shows at once; the null check covers use after Dispose has released the column.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                if (FirstColumn != null)
                {
                    FirstColumn.BstgRecalcControls();
                    FirstColumn.Invalidate();
                }
            }
        }
        /// <summary>
        /// Fills the inherited drag-and-drop lists: this tab may be shuffled among other tabs and
        /// fast command buttons and has BstgView as its allowed parent.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(BstgTab));
            DragAndDropShuffles.Add(typeof(BstgFastCommandButton));
            DragAndDropParents.Add(typeof(BstgView)); 
        }
        /// <summary>
        /// Starts at 37, which the constructor uses as the first height; SetControlMinimumSize
        /// replaces it with 10 + GetSizeFromDpi(27), so the value tracks the DPI scaling once that
        /// method has run.
        /// </summary>
        private int MinimumBaseHeight = 37;
        /// <summary>
        /// The order matters: ParentBstgView is set before ColumnWidthPercent, whose setter runs
        /// ResizeColums and reads the view, and both columns exist before that call because
        /// ResizeColums dereferences them. The columns start hidden and are added to the view's
        /// Controls, not to this tab.
        /// </summary>
        public BstgTab(BstgView ParentView)
            : base()
        {
            this.ParentBstgView = ParentView;
            this.ControlFont = new System.Drawing.Font("Segoe UI", base.GetFontSizeFromDpi(10));
            FirstColumn = new BstgFirstColumn(ParentView, this);
            SecondColumn = new BstgSecondColumn(ParentView, this);
            FirstColumn.Visible = false;
            SecondColumn.Visible = false;
            ColumnWidthPercent = 0;
            IsMouseOverInvalidate = true;
            EnabledStateAllowed = true;
            this.Height = MinimumBaseHeight;
            CheckedStateAllowed = true;
            CaptionLeftInterspace = 40;
            this.ParentBstgView.Controls.Add(FirstColumn);
            this.ParentBstgView.Controls.Add(SecondColumn);
        }
        /// <summary>
        /// Minimum width is the pixel width of the caption's longest word plus the DPI-scaled left
        /// interspace, so the caption can wrap but never splits a word; for example a 60 px word
        /// with an interspace scaling to 40 gives 100. The Graphics comes from CreateGraphics and
        /// is disposed after measuring.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            System.Drawing.Graphics Graf = this.CreateGraphics();
            int LenghtTextW = BstgService.GetMaxWordLength(Caption, Graf, this.ControlFont);
            MinimumBaseHeight = System.Convert.ToInt32(10 + GetSizeFromDpi(27));
            MinimumSize = new System.Drawing.Size(System.Convert.ToInt32(LenghtTextW + GetSizeFromDpi(CaptionLeftInterspace)), MinimumBaseHeight);
            Graf.Dispose();
        }
        /// <summary>
        /// All visible tabs and fast command buttons in the view's left list end up equally wide:
        /// the width is the largest MinimumSize.Width among them and this tab. The height is the
        /// caption measured wrapped at that width less the scaled interspace, plus 8; for widths
        /// 100 and 120 and a wrapped caption 34 px tall, the size becomes 120 x 42.
        /// </summary>
        internal override void SetControlSize()
        {
            int NewWigth = this.MinimumSize.Width;
            int NewHeight;
            if (ParentBstgView != null)
            {
                foreach (BstgControl ControlOnLeftView in ParentBstgView.LeftControls)
                {
                    if (ControlOnLeftView.Visible)
                    {
                        if (ControlOnLeftView is BstgTab || ControlOnLeftView is BstgFastCommandButton)
                            NewWigth = System.Math.Max(NewWigth, ControlOnLeftView.MinimumSize.Width);
                    }
                }
            }
            System.Drawing.Graphics Graf = this.CreateGraphics();
            NewHeight = 0;
            // Wrapping at the width minus the interspace matches the text box OnPaint draws into,
            // so the measured height fits the painted caption.
            NewHeight = System.Convert.ToInt32(Graf.MeasureString(Caption, this.ControlFont, NewWigth - base.GetSizeFromDpiInt(CaptionLeftInterspace)).Height) + 8;
            Graf.Dispose();
            this.Size = new System.Drawing.Size(NewWigth, NewHeight);
        }
        /// <summary>
        /// Used to show a tab's content columns together; each column is null-checked because
        /// Dispose clears them.
        /// </summary>
        internal void SetVisibleChildControls(bool NewState)
        {
            if (FirstColumn != null)
                FirstColumn.Visible = NewState;
            if (SecondColumn != null)
                SecondColumn.Visible = NewState;
        }
        /// <summary>
        /// Lays out both columns inside the parent view's right panel, first widths, then
        /// positions, then a shared height. It reads the view's panel rectangles, scroll state and
        /// left list, and it expects the view's left list to hold at least one control, since the
        /// last entry is indexed directly.
        /// </summary>
        internal void ResizeColums()
        {
            // The view can switch layout off, and then nothing here moves; this also covers the
            // call made from the constructor through ColumnWidthPercent.
            if (!ParentBstgView.UpdateControlsSizes) return;
            // A left panel of zero width means the view has no usable geometry yet, so the split
            // would be meaningless.
            if (ParentBstgView.LeftPanelRectangle.Width == 0) return;
            // The usable area is the right panel minus 8 px on its right side; every width below
            // is worked out from PanelRec.Width.
            System.Drawing.Rectangle PanelRec = new System.Drawing.Rectangle(ParentBstgView.RightPanelRectangle.Left, ParentBstgView.RightPanelRectangle.Top, ParentBstgView.RightPanelRectangle.Width - 8, ParentBstgView.RightPanelRectangle.Height);
            // The client size is captured before any column changes and is used at the end to
            // decide whether the columns fill the view or follow their content.
            System.Drawing.Size Clsz = ParentBstgView.ClientSize;
            // Default split is half, using integer division: a 500 px panel gives 250.
            int NewWigth = System.Convert.ToInt32(PanelRec.Width / 2);
            // The float cast keeps the percentage from becoming zero: 40 gives 500 * 0.4 = 200,
            // whereas the integer division 40 / 100 would give 0.
            if (ColumnWidthPercent != 0)
                NewWigth = System.Convert.ToInt32(PanelRec.Width * (ColumnWidthPercent / (float)100));
            SuspendLayout();
            // ScrWidth is the width kept free beside the columns; it becomes 17 when ScrollVisible
            // is set, when the view's vertical scroll is visible and the display and client widths
            // differ by 1 to 17, or when either column is taller than the view's display area, and
            // stays 0 otherwise.
            int ScrWidth = 0;
            int ThreshWidth = 17;
            // Difference between the view's display width and client width; the test below uses it
            // only when it is non-zero and at most 17.
            int CornerWidth = ParentBstgView.DisplayRectangle.Width - ParentBstgView.ClientRectangle.Width;
            if (ScrollVisible)
                ScrWidth = ThreshWidth;
            else
            if ((ParentBstgView.VerticalScroll.Visible) & (CornerWidth <= ThreshWidth) & (CornerWidth != 0))
                ScrWidth = ThreshWidth;
            else
            if (ParentBstgView.DisplayRectangle.Height < FirstColumn.Height | ParentBstgView.DisplayRectangle.Height < SecondColumn.Height)
                ScrWidth = ThreshWidth;
            // Only the first column has controls: it takes the whole panel less 2 px and the
            // reserved width, e.g. 500 - 2 - 17 = 481.
            if (FirstColumn.ControlsCount != 0 && SecondColumn.ControlsCount == 0)
                NewWigth = PanelRec.Width - 2 - ScrWidth;
            // Only the second column has controls: the first collapses to a 2 px strip so the
            // second can take the rest.
            if (FirstColumn.ControlsCount == 0 && SecondColumn.ControlsCount != 0)
                NewWigth = 2;
            // Height 0 in MinimumSize leaves the column's height unconstrained; only the width
            // floor is set.
            FirstColumn.MinimumSize = new System.Drawing.Size(NewWigth, 0);
            // In the collapsed case the width is exactly 2; otherwise it is the split width or the
            // content's minimum plus the left interspace, whichever is larger, so a small
            // percentage cannot squeeze content (split 200, content 230 plus 10 gives 240).
            if (FirstColumn.ControlsCount == 0 && SecondColumn.ControlsCount != 0)
                FirstColumn.Width = NewWigth;
            else
                FirstColumn.Width = System.Math.Max(NewWigth, FirstColumn.MinimumChildControlsWidth + FirstColumn.LeftControlsInterspace);
            // Child controls are refitted only after the column's final width is known.
            FirstColumn.BstgResetControlsWidth();
            // With no controls in the second column it takes the remainder when both columns are
            // empty (500 - 250 - 0 = 250) and collapses to 2 px when the first holds controls; its
            // floor drops to 2.
            if (SecondColumn.ControlsCount == 0)
            {
                if (FirstColumn.ControlsCount == 0)
                    SecondColumn.Width = PanelRec.Width - FirstColumn.Width - ScrWidth;
                else
                    SecondColumn.Width = 2;
                SecondColumn.MinimumSize = new System.Drawing.Size(2, 0);
            }
            else
            {
                // The second column takes what the first left but never less than its content
                // needs, so it may extend past the panel: 500 - 240 - 17 = 243 against a content
                // minimum of 300 gives 300. Its floor is the plain remainder.
                SecondColumn.Width = System.Math.Max(PanelRec.Width - FirstColumn.Width - ScrWidth, SecondColumn.MinimumChildControlsWidth);
                SecondColumn.MinimumSize = new System.Drawing.Size(PanelRec.Width - FirstColumn.Width - ScrWidth, 0);
            }
            SecondColumn.BstgResetControlsWidth();
            ResumeLayout();
            // The first column sits 1 px right of the left panel and 2 px below the top of the
            // view's display rectangle, which moves with the view's scroll position, so the
            // columns follow scrolling.
            FirstColumn.Location = new System.Drawing.Point(ParentBstgView.DisplayRectangle.X + ParentBstgView.LeftPanelRectangle.Width + 1, ParentBstgView.DisplayRectangle.Top + 2);
            // An empty second column is placed 3 px from the first, a populated one 1 px.
            if (SecondColumn.ControlsCount == 0)
                SecondColumn.Location = new System.Drawing.Point(FirstColumn.Right + 3, FirstColumn.Top);
            else
                SecondColumn.Location = new System.Drawing.Point(FirstColumn.Right + 1, FirstColumn.Top);
            int NewHeight = 0;
            // Bottom of the last left-list control in scroll-independent coordinates:
            // AutoScrollPosition.Y is zero or negative, so Bottom 300 while scrolled by 100 gives
            // 300 + 100 - 1 = 399.
            int ControlsPosition = ParentBstgView.LeftControls[ParentBstgView.LeftControls.Count - 1].Bottom - ParentBstgView.AutoScrollPosition.Y - 1;
            // Lowest content bottom in either column as reported by BstgService, with no names
            // passed.
            int MaxPosition = System.Math.Max(BstgService.GetLatestBottomPosition(FirstColumn, new string[] { }),
                                       BstgService.GetLatestBottomPosition(SecondColumn, new string[] { }));
            // When the first column opens with a BstgTaskFormGroup, the first column is measured
            // again with three names passed, and the group's own content bottom is measured too;
            // if that content reaches below the group, the group is grown to fit before the height
            // is taken.
            if (FirstColumn.LeftControls.Count > 0 && FirstColumn.LeftControls[0] is BstgTaskFormGroup)
            {
                MaxPosition = System.Math.Max(BstgService.GetLatestBottomPosition(FirstColumn, new string[] { "BstgGroup", "BstgTaskGroup", "BstgTaskFormGroupTaskControls" }),
                                              BstgService.GetLatestBottomPosition(SecondColumn, new string[] { }));
                int LastPosition = BstgService.GetLatestBottomPosition(FirstColumn.LeftControls[0], new string[] { });
                MaxPosition = System.Math.Max(LastPosition, MaxPosition);
                if (LastPosition > FirstColumn.LeftControls[0].Height)
                    FirstColumn.LeftControls[0].Height = LastPosition;
            }
            // Shared height must cover both columns' content and the left list, so neither side is
            // cut off.
            MaxPosition = System.Math.Max(MaxPosition, ControlsPosition);
            // Short content stretches the columns to the client height less 5 (client 600, content
            // 399 gives 595); taller content sets the height to the content (800 gives 800), which
            // lets the view scroll.
            if (Clsz.Height > MaxPosition)
                NewHeight = Clsz.Height - 5;
            else
                NewHeight = MaxPosition;
            // Zero arises only from a degenerate client size, for example a client height of 5
            // with content above 0 but below 5 gives 5 - 5 = 0; the panel height is then used for
            // both columns instead.
            if (NewHeight == 0)
            {
                FirstColumn.Height = PanelRec.Height;
                SecondColumn.Height = PanelRec.Height;
                return;
            }
            FirstColumn.Height = NewHeight;
            SecondColumn.Height = NewHeight;
        }
        /// <summary>
        /// The columns live in the view's Controls, so this tab releases them itself, whatever the
        /// disposing flag, and nulls the fields so later Title sets and visibility changes skip
        /// them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (FirstColumn != null)
            {
                FirstColumn.Dispose();
                FirstColumn = null;
            }
            if (SecondColumn != null)
            {
                SecondColumn.Dispose();
                SecondColumn = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Looks up a checked-state color by key and by the parent view's OfficeApplication. Every
        /// key lists the same nine application values; an unrecognised key or an application value
        /// outside that list breaks out of the switch and yields White. Only the Shadow entries
        /// carry an alpha of 125, all others are opaque.
        /// </summary>
        private System.Drawing.Color GetCheckedColor(string ColorType)
        { // Colors By ColorType
            switch (ColorType)
            {
                // Top borders 1 to 4 color the checked band's rows y = 0 to 3, from the outermost
                // row inward.
                case "TopBorder-1":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(7, 63, 151);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(135, 74, 14);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(13, 92, 49);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(158, 35, 41);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(138, 0, 55);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(0, 88, 88);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(59, 3, 119);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(97, 24, 120);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(44, 90, 20);

                    break;
                case "TopBorder-2":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(28, 90, 186);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(228, 155, 29);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(29, 123, 21);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(223, 80, 41);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(186, 34, 88);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(6, 138, 133);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(123, 53, 177);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(154, 50, 154);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(74, 142, 23);
                    break;
                case "TopBorder-3":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(33, 100, 198);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(238, 171, 36);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(38, 142, 18);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(231, 89, 44);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(196, 41, 95);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(8, 146, 141);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(133, 61, 185);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(165, 53, 160);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(82, 152, 27);
                    break;
                case "TopBorder-4":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(43, 112, 212);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(249, 188, 44);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(47, 157, 19);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(239, 103, 51);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(206, 47, 102);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(9, 154, 148);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(143, 69, 195);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(175, 57, 167);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(90, 162, 30);
                    break;
                // Bottom borders 1 to 4 color rows Height - 1 up to Height - 4, again from the
                // outer edge inward.
                case "BottomBorder-1":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(51, 86, 177);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(125, 57, 0);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(33, 107, 63);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(158, 28, 34);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(148, 10, 63);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(0, 88, 88);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(59, 3, 119);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(97, 24, 120);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(61, 108, 38);
                    break;
                case "BottomBorder-2":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(60, 117, 208);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(229, 180, 62);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(88, 170, 55);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(229, 133, 69);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(217, 80, 112);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(48, 178, 168);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(169, 99, 212);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(191, 90, 187);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(116, 178, 53);
                    break;
                case "BottomBorder-3":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(74, 135, 224);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(239, 199, 74);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(94, 183, 55);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(239, 156, 79);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(228, 94, 131);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(48, 187, 176);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(183, 111, 225);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(202, 94, 194);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(126, 188, 55);
                    break;
                case "BottomBorder-4":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(87, 154, 238);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(250, 219, 87);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(103, 197, 59);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(247, 171, 86);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(235, 101, 142);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(52, 197, 185);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(195, 121, 235);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(214, 101, 202);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(139, 202, 64);
                    break;
                // The two MainBrush entries are the start and end of the vertical gradient filling
                // the checked band.
                case "MainBrush-1":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(52, 121, 222);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(254, 196, 47);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(52, 167, 20);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(244, 110, 53);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(212, 54, 107);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(9, 159, 153);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(149, 73, 200);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(179, 58, 169);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(96, 167, 33);
                    break;
                case "MainBrush-2":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(98, 169, 248);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(255, 226, 88);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(113, 206, 66);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(252, 175, 87);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(239, 104, 148);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(51, 201, 188);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(199, 123, 239);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(220, 104, 206);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(144, 208, 66);
                    break;
                // Shadow is the half-transparent tone both side gradients fade into or out of.
                case "Shadow":
                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Unknown)
                        return System.Drawing.Color.FromArgb(125, 10, 50, 107);
                    else
                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                            return System.Drawing.Color.FromArgb(125, 228, 137, 25);
                        else
                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Excel)
                                return System.Drawing.Color.FromArgb(125, 13, 92, 49);
                            else
                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.PowerPoint)
                                    return System.Drawing.Color.FromArgb(125, 158, 35, 41);
                                else
                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Access)
                                        return System.Drawing.Color.FromArgb(125, 139, 0, 56);
                                    else
                                        if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Publisher)
                                            return System.Drawing.Color.FromArgb(125, 0, 88, 88);
                                        else
                                            if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.InfoPath)
                                                return System.Drawing.Color.FromArgb(125, 59, 3, 119);
                                            else
                                                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.OneNote)
                                                    return System.Drawing.Color.FromArgb(125, 97, 24, 120);
                                                else
                                                    if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Project)
                                                        return System.Drawing.Color.FromArgb(125, 44, 90, 20);

                    break;
            }
            return System.Drawing.Color.White;
        }
        /// <summary>
        /// Caption color for the checked state: black on the Outlook style and white on every other
        /// application; OnPaint calls it only for checked tabs, and its unchecked branch returns
        /// black.
        /// </summary>
        internal System.Drawing.Color GetFontColorFromCurrentOfficeStyle()
        { // Font Colors  for Button
            if (Checked)
            {
                if (ParentBstgView.OfficeApplication == BstgOfficeApplicationStyleEnum.Outlook)
                {
                    return System.Drawing.Color.Black;
                }
                else
                    return System.Drawing.Color.White;
            }
            else
                return System.Drawing.Color.Black;
        }
        /// <summary>
        /// Two drawing paths: a checked and enabled tab gets the gradient band, eight border rows,
        /// fading side shadows and a white notch on the right edge; any other tab gets the view's
        /// main color, a faint right-edge fade, a border line and, while hovered, highlight lines.
        /// Pens and brushes left in the three variables are disposed at the end.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            System.Drawing.Graphics Gr = e.Graphics;
            System.Drawing.Drawing2D.LinearGradientBrush BkgrBrush = null;
            System.Drawing.Pen BkgrPen = null;
            System.Drawing.SolidBrush BkgrSBrush = null;
            if (Checked && EnabledState)
            {
                // Rect bounds the gradient from 2 px down while Rect1, the area filled, starts 4
                // px down, so the gradient's start lies above the filled area and the top rows are
                // left for the border lines.
                System.Drawing.Rectangle Rect = new System.Drawing.Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top + 2, this.Width, this.DisplayRectangle.Bottom - 2);
                System.Drawing.Rectangle Rect1 = new System.Drawing.Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top + 4, this.Width, this.DisplayRectangle.Bottom - 4);
                BkgrBrush = new System.Drawing.Drawing2D.LinearGradientBrush(Rect, GetCheckedColor("MainBrush-1"), GetCheckedColor("MainBrush-2"), System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                Gr.FillRectangle(BkgrBrush, Rect1);
                BkgrBrush.Dispose();
                // Each border row is drawn with its own pen in a fixed order: four top rows, then
                // four bottom rows, so the outermost color lands on the control's edge.
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("TopBorder-1"));
                Gr.DrawLine(BkgrPen, 0, 0, this.Width, 0);
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("TopBorder-2"));
                Gr.DrawLine(BkgrPen, 0, 1, this.Width, 1);
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("TopBorder-3"));
                Gr.DrawLine(BkgrPen, 0, 2, this.Width, 2);
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("TopBorder-4"));
                Gr.DrawLine(BkgrPen, 0, 3, this.Width, 3);
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("BottomBorder-1"));
                Gr.DrawLine(BkgrPen, 0, this.Height - 1, this.Width, this.Height - 1);
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("BottomBorder-2"));
                Gr.DrawLine(BkgrPen, 0, this.Height - 2, this.Width, this.Height - 2);
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("BottomBorder-3"));
                Gr.DrawLine(BkgrPen, 0, this.Height - 3, this.Width, this.Height - 3);
                BkgrPen = new System.Drawing.Pen(GetCheckedColor("BottomBorder-4"));
                Gr.DrawLine(BkgrPen, 0, this.Height - 4, this.Width, this.Height - 4);
                BkgrPen.Dispose();
                // Shadows cover a third of the width at each side, e.g. 50 px of a 150 px tab.
                int Part = System.Convert.ToInt32(this.Width / 3);
                System.Drawing.Rectangle Rect2 = new System.Drawing.Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, Part, this.DisplayRectangle.Height);
                // Left third fades from the Shadow color to fully transparent white toward the
                // middle.
                BkgrBrush = new System.Drawing.Drawing2D.LinearGradientBrush(Rect2, GetCheckedColor("Shadow"), System.Drawing.Color.FromArgb(0, 255, 255, 255), System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                Gr.FillRectangle(BkgrBrush, Rect2);
                System.Drawing.Rectangle Rect3 = new System.Drawing.Rectangle(this.DisplayRectangle.Right - Part, this.DisplayRectangle.Top, Part, this.DisplayRectangle.Height);
                // Right third fades from transparent to Shadow toward the edge; the brush
                // rectangle starts 5 px further left than the filled one, so the fade is already
                // underway where filling begins (Right 150, Part 50: brush from x = 95, fill from
                // x = 100).
                BkgrBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(this.DisplayRectangle.Right - Part - 5, this.DisplayRectangle.Top, Part + 5, this.DisplayRectangle.Height), System.Drawing.Color.Transparent, GetCheckedColor("Shadow"), System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                Gr.FillRectangle(BkgrBrush, Rect3);
                // White left-pointing triangle on the right edge, sized from MinimumSize.Height:
                // with a minimum height of 37 the depth is 37 / 2 - 10 = 8, so for a 42 px tab the
                // points are (150, 13), (142, 21), (150, 29); the fourth point repeats the first
                // to close the polygon.
                System.Drawing.Point[] PointsArray = new System.Drawing.Point[4];
                int HalfHeight = System.Convert.ToInt32(this.DisplayRectangle.Top + this.DisplayRectangle.Height / 2);
                PointsArray[0] = new System.Drawing.Point(this.DisplayRectangle.Right, HalfHeight - MinimumSize.Height / 2 + 10);
                PointsArray[1] = new System.Drawing.Point(this.DisplayRectangle.Right - (MinimumSize.Height / 2 - 10), HalfHeight);
                PointsArray[2] = new System.Drawing.Point(this.DisplayRectangle.Right, HalfHeight + MinimumSize.Height / 2 - 10);
                PointsArray[3] = PointsArray[0];
                BkgrSBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 255, 255));
                Gr.FillPolygon(BkgrSBrush, PointsArray);
            }
            else
            {
                // First Rect
                Gr.FillRectangle(new System.Drawing.SolidBrush(ParentBstgView.GetMainColorFromCurrentOfficeStyle()), this.ClientRectangle);
                // A 10 px strip at the right edge fades from transparent to black at alpha 15,
                // darkening the edge slightly.
                System.Drawing.Rectangle Rect = new System.Drawing.Rectangle(this.DisplayRectangle.Right - 10, this.DisplayRectangle.Top, 10, this.DisplayRectangle.Height);
                BkgrBrush = new System.Drawing.Drawing2D.LinearGradientBrush(Rect, System.Drawing.Color.FromArgb(0, 255, 255, 255), System.Drawing.Color.FromArgb(15, 0, 0, 0), System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                Gr.FillRectangle(BkgrBrush, Rect);
                BkgrPen = new System.Drawing.Pen(new System.Drawing.SolidBrush(ParentBstgView.GetBorderColorFromCurrentOfficeStyle()), 1);
                // Single border line down the right edge, in the view's border color.
                Gr.DrawLine(BkgrPen, this.ClientRectangle.Right - 1, 0, this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom);
                // Mouse Over
                if (IsMouseOver)
                {
                    // The tinted hover fill is skipped only when the view has the default theme
                    // style and an Unknown application; the hover border lines are drawn in every
                    // case.
                    if (ParentBstgView.OfficeStyle != default(BstgOfficeThemeStyleEnum) || ParentBstgView.OfficeApplication != BstgOfficeApplicationStyleEnum.Unknown)
                    {
                        BkgrSBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(ParentBstgView.GetApacityValueForMouseOver(), ParentBstgView.GetMouseOverBorederColorFromCurrentOfficeStyle()));
                        Gr.FillRectangle(BkgrSBrush, this.DisplayRectangle);
                    }
                    BkgrPen = new System.Drawing.Pen(new System.Drawing.SolidBrush(ParentBstgView.GetMouseOverBorederColorFromCurrentOfficeStyle()));
                    Gr.DrawLine(BkgrPen, 0, 0, this.Width, 0);
                    Gr.DrawLine(BkgrPen, 0, this.Height - 1, this.Width, this.Height - 1);
                    // Inner rows 1 and Height - 2 get a white line at alpha 67 on every theme but
                    // Black.
                    if (ParentBstgView.OfficeStyle != BstgOfficeThemeStyleEnum.Black)
                    {
                        BkgrPen = new System.Drawing.Pen(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(67, 255, 255, 255)));
                        Gr.DrawLine(BkgrPen, 0, 1, this.Width, 1);
                        Gr.DrawLine(BkgrPen, 0, this.Height - 2, this.Width, this.Height - 2);
                    }
                }
            }
            // Dispose
            if (BkgrPen != null)
                BkgrPen.Dispose();
            if (BkgrBrush != null)
                BkgrBrush.Dispose();
            if (BkgrSBrush != null)
                BkgrSBrush.Dispose();
        }
        /// <summary>
        /// Caption color follows a fixed priority: a disabled tab uses NotEnabledColor even when
        /// checked, a checked one uses this tab's color, and any other uses the view's font color.
        /// The text box starts at x = 18 and is Width minus the scaled interspace wide, the same
        /// width SetControlSize measured at, so the wrapping matches the computed height (Width
        /// 120, interspace 40 gives an 80 px box).
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            System.Drawing.Graphics Gr = e.Graphics;
            System.Drawing.Brush TextColorBrush = null;
            if (!EnabledState)
                TextColorBrush = new System.Drawing.SolidBrush(BstgService.NotEnabledColor);
            else
                if (Checked)
                TextColorBrush = new System.Drawing.SolidBrush(GetFontColorFromCurrentOfficeStyle());
            else
                TextColorBrush = new System.Drawing.SolidBrush(ParentBstgView.GetFontColorFromCurrentOfficeStyle());
            Gr.DrawString(Caption, this.ControlFont, TextColorBrush, new System.Drawing.Rectangle(18, 0, this.Width - base.GetSizeFromDpiInt(CaptionLeftInterspace), this.Height), CurrFormat);
            TextColorBrush.Dispose();
        }
        /// <summary>
        /// The columns are laid out first so their widths and height are settled before each one
        /// resizes the heights of its own child controls.
        /// </summary>
        internal void ResizeHeightChildControls()
        {
            ResizeColums();
            FirstColumn.ResizeHeightChildControls();
            SecondColumn.ResizeHeightChildControls();
        }
    }
}
