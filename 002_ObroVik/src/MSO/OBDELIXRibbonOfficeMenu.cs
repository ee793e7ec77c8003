using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The Office button menu.</summary>
	public class OBDELIXRibbonOfficeMenu : OBDELIXRibbonRootControl
	{
		public OBDELIXRibbonOfficeMenu()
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

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return OBDELIXRibbonMenu.MenuItemTypes;
				default:
					return null;
			}
		}
	}
}
