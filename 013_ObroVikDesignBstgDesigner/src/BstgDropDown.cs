/*
 * Draws a drop-down on the designer surface: a caption on the left and one clickable box built
 * from three embedded bitmaps (left border, stretched centre, button). As with the combo box, the
 * items live in a BstgItemsContainer. Its menu is recorded in the parent view's LatestOpenedMenu,
 * so opening it closes the view's previously opened menu. SetControlMinimumSize measures the
 * caption, SizeString and item widths, then rebuilds the box rectangle. SetControlSize applies the
 * Expand rules and reopens an open menu so it follows the new size. The whole box is the toggle
 * target; there is no separate button area.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner {
#region BstgDropDown
	public class BstgDropDown: BstgControl {	
		/// <summary>
		/// Box area, from just past the caption to the right edge, rebuilt by ResizeBaseRectangles.
		/// </summary>
		private Rectangle editBoxRectangle;
		internal BstgItemsContainer ControlsList;
		private bool isMouseOverEditBox = false;
		/// <summary>
		/// Sample text whose measured width sets a floor on the minimum width.
		/// </summary>
		string sizeString = "";

		public string SizeString{
			get {return sizeString;}
			set {
				// Assigning the same value returns early, so no measuring pass runs.
				if (value == sizeString) return;
				sizeString = value;
				this.SetControlMinimumSize();
			}
		}
		internal Rectangle EditBoxRectangle {
			get { return editBoxRectangle; }
			set {editBoxRectangle = value; }
		}
		private bool IsMouseOverEditBox {
			get {return isMouseOverEditBox;}
			set {
				// Repaints only when the hover state actually changes.
				if (value != isMouseOverEditBox){
					isMouseOverEditBox = value;
					Invalidate();
				}
			}
		}
		
		public BstgDropDown(BstgView ParentView){
			this.ParentBstgView = ParentView;
			this.MinimumSize = new Size(0, GetSizeFromDpiInt(25));
			// The list must exist before sizing, because SetControlMinimumSize calls into it
			// without a null check at its end.
			this.ControlsList = new BstgItemsContainer(ParentView, this);
			this.SizeString = "";
			this.ControlFont = new Font("Segoe UI",GetFontSizeFromDpi(9)); 
			this.CurrFormat = new StringFormat();
			this.CurrFormat.Alignment = StringAlignment.Near;
			this.CurrFormat.LineAlignment = StringAlignment.Center;
			this.CurrFormat.Trimming = StringTrimming.None;
			this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
			this.EnabledStateAllowed = true;
			this.ExpandAllowed = true;
			// With Neither, SetControlSize applies MinimumSize until Expand is changed.
			this.Expand = ExpandEnum.Neither;
		}
	
		protected override void Dispose(bool disposing) {
			// The list is disposed before the base control and set to null so later null checks
			// skip it.
			if (this.ControlsList != null){
				this.ControlsList.Dispose();
				this.ControlsList = null;
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Width is the largest of caption + spacing + 1, caption + spacing − 8 + each left item's
		/// minimum width, and caption + SizeString + 1. Example, unscaled: caption 40, spacing 40,
		/// widest item 60, SizeString 30 gives max(81, 132, 71) = 132.
		/// </summary>
		internal override void SetControlMinimumSize() {
			Graphics currGr = this.CreateGraphics();
			int spaceSize = GetSizeFromDpiInt(40);
			SizeF size = currGr.MeasureString(this.Caption, this.ControlFont);  
			SizeF sizeS = new SizeF();
			if (this.SizeString != null){
				sizeS = currGr.MeasureString(this.SizeString, this.ControlFont);
			}
			currGr.Dispose();
			int minWidth = Convert.ToInt32(size.Width) + spaceSize + 1;
			if (this.ControlsList != null){
				// A fixed 8 is taken off here, not a button width, since this control has no
				// separate button rectangle.
				int minWidthItemsList = Convert.ToInt32(size.Width) + spaceSize - 8;
				foreach (BstgControl ctrl in this.ControlsList.LeftControls){
					minWidth = Math.Max(minWidth, minWidthItemsList + ctrl.MinimumSize.Width);
				}
			}
			minWidth = Math.Max(minWidth, Convert.ToInt32(size.Width) + Convert.ToInt32(sizeS.Width) + 1 );

			this.MinimumSize = new Size(minWidth, GetSizeFromDpiInt(25));
			// MinimumSize may have enlarged the control, so the box is rebuilt before the list
			// re-measures.
			ResizeBaseRectangles();
			this.ControlsList.SetControlMinimumSize();
		}
		
		/// <summary>
		/// Same Expand rules as the combo box: minimum size in a horizontal layout, stretch to
		/// parent width − X − 3 in a non-expanding group box or layout container, else the parent's
		/// MinimumChildControlsWidth − 2. Height stays at the minimum.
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
			// An open menu is reopened so it matches the new size.
			if (this.ControlsList.IsMenuShown){
				this.ControlsList.ReOpenMenu();
			}
		}
		
		/// <summary>
		/// The box starts at rounded caption width + 9 and runs to the right edge,
		/// GetSizeFromDpiInt(23) tall at y = 1. Example: caption 40.4, width 200 gives x = 49 and
		/// width 151.
		/// </summary>
		private void ResizeBaseRectangles() {
			Graphics currGr = this.CreateGraphics();
			SizeF size = currGr.MeasureString(this.Caption, this.ControlFont);
			currGr.Dispose();

			int x = Convert.ToInt32(size.Width) + 9;
			this.EditBoxRectangle = new Rectangle(x, 1, this.DisplayRectangle.Width  - x , GetSizeFromDpiInt(23));
		}
		
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
			if (this.EnabledState){
				// Hover is tracked only while enabled; when disabled, OnPaint uses the disabled
				// bitmaps anyway.
				if (this.EditBoxRectangle.Contains(e.Location)){
					this.IsMouseOverEditBox = true;
				}else{
					this.IsMouseOverEditBox = false;
				}
			}
			base.OnMouseMove (e);
		}
		protected override void OnMouseLeave(System.EventArgs e) {
			if (this.EnabledState){
				this.IsMouseOverEditBox = false;
			}
			base.OnMouseLeave (e);
		}
		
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
			this.ParentBstgView.LatestOpenedMenu = null;
		}

		/// <summary>
		/// A left click anywhere in the box toggles the menu; a left click elsewhere closes an open
		/// menu.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
			if (e.Button == System.Windows.Forms.MouseButtons.Left){
				if (this.EditBoxRectangle.Contains(e.Location)){
					if (!this.ControlsList.IsMenuShown){
						this.OpenMenu();
					}else{
						this.CloseMenu();
					}
				}else if (this.ControlsList.IsMenuShown){
					this.CloseMenu();
				}
			}
			base.OnMouseDown (e);
		}
		protected override void OnLocationChanged(EventArgs e) {
			if (this.ControlsList.IsMenuShown){
				this.ControlsList.ReOpenMenu();
			}
			base.OnLocationChanged (e);
		}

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
			// Each piece takes a state suffix: -mouseclicked when the menu is open and the control
			// enabled, -enabled when disabled, -mouseover while hovered, else -normal.
			string imageResPath1 = "ObroVik.Design.resources.BstgDropDown.LeftBorder";
			string imageResPath2 = "ObroVik.Design.resources.BstgDropDown.Center";
			string imageResPath3 = "ObroVik.Design.resources.BstgDropDown.Button";
			bool drawBorder = true; 
			if ((this.ControlsList != null) && (this.EnabledState) && (this.ControlsList.IsMenuShown)){
				imageResPath1 += "-mouseclicked.bmp";
				imageResPath3 += "-mouseclicked.bmp";
				imageResPath2 += "-mouseclicked.bmp";
				drawBorder = false;
			}
			if (!this.EnabledState){
				imageResPath1 += "-enabled.bmp";
				imageResPath3 += "-enabled.bmp";
				imageResPath2 += "-enabled.bmp";
			}else if (drawBorder){
				if (this.isMouseOverEditBox){
					imageResPath1 += "-mouseover.bmp";
					imageResPath3 += "-mouseover.bmp";
					imageResPath2 += "-mouseover.bmp";
				}else{
					imageResPath1 += "-normal.bmp";
					imageResPath3 += "-normal.bmp";
					imageResPath2 += "-normal.bmp";
				}
			}
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			System.IO.Stream myStream = myAssembly.GetManifestResourceStream(imageResPath1);
			Bitmap one = new Bitmap(myStream);
			myStream = myAssembly.GetManifestResourceStream(imageResPath3);
			Bitmap three = new Bitmap(myStream);
			myStream = myAssembly.GetManifestResourceStream(imageResPath2);
			Bitmap two = new Bitmap(myStream);
			// Magenta pixels become transparent so the background shows through.
			one.MakeTransparent(Color.Magenta);
			three.MakeTransparent(Color.Magenta);
			two.MakeTransparent(Color.Magenta);

			// The box is rebuilt before the pieces are laid out, so they fit the current width.
			this.ResizeBaseRectangles();
			// The left and right pieces take their bitmap widths passed through GetSizeFromDpiInt,
			// and the centre stretches over the rest. Example, unscaled: box at 49 and 151 wide,
			// left 3, right 18 gives a centre starting at 52 that is 130 wide.
			Rectangle rectL = new Rectangle(this.EditBoxRectangle.Left, this.EditBoxRectangle.Top, GetSizeFromDpiInt(one.Width), this.EditBoxRectangle.Height);
			Rectangle rectR = new Rectangle(this.EditBoxRectangle.Right - GetSizeFromDpiInt(three.Width), this.EditBoxRectangle.Top,GetSizeFromDpiInt(three.Width), this.EditBoxRectangle.Height);
			Rectangle rectC = new Rectangle(rectL.Right, this.EditBoxRectangle.Top, this.EditBoxRectangle.Width - rectL.Width - rectR.Width, this.EditBoxRectangle.Height);
			e.Graphics.DrawImage(one, rectL);
			e.Graphics.DrawImage(two, rectC);
			e.Graphics.DrawImage(three, rectR);
			one.Dispose();
			three.Dispose();
			two.Dispose();
			if (myStream != null) {  myStream.Dispose();  }
			if (brush != null) {  brush.Dispose();  }
			base.OnPaint (e);
		}
		/// <summary>
		/// Adds a captioned item when the list exists, then re-measures; size is reapplied only
		/// while the menu is shown. It returns the new item.
		/// </summary>
		public BstgControl AddBstgItem(string newCaption){
			if (this.ControlsList != null){
				BstgControl newItem = this.ControlsList.AddBstgItem(newCaption);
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
#endregion BstgDropDown
}
