using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

namespace ObroVik.Design.BstgDesigner
{
	/// <summary> 
	/// BstgItem 
	/// </summary> 
	public class BstgItem : BstgControl
	{
		#region BstgControl Overrided members

		/// <summary>
		/// Sets what this control can drag and drop
		/// </summary>
		protected override void FillDragAndDropDefaultsLists()
		{
			//для любого Container "перетаскивать внутрь"
			base.DragAndDropShuffles.Add(typeof(BstgItem));
			//только если Container Parent - BstgItemsContainer "перетаскивать на место"
			base.DragAndDropParents.Add(typeof(BstgItemsContainer));
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ParentView">parent BstgControl</param>
		public BstgItem(BstgView ParentView)
		{
			// The view is stored before sizing because the DPI helpers may depend on it.
			ParentBstgView = ParentView;

			//Change default properties
			MinimumSize = new Size(0, 0);
			ControlFont = new Font("Segoe UI", this.GetFontSizeFromDpi(8));
			CurrFormat = new StringFormat();
			CurrFormat.Alignment = StringAlignment.Near;
			CurrFormat.LineAlignment = StringAlignment.Center;
			CurrFormat.Trimming = StringTrimming.None;
			// NoWrap keeps each item on one line, so its height is always one line of text.
			CurrFormat.FormatFlags = StringFormatFlags.NoWrap;
			IsMouseOverInvalidate = true;
			AllowedCloseMenuIfSelected = false;
		}

		/// <summary>
		/// Sets minimum control size (i.e. Size with no caption)
		/// </summary>
		internal override void SetControlMinimumSize()
		{
			Graphics g;
			SizeF captionSize;
			g = CreateGraphics();
			captionSize = g.MeasureString(Caption, ControlFont);
			g.Dispose();
			// Measured text plus 10 px of horizontal padding and 2 px of vertical padding.
			MinimumSize = new Size(Convert.ToInt32(captionSize.Width) + 10, Convert.ToInt32(captionSize.Height) + 2);
		}

		/// <summary>
		/// Sets control size
		/// </summary>
		internal override void SetControlSize()
		{
			if (Parent != null)
				Size = new Size((Parent as BstgControl).MinimumChildControlsWidth - 2, MinimumSize.Height);
			else
				Size = MinimumSize;
		}

		/// <summary>
		/// When paint
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush backBrush;
			Rectangle captionRectangle;
			backBrush = new SolidBrush(Color.White);

			//mouseover area
			if (IsMouseOver)
				backBrush = new SolidBrush(Color.FromArgb(51, 153, 255));

			// The hover fill is the system-style highlight blue, with the text drawn in white on
			// top of it.
			e.Graphics.FillRectangle(backBrush, this.DisplayRectangle);
			
			//caption string rectangle
			captionRectangle = new Rectangle(5, 2, this.DisplayRectangle.Width - 2, this.DisplayRectangle.Height - 2);

			//brush for text
			if (IsMouseOver)
				backBrush = new SolidBrush(Color.White);
			else
				backBrush = new SolidBrush(Color.Black);
			//draw caption
			e.Graphics.DrawString(Caption, ControlFont, backBrush, captionRectangle, CurrFormat);
			
			// Only the last brush is disposed; the brushes assigned earlier are not.
			if (backBrush != null) backBrush.Dispose();

			base.OnPaint(e);
		}

		/// <summary>
		/// When size changed
		/// </summary>
		protected override void OnClientSizeChanged(EventArgs e)
		{
			// This calls OnSizeChanged instead of OnClientSizeChanged, so ClientSizeChanged
			// handlers are not raised from here.
			base.OnSizeChanged(e);

			// A size change of any item makes the container measure again, so the drop list's
			// width follows its items.
			if (Parent != null)
				(Parent as BstgControl).SetControlMinimumSize();
		}

		#endregion
	}
}
