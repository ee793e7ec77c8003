/*
 * Draws a combo box on the designer surface: a caption on the left, then an edit box and a
 * drop-down button whose rectangles ResizeBaseRectangles works out from the measured caption
 * width. The items live in a BstgItemsContainer that shows them as a menu. OpenMenu and CloseMenu
 * record the open control in the parent view's LatestOpenedMenu, so opening one menu first closes
 * the view's previous one. Sizing runs in order: SetControlMinimumSize measures the caption,
 * SizeString and item widths, rebuilds the rectangles and has the list re-measure. SetControlSize
 * then applies the Expand rules against the parent. Mouse handlers track hover over the two boxes,
 * and OnPaint picks embedded bitmaps by state.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner {
#region BstgComboBox
	public class BstgComboBox: BstgControl {	
		/// <summary>
		/// Edit box area in client coordinates, rebuilt by ResizeBaseRectangles; its right edge is
		/// where the button box begins.
		/// </summary>
		private Rectangle editBoxRectangle;
		private Rectangle buttonBoxRectangle;
		/// <summary>
		/// Holds the item controls and their menu; it is disposed and set to null in Dispose.
		/// </summary>
		internal BstgItemsContainer ControlsList;
		private bool isMouseOverEditBox = false;
		private bool isMouseOverButtonBox = false;
		/// <summary>
		/// Sample text whose measured width sets a floor on the minimum width, so the control can
		/// be sized for a value it doesn't show yet.
		/// </summary>
		string sizeString = "";
		string text = "";

		internal Rectangle EditBoxRectangle {
			get { return editBoxRectangle; }
			set {editBoxRectangle = value; }
		}
		internal Rectangle ButtonBoxRectangle {
			get { return buttonBoxRectangle; }
			set { buttonBoxRectangle = value; }
		}

		public string SizeString{
			get {return sizeString;}
			set {
				// Assigning the same value returns early, so no measuring pass runs.
				if (value == sizeString) return;
				sizeString = value;
				this.SetControlMinimumSize();
			}
		}
		private bool IsMouseOverEditBox {
			get {return isMouseOverEditBox;}
			set {
				// Invalidates only on a real change, so moving the mouse within the same box
				// causes no repaint.
				if (value != isMouseOverEditBox){
					isMouseOverEditBox = value;
					Invalidate();
				}
			}
		}
		private bool IsMouseOverButtonBox {
			get {return isMouseOverButtonBox;}
			set {
				if (value != isMouseOverButtonBox){
					isMouseOverButtonBox = value;
					Invalidate();
				}
			}
		}

		public override string Text {
			get{ return this.text;}
			set{
				// Text is drawn inside the edit box and is separate from Caption; repaint happens
				// only on a change.
				if (this.text == value) return;
				this.text = value;
				Invalidate();}
		}

		
		public BstgComboBox(BstgView ParentView){
			this.ParentBstgView = ParentView;
			this.MinimumSize = new Size(0, GetSizeFromDpiInt(25));
			// ControlsList must exist before any sizing, because SetControlMinimumSize calls into
			// it at its end without a null check.
			this.ControlsList = new BstgItemsContainer(ParentView, this);
			// The field already holds this value, so the setter returns early and
			// SetControlMinimumSize is not called here.
			this.SizeString = "";
			this.ControlFont = new Font("Segoe UI",GetFontSizeFromDpi(9)); 
			// Caption and text are drawn left-aligned, centred vertically, on one line with no
			// trimming.
			this.CurrFormat = new StringFormat();
			this.CurrFormat.Alignment = StringAlignment.Near;
			this.CurrFormat.LineAlignment = StringAlignment.Center;
			this.CurrFormat.Trimming = StringTrimming.None;
			this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
			this.EnabledStateAllowed = true;
			this.ExpandAllowed = true;
			// With Neither, SetControlSize simply applies MinimumSize until Expand is changed.
			this.Expand = ExpandEnum.Neither;
		}
	
		protected override void Dispose(bool disposing) {
			// The list is disposed before the base control; setting it to null makes the later
			// null checks skip it.
			if (this.ControlsList != null){
				this.ControlsList.Dispose();
				this.ControlsList = null;
			}
			base.Dispose (disposing);
		}

		
		/// <summary>
		/// Width is the largest of caption + spacing + 1, caption + spacing − button width + each
		/// left item's minimum width, and caption + SizeString + 1. Example with unscaled values:
		/// caption 40, spacing 50, button 18, widest item 60, SizeString 30 gives max(91, 132, 71)
		/// = 132.
		/// </summary>
		internal override void SetControlMinimumSize() {
			Graphics currGr = this.CreateGraphics();
			int spaceSize = GetSizeFromDpiInt(50);
			SizeF size = currGr.MeasureString(this.Caption, this.ControlFont);  
			SizeF sizeS = new SizeF();
			// A null SizeString leaves sizeS at zero, so the third candidate becomes caption + 1.
			if (this.SizeString != null){
				sizeS = currGr.MeasureString(this.SizeString, this.ControlFont);
			}
			int minWidth = Convert.ToInt32(size.Width) + spaceSize + 1;
			currGr.Dispose();

			
			if (this.ControlsList != null){
				// ButtonBoxRectangle comes from the last ResizeBaseRectangles call; until that has
				// run, its width is 0.
				int minWidthItemsList = Convert.ToInt32(size.Width) + spaceSize - this.ButtonBoxRectangle.Width;
				foreach (BstgControl ctrl in this.ControlsList.LeftControls){
					minWidth = Math.Max(minWidth, minWidthItemsList + ctrl.MinimumSize.Width);
				}
			}
			
			minWidth = Math.Max(minWidth, Convert.ToInt32(size.Width) + Convert.ToInt32(sizeS.Width) + 1 );
			this.MinimumSize = new Size(minWidth, GetSizeFromDpiInt(25));
			// Setting MinimumSize can enlarge the control, so the rectangles are rebuilt from the
			// resulting DisplayRectangle.
			ResizeBaseRectangles();
			this.ControlsList.SetControlMinimumSize();
			// An open menu is reopened so it follows the new size.
			if (this.ControlsList.IsMenuShown){
				this.ControlsList.ReOpenMenu();
			}
		}
		
		/// <summary>
		/// With horizontal expansion, the control stays at its minimum inside a horizontally
		/// laid-out container. In a group box or layout container that doesn't expand horizontally,
		/// it stretches to the parent width − X − 3, never below the minimum. Otherwise it takes
		/// the parent's MinimumChildControlsWidth − 2. Height always stays at the minimum. Example:
		/// parent 300, X 10, minimum 132 gives 287.
		/// </summary>
		internal override void SetControlSize() {
			if (this.Expand == ExpandEnum.Both || this.Expand == ExpandEnum.Horizontal){
				if (this.Parent != null){
					if (this.Parent != null && (this.Parent as BstgLayoutContainer) != null &&	
						(this.Parent as BstgLayoutContainer).ChildrenLayout == ChildrenLayoutEnum.Horizontal){
						this.Size = this.MinimumSize;
					}else{
						if (this.Parent != null && 
							((this.Parent as BstgGroupBox) != null || 
							(this.Parent as BstgLayoutContainer) != null) && 
							((this.Parent as BstgControl).Expand != ExpandEnum.Both &&
							(this.Parent as BstgControl).Expand != ExpandEnum.Horizontal)){
							this.Size = new Size(Math.Max(this.MinimumSize.Width, this.Parent.Width - this.Location.X - 3), this.MinimumSize.Height);
						}else{
							this.Size = new Size((this.Parent as BstgControl).MinimumChildControlsWidth - 2, this.MinimumSize.Height);
						}
					}
				}else{
					this.Size = this.MinimumSize;
				}
			}else{
				this.Size = this.MinimumSize;
			}
			ResizeBaseRectangles();
			this.ControlsList.SetControlMinimumSize();
		}
		
		/// <summary>
		/// The edit box starts at caption width + 8 + 1 and ends where the button starts. The
		/// button is GetSizeFromDpiInt(18) wide at the right edge, and both are
		/// GetSizeFromDpiInt(23) tall at y = 1. Example, unscaled: caption 40.4, width 200 gives an
		/// edit box from 49 to 182 (width 133) and a button from 182 to 200.
		/// </summary>
		private void ResizeBaseRectangles() {
			Graphics currGr = this.CreateGraphics();
			SizeF size = currGr.MeasureString(this.Caption, this.ControlFont);
			currGr.Dispose();

			int x = Convert.ToInt32(size.Width + 8) + 1;
			this.EditBoxRectangle = new Rectangle(x, 1, this.DisplayRectangle.Width - x - GetSizeFromDpiInt(18), GetSizeFromDpiInt(23));
			this.ButtonBoxRectangle = new Rectangle(this.EditBoxRectangle.Right, 1, GetSizeFromDpiInt(18), GetSizeFromDpiInt(23));
		}
		
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
			// Hover flags update only while the control is enabled; OnPaint ignores them when it
			// is disabled.
			if (this.EnabledState){
				if (this.EditBoxRectangle.Contains(e.Location)){
					this.IsMouseOverEditBox = true;
				}else{
					this.IsMouseOverEditBox = false;
				}
				if (this.ButtonBoxRectangle.Contains(e.Location)){
					this.IsMouseOverButtonBox = true;
				}else{
					this.IsMouseOverButtonBox = false;
				}
			}
			base.OnMouseMove (e);
		}
		protected override void OnMouseLeave(System.EventArgs e) {
			if (this.EnabledState){
				this.IsMouseOverEditBox = false;
				this.IsMouseOverButtonBox = false;
			}
			base.OnMouseLeave (e);
		}
		
		/// <summary>
		/// Closes whatever control the view last opened, possibly this one, before showing this
		/// list. It registers itself only when the list exists.
		/// </summary>
		internal override void OpenMenu() {
			if (this.ParentBstgView.LatestOpenedMenu != null){
				this.ParentBstgView.LatestOpenedMenu.CloseMenu();
				this.ParentBstgView.LatestOpenedMenu = null;
			}
			if (this.ControlsList != null){
				this.ControlsList.ShowMenu();
				this.ParentBstgView.LatestOpenedMenu = this;
			}
		}

		internal override void CloseMenu() {
			if (this.ControlsList != null){
				this.ControlsList.CloseMenu();
			}
			// Cleared even when another control was the one registered.
			this.ParentBstgView.LatestOpenedMenu = null;
		}

		/// <summary>
		/// A left click on the button toggles the menu. A click outside both boxes, such as on the
		/// caption, closes it. A click in the edit box leaves it as it is.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
			if (e.Button == System.Windows.Forms.MouseButtons.Left){
				if (this.ButtonBoxRectangle.Contains(e.Location)){
					if (!this.ControlsList.IsMenuShown){
						this.OpenMenu();
					}else{
						this.CloseMenu();
					}
				}else if (!this.EditBoxRectangle.Contains(e.Location)){
					if (this.ControlsList.IsMenuShown){
						this.CloseMenu();
					}
				}
			}
			base.OnMouseDown (e);
		}
		protected override void OnLocationChanged(EventArgs e) {
			// Keeps an open menu attached to the control when it moves.
			if (this.ControlsList.IsMenuShown){
				this.ControlsList.ReOpenMenu();
			}
			base.OnLocationChanged (e);
		}

		/// <summary>
		/// Paint order: background, caption, rebuilt rectangles, border bitmaps, edit fill, top and
		/// bottom lines, then Text in the caption brush.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			Brush brush;

			Brush someBrush = new SolidBrush(this.GetBackgroundColor());
			e.Graphics.FillRectangle(someBrush, this.DisplayRectangle);

			if (this.EnabledState){
				brush = new SolidBrush(Color.Black);
			}else{
				brush = new SolidBrush(BstgService.NotEnabledColor);
			}
			e.Graphics.DrawString(this.Caption, this.ControlFont, brush, this.DisplayRectangle, this.CurrFormat);
			ResizeBaseRectangles();

			Color highColor;
			Color lowColor;
			// The first colour pair is used while the control is enabled and is hovered or has its
			// menu open; otherwise the second pair is used.
			if ((this.IsMouseOverEditBox || this.isMouseOverButtonBox || this.ControlsList.IsMenuShown) && this.EnabledState){
				highColor = Color.FromArgb(207, 175, 90);
				lowColor = Color.FromArgb(239, 218, 113);
			}else{
				highColor = Color.FromArgb(171, 175, 178);
				lowColor = Color.FromArgb(225, 230, 236);
			}
			// Resource names take a state suffix: -mouseclicked when the menu is open and the
			// control enabled, -enabled when disabled, otherwise -mouseover for button hover,
			// -mouseover with -mouseover2 for edit hover, or -normal.
			string imageResPath1 = "ObroVik.Design.resources.BstgComboBox.LeftBorder";
			string imageResPath2 = "ObroVik.Design.resources.BstgComboBox.Button";
			bool drawBorder = true; 
			if ((this.ControlsList != null) && (this.EnabledState) && (this.ControlsList.IsMenuShown)){
				imageResPath1 += "-mouseclicked.bmp";
				imageResPath2 += "-mouseclicked.bmp";
				drawBorder = false;
			}
			if (!this.EnabledState){
				imageResPath1 += "-enabled.bmp";
				imageResPath2 += "-enabled.bmp";
			}else if (drawBorder){
				if (this.isMouseOverButtonBox){
					imageResPath1 += "-mouseover.bmp";
					imageResPath2 += "-mouseover.bmp";
				}else if (this.isMouseOverEditBox){
					imageResPath1 += "-mouseover.bmp";
					imageResPath2 += "-mouseover2.bmp";
				}else{
					imageResPath1 += "-normal.bmp";
					imageResPath2 += "-normal.bmp";
				}
			}
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			System.IO.Stream myStream = myAssembly.GetManifestResourceStream(imageResPath1);
			Bitmap one = new Bitmap(myStream);
			myStream = myAssembly.GetManifestResourceStream(imageResPath2);
			Bitmap two = new Bitmap(myStream);
			// Magenta pixels become transparent so the background shows around the bitmap edges.
			one.MakeTransparent(Color.Magenta);
			two.MakeTransparent(Color.Magenta);
			// The left border is a 3-pixel strip. The rest of the edit box is filled plainly, with
			// lines along the top and bottom running from the strip to the button.
			Rectangle rect = new Rectangle(this.EditBoxRectangle.Left, this.EditBoxRectangle.Top, 3, this.EditBoxRectangle.Height);
			e.Graphics.DrawImage(one, rect);
			e.Graphics.DrawImage(two, this.ButtonBoxRectangle);
			Rectangle rectC = new Rectangle(rect.Right, this.EditBoxRectangle.Top, this.EditBoxRectangle.Width - 3, this.EditBoxRectangle.Height);
			Brush brush1 = null;
			if (this.EnabledState){
				brush1 = new SolidBrush(Color.White);
			}else{
				brush1 = new SolidBrush(Color.FromArgb(235, 236, 237));
			}
			e.Graphics.FillRectangle(brush1, rectC);
			if (brush1 != null) brush1.Dispose();
			Pen pen = new Pen(highColor);
			e.Graphics.DrawLine(pen, rect.Right, rect.Top, this.ButtonBoxRectangle.Left, this.ButtonBoxRectangle.Top); 
			pen = new Pen(lowColor);
			e.Graphics.DrawLine(pen, rect.Right, rect.Bottom -1, this.ButtonBoxRectangle.Left, this.ButtonBoxRectangle.Bottom -1); 
			one.Dispose();
			two.Dispose();

			if (this.Text != null){
				// Text is inset by 5 pixels on each side within the edit box.
				Rectangle displayRectagle = new Rectangle(this.EditBoxRectangle.Left + 5, this.EditBoxRectangle.Top, this.EditBoxRectangle.Width - 10, this.EditBoxRectangle.Height);
				e.Graphics.DrawString(this.Text, this.ControlFont, brush, displayRectagle, this.CurrFormat);  
			}
			if (myStream != null) {  myStream.Dispose();  }
			if (brush != null) {  brush.Dispose();  }
			if (pen != null) {  pen.Dispose();  }
			base.OnPaint (e);
		}
		/// <summary>
		/// When the list exists, the new item is added with newCaption and the control is
		/// re-measured.
		/// </summary>
		public BstgControl AddBstgItem(string newCaption){
			if (this.ControlsList != null){
				BstgControl newItem = this.ControlsList.AddBstgItem(newCaption);
				// A new item may be wider, so the minimum is re-measured. Size is reapplied only
				// while the menu is shown.
				SetControlMinimumSize();
				if (this.ControlsList.IsMenuShown){
					SetControlSize();
				}
				return newItem;
			}else{
				SetControlMinimumSize();
				if (this.ControlsList.IsMenuShown){
					SetControlSize();
				}
				return null;
			}
		}
	}
#endregion BstgComboBox
}
