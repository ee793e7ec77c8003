/*
 * Draws the insertion marker that shows where a dragged control would land in the ribbon designer.
 * ShowInPoint takes the control under the cursor, its container and the cursor's screen position.
 * It works out a point in the container's coordinates and maps it through screen coordinates into
 * the client area of the owning RibbonTabView. SetWidthToControl then sizes the marker as a
 * 2-pixel-high or 2-pixel-wide bar, depending on the container type. ShownForControl and
 * ShownForParent hold the current target until Close clears them, and a drop that lands on the
 * marker itself is passed on to the control beneath it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
    public class RibbonTabDragDropLine : BstgControl
    {

        #region Fields

        internal bool IsMenuShown;

        internal BstgControl ShownForControl;
        internal BstgControl ShownForParent;

        #endregion

        /// <summary>
        /// Adding itself to the view's Controls makes Location a point in the view's client area,
        /// which is the space ShowInPoint converts its result into; it starts hidden and with hover
        /// repaints and IsDragAndDropAllowed off.
        /// </summary>
        internal RibbonTabDragDropLine(RibbonTabView parentView)
        {
            this.ParentRibbonTabView = parentView;
            parentView.Controls.Add(this);
            this.Visible = false;
            IsMouseOverInvalidate = false;
            IsDragAndDropAllowed = false;
            this.Location = new Point(0, 0);

            SetControlMinimumSize();
            SetControlSize();
        }

        #region RibbonTabDragDropLine Will Set To Point

        /// <summary>
        /// When inPointControl is the container itself, the cursor is over empty space in it, so
        /// the position is searched among the container's children by cursor coordinates. Otherwise
        /// the marker goes to that child's top-left corner. Either way, the result ends in the
        /// view's client coordinates.
        /// </summary>
        internal void ShowInPoint(BstgControl inPointControl, BstgControl ParentControl, Point MouseLocation)
        {
            Point currRelativeLocation = new Point(0, 1);
            // The caller passes a screen position, while child bounds used in the hit tests below
            // are in the container's client coordinates.
            MouseLocation = ParentControl.PointToClient(MouseLocation);

            if (inPointControl == ParentControl)
            {
                // In the view, menu, section and picker/gallery branches the point is built as new
                // Point(currYPoint, currXPoint), so there currYPoint is the horizontal offset and
                // currXPoint the vertical one; the group branch uses them the other way round.
                int currXPoint = 0;
                int currYPoint = 1;
                if (ParentControl is RibbonTabView)
                {
                    Rectangle vBottomRectangle = (ParentControl as RibbonTabView).BottomRectangle;
                    currXPoint = vBottomRectangle.Y;
                    // The marker sits after the last child whose right edge is left of the cursor:
                    // with right edges 40, 90 and 150 and a cursor at X 100 it lands at X 90, and
                    // a cursor left of all children keeps the start value 1.
                    foreach (BstgControl bstgControl in ParentControl.LeftControls)
                    {
                        if (MouseLocation.X > bstgControl.Right) currYPoint = bstgControl.Right;
                    }
                    currRelativeLocation = ParentControl.PointToScreen(new Point(currYPoint, currXPoint));
                    SetWidthToControl(ParentControl, inPointControl);
                }

                else if (ParentControl is RibbonTabMenuItems)
                {
                    // Y becomes the bottom of the last child above the cursor, or 0 when the
                    // cursor is above every child.
                    foreach (BstgControl bstgControl in ParentControl.LeftControls)
                    {
                        if (MouseLocation.Y > bstgControl.Bottom) currXPoint = bstgControl.Bottom;
                    }

                    currRelativeLocation = ParentControl.PointToScreen(new Point(currYPoint, currXPoint));
                    SetWidthToControl(ParentControl, inPointControl);
                }

                else if (ParentControl is RibbonTabMenuSection)
                {
                    // Same search as for menu items, but the default Y is the scaled caption
                    // height, so a top insertion point sits below the caption.
                    currXPoint = GetSizeFromDpiInt((ParentControl as RibbonTabMenuSection).CaptionHeight);
                    foreach (BstgControl bstgControl in ParentControl.LeftControls)
                    {
                        if (MouseLocation.Y > bstgControl.Bottom) currXPoint = bstgControl.Bottom;
                    }

                    currRelativeLocation = ParentControl.PointToScreen(new Point(currYPoint, currXPoint));
                    SetWidthToControl(ParentControl, inPointControl);
                }

                else if (ParentControl is RibbonTabColorPicker || ParentControl is RibbonTabGallery)
                {
                    BstgControl inPointControled = null;
                    int bordersIndent = 0;
                    int columns = 10;
                    if (ParentControl is RibbonTabColorPicker)
                    {
                        bordersIndent = GetSizeFromDpiInt((ParentControl as RibbonTabColorPicker).BordersIndent);
                        // columns is capped at the child count, so a single short row ends at its
                        // last item; with no children it is 0 and the loop below does not run.
                        columns = (ParentControl.ControlsCount < (ParentControl as RibbonTabColorPicker).Columns) ? ParentControl.ControlsCount : (ParentControl as RibbonTabColorPicker).Columns;
                    }
                    else if (ParentControl is RibbonTabGallery)
                    {
                        bordersIndent = GetSizeFromDpiInt((ParentControl as RibbonTabGallery).BordersIndent);
                        columns = (ParentControl.ControlsCount < (ParentControl as RibbonTabGallery).Columns) ? ParentControl.ControlsCount : (ParentControl as RibbonTabGallery).Columns;
                    }

                    // Walks the grid in row order with currColumn counting 1..columns. The first
                    // child at or right of the cursor, in a row band running from bordersIndent
                    // above its top to its bottom, becomes the target.
                    int currColumn = 1;
                    foreach (BstgControl bstgControl in ParentControl.LeftControls)
                    {
                        if (bstgControl.Left >= MouseLocation.X && bstgControl.Top - bordersIndent <= MouseLocation.Y && bstgControl.Bottom >= MouseLocation.Y)
                        {
                            inPointControled = bstgControl; break;
                        }
                        else if (currColumn == columns && bstgControl.Top - bordersIndent <= MouseLocation.Y && bstgControl.Bottom >= MouseLocation.Y)
                        {
                            // Cursor past the last child of its row: with columns 4 this picks the
                            // fifth child, so the marker shows at the start of the next row; if
                            // there is no next child, the search goes on.
                            int olderIndex = ParentControl.LeftControls.IndexOf(bstgControl);
                            if (olderIndex + 1 < ParentControl.LeftControls.Count)
                            {
                                inPointControled = ParentControl.LeftControls[olderIndex + 1];
                                break;
                            }
                        }
                        if (currColumn >= columns) currColumn = 1;
                        else currColumn += 1;
                    }

                    // No target: the marker goes just right of the last child, or near the
                    // top-left of the display area when the container is empty.
                    if (inPointControled == null)
                    {
                        if (ParentControl.ControlsCount > 0)
                        {
                            inPointControled = ParentControl.LeftControls[ParentControl.LeftControls.Count - 1];
                            currYPoint = inPointControled.Right + Convert.ToInt32(bordersIndent/2) + 1;
                            currXPoint = inPointControled.Top;
                        }
                        else
                        {
                            currYPoint = Convert.ToInt32(GetSizeFromDpiInt(bordersIndent)/2) + 1;
                            Rectangle pointViewRectangle = ParentControl.DisplayRectangle;
                            currXPoint = pointViewRectangle.Y + GetSizeFromDpiInt(bordersIndent);
                        }
                        SetWidthToControl(ParentControl, inPointControled);
                    }
                    else
                    {
                        // Just left of the target by half of GetSizeFromDpiInt(bordersIndent) plus
                        // one pixel, so the bar falls in the gap before the item.
                        currYPoint = inPointControled.Left - Convert.ToInt32(GetSizeFromDpiInt(bordersIndent)/2) - 1;
                        currXPoint = inPointControled.Top;
                        SetWidthToControl(ParentControl, inPointControl);
                    }
                    currRelativeLocation = ParentControl.PointToScreen(new Point(currYPoint, currXPoint));
                }
                else if (ParentControl is RibbonTabGroup || ParentControl is RibbonTabGroupSection)
                {
                    BstgControl inPointControled = null;
                    int currCol = 0;

                    // The first child whose top is at or below the cursor and whose horizontal
                    // span contains it becomes the target; currCol counts children in the current
                    // column, and ShouldMoveToNextColumn says whether this child closes the
                    // column.
                    foreach (BstgControl bstgControl in ParentControl.LeftControls)
                    {
                        if (bstgControl.Top >= MouseLocation.Y && bstgControl.Left <= MouseLocation.X && bstgControl.Right >= MouseLocation.X)
                        {
                            inPointControled = bstgControl;
                            break;
                        }
                        else
                        {
                            currCol++;
                            bool shouldMoveToNextColumn = false;
                            if (ParentControl is RibbonTabGroup)
                                shouldMoveToNextColumn = (ParentControl as RibbonTabGroup).ShouldMoveToNextColumn(bstgControl, currCol);

                            else if (ParentControl is RibbonTabGroupSection)
                                shouldMoveToNextColumn = (ParentControl as RibbonTabGroupSection).ShouldMoveToNextColumn(bstgControl, currCol);

                            if (shouldMoveToNextColumn)
                            {
                                // Cursor below the last child of a column and within its span: the
                                // first child of the next column becomes the target.
                                if ((MouseLocation.X >= bstgControl.Left && MouseLocation.X <= bstgControl.Right) &&
                                    MouseLocation.Y > bstgControl.Bottom)
                                {
                                    int oldIndex = ParentControl.LeftControls.IndexOf(bstgControl) + 1;
                                    if (oldIndex < ParentControl.ControlsCount)
                                    {
                                        inPointControled = ParentControl.LeftControls[oldIndex];
                                        break;
                                    }
                                }
                                currCol = 0;
                            }
                        }
                    }

                    if (inPointControled == null)
                    {
                        if (ParentControl.ControlsCount > 0)
                        {
                            inPointControled = ParentControl.LeftControls[ParentControl.LeftControls.Count - 1];
                            // These item kinds get a vertical marker (see SetWidthToControl) just
                            // right of the last item; other items get a horizontal one along its
                            // bottom edge.
                            if (inPointControled.DisplayMode == RibbonTabDisplayMode.Image32AndCaption ||
                                inPointControled is RibbonTabGalleryButton ||
                                inPointControled is RibbonTabGroupSection)
                            {
                                currXPoint = inPointControled.Right + 1;
                                currYPoint = inPointControled.Top;
                            }
                            else
                            {
                                currXPoint = inPointControled.Left;
                                currYPoint = inPointControled.Bottom;
                            }
                            SetWidthToControl(ParentControl, inPointControled);
                        }
                        else
                        {
                            // Empty group or section: the marker sits at (1, 1) and is sized
                            // against the container, since inPointControl is the container here.
                            currXPoint = 1;
                            currYPoint = 1;
                            SetWidthToControl(ParentControl, inPointControl);
                        }
                    }
                    else
                    {
                        SetWidthToControl(ParentControl, inPointControled);
                        currXPoint = inPointControled.Left;
                        currYPoint = inPointControled.Top;
                    }
                    currRelativeLocation = ParentControl.PointToScreen(new Point(currXPoint, currYPoint));
                }

                // Every same-control branch ends here: the screen point is mapped into the view,
                // which owns the marker.
                currRelativeLocation = ParentRibbonTabView.PointToClient(currRelativeLocation);

            }
            else
            {
                currRelativeLocation = ParentControl.PointToScreen(inPointControl.Location);
                currRelativeLocation = ParentRibbonTabView.PointToClient(currRelativeLocation);

                // Per-container offsets: up 1 pixel in the view, up 2 for a vertical marker in a
                // group, and left by half the scaled border indent plus 1 in pickers and
                // galleries, as in the empty-space case.
                if (ParentControl is RibbonTabView)
                {
                    currRelativeLocation = new Point(currRelativeLocation.X, currRelativeLocation.Y - 1);
                }

                else if (ParentControl is RibbonTabGroup)
                {
                    if (inPointControl.DisplayMode == RibbonTabDisplayMode.Image32AndCaption ||
                        inPointControl is RibbonTabGalleryButton ||
                        inPointControl is RibbonTabGroupSection)
                    {
                        currRelativeLocation = new Point(currRelativeLocation.X, currRelativeLocation.Y - 2);
                    }
                }

                else if (ParentControl is RibbonTabColorPicker)
                {
                    currRelativeLocation = new Point(currRelativeLocation.X - Convert.ToInt32(GetSizeFromDpiInt((ParentControl as RibbonTabColorPicker).BordersIndent)/2) - 1, currRelativeLocation.Y);
                }
                else if (ParentControl is RibbonTabGallery)
                {
                    currRelativeLocation =
                    new Point(currRelativeLocation.X - Convert.ToInt32(GetSizeFromDpiInt((ParentControl as RibbonTabGallery).BordersIndent)/2) - 1, currRelativeLocation.Y);
                }

                SetWidthToControl(ParentControl, inPointControl);
            }

            this.Visible = true;
            this.Location = currRelativeLocation;
            // Brings the bar above the designer controls it overlaps in the view.
            this.BringToFront();

            ShownForControl = inPointControl;
            ShownForParent = ParentControl;
        }

        #endregion

        #region RibbonTabDragDropLine Close

        /// <summary>
        /// Hides the marker and drops its target; size and location stay as they were.
        /// </summary>
        internal void Close()
        {
            this.Visible = false;
            ShownForControl = null;
            ShownForParent = null;
        }

        #endregion

        #region void SetWidthToControl (RibbonTabDragDropLine Size)

        /// <summary>
        /// The default is a horizontal bar 2 pixels high spanning the container's width minus
        /// LeftControlsInterspace; the type checks turn it into a 2-pixel-wide vertical bar or an
        /// item-wide horizontal one. inPointControl is read only for group, group-section and strip
        /// containers.
        /// </summary>
        internal void SetWidthToControl(BstgControl WidthControl, BstgControl inPointControl)
        {
            int currWidth = WidthControl.Width - WidthControl.LeftControlsInterspace;
            int currHeigth = 2;

            if (WidthControl is RibbonTabView)
            {
                currWidth = 2;
                currHeigth = (WidthControl as RibbonTabView).BottomRectangle.Height;
            }
            else if (WidthControl is RibbonTabGroup)
            {
                // The vertical-or-horizontal choice matches the one ShowInPoint makes for the same
                // item kinds.
                if (inPointControl.DisplayMode == RibbonTabDisplayMode.Image32AndCaption ||
                    inPointControl is RibbonTabGalleryButton ||
                    inPointControl is RibbonTabGroupSection)
                {
                    currWidth = 2;
                    currHeigth = inPointControl.Height;
                }
                else
                {
                    currHeigth = 2;
                    currWidth = inPointControl.Width;
                }
            }
            else if (WidthControl is RibbonTabColorPicker)
            {
                currWidth = 2;
                currHeigth = GetSizeFromDpiInt(13);
            }
            else if (WidthControl is RibbonTabGallery)
            {
                currWidth = 2;
                // The bar covers a gallery row: with a scale factor of 1 and ElementSize.Height 48
                // it is 48 + 6 + 4 = 58 pixels.
                currHeigth = GetSizeFromDpiInt((WidthControl as RibbonTabGallery).ElementSize.Height) +
                    (GetSizeFromDpiInt(3) * 2) + (GetSizeFromDpiInt(2) * 2);
            }
            else if (WidthControl is RibbonTabGroupSection)
            {
                currWidth = inPointControl.Width;
                currHeigth = 2;
            }
            else if (WidthControl is RibbonTabStrip)
            {
                currWidth = 2;
                currHeigth = inPointControl.Height;
            }

            this.Size = new Size(currWidth, currHeigth);

            this.Invalidate();
        }

        #endregion

        internal override void SetControlMinimumSize()
        {
            // Smallest bar; ShowInPoint resizes it before each showing.
            MinimumSize = new Size(1, 2);
        }

        internal override void SetControlSize()
        {
            this.Size = this.MinimumSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            SolidBrush currSolidBrush = new SolidBrush(Color.FromArgb(51, 102, 153));
            e.Graphics.FillRectangle(currSolidBrush, this.DisplayRectangle);
            currSolidBrush.Dispose();
        }

        #region Events

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            // Accepting Move keeps the drag cursor valid while the pointer is over the bar.
            drgevent.Effect = DragDropEffects.Move;
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            Close();
            Point dropPoint = ParentRibbonTabView.PointToClient(new Point(drgevent.X, drgevent.Y));

            // Moving the bar off the drop point stops GetChildAtPoint, which does not skip hidden
            // children by default, from returning the bar instead of the control beneath it.
            this.Location = new Point(0, 0);
            Control dragDropedTo = ParentRibbonTabView.GetChildAtPoint(dropPoint);
            if (dragDropedTo == null)
                dragDropedTo = ParentRibbonTabView;
            if (dragDropedTo != null && dragDropedTo is BstgControl)
            {
                // DragEventArgs takes screen coordinates, so the point is mapped back before the
                // drop is re-raised on the target with the original data, key state and effects.
                Point pointScreen = ParentRibbonTabView.PointToScreen(dropPoint);
                (dragDropedTo as BstgControl).RaizeOnDragDrop(new DragEventArgs(drgevent.Data, drgevent.KeyState, pointScreen.X, pointScreen.Y, drgevent.AllowedEffect, drgevent.Effect));
            }
        }

        #endregion

    }
}
