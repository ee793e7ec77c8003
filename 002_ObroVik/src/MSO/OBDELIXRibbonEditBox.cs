/*
 * A ribbon edit box, element "editBox". It shares MaxLength and SizeString with the combo box but
 * makes no Items collection.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon edit box.</summary>
	public class OBDELIXRibbonEditBox : OBDELIXRibbonCustomComboBox
	{
		public OBDELIXRibbonEditBox()
		{
		}

		public OBDELIXRibbonEditBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "editBox"; }
		}
	}
}
