using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The main menu of an Office host: its controls go into the host's menu bar.</summary>
	public class OBDELIXMainMenu : OBDELIXCommandBar
	{
		public OBDELIXMainMenu()
		{
		}

		public OBDELIXMainMenu(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
