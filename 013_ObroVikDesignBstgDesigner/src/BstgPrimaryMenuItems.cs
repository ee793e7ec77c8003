/*
 * Provides the dropdown panel of a primary menu or submenu: a hidden child of the view that holds
 * BstgMenuGroup children stacked vertically. ShowMenu closes submenus in the enclosing dropdown's
 * groups, then sizes the panel and places it under a primary menu or to the right of any other
 * parent. CloseMenu first closes the submenus inside its own groups. IsMenuShown holds the open
 * state, and the parent button reads it to choose its look and to toggle. Minimum width follows
 * the parent primary menu's width, and each size change resets the groups' widths.
 */
namespace ObroVik.Design.BstgDesigner {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Text;
    using System.Windows.Forms;


    public class BstgPrimaryMenuItems : BstgControl
    {
        /// <summary>
        /// Button that owns this dropdown; it decides the placement and, for a primary menu, the
        /// minimum width.
        /// </summary>
        internal BstgControl ParentMenu;
        /// <summary>
        /// Set only at the end of ShowMenu and CloseMenu; ShowMenu returns early while it is true.
        /// </summary>
        internal bool IsMenuShown;

        /// <summary>
        /// Added to the view's Controls rather than to the parent button, so the panel can extend
        /// past the button's bounds; it starts hidden.
        /// </summary>
        internal BstgPrimaryMenuItems(BstgView parentView, BstgControl parentMenu) {
            ParentBstgView = parentView;
            parentView.Controls.Add(this);
            this.Visible = false;

            this.ParentMenu = parentMenu;
            this.IsMouseOverInvalidate = false;
            this.IsDragAndDropAllowed = false;

            this.Location = new Point(0, 0);

            // BstgRecalcControls places the first child at this offset from the top.
            this.TopControlsInterspace = 2;

            this.SetControlMinimumSize();
            this.SetControlSize();
        }

        /// <summary>
        /// Height is 24 DPI units. Width is 30 DPI units, or the parent primary menu's width plus
        /// 17; a parent 82 px wide gives 99. The size and the groups' widths are then reset to
        /// match.
        /// </summary>
        internal override void SetControlMinimumSize() {
            Int32 borderTriangleLen = GetSizeFromDpiInt(24);

            Int32 minimumDx = GetSizeFromDpiInt(30);

            if(ParentMenu != null && ParentMenu is BstgPrimaryMenu) {
                minimumDx = ParentMenu.Width + 17;
            }
            MinimumSize = new Size(minimumDx, borderTriangleLen);
            SetControlSize();
            BstgResetControlsWidth();
        }

        internal override void SetControlSize() {
            this.Size = this.MinimumSize;
        }


