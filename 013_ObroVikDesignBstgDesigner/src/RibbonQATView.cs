/*
 * Hosts the quick-access toolbar: a bar painted from four embedded bitmaps and a row of buttons
 * and separators kept in LeftControls. The add methods append a child and call BstgRecalcControls.
 * That method lays the children out left to right from QATRectangle, stores their total width in
 * QATWidht and repaints, so the centre piece stretches to fit. ResizeBaseRectangles recomputes
 * QATRectangle with the same geometry OnPaint uses. Drag-and-drop moves go through
 * BstgChangeControlPos, which raises a cancellable position event before editing any child list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ObroVik.Design.BstgDesigner
{
	[ComVisible(false)]
	[ToolboxItem(false)]
	public class RibbonQATView : BstgControl
	{
		internal BstgCustomContextMenu CustomContextMenu = null;
		internal BstgControl LastCheckedLeftControl = null;
		/// <summary>
		/// BstgChangeControlPos treats a control listed here specially: on a drop it is taken off
		/// this list and appended to the target's children.
		/// </summary>
		internal List<BstgControl> AddedControls = new List<BstgControl>();
		internal int OccupiedID = int.MinValue;
		public bool EnableDragAndDrop = false;
		public bool EnableCustomContextMenu = false;
		public bool EnableDragAndDropPreviewLine = true;
		internal BstgDragDropLine DragDropLine = null;
		public bool EnableDPIScaling = true;

		private BstgOfficeThemeStyleEnum officeStyle;
		private BstgOfficeApplicationStyleEnum officeApplication;
		private bool updateControlsSizes;
		internal bool ResetActivated = false;
		internal BstgControl LatestOpenedMenu = null;
		private BstgControl selectedControl;
		private int QATHeight;
		/// <summary>
		/// Width of the stretched centre piece. It starts at 5, and each BstgRecalcControls
		/// replaces it with the summed child widths, so an empty bar gets 0.
		/// </summary>
		private int QATWidht = 5;
		/// <summary>
		/// Added to Controls but not to LeftControls, so the layout loop skips it and positions it
		/// separately; SelectedControl also refuses it.
		/// </summary>
		RibbonQATEmpty EmptyControl;
		/// <summary>
		/// Area where items are laid out: the centre piece's left edge and width, 6 scaled pixels
		/// below the top and 22 scaled pixels tall; both OnPaint and ResizeBaseRectangles overwrite
		/// it.
		/// </summary>
		private Rectangle QATRectangle;

		public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged;
		public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded;
		/// <summary>
		/// Each Raise method invokes its event only when a handler is attached.
		/// BstgChangeControlPos calls RaiseBstgBeforeControlChangedPosition on ParentRibbonQATView,
		/// which for this view is the view itself.
		/// </summary>
		internal void RaiseBstgBeforeControlAdded(BstgControlAddedEventArgs e)
		{
			if (BstgBeforeControlAdded != null)
			{
				BstgBeforeControlAdded(this, e);
			}
		}
		public event BstgAfterControlAdded_EventHandler BstgAfterControlAdded;
		internal void RaiseBstgAfterControlAdded(BstgControlAddedEventArgs e)
		{
			if (BstgAfterControlAdded != null)
			{
				BstgAfterControlAdded(this, e);
			}
		}
		public event BstgBeforeControlRemoved_EventHandler BstgBeforeControlRemoved;
		internal void RaiseBstgBeforeControlRemoved(BstgBeforeControlRemovedEventArgs e)
		{
			if (BstgBeforeControlRemoved != null)
			{
				BstgBeforeControlRemoved(this, e);
			}
		}
		public event BstgBeforeControlMoved_EventHandler BstgBeforeControlMoved;
		internal void RaiseBstgBeforeControlMoved(BstgBeforeControlMovedEventArgs e)
		{
			if (BstgBeforeControlMoved != null)
			{
				BstgBeforeControlMoved(this, e);
			}
		}
		public event BstgBeforeControlChangedPosition_EventHandler BstgBeforeControlChangedPosition;
		internal void RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionEventArgs e)
		{
			if (BstgBeforeControlChangedPosition != null)
			{
				BstgBeforeControlChangedPosition(this, e);
			}
		}
		public event BstgControlDoubleClicked_EventHandler BstgControlDoubleClicked;
		internal void RaiseBstgControlDoubleClicked(BstgControlDoubleClickedEventArgs e)
		{
			if (BstgControlDoubleClicked != null)
			{
				BstgControlDoubleClicked(this, e);
			}
		}
		public event BstgControlRightMouseButtonUp_EventHandler BstgControlRightMouseButtonUp;
		internal void RaiseBstgControlRightMouseButtonUp(BstgControlRightMouseButtonUpEventArgs e)
		{
			if (BstgControlRightMouseButtonUp != null)
			{
				BstgControlRightMouseButtonUp(this, e);
			}
		}

		private void InvalidateLeftControls()
		{
			foreach (BstgControl ch in LeftControls)
				ch.Invalidate();
		}

		/// <summary>
		/// Changing the theme repaints the bar and each child in LeftControls; assigning the
		/// current value repaints nothing.
		/// </summary>
		public BstgOfficeThemeStyleEnum OfficeStyle
		{
			get
			{
				return this.officeStyle;
			}
			set
			{
				if (officeStyle != value)
				{
					officeStyle = value;
					Invalidate();
					InvalidateLeftControls();
				}
			}
		}

		public BstgOfficeApplicationStyleEnum OfficeApplication
		{
			get
			{
				return this.officeApplication;
			}
			set
			{
				if (officeApplication != value)
				{
					officeApplication = value;
					Invalidate();
					InvalidateLeftControls();
				}
			}
		}

		/// <summary>
		/// Only a change from false to true is applied, and it then calls ResizeColums on each
		/// BstgTab found in LeftControls; once the flag is true, later assignments leave it true.
		/// </summary>
		internal bool UpdateControlsSizes
		{
			get
			{
				return updateControlsSizes;
			}
			set
			{
				if (value != updateControlsSizes)
				{
					if (!updateControlsSizes)
					{
						updateControlsSizes = value;
						if (updateControlsSizes)
						{
							foreach (BstgControl ch in LeftControls)
							{
								if (ch is BstgTab)
									(ch as BstgTab).ResizeColums();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// BeginUpdate and EndUpdate only write UpdateControlsSizes, so the tab column resize
		/// happens in EndUpdate when the flag was still false.
		/// </summary>
		public void BeginUpdate()
		{
			UpdateControlsSizes = false;
		}

		public void EndUpdate()
		{
			UpdateControlsSizes = true;
		}

		public BstgControl SelectedControl
		{
			get
			{
				return selectedControl;
			}
			set
			{
				// The RibbonQATEmpty placeholder can never become the selection.
				if (value is RibbonQATEmpty)
					return;

				BstgControl oldControl = selectedControl;

				if (oldControl != value)
				{
					// Handlers receive the proposed control and may set Cancel; then the old
					// selection stays and nothing repaints.
					if (BstgBeforeSelectedChanged != null)
					{					
						string exeMessage = "";
						ObroVik.Design.BstgDesigner.BstgBeforeSelectedChangedEventArgs e = new BstgBeforeSelectedChangedEventArgs(value, exeMessage);
						this.BstgBeforeSelectedChanged(this, e);
						if (e.Cancel)
						{
							return;
						}
					}
					selectedControl = value;
					// Both the old and the new control repaint so the selection outline moves; for
					// the view itself that outline is the black frame drawn in OnPaint.
					if (oldControl != null)
						oldControl.Invalidate();
					if (selectedControl != null)
						selectedControl.Invalidate();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The context menu and drag line are released and set to null before the base dispose;
			// any exception they throw is ignored so base.Dispose still runs.
			try
			{
				if (CustomContextMenu != null)
				{
					CustomContextMenu.Dispose();
					CustomContextMenu = null;
				}
				if (DragDropLine != null)
				{
					DragDropLine.Dispose();
					DragDropLine = null;
				}
			}
			catch
			{
			}
			base.Dispose(disposing);
		}

		public RibbonQATView()
			: base()
		{
			CustomContextMenu = null;
			DragDropLine = null;
			this.OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
			this.OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
			this.ParentBstgView = null;
			this.ParentRibbonView = null;
			// Pointing ParentRibbonQATView at the view itself lets the children built with
			// this.ParentRibbonQATView, and the position events in BstgChangeControlPos, reach
			// this view.
			this.ParentRibbonQATView = this;
			this.IsDragAndDropAllowed = false;
			this.AutoScroll = true;
			// Sizes pass through GetSizeFromDpiInt so the spacing and bar height follow display
			// scaling.
			this.TopControlsInterspace = this.GetSizeFromDpiInt(4);
			this.QATHeight = this.GetSizeFromDpiInt(30);

			EmptyControl = new RibbonQATEmpty(this);
			this.Controls.Add(EmptyControl);
		}

		protected override void FillDragAndDropDefaultsLists()
		{
		}
		/// <summary>
		/// The bar is drawn relative to DisplayRectangle, which moves with the AutoScroll position,
		/// so scrolling or wheeling repaints the whole control.
		/// </summary>
		protected override void OnScroll(ScrollEventArgs se)
		{
			Invalidate();
			base.OnScroll(se);
		}

		protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
		{
			Invalidate();
			base.OnMouseWheel(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The white fill clears any area the bitmaps leave uncovered.
			using (SolidBrush SB = new System.Drawing.SolidBrush(Color.White))
			{
				e.Graphics.FillRectangle(SB, DisplayRectangle);
			}
			System.Drawing.Pen DrawingPen = null;

			Bitmap LeftBackGround = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.left-background.bmp"));
			LeftBackGround.MakeTransparent(Color.Magenta);
			// The left piece is drawn at its bitmap size scaled by GetSizeFromDpiInt.
			Rectangle LeftBackGroundRect = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, this.GetSizeFromDpiInt(LeftBackGround.Size.Width), this.GetSizeFromDpiInt(LeftBackGround.Size.Height));
			e.Graphics.DrawImage(LeftBackGround, LeftBackGroundRect);
			LeftBackGround.Dispose();

			Bitmap CenterBackGround = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.center-background.bmp"));
			CenterBackGround.MakeTransparent(Color.Magenta);
			// The centre piece is stretched to QATWidht, the summed child width, so the bar grows
			// with its items.
			Rectangle CenterBackGroundRect = new Rectangle(LeftBackGroundRect.Right, DisplayRectangle.Top, this.QATWidht, this.GetSizeFromDpiInt(CenterBackGround.Size.Height));
			e.Graphics.DrawImage(CenterBackGround, CenterBackGroundRect);
			CenterBackGround.Dispose();

			Bitmap RightCircle = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.right-circle.bmp"));
			RightCircle.MakeTransparent(Color.Magenta);
			// The circle starts one pixel inside the centre piece's right edge so no gap shows.
			// With a 10-pixel left piece and three 22-pixel buttons, the centre spans x 10 to 76
			// and the circle starts at 75.
			Rectangle RightCircleRect = new Rectangle(CenterBackGroundRect.Right - 1, DisplayRectangle.Top, this.GetSizeFromDpiInt(RightCircle.Size.Width), this.GetSizeFromDpiInt(RightCircle.Size.Height));
			e.Graphics.DrawImage(RightCircle, RightCircleRect);
			RightCircle.Dispose();

			Bitmap RightBackground = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.right-background.bmp"));
			RightBackground.MakeTransparent(Color.Magenta);
			// The right background overlaps the circle by one pixel, and its width is
			// DisplayRectangle.Width minus the circle's right edge.
			Rectangle RightBackgroundRect = new Rectangle(RightCircleRect.Right - 1, DisplayRectangle.Top, DisplayRectangle.Width - RightCircleRect.Right, this.GetSizeFromDpiInt(RightBackground.Size.Height));
			e.Graphics.DrawImage(RightBackground, RightBackgroundRect);
			RightBackground.Dispose();

			// QATRectangle is recomputed on every paint with the same formula as
			// ResizeBaseRectangles.
			QATRectangle = new Rectangle(CenterBackGroundRect.X, CenterBackGroundRect.Y + this.GetSizeFromDpiInt(6), CenterBackGroundRect.Width, this.GetSizeFromDpiInt(22));
			// When the view itself is selected, a black frame is drawn one pixel outside
			// QATRectangle on every side; DrawRectangle covers width + 1 pixels, hence the + 1
			// sizes.
			if (this == SelectedControl)
			{
				DrawingPen = new System.Drawing.Pen(Color.Black, 1);
				e.Graphics.DrawRectangle(DrawingPen, new Rectangle(QATRectangle.X - 1, QATRectangle.Y - 1, QATRectangle.Width + 1, QATRectangle.Height + 1));
				if (DrawingPen != null)
					DrawingPen.Dispose();
			}

		}

		/// <summary>
		/// Repeats OnPaint's geometry without drawing, so BstgRecalcControls can place children
		/// before any paint; the bitmaps are loaded only to read their sizes. Any change to the
		/// offsets in OnPaint has to be matched here, or the children will sit off the painted bar.
		/// </summary>
		internal void ResizeBaseRectangles()
		{
			Bitmap LeftBackGround = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.left-background.bmp"));
			Rectangle LeftBackGroundRect = new Rectangle(DisplayRectangle.Left, DisplayRectangle.Top, this.GetSizeFromDpiInt(LeftBackGround.Size.Width), this.GetSizeFromDpiInt(LeftBackGround.Size.Height));
			LeftBackGround.Dispose();

			Bitmap CenterBackGround = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.center-background.bmp"));
			Rectangle CenterBackGroundRect = new Rectangle(LeftBackGroundRect.Right, DisplayRectangle.Top, this.QATWidht, this.GetSizeFromDpiInt(CenterBackGround.Size.Height));
			CenterBackGround.Dispose();

			Bitmap RightCircle = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.right-circle.bmp"));
			Rectangle RightCircleRect = new Rectangle(CenterBackGroundRect.Right - 1, DisplayRectangle.Top, this.GetSizeFromDpiInt(RightCircle.Size.Width), this.GetSizeFromDpiInt(RightCircle.Size.Height));
			RightCircle.Dispose();

			Bitmap RightBackground = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.QAT.right-background.bmp"));
			Rectangle RightBackgroundRect = new Rectangle(RightCircleRect.Right - 1, DisplayRectangle.Top, DisplayRectangle.Width - RightCircleRect.Right, this.GetSizeFromDpiInt(RightBackground.Size.Height));
			RightBackground.Dispose();

			QATRectangle = new Rectangle(CenterBackGroundRect.X, CenterBackGroundRect.Y + this.GetSizeFromDpiInt(6), CenterBackGroundRect.Width, this.GetSizeFromDpiInt(22));
		}
		/// <summary>
		/// Invalidates only the visible children, with layout suspended around the loop.
		/// </summary>
		internal void RefreshLeftControls()
		{
			this.SuspendLayout();
			foreach (Control ch in LeftControls)
			{
				if (ch.Visible)
				{
					ch.Invalidate();
				}
			}
			this.ResumeLayout();
		}
		/// <summary>
		/// QATRectangle's position does not depend on QATWidht, so computing it with the old width
		/// is enough to place the children.
		/// </summary>
		internal override void BstgRecalcControls()
		{
			ResizeBaseRectangles();
			int Top = QATRectangle.Top;
			int Left = QATRectangle.Left;
			int QATWidth = 0;

			// Children sit side by side in list order on the same top. With QATRectangle.Left at
			// 10 and three 22-pixel buttons they land at 10, 32 and 54, and Left ends at 76.
			foreach (BstgControl ch in LeftControls)
			{
				ch.Location = new Point(Left, Top);
				Left = Left + ch.Size.Width;
				QATWidth = QATWidth + ch.Size.Width;
			}

			// The empty placeholder goes 30 scaled pixels past the last item, at the top of the
			// display area.
			EmptyControl.Location = new Point(Left + this.GetSizeFromDpiInt(30), DisplayRectangle.Top);
			// Storing the total width and invalidating makes the next paint stretch the centre
			// piece to match.
			this.QATWidht = QATWidth;
			Invalidate();
		}

		/// <summary>
		/// The button goes into LeftControls for layout order and into Controls for hosting, and
		/// then the whole row is laid out again.
		/// </summary>
		public BstgControl AddRibbonQATButton(string newCaption)
		{
			RibbonQATButton NewRibbonQATButton = new RibbonQATButton(this.ParentRibbonQATView);

			LeftControls.Add(NewRibbonQATButton);
			this.Controls.Add(NewRibbonQATButton);
			BstgRecalcControls();
			SetControlMinimumSize();
			return NewRibbonQATButton;
		}

		public BstgControl AddRibbonQATSeparator(string newCaption)
		{
			RibbonQATSeparator NewRibbonQATSeparator = new RibbonQATSeparator(this.ParentRibbonQATView);

			LeftControls.Add(NewRibbonQATSeparator);
			this.Controls.Add(NewRibbonQATSeparator);
			BstgRecalcControls();
			SetControlMinimumSize();
			return NewRibbonQATSeparator;
		}

		/// <summary>
		/// Applies a drag-and-drop move of ChangedControl onto NewControl; a newIndex of -555 means
		/// no index was supplied. Layout stays suspended for the whole move, and the finally block
		/// resumes it even after an early return or a cancelled event. Any exception is swallowed.
		/// </summary>
		internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl, Point NewPoint, int newIndex)
		{
			try
			{
				this.SuspendLayout();

				if (NewControl == null)
				{
					return;
				}
				// A control still listed in AddedControls is taken off that list and appended to
				// NewControl's children, then both controls are resized.
				if ((ParentRibbonQATView != null) && (ParentRibbonQATView.AddedControls.Contains(ChangedControl)))
				{
					ParentRibbonQATView.AddedControls.Remove(ChangedControl);

					NewControl.LeftControls.Add(ChangedControl);
					NewControl.Controls.Add(ChangedControl);

					NewControl.BstgRecalcControls();
					NewControl.SetControlMinimumSize();
					NewControl.Invalidate();

					ChangedControl.SetControlMinimumSize();
					ChangedControl.SetControlSize();
					NewControl.BstgResetControlsWidth();
				}
				else if (ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType()) && (newIndex == -555))
				{
					// Shuffle case, used only when no index was given: the moved control takes
					// NewControl's place. Within one parent the target's index goes into the
					// event, and the move is a removal followed by an insert.
					if (ChangedControl.Parent == NewControl.Parent)
					{
						BstgControl NewParent = NewControl.Parent as BstgControl;
						int ParentCount = 0;
						int OldControlIndex = 0;
						if (NewParent != null)
						{
							ParentCount = NewParent.LeftControls.IndexOf(NewControl);
							OldControlIndex = NewParent.LeftControls.IndexOf(ChangedControl);
						}

						BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, NewParent, ParentCount);
						if (ParentRibbonQATView != null)
							ParentRibbonQATView.RaiseBstgBeforeControlChangedPosition(e);
						if (e.Cancel)
							return;

						// Removing the moved control shifts later items left by one, so a target
						// after it loses one. In [A, B, C, D], dropping A on C gives target 2 and
						// old 0, so A is inserted at 1 and the list becomes [B, A, C, D].
						if (ParentCount > OldControlIndex)
							ParentCount--;

						if (NewParent != null)
						{
							NewParent.LeftControls.RemoveAt(OldControlIndex);
							NewParent.LeftControls.Insert(ParentCount, ChangedControl);
							NewParent.BstgRecalcControls();
							NewParent.SetControlMinimumSize();
						}

					}
					else
					{
						// Across parents the control is inserted at the target's index in the new
						// parent, just before the target, and both parents are laid out again.
						BstgControl NewParent = NewControl.Parent as BstgControl;
						BstgControl OldParent = ChangedControl.Parent as BstgControl;

						int newParentControlIndex = 0;
						if (NewParent != null)
							newParentControlIndex = NewParent.LeftControls.IndexOf(NewControl);

						if (OldParent != null)
							OldParent.LeftControls.IndexOf(ChangedControl);

						BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, NewParent, newParentControlIndex);
						if (ParentRibbonQATView != null)
							ParentRibbonQATView.RaiseBstgBeforeControlChangedPosition(e);
						if (e.Cancel)
							return;

						if (OldParent != null)
						{
							OldParent.LeftControls.Remove(ChangedControl);
						}
						if (NewParent != null)
						{
							ChangedControl.Parent = NewParent;
							NewParent.LeftControls.Insert(newParentControlIndex, ChangedControl);
							NewParent.BstgRecalcControls();
							NewParent.SetControlMinimumSize();
						}
						if (OldParent != null)
						{
							OldParent.BstgRecalcControls();
							OldParent.SetControlMinimumSize();
						}
						ChangedControl.SetControlSize();

					}
				}
				else if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
				{
					// Drop-parent case, entered when BstgService.IsIncludeParentType accepts
					// NewControl against ChangedControl.DragAndDropParents. When an index is given
					// but NewControl is not itself an allowed parent type, nothing moves.
					bool indexGiven = (newIndex != -555);

					// When NewControl is itself an allowed parent type, it becomes the new parent
					// directly.
					if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
					{
						BstgControl NewParent = NewControl;
						BstgControl OldParent = ChangedControl.Parent as BstgControl;

						int newControlIndex = 0;
						if (indexGiven)
							newControlIndex = newIndex;
						else
						{
							if (NewParent != null)
							{
								// Without an index, the position comes from the drop point in
								// NewParent's client coordinates. Each child whose bottom lies
								// above the point moves the index past it, and the walk stops at
								// the first child whose bottom lies below it. With bottoms 20, 40
								// and 60 and a drop at y 45, the index is 2.
								Point newPointConverted = NewParent.PointToClient(NewPoint);

								newControlIndex = 0;
								foreach (BstgControl ch in NewParent.LeftControls)
								{
									if (ch.Bottom < newPointConverted.Y)
										newControlIndex = NewParent.LeftControls.IndexOf(ch) + 1;

									if (newPointConverted.Y < ch.Bottom)
										break;
								}

							}
						}


						BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, NewParent, newControlIndex);
						if (ParentRibbonQATView != null)
							ParentRibbonQATView.RaiseBstgBeforeControlChangedPosition(e);
						if (e.Cancel)
							return;
						ChangedControl.Parent = NewParent;

						if (OldParent != null)
						{
							OldParent.LeftControls.Remove(ChangedControl);
						}
						if (NewParent != null)
						{
							// The index is clamped to the count left after the old parent's
							// removal, so a drop past the end appends.
							if (newControlIndex > NewParent.LeftControls.Count)
								newControlIndex = NewParent.LeftControls.Count;

							NewParent.LeftControls.Insert(newControlIndex, ChangedControl);
							// Controls with a ParentOfficeMenuView get their minimum size
							// recomputed before the parent lays out.
							if (ChangedControl.ParentOfficeMenuView != null)
								ChangedControl.SetControlMinimumSize();
							NewParent.BstgRecalcControls();
							NewParent.SetControlMinimumSize();
						}
						if (OldParent != null)
						{
							OldParent.BstgRecalcControls();
							OldParent.SetControlMinimumSize();
						}

						ChangedControl.SetControlSize();
					}
					else if (indexGiven == false)
					{
						// Otherwise, with no index given, the parent is the first acceptable one
						// found from NewControl, and the insert index is that of the control
						// BstgService reports as previous.
						BstgControl newParent = BstgService.GetFirstIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
						BstgControl oldParent = ChangedControl.Parent as BstgControl;
						BstgControl prevControl = BstgService.GetPreviousControlIncludeParentType(NewControl, ChangedControl.DragAndDropParents);

						int newControlIndex = 0;
						if (newParent != null)
							newControlIndex = newParent.LeftControls.IndexOf(prevControl);

						if (oldParent != null)
							oldParent.LeftControls.IndexOf(ChangedControl);

						BstgBeforeControlChangedPositionEventArgs e = new BstgBeforeControlChangedPositionEventArgs(ChangedControl, newParent, newControlIndex);
						if (ParentRibbonQATView != null)
							ParentRibbonQATView.RaiseBstgBeforeControlChangedPosition(e);
						if (e.Cancel)
							return;

						if (oldParent != null)
							oldParent.LeftControls.Remove(ChangedControl);

						// The control is reparented only when the previous control lives under a
						// different parent.
						if (prevControl.Parent != ChangedControl.Parent)
							ChangedControl.Parent = newParent;

						if (newParent != null)
						{
							// An index above the count is lowered by one before the insert.
							if (newControlIndex > newParent.LeftControls.Count)
								newControlIndex--;
							newParent.LeftControls.Insert(newControlIndex, ChangedControl);
						}
						ChangedControl.SetControlSize();

						if (newParent != null)
						{
							newParent.BstgRecalcControls();
							newParent.SetControlMinimumSize();
						}
						if (oldParent != null)
						{
							oldParent.BstgRecalcControls();
							oldParent.SetControlMinimumSize();
						}
					}
				}
			}
			catch
			{ }
			finally
			{
				this.ResumeLayout();
			}
		}
	}
}
