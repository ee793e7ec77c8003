using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	#region RibbonTabInsertTable
	/// <summary>
	/// Represents an insert table custom control.
	/// </summary>
	public class RibbonTabInsertTable : BstgControl
	{
		#region Fields (3)

		internal const int SquaresCount = 10;
		internal const int SquareSize = 14;
		internal const int BorderSize = 2;

		#endregion Fields

		#region Constructors (1) 
		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonTabInsertTable"/> class.
		/// </summary>
		/// <param name="ParentView">The parent view.</param>
		public RibbonTabInsertTable(RibbonTabView ParentView)
			{
				// setting the display settings
				ParentRibbonTabView = ParentView;
				// The minimum size starts at zero and is computed by SetControlMinimumSize at the
				// end of the constructor.
				MinimumSize = new Size(0, 0);
				DisplayMode = RibbonTabDisplayMode.CaptionOnly;
				IsMouseOverInvalidate = false;
				IsDragAndDropAllowed = true;
				// The menu stays open while the user points at cells, so a table size can be
				// chosen.
				AllowedCloseMenuIfSelected = false;

				// forcing calculate the minimum size for the control
				SetControlMinimumSize();
			}
		#endregion Constructors 

		#region Properties (2) 

		private Size selectedCount = new Size(0, 0);
		private Size SelectedCount
		{
			get
			{
				return selectedCount;
			}
			set
			{
				selectedCount = value;
				Invalidate();
			}
		}
		#endregion Properties 

		#region Methods (6) 
		// Protected Methods (5) 
		/// <summary>
		/// Fills the allowed controls lists.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// These are the control types that may be reordered among siblings next to the grid.
			DragAndDropShuffles.Add(typeof(RibbonTabButton));
			DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
			DragAndDropShuffles.Add(typeof(RibbonTabGallery));
			DragAndDropShuffles.Add(typeof(RibbonTabColorPicker));
			DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
			DragAndDropShuffles.Add(typeof(RibbonTabInsertTable));

			// The grid may only be dropped into a menu section.
			DragAndDropParents.Add(typeof(RibbonTabMenuSection));
		}

		/// <summary>
		/// Recalculates minimum size of the control.
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			// For example, with unscaled values this is 2 * 12 + 10 * 14 = 164 pixels, covering
			// ten squares plus the border spacing.
			int Width = GetSizeFromDpiInt(BorderSize) * 12 + SquaresCount * GetSizeFromDpiInt(SquareSize);
			MinimumSize = new Size(
				Width,
				Width);

			// re-calculating of the minimum size of the instance
			SetControlSize();
			
			BstgResetControlsWidth();
		}

		internal override void SetControlSize()
		{
			int Width = MinimumSize.Width;
			if (this.Parent != null)
				Width = (this.Parent as BstgControl).MinimumChildControlsWidth;
			Size = new Size(Width, MinimumSize.Height);
			Invalidate();
		}

		
		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.MouseLeave"/> event.
		/// </summary>
		/// <param name="e"><see cref="EventArgs"/> instance with the event data.</param>
		protected override void OnMouseLeave(EventArgs e)
		{
			// forcing invalidating during of the mouse leaving.
			SelectedCount = new Size(0, 0);
			// The highlight is cleared by resetting to 0 by 0, and the property setter repaints.
			base.OnMouseLeave(e);
		}
	
		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.MouseMove"/> event.
		/// </summary>
		/// <param name="e"><see cref="T:System.Windows.Forms.MouseEventArgs"/> instance with the event data.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// calculating the count (Width, Height) of square in the current rectangle
			int Width = Convert.ToInt32(e.Location.X / GetSizeFromDpiInt(16)) + 1;
			int Height = Convert.ToInt32(e.Location.Y / GetSizeFromDpiInt(16)) + 1;
			SelectedCount = new Size(Height, Width);
			
			base.OnMouseMove(e);
		}
	
	
		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.Forms.PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// filling the display of the insert table control
			SolidBrush br = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(br, DisplayRectangle);
			if (br != null)
				br.Dispose();
			Pen DefaultPen = new Pen(Color.Black, 1);
			Pen SelectedInnerPen = new Pen(Color.FromArgb(255, 255, 0), 1);
			Pen SelectedOuterPen = new Pen(Color.FromArgb(255, 0, 0), 1);
			// sttting initial rectangle for painting
			int Top = DisplayRectangle.Y + GetSizeFromDpiInt(BorderSize);
			int Left = DisplayRectangle.X + GetSizeFromDpiInt(BorderSize);
			for (int i = 0; i < SquaresCount; i++)
			{
				// painting each square
				for (int j = 0; j < SquaresCount; Left += GetSizeFromDpiInt(SquareSize) + GetSizeFromDpiInt(BorderSize), j++)
				{
					Rectangle area = new Rectangle(Left, Top, GetSizeFromDpiInt(SquareSize), GetSizeFromDpiInt(SquareSize));
					// Highlighted squares get an inner and an outer outline, one pixel larger,
					// instead of the default outline.
					if (i < SelectedCount.Width && j < SelectedCount.Height)    // painting the selected square
					{
						Rectangle areaOuter = new Rectangle(Left - 1, Top - 1, GetSizeFromDpiInt(SquareSize) + 1, GetSizeFromDpiInt(SquareSize) + 1);
						e.Graphics.DrawRectangle(SelectedInnerPen, area);
						e.Graphics.DrawRectangle(SelectedOuterPen, areaOuter);
						continue;
					}
					e.Graphics.DrawRectangle(DefaultPen, area);
				}
				// continuing painting
				Top += GetSizeFromDpiInt(SquareSize) + GetSizeFromDpiInt(BorderSize);
				Left = DisplayRectangle.X + GetSizeFromDpiInt(BorderSize);
			}
			if (DefaultPen != null)
				DefaultPen.Dispose();
			DefaultPen = null;
			if (SelectedInnerPen != null)
				SelectedInnerPen.Dispose();
			SelectedInnerPen = null;
			if (SelectedOuterPen != null)
				SelectedOuterPen.Dispose();
			SelectedOuterPen = null;
			base.OnPaint(e);
		}
		#endregion Methods 
	}
	#endregion RibbonTabInsertTable
}
