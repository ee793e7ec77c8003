using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>Adds groups and shortcuts to the Shortcuts area of the Outlook navigation pane.</summary>
	public class OBDELIXOlBarShortcutManager : Component
	{
		public OBDELIXOlBarShortcutManager()
		{
		}

		public OBDELIXOlBarShortcutManager(IContainer container) : this()
		{
			container.Add(this);
		}
	}
}
