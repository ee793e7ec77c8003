/*
 * Measures and owner-draws one context-menu item of a tree editor on the Graphics it is given.
 * CalcHeight and CalcWidth size the item. DrawBackground fills it, and DrawSeperator or DrawMenu
 * paints a separator or the icon, check mark and text. All share the same layout constants, so the
 * icon column, separator and text line up.
 */
namespace ObroVik.Design
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Owner-draw helper for the context-menu items of the tree editors: measures an item and
	/// draws its background, separator, icon (from the editor's image list) and text.
	/// </summary>
	internal class MenuHelper
	{
		private const int ImageWidth = 16;
		private const int Margin = 4;
		private const int SeparatorHeight = 5;
		private readonly MenuItem menuItem;
		private readonly Graphics graphics;
		private readonly ImageList imageList;

		public MenuHelper(MenuItem menuItem, Graphics graphics, ImageList imageList)
		{
			this.menuItem = menuItem;
			this.graphics = graphics;
			this.imageList = imageList;
		}

		public bool IsSeperator()
		{
			// Only text that is exactly "-" marks a separator; "--" or " -" does not.
			return this.menuItem.Text == "-";
		}

		public int CalcHeight()
		{
			if (this.IsSeperator())
				return SeparatorHeight;
			int textHeight = (int)Math.Ceiling(this.graphics.MeasureString(this.menuItem.Text, SystemInformation.MenuFont).Height);
			// At least the 16-pixel icon plus 2 pixels above and below, so 20: a 15-pixel text
			// line gives max(20, 19) = 20.
			return Math.Max(ImageWidth + 2 * 2, textHeight + 2 * 2);
		}

		public int CalcWidth()
		{
			int textWidth = (int)Math.Ceiling(this.graphics.MeasureString(this.menuItem.Text, SystemInformation.MenuFont).Width);
			// One margin before the icon, two between icon and text, one after: text 50 wide gives
			// 16 + 12 + 50 + 4 = 82.
			return ImageWidth + 3 * Margin + textWidth + Margin;
		}

		public void DrawBackground(Rectangle bounds, bool selected)
		{
			Color back = selected && this.menuItem.Enabled ? SystemColors.Highlight : SystemColors.Menu;
			using (Brush brush = new SolidBrush(back))
				this.graphics.FillRectangle(brush, bounds);
		}

		public void DrawSeperator(Rectangle bounds)
		{
			int y = bounds.Top + bounds.Height / 2;
			using (Pen pen = new Pen(SystemColors.ControlDark))
				this.graphics.DrawLine(pen, bounds.Left + ImageWidth + 2 * Margin, y, bounds.Right - Margin, y);
		}

		public void DrawMenu(Rectangle bounds, bool selected, int imageIndex)
		{
			// A negative or out-of-range index draws no icon instead of throwing.
			if (this.imageList != null && imageIndex >= 0 && imageIndex < this.imageList.Images.Count)
			{
				Image image = this.imageList.Images[imageIndex];
				int top = bounds.Top + (bounds.Height - ImageWidth) / 2;
				if (this.menuItem.Enabled)
					this.graphics.DrawImage(image, bounds.Left + Margin, top, ImageWidth, ImageWidth);
				else
					ControlPaint.DrawImageDisabled(this.graphics, image, bounds.Left + Margin, top, SystemColors.Menu);
			}
			if (this.menuItem.Checked)
				ControlPaint.DrawMenuGlyph(this.graphics, new Rectangle(bounds.Left + Margin, bounds.Top + (bounds.Height - ImageWidth) / 2, ImageWidth, ImageWidth), MenuGlyph.Checkmark);
			Color fore = !this.menuItem.Enabled ? SystemColors.GrayText : (selected ? SystemColors.HighlightText : SystemColors.MenuText);
			// Text starts at left + 28, the offset CalcWidth reserves before the text.
			Rectangle textBounds = new Rectangle(bounds.Left + ImageWidth + 3 * Margin, bounds.Top, bounds.Width - ImageWidth - 3 * Margin, bounds.Height);
			TextRenderer.DrawText(this.graphics, this.menuItem.Text, SystemInformation.MenuFont, textBounds, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
		}
	}
}
