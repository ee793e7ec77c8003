/*
 * Implements an office-menu element that plays one of two roles depending on ParentMenu. With a
 * ParentMenu it is a pop-up list that stacks menu controls vertically and draws their frame,
 * separators and icon column. With a null ParentMenu it is a row inside such a list that shows a
 * caption, icon and arrow, and owns a pop-up list through ControlsList; AddRibbonMenu builds this
 * pairing, and the row forwards OpenMenu, ReOpenMenu, CloseMenu and BstgResetItemSizes to its
 * list. Sizing flows downward: SetControlMinimumSize computes a minimum, BstgResetControlsWidth
 * spreads a shared width to the rows through MinimumChildControlsWidth, and SetControlSize applies
 * it and repositions open pop-ups. Every instance is added to the shared RibbonOfficeMenuView, and
 * IsMenuShown tracks which lists are open so that opening one closes its siblings' pop-ups and
 * layout changes can move the open ones.
 */
namespace ObroVik.Design.BstgDesigner
{
	using System;
	using System.Drawing;
	using System.Drawing.Printing;
	using System.Windows.Forms;

	/// <summary>
	/// Whether an instance is a pop-up list or a row is decided only by ParentMenu being non-null,
	/// and most overrides below branch on that test first.
	/// </summary>
	public class RibbonOfficeMenuItems : BstgControl
	{
      /// <summary>
      /// Owner of this instance in the list role: a row that opens it, a split button, a gallery,
      /// or the RibbonOfficeMenuView itself for the top-level list. Null makes the instance a row.
      /// </summary>
      internal BstgControl ParentMenu;
      /// <summary>
      /// Pop-up list opened by this instance in the row role. The constructor clears it and
      /// AddRibbonMenu sets it afterwards; lists leave it null.
      /// </summary>
      internal RibbonOfficeMenuItems ControlsList;
      /// <summary>
      /// True between ShowMenu and CloseMenu on a list. Rows read it on their ControlsList to keep
      /// their highlight and to decide which pop-ups must be repositioned.
      /// </summary>
      internal Boolean IsMenuShown;
      /// <summary>
      /// Bold variant of ControlFont, created in the constructor and released in Dispose.
      /// </summary>
      private Font ControlFontBold;
      private ItemSizesEnum itemSize;

      public ItemSizesEnum ItemSize
      {
          get { return itemSize; }
          set
          {
              // Only a real change triggers the resize, so assigning the current size does
              // nothing. Minimum sizes are recomputed before widths are spread, because the widths
              // are derived from those minimums.
              if (this.itemSize != value)
              {
                  this.itemSize = value;
                  this.BstgResetItemSizes();
                  this.BstgResetControlsWidth();
              }
          }
      }

      internal void BstgResetItemSizes()
      {
          // List role: each child recomputes its minimum for the new size, this list restacks
          // them, and its Parent restacks in turn because this list's height may have changed.
          // Parent must be a BstgControl for the cast below.
          if (ParentMenu != null)
          {
              foreach (BstgControl c in this.LeftControls)
              {
                  c.SetControlMinimumSize();
              }

              this.BstgRecalcControls();
              if (this.Parent != null)
              {
                  ((BstgControl)this.Parent).BstgRecalcControls();
              }

              this.Invalidate();
          }
          else
          {
              // In the item role the call is forwarded to the pop-up list, when one is attached.
              if (this.ControlsList != null)
              {
                  this.ControlsList.BstgResetItemSizes();
              }
          }
      }
      
      protected override void FillDragAndDropDefaultsLists()
      {
          // Five menu control types go into DragAndDropShuffles, and only this type goes into
          // DragAndDropParents.
          DragAndDropShuffles.Add(typeof(RibbonOfficeMenuButton));
          DragAndDropShuffles.Add(typeof(RibbonOfficeMenuSeparator));
          DragAndDropShuffles.Add(typeof(RibbonOfficeMenuCheckBox));
          DragAndDropShuffles.Add(typeof(RibbonOfficeMenuItems));
          DragAndDropShuffles.Add(typeof(RibbonOfficeMenuGallery));
          DragAndDropParents.Add(typeof(RibbonOfficeMenuItems));
      }  

		/// <summary>
		/// parentView is required: the instance is added straight to its Controls and starts
		/// hidden, so a pop-up appears only once ShowMenu makes it visible. A row built by
		/// AddRibbonMenu is later moved into the list that holds it, since adding a control to
		/// another Controls collection removes it from the old one.
		/// </summary>
		public RibbonOfficeMenuItems(RibbonOfficeMenuView parentView, BstgControl parentMenu)
		{
         this.ParentMenu = parentMenu;
         this.ParentRibbonView = null;
         this.ParentOfficeMenuView = parentView;
	      parentView.Controls.Add(this);
         this.MinimumSize = new Size(0, 0);
         this.CaptionLeftInterspace = 35;
	      // Both fonts use the same DPI-scaled 8.5 point size; the bold one is used for large
	      // captions.
	      this.ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f));
          // Shared by all caption drawing. OnPaint switches LineAlignment to Near for helper text
          // and sets it back to Center on each paint.
          this.CurrFormat = new StringFormat();
          this.CurrFormat.Alignment = StringAlignment.Near;
          this.CurrFormat.LineAlignment = StringAlignment.Center;
          this.CurrFormat.Trimming = StringTrimming.Word;
          this.ControlFontBold = new Font("Segoe UI", this.GetFontSizeFromDpi(8.5f), FontStyle.Bold);
			this.Visible = false;
			this.HelperTextAllowed = false;

            // Assigned after ParentMenu, so BstgResetItemSizes takes the right role branch. The
            // resize runs only if Normal differs from the field's current value.
            this.ItemSize = ItemSizesEnum.Normal;

         this.IsMouseOverInvalidate = false;
         this.IsDragAndDropAllowed = false;
         this.Location = new Point(0, 0);
         this.TopControlsInterspace = 2;

