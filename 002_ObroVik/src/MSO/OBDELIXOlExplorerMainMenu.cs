using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An Outlook Explorer main menu, shown for the item types in ItemTypes.</summary>
	public class OBDELIXOlExplorerMainMenu : OBDELIXMainMenu
	{
		public OBDELIXOlExplorerMainMenu()
		{
		}

		public OBDELIXOlExplorerMainMenu(IContainer container) : this()
		{
			container.Add(this);
		}

		[Editor("ObroVik.Design.OBDELIXOlExplorerItemTypesEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public OBDELIXOlExplorerItemTypes ItemTypes { get; set; }
	}
}
