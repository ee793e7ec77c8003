/*
 * A separator line with no children. Menus, the Office menu and context menus accept it because it
 * is in MenuItemTypes.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A separator line in a ribbon menu.</summary>
	public class OBDELIXRibbonMenuSeparator : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonMenuSeparator()
		{
		}

		public OBDELIXRibbonMenuSeparator(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "menuSeparator"; }
		}
	}
}
