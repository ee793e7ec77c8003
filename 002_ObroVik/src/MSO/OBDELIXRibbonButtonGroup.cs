/*
 * A ribbon button group, element "buttonGroup", whose Controls take only four kinds: buttons,
 * galleries, menus and split buttons.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A group of ribbon buttons drawn as one.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonButtonGroup : OBDELIXRibbonCustomControl
	{
		/// <summary>
		/// A check box or label offered here fails IsControlAllowed.
		/// </summary>
		public OBDELIXRibbonButtonGroup()
			: base(typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonGallery), typeof(OBDELIXRibbonMenu), typeof(OBDELIXRibbonSplitButton))
		{
		}

		public OBDELIXRibbonButtonGroup(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "buttonGroup"; }
		}
	}
}
