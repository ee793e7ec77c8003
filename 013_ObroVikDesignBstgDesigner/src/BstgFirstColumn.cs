/*
 * Lays out and paints the left column of a tab. The visible controls in LeftControls are stacked
 * top to bottom below the tab title. Painting draws a white background, the title, and a vertical
 * separator on the right edge that fades in and out, then re-lays out the children. The add
 * methods keep the column either a lone BstgTaskFormGroup or a list of BstgGroup and BstgTaskGroup
 * controls. Resizing the height takes into account the second column's minimum height and the size
 * of the view.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner{
    [System.Runtime.InteropServices.ComVisible(false)]
    [ToolboxItem(false)]
    public class BstgFirstColumn : BstgControl
    {
        #region Members

        /// <summary>
        /// Owning tab. It supplies the title text and the second column, whose child count and
        /// minimum height affect painting and height.
        /// </summary>
        internal BstgTab ParentBstgTab;

        #endregion

        #region "Constructor"
        internal BstgFirstColumn(BstgView ParentView, BstgTab ParentTab)
        {
            this.ParentBstgView = ParentView;
            this.ParentBstgTab = ParentTab;
            // This 25 px inset is shared by child placement, the title rectangle and the width
            // floor in BstgResetControlsWidth.
            this.LeftControlsInterspace = 25;
            this.IsDragAndDropAllowed = false;

            this.ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(16));

            // The title is drawn top-left on one line. Overlong text is shortened with
            // GetClippedString, not wrapped.
            this.CurrFormat.Alignment = StringAlignment.Near;
            this.CurrFormat.LineAlignment = StringAlignment.Near;
            this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
        }
        #endregion

        #region "Methods"

        protected override void FillDragAndDropDefaultsLists()
        {
            // do nothing for first column
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            LinearGradientBrush br1 = null;
            LinearGradientBrush br2 = null;

            e.Graphics.FillRectangle(new SolidBrush(Color.White), this.DisplayRectangle);

            int col2_count = ParentBstgTab.SecondColumn.ControlsCount;

            // The separator is drawn only when both columns have children or both are empty. It is
            // left out when only one column has content.
            if ((ParentBstgTab != null && col2_count != 0 && this.ControlsCount != 0) ||
                 (col2_count == 0 && this.ControlsCount == 0))
            {
                // The top segment uses a white-to-grey gradient, so the line fades in over the
                // first 50 px.
                br1 = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top,
                    this.DisplayRectangle.Right, this.DisplayRectangle.Top + 55), Color.FromArgb(255, 255, 255),
                    Color.FromArgb(215, 215, 215), LinearGradientMode.Vertical);
                e.Graphics.DrawLine(new Pen(br1),
                    this.DisplayRectangle.Right - 1, this.DisplayRectangle.Top,
                    this.DisplayRectangle.Right - 1, this.DisplayRectangle.Top + 50);

                // The middle segment is solid grey, from Top+50 down to Bottom-50.
                e.Graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(215, 215, 215))),
                    this.DisplayRectangle.Right - 1, this.DisplayRectangle.Top + 50,
                    this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 50);

                // The bottom gradient runs grey to white, so the line fades out between Bottom-50
                // and Bottom-5.
                br2 = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - 55,
                    this.DisplayRectangle.Right, 55), Color.FromArgb(215, 215, 215), Color.FromArgb(255, 255, 255), LinearGradientMode.Vertical);
                e.Graphics.DrawLine(new Pen(br2),
                    this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 50,
                    this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 5);
            }

            // Only drawn when the title is non-null and has a non-whitespace character before any
            // trailing spaces.
            if (ParentBstgTab.Title != null && ParentBstgTab.Title.TrimEnd() != "")
            {
                // The box starts 10 px down and is 30 px tall. It is narrowed by
                // CaptionLeftInterspace plus 7 px.
                Rectangle rect = new Rectangle(this.DisplayRectangle.X + LeftControlsInterspace, this.DisplayRectangle.Y + 10,
                    this.DisplayRectangle.Width - CaptionLeftInterspace - 7, 30);

                Brush br3 = new SolidBrush(Color.Black);
                
                e.Graphics.DrawString(BstgService.GetClippedString(ParentBstgTab.Title, ControlFont, rect, e.Graphics), ControlFont, br3, rect, CurrFormat);
                if (br3 != null)
                {
                    br3.Dispose();
                }
            }

            if (br1 != null)
            {
                br1.Dispose();
            }
            if (br2 != null)
            {
                br2.Dispose();
            }
            // Re-laying out on every paint keeps child positions in step with the current title
            // height.
            BstgRecalcControls();
            base.OnPaint(e);
        }


        /// <summary>
        /// First, each task form group's minimum height is raised to 1 px past its lowest child,
        /// and h takes the value of the last such group. If that changes the column's minimum, the
        /// height becomes the largest of four values: that minimum, the second column's minimum,
        /// the view's client height minus 3, and the lowest bottom among the view's tab and
        /// fast-command-button controls.
        /// </summary>
        internal void ResizeHeightChildControls()
        {
            int h = MinimumSize.Height;

            foreach (BstgControl c in LeftControls)
            {
                if (c is BstgTaskFormGroup)
                {
                    c.MinimumSize = new Size(c.MinimumSize.Width, BstgService.GetLatestBottomPosition(c) + 1);
                    h = c.MinimumSize.Height;
                }
            }

            if (h != MinimumSize.Height)
            {
                MinimumSize = new Size(MinimumSize.Width, h);
                Height = Math.Max(Math.Max(Math.Max(MinimumSize.Height, ParentBstgTab.SecondColumn.MinimumSize.Height), ParentBstgView.ClientSize.Height - 3),
                                        BstgService.GetLatestBottomPosition(ParentBstgView, "BstgTab", "BstgFastCommandButton"));

            }

            // The task form groups are then stretched to 3 px above the column bottom and told to
            // resize their own children. For example, height 600 and Top 40 give 557, unless their
            // minimum is larger.
            foreach (BstgControl c in LeftControls)
            {
                if (c is BstgTaskFormGroup)
                {
                    c.Height = Math.Max(c.MinimumSize.Height, this.Height - c.Top - 3);
                    ((c as BstgTaskFormGroup)).ResizeHeightChildControls();
                }
            }
         }


        /// <summary>
        /// Returns the largest minimum width among visible children, or 0 when none are visible.
        /// </summary>
        internal override int GetMinimumChildControlsWidth()
        {
            int childControlsMinimumWidth = 0;

            foreach (BstgControl childControl in LeftControls)
            {
                if (childControl.Visible)
                {
                    childControlsMinimumWidth = Math.Max(childControlsMinimumWidth, childControl.GetMinimumChildControlsWidth());
                }
            }

            return childControlsMinimumWidth;
        }

        /// <summary>
        /// Does nothing while the view's UpdateControlsSizes is off.
        /// </summary>
        internal override void BstgResetControlsWidth()
        {
            if (!this.ParentBstgView.UpdateControlsSizes)
            {
                return;
            }

            this.SuspendLayout();

            MinimumChildControlsWidth = GetMinimumChildControlsWidth();

            // This floor keeps children at least as wide as the column allows. For example, a
            // minimum width of 250 gives 250-25-3 = 222.
            int actualChildControlsWidth = this.MinimumSize.Width - LeftControlsInterspace - 3;

            if (MinimumChildControlsWidth < actualChildControlsWidth)
            {
                MinimumChildControlsWidth = actualChildControlsWidth;
            }

            foreach (BstgControl childControl in LeftControls)
            {
                childControl.SetControlSize();

                // A group is sized, re-laid out, then sized again, so the second SetControlSize
                // sees its recalculated children.
                if (childControl is BstgGroup)
                {
                    childControl.BstgRecalcControls();
                    childControl.SetControlSize();
                }
            }

            // Task controls are found through Controls rather than LeftControls.
            foreach (Control control in this.Controls)
            {
                if (control is BstgTaskFormGroupTaskControls)
                {
                    (control as BstgTaskFormGroupTaskControls).SetControlSize();
                }
            }

            this.ResumeLayout();
        }

        /// <summary>
        /// The measured title height is reduced by 5 px; the result is 0 with no title. A temporary
        /// Graphics is created and disposed on each call.
        /// </summary>
        internal int GetTitleHeight()
        {
            if (ParentBstgTab.Title != null && ParentBstgTab.Title.TrimEnd() != "")
            {
                Graphics g1 = CreateGraphics();
                SizeF captionSizeF1 = g1.MeasureString(ParentBstgTab.Title, ControlFont);
                g1.Dispose();
                return Convert.ToInt32(captionSizeF1.Height) - 5;
            }

            return 0;
        }
        internal override void BstgRecalcControls()
        {
            this.SuspendLayout();

            // The first child sits 18 px below the top plus the title height. For example, a title
            // measuring 25 gives 20, so the first child is at Y+38 and the next at 38 plus its
            // height. Hidden children take no space.
            int currentTop = this.DisplayRectangle.Y + 18 + GetTitleHeight();

            foreach (BstgControl childControl in LeftControls)
            {
                if (childControl.Visible)
                {
                    childControl.Location = new Point(this.DisplayRectangle.X + LeftControlsInterspace,
                             currentTop);

                    currentTop = currentTop + childControl.Height;
                }
            }

            this.ResumeLayout();
        }
        #endregion
        #region Events

        /// <summary>
        /// The separator and title depend on size, so any client resize forces a repaint.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            this.Invalidate();
            base.OnClientSizeChanged(e);
        }
        /// <summary>
        /// An open menu is reopened so it follows the column when it moves.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            if (ParentBstgView.LatestOpenedMenu != null)
            {
                ParentBstgView.LatestOpenedMenu.ReOpenMenu();
            }
            base.OnLocationChanged(e);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Only allowed in an empty column, otherwise returns null. The group gets a fixed width of
        /// 223 and fills the height below the title minus 20. It is added both to Controls for
        /// display and to LeftControls for layout.
        /// </summary>
        public BstgControl AddBstgTaskFormGroup(string newCaption)
        {
            if  (this.LeftControls.Count != 0)
            {
                return null;
            }
            

            BstgTaskFormGroup taskFormGroup = new BstgTaskFormGroup(ParentBstgView, this);
            taskFormGroup.Size = new Size(223, this.Height - GetTitleHeight() - 20);
            taskFormGroup.Location = new Point(27, 18 + GetTitleHeight());
            taskFormGroup.Caption = newCaption;
            this.Controls.Add(taskFormGroup);
            LeftControls.Add(taskFormGroup);

            return taskFormGroup;
        }

        /// <summary>
        /// Refused only when the sole child is a task form group, so ordinary groups can still be
        /// stacked.
        /// </summary>
        public BstgControl AddBstgGroup(string newCaption)
        {
            if ((LeftControls.Count == 1) && LeftControls[0] is BstgTaskFormGroup)
            {
                return null;
            }

            BstgGroup group = new BstgGroup(ParentBstgView);
            group.Caption = newCaption;
            this.LeftControls.Add(group);
            this.Controls.Add(group);
            this.BstgRecalcControls();
            return group;
        }

        /// <summary>
        /// Same restriction as AddBstgGroup; the new task group is appended and the column re-laid
        /// out.
        /// </summary>
        public BstgControl AddBstgTaskGroup(string newCaption)
        {
            if ((LeftControls.Count == 1) && LeftControls[0] is BstgTaskFormGroup)
            {
                return null;
            }

            BstgTaskGroup taskGroup = new BstgTaskGroup(ParentBstgView);
            taskGroup.Caption = newCaption;
            this.LeftControls.Add(taskGroup);
            this.Controls.Add(taskGroup);
            this.BstgRecalcControls();
            return taskGroup;
        }

        #endregion
    }
}
