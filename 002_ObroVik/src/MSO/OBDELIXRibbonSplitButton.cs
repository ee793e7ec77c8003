using System;
using System.ComponentModel;
using ObroVik.Design;

namespace ObroVik.MSO
{
	/// <summary>A ribbon split button: a button and the menu that drops from it.</summary>
	[DefaultProperty("Controls")]
	public class OBDELIXRibbonSplitButton : OBDELIXRibbonCustomControl
	{
		public OBDELIXRibbonSplitButton()
			: base(typeof(OBDELIXRibbonButton), typeof(OBDELIXRibbonMenu))
		{
			this.Controls.Restricted = 2;
		}

		public OBDELIXRibbonSplitButton(IContainer container) : this()
		{
			container.Add(this);
		}

		public override string XmlType
		{
			get { return "splitButton"; }
		}

		[SupportedInVisualDesigner]
		public bool ToggleButton { get; set; }
	}
}
