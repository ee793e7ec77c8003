/*
 * Draws and sizes a ribbon-menu entry that opens a drop-down when the mouse enters it. The
 * drop-down is ControlsList (a RibbonMenuItems), and it holds a RibbonMenuGalleryItemsContainer
 * that lays the gallery's items out in a grid. The constructor creates both and nests the
 * container inside the list, and Dispose releases the list. The Columns, Rows, ItemWidth,
 * ItemHeight and ShowItemCaption setters push each change down that chain: the items where
 * relevant, then the container's minimum size and item positions, then the list's widths. The
 * gallery's own size comes from the parent's item size (large or normal) and its measured caption
 * and helper text, and SetControlSize reopens the menu afterwards.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ObroVik.Design.BstgDesigner
{
  /// <summary>
  /// RibbonMenuGallery
  /// </summary>
  public class RibbonMenuGallery : BstgControl
  {
    #region Properties
    /// <summary>
    /// Bold caption font used in large mode. It is created in the constructor and disposed in
    /// Dispose.
    /// </summary>
    private Font ControlFontBold;
    private  int columns = 1;
    /// <summary>
    /// Specify how many columns the gallery should have 
    /// </summary>
    public int Columns
    {
      get
      {
        return columns;
      }
      set
      {
        if (columns == value)
        {
          return;
        }
        // Order matters here: the container first recomputes its minimum size from the new
        // Columns, then BstgRecalcControls places the items in that grid, and only then are the
        // list's widths reset to fit the resized container.
        columns = value;
        ItemsContainer.SetControlMinimumSize();
        ItemsContainer.BstgRecalcControls();
        // ControlsList is set to null in Dispose, so every use of it in this class is guarded.
        if (ControlsList != null)
        {
          ControlsList.BstgResetControlsWidth();
        }
      }
    }
    /// <summary>
    /// Number of rows the container shows before it scrolls. Items past Rows × Columns do not add
    /// height to the container; they add room for a scroll bar to its width instead.
    /// </summary>
    private int rows = 1;
    /// <summary>
    /// Specify how many rows should be visible to the users
    /// </summary>
    public int Rows
    {
      get
      {
        return rows;
      }
      set
      {
        if (rows == value)
        {
          return;
        }
        rows = value;
        ItemsContainer.SetControlMinimumSize();
        ItemsContainer.BstgRecalcControls();
        if (ControlsList != null)
        {
          ControlsList.BstgResetControlsWidth();
        }
      }
    }
    /// <summary>
    /// Starts at -1. The setter stores the value, then re-measures, resizes and repaints every item
    /// before the container is re-measured.
    /// </summary>
    private int itemWidth = -1;
    public int ItemWidth
    {
      get { return itemWidth; }
      set
      {
        if (itemWidth == value)
        {
          return;
        }
        itemWidth = value;
        // Items are re-measured first because the container's minimum size is built from the
        // current item sizes.
        foreach (BstgControl control in ItemsContainer.LeftControls)
        {
          control.SetControlMinimumSize();
          control.SetControlSize();
          control.Invalidate();
        }
        ItemsContainer.SetControlMinimumSize();
        ItemsContainer.BstgRecalcControls();
        if (ControlsList != null)
        {
          ControlsList.BstgResetControlsWidth();
        }
      }
    }
    /// <summary>
    /// Same update order as ItemWidth: items first, then the container, then the list.
    /// </summary>
    private int itemHeight = -1;
    public int ItemHeight 
    {
      get { return itemHeight; }
      set
      {
        if (itemHeight == value)
        {
          return;
        }
        itemHeight = value;
        foreach (BstgControl control in ItemsContainer.LeftControls)
        {
          control.SetControlMinimumSize();
          control.SetControlSize();
          control.Invalidate();
        }
        ItemsContainer.SetControlMinimumSize();
        ItemsContainer.BstgRecalcControls();
        if (ControlsList != null)
        {
          ControlsList.BstgResetControlsWidth();
        }
      }
    }
    /// <summary>
    /// Defaults to true. Changing it re-measures every item and then the container, like ItemWidth.
    /// </summary>
    private bool showItemCaption = true;
    public bool ShowItemCaption
    {
      get { return showItemCaption; }
      set
      {
        if (showItemCaption == value)
        {
          return;
        }
        showItemCaption = value;
        foreach (BstgControl control in ItemsContainer.LeftControls)
        {
          control.SetControlMinimumSize();
          control.SetControlSize();
          control.Invalidate();
        }
        ItemsContainer.SetControlMinimumSize();
        ItemsContainer.BstgRecalcControls();
        if (ControlsList != null)
        {
          ControlsList.BstgResetControlsWidth();
        }
      }
    }
    #endregion Properties

    #region Design properties
    /// <summary>
    /// Drop-down list opened on hover. It hosts ItemsContainer as a child control and becomes null
    /// after Dispose.
    /// </summary>
    internal RibbonMenuItems ControlsList;
    /// <summary>
    /// The grid of gallery items. Its Parent is ControlsList, and it reads Columns and Rows back
    /// through ControlsList.ParentMenu.
    /// </summary>
    internal RibbonMenuGalleryItemsContainer ItemsContainer;
    #endregion Design properties

    #region Design Methods
    /// <summary>
    /// Registers the item types this gallery can be shuffled with by drag and drop, and
    /// RibbonMenuItems as the only parent type it can be dropped into.
    /// </summary>
    protected override void FillDragAndDropDefaultsLists()
    {
      DragAndDropShuffles.Add(typeof(RibbonMenuButton));
      DragAndDropShuffles.Add(typeof(RibbonMenuSeparator));
      DragAndDropShuffles.Add(typeof(RibbonMenuCheckBox));
      DragAndDropShuffles.Add(typeof(RibbonMenuItems));
      DragAndDropShuffles.Add(typeof(RibbonMenuGallery));

      DragAndDropParents.Add(typeof(RibbonMenuItems));
    }

    /// <summary>
    /// ParentBstgView is cleared and only ParentRibbonView is set. SetControlMinimumSize runs while
    /// Parent and ControlsList are still null, so it measures no text. It sets width to max(35 + 22
    /// scaled + 5, 82 scaled), height to the normal 22 scaled, and its ReOpenMenu call does
    /// nothing.
    /// </summary>
    public RibbonMenuGallery(RibbonMenuView ParentView)
    {
      ParentBstgView = null;
      ParentRibbonView = ParentView;
      MinimumSize = new Size(0, 0);
      CaptionLeftInterspace = 35;

      ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5f));
      CurrFormat = new StringFormat();
      CurrFormat.Alignment = StringAlignment.Near;
      CurrFormat.LineAlignment = StringAlignment.Center;
      CurrFormat.Trimming = StringTrimming.Word;

      ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5f), FontStyle.Bold);

      IsMouseOverInvalidate = true;
      IsDragAndDropAllowed = true;
      HelperTextAllowed = true;
      AllowedCloseMenuIfSelected = false;
      EnabledStateAllowed = true;

      SetControlMinimumSize();

      // The container is added to the list's Controls, which makes the list its Parent. The
      // container's own sizing and scrolling code reaches this gallery through that Parent.
      ControlsList = new RibbonMenuItems(ParentView, this);
      ItemsContainer = new RibbonMenuGalleryItemsContainer(ParentView,this);
      ControlsList.Controls.Add(ItemsContainer);
    }

    /// <summary>
    /// Disposing ControlsList also disposes the container inside it, since WinForms disposes a
    /// control's children. The bold font is released here; the base class handles the rest.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (ControlsList != null)
      {
        ControlsList.Dispose();
        ControlsList = null;
      }
      if (ControlFontBold != null)
      {
        ControlFontBold.Dispose();
        ControlFontBold = null;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Open, reopen and close are all forwarded to the drop-down list, and each does nothing once
    /// ControlsList is null.
    /// </summary>
    internal override void ReOpenMenu()
    {
      if (ControlsList != null)
      {
        ControlsList.ReOpenMenu();
      }
    }

    internal override void OpenMenu()
    {
      if (ControlsList != null)
      {
        ControlsList.ShowMenu();
      }
    }

    internal override void CloseMenu()
    {
      if (ControlsList != null)
      {
        ControlsList.CloseMenu();
      }
    }

    /// <summary>
    /// Reports whether the designer's selected control is one of this gallery's items, a sibling,
    /// or anywhere inside a sibling's submenu. FirstStep true scans this gallery's parent and skips
    /// recursing into the gallery itself. FirstStep false, used by the recursive calls, scans
    /// ControlsList and also matches ControlsList itself.
    /// </summary>
    internal bool IsSelectedControlInChildMenus(bool FirstStep)
    {      
      BstgControl ParentControl = null;
      if (FirstStep)
      {
        ParentControl = this.Parent as BstgControl;
      }
      else
      {
        ParentControl = ControlsList as BstgControl;
      }
      
      if (ParentControl != null)
      {                
        // The gallery's own items are checked in both modes.
        foreach (BstgControl control in ItemsContainer.LeftControls)
        {
          if (control == ParentRibbonView.SelectedControl)
          {
            return true;
          }
        }
        if (!FirstStep)
        {
          if (ParentControl == ParentRibbonView.SelectedControl)
          {
            return true;
          }
        }

        // A direct match returns true. Otherwise split buttons, item lists and galleries are
        // searched through their own IsSelectedControlInChildMenus(false). On the first step, the
        // control != this test keeps the gallery from searching itself again.
        foreach (BstgControl control in ParentControl.LeftControls)
        {
          if (control == ParentRibbonView.SelectedControl)
          {
            return true;
          }
       
          if (control as RibbonMenuSplitButton != null)
          {
            if ((!FirstStep || (control != this)) && (control as RibbonMenuSplitButton).IsSelectedControlInChildMenus(false))
            {
              return true;
            }
          }
          else if (control as RibbonMenuItems != null)
          {
            if ((!FirstStep || (control != this)) && (control as RibbonMenuItems).IsSelectedControlInChildMenus(false))
            {
              return true;
            }
          }
          else if (control as RibbonMenuGallery != null)
          {
            if (!FirstStep || (control != this))
            {
              if ((control as RibbonMenuGallery).IsSelectedControlInChildMenus(false))
              {
                return true;
              }
            }
          }
        }
      }  
      return false;
    }
    #endregion Design Methods

    #region Events

    protected override void OnMouseEnter(EventArgs e)
    {
      // The drop-down opens on hover only when it is not already shown and the designer's
      // selection is not among the menus checked by IsSelectedControlInChildMenus(true).
      if (ControlsList != null && !ControlsList.IsMenuShown && !IsSelectedControlInChildMenus(true))
      {
        OpenMenu();
      }      
      base.OnMouseEnter(e);
    }

    #endregion Events

    #region Private Methods

    /// <summary>
    /// The result is true when the parent RibbonMenuItems uses ItemSizesEnum.Large, or when that
    /// list's ParentMenu is a RibbonMenuItems with Large size; only one level up is checked. It is
    /// false when there is no parent or the parent is not a RibbonMenuItems.
    /// </summary>
    private bool isLargeSize()
    {
      bool ret = false;
      if (this.Parent != null)
      {
        RibbonMenuItems parentControl = this.Parent as RibbonMenuItems;
        if (parentControl != null)
        {
          if (parentControl.ItemSize == ItemSizesEnum.Large)
          {
            ret = true;
          }
          else if ((parentControl.ParentMenu != null) && (parentControl.ParentMenu as RibbonMenuItems != null) &&
                  (((parentControl.ParentMenu as RibbonMenuItems).ItemSize == ItemSizesEnum.Large)))
          {
            ret = true;
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Height is 22 scaled in normal mode and 44 scaled in large mode, plus 8 scaled when
    /// HelperText is non-empty. Helper text has no effect on height in normal mode.
    /// </summary>
    private int GetHeightFromParent()
		{
      int ret = Convert.ToInt32(GetSizeFromDpi(22f));
      if (isLargeSize())
      {
        ret = Convert.ToInt32(GetSizeFromDpi(44f));
        if (HelperText != null && HelperText != "")
        {
          ret += GetSizeFromDpiInt(8f);
        }
      }
      return ret;
		}

    #endregion

    #region protected methods

    /// <summary>
    /// Measures the caption, and in large mode the helper text, at a fixed height to get the
    /// minimum width, then calls SetControlSize to apply it. Example with a scale factor of 1 in
    /// normal mode: a caption measured 60 wide gives max(60 + 35 + 22 + 5, 82) = 122.
    /// </summary>
    internal override void SetControlMinimumSize()
		{
      Graphics g = CreateGraphics();
      int imageWidth = GetSizeFromDpiInt(22);
      SizeF sizeCap = new SizeF(0, 0);
      SizeF sizeHelpText = new SizeF(0, 0);
      if (this.Parent != null)
		  {
        if (isLargeSize())
        {
          // Large mode reserves 10 more for the image. The helper text is measured against two
          // lines of height, so it can wrap.
          imageWidth = imageWidth + 10;
          if (Caption != null)
          {
            sizeCap = BstgService.GetStringSizeByHeight(g, Caption, ControlFontBold, OneLineHeight + GetSizeFromDpiInt(5), CurrFormat);
          }
          if (HelperText != null)
          {
            sizeHelpText = BstgService.GetStringSizeByHeight(g, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
          }
        }
        else
        {
          sizeCap = BstgService.GetStringSizeByHeight(g, Caption, ControlFont, OneLineHeight + 5, CurrFormat);          
        }
      }            
      int minWidth = Math.Max(Convert.ToInt32(sizeCap.Width) + CaptionLeftInterspace + imageWidth+5, GetSizeFromDpiInt(82));
			// The helper-text width has no +5 slack. In normal mode sizeHelpText stays zero, so
			// this line cannot raise the width there.
			minWidth = Math.Max(minWidth, Convert.ToInt32(sizeHelpText.Width) + CaptionLeftInterspace + imageWidth);			
			MinimumSize = new Size(minWidth, GetHeightFromParent());
      g.Dispose();
      SetControlSize();
		}

    /// <summary>
    /// Width is whichever is larger: MinimumSize.Width + 1 or the parent's
    /// MinimumChildControlsWidth, so the gallery stretches to the width the parent sets for its
    /// children. ReOpenMenu then reshows an open drop-down after the resize.
    /// </summary>
    internal override void SetControlSize()
    {
      int minWidth = 0;
      if (Parent != null)
      {
        minWidth = (Parent as BstgControl).MinimumChildControlsWidth;
      }
      minWidth = Math.Max(MinimumSize.Width + 1, minWidth);
      this.Size = new Size(minWidth, MinimumSize.Height);
      this.Invalidate();
      ReOpenMenu();
    }
    #endregion

    /// <summary>
    /// Delegates to the drop-down list, and returns false once the list is disposed.
    /// </summary>
    public bool IsIncludeParent(BstgControl IncludedParent)
    {
      return ((ControlsList != null) && (ControlsList.IsIncludeParent(IncludedParent)));
    }
    #region Paint
    /// <summary>
    /// Paints in layers: a white background, then a highlight while hovered or while the drop-down
    /// is open (enabled only), then the image, the caption (and helper text in large mode), and
    /// finally the submenu arrow.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      SolidBrush backBrush = new SolidBrush(Color.White);
      e.Graphics.FillRectangle(backBrush, this.DisplayRectangle);
      if (backBrush != null)
      {
        backBrush.Dispose();
      }
      if ((IsMouseOver) || ((ControlsList != null) && (ControlsList.IsMenuShown)))
      {
        if (EnabledState)
        {
          Color color1 = Color.FromArgb(254, 228, 134);
          Color color2 = Color.FromArgb(243, 207, 85);
          Color color3 = Color.FromArgb(255, 255, 255);
          SolidBrush tmpBrush = new SolidBrush(color1);
          Rectangle rect = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 2, this.DisplayRectangle.Width - 4, this.DisplayRectangle.Height - 4);
          e.Graphics.FillRectangle(tmpBrush, rect);

          // Depth of the gradient bands at the top and bottom. Convert.ToInt32 rounds rather than
          // truncates, so a height of 44 gives 12.57, which becomes 13.
          int divider = Convert.ToInt32(this.DisplayRectangle.Height / 3.5);
          // The bottom band fades from color1 to white. The band drawn next at the top fades from
          // a lighter tone into color1.
          LinearGradientBrush lgBrush = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - divider - 1, this.DisplayRectangle.Width, divider + 1), color1, color3, LinearGradientMode.Vertical);
          Rectangle rectDraw = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - divider, this.DisplayRectangle.Width, divider);
          e.Graphics.FillRectangle(lgBrush, rectDraw);
          lgBrush = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, divider + 1), Color.FromArgb(254, 240, 185), color1, LinearGradientMode.Vertical);
          rectDraw = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, divider);
          e.Graphics.FillRectangle(lgBrush, rectDraw);

          Pen myPen = new Pen(color2, 1);
          // Outer outline with corners cut by two pixels. The last point repeats the first so
          // DrawLines closes the shape.
          Point[] points = {new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y), 
                       new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y),
                       new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2),
                       new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3),
                       new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1),
                       new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1),
                       new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3),
                       new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2),
                       new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y)};
          e.Graphics.DrawLines(myPen, points);

          myPen = new Pen(color3, 1);
          // A white inner outline drawn one pixel inside the outer one.
          points = new Point[] {new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1), 
                       new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Y + 1),
                       new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Y + 3),
                       new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4),
                       new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Bottom - 2),
                       new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 2),
                       new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Bottom - 4),
                       new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 3),
                       new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1)};
          e.Graphics.DrawLines(myPen, points);
          
          if (tmpBrush != null)
          {
            tmpBrush.Dispose();
          }
          if (lgBrush != null)
          {
            lgBrush.Dispose();
          }
          if (myPen != null)
          {
            myPen.Dispose();
          }
        }
      }


      Rectangle Rect = new Rectangle();
      int imageWidth = 0; int interspace = 0;
      // The image is 32 scaled with a 7 gap in large mode and 16 scaled with a 4 gap otherwise,
      // centred vertically.
      if (isLargeSize())
      {
        imageWidth = GetSizeFromDpiInt(32);
        interspace = 7;
      }
      else
      {
        imageWidth = GetSizeFromDpiInt(16);
        interspace = 4;
      }
      if (image != null)
      {
        Rect = new Rectangle(this.DisplayRectangle.X + interspace, (this.DisplayRectangle.Height - imageWidth) / 2, imageWidth, imageWidth);
        if (EnabledState)
        {
          e.Graphics.DrawImage(image, Rect);
        }
        else
        {
          // A disabled control draws a grayscale copy of its image.
          e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), Rect);
        }
      }

      int tmpCaptionLeftInterspace = GetSizeFromDpiInt(CaptionLeftInterspace);
      // The text area starts after the scaled CaptionLeftInterspace and loses twice the image gap
      // on the right. Its height is the parent-derived height, not the control's height.
      Rectangle rText = new Rectangle(this.DisplayRectangle.X + tmpCaptionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - tmpCaptionLeftInterspace - interspace * 2, GetHeightFromParent());

      SolidBrush CapBrush; Pen CapPen; Point[] CapPoints;

      if (!EnabledState)
      {
        CapBrush = new SolidBrush(BstgService.NotEnabledColor);
      }
      else
      {
        CapBrush = new SolidBrush(Color.FromArgb(59, 59, 59));
      }
      // Reset on every paint because the helper-text branch below switches the shared format to
      // Near.
      CurrFormat.LineAlignment = StringAlignment.Center;
      if (isLargeSize())
      {
        // In large mode the text moves a further 10 scaled to the right.
        tmpCaptionLeftInterspace = tmpCaptionLeftInterspace + GetSizeFromDpiInt(10);
        if (HelperText != null && HelperText != "")
        {
          // With helper text, the bold caption sits in a 10-high strip at Y + 5. The helper text
          // fills the rest below it, aligned to the top.
          rText = new Rectangle(this.DisplayRectangle.X + tmpCaptionLeftInterspace, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - tmpCaptionLeftInterspace - interspace * 2, 10);
          e.Graphics.DrawString(Caption, ControlFontBold, CapBrush, rText, CurrFormat);
          Rectangle rHelperText = new Rectangle(this.DisplayRectangle.X + tmpCaptionLeftInterspace, this.DisplayRectangle.Y + rText.Bottom + 3, this.DisplayRectangle.Width - tmpCaptionLeftInterspace - interspace * 2, this.Height - rText.Height - 3);

          CurrFormat.LineAlignment = StringAlignment.Near;
          e.Graphics.DrawString(HelperText, ControlFont, CapBrush, rHelperText, CurrFormat);
        }
        else
        {
          rText = new Rectangle(this.DisplayRectangle.X + tmpCaptionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - tmpCaptionLeftInterspace - interspace * 2, GetHeightFromParent());
          e.Graphics.DrawString(Caption, ControlFontBold, CapBrush, rText, CurrFormat);
        }
      }
      else
      {
        // In normal mode a light vertical separator is drawn 12 scaled to the left of the text,
        // but only when the control is not highlighted or is disabled.
        if ((!IsMouseOver && !ControlsList.IsMenuShown) || !EnabledState)
        {
          CapPen = new Pen(Color.FromArgb(226, 228, 231), 1);
          CapPoints = new Point[] {new Point(rText.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y), 
                                  new Point(rText.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom)};
          e.Graphics.DrawLine(CapPen, CapPoints[0], CapPoints[1]);
          if (CapPen != null)
          {
            CapPen.Dispose();
          }
        }
        e.Graphics.DrawString(Caption, ControlFont, CapBrush, rText, CurrFormat);
      }
      if (CapBrush != null)
      {
        CapBrush.Dispose();
      }

      // The arrow bitmap is loaded from an embedded resource on every paint, with magenta made
      // transparent. It is placed 13 pixels in from the right edge, centred vertically, and
      // disposed after drawing.
      Bitmap arrBmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgSubMenu.arrow.bmp"));      
      arrBmp.MakeTransparent(Color.Magenta);
      Rect = new Rectangle(this.DisplayRectangle.Right - 13, Convert.ToInt32((this.DisplayRectangle.Height - arrBmp.Height) / 2), arrBmp.Width, arrBmp.Height);
      e.Graphics.DrawImage(arrBmp, Rect);
      arrBmp.Dispose();

      base.OnPaint(e);
    }
    #endregion

  }
}
