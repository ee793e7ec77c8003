/*
 * Implements the drop-down list panel that opens under a combo box or drop-down owner and holds
 * BstgItem rows. The panel is created hidden as a direct child of the BstgView, so ShowMenu and
 * ReOpenMenu place it through screen coordinates just under ParentMenu. CloseMenu hides it and
 * repaints the owner. Rows added with AddBstgItem are stacked top to bottom by BstgRecalcControls.
 * SetControlMinimumSize takes the width from the owner's edit box and then resizes every row
 * through BstgResetControlsWidth, and IsMenuShown keeps ShowMenu from running twice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary> 
	/// BstgItemsContainer 
	/// </summary> 
	public class BstgItemsContainer : BstgControl
    {
		#region Internal members

		/// <summary> 
		/// Parent control container
		/// </summary> 
		internal BstgControl ParentMenu;

		/// <summary> 
		/// If menu is shown
		/// </summary> 
		internal bool IsMenuShown;

		#endregion

		#region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentView">parent BstgControl</param>
        /// <param name="parentMenu">parent menu control</param>
		internal BstgItemsContainer(BstgView parentView, BstgControl parentMenu)
		{
			// Each panel is a direct child of the view, hidden and with dragging off, so it can be
			// raised above other controls when opened.
			ParentBstgView = parentView;
			parentView.Controls.Add(this);
			Visible = false;
			ParentMenu = parentMenu;
			IsMouseOverInvalidate = false;
			IsDragAndDropAllowed = false;
			AllowedCloseMenuIfSelected = false;
			Location = new Point(0, 0);
			// One pixel gap above the first row, used as the start offset in BstgRecalcControls.
			TopControlsInterspace = 1;
			SetControlMinimumSize();
			SetControlSize();
		}

		#endregion

		#region BstgControl Overrided members

		/// <summary>
		/// Sets minimum control size (i.e. Size with no caption)
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			// Width follows the owner. A combo box gives edit box plus button width, a drop-down
			// gives the edit box width, and any other owner or a null one keeps 3. Height stays 3.
			// Example: an edit box of 120 and a button of 17 give 137.
			int MinimumHeight = 3;
			int MinimumWidth = 3;
			if (ParentMenu != null)
			{
				if (ParentMenu is BstgComboBox) 
					MinimumWidth = (ParentMenu as BstgComboBox).EditBoxRectangle.Width + (ParentMenu as BstgComboBox).ButtonBoxRectangle.Width;
				else if (ParentMenu is BstgDropDown) 
					MinimumWidth = (ParentMenu as BstgDropDown).EditBoxRectangle.Width;
			}
			MinimumSize = new Size(MinimumWidth, MinimumHeight);
			// The panel resizes itself first and then its rows, and each BstgItem sizes itself
			// from MinimumChildControlsWidth minus 2. A BstgItem's client-size change calls this
			// method on its parent, so row resizing leads back here.
			SetControlSize();
			BstgResetControlsWidth();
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
			// White fill, then a grey outline with 2 px cut corners. The top and bottom polylines
			// carry the diagonal corners, and the two side lines join them.
			base.OnPaint(e);
			SolidBrush b = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(b, this.DisplayRectangle);
			b.Dispose();
			Point[] BorderWhitePoints;

			//edges
			Pen border = new Pen(Color.FromArgb(167, 171, 176), 1);
			BorderWhitePoints = new Point[4];
			BorderWhitePoints[0] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
			BorderWhitePoints[1] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Y);
			BorderWhitePoints[2] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Y);
			BorderWhitePoints[3] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
			e.Graphics.DrawLines(border, BorderWhitePoints);
			BorderWhitePoints = new Point[4];
			BorderWhitePoints[0] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
			BorderWhitePoints[1] = new Point(this.DisplayRectangle.Right - 3, this.DisplayRectangle.Bottom - 1);
			BorderWhitePoints[2] = new Point(this.DisplayRectangle.X + 2, this.DisplayRectangle.Bottom - 1);
			BorderWhitePoints[3] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
			e.Graphics.DrawLines(border, BorderWhitePoints);


			BorderWhitePoints = new Point[2];
			BorderWhitePoints[0] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Y + 2);
			BorderWhitePoints[1] = new Point(this.DisplayRectangle.X, this.DisplayRectangle.Bottom - 3);
			e.Graphics.DrawLine(border, BorderWhitePoints[0], BorderWhitePoints[1]);
			BorderWhitePoints = new Point[2];
			BorderWhitePoints[0] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Y + 2);
			BorderWhitePoints[1] = new Point(this.DisplayRectangle.Right - 1, this.DisplayRectangle.Bottom - 3);
			e.Graphics.DrawLine(border, BorderWhitePoints[0], BorderWhitePoints[1]);

			if (border != null) border.Dispose();
		}

		/// <summary>
		/// Recalc menu position and size if was shown
		/// </summary>
		internal override void ReOpenMenu()
		{
			// ParentMenu must be set. Its edit box left edge (or 0 for other owners), taken at its
			// bottom pixel row, is mapped through the screen into view coordinates, so the list
			// overlaps the owner's last row. Example: an edit box left of 20 and an owner height
			// of 24 give the owner point (20, 23).
			int offset = 0;
			if (ParentMenu is BstgComboBox) 
				offset = (ParentMenu as BstgComboBox).EditBoxRectangle.Left;
			else if (ParentMenu is BstgDropDown) 
				offset = (ParentMenu as BstgDropDown).EditBoxRectangle.Left;
			Location = ParentBstgView.PointToClient(ParentMenu.PointToScreen(new Point(offset, ParentMenu.Height - 1)));
		}

		/// <summary>
		/// Shows menu
		/// </summary>
		internal void ShowMenu()
		{
			// The early return makes repeated calls do nothing; the flag is set only at the end,
			// after the panel is visible, raised, sized and placed.
			if (IsMenuShown)
				return;

			Visible = true;
			BringToFront();
			// The panel is sized before ReOpenMenu places it, so its width matches the owner's
			// current edit box.
			SetControlMinimumSize();
			Invalidate();
			ReOpenMenu();
			IsMenuShown = true;
		}

		/// <summary>
		/// Closes menu
		/// </summary>
		internal override void CloseMenu()
		{
			// The owner is invalidated so it repaints after the list closes; unlike ReOpenMenu,
			// this accepts a null owner.
			if (ParentMenu != null)
				ParentMenu.Invalidate();
			Visible = false;
			IsMenuShown = false;
		}

		/// <summary>
		/// When size changed
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			// The whole panel is repainted on resize so the outline is redrawn at the new edges.
			Invalidate();
			base.OnSizeChanged(e);
		}

		#endregion

		#region Controls overload members

		/// <summary>
		/// Sorts all child controls
		/// </summary>
		internal override void BstgRecalcControls()
		{
			// Visible rows are placed at X 1 going down; hidden rows are skipped and leave no gap.
			// Example: with the interspace of 1 and rows 20 high, the first two visible rows land
			// at Y 1 and Y 21.
			int increment = TopControlsInterspace;
			foreach (BstgControl control in LeftControls)
			{
				if (control.Visible == true)
				{
					control.Location = new Point(1, increment);
					increment += control.Size.Height;
				}
			}
		}

        /// <summary>
        /// Resets controls width
        /// </summary>
        internal override void BstgResetControlsWidth()
        {
            // The width is computed first because each row's SetControlSize reads
            // MinimumChildControlsWidth.
            MinimumChildControlsWidth = GetMinimumChildControlsWidth();
            foreach (BstgControl control in LeftControls)
                control.SetControlSize();
            SetControlSize();
        }

        /// <summary>
        /// Adds BstgItem control
        /// </summary>
        /// <param name="newCaption">new item new name</param>
        public BstgControl AddBstgItem(string newCaption)
		{
			// The row goes into Controls for WinForms painting and input, and into LeftControls,
			// which drives layout; its width is left to the next BstgResetControlsWidth.
			BstgItem newControl = new BstgItem(ParentBstgView);
			newControl.Caption = newCaption;
			this.Controls.Add(newControl);
			LeftControls.Add(newControl);
			BstgRecalcControls();
			return newControl;
		}

		#endregion
	}
}
