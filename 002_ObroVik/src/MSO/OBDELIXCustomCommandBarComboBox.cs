namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the command bar combo box, drop-down list and edit box: their text,
	/// items (one a line), list index and drop-down size.
	/// </summary>
	public class OBDELIXCustomCommandBarComboBox : OBDELIXCommandBarControl
	{
		public string Text { get; set; } = string.Empty;

		public string Items { get; set; } = string.Empty;

		public int ListIndex { get; set; }

		public int DropDownLines { get; set; }

		public int DropDownWidth { get; set; }

		public int Style { get; set; }
	}
}
