/*
 * Hosts a row of designer controls as a command bar: it keeps the `LeftControls` list in order,
 * lays those controls out left to right, paints the gradient bar behind them, and repositions them
 * when they are dragged. Layout and painting both depend on `ResizeBaseRectangles`, which sizes
 * `CommandBarRectangle` from the current controls, so that rectangle is recomputed before it is
 * used. Selection changes and control moves raise "Before…" events first, and a handler can set
 * `Cancel` to stop the change. The view is its own `ParentCommandBarView`, so child controls that
 * walk up to their root reach this object and raise events through it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// BSTG Designer Document Window
	/// </summary>
	[ComVisible(false), ToolboxItem(false)] 
	public class CommandBarView : BstgControl
	{
		#region Public Properties
		/// <summary>
		/// Enables and disables drag and drop functionality of the Document Window
		/// </summary>
		public bool EnableDragAndDrop = false;
		/// <summary>
		/// Enables and disables Reflect Custom Context Menu
		/// </summary>
		public bool EnableCustomContextMenu = false;
		#endregion
		#region Public Methods
		/// <summary>
		/// `Dispose` releases the context menu and the drag line. `LatestOpenedMenu` is read by the
		/// `SelectedControl` setter to close an open combo box menu.
		/// </summary>
		internal BstgCustomContextMenu CustomContextMenu = null;
		internal BstgControl LastCheckedLeftControl = null;
		internal BstgDragDropLine DragDropLine = null;
		internal BstgControl LatestOpenedMenu = null;

		/// <summary>
		/// Raise the BstgBeforeSelectedChanged Event
		/// </summary>
		public event BstgBeforeSelectedChanged_EventHandler BstgBeforeSelectedChanged = null;

		/// <summary>
		/// Raise the BstgBeforeControlAdded Event
		/// </summary>
		public event BstgBeforeControlAdded_EventHandler BstgBeforeControlAdded = null;
		/// <summary>
		/// Each Raise method checks for subscribers before invoking, so raising an event nobody
		/// handles does nothing. The handlers get this view as sender and can change `e`, for
		/// example by setting `Cancel`.
		/// </summary>
		internal void RaiseBstgBeforeControlAdded(BstgControlAddedEventArgs e)
		{
			if (this.BstgBeforeControlAdded != null)
				this.BstgBeforeControlAdded(this, e);
		}

		/// <summary>
		/// Raise the BstgAfterControlAdded Event
		/// </summary>
		public event BstgAfterControlAdded_EventHandler BstgAfterControlAdded = null;
		internal void RaiseBstgAfterControlAdded(BstgControlAddedEventArgs e)
		{
			if (this.BstgAfterControlAdded != null)
				this.BstgAfterControlAdded(this, e);
		}

		/// <summary>
		/// Raise the BstgBeforeControlRemoved Event
		/// </summary>
		public event BstgBeforeControlRemoved_EventHandler BstgBeforeControlRemoved = null;
		internal void RaiseBstgBeforeControlRemoved(BstgBeforeControlRemovedEventArgs e)
		{
			if (this.BstgBeforeControlRemoved != null)
				this.BstgBeforeControlRemoved(this, e);
		}

		/// <summary>
		/// Raise the BstgBeforeControlMoved Event
		/// </summary>
		public event BstgBeforeControlMoved_EventHandler BstgBeforeControlMoved = null;
		internal void RaiseBstgBeforeControlMoved(BstgBeforeControlMovedEventArgs e)
		{
			if (this.BstgBeforeControlMoved != null)
				this.BstgBeforeControlMoved(this, e);
		}

		/// <summary>
		/// Raise the BstgBeforeControlChangedPosition Event
		/// </summary>
		public event BstgBeforeControlChangedPosition_EventHandler BstgBeforeControlChangedPosition = null;
		internal void RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPositionEventArgs e)
		{
			if (this.BstgBeforeControlChangedPosition != null)
				this.BstgBeforeControlChangedPosition(this, e);
		}

		/// <summary>
		/// Raise the ControlDoubleClicked Event
		/// </summary>
		public event BstgControlDoubleClicked_EventHandler BstgControlDoubleClicked = null;
		internal void RaiseBstgControlDoubleClicked(BstgControlDoubleClickedEventArgs e)
		{
			if (this.BstgControlDoubleClicked != null)
				this.BstgControlDoubleClicked(this, e);
		}

		/// <summary>
		/// Raise the BstgControlRightMouseButtonUp Event
		/// </summary>
		public event BstgControlRightMouseButtonUp_EventHandler BstgControlRightMouseButtonUp = null;
		internal void RaiseBstgControlRightMouseButtonUp(BstgControlRightMouseButtonUpEventArgs e)
		{
			if (this.BstgControlRightMouseButtonUp != null)
				this.BstgControlRightMouseButtonUp(this, e);
		}
		#endregion
		/// <summary>
		/// Left controls are child windows that paint themselves, so repainting the view alone
		/// would leave them in the old style.
		/// </summary>
		private void InvalidateLeftControls()
		{
			foreach (BstgControl leftControl in this.LeftControls)
				leftControl.Invalidate();
		}

		/// <summary>
		/// Specifies the default visual appearance for controls derived from the BstgControl base class on the BSTG Designer.
		/// Controls will appear when hosts in a Microsoft Office Word or Excel
		/// </summary>
		public BstgOfficeThemeStyleEnum OfficeStyle
		{
			get { return officeStyle; }
			set
			{
				// Assigning the same value returns early, so no repaint is requested.
				if (officeStyle == value) return;
				officeStyle = value;
				this.Invalidate();
				this.InvalidateLeftControls();
			}
		}
		private BstgOfficeThemeStyleEnum officeStyle;

		/// <summary>
		/// Allows to specify what application (Microsoft Word or Excel) the UI component is being designed with using the BSTG Designer
		/// </summary>
		public BstgOfficeApplicationStyleEnum OfficeApplication
		{
			get { return officeApplication; }
			set
			{
				if (officeApplication == value) return;
				officeApplication = value;
				this.Invalidate();
				this.InvalidateLeftControls();
			}
		}
		private BstgOfficeApplicationStyleEnum officeApplication;

		internal bool UpdateControlsSizes
		{
			get { return updateControlsSizes; }
			set
			{
				// The setter returns early when the value is unchanged or when the flag is already
				// true. Once `EndUpdate` has set it to true, later calls to `BeginUpdate` or
				// `EndUpdate` change nothing, and tab columns are resized only on that first
				// change to true.
				if ((value == this.updateControlsSizes) || (updateControlsSizes)) return;
				updateControlsSizes = value;
				if (updateControlsSizes)
					foreach (BstgControl leftControl in this.LeftControls)
						if (leftControl is BstgTab)
							(leftControl as BstgTab).ResizeColums();
			}
		}
		private bool updateControlsSizes;

		/// <summary>
		/// Begins the update.
		/// </summary>
		public void BeginUpdate() { this.UpdateControlsSizes = false; }

		/// <summary>
		/// Ends the update.
		/// </summary>
		public void EndUpdate() { this.UpdateControlsSizes = true; }

		/// <summary>
		/// Specifies the control that is selected in the BSTG Designer
		/// </summary>
		public BstgControl SelectedControl
		{
			get { return this.selectedControl; }
			set
			{
				// The previous control is kept so it can be repainted without its selection look
				// after the field changes.
				BstgControl prevSelectedControl = this.selectedControl;
				if (!ReferenceEquals(prevSelectedControl, value))
				{
					// Handlers see the proposed control before the field changes. If any of them
					// sets `Cancel`, the old selection stays and nothing is repainted.
					if (this.BstgBeforeSelectedChanged != null)
					{
						string s = "";
						BstgBeforeSelectedChangedEventArgs e = new BstgBeforeSelectedChangedEventArgs(value, s);
						this.BstgBeforeSelectedChanged(this, e);
						if (e.Cancel) return;
					}
					this.selectedControl = value;
					// selected control must not be null
					if (prevSelectedControl != null) prevSelectedControl.Invalidate();
					// Selecting null only clears the selection, so there is nothing new to repaint.
					if (selectedControl != null)
						selectedControl.Invalidate();
					// An open menu that belongs to a combo box is closed when focus moves to a
					// different control. A menu on the newly selected control itself stays open.
					if ((this.LatestOpenedMenu != null) && 
						(this.LatestOpenedMenu is CommandBarComboBox) &&
						(!ReferenceEquals(this.LatestOpenedMenu, selectedControl))) LatestOpenedMenu.CloseMenu();
				}
			}
		}
		private BstgControl selectedControl = null;
		/// <summary>
		/// The placeholder child created in the constructor. `BstgRecalcControls` places it to the
		/// right of the last control and just below the bar.
		/// </summary>
		private CommandBarEmpty EmptyControl = null;
		/// <summary>
		/// Set only by `ResizeBaseRectangles`. `OnPaint` and `BstgRecalcControls` read it for the
		/// bar's bounds.
		/// </summary>
		private Rectangle commandBarRectangle;
		internal bool ResetActivated = false;

		#region Designer support
		/// <summary>
		/// <PRIVATE />
		/// </summary>
		protected override void Dispose(bool disposing)
		{ 
			// Exceptions while disposing the owned helpers are swallowed, so `base.Dispose` still
			// runs and the control itself is released.
			try
			{
				if (this.CustomContextMenu != null)
				{
					this.CustomContextMenu.Dispose();
					this.CustomContextMenu = null;
				}
				if (this.DragDropLine != null) 
				{
					this.DragDropLine.Dispose();
					this.DragDropLine = null;
				}

			}
			catch {}
			base.Dispose(disposing); 
		}
		#endregion

		/// <summary>
		/// ctor - CommandBarView class
		/// </summary>
		public CommandBarView()
		{
			this.CustomContextMenu = null;
			this.DragDropLine = null;
			// Both setters invalidate the view and its left controls. The list is iterated here
			// before any control has been added.
			this.OfficeStyle = BstgOfficeThemeStyleEnum.Blue;
			this.OfficeApplication = BstgOfficeApplicationStyleEnum.Word;
			// Pointing the root reference at itself lets code shared with child controls treat
			// this view like any other root, for example when `BstgChangeControlPos` uses
			// `ParentCommandBarView.AddedControls`.
			this.ParentCommandBarView = this;
			this.IsDragAndDropAllowed = false;
			this.AutoScroll = true;
			this.TopControlsInterspace = GetSizeFromDpiInt(1);
			this.EmptyControl = new CommandBarEmpty(this);
			this.Controls.Add(this.EmptyControl);
		}

		/// <summary>
		/// <PRIVATE />
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
		}

		/// <summary>
		/// <PRIVATE />
		/// </summary>
		protected override void OnScroll(ScrollEventArgs se)
		{
			// With `AutoScroll` on, the `DisplayRectangle` that the bar is painted against moves
			// when scrolling, so the whole surface is repainted to keep it in place.
			this.Invalidate();
			base.OnScroll(se);
		}

		/// <summary>
		/// <PRIVATE />
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			this.Invalidate();
			base.OnMouseWheel(e);
		}

		internal int OccupiedID = int.MinValue;

		/// <summary>
		/// <PRIVATE />
		/// </summary>
		internal Rectangle CommandBarRectangle
		{
			get { return this.commandBarRectangle; }
			set { this.commandBarRectangle = value; }
		}

		/// <summary>
		/// <PRIVATE />
		/// </summary>
		protected override void  OnPaint(PaintEventArgs e)
		{
            // The whole display area is cleared to white first. The bar is then painted over the
            // top strip only, and everything below stays white.
            Brush whiteBrush = new SolidBrush(Color.White);
            e.Graphics.FillRectangle(whiteBrush, DisplayRectangle);
            if (whiteBrush != null)
                whiteBrush.Dispose();
			Pen aPen = null;
			// The bar rectangle is recomputed on every paint, so it follows controls added or
			// resized since the last layout.
			ResizeBaseRectangles();
			Rectangle topRect = new Rectangle(this.DisplayRectangle.X, this.DisplayRectangle.Y, 
				this.DisplayRectangle.Width, this.CommandBarRectangle.Height + 1);
            LinearGradientBrush aBackBrushBar = new LinearGradientBrush(this.DisplayRectangle, Color.FromArgb(158, 190, 245), Color.FromArgb(195, 218, 249), LinearGradientMode.Horizontal);
            e.Graphics.FillRectangle(aBackBrushBar, topRect);
            if (aBackBrushBar != null)
                aBackBrushBar.Dispose();
			// The bar is split into an upper and a lower gradient band that share one row. For
			// example, with a height of 25, the upper band is 25/2+1 = 13 rows tall, and the lower
			// band starts 12 rows down and is 25-13 = 12 rows tall.
			Rectangle aRect = new Rectangle(CommandBarRectangle.X + 1, CommandBarRectangle.Y + 1, CommandBarRectangle.Width - 2, Convert.ToInt32(CommandBarRectangle.Height / 2) + 1);
			Rectangle anotherRect = new Rectangle(CommandBarRectangle.X + 1,
				CommandBarRectangle.Y + aRect.Height - 1, CommandBarRectangle.Width - 2,
				CommandBarRectangle.Height - aRect.Height);
			// The brush rectangle is one pixel larger than the band above and below, so the
			// gradient's end colours fall just outside the band and no hard edge row appears.
			LinearGradientBrush aBackBrush = new LinearGradientBrush(
                new Rectangle(aRect.X, aRect.Y - 1, aRect.Width, aRect.Height + 2), Color.FromArgb(221, 236, 254),
                Color.FromArgb(202, 222, 248), LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(aBackBrush, aRect);
			// next part of background
			LinearGradientBrush anotherBackBrush = new LinearGradientBrush(
                new Rectangle(anotherRect.X, anotherRect.Y - 1, anotherRect.Width, anotherRect.Height + 2),
				Color.FromArgb(202, 222, 248),
                Color.FromArgb(100, 148, 219), LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(anotherBackBrush, anotherRect);
			// Dark bottom edge, kept two pixels in from the left corner and three from the right
			// so it does not reach the rounded corners.
			aPen = new Pen(Color.FromArgb(59, 97, 156), 1);
			Point[] aPointsPen = new Point[2];
			aPointsPen[0] = new Point(CommandBarRectangle.Left + 2, CommandBarRectangle.Bottom - 1);
			aPointsPen[1] = new Point(CommandBarRectangle.Right - 3, CommandBarRectangle.Bottom - 1);
			e.Graphics.DrawLines(aPen, aPointsPen);
			if (aPen != null)
				aPen.Dispose();
			// draw top border
			aPen = new Pen(Color.FromArgb(221, 236, 254), 1);
			aPointsPen = new Point[2];
			aPointsPen[0] = new Point(CommandBarRectangle.Left + 2, CommandBarRectangle.Top);
			aPointsPen[1] = new Point(CommandBarRectangle.Right - 3, CommandBarRectangle.Top);
			e.Graphics.DrawLines(aPen, aPointsPen);
			if (aPen != null)
				aPen.Dispose();

			// The four vertical one-pixel lines extend the two band gradients over the bar's left
			// and right edges, next to the inset bands.
			aPen = new Pen(aBackBrush, 1);
			aPointsPen = new Point[2];
			aPointsPen[0] = new Point(aRect.X - 1, aRect.Y + 1);
			aPointsPen[1] = new Point(aRect.X - 1, aRect.Bottom);
			e.Graphics.DrawLines(aPen, aPointsPen);
			if (aPen != null) aPen.Dispose();

			aPen = new Pen(anotherBackBrush, 1);
			aPointsPen = new Point[2];
			aPointsPen[0] = new Point(anotherRect.X - 1, anotherRect.Y);
			aPointsPen[1] = new Point(anotherRect.X - 1, anotherRect.Bottom - 2);
			e.Graphics.DrawLines(aPen, aPointsPen);
			if (aPen != null) aPen.Dispose();

			aPen = new Pen(aBackBrush, 1);
			aPointsPen = new Point[2];
			aPointsPen[0] = new Point(aRect.Right, aRect.Y + 1);
			aPointsPen[1] = new Point(aRect.Right, aRect.Bottom);
			e.Graphics.DrawLines(aPen, aPointsPen);
			if (aPen != null) aPen.Dispose();
			
			aPen = new Pen(anotherBackBrush, 1);
			aPointsPen = new Point[2];
			aPointsPen[0] = new Point(anotherRect.Right, anotherRect.Y);
			aPointsPen[1] = new Point(anotherRect.Right, anotherRect.Bottom - 2);
			e.Graphics.DrawLines(aPen, aPointsPen);
			if (aPen != null) aPen.Dispose();
			if (aBackBrush != null)
                aBackBrush.Dispose();

			if (anotherBackBrush != null)
                anotherBackBrush.Dispose();

            // The brush variable is reused for corner pixels. The opaque light colour rounds the
            // two top corners, and the next colour, with alpha 50, softens the two bottom corners.
            whiteBrush = new SolidBrush(Color.FromArgb(188, 212, 250));
			Rectangle pixelRect = new Rectangle(CommandBarRectangle.X + 1, CommandBarRectangle.Y, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);
			pixelRect = new Rectangle(CommandBarRectangle.X, CommandBarRectangle.Y + 1, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);
			pixelRect = new Rectangle(CommandBarRectangle.Right - 2, CommandBarRectangle.Y, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);
			pixelRect = new Rectangle(CommandBarRectangle.Right - 1, CommandBarRectangle.Y + 1, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);

            whiteBrush = new SolidBrush(Color.FromArgb(50, 59, 97, 156));
			pixelRect = new Rectangle(CommandBarRectangle.X + 1, CommandBarRectangle.Bottom - 2, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);
			pixelRect = new Rectangle(CommandBarRectangle.X, CommandBarRectangle.Bottom - 3, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);
			pixelRect = new Rectangle(CommandBarRectangle.Right - 2, CommandBarRectangle.Bottom - 2, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);
			pixelRect = new Rectangle(CommandBarRectangle.Right - 1, CommandBarRectangle.Bottom - 3, 1, 1);
            e.Graphics.FillRectangle(whiteBrush, pixelRect);

            // The grip image is read from an embedded resource, and magenta pixels become
            // transparent so only the dots show.
            Bitmap squareImage = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ObroVik.Design.resources.CommandBar.square.bmp"));
            squareImage.MakeTransparent(Color.Magenta);
			int locX = CommandBarRectangle.X + GetSizeFromDpiInt(3);
			int locY = DisplayRectangle.Y + GetSizeFromDpiInt(5) + 1;
			Rectangle drawRect;
			// Grip squares are stacked down the bar's left edge, each one image height plus one
			// scaled pixel below the last. Drawing stops once the next square would come within
			// five scaled pixels of the bar's bottom.
			while (locY + GetSizeFromDpiInt(5) < DisplayRectangle.Y + CommandBarRectangle.Height)
			{
				drawRect = new Rectangle(locX, locY, GetSizeFromDpiInt(squareImage.Size.Width), GetSizeFromDpiInt(squareImage.Size.Height));
				locY += GetSizeFromDpiInt(squareImage.Size.Height) + GetSizeFromDpiInt(1);
                e.Graphics.DrawImage(squareImage, drawRect);
			}
			squareImage.Dispose();

			// draw left controls borders
			bool needLeftBoard = false;
			foreach (BstgControl LeftControl in LeftControls)
			{
				needLeftBoard = false;
                // The first control never gets a separator, even if it starts a group. Later
                // controls of the four listed types get one when `BeginGroup` is set.
                if (LeftControls.IndexOf(LeftControl) != 0)
                    if (LeftControl is CommandBarButton) 
					{
						if (((LeftControl as CommandBarButton).BeginGroup) || 
							((LeftControl as CommandBarButton).BeginGroup))
						{
							needLeftBoard = true;
						}
					} 
				
					else if (LeftControl is CommandBarEditBox) 
					{
                        if ((LeftControl as CommandBarEditBox).BeginGroup)
						{
							needLeftBoard = true;
						}
					} 
				
					else if (LeftControl is CommandBarComboBox) 
					{
                        if ((LeftControl as CommandBarComboBox).BeginGroup)
						{
							needLeftBoard = true;
						}
					}

					else if (LeftControl is CommandBarPopup) 
					{
						if ((LeftControl as CommandBarPopup).BeginGroup)
						{
							needLeftBoard = true;
						}
					}

				if (needLeftBoard == true)
				{
					// Draw
					aPen = new Pen(Color.FromArgb(106, 140, 203), 1);
					aPointsPen = new Point[2];
					aPointsPen[0] = new Point(LeftControl.Left - 3, 
						CommandBarRectangle.Y + 4);
					aPointsPen[1] = new Point(LeftControl.Left - 3, 
						CommandBarRectangle.Bottom - 7);
					e.Graphics.DrawLines(aPen, aPointsPen);
					if (aPen != null) aPen.Dispose();

					aPen = new Pen(Color.FromArgb(241, 249, 255), 1);
					aPointsPen = new Point[2];
					aPointsPen[0] = new Point(LeftControl.Left - 2, 
						CommandBarRectangle.Y + 5);
					aPointsPen[1] = new Point(LeftControl.Left - 2, 
						CommandBarRectangle.Bottom - 6);
					e.Graphics.DrawLines(aPen, aPointsPen);
					if (aPen != null) aPen.Dispose();
					// End Draw
				}
			}

			// When the view itself is the selected control, a black rectangle outlines the bar.
			if (this.Equals(this.SelectedControl))
			{
				aPen = new Pen(Color.Black, 1);
				e.Graphics.DrawRectangle(aPen, new Rectangle(CommandBarRectangle.X, 
					CommandBarRectangle.Y - 1, CommandBarRectangle.Width - 1, 
					CommandBarRectangle.Height));
				if (aPen != null) aPen.Dispose();
			}
		}

		internal void ResizeBaseRectangles()
		{
			// Each size starts at a scaled minimum and grows to fit the controls. Taking the
			// minimums as 25 and 33, a control with minimum height 28 and `Right` 150, with
			// `DisplayRectangle.X` 0, gives a height of max(25, 31) = 31 and a width of max(33,
			// 150-2+4) = 152.
			int BStgHeight = GetSizeFromDpiInt(25);
			int BSTGWidth = GetSizeFromDpiInt(33);

			int indLeft = 2;
			foreach (BstgControl LeftControl in LeftControls)
			{
				BStgHeight = Math.Max(BStgHeight, LeftControl.MinimumSize.Height + 3);
				BSTGWidth = Math.Max(BSTGWidth, LeftControl.Right - indLeft - this.DisplayRectangle.X + GetSizeFromDpiInt(4));
			}
			// The bar is inset two pixels from the left and one from the top of the display area,
			// so it scrolls with the content.
			CommandBarRectangle = new Rectangle(this.DisplayRectangle.X + indLeft, this.DisplayRectangle.Y + 1,
				BSTGWidth, BStgHeight);
		}
		/// <summary>
		/// <PRIVATE />
		/// </summary>
		internal void RefreshLeftControls()
		{
			// Suspends the layout logic for the control. 
			this.SuspendLayout();

			// Hidden controls are skipped because they have nothing on screen to repaint. Layout
			// is suspended around the loop and resumed after it.
			foreach (Control leftControl in this.LeftControls)
			{
				if(leftControl.Visible)
					leftControl.Invalidate();
			}

			// Resumes usual layout logic. 
			this.ResumeLayout();
		}
		
		/// <summary>
		/// <PRIVATE />
		/// </summary>
		/// 
		internal override void BstgRecalcControls()
		{
			// The bar rectangle is refreshed first, because each control's vertical centring below
			// uses its height.
			ResizeBaseRectangles();
			// Controls are packed left to right from ten scaled pixels in. A control that begins a
			// group, other than the first, is shifted five more pixels to make room for the
			// painted separator.
			int currentX = DisplayRectangle.X + GetSizeFromDpiInt(10);
			foreach (BstgControl LeftControl in LeftControls)
			{
                if (LeftControls.IndexOf(LeftControl) != 0)
                    if (LeftControl is CommandBarButton)
					{
						if ((LeftControl as CommandBarButton).BeginGroup)
						{
							currentX = currentX + 5;
						}
					} 
				
					else if (LeftControl is CommandBarEditBox) 
					{
                        if ((LeftControl as CommandBarEditBox).BeginGroup)
						{
							currentX = currentX + 5;
						}
					} 
				
					else if (LeftControl is CommandBarComboBox) 
					{
                        if ((LeftControl as CommandBarComboBox).BeginGroup)
						{
							currentX = currentX + 5;
						}
					} 
				
					else if (LeftControl is CommandBarPopup) 
					{
                        if ((LeftControl as CommandBarPopup).BeginGroup)
						{
							currentX = currentX + 5;
						}
					}

				// Each control is centred vertically in the bar using integer division. For
				// example, a bar at Y 1 with height 31 and a control 22 high gives 1 + 9/2 = 5.
				LeftControl.Location = new Point(currentX, 
					CommandBarRectangle.Y + Convert.ToInt32((CommandBarRectangle.Height - LeftControl.Height)/2));
				currentX = currentX + LeftControl.Size.Width;
			}

			// The placeholder sits ten scaled pixels past the last control and one pixel below the
			// bar, so it marks the free area after the row.
			EmptyControl.Location = new Point(currentX + GetSizeFromDpiInt(10), CommandBarRectangle.Bottom + 1);
			this.Invalidate();
		}

		public bool EnableDragAndDropPreviewLine = true;

		// DPI scaling
		public bool EnableDPIScaling = true;

		/// <summary>
		/// Controls queued here are attached by `BstgChangeControlPos` to the target control the
		/// first time they are dropped, and are then removed from the list.
		/// </summary>
		internal List<BstgControl> AddedControls = new List<BstgControl>();

		internal void BstgChangeControlPos(BstgControl ChangedControl, BstgControl NewControl, Point NewPoint, int newIndex)
		{
			try
			{
				// Layout is suspended inside the `try`. The `finally` resumes it on every early
				// return and after any exception, and the empty `catch` swallows those exceptions.
				this.SuspendLayout();

				if (NewControl == null) return;

				// A control still in the root's `AddedControls` list is appended to the target's
				// children and laid out there. No position-change event is raised for this case.
				if (this.ParentCommandBarView != null)
				if (this.ParentCommandBarView.AddedControls.Contains(ChangedControl))
				{
					this.ParentCommandBarView.AddedControls.Remove(ChangedControl);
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

				// The value -555 in `newIndex` is the case with no explicit index. When the
				// dragged control may shuffle among controls of the target's type, it takes the
				// target's place, within the same parent or in the target's parent.
				if ((ChangedControl.DragAndDropShuffles.Contains(NewControl.GetType())) &&
					(newIndex == -555))
				{
					if (ReferenceEquals(ChangedControl.Parent, NewControl.Parent))
					{
						BstgControl baseParent = NewControl.Parent as BstgControl;
						int indexOfNew = 0;
						int indexOfOld = 0;
						if (baseParent != null)
						{       
							indexOfNew = baseParent.LeftControls.IndexOf(NewControl);
							indexOfOld = baseParent.LeftControls.IndexOf(ChangedControl);
						}
						BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPosition_Event = new 
							BstgBeforeControlChangedPositionEventArgs(ChangedControl, baseParent, indexOfNew);
						if (this.ParentCommandBarView != null)
							this.ParentCommandBarView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPosition_Event);
						// A handler that cancels the event leaves both lists untouched.
						if (BstgBeforeControlChangedPosition_Event.Cancel) return;

						// The control is removed before being reinserted, which moves every later
						// index down by one. For example, old index 1 and target index 4 give an
						// insert at 3.
						if (indexOfNew > indexOfOld)
							indexOfNew = indexOfNew - 1;
						if (baseParent != null) 
						{
							baseParent.LeftControls.RemoveAt(indexOfOld);
							baseParent.LeftControls.Insert(indexOfNew, ChangedControl);
							baseParent.BstgRecalcControls();
							baseParent.SetControlMinimumSize();
						}
					}
					else
					{
						// The control moves to the target's parent at the target's index, is
						// removed from its old parent, and both parents are laid out again.
						BstgControl baseNewParent = NewControl.Parent as BstgControl;
						BstgControl baseOldParent = ChangedControl.Parent as BstgControl;
						int indexOfNew = 0;
						int indexOfOld = 0;
						if (baseNewParent != null)
							indexOfNew = baseNewParent.LeftControls.IndexOf(NewControl);
                        if (baseOldParent != null)
							indexOfOld = baseOldParent.LeftControls.IndexOf(ChangedControl);
						BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPosition_Event = new
							BstgBeforeControlChangedPositionEventArgs(ChangedControl, baseNewParent, indexOfNew);
						if (this.ParentCommandBarView != null)
							this.ParentCommandBarView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPosition_Event);
						if (BstgBeforeControlChangedPosition_Event.Cancel) return;
						if (baseOldParent != null)
							baseOldParent.LeftControls.Remove(ChangedControl);
						if (baseNewParent != null) 
						{
							ChangedControl.Parent = baseNewParent;
							baseNewParent.LeftControls.Insert(indexOfNew, ChangedControl);
							baseNewParent.BstgRecalcControls();
							baseNewParent.SetControlMinimumSize();
						}
						if (baseOldParent != null) 
						{
							baseOldParent.BstgRecalcControls();
							baseOldParent.SetControlMinimumSize();
						}
						ChangedControl.SetControlSize();
					}
				}
				else if (BstgService.IsIncludeParentType(NewControl, ChangedControl.DragAndDropParents))
				{
					// Any value other than -555 is an explicit insert index. Without one, the
					// index is taken from the drop point.
					bool Insert = (newIndex != -555);
					if (ChangedControl.DragAndDropParents.Contains(NewControl.GetType()))
					{
						BstgControl baseNewParent = NewControl;
						BstgControl baseOldParent = ChangedControl.Parent as BstgControl;
						int indexOfNew = 0;
						if (Insert)
						{
							indexOfNew = newIndex;
						}
						else if (baseNewParent != null)
						{
							// The drop point is converted to the new parent's coordinates. The
							// index becomes one past the last child whose bottom is above the
							// point. For example, with bottoms 20, 40 and 60 and a point at Y 45,
							// the index becomes 2.
							Point newPt = baseNewParent.PointToClient(NewPoint);
							indexOfNew = 0;
							foreach (BstgControl leftControl in baseNewParent.LeftControls)
							{
								if (leftControl.Bottom < newPt.Y)
									indexOfNew = baseNewParent.LeftControls.IndexOf(leftControl) + 1;
								if (newPt.Y < leftControl.Bottom)
									break;
							}
						}

						BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPosition_Event = new
							BstgBeforeControlChangedPositionEventArgs(ChangedControl, baseNewParent, indexOfNew);
						if (this.ParentCommandBarView != null)
							this.ParentCommandBarView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPosition_Event);
						if (BstgBeforeControlChangedPosition_Event.Cancel) return;
						ChangedControl.Parent = baseNewParent;
						if (baseOldParent != null)
							baseOldParent.LeftControls.Remove(ChangedControl);
						if (baseNewParent != null)
						{
							// The index is clamped to the child count, so an explicit index past
							// the end appends.
							if (indexOfNew > baseNewParent.LeftControls.Count)
								indexOfNew = baseNewParent.LeftControls.Count;
							baseNewParent.LeftControls.Insert(indexOfNew, ChangedControl);
							if (ChangedControl.ParentOfficeMenuView != null)
								ChangedControl.SetControlMinimumSize();
							baseNewParent.BstgRecalcControls();
							baseNewParent.SetControlMinimumSize();
						}
						if (baseOldParent != null) 
						{
							baseOldParent.BstgRecalcControls();
							baseOldParent.SetControlMinimumSize();
						}
						ChangedControl.SetControlSize();
					}
					else
					{
						// The target is not itself an allowed parent, so an explicit index has no
						// list to apply to. The control is placed in the nearest allowed ancestor,
						// at the index of the previous control found for those parent types.
						if (Insert) return;
						// inserting previous control's child
						BstgControl newParent = BstgService.GetFirstIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
						BstgControl baseOldParent = ChangedControl.Parent as BstgControl;
						BstgControl prevControl = BstgService.GetPreviousControlIncludeParentType(NewControl, ChangedControl.DragAndDropParents);
						int indexOfNew = 0;
						if (newParent != null)
							indexOfNew = newParent.LeftControls.IndexOf(prevControl);
						if (baseOldParent != null)
							baseOldParent.LeftControls.IndexOf(ChangedControl);

						BstgBeforeControlChangedPositionEventArgs BstgBeforeControlChangedPosition_Event = new 
							BstgBeforeControlChangedPositionEventArgs(ChangedControl, newParent, indexOfNew);
						if (this.ParentCommandBarView != null)
							this.ParentCommandBarView.RaiseBstgBeforeControlChangedPosition(BstgBeforeControlChangedPosition_Event);
						if (BstgBeforeControlChangedPosition_Event.Cancel) return;
						if (baseOldParent != null)
							baseOldParent.LeftControls.Remove(ChangedControl);
						// The parent reference is changed only when the previous control lives
						// under a different parent than the dragged control.
						if (!ReferenceEquals(prevControl.Parent, ChangedControl.Parent)) ChangedControl.Parent = newParent;
						if (newParent != null) 
						{
							if (indexOfNew > newParent.LeftControls.Count)
								indexOfNew = indexOfNew - 1;
							newParent.LeftControls.Insert(indexOfNew, ChangedControl);
						}
						ChangedControl.SetControlSize();
						if (newParent != null) 
						{
							newParent.BstgRecalcControls();
							newParent.SetControlMinimumSize();
						}
						if (baseOldParent != null)
						{
							baseOldParent.BstgRecalcControls();
							baseOldParent.SetControlMinimumSize();
						}
					}
				}
			}
			catch
			{
			}
			finally
			{
				this.ResumeLayout();
			}
		}
	}
}
