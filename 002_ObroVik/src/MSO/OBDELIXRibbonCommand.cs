using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon command: repurposes a built-in Office control by its id.</summary>
	public class OBDELIXRibbonCommand : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonCommand()
		{
		}

		public OBDELIXRibbonCommand(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "command"; }
		}
	}
}
