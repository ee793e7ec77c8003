/*
 * Draws a radio group on the designer surface: a caption strip at the top with BstgRadioGroupItem
 * children stacked beneath it. AddBstgItem creates an item and adds it to Controls and
 * LeftControls. BstgRecalcControls then stacks the visible items from TopControlsInterspace
 * downward and asks the parent to relayout. Sizing flows both ways: the group's
 * SetControlMinimumSize sizes each item and fits the group to them, and a client-size change on an
 * item calls the group's SetControlMinimumSize again. Each item draws a state bitmap followed by
 * its caption.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace ObroVik.Design.BstgDesigner {
#region BstgRadioGroup
	public class BstgRadioGroup: BstgControl {	
		public BstgRadioGroup(BstgView  ParentView){
			this.ParentBstgView = ParentView;
			this.MinimumSize = new Size(0, GetSizeFromDpiInt(25));
			this.ControlFont = new Font("Segoe UI",GetFontSizeFromDpi(9)); 
			this.CurrFormat = new StringFormat();
			this.CurrFormat.Alignment = StringAlignment.Near;
			this.CurrFormat.LineAlignment = StringAlignment.Center;
			this.CurrFormat.Trimming = StringTrimming.None;
			this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
			this.EnabledStateAllowed = true;
			this.HelperTextAllowed = false;
			this.CheckedStateAllowed = true;
			this.ExpandAllowed = true;
			this.Expand = ExpandEnum.Neither;
			// Items start below this offset, clear of the GetSizeFromDpiInt(20)-high caption strip
			// that OnPaint draws.
			this.TopControlsInterspace = 20;
		}

		/// <summary>
		/// Width is the largest of caption + 1 and each item's width + 1, after each item is
		/// re-measured and sized. Height is the last item's bottom + 3, or GetSizeFromDpiInt(25)
		/// with no items. Example: items at y 20 and 42, each 22 high, give a height of 67.
		/// </summary>
		internal override void SetControlMinimumSize() {
			Graphics currGr = this.CreateGraphics();
			SizeF size = currGr.MeasureString(this.Caption, this.ControlFont);  
			int minWidth = Convert.ToInt32(size.Width) + 1;
			foreach(BstgRadioGroupItem control in this.LeftControls){
				control.SetControlMinimumSize();
				control.SetControlSize();
				minWidth = Math.Max(control.Width + 1, minWidth);
			}
			int minHeight = GetSizeFromDpiInt(25);
			if (this.LeftControls.Count != 0){
				// Takes the last item in LeftControls as the lowest one, which holds because
				// BstgRecalcControls stacks visible items in list order.
				minHeight = this.LeftControls[this.LeftControls.Count - 1].Bottom + 3;
			}
			this.MinimumSize = new Size (minWidth, minHeight);
			currGr.Dispose();
			// The group then snaps to its new minimum.
			SetControlSize();
		}

		internal override void SetControlSize () {
			this.Size = this.MinimumSize;
		}
		
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			Brush brush;
			Rectangle rect;

			Brush someBrush = new SolidBrush(this.GetBackgroundColor());
			e.Graphics.FillRectangle(someBrush, this.DisplayRectangle);

			// The caption is confined to a strip GetSizeFromDpiInt(20) high at the top.
			rect = new Rectangle(0, 0, this.DisplayRectangle.Width, GetSizeFromDpiInt(20));
			if (this.EnabledState){
				brush = new SolidBrush(Color.Black);
			}else{
				brush = new SolidBrush(BstgService.NotEnabledColor);
			}
			e.Graphics.DrawString(this.Caption, this.ControlFont, brush, rect, this.CurrFormat);
			if (brush != null) {  brush.Dispose();  }
			base.OnPaint (e);
		}
		/// <summary>
		/// Visible items get x = 1 and consecutive y positions starting at the scaled
		/// TopControlsInterspace; hidden items take no space. Example: interspace 20 with two
		/// 22-high items gives y = 20 and 42. The parent is then recalculated, so the change moves
		/// up the tree.
		/// </summary>
		internal override void BstgRecalcControls() {
			int location = GetSizeFromDpiInt(this.TopControlsInterspace);
			foreach (BstgControl ctrl in this.LeftControls){
				if (ctrl.Visible){
					ctrl.Location = new Point(1, location);
					location += ctrl.Size.Height;
				}
			}
			if (this.Parent != null){
				(this.Parent as BstgControl).BstgRecalcControls();
			}
		}

		/// <summary>
		/// After a resize the parent relays out its children; any exception from that call is
		/// caught and ignored here.
		/// </summary>
		protected override void OnClientSizeChanged(EventArgs e) {
			base.OnClientSizeChanged (e);
			if (this.Parent != null){
				try{
					(this.Parent as BstgControl).BstgRecalcControls();
				}catch{
				}
			}
			this.Invalidate();
		}

		/// <summary>
		/// The item goes into Controls for display and into LeftControls for layout and sizing,
		/// then the group restacks.
		/// </summary>
		public BstgControl AddBstgItem(string newCaption){
			BstgRadioGroupItem NewItem = new BstgRadioGroupItem(this.ParentBstgView);
			NewItem.Caption = newCaption;
			this.Controls.Add(NewItem);
			this.LeftControls.Add(NewItem);
			BstgRecalcControls();
			return NewItem;
		}
	}
#endregion BstgRadioGroup

#region BstgRadioGroupItem	
	public class BstgRadioGroupItem: BstgControl {	
		/// <summary>
		/// Registers the types used for drag-and-drop: items among items, and radio groups as
		/// parents.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists() {
			DragAndDropShuffles.Add(typeof(BstgRadioGroupItem));
			DragAndDropParents.Add(typeof(BstgRadioGroup));
		}
		public BstgRadioGroupItem(BstgView ParentView){
			this.ParentBstgView = ParentView;
			this.MinimumSize = new Size(0, GetSizeFromDpiInt(22));
			this.ControlFont = new Font("Segoe UI",GetFontSizeFromDpi(9)); 
			this.CurrFormat = new StringFormat();
			this.CurrFormat.Alignment = StringAlignment.Near;
			this.CurrFormat.LineAlignment = StringAlignment.Center;
			this.CurrFormat.Trimming = StringTrimming.None;
			this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
			this.IsMouseOverInvalidate = true;
		}

		/// <summary>
		/// Width is caption + GetSizeFromDpiInt(22) for the indicator + 1, and height is
		/// GetSizeFromDpiInt(22).
		/// </summary>
		internal override void SetControlMinimumSize() {
			Graphics currGr = this.CreateGraphics();
			int spaceSize = GetSizeFromDpiInt(22);
			SizeF size = currGr.MeasureString(this.Caption, this.ControlFont);  
			this.MinimumSize = new Size(Convert.ToInt32(size.Width) + spaceSize + 1, GetSizeFromDpiInt(22));
			currGr.Dispose();
		}
		
		internal override void SetControlSize() {
			this.Size = this.MinimumSize;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			Brush brush;
			Rectangle rect;
			string imageResPath = "";

			Brush someBrush = new SolidBrush(this.GetBackgroundColor());
			e.Graphics.FillRectangle(someBrush, this.DisplayRectangle);

			// A 12×12 indicator, centred vertically; a height of 22 gives y = 5.
			rect = new Rectangle(0, Convert.ToInt32((this.Height - 12) / 2), 12, 12);
			// Bitmap priority: a disabled parent group first, then checked, hover, and normal.
			// Items have no enabled state of their own and follow the parent's.
			if ((this.Parent != null) && (!(this.Parent as BstgControl).EnabledState)){
				imageResPath += "ObroVik.Design.resources.BstgRadioGroupItem.enabled.bmp";
			}else if (this.Checked){
				imageResPath += "ObroVik.Design.resources.BstgRadioGroupItem.checked.bmp";
			}else if (this.IsMouseOver){
				imageResPath = "ObroVik.Design.resources.BstgRadioGroupItem.mouseover.bmp";
			}else {
				imageResPath = "ObroVik.Design.resources.BstgRadioGroupItem.normal.bmp";
			}

			System.IO.Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(imageResPath);
			Bitmap picture = new Bitmap(myStream);
			picture.MakeTransparent(Color.Magenta);
			e.Graphics.DrawImage(picture, rect);
			picture.Dispose();
		
			// The caption starts at x = 22, past the indicator.
			rect = new Rectangle(22, 0, this.DisplayRectangle.Width - 22, this.DisplayRectangle.Height);
			if ((this.Parent != null) && (!(this.Parent as BstgControl).EnabledState)){
				brush = new SolidBrush(BstgService.NotEnabledColor);
			}else{
				brush = new SolidBrush(Color.Black);
			}
			e.Graphics.DrawString(this.Caption, this.ControlFont, brush, rect, this.CurrFormat);
			if (myStream != null) {  myStream.Dispose();  }
			if (brush != null) {  brush.Dispose();  }
			base.OnPaint (e);
		}

		/// <summary>
		/// Any item resize makes the parent group re-measure, and that resizes the group through
		/// its SetControlSize.
		/// </summary>
		protected override void OnClientSizeChanged(EventArgs e) {
			base.OnSizeChanged (e);
			if (this.Parent != null){
				(this.Parent as BstgControl).SetControlMinimumSize();
			}
		}
	}
	
#endregion BstgRadioGroupItem
}
