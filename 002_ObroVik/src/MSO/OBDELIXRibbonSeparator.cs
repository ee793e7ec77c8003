using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A separator between ribbon controls of a group.</summary>
	public class OBDELIXRibbonSeparator : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonSeparator()
		{
		}

		public OBDELIXRibbonSeparator(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "separator"; }
		}
	}
}
