using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The Office button menu.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonOfficeMenu : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonOfficeMenu()
		{
			this.Controls = this.NewCollection();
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
					return new Type[] { typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonCheckBox), typeof(OBDELIXRibbonGallery), typeof(OBDELIXRibbonMenu), typeof(OBDELIXRibbonMenuSeparator), typeof(OBDELIXRibbonSplitButton) };
				default:
					return null;
			}
		}
	}
}