        /// <summary>
        /// True when the argument is this dropdown, one of its groups, or something a group reports
        /// through its own IsIncludeParent. Only BstgMenuGroup children are searched.
        /// </summary>
        internal bool IsIncludeParent(BstgControl IncludedParent) {
            if(this == IncludedParent) {
                return true;
            }

            foreach(BstgControl currControl in LeftControls) {
                if(currControl is BstgMenuGroup) {
                    if(currControl == IncludedParent) {
                        return true;
                    }
                    if((currControl as BstgMenuGroup).IsIncludeParent(IncludedParent)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// White fill, gray frame with cut corners, and a vertical separator 26 DPI units from the
        /// left edge.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            SolidBrush myBrush = new SolidBrush(Color.White);

            // рисуем белый фон в основном компоненте
            e.Graphics.FillRectangle(myBrush, this.DisplayRectangle);

            // прорисовка границы
            myBrush.Dispose();

            Point[] pts;
            Pen myPen = new Pen(Color.FromArgb(167, 171, 176), 1);
            pts = new Point[] {new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2),
                                            new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y),
                                            new Point(this.DisplayRectangle.Right-3, this.DisplayRectangle.Y),
                                            new Point(this.DisplayRectangle.Right-1, this.DisplayRectangle.Y+2)};
            e.Graphics.DrawLines(myPen, pts);

            pts = new Point[] {new Point(this.DisplayRectangle.Right-1, this.DisplayRectangle.Bottom - 3),
                                            new Point(this.DisplayRectangle.Right-3, this.DisplayRectangle.Bottom - 1),
                                            new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom -1),
                                            new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom-3) };
            e.Graphics.DrawLines(myPen, pts);
            pts = new Point[] {new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y+2),
                                            new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom-3) };
            e.Graphics.DrawLine(myPen, pts[0], pts[1]);
            pts = new Point[] {new Point(this.DisplayRectangle.Right-1, this.DisplayRectangle.Y+2),
                                            new Point(this.DisplayRectangle.Right-1, this.DisplayRectangle.Bottom-3) };
            e.Graphics.DrawLine(myPen, pts[0], pts[1]);
            if(myPen != null) {
                myPen.Dispose();
            }

            pts = new Point[] {new Point(0, 0),
                               new Point(0, 0) };

            int dx = GetSizeFromDpiInt(26);
            pts[0] = new Point(this.DisplayRectangle.Left + dx, this.DisplayRectangle.Y + 3);
            pts[1] = new Point(this.DisplayRectangle.Left + dx, this.DisplayRectangle.Bottom - 4);

            // With at least one group, the separator runs two pixels further down.
            if(LeftControls.Count != 0) {
                pts[0] = new Point(this.DisplayRectangle.Left + dx, this.DisplayRectangle.Y + 3);
                pts[1] = new Point(this.DisplayRectangle.Left + dx, this.DisplayRectangle.Bottom - 2);
            }
            myPen = new Pen(Color.FromArgb(226, 228, 231), 1);
            e.Graphics.DrawLine(myPen, pts[0], pts[1]);
            if(myPen != null) {
                myPen.Dispose();
            }
        }

        /// <summary>
        /// Moves and resizes the panel the same way ShowMenu does without changing visibility or
        /// IsMenuShown. It then re-opens the open submenus in its groups, so nested panels follow.
        /// </summary>
        internal override void ReOpenMenu() {
            this.BringToFront();
            this.SetControlMinimumSize();
            this.Invalidate();

            if(ParentMenu is BstgPrimaryMenu) {
                // Converts the point (0, Height-3) of the button to view coordinates, so the panel
                // overlaps the bottom of the button by three pixels.
                this.Location = ParentBstgView.PointToClient(ParentMenu.PointToScreen(new Point(0, ParentMenu.Height - 3)));
            } else {
                // Submenu panels open at the top-right corner of their parent.
                this.Location = ParentBstgView.PointToClient(ParentMenu.PointToScreen(new Point(ParentMenu.Width, 0)));
            }
            foreach(BstgControl childControl in LeftControls) {
                if(childControl is BstgMenuGroup) {
                    foreach(BstgControl childLevel2 in childControl.LeftControls) {
                        if(childLevel2 is BstgSubMenu && (childLevel2 as BstgSubMenu).ControlsList != null && (childLevel2 as BstgSubMenu).ControlsList.IsMenuShown) {
                            (childLevel2 as BstgSubMenu).ReOpenMenu();
                        }
                    }
                }
            }
        }

        internal void ShowMenu() {
            if(this.IsMenuShown) {
                return;
            }

            // If the helper returns an enclosing dropdown, every submenu inside that dropdown's
            // groups is closed before this panel appears.
            List<Type> includedTypeList = new List<Type>();
            includedTypeList.Add(typeof(BstgPrimaryMenuItems));

            var firstParent = BstgService.GetFirstIncludeParentTypeNotThis(this, includedTypeList);
            if(firstParent != null) {
                foreach(BstgControl childControl in firstParent.LeftControls) {
                    if(childControl is BstgMenuGroup) {
                        foreach(BstgControl childLevel2 in childControl.LeftControls) {
                            if(childLevel2 is BstgSubMenu) {
                                (childLevel2 as BstgSubMenu).CloseMenu();
                            }
                        }
                    }
                }
            }

            // The panel is made visible and raised before it is sized and placed; IsMenuShown is
            // set only after that.
            this.Visible = true;
            this.BringToFront();

            this.SetControlMinimumSize();
            this.Invalidate();

            if(ParentMenu is BstgPrimaryMenu) {
                this.Location = ParentBstgView.PointToClient(ParentMenu.PointToScreen(new Point(0, ParentMenu.Height - 3)));
            } else {
                this.Location = ParentBstgView.PointToClient(ParentMenu.PointToScreen(new Point(ParentMenu.Width, 0)));
            }

            IsMenuShown = true;
        }

        /// <summary>
        /// Nested submenus close first, through their own CloseMenu. The parent button is then
        /// repainted so it drops the open-state look.
        /// </summary>
        internal override void CloseMenu() {
            foreach(BstgControl childControl in LeftControls) {
                if(childControl is BstgMenuGroup) {
                    foreach(BstgControl childLevel2 in childControl.LeftControls) {
                        if(childLevel2 is BstgSubMenu) {
                            (childLevel2 as BstgSubMenu).CloseMenu();
                        }
                    }
                }
            }
            if(ParentMenu != null) {
                ParentMenu.Invalidate();
            }

            this.Visible = false;

            IsMenuShown = false;
        }

        /// <summary>
        /// Stops if the selected control is one of this panel's groups. A selected submenu inside a
        /// group is opened and the search stops. A submenu whose descendants hold the selection is
        /// opened and searched in turn, and the loop goes on afterwards.
        /// </summary>
        internal void OpenMenuToSelectedControl() {
            foreach(BstgControl childControl in LeftControls) {
                if(childControl == ParentBstgView.SelectedControl) {
                    return;
                }
                
                if(childControl is BstgMenuGroup) {
                    foreach(BstgControl childControl2 in childControl.LeftControls) {
                        if(childControl2 == ParentBstgView.SelectedControl) {
                            if(childControl2 is BstgSubMenu) {
                                (childControl2 as BstgSubMenu).OpenMenu();
                            }
                            return;
                        }
                        if(childControl2 is BstgSubMenu && (childControl2 as BstgSubMenu).IsSelectedControlInChildMenus(false)) {
                            (childControl2 as BstgSubMenu).OpenMenu();
                            if((childControl2 as BstgSubMenu).ControlsList != null) {
                                (childControl2 as BstgSubMenu).ControlsList.OpenMenuToSelectedControl();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stacks visible children at x = 2, starting at TopControlsInterspace. Hidden children
        /// take no space. Heights 30 and 40 give y = 2 and y = 32.
        /// </summary>
        internal override void BstgRecalcControls() {
            int currTop = this.TopControlsInterspace;
            foreach(BstgControl childControl in LeftControls) {
                if(childControl.Visible) {
                    childControl.Location = new Point(2, currTop);
                    currTop += childControl.Size.Height;
                }
            }
        }

        
        /// <summary>
        /// The group goes into LeftControls for layout and into Controls so that it is shown.
        /// Layout and size are then recomputed; the first group also triggers a repaint because the
        /// separator length depends on whether any groups exist.
        /// </summary>
        public BstgControl AddBstgMenuGroup(string newCaption) {
            BstgMenuGroup newMenuGroup = new BstgMenuGroup(ParentBstgView);
            LeftControls.Add(newMenuGroup);
            this.Controls.Add(newMenuGroup);
            BstgRecalcControls();
            SetControlMinimumSize();

            if(LeftControls.Count == 1) {
                this.Invalidate();
            }

            return newMenuGroup;
        }

        /// <summary>
        /// Computes MinimumChildControlsWidth first, so each group's SetControlSize can use it,
        /// then resizes the panel itself.
        /// </summary>
        internal override void BstgResetControlsWidth() {
            MinimumChildControlsWidth = GetMinimumChildControlsWidth();

            foreach(BstgControl currLocalChild in this.LeftControls) {
                currLocalChild.SetControlSize();
            }
            this.SetControlSize();
        }
    }
}
