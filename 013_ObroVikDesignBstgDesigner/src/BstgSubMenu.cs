/*
 * A menu entry that opens a child popup (ControlsList, a BstgPrimaryMenuItems) and forwards open,
 * close and re-open calls to it. Sizing follows the same steps as the other menu items: measure
 * the text, set MinimumSize, widen to the parent group's child width, repaint. It also re-opens
 * the popup so the popup follows the new size. Because the constructor sizes the control before
 * ControlsList exists, every forwarding call checks ControlsList for null. Hovering opens the
 * popup unless IsSelectedControlInChildMenus finds the view's selected control among neighbouring
 * menus. While the popup is shown, the item keeps its highlight. OnPaint draws an optional image,
 * the caption and a right-hand arrow bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner
{
    public class BstgSubMenu : BstgControl
    {
        /// <summary>
        /// Set by the constructor and set again from Parent in SetControlMinimumSize. ItemSize ==
        /// Large selects the large layout, and null or any other value selects the normal one.
        /// </summary>
        internal BstgMenuGroup ParentGroup;
        private Font ControlFontBold;
        /// <summary>
        /// The child popup this item owns. It is created at the end of the constructor and
        /// disposed, then set to null, in Dispose.
        /// </summary>
        internal BstgPrimaryMenuItems ControlsList;

        /// <summary>
        /// Adds the four menu item types to DragAndDropShuffles, and BstgMenuGroup as the only type
        /// this class adds to DragAndDropParents.
        /// </summary>
        protected override void FillDragAndDropDefaultsLists()
        {
            DragAndDropShuffles.Add(typeof(BstgMenuButton));
            DragAndDropShuffles.Add(typeof(BstgSubMenu));
            DragAndDropShuffles.Add(typeof(BstgMenuCheckBox));
            DragAndDropShuffles.Add(typeof(BstgMenuToggleButton));
            DragAndDropParents.Add(typeof(BstgMenuGroup));
        }

		/// <summary>
		/// Unlike the check box item, this constructor does not set CheckedStateAllowed.
		/// </summary>
		public BstgSubMenu(BstgView ParentView, BstgMenuGroup parentGroup)
        {
            // mandatory fields
            this.ParentBstgView = ParentView;
            this.ParentGroup = parentGroup;

            this.MinimumSize = new Size(0, 0);
            this.CaptionLeftInterspace = 35;
            this.ControlFont = new Font("Segoe UI", GetFontSizeFromDpi(8.5F));
            this.CurrFormat = new StringFormat();
            CurrFormat.Alignment = StringAlignment.Near;
            CurrFormat.LineAlignment = StringAlignment.Center;
            CurrFormat.Trimming = StringTrimming.Word;
            this.ControlFontBold = new Font("Segoe UI", GetFontSizeFromDpi(8.5F), FontStyle.Bold);
            this.IsMouseOverInvalidate = true;
            this.IsDragAndDropAllowed = true;
            this.HelperTextAllowed = true;
            this.AllowedCloseMenuIfSelected = false;
            this.EnabledStateAllowed = true;

            // in the end
            this.SetControlMinimumSize();
            // The popup is given this item as its owner.
            this.ControlsList = new BstgPrimaryMenuItems(ParentView, this);
        }

        /// <summary>
        /// The owned popup is disposed before the bold font and base.Dispose. Setting the fields to
        /// null turns a second call into a no-op for them.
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
        /// The three menu calls forward to ControlsList and do nothing while it is null, that is,
        /// during construction and after Dispose.
        /// </summary>
        internal override void ReOpenMenu()
        {
            if (ControlsList != null)
            {
                this.ControlsList.ReOpenMenu();
            }
        }

        internal override void OpenMenu()
        {
            if (ControlsList != null)
            {
                this.ControlsList.ShowMenu();
            }
        }

        internal override void CloseMenu()
        {
            if (ControlsList != null)
            {
                this.ControlsList.CloseMenu();
            }
        }

        /// <summary>
        /// With FirstStep true, the search starts from the control returned by
        /// BstgService.GetFirstIncludeParentType for BstgPrimaryMenuItems. It returns true if any
        /// other item in a group there is the view's SelectedControl. It also returns true if a
        /// nested search of a sibling BstgSubMenu finds it; this item's own popup is skipped. With
        /// FirstStep false, it scans this popup. Top-level controls, group children and,
        /// recursively, nested submenus all count as a match.
        /// </summary>
        internal bool IsSelectedControlInChildMenus(bool FirstStep)
        {
            BstgControl parentControl = null;
            if (FirstStep)
            {
                List<Type> sl2 = new List<Type>();
                sl2.Add(typeof(BstgPrimaryMenuItems));
                parentControl = BstgService.GetFirstIncludeParentType(this, sl2);
            }
            else
            {
                parentControl = ControlsList;
            }
            if (parentControl != null)
            {
                foreach (BstgControl ctrl1 in parentControl.LeftControls)
                {
                    // A top-level control of the popup counts only on nested steps. On the first
                    // step, only items inside groups are compared.
                    if (ctrl1 == this.ParentBstgView.SelectedControl && !FirstStep)
                    {
                        return true;
                    }
                    if (ctrl1 is BstgMenuGroup)
                    {
                        foreach (BstgControl ctrl2 in ctrl1.LeftControls)
                        {
                            // On the first step, this item being selected does not count.
                            if (ctrl2 == this.ParentBstgView.SelectedControl & FirstStep && ctrl2 != this)
                            {
                                return true;
                            }
                            if (ctrl2 == this.ParentBstgView.SelectedControl && !FirstStep)
                            {
                                return true;
                            }
                            if (ctrl2 is BstgSubMenu)
                            {
                                // On the first step, this item's own popup is not searched. Only
                                // sibling submenus are searched.
                                if (!FirstStep || ctrl2 != this)
                                {
                                    if (((BstgSubMenu)ctrl2).IsSelectedControlInChildMenus(false))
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

        /// <summary>
        /// Opens the popup on hover only if it is not already shown and the first-step search finds
        /// no selected control. ControlsList is used without a null check.
        /// </summary>
        protected override void OnMouseEnter(System.EventArgs e)
        {
            if (!this.ControlsList.IsMenuShown && !IsSelectedControlInChildMenus(true))
            {
                this.OpenMenu();
            }
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Row height: scaled 22 in the normal layout, scaled 44 in the large one, plus a scaled 8
        /// when HelperText is non-empty.
        /// </summary>
        private int GetHeightFromParent()
        {
            int InteralHeight = Convert.ToInt32(GetSizeFromDpi(22));
            if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
            {
                InteralHeight = Convert.ToInt32(GetSizeFromDpi(44));
                if (this.HelperText != null && this.HelperText != "")
                {
                    InteralHeight = InteralHeight + GetSizeFromDpiInt(8);
                }
            }
            return InteralHeight;
        }

        /// <summary>
        /// Width is the largest of three values: caption width + CaptionLeftInterspace + j, the
        /// scaled 82 floor, and helper width + CaptionLeftInterspace + j. For example, a caption 70
        /// wide with j = 22 + 10 in the large layout gives 70 + 35 + 32 = 137.
        /// </summary>
        internal override void SetControlMinimumSize()
        {
            Graphics g = this.CreateGraphics();
            int j = GetSizeFromDpiInt(22);
            SizeF s = new SizeF();
            SizeF shk = new SizeF(0, 0);
            if (this.Parent != null)
            {
                // Re-read from Parent. A parent that is not a BstgMenuGroup makes this null and
                // gives the normal layout.
                this.ParentGroup = this.Parent as BstgMenuGroup;
                if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
                {
                    j += 10;
                    if (this.Caption != null)
                    {
                        // The large layout measures the caption bold on one line and the helper
                        // text over up to two lines, each capped at a scaled 5 extra.
                        s = BstgService.GetStringSizeByHeight(g, Caption, this.ControlFontBold, this.OneLineHeight + GetSizeFromDpiInt(5), this.CurrFormat);
                    }
                    if (this.HelperText != null)
                    {
                        shk = BstgService.GetStringSizeByHeight(g, HelperText, ControlFont, OneLineHeight * 2 + GetSizeFromDpiInt(5), CurrFormat);
                    }
                }
                else
                {
                    // In the normal layout, 5 is added to OneLineHeight unscaled. The check box
                    // item scales this value.
                    s = BstgService.GetStringSizeByHeight(g, Caption, this.ControlFont, this.OneLineHeight + 5, this.CurrFormat);
                }
            }

            int ww = Math.Max(Convert.ToInt32(s.Width) + CaptionLeftInterspace + j, GetSizeFromDpiInt(82));
            ww = Math.Max(ww, Convert.ToInt32(shk.Width) + CaptionLeftInterspace + j);
            this.MinimumSize = new Size(ww, GetHeightFromParent());

            g.Dispose();
            this.SetControlSize();
        }

        /// <summary>
        /// Width is the larger of MinimumSize.Width and the parent's MinimumChildControlsWidth, and
        /// height comes from MinimumSize. ReOpenMenu then runs after every resize so the open popup
        /// follows the new size.
        /// </summary>
        internal override void SetControlSize()
        {
            int MinimumChildControlsWidth1 = 0;
            if (this.Parent != null)
            {
                MinimumChildControlsWidth1 = (this.Parent as BstgControl).MinimumChildControlsWidth;
            }

            MinimumChildControlsWidth1 = Math.Max(this.MinimumSize.Width, MinimumChildControlsWidth1);
            Size NewSize = new Size(MinimumChildControlsWidth1, this.MinimumSize.Height);
            this.Size = NewSize;

            this.Invalidate();

            this.ReOpenMenu();
        }

        /// <summary>
        /// Asks ControlsList about the given control. Returns false when there is no popup.
        /// </summary>
        public bool IsIncludeParent(BstgControl IncludedParent)
        {
            if (ControlsList != null)
            {
                return ControlsList.IsIncludeParent(IncludedParent);
            }
            return false;
        }

        /// <summary>
        /// Paint order: background, highlight, optional image, caption, arrow, then base.OnPaint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush bo = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(bo, this.DisplayRectangle);
            if (bo != null)
            {
                bo.Dispose();
            }

            // The highlight also stays while the popup is shown, not only under the mouse.
            // Disabled items never get it.
            if ((this.IsMouseOver || ControlsList.IsMenuShown) && EnabledState)
            {
                Color c1 = Color.FromArgb(254, 228, 134);
                Color cc = Color.FromArgb(243, 207, 85);
                Color c2 = Color.FromArgb(255, 255, 255);
                SolidBrush b = new SolidBrush(c1);

                Rectangle rect_internal = new Rectangle(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y + 2, this.DisplayRectangle.Width - 4, this.DisplayRectangle.Height - 4);
                e.Graphics.FillRectangle(b, rect_internal);

                int chh = Convert.ToInt32(this.DisplayRectangle.Height / 3.5);

                LinearGradientBrush gr = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - chh - 1, this.DisplayRectangle.Width, chh + 1), c1, c2, LinearGradientMode.Vertical);
                Rectangle rect_gr1 = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Bottom - chh, this.DisplayRectangle.Width, chh);
                e.Graphics.FillRectangle(gr, rect_gr1);
                gr = new LinearGradientBrush(new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, chh + 1), Color.FromArgb(254, 240, 185), c1, LinearGradientMode.Vertical);
                rect_gr1 = new Rectangle(this.DisplayRectangle.Left, this.DisplayRectangle.Top, this.DisplayRectangle.Width, chh);
                e.Graphics.FillRectangle(gr, rect_gr1);

                Pen skv = new Pen(cc, 1);
                Point[] pt = new Point[9];
                pt[0] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
                pt[1] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y);
                pt[2] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
                pt[3] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
                pt[4] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1);
                pt[5] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1);
                pt[6] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
                pt[7] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
                pt[8] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
                e.Graphics.DrawLines(skv, pt);
                skv = new Pen(c2, 1);
                pt = new Point[9];
                pt[0] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
                pt[1] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Y + 1);
                pt[2] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Y + 3);
                pt[3] = new Point(this.DisplayRectangle.Right - 2, this.DisplayRectangle.Bottom - 4);
                pt[4] = new Point(this.DisplayRectangle.Right - 4, this.DisplayRectangle.Bottom - 2);
                pt[5] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Bottom - 2);
                pt[6] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Bottom - 4);
                pt[7] = new Point(this.DisplayRectangle.X + 1, this.DisplayRectangle.Y + 3);
                pt[8] = new Point(this.DisplayRectangle.X + 3, this.DisplayRectangle.Y + 1);
                e.Graphics.DrawLines(skv, pt);

                if (b != null)
                {
                    b.Dispose();
                }
                if (gr != null)
                {
                    gr.Dispose();
                }
                if (skv != null)
                {
                    skv.Dispose();
                }
            }

            Rectangle internal_rect_img = new Rectangle();
            int iw = 0;
            int jw = 0;
            // iw is the scaled square image size: 32 for large items, 16 for normal ones. jw is
            // the unscaled left offset. 2 × jw is also the text's right margin.
            if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
            {
                iw = GetSizeFromDpiInt(32);
                jw = 7;
            }
            else
            {
                iw = GetSizeFromDpiInt(16);
                jw = 4;
            }
            if (image != null)
            {
                // The image is centred vertically: a 44-high row with a 32 image gives a top of
                // (44 - 32) / 2 = 6. It is drawn through ConvertToGrayscale when disabled.
                internal_rect_img = new Rectangle(this.DisplayRectangle.X + jw, (this.DisplayRectangle.Height - iw) / 2, iw, iw);
                if (EnabledState)
                {
                    e.Graphics.DrawImage(image, internal_rect_img);
                }
                else
                {
                    e.Graphics.DrawImage(BstgService.ConvertToGrayscale(image), internal_rect_img);
                }
            }

            int InternalCaptionLeftInterspace = GetSizeFromDpiInt(CaptionLeftInterspace);

            Rectangle internal_rect = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - jw * 2, this.GetHeightFromParent());

            SolidBrush b_up;
            if (!EnabledState)
            {
                b_up = new SolidBrush(BstgService.NotEnabledColor);
            }
            else
            {
                b_up = new SolidBrush(Color.FromArgb(59, 59, 59));
            }
            // CurrFormat is shared. The helper-text branch leaves it at Near, so it is reset to
            // Center on every paint.
            CurrFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            if (ParentGroup != null && ParentGroup.ItemSize == ObroVik.Design.BstgDesigner.ItemSizesEnum.Large)
            {
                InternalCaptionLeftInterspace += GetSizeFromDpiInt(10);
                if (this.HelperText != null && this.HelperText != "")
                {
                    // The caption gets a 10-high band 5 below the top, and the helper text starts
                    // 3 below it. With Y = 0, that puts the helper text at 18 with height Height -
                    // 13.
                    internal_rect = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y + 5, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - jw * 2, 10);
                    e.Graphics.DrawString(this.Caption, this.ControlFontBold, b_up, internal_rect, CurrFormat);
                    Rectangle internal_rect2 = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y + internal_rect.Bottom + 3, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - jw * 2, this.Height - internal_rect.Height - 3);
                    CurrFormat.LineAlignment = System.Drawing.StringAlignment.Near;
                    e.Graphics.DrawString(HelperText, ControlFont, b_up, internal_rect2, CurrFormat);
                }
                else
                {
                    internal_rect = new Rectangle(this.DisplayRectangle.X + InternalCaptionLeftInterspace, this.DisplayRectangle.Y, this.DisplayRectangle.Width - InternalCaptionLeftInterspace - jw * 2, this.GetHeightFromParent());
                    e.Graphics.DrawString(this.Caption, this.ControlFontBold, b_up, internal_rect, this.CurrFormat);
                }
            }
            else
            {
                // This reads as (not hovered and popup not shown) or disabled. The vertical rule
                // is hidden only while an enabled item is highlighted.
                if (!IsMouseOver && !ControlsList.IsMenuShown || !EnabledState)
                {
                    Pen p = new Pen(Color.FromArgb(226, 228, 231), 1);
                    Point[] pt = new Point[2];
                    pt[0] = new Point(internal_rect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Y);
                    pt[1] = new Point(internal_rect.Left - GetSizeFromDpiInt(12), this.DisplayRectangle.Bottom);
                    e.Graphics.DrawLine(p, pt[0], pt[1]);
                    if (p != null)
                    {
                        p.Dispose();
                    }
                }
                e.Graphics.DrawString(this.Caption, this.ControlFont, b_up, internal_rect, this.CurrFormat);
            }
            if (b_up != null)
            {
                b_up.Dispose();
            }

            // The arrow bitmap is reloaded on each paint, made transparent on magenta and disposed
            // after drawing.
            Bitmap b_arrow = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.BstgSubMenu.arrow.bmp"));
            b_arrow.MakeTransparent(Color.Magenta);

            // Placed 13 unscaled pixels from the right edge and centred vertically at the bitmap's
            // own unscaled size.
            Rectangle rect_bitmap = new Rectangle(this.DisplayRectangle.Right - 13, Convert.ToInt32((this.DisplayRectangle.Height - b_arrow.Height) / 2), b_arrow.Width, b_arrow.Height);
            e.Graphics.DrawImage(b_arrow, rect_bitmap);
            b_arrow.Dispose();

            base.OnPaint(e);
        }

        /// <summary>
        /// Adds a group to the child popup and returns the new control from ControlsList. There is
        /// no null check, so it needs a live ControlsList.
        /// </summary>
        public BstgControl AddBstgMenuGroup(string newCaption)
        {
            return ControlsList.AddBstgMenuGroup(newCaption);
        }
    }
}
