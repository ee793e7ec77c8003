/*
 * The quick access toolbar, element "qat", a root control whose Controls take only buttons and
 * separators.
 */
using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The quick access toolbar (one per module).</summary>
	public class OBDELIXRibbonQuickAccessToolbar : OBDELIXRibbonRootControl
	{
		/// <summary>
		/// A menu or check box offered here fails IsControlAllowed.
		/// </summary>
		public OBDELIXRibbonQuickAccessToolbar()
			: base(typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonSeparator))
		{
		}

		public OBDELIXRibbonQuickAccessToolbar(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "qat"; }
		}
	}
}
