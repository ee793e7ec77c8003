/*
 * A ribbon drop-down list. XmlType gives its element name, "dropDown", and everything else comes
 * from OBDELIXRibbonCustomDropDown.
 */
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon drop-down list.</summary>
	public class OBDELIXRibbonDropDown : OBDELIXRibbonCustomDropDown
	{
		public OBDELIXRibbonDropDown()
		{
		}

		public OBDELIXRibbonDropDown(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "dropDown"; }
		}
	}
}
