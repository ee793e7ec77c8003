using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon context menu: controls added to Office's context menus.</summary>
	public class OBDELIXRibbonContextMenu : OBDELIXRibbonRootControl
	{
		public OBDELIXRibbonContextMenu()
			: base(OBDELIXRibbonMenu.MenuItemTypes)
		{
		}

		public OBDELIXRibbonContextMenu(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "contextMenu"; }
		}

		/// <summary>The applications whose context menus this menu extends (the base Ribbons is for tabs).</summary>
		public new OBDELIXRibbonXMLNamespaces Ribbons { get; set; }

		/// <summary>The Office context menus (by name) the controls are added to.</summary>
		[Editor("ObroVik.Design.OBDELIXRibbonCTXNamesCollectionEditor, ObroVik.Design.2005", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public StringCollection ContextMenuNames { get; set; } = new StringCollection();
	}
}
