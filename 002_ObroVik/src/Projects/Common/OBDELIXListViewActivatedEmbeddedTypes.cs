namespace ObroVik.Projects.Common
{
	/// <summary>The editor a column of OBDELIXListView shows over a clicked cell.</summary>
	internal enum OBDELIXListViewActivatedEmbeddedTypes
	{
		None,
		TextBox,
		ComboBox
	}
}
