using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>
	/// The controls of a command bar or of a popup, in their order; Owner is the command bar or
	/// popup, and each control's Collection is the collection that holds it.
	/// </summary>
	public class OBDELIXBaseControlCollection : OBDELIXComponentCollection<Component, OBDELIXCommandBarControl>
	{
		public OBDELIXBaseControlCollection(Component owner)
			: base(owner, item => item.Collection, (item, collection) => item.Collection = (OBDELIXBaseControlCollection)collection)
		{
		}
	}
}
