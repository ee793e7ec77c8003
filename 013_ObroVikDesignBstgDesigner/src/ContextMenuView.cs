/*
 * Hosts a tree of designer controls as the root of a scrollable context-menu editor. It owns the
 * top-level MainItems popup, tracks the selected control, exposes notification events, and moves
 * controls when one is dropped onto another. The view sets itself as its own
 * ParentContextMenuView, so child controls reach the events and AddedControls through that
 * reference. Selection changes pass through the cancellable BstgBeforeSelectedChanged event. Each
 * move in BstgChangeControlPos except attaching a control from AddedControls first raises the
 * cancellable BstgBeforeControlChangedPosition, then edits LeftControls and recalculates layout
 * and minimum sizes of the parents it touched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace ObroVik.Design.BstgDesigner
{
	[System.Runtime.InteropServices.ComVisible(false)]
	[System.ComponentModel.ToolboxItem(false)]
	public class ContextMenuView : BstgControl 
	{
		#region internal fields

		/// <summary>
		/// Controls not yet placed in the tree; BstgChangeControlPos takes a control out of this
		/// list and attaches it under the drop target instead of swapping or reparenting it.
		/// </summary>
		internal List<BstgControl> AddedControls = new List<BstgControl>();
		internal int OccupiedID = int.MinValue;
		internal BstgCustomContextMenu CustomContextMenu = null;
		internal BstgControl LastCheckedLeftControl = null;
		internal BstgDragDropLine DragDropLine = null;
		internal bool ResetActivated = false;
		internal BstgControl LatestOpenedMenu = null;

		#endregion

		#region public fields

		public bool EnableDragAndDrop = false;
		public bool EnableCustomContextMenu = false;
		public bool EnableDragAndDropPreviewLine = true;
		public CommandBarPopupItems MainItems;
		public bool EnableDPIScaling = true;

		#endregion

		#region events

		public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged; //Selected Control will be changed

		public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded;
		/// <summary>
		/// Each Raise method checks for subscribers first, since invoking a null event delegate
		/// would throw; the sender is always this view.
		/// </summary>
		internal void RaiseBstgBeforeControlAdded(BstgControlAddedEventArgs e)
		{
			if (BstgBeforeControlAdded != null)
				BstgBeforeControlAdded(this, e);
		}

		public event BstgAfterControlAdded_EventHandler BstgAfterControlAdded;
		internal void RaiseBstgAfterControlAdded(BstgControlAddedEventArgs e)
		{
			if (BstgAfterControlAdded != null)
				BstgAfterControlAdded(this, e);
		}

		public event BstgBeforeControlRemoved_EventHandler BstgBeforeControlRemoved;
		internal void RaiseBstgBeforeControlRemoved(BstgBeforeControlRemovedEventArgs e)
		{
			if (BstgBeforeControlRemoved != null)
				BstgBeforeControlRemoved(this, e);
		}

		public event BstgBeforeControlMoved_EventHandler BstgBeforeControlMoved;
		internal void RaiseBstgBeforeControlMoved(BstgBeforeControlMovedEventArgs e)
		{
			if (BstgBeforeControlMoved != null)
				BstgBeforeControlMoved(this, e);
		}

		public event BstgBeforeControlChangedPosition_EventHandler BstgBeforeControlChangedPosition;
		internal void RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionEventArgs e)
		{
			if (BstgBeforeControlChangedPosition != null)
				BstgBeforeControlChangedPosition(this, e);
		}

		public event BstgControlDoubleClicked_EventHandler BstgControlDoubleClicked;
		internal void RaiseBstgControlDoubleClicked(BstgControlDoubleClickedEventArgs e)
		{
			if (BstgControlDoubleClicked != null)
				BstgControlDoubleClicked(this, e);
		}

        public event BstgControlRightMouseButtonUp_EventHandler BstgControlRightMouseButtonUp;
        internal void RaiseBstgControlRightMouseButtonUp(BstgControlRightMouseButtonUpEventArgs e) {
            if (BstgControlRightMouseButtonUp != null)
                BstgControlRightMouseButtonUp(this, e);
        }

		#endregion

		#region properties

		BstgOfficeThemeStyleEnum officeStyle = BstgOfficeThemeStyleEnum.Blue;
		/// <summary>
		/// Repaints each control in LeftControls, so a theme or application change shows on direct
		/// children as well as on the view itself.
		/// </summary>
		private void InvalidateLeftControls()
		{
			foreach (BstgControl control in this.LeftControls)
				control.Invalidate();
		}
		public BstgOfficeThemeStyleEnum OfficeStyle 
		{
			get { return officeStyle; }
			// Assigning the current value returns early with no repaint, so the constructor's
			// assignments of the default Blue and Word values change nothing beyond the field
			// initialisers.
			set
			{
				if (officeStyle == value)
					return;
				officeStyle = value;
				this.Invalidate();
				InvalidateLeftControls();
			}
		}

		BstgOfficeApplicationStyleEnum officeApplication = BstgOfficeApplicationStyleEnum.Word;
		public BstgOfficeApplicationStyleEnum OfficeApplication
		{
			get { return officeApplication; }
			set
			{
				if (officeApplication == value)
					return;
				officeApplication = value;
				this.Invalidate();
				InvalidateLeftControls();
			}
		}

		bool updateControlsSizes = false;
		internal bool UpdateControlsSizes
		{
			get { return updateControlsSizes; }
			// Setting true when the flag was false makes each BstgTab among LeftControls resize
			// its columns; other child types are left alone.
			set
			{
				if (value == updateControlsSizes)
					return;
				if (updateControlsSizes)
					return;
				updateControlsSizes = value;
				if (updateControlsSizes)
				{
					foreach (BstgControl control in this.LeftControls)
						if (control is BstgTab)
							(control as BstgTab).ResizeColums();
				}
			}
		}

		/// <summary>
		/// EndUpdate drives the tab column resize through the UpdateControlsSizes setter.
		/// </summary>
		public void BeginUpdate()
		{
			UpdateControlsSizes = false;
		}
		public void EndUpdate()
		{
			UpdateControlsSizes = true;
		}

		BstgControl selectedControl = null;
		public BstgControl SelectedControl
		{
			get { return selectedControl; }
			// Handlers see the view itself, not MainItems, as the candidate: MainItems is swapped
			// for this before the event and back afterwards. Example: assigning MainItems raises
			// the event with this and, unless cancelled, stores MainItems. A cancelled change
			// keeps the old selection and repaints nothing.
			set
			{
				BstgControl ctrlPrev = selectedControl;
				if (ctrlPrev != value)
				{
					if (value == this.MainItems)
						value = this;
					if (this.BstgBeforeSelectedChanged != null)
					{
						string report = "";
						BstgBeforeSelectedChangedEventArgs ev = new BstgBeforeSelectedChangedEventArgs(value, report);
						this.BstgBeforeSelectedChanged(this, ev);
						if (ev.Cancel)
							return;
					}
					if (value == this)
						value = this.MainItems;
					selectedControl = value;
					// The previous control is repainted so its selected look is cleared.
					if (ctrlPrev != null)
						ctrlPrev.Invalidate();
					// Selecting null only clears the selection, so there is nothing new to repaint.
					if (selectedControl != null)
						selectedControl.Invalidate();
				}
			}
		}
		#endregion

		#region Constructor, Destructor

		public ContextMenuView() : base()
		{
			this.CustomContextMenu = null;
			this.DragDropLine = null;
			this.OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
			this.OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
			// Making the view its own ParentContextMenuView lets code that raises events through
			// that reference work for the root as well as for children.
			this.ParentContextMenuView = this;
			this.IsDragAndDropAllowed = false;
			this.AutoScroll = true;
			// The base constructor's first resize comes before MainItems exists; OnSizeChanged
			// skips it until then.
			this.MainItems = new CommandBarPopupItems(this, this);
			// MainItems is made selectable so it can become SelectedControl.
			this.MainItems.IsSelectedAllowed = true;
			this.MainItems.ShowMenu();
		}

		/// <summary>
		/// Releases the custom context menu and the drag-drop line, nulling each field so a
		/// repeated Dispose skips them; base.Dispose runs after the try block whatever those calls
		/// do.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (CustomContextMenu != null)
				{
					this.CustomContextMenu.Dispose();
					this.CustomContextMenu = null;
				}
				if (DragDropLine != null)
				{
					DragDropLine.Dispose();
					DragDropLine = null;
				}
			}
			catch {}
			base.Dispose(disposing);
		}
		#endregion

		#region protected Methods
		protected override void FillDragAndDropDefaultsLists()
		{

		}
		/// <summary>
		/// Scrolling and wheel moves repaint the whole view, since OnPaint fills the visible
		/// DisplayRectangle.
		/// </summary>
		protected override void OnScroll(ScrollEventArgs se)
		{
			this.Invalidate();
			base.OnScroll(se);
		}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			this.Invalidate();
			base.OnMouseWheel(e);
		}
		/// <summary>
		/// Paints only a white fill over DisplayRectangle and skips the base paint; the brush is
		/// disposed after use.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush brush = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(brush, this.DisplayRectangle);
			if (brush != null)
				brush.Dispose();
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			if (MainItems != null)
				MainItems.SetControlMinimumSize();
			base.OnSizeChanged(e);
		}
		#endregion

		#region internal Methods
		/// <summary>
		/// Moves ChangedControl relative to the drop target NewControl. Cases, in order: a control
		/// still in AddedControls is attached under NewControl; a swap when NewControl's type is in
		/// DragAndDropShuffles and newIndex is -555; a reparent when NewControl's type is in
		/// DragAndDropParents; otherwise a parent found by BstgService. A null NewControl, a
		/// cancelled event or any exception ends the move early.
		/// </summary>
		internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl, Point NewPoint, int newIndex)
		{
			bool needDel;
			BstgControl oldParent, Parent;
			int oldChildIndex, childIndex;
			try
			{
				// Layout stays suspended for the whole move; the finally block resumes it on every
				// exit, including early returns and caught exceptions.
				this.SuspendLayout();
				if (NewControl == null)
					return;

				if (this.ParentContextMenuView != null)
				{
					// This path adds the control both to LeftControls and to the WinForms Controls
					// collection and raises no position event.
					if (this.ParentContextMenuView.AddedControls.Contains(ChangedControl))
					{
						this.ParentContextMenuView.AddedControls.Remove(ChangedControl);
						NewControl.LeftControls.Add(ChangedControl);
						NewControl.Controls.Add(ChangedControl);
						NewControl.BstgRecalcControls();
						NewControl.SetControlMinimumSize();
						NewControl.Invalidate();
						ChangedControl.SetControlMinimumSize();
						ChangedControl.SetControlSize();
						NewControl.BstgResetControlsWidth();
						return;
					}
				}
				#region Exchange controls

				if (ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType()) && newIndex == -555)
				{
					// Same parent: the control is reordered within one LeftControls list.
					if (ChangedControl.Parent == NewControl.Parent)
					{
						Parent = NewControl.Parent as BstgControl;
						childIndex = 0;
						oldChildIndex = 0;
						if (Parent != null)
						{
							childIndex = Parent.LeftControls.IndexOf(NewControl);
							oldChildIndex = Parent.LeftControls.IndexOf(ChangedControl);
						}
						BstgBeforeControlChangedPositionEventArgs ev1 = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, Parent, childIndex);
						if (this.ParentContextMenuView != null)
							this.ParentContextMenuView.RaiseBstgBeforeControlChangedPosition(ev1);
						if (ev1.Cancel)
							return;
						// Removing the old entry shifts later items left, so a target after the
						// old position moves down one. Example: in [A,B,C,D], moving A onto C
						// gives childIndex 2 and oldChildIndex 0; after removal [B,C,D] and
						// childIndex 1, the result is [B,A,C,D], so A lands just before C.
						if (childIndex > oldChildIndex)
							childIndex--;
						if (Parent != null)
						{
							Parent.LeftControls.RemoveAt(oldChildIndex);
							Parent.LeftControls.Insert(childIndex, ChangedControl);
							Parent.BstgRecalcControls();
							Parent.SetControlMinimumSize();
						}
						return;
					}
					else
					{
						// Different parents: ChangedControl leaves its own parent and is inserted
						// into NewControl's parent at NewControl's index, ahead of NewControl;
						// both parents then recalculate.
						oldParent = NewControl.Parent as BstgControl;
						Parent = ChangedControl.Parent as BstgControl;
						childIndex = 0;
						oldChildIndex = 0;
						if (oldParent != null)
							childIndex = oldParent.LeftControls.IndexOf(NewControl);
						if (Parent != null)
							Parent.LeftControls.IndexOf(ChangedControl);
						BstgBeforeControlChangedPositionEventArgs ev2 = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, oldParent, childIndex);
						if (this.ParentContextMenuView != null)
							this.ParentContextMenuView.RaiseBstgBeforeControlChangedPosition(ev2);
						if (ev2.Cancel)
							return;
						if (Parent != null)
							Parent.LeftControls.Remove(ChangedControl);
						if (oldParent != null)
						{
							ChangedControl.Parent = oldParent;
							oldParent.LeftControls.Insert(childIndex, ChangedControl);
							oldParent.BstgRecalcControls();
							oldParent.SetControlMinimumSize();
						}

						if (Parent != null)
						{
							Parent.BstgRecalcControls();
							Parent.SetControlMinimumSize();
						}
						ChangedControl.SetControlSize();

					}
				}
				#endregion #Exchange controls
				#region Changed to parent

				else if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
				{
					// Any newIndex other than -555 is used directly as the insert position; with
					// -555 the index is computed from the drop point.
					needDel = (newIndex != -555) ? true : false;
					if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
					{
						oldParent = NewControl;
						Parent = ChangedControl.Parent as BstgControl;
						int index = 0;
						if (needDel)
						{
							index = newIndex;
						}
						else
						{
							if (oldParent != null)
							{
								// NewPoint is converted to oldParent's client coordinates, and the
								// index becomes one past the last child whose Bottom lies above
								// the point. Example: child bottoms 20, 40, 60 and Y 45 give index
								// 2, between the second and third child.
								Point screenPoint = oldParent.PointToClient(NewPoint);
								index = 0;
								foreach (BstgControl ctrol in oldParent.LeftControls)
								{
									if (ctrol.Bottom < screenPoint.Y)
										index = oldParent.LeftControls.IndexOf(ctrol) + 1;
									if (screenPoint.Y < ctrol.Bottom)
										break;
								}
							}
						}

						BstgBeforeControlChangedPositionEventArgs ev3 = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, oldParent, index);
						if (this.ParentContextMenuView != null)
							this.ParentContextMenuView.RaiseBstgBeforeControlChangedPosition(ev3);
						if (ev3.Cancel)
							return;
						ChangedControl.Parent = NewControl;

						if (Parent != null)
							Parent.LeftControls.Remove(ChangedControl);

						if (oldParent != null)
						{
							// Clamping to Count keeps Insert in range when a caller passes an
							// index past the end.
							if (index > oldParent.LeftControls.Count)
								index = oldParent.LeftControls.Count;
							oldParent.LeftControls.Insert(index, ChangedControl);
							// ChangedControl's minimum size is refreshed only when it belongs to
							// an office menu view.
							if (ChangedControl.ParentOfficeMenuView != null)
								ChangedControl.SetControlMinimumSize();

							oldParent.BstgRecalcControls();
							oldParent.SetControlMinimumSize();
						}

						if (Parent != null)
						{
							Parent.BstgRecalcControls();
							Parent.SetControlMinimumSize();
						}
						ChangedControl.SetControlSize();
					}
					else
					{
						// NewControl's own type is not an allowed parent here; only the
						// point-based case (-555) continues, with the target parent and reference
						// control found by BstgService.
						if (needDel)
							return;
						oldParent = BstgService.GetFirstIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
						Parent = ChangedControl.Parent as BstgControl;
						BstgControl TmpCtrol = BstgService.GetPreviousControlIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
						childIndex = 0;
						if (oldParent != null)
							childIndex = oldParent.LeftControls.IndexOf(TmpCtrol);
						if (Parent != null)
							Parent.LeftControls.IndexOf(ChangedControl);
						BstgBeforeControlChangedPositionEventArgs ev4 = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, oldParent, childIndex);
						if (this.ParentContextMenuView != null)
							this.ParentContextMenuView.RaiseBstgBeforeControlChangedPosition(ev4);
						if (ev4.Cancel)
							return;

						if (Parent != null)
							Parent.LeftControls.Remove(ChangedControl);
						// ChangedControl is reassigned to oldParent only when the reference
						// control sits under a different parent.
						if (TmpCtrol.Parent != ChangedControl.Parent)
							ChangedControl.Parent = oldParent;

						if (oldParent != null)
						{
							if (childIndex > oldParent.LeftControls.Count)
								childIndex--;
							oldParent.LeftControls.Insert(childIndex, ChangedControl);
						}

						ChangedControl.SetControlSize();

						if (oldParent != null)
						{
							oldParent.BstgRecalcControls();
							oldParent.SetControlMinimumSize();
						}
						if (Parent != null)
						{
							Parent.BstgRecalcControls();
							Parent.SetControlMinimumSize();
						}
					}
				}
				#endregion #Changed to parent
				return;
			}
			catch { return; }
			finally
			{
				this.ResumeLayout();
			}
		}
		#endregion

	}
}
