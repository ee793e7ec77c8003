using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// The page of a task-form task: the groups shown right of the task-form group while the task
    /// is checked. It lives in the first column, not in the task, and is stacked like a column.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [ToolboxItem(false)]
    public class BstgTaskFormGroupTaskControls : BstgControl
    {
        internal BstgTaskFormGroupTask ParentBstgTaskFormGroupTask;

        internal BstgTaskFormGroupTaskControls(BstgView ParentView, BstgTaskFormGroupTask ParentTask)
        {
            this.ParentBstgView = ParentView;
            this.ParentBstgTaskFormGroupTask = ParentTask;
            this.IsDragAndDropAllowed = false;
            this.TopControlsInterspace = 0;
        }

        protected override void FillDragAndDropDefaultsLists()
        {
            // the page itself is never dragged
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(Color.White), this.DisplayRectangle);
            BstgRecalcControls();
            base.OnPaint(e);
        }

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
        /// The page takes the width of its widest group (at least 223 pixels) and reaches down to
        /// its lowest group; the groups are then sized to the page width.
        /// </summary>
        internal override void SetControlSize()
        {
            MinimumChildControlsWidth = Math.Max(GetSizeFromDpiInt(223), GetMinimumChildControlsWidth());

            foreach (BstgControl childControl in LeftControls)
            {
                childControl.SetControlSize();
                if (childControl is BstgGroup)
                {
                    childControl.BstgRecalcControls();
                    childControl.SetControlSize();
                }
            }
            BstgRecalcControls();

            int height = TopControlsInterspace;
            foreach (BstgControl childControl in LeftControls)
            {
                if (childControl.Visible)
                {
                    height = Math.Max(height, childControl.Bottom);
                }
            }
            Size = new Size(MinimumChildControlsWidth + 3, height + 3);
        }

        internal override void BstgRecalcControls()
        {
            this.SuspendLayout();

            // Visible groups are stacked with no gap between them; hidden ones take no space.
            int currentTop = this.DisplayRectangle.Y + TopControlsInterspace;

            foreach (BstgControl childControl in LeftControls)
            {
                if (childControl.Visible)
                {
                    childControl.Location = new Point(this.DisplayRectangle.X, currentTop);
                    currentTop = currentTop + childControl.Height;
                }
            }

            this.ResumeLayout();
        }

        public BstgControl AddBstgGroup(string newCaption)
        {
            BstgGroup group = new BstgGroup(ParentBstgView);
            group.Caption = newCaption;
            this.LeftControls.Add(group);
            this.Controls.Add(group);
            this.SetControlSize();
            return group;
        }
    }
}
