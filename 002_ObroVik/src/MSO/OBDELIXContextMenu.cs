using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A context menu of an Office host: its controls go into the host's context menu of that name.</summary>
	public class OBDELIXContextMenu : OBDELIXCommandBar
	{
		public OBDELIXContextMenu()
		{
		}

		public OBDELIXContextMenu(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
