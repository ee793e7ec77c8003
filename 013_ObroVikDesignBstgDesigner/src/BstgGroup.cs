/*
 * Lays out and paints a backstage group from top to bottom: the caption, the optional helper text,
 * then a controls area that holds the three item areas. ResizeBaseRectangle measures the text into
 * three rectangles, and BstgRecalcControls places the item areas from them. SetControlSize and
 * BstgResetControlsWidth hand the width budget down to the top and bottom areas. Setting
 * MinimumSize also resets the enclosing column and has its tab resize its columns, so a size
 * change in one group spreads to the tab. OnPaint draws from the stored rectangles, so they must
 * be computed before the group is drawn.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    /// <summary>
    /// A backstage group: a caption, optional helper text, and three fixed item areas. The
    /// primary item sits on the left, the top items beside it and the bottom items below the top
    /// items. The areas are created with the group and are not in LeftControls.
    /// </summary>
    [ComVisible(false)]
    [System.ComponentModel.ToolboxItem(false)]
    public class BstgGroup : BstgControl
    {
        /// <summary>
        /// Starts at the top-left of DisplayRectangle, spans the full width and is as tall as the
        /// measured caption. It is set by ResizeBaseRectangle and read by OnPaint.
        /// </summary>
        internal Rectangle CaptionRectangle;

        /// <summary>
        /// Starts 10 px below the caption. Its height is 0 when there is no helper text.
        /// </summary>
        internal Rectangle HelperTextRectangle;

        /// <summary>
        /// Starts 10 px below the helper text and fills the rest of DisplayRectangle, with its
        /// height clamped at 0. The primary item is placed at its top-left corner.
        /// </summary>
        private Rectangle controlsRectangle;

        internal Rectangle ControlsRectangle
        {
            get { return controlsRectangle; }
            set { controlsRectangle = value; }
        }

        internal BstgGroupPrimaryItem PrimaryItem;
        internal BstgGroupTopItems TopItems;
        internal BstgGroupBottomItems BottomItems;

        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(BstgGroup));
            DragAndDropShuffles.Add(typeof(BstgTaskGroup));

            DragAndDropParents.Add(typeof(BstgFirstColumn));
            DragAndDropParents.Add(typeof(BstgSecondColumn));
            DragAndDropParents.Add(typeof(BstgTaskFormGroupTaskControls));

            DragAndDropForbiddenParents.Add(typeof(BstgTaskFormGroup));
        }

        public BstgGroup(BstgView ParentView)
        {
            ParentBstgView = ParentView;
            HelperTextAllowed = true;
            // The caption font is bold 10 pt Segoe UI, scaled by GetFontSizeFromDpi. The helper
            // text uses 9 pt regular, created and disposed wherever it is measured or painted.
            ControlFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(10), FontStyle.Bold);

            PrimaryItem = new BstgGroupPrimaryItem(ParentView, this);
            TopItems = new BstgGroupTopItems(ParentView, this);
            BottomItems = new BstgGroupBottomItems(ParentView, this);
            // The three areas are added as child controls, so they paint and move with the group.
            // Only the primary item is sized here; the top and bottom areas are sized later by
            // SetControlSize and BstgRecalcControls.
            this.Controls.Add(PrimaryItem);
            this.Controls.Add(TopItems);
            this.Controls.Add(BottomItems);
            PrimaryItem.SetControlSize();
        }

        /// <summary>
        /// Everything inside a group is painted on the group's colour; a group has no style of its
        /// own here, so that is white.
        /// </summary>
        internal Color GetGroupBackgroundColor()
        {
            return Color.White;
        }

        internal override void SetControlMinimumSize()
        {
            Graphics g = CreateGraphics();
            int CaptionWordLength = BstgService.GetMaxWordLength(Caption, g, ControlFont);
            g.Dispose();
            // The minimum width is the longest caption word, but at least 223 pixels, as for task
            // groups.
            CaptionWordLength = Math.Max(223, CaptionWordLength);

            // The rectangles are refreshed first so that GetItemsBottom reads the current controls
            // area. The minimum height is that bottom plus 3 px.
            ResizeBaseRectangle();
            MinimumSize = new Size(CaptionWordLength, GetItemsBottom() + 3);
        }

        /// <summary>
        /// Changing the minimum size resets the column this group belongs to and has its tab resize
        /// the columns, as for task groups.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                // The base value is stored first. Because SetControlMinimumSize sets this
                // property, every minimum-size pass also shrinks the column to zero, resets its
                // children and has the tab call ResizeColums.
                base.MinimumSize = value;

                BstgControl FirstIncludeColumn = BstgService.GetFirstIncludeColumn(this);
                // A group that is not inside any column only stores the value.
                if (FirstIncludeColumn != null)
                {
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

        /// <summary>
        /// The lowest edge of the three item areas.
        /// </summary>
        private int GetItemsBottom()
        {
            // The result is never less than ControlsRectangle.Top + 1. Example: Top 60 with areas
            // ending at 40, 80 and 50 gives 80.
            return Math.Max(ControlsRectangle.Top + 1, Math.Max(PrimaryItem.Bottom, Math.Max(TopItems.Bottom, BottomItems.Bottom)));
        }

        internal override int GetMinimumChildControlsWidth()
        {
            // The top and bottom items start right of the primary item, so their widths count from
            // there.
            int width = MinimumSize.Width;
            // Example: MinimumSize.Width 223 with TopItems at x 60 needing 200 gives max(223, 60 +
            // 200 + 2) = 262.
            width = Math.Max(width, TopItems.Left + TopItems.GetMinimumChildControlsWidth() + 2);
            width = Math.Max(width, BottomItems.Left + BottomItems.GetMinimumChildControlsWidth() + 2);
            return width;
        }

        internal override void SetControlSize()
        {
            if (Parent != null)
            {
                // The width budget comes from the parent, or from the group's own minimum width
                // when it has no parent. The two areas size from it, and then the group height
                // becomes the lowest area plus 3 px.
                MinimumChildControlsWidth = ((BstgControl)Parent).MinimumChildControlsWidth;
            }
            else
            {
                MinimumChildControlsWidth = MinimumSize.Width;
            }

            TopItems.SetControlSize();
            BottomItems.SetControlSize();
            Size = new Size(MinimumChildControlsWidth, GetItemsBottom() + 3);
            // The width is handed down again once Size is set.
            BstgResetControlsWidth();
        }

        internal override void BstgResetControlsWidth()
        {
            // Each area gets the group width less its left offset and a 2 px right margin.
            // Example: width 300 with TopItems.Left 60 gives 238.
            TopItems.MinimumChildControlsWidth = MinimumChildControlsWidth - TopItems.Left - 2;
            TopItems.BstgResetControlsWidth();
            BottomItems.MinimumChildControlsWidth = MinimumChildControlsWidth - BottomItems.Left - 2;
            BottomItems.BstgResetControlsWidth();
        }

        internal override void BstgRecalcControls()
        {
            // Every position below starts from ControlsRectangle, so it is recomputed first.
            ResizeBaseRectangle();

            // The primary item area takes the size of the control it holds, plus a 1 pixel border;
            // an empty area keeps the strip size it gives itself.
            if (PrimaryItem.PrimaryItem != null)
            {
                PrimaryItem.Size = new Size(PrimaryItem.PrimaryItem.Width + 2, PrimaryItem.PrimaryItem.Height + 2);
            }
            PrimaryItem.Location = new Point(ControlsRectangle.X, ControlsRectangle.Top);

            // Top items sit 5 px right of the primary area. Their children are placed first, then
            // the area is sized around them.
            TopItems.Location = new Point(PrimaryItem.Right + 5, ControlsRectangle.Top);
            TopItems.BstgRecalcControls();
            TopItems.SetControlSize();

            // Bottom items start 3 px under the top area's final bottom, so the top area has to be
            // laid out first.
            BottomItems.Location = new Point(TopItems.Left, TopItems.Bottom + 3);
            BottomItems.BstgRecalcControls();
            BottomItems.SetControlSize();

            Height = GetItemsBottom() + 3;
        }

        internal void ResizeBaseRectangle()
        {
            Graphics CurrGraphics = CreateGraphics();
            Font DescriptionFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(9));
            // Math.Max(Width, 1) keeps the wrap width positive before the group has a width.
            // Because text wraps at the group width, a narrower group gets a taller caption
            // rectangle.
            SizeF CaptionSizeF = CurrGraphics.MeasureString(Caption, ControlFont, Math.Max(Width, 1));
            SizeF DescriptionSizeF = new SizeF(0, 0);
            // Without helper text the size stays 0, so the helper rectangle has no height and the
            // controls area starts 20 px below the caption.
            if ((HelperText != null) && (HelperText != ""))
            {
                DescriptionSizeF = CurrGraphics.MeasureString(HelperText, DescriptionFont, Math.Max(Width, 1));
            }
            CurrGraphics.Dispose();
            DescriptionFont.Dispose();

            CaptionRectangle = new Rectangle(
                DisplayRectangle.X, DisplayRectangle.Y,
                Width, Convert.ToInt32(CaptionSizeF.Height));
            HelperTextRectangle = new Rectangle(
                CaptionRectangle.X, CaptionRectangle.Bottom + 10,
                Width, Convert.ToInt32(DescriptionSizeF.Height));

            ControlsRectangle = new Rectangle(
                HelperTextRectangle.X, HelperTextRectangle.Bottom + 10,
                HelperTextRectangle.Width, Math.Max(0, DisplayRectangle.Height - HelperTextRectangle.Bottom - 10));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush MainBrush = new SolidBrush(GetGroupBackgroundColor());
            StringFormat CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Near;
            Font DescriptionFont = new System.Drawing.Font("Segoe UI", GetFontSizeFromDpi(9));

            // The whole display area is filled with the group colour first. Then the caption, the
            // dashed rule and the helper text are drawn, and base.OnPaint runs last.
            e.Graphics.FillRectangle(MainBrush, DisplayRectangle);
            MainBrush.Dispose();

            MainBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
            e.Graphics.DrawString(Caption, ControlFont, MainBrush, CaptionRectangle, CurrFormat);
            MainBrush.Dispose();

            Pen MainPen = new Pen(Color.FromArgb(215, 215, 215));
            float[] dashValues = { 2, 2 };
            MainPen.DashPattern = dashValues;
            // The rule is grey, 2 px on and 2 px off, drawn 2 px below the caption and stopping 7
            // px short of its right edge.
            e.Graphics.DrawLine(MainPen, CaptionRectangle.Left, CaptionRectangle.Bottom + 2,
                CaptionRectangle.Right - 7, CaptionRectangle.Bottom + 2);
            MainPen.Dispose();

            if ((HelperText != null) && (HelperText != ""))
            {
                MainBrush = new SolidBrush(Color.Black);
                e.Graphics.DrawString(HelperText, DescriptionFont, MainBrush, HelperTextRectangle, CurrFormat);
                MainBrush.Dispose();
            }

            CurrFormat.Dispose();
            DescriptionFont.Dispose();

            base.OnPaint(e);
        }
    }
}
