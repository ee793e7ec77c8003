/*
 * Defines a titled section that stacks menu items vertically under a header strip. ItemSize tells
 * the items which layout to use, and changing it makes each child remeasure itself, after which
 * the section lays itself out again. Layout moves both ways: BstgRecalcControls places the visible
 * children below the header and then asks the parent to relayout, remeasure and reset widths,
 * while BstgResetControlsWidth works out a shared width from the children and the parent and
 * resizes each child to it. Each Add method creates a child, adds it to LeftControls and Controls,
 * then remeasures and relayouts.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Drawing.Text;

using ObroVik.Design.BstgDesigner;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary>
	/// Represents a MenuGroup control
	/// </summary>
	public class BstgMenuGroup : BstgControl
	{
		#region Internal fields
		private ItemSizesEnum itemSize;
		/// <summary>
		/// Unscaled header height; each use passes it through GetSizeFromDpiInt.
		/// </summary>
		internal int CaptionHeight = 21;
		#endregion

		#region Public property ItemSize
		/// <summary>
		/// Size type of child items in the section
		/// </summary>
		public ItemSizesEnum ItemSize
		{
			get { return itemSize; }
			set
			{
				// Assigning the current value does nothing, so no relayout happens.
				if (itemSize != value)
				{
					itemSize = value;
					BstgResetItemSizes();
				}
			}
		}
		#endregion

		#region Internal method BstgResetItemSizes
		internal void BstgResetItemSizes()
		{
			// The children are remeasured first so that the relayout uses their new sizes.
			foreach (BstgControl obj in LeftControls)
				obj.SetControlMinimumSize();
			BstgRecalcControls();
			if (this.Parent != null)
				(this.Parent as BstgControl).BstgRecalcControls();
		}
		#endregion

		#region Protected method FillDragAndDropDefaultsLists
		/// <summary>
		/// This method is called for the default values
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// Groups can be reordered among other groups and dropped only into
			// BstgPrimaryMenuItems.
			DragAndDropShuffles.Add(typeof(BstgMenuGroup));
			DragAndDropParents.Add(typeof(BstgPrimaryMenuItems));
		}
		#endregion
		
		#region Constructor
		 /// <summary>
		/// Create an instance of the control
		/// </summary>
		/// <param name="ParentView">View container</param>
		public BstgMenuGroup(BstgView ParentView) 
		{
			base.ParentBstgView = ParentView;

			MinimumSize = new Size(0, 0);

			// Goes through the property, so BstgResetItemSizes runs only if the stored value
			// differs.
			this.ItemSize = ItemSizesEnum.Normal;
			
			ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8), FontStyle.Bold);			

			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;			
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.Word;

            IsMouseOverInvalidate =	false;
			IsDragAndDropAllowed = true;
			AllowedCloseMenuIfSelected = false;
			
			CaptionLeftInterspace = 7;
			
			SetControlMinimumSize();
		}
		#endregion

		#region Internal method SetControlMinimumSize
		internal override void SetControlMinimumSize()
		{		
			Graphics gr = CreateGraphics();
			SizeF sz = new SizeF();

			if (Caption != null)
				sz = BstgService.GetStringSizeByHeight(gr, Caption, ControlFont, this.GetSizeFromDpiInt(CaptionHeight) + 5, CurrFormat);

			// Width is the caption width plus the interspace on both sides, with a floor of scaled
			// 82; example: a caption of 100 gives 114.
			int w = Math.Max(Convert.ToInt32(sz.Width) + CaptionLeftInterspace * 2, this.GetSizeFromDpiInt(82));
			// The minimum height covers only the header; SetControlSize sets the real height.
			MinimumSize = new Size(w, this.GetSizeFromDpiInt(CaptionHeight));

			gr.Dispose();

			SetControlSize();
            BstgResetControlsWidth();
        }
		#endregion

		#region Internal method SetControlSize
		internal override void SetControlSize()
		{
			int offset = 0;
			if (this.Parent != null)
				offset = (this.Parent as BstgControl).MinimumChildControlsWidth;

			// The width comes only from the parent's MinimumChildControlsWidth, and the height
			// from BstgService.GetLatestBottomPosition for this group.
			this.Size = new Size(offset, 
				BstgService.GetLatestBottomPosition(this));
            this.Invalidate();
            BstgResetControlsWidth();
        }
		#endregion

		#region Internal method IsIncludeParent
		internal bool IsIncludeParent(BstgControl IncludedParent)
		{
			bool res = false;
			foreach (BstgControl obj in LeftControls)
				if (obj is BstgSubMenu)
					if ((obj as BstgSubMenu).IsIncludeParent(IncludedParent))
						return true;
			return res;
		}
		#endregion

		#region Protected method OnPaint
		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush bck_brush = new SolidBrush(Color.White);
			e.Graphics.FillRectangle(bck_brush, DisplayRectangle);
			if (bck_brush != null)
				bck_brush.Dispose();

			// The header strip spans the full width at the scaled CaptionHeight.
			Rectangle rl = new Rectangle(DisplayRectangle.X, 
				DisplayRectangle.Y,
				DisplayRectangle.Width, 
				this.GetSizeFromDpiInt(CaptionHeight));
			bck_brush = new SolidBrush(Color.FromArgb(240, 242, 245));
			e.Graphics.FillRectangle(bck_brush, rl);
			if (bck_brush != null)
				bck_brush.Dispose();

			rl = new Rectangle(DisplayRectangle.X + CaptionLeftInterspace, 
				DisplayRectangle.Y,
				DisplayRectangle.Width - CaptionLeftInterspace * 2 + 1, 
				this.GetSizeFromDpiInt(CaptionHeight));
			bck_brush = new SolidBrush(Color.FromArgb(59, 59, 59));
			e.Graphics.DrawString(Caption, ControlFont, bck_brush, rl, CurrFormat);
			if (bck_brush != null)
				bck_brush.Dispose();
			// A vertical separator at scaled 24 below the header, drawn only in the Normal layout.
			if (ItemSize == ItemSizesEnum.Normal)
			{
				Point[] AreaPoints = new Point[2];
				int Ind = this.GetSizeFromDpiInt(24);
				AreaPoints[0] = new Point(DisplayRectangle.Left + Ind, rl.Bottom);
				AreaPoints[1] = new Point(DisplayRectangle.Left + Ind, DisplayRectangle.Bottom);
				Pen p = new Pen(Color.FromArgb(226, 228, 231), 1);
				e.Graphics.DrawLine(p, AreaPoints[0], AreaPoints[1]);
				if (p != null)
					p.Dispose();
			}

			base.OnPaint(e);
		}
		#endregion

		#region Internal method BstgResetControlsWidth
		internal override void BstgResetControlsWidth()
		{
			// Takes the larger of the children's own requirement and the parent's shared width,
			// then resizes each child, so no child is narrower than the parent's width.
			MinimumChildControlsWidth = GetMinimumChildControlsWidth();
			if (Parent != null)
				MinimumChildControlsWidth = Math.Max(MinimumChildControlsWidth,
					(this.Parent as BstgControl).MinimumChildControlsWidth);

			foreach (BstgControl obj in LeftControls)
				obj.SetControlSize();
		}
		#endregion

		#region Internal method BstgRecalcControls
		internal override void BstgRecalcControls()
		{
			// Stacking starts under the header; hidden children take no space.
			int pos = this.GetSizeFromDpiInt(CaptionHeight);
			foreach (BstgControl obj in LeftControls)
				if (obj.Visible)
				{
					// The parent must be a BstgControl here; with no parent the parent calls are skipped.
					obj.Location = new Point(DisplayRectangle.X + 1, pos);
					pos += obj.Size.Height;
				}

			// The change passes upward: the parent relayouts, remeasures, then resets child
			// widths.
			if (this.Parent != null)
			{
				(this.Parent as BstgControl).BstgRecalcControls();
				(this.Parent as BstgControl).SetControlMinimumSize();
				(this.Parent as BstgControl).BstgResetControlsWidth();
			}
		}
		#endregion

		#region Public method AddBstgMenuButton
		public BstgControl AddBstgMenuButton(string newCaption)
		{
			// The new item goes into LeftControls, which drives layout, and into Controls, which
			// hosts it; then the group remeasures and relayouts.
			BstgMenuButton newButton = new BstgMenuButton(ParentBstgView, this);
			LeftControls.Add(newButton);
			this.Controls.Add(newButton);
			SetControlMinimumSize();
			BstgRecalcControls();
			if (LeftControls.Count == 1)
				this.Invalidate();
			return newButton;
		}
		#endregion

		#region Public method AddBstgSubMenu
		public BstgControl AddBstgSubMenu(string newCaption)
		{
			// Follows the same add, remeasure and relayout steps as AddBstgMenuButton.
			BstgSubMenu subMenu2 = new BstgSubMenu(ParentBstgView, this);
			LeftControls.Add(subMenu2);
			this.Controls.Add(subMenu2);
			SetControlMinimumSize();
			BstgRecalcControls();
			if (LeftControls.Count == 1)
				this.Invalidate();
			return subMenu2;
		}
		#endregion

		#region Public method AddBstgMenuCheckBox
		public BstgControl AddBstgMenuCheckBox(string newCaption)
		{
			// Follows the same steps for a check box.
			BstgMenuCheckBox checkBox1 = new BstgMenuCheckBox(ParentBstgView, this);
			LeftControls.Add(checkBox1);
			this.Controls.Add(checkBox1);
			SetControlMinimumSize();
			BstgRecalcControls();
			if (LeftControls.Count == 1)
				this.Invalidate();
			return checkBox1;
		}
		#endregion

		#region Public method AddBstgMenuToggleButton
		public BstgControl AddBstgMenuToggleButton(string newCaption)
		{
			// Follows the same steps for a toggle button.
			BstgMenuToggleButton toggleButton1 = new BstgMenuToggleButton(ParentBstgView, this);
			LeftControls.Add(toggleButton1);
			this.Controls.Add(toggleButton1);
			SetControlMinimumSize();
			BstgRecalcControls();
			if (LeftControls.Count == 1)
				this.Invalidate();
			return toggleButton1;
		}
		#endregion
	}
}
