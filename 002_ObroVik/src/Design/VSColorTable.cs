/*
 * Wraps another professional colour table and answers every tool-strip colour query from it,
 * except the two outer border colours, which return the one colour given at construction. A
 * renderer using this table draws gradients, highlights, grips and separators as the wrapped table
 * would, with only those borders replaced. Both values are fixed once the constructor runs.
 */
namespace ObroVik.Design
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// The tool-strip colours of the designer surface in Visual Studio's theme: every colour comes
	/// from the colour table of the IDE's tool-window renderer, and the borders from the IDE's
	/// tool-window border colour.
	/// </summary>
	internal class VSColorTable : ProfessionalColorTable
	{
		/// <summary>
		/// Source of every forwarded colour; it is never null after construction, so the forwarding
		/// getters need no null checks.
		/// </summary>
		private readonly ProfessionalColorTable colorTable;
		/// <summary>
		/// Returned by both ToolStripBorder and MenuBorder. Because it is a Color struct,
		/// Color.Empty passes through unchanged if that is what was given.
		/// </summary>
		private readonly Color borderColor;

		public VSColorTable(ProfessionalColorTable colorTable, Color borderColor)
		{
			// A null table falls back to a default ProfessionalColorTable rather than failing on
			// the first colour query.
			this.colorTable = colorTable ?? new ProfessionalColorTable();
			this.borderColor = borderColor;
			// Copies the source's system-colour mode so that colours not overridden here, which
			// come from this table's base values, follow the same mode as the source.
			this.UseSystemColors = this.colorTable.UseSystemColors;
		}

		/// <summary>
		/// This getter ignores the source table. For example, if the source's ToolStripBorder is
		/// grey and the given border colour is blue, tool strips get blue borders.
		/// </summary>
		public override Color ToolStripBorder { get { return this.borderColor; } }
		public override Color MenuBorder { get { return this.borderColor; } }
		/// <summary>
		/// From here on, each getter reads the source table on every call, so nothing is cached.
		/// </summary>
		public override Color ToolStripDropDownBackground { get { return this.colorTable.ToolStripDropDownBackground; } }
		public override Color ToolStripGradientBegin { get { return this.colorTable.ToolStripGradientBegin; } }
		public override Color ToolStripGradientMiddle { get { return this.colorTable.ToolStripGradientMiddle; } }
		public override Color ToolStripGradientEnd { get { return this.colorTable.ToolStripGradientEnd; } }
		public override Color ToolStripContentPanelGradientBegin { get { return this.colorTable.ToolStripContentPanelGradientBegin; } }
		public override Color ToolStripContentPanelGradientEnd { get { return this.colorTable.ToolStripContentPanelGradientEnd; } }
		public override Color ToolStripPanelGradientBegin { get { return this.colorTable.ToolStripPanelGradientBegin; } }
		public override Color ToolStripPanelGradientEnd { get { return this.colorTable.ToolStripPanelGradientEnd; } }
		public override Color MenuStripGradientBegin { get { return this.colorTable.MenuStripGradientBegin; } }
		public override Color MenuStripGradientEnd { get { return this.colorTable.MenuStripGradientEnd; } }
		/// <summary>
		/// MenuItemBorder is forwarded, not replaced: only the outer strip and menu borders take
		/// the given colour, while item highlight borders keep the source's colour.
		/// </summary>
		public override Color MenuItemBorder { get { return this.colorTable.MenuItemBorder; } }
		public override Color MenuItemSelected { get { return this.colorTable.MenuItemSelected; } }
		public override Color MenuItemSelectedGradientBegin { get { return this.colorTable.MenuItemSelectedGradientBegin; } }
		public override Color MenuItemSelectedGradientEnd { get { return this.colorTable.MenuItemSelectedGradientEnd; } }
		public override Color MenuItemPressedGradientBegin { get { return this.colorTable.MenuItemPressedGradientBegin; } }
		public override Color MenuItemPressedGradientMiddle { get { return this.colorTable.MenuItemPressedGradientMiddle; } }
		public override Color MenuItemPressedGradientEnd { get { return this.colorTable.MenuItemPressedGradientEnd; } }
		public override Color ImageMarginGradientBegin { get { return this.colorTable.ImageMarginGradientBegin; } }
		public override Color ImageMarginGradientMiddle { get { return this.colorTable.ImageMarginGradientMiddle; } }
		public override Color ImageMarginGradientEnd { get { return this.colorTable.ImageMarginGradientEnd; } }
		/// <summary>
		/// The selected, pressed and checked button states forward all of their highlight and
		/// gradient stops, so hover and press visuals match the source.
		/// </summary>
		public override Color ButtonSelectedBorder { get { return this.colorTable.ButtonSelectedBorder; } }
		public override Color ButtonSelectedHighlight { get { return this.colorTable.ButtonSelectedHighlight; } }
		public override Color ButtonSelectedGradientBegin { get { return this.colorTable.ButtonSelectedGradientBegin; } }
		public override Color ButtonSelectedGradientMiddle { get { return this.colorTable.ButtonSelectedGradientMiddle; } }
		public override Color ButtonSelectedGradientEnd { get { return this.colorTable.ButtonSelectedGradientEnd; } }
		public override Color ButtonPressedHighlight { get { return this.colorTable.ButtonPressedHighlight; } }
		public override Color ButtonPressedGradientBegin { get { return this.colorTable.ButtonPressedGradientBegin; } }
		public override Color ButtonPressedGradientMiddle { get { return this.colorTable.ButtonPressedGradientMiddle; } }
		public override Color ButtonPressedGradientEnd { get { return this.colorTable.ButtonPressedGradientEnd; } }
		public override Color ButtonCheckedHighlight { get { return this.colorTable.ButtonCheckedHighlight; } }
		public override Color ButtonCheckedGradientBegin { get { return this.colorTable.ButtonCheckedGradientBegin; } }
		public override Color ButtonCheckedGradientMiddle { get { return this.colorTable.ButtonCheckedGradientMiddle; } }
		public override Color ButtonCheckedGradientEnd { get { return this.colorTable.ButtonCheckedGradientEnd; } }
		public override Color GripDark { get { return this.colorTable.GripDark; } }
		public override Color GripLight { get { return this.colorTable.GripLight; } }
		public override Color SeparatorDark { get { return this.colorTable.SeparatorDark; } }
		public override Color SeparatorLight { get { return this.colorTable.SeparatorLight; } }
		public override Color OverflowButtonGradientBegin { get { return this.colorTable.OverflowButtonGradientBegin; } }
		public override Color OverflowButtonGradientMiddle { get { return this.colorTable.OverflowButtonGradientMiddle; } }
		public override Color OverflowButtonGradientEnd { get { return this.colorTable.OverflowButtonGradientEnd; } }
		/// <summary>
		/// This is the last overridden group. Any other colour property, such as the status-strip
		/// gradients, comes from the base class under the copied system-colour mode.
		/// </summary>
		public override Color CheckBackground { get { return this.colorTable.CheckBackground; } }
		public override Color CheckSelectedBackground { get { return this.colorTable.CheckSelectedBackground; } }
		public override Color CheckPressedBackground { get { return this.colorTable.CheckPressedBackground; } }
	}
}
