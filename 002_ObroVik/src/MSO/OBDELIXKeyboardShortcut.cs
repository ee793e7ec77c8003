/*
 * Holds the text of one keyboard shortcut as a component, which the designer edits through the
 * shortcut editor named in the attribute.
 */
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A keyboard shortcut the add-in handles.</summary>
	public class OBDELIXKeyboardShortcut : Component
	{
		public OBDELIXKeyboardShortcut()
		{
		}

		public OBDELIXKeyboardShortcut(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>
		/// Starts empty rather than null, and nothing here checks its format.
		/// </summary>
		[Editor("ObroVik.Design.OBDELIXShortcutEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string ShortcutText { get; set; } = string.Empty;
	}
}
