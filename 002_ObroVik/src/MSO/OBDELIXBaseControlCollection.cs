using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>
	/// The controls of a command bar or of a popup, in their order; Owner is the command bar or
	/// popup, and each control's Collection is the collection that holds it.
	/// </summary>
	public class OBDELIXBaseControlCollection : OBDELIXComponentCollection<Component, OBDELIXCommandBarControl>
	{
		public OBDELIXBaseControlCollection(Component owner) : base(owner)
		{
		}

		protected override void SetItemCollection(OBDELIXCommandBarControl item, OBDELIXComponentCollection<Component, OBDELIXCommandBarControl> collection)
		{
			item.Collection = (OBDELIXBaseControlCollection)collection;
		}

		protected override OBDELIXComponentCollection<Component, OBDELIXCommandBarControl> GetItemCollection(OBDELIXCommandBarControl item)
		{
			return item.Collection;
		}
	}
}
