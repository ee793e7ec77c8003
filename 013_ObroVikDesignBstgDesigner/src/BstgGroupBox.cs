/*
 * Implements a captioned group box for the designer surface that stacks its child controls
 * vertically under a caption band. Children are created through the Add methods, which put each
 * one both in the WinForms Controls collection and in LeftControls, the list that layout walks,
 * and then call BstgRecalcControls to reposition them. Sizing runs in two steps:
 * SetControlMinimumSize measures the caption, and SetControlSize derives the actual width from
 * Expand and from the parent's MinimumChildControlsWidth. Every assignment to MinimumSize also
 * resets the enclosing column and asks its tab to resize its columns.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgGroupBox : BstgControl
    {
        /// <summary>
        /// Children sit LeftControlsInterspace, a fixed 19 pixels, in from the left, while the top
        /// offset is passed through GetSizeFromDpiInt so the caption band scales with DPI.
        /// </summary>
        public BstgGroupBox(BstgView ParentView)
            : base()
        {
            this.ParentBstgView = ParentView;

            LeftControlsInterspace = 19;
            TopControlsInterspace = GetSizeFromDpiInt(18); 

            ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(9));

            CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.None;
            CurrFormat.FormatFlags = StringFormatFlags.NoWrap;

            this.ExpandAllowed = true;
            this.Expand = ExpandEnum.Neither;
        }


        /// <summary>
        /// A new minimum size changes how wide the enclosing column must be. So the first column
        /// found by GetFirstIncludeColumn gets its own minimum and width cleared to zero and its
        /// child widths reset, and then the owning tab recomputes its columns; a BstgSecondColumn
        /// and a BstgFirstColumn both reach the same ResizeColums call. When no column is found,
        /// only the base minimum changes.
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
        /// <summary>
        /// Returns the width this box needs for its widest child, measured from the box's left
        /// edge: each child's own requirement plus its X offset plus 2, never less than the box's
        /// minimum width. Example: minimum width 80 and one child at X 19 needing 150 gives max(80,
        /// 150 + 19 + 2) = 171.
        /// </summary>
        internal override int GetMinimumChildControlsWidth()
        {
            int MinimumChildControlsWidth = this.MinimumSize.Width;

            foreach (BstgControl ctrl in this.LeftControls)
            {
                MinimumChildControlsWidth = Math.Max(MinimumChildControlsWidth, ctrl.GetMinimumChildControlsWidth() + ctrl.Location.X + 2);
            }

            return MinimumChildControlsWidth;
        }


        internal override void SetControlMinimumSize()
        {
            // The width is the measured caption rounded by Convert.ToInt32 plus one pixel, and the
            // height is a fixed 25 passed through GetSizeFromDpiInt. Assigning MinimumSize runs
            // the column reset in the override above.
            Graphics formGraphics = this.CreateGraphics();
            SizeF capSize = formGraphics.MeasureString(this.Caption, this.ControlFont);
            formGraphics.Dispose();

            int minWidth = Convert.ToInt32(capSize.Width) + 1;
            int minHeight = GetSizeFromDpiInt(25);
            this.MinimumSize = new Size(minWidth, minHeight);
        }

        internal override void SetControlSize()
        {
            if (this.Parent != null)
            {
                // The width offered to this box's children is the parent's offer minus this box's
                // X offset, 2 pixels and the left indent: a parent offer of 300 with the box at X
                // 19 leaves 300 - 19 - 2 - 19 = 260. The parent must be a BstgControl, or the cast
                // throws.
                this.MinimumChildControlsWidth = ((BstgControl)this.Parent).MinimumChildControlsWidth - this.Location.X - 2 - this.LeftControlsInterspace;
            }

            // Only horizontal expansion changes the width; the height always stays at the minimum.
            // Inside a horizontal layout container the box keeps its minimum so it does not widen
            // its row. Inside a group box or container that does not itself expand horizontally,
            // it fills the parent's width right of its X offset, less 3. Otherwise it takes the
            // parent's MinimumChildControlsWidth less 2.
            if (((this.Expand == ExpandEnum.Both) || (this.Expand == ExpandEnum.Horizontal)) && (this.Parent != null))
            {
                if ((this.Parent != null) && (this.Parent is BstgLayoutContainer) && (((BstgLayoutContainer)this.Parent).ChildrenLayout == ChildrenLayoutEnum.Horizontal))
                {
                    this.Size = this.MinimumSize;
                }
                else if ((this.Parent != null) && ((this.Parent is BstgGroupBox) || (this.Parent is BstgLayoutContainer)) && (((BstgControl)this.Parent).Expand != ExpandEnum.Both) && (((BstgControl)this.Parent).Expand != ExpandEnum.Horizontal))
                {
                    this.Size = new Size(Math.Max(this.MinimumSize.Width, this.Parent.Width - this.Location.X - 3), this.MinimumSize.Height);
                }
                else
                {
                    this.Size = new Size(((BstgControl)this.Parent).MinimumChildControlsWidth - 2, this.MinimumSize.Height);
                }
            }
            else
            {
                this.Size = this.MinimumSize;
            }

            // Runs after the new Size is set, so the children's widths are reset against it.
            this.BstgResetControlsWidth();
        }

        /// <summary>
        /// Shrinks this box and, recursively, every child in LeftControls to its minimum size.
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
        /// Stacks visible children top to bottom at the fixed left indent, one pixel apart,
        /// starting below the caption band; hidden children are skipped and take no space. Children
        /// of heights 25 and 20 land at TopControlsInterspace and TopControlsInterspace + 26.
        /// </summary>
        internal override void BstgRecalcControls()
        {
            int currTop = TopControlsInterspace;

            foreach (BstgControl aBStgControl in this.LeftControls)
            {
                if (aBStgControl.Visible)
                {
                    aBStgControl.Location = new Point(this.LeftControlsInterspace, currTop);
                    currTop = currTop + aBStgControl.Size.Height + 1;
                }
            }

        }

        /// <summary>
        /// A size change of this box moves the siblings laid out after it, so the parent re-runs
        /// its layout; the parent must be a BstgControl for the cast.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            if (this.Parent != null)
            {
                ((BstgControl)this.Parent).BstgRecalcControls();
            }
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(GetBackgroundColor()), this.DisplayRectangle);

            SolidBrush brush;
            brush = new SolidBrush(Color.Black);
            // The caption is drawn into a band 20 pixels high across the full width, above where
            // BstgRecalcControls starts placing children.
            Rectangle r = new Rectangle(0, 0, this.DisplayRectangle.Width, 20);
            e.Graphics.DrawString(this.Caption, this.ControlFont, (Brush)brush, r, CurrFormat);

            if (brush != null) brush.Dispose();

            base.OnPaint(e);
        }



        /// <summary>
        /// Each Add method creates the child with this box's ParentBstgView and sets its caption.
        /// It adds the child to Controls so it is shown and to LeftControls so layout places it,
        /// then lays out all children again and returns the new control.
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
