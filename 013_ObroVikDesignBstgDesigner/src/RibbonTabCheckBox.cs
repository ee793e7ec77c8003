/*
 * Sizes and paints a ribbon check box: ImageOnly shows only the box, and Image16AndCaption adds
 * the caption to its right. SetControlMinimumSize measures the caption and sets MinimumSize, then
 * calls SetControlSize, which copies MinimumSize to Size and invalidates. OnPaint draws the same
 * view-wide gradient background as the ribbon button, then a box bitmap read from the assembly's
 * embedded resources and chosen by hover and checked state, then the caption.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ObroVik.Design.BstgDesigner
{
	public class RibbonTabCheckBox: BstgControl
	{
		// consts
		
		internal const int WidthSmall = 15;
		internal const int ImageSize = 13;
		internal const int HeightSmall = 20;
		internal const int CaptionInterspace = 3;
		

		/// <summary>
		/// Compared with the button, this control has no RibbonTabMenuSection parent, so it never
		/// appears in a popup menu, and its shuffle list leaves out the color picker, insert table
		/// and gallery.
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			// Shuffle
			DragAndDropShuffles.Add(typeof(RibbonTabButton));
			DragAndDropShuffles.Add(typeof(RibbonTabToggleButton));
			DragAndDropShuffles.Add(typeof(RibbonTabGalleryButton));
			DragAndDropShuffles.Add(typeof(RibbonTabTextBox));
			DragAndDropShuffles.Add(typeof(RibbonTabCheckBox));
			DragAndDropShuffles.Add(typeof(RibbonTabLabel));
			DragAndDropShuffles.Add(typeof(RibbonTabSpinner));
			DragAndDropShuffles.Add(typeof(RibbonTabSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabMRUSplitButton));
			DragAndDropShuffles.Add(typeof(RibbonTabFlyoutAnchor));
			DragAndDropShuffles.Add(typeof(RibbonTabDropDown));
			DragAndDropShuffles.Add(typeof(RibbonTabComboBox));
			DragAndDropShuffles.Add(typeof(RibbonTabGroupSection));
			DragAndDropShuffles.Add(typeof(RibbonTabStrip));
			// Parent
			DragAndDropParents.Add(typeof(RibbonTabGroup));
			DragAndDropParents.Add(typeof(RibbonTabGroupSection));
			DragAndDropParents.Add(typeof(RibbonTabStrip));
		}

		/// <summary>
		/// CurrFormat centres the caption on one line; helper text is switched off and a checked
		/// state is allowed.
		/// </summary>
		public RibbonTabCheckBox(RibbonTabView ParentView)
		{
			this.ParentRibbonTabView = ParentView;
			this.MinimumSize = new Size(0, 0);
			this.ControlFont = new Font("Segoe UI", 8.0F);
			this.CurrFormat = new StringFormat();
			this.CurrFormat.Alignment = StringAlignment.Center;
			this.CurrFormat.LineAlignment = StringAlignment.Center;
			this.CurrFormat.Trimming = StringTrimming.None;
			this.CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
			this.IsMouseOverInvalidate = true;
			this.IsDragAndDropAllowed = true;
			this.HelperTextAllowed = false;
			this.CheckedStateAllowed = true;

			// Font and format are set first because this measures the caption.
			this.SetControlMinimumSize();

			if (this.Parent != null)
			{
				(this.Parent as BstgControl).BstgRecalcControls();
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region SetControlMinimumSize
		internal override void SetControlMinimumSize()
		{
			Graphics g = this.CreateGraphics();
			// Any other DisplayMode matches neither branch and keeps the previous MinimumSize,
			// which is 0 x 0 when called from the constructor.
			if (this.DisplayMode == RibbonTabDisplayMode.ImageOnly) // checkbox
			{
				MinimumSize = new Size(GetSizeFromDpiInt(RibbonTabCheckBox.WidthSmall),
										GetSizeFromDpiInt(RibbonTabCheckBox.HeightSmall));
			}
			else if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption) // checkbox + label
			{
				SizeF stringSize = g.MeasureString(Caption, ControlFont);
				// Example at 100%: a 30-pixel caption gives 30 + 1 + 15 + 3 = 49 pixels wide and
				// 20 high.
				int width = Convert.ToInt32(stringSize.Width) + 1 + GetSizeFromDpiInt(RibbonTabCheckBox.WidthSmall) +
							GetSizeFromDpiInt(RibbonTabCheckBox.CaptionInterspace);
				MinimumSize = new Size(width, GetSizeFromDpiInt(RibbonTabCheckBox.HeightSmall));
			}
			g.Dispose();
			SetControlSize();
		}
		#endregion

		#region SetControlSize
		/// <summary>
		/// Size always equals MinimumSize; unlike the button, there is no column or parent width to
		/// follow.
		/// </summary>
		internal override void SetControlSize()
		{
			this.Size = new Size(MinimumSize.Width, MinimumSize.Height);
			this.Invalidate();
		}
		#endregion

		#region OnPaint
		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.Parent != null)
			{
				if (this.Parent is RibbonTabGroup || this.Parent is RibbonTabGroupSection ||
					this.Parent is RibbonTabStrip)
				{
					Point p = this.PointToClient(ParentRibbonTabView.PointToScreen(new Point(ParentRibbonTabView.BottomRectangle.X, ParentRibbonTabView.BottomRectangle.Y)));
					LinearGradientBrush br = new LinearGradientBrush(
						new Rectangle(p.X, p.Y, ParentRibbonTabView.BottomRectangle.Width, ParentRibbonTabView.BottomRectangle.Height),
						Color.White, Color.FromArgb(237, 240, 242),
						LinearGradientMode.Vertical);
					e.Graphics.FillRectangle(br, this.DisplayRectangle);
					if (br != null) br.Dispose();
					br = null;
				}
			}
			// checkbox
			Rectangle imgRec = new Rectangle(
				this.DisplayRectangle.X,
				this.DisplayRectangle.Y + Convert.ToInt32((this.DisplayRectangle.Height - RibbonTabCheckBox.ImageSize) / 2),
				GetSizeFromDpiInt(RibbonTabCheckBox.ImageSize), GetSizeFromDpiInt(RibbonTabCheckBox.ImageSize));
			
			// Suffixes are appended in a fixed order, hover then checked, which gives four
			// resource names; each must exist as an embedded resource for the Bitmap to load.
			string imgStr = "ObroVik.Design." + "resources.RibbonTabCheckBox.checkbox";
			if (this.IsMouseOver)
				imgStr += "-mouseover";
			if (this.Checked)
				imgStr += "-checked";
			imgStr += ".bmp";
			
			// Bitmap is loaded on every paint, scaled into imgRec by DrawImage, and disposed right
			// after.
			Bitmap bm = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(imgStr));
			e.Graphics.DrawImage(bm, imgRec);
			bm.Dispose();

			if (this.DisplayMode == RibbonTabDisplayMode.Image16AndCaption)
			{
				// Caption area starts 3 pixels right of the box and fills the rest of the control;
				// CurrFormat centres it.
				Rectangle rect = new Rectangle(
					imgRec.Right + GetSizeFromDpiInt(RibbonTabCheckBox.CaptionInterspace),
					this.DisplayRectangle.Y,
					this.DisplayRectangle.Width - imgRec.Width - GetSizeFromDpiInt(RibbonTabCheckBox.CaptionInterspace),
					this.DisplayRectangle.Height);

				SolidBrush brushForground = new SolidBrush(Color.FromArgb(35, 39, 44));
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.DrawString(Caption, ControlFont, brushForground, rect, CurrFormat);
				if (brushForground != null) brushForground.Dispose();
				brushForground = null;
			}
			// base 
			base.OnPaint(e);
		}
		#endregion
	}
}
