using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>An item of a ribbon combo box, drop-down or gallery.</summary>
	public class OBDELIXRibbonItem : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonItem()
		{
		}

		public OBDELIXRibbonItem(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "item"; }
		}
	}
}