         // Sizing runs last, once the fonts, format and interspaces it reads are in place.
         this.SetControlMinimumSize();
         this.SetControlSize();
         this.ControlsList = null;
		}
      
      protected override void Dispose(bool disposing)
      {
          // The attached pop-up list is a child of the shared view, not of this row, so it is
          // disposed here explicitly. Both fields are nulled so a second Dispose skips them.
          if (this.ControlsList != null)
          {
              this.ControlsList.Dispose();
              this.ControlsList = null;
          }

          if (this.ControlFontBold != null)
          {
              this.ControlFontBold.Dispose();
              this.ControlFontBold = null;
          }

          base.Dispose(disposing);
      }

      /// <summary>
      /// Captions are bold unless the row sits directly in the top-level list, whose ParentMenu is
      /// the RibbonOfficeMenuView. A row with no Parent stays bold.
      /// </summary>
      private Boolean isFontBold()
      {
          Boolean fBold = true;
          if (this.Parent != null)
          {
              RibbonOfficeMenuItems comp = this.Parent as RibbonOfficeMenuItems;
              if (comp != null && comp.ParentMenu != null && comp.ParentMenu is RibbonOfficeMenuView)
              {
                  fBold = false;
              }
          }

          return fBold;
      }

      /// <summary>
      /// Large if, in the list role, its own ItemSize or a RibbonOfficeMenuItems owner's ItemSize
      /// is Large. It is also large if its Parent list has ItemSize Large, or that list's owner is
      /// a Large RibbonOfficeMenuItems, or that list is the top-level list owned by the view.
      /// Example: a row in the top-level list is large even when every ItemSize is Normal.
      /// </summary>
      private Boolean isLargeSize()
      {
          Boolean fLarge = false;
          if (this.ParentMenu != null)
          {
              if (this.ItemSize == ItemSizesEnum.Large)
              {
                  fLarge = true;
              }
              if(this.ParentMenu is RibbonOfficeMenuItems && ((RibbonOfficeMenuItems)this.ParentMenu).ItemSize == ItemSizesEnum.Large)
              {
                  fLarge = true;
              }
          }

          if (this.Parent != null)
          {
              RibbonOfficeMenuItems comp = this.Parent as RibbonOfficeMenuItems;
              if (comp != null)
              {
                  if (comp.ItemSize == ItemSizesEnum.Large)
                  {
                      fLarge = true;
                  }
                  else if (comp.ParentMenu != null)
                  {
                      if (comp.ParentMenu is RibbonOfficeMenuItems && ((RibbonOfficeMenuItems)comp.ParentMenu).ItemSize == ItemSizesEnum.Large)
                      {
                          fLarge = true;
                      }

                      if (comp.ParentMenu is RibbonOfficeMenuView)
                      {
                          fLarge = true;
                      }
                  }

              }
          }

          return fLarge;
      }

      private Int32 GetHeightFromParent()
      {
          // Row height is scaled 22, or scaled 44 when large, plus a separately scaled 8 when
          // large and HelperText is non-empty. Example: a large row with help text at a scale of
          // one is 44 + 8 = 52.
          Int32 iHeight = Convert.ToInt32(this.GetSizeFromDpi(22f));
          if (this.isLargeSize())
          {
              iHeight = Convert.ToInt32(this.GetSizeFromDpi(44f));
              if (this.HelperText != null && this.HelperText != "")
              {
                  iHeight = iHeight + this.GetSizeFromDpiInt(8f);
              }
          }
          return iHeight;
      }

      internal override void SetControlMinimumSize()
      {            
         // List role: a floor of 30 wide by 24 high, both scaled.
         if (this.ParentMenu != null)
         {
            Int32 MinimumHeight = this.GetSizeFromDpiInt(24f);
            Int32 MinimumWidth = this.GetSizeFromDpiInt(30f);

            // IsChild turns false only for a list opened by a row of the top-level list. Such a
            // list fills the view's CenterPopupsRectangle, less scaled 2 in height and 12 in
            // width, instead of cascading to the side.
            Boolean IsChild = true;
            if (this.ParentMenu != null)
            {
               if (this.ParentMenu.Parent != null && 
                  this.ParentMenu.Parent is RibbonOfficeMenuItems && 
                  ((RibbonOfficeMenuItems)this.ParentMenu.Parent).ParentMenu is RibbonOfficeMenuView)
               {
                  IsChild = false;
               }

               if (!IsChild)
               {
                  MinimumHeight = this.ParentOfficeMenuView.CenterPopupsRectangle.Height - this.GetSizeFromDpiInt(2f);
                  MinimumWidth = this.ParentOfficeMenuView.CenterPopupsRectangle.Width - this.GetSizeFromDpiInt(12f);
               }
            }

            this.MinimumSize = new Size(MinimumWidth, MinimumHeight);
            
            // A gallery that owns such a centered list also has its ItemsContainer minimum
            // recomputed for the new area.
            if (!IsChild && this.ParentMenu != null && this.ParentMenu is RibbonOfficeMenuGallery)
            {
               ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.SetControlMinimumSize();
            }

            // BstgResetControlsWidth ends by calling SetControlSize again, which in this role can
            // only grow the size.
            this.SetControlSize();
            this.BstgResetControlsWidth();
            return;
         }

         // Row role: the width must fit the measured caption, plus helper text when large, the
         // icon column and a padding equal to necessaryMinimumHeight. The actual height comes from
         // GetHeightFromParent. Text is measured only when the row has a Parent.
         Graphics g = this.CreateGraphics();
          int necessaryMinimumHeight = this.GetSizeFromDpiInt(22f);
         SizeF CaptionSize = new SizeF(0f, 0f);
         SizeF HelperTextSize = new SizeF(0f, 0f);

         if (this.Parent != null)
         {
             if (this.isLargeSize())
             {
                 // This padding of 10 is added unscaled and only widens the minimum width.
                 necessaryMinimumHeight += 10;
                 if (this.Caption != null)
                 {
                     CaptionSize = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFontBold, this.OneLineHeight + this.GetSizeFromDpiInt(5f), this.CurrFormat);
                 }

                 if (this.HelperText != null)
                 {
                     HelperTextSize = BstgService.GetStringSizeByHeight(g, this.HelperText, this.ControlFont, this.OneLineHeight * 2 + this.GetSizeFromDpiInt(5f), this.CurrFormat);
                 }
             }
             else
             {
                 CaptionSize = BstgService.GetStringSizeByHeight(g, this.Caption, this.ControlFont, this.OneLineHeight + 5, this.CurrFormat);
             }
         }

          // Example at a scale of one: a caption 60 wide, interspace 35 and padding 22 give 60 +
          // 35 + 22 + 5 = 122, above the 82 floor. An empty helper text gives 0 + 35 + 22 = 57, so
          // 122 stays. An unparented row ends at the 82 floor.
          int necessaryMinimumWidth = Math.Max(Convert.ToInt32(CaptionSize.Width) + this.CaptionLeftInterspace + necessaryMinimumHeight + 5, this.GetSizeFromDpiInt(82f));
          necessaryMinimumWidth = Math.Max(necessaryMinimumWidth, Convert.ToInt32(HelperTextSize.Width) + this.CaptionLeftInterspace + necessaryMinimumHeight);
          this.MinimumSize = new Size(necessaryMinimumWidth, this.GetHeightFromParent());
         g.Dispose();
         
         this.SetControlSize();
      }

      internal override void SetControlSize()
      {
         // List role only grows: each dimension is the larger of the minimum and the current size,
         // so a list never shrinks here.
         if (this.ParentMenu != null)
         {
            Int32 NewWidth = Math.Max(MinimumSize.Width, this.Width);
            Int32 NewHeight = Math.Max(MinimumSize.Height, this.Height);
            this.Size = new Size(NewWidth, NewHeight);
            return;
         }

         // Row role: the width is the larger of the row's own minimum and its list's
         // MinimumChildControlsWidth, so every row in a list comes out as wide as the widest; the
         // height is exactly the minimum. Parent must be a BstgControl. ReOpenMenu then moves an
         // attached pop-up to the row's new edge.
         Int32 NewParentWidth = 0;
         if (this.Parent != null)
         {
            NewParentWidth = ((BstgControl)this.Parent).MinimumChildControlsWidth;
         }
         NewParentWidth = Math.Max(this.MinimumSize.Width, NewParentWidth);
         this.Size = new Size(NewParentWidth, this.MinimumSize.Height);
         this.Invalidate();
         this.ReOpenMenu();
      }
     
      internal Boolean IsIncludeParent(BstgControl IncludedParent)
      {
         // Lists answer false. A row answers whatever its attached list answers, and false when it
         // has none; IncludedParent is only passed on.
         if (this.ParentMenu != null)
         {
            return false;
         }

         return (this.ControlsList != null && this.ControlsList.IsIncludeParent(IncludedParent));
      }

      protected override void OnPaint(PaintEventArgs e)
      {
         // List role: a white fill and the separators, then the frame, icon column and gallery
         // divider for any list not owned directly by the view.
         if (this.ParentMenu != null)
         {
            // draw the white back
            SolidBrush b1 = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(b1, this.DisplayRectangle);
            b1.Dispose();

            // draw the separators
            Pen p = null;
            Point[] Points;
            foreach (BstgControl c in this.LeftControls)
            {
               // A captioned separator gets a full-width tinted band with grey top and bottom
               // edges and a white line just under the top. A plain one is a single grey line at
               // mid-height that starts 10 pixels in.
               if (c is RibbonOfficeMenuSeparator)
               {
                  p = new Pen(Color.FromArgb(197, 197, 197), 1);

                  if (c.Caption != null && c.Caption != "")
                  {
                     Rectangle Rect = new Rectangle(this.DisplayRectangle.Left, c.Top, this.DisplayRectangle.Width, c.Height);
                     SolidBrush b2 = new SolidBrush(Color.FromArgb(221, 231, 238));
                     e.Graphics.FillRectangle(b2, Rect);
                     if (b2 != null) 
                     { 
                        b2.Dispose(); 
                     }
                     
                     Points = new Point[2];
                     Points[0] = new Point(Rect.Left, Rect.Top);
                     Points[1] = new Point(Rect.Right, Rect.Top);
                     e.Graphics.DrawLine(p, Points[0], Points[1]);

                     Points = new Point[2];
                     Points[0] = new Point(Rect.Left, Rect.Bottom - 1);
                     Points[1] = new Point(Rect.Right, Rect.Bottom - 1);
                     e.Graphics.DrawLine(p, Points[0], Points[1]);

                     p = new Pen(Color.White, 1);
                     Points = new Point[2];
                     Points[0] = new Point(Rect.Left, Rect.Top + 1);
                     Points[1] = new Point(Rect.Right, Rect.Top + 1);
                     e.Graphics.DrawLine(p, Points[0], Points[1]);
                  }
                  else
                  {
                     Rectangle Rect = new Rectangle(this.DisplayRectangle.Left + 10, c.Top, this.DisplayRectangle.Width - 10, c.Height);
                     Points = new Point[2];
                     Points[0] = new Point(Rect.Left, c.Top + Convert.ToInt32(Rect.Height / 2));
                     Points[1] = new Point(Rect.Right, c.Top + Convert.ToInt32(Rect.Height / 2));
                     e.Graphics.DrawLine(p, Points[0], Points[1]);
                  }

                  if (p != null) { p.Dispose(); }
               }
            }

            // The border has each corner cut by two pixels. The top and bottom edges are drawn as
            // three-segment polylines, then the two sides between them; the right edge uses Right
            // - 1 because DisplayRectangle.Right lies just outside the area.
            if (!(this.ParentMenu is RibbonOfficeMenuView))
            {
               // draw border
               p = new Pen(Color.FromArgb(134, 134, 134), 1);
               Points = new Point[4];
               Points[0] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
               Points[1] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
               Points[2] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y);
               Points[3] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
               e.Graphics.DrawLines(p, Points);

               Points = new Point[4];
               Points[0] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
               Points[1] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1);
               Points[2] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1);
               Points[3] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
               e.Graphics.DrawLines(p, Points);

               Points = new Point[2];
               Points[0] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
               Points[1] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
               e.Graphics.DrawLine(p, Points[0], Points[1]);

               Points = new Point[2];
               Points[0] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
               Points[1] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
               e.Graphics.DrawLine(p, Points[0], Points[1]);

               if (p != null) { p.Dispose(); }


               // draw vertical separator
               Points = new Point[2];
               // The icon-column edge is scaled CaptionLeftInterspace minus scaled 12 plus 2, so
               // at a scale of one 35 - 12 + 2 = 25. With children the line runs two pixels lower,
               // to Bottom - 2.
               Int32 offset = GetSizeFromDpiInt(CaptionLeftInterspace) - GetSizeFromDpiInt(12f) + 2;
               Points[0] = new Point(this.DisplayRectangle.Left + offset, this.DisplayRectangle.Y + 3);
               Points[1] = new Point(this.DisplayRectangle.Left + offset, this.DisplayRectangle.Bottom - 4);

               if (this.LeftControls.Count != 0)
               {
                  Points[0] = new Point(this.DisplayRectangle.Left + offset, this.DisplayRectangle.Y + 3);
                  Points[1] = new Point(this.DisplayRectangle.Left + offset, this.DisplayRectangle.Bottom - 2);
               }

               // Normal-size lists draw and shade the icon column, except a gallery-owned list
               // with no controls of its own. Large lists have no icon column.
               if (!this.isLargeSize())
               {
                  if (!(this.ParentMenu is RibbonOfficeMenuGallery) || this.LeftControls.Count != 0)
                  {
                      p = new Pen(Color.FromArgb(197, 197, 197), 1);
                      e.Graphics.DrawLine(p, Points[0], Points[1]);

                      Rectangle Rect = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 1, offset - 2, this.DisplayRectangle.Height - 2);
                      SolidBrush b3 = new SolidBrush(Color.FromArgb(233, 238, 238));
                      e.Graphics.FillRectangle(b3, Rect);
                      if (b3 != null) 
                     { 
                        b3.Dispose(); 
                     }
                  }
               }

               // In a gallery list holding both gallery items and menu controls, a line at the
               // ItemsContainer's bottom divides the two.
               if (this.ParentMenu is RibbonOfficeMenuGallery &&
                    ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer != null &&
                    ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.ControlsCount > 0 &&
                    this.LeftControls.Count > 0)
               {
                  Points = new Point[2];
                  Points[0] = new Point(this.DisplayRectangle.Left, ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.Bottom);
                  Points[1] = new Point(this.DisplayRectangle.Right, ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.Bottom);
                  // A fresh pen in the icon column colour is used for the divider line.
                  p.Dispose();
                  p = new Pen(Color.FromArgb(197, 197, 197), 1);
                  e.Graphics.DrawLine(p, Points[0], Points[1]);
               }

               if (p != null) { p.Dispose(); }
            }
         }
         else
         {
            // draw the white back
            SolidBrush b1 = new SolidBrush(Color.White);
            // Row role: a white fill, then the highlight, icon, caption and submenu arrow.
            e.Graphics.FillRectangle(b1, this.DisplayRectangle);
            if (b1 != null) 
            { 
               b1.Dispose(); 
            }

            // The highlight stays while the row's pop-up is open, not only under the mouse, and is
            // never drawn when the row is disabled.
            if (this.IsMouseOver || (this.ControlsList != null && this.ControlsList.IsMenuShown))
            {
               if (this.EnabledState)
               {
                   System.IO.Stream illustration = null;

                   // The suffix picks the normal or large bitmap set. The left and right caps keep
                   // their scaled widths and the center is stretched across what remains.
                   string strPrefix = "normal.bmp";
                   if (isLargeSize())
                   {
                       strPrefix = "large.bmp";
                   }

                   // Paint left
                   illustration = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.left-" + strPrefix);
                   Bitmap imgBtnLeft = new System.Drawing.Bitmap(illustration);
                   Rectangle rectBtnLeft = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, GetSizeFromDpiInt(imgBtnLeft.Size.Width), this.DisplayRectangle.Height);
                   e.Graphics.DrawImage(imgBtnLeft, rectBtnLeft);
                   if (illustration != null) { illustration.Dispose(); }
                   imgBtnLeft.Dispose();

                   // Paint right
                   illustration = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.right-" + strPrefix);
                   Bitmap imgBtnRight = new System.Drawing.Bitmap(illustration);
                   Rectangle rectBtnRight = new Rectangle(this.DisplayRectangle.Right - GetSizeFromDpiInt(imgBtnRight.Size.Width), this.DisplayRectangle.Top, GetSizeFromDpiInt(imgBtnRight.Size.Width), this.DisplayRectangle.Height);
                   e.Graphics.DrawImage(imgBtnRight, rectBtnRight);
                   if (illustration != null) { illustration.Dispose(); }
                   imgBtnRight.Dispose();

                   // Paint center
                   illustration = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenuButton.center-" + strPrefix);
                   Bitmap imgBtnCenter = new System.Drawing.Bitmap(illustration);
                   // Example: a row 200 wide with caps scaled to 3 each gets a center 194 wide
                   // starting at x 3.
                   Rectangle rectBtnCenter = new Rectangle(rectBtnLeft.Right, this.DisplayRectangle.Top, this.DisplayRectangle.Width - rectBtnLeft.Width - rectBtnRight.Width, this.DisplayRectangle.Height);
                   e.Graphics.DrawImage(imgBtnCenter, rectBtnCenter);
                   if (illustration != null) { illustration.Dispose(); }
                   imgBtnCenter.Dispose();
               }
            }
         
            Rectangle rect = new Rectangle();

            // The icon is 32 or 16 scaled pixels and vertically centered, inset 7 or 4 unscaled
            // pixels. The same inset is taken twice off the caption width.
            Int32 ImageSize = 0;
            Int32 startOfCaption = 0;
            if (isLargeSize())
            {
                ImageSize = GetSizeFromDpiInt(32f);
                startOfCaption = 7;
            }
            else
            {
                ImageSize = GetSizeFromDpiInt(16f);
                startOfCaption = 4;
            }

            if (image != null)
            {
                rect = new Rectangle(this.DisplayRectangle.X + startOfCaption, (this.DisplayRectangle.Height - ImageSize) / 2, ImageSize, ImageSize);
                if (this.EnabledState)
                {
                    e.Graphics.DrawImage(image, rect);
                }
                else
                {
                    // Disabled rows draw a grayscale copy made by BstgService instead of the
                    // image.
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), rect);
                }
            }

            // Caption text starts at scaled CaptionLeftInterspace, past the icon column.
            Int32 here = GetSizeFromDpiInt(CaptionLeftInterspace);
                   
            Rectangle captionArea = new Rectangle(this.DisplayRectangle.X + here, this.DisplayRectangle.Y, this.DisplayRectangle.Width - here - startOfCaption * 2, this.GetHeightFromParent());
            SolidBrush b2;
            if (!this.EnabledState)
            {
               b2 = new SolidBrush(BstgService.NotEnabledColor);
            }
            else
            {
               b2 = new SolidBrush(Color.FromArgb(0, 21, 110));
            }

            // Reset on every paint, because the helper-text branch below leaves the shared format
            // at Near.
            this.CurrFormat.LineAlignment = StringAlignment.Center;
            
            if (this.isLargeSize())
            {
               // Large rows indent their text by another scaled 10. With help text, the bold
               // caption sits in a 10-pixel strip 5 below the top, and the help text is
               // top-aligned below it after a 3-pixel gap.
               here = here + GetSizeFromDpiInt(10f);
               if (this.HelperText != null && this.HelperText != "")
               {
                  captionArea = new Rectangle(this.DisplayRectangle.X + here, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - here - startOfCaption * 2, 10);
                  e.Graphics.DrawString(this.Caption, this.ControlFontBold, b2, captionArea, this.CurrFormat);

                  Rectangle captionArea2 = new Rectangle(this.DisplayRectangle.X + here, this.DisplayRectangle.Y + captionArea.Bottom + 3, this.DisplayRectangle.Width - here - startOfCaption * 2, this.Height - captionArea.Height - 3);
                  this.CurrFormat.LineAlignment = StringAlignment.Near;
                  e.Graphics.DrawString(this.HelperText, this.ControlFont, b2, captionArea2, this.CurrFormat);
               }
               else
               {
                  captionArea = new Rectangle(this.DisplayRectangle.X + here, this.DisplayRectangle.Y, this.DisplayRectangle.Width - here - startOfCaption * 2, this.GetHeightFromParent());
                  // Without help text the caption fills the row height, bold or regular as
                  // isFontBold decides.
                  if (this.isFontBold())
                  {
                     e.Graphics.DrawString(this.Caption, this.ControlFontBold, b2, captionArea, this.CurrFormat);
                  }
                  else
                  {
                     e.Graphics.DrawString(this.Caption, ControlFont, b2, captionArea, this.CurrFormat);
                  }
               }
            }
            else
            {
               // Normal rows shade the icon column only while not highlighted, or when disabled,
               // because the fill would otherwise paint over the hover bitmaps. The column edge is
               // scaled 12 left of the caption.
               if (!(this.IsMouseOver || (this.ControlsList != null && this.ControlsList.IsMenuShown)) || !this.EnabledState)
               {
                  Pen p = new Pen(Color.FromArgb(197, 197, 197), 1);
                  Point[] Points = new Point[2];
                  Points[0] = new Point(captionArea.Left - GetSizeFromDpiInt(12f), this.DisplayRectangle.Y);
                  Points[1] = new Point(captionArea.Left - GetSizeFromDpiInt(12f), this.DisplayRectangle.Bottom);
                  e.Graphics.DrawLine(p, Points[0], Points[1]);

                  if (p != null)
                  {
                     p.Dispose();
                  }

                  Rectangle captionBack = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, captionArea.Left - GetSizeFromDpiInt(12f), this.DisplayRectangle.Height);
                  SolidBrush b3 = new SolidBrush(Color.FromArgb(233, 238, 238));
                  e.Graphics.FillRectangle(b3, captionBack);
                  if (b3 != null) 
                  { 
                     b3.Dispose(); 
                  }
               }

               // Normal rows always use the regular font, whatever isFontBold says.
               e.Graphics.DrawString(this.Caption, this.ControlFont, b2, captionArea, this.CurrFormat);
            }
            if (b2 != null) 
            { 
               b2.Dispose(); 
            }

            // draw arrow
            System.IO.Stream illustrationStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.OfficeMenu.arrow.bmp");
            Bitmap arrow = new System.Drawing.Bitmap(illustrationStream);
            arrow.MakeTransparent(Color.Magenta);
            // Magenta is made transparent. The arrow is drawn 13 pixels from the right edge and
            // vertically centered on every row.
            rect = new Rectangle(this.DisplayRectangle.Right - 13, Convert.ToInt32((this.DisplayRectangle.Height - arrow.Height) / 2), arrow.Width, arrow.Height);
            e.Graphics.DrawImage(arrow, rect);
            arrow.Dispose();
         }
         base.OnPaint(e);
      }
      
      protected override void OnClientSizeChanged(EventArgs e)
      {
         // A resized top-level list invalidates its owning view, and a list opened by a top-level
         // row invalidates the shared view. Other lists trigger no extra repaint here.
         if (this.ParentMenu != null && this.ParentMenu is RibbonOfficeMenuView)
         {
            this.ParentMenu.Invalidate();
         }
         else
         {
            if (this.ParentMenu != null && this.ParentMenu.Parent != null && this.ParentMenu.Parent is RibbonOfficeMenuItems &&
                     ((RibbonOfficeMenuItems)this.ParentMenu.Parent).ParentMenu is RibbonOfficeMenuView)
            {
               this.ParentOfficeMenuView.Invalidate();
            }
         }
         base.OnClientSizeChanged(e);
      }

      internal Boolean IsSelectedControlInChildMenus(Boolean FirstStep)
      {
         // FirstStep searches this row's siblings in its Parent list and their pop-ups, skipping
         // this row's own pop-up but still matching this row if it is itself selected. Without
         // FirstStep it searches this row's pop-up list, its controls and their pop-ups
         // recursively. Matches are against ParentOfficeMenuView.SelectedControl.
         BstgControl ActiveControl = null;
         if (FirstStep)
         {
            ActiveControl = this.Parent as BstgControl;
         }
         else
         {
            ActiveControl = this.ControlsList;
         }

         if (ActiveControl != null)
         {
            // Only below the first level can the list itself be the selection.
            if (!FirstStep && ActiveControl == this.ParentOfficeMenuView.SelectedControl)
            {
               return true;
            }

            foreach (BstgControl c in ActiveControl.LeftControls)
            {
               if (c == this.ParentOfficeMenuView.SelectedControl)
               {
                  return true;
               }

               if (c is RibbonOfficeMenuSplitButton)
               {
                  if (FirstStep && c == this)
                  {
                     continue;
                  }

                  if (((RibbonOfficeMenuSplitButton)c).IsSelectedControlInChildMenus(false))
                  {
                     return true;
                  }
               }
               else
               {
                  if (c is RibbonOfficeMenuItems)
                  {
                     if (FirstStep && c == this)
                     {
                        continue;
                     }

                     if (((RibbonOfficeMenuItems)c).IsSelectedControlInChildMenus(false))
                     {
                        return true;
                     }
                  }
                  else
                  {
                     if (c is RibbonOfficeMenuGallery)
                     {
                        // The same skip of this control as in the branches above, written as one
                        // condition.
                        if (!FirstStep || c != this)
                        {
                           if (((RibbonOfficeMenuGallery)c).IsSelectedControlInChildMenus(false))
                           {
                              return true;
                           }
                        }
                     }
                  }
               }
            }
         }
         
         return false;
      }

      protected override void OnMouseEnter(EventArgs e)
      {
         // Hovering a row opens its pop-up only if that pop-up is closed and no sibling or sibling
         // pop-up holds the selected control. Opening would close the sibling pop-ups through
         // ShowMenu, so a pop-up showing the selection is not replaced on hover.
         if (this.ParentMenu == null && this.ControlsList != null && !this.ControlsList.IsMenuShown && !IsSelectedControlInChildMenus(true))
         {
               this.OpenMenu();
         }
         base.OnMouseEnter(e);
      }

      internal override void OpenMenu()
      {
         if (this.ControlsList != null)
         {
            this.ControlsList.ShowMenu();
         }
      }

      internal override void ReOpenMenu()
      {
         // List role: brings the list to the front, resizes it and places it as ShowMenu does,
         // then recurses into the open pop-ups of its own controls so a whole cascade follows a
         // moved row. Visible and IsMenuShown are left unchanged.
         if (this.ParentMenu != null)
         {
            this.BringToFront();
            this.SetControlMinimumSize();
            this.Invalidate();

            if (this.ParentMenu != null)
            {
               Boolean IsChild = true;
               if (this.ParentMenu.Parent != null && this.ParentMenu.Parent is RibbonOfficeMenuItems && 
                  ((RibbonOfficeMenuItems)this.ParentMenu.Parent).ParentMenu is RibbonOfficeMenuView)
               {
                  IsChild = false;
               }
               if (IsChild)
               {
                  // A side-opening pop-up maps the owner's top-right corner through screen
                  // coordinates into the shared view's client coordinates. Example: an owner 150
                  // wide puts the pop-up's top-left at the owner's point (150, 0).
                  this.Location = this.ParentOfficeMenuView.PointToClient(this.ParentMenu.PointToScreen(new Point(this.ParentMenu.Width, 0)));
               }
               else
               {
                  this.Location = new Point(this.ParentOfficeMenuView.CenterPopupsRectangle.X, this.ParentOfficeMenuView.CenterPopupsRectangle.Y);
               }
            }

            foreach (BstgControl c in this.LeftControls)
            {
               if (c is RibbonOfficeMenuSplitButton)
               {
                  if (((RibbonOfficeMenuSplitButton)c).ControlsList != null && ((RibbonOfficeMenuSplitButton)c).ControlsList.IsMenuShown)
                  {
                     ((RibbonOfficeMenuSplitButton)c).ReOpenMenu();
                  }
               }
               else if (c is RibbonOfficeMenuItems)
               {
                  if (((RibbonOfficeMenuItems)c).ControlsList != null && ((RibbonOfficeMenuItems)c).ControlsList.IsMenuShown)
                  {
                     ((RibbonOfficeMenuItems)c).ReOpenMenu();
                  }
               }
               else if (c is RibbonOfficeMenuGallery)
               {
                  if (((RibbonOfficeMenuGallery)c).ControlsList != null && ((RibbonOfficeMenuGallery)c).ControlsList.IsMenuShown)
                  {
                     ((RibbonOfficeMenuGallery)c).ReOpenMenu();
                  }
               }
            }
         }
         else
         {
            if (this.ControlsList != null)
            {
               this.ControlsList.ReOpenMenu();
            }
         }
      }
      
      internal void ShowMenu()
      {
         // Repeated calls return early while the list is shown.
         if (this.IsMenuShown)
         {
            return;
         }

         // hide the child menus if necessary
         if (this.ParentMenu != null)
         {
            // Every pop-up hanging from the rows of the list that holds the owner is closed,
            // including the owner's own, so one cascade stays open per level. This runs before
            // Visible is set, since closing the owner's pop-up sets this list's Visible to false.
            if (this.ParentMenu is RibbonOfficeMenuItems || this.ParentMenu is RibbonOfficeMenuSplitButton || this.ParentMenu is RibbonOfficeMenuGallery)
            {
               RibbonOfficeMenuItems pItemsList = this.ParentMenu.Parent as RibbonOfficeMenuItems ;
               if (pItemsList != null)
               {
                  foreach (BstgControl c in pItemsList.LeftControls)
                  {
                     if (c is RibbonOfficeMenuSplitButton)
                     {
                        ((RibbonOfficeMenuSplitButton)c).CloseMenu();
                     }

                     if (c is RibbonOfficeMenuItems)
                     {
                        ((RibbonOfficeMenuItems)c).CloseMenu();
                     }

                     if (c is RibbonOfficeMenuGallery)
                     {
                        ((RibbonOfficeMenuGallery)c).CloseMenu();
                     }
                  }
               }
            }
         }

         // Show the menu
         this.Visible = true;
         // Sizing and placement follow the same rules as ReOpenMenu; IsMenuShown goes true only
         // after they are done.
         this.BringToFront();
         this.SetControlMinimumSize();
         this.Invalidate();

         if (this.ParentMenu != null)
         {
            Boolean IsChild = true;
            if (this.ParentMenu.Parent != null && this.ParentMenu.Parent is RibbonOfficeMenuItems && 
               ((RibbonOfficeMenuItems)this.ParentMenu.Parent).ParentMenu is RibbonOfficeMenuView)
            {
               IsChild = false;
            }
            if (IsChild)
            {
               this.Location = this.ParentOfficeMenuView.PointToClient(this.ParentMenu.PointToScreen(new Point(this.ParentMenu.Width, 0)));
            }
            else
            {
               this.Location = new Point(this.ParentOfficeMenuView.CenterPopupsRectangle.X, this.ParentOfficeMenuView.CenterPopupsRectangle.Y);
            }
         }

         this.IsMenuShown = true;
      }

      internal override void CloseMenu()
      {
         // List role closes depth-first, with the descendants' pop-ups first. The owner is then
         // invalidated so its highlight can drop; the queued repaint runs after IsMenuShown turns
         // false below.
         if (this.ParentMenu != null)
         {
            // Close all child menus
            foreach (BstgControl c in this.LeftControls)
            {
               if (c is RibbonOfficeMenuSplitButton)
               {
                  ((RibbonOfficeMenuSplitButton)c).CloseMenu();
               }
               else
               {
                  if (c is RibbonOfficeMenuItems)
                  {
                     ((RibbonOfficeMenuItems)c).CloseMenu();
                  }
                  else
                  {
                     if (c is RibbonOfficeMenuGallery)
                     {
                        ((RibbonOfficeMenuGallery)c).CloseMenu();
                     }
                  }
               }
            }

            // close the self menu
            if (this.ParentMenu != null)
            {
               this.ParentMenu.Invalidate();
            }

            this.Visible = false;
            this.IsMenuShown = false;
         }
         else
         {
            // close the self menu
            if (this.ControlsList != null)
            {
               // Row role only closes its attached list.
               this.ControlsList.CloseMenu();
            }
         }
      }

      internal void OpenMenuToSelectedControl()
      {
         // Opens the chain of pop-ups leading to ParentOfficeMenuView.SelectedControl. It stops if
         // the selection is a direct child; otherwise it opens the first child whose pop-ups
         // contain the selection and continues inside that child's list. Nothing opens when the
         // selection is not below this list.
         foreach (BstgControl c in this.LeftControls)
         {
            if (c == this.ParentOfficeMenuView.SelectedControl)
            {
               return;
            }

            if (c is RibbonOfficeMenuSplitButton)
            {
               if (((RibbonOfficeMenuSplitButton)c).IsSelectedControlInChildMenus(false))
               {
                  ((RibbonOfficeMenuSplitButton)c).OpenMenu();
                  if (((RibbonOfficeMenuSplitButton)c).ControlsList != null)
                  {
                     ((RibbonOfficeMenuSplitButton)c).ControlsList.OpenMenuToSelectedControl();

                     return;
                  }
               }
            }
            else
            {
               if (c is RibbonOfficeMenuItems)
               {
                  if (((RibbonOfficeMenuItems)c).IsSelectedControlInChildMenus(false))
                  {
                     ((RibbonOfficeMenuItems)c).OpenMenu();
                     if (((RibbonOfficeMenuItems)c).ControlsList != null)
                     {
                        ((RibbonOfficeMenuItems)c).ControlsList.OpenMenuToSelectedControl();

                        return;
                     }
                  }
               }
               else
               {
                  if (c is RibbonOfficeMenuGallery)
                  {
                     if (((RibbonOfficeMenuGallery)c).IsSelectedControlInChildMenus(false))
                     {
                        ((RibbonOfficeMenuGallery)c).OpenMenu();
                        if (((RibbonOfficeMenuGallery)c).ControlsList != null)
                        {
                           ((RibbonOfficeMenuGallery)c).ControlsList.OpenMenuToSelectedControl();
                           return;
                        }
                     }
                  }
               }
            }
         }
      }
      
      internal override void BstgRecalcControls()
      {
         // Stacks visible controls top to bottom at x 2, after a gallery's ItemsContainer when
         // there is one. Example: TopControlsInterspace 2 and a container 40 high put the first
         // control at 43, and controls 22 high follow at 43, 65, 87. Hidden controls take no
         // space.
         Int32 curTop = this.TopControlsInterspace;
         if (this.ParentMenu is RibbonOfficeMenuGallery && ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer != null)
         {
            ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.Location = new Point(1, curTop);
            curTop += ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.Size.Height + 1;
         }

         foreach (BstgControl cCtrl in this.LeftControls)
         {
            if (cCtrl.Visible)
            {
               cCtrl.Location = new Point(2, curTop);
               curTop = curTop + cCtrl.Size.Height;
               // A control whose pop-up is open has it repositioned, so the pop-up tracks the
               // control's new place.
               if (cCtrl is RibbonOfficeMenuItems && ((RibbonOfficeMenuItems)cCtrl).ControlsList != null &&
                     ((RibbonOfficeMenuItems)cCtrl).ControlsList.IsMenuShown)
               {
                  ((RibbonOfficeMenuItems)cCtrl).ReOpenMenu();
               }

               if (cCtrl is RibbonOfficeMenuSplitButton && ((RibbonOfficeMenuSplitButton)cCtrl).ControlsList != null && ((RibbonOfficeMenuSplitButton)cCtrl).ControlsList.IsMenuShown)
               {
                  ((RibbonOfficeMenuSplitButton)cCtrl).ReOpenMenu();
               }

               if (cCtrl is RibbonOfficeMenuGallery && ((RibbonOfficeMenuGallery)cCtrl).ControlsList != null &&
                     ((RibbonOfficeMenuGallery)cCtrl).ControlsList.IsMenuShown)
               {
                  ((RibbonOfficeMenuGallery)cCtrl).ReOpenMenu();
               }
            }
         }
      }

      internal override void BstgResetControlsWidth()
      {
         // The shared row width from GetMinimumChildControlsWidth is raised to a gallery
         // container's minimum width. Each child then sizes itself through SetControlSize, which
         // reads MinimumChildControlsWidth, and the list sizes itself last.
         this.MinimumChildControlsWidth = this.GetMinimumChildControlsWidth();
         if (this.ParentMenu != null && this.ParentMenu is RibbonOfficeMenuGallery && ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer != null)
         {
            this.MinimumChildControlsWidth = Math.Max(this.MinimumChildControlsWidth, ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.MinimumSize.Width);
         }
         
         if (this.ParentMenu is RibbonOfficeMenuGallery && ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer != null)
         {
            ((RibbonOfficeMenuGallery)this.ParentMenu).ItemsContainer.SetControlSize();
         }

         foreach (BstgControl c in this.LeftControls)
         {
            c.SetControlSize();
         }
         this.SetControlSize();
      }
      
      public BstgControl AddRibbonOfficeMenuButton(string newCaption)
      {
         // Each Add method appends to LeftControls, which sets the stacking order, and to
         // Controls, which makes the new control a child of this list. It then restacks and
         // recomputes this list's size.
         RibbonOfficeMenuButton NewControl = new RibbonOfficeMenuButton(this.ParentOfficeMenuView);
         this.LeftControls.Add(NewControl);
         this.Controls.Add(NewControl);
         this.BstgRecalcControls();
         this.SetControlMinimumSize();
         return NewControl;
      }

      public BstgControl AddRibbonOfficeMenuSeparator(string newCaption)
      {
         RibbonOfficeMenuSeparator NewControl = new RibbonOfficeMenuSeparator(this.ParentOfficeMenuView);
         this.LeftControls.Add(NewControl);
         this.Controls.Add(NewControl);
         this.BstgRecalcControls();
         this.SetControlMinimumSize();
         return NewControl;
      }

      public BstgControl AddRibbonOfficeMenuCheckBox(string newCaption)
      {
         RibbonOfficeMenuCheckBox NewControl = new RibbonOfficeMenuCheckBox(this.ParentOfficeMenuView);
         this.LeftControls.Add(NewControl);
         this.Controls.Add(NewControl);
         this.BstgRecalcControls();
         this.SetControlMinimumSize();
         return NewControl;
      }

      public BstgControl AddRibbonMenuSplitButton(string newCaption)
      {
         RibbonOfficeMenuSplitButton NewControl = new RibbonOfficeMenuSplitButton(this.ParentOfficeMenuView);
         this.LeftControls.Add(NewControl);
         this.Controls.Add(NewControl);
         this.BstgRecalcControls();
         this.SetControlMinimumSize();
         return NewControl;
      }

      public BstgControl AddRibbonMenu(string newCaption)
      {
         // A nested menu is created with a null ParentMenu, so it takes the item role; its pop-up
         // list is attached through ControlsList.
         RibbonOfficeMenuItems NewControl = new RibbonOfficeMenuItems(this.ParentOfficeMenuView, null);
         // The pop-up list is owned by the new row and, like every instance, is placed in the
         // shared view rather than inside this list.
         NewControl.ControlsList = new RibbonOfficeMenuItems(this.ParentOfficeMenuView, NewControl);
         this.LeftControls.Add(NewControl);
         this.Controls.Add(NewControl);
         this.BstgRecalcControls();
         this.SetControlMinimumSize();
         return NewControl;
      }

      public BstgControl AddRibbonGallery(string newCaption)
      {
         RibbonOfficeMenuGallery NewControl = new RibbonOfficeMenuGallery(this.ParentOfficeMenuView);
         this.LeftControls.Add(NewControl);
         this.Controls.Add(NewControl);
         this.BstgRecalcControls();
         this.SetControlMinimumSize();
         return NewControl;
      }
   }
}
