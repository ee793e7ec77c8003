/*
 * Defines the ribbon tab. It passes the group type to its root-control base as the type its
 * Controls hold, and reports "tab" as its XmlType.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon tab; its Controls are groups.</summary>
	public class OBDELIXRibbonTab : OBDELIXRibbonRootControl
	{
		public OBDELIXRibbonTab()
			: base(typeof(OBDELIXRibbonGroup))
		{
		}

		public OBDELIXRibbonTab(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "tab"; }
		}
	}
}
