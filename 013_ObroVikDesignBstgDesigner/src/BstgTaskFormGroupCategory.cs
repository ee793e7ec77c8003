/*
 * Lays out one category of a task-form group: it measures and paints a caption with a dashed
 * underline and stacks the visible tasks below it. Its own height follows the stacked tasks.
 * Height changes go up to the parent group's relayout, and minimum-width changes go to the group's
 * width recalculation, so the group keeps pace with its categories. New tasks are sized from the
 * group's current task size when they are added.
 */
namespace ObroVik.Design.BstgDesigner
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  /// <summary>
  /// A category of a task-form group: a caption over a stack of tasks. Its width follows the
  /// group (see BstgTaskFormGroup.ResizeHeightChildControls) and its height the stacked tasks.
  /// </summary>
  [ComVisible(false), ToolboxItem(false)]
  public class BstgTaskFormGroupCategory : BstgControl
  {
    internal BstgTaskFormGroup ParentBstgTaskFormGroup;
    /// <summary>
    /// Both rectangles are rebuilt by ResizeBaseRectangles on every relayout and paint, so values
    /// set elsewhere do not last.
    /// </summary>
    internal Rectangle CaptionRectangle;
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
    /// Categories can be reordered among each other and dropped into a task-form group, but never
    /// onto a task's page of controls.
    /// </summary>
    protected override void FillDragAndDropDefaultsLists()
    {
      this.DragAndDropShuffles.Add(typeof(BstgTaskFormGroupCategory));
      this.DragAndDropParents.Add(typeof(BstgTaskFormGroup));
      this.DragAndDropForbiddenParents.Add(typeof(BstgTaskFormGroupTaskControls));
    }

    public BstgTaskFormGroupCategory(BstgView ParentView, BstgTaskFormGroup ParentControl)
    {
      this.ParentBstgView = ParentView;
      this.ParentBstgTaskFormGroup = ParentControl;
      // The caption font is bold Segoe UI at a DPI-scaled 10 points.
      this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(10f), FontStyle.Bold);
    }

    internal override void SetControlMinimumSize()
    {
      Graphics graphics = this.CreateGraphics();
      SizeF sizeF = graphics.MeasureString(this.Caption, this.ControlFont);
      graphics.Dispose();
      // The width fits the caption plus 1 px; the height comes from the stacked tasks.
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
        // A wider caption widens the whole task-form group.
        if (this.ParentBstgTaskFormGroup != null)
          this.ParentBstgTaskFormGroup.RecalcControlsWidth();
      }
    }

    /// <summary>
    /// Caption and task rectangles; tasks start 8 px below the caption, leaving room for the
    /// dashed underline.
    /// </summary>
    private void ResizeBaseRectangles()
    {
      Graphics graphics = this.CreateGraphics();
      // The wrap width is kept at 1 or more, so a control that has no width yet still measures.
      SizeF sizeF = graphics.MeasureString(this.Caption, this.ControlFont, Math.Max(this.Width, 1));
      graphics.Dispose();
      this.CaptionRectangle = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, this.Width, Convert.ToInt32(sizeF.Height));
      // The task area's height is clamped at 0, so a short control never yields a negative
      // rectangle.
      this.ControlsRectangle = new Rectangle(this.CaptionRectangle.X, this.CaptionRectangle.Bottom + 8, this.CaptionRectangle.Width, Math.Max(0, this.DisplayRectangle.Height - this.CaptionRectangle.Height - 10));
    }

    internal override void BstgRecalcControls()
    {
      this.ResizeBaseRectangles();
      // Visible tasks are stacked 3 px apart at x + 1. For example, with a 20 px caption and two
      // 44 px tasks, y runs 28, 75, 122, and the height becomes 126.
      int y = this.ControlsRectangle.Top;
      foreach (BstgControl leftControl in this.LeftControls)
      {
        if (leftControl.Visible)
        {
          leftControl.Location = new Point(this.ControlsRectangle.X + 1, y);
          y += leftControl.Size.Height + 3;
        }
      }
      int newHeight = y + 4;
      // The parent is relaid out only when the height really changes, so a relayout that settles
      // on the same height goes no further up.
      if (this.Height != newHeight)
      {
        this.Height = newHeight;
        if (this.ParentBstgTaskFormGroup != null)
          this.ParentBstgTaskFormGroup.BstgRecalcControls();
      }
    }

    /// <summary>
    /// Tasks are 4 px narrower than the group (BstgTaskFormGroupTask.ResizeHeightChildControls),
    /// and their controls lists follow the group's right edge.
    /// </summary>
    internal void ResizeHeightChildControls()
    {
      foreach (BstgControl leftControl in this.LeftControls)
      {
        if (leftControl is BstgTaskFormGroupTask)
          (leftControl as BstgTaskFormGroupTask).ResizeHeightChildControls();
      }
      this.BstgRecalcControls();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      SolidBrush solidBrush = new SolidBrush(Color.White);
      StringFormat stringFormat = new StringFormat();
      stringFormat.Alignment = StringAlignment.Near;
      stringFormat.LineAlignment = StringAlignment.Near;
      // The rectangles are rebuilt before drawing because the width may have changed since the
      // last layout.
      this.ResizeBaseRectangles();
      e.Graphics.FillRectangle((Brush) solidBrush, this.DisplayRectangle);
      solidBrush.Dispose();
      solidBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
      e.Graphics.DrawString(this.Caption, this.ControlFont, (Brush) solidBrush, (RectangleF) this.CaptionRectangle, stringFormat);
      Pen pen = new Pen(Color.FromArgb(215, 215, 215));
      pen.DashPattern = new float[2]{ 2f, 2f };
      // The dashed underline runs 2 px below the caption and stops 7 px short of the right edge.
      e.Graphics.DrawLine(pen, this.CaptionRectangle.Left, this.CaptionRectangle.Bottom + 2, this.CaptionRectangle.Right - 7, this.CaptionRectangle.Bottom + 2);
      solidBrush.Dispose();
      pen.Dispose();
      stringFormat.Dispose();
      base.OnPaint(e);
    }

    public BstgControl AddBstgTaskFormGroupTask(string newCaption)
    {
      BstgTaskFormGroupTask bstgTaskFormGroupTask = new BstgTaskFormGroupTask(this.ParentBstgView, this);
      // A task is 2 px narrower than the category. Its height is the group's current task size,
      // read as a 96-DPI pixel height and then DPI-scaled.
      bstgTaskFormGroupTask.Size = new Size(this.Width - 2, Convert.ToInt32(this.GetSizeFromDpi((float) this.ParentBstgTaskFormGroup.CurrentTaskSizes)));
      bstgTaskFormGroupTask.Caption = newCaption;
      this.Controls.Add((Control) bstgTaskFormGroupTask);
      this.LeftControls.Add((BstgControl) bstgTaskFormGroupTask);
      // The relayout places the new task at once and lets the category grow to hold it.
      this.BstgRecalcControls();
      return (BstgControl) bstgTaskFormGroupTask;
    }
  }
}
