/*
 * Lays out gallery items in a grid inside the gallery's drop-down list and sizes itself to show at
 * most Rows rows, leaving the rest to scroll. It reads Columns and Rows through its Parent (a
 * RibbonMenuItems) and that list's ParentMenu (the RibbonMenuGallery), so until it is placed in
 * the list both default to 1. AddBstgItem appends an item, then re-measures, sizes and positions
 * the grid. Any size change makes the parent list re-lay itself out. Small scroll steps snap to
 * whole rows, and ScrolledToLastIndex records that the last page was reached.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
  /// <summary>
  /// RibbonMenuGalleryItemsContainer
  /// </summary>
  public class RibbonMenuGalleryItemsContainer : BstgControl
  {
    /// <summary>
    /// Specified parent menu item
    /// </summary>
    internal BstgControl ParentMenu;
    /// <summary>
    /// True after a small scroll step lands at or past the first item of the last full page. Any
    /// other kind of scroll resets it.
    /// </summary>
    private bool ScrolledToLastIndex = false;

    #region Design Methods

    #region Constructors

    /// <summary>
    /// Parent is still null here and there are no items yet, so SetControlMinimumSize sets 0×0 and
    /// SetControlSize gives a size of 0×0. AutoScroll lets rows beyond Rows scroll.
    /// </summary>
    internal RibbonMenuGalleryItemsContainer(RibbonMenuView parentView, BstgControl parentMenu)
    {
      ParentRibbonView = parentView;
      ParentMenu = parentMenu;
      IsMouseOverInvalidate = false;
      IsDragAndDropAllowed = false;
      AllowedCloseMenuIfSelected = false;
      TopControlsInterspace = 1;
      Location = new Point(0, 0);
      AutoScroll = true;
      SetControlMinimumSize();
      SetControlSize();
    }

    #endregion Constructors

    #endregion Design Methods

    #region protected methods

    /// <summary>
    /// Items are walked in row-major order. Each finished row contributes its width (starting from
    /// 1) and, until Rows rows are done, its tallest height. Example with Columns 3, Rows 2 and
    /// eight 50×20 items: the width is 151 and the height is 40. Items 7 and 8 add a scroll-bar
    /// allowance of 20 scaled, giving a minimum size of 171×41 at a scale of 1.
    /// </summary>
    internal override void SetControlMinimumSize()
    {
      int myMinWidth = 0;
      int myMinHeight = 0;
      if (ControlsCount == 0)
      {
        MinimumSize = new Size(myMinWidth, myMinHeight);
        return;
      }
      int mamMenuColumns = 1;
      int mamMenuRows = 1;
      if (Parent != null)
      {
        mamMenuColumns = ((Parent as RibbonMenuItems).ParentMenu as RibbonMenuGallery).Columns;
      }
      if (Parent != null)
      {
        mamMenuRows = ((Parent as RibbonMenuItems).ParentMenu as RibbonMenuGallery).Rows;
      }
      int currColumn = 1;
      int currRow = 1;
      int itemWidth = 1;
      int rowHeight = 0;
      bool scrollVisible = false;
      bool isVisibleGallaryItems=false;
      foreach (BstgControl control in LeftControls)
      {
        if (scrollVisible)
        {
          isVisibleGallaryItems = true;
        }
        itemWidth = itemWidth + control.Size.Width;
        if (!scrollVisible)
        {
          rowHeight = Math.Max(rowHeight, control.Size.Height);
        }

        // Closing a row records its width and, while still within Rows, its height. Once currRow
        // passes Rows, later items stop adding height.
        if (currColumn >= mamMenuColumns)
        {
          currColumn = 1;
          myMinWidth = Math.Max(myMinWidth, itemWidth);
          itemWidth = 1;
          if (!scrollVisible)
          {
            myMinHeight = myMinHeight + rowHeight;
          }
          rowHeight = 0;
          currRow++;
          if (currRow > mamMenuRows)
          {
            scrollVisible = true;
          }
        }
        else
        {
          currColumn++;
        }
      }
      myMinWidth = Math.Max(myMinWidth, itemWidth);
      myMinHeight = myMinHeight + rowHeight ;
      if (isVisibleGallaryItems)
      {
        myMinWidth += GetSizeFromDpiInt(20);
      }
      MinimumSize = new Size(myMinWidth , myMinHeight +1);
      SetControlSize();
      BstgResetControlsWidth();
    }

    /// <summary>
    /// Returns the index of the first item whose vertical span, measured from DisplayRectangle.Y,
    /// contains ScrollValue. It returns 0 when none does.
    /// </summary>
    internal int GetControlIndexFromScrollValue(int ScrollValue)
    {
      foreach (BstgControl control in LeftControls)
      {
        if (control.Location.Y - this.DisplayRectangle.Y <= ScrollValue)
        {
          if (control.Location.Y + control.Height - this.DisplayRectangle.Y > ScrollValue)
          {
            return LeftControls.IndexOf(control);
          }
        }
      }
      return 0;
    }

    /// <summary>
    /// Small arrow steps move exactly one row of items; any other scroll type falls through to the
    /// default handling. Example with Columns 3, Rows 2 and 8 items: the last row holds 2 items, so
    /// the last page starts at index 8 − 2 − 3 = 3. Stepping down from index 0 lands on 3 and sets
    /// ScrolledToLastIndex.
    /// </summary>
    protected override void OnScroll(ScrollEventArgs se)
    {
      if (se.Type == ScrollEventType.SmallDecrement || se.Type == ScrollEventType.SmallIncrement)
      {
        int currVal = se.NewValue;

        int currConrtolIndex = GetControlIndexFromScrollValue(se.OldValue);

        int mamMenuColumns = 1;
        int mamMenuRows = 1;
        if (Parent != null)
        {
          mamMenuColumns = ((Parent as RibbonMenuItems).ParentMenu as RibbonMenuGallery).Columns;
        }
        if (Parent != null)
        {
          mamMenuRows = ((Parent as RibbonMenuItems).ParentMenu as RibbonMenuGallery).Rows;
        }

        // Number of items in the final row. A full final row counts as Columns.
        int gallaryLastRowControlsCount = ControlsCount - mamMenuColumns * (int)((float)ControlsCount / (float)mamMenuColumns);
        if (gallaryLastRowControlsCount == 0)
        {
          gallaryLastRowControlsCount = mamMenuColumns;
        }
        // From the last page, a step up is counted from the last page's first index rather than
        // from the item under the old scroll value.
        if (ScrolledToLastIndex && (se.Type == ScrollEventType.SmallDecrement))
        {
          currConrtolIndex = ControlsCount - gallaryLastRowControlsCount - (mamMenuRows - 1) * mamMenuColumns;
        }
        if (se.Type == ScrollEventType.SmallIncrement)
        {
          currConrtolIndex = currConrtolIndex + mamMenuColumns;
        }
        else if (se.Type == ScrollEventType.SmallDecrement)
        {
          currConrtolIndex = currConrtolIndex - mamMenuColumns;
        }
        // Stepping back past the first row or on past the last item leaves the scroll position
        // unchanged.
        if (currConrtolIndex < 0 || currConrtolIndex >= LeftControls.Count)
        {
          se.NewValue = se.OldValue;
          VerticalScroll.Value = se.NewValue;
          return;
        }
        // The new scroll value is the target item's offset, which aligns that row with the top.
        currVal = LeftControls[currConrtolIndex].Location.Y - this.DisplayRectangle.Y;
        se.NewValue = currVal;
        VerticalScroll.Value = se.NewValue;
        if (currConrtolIndex >= ControlsCount - gallaryLastRowControlsCount - (mamMenuRows - 1) * mamMenuColumns)
        {
          ScrolledToLastIndex = true;
        }
        else
        {
          ScrolledToLastIndex = false;
        }
      }
      else
      {
        ScrolledToLastIndex = false;
        base.OnScroll(se);
      }
    }

    /// <summary>
    /// Width is the larger of MinimumSize.Width and the parent's MinimumChildControlsWidth, but 0
    /// while the container has no items. Height always equals MinimumSize.Height.
    /// </summary>
    internal override void SetControlSize()
    {
      int minWidth = 0;
      if (Parent != null)
      {
        minWidth = (Parent as BstgControl).MinimumChildControlsWidth;
      }
      minWidth = Math.Max(MinimumSize.Width, minWidth);
      if (ControlsCount == 0)
      {
        minWidth = 0;
      }
      Size = new Size(minWidth, MinimumSize.Height);
      this.Invalidate();
    }
    #endregion

    #region Paint

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      SolidBrush backBrush = new SolidBrush(Color.White);
      e.Graphics.FillRectangle(backBrush, this.DisplayRectangle);
      backBrush.Dispose();
    }

    /// <summary>
    /// Each resize makes the parent list reposition its controls and reset their widths, so the
    /// drop-down follows the container's size.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {      
      this.Invalidate();
      if (Parent != null)
      {
        (Parent as RibbonMenuItems).BstgRecalcControls();
        (Parent as RibbonMenuItems).BstgResetControlsWidth();
      }
      base.OnSizeChanged(e);
    }
    #endregion

    /// <summary>
    /// Places visible items left to right from X + 1 and Y + TopControlsInterspace, wrapping after
    /// Columns items. Each row is as tall as its tallest item. Hidden items are skipped and do not
    /// take a column.
    /// </summary>
    internal override void BstgRecalcControls()
    {
      int currY = this.DisplayRectangle.Y + TopControlsInterspace; // control Y - co-ordinate

      int mamMenuColumns = 1;
      if (Parent != null)
      {
        mamMenuColumns = ((Parent as RibbonMenuItems).ParentMenu as RibbonMenuGallery).Columns;
      }
      if (Parent != null)
      {
        int mamMenuRows = ((Parent as RibbonMenuItems).ParentMenu as RibbonMenuGallery).Rows;
      }

      int currColumn = 1;
      int currX = this.DisplayRectangle.X + 1;
      int rowHeight = 0;

      foreach (BstgControl ctrl in LeftControls)
      {
        if (ctrl.Visible)
        {
          ctrl.Location = new Point(currX, currY);
          currX = currX + ctrl.Size.Width;
          rowHeight = Math.Max(rowHeight, ctrl.Size.Height);

          if (currColumn >= mamMenuColumns)
          {
            currColumn = 1;
            currX = this.DisplayRectangle.X + 1;
            currY = currY + rowHeight;
            rowHeight = 0;
          }                
          else
          {
            currColumn++;
          }
        }
      }
    }

    /// <summary>
    /// The width shared by children is recomputed first, so each item's SetControlSize and then the
    /// container's own sizing use the new value.
    /// </summary>
    internal override void BstgResetControlsWidth()
    {
      MinimumChildControlsWidth = GetMinimumChildControlsWidth();
      foreach (BstgControl control in LeftControls)
      {
        control.SetControlSize();
      }
      SetControlSize();
    }

    /// <summary>
    /// Adding a new item of the BstgControl type
    /// </summary>
    /// <param name="newCaption">A newly added menu item's caption</param>
    /// <returns>The RibbonMenuItem object type</returns>
    public BstgControl AddBstgItem(string newCaption)
    {
      // The new item goes into both Controls and LeftControls, since all layout here iterates
      // LeftControls. The grid is then re-measured, sized and positioned, and the parent is
      // repainted before the item is returned.
      RibbonMenuItem NewRibbonMenuItem = new RibbonMenuItem(ParentRibbonView);
      NewRibbonMenuItem.Caption = newCaption;
      this.Controls.Add(NewRibbonMenuItem);
      LeftControls.Add(NewRibbonMenuItem);
      SetControlMinimumSize();
      SetControlSize();
      BstgRecalcControls();
      if (Parent != null)
      {
        Parent.Invalidate();
      }
      return NewRibbonMenuItem;
    }
  }
}
