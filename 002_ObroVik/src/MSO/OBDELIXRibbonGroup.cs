/*
 * A ribbon tab group, element "group". Its Controls take thirteen kinds, two more than a box:
 * separators and the dialog box launcher.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A group of a ribbon tab.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonGroup : OBDELIXRibbonCustomControl
	{
		/// <summary>
		/// A group can hold boxes and button groups, but it does not list another group among its
		/// kinds.
		/// </summary>
		public OBDELIXRibbonGroup()
			: base(typeof(OBDELIXRibbonBox), typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonButtonGroup), typeof(OBDELIXRibbonCheckBox), typeof(OBDELIXRibbonComboBox), typeof(OBDELIXRibbonDropDown), typeof(OBDELIXRibbonEditBox), typeof(OBDELIXRibbonGallery), typeof(OBDELIXRibbonLabel), typeof(OBDELIXRibbonMenu), typeof(OBDELIXRibbonSeparator), typeof(OBDELIXRibbonSplitButton), typeof(OBDELIXRibbonDialogBoxLauncher))
		{
		}

		public OBDELIXRibbonGroup(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "group"; }
		}
	}
}
