/*
 * Paints a white panel with a bold caption, a dashed rule and optional helper text, then stacks
 * BstgTaskGroupCategory children below them, each holding BstgTaskGroupTask items.
 * ResizeBaseRectangle splits the panel into caption, helper and controls rectangles.
 * BstgRecalcControls stacks the categories inside the controls rectangle, sets this panel's height
 * and asks the parent to reflow; OnPaint reruns both on every paint. CurrentTaskSizes sets every
 * task's height. Changing AllowedTaskSizes picks the largest allowed size that keeps the last
 * category above the bottom of the view. Assigning MinimumSize resets the enclosing column's width
 * and makes its tab resize the columns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    [ComVisible(false)]
    [System.ComponentModel.ToolboxItem(false)]
    public class BstgTaskGroup : BstgControl
    {
        /// <summary>
        /// Caption band at the top of the panel, recomputed by ResizeBaseRectangle before each
        /// layout and paint.
        /// </summary>
        internal Rectangle CaptionRectangle;

        internal Rectangle HelperTextRectangle;

        private bool showCaption = true;

        /// <summary>
        /// Area below the caption and helper text where categories are stacked; its Top is where
        /// BstgRecalcControls starts.
        /// </summary>
        private Rectangle controlsRectangle;

        internal Rectangle ControlsRectangle
        {
            get { return controlsRectangle; }
            set { controlsRectangle = value; }
        }

        public bool ShowCaption
        {
            get { return showCaption; }
            // Hiding the caption moves the helper text to the top, so the rectangles and the child
            // positions must be rebuilt.
            set
            {
                showCaption = value;
                Invalidate();
                BstgRecalcControls();
            }
        }

        private AllowedTaskSizesEnum allowedTaskSizes;

        public AllowedTaskSizesEnum AllowedTaskSizes
        {
            get { return allowedTaskSizes; }
            // Acts only when the value changes, then lets SetCurrentTaskSizesToTaskSizes choose
            // CurrentTaskSizes from the allowed flags.
            set
            {
                if (allowedTaskSizes != value)
                {
                    allowedTaskSizes = value;

                    SetCurrentTaskSizesToTaskSizes();
                }
            }
        }

        private TaskSizesHeight currentTaskSizes;

        public TaskSizesHeight CurrentTaskSizes
        {
            get { return currentTaskSizes; }
            // The enum value, cast to int and DPI-scaled, becomes each task's pixel height.
            // LeftControls must hold only categories, and their LeftControls only tasks, or the
            // foreach casts throw.
            set
            {
                if (currentTaskSizes != value)
                {
                    currentTaskSizes = value;
                    SuspendLayout();
                    foreach (BstgTaskGroupCategory TaskCategory in LeftControls)
                    {
                        foreach (BstgTaskGroupTask TaskControl in TaskCategory.LeftControls)
                        {
                            TaskControl.Height = Convert.ToInt32(GetSizeFromDpi((int)currentTaskSizes));
                        }
                        TaskCategory.BstgRecalcControls();
                    }
                    // Each category has already reflowed its tasks, so SetControlSize can size
                    // this panel from the last category's new bottom.
                    SetControlSize();
                    ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Maximum item width for each task size: 223, 260 or 360, DPI-scaled; any value other than
        /// Small or Medium gets 360.
        /// </summary>
        internal int GetMaxItemWidthFromCurrentTaskSizes()
        {
            if (CurrentTaskSizes == TaskSizesHeight.Small)
            {
                return GetSizeFromDpiInt(223);
            }
            else if (CurrentTaskSizes == TaskSizesHeight.Medium)
            {
                return GetSizeFromDpiInt(260);
            }
            return GetSizeFromDpiInt(360);
        }

        /// <summary>
        /// Can swap places with BstgGroup and other task groups, may be dropped only into the first
        /// or second column, and never into task form groups.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(BstgGroup));
            DragAndDropShuffles.Add(typeof(BstgTaskGroup));

            DragAndDropParents.Add(typeof(BstgFirstColumn));
            DragAndDropParents.Add(typeof(BstgSecondColumn));

            DragAndDropForbiddenParents.Add(typeof(BstgTaskFormGroupTaskControls));
            DragAndDropForbiddenParents.Add(typeof(BstgTaskFormGroup));
        }

        public BstgTaskGroup(BstgView ParentView)
        {
            ParentBstgView = ParentView;
            HelperTextAllowed = true;
            ControlFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(10), FontStyle.Bold);
            // Assigning AllowedTaskSizes runs the size choice when the value differs from the
            // field; assigning Large afterwards does nothing if Large was already chosen.
            AllowedTaskSizes = AllowedTaskSizesEnum.Small | AllowedTaskSizesEnum.Medium | AllowedTaskSizesEnum.Large;
            CurrentTaskSizes = TaskSizesHeight.Large;
        }

        /// <summary>
        /// Width is the longest single word of the caption, but at least 223 unscaled pixels.
        /// Height is caption plus helper text plus 10; with a 19-pixel caption and no helper text,
        /// that is 19 + 15 + 10 = 44.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            Graphics g = CreateGraphics();
            int CaptionWordLength = BstgService.GetMaxWordLength(Caption, g, ControlFont);
            CaptionWordLength = Math.Max(223, CaptionWordLength); // minimal width

            Font DescriptionFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(9));

            SizeF CaptionSizeF = g.MeasureString(Caption, ControlFont, Width);
            SizeF DescriptionSizeF = new SizeF(0, 0);

            if (HelperText != null)
            {
                DescriptionSizeF = g.MeasureString(HelperText, DescriptionFont, Width);
            }

            // A measured height of 0 for the helper text falls back to 15, so the layout keeps the
            // same spacing whether or not there is helper text.
            if (DescriptionSizeF.Height == 0)
            {
                DescriptionSizeF.Height = 15;
            }

            DescriptionFont.Dispose();

            g.Dispose();
            
            MinimumSize = new Size(CaptionWordLength, 
                Convert.ToInt32(DescriptionSizeF.Height + CaptionSizeF.Height + 10));
        }

        public override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                // The base value is stored first, so the column reset below already sees the new
                // minimum.
                base.MinimumSize = value;

                BstgControl FirstIncludeColumn = BstgService.GetFirstIncludeColumn(this);
                if (FirstIncludeColumn != null)
                {
                    // Zeroing the column's minimum size and width makes it re-derive its width
                    // from its children, and then the owning tab redistributes its columns.
                    FirstIncludeColumn.MinimumSize = new Size(0, 0);
                    FirstIncludeColumn.Width = 0;
                    FirstIncludeColumn.BstgResetControlsWidth();
                    if (FirstIncludeColumn is BstgSecondColumn)
                    {
                        ((BstgSecondColumn)FirstIncludeColumn).ParentBstgTab.ResizeColums();
                    }
                    else if (FirstIncludeColumn is BstgFirstColumn)
                    {
                        ((BstgFirstColumn)FirstIncludeColumn).ParentBstgTab.ResizeColums();
                    }
                }
            }
        }

        internal override void SetControlSize()
        {
            // Width follows the parent's child width when there is a parent, otherwise this
            // panel's own minimum width.
            if (Parent != null)
            {
                MinimumChildControlsWidth = ((BstgControl)Parent).MinimumChildControlsWidth;
            }
            else
            {
                MinimumChildControlsWidth = MinimumSize.Width;
            }

            int Height = MinimumSize.Height;
            
            // With no categories the current height is kept; otherwise the panel ends 3 pixels
            // below the last category.
            if (LeftControls.Count == 0)
            {
                Height = this.Height;
            }
            else
            {
                Height = LeftControls[LeftControls.Count - 1].Bottom + 3;
            }
            
            Size = new Size(MinimumChildControlsWidth, Height);
            BstgResetControlsWidth();       
        }

        internal override void BstgRecalcControls()
        {
            ResizeBaseRectangle();

            // Categories are stacked with no gap between them, starting at the top of the controls
            // rectangle.
            int TopBorder = ControlsRectangle.Top;

            foreach (BstgControl LeftControl in LeftControls)
            {
                if (LeftControl.Visible)
                {
                    LeftControl.Location = new Point(ControlsRectangle.X + 1, TopBorder);
                    TopBorder += LeftControl.Size.Height;
                }
            }
           
            // The panel's height follows its contents; for example, a top of 60 and two 35-pixel
            // categories place them at 60 and 95 and give a height of 133.
            Height = TopBorder + 3; 
            // The parent reflows too, because this panel's height may have changed; the parent
            // must be a BstgControl.
            if (Parent != null)
            {
                ((BstgControl)Parent).BstgRecalcControls();
            }
        }

        internal void ResizeBaseRectangle()
        {
            Graphics CurrGraphics = CreateGraphics();
            Font DescriptionFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(9));
            // Text is measured at the current Width, so the rectangles depend on this panel
            // already having its final width.
            SizeF CaptionSizeF = CurrGraphics.MeasureString(Caption, ControlFont, Width);
            SizeF DescriptionSizeF = CurrGraphics.MeasureString(HelperText, DescriptionFont, Width);
            CurrGraphics.Dispose();
            DescriptionFont.Dispose();

            if (DescriptionSizeF.Height == 0)
            {
                DescriptionSizeF.Height = 15;
            }

            CaptionRectangle = new Rectangle(
                DisplayRectangle.X, DisplayRectangle.Y, 
                Width, Convert.ToInt32(CaptionSizeF.Height));
            if (ShowCaption)
            {
                // With the caption shown, the helper text starts 10 pixels below it; with a
                // 19-pixel caption and 15-pixel helper text, the caption fills 0 to 19 and the
                // helper 29 to 44.
                HelperTextRectangle = new Rectangle(
                    CaptionRectangle.X, CaptionRectangle.Bottom + 10, 
                    Width, Convert.ToInt32(DescriptionSizeF.Height));
            }
            else
            {
                HelperTextRectangle = new Rectangle(
                    DisplayRectangle.X, DisplayRectangle.Y,
                    Width, Convert.ToInt32(DescriptionSizeF.Height));
            }

            // Controls start 10 pixels below the helper text, at 54 in the example above.
            ControlsRectangle = new Rectangle(
                HelperTextRectangle.X, HelperTextRectangle.Bottom + 10, 
                HelperTextRectangle.Width, DisplayRectangle.Height - CaptionRectangle.Height - HelperTextRectangle.Height - 25);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush MainBrush = new SolidBrush(Color.White);
            StringFormat CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Near;
            Pen MainPen = null;

            Font DescriptionFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(9));

            // The rectangles are rebuilt on every paint, so the caption and helper text follow any
            // width change.
            ResizeBaseRectangle();

            e.Graphics.FillRectangle(MainBrush, DisplayRectangle);

            if (ShowCaption)
            {
                MainBrush.Dispose();
                MainBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
                e.Graphics.DrawString(Caption, ControlFont, MainBrush, CaptionRectangle, CurrFormat);

                MainPen = new Pen(Color.FromArgb(215, 215, 215));
                float[] dashValues = { 2, 2 };
                MainPen.DashPattern = dashValues;

                // Dashed rule 2 pixels below the caption, stopping 7 pixels short of the right
                // edge.
                e.Graphics.DrawLine(MainPen, CaptionRectangle.Left, CaptionRectangle.Bottom + 2, 
                    CaptionRectangle.Right - 7, CaptionRectangle.Bottom + 2);
            }
            // Helper text is drawn only when it is non-empty, though its rectangle always keeps at
            // least its fallback height.
            if ((HelperText != null) && (HelperText != ""))
            {
                MainBrush.Dispose();
                MainBrush = new SolidBrush(Color.Black);
                e.Graphics.DrawString(HelperText, DescriptionFont, MainBrush, HelperTextRectangle, CurrFormat);
            }

            MainBrush.Dispose();
            if (MainPen != null)
            {
                MainPen.Dispose();
            }
            MainPen = null;
            if (CurrFormat != null)
            {
                CurrFormat.Dispose();
            }
            CurrFormat = null;
            if (DescriptionFont != null)
            {
                DescriptionFont.Dispose();
            }
            DescriptionFont = null;

            base.OnPaint(e);

            // Every paint also restacks the children and, through BstgRecalcControls, reflows the
            // parent.
            BstgRecalcControls();
        }

        public BstgControl AddBstgTaskGroupCategory(string newCaption)
        {
            // A new category starts 2 pixels narrower than the panel and 35 pixels high at X 0,
            // then BstgResetControlsWidth adjusts the widths after it is stacked.
            int NewWidth = Width - 2;

            BstgTaskGroupCategory newControl = new BstgTaskGroupCategory(ParentBstgView, this);
            newControl.Size = new Size(NewWidth, 35);
            newControl.Left = 0;
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            BstgResetControlsWidth();
            return newControl;
        }

        internal void SetCurrentTaskSizesToTaskSizes()
        {
            // Tries the largest allowed size first and steps down while IsOutOfSize reports that
            // the last category reaches the bottom of the view. Each assignment resizes the tasks,
            // so each check measures the new layout.
            if ((AllowedTaskSizes & AllowedTaskSizesEnum.Large) == AllowedTaskSizesEnum.Large)
            {
                SuspendLayout();

                CurrentTaskSizes = TaskSizesHeight.Large;
                if (IsOutOfSize())
                {
                    if ((AllowedTaskSizes & AllowedTaskSizesEnum.Medium) == AllowedTaskSizesEnum.Medium)
                    {
                        CurrentTaskSizes = TaskSizesHeight.Medium;
                    }
                    // Runs even when Medium is not allowed; with only Large and Small allowed, an
                    // overflow at Large goes straight to Small.
                    if (IsOutOfSize())
                    {
                        if ((AllowedTaskSizes & AllowedTaskSizesEnum.Small) == AllowedTaskSizesEnum.Small)
                        {
                            CurrentTaskSizes = TaskSizesHeight.Small;
                        }
                    }
                }

                ResumeLayout();
                return;
            }
            else if ((AllowedTaskSizes & AllowedTaskSizesEnum.Medium) == AllowedTaskSizesEnum.Medium)
            {
                SuspendLayout();

                CurrentTaskSizes = TaskSizesHeight.Medium;

                if (IsOutOfSize())
                {
                    if ((AllowedTaskSizes & AllowedTaskSizesEnum.Small) == AllowedTaskSizesEnum.Small)
                    {
                        CurrentTaskSizes = TaskSizesHeight.Small;
                    }
                }

                ResumeLayout();
                return;
            }
            else if ((AllowedTaskSizes & AllowedTaskSizesEnum.Small) == AllowedTaskSizesEnum.Small)
            {
                // When none of the three flags is set, CurrentTaskSizes keeps its current value.
                CurrentTaskSizes = TaskSizesHeight.Small;
            }

            ResumeLayout();
        }

        public bool IsOutOfSize()
        {
            // False when there are no children or when the last child is not a category.
            if (LeftControls.Count > 0)
            {
                BstgTaskGroupCategory TaskGroupCategory = LeftControls[LeftControls.Count - 1] as BstgTaskGroupCategory;
                if (TaskGroupCategory != null)
                {
                    // The category's Bottom is relative to this group while the view's Bottom is
                    // relative to the view's own parent, so both are compared in screen coordinates.
                    if (PointToScreen(new Point(0, TaskGroupCategory.Bottom)).Y >= ParentBstgView.PointToScreen(new Point(0, ParentBstgView.ClientSize.Height)).Y)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
