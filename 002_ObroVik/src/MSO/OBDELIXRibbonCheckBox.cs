/*
 * A ribbon check box, element "checkBox". The base constructor gets no kinds, so its Controls
 * stays null.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon check box.</summary>
	public class OBDELIXRibbonCheckBox : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonCheckBox()
		{
		}

		public OBDELIXRibbonCheckBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "checkBox"; }
		}
	}
}
