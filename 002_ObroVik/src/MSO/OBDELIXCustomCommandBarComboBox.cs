using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the command bar combo box, drop-down list and edit box: their text,
	/// items (one a line), list index and drop-down size.
	/// </summary>
	public class OBDELIXCustomCommandBarComboBox : OBDELIXCommandBarControl
	{
		[SupportedInVisualDesigner]
		public string Text { get; set; } = string.Empty;

		public string Items { get; set; } = string.Empty;

		[SupportedInVisualDesigner]
		public int ListIndex { get; set; }

		[SupportedInVisualDesigner]
		public int DropDownLines { get; set; }

		[SupportedInVisualDesigner]
		public int DropDownWidth { get; set; }

		[SupportedInVisualDesigner]
		public int Style { get; set; }
	}
}
