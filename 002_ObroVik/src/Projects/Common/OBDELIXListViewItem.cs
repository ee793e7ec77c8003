namespace ObroVik.Projects.Common
{
	using System.Windows.Forms;

	/// <summary>
	/// A row of OBDELIXListView: it has a sub-item for each column of the list, so SubItems[n]
	/// is the cell of column n.
	/// </summary>
	internal class OBDELIXListViewItem : ListViewItem
	{
		public OBDELIXListViewItem(string text, int columns)
			: base(text)
		{
			while (this.SubItems.Count < columns)
				this.SubItems.Add(string.Empty);
		}
	}
}
