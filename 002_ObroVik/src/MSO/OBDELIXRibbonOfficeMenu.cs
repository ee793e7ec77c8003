/*
 * The Office button menu, a root control whose Controls take the same kinds as a ribbon menu,
 * through the shared OBDELIXRibbonMenu.MenuItemTypes.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The Office button menu.</summary>
	public class OBDELIXRibbonOfficeMenu : OBDELIXRibbonRootControl
	{
		public OBDELIXRibbonOfficeMenu()
			: base(OBDELIXRibbonMenu.MenuItemTypes)
		{
		}

		public OBDELIXRibbonOfficeMenu(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "officeMenu"; }
		}
	}
}
