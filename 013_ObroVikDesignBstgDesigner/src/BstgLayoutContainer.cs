/*
 * Implements a container for the designer surface that paints only its background and arranges its
 * children either in a vertical stack, aligned left, centred or right, or in a horizontal row.
 * Children are added through the Add methods into both Controls and LeftControls, and
 * BstgRecalcControls positions them from ChildrenLayout and ChildrenAlign. When expanding
 * horizontally, its size comes from Expand and the parent's MinimumChildControlsWidth; otherwise
 * it comes from the right and bottom extent of its children as reported by BstgService. Every
 * MinimumSize assignment resets the enclosing column and asks its tab to resize its columns.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgLayoutContainer : BstgControl
    {
        /// <summary>
        /// Minimum and starting size are both 10 by 10 scaled, and children start in a vertical
        /// stack one pixel from the top.
        /// </summary>
        public BstgLayoutContainer(BstgView ParentView)
            : base()
        {
            this.ParentBstgView = ParentView;

            SetControlMinimumSize();
            this.Size = new Size(GetSizeFromDpiInt(10), GetSizeFromDpiInt(10));

            childrenLayout = ChildrenLayoutEnum.Vertical;
            TopControlsInterspace = 1;

            this.ExpandAllowed = true;
            this.Expand = ExpandEnum.Neither;

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(GetBackgroundColor()), this.DisplayRectangle);
            base.OnPaint(e);
        }


        /// <summary>
        /// Backing fields for the two layout properties; their setters compare before assigning, so
        /// an unchanged value triggers no relayout.
        /// </summary>
        private ChildrenLayoutEnum childrenLayout;
        private ChildrenAlignEnum childrenAlign;

        public ChildrenLayoutEnum ChildrenLayout
        {
            get
            {
                return childrenLayout;
            }

            // A real change reruns the whole sizing sequence: minimum size, actual size, child
            // positions, then minimum size again. That last assignment resets the enclosing column
            // once more after the children have moved.
            set
            {
                if (childrenLayout != value)
                {
                    childrenLayout = value;

                    this.SetControlMinimumSize();
                    this.SetControlSize();
                    this.BstgRecalcControls();
                    this.SetControlMinimumSize();
                }
            }
        }

        public ChildrenAlignEnum ChildrenAlign
        {
            get
            {
                return childrenAlign;
            }

            set
            {
                if (childrenAlign != value)
                {
                    childrenAlign = value;

                    this.SetControlMinimumSize();
                    this.SetControlSize();
                    this.BstgRecalcControls();
                    this.SetControlMinimumSize();
                }
            }
        }

        /// <summary>
        /// Any new minimum clears the first column's minimum and width, resets its child widths and
        /// makes its tab recompute the columns.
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
                BstgControl ctrl = BstgService.GetFirstIncludeColumn(this);
                if (ctrl != null)
                {
                    ctrl.MinimumSize = new Size(0, 0);
                    ctrl.Width = 0;
                    ctrl.BstgResetControlsWidth();
                    if (ctrl is BstgSecondColumn)
                    {
                        ((BstgSecondColumn)ctrl).ParentBstgTab.ResizeColums();
                    }
                    else if (ctrl is BstgFirstColumn)
                    {
                        ((BstgFirstColumn)ctrl).ParentBstgTab.ResizeColums();
                    }
                }

            }
        }

        #region Internal

        internal override void SetControlMinimumSize()
        {
            // The minimum is a fixed 10 by 10 scaled, whatever the children; their extent is
            // handled by SetControlSize instead.
            int layoutWidth = GetSizeFromDpiInt(10);
            int layoutHeight = GetSizeFromDpiInt(10);

            this.MinimumSize = new Size(layoutWidth, layoutHeight);
        }

        /// <summary>
        /// For a horizontal row the required width is whatever BstgService.GetLatestRightPosition
        /// reports for this container, replacing the minimum width rather than being compared with
        /// it. For a vertical stack it is the largest child requirement, at least the minimum
        /// width; unlike the group box, child X offsets are not added.
        /// </summary>
        internal override int GetMinimumChildControlsWidth()
        {
            int MinimumChildControlsWidth = this.MinimumSize.Width;
            if (this.ChildrenLayout == ChildrenLayoutEnum.Horizontal)
            {
                MinimumChildControlsWidth = BstgService.GetLatestRightPosition(this);
            }
            else
            {
                foreach (BstgControl ctrl in this.LeftControls)
                {
                    MinimumChildControlsWidth = System.Math.Max(MinimumChildControlsWidth, ctrl.GetMinimumChildControlsWidth());
                }
            }
            return MinimumChildControlsWidth;
        }

        internal override void SetControlSize()
        {
            if (this.Parent != null)
            {
                // The width offered to children is the parent's offer less this container's X
                // offset and 2 pixels, with no left indent to subtract as in the group box.
                // Example: 300 at X 1 leaves 297.
                this.MinimumChildControlsWidth = ((BstgControl)this.Parent).MinimumChildControlsWidth - this.Location.X - 2;
            }

            // These are the same three cases as the group box when expanding horizontally, except
            // that the height is also raised to at least 10 unscaled pixels.
            if (((this.Expand == ExpandEnum.Both) || (this.Expand == ExpandEnum.Horizontal)) && (this.Parent != null))
            {
                if ((this.Parent != null) && (this.Parent is BstgLayoutContainer) && (((BstgLayoutContainer)this.Parent).ChildrenLayout == ChildrenLayoutEnum.Horizontal))
                {
                    this.Size = this.MinimumSize;
                }
                else if ((this.Parent != null) && ((this.Parent is BstgGroupBox) || (this.Parent is BstgLayoutContainer)) && (((BstgControl)this.Parent).Expand != ExpandEnum.Both) && (((BstgControl)this.Parent).Expand != ExpandEnum.Horizontal))
                {
                    this.Size = new Size(Math.Max(this.MinimumSize.Width, this.Parent.Width - this.Location.X - 3), System.Math.Max(this.MinimumSize.Height, 10));
                }
                else
                {
                    this.Size = new Size(((BstgControl)this.Parent).MinimumChildControlsWidth - 2, System.Math.Max(this.MinimumSize.Height, 10));
                }
            }
            else
            {
                // Without expansion, an empty container keeps its minimum. A filled one takes the
                // right and bottom extents BstgService reports for its children, passing an empty
                // string array.
                if (this.LeftControls.Count == 0)
                {
                    this.Size = this.MinimumSize;
                }
                else
                {
                    this.Size = new Size(BstgService.GetLatestRightPosition(this), BstgService.GetLatestBottomPosition(this, new string[0]));
                }
            }

            this.BstgResetControlsWidth();
        }

        /// <summary>
        /// Shrinks this container and, recursively, every child in LeftControls to its minimum
        /// size.
        /// </summary>
        internal override void SetMinimumControlSize()
        {
            this.Size = this.MinimumSize;
            foreach (BstgControl ctrl in this.LeftControls)
            {
                ctrl.SetMinimumControlSize();
            }
        }

        /// <summary>
        /// The parent lays out again because this container's new size moves its siblings. Right
        /// and centre alignment place children relative to Width, so those two settings also relay
        /// out this container's own children; left alignment does not depend on the width.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            if (this.Parent != null)
            {
                ((BstgControl)this.Parent).BstgRecalcControls();
            }
            if ((Convert.ToInt32(this.ChildrenAlign) == 2) || (Convert.ToInt32(this.ChildrenAlign) == 1))
            {
                this.BstgRecalcControls();
            }
        }

        internal override void BstgRecalcControls()
        {

            // Children start one pixel from the left and TopControlsInterspace from the top;
            // invisible children are skipped and leave no gap.
            int currTop = TopControlsInterspace;
            int currleft = 1;

            foreach (BstgControl aBStgControl in this.LeftControls)
            {
                if (aBStgControl.Visible)
                {
                    if (this.ChildrenLayout == ChildrenLayoutEnum.Vertical)
                    {
                        // ChildrenAlign 2 places the child 3 pixels short of the right edge, and 1
                        // centres it by integer division; any other value keeps it at 1. Example:
                        // width 200 and child width 50 give x 147 for 2 and 75 for 1. Each child
                        // then sits one pixel below the previous one.
                        if (Convert.ToInt32(this.ChildrenAlign) == 2)
                        {
                            currleft = this.Width - aBStgControl.Width - 3;
                        }
                        else if (Convert.ToInt32(this.ChildrenAlign) == 1)
                        {
                            currleft = Convert.ToInt32((this.Width - aBStgControl.Width) / 2);
                        }
                        else
                        {
                            currleft = 1;
                        }
                        aBStgControl.Location = new Point(currleft, currTop);
                        currTop = currTop + aBStgControl.Size.Height + 1;
                    }
                    else if (this.ChildrenLayout == ChildrenLayoutEnum.Horizontal)
                    {
                        // In a row all children share the top offset, and each starts 9 pixels
                        // past the previous one's right edge: widths 40 and 60 give x positions 1
                        // and 50, with a third child at 119. ChildrenLayout values other than
                        // Vertical and Horizontal leave children where they are.
                        aBStgControl.Location = new Point(currleft, currTop);
                        currleft = currleft + aBStgControl.Size.Width + 9;
                    }


                }
            }
        }

        /// <summary>
        /// Each Add method creates the child with this container's ParentBstgView and gives it the
        /// caption where the method sets one. It adds the child to Controls for display and to
        /// LeftControls for layout, then repositions all children and returns it.
        /// </summary>
        public BstgControl AddBstgGroupButton(string newCaption)
        {
            BstgGroupButton aBstgGroupButton = new BstgGroupButton(this.ParentBstgView);
            aBstgGroupButton.Caption = newCaption;

            this.Controls.Add(aBstgGroupButton);
            this.LeftControls.Add(aBstgGroupButton);

            this.BstgRecalcControls();
            return aBstgGroupButton;
        }

        public BstgControl AddBstgCheckBox(string newCaption)
        {
            BstgCheckBox aBstgCheckBox = new BstgCheckBox(this.ParentBstgView);
            aBstgCheckBox.Caption = newCaption;

            this.Controls.Add(aBstgCheckBox);
            this.LeftControls.Add(aBstgCheckBox);

            this.BstgRecalcControls();
            return aBstgCheckBox;
        }

        public BstgControl AddBstgEditBox(string newCaption)
        {
            BstgEditBox aBstgEditBox = new BstgEditBox(this.ParentBstgView);
            aBstgEditBox.Caption = newCaption;

            this.Controls.Add(aBstgEditBox);
            this.LeftControls.Add(aBstgEditBox);

            this.BstgRecalcControls();
            return aBstgEditBox;
        }

        public BstgControl AddBstgComboBox(string newCaption)
        {
            BstgComboBox aBstgComboBox = new BstgComboBox(this.ParentBstgView);
            aBstgComboBox.Caption = newCaption;

            this.Controls.Add(aBstgComboBox);
            this.LeftControls.Add(aBstgComboBox);

            this.BstgRecalcControls();
            return aBstgComboBox;
        }

        public BstgControl AddBstgDropDown(string newCaption)
        {
            BstgDropDown aBstgDropDown = new BstgDropDown(this.ParentBstgView);
            aBstgDropDown.Caption = newCaption;

            this.Controls.Add(aBstgDropDown);
            this.LeftControls.Add(aBstgDropDown);

            this.BstgRecalcControls();
            return aBstgDropDown;
        }

        public BstgControl AddBstgRadioGroup(string newCaption)
        {
            BstgRadioGroup aBstgRadioGroup = new BstgRadioGroup(this.ParentBstgView);
            aBstgRadioGroup.Caption = newCaption;

            this.Controls.Add(aBstgRadioGroup);
            this.LeftControls.Add(aBstgRadioGroup);
            this.BstgRecalcControls();

            return aBstgRadioGroup;
        }
        public BstgControl AddBstgHyperlink(string newCaption)
        {
            BstgHyperlink aBstgHyperlink = new BstgHyperlink(this.ParentBstgView);
            aBstgHyperlink.Caption = newCaption;

            this.Controls.Add(aBstgHyperlink);
            this.LeftControls.Add(aBstgHyperlink);

            this.BstgRecalcControls();

            return aBstgHyperlink;
        }


        public BstgControl AddBstgLabelControl(string newCaption)
        {
            BstgLabelControl aBstgLabelControl = new BstgLabelControl(this.ParentBstgView);
            aBstgLabelControl.Caption = newCaption;

            this.Controls.Add(aBstgLabelControl);
            this.LeftControls.Add(aBstgLabelControl);

            this.BstgRecalcControls();

            return aBstgLabelControl;
        }

        public BstgControl AddBstgImageControl(string newCaption)
        {
            BstgImageControl aBstgImageControl = new BstgImageControl(this.ParentBstgView);

            this.Controls.Add(aBstgImageControl);
            this.LeftControls.Add(aBstgImageControl);

            this.BstgRecalcControls();

            return aBstgImageControl;
        }

        public BstgControl AddBstgGroupBox(string newCaption)
        {
            BstgGroupBox aBstgGroupBox = new BstgGroupBox(this.ParentBstgView);
            aBstgGroupBox.Caption = newCaption;

            this.Controls.Add(aBstgGroupBox);
            this.LeftControls.Add(aBstgGroupBox);

            this.BstgRecalcControls();
            return aBstgGroupBox;
        }

        public BstgControl AddBstgLayoutContainer(string newCaption)
        {
            BstgLayoutContainer aBstgLayoutContainer = new BstgLayoutContainer(this.ParentBstgView);

            this.Controls.Add(aBstgLayoutContainer);
            this.LeftControls.Add(aBstgLayoutContainer);

            this.BstgRecalcControls();
            return aBstgLayoutContainer;
        }

        #endregion

    }
}
