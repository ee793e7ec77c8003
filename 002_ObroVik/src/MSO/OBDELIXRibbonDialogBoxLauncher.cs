using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The dialog box launcher of a ribbon group: the button in its corner.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonDialogBoxLauncher : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonDialogBoxLauncher()
			: base(typeof(OBDELIXRibbonButton))
		{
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
	}
}
