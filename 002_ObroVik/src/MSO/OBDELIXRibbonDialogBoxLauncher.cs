using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The dialog box launcher of a ribbon group: the button in its corner.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonDialogBoxLauncher : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonDialogBoxLauncher()
		{
			this.Controls = this.NewCollection();
			this.Controls.Restricted = 1;
		}

		public OBDELIXRibbonDialogBoxLauncher(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "dialogBoxLauncher"; }
		}

		protected override Type[] GetAllowedTypes(string collectionName)
		{
			switch (collectionName)
			{
				case "Controls":
					return new Type[] { typeof(OBDELIXRibbonButton) };
				default:
					return null;
			}
		}
	}
}
