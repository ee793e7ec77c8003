/*
 * Draws the thin dark marker that shows where a dragged control would be dropped inside a
 * BstgView. The marker is itself a BstgControl that lives in the view's Controls and stays hidden
 * until ShowInPoint places and sizes it; Close hides it again. ShowInPoint takes the mouse
 * position in screen coordinates and converts it into the parent's client space to pick the gap.
 * The chosen point is then mapped back through the screen into the view's client space, because
 * the marker is a child of the view and not of the target parent. ShownForControl and
 * ShownForParent hold the last target until Close clears them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary> 
	/// BstgDragDropLine 
	/// </summary>
    public class BstgDragDropLine : BstgControl
    {
		#region Internal members

        /// <summary> 
        /// If line is shown
        /// </summary> 
        internal bool IsMenuShown;

        /// <summary> 
        /// Line is shown for this control
        /// </summary> 
		internal BstgControl ShownForControl;

        /// <summary> 
        /// Line parent control
        /// </summary> 
		internal BstgControl ShownForParent;

		#region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentView">parent BstgControl</param>
		internal BstgDragDropLine(BstgView parentView)
		{
			// The marker is added to the view and not to a target parent, so one marker can be
			// placed over any nested control once coordinates are converted.
			ParentBstgView = parentView;
			parentView.Controls.Add(this);
			Visible = false;
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = false;
			Location = new Point(0, 0);

			// Gives the initial 1 x 2 size; ShowInPoint later resizes it through
			// SetWidthToControl.
			SetControlMinimumSize();
			SetControlSize();
		}

		#endregion

        /// <summary>
        /// Shows drag and drop line for control
        /// </summary>
        /// <param name="inPointControl">control showed for (in point/on top of)</param>
        /// <param name="ParentControl">parent control</param>
        /// <param name="MouseLocation">location of mouse now</param>
        internal void ShowInPoint(BstgControl inPointControl, BstgControl ParentControl, Point MouseLocation)
		{
			Point newLocation = new Point(0, 1);
			// MouseLocation is expected in screen coordinates; after this line it is relative to
			// the parent's client area.
			MouseLocation = ParentControl.PointToClient(MouseLocation);

			//last space
			if (inPointControl == ParentControl)
			{
				// Dropping onto the parent itself means the gap after its children. newHeight
				// starts at the top of the parent's content area, chosen by parent type, and is
				// then moved down past the children that lie above the mouse.
				int newHeight = 0;
				Rectangle dispRect;
				int X = 1;
				if (ParentControl is BstgFirstColumn)
				{
					dispRect = ParentControl.DisplayRectangle;
					newHeight = dispRect.Y + 18 + (ParentControl as BstgFirstColumn).GetTitleHeight();
				}
				else if (ParentControl is BstgMenuGroup) newHeight = (ParentControl as BstgMenuGroup).CaptionHeight;
				else if (ParentControl is BstgTaskFormGroup)
				{
					dispRect = (ParentControl as BstgTaskFormGroup).ControlsRectangle;
					newHeight = dispRect.Top;
				}
				else if (ParentControl is BstgTaskFormGroupCategory)
				{
					dispRect = (ParentControl as BstgTaskFormGroupCategory).ControlsRectangle;
					newHeight = dispRect.Top;
				}
				else if (ParentControl is BstgTaskGroup)
				{
					dispRect = (ParentControl as BstgTaskGroup).ControlsRectangle;
					newHeight = dispRect.Top;
				}
				else if (ParentControl is BstgTaskGroupCategory)
				{
					dispRect = (ParentControl as BstgTaskGroupCategory).ControlsRectangle;
					newHeight = dispRect.Top;
				}
				else newHeight = ParentControl.TopControlsInterspace;
				
				// In a horizontal container the marker stands 5 px right of X. X ends at the Right
				// of the last child, in LeftControls order, that lies left of the mouse, and stays
				// 1 when no child does.
				if (ParentControl is BstgLayoutContainer && (ParentControl as BstgLayoutContainer).ChildrenLayout == ChildrenLayoutEnum.Horizontal)
				{
					foreach (BstgControl ctrl in ParentControl.LeftControls)
					{	
						if (MouseLocation.X > ctrl.Right)
							X = ctrl.Right;
					}
					newLocation = ParentControl.PointToScreen(new Point(X + 5, newHeight));
				}
				else
				{
					// Example: children with bottoms 20, 40 and 60 and the mouse at Y 45 give
					// newHeight 40, so the line sits under the second child; the last matching
					// child in list order wins.
					foreach (BstgControl ctrl in ParentControl.LeftControls)
					{
						if (MouseLocation.Y > ctrl.Bottom)
							newHeight = ctrl.Bottom;
					}
					newLocation = ParentControl.PointToScreen(new Point(ParentControl.LeftControlsInterspace, newHeight));
				}
				// Screen point back into the view's client space, where the marker lives.
				newLocation = ParentBstgView.PointToClient(newLocation);
				SetWidthToControl(ParentControl);
			}
				//into one of the existing controls
			else
			{
				// Dropping onto an existing child puts the marker on that child's top-left corner,
				// or 5 px left of its left edge when the container is horizontal.
				newLocation = ParentControl.PointToScreen(inPointControl.Location);
				if (ParentControl is BstgLayoutContainer && (ParentControl as BstgLayoutContainer).ChildrenLayout == ChildrenLayoutEnum.Horizontal)
				{
					newLocation = ParentControl.PointToScreen(new Point(inPointControl.Location.X - 5, inPointControl.Location.Y));
				}
				newLocation = ParentBstgView.PointToClient(newLocation);
				SetWidthToControl(ParentControl);
			}
			// The marker is shown, moved and raised above the view's other children, and then the
			// target pair is recorded.
			Visible = true;
			Location = newLocation;
			BringToFront();
			ShownForControl = inPointControl;
			ShownForParent = ParentControl;
		}

		/// <summary>
		/// Close drag and drop line
		/// </summary>
		internal void Close()
		{
			// Targets are cleared together with hiding, so they are set only between a ShowInPoint
			// and the next Close.
			Visible = false;
			ShownForControl = null;
			ShownForParent = null;
		}
		
		/// <summary>
		/// Sets line width to a control width
		/// </summary>
		/// <param name="WidthControl">given control</param>
		internal void SetWidthToControl(BstgControl WidthControl)
		{
			// By default the marker is a 2 px line as wide as the control less its left
			// interspace, e.g. width 200 and interspace 10 give 190 x 2. A BstgView uses its left
			// panel width instead, and a horizontal container turns the marker into a 2 px wide
			// bar of the container's full height.
			int Width = WidthControl.Width - WidthControl.LeftControlsInterspace;
			int Height = 2;
			if (WidthControl is BstgView)
			{
				Width = (WidthControl as BstgView).LeftPanelRectangle.Width;
			}
			else if (WidthControl is BstgLayoutContainer && (WidthControl as BstgLayoutContainer).ChildrenLayout == ChildrenLayoutEnum.Horizontal)
			{
				Width = 2;
				Height = WidthControl.Height;
			}
			Size = new Size(Width, Height);
			Invalidate();
		}

		#endregion

		#region BstgControl Overrided members

		/// <summary>
		/// Sets minimum control size (i.e. Size with no caption)
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			// Smallest marker size: one pixel wide and two high, the same thickness that
			// SetWidthToControl uses.
			MinimumSize = new Size(1, 2);
		}
		

		/// <summary>
		/// Sets control size
		/// </summary>
		internal override void SetControlSize()
		{
            Size = MinimumSize;
		}

		/// <summary>
		/// Custom paint
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Alpha 200 of 255 gives a mostly opaque black band; the brush is disposed after each
			// paint.
			SolidBrush b = new SolidBrush(Color.FromArgb(200, Color.Black));
			e.Graphics.FillRectangle(b, this.DisplayRectangle);
			b.Dispose();
		}

		#endregion
	}
}
