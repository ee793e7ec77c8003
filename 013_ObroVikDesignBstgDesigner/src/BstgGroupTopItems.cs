/*
 * Holds the controls of a group's upper item area, stacks them top to bottom in insertion order
 * and sizes the area to the group's remaining width. Each Add method creates one control for the
 * parent view and registers it in both Controls and LeftControls. It then relays this area at
 * once. The group itself is not relaid by these methods, so its size and the bottom area's
 * position change only when the group's own layout runs again.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// The upper item area of a backstage group, beside its primary item. Like the bottom items it
    /// stacks its children top to bottom; drag and drop is switched off, so
    /// children come only from the Add methods.
    /// </summary>
    public class BstgGroupTopItems : BstgControl
    {
        /// <summary>
        /// The group that created this area, set by the constructor.
        /// </summary>
        internal BstgGroup ParentBstgGroup = null;

        internal BstgGroupTopItems(BstgView ParentView, BstgGroup ParentGroup)
        {
            IsDragAndDropAllowed = false;
            ParentBstgView = ParentView;
            ParentBstgGroup = ParentGroup;
            // The first visible child is placed at this y value, 1.
            TopControlsInterspace = 1;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            SolidBrush EmptyBrush = new SolidBrush(GetBackgroundColor());
            e.Graphics.FillRectangle(EmptyBrush, DisplayRectangle);

            base.OnPaint(e);
        }

        protected override void FillDragAndDropDefaultsLists()
        {
        }

        internal override void SetControlSize()
        {
            if (Parent != null)
            {
                // The width is the parent's budget less this area's x and a 2 px margin, the same
                // rule BstgGroup.BstgResetControlsWidth uses. Example: budget 300 at x 60 gives
                // 238. Without a parent, the last budget is kept.
                MinimumChildControlsWidth = ((BstgControl)Parent).MinimumChildControlsWidth - Location.X - 2;
            }
            // The height comes from BstgService.GetLatestBottomPosition for this area.
            Size = new Size(MinimumChildControlsWidth, BstgService.GetLatestBottomPosition(this));
        }

        internal override void BstgRecalcControls()
        {
            // Visible children are stacked in LeftControls order, 1 px in from the left, each 3 px
            // below the previous one; hidden ones take no space. Example: heights 20 and 30 put
            // them at y 1 and y 24.
            int TopBorder = TopControlsInterspace;

            foreach (BstgControl LeftControl in LeftControls)
            {
                if (LeftControl.Visible)
                {
                    LeftControl.Location = new Point(DisplayRectangle.X + 1, TopBorder);
                    TopBorder += LeftControl.Size.Height + 3;
                }
            }
        }

        /// <summary>
        /// Every Add method follows this pattern. The new control goes last in LeftControls, so the
        /// relayout puts it at the bottom of the stack. It is returned typed as BstgControl.
        /// </summary>
        public BstgControl AddBstgGroupButton(string newCaption)
        {
            BstgGroupButton newControl = new BstgGroupButton(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgCheckBox(string newCaption)
        {
            BstgCheckBox newControl = new BstgCheckBox(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgEditBox(string newCaption)
        {
            BstgEditBox newControl = new BstgEditBox(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgComboBox(string newCaption)
        {
            BstgComboBox newControl = new BstgComboBox(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgDropDown(string newCaption)
        {
            BstgDropDown newControl = new BstgDropDown(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgRadioGroup(string newCaption)
        {
            BstgRadioGroup newControl = new BstgRadioGroup(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgHyperlink(string newCaption)
        {
            BstgHyperlink newControl = new BstgHyperlink(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgLabelControl(string newCaption)
        {
            BstgLabelControl newControl = new BstgLabelControl(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        /// <summary>
        /// newCaption is not used here: the image control gets no caption from this call.
        /// AddBstgLayoutContainer does the same.
        /// </summary>
        public BstgControl AddBstgImageControl(string newCaption)
        {
            BstgImageControl newControl = new BstgImageControl(ParentBstgView);
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgGroupBox(string newCaption)
        {
            BstgGroupBox newControl = new BstgGroupBox(ParentBstgView);
            newControl.Caption = newCaption;
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }

        public BstgControl AddBstgLayoutContainer(string newCaption)
        {
            BstgLayoutContainer newControl = new BstgLayoutContainer(ParentBstgView);
            this.Controls.Add(newControl);
            LeftControls.Add(newControl);
            BstgRecalcControls();
            return newControl;
        }
    }
}
