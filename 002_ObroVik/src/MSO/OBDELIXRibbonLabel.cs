/*
 * A ribbon label with no child collection. Its element is "labelControl", not "label".
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon label.</summary>
	public class OBDELIXRibbonLabel : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonLabel()
		{
		}

		public OBDELIXRibbonLabel(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "labelControl"; }
		}
	}
}
