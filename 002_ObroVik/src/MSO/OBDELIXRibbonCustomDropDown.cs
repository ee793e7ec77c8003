using System;
using System.ComponentModel;

namespace ObroVik.MSO
{
	/// <summary>The common part of the ribbon drop-down and gallery: items, and buttons below them.</summary>
	public abstract class OBDELIXRibbonCustomDropDown : OBDELIXRibbonCustomControl
	{
		protected OBDELIXRibbonCustomDropDown()
		{
		}

		public bool ShowItemCaption { get; set; } = true;

		public string SizeString { get; set; } = string.Empty;
	}
}
