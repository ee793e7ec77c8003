/*
 * Right column of a tab. It paints a white background and stacks its visible group and task-group
 * children top to bottom, with a 25 px left inset and an 18 px top inset. Unlike the first column
 * it has no title and accepts any number of groups. Each add both re-lays out and re-sizes the
 * widths. Height resizing and minimum-size calculation are empty overrides here.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ObroVik.Design.BstgDesigner
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [ToolboxItem(false)]
    public class BstgSecondColumn : BstgControl
    {
        #region Members

        internal BstgTab ParentBstgTab;

        #endregion

        #region Not used methods - overridden

        protected override void FillDragAndDropDefaultsLists()
        {
            // do nothing for second column
        }

        #endregion
        #region "Constructor"
        internal BstgSecondColumn(BstgView ParentView, BstgTab ParentTab)
        {
            LeftControlsInterspace = 25;
            // There is no title in this column, so children start a fixed 18 px below the top.
            TopControlsInterspace = 18;
            this.IsDragAndDropAllowed = false;
            this.ParentBstgView = ParentView;
            this.ParentBstgTab = ParentTab;
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            // The whole client area is filled before the base paint draws the children.
            e.Graphics.FillRectangle(new SolidBrush(Color.White), this.ClientRectangle);

            base.OnPaint(e);
        }
        #region "Events"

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
        #region "Methods"
        internal void ResizeHeightChildControls()
        {
        }

        /// <summary>
        /// Overridden as a no-op, so the base minimum-size logic never runs for this column.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            return;
        }

        /// <summary>
        /// Hidden children are counted too, unlike in the first column.
        /// </summary>
        internal override int GetMinimumChildControlsWidth()
        {
            int childControlsMinimumWidth = 0;

            foreach (BstgControl childControl in LeftControls)
            {
                childControlsMinimumWidth = Math.Max(childControlsMinimumWidth, childControl.GetMinimumChildControlsWidth());
            }

            return childControlsMinimumWidth;
        }

        /// <summary>
        /// Uses the same width floor as the first column, for example 250-25-3 = 222. It skips the
        /// view when UpdateControlsSizes is off and has no layout suspension or task-control pass.
        /// </summary>
        internal override void BstgResetControlsWidth()
        {
            if (!this.ParentBstgView.UpdateControlsSizes)
            {
                return;
            }

            MinimumChildControlsWidth = GetMinimumChildControlsWidth();

            int actualChildControlsWidth = this.MinimumSize.Width - LeftControlsInterspace - 3;

            if (MinimumChildControlsWidth < actualChildControlsWidth)
            {
                MinimumChildControlsWidth = actualChildControlsWidth;
            }

            foreach (BstgControl childControl in LeftControls)
            {
                childControl.SetControlSize();

                // A group is sized, re-laid out, then sized again, so the second sizing sees its
                // new child positions.
                if (childControl is BstgGroup)
                {
                    childControl.BstgRecalcControls();
                    childControl.SetControlSize();
                }
            }
        }

        internal override void BstgRecalcControls()
        {
            this.SuspendLayout();

            // Each visible child is placed at the running top, which then grows by that child's
            // height. Hidden children leave no gap.
            int currentTop = this.DisplayRectangle.Y + TopControlsInterspace;

            foreach (BstgControl childControl in LeftControls)
            {
                if (childControl.Visible)
                {
                    childControl.Location = new Point(this.DisplayRectangle.X + LeftControlsInterspace,
                             currentTop);

                    currentTop = currentTop + childControl.Size.Height;
                }
            }

            this.ResumeLayout();
        }
        #endregion
        #region "Mtehods"
        /// <summary>
        /// Appends without restriction. The group is positioned by BstgRecalcControls first, then
        /// BstgResetControlsWidth matches its width to the column.
        /// </summary>
        public BstgControl AddBstgGroup(string newCaption)
        {
            BstgGroup group = new BstgGroup(ParentBstgView);
            group.Caption = newCaption;
            this.LeftControls.Add(group);
            this.Controls.Add(group);
            this.BstgRecalcControls();
            this.BstgResetControlsWidth();
            return group;
        }

        /// <summary>
        /// Same sequence as AddBstgGroup, for a task group.
        /// </summary>
        public BstgControl AddBstgTaskGroup(string newCaption)
        {
            BstgTaskGroup taskGroup = new BstgTaskGroup(ParentBstgView);
            taskGroup.Caption = newCaption;
            this.LeftControls.Add(taskGroup);
            this.Controls.Add(taskGroup);
            this.BstgRecalcControls();
            this.BstgResetControlsWidth();
            return taskGroup;
        }
        #endregion

    }
}
