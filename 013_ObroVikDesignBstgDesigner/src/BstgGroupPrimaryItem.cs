/*
 * Hosts at most one primary item, either a regular button or a primary menu, inside a group.
 * Either add method creates the item at (1, 1) as a child control and sizes it. It then asks the
 * enclosing tab to recompute its primary items' minimum sizes. The view's ResetActivated flag
 * stops that recompute from starting while another one is already running on the same view.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgGroupPrimaryItem : BstgControl
    {
        internal BstgGroup ParentBstgGroup;

        protected override void FillDragAndDropDefaultsLists()
        {
        }

        /// <summary>
        /// Drag and drop is turned off and FillDragAndDropDefaultsLists adds no types, so this item
        /// offers no shuffle partners or drop parents; hovering the mouse repaints it.
        /// </summary>
        internal BstgGroupPrimaryItem(BstgView ParentView, BstgGroup ParentGroup)
            : base()
        {
            this.IsDragAndDropAllowed = false;
            this.ParentBstgView = ParentView;
            this.ParentBstgGroup = ParentGroup;
            this.IsMouseOverInvalidate = true;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush SB = new SolidBrush(GetBackgroundColor());
            e.Graphics.FillRectangle(SB, this.DisplayRectangle);
            if (SB != null)
                SB.Dispose();
            base.OnPaint(e);
        }

        /// <summary>
        /// Only an item with no LeftControls is resized, to a 2 by 30 placeholder, and the parent
        /// then recomputes its minimum size around it; with children present the size is left as it
        /// is.
        /// </summary>
        internal override void SetControlSize()
        {
            if (LeftControls.Count == 0)
            {
                this.Size = new Size(2, 30);
                if (this.Parent != null)
                {
                    (this.Parent as BstgControl).SetControlMinimumSize();
                }
            }
        }

        public BstgControl AddBstgRegularButton(string newCaption)
        {
            // A second add returns null instead of replacing the item already hosted.
            if (PrimaryItem != null)
            {
                return null;
            }
            PrimaryItem = new BstgRegularButton(this.ParentBstgView);
            PrimaryItem.Caption = newCaption;
            PrimaryItem.Location = new Point(1, 1);
            this.Controls.Add(PrimaryItem);
            PrimaryItem.SetControlMinimumSize();

            BstgTab ParentTab = this.GetParentTab();

            // The recompute is skipped when ResetActivated is already true. Otherwise the flag
            // stays raised for exactly the duration of ReSetPrimaryItemsMinimumSize.
            if ((ParentTab != null) && (ParentBstgView.ResetActivated == false))
            {
                ParentBstgView.ResetActivated = true;
                ParentTab.ReSetPrimaryItemsMinimumSize();
                ParentBstgView.ResetActivated = false;
            }

            return PrimaryItem;
        }

        public BstgControl AddBstgPrimaryMenu(string newCaption)
        {
            if (PrimaryItem != null)
            {
                return null;
            }
            PrimaryItem = new BstgPrimaryMenu(this.ParentBstgView);
            PrimaryItem.Caption = newCaption;
            PrimaryItem.Location = new Point(1, 1);
            this.Controls.Add(PrimaryItem);
            PrimaryItem.SetControlMinimumSize();

            BstgTab ParentTab = this.GetParentTab();

            if ((ParentTab != null) && (ParentBstgView.ResetActivated == false))
            {
                ParentBstgView.ResetActivated = true;
                ParentTab.ReSetPrimaryItemsMinimumSize();
                ParentBstgView.ResetActivated = false;
            }

            return PrimaryItem;
        }
        /// <summary>
        /// The single hosted item; it is null until one of the add methods succeeds, and while it
        /// is set both add methods return null.
        /// </summary>
        internal BstgControl PrimaryItem;
    }
}
