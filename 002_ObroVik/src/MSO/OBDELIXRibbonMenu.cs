using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>A ribbon menu.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonMenu : OBDELIXRibbonCustomControl
	{
		/// <summary>The kinds a menu takes (also the Office menu and the ribbon context menu).</summary>
		internal static readonly Type[] MenuItemTypes = new Type[] { typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonCheckBox), typeof(OBDELIXRibbonGallery), typeof(OBDELIXRibbonMenu), typeof(OBDELIXRibbonMenuSeparator), typeof(OBDELIXRibbonSplitButton) };

		public OBDELIXRibbonMenu()
			: base(MenuItemTypes)
		{
		}

		public OBDELIXRibbonMenu(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "menu"; }
		}

		public OBDELIXRibbonXItemSize ItemSize { get; set; } = OBDELIXRibbonXItemSize.rxisNormal;
	}
}
