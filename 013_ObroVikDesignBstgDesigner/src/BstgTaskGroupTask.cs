/*
 * Implements a clickable task item inside a category, drawing its caption, optional helper text
 * and image. When the item is hovered or checked and enabled, it first paints a filled frame with
 * gradient edges and a double outline; a checked item also gets a notch on its right edge. The
 * caption indent and the icon size depend on which of three DPI-scaled heights the item has
 * exactly. SetControlSize caps the width by both the parent's child width and the task group's
 * maximum item width.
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
  public class BstgTaskGroupTask : BstgControl
  {
    internal BstgTaskGroupCategory ParentBstgGroupCategory;
    internal BstgTaskGroup ParentBstgTaskGroup;

    protected override void FillDragAndDropDefaultsLists()
    {
      this.DragAndDropShuffles.Add(typeof(BstgTaskGroupTask));
      this.DragAndDropParents.Add(typeof(BstgTaskGroupCategory));
      this.DragAndDropForbiddenParents.Add(typeof(BstgTaskFormGroupTaskControls));
    }

    public BstgTaskGroupTask(BstgView ParentView, BstgTaskGroupCategory ParentControl)
    {
      this.ParentBstgView = ParentView;
      this.ParentBstgGroupCategory = ParentControl;
      // The task group comes from the category, so it stays null when no category is given.
      if (ParentControl != null)
        this.ParentBstgTaskGroup = ParentControl.ParentBstgTaskGroup;
      this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(9f));
      this.HelperTextAllowed = true;
      this.CurrFormat.LineAlignment = StringAlignment.Near;
      this.IsMouseOverInvalidate = true;
      this.EnabledStateAllowed = true;
    }

    internal override void SetControlSize()
    {
      // Takes the smaller limit, e.g. a parent child width of 300 gives 296, and a maximum item
      // width of 250 then yields 250.
      if (this.Parent != null)
        this.MinimumChildControlsWidth = Math.Min((this.Parent as BstgControl).MinimumChildControlsWidth - 4, this.ParentBstgTaskGroup.GetMaxItemWidthFromCurrentTaskSizes());
      else
        this.MinimumChildControlsWidth = this.MinimumSize.Width;
      this.Size = new Size(this.MinimumChildControlsWidth, this.Height);
    }

    /// <summary>
    /// Painting depends on the current size, so any client size change forces a full repaint.
    /// </summary>
    protected override void OnClientSizeChanged(EventArgs e)
    {
      this.Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      SolidBrush solidBrush = new SolidBrush(Color.White);
      StringFormat stringFormat1 = new StringFormat();
      stringFormat1.Alignment = StringAlignment.Near;
      stringFormat1.LineAlignment = StringAlignment.Near;
      stringFormat1.FormatFlags = StringFormatFlags.NoWrap;
      Pen pen = (Pen) null;
      LinearGradientBrush linearGradientBrush = (LinearGradientBrush) null;
      Point[] pointArray1;
      Color color1 = Color.White;
      Color color2 = Color.White;
      Color color3 = Color.White;
      // Stays true unless the item is neither hovered nor checked; color1 fills, color2 is the
      // outer outline and color3 the inner outline and gradient end.
      bool flag = true;
      if (!this.IsMouseOver)
      {
        if (this.Checked)
        {
          color1 = Color.FromArgb(byte.MaxValue, 216, 108);
          color2 = Color.FromArgb(194, 138, 48);
          color3 = Color.FromArgb(byte.MaxValue, 244, 128);
        }
        else
          flag = false;
      }
      else if (this.Checked)
      {
        color1 = Color.FromArgb(byte.MaxValue, 225, 105);
        color2 = Color.FromArgb(194, 138, 48);
        color3 = Color.FromArgb(byte.MaxValue, 252, 218);
      }
      else
      {
        color1 = Color.FromArgb(253, 227, 138);
        color2 = Color.FromArgb(241, 202, 88);
        color3 = Color.FromArgb(byte.MaxValue, 252, 219);
      }
      // A disabled item never gets the frame and is painted plain white.
      if (flag && this.EnabledState)
      {
        e.Graphics.FillRectangle((Brush) solidBrush, this.DisplayRectangle);
        solidBrush = new SolidBrush(color1);
        // Solid fill inset 2 px on each side, leaving room for the two outlines.
        Rectangle rectangle1 = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 2, this.DisplayRectangle.Width - 4, this.DisplayRectangle.Height - 4);
        e.Graphics.FillRectangle((Brush) solidBrush, rectangle1);
        // The bottom 10 px blend from color1 down to color3; the brush spans 11 px so the band
        // never reaches the gradient's wrap point.
        linearGradientBrush = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - 11, this.DisplayRectangle.Width, 11), color1, color3, LinearGradientMode.Vertical);
        Rectangle rectangle2 = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - 10, this.DisplayRectangle.Width, 10);
        e.Graphics.FillRectangle((Brush) linearGradientBrush, rectangle2);
        // The top 3 px blend from color3 to color1, mirroring the bottom band.
        linearGradientBrush = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, 4), color3, color1, LinearGradientMode.Vertical);
        rectangle2 = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, 3);
        e.Graphics.FillRectangle((Brush) linearGradientBrush, rectangle2);
        pen = new Pen(color2, 1f);
        // Nine points trace the outer border with 2 px corner cuts; the last point repeats the
        // first to close the shape.
        pointArray1 = new Point[9];
        pointArray1[0] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
        pointArray1[1] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y);
        pointArray1[2] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
        pointArray1[3] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
        pointArray1[4] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1);
        pointArray1[5] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1);
        pointArray1[6] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
        pointArray1[7] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
        pointArray1[8] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
        e.Graphics.DrawLines(pen, pointArray1);
        pen = new Pen(color3, 1f);
        // Same outline shifted one pixel inward on every side.
        pointArray1 = new Point[9];
        pointArray1[0] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
        pointArray1[1] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Y + 1);
        pointArray1[2] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Y + 3);
        pointArray1[3] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4);
        pointArray1[4] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Bottom - 2);
        pointArray1[5] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 2);
        pointArray1[6] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Bottom - 4);
        pointArray1[7] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 3);
        pointArray1[8] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
        e.Graphics.DrawLines(pen, pointArray1);
        if (this.Checked)
        {
          // Half the height sets the notch's vertical centre, e.g. height 44 gives 22, so the
          // triangle spans y 17 to 27 and points 5 px left; it is filled white and then outlined 1
          // px further left.
          int num = this.DisplayRectangle.Height / 2;
          Point[] pointArray2 = new Point[3]
          {
            new Point(this.DisplayRectangle.Right, num - 5),
            new Point(this.DisplayRectangle.Right - 5, num),
            new Point(this.DisplayRectangle.Right, num + 5)
          };
          solidBrush = new SolidBrush(Color.White);
          e.Graphics.FillPolygon((Brush) solidBrush, pointArray2);
          pointArray2 = new Point[3]
          {
            new Point(this.DisplayRectangle.Right - 1, num - 5),
            new Point(this.DisplayRectangle.Right - 6, num),
            new Point(this.DisplayRectangle.Right - 1, num + 5)
          };
          pen = new Pen(Color.FromArgb(150, 134, 107), 1f);
          e.Graphics.DrawLines(pen, pointArray2);
        }
      }
      else
        e.Graphics.FillRectangle((Brush) solidBrush, this.DisplayRectangle);
      // Icon edge length; if the height matches none of the three sizes it stays 0 and
      // CaptionLeftInterspace keeps its previous value.
      int num1 = 0;
      // Exact equality is required, so heights that are not one of these scaled sizes fall
      // through.
      if (this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(76f)))
      {
        this.CaptionLeftInterspace = 88;
        num1 = this.GetSizeFromDpiInt(64f);
      }
      else if (this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(44f)))
      {
        this.CaptionLeftInterspace = 56;
        num1 = this.GetSizeFromDpiInt(32f);
      }
      else if (this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(30f)))
      {
        this.CaptionLeftInterspace = 40;
        num1 = this.GetSizeFromDpiInt(16f);
      }
      // Caption box starts after the indent, is inset 5 px top and bottom, and stops 7 px from the
      // right.
      Rectangle rectangle = new Rectangle(this.DisplayRectangle.X + this.CaptionLeftInterspace, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - this.CaptionLeftInterspace - 7, this.DisplayRectangle.Height - 10);
      // The caption is pinned to the top only when helper text will share the space at the Large
      // height; otherwise it is centred vertically.
      if (this.HelperText != null && this.HelperText != "" && this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi((float) Convert.ToInt32((object) TaskSizesHeight.Large))))
        stringFormat1.LineAlignment = StringAlignment.Near;
      else
        stringFormat1.LineAlignment = StringAlignment.Center;
      solidBrush = !this.EnabledState ? new SolidBrush(BstgService.NotEnabledColor) : new SolidBrush(Color.Black);
      // The caption is clipped to fit its box before drawing.
      e.Graphics.DrawString(BstgService.GetClippedString(this.Caption, this.ControlFont, rectangle, e.Graphics), this.ControlFont, (Brush) solidBrush, (RectangleF) rectangle, stringFormat1);
      if (this.Size.Height == Convert.ToInt32(this.GetSizeFromDpi(76f)))
      {
        // Helper text starts 23 px down, below the caption, and only at the 76 size.
        Rectangle layoutRectangle = new Rectangle(this.DisplayRectangle.X + this.CaptionLeftInterspace, this.DisplayRectangle.Y + 23, this.DisplayRectangle.Width - this.CaptionLeftInterspace - 7, this.DisplayRectangle.Height - 26);
        // When disabled, the disabled-colour brush from the caption is reused.
        if (this.EnabledState)
          solidBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
        // CurrFormat has top alignment from the constructor.
        e.Graphics.DrawString(this.HelperText, this.ControlFont, (Brush) solidBrush, (RectangleF) layoutRectangle, this.CurrFormat);
      }
      if (this.image != null)
      {
        if (this.EnabledState)
          e.Graphics.DrawImage(this.image, new Rectangle(this.DisplayRectangle.X + 5, Convert.ToInt32((this.DisplayRectangle.Height - num1) / 2), num1, num1));
        else
          e.Graphics.DrawImage(BstgService.ConvertToGrayscale(this.image), new Rectangle(this.DisplayRectangle.X + 5, Convert.ToInt32((this.DisplayRectangle.Height - num1) / 2), num1, num1));
      }
      solidBrush.Dispose();
      stringFormat1.Dispose();
      // The pen and gradient brush exist only when the frame was drawn.
      if (pen != null)
        pen.Dispose();
      if (linearGradientBrush != null)
        linearGradientBrush.Dispose();
      base.OnPaint(e);
    }
  }
}
