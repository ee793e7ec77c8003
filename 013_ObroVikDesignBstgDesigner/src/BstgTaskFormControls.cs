/*
 * Defines two designer controls: a task-form group and the task rows that sit inside its
 * categories. The group stacks its category children under an optional caption and helper text.
 * Whenever its allowed sizes or its client size change, it picks the largest allowed task height
 * that keeps the last category above the bottom of the parent view. Setting CurrentTaskSizes
 * resizes every task in every category and re-lays out each category. Each task owns a side panel
 * of controls, which is placed in the first column 25 px to the right of the group and kept hidden
 * until shown. The task paints hover and checked highlights, plus an icon and text offset chosen
 * from its current height.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;  

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// Group control for a task form: caption, helper text, then its categories stacked vertically,
    /// with a task height chosen to fit the parent view.
    /// </summary>
    [ComVisibleAttribute(false)]
    [ToolboxItemAttribute(false)]
    public class BstgTaskFormGroup : BstgControl
    {
        /// <summary>
        /// Set only when the constructor receives a non-null column; tasks read it through the
        /// group to host their side panels.
        /// </summary>
        internal BstgFirstColumn ParentBstgFirstColumn;
        /// <summary>
        /// The caption, helper text and controls rectangles are rebuilt by ResizeBaseRectangles on
        /// every paint and every child recalculation.
        /// </summary>
        internal Rectangle CaptionRectangle;
        internal Rectangle HelperTextRectangle;
        private Rectangle controlsRectangle;
        internal Rectangle ControlsRectangle
        {
            get { return controlsRectangle; }
            set { controlsRectangle = value; }
        }
        private AllowedTaskSizesEnum allowedTaskSizes;
        /// <summary>
        /// Flag set of the task heights the size selection may use; the setter reruns the selection
        /// only when the flags actually change.
        /// </summary>
        public AllowedTaskSizesEnum AllowedTaskSizes
        {
            get { return allowedTaskSizes; }
            set
            {
                if(allowedTaskSizes != value)
                {
                    allowedTaskSizes = value;
                    SetCurrentTaskSizesToTaskSizes();
                }
            }
        }

        private bool showCaption = true;
        public bool ShowCaption
        {
            get { return showCaption; }
            // The setter always repaints and repositions children, even when the value is
            // unchanged, because the controls area moves up when the caption is hidden.
            set
            {
                showCaption = value;
                Invalidate();
                BstgRecalcControls();
            }
        }

        private TaskSizesHeight currentTaskSizes;
        public TaskSizesHeight CurrentTaskSizes
        {
            get { return currentTaskSizes; }
            set
            {
                // Assigning Medium again still runs the loop, so task heights are re-derived from
                // each task's current helper text; any other unchanged value is skipped.
                if (currentTaskSizes != value || (currentTaskSizes == TaskSizesHeight.Medium && value == TaskSizesHeight.Medium))
                {
                    currentTaskSizes = value;
                    this.SuspendLayout();
                    // The typed foreach casts every LeftControls entry, so each entry here must be
                    // a category and each category child must be a task.
                    foreach (BstgTaskFormGroupCategory groupTask in this.LeftControls)
                    {
                        foreach(BstgTaskFormGroupTask task in groupTask.LeftControls)
                        {
                            // At Medium, a task with helper text gets a height of 60 scaled by
                            // DPI. Every other case uses the enum's numeric value as the unscaled
                            // height. The task's paint code recognizes scaled heights of 76, 44 or
                            // 60, and 30.
                            if(currentTaskSizes == TaskSizesHeight.Medium && task.HelperText != null && task.HelperText != "")
                                task.Height = Convert.ToInt32(GetSizeFromDpi(60));
                            else
                            task.Height = Convert.ToInt32(GetSizeFromDpi((int)currentTaskSizes));
                        }
                        // Each category re-lays out its tasks after their heights change.
                        groupTask.BstgRecalcControls();
                    }
                    this.ResumeLayout();
                }
            }
        }

        protected override void FillDragAndDropDefaultsLists()
        {
            // A group can be dropped only into a first column.
            DragAndDropParents.Add(typeof(BstgFirstColumn));
        }

        /// <summary>
        /// At construction LeftControls is still empty, so the size selection that the
        /// AllowedTaskSizes setter triggers never reaches the parent view. It ends on Large, and
        /// the explicit Large assignment afterwards loops over no children.
        /// </summary>
        public BstgTaskFormGroup(BstgView ParentView, BstgFirstColumn ParentColumn)
        {
            this.ParentBstgView = ParentView;
            this.IsDragAndDropAllowed = false;
            if (ParentColumn != null)
            {
                this.ParentBstgFirstColumn = ParentColumn;
            }
            this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(10), FontStyle.Bold);
            this.AllowedTaskSizes = AllowedTaskSizesEnum.Small | AllowedTaskSizesEnum.Medium | AllowedTaskSizesEnum.Large;
            this.HelperTextAllowed = true;
            this.CurrentTaskSizes = TaskSizesHeight.Large;
        }

        /// <summary>
        /// The minimum width is the widest single caption word, measured in the caption font, but
        /// never below 223. A caption whose widest word measures 150 px gives 223. Setting
        /// MinimumSize then recomputes the group width through RecalcControlsWidth.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            Graphics graphics = CreateGraphics();
            int captionWidth = BstgService.GetMaxWordLength(this.Caption, graphics, this.ControlFont);
            captionWidth = Math.Max(223, captionWidth);
            this.MinimumSize = new Size(captionWidth, 0);
            graphics.Dispose();
        }

        /// <summary>
        /// Every assignment to MinimumSize re-derives the group width from its own and its
        /// children's minimum widths.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                base.MinimumSize = value;
                this.RecalcControlsWidth();
            }
        }

        /// <summary>
        /// Measures caption and helper text, wrapped to the control width, to place three stacked
        /// bands. The caption starts 5 px below the top. The helper text sits 10 px under the
        /// caption, or takes the caption's place when the caption is hidden. The controls area
        /// starts 10 px under the helper text.
        /// </summary>
        internal void ResizeBaseRectangles()
        {
            Font cf2 = new Font("Segoe UI", this.GetFontSizeFromDpi(9));
            Graphics gr = CreateGraphics();
            SizeF captionSize = gr.MeasureString(Caption, ControlFont, Width);
            SizeF txtSize = gr.MeasureString(HelperText, cf2, Width);
            gr.Dispose();
            cf2.Dispose();
            // A measured helper height of zero is replaced by 15, so the helper band keeps a fixed
            // minimum height.
            if (txtSize.Height == 0) txtSize.Height = 15;

            CaptionRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y + 5,
                                             Width, Convert.ToInt32(captionSize.Height));

            if (ShowCaption)
            { 
                HelperTextRectangle = new Rectangle(CaptionRectangle.X, CaptionRectangle.Bottom + 10,
                                                Width, Convert.ToInt32(txtSize.Height));
            }
            else
            {
                HelperTextRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y + 5,
                                                       Width, Convert.ToInt32(txtSize.Height));
            }
            // With the caption hidden and no helper text, the controls start 5 px from the top. In
            // every case the height is the display height minus caption height, helper height and
            // 25. For example, 600 − 20 − 15 − 25 = 540.
            if (!ShowCaption )
            {
                if (HelperText == null || HelperText == "")
                    ControlsRectangle = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y + 5, HelperTextRectangle.Width,
                                                DisplayRectangle.Height - CaptionRectangle.Height - HelperTextRectangle.Height - 25);
                else
                    ControlsRectangle = new Rectangle(HelperTextRectangle.X, HelperTextRectangle.Bottom + 10,
                                                HelperTextRectangle.Width,
                                                DisplayRectangle.Height - CaptionRectangle.Height - HelperTextRectangle.Height - 25);
            }
            else
                ControlsRectangle = new Rectangle(HelperTextRectangle.X, HelperTextRectangle.Bottom + 10,
                                                    HelperTextRectangle.Width,
                                                    DisplayRectangle.Height - CaptionRectangle.Height - HelperTextRectangle.Height - 25);
        }

        /// <summary>
        /// Painting first rebuilds the band rectangles and fills the control white. It draws the
        /// grey caption with a dashed underline 2 px below it, ending 7 px short of the right edge,
        /// then the black helper text. Next comes a right-edge separator, which fades in below the
        /// helper text, runs solid, and fades out over the last 50 px. Finally the children are
        /// repositioned from the fresh rectangles.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush solidBrush = new SolidBrush(Color.White);
            StringFormat textFormat = new StringFormat();
            textFormat.Alignment = StringAlignment.Near;
            textFormat.LineAlignment = StringAlignment.Near;

            Pen TempPen;
            Font cf2 = new Font("Segoe UI", this.GetFontSizeFromDpi(9));
            
            // Recalculate regions
            ResizeBaseRectangles();

            //Background
            e.Graphics.FillRectangle(solidBrush, DisplayRectangle);

            // Caption
            if(ShowCaption)
            {
                solidBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
                e.Graphics.DrawString(Caption, ControlFont, solidBrush, CaptionRectangle, textFormat);
                TempPen = new Pen(Color.FromArgb(215, 215, 215));
                // Dash pattern of 2 px drawn, 2 px gap.
                float[] f = new float[2] { 2f, 2f };
                TempPen.DashPattern = f;
                e.Graphics.DrawLine(TempPen, CaptionRectangle.Left, CaptionRectangle.Bottom + 2, 
                                                CaptionRectangle.Right - 7, CaptionRectangle.Bottom + 2);
            }
            // Helper Text
            if (HelperText != null && HelperText != "")
            {
                solidBrush = new SolidBrush(Color.Black);
                e.Graphics.DrawString(HelperText, cf2, solidBrush, HelperTextRectangle, textFormat);
            }


            // Side lines
            Rectangle TempRectangle = new Rectangle(DisplayRectangle.Left, HelperTextRectangle.Bottom, 
                                                    DisplayRectangle.Width, 55);
            // The gradient spans 55 px but only the top 50 px of the line is drawn, fading from
            // white to grey.
            TempPen = new Pen(new LinearGradientBrush(TempRectangle, Color.FromArgb(255, 255, 255), Color.FromArgb(215, 215, 215), LinearGradientMode.Vertical));
            e.Graphics.DrawLine(TempPen, TempRectangle.Right - 1, TempRectangle.Top, TempRectangle.Right - 1, TempRectangle.Top + 50);

            TempRectangle = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - 55, DisplayRectangle.Right, 55);
            LinearGradientBrush myBrush;
            myBrush = new LinearGradientBrush(TempRectangle, Color.FromArgb(215, 215, 215), Color.FromArgb(255, 255, 255), LinearGradientMode.Vertical);
            TempPen = new Pen(myBrush);
            e.Graphics.DrawLine(TempPen, TempRectangle.Right - 1, TempRectangle.Bottom - 50, TempRectangle.Right - 1, TempRectangle.Bottom);

            TempPen = new Pen(Color.FromArgb(215, 215, 215));
            // A solid grey segment joins the two fading segments, running from 50 px below the
            // helper text to 50 px above the bottom.
            e.Graphics.DrawLine(TempPen, TempRectangle.Right - 1, HelperTextRectangle.Bottom + 50, TempRectangle.Right - 1, this.DisplayRectangle.Height - 50);

            myBrush.Dispose();
            solidBrush.Dispose();
            TempPen.Dispose();
            textFormat.Dispose();
            cf2.Dispose();

            base.OnPaint(e);
            // Runs after base painting, so children are placed with the rectangles computed in
            // this paint.
            BstgRecalcControls();
        }

        /// <summary>
        /// Stacks visible children one under another from the top of the controls area, offset 1 px
        /// in x; hidden children take no space. With a top of 60 and visible heights of 35 and 120,
        /// the children land at 60 and 95.
        /// </summary>
        internal override void BstgRecalcControls()
        {
            ResizeBaseRectangles();

            int NextTopLocation;
            NextTopLocation = ControlsRectangle.Top;
            foreach (BstgControl ChildControl in LeftControls)
            {
                if (ChildControl.Visible)
                {
                    ChildControl.Location = new Point(ControlsRectangle.X + 1 , NextTopLocation);
                    NextTopLocation = NextTopLocation + (ChildControl.Size.Height);
                }
            }
        }

        /// <summary>
        /// A new category is 2 px narrower than the group and 35 px tall. It is added both to
        /// Controls, which hosts it, and to LeftControls, which drives layout and size checks; its
        /// position in LeftControls is its stacking order.
        /// </summary>
        public BstgControl AddBstgTaskFormGroupCategory(string newCaption)
        {
            int newCategWidth = this.Width - 2;
            BstgTaskFormGroupCategory bstgTaskFormGroupCategory = new BstgTaskFormGroupCategory(this.ParentBstgView, this);
            bstgTaskFormGroupCategory.Size = new Size(newCategWidth, 35);
            bstgTaskFormGroupCategory.Left = 0;
            bstgTaskFormGroupCategory.Caption = newCaption;
            this.Controls.Add(bstgTaskFormGroupCategory);
            this.LeftControls.Add(bstgTaskFormGroupCategory);
            BstgRecalcControls();
            return bstgTaskFormGroupCategory;
        }

        /// <summary>
        /// Unchecks every checked task in every category and hides its side panel; tasks that are
        /// not checked are left alone.
        /// </summary>
        internal void BstgUncheckAll()
        {
            foreach (BstgTaskFormGroupCategory bstgGroupCategory in this.LeftControls)
            {
                foreach (BstgTaskFormGroupTask childbstgControl in bstgGroupCategory.LeftControls)
                {
                    if (childbstgControl.Checked)
                    {
                        childbstgControl.Checked = false;
                        childbstgControl.ControlsList.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets each category's width to the larger of its own minimum and the group width minus 2,
        /// then lets the category resize its tasks. A 223 px group with a 200 px category minimum
        /// gives 221. Entries that are not categories are skipped.
        /// </summary>
        internal void ResizeHeightChildControls()
        {
            foreach (BstgControl groupCategory in this.LeftControls)
            {
                if (groupCategory is BstgTaskFormGroupCategory)
                {
                    int newCategWidth = Math.Max(groupCategory.MinimumSize.Width, this.Width - 2);
                    // The maximum is set before the width, so the new width is not clamped by an
                    // older, smaller maximum.
                    groupCategory.MaximumSize = new Size(newCategWidth, int.MaxValue);
                    groupCategory.Width = newCategWidth;
                    ((BstgTaskFormGroupCategory)groupCategory).ResizeHeightChildControls();
                }
            }
        }

        /// <summary>
        /// On a client size change, the task height is chosen again for the new space before the
        /// children are widened.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            this.SetCurrentTaskSizesToTaskSizes();
            this.ResizeHeightChildControls();
        }

        /// <summary>
        /// The group width is the largest of its own minimum and each child's minimum plus 2. For
        /// example, a 223 minimum and a child needing 250 give 252. The maximum is pinned to that
        /// width, the parent view's rectangles are recomputed, and the children are widened to
        /// match.
        /// </summary>
        internal void RecalcControlsWidth()
        {
            int newTaskFormGroupWidth = this.MinimumSize.Width;
            foreach (BstgControl childControl in this.LeftControls)
            {
                newTaskFormGroupWidth = Math.Max(newTaskFormGroupWidth, childControl.MinimumSize.Width + 2);
            }
            this.MaximumSize = new Size(newTaskFormGroupWidth, int.MaxValue);
            this.Width = newTaskFormGroupWidth;
            this.ParentBstgView.ResizeBaseRectangles();
            this.Invalidate();
            this.ResizeHeightChildControls();
        }

        /// <summary>
        /// Tries the largest allowed height first and steps down while IsOutOfSize reports an
        /// overflow, checking after each assignment. With Large and Small allowed but not Medium,
        /// an overflow at Large skips Medium and lands on Small. With no flags set,
        /// CurrentTaskSizes keeps its value.
        /// </summary>
        internal void SetCurrentTaskSizesToTaskSizes()
        {
            if ((AllowedTaskSizes & AllowedTaskSizesEnum.Large) ==  AllowedTaskSizesEnum.Large)
            {
                this.SuspendLayout();
                CurrentTaskSizes = TaskSizesHeight.Large;
                if (this.IsOutOfSize())
                {
                    if ((AllowedTaskSizes & AllowedTaskSizesEnum.Medium) == AllowedTaskSizesEnum.Medium)
                    {
                        CurrentTaskSizes = TaskSizesHeight.Medium;
                    }
                    if (this.IsOutOfSize())
                    {
                        if ((AllowedTaskSizes & AllowedTaskSizesEnum.Small) == AllowedTaskSizesEnum.Small)
                        {
                            CurrentTaskSizes = TaskSizesHeight.Small;
                        }
                    }
                }
                this.ResumeLayout();
            }
            else if ((AllowedTaskSizes & AllowedTaskSizesEnum.Medium) == AllowedTaskSizesEnum.Medium)
            {
                this.SuspendLayout();
                CurrentTaskSizes = TaskSizesHeight.Medium;
                if (this.IsOutOfSize())
                {
                    if ((AllowedTaskSizes & AllowedTaskSizesEnum.Small) == AllowedTaskSizesEnum.Small)
                    {
                        CurrentTaskSizes = TaskSizesHeight.Small;
                    }
                }
                this.ResumeLayout();
            }
            else
            {
                if ((AllowedTaskSizes & AllowedTaskSizesEnum.Small) == AllowedTaskSizesEnum.Small)
                {
                    CurrentTaskSizes = TaskSizesHeight.Small;
                }
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Only the last entry in LeftControls is checked. Its bottom, converted to screen
        /// coordinates, is compared with the bottom of the parent view's client area, and touching
        /// or passing it counts as out of size. An empty list, or a last entry that is not a
        /// category, gives false.
        /// </summary>
        internal bool IsOutOfSize()
        {
            if(this.LeftControls.Count != 0)
            {
                BstgTaskFormGroupCategory localBstgTaskFormGroupCategory = this.LeftControls[this.LeftControls.Count - 1] as BstgTaskFormGroupCategory;
                if ((localBstgTaskFormGroupCategory != null) && (this.PointToScreen(new Point(0, localBstgTaskFormGroupCategory.Bottom)).Y >= this.ParentBstgView.PointToScreen(new Point(0, this.ParentBstgView.ClientSize.Height)).Y))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Task row inside a category: a checkable, hover-highlighted item with icon, caption and
    /// helper text, which owns a side panel of controls.
    /// </summary>
    [ComVisibleAttribute(false)]
    [ToolboxItemAttribute(false)]
    public class BstgTaskFormGroupTask : BstgControl
    {
        /// <summary>
        /// The category, group and first column are resolved through the parent chain in the
        /// constructor; the group and column stay null when no category is given.
        /// </summary>
        internal BstgTaskFormGroupCategory ParentBstgGroupCategory;
        internal BstgTaskFormGroup ParentBstgTaskFormGroup;
        internal BstgFirstColumn ParentBstgFirstColumn;
        /// <summary>
        /// Side panel hosted in the first column, not in this task; it is created hidden.
        /// </summary>
        internal BstgTaskFormGroupTaskControls ControlsList;

        /// <summary>
        /// Tasks can be reordered among tasks and dropped only into a category.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(BstgTaskFormGroupTask));
            DragAndDropParents.Add(typeof(BstgTaskFormGroupCategory));
        }

        /// <summary>
        /// When a group is found, its first column must also be set, because the side panel is
        /// added to that column's controls. Without a group, the panel is created but never placed
        /// or hosted.
        /// </summary>
        public BstgTaskFormGroupTask(BstgView ParentView, BstgTaskFormGroupCategory ParentControl)
        {
            ParentBstgView = ParentView;
            ParentBstgGroupCategory = ParentControl;
            if (ParentControl != null)
            {
                ParentBstgTaskFormGroup = ParentControl.ParentBstgTaskFormGroup;
            }
            if (ParentBstgTaskFormGroup != null)
            {
                ParentBstgFirstColumn = ParentBstgTaskFormGroup.ParentBstgFirstColumn;
            }
            ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(9));
            CheckedStateAllowed = true;
            HelperTextAllowed = true;
            // CurrFormat is the format used to draw the helper text.
            this.CurrFormat.LineAlignment = StringAlignment.Near;

            ControlsList = new BstgTaskFormGroupTaskControls(ParentView, this);
            
            ControlsList.Visible = false;
            if (ParentBstgTaskFormGroup != null)
            {
                // The panel starts 25 px right of the group, level with its top, 5 px wide and as
                // tall as the group's display area.
                ControlsList.Location = new Point(ParentBstgTaskFormGroup.Right + 25, ParentBstgTaskFormGroup.Top);
                ControlsList.Width = 5;
                ControlsList.Height = ParentBstgTaskFormGroup.DisplayRectangle.Height;

                ParentBstgFirstColumn.Controls.Add(ControlsList);
            }

            IsMouseOverInvalidate = true;
            EnabledStateAllowed = true;
        }

        /// <summary>
        /// A visible side panel is hidden, disposed and released before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ControlsList != null && ControlsList.Visible)
            {
                ControlsList.Visible = false;
                ControlsList.Dispose();
                ControlsList = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Zero while the panel is hidden; otherwise the panel's left offset in the column plus its
        /// own minimum width. A panel at x=250 needing 300 gives 550.
        /// </summary>
        internal override int GetMinimumChildControlsWidth()
        {
            if (!ControlsList.Visible)
                return 0;
            return ControlsList.Left + ControlsList.GetMinimumChildControlsWidth();
        }

        /// <summary>
        /// Colour choice: not hovered and not checked paints plain white; checked, hovered, or both
        /// select a base, border and light colour. The highlight, borders and arrow are drawn only
        /// while the task is enabled.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush mySolidBrush = new SolidBrush(Color.White);
            StringFormat textFormat = new StringFormat();
            textFormat.Alignment = StringAlignment.Near;
            textFormat.LineAlignment = StringAlignment.Near;
            textFormat.FormatFlags = StringFormatFlags.NoWrap;
            Pen TempPen = null;
            LinearGradientBrush TempLinearGradientBrush = null;
            Point[] p;
            Color color1 = Color.White;
            Color color2 = Color.White;
            Color color3 = Color.White;
            bool paintRectangle = true;

            if (!IsMouseOver)
            {
                if (Checked)
                {
                    color1 = Color.FromArgb(255, 216, 108);
                    color2 = Color.FromArgb(194, 138, 48);
                    color3 = Color.FromArgb(255, 244, 128);
                }
                else
                {
                    paintRectangle = false;
                }
            }
            else
            {
                if (Checked)
                {
                    color1 = Color.FromArgb(255, 225, 105);
                    color2 = Color.FromArgb(194, 138, 48);
                    color3 = Color.FromArgb(255, 252, 218);
                }
                else
                {
                    color1 = Color.FromArgb(253, 227, 138);
                    color2 = Color.FromArgb(241, 202, 88);
                    color3 = Color.FromArgb(255, 252, 219);
                }
             }

            if (paintRectangle && EnabledState)
            {
                // background
                e.Graphics.FillRectangle(mySolidBrush, DisplayRectangle);
                // base rectangle
                mySolidBrush = new SolidBrush(color1);
                // The highlight fills an inset of 2 px with the base colour. A 10 px bottom band
                // blends from base to light, and a 3 px top band from light to base.
                Rectangle rBaseRectangle = new Rectangle(DisplayRectangle.X + 2, DisplayRectangle.Y + 2,
                                     DisplayRectangle.Width - 4, DisplayRectangle.Height - 4);
                e.Graphics.FillRectangle(mySolidBrush, rBaseRectangle);
                //  bottom rectangle
                TempLinearGradientBrush = new LinearGradientBrush(
                                     new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - 11, DisplayRectangle.Width, 11),
                                     color1, color3, LinearGradientMode.Vertical);
                Rectangle bottomRectangle = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Bottom - 10, 
                                                            DisplayRectangle.Width, 10);
                e.Graphics.FillRectangle(TempLinearGradientBrush, bottomRectangle);
                //  top rectangle
                TempLinearGradientBrush = new LinearGradientBrush(
                                    new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, 4),
                                    color3, color1, LinearGradientMode.Vertical);  
                Rectangle topRectangle = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, DisplayRectangle.Width, 3);
                e.Graphics.FillRectangle(TempLinearGradientBrush, topRectangle);

                // first border 
                TempPen = new Pen(color2, 1f);
                // Nine-point closed outline with 2 px cut corners, ending on its start point. The
                // second outline repeats it 1 px further in, in the light colour.
                p = new Point[9];
                p[0] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Y);
                p[1] = new Point(DisplayRectangle.Right - 3, DisplayRectangle.Y);
                p[2] = new Point(DisplayRectangle.Right - 1, DisplayRectangle.Y + 2);
                p[3] = new Point(DisplayRectangle.Right - 1, DisplayRectangle.Bottom - 3);
                p[4] = new Point(DisplayRectangle.Right - 3, DisplayRectangle.Bottom - 1);
                p[5] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Bottom - 1);
                p[6] = new Point(DisplayRectangle.X, DisplayRectangle.Bottom - 3);
                p[7] = new Point(DisplayRectangle.X, DisplayRectangle.Y + 2);
                p[8] = new Point(DisplayRectangle.X + 2, DisplayRectangle.Y);
                e.Graphics.DrawLines(TempPen, p);

                // second border 
                TempPen = new Pen(color3, 1f);
                p = new Point[9];
                p[0] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
                p[1] = new Point(DisplayRectangle.Right - 4, DisplayRectangle.Y + 1);
                p[2] = new Point(DisplayRectangle.Right - 2, DisplayRectangle.Y + 3);
                p[3] = new Point(DisplayRectangle.Right - 2, DisplayRectangle.Bottom - 4);
                p[4] = new Point(DisplayRectangle.Right - 4, DisplayRectangle.Bottom - 2);
                p[5] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Bottom - 2);
                p[6] = new Point(DisplayRectangle.X + 1, DisplayRectangle.Bottom - 4);
                p[7] = new Point(DisplayRectangle.X + 1, DisplayRectangle.Y + 3);
                p[8] = new Point(DisplayRectangle.X + 3, DisplayRectangle.Y + 1);
                e.Graphics.DrawLines(TempPen, p);

                // draw arrow
                if (Checked)
                {
                    //shadow
                    int c = DisplayRectangle.Height / 2;
                    // For checked tasks, a white triangle notch is cut into the right edge at the
                    // vertical centre, with its apex 5 px in. Its outline is then drawn 1 px
                    // further left.
                    p = new Point[3];
                    p[0] = new Point(DisplayRectangle.Right, c - 5);
                    p[1] = new Point(DisplayRectangle.Right - 5, c);
                    p[2] = new Point(DisplayRectangle.Right, c + 5);
                    mySolidBrush = new SolidBrush(Color.White);
                    e.Graphics.FillPolygon(mySolidBrush, p);
                    //arrow
                    p = new Point[3];
                    p[0] = new Point(DisplayRectangle.Right - 1, c - 5);
                    p[1] = new Point(DisplayRectangle.Right - 6, c);
                    p[2] = new Point(DisplayRectangle.Right - 1, c + 5);
                    TempPen = new Pen(Color.FromArgb(150, 134, 107), 1f);
                    e.Graphics.DrawLines(TempPen, p);
                }
            }
            else
            {
                //background
                e.Graphics.FillRectangle(mySolidBrush, DisplayRectangle);
            }
 
            // draw image and adjust text position
            int imgSize = 0;
            // The height picks the icon size and caption offset. A scaled height of 76 gives a 64
            // icon and an 88 offset; 44 or 60 give 32 and 56; 30 gives 16 and 40. Any other height
            // keeps the previous offset and draws the icon at size 0.
            if (this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(76)))
            {
                this.CaptionLeftInterspace = 88;
                imgSize = this.GetSizeFromDpiInt(64);
            }
            else if (this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(44)) || this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(60)))
            {
                this.CaptionLeftInterspace = 56;
                imgSize = this.GetSizeFromDpiInt(32);
            }
            else if (this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(30)))
            {
                this.CaptionLeftInterspace = 40;
                imgSize = this.GetSizeFromDpiInt(16);   
            }

            // draw text
            Rectangle dispRec = new Rectangle(DisplayRectangle.X + CaptionLeftInterspace, DisplayRectangle.Y + 5,
                                         DisplayRectangle.Width - CaptionLeftInterspace - 7, DisplayRectangle.Height - 10);
            // When helper text is present and the height differs from the unscaled Small value,
            // the caption is top-aligned to leave room below it; otherwise it is vertically
            // centred.
            if (HelperText != null && HelperText != "")
            {
                if (this.Size.Height != Convert.ToInt32(TaskSizesHeight.Small))
                    textFormat.LineAlignment = StringAlignment.Near;
                else
                    textFormat.LineAlignment = StringAlignment.Center;
            }
            else
                textFormat.LineAlignment = StringAlignment.Center;


            if (!EnabledState)
            {
                mySolidBrush = new SolidBrush(BstgService.NotEnabledColor);
            }
            else
            {
                mySolidBrush = new SolidBrush(Color.Black);
            }
            // The caption is clipped to the text rectangle first, since the format disables
            // wrapping.
            e.Graphics.DrawString(BstgService.GetClippedString(Caption, ControlFont, dispRec , e.Graphics), ControlFont, mySolidBrush, dispRec, textFormat);
            // Helper text is drawn 23 px from the top for every height except scaled 30. It is
            // grey when enabled and keeps the disabled colour otherwise.
            if (this.Size.Height != Convert.ToInt32(this.GetSizeFromDpi(30)))
            {
                Rectangle dispRec2 = new Rectangle(DisplayRectangle.X + CaptionLeftInterspace, DisplayRectangle.Y + 23,
                                    DisplayRectangle.Width - CaptionLeftInterspace - 7, DisplayRectangle.Height - 26);
                if (EnabledState)
                {
                    mySolidBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
                }
                e.Graphics.DrawString(HelperText, ControlFont, mySolidBrush, dispRec2, this.CurrFormat);
            }
            //draw image
            if (image != null)
            {
                // The icon sits 5 px from the left, vertically centred by integer division; a 76
                // px row with a 64 px icon puts it at y=6. Disabled tasks draw a grayscale copy.
                if(EnabledState)
                e.Graphics.DrawImage(image, new Rectangle(DisplayRectangle.X + 5, Convert.ToInt32((DisplayRectangle.Height - imgSize) / 2), imgSize, imgSize));
                else
                e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), new Rectangle(DisplayRectangle.X + 5, Convert.ToInt32((DisplayRectangle.Height - imgSize) / 2), imgSize, imgSize));
            }

            mySolidBrush.Dispose();
            textFormat.Dispose();
            if (TempPen != null)
            {
                TempPen.Dispose();
            }
            if (TempLinearGradientBrush != null)
            {
                TempLinearGradientBrush.Dispose();
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Keeps the task 4 px narrower than the group and moves the side panel to follow the
        /// group's right edge. The parent group must be set.
        /// </summary>
        public void ResizeHeightChildControls()
        {
            this.Width = ParentBstgTaskFormGroup.Width - 4;
            ControlsList.Location = new Point(ParentBstgTaskFormGroup.Right + 25, ParentBstgTaskFormGroup.Top);
        }

        /// <summary>
        /// Groups are added to the side panel, not to the task itself.
        /// </summary>
        public BstgControl AddBstgGroup(string newCaption)
        {
            return ControlsList.AddBstgGroup(newCaption);
        }
    }
}
