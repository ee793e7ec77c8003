/*
 * A ribbon box whose Controls collection takes eleven kinds of control, and whose XmlType gives
 * the element name "box".
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A box that lays out ribbon controls in a row or a column.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonBox : OBDELIXRibbonCustomControl
	{
		/// <summary>
		/// Passing these kinds makes the base constructor create Controls. A box may hold another
		/// box, but a separator or dialog box launcher fails IsControlAllowed.
		/// </summary>
		public OBDELIXRibbonBox()
			: base(typeof(OBDELIXRibbonBox), typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonButtonGroup), typeof(OBDELIXRibbonCheckBox), typeof(OBDELIXRibbonComboBox), typeof(OBDELIXRibbonDropDown), typeof(OBDELIXRibbonEditBox), typeof(OBDELIXRibbonGallery), typeof(OBDELIXRibbonLabel), typeof(OBDELIXRibbonMenu), typeof(OBDELIXRibbonSplitButton))
		{
		}

		public OBDELIXRibbonBox(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "box"; }
		}

		/// <summary>
		/// Stored as given, with no range check.
		/// </summary>
		public int BoxStyle { get; set; }
	}
}
