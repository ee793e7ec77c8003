using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An Outlook Explorer command bar, shown for the item types in ItemTypes.</summary>
	public class OBDELIXOlExplorerCommandBar : OBDELIXCommandBar
	{
		public OBDELIXOlExplorerCommandBar()
		{
		}

		public OBDELIXOlExplorerCommandBar(IContainer container) : this()
		{
			container.Add(this);
		}

		[Editor("ObroVik.Design.OBDELIXOlExplorerItemTypesEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public OBDELIXOlExplorerItemTypes ItemTypes { get; set; }
	}
}
