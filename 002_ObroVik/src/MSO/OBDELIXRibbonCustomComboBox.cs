using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>The common part of the ribbon combo box and edit box.</summary>
	public abstract class OBDELIXRibbonCustomComboBox : OBDELIXRibbonCustomControl
	{
		protected OBDELIXRibbonCustomComboBox()
		{
		}

		[SupportedInVisualDesigner]
		public int MaxLength { get; set; }

		public string SizeString { get; set; } = string.Empty;
	}
}
