using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An Outlook Inspector main menu, shown for the item types in ItemTypes.</summary>
	public class OBDELIXOlInspectorMainMenu : OBDELIXMainMenu
	{
		public OBDELIXOlInspectorMainMenu()
		{
		}

		public OBDELIXOlInspectorMainMenu(IContainer container) : this()
		{
			container.Add(this);
		}

		[Editor("ObroVik.Design.OBDELIXOlInspectorItemTypesEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public OBDELIXOlInspectorItemTypes ItemTypes { get; set; }
	}
}
