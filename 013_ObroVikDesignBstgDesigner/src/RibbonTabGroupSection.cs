using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	#region RibbonTabGroupSection

	/// <summary>
	/// Represents the ribbon tab group section win control.
	/// </summary>
	public class RibbonTabGroupSection : BstgControl
	{
		#region Fields (14) 

		// alignment of the RibbonTabGroupSection with RibbonTabGroup controls
		private RibbonTabSectionAlignment sectionAlignment;

		// common display offsets of the RibbonTabGroupSection instance object.
		internal const int InterspaceInterval = 4;
		internal const int GroupSectionHeight = 75;
		internal const int BorderInterspace = 4;

		internal const int CaptionInterspace = 2;
		internal const int DividerTopInterspace = 10;
		internal const int DividerHeight = 58;

		// display offsets between controls of the Section instance
		internal const int HorizontalControlsInterspace = 2;


		// section type of the instance. Possible values: OneRow, TwoRows, ThreeRows
		private RibbonTabSectionType sectionType = RibbonTabSectionType.OneRow;

		// container class for later restoring the strip control in LeftControls according to the Visible property
		private List<StripControlPosition> StripControlsPositions = new List<StripControlPosition>();

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonTabGroupSection"/> class.
		/// </summary>
		/// <param name="parentView">The parent view.</param>
		public RibbonTabGroupSection(RibbonTabView parentView)
		{
			// setting the parent of the RibbonTabGroupSection instance to the given RibbonTabView parent
			ParentRibbonTabView = parentView;
			// Adding to the view's Controls makes this section a child of the view before any
			// sizing runs, so CreateGraphics in SetControlMinimumSize has a window to measure
			// against.
			parentView.Controls.Add(this);

			// setting initial display settings to the RibbonTabGroupSection instance
			MinimumSize = new Size(0, 0);
			ControlFont = new Font("Segoe UI, Tahoma", 8);
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = true;

			// setting location for RibbonGroup to (0;0), width and height are to be set.
			base.Location = new Point(0, 0);
			// The top spacing is set before SetControlMinimumSize so the first size calculation
			// already uses it.
			TopControlsInterspace = 2;

			// setting minimum size of the RibbonGroupSection
			SetControlMinimumSize();
		}
		#endregion Constructors 

		#region Properties (4) 

		/// <summary>
		/// Gets or sets the vertical alignment of controls in the ribbon tab group section.
		/// </summary>
		/// <value>A value that specifies the vertical alignment of the instance of the <see cref="RibbonTabGroupSection"/> class.</value>
		public RibbonTabSectionAlignment Alignment
		{
			get
			{
				return sectionAlignment;
			}
			set
			{
				// Only a real change triggers the resize and relayout, so assigning the same
				// alignment costs nothing.
				if (sectionAlignment != value)
				{
					sectionAlignment = value;
					// setting the changes
					SetControlMinimumSize();
					BstgRecalcControls();
				}
			}
		}
		/// <summary>
		/// Gets or sets the while shrinking behavior of the instance of the <see cref="RibbonTabGroupSection"/> class.
		/// This change impact on set the display behavior of the controls in this section when
		/// the width of the section is reduced.
		/// </summary>
		/// <value>A value that specifies the section type.</value>
		public RibbonTabSectionType SectionType
		{
			get { return sectionType; }
			set
			{
				// Nothing is recalculated when the type does not change, so repeated assignments
				// leave strip controls where they are.
				if (sectionType != value)
				{
					// storing the previous value
					RibbonTabSectionType OldType = sectionType;
					// setting the property
					sectionType = value;
					// preparing controls in LeftControls for model change
					if (OldType == RibbonTabSectionType.OneRow || value == RibbonTabSectionType.OneRow)
					{
						// setting each Visible control
						int CurrColumn = 1;
						// CurrColumn counts every control in LeftControls, hidden ones included,
						// starting at 1. A strip beyond MaxCountInColumn (already the new type's
						// value) is left alone unless one-row mode is entered, because
						// ResetStripControls decides its visibility.
						foreach (BstgControl Control in LeftControls)
						{
							if (Control is RibbonTabStrip && CurrColumn > MaxCountInColumn)
							{
								// this control is to be moved to the second or third column. its visibility will be restored in ResetStripControls.
								if (value == RibbonTabSectionType.OneRow)
									Control.Visible = false;
							}
							else
								// in one-row mode the controls are hidden, in two or three rows mode they are shown
								Control.Visible = (value == RibbonTabSectionType.OneRow) ? false : true;
							// The counter advances for every control so positions match the one
							// ResetStripControls uses.
							CurrColumn++;
						}
					}
					// setting removed controls
					if (value != RibbonTabSectionType.OneRow)
					{
						// restore until Max
						ResetStripControls();
					}
					// setting the changes
					SetControlMinimumSize();
					// The section is relaid out before its parent group, so the group measures the
					// section's new size.
					BstgRecalcControls();
					// re-calc size of the parent in the RibbonTab, recalc all controls in the parent
					if (Parent != null && Parent is RibbonTabGroup)
					{
						// The parent group's locations are cleared, then its minimum size is
						// recomputed, then it is relaid out, and finally the whole view is relaid
						// out, because the section's width may have changed the group's width.
						if (Parent is RibbonTabGroup)
							(Parent as RibbonTabGroup).SetControlsLocationsToNull();
						if (Parent is RibbonTabGroup)
							(Parent as RibbonTabGroup).SetControlMinimumSize();
						if (Parent is RibbonTabGroup)
							(Parent as RibbonTabGroup).BstgRecalcControls();
						if (ParentRibbonTabView != null)
							ParentRibbonTabView.BstgRecalcControls();
					}
				}
			}
		}

		#endregion Properties 

		#region Methods (19) 

		// Protected Methods (5) 

		/// <summary>
		/// Fills the allowed controls lists.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// These are the control types that may be reordered among this section's children by
			// drag and drop.
			DragAndDropShuffles.Add(typeof(RibbonTabButton));
			DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
			DragAndDropShuffles.Add(typeof(RibbonTabGalleryButton));
			DragAndDropShuffles.Add(typeof(RibbonTabTextBox));
			DragAndDropShuffles.Add(typeof(RibbonTabCheckBox));
			DragAndDropShuffles.Add(typeof(RibbonTabLabel));
			DragAndDropShuffles.Add(typeof(RibbonTabSpinner));
			DragAndDropShuffles.Add(typeof(RibbonTabColorPicker));
			DragAndDropShuffles.Add(typeof(RibbonTabInsertTable));
			DragAndDropShuffles.Add(typeof(RibbonTabSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabMRUSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
			DragAndDropShuffles.Add(typeof(RibbonTabDropDown));
			DragAndDropShuffles.Add(typeof(RibbonTabComboBox));
			DragAndDropShuffles.Add(typeof(RibbonTabGallery));
			DragAndDropShuffles.Add(typeof(RibbonTabGroupSection));

			// A section may only be dropped into a RibbonTabGroup.
			DragAndDropParents.Add(typeof(RibbonTabGroup));
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Recalculates minimum size of the control.
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			// this gets the Graphics used to paint.
			Graphics g = CreateGraphics();
			g.MeasureString(this.Caption, ControlFont);

			g.Dispose();
			// The minimum size does not depend on the caption measured above. It is always the
			// fixed interspace width by the fixed section height, DPI-scaled.
			MinimumSize = new Size(
				GetSizeFromDpiInt(InterspaceInterval), GetSizeFromDpiInt(GroupSectionHeight));

			// re-calculating of the minimum size of the instance
			SetControlSize();
		}

		/// <summary>
		/// Sets the control size.
		/// </summary>
		internal override void SetControlSize()
		{
			// In two- or three-row mode the width grows to fit the widest row of children. In
			// one-row mode the children are not laid out, so only the minimum width is used.
			int width = Math.Max(MinimumSize.Width, GetMaxChildControlsWidth());
			if (SectionType == RibbonTabSectionType.OneRow)
				width = MinimumSize.Width;
			// setting the width to the group width and height to the height of the owner view
			Size = new Size(width, MinimumSize.Height);
			Invalidate();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// filling the background of each RibbonTabGroupSection instance
			LinearGradientBrush br = new LinearGradientBrush(DisplayRectangle, Color.White, Color.FromArgb(237, 240, 242), LinearGradientMode.Vertical);
			// The gradient is disposed right after filling, because one brush is created on every
			// paint.
			e.Graphics.FillRectangle(br, DisplayRectangle);
			if (br != null)
				br.Dispose();
			br = null;

			// Only the one-row section draws a divider: a dark line with a light line one pixel to
			// its right, giving an etched look.
			if (SectionType == RibbonTabSectionType.OneRow)
			{
				// draw a delimiter line near the RibbonTabGroup of RibbonTab
				Pen LeftDarkPen = new Pen(Color.FromArgb(194, 198, 202), GetSizeFromDpiInt(1));
				Pen RightLightPen = new Pen(Color.White, GetSizeFromDpiInt(1));
				// drawing left and right lines
				e.Graphics.DrawLine(LeftDarkPen,
					new Point(this.DisplayRectangle.X + GetSizeFromDpiInt(CaptionInterspace), this.DisplayRectangle.Y + DividerTopInterspace),
					new Point(this.DisplayRectangle.X + GetSizeFromDpiInt(CaptionInterspace), this.DisplayRectangle.Y + DividerTopInterspace + DividerHeight));
				e.Graphics.DrawLine(RightLightPen,
					new Point(this.DisplayRectangle.X + GetSizeFromDpiInt(CaptionInterspace) + 1, this.DisplayRectangle.Y + DividerTopInterspace),
					new Point(this.DisplayRectangle.X + GetSizeFromDpiInt(CaptionInterspace) + 1, this.DisplayRectangle.Y + DividerTopInterspace + DividerHeight));
				if (LeftDarkPen != null)
					LeftDarkPen.Dispose();
				LeftDarkPen = null;
				if (RightLightPen != null)
					RightLightPen.Dispose();
				RightLightPen = null;
			}
			base.OnPaint(e);
		}

		// Public Methods (4) 

		/// <summary>
		/// Gets a value specifying a maximum count the controls can be displayed in one column of the section depending on the section type.
		/// </summary>
		public int MaxCountInColumn
		{
			// This is the number of controls stacked in one column before layout starts a new
			// column. Any unrecognized type falls back to 1, like one-row mode.
			get
			{
				if (this.SectionType == RibbonTabSectionType.OneRow)
					return 1;
				else if (this.SectionType == RibbonTabSectionType.TwoRows)
					return 2;
				else if (this.SectionType == RibbonTabSectionType.ThreeRows)
					return 3;
				return 1;
			}
		}

		/// <summary>
		/// Returns 0 for a control that is not in StripControlsPositions, so it sorts as if it were
		/// at position 0.
		/// </summary>
		private int GetIndexOfStripControl(BstgControl ctrl)
		{
			foreach (StripControlPosition Cell in StripControlsPositions)
				if (Cell.StripControl == ctrl)
					return Cell.Position;
			return 0;
		}

		/// <summary>
		/// This is the comparison used to sort StripControls by their recorded position in
		/// ascending order.
		/// </summary>
		private int CompareByPositions(BstgControl FirstControl, BstgControl SecondControl)
		{
			if (FirstControl == SecondControl)
				return 0;
			int FirstIndex = GetIndexOfStripControl(FirstControl);
			if (GetIndexOfStripControl(SecondControl) > FirstIndex)
				return -1;
			return 1;
		}

		private bool ContainsPosition(int position)
		{
			foreach (StripControlPosition Cell in StripControlsPositions)
				if (Cell.Position == position)
					return true;
			return false;
		}

		/// <summary>
		/// Internal procedure. Resets parent of the RibbonTabStrip child control depending on the IntoControl parameter.
		/// </summary>
		/// <param name="StripControl">RibbonTabStrip instance</param>
		/// <param name="IntoControl">if true we should move the controls into section and hide the stip control. if false reverse.</param>
		public void ResetParentInStrip(RibbonTabStrip StripControl, bool IntoControl)
		{
			// This stays false when every strip control already has the requested parent. In that
			// case the strip's visibility and the layout are left untouched, unless the strip is
			// empty.
			bool AllWereMoved = false;
			// the insertion index after controls with Location property has been passed.
			int SectionCtrlInd = LeftControls.IndexOf(StripControl) + 1;
			// first part contains controls with Locaton property
			bool FirstPart = true;
			// clearing the positions of the controls
			StripControlsPositions.Clear();
			// finding a position of each control
			foreach (BstgControl StripCtrl in StripControl.StripControls)
			{
				// Controls already in the section are found by their offset after the strip in
				// LeftControls. Once one is not found, the rest are taken by their index inside
				// the strip.
				int position = -1;
				if (FirstPart)
					position = LeftControls.IndexOf(StripCtrl) - SectionCtrlInd;
				// if not found, the control is in the second part
				if (position < 0)
					FirstPart = false;
				// Example: the strip is at index 3, so SectionCtrlInd is 4. A control at index 5
				// gets position 1. The next control, if it is not in the section, gets its index
				// inside the strip instead.
				if (!FirstPart)
					position = StripControl.LeftControls.IndexOf(StripCtrl);
				// if that position has already been used found in previous iteration, we should add the control to the end
				if (ContainsPosition(position))
					position = StripControl.StripControls.Count - 1;
				// adding the control and its position into the list
				StripControlsPositions.Add(new StripControlPosition(StripCtrl, position));
			}
			// sorting the List of controls from StripControl in such an order as they were in LeftControls
			StripControl.StripControls.Sort(CompareByPositions);
			// there both variants are used.
			foreach(BstgControl StripCtrl in StripControl.StripControls)
			{
				// After sorting, the controls move in their original order. SectionCtrlInd
				// advances past each one, including those already in the section, so each inserted
				// control goes right after its predecessor.
				if (IntoControl)	// move controls into section
				{
					if (StripCtrl.Parent == this)
					{
						// we find smallest count in section form the top of LeftControls that contanins all needed LeftControls
						SectionCtrlInd++;
						continue;
					}
					// remove a control from RibbonTabStrip
					StripControl.LeftControls.Remove(StripCtrl);
					// place into section
					LeftControls.Insert(SectionCtrlInd, StripCtrl);
					// position increasing
					SectionCtrlInd++;
					// set parent to section instance
					StripCtrl.Parent = this;
					AllWereMoved = true;
				}
				else	// move control into RibbonTabStrip
				{
					if (StripCtrl.Parent == StripControl)
						continue;
					// removing a control from the RibbonTabSection instance
					LeftControls.Remove(StripCtrl);
					// setting parent to RibbonTabStrip
					StripControl.LeftControls.Add(StripCtrl);
					StripCtrl.Parent = StripControl;
					AllWereMoved = true;
				}
				// re-calculating the size of the moved control
				StripCtrl.SetControlMinimumSize();
			}
			// setups
			if (AllWereMoved || StripControl.StripControls.Count == 0)
			{
				// When controls move into the section, the strip is hidden. When they move back,
				// it is shown and resized to hold them again.
				StripControl.Visible = !IntoControl;
				if (StripControl.Visible)
				{
					StripControl.SetControlMinimumSize();
					StripControl.BstgRecalcControls();
				}
				SetControlMinimumSize();
				BstgRecalcControls();
				// The parent group is relaid out because this section's width may have changed.
				if (this.Parent != null)
					(this.Parent as BstgControl).BstgRecalcControls();
			}
		}

		/// <summary>
		/// Resets visibility of controls in strip child to parent
		/// </summary>
		public void ResetStripControls()
		{
			// Layout is suspended so the many parent moves below do not relayout on every step.
			SuspendLayout();
			int CurrColumn = 1;
			// A snapshot is iterated because ResetParentInStrip inserts into and removes from
			// LeftControls.
			List<BstgControl> CurrList = new List<BstgControl>();
			foreach (BstgControl Control in LeftControls)
				CurrList.Add(Control);
			List<BstgControl> StripCtrls = new List<BstgControl>();
			foreach (BstgControl Control in CurrList)
			{
				// Controls just moved back into a strip are skipped so they neither count as
				// columns nor get processed again.
				if (StripCtrls.Contains(Control))
					continue;
				if (Control is RibbonTabStrip)
				{
					// depending on current vertical alignment of the instance
					// we should modify the control
					if (MaxCountInColumn < CurrColumn)
					{
						// hide in this section
						ResetParentInStrip(Control as RibbonTabStrip, true);
					}
					else
					{
						// move back the controls to the strip
						ResetParentInStrip(Control as RibbonTabStrip, false);
						// The strip fits in its column slot, so its children are returned to it
						// and recorded as already handled.
						foreach (BstgControl StripCtrl in (Control as RibbonTabStrip).StripControls)
							StripCtrls.Add(StripCtrl);
					}
				}
				// increasing of the column index
				CurrColumn++;

			}
			ResumeLayout();
		}

		/// <summary>
		/// Checks move to the next column.
		/// </summary>
		/// <param name="CurrControl">Current control.</param>
		/// <param name="CountInCurrentColumn">Count in current column.</param>
		/// <returns>
		///     <c>true</c> if the conditions are done; otherwise, <c>false</c>.
		/// </returns>
		internal bool ShouldMoveToNextColumn(BstgControl CurrControl, int CountInCurrentColumn)
		{
			// A column is full once its count reaches MaxCountInColumn. For example, in three-row
			// mode the third control closes the column.
			if (CountInCurrentColumn == MaxCountInColumn)
				return true;
			return false;
		}

		/// <summary>
		/// Resizes all menus in current column.
		/// </summary>
		/// <param name="CountInCurrentColumn">Count in current column.</param>
		/// <param name="MaxWidthInColumn">The max width in column.</param>
		internal void ResizeAllMenusInCurrentColumn(int CountInCurrentColumn, int MaxWidthInColumn)
		{
			// strange situation
			if (CountInCurrentColumn == 0 || LeftControls.Count == 0)
				return;
			// This assumes the current column ends at the last control in LeftControls.
			ResizeAllMenusInCurrentColumn(LeftControls[LeftControls.Count - 1], CountInCurrentColumn, MaxWidthInColumn);
		}

		/// <summary>
		/// Resizes all menus in current column.
		/// </summary>
		/// <param name="CurrControl">Current control.</param>
		/// <param name="CountInCurrentColumn">Count in current column.</param>
		/// <param name="MaxWidthInColumn">The max width in current column.</param>
		internal void ResizeAllMenusInCurrentColumn(BstgControl CurrControl, int CountInCurrentColumn, int MaxWidthInColumn)
		{
			// The method walks backwards from CurrControl over at most CountInCurrentColumn
			// controls, stopping at the start of the list. Only buttons receive the shared column
			// width.
			int Index = LeftControls.IndexOf(CurrControl);
			for (int i = 0; i < CountInCurrentColumn; i++)
			{
				int CurrInd = Index - i;
				if (CurrInd < 0)
					break;
				if (LeftControls[CurrInd] is RibbonTabButton)
					(LeftControls[CurrInd] as RibbonTabButton).MinimumSizeInColumn = MaxWidthInColumn;
			}
		}

		/// <summary>
		/// Sets the controls locations to null.
		/// </summary>
		internal void SetControlsLocationsToNull()
		{
			SuspendLayout();
			foreach (BstgControl control in LeftControls)
				if (control.Visible)
					control.Location = new Point(0, 0);
			ResumeLayout();
		}

		/// <summary>
		/// Stabilizes the instance controls.
		/// </summary>
		internal override void BstgRecalcControls()
		{
			// One-row sections do not position their children.
			if (SectionType == RibbonTabSectionType.OneRow)
				return;
			// it sets locations to controls depending if the RibbonTabGroupSection instance has two rows
			int CurrWidth = DisplayRectangle.X + GetSizeFromDpiInt(HorizontalControlsInterspace) + 1;
			int CurrWidth1 = CurrWidth;
			int CurrWidth2 = CurrWidth;
			int CurrWidth3 = CurrWidth;
			// additional values for middle alignment
			int MaxChildControlsWidth = GetMaxChildControlsWidth();
			if (MaxChildControlsWidth < MinimumSize.Width)
				CurrWidth = DisplayRectangle.X + Convert.ToInt32((DisplayRectangle.Width - MaxChildControlsWidth) / 2);

			int CurrRow = 0;
			int CurrHeight = 0;
			int Height1 = GetSizeFromDpiInt(HorizontalControlsInterspace);
			// The second and third rows sit at fixed y offsets of 26 and 50 DPI-scaled pixels.
			int Height2 = GetSizeFromDpiInt(26);
			int Height3 = GetSizeFromDpiInt(50);

			// values for section with different alignments
			if (Alignment == RibbonTabSectionAlignment.Middle)
				if (SectionType == RibbonTabSectionType.OneRow)
					Height1 = GetSizeFromDpiInt(23);
				else if (SectionType == RibbonTabSectionType.TwoRows)
				{
					Height1 = GetSizeFromDpiInt(10);
					Height2 = GetSizeFromDpiInt(40);
				}

			// Controls fill a column top to bottom, then wrap to row 0. For example, in two-row
			// mode A, B and C go to row 0, row 1 and row 0, with C placed right of A. Hidden
			// controls take no slot.
			foreach (BstgControl control in LeftControls)
				if (control.Visible)
				{
					if (CurrRow == 0)
					{
						CurrHeight = Height1;
						CurrWidth = CurrWidth1;
						CurrWidth1 += control.Width + GetSizeFromDpiInt(HorizontalControlsInterspace);
					}
					else if (CurrRow == 1)
					{
						CurrHeight = Height2;
						CurrWidth = CurrWidth2;
						CurrWidth2 += control.Width + GetSizeFromDpiInt(HorizontalControlsInterspace);
					}
					else if (CurrRow == 2)
					{
						CurrHeight = Height3;
						CurrWidth = CurrWidth3;
						CurrWidth3 += control.Width + GetSizeFromDpiInt(HorizontalControlsInterspace);
					}

					control.Location = new Point(CurrWidth, CurrHeight);
					CurrRow++;
					if (ShouldMoveToNextColumn(control, CurrRow))
					{
						CurrRow = 0;
					}
				}
		}

		/// <summary>
		/// Gets the width of the max child controls.
		/// </summary>
		/// <returns></returns>
		internal int GetMaxChildControlsWidth()
		{
			// in one-row mode the child controls are not displayed
			if (SectionType == RibbonTabSectionType.OneRow)
				return 0;
			if (LeftControls.Count == 0)
				return 0;
			// This uses the same column walk as BstgRecalcControls, so the width found here
			// matches the layout. The result includes the left start offset and the spacing after
			// the last control.
			int HorizonalInit = DisplayRectangle.X + GetSizeFromDpiInt(HorizontalControlsInterspace) + 1;
			int CurrWidth1 = HorizonalInit;
			int CurrWidth2 = HorizonalInit;
			int CurrWidth3 = HorizonalInit;
			int MaxChildWidth = 0;
			int CurrRow = 0;
			foreach (BstgControl control in LeftControls)
				if (control.Visible)
				{
					if (CurrRow == 0)
						CurrWidth1 += control.Width + GetSizeFromDpiInt(HorizontalControlsInterspace);
					else if (CurrRow == 1)
						CurrWidth2 += control.Width + GetSizeFromDpiInt(HorizontalControlsInterspace);
					else if (CurrRow == 2)
						CurrWidth3 += control.Width + GetSizeFromDpiInt(HorizontalControlsInterspace);

					CurrRow++;
					if (ShouldMoveToNextColumn(control, CurrRow))
					{
						CurrRow = 0;
					}
				}
			// This is the right edge of the longest row.
			MaxChildWidth += Math.Max(CurrWidth1, Math.Max(CurrWidth2, CurrWidth3));
			return MaxChildWidth;
		}

		/// <summary>
		/// <see cref="Control.OnSizeChanged(System.EventArgs)"/>.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnSizeChanged(EventArgs e)
		{
			// The whole section is repainted on resize because the gradient and divider are drawn
			// relative to DisplayRectangle.
			Invalidate();
			base.OnSizeChanged(e);
		}

		/// <summary>
		/// Closes all menus.
		/// </summary>
		/// <param name="selectedControl">The selected control.</param>
		internal void CloseAllMenus(BstgControl selectedControl)
		{
			// Menus are closed in the children of every other top-level control in the view, never
			// in this section's own children.
			foreach (BstgControl ParentControl in this.ParentRibbonTabView.LeftControls)
			{
				if (ParentControl != this)
				{
					foreach (BstgControl CurrControl in ParentControl.LeftControls)
					{
						if (CurrControl != selectedControl)
						{
							if (CurrControl is RibbonTabFlyoutAnchor)
								(CurrControl as RibbonTabFlyoutAnchor).CloseMenu();
							if (CurrControl is RibbonTabDropDown)
								(CurrControl as RibbonTabDropDown).CloseMenu();
							if (CurrControl is RibbonTabComboBox)
								(CurrControl as RibbonTabComboBox).CloseMenu();
							if (CurrControl is RibbonTabSplitButton)
								(CurrControl as RibbonTabSplitButton).CloseMenu();
							if (CurrControl is RibbonTabMRUSplitButton)
								(CurrControl as RibbonTabMRUSplitButton).CloseMenu();
						}
					}
				}
			}
		}

		/// <summary>
		/// <see cref="Control.OnLocationChanged(System.EventArgs)"/>.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLocationChanged(EventArgs e)
		{
			// process during the scrolling
			foreach (BstgControl Ctrl in LeftControls)
			{
				// When the section moves, for example while scrolling, any open menu is reopened
				// so it follows its owner.
				if (Ctrl is RibbonTabFlyoutAnchor && (Ctrl as RibbonTabFlyoutAnchor).IsMenuShown)
					(Ctrl as RibbonTabFlyoutAnchor).ReOpenMenu();
				if (Ctrl is RibbonTabDropDown && (Ctrl as RibbonTabDropDown).IsMenuShown)
					(Ctrl as RibbonTabDropDown).ReOpenMenu();
				if (Ctrl is RibbonTabComboBox && (Ctrl as RibbonTabComboBox).IsMenuShown)
					(Ctrl as RibbonTabComboBox).ReOpenMenu();
				if (Ctrl is RibbonTabSplitButton && (Ctrl as RibbonTabSplitButton).IsMenuShown)
					(Ctrl as RibbonTabSplitButton).ReOpenMenu();
				if (Ctrl is RibbonTabMRUSplitButton && (Ctrl as RibbonTabMRUSplitButton).IsMenuShown)
					(Ctrl as RibbonTabMRUSplitButton).ReOpenMenu();
			}
			base.OnLocationChanged(e);
		}
		#endregion Methods 

		#region Nested Classes (1) 

		/// <summary>
		/// Container class for storing the position of a strip control in ResetParentInStrip to keep a proper order.
		/// </summary>
		public class StripControlPosition
		{
			/// <summary>
			/// The RibbonTabStrip-based control.
			/// </summary>
			public BstgControl StripControl;
			/// <summary>
			/// Current position of the control.
			/// </summary>
			public int Position;

			/// <summary>
			/// Initializes a new instance of the <see cref="StripControlPosition"/> class.
			/// </summary>
			/// <param name="stripControl">The strip control.</param>
			/// <param name="position">The position.</param>
			public StripControlPosition(BstgControl stripControl, int position)
			{
				StripControl = stripControl;
				Position = position;
			}
		}
		#endregion Nested Classes 
	}
	#endregion RibbonTabGroupSection
}
