/*
 * Implements a category block inside a task group, which shows a bold caption over a vertical
 * stack of task items. Setting the minimum width from the measured caption also resets the first
 * include column and makes its tab resize its columns. OnPaint works out CaptionRectangle and
 * ControlsRectangle and then calls BstgRecalcControls. That method places the visible LeftControls
 * from ControlsRectangle.Top downward, sets the category height and asks the parent task group to
 * lay itself out again. AddBstgTaskGroupTask creates a task, registers it in both Controls and
 * LeftControls, then runs the same layout.
 */
namespace ObroVik.Design.BstgDesigner
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  [ComVisible(false), ToolboxItem(false)]
  public class BstgTaskGroupCategory : BstgControl
  {
    /// <summary>
    /// Owning task group; BstgRecalcControls and AddBstgTaskGroupTask dereference it, so it must be
    /// set before layout.
    /// </summary>
    internal BstgTaskGroup ParentBstgTaskGroup;
    internal Rectangle CaptionRectangle;
    /// <summary>
    /// Empty until the first OnPaint, so layout before the first paint stacks children from y = 0.
    /// </summary>
    private Rectangle controlsRectangle;

    internal Rectangle ControlsRectangle
    {
      get
      {
        return this.controlsRectangle;
      }
      set
      {
        this.controlsRectangle = value;
      }
    }

    /// <summary>
    /// A category may be reordered among categories and dropped into a task group, but not into
    /// BstgTaskFormGroupTaskControls.
    /// </summary>
    protected override void FillDragAndDropDefaultsLists()
    {
      this.DragAndDropShuffles.Add(typeof(BstgTaskGroupCategory));
      this.DragAndDropParents.Add(typeof(BstgTaskGroup));
      this.DragAndDropForbiddenParents.Add(typeof(BstgTaskFormGroupTaskControls));
    }

    public BstgTaskGroupCategory(BstgView ParentView, BstgTaskGroup ParentControl)
    {
      this.ParentBstgView = ParentView;
      this.ParentBstgTaskGroup = ParentControl;
      this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(10f), FontStyle.Bold);
    }

    internal override void SetControlMinimumSize()
    {
      // Width is the caption width plus one, e.g. a measured 87.6 rounds to 88 and gives 89; a
      // height of 0 leaves the height unconstrained.
      Graphics graphics = this.CreateGraphics();
      SizeF sizeF = graphics.MeasureString(this.Caption, this.ControlFont);
      graphics.Dispose();
      this.MinimumSize = new Size(Convert.ToInt32(sizeF.Width) + 1, 0);
    }

    public override Size MinimumSize
    {
      get
      {
        return base.MinimumSize;
      }
      set
      {
        base.MinimumSize = value;
        // Without a first include column only the base value is stored.
        BstgControl firstIncludeColumn = BstgService.GetFirstIncludeColumn(this);
        if (firstIncludeColumn == null)
          return;
        // The column is collapsed to zero and its children re-widthed so that the tab's
        // ResizeColums recomputes the widths from scratch.
        firstIncludeColumn.MinimumSize = new Size(0, 0);
        firstIncludeColumn.Width = 0;
        firstIncludeColumn.BstgResetControlsWidth();
        if (firstIncludeColumn is BstgSecondColumn)
          (firstIncludeColumn as BstgSecondColumn).ParentBstgTab.ResizeColums();
        else if (firstIncludeColumn is BstgFirstColumn)
          (firstIncludeColumn as BstgFirstColumn).ParentBstgTab.ResizeColums();
      }
    }

    internal override void SetControlSize()
    {
      // Two pixels narrower than the parent's child width, e.g. 200 gives 198; with no parent the
      // category's own minimum width is used.
      this.MinimumChildControlsWidth = this.Parent == null ? this.MinimumSize.Width : (this.Parent as BstgControl).MinimumChildControlsWidth - 2;
      this.Size = new Size(this.MinimumChildControlsWidth, this.Height);
      this.BstgResetControlsWidth();
      this.Invalidate();
    }

    internal override void BstgRecalcControls()
    {
      // Visible children are stacked with a 3 px gap and 1 px in from the left; e.g. Top 30 and
      // two 44 px tasks place them at 30 and 77, so y ends at 124 and Height becomes 128.
      int y = this.ControlsRectangle.Top;
      foreach (BstgControl leftControl in this.LeftControls)
      {
        if (leftControl.Visible)
        {
          leftControl.Location = new Point(this.ControlsRectangle.X + 1, y);
          y += leftControl.Size.Height + 3;
        }
      }
      this.Height = y + 4;
      // The task group's size depends on this category's new height.
      this.ParentBstgTaskGroup.BstgRecalcControls();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      SolidBrush solidBrush = new SolidBrush(Color.White);
      StringFormat stringFormat = new StringFormat();
      stringFormat.Alignment = StringAlignment.Near;
      stringFormat.LineAlignment = StringAlignment.Near;
      SizeF sizeF = e.Graphics.MeasureString(this.Caption, this.ControlFont, this.Width);
      this.CaptionRectangle = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.Width, Convert.ToInt32(sizeF.Height));
      // Child area begins 8 px below the caption and loses the caption height plus 10 from the
      // display height.
      this.ControlsRectangle = new Rectangle(this.CaptionRectangle.X, this.CaptionRectangle.Bottom + 8, this.CaptionRectangle.Width, this.DisplayRectangle.Height - this.CaptionRectangle.Height - 10);
      e.Graphics.FillRectangle((Brush) solidBrush, this.DisplayRectangle);
      solidBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
      e.Graphics.DrawString(this.Caption, this.ControlFont, (Brush) solidBrush, (RectangleF) this.CaptionRectangle, stringFormat);
      Pen pen = new Pen(Color.FromArgb(215, 215, 215));
      pen.DashPattern = new float[2]{ 2f, 2f };
      // Dashed separator 2 px below the caption, stopping 7 px short of the right edge.
      e.Graphics.DrawLine(pen, this.CaptionRectangle.Left, this.CaptionRectangle.Bottom + 2, this.CaptionRectangle.Right - 7, this.CaptionRectangle.Bottom + 2);
      solidBrush.Dispose();
      pen.Dispose();
      stringFormat.Dispose();
      base.OnPaint(e);
      // Layout runs after painting so it uses the rectangles just computed.
      this.BstgRecalcControls();
    }

    public BstgControl AddBstgTaskGroupTask(string newCaption)
    {
      BstgTaskGroupTask bstgTaskGroupTask = new BstgTaskGroupTask(this.ParentBstgView, this);
      // Width is 2 px less than the category to match the 1 px left offset; height follows the
      // group's CurrentTaskSizes scaled for DPI.
      bstgTaskGroupTask.Size = new Size(this.Width - 2, Convert.ToInt32(this.GetSizeFromDpi((float) this.ParentBstgTaskGroup.CurrentTaskSizes)));
      bstgTaskGroupTask.Caption = newCaption;
      this.Controls.Add((Control) bstgTaskGroupTask);
      this.LeftControls.Add((BstgControl) bstgTaskGroupTask);
      this.BstgRecalcControls();
      return (BstgControl) bstgTaskGroupTask;
    }
  }
}
